using CY.Arayuz;
using CY.Veri;
using HasDefter;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HasDefter.Tests;

/// <summary>A fresh program on a temporary database, set up as the program's own start does, with the demo data.</summary>
static class Ortam
{
    public static Uygulama Demo()
    {
        var app = Baslat.Hazirla(new HasDefterSektoru(), Path.Combine(Path.GetTempPath(), "hd-test-" + Guid.NewGuid().ToString("N") + ".db"));
        foreach (var demo in app.Davranis.Demolar) demo(app);
        return app;
    }
}
