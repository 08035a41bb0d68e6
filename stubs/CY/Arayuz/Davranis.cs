// Stand-in for the maker's framework (CY.Arayuz): the registry of a sector's behaviour. The saving
// pipeline, the start, the documents and the windows read what is registered here.
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

public sealed class Davranis
{
    public List<Action<Uygulama>> Baslangiclar { get; } = new();
    public Dictionary<string, List<Action<Kayit, Kayit?, Uygulama, List<Kayit>?>>> KaydetOnceler { get; } = new();
    public Dictionary<string, List<Action<Kayit, Kayit?, Uygulama, List<Kayit>?>>> KaydetSonralar { get; } = new();
    public Dictionary<string, List<Action<Kayit, Uygulama>>> SilOnceler { get; } = new();
    /// <summary>entity → (virtual column → value), in registration order.</summary>
    public Dictionary<string, List<(string Alan, Func<Kayit, Uygulama, object?> Deger)>> Sanallar { get; } = new();
    public Dictionary<string, List<Func<Kayit, Uygulama, object?>>> DetayEkleri { get; } = new();
    /// <summary>entity → (record action index → enabled).</summary>
    public Dictionary<string, Dictionary<int, Func<Kayit, Uygulama, bool>>> IslemKosullari { get; } = new();
    public Dictionary<string, Func<Kayit, Uygulama, string?>> SatirRenkleri { get; } = new();
    /// <summary>entity → form hook (the form's values, app, the id of the edited record or null).</summary>
    public Dictionary<string, Action<Kayit, Uygulama, long?>> FormOnceler { get; } = new();
    /// <summary>entity → (field → default).</summary>
    public Dictionary<string, Dictionary<string, Func<Uygulama, object?>>> Varsayilanlar { get; } = new();
    public Dictionary<string, Func<Uygulama, Kosul?>> ListeKosullari { get; } = new();
    /// <summary>slot → dashboard panel.</summary>
    public SortedDictionary<int, Func<Uygulama, object>> Panolar { get; } = new();
    public Dictionary<string, Func<Uygulama, SayfaBaglami, object>> Raporlar { get; } = new();
    public Dictionary<string, Func<Kayit, Uygulama, bool>> BelgeKosullari { get; } = new();
    public Dictionary<string, Action<BelgeYazici, Kayit, Uygulama>> BelgeYazicilari { get; } = new();
    public Dictionary<string, Func<Uygulama, SayfaBaglami, object>> Sayfalar { get; } = new();
    public List<Action<Uygulama>> Demolar { get; } = new();
    public List<(string Ad, Action<Uygulama> Calis)> Testler { get; } = new();

    static List<T> Liste<T>(Dictionary<string, List<T>> d, string anahtar) =>
        d.TryGetValue(anahtar, out var l) ? l : d[anahtar] = new List<T>();

    public void Baslangic(Action<Uygulama> f) => Baslangiclar.Add(f);
    public void KaydetOnce(string varlik, Action<Kayit, Kayit?, Uygulama, List<Kayit>?> f) => Liste(KaydetOnceler, varlik).Add(f);
    public void KaydetSonra(string varlik, Action<Kayit, Kayit?, Uygulama, List<Kayit>?> f) => Liste(KaydetSonralar, varlik).Add(f);
    public void SilOnce(string varlik, Action<Kayit, Uygulama> f) => Liste(SilOnceler, varlik).Add(f);
    public void Sanal(string varlik, string alan, Func<Kayit, Uygulama, object?> f) => Liste(Sanallar, varlik).Add((alan, f));
    public void DetayEk(string varlik, Func<Kayit, Uygulama, object?> f) => Liste(DetayEkleri, varlik).Add(f);

    public void IslemKosulu(string varlik, int islem, Func<Kayit, Uygulama, bool> f)
    {
        if (!IslemKosullari.TryGetValue(varlik, out var d)) IslemKosullari[varlik] = d = new();
        d[islem] = f;
    }

    public void SatirRengi(string varlik, Func<Kayit, Uygulama, string?> f) => SatirRenkleri[varlik] = f;
    public void FormOnce(string varlik, Action<Kayit, Uygulama, long?> f) => FormOnceler[varlik] = f;

    public void Varsayilan(string varlik, string alan, Func<Uygulama, object?> f)
    {
        if (!Varsayilanlar.TryGetValue(varlik, out var d)) Varsayilanlar[varlik] = d = new();
        d[alan] = f;
    }

    public void ListeKosul(string varlik, Func<Uygulama, Kosul?> f) => ListeKosullari[varlik] = f;
    public void PanoOzel(int yer, Func<Uygulama, object> f) => Panolar[yer] = f;
    public void Rapor(string ad, Func<Uygulama, SayfaBaglami, object> f) => Raporlar[ad] = f;
    public void BelgeKosulu(string belge, Func<Kayit, Uygulama, bool> f) => BelgeKosullari[belge] = f;
    public void BelgeYaz(string belge, Action<BelgeYazici, Kayit, Uygulama> f) => BelgeYazicilari[belge] = f;
    public void Sayfa(string ad, Func<Uygulama, SayfaBaglami, object> f) => Sayfalar[ad] = f;
    public void Demo(Action<Uygulama> f) => Demolar.Add(f);
    public void Test(string ad, Action<Uygulama> f) => Testler.Add((ad, f));
}
