/*
 * Builds the end-of-day count page for one day, which is never later than today, and saves the
 * count. It reads the day from the page parameters and loads the system items, the day summary and
 * the newest existing count record for that day. It then shows statistics and notices, followed by
 * a table with one input row per system item. The save handler pairs each system item with its
 * input row by index and saves a gun_sonu record with child records. Errors and date changes are
 * passed back through the page parameters, with "_hata" carrying the error message, and then the
 * page is rebuilt.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

// Gün sonu sayım ekranı. Vitrin parçaları sistemde tek bir "vitrin" toplamı; sayılan brüt gram o toplamla kıyaslanır.
namespace HasDefter;

public static class GunSonuSayimSayfasi
{
    /// <summary>
    /// Dates are parsed and formatted as yyyy-MM-dd with the invariant culture, whatever the user's
    /// culture.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // If the date parameter is missing or unparseable, the page falls back to today.
        string tarih = Alan.TarihCoz(Hd.Metin(b.Al("tarih"))) ?? Tr.Bugun();
        // Zero-padded year-month-day strings sort in date order, so an ordinal comparison is
        // enough to spot a future day.
        if (string.CompareOrdinal(tarih, Tr.Bugun()) > 0)
        {
            tarih = Tr.Bugun(); // gelecek güne sayım olmaz
        }

        List<Hd.SistemKalemi> sistem = Hd.SistemKalemleri(app, tarih);
        Hd.GunOzeti ozet = Hd.GunOzetiHesapla(app, tarih);
        // Only the newest record for the day (id DESC, limit 1) feeds the existing-count notice.
        Kayit? mevcut = app.Listele("gun_sonu", new Kosul { ["tarih"] = tarih }, "id DESC", 1).FirstOrDefault();
        bool yetkili = Hd.Yetkili(app);

        // Gün değiştirici: geçmiş günler de sayılabilir.
        TarihAlani gunGirdi = Ui.Tarih(null, DateTime.ParseExact(tarih, "yyyy-MM-dd", Inv));
        gunGirdi.Width = 160;
        Button goster = Ui.Buton("Göster", "ikincil", "takvim", () =>
        {
            // Clearing all parameters also drops a previous "_hata" message. An empty picker
            // leaves no tarih, so the page shows today.
            b.Parametreler.Clear();
            if (gunGirdi.Deger is { } d)
            {
                b.Parametreler["tarih"] = d.ToString("yyyy-MM-dd", Inv);
            }

            b.Yenile();
        });
        TextBlock etiket = Ui.Yazi("Gün", false, 13, true);
        etiket.VerticalAlignment = VerticalAlignment.Center;
        Yigin ust = Ui.Dikey(16, Ui.Kart(Ui.Yatay(10, etiket, gunGirdi, goster)));

        // "_hata" is set by the save handler below just before it refreshes the page.
        if (Hd.Metin(b.Al("_hata")) is { Length: > 0 } hata)
        {
            ust.Children.Add(Ui.Uyari(hata, "hata"));
        }

        List<UIElement> istat =
        [
            Ui.Istatistik("İşlem", ozet.Islem.ToString(Inv), "fis", "mavi"),
            Ui.Istatistik("Satış", Tr.ParaBicim(ozet.Satis), "para", "yesil", "Çıkan has " + Hd.Gram(ozet.CikanHas)),
            Ui.Istatistik("Alış (hurda)", Tr.ParaBicim(ozet.Alis), "geri_donusum", "turuncu", "Giren has " + Hd.Gram(ozet.GirenHas)),
        ];
        if (Hd.KarGorur(app))
        {
            istat.Add(Ui.Istatistik("Has kâr", Hd.Gram(ozet.HasKar), "artis", "mor"));
        }

        istat.Add(Ui.Istatistik("Faturası kesilecek", ozet.Faturasiz.ToString(Inv), "belge",
            ozet.Faturasiz > 0 ? "sari" : "gri", null, () => Gezgin.Liste("islem", new { fatura_durumu = "kesilecek" })));
        // The column count equals the number of statistics, so they sit on one row: four, or five
        // when the user may see profit.
        ust.Children.Add(Ui.Izgara(istat, istat.Count, 16, 170));

        if (ozet.Kimlik > 0)
        {
            ust.Children.Add(Ui.Uyari(ozet.Kimlik + " işlem MASAK kimlik tespiti bekliyor; gün kapanmadan tamamlayın.", "uyari"));
        }

        if (mevcut is not null)
        {
            ust.Children.Add(Ui.Uyari("Bu gün için " + app.Goster("gun_sonu", "durum", mevcut["durum"]) +
                                      " durumunda bir sayım var (toplam fark " + Tr.ParaBicim(mevcut["toplam_fark_tl"]) +
                                      "). Yeniden sayım yeni bir kayıt açar.", "bilgi"));
        }

        if (tarih != Tr.Bugun())
        {
            ust.Children.Add(Ui.Uyari("Geçmiş gün: kasa bakiyeleri o günün sonuna göre, vitrin ve sarrafiye miktarları " +
                                      "bugünkü stoka göre hesaplanır.", "bilgi"));
        }

        // Sayım satırları — tür, kalem, sistem, sayılan, fark, açıklama.
        decimal tolTl = Cevir.Ondalik(app.SektorAyar("gun_sonu_tolerans_tl", 1));
        decimal tolG = Cevir.Ondalik(app.SektorAyar("gun_sonu_tolerans_gram", 0.01m));
        Dictionary<string, string> turAdi = new() { ["kasa"] = "Kasa", ["vitrin_ayar"] = "Vitrin tartımı", ["sarrafiye"] = "Sarrafiye" };
        List<(SayiAlani Sayilan, MetinAlani Aciklama)> girdiler = [];
        List<object[]> satirlar = [];
        foreach (Hd.SistemKalemi s in sistem)
        {
            // Each row uses its own tolerance from Hd. tolTl and tolG above only feed the hint
            // text.
            decimal tol = Hd.GunSonuTolerans(app, s.KalemTipi, s.KasaId);
            // Counted values take 0 decimals for pieces, 3 for grams and 2 otherwise.
            SayiAlani sayilan = Ui.Sayi(null, null, s.Birim == "adet" ? 0 : s.Birim == "g" ? 3 : 2);
            sayilan.SabitBasamak = false;
            sayilan.Width = 130;
            sayilan.Kutu.ToolTip = "Boş: sistem miktarı (" + Hd.MiktarBicim(s.SistemMiktar, s.Birim) + ")";
            MetinAlani aciklama = Ui.Metin(null, null, "Fark açıklaması");
            TextBlock fark = Ui.Yazi("—", true, 13);
            fark.HorizontalAlignment = HorizontalAlignment.Right;
            sayilan.Kutu.TextChanged += (_, _) =>
            {
                // An empty box counts as the system quantity, so its difference is zero. With 100
                // g in the system and 99.5 g counted, farkMiktar is -0.5, and that is multiplied
                // by BirimDeger to give TL.
                decimal farkMiktar = (sayilan.Deger ?? s.SistemMiktar) - s.SistemMiktar;
                fark.Text = Tr.SayiBicim(farkMiktar * s.BirimDeger, 2) + " TL";
                fark.SetResourceReference(TextBlock.ForegroundProperty,
                    Math.Abs(farkMiktar) > tol + 0.000000001m ? "DangerBrush" : sayilan.Deger is null ? "MutedBrush" : "TextBrush");
                fark.FontWeight = Math.Abs(farkMiktar) > tol + 0.000000001m ? FontWeights.SemiBold : FontWeights.Normal;
            };
            // girdiler is filled in the same order as sistem, so index n in the save handler
            // refers to the same item.
            girdiler.Add((sayilan, aciklama));
            satirlar.Add([turAdi.GetValueOrDefault(s.KalemTipi, ""), s.Aciklama, Hd.MiktarBicim(s.SistemMiktar, s.Birim), sayilan, fark, aciklama]);
        }

        MetinAlani gunNotu = Ui.Metin("Gün sonu notu");
        OnayAlani? onayla = yetkili ? Ui.OnayKutusu("Gün sonunu onayla (yönetici)") : null;

        Button kaydet = Ui.Buton("Gün sonunu kaydet", "ana", "kaydet", () =>
        {
            // Each item's count defaults to its system quantity, and a blank explanation is stored
            // as null rather than an empty string.
            List<Kayit> kayitlar = sistem.Select((s, n) => s.KayitOlarak(girdiler[n].Sayilan.Deger ?? s.SistemMiktar,
                string.IsNullOrWhiteSpace(girdiler[n].Aciklama.Deger) ? null : girdiler[n].Aciklama.Deger.Trim())).ToList();
            // Users who are not managers always save with the status "kapatildi", whatever the
            // checkbox state.
            bool onay = yetkili && onayla?.Deger == true;
            try
            {
                long id = app.Kaydet("gun_sonu", new Kayit
                {
                    ["tarih"] = tarih,
                    ["sayan"] = app.Kimlik.Kullanici?.Id,
                    ["durum"] = onay ? "onaylandi" : "kapatildi",
                    ["aciklama"] = string.IsNullOrWhiteSpace(gunNotu.Deger) ? null : gunNotu.Deger.Trim(),
                }, null, kayitlar);
                // The saved record is read back because tolerans_asimi and toplam_fark_tl are
                // fields this page never sets itself.
                Kayit sonuc = app.Bul("gun_sonu", id)!;
                bool toleransAsildi = !Cevir.Bos(sonuc["tolerans_asimi"]);
                app.Bildir(toleransAsildi ? "uyari" : "basari",
                    Tr.TarihBicim(tarih) + " gün sonu kaydedildi. Toplam fark: " + Tr.ParaBicim(sonuc["toplam_fark_tl"]) +
                    (toleransAsildi && sonuc.Metin("durum") != "onaylandi" ? " — tolerans aşan fark yönetici onayı bekliyor." : "."));
                KayitIslemleri.Duyur("gun_sonu", id);
                // A stale error is removed before refreshing, so a successful save shows no old
                // banner.
                b.Parametreler.Remove("_hata");
                b.Yenile();
                Gezgin.Ac("gun_sonu", id);
            }
            catch (DogrulamaHatasi h)
            {
                // All validation messages are joined with spaces into a single banner.
                b.Parametreler["_hata"] = string.Join(" ", h.Hatalar.Values.Select(v => Cevir.Metin(v)));
                b.Yenile();
            }
            catch (Hata h)
            {
                b.Parametreler["_hata"] = h.Message;
                b.Yenile();
            }
        });

        UIElement[] govde =
        [
            Ui.Tablo(
                [
                    new TabloSutunu("Tür"),
                    new TabloSutunu("Kalem", false, "2*"),
                    new TabloSutunu("Sistem", true),
                    new TabloSutunu("Sayılan / tartılan"),
                    new TabloSutunu("Fark (TL)", true),
                    new TabloSutunu("Açıklama", false, "1.4*"),
                ], satirlar, null, null, "Sayılacak kasa ya da stok yok.", true, null, true),
            Ui.Ipucu("Boş bırakılan satır sistem miktarı kadar sayılmış kabul edilir. Tolerans: TL / döviz kasasında " + Tr.ParaBicim(tolTl) + ", gramda " +
                     Tr.SayiBicim(tolG, 3) + " g, sarrafiyede 0 adet. Vitrin satırı stoktaki ve vitrindeki barkodlu parçaların brüt gram toplamıdır (tepsi tartımıyla karşılaştırın)."),
            Ui.Form([(gunNotu, AlanGenisligi.Tam)]),
            onayla ?? (UIElement)Ui.Ipucu("Kayıt \"Kapatıldı\" durumunda açılır; onay yöneticidedir."),
        ];
        // The save button is handed to the card rather than placed inside the form body.
        ust.Children.Add(Ui.Kart(Ui.Dikey(12, govde), "Sayım — " + Tr.TarihUzun(tarih), kaydet));

        return new SayfaIcerigi(ust)
        {
            Aksiyonlar = { Ui.Buton("Geçmiş sayımlar", "hayalet", "liste", () => Gezgin.Liste("gun_sonu", null)) },
        };
    }
}
