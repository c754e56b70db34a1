/*
 * Checks the screen models — lists, details, forms, form defaults, saves and deletes — on the
 * shared demo app or a fresh one, together with the settings screen. It covers role-based
 * visibility, virtual columns, default values, field errors, round-trip saves, password handling
 * and change announcements. Tests that switch the session on the shared demo app restore the admin
 * session in finally, so later tests see all rows. Girilen rebuilds the values a form's editable
 * inputs would send back, trimming date-times to the minute, and is used for saves that send back
 * what the form showed.
 */
using CY.Veri;
using SalonRitim;
using Xunit;

namespace SalonRitim.Tests;

/// <summary>The record screens' models (CY.Veri.Ekran): lists, details and forms under the program's rules.</summary>
public class EkranTestleri
{
    /// <summary>
    /// The first appointment in the given state, chosen by id so the choice is stable.
    /// </summary>
    static long RandevuDurumda(Uygulama app, string durum) =>
        app.Db.DegerTam("SELECT `id` FROM `randevu` WHERE `durum` = ? ORDER BY `id` LIMIT 1", durum);

    [Fact]
    public void PersonelKendiRandevularinaBakar()
    {
        var app = Ortam.Demolu;
        // Counted under the admin session before switching users.
        var tum = Ekran.Liste(app, "randevu").Satirlar.Count;
        // The first staff card linked to a program user.
        var usta = app.Db.Satir("SELECT * FROM `personel` WHERE `kullanici_id` IS NOT NULL ORDER BY `id` LIMIT 1")!;
        // A staff member's own appointments are those with at least one line assigned to them;
        // DISTINCT counts an appointment with several such lines once.
        var kendi = app.Db.KolonTam("SELECT DISTINCT `randevu_id` FROM `randevu_kalem` WHERE `personel_id` = ?", usta.Id).ToHashSet();
        try
        {
            app.Oturum(usta.Tam("kullanici_id"));
            var liste = Ekran.Liste(app, "randevu");
            Assert.NotEmpty(liste.Satirlar);
            // Strictly fewer than the admin's count, so the filter really narrows the list.
            Assert.True(liste.Satirlar.Count < tum);
            Assert.True(kendi.SetEquals(liste.Satirlar.Select(s => s.Id)));

            // A staff user with no staff card sees nothing.
            app.Oturum(app.KullaniciOlustur("Kartsız", Guid.NewGuid().ToString("N") + "@test.local", "Sifre1234", "personel"));
            Assert.Empty(Ekran.Liste(app, "randevu").Satirlar);
        }
        finally { app.YoneticiOturumu(); }
    }

    [Fact]
    public void KaraListeKirmiziBakiyeAcikHesap()
    {
        var app = Ortam.Demolu;
        var liste = Ekran.Liste(app, "musteri");
        // First throws if the demo has no blacklisted customer.
        var kara = liste.Satirlar.First(s => s.Kayit.Bool("kara_liste"));
        Assert.Equal("kirmizi", kara.Renk);
        // The virtual bakiye column must equal Sr.MusteriBakiye for every row.
        Assert.All(liste.Satirlar, s => Assert.Equal(Sr.MusteriBakiye(app, s.Id), Cevir.Ondalik(s.Kayit["bakiye"])));
        // At least one nonzero balance, so the comparison above is not only checking zeros.
        Assert.Contains(liste.Satirlar, s => Cevir.Ondalik(s.Kayit["bakiye"]) != 0);
        var i = liste.Sutunlar.ToList().FindIndex(c => c.Alan == "bakiye");
        Assert.True(i >= 0 && liste.Sutunlar[i].Sanal);

        // Filter and search narrow the same list.
        var tek = Ekran.Liste(app, "musteri", new { id = kara.Id });
        Assert.Equal(kara.Id, Assert.Single(tek.Satirlar).Id);
        // The fourth argument is a search text, here the customer's name.
        Assert.Contains(Ekran.Liste(app, "musteri", null, kara.Kayit.Metin("ad_soyad")).Satirlar, s => s.Id == kara.Id);
    }

