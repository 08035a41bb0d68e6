/*
 * Computes, checks and posts counter transactions and their MASAK identity records. IslemOnizle
 * prices each line (a barcoded piece, a coin or bar by symbol, or scrap by purity) and derives the
 * header's rates, type, totals, payments, remaining balance, HAS profit, special VAT base and
 * MASAK flag, all without writing. IslemOnce runs that computation before a save, checks the cash
 * limit, the remaining balance and any state change, and hands back the computed lines. IslemSonra
 * then marks the pieces sold and rewrites the cash and account movements, or undoes them on
 * cancel. The MASAK hooks fill identity fields and deadlines, and saving an identity record
 * completes a transaction that is waiting for it.
 */
using CY.Veri;

namespace HasDefter;

// Hd: the counter transaction (sale, scrap purchase, trade-in, payments, cancel) and MASAK.
public static partial class Hd
{
    /// <summary>A transaction computed without writing: the header with every computed field, and its lines.</summary>
    public sealed class IslemHesabi
    {
        /// <summary>
        /// The caller's header copied, with every computed field set over it.
        /// </summary>
        public required Kayit Ozet { get; init; }
        /// <summary>
        /// The priced lines, in the order the input lines came.
        /// </summary>
        public required List<Kayit> Kalemler { get; init; }
    }

    /// <summary>One payment: the header field, the amount in its unit, the rate and the TL value.</summary>
    public sealed record Odeme(string Alan, decimal Miktar, decimal Kur, decimal Tl);

    // Payment field → cash box kind, payment type on the cash movement, header field of its rate (null: TL; "has": the HAS buy or sell rate, by the payment's direction).
    static readonly (string Alan, string Kasa, string Tur, string? Kur)[] OdemeAlanlari =
    [
        ("odeme_nakit", "TL", "nakit", null), ("odeme_kart", "pos", "kredi_karti", null),
        ("odeme_havale", "banka", "havale", null), ("odeme_usd", "USD", "doviz", "usd_kuru"),
        ("odeme_eur", "EUR", "doviz", "eur_kuru"), ("odeme_has", "HAS", "has", "has"),
    ];

    /// <summary>
    /// A zero rate gives 0 instead of a DivideByZeroException, so a missing HAS rate makes the
    /// profit part zero rather than failing the preview.
    /// </summary>
    static decimal BolVeyaSifir(decimal a, decimal b) => b == 0 ? 0 : a / b;

    /// <summary>
    /// An ayarId of 0 is stored as null. has_gram uses the purity's milyem, not the applied one:
    /// brut 10, tas 1 and milyem 916 give net 9 and has 9 × 916 / 1000 = 8.244.
    /// </summary>
    static Kayit IslemSatiri(string yon, long ayarId, long adet, decimal brut, decimal tas, long milyem, long uygulanan, decimal tutar) => new()
    {
        ["yon"] = yon, ["ayar_id"] = ayarId == 0 ? null : ayarId, ["adet"] = adet, ["brut_gram"] = brut, ["tas_gram"] = tas,
        ["net_gram"] = brut - tas, ["milyem"] = milyem, ["has_gram"] = Yuvarla((brut - tas) * milyem / 1000, 3),
        ["uygulanan_milyem"] = uygulanan, ["tutar"] = tutar,
    };

