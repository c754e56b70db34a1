/*
 * Static helpers that build the small WPF elements shared by the app's screens, such as badges,
 * links, progress bars, button trays, tab bars, date-range filters and grids. Colours are set with
 * resource references, so elements follow later theme changes. Tray builders return null when
 * there is nothing to show. DurumDugmeleri shows the main flow: it checks permissions, picks
 * status transitions, asks for confirmation, runs the change through Dene, announces the affected
 * entities with Duyur, and then calls the screen's refresh action.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using CY.Arayuz;
using CY.Veri;
using SR = System.Windows.Documents;

namespace SalonRitim;

/// <summary>Uygulamanın her ekranı tarafından paylaşılan küçük arayüz (UI) parçaları.</summary>
public static class SrArayuz
{
    /// <summary>
    /// Culture used to parse column widths in Sutunlar, so "1.5" parses the same on every locale.
    /// </summary>
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Bir varlıkta alana ait değeri renkli rozet olarak gösterir (üretici "renk" ver.dili).</summary>
    public static UIElement SecimRozeti(Uygulama app, string v, string alan, object deger)
    {
        var a = app.Varlik(v).Alan(alan);
        var anahtar = Cevir.Metin(deger);
        // An empty value shows a muted dash instead of a badge.
        if (anahtar.Length == 0) return Ui.Yazi("—", soluk: true, boyut: 13);
        var etiket = app.Goster(v, alan, deger);
        // Falls back to "gri" when the field has no colour map or the value has no entry in it.
        var renk = a?.Renkler is { } r && r.TryGetValue(anahtar, out var rv) ? rv : "gri";
        return Ui.Rozet(etiket, renk, kucuk: true);
    }

    public static UIElement EvetHayirRozeti(object deger)
        => Cevir.Bool(deger) ? Ui.Rozet("Evet", "yesil", kucuk: true) : Ui.Rozet("Hayır", "gri", kucuk: true);

    /// <summary>Tabloda koyu (kalın) yazı — hücre belli etmek için kalın yapılır.</summary>
    public static TextBlock Kalin(string metin, string? renk = null)
    {
        var t = Ui.Yazi(metin, kalin: true, boyut: 12.8);
        if (renk is not null) t.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk));
        return t;
    }

    public static TextBlock Soluk(string metin, double boyut = 12) => Ui.Yazi(metin, true, boyut, false, true);

    /// <summary>İki satırlı hücre: üstte ana metin (bağlantıysa tıklanır), altta soluk ikinci satır.</summary>
    public static StackPanel IkiSatir(string ust, string alt, bool kalin = false, Action? tikla = null)
    {
        var s = new StackPanel();
        // When a click action is given, the top line becomes a link button instead of plain text.
        if (tikla is not null) s.Children.Add(Baglanti(ust, tikla));
        else s.Children.Add(Ui.Yazi(ust, false, 12.8, kalin, true));
        // The second line is added only when it has visible text.
        if (!string.IsNullOrWhiteSpace(alt)) s.Children.Add(Ui.Yazi(alt, true, 11.5, false, true));
        return s;
    }

    public static System.Windows.Controls.Button Baglanti(string metin, Action tikla)
    {
        var b = Ui.Baglanti(metin, tikla);
        // Content is replaced with a trimming TextBlock so long text ends in an ellipsis inside
        // narrow cells, and the tooltip still shows the full text.
        b.Content = new TextBlock { Text = metin, TextTrimming = TextTrimming.CharacterEllipsis };
        b.ToolTip = metin;
        // SATIR İÇİ DÜZENLEME: tablo hücresi içinde düğme kendi kendine "yayılmasın" ya da gerilmesin.
        b.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        b.HorizontalContentAlignment = HorizontalAlignment.Left;
        b.Padding = new Thickness(0);
        b.Margin = new Thickness(0);
        b.FontSize = 12.8;
        return b;
    }

    public static TextBlock Eksi(string metin) => Kalin(metin, "kirmizi");

    /// <summary>0-100 arası yüzdeyi görsel (renkli) çubukta gösterir — kota dolumu, müşteri gelme oranı için.</summary>
    public static System.Windows.FrameworkElement Cubuk(decimal yuzde, string? renk = null, double genislik = 90)
    {
        // Clamped before the colour is chosen, so 120 becomes 100 and −5 becomes 0.
        yuzde = Math.Max(0, Math.Min(100, yuzde));
        // With no colour given, 85 and above is red, 60 to 85 is orange, and lower is green. For
        // example, 70 is "turuncu".
        renk ??= yuzde >= 85 ? "kirmizi" : yuzde >= 60 ? "turuncu" : "yesil";
        // The bar takes a 0–1 fraction, so 70 becomes 0.7.
        var c = Ui.IlerlemeCubugu((double)yuzde / 100, renk, 7);
        c.Width = genislik;
        c.VerticalAlignment = VerticalAlignment.Center;
        return c;
    }

    /// <summary>Çubuk + yanında yüzde metni (tablo hücresi / kart içi).</summary>
    public static StackPanel CubukYuzde(decimal yuzde, string? renk = null, string? metin = null, double genislik = 90)
    {
        var sp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        sp.VerticalAlignment = VerticalAlignment.Center;
        sp.Children.Add(Cubuk(yuzde, renk, genislik));
        // The default label uses the value before clamping, because Cubuk clamps only its own
        // copy. So 120 shows a full bar labelled "%120".
        var t = Ui.Yazi(metin ?? "%" + Tr.SayiKisa(yuzde, 1), soluk: false, boyut: 12);
        t.Margin = new Thickness(8, 0, 0, 0);
        t.VerticalAlignment = VerticalAlignment.Center;
        sp.Children.Add(t);
        return sp;
    }

    /// <summary>Ek düğmeler için küçük (28px) buton — satırlık eylemler için.</summary>
    public static System.Windows.Controls.Button KucukButon(string etiket, string tur = "ikincil", string? simge = null,
        Action? tikla = null, string? ipucu = null)
    {
        var b = Ui.Buton(etiket, tur, simge, tikla, ipucu);
        b.Padding = new Thickness(10, 3, 10, 3);
        b.MinHeight = 28;
        b.FontSize = 12.0;
        // Right and bottom margins space buttons apart when a wrap panel breaks them onto new
        // lines.
        b.Margin = new Thickness(0, 0, 6, 6);
        return b;
    }

    /// <summary>Bu ekrandaki düğmeleri tek satıra sığmıyorsa alt satıra taşıyan tepsi.</summary>
    public static System.Windows.Controls.WrapPanel? Dugmeler(params IEnumerable<UIElement?> dugmeler)
    {
        var p = new System.Windows.Controls.WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        foreach (var d in dugmeler)
            if (d is not null)
            {
                // Only an all-zero margin is replaced, so buttons that already have spacing keep
                // it.
                if (d is FrameworkElement fe && fe.Margin == default) fe.Margin = new Thickness(0, 0, 6, 6);
                p.Children.Add(d);
            }
        // Returns null when no non-null element was given, so callers can skip adding an empty
        // tray.
        return p.Children.Count == 0 ? null : p;
    }

    /// <summary>Kart içinde küçük başlık (PencereBasligi'nden daha küçük, kart sınırları içinde).</summary>
    public static TextBlock KucukBaslik(string metin)
    {
        var t = Ui.UstBaslik(metin);
        t.Margin = new Thickness(0, 4, 0, 2);
        return t;
    }

    /// <summary>**kalın** işaretli zengin metin — özet kartlar ve detay satırları için.</summary>
    public static TextBlock ZenginMetin(string metin, bool soluk = false, double boyut = 13.0)
    {
        var t = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = boyut };
        t.SetResourceReference(TextBlock.ForegroundProperty, soluk ? "MutedBrush" : "TextBrush");
        // Parts at odd indexes were between ** markers. For "a **b** c" the parts are "a ", "b", "
        // c", and only "b" is bold. An unmatched marker bolds everything after it.
        var parcalar = metin.Split("**");
        for (int i = 0; i < parcalar.Length; i++)
        {
            // Empty parts come from adjacent markers or markers at the ends, and would add empty
            // runs.
            if (parcalar[i].Length == 0) continue;
            var r = new SR.Run(parcalar[i]);
            if (i % 2 == 1) r.FontWeight = FontWeights.SemiBold;
            t.Inlines.Add(r);
        }
        return t;
    }

    /// <summary>İçeriği sığmıyorsa yatay kaydırılan sarıcı; fare tekerleği olayını üst öğeye iletir.</summary>
    public static ScrollViewer YatayKaydirici(UIElement icerik)
    {
        var sv = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled, Content = icerik, Focusable = false };
        // The horizontal viewer would otherwise consume wheel events. They are re-raised on the
        // logical parent so an outer vertical scroller still scrolls.
        sv.PreviewMouseWheel += (o, e) =>
        {
            // With no logical parent, the event is left to the viewer itself.
            if (e.Handled || o is not FrameworkElement fe || fe.Parent is not UIElement p) return;
            e.Handled = true;
            p.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent, Source = o });
        };
        return sv;
    }

    /// <summary>Tablonun ızgarasını yatay kaydırıcı içine alır.</summary>
    public static TabloGorunumu YatayKaydir(TabloGorunumu tablo)
    {
        // Izgara Child'sa yatay kaydırıcı içindir — "Kutu zaten tabloya eklenmiş" hatasını önler.
        var izgara = tablo.Izgara;
        // Clearing Child first releases the grid from the border, so it can become the scroll
        // viewer's content.
        tablo.Child = null;
        tablo.Child = YatayKaydirici(izgara);
        return tablo;
    }

    public static Border Bosluk(double yukseklik = 6)
        => new() { Height = yukseklik, Background = Brushes.Transparent };

    /// <summary>Kutuları verilen genişliklerle ("Auto", "2*", "120") ve aralarında boşlukla yan yana dizen ızgara.</summary>
    public static Grid Sutunlar(double aralik, params (UIElement kutu, string genislik)[] parcalar)
    {
        var izgara = new Grid();
        for (int i = 0; i < parcalar.Length; i++)
        {
            // A fixed-width spacer column goes before each box except the first. With three boxes,
            // they sit in columns 0, 2 and 4, with gaps in columns 1 and 3.
            if (i > 0) izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(aralik) });
            var w = parcalar[i].genislik.Trim();
            System.Windows.GridLength uzunluk;
            if (w.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                uzunluk = GridLength.Auto;
            else if (w.EndsWith('*'))
            {
                // A bare "*" means one share, the same as "1*". "2*" gives a two-share star
                // column.
                var s = w.Length == 1 ? "1" : w[..^1];
                uzunluk = new GridLength(double.Parse(s, Inv), GridUnitType.Star);
            }
            else
                uzunluk = new GridLength(double.Parse(w, Inv));
            izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = uzunluk });
            Grid.SetColumn(parcalar[i].kutu, i * 2);
            izgara.Children.Add(parcalar[i].kutu);
        }
        return izgara;
    }

    /// <summary>Sekmeli görünüm için segment tipi düğme grubu (RadioButton tabanlı).</summary>
    public static Border SekmeCubugu(IEnumerable<KeyValuePair<string, string>> sekmeler, string? secili,
        Action<string> sec)
    {
        // A fresh group name per call keeps radio buttons in different tab bars from unchecking
        // each other.
        string grup = "sr_sekme_" + Guid.NewGuid().ToString("N")[..8];
        var satir = new System.Windows.Controls.WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        foreach (var (anahtar, etiket) in sekmeler)
        {
            var rb = new RadioButton { Content = etiket, GroupName = grup, IsChecked = anahtar == secili,
                Margin = new Thickness(0, 0, 2, 0) };
            rb.SetResourceReference(FrameworkElement.StyleProperty, "SegmentToggle");
            // Checking the tab that is already selected does not call the callback.
            rb.Checked += (_, _) => { if (anahtar != secili) sec(anahtar); };
            satir.Children.Add(rb);
        }
        var cerceve = new Border { CornerRadius = new CornerRadius(9), Padding = new Thickness(3),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Child = satir };
        cerceve.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
        return cerceve;
    }

    public static System.Windows.Controls.WrapPanel TarihAraligi(string bas, string bit, Action<string, string> uygula,
        string etiket = "Tarih aralığı", string dugmeMetni = "Uygula", string dugmeSimge = "filtre",
        params UIElement[] ek)
    {
        var basGirdi = Ui.Tarih(null, Sr.TarihCoz(bas));
        basGirdi.Width = 150;
        var bitGirdi = Ui.Tarih(null, Sr.TarihCoz(bit));
        bitGirdi.Width = 150;
        var baslik = Ui.Yazi(etiket, kalin: true);
        baslik.VerticalAlignment = VerticalAlignment.Center;
        var ara = Ui.Yazi("–", soluk: true);
        ara.VerticalAlignment = VerticalAlignment.Center;
        var dugme = Ui.Buton(dugmeMetni, "ikincil", dugmeSimge,
            () => uygula(basGirdi.Deger is { } b ? Sr.Gun(b) : bas, bitGirdi.Deger is { } k ? Sr.Gun(k) : bit));
        var sp = new System.Windows.Controls.WrapPanel();
        foreach (var parca in new UIElement[] { baslik, basGirdi, ara, bitGirdi, dugme }.Concat(ek))
        {
            // Null extra elements are skipped.
            if (parca is null) continue;
            // Every part, including extra elements, gets the same margin, overwriting any margin
            // set before.
            if (parca is FrameworkElement fe) fe.Margin = new Thickness(0, 4, 10, 4);
            sp.Children.Add(parca);
        }
        return sp;
    }

    /// <summary>İçeriği verilen çizim işleviyle üreten kap; işleve kendini yeniden çizen bir eylem verilir.</summary>
    public static ContentControl Kap(Func<Action, UIElement> ciz)
    {
        var kap = new ContentControl { Focusable = false };
        // The drawing function receives this local function, so it can trigger its own redraw.
        // Each redraw replaces Content with a newly built element.
        void Yenile() => kap.Content = ciz(Yenile);
        Yenile();
        return kap;
    }

    /// <summary>Bir sayfa işlemini sarar; doğrulama ve iş kuralı hatalarını bildirim olarak gösterir.</summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        // Only DogrulamaHatasi and Hata are turned into error notifications. Any other exception
        // reaches the caller.
        try
        {
            islem();
            return true;
        }
        catch (DogrulamaHatasi h) { app.Bildir("hata", string.Join(" ", h.Hatalar.Values)); }
        catch (Hata h) { app.Bildir("hata", h.Message); }
        return false;
    }

    /// <summary>Bir işlem sonrasında ilgili varlıklar değişti diye diğer ekranlara haber verir.</summary>
    public static void Duyur(params string[] varliklar)
    {
        // Each entity name is announced separately, in the order given.
        foreach (var v in varliklar) KayitIslemleri.Duyur(v);
    }

    /// <summary>
    /// Without a linked customer id, the record's stored name text is used. Otherwise the name is
    /// looked up from the customer.
    /// </summary>
    public static string MusteriAdi(Uygulama app, Kayit r) =>
        r.Bos("musteri_id") ? r.Metin("musteri_adi") : Sr.Ad(app, "musteri", r["musteri_id"], "ad_soyad");

    /// <summary>Randevunun durumuna göre, o ekranda uygun olan durum geçişi düğmeleri. Yetkisiz ya da
    /// uygun geçiş yoksa null döner — sessizlik halidir, boş bir düğme çizilmez.</summary>
    public static System.Windows.Controls.WrapPanel? DurumDugmeleri(Uygulama app, Kayit r, Action yenile, bool kucuk = true)
    {
        // Both conditions are needed: write permission on "randevu" and one of the two roles.
        if (!app.Kimlik.Izin("randevu", "yaz") || !app.Kimlik.RolIzinli("resepsiyon", "personel")) return null;
        var gecisler = new List<(string yeni, string etiket, string tur, string simge)>();
        // A status not listed here leaves the list empty, and Dugmeler then returns null.
        switch (r.Metin("durum"))
        {
            case "talep":
                gecisler.Add(("onayli", "Onayla", "basari", "tik"));
                gecisler.Add(("iptal", "Reddet", "tehlike", "kapat"));
                break;
            case "onayli":
                gecisler.Add(("geldi", "Geldi", "ikincil", "giris"));
                gecisler.Add(("islemde", "Başlat", "ikincil", "simsek"));
                gecisler.Add(("gelmedi", "Gelmedi", "tehlike", "uyari"));
                gecisler.Add(("iptal", "İptal", "hayalet", "kapat"));
                break;
            case "geldi":
                gecisler.Add(("islemde", "Başlat", "ana", "simsek"));
                gecisler.Add(("tamamlandi", "Bitti", "basari", "tik"));
                gecisler.Add(("gelmedi", "Gitti", "hayalet", "uyari"));
                break;
            case "islemde":
                gecisler.Add(("tamamlandi", "Bitti", "basari", "tik"));
                break;
        }
        // For example, a "talep" appointment seen by staff loses both of its buttons, so no tray
        // is shown.
        if (Sr.PersonelRolu(app)) gecisler.RemoveAll(g => g.yeni is "iptal" or "onayli"); // personel yalnız geldi/gelmedi/işlemde/bitti
        // The id is copied once, so each click acts on the record as it was when the buttons were
        // built.
        long id = r.Id;
        var dugmeler = new List<UIElement>();
        foreach (var (yeni, etiket, tur, simge) in gecisler)
        {
            void Tiklandi()
            {
                // Only the "gelmedi" and "iptal" transitions ask for confirmation. Answering no
                // leaves the status unchanged.
                if (yeni == "gelmedi" && !Ileti.Sor("Müşteri gelmedi olarak işaretlensin mi? Gelmeme sayacı artar; alınmış kapora yanar.", "Gelmedi", "Evet", "Hayır")) return;
                if (yeni == "iptal" && !Ileti.Sor("Randevu iptal edilsin mi? Kapora iptal süresi kuralına göre iade edilir ya da yanar.", "İptal", "Evet", "Hayır")) return;
                // On success, related screens are notified and this one is refreshed. On failure,
                // Dene has already shown the error and nothing is refreshed.
                if (Dene(app, () => SrIslemler.DurumDegistir(app, id, yeni)))
                { Duyur("randevu", "adisyon", "kasa_hareket", "musteri"); yenile(); }
            }
            // The kucuk flag chooses between the compact 28px button and the regular button.
            dugmeler.Add(kucuk ? SrArayuz.KucukButon(etiket, tur, simge, Tiklandi) : Ui.Buton(etiket, tur, simge, Tiklandi));
        }
        return Dugmeler(dugmeler);
    }

    /// <summary>WhatsApp mesaj düğmesi: tıklayınca mesaj gönderimi işlenir, başarılıysa ekran yenilenir.
    /// Yalnız resepsiyon rolünde gösterilir; aksi halde null döner.</summary>
    public static Button? WaDugme(Uygulama app, string tur, MesajHedefi hedef, string etiket,
        Action? yenile = null, bool kucuk = true)
    {
        // The button is offered only to the reception role.
        if (!app.Kimlik.RolIzinli("resepsiyon")) return null;
        // The refresh runs only when MesajGonder reports success.
        Action tikla = () => { if (SrIslemler.MesajGonder(app, tur, hedef)) yenile?.Invoke(); };
        return kucuk ? SrArayuz.KucukButon(etiket, "basari", "whatsapp", tikla, "Mesaj kaydı yazılır ve WhatsApp açılır")
                     : Ui.Buton(etiket, "basari", "whatsapp", tikla, "Mesaj kaydı yazılır ve WhatsApp açılır");
    }

    /// <summary>Renkli kutu (rozet ya da düzenleme satırı için).</summary>
    public static Border RenkliKutu(string renk, UIElement icerik, Thickness? dolgu = null, double kose = 8)
    {
        var b = new Border { CornerRadius = new CornerRadius(kose), BorderThickness = new Thickness(1),
            Padding = dolgu ?? new Thickness(8, 5, 8, 5), Child = icerik };
        // The background uses the colour's "Zemin" variant and the border uses the base colour, so
        // one colour name styles both.
        b.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        b.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(renk));
        return b;
    }

    /// <summary>Renkli yazı.</summary>
    public static TextBlock RenkliYazi(string metin, string renk, double boyut = 12, bool kalin = false)
    {
        var t = new TextBlock { Text = metin, FontSize = boyut };
        t.FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal;
        t.TextTrimming = TextTrimming.CharacterEllipsis;
        t.SetResourceReference(TextBlock.ForegroundProperty, RenkPaleti.Anahtar(renk, "Metin"));
        return t;
    }

    /// <summary>(metin, renk) çiftlerinden bir satır rozet.</summary>
    public static System.Windows.Controls.WrapPanel Rozetler(IEnumerable<(string metin, string renk)> rozetler)
    {
        var sp = new System.Windows.Controls.WrapPanel();
        foreach (var (metin, renk) in rozetler)
        {
            var b = Ui.Rozet(metin, renk, kucuk: true);
            b.Margin = new Thickness(0, 0, 6, 6);
            sp.Children.Add(b);
        }
        return sp;
    }

    /// <summary>Kutuları dengeli bir ızgarada dizer; dar ekranda sütun sayısı azalır.</summary>
    public static DengeliIzgara KutuIzgarasi(int sutun, params UIElement[] kutular)
    {
        // Children are added in the given order and fill the grid row by row.
        var izgara = new DengeliIzgara { Sutun = sutun };
        foreach (var k in kutular) izgara.Children.Add(k);
        return izgara;
    }
}
