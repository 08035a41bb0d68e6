// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had:
// the signed-in user, its role and its rights from the catalogue's role table.
namespace CY.Veri;

public sealed class Kimlik
{
    readonly Uygulama app;

    internal Kimlik(Uygulama app) => this.app = app;

    /// <summary>The signed-in user's row of `kullanici`, or null.</summary>
    public Kayit? Kullanici { get; internal set; }

    public string Rol => Kullanici?.Metin("rol") ?? "";

    /// <summary>islem: "oku", "yaz" or "sil". The role "yonetici" may do everything; no user, nothing.</summary>
    public bool Izin(string varlik, string islem)
    {
        if (Kullanici is null) return false;
        if (Rol == "yonetici") return true;
        if (!app.Katalog.Roller.TryGetValue(Rol, out var haklar)) return false;
        string hak = haklar.TryGetValue(varlik, out var h) ? h : haklar.TryGetValue("*", out h) ? h : "";
        return hak.Split(',', StringSplitOptions.TrimEntries).Contains(islem);
    }
}
