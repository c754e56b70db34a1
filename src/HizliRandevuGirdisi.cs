/*
 * Immutable positional record bundling ids, strings, a list of ids and a flag into one value.
 */
using System.Collections.Generic;

namespace SalonRitim;

/// <summary>
/// Generated equality compares Hizmetler by reference, so identical lists in separate instances
/// make records unequal.
/// </summary>
public sealed record HizliRandevuGirdisi(
    long MusteriId,
    string YeniAd,
    string YeniTelefon,
    string Kaynak,
    IReadOnlyList<long> Hizmetler,
    long PersonelId,
    string Tarih,
    string Saat,
    bool Talep,
    long MusteriPaketId,
    string Not
);
