/*
 * Handles the salon's appointment and walk-in queue actions, message sending, e-Arşiv marking of
 * bills and draft earnings records, all as static methods that receive the running Uygulama. Most
 * methods follow the same order. They check permission and role first, then write fields through
 * app.Kaydet. Where the notice needs values only known after the save, such as randevu_no, sira_no
 * or bitis_saati, they re-read the record with app.Bul. They then report through app.Bildir.
 * Failures are thrown as Hata to the caller. MesajGonder and HakedisOlustur catch them instead and
 * turn them into notices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Arayuz;
using CY.Veri;

namespace SalonRitim
{
    public static class SrIslemler
    {
        /// <summary>
        /// Used when turning numbers into notice text, so the digits do not depend on the current
        /// thread culture.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Randevu yazma izni olmayan kullanıcıyı durdurur.</summary>
        private static void YazmaYetkisi(Uygulama app)
        {
            // Shared gate for DurumDegistir, KaporaAl, Tasi and HizliRandevu; it runs before any
            // record is read.
            if (!app.Kimlik.Izin("randevu", "yaz"))
                throw new Hata("Randevu güncelleme yetkiniz yok.");
        }

        /// <summary>
        /// Randevu durumunu değiştirir. Kayıt tamamlandığında bağlanan adisyon bildirimde belirtilir.
        /// </summary>
        public static void DurumDegistir(Uygulama app, long id, string yeni)
        {
            YazmaYetkisi(app);
            var r = app.Bul("randevu", id);
            // A missing record and an unknown status key give the same error; yeni must be a key
            // of Sr.RandevuDurum, which also supplies the label shown in the notice below.
            if (r == null || !Sr.RandevuDurum.ContainsKey(yeni))
                throw new Hata("Randevu ya da durum bulunamadı.");

            // Personel rolündekiler yalnız kendi randevularının durumunu değiştirebilir;
            // onay, iptal ve talep resepsiyonun işidir.
            if (Sr.PersonelRolu(app))
            {
                // One line of the appointment assigned to one of the caller's own personnel ids is
                // enough, even if other lines belong to someone else.
                if (!app.Db.KolonTam("SELECT `personel_id` FROM `randevu_kalem` WHERE `randevu_id` = ?", id)
                         .Intersect(Sr.BenimPersonellerim(app)).Any())
                    throw new Hata("Yalnız kendi randevularınızın durumunu değiştirebilirsiniz.");
                // These three statuses stay blocked for staff even on their own appointments;
                // other statuses such as tamamlandi pass.
                if (yeni == "iptal" || yeni == "onayli" || yeni == "talep")
                    throw new Hata("Randevu onayı ve iptali resepsiyon yetkisindedir.");
            }

            app.Kaydet("randevu", new Kayit { ["durum"] = yeni }, id);
            // The copy read at the start predates the save, so it is replaced before the notice is
            // built.
            r = app.Bul("randevu", id);   // adisyon bağlandıysa adisyon_id dolu gelir
            app.Bildir("basari", r.Metin("randevu_no") + ": " + Sr.RandevuDurum[yeni]
                + (yeni == "tamamlandi" && !r.Bos("adisyon_id") ? " — adisyon açıldı, ödemeyi Hızlı kasadan alın." : "."));
        }

        /// <summary>
        /// Kaporayı alındı olarak işaretler; ödeme yöntemi geçersizse nakit sayılır.
        /// </summary>
        public static void KaporaAl(Uygulama app, long id, string yontem)
        {
            YazmaYetkisi(app);
            // Both checks must pass: the write permission above and the reception role here.
            if (!app.Kimlik.RolIzinli(new[] { "resepsiyon" }))
                throw new Hata("Kapora tahsilatı resepsiyon yetkisindedir.");
            app.Kaydet("randevu", new Kayit
            {
                ["kapora_durumu"]      = "alindi",
                ["kapora_odeme_yontemi"] = yontem != null && Sr.Odeme.ContainsKey(yontem) ? yontem : "nakit",
            }, id);
            app.Bildir("basari", "Kapora alındı ve kasaya «Kapora (emanet)» olarak yazıldı.");
        }

        /// <summary>
        /// Moves one appointment line to a new time, and optionally to new staff and a new date, by
        /// shifting the whole appointment start; only non-staff roles may do it, and the notice
        /// text is also returned.
        /// </summary>
        public static string Tasi(Uygulama app, long kalemId, string saat, long personelId, string tarih)
        {
            YazmaYetkisi(app);
            if (Sr.PersonelRolu(app)) throw new Hata("Randevu taşıma resepsiyon yetkisindedir.");
            var k = app.Db.Satir("SELECT * FROM `randevu_kalem` WHERE `id` = ?", kalemId);
            // The parent appointment is found through the line's randevu_id; when the line is
            // missing, r is left null so the single check below covers both cases.
            var r = k == null ? null : app.Bul("randevu", k.Tam("randevu_id"));
            if (r == null || k == null) throw new Hata("Taşınacak randevu bulunamadı.");

            // Only tur randevulu with status talep, onayli or geldi can move; any other type or
            // status is rejected.
            if (r.Metin("tur") != "randevulu"
                || (r.Metin("durum") != "talep" && r.Metin("durum") != "onayli" && r.Metin("durum") != "geldi"))
                throw new Hata("Yalnız başlamamış randevular taşınabilir.");

            // Taşınan kalemin randevu başlangıcına göre sapması korunur; randevu başlangıcı buna göre kaydırılır.
            var kalemler = app.Kalemler("randevu", r.Id);
            // The reference start is the first line's baslangic, falling back to the appointment's
            // baslangic_saati, then to 0 when neither parses.
            int eskiBaslangic = (kalemler.Count > 0 ? Sr.Dk(kalemler[0]["baslangic"]) : null)
                                 ?? Sr.Dk(r["baslangic_saati"]) ?? 0;
            int oncekiBaslangic                = Sr.Dk(k["baslangic"]) ?? eskiBaslangic;
            int offset                          = oncekiBaslangic - eskiBaslangic;          // kalemlerin aralarındaki sapma
            // Worked case: first line at 600 and moved line at 645 give offset 45; requesting 840
            // gives a new appointment start of 795, so the moved line lands on 840 and keeps its
            // gap from the others.
            int yeniBaslangic                 = (Sr.Dk(saat) ?? 0) - offset;                // randevu baslangicina gore

            // Happens when the requested time is smaller than the offset, including an unparsable
            // saat, which is read as 0.
            if (yeniBaslangic < 0) throw new Hata("Bu saate taşınamaz.");

            foreach (var c in kalemler)
                if (c.Id == k.Id && personelId > 0) c["personel_id"] = personelId;

            // An empty or unparsable tarih keeps the current date; the line list is passed so the
            // staff change is saved together with the header.
            app.Kaydet("randevu", new Kayit { ["tarih"] = Alan.TarihCoz(tarih) ?? r.Metin("tarih"),
                ["baslangic_saati"] = Sr.SaatYaz(yeniBaslangic) }, r.Id, kalemler);
            var sonuc = r.Metin("randevu_no") + " " + Sr.SaatYaz(yeniBaslangic) + " saatine taşındı.";
            app.Bildir("basari", sonuc);
            return sonuc;
        }

        /// <summary>
        /// Hızlı randevu: müşteri bulunur ya da açılır, her hizmet için bir kalem yazılır;
        /// personel verilmediyse seçilen saatte müsait ilk personel atanır.
        /// </summary>
        public static long HizliRandevu(Uygulama app, HizliRandevuGirdisi g)
        {
            YazmaYetkisi(app);
            if (Sr.PersonelRolu(app)) throw new Hata("Randevu oluşturma resepsiyon yetkisindedir.");
            long musteriId   = g.MusteriId;
            string yeniAd    = (g.YeniAd ?? "").Trim();
            string yeniTel   = (g.YeniTelefon ?? "").Trim();
            // An empty source is treated as a phone booking; this raw value is what the
            // appointment stores.
            string kaynak    = string.IsNullOrEmpty(g.Kaynak) ? "telefon" : g.Kaynak;

            if (musteriId == 0 && yeniTel.Length > 0)
                musteriId = app.Db.DegerTam(
                    "SELECT `id` FROM `musteri` WHERE `telefon` = ?", Alan.TelefonCoz(yeniTel));
            // A new card is opened only when no match was found and both name and phone are given;
            // with a name alone, musteriId stays 0 and the name is kept on the appointment
            // instead.
            if (musteriId == 0 && yeniAd.Length > 0 && yeniTel.Length > 0)
            {
                // Minimal kayıt: yalnız ad ve telefon alınır.
                string k = kaynak == "instagram" ? "instagram" : kaynak == "google" ? "google"
                         : kaynak == "online" ? "online" : kaynak is "salonda" or "yoldan" ? "yoldan" : "diger";
                musteriId = app.Kaydet("musteri", new Kayit { ["ad_soyad"] = yeniAd, ["telefon"] = yeniTel, ["kaynak"] = k }, secenek: KaydetSecenek.SessizSecenek);
                app.Bildir("bilgi", yeniAd + " için müşteri kartı açıldı (yalnız ad ve telefon). KVKK formunu ilk ziyarette imzalatın.");
            }

            // Non-positive service ids are dropped before the empty check.
            var hizmetler = g.Hizmetler.Where(h => h > 0).ToList();
            if (hizmetler.Count == 0) throw new Hata("En az bir hizmet seçin.");
            string tarih     = Alan.TarihCoz(g.Tarih) ?? Tr.Bugun();
            long   pid       = g.PersonelId;
            if (pid == 0)
            {
                // ada göre sıralı aktif personelden, tüm hizmetleri yapabilen ve o saatte müsait olan ilki
                int? saatDk = Sr.Dk(g.Saat);
                // Service ids with no row are skipped, so they do not count toward duration or
                // skill checks.
                var hizmetSatirlari = hizmetler.Select(x => Sr.Satir(app, "hizmet", x)).Where(x => x != null).ToList();
                // Each service counts sure_dk with a floor of 5 plus tampon_dk; for example 30+10
                // and 3+0 give 45.
                int toplamSure = hizmetSatirlari.Sum(hz => Math.Max(5, (int)hz.Tam("sure_dk")) + (int)hz.Tam("tampon_dk"));
                foreach (var p in app.Db.Satirlar("SELECT * FROM `personel` WHERE `aktif` = 1 ORDER BY `ad_soyad`"))
                    if (saatDk.HasValue
                        && hizmetSatirlari.All(hz => Sr.PersonelYapabilir(p, hz))
                        && Sr.Musaitlik(app, p, tarih, saatDk.Value, saatDk.Value + toplamSure) == null)
                    { pid = p.Id; break; }
                if (pid == 0)
                    throw new Hata("Seçilen saatte bu hizmet(ler) için müsait personel yok. «En yakın boş yer» aramasını kullanın.");
            }

            // Every line gets the same staff, whether it was given or picked above.
            var kalemler = hizmetler.Select(h => new Kayit { ["hizmet_id"] = h, ["personel_id"] = pid }).ToList();
            long id = app.Kaydet("randevu", new Kayit
            {
                ["tur"]            = "randevulu",
                ["musteri_id"]     = musteriId > 0 ? musteriId : (object)null,
                ["musteri_adi"]    = musteriId > 0 ? null : yeniAd,
                ["tarih"]          = tarih,
                ["baslangic_saati"] = g.Saat,
                ["durum"]          = g.Talep ? "talep" : "onayli",
                ["kaynak"]         = kaynak,
                ["musteri_paket_id"] = g.MusteriPaketId > 0 ? g.MusteriPaketId : (object)null,
                ["notlar"]         = string.IsNullOrWhiteSpace(g.Not) ? (object)null : g.Not.Trim(),
            }, null, kalemler);
            // Re-read so the notice can show randevu_no, bitis_saati and the deposit fields set
            // during the save.
            var s = app.Bul("randevu", id);
            app.Bildir("basari", s.Metin("randevu_no") + " kaydedildi: " + Tr.TarihBicim(s["tarih"])
                + " " + s.Metin("baslangic_saati") + "–" + s.Metin("bitis_saati")
                + (s.Metin("kapora_durumu") == "bekleniyor"
                   ? " · kapora bekleniyor: " + Tr.ParaBicim(s["kapora_tutari"]) : "")
                + ". Onay mesajını aşağıdaki listeden gönderebilirsiniz.");
            return id;
        }


        // ----------------------------------------------------------- sıra ekranı
        // Bugünün işi: bekleyen → işlemde → (tamam/gitti).

        private static void SiraYetkisi(Uygulama app)
        {
            // Same permission as YazmaYetkisi, with a queue-specific message.
            if (!app.Kimlik.Izin("randevu", "yaz")) throw new Hata("Sıra kaydı yetkiniz yok.");
        }

        /// <summary>Usta yalnız KENDİ sırasındaki müşteriyi yönetebilir.</summary>
        private static void KendiMi(Uygulama app, long randevuId)
        {
            // Non-staff roles skip the ownership check entirely.
            if (!Sr.PersonelRolu(app)) return;
            if (!app.Db.KolonTam("SELECT `personel_id` FROM `randevu_kalem` WHERE `randevu_id` = ?", randevuId)
                .Intersect(Sr.BenimPersonellerim(app)).Any())
                throw new Hata("Yalnız kendi sıranızdaki müşterileri yönetebilirsiniz.");
        }

        /// <summary>
        /// Kasadaki «+ Sıra ekle» formu. Telefonu kayıtlı müşteri varsa o bağlanır; yoksa ad
        /// verildiyse yeni kart açılır.
        /// </summary>
        public static long SiraEkle(Uygulama app, long hizmetId, string ad, string tel, long personelId)
        {
            SiraYetkisi(app);
            // A zero id and an id with no service row both give the same error.
            if (hizmetId == 0 || Sr.Satir(app, "hizmet", hizmetId) == null) throw new Hata("Hizmet seçin.");
            ad = (ad ?? "").Trim(); tel = (tel ?? "").Trim();

            long? musteriId = null;
            if (tel.Length > 0)
            {
                // A returned 0 becomes null, so musteriId is either a real id or null.
                long m = app.Db.DegerTam("SELECT `id` FROM `musteri` WHERE `telefon` = ?", Alan.TelefonCoz(tel));
                musteriId = m > 0 ? m : null;
                // A card is opened only for an unknown phone together with a name; a name without
                // a phone creates no card.
                if (musteriId == null && ad.Length > 0)
                    musteriId = app.Kaydet("musteri", new Kayit { ["ad_soyad"] = ad, ["telefon"] = tel,
                        ["kaynak"] = "yoldan" }, secenek: KaydetSecenek.SessizSecenek);
            }
            // For example, an unknown phone with no name is rejected here.
            if (musteriId == null && ad.Length == 0)
                throw new Hata("Müşterinin adını ya da kayıtlı telefonunu yazın.");

            // Personel verilmediyse: personel rolünde kendisi, değilse en erken boşalacak usta.
            long pid = personelId;
            // FirstOrDefault gives 0 when the caller has no personnel ids, which then falls
            // through to EnErkenUsta.
            if (Sr.PersonelRolu(app) && pid == 0) pid = Sr.BenimPersonellerim(app).FirstOrDefault();
            if (pid == 0) pid = Sr.EnErkenUsta(app, hizmetId) ?? 0;
            if (pid == 0) throw new Hata("Bu hizmeti verebilecek, bugün çalışan ve sıra ekranında görünen usta yok.");
            // Queue entries are always today's date with status geldi and a single line for the
            // chosen service and staff.
            long id = app.Kaydet("randevu", new Kayit
            {
                ["tur"] = "siradan", ["musteri_id"] = musteriId,
                ["musteri_adi"] = musteriId != null ? null : ad,
                ["tarih"] = Tr.Bugun(), ["durum"] = "geldi", ["kaynak"] = "yoldan",
            }, null, new[] { new Kayit { ["hizmet_id"] = hizmetId, ["personel_id"] = pid } });
            // sira_no, tahmini_baslama and tahmini_bekleme_dk are read after the save for the
            // notice.
            var s = app.Bul("randevu", id);
            app.Bildir("basari", "Sıra no " + s.Tam("sira_no").ToString(Inv) + " · "
                + Sr.Ad(app, "personel", pid, "ad_soyad") + " · tahmini başlama " + s.Metin("tahmini_baslama")
                + " (yaklaşık " + s.Tam("tahmini_bekleme_dk").ToString(Inv) + " dk bekleme).");
            return id;
        }

        public static void SiraCagir(Uygulama app, long id)
        {
            SiraYetkisi(app); KendiMi(app, id);
            var r = app.Bul("randevu", id) ?? throw new Hata("Kayıt bulunamadı.");
            // Usta başına tek «işlemde»: usta bugün başka bir müşteriyle işlemdeyse çağrı reddedilir.
            long pid = app.Db.DegerTam("SELECT `personel_id` FROM `randevu_kalem` WHERE `randevu_id` = ? ORDER BY `id` LIMIT 1", id);
            // Looks for any other of today's records for the same staff that is already islemde;
            // the id <> ? condition lets a record be called again without blocking itself.
            string mesgul = app.Db.DegerMetin(
                "SELECT r.`randevu_no` FROM `randevu` r JOIN `randevu_kalem` rk ON rk.`randevu_id` = r.`id` " +
                "WHERE rk.`personel_id` = ? AND r.`tarih` = ? AND r.`durum` = 'islemde' AND r.`id` <> ? LIMIT 1",
                pid, Tr.Bugun(), id);
            if (!string.IsNullOrEmpty(mesgul))
                throw new Hata("Usta şu an başka bir müşteriyle (" + mesgul + ") işlemde; önce onu bitirin.");
            app.Kaydet("randevu", new Kayit { ["durum"] = "islemde" }, id);
            app.Bildir("basari", SrArayuz.MusteriAdi(app, r) + " koltuğa alındı.");
        }

        public static void SiraBitir(Uygulama app, long id)
        {
            SiraYetkisi(app); KendiMi(app, id);
            app.Kaydet("randevu", new Kayit { ["durum"] = "tamamlandi" }, id);
            var r = app.Bul("randevu", id); 
            app.Bildir("basari", SrArayuz.MusteriAdi(app, r) + " tamamlandı; adisyon kasaya düştü.");
        }

        public static void SiraGitti(Uygulama app, long id)
        {
            SiraYetkisi(app); KendiMi(app, id);
            // Leaving without service is stored as a cancellation with a fixed reason.
            app.Kaydet("randevu", new Kayit { ["durum"] = "iptal", ["iptal_nedeni"] = "Sırada beklemeden ayrıldı" }, id);
            app.Bildir("bilgi", "Kayıt sıradan çıkarıldı (beklemeden ayrıldı).");
        }

        public static void SiraMesaj(Uygulama app, long id)
        {
            SiraYetkisi(app);
            var r = app.Bul("randevu", id);
            // A missing record and a missing reception role give the same message.
            if (r == null || !app.Kimlik.RolIzinli(new[] { "resepsiyon" }))
                throw new Hata("Mesaj gönderilemedi.");
            string govde = Sr.MesajMetni(app, "sira_cagrisi", Sr.RandevuDegiskenleri(app, r));
            // MesajKaydet returns the link to open, or null when no usable phone was found; the
            // log record is written in both cases.
            string bag   = Sr.MesajKaydet(app, "sira_cagrisi", r.Bos("musteri_id") ? (long?)null : r.Tam("musteri_id"),
                   govde, new MesajEk(null, null, id, null, null));
            // Runs before the null check so the message log view is refreshed even for a failed
            // record.
            SrArayuz.Duyur("mesaj_kaydi");
            if (bag == null)
                throw new Hata("Müşterinin geçerli telefonu yok; mesaj kaydı «hata» olarak işaretlendi.");
            Ileti.Baglanti(bag); app.Bildir("basari", "Mesaj kaydı yazıldı; WhatsApp açılıyor.");
        }

        // -------------------------------------------------------- mesajlar
        // Her gönderim önce kayda düşer, ardından WhatsApp bağlantısı açılır.

        /// <summary>Mesaj düğmeleri için ortak yol: şablon türü + hedef → kayıt + WhatsApp.</summary>
        public static bool MesajGonder(Uygulama app, string tur, MesajHedefi h)
        {
            // Validation and Hata failures become error notices and a false result; other
            // exception types are not caught here.
            try
            {
                if (!Sr.MesajTuru.ContainsKey(tur)) throw new Hata("Mesaj türü geçersiz.");
                // A null or non-positive customer id becomes null.
                long? musteriId = h.MusteriId is > 0 ? h.MusteriId
                                                     : (long?)null;
                MesajEk ek = new MesajEk(null, null, null, null, null);
                var vars = new Dictionary<string, string>(StringComparer.Ordinal);

                // Source priority is appointment, then package, then customer alone; the
                // appointment's or package's own customer replaces h.MusteriId.
                if (h.RandevuId is > 0)
                {
                    var r = app.Bul("randevu", h.RandevuId.Value) ?? throw new Hata("Randevu bulunamadı.");
                    vars = Sr.RandevuDegiskenleri(app, r);
                    musteriId = r.Bos("musteri_id") ? (long?)null : r.Tam("musteri_id");
                    ek = ek with { RandevuId = r.Id };
                }
                else if (h.MusteriPaketId is > 0)
                {
                    var mp = app.Bul("musteri_paket", h.MusteriPaketId.Value) ?? throw new Hata("Paket bulunamadı.");
                    vars = Sr.PaketDegiskenleri(app, mp);
                    musteriId = mp.Tam("musteri_id");
                    ek = ek with { MusteriPaketId = mp.Id };
                }
                else if (musteriId != null)         // yalnız müşteri: ad, son hizmet ve son ziyaretten bu yana geçen gün
                {
                    var m = Sr.Satir(app, "musteri", musteriId) ?? throw new Hata("Müşteri bulunamadı.");
                    string hiz = Sr.Ad(app, "hizmet", m["son_hizmet_id"], "ad");
                    vars["ad"]  = Sr.IlkAd(m.Metin("ad_soyad"));
                    // Falls back to the word hizmet when the last service has no name.
                    vars["hizmet"] = hiz.Length > 0 ? hiz : "hizmet";
                    // gun stays empty when the customer has no last visit date.
                    vars["gun"] = m.Bos("son_ziyaret_tarihi") ? "" : Tr.GunFarki(m["son_ziyaret_tarihi"], Tr.Bugun()).ToString(Inv);
                }

                // Only the kampanya type needs campaign text; the stored campaign name is cut to
                // 250 characters.
                if (tur == "kampanya")
                {
                    string kampanya = (h.Kampanya ?? "").Trim();
                    if (kampanya.Length == 0) throw new Hata("Kampanya metnini yazın.");
                    vars["kampanya"] = kampanya;
                    ek = ek with { KampanyaAdi = Tr.Kisalt(kampanya, 250) };
                }
                // Atla marks the record as atlandi through its Durum value.
                if (h.Atla) ek = ek with { Durum = "atlandi" };

                string  govde = Sr.MesajMetni(app, tur, vars);
                string? bag   = Sr.MesajKaydet(app, tur, musteriId, govde, ek);
                SrArayuz.Duyur("mesaj_kaydi", "randevu");
                if (bag != null) { Ileti.Baglanti(bag); app.Bildir("basari", "Mesaj kaydı yazıldı; WhatsApp açılıyor."); return true; }
                // Without a link, the newest mesaj_kaydi row tells a consent skip apart from a
                // phone error.
                app.Bildir("uyari", app.Db.Satir("SELECT `durum` FROM `mesaj_kaydi` ORDER BY `id` DESC LIMIT 1")?.Metin("durum") == "atlandi"
                       ? "Müşterinin ticari ileti onayı (WhatsApp kanalı) yok; mesaj gönderilmedi ve «atlandı – onay yok» olarak kaydedildi."
                       : "Müşterinin geçerli telefonu yok; mesaj kaydı «hata» olarak işaretlendi.");
                // True here means the record was written even though no message was sent.
                return true;
            }
            catch (DogrulamaHatasi x) { app.Bildir("hata", string.Join(" ", x.Hatalar.Values)); }
            catch (Hata x)            { app.Bildir("hata", x.Message); }
            return false;
        }

        /// <summary>
        /// Adisyonu verilen e-Arşiv fatura numarasıyla «e-Arşiv kesildi» olarak işaretler.
        /// </summary>
        public static void EarsivKesildi(Uygulama app, long id, string no)
        {
            // A null or blank number is rejected before anything is written.
            no = (no ?? "").Trim();
            if (no.Length == 0) throw new Hata("e-Arşiv fatura numarasını yazın.");
            app.Kaydet("adisyon", new Kayit { ["belge_durumu"] = "earsiv_kesildi", ["e_arsiv_no"] = no }, id);
            app.Bildir("basari", "Adisyon «e-Arşiv kesildi» olarak işaretlendi.");
        }

        /// <summary>
        /// Seçilen personeller için taslak hakediş kaydı üretir (prim_hakedis, durum
        /// 'taslak'). Yalnız yönetici kullanabilir.
        /// </summary>
        public static int HakedisOlustur(Uygulama app, IEnumerable<long> personeller, string bas, string bit)
        {
            // A non-manager gets an error notice and 0 instead of an exception.
            if (!app.Kimlik.Yonetici) { app.Bildir("hata", "Hakediş oluşturma yönetici yetkisindedir."); return 0; }
            int olusan = 0;
            // Each staff member is saved on its own; a Hata for one is reported with that person's
            // name and the loop continues.
            foreach (long pid in personeller)
                try
                {
                    app.Kaydet("prim_hakedis", new Kayit
                    {
                        ["personel_id"] = pid, ["donem_baslangic"] = bas, ["donem_bitis"] = bit, ["durum"] = "taslak",
                    }, secenek: KaydetSecenek.SessizSecenek);
                    olusan++;
                }
                catch (Hata x) { app.Bildir("uyari", Sr.Ad(app, "personel", pid, "ad_soyad") + ": " + x.Message); }
            // A success notice is shown when at least one record was created, otherwise a warning.
            app.Bildir(olusan > 0 ? "basari" : "uyari",
                       olusan > 0 ? olusan + " personel için taslak hakediş oluşturuldu. Kontrol edip onaylayın; «Ödendi» yapılınca kasaya çıkış yazılır."
                                  : "Hakediş oluşturulmadı. Personel seçin.");
            return olusan;
        }
    }
}
