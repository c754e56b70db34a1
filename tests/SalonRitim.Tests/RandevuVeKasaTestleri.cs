/*
 * Drives the salon's booking, walk-in queue, till, day-end and manual cash flows through
 * SrIslemler, KasaIslemleri and Uygulama.Kaydet, then reads back the stored rows to check the
 * figures the program derived. Each test opens its own empty database under a manager session
 * through Ortam.Yeni, so no test sees another's rows. The static helpers build staff, services,
 * customers, appointments and payment inputs with fixed defaults, and tests override single fields
 * through the optional extra record. Red asserts that an operation throws Hata with a given
 * fragment in its message. The queue test pins the program clock and restores it in a finally
 * block.
 */
using CY.Veri;
using SalonRitim;
using Xunit;
using static SalonRitim.Tests.Ortam;

namespace SalonRitim.Tests;

/// <summary>Booking, queue, till, day-end and cash movements through the program's own operations, each on a fresh database as manager.</summary>
public class RandevuVeKasaTestleri
{
    /// <summary>
    /// Each staff member works all seven days from 09:00 to 20:00 with a break from 13:00 to 13:30
    /// and appears on the queue screen. The break is what the move test runs into, and the queue
    /// test switches the screen flag off for one staff member through the extra record.
    /// </summary>
    static long Personel(Uygulama app, string ad, string kat = "sac_kesimi", Kayit? ek = null) => app.Kaydet("personel", Ek(new Kayit
    {
        ["ad_soyad"] = ad, ["unvan"] = "usta", ["aktif"] = 1, ["calisma_gunleri"] = "pzt,sal,car,per,cum,cmt,paz",
        ["mesai_baslangic"] = "09:00", ["mesai_bitis"] = "20:00", ["mola_baslangic"] = "13:00", ["mola_bitis"] = "13:30",
        ["yapabildigi_kategoriler"] = kat, ["sira_ekraninda"] = 1, ["prim_orani_hizmet"] = 10,
    }, ek), null, null, S);

    /// <summary>
    /// The buffer is set to 0, so an appointment's lines follow each other with no gap: a 30-minute
    /// Kesim at 10:00 lets the next line start at 10:30.
    /// </summary>
    static long Hizmet(Uygulama app, string ad, int sure, decimal fiyat, string kat = "sac_kesimi", Kayit? ek = null) => app.Kaydet("hizmet", Ek(new Kayit
    {
        ["ad"] = ad, ["kategori"] = kat, ["sure_dk"] = sure, ["tampon_dk"] = 0, ["fiyat"] = fiyat, ["kdv_orani"] = 20, ["aktif"] = 1,
    }, ek), null, null, S);

    /// <summary>
    /// The consent flag is set to 1 on every customer these tests create.
    /// </summary>
    static long Musteri(Uygulama app, string ad, string tel) =>
        app.Kaydet("musteri", new Kayit { ["ad_soyad"] = ad, ["telefon"] = tel, ["kvkk_acik_riza"] = 1 }, null, null, S);

    /// <summary>
    /// Each (service, staff) pair becomes one appointment line with no time given. The program sets
    /// each line's start itself, and the move test relies on those starts running back to back.
    /// </summary>
    static long Randevu(Uygulama app, long m, string tarih, string saat, Kayit? ek, params (long H, long P)[] satirlar) =>
        app.Kaydet("randevu", Ek(new Kayit { ["musteri_id"] = m, ["tarih"] = tarih, ["baslangic_saati"] = saat, ["durum"] = "onayli" }, ek),
            null, satirlar.Select(s => new Kayit { ["hizmet_id"] = s.H, ["personel_id"] = s.P }).ToList(), S);

    /// <summary>
    /// A staff id of 0 leaves the choice to the program, which the quick-booking and queue tests
    /// use to see which staff member is picked.
    /// </summary>
    static HizliRandevuGirdisi Hizli(string ad, string tel, long[] hizmetler, long pid, string tarih, string saat) =>
        new(0, ad, tel, "", hizmetler, pid, tarih, saat, false, 0, "");

    /// <summary>
    /// The payment input takes its arguments in a fixed order. The discount comes first and the
    /// "pay everything by" method comes last, so named arguments at call sites keep the amounts
    /// apart.
    /// </summary>
    static KasaOdemeGirdisi Odeme(decimal nakit, decimal kart = 0, decimal acik = 0, decimal bahsis = 0, long bahsisPid = 0, string hepsi = "", decimal indirim = 0) =>
        new(indirim, nakit, kart, 0, acik, bahsis, bahsisPid, "nakit", "okc", "", "", hepsi);

