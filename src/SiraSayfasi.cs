/*
 * Builds the salon's queue screen for today: a live board for each staff member, a walk-in intake
 * form and a dark TV view. The TV view is shown either inside the page or in a full-screen window
 * that refreshes itself. Ciz gets the per-staff state once from Durum, which narrows it to the
 * user's own staff when the user has a staff role. That one list feeds the TV branch, the intake
 * form's staff choices and the staff cards. Every action goes through the local Isle helper, which
 * announces the change, clears the page parameters and reloads, so the page is rebuilt after each
 * operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace SalonRitim;

/// <summary>
/// «Bugün sıra ekranı» — canlı pano, randevusuz kabul ve TV görünümü. Süreler usta bazında hesaplanır.
/// </summary>
public static class SiraSayfasi
{
    // TV görünümü sabit koyu palet kullanır; uzaktan okunan ekran salonun aktif temasına bağlı kalmaz.
    // Fırçalar dondurulur.
    private static readonly Brush TvZemin = Firca(11, 18, 32), TvKart = Firca(21, 31, 51), TvCizgi = Firca(38, 51, 77), TvYazi = Firca(241, 245, 249),
        TvSoluk = Firca(148, 163, 184);

    /// <summary>
    /// A frozen brush can no longer be changed, so one instance can be shared by every element of
    /// every TV render.
    /// </summary>
    private static Brush Firca(byte r, byte g, byte b) { var f = new SolidColorBrush(Color.FromRgb(r, g, b)); f.Freeze(); return f; }

    /// <summary>
    /// With a "tv" parameter, the method returns only the embedded TV content and skips the rest.
    /// Otherwise it builds the summary strip, the optional intake card and one card per staff
    /// member.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // A staff role hides the staff picker and limits Durum to the user's own staff; the
        // reception permission gates the "sıranız yaklaştı" message button.
        bool personel = Sr.PersonelRolu(app);
        bool kabul = app.Kimlik.RolIzinli("resepsiyon");
        string bugun = Tr.Bugun();

        var durum = Durum(app);

        // --- TV görünümü (parametreyle açılır) ---
        if (b.Al("tv") != null)
            return new SayfaIcerigi(TvIcerik(app, durum))
            {
                Baslik = "Sıra ekranı — TV görünümü",
                Aksiyonlar = { Ui.Buton("Tam ekran aç", "ikincil", "goz", () => TvAc(app)), Ui.Buton("Sıra ekranına dön", "hayalet", "geri", () => { b.Parametreler.Clear(); b.Yenile(); }) },
            };

        // Nothing is announced or reloaded when SrArayuz.Dene returns false. With no topics given,
        // only "randevu" is announced. Clearing the parameters also drops "tv", so a reload always
        // returns to the normal view.
        void Isle(Action islem, params string[] duyur)
        {
            if (!SrArayuz.Dene(app, islem)) return;
            SrArayuz.Duyur(duyur.Length > 0 ? duyur : new[] { "randevu" });
            b.Parametreler.Clear();
            b.Yenile();
        }

        // --- Randevusuz kabulü ---
        var hizmetler = app.Listele("hizmet", new Kosul { ["aktif"] = 1, ["sira_ekraninda"] = 1 }, "sira ASC, ad ASC");
        // The fallback query lists at most 12 active services, in the same order.
        if (hizmetler.Count == 0) // hiçbiri işaretli değilse hepsi seçilebilir (kurulum eksiği sessizce sırayı kilitlemesin)
            hizmetler = app.Listele("hizmet", new Kosul { ["aktif"] = 1 }, "sira ASC, ad ASC", 12);
        UIElement kabulKarti = null;
        // The intake card is built only with write permission on "randevu"; otherwise kabulKarti
        // stays null.
        if (app.Kimlik.Izin("randevu", "yaz"))
        {
            var ad = Ui.Metin("Müşteri adı", ornek: "ör. Mehmet");
            var tel = Ui.Metin("Telefon (isteğe bağlı)", ornek: "Kayıtlıysa yalnız telefon yeter");
            // Only staff working today are offered, keyed by their id written with invariant
            // culture.
            var ustalar = durum.Where(d => d.Calisiyor).Select(d => new KeyValuePair<string, string>(d.Personel.Id.ToString(SrArayuz.Inv), d.Personel.Metin("ad_soyad"))).ToList();
            // Staff-role users get no picker, so the intake call later receives Cevir.Tam of a
            // null value instead of a chosen id.
            var ustaSec = personel ? null : Ui.Secim("Usta", ustalar, null, "Fark etmez (en erken boşalan)");
            var segment = "sr_sira_hizmet"; var hizmetDugmeleri = new WrapPanel();
            // Starts at the first service's id to match the first radio button being checked; it
            // is 0 when there are no services.
            long seciliHizmet = hizmetler.FirstOrDefault()?.Id ?? 0;
            for (int i = 0; i < hizmetler.Count; i++)
            {
                var h = hizmetler[i];
                var rb = new RadioButton { Content = h.Metin("ad") + " · " + h.Tam("sure_dk") + " dk", GroupName = segment, IsChecked = i == 0, Margin = new Thickness(0, 0, 4, 4) };
                rb.SetResourceReference(FrameworkElement.StyleProperty, "SegmentToggle");
                // Each handler captures its own service id and writes it to the shared local that
                // the intake button reads at click time.
                var hid = h.Id;
                rb.Checked += (s, e) => seciliHizmet = hid;
                hizmetDugmeleri.Children.Add(rb);
            }
            // Without services a hint replaces the buttons, and seciliHizmet stays 0.
            var hizmetBlok = hizmetler.Count > 0
                ? (UIElement)new Border { CornerRadius = new CornerRadius(9), Padding = new Thickness(4, 4, 0, 0),
                        Child = hizmetDugmeleri }
                    .Tap(bd => bd.SetResourceReference(Border.BackgroundProperty, "CardAltBrush"))
                : Ui.Ipucu("Sıra ekranında seçilebilir hizmet yok (hizmet kartında işaretleyin).");
            var hizmetSecim = Ui.Dikey(5, Ui.Yazi("Hizmet", kalin: true, boyut: 12), hizmetBlok);
            // Name and phone each take a third of the row, the staff picker takes a third only
            // when it exists, and the service picker spans the full width.
            var alanlar = new List<(UIElement, AlanGenisligi)> { (ad, AlanGenisligi.UcteBir), (tel, AlanGenisligi.UcteBir) };
            if (ustaSec != null) alanlar.Add((ustaSec, AlanGenisligi.UcteBir));
            alanlar.Add((hizmetSecim, AlanGenisligi.Tam));
            var form = Ui.Form(alanlar.ToArray());
            // The field values and the selected service are read when the button is clicked, not
            // when the form is built; success announces both "randevu" and "musteri".
            var al = Ui.Buton("Sıraya al", ikon: "ekle", tip: "ana", eylem: () => Isle(() => SrIslemler.SiraEkle(app, seciliHizmet, ad.Deger, tel.Deger, Cevir.Tam(ustaSec?.SeciliDeger)), "randevu", "musteri"));
            kabulKarti = Ui.Kart(Ui.Dikey(14, form,
                    Ui.Yatay(10, al, Ui.Ipucu("Sıra numarası verilir, tahmini bekleme usta bazında hesaplanır.").Tap(y => y.VerticalAlignment = VerticalAlignment.Center))),
                "Randevusuz müşteri — sıraya al");
        }

        // --- Usta bazlı panolar ---
        int bekleyen = 0, toplamBekleme = 0;
        // The bekleyen and toplamBekleme counters declared above add up across all staff cards and
        // feed the summary strip.
        var kartlar = new List<UIElement>();
        foreach (var d in durum)
        {
            var p = d.Personel;
            var kart = Ui.Dikey(10);
            // The thin coloured bar at the top uses the resource key derived from the staff
            // member's calendar colour.
            kart.Children.Add(new Border { Height = 4, CornerRadius = new CornerRadius(2) }.Tap(b2 => b2.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(p.Metin("takvim_rengi")))));
            // Staff not working today still get a card, topped by their day status with the first
            // letter capitalised.
            if (!d.Calisiyor) kart.Children.Add(Ui.Uyari(Sr.IlkBuyuk(Sr.PersonelGunDurumu(app, p, bugun)), "bilgi"));
            // Şu an
            if (d.Islemde is { } o)
            {
                // Shows the customer in the chair, the remaining minutes and the estimated end
                // time.
                var koltukIcerigi = Ui.Dikey(3, Ui.Ipucu("Şu an koltukta"), Ui.Yazi(o.Ad, false, 15, true, true),
                    Ui.Yazi(o.Hizmet + " · " + o.Kalan + " dk kaldı (≈ " + Sr.SaatYaz(o.Bitis) + ")", true, 12, false, true));
                var rid = o.R.Id;
                // Finishing announces both "randevu" and "adisyon".
                var bitBtn = SrArayuz.KucukButon("Bitir · kasaya gönder", "basari", "tik", () => Isle(() => SrIslemler.SiraBitir(app, rid), "randevu", "adisyon"));
                bitBtn.HorizontalAlignment = HorizontalAlignment.Left; bitBtn.Margin = new Thickness(0, 6, 0, 0);
                koltukIcerigi.Children.Add(bitBtn);
                kart.Children.Add(SrArayuz.RenkliKutu("turuncu", koltukIcerigi, new Thickness(12, 9, 12, 9), 10));
            }
            else kart.Children.Add(SrArayuz.RenkliKutu("yesil", Ui.Dikey(2, Ui.Ipucu("Şu an"), Ui.Yazi("Usta boş", kalin: true, boyut: 15)), new Thickness(12, 9, 12, 9), 10));
            // Bekleyenler
            var sira = new List<object[]>();
            for (int i = 0; i < d.Sira.Count; i++)
            {
                var kisi = d.Sira[i]; var r = kisi.R; var rid = r.Id;
                // Only walk-ins count toward the summary. For example, walk-ins waiting 10 and 25
                // minutes give bekleyen 2 and toplamBekleme 35, so the average is 17.5, which
                // rounds away from zero to 18.
                if (kisi.Siradan) { bekleyen++; toplamBekleme += kisi.Bekleme; }
                var butonlar = new List<UIElement>();
                // "Çağır" appears only on the first row, only while the chair is empty, and only
                // for status "geldi" or "onayli".
                if (i == 0 && d.Islemde == null && (r.Metin("durum") == "geldi" || r.Metin("durum") == "onayli"))
                    butonlar.Add(SrArayuz.KucukButon("Çağır", "ana", "simsek", () => Isle(() => SrIslemler.SiraCagir(app, rid))));
                // Needs a walk-in, reception permission, a linked customer and an estimated wait
                // of at most 15 minutes: a wait of 15 shows the button, 16 does not.
                if (kisi.Siradan && kabul && !r.Bos("musteri_id") && kisi.Bekleme <= 15)
                    butonlar.Add(SrArayuz.KucukButon("Sıranız yaklaştı", "basari", "whatsapp", () => Isle(() => SrIslemler.SiraMesaj(app, rid), "mesaj_kaydi")));
                // Removal runs only after the user confirms with "Evet".
                if (kisi.Siradan)
                    butonlar.Add(SrArayuz.KucukButon("Gitti", "hayalet", "kapat", () =>
                    { if (Ileti.Sor("Müşteri sıradan çıkarılsın mı?", "Sıra", "Evet", "Hayır")) Isle(() => SrIslemler.SiraGitti(app, rid)); }));
                // Walk-ins show their queue number in large type, while appointments show a badge
                // with the start time, which gets a small "randevu" label below it.
                UIElement siraHucresi = kisi.Siradan
                    ? SrArayuz.Kalin(r.Tam("sira_no").ToString(SrArayuz.Inv), "ana").Tap(t => t.FontSize = 17)
                    : Ui.Rozet(r.Metin("baslangic_saati"), "mavi", true).Tap(r2 => { r2.HorizontalAlignment = HorizontalAlignment.Left; r2.ToolTip = "Randevu " + r.Metin("baslangic_saati"); });
                if (!kisi.Siradan) siraHucresi = Ui.Dikey(2, siraHucresi, Ui.Yazi("randevu", ikincil: true, boyut: 10.5));
                var tahminHucresi = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right };
                var tahminYazi = SrArayuz.Kalin(Sr.SaatYaz(kisi.Tahmini));
                tahminYazi.HorizontalAlignment = HorizontalAlignment.Right;
                tahminHucresi.Children.Add(tahminYazi);
                var beklemeYazi = Ui.Yazi(kisi.Bekleme + " dk", ikincil: true, boyut: 11.5); beklemeYazi.HorizontalAlignment = HorizontalAlignment.Right;
                tahminHucresi.Children.Add(beklemeYazi);
                // Each row has four cells: queue cell, name and service (clicking it opens the
                // appointment record), estimate and buttons. Walk-ins also get their arrival time
                // added after the service.
                sira.Add(new object[] { siraHucresi, SrArayuz.IkiSatir(kisi.Ad, kisi.Hizmet + (kisi.Siradan ? " · geldi " + r.Metin("gelis_saati") : ""), false, () => Gezgin.Ac("randevu", rid)), tahminHucresi, SrArayuz.Dugmeler(butonlar) });
            }
            // When the staff member has no rows, the table shows the empty text instead.
            kart.Children.Add(Ui.Tablo(new[] { new TabloSutunu("Sıra", false, "Auto"), new TabloSutunu("Müşteri", false, "*"), new TabloSutunu("Tahmini", true, "Auto"), new TabloSutunu("", false, "1.1*", 96) },
                sira, bos: "Sırada bekleyen yok."));
            // The title count is d.Sira.Count, so it includes appointment rows, unlike the
            // walk-in-only summary count.
            kartlar.Add(Ui.Kart(kart, p.Metin("ad_soyad") + " · " + d.Sira.Count + " bekleyen"));
        }

        // Bugün sırada tamamlananlar (özet şeridi)
        var tamamlanan = app.Db.DegerTam("SELECT COUNT(*) FROM `randevu` WHERE `tarih` = ? AND `tur` = 'siradan' AND `durum` = 'tamamlandi'", bugun);
        // The completed count comes from the query above, counting today's walk-in records with
        // status "tamamlandi". The average is 0 when no walk-ins wait, which avoids dividing by
        // zero.
        var ozet = Ui.Izgara(new UIElement[]
        {
            Ui.Istatistik("Sırada bekleyen", bekleyen.ToString(SrArayuz.Inv), "saat", "turuncu"),
            Ui.Istatistik("Ortalama bekleme", (bekleyen > 0 ? (int)Math.Round((double)toplamBekleme / bekleyen, MidpointRounding.AwayFromZero) : 0) + " dk", "nabiz", "mavi"),
            Ui.Istatistik("Bugün tamamlanan (sıra)", tamamlanan.ToString(SrArayuz.Inv), "tik", "yesil"),
            Ui.Istatistik("Saat", Saat.Simdi.ToString("HH:mm", SrArayuz.Inv), "gunes", "mor", "Tahminler her işlemde yenilenir"),
        }, 4, 16, 190);

        // Staff cards are laid out in a three-column grid; with no cards, an empty-state card
        // explains how to mark staff for this screen.
        var govde = Ui.Dikey(16,
            ozet,
            kabulKarti!,
            kartlar.Count > 0 ? Ui.Izgara(kartlar, 3, 16, 330) : Ui.Kart(Ui.Bos("Bugün sıra ekranında çalışan usta yok. Personel kartında «Sıra ekranında göster» işaretleyin.", "kullanicilar")));
        // Page actions open the full-screen TV window or reload with the parameters cleared.
        return new SayfaIcerigi(govde)
        {
            Aksiyonlar = { Ui.Buton("TV ekranını aç", "ikincil", "goz", () => TvAc(app)), Ui.Buton("Yenile", "hayalet", "yenile", () => { b.Parametreler.Clear(); b.Yenile(); }) },
        };
    }

    /// <summary>Bugün sıra ekranında çalışanlar + bugünkü randevu/sıra → usta başına kuyruk + tahminler.</summary>
    private static List<SiraUsta> Durum(Uygulama app)
    {
        // Returns the full state for non-staff roles; staff roles keep only the entries whose
        // staff id is in their own set.
        var durum = Sr.SiraDurumu(app);
        if (!Sr.PersonelRolu(app)) return durum;
        var benim = Sr.BenimPersonellerim(app);
        return durum.Where(d => benim.Contains(d.Personel.Id)).ToList();
    }

    // =====================================================================================
    //                                      TV
    // =====================================================================================

    private static TextBlock TvMetin(string metin, double boyut, bool kalin = false, Brush renk = null)
        => new() { Text = metin, FontSize = boyut, FontWeight = kalin ? FontWeights.Bold : FontWeights.Normal, Foreground = renk ?? TvYazi, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };

    /// <summary>TV ekranı içeriği (pencerede ya da sayfada). Kendi koyu zemini vardır.</summary>
    public static UIElement TvIcerik(Uygulama app, List<SiraUsta> durum = null, Action kapat = null)
    {
        // When no state is passed, it is recomputed here; the window relies on this to get fresh
        // data on every refresh.
        durum ??= Durum(app);
        // The accent brush mixes the brand colour with white at 0.55 and is frozen like the static
        // brushes.
        var vurgu = new SolidColorBrush(RenkAraclari.Karistir(TemaYoneticisi.MarkaRengi, Colors.White, 0.55));
        vurgu.Freeze();
        // The salon name falls back to "Salon" when the setting is missing.
        string firma = app.Ayar("firma_adi", "Salon") ?? "Salon";
        var tv = new DockPanel { Background = TvZemin, LastChildFill = true };

        // — Başlık: firma + saat (büyük)
        var baslik = new Grid { Margin = new Thickness(36, 24, 36, 12) };
        // The first column takes the remaining width for the name, and the auto-width second
        // column keeps the clock at the right edge.
        baslik.ColumnDefinitions.Add(new ColumnDefinition());
        baslik.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        baslik.Children.Add(TvMetin(firma, 30, true));
        var sMetin = TvMetin(Saat.Simdi.ToString("HH:mm", SrArayuz.Inv), 30, true, vurgu);
        Grid.SetColumn(sMetin, 1); baslik.Children.Add(sMetin);
        DockPanel.SetDock(baslik, Dock.Top);
        tv.Children.Add(baslik);
        // The Esc hint appears only when a close action is passed, which happens in the standalone
        // window.
        var alt = TvMetin("Sıra numaranızı takip edin · Sıranız yaklaşınca WhatsApp'tan haber veriyoruz · Tahmini süreler değişebilir" + (kapat != null ? "   (Esc: kapat)" : ""),
            15, false, TvSoluk);
        alt.HorizontalAlignment = HorizontalAlignment.Center; alt.Margin = new Thickness(36, 8, 36, 22);
        // The header and footer are docked before the scroll viewer is added, so LastChildFill
        // gives the board all the space between them.
        DockPanel.SetDock(alt, Dock.Bottom);
        tv.Children.Add(alt);

        // — Pano ızgarası
        var kartlar = new List<UIElement>();
        foreach (var d in durum)
        {
            if (!d.Calisiyor && d.Sira.Count == 0 && d.Islemde == null) continue; // çalışmıyor ve sırası boş: TV'yi karıştırmasın
            var p = d.Personel;
            var govde = new StackPanel();
            govde.Children.Add(TvMetin(p.Metin("ad_soyad"), 24, true));
            var usta = new Border { CornerRadius = new CornerRadius(12), Padding = new Thickness(16, 10, 16, 12), Margin = new Thickness(0, 12, 0, 12), BorderThickness = new Thickness(2) };
            var ustaIc = new StackPanel();
            ustaIc.Children.Add(TvMetin("Şu an", 14, false, TvSoluk));
            if (d.Islemde is { } o)
            {
                usta.BorderBrush = vurgu;
                // Appointments show "R" instead of a queue number, and the TV shows only the
                // output of Sr.BasHarf for the name.
                ustaIc.Children.Add(TvMetin(o.Siradan ? o.R.Tam("sira_no").ToString(SrArayuz.Inv) : "R", 44, true, vurgu));
                ustaIc.Children.Add(TvMetin(Sr.BasHarf(o.Ad) + " · " + o.Kalan + " dk kaldı", 17, false));
            }
            else
            {
                usta.BorderBrush = TvCizgi;
                ustaIc.Children.Add(TvMetin("—", 44, true, TvSoluk));
                ustaIc.Children.Add(TvMetin("Usta boş", 17, false, TvSoluk));
            }
            usta.Child = ustaIc;
            govde.Children.Add(usta);
            if (d.Sira.Count == 0) govde.Children.Add(TvMetin("Sırada kimse yok", 17, false, TvSoluk));
            // At most five waiting rows are shown per card, even when the queue is longer.
            foreach (var kisi in d.Sira.Take(5))
            {
                var satir = new Grid { Margin = new Thickness(0, 4, 0, 4) };
                // The number column is fixed at 64, the name takes the remaining width, and the
                // estimate column sizes to its text.
                satir.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
                satir.ColumnDefinitions.Add(new ColumnDefinition());
                satir.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                satir.Children.Add(TvMetin(kisi.Siradan ? kisi.R.Tam("sira_no").ToString(SrArayuz.Inv) : "R", 26, true, vurgu));
                var ad = TvMetin(Sr.BasHarf(kisi.Ad), 20, false); Grid.SetColumn(ad, 1); satir.Children.Add(ad);
                var bek = TvMetin(Sr.SaatYaz(kisi.Tahmini) + " · " + kisi.Bekleme + " dk", 17, false, TvSoluk);
                Grid.SetColumn(bek, 2); satir.Children.Add(bek);
                govde.Children.Add(satir);
            }
            kartlar.Add(new Border { Background = TvKart, CornerRadius = new CornerRadius(18), Padding = new Thickness(22, 18, 22, 18), BorderBrush = TvCizgi, BorderThickness = new Thickness(1),
                Child = govde });
        }
        // The column count is the card count capped at 4: two cards give two columns, and six
        // cards give four columns with a second row.
        UIElement pano = kartlar.Count > 0
            ? Ui.Izgara(kartlar, Math.Min(4, Math.Max(1, kartlar.Count)), 22, 300)
            : TvMetin("Bugün sıra ekranında çalışan usta yok.", 22, false, TvSoluk);
        // The margin is set only when the board is a FrameworkElement.
        var ortaIc = pano as FrameworkElement;
        if (ortaIc != null) ortaIc.Margin = new Thickness(36, 8, 36, 8);
        tv.Children.Add(new ScrollViewer { Content = pano, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Focusable = false });
        // The embedded version gets rounded corners and a minimum height of 560; the window
        // version fills the screen with square corners and no minimum.
        return new Border { Background = TvZemin, CornerRadius = new CornerRadius(kapat == null ? 14 : 0),
            Child = tv, MinHeight = kapat == null ? 560 : 0, ClipToBounds = true };
    }

    /// <summary>Kendini yenileyen tam ekran TV penceresi. Kapatınca DispatcherTimer durur.</summary>
    public static void TvAc(Uygulama app)
    {
        // Opens a borderless, maximised window owned by the main window, when one exists, using
        // the same dark background.
        string firma = app.Ayar("firma_adi", "Salon") ?? "Salon";
        var w = new Window
        {
            Title = firma + " · Sıra", WindowStyle = WindowStyle.None, WindowState = WindowState.Maximized,
            Background = TvZemin, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = true, Owner = Application.Current?.MainWindow,
        };
        // Each redraw replaces the whole window content with a fresh TvIcerik. Passing w.Close as
        // the close action makes the footer show the Esc hint and the corners square.
        void Ciz() => w.Content = TvIcerik(app, null, w.Close);
        Ciz();
        // The DispatcherTimer ticks on the UI thread, so the redraw every 20 seconds can touch the
        // window directly.
        var z = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(20) };
        z.Tick += (s, e) => Ciz();
        z.Start();
        // Stopping the timer on close keeps it from rebuilding content for a window that is
        // already closed.
        w.Closed += (s, e) => z.Stop();
        // Esc and a double-click anywhere both close the window.
        w.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Escape) w.Close(); };
        w.MouseDoubleClick += (s, e) => w.Close();
        // Show is non-modal, so the page stays usable while the TV window runs.
        w.Show();
    }
}
