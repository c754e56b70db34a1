/*
 * Defines the hair, barber and beauty salon sector for the host interface. It sets the brand data
 * and the form labels, then registers the sector's behaviour on a Davranis object, grouped by
 * table. That behaviour covers save, delete and form hooks, list filters, row colours, virtual
 * fields and defaults, plus dashboard panels, reports, documents, pages, demo data and tests. The
 * registered lambdas pass the record and the app straight on to the static Sr, SrDetaylar, SrPano,
 * SrRaporlar and SrBelgeler helpers. EkranSenaryolari queries the live data to decide which page
 * scenarios to offer.
 */
using System.Collections.Generic;
using System.Linq;
using CY.Veri;
using CY.Arayuz;
using CY.Belge;

namespace SalonRitim
{
    /// <summary>Sekt\u00f6r eklentisi \u2014 kuaf\u00f6r, berber, g\u00fczellik salon\u0131.</summary>
    public sealed class SalonRitimSektoru : ArayuzSektoru
    {
        /// <summary>
        /// Built once per instance by a getter-only auto-property initializer. Each GirisMaddeleri
        /// entry holds a short key before the pipe and the display text after it, so new entries
        /// should keep that shape.
        /// </summary>
        public override Marka Marka { get; } = new Marka
        {
            Ad = "SalonRitim",
            AsciiAd = "SalonRitim",
            UrunKodu = "SR",
            Sektor = "Kuaf\u00f6r, Berber ve G\u00fczellik Salonlar\u0131",
            Slogan = "Randevu, s\u0131ra, kasa ve paket seans tek ekranda",
            Renk = "#9d174d",
            Ikon = "makas",
            Surum = "1.0.0",
            GirisMaddeleri = new[]
            {
                "takvim|Personel s\u00fctunlu randevu takvimi, s\u00fcr\u00fckle-b\u0131rak ve en yak\u0131n bo\u015f yer",
                "saat|Berber s\u0131ra ekran\u0131: usta baz\u0131nda tahmini bekleme ve TV g\u00f6r\u00fcn\u00fcm\u00fc",
                "para|H\u0131zl\u0131 kasa, \u00e7oklu \u00f6deme, kapora mahsubu ve g\u00fcn sonu say\u0131m\u0131",
                "katman|Paket seans, lazer seans kart\u0131 ve usta\u2013\u00e7\u0131rak prim hakedi\u015fi",
                "whatsapp|WhatsApp hat\u0131rlatma, ak\u0131ll\u0131 kapora ve geri kazan\u0131m listeleri"
            }
        };

        public override string GirisBasligi => "Randevudan kasaya, salonunuzun ritmi tek ekranda.";

        public override string FirmaEtiketi => "Salon";
        /// <summary>
        /// The sample text shown for the salon name repeats DemoFirmaAdi with a prefix, so the two
        /// should be changed together.
        /// </summary>
        public override string FirmaOrnegi => "\u00d6rn. Lavinya Kuaf\u00f6r & G\u00fczellik";
        public override string DemoFirmaAdi => "Lavinya Kuaf\u00f6r & G\u00fczellik";

