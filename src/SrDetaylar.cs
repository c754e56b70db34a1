/*
 * Builds the panels that record detail pages embed for appointments, customers, staff, bills
 * (adisyon), packages, day-end records, earnings (hakediş) and devices. Each public method reads
 * the given Kayit through Metin, Tam, Ondalik and Bos, loads related rows through app.Listele,
 * app.Kalemler or raw SQL on app.Db, and returns one UIElement. Which rows and buttons appear
 * depends on record state and on the roles and permissions checked through app.Kimlik. Action
 * buttons capture ids in locals and call Yenile after a successful change so the page is redrawn.
 * The class holds no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Veri;
using CY.Arayuz;
using CY.Belge;

namespace SalonRitim
{
    /// <summary>Kayıt detay sayfalarına gömülen paneller.</summary>
    public static class SrDetaylar
    {
        /// <summary>
        /// Passed as the callback to action and message buttons, so any change they make is
        /// followed by a redraw of the current page through Gezgin.Yenile.
        /// </summary>
        static void Yenile() => Gezgin.Yenile();

        /// <summary>Randevu detayı: plan tablosu (başlama saatleri randevu saatinden
        /// türetilir) ve yaşam döngüsü eylemleri + kapora akışı + mesaj şablonları.</summary>
        public static UIElement RandevuDetay(Kayit r, Uygulama app)
        {
            // The id is copied into a local so the button lambdas below capture a plain long
            // rather than the Kayit.
            long id = r.Id;
            var kalemler = app.Kalemler("randevu", id);
            // Falls back to 0 when Sr.Dk returns null for the appointment's start field.
            int bas = Sr.Dk(r["baslangic_saati"]) ?? 0;
            // Reference point for the item offsets: the first item's own start, or the appointment
            // start when there are no items or the first item's value is null.
            int ilk = kalemler.Count > 0 ? Sr.Dk(kalemler[0]["baslangic"]) ?? bas : bas;
            var satirlar = kalemler.Select(k =>
            {
                // Each item keeps its offset from the first item, added to the appointment start.
                // For example, with bas 600, ilk 540 and an item at 570, s is 600 + 30 = 630. An
                // item whose start is null gets offset 0 and is placed at bas.
                int s = bas + ((Sr.Dk(k["baslangic"]) ?? ilk) - ilk);
                // The preparation part is appended only when tampon_dk is positive, so a zero
                // buffer shows just the duration.
                string sureMetni = k.Tam("sure_dk").ToString(SrArayuz.Inv) + " dk"
                    + (k.Tam("tampon_dk") > 0 ? " + " + k.Tam("tampon_dk").ToString(SrArayuz.Inv) + " dk hazırlık" : "");
                return new object[]
                {
                    SrArayuz.Kalin(Sr.SaatYaz(s) + "–" + Sr.SaatYaz(s + (int)k.Tam("sure_dk")), null),
                    SrArayuz.IkiSatir(Sr.Ad(app, "hizmet", k["hizmet_id"]),
                        Sr.Ad(app, "personel", k["personel_id"], "ad_soyad") + " · " + sureMetni, false, null),
                    Tr.ParaBicim(k["fiyat"])
                };
            }).ToList();
            var icerik = Ui.Dikey(10, Ui.Tablo(new[]
            {
                new TabloSutunu("Saat"), new TabloSutunu("Hizmet · personel", false, "*"),
                new TabloSutunu("Fiyat", true)
            }, satirlar));
            // DurumDugmeleri can return null, for example when no state action applies, so the row
            // is added only when it exists.
            var dugmeler = SrArayuz.DurumDugmeleri(app, r, Yenile);
            if (dugmeler != null) icerik.Children.Add(dugmeler);

            // The queue line is shown only for walk-in type "siradan" records that are in state
            // geldi or onayli. An empty tahmini_baslama is shown as a dash.
            if (r.Metin("tur") == "siradan" && (r.Metin("durum") is "geldi" or "onayli"))
                icerik.Children.Add(Ui.Uyari(
                    "Sıra no " + r.Tam("sira_no") + " · geliş " + r.Metin("gelis_saati")
                    + " · tahmini başlama " + (r.Bos("tahmini_baslama") ? "—" : r.Metin("tahmini_baslama"))
                    + " (" + r.Tam("tahmini_bekleme_dk") + " dk bekleme)", "bilgi"));

            // The deposit section has two exclusive branches. "bekleniyor" shows the pending
            // notice and the take-deposit control. Any state in Sr.KaporaIslenmis instead shows a
            // read-only badge with the amount.
            if (r.Metin("kapora_durumu") == "bekleniyor")
            {
                // The free-cancellation window comes from the sector setting, with a default of 24
                // hours when it is unset.
                string iptalSaat = app.SektorAyarTam("ucretsiz_iptal_saat", 24) + " saatten kısa kala iptalde ya da gelinmezse alınan kapora yanar.";
                icerik.Children.Add(Ui.Uyari("Bu randevu için " + Tr.ParaBicim(r["kapora_tutari"])
                    + " kapora bekleniyor. " + iptalSaat, "uyari"));
                // Recording a deposit requires both write permission on randevu and the resepsiyon
                // role; otherwise only the notice is shown.
                if (app.Kimlik.Izin("randevu", "yaz") && app.Kimlik.RolIzinli("resepsiyon"))
                {
                    // The method picker starts on "havale", and its value is read only when the
                    // button is clicked.
                    var yontem = Ui.Secim(null, Sr.Odeme, "havale", null, false);
                    yontem.Width = 180;
                    var al = SrArayuz.KucukButon("Kapora alındı", "basari", "para", () =>
                    {
                        // SrArayuz.Dene wraps the KaporaAl call. Duyur and the redraw run only
                        // when it reports success, so a failed attempt leaves the page as it is.
                        if (SrArayuz.Dene(app, () => SrIslemler.KaporaAl(app, id, yontem.SeciliDeger)))
                        {
                            SrArayuz.Duyur("randevu", "kasa_hareket");
                            Yenile();
                        }
                    });
                    al.Margin = new Thickness(8, 0, 0, 0);
                    icerik.Children.Add(Ui.Yatay(0, yontem, al));
                }
            }
            else if (Sr.KaporaIslenmis.Contains(r.Metin("kapora_durumu")))
            {
                // The payment method text is shown only when kapora_odeme_yontemi is a key of
                // Sr.Odeme; an unknown or empty code shows no text.
                var kapora = Ui.Yatay(8,
                    Ui.Yazi("Kapora:"),
                    SrArayuz.SecimRozeti(app, "randevu", "kapora_durumu", r["kapora_durumu"]),
                    SrArayuz.Kalin(Tr.ParaBicim(r["kapora_tutari"])),
                    Ui.Yazi(Sr.Odeme.TryGetValue(r.Metin("kapora_odeme_yontemi"), out var ko) ? "· " + ko : "", true));
                icerik.Children.Add(kapora);
            }

            // Mesaj şablonları (onay/hatırlatma/teşekkür) — WhatsApp köprüsü.
            var msg = new List<UIElement>();
            // The pattern binds before &&, so this means (durum is onayli or talep) and tarih is
            // today or later. The dates are compared as ordinal strings against Tr.Bugun().
            if (r.Metin("durum") is "onayli" or "talep" && string.CompareOrdinal(r.Metin("tarih"), Tr.Bugun()) >= 0)
            {
                msg.Add(SrArayuz.WaDugme(app, "randevu_onayi",
                    new MesajHedefi(RandevuId: id), "Onay mesajı (WhatsApp)", Yenile));
                // The template depends on the date: an appointment today gets hatirlatma_2s, and a
                // later one gets hatirlatma_24s.
                msg.Add(SrArayuz.WaDugme(app, r.Metin("tarih") == Tr.Bugun() ? "hatirlatma_2s" : "hatirlatma_24s",
                    new MesajHedefi(RandevuId: id), "Hatırlatma (WhatsApp)", Yenile));
            }
            // The thank-you message is offered only for completed appointments that have a linked
            // customer.
            if (r.Metin("durum") == "tamamlandi" && !r.Bos("musteri_id"))
                msg.Add(SrArayuz.WaDugme(app, "tesekkur", new MesajHedefi(RandevuId: id),
                    "Teşekkür / yorum isteği", Yenile));
            // Dugmeler may return null, which can happen when msg is empty, so the row is added
            // only when it is non-null.
            var mesajDugmeleri = SrArayuz.Dugmeler(msg);
            if (mesajDugmeleri != null) icerik.Children.Add(mesajDugmeleri);

            if (!r.Bos("adisyon_id"))
            {
                // Sr.Satir can return null when the linked bill is not found, and then no bill row
                // is shown.
                var adisyon = Sr.Satir(app, "adisyon", r["adisyon_id"]);
                if (adisyon != null)
                {
                    long aid = adisyon.Id;
                    var satir = Ui.Yatay(8, Ui.Yazi("Adisyon:"),
                        SrArayuz.Baglanti(adisyon.Metin("adisyon_no"), () => Gezgin.Ac("adisyon", aid)),
                        SrArayuz.SecimRozeti(app, "adisyon", "durum", adisyon["durum"]));
                    // "Kasada aç" is offered only while the bill is still open and the user has
                    // the resepsiyon role.
                    if (adisyon.Metin("durum") == "acik" && app.Kimlik.RolIzinli("resepsiyon"))
                        satir.Children.Add(SrArayuz.KucukButon("Kasada aç", "ana", "para",
                            () => Gezgin.Sayfa("kasa", new { adisyon = aid })));
                    icerik.Children.Add(satir);
                }
            }
            return Ui.Bolum("Randevu planı ve işlemler", icerik);
        }

        /// <summary>Müşteri detayı: özet, açık hesap, paketler, hizmet geçmişi
        /// (hizmet kartı + adisyon kalemleri birleşik zaman çizelgesi).</summary>
        public static UIElement MusteriDetay(Kayit m, Uygulama app)
        {
            long id = m.Id;
            // Null when there is no last-visit date; otherwise it is the day difference from that
            // date to today.
            int? sonZiyaret = m.Bos("son_ziyaret_tarihi") ? null : Tr.GunFarki(m["son_ziyaret_tarihi"], Tr.Bugun());
            decimal bakiye = m.Ondalik("bakiye");
            // The no-show threshold comes from the sector setting and defaults to 2. It drives
            // both the card colour and its caption.
            long gelmemeEsigi = app.SektorAyarTam("noshow_kapora_esigi", 2);
            long ziyaret = m.Tam("ziyaret_sayisi");
            // Guards against division by zero. For example, 3 visits with a total spend of 900
            // give an average of 300, and 0 visits give an average of 0.
            decimal ortalama = ziyaret > 0 ? m.Ondalik("toplam_harcama") / ziyaret : 0;
            long gelmedi = m.Tam("no_show_sayisi");

            // The Gelmeme card turns red and states that a deposit is required once the count
            // reaches the threshold. With a threshold of 2, a count of 2 already qualifies.
            var ozet = Ui.Izgara(new[]
            {
                Ui.Istatistik("Ziyaret", Tr.SayiBicim(ziyaret, 0), "kullanici", "mavi",
                    sonZiyaret == null ? "Henüz ziyaret yok" : "Son ziyaret " + sonZiyaret + " gün önce"),
                Ui.Istatistik("Toplam harcama", Tr.ParaBicim(m["toplam_harcama"]), "para", "yesil",
                    "Ortalama " + Tr.ParaBicim(ortalama)),
                Ui.Istatistik("Açık hesap", Tr.ParaBicim(bakiye), "cuzdan",
                    bakiye > 0 ? "kirmizi" : "gri"),
                Ui.Istatistik("Gelmeme", Tr.SayiBicim(gelmedi, 0), "uyari",
                    gelmedi >= gelmemeEsigi ? "kirmizi" : "gri", gelmedi >= gelmemeEsigi ? "Randevularda kapora zorunlu" : "Eşik: " + gelmemeEsigi)
            }, 2, 10);
            var icerik = Ui.Dikey(10, ozet);
            // The flags are compared with literal 1 and 0, so only those exact values trigger the
            // warnings.
            if (m.Tam("kara_liste") == 1)
                icerik.Children.Add(Ui.Uyari(
                    "Kara listede: online talep alınmaz, randevularda kapora zorunludur.", "hata"));
            if (m.Tam("kvkk_acik_riza") == 0)
                icerik.Children.Add(Ui.Uyari("KVKK açık rızası alınmamış; kartta yalnız ad ve telefon tutulabilir. KVKK formunu yazdırıp imzalatın.", "uyari"));
            if (m.Tam("ticari_ileti_onay") == 0)
                icerik.Children.Add(Ui.Uyari("Ticari ileti onayı yok: doğum günü, kampanya ve geri kazanım mesajları gönderilmez (randevu hatırlatmaları gönderilebilir).", "bilgi"));
            // The allergy warning needs non-blank text after trimming, the resepsiyon role and
            // field visibility through AlaniGorur; all three must hold.
            if ((m.Metin("alerji_hassasiyet") ?? "").Trim() != ""
                && app.Kimlik.RolIzinli("resepsiyon") && app.AlaniGorur("musteri", "alerji_hassasiyet"))
                icerik.Children.Add(Ui.Uyari("Alerji / hassasiyet: " + m.Metin("alerji_hassasiyet"), "uyari"));

            if (app.Kimlik.RolIzinli("resepsiyon"))
            {
                var eylemler = new List<UIElement>
                {
                    SrArayuz.KucukButon("Randevu ver", "ana", "takvim",
                        () => Gezgin.Sayfa("randevu-takvimi", new { v = "musteri", id })),
                    SrArayuz.KucukButon("Kasada aç", "ikincil", "para",
                        () => Gezgin.Sayfa("kasa", new { v = "musteri", id })),
                    SrArayuz.KucukButon("Hizmet kartı ekle", "ikincil", "damla",
                        () => { if (Gezgin.YeniKayit("hizmet_karti", new { musteri_id = id }) != null) Yenile(); })
                };
                // The collection button pre-fills tutar with the balance read when the panel was
                // built. The new record's return value decides whether to redraw.
                if (bakiye > 0)
                    eylemler.Add(SrArayuz.KucukButon("Açık hesap tahsilatı", "basari", "cuzdan",
                        () => { if (Gezgin.YeniKayit("kasa_hareket",
                            new { kategori = "acik_hesap_tahsilat", musteri_id = id, tutar = bakiye }) != null) Yenile(); }));
                // The WhatsApp button appears only when the converted number has at least 11
                // characters; shorter or empty results hide it.
                string wa = Tr.TelefonUluslararasi(m.Metin("telefon"));
                if (wa.Length >= 11)
                    eylemler.Add(SrArayuz.KucukButon("WhatsApp yaz", "hayalet", "whatsapp",
                        () => Ileti.Baglanti("https://wa.me/" + wa)));
                // The list always holds at least three buttons here, which is why the result of
                // Dugmeler is used with the null-forgiving operator.
                icerik.Children.Add(SrArayuz.Dugmeler(eylemler)!);
            }
            // sol collects the summary section first, then optionally the packages and the
            // history.
            var sol = Ui.Dikey(16, Ui.Bolum("Özet", icerik));

            // Açık paketler — alt sekmeye gerek kalmadan özet kartında.
            var paketler = app.Listele("musteri_paket",
                new Kosul { ["musteri_id"] = id, ["durum"] = new[] { "aktif", "donduruldu", "suresi_doldu" } }, "satis_tarihi DESC");
            if (paketler.Count > 0)
            {
                var satirlar = paketler.Select(p =>
                {
                    // The Math.Max(1, …) guard keeps the percentage from dividing by zero. For
                    // example, 3 used of 10 gives 30, and with 0 total the percentage is used ×
                    // 100.
                    long toplam = Math.Max(1, p.Tam("toplam_seans"));
                    long pid = p.Id;
                    return new object[]
                    {
                        SrArayuz.IkiSatir(Sr.Ad(app, "paket_tanim", p["paket_tanim_id"]),
                            p.Metin("paket_no") + (p.Bos("son_kullanma_tarihi") ? "" : " · son kullanma " + Tr.TarihBicim(p["son_kullanma_tarihi"])),
                            false, () => Gezgin.Ac("musteri_paket", pid)),
                        SrArayuz.CubukYuzde(p.Tam("kullanilan_seans") * 100m / toplam, "mavi",
                            p.Tam("kullanilan_seans") + " / " + p.Tam("toplam_seans"), 60),
                        p.Ondalik("kalan_borc") > 0 ? SrArayuz.Eksi(Tr.ParaBicim(p["kalan_borc"])) : (object)Tr.ParaBicim(0m),
                        SrArayuz.SecimRozeti(app, "musteri_paket", "durum", p["durum"])
                    };
                }).ToList();
                var tablo = Ui.Tablo(new[]
                {
                    new TabloSutunu("Paket", false, "*"), new TabloSutunu("Kullanım"),
                    new TabloSutunu("Kalan borç", true), new TabloSutunu("Durum")
                }, satirlar);
                sol.Children.Add(Ui.Bolum("Aktif paketler", tablo));
            }

            // Hizmet geçmişi: kapanmış adisyon kalemleri + hizmet kartları.
            var gecmis = new List<(string Tarih, UIElement Tur, UIElement Ozet, string Tutar)>();
            // Takes up to 40 items from closed bills of this customer, newest bill time first. The
            // bill time and number are included, and the bill id is aliased as aid.
            foreach (var k in app.Db.Satirlar(
                "SELECT k.*, a.`tarih_saat`, a.`adisyon_no`, a.`id` AS aid FROM `adisyon_kalem` k "
                + "JOIN `adisyon` a ON a.`id` = k.`adisyon_id` WHERE a.`musteri_id` = ? AND a.`durum` = 'kapandi' "
                + "ORDER BY a.`tarih_saat` DESC LIMIT 40", id))
            {
                string ktur = k.Metin("kalem_turu");
                // The label depends on kalem_turu; any type not listed, including a plain service,
                // falls back to the service name.
                string kalem = ktur switch
                {
                    "urun" => Sr.Ad(app, "urun", k["urun_id"]),
                    "paket_satisi" => "Paket satışı: " + Sr.Ad(app, "paket_tanim", k["paket_tanim_id"]),
                    "paket_seansi" => Sr.Ad(app, "hizmet", k["hizmet_id"]) + " (paket seansı)",
                    _ => Sr.Ad(app, "hizmet", k["hizmet_id"])
                };
                // A second staff member is appended only when personel2_id is positive.
                string uyg = Sr.Ad(app, "personel", k["personel_id"], "ad_soyad") + (k.Tam("personel2_id") > 0 ? " + " + Sr.Ad(app, "personel", k["personel2_id"], "ad_soyad") : "");
                long aid = k.Tam("aid");
                // The badge text and colour come from lookup tables, falling back to an empty
                // label and "gri" for an unknown type.
                gecmis.Add((k.Metin("tarih_saat"), Ui.Rozet(Sr.KalemTuru.TryGetValue(ktur, out var ktAd) ? ktAd : "", Sr.KalemTuruRenk.TryGetValue(ktur, out var ktRenk) ? ktRenk : "gri", true),
                    SrArayuz.IkiSatir(kalem, (uyg.Trim() is var t && t != "" ? t + " · " : "") + k.Metin("adisyon_no"), false,
                        () => Gezgin.Ac("adisyon", aid)), Tr.ParaBicim(k["tutar"])));
            }
            // At most 30 service cards are read, newest first. They are merged with the bill items
            // into one list.
            foreach (var hizmetKarti in app.Listele("hizmet_karti", new Kosul { ["musteri_id"] = id }, "tarih DESC", 30))
            {
                // The optional details become null when their field is empty and are then dropped
                // by the Where filter, so only filled fields are joined.
                var parca = new List<string>
                {
                    Sr.DoluMu(hizmetKarti["boya_marka"]), hizmetKarti.Bos("renk_kodu") ? null : "Renk: " + hizmetKarti.Metin("renk_kodu"),
                    hizmetKarti.Bos("oksidan") ? null : "Oksidan " + app.Goster("hizmet_karti", "oksidan", hizmetKarti["oksidan"]),
                    hizmetKarti.Bos("karisim_orani") ? null : "Karışım " + hizmetKarti.Metin("karisim_orani"),
                    hizmetKarti.Bos("bekleme_dk") ? null : hizmetKarti.Tam("bekleme_dk") + " dk bekleme",
                    hizmetKarti.Bos("yama_testi_sonucu") ? null : "Yama testi: " + app.Goster("hizmet_karti", "yama_testi_sonucu", hizmetKarti["yama_testi_sonucu"])
                }.Where(s => !string.IsNullOrEmpty(s)).ToList();
                long kid = hizmetKarti.Id;
                // Trimming spaces and '·' removes a dangling separator when the staff name is
                // empty but a result is present.
                string hizOzet = (Sr.Ad(app, "personel", hizmetKarti["personel_id"], "ad_soyad") + (hizmetKarti.Bos("sonuc") ? "" : " · " + Tr.Kisalt(hizmetKarti.Metin("sonuc"), 80))).Trim(' ', '·');
                // A card has only a date, so a fixed end-of-day time is appended to give it a time
                // part like the bill timestamps. In the descending ordinal sort it then ranks
                // above bill items of the same date that use that layout.
                gecmis.Add((hizmetKarti.Metin("tarih") + " 23:59:59", SrArayuz.SecimRozeti(app, "hizmet_karti", "tur", hizmetKarti["tur"]),
                    SrArayuz.IkiSatir(parca.Count > 0 ? string.Join(" · ", parca) : "Hizmet kartı", hizOzet, false,
                        () => Gezgin.Ac("hizmet_karti", kid)), ""));
            }
            // The combined list of up to 70 entries is sorted by the timestamp text and cut to 30.
            // The date cell uses the first 10 characters when the value is long enough.
            var satirlarGecmis = gecmis.OrderByDescending(o => o.Tarih, StringComparer.Ordinal).Take(30).Select(o => new object[]
            {
                Ui.Yazi(Tr.TarihBicim(o.Tarih.Length >= 10 ? o.Tarih.Substring(0, 10) : o.Tarih), true, 12), o.Tur, o.Ozet, o.Tutar
            }).ToList();
            var yazdirDugmesi = SrArayuz.KucukButon("Yazdır", "hayalet", "yazdir", () => Gezgin.Yazdir("musteri", id, "hizmet-gecmisi"));
            var gecmisKutu = Ui.Dikey(8,
                Ui.Tablo(new[] { new TabloSutunu("Tarih"), new TabloSutunu("Tür"),
                    new TabloSutunu("Ayrıntı", false, "*"), new TabloSutunu("Tutar", true) }, satirlarGecmis,
                    bosIleti: "Henüz hizmet geçmişi yok."),
                yazdirDugmesi);
            sol.Children.Add(Ui.Bolum("Hizmet geçmişi (zaman çizelgesi)", gecmisKutu));
            return sol;
        }

        /// <summary>Personel detayı: prim özeti ve yakın takvim (bu ay + önümüzdeki 7 gün).</summary>
        public static UIElement PersonelDetay(Kayit p, Uygulama app)
        {
            long id = p.Id;
            // Both the commission and utilisation figures cover the current month up to today.
            string bas = Tr.AyBasi();
            string son = Tr.Bugun();
            var prim = Sr.PrimHesapla(app, id, bas, son);
            var doluluk = Sr.Doluluk(app, p, bas, son);
            var icerik = Ui.Dikey(10, Ui.Izgara(new[]
            {
                Ui.Istatistik("Bu ay müşteri", prim.MusteriSayisi.ToString(SrArayuz.Inv), "kullanicilar", "mavi",
                    prim.Uygulama + " uygulama"),
                Ui.Istatistik("Bu ay ciro (net)", Tr.ParaBicim(prim.Ciro), "grafik", "mor"),
                Ui.Istatistik("Tahmini prim", Tr.ParaBicim(prim.PrimToplam), "para", "yesil",
                    "Bahşiş " + Tr.ParaBicim(prim.BahsisToplami)),
                Ui.Istatistik("Doluluk (gerçekleşen)", "%" + Tr.SayiKisa(doluluk.Yuzde, 1), "saat", "turuncu")
            }, 2, 10));
            // The hygiene-certificate warning is skipped for the resepsiyon title. It is shown
            // when either the certificate number or the date is empty.
            if (p.Metin("unvan") != "resepsiyon")
            {
                if (p.Bos("hijyen_belge_no") || p.Bos("hijyen_belge_tarihi"))
                    icerik.Children.Add(Ui.Uyari("Hijyen eğitimi belgesi bilgisi eksik. Güzellik salonu çalışanları için hijyen eğitim belgesi zorunludur.", "uyari"));
            }
            // The break is added to the header only when both MolaBas and MolaBit have values.
            var mesai = Sr.MesaiHesapla(app, p);
            icerik.Children.Add(SrArayuz.KucukBaslik(
                "Önümüzdeki 7 gün · mesai " + Sr.SaatYaz(mesai.Bas) + "–" + Sr.SaatYaz(mesai.Bit)
                + (mesai.MolaBas is int mb && mesai.MolaBit is int me ? " · mola " + Sr.SaatYaz(mb) + "–" + Sr.SaatYaz(me) : "")));
            var kart = new List<UIElement>();
            // One card is built for each d from 0 to 6; each iteration runs its own status lookup
            // and count query.
            for (int d = 0; d < 7; d++)
            {
                string t = Sr.GunSonra(d);
                // A non-null value replaces the appointment count on the card, and the card is
                // shown grey.
                string izin = Sr.PersonelGunDurumu(app, p, t);
                // DISTINCT prevents an appointment with several items for the same staff member
                // from being counted more than once. Only the listed live and completed states are
                // counted.
                long randevu = app.Db.DegerTam(
                    "SELECT COUNT(DISTINCT r.`id`) FROM `randevu` r JOIN `randevu_kalem` rk ON rk.`randevu_id` = r.`id` "
                    + "WHERE rk.`personel_id` = ? AND r.`tarih` = ? AND r.`durum` IN ('talep','onayli','geldi','islemde','tamamlandi')",
                    id, t);
                var gunIcerigi = new StackPanel();
                gunIcerigi.Children.Add(Ui.Yazi(Sr.GunAdiBul(t), false, 12.0, true));
                gunIcerigi.Children.Add(Ui.Yazi(Tr.TarihBicim(t), true, 11));
                var durumYazi = Ui.Yazi(izin != null ? Sr.IlkBuyuk(izin) : randevu + " randevu",
                    izin != null, 11.5, false, true);
                durumYazi.Margin = new Thickness(0, 3, 0, 0);
                gunIcerigi.Children.Add(durumYazi);
                // The card colour is grey for a non-null day status, blue when there is at least
                // one appointment, and green when there are none.
                kart.Add(izin != null
                    ? SrArayuz.RenkliKutu("gri", gunIcerigi, new Thickness(8, 6, 8, 6))
                    : SrArayuz.RenkliKutu(randevu > 0 ? "mavi" : "yesil", gunIcerigi, new Thickness(8, 6, 8, 6)));
            }
            icerik.Children.Add(Ui.Izgara(kart, 4, 6));
            if (app.Kimlik.RolIzinli("muhasebe"))
                icerik.Children.Add(SrArayuz.KucukButon("Prim hesaplama", "ikincil", "hesap",
                    () => Gezgin.Sayfa("prim", new { personel = id })));
            return Ui.Bolum("Bu ay ve yakın takvim", icerik);
        }

        /// <summary>Adisyon detayı: durum akışı zaten alanlardadır; burada kasa ve
        /// prim dağılımı özeti var.</summary>
        public static UIElement AdisyonDetay(Kayit a, Uygulama app)
        {
            long id = a.Id;
            var icerik = Ui.Dikey(10);
            // For an open bill, the notice explains that cash, stock and package records are
            // created at closing, and a shortcut button is offered for resepsiyon.
            if (a.Metin("durum") == "acik")
            {
                icerik.Children.Add(Ui.Uyari("Adisyon açık. Ödemeyi Hızlı kasadan alıp kapatın; kapanışta kasa, stok ve paket kayıtları oluşur.", "uyari"));
                if (app.Kimlik.RolIzinli("resepsiyon"))
                    icerik.Children.Add(Ui.Buton("Hızlı kasada aç", "ana", "para",
                        () => Gezgin.Sayfa("kasa", new { adisyon = id })));
            }

            // Cash rows linked to this bill, oldest first. The headed table is added only when at
            // least one row exists.
            var kasa = app.Listele("kasa_hareket", new Kosul { ["adisyon_id"] = id }, "tarih_saat ASC");
            var satirlarKasa = kasa.Select(k => new object[]
            {
                Ui.Yazi(Tr.TarihSaatBicim(k["tarih_saat"]), false, 12),
                SrArayuz.IkiSatir(Sr.KasaKategoriAdi(k.Metin("kategori")),
                    Sr.Odeme.TryGetValue(k.Metin("odeme_yontemi"), out var o) ? o : "", false, null),
                Tr.ParaBicim(k["tutar"])
            }).ToList();
            if (satirlarKasa.Count > 0)
            {
                icerik.Children.Add(SrArayuz.KucukBaslik("Kasa hareketleri"));
                icerik.Children.Add(Ui.Tablo(new[] { new TabloSutunu("Tarih"), new TabloSutunu("Kategori · yöntem", false, "*"), new TabloSutunu("Tutar", true) }, satirlarKasa));
            }

            // The commission split is shown only to the muhasebe role.
            if (app.Kimlik.RolIzinli("muhasebe"))
            {
                var prim = new List<object[]>();
                foreach (var k in app.Kalemler("adisyon", id))
                {
                    // Items with both commission amounts at zero are skipped, so the table lists
                    // only commission-bearing lines.
                    if (k.Ondalik("prim_tutari") == 0 && k.Ondalik("prim_tutari2") == 0) continue;
                    string ktur = k.Metin("kalem_turu");
                    // Product and package-sale items get their own names; every other type,
                    // including package sessions, is labelled with its service name.
                    string kalem = ktur == "urun" ? Sr.Ad(app, "urun", k["urun_id"])
                        : ktur == "paket_satisi" ? Sr.Ad(app, "paket_tanim", k["paket_tanim_id"])
                        : Sr.Ad(app, "hizmet", k["hizmet_id"]);
                    // The third column shows the helper's name, share and amount when personel2_id
                    // is positive, and a dash otherwise.
                    prim.Add(new object[]
                    {
                        SrArayuz.IkiSatir(kalem, "KDV hariç " + Tr.ParaBicim(k["kdv_haric"]), false, null),
                        SrArayuz.IkiSatir(Sr.Ad(app, "personel", k["personel_id"], "ad_soyad"), Tr.ParaBicim(k["prim_tutari"]), false, null),
                        k.Tam("personel2_id") > 0 ? SrArayuz.IkiSatir(Sr.Ad(app, "personel", k["personel2_id"], "ad_soyad") + " (%" + Tr.SayiKisa(k["personel2_pay"], 4) + ")", Tr.ParaBicim(k["prim_tutari2"])) : Ui.Yazi("—", true)
                    });
                }
                if (prim.Count > 0)
                {
                    icerik.Children.Add(SrArayuz.KucukBaslik("Prim dağılımı (KDV hariç tutar üzerinden)"));
                    icerik.Children.Add(Ui.Tablo(new[]
                    {
                        new TabloSutunu("Satır", false, "*"), new TabloSutunu("Uygulayan", false, "*"), new TabloSutunu("Yardımcı", false, "*")
                    }, prim));
                }
            }
            // Returns null when nothing was added, for example for a closed bill with no cash rows
            // and no visible commission lines; callers must accept a null panel.
            return icerik.Children.Count > 0 ? Ui.Bolum("Ödeme ve prim", icerik) : null;
        }

        /// <summary>Paket detayı: seans zaman çizelgesi ve ertelenmiş gelir.</summary>
        public static UIElement PaketDetay(Kayit p, Uygulama app)
        {
            long id = p.Id;
            // The definition may be missing, in which case the hint line is skipped.
            var tanim = Sr.Satir(app, "paket_tanim", p["paket_tanim_id"]);
            // Same division guard as in the customer package table: at least 1 is used as the
            // divisor.
            long toplam = Math.Max(1, p.Tam("toplam_seans"));
            var icerik = Ui.Dikey(10);
            icerik.Children.Add(SrArayuz.Cubuk(p.Tam("kullanilan_seans") * 100m / toplam, "mavi", 360));
            // Deferred revenue is remaining sessions times session value. For example, 4 remaining
            // at 250 gives 1000.
            icerik.Children.Add(SrArayuz.ZenginMetin("**" + p.Tam("kullanilan_seans") + "** / " + p.Tam("toplam_seans")
                + " seans kullanıldı · kalan **" + p.Tam("kalan_seans") + "** · ertelenmiş gelir **"
                + Tr.ParaBicim(p.Tam("kalan_seans") * p.Ondalik("seans_degeri")) + "**"));
            if (tanim != null)
                icerik.Children.Add(Ui.Ipucu(tanim.Tam("seans_sayisi") + " seans + " + tanim.Tam("hediye_seans")
                    + " hediye · seans aralığı " + tanim.Tam("seans_araligi_gun") + " gün · geçerlilik "
                    + tanim.Tam("gecerlilik_gun") + " gün · dondurma hakkı " + tanim.Tam("dondurma_hakki_gun") + " gün"));
            // Sessions are listed in seans_no order, and each row links to its own record.
            var satirlar = app.Listele("paket_seans", new Kosul { ["musteri_paket_id"] = id }, "seans_no ASC")
                .Select(s =>
                {
                    long sid = s.Id;
                    return new object[]
                    {
                        SrArayuz.Baglanti(s.Tam("seans_no").ToString(SrArayuz.Inv), () => Gezgin.Ac("paket_seans", sid)),
                        SrArayuz.IkiSatir(Tr.TarihBicim(s["tarih"]), Sr.Ad(app, "personel", s["personel_id"], "ad_soyad")),
                        SrArayuz.IkiSatir(app.Goster("paket_seans", "bolge", s["bolge"]) is var bo && bo != "" ? bo : "—",
                            Sr.Ad(app, "cihaz", s["cihaz_id"])),
                        s["atis_sayisi"] == null ? ""
                            : Tr.SayiBicim(s["atis_sayisi"], 0) + (s["enerji_joule"] == null ? "" : " · " + Tr.SayiKisa(s["enerji_joule"], 1) + " J/cm²")
                    };
                }).ToList();
            icerik.Children.Add(Ui.Tablo(new[]
            {
                new TabloSutunu("#"), new TabloSutunu("Tarih · uygulayan", false, "*"),
                new TabloSutunu("Bölge · cihaz", false, "*"), new TabloSutunu("Atış", true)
            }, satirlar, bosIleti: "Henüz seans düşülmedi."));

            // Eylemler: seans kaydı, taksit tahsilatı, WhatsApp mesajı.
            var pEylem = new List<UIElement>();
            // New session entries are allowed only for active packages and need write permission
            // on paket_seans.
            if (p.Metin("durum") == "aktif" && app.Kimlik.Izin("paket_seans", "yaz"))
                pEylem.Add(SrArayuz.KucukButon("Seans kaydı (lazer seans kartı)", "ana", "simsek",
                    () => { if (Gezgin.YeniKayit("paket_seans", new { musteri_paket_id = id }) != null) Yenile(); }));
            // The installment button appears only while debt remains and the user may write
            // kasa_hareket. The debt and ids are captured at build time to pre-fill the new
            // record.
            if (p.Ondalik("kalan_borc") > 0 && app.Kimlik.Izin("kasa_hareket", "yaz"))
            {
                long musteri = p.Tam("musteri_id");
                decimal borc = p.Ondalik("kalan_borc");
                pEylem.Add(SrArayuz.KucukButon("Taksit tahsilatı", "basari", "cuzdan",
                    () => { if (Gezgin.YeniKayit("kasa_hareket",
                        new { kategori = "acik_hesap_tahsilat", musteri_id = musteri, musteri_paket_id = id, tutar = borc }) != null) Yenile(); }));
            }
            // An active package with at most one session left gets the paket_bitiyor template.
            // Other active packages and finished ones get paket_seans.
            if (p.Metin("durum") is "aktif" or "bitti")
                pEylem.Add(SrArayuz.WaDugme(app,
                    p.Metin("durum") == "aktif" && p.Tam("kalan_seans") <= 1 ? "paket_bitiyor" : "paket_seans",
                    new MesajHedefi(MusteriPaketId: id), "WhatsApp mesajı", Yenile));
            var pEylemKutu = SrArayuz.Dugmeler(pEylem);
            if (pEylemKutu != null) icerik.Children.Add(pEylemKutu);

            return Ui.Bolum("Seans takibi", icerik);
        }

        /// <summary>Gün sonu detayı: o günün kasa özeti ve eşik durumu.</summary>
        public static UIElement GunsonuDetay(Kayit g, Uygulama app)
        {
            string tarih = g.Metin("tarih");
            // Rows are produced per direction, with all giris categories before all cikis
            // categories, and each carries a coloured direction badge.
            var ozet = Sr.GunOzetiHesapla(app, tarih);
            var satirlar = new List<object[]>();
            foreach (string yon in new[] { "giris", "cikis" })
                foreach (var (kat, tutar) in ozet.Yon(yon))
                    satirlar.Add(new object[]
                    {
                        Ui.Rozet(yon == "giris" ? "Giriş" : "Çıkış", yon == "giris" ? "yesil" : "kirmizi"),
                        Sr.KasaKategoriAdi(kat), Tr.ParaBicim(tutar)
                    });
            // The allowed cash difference comes from the sector setting and defaults to 50.
            decimal esik = app.SektorAyarOndalik("kasa_fark_esigi", 50);
            var icerik = Ui.Dikey(10);
            // The warning is shown only once the day is no longer open and the absolute difference
            // exceeds the threshold. For example, -75 against 50 warns, but -50 does not. An
            // approved day gets the milder "bilgi" style.
            if (g.Metin("durum") != "acik" && Math.Abs(g.Ondalik("fark")) > esik)
                icerik.Children.Add(Ui.Uyari("Kasa farkı " + Tr.ParaBicim(g["fark"]) + " eşiği ("
                    + Tr.ParaBicim(esik) + ") aşıyor" + (g.Metin("durum") == "onaylandi" ? "; yönetici onayladı." : "; yönetici onayı bekleniyor."),
                    g.Metin("durum") == "onaylandi" ? "bilgi" : "uyari"));
            icerik.Children.Add(Ui.Tablo(new[]
            {
                new TabloSutunu("Yön"), new TabloSutunu("Kategori", false, "*"), new TabloSutunu("Tutar", true)
            }, satirlar, bosIleti: "Bu gün kasa hareketi yok."));
            // The list filter uses the same date for both start and end, limiting it to that
            // single day.
            icerik.Children.Add(SrArayuz.KucukButon("Günün kasa hareketleri", "hayalet", "liste",
                () => Gezgin.Liste("kasa_hareket", new Dictionary<string, object> { ["tarih_saat__bas"] = tarih, ["tarih_saat__bit"] = tarih })));
            return Ui.Bolum("Kategori dökümü", icerik);
        }

        /// <summary>Hakediş detayı: dönemin prim satırları.</summary>
        public static UIElement HakedisDetay(Kayit h, Uygulama app)
        {
            // The breakdown is recomputed from current data for the stored period, so it can
            // differ from the frozen amounts of a non-draft record, as the notice says.
            var prim = Sr.PrimHesapla(app, h.Tam("personel_id"), h.Metin("donem_baslangic"), h.Metin("donem_bitis"));
            var satirlar = prim.Satirlar.Select(k => new object[]
            {
                SrArayuz.IkiSatir(k.AdisyonNo, Tr.TarihBicim(k.Tarih.Length >= 10 ? k.Tarih.Substring(0, 10) : k.Tarih),
                    false, () => Gezgin.Ac("adisyon", k.AdisyonId)),
                SrArayuz.IkiSatir((Sr.KalemTuru.TryGetValue(k.Tur, out var ad) ? ad : k.Tur) + " · " + Sr.PrimSatirAdi(app, k),
                    k.Rol + " · KDV hariç " + Tr.ParaBicim(k.KdvHaric)),
                SrArayuz.Kalin(Tr.ParaBicim(k.Prim), null)
            }).ToList();
            var icerik = Ui.Dikey(10);
            if (h.Metin("durum") != "taslak")
                icerik.Children.Add(Ui.Uyari("Hakediş " + (h.Metin("durum") == "odendi" ? "ödendi" : "onaylandı")
                    + "; tutarlar dondurulmuştur. Aşağıdaki döküm güncel veriden hesaplanır.", "bilgi"));
            // The total row, taken from PrimToplam, is added only when there is at least one row;
            // an empty period shows the empty-table message instead.
            icerik.Children.Add(Ui.Tablo(new[]
            {
                new TabloSutunu("Adisyon"), new TabloSutunu("Satır", false, "*"), new TabloSutunu("Prim", true)
            }, satirlar, toplam: satirlar.Count > 0 ? new object[] { null, SrArayuz.Kalin("Toplam", null), SrArayuz.Kalin(Tr.ParaBicim(prim.PrimToplam), null) } : null,
                bosIleti: "Dönemde prim doğuran satış yok."));
            return Ui.Bolum("Prim dökümü (adisyon satırları)", icerik);
        }

        /// <summary>Cihaz detayı: başlık ömrü yüzdesi ve son seanslar.</summary>
        public static UIElement CihazDetay(Kayit c, Uygulama app)
        {
            decimal yuzde = c.Ondalik("baslik_kalan_yuzde");
            var icerik = Ui.Dikey(10);
            // Colour bands for remaining head life: below 10 is red, below 25 is orange, otherwise
            // green. For example, 18 gives orange.
            icerik.Children.Add(SrArayuz.Cubuk(yuzde, yuzde < 10 ? "kirmizi" : yuzde < 25 ? "turuncu" : "yesil", 360));
            // Shots used on the current head are the total shots minus the count recorded at the
            // last head change.
            icerik.Children.Add(SrArayuz.ZenginMetin("Başlık kalan ömür **%" + Tr.SayiKisa(yuzde, 1) + "** · başlıkta kullanılan "
                + Tr.SayiBicim(c.Tam("toplam_atis") - c.Tam("baslik_degisim_atis"), 0) + " / " + Tr.SayiBicim(c["baslik_atis_omru"], 0) + " atış"));
            // The reporting hint is shown for every device type except cilt_bakim and diger.
            if (c.Metin("cihaz_turu") is not ("cilt_bakim" or "diger"))
                icerik.Children.Add(Ui.Ipucu(
                    "Epilasyon cihazları her yıl Aralık sonu itibarıyla, yeni alınan cihaz ise alıştan sonra 10 iş günü içinde sorumlu müdür tarafından bildirilir. Bildirimi yaptıktan sonra «Son bildirim tarihi» alanını güncelleyin; sonraki tarih otomatik hesaplanır."));
            // The ten most recent sessions recorded with this device, newest first.
            var seanslar = app.Listele("paket_seans", new Kosul { ["cihaz_id"] = c.Id }, "tarih DESC", 10)
                .Select(s =>
                {
                    long sid = s.Id;
                    return new object[]
                    {
                        Tr.TarihBicim(s["tarih"]),
                        SrArayuz.Baglanti(app.GorunumAdi("paket_seans", s), () => Gezgin.Ac("paket_seans", sid)),
                        Tr.SayiBicim(s["atis_sayisi"], 0),
                        s["enerji_joule"] == null ? "" : Tr.SayiKisa(s["enerji_joule"], 1)
                    };
                }).ToList();
            icerik.Children.Add(Ui.Tablo(new[]
            {
                new TabloSutunu("Tarih"), new TabloSutunu("Seans", false, "*"),
                new TabloSutunu("Atış", true), new TabloSutunu("J/cm²", true)
            }, seanslar, bosIleti: "Bu cihazla seans kaydı yok."));
            return Ui.Bolum("Başlık ömrü ve son seanslar", icerik);
        }
    }
}