    /// <summary>
    /// Stamped with the current time, so on the day-end test these movements fall on today. The
    /// customer and package ids stay null unless given.
    /// </summary>
    static long Kasa(Uygulama app, string kat, decimal tutar, long? m = null, long? mp = null, string yontem = "nakit") => app.Kaydet("kasa_hareket", new Kayit
    {
        ["tarih_saat"] = Tr.Simdi(), ["kategori"] = kat, ["tutar"] = tutar, ["odeme_yontemi"] = yontem, ["musteri_id"] = m, ["musteri_paket_id"] = mp,
    }, null, null, S);

    /// <summary>
    /// A two-session package for 800 that is valid for 365 days. Both the till test and the
    /// open-account test build on these numbers.
    /// </summary>
    static long Paket(Uygulama app, long hizmet) => app.Kaydet("paket_tanim", new Kayit
    {
        ["ad"] = "Lazer 2", ["hizmet_id"] = hizmet, ["seans_sayisi"] = 2, ["fiyat"] = 800, ["gecerlilik_gun"] = 365, ["aktif"] = 1,
    }, null, null, S);

    /// <summary>
    /// The null-forgiving operator means a missing appointment shows up later as a
    /// NullReferenceException, not as an assertion failure.
    /// </summary>
    static Kayit R(Uygulama app, long id) => app.Bul("randevu", id)!;
    /// <summary>
    /// HataMesaji returns an empty string when no Hata is thrown, so Red fails both when the call
    /// succeeds and when the message lacks the fragment. Any other exception type escapes and fails
    /// the test directly.
    /// </summary>
    static void Red(string parca, Action eylem) => Assert.Contains(parca, Ortam.HataMesaji(eylem));

    // 1. quick booking

    [Fact]
    public void HizliRandevu_YeniMusteriIkiHizmet_CakismaReddedilir()
    {
        var app = Ortam.Yeni();
        var a = Personel(app, "A Usta", "sac_kesimi,boya_rofle");
        var b = Personel(app, "B Usta", "sac_kesimi,boya_rofle");
        var kesim = Hizmet(app, "Kesim", 30, 400m);
        var boya = Hizmet(app, "Boya", 45, 600m, "boya_rofle");
        var d = Gun(7);
        // The services add up to 30 + 45 = 75 minutes and 400 + 600 = 1000, which gives the
        // 10:00–11:15 slot asserted below.
        var id = SrIslemler.HizliRandevu(app, Hizli("Ali Veli", "0532 111 22 33", [kesim, boya], 0, d, "10:00"));
        var r = R(app, id);
        var m = app.Listele("musteri").Single();
        // The phone is stored without its spaces, which is why the later lookup by "05321112233"
        // finds this same customer.
        Assert.Equal(("Ali Veli", "05321112233"), (m.Metin("ad_soyad"), m.Metin("telefon")));
        Assert.Equal(m.Id, r.Tam("musteri_id"));
        Assert.StartsWith("R-", r.Metin("randevu_no"));
        Assert.Equal(("onayli", "10:00", "11:15", 75L, 1000m, "gerekmez"),
            (r.Metin("durum"), r.Metin("baslangic_saati"), r.Metin("bitis_saati"), r.Tam("toplam_sure_dk"), r.Ondalik("toplam_tutar"), r.Metin("kapora_durumu")));
        var k = app.Kalemler("randevu", id);
        // With no staff given, both lines go to A, the first staff member created, one after the
        // other.
        Assert.Equal([("10:00", a), ("10:30", a)], k.Select(x => (x.Metin("baslangic"), x.Tam("personel_id"))));
        Assert.Contains(app.Bildirimler, x => x.Mesaj.StartsWith(r.Metin("randevu_no") + " kaydedildi") && x.Mesaj.Contains("10:00–11:15"));
        // The same staff at the same time is a clash; with no staff chosen the next free one (B) is taken,
        // and once both are booked nobody is free. The known phone finds the same customer.
        Red("çakışıyor", () => SrIslemler.HizliRandevu(app, Hizli("Ali Veli", "05321112233", [kesim], a, d, "10:15")));
        var id2 = SrIslemler.HizliRandevu(app, Hizli("Ali Veli", "05321112233", [kesim], 0, d, "10:00"));
        Assert.Equal(b, app.Kalemler("randevu", id2)[0].Tam("personel_id"));
        // Two bookings under the same phone still leave exactly one customer row.
        Assert.Equal(1, app.Say("musteri"));
        Red("müsait personel yok", () => SrIslemler.HizliRandevu(app, Hizli("Ayşe", "05320000000", [kesim], 0, d, "10:00")));
        Red("En az bir hizmet", () => SrIslemler.HizliRandevu(app, Hizli("Ayşe", "05320000000", [], a, d, "16:00")));
        // A service that asks a deposit: max(150, 20 % of 1000) is awaited.
        var kap = Hizmet(app, "Boya+", 60, 1000m, "boya_rofle", new Kayit { ["kapora_gerekli"] = 1, ["kapora_tutari"] = 150 });
        r = R(app, SrIslemler.HizliRandevu(app, Hizli("Ayşe", "05320000000", [kap], a, d, "16:00")));
        // Of the fixed 150 and 20 % of 1000, the larger value, 200, is stored as the awaited
        // deposit.
        Assert.Equal(("bekleniyor", 200m), (r.Metin("kapora_durumu"), r.Ondalik("kapora_tutari")));
    }

