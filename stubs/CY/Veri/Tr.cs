// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had:
// Turkish formatting (numbers with "." grouping and "," decimals, dates, words) and date arithmetic
// on 'yyyy-MM-dd' / 'yyyy-MM-dd HH:mm:ss' text. Written by hand, so it needs no culture data.
using System.Globalization;
using System.Text;

namespace CY.Veri;

public static class Tr
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    internal static readonly NumberFormatInfo Sayilar = new() { NumberGroupSeparator = ".", NumberDecimalSeparator = ",", NegativeSign = "-" };
    static readonly string[] Aylar = ["Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık"];
    static readonly string[] Gunler = ["Pazar", "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi"];
    static readonly string[] Bicimler = ["yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd", "dd.MM.yyyy HH:mm", "dd.MM.yyyy"];

    public static string Bugun() => Saat.Bugun.ToString("yyyy-MM-dd", Inv);
    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", Inv);

    /// <summary>A date, a 'yyyy-MM-dd[ HH:mm:ss]' text or a 'dd.MM.yyyy' text; null when none.</summary>
    static DateTime? Tarih(object? x) => x switch
    {
        DateTime t => t,
        _ => DateTime.TryParseExact(Cevir.Metin(x).Trim(), Bicimler, Inv, DateTimeStyles.None, out var t) ? t : null,
    };

    /// <summary>Days from a to b (b − a); 0 when either is not a date.</summary>
    public static int GunFarki(object? a, object? b) =>
        Tarih(a) is { } x && Tarih(b) is { } y ? (int)(y.Date - x.Date).TotalDays : 0;

    /// <summary>Adds n days or years ("day", "year") → 'yyyy-MM-dd'; "" for no date.</summary>
    public static string TarihEkle(object? tarih, int n, string birim = "day") =>
        Tarih(tarih) is { } t ? SureEkle(t, n, birim).ToString("yyyy-MM-dd", Inv) : "";

    public static DateTime SureEkle(DateTime t, int n, string birim = "day") => birim switch
    {
        "year" => t.AddYears(n),
        _ => t.AddDays(n),
    };

    /// <summary>"1.234,56 ₺".</summary>
    public static string ParaBicim(object? x, string simge = "₺") =>
        SayiBicim(x, 2) + (string.IsNullOrEmpty(simge) ? "" : " " + simge);

    public static string SayiBicim(object? x, int basamak = 2) =>
        Math.Round(Cevir.Ondalik(x), basamak, MidpointRounding.AwayFromZero).ToString("N" + basamak, Sayilar);

    /// <summary>Up to basamak decimals, without trailing zeros: "1.234,5".</summary>
    public static string SayiKisa(object? x, int basamak = 3) =>
        Math.Round(Cevir.Ondalik(x), basamak, MidpointRounding.AwayFromZero).ToString(basamak > 0 ? "#,##0." + new string('#', basamak) : "#,##0", Sayilar);

    /// <summary>'dd.MM.yyyy'; "" for no value; a text that is no date stays as it is.</summary>
    public static string TarihBicim(object? x) =>
        Tarih(x) is { } t ? t.ToString("dd.MM.yyyy", Inv) : Cevir.Metin(x);

    /// <summary>'dd.MM.yyyy HH:mm' ('dd.MM.yyyy' for a date without time).</summary>
    public static string TarihSaatBicim(object? x) =>
        Tarih(x) is not { } t ? Cevir.Metin(x)
        : Cevir.Metin(x).Trim().Length <= 10 ? t.ToString("dd.MM.yyyy", Inv) : t.ToString("dd.MM.yyyy HH:mm", Inv);

    /// <summary>"14 Aralık 2026 Pazartesi".</summary>
    public static string TarihUzun(object? x) =>
        Tarih(x) is { } t ? $"{t.Day} {Aylar[t.Month - 1]} {t.Year} {Gunler[(int)t.DayOfWeek]}" : Cevir.Metin(x);

    /// <summary>"0532 123 45 67"; other forms stay as they are.</summary>
    public static string TelefonBicim(object? x)
    {
        string s = Cevir.Metin(x), rakamlar = new(s.Where(char.IsAsciiDigit).ToArray());
        if (rakamlar.Length == 10) rakamlar = "0" + rakamlar;
        return rakamlar.Length == 11 && rakamlar[0] == '0' ? $"{rakamlar[..4]} {rakamlar[4..7]} {rakamlar[7..9]} {rakamlar[9..]}" : s;
    }

    static readonly string[] Birler = ["", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz"];
    static readonly string[] Onlar = ["", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan"];
    static readonly string[] Kuvvetler = ["", "bin", "milyon", "milyar", "trilyon"];

    /// <summary>An amount in words: "bin iki yüz otuz dört lira elli kuruş".</summary>
    public static string Yaziyla(decimal x)
    {
        x = Math.Round(x, 2, MidpointRounding.AwayFromZero);
        string eksi = x < 0 ? "eksi " : "";
        x = Math.Abs(x);
        long lira = (long)decimal.Truncate(x);
        int kurus = (int)((x - lira) * 100);
        string s = eksi + (lira == 0 ? "sıfır" : Sozcuk(lira)) + " lira";
        return kurus > 0 ? s + " " + Sozcuk(kurus) + " kuruş" : s;
    }

    static string Sozcuk(long n)
    {
        var parcalar = new List<string>();
        for (int k = 0; n > 0; k++, n /= 1000)
        {
            int u = (int)(n % 1000);
            if (u == 0) continue;
            var b = new List<string>();
            if (u / 100 > 0) b.Add(u / 100 == 1 ? "yüz" : Birler[u / 100] + " yüz");
            if (u / 10 % 10 > 0) b.Add(Onlar[u / 10 % 10]);
            if (u % 10 > 0 && !(k == 1 && u == 1)) b.Add(Birler[u % 10]);
            if (k > 0) b.Add(Kuvvetler[k]);
            parcalar.Insert(0, string.Join(" ", b));
        }
        return string.Join(" ", parcalar);
    }

    /// <summary>At most n characters; a longer text ends with "…".</summary>
    public static string Kisalt(string? s, int n) =>
        s is null ? "" : s.Length <= n ? s : s[..Math.Max(0, n - 1)] + "…";

    /// <summary>Turkish lower case (I → ı, İ → i).</summary>
    public static string TrKucuk(string? s) =>
        (s ?? "").Replace('I', 'ı').Replace('İ', 'i').ToLowerInvariant();

    /// <summary>Today in a PHP date() form; only the letters d, m and Y.</summary>
    public static string PhpTarih(string bicim)
    {
        var t = Saat.Bugun;
        var sonuc = new StringBuilder();
        foreach (char c in bicim)
            sonuc.Append(c switch { 'd' => t.ToString("dd", Inv), 'm' => t.ToString("MM", Inv), 'Y' => t.ToString("yyyy", Inv), _ => c.ToString() });
        return sonuc.ToString();
    }
}