    /// <summary>The one computation of a transaction, used by the counter's preview, the demo and the save.</summary>
    public static IslemHesabi IslemOnizle(Uygulama app, Kayit ust, IReadOnlyList<Kayit> kalemler)
    {
        // Read once. Sale pieces are priced at the sell rate and scrap at the buy rate, and the
        // profit converts TL back to HAS with the same two rates.
        decimal hasSatis = KurFiyat(app, "HAS", "satis"), hasAlis = KurFiyat(app, "HAS", "alis");
        // This is 0 for a new transaction. A stored id lets the piece check accept pieces already
        // on this transaction's lines.
        long islemId = ust.Tam("id");
        var satirlar = new List<Kayit>();
        // A running count per symbol, so two lines of the same coin are checked against stock
        // together.
        var satilan = new Dictionary<long, long>();
        // Pieces already on this slip; Add returns false for a repeat, and the piece is then
        // refused.
        var parcalar = new HashSet<long>();
        // Profit in HAS grams, summed over all lines.
        decimal kar = 0;
        foreach (var g in kalemler)
        {
            Kayit s;
            if (!Cevir.Bos(g["urun_id"]))
            {
                // A barcoded piece: priced at its sale fineness and the HAS sell rate plus labour, not at its label price.
                var u = app.Bul("urun", g.Tam("urun_id")) ?? throw new Hata("Satırdaki ürün bulunamadı.");
                // A piece on this transaction's stored lines is still accepted after IslemSonra
                // has marked it sold, so re-saving the slip does not reject its own pieces.
                bool buIslemde = islemId != 0 && app.Db.DegerTam(
                    "SELECT COUNT(*) FROM `islem_kalem` WHERE `islem_id` = ? AND `urun_id` = ?", islemId, u.Id) > 0;
                if (!parcalar.Add(u.Id) || !(Satilabilir.Contains(u.Metin("durum")) || buIslemde))
                    throw new Hata($"{app.GorunumAdi("urun", u.Id)} satılamaz (durum: {app.Goster("urun", "durum", u["durum"])}).");
                long mil = u.Tam("milyem");
                // A sale or cost fineness of 0 or less falls back to the piece's own milyem.
                long satisMil = u.Tam("satis_milyem") > 0 ? u.Tam("satis_milyem") : mil;
                long maliyetMil = u.Tam("maliyet_milyem") > 0 ? u.Tam("maliyet_milyem") : mil;
                decimal netG = u.Ondalik("brut_gram") - u.Ondalik("tas_gram"), iscilik = u.Ondalik("iscilik_tl");
                // With net 9 g, sale fineness 916, HAS sell rate 3000 and labour 500, the price is
                // 9 × 916 / 1000 × 3000 + 500 = 25232 TL.
                s = IslemSatiri("satis", u.Tam("ayar_id"), 1, u.Ondalik("brut_gram"), u.Ondalik("tas_gram"), mil, satisMil,
                    Yuvarla(netG * satisMil / 1000 * hasSatis, 2) + iscilik);
                s["urun_id"] = u.Id;
                s["iscilik_tl"] = iscilik;
                // This continues the example: at a cost fineness of 900 the profit is 25232 / 3000
                // − 9 × 0.9 ≈ 8.4107 − 8.1 = 0.3107 g HAS.
                kar += BolVeyaSifir(s.Ondalik("tutar"), hasSatis) - netG * maliyetMil / 1000;
            }
            else if (!Cevir.Bos(g["urun_tanim_id"]))
            {
                // Coins and gram bars by piece: the symbol's sell price (sale) or buy price (purchase).
                var t = app.Bul("urun_tanim", g.Tam("urun_tanim_id")) ?? throw new Hata("Satırdaki ürün tanımı bulunamadı.");
                // Any direction other than "alis" is taken as a sale.
                string yon = g.Metin("yon") == "alis" ? "alis" : "satis", ad = t.Metin("ad");
                long adet = g.Tam("adet");
                if (adet <= 0) throw new Hata($"{ad}: adet girin.");
                if (yon == "satis")
                {
                    satilan[t.Id] = satilan.GetValueOrDefault(t.Id) + adet;
                    // Stock is compared with the running total for this symbol across all lines so
                    // far.
                    decimal stok = TanimStok(app, t, islemId);
                    if (satilan[t.Id] > stok) throw new Hata($"{ad}: stokta {stok:0} adet var, {satilan[t.Id]} adet satılamaz.");
                }
                // The applied fineness equals the purity's fineness for symbols.
                long mil = (long)AyarMilyem(app, t["ayar_id"]);
                var kur = Cevir.Bos(t["kur_id"]) ? null : app.Bul("kur", t.Tam("kur_id"));
                // The gross is the piece count times the standard gram, with no stone. A symbol
                // without a rate record prices at 0.
                s = IslemSatiri(yon, t.Tam("ayar_id"), adet, adet * t.Ondalik("standart_brut_gram"), 0, mil, mil,
                    Yuvarla(adet * (kur?.Ondalik(yon + "_fiyat") ?? 0), 2));
                s["urun_tanim_id"] = t.Id;
                // On a sale, the HAS value of the money taken minus the HAS given. On a purchase,
                // the HAS received minus the HAS value of the money paid.
                kar += yon == "satis" ? BolVeyaSifir(s.Ondalik("tutar"), hasSatis) - s.Ondalik("has_gram")
                    : s.Ondalik("has_gram") - BolVeyaSifir(s.Ondalik("tutar"), hasAlis);
            }
            else if (!Cevir.Bos(g["ayar_id"]))
            {
                // Scrap: net gram at the applied fineness (default: the purity's scrap buying fineness) and the HAS buy rate.
                var a = app.Bul("ayar_tanim", g.Tam("ayar_id")) ?? throw new Hata("Hurda satırındaki ayar bulunamadı.");
                decimal brut = g.Ondalik("brut_gram"), tas = g.Ondalik("tas_gram");
                // Zero or negative net weight is refused before any price is computed.
                if (brut - tas <= 0) throw new Hata("Hurda satırında net gram (brüt − taş) sıfırdan büyük olmalı.");
                long mil = a.Tam("milyem");
                long varsayilan = a.Tam("hurda_alis_milyem") > 0 ? a.Tam("hurda_alis_milyem") : mil;
                // The applied fineness comes from the line if above 0, else from the purity's
                // scrap buying fineness, else from the purity's milyem.
                long uygulanan = g.Tam("uygulanan_milyem") > 0 ? g.Tam("uygulanan_milyem") : varsayilan;
                long tolerans = Cevir.Tam(app.SektorAyar("tezgah_milyem_tolerans", 5));
                // With a default of 900 and the default tolerance of 5, the range 895 to 905 needs
                // no approval; 906 needs an authorised user.
                if (Math.Abs(uygulanan - varsayilan) > tolerans && !Yetkili(app))
                    throw new Hata($"{a.Metin("ad")} alış milyemi varsayılandan ({varsayilan}) en çok ±{tolerans} farklı olabilir; fazlası yönetici onayı ister.");
                // A piece count of 0 or less is stored as 1. The price uses the applied fineness,
                // while has_gram uses the purity's.
                s = IslemSatiri("alis", a.Id, g.Tam("adet") > 0 ? g.Tam("adet") : 1, brut, tas, mil, uygulanan,
                    Yuvarla((brut - tas) * uygulanan / 1000 * hasAlis, 2));
                // The profit is the gap between the two finenesses. Net 10 g at purity 916 and
                // applied 900 gives 9.16 − 9 = 0.16 g, ignoring rounding.
                kar += s.Ondalik("has_gram") - BolVeyaSifir(s.Ondalik("tutar"), hasAlis);
            }
            else throw new Hata("Her satırda bir ürün, sarrafiye ya da hurda ayarı olmalı.");
            satirlar.Add(s);
        }

        // Sums one field over the lines of one direction.
        decimal Topla(string yon, string alan) => satirlar.Where(x => x.Metin("yon") == yon).Sum(x => x.Ondalik(alan));
        decimal satis = Topla("satis", "tutar"), alis = Topla("alis", "tutar"), iskonto = ust.Ondalik("iskonto_tl");
        decimal cikan = Topla("satis", "has_gram"), giren = Topla("alis", "has_gram");
        // Positive when the customer pays and negative when the shop pays: sales 25232, purchases
        // 8000 and discount 232 give 17000.
        decimal net = Yuvarla(satis - alis - iskonto, 2);
        // Currencies and gold paid by the customer are bought by the shop (buy rate); paid out by the shop, sold (sell rate).
        string kurYonu = net >= 0 ? "alis" : "satis";
        // Copies the caller's header, then sets the computed fields. The type is "alis" without
        // sale lines, "takas" with both directions, and "satis" with sales only.
        var ozet = new Kayit(ust)
        {
            ["has_satis_kuru"] = hasSatis, ["has_alis_kuru"] = hasAlis,
            ["usd_kuru"] = KurFiyat(app, "USD", kurYonu), ["eur_kuru"] = KurFiyat(app, "EUR", kurYonu),
            ["tip"] = !satirlar.Any(x => x.Metin("yon") == "satis") ? "alis"
                : satirlar.Any(x => x.Metin("yon") == "alis") ? "takas" : "satis",
            ["toplam_satis_tl"] = satis, ["toplam_alis_tl"] = alis, ["net_tutar_tl"] = net,
            ["cikan_has"] = cikan, ["giren_has"] = giren, ["net_has"] = cikan - giren,
        };
        // This must follow the construction of ozet, because Odemeler reads the rates just stored
        // on it.
        decimal odenen = Odemeler(ozet, net).Sum(x => x.Tl);
        // Bullion value is the outgoing HAS at the buy rate. The VAT rate defaults to 20.
        decimal kulce = Yuvarla(cikan * hasAlis, 2), kdvOrani = Cevir.Ondalik(app.SektorAyar("kdv_orani", 20));
        // The special base is sales minus discount minus bullion value, and never below 0.
        decimal matrah = Yuvarla(Math.Max(0, satis - iskonto - kulce), 2), brutTutar = satis + alis;
        ozet["odenen_tl"] = odenen;
        // Net 17000 with 15000 paid leaves 2000 owed. Net −5000 with 5000 paid out leaves 0.
        ozet["kalan_tl"] = Yuvarla(net >= 0 ? net - odenen : net + odenen, 2);   // positive: the customer owes
        ozet["has_kar"] = Yuvarla(kar, 3);
        // Uses the profit already rounded to 3 places, so kar_tl matches has_kar × buy rate.
        ozet["kar_tl"] = Yuvarla(Yuvarla(kar, 3) * hasAlis, 2);
        ozet["kulce_bedeli_tl"] = kulce;
        ozet["ozel_matrah_tl"] = matrah;
        // VAT is taken out of a VAT-inclusive base: 1200 at 20 gives 1200 × 20 / 120 = 200.
        ozet["kdv_tl"] = Yuvarla(matrah * kdvOrani / (100 + kdvOrani), 2);
        // Sales and purchases are added, not netted, so a trade-in counts both sides toward MASAK.
        ozet["brut_tutar_tl"] = brutTutar;
        // Baglantili reads the id, customer and time from ozet.
        decimal baglantili = brutTutar + Baglantili(app, ozet);
        decimal esik = Cevir.Ondalik(app.SektorAyar("masak_esik", 185000));
        ozet["baglantili_toplam"] = baglantili;
        // The threshold defaults to 185000, and 0 or less turns the check off. Either this
        // transaction alone or the linked total reaching the threshold sets the flag.
        ozet["masak_gerekli"] = esik > 0 && (brutTutar >= esik || baglantili >= esik) ? 1 : 0;
        return new IslemHesabi { Ozet = ozet, Kalemler = satirlar };
    }

