// Stand-in for the maker's framework (CY.Arayuz): the context a page or report is drawn with. It
// holds no WPF type: the window that shows the page sets YenileIstegi.
namespace CY.Arayuz;

public sealed class SayfaBaglami
{
    public Dictionary<string, string> Parametreler { get; }
    /// <summary>The record the page was opened from (a record action), if any.</summary>
    public string? Varlik { get; }
    public long? Id { get; }
    /// <summary>Redraws the page; set by the window that shows it.</summary>
    public Action? YenileIstegi { get; set; }

    public SayfaBaglami(Dictionary<string, string>? parametreler = null, string? varlik = null, long? id = null)
    {
        Parametreler = parametreler ?? new(StringComparer.Ordinal);
        Varlik = varlik;
        Id = id;
    }

    public string? Al(string ad, string? varsayilan = null) => Parametreler.TryGetValue(ad, out var d) ? d : varsayilan;

    public void Yenile() => YenileIstegi?.Invoke();
}
