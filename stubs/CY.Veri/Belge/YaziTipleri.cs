// Replacement for the unavailable CY framework (CY.Belge): the font for PDF documents. PDFsharp
// asks an IFontResolver for the font bytes; this one finds a TrueType font that holds the Turkish
// letters (ç ğ ı İ ö ş ü) and ₺: Arial or Segoe UI on Windows, DejaVu Sans or Liberation Sans on
// Linux, Arial on macOS.
using CY.Veri;
using PdfSharp.Fonts;

namespace CY.Belge;

internal sealed class YaziTipleri : IFontResolver
{
    /// <summary>The family name the renderer asks for.</summary>
    public const string Aile = "SalonRitim";
    private const string NormalYuz = "SalonRitim#Normal";
    private const string KalinYuz = "SalonRitim#Kalin";

    private static readonly object Kilit = new();
    private static bool _kuruldu;
    private static (string Normal, string? Kalin)? _dosyalar;

    /// <summary>Installs the resolver once, before the first font is made.</summary>
    public static void Kur()
    {
        lock (Kilit)
        {
            if (_kuruldu) return;
            _dosyalar = DosyalariBul() ?? throw new Hata(
                "PDF için Türkçe harfleri olan bir TrueType yazı tipi bulunamadı (Arial, Segoe UI, DejaVu Sans ya da Liberation Sans).");
            var cozucu = new YaziTipleri();
            if (GlobalFontSettings.FontResolver is null)
                GlobalFontSettings.FontResolver = cozucu;
            else if (GlobalFontSettings.FontResolver is not YaziTipleri && GlobalFontSettings.FallbackFontResolver is null)
                GlobalFontSettings.FallbackFontResolver = cozucu;
            _kuruldu = true;
        }
    }

    /// <summary>Candidate (regular, bold) files, in order of preference.</summary>
    private static IEnumerable<(string Normal, string Kalin)> Adaylar()
    {
        var win = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        if (string.IsNullOrEmpty(win))
            win = Path.Combine(Environment.GetEnvironmentVariable("WINDIR") ?? @"C:\Windows", "Fonts");
        yield return (Path.Combine(win, "arial.ttf"), Path.Combine(win, "arialbd.ttf"));
        yield return (Path.Combine(win, "segoeui.ttf"), Path.Combine(win, "segoeuib.ttf"));
        foreach (var d in new[] { "/usr/share/fonts/truetype/dejavu", "/usr/share/fonts/dejavu", "/usr/share/fonts/TTF", "/usr/local/share/fonts" })
            yield return (Path.Combine(d, "DejaVuSans.ttf"), Path.Combine(d, "DejaVuSans-Bold.ttf"));
        foreach (var d in new[] { "/usr/share/fonts/truetype/liberation", "/usr/share/fonts/truetype/liberation2", "/usr/share/fonts/liberation-sans" })
            yield return (Path.Combine(d, "LiberationSans-Regular.ttf"), Path.Combine(d, "LiberationSans-Bold.ttf"));
        yield return ("/System/Library/Fonts/Supplemental/Arial.ttf", "/System/Library/Fonts/Supplemental/Arial Bold.ttf");
        yield return ("/Library/Fonts/Arial.ttf", "/Library/Fonts/Arial Bold.ttf");
    }

    private static (string, string?)? DosyalariBul()
    {
        foreach (var (normal, kalin) in Adaylar())
            if (File.Exists(normal)) return (normal, File.Exists(kalin) ? kalin : null);
        // Last resort: any DejaVuSans.ttf under /usr/share/fonts.
        try
        {
            if (Directory.Exists("/usr/share/fonts"))
            {
                var bulunan = Directory.EnumerateFiles("/usr/share/fonts", "DejaVuSans.ttf", SearchOption.AllDirectories).FirstOrDefault();
                if (bulunan != null)
                {
                    var kalin = Path.Combine(Path.GetDirectoryName(bulunan)!, "DejaVuSans-Bold.ttf");
                    return (bulunan, File.Exists(kalin) ? kalin : null);
                }
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        return null;
    }

    /// <summary>Every family (ours, or a default PDFsharp asks for) maps to the found font.</summary>
    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        if (!bold) return new FontResolverInfo(NormalYuz, false, italic);
        return _dosyalar?.Kalin is null
            ? new FontResolverInfo(NormalYuz, true, italic)
            : new FontResolverInfo(KalinYuz, false, italic);
    }

    private static readonly Dictionary<string, byte[]> Onbellek = [];

    public byte[]? GetFont(string faceName)
    {
        lock (Kilit)
        {
            if (Onbellek.TryGetValue(faceName, out var b)) return b;
            var yol = faceName == KalinYuz ? _dosyalar?.Kalin : _dosyalar?.Normal;
            if (yol is null) return null;
            return Onbellek[faceName] = File.ReadAllBytes(yol);
        }
    }
}
