/*
 * Builds the label-pricing screen: it reads filter parameters from the page context, loads
 * sellable products and computes each one's new label price from the current HAS selling rate,
 * then shows filters, summary figures and a preview table with a checkbox per row. The local
 * functions close over the same lists and controls. FiltreUygula writes the filter choices back
 * into the context and re-renders. Guncelle saves the new prices of the ticked rows in one
 * database transaction. Yazdir reloads the ticked products and exports their labels as a PDF.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace HasDefter;

/// <summary>Etiket ve barkod: HAS satış kuru + ayar işçiliğiyle etiket fiyatı =
/// net gram × satış milyemi / 1000 × kur + işçilik; kur her değiştiğinde bekleyen fiyatlar da değişir.
/// Bu ekran etiketleri topluca günceller (toplam farkı görünür) ve basılacak etiket PDF'ini üretir.</summary>
public static class EtiketSayfasi
{
    private static readonly System.Globalization.CultureInfo Inv =
        System.Globalization.CultureInfo.InvariantCulture;

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // A rate of zero or less means no usable rate. Every row then keeps its current label
        // price as its "new" price, an error banner is shown and Guncelle refuses to save.
        decimal hasSatis = Hd.KurFiyat(app, "HAS", "satis");
        long ayarId = (long)Hd.Sayi(b.Al("ayar"));
        long tanimId = (long)Hd.Sayi(b.Al("tanim"));
        string durum = Hd.Metin(b.Al("durum"));
        bool farkOlanlar = Hd.Metin(b.Al("fark")) == "1";

        // An unknown or empty status falls back to the whole Hd.Satilabilir set, so the default
        // listing covers every sellable status rather than none.
        Kosul kosul = new() { ["durum"] = Hd.Satilabilir.Contains(durum) ? durum : Hd.Satilabilir };
        if (ayarId != 0) kosul["ayar_id"] = ayarId;
        if (tanimId != 0) kosul["urun_tanim_id"] = tanimId;

        // Yeni fiyat satır satır.
        List<(Kayit Urun, decimal Yeni)> urunler = new();
        // The listing is capped at 500 rows in id order, so larger stocks are only partly shown
        // and updated per render.
        foreach (Kayit u in app.Listele("urun", kosul, "id ASC", 500))
        {
            decimal yeni = hasSatis > 0m ? Hd.EtiketFiyat(app, u, hasSatis) : u.Ondalik("etiket_fiyat");
            // Differences under one kurus count as unchanged. For example, stored 1250.004 against
            // computed 1250.00 differs by 0.004, so that row is skipped when only changed rows are
            // wanted.
            if (farkOlanlar && Math.Abs(yeni - u.Ondalik("etiket_fiyat")) < 0.01m) continue;
            urunler.Add((u, yeni));
        }

        // Süzgeçler.
        SecimAlani ayarSecim = Ui.Secim(null,
            app.Listele("ayar_tanim", new() { ["aktif"] = 1 }, "vitrin_sira ASC")
                .Select(a => new SecimOgesi(a.Id.ToString(Inv), a.Metin("ad"))),
            ayarId != 0 ? ayarId.ToString(Inv) : null, "Tüm ayarlar");
        ayarSecim.Width = 170;
        SecimAlani tanimSecim = Ui.Secim(null,
            app.Listele("urun_tanim", new() { ["takip_tipi"] = "tekil_barkod" }, "ad ASC")
                .Select(t => new SecimOgesi(t.Id.ToString(Inv), t.Metin("ad"))),
            tanimId != 0 ? tanimId.ToString(Inv) : null, "Tüm modeller");
        tanimSecim.Width = 210;
        SecimAlani durumSecim = Ui.Secim(null, new[]
        {
            new SecimOgesi("vitrinde", "Vitrinde"), new SecimOgesi("stokta", "Stokta"),
        }, durum.Length > 0 ? durum : null, "Vitrin + stok");
        durumSecim.Width = 150;
        OnayAlani farkKutu = Ui.OnayKutusu("Yalnız fiyatı değişecekler", farkOlanlar);
        Button listele = Ui.Buton("Listele", "ikincil", "filtre", () => FiltreUygula());

        WrapPanel filtre = new();
        foreach (UIElement o in new UIElement[] { ayarSecim, tanimSecim, durumSecim, farkKutu, listele })
        {
            // Non-framework elements are added without spacing. Every control in this array is
            // given the same margin and centring.
            if (o is FrameworkElement f) { f.Margin = new System.Windows.Thickness(0, 4, 10, 4); f.VerticalAlignment = System.Windows.VerticalAlignment.Center; }
            filtre.Children.Add(o);
        }
        Yigin s = Ui.Dikey(16, Ui.Kart(filtre));

        // The missing-rate error takes precedence. The stale-rate warning only appears when a
        // usable rate exists.
        if (hasSatis <= 0m)
            s.Children.Add(Ui.Uyari("HAS satış kuru girilmemiş; yeni fiyat hesaplanamaz.", "hata"));
        else if (Hd.KurBayat(app))
            s.Children.Add(Ui.Uyari("Kurlar güncel değil; yeniden fiyatlamadan önce Kur yönetimi ekranından güncelleyin.", "uyari"));

        // With nothing to list, the page returns early, so no table, totals or action buttons are
        // built.
        if (urunler.Count == 0)
        {
            s.Children.Add(Ui.Kart(Ui.Bos("Seçilen filtrede satılabilir parça yok.", "etiket")));
            return s;
        }

        int degisen = 0;
        decimal eskiToplam = 0m, yeniToplam = 0m;
        List<CheckBox> secimler = new();
        List<object[]> satirlar = new();
        foreach ((Kayit u, decimal yeni) in urunler)
        {
            // The difference is rounded to two places before the one-kurus test. It decides the
            // changed count, the badge colour (green for increases, orange for decreases) and the
            // leading plus sign.
            decimal fark = Hd.Yuvarla(yeni - u.Ondalik("etiket_fiyat"), 2);
            if (Math.Abs(fark) >= 0.01m) degisen++;
            eskiToplam += u.Ondalik("etiket_fiyat");
            yeniToplam += yeni;
            // Tag carries the product id, which Secilenler casts back to long to match rows. The
            // rows start out all ticked.
            CheckBox onay = new() { IsChecked = true, VerticalAlignment = System.Windows.VerticalAlignment.Center, ToolTip = "Seç", Tag = u.Id };
            secimler.Add(onay);
            satirlar.Add(new object[]
            {
                onay,
                Ui.Baglanti(u.Metin("barkod"), () => Gezgin.Ac("urun", u.Id)),
                app.GorunumAdi("urun_tanim", u.Tam("urun_tanim_id")),
                app.GorunumAdi("ayar_tanim", u.Tam("ayar_id")),
                Tr.SayiBicim(u["net_gram"], 3),
                Cevir.Metin(u["satis_milyem"]),
                Tr.ParaBicim(u["iscilik_tl"]),
                Tr.ParaBicim(u["etiket_fiyat"]),
                Ui.Kalin(Tr.ParaBicim(yeni)),
                Math.Abs(fark) >= 0.01m ? Ui.Rozet((fark > 0 ? "+" : string.Empty) + Tr.ParaBicim(fark),
                    fark > 0 ? "yesil" : "turuncu", true) : Ui.Yazi("—", true, 13, false, false),
                Cevir.Bos(u["etiket_tarihi"]) ? "—" : Tr.TarihBicim(Hd.Gun(u["etiket_tarihi"])),
            });
        }

        // The totals and changed count cover every listed row, not only the ticked ones. The "old"
        // subtitle shows the sum of the stored prices.
        s.Children.Add(Ui.DengeliIzgara(new[]
        {
            Ui.Istatistik("Parça", urunler.Count.ToString(Inv), "mucevher", "mavi"),
            Ui.Istatistik("Fiyatı değişecek", degisen.ToString(Inv), "yenile", degisen > 0 ? "turuncu" : "gri"),
            Ui.Istatistik("HAS satış kuru", Tr.ParaBicim(hasSatis), "artis", "ana"),
            Ui.Istatistik("Etiket toplamı (yeni)", Tr.ParaBicim(yeniToplam), "para", "yesil",
                "Eski: " + Tr.ParaBicim(eskiToplam)),
        }));

        Button guncelle = Ui.Buton("Seçilenlerin fiyatını güncelle", "ana", "yenile", () => Guncelle());
        Button yazdir = Ui.Buton("Seçilenlerin etiketini yazdır", "ikincil", "yazdir", () => Yazdir());
        s.Children.Add(Ui.Kart(
            Ui.GenisTablo(Ui.Tablo(new[]
            {
                new TabloSutunu(string.Empty, false, "34"),
                new TabloSutunu("Barkod", false, "Auto"),
                new TabloSutunu("Model", false, "1.4*"),
                new TabloSutunu("Ayar", false, "Auto"),
                new TabloSutunu("Net g", true),
                new TabloSutunu("Satış milyemi", true),
                new TabloSutunu("İşçilik", true),
                new TabloSutunu("Mevcut etiket", true),
                new TabloSutunu("Yeni fiyat", true),
                new TabloSutunu("Fark", true),
                new TabloSutunu("Etiket tarihi", false),
            }, satirlar), 1050),
            "Önizleme", Ui.Yatay(8, guncelle, yazdir)));
        s.Children.Add(Ui.Ipucu("Yeni fiyat = net gram × satış milyemi / 1000 × HAS satış kuru + işçilik, " +
            "firma ayarındaki yuvarlamayla (yukarı). Etiketler PDF olarak basılır (Zebra / Argox türü etiket " +
            "yazıcısında ya da A4'te kesilerek); barkod Code 128 biçimindedir."));
        return s;

        void FiltreUygula()
        {
            // The parameters are cleared first so that a filter reset to "all" disappears. Only
            // non-empty choices are written back, and Yenile re-runs Ciz, which reads them again
            // through b.Al.
            b.Parametreler.Clear();
            if (!string.IsNullOrEmpty(ayarSecim.SeciliDeger)) b.Parametreler["ayar"] = ayarSecim.SeciliDeger;
            if (!string.IsNullOrEmpty(tanimSecim.SeciliDeger)) b.Parametreler["tanim"] = tanimSecim.SeciliDeger;
            if (!string.IsNullOrEmpty(durumSecim.SeciliDeger)) b.Parametreler["durum"] = durumSecim.SeciliDeger;
            if (farkKutu.Deger) b.Parametreler["fark"] = "1";
            b.Yenile();
        }

        List<(Kayit Urun, decimal Yeni)> Secilenler()
        {
            // The checkbox state is read at click time, so unticking a row after rendering
            // excludes it without a refresh.
            HashSet<long> seciliIdler = secimler.Where(c => c.IsChecked == true).Select(c => (long)c.Tag!).ToHashSet();
            return urunler.Where(x => seciliIdler.Contains(x.Urun.Id)).ToList();
        }

        void Guncelle()
        {
            List<(Kayit Urun, decimal Yeni)> liste = Secilenler();
            // An empty selection or a missing rate stops the update before any database work.
            if (liste.Count == 0) { app.Bildir("uyari", "En az bir parça seçin."); return; }
            if (hasSatis <= 0m)
            {
                app.Bildir("hata", "HAS satış kuru girilmemiş; önce Kur yönetimi ekranından kuru güncelleyin.");
                return;
            }
            int sayi = 0;
            if (!KayitIslemleri.Dene(app, () =>
            {
                // All writes share one transaction. If KayitIslemleri.Dene reports failure, the
                // method returns without announcing or refreshing.
                app.Db.Islem(() =>
                {
                    foreach ((Kayit u, decimal yeni) in liste)
                    {
                        // Rows whose price differs by under one kurus are left untouched,
                        // including their label date. So sayi counts only the products actually
                        // rewritten.
                        if (Math.Abs(yeni - u.Ondalik("etiket_fiyat")) < 0.01m) continue;
                        app.Kaydet("urun", new Kayit
                        {
                            ["etiket_fiyat"] = yeni,
                            ["etiket_tarihi"] = Tr.Simdi(),
                        }, u.Id, null, KaydetSecenek.SessizSecenek);
                        sayi++;
                    }
                });
            }))
                return;
            // After a successful save, the change is announced and the page re-renders. Stored
            // prices now equal the computed ones, so the Fark column shows dashes.
            KayitIslemleri.Duyur("urun", 0);
            app.Bildir("basari", $"{sayi} parçanın etiket fiyatı güncel has kuruyla ({Tr.ParaBicim(hasSatis)}) yeniden hesaplandı. " +
                "Etiketleri yazdırmayı unutmayın.");
            b.Yenile();
        }

        void Yazdir()
        {
            List<(Kayit Urun, decimal Yeni)> liste = Secilenler();
            if (liste.Count == 0) { app.Bildir("uyari", "En az bir parça seçin."); return; }
            // Each ticked product is reloaded by id, and any that no longer exist are dropped. The
            // PDF is therefore built from stored records rather than the preview's computed
            // prices. Labels printed before Guncelle still carry the old price.
            List<Kayit> kayitlar = liste.Select(x => app.Bul("urun", x.Urun.Id)).Where(x => x is not null).Cast<Kayit>().ToList();
            DisaAktar.Pdf(app, HdBelgeler.Etiketler(app, kayitlar), "kuyumcu-etiketleri-" + Tr.Bugun());
        }
    }
}