    /// <summary>Gross of the same person's other non-cancelled transactions in the MASAK window before this one's time
    /// (the same customer, or another customer with the same TCKN/VKN).</summary>
    static decimal Baglantili(Uygulama app, Kayit i)
    {
        // Without a customer there is nothing to link.
        if (Cevir.Bos(i["musteri_id"])) return 0;
        // An unparseable time falls back to now.
        var t = DateTime.TryParse(i.Metin("tarih_saat"), Inv, System.Globalization.DateTimeStyles.None, out var z) ? z : Saat.Simdi;
        // The window defaults to 24 hours before the transaction time.
        long saat = Cevir.Tam(app.SektorAyar("masak_pencere_saat", 24));
        // A blank TCKN/VKN leaves the `? <> ''` guard false, so customers with empty numbers are
        // not linked to each other.
        string tckn = (app.Db.DegerMetin("SELECT `tckn_vkn` FROM `musteri` WHERE `id` = ?", i.Tam("musteri_id")) ?? "").Trim();
        // The window is inclusive at both ends and compared as "yyyy-MM-dd HH:mm:ss" text. It
        // excludes this transaction's own id and counts a null state as not cancelled.
        return app.Db.DegerOndalik("SELECT COALESCE(SUM(i.`brut_tutar_tl`), 0) FROM `islem` i LEFT JOIN `musteri` m ON m.`id` = i.`musteri_id` " +
            "WHERE COALESCE(i.`durum`, '') <> 'iptal' AND i.`id` <> ? AND i.`tarih_saat` >= ? AND i.`tarih_saat` <= ? " +
            "AND (i.`musteri_id` = ? OR (? <> '' AND m.`tckn_vkn` = ?))",
            i.Tam("id"), t.AddHours(-saat).ToString("yyyy-MM-dd HH:mm:ss", Inv), t.ToString("yyyy-MM-dd HH:mm:ss", Inv),
            i.Tam("musteri_id"), tckn, tckn);
    }

