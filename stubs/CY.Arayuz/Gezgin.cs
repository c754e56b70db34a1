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
    public static void Yenile() => throw new NotImplementedException();
    public static void Ac(string tablo, long id) => throw new NotImplementedException();
    public static void Sayfa(string ad, object? parametreler = null) => throw new NotImplementedException();
    public static void Liste(string tablo, object? filtre = null) => throw new NotImplementedException();
    public static void Rapor(string ad) => throw new NotImplementedException();
    public static long? YeniKayit(string tablo, object? varsayilanlar = null) => throw new NotImplementedException();
}
