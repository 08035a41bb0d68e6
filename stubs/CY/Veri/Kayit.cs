// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had:
// the record, the filter, the save option and the errors shown to the user.
namespace CY.Veri;

/// <summary>A string-keyed record; a missing key reads null.</summary>
public class Kayit : Dictionary<string, object?>
{
    public Kayit() : base(StringComparer.Ordinal) { }

    public Kayit(IDictionary<string, object?> kaynak) : base(kaynak, StringComparer.Ordinal) { }

    public new object? this[string anahtar]
    {
        get => TryGetValue(anahtar, out var deger) ? deger : null;
        set => base[anahtar] = value;
    }

    public long Id => Cevir.Tam(this["id"]);
    public string Metin(string alan) => Cevir.Metin(this[alan]);
    public string? MetinVeyaNull(string alan) => this[alan] is null or "" ? null : Cevir.Metin(this[alan]);
    public long Tam(string alan) => Cevir.Tam(this[alan]);
    public decimal Ondalik(string alan) => Cevir.Ondalik(this[alan]);
    public decimal? OndalikVeyaNull(string alan) => this[alan] is null or "" ? null : Cevir.Ondalik(this[alan]);
}

/// <summary>
/// A list filter: field → value. A collection value means IN; a key may carry an operator
/// ("durum !=", "tarih_saat >="); the value ":kullanici" stands for the signed-in user's id.
/// </summary>
public class Kosul : Dictionary<string, object?>
{
    public Kosul() : base(StringComparer.Ordinal) { }
}

public sealed class KaydetSecenek
{
    /// <summary>A silent save announces nothing.</summary>
    public bool Sessiz { get; init; }

    public static readonly KaydetSecenek SessizSecenek = new() { Sessiz = true };
}

/// <summary>An error whose message is shown to the user.</summary>
public class Hata : Exception
{
    public Hata(string mesaj) : base(mesaj) { }
}

/// <summary>Field errors (field → message); the message joins them.</summary>
public class DogrulamaHatasi : Hata
{
    public Dictionary<string, string> Hatalar { get; }

    public DogrulamaHatasi(Dictionary<string, string> hatalar) : base(string.Join(" ", hatalar.Values)) => Hatalar = hatalar;
}
