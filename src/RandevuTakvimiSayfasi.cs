/*
 * Builds the appointment calendar page from the page parameters: a top bar, an optional quick
 * booking form, a day or week grid and, outside the staff role, a side column with pending
 * requests, deposits and a free-slot search. Ciz reads the parameters once into a Baglam that
 * every section builder shares. Every navigation goes through Baglam.Git, which rewrites the
 * parameter set and redraws the whole page. Parameters written by one section, such as the
 * free-slot search's "yeni_*" values, prefill another section on the next draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace SalonRitim;

public static class RandevuTakvimiSayfasi
{
    /// <summary>
    /// Builds the page for the current parameters. Sections that change data are shown only to
    /// users with write permission outside the staff role.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        bool personelRol = Sr.PersonelRolu(app);
        var benimler = Sr.BenimPersonellerim(app); // personelin kendi kolonu
        bool yazabilir = app.Kimlik.Izin("randevu", "yaz");
        // An unparseable or missing "tarih" falls back to today.
        string tarih = Alan.TarihCoz(b.Al("tarih")) ?? Tr.Bugun();
        // Any view value other than "hafta" is treated as the day view.
        string gorunum = b.Al("gorunum") == "hafta" ? "hafta" : "gun";
        // The customer to preselect comes from "id" when the page was opened for a customer,
        // otherwise from "musteri". A customer above zero also opens the quick form.
        long musteriSec = b.Al("v") == "musteri" ? b.AlTam("id") : b.AlTam("musteri");
        long vurgu = 0;
        // When opened for an appointment, that record is highlighted. Its own date is used only if
        // no explicit "tarih" was given.
        if (b.Al("v") == "randevu")
        {
            var r = app.Bul("randevu", b.AlTam("id"));
            if (r != null)
            {
                vurgu = r.Id;
                if (b.Al("tarih") == null) tarih = r.Metin("tarih");
            }
        }
        var kosulPersonel = new Kosul { ["aktif"] = 1 };
        // A staff-role user sees only their own columns. With no linked staff, the id filter gets
        // a single 0 rather than an empty array.
        if (personelRol) kosulPersonel["id"] = benimler.Count > 0 ? benimler.ToArray() : new long[] { 0 }; // kendi kolonu
        var c = new Baglam
        {
            App = app,
            B = b,
            Tarih = tarih,
            Gorunum = gorunum,
            PersonelRol = personelRol,
            Yazabilir = yazabilir,
            Vurgu = vurgu,
            Adim = (int)Math.Max(5, app.SektorAyarTam("takvim_adim_dk", 15)),
            Personeller = app.Listele("personel", kosulPersonel, "ad_soyad ASC"),
        };

        var ustCubuk = UstCubuk(c);
        // Null for staff-role or read-only users. Ui.Dikey receives the null in both layouts.
        var hizliForm = (!personelRol && yazabilir) ? HizliForm(c, musteriSec) : null;
        UIElement icerik;
        if (gorunum == "hafta")
        {
            icerik = Ui.Dikey(16,
                ustCubuk,
                hizliForm,
                Ui.Kart(RandevuIzgarasi.Hafta(c), "Haftalık görünüm", null,
                    "Gün başlığına tıklayın: günlük ızgara · Randevuya tıklayın: kaydı açın")
            );
        }
        else
        {
            var lejant = Lejant(c);
            // The day grid needs at least one staff column, so an empty staff list shows a hint
            // instead.
            UIElement izgara = c.Personeller.Count > 0
                ? RandevuIzgarasi.Gun(c)
                : Ui.Bos("Aktif personel yok. Önce personel kartı ekleyin.", "kullanicilar");
            icerik = Ui.Dikey(16,
                ustCubuk,
                hizliForm,
                Ui.Kart(Ui.Dikey(12, lejant, izgara)),
                GunListesi(c)
            );
        }

        // Staff-role users get the content at full width. Others get a 2.5 : 1 split with the side
        // panel and the free-slot card.
        var sayfa = new SayfaIcerigi(personelRol ? icerik : Ui.Kolonlar(18,
            (icerik, 2.5),
            (Ui.Dikey(16, YanPanel(c), BosYerKarti(c)), 1.0)));
        sayfa.Aksiyonlar.Add(Ui.Buton("Sıra ekranı", "hayalet", "saat", () => Gezgin.Sayfa("sira")));
        if (!personelRol && yazabilir)
            sayfa.Aksiyonlar.Add(Ui.Buton("Ayrıntılı randevu formu", "ikincil", "ekle", () =>
            {
                // Refreshes only when the detailed form returns a record, so cancelling leaves the
                // page as it is.
                if (Gezgin.YeniKayit("randevu", new { tarih = c.Tarih }) != null) b.Yenile();
            }));
        return sayfa;
    }

    // ------------------------------------------------------------ üst çubuk
    internal sealed class Baglam
    {
        public required Uygulama App { get; init; }
        public required SayfaBaglami B { get; init; }
        /// <summary>
        /// The only settable member of the context.
        /// </summary>
        public required string Tarih { get; set; }
        public required string Gorunum { get; init; }
        public bool PersonelRol { get; init; }
        public bool Yazabilir { get; init; }
        public long Vurgu { get; init; }
        /// <summary>
        /// Slot length in minutes, used to round the suggested start time in the quick form.
        /// </summary>
        public int Adim { get; init; }
        public List<Kayit> Personeller { get; init; } = new();
        /// <summary>
        /// Replaces every page parameter with exactly the given pairs, then redraws. Anything not
        /// passed is dropped, including "v", "yeni" and the search values. So "Bugün" passes only
        /// the view, and Ciz then falls back to today's date.
        /// </summary>
        public void Git(params (string ad, object? deger)[] p)
        {
            B.Parametreler.Clear();
            foreach (var (ad, d) in p)
            {
                string t = d == null ? "" : Cevir.Metin(d);
                // Pairs whose text is empty or "0" are left out, so an unset id such as "personnel
                // doesn't matter" never reaches the parameters.
                if (t.Length > 0 && t != "0") B.Parametreler[ad] = t;
            }
            B.Yenile();
        }
    }

    private static UIElement UstCubuk(Baglam c)
    {
        var app = c.App;
        bool hafta = c.Gorunum == "hafta";
        // Steps by seven days in week view and one day in day view.
        var onceki = Tr.TarihEkle(c.Tarih, hafta ? -7 : -1, "day");
        var sonraki = Tr.TarihEkle(c.Tarih, hafta ? 7 : 1, "day");
        var geri = Ui.SimgeButon("geri", "Önceki", () => c.Git(("tarih", onceki), ("gorunum", c.Gorunum)));
        var ileri = Ui.SimgeButon("ileri", "Sonraki", () => c.Git(("tarih", sonraki), ("gorunum", c.Gorunum)));
        var secici = Ui.Tarih(null, Sr.TarihCoz(c.Tarih), zorunlu: false);
        secici.Width = 150;
        secici.Secici.SelectedDateChanged += (_, _) =>
        {
            // Navigates only when the picked day differs from the shown one. Setting the picker to
            // the current date does not trigger a redraw.
            if (secici.Deger is { } d && Sr.Gun(d) != c.Tarih) c.Git(("tarih", Sr.Gun(d)), ("gorunum", c.Gorunum));
        };
        var bugun = Ui.Buton("Bugün", "ikincil", null, () => c.Git(("gorunum", c.Gorunum)));
        var baslik = Ui.Baslik(Tr.TarihUzun(c.Tarih), 2);
        baslik.VerticalAlignment = VerticalAlignment.Center;
        baslik.Margin = new Thickness(10, 0, 16, 0);
        // Switching tabs keeps the date and changes only the view.
        var sekme = SrArayuz.SekmeCubugu(new[] { KeyValuePair.Create("gun", "Gün"), KeyValuePair.Create("hafta", "Hafta") },
            c.Gorunum, g => c.Git(("tarih", c.Tarih), ("gorunum", g)));
        sekme.VerticalAlignment = VerticalAlignment.Center;

        var panel = new System.Windows.Controls.WrapPanel();
        foreach (var u in new FrameworkElement[] { geri, secici, ileri, bugun, baslik, sekme })
        {
            u.Margin = new Thickness(0, 2, 6, 2);
            u.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(u);
        }
        var kapali = app.SektorAyarMetin("kapali_gun", "yok");
        var yigin = Ui.Dikey(10, panel);
        // The closed-day warning appears only in day view, only when a closed day is configured
        // (not "yok"), only when the shown date's weekday key matches it, and only when that key
        // has a display name.
        if (!hafta && kapali != "yok" && Sr.GunAnahtari(c.Tarih) == kapali && Sr.Gunler.TryGetValue(kapali, out var kapaliAd))
            yigin.Children.Add(Ui.Uyari($"{kapaliAd} salonun haftalık kapalı günüdür (valilik kararı); randevu alınmaz."));
        return yigin;
    }

    private static UIElement Lejant(Baglam c)
    {
        // One badge per appointment status, coloured by looking up the same status key in the
        // colour table.
        var panel = SrArayuz.Rozetler(Sr.RandevuDurum.Select(kv =>
            (kv.Value, Sr.RandevuRenk[kv.Key])));
        // The drag and click hint is added only for users who can actually create or move
        // appointments.
        if (!c.PersonelRol && c.Yazabilir)
        {
            var ipucu = Ui.Ipucu("Boş hücreye tıklayın: yeni randevu · Kartı sürükleyip bırakın: saat / personel değiştirin.");
            ipucu.VerticalAlignment = VerticalAlignment.Center;
            ipucu.Margin = new Thickness(4, 0, 0, 6);
            panel.Children.Add(ipucu);
        }
        return panel;
    }

    // ------------------------------------------------------------ hızlı randevu
    private static UIElement HizliForm(Baglam c, long secMusteri)
    {
        var app = c.App;
        var b = c.B;
        // The form starts expanded when a free-slot row requested it via "yeni" or a customer was
        // preselected.
        bool acik = b.Al("yeni") != null || secMusteri > 0;
        long yeniPersonel = b.AlTam("yeni_personel");
        string yeniSaat = b.Al("yeni_saat") ?? "";
        long yeniHizmet = b.AlTam("yeni_hizmet");

        var hizmetler = app.Listele("hizmet", new() { ["aktif"] = 1 }, null);
        var hizmetKalem = hizmetler.Select(h => KeyValuePair.Create(
            h.Id.ToString(SrArayuz.Inv), $"{h.Metin("ad")} ({h.Tam("sure_dk")} dk · {Tr.ParaBicim(h["fiyat"])})")).ToList();
        var personeller = app.Listele("personel", new() { ["aktif"] = 1 }, "ad_soyad ASC");
        var personelKalem = personeller.Select(p => KeyValuePair.Create(
            p.Id.ToString(SrArayuz.Inv), p.Metin("ad_soyad"))).ToList();
        // Package choices exist only for a preselected customer, and only that customer's active
        // packages are listed, each with its remaining sessions.
        var paketler = secMusteri > 0
            ? app.Listele("musteri_paket", new() { ["musteri_id"] = secMusteri, ["durum"] = "aktif" })
                .Select(mp => KeyValuePair.Create(mp.Id.ToString(SrArayuz.Inv),
                    $"{app.GorunumAdi("musteri_paket", mp)} (kalan {mp.Tam("kalan_seans")})")).ToList()
            : new List<KeyValuePair<string, string>>();

        var musteri = Ui.AlanGirdisi(app, app.Varlik("randevu").Alanlar["musteri_id"],
            secMusteri > 0 ? secMusteri : null);
        var yeniAd = Ui.Metin("ya da yeni müşteri: ad soyad");
        var yeniTel = Ui.Metin("Telefon", ipucu: "05xx xxx xx xx");
        // The "yeni_*" values come from a free-slot row and prefill service, staff, date and time.
        var h1 = Ui.Secim("Hizmet", hizmetKalem, yeniHizmet > 0 ? yeniHizmet.ToString(SrArayuz.Inv) : null, "Seçiniz…", true);
        var h2 = Ui.Secim("2. hizmet (isteğe bağlı)", hizmetKalem);
        var h3 = Ui.Secim("3. hizmet (isteğe bağlı)", hizmetKalem);
        var personel = Ui.Secim("Personel", personelKalem, yeniPersonel > 0 ? yeniPersonel.ToString(SrArayuz.Inv) : null,
            "Fark etmez (müsait ilk personel)");
        var rTarih = Ui.Tarih("Tarih", Sr.TarihCoz(b.Al("yeni_tarih") ?? c.Tarih), zorunlu: true);
        // Without a requested time, the current time is rounded up to the next grid step. If
        // GercekDk returns 605 with a 15-minute step, ceil(40.33) = 41 and 41 × 15 = 615.
        string saatOneri = yeniSaat.Length > 0 ? yeniSaat
            : Sr.SaatYaz((int)(Math.Ceiling(Sr.GercekDk() / (double)c.Adim) * c.Adim));
        var saat = Ui.AlanGirdisi(app, app.Varlik("randevu").Alanlar["baslangic_saati"], saatOneri);
        saat.Girdi.Etiket = "Saat";
        var kaynak = Ui.Secim("Kanal", Sr.HizliKanallar, "telefon", null);
        // When packages exist, the first one is preselected, and "Paket kullanılmasın" is offered
        // as the empty option.
        SecimAlani? paket = paketler.Count > 0
            ? Ui.Secim("Paketten seans", paketler, paketler[0].Key, "Paket kullanılmasın")
            : null;
        var not = Ui.Metin("Not");
        var talep = Ui.Anahtar("Onay bekleyen talep olarak kaydet", false);

        var alanlar = new List<(UIElement, AlanGenisligi)>
        {
            (musteri.Girdi, AlanGenisligi.Yarim), (yeniAd, AlanGenisligi.Ceyrek), (yeniTel, AlanGenisligi.Ceyrek),
            (h1, AlanGenisligi.Ucte), (h2, AlanGenisligi.Ucte), (h3, AlanGenisligi.Ucte),
            (personel, AlanGenisligi.Ucte), (rTarih, AlanGenisligi.Ceyrek), (saat.Girdi, AlanGenisligi.Ceyrek),
            (kaynak, AlanGenisligi.Ucte),
        };
        // The package field is added only when packages exist, so the field order stays fixed
        // otherwise.
        if (paket != null) alanlar.Add((paket, AlanGenisligi.IkiUcte));
        alanlar.Add((not, AlanGenisligi.IkiUcte));
        alanlar.Add((talep, AlanGenisligi.Ucte));

        var form = Ui.Form(alanlar.ToArray());
        var kaydet = Ui.Buton("Randevu oluştur", "ana", "takvim", () =>
        {
            long rid = 0;
            // Reads the field values only at click time. All three service slots are passed,
            // including empty ones, after conversion to numbers.
            var girdi = new HizliRandevuGirdisi(
                MusteriId: Cevir.Tam(musteri.Deger),
                YeniAd: yeniAd.Deger ?? "",
                YeniTelefon: yeniTel.Deger ?? "",
                Kaynak: kaynak.SeciliDeger ?? "telefon",
                Hizmetler: new[] { h1.SeciliDeger, h2.SeciliDeger, h3.SeciliDeger }
                    .Select(Cevir.Tam).ToList(),
                PersonelId: Cevir.Tam(personel.SeciliDeger),
                Tarih: rTarih.Deger is { } rd ? Sr.Gun(rd) : c.Tarih,
                Saat: Cevir.Metin(saat.Deger),
                Talep: talep.Deger,
                MusteriPaketId: Cevir.Tam(paket?.SeciliDeger),
                Not: not.Deger);
            // Dene runs the booking and reports success. The new id is captured through the
            // closure variable rid.
            var basarili = SrArayuz.Dene(app, () =>
            {
                rid = SrIslemler.HizliRandevu(app, girdi);
            });
            // On failure the form and its input stay on screen unchanged.
            if (!basarili) return;
            SrArayuz.Duyur("randevu", "musteri");
            var yeni = app.Bul("randevu", rid);
            // Jumps to the new appointment's date, or stays on the current date if the record
            // can't be read back. Because Git drops "yeni" and the customer, the form comes back
            // collapsed.
            c.Git(("tarih", yeni?.Metin("tarih") ?? c.Tarih), ("gorunum", c.Gorunum));
        });
        var bilgi = Ui.Ipucu("Süre, bitiş ve tutar hizmetlerden hesaplanır; çakışma, mesai, mola, izin ve kapalı gün denetlenir. Kapora kuralı otomatik uygulanır.");
        bilgi.VerticalAlignment = VerticalAlignment.Center;
        bilgi.TextWrapping = TextWrapping.Wrap;
        var altSatir = SrArayuz.Sutunlar(12, (kaydet, "Auto"), (bilgi, "*"));
        var govde = Ui.Dikey(14, form, altSatir);
        // Initial visibility follows the same open rule as the button label and icon below.
        govde.Visibility = acik ? Visibility.Visible : Visibility.Collapsed;

        // Declared before assignment so the click handler can update its own button's text and
        // icon.
        System.Windows.Controls.Button? ac = null;
        ac = Ui.Buton(acik ? "Kapat" : "Aç", "hayalet", acik ? "kapat" : "ekle", () =>
        {
            // The toggle state is read from the current visibility, not kept in a separate flag.
            bool yeniAcik = govde.Visibility != Visibility.Visible;
            govde.Visibility = yeniAcik ? Visibility.Visible : Visibility.Collapsed;
            ac!.Content = yeniAcik ? "Kapat" : "Aç";
            SimgeEki.SetAd(ac, yeniAcik ? "kapat" : "ekle");
        });
        return Ui.Kart(govde, "Hızlı randevu", ac, acik ? null : "Boş bir hücreye tıklayın ya da formu açın");
    }

    // ------------------------------------------------------------ yan panel
    private static UIElement YanPanel(Baglam c)
    {
        var app = c.App;
        // Pending requests from yesterday onward, earliest first, capped at 20. The count in the
        // card title is the capped count.
        var talepler = app.Listele("randevu", new() { ["durum"] = "talep", ["tarih >="] = Sr.GunSonra(-1) },
            "tarih ASC, baslangic_saati ASC", 20);
        var talepSatir = talepler.Select(r =>
        {
            // The id is copied into a local so each row's click handler opens its own record.
            long rid = r.Id;
            return new object?[]
            {
                SrArayuz.IkiSatir(SrArayuz.MusteriAdi(app, r),
                    Tr.TarihBicim(r["tarih"]) + " " + r.Metin("baslangic_saati") + " · " + app.Goster("randevu", "kaynak", r["kaynak"]),
                    kalin: false, () => Gezgin.Ac("randevu", rid)),
                SrArayuz.DurumDugmeleri(app, r, () => c.B.Yenile()),
            };
        }).ToList();
        // Appointments from today onward that are still waiting for a deposit, limited to pending
        // or confirmed ones, capped at 10.
        var bekleyenKapora = app.Listele("randevu",
            new Kosul { ["kapora_durumu"] = "bekleniyor", ["tarih >="] = Tr.Bugun(),
                ["durum"] = new[] { "talep", "onayli" } }, "tarih ASC", 10)
            .Select(r =>
            {
                long rid = r.Id;
                return new object?[]
                {
                    SrArayuz.IkiSatir(SrArayuz.MusteriAdi(app, r), Tr.TarihBicim(r["tarih"]) + " " + r.Metin("baslangic_saati"),
                        kalin: false, () => Gezgin.Ac("randevu", rid)),
                    SrArayuz.Kalin(Tr.ParaBicim(r["kapora_tutari"])),
                };
            }).ToList();
        return Ui.Dikey(16,
            Ui.Kart(Ui.Tablo(
                new[] { new TabloSutunu("Talep", Oran: "*"), new TabloSutunu("") }
            , talepSatir, bosMesaj: "Onay bekleyen talep yok."),
                $"Onay bekleyen talepler ({talepler.Count})"),
            Ui.Kart(Ui.Tablo(
                new[] { new TabloSutunu("Randevu", Oran: "*"), new TabloSutunu("Kapora", Sag: true) }
                , bekleyenKapora, bosMesaj: "Kaporası beklenen randevu yok."),
                "Kapora bekleyenler"));
    }

    // ------------------------------------------------------------ en yakın boş yer
    private static UIElement BosYerKarti(Baglam c)
    {
        var app = c.App;
        var b = c.B;
        // "bul_hizmet" and "bul_personel" are present only right after a search. Any other
        // navigation clears them and hides the results.
        long bulHizmet = b.AlTam("bul_hizmet");
        long bulPersonel = b.AlTam("bul_personel");
        var hizmetler = app.Listele("hizmet", new() { ["aktif"] = 1 }, null);
        var hKalem = hizmetler.Select(h => KeyValuePair.Create(h.Id.ToString(SrArayuz.Inv), $"{h.Metin("ad")} ({h.Tam("sure_dk")} dk)")).ToList();
        var personeller = app.Listele("personel", new() { ["aktif"] = 1 }, "ad_soyad ASC");
        var pKalem = personeller.Select(p => KeyValuePair.Create(p.Id.ToString(SrArayuz.Inv), p.Metin("ad_soyad"))).ToList();
        var hizmet = Ui.Secim(null, hKalem, bulHizmet > 0 ? bulHizmet.ToString(SrArayuz.Inv) : null, "Hizmet seçin…");
        var personel = Ui.Secim(null, pKalem, bulPersonel > 0 ? bulPersonel.ToString(SrArayuz.Inv) : null, "Personel fark etmez");
        var ara = Ui.Buton("En yakın boş yer", "ikincil", "ara", () =>
        {
            long hid = Cevir.Tam(hizmet.SeciliDeger);
            // A service is required because the search needs its duration. Without one, the user
            // is warned and nothing navigates.
            if (hid == 0) { app.Bildir("uyari", "Hizmet seçin."); return; }
            c.Git(("tarih", c.Tarih), ("bul_hizmet", hid), ("bul_personel", Cevir.Tam(personel.SeciliDeger)));
        });
        ara.HorizontalAlignment = HorizontalAlignment.Left;
        var panel = Ui.Dikey(8, hizmet, personel, ara);
        if (bulHizmet > 0)
        {
            // The search starts at the later of today and the shown date, compared as ordinal
            // strings, which relies on the date text sorting in date order. It returns at most 5
            // slots within 14 days. A staff filter is applied only when a staff id above zero was
            // chosen.
            var bulunan = Sr.BosYerler(app, new[] { bulHizmet }, bulPersonel > 0 ? bulPersonel : null,
                string.CompareOrdinal(Tr.Bugun(), c.Tarih) > 0 ? Tr.Bugun() : c.Tarih, adet: 5, gun: 14);
            // Each row's button reopens the page on that slot's date with "yeni" and the slot's
            // date, time, staff and service, which expands and prefills the quick form.
            var satirlar = bulunan.Select(s => new object?[]
            {
                SrArayuz.IkiSatir(Tr.TarihBicim(s.Tarih) + " " + s.Saat, Sr.GunAdiBul(s.Tarih) + " · " + s.Personel, kalin: true),
                SrArayuz.KucukButon("Randevu", "ikincil", "ekle", () =>
                    c.Git(("tarih", s.Tarih), ("yeni", 1), ("yeni_tarih", s.Tarih), ("yeni_saat", s.Saat),
                        ("yeni_personel", s.PersonelId), ("yeni_hizmet", bulHizmet)), "Bu saate randevu"),
            }).ToList();
            panel.Children.Add(Ui.Tablo(
                new[] { new TabloSutunu("Boş yer", Oran: "*"), new TabloSutunu("", Oran: "Auto") }
                , satirlar, bosMesaj: "14 gün içinde uygun boş yer bulunamadı."));
        }
        return Ui.Kart(panel, "En yakın boş yer (14 gün)");
    }

    // ------------------------------------------------------------ günlük liste
    private static UIElement GunListesi(Baglam c)
    {
        var app = c.App;
        // Non-cancelled appointments of the shown day, narrowed further by the shared list
        // condition and ordered by start time.
        var randevular = app.Listele("randevu",
            new Kosul { ["tarih"] = c.Tarih, ["durum !="] = "iptal" } + Sr.RandevuListeKosulu(app),
            "baslangic_saati ASC");
        var bugun = Tr.Bugun();
        var yarin = Sr.GunSonra(1);
        var satirlar = new List<object?[]>();
        foreach (var a in randevular)
        {
            long rid = a.Id;
            var kalemler = app.Kalemler("randevu", rid);
            var musteri = Sr.Satir(app, "musteri", a["musteri_id"]);
            // Staff-role users see a masked phone number, others a formatted one. Records without
            // a customer show no phone.
            var tel = musteri == null ? "" : c.PersonelRol ? Sr.Maskele(musteri.Metin("telefon")) : Tr.TelefonBicim(musteri.Metin("telefon"));
            UIElement? hatirlat = null;
            // Reminder controls are shown only outside the staff role and only for confirmed or
            // pending appointments.
            if (!c.PersonelRol && a.Metin("durum") is "onayli" or "talep")
            {
                // The message type depends on the date: today gives the 2-hour reminder, tomorrow
                // the 24-hour reminder, and any other day a confirmation message.
                string turu = a.Metin("tarih") == bugun ? "hatirlatma_2s"
                    : a.Metin("tarih") == yarin ? "hatirlatma_24s" : "randevu_onayi";
                // A reminder whose flag is already 1 shows a "Hatırlatıldı" badge instead of a
                // button. A confirmation message always shows the button.
                hatirlat = (turu == "hatirlatma_2s" && a.Tam("hatirlatma_2s") == 1) || (turu == "hatirlatma_24s" && a.Tam("hatirlatma_24s") == 1)
                    ? Ui.Rozet("Hatırlatıldı", "yesil")
                    : SrArayuz.WaDugme(app, turu, new(RandevuId: rid), turu == "randevu_onayi" ? "Onay" : "Hatırlat", () => c.B.Yenile());
            }
            var zaman = new StackPanel();
            zaman.Children.Add(SrArayuz.Kalin(a.Metin("baslangic_saati") + "–" + a.Metin("bitis_saati")));
            // Queue-type appointments also show their queue number under the time range.
            if (a.Metin("tur") == "siradan")
            {
                var sira = Ui.Rozet("Sıra " + a.Tam("sira_no"), "turuncu");
                sira.HorizontalAlignment = HorizontalAlignment.Left;
                sira.Margin = new Thickness(0, 3, 0, 0);
                zaman.Children.Add(sira);
            }
            var durumHucre = new StackPanel();
            durumHucre.Children.Add(SrArayuz.SecimRozeti(app, "randevu", "durum", a["durum"]));
            // The deposit badge appears unless the appointment needs no deposit.
            if (a.Metin("kapora_durumu") != "gerekmez")
            {
                var kapora = SrArayuz.SecimRozeti(app, "randevu", "kapora_durumu", a["kapora_durumu"]);
                if (kapora is FrameworkElement f) f.Margin = new Thickness(0, 4, 0, 0);
                durumHucre.Children.Add(kapora);
            }
            // The status buttons and the optional reminder control share one cell, and both
            // refresh the page after acting.
            var islem = SrArayuz.Dugmeler(SrArayuz.DurumDugmeleri(app, a, () => c.B.Yenile()), hatirlat);
            satirlar.Add(new object?[]
            {
                zaman,
                SrArayuz.IkiSatir(SrArayuz.MusteriAdi(app, a), tel, kalin: false, () => Gezgin.Ac("randevu", rid)),
                Ui.Yazi(string.Join(", ", kalemler.Select(k =>
                    Sr.Ad(app, "hizmet", k["hizmet_id"], "ad") + " · " + Sr.IlkAd(Sr.Ad(app, "personel", k["personel_id"], "ad_soyad")))), boyut: 12.5,
                    sarmala: true),
                durumHucre,
                islem,
            });
        }
        // The title count is the number of rows built, so it matches the day's listed
        // appointments.
        return Ui.Kart(Ui.Tablo(
            new[]
            {
                new TabloSutunu("Saat"), new TabloSutunu("Müşteri", Oran: "1.2*"), new TabloSutunu("Hizmet · personel", Oran: "1.5*"),
                new TabloSutunu("Durum"), new TabloSutunu("İşlem", Oran: "1.6*")
            }
        , satirlar, bosMesaj: "Bu gün için randevu yok."), $"Günün randevuları ({satirlar.Count})");
    }
}
