// Stand-in for the maker's framework (CY.Arayuz), which is not in the repository and cannot be had:
// the views of the main window: dashboard, page or report, entity list, record card, firm settings.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

internal static class Gorunum
{
    /// <summary>A view: title, subtitle and action buttons above its content.</summary>
    internal static UIElement Baslikli(string baslik, string? alt, IEnumerable<UIElement> aksiyonlar, UIElement icerik)
    {
        var ust = new DockPanel();
        var dugmeler = Ui.Yatay(8, aksiyonlar.ToArray());
        DockPanel.SetDock(dugmeler, Dock.Right);
        ust.Children.Add(dugmeler);
        ust.Children.Add(Ui.Dikey(2, Ui.Yazi(baslik, false, 22, true), alt is null ? null : Ui.Yazi(alt, true, 13)));
        return Ui.Dikey(16, ust, icerik);
    }

    /// <summary>The label of a field or virtual value: the catalogue's, else the name made readable.</summary>
    internal static string Etiket(Varlik v, string alan) =>
        (v.Alanlar.GetValueOrDefault(alan) ?? v.Kalemler?.GetValueOrDefault(alan)) is { Etiket.Length: > 0 } a ? a.Etiket
            : CultureInfo.GetCultureInfo("tr-TR").TextInfo.ToTitleCase(alan.Replace('_', ' '));

    /// <summary>A value as shown: choices and references by name, dates as dd.MM.yyyy, numbers in Turkish form.</summary>
    internal static string Deger(Uygulama app, string varlik, Alan? a, object? x)
    {
        if (x is null or "") return "";
        if (a is null) return x is decimal d ? Tr.SayiKisa(d, 4) : Cevir.Metin(x);
        return a.Tur switch
        {
            "secim" or "ref" or "onay" => app.Goster(varlik, a.Ad, x),
            "ondalik" => Tr.SayiKisa(x, 4),
            "tarih" or "zaman" => Tr.TarihSaatBicim(x),
            _ => Cevir.Metin(x),
        };
    }

    static UIElement Icerik(object? r) => r as UIElement ?? Ui.Yazi(Cevir.Metin(r));

    /// <summary>The dashboard: the registered panels in slot order.</summary>
    internal static UIElement Pano(Uygulama app)
    {
        var paneller = new List<UIElement>();
        foreach (var (_, panel) in app.Davranis.Panolar)
        {
            try { paneller.Add(Ui.Kart(Icerik(panel(app)))); }
            catch (Hata e) { paneller.Add(Ui.Uyari(e.Message, "hata")); }
        }
        return Baslikli("Pano", app.Ayar("firma_adi"), [],
            paneller.Count == 0 ? Ui.Bos("Panoda gösterilecek bir şey yok.", "pano") : Ui.Dikey(16, paneller.ToArray()));
    }

    /// <summary>A page or report drawn with its context; a SayfaIcerigi brings its own title and buttons.</summary>
    internal static UIElement Sayfa(Uygulama app, string baslik, Func<Uygulama, SayfaBaglami, object> f, SayfaBaglami b)
    {
        object? r;
        try { r = f(app, b); }
        catch (Hata e) { r = Ui.Uyari(e.Message, "hata"); }
        return r is SayfaIcerigi s ? Baslikli(s.Baslik ?? baslik, s.AltBaslik, s.Aksiyonlar, s.Icerik) : Baslikli(baslik, null, [], Icerik(r));
    }

    /// <summary>
    /// The entity list: its ListeKosul filter and the given one, the catalogue's columns with the
    /// virtual values, the row colours; a row opens the card, "Yeni" the form.
    /// </summary>
    internal static UIElement Liste(Uygulama app, string varlik, Dictionary<string, object?> suzgec)
    {
        var v = app.Varlik(varlik);
        var kosul = new Kosul();
        if (app.Davranis.ListeKosullari.TryGetValue(varlik, out var lk) && lk(app) is { } ek)
            foreach (var (a, d) in ek) kosul[a] = d;
        foreach (var (a, d) in suzgec) kosul[a] = d;
        var kayitlar = app.Listele(varlik, kosul, "id DESC", 500);
        foreach (var k in kayitlar) app.SanalEkle(varlik, k);

        var sutunlar = v.Sutunlar;
        var basliklar = sutunlar.Select(s => new TabloSutunu(Etiket(v, s),
            v.Alanlar.TryGetValue(s, out var a) ? a.Tur is "tam" or "ondalik" : kayitlar.Any(k => k[s] is decimal or long or int))).ToList();
        var satirlar = kayitlar.Select(k => sutunlar.Select(s => (object?)Deger(app, varlik, v.Alanlar.GetValueOrDefault(s), k[s])).ToArray()).ToList();
        var renk = app.Davranis.SatirRenkleri.GetValueOrDefault(varlik);
        var govde = Ui.TabloYap(basliklar, satirlar, null, i => Gezgin.Ac(varlik, kayitlar[i].Id), "Kayıt yok.", true, true,
            renk is null ? null : i => renk(kayitlar[i], app));

        var aksiyonlar = new List<UIElement>();
        if (app.Kimlik.Izin(varlik, "yaz"))
            aksiyonlar.Add(Ui.Buton("Yeni", "ana", "ekle", () => { if (Gezgin.YeniKayit(varlik, suzgec) is { } id) Gezgin.Ac(varlik, id); }));
        return Baslikli(v.Baslik, kayitlar.Count + " kayıt", aksiyonlar, Ui.Kart(govde));
    }

