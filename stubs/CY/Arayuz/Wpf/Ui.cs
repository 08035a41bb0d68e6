// Stand-in for the maker's framework (CY.Arayuz), which is not in the repository and cannot be had:
// the WPF helpers that pages, reports, panels and cards are built with. Plain WPF; icon names are
// accepted and ignored.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>The named colours ("ana" is the brand's accent) and the brush resources.</summary>
internal static class Tema
{
    static readonly Dictionary<string, string> Kodlar = new()
    {
        ["kirmizi"] = "#c0392b", ["sari"] = "#b7860b", ["yesil"] = "#1e8449", ["gri"] = "#6b7280",
        ["mavi"] = "#2471a3", ["mor"] = "#7d3c98", ["turuncu"] = "#d35400", ["ana"] = "#333333",
    };
    static readonly Dictionary<string, Brush> Fircalar = new();
    public static readonly Brush Metin = Yap(Color.FromRgb(0x22, 0x22, 0x22));
    public static readonly Brush Cizgi = Yap(Color.FromRgb(0xdd, 0xdd, 0xdd));
    public static readonly Brush Zemin = Yap(Color.FromRgb(0xf5, 0xf5, 0xf4));

    static Brush Yap(Color c) { var f = new SolidColorBrush(c); f.Freeze(); return f; }
    static Color Renk(string ad) => (Color)ColorConverter.ConvertFromString(Kodlar.GetValueOrDefault(ad, Kodlar["gri"]));

    /// <summary>Sets the accent colour ("#rrggbb") and puts the brushes in the application's resources.</summary>
    public static void Kur(Application uyg, string anaRenk)
    {
        Kodlar["ana"] = anaRenk;
        Fircalar.Clear();
        uyg.Resources["DangerBrush"] = Firca("kirmizi");
        uyg.Resources["MutedBrush"] = Firca("gri");
        uyg.Resources["TextBrush"] = Metin;
    }

    public static Brush Firca(string ad) => Fircalar.TryGetValue(ad, out var f) ? f : Fircalar[ad] = Yap(Renk(ad));

    /// <summary>A light tint of the colour, for backgrounds.</summary>
    public static Brush Acik(string ad)
    {
        var anahtar = ad + "/acik";
        if (Fircalar.TryGetValue(anahtar, out var f)) return f;
        var c = Renk(ad);
        return Fircalar[anahtar] = Yap(Color.FromArgb(0x24, c.R, c.G, c.B));
    }
}

public static class Ui
{
    static TextBlock Yaz(string metin, double boyut = 14, Brush? renk = null, bool kalin = false) => new()
    {
        Text = metin, FontSize = boyut, Foreground = renk ?? Tema.Metin, TextWrapping = TextWrapping.Wrap,
        FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal,
    };

    static void Tiklanir(FrameworkElement e, Action tiklandi)
    {
        e.Cursor = Cursors.Hand;
        e.MouseLeftButtonUp += (_, a) => { a.Handled = true; tiklandi(); };
    }

    static string UyariRengi(string tur) => tur switch
    { "hata" => "kirmizi", "uyari" => "turuncu", "basari" => "yesil", _ => "mavi" };

    public static UIElement Istatistik(string baslik, string deger, string ikon, string renk, string? alt = null, Action? tiklandi = null)
    {
        var y = Dikey(2, Yaz(baslik, 12, Tema.Firca("gri")), Yaz(deger, 20, Tema.Firca(renk), true),
            alt is null ? null : Yaz(alt, 12, Tema.Firca("gri")));
        var b = new Border
        {
            Child = y, Background = Brushes.White, BorderBrush = Tema.Firca(renk), Padding = new Thickness(12, 10, 12, 10),
            BorderThickness = new Thickness(4, 1, 1, 1), CornerRadius = new CornerRadius(6),
        };
        if (tiklandi is not null) Tiklanir(b, tiklandi);
        return b;
    }

