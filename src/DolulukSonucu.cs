namespace SalonRitim;

/// <summary>Doluluk sonucu: kapasite, dolu ve yüzde.</summary>
public sealed record DolulukSonucu(int Kapasite, int Dolu, decimal Yuzde);
