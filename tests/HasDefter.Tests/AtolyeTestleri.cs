/*
 * Each test builds a fresh demo application with Ortam.Demo, saves through app.Kaydet with the
 * shared option S, and then reads back states, counts or balances to check what those saves did.
 * One test walks a showcase piece through lending, refusal at the counter, return and deletion.
 * Another checks what a workshop order writes to the workshop's account and that reverting or
 * deleting it clears that again. The last two log in as the workshop user to test the list filter,
 * and compare the day summary before a sale, after it and after it is cancelled.
 */
using CY.Veri;
using Xunit;

namespace HasDefter.Tests;

/// <summary>Custody book, workshop orders and the day summary, through the program's own saves.</summary>
public class AtolyeTestleri
{
    /// <summary>
    /// Save option shared by every Kaydet call in this class.
    /// </summary>
    static readonly KaydetSecenek S = KaydetSecenek.SessizSecenek;

    /// <summary>
    /// Saves a new active customer of the given kind and returns its id; the kind is also put into
    /// the title.
    /// </summary>
    static long Musteri(Uygulama app, string tur) =>
        app.Kaydet("musteri", new Kayit { ["unvan"] = "Test " + tur, ["tur"] = tur, ["aktif"] = 1 }, null, null, S);

    [Fact]
    public void EmanetParcaSatistanCikarVeIadeyleDoner()
    {
        var app = Ortam.Demo();
        // Takes the lowest-id piece whose state is vitrinde; indexing [0] makes the test throw if
        // the demo data holds none.
        var urun = app.Listele("urun", new Kosul { ["durum"] = "vitrinde" }, "id ASC", 1)[0];
        // The local builders create new objects on each call, and Emanet saves a new customer
        // every time, so no two saves share a line item or a customer.
        Kayit[] Kalem() => [new Kayit { ["urun_id"] = urun.Id, ["ayar_id"] = urun["ayar_id"], ["adet"] = 1, ["brut_gram"] = urun["brut_gram"] }];
        Kayit Emanet() => new() { ["yon"] = "musteriye_verildi", ["musteri_id"] = Musteri(app, "perakende") };
        // Rereads the piece from the store on each call, so every assertion sees the state left by
        // the latest save or delete.
        string Durum() => app.Bul("urun", urun.Id)!.Metin("durum");

        long eid = app.Kaydet("emanet", Emanet(), null, Kalem(), S);
        Assert.Equal("emanette", Durum());
        // The counter refuses the lent piece, and it cannot be lent twice.
        Assert.ThrowsAny<Hata>(() => app.Kaydet("islem", new Kayit { ["odeme_kart"] = urun["etiket_fiyat"] }, null,
            [new Kayit { ["yon"] = "satis", ["urun_id"] = urun.Id }], S));
        // Lending the same piece again while the first record is still open must throw as well.
        Assert.ThrowsAny<Hata>(() => app.Kaydet("emanet", Emanet(), null, Kalem(), S));

        // Passing eid as the id updates the existing record with only its state; the test expects
        // this return to put the piece back on display.
        app.Kaydet("emanet", new Kayit { ["durum"] = "iade_edildi" }, eid, null, S);
        Assert.Equal("vitrinde", Durum());

        // Deleting an open record gives the piece back too.
        long eid2 = app.Kaydet("emanet", Emanet(), null, Kalem(), S);
        Assert.Equal("emanette", Durum());
        app.Sil("emanet", eid2);
        Assert.Equal("vitrinde", Durum());
    }

