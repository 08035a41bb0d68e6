// Stand-in for the maker's framework (CY.Belge), which is not in the repository and cannot be had.
// The maker's PDF renderer is not rebuilt: the writer produces one plain HTML page with the same
// structure (head, two columns, boxes, tables, totals, notes, signatures, inline SVG).
using System.Globalization;
using System.Text;

namespace CY.Belge;

/// <summary>Writes a document top to bottom; column and box callbacks write into the same page.</summary>
public sealed class BelgeYazici
{
    readonly StringBuilder govde = new();
    readonly string firma, baslik, altBaslik, tarih;
    readonly string? belgeNo;

    public BelgeYazici(string firma, string baslik, string altBaslik, string? belgeNo, DateTime tarih)
    {
        (this.firma, this.baslik, this.altBaslik, this.belgeNo) = (firma, baslik, altBaslik, belgeNo);
        this.tarih = tarih.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
    }

    const string Stil = "body{font-family:sans-serif;font-size:12px;margin:24px}header{border-bottom:2px solid #333;margin-bottom:12px}"
        + ".firma{font-weight:bold;font-size:16px}h1{font-size:18px;margin:4px 0}.iki{display:flex;gap:16px;margin:8px 0}"
        + ".iki>div{flex:1}.kutu{border:1px solid #999;padding:6px;margin:6px 0}.kutu h2{font-size:13px;margin:0 0 4px}"
        + "table{border-collapse:collapse;width:100%;margin:6px 0}th,td{border:1px solid #bbb;padding:3px;text-align:left;vertical-align:top}"
        + ".tanim td,.toplam td{border:none}.sag{text-align:right}.toplam{width:auto;margin-left:auto}.not{font-size:11px;color:#444}"
        + ".imzalar{display:flex;gap:32px;margin-top:32px}.imza{flex:1;text-align:center}.imza .cizgi{border-top:1px solid #333;margin-top:40px}"
        + ".svg svg{height:100%;width:auto}";

    /// <summary>The whole page.</summary>
    public string Html =>
        "<!DOCTYPE html>\n<html lang=\"tr\"><head><meta charset=\"utf-8\"><title>" + Duz(baslik) + "</title><style>" + Stil
        + "</style></head>\n<body><header><div class=\"firma\">" + Duz(firma) + "</div><h1>" + Duz(baslik) + "</h1><div>"
        + Duz(altBaslik) + "</div><div>" + (belgeNo is null ? "" : Duz(belgeNo) + " · ") + tarih + "</div></header>\n"
        + govde + "</body></html>\n";

    public void IkiSutun(Action<BelgeYazici> sol, Action<BelgeYazici> sag)
    {
        govde.Append("<div class=\"iki\"><div>");
        sol(this);
        govde.Append("</div><div>");
        sag(this);
        govde.Append("</div></div>\n");
    }

    public void Kutu(string baslik, Action<BelgeYazici> icerik)
    {
        govde.Append("<div class=\"kutu\"><h2>").Append(Bicimle(baslik)).Append("</h2>");
        icerik(this);
        govde.Append("</div>\n");
    }

    public void TanimTablosu(IEnumerable<(string Etiket, string Deger)> satirlar) => Ciftler("tanim", satirlar);

    public void Toplamlar(IEnumerable<(string Etiket, string Deger)> satirlar) => Ciftler("toplam", satirlar);

    void Ciftler(string sinif, IEnumerable<(string Etiket, string Deger)> satirlar)
    {
        govde.Append("<table class=\"").Append(sinif).Append("\">");
        foreach (var (e, d) in satirlar)
            govde.Append("<tr><td>").Append(Bicimle(e)).Append("</td><td").Append(sinif == "toplam" ? " class=\"sag\"" : "")
                .Append('>').Append(Bicimle(d)).Append("</td></tr>");
        govde.Append("</table>\n");
    }

    public void Tablo(string[] basliklar, List<IReadOnlyList<string>> satirlar, int[] sagaYasli)
    {
        string HucreAc(string etiket, int i) => "<" + etiket + (sagaYasli.Contains(i) ? " class=\"sag\">" : ">");
        govde.Append("<table class=\"veri\"><tr>");
        for (var i = 0; i < basliklar.Length; i++) govde.Append(HucreAc("th", i)).Append(Bicimle(basliklar[i])).Append("</th>");
        govde.Append("</tr>");
        foreach (var satir in satirlar)
        {
            govde.Append("<tr>");
            for (var i = 0; i < satir.Count; i++) govde.Append(HucreAc("td", i)).Append(Bicimle(satir[i])).Append("</td>");
            govde.Append("</tr>");
        }
        govde.Append("</table>\n");
    }

    public void Not(string metin) => govde.Append("<p class=\"not\">").Append(Bicimle(metin)).Append("</p>\n");

    public void Paragraf(string metin) => govde.Append("<p>").Append(Bicimle(metin)).Append("</p>\n");

    public void Imzalar(params Imza[] imzalar)
    {
        govde.Append("<div class=\"imzalar\">");
        foreach (var imza in imzalar)
            govde.Append("<div class=\"imza\"><div>").Append(Duz(imza.Baslik)).Append("</div><div><b>").Append(Duz(imza.Ad))
                .Append("</b></div><div class=\"cizgi\">").Append(Duz(imza.Aciklama ?? "")).Append("</div></div>");
        govde.Append("</div>\n");
    }

    /// <summary>An inline SVG image drawn at the given height (points).</summary>
    public void Svg(string svg, int yukseklik) =>
        govde.Append("<div class=\"svg\" style=\"height:").Append(yukseklik).Append("pt\">").Append(svg).Append("</div>\n");

    public void Cizgi() => govde.Append("<hr>\n");

    static string Duz(string metin) =>
        metin.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");

    /// <summary>Markup → HTML: escaped text, **bold**, "\n" a break; a backslash makes the next character literal.</summary>
    static string Bicimle(string metin)
    {
        var s = new StringBuilder();
        var kalin = false;
        for (var i = 0; i < metin.Length; i++)
        {
            var c = metin[i];
            if (c == '\\' && i + 1 < metin.Length) s.Append(Duz(metin[++i].ToString()));
            else if (c == '*' && i + 1 < metin.Length && metin[i + 1] == '*') { s.Append(kalin ? "</b>" : "<b>"); kalin = !kalin; i++; }
            else if (c == '\n') s.Append("<br>");
            else s.Append(Duz(c.ToString()));
        }
        if (kalin) s.Append("</b>");
        return s.ToString();
    }
}
