// Replacement for the unavailable CY framework (CY.Arayuz): the record screens behind Gezgin.Liste, Gezgin.Ac
// and Gezgin.YeniKayit. What they show comes from CY.Veri.Ekran (Ekranlar.cs); this file only shows it.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Opens the list and detail views (in the main window when it hosts them, else in a window) and the form dialog.</summary>
public static class KayitEkranlari
{
    /// <summary>
    /// Set by the main window to host a list or detail view (title, view); returning false opens a
    /// window instead.
    /// </summary>
    public static Func<string, FrameworkElement, bool>? Yerlestir { get; set; }

    static readonly Dictionary<(string, long), Window> AcikDetaylar = [];

    internal static Window? Sahip() =>
        Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w.IsVisible) ?? Application.Current?.MainWindow;

    internal static void Mesaj(string metin, string baslik, MessageBoxImage tur = MessageBoxImage.Warning)
    {
        var s = Sahip();
        if (s is { IsVisible: true }) MessageBox.Show(s, metin, baslik, MessageBoxButton.OK, tur);
        else MessageBox.Show(metin, baslik, MessageBoxButton.OK, tur);
    }

    static Window Pencere(string baslik, double en, double boy)
    {
        var w = new Window { Title = baslik, Width = en, Height = boy, MinWidth = 420, MinHeight = 300 };
        w.SetResourceReference(Control.BackgroundProperty, "BackgroundBrush");
        var s = Sahip();
        if (s is { IsVisible: true } && !ReferenceEquals(s, w)) { w.Owner = s; w.WindowStartupLocation = WindowStartupLocation.CenterOwner; }
        else w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        return w;
    }

    static Uygulama? Hazir(Uygulama? app, string baslik)
    {
        if (app == null) Mesaj("Açık bir salon yok.", baslik);
        return app;
    }

    /// <summary>The list of <paramref name="tablo"/> under <paramref name="filtre"/>.</summary>
    public static void ListeAc(Uygulama? app, string tablo, object? filtre = null)
    {
        if (Hazir(app, "Liste") is not { } a) return;
        string baslik;
        try { baslik = a.Varlik(tablo).Baslik; }
        catch (Hata h) { Mesaj(h.Message, "Liste"); return; }
        var gorunum = new ListeGorunumu(a, tablo, filtre);
        if (Yerlestir?.Invoke(baslik, gorunum) == true) return;
        var w = Pencere(baslik, 1080, 680);
        w.Content = gorunum;
        w.Show();
    }

    /// <summary>The detail of record <paramref name="id"/>; a detail window already open for it is brought forward.</summary>
    public static void DetayAc(Uygulama? app, string tablo, long id)
    {
        if (Hazir(app, "Kayıt") is not { } a) return;
        string baslik;
        try { baslik = a.Varlik(tablo).Tekil; }
        catch (Hata h) { Mesaj(h.Message, "Kayıt"); return; }
        if (AcikDetaylar.TryGetValue((tablo, id), out var acik) && acik.IsVisible) { acik.Activate(); return; }
        var gorunum = new DetayGorunumu(a, tablo, id);
        if (Yerlestir?.Invoke(baslik, gorunum) == true) return;
        var w = Pencere(baslik, 960, 720);
        w.Content = gorunum;
        gorunum.Kapat = w.Close;
        AcikDetaylar[(tablo, id)] = w;
        w.Closed += (_, _) => AcikDetaylar.Remove((tablo, id));
        w.Show();
    }

    /// <summary>The form of a new record (id null) or of a stored one as a modal dialog; the saved id, or null when cancelled.</summary>
    public static long? FormAc(Uygulama? app, string tablo, long? id = null, object? varsayilanlar = null)
    {
        if (Hazir(app, "Kayıt") is not { } a) return null;
        FormModeli form;
        try { form = Ekran.Form(a, tablo, id, varsayilanlar); }
        catch (Hata h) { Mesaj(h.Message, "Kayıt"); return null; }
        var w = new FormPenceresi(a, form);
        var s = Sahip();
        if (s is { IsVisible: true }) { w.Owner = s; w.WindowStartupLocation = WindowStartupLocation.CenterOwner; }
        else w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        return w.ShowDialog() == true ? w.KayitId : null;
    }

    /// <summary>Runs <paramref name="yenile"/> once after a burst of change notices for any table, while <paramref name="oge"/> is shown.</summary>
    internal static void DegisinceYenile(FrameworkElement oge, Action yenile)
    {
        bool bekliyor = false;
        void Degisti(string _)
        {
            if (bekliyor) return;
            bekliyor = true;
            oge.Dispatcher.BeginInvoke(DispatcherPriority.Background, () => { bekliyor = false; if (oge.IsLoaded) yenile(); });
        }
        bool ilkYukleme = true;
        // Changes made while the view was off screen (e.g. edited or deleted from its detail, then "Geri") are read on return.
        oge.Loaded += (_, _) => { KayitIslemleri.Degisti -= Degisti; KayitIslemleri.Degisti += Degisti; if (!ilkYukleme) yenile(); ilkYukleme = false; };
        oge.Unloaded += (_, _) => KayitIslemleri.Degisti -= Degisti;
    }

    /// <summary>Text of a filter for the list header: "Tarih / saat ≥ 01.12.2026".</summary>
    internal static string FiltreMetni(Uygulama app, string tablo, object? filtre)
    {
        if (filtre is Kosul) return "Süzülmüş liste";
        var v = app.Varlik(tablo);
        var parcalar = new List<string>();
        foreach (var (anahtar, d) in Nesne.Sozluk(filtre))
        {
            var (ad, op) = anahtar.EndsWith("__bas") ? (anahtar[..^5], " ≥ ") : anahtar.EndsWith("__bit") ? (anahtar[..^5], " ≤ ") : (anahtar, ": ");
            if (v.Alan(ad) is not { } a) continue;
            var deger = a.Tip == "tarih_saat" && d is string s && s.Length == 10 ? Tr.TarihBicim(s) : app.Goster(tablo, ad, Ekran.Deger(a, d));
            parcalar.Add(a.Etiket + op + deger);
        }
        return string.Join(" · ", parcalar);
    }
}