    /// <summary>Each payment above 0 with its rate (TL 1; USD/EUR recorded; HAS buy when the customer pays, sell when the shop pays).</summary>
    public static List<Odeme> Odemeler(Kayit i, decimal net)
    {
        var liste = new List<Odeme>();
        // Payments are listed in the order of OdemeAlanlari.
        foreach (var (alan, _, _, kurAlani) in OdemeAlanlari)
        {
            decimal miktar = i.Ondalik(alan);
            // Zero or negative amounts are left out.
            if (miktar <= 0) continue;
            // HAS uses the buy rate when net is 0 or more and the sell rate otherwise.
            decimal kur = kurAlani switch
            {
                null => 1,
                "has" => i.Ondalik(net >= 0 ? "has_alis_kuru" : "has_satis_kuru"),
                _ => i.Ondalik(kurAlani),
            };
            // For example, 100 USD at a rate of 32.5 gives a TL value of 3250.
            liste.Add(new Odeme(alan, miktar, kur, Yuvarla(miktar * kur, 2)));
        }
        return liste;
    }

    /// <summary>
    /// A transaction that has not yet been saved (id 0) never has a MASAK record.
    /// </summary>
    static bool MasakVar(Uygulama app, long islemId) =>
        islemId != 0 && app.Say("masak_kayit", new Kosul { ["islem_id"] = islemId }) > 0;

