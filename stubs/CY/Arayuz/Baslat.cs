// Stand-in for the maker's framework (CY.Arayuz), which is not in the repository and cannot be had:
// the start. "--test" runs headless and touches no WPF type; the windows start in a separate method.
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using CY.Veri;
using Microsoft.Data.Sqlite;

namespace CY.Arayuz;

public static class Baslat
{
    public static int Calistir(ArayuzSektoru sektor, string[] args) =>
        args.Length > 0 && args[0] == "--test" ? Test(sektor) : Masaustunde(sektor, args);

    /// <summary>The setup every start shares: open (create) the database, apply the sector's
    /// registrations, run the startup hooks, and sign in as a manager (created when there is none).</summary>
    public static Uygulama Hazirla(ArayuzSektoru sektor, string yol, bool yoneticiIleGir = true)
    {
        var app = new Uygulama(yol);
        sektor.Davranislar(app.Davranis);
        foreach (var f in app.Davranis.Baslangiclar) f(app);
        if (yoneticiIleGir)
        {
            long id = app.Db.DegerTam("SELECT `id` FROM `kullanici` WHERE `rol` = 'yonetici' AND `aktif` = 1 ORDER BY `id` LIMIT 1");
            if (id == 0) id = app.KullaniciOlustur("Yönetici", "yonetici@yerel", Convert.ToHexString(RandomNumberGenerator.GetBytes(12)), "yonetici");
            app.Gir(id);
        }
        return app;
    }

    /// <summary>Headless: a new temporary database, the demo hooks, then every registered test in
    /// order; prints each result and "N passed, M failed"; returns M (1 when the setup fails).</summary>
    static int Test(ArayuzSektoru sektor)
    {
        string yol = Path.Combine(Path.GetTempPath(), "cy-test-" + Guid.NewGuid().ToString("N") + ".db");
        Uygulama? app = null;
        try
        {
            try
            {
                app = Hazirla(sektor, yol);
                foreach (var demo in app.Davranis.Demolar) demo(app);
            }
            catch (Exception e)
            {
                Console.WriteLine("setup: failed — " + e.Message);
                Console.Error.WriteLine(e);
                return 1;
            }
            int gecen = 0, kalan = 0;
            foreach (var (ad, calis) in app.Davranis.Testler)
            {
                try
                {
                    calis(app);
                    gecen++;
                    Console.WriteLine($"{ad}: passed");
                }
                catch (Exception e)
                {
                    kalan++;
                    Console.WriteLine($"{ad}: failed — {e.Message}");
                    if (e is not Hata) Console.Error.WriteLine(e);
                }
            }
            Console.WriteLine($"{gecen} passed, {kalan} failed");
            return kalan;
        }
        finally { Kapat(app, yol); }
    }

    /// <summary>Closes a temporary database and deletes its file.</summary>
    public static void Kapat(Uygulama? app, string yol)
    {
        app?.Db.Dispose();
        SqliteConnection.ClearAllPools();
        try { File.Delete(yol); } catch (IOException) { }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static int Masaustunde(ArayuzSektoru sektor, string[] args) => Masaustu.Calistir(sektor, args);
}
