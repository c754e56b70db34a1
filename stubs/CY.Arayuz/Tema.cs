// Replacement for the unavailable CY framework (CY.Arayuz): theme resources, palette, brand colour, icons.
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace CY.Arayuz;

/// <summary>The theme: one resource dictionary with the brushes and styles the widgets and src/ refer to.</summary>
public static class Tema
{
    /// <summary>Builds the dictionary: named brushes, palette brushes (RenkPaleti keys), button and SegmentToggle styles.</summary>
    public static ResourceDictionary Kaynaklar()
    {
        var d = (ResourceDictionary)XamlReader.Parse(StillerXaml);
        foreach (var (anahtar, renk) in TemelRenkler())
            d[anahtar] = Firca(renk);
        foreach (var ad in RenkPaleti.Adlar)
        {
            var c = RenkPaleti.Renk(ad);
            d[RenkPaleti.Anahtar(ad)] = Firca(c);
            d[RenkPaleti.Anahtar(ad, "Zemin")] = Firca(RenkAraclari.Karistir(c, Colors.White, 0.86));
            d[RenkPaleti.Anahtar(ad, "Metin")] = Firca(RenkAraclari.Karistir(c, Colors.Black, 0.3));
        }
        return d;
    }

    /// <summary>Adds the theme to an application's resources (the start code calls it once).</summary>
    public static void Uygula(Application app) => app.Resources.MergedDictionaries.Add(Kaynaklar());

    internal static SolidColorBrush Firca(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }

    internal static Color Renk(string hex) => (Color)ColorConverter.ConvertFromString(hex);

    /// <summary>The named brushes; the accent ones follow the brand colour.</summary>
    internal static IEnumerable<(string, Color)> TemelRenkler()
    {
        var marka = TemaYoneticisi.MarkaRengi;
        yield return ("AccentBrush", marka);
        yield return ("AccentLightBrush", RenkAraclari.Karistir(marka, Colors.White, 0.88));
        yield return ("AccentDarkBrush", RenkAraclari.Karistir(marka, Colors.Black, 0.25));
        yield return ("OnAccentBrush", Colors.White);
        yield return ("BackgroundBrush", Renk("#f5f5f7"));
        yield return ("CardBrush", Colors.White);
        yield return ("CardAltBrush", Renk("#f7f7f9"));
        yield return ("LineBrush", Renk("#e5e7eb"));
        yield return ("LineStrongBrush", Renk("#cbd5e1"));
        yield return ("HeaderBrush", Renk("#f3f4f6"));
        yield return ("TextBrush", Renk("#111827"));
        yield return ("MutedBrush", Renk("#6b7280"));
        yield return ("WarnBrush", Renk("#b45309"));
        yield return ("DangerBrush", Renk("#dc2626"));
        yield return ("SuccessBrush", Renk("#16a34a"));
        yield return ("InfoBrush", Renk("#2563eb"));
    }