/// <summary>The list of a table: search, new, export, a row per record in its colour; a double click opens it.</summary>
public sealed class ListeGorunumu : DockPanel
{
    readonly Uygulama app;
    readonly string tablo;
    readonly object? filtre;
    readonly DataGrid izgara;
    readonly TextBox ara;
    readonly TextBlock sayi;
    readonly ContentControl uyari = new();
    readonly DispatcherTimer araZamanlayici = new() { Interval = TimeSpan.FromMilliseconds(300) };
    ListeModeli? model;

    public ListeGorunumu(Uygulama app, string tablo, object? filtre)
    {
        this.app = app;
        this.tablo = tablo;
        this.filtre = filtre;
        Margin = new Thickness(18);
        LastChildFill = true;
        var v = app.Varlik(tablo);

        ara = new TextBox { Width = 240, Padding = new Thickness(8, 6, 8, 6), FontSize = 13, ToolTip = "Ara" };
        ara.TextChanged += (_, _) => { araZamanlayici.Stop(); araZamanlayici.Start(); };
        araZamanlayici.Tick += (_, _) => { araZamanlayici.Stop(); Yenile(); };
        var araYer = Ui.Yazi("Ara…", soluk: true, boyut: 12.5);
        araYer.IsHitTestVisible = false;
        araYer.Margin = new Thickness(10, 0, 0, 0);
        araYer.VerticalAlignment = VerticalAlignment.Center;
        ara.TextChanged += (_, _) => araYer.Visibility = ara.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        sayi = Ui.Yazi("", soluk: true, boyut: 12);
        sayi.VerticalAlignment = VerticalAlignment.Center;

        var yeni = Ui.Buton("Yeni " + v.Tekil.ToLower(CultureInfo.GetCultureInfo("tr-TR")), "ana", "ekle", () => Gezgin.YeniKayit(tablo, filtre));
        yeni.Visibility = app.Kimlik.Izin(tablo, "yaz") ? Visibility.Visible : Visibility.Collapsed;
        var dugmeler = Ui.Yatay(8, new Grid { Children = { ara, araYer } }, sayi,
            Ui.SimgeButon("yenile", "Yenile", Yenile), Ui.SimgeButon("excel", "Excel'e aktar", Aktar), yeni);
        var filtreMetni = KayitEkranlari.FiltreMetni(app, tablo, filtre);
        var ust = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        DockPanel.SetDock(dugmeler, Dock.Right);
        ust.Children.Add(dugmeler);
        ust.Children.Add(Ui.Dikey(4, Ui.Baslik(v.Baslik, 2), filtreMetni.Length > 0 ? Ui.Rozet(filtreMetni, "mavi", kucuk: true) : null));
        SetDock(ust, Dock.Top);
        Children.Add(ust);
        SetDock(uyari, Dock.Top);
        Children.Add(uyari);

        izgara = new DataGrid
        {
            AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false, CanUserDeleteRows = false,
            CanUserSortColumns = false, CanUserReorderColumns = false, SelectionMode = DataGridSelectionMode.Single,
            HeadersVisibility = DataGridHeadersVisibility.Column, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            RowHeaderWidth = 0, BorderThickness = new Thickness(1), FontSize = 13, MinRowHeight = 30,
            EnableRowVirtualization = true,
        };
        izgara.SetResourceReference(DataGrid.HorizontalGridLinesBrushProperty, "LineBrush");
        izgara.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
        izgara.SetResourceReference(Control.BackgroundProperty, "CardBrush");
        izgara.LoadingRow += (_, e) =>
        {
            if (e.Row.Item is ListeSatiri { Renk: { Length: > 0 } renk }) e.Row.SetResourceReference(Control.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
            else e.Row.SetResourceReference(Control.BackgroundProperty, "CardBrush");
        };
        izgara.MouseDoubleClick += (_, e) =>
        {
            if (e.OriginalSource is DependencyObject o && ItemsControl.ContainerFromElement(izgara, o) is DataGridRow { Item: ListeSatiri s })
                Gezgin.Ac(tablo, s.Id);
        };
        izgara.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter && Secili() is { } s) { e.Handled = true; Gezgin.Ac(tablo, s.Id); }
        };
        Children.Add(izgara);