    /// <summary>
    /// The before-save hook. i is the record being saved, eski is the stored one or null, and
    /// kalemler is the lines or null.
    /// </summary>
    public static void IslemOnce(Kayit i, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        string onceki = eski?.Metin("durum") ?? "";
        // Checked first, so no path can change a cancelled transaction.
        if (onceki == "iptal") throw new Hata("İptal edilmiş işlem değiştirilemez.");
        if (eski != null && kalemler == null)
        {
            // A save without lines changes the state only: to cancelled, or from waiting for identity to completed.
            string yeni = i.Metin("durum");
            // Keeping the same state, or cancelling, needs no further check.
            if (yeni == onceki || yeni == "iptal") return;
            if (onceki != "kimlik_bekliyor" || yeni != "tamamlandi")
                throw new Hata("İşlemin durumu yalnızca iptal edilerek değiştirilebilir.");
            // Completing a transaction that waits for identity needs its MASAK record to exist
            // first.
            if (!MasakVar(app, i.Id)) throw new Hata("MASAK kimlik tespiti girilmeden işlem tamamlanamaz.");
            return;
        }
        // A new transaction always needs lines, and so does an edit that sends lines.
        if (kalemler == null || kalemler.Count == 0) throw new Hata("Fişe en az bir satış ya da alış satırı ekleyin.");
        if (Cevir.Bos(i["tarih_saat"])) i["tarih_saat"] = Tr.Simdi();
        if (Cevir.Bos(i["personel"])) i["personel"] = app.Kimlik.Kullanici?.Id;
        if (Cevir.Bos(i["kalan_cari_cinsi"])) i["kalan_cari_cinsi"] = "TL";
        if (Cevir.Bos(i["durum"])) i["durum"] = "tamamlandi";
        // The computed fields overwrite whatever the caller sent for them.
        var hesap = IslemOnizle(app, i, kalemler);
        foreach (var (alan, deger) in hesap.Ozet) i[alan] = deger;
        if (Cevir.Bos(i["fatura_durumu"])) i["fatura_durumu"] = i.Ondalik("toplam_satis_tl") > 0 ? "kesilecek" : "gerekmez";

        // The cash limit defaults to 30000, and 0 or less turns it off.
        decimal nakit = i.Ondalik("odeme_nakit"), sinir = Cevir.Ondalik(app.SektorAyar("nakit_sinir", 30000));
        bool engelle = Cevir.Bool(app.SektorAyar("nakit_engelle", 0));
        // When the setting blocks cash, any excess fails even with approval. Otherwise the
        // nakit_onay field must be filled.
        if (sinir > 0 && nakit > sinir && (engelle || Cevir.Bos(i["nakit_onay"])))
            throw new Hata($"Nakit ödeme {sinir:0.##} TL sınırını aşıyor; " + (engelle
                ? "firma ayarı nakit ödemeyi engelliyor, banka / kart ile tahsil edin."
                : "banka / kart ile tahsil edin ya da müşterinin bilgilendirildiğini onaylayın."));
        // A remaining amount of at least 0.01 in either direction must go to a customer account.
        if (Math.Abs(i.Ondalik("kalan_tl")) >= 0.01m && Cevir.Bos(i["musteri_id"]))
            throw new Hata("Kalan tutar cariye yazılacak: cari seçin ya da ödemeyi tamamlayın.");
        // A MASAK case without an identity record saves as waiting, which IslemSonra does not
        // post.
        if (i.Tam("masak_gerekli") == 1 && i.Metin("durum") != "iptal" && !MasakVar(app, i.Id))
            i["durum"] = "kimlik_bekliyor";
        // New lines replace the stored ones: the pieces of the old lines go back to the showcase first.
        if (eski != null) ParcaDurumu(app, i.Id, "vitrinde");
        // The caller's list is filled in place, so the lines it saves are the computed ones.
        kalemler.Clear();
        kalemler.AddRange(hesap.Kalemler);
    }

