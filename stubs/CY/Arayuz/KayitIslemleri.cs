// Stand-in for the maker's framework (CY.Arayuz): announcing changed records to the open views, and
// running an action that may be refused. No WPF type: the windows subscribe to Duyuruldu.
using CY.Veri;

namespace CY.Arayuz;

public static class KayitIslemleri
{
    /// <summary>Raised with (entity, id); id 0 means the whole entity.</summary>
    public static event Action<string, long>? Duyuruldu;

    public static void Duyur(string varlik, long id) => Duyuruldu?.Invoke(varlik, id);

    /// <summary>Runs the action; a refusal (Hata) is shown to the user and gives false.</summary>
    public static bool Dene(Uygulama app, Action f)
    {
        try { f(); return true; }
        catch (Hata e) { app.Bildir("hata", e.Message); return false; }
    }
}
