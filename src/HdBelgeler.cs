/*
 * Builds four jeweller documents: a transaction slip, a purchase expense voucher, a customer
 * account statement and product labels. Each method reads records through Uygulama (Kalemler, Bul,
 * Listele, Ayar). It formats numbers, dates and money with the Tr helpers and escapes free text
 * through K. It then writes boxes, tables, notes and signatures in a fixed top-to-bottom order.
 * The first three methods draw into a writer the caller passes in, while Etiketler creates its own
 * writer and returns it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace HasDefter;

/// <summary>Kuyumculukta zorunlu olan belgeler: işlem fişi, gider pusulası, cari ekstresi, ürün etiketi.</summary>
public static class HdBelgeler
{
    /// <summary>
    /// Null becomes an empty string before escaping, so any record field can be passed directly.
    /// Bold "**" markers are always concatenated outside K, so the markup itself is not escaped.
    /// </summary>
    private static string K(string? metin) => BelgeBicim.Kacis(metin ?? string.Empty);

    /// <summary>Alış / satış / takas işlem fişi (bilgi fişi); fatura yerine geçmez.</summary>
    public static void IslemFisi(BelgeYazici b, Kayit i, Uygulama app)
    {
        var kalemler = app.Kalemler("islem", i.Id);
        // The customer is looked up only when musteri_id is set. A null m means a walk-in
        // customer: the right box then shows "Perakende" and the receiving signature name is left
        // empty.
        var m = !Cevir.Bos(i["musteri_id"]) ? app.Bul("musteri", i.Tam("musteri_id")) : null;
        var sol = new List<(string Etiket, string Deger)>
        {
            ("Fiş no", K(i.Metin("belge_no"))),
            ("Tarih", Tr.TarihSaatBicim(i["tarih_saat"])),
            ("Personel", !Cevir.Bos(i["personel"]) ? K(app.KullaniciAdi(i.Tam("personel"))) : "—"),
            ("Has satış / alış kuru", Tr.ParaBicim(i["has_satis_kuru"]) + " / " + Tr.ParaBicim(i["has_alis_kuru"]))
        };
        // The licence number comes from a sector setting, and its row is added only when that
        // setting is non-empty.
        var yetkiBelgeNo = Cevir.Metin(app.SektorAyar("yetki_belge_no", string.Empty));
        if (yetkiBelgeNo.Length > 0) sol.Add(("Yetki belgesi no", K(yetkiBelgeNo)));
        // A slip still waiting for identity checks gets an extra bold status row under the header
        // facts.
        if (i.Metin("durum") == "kimlik_bekliyor")
            sol.Add(("Durum", "**MASAK kimlik tespiti bekliyor**"));

        // Any tip other than the three known values, including an empty one, falls back to the
        // generic title.
        var baslik = i.Metin("tip") switch
        {
            "satis" => "Satış bilgi fişi",
            "alis" => "Alış (hurda) fişi",
            "takas" => "Takas fişi",
            _ => "İşlem fişi"
        };
        var sag = new List<(string Etiket, string Deger)>();
        if (m != null)
        {
            sag.Add(("Ad soyad / ünvan", K(m.Metin("unvan"))));
            sag.Add(("Cari kodu", K(m.Metin("kod"))));
            if (!Cevir.Bos(m["telefon"])) sag.Add(("Telefon", Tr.TelefonBicim(m.Metin("telefon"))));
            if (!Cevir.Bos(m["adres"])) sag.Add(("Adres", K(m.Metin("adres"))));
        }
        else
        {
            sag.Add(("Müşteri", "Perakende (kayıtsız)"));
        }
        b.IkiSutun(s => s.Kutu(baslik, k => k.TanimTablosu(sol)),
            s => s.Kutu("Müşteri", k => k.TanimTablosu(sag)));

        var satirlar = kalemler.Select(k =>
        {
            // The product name prefers a concrete urun_id, then a urun_tanim_id, and otherwise the
            // line is treated as scrap gold.
            var urun = !Cevir.Bos(k["urun_id"]) ? app.GorunumAdi("urun", k.Tam("urun_id"))
                : (!Cevir.Bos(k["urun_tanim_id"]) ? app.GorunumAdi("urun_tanim", k.Tam("urun_tanim_id")) : "Hurda altın");
            // Builds ten cells per line, in the same order as the header array passed to TabloYaz
            // below.
            return (IReadOnlyList<string>)new[]
            {
                k.Metin("yon") == "satis" ? "Satış" : "Alış",
                K(urun),
                K(app.GorunumAdi("ayar_tanim", k.Tam("ayar_id"))),
                k.Tam("adet").ToString(CultureInfo.InvariantCulture),
                Tr.SayiBicim(k["brut_gram"], 3),
                Tr.SayiBicim(k["net_gram"], 3),
                Cevir.Metin(k["milyem"]),
                Tr.SayiBicim(k["has_gram"], 3),
                k.Ondalik("iscilik_tl") > 0 ? Tr.ParaBicim(k["iscilik_tl"]) : "—",
                Tr.ParaBicim(k["tutar"])
            };
        }).ToList();
        // Indices 3 to 9 point at the Adet through Tutar columns.
        BelgeServisi.TabloYaz(b, new[] { "Yön", "Ürün", "Ayar", "Adet", "Brüt g", "Net g", "Milyem", "Has g", "İşçilik", "Tutar" }, satirlar,
            new[] { 3, 4, 5, 6, 7, 8, 9 });

        // The sign of net picks the wording: zero or more means the customer pays, and a negative
        // value means the shop pays. The amount is shown as an absolute value, so a net of −1500
        // prints "Müşteriye ödenecek 1.500".
        var net = i.Ondalik("net_tutar_tl");
        var toplamlar = new List<(string Etiket, string Deger)>();
        // Sale, purchase and discount rows appear only when positive, and the purchase and
        // discount rows get a leading minus sign. The payable/receivable row is always added.
        if (i.Ondalik("toplam_satis_tl") > 0)
            toplamlar.Add(("Satış toplamı", Tr.ParaBicim(i["toplam_satis_tl"])));
        if (i.Ondalik("toplam_alis_tl") > 0)
            toplamlar.Add(("Müşteriden alınan (mahsup)", "− " + Tr.ParaBicim(i["toplam_alis_tl"])));
        if (i.Ondalik("iskonto_tl") > 0)
            toplamlar.Add(("İskonto", "− " + Tr.ParaBicim(i["iskonto_tl"])));
        toplamlar.Add((net >= 0 ? "Müşterinin ödeyeceği" : "Müşteriye ödenecek", Tr.ParaBicim(Math.Abs(net))));

        var odemeler = new List<(string Etiket, string Deger)>();
        foreach (var o in Hd.Odemeler(i, net))
        {
            // A payment field outside the six known names gets an empty label rather than failing.
            var ad = o.Alan switch
            {
                "odeme_nakit" => "Nakit",
                "odeme_kart" => "Kredi kartı",
                "odeme_havale" => "Havale / EFT",
                "odeme_usd" => "Dolar",
                "odeme_eur" => "Euro",
                "odeme_has" => "Has altın",
                _ => string.Empty
            };
            // Currency payments show amount × rate (4 decimals) = TL, and has payments show grams
            // × TL rate. For example, 100 USD at 32.5 prints "100 × 32,5000 = 3.250". Other
            // methods show only the TL figure.
            var acik = o.Alan is "odeme_usd" or "odeme_eur"
                ? Tr.SayiBicim(o.Miktar) + " × " + Tr.SayiBicim(o.Kur, 4) + " = "
                : (o.Alan == "odeme_has"
                    ? Hd.Gram(o.Miktar) + " × " + Tr.ParaBicim(o.Kur) + " = "
                    : string.Empty);
            odemeler.Add((ad, acik + Tr.ParaBicim(o.Tl)));
        }
        // Remainders below 0.01 in absolute value are not shown. When the remainder was booked as
        // has, grams are TL divided by the has sale rate, with the divisor floored at 0.01 to
        // avoid dividing by zero. For example, 5,000 TL at a rate of 2,500 gives 2 g.
        var kalan = Math.Abs(i.Ondalik("kalan_tl"));
        if (kalan >= 0.01m)
            odemeler.Add(("Kalan (cari hesaba)",
                "**" + Tr.ParaBicim(kalan) + "**"
                + (i.Metin("kalan_cari_cinsi") == "HAS"
                    ? "\n" + Hd.Gram(kalan / Math.Max(0.01m, i.Ondalik("has_satis_kuru"))) + " has olarak yazıldı"
                    : string.Empty)));
        // A dash row keeps the payment box from rendering empty when there are no payments and no
        // remainder.
        if (odemeler.Count == 0) odemeler.Add(("Ödeme", "—"));

        // The has summary sits in the left column; the right column stacks the TL totals above the
        // payment box.
        b.IkiSutun(s => s.Kutu("Has özeti", k => k.TanimTablosu(new[]
            {
                ("Müşteriye çıkan has", Hd.Gram(i.Ondalik("cikan_has"))),
                ("Müşteriden giren has", Hd.Gram(i.Ondalik("giren_has"))),
                ("Net has", "**" + Hd.Gram(i.Ondalik("net_has")) + "**")
            })),
            s =>
            {
                s.Toplamlar(toplamlar);
                s.Kutu(net >= 0 ? "Ödeme" : "Müşteriye ödeme", k => k.TanimTablosu(odemeler));
            });

        // The VAT note appears only on slips with a sale. The sale base is max(0, sale −
        // discount), so a 10,000 sale with a 500 discount shows 9,500. The matrah and VAT figures
        // are read as stored, not computed here.
        if (i.Ondalik("toplam_satis_tl") > 0)
            b.Not("KDV bilgisi: ziynet / sikke altın tesliminde özel matrah uygulanır. Satış bedeli "
                  + Tr.ParaBicim(Math.Max(0, i.Ondalik("toplam_satis_tl") - i.Ondalik("iskonto_tl"))) + " − külçe altın bedeli "
                  + Tr.ParaBicim(i["kulce_bedeli_tl"]) + " = özel matrah " + Tr.ParaBicim(i["ozel_matrah_tl"])
                  + " · içindeki KDV " + Tr.ParaBicim(i["kdv_tl"]) + ".");
        // The invoice status note is always written, and the invoice number is appended in
        // parentheses only when one is stored.
        b.Not("Bu belge bilgi fişidir; fatura / e-Arşiv fatura yerine geçmez. Fatura durumu: "
              + app.Goster("islem", "fatura_durumu", i["fatura_durumu"])
              + (Cevir.Bos(i["fatura_no"]) ? string.Empty : " (" + K(i.Metin("fatura_no")) + ")")
              + ". Ürünlerin gram ve ayarı müşteri huzurunda tartılarak belirlenmiştir.");
        b.Imzalar(
            new Imza("Teslim eden", app.Ayar("firma_adi")),
            new Imza("Teslim alan", m?.Metin("unvan") ?? string.Empty)
        );
    }

    /// <summary>Vergi Usul Kanunu 234. madde gider pusulası: vergi mükellefi olmayan kişiden yapılan hurda / ziynet alışları.</summary>
    public static void GiderPusulasi(BelgeYazici b, Kayit i, Uygulama app)
    {
        // A missing customer or empty field prints a dotted blank so the seller's details can be
        // filled in by hand.
        var m = !Cevir.Bos(i["musteri_id"]) ? app.Bul("musteri", i.Tam("musteri_id")) : null;
        b.IkiSutun(
            s => s.Kutu("Gider pusulası", k => k.TanimTablosu(new[]
            {
                ("Belge no", K("GP-" + i.Metin("belge_no"))),
                ("Düzenleme tarihi", Tr.TarihBicim(Hd.Gun(i["tarih_saat"]))),
                ("İlgili fiş", K(i.Metin("belge_no")))
            })),
            s => s.Kutu("Malı satan", k => k.TanimTablosu(new[]
            {
                ("Ad soyad", m == null || Cevir.Bos(m["unvan"]) ? "…………………………" : K(m.Metin("unvan"))),
                ("T.C. kimlik no", m == null || Cevir.Bos(m["tckn_vkn"]) ? "…………………………" : K(m.Metin("tckn_vkn"))),
                ("Adres", m == null || Cevir.Bos(m["adres"]) ? "…………………………" : K(m.Metin("adres")))
            })));

        var satirlar = new List<IReadOnlyList<string>>();
        decimal toplam = 0;
        foreach (var k in app.Kalemler("islem", i.Id))
        {
            // Only purchase lines count, so the total is the sum of tutar over lines with yon
            // "alis".
            if (k.Metin("yon") != "alis") continue;
            // Unlike the slip, urun_id is not consulted here: a line is named from urun_tanim_id
            // with its count, or else scrap gold.
            var urun = !Cevir.Bos(k["urun_tanim_id"]) ? app.GorunumAdi("urun_tanim", k.Tam("urun_tanim_id")) + " (" + k.Tam("adet") + " adet)" : "Hurda altın";
            toplam += k.Ondalik("tutar");
            satirlar.Add(new[]
            {
                K(urun),
                K(app.GorunumAdi("ayar_tanim", k.Tam("ayar_id"))),
                Tr.SayiBicim(k["brut_gram"], 3),
                Tr.SayiBicim(k["net_gram"], 3),
                Cevir.Metin(k["uygulanan_milyem"]),
                Tr.ParaBicim(k["tutar"])
            });
        }
        // The rows are written directly with b.Tablo and no placeholder row is added. If there are
        // no purchase lines, the table is empty and the total is 0.
        b.Tablo(new[] { "Malın cinsi", "Ayar", "Brüt g", "Net g", "Alış milyemi", "Tutar" }, satirlar, new[] { 2, 3, 4, 5 });
        b.Toplamlar(new[] { ("Ödenen toplam", Tr.ParaBicim(toplam)) });
        // The amount in words is derived from the same total shown in the totals row.
        b.Not("Yazıyla: " + Tr.Yaziyla(toplam));
        b.Not("Vergi Usul Kanunu 234. madde uyarınca vergi mükellefi olmayan kişiden yapılan alım için düzenlenmiştir. Altınların gram ve ayarı satıcının huzurunda tartılarak tespit edilmiştir; satıcı malın kendisine ait olduğunu beyan eder. Gelir vergisi tevkifatı uygulanıp uygulanmayacağını mali müşavirinizle doğrulayın.");
        b.Imzalar(new Imza("Malı satan", m?.Metin("unvan") ?? string.Empty, "İmza"), new Imza("Alan", app.Ayar("firma_adi"), "Kaşe / imza"));
    }

    /// <summary>Cari hesap ekstresi: cins bazında bakiye özeti, hareket dökümü ve mutabakat imzası.</summary>
    public static void CariEkstre(BelgeYazici b, Kayit m, Uygulama app)
    {
        // Ordering by date and then id makes the running balance below chronological and stable
        // for same-day entries.
        var hareketler = app.Listele("cari_hareket", new Kosul { ["musteri_id"] = m.Id }, "tarih ASC, id ASC", null, 0);
        // HAS amounts use 3 decimals with "g", TL uses the money format, and any other currency
        // uses 2 decimals followed by its code.
        string Bicim(string cins, decimal a) => cins switch
        {
            "HAS" => Tr.SayiBicim(a, 3) + " g",
            "TL" => Tr.ParaBicim(a),
            _ => Tr.SayiBicim(a, 2) + " " + cins
        };

        var sol = new List<(string Etiket, string Deger)>
        {
            ("Cari", K(m.Metin("unvan"))),
            ("Cari kodu", K(m.Metin("kod"))),
            ("Tür", app.Goster("musteri", "tur", m["tur"]))
        };
        if (!Cevir.Bos(m["tckn_vkn"])) sol.Add(("TCKN / VKN", K(m.Metin("tckn_vkn"))));
        sol.Add(("Ekstre tarihi", Tr.TarihBicim(Tr.Bugun())));
        var sag = new List<(string Etiket, string Deger)>();
        // Balances with an absolute value under 0.0005 count as settled and are skipped. A
        // positive balance prints as borçlu and a negative one as alacaklı. If nothing remains,
        // the summary shows "Hesap kapalı".
        foreach (var (cins, a) in Hd.CariBakiye(app, m.Id))
            if (Math.Abs(a) >= 0.0005m) sag.Add((cins, "**" + Bicim(cins, Math.Abs(a)) + "** " + (a > 0 ? "borçlu" : "alacaklı")));
        if (sag.Count == 0) sag.Add(("Bakiye", "Hesap kapalı"));
        b.IkiSutun(s => s.Kutu("Cari hesap ekstresi", k => k.TanimTablosu(sol)),
            s => s.Kutu("Bakiye özeti", k => k.TanimTablosu(sag)));

        // This holds a running balance per currency. The four seeded currencies start at 0, and an
        // unseen cins is added via the TryGetValue fallback. Each step is rounded to 3 decimals:
        // TL 0 + borç 1000 − alacak 400 gives 600.
        var bakiye = new Dictionary<string, decimal> { ["TL"] = 0, ["USD"] = 0, ["EUR"] = 0, ["HAS"] = 0 };
        var satirlar = new List<IReadOnlyList<string>>();
        foreach (var h in hareketler)
        {
            var cins = h.Metin("cins");
            bakiye[cins] = Hd.Yuvarla((bakiye.TryGetValue(cins, out var onceki) ? onceki : 0) + h.Ondalik("borc") - h.Ondalik("alacak"), 3);
            // Known movement types are shown by their display name; unknown codes are printed raw.
            var turAdi = Hd.CariTur.TryGetValue(h.Metin("tur"), out var gorunenAd) ? gorunenAd : h.Metin("tur");
            satirlar.Add(new[]
            {
                Tr.TarihBicim(h["tarih"]),
                K(h.Metin("belge_no")),
                K(turAdi) + (Cevir.Bos(h["aciklama"]) ? string.Empty : "\n" + K(h.Metin("aciklama"))),
                cins,
                h.Ondalik("borc") > 0 ? Bicim(cins, h.Ondalik("borc")) : string.Empty,
                h.Ondalik("alacak") > 0 ? Bicim(cins, h.Ondalik("alacak")) : string.Empty,
                Bicim(cins, bakiye[cins])
            });
        }
        // The placeholder row has seven cells to match the seven headers.
        if (satirlar.Count == 0)
            satirlar.Add(new[] { "Hareket yok.", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
        // Indices 4 to 6 point at the Borç, Alacak and Bakiye columns.
        BelgeServisi.TabloYaz(b, new[] { "Tarih", "Belge", "Açıklama", "Cins", "Borç", "Alacak", "Bakiye (cins)" }, satirlar, new[] { 4, 5, 6 });
        b.Not("Bakiyeler cins bazında tutulur; TL, döviz ve has (gram) birbirine çevrilmez. Artı bakiye carinin borcunu, eksi bakiye alacağını gösterir. Mutabık değilseniz 15 gün içinde bildirmenizi rica ederiz.");
        b.Imzalar(
            new Imza("Kaşe / imza", app.Ayar("firma_adi")),
            new Imza("Mutabıkız — imza", m.Metin("unvan"))
        );
    }

    /// <summary>Ürün etiketleri: barkod, ayar, net gram, etiket fiyatı ve firma adı.</summary>
    public static BelgeYazici Etiketler(Uygulama app, IReadOnlyList<Kayit> liste)
    {
        // The labels get their own writer, with the piece count as its subtitle, and the filled
        // writer is returned to the caller.
        var b = BelgeServisi.Yazici(app, "Kuyumcu etiketleri", liste.Count + " parça", null, Saat.Bugun);
        // The firm name is read once and passed through Tr.Kisalt with a limit of 22 for every
        // label.
        var firma = Tr.Kisalt(app.Ayar("firma_adi"), 22);
        foreach (var u in liste)
        {
            var ayar = app.GorunumAdi("ayar_tanim", u.Tam("ayar_id"));
            var barkod = u.Metin("barkod");
            b.IkiSutun(
                sol =>
                {
                    // The barcode graphic is drawn from the raw value, and the same value is
                    // printed below it escaped.
                    sol.Svg(Hd.BarkodSvg(barkod), 26);
                    sol.Paragraf(K(barkod));
                },
                sag =>
                {
                    // The right side shows bold purity, net grams to 2 decimals, "(taşlı)" when
                    // the stone weight is positive, the bold label price and the firm name.
                    sag.Paragraf("**" + K(ayar) + "** · " + Tr.SayiBicim(u["net_gram"], 2) + " g"
                        + (u.Ondalik("tas_gram") > 0 ? " (taşlı)" : string.Empty)
                        + "\n**" + Tr.ParaBicim(u["etiket_fiyat"]) + "**\n" + K(firma));
                });
            // A line after each label separates consecutive labels.
            b.Cizgi();
        }
        return b;
    }
}