    /// <summary>
    /// Sets the state of every piece on the transaction's stored lines.
    /// </summary>
    static void ParcaDurumu(Uygulama app, long islemId, string durum) =>
        app.Db.Calistir("UPDATE `urun` SET `durum` = ? WHERE `id` IN (SELECT `urun_id` FROM `islem_kalem` WHERE `islem_id` = ?)", durum, islemId);

    /// <summary>
    /// Each movement carries islem_id, which is what IslemSonra's deletes match on.
    /// </summary>
    static void IslemKasaYaz(Uygulama app, Kayit i, long kasaId, string yon, string tur, decimal miktar, decimal kur, string aciklama) =>
        app.Kaydet("kasa_hareket", new Kayit
        {
            ["tarih_saat"] = i["tarih_saat"], ["kasa_id"] = kasaId, ["yon"] = yon, ["odeme_turu"] = tur,
            ["miktar"] = miktar, ["kur"] = kur, ["aciklama"] = aciklama, ["islem_id"] = i.Id,
        }, s: Sessiz);

    /// <summary>
    /// The after-save hook; it works from the stored lines and the header that IslemOnce computed.
    /// </summary>
    public static void IslemSonra(Kayit i, Kayit? eski, Uygulama app)
    {
        long id = i.Id;
        string durum = i.Metin("durum"), belge = i.Metin("belge_no");
        if (durum == "iptal")
        {
            // A cancelled transaction saved again changes nothing.
            if (eski?.Metin("durum") == "iptal") return;
            app.Db.Calistir("DELETE FROM `kasa_hareket` WHERE `islem_id` = ?", id);
            app.Db.Calistir("DELETE FROM `cari_hareket` WHERE `islem_id` = ?", id);
            ParcaDurumu(app, id, "vitrinde");
            return;
        }
        // Pieces are marked sold while waiting for identity too, so they cannot be sold twice in
        // the meantime.
        ParcaDurumu(app, id, "satildi");
        if (durum != "tamamlandi") return;   // waiting for identity: no cash, no account movement yet

        // Written afresh on each save of a completed transaction, so no stale movement is left.
        app.Db.Calistir("DELETE FROM `kasa_hareket` WHERE `islem_id` = ?", id);
        app.Db.Calistir("DELETE FROM `cari_hareket` WHERE `islem_id` = ?", id);
        decimal net = i.Ondalik("net_tutar_tl");
        // Each payment goes in when the customer pays (net 0 or more) and out when the shop pays.
        foreach (var o in Odemeler(i, net))
        {
            var alan = OdemeAlanlari.First(x => x.Alan == o.Alan);
            IslemKasaYaz(app, i, KasaBul(app, alan.Kasa), net >= 0 ? "giris" : "cikis", alan.Tur, o.Miktar, o.Kur,
                belge + (net >= 0 ? " tahsilat" : " müşteriye ödeme"));
        }
        // Only scrap lines (purchase lines with no piece or symbol) enter the scrap box. The
        // amount is in net grams, at HAS buy × milyem / 1000 per gram: 3000 × 916 / 1000 = 2748.
        foreach (var k in app.Kalemler("islem", id))
            if (k.Metin("yon") == "alis" && Cevir.Bos(k["urun_id"]) && Cevir.Bos(k["urun_tanim_id"]))
                IslemKasaYaz(app, i, KasaBul(app, "hurda", k.Tam("ayar_id")), "giris", "hurda", k.Ondalik("net_gram"),
                    Yuvarla(i.Ondalik("has_alis_kuru") * k.Tam("milyem") / 1000, 2), belge + " hurda alımı");

        decimal kalan = i.Ondalik("kalan_tl");
        // Nothing is owed either way, or there is no customer to post it to.
        if (Math.Abs(kalan) < 0.01m || Cevir.Bos(i["musteri_id"])) return;
        // A HAS account posts the remainder at the sell rate: 2000 TL at 3000 is 0.667 g.
        bool has = i.Metin("kalan_cari_cinsi") == "HAS";
        string tarih = Gun(i["tarih_saat"]);
        // The customer's payment term in days, 0 when unset; a due date is set only for a debt.
        long vade = app.Db.DegerTam("SELECT COALESCE(`vade_gun`, 0) FROM `musteri` WHERE `id` = ?", i.Tam("musteri_id"));
        app.Kaydet("cari_hareket", new Kayit
        {
            ["tarih"] = tarih, ["musteri_id"] = i.Tam("musteri_id"), ["tur"] = kalan > 0 ? "islem_borc" : "islem_alacak",
            ["cins"] = has ? "HAS" : "TL",
            ["miktar"] = has ? Yuvarla(BolVeyaSifir(Math.Abs(kalan), i.Ondalik("has_satis_kuru")), 3) : Math.Abs(kalan),
            ["vade_tarihi"] = kalan > 0 ? Tr.TarihEkle(tarih, (int)vade) : null,
            ["aciklama"] = belge + (kalan > 0 ? " kalan borç" : " kalan alacak"), ["islem_id"] = id, ["belge_no"] = belge,
        }, s: Sessiz);
    }

