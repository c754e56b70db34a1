// Replacement for the unavailable CY framework (CY.Arayuz): navigation between screens.
using System.Windows;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>What a page or report renderer returns: its body, title and header actions.</summary>
public sealed class SayfaIcerigi
{
    public SayfaIcerigi(UIElement govde) => Govde = govde;
    public UIElement Govde { get; }
    public string? Baslik { get; set; }
    public List<UIElement> Aksiyonlar { get; } = [];
}

public static partial class Gezgin
{
    public static Uygulama? App { get; set; }
    /// <summary>Draws the current screen of the main window again (a page with its current parameters, a list or a detail).</summary>
    public static void Yenile() => Ev?.Yenile();
    public static void Ac(string tablo, long id) => KayitEkranlari.DetayAc(App, tablo, id);
    /// <summary>Opens a registered page (d.Sayfa) in the main window; parameters are an anonymous object or a dictionary.</summary>
    public static void Sayfa(string ad, object? parametreler = null) =>
        (Ev ?? throw new Hata("Sayfa açmak için ana pencere açık olmalı.")).Sayfa(Acik(ad), SayfaBaglami.Parametre(parametreler));
    public static void Liste(string tablo, object? filtre = null) => KayitEkranlari.ListeAc(App, tablo, filtre);
    /// <summary>Opens a registered report (d.Rapor) in the main window.</summary>
    public static void Rapor(string ad) => (Ev ?? throw new Hata("Rapor açmak için ana pencere açık olmalı.")).Rapor(Acik(ad));
    /// <summary>The page or report the user's role may open (Kimlik.Acar); a Hata for the others.</summary>
    static string Acik(string ad) => App?.Kimlik.Acar(ad) != false ? ad : throw new Hata("Bu ekranı açma yetkiniz yok.");
    public static long? YeniKayit(string tablo, object? varsayilanlar = null) => KayitEkranlari.FormAc(App, tablo, null, varsayilanlar);
}