    // 2. moving an appointment

    [Fact]
    public void Tasi_BaskaUstaninBosSaatine_MolayaReddedilir()
    {
        var app = Ortam.Yeni();
        var a = Personel(app, "A Usta");
        var b = Personel(app, "B Usta");
        var c = Personel(app, "C Usta");
        var dd = Personel(app, "D Usta", "lazer_epilasyon");
        var h = Hizmet(app, "Kesim", 30, 400m);
        var d = Gun(7);
        // The lines are laid end to end: Kesim with A at 10:00, then Kesim with B at 10:30.
        var id = Randevu(app, Musteri(app, "Ali", "05321112233"), d, "10:00", null, (h, a), (h, b));
        var k = app.Kalemler("randevu", id);
        // The dragged second line keeps its 30-minute offset: dropped at 14:00 the appointment starts at 13:30.
        var sonuc = SrIslemler.Tasi(app, k[1].Id, "14:00", c, d);
        var r = R(app, id);
        Assert.Equal(("13:30", "14:30"), (r.Metin("baslangic_saati"), r.Metin("bitis_saati")));
        // The first line keeps A and moves by the same 30 minutes as the dragged line. Only the
        // dragged line changes staff, to C.
        Assert.Equal([("13:30", a), ("14:00", c)], app.Kalemler("randevu", id).Select(x => (x.Metin("baslangic"), x.Tam("personel_id"))));
        Assert.Contains("13:30 saatine taşındı", sonuc);
        // Into A's break, onto a staff member without the skill, or a finished appointment: refused, nothing moves.
        Red("mola", () => SrIslemler.Tasi(app, k[0].Id, "13:00", a, d));
        Red("hizmetini vermiyor", () => SrIslemler.Tasi(app, k[0].Id, "16:00", dd, d));
        // The start is still 13:30 after the two refused moves, so a rejected move leaves the
        // appointment as it was.
        Assert.Equal("13:30", R(app, id).Metin("baslangic_saati"));
        SrIslemler.DurumDegistir(app, id, "tamamlandi");
        // Once the appointment is completed, no line of it can be moved.
        Red("Yalnız başlamamış", () => SrIslemler.Tasi(app, k[0].Id, "16:00", a, d));
    }

    // 3. status changes

    [Fact]
    public void DurumDegistir_GeldiIslemdeTamamlandi_AdisyonAcar_GelmediSayar()
    {
        var app = Ortam.Yeni();
        var p = Personel(app, "A Usta");
        var h = Hizmet(app, "Kesim", 30, 400m);
        var m = Musteri(app, "Ali", "05321112233");
        var d = Gun(7);
        var id = Randevu(app, m, d, "10:00", null, (h, p));
        SrIslemler.DurumDegistir(app, id, "geldi");
        // The appointment is seven days ahead, yet its arrival and start stamps match its
        // scheduled 10:00 slot. The 10:30 completion stamp below is 10:00 plus the 30-minute
        // service.
        Assert.Equal(("geldi", "10:00"), (R(app, id).Metin("durum"), R(app, id).Metin("gelis_saati")));
        SrIslemler.DurumDegistir(app, id, "islemde");
        Assert.Equal(d + " 10:00:00", R(app, id).Metin("baslama_zamani"));
        SrIslemler.DurumDegistir(app, id, "tamamlandi");
        var r = R(app, id);
        Assert.Equal(("tamamlandi", d + " 10:30:00"), (r.Metin("durum"), r.Metin("bitis_zamani")));
        // Completing the appointment stores the id of the bill it opened. The bill carries the
        // service price of 400 as one line with the same service and staff.
        var ad = app.Bul("adisyon", r.Tam("adisyon_id"))!;
        Assert.Equal(("acik", id, m, 400m), (ad.Metin("durum"), ad.Tam("randevu_id"), ad.Tam("musteri_id"), ad.Ondalik("toplam")));
        var kl = Assert.Single(app.Kalemler("adisyon", ad.Id));
        Assert.Equal(("hizmet", h, p, 400m), (kl.Metin("kalem_turu"), kl.Tam("hizmet_id"), kl.Tam("personel_id"), kl.Ondalik("birim_fiyat")));
        Assert.Contains(app.Bildirimler, x => x.Mesaj.Contains("adisyon açıldı"));
        var id2 = Randevu(app, m, d, "15:00", null, (h, p));
        // A no-show raises the customer's counter from 0 to 1.
        SrIslemler.DurumDegistir(app, id2, "gelmedi");
        Assert.Equal(1L, app.Bul("musteri", m)!.Tam("no_show_sayisi"));
        Red("bulunamadı", () => SrIslemler.DurumDegistir(app, id2, "yok_boyle"));
    }

