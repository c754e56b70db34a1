// Replacement for the unavailable CY framework (CY.Arayuz): the program's start.
using System.IO;
using System.Runtime.CompilerServices;
using CY.Veri;

namespace CY.Arayuz;

public static partial class Baslat
{
    /// <summary>
    /// "--test": runs the self-tests on a fresh database and returns the failed count; no WPF type
    /// is on that path. Otherwise starts the desktop program.
    /// </summary>
    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        if (args.Contains("--test")) return Testler(sektor);
        return Masaustu(sektor, args);
    }

    static int Testler(ArayuzSektoru sektor)
    {
        var kok = Path.Combine(Path.GetTempPath(), "salon-test-" + Guid.NewGuid().ToString("N"));
        using var app = sektor.UygulamaAc(kok);
        app.YoneticiOturumu();
        return app.Davranis.TestleriCalistir(app, Console.Out);
    }

    /// <summary>The desktop program (Masaustu.cs): first run, login, main window; "--ekran KLASOR" saves the screen scenarios as PNG files.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static int Masaustu(ArayuzSektoru sektor, string[] args) => MasaustuProgrami.Calistir(sektor, args);
}
