// Hasdefter — uçtan uca sınama

using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace HasDefter;

/// <summary>
/// Registers the end-to-end business-rule scenarios with the test runner. Each scenario saves
/// records through the application, then reads back the computed fields and checks them with
/// app.Dogrula.
/// </summary>
public static class HdTestler
{
    /// <summary>
    /// Returns the lowest-id ayar_tanim row with the given milyem. Ordering by id keeps the choice
    /// stable when several rows share a milyem.
    /// </summary>
    static long AyarId(Uygulama app, int milyem) =>
        app.Db.DegerTam("SELECT `id` FROM `ayar_tanim` WHERE `milyem` = ? ORDER BY `id`", milyem);

    /// <summary>
    /// Joins product definitions to kur on kur_id and returns the lowest-id definition whose
    /// currency symbol matches. The tests can then price that same item with Hd.KurFiyat using the
    /// same symbol.
    /// </summary>
    static long SarrafiyeId(Uygulama app, string sembol) =>
        app.Db.DegerTam("SELECT ut.`id` FROM `urun_tanim` ut JOIN `kur` k ON k.`id` = ut.`kur_id` " +
            "WHERE k.`sembol` = ? ORDER BY ut.`id`", sembol);

    /// <summary>
    /// Converts both values with Cevir.Ondalik and compares their absolute difference to the
    /// tolerance. With the default of 0.0005, 9.1604 matches 9.16 but 9.161 does not.
    /// </summary>
    static bool Yakin(object a, object b, decimal tol = 0.0005m) =>
        Math.Abs(Cevir.Ondalik(a) - Cevir.Ondalik(b)) <= tol;

    /// <summary>
    /// Text form of a stored value, used only to build failure messages.
    /// </summary>
    static string M(object x) => Cevir.Metin(x);

    /// <summary>İş kuralını delen işlemin engellendiğini doğrular; dönen mesaj içinde iz kalmalı.</summary>
    static string Engel(Action fn)
    {
        // An empty string means the action went through. Only Hata is caught, so any other
        // exception escapes and fails the scenario instead of counting as a blocked operation.
        try { fn(); return string.Empty; }
        catch (Hata e) { return e.Message; }
    }

    /// <summary>
    /// Used with ToString so that decimals in messages print with a dot whatever the current
    /// culture is.
    /// </summary>
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>
    /// The same save option, passed as the last argument of every app.Kaydet call in these
    /// scenarios.
    /// </summary>
    static readonly KaydetSecenek S = KaydetSecenek.SessizSecenek;

