// Replacement for the unavailable CY framework (CY.Arayuz, kept in the WPF-free assembly): the sector plug-in's base.
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Brand shown on the login window; GirisMaddeleri entries are "icon|text".</summary>
public sealed class Marka
{
    public string Ad { get; init; } = "";
    public string AsciiAd { get; init; } = "";
    public string UrunKodu { get; init; } = "";
    public string Sektor { get; init; } = "";
    public string Slogan { get; init; } = "";
    public string Renk { get; init; } = "#9d174d";
    public string Ikon { get; init; } = "";
    public string Surum { get; init; } = "";
    public string[] GirisMaddeleri { get; init; } = [];
}

/// <summary>A screen to capture: Hedef "s:&lt;page&gt;" opened with Parametreler.</summary>
public sealed record EkranSenaryosu(string Ad, string Hedef, object? Parametreler);

/// <summary>The sector plug-in the program is started with.</summary>
public abstract class ArayuzSektoru
{
    public abstract Marka Marka { get; }
    public abstract string GirisBasligi { get; }
    public abstract string FirmaEtiketi { get; }
    public abstract string FirmaOrnegi { get; }
    public abstract string DemoFirmaAdi { get; }
    public abstract void Davranislar(Davranis d);
    public abstract IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app);

    /// <summary>Opens the program's data in <paramref name="kok"/> with the embedded schema and the registered rules.</summary>
    public Uygulama UygulamaAc(string kok)
    {
        var d = new Davranis();
        Davranislar(d);
        return new Uygulama(kok, Sema.Yukle(GetType().Assembly), d);
    }
}
