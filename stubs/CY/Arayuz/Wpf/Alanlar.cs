// Stand-in for the maker's framework (CY.Arayuz), which is not in the repository and cannot be had:
// the field controls, choice items, table columns and page content that pages are built with.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace CY.Arayuz;

/// <summary>A stack with a gap (Aralik) before every child but the first, unless the child has its own margin.</summary>
public class Yigin : StackPanel
{
    public double Aralik { get; set; }

    internal static Yigin Yap(Orientation yon, double aralik, UIElement?[] ogeler)
    {
        var y = new Yigin { Orientation = yon, Aralik = aralik };
        foreach (var o in ogeler)
            if (o is not null) y.Children.Add(o);
        return y;
    }

    protected override void OnVisualChildrenChanged(DependencyObject? eklenen, DependencyObject? cikan)
    {
        base.OnVisualChildrenChanged(eklenen, cikan);
        if (eklenen is not FrameworkElement f) return;
        if (Orientation == Orientation.Horizontal && f.VerticalAlignment == VerticalAlignment.Stretch) f.VerticalAlignment = VerticalAlignment.Center;
        if (Children.Count > 1 && f.Margin == default)
            f.Margin = Orientation == Orientation.Vertical ? new Thickness(0, Aralik, 0, 0) : new Thickness(Aralik, 0, 0, 0);
    }
}

/// <summary>The base of the field controls: an optional label above the input.</summary>
public abstract class GirdiKutusu : StackPanel
{
    protected void Etiketle(string? etiket)
    {
        if (etiket is not null)
            Children.Add(new TextBlock { Text = etiket, FontSize = 12, Foreground = Tema.Firca("gri"), Margin = new Thickness(0, 0, 0, 3), TextWrapping = TextWrapping.Wrap });
    }
}

public sealed class SecimAlani : GirdiKutusu
{
    public ComboBox Kutu { get; } = new() { MinWidth = 120 };

    internal SecimAlani(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili, string? bos, bool aramali, string? ipucu)
    {
        Etiketle(etiket);
        if (bos is not null) Kutu.Items.Add(new SecimOgesi("", bos));
        foreach (var o in ogeler) Kutu.Items.Add(o);
        Kutu.SelectedItem = Kutu.Items.Cast<SecimOgesi>().FirstOrDefault(o => o.Deger == (secili ?? ""))
            ?? (bos is not null ? Kutu.Items[0] : null);
        if (aramali) { Kutu.IsEditable = true; Kutu.IsTextSearchEnabled = true; Kutu.ToolTip = ipucu; }
        Children.Add(Kutu);
    }

    /// <summary>The chosen item's value; null for none or the empty item.</summary>
    public string? SeciliDeger => Kutu.SelectedItem is SecimOgesi { Deger.Length: > 0 } o ? o.Deger : null;
}

public sealed class SayiAlani : GirdiKutusu
{
    static readonly CultureInfo TrK = CultureInfo.GetCultureInfo("tr-TR");
    readonly int basamak;
    readonly decimal? enAz, enCok;
    bool sabit = true;

    public TextBox Kutu { get; } = new() { TextAlignment = TextAlignment.Right, MinWidth = 70 };

    internal SayiAlani(string? etiket, decimal? deger, int basamak, string? birim, decimal? enAz, decimal? enCok)
    {
        this.basamak = Math.Max(0, basamak);
        this.enAz = enAz;
        this.enCok = enCok;
        Etiketle(etiket);
        if (birim is null) Children.Add(Kutu);
        else
        {
            var d = new DockPanel();
            var b = new TextBlock { Text = birim, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Foreground = Tema.Firca("gri") };
            DockPanel.SetDock(b, Dock.Right);
            d.Children.Add(b);
            d.Children.Add(Kutu);
            Children.Add(d);
        }
        Yaz(deger);
        Kutu.LostFocus += (_, _) => { if (Deger is { } v) Yaz(v); };
    }

    /// <summary>True: always shows all decimals ("12,50"); false: only those needed ("12,5").</summary>
    public bool SabitBasamak { get => sabit; set { sabit = value; Yaz(Deger); } }

