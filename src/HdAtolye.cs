using CY.Veri;

namespace HasDefter;

// Hd, part 3: workshop orders, the custody book and the end-of-day count.
public static partial class Hd
{
    public static void IsEmriOnce(Kayit k, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void IsEmriSonra(Kayit k, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void IsEmriSilOnce(Kayit k, Uygulama app) => throw new NotImplementedException();

    public static void EmanetOnce(Kayit e, Kayit? eski, Uygulama app, List<Kayit>? kalemler) => throw new NotImplementedException();
    public static void EmanetSonra(Kayit e, Kayit? eski, Uygulama app) => throw new NotImplementedException();
    public static void EmanetSilOnce(Kayit e, Uygulama app) => throw new NotImplementedException();

    /// <summary>One line of the end-of-day count as the system sees it.</summary>
    public sealed class SistemKalemi
    {
        /// <summary>"kasa", "vitrin_ayar" or "sarrafiye".</summary>
        public required string KalemTipi { get; init; }
        public long? KasaId { get; init; }
        public long? AyarId { get; init; }
        public long? UrunTanimId { get; init; }
        public required string Aciklama { get; init; }
        public decimal SistemMiktar { get; init; }
        /// <summary>"TL", "USD", "EUR", "g" or "adet".</summary>
        public required string Birim { get; init; }
        /// <summary>The TL value of one unit.</summary>
        public decimal BirimDeger { get; init; }

        /// <summary>The count line that gun_sonu saves.</summary>
        public Kayit KayitOlarak(decimal sayilan, string? aciklama) => throw new NotImplementedException();
    }

    public sealed class GunOzeti
    {
        public int Islem { get; init; }
        public decimal Satis { get; init; }
        public decimal Alis { get; init; }
        public decimal CikanHas { get; init; }
        public decimal GirenHas { get; init; }
        public decimal HasKar { get; init; }
        public int Faturasiz { get; init; }
        public int Kimlik { get; init; }
    }

    public static List<SistemKalemi> SistemKalemleri(Uygulama app, string tarih) => throw new NotImplementedException();
    public static decimal GunSonuTolerans(Uygulama app, string kalemTipi, long? kasaId) => throw new NotImplementedException();
    public static GunOzeti GunOzetiHesapla(Uygulama app, string tarih) => throw new NotImplementedException();
    public static void GunSonuOnce(Kayit g, Kayit? eski, Uygulama app, List<Kayit>? kalemler) => throw new NotImplementedException();
}
