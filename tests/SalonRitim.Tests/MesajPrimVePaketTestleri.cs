/*
 * Drives messaging, commission statements, packages, stock, device counters, card rules, e-Arşiv
 * marking and role limits through the program's own operations on fresh apps. Small helpers create
 * staff, services, customers, appointments, package definitions, sold packages and sessions
 * through app.Kaydet with S as the last argument, and Satis opens a bill with one service line and
 * closes it in cash. Saatle sets the program clock to a day offset at 11:00 and resets it in
 * finally, so backdated sales and freezes keep the fake time out of the steps that follow. Each
 * test then checks stored rows, the last entries of app.Bildirimler and the refusal messages.
 */
using CY.Veri;
using SalonRitim;
using Xunit;
using static SalonRitim.Tests.Ortam;

namespace SalonRitim.Tests;

/// <summary>Messages, commission, packages, stock, devices, card rules, e-Arşiv and role limits through the program's own operations.</summary>
public class MesajPrimVePaketTestleri
{
    /// <summary>
    /// The staff member works every day from 09:00 to 20:00 and in both categories the tests use;
    /// Ek merges any extra fields over these.
    /// </summary>
    static long Personel(Uygulama app, string ad, Kayit? ek = null) => app.Kaydet("personel", Ek(new Kayit
    {
        ["ad_soyad"] = ad, ["unvan"] = "usta", ["aktif"] = 1, ["calisma_gunleri"] = "pzt,sal,car,per,cum,cmt,paz",
        ["mesai_baslangic"] = "09:00", ["mesai_bitis"] = "20:00", ["yapabildigi_kategoriler"] = "sac_kesimi,lazer_epilasyon",
    }, ek), null, null, S);

    /// <summary>
    /// 30 minutes with no buffer and 20% KDV; extra fields in ek are merged over these.
    /// </summary>
    static long Hizmet(Uygulama app, string ad, decimal fiyat, string kategori = "sac_kesimi", Kayit? ek = null) => app.Kaydet("hizmet", Ek(new Kayit
    {
        ["ad"] = ad, ["kategori"] = kategori, ["sure_dk"] = 30, ["tampon_dk"] = 0, ["fiyat"] = fiyat, ["kdv_orani"] = 20, ["aktif"] = 1,
    }, ek), null, null, S);

    static long Musteri(Uygulama app, string ad, string tel, Kayit? ek = null) =>
        app.Kaydet("musteri", Ek(new Kayit { ["ad_soyad"] = ad, ["telefon"] = tel, ["kvkk_acik_riza"] = 1 }, ek), null, null, S);

    /// <summary>
    /// A confirmed appointment with one line for the given service and staff member.
    /// </summary>
    static long Randevu(Uygulama app, long m, long p, long h, string tarih, string saat = "10:00") => app.Kaydet("randevu",
        new Kayit { ["musteri_id"] = m, ["tarih"] = tarih, ["baslangic_saati"] = saat, ["durum"] = "onayli" }, null,
        new[] { new Kayit { ["hizmet_id"] = h, ["personel_id"] = p } }, S);

    /// <summary>A bill with one service line, closed in cash through the till's operations.</summary>
    static long Satis(Uygulama app, long m, long p, long h, string belge = "okc")
    {
        // Adds a service line to a new bill.
        var aid = KasaIslemleri.Ekle(app, 0, m, p, "hizmet", h);
        // Closes the bill with zero amounts and cash as the method; the result is used as the
        // bill's id.
        return KasaIslemleri.Kapat(app, aid, new KasaOdemeGirdisi(0, 0, 0, 0, 0, 0, 0, "", belge, "", "", "nakit"));
    }

    /// <summary>Runs <paramref name="eylem"/> with the program's clock set to day <paramref name="gun"/>.</summary>
    static T Saatle<T>(int gun, Func<T> eylem)
    {
        // Gun gives the date string for the offset, and the clock is set to 11:00 on that day.
        Sr.ZamanAyarla(Gun(gun) + " 11:00:00");
        try { return eylem(); } finally { Sr.ZamanAyarla(null); }
    }

