/*
 * Handles workshop orders, custody records and the end-of-day count. Saving a workshop order
 * derives has weights and waste, and IsEmriSonra then deletes that order's movements on the
 * workshop's account and writes them again while the order is hazir or teslim_edildi. Custody
 * records lent to a customer move their barcoded pieces to 'emanette' and back to 'vitrinde':
 * EmanetOnce checks the pieces and releases removed ones, and EmanetSonra marks those read back
 * from the record's stored lines. SistemKalemleri builds the expected figures for a count, and
 * GunSonuOnce compares the counted lines with them using a tolerance that depends on the line
 * type.
 */
using CY.Veri;

namespace HasDefter;

// Hd: workshop orders, the custody book and the end-of-day count.
public static partial class Hd
{
    /// <summary>
    /// An empty id gives milyem 0, which zeroes any has weight derived from it.
    /// </summary>
    static decimal AyarMilyem(Uygulama app, object? ayarId) =>
        Cevir.Bos(ayarId) ? 0 : app.Db.DegerOndalik("SELECT `milyem` FROM `ayar_tanim` WHERE `id` = ?", Cevir.Tam(ayarId));

    // ---------- Workshop orders ----------

    static bool IsKapali(Kayit k) => k.Metin("durum") is "hazir" or "teslim_edildi";

