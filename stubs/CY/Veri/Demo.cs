// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had: seeded demo data.
namespace CY.Veri;

public static class Demo
{
    public static void Tohum(int tohum) => throw new NotImplementedException();
    public static string AdSoyad() => throw new NotImplementedException();
    public static string Telefon() => throw new NotImplementedException();
    public static string SabitTelefon(string alanKodu) => throw new NotImplementedException();
    public static string Tckn() => throw new NotImplementedException();
    public static string Vkn() => throw new NotImplementedException();
    public static string Adres(string il) => throw new NotImplementedException();
    public static int Sayi(int min, int max) => throw new NotImplementedException();
    public static decimal Ondalik(decimal min, decimal max, int basamak) => throw new NotImplementedException();
    public static T Sec<T>(IReadOnlyList<T> liste) => throw new NotImplementedException();
    public static string Tarih(int minGun, int maxGun) => throw new NotImplementedException();
    public static bool Olasilik(int yuzde) => throw new NotImplementedException();
}