    // Styles as XAML: Ui.Buton uses "Buton.<tip>", Ui.Baglanti "Buton.baglanti", src/ uses "SegmentToggle".
    const string StillerXaml = """
        <ResourceDictionary xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                            xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
          <Style x:Key="Buton.ikincil" TargetType="Button">
            <Setter Property="Background" Value="{DynamicResource CardBrush}"/>
            <Setter Property="Foreground" Value="{DynamicResource TextBrush}"/>
            <Setter Property="BorderBrush" Value="{DynamicResource LineStrongBrush}"/>
            <Setter Property="BorderThickness" Value="1"/>
            <Setter Property="Padding" Value="14,7"/>
            <Setter Property="FontSize" Value="13"/>
            <Setter Property="FontWeight" Value="SemiBold"/>
            <Setter Property="Cursor" Value="Hand"/>
            <Setter Property="HorizontalContentAlignment" Value="Center"/>
            <Setter Property="VerticalContentAlignment" Value="Center"/>
            <Setter Property="Template">
              <Setter.Value>
                <ControlTemplate TargetType="Button">
                  <Border x:Name="kutu" Background="{TemplateBinding Background}" BorderBrush="{TemplateBinding BorderBrush}"
                          BorderThickness="{TemplateBinding BorderThickness}" CornerRadius="8" SnapsToDevicePixels="True">
                    <ContentPresenter Margin="{TemplateBinding Padding}" RecognizesAccessKey="False"
                                      HorizontalAlignment="{TemplateBinding HorizontalContentAlignment}"
                                      VerticalAlignment="{TemplateBinding VerticalContentAlignment}"/>
                  </Border>
                  <ControlTemplate.Triggers>
                    <Trigger Property="IsMouseOver" Value="True"><Setter TargetName="kutu" Property="Opacity" Value="0.86"/></Trigger>
                    <Trigger Property="IsPressed" Value="True"><Setter TargetName="kutu" Property="Opacity" Value="0.72"/></Trigger>
                    <Trigger Property="IsEnabled" Value="False"><Setter Property="Opacity" Value="0.45"/></Trigger>
                  </ControlTemplate.Triggers>
                </ControlTemplate>
              </Setter.Value>
            </Setter>
          </Style>
          <Style x:Key="Buton.ana" TargetType="Button" BasedOn="{StaticResource Buton.ikincil}">
            <Setter Property="Background" Value="{DynamicResource AccentBrush}"/>
            <Setter Property="BorderBrush" Value="{DynamicResource AccentBrush}"/>
            <Setter Property="Foreground" Value="{DynamicResource OnAccentBrush}"/>
          </Style>
          <Style x:Key="Buton.basari" TargetType="Button" BasedOn="{StaticResource Buton.ikincil}">
            <Setter Property="Background" Value="{DynamicResource SuccessBrush}"/>
            <Setter Property="BorderBrush" Value="{DynamicResource SuccessBrush}"/>
            <Setter Property="Foreground" Value="{DynamicResource OnAccentBrush}"/>
          </Style>
          <Style x:Key="Buton.tehlike" TargetType="Button" BasedOn="{StaticResource Buton.ikincil}">
            <Setter Property="Background" Value="{DynamicResource DangerBrush}"/>
            <Setter Property="BorderBrush" Value="{DynamicResource DangerBrush}"/>
            <Setter Property="Foreground" Value="{DynamicResource OnAccentBrush}"/>
          </Style>
          <Style x:Key="Buton.hayalet" TargetType="Button" BasedOn="{StaticResource Buton.ikincil}">
            <Setter Property="Background" Value="Transparent"/>
            <Setter Property="BorderBrush" Value="Transparent"/>
            <Style.Triggers>
              <Trigger Property="IsMouseOver" Value="True"><Setter Property="Background" Value="{DynamicResource CardAltBrush}"/></Trigger>
            </Style.Triggers>
          </Style>
          <Style x:Key="Buton.baglanti" TargetType="Button" BasedOn="{StaticResource Buton.ikincil}">
            <Setter Property="Background" Value="Transparent"/>
            <Setter Property="BorderBrush" Value="Transparent"/>
            <Setter Property="BorderThickness" Value="0"/>
            <Setter Property="Foreground" Value="{DynamicResource AccentBrush}"/>
            <Setter Property="Padding" Value="0"/>
            <Setter Property="FontWeight" Value="Normal"/>
            <Setter Property="HorizontalContentAlignment" Value="Left"/>
          </Style>
          <Style x:Key="SegmentToggle" TargetType="RadioButton">
            <Setter Property="Background" Value="{DynamicResource CardBrush}"/>
            <Setter Property="Foreground" Value="{DynamicResource TextBrush}"/>
            <Setter Property="BorderBrush" Value="{DynamicResource LineBrush}"/>
            <Setter Property="BorderThickness" Value="1"/>
            <Setter Property="Padding" Value="12,6"/>
            <Setter Property="FontSize" Value="12.5"/>
            <Setter Property="Cursor" Value="Hand"/>
            <Setter Property="Template">
              <Setter.Value>
                <ControlTemplate TargetType="RadioButton">
                  <Border Background="{TemplateBinding Background}" BorderBrush="{TemplateBinding BorderBrush}"
                          BorderThickness="{TemplateBinding BorderThickness}" CornerRadius="7" SnapsToDevicePixels="True">
                    <ContentPresenter Margin="{TemplateBinding Padding}" RecognizesAccessKey="False"
                                      HorizontalAlignment="Center" VerticalAlignment="Center"/>
                  </Border>
                </ControlTemplate>
              </Setter.Value>
            </Setter>
            <Style.Triggers>
              <Trigger Property="IsMouseOver" Value="True"><Setter Property="BorderBrush" Value="{DynamicResource AccentBrush}"/></Trigger>
              <Trigger Property="IsChecked" Value="True">
                <Setter Property="Background" Value="{DynamicResource AccentBrush}"/>
                <Setter Property="BorderBrush" Value="{DynamicResource AccentBrush}"/>
                <Setter Property="Foreground" Value="{DynamicResource OnAccentBrush}"/>
                <Setter Property="FontWeight" Value="SemiBold"/>
              </Trigger>
            </Style.Triggers>
          </Style>
        </ResourceDictionary>
        """;
}

