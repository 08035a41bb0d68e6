using CY.Arayuz;
using CY.Veri;
using HasDefter;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HasDefter.Tests;

/// <summary>A fresh program on a temporary database, set up as the program's own start does, with the demo data.</summary>
static class Ortam
{
    static readonly List<(Uygulama App, string Yol)> acik = new();

    // The databases are deleted when the test run ends.
    static Ortam() => AppDomain.CurrentDomain.ProcessExit += (_, _) => acik.ForEach(x => Baslat.Kapat(x.App, x.Yol));

    public static Uygulama Demo()
    {
        string yol = Path.Combine(Path.GetTempPath(), "hd-test-" + Guid.NewGuid().ToString("N") + ".db");
        var app = Baslat.Hazirla(new HasDefterSektoru(), yol);
        acik.Add((app, yol));
        foreach (var demo in app.Davranis.Demolar) demo(app);
        return app;
    }
}
