// Replacement for the unavailable CY framework (CY.Arayuz): the first-run form and the login window.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Pieces shared by the start windows.</summary>
internal static class GirisParcalari
{
    /// <summary>A labelled password box.</summary>
    public static (UIElement Alan, PasswordBox Kutu) Sifre(string etiket)
    {
        var kutu = new PasswordBox { Padding = new Thickness(8, 6, 8, 6), MinHeight = 34, FontSize = 13, VerticalContentAlignment = VerticalAlignment.Center };
        var e = Ui.Yazi(etiket, boyut: 12, kalin: true);
        e.Margin = new Thickness(0, 0, 0, 5);
        return (new StackPanel { Children = { e, kutu } }, kutu);
    }

    /// <summary>A red message line, hidden while empty.</summary>
    public static TextBlock HataYazisi()
    {
        var t = Ui.Yazi("", sarmala: true);
        t.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
        t.Visibility = Visibility.Collapsed;
        return t;
    }

    public static void Goster(TextBlock t, string? mesaj)
    {
        t.Text = mesaj ?? "";
        t.Visibility = string.IsNullOrEmpty(mesaj) ? Visibility.Collapsed : Visibility.Visible;
    }

    public static bool EpostaGecerli(string? e) => e != null && e.Contains('@') && e.IndexOf('@') > 0 && e.IndexOf('@') < e.Length - 1 && !e.Contains(' ');
}

/// <summary>
/// First run (no user yet): the salon's name and the manager's account, or "start with demo data"
/// (the demo firm name, the manager account from the form, the sector's demo loader). Logs the manager in.
/// </summary>
internal sealed class IlkKurulumPenceresi : Window
{
    readonly ArayuzSektoru sektor;
    readonly Uygulama app;
    readonly MetinAlani firma, ad, eposta;
    readonly PasswordBox sifre, sifre2;
    readonly TextBlock hata = GirisParcalari.HataYazisi();

    public IlkKurulumPenceresi(ArayuzSektoru sektor, Uygulama app)
    {
        this.sektor = sektor;
        this.app = app;
        Title = sektor.Marka.Ad + " — ilk kurulum";
        Width = 560;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.CanMinimize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, "BackgroundBrush");

        firma = Ui.Metin(sektor.FirmaEtiketi, null, sektor.FirmaOrnegi);
        ad = Ui.Metin("Adınız soyadınız", null, "Salon yöneticisi");
        eposta = Ui.Metin("E-posta", null, "ornek@salon.com");
        var (s1, k1) = GirisParcalari.Sifre("Şifre");
        var (s2, k2) = GirisParcalari.Sifre("Şifre (tekrar)");
        sifre = k1;
        sifre2 = k2;

        var olustur = Ui.Buton("Salonu oluştur", "ana", "tik", () => Kur(false));
        olustur.IsDefault = true;
        var demo = Ui.Buton("Demo verilerle başla", "ikincil", "yildiz", () => Kur(true));
        var dugmeler = Ui.Yatay(8, demo, olustur);
        dugmeler.HorizontalAlignment = HorizontalAlignment.Right;

        var karo = Ui.SimgeKarosu(sektor.Marka.Ikon, "ana", 44);
        karo.Margin = new Thickness(0, 0, 12, 0);
        DockPanel.SetDock(karo, Dock.Left);
        var govde = Ui.Dikey(12,
            new DockPanel { Children = { karo, Ui.Dikey(2, Ui.Baslik("Hoş geldiniz", 2), Ui.Yazi(sektor.Marka.Ad + " · " + sektor.Marka.Slogan, soluk: true, sarmala: true)) } },
            Ui.Ipucu("Salonunuzu ve yönetici hesabınızı oluşturun. Önce denemek isterseniz örnek verilerle başlayabilirsiniz; yönetici hesabı yine bu formdaki bilgilerle açılır."),
            Ui.Form((firma, AlanGenisligi.Tam), (ad, AlanGenisligi.Yarim), (eposta, AlanGenisligi.Yarim), (s1, AlanGenisligi.Yarim), (s2, AlanGenisligi.Yarim)),
            hata,
            dugmeler);
        Content = new Border { Padding = new Thickness(26, 22, 26, 22), Child = Ui.Kart(govde) };
        Loaded += (_, _) => firma.Kutu.Focus();
    }

    string? Denetle(bool demo)
    {
        if (!demo && firma.Deger == null) return sektor.FirmaEtiketi + " adını yazın.";
        if (ad.Deger == null) return "Adınızı ve soyadınızı yazın.";
        if (!GirisParcalari.EpostaGecerli(eposta.Deger)) return "Geçerli bir e-posta adresi yazın.";
        return Ekran.SifreSorunu(sifre.Password, sifre2.Password);
    }

    void Kur(bool demo)
    {
        var sorun = Denetle(demo);
        GirisParcalari.Goster(hata, sorun);
        if (sorun != null) return;
        long id;
        try
        {
            app.AyarYaz("firma_adi", demo ? sektor.DemoFirmaAdi : firma.Deger!);
            id = app.KullaniciOlustur(ad.Deger!, eposta.Deger!, sifre.Password, "yonetici");
            app.Oturum(id);
        }
        catch (Hata h) { GirisParcalari.Goster(hata, h.Message); return; }

        if (demo)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try { app.DemoYukle(); }
            catch (Exception h) when (h is not OutOfMemoryException)
            {
                MessageBox.Show(this, "Demo verilerinin bir kısmı yüklenemedi: " + h.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally { Mouse.OverrideCursor = null; }
            app.Oturum(id);
        }
        DialogResult = true;
    }
}

