// Replacement for the unavailable CY framework (CY.Arayuz): the widget factory Ui (layout, text, cards, badges, buttons).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Width of a field in Ui.Form, in twelfths of the row: Tam 12, Yarim 6, UcteBir/Ucte 4, IkiUcte 8, Ceyrek 3.</summary>
public enum AlanGenisligi
{
    Tam = 0,
    Yarim = 1,
    UcteBir = 2,
    Ucte = 2,
    IkiUcte = 3,
    Ceyrek = 4,
}

/// <summary>Static WPF element factory. Colours come from the theme (Tema.Kaynaklar) through resource references.</summary>
public static partial class Ui
{
    // ------------------------------------------------------------------ layout

    /// <summary>Vertical stack with a gap between the visible children; null children are skipped.</summary>
    public static StackPanel Dikey(double aralik, params UIElement?[] ogeler) => Yigin(Orientation.Vertical, aralik, ogeler);

    /// <summary>Horizontal stack with a gap between the visible children; null children are skipped.</summary>
    public static StackPanel Yatay(double aralik, params UIElement?[] ogeler) => Yigin(Orientation.Horizontal, aralik, ogeler);

    static StackPanel Yigin(Orientation yon, double aralik, UIElement?[] ogeler)
    {
        var p = new AralikliYigin { Orientation = yon, Aralik = aralik };
        foreach (var o in ogeler)
            if (o != null) p.Children.Add(o);
        return p;
    }

    /// <summary>Grid of equal cells: up to <paramref name="sutun"/> columns, fewer when a cell would be narrower than <paramref name="enAzGenislik"/>.</summary>
    public static UIElement Izgara(IEnumerable<UIElement> ogeler, int sutun, double aralik = 16, double enAzGenislik = 0)
    {
        var p = new IzgaraPaneli { Sutun = Math.Max(1, sutun), Aralik = aralik, EnAzGenislik = enAzGenislik };
        foreach (var o in ogeler) p.Children.Add(o);
        return p;
    }

