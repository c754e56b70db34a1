using CY.Veri;

namespace SalonRitim;

/// <summary>
/// SalonRitim demo verisini yüklemek için tek giriş noktası.
/// </summary>
public static class SrDemo
{
    /// <summary>
    /// Builds a fresh loader on every call, so each call loads independently.
    /// </summary>
    public static void Yukle(Uygulama app) => new SrDemoYukleyici(app).Yukle();
}
