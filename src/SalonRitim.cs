/*
 * Declares data shapes and the process entry point. DemoSatir and DemoUrun are immutable records
 * with defaulted trailing parameters; DemoSecenek and DemoGelecek are mutable property bags whose
 * members are mostly nullable; Main hands a new SalonRitimSektoru and the raw arguments to
 * Baslat.Calistir and returns its result as the exit code.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace SalonRitim;

internal sealed record DemoSatir(string Hizmet, Kayit Personel, Kayit? Yardimci = null, decimal? Pay = null);
/// <summary>
/// Miktar defaults to 1, so DemoUrun("x") means one unit with no Personel.
/// </summary>
internal sealed record DemoUrun(string Urun, decimal Miktar = 1, Kayit? Personel = null);

internal sealed class DemoSecenek
{
    public string? Tur { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add items without a null check.
    /// </summary>
    public List<DemoUrun> Urunler { get; set; } = [];
    public string? Kaynak { get; set; }
    public string? MusteriAdi { get; set; }
    public int? Tercih { get; set; }
    public string? PaketAnahtari { get; set; }
    public long? Paket { get; set; }
    /// <summary>
    /// Null means no value at all; otherwise the pair holds an amount and an optional Kayit.
    /// </summary>
    public (decimal Deger, Kayit? Personel)? Bahsis { get; set; }
    public (decimal Deger, string Aciklama)? Kapora { get; set; }
    public Kayit? Lazer { get; set; }
    public decimal? SatirIndirim { get; set; }
    public bool Acik { get; set; }
    public string? Not { get; set; }
    public string? Odeme { get; set; }
    public string? Belge { get; set; }
    public string? Vkn { get; set; }
    public string? Unvan { get; set; }
    public decimal GenelIndirim { get; set; }
    public decimal AcikHesap { get; set; }
    public decimal Indirim { get; set; }
}

internal sealed class DemoGelecek
{
    public string[]? Saatler { get; set; }
    public string? Kaynak { get; set; }
    public string? MusteriAdi { get; set; }
    public string? Durum { get; set; }
    public long? Paket { get; set; }
    public string? Not { get; set; }
}

public static class Giris
{
    /// <summary>
    /// WPF controls must be created on a single-threaded apartment thread; without this attribute,
    /// creating them throws.
    /// </summary>
    [STAThread]
    public static int Main(string[] args) =>
        Baslat.Calistir(new SalonRitimSektoru(), args);
}

public sealed record KayipMusteri(Kayit M, int Gecen, int Esik, int Tekrar, string Hizmet, string SonMesaj);
