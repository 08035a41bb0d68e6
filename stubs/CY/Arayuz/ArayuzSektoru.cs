// Stand-in for the maker's framework (CY.Arayuz): a sector (its brand, welcome texts, behaviour and
// screen scenarios) and what the start needs to know of it.
using CY.Veri;

namespace CY.Arayuz;

public abstract class ArayuzSektoru
{
    public abstract Marka Marka { get; }
    public virtual string GirisBasligi { get => ""; }
    public virtual string FirmaEtiketi { get => "Firma adı"; }
    public virtual string FirmaOrnegi { get => ""; }
    public virtual string DemoFirmaAdi { get => "Demo"; }
    public abstract void Davranislar(Davranis d);
    public virtual IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app) => [];
}

public sealed class Marka
{
    public string Ad { get; init; } = "";
    public string AsciiAd { get; init; } = "";
    public string UrunKodu { get; init; } = "";
    public string Sektor { get; init; } = "";
    public string Slogan { get; init; } = "";
    /// <summary>The accent colour, "#rrggbb".</summary>
    public string Renk { get; init; } = "#333333";
    public string Ikon { get; init; } = "";
    public string Surum { get; init; } = "";
    /// <summary>Welcome items, "icon|text".</summary>
    public string[] GirisMaddeleri { get; init; } = [];
}

/// <summary>A screen drawn by "--ekran": a target ("s:" + page or "r:" + report) with its page parameters.</summary>
public sealed class EkranSenaryosu
{
    public string Ad { get; }
    public string Hedef { get; }
    public Dictionary<string, string> Parametreler { get; }

    public EkranSenaryosu(string ad, string hedef, object parametreler)
    {
        Ad = ad;
        Hedef = hedef;
        Parametreler = Sozluk(parametreler).ToDictionary(x => x.Key, x => Cevir.Metin(x.Value));
    }

    /// <summary>A dictionary or an anonymous object → name → value.</summary>
    public static Dictionary<string, object?> Sozluk(object? nesne) => nesne switch
    {
        null => new(),
        IDictionary<string, object?> d => new(d),
        _ => nesne.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(nesne)),
    };
}