    /// <summary>
    /// Four sessions for 1600, so each session is worth 400; valid 60 days, with sessions 30 days
    /// apart and up to 10 days of freezing.
    /// </summary>
    static long PaketTanim(Uygulama app, long h) => app.Kaydet("paket_tanim", new Kayit
    {
        ["ad"] = "Lazer 4 seans", ["hizmet_id"] = h, ["seans_sayisi"] = 4, ["hediye_seans"] = 0, ["fiyat"] = 1600,
        ["gecerlilik_gun"] = 60, ["seans_araligi_gun"] = 30, ["dondurma_hakki_gun"] = 10, ["aktif"] = 1,
    }, null, null, S);

    static long Paket(Uygulama app, long m, long tanim, string satis) => app.Kaydet("musteri_paket",
        new Kayit { ["musteri_id"] = m, ["paket_tanim_id"] = tanim, ["satis_tarihi"] = satis, ["pesin_odenen"] = 1600 }, null, null, S);

    static long Seans(Uygulama app, long mp, long? cihaz = null, long atis = 0) => app.Kaydet("paket_seans", new Kayit
    {
        ["musteri_paket_id"] = mp, ["tarih"] = Tr.Bugun(), ["bolge"] = "bacak", ["cihaz_id"] = cihaz, ["atis_sayisi"] = atis,
    }, null, null, S);

    /// <summary>
    /// The newest message row, by id.
    /// </summary>
    static Kayit SonMesaj(Uygulama app) => app.Db.Satir("SELECT * FROM `mesaj_kaydi` ORDER BY `id` DESC LIMIT 1")!;