        /// <summary>
        /// Registration only; the lambdas capture no locals, because every one takes what it needs
        /// (record, old record, app, lines or id) as parameters.
        /// </summary>
        public override void Davranislar(Davranis d)
        {
            // 1) M\u00dc\u015eTER\u0130 \u2014 sanal bakiye alan\u0131, kara liste ve no-show vurgusu
            d.Sanal("musteri", "bakiye", (k, app) => Sr.MusteriBakiye(app, k.Id));
            // Blacklisting wins over no-shows: kara_liste true gives "kirmizi" even with 5
            // no-shows; otherwise no_show_sayisi 2 gives "sari" and 1 gives null, the default
            // colour.
            d.SatirRengi("musteri", (k, app) => k.Bool("kara_liste") ? "kirmizi" : (k.Tam("no_show_sayisi") >= 2 ? "sari" : null));
            // The save hook drops the line items (kalemler) and hands on only the new record, the
            // old record and the app.
            d.KaydetOnce("musteri", (m, eski, app, kalemler) => Sr.MusteriOnce(m, eski, app));
            d.DetayEk("musteri", (k, app) => SrDetaylar.MusteriDetay(k, app));

            // 2) PERSONEL \u2014 bug\u00fcnk\u00fc \u00f6zet ve sat\u0131r rengi
            d.Sanal("personel", "bugun", (k, app) => Sr.PersonelBugun(app, k));
            // PersonelRengi is given only the record, so staff colouring cannot depend on other
            // tables through this call.
            d.SatirRengi("personel", (k, app) => Sr.PersonelRengi(k));
            d.KaydetOnce("personel", (p, eski, app, kalemler) => Sr.PersonelOnce(p, eski, app));
            d.DetayEk("personel", (k, app) => SrDetaylar.PersonelDetay(k, app));
            // The list condition goes through BosIseNull so that the list filter receives an empty
            // condition instead of null when ListeKosulu returns nothing. This applies to every
            // ListeKosul registration here.
            d.ListeKosul("personel", app => Sr.BosIseNull(Sr.ListeKosulu(app, "id")));

            // 3) H\u0130ZMET \u2014 KDV \u00f6nerilir; pasif kay\u0131tlar gri
            d.Varsayilan("hizmet", "kdv_orani", app => app.SektorAyar("kdv_orani", 20));
            d.SatirRengi("hizmet", (k, app) => k.Bool("aktif") ? null : "gri");

            // 4) RANDEVU
            d.KaydetOnce("randevu", (r, eski, app, kalemler) => Sr.RandevuOnce(r, eski, app, kalemler));
            // Unlike the before-save hook on the line above, the after-save hook for appointments
            // is not given the line items.
            d.KaydetSonra("randevu", (r, eski, app, kalemler) => Sr.RandevuSonra(r, eski, app));
            d.SilOnce("randevu", (r, app) => Sr.RandevuSilOnce(r, app));
            // The form hook also receives the id being opened, which lets RandevuFormOnce tell a
            // new form from an existing record.
            d.FormOnce("randevu", (r, app, id) => Sr.RandevuFormOnce(r, app, id));
            d.DetayEk("randevu", (k, app) => SrDetaylar.RandevuDetay(k, app));
            // RandevuListeKosulu takes only the app, while the staff filter passes the column "id"
            // and the session and bonus filters pass "personel_id", each naming the column that
            // holds the staff key in that table.
            d.ListeKosul("randevu", app => Sr.BosIseNull(Sr.RandevuListeKosulu(app)));
            d.SatirRengi("randevu", (k, app) => Sr.RandevuRengi(k));
            // Action 1 on appointments is allowed unless durum is "iptal", "gelmedi" or "talep";
            // "onayli" passes, and so does any other value, including an empty one.
            d.IslemKosulu("randevu", 1, (k, app) => { var durum = k.Metin("durum"); return durum != "iptal" && durum != "gelmedi" && durum != "talep"; });

            // 5) ADISYON \u2014 i\u015flem yaln\u0131z a\u00e7\u0131k adisyonda
            d.KaydetOnce("adisyon", (a, eski, app, kalemler) => Sr.AdisyonOnce(a, eski, app, kalemler));
            d.KaydetSonra("adisyon", (a, eski, app, kalemler) => Sr.AdisyonSonra(a, eski, app));
            d.SilOnce("adisyon", (a, app) => Sr.AdisyonSilOnce(a, app));
            d.DetayEk("adisyon", (k, app) => SrDetaylar.AdisyonDetay(k, app));
            // Open bills show as "sari" and cancelled ones as "gri"; any other status keeps the
            // default colour.
            d.SatirRengi("adisyon", (k, app) => k.Metin("durum") == "acik" ? "sari" : (k.Metin("durum") == "iptal" ? "gri" : null));
            // Action 0 needs durum to be exactly "acik", so a closed or cancelled bill cannot use
            // it.
            d.IslemKosulu("adisyon", 0, (k, app) => k.Metin("durum") == "acik");

            // 6) PAKET TAN\u0130M / M\u00dc\u015eTER\u0130 PAKET / SEANS
            d.Sanal("paket_tanim", "seans_basi", (k, app) => Sr.SeansBasi(k));
            d.SatirRengi("musteri_paket", (k, app) => Sr.PaketRengi(k));
            d.KaydetOnce("musteri_paket", (k, eski, app, kalemler) => Sr.PaketOnce(k, eski, app));
            d.SilOnce("musteri_paket", (k, app) => Sr.PaketSilOnce(k, app));
            d.DetayEk("musteri_paket", (k, app) => SrDetaylar.PaketDetay(k, app));
            d.KaydetOnce("paket_seans", (s, eski, app, kalemler) => Sr.SeansOnce(s, eski, app));
            d.KaydetSonra("paket_seans", (s, eski, app, kalemler) => Sr.SeansSonra(s, eski, app));
            d.SilOnce("paket_seans", (s, app) => Sr.SeansSilOnce(s, app));
            // The after-delete hook reuses SeansSonra with null as the old record, so SeansSonra
            // must accept a null eski and act on the deleted session alone.
            d.SilSonra("paket_seans", (s, app) => Sr.SeansSonra(s, null, app));
            d.FormOnce("paket_seans", (s, app, id) => Sr.SeansFormOnce(s, app, id));
            // Sessions are filtered on their personel_id column, the same as bonus statements
            // further down.
            d.ListeKosul("paket_seans", app => Sr.BosIseNull(Sr.ListeKosulu(app, "personel_id")));

            // 6b) H\u0130ZMET KARTI
            d.KaydetOnce("hizmet_karti", (k, eski, app, kalemler) => Sr.HizmetKartiOnce(k, eski, app));

            // 7) \u00dcR\u00dcN / STOK \u2014 kar marj\u0131 sanal alan
            d.Varsayilan("urun", "kdv_orani", app => app.SektorAyar("kdv_orani", 20));
            d.Sanal("urun", "marj", (k, app) => Sr.UrunMarji(k));
            d.SatirRengi("urun", (k, app) => Sr.UrunRengi(k));
            // UrunOnce is the only before-save hook here that is not given the app; it works from
            // the new and old product records alone.
            d.KaydetOnce("urun", (u, eski, app, kalemler) => Sr.UrunOnce(u, eski));
            d.KaydetOnce("stok_hareket", (s, eski, app, kalemler) => Sr.StokOnce(s, eski, app));
            d.KaydetSonra("stok_hareket", (s, eski, app, kalemler) => Sr.StokSonra(s, eski, app));
            d.SilOnce("stok_hareket", (s, app) => Sr.StokSilOnce(s, app));
            // After a stock movement is deleted, StokYenile is called with the urun_id read from
            // the deleted record itself, since no other record is at hand.
            d.SilSonra("stok_hareket", (s, app) => Sr.StokYenile(app, s.Tam("urun_id")));
            // Only "alis" movements get a colour ("yesil"); every other movement type keeps the
            // default.
            d.SatirRengi("stok_hareket", (k, app) => k.Metin("hareket_turu") == "alis" ? "yesil" : null);

            // 8) KASA HAREKET \u2014 \u00e7\u0131k\u0131\u015flar k\u0131rm\u0131z\u0131
            d.KaydetOnce("kasa_hareket", (k, eski, app, kalemler) => Sr.KasaOnce(k, eski, app));
            // Cash movements have hooks on both sides of save and both sides of delete, so logic
            // run after a save should have a matching step after a delete.
            d.KaydetSonra("kasa_hareket", (k, eski, app, kalemler) => Sr.KasaSonra(k, eski, app));
            d.SilOnce("kasa_hareket", (k, app) => Sr.KasaSilOnce(k, app));
            d.SilSonra("kasa_hareket", (k, app) => Sr.KasaSilSonra(k, app));
            // Only movements with yon "cikis" turn red.
            d.SatirRengi("kasa_hareket", (k, app) => k.Metin("yon") == "cikis" ? "kirmizi" : null);

            // 9) G\u00dcN SONU
            d.KaydetOnce("gun_sonu", (g, eski, app, kalemler) => Sr.GunsonuOnce(g, eski, app));
            // The delete check for a day-end record is given only the record, while the row colour
            // below also gets the app.
            d.SilOnce("gun_sonu", (g, app) => Sr.GunsonuSilOnce(g));
            d.DetayEk("gun_sonu", (k, app) => SrDetaylar.GunsonuDetay(k, app));
            d.SatirRengi("gun_sonu", (k, app) => Sr.GunsonuRengi(k, app));

            // 10) PR\u0130M HAKED\u0130\u015e\u0130 \u2014 d\u00f6nem varsay\u0131lanlar\u0131 ay s\u0131n\u0131rlar\u0131
            d.Varsayilan("prim_hakedis", "donem_baslangic", app => Tr.AyBasi());
            // Both period defaults are lambdas, so the month bounds from Tr.AyBasi and Tr.AySonu
            // are worked out each time a default is requested, not when Davranislar runs.
            d.Varsayilan("prim_hakedis", "donem_bitis", app => Tr.AySonu());
            d.KaydetOnce("prim_hakedis", (h, eski, app, kalemler) => Sr.HakedisOnce(h, eski, app));
            d.KaydetSonra("prim_hakedis", (h, eski, app, kalemler) => Sr.HakedisSonra(h, eski, app));
            // Like the day-end delete check, this one is given only the record.
            d.SilOnce("prim_hakedis", (h, app) => Sr.HakedisSilOnce(h));
            d.DetayEk("prim_hakedis", (k, app) => SrDetaylar.HakedisDetay(k, app));
            d.ListeKosul("prim_hakedis", app => Sr.BosIseNull(Sr.ListeKosulu(app, "personel_id")));

            // 11) MESAJ KAYDI
            d.KaydetOnce("mesaj_kaydi", (k, eski, app, kalemler) => Sr.MesajOnce(k, eski, app));
            d.KaydetSonra("mesaj_kaydi", (k, eski, app, kalemler) => Sr.MesajSonra(k, eski, app));
            // "atlandi" messages show grey and "hata" messages red; other statuses keep the
            // default colour.
            d.SatirRengi("mesaj_kaydi", (k, app) => k.Metin("durum") == "atlandi" ? "gri" : (k.Metin("durum") == "hata" ? "kirmizi" : null));

            // 11b) C\u0130HAZ
            d.SatirRengi("cihaz", (k, app) => Sr.CihazRengi(k));
            d.KaydetOnce("cihaz", (c, eski, app, kalemler) => Sr.CihazOnce(c, eski, app));
            d.DetayEk("cihaz", (k, app) => SrDetaylar.CihazDetay(k, app));

            // 12) PANO
            d.PanoOzel(6, app => SrPano.Bugun(app));
            // Each PanoOzel call binds a numbered dashboard slot to an SrPano builder, and each of
            // the numbers 6 to 9 is used once.
            d.PanoOzel(7, app => SrPano.Benim(app));
            d.PanoOzel(8, app => SrPano.Takip(app));
            d.PanoOzel(9, app => SrPano.Uyarilar(app));

            // 13) RAPORLAR
            d.Rapor("gunluk-kasa", (app, x) => SrRaporlar.GunlukKasa(app, x));
            d.Rapor("personel-performans", (app, x) => SrRaporlar.PersonelPerformans(app, x));
            d.Rapor("hizmet-ciro", (app, x) => SrRaporlar.HizmetCiro(app, x));
            d.Rapor("paket-bakiye", (app, x) => SrRaporlar.PaketBakiye(app, x));
            d.Rapor("kayip-musteri", (app, x) => SrRaporlar.KayipMusteri(app, x));
            d.Rapor("noshow-iptal", (app, x) => SrRaporlar.NoshowIptal(app, x));
            d.Rapor("earsiv", (app, x) => SrRaporlar.Earsiv(app, x));
            d.Rapor("fiyat-tarifesi", (app, x) => SrRaporlar.FiyatTarifesi(app, x));

            // 14) BELGELER
            d.BelgeKosulu("bilgi-fisi", (k, app) => k.Metin("durum") != "iptal");
            // Of the nine documents written below, only these two have a condition. The info slip
            // is allowed unless durum is "iptal", and the appointment confirmation only for
            // "onayli" or "talep".
            d.BelgeKosulu("randevu-onay", (k, app) => k.Metin("durum") == "onayli" || k.Metin("durum") == "talep");
            d.BelgeYaz("bilgi-fisi", (b, k, app) => SrBelgeler.BilgiFisi(b, k, app));
            d.BelgeYaz("randevu-onay", (b, k, app) => SrBelgeler.RandevuOnay(b, k, app));
            d.BelgeYaz("paket-sozlesmesi", (b, k, app) => SrBelgeler.PaketSozlesmesi(b, k, app));
            d.BelgeYaz("seans-karti", (b, k, app) => SrBelgeler.SeansKarti(b, k, app));
            d.BelgeYaz("kvkk-onam", (b, k, app) => SrBelgeler.KvkkOnam(b, k, app));
            d.BelgeYaz("onam-formu", (b, k, app) => SrBelgeler.OnamFormu(b, k, app));
            d.BelgeYaz("hizmet-gecmisi", (b, k, app) => SrBelgeler.HizmetGecmisi(b, k, app));
            d.BelgeYaz("gun-sonu-raporu", (b, k, app) => SrBelgeler.GunSonu(b, k, app));
            d.BelgeYaz("hakedis-dokumu", (b, k, app) => SrBelgeler.Hakedis(b, k, app));

            // 15) SAYFALAR
            d.Sayfa("randevu-takvimi", (app, x) => RandevuTakvimiSayfasi.Ciz(app, x));
            // These page keys are the ones EkranSenaryolari targets with an "s:" prefix, so
            // renaming a page means changing its scenarios too.
            d.Sayfa("sira", (app, x) => SiraSayfasi.Ciz(app, x));
            d.Sayfa("kasa", (app, x) => KasaSayfasi.Ciz(app, x));
            d.Sayfa("mesaj", (app, x) => MesajSayfasi.Ciz(app, x));
            d.Sayfa("prim", (app, x) => PrimSayfasi.Ciz(app, x));

            // Passed as a method group, so SrDemo.Yukle runs only when the demo loader invokes it.
            d.Demo(SrDemo.Yukle);
            // Unlike every other line here, this is a direct call that runs during Davranislar and
            // receives the same d.
            SrTestler.Kaydet(d);
        }