        KayitEkranlari.DegisinceYenile(this, Yenile);
        Yenile();
    }

    ListeSatiri? Secili() => izgara.SelectedItem as ListeSatiri;

    /// <summary>Reads the list again with the current search text.</summary>
    public void Yenile()
    {
        uyari.Content = null;
        try { model = Ekran.Liste(app, tablo, filtre, ara.Text); }
        catch (Exception e)
        {
            uyari.Content = Ui.Uyari("Liste okunamadı: " + e.Message, "hata").Tap(u => u.Margin = new Thickness(0, 0, 0, 10));
            return;
        }
        if (izgara.Columns.Count == 0)
            for (int i = 0; i < model.Sutunlar.Count; i++)
            {
                var s = model.Sutunlar[i];
                var stil = new Style(typeof(TextBlock));
                stil.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
                stil.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(8, 4, 8, 4)));
                stil.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
                if (s.Sag) stil.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                izgara.Columns.Add(new DataGridTextColumn
                {
                    Header = s.Baslik, Binding = new Binding("Hucreler[" + i + "]") { Mode = BindingMode.OneTime },
                    ElementStyle = stil, MinWidth = 70, Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                });
            }
        if (!model.Okunur)
            uyari.Content = Ui.Uyari("Bu listeyi görme yetkiniz yok.", "uyari").Tap(u => u.Margin = new Thickness(0, 0, 0, 10));
        var secili = Secili()?.Id;
        izgara.ItemsSource = model.Satirlar;
        if (secili != null) izgara.SelectedItem = model.Satirlar.FirstOrDefault(s => s.Id == secili);
        sayi.Text = model.Satirlar.Count.ToString("N0", CultureInfo.GetCultureInfo("tr-TR")) + " kayıt";
    }

    void Aktar()
    {
        if (model == null) return;
        DisaAktar.Tablo(app, model.Baslik, model.Baslik, model.Sutunlar.Select(s => s.Baslik).ToList(),
            model.Satirlar.Select(s => (IReadOnlyList<object>)s.Hucreler.Cast<object>().ToList()));
    }
}

/// <summary>The detail of a record: its fields, lines, DetayEk panel, record actions, documents, edit and delete.</summary>
public sealed class DetayGorunumu : ScrollViewer
{
    readonly Uygulama app;
    readonly string tablo;
    readonly long id;
    string? silmeHatasi;
    bool silindi;

    /// <summary>Closes the window showing this view (set when the view is in its own window).</summary>
    public Action? Kapat { get; set; }

    public DetayGorunumu(Uygulama app, string tablo, long id)
    {
        this.app = app;
        this.tablo = tablo;
        this.id = id;
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        KayitEkranlari.DegisinceYenile(this, Yenile);
        Yenile();
    }

