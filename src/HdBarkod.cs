namespace HasDefter;

public static partial class Hd
{
    /// <summary>The Code 128 barcode of the text as an SVG image.</summary>
    public static string BarkodSvg(string barkod) => throw new NotImplementedException();
}
