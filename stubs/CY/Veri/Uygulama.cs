// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had:
// the application's data side: the catalogue and its tables, lists, the saving pipeline with the
// sector's hooks, settings and users.
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CY.Arayuz;

namespace CY.Veri;

public sealed class Uygulama
{
    static readonly Regex AdDeseni = new("^[a-z0-9_]+$");
    static readonly string[] Isleclar = ["=", "!=", "<=", ">="];
    readonly Dictionary<string, HashSet<string>> sutunlar = new();

    public Uygulama(string dbYolu)
    {
        Db = new Db(dbYolu);
        Klasor = Path.GetDirectoryName(Path.GetFullPath(dbYolu)) ?? ".";
        Kimlik = new Kimlik(this);
        Db.Calistir("CREATE TABLE IF NOT EXISTS `kullanici` (`id` INTEGER PRIMARY KEY, `ad` TEXT, `eposta` TEXT UNIQUE, " +
            "`parola_hash` TEXT, `tuz` TEXT, `rol` TEXT, `aktif` INTEGER DEFAULT 1)");
        Db.Calistir("CREATE TABLE IF NOT EXISTS `sistem_ayar` (`anahtar` TEXT PRIMARY KEY, `deger` TEXT)");
    }

    /// <summary>The folder of the database file (documents go under it).</summary>
    public string Klasor { get; }
    public Davranis Davranis { get; } = new();
    public Katalog Katalog { get; private set; } = new();
    public Db Db { get; }
    public Kimlik Kimlik { get; }

    /// <summary>(tur, mesaj); tur is "uyari", "hata" or "basari".</summary>
    public event Action<string, string>? Bildirim;

    public void Bildir(string tur, string mesaj)
    {
        if (Bildirim is null) Console.WriteLine($"[{tur}] {mesaj}");
        else Bildirim(tur, mesaj);
    }

