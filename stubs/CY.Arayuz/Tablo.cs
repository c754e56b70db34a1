// Replacement for the unavailable CY framework (CY.Arayuz): tables (TabloSutunu, TabloGorunumu, Ui.Tablo).
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace CY.Arayuz;

/// <summary>A table column: title, right-aligned, width ("Auto", "*", "1.6*" or pixels "90"), minimum width, wrapping text.</summary>
public sealed record TabloSutunu(string Baslik, bool Sag = false, string Oran = "Auto", double MinGenislik = 0, bool Sarmala = false)
{
    /// <summary>"Başlık" or "Başlık:sag" (right-aligned); a further part may give the width ("Başlık:sag:*").</summary>
    public static implicit operator TabloSutunu(string tanim)
    {
        var parcalar = (tanim ?? "").Split(':');
        var sutun = new TabloSutunu(parcalar[0]);
        foreach (var p in parcalar.Skip(1).Select(x => x.Trim()))
        {
            if (p.ToLowerInvariant() is "sag" or "sağ" or "right") sutun = sutun with { Sag = true };
            else if (p.Length > 0) sutun = sutun with { Oran = p };
        }
        return sutun;
    }

    /// <summary>The column width as a GridLength ("Auto" for anything unreadable).</summary>
    public GridLength Genislik()
    {
        var o = (Oran ?? "").Trim();
        var inv = CultureInfo.InvariantCulture;
        if (o == "*") return new GridLength(1, GridUnitType.Star);
        if (o.EndsWith('*') && double.TryParse(o[..^1], NumberStyles.Float, inv, out var y) && y > 0) return new GridLength(y, GridUnitType.Star);
        if (double.TryParse(o, NumberStyles.Float, inv, out var px) && px > 0) return new GridLength(px);
        return GridLength.Auto;
    }
}

/// <summary>A table: a Border whose Child is the Grid <see cref="Izgara"/> (header row, data rows, optional footer).</summary>
public class TabloGorunumu : Border
{
    public Grid Izgara { get; }

    public TabloGorunumu(IReadOnlyList<TabloSutunu> sutunlar, IReadOnlyList<object?[]> satirlar, object?[]? toplam, string bosMetin)
    {
        Izgara = new Grid();
        foreach (var s in sutunlar)
            Izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = s.Genislik(), MinWidth = s.MinGenislik });
        int n = Math.Max(1, sutunlar.Count);
        if (sutunlar.Count == 0) Izgara.ColumnDefinitions.Add(new ColumnDefinition());

        Satir(0, sutunlar.Select(s => (object?)Ui.UstBaslik(s.Baslik).Tap(t => t.Margin = new Thickness(0))).ToArray(), sutunlar, "HeaderBrush", false);
        if (satirlar.Count == 0)
        {
            var bos = Ui.Yazi(bosMetin, soluk: true, boyut: 12.5, sarmala: true);
            bos.TextAlignment = TextAlignment.Center;
            var hucre = new Border { Padding = new Thickness(12, 18, 12, 18), Child = bos };
            Izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(hucre, 1);
            Grid.SetColumnSpan(hucre, n);
            Izgara.Children.Add(hucre);
        }
        for (int i = 0; i < satirlar.Count; i++)
            Satir(i + 1, satirlar[i], sutunlar, null, false);
        if (toplam != null)
            Satir(Math.Max(1, satirlar.Count) + 1, toplam, sutunlar, "HeaderBrush", true);
        Child = Izgara;
    }

    /// <summary>Adds one row: a bordered cell per column; strings become text, elements are placed as given, null leaves the cell empty.</summary>
    void Satir(int satir, object?[] hucreler, IReadOnlyList<TabloSutunu> sutunlar, string? zemin, bool toplamSatiri)
    {
        while (Izgara.RowDefinitions.Count <= satir) Izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        int n = Math.Max(1, sutunlar.Count);
        for (int j = 0; j < n; j++)
        {
            var sutun = j < sutunlar.Count ? sutunlar[j] : new TabloSutunu("");
            var hucre = new Border
            {
                Padding = new Thickness(j == 0 ? 12 : 8, 8, j == n - 1 ? 12 : 8, 8),
                BorderThickness = toplamSatiri ? new Thickness(0, 1, 0, 0) : new Thickness(0, 0, 0, 1),
                Child = Icerik(j < hucreler.Length ? hucreler[j] : null, sutun, toplamSatiri),
            };
            hucre.SetResourceReference(Border.BorderBrushProperty, toplamSatiri ? "LineStrongBrush" : "LineBrush");
            if (zemin != null) hucre.SetResourceReference(Border.BackgroundProperty, zemin);
            Grid.SetRow(hucre, satir);
            Grid.SetColumn(hucre, j);
            Izgara.Children.Add(hucre);
        }
    }

    static UIElement? Icerik(object? deger, TabloSutunu sutun, bool kalin)
    {
        if (deger is null) return null;
        if (deger is UIElement e)
        {
            if (sutun.Sag && e is FrameworkElement fe && fe.HorizontalAlignment == HorizontalAlignment.Stretch)
                fe.HorizontalAlignment = HorizontalAlignment.Right;
            return e;
        }
        var metin = deger as string ?? Convert.ToString(deger, CultureInfo.GetCultureInfo("tr-TR")) ?? "";
        var t = Ui.Yazi(metin, boyut: 12.5, kalin: kalin, sarmala: sutun.Sarmala);
        t.VerticalAlignment = VerticalAlignment.Center;
        if (sutun.Sag) { t.HorizontalAlignment = HorizontalAlignment.Right; t.TextAlignment = TextAlignment.Right; }
        return t;
    }
}

public static partial class Ui
{
    /// <summary>
    /// A table of string / element / null cells. The empty-table text is <paramref name="bosIleti"/> or any of its
    /// spellings at the call sites (emptyText, bos, bosMetni, bosMesaj, bosMesaji); <paramref name="toplam"/> adds a
    /// footer row. <paramref name="bilinmiyor4"/> (always null at the call sites) and <paramref name="bilinmiyor6"/>
    /// (true once) have no known meaning and change nothing.
    /// </summary>
    public static TabloGorunumu Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<object?[]> satirlar, object?[]? toplam = null,
        object? bilinmiyor4 = null, string? bosIleti = null, bool bilinmiyor6 = false, string? emptyText = null, string? bos = null,
        string? bosMetni = null, string? bosMesaj = null, string? bosMesaji = null)
        => new(sutunlar.ToList(), satirlar.ToList(), toplam,
            bosIleti ?? emptyText ?? bos ?? bosMetni ?? bosMesaj ?? bosMesaji ?? "Kayıt yok.");
}
