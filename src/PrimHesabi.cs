/*
 * Defines one premium line per receipt item and a result gathering revenue and premium totals plus
 * those lines.
 */
namespace SalonRitim;

/// <summary>Prim satırı.</summary>
public sealed record PrimSatiri(
    string Tarih, string AdisyonNo, long AdisyonId, string Tur,
    long HizmetId, long UrunId, long PaketTanimId,
    decimal KdvHaric, string Rol, decimal Prim);

public sealed class PrimSonucu
{
    public int MusteriSayisi { get; set; }
    public decimal HizmetCirosu { get; set; }
    public decimal UrunCirosu { get; set; }
    public decimal PaketCirosu { get; set; }
    /// <summary>
    /// Revenue is computed, not stored: service, product and package revenue are summed on each
    /// read, e.g. 100 + 40 + 60 = 200.
    /// </summary>
    public decimal Ciro => HizmetCirosu + UrunCirosu + PaketCirosu;
    public decimal HizmetPrimi { get; set; }
    public decimal UrunPrimi { get; set; }
    public decimal PaketPrimi { get; set; }
    public decimal YardimciPrimi { get; set; }
    public decimal BahsisToplami { get; set; }
    public decimal AvansKesinti { get; set; }
    public int Uygulama { get; set; }
    /// <summary>
    /// Stored as set, not derived from the premium fields above.
    /// </summary>
    public decimal PrimToplam { get; set; }
    public List<PrimSatiri> Satirlar { get; } = new();
}
