namespace SalonRitim;

/// <summary>Gönderilecek mesajın hedefi — randevu, müşteri paketi, müşteri ya da kampanya.</summary>
public sealed record MesajHedefi(
    long? RandevuId = null,
    long? MusteriPaketId = null,
    long? MusteriId = null,
    string? Kampanya = null,
    bool Atla = false);