    /// <summary>Builds the view again from the stored record.</summary>
    public void Yenile()
    {
        var govde = new StackPanel { Margin = new Thickness(20) };
        Content = govde;
        if (silindi) { govde.Children.Add(Ui.Bos("Kayıt silindi.", "sil")); return; }
        DetayModeli? m;
        try { m = Ekran.Detay(app, tablo, id); }
        catch (Hata h) { govde.Children.Add(Ui.Uyari(h.Message, "uyari")); return; }
        if (m == null) { govde.Children.Add(Ui.Bos("Kayıt bulunamadı; silinmiş olabilir.", "uyari")); return; }

        var baslik = Ui.Yatay(10, Ui.Baslik(m.Baslik, 2), m.Renk != null ? Ui.Rozet(app.Varlik(tablo).Tekil, m.Renk, kucuk: true) : null);
        govde.Children.Add(baslik);

        var dugmeler = new WrapPanel { Margin = new Thickness(0, 12, 0, 12) };
        void Ekle(Button b, bool acik = true, string? neden = null)
        {
            b.Margin = new Thickness(0, 0, 8, 8);
            b.IsEnabled = acik;
            if (!acik && neden != null) { b.ToolTip = neden; ToolTipService.SetShowOnDisabled(b, true); }
            dugmeler.Children.Add(b);
        }
        if (m.Duzenlenebilir) Ekle(Ui.Buton("Düzenle", "ana", "duzenle", Duzenle));
        foreach (var i in m.Islemler)
            Ekle(Ui.Buton(i.Ad, "ikincil", "ileri", () => SayfaAc(i)), i.Acik, "Bu kayıt için kullanılamaz.");
        foreach (var b in m.Belgeler)
            Ekle(Ui.Buton(b.Ad, "ikincil", "yazdir", () => Gezgin.Yazdir(tablo, id, b.Anahtar)), b.Acik, "Bu kayıt için yazdırılamaz.");
        if (m.Silinebilir) Ekle(Ui.Buton("Sil", "tehlike", "sil", Sil));
        govde.Children.Add(dugmeler);
        if (silmeHatasi != null) govde.Children.Add(Ui.Uyari(silmeHatasi, "hata").Tap(u => u.Margin = new Thickness(0, 0, 0, 12)));
        silmeHatasi = null;

        var alanlar = m.Alanlar.Select(a =>
        {
            UIElement deger = a.Renk != null && a.Metin.Length > 0
                ? Ui.Rozet(a.Metin, a.Renk, kucuk: true)
                : Ui.Yazi(a.Metin.Length > 0 ? a.Metin : "—", soluk: a.Metin.Length == 0, sarmala: true);
            return (UIElement)Ui.Dikey(3, Ui.Yazi(a.Etiket, soluk: true, boyut: 11.5), deger);
        });
        govde.Children.Add(Ui.Kart(Ui.Izgara(alanlar, 3, 16, 200), "Bilgiler"));

        if (m.KalemSutunlari.Count > 0)
        {
            var kalemTablosu = Ui.Tablo(m.KalemSutunlari.Select(s => new TabloSutunu(s.Baslik, s.Sag, "*")),
                m.Kalemler.Select(k => k.Hucreler.Cast<object?>().ToArray()), bosIleti: "Kalem yok.");
            govde.Children.Add(Ui.Kart(kalemTablosu, "Kalemler").Tap(k => k.Margin = new Thickness(0, 14, 0, 0)));
        }

        if (m.PanelVar)
        {
            UIElement? panel;
            try { panel = app.Davranis.DetayPanelleri[tablo](m.Kayit, app) as UIElement; }
            catch (Hata h) { panel = Ui.Uyari(h.Message, "hata"); }
            if (panel != null) govde.Children.Add(new Border { Margin = new Thickness(0, 14, 0, 0), Child = panel });
        }
    }

    void Duzenle()
    {
        if (KayitEkranlari.FormAc(app, tablo, id) != null) Yenile();
    }

    void SayfaAc(DetayIslemi i)
    {
        try { Gezgin.Sayfa(i.Sayfa, i.Parametreler); }
        catch (Hata h) { KayitEkranlari.Mesaj(h.Message, i.Ad); }
    }

