/*
 * Prices gold by gram and purity (milyem), keeps exchange rates derived from the HAS rate, labels
 * barcoded pieces, counts stock, sums cash-box and customer balances, and seeds base rows from an
 * embedded JSON catalogue. Most public methods take the record being saved, its stored previous
 * version (null when new) and the Uygulama, and then fill derived fields, check with Dogrula or
 * throw Hata. The SilOnce methods get a record about to be deleted and either refuse with Hata or
 * remove rows that depend on it. Saving HAS makes KurSonra re-save every has-based rate, and
 * KurOnce derives those rates' prices from the HAS prices stored at that moment. Customer
 * movements made through a cash box are mirrored into kasa_hareket and linked back by
 * cari_hareket_id.
 */
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using CY.Veri;

namespace HasDefter;

// Hd: shared helpers, the catalogue, purities, rates, products and stock, cash boxes and
// customer accounts.
public static partial class Hd
{
    /// <summary>
    /// Invariant culture keeps barcode digits and the parsed HAS update time independent of the
    /// machine's locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Option passed to the Kaydet calls these helpers make themselves, for rows they derive or
    /// seed.
    /// </summary>
    static readonly KaydetSecenek Sessiz = KaydetSecenek.SessizSecenek;

    // ---------- small shared helpers ----------

    /// <summary>Text or number → decimal, read as Cevir.Ondalik reads it (a comma is the Turkish decimal comma); empty or invalid → 0.</summary>
    public static decimal Sayi(object? x) => Cevir.Ondalik(x);
    public static string Metin(object? x) => Cevir.Metin(x);
    /// <summary>
    /// Half-way values round away from zero, so 2.5 becomes 3 and -2.5 becomes -3, unlike the
    /// default banker's rounding of Math.Round.
    /// </summary>
    public static decimal Yuvarla(decimal x, int basamak) => Math.Round(x, basamak, MidpointRounding.AwayFromZero);
    public static string Gram(decimal gram, int basamak = 3) => Tr.SayiBicim(gram, basamak) + " g";
    /// <summary>
    /// Keeps the first ten characters, the date part of a 'yyyy-MM-dd HH:mm:ss' value; text of ten
    /// characters or fewer is returned whole.
    /// </summary>
    public static string Gun(object? tarihSaat) => Metin(tarihSaat) is { Length: > 10 } s ? s[..10] : Metin(tarihSaat);

    /// <summary>
    /// Units other than g, adet, USD and EUR, TL included, fall back to money formatting.
    /// </summary>
    public static string MiktarBicim(decimal miktar, string birim) => birim switch
    {
        "g" => Gram(miktar),
        "adet" => Tr.SayiBicim(miktar, 0) + " adet",
        "USD" => Tr.SayiBicim(miktar) + " $",
        "EUR" => Tr.SayiBicim(miktar) + " €",
        _ => Tr.ParaBicim(miktar),
    };

    /// <summary>A wa.me link for a Turkish mobile number (05xx…, 5xx…, +905xx…), else null.</summary>
    public static string? Wa(string telefon, string mesaj)
    {
        // Strips every non-digit, so spaces, dashes, brackets and a leading plus do not matter; a
        // null number becomes empty.
        var rakamlar = new string((telefon ?? "").Where(char.IsDigit).ToArray());
        // Reduces the number to its ten national digits: '+90 5xx…' gives 12 digits starting with
        // 90 and '05xx…' gives 11 starting with 0; other lengths are left as they are and fail the
        // check below.
        if (rakamlar.Length == 12 && rakamlar.StartsWith("90")) rakamlar = rakamlar[2..];
        else if (rakamlar.Length == 11 && rakamlar.StartsWith('0')) rakamlar = rakamlar[1..];
        // Only ten digits starting with 5 give a link, with the message percent-encoded for the
        // query string; anything else returns null.
        return rakamlar.Length == 10 && rakamlar[0] == '5' ? "https://wa.me/90" + rakamlar + "?text=" + Uri.EscapeDataString(mesaj) : null;
    }