    // 4. taking a deposit

    [Fact]
    public void KaporaAl_Alindi_KasayaBirKezYazilir()
    {
        var app = Ortam.Yeni();
        var p = Personel(app, "A Usta", "boya_rofle");
        var h = Hizmet(app, "Boya", 60, 1000m, "boya_rofle", new Kayit { ["kapora_gerekli"] = 1, ["kapora_tutari"] = 150 });
        var m = Musteri(app, "Ali", "05321112233");
        // The service asks a deposit of 150 on 1000, so 200 is awaited, as in the quick-booking
        // test.
        var id = Randevu(app, m, Gun(7), "11:00", null, (h, p));
        SrIslemler.KaporaAl(app, id, "kart");
        var r = R(app, id);
        Assert.Equal(("alindi", "kart"), (r.Metin("kapora_durumu"), r.Metin("kapora_odeme_yontemi")));
        // Taking the deposit writes exactly one incoming cash row, linked to the appointment and
        // the customer.
        var kh = Assert.Single(app.Listele("kasa_hareket", new Kosul { ["randevu_id"] = id }));
        Assert.Equal(("kapora", 200m, "kart", "giris", m), (kh.Metin("kategori"), kh.Ondalik("tutar"), kh.Metin("odeme_yontemi"), kh.Metin("yon"), kh.Tam("musteri_id")));
        // A second call, even with another payment method, writes no second row.
        SrIslemler.KaporaAl(app, id, "nakit");
        Assert.Single(app.Listele("kasa_hareket", new Kosul { ["randevu_id"] = id }));
        // An appointment that awaits no deposit has no amount to take.
        var id2 = Randevu(app, m, Gun(7), "15:00", null, (Hizmet(app, "Kesim", 30, 400m, "boya_rofle"), p));
        Red("kapora tutarını", () => SrIslemler.KaporaAl(app, id2, "nakit"));
    }

    /// <summary>Status buttons and "Kapora alındı" are the reception's (SrArayuz.DurumDugmeleri, SrDetaylar:74-86).</summary>
    [Fact]
    public void Resepsiyon_DurumDegistirir_KaporaAlir()
    {
        var app = Ortam.Yeni();
        var p = Personel(app, "A Usta", "boya_rofle");
        var h = Hizmet(app, "Boya", 60, 1000m, "boya_rofle", new Kayit { ["kapora_gerekli"] = 1, ["kapora_tutari"] = 150 });
        var id = Randevu(app, Musteri(app, "Ali", "05321112233"), Gun(7), "11:00", null, (h, p));
        // The session is switched to a reception user before the calls below, so they run under
        // that user.
        app.Oturum(app.KullaniciOlustur("Resepsiyon", "resepsiyon@salon.local", "gizli-12345", "resepsiyon"));
        // An empty message means no Hata was thrown, so the reception role may take the deposit
        // and change the status.
        Assert.Equal("", Ortam.HataMesaji(() => SrIslemler.KaporaAl(app, id, "nakit")));
        Assert.Equal("", Ortam.HataMesaji(() => SrIslemler.DurumDegistir(app, id, "geldi")));
        Assert.Equal(("geldi", "alindi"), (R(app, id).Metin("durum"), R(app, id).Metin("kapora_durumu")));
    }

    // 5. walk-in queue

