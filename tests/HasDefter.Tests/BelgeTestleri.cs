/*
 * Renders documents through BelgeServisi.Hazirla and HdBelgeler.Etiketler on demo data and
 * searches the returned HTML for values read back from the saved records. Takas builds one mixed
 * sale-and-buy transaction that both the receipt test and the expense-slip test use; the statement
 * test writes its own three account movements, and the label test takes two showcase pieces. The
 * checks match exact text fragments, so they depend on the cell markup and number formatting that
 * the templates produce.
 */
using CY.Belge;
using CY.Veri;
using Xunit;

namespace HasDefter.Tests;

public class BelgeTestleri
{
    static readonly KaydetSecenek S = KaydetSecenek.SessizSecenek;

    /// <summary>
    /// Lowest id with milyem 916, so a repeated purity still yields one stable row.
    /// </summary>
    static long Ayar916(Uygulama app) => app.Db.DegerTam("SELECT `id` FROM `ayar_tanim` WHERE `milyem` = 916 ORDER BY `id`");

    /// <summary>
    /// The quarter definition is found through its kur row's symbol rather than a fixed id; ORDER
    /// BY keeps the choice stable if several definitions share that symbol.
    /// </summary>
    static long Ceyrek(Uygulama app) => app.Db.DegerTam(
        "SELECT ut.`id` FROM `urun_tanim` ut JOIN `kur` k ON k.`id` = ut.`kur_id` WHERE k.`sembol` = 'CEYREK' ORDER BY ut.`id`");

    /// <summary>A trade-in: two quarter coins sold, 2 g of 22-carat scrap bought, 1,000 TL paid in cash.</summary>
    static long Takas(Uygulama app)
    {
        // The title holds literal asterisks so the receipt test can check they are printed as
        // typed.
        long mid = app.Kaydet("musteri", new Kayit { ["unvan"] = "Belge **Müşterisi**", ["tur"] = "perakende", ["aktif"] = 1 }, null, null, S);
        // Pays 1,000 TL cash against the two lines; the receipt test relies on this leaving a
        // kalan_tl of at least 0.01 in absolute value.
        return app.Kaydet("islem", new Kayit { ["musteri_id"] = mid, ["odeme_nakit"] = 1000 }, null,
            [new Kayit { ["yon"] = "satis", ["urun_tanim_id"] = Ceyrek(app), ["adet"] = 2 },
             new Kayit { ["yon"] = "alis", ["ayar_id"] = Ayar916(app), ["brut_gram"] = 2 }], S);
    }

    [Fact]
    public void IslemFisiBelgeNoKalemlerOdemeVeKalaniGosterir()
    {
        var app = Ortam.Demo();
        long id = Takas(app);
        var i = app.Bul("islem", id)!;
        var html = BelgeServisi.Hazirla(app, "islem", id, "islem-fisi").Html;

        Assert.Contains(i.Metin("belge_no"), html);
        Assert.Contains(app.GorunumAdi("urun_tanim", Ceyrek(app)), html);
        Assert.Contains("Hurda altın", html);
        // Every stored line amount must appear in the receipt, formatted as money.
        foreach (var k in app.Kalemler("islem", id)) Assert.Contains(Tr.ParaBicim(k["tutar"]), html);
        Assert.Contains("Nakit", html);
        Assert.Contains(Tr.ParaBicim(1000m), html);
        // The remainder must be non-zero so that the next check compares a real amount.
        Assert.True(Math.Abs(i.Ondalik("kalan_tl")) >= 0.01m);
        // Matches the exact cells of the remainder row, printed as an absolute value in bold.
        Assert.Contains("Kalan (cari hesaba)</td><td><b>" + Tr.ParaBicim(Math.Abs(i.Ondalik("kalan_tl"))) + "</b>", html);
        // The customer's own asterisks stay literal.
        Assert.Contains("Belge **Müşterisi**", html);
        Assert.DoesNotContain("<b>Müşterisi</b>", html);
    }

