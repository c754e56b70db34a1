/*
 * Holds live queue state: each SiraKisi wraps a record with its duration, service and name plus
 * settable timing fields, and each SiraUsta keeps one staff member's current person, queue and
 * remaining appointments.
 */
using System.Collections.Generic;
using CY.Veri;

namespace SalonRitim;

/// <summary>Sıradaki bir kişi ve tahmini zamanları.</summary>
public sealed class SiraKisi
{
    public SiraKisi(Kayit r, int sure, string hizmet, string ad) { R = r; Sure = sure; Hizmet = hizmet; Ad = ad; }
    public Kayit R { get; }
    public int Sure { get; }
    public string Hizmet { get; }
    public string Ad { get; }
    public int Bas { get; set; }
    public int Tahmini { get; set; }
    public int Bekleme { get; set; }
    public int Bitis { get; set; }
    public int Kalan { get; set; }
    /// <summary>
    /// True only when the record's "tur" text equals "siradan" exactly, with case-sensitive
    /// comparison.
    /// </summary>
    public bool Siradan => R.Metin("tur") == "siradan";
    /// <summary>
    /// Shallow copy: the timing numbers are copied, but the copy shares the same Kayit object as
    /// the original.
    /// </summary>
    public SiraKisi Kopya() => (SiraKisi)MemberwiseClone();
}

/// <summary>Bir ustanın canlı durumu.</summary>
public sealed class SiraUsta
{
    public SiraUsta(Kayit personel, bool calisiyor, Mesai mesai)
    { Personel = personel; Calisiyor = calisiyor; Mesai = mesai; }
    public Kayit Personel { get; }
    public bool Calisiyor { get; }
    public Mesai Mesai { get; }
    public SiraKisi? Islemde { get; set; }
    public int SiraSonu { get; set; }
    public List<SiraKisi> Sira { get; } = new();
    public List<SiraKisi> KalanRandevu { get; } = new();
}