    [Fact]
    public void Sira_EkleCagirBitirGitti()
    {
        var app = Ortam.Yeni();
        // The clock is pinned to 10:00 today so that the queue's estimated starts are fixed
        // values. The finally block below resets it to null, and the assembly-level attribute in
        // Ortam keeps other tests from running while it is pinned.
        Sr.ZamanAyarla(Tr.Bugun() + " 10:00:00");
        try
        {
            var a = Personel(app, "A Usta");
            var b = Personel(app, "B Usta");
            // C is kept off the queue screen, so the queue never assigns C.
            Personel(app, "C Usta", ek: new Kayit { ["sira_ekraninda"] = 0 });
            var h = Hizmet(app, "Kesim", 30, 400m);
            var r1 = SrIslemler.SiraEkle(app, h, "Ali", "05321112233", 0);   // a new card, first usta by name
            var r2 = SrIslemler.SiraEkle(app, h, "Veli", "", a);             // a name only, on A's queue
            var r3 = SrIslemler.SiraEkle(app, h, "Can", "", 0);              // B is free earlier than A
            var s = new[] { r1, r2, r3 }.Select(i => R(app, i)).ToArray();
            Assert.Equal([1L, 2L, 3L], s.Select(x => x.Tam("sira_no")));
            Assert.All(s, x => Assert.Equal(("siradan", "geldi"), (x.Metin("tur"), x.Metin("durum"))));
            // Ali takes A at 10:00 and Veli waits 30 minutes behind him on A. Can goes to B, who
            // is free at 10:00.
            Assert.Equal([("10:00", 0L), ("10:30", 30L), ("10:00", 0L)], s.Select(x => (x.Metin("tahmini_baslama"), x.Tam("tahmini_bekleme_dk"))));
            Assert.Equal([a, a, b], new[] { r1, r2, r3 }.Select(i => app.Kalemler("randevu", i)[0].Tam("personel_id")));
            var m = app.Listele("musteri").Single();
            Assert.Equal((m.Id, "yoldan"), (s[0].Tam("musteri_id"), m.Metin("kaynak")));
            Assert.Equal("Veli", s[1].Metin("musteri_adi"));
            var ustaA = Sr.SiraDurumu(app).Single(u => u.Personel.Id == a);
            // Queue times are given in minutes from midnight: 600 is 10:00 and 630 is 10:30.
            Assert.Equal([(600, 0), (630, 30)], ustaA.Sira.Select(k => (k.Tahmini, k.Bekleme)));
            Red("usta yok", () => SrIslemler.SiraEkle(app, Hizmet(app, "Lazer", 30, 900m, "lazer_epilasyon"), "Ece", "", 0));
            SrIslemler.SiraCagir(app, r1);
            Assert.Equal(("islemde", "10:00", Tr.Bugun() + " 10:00:00"),
                (R(app, r1).Metin("durum"), R(app, r1).Metin("baslangic_saati"), R(app, r1).Metin("baslama_zamani")));
            // While A is serving Ali, Veli on A's queue cannot be called.
            Red("Usta şu an başka bir müşteriyle", () => SrIslemler.SiraCagir(app, r2));
            // The service in progress ends at 630, which is the 10:00 call plus the 30-minute
            // service.
            Assert.Equal(630, Sr.SiraDurumu(app).Single(u => u.Personel.Id == a).Islemde!.Bitis);
            SrIslemler.SiraBitir(app, r1);
            var ad = app.Bul("adisyon", R(app, r1).Tam("adisyon_id"))!;
            Assert.Equal(("acik", 400m, m.Id), (ad.Metin("durum"), ad.Ondalik("toplam"), ad.Tam("musteri_id")));
            Assert.Contains(app.Bildirimler, x => x.Mesaj == "Ali tamamlandı; adisyon kasaya düştü.");
            // A walk-in who leaves is cancelled with a reason and drops out of A's queue.
            SrIslemler.SiraGitti(app, r2);
            Assert.Equal(("iptal", "Sırada beklemeden ayrıldı"), (R(app, r2).Metin("durum"), R(app, r2).Metin("iptal_nedeni")));
            Assert.DoesNotContain(Sr.SiraDurumu(app).Single(u => u.Personel.Id == a).Sira, k => k.R.Id == r2);
        }
        finally { Sr.ZamanAyarla(null); }
    }

    // 6. till

