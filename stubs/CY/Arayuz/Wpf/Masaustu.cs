// Stand-in for the maker's framework (CY.Arayuz), which is not in the repository and cannot be had:
// the desktop start (welcome on the first start, sign-in later, the main window) and "--ekran",
// which draws the sector's screen scenarios offscreen into PNG files.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CY.Veri;

namespace CY.Arayuz;

public static class Masaustu
{
    /// <summary>No arguments: the program on its own database; "--ekran [folder]": the screenshots.</summary>
    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        var uyg = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Tema.Kur(uyg, sektor.Marka.Renk);
        if (args.Length > 0 && args[0] == "--ekran") return Ekran(sektor, args.Length > 1 ? args[1] : "ekran");

        var m = sektor.Marka;
        var klasor = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), m.AsciiAd)).FullName;
        var app = Baslat.Hazirla(sektor, Path.Combine(klasor, m.AsciiAd + ".db"), false);
        Gezgin.App = app;
        // A refusal that a click handler did not catch is shown as a notice; anything else in a box.
        uyg.DispatcherUnhandledException += (_, e) =>
        {
            e.Handled = true;
            if (e.Exception is Hata h) app.Bildir("hata", h.Message);
            else MessageBox.Show(e.Exception.Message, m.Ad, MessageBoxButton.OK, MessageBoxImage.Error);
        };
        var ilk = app.Db.DegerTam("SELECT COUNT(*) FROM `kullanici`") == 0;
        string? demoBilgisi = null;
        if (!(ilk ? Karsila(sektor, app, out demoBilgisi) : GirisYap(sektor, app))) { uyg.Shutdown(); return 0; }

        var ana = new AnaPencere(sektor, app);
        Gezgin.Pencere = ana;
        uyg.MainWindow = ana;
        uyg.ShutdownMode = ShutdownMode.OnMainWindowClose;
        Gezgin.Git("pano", "Pano");
        if (demoBilgisi is not null) app.Bildir("bilgi", demoBilgisi);
        return uyg.Run(ana);
    }

    static Window Pencere(ArayuzSektoru sektor, UIElement icerik, double genislik) => new()
    {
        Title = sektor.Marka.Ad + " " + sektor.Marka.Surum, Width = genislik, SizeToContent = SizeToContent.Height,
        WindowStartupLocation = WindowStartupLocation.CenterScreen, ResizeMode = ResizeMode.CanMinimize, Background = Tema.Zemin, Content = icerik,
    };

    static Yigin Alan(string etiket, Control kutu) => Ui.Dikey(3, Ui.Yazi(etiket, true, 12), kutu);

    /// <summary>
    /// The first start: the brand, the welcome texts, the firm name and the manager. "Demo" uses the
    /// demo firm name (and a demo manager for empty boxes) and runs the demo hooks.
    /// </summary>
    static bool Karsila(ArayuzSektoru sektor, Uygulama app, out string? demoBilgisi)
    {
        var m = sektor.Marka;
        var beyaz = Brushes.White;
        var marka = Ui.Dikey(10, new TextBlock { Text = m.Ad, FontSize = 32, FontWeight = FontWeights.Bold, Foreground = beyaz },
            new TextBlock { Text = m.Sektor, FontSize = 14, Foreground = beyaz, Opacity = 0.85 },
            new TextBlock { Text = m.Slogan, FontSize = 15, Foreground = beyaz, TextWrapping = TextWrapping.Wrap });
        foreach (var madde in m.GirisMaddeleri)
            marka.Children.Add(new TextBlock { Text = "•  " + madde[(madde.IndexOf('|') + 1)..], Foreground = beyaz, TextWrapping = TextWrapping.Wrap });
        marka.Children.Add(new TextBlock { Text = "Sürüm " + m.Surum + " · " + m.UrunKodu, Foreground = beyaz, Opacity = 0.7, FontSize = 12 });

        var firma = Ui.Metin(sektor.FirmaEtiketi, null, sektor.FirmaOrnegi);
        var ad = new TextBox();
        var eposta = new TextBox();
        var parola = new PasswordBox();
        var hata = new Border();
        var tamam = false;
        string? bilgi = null;
        Window? w = null;
        void Kur(bool demo)
        {
            if (demo)
            {
                firma.Deger = sektor.DemoFirmaAdi;
                if (ad.Text.Trim().Length == 0) ad.Text = "Yönetici";
                if (eposta.Text.Trim().Length == 0) eposta.Text = "yonetici@demo.local";
                if (parola.Password.Length == 0) parola.Password = "Demo1234";
                bilgi = $"Demo verisi yüklendi. Yönetici girişi: {eposta.Text.Trim()} / {parola.Password}";
            }
            if (firma.Deger.Trim().Length == 0 || ad.Text.Trim().Length == 0 || eposta.Text.Trim().Length == 0 || parola.Password.Length == 0)
            {
                hata.Child = Ui.Uyari("Tüm alanları doldurun.", "uyari");
                return;
            }
            try
            {
                app.AyarYaz("firma_adi", firma.Deger.Trim());
                app.Gir(app.KullaniciOlustur(ad.Text.Trim(), eposta.Text.Trim(), parola.Password, "yonetici"));
                if (demo) foreach (var demoYukle in app.Davranis.Demolar) demoYukle(app);
                tamam = true;
                w!.Close();
            }
            catch (Hata e) { hata.Child = Ui.Uyari(e.Message, "hata"); }
        }
        var basla = Ui.Buton("Başla", "ana", "ileri", () => Kur(false));
        basla.IsDefault = true;
        var form = Ui.Dikey(12, Ui.Yazi(sektor.GirisBasligi, false, 20, true), Ui.Ipucu("İlk kurulum: firmanızı ve yönetici hesabını girin."),
            firma, Alan("Yöneticinin adı", ad), Alan("E-posta", eposta), Alan("Parola", parola), hata,
            Ui.Yatay(8, basla, Ui.Buton("Demo verisiyle dene", "ikincil", "demo", () => Kur(true))));

        var izgara = new Grid();
        izgara.ColumnDefinitions.Add(new ColumnDefinition());
        izgara.ColumnDefinitions.Add(new ColumnDefinition());
        var sol = new Border { Background = Tema.Firca("ana"), Padding = new Thickness(32), Child = marka };
        var sag = new Border { Padding = new Thickness(32), Child = form };
        Grid.SetColumn(sag, 1);
        izgara.Children.Add(sol);
        izgara.Children.Add(sag);
        w = Pencere(sektor, izgara, 900);
        w.ShowDialog();
        demoBilgisi = bilgi;
        return tamam;
    }

    /// <summary>Later starts: sign in with e-mail and password.</summary>
    static bool GirisYap(ArayuzSektoru sektor, Uygulama app)
    {
        var eposta = new TextBox();
        var parola = new PasswordBox();
        var hata = new Border();
        var tamam = false;
        Window? w = null;
        var gir = Ui.Buton("Giriş", "ana", "giris", () =>
        {
            if (app.Gir(eposta.Text.Trim(), parola.Password)) { tamam = true; w!.Close(); }
            else hata.Child = Ui.Uyari("E-posta ya da parola yanlış.", "hata");
        });
        gir.IsDefault = true;
        var firma = app.Ayar("firma_adi");
        w = Pencere(sektor, new Border
        {
            Padding = new Thickness(32),
            Child = Ui.Dikey(12, new TextBlock { Text = sektor.Marka.Ad, FontSize = 28, FontWeight = FontWeights.Bold, Foreground = Tema.Firca("ana") },
                Ui.Yazi(firma.Length > 0 ? firma : sektor.Marka.Slogan, true), Alan("E-posta", eposta), Alan("Parola", parola), hata, gir),
        }, 420);
        w.Loaded += (_, _) => eposta.Focus();
        w.ShowDialog();
        return tamam;
    }

    /// <summary>
    /// "--ekran": a temporary demo database; each scenario's page ("s:" or "r:") is drawn with its
    /// parameters, 1400 px wide, and saved as &lt;folder&gt;/&lt;name&gt;.png.
    /// </summary>
    static int Ekran(ArayuzSektoru sektor, string klasor)
    {
        Directory.CreateDirectory(klasor);
        var yol = Path.Combine(Path.GetTempPath(), sektor.Marka.AsciiAd + "-ekran-" + Guid.NewGuid().ToString("N") + ".db");
        var app = Baslat.Hazirla(sektor, yol);
        try
        {
            foreach (var demoYukle in app.Davranis.Demolar) demoYukle(app);
            Gezgin.App = app;
            var hata = 0;
            foreach (var s in sektor.EkranSenaryolari(app))
            {
                var ad = s.Hedef.Length > 2 ? s.Hedef[2..] : s.Hedef;
                if (Gezgin.SayfaBul(app, ad, s.Hedef.StartsWith("r:", StringComparison.Ordinal)) is not { } f)
                {
                    Console.Error.WriteLine($"{s.Ad}: sayfa yok ({s.Hedef})");
                    hata++;
                    continue;
                }
                var b = new SayfaBaglami(new Dictionary<string, string>(s.Parametreler));
                var kok = new Border { Width = 1400, Background = Tema.Zemin, Padding = new Thickness(24), Child = Gorunum.Sayfa(app, Gezgin.Baslik(app, s.Hedef, ad), f, b) };
                kok.Measure(new Size(1400, double.PositiveInfinity));
                kok.Arrange(new Rect(kok.DesiredSize));
                kok.UpdateLayout();
                var resim = new RenderTargetBitmap((int)Math.Ceiling(kok.ActualWidth), (int)Math.Ceiling(kok.ActualHeight), 96, 96, PixelFormats.Pbgra32);
                resim.Render(kok);
                var png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(resim));
                using (var dosya = File.Create(Path.Combine(klasor, s.Ad + ".png"))) png.Save(dosya);
                Console.WriteLine(s.Ad + ".png");
            }
            return hata;
        }
        finally { Baslat.Kapat(app, yol); }
    }
}

