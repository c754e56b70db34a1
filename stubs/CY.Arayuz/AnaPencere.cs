// Replacement for the unavailable CY framework (CY.Arayuz): the main window (menu, page host, dashboard, toasts).
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Where Gezgin.Sayfa, Rapor and Yenile land: the page host of the main window or of the screen capture.</summary>
internal interface ISayfaEvi
{
    void Sayfa(string ad, Dictionary<string, string> parametreler);
    void Rapor(string ad);
    void Yenile();
}

public static partial class Gezgin
{
    internal static ISayfaEvi? Ev { get; set; }
}

/// <summary>One screen of the page host: a renderer with its context (page, report, dashboard) or a hosted view (list, detail).</summary>
internal sealed class AcikEkran
{
    public string Anahtar { get; init; } = "";
    public string Baslik { get; init; } = "";
    public Func<Uygulama, SayfaBaglami, object>? Cizici { get; init; }
    public SayfaBaglami? Baglam { get; set; }
    public FrameworkElement? Gorunum { get; init; }
}

/// <summary>Menu labels and icons of the registered pages and reports (the registry gives only their keys).</summary>
internal static class MenuEtiketleri
{
    static readonly Dictionary<string, (string Ad, string Simge)> Bilinen = new()
    {
        ["randevu-takvimi"] = ("Randevu takvimi", "takvim"),
        ["sira"] = ("Sıra ekranı", "saat"),
        ["kasa"] = ("Kasa", "para"),
        ["mesaj"] = ("Mesajlar", "whatsapp"),
        ["prim"] = ("Prim hakedişi", "yuzde"),
        ["gunluk-kasa"] = ("Günlük kasa", "grafik"),
        ["personel-performans"] = ("Personel performansı", "grafik"),
        ["hizmet-ciro"] = ("Hizmet cirosu", "grafik"),
        ["paket-bakiye"] = ("Paket bakiyeleri", "grafik"),
        ["kayip-musteri"] = ("Kayıp müşteriler", "grafik"),
        ["noshow-iptal"] = ("Gelmeyen ve iptal", "grafik"),
        ["earsiv"] = ("e-Arşiv bekleyenler", "grafik"),
        ["fiyat-tarifesi"] = ("Fiyat tarifesi", "grafik"),
    };

    public static string Ad(string anahtar)
    {
        if (Bilinen.TryGetValue(anahtar, out var b)) return b.Ad;
        var s = anahtar.Replace('-', ' ').Replace('_', ' ');
        return s.Length == 0 ? s : char.ToUpper(s[0], CultureInfo.GetCultureInfo("tr-TR")) + s[1..];
    }

    public static string Simge(string anahtar, string varsayilan) => Bilinen.TryGetValue(anahtar, out var b) ? b.Simge : varsayilan;
}