    public void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new Hata(mesaj);
    }

    // ---- catalogue and tables ----

    /// <summary>Reads the catalogue and creates the missing tables and columns (safe to run again).</summary>
    public void KatalogYukle(string json)
    {
        Katalog = Katalog.Coz(json);
        sutunlar.Clear();
        Db.Islem(() =>
        {
            foreach (var v in Katalog.Varliklar.Values)
            {
                TabloKur(v.Ad, v.Alanlar.Values, null);
                if (v.Kalemler is not null) TabloKur(v.KalemTablosu, v.Kalemler.Values, v.UstAnahtar);
            }
        });
        sutunlar.Clear();
    }

    void TabloKur(string tablo, IEnumerable<Alan> alanlar, string? ust)
    {
        AdDogrula(tablo);
        Db.Calistir($"CREATE TABLE IF NOT EXISTS `{tablo}` (`id` INTEGER PRIMARY KEY)");
        var mevcut = Sutunlar(tablo);
        var eklenecek = alanlar.Select(a => (a.Ad, Tur: Tip(a.Tur))).ToList();
        if (ust is not null) eklenecek.Insert(0, (ust, "INTEGER"));
        foreach (var (ad, tur) in eklenecek)
        {
            if (ad == "id" || mevcut.Contains(ad)) continue;
            AdDogrula(ad);
            Db.Calistir($"ALTER TABLE `{tablo}` ADD COLUMN `{ad}` {tur}");
            mevcut.Add(ad);
        }
        if (ust is not null) Db.Calistir($"CREATE INDEX IF NOT EXISTS `ix_{tablo}` ON `{tablo}` (`{ust}`)");
    }

    static string Tip(string tur) => tur switch
    {
        "tam" or "onay" or "ref" => "INTEGER",
        "ondalik" => "NUMERIC",
        _ => "TEXT",
    };

    HashSet<string> Sutunlar(string tablo)
    {
        if (sutunlar.TryGetValue(tablo, out var s)) return s;
        s = Db.Satirlar($"PRAGMA table_info(`{tablo}`)").Select(r => r.Metin("name")).ToHashSet();
        if (s.Count > 0) sutunlar[tablo] = s;
        return s;
    }

    static void AdDogrula(string ad)
    {
        if (!AdDeseni.IsMatch(ad)) throw new Hata("Geçersiz ad: " + ad);
    }

    public CY.Veri.Varlik Varlik(string ad) =>
        Katalog.Varliklar.TryGetValue(ad, out var v) ? v : throw new Hata("Bilinmeyen varlık: " + ad);

    // ---- reading ----

    public List<Kayit> Listele(string varlik, Kosul? kosul = null, string? sira = null, int? limit = null, int ofset = 0)
    {
        AdDogrula(varlik);
        var p = new List<object?>();
        string sql = $"SELECT * FROM `{varlik}`" + KosulSql(kosul, p) + " ORDER BY " + Sira(sira);
        if (limit is not null)
        {
            sql += " LIMIT ?";
            p.Add(limit);
        }
        return Db.Satirlar(sql, p.ToArray());
    }

    public int Say(string varlik, Kosul? kosul = null)
    {
        AdDogrula(varlik);
        var p = new List<object?>();
        return (int)Db.DegerTam($"SELECT COUNT(*) FROM `{varlik}`" + KosulSql(kosul, p), p.ToArray());
    }

    string KosulSql(Kosul? kosul, List<object?> p)
    {
        if (kosul is null || kosul.Count == 0) return "";
        var parcalar = new List<string>();
        foreach (var (anahtar, ham) in kosul)
        {
            var bol = anahtar.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            string alan = bol[0], islec = bol.Length > 1 ? bol[1] : "=";
            AdDogrula(alan);
            if (!Isleclar.Contains(islec)) throw new Hata("Geçersiz koşul: " + anahtar);
            object? deger = ham is ":kullanici" ? Kimlik.Kullanici?.Id ?? 0L : ham;
            if (deger is IEnumerable liste and not string)
            {
                var ogeler = liste.Cast<object?>().ToList();
                parcalar.Add($"`{alan}` IN (" + string.Join(", ", ogeler.Select(_ => "?")) + ")");
                p.AddRange(ogeler);
            }
            else
            {
                parcalar.Add($"`{alan}` {islec} ?");
                p.Add(deger);
            }
        }
        return " WHERE " + string.Join(" AND ", parcalar);
    }

    /// <summary>"tarih ASC, id DESC" → quoted names; only plain names and ASC/DESC.</summary>
    static string Sira(string? sira)
    {
        if (string.IsNullOrWhiteSpace(sira)) return "`id` ASC";
        return string.Join(", ", sira.Split(',').Select(parca =>
        {
            var sozler = parca.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string yon = sozler.Length > 1 ? sozler[1].ToUpperInvariant() : "ASC";
            if (sozler.Length is 0 or > 2 || !AdDeseni.IsMatch(sozler[0]) || yon is not ("ASC" or "DESC")) throw new Hata("Geçersiz sıra: " + sira);
            return $"`{sozler[0]}` {yon}";
        }));
    }

    public Kayit? Bul(string varlik, long id)
    {
        AdDogrula(varlik);
        return Db.Satir($"SELECT * FROM `{varlik}` WHERE `id` = ?", id);
    }

    /// <summary>The rows of the entity's line list, by id.</summary>
    public List<Kayit> Kalemler(string varlik, long id)
    {
        AdDogrula(varlik);
        return Db.Satirlar($"SELECT * FROM `{varlik}_kalem` WHERE `{varlik}_id` = ? ORDER BY `id`", id);
    }

    /// <summary>Fills the registered virtual values into k.</summary>
    public void SanalEkle(string varlik, Kayit k)
    {
        if (Davranis.Sanallar.TryGetValue(varlik, out var l))
            foreach (var (alan, f) in l) k[alan] = f(k, this);
    }

    /// <summary>Fills the fields left out (missing or null) from the registered defaults, then the catalogue's.</summary>
    public void VarsayilanlariUygula(string varlik, Kayit k)
    {
        if (Davranis.Varsayilanlar.TryGetValue(varlik, out var varsayilanlar))
            foreach (var (alan, f) in varsayilanlar)
                if (k[alan] is null) k[alan] = f(this);
        if (Katalog.Varliklar.TryGetValue(varlik, out var v))
            foreach (var a in v.Alanlar.Values)
                if (a.Varsayilan is { } x && k[a.Ad] is null) k[a.Ad] = x;
    }

    /// <summary>The record's display field; "kullanici" gives the user's name; "" when none.</summary>
    public string GorunumAdi(string varlik, long id)
    {
        if (varlik == "kullanici") return KullaniciAdi(id);
        if (!Katalog.Varliklar.TryGetValue(varlik, out var v) || v.Gorunum is not { } g || !Sutunlar(varlik).Contains(g)) return "";
        return Db.DegerMetin($"SELECT `{g}` FROM `{varlik}` WHERE `id` = ?", id) ?? "";
    }

    /// <summary>A value as shown: a choice's display name, a reference's display name, Evet/Hayır, or the text.</summary>
    public string Goster(string varlik, string alan, object? deger)
    {
        if (Cevir.Metin(deger).Trim() == "") return "—";
        Alan? a = null;
        if (Katalog.Varliklar.TryGetValue(varlik, out var v) && !v.Alanlar.TryGetValue(alan, out a)) v.Kalemler?.TryGetValue(alan, out a);
        return a?.Tur switch
        {
            "secim" when a!.Secenekler?.TryGetValue(Cevir.Metin(deger), out var s) == true => s,
            "ref" when a!.Iliski is { } iliski => GorunumAdi(iliski, Cevir.Tam(deger)) is { Length: > 0 } ad ? ad : Cevir.Metin(deger),
            "onay" => Cevir.Bool(deger) ? "Evet" : "Hayır",
            _ => Cevir.Metin(deger),
        };
    }

    // ---- saving ----

    /// <summary>Saves one record (insert when degerKimlik is null) with its lines (yan; null keeps the
    /// stored lines) in one transaction, through the KaydetOnce/KaydetSonra hooks; returns the id.</summary>
    public long Kaydet(string varlik, Kayit deger, long? degerKimlik = null, IReadOnlyList<Kayit>? yan = null, KaydetSecenek? s = null)
    {
        AdDogrula(varlik);
        long id = 0;
        Db.Islem(() =>
        {
            Kayit? eski = null;
            Kayit k;
            if (degerKimlik is { } eskiId)
            {
                eski = Bul(varlik, eskiId) ?? throw new Hata($"Kayıt bulunamadı: {varlik} #{eskiId}");
                k = new Kayit(eski);
                foreach (var (a, d) in deger) k[a] = d;
            }
            else
            {
                k = new Kayit(deger);
                k.Remove("id");
                VarsayilanlariUygula(varlik, k);
                SiraDoldur(varlik, k);
            }
            var kalemler = yan?.Select(x => new Kayit(x)).ToList();

            if (Davranis.KaydetOnceler.TryGetValue(varlik, out var onceler))
                foreach (var f in onceler) f(k, eski, this, kalemler);

            ZorunluDenetle(varlik, k);
            var yaz = Yazilacak(varlik, k);
            if (eski is null)
            {
                id = yaz.Count == 0
                    ? Ekle($"INSERT INTO `{varlik}` DEFAULT VALUES", [])
                    : Ekle($"INSERT INTO `{varlik}` ({string.Join(", ", yaz.Keys.Select(a => $"`{a}`"))}) VALUES ({string.Join(", ", yaz.Keys.Select(_ => "?"))})", yaz.Values.ToArray());
            }
            else
            {
                id = eski.Id;
                if (yaz.Count > 0)
                    Db.Calistir($"UPDATE `{varlik}` SET {string.Join(", ", yaz.Keys.Select(a => $"`{a}` = ?"))} WHERE `id` = ?", [.. yaz.Values, id]);
            }
            k["id"] = id;

            if (kalemler is not null)
            {
                string tablo = varlik + "_kalem", ust = varlik + "_id";
                Db.Calistir($"DELETE FROM `{tablo}` WHERE `{ust}` = ?", id);
                foreach (var kalem in kalemler)
                {
                    kalem.Remove("id");
                    kalem[ust] = id;
                    var kalemYaz = Yazilacak(tablo, kalem);
                    Db.Calistir($"INSERT INTO `{tablo}` ({string.Join(", ", kalemYaz.Keys.Select(a => $"`{a}`"))}) VALUES ({string.Join(", ", kalemYaz.Keys.Select(_ => "?"))})", kalemYaz.Values.ToArray());
                    kalem["id"] = Db.DegerTam("SELECT last_insert_rowid()");
                }
            }

            if (Davranis.KaydetSonralar.TryGetValue(varlik, out var sonralar))
                foreach (var f in sonralar) f(k, eski, this, kalemler);
        });
        if (s?.Sessiz != true) KayitIslemleri.Duyur(varlik, id);
        return id;
    }

    long Ekle(string sql, object?[] p)
    {
        Db.Calistir(sql, p);
        return Db.DegerTam("SELECT last_insert_rowid()");
    }

    /// <summary>The keys of k that are columns of the table (not id); an empty text in a number column becomes null.</summary>
    Dictionary<string, object?> Yazilacak(string tablo, Kayit k)
    {
        var tabloSutunlari = Sutunlar(tablo);
        if (tabloSutunlari.Count == 0) throw new Hata("Bilinmeyen tablo: " + tablo);
        var alanlar = Katalog.Varliklar.TryGetValue(tablo, out var v) ? v.Alanlar
            : tablo.EndsWith("_kalem") && Katalog.Varliklar.TryGetValue(tablo[..^6], out v) ? v.Kalemler : null;
        var sonuc = new Dictionary<string, object?>();
        foreach (var (a, d) in k)
        {
            if (a == "id" || !tabloSutunlari.Contains(a)) continue;
            // An empty text in a number column is no value.
            bool sayisal = alanlar?.TryGetValue(a, out var alan) == true && Tip(alan.Tur) != "TEXT";
            sonuc[a] = sayisal && d is string metin && metin.Trim() == "" ? null : d;
        }
        return sonuc;
    }

    /// <summary>Empty running-number fields get the prefix and the next 5-digit number.</summary>
    void SiraDoldur(string varlik, Kayit k)
    {
        if (!Katalog.Varliklar.TryGetValue(varlik, out var v)) return;
        foreach (var a in v.Alanlar.Values.Where(a => a.Tur == "sira"))
        {
            if (!string.IsNullOrWhiteSpace(Cevir.Metin(k[a.Ad]))) continue;
            string onek = a.Onek ?? "";
            long son = Db.DegerTam($"SELECT MAX(CAST(SUBSTR(`{a.Ad}`, ?) AS INTEGER)) FROM `{varlik}` WHERE SUBSTR(`{a.Ad}`, 1, ?) = ?",
                onek.Length + 1, onek.Length, onek);
            k[a.Ad] = onek + (son + 1).ToString("D5");
        }
    }

    void ZorunluDenetle(string varlik, Kayit k)
    {
        if (!Katalog.Varliklar.TryGetValue(varlik, out var v)) return;
        var hatalar = v.Alanlar.Values.Where(a => a.Zorunlu && Cevir.Metin(k[a.Ad]).Trim() == "")
            .ToDictionary(a => a.Ad, a => $"{(a.Etiket == "" ? a.Ad : a.Etiket)} boş bırakılamaz.");
        if (hatalar.Count > 0) throw new DogrulamaHatasi(hatalar);
    }

    /// <summary>Runs the SilOnce hooks (which may refuse), then deletes the row and its lines.</summary>
    public void Sil(string varlik, long id)
    {
        AdDogrula(varlik);
        bool silindi = false;
        Db.Islem(() =>
        {
            if (Bul(varlik, id) is not { } k) return;
            if (Davranis.SilOnceler.TryGetValue(varlik, out var l))
                foreach (var f in l) f(k, this);
            if (Katalog.Varliklar.TryGetValue(varlik, out var v) && v.Kalemler is not null)
                Db.Calistir($"DELETE FROM `{v.KalemTablosu}` WHERE `{v.UstAnahtar}` = ?", id);
            Db.Calistir($"DELETE FROM `{varlik}` WHERE `id` = ?", id);
            silindi = true;
        });
        if (silindi) KayitIslemleri.Duyur(varlik, id);
    }

    // ---- settings ----

    public string Ayar(string ad) => Db.DegerMetin("SELECT `deger` FROM `sistem_ayar` WHERE `anahtar` = ?", ad) ?? "";

    public void AyarYaz(string ad, string? deger) =>
        Db.Calistir("INSERT INTO `sistem_ayar` (`anahtar`, `deger`) VALUES (?, ?) ON CONFLICT(`anahtar`) DO UPDATE SET `deger` = excluded.`deger`", ad, deger);

    /// <summary>The stored "sektor_" + ad, else the default given.</summary>
    public object? SektorAyar(string ad, object? varsayilan) =>
        Db.DegerMetin("SELECT `deger` FROM `sistem_ayar` WHERE `anahtar` = ?", "sektor_" + ad) ?? varsayilan;

    // ---- users ----

    public long KullaniciOlustur(string ad, string eposta, string parola, string rol)
    {
        eposta = eposta.Trim().ToLowerInvariant();
        if (Db.DegerTam("SELECT COUNT(*) FROM `kullanici` WHERE `eposta` = ?", eposta) > 0)
            throw new Hata("Bu e-posta adresi kullanılıyor: " + eposta);
        var tuz = RandomNumberGenerator.GetBytes(16);
        Db.Calistir("INSERT INTO `kullanici` (`ad`, `eposta`, `parola_hash`, `tuz`, `rol`, `aktif`) VALUES (?, ?, ?, ?, ?, 1)",
            ad, eposta, Ozet(parola, tuz), Convert.ToBase64String(tuz), rol);
        return Db.DegerTam("SELECT last_insert_rowid()");
    }

    static string Ozet(string parola, byte[] tuz) =>
        Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(parola), tuz, 10_000, HashAlgorithmName.SHA256, 32));

    public string KullaniciAdi(long id) => Db.DegerMetin("SELECT `ad` FROM `kullanici` WHERE `id` = ?", id) ?? "";

    /// <summary>Signs in an active user with the password; false when they do not match.</summary>
    public bool Gir(string eposta, string parola)
    {
        var k = Db.Satir("SELECT * FROM `kullanici` WHERE `eposta` = ? AND `aktif` = 1", eposta.Trim().ToLowerInvariant());
        if (k is null) return false;
        var beklenen = Convert.FromBase64String(k.Metin("parola_hash"));
        var verilen = Convert.FromBase64String(Ozet(parola, Convert.FromBase64String(k.Metin("tuz"))));
        if (!CryptographicOperations.FixedTimeEquals(beklenen, verilen)) return false;
        Kimlik.Kullanici = k;
        return true;
    }

    public void Gir(long kullaniciId) =>
        Kimlik.Kullanici = Db.Satir("SELECT * FROM `kullanici` WHERE `id` = ?", kullaniciId) ?? throw new Hata("Kullanıcı bulunamadı.");
}
