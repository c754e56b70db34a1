namespace SalonRitim;

/// <summary>Doluluk sonucu: kapasite, dolu ve yüzde.</summary>
public sealed record DolulukSonucu(int Kapasite, int Dolu, decimal Yuzde);

/// <summary>Müşteriye gidecek mesaj için ek bilgiler.</summary>
public sealed record MesajEk(string? Telefon = null, string? Durum = null,
    long? RandevuId = null, long? MusteriPaketId = null, string? KampanyaAdi = null);