/// <summary>
/// The page host: a header (back, title, the page's actions) over the body. Calls the registered
/// renderer with a SayfaBaglami and shows the SayfaIcerigi it returns; hosts the list and detail views.
/// </summary>
internal sealed class SayfaAlani : DockPanel, ISayfaEvi
{
    readonly Uygulama app;
    readonly TextBlock baslik = Ui.Baslik("", 1);
    readonly StackPanel aksiyonlar = new AralikliYigin { Orientation = Orientation.Horizontal, Aralik = 8, VerticalAlignment = VerticalAlignment.Center };
    readonly Button geri;
    readonly ScrollViewer kaydirici = new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Focusable = false };
    readonly Border govde = new();
    readonly List<AcikEkran> gecmis = [];
    readonly DispatcherTimer gecikme = new() { Interval = TimeSpan.FromMilliseconds(300) };
    AcikEkran? mevcut;
    bool ciziliyor;
    string? menudenListe;

    /// <summary>Raised with the menu key of the screen just shown.</summary>
    public event Action<string>? EkranDegisti;

    /// <summary>The error the last drawing showed (null when it drew without one); the screen capture reports it.</summary>
    public string? SonHata { get; private set; }

    public SayfaAlani(Uygulama app)
    {
        this.app = app;
        SetResourceReference(BackgroundProperty, "BackgroundBrush");
        LastChildFill = true;
        geri = Ui.SimgeButon("geri", "Geri", Geri);
        geri.Margin = new Thickness(0, 0, 10, 0);
        baslik.VerticalAlignment = VerticalAlignment.Center;
        var ust = new DockPanel { Margin = new Thickness(24, 18, 24, 12), LastChildFill = true };
        DockPanel.SetDock(geri, Dock.Left);
        DockPanel.SetDock(aksiyonlar, Dock.Right);
        ust.Children.Add(geri);
        ust.Children.Add(aksiyonlar);
        ust.Children.Add(baslik);
        DockPanel.SetDock(ust, Dock.Top);
        Children.Add(ust);
        Children.Add(govde);
        gecikme.Tick += (_, _) =>
        {
            gecikme.Stop();
            if (mevcut?.Cizici != null) Ciz(false);
        };
    }

    // ------------------------------------------------------------------ screens

    public AcikEkran PanoEkrani() => Cizilen("pano", "Pano", (a, _) => Pano.Ciz(a), []);

    AcikEkran Cizilen(string anahtar, string baslik, Func<Uygulama, SayfaBaglami, object> cizici, Dictionary<string, string> parametreler)
    {
        var e = new AcikEkran { Anahtar = anahtar, Baslik = baslik, Cizici = cizici };
        e.Baglam = new SayfaBaglami(anahtar.StartsWith("s:") || anahtar.StartsWith("r:") ? anahtar[2..] : anahtar, parametreler, () =>
        {
            if (!ReferenceEquals(mevcut, e)) return;
            if (ciziliyor) Dispatcher.BeginInvoke(() => { if (ReferenceEquals(mevcut, e)) Ciz(false); });
            else Ciz(false);
        });
        return e;
    }

    public AcikEkran SayfaEkrani(string ad, Dictionary<string, string> parametreler) =>
        app.Davranis.Sayfalar.TryGetValue(ad, out var c)
            ? Cizilen("s:" + ad, MenuEtiketleri.Ad(ad), c, parametreler)
            : throw new Hata("Tanımsız sayfa: " + ad);

    public AcikEkran RaporEkrani(string ad) =>
        app.Davranis.Raporlar.TryGetValue(ad, out var c)
            ? Cizilen("r:" + ad, MenuEtiketleri.Ad(ad), c, [])
            : throw new Hata("Tanımsız rapor: " + ad);

    /// <summary>Shows a screen; a top-level one (from the menu) clears the back history.</summary>
    public void Ac(AcikEkran e, bool ustDuzey)
    {
        if (ustDuzey) gecmis.Clear();
        else if (mevcut != null)
        {
            gecmis.Add(mevcut);
            if (gecmis.Count > 20) gecmis.RemoveAt(0);
        }
        mevcut = e;
        Ciz(true);
    }

    void Geri()
    {
        if (gecmis.Count == 0) return;
        mevcut = gecmis[^1];
        gecmis.RemoveAt(gecmis.Count - 1);
        Ciz(true);
    }

    /// <summary>Opens a table's list from the menu (through Gezgin.Liste, which hosts it here).</summary>
    public void ListeAc(string tablo)
    {
        menudenListe = "l:" + tablo;
        try { Gezgin.Liste(tablo); }
        finally { menudenListe = null; }
    }

    /// <summary>KayitEkranlari.Yerlestir: shows a list or detail view in the page host.</summary>
    public bool Yerlestir(string baslik, FrameworkElement gorunum)
    {
        var ustDuzey = menudenListe != null;
        Ac(new AcikEkran { Anahtar = menudenListe ?? mevcut?.Anahtar ?? "", Baslik = baslik, Gorunum = gorunum }, ustDuzey);
        return true;
    }

    // ------------------------------------------------------------------ ISayfaEvi (Gezgin)

    public void Sayfa(string ad, Dictionary<string, string> parametreler)
    {
        if (ad == "pano") { Ac(PanoEkrani(), false); return; }
        if (!app.Davranis.Sayfalar.ContainsKey(ad) && app.Davranis.Raporlar.ContainsKey(ad)) { Rapor(ad); return; }
        Ac(SayfaEkrani(ad, parametreler), false);
    }

    public void Rapor(string ad) => Ac(RaporEkrani(ad), false);

    public void Yenile()
    {
        switch (mevcut?.Gorunum)
        {
            case DetayGorunumu d: d.Yenile(); break;
            case ListeGorunumu l: l.Yenile(); break;
            case null: Ciz(false); break;
        }
    }

    // ------------------------------------------------------------------ drawing

    /// <summary>Draws the current screen again; a Hata from the renderer is shown in the body.</summary>
    void Ciz(bool basaDon)
    {
        var e = mevcut;
        if (e == null) return;
        gecikme.Stop();
        SonHata = null;
        geri.Visibility = gecmis.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        aksiyonlar.Children.Clear();
        baslik.Text = e.Baslik;
        if (e.Gorunum != null)
        {
            kaydirici.Content = null;
            govde.Child = e.Gorunum;
            EkranDegisti?.Invoke(e.Anahtar);
            return;
        }

        double konum = kaydirici.VerticalOffset;
        object? sonuc;
        ciziliyor = true;
        try { sonuc = e.Cizici!(app, e.Baglam!); }
        catch (Hata h) { sonuc = HataIcerigi(h.Message); }
        catch (Exception h) when (h is not OutOfMemoryException)
        {
            Trace.WriteLine(h);
            sonuc = HataIcerigi("Sayfa gösterilemedi: " + h.Message);
        }
        finally { ciziliyor = false; }

        UIElement icerik;
        switch (sonuc)
        {
            case SayfaIcerigi s:
                if (!string.IsNullOrEmpty(s.Baslik)) baslik.Text = s.Baslik;
                foreach (var a in s.Aksiyonlar) aksiyonlar.Children.Add(a);
                icerik = s.Govde;
                break;
            case UIElement u: icerik = u; break;
            default: icerik = Ui.Yazi(Cevir.Metin(sonuc)); break;
        }
        kaydirici.Content = null;
        kaydirici.Content = new Border { Padding = new Thickness(24, 4, 24, 24), Child = icerik };
        govde.Child = kaydirici;
        if (basaDon) kaydirici.ScrollToTop();
        else Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => kaydirici.ScrollToVerticalOffset(konum));
        EkranDegisti?.Invoke(e.Anahtar);
    }

    UIElement HataIcerigi(string mesaj)
    {
        SonHata = mesaj;
        return Ui.Uyari(mesaj, "hata");
    }

    // ------------------------------------------------------------------ change notices

    /// <summary>Redraws the current page (debounced) when records change (KayitIslemleri.Degisti).</summary>
    public void DegisiklikleriIzle(bool izle)
    {
        KayitIslemleri.Degisti -= KayitDegisti;
        if (izle) KayitIslemleri.Degisti += KayitDegisti;
        else gecikme.Stop();
    }

    void KayitDegisti(string tablo)
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(() => KayitDegisti(tablo)); return; }
        if (ciziliyor || mevcut?.Cizici == null) return;
        gecikme.Stop();
        gecikme.Start();
    }
}

