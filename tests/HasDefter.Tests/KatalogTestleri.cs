/*
 * Checks catalogue rules on demo data: quarter prices that follow a changed HAS rate, a barcode on
 * each new piece, a second catalogue load that adds no rows, refused deletes of rows in use, and
 * cash movements that follow an account collection. Each test reads the state back after its saves
 * or deletes and compares it with values worked out in the test.
 */
using CY.Veri;
using Xunit;

namespace HasDefter.Tests;

/// <summary>Rates, products, cash boxes and customer accounts on the demo data.</summary>
public class KatalogTestleri
{
    static readonly KaydetSecenek S = KaydetSecenek.SessizSecenek;

    /// <summary>
    /// Lowest-id purity row for the given milyem, passed as a query parameter.
    /// </summary>
    static long AyarId(Uygulama app, int milyem) =>
        app.Db.DegerTam("SELECT `id` FROM `ayar_tanim` WHERE `milyem` = ? ORDER BY `id`", milyem);

    [Fact]
    public void YeniHasFiyatiCeyregiFormuluyleTasir()
    {
        var app = Ortam.Demo();
        var has = Hd.Kur(app, "HAS")!;
        // Only the raw buy and sell values are written; the derived prices are then read back
        // through fresh lookups.
        app.Kaydet("kur", new Kayit { ["ham_alis"] = 6000m, ["ham_satis"] = 6050m }, has.Id, null, S);

        has = Hd.Kur(app, "HAS")!;
        var c = Hd.Kur(app, "CEYREK")!;
        decimal hk = c.Ondalik("has_karsiligi");
        // Expected buy price is has_karsiligi times the HAS buy price, lowered by alis_makas
        // percent, and the sell side is raised by satis_makas; with 0.5, 5000 and 2 this gives 0.5
        // × 5000 × 0.98 = 2450.
        Assert.Equal(Hd.Yuvarla(hk * has.Ondalik("alis_fiyat") * (1 - c.Ondalik("alis_makas") / 100), 2), Hd.Yuvarla(c.Ondalik("alis_fiyat"), 2));
        Assert.Equal(Hd.Yuvarla(hk * has.Ondalik("satis_fiyat") * (1 + c.Ondalik("satis_makas") / 100), 2), Hd.Yuvarla(c.Ondalik("satis_fiyat"), 2));
        // Right after the update the test expects Hd.KurBayat to return false.
        Assert.False(Hd.KurBayat(app));
    }

    [Fact]
    public void YeniParcaBarkodAlir()
    {
        var app = Ortam.Demo();
        long tanim = app.Db.DegerTam("SELECT `id` FROM `urun_tanim` WHERE `takip_tipi` = 'tekil_barkod' ORDER BY `id`");
        long id = app.Kaydet("urun", new Kayit { ["urun_tanim_id"] = tanim, ["ayar_id"] = AyarId(app, 585), ["brut_gram"] = 5.2m }, null, null, S);

        var u = app.Bul("urun", id)!;
        // The barcode must start with HD and belong to no other piece row.
        Assert.StartsWith("HD", u.Metin("barkod"));
        Assert.Equal(0, app.Db.DegerTam("SELECT COUNT(*) FROM `urun` WHERE `barkod` = ? AND `id` <> ?", u.Metin("barkod"), id));
    }

    [Fact]
    public void KatalogIkinciYuklemedeTemelSatirlarTekKalir()
    {
        var app = Ortam.Demo();
        int kasalar = app.Say("kasa"), kurlar = app.Say("kur");
        // Loading the catalogue again must leave four purity rows and the earlier cash box and
        // rate counts.
        Hd.KatalogYukle(app);
        Assert.Equal((4, kasalar, kurlar), (app.Say("ayar_tanim"), app.Say("kasa"), app.Say("kur")));
    }

    [Fact]
    public void SatilmisParcaSilinemez()
    {
        var app = Ortam.Demo();
        // The first line item that points at a piece, so the chosen piece is already used in a
        // transaction.
        long satilan = app.Db.DegerTam("SELECT `urun_id` FROM `islem_kalem` WHERE `urun_id` IS NOT NULL ORDER BY `id`");
        Assert.Throws<Hata>(() => app.Sil("urun", satilan));
        // The refused delete must leave the row in place.
        Assert.NotNull(app.Bul("urun", satilan));
    }

    [Fact]
    public void KasaliTahsilatKasayiArtirirCariyiAzaltir()
    {
        var app = Ortam.Demo();
        long musteri = app.Db.DegerTam("SELECT `id` FROM `musteri` WHERE `tur` = 'perakende' ORDER BY `id`");
        long kasa = Hd.KasaBul(app, "TL");
        decimal kasaOnce = Hd.KasaBakiye(app, kasa), cariOnce = Hd.CariBakiye(app, musteri)["TL"];

        long h = app.Kaydet("cari_hareket", new Kayit { ["musteri_id"] = musteri, ["tur"] = "tahsilat", ["cins"] = "TL",
            ["miktar"] = 2500, ["kasa_id"] = kasa }, null, null, S);

        // A 2,500 TL collection into a cash box raises that box by 2,500 and lowers the customer's
        // TL balance by the same.
        Assert.Equal(kasaOnce + 2500, Hd.KasaBakiye(app, kasa));
        Assert.Equal(cariOnce - 2500, Hd.CariBakiye(app, musteri)["TL"]);
        // The cash movement follows a change of the amount and goes with the movement.
        app.Kaydet("cari_hareket", new Kayit { ["miktar"] = 1000 }, h, null, S);
        // Lowering the amount to 1,000 leaves the box at its start plus 1,000, not plus 3,500.
        Assert.Equal(kasaOnce + 1000, Hd.KasaBakiye(app, kasa));
        app.Sil("cari_hareket", h);
        Assert.Equal(kasaOnce, Hd.KasaBakiye(app, kasa));
    }

    [Fact]
    public void HasKuruSilinemez()
    {
        var app = Ortam.Demo();
        // Deleting the HAS rate must throw with a message containing HAS.
        var e = Assert.Throws<Hata>(() => app.Sil("kur", Hd.Kur(app, "HAS")!.Id));
        Assert.Contains("HAS", e.Message);
        Assert.NotNull(Hd.Kur(app, "HAS"));
    }

    [Fact]
    public void HareketliKasaSilinemez()
    {
        var app = Ortam.Demo();
        long banka = Hd.KasaBul(app, "banka");
        // The test expects the demo bank box to have movements, so deleting it is refused.
        Assert.Throws<Hata>(() => app.Sil("kasa", banka));
        Assert.NotNull(app.Bul("kasa", banka));
    }
}