    /// <summary>
    /// The record card: fields, virtual values, lines, the detail panels; documents to print, the
    /// record actions, edit and delete.
    /// </summary>
    internal static UIElement Kart(Uygulama app, string varlik, long id)
    {
        var v = app.Varlik(varlik);
        if (app.Bul(varlik, id) is not { } k) return Baslikli(v.Baslik, null, [], Ui.Uyari("Kayıt bulunamadı.", "uyari"));
        app.SanalEkle(varlik, k);
        var d = app.Davranis;

        var alanlar = v.Alanlar.Values.Select(a => new KeyValuePair<string, object?>(Etiket(v, a.Ad), Deger(app, varlik, a, k[a.Ad])))
            .Concat(d.Sanallar.GetValueOrDefault(varlik, []).Select(s => new KeyValuePair<string, object?>(Etiket(v, s.Alan), Deger(app, varlik, null, k[s.Alan]))));
        var govde = Ui.Dikey(16, Ui.Kart(Ui.TanimListesi(alanlar, 2)));
        if (v.Kalemler is { } ka)
        {
            var satirlar = app.Kalemler(varlik, id).Select(r => ka.Values.Select(a => (object?)Deger(app, varlik, a, r[a.Ad])).ToArray()).ToList();
            govde.Children.Add(Ui.Kart(Ui.GenisTablo(Ui.Tablo(ka.Values.Select(a => new TabloSutunu(Etiket(v, a.Ad), a.Tur is "tam" or "ondalik")).ToList(),
                satirlar, bosYazi: "Kalem yok."), ka.Count * 110), "Kalemler"));
        }
        foreach (var ek in d.DetayEkleri.GetValueOrDefault(varlik, []))
        {
            try { if (ek(k, app) is UIElement e) govde.Children.Add(Ui.Kart(e)); }
            catch (Hata h) { govde.Children.Add(Ui.Uyari(h.Message, "hata")); }
        }

        var aksiyonlar = new List<UIElement>();
        for (var i = 0; i < v.Islemler.Count; i++)
        {
            var eylem = v.Islemler[i];
            var acik = !(d.IslemKosullari.TryGetValue(varlik, out var ik) && ik.TryGetValue(i, out var f)) || f(k, app);
            var b = Ui.Buton(eylem.Ad, "ana", "islem", () => Gezgin.SayfaAc(eylem.Sayfa, new SayfaBaglami(null, varlik, id), eylem.Ad, false));
            b.IsEnabled = acik;
            aksiyonlar.Add(b);
        }
        foreach (var belge in v.Belgeler)
            if (!d.BelgeKosullari.TryGetValue(belge.Ad, out var bk) || bk(k, app))
                aksiyonlar.Add(Ui.Buton(belge.Baslik, "ikincil", "yazdir", () => Gezgin.Yazdir(varlik, id, belge.Ad)));
        if (app.Kimlik.Izin(varlik, "yaz"))
            aksiyonlar.Add(Ui.Buton("Düzenle", "ikincil", "duzenle", () => KayitFormu.Ac(app, varlik, id, null)));
        if (app.Kimlik.Izin(varlik, "sil"))
            aksiyonlar.Add(Ui.Buton("Sil", "hayalet", "sil", () =>
            {
                if (MessageBox.Show("Bu kayıt silinsin mi?", v.Baslik, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
                if (!KayitIslemleri.Dene(app, () => app.Sil(varlik, id))) return;
                app.Bildir("basari", "Kayıt silindi.");
                Gezgin.Liste(varlik);
            }));
        var ad = app.GorunumAdi(varlik, id);
        return Baslikli(v.Baslik + ": " + (ad.Length > 0 ? ad : "#" + id), null, aksiyonlar, govde);
    }

    /// <summary>Firm settings: the firm name and the catalogue's sector settings (empty: the default).</summary>
    internal static UIElement Ayarlar(Uygulama app)
    {
        var firma = Ui.Metin("Firma adı", app.Ayar("firma_adi"));
        var kutular = app.Katalog.Ayarlar.Values.Select(a => (a.Ad, Kutu: Ui.Metin(a.Etiket.Length > 0 ? a.Etiket : a.Ad,
            app.Ayar("sektor_" + a.Ad), "Varsayılan: " + a.Varsayilan))).ToList();
        var yonetici = app.Kimlik.Rol == "yonetici";
        var kaydet = Ui.Buton("Kaydet", "ana", "kaydet", () =>
        {
            app.AyarYaz("firma_adi", firma.Deger.Trim());
            foreach (var (ad, kutu) in kutular) app.AyarYaz("sektor_" + ad, kutu.Deger.Trim() is { Length: > 0 } x ? x : null);
            app.Bildir("basari", "Ayarlar kaydedildi.");
            KayitIslemleri.Duyur("sistem_ayar", 0);
        });
        kaydet.IsEnabled = yonetici;
        var form = Ui.Form([(firma, AlanGenisligi.Tam), .. kutular.Select(x => ((UIElement)x.Kutu, AlanGenisligi.Yarim))]);
        return Baslikli("Firma ayarları", yonetici ? "Boş bırakılan ayar varsayılan değerini alır." : "Ayarları yalnız yönetici değiştirebilir.",
            [kaydet], Ui.Kart(form));
    }
}