/// <summary>The dashboard: a greeting and the registered PanoOzel widgets in slot order.</summary>
internal static class Pano
{
    public static object Ciz(Uygulama app)
    {
        var ogeler = new List<UIElement>
        {
            Ui.Yazi((app.Kimlik.Ad is { Length: > 0 } ad ? "Hoş geldiniz, " + ad + " · " : "") + Tr.TarihUzun(Tr.Bugun()), soluk: true),
        };
        foreach (var (_, ciz) in app.Davranis.PanoOzeller)
        {
            try
            {
                if (ciz(app) is UIElement u) ogeler.Add(u);
            }
            catch (Hata h) { ogeler.Add(Ui.Uyari(h.Message, "hata")); }
            catch (Exception h) when (h is not OutOfMemoryException)
            {
                Trace.WriteLine(h);
                ogeler.Add(Ui.Uyari("Bu bölüm gösterilemedi: " + h.Message, "hata"));
            }
        }
        if (ogeler.Count == 1) ogeler.Add(Ui.Bos("Panoda gösterilecek bir şey yok.", "grafik"));
        return new SayfaIcerigi(Ui.Dikey(16, [.. ogeler])) { Baslik = "Pano" };
    }
}

/// <summary>The main window: the menu on the left, the page host on the right, toasts over it.</summary>
internal sealed class AnaPencere : Window
{
    readonly ArayuzSektoru sektor;
    readonly Uygulama app;
    readonly StackPanel menu = new() { Margin = new Thickness(10, 4, 10, 12) };
    readonly Dictionary<string, Button> menuDugmeleri = [];
    readonly StackPanel bildirimler = new()
    {
        Width = 360,
        HorizontalAlignment = HorizontalAlignment.Right,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(0, 0, 20, 20),
    };