    [Fact]
    public void IsEmriGeriAlinincaAtolyeCarisindenCikar()
    {
        var app = Ortam.Demo();
        long atolye = Musteri(app, "atolye");
        // 10 g given, 10.85 g of 916 back: 10 − 9.939 = 0.061 g waste (0.61 %, within 1 %).
        long id = app.Kaydet("is_emri", new Kayit
        {
            ["musteri_id"] = Musteri(app, "perakende"), ["tur"] = "tamir", ["urun_aciklama"] = "Test yüzük",
            ["atolye_id"] = atolye, ["atolyeye_verilen_has"] = 10, ["donen_gram"] = 10.85m, ["donen_milyem"] = 916,
            ["atolye_iscilik"] = 300, ["durum"] = "hazir",
        }, null, null, S);
        // The test expects the workshop's HAS balance to equal the waste worked out above and its
        // TL balance to be minus the 300 labour, compared to 3 and 2 decimals.
        var cari = Hd.CariBakiye(app, atolye);
        Assert.Equal(0.061m, cari["HAS"], 3);
        Assert.Equal(-300m, cari["TL"], 2);

        // Moving the order back to atolyede must bring both balances to zero, so the movements
        // written at hazir follow the order's state.
        app.Kaydet("is_emri", new Kayit { ["durum"] = "atolyede" }, id, null, S);
        cari = Hd.CariBakiye(app, atolye);
        Assert.Equal(0m, cari["HAS"], 3);
        Assert.Equal(0m, cari["TL"], 2);

        // Deleting a done order takes its movements with it.
        app.Kaydet("is_emri", new Kayit { ["durum"] = "hazir" }, id, null, S);
        app.Sil("is_emri", id);
        Assert.Equal(0, app.Say("cari_hareket", new Kosul { ["is_emri_id"] = id }));
    }

    [Fact]
    public void AtolyeKullanicisiYalnizKendiIsleriniGorur()
    {
        var app = Ortam.Demo();
        // Before any login the test expects no list filter for is_emri.
        Assert.Null(app.Davranis.ListeKosullari["is_emri"](app));
        // A wrong password must return false before the correct one is tried for the same address.
        Assert.False(app.Gir("atolye@demo.local", "yanlis"));
        Assert.True(app.Gir("atolye@demo.local", "Demo1234"));
        var kosul = app.Davranis.ListeKosullari["is_emri"](app);
        // After login the filter must select as many orders as a plain match of sorumlu_usta on
        // the logged-in user's id; the next line keeps this from passing with zero on both sides.
        Assert.Equal(app.Say("is_emri", new Kosul { ["sorumlu_usta"] = app.Kimlik.Kullanici!.Id }), app.Say("is_emri", kosul));
        Assert.True(app.Say("is_emri", kosul) > 0);
        // The workshop user must also lack write permission on kur.
        Assert.False(app.Kimlik.Izin("kur", "yaz"));
    }

    [Fact]
    public void GunOzetiYeniSatisiSayarIptaliSaymaz()
    {
        var app = Ortam.Demo();
        string bugun = Tr.Bugun();
        // The summary is taken before the sale so the later checks compare differences and hold
        // whatever today's demo data already contains.
        var once = Hd.GunOzetiHesapla(app, bugun);
        long ceyrek = app.Db.DegerTam("SELECT ut.`id` FROM `urun_tanim` ut JOIN `kur` k ON k.`id` = ut.`kur_id` WHERE k.`sembol` = ?", "CEYREK");
        // The card payment matches the quarter's selling price run through Hd.Yuvarla with 2, so
        // this sale, which has no customer, leaves no remainder.
        long iid = app.Kaydet("islem", new Kayit { ["odeme_kart"] = Hd.Yuvarla(Hd.KurFiyat(app, "CEYREK", "satis"), 2) }, null,
            [new Kayit { ["yon"] = "satis", ["urun_tanim_id"] = ceyrek, ["adet"] = 1 }], S);

        var sonra = Hd.GunOzetiHesapla(app, bugun);
        Assert.Equal(once.Islem + 1, sonra.Islem);
        // Sales must grow by exactly the stored toplam_satis_tl of this transaction, to 2
        // decimals.
        Assert.Equal(once.Satis + app.Bul("islem", iid)!.Ondalik("toplam_satis_tl"), sonra.Satis, 2);

        // Cancelling is a state change on the same id; afterwards both the count and the amount
        // must fall back to the starting values.
        app.Kaydet("islem", new Kayit { ["durum"] = "iptal" }, iid, null, S);
        var iptal = Hd.GunOzetiHesapla(app, bugun);
        Assert.Equal(once.Islem, iptal.Islem);
        Assert.Equal(once.Satis, iptal.Satis, 2);
    }
}