    [Fact]
    public void Kasa_RandevudanEkleSatirKapat_KasaStokPaket()
    {
        var app = Ortam.Yeni();
        var p = Personel(app, "A Usta", "sac_kesimi,lazer_epilasyon");
        var h = Hizmet(app, "Kesim", 30, 600m);
        var lazer = Hizmet(app, "Lazer", 30, 500m, "lazer_epilasyon");
        // The product sells for 240 with 20 % VAT. Ten units are bought in below, so two sales
        // leave 8.
        var urun = app.Kaydet("urun", new Kayit { ["ad"] = "Şampuan", ["barkod"] = "8690001112223", ["alis_fiyati"] = 100, ["satis_fiyati"] = 240, ["kdv_orani"] = 20, ["aktif"] = 1 }, null, null, S);
        app.Kaydet("stok_hareket", new Kayit { ["tarih"] = Tr.Bugun(), ["urun_id"] = urun, ["hareket_turu"] = "alis", ["miktar"] = 10, ["birim_maliyet"] = 100 }, null, null, S);
        var tanim = Paket(app, lazer);
        var m = Musteri(app, "Ali", "05321112233");
        // This package is already owned by the customer, and one session of it is used on the bill
        // below.
        var mp = app.Kaydet("musteri_paket", new Kayit { ["musteri_id"] = m, ["paket_tanim_id"] = tanim, ["satis_tarihi"] = Tr.Bugun(), ["pesin_odenen"] = 800 }, null, null, S);
        // The appointment awaits a deposit of 200, which KaporaAl takes in cash and which the bill
        // later offsets.
        var rid = Randevu(app, m, Gun(7), "10:00", new Kayit { ["kapora_durumu"] = "bekleniyor", ["kapora_tutari"] = 200 }, (h, p));
        SrIslemler.KaporaAl(app, rid, "nakit");
        var aid = KasaIslemleri.Randevudan(app, rid);
        // Asking for the bill of the same appointment again returns the same bill and does not
        // open a second one.
        Assert.Equal(aid, KasaIslemleri.Randevudan(app, rid));
        KasaIslemleri.Ekle(app, aid, 0, p, "urun", 0, "8690001112223");
        // The padded barcode still matches, and the unit is added to the existing product line,
        // which gives the quantity of 2 asserted below.
        KasaIslemleri.Ekle(app, aid, 0, p, "urun", 0, " 8690001112223 ");
        KasaIslemleri.Ekle(app, aid, 0, p, "paket_satisi", tanim);
        KasaIslemleri.Ekle(app, aid, 0, p, "paket_seansi", mp);
        Red("barkodlu aktif ürün bulunamadı", () => KasaIslemleri.Ekle(app, aid, 0, p, "urun", 0, "000"));
        var k = app.Kalemler("adisyon", aid);
        Assert.Equal(["hizmet", "urun", "paket_satisi", "paket_seansi"], k.Select(x => x.Metin("kalem_turu")));
        // Two units at 240 make 480, and taking 20 % VAT out of that leaves 480 / 1.2 = 400.
        Assert.Equal((2m, 480m, 400m), (k[1].Ondalik("miktar"), k[1].Ondalik("tutar"), k[1].Ondalik("kdv_haric")));
        // The 10 here takes 10 % off the 600 service, so the line becomes 540.
        KasaIslemleri.Satir(app, aid, k[0].Id, new KasaSatirGirdisi(p, 0, null, 1, 10, null));
        Assert.Equal(540m, app.Kalemler("adisyon", aid)[0].Ondalik("tutar"));
        var ad = app.Bul("adisyon", aid)!;
        // The total is 540 + 480 + 800 for the package sale, with nothing added for the used
        // session. The 200 deposit is offset from it, so 1620 is left to collect.
        Assert.Equal((1820m, 200m), (ad.Ondalik("toplam"), ad.Ondalik("kapora_mahsup")));
        // A payment of 1000 does not cover the 1620 that is due.
        Red("eşit olmalı", () => KasaIslemleri.Kapat(app, aid, Odeme(1000)));
        // 620 in cash plus 1000 on card makes the 1620 due. The tip of 50 is kept apart from the
        // bill.
        KasaIslemleri.Kapat(app, aid, Odeme(620, kart: 1000, bahsis: 50, bahsisPid: p));
        ad = app.Bul("adisyon", aid)!;
        Assert.Equal(("kapandi", 620m, 1000m, 200m), (ad.Metin("durum"), ad.Ondalik("nakit"), ad.Ondalik("kart"), ad.Ondalik("kapora_mahsup")));
        // The collected rows add up to 1620, which is the total less the offset deposit.
        Assert.Equal(1620m, app.Db.DegerOndalik("SELECT SUM(`tutar`) FROM `kasa_hareket` WHERE `adisyon_id` = ? AND `kategori` = 'adisyon_tahsilat'", aid));
        var bahsis = Assert.Single(app.Listele("kasa_hareket", new Kosul { ["adisyon_id"] = aid, ["kategori"] = "bahsis" }));
        Assert.Equal((50m, p), (bahsis.Ondalik("tutar"), bahsis.Tam("personel_id")));
        // 10 bought minus 2 sold.
        Assert.Equal(8m, app.Bul("urun", urun)!.Ondalik("stok_miktari"));
        var satilan = Assert.Single(app.Listele("musteri_paket", new Kosul { ["adisyon_id"] = aid }));
        // The sold package becomes a new customer package with two sessions left, paid in full at
        // 800.
        Assert.Equal((m, 800m, "aktif", 2L), (satilan.Tam("musteri_id"), satilan.Ondalik("pesin_odenen"), satilan.Metin("durum"), satilan.Tam("kalan_seans")));
        Assert.Equal(satilan.Id, app.Kalemler("adisyon", aid)[2].Tam("musteri_paket_id"));
        // The owned package's use moves one of its two sessions from remaining to used.
        Assert.Equal((1L, 1L), (app.Bul("musteri_paket", mp)!.Tam("kullanilan_seans"), app.Bul("musteri_paket", mp)!.Tam("kalan_seans")));
        var r = R(app, rid);
        Assert.Equal(("tamamlandi", "mahsup", aid), (r.Metin("durum"), r.Metin("kapora_durumu"), r.Tam("adisyon_id")));
        // A closed bill accepts neither a second close nor new lines.
        Red("kapanmış", () => KasaIslemleri.Kapat(app, aid, Odeme(620, kart: 1000)));
        Red("kapanmış", () => KasaIslemleri.Ekle(app, aid, 0, p, "hizmet", h));
    }