    public SayfaAlani Alan { get; }

    /// <summary>Run by "Çıkış yap" (set by the start code: back to the login window).</summary>
    public Action? Cikis { get; set; }

    public AnaPencere(ArayuzSektoru sektor, Uygulama app)
    {
        this.sektor = sektor;
        this.app = app;
        var firma = app.Ayar("firma_adi");
        Title = string.IsNullOrEmpty(firma) ? sektor.Marka.Ad : firma + " — " + sektor.Marka.Ad;
        Width = 1400;
        Height = 900;
        MinWidth = 1000;
        MinHeight = 640;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, "BackgroundBrush");

        Alan = new SayfaAlani(app);
        Alan.EkranDegisti += Isaretle;

        var izgara = new Grid();
        izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250) });
        izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var kenar = KenarCubugu(firma);
        izgara.Children.Add(kenar);
        Grid.SetColumn(Alan, 1);
        izgara.Children.Add(Alan);
        Grid.SetColumn(bildirimler, 1);
        izgara.Children.Add(bildirimler);
        Content = izgara;

        Gezgin.Ev = Alan;
        KayitEkranlari.Yerlestir = Alan.Yerlestir;
        app.Bildirim += BildirimGeldi;
        Alan.DegisiklikleriIzle(true);
        Closed += (_, _) =>
        {
            app.Bildirim -= BildirimGeldi;
            Alan.DegisiklikleriIzle(false);
            if (ReferenceEquals(Gezgin.Ev, Alan)) Gezgin.Ev = null;
            if (KayitEkranlari.Yerlestir?.Target == Alan) KayitEkranlari.Yerlestir = null;
        };
        Alan.Ac(Alan.PanoEkrani(), true);
    }

    UIElement KenarCubugu(string? firma)
    {
        var m = sektor.Marka;
        var marka = Ui.Yatay(10, Ui.SimgeKarosu(m.Ikon, "ana", 36),
            Ui.Dikey(1, Ui.Yazi(m.Ad, boyut: 16, kalin: true), Ui.Yazi(firma ?? "", soluk: true, boyut: 11.5)));
        marka.Margin = new Thickness(16, 18, 16, 14);
        DockPanel.SetDock(marka, Dock.Top);

        var rol = app.Kimlik.Rol is { } r && app.Sema.Roller.TryGetValue(r, out var rl) ? rl.Etiket : app.Kimlik.Rol ?? "";
        var cikis = Ui.Buton("Çıkış yap", "hayalet", "kapat", () => Cikis?.Invoke());
        cikis.HorizontalAlignment = HorizontalAlignment.Left;
        var kullanici = Ui.Dikey(6, Ui.Dikey(1, Ui.Yazi(app.Kimlik.Ad ?? "", kalin: true), Ui.Yazi(rol, soluk: true, boyut: 11.5)), cikis);
        var alt = new Border { Padding = new Thickness(16, 12, 16, 14), BorderThickness = new Thickness(0, 1, 0, 0), Child = kullanici };
        alt.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        DockPanel.SetDock(alt, Dock.Bottom);

        MenuKur();
        var panel = new DockPanel { LastChildFill = true };
        panel.Children.Add(marka);
        panel.Children.Add(alt);
        panel.Children.Add(new ScrollViewer { Content = menu, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Focusable = false });
        var kenar = new Border { BorderThickness = new Thickness(0, 0, 1, 0), Child = panel };
        kenar.SetResourceReference(Border.BackgroundProperty, "CardBrush");
        kenar.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return kenar;
    }

    /// <summary>Dashboard, the manager's settings, the registered pages and reports the role may open, and the list of each table it may read.</summary>
    void MenuKur()
    {
        Bolum("Genel");
        Oge("pano", "Pano", "grafik", () => Alan.Ac(Alan.PanoEkrani(), true));
        if (app.Kimlik.Yonetici) Oge("ayarlar", "Ayarlar", "duzenle", () => Alan.Ac(new AcikEkran { Anahtar = "ayarlar", Baslik = "Ayarlar", Gorunum = new AyarlarGorunumu(app) }, true));
        var sayfalar = app.Davranis.Sayfalar.Keys.Where(app.Kimlik.Acar).ToList();
        if (sayfalar.Count > 0) Bolum("Sayfalar");
        foreach (var ad in sayfalar)
            Oge("s:" + ad, MenuEtiketleri.Ad(ad), MenuEtiketleri.Simge(ad, "liste"), () => Alan.Ac(Alan.SayfaEkrani(ad, []), true));
        var raporlar = app.Davranis.Raporlar.Keys.Where(app.Kimlik.Acar).ToList();
        if (raporlar.Count > 0) Bolum("Raporlar");
        foreach (var ad in raporlar)
            Oge("r:" + ad, MenuEtiketleri.Ad(ad), MenuEtiketleri.Simge(ad, "grafik"), () => Alan.Ac(Alan.RaporEkrani(ad), true));
        var tablolar = app.Sema.Tablolar.Values.Where(v => v.Ust == null && app.Kimlik.Izin(v.Ad, "oku")).ToList();
        if (tablolar.Count > 0) Bolum("Kayıtlar");
        foreach (var v in tablolar)
            Oge("l:" + v.Ad, v.Baslik, "liste", () => Alan.ListeAc(v.Ad));
    }

    void Bolum(string baslik)
    {
        var t = Ui.UstBaslik(baslik);
        t.Margin = new Thickness(8, 14, 0, 4);
        menu.Children.Add(t);
    }

    void Oge(string anahtar, string metin, string simge, Action ac)
    {
        var b = Ui.Buton(metin, "hayalet", simge, ac);
        b.HorizontalContentAlignment = HorizontalAlignment.Left;
        b.FontWeight = FontWeights.Normal;
        b.Padding = new Thickness(10, 7, 10, 7);
        b.Margin = new Thickness(0, 1, 0, 1);
        menuDugmeleri[anahtar] = b;
        menu.Children.Add(b);
    }

    void Isaretle(string anahtar)
    {
        foreach (var (k, b) in menuDugmeleri)
        {
            if (k == anahtar) b.SetResourceReference(BackgroundProperty, "AccentLightBrush");
            else b.ClearValue(BackgroundProperty);
        }
    }

    /// <summary>A toast for Uygulama.Bildir (basari, bilgi, uyari, hata); it goes away after a few seconds or on a click.</summary>
    void BildirimGeldi(string tur, string mesaj)
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(() => BildirimGeldi(tur, mesaj)); return; }
        var renk = tur switch { "basari" => "SuccessBrush", "uyari" => "WarnBrush", "hata" => "DangerBrush", _ => "InfoBrush" };
        var simge = Ui.Simge(tur is "basari" or "uyari" or "hata" ? tur : "bilgi", 16);
        simge.SetResourceReference(TextBlock.ForegroundProperty, renk);
        simge.Margin = new Thickness(0, 0, 10, 0);
        simge.VerticalAlignment = VerticalAlignment.Top;
        DockPanel.SetDock(simge, Dock.Left);
        var kutu = new Border
        {
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(4, 1, 1, 1),
            Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 8, 0, 0),
            Cursor = System.Windows.Input.Cursors.Hand,
            Child = new DockPanel { Children = { simge, Ui.Yazi(mesaj, sarmala: true) } },
        };
        kutu.SetResourceReference(Border.BackgroundProperty, "CardBrush");
        kutu.SetResourceReference(Border.BorderBrushProperty, renk);
        bildirimler.Children.Add(kutu);
        while (bildirimler.Children.Count > 5) bildirimler.Children.RemoveAt(0);
        var zaman = new DispatcherTimer { Interval = TimeSpan.FromSeconds(tur == "hata" ? 8 : 4) };
        void Kaldir() { zaman.Stop(); bildirimler.Children.Remove(kutu); }
        zaman.Tick += (_, _) => Kaldir();
        kutu.MouseLeftButtonUp += (_, _) => Kaldir();
        zaman.Start();
    }
}
