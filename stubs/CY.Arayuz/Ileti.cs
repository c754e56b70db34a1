// Replacement for the unavailable CY framework (CY.Arayuz): dialogs and opening links (Ileti).
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace CY.Arayuz;

/// <summary>Yes/no question and opening an address with the shell.</summary>
public static class Ileti
{
    /// <summary>Asks a yes/no question in a small modal window; true when <paramref name="evet"/> is pressed.</summary>
    public static bool Sor(string mesaj, string baslik, string evet, string hayir)
    {
        var pencere = new Window
        {
            Title = baslik,
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 320,
            MaxWidth = 520,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        pencere.SetResourceReference(Control.BackgroundProperty, "CardBrush");
        var sahip = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w.IsVisible)
            ?? Application.Current?.MainWindow;
        if (sahip is { IsVisible: true } && !ReferenceEquals(sahip, pencere)) pencere.Owner = sahip;
        else pencere.WindowStartupLocation = WindowStartupLocation.CenterScreen;

        var evetDugme = Ui.Buton(evet, "ana", eylem: () => pencere.DialogResult = true);
        evetDugme.IsDefault = true;
        evetDugme.MinWidth = 84;
        // IsCancel closes the dialog with false (on click and on Esc), so this button needs no action.
        var hayirDugme = Ui.Buton(hayir, "ikincil");
        hayirDugme.IsCancel = true;
        hayirDugme.MinWidth = 84;
        var dugmeler = Ui.Yatay(8, hayirDugme, evetDugme);
        dugmeler.HorizontalAlignment = HorizontalAlignment.Right;
        dugmeler.Margin = new Thickness(0, 18, 0, 0);
        pencere.Content = new StackPanel
        {
            Margin = new Thickness(22, 20, 22, 18),
            Children = { Ui.Yazi(mesaj, boyut: 13.5, sarmala: true), dugmeler },
        };
        return pencere.ShowDialog() == true;
    }

    /// <summary>
    /// Opens an address (web link, wa.me, file) with the shell. Nothing is opened when no WPF application is
    /// running (tests, --test). This method touches no WPF type, so calling it never loads WPF.
    /// </summary>
    public static void Baglanti(string adres)
    {
        if (string.IsNullOrWhiteSpace(adres) || !ArayuzCalisiyor()) return;
        try
        {
            Process.Start(new ProcessStartInfo(adres) { UseShellExecute = true });
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException or FileNotFoundException)
        {
            // Callers (SrIslemler.MesajGonder, SiraMesaj via Dene) catch Hata and show it; a silent failure showed "WhatsApp açılıyor".
            throw new CY.Veri.Hata("Adres açılamadı: " + adres + " (" + e.Message + ")");
        }
    }

    static bool ArayuzCalisiyor() => OperatingSystem.IsWindows() && UygulamaVar();

    /// <summary>Kept out of line so that the JIT loads the WPF Application type only when this runs (on Windows).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool UygulamaVar() => Application.Current != null;
}
