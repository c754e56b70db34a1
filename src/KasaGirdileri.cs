/*
 * Input records carrying a cash register sale line's staff, share, quantity and price values, and
 * a payment's split, tip and invoice details.
 */
namespace SalonRitim {
  public sealed record KasaSatirGirdisi(long PersonelId, long Personel2Id, decimal? Personel2Pay,
    decimal? Miktar, decimal? IndirimYuzde, decimal? BirimFiyat);

  public sealed record KasaOdemeGirdisi(decimal GenelIndirim, decimal Nakit, decimal Kart, decimal Havale,
    decimal AcikHesap, decimal Bahsis, long BahsisPersonelId, string BahsisYontemi, string BelgeDurumu, string FaturaVknTckn,
    string FaturaUnvan, string Hepsi);
}
