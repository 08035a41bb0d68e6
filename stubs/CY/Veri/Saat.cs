// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had: the clock.
namespace CY.Veri;

public static class Saat
{
    public static DateTime Bugun => DateTime.Today;
    public static DateTime Simdi => DateTime.Now;
}
