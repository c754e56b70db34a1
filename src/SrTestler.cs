/*
 * Registers salon-specific behaviour tests with a Davranis collector. Each test builds its own
 * fixtures (staff, services, customers, products) through small helpers that save with the silent
 * option. It then drives the app through app.Kaydet, app.Bul and direct database queries, and
 * checks the results with app.Dogrula. Rejections are captured as message strings by HataMesaji,
 * so a test can assert either that a save fails or which rule stopped it. Inside each test the
 * steps depend on order: later saves update records created earlier, and the expected figures
 * assume exactly those earlier steps.
 */
using System;
using System.Linq;
using CY.Belge;
using CY.Veri;

namespace SalonRitim
{
    /// <summary>Salon &amp; Ritim'e özel sınamalar: çakışma, prim, kapora, paket, kasa, ticari ileti.</summary>
    public static class SrTestler
    {
        /// <summary>
        /// Save option passed to every fixture and test save in this class.
        /// </summary>
        private static readonly KaydetSecenek S = KaydetSecenek.SessizSecenek;

        /// <summary>Test için açık bir gün bulur.</summary>
        static string AcikGun(Uygulama app, int n)
        {
            // The closed weekday comes from the sector setting kapali_gun, with "yok" as its
            // default.
            var kapaliGun = app.SektorAyarMetin("kapali_gun", "yok");
            // Starts n days from today, so tests that use different offsets (40, 45, 50) land on
            // different days and do not collide with each other's bookings.
            var t = Tr.TarihEkle(Tr.Bugun(), n);
            while (Sr.GunAnahtari(t) == kapaliGun) t = Tr.TarihEkle(t, 1);
            // The loop moves forward one day at a time while the day key equals the closed-day
            // setting. When the setting matches no day key, the offset day is returned unchanged.
            return t;
        }

        /// <summary>
        /// Runs fn and returns an empty string if it succeeds, or the Hata message if it throws.
        /// Other exception types are not caught and propagate. Because an empty string contains no
        /// search text, a save that unexpectedly succeeds fails every Contains check below.
        /// </summary>
        static string HataMesaji(Action fn)
        {
            try { fn(); return string.Empty; }
            catch (Hata h) { return h.Message; }
        }

        /// <summary>Eksik alanları varsayılanlarıyla doldurur.</summary>
        static Kayit Birlesim(Kayit? ek, Kayit varsayilan)
        {
            // A null ek starts from an empty record, so the result holds only the defaults.
            var k = ek?.Kopya() ?? new Kayit();
            // Values already present in ek win; a default is written only for keys ek lacks. Tests
            // rely on this to override, for example, unvan or prim_orani_hizmet.
            foreach (var (a, d) in varsayilan) if (!k.ContainsKey(a)) k[a] = d;
            return k;
        }

        /// <summary>Salon personeli (usta/çırak) oluşturur.</summary>
        static long Personel(Uygulama app, string ad, string kategoriler, Kayit? ek = null)
        {
            // The defaults give seven working days, 09:00–20:00, with a 13:00–13:30 break. The
            // clash test's expected errors depend on these exact hours.
            var k = Birlesim(ek, new Kayit
            {
                ["ad_soyad"] = ad, ["unvan"] = "usta", ["aktif"] = 1,
                ["calisma_gunleri"] = "pzt,sal,car,per,cum,cmt,paz",
                ["mesai_baslangic"] = "09:00", ["mesai_bitis"] = "20:00",
                ["mola_baslangic"] = "13:00", ["mola_bitis"] = "13:30",
                ["yapabildigi_kategoriler"] = kategoriler,
            });
            // Null id and null line items, as these calls use them, create a new personel row; the
            // returned value is its id.
            return app.Kaydet("personel", k, null, null, S);
        }

        /// <summary>Hizmet oluşturur.</summary>
        static long Hizmet(Uygulama app, string ad, string kategori, int sure, decimal fiyat, Kayit? ek = null)
        {
            // KDV defaults to 20 and buffer time to 0, so a 30-minute service occupies exactly 30
            // minutes. The net amounts checked in the closing test come from this rate.
            var k = Birlesim(ek, new Kayit
            {
                ["ad"] = ad, ["kategori"] = kategori, ["sure_dk"] = sure, ["tampon_dk"] = 0,
                ["fiyat"] = fiyat, ["kdv_orani"] = 20, ["aktif"] = 1,
            });
            return app.Kaydet("hizmet", k, null, null, S);
        }

