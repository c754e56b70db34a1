/*
 * Builds the cash-register screen from the page parameters alone. Ciz works out which adisyon to
 * show from the tab, adisyon, musteri and v/id parameters. It then either hands off to KasaGunSonu
 * for the gunsonu tab or lays out three columns: open and today's closed adisyonlar, then the
 * selection, line and add cards, then the payment card. Card actions go through a Durum instance.
 * Git rewrites the page parameters and asks for a redraw. Calistir runs a KasaIslemleri operation,
 * announces the touched tables, then redraws through Git with the resulting adisyon id. Nothing is
 * kept between draws except what Git writes into the parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace SalonRitim;

/// <summary>Kasa: adisyon aç, hizmet/ürün/paket/seans ekle, indir, öde, kapat.
/// Tam resepsiyon akışı.</summary>
public static class KasaSayfasi
{
    /// <summary>
    /// Resolves the adisyon to show, then builds the page. Example: v=randevu and id=7, where
    /// randevu 7 has adisyon_id 12, gives aid=12. If randevu 7 has no adisyon, rnd holds the
    /// randevu and the page offers to open one from it.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // Any tab value other than "gunsonu", including a missing one, falls back to "kasa".
        string sekme = b.Al("sekme") == "gunsonu" ? "gunsonu" : "kasa";
        long aid = b.AlTam("adisyon");
        long musteri = b.AlTam("musteri");
        Kayit? rnd = null;
        // A v/id pair overrides the plain adisyon or musteri parameter, so a link can point the
        // screen at an adisyon, a customer or a randevu with one id.
        var v = b.Al("v");
        var id = b.AlTam("id");
        if (v == "adisyon") aid = id;
        else if (v == "musteri") musteri = id;
        else if (v == "randevu")
        {
            var r = app.Bul("randevu", id);
            if (r != null)
            {
                if (!r.Bos("adisyon_id")) aid = r.Tam("adisyon_id");
                else rnd = r; // adisyonsuz randevu → kasa aksiyonu
            }
        }
        // Non-positive or stale ids collapse to 0. Every card below reads 0 as "no adisyon yet"
        // and shows the new-adisyon form.
        if (aid <= 0 || app.Bul("adisyon", aid) == null) aid = 0;

        // SecPersonel comes from the "p" parameter and is the staff member offered for newly added
        // lines.
        var d = new Durum
        {
            App = app,
            B = b,
            Aid = aid,
            SecPersonel = b.AlTam("p"),
            SecMusteri = musteri,
        };

        // Choosing "kasa" passes null, so Git drops the key and the default tab applies. Because
        // Git clears every parameter, switching tabs also drops the adisyon, customer and staff
        // selection.
        var sekmeCubugu = SrArayuz.SekmeCubugu(new[]
        {
            new KeyValuePair<string, string>("kasa", "Kasa"),
            new KeyValuePair<string, string>("gunsonu", "Gün sonu"),
        }, sekme, k => d.Git(("sekme", k == "kasa" ? null : k)));
        // The day-end view gets the same tab bar so the user can switch back from there.
        if (sekme == "gunsonu") return KasaGunSonu.Ciz(app, b, sekmeCubugu);

        var sol = SolKolon(d);
        var orta = Ui.Dikey(16, []);
        if (rnd != null)
        {
            // The id is copied into a local so the button's lambda does not keep the whole record.
            long rid = rnd.Id;
            orta.Children.Add(Ui.Kart(Ui.Dikey(10,
                Ui.Uyari($"{rnd.Metin("randevu_no")} randevusunun henüz adisyonu yok.", "bilgi"),
                Ui.Buton("Randevudan adisyon aç", "ana", "fis",
                    () => d.Calistir(() => KasaIslemleri.Randevudan(app, rid)))
            )));
        }

        // Header actions are shared by both layouts below. They navigate through Gezgin directly
        // and do not go through Durum.
        var gezginAksiyon = new List<UIElement>
        {
            Ui.Buton("Sıra ekranı", "hayalet", "saat", () => Gezgin.Sayfa("sira")),
            Ui.Buton("Gider gir", "ikincil", "cuzdan", () =>
            {
                // Opens a new kasa_hareket prefilled with kategori diger_gider. The page only
                // refreshes when YeniKayit returns a value.
                if (Gezgin.YeniKayit("kasa_hareket", new { kategori = "diger_gider" }).HasValue)
                {
                    b.Yenile();
                }
            }),
        };

        // A closed or cancelled adisyon gets a read-only summary and no payment card. An empty
        // Border fills the right column so the three column proportions stay the same.
        if (aid > 0 && app.Bul("adisyon", aid) is { } kapali
            && kapali.Metin("durum") != "acik")
        {
            // İptal edilen adisyon bilgi fişiyle yazdırılamaz.
            bool kapandi = kapali.Metin("durum") == "kapandi";
            var araclar = new List<UIElement>();
            if (kapandi)
            {
                araclar.Add(Ui.Buton("Bilgi fişi yazdır (80 mm)", "ana", "yazdir",
                    () => Gezgin.Yazdir("adisyon", aid, "bilgi-fisi")));
            }
            araclar.Add(Ui.Buton("Adisyon kaydı", "ikincil", "fis",
                () => Gezgin.Ac("adisyon", aid)));
            // Passing only "p" drops the adisyon and customer parameters. This gives an empty
            // new-adisyon form while keeping the chosen staff member.
            araclar.Add(Ui.Buton("Yeni adisyon", "hayalet", "ekle",
                () => d.Git(("p", d.SecPersonel))));

            orta.Children.Add(Ui.Kart(Ui.Dikey(12,
                Ui.Uyari($"{kapali.Metin("adisyon_no")} "
                    + (kapandi
                        ? $"kapandı ({Tr.ParaBicim(kapali["toplam"])})."
                        : "iptal edildi."), kapandi ? "basari" : "uyari"),
                SrArayuz.Dugmeler(araclar)), "Adisyon"));

            // The early return skips the selection, line, add and payment cards, so a non-open
            // adisyon cannot be edited from this screen.
            return Sonuc(Ui.Dikey(16, sekmeCubugu, Ui.Kolonlar(18,
                (sol, 0.9),
                (orta, 2.4),
                (new Border(), 1.25)
            )), gezginAksiyon);
        }

        // Each card receives the adisyon record, or null when aid is 0. The cards then decide
        // between new-adisyon and edit mode on their own.
        orta.Children.Add(SecimKarti(d, aid > 0 ? app.Bul("adisyon", aid) : null));
        orta.Children.Add(SatirKarti(d, aid > 0 ? app.Bul("adisyon", aid) : null));
        orta.Children.Add(EkleKarti(d, aid > 0 ? app.Bul("adisyon", aid) : null));

        var sag = OdemeKarti(d, aid > 0 ? app.Bul("adisyon", aid) : null);
        return Sonuc(Ui.Dikey(16, sekmeCubugu, Ui.Kolonlar(18,
            (sol, 0.9),
            (orta, 2.4),
            (sag, 1.25)
        )), gezginAksiyon);
    }

    /// <summary>
    /// Wraps the page body and appends the header actions to the page content's action list.
    /// </summary>
    static SayfaIcerigi Sonuc(UIElement govde, List<UIElement> aksiyonlar)
    {
        var s = new SayfaIcerigi(govde);
        s.Aksiyonlar.AddRange(aksiyonlar);
        return s;
    }

    /// <summary>Kasa ekranının durum taşıyıcısı: adisyon no, seçili uygulayan
    /// personel (yeni satırlara önerilir), seçili müşteri.</summary>
    internal sealed class Durum
    {
        /// <summary>
        /// Durum is built fresh on every draw, so these values live only as long as one rendering
        /// of the page.
        /// </summary>
        public required Uygulama App { get; init; }
        public required SayfaBaglami B { get; init; }
        /// <summary>
        /// Aid is the only settable property. Calistir replaces it with the id returned by an
        /// operation before redrawing.
        /// </summary>
        public long Aid { get; set; }
        public long SecPersonel { get; init; }
        public long SecMusteri { get; init; }

        /// <summary>
        /// Replaces all page parameters with the given pairs and redraws. Null, empty and "0"
        /// values are skipped, so a missing key later reads back as 0 through AlTam. Example:
        /// Git(("adisyon", 0L), ("p", 5L)) leaves only p=5.
        /// </summary>
        public void Git(params (string Anahtar, object? Deger)[] p)
        {
            B.Parametreler.Clear();
            foreach (var (k, v) in p)
            {
                // Cevir.Metin produces the text form of each value. The "0" check is made against
                // that text.
                var dizge = v == null ? string.Empty : Cevir.Metin(v);
                if (dizge.Length > 0 && dizge != "0") B.Parametreler[k] = dizge;
            }
            B.Yenile();
        }

        /// <summary>İşlemi yürüt; ekranı yeni adisyonla yeniden çiz.</summary>
        public void Calistir(Func<long> islem)
        {
            // yeni starts at the current Aid. If the operation does not finish, the screen stays
            // on the same adisyon.
            long yeni = Aid;
            // The assignment happens inside the lambda, so yeni only changes when the operation
            // returns. Aid is replaced only when Dene reports success.
            if (SrArayuz.Dene(App, () => yeni = islem()))
            {
                // These table names are announced only after a successful operation.
                SrArayuz.Duyur("adisyon", "kasa_hareket", "stok_hareket", "musteri_paket", "musteri", "randevu");
                Aid = yeni;
            }
            // The id is checked again because the operation may leave no adisyon behind. In that
            // case 0 is passed, and Git drops the parameter.
            var gecerliAid = Aid > 0 && App.Bul("adisyon", Aid) != null ? Aid : 0L;
            // The customer is carried only while there is no adisyon. Once an adisyon exists, the
            // cards read musteri_id from the adisyon itself.
            Git(("adisyon", gecerliAid), ("p", SecPersonel), ("musteri", gecerliAid > 0 ? 0L : SecMusteri));
        }
    }

    // ------------------------------------------------------------------
    // Sol kolon: açık adisyonlar + bugün kapananlar
    // ------------------------------------------------------------------

    static UIElement SolKolon(Durum d)
    {
        // Lists up to 30 open adisyonlar, oldest first. Each one is a clickable card whose colors
        // mark the one currently shown.
        var app = d.App;
        var acikYigin = Ui.Dikey(6);
        foreach (var a in app.Listele("adisyon",
            new Kosul { ["durum"] = "acik" }, "tarih_saat ASC", 30))
        {
            long id = a.Id;
            var musteri = Sr.Ad(app, "musteri", a["musteri_id"], "ad_soyad");
            // The display name falls back from the customer name, to the adisyon's aciklama, to
            // the fixed "Müşterisiz" text.
            if (musteri.Length == 0) musteri = a.Bos("aciklama") ? "Müşterisiz" : a.Metin("aciklama");
            // Takes the five characters from index 11, which for text shaped like yyyy-MM-dd HH:mm
            // is the HH:mm part. The length check of 16 keeps Substring from throwing on shorter
            // or empty text.
            var saat = a.Metin("tarih_saat").Length >= 16
                ? a.Metin("tarih_saat").Substring(11, 5) : string.Empty;

            var satir = new Grid();
            satir.ColumnDefinitions.Add(new ColumnDefinition());
            satir.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            satir.Children.Add(SrArayuz.IkiSatir(musteri, $"{a.Metin("adisyon_no")} · {saat}"));
            var tutar = SrArayuz.Kalin(Tr.ParaBicim(a["toplam"]));
            tutar.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(tutar, 1);
            satir.Children.Add(tutar);

            var kart = new Border
            {
                CornerRadius = new CornerRadius(9),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(10, 7, 10, 7),
                Child = satir,
                Cursor = System.Windows.Input.Cursors.Hand,
            };
            // Resource references rather than fixed brushes. The highlight follows the id captured
            // for this card compared with d.Aid.
            kart.SetResourceReference(Border.BackgroundProperty,
                id == d.Aid ? "AccentLightBrush" : "CardAltBrush");
            kart.SetResourceReference(Border.BorderBrushProperty,
                id == d.Aid ? "AccentBrush" : "LineBrush");
            // Selecting a card keeps the chosen staff member but drops the customer parameter. The
            // adisyon then supplies the customer.
            kart.MouseLeftButtonUp += (_, _) => d.Git(("adisyon", id), ("p", d.SecPersonel));
            acikYigin.Children.Add(kart);
        }
        // The hint appears only when the list is empty. The "Yeni adisyon" button is appended in
        // both cases.
        if (acikYigin.Children.Count == 0) acikYigin.Children.Add(Ui.Ipucu("Açık adisyon yok."));
        var yeni = SrArayuz.KucukButon("Yeni adisyon", "ana", "ekle", () => d.Git(("p", d.SecPersonel)));
        yeni.HorizontalAlignment = HorizontalAlignment.Left;
        acikYigin.Children.Add(yeni);

        var yigin = Ui.Dikey(16,
            Ui.Kart(acikYigin, "Açık adisyonlar")
        );

        // The five most recent adisyonlar closed on or after Tr.Bugun(). The table is added only
        // when there is at least one.
        var kapananlar = app.Listele("adisyon",
            new Kosul { ["durum"] = "kapandi", ["tarih_saat >="] = Tr.Bugun() },
            "tarih_saat DESC", 5);
        if (kapananlar.Count > 0)
        {
            var satirlar = kapananlar.Select(a =>
            {
                long id = a.Id;
                return new object[]
                {
                    SrArayuz.Baglanti(a.Metin("adisyon_no"), () => Gezgin.Ac("adisyon", id)),
                    Tr.ParaBicim(a["toplam"]),
                    Ui.SimgeButon("yazdir", "80 mm bilgi fişi",
                        () => Gezgin.Yazdir("adisyon", id, "bilgi-fisi")),
                };
            }).ToList();
            yigin.Children.Add(Ui.Kart(Ui.Tablo(new[]
            {
                new TabloSutunu("Adisyon", false, "*"),
                new TabloSutunu("Tutar", true, "Auto"),
                new TabloSutunu(string.Empty, false, "Auto"),
            }, satirlar, null, null, "Kayıt bulunamadı."), "Bugün kapananlar"));
        }
        return yigin;
    }

    // ------------------------------------------------------------------
    // Adisyon seçim/başlık kartı: müşteri + uygulayan + açıklama + kaydet
    // ------------------------------------------------------------------

    static List<KeyValuePair<string, string>> PersonelSecenekleri(Uygulama app)
    {
        // Active staff, excluding anyone with unvan "resepsiyon", ordered by name. Ids are written
        // with SrArayuz.Inv so that Cevir.Tam can read the selected key back.
        var personel = app.Listele("personel",
            new Kosul { ["aktif"] = 1, ["unvan !="] = "resepsiyon" }, "ad_soyad ASC");
        return personel.Select(p => new KeyValuePair<string, string>(
            p.Id.ToString(SrArayuz.Inv), p.Metin("ad_soyad"))).ToList();
    }

    static UIElement SecimKarti(Durum d, Kayit? adisyon)
    {
        var app = d.App;
        // The ?? fallback applies only when there is no adisyon at all. An existing adisyon always
        // supplies the customer from its own musteri_id.
        long musteri = adisyon?.Tam("musteri_id") ?? d.SecMusteri;
        var musteriGirdi = Ui.AlanGirdisi(app,
            app.Varlik("adisyon").Alanlar["musteri_id"],
            musteri > 0 ? musteri : null);

        // With an adisyon, the button saves the customer through KasaIslemleri.Musteri. Without
        // one, it only puts the chosen customer into the page parameters for the next draw.
        var kaydet = adisyon != null
            ? SrArayuz.KucukButon("Müşteriyi kaydet", "ikincil", "kullanici",
                () => d.Calistir(() => KasaIslemleri.Musteri(app, d.Aid,
                    Cevir.Tam(musteriGirdi.Deger))))
            : SrArayuz.KucukButon("Seç", "ikincil", "kullanici",
                () => d.Git(("p", d.SecPersonel),
                    ("musteri", Cevir.Tam(musteriGirdi.Deger))));
        kaydet.VerticalAlignment = VerticalAlignment.Bottom;
        kaydet.Margin = new Thickness(8, 0, 0, 2);

        var personel = Ui.Secim("Uygulayan (yeni satırlar)", PersonelSecenekleri(app),
            d.SecPersonel > 0 ? d.SecPersonel.ToString(SrArayuz.Inv) : null, "Seçiniz…");
        // Selecting the same staff member again does nothing. A change redraws, keeping the
        // customer parameter only when there is no adisyon.
        personel.Kutu.SelectionChanged += (_, _) =>
        {
            var sec = Cevir.Tam(personel.SeciliDeger);
            if (sec != d.SecPersonel)
                d.Git(("adisyon", d.Aid), ("p", sec), ("musteri", d.Aid > 0 ? 0L : d.SecMusteri));
        };

        var ust = Ui.Kolonlar(14,
            (SrArayuz.Sutunlar(0, (musteriGirdi.Girdi, "*"), (kaydet, "Auto")), 1.4),
            (personel, 1));

        var icerik = Ui.Dikey(10, ust);

        // A customer strip appears only when the id resolves to a musteri record.
        var musteriKaydi = Sr.Satir(app, "musteri", musteri);
        if (musteriKaydi != null)
        {
            decimal bakiye = Sr.MusteriBakiye(app, musteriKaydi.Id);
            long mid = musteriKaydi.Id;
            var bilgi = Ui.Yatay(8,
                SrArayuz.Baglanti(musteriKaydi.Metin("ad_soyad"), () => Gezgin.Ac("musteri", mid)),
                Ui.Yazi("· " + Tr.TelefonBicim(musteriKaydi.Metin("telefon")) + " · "
                    + musteriKaydi.Tam("ziyaret_sayisi") + " ziyaret", true, 13)
            );
            // An open-balance badge appears only for a positive balance from Sr.MusteriBakiye. A
            // zero or negative balance shows nothing.
            if (bakiye > 0) bilgi.Children.Add(Ui.Rozet(
                "Açık hesap " + Tr.ParaBicim(bakiye), "kirmizi", true));
            if (musteriKaydi.Tam("kara_liste") == 1) bilgi.Children.Add(Ui.Rozet("Kara liste", "kirmizi", true));
            icerik.Children.Add(bilgi);
            // Alerji/hassasiyet, alanı görme yetkisi olana uyarı bandı olarak gösterilir.
            if (musteriKaydi.Metin("alerji_hassasiyet").Trim().Length > 0
                && app.AlaniGorur("musteri", "alerji_hassasiyet"))
            {
                icerik.Children.Add(Ui.Uyari(
                    "Alerji / hassasiyet: " + musteriKaydi.Metin("alerji_hassasiyet"), "uyari"));
            }
        }
        // For an adisyon linked to a randevu, shows a link to it. The kapora note is shown only
        // when kapora_durumu is "alindi" or "mahsup".
        if (adisyon != null && Sr.Satir(app, "randevu", adisyon["randevu_id"]) is { } rnd)
        {
            long rid = rnd.Id;
            var bilgi = Ui.Yatay(6, Ui.Yazi("Randevu:", true, 12),
                SrArayuz.Baglanti(rnd.Metin("randevu_no"), () => Gezgin.Ac("randevu", rid)));
            string kapora = rnd.Metin("kapora_durumu");
            if (kapora == "alindi" || kapora == "mahsup")
                bilgi.Children.Add(Ui.Yazi("· kapora " + Tr.ParaBicim(rnd["kapora_tutari"])
                    + " mahsup edilecek", true, 12));
            icerik.Children.Add(bilgi);
        }

        // The card title is the adisyon number and time, or the fixed new-adisyon text.
        string baslik = adisyon != null
            ? adisyon.Metin("adisyon_no") + " · " + Tr.TarihSaatBicim(adisyon["tarih_saat"])
            : "Yeni adisyon";
        return Ui.Kart(icerik, baslik);
    }

    // ------------------------------------------------------------------
    // Kalem tablosu
    // ------------------------------------------------------------------

    static UIElement SatirKarti(Durum d, Kayit? adisyon)
    {
        // The staff option list is fetched once and shared by both personnel selectors of every
        // line.
        var app = d.App;
        var personelSecim = PersonelSecenekleri(app);
        var satirlar = new List<object[]>();
        if (adisyon != null)
        {
            // Builds one table row per kalem of the current adisyon. Each row has its own editors
            // and save and delete buttons bound to that kalem's id.
            foreach (var s in app.Kalemler("adisyon", d.Aid))
            {
                long kid = s.Id;
                string tur = s.Metin("kalem_turu");
                // The name source depends on kalem_turu. Any type not listed, including plain
                // services, falls through to the hizmet name. A paket_seansi line shows the
                // service plus the package number.
                string ad = tur switch
                {
                    "urun" => Sr.Ad(app, "urun", s["urun_id"], "ad"),
                    "paket_satisi" => Sr.Ad(app, "paket_tanim", s["paket_tanim_id"], "ad"),
                    "paket_seansi" => Sr.Ad(app, "hizmet", s["hizmet_id"], "ad")
                        + " · " + Sr.Ad(app, "musteri_paket", s["musteri_paket_id"], "paket_no"),
                    _ => Sr.Ad(app, "hizmet", s["hizmet_id"], "ad"),
                };
                var kalemYigin = new StackPanel();
                // A type missing from the lookup tables gets an empty label and the "gri" color.
                var rozet = Ui.Rozet(
                    Sr.KalemTuru.GetValueOrDefault(tur) ?? string.Empty,
                    Sr.KalemTuruRenk.GetValueOrDefault(tur) ?? "gri",
                    true);
                rozet.HorizontalAlignment = HorizontalAlignment.Left;
                kalemYigin.Children.Add(rozet);
                var kalemAdi = Ui.Yazi(ad, false, 12.5, true, true);
                kalemAdi.Margin = new Thickness(0, 3, 0, 0);
                kalemYigin.Children.Add(kalemAdi);

                // Usta/çırak: iki personel alanı + yardımcı payı kutusu.
                var uygulayan = Ui.Secim(null, personelSecim,
                    s.Tam("personel_id") > 0 ? s.Tam("personel_id").ToString(SrArayuz.Inv) : null,
                    "Uygulayan");
                uygulayan.ToolTip = "Uygulayan (usta)";
                var destekci = Ui.Secim(null, personelSecim,
                    s.Tam("personel2_id") > 0 ? s.Tam("personel2_id").ToString(SrArayuz.Inv) : null,
                    "Yardımcı yok");
                destekci.ToolTip = "Yardımcı (çırak)";
                var pay = Ui.Sayi(null, s.Ondalik("personel2_pay"), ondalik: 2, ek: "%");
                pay.Width = 72;
                pay.ToolTip = "Yardımcı payı %";
                uygulayan.Margin = new Thickness(0, 6, 0, 0);
                kalemYigin.Children.Add(uygulayan);
                var yardimciSatiri = SrArayuz.Sutunlar(6, (destekci, "*"), (pay, "Auto"));
                yardimciSatiri.Margin = new Thickness(0, 4, 0, 0);
                kalemYigin.Children.Add(yardimciSatiri);

                var miktar = Ui.Sayi(null, s.Ondalik("miktar"), ondalik: 2);
                miktar.Width = 64;
                miktar.VerticalAlignment = VerticalAlignment.Top;
                ParaAlani? birim = null;
                UIElement birimAlani;
                // A paket_seansi line has no price editor, so birim stays null and the save below
                // sends a null unit price.
                if (tur == "paket_seansi")
                {
                    birimAlani = Ui.Yazi("paket", true);
                }
                else
                {
                    birim = Ui.Para(null, s.Ondalik("birim_fiyat"));
                    birim.Width = 104;
                    birim.VerticalAlignment = VerticalAlignment.Top;
                    birimAlani = birim;
                }
                var indirim = Ui.Sayi(null, s.Ondalik("indirim_yuzde"), ondalik: 2, ek: "%");
                indirim.Width = 68;
                indirim.VerticalAlignment = VerticalAlignment.Top;
                // Editor values are read when the button is clicked, not when the row is drawn.
                // Edits are therefore kept only if this button is pressed before any other action
                // redraws the page.
                var kaydet = Ui.SimgeButon("tik", "Satırı kaydet", () => d.Calistir(() =>
                    KasaIslemleri.Satir(app, d.Aid, kid, new KasaSatirGirdisi(
                        Cevir.Tam(uygulayan.SeciliDeger), Cevir.Tam(destekci.SeciliDeger),
                        pay.Deger, miktar.Deger, indirim.Deger,
                        birim?.Deger))));
                var sil = Ui.SimgeButon("sil", "Satırı sil",
                    () => d.Calistir(() => KasaIslemleri.SatirSil(app, d.Aid, kid)));
                var tutar = SrArayuz.Kalin(Tr.ParaBicim(s["tutar"]));
                tutar.HorizontalAlignment = HorizontalAlignment.Right;
                var araclar = Ui.Yatay(2, kaydet, sil);
                araclar.HorizontalAlignment = HorizontalAlignment.Right;
                araclar.Margin = new Thickness(0, 6, 0, 0);
                var tutarAlani = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Top
                };
                tutarAlani.Children.Add(tutar);
                tutarAlani.Children.Add(araclar);
                satirlar.Add([kalemYigin, miktar, birimAlani, indirim, tutarAlani]);
            }
        }

        // The column order must match the five cells added for each row above.
        var tablo = Ui.Tablo(new[]
        {
            new TabloSutunu("Kalem · personel (usta / çırak payı)", false, "*", 170),
            new TabloSutunu("Miktar", false, "Auto"),
            new TabloSutunu("Birim", false, "Auto"),
            new TabloSutunu("İnd. %", false, "Auto"),
            new TabloSutunu("Tutar", true, "Auto"),
        }, satirlar, null, null, "Aşağıdaki düğmelerden hizmet ya da ürün ekleyin.");

        // The maximum discount is read from SektorAyar with 15 as the default. It is only
        // displayed here; this screen does not enforce it.
        var kural = Ui.Ipucu($"Resepsiyon en fazla %{Tr.SayiKisa(app.SektorAyar("max_indirim_yuzde", 15), 4)} indirim yapabilir. "
            + "Yardımcı payı, satır priminin çıraka giden yüzdesidir. Değişiklikten sonra satırdaki ✓ ile kaydedin.");
        kural.Margin = new Thickness(18, 10, 18, 14);
        var kart = Ui.Kart(tablo, "Adisyon satırları");
        // The hint is added only when the card body is a DockPanel. Otherwise it is left out.
        if (kart.Child is DockPanel govde)
        {
            DockPanel.SetDock(kural, Dock.Bottom);
            // Son çocuk tablo gövdesi; kural ondan önce eklenip alta yerleşir.
            govde.Children.Insert(govde.Children.Count - 1, kural);
        }
        return kart;
    }

    // ------------------------------------------------------------------
    // Ekleme: hizmet / ürün / paket kataloğu + barkod + paket satışı
    // ------------------------------------------------------------------

    static UIElement EkleKarti(Durum d, Kayit? adisyon)
    {
        var app = d.App;
        // Same customer choice as in SecimKarti. Customer packages and package sales depend on it.
        long musteri = adisyon?.Tam("musteri_id") ?? d.SecMusteri;
        var musteriKaydi = Sr.Satir(app, "musteri", musteri);
        var yigin = Ui.Dikey(10);

        yigin.Children.Add(SrArayuz.KucukBaslik("Hizmetler"));
        var hizmetler = new WrapPanel();
        // Only active services flagged hizli_kasa get quick buttons. The dropdown below lists
        // every active service.
        foreach (var h in app.Listele("hizmet",
            new Kosul { ["aktif"] = 1, ["hizli_kasa"] = 1 },
            "kategori ASC, sira ASC, ad ASC"))
            hizmetler.Children.Add(Dugme("hizmet", h.Id, h.Metin("ad"), Tr.ParaBicim(h["fiyat"])));
        yigin.Children.Add(hizmetler.Children.Count > 0
            ? hizmetler : Ui.Ipucu("Hızlı kasa düğmesi olan hizmet yok."));

        var tum = app.Listele("hizmet", new Kosul { ["aktif"] = 1 });
        var secenekler = tum.Select(h => new KeyValuePair<string, string>(
            h.Id.ToString(SrArayuz.Inv), h.Metin("ad") + " · " + Tr.ParaBicim(h["fiyat"]))).ToList();
        yigin.Children.Add(SecEkle(d, "hizmet", secenekler, "Diğer hizmet…", "Ekle"));

        if (musteriKaydi != null)
        {
            var paketler = new WrapPanel();
            // One "use a session" button for each active package of the customer. The remaining
            // debt is appended only when it is positive.
            foreach (var p in app.Listele("musteri_paket",
                new Kosul { ["musteri_id"] = musteriKaydi.Id, ["durum"] = "aktif" }))
                paketler.Children.Add(Dugme("paket_seansi", p.Id,
                    "Seans düş: " + Sr.Ad(app, "paket_tanim", p["paket_tanim_id"], "ad"),
                    "kalan " + p.Tam("kalan_seans") + " / " + p.Tam("toplam_seans")
                    + (p.Ondalik("kalan_borc") > 0 ? " · borç " + Tr.ParaBicim(p["kalan_borc"]) : "")));
            if (paketler.Children.Count > 0)
            {
                yigin.Children.Add(SrArayuz.KucukBaslik("Müşterinin paketleri"));
                yigin.Children.Add(paketler);
            }
        }

        yigin.Children.Add(SrArayuz.KucukBaslik("Ürünler"));
        var urunler = new WrapPanel();
        // Quick product buttons are limited to active hizli_kasa products whose kullanim_turu is
        // "satis" or "her_ikisi".
        foreach (var u in app.Listele("urun",
            new Kosul { ["aktif"] = 1, ["hizli_kasa"] = 1, ["kullanim_turu"] = new[] { "satis", "her_ikisi" } },
            "ad ASC"))
            urunler.Children.Add(Dugme("urun", u.Id, u.Metin("ad"),
                Tr.ParaBicim(u["satis_fiyati"]) + " · stok " + Tr.SayiKisa(u["stok_miktari"], 0)));
        yigin.Children.Add(urunler.Children.Count > 0
            ? urunler : Ui.Ipucu("Hızlı kasa düğmesi olan ürün yok."));

        // The barcode path adds a "urun" line with item id 0 and the scanned code. Enter and the
        // Ekle button run the same local function.
        var barkod = Ui.Metin(null, null, "Barkod okutun…");
        barkod.Width = 260;
        barkod.Kutu.KeyDown += (_, e) =>
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;
            // Marking the key as handled stops Enter from reaching any other handler once the add
            // has been started.
            e.Handled = true;
            Ekle();
        };
        void Ekle()
        {
            // A null field value is sent as an empty code.
            string kod = barkod.Deger ?? string.Empty;
            d.Calistir(() => KasaIslemleri.Ekle(app, d.Aid, d.SecMusteri, d.SecPersonel,
                "urun", 0, kod));
        }
        var barkodEkle = SrArayuz.KucukButon("Ekle", "ikincil", "ekle", Ekle);
        barkodEkle.Margin = new Thickness(8, 0, 0, 0);
        var barkodYatay = Ui.Yatay(0, barkod, barkodEkle);
        yigin.Children.Add(barkodYatay);

        // Selling a package needs a customer. Without one, only a hint is shown.
        if (musteriKaydi != null)
        {
            yigin.Children.Add(SrArayuz.KucukBaslik("Paket satışı"));
            var paketTanimlar = app.Listele("paket_tanim", new Kosul { ["aktif"] = 1 });
            var paketSecim = paketTanimlar.Select(p => new KeyValuePair<string, string>(
                p.Id.ToString(SrArayuz.Inv), p.Metin("ad") + " · " + Tr.ParaBicim(p["fiyat"]))).ToList();
            yigin.Children.Add(SecEkle(d, "paket_satisi", paketSecim, "Paket seçin…", "Paketi sat"));
        }
        else yigin.Children.Add(Ui.Ipucu("Paket satışı ve seans düşmek için müşteri seçin."));

        return Ui.Kart(yigin, "Ekle");

        // Local button factory. Each button captures its own type and item id and adds that item
        // through Calistir when clicked.
        Button Dugme(string tur, long oge, string etiket, string ek)
        {
            var icerik = new StackPanel();
            icerik.Children.Add(new TextBlock { Text = etiket, FontWeight = FontWeights.SemiBold,
                FontSize = 12.5, TextWrapping = TextWrapping.Wrap });
            // The second text line is added only when it is non-empty.
            if (ek.Length > 0) icerik.Children.Add(Ui.Yazi(ek, true, 11, false, true));
            var b = new Button
            {
                Content = icerik,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 8, 8),
                MinWidth = 120,
                MaxWidth = 200,
            };
            b.Click += (_, _) => d.Calistir(() => KasaIslemleri.Ekle(app, d.Aid, d.SecMusteri,
                d.SecPersonel, tur, oge));
            return b;
        }
    }

    /// <summary>
    /// A dropdown plus add button for the given line type. The selected key is read when the button
    /// is clicked.
    /// </summary>
    static UIElement SecEkle(Durum d, string tur, List<KeyValuePair<string, string>> secenekler,
        string bos, string etiket)
    {
        var secim = Ui.Secim(null, secenekler, null, bos);
        secim.Width = 320;
        var ekle = SrArayuz.KucukButon(etiket, "ikincil", "ekle",
            () => d.Calistir(() => KasaIslemleri.Ekle(d.App, d.Aid, d.SecMusteri, d.SecPersonel,
                tur, Cevir.Tam(secim.SeciliDeger))));
        ekle.Margin = new Thickness(8, 0, 0, 0);
        return Ui.Yatay(0, secim, ekle);
    }

    // ------------------------------------------------------------------
    // Ödeme kartı
    // ------------------------------------------------------------------

    static UIElement OdemeKarti(Durum d, Kayit? adisyon)
    {
        var app = d.App;
        var panel = Ui.Dikey(14);
        // Without an adisyon there is nothing to pay, so only a hint card is returned.
        if (adisyon == null)
            return Ui.Kart(Ui.Ipucu("Satır ekleyince ödeme alanı açılır."), "Ödeme");

        decimal toplam = adisyon.Ondalik("toplam");
        decimal mahsup = adisyon.Ondalik("kapora_mahsup");
        // The amount due is the total minus the kapora offset, rounded to two places and never
        // below zero. Example: a total of 500 with 150 kapora gives 350; a kapora of 600 gives 0.
        decimal odenecek = Math.Max(0m, Sr.Yuvarla(toplam - mahsup, 2));

        // The general discount is an editable field whose value is sent only when the adisyon is
        // closed.
        var genel = Ui.Para(null, adisyon.Ondalik("genel_indirim"));
        genel.Width = 130;

        var ozet = Ui.Dikey(4,
            OzetSatiri("Ara toplam", ParaYazisi(adisyon.Ondalik("ara_toplam"))),
            OzetSatiri("Genel indirim", genel),
            OzetSatiri("Toplam", ParaYazisi(toplam, true), true)
        );
        // The kapora row appears only when an offset exists.
        if (mahsup > 0) ozet.Children.Add(OzetSatiri("Kapora mahsubu",
            SrArayuz.Kalin("− " + Tr.ParaBicim(mahsup))));
        ozet.Children.Add(OzetSatiri("Ödenecek", ParaYazisi(odenecek, true), true));

        var personel = PersonelSecenekleri(app);
        var nakit = Ui.Para("Nakit", adisyon.Ondalik("nakit"));
        var kart = Ui.Para("Kart", adisyon.Ondalik("kart"));
        var havale = Ui.Para("Havale / EFT", adisyon.Ondalik("havale"));
        var acik = Ui.Para("Açık hesap", adisyon.Ondalik("acik_hesap"));
        var bahsis = Ui.Para("Bahşiş", adisyon.Ondalik("bahsis"));
        var bahsisKime = Ui.Secim("Bahşiş kime", personel,
            adisyon.Tam("bahsis_personel_id") > 0 ? adisyon.Tam("bahsis_personel_id").ToString(SrArayuz.Inv) : null,
            "—");
        // The tip payment method defaults to "nakit" when none is stored.
        var bahsisYontem = Ui.Secim("Bahşiş ödemesi", Sr.Odeme,
            adisyon.Bos("bahsis_yontemi") ? "nakit" : adisyon.Metin("bahsis_yontemi"));
        var belgeSecim = new[]
        {
            new KeyValuePair<string, string>("okc", "ÖKC fişi kesildi"),
            new KeyValuePair<string, string>("earsiv_bekliyor", "e-Arşiv istenecek"),
            new KeyValuePair<string, string>("gerekmez", "Belge gerekmez"),
        };
        // A stored "earsiv_kesildi" is shown as "earsiv_bekliyor" because the selector only offers
        // three choices. An empty value starts at "okc", and anything else is shown as stored.
        string belgeBaslangic = adisyon.Metin("belge_durumu") == "earsiv_kesildi"
            ? "earsiv_bekliyor" : adisyon.Bos("belge_durumu") ? "okc"
            : adisyon.Metin("belge_durumu");
        var belge = Ui.Secim("Belge", belgeSecim, belgeBaslangic);
        var vkn = Ui.Metin("Fatura VKN / TCKN", adisyon.Metin("fatura_vkn_tckn"));
        var unvan = Ui.Metin("Fatura ünvanı", adisyon.Metin("fatura_unvan"));

        var odeme = Ui.Form(
            (nakit, AlanGenisligi.Yarim), (kart, AlanGenisligi.Yarim), (havale, AlanGenisligi.Yarim),
            (acik, AlanGenisligi.Yarim), (bahsis, AlanGenisligi.Yarim), (bahsisKime, AlanGenisligi.Yarim),
            (bahsisYontem, AlanGenisligi.Yarim), (belge, AlanGenisligi.Yarim), (vkn, AlanGenisligi.Yarim),
            (unvan, AlanGenisligi.Yarim)
        );

        // Closes the adisyon with the field values read at click time. Empty amount fields become
        // 0. hepsi is "nakit" or "kart" for the one-tap buttons and null for the itemised close.
        void Kapat(string? hepsi)
        {
            d.Calistir(() => KasaIslemleri.Kapat(app, d.Aid, new KasaOdemeGirdisi(
                genel.Deger ?? 0, nakit.Deger ?? 0, kart.Deger ?? 0, havale.Deger ?? 0,
                acik.Deger ?? 0, bahsis.Deger ?? 0, Cevir.Tam(bahsisKime.SeciliDeger),
                bahsisYontem.SeciliDeger, belge.SeciliDeger, vkn.Deger, unvan.Deger, hepsi)));
        }

        var butonlar = SrArayuz.Dugmeler(new UIElement[]
        {
            Ui.Buton("Tümü nakit", "basari", "para", () => Kapat("nakit")),
            Ui.Buton("Tümü kart", "basari", "kart", () => Kapat("kart")),
            Ui.Buton("Ödemeyi kaydet ve kapat", "ana", "onay", () => Kapat(null)),
        });

        // The hint states the balance rule that the close is expected to meet; the check itself is
        // not done on this screen.
        var ipucu = Ui.Ipucu("Kapora + nakit + kart + havale + açık hesap toplamı adisyon tutarına eşit olmalı. Bahşiş ayrıca kasaya yazılır.");

        panel.Children.Add(ozet);
        panel.Children.Add(Ui.Ayrac(2, 2));
        panel.Children.Add(odeme);
        panel.Children.Add(butonlar);
        panel.Children.Add(ipucu);
        return Ui.Kart(panel, "Ödeme");
    }

    /// <summary>
    /// Two-column row: the label fills the left, and the value is pushed right in an auto-sized
    /// column. The large variant uses a bigger, emphasised label.
    /// </summary>
    static UIElement OzetSatiri(string etiket, UIElement deger, bool buyuk = false)
    {
        var satir = new Grid { Margin = new Thickness(0, 2, 0, 2) };
        satir.ColumnDefinitions.Add(new ColumnDefinition());
        satir.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var etiketBlok = Ui.Yazi(etiket, false, buyuk ? 14 : 12.8, buyuk);
        etiketBlok.VerticalAlignment = VerticalAlignment.Center;
        satir.Children.Add(etiketBlok);
        if (deger is FrameworkElement e) e.HorizontalAlignment = HorizontalAlignment.Right;
        Grid.SetColumn(deger, 1);
        satir.Children.Add(deger);
        return satir;
    }

    /// <summary>
    /// A bold money text. The large variant raises the font size to 17 for the totals.
    /// </summary>
    static TextBlock ParaYazisi(decimal x, bool buyuk = false)
    {
        var b = SrArayuz.Kalin(Tr.ParaBicim(x));
        if (buyuk) b.FontSize = 17;
        return b;
    }
}