    // ------------------------------------------------------------------ 9. messages
    [Fact]
    public void MessagesAreLoggedWithTheTemplateAndTheConsentGate()
    {
        var app = Ortam.Yeni();
        var p = Personel(app, "Test Usta");
        var h = Hizmet(app, "Kesim", 400m, ek: new Kayit { ["tekrar_gun"] = 21 });
        var ayse = Musteri(app, "Ayşe Yılmaz", "0532 111 22 33");
        var r = Randevu(app, ayse, p, h, Gun(1));

        // A reminder: a sent row with the template filled, the reminder flag set, the link opened.
        Assert.True(SrIslemler.MesajGonder(app, "hatirlatma_24s", new MesajHedefi(RandevuId: r)));
        var mk = SonMesaj(app);
        Assert.Equal("gonderildi", mk.Metin("durum"));
        Assert.Equal(r, mk.Tam("randevu_id"));
        Assert.Equal(ayse, mk.Tam("musteri_id"));
        // A reminder is not counted as a commercial message.
        Assert.Equal(0, mk.Tam("ticari_mi"));
        Assert.Equal(Sr.MesajMetni(app, "hatirlatma_24s", Sr.RandevuDegiskenleri(app, app.Bul("randevu", r)!)), mk.Metin("mesaj_metni"));
        Assert.StartsWith("Merhaba Ayşe, yarın saat 10:00'te Test Usta ile Kesim randevunuz var.", mk.Metin("mesaj_metni"));
        Assert.DoesNotContain("{", mk.Metin("mesaj_metni"));
        // The appointment's reminder flag is set to 1 after sending.
        Assert.Equal(1, app.Bul("randevu", r)!.Tam("hatirlatma_24s"));
        Assert.Equal(("basari", "Mesaj kaydı yazıldı; WhatsApp açılıyor."), app.Bildirimler[^1]);

        // A campaign to a customer without commercial consent is written as skipped.
        var onaysiz = Musteri(app, "Onaysız Kişi", "0533 222 33 44");
        // MesajGonder returns true even when the message is only logged as skipped.
        Assert.True(SrIslemler.MesajGonder(app, "kampanya", new MesajHedefi(MusteriId: onaysiz, Kampanya: "Yaz indirimi %20")));
        mk = SonMesaj(app);
        // The skipped row keeps the commercial flag and the campaign name.
        Assert.Equal(("atlandi", 1L, "Yaz indirimi %20"), (mk.Metin("durum"), mk.Tam("ticari_mi"), mk.Metin("kampanya_adi")));
        Assert.Contains("Merhaba Onaysız, Yaz indirimi %20", mk.Metin("mesaj_metni"));
        Assert.Equal("uyari", app.Bildirimler[^1].Tur);
        Assert.Contains("onayı", app.Bildirimler[^1].Mesaj);
        // With consent on WhatsApp the same campaign goes out; an empty campaign text is refused.
        var onayli = Musteri(app, "Onaylı Kişi", "0534 333 44 55", new Kayit { ["ticari_ileti_onay"] = 1 });
        Assert.True(SrIslemler.MesajGonder(app, "kampanya", new MesajHedefi(MusteriId: onayli, Kampanya: "Yaz indirimi")));
        Assert.Equal("gonderildi", SonMesaj(app).Metin("durum"));
        // A whitespace-only campaign text is refused and returns false.
        Assert.False(SrIslemler.MesajGonder(app, "kampanya", new MesajHedefi(MusteriId: onayli, Kampanya: " ")));
        Assert.Equal(("hata", "Kampanya metnini yazın."), app.Bildirimler[^1]);

        // Sr.MesajKaydet: the link for a valid phone; "hata" and no link for a short one.
        var bag = Sr.MesajKaydet(app, "tesekkur", ayse, "Teşekkürler Ayşe");
        // The digits 05321112233 lose their leading 0 and gain 90, giving 905321112233, and the
        // text is URL-escaped.
        Assert.Equal("https://wa.me/905321112233?text=" + Uri.EscapeDataString("Teşekkürler Ayşe"), bag);
        var kisa = Musteri(app, "Kısa Numara", "12345");
        // A five-digit number yields no link and a row marked "hata".
        Assert.Null(Sr.MesajKaydet(app, "tesekkur", kisa, "Teşekkürler"));
        Assert.Equal("hata", SonMesaj(app).Metin("durum"));

        // Lost customers: 70 days since the last visit with a 21-day repeat; a visit 5 days ago is not lost.
        var kayip = Musteri(app, "Kayıp Müşteri", "0535 444 55 66");
        var yakin = Musteri(app, "Yakın Müşteri", "0536 555 66 77");
        // Backdated sales: the last visits are 70 and 5 days before today.
        Saatle(-70, () => Satis(app, kayip, p, h));
        Saatle(-5, () => Satis(app, yakin, p, h));
        var liste = Sr.KayipMusteriler(app);
        var k = Assert.Single(liste, x => x.M.Id == kayip);
        // 70 days have passed, past the threshold of 32 the program reports for the 21-day repeat,
        // and the service name comes from the last visit.
        Assert.Equal((70, 32, 21, "Kesim"), (k.Gecen, k.Esik, k.Tekrar, k.Hizmet));
        Assert.DoesNotContain(liste, x => x.M.Id == yakin);
        // A lost customer who books again leaves the list.
        Randevu(app, kayip, p, h, Gun(2), "12:00");
        Assert.DoesNotContain(Sr.KayipMusteriler(app), x => x.M.Id == kayip);

        // Birthdays: month and day of today, whatever the year.
        var dogan = Musteri(app, "Doğum Günlü", "0537 666 77 88", new Kayit { ["dogum_tarihi"] = "1990" + Tr.Bugun()[4..] });
        Assert.Contains(Sr.DogumGunleri(app), x => x.Id == dogan);
        // Checked against tomorrow, the same customer is not listed.
        Assert.DoesNotContain(Sr.DogumGunleri(app, Gun(1)), x => x.Id == dogan);
    }

