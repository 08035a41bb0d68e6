/*
 * Builds the WPF sections for three record cards and three dashboard panels. The cards cover a
 * customer's balances, a transaction's totals and a work order's gold trail. The panels show
 * displayed rates, cash box totals and upcoming birthdays or anniversaries. Each method reads a
 * record or queries through `app`, formats values with the `Tr` and `Hd` helpers, and returns a
 * `Ui` element. Buttons capture record ids in closures and only navigate or open a WhatsApp link
 * when clicked. In the customer and transaction cards, a WhatsApp button appears only when
 * `whatsapp_izin` is non-empty and `Hd.Wa` returns a value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace HasDefter;

// ============================================================
// Arayüz parçaları: karttaki cari/işlem/iş özetleri ve pano bileşenleri.
// ============================================================
public static class HdArayuz
{
  /// <summary>
  /// Picks the stat colour from the sign with a ±0.00005 dead zone, so rounding leftovers stay
  /// grey. For example, 0.00004 gives "gri" and -0.0001 gives "yesil".
  /// </summary>
  static string Renk(decimal x) => x > 0.00005m ? "kirmizi" : (x < -0.00005m ? "yesil" : "gri");

  // ---------- Kartlar ----------

  public static object? CariOzeti(Kayit k, Uygulama app)
  {
    // Without read permission on `cari_hareket`, the card gets no section at all.
    if (!app.Kimlik.Izin("cari_hareket", "oku")) return null;
    // The balance map is read by the keys TL, HAS, USD and EUR below.
    var b = Hd.CariBakiye(app, k.Id);
    var kartlar = new List<UIElement>
    {
      Ui.Istatistik("TL", Tr.ParaBicim(b["TL"]), "para", Renk(b["TL"])),
      Ui.Istatistik("HAS", Hd.Gram(b["HAS"]), "mucevher", Renk(b["HAS"]),
        k.Ondalik("has_limit") > 0 ? "Limit: " + Hd.Gram(k.Ondalik("has_limit")) : null),
      Ui.Istatistik("USD / EUR", $"{Tr.SayiBicim(b["USD"])} $ · {Tr.SayiBicim(b["EUR"])} €", "dunya", "mavi"),
      Ui.Istatistik("TL karşılığı", Tr.ParaBicim(Hd.CariTlKarsilik(app, b)), "hesap", "mor", "Anlık alış kurlarıyla"),
    };
    // Uses the customer's `Id` in the closure, so the print runs against this record when clicked.
    var butonlar = new List<UIElement> { Ui.Buton("Cari ekstre yazdır", "ikincil", "yazdir", () => Gezgin.Yazdir("musteri", k.Id, "cari-ekstre")) };
    // WhatsApp bakiye özeti: sıfır olmayan TL ve HAS bakiyeleri
    var mesajlar = new List<string>();
    // Uses a 0.001 threshold, which is coarser than `Renk`. A positive balance reads as the
    // customer's debt and a negative one as their credit, shown as an absolute value. For example,
    // TL -250 becomes the formatted 250 plus " alacağınız".
    foreach (var cins in new[] { "TL", "HAS" })
      if (System.Math.Abs(b[cins]) >= 0.001m)
        mesajlar.Add((cins == "TL" ? Tr.ParaBicim(System.Math.Abs(b[cins])) : Hd.Gram(System.Math.Abs(b[cins]))) + (b[cins] > 0 ? " borcunuz" : " alacağınız"));
    // The message is built only when at least one currency is non-zero and WhatsApp consent is
    // set.
    if (mesajlar.Count > 0 && !Cevir.Bos(k["whatsapp_izin"]))
    {
      var wa = Hd.Wa(k.Metin("telefon"), $"Sayın {k.Metin("unvan")}, {Tr.PhpTarih("d.m.Y")} itibarıyla hesabınızda {string.Join(", ", mesajlar)} bulunmaktadır. {app.Ayar("firma_adi")}");
      // `Hd.Wa` can return null, and then no button is added.
      if (wa != null) butonlar.Add(Ui.Buton("WhatsApp bakiye mesajı", "hayalet", "mesaj", () => Ileti.Baglanti(wa)));
    }
    return Ui.Bolum("Bakiye özeti (artı: cari bize borçlu)",
      Ui.Dikey(10, Ui.Izgara(kartlar, 2), Ui.Yatay(8, butonlar.ToArray())));
  }

  public static object? IslemOzeti(Kayit i, Uygulama app)
  {
    // The sign of `net_tutar_tl` decides the caption: zero or more means the customer pays,
    // negative means the jeweller pays.
    var net = i.Ondalik("net_tutar_tl");
    var kalan = i.Ondalik("kalan_tl");
    var kartlar = new List<UIElement>
    {
      Ui.Istatistik("Net tutar", Tr.ParaBicim(net), "para", net >= 0 ? "yesil" : "turuncu", net >= 0 ? "Müşteri öder" : "Kuyumcu öder"),
      Ui.Istatistik("Net has", Hd.Gram(i.Ondalik("net_has")), "mucevher", "sari", "Çıkan " + Hd.Gram(i.Ondalik("cikan_has")) + " · giren " + Hd.Gram(i.Ondalik("giren_has"))),
      Ui.Istatistik("Kalan (cari)", Tr.ParaBicim(kalan), "cuzdan", Math.Abs(kalan) > 0 ? "kirmizi" : "gri",
        Math.Abs(kalan) > 0 ? (i.Metin("kalan_cari_cinsi") == "HAS" ? "HAS olarak yazıldı" : "TL olarak yazıldı") : "Ödeme tamam"),
    };
    // The profit card is shown only to users for whom `Hd.KarGorur` holds.
    if (Hd.KarGorur(app))
      kartlar.Add(Ui.Istatistik("Has kâr", Hd.Gram(i.Ondalik("has_kar")), "artis", "mor", Tr.ParaBicim(i["kar_tl"])));
    var govde = Ui.Dikey(10, Ui.Izgara(kartlar, 2));
    // Copied to a local so the button closure below captures the id value.
    var id = i.Id;
    // MASAK: kimlik bekliyorsa uyarı + kimlik tespit formu
    if (i.Metin("durum") == "kimlik_bekliyor")
    {
      // Shows the gross amount and the linked total that triggered the identity requirement.
      govde.Children.Add(Ui.Uyari($"MASAK eşiği aşıldı (işlem {Tr.ParaBicim(i["brut_tutar_tl"])}, bağlantılı toplam {Tr.ParaBicim(i["baglantili_toplam"])}). Kimlik tespit kaydı girilince işlem tamamlanır; o zamana kadar kasa ve cari etkisi yazılmaz.", "hata"));
      if (app.Kimlik.Izin("masak_kayit", "yaz"))
        govde.Children.Add(Ui.Buton("Kimlik tespit formunu doldur", "ana", "kalkan", () =>
        {
          // Announces the change only when the new-record form returns a record, so cancelling
          // leaves the card untouched.
          if (Gezgin.YeniKayit("masak_kayit", new { islem_id = id }) != null)
            KayitIslemleri.Duyur("islem", id);
        }));
    }
    // müşteriye özet (WhatsApp)
    var musteri = Cevir.Bos(i["musteri_id"]) ? null : app.Db.Satir("SELECT `unvan`, `telefon`, `whatsapp_izin` FROM `musteri` WHERE `id` = ?", i.Tam("musteri_id"));
    // Requires a completed transaction, a found customer and WhatsApp consent.
    if (musteri != null && !Cevir.Bos(musteri["whatsapp_izin"]) && i.Metin("durum") == "tamamlandi")
    {
      // The remaining-amount clause is added only when `kalan` is non-zero.
      var wa = Hd.Wa(musteri.Metin("telefon"), $"Sayın {musteri.Metin("unvan")}, {i.Metin("belge_no")} numaralı işleminiz: net {Tr.ParaBicim(net)}, ödenen {Tr.ParaBicim(i["odenen_tl"])}" + (Math.Abs(kalan) > 0 ? $", kalan {Tr.ParaBicim(kalan)}" : "") + $". Teşekkür ederiz. {app.Ayar("firma_adi")}");
      if (wa != null) govde.Children.Add(Ui.Buton("WhatsApp ile fiş özeti", "hayalet", "mesaj", () => Ileti.Baglanti(wa)));
    }
    return Ui.Bolum("İşlem özeti", govde);
  }

  public static object? IsEmriOzeti(Kayit k, Uygulama app)
  {
    // Customer-supplied gold counts toward the total except for custom orders. For example, 10 g
    // given plus 5 g input is 15 g normally, but 10 g when `tur` is `ozel_siparis`.
    var has = k.Ondalik("atolyeye_verilen_has") + (k.Metin("tur") != "ozel_siparis" ? k.Ondalik("giris_has") : 0);
    // Any non-empty `tolerans_asimi` value counts as a tolerance breach and turns the loss card
    // red.
    var fireAsimi = !Cevir.Bos(k["tolerans_asimi"]);
    var kartlar = new List<UIElement>
    {
      Ui.Istatistik("Verilen + müşteri hası", Hd.Gram(has), "gonder", "mavi"),
      Ui.Istatistik("Dönen has", k["donen_has"] != null ? Hd.Gram(k.Ondalik("donen_has")) : "—", "gelen", "yesil"),
      Ui.Istatistik("Fire", k["fire_has"] != null ? Hd.Gram(k.Ondalik("fire_has")) + " · %" + Tr.SayiKisa(k["fire_orani"]) : "—", "alev", fireAsimi ? "kirmizi" : "gri", "Tolerans %" + Tr.SayiKisa(k["fire_tolerans_yuzde"])),
    };
    var govde = Ui.Dikey(10, Ui.Izgara(kartlar, 2));
    // The warning shows while the tolerance flag is set and stays until a manager approval value
    // is present.
    if (fireAsimi && Cevir.Bos(k["yonetici_onay"]))
      govde.Children.Add(Ui.Uyari("Fire toleransı aşıldı; iş \"Hazır\" yapılmadan önce yönetici onayı gerekir.", "hata"));
    // Looked up on every render, but used only for the ready message.
    var musteri = app.Db.Satir("SELECT `unvan`, `telefon` FROM `musteri` WHERE `id` = ?", k.Tam("musteri_id"));
    if (k.Metin("durum") == "hazir" && musteri != null)
    {
      // The amount due on delivery is added only when `kalan_ucret` is above zero.
      var wa = Hd.Wa(musteri.Metin("telefon"), $"Sayın {musteri.Metin("unvan")}, {k.Metin("belge_no")} numaralı işiniz hazırdır." + (k.Ondalik("kalan_ucret") > 0 ? $" Teslimde alınacak tutar: {Tr.ParaBicim(k["kalan_ucret"])}." : "") + $" {app.Ayar("firma_adi")}");
      if (wa != null) govde.Children.Add(Ui.Buton("Müşteriye \"hazır\" mesajı (WhatsApp)", "hayalet", "mesaj", () => Ileti.Baglanti(wa)));
    }
    return Ui.Bolum("Has izi ve fire", govde);
  }

  // ---------- Pano bileşenleri ----------

  /// <summary>Tezgah kurları ana sayfasında: vitrindeki kurlar (tıklayınca kur kartı), kurların yaşı,
  /// sektör ayarında varsa şu anki ticaret yetki belgesi yenilenme tarihi (uyarı).</summary>
  public static object PanoKur(Uygulama app)
  {
    // Only rates flagged for display are listed, in ascending `sira` order.
    var kurlar = app.Listele("kur", new Kosul { ["vitrinde_goster"] = 1 }, "sira ASC");
    var satirlar = kurlar.Select(k => new object[] { k.Metin("ad"), Tr.ParaBicim(k["alis_fiyat"]), Ui.Kalin(Tr.ParaBicim(k["satis_fiyat"])) }).ToList();
    var icerik = Ui.Dikey(10,
      Ui.Tablo(new TabloSutunu[] { "Sembol", "Alış:sag", "Satış:sag" }, satirlar, null, i => Gezgin.Ac("kur", kurlar[i].Id), "Kur tanımlı değil."));
    var dk = Hd.KurYasiDk(app);
    // A null age means no HAS rate exists. Otherwise a stale rate gives an error, and a fresh one
    // shows its last update time.
    if (dk == null) icerik.Children.Add(Ui.Uyari("Has kuru girilmemiş; tezgah işlemi yapılamaz.", "hata"));
    else if (Hd.KurBayat(app)) icerik.Children.Add(Ui.Uyari($"Kurlar {dk} dakikadır güncellenmedi — fiyatlar güncel değil.", "hata"));
    else icerik.Children.Add(Ui.Ipucu("Son güncelleme: " + Tr.TarihSaatBicim(Hd.Kur(app, "HAS")?.Metin("son_guncelleme")) + $" ({dk} dk önce)"));
    // An empty setting skips the permit check.
    var yetki = Cevir.Metin(app.SektorAyar("yetki_belge_bitis", ""));
    if (yetki.Length > 0)
    {
      var gun = Tr.GunFarki(Tr.Bugun(), yetki);
      // Warns from 30 days before the date. A past date is an error ("geçti"), otherwise a
      // warning. For example, 12 days left gives "(12 gün kaldı)" as a warning.
      if (gun <= 30) icerik.Children.Add(Ui.Uyari("Kuyum Ticareti Yetki Belgesi harç / yenileme tarihi: " + Tr.TarihBicim(yetki) + (gun < 0 ? " (geçti)" : $" ({gun} gün kaldı)"), gun < 0 ? "hata" : "uyari"));
    }
    icerik.Children.Add(Ui.Yatay(8, Ui.Buton("Kur yönetimi", "ikincil", "yenile", () => Gezgin.Sayfa("kur-vitrin")),
      Ui.Buton("Vitrin ekranı", "hayalet", "dis_baglanti", () => VitrinPenceresi.Ac(app))));
    return icerik;
  }

  /// <summary>Sistem bakiyeleri (kasalar) ve TL karşılıklarının toplamı.</summary>
  public static object PanoKasalar(Uygulama app)
  {
    // Only items of type `kasa` from today's system items are listed.
    var sistem = Hd.SistemKalemleri(app, Tr.Bugun()).Where(s => s.KalemTipi == "kasa").ToList();
    decimal toplam = 0;
    var satirlar = new List<object[]>();
    foreach (var s in sistem)
    {
      // The TL value is quantity times unit value. For example, 2 units at 2,500 give 5,000, which
      // is also added to the total.
      var tl = s.SistemMiktar * s.BirimDeger;
      toplam += tl;
      satirlar.Add(new object[] { s.Aciklama, Hd.MiktarBicim(s.SistemMiktar, s.Birim), Tr.ParaBicim(tl) });
    }
    return Ui.Dikey(8,
      Ui.Tablo(new TabloSutunu[] { "Kasa", "Bakiye:sag", "TL karşılığı:sag" }, satirlar,
        new object[] { Ui.Kalin("Toplam"), null, Ui.Kalin(Tr.ParaBicim(toplam)) },
        i => { if (sistem[i].KasaId is long kid) Gezgin.Ac("kasa", kid); }, "Kasa tanımlı değil."),
      Ui.Ipucu("TL karşılığı anlık alış kurlarıyla (hurda: has alış × milyem)."));
  }

  /// <summary>Önümüzdeki 7 günün doğum günleri ve özel günleri (WhatsApp tebrikiyle).</summary>
  public static object PanoOzelGunler(Uygulama app)
  {
    var bugun = Saat.Bugun;
    var gunler = new Dictionary<string, int>(StringComparer.Ordinal);
    // Maps the month-day of today and the next six days to their offset. Because `AddDays` is
    // used, the window crosses month and year ends correctly.
    for (var j = 0; j < 7; j++) gunler[bugun.AddDays(j).ToString("MM-dd", CultureInfo.InvariantCulture)] = j;
    var liste = new List<(int sira, long id, object[] hucreler)>();
    foreach (var m in app.Db.Satirlar("SELECT `id`, `unvan`, `telefon`, `dogum_tarihi`, `ozel_gun`, `whatsapp_izin` FROM `musteri` WHERE `aktif` = 1 AND (`dogum_tarihi` IS NOT NULL OR `ozel_gun` IS NOT NULL)"))
      foreach (var (alan, gunAdi) in new[] { ("dogum_tarihi", "Doğum günü"), ("ozel_gun", "Yıldönümü") })
      {
        var t = m.Metin(alan);
        // Expects a `yyyy-MM-dd` prefix and takes its month-day. For example, "1990-03-14" gives
        // "03-14". Shorter values are skipped.
        var gun = t.Length >= 10 ? t.Substring(5, 5) : "";
        if (gun.Length == 0 || !gunler.TryGetValue(gun, out var kalan)) continue;
        // Today's entries get a badge, and later ones get the formatted date.
        var tarih = kalan == 0 ? Ui.Rozet("Bugün", "yesil", true) : (object)Tr.TarihBicim(bugun.AddDays(kalan));
        // Without consent, or when `Hd.Wa` returns null, the row shows "izin yok" instead of a
        // link.
        var wa = Cevir.Bos(m["whatsapp_izin"]) ? null : Hd.Wa(m.Metin("telefon"), $"Sayın {m.Metin("unvan")}, {Tr.TrKucuk(gunAdi)} kutlu olsun! {app.Ayar("firma_adi")} ailesi olarak nice mutlu yıllar dileriz.");
        object eylem = wa == null ? Ui.Yazi("izin yok", true) : Ui.Baglanti("WhatsApp tebrik", () => Ileti.Baglanti(wa));
        // The sort key is days left × 1000 plus the running count, so entries on the same day keep
        // the order they were read in. For example, the fifth entry read, if it is two days ahead, gets
        // 2004. This only holds while the whole list has fewer than 1000 entries.
        liste.Add((kalan * 1000 + liste.Count, m.Id, new object[] { m.Metin("unvan"), gunAdi, tarih, eylem }));
      }
    // Sorting by the composite key groups entries by days left.
    liste = liste.OrderBy(x => x.sira).ToList();
    return Ui.Tablo(new[] { new TabloSutunu("Müşteri"), new TabloSutunu("Özel gün", false, "Auto"), new TabloSutunu("Tarih", false, "Auto"), new TabloSutunu("", false, "Auto") },
      liste.Select(x => x.hucreler).ToList(), null, i => Gezgin.Ac("musteri", liste[i].id), "Önümüzdeki 7 günde doğum günü / yıldönümü yok.");
  }
}
