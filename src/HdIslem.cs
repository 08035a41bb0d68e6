using CY.Veri;

namespace HasDefter;

// Hd, part 2: the counter transaction (sale, scrap purchase, trade-in, payments, cancel) and MASAK.
public static partial class Hd
{
    /// <summary>A transaction computed without writing: the header with every computed field, and its lines.</summary>
    public sealed class IslemHesabi
    {
        public required Kayit Ozet { get; init; }
        public required List<Kayit> Kalemler { get; init; }
    }

    /// <summary>One payment: the header field, the amount in its unit, the rate and the TL value.</summary>
    public sealed record Odeme(string Alan, decimal Miktar, decimal Kur, decimal Tl);

    public static IslemHesabi IslemOnizle(Uygulama app, Kayit ust, IReadOnlyList<Kayit> kalemler) => throw new NotImplementedException();
    public static List<Odeme> Odemeler(Kayit i, decimal net) => throw new NotImplementedException();
    public static void IslemOnce(Kayit i, Kayit? eski, Uygulama app, List<Kayit>? kalemler) => throw new NotImplementedException();
    public static void IslemSonra(Kayit i, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void IslemSilOnce(Kayit i, Uygulama app) => throw new NotImplementedException();

    public static HashSet<string> Tatiller(Uygulama app) => throw new NotImplementedException();
    public static string IsGunuEkle(string tarih, int gun, IEnumerable<string>? tatiller = null) => throw new NotImplementedException();
    public static void MasakFormOnce(Kayit m, Uygulama app, long? id) => throw new NotImplementedException();
    public static void MasakOnce(Kayit m, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void MasakSonra(Kayit m, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void MasakSilOnce(Kayit m, Uygulama app) => throw new NotImplementedException();
}