/// <summary>
/// The main window: the menu from the catalogue on the left, the notices and the current view on the
/// right. Views are redrawn when a record is announced (KayitIslemleri.Duyur) or a page asks for it.
/// </summary>
internal sealed class AnaPencere : Window
{
    readonly Uygulama app;
    readonly ArayuzSektoru sektor;
    readonly Border icerik = new() { Padding = new Thickness(24), MaxWidth = 1600 };
    readonly ScrollViewer kaydirici = new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
    readonly StackPanel bildirimler = new() { Margin = new Thickness(24, 12, 24, 0) };
    readonly List<Func<UIElement>?> istekler = new();
    Func<UIElement>? mevcut;

    public AnaPencere(ArayuzSektoru sektor, Uygulama app)
    {
        this.app = app;
        this.sektor = sektor;
        Width = 1360;
        Height = 860;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Background = Tema.Zemin;

        var menu = Ui.Dikey(2, Ui.Yazi(sektor.Marka.Ad, false, 20, true));
        foreach (var m in app.Katalog.Menu.Where(o => !o.Hedef.StartsWith("v:", StringComparison.Ordinal) || app.Kimlik.Izin(o.Hedef[2..], "oku")))
        {
            var b = Ui.Buton(m.Baslik, "hayalet", "", () => Gezgin.Git(m.Hedef, m.Baslik));
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            b.HorizontalContentAlignment = HorizontalAlignment.Left;
            menu.Children.Add(b);
        }
        var sol = new Border
        {
            Width = 230, Background = Brushes.White, Padding = new Thickness(12, 16, 12, 16),
            Child = new ScrollViewer { Content = menu, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
        };
        DockPanel.SetDock(sol, Dock.Left);
        DockPanel.SetDock(bildirimler, Dock.Top);
        kaydirici.Content = icerik;
        Content = new DockPanel { Children = { sol, bildirimler, kaydirici } };

        Action<string, string> bildir = Bildir;
        Action<string, long> duyuru = (_, _) => Yenile(null);
        app.Bildirim += bildir;
        KayitIslemleri.Duyuruldu += duyuru;
        Closed += (_, _) => { app.Bildirim -= bildir; KayitIslemleri.Duyuruldu -= duyuru; };
    }

    /// <summary>Shows a new view.</summary>
    public void Goster(Func<UIElement> ciz)
    {
        mevcut = ciz;
        Ciz();
        kaydirici.ScrollToTop();
    }

    /// <summary>Redraws the current view once the running handler is done (only if it is `yalniz`, when given).</summary>
    public void Yenile(Func<UIElement>? yalniz)
    {
        istekler.Add(yalniz);
        if (istekler.Count > 1) return;
        Dispatcher.InvokeAsync(() =>
        {
            var ciz = istekler.Any(i => i is null || i == mevcut);
            istekler.Clear();
            if (ciz) Ciz();
        });
    }

    void Ciz()
    {
        var firma = app.Ayar("firma_adi");
        Title = $"{sektor.Marka.Ad} {sektor.Marka.Surum}" + (firma.Length > 0 ? " — " + firma : "");
        try { icerik.Child = mevcut?.Invoke(); }
        catch (Hata e) { icerik.Child = Ui.Uyari(e.Message, "hata"); }
    }

    /// <summary>A notice from app.Bildir: on top, the last four kept, each gone after ten seconds.</summary>
    void Bildir(string tur, string mesaj)
    {
        var u = Ui.Uyari(mesaj, tur);
        ((FrameworkElement)u).Margin = new Thickness(0, 0, 0, 6);
        bildirimler.Children.Insert(0, u);
        while (bildirimler.Children.Count > 4) bildirimler.Children.RemoveAt(4);
        var zamanlayici = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
        zamanlayici.Tick += (_, _) => { zamanlayici.Stop(); bildirimler.Children.Remove(u); };
        zamanlayici.Start();
    }
}