    [Fact]
    public void Kasa_SatirSilMusteriTumuKart()
    {
        var app = Ortam.Yeni();
        var p = Personel(app, "A Usta");
        var h = Hizmet(app, "Kesim", 30, 600m);
        var h2 = Hizmet(app, "Fön", 30, 300m);
        var m = Musteri(app, "Ali", "05321112233");
        // A bill id of 0 opens a new bill, and the returned id is used for the calls that follow.
        var aid = KasaIslemleri.Ekle(app, 0, 0, p, "hizmet", h);
        Assert.Equal(aid, KasaIslemleri.Ekle(app, aid, 0, p, "hizmet", h2));
        // Removing a line returns the bill's id while other lines remain. The total falls back to
        // the 600 of the remaining service.
        Assert.Equal(aid, KasaIslemleri.SatirSil(app, aid, app.Kalemler("adisyon", aid)[1].Id));
        Assert.Equal(600m, app.Bul("adisyon", aid)!.Ondalik("toplam"));
        KasaIslemleri.Musteri(app, aid, m);
        Assert.Equal(m, app.Bul("adisyon", aid)!.Tam("musteri_id"));
        // "Tümü kart" with a general discount puts the discounted total on the card.
        KasaIslemleri.Kapat(app, aid, Odeme(999, hepsi: "kart", indirim: 60));
        var ad = app.Bul("adisyon", aid)!;
        // 600 less the discount of 60 is 540, and all of it goes on card. The 999 given as cash is
        // not kept.
        Assert.Equal(("kapandi", 540m, 0m, 540m), (ad.Metin("durum"), ad.Ondalik("toplam"), ad.Ondalik("nakit"), ad.Ondalik("kart")));
        // Removing the last line removes the bill.
        var bos = KasaIslemleri.Ekle(app, 0, m, p, "hizmet", h);
        // A return value of 0 signals that the bill itself is gone.
        Assert.Equal(0, KasaIslemleri.SatirSil(app, bos, app.Kalemler("adisyon", bos)[0].Id));
        Assert.Null(app.Bul("adisyon", bos));
    }

    // 7. day-end

