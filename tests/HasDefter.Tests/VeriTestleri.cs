using CY.Veri;
using Xunit;

namespace HasDefter.Tests;

/// <summary>The framework rules the jobs rest on: filters, the save pipeline, settings, sign-in and formats.</summary>
public class VeriTestleri
{
    static readonly KaydetSecenek S = KaydetSecenek.SessizSecenek;

    [Fact]
    public void KosulIsleclerListeVeBosDeger()
    {
        var app = Ortam.Demo();
        int hepsi = app.Say("islem"), iptal = app.Say("islem", new Kosul { ["durum"] = "iptal" });
        Assert.True(iptal > 0);
        Assert.Equal(hepsi - iptal, app.Say("islem", new Kosul { ["durum !="] = "iptal" }));
        Assert.Equal(hepsi, app.Say("islem", new Kosul { ["durum"] = new[] { "iptal", "tamamlandi", "kimlik_bekliyor" } }));
        string dun = Tr.TarihEkle(Tr.Bugun(), -1) + " 00:00:00";
        Assert.Equal(app.Db.DegerTam("SELECT COUNT(*) FROM `islem` WHERE `tarih_saat` >= ?", dun), app.Say("islem", new Kosul { ["tarih_saat >="] = dun }));
        Assert.Equal(app.Db.DegerTam("SELECT COUNT(*) FROM `islem` WHERE `musteri_id` IS NULL"), app.Say("islem", new Kosul { ["musteri_id"] = null }));
        Assert.Equal(new[] { "CEYREK", "YARIM" }, app.Listele("kur", new Kosul { ["sembol"] = new List<string> { "YARIM", "CEYREK" } }, "sira ASC", 2).Select(k => k.Metin("sembol")));
    }

    [Fact]
    public void AtolyeKullanicisiYalnizKendiIsleriniGorur()
    {
        var app = Ortam.Demo();
        Assert.Null(app.Davranis.ListeKosullari["is_emri"](app));
        Assert.False(app.Gir("atolye@demo.local", "yanlis"));
        Assert.True(app.Gir("atolye@demo.local", "Demo1234"));
        var kosul = app.Davranis.ListeKosullari["is_emri"](app);
        Assert.Equal(app.Say("is_emri", new Kosul { ["sorumlu_usta"] = app.Kimlik.Kullanici!.Id }), app.Say("is_emri", kosul));
        Assert.True(app.Say("is_emri", kosul) > 0);
        Assert.False(app.Kimlik.Izin("kur", "yaz"));
    }

    [Fact]
    public void KayitSiraNumarasiZorunluAlanVeKalemler()
    {
        var app = Ortam.Demo();
        string Kod(long id) => app.Bul("musteri", id)!.Metin("kod");
        long a = app.Kaydet("musteri", new Kayit { ["unvan"] = "A", ["tur"] = "perakende" }, null, null, S);
        long b = app.Kaydet("musteri", new Kayit { ["unvan"] = "B", ["tur"] = "perakende" }, null, null, S);
        Assert.Equal(int.Parse(Kod(a)[2..]) + 1, int.Parse(Kod(b)[2..]));
        var h = Assert.Throws<DogrulamaHatasi>(() => app.Kaydet("musteri", new Kayit { ["tur"] = "perakende" }, null, null, S));
        Assert.True(h.Hatalar.ContainsKey("unvan"));

        // A save without lines keeps the stored lines.
        long emanet = app.Db.DegerTam("SELECT `id` FROM `emanet` ORDER BY `id`");
        int satir = app.Kalemler("emanet", emanet).Count;
        app.Kaydet("emanet", new Kayit { ["aciklama"] = "yalnız başlık" }, emanet, null, S);
        Assert.Equal(satir, app.Kalemler("emanet", emanet).Count);
    }

    [Fact]
    public void ReddedilenIslemHepsiniGeriAlir()
    {
        // As the rate page saves: every write in the transaction, the hooks' own saves included, is undone.
        var app = Ortam.Demo();
        decimal has = Hd.KurFiyat(app, "HAS", "satis"), ceyrek = Hd.KurFiyat(app, "CEYREK", "satis");
        Assert.False(CY.Arayuz.KayitIslemleri.Dene(app, () => app.Db.Islem(() =>
        {
            app.Kaydet("kur", new Kayit { ["ham_alis"] = 1m, ["ham_satis"] = 2m }, Hd.Kur(app, "HAS")!.Id, null, S);
            throw new Hata("durdur");
        })));
        Assert.Equal((has, ceyrek), (Hd.KurFiyat(app, "HAS", "satis"), Hd.KurFiyat(app, "CEYREK", "satis")));
    }

    [Fact]
    public void SektorAyariVeKatalogIkinciYukleme()
    {
        var app = Ortam.Demo();
        Assert.Equal(20m, Cevir.Ondalik(app.SektorAyar("kdv_orani", 20)));
        app.AyarYaz("sektor_kdv_orani", "18");
        Assert.Equal(18m, Cevir.Ondalik(app.SektorAyar("kdv_orani", 20)));
        int kasalar = app.Say("kasa"), kurlar = app.Say("kur");
        Hd.KatalogYukle(app);
        Assert.Equal((4, kasalar, kurlar), (app.Say("ayar_tanim"), app.Say("kasa"), app.Say("kur")));
    }

    [Fact]
    public void TurkceBicimlerVeTarihHesabi()
    {
        Assert.Equal("1.234,50 ₺", Tr.ParaBicim(1234.5m));
        Assert.Equal("bin iki yüz otuz dört lira elli kuruş", Tr.Yaziyla(1234.5m));
        Assert.Equal("2026-02-28", Tr.TarihEkle("2026-01-31", 1, "month"));
        Assert.Equal(-3, Tr.GunFarki("2026-03-02", "2026-02-27"));
        Assert.Equal("12.09.2026", Tr.TarihBicim("2026-09-12"));
        Demo.Tohum(7);
        string t = Demo.Tckn();
        var d = t.Select(c => c - '0').ToArray();
        Assert.Equal(((d[0] + d[2] + d[4] + d[6] + d[8]) * 7 - (d[1] + d[3] + d[5] + d[7])) % 10, d[9]);
        Assert.Equal(d.Take(10).Sum() % 10, d[10]);
        Demo.Tohum(7);
        Assert.Equal(t, Demo.Tckn());
    }
}
