/*
 * Saves counter transactions that sell one quarter coin and checks what each save writes or
 * refuses. The first test checks that the unpaid part lands in kalan_tl and on the customer's TL
 * account with one cash movement, and that cancelling removes these movements. The other two
 * expect a refusal for 30001 TL cash and for a remainder with no customer.
 */
using CY.Veri;
using Xunit;

namespace HasDefter.Tests;

/// <summary>The counter transaction through the program's own save, on the demo data.</summary>
public class IslemTestleri
{
    static readonly KaydetSecenek S = KaydetSecenek.SessizSecenek;

    /// <summary>
    /// A one-line sale of a single quarter, its definition looked up through the kur symbol.
    /// </summary>
    static Kayit[] BirCeyrek(Uygulama app) =>
    [
        new Kayit
        {
            ["yon"] = "satis", ["adet"] = 1,
            ["urun_tanim_id"] = app.Db.DegerTam("SELECT ut.`id` FROM `urun_tanim` ut JOIN `kur` k ON k.`id` = ut.`kur_id` " +
                "WHERE k.`sembol` = 'CEYREK' ORDER BY ut.`id`"),
        },
    ];

    static long Musteri(Uygulama app) =>
        app.Kaydet("musteri", new Kayit { ["unvan"] = "Kalan Test", ["tur"] = "perakende", ["aktif"] = 1 }, null, null, S);

    [Fact]
    public void KalanTlCariyeYazilirIptalHareketleriSiler()
    {
        var app = Ortam.Demo();
        long mid = Musteri(app);
        long iid = app.Kaydet("islem", new Kayit { ["musteri_id"] = mid, ["odeme_nakit"] = 1000, ["kalan_cari_cinsi"] = "TL" },
            null, BirCeyrek(app), S);
        // Expected remainder: the quarter's selling price minus the 1,000 TL cash, passed through
        // Hd.Yuvarla with 2; it must match both kalan_tl and the TL account balance.
        decimal kalan = Hd.Yuvarla(Hd.KurFiyat(app, "CEYREK", "satis") - 1000, 2);
        Assert.Equal(kalan, app.Bul("islem", iid)!.Ondalik("kalan_tl"));
        Assert.Equal(kalan, Hd.CariBakiye(app, mid)["TL"]);
        // The cash payment gives exactly one kasa_hareket for this transaction.
        Assert.Equal(1, app.Say("kasa_hareket", new Kosul { ["islem_id"] = iid }));

        app.Kaydet("islem", new Kayit { ["durum"] = "iptal" }, iid, null, S);
        Assert.Equal(0m, Hd.CariBakiye(app, mid)["TL"]);
        // Adding both counts checks in one assertion that cancelling removed cash and account
        // movements alike.
        Assert.Equal(0, app.Say("kasa_hareket", new Kosul { ["islem_id"] = iid }) + app.Say("cari_hareket", new Kosul { ["islem_id"] = iid }));
    }

    [Fact]
    public void NakitSinirOnaysizAsilamaz()
    {
        var app = Ortam.Demo();
        // A cash payment of 30001 TL must be refused with a message containing Nakit.
        var e = Assert.Throws<Hata>(() => app.Kaydet("islem",
            new Kayit { ["musteri_id"] = Musteri(app), ["odeme_nakit"] = 30001, ["kalan_cari_cinsi"] = "TL" }, null, BirCeyrek(app), S));
        Assert.Contains("Nakit", e.Message);
    }

    [Fact]
    public void CarisizKalanReddedilir()
    {
        var app = Ortam.Demo();
        int once = app.Say("islem");
        var e = Assert.Throws<Hata>(() => app.Kaydet("islem", new Kayit { ["odeme_nakit"] = 100 }, null, BirCeyrek(app), S));
        Assert.Contains("cari", e.Message);
        // The refused save must leave the islem count unchanged.
        Assert.Equal(once, app.Say("islem"));
    }
}
