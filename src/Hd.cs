using System.Globalization;
using CY.Veri;

namespace HasDefter;

// Hd, part 1: shared helpers, the catalogue, purities, rates, products and stock, cash boxes and
// customer accounts.
public static partial class Hd
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static decimal Sayi(object? x) => throw new NotImplementedException();
    public static string Metin(object? x) => throw new NotImplementedException();
    public static decimal Yuvarla(decimal x, int basamak) => throw new NotImplementedException();
    public static string Gram(decimal gram, int basamak = 3) => throw new NotImplementedException();
    public static string Gun(object? tarihSaat) => throw new NotImplementedException();
    public static string MiktarBicim(decimal miktar, string birim) => throw new NotImplementedException();
    public static string? Wa(string telefon, string mesaj) => throw new NotImplementedException();
    public static bool Yetkili(Uygulama app) => throw new NotImplementedException();
    public static bool KarGorur(Uygulama app) => throw new NotImplementedException();

    public static void KatalogYukle(Uygulama app) => throw new NotImplementedException();

    public static void AyarOnce(Kayit a, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void KurOnce(Kayit k, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void KurSonra(Kayit k, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void KurSilOnce(Kayit k, Uygulama app) => throw new NotImplementedException();
    public static Kayit? Kur(Uygulama app, string sembol) => throw new NotImplementedException();
    public static decimal KurFiyat(Uygulama app, string sembol, string yon) => throw new NotImplementedException();
    public static long? KurYasiDk(Uygulama app) => throw new NotImplementedException();
    public static bool KurBayat(Uygulama app) => throw new NotImplementedException();
    public static decimal OnsGram(decimal ons, decimal usdTl) => throw new NotImplementedException();

    public static readonly string[] Satilabilir = ["vitrinde", "stokta"];
    public static void UrunOnce(Kayit u, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static decimal EtiketFiyat(Uygulama app, Kayit urun, decimal hasSatis) => throw new NotImplementedException();
    public static decimal TanimStok(Uygulama app, Kayit tanim, long haricIslem) => throw new NotImplementedException();
    public static decimal TanimStok(Uygulama app, long tanimId) => throw new NotImplementedException();
    public static void UrunSilOnce(Kayit u, Uygulama app) => throw new NotImplementedException();
    public static void UrunTanimSilOnce(Kayit t, Uygulama app) => throw new NotImplementedException();

    public static long KasaBul(Uygulama app, string cins, long ayarId = 0) => throw new NotImplementedException();
    public static decimal KasaBakiye(Uygulama app, Kayit kasa, string? sonZaman = null) => throw new NotImplementedException();
    public static decimal KasaBakiye(Uygulama app, long kasaId, string? sonZaman = null) => throw new NotImplementedException();
    public static string KasaBirim(string cins) => throw new NotImplementedException();
    public static void KasaSilOnce(Kayit k, Uygulama app) => throw new NotImplementedException();
    public static void KasaHareketOnce(Kayit h, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void KasaHareketSilOnce(Kayit h, Uygulama app) => throw new NotImplementedException();

    public static readonly string[] CariCinsleri = ["TL", "USD", "EUR", "HAS"];
    public static readonly Dictionary<string, string> CariTur = new();
    public static Dictionary<string, decimal> CariBakiye(Uygulama app, long musteriId) => throw new NotImplementedException();
    public static decimal CariTlKarsilik(Uygulama app, Dictionary<string, decimal> bakiye) => throw new NotImplementedException();
    public static void CariOnce(Kayit h, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void CariSonra(Kayit h, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void CariSilOnce(Kayit h, Uygulama app) => throw new NotImplementedException();
}