    [Fact]
    public void GiderPusulasiYalnizAlisliIslemdeVeAlisToplamiyla()
    {
        var app = Ortam.Demo();
        long id = Takas(app);
        var html = BelgeServisi.Hazirla(app, "islem", id, "gider-pusulasi").Html;
        // Totals only the buy lines from their stored tutar values; the sale lines of the same
        // transaction are left out.
        decimal alis = app.Kalemler("islem", id).Where(k => k.Metin("yon") == "alis").Sum(k => k.Ondalik("tutar"));
        Assert.True(alis > 0);
        Assert.Contains("Ödenen toplam</td><td class=\"sag\">" + Tr.ParaBicim(alis) + "<", html);

        // A sale-only transaction for the same customer, paying 100 TL cash against one quarter.
        long satis = app.Kaydet("islem", new Kayit { ["musteri_id"] = app.Bul("islem", id)!["musteri_id"], ["odeme_nakit"] = 100 }, null,
            [new Kayit { ["yon"] = "satis", ["urun_tanim_id"] = Ceyrek(app), ["adet"] = 1 }], S);
        // Asking for the expense slip on a transaction with no buy line must throw.
        Assert.Throws<Hata>(() => BelgeServisi.Hazirla(app, "islem", satis, "gider-pusulasi"));
    }

    [Fact]
    public void CariEkstreHareketleriCinsBazindaYuruyenBakiyeyleListeler()
    {
        var app = Ortam.Demo();
        long mid = app.Kaydet("musteri", new Kayit { ["unvan"] = "Ekstre Carisi", ["tur"] = "perakende", ["aktif"] = 1 }, null, null, S);
        // Each call saves a standalone movement with its own date, so the statement lists exactly
        // these three.
        void Hareket(string tarih, string tur, string cins, decimal miktar, string aciklama) =>
            app.Kaydet("cari_hareket", new Kayit { ["musteri_id"] = mid, ["tarih"] = tarih, ["tur"] = tur, ["cins"] = cins,
                ["miktar"] = miktar, ["aciklama"] = aciklama }, null, null, S);
        Hareket("2025-01-01", "devir_borc", "TL", 1000, "ilk-borc");
        Hareket("2025-01-02", "devir_alacak", "HAS", 2.5m, "has-alacak");
        Hareket("2025-01-03", "devir_alacak", "TL", 400, "tl-alacak");

        var html = BelgeServisi.Hazirla(app, "musteri", mid, "cari-ekstre").Html;
        // Each row: its description, then (in the last cell) the running balance of its own kind.
        int konum = 0;
        // Running balances per kind: TL starts at 1000 debt, and the 400 credit leaves 600; the
        // HAS credit of 2.5 stands alone and shows as -2.5 g with three decimals.
        foreach (var (aciklama, bakiye) in new[] { ("ilk-borc", Tr.ParaBicim(1000m)), ("has-alacak", Tr.SayiBicim(-2.5m, 3) + " g"),
                     ("tl-alacak", Tr.ParaBicim(600m)) })
        {
            // Searching from the previous match means the rows must appear in this order.
            konum = html.IndexOf(aciklama, konum, StringComparison.Ordinal);
            Assert.True(konum > 0, aciklama);
            // Cuts the row from the description to its closing tag, so EndsWith looks only at that
            // row's last cell.
            int satirSonu = html.IndexOf("</tr>", konum, StringComparison.Ordinal);
            Assert.EndsWith(bakiye + "</td>", html[konum..satirSonu]);
        }
    }

    [Fact]
    public void EtiketSayfasiIkiBarkodVeEtiketFiyatiTasir()
    {
        var app = Ortam.Demo();
        var urunler = app.Listele("urun", new Kosul { ["durum"] = "vitrinde" }, "id ASC", 2);
        Assert.Equal(2, urunler.Count);
        var html = HdBelgeler.Etiketler(app, urunler).Html;

        // Splitting on <svg gives one more piece than there are graphics, so this expects exactly
        // two barcodes.
        Assert.Equal(2, html.Split("<svg").Length - 1);
        foreach (var u in urunler)
        {
            // A blank barcode would make the SVG check below trivial, so each piece must have one.
            Assert.NotEqual("", u.Metin("barkod"));
            Assert.Contains(Hd.BarkodSvg(u.Metin("barkod")), html);
            // The shelf price must appear in bold, formatted as money.
            Assert.Contains("<b>" + Tr.ParaBicim(u["etiket_fiyat"]) + "</b>", html);
        }
    }
}