    void Sil()
    {
        var v = app.Varlik(tablo);
        if (!Ileti.Sor(v.Tekil + " kaydı silinsin mi? Bu işlem geri alınamaz.", "Sil", "Sil", "Vazgeç")) return;
        silmeHatasi = Ekran.Sil(app, tablo, id);
        if (silmeHatasi == null)
        {
            silindi = true;
            app.Bildir("basari", v.Tekil + " silindi.");
            if (Kapat != null) { Kapat(); return; }
        }
        Yenile();
    }
}

/// <summary>The form dialog of a new or stored record: an input per field, the line grid, errors per field.</summary>
public sealed class FormPenceresi : Window
{
    readonly Uygulama app;
    readonly FormModeli form;
    readonly Dictionary<string, (AlanKontrolu Kontrol, TextBlock Hata)> girdiler = [];
    readonly ContentControl genelHata = new();
    readonly KalemIzgarasi? kalemler;
    readonly (PasswordBox Sifre, PasswordBox Tekrar)? sifreler;

    /// <summary>The saved record's id (after DialogResult true).</summary>
    public long? KayitId { get; private set; }

    public FormPenceresi(Uygulama app, FormModeli form)
    {
        this.app = app;
        this.form = form;
        Title = form.Baslik;
        Width = form.KalemTablo != null ? 920 : 760;
        SizeToContent = SizeToContent.Height;
        MaxHeight = SystemParameters.WorkArea.Height * 0.92;
        MinHeight = 240;
        ShowInTaskbar = false;
        SetResourceReference(BackgroundProperty, "BackgroundBrush");

        var alanlar = new List<(UIElement, AlanGenisligi)>();
        foreach (var f in form.Alanlar)
        {
            var deger = form.Kayit[f.Alan.Ad];
            if (f.SaltOkunur && Cevir.Bos(deger)) continue;
            var k = Ui.AlanGirdisi(app, f.Alan, deger);
            var hata = Ui.Yazi("", boyut: 11.5, sarmala: true);
            hata.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
            hata.Visibility = Visibility.Collapsed;
            if (!f.SaltOkunur) girdiler[f.Alan.Ad] = (k, hata);
            var genislik = f.Alan.Tip is "uzun_metin" or "coklu" ? AlanGenisligi.Tam : AlanGenisligi.Yarim;
            alanlar.Add((Ui.Dikey(3, k.Girdi, hata), genislik));
        }
        if (form.SifreSorar)
        {
            var (s1, k1) = GirisParcalari.Sifre(form.Id == null ? "Şifre" : "Yeni şifre (boş bırakılırsa değişmez)");
            var (s2, k2) = GirisParcalari.Sifre("Şifre (tekrar)");
            sifreler = (k1, k2);
            alanlar.Add((s1, AlanGenisligi.Yarim));
            alanlar.Add((s2, AlanGenisligi.Yarim));
        }

        var govde = new StackPanel { Margin = new Thickness(22, 18, 22, 10) };
        govde.Children.Add(Ui.Baslik(form.Baslik, 2).Tap(b => b.Margin = new Thickness(0, 0, 0, 12)));
        govde.Children.Add(genelHata);
        if (!form.Yazilabilir)
            govde.Children.Add(Ui.Uyari("Bu kaydı değiştirme yetkiniz yok.", "uyari").Tap(u => u.Margin = new Thickness(0, 0, 0, 12)));
        govde.Children.Add(Ui.Form([.. alanlar]));
        if (form.KalemTablo != null)
        {
            kalemler = new KalemIzgarasi(app, form);
            govde.Children.Add(Ui.Bolum(app.Sema.Tablolar.TryGetValue(form.KalemTablo, out var kv) ? kv.Baslik : "Kalemler", kalemler));
        }

        var kaydet = Ui.Buton("Kaydet", "ana", "tik", Kaydet);
        kaydet.IsDefault = true;
        kaydet.MinWidth = 96;
        kaydet.IsEnabled = form.Yazilabilir;
        var vazgec = Ui.Buton("Vazgeç", "ikincil");
        vazgec.IsCancel = true;
        vazgec.MinWidth = 96;
        var alt = Ui.Yatay(8, vazgec, kaydet);
        alt.HorizontalAlignment = HorizontalAlignment.Right;
        var altKutu = new Border { Padding = new Thickness(22, 12, 22, 14), BorderThickness = new Thickness(0, 1, 0, 0), Child = alt };
        altKutu.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        altKutu.SetResourceReference(Border.BackgroundProperty, "CardBrush");

        var kok = new DockPanel();
        DockPanel.SetDock(altKutu, Dock.Bottom);
        kok.Children.Add(altKutu);
        kok.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = govde });
        Content = kok;
    }

    void Kaydet()
    {
        foreach (var (_, h) in girdiler.Values) { h.Text = ""; h.Visibility = Visibility.Collapsed; }
        genelHata.Content = null;
        KaydetSonucu sonuc;
        try
        {
            var girilen = girdiler.ToDictionary(p => p.Key, p => p.Value.Kontrol.Deger);
            if (sifreler is (var sifre, var tekrar)) { girilen[Ekran.SifreAlani] = sifre.Password; girilen[Ekran.SifreTekrarAlani] = tekrar.Password; }
            sonuc = Ekran.Kaydet(app, form, girilen, kalemler?.Satirlar());
        }
        catch (Exception e)
        {
            sonuc = new KaydetSonucu(null, e.Message, new Dictionary<string, string>());
        }
        if (sonuc.Basarili)
        {
            KayitId = sonuc.Id;
            DialogResult = true;
            return;
        }
        var kalan = new List<string>();
        foreach (var (alan, mesaj) in sonuc.AlanHatalari)
        {
            if (girdiler.TryGetValue(alan, out var g)) { g.Hata.Text = mesaj; g.Hata.Visibility = Visibility.Visible; }
            else kalan.Add(mesaj);
        }
        var metin = sonuc.AlanHatalari.Count == 0 ? sonuc.Hata ?? "Kaydedilemedi."
            : string.Join(" ", new[] { "Eksik ya da hatalı alanlar var." }.Concat(kalan));
        genelHata.Content = Ui.Uyari(metin, "hata").Tap(u => u.Margin = new Thickness(0, 0, 0, 12));
    }
}

