/*
 * Builds two report pages that return a vertical stack of UI cards: per-account balances filtered
 * by account type, and MASAK tracking for pending identity checks, per-day threshold groups and
 * suspicious-transaction deadlines. Each method reads its filters from the page context's
 * parameters, queries through the application object, builds row arrays and passes them to table
 * helpers. Filter buttons write the chosen values back into the parameters and call Yenile, so the
 * whole page is rebuilt from the new values rather than updated in place. Row clicks map a row
 * index to a record id through lists filled in step with the rows.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Arayuz;
using CY.Veri;
using CY.Belge;
using System.Windows;
using WCtrl = System.Windows.Controls;

namespace HasDefter;

/// <summary>Raporlar: cari bakiye ve MASAK takibi.</summary>
public static class HdRaporlar
{
    /// <summary>
    /// Used for the "yyyy-MM-dd" date parsing and formatting and for count text, so the user's
    /// culture cannot change those strings.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Lays out filter controls left to right in the argument order, wrapping when space runs out;
    /// FrameworkElements get a uniform margin and vertical centring, other elements are added
    /// unchanged.
    /// </summary>
    private static WCtrl.WrapPanel Filtre(params UIElement[] ogeler)
    {
        var p = new WCtrl.WrapPanel();
        foreach (var o in ogeler)
        {
            if (o is FrameworkElement fe)
            {
                fe.Margin = new Thickness(0, 4, 10, 4);
                fe.VerticalAlignment = VerticalAlignment.Center;
            }
            p.Children.Add(o);
        }
        return p;
    }

    // ----------------------------------------------------------- cari bakiye
    /// <summary>Cinsleri karıştırmadan (TL bakiyeyle altını toplamak yok) her cari için
    /// dört bakiye; TL karşılığı yalnızca bilgi amaçlı, anlık kurdan.</summary>
    public static object CariBakiye(Uygulama app, SayfaBaglami b)
    {
        // The filter is applied only when the parameter is one of the type field's option keys, so
        // an empty or unknown value lists every account type.
        string tur = Hd.Metin(b.Al("tur"));
        // A null option set becomes empty, which also means no type filter and an empty dropdown.
        var turler = app.Varlik("musteri").Alanlar["tur"].Secenekler ?? [];
        var kos = new Kosul();
        if (turler.ContainsKey(tur)) kos["tur"] = tur;

        // Running totals per currency kind, each summed only within its own kind; the TL
        // equivalent is kept apart in tlToplam.
        var toplam = new Dictionary<string, decimal>(System.StringComparer.Ordinal)
        {
            ["TL"] = 0m, ["USD"] = 0m, ["EUR"] = 0m, ["HAS"] = 0m,
        };
        decimal tlToplam = 0m;
        // Vadesi geçmiş borç hareketi sayısı.
        var vadeGecmis = new Dictionary<long, long>();
        // One grouped query gives, per customer, the number of debit movements whose due date is
        // before today; customers without such movements are absent, so their badge cell becomes
        // an empty string.
        foreach (var vk in app.Db.Satirlar(
            "SELECT `musteri_id`, COUNT(*) AS adet FROM `cari_hareket` " +
            "WHERE `vade_tarihi` < ? AND `borc` > 0 GROUP BY `musteri_id`", Tr.Bugun()))
            vadeGecmis[vk.Tam("musteri_id")] = vk.Tam("adet");
        // musteriler is filled together with satirlar so that row index i opens customer
        // musteriler[i]; adding to one without the other would open the wrong record.
        var musteriler = new List<long>();
        var satirlar = new List<object[]>();
        foreach (var k in app.Listele("musteri", kos, "unvan ASC"))
        {
            var bk = Hd.CariBakiye(app, k.Id);
            // Accounts whose four balances are all near zero are left out: below 0.01 for TL, USD
            // and EUR, below 0.0005 for HAS. For example TL 0.004 with HAS 0.0003 is skipped,
            // while HAS 0.001 is listed.
            if (System.Math.Abs(bk["TL"]) < 0.01m && System.Math.Abs(bk["USD"]) < 0.01m
                && System.Math.Abs(bk["EUR"]) < 0.01m && System.Math.Abs(bk["HAS"]) < 0.0005m) continue;
            decimal tlKarsilik = Hd.CariTlKarsilik(app, bk);
            foreach (var cins in Hd.CariCinsleri) toplam[cins] += bk[cins];
            tlToplam += tlKarsilik;
            musteriler.Add(k.Id);
            satirlar.Add(
            [
                k.Metin("unvan"),
                app.Goster("musteri", "tur", k["tur"]),
                Tr.ParaBicim(bk["TL"], "₺"),
                Tr.SayiBicim(bk["USD"], 2),
                Tr.SayiBicim(bk["EUR"], 2),
                Hd.Gram(bk["HAS"]),
                Ui.Kalin(Tr.ParaBicim(tlKarsilik, "₺")),
                vadeGecmis.TryGetValue(k.Id, out var vg) ? Ui.Rozet($"{vg} vadesi geçen", "kirmizi") : (object)"",
            ]);
        }

        // The current filter is preselected when set; otherwise null shows the "all account types"
        // placeholder.
        var turSecim = Ui.Secim(null,
            turler.Select(kv => new SecimOgesi(kv.Key, kv.Value)), tur.Length > 0 ? tur : null, "Tüm cari türleri");
        turSecim.Width = 230;
        var sz = Ui.Buton("Süz", etiket: "filtre", tip: "ikincil", tiklandi: () =>
        {
            // The old value is removed first so that clearing the selection drops the filter
            // instead of keeping the previous one.
            b.Parametreler.Remove("tur");
            if (!string.IsNullOrEmpty(turSecim.SeciliDeger)) b.Parametreler["tur"] = turSecim.SeciliDeger;
            b.Yenile();
        });
        // The footer row has the same eight cells as the header, with null for the type and badge
        // columns.
        var liste = Ui.Tablo(new[]
        {
            new TabloSutunu("Cari", false, "2*"), new TabloSutunu("Tür", false, "1.2*"),
            new TabloSutunu("TL", sayi: true), new TabloSutunu("USD", sayi: true),
            new TabloSutunu("EUR", sayi: true), new TabloSutunu("HAS", sayi: true),
            new TabloSutunu("TL karşılığı", sayi: true), new TabloSutunu(""),
        }, satirlar, [Ui.Kalin("Toplam"), null, Tr.ParaBicim(toplam["TL"], "₺"),
            Tr.SayiBicim(toplam["USD"], 2), Tr.SayiBicim(toplam["EUR"], 2),
            Hd.Gram(toplam["HAS"]), Ui.Kalin(Tr.ParaBicim(tlToplam, "₺")), null],
            i => Gezgin.Ac("musteri", musteriler[i]), bosYazi: "Bakiyesi olan cari yok.");
        return Ui.Dikey(16,
            Ui.Kart(Filtre(turSecim, sz)),
            Ui.Kart(liste, "Cari bakiyeleri (artı: cari bize borçlu, eksi: biz borçluyuz)"),
            Ui.Ipucu("Bakiyeler cins bazında tutulur, kurlar karıştırılmaz. TL karşılığı yalnızca bilgi " +
                     "amaçlıdır: USD / EUR / HAS anlık alış kurlarıyla çevrilir."));
    }

    // ------------------------------------------------------------ MASAK takip
    public static object MasakTakip(Uygulama app, SayfaBaglami b)
    {
        // Eşik firma ayarından okunur (mevzuat değişince program güncellemesi beklenmesin);
        // masak_pencere_saat bağlantılandırma zaman penceresi (24 saat).
        decimal esik = Cevir.Ondalik(app.SektorAyar("masak_esik", 185000));
        // Missing or unparseable dates fall back to a window from 30 days before today up to
        // today.
        string bas = Alan.TarihCoz(Hd.Metin(b.Al("bas"))) ?? Tr.TarihEkle(Tr.Bugun(), -30);
        string bit = Alan.TarihCoz(Hd.Metin(b.Al("bit"))) ?? Tr.Bugun();
        // bas and bit are always "yyyy-MM-dd" here, either from TarihCoz or from the default of
        // the last 30 days up to today, so ParseExact is given that format.
        var basG = Ui.Tarih(null, System.DateTime.ParseExact(bas, "yyyy-MM-dd", Inv));
        basG.Width = 150;
        var bitG = Ui.Tarih(null, System.DateTime.ParseExact(bit, "yyyy-MM-dd", Inv));
        bitG.Width = 150;
        // A picker left empty removes its parameter, so the next build uses the default for that
        // end of the range.
        var gos = Ui.Buton("Göster", etiket: "filtre", tip: "ikincil", tiklandi: () =>
        {
            b.Parametreler.Remove("bas");
            b.Parametreler.Remove("bit");
            if (basG.Deger is { } bd) b.Parametreler["bas"] = bd.ToString("yyyy-MM-dd", Inv);
            if (bitG.Deger is { } bid) b.Parametreler["bit"] = bid.ToString("yyyy-MM-dd", Inv);
            b.Yenile();
        });
        // ust collects every section; the later tables are appended to its children in the order
        // they appear on the page.
        var ust = Ui.Dikey(16,
            Ui.Kart(Filtre(Ui.Yazi("Dönem", false, 13, true), basG, Ui.Yazi("–", true), bitG, gos)),
            Ui.Uyari($"Eşik: {Tr.ParaBicim(esik, "₺")} · bağlantılı işlem penceresi: " +
                     $"{Cevir.Tam(app.SektorAyar("masak_pencere_saat", 24))} saat · eşik firma ayarından " +
                     "değiştirilir (mevzuat değişince program güncellemesi beklenmez).", "bilgi"));

        // Kimlik tespiti bekleyen işlemler.
        var bekleyen = app.Listele("islem", new Kosul { ["durum"] = "kimlik_bekliyor" }, "tarih_saat ASC");
        // Checked once for all rows; without write permission the action cell is null.
        bool yazabilir = app.Kimlik.Izin("masak_kayit", "yaz");
        var satirlar1 = bekleyen.Select(i =>
        {
            // Copied into a local so each row's link and button lambdas capture that row's id.
            long id = i.Id;
            return new object[]
            {
                Ui.Baglanti(i.Metin("belge_no"), () => Gezgin.Ac("islem", id)),
                Tr.TarihSaatBicim(i["tarih_saat"]),
                app.GorunumAdi("musteri", i.Tam("musteri_id")),
                Tr.ParaBicim(i["brut_tutar_tl"], "₺"),
                Tr.ParaBicim(i["baglantili_toplam"], "₺"),
                yazabilir
                    ? Ui.Buton("Kimlik formu", etiket: "kalkan", tip: "ana", tiklandi: () =>
                    {
                        // Only when a new record is actually returned is the change announced for
                        // this transaction and the page rebuilt; cancelling leaves the page as it
                        // is.
                        if (Gezgin.YeniKayit("masak_kayit", new { islem_id = id }) is not null)
                        { KayitIslemleri.Duyur("islem", id); b.Yenile(); }
                    })
                    : null,
            };
        }).ToList();
        ust.Children.Add(Ui.Kart(
            Ui.Tablo(new TabloSutunu[]
            {
                new TabloSutunu("Belge"), new TabloSutunu("Zaman"), new TabloSutunu("Cari", false, "2*"),
                "İşlem:sag", "Bağlantılı:sag", new TabloSutunu(""),
            }, satirlar1, bosYazi: "Kimlik tespiti bekleyen işlem yok."),
            "Kimlik tespiti bekleyen işlemler"));

        // Bağlantılandırma uyarısı: aynı kişi / aynı gün / toplam >= eşiğin %80'i.
        // Kişi TCKN/VKN ile birleştirilir; TCKN'si olmayanlar müşteri bazında ayrı sayılır
        // (bilinen sınır).
        var gruplar = new Dictionary<string, (long Mus, string Kim, string Gun, int Adet, decimal Toplam, int Kimlik)>();
        // sira records each group key in first-seen order, which follows the transactions' time
        // order, because the dictionary alone does not define an output order.
        var sira = new List<string>();
        // Cancelled transactions are excluded, and the range covers whole days from the start of
        // bas to the last second of bit.
        var olanlar = app.Listele("islem", new Kosul
        {
            ["durum !="] = "iptal",
            ["tarih_saat >="] = bas + " 00:00:00",
            ["tarih_saat <="] = bit + " 23:59:59",
        }, "tarih_saat ASC");
        foreach (var i in olanlar)
        {
            // Transactions without a customer cannot be grouped and are skipped.
            if (Cevir.Bos(i["musteri_id"])) continue;
            // One lookup per transaction; a null identity number becomes an empty string.
            string kim = app.Db.DegerMetin("SELECT `tckn_vkn` FROM `musteri` WHERE `id` = ?",
                i.Tam("musteri_id")) ?? "";
            string gun = Hd.Gun(i["tarih_saat"]);
            // Customers sharing an identity number on the same day merge into one group; customer
            // 42 without one gets its own key "C42|" plus the day, so it is never merged with
            // another customer.
            string anahtar = (kim.Length > 0 ? kim : "C" + i.Tam("musteri_id")) + "|" + gun;
            if (!gruplar.TryGetValue(anahtar, out var g))
            {
                // The first transaction of a group fixes the customer shown for it, even when
                // later ones belong to another customer with the same identity number.
                g = (i.Tam("musteri_id"), kim, gun, 0, 0m, 0);
                sira.Add(anahtar);
            }
            g.Adet++;
            g.Toplam += i.Ondalik("brut_tutar_tl");
            // Adds the number of identity records linked to this transaction, so a group total
            // above zero means at least one transaction has one.
            g.Kimlik += app.Say("masak_kayit", new Kosul { ["islem_id"] = i.Id });
            // The tuple is a value copy, so it must be written back or the counts would be lost.
            gruplar[anahtar] = g;
        }
        var s2Musteri = new List<long>();
        var satirlar2 = new List<object[]>();
        foreach (string anahtar in sira)
        {
            var g = gruplar[anahtar];
            // A threshold of zero or less empties the list. With a threshold of 185000, groups
            // below 148000 (80%) are skipped, 150000 is shown as approaching at about 81%, and
            // 190000 as exceeded.
            if (esik <= 0 || g.Toplam < esik * 0.8m) continue;
            bool asti = g.Toplam >= esik;
            // Kept parallel to satirlar2 for the row click handler.
            s2Musteri.Add(g.Mus);
            satirlar2.Add(
            [
                Tr.TarihBicim(g.Gun),
                app.GorunumAdi("musteri", g.Mus),
                g.Kim.Length > 0 ? g.Kim : "—",
                g.Adet.ToString(Inv),
                Tr.ParaBicim(g.Toplam, "₺"),
                asti
                    ? Ui.Rozet("Eşik aşıldı", "kirmizi")
                    : Ui.Rozet($"%{Tr.SayiKisa(g.Toplam / esik * 100)} — yaklaşıyor", "sari"),
                asti
                    ? (g.Kimlik > 0
                        ? Ui.Rozet("Kimlik kaydı var", "yesil")
                        : Ui.Rozet("Kimlik kaydı yok", "kirmizi"))
                    : null,
            ]);
        }
        ust.Children.Add(Ui.Kart(
            Ui.Tablo(new TabloSutunu[]
            {
                new TabloSutunu("Gün"), new TabloSutunu("Cari", false, "2*"), new TabloSutunu("TCKN / VKN"),
                "İşlem:sag", "Günlük toplam:sag", new TabloSutunu("Durum"),
                new TabloSutunu("Kimlik"),
            }, satirlar2, null, i => Gezgin.Ac("musteri", s2Musteri[i]),
                bosYazi: "Dönemde eşiğin %80'ine ulaşan müşteri yok."),
            "Eşiğe yaklaşan ve aşan müşteriler (gün bazında, aynı TCKN/VKN birleştirilir)"));

        // Şüpheli işlem bildirimi takibi (10 iş günü).
        var tatil = Hd.Tatiller(app);
        // Suspicious records only, earliest deadline first.
        var satirlar3 = app.Listele("masak_kayit", new Kosul { ["supheli_mi"] = 1 }, "stb_son_tarih ASC")
            .Select(m =>
            {
                // No deadline gives null; otherwise the day difference from today, where a
                // negative value is treated as overdue.
                int? kalan = Cevir.Bos(m["stb_son_tarih"]) ? null
                    : Tr.GunFarki(Tr.Bugun(), m.Metin("stb_son_tarih"));
                UIElement kalanDamga = null;
                // A countdown badge appears only for records still under evaluation that have a
                // deadline: red when past, orange when the deadline falls on or before the date
                // three business days from today (holidays skipped, compared as ordinal strings),
                // blue otherwise.
                if (m.Metin("stb_durumu") == "degerlendirmede" && kalan is not null)
                    kalanDamga = kalan < 0 ? Ui.Rozet("Süre geçti", "kirmizi")
                        : string.CompareOrdinal(m.Metin("stb_son_tarih"), Hd.IsGunuEkle(Tr.Bugun(), 3, tatil)) <= 0
                            ? Ui.Rozet($"{kalan} gün kaldı", "turuncu")
                            : Ui.Rozet($"{kalan} gün kaldı", "mavi");
                long id = m.Id;
                return new object[]
                {
                    Ui.Baglanti(m.Metin("kayit_no"), () => Gezgin.Ac("masak_kayit", id)),
                    m.Metin("ad_soyad"),
                    Tr.TarihBicim(m["supheli_tespit_tarihi"]),
                    Tr.TarihBicim(m["stb_son_tarih"]),
                    Ui.SecimRozeti(app, "masak_kayit", "stb_durumu", m["stb_durumu"]),
                    kalanDamga,
                };
            })
            .ToList();
        ust.Children.Add(Ui.Kart(
            Ui.Tablo(new[]
            {
                new TabloSutunu("Kayıt"), new TabloSutunu("Kişi", false, "2*"),
                new TabloSutunu("Şüphe tarihi"), new TabloSutunu("STB son tarih"),
                new TabloSutunu("Durum"), new TabloSutunu(""),
            }, satirlar3, bosYazi: "Şüpheli işaretlenmiş kayıt yok."),
            "Şüpheli işlem bildirimi (STB) takibi — 10 iş günü"));

        // Program otomatik bildirim yapmaz — veriyi kopyalayıp girersiniz.
        var bekleyenStb = app.Listele("masak_kayit",
            new Kosul { ["supheli_mi"] = 1, ["stb_durumu"] = "degerlendirmede" }, "stb_son_tarih ASC");
        // The export card and its hint are added only while some suspicious record is still under
        // evaluation.
        if (bekleyenStb.Count > 0)
        {
            string[] basliklar =
                ["Ad soyad", "TCKN", "Kimlik belgesi", "Doğum", "Adres", "Telefon", "Tutar", "Şüphe gerekçesi"];
            // The same row list feeds both the on-screen table and the Excel export, so its cell
            // order must match basliklar.
            var veri = bekleyenStb.Select(m => new object[]
            {
                m.Metin("ad_soyad"), m.Metin("tckn"),
                app.Goster("masak_kayit", "kimlik_belge_turu", m["kimlik_belge_turu"]) + " " +
                    m.Metin("kimlik_belge_no"),
                Tr.TarihBicim(m["dogum_tarihi"]), m.Metin("adres"), Tr.TelefonBicim(m.Metin("telefon")),
                Tr.ParaBicim(m["islem_tutari"], "₺"), m.Metin("supheli_gerekce"),
            }).ToList();
            // The export file name carries today's value from Tr.Bugun.
            var disari = Ui.Buton("Excel'e aktar", "hayalet", "excel", () =>
                DisaAktar.Tablo(app, "masak-online-" + Tr.Bugun(), "MASAK Online", basliklar, veri));
            // The wide wrapper gives the eight-column table a width of 1200 so long address and
            // reason text stays readable.
            ust.Children.Add(Ui.Kart(
                Ui.GenisTablo(Ui.Tablo(
                    new[] { new TabloSutunu("Ad soyad"), new TabloSutunu("TCKN"),
                            new TabloSutunu("Kimlik belgesi"), new TabloSutunu("Doğum"),
                            new TabloSutunu("Adres", false, "2*"), new TabloSutunu("Telefon"),
                            new TabloSutunu("Tutar", true), new TabloSutunu("Şüphe gerekçesi", false, "3*") },
                    veri, null, null, "Kayıt bulunamadı.", true, null, false), 1200),
                "MASAK Online bildirimi için hazır veri (kopyalayıp girin)", disari));
            ust.Children.Add(Ui.Ipucu($"Program MASAK Online'a otomatik bildirim yapmaz; bildirim yapıldıktan" +
                                      $" sonra kaydın STB durumunu \"Bildirildi\" yapıp bildirim tarihini girin."));
        }

        // The filter card, the notice and every appended table are returned as one stack.
        return ust;
    }
}