    [Fact]
    public void TarihAraligiGunSonunaKadar()
    {
        var app = Ortam.Demolu;
        // The day part (first 10 characters) of the newest cash movement.
        var gun = app.Db.DegerMetin("SELECT substr(`tarih_saat`, 1, 10) FROM `kasa_hareket` ORDER BY `id` DESC LIMIT 1")!;
        var beklenen = app.Db.DegerTam("SELECT COUNT(*) FROM `kasa_hareket` WHERE substr(`tarih_saat`, 1, 10) = ?", gun);
        // Equal start and end days must still include that day's later times, so the count matches
        // every movement on the day.
        var liste = Ekran.Liste(app, "kasa_hareket", new Dictionary<string, object> { ["tarih_saat__bas"] = gun, ["tarih_saat__bit"] = gun });
        Assert.True(beklenen > 0);
        Assert.Equal(beklenen, liste.Satirlar.Count);
    }

    [Fact]
    public void YeniKayitVarsayilanlari()
    {
        var app = Ortam.Demolu;
        // The default start time is rounded up to the next quarter hour: a minute value of 607
        // becomes 41 × 15 = 615. It is computed before and after the call because the clock may
        // cross a quarter-hour boundary in between.
        var once = Sr.SaatYaz((int)(Math.Ceiling(Sr.GercekDk() / 15.0) * 15));
        var saat = Ekran.Form(app, "randevu").Kayit.Metin("baslangic_saati");
        var sonra = Sr.SaatYaz((int)(Math.Ceiling(Sr.GercekDk() / 15.0) * 15));
        Assert.Contains(saat, new[] { once, sonra });
        // A passed value overrides the computed default.
        Assert.Equal("09:30", Ekran.FormVarsayilanlari(app, "randevu", new { baslangic_saati = "09:30" }).Metin("baslangic_saati"));

        var sonCihaz = app.Db.DegerTam("SELECT `cihaz_id` FROM `paket_seans` WHERE `cihaz_id` IS NOT NULL ORDER BY `id` DESC LIMIT 1");
        Assert.True(sonCihaz > 0);
        // The session form defaults to the device used in the latest session.
        Assert.Equal(sonCihaz, Ekran.FormVarsayilanlari(app, "paket_seans", null).Tam("cihaz_id"));

        var yeni = Ortam.Yeni();
        // A fresh app defaults a service's KDV to 20, an explicit value wins, and after
        // sektor_kdv_orani is set to 10 the default follows it.
        Assert.Equal(20m, Cevir.Ondalik(Ekran.Form(yeni, "hizmet").Kayit["kdv_orani"]));
        Assert.Equal(1m, Cevir.Ondalik(Ekran.FormVarsayilanlari(yeni, "hizmet", new { kdv_orani = 1 })["kdv_orani"]));
        yeni.AyarYaz("sektor_kdv_orani", "10");
        Assert.Equal(10m, Cevir.Ondalik(Ekran.FormVarsayilanlari(yeni, "hizmet", null)["kdv_orani"]));
    }

    [Fact]
    public void RandevuIslemVeBelgeKosullari()
    {
        var app = Ortam.Demolu;
        var onayli = Ekran.Detay(app, "randevu", RandevuDurumda(app, "onayli"))!;
        var iptal = Ekran.Detay(app, "randevu", RandevuDurumda(app, "iptal"))!;
        var bitti = Ekran.Detay(app, "randevu", RandevuDurumda(app, "tamamlandi"))!;
        // Action 1 is open on a confirmed appointment and closed on a cancelled one, while action
        // 0 stays open on the cancelled one.
        Assert.True(onayli.Islemler[1].Acik);
        Assert.False(iptal.Islemler[1].Acik);
        Assert.True(iptal.Islemler[0].Acik);
        // Action 1 carries the appointment's id as its "id" parameter.
        Assert.Equal(onayli.Id, onayli.Islemler[1].Parametreler["id"]);
        Assert.True(onayli.Belgeler.Single(b => b.Anahtar == "randevu-onay").Acik);
        // The confirmation document is closed for a completed appointment, matching the refusal in
        // the document tests.
        Assert.False(bitti.Belgeler.Single(b => b.Anahtar == "randevu-onay").Acik);
        Assert.NotEmpty(onayli.Kalemler);
    }

