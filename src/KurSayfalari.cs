/*
 * Builds the exchange-rate management page and a customer-facing price board. Ciz either embeds
 * the board, when the page parameter "vitrin" reads "1", or shows a freshness banner and a rate
 * table; authorised users also get editable cells and a form that derives the HAS price. Each save
 * handler runs its writes inside app.Db.Islem through KayitIslemleri.Dene, announces a "kur"
 * change on success and always reloads the page with b.Yenile. VitrinPenceresi.Pano draws the
 * board from records flagged vitrinde_goster, and Ac shows it in a borderless maximized window
 * that a timer rebuilds every 30 seconds while the window is open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace HasDefter {

    /// <summary>Kur yönetimi sayfası; "vitrin=1" ile fiyat panosunu gösterir.</summary>
    public static class KurVitrinSayfasi {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// With N2 this culture uses a dot for grouping and a comma for decimals, so 1234.5 is
        /// written as "1.234,50".
        /// </summary>
        private static readonly CultureInfo TrK = CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>Kur fiyatlarını iki ondalıkla Türkçe biçimde yazar.</summary>
        private static string Bicim(object x) => Cevir.Ondalik(x).ToString("N2", TrK);

        /// <summary>
        /// Returns page content for the navigator; the board branch returns early, so none of the
        /// table or save logic runs for it.
        /// </summary>
        public static object Ciz(Uygulama app, SayfaBaglami b) {
            if (Hd.Metin(b.Al("vitrin")) == "1") {
                var ic = VitrinPenceresi.Pano(app);
                return new SayfaIcerigi(ic, "Vitrin fiyat ekranı") { AltBaslik = "Tablet / TV için fiyat panosu; tam ekranda 30 saniyede bir yenilenir", Aksiyonlar = { Ui.Buton("Tam ekran aç", "ana", etiket: "dis_baglanti", tiklandi: () => VitrinPenceresi.Ac(app)), Ui.Buton("Kur yönetimi", "hayalet", etiket: "geri", tiklandi: () => Gezgin.Sayfa("kur-vitrin")) } };
            }
            bool yetkili = Hd.Yetkili(app);
            // Rows come back in sira order, and the stable OrderBy then lifts only HAS to the top:
            // sira USD=1, HAS=2, EUR=3 gives HAS, USD, EUR.
            var kurlar = app.Listele("kur", new Kosul(), "sira ASC").OrderBy(k => k.Metin("sembol") == "HAS" ? 0 : 1).ToList();
            var icerik = Ui.Dikey(16);
            // A null age is treated as a missing HAS rate, so it is checked before staleness; only
            // one of the three banners is added.
            var yasi = Hd.KurYasiDk(app);
            if (!yasi.HasValue) icerik.Children.Add(Ui.Uyari("HAS kuru girilmemiş; tezgah işlemi yapılamaz.", "hata"));
            else if (Hd.KurBayat(app)) icerik.Children.Add(Ui.Uyari($"Kurlar {yasi} dakikadır güncellenmedi — tezgahta ve vitrinde \"güncel değil\" uyarısı görünüyor.", "hata"));
            else icerik.Children.Add(Ui.Uyari($"Kurlar güncel (son güncelleme {yasi} dakika önce).", "basari"));
            // Yetkili düzenlemede giriş kutuları, kayıt kimliği ve alan adıyla tutulur.
            var girdiler = new Dictionary<(long Id, string Alan), SayiAlani>();
            // Creates a four-decimal box prefilled with the stored value, or left empty when the
            // field is null. It registers the box under (record id, field) so the save handler can
            // find it, and returns it so it fills the table cell.
            object GirdiKutusu(Kayit k, string alan) {
                var t = Ui.Sayi(null, k.OndalikVeyaNull(alan), 4);
                t.SabitBasamak = false;
                t.Width = 104;
                girdiler[(k.Id, alan)] = t;
                return t;
            }
            // Each row holds exactly eleven cells in the order of the columns defined below.
            // ToList forces the projection now, so girdiler is filled before the save button can
            // be clicked. Has-based rows keep raw prices read-only even for authorised users; only
            // their margins become boxes.
            var satirlar = kurlar.Select(k => {
                bool hasBazli = k.Metin("kaynak") == "has_bazli";
                return new object[] { Ui.Kalin(k.Metin("sembol")), Ui.Baglanti(k.Metin("ad"), () => Gezgin.Ac("kur", k.Id)),
                    hasBazli ? Ui.Rozet("Has × " + Tr.SayiKisa(k["has_karsiligi"], 4), "sari") : Ui.Rozet("Elle", "mavi"),
                    yetkili && !hasBazli ? GirdiKutusu(k, "ham_alis") : Bicim(k["ham_alis"]),
                    yetkili && !hasBazli ? GirdiKutusu(k, "ham_satis") : Bicim(k["ham_satis"]),
                    yetkili ? GirdiKutusu(k, "alis_makas") : Tr.SayiKisa(k["alis_makas"], 2),
                    yetkili ? GirdiKutusu(k, "satis_makas") : Tr.SayiKisa(k["satis_makas"], 2),
                    k.Metin("makas_tipi") == "tutar" ? "TL" : "%",
                    Bicim(k["alis_fiyat"]), Ui.Kalin(Bicim(k["satis_fiyat"])), Cevir.Bos(k["son_guncelleme"]) ? "—" : Tr.TarihSaatBicim(k["son_guncelleme"]) };
            }).ToList();
            // bosYazi is the text shown when there are no rows, for example when no kur record
            // exists.
            var tablo = Ui.Tablo(new[] {
                new TabloSutunu("Sembol"), new TabloSutunu("Ad", genislik: "1.4*"), new TabloSutunu("Kaynak"),
                new TabloSutunu("Ham alış", true), new TabloSutunu("Ham satış", true),
                new TabloSutunu("Alış makası", true), new TabloSutunu("Satış makası", true), new TabloSutunu("Tip"),
                new TabloSutunu("Alış", true), new TabloSutunu("Satış", true), new TabloSutunu("Güncelleme") }, satirlar, bosYazi: "Kur sembolü tanımlı değil.");
            // Unauthorised users get only the read-only table card in the else branch, with no
            // save or derive controls.
            if (yetkili) {
                var kaydet = Ui.Buton("Kurları kaydet", "ana", etiket: "kaydet", tiklandi: () => {
                    // Counts the records passed to app.Kaydet; the success message reports it.
                    int sayi = 0;
                    if (KayitIslemleri.Dene(app, () => app.Db.Islem(() => {
                        foreach (var k in kurlar) {
                            // Only boxes holding a value go into the change, so an emptied box
                            // leaves that field as stored rather than clearing it.
                            var degisiklik = new Kayit();
                            foreach (var alan in new[] { "ham_alis", "ham_satis", "alis_makas", "satis_makas" })
                                if (girdiler.TryGetValue((k.Id, alan), out var t) && t.Deger is { } v) degisiklik[alan] = v;
                            // Has bazlı sembollerde ham fiyat otomatiktir; elle giriş yok sayılır.
                            if (k.Metin("kaynak") == "has_bazli") { degisiklik.Remove("ham_alis"); degisiklik.Remove("ham_satis"); }
                            // Runs once for every listed symbol, even when the change is empty, so
                            // sayi equals the number of symbols.
                            app.Kaydet("kur", degisiklik, k.Id, null, KaydetSecenek.SessizSecenek);
                            sayi++;
                        }
                    })))
                    {
                        // Runs only when Dene reports success.
                        app.Bildir("basari", $"{sayi} kur sembolü güncellendi; has bazlı fiyatlar yeniden hesaplandı.");
                        KayitIslemleri.Duyur("kur", 0);
                    }
                    // Runs whether or not the save succeeded, rebuilding the page so the boxes
                    // show what is actually stored.
                    b.Yenile();
                });
                icerik.Children.Add(Ui.Kart(Ui.Dikey(10, tablo, Ui.Ipucu(
                    "Satış = ham satış × (1 + satış makası / 100) · alış = ham alış × (1 − alış makası / 100); tutar makasında TL eklenir / düşülür. " +
                    "Has bazlı sembollerde ham fiyat = has karşılığı × HAS alış / satış fiyatı. Kaydet, tüm sembollerin güncelleme saatini yeniler.")),
                    "Kurlar ve makaslar", kaydet));
                // Ons → HAS türetmesi elle tetiklenir.
                decimal usdSatis = Hd.KurFiyat(app, "USD", "satis");
                var ons = Ui.Sayi("Ons altın (USD)", null, 2, null, false, null, null, 0); ons.SabitBasamak = false;
                // A zero or negative stored rate leaves the box empty instead of showing 0.
                var usdTl = Ui.Sayi("USD / TL", usdSatis > 0 ? usdSatis : null, 4, null, false, null, null, 0); usdTl.SabitBasamak = false; // Kayıtlı USD satış kuru önceden dolu gelir
                var turet = Ui.Buton("HAS fiyatını türet", "ikincil", etiket: "hesap", tiklandi: () => {
                    if (KayitIslemleri.Dene(app, () => app.Db.Islem(() => {
                        // Empty boxes are passed as 0. A non-positive result throws a Hata before
                        // anything is written, so nothing is saved.
                        decimal gram = Hd.OnsGram(ons.Deger ?? 0, usdTl.Deger ?? 0);
                        if (gram <= 0) throw new Hata("Ons (USD) ve USD/TL değerlerini girin.");
                        // Stops with a Hata when no HAS record exists, since the result has
                        // nowhere to go.
                        var has = Hd.Kur(app, "HAS") ?? throw new Hata("HAS kuru tanımlı değil.");
                        // The same gram price goes into both raw buy and raw sell, so any buy/sell
                        // spread on HAS comes only from its stored margins.
                        app.Kaydet("kur", new Kayit { ["ham_alis"] = gram, ["ham_satis"] = gram }, has.Id, null, KaydetSecenek.SessizSecenek);
                    }))) {
                        app.Bildir("basari", "HAS ham fiyatı ons ve USD/TL'den türetildi; has bazlı fiyatlar yeniden hesaplandı.");
                        KayitIslemleri.Duyur("kur", 0);
                    }
                    // As with the save button, the page reloads even after a failure.
                    b.Yenile();
                });
                icerik.Children.Add(Ui.Kart(Ui.Dikey(10, Ui.Form((ons, AlanGenisligi.Yarim), (usdTl, AlanGenisligi.Yarim)), Ui.Ipucu(
                    "Saf altın gram fiyatı = ons × USD/TL ÷ 31,1035. Sonuç HAS ham alış ve satış fiyatına yazılır, HAS satırındaki makaslar uygulanır. " +
                    "Canlı kur sağlayıcısı bağlantısı yol haritasındadır.")),
                    "Ons'tan has fiyatı türet", turet));
            } else icerik.Children.Add(Ui.Kart(tablo, "Kurlar (yalnızca yönetici değiştirebilir)"));
            // Both the authorised and the read-only view share these header actions.
            return new SayfaIcerigi(icerik) {
                Aksiyonlar = { Ui.Buton("Vitrin ekranını aç", "ana", etiket: "dis_baglanti", tiklandi: () => VitrinPenceresi.Ac(app)),
                    Ui.Buton("Kur sembolleri", "hayalet", etiket: "liste", tiklandi: () => Gezgin.Liste("kur")) }
            };
        }
    }

    /// <summary>Müşteriye dönük fiyat panosu ve tam ekran vitrin penceresi.</summary>
    public static class VitrinPenceresi {
        static readonly CultureInfo TrK = CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>
        /// A frozen brush cannot be changed, so these static instances can be shared by every board
        /// build and across threads.
        /// </summary>
        static System.Windows.Media.Brush Dondur(System.Windows.Media.Color c) { var f = new SolidColorBrush(c); f.Freeze(); return f; }
        static readonly System.Windows.Media.Brush Zemin = Dondur(System.Windows.Media.Color.FromRgb(20, 16, 10));
        static readonly System.Windows.Media.Brush Ust = Dondur(System.Windows.Media.Color.FromRgb(138, 92, 11));
        static readonly System.Windows.Media.Brush Altin = Dondur(System.Windows.Media.Color.FromRgb(255, 215, 106));
        static readonly System.Windows.Media.Brush Soluk = Dondur(System.Windows.Media.Color.FromRgb(217, 178, 90));
        static readonly System.Windows.Media.Brush Metin = Dondur(System.Windows.Media.Color.FromRgb(246, 231, 193));
        static readonly System.Windows.Media.Brush Cizgi = Dondur(System.Windows.Media.Color.FromRgb(58, 46, 26));
        static readonly System.Windows.Media.Brush Kirmizi = Dondur(System.Windows.Media.Color.FromRgb(163, 38, 27));

        /// <summary>
        /// olcek scales the font sizes and most margins and paddings. Values above 1 mark the full-screen use and switch
        /// the corners to square; at 1 the board keeps rounded corners for embedding inside the
        /// page.
        /// </summary>
        public static FrameworkElement Pano(Uygulama app, double olcek = 1) {
            // Falls back to the product name when the setting is null, empty or only whitespace.
            var firma = app.Ayar("firma_adi");
            if (string.IsNullOrWhiteSpace(firma)) firma = "HasDefter";
            // At olcek 1, the embedded size, corners are rounded; any larger scale is the
            // full-screen use and gets square corners.
            var kok = new Border { Background = Zemin, CornerRadius = new CornerRadius(olcek > 1 ? 0 : 10), Padding = new Thickness(0, 0, 0, 12 * olcek) };
            var yigin = new StackPanel();
            kok.Child = yigin;
            var baslik = new Grid();
            baslik.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            baslik.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The name sits in the star column and is cut off with an ellipsis, so a long name
            // cannot push the clock out of its Auto column.
            var firmaYazi = new TextBlock { Text = firma, Foreground = Brushes.White, FontSize = 26 * olcek, FontWeight = FontWeights.SemiBold, Margin = new Thickness(24 * olcek, 12 * olcek, 12, 12 * olcek), TextTrimming = TextTrimming.CharacterEllipsis };
            // The time is captured when the board is built. In the window it lags by up to one
            // 30-second tick, and on the page it changes only when the page is redrawn.
            var saat = new TextBlock { Text = Saat.Simdi.ToString("HH:mm", TrK), Foreground = Brushes.White, FontSize = 26 * olcek, Margin = new Thickness(12, 12 * olcek, 24 * olcek, 12 * olcek) };
            Grid.SetColumn(saat, 1);
            baslik.Children.Add(firmaYazi);
            baslik.Children.Add(saat);
            // Only the top corners are rounded, matching the root's radius of 10 so the header
            // band does not poke out.
            yigin.Children.Add(new Border { Background = Ust, CornerRadius = olcek > 1 ? new CornerRadius(0) : new CornerRadius(10, 10, 0, 0), Child = baslik });
            // Kurlar bayatsa kırmızı uyarı bandı gösterilir.
            if (Hd.KurBayat(app)) {
                // The age can be null, in which case the banner leaves out the minutes part.
                var kurYasi = Hd.KurYasiDk(app);
                yigin.Children.Add(new Border { Background = Kirmizi, CornerRadius = new CornerRadius(8), Margin = new Thickness(24 * olcek, 12 * olcek, 24 * olcek, 0),
                    Padding = new Thickness(12 * olcek, 8 * olcek, 12 * olcek, 8 * olcek), Child = new TextBlock { Text = "Fiyatlar güncel değil" + (kurYasi.HasValue ? $" — son güncelleme {kurYasi} dakika önce" : ""), Foreground = Brushes.White, FontSize = 18 * olcek, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap } });
            }
            var tablo = new Grid { Margin = new Thickness(24 * olcek, 10 * olcek, 24 * olcek, 0) };
            tablo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Price columns are at least 150 × olcek wide, 180 at the window's 1.2 scale, so
            // values line up across rows.
            tablo.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MinWidth = 150 * olcek });
            tablo.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MinWidth = 150 * olcek });
            int satir = 0;
            // Appends one grid row of three bordered cells and advances satir. Rows must be added
            // only through Ekle so the row index and RowDefinitions stay in step.
            void Ekle(string ad, string alis, string satis, bool baslikSatiri) {
                tablo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Header text is 17 and price rows 24, both scaled, which gives 20.4 and 28.8 at
                // 1.2.
                double yaziBoyu = (baslikSatiri ? 17 : 24) * olcek;
                for (int sutun = 0; sutun < 3; sutun++) {
                    var el = new TextBlock { Text = sutun == 0 ? ad : sutun == 1 ? alis : satis, FontSize = yaziBoyu,
                        TextAlignment = sutun == 0 ? TextAlignment.Left : TextAlignment.Right, Foreground = baslikSatiri ? Soluk : (sutun == 0 ? Brushes.White : (sutun == 2 ? Altin : Metin)),
                        FontWeight = !baslikSatiri && sutun == 2 ? FontWeights.Bold : FontWeights.Normal };
                    var hucre = new Border { Child = el, BorderBrush = baslikSatiri ? Ust : Cizgi, BorderThickness = new Thickness(0, 0, 0, baslikSatiri ? 2 : 1), Padding = new Thickness(8 * olcek, 7 * olcek, 8 * olcek, 7 * olcek) };
                    Grid.SetRow(hucre, satir); Grid.SetColumn(hucre, sutun);
                    tablo.Children.Add(hucre);
                }
                satir++;
            }
            // The header row comes first with an empty name cell over the names column.
            Ekle("", "Alış", "Satış", true);
            // Only records with vitrinde_goster = 1 appear, in sira order; unlike the management
            // page, HAS is not moved to the top here.
            foreach (var k in app.Listele("kur", new Kosul { ["vitrinde_goster"] = 1 }, "sira ASC"))
                Ekle(k.Metin("ad"), k.Ondalik("alis_fiyat").ToString("N2", TrK), k.Ondalik("satis_fiyat").ToString("N2", TrK), false);
            yigin.Children.Add(tablo);
            // The footer time comes from the HAS record alone and shows "—" when HAS is missing or
            // has no update time.
            var has = Hd.Kur(app, "HAS");
            yigin.Children.Add(new TextBlock { Text = "Son güncelleme: " + (has != null && !Cevir.Bos(has["son_guncelleme"]) ? Tr.TarihSaatBicim(has["son_guncelleme"]) : "—") + " · Fiyatlar TL'dir, ekran 30 saniyede bir yenilenir.", Foreground = Brushes.Tan, FontSize = 13 * olcek, TextAlignment = TextAlignment.Center, Margin = new Thickness(12, 12 * olcek, 12, 0), TextWrapping = TextWrapping.Wrap });
            return kok;
        }

        public static void Ac(Uygulama app) {
            // Owner is the main window when an application object exists, so the board stays tied
            // to it; with no application it opens unowned.
            var pencere = new Window { Title = "Vitrin fiyat ekranı", WindowStyle = WindowStyle.None, WindowState = WindowState.Maximized, Background = Zemin, ResizeMode = ResizeMode.NoResize, Owner = Application.Current?.MainWindow };
            // The Viewbox scales the fixed-width board evenly, up or down, to fill the screen
            // whatever its resolution.
            var gorunum = new Viewbox { Stretch = System.Windows.Media.Stretch.Uniform, StretchDirection = StretchDirection.Both };
            // Replaces the whole board with a fresh one at scale 1.2, which rereads the rates, the
            // stale banner and the clock.
            void Guncelle() => gorunum.Child = new Border { Width = 1100, Child = Pano(app, 1.2) };
            Guncelle();
            pencere.Content = gorunum;
            // A DispatcherTimer ticks on the UI thread, so Guncelle can replace elements directly.
            var zamanlayici = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            zamanlayici.Tick += (_, __) => Guncelle();
            // The timer runs only between Loaded and Closed, so a closed window stops rebuilding
            // boards.
            pencere.Loaded += (_, __) => zamanlayici.Start();
            pencere.Closed += (_, __) => zamanlayici.Stop();
            // With WindowStyle.None there is no title bar, so Escape or a double-click are the
            // ways to close the window.
            pencere.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Escape) pencere.Close(); };
            pencere.MouseDoubleClick += (_, __) => pencere.Close();
            pencere.Show();
        }
    }
}