/// <summary>The lines of a randevu or adisyon: a row of inputs per line, add and remove.</summary>
public sealed class KalemIzgarasi : StackPanel
{
    readonly Uygulama app;
    readonly FormModeli form;
    readonly StackPanel satirlar = new();
    readonly List<(Kayit Kayit, Dictionary<string, AlanKontrolu> Girdiler, UIElement Oge)> liste = [];

    public KalemIzgarasi(Uygulama app, FormModeli form)
    {
        this.app = app;
        this.form = form;
        Children.Add(satirlar);
        foreach (var k in form.Kalemler) Ekle(k);
        if (form.Kalemler.Count == 0) Ekle(Ekran.YeniKalem(app, form.Tablo));
        var ekle = Ui.Buton("Satır ekle", "hayalet", "ekle", () => Ekle(Ekran.YeniKalem(app, form.Tablo)));
        ekle.HorizontalAlignment = HorizontalAlignment.Left;
        Children.Add(ekle);
        Children.Add(Ui.Ipucu("Boş bırakılan fiyat ve süre hizmetin / ürünün kartından alınır."));
    }

    void Ekle(Kayit kayit)
    {
        var girdiler = new Dictionary<string, AlanKontrolu>();
        var alanlar = new List<(UIElement, AlanGenisligi)>();
        foreach (var a in form.KalemAlanlari)
        {
            var k = Ui.AlanGirdisi(app, a, kayit[a.Ad]);
            girdiler[a.Ad] = k;
            alanlar.Add((k.Girdi, AlanGenisligi.Ceyrek));
        }
        Border kutu = null!;
        var sil = Ui.SimgeButon("sil", "Satırı sil", () =>
        {
            satirlar.Children.Remove(kutu);
            liste.RemoveAll(x => ReferenceEquals(x.Oge, kutu));
        });
        sil.VerticalAlignment = VerticalAlignment.Top;
        var ic = new DockPanel();
        DockPanel.SetDock(sil, Dock.Right);
        ic.Children.Add(sil);
        ic.Children.Add(Ui.Form([.. alanlar]));
        kutu = new Border { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8), Padding = new Thickness(12, 10, 8, 0), Margin = new Thickness(0, 0, 0, 8), Child = ic };
        kutu.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        kutu.SetResourceReference(Border.BackgroundProperty, "CardBrush");
        satirlar.Children.Add(kutu);
        liste.Add((kayit, girdiler, kutu));
    }

    /// <summary>The lines in their order: each stored line with its id and the entered values over it.</summary>
    public List<Kayit> Satirlar() => liste.Select(x =>
    {
        var s = x.Kayit.Kopya();
        foreach (var (ad, k) in x.Girdiler) s[ad] = k.Deger;
        return s;
    }).ToList();
}