    public static void IsEmriOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        if (Cevir.Bos(k["tarih"])) k["tarih"] = Tr.Bugun();
        // The customer's gold in has is gross × milyem / 1000: 20 g at 585 gives 11.700 g.
        decimal giris = Yuvarla(k.Ondalik("giris_brut_gram") * AyarMilyem(app, k["giris_ayar_id"]) / 1000, 3);
        k["giris_has"] = giris;
        // Remaining fee is fee minus deposit and turns negative when the deposit is larger.
        k["kalan_ucret"] = Yuvarla(k.Ondalik("musteri_ucreti") - k.Ondalik("kapora"), 2);
        // Nothing is known about the waste until the workshop returns the piece.
        if (k["donen_gram"] is null or "")
        {
            // Clearing the returned weight also clears the derived waste and the tolerance flag.
            k["donen_has"] = k["fire_has"] = k["fire_orani"] = null;
            k["tolerans_asimi"] = 0;
            return;
        }
        decimal donen = Yuvarla(k.Ondalik("donen_gram") * k.Ondalik("donen_milyem") / 1000, 3);
        // A special order is made from the workshop's gold only; otherwise the customer's gold counts too.
        decimal hesap = k.Ondalik("atolyeye_verilen_has") + (k.Metin("tur") != "ozel_siparis" ? giris : 0);
        // Waste is expected has minus returned has: 10.000 g given to the workshop plus 11.700 g
        // of customer gold against 21.000 g returned gives 0.700 g, a ratio of 3.23 percent.
        // Negative waste means more came back; zero expected has gives ratio 0.
        decimal fire = Yuvarla(hesap - donen, 3);
        decimal oran = hesap != 0 ? Yuvarla(fire / hesap * 100, 2) : 0;
        // Only a ratio strictly above the tolerance counts; an equal ratio is within it.
        bool asim = oran > k.Ondalik("fire_tolerans_yuzde");
        k["donen_has"] = donen;
        k["fire_has"] = fire;
        k["fire_orani"] = oran;
        k["tolerans_asimi"] = asim ? 1 : 0;
        // An excess is recorded while the order is open, but closing the order needs yonetici_onay
        // filled.
        if (asim && IsKapali(k) && Cevir.Bos(k["yonetici_onay"]))
            throw new Hata($"Fire toleransı aşıldı (%{Tr.SayiKisa(oran)} > %{Tr.SayiKisa(k["fire_tolerans_yuzde"])}); " +
                           "iş yönetici onayı olmadan hazır ya da teslim edildi yapılamaz.");
    }

    /// <summary>Keeps the workshop's account in step: waste in HAS and labour in TL while the order is done.</summary>
    public static void IsEmriSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Movements are deleted and written again on every save, so edits to waste, labour, state
        // or workshop leave no stale rows and a reopened order keeps none.
        app.Db.Calistir("DELETE FROM `cari_hareket` WHERE `is_emri_id` = ?", k.Id);
        if (!IsKapali(k) || Cevir.Bos(k["atolye_id"])) return;
        // The document number is read from the stored row, and is empty when null.
        string belge = app.Db.DegerMetin("SELECT `belge_no` FROM `is_emri` WHERE `id` = ?", k.Id) ?? "";
        // Each movement goes through Kaydet; by BorcTurleri, atolye_fire is a debit and
        // atolye_fire_iade and atolye_iscilik are credits.
        void Yaz(string tur, string cins, decimal miktar, string aciklama) => app.Kaydet("cari_hareket", new Kayit
        {
            ["tarih"] = k.Metin("tarih"), ["musteri_id"] = k.Tam("atolye_id"), ["tur"] = tur, ["cins"] = cins,
            ["miktar"] = miktar, ["is_emri_id"] = k.Id, ["belge_no"] = belge,
            ["aciklama"] = aciklama + ": " + k.Metin("urun_aciklama"),
        }, s: Sessiz);
        decimal fire = k.Ondalik("fire_has");
        // Positive waste is booked as atolye_fire and negative as atolye_fire_iade, always as a
        // positive HAS amount.
        if (fire != 0) Yaz(fire > 0 ? "atolye_fire" : "atolye_fire_iade", "HAS", Math.Abs(fire), "Atölye firesi");
        // Labour is booked only when positive.
        if (k.Ondalik("atolye_iscilik") > 0) Yaz("atolye_iscilik", "TL", k.Ondalik("atolye_iscilik"), "Atölye işçiliği");
    }

    /// <summary>
    /// Removes the order's workshop-account movements before the order itself goes.
    /// </summary>
    public static void IsEmriSilOnce(Kayit k, Uygulama app) =>
        app.Db.Calistir("DELETE FROM `cari_hareket` WHERE `is_emri_id` = ?", k.Id);

    // ---------- Custody book ----------

    /// <summary>True while the record keeps its pieces out of the sale pool.</summary>
    static bool Odunc(Kayit? e) => e is not null && e.Metin("yon") == "musteriye_verildi" && e.Metin("durum") is "acik" or "kismi_iade";

    /// <summary>
    /// Only pieces still 'emanette' return to the showcase, so a piece whose state changed since
    /// keeps it.
    /// </summary>
    static void Vitrine(Uygulama app, IEnumerable<long> urunler)
    {
        foreach (long u in urunler)
            app.Db.Calistir("UPDATE `urun` SET `durum` = 'vitrinde' WHERE `id` = ? AND `durum` = 'emanette'", u);
    }

    /// <summary>
    /// Lines without urun_id are not barcoded pieces and are skipped.
    /// </summary>
    static List<long> Parcalar(IEnumerable<Kayit> kalemler) =>
        kalemler.Where(x => !Cevir.Bos(x["urun_id"])).Select(x => x.Tam("urun_id")).ToList();

    public static void EmanetOnce(Kayit e, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        if (Cevir.Bos(e["tarih"])) e["tarih"] = Tr.Bugun();
        if (Cevir.Bos(e["durum"])) e["durum"] = "acik";
        // The stored pieces before this save, used both to release removed pieces and to skip
        // pieces this record already lends.
        List<long> onceki = eski is null ? [] : Parcalar(app.Kalemler("emanet", eski.Id));
        // A null kalemler means the lines are not changing in this save.
        if (kalemler is not null)
        {
            foreach (var l in kalemler)
            {
                // milyem defaults from the line's purity, and has weight is gross × milyem / 1000.
                if (Cevir.Bos(l["milyem"])) l["milyem"] = AyarMilyem(app, l["ayar_id"]);
                l["has_gram"] = Yuvarla(l.Ondalik("brut_gram") * l.Ondalik("milyem") / 1000, 3);
            }
            // Pieces taken off a lent record go back to the showcase.
            if (Odunc(eski)) Vitrine(app, onceki.Except(Parcalar(kalemler)));
        }
        // Records that do not lend pieces need no availability check.
        if (!Odunc(e)) return;
        // Checks the new lines, or the stored ones when lines are unchanged, as when only the
        // state moves back to acik.
        foreach (long u in Parcalar(kalemler ?? app.Kalemler("emanet", eski?.Id ?? 0)))
        {
            if (Odunc(eski) && onceki.Contains(u)) continue;   // already lent by this record
            // Each newly lent piece must be vitrinde or stokta; a missing piece reads as an empty
            // state and fails.
            string durum = app.Db.DegerMetin("SELECT `durum` FROM `urun` WHERE `id` = ?", u) ?? "";
            if (!Satilabilir.Contains(durum))
                throw new Hata($"{app.GorunumAdi("urun", u)} emanete verilemez: parça satışa açık değil ({durum}).");
        }
    }

    public static void EmanetSonra(Kayit e, Kayit? eski, Uygulama app)
    {
        // Reads the record's stored lines by its id.
        var parcalar = Parcalar(app.Kalemler("emanet", e.Id));
        // While lending, every piece is marked emanette; once the record stops lending, its pieces
        // go back through Vitrine.
        if (Odunc(e))
            foreach (long u in parcalar)
                app.Db.Calistir("UPDATE `urun` SET `durum` = 'emanette' WHERE `id` = ?", u);
        else if (Odunc(eski)) Vitrine(app, parcalar);
    }

    public static void EmanetSilOnce(Kayit e, Uygulama app)
    {
        // Deleting a record given to a customer releases its pieces whatever its state; Vitrine
        // touches only those still 'emanette'.
        if (e.Metin("yon") == "musteriye_verildi") Vitrine(app, Parcalar(app.Kalemler("emanet", e.Id)));
    }

    // ---------- End-of-day count ----------

    /// <summary>One line of the end-of-day count as the system sees it.</summary>
    public sealed class SistemKalemi
    {
        /// <summary>"kasa", "vitrin_ayar" or "sarrafiye".</summary>
        public required string KalemTipi { get; init; }
        public long? KasaId { get; init; }
        public long? AyarId { get; init; }
        public long? UrunTanimId { get; init; }
        public required string Aciklama { get; init; }
        /// <summary>
        /// Expected quantity in Birim, compared with the counted figure.
        /// </summary>
        public decimal SistemMiktar { get; init; }
        /// <summary>"TL", "USD", "EUR", "g" or "adet".</summary>
        public required string Birim { get; init; }
        /// <summary>The TL value of one unit.</summary>
        public decimal BirimDeger { get; init; }

        /// <summary>The count line that gun_sonu saves.</summary>
        public Kayit KayitOlarak(decimal sayilan, string? aciklama) => new()
        {
            ["kalem_tipi"] = KalemTipi, ["kasa_id"] = KasaId, ["ayar_id"] = AyarId, ["urun_tanim_id"] = UrunTanimId,
            ["aciklama"] = Aciklama, ["sistem_miktar"] = SistemMiktar, ["birim"] = Birim, ["birim_deger"] = BirimDeger,
            ["sayilan"] = sayilan, ["fark"] = sayilan - SistemMiktar,
            ["fark_tl"] = Yuvarla((sayilan - SistemMiktar) * BirimDeger, 2), ["fark_aciklama"] = aciklama,
        };
    }

    /// <summary>
    /// Totals of the day's transactions that are not cancelled, filled by GunOzetiHesapla.
    /// </summary>
    public sealed class GunOzeti
    {
        public int Islem { get; init; }
        public decimal Satis { get; init; }
        public decimal Alis { get; init; }
        public decimal CikanHas { get; init; }
        public decimal GirenHas { get; init; }
        public decimal HasKar { get; init; }
        /// <summary>
        /// Transactions whose fatura_durumu is kesilecek.
        /// </summary>
        public int Faturasiz { get; init; }
        /// <summary>
        /// Transactions in the kimlik_bekliyor state.
        /// </summary>
        public int Kimlik { get; init; }
    }

    /// <summary>Cash boxes at the end of the day; showcase gold per purity and coins as of now.</summary>
    public static List<SistemKalemi> SistemKalemleri(Uygulama app, string tarih)
    {
        var liste = new List<SistemKalemi>();
        // The HAS buy price is read once and reused for HAS, scrap and showcase values.
        decimal hasAlis = KurFiyat(app, "HAS", "alis");
        foreach (var kasa in app.Listele("kasa", null, "id ASC"))
        {
            // A box without cins is treated as TL.
            string cins = kasa.MetinVeyaNull("cins") ?? "TL";
            // TL value of one unit: currencies at their buy rate, HAS at HAS buy, scrap at HAS buy
            // × its box's milyem / 1000 (585 gives 0.585 × HAS buy), and TL or any other kind at
            // 1.
            decimal birimDeger = cins switch
            {
                "USD" or "EUR" => KurFiyat(app, cins, "alis"),
                "HAS" => hasAlis,
                "hurda" => hasAlis * AyarMilyem(app, kasa["ayar_id"]) / 1000,
                _ => 1,
            };
            // Box balances are taken up to 23:59:59 of the given day.
            liste.Add(new SistemKalemi
            {
                KalemTipi = "kasa", KasaId = kasa.Id, AyarId = cins == "hurda" ? kasa.Tam("ayar_id") : null,
                Aciklama = kasa.MetinVeyaNull("ad") ?? cins, SistemMiktar = KasaBakiye(app, kasa, tarih + " 23:59:59"),
                Birim = KasaBirim(cins), BirimDeger = birimDeger,
            });
        }
        // One placeholder per sellable state, bound after the purity id in the same order.
        string yerTutucular = string.Join(", ", Satilabilir.Select(_ => "?"));
        // Showcase gold is the gross weight, stones included, of sellable pieces per gold purity
        // as of now, not as of the given date.
        foreach (var ayar in app.Listele("ayar_tanim", new Kosul { ["maden"] = "altin" }, "vitrin_sira ASC, milyem DESC"))
        {
            var parametreler = new List<object?> { ayar.Id };
            parametreler.AddRange(Satilabilir);
            liste.Add(new SistemKalemi
            {
                KalemTipi = "vitrin_ayar", AyarId = ayar.Id, Aciklama = "Vitrin " + ayar.Metin("ad"), Birim = "g",
                SistemMiktar = app.Db.DegerOndalik($"SELECT COALESCE(SUM(`brut_gram`), 0) FROM `urun` WHERE `ayar_id` = ? AND `durum` IN ({yerTutucular})", parametreler.ToArray()),
                BirimDeger = hasAlis * ayar.Ondalik("milyem") / 1000,
            });
        }
        // Definitions tracked by count become coin lines valued at the buy rate of their linked
        // symbol, or 0 without one.
        foreach (var t in app.Listele("urun_tanim", new Kosul { ["takip_tipi"] = "adet" }, "id ASC"))
        {
            string? sembol = Cevir.Bos(t["kur_id"]) ? null : app.Db.DegerMetin("SELECT `sembol` FROM `kur` WHERE `id` = ?", t.Tam("kur_id"));
            liste.Add(new SistemKalemi
            {
                KalemTipi = "sarrafiye", UrunTanimId = t.Id, Aciklama = t.Metin("ad"), Birim = "adet",
                SistemMiktar = TanimStok(app, t.Id), BirimDeger = sembol is null ? 0 : KurFiyat(app, sembol, "alis"),
            });
        }
        return liste;
    }

    public static decimal GunSonuTolerans(Uygulama app, string kalemTipi, long? kasaId)
    {
        decimal Ayar(string ad, decimal v) => Cevir.Ondalik(app.SektorAyar(ad, v));
        // Showcase lines and gold boxes use the gram tolerance (default 0.01), other boxes the TL
        // tolerance (default 1), and coin or unknown line types 0.
        if (kalemTipi == "vitrin_ayar") return Ayar("gun_sonu_tolerans_gram", 0.01m);
        if (kalemTipi != "kasa") return 0;
        // A missing or unknown box reads as non-gold and gets the TL tolerance.
        string cins = kasaId is { } id ? app.Db.DegerMetin("SELECT `cins` FROM `kasa` WHERE `id` = ?", id) ?? "" : "";
        return cins is "HAS" or "hurda" ? Ayar("gun_sonu_tolerans_gram", 0.01m) : Ayar("gun_sonu_tolerans_tl", 1);
    }

    /// <summary>The day's transactions that are not cancelled.</summary>
    public static GunOzeti GunOzetiHesapla(Uygulama app, string tarih)
    {
        // The day runs from 00:00:00 to 23:59:59 of the given date, both ends included.
        var r = app.Db.Satirlar("SELECT `toplam_satis_tl`, `toplam_alis_tl`, `cikan_has`, `giren_has`, `has_kar`, `fatura_durumu`, `durum` " +
            "FROM `islem` WHERE `tarih_saat` >= ? AND `tarih_saat` <= ? AND COALESCE(`durum`, '') <> 'iptal'",
            tarih + " 00:00:00", tarih + " 23:59:59");
        return new GunOzeti
        {
            Islem = r.Count,
            Satis = r.Sum(x => x.Ondalik("toplam_satis_tl")),
            Alis = r.Sum(x => x.Ondalik("toplam_alis_tl")),
            CikanHas = r.Sum(x => x.Ondalik("cikan_has")),
            GirenHas = r.Sum(x => x.Ondalik("giren_has")),
            HasKar = r.Sum(x => x.Ondalik("has_kar")),
            Faturasiz = r.Count(x => x.Metin("fatura_durumu") == "kesilecek"),
            Kimlik = r.Count(x => x.Metin("durum") == "kimlik_bekliyor"),
        };
    }

    public static void GunSonuOnce(Kayit g, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        // An empty date becomes today and an empty counter the current user.
        if (Cevir.Bos(g["tarih"])) g["tarih"] = Tr.Bugun();
        if (Cevir.Bos(g["sayan"])) g["sayan"] = app.Kimlik.Kullanici?.Id;
        if (kalemler is null) return;   // lines kept as stored, so are their totals
        decimal toplam = 0;
        bool asim = false;
        foreach (var l in kalemler)
        {
            // Differences are recomputed here, not taken from the caller: counting 1003 TL against
            // 1000 gives fark 3 and fark_tl 3.00.
            decimal fark = l.Ondalik("sayilan") - l.Ondalik("sistem_miktar");
            l["fark"] = fark;
            l["fark_tl"] = Yuvarla(fark * l.Ondalik("birim_deger"), 2);
            // The total adds the rounded line differences, so lines may offset each other in the
            // total while each one is still checked against its own tolerance.
            toplam += l.Ondalik("fark_tl");
            long? kasaId = Cevir.Bos(l["kasa_id"]) ? null : l.Tam("kasa_id");
            // A difference beyond tolerance in either direction flags the count; the added
            // 0.000000001 lets a difference equal to the tolerance pass, and any coin difference
            // is flagged.
            if (Math.Abs(fark) > GunSonuTolerans(app, l.Metin("kalem_tipi"), kasaId) + 0.000000001m) asim = true;
        }
        g["toplam_fark_tl"] = toplam;
        g["tolerans_asimi"] = asim ? 1 : 0;
    }
}
