// Stand-in for the maker's framework (CY.Belge), which is not in the repository and cannot be had:
// making a document writer, and preparing a record's registered document.
using CY.Veri;

namespace CY.Belge;

public static class BelgeServisi
{
    /// <summary>A writer whose head shows the firm's name, the title, the subtitle, the document number (if any) and the date.</summary>
    public static BelgeYazici Yazici(Uygulama app, string baslik, string altBaslik, string? belgeNo, DateTime tarih) =>
        new(app.Ayar("firma_adi"), baslik, altBaslik, belgeNo, tarih);

    public static void TabloYaz(BelgeYazici b, string[] basliklar, List<IReadOnlyList<string>> satirlar, int[] sagaYasli) =>
        b.Tablo(basliklar, satirlar, sagaYasli);

    /// <summary>The record's document written by its registered writer; Hata when the record is missing or the document's condition says no.</summary>
    public static BelgeYazici Hazirla(Uygulama app, string varlik, long id, string belge)
    {
        var k = app.Bul(varlik, id) ?? throw new Hata("Kayıt bulunamadı.");
        if (app.Davranis.BelgeKosullari.TryGetValue(belge, out var kosul) && !kosul(k, app))
            throw new Hata("Bu belge bu kayıt için düzenlenemez.");
        if (!app.Davranis.BelgeYazicilari.TryGetValue(belge, out var yaz)) throw new Hata("Belge tanımlı değil: " + belge);
        var baslik = app.Katalog.Varliklar.TryGetValue(varlik, out var v)
            ? v.Belgeler.FirstOrDefault(x => x.Ad == belge)?.Baslik : null;
        var b = Yazici(app, string.IsNullOrEmpty(baslik) ? belge : baslik, app.GorunumAdi(varlik, id), null, Saat.Bugun);
        yaz(b, k, app);
        return b;
    }
}
