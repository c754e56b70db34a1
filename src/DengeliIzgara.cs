/*
 * A panel that lays out its visible children in equal-width columns, filled row by row.
 * MeasureOverride picks the column count for the available width, measures each row and stores the
 * tallest height of each row in _satirlar. ArrangeOverride recomputes the column count for the
 * final width and places children using those stored heights, so it depends on the measure pass
 * having run first.
 */
using System.Windows;
using System.Windows.Controls;

namespace SalonRitim;

/// <summary>Kutuları verilen sütun sayısında ve satır başına eşit genişlikle dizer; sütun genişliği
/// <see cref="EnAzGenislik"/> pikselin altına düşerse sütun sayısını azaltır.</summary>
public sealed class DengeliIzgara : Panel
{
    public int Sutun { get; set; } = 4;
    public double EnAzGenislik { get; set; } = 250;
    public double Aralik { get; set; } = 16;

    /// <summary>
    /// Heights of each row from the last measure pass, in row order, reused by ArrangeOverride.
    /// </summary>
    private readonly List<double> _satirlar = new();

    private int EtkinSutun(double genislik)
    {
        int s = Math.Max(1, Sutun);
        // An unknown or non-positive width keeps the configured count, with a floor of 1. Example:
        // width 900, Aralik 16, Sutun 4 gives (900−48)/4 = 213 < 250, so 2 columns: (900−16)/2 =
        // 442.
        if (double.IsInfinity(genislik) || genislik <= 0) return s;
        // Sütun genişliği EnAzGenislik'in altındaysa sütun sayısını azalt (çiftse yarıya, tekse bir eksik).
        while (s > 1 && (genislik - Aralik * (s - 1)) / s < EnAzGenislik) s = s % 2 == 0 ? s / 2 : s - 1;
        return s;
    }

    /// <summary>
    /// Collapsed children take no cell, so they do not leave gaps in the grid.
    /// </summary>
    private List<UIElement> Gorunurler() => InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();

    protected override Size MeasureOverride(Size alan)
    {
        var cocuklar = Gorunurler();
        // With unbounded width, layout assumes 1000 pixels and reports that as its desired width.
        double w = double.IsInfinity(alan.Width) ? 1000 : alan.Width;
        int s = EtkinSutun(w);
        double cw = Math.Max(0, (w - Aralik * (s - 1)) / s);
        _satirlar.Clear();
        double toplam = 0;
        for (int i = 0; i < cocuklar.Count; i += s)
        {
            double h = 0;
            for (int j = i; j < Math.Min(i + s, cocuklar.Count); j++)
            {
                // Height is unbounded so each child reports its natural height for the fixed
                // column width.
                cocuklar[j].Measure(new Size(cw, double.PositiveInfinity));
                h = Math.Max(h, cocuklar[j].DesiredSize.Height);
            }
            _satirlar.Add(h);
            toplam += h;
        }
        // Gaps come only between rows, so n rows add n−1 gaps.
        if (_satirlar.Count > 1) toplam += Aralik * (_satirlar.Count - 1);
        return new Size(double.IsInfinity(alan.Width) ? w : alan.Width, toplam);
    }

    protected override Size ArrangeOverride(Size boyut)
    {
        var cocuklar = Gorunurler();
        int s = EtkinSutun(boyut.Width);
        double cw = Math.Max(0, (boyut.Width - Aralik * (s - 1)) / s);
        double y = 0;
        int satir = 0;
        for (int i = 0; i < cocuklar.Count; i += s)
        {
            // If the arrange width yields a different column count than measure did, extra rows
            // get height 0.
            double h = satir < _satirlar.Count ? _satirlar[satir] : 0;
            for (int j = i; j < Math.Min(i + s, cocuklar.Count); j++)
                cocuklar[j].Arrange(new Rect((j - i) * (cw + Aralik), y, cw, h));
            y += h + Aralik;
            satir++;
        }
        return boyut;
    }
}
