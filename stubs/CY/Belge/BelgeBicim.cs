// Stand-in for the maker's framework (CY.Belge), which is not in the repository and cannot be had.
namespace CY.Belge;

public static class BelgeBicim
{
    /// <summary>Makes a value's own backslashes and asterisks literal, so that "**" in data is not read as bold.</summary>
    public static string Kacis(string metin) => metin.Replace("\\", "\\\\").Replace("*", "\\*");
}
