/*
 * Builds the WPF grids of the appointment calendar: a daily timeline with one column per staff
 * member and one row per time step, and a weekly overview of seven days by staff. Gun reads the
 * day's appointment items, places each one as a block spanning rows, and draws background cells
 * that are shaded outside working hours. In the daily view, writable cells open a new-appointment
 * form and accept blocks dragged out of Blok. The drag payload is the item id under a custom
 * format name that both sides share. Hafta groups the week's rows per staff and day, and Hucre is
 * its bordered cell helper.
 */
using System.Windows; using System.Windows.Controls; using System.Windows.Input; using System.Windows.Threading;
using CY.Veri; using CY.Arayuz;
namespace SalonRitim;

/// <summary>Takvimin izgara çizimi: günlük sürükle-bırak zaman çizelgesi + haftalık genel görünüm.</summary>
internal static class RandevuIzgarasi {
    /// <summary>
    /// Custom data format for the drag payload; drop targets check for it so that only blocks
    /// dragged from this grid highlight a cell or get accepted.
    /// </summary>
    private const string SurukleBicimi = "SalonRitim.RandevuKalemi";
    /// <summary>
    /// Pixel height of one time row; Blok also uses it to decide whether a block is too short for a
    /// separate extras line.
    /// </summary>
    private const double SatirYuksekligi = 22;