    /// <summary>Columns sharing the width by weight, with a gap between them.</summary>
    public static UIElement Kolonlar(double aralik, params (UIElement Oge, double Oran)[] kolonlar)
    {
        var g = new Grid();
        for (int i = 0; i < kolonlar.Length; i++)
        {
            if (i > 0) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(aralik) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(0.01, kolonlar[i].Oran), GridUnitType.Star) });
            Grid.SetColumn(kolonlar[i].Oge, g.ColumnDefinitions.Count - 1);
            g.Children.Add(kolonlar[i].Oge);
        }
        return g;
    }

    /// <summary>Form layout: fields fill rows of twelve parts by their width and wrap to the next row.</summary>
    public static UIElement Form(params (UIElement Girdi, AlanGenisligi Genislik)[] alanlar)
    {
        const double bosluk = 14;
        var g = new Grid { Margin = new Thickness(-bosluk / 2, 0, -bosluk / 2, 0) };
        for (int i = 0; i < 12; i++) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        int satir = -1, sutun = 12;
        foreach (var (girdi, genislik) in alanlar)
        {
            int pay = genislik switch
            {
                AlanGenisligi.Yarim => 6,
                AlanGenisligi.UcteBir => 4,
                AlanGenisligi.IkiUcte => 8,
                AlanGenisligi.Ceyrek => 3,
                _ => 12,
            };
            if (sutun + pay > 12)
            {
                satir++;
                sutun = 0;
                g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            var hucre = new Border { Padding = new Thickness(bosluk / 2, 0, bosluk / 2, 12), Child = girdi };
            Grid.SetRow(hucre, satir);
            Grid.SetColumn(hucre, sutun);
            Grid.SetColumnSpan(hucre, pay);
            g.Children.Add(hucre);
            sutun += pay;
        }
        return g;
    }

    /// <summary>A card: a Border whose Child is a DockPanel with the header on top and the body (padded) as the last child.</summary>
    public static Border Kart(UIElement icerik, string? baslik = null, UIElement? sagUst = null, string? altBaslik = null)
    {
        var govde = new DockPanel { LastChildFill = true };
        if (baslik != null || sagUst != null || altBaslik != null)
        {
            var ust = new DockPanel { Margin = new Thickness(18, 14, 18, 0) };
            DockPanel.SetDock(ust, Dock.Top);
            if (sagUst != null)
            {
                DockPanel.SetDock(sagUst, Dock.Right);
                if (sagUst is FrameworkElement fe) fe.VerticalAlignment = VerticalAlignment.Center;
                ust.Children.Add(sagUst);
            }
            var basliklar = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            if (!string.IsNullOrEmpty(baslik)) basliklar.Children.Add(Yazi(baslik, boyut: 15, kalin: true, sarmala: true));
            if (!string.IsNullOrEmpty(altBaslik)) basliklar.Children.Add(Yazi(altBaslik, soluk: true, boyut: 12, sarmala: true).Tap(t => t.Margin = new Thickness(0, 2, 0, 0)));
            ust.Children.Add(basliklar);
            govde.Children.Add(ust);
        }
        govde.Children.Add(new Border { Padding = new Thickness(18, 12, 18, 16), Child = icerik });
        var kart = new Border { CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1), Child = govde, SnapsToDevicePixels = true };
        kart.SetResourceReference(Border.BackgroundProperty, "CardBrush");
        kart.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return kart;
    }

    /// <summary>A titled section with a rule under the title.</summary>
    public static UIElement Bolum(string baslik, UIElement icerik)
    {
        var baslikYazi = Yazi(baslik, boyut: 14, kalin: true, sarmala: true);
        var cizgi = Ayrac(4, 10);
        return new StackPanel { Margin = new Thickness(0, 6, 0, 6), Children = { baslikYazi, cizgi, icerik } };
    }

    /// <summary>A thin horizontal rule with space above and below.</summary>
    public static UIElement Ayrac(double ust, double alt)
    {
        var b = new Border { Height = 1, Margin = new Thickness(0, ust, 0, alt), SnapsToDevicePixels = true };
        b.SetResourceReference(Border.BackgroundProperty, "LineBrush");
        return b;
    }

    // ------------------------------------------------------------------ text

    /// <summary>A text; <paramref name="soluk"/> (alias <paramref name="ikincil"/>) uses the muted colour.</summary>
    public static TextBlock Yazi(string metin, bool soluk = false, double boyut = 13, bool kalin = false, bool sarmala = false, bool ikincil = false)
    {
        var t = new TextBlock
        {
            Text = metin,
            FontSize = boyut,
            FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal,
            TextWrapping = sarmala ? TextWrapping.Wrap : TextWrapping.NoWrap,
            TextTrimming = sarmala ? TextTrimming.None : TextTrimming.CharacterEllipsis,
        };
        t.SetResourceReference(TextBlock.ForegroundProperty, soluk || ikincil ? "MutedBrush" : "TextBrush");
        return t;
    }

    /// <summary>A muted hint text (wraps).</summary>
    public static TextBlock Ipucu(string metin) => Yazi(metin, soluk: true, boyut: 12, sarmala: true);

    /// <summary>A small upper-case caption.</summary>
    public static TextBlock UstBaslik(string metin)
    {
        var t = Yazi(Tr.TrBuyuk(metin), soluk: true, boyut: 11, kalin: true);
        t.Margin = new Thickness(0, 4, 0, 2);
        return t;
    }

    /// <summary>A heading; level 1 is the largest.</summary>
    public static TextBlock Baslik(string metin, int seviye)
        => Yazi(metin, boyut: seviye switch { <= 1 => 22, 2 => 18, 3 => 15, _ => 13.5 }, kalin: true, sarmala: true);

    /// <summary>A message box: tur bilgi, uyari, hata or basari.</summary>
    public static FrameworkElement Uyari(string metin, string tur = "bilgi")
    {
        var renk = TurRengi(tur);
        var simge = Simge(tur is "uyari" or "hata" or "basari" ? tur : "bilgi", 14);
        simge.Margin = new Thickness(0, 1, 10, 0);
        simge.VerticalAlignment = VerticalAlignment.Top;
        simge.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk));
        var yazi = Yazi(metin, boyut: 12.5, sarmala: true);
        yazi.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        var ic = new DockPanel();
        DockPanel.SetDock(simge, Dock.Left);
        ic.Children.Add(simge);
        ic.Children.Add(yazi);
        var b = new Border { CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), Padding = new Thickness(12, 9, 12, 9), Child = ic };
        b.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        b.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
        return b;
    }

    static string TurRengi(string tur) => tur switch
    {
        "uyari" => "sari",
        "hata" => "kirmizi",
        "basari" => "yesil",
        _ => "mavi",
    };

    /// <summary>A small coloured pill.</summary>
    public static FrameworkElement Rozet(string metin, string renk, bool kucuk = false)
    {
        var t = Yazi(metin, boyut: kucuk ? 11 : 12, kalin: true);
        t.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        var b = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = kucuk ? new Thickness(7, 1, 7, 2) : new Thickness(9, 3, 9, 3),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Child = t,
        };
        b.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        return b;
    }

    /// <summary>An empty-state message with a large icon.</summary>
    public static UIElement Bos(string metin, string ikon)
    {
        var s = Simge(ikon, 30);
        s.HorizontalAlignment = HorizontalAlignment.Center;
        s.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        var t = Yazi(metin, soluk: true, boyut: 13, sarmala: true);
        t.TextAlignment = TextAlignment.Center;
        t.HorizontalAlignment = HorizontalAlignment.Center;
        t.MaxWidth = 460;
        return new StackPanel { Margin = new Thickness(16, 28, 16, 28), Children = { s, t.Tap(x => x.Margin = new Thickness(0, 10, 0, 0)) } };
    }

    /// <summary>A statistic tile: icon, caption, value and an optional note.</summary>
    public static UIElement Istatistik(string baslik, string deger, string ikon, string renk, string? alt = null)
    {
        var karo = SimgeKarosu(ikon, renk, 40);
        karo.VerticalAlignment = VerticalAlignment.Top;
        karo.Margin = new Thickness(0, 0, 12, 0);
        var yazilar = new StackPanel { Children = { Yazi(baslik, soluk: true, boyut: 12), Yazi(deger, boyut: 20, kalin: true) } };
        if (!string.IsNullOrEmpty(alt)) yazilar.Children.Add(Yazi(alt, soluk: true, boyut: 11.5, sarmala: true));
        var ic = new DockPanel();
        DockPanel.SetDock(karo, Dock.Left);
        ic.Children.Add(karo);
        ic.Children.Add(yazilar);
        var b = new Border { CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1), Padding = new Thickness(16, 14, 16, 14), Child = ic };
        b.SetResourceReference(Border.BackgroundProperty, "CardBrush");
        b.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return b;
    }

    /// <summary>A progress bar: <paramref name="oran"/> from 0 to 1, filled in the palette colour.</summary>
    public static FrameworkElement IlerlemeCubugu(double oran, string renk, double kalinlik)
    {
        var o = double.IsNaN(oran) ? 0 : Math.Clamp(oran, 0, 1);
        var g = new Grid { Height = kalinlik, VerticalAlignment = VerticalAlignment.Center };
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(o, GridUnitType.Star) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - o, GridUnitType.Star) });
        var ray = new Border { CornerRadius = new CornerRadius(kalinlik / 2) };
        ray.SetResourceReference(Border.BackgroundProperty, "LineBrush");
        Grid.SetColumnSpan(ray, 2);
        var dolu = new Border { CornerRadius = new CornerRadius(kalinlik / 2) };
        dolu.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk));
        g.Children.Add(ray);
        g.Children.Add(dolu);
        return g;
    }

    /// <summary>A square tile with an icon in the palette colour.</summary>
    public static FrameworkElement SimgeKarosu(string ikon, string renk, double boyut)
    {
        var s = Simge(ikon, boyut * 0.45);
        s.HorizontalAlignment = HorizontalAlignment.Center;
        s.VerticalAlignment = VerticalAlignment.Center;
        s.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        var b = new Border { Width = boyut, Height = boyut, CornerRadius = new CornerRadius(boyut / 4), Child = s };
        b.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        return b;
    }

    /// <summary>A list row: icon tile (or colour mark), title and subtitle; clickable when <paramref name="tikla"/> is given.</summary>
    public static UIElement ListeOgesi(string baslik, string alt, string renk, string? ikon, Action? tikla)
    {
        FrameworkElement sol = ikon != null
            ? SimgeKarosu(ikon, renk, 32)
            : new Border { Width = 4, CornerRadius = new CornerRadius(2) }.Tap(x => x.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk)));
        sol.Margin = new Thickness(0, 0, 10, 0);
        DockPanel.SetDock(sol, Dock.Left);
        var yazilar = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { Yazi(baslik, boyut: 13, kalin: true) } };
        if (!string.IsNullOrEmpty(alt)) yazilar.Children.Add(Yazi(alt, soluk: true, boyut: 12));
        var b = new Border { CornerRadius = new CornerRadius(8), Padding = new Thickness(8, 6, 8, 6), Background = Brushes.Transparent, Child = new DockPanel { Children = { sol, yazilar } } };
        if (tikla != null)
        {
            b.Cursor = Cursors.Hand;
            b.MouseEnter += (_, _) => b.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
            b.MouseLeave += (_, _) => b.Background = Brushes.Transparent;
            b.MouseLeftButtonUp += (_, e) => { e.Handled = true; tikla(); };
        }
        return b;
    }

    /// <summary>Horizontal bar chart of (label, value); <paramref name="bicim"/> "para" formats money, "yuzde" a percentage.</summary>
    public static UIElement CubukGrafik(IEnumerable<(string Etiket, double Deger)> veri, string bicim)
    {
        var liste = veri.ToList();
        if (liste.Count == 0) return Bos("Gösterilecek veri yok.", "grafik");
        double enBuyuk = liste.Where(x => double.IsFinite(x.Deger)).Select(x => Math.Abs(x.Deger)).DefaultIfEmpty(0).Max();
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MaxWidth = 220 });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 60 });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        for (int i = 0; i < liste.Count; i++)
        {
            var (etiket, deger) = liste[i];
            if (!double.IsFinite(deger)) deger = 0;
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var e = Yazi(etiket, boyut: 12.5).Tap(t => t.Margin = new Thickness(0, 5, 12, 5));
            var c = IlerlemeCubugu(enBuyuk > 0 ? Math.Abs(deger) / enBuyuk : 0, deger < 0 ? "kirmizi" : "ana", 12);
            var d = Yazi(bicim switch
            {
                "para" => Tr.ParaBicim((decimal)deger),
                "yuzde" => "%" + Tr.SayiKisa((decimal)deger, 1),
                _ => Tr.SayiKisa((decimal)deger),
            }, boyut: 12.5, kalin: true).Tap(t => { t.Margin = new Thickness(12, 5, 0, 5); t.HorizontalAlignment = HorizontalAlignment.Right; });
            Grid.SetRow(e, i); Grid.SetRow(c, i); Grid.SetRow(d, i);
            Grid.SetColumn(c, 1); Grid.SetColumn(d, 2);
            g.Children.Add(e); g.Children.Add(c); g.Children.Add(d);
        }
        return g;
    }

    // ------------------------------------------------------------------ buttons

    /// <summary>A button; tip ana, ikincil, hayalet, basari or tehlike; the action is <paramref name="eylem"/> (alias <paramref name="onTik"/>).</summary>
    public static Button Buton(string metin, string tip = "ikincil", string? ikon = null, Action? eylem = null, string? ipucu = null, Action? onTik = null)
    {
        var b = new Button { Content = metin, ToolTip = ipucu };
        b.SetResourceReference(FrameworkElement.StyleProperty, "Buton." + (tip is "ana" or "hayalet" or "basari" or "tehlike" ? tip : "ikincil"));
        if (ikon != null) SimgeEki.SetAd(b, ikon);
        var tikla = eylem ?? onTik;
        if (tikla != null) b.Click += (_, _) => tikla();
        return b;
    }

    /// <summary>A square icon-only button with a tooltip.</summary>
    public static Button SimgeButon(string ikon, string ipucu, Action eylem)
    {
        var b = new Button { Content = Simge(ikon, 14), ToolTip = ipucu, Padding = new Thickness(7), MinWidth = 30, MinHeight = 30 };
        b.SetResourceReference(FrameworkElement.StyleProperty, "Buton.hayalet");
        b.Click += (_, _) => eylem();
        return b;
    }

    /// <summary>A link-looking button.</summary>
    public static Button Baglanti(string metin, Action tikla)
    {
        var b = new Button { Content = metin, HorizontalAlignment = HorizontalAlignment.Left };
        b.SetResourceReference(FrameworkElement.StyleProperty, "Buton.baglanti");
        b.Click += (_, _) => tikla();
        return b;
    }

    /// <summary>Button content: the text alone, or icon and text side by side.</summary>
    internal static object ButonIcerigi(string? ikon, string? metin)
    {
        if (string.IsNullOrEmpty(ikon)) return metin ?? "";
        var s = Simge(ikon, 14);
        var p = new StackPanel { Orientation = Orientation.Horizontal, Tag = metin ?? "" };
        p.Children.Add(s);
        if (!string.IsNullOrEmpty(metin))
        {
            s.Margin = new Thickness(0, 0, 7, 0);
            p.Children.Add(new TextBlock { Text = metin, VerticalAlignment = VerticalAlignment.Center });
        }
        return p;
    }

    /// <summary>The text of button content made by ButonIcerigi (or of a plain text content).</summary>
    internal static string? ButonMetni(object? icerik) => icerik switch
    {
        string s => s,
        StackPanel { Tag: string t } => t,
        TextBlock tb => tb.Text,
        _ => null,
    };

    /// <summary>An icon glyph as a TextBlock in the symbol font.</summary>
    internal static TextBlock Simge(string? ad, double boyut) => new()
    {
        Text = Simgeler.Glif(ad),
        FontFamily = new FontFamily(Simgeler.YaziTipi),
        FontSize = boyut,
        VerticalAlignment = VerticalAlignment.Center,
    };
}