    // ------------------------------------------------------------------ 10. commission statements
    [Fact]
    public void CommissionStatementHoldsTheFiguresAndIsPaidOnce()
    {
        var app = Ortam.Yeni();
        // A 30% service rate and a fixed salary of 1000.
        var p = Personel(app, "Prim Usta", new Kayit { ["prim_orani_hizmet"] = 30, ["sabit_maas"] = 1000 });
        var h = Hizmet(app, "Kesim", 600m);
        Satis(app, Musteri(app, "Müşteri", "0532 111 22 33"), p, h);
        // The period runs from the first of this month ("yyyy-MM-" plus "01") to today.
        string bas = Tr.Bugun()[..8] + "01", bit = Tr.Bugun();

        Assert.Equal(1, SrIslemler.HakedisOlustur(app, [p], bas, bit));
        var hk = Assert.Single(app.Listele("prim_hakedis"));
        var pr = Sr.PrimHesapla(app, p, bas, bit);
        // The turnover of 500 is the 600 price net of its 20% KDV (600 / 1.2), and the premium is
        // 30% of 500 = 150.
        Assert.Equal((150m, 500m, 1L), (pr.HizmetPrimi, pr.HizmetCirosu, (long)pr.MusteriSayisi));
        Assert.Equal("taslak", hk.Metin("durum"));
        Assert.StartsWith("HK-", hk.Metin("hakedis_no"));
        Assert.Equal((pr.HizmetPrimi, pr.HizmetCirosu, pr.MusteriSayisi, pr.YardimciPrimi, 1000m),
            (hk.Ondalik("hizmet_primi"), hk.Ondalik("hizmet_cirosu"), (int)hk.Tam("musteri_sayisi"), hk.Ondalik("yardimci_primi"), hk.Ondalik("sabit_maas")));
        // 150 premium plus 1000 salary gives 1150 to pay.
        Assert.Equal(1150m, hk.Ondalik("odenecek"));

        // An overlapping period for the same staff member is refused (a warning, nothing written).
        Assert.Equal(0, SrIslemler.HakedisOlustur(app, [p], bit, Gun(10)));
        Assert.Contains(app.Bildirimler, b => b.Tur == "uyari" && b.Mesaj.Contains("çakışan"));
        Assert.Equal(1, app.Say("prim_hakedis"));

        int Odeme() => app.Say("kasa_hareket", new Kosul { ["kategori"] = "prim_odemesi", ["prim_hakedis_id"] = hk.Id });
        // Approving alone writes no cash movement.
        app.Kaydet("prim_hakedis", new Kayit { ["durum"] = "onaylandi" }, hk.Id);
        Assert.Equal(0, Odeme());
        app.Kaydet("prim_hakedis", new Kayit { ["durum"] = "odendi", ["odeme_yontemi"] = "nakit" }, hk.Id);
        // Saving again after "odendi" does not add a second payment, so exactly one exists.
        app.Kaydet("prim_hakedis", new Kayit { ["aciklama"] = "tekrar kaydedildi" }, hk.Id);
        Assert.Equal(1, Odeme());
        var kh = app.Listele("kasa_hareket", new Kosul { ["kategori"] = "prim_odemesi" }).Single();
        // The payment leaves the till in cash for the full 1150 and is tied to the staff member.
        Assert.Equal((1150m, "cikis", "nakit", p), (kh.Ondalik("tutar"), kh.Metin("yon"), kh.Metin("odeme_yontemi"), kh.Tam("personel_id")));
        Assert.Equal(Tr.Bugun(), app.Bul("prim_hakedis", hk.Id)!.Metin("odeme_tarihi"));
        // A paid statement cannot go back to approved and cannot be deleted.
        Assert.Contains("geri alınamaz", Ortam.HataMesaji(() => app.Kaydet("prim_hakedis", new Kayit { ["durum"] = "onaylandi" }, hk.Id)));
        Assert.Contains("silinemez", Ortam.HataMesaji(() => app.Sil("prim_hakedis", hk.Id)));
    }