    /// <summary>
    /// Deletion is always refused, so cancelling is the only way to reverse a transaction.
    /// </summary>
    public static void IslemSilOnce(Kayit i, Uygulama app) =>
        throw new Hata("İşlem silinemez; durumunu \"İptal\" yaparak iptal edin.");

    // ── MASAK ──

    public static HashSet<string> Tatiller(Uygulama app) => Tatiller(app, Saat.Bugun.Year - 1, Saat.Bugun.Year + 1);

    /// <summary>Fixed national holidays of the given years, plus the religious holidays of the sector setting "dini_tatiller".</summary>
    static HashSet<string> Tatiller(Uygulama app, int ilkYil, int sonYil)
    {
        var t = new HashSet<string>();
        for (int y = ilkYil; y <= sonYil; y++)
            foreach (var g in new[] { "01-01", "04-23", "05-01", "05-19", "07-15", "08-30", "10-29" }) t.Add($"{y}-{g}");
        // Religious holidays are taken from a comma-separated setting as full dates, whatever
        // their year.
        foreach (var g in Cevir.Metin(app.SektorAyar("dini_tatiller", "")).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            t.Add(g);
        return t;
    }

    /// <summary>Adds working days, skipping weekends and the given holidays ('yyyy-MM-dd').</summary>
    public static string IsGunuEkle(string tarih, int gun, IEnumerable<string>? tatiller = null)
    {
        // A given ISet is used as is, other sequences are copied, and null gives an empty set.
        var tatil = tatiller as ISet<string> ?? new HashSet<string>(tatiller ?? []);
        // Only the first 10 characters are read; a value not in yyyy-MM-dd form throws.
        var d = DateTime.ParseExact(tarih[..10], "yyyy-MM-dd", Inv);
        // The start day is not counted, and 0 or fewer days return the same date. One day from a
        // Friday gives the next Monday, unless it is a holiday.
        while (gun > 0)
        {
            d = d.AddDays(1);
            if (d.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday) && !tatil.Contains(d.ToString("yyyy-MM-dd", Inv))) gun--;
        }
        return d.ToString("yyyy-MM-dd", Inv);
    }

