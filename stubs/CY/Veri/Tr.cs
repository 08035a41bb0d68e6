// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had: Turkish formatting and dates.
namespace CY.Veri;

public static class Tr
{
    public static string Bugun() => throw new NotImplementedException();
    public static string Simdi() => throw new NotImplementedException();
    public static int GunFarki(object? a, object? b) => throw new NotImplementedException();
    public static string TarihEkle(object? tarih, int n, string birim = "day") => throw new NotImplementedException();
    public static DateTime SureEkle(DateTime t, int n, string birim = "day") => throw new NotImplementedException();
    public static string ParaBicim(object? x, string simge = "₺") => throw new NotImplementedException();
    public static string SayiBicim(object? x, int basamak = 2) => throw new NotImplementedException();
    public static string SayiKisa(object? x, int basamak = 3) => throw new NotImplementedException();
    public static string TarihBicim(object? x) => throw new NotImplementedException();
    public static string TarihSaatBicim(object? x) => throw new NotImplementedException();
    public static string TarihUzun(object? x) => throw new NotImplementedException();
    public static string TelefonBicim(object? x) => throw new NotImplementedException();
    public static string Yaziyla(decimal x) => throw new NotImplementedException();
    public static string Kisalt(string? s, int n) => throw new NotImplementedException();
    public static string TrKucuk(string? s) => throw new NotImplementedException();
    public static string PhpTarih(string bicim) => throw new NotImplementedException();
}
