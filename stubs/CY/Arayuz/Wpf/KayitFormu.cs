// Stand-in for the maker's framework (CY.Arayuz), which is not in the repository and cannot be had:
// the modal record form (new and edited records) with an editor per field kind and the line list.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

internal static class KayitFormu
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Opens the form for a new (id null) or stored record. A new one gets the Varsayilan defaults,
    /// then the given values; the FormOnce hook may change them. Saves through app.Kaydet; returns the
    /// record's id, or null when cancelled.
    /// </summary>
    internal static long? Ac(Uygulama app, string varlik, long? id, Dictionary<string, object?>? on)
    {
        var v = app.Varlik(varlik);
        var degerler = id is { } i ? app.Bul(varlik, i) ?? new Kayit() : new Kayit();
        if (id is null) app.VarsayilanlariUygula(varlik, degerler);
        foreach (var (a, d) in on ?? new()) degerler[a] = d;
        try { if (app.Davranis.FormOnceler.TryGetValue(varlik, out var fo)) fo(degerler, app, id); }
        catch (Hata e) { app.Bildir("uyari", e.Message); return null; }

        var editorler = v.Alanlar.Values.Select(a => (a.Ad, Editor: Editor(app, a, degerler[a.Ad], true))).ToList();
        var kalemler = v.Kalemler is { } ka ? new SatirListesi(app, ka, id is { } j ? app.Kalemler(varlik, j) : []) : null;
        var hata = new Border();
        var pencere = new Window
        {
            Title = (id is null ? "Yeni: " : "Düzenle: ") + v.Baslik, Width = 860, Height = 720, Background = Tema.Zemin,
            Owner = Application.Current?.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        long? sonuc = null;
        var kaydet = Ui.Buton("Kaydet", "ana", "kaydet", () =>
        {
            var k = new Kayit(degerler);
            k.Remove("id");
            foreach (var (ad, e) in editorler) k[ad] = e.Oku();
            try
            {
                sonuc = app.Kaydet(varlik, k, id, kalemler?.Degisen());  // announces the record itself
                pencere.DialogResult = true;
            }
            catch (DogrulamaHatasi e) { hata.Child = Ui.Uyari(string.Join("\n", e.Hatalar.Values), "hata"); }
            catch (Hata e) { hata.Child = Ui.Uyari(e.Message, "hata"); }
        });
        kaydet.IsDefault = true;
        var iptal = Ui.Buton("Vazgeç", "hayalet", "kapat", () => pencere.DialogResult = false);
        var form = Ui.Form(editorler.Select(e => ((UIElement)e.Editor.Kutu, AlanGenisligi.Yarim)).ToArray());
        pencere.Content = new ScrollViewer
        {
            Padding = new Thickness(20), VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = Ui.Dikey(14, Ui.Yazi(pencere.Title, false, 20, true), hata, Ui.Kart(form), kalemler?.Gorunum, Ui.Yatay(8, kaydet, iptal)),
        };
        pencere.ShowDialog();
        return sonuc;
    }

    /// <summary>The editor of a field by its kind and a reader giving the value to save (null when empty).</summary>
    internal static (FrameworkElement Kutu, Func<object?> Oku) Editor(Uygulama app, Alan a, object? deger, bool etiketli)
    {
        var etiket = etiketli ? (a.Etiket.Length > 0 ? a.Etiket : a.Ad) + (a.Zorunlu ? " *" : "") : null;
        var sayi = deger is null or "" ? (decimal?)null : Cevir.Ondalik(deger);
        switch (a.Tur)
        {
            case "tam":
                var t = Ui.Sayi(etiket, sayi, 0);
                return (t, () => t.Deger is { } x ? (long)x : null);
            case "ondalik":
                var o = Ui.Sayi(etiket, sayi, 4);
                o.SabitBasamak = false;
                return (o, () => o.Deger);
            case "tarih":
                var tarih = Ui.Tarih(etiket, Alan.TarihCoz(Cevir.Metin(deger)) is { } s ? DateTime.ParseExact(s, "yyyy-MM-dd", Inv) : null);
                return (tarih, () => tarih.Deger?.ToString("yyyy-MM-dd", Inv));
            case "onay":
                var c = Ui.OnayKutusu(etiket ?? "", Cevir.Bool(deger));
                return (c, () => c.Deger ? 1 : 0);
            case "secim":
                var secim = Ui.Secim(etiket, (a.Secenekler ?? new()).Select(x => new SecimOgesi(x.Key, x.Value)), Cevir.Metin(deger), "—");
                return (secim, () => secim.SeciliDeger);
            case "ref" when a.Iliski is not null:
                var r = Ui.AramaliSecim(etiket, [new SecimOgesi("", "—"), .. RefOgeleri(app, a.Iliski, deger)],
                    Cevir.Bos(deger) ? "" : Cevir.Tam(deger).ToString(Inv), "Aramak için yazın");
                return (r, () => r.SeciliDeger is { } x ? long.Parse(x, Inv) : null);
            default:
                var m = Ui.Metin(etiket, Cevir.Metin(deger), a.Tur switch { "sira" => "Boş: otomatik numara", "zaman" => "yyyy-aa-gg ss:dd:ss", "ref" => "Kayıt no", _ => null });
                return (m, () => m.Deger.Trim() is { Length: > 0 } x ? x : null);
        }
    }

    /// <summary>The records a reference may point to (users from the user table), by their display names:
    /// the newest 1,000 and the current value.</summary>
    static IEnumerable<SecimOgesi> RefOgeleri(Uygulama app, string iliski, object? deger)
    {
        if (iliski == "kullanici")
            return app.Db.Satirlar("SELECT `id`, `ad` FROM `kullanici` ORDER BY `ad`").Select(k => new SecimOgesi(k.Id.ToString(Inv), k.Metin("ad")));
        var gorunum = app.Varlik(iliski).Gorunum;
        var kayitlar = app.Listele(iliski, null, "id DESC", 1000);
        if (!Cevir.Bos(deger) && kayitlar.All(k => k.Id != Cevir.Tam(deger)) && app.Bul(iliski, Cevir.Tam(deger)) is { } mevcut)
            kayitlar.Insert(0, mevcut);
        return kayitlar.Select(k => new SecimOgesi(k.Id.ToString(Inv), gorunum is not null && k.Metin(gorunum) is { Length: > 0 } g ? g : "#" + k.Id));
    }

    /// <summary>The line list of an entity with lines: a row of editors per line, add and remove.</summary>
    sealed class SatirListesi
    {
        readonly List<(Grid Satir, List<(string Ad, Func<object?> Oku)> Okuyucular)> satirlar = new();
        readonly List<Kayit> ilk;
        public UIElement Gorunum { get; }

        public SatirListesi(Uygulama app, Dictionary<string, Alan> alanlar, IEnumerable<Kayit> mevcut)
        {
            var liste = new StackPanel { MinWidth = alanlar.Count * 120 + 40 };
            Grid Izgara()
            {
                var g = new Grid();
                foreach (var _ in alanlar) g.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 110 });
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                return g;
            }
            var baslik = Izgara();
            var n = 0;
            foreach (var a in alanlar.Values)
            {
                var t = Ui.Yazi(a.Etiket.Length > 0 ? a.Etiket : a.Ad, true, 12, true);
                Grid.SetColumn(t, n++);
                baslik.Children.Add(t);
            }
            liste.Children.Add(baslik);

            void Ekle(Kayit r)
            {
                var g = Izgara();
                var okuyucular = new List<(string, Func<object?>)>();
                var c = 0;
                foreach (var a in alanlar.Values)
                {
                    var (kutu, oku) = Editor(app, a, r[a.Ad], false);
                    kutu.Margin = new Thickness(0, 2, 4, 2);
                    Grid.SetColumn(kutu, c++);
                    g.Children.Add(kutu);
                    okuyucular.Add((a.Ad, oku));
                }
                var sil = Ui.Buton("×", "hayalet", "sil", () => { liste.Children.Remove(g); satirlar.RemoveAll(s => s.Satir == g); });
                Grid.SetColumn(sil, c);
                g.Children.Add(sil);
                liste.Children.Add(g);
                satirlar.Add((g, okuyucular));
            }
            foreach (var r in mevcut) Ekle(r);
            ilk = Oku();
            Gorunum = Ui.Kart(Ui.Dikey(8,
                new ScrollViewer { Content = liste, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled },
                Ui.Buton("Satır ekle", "ikincil", "ekle", () => Ekle(new Kayit()))), "Kalemler");
        }

        /// <summary>The lines when the user added, removed or edited one; else null, so only the header is saved.</summary>
        public List<Kayit>? Degisen()
        {
            var simdi = Oku();
            return simdi.Count == ilk.Count && simdi.Zip(ilk).All(x => x.First.All(a => Cevir.Metin(a.Value) == x.Second.Metin(a.Key))) ? null : simdi;
        }

        List<Kayit> Oku() => satirlar.Select(s =>
        {
            var k = new Kayit();
            foreach (var (ad, oku) in s.Okuyucular) k[ad] = oku();
            return k;
        }).ToList();
    }
}