    // ------------------------------------------------------------------ 11. packages
    [Fact]
    public void PackageFreezeRefundAndExpiry()
    {
        var app = Ortam.Yeni();
        var h = Hizmet(app, "Lazer bacak", 500m, "lazer_epilasyon");
        var tanim = PaketTanim(app, h);
        var m = Musteri(app, "Paket Müşterisi", "0532 111 22 33");
        var mp = Paket(app, m, tanim, Gun(-10));
        var k = app.Bul("musteri_paket", mp)!;
        // Sold 10 days ago with 60 days' validity, the package expires at day +50.
        Assert.Equal(("aktif", 4L, 400m, Gun(50)), (k.Metin("durum"), k.Tam("kalan_seans"), k.Ondalik("seans_degeri"), k.Metin("son_kullanma_tarihi")));

        // Frozen five days ago, unfrozen today: the expiry moves five days on.
        Saatle(-5, () => app.Kaydet("musteri_paket", new Kayit { ["durum"] = "donduruldu" }, mp));
        Assert.Equal(Gun(-5), app.Bul("musteri_paket", mp)!.Metin("dondurma_tarihi"));
        app.Kaydet("musteri_paket", new Kayit { ["durum"] = "aktif" }, mp);
        k = app.Bul("musteri_paket", mp)!;
        // Unfrozen today after 5 frozen days, the expiry moves from day +50 to day +55 and the
        // freeze date is cleared.
        Assert.Equal(("aktif", 5L, Gun(55)), (k.Metin("durum"), k.Tam("dondurulan_gun"), k.Metin("son_kullanma_tarihi")));
        Assert.True(k.Bos("dondurma_tarihi"));

        // A session counts; a refund suggests paid minus used sessions at the list price.
        Seans(app, mp);
        k = app.Bul("musteri_paket", mp)!;
        // One session used, three left, and the next is due 30 days after today's session.
        Assert.Equal((1L, 3L, Gun(30)), (k.Tam("kullanilan_seans"), k.Tam("kalan_seans"), k.Metin("sonraki_seans_tarihi")));
        app.Kaydet("musteri_paket", new Kayit { ["durum"] = "iade" }, mp);
        k = app.Bul("musteri_paket", mp)!;
        // The refund is 1600 paid minus 1 used × 500 list price = 1100.
        Assert.Equal(("iade", 1100m), (k.Metin("durum"), k.Ondalik("iade_tutari")));
        Assert.Contains(app.Bildirimler, b => b.Tur == "bilgi" && b.Mesaj.Contains("Önerilen iade tutarı"));
        // A refunded package refuses further sessions.
        Assert.Contains("seans düşülemez", Ortam.HataMesaji(() => Seans(app, mp)));

        // Sold 70 days ago with 60 days' validity: expired, and it refuses a session.
        var eski = Paket(app, m, tanim, Gun(-70));
        // 70 days ago plus 60 days is past today, so the package is already expired when saved.
        Assert.Equal("suresi_doldu", app.Bul("musteri_paket", eski)!.Metin("durum"));
        Assert.Contains("seans düşülemez", Ortam.HataMesaji(() => Seans(app, eski)));
        // The refused session left no row.
        Assert.Equal(0, app.Say("paket_seans", new Kosul { ["musteri_paket_id"] = eski }));
    }