/// <summary>Palette colour names to resource keys: Anahtar("mavi") border/fill, "Zemin" background, "Metin" text.</summary>
public static class RenkPaleti
{
    public static readonly IReadOnlyList<string> Adlar =
        ["ana", "gri", "kirmizi", "sari", "yesil", "mavi", "mor", "turuncu", "turkuaz", "pembe"];

    /// <summary>Resource key of a palette brush; an unknown or empty colour gives the grey key.</summary>
    public static string Anahtar(string renk, string tur = "")
    {
        var r = Adlar.Contains(renk?.Trim().ToLowerInvariant() ?? "") ? renk!.Trim().ToLowerInvariant() : "gri";
        return tur is "Zemin" or "Metin" ? "Renk." + r + "." + tur : "Renk." + r;
    }

    /// <summary>The colour of a palette name ("ana" is the brand colour; unknown names are grey).</summary>
    public static Color Renk(string? renk) => renk?.Trim().ToLowerInvariant() switch
    {
        "ana" => TemaYoneticisi.MarkaRengi,
        "kirmizi" => Tema.Renk("#dc2626"),
        "sari" => Tema.Renk("#d97706"),
        "yesil" => Tema.Renk("#16a34a"),
        "mavi" => Tema.Renk("#2563eb"),
        "mor" => Tema.Renk("#7c3aed"),
        "turuncu" => Tema.Renk("#ea580c"),
        "turkuaz" => Tema.Renk("#0d9488"),
        "pembe" => Tema.Renk("#db2777"),
        _ => Tema.Renk("#6b7280"),
    };
}

/// <summary>Colour maths.</summary>
public static class RenkAraclari
{
    /// <summary>Blends a toward b: oran 0 gives a, 1 gives b.</summary>
    public static Color Karistir(Color a, Color b, double oran)
    {
        var t = Math.Clamp(oran, 0, 1);
        byte K(byte x, byte y) => (byte)Math.Round(x + (y - x) * t);
        return Color.FromArgb(K(a.A, b.A), K(a.R, b.R), K(a.G, b.G), K(a.B, b.B));
    }
}

/// <summary>Brand colour of the running program.</summary>
public static class TemaYoneticisi
{
    public static Color MarkaRengi { get; set; } = Color.FromRgb(0x9d, 0x17, 0x4d);

    /// <summary>Sets the brand colour from "#rrggbb" (an invalid text keeps the current one) and updates the running application's accent brushes.</summary>
    public static void MarkaAyarla(string hex)
    {
        try { MarkaRengi = Tema.Renk(hex); }
        catch (FormatException) { return; }
        if (Application.Current is not { } app) return;
        foreach (var (anahtar, renk) in Tema.TemelRenkler().Where(x => x.Item1.StartsWith("Accent")))
            app.Resources[anahtar] = Tema.Firca(renk);
        foreach (var tur in new[] { "", "Zemin", "Metin" })
            app.Resources[RenkPaleti.Anahtar("ana", tur)] = Tema.Firca(tur switch
            {
                "Zemin" => RenkAraclari.Karistir(MarkaRengi, Colors.White, 0.86),
                "Metin" => RenkAraclari.Karistir(MarkaRengi, Colors.Black, 0.3),
                _ => MarkaRengi,
            });
    }
}

