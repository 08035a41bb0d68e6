/*
 * Builds and saves a mixed counter receipt that sells barcoded items and coin or gram gold by
 * count, and buys scrap gold and coins from the customer. Every input lives in the page
 * parameters: Ciz parses them into a header record and item list, asks Hd.IslemOnizle for an
 * unsaved preview, and draws the inputs on the left and the preview on the right. Both buttons
 * first run Topla, which clears the parameters and rewrites them from the current controls.
 * Hesapla then refreshes the page, and save calls Kaydet, which rebuilds the same items from the
 * parameters alone. On failure Kaydet writes its errors to "_hata" and refreshes, and Ciz shows
 * them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;
using static CY.Arayuz.Ui;

namespace HasDefter;

/// <summary>
/// İşlem Tezgahı — tek ekranda karışık fiş: müşteriye satılan barkodlu ürün / sarrafiye / gram altın + müşteriden alınan
/// hurda + sarrafiye. Girdiler sayfa parametrelerinde taşınır; önizleme kaydetmeden hesaplanır.
/// </summary>
public static class TezgahSayfasi
{
    /// <summary>
    /// Number of barcode inputs. The keys barkod_0 to barkod_5 are read by Ciz, written by Topla
    /// and read again by Kaydet, so all three loops depend on this constant.
    /// </summary>
    private const int BarkodSayisi = 6;
    /// <summary>
    /// Number of scrap rows. Each row i uses the keys h_ayar_i, h_brut_i, h_tas_i and h_mil_i, and
    /// Ciz, Topla and Kaydet all loop over this count.
    /// </summary>
    private const int HurdaSatirSayisi = 4;

    /// <summary>
    /// Ids and decimals written into parameters and selection values use the invariant culture, so
    /// the decimal separator is always '.' whatever the UI culture is.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // ══════════════════════════════════ Formu çiz ══════════════════════════════════

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // Topla and the "Yeni cari" button both set _form to "1". When it is absent, the context
        // prefill below runs and preview exceptions stay hidden.
        var taslak = b.Al("_form", null) == "1";               // _form "1" ⇔ kullanıcı alanlara dokunmuş
        // Only active definitions tracked by count are listed. Kaydet runs the same query, so the
        // ss_{id} and sa_{id} keys written here match what it reads.
        var urunler = app.Listele("urun_tanim",
            new Kosul { ["takip_tipi"] = "adet", ["aktif"] = 1 }, "id ASC");
        // Keyed by id. It checks scrap purity, supplies the purity picker options and names scrap
        // rows in the preview.
        var ayarlar = app.Listele("ayar_tanim",
            new Kosul { ["aktif"] = 1, ["maden"] = "altin" }, "vitrin_sira ASC").ToDictionary(a => a.Id);

        // Entries left empty are skipped by the barcode loop below, but all six values are kept so
        // every input is redrawn in place.
        var barkodlar = Enumerable.Range(0, BarkodSayisi).Select(n => Parametre("barkod_" + n)).ToArray();

        long cariId = 0;
        // Runs only on first open. A product context with a non-zero id puts that product's
        // barcode into the first slot, and a customer context becomes the fallback customer id.
        if (!taslak)                                            // açılış: gezgin bağlamı barkodu/cariyi önden doldurur
            if (Hd.Metin(b.Varlik) == "urun" && b.Id is { } urunId and not 0)
            { if (app.Db.Satir("SELECT `barkod` FROM `urun` WHERE `id` = ?", urunId) is { } urunSatiri) barkodlar[0] = urunSatiri.Metin("barkod"); }
            else if (Hd.Metin(b.Varlik) == "musteri" && b.Id is { } baglamCariId and not 0) cariId = baglamCariId;

        // Collected from barcode lookups, scrap rows, the stored save error and preview
        // exceptions. They are shown at the top with duplicates removed.
        var hatalar = new List<string>();
        var kalemler = new List<Kayit>();
        // barkodla satış
        foreach (var barkod in barkodlar.Where(x => x != ""))
            if (app.Listele("urun", new Kosul { ["barkod"] = barkod }, null, 1).FirstOrDefault() is { } urun)
                kalemler.Add(new Kayit { ["yon"] = "satis", ["urun_id"] = urun.Id });
            else hatalar.Add($"Barkod bulunamadı: {barkod}");

        // sarrafiye/gram altın satışı
        foreach (var u in urunler)
            if ((long)Hd.Sayi(Parametre("ss_" + u.Id)) is > 0 and var adet)
                kalemler.Add(new Kayit { ["yon"] = "satis", ["urun_tanim_id"] = u.Id, ["adet"] = adet });
        // müşteriden alınan hurda
        var hurdaSatirlari = new List<HurdaSatir>();
        // Every scrap row is parsed, even empty ones, because the table below redraws all
        // HurdaSatirSayisi rows from this list by index.
        for (var i = 0; i < HurdaSatirSayisi; i++)
        {
            // Casting purity and milyem to long drops any fractional part. Gross and stone grams
            // stay decimal.
            var satir = new HurdaSatir((long)Hd.Sayi(Parametre("h_ayar_" + i)), Hd.Sayi(Parametre("h_brut_" + i)), Hd.Sayi(Parametre("h_tas_" + i)),
                (long)Hd.Sayi(Parametre("h_mil_" + i)));
            hurdaSatirlari.Add(satir);
            // A row with no positive gross weight counts as empty. It adds neither an item nor an
            // error, even if purity or stone weight is filled.
            if (satir.Brut <= 0) continue;
            // The purity must be an active gold purity id. The message uses a 1-based row number,
            // so index 2 reports "3. hurda satırında".
            if (!ayarlar.ContainsKey(satir.Ayar)) hatalar.Add($"{i + 1}. hurda satırında ayar seçin.");
            else kalemler.Add(new Kayit
                { ["yon"] = "alis", ["ayar_id"] = satir.Ayar, ["brut_gram"] = satir.Brut, ["tas_gram"] = satir.Tas, ["uygulanan_milyem"] = satir.Mil > 0 ? satir.Mil : null });
        }

        // müşteriden alınan sarrafiye (adet, alış fiyatından)
        foreach (var u in urunler)
            if ((long)Hd.Sayi(Parametre("sa_" + u.Id)) is > 0 and var adet)
                kalemler.Add(new Kayit { ["yon"] = "alis", ["urun_tanim_id"] = u.Id, ["adet"] = adet });

        // ── fiş üst kaydı ──
        var musteriId = (long)Hd.Sayi(Parametre("musteri_id"));
        if (musteriId == 0) musteriId = cariId;                              // müşteri alanı dolmadıysa açılıştaki cari
        // Built field by field like Kaydet's header. The context customer fallback reaches Kaydet
        // because the customer picker is preselected with musteriId and Topla writes its value
        // back.
        var ust = new Kayit
        {
            ["tarih_saat"] = Tr.Simdi(),
            ["musteri_id"] = musteriId != 0 ? musteriId : null,
            ["personel"] = app.Kimlik.Kullanici?.Id,
            ["iskonto_tl"] = Hd.Sayi(Parametre("iskonto_tl")),
            ["odeme_nakit"] = Hd.Sayi(Parametre("odeme_nakit")),
            ["odeme_kart"] = Hd.Sayi(Parametre("odeme_kart")),
            ["odeme_havale"] = Hd.Sayi(Parametre("odeme_havale")),
            ["odeme_usd"] = Hd.Sayi(Parametre("odeme_usd")),
            ["odeme_eur"] = Hd.Sayi(Parametre("odeme_eur")),
            ["odeme_has"] = Hd.Sayi(Parametre("odeme_has")),
            ["pos_slip_no"] = Parametre("pos_slip_no") is { Length: > 0 } sl ? sl : null,
            ["kalan_cari_cinsi"] = Parametre("kalan_cari_cinsi") == "HAS" ? "HAS" : "TL",
            ["nakit_onay"] = Parametre("nakit_onay") == "1" ? 1 : 0,
            ["aciklama"] = Parametre("aciklama") is { Length: > 0 } ac ? ac : null,
            ["durum"] = "tamamlandi",
        };
        // True when rates are stale. It drives the warning banner, the "continue with current
        // rate" checkbox and Kaydet's extra check.
        var kurEski = Hd.KurBayat(app);
        // Holds the joined error text Kaydet leaves after a failed save, so it survives the
        // refresh.
        var kayitHatasi = Parametre("_hata");
        if (kayitHatasi.Length > 0) hatalar.Add(kayitHatasi);

        // ── önizleme (DB'ye yazmaz) ──
        Hd.IslemHesabi? onizleme = null;
        // The preview runs only when at least one item exists. Its Hata messages are shown only
        // when the form was touched, so a prefilled first open shows no calculation error.
        if (kalemler.Count > 0)
            try { onizleme = Hd.IslemOnizle(app, ust, kalemler); }
            catch (Hata e) { if (taslak) hatalar.Add(e.Message); }

        // ── Sunum ────────────────────────────────────────────────────────────
        var sayfa = Dikey(16);
        // One summary tile for each of the five symbols that has a rate. USD and EUR use the
        // "dunya" style and the rest use "mucevher".
        var ozetOgeleri = new List<UIElement>();
        foreach (var (sembol, etiket) in new[] { ("HAS", "Has (gram)"), ("CEYREK", "Çeyrek"), ("GRAM24", "Gram 24"), ("USD", "Dolar"), ("EUR", "Euro") })
            if (Hd.Kur(app, sembol) is { } kur)
                ozetOgeleri.Add(Istatistik(etiket, Tr.ParaBicim(kur["satis_fiyat"], "₺"),
                    sembol is "USD" or "EUR" ? "dunya" : "mucevher", "ana",
                    $"Alış {Tr.ParaBicim(kur["alis_fiyat"], "₺")}"));
        // Grid width equals the tile count, so all tiles share one row.
        if (ozetOgeleri.Count > 0) sayfa.Children.Add(Izgara(ozetOgeleri, ozetOgeleri.Count, 12, 150));
        var kurYasi = Hd.KurYasiDk(app);

        // Names the rate age in minutes when Hd.KurYasiDk returns one, and otherwise reports that
        // no has rate has been entered.
        if (kurEski) sayfa.Children.Add(Uyari((kurYasi is { } dk ? $"Kurlar {dk} dakikadır güncellenmedi — fiyatlar güncel değil." : "Has kuru girilmemiş.") + " Satıştan önce Kur yönetimi ekranından güncelleyin.", "hata"));
        // Distinct makes the same barcode entered twice produce one "Barkod bulunamadı" banner.
        foreach (var h in hatalar.Distinct())
            sayfa.Children.Add(Uyari(h, "hata"));

        var musteriler = app.Listele("musteri", new Kosul { ["aktif"] = 1 }, "unvan ASC", 1000, 0);
        // Option values are customer ids in invariant form, so SeciliDeger can go straight into
        // the musteri_id parameter.
        var musteriSecim = AramaliSecim("Cari", musteriler.Select(m
            => new SecimOgesi(m.Id.ToString(Inv), $"{m.Metin("unvan")} · {m.Metin("kod")}")).ToList(),
            musteriId != 0 ? musteriId.ToString(Inv) : null, "Aramak için yazın…");
        var cariKart = Kart(Dikey(8, musteriSecim,
            Ipucu("Kalan tutar cariye yazılacaksa, MASAK eşiği aşılıyorsa ya da gider pusulası gerekiyorsa cari seçin."),
            Buton("Yeni cari", "hayalet", "ekle", () =>
            {
                // When a customer record is created, it is preselected and the form is marked as
                // touched. Topla is not called here, so only values already in the parameters come
                // back after the refresh.
                if (Gezgin.YeniKayit("musteri", null) is { } yeni)
                {
                    b.Parametreler["musteri_id"] = yeni.ToString(Inv);
                    b.Parametreler["_form"] = "1";
                    b.Yenile();
                }
            })), "Cari");

        // Labels are 1-based, while the parameter keys stay 0-based.
        var barkodGirdileri = barkodlar.Select((bk, n) => Metin((n + 1) + ". barkod", bk)).ToList();
        // Each tuple pairs the definition id with its field, so Topla can write ss_{id} without
        // searching.
        var sarrafiyeSatis = urunler.Select(SarrafiyeSatisAlani).ToList();
        var satisKarti = Kart(Dikey(10, Form(barkodGirdileri.Select(g => ((UIElement)g, AlanGenisligi.Yarim)).ToArray()),
            UstBaslik("Sarrafiye ve gram altın (adet)"),
            Form(sarrafiyeSatis.Select(x => ((UIElement)x.Item2, AlanGenisligi.Yarim)).ToArray())), "Müşteriye satış");

        // Each option value is the purity id and each label is the name followed by the milyem in
        // parentheses.
        var ayarSecenek = ayarlar.Values.Select(a => new SecimOgesi(a.Id.ToString(Inv),
            $"{a.Metin("ad")} ({a.Tam("milyem")})")).ToList();
        // Kept alongside the table rows because Topla reads the row controls back by index.
        var hurdaGirdileri = new List<(SecimAlani Ayar, SayiAlani Brut, SayiAlani Tas, SayiAlani Mil)>();
        var tabloSatirlari = new List<object[]>();
        for (var i = 0; i < HurdaSatirSayisi; i++)
        {
            var satir = hurdaSatirlari[i];
            // A purity of 0 means none was chosen, so the picker shows its placeholder.
            var ayarSecim = Secim(null, ayarSecenek, satir.Ayar == 0 ? null : satir.Ayar.ToString(Inv), "Ayar seçin…");
            // Values of zero or below are shown blank. That matches the parse step, where such
            // rows count as empty.
            var brutAlani = Sayi(null, satir.Brut <= 0 ? null : (decimal?)satir.Brut, 3, "g");
            brutAlani.SabitBasamak = false;
            var tasAlani = Sayi(null, satir.Tas <= 0 ? null : (decimal?)satir.Tas, 3, "g");
            tasAlani.SabitBasamak = false;
            var milyemAlani = Sayi(null, satir.Mil <= 0 ? null : (decimal?)satir.Mil, 0, null, false, null, null, 0, 1000);
            hurdaGirdileri.Add((ayarSecim, brutAlani, tasAlani, milyemAlani));
            tabloSatirlari.Add(new object[] { (i + 1).ToString(Inv), ayarSecim, brutAlani, tasAlani, milyemAlani });
        }
        // Lists each purity's default scrap milyem for the hint. The hint also says a blank milyem
        // field takes that default.
        var varsayilanMilyemler = string.Join(" · ", ayarlar.Values.Select(a => $"{a.Metin("ad")}: {a.Tam("hurda_alis_milyem")}"));
        var sarrafiyeAlis = urunler.Select(SarrafiyeAlisAlani).ToList();
        var alimKarti = Kart(Dikey(10, Tablo(new TabloSutunu[]
                {
                    new("#", false, "28", 0, false), new("Ayar", false, "1.6*", 0, false), new("Brüt gram", false, "*", 0, false),
                    new("Taş gramı", false, "*", 0, false), new("Alış milyemi", false, "*", 0, false),
                }, tabloSatirlari),
            Ipucu("Varsayılan hurda alış milyemleri — " + varsayilanMilyemler + ". Alış milyemi boşsa varsayılan uygulanır. Tezgahtar ±" + Cevir.Tam(app.SektorAyar("tezgah_milyem_tolerans", 5)) + " milyem değiştirebilir; fazlası yönetici onayı."),
            UstBaslik("Müşteriden sarrafiye alımı (adet)"),
            Form(sarrafiyeAlis.Select(x => ((UIElement)x.Item2, AlanGenisligi.Yarim)).ToArray())),
            "Müşteriden alım (hurda / sarrafiye)");

        // The cash limit comes from the sector setting, with 30000 passed as the fallback. It
        // labels the checkbox and triggers the cash warning.
        var nakitSinir = Cevir.Ondalik(app.SektorAyar("nakit_sinir", 30000));
        // Payment fields are filled from ust, which was built from the parameters, so they show
        // the amounts last collected by Topla.
        var nakit = OdemeAlani("Nakit (TL)", "odeme_nakit", 2);
        var kart = OdemeAlani("Kredi kartı / POS (TL)", "odeme_kart", 2);
        var havale = OdemeAlani("Havale / EFT (TL)", "odeme_havale", 2);
        var dolar = OdemeAlani("Dolar (USD)", "odeme_usd", 2);
        var euro = OdemeAlani("Euro (EUR)", "odeme_eur", 2);
        var hasOdeme = OdemeAlani("Has altın (24 ayar, gram)", "odeme_has", 3);
        var slip = Metin("POS slip no", ust.MetinVeyaNull("pos_slip_no"));
        var iskonto = OdemeAlani("İskonto (TL)", "iskonto_tl", 2);
        var kalanCins = Secim("Kalan cariye", new[] { new SecimOgesi("TL", "TL olarak"), new SecimOgesi("HAS", "HAS (gram) olarak") },
            ust.Metin("kalan_cari_cinsi"));
        var nakitOnay = OnayKutusu("Nakit " + Tr.ParaBicim(nakitSinir, "₺") + " sınırını aşıyorsa: müşteri banka / kart ile ödeme konusunda bilgilendirildi",
            ust.Tam("nakit_onay") == 1);
        // Exists only when rates are stale. Topla reads it with a null-conditional, and Kaydet
        // requires its "1" while rates stay stale.
        var kurOnay = kurEski ? OnayKutusu("Kur güncel değil — mevcut kurla devam et", Parametre("kur_onay") == "1") : null;
        var aciklama = Metin("Açıklama", ust.MetinVeyaNull("aciklama"));
        var odeme = Kart(Dikey(10, Form((nakit, AlanGenisligi.Yarim), (kart, AlanGenisligi.Yarim), (havale, AlanGenisligi.Yarim),
                (dolar, AlanGenisligi.Yarim), (euro, AlanGenisligi.Yarim), (hasOdeme, AlanGenisligi.Yarim), (slip, AlanGenisligi.Yarim),
                (iskonto, AlanGenisligi.Yarim), (kalanCins, AlanGenisligi.Yarim)),
            nakitOnay, kurOnay, aciklama), "Ödeme (karışık ödeme alınabilir)");
        // Collecting before the refresh is what carries the edits into the next Ciz pass and its
        // preview.
        var hesapDugmesi = Buton("Hesapla", "ikincil", "hesap", () =>
        {
            Topla();
            b.Yenile();
        });
        // Topla must run first, because Kaydet reads nothing but the parameters.
        var kaydetDugmesi = Buton("Fişi kaydet", "ana", "kaydet", () =>
        {
            Topla();
            Kaydet(app, b);
        });

        var unsurIcerigi = Dikey(16, cariKart, satisKarti, alimKarti, odeme, Yatay(8, hesapDugmesi, kaydetDugmesi));
        var unsurOnizlemesi = Dikey(16);
        if (onizleme != null)
        {
            var ozet = onizleme.Ozet;
            // Each item returned by the preview becomes one table row through OnizlemeSatiri.
            var fisSatirlari = onizleme.Kalemler.Select(OnizlemeSatiri).ToList();
            unsurOnizlemesi.Children.Add(Kart(Tablo(new TabloSutunu[]
            {
                new("", false, "Auto", 0, false), new("Satır (net g · milyem · has g)", false, "*", 0, false), new("Tutar", true, "Auto", 0, false),
            }, fisSatirlari), "Fiş önizlemesi"));

            var ozetSatirlari = new List<(string Etiket, object Deger)>();
            // Has grams are shown with three decimals: has going out to the customer, has coming
            // in, and their net.
            ozetSatirlari.Add(("Çıkan has (müşteriye)", Hd.Gram(ozet.Ondalik("cikan_has"), 3)));
            ozetSatirlari.Add(("Giren has (müşteriden)", Hd.Gram(ozet.Ondalik("giren_has"), 3)));
            ozetSatirlari.Add(("Net has", Kalin(Hd.Gram(ozet.Ondalik("net_has"), 3))));

            ozetSatirlari.Add(("Satış toplamı", Tr.ParaBicim(ozet["toplam_satis_tl"], "₺")));
            ozetSatirlari.Add(("Alış (hurda) toplamı", Tr.ParaBicim(ozet["toplam_alis_tl"], "₺")));
            // Non-negative means the customer pays and negative means the jeweller pays. For
            // example, -1500 is shown as 1500 with "Kuyumcu öder".
            var netTutar = ozet.Ondalik("net_tutar_tl");
            ozetSatirlari.Add(("Net tutar", Yatay(6,
                Yazi(Tr.ParaBicim(Math.Abs(netTutar), "₺"), false, 16, true),
                Rozet(netTutar >= 0 ? "Müşteri öder" : "Kuyumcu öder", netTutar >= 0 ? "yesil" : "turuncu"))));
            // Zero shows a "paid" badge. Positive is customer debt and negative is customer
            // credit.
            var kalan = ozet.Ondalik("kalan_tl");
            ozetSatirlari.Add(("Ödenen (TL karşılığı)", Tr.ParaBicim(ozet["odenen_tl"], "₺")));
            // For HAS the remainder is divided by the has sale rate, floored at 0.01 to avoid
            // dividing by zero. For example, 5000 ₺ at a rate of 2500 gives 2 has grams.
            ozetSatirlari.Add(("Kalan", kalan == 0 ? Rozet("Ödeme tamam", "yesil") : Dikey(4,
                Kalin(Tr.ParaBicim(Math.Abs(kalan), "₺")),
                Rozet((kalan > 0 ? "müşteri borcu" : "müşteri alacağı") + " → " +
                      (ust.Metin("kalan_cari_cinsi") == "HAS"
                          ? Hd.Gram(Math.Abs(kalan) / Math.Max(0.01m, ozet.Ondalik("has_satis_kuru")), 3) + " has"
                          : "TL") + " cariye", "kirmizi"))));
            // Profit is shown only to users Hd.KarGorur allows.
            if (Hd.KarGorur(app))
                ozetSatirlari.Add(("Has kâr", Hd.Gram(ozet.Ondalik("has_kar"), 3) + " (" + Tr.ParaBicim(ozet["kar_tl"], "₺") + ")"));
            // The special tax base and VAT row appears only when something is sold.
            if (ozet.Ondalik("toplam_satis_tl") > 0)
                ozetSatirlari.Add(("Özel matrah / KDV", Tr.ParaBicim(ozet["ozel_matrah_tl"], "₺") + " / " + Tr.ParaBicim(ozet["kdv_tl"], "₺") + " (külçe " + Tr.ParaBicim(ozet["kulce_bedeli_tl"], "₺") + ")"));

            unsurOnizlemesi.Children.Add(Kart(TanimListesi(ozetSatirlari.Select(x => new KeyValuePair<string, object?>(x.Etiket, x.Deger)), 1), "Özet"));

            // The threshold has 185000 as its fallback, and 0 turns off both notices. Either the
            // gross amount or the linked total reaching it gives a warning. Only the linked total
            // reaching 80% of it, 148000 at the fallback, gives an info notice.
            var masakEsik = Cevir.Ondalik(app.SektorAyar("masak_esik", 185000));
            if (masakEsik > 0 && (ozet.Ondalik("brut_tutar_tl") >= masakEsik || ozet.Ondalik("baglantili_toplam") >= masakEsik))
                unsurOnizlemesi.Children.Add(Uyari($"MASAK eşiği ({Tr.ParaBicim(masakEsik, "₺")}) aşılıyor — işlem {Tr.ParaBicim(ozet["brut_tutar_tl"], "₺")}, bağlantılı toplam {Tr.ParaBicim(ozet["baglantili_toplam"], "₺")}. Kayıttan sonra kimlik tespit formu açılır; form doldurulana kadar işlem tamamlanmaz.",
                    "uyari"));
            else if (masakEsik > 0 && ozet.Ondalik("baglantili_toplam") >= masakEsik * 0.8m)
                unsurOnizlemesi.Children.Add(Uyari($"Müşterinin son işlemleriyle toplam {Tr.ParaBicim(ozet["baglantili_toplam"], "₺")} — MASAK eşiğine yaklaşıyor.", "bilgi"));
            // The preview only warns. Its wording depends on the nakit_engelle setting, which the
            // text says makes the save refuse.
            if (nakitSinir > 0 && ust.Ondalik("odeme_nakit") > nakitSinir)
                unsurOnizlemesi.Children.Add(Uyari($"Nakit tutar {Tr.ParaBicim(nakitSinir, "₺")} sınırını aşıyor; banka / kart ile tahsil edin" +
                (Cevir.Bool(app.SektorAyar("nakit_engelle", 0)) ? " (firma ayarı: kayıt engellenir)." : " ya da bilgilendirme onayını işaretleyin."), "uyari"));
            // A remainder with no customer selected has no account to post to.
            if (kalan != 0 && Cevir.Bos(ust["musteri_id"]))
                unsurOnizlemesi.Children.Add(Uyari("Kalan tutar için cari seçin ya da ödemeyi tamamlayın.", "uyari"));
        }
        else unsurOnizlemesi.Children.Add(Kart(Bos("Barkod okutun, sarrafiye adedi girin ya da müşteriden alınan hurdayı tartıp ayarını seçin; \"Hesapla\" ile fişi önizleyin.", "sepet"), "Fiş önizlemesi"));

        // Left column takes the rest of the width, with a 420 minimum. A 16-wide gap follows, then
        // a fixed 400-wide preview column.
        var unsurler = new Grid();                                 // solda işlem girdileri, sağda fiş önizlemesi
        unsurler.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star), MinWidth = 420 });
        unsurler.ColumnDefinitions.Add(new() { Width = new(16) });
        unsurler.ColumnDefinitions.Add(new() { Width = new(400) });
        unsurIcerigi.VerticalAlignment = VerticalAlignment.Top;
        unsurOnizlemesi.VerticalAlignment = VerticalAlignment.Top;   // sütunları tepeye hizala — dolmayanı uzatmasın
        unsurler.Children.Add(unsurIcerigi);
        Grid.SetColumn(unsurOnizlemesi, 2);
        unsurler.Children.Add(unsurOnizlemesi);
        sayfa.Children.Add(unsurler);

        // Adds toolbar buttons that open rate management and the list of counter transactions.
        return new SayfaIcerigi(sayfa)
        {
            Aksiyonlar =
            {
                Buton("Kur yönetimi", "hayalet", "yenile", () => Gezgin.Sayfa("kur-vitrin")),
                Buton("Tezgah işlemleri", "hayalet", "liste", () => Gezgin.Liste("islem")),
            },
        };

        // Reads one page parameter through Hd.Metin. Ciz's parsing and the field defaults all go
        // through it.
        string Parametre(string k) => Hd.Metin(b.Al(k, null));

        (decimal Alis, decimal Satis) KurFiyatlari(Kayit t)
        {
            // A definition without a kur_id gets prices of 0, because no rate row is queried.
            var fiyat = !Cevir.Bos(t["kur_id"])
                ? app.Db.Satir("SELECT `alis_fiyat`, `satis_fiyat` FROM `kur` WHERE `id` = ?", t.Tam("kur_id"))
                : null;
            return (fiyat?.Ondalik("alis_fiyat") ?? 0, fiyat?.Ondalik("satis_fiyat") ?? 0);
        }

        (long, SayiAlani) SarrafiyeSatisAlani(Kayit t)
        {
            // Label shows the definition name, its sale price and its current stock, so the clerk
            // sees availability before entering a count.
            var satis = KurFiyatlari(t).Satis;
            var adet = (long)Hd.Sayi(Parametre("ss_" + t.Id));
            return (t.Id, Sayi($"{t.Metin("ad")} · {Tr.ParaBicim(satis, "₺")} · stok {Tr.SayiBicim(Hd.TanimStok(app, t, 0), 0)}",
                adet <= 0 ? null : (decimal?)adet, 0));
        }

        (long, SayiAlani) SarrafiyeAlisAlani(Kayit t)
        {
            var alis = KurFiyatlari(t).Alis;
            var adet = (long)Hd.Sayi(Parametre("sa_" + t.Id));
            return (t.Id, Sayi($"{t.Metin("ad")} · alış {Tr.ParaBicim(alis, "₺")}", adet <= 0 ? null : (decimal?)adet, 0));
        }

        // Must be called after ust is built. Zero or negative amounts show as an empty field.
        SayiAlani OdemeAlani(string etiket, string alan, int basamak)
        {
            var deger = ust.Ondalik(alan);
            var sayiAlani = Sayi(etiket, deger > 0 ? (decimal?)deger : null, basamak);
            sayiAlani.SabitBasamak = false;
            return sayiAlani;
        }

        void Topla()
        {
            // Clearing first matters because Koy skips blanks. Without it, a field the user
            // emptied would keep its old value, and an old "_hata" would reappear.
            b.Parametreler.Clear();
            b.Parametreler["_form"] = "1";
            Koy("musteri_id", musteriSecim.SeciliDeger);
            for (var n = 0; n < barkodGirdileri.Count; n++)
                Koy("barkod_" + n, barkodGirdileri[n].Deger);
            foreach (var (urunId, alan) in sarrafiyeSatis)
                Koy("ss_" + urunId, AlanDegeri(alan));
            for (var n = 0; n < hurdaGirdileri.Count; n++)
            {
                var girdi = hurdaGirdileri[n];
                Koy("h_ayar_" + n, girdi.Ayar.SeciliDeger);
                Koy("h_brut_" + n, AlanDegeri(girdi.Brut));
                Koy("h_tas_" + n, AlanDegeri(girdi.Tas));
                Koy("h_mil_" + n, AlanDegeri(girdi.Mil));
            }
            foreach (var (urunId, alan) in sarrafiyeAlis)
                Koy("sa_" + urunId, AlanDegeri(alan));
            Koy("odeme_nakit", AlanDegeri(nakit));
            Koy("odeme_kart", AlanDegeri(kart));
            Koy("odeme_havale", AlanDegeri(havale));
            Koy("odeme_usd", AlanDegeri(dolar));
            Koy("odeme_eur", AlanDegeri(euro));
            Koy("odeme_has", AlanDegeri(hasOdeme));
            Koy("pos_slip_no", slip.Deger);
            Koy("iskonto_tl", AlanDegeri(iskonto));
            Koy("kalan_cari_cinsi", kalanCins.SeciliDeger);
            // Checkboxes are written only when checked. A missing key reads as unchecked in both
            // Ciz and Kaydet.
            if (nakitOnay.Deger) b.Parametreler["nakit_onay"] = "1";
            if (kurOnay?.Deger ?? false) b.Parametreler["kur_onay"] = "1";
            Koy("aciklama", aciklama.Deger);
        }

        // Blank or whitespace values leave the key absent, and others are stored trimmed.
        void Koy(string k, string? v)
        {
            if (!string.IsNullOrWhiteSpace(v)) b.Parametreler[k] = v.Trim();
        }

        object[] OnizlemeSatiri(Kayit s)
        {
            // The name is the barcoded product's display name, or else the definition name with "×
            // count", or else the purity name plus "hurda". An unknown purity gives just " hurda".
            var ad = !Cevir.Bos(s["urun_id"])
                ? app.GorunumAdi("urun", s.Tam("urun_id"))
                : !Cevir.Bos(s["urun_tanim_id"])
                    ? app.GorunumAdi("urun_tanim", s.Tam("urun_tanim_id")) + " × " + s.Tam("adet")
                    : (ayarlar.TryGetValue(s.Tam("ayar_id"), out var ayar) ? ayar.Metin("ad") : "") + " hurda";
            // Returns three cells in column order: a sale or purchase badge, the name with net
            // grams, milyem and has grams, and the amount.
            return new object[]
            {
                s.Metin("yon") == "satis" ? Rozet("Satış", "yesil") : Rozet("Alış", "turuncu"),
                IkiSatir(ad, "Net " + Tr.SayiBicim(s["net_gram"], 3) + " g · milyem " + Cevir.Metin(s["uygulanan_milyem"]) + " · has " + Tr.SayiBicim(s["has_gram"], 3) + " g"),
                Tr.ParaBicim(s["tutar"], "₺"),
            };
        }
    }

    // ══════════════════════════════════ Kaydet ══════════════════════════════════

    // Fiş, önizlemeyle aynı parametrelerden kurulup tek kayıtta yazılır; doğrulama hataları sayfaya geri taşınır.
    private static void Kaydet(Uygulama app, SayfaBaglami b)
    {
        // Same definitions query as Ciz, so the ss_ and sa_ keys line up.
        var urunler = app.Listele("urun_tanim", new Kosul { ["takip_tipi"] = "adet", ["aktif"] = 1 }, "id ASC");
        // Only ids are needed here, so a set is used for the purity check.
        var ayarIdleri = app.Listele("ayar_tanim", new Kosul { ["aktif"] = 1, ["maden"] = "altin" }, "vitrin_sira ASC").Select(a => a.Id).ToHashSet();

        var hatalar = new List<string>();
        var kalemler = new List<Kayit>();

        // barkodla satılanlar
        for (var i = 0; i < BarkodSayisi; i++)
        {
            // An empty barcode slot is skipped without error.
            var barkod = Parametre("barkod_" + i);
            if (barkod.Length == 0) continue;
            if (app.Listele("urun", new Kosul { ["barkod"] = barkod }, null, 1).FirstOrDefault() is { } urun)
                kalemler.Add(new Kayit { ["yon"] = "satis", ["urun_id"] = urun.Id });
            else hatalar.Add($"Barkod bulunamadı: {barkod}");
        }

        // müşteriye satılan sarrafiye / gram altın
        foreach (var u in urunler)
            if ((long)Hd.Sayi(Parametre("ss_" + u.Id)) is > 0 and var adet)
                kalemler.Add(new Kayit { ["yon"] = "satis", ["urun_tanim_id"] = u.Id, ["adet"] = adet });

        // müşteriden alınan hurda
        for (var i = 0; i < HurdaSatirSayisi; i++)
        {
            // Same casts as Ciz: purity and milyem lose any fraction.
            var ayar = (long)Hd.Sayi(Parametre("h_ayar_" + i));
            var brut = Hd.Sayi(Parametre("h_brut_" + i));
            var mil = (long)Hd.Sayi(Parametre("h_mil_" + i));
            // Rows with no positive gross weight are skipped silently, matching the preview.
            if (brut <= 0) continue;
            // As in the preview, a row with an unknown purity is skipped with an error so no item is
            // added for it.
            if (!ayarIdleri.Contains(ayar)) { hatalar.Add($"{i + 1}. hurda satırında ayar seçin."); continue; }
            // A milyem of 0 is stored as null, which the hint describes as using the default scrap
            // milyem.
            kalemler.Add(new()
            {
                ["yon"] = "alis",
                ["ayar_id"] = ayar,
                ["brut_gram"] = brut,
                ["tas_gram"] = Hd.Sayi(Parametre("h_tas_" + i)),
                ["uygulanan_milyem"] = mil > 0 ? mil : null,
            });
        }

        // müşteriden alınan sarrafiye
        foreach (var u in urunler)
            if ((long)Hd.Sayi(Parametre("sa_" + u.Id)) is > 0 and var adet)
                kalemler.Add(new Kayit { ["yon"] = "alis", ["urun_tanim_id"] = u.Id, ["adet"] = adet });

        // An empty receipt is refused before anything is written.
        if (kalemler.Count == 0) hatalar.Add("Fişe en az bir satış ya da alış satırı ekleyin.");
        // While rates are stale, saving needs the checkbox, which Topla stores as kur_onay.
        if (Hd.KurBayat(app) && Parametre("kur_onay") != "1")
            hatalar.Add("Kurlar güncel değil. Kur yönetimi ekranından güncelleyin ya da \"Kur güncel değil — mevcut kurla devam et\" kutusunu işaretleyin.");
        if (hatalar.Count == 0)
        {
            // Only the parameter counts here. The picker's preselection is what carried the
            // context customer into it.
            var musteriId = (long)Hd.Sayi(Parametre("musteri_id"));
            var kayit = new Kayit
            {
                ["tarih_saat"] = Tr.Simdi(),
                ["musteri_id"] = musteriId != 0 ? musteriId : null,
                ["personel"] = app.Kimlik.Kullanici?.Id,
                ["iskonto_tl"] = Hd.Sayi(Parametre("iskonto_tl")),
                ["odeme_nakit"] = Hd.Sayi(Parametre("odeme_nakit")),
                ["odeme_kart"] = Hd.Sayi(Parametre("odeme_kart")),
                ["odeme_havale"] = Hd.Sayi(Parametre("odeme_havale")),
                ["odeme_usd"] = Hd.Sayi(Parametre("odeme_usd")),
                ["odeme_eur"] = Hd.Sayi(Parametre("odeme_eur")),
                ["odeme_has"] = Hd.Sayi(Parametre("odeme_has")),
                ["pos_slip_no"] = Parametre("pos_slip_no") is { Length: > 0 } sl ? sl : null,
                ["kalan_cari_cinsi"] = Parametre("kalan_cari_cinsi") == "HAS" ? "HAS" : "TL",
                ["nakit_onay"] = Parametre("nakit_onay") == "1" ? 1 : 0,
                ["aciklama"] = Parametre("aciklama") is { Length: > 0 } ac ? ac : null,
                ["durum"] = "tamamlandi",
            };

            try
            {
                // The header and items are written in one call, and the saved record is read back
                // for its status and computed totals.
                var id = app.Kaydet("islem", kayit, null, kalemler);
                var fis = app.Bul("islem", id)!;
                KayitIslemleri.Duyur("islem", id);
                // girdileri sıfırla ki yeni fiş boş formla başlasın
                b.Parametreler.Clear();
                b.Yenile();

                // This status is set on save when the threshold is exceeded. A warning follows,
                // and users with write permission get the identity form prefilled with the
                // transaction id.
                if (fis.Metin("durum") == "kimlik_bekliyor")
                {
                    app.Bildir("uyari", $"{fis.Metin("belge_no")} kaydedildi ancak MASAK eşiği aşıldı (bağlantılı toplam {Tr.ParaBicim(fis["baglantili_toplam"], "₺")}). Kimlik tespit formu doldurulunca işlem tamamlanır.");
                    if (app.Kimlik.Izin("masak_kayit", "yaz"))
                        if (Gezgin.YeniKayit("masak_kayit", new { islem_id = id }) is { }) KayitIslemleri.Duyur("islem", id);
                    Gezgin.Ac("islem", id);
                }
                else
                {
                    // The message adds the remainder only when it is non-zero.
                    var kalanTl = fis.Ondalik("kalan_tl");
                    app.Bildir("basari", $"{fis.Metin("belge_no")} kaydedildi. Net {Tr.ParaBicim(fis["net_tutar_tl"], "₺")}" +
                                         (Math.Abs(kalanTl) > 0 ? $", kalan {Tr.ParaBicim(kalanTl, "₺")} cariye yazıldı." : "."));
                    Gezgin.Ac("islem", id);
                }
                // Returning here skips the error path, so the cleared parameters are not refilled
                // with "_hata".
                return;
            }
            catch (DogrulamaHatasi e) { hatalar.AddRange(e.Hatalar.Values.Select(v => Cevir.Metin(v))); }
            catch (Hata e) { hatalar.Add(e.Message); }
        }
        // Errors are joined with spaces into one string, and the other parameters are kept, so the
        // refresh redraws the form as entered with one combined banner.
        b.Parametreler["_hata"] = string.Join(" ", hatalar.Distinct());
        b.Yenile();

        // Same parameter reader as Ciz's, bound to this page context.
        string Parametre(string k) => Hd.Metin(b.Al(k, null));
    }

    /// <summary>
    /// Only positive values are written, in invariant form: 2.5 becomes "2.5". Zero, negative or
    /// empty gives null, so Koy leaves the key out.
    /// </summary>
    internal static string? AlanDegeri(SayiAlani alan)
        => alan.Deger is { } deger && deger > 0 ? deger.ToString(Inv) : null;

    /// <summary>
    /// One parsed scrap row. Purity and milyem are ids and whole numbers, and grams keep decimals.
    /// </summary>
    private sealed record HurdaSatir(long Ayar, decimal Brut, decimal Tas, long Mil);
}
