namespace SalonRitim;

/// <summary>Randevu alınabilecek boş yer: tarih, saat ve personel.</summary>
public sealed record BosYer(string Tarih, string Saat, long PersonelId, string Personel);