/// <summary>StackPanel that leaves a fixed gap between its visible children.</summary>
sealed class AralikliYigin : StackPanel
{
    public double Aralik { get; set; }

    protected override Size MeasureOverride(Size alan)
    {
        bool dikey = Orientation == Orientation.Vertical;
        var sinir = dikey ? new Size(alan.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, alan.Height);
        double uzun = 0, kisa = 0;
        int gorunen = 0;
        foreach (UIElement c in InternalChildren)
        {
            c.Measure(sinir);
            if (c.Visibility == Visibility.Collapsed) continue;
            gorunen++;
            uzun += dikey ? c.DesiredSize.Height : c.DesiredSize.Width;
            kisa = Math.Max(kisa, dikey ? c.DesiredSize.Width : c.DesiredSize.Height);
        }
        uzun += Math.Max(0, gorunen - 1) * Aralik;
        return dikey ? new Size(kisa, uzun) : new Size(uzun, kisa);
    }

    protected override Size ArrangeOverride(Size son)
    {
        bool dikey = Orientation == Orientation.Vertical;
        double konum = 0;
        foreach (UIElement c in InternalChildren)
        {
            if (c.Visibility == Visibility.Collapsed) { c.Arrange(new Rect()); continue; }
            var d = c.DesiredSize;
            c.Arrange(dikey ? new Rect(0, konum, son.Width, d.Height) : new Rect(konum, 0, d.Width, son.Height));
            konum += (dikey ? d.Height : d.Width) + Aralik;
        }
        return son;
    }
}

