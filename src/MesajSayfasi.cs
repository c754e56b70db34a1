/*
 * Builds the bulk WhatsApp message page and returns it as page content. The selected tab comes
 * from the page context parameters, and each tab fills the same table from its own query over
 * appointments, customer packages or customers. Every row shows a customer cell, an info cell, a
 * template-based message preview and a status badge taken from the newest matching `mesaj_kaydi`
 * row. Where a button is shown, it comes from `Wa`, which calls `SrIslemler.MesajGonder` and
 * refreshes the page when that returns true. Tab switches and the campaign form go through `Git`,
 * which replaces all parameters before refreshing, so each render depends only on the current
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace SalonRitim
{
    /// <summary>
    /// Toplu mesaj merkezi (WhatsApp wa.me). Her sekme bir mesaj kuyruğudur; gönderilen ya da
    /// atlanan kayıt işaretlenir. Ticari iletiler yalnız ticari ileti onayı olan müşteriye
    /// (6563 sayılı Kanun) gönderilir; onayı olmayan kayıt «Onay yok · atla» ile atlanabilir.
    /// </summary>
    public static class MesajSayfasi
    {
        /// <summary>
        /// Invariant culture keeps the "HH:mm" and "yyyy-MM-dd HH:mm:ss" strings used in query
        /// conditions independent of the machine locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// The order here is the order of the tab bar. The keys are matched by the switch in `Ciz`,
        /// and the start of `Ciz` checks the requested key against them, which lets the title
        /// lookup use `First` without failing.
        /// </summary>
        static readonly KeyValuePair<string, string>[] Sekmeler = new[]
        {
            new KeyValuePair<string, string>("onay", "Onay mesajı"),
            new KeyValuePair<string, string>("yarin", "Yarın (24 saat)"),
            new KeyValuePair<string, string>("bugun", "Bugün (2 saat)"),
            new KeyValuePair<string, string>("kayip", "Kayıp müşteri"),
            new KeyValuePair<string, string>("dogum", "Doğum günü"),
            new KeyValuePair<string, string>("paket_seans", "Seans zamanı"),
            new KeyValuePair<string, string>("paket_bitiyor", "Paketi bitenler"),
            new KeyValuePair<string, string>("kampanya", "Kampanya"),
            new KeyValuePair<string, string>("iys", "İYS listesi")
        };

        public static object Ciz(Uygulama app, SayfaBaglami b)
        {
            // A missing parameter falls back to "yarin", and the next line does the same for any
            // key not in `Sekmeler`, so the rest of the method always sees a known tab.
            string sekme = b.Al("sekme") ?? "yarin";
            if (Sekmeler.All(s => s.Key != sekme)) { sekme = "yarin"; }
            string bugun = Tr.Bugun();
            // Both dates are computed once per render, so every query in this call uses the same
            // today and tomorrow.
            string yarin = Tr.TarihEkle(bugun, 1, "day");

            // These are the default five columns, and the last one, with an empty header, holds
            // the action button. Each row array below must have five cells to match; only the
            // "iys" tab replaces this set.
            TabloSutunu[] sutunlar =
            {
                new TabloSutunu("Müşteri", false, "1.4*", 150, false),
                new TabloSutunu("Bilgi", false, "1.5*", 150, true),
                new TabloSutunu("Mesaj", false, "3*", 220, true),
                new TabloSutunu("Durum", false, "Auto", 0, false),
                new TabloSutunu(string.Empty, false, "Auto", 0, false)
            };
            List<object[]> satirlar = new List<object[]>();
            string bilgi = string.Empty;
            // Optional element placed between the info box and the table: the campaign form or the
            // CSV button. For the other tabs it stays null.
            UIElement toplu = null;

            switch (sekme)
            {
                // Both reminder tabs share one body, and `alan` selects both the message template
                // and the log type. The "bugun" condition adds a lower bound on start time, so
                // appointments that already started today drop out; zero-padded "HH:mm" strings
                // compare correctly, e.g. "09:30" sorts before "14:00".
                case "bugun":
                case "yarin":
                    string alan = sekme == "yarin" ? "hatirlatma_24s" : "hatirlatma_2s";
                    Kosul kosul = sekme == "yarin"
                        ? new Kosul { ["tarih"] = yarin, ["durum"] = "onayli", ["tur"] = "randevulu" }
                        : new Kosul { ["tarih"] = bugun, ["durum"] = "onayli", ["tur"] = "randevulu", ["baslangic_saati >="] = Saat.Simdi.ToString("HH:mm", Inv) };
                    bilgi = sekme == "yarin"
                        ? "Yarınki randevular için 24 saat hatırlatması. Gönderilen randevu «24 saat hatırlatması gönderildi» olarak işaretlenir; no-show raporunda etkisi görülür."
                        : "Bugünkü randevular için 2 saat önce hatırlatma.";
                    // At most 80 confirmed, appointment-type records, earliest first.
                    foreach (Kayit r in app.Listele("randevu", kosul, "tarih ASC, baslangic_saati ASC", 80))
                    {
                        // Passing the appointment id makes `SonKayit` look up the log by
                        // appointment with no day window, so a reminder sent for this appointment
                        // counts no matter how long ago it was.
                        Kayit kayit = SonKayit(app, alan, null, r.Id);
                        Kayit m = Sr.Satir(app, "musteri", r["musteri_id"]);
                        string mesaj = Sr.MesajMetni(app, alan, Sr.RandevuDegiskenleri(app, r));
                        // Copying the id into a local gives each row's click handler its own
                        // appointment id.
                        long rid = r.Id;
                        UIElement bilgiHucresi = Ui.Dikey(4,
                            SrArayuz.Baglanti(Tr.TarihBicim(r["tarih"]) + " " + r.Metin("baslangic_saati"), () => Gezgin.Ac("randevu", rid)),
                            r.Metin("kapora_durumu") == "bekleniyor" ? Ui.Rozet("Kapora bekleniyor", "sari", true) : null);
                        satirlar.Add(new object[]
                        {
                            MusteriHucresi(m, r.Metin("musteri_adi")),
                            bilgiHucresi,
                            Onizleme(mesaj),
                            DurumRozeti(kayit),
                            m == null ? Ui.Ipucu("Müşteri kartı yok")
                                : Wa(app, b, alan, new MesajHedefi(rid, null, null, null, false), kayit != null ? "Yeniden gönder" : "WhatsApp'ta aç")
                        });
                    }
                    break;
                // Covers appointments from today onward that are either confirmed or still
                // requested.
                case "onay":
                    string onayAlan = "randevu_onayi";
                    Kosul onayKosul = new Kosul { ["tarih >="] = bugun, ["durum"] = new[] { "onayli", "talep" }, ["tur"] = "randevulu" };
                    bilgi = "Randevu onay mesajı bilgilendirme iletisidir; ticari ileti onayı gerekmez. Kaporası beklenen randevularda mesaj kapora ve IBAN bilgisini içerir.";
                    foreach (Kayit r in app.Listele("randevu", onayKosul, "tarih ASC, baslangic_saati ASC", 80))
                    {
                        Kayit kayit = SonKayit(app, onayAlan, null, r.Id);
                        // An appointment whose confirmation was already sent or skipped leaves
                        // this list entirely, so the tab shows only pending confirmations.
                        if (kayit != null)
                        {
                            continue;
                        }
                        Kayit m = Sr.Satir(app, "musteri", r["musteri_id"]);
                        string mesaj = Sr.MesajMetni(app, onayAlan, Sr.RandevuDegiskenleri(app, r));
                        long rid = r.Id;
                        UIElement bilgiHucresi = Ui.Dikey(4,
                            SrArayuz.Baglanti(Tr.TarihBicim(r["tarih"]) + " " + r.Metin("baslangic_saati"), () => Gezgin.Ac("randevu", rid)),
                            r.Metin("kapora_durumu") == "bekleniyor" ? Ui.Rozet("Kapora bekleniyor", "sari", true) : null);
                        satirlar.Add(new object[]
                        {
                            MusteriHucresi(m, r.Metin("musteri_adi")),
                            bilgiHucresi,
                            Onizleme(mesaj),
                            DurumRozeti(kayit),
                            m == null ? Ui.Ipucu("Müşteri kartı yok")
                                : Wa(app, b, onayAlan, new MesajHedefi(rid, null, null, null, false), kayit != null ? "Yeniden gönder" : "WhatsApp'ta aç")
                        });
                    }
                    break;
                case "paket_seans":
                    bilgi = "Son seans + seans aralığına göre sonraki seans zamanı gelen (2 gün içinde) aktif paketler. Bilgilendirme mesajıdır.";
                    // The condition has only an upper bound, so packages whose next session date
                    // is already past are listed too, not just those due within two days.
                    foreach (Kayit mp in app.Listele("musteri_paket", new Kosul { ["durum"] = "aktif", ["sonraki_seans_tarihi <="] = Tr.TarihEkle(bugun, 2, "day") }, "sonraki_seans_tarihi ASC", 80))
                    {
                        // Raw count query: a customer who already has a requested or confirmed
                        // appointment from today on is skipped.
                        if (app.Db.DegerTam("SELECT COUNT(*) FROM `randevu` WHERE `musteri_id` = ? AND `tarih` >= ? AND `durum` IN ('talep','onayli')", mp.Tam("musteri_id"), bugun) > 0)
                        {
                            continue; /* halihazırda randevusu olanı rahatsız etme */
                        }
                        Kayit m = Sr.Satir(app, "musteri", mp["musteri_id"]);
                        string mesaj = Sr.MesajMetni(app, "paket_seans", Sr.PaketDegiskenleri(app, mp));
                        // Duplicate check by customer over the last 7 days. Once a log exists, the
                        // action cell is null and no button is offered.
                        Kayit kayit = SonKayit(app, "paket_seans", mp.Tam("musteri_id"), null, 7);
                        satirlar.Add(new object[]
                        {
                            MusteriHucresi(m),
                            PaketIsim(app, mp, "Seans zamanı " + Tr.TarihBicim(mp["sonraki_seans_tarihi"]) + " · kalan " + mp.Tam("kalan_seans")),
                            Onizleme(mesaj),
                            DurumRozeti(kayit),
                            kayit != null ? (UIElement)null
                                : Wa(app, b, "paket_seans", new MesajHedefi(null, mp.Id, null, null, false))
                        });
                    }
                    break;
                case "paket_bitiyor":
                    bilgi = "Kalan seansı 1 olan ya da 30 gün içinde süresi dolacak aktif paketler (yenileme fırsatı). Ticari iletidir.";
                    string pbLimit = Tr.TarihEkle(bugun, 30, "day");
                    // The 300-row cap is applied before the filter below, so the tab can show
                    // fewer packages than qualify.
                    foreach (Kayit mp in app.Listele("musteri_paket", new Kosul { ["durum"] = "aktif" }, "son_kullanma_tarihi ASC", 300))
                    {
                        // A package stays when it has at most one session left, or when its expiry
                        // is set and not later than `pbLimit`. Examples: three sessions left with
                        // expiry in 20 days stays; three left and no expiry is skipped; one left
                        // always stays.
                        if (mp.Tam("kalan_seans") > 1 && (mp.Bos("son_kullanma_tarihi") || string.CompareOrdinal(mp.Metin("son_kullanma_tarihi"), pbLimit) > 0))
                        {
                            continue;
                        }
                        Kayit m = Sr.Satir(app, "musteri", mp["musteri_id"]);
                        string mesaj = Sr.MesajMetni(app, "paket_bitiyor", Sr.PaketDegiskenleri(app, mp));
                        // Renewal messages are suppressed for 14 days after a send or skip for the
                        // same customer.
                        Kayit kayit = SonKayit(app, "paket_bitiyor", mp.Tam("musteri_id"), null, 14);
                        satirlar.Add(new object[]
                        {
                            MusteriHucresi(m),
                            PaketIsim(app, mp, "Kalan " + mp.Tam("kalan_seans") + " · son kullanma " + Tr.TarihBicim(mp["son_kullanma_tarihi"])),
                            Onizleme(mesaj),
                            DurumRozeti(kayit),
                            kayit != null ? (UIElement)null
                                : Wa(app, b, "paket_bitiyor", new MesajHedefi(null, mp.Id, null, null, false), "WhatsApp'ta aç", Gonderebilir(m))
                        });
                    }
                    break;
                case "kayip":
                    // The info text shows the sector setting "kayip_carpani" to two digits, with
                    // 1.5 used as the fallback value passed in.
                    bilgi = "Son ziyaretinden bu yana, son hizmetinin tekrar günü × " + Tr.SayiKisa(app.SektorAyarOndalik("kayip_carpani", 1.5m), 2) + " süreyi aşan ve ileri tarihli randevusu olmayan müşteriler (toplam harcamaya göre). Geri kazanım ticari iletidir; onayı olmayanlara gönderilmez.";
                    foreach (KayipMusteri k in Sr.KayipMusteriler(app, false).Take(100))
                    {
                        Kayit m = k.M;
                        // Template variables: first name, last service (the word "son" when empty)
                        // and days since the visit, written with invariant digits.
                        string mesaj = Sr.MesajMetni(app, "geri_kazanim", new Dictionary<string, string>
                        {
                            { "ad", Sr.IlkAd(m.Metin("ad_soyad")) }, { "hizmet", k.Hizmet.Length > 0 ? k.Hizmet : "son" }, { "gun", k.Gecen.ToString(Inv) }
                        });
                        // Uses the default 30-day window, so a customer contacted or skipped
                        // within a month shows a status badge and no button.
                        Kayit kayit = SonKayit(app, "geri_kazanim", m.Id);
                        satirlar.Add(new object[]
                        {
                            MusteriHucresi(m),
                            SrArayuz.IkiSatir(k.Gecen + " gün önce · " + (k.Hizmet.Length > 0 ? k.Hizmet : "—") + " (tekrar " + k.Tekrar + " gün)", Tr.ParaBicim(m["toplam_harcama"]) + " · " + m.Tam("ziyaret_sayisi") + " ziyaret"),
                            Onizleme(mesaj),
                            DurumRozeti(kayit),
                            kayit != null ? (UIElement)null
                                : Wa(app, b, "geri_kazanim", new MesajHedefi(null, null, m.Id, null, false), "WhatsApp'ta aç", Gonderebilir(m))
                        });
                    }
                    break;
                case "dogum":
                    bilgi = "Bugün doğum günü olan müşteriler. Doğum günü mesajı ticari iletidir; yalnız onay veren müşterilere gönderilir.";
                    foreach (Kayit m in Sr.DogumGunleri(app))
                    {
                        string mesaj = Sr.MesajMetni(app, "dogum_gunu", new Dictionary<string, string> { { "ad", Sr.IlkAd(m.Metin("ad_soyad")) } });
                        // One-day window: a log from the last 24 hours hides the button, so a
                        // second send on the same birthday is not offered.
                        Kayit kayit = SonKayit(app, "dogum_gunu", m.Id, null, 1);
                        string dogumTarihi = m.Metin("dogum_tarihi");
                        // Age is the current year minus the first four characters parsed as a
                        // year. A value that is too short or does not parse counts as year 0, so
                        // the age shown is the current year itself.
                        int yas = Saat.Simdi.Year - (dogumTarihi.Length >= 4 && int.TryParse(dogumTarihi.Substring(0, 4), NumberStyles.Integer, Inv, out int yv) ? yv : 0);
                        satirlar.Add(new object[] { MusteriHucresi(m), yas + " yaşında", Onizleme(mesaj), DurumRozeti(kayit), kayit != null ? (UIElement)null : Wa(app, b, "dogum_gunu", new MesajHedefi(null, null, m.Id, null, false), "WhatsApp'ta aç", Gonderebilir(m)) });
                    }
                    break;
                case "kampanya":
                    // The campaign text and gender live in page parameters. The form button writes
                    // them back through `Git`, and the recipient list is built on the next render.
                    string kampanya = (b.Al("kampanya") ?? string.Empty).Trim();
                    string cinsiyet = b.Al("cinsiyet") ?? string.Empty;
                    // Any value other than the two known keys means all genders.
                    if (cinsiyet != "kadin" && cinsiyet != "erkek") { cinsiyet = string.Empty; }
                    MetinAlani metinKutu = Ui.UzunMetin("Kampanya metni", kampanya, "ör. Kasım ayına özel keratin bakımda %20 indirim!");
                    metinKutu.Kutu.MinHeight = 52;
                    SecimAlani cinsSecim = Ui.Secim("Cinsiyet", new[] { new KeyValuePair<string, string>("kadin", "Kadın"), new KeyValuePair<string, string>("erkek", "Erkek") }, cinsiyet.Length > 0 ? cinsiyet : null, "Tümü");
                    // `Git` drops empty values, so choosing "Tümü" removes the gender parameter
                    // instead of storing an empty one.
                    Button hazirla = Ui.Buton("Alıcı listesini hazırla", "ikincil", "liste", () => Git(b, ("sekme", "kampanya"), ("kampanya", (metinKutu.Deger ?? string.Empty).Trim()), ("cinsiyet", cinsSecim.SeciliDeger)));
                    hazirla.HorizontalAlignment = HorizontalAlignment.Left;
                    toplu = Ui.Kart(Ui.Dikey(12, Ui.Form((metinKutu, AlanGenisligi.Tam), (cinsSecim, AlanGenisligi.UcteBir)), hazirla));
                    bilgi = "Kampanya mesajı yalnız ticari elektronik ileti onayı ve WhatsApp kanalı onayı olan müşterilere hazırlanır (6563 sayılı Kanun). Onaysız müşteriler listede yer almaz.";
                    // No recipients are listed until there is campaign text.
                    if (kampanya.Length > 0)
                    {
                        // The query filters on commercial consent and blacklist; the
                        // `Gonderebilir` check in the loop also requires the WhatsApp channel.
                        Kosul aliciKosul = new Kosul { ["ticari_ileti_onay"] = 1, ["kara_liste"] = 0 };
                        if (cinsiyet.Length > 0) { aliciKosul["cinsiyet"] = cinsiyet; }
                        // The denominator counts every customer of the chosen gender, with or
                        // without consent, so the summary reads as eligible out of all.
                        int toplam = app.Say("musteri", cinsiyet.Length > 0 ? new Kosul { ["cinsiyet"] = cinsiyet } : new Kosul());
                        // Deduplication is by customer plus the text truncated to 250 characters,
                        // with no time window. The same text is never offered twice to a logged
                        // customer, while new text gives a fresh list.
                        string kampanyaAdi = Tr.Kisalt(kampanya, 250);
                        foreach (Kayit m in app.Listele("musteri", aliciKosul, "son_ziyaret_tarihi DESC", 100))
                        {
                            if (!Gonderebilir(m))
                            {
                                continue;
                            }
                            string mesaj = Sr.MesajMetni(app, "kampanya", new Dictionary<string, string> { { "ad", Sr.IlkAd(m.Metin("ad_soyad")) }, { "kampanya", kampanya } });
                            Kayit kayit = app.Db.Satir("SELECT * FROM `mesaj_kaydi` WHERE `mesaj_turu` = 'kampanya' AND `musteri_id` = ? AND `kampanya_adi` = ? AND `durum` IN ('gonderildi','atlandi') ORDER BY `id` DESC LIMIT 1", m.Id, kampanyaAdi);
                            satirlar.Add(new object[]
                            {
                                MusteriHucresi(m), "Son ziyaret " + Tr.TarihBicim(m["son_ziyaret_tarihi"]), Onizleme(mesaj), DurumRozeti(kayit),
                                kayit != null ? (UIElement)null : Wa(app, b, "kampanya", new MesajHedefi(null, null, m.Id, kampanya, false), "WhatsApp'ta aç")
                            });
                        }
                        // `satirlar.Count` counts rows after the WhatsApp filter, taken from at
                        // most 100 queried customers.
                        bilgi += " Onaylı alıcı: " + satirlar.Count + " / " + toplam + " müşteri.";
                    }
                    break;
                case "iys":
                    // The same list, up to 5000 customers, feeds both the table and the CSV
                    // export, so the file matches what is shown.
                    List<Kayit> iysListesi = app.Listele("musteri", new Kosul { ["ticari_ileti_onay"] = 1 }, "ad_soyad ASC", 5000);
                    bilgi = "Ticari ileti onayı veren müşteriler ve kanalları. İYS'ye (İleti Yönetim Sistemi) yükleme için hazırlık listesidir; program İYS'ye doğrudan bağlanmaz. CSV sütunlarını İYS toplu yükleme şablonuyla eşleyin.";
                    // The four columns here replace the defaults, and each row below has four
                    // cells to match.
                    sutunlar = new[] { new TabloSutunu("Müşteri", false, "1.5*", 0, false), new TabloSutunu("Kanallar", false, "1.5*", 0, true), new TabloSutunu("Onay tarihi", false, "Auto", 0, false), new TabloSutunu("KVKK rıza", false, "Auto", 0, false) };
                    foreach (Kayit m in iysListesi)
                    {
                        satirlar.Add(new object[] { MusteriHucresi(m), app.Goster("musteri", "ileti_kanallari", m["ileti_kanallari"]), Tr.TarihSaatBicim(m["ileti_onay_tarihi"]), SrArayuz.EvetHayirRozeti(m["kvkk_acik_riza"]) });
                    }
                    Button iys = Ui.Buton("İYS hazırlık listesi (CSV)", "ikincil", "indir", () => IysListesi(app, iysListesi));
                    iys.HorizontalAlignment = HorizontalAlignment.Left;
                    toplu = iys;
                    break;
            }

            // Choosing a tab goes through `Sec` and `Git`, which clear all parameters, so campaign
            // text and gender are lost when switching tabs.
            Border sekmeCubugu = SrArayuz.SekmeCubugu(Sekmeler, sekme, k => Sec(b, k));
            // The title carries the number of rows this tab produced.
            string baslik = Sekmeler.First(s => s.Key == sekme).Value + " (" + satirlar.Count + ")";
            TabloGorunumu tablo = Ui.Tablo(sutunlar, satirlar, null, null, "Bu sekmede mesaj bekleyen kayıt yok.", true);
            TextBlock ipucu = Ui.Ipucu("WhatsApp mesajı wa.me bağlantısıyla, kendi WhatsApp uygulamanızdan gönderilir (SMS paketi gerekmez). Her gönderim «Mesaj kayıtları» listesine düşer; şablonları Ayarlar › Program Ayarları sekmesinden düzenleyebilirsiniz.");
            ipucu.TextWrapping = TextWrapping.Wrap;

            UIElement icerik = Ui.Dikey(16, sekmeCubugu,
                Ui.Uyari(bilgi, "bilgi"),
                toplu,
                Ui.Kart(tablo, baslik),
                ipucu);
            // Besides the body, the page has one header action that opens the message log list.
            return new SayfaIcerigi(icerik) { Aksiyonlar = { Ui.Buton("Mesaj kayıtları", "hayalet", "liste", () => Gezgin.Liste("mesaj_kaydi")) } };
        }

        /// <summary>WhatsApp butonu; onay yoksa «Onay yok · atla» butonu. Gönderim ya da atlamadan sonra sayfa yenilenir.</summary>
        static UIElement Wa(Uygulama app, SayfaBaglami b, string tur, MesajHedefi hedef, string etiket = "WhatsApp'ta aç", bool onayVar = true)
        {
            // Without consent, the skip button sends a copy of the target with `Atla` set, made
            // with a `with` expression, so the caller's `hedef` is unchanged.
            if (!onayVar)
            {
                return SrArayuz.KucukButon("Onay yok · atla", "hayalet", "kapat", () => { if (SrIslemler.MesajGonder(app, tur, hedef with { Atla = true })) { b.Yenile(); } }, "Ticari ileti onayı olmadığı için mesaj gönderilmez; «atlandı – onay yok» kaydı yazılır.");
            }
            // The page refreshes only when `MesajGonder` returns true, so a cancelled or failed
            // send leaves the table as it was.
            return SrArayuz.KucukButon(etiket, "basari", "whatsapp", () => { if (SrIslemler.MesajGonder(app, tur, hedef)) { b.Yenile(); } }, "Mesaj kaydı yazılır ve WhatsApp açılır");
        }

        /// <summary>Son gönderim ya da atlama kaydı: randevuya göre; randevu yoksa müşterinin son <paramref name="gun"/> gündeki kaydı.</summary>
        static Kayit SonKayit(Uygulama app, string tur, long? musteriId, long? randevuId = null, int gun = 30)
        {
            // The appointment branch ignores both `musteriId` and `gun`, and any log for the
            // appointment counts.
            if (randevuId.HasValue && randevuId.Value > 0)
            {
                return app.Db.Satir("SELECT * FROM `mesaj_kaydi` WHERE `mesaj_turu` = ? AND `randevu_id` = ? AND `durum` IN ('gonderildi','atlandi') ORDER BY `id` DESC LIMIT 1", tur, randevuId.Value);
            }
            // A null or non-positive customer id gives no record, which `DurumRozeti` shows as
            // "Bekliyor".
            if (!musteriId.HasValue || musteriId.Value <= 0)
            {
                return null;
            }
            // The window is measured from now. With `gun` = 7, only logs whose `tarih_saat` is at
            // or after the timestamp seven days back qualify, compared as formatted text.
            return app.Db.Satir("SELECT * FROM `mesaj_kaydi` WHERE `mesaj_turu` = ? AND `musteri_id` = ? AND `durum` IN ('gonderildi','atlandi') AND `tarih_saat` >= ? ORDER BY `id` DESC LIMIT 1",
                tur, musteriId.Value, Saat.Simdi.AddDays(-gun).ToString("yyyy-MM-dd HH:mm:ss", Inv));
        }

        /// <summary>Paket satırı: paket adı ve alt bilgi; tıklanınca müşteri paketi açılır.</summary>
        static UIElement PaketIsim(Uygulama app, Kayit mp, string alt)
        {
            long mpId = mp.Id;
            // The package name is looked up from the definition, and the click opens the customer
            // package by its copied id.
            return SrArayuz.IkiSatir(Sr.Ad(app, "paket_tanim", mp["paket_tanim_id"], "ad"), alt, false, () => Gezgin.Ac("musteri_paket", mpId));
        }

        static void Git(SayfaBaglami b, params (string anahtar, string deger)[] p)
        {
            // All existing parameters are cleared first, so any key not passed in, such as
            // campaign text, is dropped. Null or empty values are not stored.
            b.Parametreler.Clear();
            foreach ((string anahtar, string deger) in p)
            {
                if (!string.IsNullOrEmpty(deger))
                {
                    b.Parametreler[anahtar] = deger;
                }
            }
            b.Yenile();
        }

        /// <summary>
        /// Switching tabs keeps only the tab key.
        /// </summary>
        static void Sec(SayfaBaglami b, string k) { Git(b, ("sekme", k)); }

        /// <summary>Uzun metin kırpılarak ön izleme; araç ipucunda tam metin.</summary>
        static UIElement Onizleme(string metin)
        {
            // The cell shows up to 110 characters, and the tooltip on the next line keeps the full
            // text.
            TextBlock t = Ui.Yazi(Tr.Kisalt(metin, 110), true, 12, false, true);
            t.ToolTip = metin;
            return t;
        }

        /// <summary>İYS hazırlık listesi: ticari ileti onaylı müşterilerin kanal bazlı CSV dökümü (program İYS'ye bağlanmaz).</summary>
        static void IysListesi(Uygulama app, List<Kayit> liste)
        {
            string[] ust = { "Ad soyad", "Telefon (uluslararası)", "E-posta", "İzin türü", "Onay durumu", "Onay tarihi", "İzin kaynağı" };
            List<IReadOnlyList<object>> satirlar = new List<IReadOnlyList<object>>();
            (string kanal, string izin)[] esle =
            {
                ("whatsapp", "MESAJ"), ("sms", "MESAJ"), ("arama", "ARAMA"), ("eposta", "EPOSTA")
            };
            foreach (Kayit m in liste)
            {
                // A customer whose channel list has none of the four mapped channels adds no rows
                // to the file.
                List<string> kanallar = Sr.Liste(m["ileti_kanallari"]);
                foreach ((string kanal, string izin) in esle)
                {
                    if (!kanallar.Contains(kanal))
                    {
                        continue;
                    }
                    satirlar.Add(new object[]
                    {
                        m.Metin("ad_soyad"), "+" + Tr.TelefonUluslararasi(m.MetinVeyaNull("telefon")),
                        kanal == "eposta" ? m.Metin("e_posta") : string.Empty,
                        izin + " (" + kanal + ")", "ONAY", Tr.TarihSaatBicim(m["ileti_onay_tarihi"]), "Fiziksel ortam (salon onay formu)"
                    });
                }
            }
            // The file name includes today's date, so exports from different days get different
            // names.
            DisaAktar.Tablo(app, "iys-onay-listesi-" + Tr.Bugun(), "İYS onay listesi", ust, satirlar);
        }

        /// <summary>Gönderebilir: ticari ileti onayı + WhatsApp kanal onayı.</summary>
        internal static bool Gonderebilir(Kayit m)
        {
            // A null customer gives false. Sending needs both the commercial consent flag and
            // "whatsapp" in the channel list.
            return m != null && m.Bool("ticari_ileti_onay") && Sr.Liste(m["ileti_kanallari"]).Contains("whatsapp");
        }

        internal static UIElement MusteriHucresi(Kayit m, string yedek = "")
        {
            // With no customer card, the plain fallback text is shown, such as the name stored on
            // the appointment.
            if (m == null)
            {
                return Ui.Yazi(yedek);
            }
            long mid = m.Id;
            return SrArayuz.IkiSatir(m.Metin("ad_soyad"), Tr.TelefonBicim(m.MetinVeyaNull("telefon")), false, () => Gezgin.Ac("musteri", mid));
        }

        /// <summary>
        /// No record shows a yellow "Bekliyor" badge. Any status other than "atlandi" shows as sent
        /// in green; the lookups here only return sent or skipped rows.
        /// </summary>
        internal static UIElement DurumRozeti(Kayit mk) => mk == null ? Ui.Rozet("Bekliyor", "sari", true)
            : Ui.Rozet((mk.Metin("durum") == "atlandi" ? "Atlandı" : "Gönderildi") + " " + Tr.TarihSaatBicim(mk["tarih_saat"]), mk.Metin("durum") == "atlandi" ? "gri" : "yesil", true);
    }
}