    /// <summary>
    /// Role comparison is exact and case-sensitive.
    /// </summary>
    public static bool Yetkili(Uygulama app) => app.Kimlik.Rol == "yonetici";
    /// <summary>
    /// Profit figures are open to the muhasebe role as well as yonetici.
    /// </summary>
    public static bool KarGorur(Uygulama app) => app.Kimlik.Rol is "yonetici" or "muhasebe";

    // ---------- catalogue ----------

    /// <summary>Loads the embedded catalogue and inserts the base rows that are missing (safe to run twice).</summary>
    public static void KatalogYukle(Uygulama app)
    {
        // The catalogue is an embedded resource of this assembly; when it is missing, Hata is
        // thrown instead of loading nothing.
        using var akis = typeof(Hd).Assembly.GetManifestResourceStream("HasDefter.katalog.json")
            ?? throw new Hata("Katalog dosyası bulunamadı.");
        string json = new StreamReader(akis).ReadToEnd();
        // The app receives the whole JSON first; only its temel section is read here for seed
        // rows.
        app.KatalogYukle(json);
        var temel = JsonNode.Parse(json)?["temel"];
        // Without a temel section nothing is seeded.
        if (temel is null) return;
        // All seed inserts run inside one app.Db.Islem call.
        app.Db.Islem(() =>
        {
            // Purities are matched by milyem, so a second run inserts only milyems not yet stored.
            foreach (var a in Satirlar(temel["ayar_tanim"]))
                if (app.Say("ayar_tanim", new Kosul { ["milyem"] = a["milyem"] }) == 0) app.Kaydet("ayar_tanim", a, s: Sessiz);
            // Rates are matched by symbol and inserted only when no row has it.
            foreach (var k in Satirlar(temel["kur"]))
                if (Kur(app, k.Metin("sembol")) is null) app.Kaydet("kur", k, s: Sessiz);
            foreach (var k in Satirlar(temel["kasa"]))
            {
                // Boxes are matched by kind, and boxes that name a purity are matched by kind and
                // purity together.
                var kosul = new Kosul { ["cins"] = k["cins"] };
                // A catalogue box names its purity by milyem; that key is removed and replaced by
                // the lowest ayar_tanim id with that milyem, and the same id joins the match
                // condition, so the purity loop above must run first.
                if (k.Remove("milyem", out var milyem))
                    kosul["ayar_id"] = k["ayar_id"] = app.Db.DegerTam("SELECT `id` FROM `ayar_tanim` WHERE `milyem` = ? ORDER BY `id` LIMIT 1", milyem);
                // A box without an opening balance is stored with 0.
                k["acilis_bakiye"] ??= 0;
                if (app.Say("kasa", kosul) == 0) app.Kaydet("kasa", k, s: Sessiz);
            }
        });
    }

    /// <summary>
    /// Turns a JSON array of objects into Kayit rows; a missing or non-array node yields no rows.
    /// </summary>
    static IEnumerable<Kayit> Satirlar(JsonNode? dizi)
    {
        if (dizi is not JsonArray liste) yield break;
        foreach (var o in liste)
        {
            var k = new Kayit();
            // Strings stay strings and numbers become decimal; booleans, nested objects, arrays
            // and JSON null all become null.
            foreach (var (ad, d) in o!.AsObject())
                k[ad] = d?.GetValueKind() switch
                {
                    JsonValueKind.String => d.GetValue<string>(),
                    JsonValueKind.Number => d.GetValue<decimal>(),
                    _ => null,
                };
            yield return k;
        }
    }

    // ---------- purities and rates ----------

    public static void AyarOnce(Kayit a, Kayit? eski, Uygulama app)
    {
        // A purity with no scrap-buy milyem buys scrap at its own milyem.
        if (Cevir.Bos(a["hurda_alis_milyem"])) a["hurda_alis_milyem"] = a.Tam("milyem");
    }

