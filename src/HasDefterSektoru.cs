/*
 * Plugs a jewellery and bullion trading sector into the shared interface framework by subclassing
 * ArayuzSektoru. It supplies brand details and login texts, then registers every per-table hook on
 * the given Davranis object. These hooks cover before and after save, before delete, computed
 * columns, row colours, action conditions and list filters, plus dashboard panels, reports,
 * printable documents, custom pages, demo data and tests. EkranSenaryolari looks up sample rows in
 * the database and yields only the screen scenarios whose inputs were found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace HasDefter;

public sealed class HasDefterSektoru : ArayuzSektoru
{
    /// <summary>
    /// Each GirisMaddeleri entry joins an icon key and its text with a pipe.
    /// </summary>
    public override Marka Marka { get; } = new Marka
    {
        Ad = "HasDefter",
        AsciiAd = "HasDefter",
        UrunKodu = "HD",
        Sektor = "Kuyumcular ve Sarraflar",
        Slogan = "Adet, gram ve has olarak stok; çok cinsli cari ve kasa; tek ekranda takas",
        Renk = "#8a5c0b",
        Ikon = "mucevher",
        Surum = "1.0.0",
        GirisMaddeleri = new[]
        {
            "sepet|Satış, hurda alım ve takas tek fişte; karışık ödeme, kalanı TL ya da has cariye",
            "terazi|Ayar ve milyem bazlı has dönüşümü, has kâr ve özel matrahlı KDV",
            "artis|Makaslı kur yönetimi, vitrin fiyat ekranı ve barkodlu etiket",
            "kalkan|MASAK eşiği, bağlantılı işlem ve 10 iş günlük STB takibi",
            "cuzdan|TL / USD / EUR / HAS cari ve kasa, atölye fire, gün sonu sayımı",
        },
    };

    public override string GirisBasligi { get => "Stok, kasa ve cari has olarak tek defterde."; }
    public override string FirmaEtiketi { get => "Kuyumcu"; }
    public override string FirmaOrnegi { get => "Örn. Yıldız Kuyumculuk"; }
    public override string DemoFirmaAdi { get => "Yıldız Kuyumculuk"; }

    /// <summary>
    /// Hooks are grouped by table. A table with both a KaydetOnce and a KaydetSonra handler gets
    /// one of each, so save logic for that table is split between the two phases.
    /// </summary>
    public override void Davranislar(Davranis d)
    {
        d.Baslangic(Hd.KatalogYukle);
        d.KaydetOnce("ayar_tanim", (a, eski, app, kalemler) => Hd.AyarOnce(a, eski, app));
        d.KaydetOnce("kur", (k, eski, app, kalemler) => Hd.KurOnce(k, eski, app));
        d.KaydetSonra("kur", (k, eski, app, kalemler) => Hd.KurSonra(k, eski, app));
        d.SilOnce("kur", Hd.KurSilOnce);

        // Each balance column is shown only when the user may read cari_hareket, and is null
        // otherwise. Each of the four columns calls CariBakiye on its own and picks one currency
        // key, so a visible row triggers four separate balance lookups.
        d.Sanal("musteri", "bakiye_tl", (k, app) => app.Kimlik.Izin("cari_hareket", "oku") ? Hd.CariBakiye(app, k.Id)["TL"] : null);
        d.Sanal("musteri", "bakiye_has", (k, app) => app.Kimlik.Izin("cari_hareket", "oku") ? Hd.CariBakiye(app, k.Id)["HAS"] : null);
        d.Sanal("musteri", "bakiye_usd", (k, app) => app.Kimlik.Izin("cari_hareket", "oku") ? Hd.CariBakiye(app, k.Id)["USD"] : null);
        d.Sanal("musteri", "bakiye_eur", (k, app) => app.Kimlik.Izin("cari_hareket", "oku") ? Hd.CariBakiye(app, k.Id)["EUR"] : null);
        d.DetayEk("musteri", HdArayuz.CariOzeti);
        // Action 0 on a customer is offered only while the aktif field is non-empty.
        d.IslemKosulu("musteri", 0, (k, app) => !Cevir.Bos(k["aktif"]));
        // kara_liste gives red and yuksek_risk gives yellow. Any other risk value leaves the row
        // uncoloured.
        d.SatirRengi("musteri", (k, app) => k.Metin("risk_durumu") == "kara_liste" ? "kirmizi"
            : k.Metin("risk_durumu") == "yuksek_risk" ? "sari" : null);

        // The stock value is cast to long, so any fractional part is dropped before it is shown.
        d.Sanal("urun_tanim", "stok_adet", (k, app) => (long)Hd.TanimStok(app, k, 0));
        d.SilOnce("urun_tanim", Hd.UrunTanimSilOnce);
        // Red only when a positive kritik_stok is set and stock is present and at or below it. For
        // example, kritik_stok 5 and stok_adet 5 gives red. A kritik_stok of 0 never colours the
        // row.
        d.SatirRengi("urun_tanim", (k, app) => k.Tam("kritik_stok") > 0 && k["stok_adet"] != null && k.Tam("stok_adet") <= k.Tam("kritik_stok") ? "kirmizi" : null);

        // Waiting days are computed only for items in a sellable status that have an entry date.
        // Items that are sold or have no date get null.
        d.Sanal("urun", "bekleme_gun", (k, app) => Hd.Satilabilir.Contains(k.Metin("durum")) && !Cevir.Bos(k["giris_tarihi"])
            ? (long?)Tr.GunFarki(k.Metin("giris_tarihi"), Tr.Bugun()) : null);
        d.KaydetOnce("urun", (u, eski, app, kalemler) => Hd.UrunOnce(u, eski, app));
        d.SilOnce("urun", Hd.UrunSilOnce);
        d.IslemKosulu("urun", 0, (k, app) => Hd.Satilabilir.Contains(k.Metin("durum")));
        // The satildi check comes first, so a sold item is grey even if it waited long. Otherwise
        // more than 365 waiting days, such as 400, gives yellow.
        d.SatirRengi("urun", (k, app) => k.Metin("durum") == "satildi" ? "gri"
            : k.Tam("bekleme_gun") > 365 ? "sari" : null);

        d.Sanal("kasa", "bakiye", (k, app) => Hd.KasaBakiye(app, k, null));
        // A till with no cins is treated as TL when its unit is derived.
        d.Sanal("kasa", "birim", (k, app) => Hd.KasaBirim(k.MetinVeyaNull("cins") ?? "TL"));
        d.SilOnce("kasa", Hd.KasaSilOnce);

        d.KaydetOnce("islem", (i, eski, app, kalemler) => Hd.IslemOnce(i, eski, app, kalemler));
        d.KaydetSonra("islem", (i, eski, app, kalemler) => Hd.IslemSonra(i, eski, app));
        d.SilOnce("islem", Hd.IslemSilOnce);
        d.DetayEk("islem", HdArayuz.IslemOzeti);
        // Transactions waiting for identity details show red and cancelled ones grey. This takes
        // precedence over any other status.
        d.SatirRengi("islem", (k, app) => k.Metin("durum") == "kimlik_bekliyor" ? "kirmizi"
            : k.Metin("durum") == "iptal" ? "gri" : null);

        d.KaydetOnce("kasa_hareket", (k, eski, app, kalemler) => Hd.KasaHareketOnce(k, eski, app));
        d.SilOnce("kasa_hareket", Hd.KasaHareketSilOnce);
        d.SatirRengi("kasa_hareket", (k, app) => k.Metin("yon") == "cikis" ? "sari" : null);

        d.KaydetOnce("cari_hareket", (h, eski, app, kalemler) => Hd.CariOnce(h, eski, app));
        d.KaydetSonra("cari_hareket", (h, eski, app, kalemler) => Hd.CariSonra(h, eski, app));
        d.SilOnce("cari_hareket", Hd.CariSilOnce);
        // Any movement with a positive borc is highlighted yellow. Credit-only movements stay
        // plain.
        d.SatirRengi("cari_hareket", (k, app) => k.Ondalik("borc") > 0 ? "sari" : null);

        d.FormOnce("masak_kayit", (m, app, id) => Hd.MasakFormOnce(m, app, id));
        d.KaydetOnce("masak_kayit", (m, eski, app, kalemler) => Hd.MasakOnce(m, eski, app));
        d.KaydetSonra("masak_kayit", (m, eski, app, kalemler) => Hd.MasakSonra(m, eski, app));
        d.SilOnce("masak_kayit", Hd.MasakSilOnce);
        // Rows are coloured only while stb_durumu is degerlendirmede. They turn red once
        // stb_son_tarih is earlier than today, and stay yellow otherwise. The comparison is
        // ordinal, so both strings must share the same zero-padded, year-first date form for the
        // order to be chronological.
        d.SatirRengi("masak_kayit", (k, app) => k.Metin("stb_durumu") != "degerlendirmede" ? null
            : !Cevir.Bos(k["stb_son_tarih"]) && string.CompareOrdinal(k.Metin("stb_son_tarih"), Tr.Bugun()) < 0 ? "kirmizi"
            : "sari");

        d.KaydetOnce("emanet", (e, eski, app, kalemler) => Hd.EmanetOnce(e, eski, app, kalemler));
        d.KaydetSonra("emanet", (e, eski, app, kalemler) => Hd.EmanetSonra(e, eski, app));
        d.SilOnce("emanet", Hd.EmanetSilOnce);
        // Open or partly returned deposits turn red once their return deadline string sorts before
        // today.
        d.SatirRengi("emanet", (k, app) => (k.Metin("durum") is "acik" or "kismi_iade")
            && !Cevir.Bos(k["son_iade_tarihi"]) && string.CompareOrdinal(k.Metin("son_iade_tarihi"), Tr.Bugun()) < 0 ? "kirmizi" : null);

        // New work orders take their fire tolerance from the fire_tolerans sector setting, with 1
        // passed as the default.
        d.Varsayilan("is_emri", "fire_tolerans_yuzde", app => app.SektorAyar("fire_tolerans", 1));
        d.KaydetOnce("is_emri", (k, eski, app, kalemler) => Hd.IsEmriOnce(k, eski, app));
        d.KaydetSonra("is_emri", (k, eski, app, kalemler) => Hd.IsEmriSonra(k, eski, app));
        d.SilOnce("is_emri", Hd.IsEmriSilOnce);
        // Users with the atolye role get a list condition on sorumlu_usta. Other roles get no
        // condition from this callback.
        d.ListeKosul("is_emri", app => app.Kimlik.Rol == "atolye" ? new Kosul { ["sorumlu_usta"] = ":kullanici" } : null);
        d.DetayEk("is_emri", HdArayuz.IsEmriOzeti);
        // Checks run in order, so an unapproved tolerance breach (red) outranks an overdue alindi
        // or atolyede order (yellow), which outranks a hazir order (green).
        d.SatirRengi("is_emri", (k, app) => !Cevir.Bos(k["tolerans_asimi"]) && Cevir.Bos(k["yonetici_onay"]) ? "kirmizi"
            : k.Metin("durum") is "alindi" or "atolyede" && !Cevir.Bos(k["teslim_tarihi"])
                && string.CompareOrdinal(k.Metin("teslim_tarihi"), Tr.Bugun()) < 0 ? "sari"
            : k.Metin("durum") == "hazir" ? "yesil" : null);

        d.KaydetOnce("gun_sonu", (g, eski, app, kalemler) => Hd.GunSonuOnce(g, eski, app, kalemler));
        // A day-end count that exceeded tolerance stays red until its durum becomes onaylandi.
        d.SatirRengi("gun_sonu", (k, app) => !Cevir.Bos(k["tolerans_asimi"]) && k.Metin("durum") != "onaylandi" ? "kirmizi" : null);

        d.PanoOzel(6, HdArayuz.PanoKur);
        d.PanoOzel(7, HdArayuz.PanoKasalar);
        d.PanoOzel(9, HdArayuz.PanoOzelGunler);

        d.Rapor("cari-bakiye", HdRaporlar.CariBakiye);
        d.Rapor("masak-takip", HdRaporlar.MasakTakip);

        d.BelgeKosulu("islem-fisi", (k, app) => k.Metin("durum") != "iptal");
        // The expense voucher is offered only when the transaction bought something for TL,
        // meaning toplam_alis_tl is above 0, and was not cancelled.
        d.BelgeKosulu("gider-pusulasi", (k, app) => k.Ondalik("toplam_alis_tl") > 0 && k.Metin("durum") != "iptal");
        d.BelgeYaz("islem-fisi", HdBelgeler.IslemFisi);
        d.BelgeYaz("gider-pusulasi", HdBelgeler.GiderPusulasi);
        d.BelgeYaz("cari-ekstre", HdBelgeler.CariEkstre);

        d.Sayfa("tezgah", TezgahSayfasi.Ciz);
        d.Sayfa("kur-vitrin", KurVitrinSayfasi.Ciz);
        d.Sayfa("etiket", EtiketSayfasi.Ciz);
        d.Sayfa("gun-sonu-sayim", GunSonuSayimSayfasi.Ciz);

        d.Demo(HdDemo.Yukle);
        // Tests are registered last, after every hook they may exercise.
        HdTestler.Kaydet(d);
    }

    /// <summary>
    /// Each id lookup treats 0 as not found. Scenarios that need a missing id are skipped rather
    /// than yielded with empty inputs.
    /// </summary>
    public override IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app)
    {
        // Takes the first vitrinde product by id, so the scenario is repeatable.
        var urun = app.Listele("urun", new Kosul { ["durum"] = "vitrinde" }, "id ASC", 1).FirstOrDefault();
        long ayar22 = app.Db.DegerTam("SELECT `id` FROM `ayar_tanim` WHERE `milyem` = 916 ORDER BY `id` LIMIT 1");
        long musteri = app.Db.DegerTam("SELECT `id` FROM `musteri` WHERE `tur` = 'perakende' AND `aktif` = 1 ORDER BY `id` LIMIT 1");
        long ceyrek = app.Db.DegerTam("SELECT ut.`id` FROM `urun_tanim` ut JOIN `kur` k ON k.`id` = ut.`kur_id` WHERE k.`sembol` = 'CEYREK' ORDER BY ut.`id` LIMIT 1");
        // The trade scenario needs a product, a milyem-916 ayar and an active retail customer all
        // at once. The quarter coin is optional.
        if (urun != null && ayar22 != 0 && musteri != 0)
        {
            // The _0 suffix addresses the first line of the counter form. The balance left after
            // the card payment is booked to the customer's TL account.
            var t = new Dictionary<string, object?>
            {
                ["musteri_id"] = musteri, ["barkod_0"] = urun.Metin("barkod"), ["h_ayar_0"] = ayar22,
                ["h_brut_0"] = "8.4", ["odeme_kart"] = "5000", ["kalan_cari_cinsi"] = "TL",
            };
            // When a CEYREK product exists, its ss_ field is given a quantity of 2. For example,
            // id 12 gives the key ss_12.
            if (ceyrek != 0) t["ss_" + ceyrek] = "2";
            yield return new EkranSenaryosu("sayfa-tezgah-takas", "s:tezgah", t);
        }
        if (musteri != 0) yield return new EkranSenaryosu("sayfa-tezgah-cari", "s:tezgah", new { musteri_id = musteri });
        yield return new EkranSenaryosu("sayfa-kur-vitrin-ekran", "s:kur-vitrin", new { vitrin = 1 });
        if (ayar22 != 0) yield return new EkranSenaryosu("sayfa-etiket-22-ayar", "s:etiket", new { ayar = ayar22, durum = "vitrinde" });
        // Yesterday's date is formatted with the invariant culture, so the yyyy-MM-dd text does
        // not depend on the thread's culture.
        string dun = Saat.Bugun.AddDays(-1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        yield return new EkranSenaryosu("sayfa-gun-sonu-dun", "s:gun-sonu-sayim", new { tarih = dun });
    }
}
