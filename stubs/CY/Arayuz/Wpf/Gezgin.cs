// Stand-in for the maker's framework (CY.Arayuz), which is not in the repository and cannot be had:
// navigation in the main window (cards, lists, forms, pages, documents), and opening links.
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

public static class Gezgin
{
    /// <summary>The program's data and its main window; set by Masaustu. Without a window nothing opens.</summary>
    internal static Uygulama? App { get; set; }
    internal static AnaPencere? Pencere { get; set; }

    /// <summary>Opens the record card.</summary>
    public static void Ac(string varlik, long id)
    {
        if (App is { } app && Pencere is { } p) p.Goster(() => Gorunum.Kart(app, varlik, id));
    }

    /// <summary>Opens the entity list; suzgec (an anonymous object or a dictionary) is added to its filter.</summary>
    public static void Liste(string varlik, object? suzgec = null)
    {
        var s = EkranSenaryosu.Sozluk(suzgec);
        if (App is { } app && Pencere is { } p) p.Goster(() => Gorunum.Liste(app, varlik, s));
    }

    /// <summary>A modal form for a new record, prefilled with `on`; the new id, or null when cancelled.</summary>
    public static long? YeniKayit(string varlik, object? on = null) =>
        App is { } app ? KayitFormu.Ac(app, varlik, null, EkranSenaryosu.Sozluk(on)) : null;

    /// <summary>Opens a registered page with empty parameters.</summary>
    public static void Sayfa(string ad) => SayfaAc(ad, new SayfaBaglami(), null, false);

    /// <summary>Writes the record's document and opens it; a refusal is shown as a warning.</summary>
    public static void Yazdir(string varlik, long id, string belge)
    {
        if (App is not { } app) return;
        try { DisaAktar.Pdf(app, BelgeServisi.Hazirla(app, varlik, id, belge), belge + "-" + id); }
        catch (Hata e) { app.Bildir("uyari", e.Message); }
    }

    /// <summary>A menu target: "pano", "s:page", "r:report", "v:entity", "ayarlar".</summary>
    internal static void Git(string hedef, string baslik)
    {
        if (App is not { } app || Pencere is not { } p) return;
        if (hedef == "pano") p.Goster(() => Gorunum.Pano(app));
        else if (hedef == "ayarlar") p.Goster(() => Gorunum.Ayarlar(app));
        else if (hedef.StartsWith("s:", StringComparison.Ordinal)) SayfaAc(hedef[2..], new SayfaBaglami(), baslik, false);
        else if (hedef.StartsWith("r:", StringComparison.Ordinal)) SayfaAc(hedef[2..], new SayfaBaglami(), baslik, true);
        else if (hedef.StartsWith("v:", StringComparison.Ordinal)) Liste(hedef[2..]);
    }

    /// <summary>The registered page (s:) or report (r:) of a target, or null.</summary>
    internal static Func<Uygulama, SayfaBaglami, object>? SayfaBul(Uygulama app, string ad, bool rapor) =>
        (rapor ? app.Davranis.Raporlar : app.Davranis.Sayfalar).GetValueOrDefault(ad);

    /// <summary>The menu title of a target, else the fallback.</summary>
    internal static string Baslik(Uygulama app, string hedef, string yedek) =>
        app.Katalog.Menu.FirstOrDefault(m => m.Hedef == hedef)?.Baslik ?? yedek;

    /// <summary>Shows a page with its context; the context's Yenile redraws it while it is on screen.</summary>
    internal static void SayfaAc(string ad, SayfaBaglami b, string? baslik, bool rapor)
    {
        if (App is not { } app || Pencere is not { } p) return;
        if (SayfaBul(app, ad, rapor) is not { } f) { app.Bildir("uyari", "Sayfa bulunamadı: " + ad); return; }
        var sayfaBasligi = baslik ?? Baslik(app, (rapor ? "r:" : "s:") + ad, ad);
        Func<System.Windows.UIElement> ciz = () => Gorunum.Sayfa(app, sayfaBasligi, f, b);
        b.YenileIstegi = () => p.Yenile(ciz);
        p.Goster(ciz);
    }
}

public static class Ileti
{
    /// <summary>Opens a link (web, WhatsApp, mail) with the system's default program.</summary>
    public static void Baglanti(string adres) => DisaAktar.Ac(adres);
}
