/*
 * Wraps a planning record with its service record; start, duration, buffer and price are read from
 * the planning record on every access.
 */
namespace SalonRitim;

using CY.Veri;

/// <summary>Planlama kaydı; süre, tampon ve fiyat bilgisiyle.</summary>
public sealed class NormKalem(Kayit k, Kayit hizmet)
{
    public Kayit K { get; } = k;
    public Kayit Hizmet { get; } = hizmet;

    public string Baslangic => K.Metin("baslangic");
    public int SureDk => (int)K.Tam("sure_dk");
    public int TamponDk => (int)K.Tam("tampon_dk");
    public decimal Fiyat => K.Ondalik("fiyat");
}
