using CY.Veri;
using SalonRitim;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SalonRitim.Tests;

/// <summary>Opens the program's data as Giris does: the real sector, its rules and schema, a manager session.</summary>
public static class Ortam
{
    public static string Klasor() => Path.Combine(Path.GetTempPath(), "salon-tests-" + Guid.NewGuid().ToString("N"));

    public static Uygulama Yeni()
    {
        var app = new SalonRitimSektoru().UygulamaAc(Klasor());
        app.YoneticiOturumu();
        return app;
    }

    static readonly Lazy<Uygulama> _demolu = new(() =>
    {
        var app = Yeni();
        Environment.SetEnvironmentVariable("SR_DEMO_HATA", "1");
        app.DemoYukle();
        return app;
    });

    /// <summary>One database filled by the demo loader, shared by the tests that only read it or add to it.</summary>
    public static Uygulama Demolu => _demolu.Value;

    public static readonly KaydetSecenek S = KaydetSecenek.SessizSecenek;

    /// <summary>Today plus <paramref name="n"/> days.</summary>
    public static string Gun(int n) => Tr.TarihEkle(Tr.Bugun(), n);

    /// <summary>The record with the fields of <paramref name="ek"/> set over it.</summary>
    public static Kayit Ek(Kayit k, Kayit? ek) { if (ek != null) foreach (var (a, d) in ek) k[a] = d; return k; }

    public static string HataMesaji(Action eylem)
    {
        try { eylem(); return ""; }
        catch (Hata h) { return h.Message; }
    }
}
