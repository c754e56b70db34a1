// Replacement for the unavailable CY framework (CY.Arayuz): export of tables as CSV for Excel (DisaAktar.Tablo).
using System.Globalization;
using System.IO;
using System.Text;
using CY.Veri;
using Microsoft.Win32;

namespace CY.Arayuz;

/// <summary>Export. DisaAktar.Pdf lives in another file of this partial class.</summary>
public static partial class DisaAktar
{
    /// <summary>Asks for a file name and saves the table as CSV (UTF-8 with BOM, ';' separated) that Excel opens.</summary>
    public static void Tablo(Uygulama app, string dosyaAdi, string baslik, IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<object>> satirlar)
    {
        var pencere = new SaveFileDialog
        {
            Title = baslik + " — Excel'e aktar",
            FileName = GuvenliAd(dosyaAdi) + ".csv",
            DefaultExt = ".csv",
            AddExtension = true,
            Filter = "Excel için CSV (*.csv)|*.csv|Tüm dosyalar (*.*)|*.*",
        };
        if (pencere.ShowDialog() != true) return;
        try
        {
            File.WriteAllText(pencere.FileName, Csv(basliklar, satirlar), new UTF8Encoding(true));
            app.Bildir("basari", baslik + " kaydedildi: " + Path.GetFileName(pencere.FileName));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            app.Bildir("hata", "Dosya kaydedilemedi: " + e.Message);
        }
    }

    /// <summary>The CSV text: a header line, then one line per row; fields are separated by ';'.</summary>
    public static string Csv(IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<object>> satirlar)
    {
        var sb = new StringBuilder();
        sb.Append(string.Join(";", basliklar.Select(Alan))).Append("\r\n");
        foreach (var satir in satirlar)
            sb.Append(string.Join(";", satir.Select(h => Alan(Hucre(h))))).Append("\r\n");
        return sb.ToString();
    }

    static readonly CultureInfo Tur = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>A cell as text; numbers use the Turkish decimal comma (no grouping) so Turkish Excel reads them as numbers.</summary>
    static string Hucre(object? deger) => deger switch
    {
        null or DBNull => "",
        string s => s,
        bool b => b ? "Evet" : "Hayır",
        decimal m => m.ToString("0.##########", Tur),
        double d => d.ToString("0.##########", Tur),
        float f => f.ToString("0.######", Tur),
        DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("dd.MM.yyyy", Tur) : t.ToString("dd.MM.yyyy HH:mm", Tur),
        IFormattable x => x.ToString(null, CultureInfo.InvariantCulture),
        _ => deger.ToString() ?? "",
    };

    /// <summary>A field, quoted (with doubled quotes) when it holds ';', '"' or a line break.</summary>
    static string Alan(string metin)
        => metin.IndexOfAny([';', '"', '\n', '\r']) >= 0 ? "\"" + metin.Replace("\"", "\"\"") + "\"" : metin;

    /// <summary>A file name without characters Windows does not allow.</summary>
    static string GuvenliAd(string ad)
    {
        var gecersiz = Path.GetInvalidFileNameChars().Concat(['<', '>', ':', '"', '/', '\\', '|', '?', '*']).ToHashSet();
        var s = new string((ad ?? "").Select(c => gecersiz.Contains(c) ? '-' : c).ToArray()).Trim();
        return s.Length == 0 ? "tablo" : s;
    }
}
