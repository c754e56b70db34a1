// Replacement for the unavailable CY framework (CY.Arayuz): printing a registered document.
// Builds it with BelgeServisi.Olustur (BelgeKosulu check, then the BelgeYaz callback), saves the PDF
// in the temp folder and hands it to the shell to print, or to open when nothing prints PDFs.
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

public static partial class Gezgin
{
    /// <summary>Prints document <paramref name="belge"/> of record <paramref name="id"/> in <paramref name="tablo"/>.</summary>
    public static void Yazdir(string tablo, long id, string belge)
    {
        var app = App;
        if (app is null)
        {
            MessageBox.Show("Açık bir salon yok.", "Yazdır", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        string yol;
        try
        {
            var b = BelgeServisi.Olustur(app, tablo, id, belge);
            var klasor = Path.Combine(Path.GetTempPath(), "SalonRitim");
            yol = Path.Combine(klasor, belge + "-" + id.ToString(CultureInfo.InvariantCulture) + "-"
                + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".pdf");
            b.PdfKaydet(yol);
        }
        catch (Hata h)
        {
            MessageBox.Show(h.Message, "Yazdır", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            MessageBox.Show("Belge kaydedilemedi: " + e.Message, "Yazdır", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        if (Kabuk(yol, "print") || Kabuk(yol, null)) return;
        MessageBox.Show("Belge açılamadı. Dosya: " + yol, "Yazdır", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    /// <summary>Hands a file to the shell with a verb (null: the default, open). False if no program takes it.</summary>
    private static bool Kabuk(string yol, string? fiil)
    {
        try
        {
            var bilgi = new ProcessStartInfo(yol) { UseShellExecute = true };
            if (fiil != null) bilgi.Verb = fiil;
            Process.Start(bilgi)?.Dispose();
            return true;
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException or PlatformNotSupportedException or FileNotFoundException)
        {
            return false;
        }
    }
}
