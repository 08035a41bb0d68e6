// Stand-in for the maker's framework (CY.Veri): value conversions with the invariant culture.
using System.Collections;
using System.Globalization;

namespace CY.Veri;

public static class Cevir
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>True for null, "", "0", a zero number, false and an empty collection.</summary>
    public static bool Bos(object? x) => x switch
    {
        null => true,
        string s => s.Trim() is "" or "0",
        bool b => !b,
        long or int or decimal or double or short or float => Convert.ToDecimal(x, Inv) == 0,
        ICollection c => c.Count == 0,
        _ => false,
    };

    public static string Metin(object? x) => x switch
    {
        null => "",
        string s => s,
        decimal d => d.ToString(Inv),
        double d => ((decimal)d).ToString(Inv),
        DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("yyyy-MM-dd", Inv) : t.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        IFormattable f => f.ToString(null, Inv),
        _ => x.ToString() ?? "",
    };

    public static decimal Ondalik(object? x)
    {
        switch (x)
        {
            case null: return 0;
            case decimal d: return d;
            case bool b: return b ? 1 : 0;
            case double d: return double.IsFinite(d) ? Convert.ToDecimal(d) : 0;
            case string s:
                s = s.Trim();
                // A comma is the Turkish decimal comma ("0,05", "1.234,56"); else the invariant form the program stores.
                var (ilk, ikinci) = s.Contains(',') ? (Tr.Sayilar, Inv.NumberFormat) : (Inv.NumberFormat, Tr.Sayilar);
                const NumberStyles Bicim = NumberStyles.Number | NumberStyles.AllowExponent;
                return decimal.TryParse(s, Bicim, ilk, out var v) || decimal.TryParse(s, Bicim, ikinci, out v) ? v : 0;
            case IConvertible c:
                try { return c.ToDecimal(Inv); } catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException) { return 0; }
            default: return 0;
        }
    }

    public static long Tam(object? x) => x switch
    {
        long l => l,
        int i => i,
        _ => (long)decimal.Truncate(Ondalik(x)),
    };

    public static bool Bool(object? x) => x is string s
        ? !Bos(s) && !s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) && !s.Trim().Equals("hayir", StringComparison.OrdinalIgnoreCase)
        : !Bos(x);
}