    // ------------------------------------------------------------------ 12. stock
    [Fact]
    public void StockFollowsPurchaseSaleAndCountAndWarnsBelowZero()
    {
        var app = Ortam.Yeni();
        var u = app.Kaydet("urun", new Kayit
        {
            ["ad"] = "Şampuan", ["kategori"] = "sampuan_bakim", ["kullanim_turu"] = "satis", ["alis_fiyati"] = 50,
            ["satis_fiyati"] = 120, ["kdv_orani"] = 20, ["kritik_stok"] = 2, ["stok_miktari"] = 99, ["aktif"] = 1,
        }, null, null, S);
        decimal Stok() => app.Bul("urun", u)!.Ondalik("stok_miktari");
        long Hareket(string tur, decimal miktar, decimal? maliyet = null) => app.Kaydet("stok_hareket", new Kayit
        { ["tarih"] = Tr.Bugun(), ["urun_id"] = u, ["hareket_turu"] = tur, ["miktar"] = miktar, ["birim_maliyet"] = maliyet }, null, null, S);

        Assert.Equal(0m, Stok());
        // A purchase of 10 at 60 sets the stock to 10, replaces the purchase price of 50 with 60
        // and stamps the purchase date.
        Hareket("alis", 10, 60);
        Assert.Equal((10m, 60m, Tr.Bugun()), (Stok(), app.Bul("urun", u)!.Ondalik("alis_fiyati"), app.Bul("urun", u)!.Metin("son_alis_tarihi")));
        Hareket("satis", 3);
        Hareket("sayim", -2);
        // 10 − 3 sold − 2 count difference = 5, and the count movement takes a signed value.
        Assert.Equal(5m, Stok());
        // No warning while stock stays at 5.
        Assert.DoesNotContain(app.Bildirimler, b => b.Tur == "uyari");

        Hareket("satis", 8);
        // 5 − 8 = −3, and dropping below zero raises the warning.
        Assert.Equal(-3m, Stok());
        Assert.Contains(app.Bildirimler, b => b.Tur == "uyari" && b.Mesaj.StartsWith("Şampuan stoğu eksiye düştü"));

        // A zero quantity is refused; a count with zero difference gets its own message.
        Assert.Equal("Miktar sıfırdan büyük olmalı.", Ortam.HataMesaji(() => Hareket("satis", 0)));
        Assert.Contains("Sayım farkını", Ortam.HataMesaji(() => Hareket("sayim", 0)));
    }

    // ------------------------------------------------------------------ 13. devices
    [Fact]
    public void SessionShotsRaiseTheDeviceCounter()
    {
        var app = Ortam.Yeni();
        var h = Hizmet(app, "Lazer bacak", 500m, "lazer_epilasyon");
        var mp = Paket(app, Musteri(app, "Lazer Müşterisi", "0532 111 22 33"), PaketTanim(app, h), Tr.Bugun());
        // The counter opens at 1000 shots on a head with a 10000-shot life.
        var c = app.Kaydet("cihaz", new Kayit
        { ["ad"] = "Diode 1", ["cihaz_turu"] = "diode", ["acilis_atis"] = 1000, ["baslik_atis_omru"] = 10000, ["aktif"] = 1 }, null, null, S);
        (long, decimal) Sayac() { var k = app.Bul("cihaz", c)!; return (k.Tam("toplam_atis"), k.Ondalik("baslik_kalan_yuzde")); }

        // (10000 − 1000) / 10000 leaves 90% of the head.
        Assert.Equal((1000L, 90m), Sayac());
        var s1 = Seans(app, mp, c, 1500);
        // 1000 + 1500 = 2500 shots, leaving 75%.
        Assert.Equal((2500L, 75m), Sayac());
        Seans(app, mp, c, 500);
        // 2500 + 500 = 3000 shots, leaving 70%.
        Assert.Equal((3000L, 70m), Sayac());
        app.Sil("paket_seans", s1);
        // Deleting the 1500-shot session takes its shots back: 1500 total, 85% left.
        Assert.Equal((1500L, 85m), Sayac());

        // A new head at the current counter is full again; a head counter above the total is refused.
        app.Kaydet("cihaz", new Kayit { ["baslik_degisim_atis"] = 1500 }, c);
        // A head changed at 1500 has used 0 shots, so it is back to 100%.
        Assert.Equal((1500L, 100m), Sayac());
        // A head-change counter of 1501 is above the 1500 total and is refused.
        Assert.Contains("büyük olamaz", Ortam.HataMesaji(() => app.Kaydet("cihaz", new Kayit { ["baslik_degisim_atis"] = 1501 }, c)));
    }

