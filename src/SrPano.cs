/*
 * Builds the WPF pieces of the main dashboard straight from database queries: today's staff load
 * and next appointments, the signed-in staff member's own monthly figures, a reminder panel of
 * counts, and a warning list. Each public method stands alone, queries fresh data on every call,
 * keeps no state between calls and returns a finished element. Clickable rows and buttons capture
 * record ids in lambdas and navigate through Gezgin.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace SalonRitim;

/// <summary>
/// Ana panonun öğeleri — yöneticinin günlük özeti, personelin kendi özeti (salt okunur istatistik),
/// hatırlatma panosu ve uyarı listesi.
/// </summary>
public static class SrPano
{
    // ---------------------------------------------------------------- Yönetici / Genel müdür
    public static UIElement Bugun(Uygulama app)
    {
        // The same string is passed to the Sr helpers and compared with `tarih` by SQL equality,
        // so it must match the stored date format exactly.
        string bugun = Tr.Bugun();
        // Personel doluluğu
        var personeller = app.Listele("personel",
            new Kosul { ["aktif"] = 1 } + Sr.ListeKosulu(app, "id"), "ad_soyad ASC");
        // Each row holds three cells, in the same order as the three TabloSutunu columns built
        // below.
        var doluluk = new List<object[]>();
        foreach (var per in personeller)
        {
            // When this returns a day status, the text replaces the load bar in the second cell,
            // with its first letter capitalised by Sr.IlkBuyuk.
            string? gunDurumu = Sr.PersonelGunDurumu(app, per, bugun);
            var d = Sr.Doluluk(app, per, bugun, bugun, true);
            // COUNT(DISTINCT r.id) counts an appointment once even if this person has several
            // kalem rows in it; cancelled, no-show and request appointments are left out.
            long sayi = app.Db.DegerTam(
                "SELECT COUNT(DISTINCT r.`id`) FROM `randevu` r JOIN `randevu_kalem` rk ON rk.`randevu_id` = r.`id` "
                + "WHERE rk.`personel_id` = ? AND r.`tarih` = ? AND r.`durum` NOT IN ('iptal','gelmedi','talep')",
                per.Id, bugun);
            // The click lambda captures pid, so clicking the name opens this person's card.
            long pid = per.Id;
            doluluk.Add(new object[]
            {
                SrArayuz.IkiSatir(per.Metin("ad_soyad"), app.Goster("personel", "unvan", per["unvan"]),
                    false, () => Gezgin.Ac("personel", pid)),
                gunDurumu == null ? SrArayuz.CubukYuzde(d.Yuzde, null, null, 90)
                                : Ui.Yazi(Sr.IlkBuyuk(gunDurumu), true, 12, false, true),
                sayi.ToString(SrArayuz.Inv),
            });
        }

        // Sıradaki randevular (bugün)
        string simdi = Saat.Simdi.ToString("HH:mm", SrArayuz.Inv);
        // The start time is compared as text against "HH:mm", which follows clock order only while
        // stored times are also zero-padded 24-hour values ("09:30" < "14:00"). Unlike the load
        // count, this list includes 'talep' requests.
        var sonrakiKosul = new Kosul
        {
            ["tarih"] = bugun,
            ["durum"] = new[] { "onayli", "geldi", "talep" },
            ["baslangic_saati >="] = simdi,
        } + Sr.RandevuListeKosulu(app);
        var sonraki = new List<object[]>();
        // Ascending start time with a limit of 6 gives at most the next six appointments.
        foreach (var r in app.Listele("randevu", sonrakiKosul, "baslangic_saati ASC", 6))
        {
            var kalemler = app.Kalemler("randevu", r.Id);
            long rid = r.Id;
            // Each kalem becomes "service · first name", joined with commas, so two kalem give "A
            // · X, B · Y".
            string hizmetMetni = string.Join(", ", kalemler.Select(k => $"{Sr.Ad(app, "hizmet", k["hizmet_id"], "ad")} · {Sr.IlkAd(Sr.Ad(app, "personel", k["personel_id"], "ad_soyad"))}"));
            sonraki.Add(new object[]
            {
                SrArayuz.Kalin(r.Metin("baslangic_saati")),
                SrArayuz.IkiSatir(SrArayuz.MusteriAdi(app, r), hizmetMetni,
                    false, () => Gezgin.Ac("randevu", rid)),
                SrArayuz.SecimRozeti(app, "randevu", "durum", r["durum"]),
            });
        }

        var dolulukBolumu = Ui.Dikey(8,
            SrArayuz.KucukBaslik("Personel doluluğu (planlı)"),
            Ui.Tablo(
                new[]
                {
                    new TabloSutunu("Personel", false, "1.3*"),
                    new TabloSutunu("Doluluk", false, "*"),
                    new TabloSutunu("Randevu", true),
                },
                doluluk, null, null, "Aktif personel yok."));

        // Bugünün randevu özeti (durum sayıları)
        var durumOzeti = app.Db.Satirlar("SELECT `durum`, COUNT(*) AS n FROM `randevu` WHERE `tarih` = ? GROUP BY `durum`", bugun)
            .Select(s => ((Sr.RandevuDurum.TryGetValue(s.Metin("durum"), out var d) ? d : s.Metin("durum")) + ": " + s.Tam("n"),
                          Sr.RandevuRenk.TryGetValue(s.Metin("durum"), out var r) ? r : "gri"))
            .ToList();

        var randevuBolumu = Ui.Dikey(8,
            SrArayuz.KucukBaslik("Sıradaki randevular"),
            Ui.Tablo(
                new[]
                {
                    new TabloSutunu("Saat", false, "Auto"),
                    new TabloSutunu("Müşteri / hizmet", false, "*"),
                    new TabloSutunu("Durum", false, "Auto"),
                },
                sonraki, null, null, "Bugün için bekleyen randevu yok."));
        // The status badges come from a query with no Sr.RandevuListeKosulu filter, so they count
        // every appointment dated today. A status missing from Sr.RandevuDurum shows its raw code,
        // and one missing from Sr.RandevuRenk is drawn gray. With no appointments today, no badge
        // row is added.
        if (durumOzeti.Count > 0)
            randevuBolumu.Children.Add(SrArayuz.Rozetler(durumOzeti));
        randevuBolumu.Children.Add(SrArayuz.Dugmeler(
            SrArayuz.KucukButon("Randevu takvimi", "ikincil", "takvim", () => Gezgin.Sayfa("randevu-takvimi")),
            SrArayuz.KucukButon("Sıra ekranı", "hayalet", "saat", () => Gezgin.Sayfa("sira"))));

        // The two sections get equal weight (1.0 each) with a 20-unit gap.
        return Ui.Kolonlar(20, (dolulukBolumu, 1.0), (randevuBolumu, 1.0));
    }

    // ---------------------------------------------------------------- Personel (kendi özeti)
    public static UIElement Benim(Uygulama app)
    {
        // An empty list means the user is linked to no personnel card, so an info notice is
        // returned instead of statistics.
        var benimLer = Sr.BenimPersonellerim(app);
        if (benimLer.Count == 0)
        {
            var uyari = Ui.Uyari("Kullanıcınız bir personel kartına bağlı değil. Yönetici, personel kartında «Program kullanıcısı» alanını seçmelidir.",
                "bilgi");
            // Top alignment keeps the notice at its natural height.
            uyari.VerticalAlignment = VerticalAlignment.Top;
            return uyari;
        }

        var yigin = Ui.Dikey(10);
        foreach (long pid in benimLer)
        {
            // Each linked personnel id gets its own grid of three figures covering the first day
            // of the month up to today.
            var ozet = Sr.PrimHesapla(app, pid, Tr.AyBasi(), Tr.Bugun());
            yigin.Children.Add(Ui.Izgara(new UIElement[]
            {
                Ui.Istatistik("Bu ay müşteri", ozet.MusteriSayisi.ToString(SrArayuz.Inv), "kullanicilar", "mavi"),
                Ui.Istatistik("Bu ay hizmet cirosu (net)", Tr.ParaBicim(ozet.HizmetCirosu), "grafik", "mor"),
                Ui.Istatistik("Tahmini prim", Tr.ParaBicim(ozet.PrimToplam), "para", "yesil",
                    $"Bahşiş: {Tr.ParaBicim(ozet.BahsisToplami)}"),
            }, 3, 12, 180));
        }
        return yigin;
    }

    // ---------------------------------------------------------------- Hatırlatma paneli
    public static UIElement Takip(Uygulama app)
    {
        string yarin = Sr.GunSonra(1);
        // Neden is the tab key handed to the message page. A null Neden makes the row open the
        // appointment list filtered on awaited deposits instead.
        var kalemler = new List<(string Baslik, int Sayi, string? Neden, string Simge)>
        {
            ("Hatırlatması gönderilmemiş yarınki randevu",
                app.Say("randevu", new Kosul { ["tarih"] = yarin, ["durum"] = "onayli", ["hatirlatma_24s"] = 0 }), "yarin", "zil"),
            ("Kaporası beklenen randevu",
                app.Say("randevu", new Kosul { ["kapora_durumu"] = "bekleniyor", ["tarih >="] = Tr.Bugun() }), null, "para"),
            ("Seans zamanı gelen paket",
                app.Say("musteri_paket", new Kosul { ["durum"] = "aktif", ["sonraki_seans_tarihi <="] = Sr.GunSonra(2) }), "paket_seans", "katman"),
            ("30 gün içinde süresi dolacak paket",
                app.Say("musteri_paket", new Kosul { ["durum"] = "aktif", ["son_kullanma_tarihi <="] = Sr.GunSonra(30) }), "paket_bitiyor", "saat"),
            ("Kayıp müşteri (geri kazanım)", Sr.KayipMusteriler(app, true).Count, "kayip", "kullanicilar"),
            ("Bugün doğum günü", Sr.DogumGunleri(app, null).Count, "dogum", "kalp"),
        };

        // The package conditions use "<=" with no lower bound, so overdue sessions and already
        // expired active packages are counted as well as upcoming ones.
        var yigin = Ui.Dikey(2);
        foreach (var (baslik, sayi, neden, simge) in kalemler)
        {
            // Satır gerçekten tıklanabilir — sol gezinme çubuğunda olmayan hatırlatma merkezi de açılır
            var satir = new Grid { Margin = new Thickness(0, 1, 0, 1), Background = System.Windows.Media.Brushes.Transparent, Cursor = System.Windows.Input.Cursors.Hand };
            // Three columns: icon tile at natural width, title filling the middle, count at
            // natural width on the right.
            satir.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            satir.ColumnDefinitions.Add(new ColumnDefinition());
            satir.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The tile is coloured "ana" only when something needs attention; a zero count gives a
            // gray tile.
            var kutu = Ui.SimgeKarosu(simge, sayi > 0 ? "ana" : "gri", 30);
            kutu.Margin = new Thickness(0, 4, 10, 4);
            satir.Children.Add(kutu);
            var aciklama = Ui.Yazi(baslik, false, 12.8, false, true);
            aciklama.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(aciklama, 1);
            satir.Children.Add(aciklama);
            // A non-zero count is bold in "ana" colour, zero is plain text; the font size is then
            // set to 15 for both.
            var sayiYazisi = sayi > 0 ? SrArayuz.Kalin(sayi.ToString(SrArayuz.Inv), "ana") : Ui.Yazi("0", true, 13, false, false);
            sayiYazisi.FontSize = 15;
            sayiYazisi.VerticalAlignment = VerticalAlignment.Center;
            sayiYazisi.Margin = new Thickness(10, 0, 4, 0);
            Grid.SetColumn(sayiYazisi, 2);
            satir.Children.Add(sayiYazisi);
            satir.ToolTip = neden == null ? "Kaporası beklenen randevular" : "Hatırlatma merkezinde aç";
            satir.MouseLeftButtonUp += (_, _) =>
            {
                // The null check here must match the tooltip logic above, since Neden alone
                // decides the destination.
                if (neden == null) Gezgin.Liste("randevu", new { kapora_durumu = "bekleniyor" });
                else Gezgin.Sayfa("mesaj", new { sekme = neden });
            };
            yigin.Children.Add(satir);
        }
        return yigin;
    }

    // ---------------------------------------------------------------- Uyarılar
    public static UIElement Uyarilar(Uygulama app)
    {
        var db = app.Db;
        var kalemler = Ui.Dikey(8);

        // Kasası kapatılmamış son günler
        for (int i = 1; i <= 7; i++)
        {
            // i runs 1 to 7, so days from yesterday (GunSonra(-1)) back to seven days ago are
            // checked; today is never included.
            string gun = Sr.GunSonra(-i);
            // The bounds are built by appending times to the date, covering the whole day to the
            // second and inclusive at both ends.
            long hareket = db.DegerTam("SELECT COUNT(*) FROM `kasa_hareket` WHERE `tarih_saat` >= ? AND `tarih_saat` <= ?", gun + " 00:00:00", gun + " 23:59:59");
            // A day warns only if it had at least one cash movement and Sr.GunKapaliMi reports it
            // as not closed. The hygiene query below flags active non-reception staff whose
            // certificate number is null or empty or whose certificate date is null.
            if (hareket <= 0 || Sr.GunKapaliMi(app, gun)) continue;
            kalemler.Children.Add(Ui.Uyari($"{Tr.TarihBicim(gun)} gününün kasası kapatılmadı ({hareket} hareket). Gün sonu yapın.", "uyari"));
        }
        // Hijyen belgesi eksik personeller
        foreach (var per in db.Satirlar("SELECT `id`, `ad_soyad` FROM `personel` WHERE `aktif` = 1 AND `unvan` <> 'resepsiyon' AND (`hijyen_belge_no` IS NULL OR `hijyen_belge_no` = '' OR `hijyen_belge_tarihi` IS NULL)"))
            kalemler.Children.Add(Ui.Uyari($"{per.Metin("ad_soyad")}: hijyen eğitimi belgesi bilgisi eksik (Hijyen Eğitimi Yönetmeliği).", "uyari"));
        // Başlık ömrü dolmak üzere olan cihazlar
        foreach (var cihaz in db.Satirlar("SELECT * FROM `cihaz` WHERE `aktif` = 1 AND `baslik_atis_omru` > 0"))
        {
            // Devices with a shot life of 0 or less are filtered out by the query; the rest warn
            // as errors below 10% remaining head life.
            if (cihaz.Ondalik("baslik_kalan_yuzde") < 10)
                kalemler.Children.Add(Ui.Uyari($"{cihaz.Metin("ad")}: başlık ömrünün %{Tr.SayiKisa(cihaz["baslik_kalan_yuzde"], 1)}'i kaldı. Başlık değişimini planlayın.", "hata"));
        }
        // Açık hesap toplamı (veresiye) ve ertelenmiş gelir
        decimal acikHesap = db.DegerOndalik("SELECT COALESCE(SUM(`acik_hesap`),0) FROM `adisyon` WHERE `durum` = 'kapandi'")
            - db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `kasa_hareket` WHERE `kategori` = 'acik_hesap_tahsilat'");
        // Kritik stok
        var kritikKosul = new Kosul();
        // The single-argument Add passes a raw condition that compares two columns of the same
        // row, stock against its critical level.
        kritikKosul.Add("aktif", 1);
        kritikKosul.Add("`stok_miktari` <= `kritik_stok`");
        // At most six products, in name order, appear under the heading.
        var kritik = app.Listele("urun", kritikKosul, "ad ASC", 6);
        if (kritik.Count > 0)
        {
            kalemler.Children.Add(SrArayuz.KucukBaslik("Kritik stok"));
            foreach (var urun in kritik)
            {
                long uid = urun.Id;
                kalemler.Children.Add(Ui.ListeOgesi(urun.Metin("ad"),
                    Tr.SayiKisa(urun["stok_miktari"], 2) + " / " + Tr.SayiKisa(urun["kritik_stok"], 2) + " " + app.Goster("urun", "birim", urun["birim"]),
                    "kirmizi", null, () => Gezgin.Ac("urun", uid)));
            }
        }
        // acikHesap is open balances on closed adisyon rows minus all recorded collections: 500
        // open and 200 collected show 300. The ** markers are handed to ZenginMetin for bold text.
        kalemler.Children.Add(SrArayuz.ZenginMetin(
            $"Açık hesap (veresiye) toplamı: **{Tr.ParaBicim(acikHesap)}** · Ertelenmiş gelir (kullanılmamış seans): **{Tr.ParaBicim(Sr.ErtelenmisGelir(app))}**", true));
        return kalemler;
    }
}