    /// <summary>tip: "ana" (filled accent), "ikincil" (plain), "hayalet" (flat). etiket is the icon name.</summary>
    public static Button Buton(string metin, string tip, string etiket, Action tiklandi)
    {
        var b = new Button { Content = metin, Padding = new Thickness(12, 5, 12, 5), HorizontalAlignment = HorizontalAlignment.Left };
        if (tip == "ana") { b.Background = Tema.Firca("ana"); b.Foreground = Brushes.White; b.BorderBrush = Tema.Firca("ana"); }
        else if (tip == "hayalet") { b.Background = Brushes.Transparent; b.BorderThickness = new Thickness(0); b.Foreground = Tema.Firca("ana"); }
        b.Click += (_, _) => tiklandi();
        return b;
    }

    public static UIElement Bolum(string baslik, UIElement icerik) =>
        Dikey(8, Yaz(baslik, 16, null, true), icerik);

    /// <summary>A vertical stack with a gap between its children; null children are left out.</summary>
    public static Yigin Dikey(double aralik, params UIElement?[] ogeler) => Yigin.Yap(Orientation.Vertical, aralik, ogeler);

    public static Yigin Yatay(double aralik, params UIElement?[] ogeler) => Yigin.Yap(Orientation.Horizontal, aralik, ogeler);

    public static UIElement Izgara(IEnumerable<UIElement> ogeler, int sutun, double aralik = 12, double enAzGenislik = 0)
    {
        var g = new UniformGrid { Columns = Math.Max(1, sutun), Margin = new Thickness(-aralik / 2) };
        foreach (var o in ogeler)
        {
            if (o is FrameworkElement f) { f.Margin = new Thickness(aralik / 2); f.MinWidth = enAzGenislik; }
            g.Children.Add(o);
        }
        return g;
    }

    /// <summary>At most four to a row, all of one width.</summary>
    public static UIElement DengeliIzgara(params UIElement[] ogeler) => Izgara(ogeler, Math.Min(4, ogeler.Length));

    /// <summary>tur: hata, uyari, bilgi, basari.</summary>
    public static UIElement Uyari(string mesaj, string tur)
    {
        var renk = UyariRengi(tur);
        return new Border
        {
            Child = Yaz(mesaj, 13), Background = Tema.Acik(renk), BorderBrush = Tema.Firca(renk),
            BorderThickness = new Thickness(4, 0, 0, 0), Padding = new Thickness(10, 8, 10, 8),
        };
    }

    public static UIElement Ipucu(string metin) => Yaz(metin, 12, Tema.Firca("gri"));

    public static TextBlock Kalin(string metin) => Yaz(metin, 14, null, true);

    public static TextBlock Yazi(string metin, bool soluk = false, double boyut = 14, bool kalin = false, bool sarmala = true)
    {
        var t = Yaz(metin, boyut, soluk ? Tema.Firca("gri") : null, kalin);
        if (!sarmala) t.TextWrapping = TextWrapping.NoWrap;
        return t;
    }

    public static UIElement Rozet(string metin, string renk, bool kucuk = false) => new Border
    {
        Child = Yaz(metin, kucuk ? 11 : 12, Tema.Firca(renk), true), Background = Tema.Acik(renk),
        CornerRadius = new CornerRadius(8), Padding = new Thickness(7, 1, 7, 1),
        HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
    };

    public static UIElement Baglanti(string metin, Action tiklandi)
    {
        var h = new Hyperlink(new Run(metin)) { Foreground = Tema.Firca("ana") };
        h.Click += (_, _) => tiklandi();
        var t = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        t.Inlines.Add(h);
        return t;
    }

    /// <summary>
    /// A table. Cells are text or elements (null: empty); toplam is a bold totals row; tiklandi gets
    /// the clicked row's index; bosYazi shows when there are no rows. baslikGoster shows the header,
    /// satirCizgisi draws a line under each row.
    /// </summary>
    public static UIElement Tablo(IReadOnlyList<TabloSutunu> sutunlar, IEnumerable<object?[]> satirlar, object?[]? toplam = null,
        Action<int>? tiklandi = null, string? bosYazi = null, bool baslikGoster = true, double? yukseklik = null, bool satirCizgisi = false) =>
        TabloYap(sutunlar, satirlar.ToList(), toplam, tiklandi, bosYazi, baslikGoster, satirCizgisi, null);