    // ------------------------------------------------------------------ 14. card rules
    [Fact]
    public void CustomerStaffAndServiceCardRules()
    {
        var app = Ortam.Yeni();
        // One card per phone, whatever the spelling of the number.
        var m = Musteri(app, "Ayşe", "0532 111 22 33", new Kayit { ["ticari_ileti_onay"] = 1 });
        // The same digits without spaces are refused, and the message names the existing card.
        Assert.Contains("Bu telefon numarası Ayşe", Ortam.HataMesaji(() => Musteri(app, "Ayşe İkinci", "05321112233")));
        var k = app.Bul("musteri", m)!;
        // Giving each consent stamps its date.
        Assert.False(k.Bos("kvkk_riza_tarihi") || k.Bos("ileti_onay_tarihi"));
        // The card's channel field ends up as shown.
        Assert.Equal("whatsapp", k.Metin("ileti_kanallari"));

        // Withdrawing a consent clears its date.
        app.Kaydet("musteri", new Kayit { ["ticari_ileti_onay"] = 0 }, m, null, S);
        Assert.True(app.Bul("musteri", m)!.Bos("ileti_onay_tarihi"));
        app.Kaydet("musteri", new Kayit { ["kvkk_acik_riza"] = 0 }, m, null, S);
        Assert.True(app.Bul("musteri", m)!.Bos("kvkk_riza_tarihi"));

        // One staff card per program user.
        var uid = app.KullaniciOlustur("Usta Bir", "usta1@salon.local", "sifre", "personel");
        var p = Personel(app, "Usta Bir", new Kayit { ["kullanici_id"] = uid });
        // Re-saving the linked card itself is allowed.
        app.Kaydet("personel", new Kayit { ["telefon"] = "0539 000 00 00" }, p, null, S);
        // A second card linked to the same user is refused.
        Assert.Contains("başka bir personel kartına bağlı", Ortam.HataMesaji(() => Personel(app, "Usta Kopya", new Kayit { ["kullanici_id"] = uid })));

        // A before/after photo needs photo consent; a patch test needs health-data consent.
        var f = Musteri(app, "Fotoğraf Rızasız", "0533 222 33 44");
        long Kart(string tur, string? foto) => app.Kaydet("hizmet_karti", new Kayit
        { ["musteri_id"] = f, ["tarih"] = Tr.Bugun(), ["personel_id"] = p, ["tur"] = tur, ["foto_once"] = foto }, null, null, S);
        // A photo without photo consent is refused, and a patch test needs the health-data
        // consent.
        Assert.Contains("fotoğraf rızası", Ortam.HataMesaji(() => Kart("boya_formulu", "once.jpg")));
        Assert.Contains("özel nitelikli veri rızasını", Ortam.HataMesaji(() => Kart("yama_testi", null)));
        Assert.True(Kart("boya_formulu", null) > 0);
        app.Kaydet("musteri", new Kayit { ["foto_riza"] = 1 }, f, null, S);
        // Once foto_riza is saved, the same photo card is accepted.
        Assert.True(Kart("boya_formulu", "once.jpg") > 0);
    }