    /// <summary>The typed number ("1.234,5" or "1234.5"), rounded and kept within the bounds; null when empty or not a number.</summary>
    public decimal? Deger
    {
        get
        {
            var s = Kutu.Text.Trim().Replace(" ", "");
            if (s.Length == 0 || !decimal.TryParse(s, NumberStyles.Number, s.Contains(',') ? TrK : CultureInfo.InvariantCulture, out var d)) return null;
            if (enAz is { } a && d < a) d = a;
            if (enCok is { } c && d > c) d = c;
            return Math.Round(d, basamak);
        }
    }

    // No group separators, so the text reads back as the same number.
    void Yaz(decimal? d) => Kutu.Text = d is not { } v ? "" : v.ToString(sabit ? "F" + basamak : "0." + new string('#', Math.Max(1, basamak)), TrK);
}

public sealed class MetinAlani : GirdiKutusu
{
    public TextBox Kutu { get; } = new() { MinWidth = 120 };

    internal MetinAlani(string? etiket, string? deger, string? ipucu)
    {
        Etiketle(etiket);
        Kutu.Text = deger ?? "";
        if (ipucu is null) { Children.Add(Kutu); return; }
        // The hint shows over the empty box.
        var g = new Grid();
        var ip = new TextBlock { Text = ipucu, Foreground = Tema.Firca("gri"), IsHitTestVisible = false, Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        void Goster() => ip.Visibility = Kutu.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        Goster();
        Kutu.TextChanged += (_, _) => Goster();
        g.Children.Add(Kutu);
        g.Children.Add(ip);
        Children.Add(g);
    }

    public string Deger { get => Kutu.Text; set => Kutu.Text = value ?? ""; }
}

public sealed class TarihAlani : GirdiKutusu
{
    public DatePicker Kutu { get; } = new();

    internal TarihAlani(string? etiket, DateTime? deger)
    {
        Etiketle(etiket);
        Kutu.SelectedDate = deger?.Date;
        Children.Add(Kutu);
    }

    public DateTime? Deger => Kutu.SelectedDate?.Date;
}

public sealed class OnayAlani : GirdiKutusu
{
    public CheckBox Kutu { get; } = new() { VerticalContentAlignment = VerticalAlignment.Center };

    internal OnayAlani(string metin, bool deger)
    {
        Kutu.Content = new TextBlock { Text = metin, TextWrapping = TextWrapping.Wrap };
        Kutu.IsChecked = deger;
        Children.Add(Kutu);
    }

    public bool Deger => Kutu.IsChecked == true;
}

/// <summary>A choice: the stored value and the text shown.</summary>
public sealed class SecimOgesi
{
    public string Deger { get; }
    public string Metin { get; }
    public SecimOgesi(string deger, string metin) { Deger = deger; Metin = metin; }
    public override string ToString() => Metin;
}

public enum AlanGenisligi { Yarim, Tam }

/// <summary>
/// A table column: title, right-aligned number column, width ("Auto", "2*", "*", pixels; default one
/// share). A string converts: "Başlık" or "Başlık:sag" (right-aligned).
/// </summary>
public sealed class TabloSutunu
{
    public string Baslik { get; }
    public bool Sayi { get; }
    public string? Genislik { get; }

    public TabloSutunu(string baslik, bool sayi = false, string? genislik = null, int enAz = 0, bool kalin = false)
    {
        Baslik = baslik; Sayi = sayi; Genislik = genislik;
    }

    public static implicit operator TabloSutunu(string s) =>
        s.EndsWith(":sag", StringComparison.Ordinal) ? new(s[..^4], true) : new(s);

    internal GridLength GridGenislik() => Genislik switch
    {
        null or "" => new GridLength(1, GridUnitType.Star),
        "Auto" => GridLength.Auto,
        "*" => new GridLength(1, GridUnitType.Star),
        var g when g.EndsWith('*') => new GridLength(double.Parse(g[..^1], CultureInfo.InvariantCulture), GridUnitType.Star),
        var g => new GridLength(double.Parse(g, CultureInfo.InvariantCulture)),
    };
}

/// <summary>What a page returns when it has its own title, subtitle or action buttons.</summary>
public sealed class SayfaIcerigi
{
    public UIElement Icerik { get; }
    public string? Baslik { get; }
    public string? AltBaslik { get; set; }
    public List<UIElement> Aksiyonlar { get; } = new();

    public SayfaIcerigi(UIElement icerik, string? baslik = null) { Icerik = icerik; Baslik = baslik; }
}