/// <summary>Panel of equal-width cells in rows; the column count drops when cells would get narrower than EnAzGenislik.</summary>
sealed class IzgaraPaneli : Panel
{
    public int Sutun { get; set; } = 1;
    public double Aralik { get; set; }
    public double EnAzGenislik { get; set; }

    int SutunSayisi(double genislik)
    {
        if (double.IsInfinity(genislik) || EnAzGenislik <= 0) return Sutun;
        int n = (int)Math.Floor((genislik + Aralik) / (EnAzGenislik + Aralik));
        return Math.Clamp(n, 1, Sutun);
    }

    List<UIElement> Gorunenler() => InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();

    protected override Size MeasureOverride(Size alan)
    {
        int n = SutunSayisi(alan.Width);
        double hucre = double.IsInfinity(alan.Width) ? double.PositiveInfinity : Math.Max(0, (alan.Width - Aralik * (n - 1)) / n);
        foreach (UIElement c in InternalChildren) c.Measure(new Size(hucre, double.PositiveInfinity));
        var ogeler = Gorunenler();
        double yukseklik = 0, enGenis = 0;
        for (int i = 0; i < ogeler.Count; i += n)
        {
            var satir = ogeler.Skip(i).Take(n).ToList();
            yukseklik += satir.Max(c => c.DesiredSize.Height) + (i > 0 ? Aralik : 0);
            enGenis = Math.Max(enGenis, satir.Max(c => c.DesiredSize.Width));
        }
        double genislik = double.IsInfinity(alan.Width) ? Math.Max(enGenis, EnAzGenislik) * n + Aralik * (n - 1) : alan.Width;
        return new Size(genislik, yukseklik);
    }

    protected override Size ArrangeOverride(Size son)
    {
        int n = SutunSayisi(son.Width);
        double hucre = Math.Max(0, (son.Width - Aralik * (n - 1)) / n);
        foreach (UIElement c in InternalChildren)
            if (c.Visibility == Visibility.Collapsed) c.Arrange(new Rect());
        var ogeler = Gorunenler();
        double y = 0;
        for (int i = 0; i < ogeler.Count; i += n)
        {
            var satir = ogeler.Skip(i).Take(n).ToList();
            double h = satir.Max(c => c.DesiredSize.Height);
            for (int j = 0; j < satir.Count; j++)
                satir[j].Arrange(new Rect(j * (hucre + Aralik), y, hucre, h));
            y += h + Aralik;
        }
        return son;
    }
}