/// <summary>The login window: the brand on the left (Marka, GirisBasligi, GirisMaddeleri "icon|text"), e-mail and password on the right.</summary>
internal sealed class GirisPenceresi : Window
{
    readonly Uygulama app;
    readonly MetinAlani eposta;
    readonly PasswordBox sifre;
    readonly TextBlock hata = GirisParcalari.HataYazisi();

    public GirisPenceresi(ArayuzSektoru sektor, Uygulama app)
    {
        this.app = app;
        var m = sektor.Marka;
        TemaYoneticisi.MarkaAyarla(m.Renk);
        Title = m.Ad + " — giriş";
        Width = 920;
        Height = 580;
        ResizeMode = ResizeMode.CanMinimize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetResourceReference(BackgroundProperty, "CardBrush");

        var izgara = new Grid();
        izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.15, GridUnitType.Star) });
        izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        izgara.Children.Add(MarkaPaneli(sektor));

        eposta = Ui.Metin("E-posta", app.Ayar("son_eposta"), "ornek@salon.com");
        var (sifreAlani, kutu) = GirisParcalari.Sifre("Şifre");
        sifre = kutu;
        var gir = Ui.Buton("Giriş yap", "ana", "giris", Gir);
        gir.IsDefault = true;
        gir.HorizontalAlignment = HorizontalAlignment.Stretch;
        var firma = app.Ayar("firma_adi");
        var form = Ui.Dikey(14,
            Ui.Baslik("Giriş yap", 1),
            string.IsNullOrEmpty(firma) ? null : Ui.Yazi(firma, soluk: true),
            eposta, sifreAlani, hata, gir);
        form.VerticalAlignment = VerticalAlignment.Center;
        form.Margin = new Thickness(48, 0, 48, 0);
        Grid.SetColumn(form, 1);
        izgara.Children.Add(form);
        Content = izgara;
        Loaded += (_, _) => { if (eposta.Deger == null) eposta.Kutu.Focus(); else sifre.Focus(); };
    }

    static UIElement MarkaPaneli(ArayuzSektoru sektor)
    {
        var m = sektor.Marka;
        TextBlock Beyaz(string metin, double boyut, bool kalin = false, double opaklik = 1)
        {
            var t = Ui.Yazi(metin, boyut: boyut, kalin: kalin, sarmala: true);
            t.SetResourceReference(TextBlock.ForegroundProperty, "OnAccentBrush");
            t.Opacity = opaklik;
            return t;
        }
        var simge = Ui.Simge(m.Ikon, 34);
        simge.SetResourceReference(TextBlock.ForegroundProperty, "OnAccentBrush");
        var ust = Ui.Dikey(6, Ui.Yatay(12, simge, Beyaz(m.Ad, 28, kalin: true)), Beyaz(m.Slogan, 13.5, opaklik: 0.85));

        var maddeler = new StackPanel();
        foreach (var madde in m.GirisMaddeleri)
        {
            var i = madde.IndexOf('|');
            var (ikon, metin) = i >= 0 ? (madde[..i], madde[(i + 1)..]) : ("tik", madde);
            var s = Ui.Simge(ikon, 16);
            s.SetResourceReference(TextBlock.ForegroundProperty, "OnAccentBrush");
            s.Margin = new Thickness(0, 1, 12, 0);
            s.VerticalAlignment = VerticalAlignment.Top;
            DockPanel.SetDock(s, Dock.Left);
            maddeler.Children.Add(new DockPanel { Margin = new Thickness(0, 0, 0, 12), Children = { s, Beyaz(metin, 13, opaklik: 0.92) } });
        }
        var orta = Ui.Dikey(18, Beyaz(sektor.GirisBasligi, 19, kalin: true), maddeler);
        var alt = Beyaz(string.Join(" · ", new[] { m.Sektor, string.IsNullOrEmpty(m.Surum) ? "" : "Sürüm " + m.Surum }.Where(x => x.Length > 0)), 11.5, opaklik: 0.75);

        DockPanel.SetDock(ust, Dock.Top);
        DockPanel.SetDock(alt, Dock.Bottom);
        orta.VerticalAlignment = VerticalAlignment.Center;
        var panel = new DockPanel { Margin = new Thickness(40, 36, 40, 28), Children = { ust, alt, orta } };
        var zemin = new Border { Child = panel };
        zemin.SetResourceReference(Border.BackgroundProperty, "AccentBrush");
        return zemin;
    }

    void Gir()
    {
        if (eposta.Deger == null || sifre.Password.Length == 0)
        {
            GirisParcalari.Goster(hata, "E-posta adresinizi ve şifrenizi yazın.");
            return;
        }
        if (!app.GirisYap(eposta.Deger, sifre.Password))
        {
            GirisParcalari.Goster(hata, "E-posta adresi ya da şifre hatalı.");
            sifre.Clear();
            sifre.Focus();
            return;
        }
        app.AyarYaz("son_eposta", eposta.Deger.ToLowerInvariant());
        DialogResult = true;
    }
}
