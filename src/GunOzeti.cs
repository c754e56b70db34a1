/*
 * Collects one day's totals: category amounts grouped under a direction key, payment-type
 * collections and expenses, tips, counts and an opening amount.
 */
namespace SalonRitim;

using System.Linq;

/// <summary>Bir günün özeti.</summary>
public sealed class GunOzeti
{
    public Dictionary<string, Dictionary<string, decimal>> Kategoriler { get; } =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Looks up a direction with ordinal, case-sensitive matching; an unknown direction yields an
    /// empty sequence instead of throwing.
    /// </summary>
    public IEnumerable<KeyValuePair<string, decimal>> Yon(string yon) =>
        Kategoriler.TryGetValue(yon, out var d) ? d : Enumerable.Empty<KeyValuePair<string, decimal>>();

    public decimal NakitTahsilat { get; set; }
    public decimal KartTahsilat { get; set; }
    public decimal HavaleTahsilat { get; set; }
    public decimal NakitGider { get; set; }
    public decimal KartGider { get; set; }
    public decimal HavaleGider { get; set; }
    public decimal Bahsis { get; set; }
    public long AdisyonSayisi { get; set; }
    public long MusteriSayisi { get; set; }
    public decimal Acilis { get; set; }
}