    [Fact]
    public void FormKaydiAlanHatasiVeYeniId()
    {
        var app = Ortam.Yeni();
        var form = Ekran.Form(app, "musteri");
        // Empty input gives a result with field errors rather than an exception.
        var hata = Ekran.Kaydet(app, form, new Dictionary<string, object?>());
        Assert.False(hata.Basarili);
        Assert.True(hata.AlanHatalari.ContainsKey("ad_soyad"));
        var ok = Ekran.Kaydet(app, form, new Dictionary<string, object?> { ["ad_soyad"] = "Deneme Kişi", ["kara_liste"] = true });
        Assert.True(ok.Basarili);
        // A blacklisted customer's list row is red.
        Assert.Equal("kirmizi", Ekran.Liste(app, "musteri").Satirlar.Single(s => s.Id == ok.Id).Renk);
        // Sil returns null on success, and the row is gone afterwards.
        Assert.Null(Ekran.Sil(app, "musteri", ok.Id!.Value));
        Assert.Null(app.Bul("musteri", ok.Id.Value));
    }

    [Fact]
    public void AdisyonFormuBosSatiriAtlar()
    {
        var app = Ortam.Yeni();
        var h = app.Kaydet("hizmet", new Kayit { ["ad"] = "Fön", ["fiyat"] = 300m, ["sure_dk"] = 30 });
        var form = Ekran.Form(app, "adisyon");
        Assert.Contains(form.KalemAlanlari, a => a.Ad == "birim_fiyat");
        // A new line gets its fields from YeniKalem; only the first line is given a service.
        var satir = Ekran.YeniKalem(app, "adisyon");
        satir["hizmet_id"] = h;
        // The second, untouched line is skipped, so a single line is saved.
        var sonuc = Ekran.Kaydet(app, form, new Dictionary<string, object?>(), [satir, Ekran.YeniKalem(app, "adisyon")]);
        Assert.True(sonuc.Basarili, sonuc.Hata);
        var kalem = Assert.Single(app.Kalemler("adisyon", sonuc.Id!.Value));
        // The line's amount, 300, is taken from the service's price.
        Assert.Equal(300m, kalem.Ondalik("tutar"));
        Assert.Equal(300m, Assert.Single(Ekran.Detay(app, "adisyon", sonuc.Id.Value)!.Kalemler).Kayit.Ondalik("tutar"));
    }

    /// <summary>The entered values as the form's inputs give them back untouched: date-times to the minute.</summary>
    static Dictionary<string, object?> Girilen(FormModeli form) => form.Alanlar.Where(f => !f.SaltOkunur).ToDictionary(f => f.Alan.Ad,
        f => f.Alan.Tip == "tarih_saat" && form.Kayit.Metin(f.Alan.Ad) is { Length: 19 } z ? z[..16] + ":00" : form.Kayit[f.Alan.Ad]);

    [Fact]
    public void KapaliAdisyondaYalnizBelgeDegisir()
    {
        var app = Ortam.Demolu;
        var id = app.Db.DegerTam("SELECT `id` FROM `adisyon` WHERE `durum` = 'kapandi' ORDER BY `id` LIMIT 1");
        // The stored time is given seconds of :37, so it differs from the ":00" that Girilen sends
        // back.
        app.Db.Sorgu("UPDATE `adisyon` SET `tarih_saat` = substr(`tarih_saat`, 1, 16) || ':37' WHERE `id` = ?", id);
        var zaman = app.Bul("adisyon", id)!.Metin("tarih_saat");
        var form = Ekran.Form(app, "adisyon", id);
        var girilen = Girilen(form);
        // belge_durumu is flipped so the save has a real change.
        girilen["belge_durumu"] = form.Kayit.Metin("belge_durumu") == "gerekmez" ? "okc" : "gerekmez";
        var sonuc = Ekran.Kaydet(app, form, girilen);
        Assert.True(sonuc.Basarili, sonuc.Hata);
        Assert.Equal(girilen["belge_durumu"], app.Bul("adisyon", id)!.Metin("belge_durumu"));
        // The stored time keeps its :37, so only the document state changed on the closed bill.
        Assert.Equal(zaman, app.Bul("adisyon", id)!.Metin("tarih_saat"));
    }