    /// <summary>
    /// Adds five scenarios to d. Each lambda gets an app and works on records it creates itself,
    /// apart from the shared sector settings and the kasa and stock balances.
    /// </summary>
    public static void Kaydet(Davranis d)
    {
        d.Test("Has dönüşümü, etiket fiyatı, barkodlu satış, özel matrah ve iptal", app =>
        {
            // Per the test comments, milyem 916 is the 22 ayar fineness; the has figures asserted
            // below are derived from it.
            long ayar22 = AyarId(app, 916);
            // Takes the first product definition tracked by single barcode, so the sale below can
            // refer to the item by urun_id alone.
            long bilezik = app.Db.DegerTam("SELECT `id` FROM `urun_tanim` WHERE `takip_tipi` = 'tekil_barkod' ORDER BY `id`");

            // 10,5 g brüt altın + 0,5 g taş ⇒ 10 g net, 9,16 g has (ÜYP, 16: "iş yaparken").
            long uid = app.Kaydet("urun", new Kayit { ["urun_tanim_id"] = bilezik, ["ayar_id"] = ayar22, ["brut_gram"] = 10.5m, ["tas_gram"] = 0.5m, ["milyem"] = 916, ["maliyet_milyem"] = 920, ["satis_milyem"] = 950, ["iscilik_tl"] = 0, ["durum"] = "vitrinde" }, null, null, S);
            Kayit urun = app.Bul("urun", uid);
            // Net gram is brut_gram minus tas_gram: 10.5 − 0.5 = 10.
            app.Dogrula(Yakin(urun["net_gram"], 10.0m, 0.0005m), "Net gram 10,000 olmalı, bulunan: " + M(urun["net_gram"]));
            app.Dogrula(Yakin(urun["has_gram"], 9.16m, 0.0005m), "Has gram 9,160 olmalı (10 × 916 / 1000), bulunan: " + M(urun["has_gram"]));

            // Etiket fiyatı: 10 × 950 / 1000 = 9,50 g has ⇒ yuvarlama birimine yukarı tamamlanır.
            decimal hasSatis = Hd.KurFiyat(app, "HAS", "satis");
            // The buying rate is read now because the special tax base below subtracts the has
            // content at this rate.
            decimal hasAlis = Hd.KurFiyat(app, "HAS", "alis");
            // Rounding unit for label prices, read from the yuvarlama_tl sector setting.
            decimal birim = Cevir.Ondalik(app.SektorAyar("yuvarlama_tl", 10));
            // Rounds up to a whole multiple of the unit. For example, with hasSatis 3001.3 and
            // unit 10: 9.5 × 3001.3 = 28512.35, /10 = 2851.235, ceiling 2852, ×10 = 28520.
            decimal etiket = Math.Ceiling(Hd.Yuvarla(9.50m * hasSatis, 2) / birim) * birim;
            app.Dogrula(Yakin(urun["etiket_fiyat"], etiket, 0.01m), $"Etiket fiyatı {etiket} olmalı, bulunan: " + M(urun["etiket_fiyat"]));

            // Barkodlu teslim: durum ve kasa akışı kendiliğinden gelmeli (ÜYP, 4.1).
            decimal tutar = Hd.Yuvarla(9.5m * hasSatis, 2);
            // The sale line carries only the product id and the card payment equals tutar. The
            // asserted sale total and zero remainder must therefore come from the item's own data,
            // and the total is compared with the unrounded gram amount, not the rounded label
            // price.
            long iid = app.Kaydet("islem", new Kayit { ["odeme_kart"] = tutar }, null,
                [new Kayit { ["yon"] = "satis", ["urun_id"] = uid }], S);
            Kayit islem = app.Bul("islem", iid);
            // No durum or tip is passed in, yet the scenario expects the save to set the type to
            // satis and the status to tamamlandi.
            app.Dogrula(islem.Metin("durum") == "tamamlandi" && islem.Metin("tip") == "satis", "Satış tamamlanmalı, durum: " + islem.Metin("durum"));
            app.Dogrula(Yakin(islem["toplam_satis_tl"], tutar, 0.01m), $"Satış tutarı {tutar} olmalı, bulunan: " + M(islem["toplam_satis_tl"]));

            // Has kârı: 10 × (950 − 920) / 1000 = 0,300 g.
            app.Dogrula(Yakin(islem["has_kar"], 0.3m, 0.0005m), "Has kâr 10 × (950 − 920) / 1000 = 0,300 g olmalı, bulunan: " + M(islem["has_kar"]));
            // Card payment equals the total, so the remainder must be zero within 0.009.
            app.Dogrula(Yakin(islem["kalan_tl"], 0, 0.009m), "Kalan 0 olmalı, bulunan: " + M(islem["kalan_tl"]));

            // Özel matrah: satış tutarından 9,16 g hasın alış bedeli düşülür (KDVK 28/2-f-(a)).
            decimal kulce = Hd.Yuvarla(9.16m * hasAlis, 2);
            // Math.Max keeps the base at zero when the has cost exceeds the sale amount. For
            // example, tutar 28500 and hasAlis 2950 give kulce 9.16 × 2950 = 27022.00 and matrah
            // 1478.00.
            decimal matrah = Hd.Yuvarla(Math.Max(0m, tutar - kulce), 2);
            decimal oran = Cevir.Ondalik(app.SektorAyar("kdv_orani", 20));
            app.Dogrula(Yakin(islem["ozel_matrah_tl"], matrah, 0.01m), $"Özel matrah {matrah} olmalı, bulunan: " + M(islem["ozel_matrah_tl"]));
            // VAT is taken out of the base, not added on top: with oran 20, 1478 × 20 / 120 =
            // 246.33.
            app.Dogrula(Yakin(islem["kdv_tl"], Hd.Yuvarla(matrah * oran / (100 + oran), 2), 0.01m),
                        "KDV özel matrahın iç yüzdesi olmalı, bulunan: " + M(islem["kdv_tl"]));
            app.Dogrula(app.Bul("urun", uid).Metin("durum") == "satildi", "Satılan parça \"Satıldı\" olmalı.");

            // COALESCE turns "no card rows" into 0, so a missing POS movement fails the comparison
            // instead of returning null.
            decimal pos = app.Db.DegerOndalik("SELECT COALESCE(SUM(`miktar`), 0) FROM `kasa_hareket` WHERE `islem_id` = ? AND `odeme_turu` = 'kredi_karti'", iid);
            app.Dogrula(Yakin(pos, tutar, 0.01m), "POS kasasına kart tahsilatı yazılmalı, bulunan: " + M(pos));

            // Satılmış parça ikinci kez satılamaz (ÜYP, 4.2).
            string ikinci = Engel(() => app.Kaydet("islem", new Kayit { ["odeme_kart"] = tutar }, null,
                [new Kayit { ["yon"] = "satis", ["urun_id"] = uid }], S));
            // Any Hata message counts as a block; the text itself is not checked.
            app.Dogrula(ikinci != string.Empty, "Satılmış parça ikinci kez satılabildi.");

            // İptal: durum vitrine döner, kasa hareketi silinir (ÜYP, 4.5.1).
            app.Kaydet("islem", new Kayit { ["durum"] = "iptal" }, iid, null, S);
            app.Dogrula(app.Bul("urun", uid).Metin("durum") == "vitrinde", "İptal edilen satıştaki parça vitrine dönmeli.");
            // Counts the kasa_hareket rows still tied to the cancelled transaction; none may
            // remain.
            app.Dogrula(app.Say("kasa_hareket", new Kosul { ["islem_id"] = iid }) == 0, "İptal edilen işlemin kasa hareketi kalkmalı.");
        });

        // Trade-in scenario: a sarrafiye sale and a scrap purchase in one transaction, with the
        // customer's resulting credit expected in HAS.
        d.Test("Takas: hurda mahsubu, karışık ödeme, kalanın HAS cariye yazılması ve negatif stok engeli", app =>
        {
            long ayar22 = AyarId(app, 916);
            long ceyrek = SarrafiyeId(app, "CEYREK");
            // Demo.Tckn supplies the customer identity number.
            long mid = app.Kaydet("musteri", new Kayit { ["unvan"] = "Takas Test Müşterisi", ["tur"] = "perakende",
                                                        ["tckn_vkn"] = Demo.Tckn(), ["aktif"] = 1 }, null, null, S);

            // 2 adet çeyrek (stoktan düşer) + 10 g 22 ayar hurda; 10.000 TL nakit ödeme.
            decimal stok = Hd.TanimStok(app, ceyrek);
            long hurdaKasa = Hd.KasaBul(app, "hurda", ayar22);
            decimal hurdaOnceki = Hd.KasaBakiye(app, hurdaKasa);
            long tlKasa = Hd.KasaBul(app, "TL");
            decimal tlOnceki = Hd.KasaBakiye(app, tlKasa);

            // One sale line by product definition (2 units) and one purchase line of 10 g scrap.
            // The cash payment goes from the shop to the customer, and kalan_cari_cinsi chooses
            // HAS for the leftover balance.
            long iid = app.Kaydet("islem", new Kayit { ["musteri_id"] = mid, ["odeme_nakit"] = 10000, ["kalan_cari_cinsi"] = "HAS" }, null,
                [new Kayit { ["yon"] = "satis", ["urun_tanim_id"] = ceyrek, ["adet"] = 2 },
                 new Kayit { ["yon"] = "alis", ["ayar_id"] = ayar22, ["brut_gram"] = 10 }], S);
            Kayit islem = app.Bul("islem", iid);
            // Rates are read from the saved transaction, so the expected figures use exactly the
            // rates the save used.
            decimal hasKur = islem.Ondalik("has_satis_kuru");
            decimal hurdaKur = islem.Ondalik("has_alis_kuru");

            long hurdaMilyem = app.Db.DegerTam("SELECT `hurda_alis_milyem` FROM `ayar_tanim` WHERE `id` = ?", ayar22);
            decimal cikan = Hd.Yuvarla(2 * Hd.KurFiyat(app, "CEYREK", "satis"), 2);
            // The scrap is offset at hurda_alis_milyem, not at 916: 10 g × milyem / 1000 × buying
            // rate.
            decimal mahsup = Hd.Yuvarla(10m * hurdaMilyem / 1000 * hurdaKur, 2);
            decimal net = Hd.Yuvarla(cikan - mahsup, 2);
            // The cash the shop pays out is added to the negative net. For example, cikan 20000
            // and mahsup 32000 give net −12000 and kalan −2000, which is a customer credit.
            decimal kalan = Hd.Yuvarla(net + 10000m, 2);

            app.Dogrula(islem.Metin("tip") == "takas", "İşlem tipi takas olmalı, bulunan: " + islem.Metin("tip"));
            // Two çeyrek give 3.206 g has, i.e. 1.603 each. Incoming has uses the ayar's 916 (10 ×
            // 0.916 = 9.16), even though the TL offset above uses hurda_alis_milyem.
            app.Dogrula(Yakin(islem["cikan_has"], 3.206m, 0.0005m) && Yakin(islem["giren_has"], 9.16m, 0.0005m),
                "Çıkan has 3,206 / giren has 9,160 olmalı, bulunan: " + M(islem["cikan_has"]) + " / " + M(islem["giren_has"]));
            app.Dogrula(Yakin(islem["net_tutar_tl"], net, 0.01m), $"Net tutar {net} olmalı (kuyumcu öder), bulunan: " + M(islem["net_tutar_tl"]));
            app.Dogrula(kalan < 0 && Yakin(islem["kalan_tl"], kalan, 0.01m), $"Kalan {kalan} (müşteri alacağı) olmalı, bulunan: " + M(islem["kalan_tl"]));

            // Kural 16: alacağın kendisi TL değil, HAS olarak doğar.
            Dictionary<string, decimal> cari = Hd.CariBakiye(app, mid);
            // The credit becomes negative grams rounded to 3 places: kalan −2000 at hasKur 3000
            // gives −0.667.
            decimal gram = -Hd.Yuvarla(Math.Abs(kalan) / hasKur, 3);
            app.Dogrula(Yakin(cari["HAS"], gram, 0.0005m), "Müşteri alacağı HAS olarak yazılmalı: " + gram.ToString(Inv) + " g, bulunan: " + cari["HAS"].ToString(Inv));
            app.Dogrula(Yakin(cari["TL"], 0, 0.009m), "TL cari etkilenmemeli, bulunan: " + cari["TL"].ToString(Inv));

            // Kasalar: hurda 10 g girdi, TL'den 10.000 çıktı; stok 2 adet düştü.
            app.Dogrula(Yakin(Hd.KasaBakiye(app, hurdaKasa) - hurdaOnceki, 10.0m, 0.0005m), "22 ayar hurda kasasına 10 g girmeli.");
            // A decrease of 10000 in the TL kasa means cash left the shop.
            app.Dogrula(Yakin(tlOnceki - Hd.KasaBakiye(app, tlKasa), 10000, 0.01m), "TL kasadan müşteriye 10.000 TL çıkmalı.");
            // Selling by definition with adet 2 must lower the definition's stock by exactly 2.
            app.Dogrula(Yakin(Hd.TanimStok(app, ceyrek), stok - 2, 0.0005m), "Çeyrek stoğu 2 adet düşmeli.");

            // Stoktan fazla satış engellenir.
            string engel = Engel(() => app.Kaydet("islem", new Kayit { ["musteri_id"] = mid, ["odeme_kart"] = 1 }, null,
                [new Kayit { ["yon"] = "satis", ["urun_tanim_id"] = ceyrek, ["adet"] = (long)Hd.TanimStok(app, ceyrek) + 1 }], S));
            // Asks for one unit more than the current stock. The Hata message must contain "stok",
            // checked with ordinal comparison.
            app.Dogrula(engel.Contains("stok", StringComparison.Ordinal), "Stoktan fazla sarrafiye satışı engellenmeli, mesaj: " + engel);
        });

        // The MASAK threshold is lowered for this scenario only. The finally block writes 185000
        // back so that later scenarios see that value.
        d.Test("MASAK: bağlantılı işlem eşiği kimlik tespiti bekletir, STB 10 iş günü ve 8 yıl silme kilidi", app =>
        {
            app.AyarYaz("sektor_masak_esik", "50000");
            try
            {
                long ceyrek = SarrafiyeId(app, "CEYREK");
                decimal ceyrekSatis = Hd.KurFiyat(app, "CEYREK", "satis");
                // A customer with full contact fields, so the identity step below only has to
                // supply the document.
                long mid = app.Kaydet("musteri", new Kayit { ["unvan"] = "MASAK Test Müşterisi", ["tur"] = "perakende",
                                                            ["tckn_vkn"] = Demo.Tckn(), ["telefon"] = "05321234567",
                                                            ["adres"] = "Test Mah. Deneme Sk. No 1, Osmangazi / Bursa", ["aktif"] = 1 }, null, null, S);

                // The scenario relies on 4 çeyrek staying under 50000 while 6 çeyrek exceed it.
                long ilk = app.Kaydet("islem", new Kayit { ["musteri_id"] = mid, ["odeme_kart"] = Hd.Yuvarla(4 * ceyrekSatis, 2) }, null,
                    [new Kayit { ["yon"] = "satis", ["urun_tanim_id"] = ceyrek, ["adet"] = 4 }], S);
                app.Dogrula(app.Bul("islem", ilk).Metin("durum") == "tamamlandi", "Eşik altındaki ilk işlem tamamlanmalı.");

                // 4 + 2 = 6 çeyrek toplamda eşiği aşar (ÜYP, 3.2).
                long ikinci = app.Kaydet("islem", new Kayit { ["musteri_id"] = mid, ["odeme_kart"] = Hd.Yuvarla(2 * ceyrekSatis, 2) }, null,
                    [new Kayit { ["yon"] = "satis", ["urun_tanim_id"] = ceyrek, ["adet"] = 2 }], S);
                Kayit bekleyen = app.Bul("islem", ikinci);
                // The second sale is not completed. It must wait in kimlik_bekliyor with
                // masak_gerekli set to 1.
                app.Dogrula(bekleyen.Metin("durum") == "kimlik_bekliyor" && bekleyen.Tam("masak_gerekli") == 1,
                    "Bağlantılı toplam eşiği aşınca işlem kimlik tespiti beklemeli, durum: " + bekleyen.Metin("durum"));
                // The linked total is the sum of both card amounts. The 0.02 tolerance allows for
                // two separate roundings.
                app.Dogrula(Yakin(bekleyen["baglantili_toplam"], Hd.Yuvarla(4 * ceyrekSatis, 2) + Hd.Yuvarla(2 * ceyrekSatis, 2), 0.02m),
                    "Bağlantılı toplam iki işlemin toplamı olmalı, bulunan: " + M(bekleyen["baglantili_toplam"]));
                // A waiting transaction must have no kasa movements yet.
                app.Dogrula(app.Say("kasa_hareket", new Kosul { ["islem_id"] = ikinci }) == 0, "Kimlik bekleyen işlem kasaya yazılmamalı.");

                // Kimlik tespiti = MASAK kaydı; o an tamamlanır ve kasaya yazılır (ÜYP, 8.2).
                long mk = app.Kaydet("masak_kayit", new Kayit { ["islem_id"] = ikinci, ["musteri_id"] = mid,
                    ["kimlik_belge_turu"] = "nufus_cuzdani", ["kimlik_belge_no"] = "A12K34567",
                    ["supheli_mi"] = 1, ["supheli_tespit_tarihi"] = "2026-10-16",
                    ["supheli_gerekce"] = "Test: işlemin ekonomik amacı açıklanamadı." }, null, null, S);
                // Saving a masak_kayit that points to the waiting transaction must complete it and
                // write its payment to kasa.
                app.Dogrula(app.Bul("islem", ikinci).Metin("durum") == "tamamlandi", "Kimlik tespiti girilince işlem tamamlanmalı.");
                app.Dogrula(app.Say("kasa_hareket", new Kosul { ["islem_id"] = ikinci }) > 0, "Tamamlanan işlemin ödemesi kasaya yazılmalı.");

                // STB son tarihi 16.10.2026 + 10 iş günü; 29 Ekim tatildir (ÜYP, 3.5, 8.2).
                Kayit masakKaydi = app.Bul("masak_kayit", mk);
                // The expected deadline is one business day later than the plain result checked
                // next, because a holiday falls inside the window.
                app.Dogrula(masakKaydi.Metin("stb_son_tarih") == "2026-11-02", "STB son tarihi 16.10.2026 + 10 iş günü (29 Ekim tatil) = 02.11.2026 olmalı, bulunan: " + masakKaydi.Metin("stb_son_tarih"));
                // IsGunuEkle takes and returns yyyy-MM-dd strings. This is the case with no
                // holiday in range.
                app.Dogrula(Hd.IsGunuEkle("2026-10-16", 10) == "2026-10-30", "Tatilsiz 10 iş günü 30.10.2026 olmalı.");

                // En az 8 yıl sonra silinebilir (ÜYP, 8.2).
                app.Dogrula(masakKaydi.Metin("saklama_bitis") == Tr.TarihEkle(Hd.Gun(masakKaydi["tarih_saat"]), 8, "year"), "Saklama sonu işlem + 8 yıl olmalı, bulunan: " + masakKaydi.Metin("saklama_bitis"));
                // Deletion must be refused with a Hata, and the record must still be found
                // afterwards.
                string engel = Engel(() => app.Sil("masak_kayit", mk));
                app.Dogrula(engel != string.Empty && app.Bul("masak_kayit", mk) != null, "8 yıl dolmadan MASAK kaydı silinememeli.");
            }
            finally { app.AyarYaz("sektor_masak_esik", "185000"); }
        });

        // Workshop order scenario: scrap loss above tolerance needs manager approval and is
        // charged to the workshop's HAS account.
        d.Test("Atölye fire toleransı yönetici onayı ister; atölye has carisi fire kadar borçlanır", app =>
        {
            long atolye = app.Kaydet("musteri", new Kayit { ["unvan"] = "Test Atölyesi", ["tur"] = "atolye", ["aktif"] = 1 }, null, null, S);
            long musteri = app.Kaydet("musteri", new Kayit { ["unvan"] = "Test Sipariş Müşterisi", ["tur"] = "perakende", ["aktif"] = 1 }, null, null, S);

            // Builds a fresh record on each call, so the approved and low-loss variants can change
            // their copy without affecting each other.
            Kayit Is() => new()
            {
                ["musteri_id"] = musteri, ["tur"] = "ozel_siparis", ["urun_aciklama"] = "Test isimli kolye",
                ["atolye_id"] = atolye, ["atolyeye_verilen_has"] = 10, ["donen_gram"] = 10.5m, ["donen_milyem"] = 916,
                ["fire_tolerans_yuzde"] = 1, ["atolye_iscilik"] = 1500, ["durum"] = "hazir",
            };

            // Fire = 10 − 10,5 × 0,916 = 0,382 g → toleransın (%1) üstünde; yönetici onaysız iş kapanmaz (ÜYP, 10.2).
            string engel = Engel(() => app.Kaydet("is_emri", Is(), null, null, S));
            // Loss rate 0.382 / 10 = 3.82% is above 1%, so a save without approval must fail with
            // a message containing "tolerans".
            app.Dogrula(engel.Contains("tolerans", StringComparison.Ordinal), "Fire toleransı aşan iş onaysız \"Hazır\" yapılamamalı, mesaj: " + engel);

            Kayit onayli = Is();
            onayli["yonetici_onay"] = 1;                       // yönetici onayı verilir
            long iid = app.Kaydet("is_emri", onayli, null, null, S);
            Kayit isEmri = app.Bul("is_emri", iid);
            // fire_orani is a percentage of the has given out: 0.382 / 10 × 100 = 3.82.
            app.Dogrula(Yakin(isEmri["fire_has"], 0.382m, 0.0005m) && Yakin(isEmri["fire_orani"], 3.82m, 0.005m) && isEmri.Tam("tolerans_asimi") == 1,
                "Fire 10 − 10,5 × 0,916 = 0,382 g (%3,82) olmalı, bulunan: " + M(isEmri["fire_has"]) + " / " + M(isEmri["fire_orani"]));

            // Atölye has carisi fire kadar borçlanır; işçilik TL (ÜYP, 10.2).
            Dictionary<string, decimal> atolyeCari = Hd.CariBakiye(app, atolye);
            // A positive HAS balance means the workshop owes the loss, while the labour cost
            // appears as a negative TL balance of 1500.
            app.Dogrula(Yakin(atolyeCari["HAS"], 0.382m, 0.0005m), "Atölye has carisi fire kadar (0,382 g) borçlu olmalı, bulunan: " + atolyeCari["HAS"].ToString(Inv));
            app.Dogrula(Yakin(atolyeCari["TL"], -1500, 0.01m), "Atölye işçiliği TL alacak olarak yazılmalı, bulunan: " + atolyeCari["TL"].ToString(Inv));

            // Tolerans içindeki fire yönetici onayı istemez.
            Kayit az = Is();
            az["donen_gram"] = 10.85m;                       // fire 10 − 9,9386 = 0,0614 g
            az["yonetici_onay"] = 0;
            az["atolye_iscilik"] = 0;
            long aid = app.Kaydet("is_emri", az, null, null, S);
            Kayit azIsEmri = app.Bul("is_emri", aid);
            // 0.0614 g (0.614%) is within 1%. The expected 0.061 passes because 0.0614 − 0.061 =
            // 0.0004, below the 0.0005 tolerance.
            app.Dogrula(azIsEmri.Tam("tolerans_asimi") == 0 && Yakin(azIsEmri["fire_has"], 0.061m, 0.0005m), "Tolerans içindeki fire (0,061 g) onaysız kabul edilmeli, bulunan: " + M(azIsEmri["fire_has"]));
        });

        d.Test("Gün sonu sayımı: fark, TL karşılığı ve tolerans aşımı", app =>
        {
            // Today as a date string; " 23:59:59" is appended below to ask for the end-of-day
            // balance.
            string bugun = Tr.Bugun();
            List<Hd.SistemKalemi> sistem = Hd.SistemKalemleri(app, bugun);
            long tlKasa = Hd.KasaBul(app, "TL");
            int? sira = null;
            // Keeps the index of the last line whose KasaId is the TL kasa.
            for (int i = 0; i < sistem.Count; i++)
                if (sistem[i].KasaId == tlKasa) { sira = i; }
            app.Dogrula(sira is not null, "Sayım listesinde TL kasa olmalı.");
            // The system quantity for TL must equal the kasa balance at the end of today.
            app.Dogrula(Yakin(sistem[sira!.Value].SistemMiktar, Hd.KasaBakiye(app, tlKasa, bugun + " 23:59:59"), 0.001m), "Sistem miktarı günün sonundaki kasa bakiyesine eşit olmalı.");

            // Builds one counted line per system line, equal to the system amount except for the
            // TL line, which gets fark. The total difference is therefore exactly fark.
            List<Kayit> Sayim(decimal fark) => sistem.Select((k, n) => k.KayitOlarak(k.SistemMiktar + (n == sira ? fark : 0), null)).ToList();

            // A 5 TL surplus must show as the total difference and set tolerans_asimi.
            long gid = app.Kaydet("gun_sonu", new Kayit { ["tarih"] = bugun, ["durum"] = "kapatildi" }, null, Sayim(5.0m), S);
            Kayit gun = app.Bul("gun_sonu", gid);
            app.Dogrula(Yakin(gun["toplam_fark_tl"], 5.0m, 0.001m) && gun.Tam("tolerans_asimi") == 1, "5 TL fazla sayım fark olarak görünmeli ve toleransı aşmalı, bulunan: " + M(gun["toplam_fark_tl"]));

            // A second day-end record for the same date, with −0.50 TL, must be accepted and stay
            // within tolerance.
            long gid2 = app.Kaydet("gun_sonu", new Kayit { ["tarih"] = bugun, ["durum"] = "kapatildi" }, null, Sayim(-0.5m), S);
            Kayit gun2 = app.Bul("gun_sonu", gid2);
            app.Dogrula(Yakin(gun2["toplam_fark_tl"], -0.5m, 0.001m) && gun2.Tam("tolerans_asimi") == 0, "0,50 TL fark tolerans içinde kalmalı.");
        });
    }
}