    /// <summary>Derives the raw prices of a has-based symbol from HAS, applies the spreads, stamps the time.</summary>
    public static void KurOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Trimming and upper-casing let lookups by 'HAS', 'USD' and the like find symbols typed
        // with stray spaces or lower case.
        k["sembol"] = k.Metin("sembol").Trim().ToUpperInvariant();
        // Raw prices of a has-based symbol are overwritten with has_karsiligi times the HAS buy
        // and sell prices: has_karsiligi 1.75 and HAS buy 2500 give ham_alis 4375.0000. With no
        // HAS row both become 0.
        if (k.Metin("kaynak") == "has_bazli")
        {
            decimal hk = k.Ondalik("has_karsiligi");
            k["ham_alis"] = Yuvarla(hk * KurFiyat(app, "HAS", "alis"), 4);
            k["ham_satis"] = Yuvarla(hk * KurFiyat(app, "HAS", "satis"), 4);
        }
        // Spreads are percentages unless makas_tipi is 'tutar', in which case they are fixed
        // amounts.
        decimal ha = k.Ondalik("ham_alis"), hs = k.Ondalik("ham_satis"), am = k.Ondalik("alis_makas"), sm = k.Ondalik("satis_makas");
        bool tutar = k.Metin("makas_tipi") == "tutar";
        // The buy price is lowered and the sell price raised, neither below 0: raw 100 with 2
        // percent gives buy 98 and sell 102; with tutar and 3 it gives buy 97 and sell 103.
        k["alis_fiyat"] = Yuvarla(Math.Max(0, tutar ? ha - am : ha * (1 - am / 100)), 4);
        k["satis_fiyat"] = Yuvarla(Math.Max(0, tutar ? hs + sm : hs * (1 + sm / 100)), 4);
        // A symbol without any price has not been entered yet, so it carries no update time.
        k["son_guncelleme"] = ha > 0 || hs > 0 ? Tr.Simdi() : null;
    }

    /// <summary>After HAS changes, every has-based symbol is saved again so its prices follow.</summary>
    public static void KurSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Only a change to HAS cascades to other rates.
        if (k.Metin("sembol") != "HAS") return;
        // An update that leaves both final HAS prices unchanged skips the cascade; a newly
        // inserted HAS always cascades.
        if (eski != null && eski.Ondalik("alis_fiyat") == k.Ondalik("alis_fiyat") && eski.Ondalik("satis_fiyat") == k.Ondalik("satis_fiyat")) return;
        // Each has-based rate is saved by its id with an empty Kayit, so the caller changes no
        // field.
        foreach (var t in app.Listele("kur", new Kosul { ["kaynak"] = "has_bazli" }))
            app.Kaydet("kur", new Kayit(), t.Id, null, Sessiz);
    }

    public static void KurSilOnce(Kayit k, Uygulama app)
    {
        // Without HAS, KurFiyat returns 0 and every has-based rate would derive zero raw prices.
        if (k.Metin("sembol") == "HAS") throw new Hata("HAS kuru silinemez: diğer fiyatlar ondan türetilir.");
        // A rate used by any product definition is kept as well.
        if (app.Say("urun_tanim", new Kosul { ["kur_id"] = k.Id }) > 0)
            throw new Hata($"{k.Metin("sembol")} kuru bir ürün tanımında kullanılıyor; silinemez.");
    }

    /// <summary>
    /// When several rows share a symbol the lowest id wins; null when none has it.
    /// </summary>
    public static Kayit? Kur(Uygulama app, string sembol) =>
        app.Listele("kur", new Kosul { ["sembol"] = sembol }, "id ASC", 1).FirstOrDefault();

    /// <summary>
    /// Any direction other than 'alis' reads the sell price; a missing symbol gives 0, which makes
    /// UrunOnce skip relabelling and has-based rates fall to 0.
    /// </summary>
    public static decimal KurFiyat(Uygulama app, string sembol, string yon) =>
        Kur(app, sembol)?.Ondalik(yon == "alis" ? "alis_fiyat" : "satis_fiyat") ?? 0;

    /// <summary>Minutes since HAS was updated; null when HAS is missing or was never entered.</summary>
    public static long? KurYasiDk(Uygulama app)
    {
        var zaman = Kur(app, "HAS")?.Metin("son_guncelleme");
        // Only the exact 'yyyy-MM-dd HH:mm:ss' form parses; null, empty or differently shaped text
        // gives null instead of an age.
        if (!DateTime.TryParseExact(zaman, "yyyy-MM-dd HH:mm:ss", Inv, DateTimeStyles.None, out var t)) return null;
        // Whole minutes, truncated, so 90.9 minutes reads as 90; a stamp in the future counts as
        // 0.
        return Math.Max(0, (long)(Saat.Simdi - t).TotalMinutes);
    }

    /// <summary>
    /// HAS is stale when its age is unknown or above kur_gecerlilik_dk (default 120): an age of 121
    /// is stale, 120 is not.
    /// </summary>
    public static bool KurBayat(Uygulama app) =>
        KurYasiDk(app) is not { } dk || dk > Sayi(app.SektorAyar("kur_gecerlilik_dk", 120));

    /// <summary>Pure gold price per gram from the ounce price: ons × USD/TL ÷ 31.1035.</summary>
    public static decimal OnsGram(decimal ons, decimal usdTl) => Yuvarla(ons * usdTl / 31.1035m, 2);

    // ---------- products and stock ----------

    public static readonly string[] Satilabilir = ["vitrinde", "stokta"];

    /// <summary>One barcoded piece: defaults, grams, barcode, entry date and label price.</summary>
    public static void UrunOnce(Kayit u, Kayit? eski, Uygulama app)
    {
        // Each field is filled only when empty, in dependency order: purity from the definition,
        // milyem from the purity, sale milyem from the definition or else the milyem, cost milyem
        // from the milyem.
        var tanim = Cevir.Bos(u["urun_tanim_id"]) ? null : app.Bul("urun_tanim", u.Tam("urun_tanim_id"));
        if (Cevir.Bos(u["ayar_id"]) && tanim != null) u["ayar_id"] = tanim["ayar_id"];
        var ayar = Cevir.Bos(u["ayar_id"]) ? null : app.Bul("ayar_tanim", u.Tam("ayar_id"));
        if (Cevir.Bos(u["milyem"])) u["milyem"] = ayar?.Tam("milyem") ?? 0;
        if (Cevir.Bos(u["satis_milyem"])) u["satis_milyem"] = Cevir.Bos(tanim?["satis_milyem"]) ? u.Tam("milyem") : tanim!.Tam("satis_milyem");
        if (Cevir.Bos(u["maliyet_milyem"])) u["maliyet_milyem"] = u.Tam("milyem");
        // Labour comes from the definition only when it is null or empty text, and is 0 without a
        // definition.
        if (u["iscilik_tl"] is null or "") u["iscilik_tl"] = tanim?.Ondalik("iscilik_tl") ?? 0;
        // Net is gross minus stones and has is net × milyem / 1000: 12.500 g gross, 0.300 g stones
        // and milyem 916 give net 12.200 g and has 11.175 g.
        decimal net = Yuvarla(u.Ondalik("brut_gram") - u.Ondalik("tas_gram"), 3);
        u["net_gram"] = net;
        u["has_gram"] = Yuvarla(net * u.Tam("milyem") / 1000m, 3);
        if (Cevir.Bos(u["giris_tarihi"])) u["giris_tarihi"] = Tr.Bugun();
        // New pieces default to the showcase state.
        if (Cevir.Bos(u["durum"])) u["durum"] = "vitrinde";

        // An empty barcode is generated; a given one must not belong to any other piece, the
        // piece's own stored row excluded (id 0 on insert).
        if (Cevir.Bos(u["barkod"]))
        {
            // The generated number starts one past the largest id and steps up past numbers
            // already taken: largest id 41 gives HD00000042.
            long n = app.Db.DegerTam("SELECT COALESCE(MAX(`id`), 0) FROM `urun`") + 1;
            while (app.Say("urun", new Kosul { ["barkod"] = "HD" + n.ToString("D8", Inv) }) > 0) n++;
            u["barkod"] = "HD" + n.ToString("D8", Inv);
        }
        else app.Dogrula(app.Db.DegerTam("SELECT COUNT(*) FROM `urun` WHERE `barkod` = ? AND `id` <> ?", u.Metin("barkod"), eski?.Id ?? 0) == 0,
            $"{u.Metin("barkod")} barkodu başka bir üründe kullanılıyor.");

        // The label follows the weights, milyem and labour unless the caller gives a price.
        bool fiyatVerildi = eski == null ? !Cevir.Bos(u["etiket_fiyat"]) : u.Ondalik("etiket_fiyat") != eski.Ondalik("etiket_fiyat");
        // Only changes to weights, milyems or labour trigger relabelling; a new piece always
        // counts as changed.
        bool degisti = eski == null || new[] { "brut_gram", "tas_gram", "milyem", "satis_milyem", "iscilik_tl" }
            .Any(a => u.Ondalik(a) != eski.Ondalik(a));
        // With no HAS sell price the label is left untouched.
        decimal hasSatis = KurFiyat(app, "HAS", "satis");
        if (!fiyatVerildi && degisti && hasSatis > 0)
        {
            u["etiket_fiyat"] = EtiketFiyat(app, u, hasSatis);
            u["etiket_tarihi"] = Tr.Simdi();
        }
        else if (fiyatVerildi && Cevir.Bos(u["etiket_tarihi"])) u["etiket_tarihi"] = Tr.Simdi();
    }

    /// <summary>net × sale milyem / 1000 × hasSatis + labour, rounded to 2, then up to the multiple of yuvarlama_tl.</summary>
    public static decimal EtiketFiyat(Uygulama app, Kayit urun, decimal hasSatis)
    {
        // A missing net_gram is rebuilt from gross minus stones, so rows that have not gone
        // through UrunOnce can be priced.
        decimal net = urun["net_gram"] is null or "" ? urun.Ondalik("brut_gram") - urun.Ondalik("tas_gram") : urun.Ondalik("net_gram");
        decimal milyem = Cevir.Bos(urun["satis_milyem"]) ? urun.Ondalik("milyem") : urun.Ondalik("satis_milyem");
        // Example: net 10 g, sale milyem 916 and HAS sell 3000 give 27480.00, plus 500 labour is
        // 27980; yuvarlama_tl 10 leaves 27980, while 100 lifts it to 28000.
        decimal tutar = Yuvarla(net * milyem / 1000m * hasSatis, 2) + urun.Ondalik("iscilik_tl");
        decimal birim = Sayi(app.SektorAyar("yuvarlama_tl", 10));
        // A unit of 0 or less turns the rounding up off.
        return birim > 0 ? Math.Ceiling(tutar / birim) * birim : tutar;
    }

    /// <summary>
    /// Stock of a definition: sellable pieces for "tekil_barkod"; for "adet", opening count + bought − sold
    /// on transactions that are not cancelled, leaving out the lines of transaction haricIslem.
    /// </summary>
    public static decimal TanimStok(Uygulama app, Kayit tanim, long haricIslem)
    {
        // Barcoded definitions count pieces that are vitrinde or stokta; pieces in any other state
        // are left out.
        if (tanim.Metin("takip_tipi") == "tekil_barkod")
            return app.Say("urun", new Kosul { ["urun_tanim_id"] = tanim.Id, ["durum"] = Satilabilir });
        // Buy lines add and lines in every other direction subtract; a null transaction state
        // counts as not cancelled, and haricIslem 0 leaves out no transaction with a positive id.
        return tanim.Ondalik("acilis_adet") + app.Db.DegerOndalik(
            "SELECT COALESCE(SUM(CASE WHEN k.`yon` = 'alis' THEN k.`adet` ELSE -k.`adet` END), 0) FROM `islem_kalem` k " +
            "JOIN `islem` i ON i.`id` = k.`islem_id` WHERE k.`urun_tanim_id` = ? AND COALESCE(i.`durum`, '') <> 'iptal' AND i.`id` <> ?",
            tanim.Id, haricIslem);
    }

    /// <summary>
    /// An unknown definition id gives 0.
    /// </summary>
    public static decimal TanimStok(Uygulama app, long tanimId) =>
        app.Bul("urun_tanim", tanimId) is { } t ? TanimStok(app, t, 0) : 0;

    public static void UrunSilOnce(Kayit u, Uygulama app)
    {
        // A piece named on any transaction line cannot be deleted, whatever that transaction's
        // state.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `islem_kalem` WHERE `urun_id` = ?", u.Id) > 0)
            throw new Hata("Bu parça bir işlemde geçiyor; silinemez.");
    }

    public static void UrunTanimSilOnce(Kayit t, Uygulama app)
    {
        // Definitions with pieces or transaction lines are kept so stock and history stay
        // resolvable.
        if (app.Say("urun", new Kosul { ["urun_tanim_id"] = t.Id }) > 0
            || app.Db.DegerTam("SELECT COUNT(*) FROM `islem_kalem` WHERE `urun_tanim_id` = ?", t.Id) > 0)
            throw new Hata("Bu tanımın ürünleri veya işlem satırları var; silinemez.");
    }

    // ---------- cash boxes ----------

    /// <summary>The id of the box of that kind (a scrap box also by purity); Hata when there is none.</summary>
    public static long KasaBul(Uygulama app, string cins, long ayarId = 0)
    {
        // The lowest id of that kind wins and ayarId 0 ignores purity; a result of 0 is treated as
        // no box and becomes Hata.
        long id = ayarId != 0
            ? app.Db.DegerTam("SELECT `id` FROM `kasa` WHERE `cins` = ? AND `ayar_id` = ? ORDER BY `id` LIMIT 1", cins, ayarId)
            : app.Db.DegerTam("SELECT `id` FROM `kasa` WHERE `cins` = ? ORDER BY `id` LIMIT 1", cins);
        return id != 0 ? id : throw new Hata($"{cins} kasası tanımlı değil.");
    }

    /// <summary>Opening balance + in − out up to sonZaman ('yyyy-MM-dd HH:mm:ss', optional).</summary>
    public static decimal KasaBakiye(Uygulama app, Kayit kasa, string? sonZaman = null)
    {
        // Movements in direction 'giris' add and every other direction subtracts.
        const string sql = "SELECT COALESCE(SUM(CASE WHEN `yon` = 'giris' THEN `miktar` ELSE -`miktar` END), 0) FROM `kasa_hareket` WHERE `kasa_id` = ?";
        // The cutoff is inclusive; SistemKalemleri passes the date with 23:59:59 to take in the
        // whole day.
        decimal hareket = sonZaman is null
            ? app.Db.DegerOndalik(sql, kasa.Id)
            : app.Db.DegerOndalik(sql + " AND `tarih_saat` <= ?", kasa.Id, sonZaman);
        return Yuvarla(kasa.Ondalik("acilis_bakiye") + hareket, 4);
    }

    /// <summary>
    /// An unknown box id gives 0.
    /// </summary>
    public static decimal KasaBakiye(Uygulama app, long kasaId, string? sonZaman = null) =>
        app.Bul("kasa", kasaId) is { } k ? KasaBakiye(app, k, sonZaman) : 0;

    /// <summary>
    /// HAS and scrap boxes hold grams; every other kind, TL included, holds lira.
    /// </summary>
    public static string KasaBirim(string cins) => cins switch
    {
        "USD" => "USD",
        "EUR" => "EUR",
        "HAS" or "hurda" => "g",
        _ => "TL",
    };

    public static void KasaSilOnce(Kayit k, Uygulama app)
    {
        // A box with movements is kept, since its balance is built from them.
        if (app.Say("kasa_hareket", new Kosul { ["kasa_id"] = k.Id }) > 0)
            throw new Hata("Hareketi olan kasa silinemez.");
    }

    public static void KasaHareketOnce(Kayit h, Kayit? eski, Uygulama app)
    {
        // Amounts are always positive; only the direction gives the sign in KasaBakiye.
        app.Dogrula(h.Ondalik("miktar") > 0, "Miktar sıfırdan büyük olmalı.");
        app.Dogrula(h.Metin("yon") is "giris" or "cikis", "Yön giriş ya da çıkış olmalı.");
        if (Cevir.Bos(h["tarih_saat"])) h["tarih_saat"] = Tr.Simdi();
    }

    public static void KasaHareketSilOnce(Kayit h, Uygulama app)
    {
        // Linked movements belong to their source and are removed through it: CariSonra and
        // CariSilOnce delete the ones a customer movement owns.
        if (!Cevir.Bos(h["islem_id"])) throw new Hata("Bu kasa hareketi bir tezgah işleminden doğdu; işlemi iptal edin.");
        if (!Cevir.Bos(h["cari_hareket_id"])) throw new Hata("Bu kasa hareketi bir cari hareketten doğdu; cari hareketi silin ya da değiştirin.");
    }

    // ---------- customer accounts ----------

    public static readonly string[] CariCinsleri = ["TL", "USD", "EUR", "HAS"];

    /// <summary>Account movement type → display name. The first four are debits, the rest credits.</summary>
    public static readonly Dictionary<string, string> CariTur = new()
    {
        ["devir_borc"] = "Devir (borç)",
        ["odeme"] = "Ödeme",
        ["islem_borc"] = "İşlem kalanı (borç)",
        ["atolye_fire"] = "Atölye firesi",
        ["devir_alacak"] = "Devir (alacak)",
        ["tahsilat"] = "Tahsilat",
        ["mal_alimi"] = "Mal alımı",
        ["islem_alacak"] = "İşlem kalanı (alacak)",
        ["atolye_fire_iade"] = "Atölye fire iadesi",
        ["atolye_iscilik"] = "Atölye işçiliği",
    };

    /// <summary>
    /// Decides whether CariOnce books the amount as debit or credit; the keys are the first four
    /// entries of CariTur.
    /// </summary>
    static readonly HashSet<string> BorcTurleri = ["devir_borc", "odeme", "islem_borc", "atolye_fire"];

    /// <summary>Balance per kind (debit − credit); positive: the customer owes us.</summary>
    public static Dictionary<string, decimal> CariBakiye(Uygulama app, long musteriId)
    {
        // Every kind starts at 0 so all four show up even with no movements; a stored kind outside
        // CariCinsleri is added under its own key.
        var bakiye = CariCinsleri.ToDictionary(c => c, _ => 0m);
        // Debit minus credit per kind: 1000 TL debit and 400 TL credit give TL 600, so the
        // customer owes 600.
        foreach (var r in app.Db.Satirlar("SELECT `cins`, COALESCE(SUM(`borc`), 0) - COALESCE(SUM(`alacak`), 0) AS `b` FROM `cari_hareket` WHERE `musteri_id` = ? GROUP BY `cins`", musteriId))
            bakiye[r.Metin("cins")] = Yuvarla(r.Ondalik("b"), 4);
        return bakiye;
    }

    /// <summary>The TL value of a balance: USD, EUR and HAS at the current buy rates.</summary>
    public static decimal CariTlKarsilik(Uygulama app, Dictionary<string, decimal> bakiye)
    {
        // TL is taken as is and the others at their buy rate, so 2 g HAS at HAS buy 3000 adds
        // 6000; a missing rate converts to 0.
        decimal tl = bakiye.GetValueOrDefault("TL");
        foreach (var c in new[] { "USD", "EUR", "HAS" })
            if (bakiye.GetValueOrDefault(c) is var m && m != 0) tl += m * KurFiyat(app, c, "alis");
        return Yuvarla(tl, 2);
    }

    public static void CariOnce(Kayit h, Kayit? eski, Uygulama app)
    {
        string tur = h.Metin("tur");
        app.Dogrula(CariTur.ContainsKey(tur), "Hareket türünü seçin.");
        if (Cevir.Bos(h["cins"])) h["cins"] = "TL";
        app.Dogrula(CariCinsleri.Contains(h.Metin("cins")), "Cins TL, USD, EUR ya da HAS olmalı.");
        // The amount goes to exactly one of borc and alacak, the other set to 0, so changing the
        // type moves it across: odeme is a debit, tahsilat a credit.
        decimal miktar = h.Ondalik("miktar");
        bool borc = BorcTurleri.Contains(tur);
        h["borc"] = borc ? miktar : 0m;
        h["alacak"] = borc ? 0m : miktar;
        if (Cevir.Bos(h["tarih"])) h["tarih"] = Tr.Bugun();
    }

    /// <summary>A collection or payment through a box writes (and keeps in step) its cash movement.</summary>
    public static void CariSonra(Kayit h, Kayit? eski, Uygulama app)
    {
        // The cash movement already linked to this account movement (lowest id) is updated in
        // place instead of adding another one.
        long? mevcut = app.Listele("kasa_hareket", new Kosul { ["cari_hareket_id"] = h.Id }, "id ASC", 1).FirstOrDefault()?.Id;
        string tur = h.Metin("tur");
        // Only a tahsilat or odeme with a box and a positive amount keeps a cash movement;
        // changing the type, clearing the box or zeroing the amount deletes the existing one.
        if (tur is not ("tahsilat" or "odeme") || Cevir.Bos(h["kasa_id"]) || h.Ondalik("miktar") <= 0)
        {
            if (mevcut is { } m) app.Db.Calistir("DELETE FROM `kasa_hareket` WHERE `id` = ?", m);
            return;
        }
        // A movement dated today gets the current time; any other date is placed at noon of that
        // day.
        string tarih = Gun(h["tarih"]);
        // A collection is money into the box and a payment money out; odeme_turu keeps the account
        // type.
        var k = new Kayit
        {
            ["kasa_id"] = h.Tam("kasa_id"),
            ["yon"] = tur == "tahsilat" ? "giris" : "cikis",
            ["odeme_turu"] = tur,
            ["miktar"] = h.Ondalik("miktar"),
            ["tarih_saat"] = tarih == Tr.Bugun() ? Tr.Simdi() : tarih + " 12:00:00",
            ["aciklama"] = CariTur[tur] + ": " + app.GorunumAdi("musteri", h.Tam("musteri_id"))
                + (Cevir.Bos(h["aciklama"]) ? "" : " — " + h.Metin("aciklama")),
            ["cari_hareket_id"] = h.Id,
        };
        // The existing id is passed so the linked row is updated rather than duplicated; it is
        // null when there is none yet.
        app.Kaydet("kasa_hareket", k, mevcut, null, Sessiz);
    }

    public static void CariSilOnce(Kayit h, Uygulama app)
    {
        // Movements from a counter transaction or a workshop order are managed there; a
        // hand-entered one is deleted together with its linked cash movement.
        if (!Cevir.Bos(h["islem_id"])) throw new Hata("Bu hareket bir tezgah işleminden doğdu; işlemi iptal edin.");
        if (!Cevir.Bos(h["is_emri_id"])) throw new Hata("Bu hareket bir iş emrinden doğdu; iş emri üzerinden değiştirin.");
        app.Db.Calistir("DELETE FROM `kasa_hareket` WHERE `cari_hareket_id` = ?", h.Id);
    }
}
