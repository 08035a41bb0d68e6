// Stand-in for the maker's framework (CY.Veri): the entity model that a sector's catalogue file
// describes (entities, fields, choices, line lists, record actions, documents, roles, settings, menu).
using System.Globalization;
using System.Text.Json;

namespace CY.Veri;

public sealed class Katalog
{
    public Dictionary<string, Varlik> Varliklar { get; set; } = new();
    /// <summary>role → entity (or "*") → rights, e.g. "oku,yaz,sil". The role "yonetici" may do everything.</summary>
    public Dictionary<string, Dictionary<string, string>> Roller { get; set; } = new();
    /// <summary>Sector settings (stored as "sektor_" + name) with their labels and defaults.</summary>
    public Dictionary<string, SektorAyari> Ayarlar { get; set; } = new();
    public List<MenuOgesi> Menu { get; set; } = new();

    static readonly JsonSerializerOptions JsonSecenek = new() { PropertyNameCaseInsensitive = true };

    public static Katalog Coz(string json)
    {
        var katalog = JsonSerializer.Deserialize<Katalog>(json, JsonSecenek) ?? new Katalog();
        foreach (var (ad, v) in katalog.Varliklar)
        {
            v.Ad = ad;
            foreach (var (alanAdi, a) in v.Alanlar) a.Ad = alanAdi;
            if (v.Kalemler is not null)
                foreach (var (alanAdi, a) in v.Kalemler) a.Ad = alanAdi;
        }
        foreach (var (ad, a) in katalog.Ayarlar) a.Ad = ad;
        return katalog;
    }
}

public sealed class Varlik
{
    public string Ad { get; set; } = "";
    /// <summary>The title of the list.</summary>
    public string Baslik { get; set; } = "";
    /// <summary>The display field of a record (GorunumAdi).</summary>
    public string? Gorunum { get; set; }
    /// <summary>The list columns: stored fields or virtual (Sanal) values.</summary>
    public List<string> Sutunlar { get; set; } = new();
    public Dictionary<string, Alan> Alanlar { get; set; } = new();
    /// <summary>Line fields; stored in table Ad + "_kalem" with the parent key Ad + "_id".</summary>
    public Dictionary<string, Alan>? Kalemler { get; set; }
    /// <summary>Record actions; action n is enabled by the IslemKosulu registered with index n.</summary>
    public List<KayitEylemi> Islemler { get; set; } = new();
    public List<BelgeTanimi> Belgeler { get; set; } = new();

    public string KalemTablosu => Ad + "_kalem";
    public string UstAnahtar => Ad + "_id";
}

public sealed class Alan
{
    public string Ad { get; set; } = "";
    /// <summary>metin, tam, ondalik, tarih, zaman, onay, secim, ref, sira.</summary>
    public string Tur { get; set; } = "metin";
    public string Etiket { get; set; } = "";
    public bool Zorunlu { get; set; }
    /// <summary>Choice value → display name.</summary>
    public Dictionary<string, string>? Secenekler { get; set; }
    /// <summary>The referenced entity of a "ref" field.</summary>
    public string? Iliski { get; set; }
    /// <summary>The prefix of a running number ("sira").</summary>
    public string? Onek { get; set; }
    /// <summary>The value a new record gets when it is left out.</summary>
    public long? Varsayilan { get; set; }

    static readonly string[] Bicimler = ["yyyy-MM-dd", "dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd HH:mm:ss", "dd/MM/yyyy"];

    /// <summary>A date text in a common form → 'yyyy-MM-dd', or null.</summary>
    public static string? TarihCoz(string? metin) =>
        DateTime.TryParseExact((metin ?? "").Trim(), Bicimler, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
            ? t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
}

public sealed class KayitEylemi
{
    public string Ad { get; set; } = "";
    /// <summary>The page that the action opens with the record as its context.</summary>
    public string Sayfa { get; set; } = "";
}

public sealed class BelgeTanimi
{
    public string Ad { get; set; } = "";
    public string Baslik { get; set; } = "";
}

public sealed class SektorAyari
{
    public string Ad { get; set; } = "";
    public string Etiket { get; set; } = "";
    public string Varsayilan { get; set; } = "";
}

public sealed class MenuOgesi
{
    public string Baslik { get; set; } = "";
    /// <summary>"pano", "s:page", "r:report", "v:entity" (its list) or "ayarlar" (firm settings).</summary>
    public string Hedef { get; set; } = "";
}