    // ------------------------------------------------------------------ 15. e-Arşiv
    [Fact]
    public void EarsivMarkingWritesStateAndNumber()
    {
        var app = Ortam.Yeni();
        var aid = Satis(app, Musteri(app, "Fatura Müşterisi", "0532 111 22 33"), Personel(app, "Usta"), Hizmet(app, "Kesim", 400m), "earsiv_bekliyor");
        Assert.Equal("earsiv_bekliyor", app.Bul("adisyon", aid)!.Metin("belge_durumu"));

        // The number is stored trimmed of surrounding spaces.
        SrIslemler.EarsivKesildi(app, aid, "  LVK2025000000121 ");
        var a = app.Bul("adisyon", aid)!;
        // Marking changes only the document state and number; the bill stays closed with its 400
        // total.
        Assert.Equal(("earsiv_kesildi", "LVK2025000000121", "kapandi", 400m), (a.Metin("belge_durumu"), a.Metin("e_arsiv_no"), a.Metin("durum"), a.Ondalik("toplam")));
        // One cash movement for the bill, so marking adds none.
        Assert.Equal(1, app.Say("kasa_hareket", new Kosul { ["adisyon_id"] = aid }));
        // A blank number is refused with a message.
        Assert.Equal("e-Arşiv fatura numarasını yazın.", Ortam.HataMesaji(() => SrIslemler.EarsivKesildi(app, aid, " ")));
        // A user without the right to write bills cannot overwrite the mark.
        app.Oturum(app.KullaniciOlustur("Usta", "usta@salon.local", "sifre1", "personel"));
        Assert.Equal("Adisyonlar için yazma yetkiniz yok.", Ortam.HataMesaji(() => SrIslemler.EarsivKesildi(app, aid, "X1")));
        // The refused overwrite left the earlier number in place.
        Assert.Equal("LVK2025000000121", app.Bul("adisyon", aid)!.Metin("e_arsiv_no"));
    }

    // ------------------------------------------------------------------ 16. role limits
    [Fact]
    public void StaffUserCannotBookOrMoveAndActsOnlyOnOwnAppointments()
    {
        var app = Ortam.Yeni();
        var uid = app.KullaniciOlustur("Usta Bir", "usta1@salon.local", "sifre", "personel");
        var ben = Personel(app, "Usta Bir", new Kayit { ["kullanici_id"] = uid });
        var diger = Personel(app, "Usta İki");
        var h = Hizmet(app, "Kesim", 400m);
        var m = Musteri(app, "Müşteri", "0532 111 22 33");
        var benim = Randevu(app, m, ben, h, Gun(1));
        var onun = Randevu(app, m, diger, h, Gun(1), "11:00");

        app.Oturum(uid);
        // The session now counts as the staff role.
        Assert.True(Sr.PersonelRolu(app));
        Assert.Equal("Randevu oluşturma resepsiyon yetkisindedir.", Ortam.HataMesaji(() => SrIslemler.HizliRandevu(app,
            new HizliRandevuGirdisi(m, "", "", "", [h], ben, Gun(2), "10:00", false, 0, ""))));
        Assert.Equal("Randevu taşıma resepsiyon yetkisindedir.", Ortam.HataMesaji(() =>
            SrIslemler.Tasi(app, app.Kalemler("randevu", benim)[0].Id, "14:00", ben, Gun(1))));
        Assert.Equal("Yalnız kendi randevularınızın durumunu değiştirebilirsiniz.", Ortam.HataMesaji(() => SrIslemler.DurumDegistir(app, onun, "geldi")));
        // A staff user may not confirm, cancel or reset even their own appointment.
        foreach (var d in new[] { "iptal", "onayli", "talep" })
            Assert.Equal("Randevu onayı ve iptali resepsiyon yetkisindedir.", Ortam.HataMesaji(() => SrIslemler.DurumDegistir(app, benim, d)));
        // Marking their own appointment as arrived is allowed.
        SrIslemler.DurumDegistir(app, benim, "geldi");
        Assert.Equal("geldi", app.Bul("randevu", benim)!.Metin("durum"));
        // The other staff member's appointment kept its state.
        Assert.Equal("onayli", app.Bul("randevu", onun)!.Metin("durum"));

        // The manager may move the other appointment, and the clash checks run (no override was asked).
        app.YoneticiOturumu();
        SrIslemler.Tasi(app, app.Kalemler("randevu", onun)[0].Id, "14:00", ben, Gun(1));
        // No notification mentions skipping, so the clash checks ran for the move.
        Assert.DoesNotContain(app.Bildirimler, b => b.Mesaj.Contains("atlanarak"));
        // The move set both the new start time and the new staff member on the line.
        Assert.Equal(("14:00", ben), (app.Bul("randevu", onun)!.Metin("baslangic_saati"), app.Kalemler("randevu", onun)[0].Tam("personel_id")));
    }
}
