// Stand-in for the maker's framework (CY.Veri), which is not in the repository and cannot be had:
// seeded generators for demo data; the same seed gives the same data.
namespace CY.Veri;

public static class Demo
{
    static Random R = new(1);

    static readonly string[] Adlar = ["Ahmet", "Mehmet", "Mustafa", "Ali", "Hüseyin", "Hasan", "İbrahim", "Osman", "Yusuf", "Murat",
        "Ayşe", "Fatma", "Emine", "Hatice", "Zeynep", "Elif", "Meryem", "Şerife", "Sultan", "Zehra", "Gül", "Esra"];
    static readonly string[] Soyadlar = ["Yılmaz", "Kaya", "Demir", "Şahin", "Çelik", "Yıldız", "Yıldırım", "Öztürk", "Aydın", "Özdemir",
        "Arslan", "Doğan", "Kılıç", "Aslan", "Çetin", "Kara", "Koç", "Kurt", "Özkan", "Şimşek"];
    static readonly string[] Mahalleler = ["Cumhuriyet", "Atatürk", "Fatih", "Yeni", "Zafer", "Hürriyet", "İstiklal", "Gazi", "Bahçelievler", "Yıldırım"];
    static readonly string[] Sokaklar = ["Gül", "Lale", "Menekşe", "Çınar", "Akasya", "Papatya", "Karanfil", "Orkide", "Defne", "Ihlamur"];

    public static void Tohum(int tohum) => R = new Random(tohum);

    public static string AdSoyad() => Sec(Adlar) + " " + Sec(Soyadlar);

    static string Rakamlar(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => R.Next(10)));

    /// <summary>A mobile number, "05xxxxxxxxx".</summary>
    public static string Telefon() => "05" + Sec(new[] { "30", "32", "33", "35", "36", "42", "44", "05", "06", "52" }) + Rakamlar(7);

    public static string SabitTelefon(string alanKodu) => "0" + alanKodu + R.Next(2, 10) + Rakamlar(6);

    /// <summary>A TC identity number with valid check digits.</summary>
    public static string Tckn()
    {
        var d = new int[11];
        d[0] = R.Next(1, 10);
        for (int i = 1; i < 9; i++) d[i] = R.Next(10);
        int tek = d[0] + d[2] + d[4] + d[6] + d[8], cift = d[1] + d[3] + d[5] + d[7];
        d[9] = ((tek * 7 - cift) % 10 + 10) % 10;
        d[10] = d.Take(10).Sum() % 10;
        return string.Concat(d);
    }

    /// <summary>A tax number (10 digits) with a valid check digit.</summary>
    public static string Vkn()
    {
        var d = Enumerable.Range(0, 9).Select(_ => R.Next(10)).ToList();
        int toplam = 0;
        for (int i = 0; i < 9; i++)
        {
            int t = (d[i] + 9 - i) % 10, v = (int)(t * (long)Math.Pow(2, 9 - i) % 9);
            toplam += t != 0 && v == 0 ? 9 : v;
        }
        d.Add((10 - toplam % 10) % 10);
        return string.Concat(d);
    }

    public static string Adres(string il) =>
        $"{Sec(Mahalleler)} Mah. {Sec(Sokaklar)} Sok. No: {R.Next(1, 120)}/{R.Next(1, 15)}, {il}";

    /// <summary>min ≤ n ≤ max.</summary>
    public static int Sayi(int min, int max) => (int)R.NextInt64(min, (long)max + 1);

    public static decimal Ondalik(decimal min, decimal max, int basamak) =>
        Math.Round(min + (max - min) * (decimal)R.NextDouble(), basamak);

    public static T Sec<T>(IReadOnlyList<T> liste) => liste[R.Next(liste.Count)];

    /// <summary>A day between minGun and maxGun days from today, 'yyyy-MM-dd'.</summary>
    public static string Tarih(int minGun, int maxGun) =>
        Saat.Bugun.AddDays(Sayi(minGun, maxGun)).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>True with the given percent chance.</summary>
    public static bool Olasilik(int yuzde) => R.Next(100) < yuzde;
}