    public static UIElement Gun(RandevuTakvimiSayfasi.Baglam c) {
        var app = c.App;
        var (acilis, kapanis) = Sr.SalonSaatleri(app);
        // One row per item of every non-cancelled appointment on the selected date, with the
        // parent appointment's fields joined in; the appointment start is aliased r_bas so it does
        // not clash with the item's own start.
        var kalemler = app.Db.Satirlar("SELECT rk.*, r.`durum`, r.`tur`, r.`musteri_id`, r.`musteri_adi`, r.`randevu_no`, r.`baslangic_saati` AS r_bas, r.`kapora_durumu`, r.`kapora_tutari`, r.`toplam_sure_dk`, r.`sira_no`, r.`hatirlatma_24s`, r.`hatirlatma_2s`, r.`kaynak` FROM `randevu_kalem` rk JOIN `randevu` r ON r.`id` = rk.`randevu_id` WHERE r.`tarih` = ? AND r.`durum` <> 'iptal' ORDER BY r.`baslangic_saati`, rk.`id`",
            c.Tarih);
        var ilkKalemBas = new Dictionary<long, int>();
        // Finds the earliest stored item start per appointment; items with no start are skipped,
        // and this minimum becomes the anchor for placing that appointment's items.
        foreach (var p in kalemler) { var bas = Sr.Dk(p["baslangic"]); if (bas != null) { var rid = p.Tam("randevu_id"); ilkKalemBas[rid] = Math.Min(ilkKalemBas.TryGetValue(rid, out var m) ? m : int.MaxValue, bas.Value); } }
        var bloklar = new List<(Kayit K, int BasDk, int BitDk)>();
        int gorAcilis = acilis, gorKapanis = kapanis;
        foreach (var k in kalemler) {
            // An item whose appointment has no recorded start is placed from the salon opening
            // time.
            var rid = k.Tam("randevu_id"); var anchor = ilkKalemBas.TryGetValue(rid, out var a) ? a : 0; var rBas = Sr.Dk(k["r_bas"]) ?? acilis;
            // Start is the appointment start shifted by the item's offset from the anchor.
            // Example: appointment at 600 (10:00), items stored at 540 and 570, anchor 540, so
            // they land at 600 and 630. An item with no own start gets offset 0. End adds a
            // duration of at least 5 minutes plus the buffer.
            var bas = rBas + ((Sr.Dk(k["baslangic"]) ?? anchor) - anchor); var bit = bas + Math.Max(5, (int)k.Tam("sure_dk")) + (int)k.Tam("tampon_dk");
            // Widens the visible range past salon hours so that early or late blocks are not cut
            // off.
            bloklar.Add((k, bas, bit)); gorAcilis = Math.Min(gorAcilis, bas); gorKapanis = Math.Max(gorKapanis, bit);
        }
        // Rounds the range out to whole hours within 0..1440, e.g. 545 becomes 540 and 1010
        // becomes 1020.
        gorAcilis = (int)(Math.Floor(Math.Max(0, gorAcilis) / 60.0) * 60); gorKapanis = (int)Math.Min(1440, Math.Ceiling(gorKapanis / 60.0) * 60);
        var adim = c.Adim;
        // Example: 540..1020 with a 15-minute step gives 32 rows; at least one row is always
        // created.
        var satirSay = Math.Max(1, (int)Math.Ceiling((gorKapanis - gorAcilis) / (double)adim));

        var izgara = new Grid { SnapsToDevicePixels = true };
        // Column 0 holds the 56-pixel time labels, so staff columns start at 1; likewise row 0 is
        // the header and time rows start at 1.
        izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(56) });
        foreach (var _ in c.Personeller) izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 150 });
        izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (var i = 0; i < satirSay; i++) izgara.RowDefinitions.Add(new RowDefinition { Height = new GridLength(SatirYuksekligi) });

        var sutunDizi = new Dictionary<long, int>();
        // Only users who are not in the staff role and have write access get clickable, droppable
        // cells.
        var kaydedilebilir = !c.PersonelRol && c.Yazabilir;
        for (var i = 0; i < c.Personeller.Count; i++) {
            // Maps each staff id to its grid column; later cell and block placement looks columns
            // up here.
            var p = c.Personeller[i]; var sut = i + 1; sutunDizi[p.Id] = sut;
            var durum = Sr.PersonelGunDurumu(app, p, c.Tarih); var doluluk = Sr.Doluluk(app, p, c.Tarih, c.Tarih, true);
            var baslik = new StackPanel { Margin = new Thickness(8, 6, 8, 6) };
            baslik.Children.Add(Ui.Yazi(p.Metin("ad_soyad"), false, 12.8, true));
            baslik.Children.Add(Ui.Yazi(app.Goster("personel", "unvan", p["unvan"]), true, 11.5));
            // A non-null day status, such as leave, is shown in place of the occupancy bar.
            if (durum != null) baslik.Children.Add(Ui.Yazi(Sr.IlkBuyuk(durum), true, 11.5, false, true));
            else {
                var cubuk = SrArayuz.CubukYuzde(doluluk.Yuzde, null, "%" + Tr.SayiKisa(doluluk.Yuzde, 0) + " dolu", 70);
                cubuk.Margin = new Thickness(0, 4, 0, 0);
                baslik.Children.Add(cubuk);
            }
            var ust = new Border { BorderThickness = new Thickness(0, 3, 0, 1), Child = baslik, Margin = new Thickness(1, 0, 1, 0) };
            ust.SetResourceReference(Border.BorderBrushProperty, RenkPaleti.Anahtar(p.Metin("takvim_rengi")));
            ust.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
            Grid.SetColumn(ust, sut);
            izgara.Children.Add(ust);
        }

        // Satır arkası ve boş/dolu hücrelere tıklanabilir dokunma alanları.
        var gunMesaileri = c.Personeller.ToDictionary(p => p.Id, p => (Mesai: Sr.MesaiHesapla(app, p), Tatil: Sr.PersonelGunDurumu(app, p, c.Tarih) != null));
        for (var s = 0; s < satirSay; s++) {
            var t = gorAcilis + s * adim;
            // Labels appear only on full hours and span one hour's rows, e.g. 4 rows at a
            // 15-minute step, clipped at the last row.
            if (t % 60 == 0) {
                var etiket = Ui.Yazi(Sr.SaatYaz(t), true, 11.5);
                etiket.VerticalAlignment = VerticalAlignment.Top; etiket.HorizontalAlignment = HorizontalAlignment.Right; etiket.Margin = new Thickness(0, 1, 8, 0);
                Grid.SetRow(etiket, s + 1); Grid.SetRowSpan(etiket, Math.Max(1, Math.Min(60 / adim, satirSay - s)));
                izgara.Children.Add(etiket);
            }
            foreach (var p in c.Personeller) {
                var (mesai, tatil) = gunMesaileri[p.Id];
                // A slot counts as off-hours when the day has a status, when it falls before the
                // shift start or at or after its end, or when it falls inside the break (the break
                // applies only if both ends are set).
                bool mesaideDegil = tatil || t < mesai.Bas || t >= mesai.Bit || (mesai.MolaBas != null && mesai.MolaBit != null && t >= mesai.MolaBas && t < mesai.MolaBit);
                // Only the rows that start an hour get a top border, drawn with the stronger line
                // brush.
                var hucre = new Border { BorderThickness = new Thickness(1, t % 60 == 0 ? 1 : 0, 0, 0) };
                hucre.SetResourceReference(Border.BorderBrushProperty, t % 60 == 0 ? "LineStrongBrush" : "LineBrush");
                if (mesaideDegil) hucre.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
                else hucre.Background = System.Windows.Media.Brushes.Transparent;
                Grid.SetRow(hucre, s + 1); Grid.SetColumn(hucre, sutunDizi[p.Id]);
                // Only in-hours slots are clickable, and only for users allowed to save.
                if (!mesaideDegil & kaydedilebilir) HucreyiEtkinlestir(c, hucre, p, t);
                izgara.Children.Add(hucre);
            }
        }
        // Randevu blokları (üstte, ince ve taşabilir): aralıklı yerleşimde tampon zamanı da görünür olsun
        foreach (var (k, bas, bit) in bloklar) {
            // Items assigned to staff not shown as a column are skipped.
            if (!sutunDizi.TryGetValue(k.Tam("personel_id"), out var sut)) continue;
            // Example: view start 540, step 15, block 630..675 gives row (90/15)+1 = 7 and end row
            // ceil(135/15)+1 = 10, a span of 3.
            var satir = (int)Math.Floor((bas - gorAcilis) / (double)adim) + 1;
            var satirSon = Math.Max(satir + 1, (int)Math.Ceiling((bit - gorAcilis) / (double)adim) + 1);
            // Clamps both ends into the grid so the block always spans at least one row, even when
            // it is partly outside the range.
            satir = Math.Max(1, Math.Min(satirSay, satir)); satirSon = Math.Max(satir + 1, Math.Min(satirSay + 1, satirSon));
            var blok = Blok(c, k, bas, bit);
            Grid.SetRow(blok, satir); Grid.SetRowSpan(blok, satirSon - satir); Grid.SetColumn(blok, sut);
            // Raises blocks above the background cells so they overlay the lines and receive the
            // mouse first.
            Panel.SetZIndex(blok, 5);
            izgara.Children.Add(blok);
        }

        var cerceve = new Border { BorderThickness = new Thickness(0, 0, 1, 1), Child = izgara };
        cerceve.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return SrArayuz.YatayKaydirici(cerceve);
    }

    /// <summary>
    /// Makes an empty in-hours cell a target: a click opens a new appointment preset to this time
    /// and staff, and a drop moves a dragged item here.
    /// </summary>
    private static void HucreyiEtkinlestir(RandevuTakvimiSayfasi.Baglam c, Border hucre, Kayit p, int t) {
        var pid = p.Id; var saat = Sr.SaatYaz(t);
        hucre.Cursor = Cursors.Hand; hucre.ToolTip = p.Metin("ad_soyad") + " · " + saat + " — yeni randevu";
        // Navigates with the date, the new flag, the slot time text and the staff id; the page
        // reads these to prefill the form.
        hucre.MouseLeftButtonUp += (_, _) => c.Git(("tarih", c.Tarih), ("yeni", 1), ("yeni_saat", saat), ("yeni_personel", pid));
        // Boş hücreye sürükle-bırak = randevuyu o personele / o saate taşı (personel sütunları arası geçiş).
        hucre.AllowDrop = true;
        // Holds the background from before the drag highlight so that leave and drop can restore
        // it; each cell captures its own copy.
        System.Windows.Media.Brush? eski = null;
        hucre.DragEnter += (_, e) => { if (!e.Data.GetDataPresent(SurukleBicimi)) return; eski = hucre.Background; hucre.SetResourceReference(Border.BackgroundProperty, "AccentLightBrush"); };
        hucre.DragLeave += (_, _) => { if (eski != null) hucre.Background = eski; };
        // Sets Move only for payloads in this grid's format, which shows a no-drop cursor for
        // anything else.
        hucre.DragOver += (_, e) => { e.Effects = e.Data.GetDataPresent(SurukleBicimi) ? DragDropEffects.Move : DragDropEffects.None; e.Handled = true; };
        hucre.Drop += (_, e) => {
            if (eski != null) hucre.Background = eski;
            // The payload must be a boxed long item id; anything else is ignored without marking
            // the event handled.
            if (e.Data.GetData(SurukleBicimi) is not long kalemId) return;
            e.Handled = true;
            // BeginInvoke defers the confirmation dialog, the move and the refresh until the drop
            // event has finished.
            Dispatcher.CurrentDispatcher.BeginInvoke(() => {
                var k = c.App.Db.Satir("SELECT rk.`baslangic`, rk.`hizmet_id`, r.`musteri_id`, r.`musteri_adi` FROM `randevu_kalem` rk JOIN `randevu` r ON r.`id` = rk.`randevu_id` WHERE rk.`id` = ?", kalemId);
                // When the item is found, the prompt is prefixed with its start, customer and
                // service; answering no cancels without changes.
                if (!Ileti.Sor((k == null ? string.Empty : k.Metin("baslangic") + " " + SrArayuz.MusteriAdi(c.App, k) + " · " + Sr.Ad(c.App, "hizmet", k["hizmet_id"], "ad") + "\n\n") + "Randevu " + saat + " saatine taşınsın mı? (Çakışma ve mesai yeniden denetlenir.)", "Randevu taşı", "Evet", "Hayır")) return;
                // Tasi runs through Dene with the item id, new time, target staff and date; only a
                // success announces an appointment change, but the page is refreshed either way.
                if (SrArayuz.Dene(c.App, () => SrIslemler.Tasi(c.App, kalemId, saat, pid, c.Tarih))) SrArayuz.Duyur("randevu");
                c.B.Yenile();
            }, DispatcherPriority.Background);
        };
    }

    /// <summary>
    /// Draws one appointment item as a colored block and wires click-to-open and drag-to-move on
    /// it.
    /// </summary>
    private static Border Blok(RandevuTakvimiSayfasi.Baglam c, Kayit k, int bas, int bit) {
        // Statuses without a color entry fall back to gray.
        var app = c.App; var d = k.Metin("durum"); var renk = Sr.RandevuRenk.TryGetValue(d, out var r) ? r : "gri";
        var mus = SrArayuz.MusteriAdi(app, k); var hiz = Sr.Ad(app, "hizmet", k["hizmet_id"], "ad"); var rid = k.Tam("randevu_id"); var kalemId = k.Id;
        var yigin = new StackPanel();
        yigin.Children.Add(SrArayuz.RenkliYazi(Sr.SaatYaz(bas) + " " + Tr.Kisalt(mus, 22), renk, 12, true));
        var ek = new List<string>();
        if (k.Metin("kapora_durumu") == "bekleniyor") ek.Add("kapora");
        if (k.Metin("tur") == "siradan") ek.Add("sıra " + k.Tam("sira_no"));
        // Pixel height check: at a 15-minute step a 30-minute block is 44 px, so it is short and
        // its extras join the service line; 45 minutes gives 66 px, so they get their own line.
        var kisa = (bit - bas) / (double)Math.Max(5, c.Adim) * SatirYuksekligi < 60;
        var eklentiMetni = string.Join(" · ", ek);
        yigin.Children.Add(SrArayuz.RenkliYazi(kisa && ek.Count > 0 ? hiz + " · " + eklentiMetni : hiz, renk, 11, false));
        if (!kisa && ek.Count > 0) yigin.Children.Add(SrArayuz.RenkliYazi(eklentiMetni, renk, 10.5, true));
        // The highlighted appointment gets a full border; all other blocks keep only the 3-pixel
        // left stripe.
        var blok = new Border { CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(3, rid == c.Vurgu ? 2 : 0, rid == c.Vurgu ? 2 : 0, rid == c.Vurgu ? 2 : 0),
            Padding = new Thickness(6, 2, 4, 2), Margin = new Thickness(3, 1, 3, 1), Child = yigin, ClipToBounds = true,
            // Sürükle-bırak ancak yetkili ve taşınabilir (randevulu, açık) bloklarda.
            Cursor = (!c.PersonelRol && c.Yazabilir && k.Metin("tur") == "randevulu" && d is "talep" or "onayli" or "geldi") ? Cursors.SizeAll : Cursors.Hand,
            ToolTip = Sr.SaatYaz(bas) + "–" + Sr.SaatYaz(bit) + " · " + mus + " · " + hiz + " · " + (Sr.RandevuDurum.TryGetValue(d, out var ds) ? ds : d) + ((!c.PersonelRol && c.Yazabilir && k.Metin("tur") == "randevulu" && d is "talep" or "onayli" or "geldi") ? "\nSürükleyip başka saate / personele bırakın" : string.Empty) };
        blok.SetResourceReference(Border.BackgroundProperty, RenkPaleti.Anahtar(renk, "Zemin"));
        blok.SetResourceReference(Border.BorderBrushProperty, rid == c.Vurgu ? "AccentBrush" : RenkPaleti.Anahtar(renk));
        // Movability is read back from the cursor chosen above, so the cursor condition is the
        // single rule for which blocks can be dragged.
        var tasinir = blok.Cursor == Cursors.SizeAll;
        var basili = false; System.Windows.Point baslangic = default;
        // Marks the element as handled so the press does not bubble further, and remembers the
        // start point for the drag threshold.
        blok.MouseLeftButtonDown += (_, e) => { basili = true; baslangic = e.GetPosition(blok); e.Handled = true; };
        blok.MouseMove += (_, e) => {
            if (!tasinir || !basili || e.LeftButton != MouseButtonState.Pressed) return;
            var konum = e.GetPosition(blok);
            // A drag starts only after the pointer moves past the system's minimum drag distance
            // on either axis.
            if (Math.Abs(konum.X - baslangic.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(konum.Y - baslangic.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            // Clearing the pressed flag before DoDragDrop stops the following mouse-up from also
            // opening the appointment; DoDragDrop blocks until the drop ends, so the opacity is
            // restored afterward.
            basili = false; blok.Opacity = 0.55;
            DragDrop.DoDragDrop(blok, new System.Windows.DataObject(SurukleBicimi, kalemId), DragDropEffects.Move);
            blok.Opacity = 1;
        };
        // A plain click with no drag opens the appointment record.
        blok.MouseLeftButtonUp += (_, e) => { if (!basili) return; basili = false; e.Handled = true; Gezgin.Ac("randevu", rid); };
        return blok;
    }

    /// <summary>7 gün × personel; hücrede o gün o personelin randevuları.</summary>
    public static UIElement Hafta(RandevuTakvimiSayfasi.Baglam c) {
        var app = c.App;
        var secili = Sr.TarihCoz(c.Tarih) ?? Saat.Bugun;
        // Steps back IsoGun minus one days to reach the week start; for example, a value of 4
        // steps back three days.
        var pazartesi = Sr.Gun(secili.AddDays(-(Tr.IsoGun(secili) - 1)));
        // Seven date strings; the query range runs from the first to the last.
        var gunler = Enumerable.Range(0, 7).Select(i => Tr.TarihEkle(pazartesi, i, "day")).ToList();
        var kayitlar = app.Db.Satirlar(
            "SELECT rk.`personel_id`, rk.`hizmet_id`, r.* FROM `randevu_kalem` rk JOIN `randevu` r ON r.`id` = rk.`randevu_id` WHERE r.`tarih` >= ? AND r.`tarih` <= ? AND r.`durum` NOT IN ('iptal') ORDER BY r.`baslangic_saati`",
            gunler[0], gunler[6]);
        var gunPersonel = new Dictionary<(long, string), Dictionary<long, Kayit>>(); // tekilleştir (aynı randevunun kalemleri)
        foreach (var k in kayitlar) {
            // Key is the pair of staff and date; the inner dictionary, keyed by appointment id,
            // shows an appointment once even when several of its items fall to the same staff,
            // with the last row kept.
            var anahtar = (k.Tam("personel_id"), k.Metin("tarih"));
            if (!gunPersonel.TryGetValue(anahtar, out var dizi)) gunPersonel[anahtar] = dizi = new Dictionary<long, Kayit>();
            dizi[k.Id] = k;
        }
        var bugun = Tr.Bugun();
        var izgara = new Grid { SnapsToDevicePixels = true };
        izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
        foreach (var _ in gunler) izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 112 });
        izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // One auto-height row per staff member, at least 56 pixels high.
        foreach (var _ in c.Personeller) izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 56 });

        izgara.Children.Add(Hucre(Ui.Yazi("Personel", false, 12, true), 0, 0, "HeaderBrush"));
        for (var i = 0; i < gunler.Count; i++) {
            var baslik = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            var gunAdi = Ui.Yazi(Sr.GunAdiBul(gunler[i]), false, 12, true);
            gunAdi.HorizontalAlignment = HorizontalAlignment.Center;
            var tarihYazi = Ui.Yazi(Tr.TarihBicim(gunler[i]), true, 11, false);
            tarihYazi.HorizontalAlignment = HorizontalAlignment.Center;
            baslik.Children.Add(gunAdi);
            baslik.Children.Add(tarihYazi);
            // Today's column header gets the accent background.
            var hucre = Hucre(baslik, 0, i + 1, gunler[i] == bugun ? "AccentLightBrush" : "HeaderBrush");
            var gun = gunler[i];
            hucre.Cursor = Cursors.Hand; hucre.ToolTip = "Günlük görünümde aç";
            // Clicking a day header switches to the daily view for that date.
            hucre.MouseLeftButtonUp += (_, _) => c.Git(("tarih", gun), ("gorunum", "gun"));
            izgara.Children.Add(hucre);
        }
        for (var ri = 0; ri < c.Personeller.Count; ri++) {
            var p = c.Personeller[ri];
            izgara.Children.Add(Hucre(Ui.Yazi(p.Metin("ad_soyad"), false, 12.5, true, true), ri + 1, 0, null));
            for (var gi = 0; gi < gunler.Count; gi++) {
                var gun = gunler[gi];
                var durum = Sr.PersonelGunDurumu(app, p, gun);
                var randevular = gunPersonel.TryGetValue((p.Id, gun), out var rd) ? rd.Values.ToList() : new List<Kayit>();
                UIElement icerik;
                if (durum != null && randevular.Count == 0) icerik = Ui.Yazi(Sr.IlkBuyuk(durum), true, 11, false, true);
                else {
                    var yigin = new StackPanel();
                    foreach (var k in randevular) {
                        var renk = Sr.RandevuRenk.TryGetValue(k.Metin("durum"), out var x) ? x : "gri";
                        var satir = new StackPanel();
                        // Shows the stored start time text as is, unlike the daily view, which
                        // formats minutes.
                        satir.Children.Add(SrArayuz.RenkliYazi(k.Metin("baslangic_saati") + " " + Tr.Kisalt(SrArayuz.MusteriAdi(app, k), 18), renk, 11.5, true));
                        satir.Children.Add(SrArayuz.RenkliYazi(Sr.Ad(app, "hizmet", k["hizmet_id"], "ad"), renk, 10.5, false));
                        var kutu = SrArayuz.RenkliKutu(renk, satir, new Thickness(6, 3, 6, 3));
                        kutu.Margin = new Thickness(0, 0, 0, 4); kutu.Cursor = Cursors.Hand;
                        var rid = k.Id;
                        kutu.MouseLeftButtonUp += (_, _) => Gezgin.Ac("randevu", rid);
                        yigin.Children.Add(kutu);
                    }
                    icerik = yigin;
                }
                izgara.Children.Add(Hucre(icerik, ri + 1, gi + 1, durum != null ? "CardAltBrush" : null));
            }
        }
        var cerceve = new Border { BorderThickness = new Thickness(1, 1, 0, 0), Child = izgara };
        cerceve.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return SrArayuz.YatayKaydirici(cerceve);
    }

    /// <summary>
    /// Cells draw only right and bottom borders; the outer frame supplies the top and left lines.
    /// </summary>
    private static Border Hucre(UIElement icerik, int satir, int sutun, string? zemin) {
        var hucre = new Border { BorderThickness = new Thickness(0, 0, 1, 1), Padding = new Thickness(6, 5, 6, 5), Child = icerik };
        hucre.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        if (zemin != null) hucre.SetResourceReference(Border.BackgroundProperty, zemin);
        else hucre.Background = System.Windows.Media.Brushes.Transparent;
        Grid.SetRow(hucre, satir); Grid.SetColumn(hucre, sutun);
        return hucre;
    }
}