/// <summary>Small fluent helpers.</summary>
public static class UiUzantilari
{
    /// <summary>Runs an action on the object and returns the object.</summary>
    public static T Tap<T>(this T nesne, Action<T> eylem)
    {
        eylem(nesne);
        return nesne;
    }
}

/// <summary>The icon of a button made by Ui.Buton (attached property "Ad").</summary>
public static class SimgeEki
{
    public static readonly DependencyProperty AdProperty =
        DependencyProperty.RegisterAttached("Ad", typeof(string), typeof(SimgeEki), new PropertyMetadata(null));

    public static string? GetAd(DependencyObject hedef) => (string?)hedef.GetValue(AdProperty);

    /// <summary>Sets the icon; the button keeps its current text (also a text set as Content after creation).</summary>
    public static void SetAd(DependencyObject hedef, string ad)
    {
        hedef.SetValue(AdProperty, ad);
        if (hedef is System.Windows.Controls.ContentControl c)
            c.Content = Ui.ButonIcerigi(ad, Ui.ButonMetni(c.Content));
    }
}

/// <summary>Icon names to glyphs of the Windows symbol font (Segoe Fluent Icons / Segoe MDL2 Assets).</summary>
public static class Simgeler
{
    /// <summary>Font list for the glyphs; characters missing from the symbol fonts (₺, %) fall back to Segoe UI.</summary>
    public const string YaziTipi = "Segoe Fluent Icons, Segoe MDL2 Assets, Segoe UI Symbol, Segoe UI";

    static readonly Dictionary<string, string> Harita = new()
    {
        ["alev"] = "\uE7C1", ["ara"] = "\uE721", ["cuzdan"] = "\uE825", ["damla"] = "\uEB42",
        ["duzenle"] = "\uE70F", ["ekle"] = "\uE710", ["excel"] = "\uE80A", ["filtre"] = "\uE71C",
        ["fis"] = "\uE8A5", ["gelen"] = "\uE8B5", ["geri"] = "\uE72B", ["giris"] = "\uE785",
        ["gonder"] = "\uE724", ["goz"] = "\uE7B3", ["grafik"] = "\uE9D2", ["gunes"] = "\uE706",
        ["hesap"] = "\uE8EF", ["ileri"] = "\uE72A", ["indir"] = "\uE896", ["kalp"] = "\uEB51",
        ["kapat"] = "\uE711", ["kart"] = "\uE8C7", ["katman"] = "\uE81E", ["kilit"] = "\uE72E",
        ["kullanici"] = "\uE77B", ["kullanicilar"] = "\uE716", ["liste"] = "\uE8FD", ["makas"] = "\uE8C6",
        ["mesaj"] = "\uE8BD", ["nabiz"] = "\uE95E", ["onay"] = "\uE8FB", ["para"] = "₺",
        ["saat"] = "\uE823", ["sil"] = "\uE74D", ["simsek"] = "\uE945", ["takvim"] = "\uE787",
        ["tik"] = "\uE73E", ["uyari"] = "\uE7BA", ["whatsapp"] = "\uE717", ["yazdir"] = "\uE749",
        ["yenile"] = "\uE72C", ["yildiz"] = "\uE734", ["yuzde"] = "%", ["zil"] = "\uEA8F",
        ["bilgi"] = "\uE946", ["hata"] = "\uEA39", ["basari"] = "\uE930",
    };

    /// <summary>The glyph of an icon name; a one- or two-character text is used as is; an unknown name gives a dot.</summary>
    public static string Glif(string? ad)
    {
        if (string.IsNullOrWhiteSpace(ad)) return "";
        if (Harita.TryGetValue(ad.Trim(), out var g)) return g;
        return ad.Length <= 2 ? ad : "•";
    }
}