    [Fact]
    public void YeniKayitBugunleBaslar()
    {
        var app = Ortam.Yeni();
        // The fourth argument presets kategori on the new record.
        var form = Ekran.Form(app, "kasa_hareket", null, new { kategori = "diger_gider" });
        var girilen = Girilen(form);
        girilen["tutar"] = 150m;
        var sonuc = Ekran.Kaydet(app, form, girilen);
        Assert.True(sonuc.Basarili, sonuc.Hata);
        // The 150 lands in today's cash expense, so the new record is dated today.
        Assert.Equal(150m, Sr.GunOzetiHesapla(app, Tr.Bugun()).NakitGider);
        // The day-end form also defaults to today.
        Assert.Equal(Tr.Bugun(), Ekran.Form(app, "gun_sonu").Kayit.Metin("tarih"));
    }

    [Fact]
    public void KullaniciFormuSifreyleGirisAcar()
    {
        var app = Ortam.Yeni();
        // The e-mail has a leading space and capitals; the later logins with the trimmed lowercase
        // form succeed.
        var kisi = new Dictionary<string, object?> { ["ad_soyad"] = "Resepsiyon Bir", ["eposta"] = " Resepsiyon@Salon.Test", ["rol"] = "resepsiyon" };
        Dictionary<string, object?> Ile(string sifre, string tekrar, string? ad = "Resepsiyon Bir") =>
            new(kisi) { ["ad_soyad"] = ad, [Ekran.SifreAlani] = sifre, [Ekran.SifreTekrarAlani] = tekrar };
        var sayi = app.Say("kullanici");
        // Mismatched passwords give an error on the password field, and a null name gives one on
        // ad_soyad.
        Assert.True(Ekran.Kaydet(app, Ekran.Form(app, "kullanici"), Ile("gizli123", "gizli124")).AlanHatalari.ContainsKey(Ekran.SifreAlani));
        Assert.True(Ekran.Kaydet(app, Ekran.Form(app, "kullanici"), Ile("gizli123", "gizli123", null)).AlanHatalari.ContainsKey("ad_soyad"));
        // Neither failed save added a user.
        Assert.Equal(sayi, app.Say("kullanici"));

        var sonuc = Ekran.Kaydet(app, Ekran.Form(app, "kullanici"), Ile("gizli123", "gizli123"));
        Assert.True(sonuc.Basarili, sonuc.Hata);
        // A wrong password fails; the right one logs in with the chosen role.
        Assert.False(app.GirisYap("resepsiyon@salon.test", "baska123"));
        Assert.True(app.GirisYap("resepsiyon@salon.test", "gizli123"));
        Assert.Equal("resepsiyon", app.Kimlik.Rol);

        app.YoneticiOturumu();
        // Saving the existing user with a new password replaces the old one.
        Assert.True(Ekran.Kaydet(app, Ekran.Form(app, "kullanici", sonuc.Id), Ile("yenisi99", "yenisi99")).Basarili);
        Assert.False(app.GirisYap("resepsiyon@salon.test", "gizli123"));
        Assert.True(app.GirisYap("resepsiyon@salon.test", "yenisi99"));
    }

    [Fact]
    public void RolYalnizKendiEkranlariniAcar()
    {
        var app = Ortam.Yeni();
        // The fresh app's session opens the commission page.
        Assert.True(app.Kimlik.Acar("prim"));
        app.Oturum(app.KullaniciOlustur("Usta", "usta@test.local", "Sifre1234", "personel"));
        Assert.True(app.Kimlik.Acar("randevu-takvimi") && app.Kimlik.Acar("sira") && app.Kimlik.Acar("fiyat-tarifesi"));
        // A "personel" user opens the calendar, queue and price list but not commission or the
        // till pages.
        Assert.False(app.Kimlik.Acar("prim") || app.Kimlik.Acar("gunluk-kasa") || app.Kimlik.Acar("kasa"));
    }