        /// <summary>Ekran senaryolar\u0131 \u2014 sayfalar\u0131n g\u00f6r\u00fcnt\u00fclenecek durumlar\u0131.</summary>
        public override IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app)
        {
            // The method is an iterator, so each query below runs only when enumeration gets that
            // far, and the number of scenarios depends on the data.
            yield return new EkranSenaryosu("sayfa-randevu-takvimi-hafta", "s:randevu-takvimi", new
            {
                gorunum = "hafta"
            });

            // Bug\u00fcnden sonraki ilk onayl\u0131 randevu.
            var randevu = app.Listele("randevu", new Kosul
            {
                ["tarih >"] = Tr.Bugun(),
                ["durum"] = "onayli",
                ["tur"] = "randevulu"
            }, "tarih ASC, baslangic_saati ASC", 1).FirstOrDefault();
            // The filter is a strict tarih > today, so today's appointments never qualify, and the
            // result is sorted by date and then start time before taking one row. If nothing
            // matches, the day-view scenario is skipped.
            if (randevu != null) yield return new EkranSenaryosu("sayfa-randevu-takvimi-gun",
                "s:randevu-takvimi", new { v = "randevu", id = randevu.Id });
            yield return new EkranSenaryosu("sayfa-sira-tv", "s:sira", new { tv = 1 });
            // The most recent open bill by tarih_saat is used; with no open bill, the bill
            // scenario is left out.
            var adisyon = app.Listele("adisyon", new Kosul { ["durum"] = "acik" }, "tarih_saat DESC", 1).FirstOrDefault();
            if (adisyon != null) yield return new EkranSenaryosu("sayfa-kasa-adisyon",
                "s:kasa", new { adisyon = adisyon.Id });
            // The day-end and message scenarios need no data, so they are always yielded.
            yield return new EkranSenaryosu("sayfa-kasa-gunsonu", "s:kasa", new { sekme = "gunsonu" });
            yield return new EkranSenaryosu("sayfa-mesaj-onay", "s:mesaj", new { sekme = "onay" });
            yield return new EkranSenaryosu("sayfa-mesaj-kayip", "s:mesaj", new { sekme = "kayip" });
            yield return new EkranSenaryosu("sayfa-mesaj-paket-bitiyor", "s:mesaj", new { sekme = "paket_bitiyor" });
            // The campaign scenario fills in the target and the message text itself, unlike the
            // other message scenarios, which set only sekme.
            yield return new EkranSenaryosu("sayfa-mesaj-kampanya", "s:mesaj", new
            {
                sekme = "kampanya",
                kampanya = "Kas\u0131m ay\u0131na \u00f6zel keratin bak\u0131m\u0131nda %20 indirim!"
            });
            yield return new EkranSenaryosu("sayfa-mesaj-iys", "s:mesaj", new { sekme = "iys" });
            // En \u00e7ok adisyon kalemi olan personel.
            var primPersonel = app.Db.DegerTam("SELECT `personel_id` FROM `adisyon_kalem` "
                + "GROUP BY `personel_id` ORDER BY COUNT(*) DESC LIMIT 1");
            // The query picks the personel_id that appears on the most bill lines. A result of 0
            // is treated as no staff member, and the bonus scenario is skipped.
            if (primPersonel != 0) yield return new EkranSenaryosu("sayfa-prim-personel",
                "s:prim", new { personel = primPersonel });
        }
    }
}