    /// <summary>The table with an optional row colour (a colour name per row index, or null).</summary>
    internal static UIElement TabloYap(IReadOnlyList<TabloSutunu> sutunlar, List<object?[]> satirlar, object?[]? toplam,
        Action<int>? tiklandi, string? bosYazi, bool baslikGoster, bool satirCizgisi, Func<int, string?>? satirRengi)
    {
        var g = new Grid();
        foreach (var s in sutunlar)
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = s.GridGenislik() });
        var n = Math.Max(1, sutunlar.Count);

        void Satir(object?[] hucreler, FontWeight agirlik, Brush? zemin, Action? tik, bool cizgi)
        {
            var r = g.RowDefinitions.Count;
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var arka = new Border { Background = zemin ?? Brushes.Transparent, BorderBrush = Tema.Cizgi, BorderThickness = new Thickness(0, 0, 0, cizgi ? 1 : 0) };
            Grid.SetRow(arka, r);
            Grid.SetColumnSpan(arka, n);
            g.Children.Add(arka);
            if (tik is not null) Tiklanir(arka, tik);
            for (var c = 0; c < hucreler.Length && c < n; c++)
            {
                var sag = c < sutunlar.Count && sutunlar[c].Sayi;
                UIElement? e = hucreler[c] switch
                {
                    null => null,
                    UIElement u => u,
                    var x => new TextBlock
                    {
                        Text = Cevir.Metin(x), FontWeight = agirlik, Foreground = Tema.Metin, TextWrapping = TextWrapping.Wrap,
                        TextAlignment = sag ? TextAlignment.Right : TextAlignment.Left,
                    },
                };
                if (e is null) continue;
                if (e is FrameworkElement f)
                {
                    f.Margin = new Thickness(6, 5, 6, 5);
                    f.VerticalAlignment = VerticalAlignment.Center;
                    if (sag && e is TextBlock) f.HorizontalAlignment = HorizontalAlignment.Right;
                    if (tik is not null && e is TextBlock tb && tb.Inlines.FirstInline is not Hyperlink) Tiklanir(f, tik);
                }
                Grid.SetRow(e, r);
                Grid.SetColumn(e, c);
                g.Children.Add(e);
            }
        }

        if (baslikGoster)
            Satir(sutunlar.Select(s => (object?)new TextBlock
            {
                Text = s.Baslik, FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = Tema.Firca("gri"),
                HorizontalAlignment = s.Sayi ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            }).ToArray(), FontWeights.SemiBold, null, null, true);
        for (var i = 0; i < satirlar.Count; i++)
        {
            var j = i;
            var renk = satirRengi?.Invoke(i);
            Satir(satirlar[i], FontWeights.Normal, renk is null ? null : Tema.Acik(renk),
                tiklandi is null ? null : () => tiklandi(j), satirCizgisi);
        }
        if (satirlar.Count == 0 && bosYazi is not null)
        {
            var bos = Yaz(bosYazi, 13, Tema.Firca("gri"));
            bos.Margin = new Thickness(6, 10, 6, 10);
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(bos, g.RowDefinitions.Count - 1);
            Grid.SetColumnSpan(bos, n);
            g.Children.Add(bos);
        }
        if (toplam is not null) Satir(toplam, FontWeights.SemiBold, Tema.Zemin, null, false);
        return g;
    }

    /// <summary>A table at least `genislik` wide, scrolling sideways when the space is narrower.</summary>
    public static UIElement GenisTablo(UIElement tablo, double genislik)
    {
        if (tablo is FrameworkElement f) f.MinWidth = genislik;
        return new ScrollViewer
        {
            Content = tablo, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
    }

    public static UIElement Kart(UIElement icerik, string? baslik = null, UIElement? sag = null)
    {
        var y = new Yigin { Aralik = 12 };
        if (baslik is not null || sag is not null)
        {
            var ust = new DockPanel { LastChildFill = true };
            if (sag is not null) { DockPanel.SetDock(sag, Dock.Right); ust.Children.Add(sag); }
            ust.Children.Add(Yaz(baslik ?? "", 15, null, true));
            y.Children.Add(ust);
        }
        y.Children.Add(icerik);
        return new Border
        {
            Child = y, Background = Brushes.White, BorderBrush = Tema.Cizgi, BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8), Padding = new Thickness(16),
        };
    }

    /// <summary>A choice box; bos (when given) is a first item meaning "none / all".</summary>
    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili = null, string? bos = null) =>
        new(etiket, ogeler, secili, bos, false, null);

    /// <summary>A choice box the user can type in to find an item.</summary>
    public static SecimAlani AramaliSecim(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili = null, string? ipucu = null) =>
        new(etiket, ogeler, secili, null, true, ipucu);

    /// <summary>A number box: basamak decimals, an optional unit, bounds enAz/enCok.</summary>
    public static SayiAlani Sayi(string? etiket, decimal? deger, int basamak = 2, string? birim = null, bool zorunlu = false,
        string? ipucu = null, Action<decimal?>? degisti = null, decimal? enAz = null, decimal? enCok = null) =>
        new(etiket, deger, basamak, birim, enAz, enCok);

    public static MetinAlani Metin(string? etiket, string? deger = null, string? ipucu = null) => new(etiket, deger, ipucu);

    public static TarihAlani Tarih(string? etiket, DateTime? deger = null) => new(etiket, deger);

    public static OnayAlani OnayKutusu(string metin, bool deger = false) => new(metin, deger);

    /// <summary>Fields in two columns; a Tam field takes a whole row.</summary>
    public static UIElement Form(params (UIElement Oge, AlanGenisligi Genislik)[] alanlar)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.ColumnDefinitions.Add(new ColumnDefinition());
        int satir = -1, sutun = 2;
        foreach (var (oge, genislik) in alanlar)
        {
            var tam = genislik == AlanGenisligi.Tam;
            if (tam || sutun == 2) { satir++; sutun = 0; g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); }
            if (oge is FrameworkElement f) f.Margin = new Thickness(sutun == 0 ? 0 : 6, 4, sutun == 0 && !tam ? 6 : 0, 4);
            Grid.SetRow(oge, satir);
            Grid.SetColumn(oge, sutun);
            if (tam) Grid.SetColumnSpan(oge, 2);
            g.Children.Add(oge);
            sutun = tam ? 2 : sutun + 1;
        }
        return g;
    }

    public static UIElement UstBaslik(string metin) => Yaz(metin, 14, null, true);

    public static UIElement Bos(string mesaj, string ikon)
    {
        var t = Yaz(mesaj, 14, Tema.Firca("gri"));
        t.TextAlignment = TextAlignment.Center;
        t.Margin = new Thickness(24);
        return t;
    }

    /// <summary>Label / value pairs (values are text or elements) in `sutun` columns.</summary>
    public static UIElement TanimListesi(IEnumerable<KeyValuePair<string, object?>> ogeler, int sutun = 1)
    {
        var g = new Grid();
        sutun = Math.Max(1, sutun);
        for (var c = 0; c < sutun; c++)
        {
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
        var i = 0;
        foreach (var (etiket, deger) in ogeler)
        {
            int r = i / sutun, c = i % sutun * 2;
            if (c == 0) g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var e = Yaz(etiket, 13, Tema.Firca("gri"));
            e.Margin = new Thickness(0, 4, 16, 4);
            var d = deger as UIElement ?? Yaz(Cevir.Metin(deger), 14);
            if (d is FrameworkElement f) { f.Margin = new Thickness(0, 4, 16, 4); f.VerticalAlignment = VerticalAlignment.Center; }
            Grid.SetRow(e, r); Grid.SetColumn(e, c);
            Grid.SetRow(d, r); Grid.SetColumn(d, c + 1);
            g.Children.Add(e);
            g.Children.Add(d);
            i++;
        }
        return g;
    }

    public static UIElement IkiSatir(string ust, string alt) => Dikey(1, Yaz(ust, 14), Yaz(alt, 12, Tema.Firca("gri")));

    static readonly string[] Palet = ["mavi", "yesil", "turuncu", "mor", "sari", "kirmizi", "gri"];

    /// <summary>A choice field's display name as a badge; its colour follows the choice's position.</summary>
    public static UIElement SecimRozeti(Uygulama app, string varlik, string alan, object? deger)
    {
        var secenekler = app.Varlik(varlik).Alanlar.TryGetValue(alan, out var a) ? a.Secenekler : null;
        var sira = secenekler?.Keys.ToList().IndexOf(Cevir.Metin(deger)) ?? -1;
        return Rozet(app.Goster(varlik, alan, deger), sira < 0 ? "gri" : Palet[sira % Palet.Length], true);
    }
}