        /// <summary>Müşteri oluşturur.</summary>
        static long Musteri(Uygulama app, string ad, string tel, Kayit? ek = null)
        {
            // Customers get explicit data-processing consent by default but no commercial-message
            // consent. The messaging test depends on that default.
            var k = Birlesim(ek, new Kayit
            {
                ["ad_soyad"] = ad, ["telefon"] = tel, ["cinsiyet"] = "kadin", ["kvkk_acik_riza"] = 1,
            });
            return app.Kaydet("musteri", k, null, null, S);
        }

        /// <summary>
        /// Strict less-than comparison with a default tolerance of 0.01. The stock check passes
        /// 0.001 instead.
        /// </summary>
        static bool Yakin(decimal a, decimal b, decimal tolerans = 0.01m) => Math.Abs(a - b) < tolerans;

        /// <summary>Salon sınamalarını ekler.</summary>
        public static void Kaydet(Davranis d)
        {
            // One staff member who can only do sac_kesimi is booked repeatedly on the same open
            // day to probe each booking rule.
            d.Test("Randevu: çakışma, mesai, mola ve personel–hizmet uygunluğu denetlenir", app =>
            {
                var p = Personel(app, "Test Usta Çakışma", "sac_kesimi");
                var h = Hizmet(app, "Test kesim (çakışma)", "sac_kesimi", 30, 400m);
                var hl = Hizmet(app, "Test lazer (çakışma)", "lazer_epilasyon", 30, 900m);
                var m = Musteri(app, "Test Çakışma Müşterisi", "05559990011");
                // AcikGun keeps the booking day off the closed weekday, so no clash can come from
                // the salon being shut.
                var tarih = AcikGun(app, 40);

                // Books customer m with one line item for service hz, or the 30-minute cut h when
                // hz is 0, always with staff p. The line items travel as the fourth argument of
                // Kaydet.
                long RandevuAl(string saat, long hz = 0) => app.Kaydet("randevu", new Kayit
                {
                    ["musteri_id"] = m, ["tarih"] = tarih, ["baslangic_saati"] = saat, ["durum"] = "onayli",
                }, null, new[] { new Kayit { ["hizmet_id"] = hz != 0 ? hz : h, ["personel_id"] = p } }, S);

                // The first booking at 10:00 for a 30-minute, 400 ₺ service should produce an end
                // time of 10:30.
                var r1 = RandevuAl("10:00");
                var row = app.Bul("randevu", r1);
                app.Dogrula(row.Metin("bitis_saati") == "10:30", "Bitiş saati 10:30 olmalı, bulunan: " + row.Metin("bitis_saati"));
                app.Dogrula(Yakin(row.Ondalik("toplam_tutar"), 400m) && row.Tam("toplam_sure_dk") == 30, "Tutar 400 ₺ / süre 30 dk olmalı.");
                // The cut service carries no deposit rule, and this customer has no history, so no
                // deposit is expected.
                app.Dogrula(row.Metin("kapora_durumu") == "gerekmez", "Kaporasız hizmette kapora istenmemeli.");

                // 10:15–10:45 overlaps the 10:00–10:30 booking for the same staff member.
                var hata = HataMesaji(() => RandevuAl("10:15"));
                app.Dogrula(hata.Contains("çakışıyor"), "Aynı ustaya üst üste randevu engellenmeli. Mesaj: " + hata);
                // 19:45 plus 30 minutes ends at 20:15, past the 20:00 shift end.
                hata = HataMesaji(() => RandevuAl("19:45"));
                app.Dogrula(hata.Contains("mesai dışında"), "Mesai sonunu aşan randevu engellenmeli. Mesaj: " + hata);
                // 13:15–13:45 overlaps the 13:00–13:30 break.
                hata = HataMesaji(() => RandevuAl("13:15"));
                app.Dogrula(hata.Contains("mola"), "Mola saatine randevu engellenmeli. Mesaj: " + hata);
                // The laser service is in lazer_epilasyon, which this staff member's category list
                // does not include.
                hata = HataMesaji(() => RandevuAl("15:00", hl));
                app.Dogrula(hata.Contains("hizmetini vermiyor"), "Personelin vermediği hizmete randevu engellenmeli. Mesaj: " + hata);

                // 10:30 starts exactly where the first booking ends. Touching end and start times
                // must not count as a clash.
                app.Dogrula(RandevuAl("10:30") > 0, "Hemen ardından gelen boş saate randevu verilebilmeli.");
                var bosYerler = Sr.BosYerler(app, new[] { h }, p, tarih, 3, 1);
                // With 10:00–11:00 taken, the earliest free slot for the cut is the shift start at
                // 09:00.
                app.Dogrula(bosYerler.Count > 0 && bosYerler[0].Saat == "09:00", "En yakın boş yer 09:00 olmalı, bulunan: " + (bosYerler.Count > 0 ? bosYerler[0].Saat : "—"));
            });

            // A customer with two no-shows is booked, pays a deposit, and then cancels. The test
            // covers late cancellation, early cancellation, and carrying the deposit over to a
            // later booking.
            d.Test("Akıllı kapora: gelmeme geçmişi kapora ister, geç iptalde kapora yanar, erken iptalde devreder", app =>
            {
                var p = Personel(app, "Test Usta Kapora", "boya_rofle");
                var h = Hizmet(app, "Test boya (kapora)", "boya_rofle", 60, 1000m);
                var m = Musteri(app, "Test Kapora Müşterisi", "05559990022");

                // Geçmiş: iki kez gelmediği için sayaç 2 olsun
                foreach (var n in new[] { -20, -10 })
                    app.Kaydet("randevu", new Kayit { ["musteri_id"] = m, ["tarih"] = Tr.TarihEkle(Tr.Bugun(), n), ["baslangic_saati"] = "11:00", ["durum"] = "gelmedi" }, null,
                        new[] { new Kayit { ["hizmet_id"] = h, ["personel_id"] = p } }, S);
                // The two earlier bookings saved with status gelmedi, 20 and 10 days ago, are
                // expected to raise the customer's no-show counter to 2.
                app.Dogrula(app.Bul("musteri", m).Tam("no_show_sayisi") == 2, "Gelmeme sayacı 2 olmalı.");
                var tarih = AcikGun(app, 45);
                long RandevuAl(string saat) => app.Kaydet("randevu", new Kayit
                {
                    ["musteri_id"] = m, ["tarih"] = tarih, ["baslangic_saati"] = saat, ["durum"] = "onayli",
                }, null, new[] { new Kayit { ["hizmet_id"] = h, ["personel_id"] = p } }, S);
                var r = RandevuAl("11:00");
                var row = app.Bul("randevu", r);
                // The expected deposit is 20% of the 1000 ₺ colouring: 1000 × 0.20 = 200 ₺, with
                // status bekleniyor.
                app.Dogrula(row.Metin("kapora_durumu") == "bekleniyor" && Yakin(row.Ondalik("kapora_tutari"), 200m),
                    "İki kez gelmeyen müşteriden %20 (200 ₺) kapora beklenmeli; bulunan: " + row.Metin("kapora_durumu") + " " + row.Metin("kapora_tutari"));

                // Kapora alınır → kasaya emanet olarak yazılır
                app.Kaydet("randevu", new Kayit { ["kapora_durumu"] = "alindi", ["kapora_odeme_yontemi"] = "nakit" }, r, null, S);
                // Marking the deposit as taken is expected to create a kasa_hareket row tied to
                // the booking with category kapora. The query keeps that row for later checks.
                var kg = app.Db.Satir("SELECT * FROM `kasa_hareket` WHERE `randevu_id` = ? AND `kategori` = 'kapora'", r);
                app.Dogrula(kg != null && Yakin(kg.Ondalik("tutar"), 200m), "Alınan kapora kasaya «Kapora (emanet)» olarak yazılmalı.");

                // 2 saat kala iptal → yanar, gelir'e döner
                app.Kaydet("randevu", new Kayit { ["durum"] = "iptal", ["iptal_zamani"] = tarih + " 09:00:00", ["kapora_iade_sekli"] = "iade" }, r, null, S);
                // The cancellation is stamped 09:00 on the 11:00 booking's day, two hours ahead.
                // The test expects the deposit to burn.
                row = app.Bul("randevu", r);
                // kg?.Id ?? 0 keeps the query from dereferencing null when no deposit row was
                // found. In that case the lookup returns nothing and the assertion fails.
                var kat = app.Db.DegerMetin("SELECT `kategori` FROM `kasa_hareket` WHERE `id` = ?", kg?.Id ?? 0);
                // Burning is expected to change the status to yandi and re-categorise the same
                // cash row as yanan_kapora, rather than add a new one.
                app.Dogrula(row.Metin("kapora_durumu") == "yandi" && kat == "yanan_kapora",
                    "2 saat kala iptalde kapora yanmalı ve gelire dönmeli; bulunan: " + row.Metin("kapora_durumu") + " / " + kat);

                // Başka bir randevu için kapora al, sonra 3 gün kala iptal → devredilir
                var r2 = RandevuAl("15:00");
                // A second booking at 15:00 gets its deposit recorded as taken by bank transfer.
                // It runs 15:00–16:00, clear of the cancelled 11:00 slot and the break.
                app.Kaydet("randevu", new Kayit { ["kapora_durumu"] = "alindi", ["kapora_odeme_yontemi"] = "havale" }, r2, null, S);
                // Cancelling three days before the booking day with the devret choice is expected
                // to mark the deposit for carry-over.
                app.Kaydet("randevu", new Kayit { ["durum"] = "iptal", ["iptal_zamani"] = Tr.TarihEkle(tarih, -3) + " 10:00:00", ["kapora_iade_sekli"] = "devret" }, r2, null, S);
                app.Dogrula(app.Bul("randevu", r2).Metin("kapora_durumu") == "devredildi", "3 gün önce iptalde kapora sonraki randevuya devredilmeli.");
                // A new 16:30 booking for the same customer should pick up the carried deposit.
                var r3 = RandevuAl("16:30");
                row = app.Bul("randevu", r3);
                // kapora_devir_id must point at the cancelled booking r2, and the new booking's
                // deposit counts as already taken.
                app.Dogrula(row.Tam("kapora_devir_id") == r2 && row.Metin("kapora_durumu") == "alindi", "Yeni randevu devreden kaporayı almalı.");
                // No cash row may exist for the new booking, because the money was already
                // recorded against r2.
                app.Dogrula(app.Db.DegerTam("SELECT COUNT(*) FROM `kasa_hareket` WHERE `randevu_id` = ?", row.Id) == 0,
                    "Devreden kapora kasaya ikinci kez yazılmamalı.");
            });

            // A senior and an apprentice share one cut, and a product is sold on the same bill.
            // The test checks commission, KDV, the payment-sum rule, stock, cash and customer
            // statistics.
            d.Test("Adisyon kapanışı: usta–çırak primi, KDV, ödeme eşitliği, stok çıkışı ve kasa", app =>
            {
                // The senior earns 30% on services and 10% on products. The apprentice overrides
                // the title and earns 20% on services.
                var usta = Personel(app, "Test Usta Prim", "sac_kesimi", new Kayit { ["prim_orani_hizmet"] = 30, ["prim_orani_urun"] = 10 });
                var cirak = Personel(app, "Test Çırak Prim", "sac_kesimi", new Kayit { ["unvan"] = "cirak", ["prim_orani_hizmet"] = 20 });
                var h = Hizmet(app, "Test kesim (prim)", "sac_kesimi", 30, 600m);
                // A retail product costing 100 and selling at 240 including 20% KDV.
                var urun = app.Kaydet("urun", new Kayit
                {
                    ["ad"] = "Test şampuan", ["kategori"] = "sampuan_bakim", ["kullanim_turu"] = "satis",
                    ["alis_fiyati"] = 100, ["satis_fiyati"] = 240, ["kdv_orani"] = 20, ["kritik_stok"] = 1, ["aktif"] = 1,
                }, null, null, S);
                // Maliyet doğruluğu için girişlik mal alımı
                app.Kaydet("stok_hareket", new Kayit { ["tarih"] = Tr.Bugun(), ["urun_id"] = urun, ["hareket_turu"] = "alis", ["miktar"] = 10, ["birim_maliyet"] = 100 }, null, null, S);

                // The stock purchase of 10 units just before this sets the starting stock for the
                // later check: 10 − 2 sold = 8.
                var m = Musteri(app, "Test Adisyon Müşterisi", "05559990033");
                // The service line gives the apprentice a 25% share via personel2_pay. The product
                // line sells two units credited to the senior.
                var aid = app.Kaydet("adisyon", new Kayit { ["tarih_saat"] = Tr.Simdi(), ["musteri_id"] = m, ["durum"] = "acik" }, null, new[]
                {
                    new Kayit { ["kalem_turu"] = "hizmet", ["hizmet_id"] = h, ["personel_id"] = usta, ["personel2_id"] = cirak, ["personel2_pay"] = 25, ["miktar"] = 1 },
                    new Kayit { ["kalem_turu"] = "urun", ["urun_id"] = urun, ["personel_id"] = usta, ["miktar"] = 2 },
                }, S);

                var kal = app.Kalemler("adisyon", aid);
                // 600 ₺ including 20% KDV gives 600 / 1.2 = 500 ₺ net.
                app.Dogrula(Yakin(kal[0].Ondalik("kdv_haric"), 500m), "KDV hariç hizmet tutarı 500 olmalı.");
                // The figures match this split: the apprentice's 25% share is 125 of 500 net, and
                // 125 × 20% = 25. The senior keeps 375, and 375 × 30% = 112.50.
                app.Dogrula(Yakin(kal[0].Ondalik("prim_tutari"), 112.50m) && Yakin(kal[0].Ondalik("prim_tutari2"), 25m),
                    "Usta primi 112,50 / çırak primi 25,00 olmalı; bulunan: " + kal[0].Metin("prim_tutari") + " / " + kal[0].Metin("prim_tutari2"));
                // Two products at 240 = 480 gross, 400 net; 400 × 10% = 40.
                app.Dogrula(Yakin(kal[1].Ondalik("prim_tutari"), 40m), "Ürün primi 40 olmalı.");
                var adisyon = app.Bul("adisyon", aid);
                // 600 + 480 = 1080 gross, with KDV of 100 + 80 = 180.
                app.Dogrula(Yakin(adisyon.Ondalik("toplam"), 1080m) && Yakin(adisyon.Ondalik("kdv_tutari"), 180m), "Toplam 1080 ₺, içindeki KDV 180 ₺ olmalı.");

                // Eksik ödemeyle kapatılamaz
                var hata = HataMesaji(() => app.Kaydet("adisyon", new Kayit { ["durum"] = "kapandi", ["nakit"] = 500 }, aid, null, S));
                // Closing with only 500 cash against a 1080 total must be refused with a message
                // that payments must equal the total.
                app.Dogrula(hata.Contains("eşit olmalı"), "Eksik ödemeyle adisyon kapanmamalı. Mesaj: " + hata);
                // 580 cash + 500 card = 1080 matches the total, so this close is expected to
                // succeed and trigger stock, cash and customer updates.
                app.Kaydet("adisyon", new Kayit { ["durum"] = "kapandi", ["nakit"] = 580, ["kart"] = 500 }, aid, null, S);

                var stok = app.Db.DegerOndalik("SELECT `stok_miktari` FROM `urun` WHERE `id` = ?", urun);
                // The looser 0.001 tolerance suits a quantity. The expected 8 is 10 bought minus 2
                // sold.
                app.Dogrula(Yakin(stok, 8m, 0.001m), "Satılan 2 ürün stoktan düşmeli (8 kalmalı), bulunan: " + Tr.SayiKisa(stok, 3));
                var kasaTutar = app.Db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `kasa_hareket` WHERE `adisyon_id` = ? AND `kategori` = 'adisyon_tahsilat'", aid);
                // All collections for this bill in category adisyon_tahsilat should add up to the
                // 1080 paid, whatever the split between cash and card.
                app.Dogrula(Yakin(kasaTutar, 1080m), "Kasaya 1080 ₺ tahsilat yazılmalı, bulunan: " + Tr.SayiKisa(kasaTutar, 2));
                var mus = app.Bul("musteri", m);
                // After this single closed bill the customer should show one visit, 1080 ₺ spent,
                // and today as the last visit date.
                app.Dogrula(mus.Tam("ziyaret_sayisi") == 1 && Yakin(mus.Ondalik("toplam_harcama"), 1080m) && mus.Metin("son_ziyaret_tarihi") == Tr.Bugun(),
                    "Müşteri ziyaret istatistiği güncellenmeli.");
                // Commission is summed for the apprentice over today only. The expected assistant
                // commission is the 25 ₺ from the shared cut, with one customer.
                var pr = Sr.PrimHesapla(app, cirak, Tr.Bugun(), Tr.Bugun());
                app.Dogrula(Yakin(pr.YardimciPrimi, 25m) && pr.MusteriSayisi == 1, "Çırağın dönem yardımcı primi 25 ₺ olmalı.");

                // Kapanmış adisyona ödeme eklenemez
                hata = HataMesaji(() => app.Kaydet("adisyon", new Kayit { ["nakit"] = 600, ["kart"] = 480 }, aid, null, S));
                // The attempt just before this changes payment amounts on the closed bill. Any
                // rejection passes the check, so no particular message is required.
                app.Dogrula(hata.Length > 0, "Kapanmış adisyonun ödemesi değiştirilememeli.");
            });

            // A two-session package is sold, one session is used through a bill, and one is
            // entered by hand. The package must then be finished and refuse further sessions.
            d.Test("Paket seansı: seans düşer, ertelenmiş gelir azalır, biten pakete seans girilemez", app =>
            {
                var h = Hizmet(app, "Test lazer (paket)", "lazer_epilasyon", 30, 500m);
                // Two sessions, no bonus, 800 ₺, valid for 365 days, with sessions 30 days apart.
                var tanim = app.Kaydet("paket_tanim", new Kayit
                {
                    ["ad"] = "Test 2 seans paket", ["hizmet_id"] = h, ["seans_sayisi"] = 2, ["hediye_seans"] = 0,
                    ["fiyat"] = 800, ["gecerlilik_gun"] = 365, ["seans_araligi_gun"] = 30, ["aktif"] = 1,
                }, null, null, S);
                var m = Musteri(app, "Test Paket Müşterisi", "05559990044");
                var mp = app.Kaydet("musteri_paket", new Kayit { ["musteri_id"] = m, ["paket_tanim_id"] = tanim, ["satis_tarihi"] = Tr.Bugun(), ["pesin_odenen"] = 800 }, null, null, S);
                var paket = app.Bul("musteri_paket", mp);
                // The session value is 800 / 2 = 400 ₺. A new package should start active with
                // both sessions remaining.
                app.Dogrula(paket.Tam("kalan_seans") == 2 && Yakin(paket.Ondalik("seans_degeri"), 400m) && paket.Metin("durum") == "aktif", "Yeni paket: 2 seans, seans değeri 400 ₺, aktif olmalı.");
                app.Dogrula(paket.Metin("son_kullanma_tarihi") == Tr.TarihEkle(Tr.Bugun(), 365), "Son kullanma satıştan 365 gün sonra olmalı.");

                // Deferred revenue is read before use, because other packages may exist. The later
                // check compares against this baseline minus one session value.
                var gelir0 = Sr.ErtelenmisGelir(app);
                // A package-session line names the package instead of a service and carries no
                // staff or price.
                var aid = app.Kaydet("adisyon", new Kayit { ["tarih_saat"] = Tr.Simdi(), ["musteri_id"] = m, ["durum"] = "acik" }, null, new[]
                {
                    new Kayit { ["kalem_turu"] = "paket_seansi", ["musteri_paket_id"] = mp, ["miktar"] = 1 },
                }, S);
                // Closing with no payment fields is expected to succeed here.
                app.Kaydet("adisyon", new Kayit { ["durum"] = "kapandi" }, aid, null, S);
                paket = app.Bul("musteri_paket", mp);
                app.Dogrula(paket.Tam("kullanilan_seans") == 1 && paket.Tam("kalan_seans") == 1, "Adisyondaki seans paketten düşmeli.");
                // The next session is due 30 days from today, from seans_araligi_gun.
                app.Dogrula(paket.Metin("sonraki_seans_tarihi") == Tr.TarihEkle(Tr.Bugun(), 30), "Sonraki seans zamanı 30 gün sonra olmalı.");
                // Using one session should move 400 ₺ out of deferred revenue.
                app.Dogrula(Yakin(Sr.ErtelenmisGelir(app), gelir0 - 400m), "Ertelenmiş gelir bir seans değeri (400 ₺) azalmalı.");

                // Başka müşterinin paketinden seans düşülemez
                var m2 = Musteri(app, "Test Başka Müşteri", "05559990055");
                // The package belongs to m, so a bill for the other customer m2 that uses it must
                // be rejected as not belonging to that customer.
                var hata = HataMesaji(() => app.Kaydet("adisyon", new Kayit { ["tarih_saat"] = Tr.Simdi(), ["musteri_id"] = m2, ["durum"] = "acik" }, null, new[]
                {
                    new Kayit { ["kalem_turu"] = "paket_seansi", ["musteri_paket_id"] = mp, ["miktar"] = 1 },
                }, S));
                app.Dogrula(hata.Contains("ait değil"), "Başka müşterinin paketinden seans düşülememeli. Mesaj: " + hata);

                // Elden seans girişi: 2. seans → paket biter
                app.Kaydet("paket_seans", new Kayit { ["musteri_paket_id"] = mp, ["tarih"] = Tr.Bugun(), ["bolge"] = "koltuk_alti", ["atis_sayisi"] = 300 }, null, null, S);
                // The second session, entered directly into paket_seans with a body area and shot
                // count, uses up the last session and should set the package to bitti.
                app.Dogrula(app.Bul("musteri_paket", mp).Metin("durum") == "bitti", "Son seanstan sonra paket «Bitti» olmalı.");
                hata = HataMesaji(() => app.Kaydet("paket_seans", new Kayit { ["musteri_paket_id"] = mp, ["tarih"] = Tr.Bugun() }, null, null, S));
                // A third session on the finished package must fail; any error message passes.
                app.Dogrula(hata.Length > 0, "Biten pakete seans girilememeli.");
            });

            // Checks the commercial-message consent rule, the lost-customer list and win-back
            // conversion for two customers. One of them has consent for WhatsApp.
            d.Test("Ticari ileti onayı, kayıp müşteri ve geri kazanım dönüşümü", app =>
            {
                var p = Personel(app, "Test Usta İleti", "sac_kesimi");
                // The service is expected to repeat every 21 days; the lost-customer rule is
                // measured against this.
                var h = Hizmet(app, "Test kesim (kayıp)", "sac_kesimi", 30, 350m, new Kayit { ["tekrar_gun"] = 21 });
                var onaysizMusteri = Musteri(app, "Test Onaysız Müşteri", "05559990066");
                // Only this customer overrides the default with commercial-message consent and a
                // WhatsApp channel.
                var onayliMusteri = Musteri(app, "Test Onaylı Müşteri", "05559990077", new Kayit { ["ticari_ileti_onay"] = 1, ["ileti_kanallari"] = "whatsapp" });

                // Onay kapısı: onaysız müşteriye kampanya «atlandı»
                long MesajYaz(string tur, long mid) => app.Kaydet("mesaj_kaydi", new Kayit
                {
                    ["musteri_id"] = mid, ["kanal"] = "whatsapp", ["mesaj_turu"] = tur, ["mesaj_metni"] = "Test", ["durum"] = "gonderildi",
                }, null, null, S);
                // Every message is saved as gonderildi. The test expects the app to rewrite the
                // status when consent is missing.
                var a = MesajYaz("kampanya", onaysizMusteri);
                var row = app.Bul("mesaj_kaydi", a);
                // The campaign to the customer without consent should be flagged commercial and
                // stored as atlandi.
                app.Dogrula(row.Metin("durum") == "atlandi" && row.Tam("ticari_mi") == 1, "Onaysız müşteriye kampanya «atlandı – onay yok» olmalı.");
                var b = MesajYaz("kampanya", onayliMusteri);
                app.Dogrula(app.Bul("mesaj_kaydi", b).Metin("durum") == "gonderildi", "Onaylı müşteriye kampanya gönderilebilmeli.");
                var c = MesajYaz("hatirlatma_24s", onaysizMusteri);
                // hatirlatma_24s is an appointment reminder, so it goes through even without
                // consent.
                app.Dogrula(app.Bul("mesaj_kaydi", c).Metin("durum") == "gonderildi", "Randevu hatırlatması ticari ileti değildir, onay gerekmez.");

                // Kayıp listesi: 70 gün önce gelmiş, tekrar günü 21 → 49 gün gecikmiş
                var gelis = Tr.TarihEkle(Tr.Bugun(), -70) + " 11:00:00";
                // The visit is dated 70 days ago. With a 21-day repeat interval that is 70 − 21 =
                // 49 days overdue.
                var aid = app.Kaydet("adisyon", new Kayit { ["tarih_saat"] = gelis, ["musteri_id"] = onayliMusteri, ["durum"] = "acik" }, null, new[]
                {
                    new Kayit { ["kalem_turu"] = "hizmet", ["hizmet_id"] = h, ["personel_id"] = p },
                }, S);
                // Only a closed bill counts as a visit, so it is closed with exactly the 350 ₺
                // price.
                app.Kaydet("adisyon", new Kayit { ["durum"] = "kapandi", ["nakit"] = 350 }, aid, null, S);
                var kayip = Sr.KayipMusteriler(app, false).Select(k => k.M.Id).ToList();
                // The M of each lost-list entry is a customer record; its Id is compared.
                app.Dogrula(kayip.Contains(onayliMusteri), "70 gündür gelmeyen (tekrar günü 21) müşteri kayıp listesinde olmalı.");

                // Geri kazanım mesajından sonra yeni randevu alırsa «dönüştü» olur
                var gk = MesajYaz("geri_kazanim", onayliMusteri);
                // After the win-back message, a future booking on an open day 50 days ahead should
                // mark that message as converted.
                app.Kaydet("randevu", new Kayit { ["musteri_id"] = onayliMusteri, ["tarih"] = AcikGun(app, 50), ["baslangic_saati"] = "10:00", ["durum"] = "onayli", ["kaynak"] = "whatsapp" },
                    null, new[] { new Kayit { ["hizmet_id"] = h, ["personel_id"] = p } }, S);
                // donustu is read from the message row, not the booking.
                app.Dogrula(app.Bul("mesaj_kaydi", gk).Tam("donustu") == 1, "Geri kazanım mesajından sonra alınan randevu mesajı «dönüştü» yapmalı.");
                // İleri tarihli randevusu olan müşteri kayıp listesine girmez
                kayip = Sr.KayipMusteriler(app, false).Select(k => k.M.Id).ToList();
                // The same future booking should now keep this customer off the lost list.
                app.Dogrula(!kayip.Contains(onayliMusteri), "İleri tarihli randevusu olan müşteri kayıp sayılmamalı.");
            });

            // The day closes with a cash shortfall. The test then checks that a closed day's cash
            // movements are locked and that bill collections cannot be entered by hand.
            d.Test("Gün sonu: eşiği aşan fark açıklamasız kapanmaz, kapanan günün kasası kilitlenir", app =>
            {
                // 400 days ahead gives a date with no other cash activity, so the expected cash is
                // just this test's movement.
                var tarih = Tr.TarihEkle(Tr.Bugun(), 400);
                // A single 1000 ₺ cash income on that day is the whole expected cash balance.
                var kid = app.Kaydet("kasa_hareket", new Kayit
                {
                    ["tarih_saat"] = tarih + " 12:00:00", ["kategori"] = "diger_gelir", ["tutar"] = 1000, ["odeme_yontemi"] = "nakit", ["aciklama"] = "Test geliri",
                }, null, null, S);

                // Opening cash 0, expected 1000, counted 900, so a difference of −100 is attempted
                // with no explanation.
                var hata = HataMesaji(() => app.Kaydet("gun_sonu", new Kayit
                {
                    ["tarih"] = tarih, ["acilis_nakit"] = 0, ["sayilan_nakit"] = 900, ["durum"] = "kapandi",
                }, null, null, S));
                // The refusal message should ask for an explanation of the difference.
                app.Dogrula(hata.Contains("açıklamasını"), "100 ₺ kasa farkı açıklamasız kapanmamalı. Mesaj: " + hata);

                // The same close with an aciklama is accepted.
                var gid = app.Kaydet("gun_sonu", new Kayit
                {
                    ["tarih"] = tarih, ["acilis_nakit"] = 0, ["sayilan_nakit"] = 900, ["durum"] = "kapandi", ["aciklama"] = "Test: 100 ₺ eksik",
                }, null, null, S);
                var gunSonu = app.Bul("gun_sonu", gid);
                // Expected cash is 0 + 1000 = 1000, and the difference is counted minus expected:
                // 900 − 1000 = −100.
                app.Dogrula(Yakin(gunSonu.Ondalik("beklenen_nakit"), 1000m) && Yakin(gunSonu.Ondalik("fark"), -100m), "Beklenen nakit 1000, fark −100 olmalı.");

                hata = HataMesaji(() => app.Kaydet("kasa_hareket", new Kayit
                {
                    ["tarih_saat"] = tarih + " 15:00:00", ["kategori"] = "diger_gider", ["tutar"] = 50, ["odeme_yontemi"] = "nakit",
                }, null, null, S));
                // The attempt above adds a 50 ₺ expense at 15:00 on the closed day and must be
                // refused as already closed.
                app.Dogrula(hata.Contains("kapatılmış"), "Kapanmış güne kasa hareketi eklenememeli. Mesaj: " + hata);

                // Deleting the income on the closed day must also fail.
                hata = HataMesaji(() => app.Sil("kasa_hareket", kid));
                app.Dogrula(hata.Length > 0, "Kapanmış günün kasa hareketi silinememeli.");

                // Adisyon kaynaklı kasa hareketi elle değiştirilemez
                hata = HataMesaji(() => app.Kaydet("kasa_hareket", new Kayit
                {
                    ["tarih_saat"] = Tr.Simdi(), ["kategori"] = "adisyon_tahsilat", ["tutar"] = 10, ["odeme_yontemi"] = "nakit",
                }, null, null, S));
                // A manual cash row in category adisyon_tahsilat must be refused, with a message
                // that such rows are created automatically. It is dated now, so the closed-day
                // lock is not what stops it.
                app.Dogrula(hata.Contains("otomatik"), "Adisyon tahsilatı elle girilememeli. Mesaj: " + hata);
            });
        }
    }
}
