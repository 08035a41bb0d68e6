// Stand-in for the maker's framework (CY.Arayuz), which is not in the repository and cannot be had:
// saving documents (HTML pages, see CY.Belge) and tables (.xlsx) and opening them. No WPF type here.
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using CY.Belge;
using CY.Veri;
using MiniExcelLibs;

namespace CY.Arayuz;

public static class DisaAktar
{
    static string Klasor(Uygulama app) => Directory.CreateDirectory(Path.Combine(app.Klasor, "belgeler")).FullName;

    /// <summary>Saves the page as ad + ".html" in the program's documents folder; returns the path.</summary>
    public static string Kaydet(Uygulama app, BelgeYazici yazici, string ad)
    {
        var yol = Path.Combine(Klasor(app), ad + ".html");
        File.WriteAllText(yol, yazici.Html);
        return yol;
    }

    /// <summary>Opens the file with the system's default program; a failure to open is ignored.</summary>
    public static void Ac(string yol)
    {
        try { Process.Start(new ProcessStartInfo(yol) { UseShellExecute = true })?.Dispose(); }
        catch (Win32Exception) { }
        catch (InvalidOperationException) { }
    }

    public static void Pdf(Uygulama app, BelgeYazici yazici, string ad) => Ac(Kaydet(app, yazici, ad));

    /// <summary>Writes the rows as ad + ".xlsx" (one sheet, a header row); returns the path.</summary>
    public static string TabloKaydet(Uygulama app, string ad, string sayfa, string[] basliklar, List<object[]> veri)
    {
        var yol = Path.Combine(Klasor(app), ad + ".xlsx");
        var satirlar = veri.Select(s =>
        {
            var d = new Dictionary<string, object?>();
            for (var i = 0; i < basliklar.Length; i++) d[basliklar[i]] = i < s.Length ? s[i] : null;
            return d;
        }).ToList();
        MiniExcel.SaveAs(yol, satirlar, sheetName: sayfa, overwriteFile: true);
        return yol;
    }

    public static void Tablo(Uygulama app, string ad, string sayfa, string[] basliklar, List<object[]> veri) =>
        Ac(TabloKaydet(app, ad, sayfa, basliklar, veri));
}
