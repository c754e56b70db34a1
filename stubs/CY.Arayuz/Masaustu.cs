// Replacement for the unavailable CY framework (CY.Arayuz): the desktop start (first run, login, main window) and --ekran.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>What Baslat.Calistir runs without --test; every WPF type of the start lives here.</summary>
internal static class MasaustuProgrami
{
    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
        {
            int sonuc = 1;
            var t = new Thread(() => sonuc = Calistir(sektor, args));
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            return sonuc;
        }
        var i = Array.IndexOf(args, "--ekran");
        if (i >= 0) return Ekranlar(sektor, i + 1 < args.Length ? args[i + 1] : "ekranlar");
        return Masaustu(sektor);
    }

    static Application Uygulamasi(ArayuzSektoru sektor)
    {
        TemaYoneticisi.MarkaAyarla(sektor.Marka.Renk);
        var uyg = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Tema.Uygula(uyg);
        return uyg;
    }

    /// <summary>%LOCALAPPDATA%\&lt;program&gt;: the data folder (Yollar.Kok).</summary>
    static string VeriKlasoru(ArayuzSektoru sektor) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            sektor.Marka.AsciiAd is { Length: > 0 } a ? a : sektor.Marka.Ad is { Length: > 0 } b ? b : "SalonRitim");

    static int Masaustu(ArayuzSektoru sektor)
    {
        var uyg = Uygulamasi(sektor);
        var kok = VeriKlasoru(sektor);
        Uygulama app;
        try { app = sektor.UygulamaAc(kok); }
        catch (Exception h) when (h is not OutOfMemoryException)
        {
            MessageBox.Show("Veriler açılamadı (" + kok + "): " + h.Message, sektor.Marka.Ad, MessageBoxButton.OK, MessageBoxImage.Error);
            return 1;
        }
        try { return Oturum(uyg, sektor, app, kok); }
        finally { app.Dispose(); }
    }

    static int Oturum(Application uyg, ArayuzSektoru sektor, Uygulama app, string kok)
    {
        Gezgin.App = app;
        uyg.DispatcherUnhandledException += (_, e) =>
        {
            e.Handled = true;
            var hata = e.Exception is Hata;
            if (!hata)
                try { File.AppendAllText(Path.Combine(kok, "hata.log"), DateTime.Now.ToString("s") + " " + e.Exception + Environment.NewLine); }
                catch (IOException) { }
            MessageBox.Show(hata ? e.Exception.Message : "Beklenmeyen bir hata oluştu: " + e.Exception.Message,
                sektor.Marka.Ad, MessageBoxButton.OK, hata ? MessageBoxImage.Warning : MessageBoxImage.Error);
        };

        if (!app.KullaniciVar)
        {
            if (new IlkKurulumPenceresi(sektor, app).ShowDialog() != true) return 0;
        }
        else if (!GirisAl(sektor, app)) return 0;
        AnaPencereAc(uyg, sektor, app);
        return uyg.Run();
    }

    static bool GirisAl(ArayuzSektoru sektor, Uygulama app) => new GirisPenceresi(sektor, app).ShowDialog() == true;

    /// <summary>Shows the main window; "Çıkış yap" goes back to the login window (or ends the program when it is closed).</summary>
    static void AnaPencereAc(Application uyg, ArayuzSektoru sektor, Uygulama app)
    {
        var ana = new AnaPencere(sektor, app);
        ana.Cikis = () =>
        {
            uyg.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            ana.Close();
            if (GirisAl(sektor, app)) AnaPencereAc(uyg, sektor, app);
            else uyg.Shutdown();
        };
        uyg.MainWindow = ana;
        uyg.ShutdownMode = ShutdownMode.OnMainWindowClose;
        ana.Show();
    }

    /// <summary>
    /// --ekran KLASOR: demo data in a temporary database, a manager session, each EkranSenaryosu opened
    /// in the page host (1400×900, off screen) and saved as &lt;Ad&gt;.png. Prints ok/HATA per screen; returns the failed count.
    /// </summary>
    static int Ekranlar(ArayuzSektoru sektor, string klasor)
    {
        klasor = Path.GetFullPath(klasor);
        Directory.CreateDirectory(klasor);
        var uyg = Uygulamasi(sektor);
        var kok = Path.Combine(Path.GetTempPath(), "salon-ekran-" + Guid.NewGuid().ToString("N"));
        using var app = sektor.UygulamaAc(kok);
        app.YoneticiOturumu();
        app.DemoYukle();
        app.YoneticiOturumu();
        Gezgin.App = app;

        const int en = 1400, boy = 900;
        var alan = new SayfaAlani(app) { Width = en, Height = boy };
        var pencere = new Window
        {
            Content = alan,
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            ShowActivated = false,
            WindowStartupLocation = WindowStartupLocation.Manual,
            Left = -20000,
            Top = -20000,
        };
        Gezgin.Ev = alan;
        KayitEkranlari.Yerlestir = alan.Yerlestir;
        pencere.Show();

        int hatali = 0;
        foreach (var s in sektor.EkranSenaryolari(app))
        {
            try
            {
                var p = SayfaBaglami.Parametre(s.Parametreler);
                var hedef = s.Hedef;
                if (hedef.StartsWith("s:")) alan.Ac(alan.SayfaEkrani(hedef[2..], p), true);
                else if (hedef.StartsWith("r:")) alan.Ac(alan.RaporEkrani(hedef[2..]), true);
                else if (hedef == "pano") alan.Ac(alan.PanoEkrani(), true);
                else throw new Hata("Bilinmeyen hedef: " + hedef);
                Bekle();
                alan.UpdateLayout();
                Bekle();
                var resim = new RenderTargetBitmap(en, boy, 96, 96, PixelFormats.Pbgra32);
                resim.Render(alan);
                var kodlayici = new PngBitmapEncoder();
                kodlayici.Frames.Add(BitmapFrame.Create(resim));
                using (var dosya = File.Create(Path.Combine(klasor, s.Ad + ".png"))) kodlayici.Save(dosya);
                if (alan.SonHata != null) throw new Hata(alan.SonHata);
                Console.WriteLine("ok " + s.Ad);
            }
            catch (Exception h) when (h is not OutOfMemoryException)
            {
                hatali++;
                Console.WriteLine("HATA " + s.Ad + ": " + h.Message);
            }
        }
        pencere.Close();
        Gezgin.Ev = null;
        KayitEkranlari.Yerlestir = null;
        uyg.Shutdown();
        return hatali;
    }

    /// <summary>Lets the dispatcher run layout, Loaded handlers and rendering before the capture.</summary>
    static void Bekle()
    {
        var cerceve = new DispatcherFrame();
        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () => cerceve.Continue = false);
        Dispatcher.PushFrame(cerceve);
    }
}
