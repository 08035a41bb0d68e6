/*
 * Loads a fixed demo data set into a jeweller's ledger application. Every write goes through
 * app.Kaydet with the same silent option, and each section feeds ids to the ones after it. ayar
 * maps a milyem to its ayar_tanim id, sarrafiye and tanim map product keys to definition ids, and
 * parca holds the ids of unsold pieces that sales and deposits use up through ParcaAl. The seed
 * call runs first so the Demo values come from the seeded sequence. The end-of-day counts run last
 * so their system lines are built after every movement has been saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CY.Veri;

namespace HasDefter;

/// <summary>
/// HasDefteri demo tohumu. Rastgelelik <c>CY.Veri.Demo.Tohum(42)</c> ile deterministiktir.
/// </summary>
public static class HdDemo
{
    /// <summary>
    /// Dates are formatted with the invariant culture, so the "yyyy-MM-dd" strings use the
    /// Gregorian calendar whatever the machine's current culture is.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // Bugünden gün kaymasıyla tarih üretir.
    private static string Gun(int fark) => Saat.Bugun.AddDays(fark).ToString("yyyy-MM-dd", Inv);

    /// <summary>
    /// Moves today by a number of years through Tr.SureEkle with the unit "year", then adds gun
    /// days. For example, Yil(-41, 3) gives the date 41 years back plus three days. A negative year
    /// gives a past date.
    /// </summary>
    private static string Yil(int yil, int gun = 0) =>
        Tr.SureEkle(Saat.Bugun, yil, "year").AddDays(gun).ToString("yyyy-MM-dd", Inv);

    /// <summary>
    /// Builds a Kayit from (name, value) pairs by assigning each pair through the indexer in the
    /// order given. This lets the counterparty records below be written as tuple lists.
    /// </summary>
    private static Kayit Sirali(params (string, object)[] alanlar)
    {
        var k = new Kayit();
        foreach (var (ad, deger) in alanlar)
            k[ad] = deger;
        return k;
    }

    /// <summary>
    /// Fills the application with demo data in one fixed sequence. Each section reads the ids that
    /// earlier sections stored in local variables, so the sections cannot be reordered freely.
    /// </summary>
    public static void Yukle(Uygulama app)
    {
        // Must come before any Demo.* call, so that names, grams, probabilities and choices come
        // from the seeded sequence.
        Demo.Tohum(42);
        // The code below looks up rates, ayar_tanim rows and cash boxes but never creates them, so
        // it runs after this call. ayar[milyem] throws KeyNotFoundException if any milyem used
        // here (585, 750, 916 or 995) has no ayar_tanim row.
        Hd.KatalogYukle(app);

        // Demo kayıtları sessiz seçenekle kaydedilir.
        KaydetSecenek s = KaydetSecenek.SessizSecenek;
        // Shop settings are written before any record. The sector authorisation expiry is set 24
        // days after today by Gun(24).
        app.AyarYaz("firma_adi", "Yıldız Kuyumculuk");
        app.AyarYaz("sektor_yetki_belge_no", "KTYB-16-2021-004512");
        app.AyarYaz("sektor_yetki_belge_bitis", Gun(24));

        // — Personel (tezgah ×2, muhasebe, uyum) + 1 usta ——————————————
        long tezgah1 = app.KullaniciOlustur(
            "Emre Aydın", "tezgah@demo.local", "Demo1234", "tezgah");
        // Each KullaniciOlustur call returns the user's id. The ids are kept so that transactions,
        // MASAK checks, work orders and end-of-day counts can name their staff.
        long tezgah2 = app.KullaniciOlustur(
            "Selin Koç", "tezgah2@demo.local", "Demo1234", "tezgah");
        long muhasebe = app.KullaniciOlustur(
            "Hülya Demir", "muhasebe@demo.local", "Demo1234", "muhasebe");
        long usta     = app.KullaniciOlustur(
            "Kemal Arslan", "atolye@demo.local", "Demo1234", "atolye");
        long uyum     = app.KullaniciOlustur(
            "Murat Şahin", "uyum@demo.local", "Demo1234", "uyum");
        // tezgah1 fills two of the four slots that Demo.Sec draws from in Islem. The workshop
        // master and the compliance user are left out because they are assigned directly
        // elsewhere.
        var personel = new List<long> { tezgah1, tezgah2, tezgah1, muhasebe };

        // — Kurlar: has, döviz, gümüş ————————————————————————————————
        foreach (var (sembol, alis, satis) in new[]
        {
            ("HAS",  5_880m,  5_920m),
            ("USD",  42.10m,  42.32m),
            ("EUR",  48.95m,  49.30m),
            ("GUMUS", 52m,    58m),
        })
        {
            // A symbol with no existing rate is skipped rather than created. Only the raw buy and
            // sell prices of the found record are updated, through degerKimlik.
            var mevcut = Hd.Kur(app, sembol);
            if (mevcut is null) continue;
            app.Kaydet("kur", new Kayit { ["ham_alis"] = alis, ["ham_satis"] = satis },
                degerKimlik: mevcut.Id, yan: null, s: s);
        }

        // — Ayar tanımları + kasa açılış bakiyeleri ——————————————————
        var ayar = new Dictionary<long, long>();
        // Maps milyem to the ayar_tanim id. If two rows share a milyem, the row listed later wins.
        foreach (var ayarTanim in app.Listele("ayar_tanim"))
            ayar[ayarTanim.Tam("milyem")] = ayarTanim.Id;

        // Açılış bakiyeleri; hurda kasaları ayarın milyemine göre.
        var acilis = new Dictionary<string, decimal>
        {
            ["TL"] = 185_000m, ["USD"] = 3_200m, ["EUR"] = 1_500m,
            ["HAS"] = 412.5m, ["banka"] = 640_000m,
        };
        // Scrap opening balances are keyed by milyem, not by ayar id, because a scrap box points
        // to an ayar row. The milyem is read from that row below.
        var hurda = new Dictionary<long, decimal>
        {
            [916] = 86.4m, [585] = 32.15m, [750] = 12.3m,
        };
        // Each box gets its opening balance from its cins. Scrap boxes instead go through their
        // ayar_id: a SQL lookup gives the milyem, and that milyem is looked up in hurda.
        foreach (var kasa in app.Listele("kasa"))
        {
            // Example: a scrap box whose ayar has milyem 916 gets 86.4. A box of cins "USD" gets
            // 3,200. A cins or milyem that is not in either table gives 0.
            decimal bakiye = kasa.Metin("cins") == "hurda"
                ? hurda.TryGetValue(app.Db.DegerTam(
                    "SELECT `milyem` FROM `ayar_tanim` WHERE `id` = ?", kasa.Tam("ayar_id")), out var b) ? b : 0m
                : acilis.TryGetValue(kasa.Metin("cins"), out var g) ? g : 0m;
            // Zero balances are not saved, so those boxes keep whatever opening balance they
            // already had.
            if (bakiye != 0m)
                app.Kaydet("kasa", new Kayit { ["acilis_bakiye"] = bakiye },
                    degerKimlik: kasa.Id, yan: null, s: s);
        }

        // — Müşteriler —————————————————————————————————————————————
        string[] meslekler =
        {
            "Öğretmen", "Esnaf", "Memur", "Emekli", "Mühendis",
            "Ev hanımı", "Serbest meslek", "İşçi", "Hemşire", "Muhasebeci",
        };
        // Later code refers to these customers by index (musteriler[0] to musteriler[13]), so the
        // loop count and the per-index rules below must stay in step with those references.
        var musteriler = new List<long>();
        // Per-index rules: 0 and 1 get fixed birth dates, and 2 gets a fixed special day. Indexes
        // 0 to 2 get a 30-day term and a has limit of 20. Indexes up to 3 always allow WhatsApp.
        // Index 13 is high risk, and its sale is cancelled later.
        for (int i = 0; i < 14; i++)
        {
            // The other birth dates fall 7,500 to 22,000 days back, roughly 20 to 60 years. About
            // a third of the customers after index 2 get a random special day, through
            // Demo.Olasilik(35).
            var musteri = new Kayit
            {
                ["unvan"] = Demo.AdSoyad(),
                ["tur"] = "perakende",
                ["telefon"] = Demo.Telefon(),
                ["tckn_vkn"] = Demo.Tckn(),
                ["uyruk"] = "tc",
                ["kimlik_belge_no"] = "A" + Demo.Sayi(10, 99) + "K" + Demo.Sayi(10_000, 99_999),
                ["meslek"] = Demo.Sec(meslekler),
                ["adres"] = Demo.Adres("Bursa"),
                ["dogum_tarihi"] = i == 0 ? Yil(-34) : i == 1 ? Yil(-41, 3) : Demo.Tarih(-22_000, -7_500),
                ["ozel_gun"] = i == 2 ? Yil(-6, 2) : Demo.Olasilik(35) ? Demo.Tarih(-9000, -400) : null,
                ["vade_gun"] = i <= 2 ? 30 : 0,
                ["has_limit"] = i <= 2 ? 20 : null,
                ["risk_durumu"] = i == 13 ? "yuksek_risk" : "normal",
                ["kvkk_onay"] = 1,
                ["whatsapp_izin"] = i <= 3 || Demo.Olasilik(60) ? 1 : 0,
                ["aktif"] = 1,
            };
            // Ids are appended in loop order, so musteriler[i] is the customer built with that i.
            musteriler.Add(app.Kaydet("musteri", musteri, s: s));
        }

        // The counterparties are built with Sirali. The two wholesalers become piece suppliers and
        // ledger parties, and the workshop record receives every work order.
        long toptanciIstanbul = app.Kaydet("musteri", Sirali(
            ("unvan", "Kalpakçılar Has Kuyum İmalat Ltd. Şti."), ("tur", "toptanci"),
            ("tckn_vkn", Demo.Vkn()), ("vergi_mukellefi", 1),
            ("vergi_dairesi", "Beyazıt"), ("telefon", Demo.SabitTelefon("212")),
            ("eposta", "siparis@kalpakcilarhas.example"),
            ("adres", "Kalpakçılar Cd., Kapalıçarşı, Fatih / İstanbul"),
            ("vade_gun", 15), ("has_limit", 600), ("aktif", 1)), s: s);
        // The Bursa wholesaler has a 10-day term but no has limit. The Istanbul wholesaler has a
        // limit of 600.
        long toptanciBursa = app.Kaydet("musteri", Sirali(
            ("unvan", "Uludağ Zincir ve Bilezik İmalat A.Ş."), ("tur", "toptanci"),
            ("tckn_vkn", Demo.Vkn()), ("vergi_mukellefi", 1),
            ("vergi_dairesi", "Osmangazi"), ("telefon", Demo.SabitTelefon("224")),
            ("adres", "Kuyumcukent, Osmangazi / Bursa"),
            ("vade_gun", 10), ("aktif", 1)), s: s);
        // Work orders refer to this customer record as atolye_id. The separate user usta is their
        // responsible master.
        long atolye = app.Kaydet("musteri", Sirali(
            ("unvan", "Usta Kemal Kuyum Atölyesi"), ("tur", "atolye"),
            ("tckn_vkn", Demo.Vkn()), ("vergi_mukellefi", 1),
            ("vergi_dairesi", "Osmangazi"), ("telefon", Demo.Telefon()),
            ("adres", "Kapalıçarşı Arkası, Osmangazi / Bursa"), ("aktif", 1)), s: s);
        long sarraf = app.Kaydet("musteri", Sirali(
            ("unvan", "Çarşı Sarrafiye — Hüseyin Ural"), ("tur", "sarraf"),
            ("tckn_vkn", Demo.Vkn()), ("vergi_mukellefi", 1),
            ("vergi_dairesi", "Osmangazi"), ("telefon", Demo.Telefon()),
            ("aktif", 1)), s: s);
        long rafineri = app.Kaydet("musteri", Sirali(
            ("unvan", "Anadolu Ayar Evi ve Rafineri"), ("tur", "rafineri"),
            ("tckn_vkn", Demo.Vkn()), ("vergi_mukellefi", 1),
            ("vergi_dairesi", "Kozyatağı"), ("telefon", Demo.SabitTelefon("216")),
            ("aktif", 1)), s: s);

        // — Ürün tanımları: sarrafiye ——————————————————————————————————
        long? KurId(string sembol) => Hd.Kur(app, sembol)?.Id is long id && id > 0 ? id : null;

        // Maps coin symbol to urun_tanim id. SarrafiyeKalemi relies on it to build coin sale and
        // purchase lines.
        var sarrafiye = new Dictionary<string, long>();
        // Tuple fields: name, milyem, standard gross grams, rate symbol, opening count, critical
        // stock. Coins are tracked by count, not by barcode.
        foreach (var sarrafUrunu in new[]
        {
            ("Çeyrek Altın",       916L, 1.750m, "CEYREK",  140, 30),
            ("Yarım Altın",        916L, 3.500m, "YARIM",    60, 10),
            ("Tam Altın",          916L, 7.000m, "TAM",      24, 5),
            ("Ata Lira",           916L, 7.216m, "ATA",      18, 5),
            ("Gram Altın (1 g, 24 ayar)", 995L, 1.000m, "GRAM24", 90, 20),
        })
        {
            // GRAM24 uses milyem 995 and is filed as "gram_kulce". The other four are "sarrafiye",
            // all at 916.
            var (ad, milyem, standartGram, sembol, adet, kritik) = sarrafUrunu;
            // kur_id comes from KurId. It is null when no rate with that symbol exists or when its
            // id is not positive.
            sarrafiye[sembol] = app.Kaydet("urun_tanim", new Kayit
            {
                ["ad"] = ad, ["kategori"] = sembol == "GRAM24" ? "gram_kulce" : "sarrafiye",
                ["takip_tipi"] = "adet", ["ayar_id"] = ayar[milyem],
                ["standart_brut_gram"] = standartGram, ["kur_id"] = KurId(sembol),
                ["acilis_adet"] = adet, ["kritik_stok"] = kritik, ["aktif"] = 1,
            }, yan: null, s: s);
        }

        // — Katalog: ad, kategori, milyem, satış milyemi, işçilik, gram aralığı,
        // (maliyet milyemi, taş gramı) ————————————————————————————————
        var katalog = new Dictionary<string, (string Ad, string Kategori, long Milyem, long SatisMilyem, decimal Iscilik, decimal EnAzGram, decimal EnCokGram, (long, decimal) MaliyetTas)>
        {
            // Example: burma is 916 stock sold at milyem 940, with no labour charge, weighing 9.5
            // to 21 g, costed at milyem 922, with no stone. Only tektas carries a stone (0.06 g).
            ["burma"] = ("Burma Bilezik", "bilezik", 916L, 940L, 0m, 9.5m, 21m, (922L, 0m)),
            ["ajda"] = ("Ajda Bilezik", "bilezik", 916L, 945L, 0m, 8m, 15m, (928L, 0m)),
            ["kelepce"] = ("Kelepçe Bilezik", "bilezik", 916L, 955L, 0m, 14m, 24m, (930L, 0m)),
            ["gurmet"] = ("Gurmet Zincir", "zincir", 585L, 660L, 250m, 6m, 16m, (610L, 0m)),
            ["kupe"] = ("Halka Küpe", "kupe", 585L, 700L, 150m, 1.2m, 3.4m, (620L, 0m)),
            ["tektas"] = ("Tektaş Pırlanta Yüzük", "pirlanta", 585L, 720L, 6500m, 2.1m, 3.2m, (640L, 0.06m)),
            ["alyans"] = ("Alyans", "alyans", 585L, 680L, 300m, 3m, 6m, (620L, 0m)),
            ["kolye"] = ("Baget Kolye", "kolye", 750L, 850L, 450m, 4m, 9m, (790L, 0m)),
        };

        // Maps catalogue key to the definition id. Each piece created below points to its
        // definition.
        var tanim = new Dictionary<string, long>();
        foreach (var (k, t) in katalog)
        {
            // Catalogue items are tracked by single barcode. Every one has a critical stock of 2.
            tanim[k] = app.Kaydet("urun_tanim", new Kayit
            {
                ["ad"] = t.Ad, ["kategori"] = t.Kategori, ["takip_tipi"] = "tekil_barkod",
                ["ayar_id"] = ayar[t.Milyem], ["satis_milyem"] = t.SatisMilyem, ["iscilik_tl"] = t.Iscilik,
                ["kritik_stok"] = 2, ["aktif"] = 1,
            }, s: s);
        }

        // Holds the unsold piece ids per key, 35 in total (6+3+4+4+6+3+5+4). Sales and the burma
        // deposit take from the end of each list.
        var parca = new Dictionary<string, List<long>>();
        foreach (var (k, adet) in new (string, int)[]
        {
            ("burma", 6), ("ajda", 3), ("kelepce", 4), ("gurmet", 4),
            ("kupe", 6), ("tektas", 3), ("alyans", 5), ("kolye", 4),
        })
        {
            // The name and category are discarded. The piece takes its milyem, prices, gram range,
            // cost milyem and stone weight from the catalogue.
            var (_, _, milyem, satisMilyem, iscilik, enAzGram, enCokGram, (maliyetMilyem, tas)) = katalog[k];
            // Starts an empty list for the key. A second entry with the same key here would throw
            // away the ids already stored.
            parca[k] = [];
            for (int i = 0; i < adet; i++)
            {
                bool tektas = k == "tektas";
                // Each piece has a random gross weight within the catalogue range, to two
                // decimals, and a cost milyem shifted by Demo.Sayi(-3, 3).
                parca[k].Add(app.Kaydet("urun", new Kayit
                {
                    ["urun_tanim_id"] = tanim[k],
                    ["ayar_id"] = ayar[milyem],
                    ["brut_gram"] = Demo.Ondalik(enAzGram, enCokGram, 2),
                    ["tas_gram"] = tas,
                    ["milyem"] = milyem,
                    ["maliyet_milyem"] = maliyetMilyem + Demo.Sayi(-3, 3),
                    ["satis_milyem"] = satisMilyem,
                    ["iscilik_tl"] = iscilik,
                    ["tas_bilgisi"] = tektas ? Demo.Sec(new[]
                    {
                        "0,25 ct G VS2 yuvarlak pırlanta", "0,30 ct F VS1 yuvarlak pırlanta", "0,40 ct H SI1 yuvarlak pırlanta",
                    }) : null,
                    ["sertifika_no"] = tektas ? "HRD-" + Demo.Sayi(100_000, 999_999) : null,
                    ["kmts_bandrol_no"] = milyem == 916 ? "KMTS" + Demo.Sayi(10_000_000, 99_999_999) : null,
                    ["tedarikci_id"] = k is "burma" or "ajda" or "kelepce" or "gurmet" ? toptanciBursa : toptanciIstanbul,
                    ["giris_tarihi"] = i == 0 && k == "kolye" ? Demo.Tarih(-500, -400) : Demo.Tarih(-300, -2),
                    ["durum"] = Demo.Olasilik(80) ? "vitrinde" : "stokta",
                    ["konsinye_mi"] = k == "kolye" && i == 1 ? 1 : 0,
                }, s: s));
            }
        }

        // — Geçmiş işlemler ——————————————————————————————————————————
        static string Ts(int gun, string saat) => Gun(gun) + " " + saat + ":00";

        // Takes the last remaining piece of a catalogue key and removes it, so the same piece is
        // never sold twice. If the list is empty, Count - 1 is -1 and reading that index throws. The calls
        // below use at most 5 of the 6 burma pieces and exactly all 4 kelepce pieces, so adding
        // another kelepce sale needs a higher count in the stock table.
        long ParcaAl(string k)
        {
            var liste = parca[k];
            // Example: with burma holding six ids, the first call returns the id at index 5.
            long id = liste[liste.Count - 1];
            liste.RemoveAt(liste.Count - 1);
            return id;
        }

        // Builds and saves one transaction, and returns its id. The header carries a timestamp, a
        // customer (null for a walk-in sale) and a staff member drawn from personel.
        long Islem(int gun, string saat, long? musteri, Kayit[] kalemler,
            string odeme = "otomatik", decimal oran = 1, Kayit? ek = null)
        {
            var v = new Kayit { ["tarih_saat"] = Ts(gun, saat), ["musteri_id"] = musteri,
                ["personel"] = Demo.Sec(personel) };
            // ek can add fields such as kalan_cari_cinsi or aciklama. It cannot replace
            // tarih_saat, musteri_id or personel, which are already set.
            if (ek is not null)
                foreach (var (anahtar, deger) in ek)
                    if (!v.ContainsKey(anahtar)) v[anahtar] = deger;
            // The preview runs on the header and lines before any payment field exists. Only its
            // net_tutar_tl is used here.
            var onizleme = Hd.IslemOnizle(app, v, kalemler).Ozet;
            // Sign and the oran share are both applied to the net. For example, a net of -18,400
            // with oran 1 gives a payment of 18,400, and a net of 30,000 with oran 0.5 gives
            // 15,000. Every call with an oran below 1 also passes kalan_cari_cinsi.
            decimal tutar = Hd.Yuvarla(
                Math.Abs(onizleme.Ondalik("net_tutar_tl")) * oran, 2);
            // A mixed payment puts up to 20,000 in cash and the rest on card. For example,
            // 53,400.50 splits into 20,000 cash and 33,400.50 card, while 12,000 is all cash with
            // 0 on card. Both fields are written even when the amount is 0.
            if (odeme == "karisik")
            {
                v["odeme_nakit"] = Math.Min(20_000m, tutar);
                v["odeme_kart"] = Hd.Yuvarla(tutar - v.Ondalik("odeme_nakit"), 2);
            }
            else if (tutar > 0m)
            {
                // An explicit method names its field. "otomatik" and any other value fall to the
                // default arm: up to 30,000 goes to cash. Above that, a net of zero or more goes
                // to card and a negative net to transfer. For example, a net of -42,000 becomes
                // odeme_havale.
                string alan = odeme switch
                {
                    "nakit" => "odeme_nakit", "kart" => "odeme_kart",
                    "havale" => "odeme_havale",
                    _ => tutar <= 30_000m ? "odeme_nakit"
                        : onizleme.Ondalik("net_tutar_tl") >= 0 ? "odeme_kart" : "odeme_havale",
                };
                v[alan] = tutar;
            }
            // The status defaults to completed unless ek supplied one. The cancelled sale is
            // changed by a later save instead.
            if (!v.ContainsKey("durum")) v["durum"] = "tamamlandi";
            // The lines are saved as the side rows of the transaction. The returned id is what the
            // MASAK records and the cancellation refer to.
            return app.Kaydet("islem", v, yan: kalemler, s: s);
        }
        // The piece is removed from parca when this line is built, before Islem runs. A failed
        // save therefore still uses up that id.
        Kayit ParcaKalemi(string k) => new()
        {
            ["yon"] = "satis", ["urun_id"] = ParcaAl(k),
        };
        // A coin line identified by definition and count. Passing yon "alis" records coins bought
        // back from the customer.
        Kayit SarrafiyeKalemi(string sembol, int adet, string yon = "satis") => new()
        {
            ["yon"] = yon, ["urun_tanim_id"] = sarrafiye[sembol], ["adet"] = adet,
        };
        // A scrap purchase line. It has an ayar, a gross weight and a stone weight but no product
        // id.
        Kayit Alis(long milyem, decimal gram, decimal tas = 0m) => new()
        {
            ["yon"] = "alis", ["ayar_id"] = ayar[milyem],
            ["brut_gram"] = gram, ["tas_gram"] = tas,
        };

        // The history runs from 44 days ago to today. The first argument is the day offset and the
        // second the clock time.
        Islem(-44, "10:15", null, new[] { ParcaKalemi("kupe") });
        Islem(-41, "11:30", musteriler[0], new[] { ParcaKalemi("alyans"), ParcaKalemi("alyans") }, "kart");
        // A sale and a scrap purchase in one transaction. The payment split uses the absolute
        // previewed net.
        Islem(-38, "14:05", musteriler[1], new[] { ParcaKalemi("kelepce"), Alis(916, 9.4m) }, "karisik");
        Islem(-35, "16:20", musteriler[2], new[] { Alis(585, 7.85m) });
        Islem(-33, "12:10", musteriler[3], new[] { SarrafiyeKalemi("CEYREK", 3), SarrafiyeKalemi("YARIM", 1) });
        Islem(-30, "15:45", musteriler[4], new[] { ParcaKalemi("burma") }, "kart");
        Islem(-27, "10:50", musteriler[5], new[] { Alis(916, 12.6m, 0.3m) });
        // Half of the net is paid by card. The TL remainder is left on the customer's account, as
        // the note says.
        Islem(-26, "13:20", musteriler[1], new[] { ParcaKalemi("gurmet") }, "kart", 0.5m,
            new Kayit { ["kalan_cari_cinsi"] = "TL", ["aciklama"] = "Kalanı ay sonunda ödeyecek" });
        Islem(-25, "13:30", musteriler[6], new[] { ParcaKalemi("tektas") }, "kart");
        // The id is kept for the suspicious-transaction MASAK record written later.
        long supheliIslem2 = Islem(-22, "11:00", musteriler[7], new[] { ParcaKalemi("gurmet"), Alis(585, 5.2m) });
        Islem(-20, "17:10", musteriler[8], new[] { SarrafiyeKalemi("CEYREK", 5) }, "kart");
        Islem(-18, "10:05", musteriler[9], new[] { ParcaKalemi("kolye") }, "karisik");
        Islem(-15, "12:40", musteriler[10], new[] { SarrafiyeKalemi("CEYREK", 4, "alis") });
        Islem(-13, "15:15", musteriler[0], new[] { ParcaKalemi("ajda"), SarrafiyeKalemi("GRAM24", 2) }, "kart", 0.6m,
            new Kayit { ["kalan_cari_cinsi"] = "TL" });
        // Half is paid with the mixed split, and the remainder is kept in HAS. The id links to the
        // first suspicious MASAK record.
        long supheliIslem1 = Islem(-10, "11:20", musteriler[2], new[] { ParcaKalemi("burma"), Alis(916, 8.0m) }, "karisik", 0.5m,
            new Kayit { ["kalan_cari_cinsi"] = "HAS" });
        Islem(-8, "14:30", null, new[] { ParcaKalemi("kupe"), ParcaKalemi("alyans") }, "karisik");
        Islem(-6, "16:00", musteriler[11], new[] { Alis(750, 4.4m) });
        // Two kelepce pieces and ten coins paid by transfer. The id links to the plain MASAK
        // identity record.
        long masakIslem = Islem(-4, "10:40", musteriler[12],
            new[] { ParcaKalemi("kelepce"), ParcaKalemi("kelepce"), SarrafiyeKalemi("CEYREK", 10) }, "havale");
        Islem(-2, "13:15", null, new[] { SarrafiyeKalemi("CEYREK", 2) });
        // The sale is saved normally first. The next call then updates the same record through
        // degerKimlik to the cancelled status with a reason.
        long iptalIslem = Islem(-1, "15:50", musteriler[13], new[] { ParcaKalemi("kupe") });
        app.Kaydet("islem", new Kayit
        {
            ["durum"] = "iptal", ["aciklama"] = "Müşteri vazgeçti; ürün vitrine iade edildi.",
        }, degerKimlik: iptalIslem, yan: null, s: s);
        // Offset 0 writes today's transactions. The one at 11:15 uses up the last kelepce piece.
        Islem(0, "09:40", musteriler[3], new[] { ParcaKalemi("burma") }, "kart");
        Islem(0, "10:30", musteriler[4], new[] { Alis(916, 6.3m) });
        Islem(0, "11:15", musteriler[5], new[] { ParcaKalemi("kelepce"), ParcaKalemi("burma"), SarrafiyeKalemi("CEYREK", 6) }, "kart");
        Islem(0, "12:05", musteriler[6], new[] { SarrafiyeKalemi("ATA", 1), SarrafiyeKalemi("GRAM24", 2) }, "kart");

        // — MASAK kayıtları ——————————————————————————————————————————
        app.Kaydet("masak_kayit", new Kayit
        {
            ["tarih_saat"] = Ts(-4, "10:52"), ["islem_id"] = masakIslem,
            ["musteri_id"] = musteriler[12], ["uyruk"] = "tc",
            ["kimlik_belge_turu"] = "nufus_cuzdani",
            ["baba_adi"] = "Ahmet", ["anne_adi"] = "Fatma",
            ["kontrol_eden"] = uyum,
        }, s: s);
        // Refers to the same customer as the linked transaction, timestamped 15 minutes after it.
        // Suspicion is flagged with a detection date and a reason.
        app.Kaydet("masak_kayit", new Kayit
        {
            ["tarih_saat"] = Ts(-10, "11:35"), ["islem_id"] = supheliIslem1,
            ["musteri_id"] = musteriler[2], ["uyruk"] = "tc",
            ["kimlik_belge_turu"] = "nufus_cuzdani",
            ["baba_adi"] = "Mehmet", ["anne_adi"] = "Zehra",
            ["supheli_mi"] = 1, ["supheli_tespit_tarihi"] = Gun(-10),
            ["supheli_gerekce"] = "Müşteri kısa aralıklarla farklı kuyumculara benzer hurda sattığını söyledi; " +
                "hurdanın kaynağını açıklayamadı, fatura / menşe belgesi yok.",
            ["kontrol_eden"] = uyum,
        }, s: s);
        // This suspicious record is also reported. The report date is seven days after detection
        // (Gun(-15) against Gun(-22)).
        app.Kaydet("masak_kayit", new Kayit
        {
            ["tarih_saat"] = Ts(-22, "11:15"), ["islem_id"] = supheliIslem2,
            ["musteri_id"] = musteriler[7], ["uyruk"] = "tc",
            ["kimlik_belge_turu"] = "surucu_belgesi",
            ["baba_adi"] = "Yusuf", ["anne_adi"] = "Hatice",
            ["supheli_mi"] = 1, ["supheli_tespit_tarihi"] = Gun(-22),
            ["supheli_gerekce"] = "Ödemenin üçüncü kişi hesabından yapılacağı belirtildi; gerçek faydalanıcı bilgisi verilmedi.",
            ["stb_durumu"] = "bildirildi", ["stb_bildirim_tarihi"] = Gun(-15),
            ["kontrol_eden"] = uyum,
        }, s: s);

        // — Kasa & cari hareketler ———————————————————————————————————
        app.Kaydet("cari_hareket", new Kayit
        {
            ["tarih"] = Gun(-60), ["musteri_id"] = toptanciIstanbul, ["tur"] = "devir_alacak",
            ["cins"] = "HAS", ["miktar"] = 180,
            ["aciklama"] = "Açılış devri: has borcumuz",
        }, s: s);
        // A has purchase from the Bursa wholesaler whose due date has already passed, 10 days
        // after the purchase.
        app.Kaydet("cari_hareket", new Kayit
        {
            ["tarih"] = Gun(-20), ["musteri_id"] = toptanciBursa, ["tur"] = "mal_alimi",
            ["cins"] = "HAS", ["miktar"] = 245.6m,
            ["vade_tarihi"] = Gun(-10), ["aciklama"] = "Burma ve kelepçe bilezik alımı (has cari)",
        }, s: s);
        // Pays 150 of that has from the HAS box found by KasaBul, leaving 95.6 of the 245.6
        // purchase open.
        app.Kaydet("cari_hareket", new Kayit
        {
            ["tarih"] = Gun(-5), ["musteri_id"] = toptanciBursa, ["tur"] = "odeme",
            ["cins"] = "HAS", ["miktar"] = 150, ["kasa_id"] = Hd.KasaBul(app, "HAS"),
            ["aciklama"] = "Has ödemesi (24 ayar külçe)",
        }, s: s);
        // A partial TL collection from musteriler[0], whose earlier sale left a TL remainder on
        // account.
        app.Kaydet("cari_hareket", new Kayit
        {
            ["tarih"] = Gun(-3), ["musteri_id"] = musteriler[0], ["tur"] = "tahsilat",
            ["cins"] = "TL", ["miktar"] = 15000,
            ["kasa_id"] = Hd.KasaBul(app, "TL"), ["aciklama"] = "Veresiye kısmi tahsilat",
        }, s: s);
        // Opening transfer on the sarraf's USD account, dated the same day as the Istanbul
        // wholesaler's has transfer.
        app.Kaydet("cari_hareket", new Kayit
        {
            ["tarih"] = Gun(-60), ["musteri_id"] = sarraf, ["tur"] = "devir_borc",
            ["cins"] = "USD", ["miktar"] = 1200,
            ["aciklama"] = "Açılış devri: sarrafın dolar borcu",
        }, s: s);
        // The refinery fee is due five days after today.
        app.Kaydet("cari_hareket", new Kayit
        {
            ["tarih"] = Gun(-12), ["musteri_id"] = rafineri, ["tur"] = "devir_alacak",
            ["cins"] = "TL", ["miktar"] = 3500, ["vade_tarihi"] = Gun(5),
            ["aciklama"] = "Ayar evi analiz ücreti",
        }, s: s);
        // Box ids are looked up once and reused by the cash movements below.
        long kasaTL = Hd.KasaBul(app, "TL");
        long kasaBanka = Hd.KasaBul(app, "banka");
        // A bank outflow for rent, with a rate of 1 because the amount is in TL.
        app.Kaydet("kasa_hareket", new Kayit
        {
            ["tarih_saat"] = Ts(-14, "09:30"), ["kasa_id"] = kasaBanka,
            ["yon"] = "cikis", ["odeme_turu"] = "masraf", ["miktar"] = 45_000,
            ["kur"] = 1, ["aciklama"] = "Dükkân kirası (Ekim)",
        }, s: s);
        app.Kaydet("kasa_hareket", new Kayit
        {
            ["tarih_saat"] = Ts(-9, "17:45"), ["kasa_id"] = kasaTL,
            ["yon"] = "cikis", ["odeme_turu"] = "masraf", ["miktar"] = 3_850,
            ["kur"] = 1, ["aciklama"] = "Elektrik ve su faturası",
        }, s: s);
        // A transfer is written as two rows with the same time and amount. This one is the outflow
        // from the TL box, and the next is the inflow to the bank box.
        app.Kaydet("kasa_hareket", new Kayit
        {
            ["tarih_saat"] = Ts(-7, "18:10"), ["kasa_id"] = kasaTL,
            ["yon"] = "cikis", ["odeme_turu"] = "virman", ["miktar"] = 100_000,
            ["kur"] = 1, ["aciklama"] = "Bankaya yatırılan nakit",
        }, s: s);
        app.Kaydet("kasa_hareket", new Kayit
        {
            ["tarih_saat"] = Ts(-7, "18:10"), ["kasa_id"] = kasaBanka,
            ["yon"] = "giris", ["odeme_turu"] = "virman", ["miktar"] = 100_000,
            ["kur"] = 1, ["aciklama"] = "Kasadan yatırılan nakit",
        }, s: s);

        // — Emanet defteri ———————————————————————————————————————————
        app.Kaydet("emanet", new Kayit
        {
            ["tarih"] = Gun(-12), ["yon"] = "musteri_emaneti", ["musteri_id"] = musteriler[4],
            ["son_iade_tarihi"] = Gun(2),
            ["aciklama"] = "Müşteri bilezikleri bozdurmadan önce emanet bıraktı; tutanak imzalandı.",
        }, yan: new[]
        {
            new Kayit { ["aciklama"] = "22 ayar burma bilezik", ["ayar_id"] = ayar[916],
                ["adet"] = 3, ["brut_gram"] = 46.2m, ["milyem"] = 916 },
            new Kayit { ["aciklama"] = "14 ayar zincir kolye", ["ayar_id"] = ayar[585],
                ["adet"] = 1, ["brut_gram"] = 12.4m, ["milyem"] = 585 },
        }, s: s);
        // Consignment received from the Istanbul wholesaler, with its single item as a side row,
        // due back six days from today.
        app.Kaydet("emanet", new Kayit
        {
            ["tarih"] = Gun(-8), ["yon"] = "konsinye_alindi", ["musteri_id"] = toptanciIstanbul,
            ["son_iade_tarihi"] = Gun(6),
            ["aciklama"] = "Satılmazsa 15 gün içinde iade şartıyla.",
        }, yan: new[]
        {
            new Kayit { ["aciklama"] = "Pırlanta su yolu set (kolye + küpe)", ["ayar_id"] = ayar[750],
                ["adet"] = 1, ["brut_gram"] = 14.8m, ["milyem"] = 750 },
        }, s: s);
        // The piece is taken out of parca, so no sale can use it. It is the fifth burma piece used
        // in this method.
        long emanetBurma = ParcaAl("burma");
        // A piece given to a customer whose return date was yesterday. Its gross weight is read
        // from the urun row by SQL, so the side row matches the piece.
        app.Kaydet("emanet", new Kayit
        {
            ["tarih"] = Gun(-4), ["yon"] = "musteriye_verildi", ["musteri_id"] = musteriler[9],
            ["son_iade_tarihi"] = Gun(-1),
            ["aciklama"] = "Eşine göstermek için aldı; beğenmezse iade edecek.",
        }, yan: new[]
        {
            new Kayit { ["aciklama"] = "Burma bilezik", ["urun_id"] = emanetBurma,
                ["ayar_id"] = ayar[916], ["adet"] = 1,
                ["brut_gram"] = app.Db.DegerOndalik("SELECT `brut_gram` FROM `urun` WHERE `id` = ?", emanetBurma), ["milyem"] = 916 },
        }, s: s);
        // An older customer deposit, saved directly as returned.
        app.Kaydet("emanet", new Kayit
        {
            ["tarih"] = Gun(-40), ["yon"] = "musteri_emaneti", ["musteri_id"] = musteriler[8],
            ["son_iade_tarihi"] = Gun(-25), ["durum"] = "iade_edildi",
            ["aciklama"] = "Düğün takıları emanet; iade edildi.",
        }, yan: new[]
        {
            new Kayit { ["aciklama"] = "Çeyrek altın", ["ayar_id"] = ayar[916],
                ["adet"] = 12, ["brut_gram"] = 21.0m, ["milyem"] = 916 },
        }, s: s);

        // — İş emirleri: tür × durum ————————————————————————————————————
        void IsEmri(Kayit v)
        {
            // Every work order is set to the workshop counterparty and the master user. Any values
            // the caller put in these two fields are overwritten.
            v["atolye_id"] = atolye;
            v["sorumlu_usta"] = usta;
            app.Kaydet("is_emri", v, s: s);
        }
        // A completed repair. The returned weight is the entry weight plus a small gain after 0.05
        // has was supplied.
        IsEmri(new Kayit
        {
            ["tarih"] = Gun(-20), ["musteri_id"] = musteriler[0], ["tur"] = "tamir",
            ["urun_aciklama"] = "Burma bilezik kopmuş, lehim yapılacak.",
            ["giris_brut_gram"] = 18.3m, ["giris_ayar_id"] = ayar[916],
            ["atolyeye_verilen_has"] = 0.05m, ["donen_gram"] = 18.32m, ["donen_milyem"] = 916,
            ["musteri_ucreti"] = 750, ["kapora"] = 0, ["atolye_iscilik"] = 400,
            ["teslim_tarihi"] = Gun(-16), ["durum"] = "teslim_edildi",
            ["musteri_bilgilendirildi"] = 1,
        });
        // A ready resizing order with a deposit of 500 against a fee of 1,800.
        IsEmri(new Kayit
        {
            ["tarih"] = Gun(-6), ["musteri_id"] = musteriler[1], ["tur"] = "olcu_degisimi",
            ["urun_aciklama"] = "Alyans 14 numaradan 16 numaraya büyütülecek.",
            ["giris_brut_gram"] = 4.2m, ["giris_ayar_id"] = ayar[585],
            ["atolyeye_verilen_has"] = 0.35m, ["donen_gram"] = 4.75m, ["donen_milyem"] = 585,
            ["musteri_ucreti"] = 1800, ["kapora"] = 500, ["atolye_iscilik"] = 600,
            ["teslim_tarihi"] = Gun(0), ["durum"] = "hazir",
        });
        // A special order has no entry weight because it is made from has handed to the workshop.
        // It carries a waste tolerance and manager approval.
        IsEmri(new Kayit
        {
            ["tarih"] = Gun(-9), ["musteri_id"] = musteriler[2], ["tur"] = "ozel_siparis",
            ["urun_aciklama"] = "İsimli kolye — \"Elif\", 22 ayar, 45 cm zincir.",
            ["atolyeye_verilen_has"] = 6.0m, ["donen_gram"] = 6.35m, ["donen_milyem"] = 916,
            ["fire_tolerans_yuzde"] = 1, ["yonetici_onay"] = 1, ["musteri_ucreti"] = 42_500,
            ["kapora"] = 15_000, ["atolye_iscilik"] = 2_500,
            ["teslim_tarihi"] = Gun(1), ["durum"] = "hazir",
        });
        // The workshop has this order. Neither has given nor returned weight is set.
        IsEmri(new Kayit
        {
            ["tarih"] = Gun(-3), ["musteri_id"] = musteriler[3], ["tur"] = "tas_takma",
            ["urun_aciklama"] = "Tektaş yüzüğün taşı düşmüş; müşterinin taşı yeniden takılacak, tırnaklar yenilenecek.",
            ["giris_brut_gram"] = 2.6m, ["giris_ayar_id"] = ayar[585],
            ["musteri_ucreti"] = 1_200, ["kapora"] = 0, ["atolye_iscilik"] = 450,
            ["teslim_tarihi"] = Gun(1), ["durum"] = "atolyede",
        });
        // A received cleaning order with no deposit or workshop labour fields.
        IsEmri(new Kayit
        {
            ["tarih"] = Gun(-7), ["musteri_id"] = musteriler[5], ["tur"] = "temizlik_parlatma",
            ["urun_aciklama"] = "Set takımı temizlik ve parlatma.",
            ["giris_brut_gram"] = 38.4m, ["giris_ayar_id"] = ayar[916],
            ["musteri_ucreti"] = 600, ["teslim_tarihi"] = Gun(-2), ["durum"] = "alindi",
        });
        IsEmri(new Kayit
        {
            ["tarih"] = Gun(-2), ["musteri_id"] = musteriler[6], ["tur"] = "yazi_isleme",
            ["urun_aciklama"] = "Alyans içine \"Ali & Ayşe 12.09.2026\" yazılacak.",
            ["giris_brut_gram"] = 5.1m, ["giris_ayar_id"] = ayar[585],
            ["musteri_ucreti"] = 500, ["kapora"] = 500, ["atolye_iscilik"] = 200,
            ["teslim_tarihi"] = Gun(3), ["durum"] = "atolyede",
        });
        // A special order finished and handed over more than three weeks before today.
        IsEmri(new Kayit
        {
            ["tarih"] = Gun(-30), ["musteri_id"] = musteriler[7], ["tur"] = "ozel_siparis",
            ["urun_aciklama"] = "Künye bileklik, 14 ayar, isim işlemeli.",
            ["atolyeye_verilen_has"] = 4.2m, ["donen_gram"] = 7.15m, ["donen_milyem"] = 585,
            ["musteri_ucreti"] = 24_000, ["kapora"] = 10_000, ["atolye_iscilik"] = 1_500,
            ["teslim_tarihi"] = Gun(-22), ["durum"] = "teslim_edildi",
            ["musteri_bilgilendirildi"] = 1,
        });

        // — Gün sonu sayımları: biri TL kasada eksik, biri hurda tartı yuvarlaması ——
        foreach (var (gun, kasa, fark, durum) in new (int gun, string? kasa, decimal fark, string durum)[]
        {
            (-3, null, 0m, "onaylandi"),
            (-2, "TL", -50m, "kapatildi"),
            (-1, "hurda", 0.005m, "onaylandi"),
        })
        {
            // Each end-of-day count starts from the system lines (cash boxes at the end of that date;
            // showcase gold and coins as of now), so it reflects all the movements saved above.
            string tarih = Gun(gun);
            // Collects one counted line per system line. The list is saved as the side rows of the
            // count.
            var kalemler = new List<Kayit>();
            // Reset for each day, so a fark is applied at most once per count.
            bool farkEklendi = false;
            // System lines for the date come from Hd.SistemKalemleri. Each one turns into a record
            // through KayitOlarak with a counted amount and an optional note.
            foreach (var satir in Hd.SistemKalemleri(app, tarih))
            {
                // By default the counted amount equals the system amount, so a line without a
                // difference carries no note.
                decimal sayilan = satir.SistemMiktar;
                // A line with no box gets an empty cins and can never match a non-null kasa. For a
                // line with a box, the box's cins is read by SQL.
                string kasaCins = satir.KasaId is { } kasaId
                    ? app.Db.DegerMetin("SELECT `cins` FROM `kasa` WHERE `id` = ?", kasaId) : "";
                // Only the first line whose box matches kasa is changed, by fark. A null kasa keeps
                // every count equal to the system amount. For example, TL with -50 records 50 less
                // counted in the first TL box line.
                if (kasa is not null && !farkEklendi && kasaCins == kasa)
                { sayilan += fark; farkEklendi = true; }
                // A note is added only to the changed line, and it is chosen by kasa: a shortage
                // note for TL, a rounding note otherwise.
                kalemler.Add(satir.KayitOlarak(sayilan,
                    sayilan != satir.SistemMiktar
                        ? kasa == "TL" ? "Kasada eksik; POS slipleri kontrol ediliyor." : "Tartı yuvarlaması"
                        : null));
            }
            // The muhasebe user is saved as the counter. Only the TL day gets a header
            // explanation; the scrap day's 0.005 difference appears only in its line note, for
            // example 86.4 counted as 86.405.
            app.Kaydet("gun_sonu", new Kayit
            {
                ["tarih"] = tarih, ["sayan"] = muhasebe,
                ["durum"] = durum,
                ["aciklama"] = kasa == "TL" ? "TL kasada 50 TL eksik; yönetici onayı bekleniyor." : null,
            }, yan: kalemler, s: s);
        }
    }
}