    [Fact]
    public void YalnizBasariliEkranKaydiDuyurulur()
    {
        var app = Ortam.Yeni();
        var kesim = app.Kaydet("hizmet", new Kayit { ["ad"] = "Kesim", ["kategori"] = "sac_kesimi", ["sure_dk"] = 30, ["fiyat"] = 400m, ["aktif"] = 1 });
        var duyurular = new List<string>();
        void Dinle(string tablo) => duyurular.Add(tablo);
        // Degisti is static, so the handler is removed in finally to keep it from seeing other
        // tests' saves.
        KayitIslemleri.Degisti += Dinle;
        try
        {
            // With no staff in the fresh app the quick booking fails, and the failure announces
            // nothing.
            Assert.Contains("müsait personel yok", Ortam.HataMesaji(() => SrIslemler.HizliRandevu(app,
                new HizliRandevuGirdisi(0, "Ayşe", "05320000000", "", [kesim], 0, Ortam.Gun(3), "10:00", false, 0, ""))));
            Assert.Empty(duyurular);
            var sonuc = Ekran.Kaydet(app, Ekran.Form(app, "musteri"), new Dictionary<string, object?> { ["ad_soyad"] = "Deneme Kişi" });
            // A successful screen save announces its table once, and the delete announces it
            // again.
            Assert.Equal(["musteri"], duyurular);
            Assert.Null(Ekran.Sil(app, "musteri", sonuc.Id!.Value));
            Assert.Equal(["musteri", "musteri"], duyurular);
        }
        finally { KayitIslemleri.Degisti -= Dinle; }
    }

    [Fact]
    public void AyarlarBelgeVeMesajaUlasir()
    {
        var app = Ortam.Demolu;
        AyarEkrani.Kaydet(app, new Dictionary<string, object?> { ["firma_adres"] = "Deneme Sk. No: 7 Bursa", ["firma_iban"] = "TR33 0006 1005 1978 6457 8413 26" });
        // An open appointment with a pending deposit is chosen; both its PDF and its confirmation
        // message must carry the saved address and IBAN.
        var r = app.Db.Satir("SELECT * FROM `randevu` WHERE `durum` IN ('onayli','talep') AND `kapora_durumu` = 'bekleniyor' ORDER BY `id` LIMIT 1")!;
        var (pdf, _) = BelgeTestleri.PdfOku(CY.Belge.BelgeServisi.Olustur(app, "randevu", r.Id, "randevu-onay").Pdf());
        // Spaces are stripped because wrapping drops them in the extracted PDF text.
        Assert.Contains("DenemeSk.No:7Bursa", pdf.Replace(" ", ""));
        Assert.Contains("TR330006100519786457841326", pdf.Replace(" ", ""));
        Assert.Contains("(IBAN: TR33 0006 1005 1978 6457 8413 26)", Sr.MesajMetni(app, "randevu_onayi", Sr.RandevuDegiskenleri(app, r)));
    }

    [Fact]
    public void AyarlarSablonuVeKasaEsiginiDegistirir()
    {
        var app = Ortam.Yeni();
        var d = new Dictionary<string, string> { ["ad"] = "Ayşe", ["saat"] = "10:00" };
        // The built-in text is read before overriding, so that saving an empty template can be
        // shown to bring it back.
        var hazir = Sr.MesajMetni(app, "hatirlatma_24s", d);
        AyarEkrani.Kaydet(app, new Dictionary<string, object?> { ["sablon_hatirlatma_24s"] = "Yarın {saat} sizi bekliyoruz {ad}" });
        Assert.Equal("Yarın 10:00 sizi bekliyoruz Ayşe", Sr.MesajMetni(app, "hatirlatma_24s", d));
        AyarEkrani.Kaydet(app, new Dictionary<string, object?> { ["sablon_hatirlatma_24s"] = "" });
        Assert.Equal(hazir, Sr.MesajMetni(app, "hatirlatma_24s", d));

        AyarEkrani.Kaydet(app, new Dictionary<string, object?> { ["kasa_fark_esigi"] = 150m });
        app.Kaydet("kasa_hareket", new Kayit { ["tarih_saat"] = Tr.Simdi(), ["kategori"] = "diger_gelir", ["tutar"] = 1000m, ["odeme_yontemi"] = "nakit" });
        KasaIslemleri.GunSonu(app, new GunSonuGirdisi(900, null, "", false, 0));
        // With 1000 cash income and 900 counted, fark is 900 − 1000 = −100; the threshold was set
        // to 150 just before.
        Assert.Equal(-100m, app.Listele("gun_sonu").Single().Ondalik("fark"));

        app.Oturum(app.KullaniciOlustur("Usta", "usta@test.local", "Sifre1234", "personel"));
        // Only an admin may save settings, even with no values.
        Assert.Contains("yalnız yönetici", Ortam.HataMesaji(() => AyarEkrani.Kaydet(app, new Dictionary<string, object?>())));
    }
}
