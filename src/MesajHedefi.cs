namespace SalonRitim;

/// <summary>Gönderilecek mesajın hedefi — randevu, müşteri paketi, müşteri ya da kampanya.</summary>
public sealed record MesajHedefi(
    long? RandevuId = null,
    long? MusteriPaketId = null,
    long? MusteriId = null,
    string? Kampanya = null,
    bool Atla = false);

/// <summary>Müşteriye gidecek mesaj için ek bilgiler.</summary>
public sealed record MesajEk(string? Telefon = null, string? Durum = null,
    long? RandevuId = null, long? MusteriPaketId = null, string? KampanyaAdi = null);
