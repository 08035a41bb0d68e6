using System.Text;
using ZXing.OneD;

namespace HasDefter;

// Hd: the barcode image on labels.
public static partial class Hd
{
    /// <summary>The Code 128 barcode of the text as an SVG image (one unit per module, quiet zone of 10 on each side).</summary>
    public static string BarkodSvg(string barkod)
    {
        if (barkod.Length == 0) return string.Empty;
        bool[] moduller = new Code128Writer().encode(barkod);
        int bosluk = 10, genislik = moduller.Length + 2 * bosluk;
        var s = new StringBuilder();
        s.Append("<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 ").Append(genislik.ToString(Inv))
            .Append(" 30\" shape-rendering=\"crispEdges\"><rect width=\"100%\" height=\"100%\" fill=\"#fff\"/>");
        // Neighbouring black modules make one bar.
        for (var i = 0; i < moduller.Length; i++)
        {
            if (!moduller[i]) continue;
            var bas = i;
            while (i + 1 < moduller.Length && moduller[i + 1]) i++;
            s.Append("<rect x=\"").Append(bas + bosluk).Append("\" width=\"").Append(i - bas + 1).Append("\" height=\"30\"/>");
        }
        return s.Append("</svg>").ToString();
    }
}