    [Fact]
    public void GunSonu_BeklenenSayilanFark_SonrakiHareketReddedilir()
    {
        var app = Ortam.Yeni();
        // Cash income is 1000 and cash outgo is 200. The 500 on card does not count toward the
        // cash in the drawer.
        var gelir = Kasa(app, "diger_gelir", 1000);
        Kasa(app, "diger_gelir", 500, yontem: "kart");
        Kasa(app, "malzeme_alimi", 200);
        // The count of 700 differs from the expected 800, and a blank explanation is refused. No
        // day-end row is written.
        Red("açıklamasını", () => KasaIslemleri.GunSonu(app, new GunSonuGirdisi(700, null, " ", false, 0)));
        Assert.Equal(0, app.Say("gun_sonu"));
        KasaIslemleri.GunSonu(app, new GunSonuGirdisi(700, 300, "100 ₺ eksik", false, 0));
        var g = app.Listele("gun_sonu").Single();
        Assert.Equal((Tr.Bugun(), "kapandi", 1000m, 500m, 200m), (g.Metin("tarih"), g.Metin("durum"), g.Ondalik("nakit_tahsilat"), g.Ondalik("kart_tahsilat"), g.Ondalik("nakit_gider")));
        // Expected cash is 1000 − 200 = 800, and 700 counted gives a difference of −100. The 400
        // carried over equals the 700 counted minus the 300 passed in.
        Assert.Equal((800m, 700m, -100m, 400m), (g.Ondalik("beklenen_nakit"), g.Ondalik("sayilan_nakit"), g.Ondalik("fark"), g.Ondalik("devreden_nakit")));
        Assert.Contains(app.Bildirimler, x => x.Mesaj.StartsWith("Gün kapatıldı. Beklenen nakit"));
        // Once the day is closed, today's cash rows can be neither added nor deleted.
        Red("kapatılmış", () => Kasa(app, "diger_gider", 50));
        Red("kapatılmış", () => app.Sil("kasa_hareket", gelir));
        // Closing again the same day updates the one record (approval by the manager).
        KasaIslemleri.GunSonu(app, new GunSonuGirdisi(700, 300, "100 ₺ eksik", true, 999));
        g = app.Listele("gun_sonu").Single();
        // The second close updates the same single row to approved and fills the approver. The
        // opening cash stays 0.
        Assert.Equal(("onaylandi", 0m), (g.Metin("durum"), g.Ondalik("acilis_nakit")));
        Assert.False(g.Bos("onaylayan"));
    }

    // 8. manual cash movements

    [Fact]
    public void KasaHareket_GiderTahsilatTaksit()
    {
        var app = Ortam.Yeni();
        var p = Personel(app, "A Usta", "sac_kesimi,lazer_epilasyon");
        var h = Hizmet(app, "Kesim", 30, 650m);
        var lazer = Hizmet(app, "Lazer", 30, 500m, "lazer_epilasyon");
        var tanim = Paket(app, lazer);
        var m = Musteri(app, "Ali", "05321112233");
        var m2 = Musteri(app, "Veli", "05321112234");
        // An expense row is stored as outgoing, with its amount under "cikan" and 0 under "giren".
        var gider = app.Bul("kasa_hareket", Kasa(app, "kira", 1000))!;
        Assert.Equal(("cikis", 0m, 1000m), (gider.Metin("yon"), gider.Ondalik("giren"), gider.Ondalik("cikan")));
        // 650 on open account, then a package of 800 with 300 paid and 500 owed.
        KasaIslemleri.Kapat(app, KasaIslemleri.Ekle(app, 0, m, p, "hizmet", h), Odeme(0, acik: 650));
        Assert.Equal(650m, Sr.MusteriBakiye(app, m));
        var paketAid = KasaIslemleri.Ekle(app, 0, m, p, "paket_satisi", tanim);
        // Paying 300 of the 800 package leaves 500 owed on the package, which raises the balance
        // to 650 + 500 = 1150.
        KasaIslemleri.Kapat(app, paketAid, Odeme(300, acik: 500));
        var mp = app.Listele("musteri_paket", new Kosul { ["adisyon_id"] = paketAid }).Single();
        Assert.Equal((300m, 300m, 500m), (mp.Ondalik("pesin_odenen"), mp.Ondalik("odenen"), mp.Ondalik("kalan_borc")));
        Assert.Equal(1150m, Sr.MusteriBakiye(app, m));
        // A manual on-account collection is incoming and is counted under "giren".
        var t = app.Bul("kasa_hareket", Kasa(app, "acik_hesap_tahsilat", 650, m))!;
        Assert.Equal(("giris", 650m), (t.Metin("yon"), t.Ondalik("giren")));
        // 1150 − 650 = 500.
        Assert.Equal(500m, Sr.MusteriBakiye(app, m));
        // A collection tied to the package raises its paid amount from 300 to 500 and lowers its
        // debt from 500 to 300, and the balance follows to 300.
        Kasa(app, "acik_hesap_tahsilat", 200, m, mp.Id, "kart");
        mp = app.Bul("musteri_paket", mp.Id)!;
        Assert.Equal((500m, 300m), (mp.Ondalik("odenen"), mp.Ondalik("kalan_borc")));
        Assert.Equal(300m, Sr.MusteriBakiye(app, m));
        // An on-account collection needs a customer, a package of that same customer, and a
        // category other than the bill collection, which only closing a bill writes.
        Red("müşteri seçin", () => Kasa(app, "acik_hesap_tahsilat", 10));
        Red("ait değil", () => Kasa(app, "acik_hesap_tahsilat", 10, m2, mp.Id));
        Red("otomatik", () => Kasa(app, "adisyon_tahsilat", 10, m));
    }
}
