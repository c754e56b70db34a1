// Replacement for the unavailable CY framework (CY.Arayuz): saving a document as PDF where the user
// chooses. DisaAktar is partial: the CSV export (Tablo) lives in another file.
using System.IO;
using System.Windows;
using CY.Belge;
using CY.Veri;
using Microsoft.Win32;

namespace CY.Arayuz;

public static partial class DisaAktar
{
    /// <summary>Asks where to save, writes the PDF of <paramref name="belge"/> and tells the user.</summary>
    public static void Pdf(Uygulama app, BelgeYazici belge, string dosyaAdi)
    {
        var ad = string.Concat((string.IsNullOrWhiteSpace(dosyaAdi) ? "belge" : dosyaAdi.Trim())
            .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '-' : c));
        if (!ad.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) ad += ".pdf";
        var pencere = new SaveFileDialog
        {
            Title = "PDF olarak kaydet",
            FileName = ad,
            DefaultExt = ".pdf",
            AddExtension = true,
            Filter = "PDF belgesi (*.pdf)|*.pdf",
            OverwritePrompt = true,
        };
        var sahip = Application.Current?.MainWindow;
        if ((sahip is null ? pencere.ShowDialog() : pencere.ShowDialog(sahip)) != true) return;
        try
        {
            belge.PdfKaydet(pencere.FileName);
            app.Bildir("basari", "PDF kaydedildi: " + Path.GetFileName(pencere.FileName));
        }
        catch (Exception e) when (e is Hata or IOException or UnauthorizedAccessException)
        {
            app.Bildir("hata", "PDF kaydedilemedi: " + e.Message);
        }
    }
}
