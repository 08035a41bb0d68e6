using Xunit;

namespace HasDefter.Tests;

public class GirisTesti
{
    /// <summary>The headless start runs the program's own in-app tests on the demo data.</summary>
    [Fact]
    public void UygulamaIciTestlerGecer() => Assert.Equal(0, Giris.Main(["--test"]));
}