    /// <summary>Fills the missing identity fields from the transaction and its customer.</summary>
    static void MasakDoldur(Kayit m, Uygulama app)
    {
        var i = Cevir.Bos(m["islem_id"]) ? null : app.Bul("islem", m.Tam("islem_id"));
        // The customer is taken from the transaction when the record has none.
        if (Cevir.Bos(m["musteri_id"]) && i != null) m["musteri_id"] = i["musteri_id"];
        var musteri = Cevir.Bos(m["musteri_id"]) ? null : app.Bul("musteri", m.Tam("musteri_id"));
        if (musteri != null)
            foreach (var (alan, kaynak) in new[] { ("ad_soyad", "unvan"), ("tckn", "tckn_vkn"), ("kimlik_belge_no", "kimlik_belge_no"),
                ("dogum_tarihi", "dogum_tarihi"), ("adres", "adres"), ("telefon", "telefon"), ("uyruk", "uyruk") })
                if (Cevir.Bos(m[alan]) && !Cevir.Bos(musteri[kaynak])) m[alan] = musteri[kaynak];
        // The amount is the transaction's gross, the value MASAK compares with the threshold.
        if (Cevir.Bos(m["islem_tutari"]) && i != null) m["islem_tutari"] = i["brut_tutar_tl"];
    }

    public static void MasakFormOnce(Kayit m, Uygulama app, long? id)
    {
        // Only a new form is pre-filled; editing a record keeps its values.
        if (id == null) MasakDoldur(m, app);
    }

    public static void MasakOnce(Kayit m, Kayit? eski, Uygulama app)
    {
        MasakDoldur(m, app);
        if (Cevir.Bos(m["tarih_saat"])) m["tarih_saat"] = Tr.Simdi();
        // Retention ends 8 years after the record's day and is recomputed on each save.
        m["saklama_bitis"] = Tr.TarihEkle(Gun(m["tarih_saat"]), 8, "year");
        // A record that is not marked suspicious gets no reporting deadline.
        if (Cevir.Bos(m["supheli_mi"])) return;
        if (Cevir.Bos(m["supheli_tespit_tarihi"])) m["supheli_tespit_tarihi"] = Gun(m["tarih_saat"]);
        string tespit = Gun(m["supheli_tespit_tarihi"]);
        int yil = int.Parse(tespit[..4], Inv);
        // The deadline is 10 working days after detection, skipping holidays of that year and the
        // next.
        m["stb_son_tarih"] = IsGunuEkle(tespit, 10, Tatiller(app, yil, yil + 1));
        if (Cevir.Bos(m["stb_durumu"])) m["stb_durumu"] = "degerlendirmede";
    }

    public static void MasakSonra(Kayit m, Kayit? eski, Uygulama app)
    {
        // Identity recorded: a transaction that waits for it is completed, with its cash and account effects.
        if (!Cevir.Bos(m["islem_id"]) && app.Bul("islem", m.Tam("islem_id")) is { } i && i.Metin("durum") == "kimlik_bekliyor")
            app.Kaydet("islem", new Kayit { ["durum"] = "tamamlandi" }, i.Id, null, Sessiz);
    }

    public static void MasakSilOnce(Kayit m, Uygulama app)
    {
        // A record without a stored end gets one recomputed from its time.
        string bitis = m.MetinVeyaNull("saklama_bitis") ?? Tr.TarihEkle(Gun(m["tarih_saat"]), 8, "year");
        // The two dates are compared as strings in ordinal order, so both must be in the same
        // yyyy-MM-dd form.
        if (string.CompareOrdinal(Tr.Bugun(), bitis) < 0)
            throw new Hata($"MASAK kaydı saklama süresi ({Tr.TarihBicim(bitis)}) dolmadan silinemez.");
    }
}
