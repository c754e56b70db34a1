// Replacement for the unavailable CY framework (CY.Arayuz, kept in the WPF-free assembly): a page's context.
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Parameters of a custom page or report; Yenile redraws it with the current Parametreler.</summary>
public sealed class SayfaBaglami
{
    public SayfaBaglami(string ad, Dictionary<string, string>? parametreler = null, Action? yenile = null)
    {
        Ad = ad;
        Parametreler = parametreler ?? [];
        YenileEylemi = yenile;
    }

    public string Ad { get; }
    public Dictionary<string, string> Parametreler { get; }
    public Action? YenileEylemi { get; set; }

    public string? Al(string anahtar) => Parametreler.TryGetValue(anahtar, out var d) && d.Length > 0 ? d : null;
    public long AlTam(string anahtar) => Cevir.Tam(Al(anahtar));
    public void Yenile() => YenileEylemi?.Invoke();

    /// <summary>Turns an anonymous object or dictionary of parameters into page parameters.</summary>
    public static Dictionary<string, string> Parametre(object? kaynak) => Nesne.Sozluk(kaynak).ToDictionary(p => p.Key, p => Cevir.Metin(p.Value));
}
