/*
 * Seeds a salon application with a complete demo data set: settings, user accounts, staff,
 * services, package definitions, products, devices and customers are saved first, then past
 * activity is queued as time-stamped closures and replayed in chronological order. Each replayed
 * closure runs with the clock from `Sr.ZamanAyarla` pinned to its stamp. The record dictionaries
 * filled by the early steps (services, packages, products, devices, customers) are shared lookups
 * that every later step reads by short key. So the steps in `Yukle` must stay in their order.
 * Failures of single records are collected into `hatalar` instead of stopping the load, and the
 * clock override is cleared at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Veri;

namespace SalonRitim;

/// <summary>Örnek salon verisini yükler.</summary>
internal sealed class SrDemoYukleyici
{
	/// <summary>
	/// Invariant culture for every number and date string built here, so generated text does not
	/// depend on the machine locale.
	/// </summary>
	private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
	/// <summary>
	/// Save option passed to every `Kaydet` call in this class.
	/// </summary>
	private static readonly KaydetSecenek S = KaydetSecenek.SessizSecenek;

	/// <summary>
	/// Application facade used for all saves, lookups and raw database queries.
	/// </summary>
	private readonly Uygulama app;
	/// <summary>
	/// Today's date, fixed once in the constructor; every relative day from `Gun` is counted from
	/// it, even while the clock is moved around during the replay.
	/// </summary>
	private readonly string bugun;
	/// <summary>
	/// Counter behind generated e-archive numbers in `Kapat`; it only grows, so each issued number
	/// is distinct within one load.
	/// </summary>
	private int earsivNo;
	/// <summary>
	/// Running display order for services; `Hiz` adds 10 before each save, so the first service
	/// gets 10, the second 20, and so on.
	/// </summary>
	private int hizmetSirasi;

	/// <summary>
	/// Staff rows read back after saving; later steps use their `Id` and pass them to working-hour
	/// and day-status helpers.
	/// </summary>
	private Kayit mehmet, emre, elif, zeynep, selin;
	/// <summary>
	/// Messages from saves that threw `Hata`; they are only written to disk when the debug
	/// environment variable is set.
	/// </summary>
	private readonly List<string> hatalar = new();
	/// <summary>
	/// Saved service rows keyed by service key, and saved package definitions keyed by package key;
	/// both hold full rows read back with `app.Bul`, so `.Id` and fields such as `sure_dk` are
	/// available.
	/// </summary>
	private readonly Dictionary<string, Kayit> H = new(StringComparer.Ordinal), PT = new(StringComparer.Ordinal);
	/// <summary>
	/// Saved product rows in insertion order; the opening-stock event walks this dictionary, so
	/// stock rows are written in the order products were declared.
	/// </summary>
	private readonly OrderedDictionary<string, Kayit> U = new(StringComparer.Ordinal);
	/// <summary>
	/// Opening stock quantity per product key, filled in `Urunler` and used once by the
	/// opening-stock event.
	/// </summary>
	private readonly Dictionary<string, decimal> uIlk = new(StringComparer.Ordinal);
	/// <summary>
	/// Device ids and customer ids keyed by short key; unlike the other lookups these hold the id
	/// returned by `Kaydet`, not a full row.
	/// </summary>
	private readonly Dictionary<string, long> C = new(StringComparer.Ordinal), M = new(StringComparer.Ordinal);
	/// <summary>
	/// Queue of past events: time stamp as sortable text, insertion index as tiebreaker, and the
	/// closure that performs the saves.
	/// </summary>
	private readonly List<(string Zaman, int Sira, Action Fn)> olaylar = new();
	/// <summary>
	/// Next free minute per (staff id, date), advanced by `SaatAl` so visits queued for the same
	/// person and day do not overlap.
	/// </summary>
	private readonly Dictionary<(long, string), int> isaretci = new();

	public SrDemoYukleyici(Uygulama app)
	{
		this.app = app;
		// Captured once here so all offsets in this load share one reference day.
		bugun = Tr.Bugun();
	}

	/// <summary>bugun + n gün (n&lt;0 geçmiş).</summary>
	private string Gun(int n) => Tr.TarihEkle(bugun, n, "day");

	/// <summary>Tüm örnek veriyi yükler; işletme kayıtları geçmişe tarihli akar.</summary>
	public void Yukle()
	{
		// The `finally` clears the clock override even when a step throws something other than
		// `Hata`, so the application does not keep running on a demo time.
		try
		{
			// Users must exist before staff, because two staff rows link to the returned user ids.
			FirmaVeKullanicilar(out var uUsta, out var uUzman);
			// Master data is saved with the clock set 140 days back, matching the earliest queued
			// event (the opening-stock entry at that same day).
			Sr.ZamanAyarla(Gun(-140) + " 10:00:00");
			Personeller(uUsta, uUzman);
			Hizmetler();
			Paketler();
			Urunler();
			Cihazlar();
			// Customers are created 130 days back, after master data but before any visit or
			// package event that references them.
			Sr.ZamanAyarla(Gun(-130) + " 11:00:00");
			Musteriler();
			// Only queues closures; nothing in `Olaylar` writes data until `OlaylariIsle` runs
			// them.
			Olaylar();
			OlaylariIsle();
			// Commission and day-end steps run after the replay, because the day-end count reads
			// the cash movements the replayed visits produced.
			Hakedisler();
			GunSonlari();
			// Runs last with the real clock, producing today's queue and future appointments on
			// top of the replayed history.
			BugunVeGelecek();
		}
		finally
		{
			Sr.ZamanAyarla(null);
		}
		// The warnings file is only written when errors were collected and the `SR_DEMO_HATA`
		// variable exists at all; its value is never read.
		if (hatalar.Count > 0 && Environment.GetEnvironmentVariable("SR_DEMO_HATA") != null)
		{
			// Each collected message goes on its own " - " line under a heading, in the
			// application root folder.
			try { System.IO.File.WriteAllText(System.IO.Path.Combine(app.Yollar.Kok, "demo-uyarilari.txt"), "Demo uyarıları:\n - " + string.Join("\n - ", hatalar) + "\n"); }
			catch (Exception x) when (x is System.IO.IOException or UnauthorizedAccessException) { /* uygulama dizini yazılamıyorsa ayıklama çıktısı sessizce atlanır */ }
		}
	}

	/// <summary>
	/// Merges two records with the left side winning: keys already in `sol` are kept and `sag` only
	/// fills the gaps. Example: `sol` {aktif=0} and `sag` {aktif=1, iban=X} give {aktif=0, iban=X}.
	/// Callers choose which side carries defaults by argument order.
	/// </summary>
	private static Kayit Birlesim(Kayit sol, Kayit sag)
	{
		// Works on a copy so the caller's left record is not changed by the merge.
		Kayit so = sol.Kopya();
		foreach (KeyValuePair<string, object> x in sag)
			if (!so.ContainsKey(x.Key))
				so[x.Key] = x.Value;
		// Duplicate keys resolve to the left value; an empty right side returns a plain copy of
		// the left.
		return so;
	}

	/// <summary>
	/// Writes the company settings and creates the four demo accounts; only the two staff accounts'
	/// ids are returned, since only those get linked to staff rows.
	/// </summary>
	private void FirmaVeKullanicilar(out long uUsta, out long uUzman)
	{
		app.AyarYaz("firma_adi", "Lavinya Kuaför & Güzellik");
		app.AyarYaz("firma_yetkili", "Elif Demir");
		app.AyarYaz("firma_telefon", "0224 443 18 27");
		app.AyarYaz("firma_adres", "Fethiye Mah. Kuzey Sk. No: 12/A, 16140 Nilüfer / Bursa");
		app.AyarYaz("firma_vergi_dairesi", "Nilüfer");
		// Tax number and IBAN come from `Demo` generators, so they differ between loads.
		app.AyarYaz("firma_vergi_no", Demo.Vkn());
		app.AyarYaz("firma_iban", Demo.Iban());
		app.AyarYaz("sektor_konum_baglantisi", "https://maps.google.com/?q=Lavinya+Kuafor+Nilufer+Bursa");
		// All four accounts share one demo password and differ by role.
		app.KullaniciOlustur("Ayşe Yıldız", "resepsiyon@demo.local", "Demo1234", "resepsiyon");
		uUsta = app.KullaniciOlustur("Mehmet Kaya", "usta@demo.local", "Demo1234", "personel");
		uUzman = app.KullaniciOlustur("Zeynep Arslan", "uzman@demo.local", "Demo1234", "personel");
		app.KullaniciOlustur("Hakan Öztürk (SMMM)", "muhasebe@demo.local", "Demo1234", "muhasebe");
	}

	/// <summary>
	/// Saves a staff row and reads it back; because `d` is the left side of `Birlesim`, caller
	/// fields win and the active flag, IBAN, ID number and phone are only defaults.
	/// </summary>
	private Kayit Per(Kayit d) => app.Bul("personel", app.Kaydet("personel",
		Birlesim(d, new() { ["aktif"] = 1, ["iban"] = Demo.Iban(), ["tckn"] = Demo.Tckn(), ["telefon"] = Demo.Telefon() }), secenek: S));

	/// <summary>
	/// Creates the five staff members with their skill categories, working days, shift and break
	/// windows, salary and commission rates; the stored rows feed every later visit.
	/// </summary>
	private void Personeller(long uUsta, long uUzman)
	{
		// Linked to the staff user account through `kullanici_id`.
		mehmet = Per(new()
		{
			["ad_soyad"] = "Mehmet Kaya", ["unvan"] = "usta", ["kullanici_id"] = uUsta, ["takvim_rengi"] = "mavi", ["sira_ekraninda"] = 1,
			["yapabildigi_kategoriler"] = "sac_kesimi,sakal_tiras", ["calisma_gunleri"] = "sal,car,per,cum,cmt,paz",
			["mesai_baslangic"] = "09:00", ["mesai_bitis"] = "20:00", ["mola_baslangic"] = "13:00", ["mola_bitis"] = "13:30",
			["sabit_maas"] = 26000, ["prim_orani_hizmet"] = 30, ["prim_orani_urun"] = 10, ["prim_orani_paket"] = 5,
			["hijyen_belge_no"] = "HJY-16-2019-04412", ["hijyen_belge_tarihi"] = "2019-03-12",
			["ustalik_belge_no"] = "UST-16-2014-01188", ["ise_giris"] = "2018-02-01",
		});
		// This staff member's leave runs from two to six days ahead, so future appointment
		// searches that hit those days fail and move on.
		emre = Per(new()
		{
			["ad_soyad"] = "Emre Çelik", ["unvan"] = "cirak", ["takvim_rengi"] = "turkuaz", ["sira_ekraninda"] = 1,
			["yapabildigi_kategoriler"] = "sac_kesimi,sakal_tiras,fon_sekillendirme", ["calisma_gunleri"] = "sal,car,per,cum,cmt,paz",
			["mesai_baslangic"] = "09:00", ["mesai_bitis"] = "20:00", ["mola_baslangic"] = "14:00", ["mola_bitis"] = "14:30",
			["izin_baslangic"] = Gun(2), ["izin_bitis"] = Gun(6),
			["sabit_maas"] = 22104, ["prim_orani_hizmet"] = 15, ["prim_orani_urun"] = 10, ["prim_orani_paket"] = 0,
			["hijyen_belge_no"] = "HJY-16-2024-11873", ["hijyen_belge_tarihi"] = "2024-06-20", ["ise_giris"] = "2024-05-15",
		});
		// Has no `sira_ekraninda` flag, unlike the two barbers above.
		elif = Per(new()
		{
			["ad_soyad"] = "Elif Demir", ["unvan"] = "kuafor", ["takvim_rengi"] = "pembe",
			["yapabildigi_kategoriler"] = "sac_kesimi,boya_rofle,fon_sekillendirme,sac_bakimi,gelin_damat,makyaj",
			["calisma_gunleri"] = "sal,car,per,cum,cmt",
			["mesai_baslangic"] = "09:30", ["mesai_bitis"] = "19:00", ["mola_baslangic"] = "13:30", ["mola_bitis"] = "14:00",
			["sabit_maas"] = 28000, ["prim_orani_hizmet"] = 25, ["prim_orani_urun"] = 10, ["prim_orani_paket"] = 5,
			["hijyen_belge_no"] = "HJY-16-2016-02291", ["hijyen_belge_tarihi"] = "2016-09-05",
			["ustalik_belge_no"] = "UST-16-2012-00734", ["ise_giris"] = "2017-09-01",
		});
		// Also linked to a user account, via the second returned id.
		zeynep = Per(new()
		{
			["ad_soyad"] = "Zeynep Arslan", ["unvan"] = "guzellik_uzmani", ["kullanici_id"] = uUzman,
			["takvim_rengi"] = "mor", ["yapabildigi_kategoriler"] = "lazer_epilasyon,cilt_bakimi,agda,kas_kirpik",
			["calisma_gunleri"] = "sal,car,per,cum,cmt",
			["mesai_baslangic"] = "10:00", ["mesai_bitis"] = "19:00", ["mola_baslangic"] = "13:00", ["mola_bitis"] = "13:30",
			["sabit_maas"] = 27000, ["prim_orani_hizmet"] = 20, ["prim_orani_urun"] = 10, ["prim_orani_paket"] = 5,
			["hijyen_belge_no"] = "HJY-16-2020-07756", ["hijyen_belge_tarihi"] = "2020-11-02",
			["ustalik_belge_no"] = "GZL-16-2019-00412", ["ise_giris"] = "2021-03-01",
		});
		// Start date 120 days back, so this person has no history before that point.
		selin = Per(new()
		{
			["ad_soyad"] = "Selin Aydın", ["unvan"] = "manikurist", ["takvim_rengi"] = "turuncu",
			["yapabildigi_kategoriler"] = "manikur_pedikur,kas_kirpik", ["calisma_gunleri"] = "sal,car,per,cum,cmt,paz",
			["mesai_baslangic"] = "10:00", ["mesai_bitis"] = "19:00", ["mola_baslangic"] = "14:00", ["mola_bitis"] = "14:30",
			["sabit_maas"] = 22104, ["prim_orani_hizmet"] = 25, ["prim_orani_urun"] = 10, ["ise_giris"] = Gun(-120),
		});
	}

	/// <summary>
	/// Saves one service. The base fields are the left side of the merge, so `ek` can add extras
	/// (reminder interval, buffer, deposit) but cannot override name, category, duration, price,
	/// order or the active flag.
	/// </summary>
	private void Hiz(string k, string ad, string kat, int sure, decimal fiyat, Kayit ek = null)
	{
		// Incremented before use, so the first service is stored with order 10.
		hizmetSirasi += 10;
		Kayit d = Birlesim(new()
		{
			["ad"] = ad, ["kategori"] = kat, ["sure_dk"] = sure, ["fiyat"] = fiyat, ["sira"] = hizmetSirasi, ["aktif"] = 1,
		}, ek ?? new());
		// Stores the read-back row so later code can use its id and duration fields.
		H[k] = app.Bul("hizmet", app.Kaydet("hizmet", d, secenek: S));
	}

	/// <summary>
	/// Defines the service catalogue; keys used here are the ones `DemoSatir` and `H[...]` lookups
	/// refer to throughout the class, so renaming one breaks every use.
	/// </summary>
	private void Hizmetler()
	{
		// Walk-in-screen and quick-checkout flags are passed as extras; a service without them
		// simply lacks those keys.
		Hiz("erkek_kesim", "Erkek saç kesimi", "sac_kesimi", 30, 350, new() { ["tekrar_gun"] = 21, ["sira_ekraninda"] = 1, ["hizli_kasa"] = 1 });
		Hiz("sac_sakal", "Saç + sakal", "sac_kesimi", 45, 500, new() { ["tekrar_gun"] = 21, ["sira_ekraninda"] = 1, ["hizli_kasa"] = 1 });
		Hiz("cocuk", "Çocuk saç kesimi", "sac_kesimi", 20, 250, new() { ["tekrar_gun"] = 30, ["sira_ekraninda"] = 1 });
		Hiz("kadin_kesim", "Kadın saç kesimi", "sac_kesimi", 45, 600, new() { ["tekrar_gun"] = 45, ["hizli_kasa"] = 1, ["fiyat_degisken"] = 1 });
		Hiz("sakal", "Sakal tıraşı / şekillendirme", "sakal_tiras", 20, 200, new() { ["tekrar_gun"] = 14, ["sira_ekraninda"] = 1, ["hizli_kasa"] = 1 });
		Hiz("ustura", "Ustura tıraşı + sıcak havlu", "sakal_tiras", 25, 280, new() { ["tekrar_gun"] = 14, ["sira_ekraninda"] = 1 });
		Hiz("fon", "Fön", "fon_sekillendirme", 30, 300, new() { ["tekrar_gun"] = 7, ["hizli_kasa"] = 1, ["fiyat_degisken"] = 1 });
		Hiz("topuz", "Topuz / özel gün saçı", "fon_sekillendirme", 60, 1200, new() { ["fiyat_degisken"] = 1 });
		Hiz("dip_boya", "Dip boya", "boya_rofle", 90, 1400, new() { ["tampon_dk"] = 10, ["tekrar_gun"] = 40 });
		Hiz("komple_boya", "Komple boya", "boya_rofle", 120, 2200, new() { ["tampon_dk"] = 10, ["tekrar_gun"] = 50, ["fiyat_degisken"] = 1 });
		Hiz("rofle", "Röfle / balyaj", "boya_rofle", 180, 3500, new() { ["tampon_dk"] = 15, ["tekrar_gun"] = 90, ["fiyat_degisken"] = 1, ["kapora_gerekli"] = 1, ["kapora_tutari"] = 500 });
		Hiz("keratin", "Keratin bakımı", "sac_bakimi", 150, 3000, new() { ["tampon_dk"] = 15, ["tekrar_gun"] = 120, ["kapora_gerekli"] = 1, ["kapora_tutari"] = 500 });
		Hiz("maske", "Saç bakım maskesi", "sac_bakimi", 30, 450, new() { ["tekrar_gun"] = 30 });
		Hiz("manikur", "Manikür", "manikur_pedikur", 40, 450, new() { ["tekrar_gun"] = 21, ["hizli_kasa"] = 1 });
		Hiz("kalici_oje", "Kalıcı oje", "manikur_pedikur", 60, 650, new() { ["tampon_dk"] = 5, ["tekrar_gun"] = 21 });
		Hiz("pedikur", "Pedikür", "manikur_pedikur", 50, 550, new() { ["tekrar_gun"] = 30 });
		Hiz("kas", "Kaş alımı (iple)", "kas_kirpik", 15, 150, new() { ["tekrar_gun"] = 21, ["hizli_kasa"] = 1 });
		Hiz("lifting", "Kirpik lifting", "kas_kirpik", 60, 900, new() { ["tekrar_gun"] = 45 });
		Hiz("cilt", "Klasik cilt bakımı", "cilt_bakimi", 60, 1200, new() { ["tampon_dk"] = 10, ["tekrar_gun"] = 30 });
		Hiz("hydra", "Hydrafacial", "cilt_bakimi", 60, 1800, new() { ["tampon_dk"] = 10, ["tekrar_gun"] = 30 });
		Hiz("lazer_bacak", "Lazer epilasyon – tüm bacak", "lazer_epilasyon", 45, 1500, new() { ["tampon_dk"] = 10, ["tekrar_gun"] = 35 });
		Hiz("lazer_koltuk", "Lazer epilasyon – koltuk altı", "lazer_epilasyon", 15, 500, new() { ["tampon_dk"] = 5, ["tekrar_gun"] = 30 });
		Hiz("lazer_tum", "Lazer epilasyon – tüm vücut", "lazer_epilasyon", 90, 3500, new() { ["tampon_dk"] = 15, ["tekrar_gun"] = 40, ["kapora_gerekli"] = 1, ["kapora_tutari"] = 500 });
		Hiz("agda", "Ağda – tüm bacak", "agda", 40, 500, new() { ["tekrar_gun"] = 28 });
		Hiz("makyaj", "Gece makyajı", "makyaj", 60, 1500);
		Hiz("gelin", "Gelin saçı + makyaj", "gelin_damat", 180, 9000, new() { ["tampon_dk"] = 30, ["kapora_gerekli"] = 1, ["kapora_tutari"] = 3000 });
	}

	/// <summary>
	/// Package definitions: each links to a service from `H`, so this must run after `Hizmetler`.
	/// </summary>
	private void Paketler()
	{
		// Parameters in order: key, name, service key, paid sessions, gift sessions, price,
		// validity days, minimum days between sessions, freeze allowance days.
		void Pk(string k, string ad, string hz, int seans, int hediye, decimal fiyat, int gecerlilik, int aralik, int donduruma)
			=> PT[k] = app.Bul("paket_tanim", app.Kaydet("paket_tanim", new Kayit
			{
				["ad"] = ad, ["hizmet_id"] = H[hz].Id, ["seans_sayisi"] = seans, ["hediye_seans"] = hediye, ["fiyat"] = fiyat,
				["gecerlilik_gun"] = gecerlilik, ["seans_araligi_gun"] = aralik, ["dondurma_hakki_gun"] = donduruma, ["aktif"] = 1,
			}, secenek: S));
		// Example: 6 paid plus 1 gift session, valid 365 days, at least 35 days apart, 60 days
		// freeze allowance.
		Pk("bacak", "Lazer tüm bacak 6+1 seans", "lazer_bacak", 6, 1, 7500m, 365, 35, 60);
		Pk("koltuk", "Lazer koltuk altı 8 seans", "lazer_koltuk", 8, 0, 3200m, 365, 30, 30);
		Pk("tum", "Lazer tüm vücut 6 seans", "lazer_tum", 6, 0, 18000m, 450, 40, 90);
		Pk("cilt", "Cilt bakımı 5+1 seans", "cilt", 5, 1, 5500m, 180, 21, 30);
		Pk("fon", "Fön kartı 10 seans", "fon", 10, 0, 2500m, 120, 0, 0);
		Pk("berber", "Saç + sakal kartı 10+1", "sac_sakal", 10, 1, 4500m, 365, 0, 0);
	}

	/// <summary>
	/// Saves each product from the tuple table and remembers its opening quantity; items with a
	/// sale price of 0 are consumables used by the dye, keratin and wax deductions in `Ziyaret`.
	/// </summary>
	private void Urunler()
	{
		// (anahtar, ad, barkod, marka, kategori, tür, birim, alış, satış, kritik stok, hızlı kasa, açılış stoğu)
		foreach ((string k, string ad, string barkod, string marka, string kategori, string tur, string birim,
			decimal alis, decimal satis, int kritik, int hizli, int acilis) in new (string, string, string, string, string, string, string,
			decimal, decimal, int, int, int)[]
		{
			("sampuan", "Kérastase Bain Satin şampuan 250 ml", "3474636400034", "Kérastase", "sampuan_bakim", "satis", "adet", 620m, 1150m, 3, 1, 12),
			("maske", "L'Oréal Serie Expert Absolut Repair maske 250 ml", "3474636975310", "L'Oréal Professionnel", "sampuan_bakim", "satis", "adet", 390m, 750m, 3, 1, 10),
			("yag", "Moroccanoil Treatment saç bakım yağı 100 ml", "7290011521011", "Moroccanoil", "sampuan_bakim", "satis", "adet", 820m, 1450m, 3, 1, 4),
			("wax", "Schwarzkopf OSiS+ Mess Up wax 100 ml", "4045787314311", "Schwarzkopf", "sekillendirici", "satis", "adet", 260m, 490m, 4, 1, 15),
			("sakal_yag", "Sakal bakım yağı 30 ml", "8681234500017", "Barber Line", "sekillendirici", "satis", "adet", 140m, 320m, 4, 1, 18),
			("isi", "Isı koruyucu sprey 200 ml", "8690123400025", "Lavinya Professional", "sekillendirici", "satis", "adet", 180m, 390m, 3, 0, 8),
			("oje", "Kalıcı oje jel 15 ml", "8691112200013", "Gelish", "tirnak", "her_ikisi", "adet", 210m, 420m, 4, 1, 14),
			("boya71", "Wella Koleston Perfect 7/1 60 ml", "4064666216987", "Wella", "boya", "sarf", "tup", 165m, 0m, 6, 0, 20),
			("boya80", "Wella Koleston Perfect 8/0 60 ml", "4064666217007", "Wella", "boya", "sarf", "tup", 165m, 0m, 6, 0, 20),
			("oksidan", "Welloxon Perfect oksidan %6 1000 ml", "4064666211630", "Wella", "oksidan", "sarf", "adet", 310m, 0m, 2, 0, 6),
			("agda", "Ağda konservesi 800 gr (azulen)", "8697654300011", "Depileve", "agda", "sarf", "kutu", 240m, 0m, 3, 0, 6),
			("havlu", "Tek kullanımlık havlu (50'li)", "8698765400012", "Hijyen Plus", "tek_kullanimlik", "sarf", "kutu", 190m, 0m, 4, 0, 10),
			("keratin", "Brezilya fönü keratin solüsyonu 1000 ml", "8693334400014", "Cadiveu", "sampuan_bakim", "sarf", "adet", 2400m, 0m, 1, 0, 3),
		})
		{
			// The supplier text depends only on the brand: two brands map to one supplier, all
			// others to the second.
			U[k] = app.Bul("urun", app.Kaydet("urun", new Kayit
			{
				["ad"] = ad, ["barkod"] = barkod, ["marka"] = marka, ["kategori"] = kategori, ["kullanim_turu"] = tur,
				["birim"] = birim, ["alis_fiyati"] = alis, ["satis_fiyati"] = satis, ["kritik_stok"] = kritik, ["hizli_kasa"] = hizli,
				["aktif"] = 1,
				["tedarikci"] = marka is "Wella" or "Schwarzkopf" ? "Bursa Kuaför Malzemeleri Ltd." : "Nilüfer Kozmetik Dağıtım",
			}, secenek: S));
			// Quantity is not written here; the opening-stock event at day -140 turns it into a
			// purchase movement.
			uIlk[k] = acilis;
		}
	}

	/// <summary>
	/// Saves three devices and keeps their ids for laser and facial session records.
	/// </summary>
	private void Cihazlar()
	{
		// The first device's warranty ends 20 days ahead and its notification date is in the
		// previous calendar year, both derived from the current clock or reference day.
		C["diode"] = app.Kaydet("cihaz", new Kayit
		{
			["ad"] = "Diode lazer (oda 2)", ["marka_model"] = "Alma Soprano Titanium", ["seri_no"] = "ST-2023-118742",
			["cihaz_turu"] = "diode", ["alis_tarihi"] = "2023-03-10", ["garanti_bitis"] = Gun(20),
			["bildirim_tarihi"] = (Saat.Simdi.Year - 1).ToString(Inv) + "-12-22", ["sorumlu_mudur"] = "Zeynep Arslan",
			["son_bakim_tarihi"] = Gun(-120), ["bakim_periyodu_gun"] = 180,
			["acilis_atis"] = 412000, ["baslik_atis_omru"] = 460000, ["baslik_degisim_atis"] = 0,
			["servis_telefon"] = "0216 455 12 90", ["aktif"] = 1,
		}, secenek: S);
		// Bought 30 days ago, so warranty and service dates are all recent.
		C["ipl"] = app.Kaydet("cihaz", new Kayit
		{
			["ad"] = "IPL (oda 3)", ["marka_model"] = "Lumenis M22", ["seri_no"] = "M22-TR-50931",
			["cihaz_turu"] = "ipl", ["alis_tarihi"] = Gun(-30), ["garanti_bitis"] = Gun(700),
			["sorumlu_mudur"] = "Zeynep Arslan", ["son_bakim_tarihi"] = Gun(-30), ["bakim_periyodu_gun"] = 180,
			["acilis_atis"] = 120, ["baslik_atis_omru"] = 150000, ["aktif"] = 1,
		}, secenek: S);
		// Last service 175 days ago against a 180-day period.
		C["hydra"] = app.Kaydet("cihaz", new Kayit
		{
			["ad"] = "Hydrafacial cihazı", ["marka_model"] = "HydraFacial Syndeo", ["seri_no"] = "SYN-22-77812",
			["cihaz_turu"] = "cilt_bakim", ["alis_tarihi"] = "2022-05-18", ["son_bakim_tarihi"] = Gun(-175),
			["bakim_periyodu_gun"] = 180, ["aktif"] = 1,
		}, secenek: S);
	}

	/// <summary>
	/// Saves a customer. Here `ek` is the left side of the merge, so caller values (for example a
	/// fixed source) override the generated phone, gender, random source and consent.
	/// </summary>
	private void Mus(string k, string ad, string cins, Kayit ek = null)
	{
		// Lets callers pass nothing and still go through the same merge.
		ek ??= new Kayit();
		// Explicit consent defaults to 1; only a non-null value in `ek` replaces it, so passing 0
		// turns it off.
		var riza = ek.ContainsKey("kvkk_acik_riza") && ek["kvkk_acik_riza"] != null ? ek["kvkk_acik_riza"] : (object)1;
		// The source list repeats one channel, making it twice as likely as each other choice.
		Kayit d = Birlesim(ek, new()
		{
			["ad_soyad"] = ad, ["telefon"] = Demo.Telefon(), ["cinsiyet"] = cins,
			["kaynak"] = Demo.Sec(new[] { "instagram", "google", "tavsiye", "yoldan", "instagram" }), ["kvkk_acik_riza"] = riza,
		});
		// A randomly drawn referral source without a referrer id is replaced, so referral records
		// always name who referred them.
		if (d.Metin("kaynak") == "tavsiye" && d.Bos("tavsiye_eden_id"))
			d["kaynak"] = "instagram";
		// An e-mail is only generated when consent is true, none was given, and the 60 percent
		// roll succeeds.
		if (Cevir.Bool(riza) && !d.ContainsKey("e_posta") && Demo.Olasilik(60))
			d["e_posta"] = Demo.Eposta(ad);
		// Keeps the new id under the short key; later customers (referrals) and every event look
		// customers up here.
		M[k] = app.Kaydet("musteri", d, secenek: S);
	}

	/// <summary>
	/// Adds marketing consent on WhatsApp and SMS; these defaults are on the left, so `ek` cannot
	/// switch them off.
	/// </summary>
	private static Kayit Ticari(Kayit ek = null) => Birlesim(new() { ["ticari_ileti_onay"] = 1, ["ileti_kanallari"] = "whatsapp,sms" }, ek ?? new());

	/// <summary>
	/// Customers are saved in order because referral entries read ids of customers created earlier
	/// in this method.
	/// </summary>
	private void Musteriler()
	{
		// Preferred staff ids come from the staff rows, so `Personeller` must have run first.
		Mus("burak", "Burak Şahin", "erkek", Ticari(new() { ["dogum_tarihi"] = "1991-04-17", ["tercih_personel_id"] = mehmet.Id }));
		Mus("can", "Can Yılmaz", "erkek", new() { ["tercih_personel_id"] = mehmet.Id });
		Mus("serkan", "Serkan Aksoy", "erkek", Ticari(new() { ["dogum_tarihi"] = "1986-11-02", ["tercih_personel_id"] = mehmet.Id, ["notlar"] = "Yanları 2 numara, üstü makasla; sakal konturu keskin." }));
		Mus("oguz", "Oğuz Kılıç", "erkek", Ticari(new() { ["tercih_personel_id"] = mehmet.Id }));
		Mus("tolga", "Tolga Arslan", "erkek", Ticari(new() { ["dogum_tarihi"] = "1995-08-30" }));
		Mus("murat", "Murat Doğan", "erkek", new() { ["kaynak"] = "google" });
		Mus("efe", "Efe Koç", "erkek", new() { ["kvkk_acik_riza"] = 0, ["kaynak"] = "yoldan", ["notlar"] = "Velisi: Gökhan Koç (aynı telefon)." });
		Mus("ayse", "Ayşe Kaplan", "kadin", Ticari(new() { ["dogum_tarihi"] = "1979-02-11", ["tercih_personel_id"] = elif.Id, ["foto_riza"] = 1 }));
		Mus("fatma", "Fatma Öztürk", "kadin", new() { ["dogum_tarihi"] = "1968-06-25", ["tercih_personel_id"] = elif.Id });
		Mus("derya", "Derya Yavuz", "kadin", Ticari(new() { ["tercih_personel_id"] = elif.Id, ["foto_riza"] = 1 }));
		Mus("gizem", "Gizem Aydın", "kadin", new() { ["ozel_veri_riza"] = 1, ["alerji_hassasiyet"] = "Parafenilendiamin (PPD) hassasiyeti şüphesi — boya / keratin öncesi 48 saat yama testi şart.", ["tercih_personel_id"] = elif.Id });
		Mus("irem", "İrem Tekin", "kadin", Ticari(new() { ["dogum_tarihi"] = "1998-12-05" }));
		// Refers to a customer saved above through `M`; moving this line earlier would throw on
		// the missing key.
		Mus("merve", "Merve Korkmaz", "kadin", new() { ["kaynak"] = "tavsiye", ["tavsiye_eden_id"] = M["irem"] });
		Mus("seda", "Seda Güneş", "kadin", Ticari(new() { ["notlar"] = "Düğün tarihi belli; prova makyajı yapıldı." }));
		Mus("ece", "Ece Polat", "kadin", new() { ["ozel_veri_riza"] = 1, ["cilt_tipi"] = "f3", ["foto_riza"] = 1 });
		Mus("buse", "Buse Çetin", "kadin", Ticari(new() { ["ozel_veri_riza"] = 1, ["cilt_tipi"] = "f2" }));
		Mus("cansu", "Cansu Erdem", "kadin", Ticari(new() { ["ozel_veri_riza"] = 1, ["cilt_tipi"] = "f3", ["alerji_hassasiyet"] = "Retinol içeren ürünlerde kızarıklık." }));
		Mus("nazli", "Nazlı Bulut", "kadin", new() { ["ozel_veri_riza"] = 1, ["cilt_tipi"] = "f4" });
		Mus("pinar", "Pınar Acar", "kadin", new() { ["kaynak"] = "google" });
		Mus("hande", "Hande Uçar", "kadin", Ticari(new() { ["kaynak"] = "tavsiye", ["tavsiye_eden_id"] = M["irem"] }));
		Mus("melis", "Melis Kara", "kadin", Ticari(new() { ["dogum_tarihi"] = Tr.TarihEkle(bugun, -31, "year"), ["ozel_veri_riza"] = 1, ["cilt_tipi"] = "f2" }));
		Mus("sibel", "Sibel Turan", "kadin", new() { ["notlar"] = "Komşu esnaf; ay sonunda toplu öder." });
		Mus("yasemin", "Yasemin Özdemir", "kadin", Ticari());
		Mus("elcin", "Elçin Toprak", "kadin", new() { ["kaynak"] = "instagram" });
		Mus("kubra", "Kübra Şen", "kadin", new() { ["kaynak"] = "online" });
	}

	/// <summary>
	/// Creates last month's commission and salary records for each staff member and moves them
	/// through their statuses with separate saves.
	/// </summary>
	private void Hakedisler()
	{
		// Start of the previous month; `bi` is the last day of that same month.
		string ba = Tr.TarihEkle(Tr.AyBasi(), -1, "month");
		// Parses the month start back into a date so the month end can be computed.
		string bi = Tr.AySonu(Sr.TarihCoz(ba));
		// The fifth of the current month, built from the clock's year and month.
		string tar = Saat.Simdi.ToString("yyyy-MM-05", Inv);
		// Payment date is the earlier of today and the fifth, so the pay date is never in the
		// future; early in the month today's date is used.
		var odeme = string.CompareOrdinal(bugun, tar) > 0 ? tar : bugun;
		// Pins the clock to that pay date at 18:00 so the status changes carry that moment.
		Sr.ZamanAyarla(odeme + " 18:00:00");
		// mehmet, emre ve zeynep ödendi; elif onaylandı; selin taslakta kalır
		foreach ((Kayit p, string durum) in new[] { (mehmet, "odendi"), (emre, "odendi"), (zeynep, "odendi"), (elif, "onaylandi"), (selin, "taslak") })
			try
			{
				// Always created as draft first; approval and payment are separate updates on the
				// same id.
				long id = app.Kaydet("prim_hakedis", new Kayit
				{
					["personel_id"] = p.Id, ["donem_baslangic"] = ba, ["donem_bitis"] = bi,
					["durum"] = "taslak", ["odeme_yontemi"] = "havale",
				}, secenek: S);
				// Approved and paid records go through approval before payment, so the status
				// never jumps straight from draft to paid.
				if (durum != "taslak")
					app.Kaydet("prim_hakedis", new Kayit { ["durum"] = "onaylandi" }, id, secenek: S);
				// Only paid records get the payment date and note.
				if (durum == "odendi")
					app.Kaydet("prim_hakedis", new Kayit { ["durum"] = "odendi", ["odeme_tarihi"] = odeme, ["aciklama"] = "Maaş + prim, banka talimatıyla ödendi." }, id, secenek: S);
			}
			catch (Hata he)
			{
				// A failing staff member is recorded and the loop goes on with the next one.
				hatalar.Add("hakediş: " + he.Message);
			}
	}

	/// <summary>
	/// Closes each past day from 14 to 2 days back that has cash movements, using the computed day
	/// summary for expected cash and adding a small counting difference.
	/// </summary>
	private void GunSonlari()
	{
		// Opening cash for the first day that gets closed; later days take their opening from the
		// day summary.
		decimal acilis = 2000m;
		// Cleared only after a successful save, so a failed first day passes the fixed opening to
		// the next closed day.
		bool ilk = true;
		for (int n = -14; n <= -2; n++)
		{
			string tarih = Gun(n);
			// Days with no cash movement at all are skipped and get no day-end record.
			if (app.Db.DegerTam("SELECT COUNT(*) FROM `kasa_hareket` WHERE `tarih_saat` >= ? AND `tarih_saat` <= ?", tarih + " 00:00:00", tarih + " 23:59:59") == 0L)
				continue;
			// Closing time 20:30 on that day.
			Sr.ZamanAyarla(tarih + " 20:30:00");
			GunOzeti ozet = Sr.GunOzetiHesapla(app, tarih);
			decimal ac = ilk ? acilis : ozet.Acilis;
			// Expected cash is opening plus cash takings minus cash expenses, rounded to cents.
			decimal beklenen = Sr.Yuvarla(ac + ozet.NakitTahsilat - ozet.NakitGider, 2);
			// Six days back always gets a fixed shortfall of 85; other days draw from a list where
			// zero is most likely.
			decimal fark = n == -6 ? -85m : Demo.Sec(new[] { 0m, 0m, 0m, -10m, 5m, -20m, 0m, 15m });
			// Counted cash never goes below zero.
			decimal sayilan = Math.Max(0m, Sr.Yuvarla(beklenen + fark, 2));
			// Above 3500, everything over 1500 is banked in whole 500 steps. Example: counted 5230
			// gives floor(3730/500)=7, so 3500 is banked; counted 3400 banks nothing.
			decimal banka = sayilan > 3500m ? Math.Floor((sayilan - 1500m) / 500m) * 500m : 0m;
			// Six days back stays closed awaiting approval; 4 to 14 days back are approved; 2 and
			// 3 days back are only closed.
			try
			{
				app.Kaydet("gun_sonu", new Kayit
				{
					["tarih"] = tarih, ["acilis_nakit"] = ac, ["sayilan_nakit"] = sayilan, ["bankaya_yatan"] = banka,
					["durum"] = n == -6 ? "kapandi" : n <= -4 ? "onaylandi" : "kapandi",
					["aciklama"] = n == -6 ? "Para üstü hatası; resepsiyon tutanağı alındı, yönetici onayı bekleniyor."
						: (fark != 0m ? "Bozuk para farkı." : null),
				}, secenek: S);
				// Any later day now uses the summary opening instead of the fixed value.
				ilk = false;
			}
			catch (Hata he)
			{
				// Records the failed day and moves on.
				hatalar.Add("gün sonu " + tarih + ": " + he.Message);
			}
		}
	}

	/// <summary>
	/// Tries to book a future appointment starting `off` days ahead, walking up to six consecutive
	/// days and each candidate time per day; returns the id of the first save that does not throw
	/// `Hata`, or null after all tries. With the default seven times that is up to 42 attempts.
	/// </summary>
	private long? Gelecek(int off, string mk, DemoSatir[] satirlar, DemoGelecek o = null)
	{
		// Callers may pass null for default options.
		o ??= new DemoGelecek();
		// Default start times are not sorted, so the first free one in this list order wins, not
		// the earliest.
		string[] saatler = o.Saatler ?? new[] { "10:00", "11:30", "15:00", "16:30", "12:00", "17:30", "14:30" };
		// Holds the last failure message; only the final one reaches `hatalar`.
		string hata = string.Empty;
		for (int k = 0; k < 6; k++)
		{
			// Moves one day forward per outer pass, e.g. offset 1 tries days 1 through 6.
			string tarih = Gun(off + k);
			foreach (string saat in saatler)
			{
				try
				{
					// Returning inside the loops stops at the first accepted slot.
					return app.Kaydet("randevu", new Kayit
					{
						["tur"] = "randevulu", ["kaynak"] = o.Kaynak ?? "telefon",
						["musteri_id"] = mk != null ? M[mk] : null, ["musteri_adi"] = o.MusteriAdi,
						["tarih"] = tarih, ["baslangic_saati"] = saat, ["durum"] = o.Durum ?? "onayli",
						["musteri_paket_id"] = o.Paket, ["notlar"] = o.Not,
					}, secenek: S, altSatirlar: satirlar.Select(x => (Kayit)new()
					{
						// Every line refers to a service key in `H` and a staff row; an unknown
						// key throws `KeyNotFoundException`, which this catch does not handle.
						["hizmet_id"] = H[x.Hizmet].Id, ["personel_id"] = x.Personel.Id,
					}).ToList());
				}
				catch (Hata he)
				{
					// A rejected slot (closed day, leave, overlap or any other `Hata`) just moves
					// on to the next time.
					hata = he.Message;
				}
			}
		}
		// A customer-less request is logged with "-".
		hatalar.Add($"gelecek {mk ?? "-"}: {hata}");
		return null;
	}

	/// <summary>
	/// Turns the package lookup into a nullable id: any id that is not positive means no package.
	/// </summary>
	private long? PaketVeyaNull(string mk, string pt)
	{
		// Latest matching package id, or a non-positive value when there is none.
		long id = PaketId(mk, pt);
		return id > 0 ? id : null;
	}

	// -------- bugünü olduğu gibi üret (geriye dönük değil, geleceğe bırakılmış randevular) --------

	private void BugunVeGelecek()
	{
		// Clears the clock override so today's records use the real current time.
		Sr.ZamanAyarla(null);
		// The closed weekday defaults to "yok" when no setting exists, and that value is compared
		// with `Sr.GunAnahtari(bugun)`.
		string kapali = app.SektorAyarMetin("kapali_gun", "yok");
		// Walk-ins and open tickets are only created when today is not the closed day.
		if (Sr.GunAnahtari(bugun) != kapali)
		{
			// Hakan sıradan müşteri (kapanır); Serkan'ın adisyonu açık kalır
			try
			{
				// A walk-in with a name but no customer id, preferring 09:30 (570 in the minute
				// scale of `Sr.Dk`), paid in cash with a tip.
				Ziyaret(bugun, null, Sat(new DemoSatir("erkek_kesim", mehmet)),
					new() { Tur = "siradan", MusteriAdi = "Hakan", Tercih = 570, Odeme = "nakit", Bahsis = (30m, mehmet) });
				// `Acik` keeps this ticket open, so `Ziyaret` skips `Kapat`; it also adds one
				// product line.
				Ziyaret(bugun, M["serkan"], Sat(new DemoSatir("sac_sakal", mehmet)),
					new() { Tercih = 615, Acik = true, Urunler = { new("sakal_yag", 1m) } });
			}
			catch (Hata he) { hatalar.Add("bugün ziyaret: " + he.Message); }
			// `Ziyaret` moved the clock to the visit end, so it is cleared again before the queue
			// entries.
			Sr.ZamanAyarla(null);
			// Tuples are (walk-in name, service key, staff row or null, status, customer key or
			// null); a customer key replaces the name.
			foreach (var x in new (string, string, Kayit, string, string)[]
				{ ("Yusuf", "erkek_kesim", mehmet, "islemde", null), ("Kaan", "sac_sakal", mehmet, "geldi", null),
				  (null, "sakal", emre, "geldi", "burak"), ("Ozan", "erkek_kesim", null, "geldi", null) })
				try
				{
					// Staff falls back from the tuple to the earliest free barber for that
					// service, then to a fixed staff row when neither gives one.
					long pid = x.Item3?.Id ?? Sr.EnErkenUsta(app, H[x.Item2].Id) ?? emre.Id;
					// Queue entries have no start time; only date, status and the service line are
					// given.
					app.Kaydet("randevu", new Kayit
					{
						["tur"] = "siradan", ["kaynak"] = "yoldan", ["musteri_id"] = x.Item5 != null ? M[x.Item5] : null,
						["musteri_adi"] = x.Item5 != null ? null : x.Item1, ["tarih"] = bugun, ["durum"] = x.Item4,
					}, secenek: S, altSatirlar: new Kayit[] { new() { ["hizmet_id"] = H[x.Item2].Id, ["personel_id"] = pid } });
				}
				catch (Hata he) { hatalar.Add("sıra: " + he.Message); }
		}
		// mesaj kutusu: bugünkü okunabilir örnekler
		{
			// Builds today's birthday message from the customer's first name.
			var musteri = Sr.Satir(app, "musteri", M["melis"]);
			Sr.MesajKaydet(app, "dogum_gunu", M["melis"], Sr.MesajMetni(app, "dogum_gunu", new Dictionary<string, string> { ["ad"] = Sr.IlkAd(musteri.Metin("ad_soyad")) }));
		}
		// A package-session message is only made when that customer actually holds the package.
		long paketId = PaketId("buse", "koltuk");
		// The package id goes into the message attachment so the message is tied to the package.
		if (paketId > 0)
			Sr.MesajKaydet(app, "paket_seans", M["buse"], Sr.MesajMetni(app, "paket_seans", Sr.PaketDegiskenleri(app, Sr.Satir(app, "musteri_paket", paketId))), new MesajEk(null, null, null, paketId, null));
		// gelecek randevular
		var aday = new List<long?>
		{
			Gelecek(0, "yasemin", Sat(new DemoSatir("kadin_kesim", elif), new DemoSatir("fon", elif)), new() { Saatler = new[] { "16:00", "17:00", "15:00", "11:00" }, Kaynak = "whatsapp" }),
			Gelecek(0, "elcin", Sat(new DemoSatir("manikur", selin)), new() { Saatler = new[] { "17:00", "16:00", "18:00", "12:00" }, Kaynak = "instagram" }),
			Gelecek(1, "derya", Sat(new DemoSatir("dip_boya", elif), new DemoSatir("fon", elif)), new() { Kaynak = "whatsapp" }),
			Gelecek(1, "buse", Sat(new DemoSatir("lazer_koltuk", zeynep)), new() { Paket = PaketVeyaNull("buse", "koltuk"), Saatler = new[] { "11:00", "15:00", "16:00" } }),
			Gelecek(3, "oguz", Sat(new DemoSatir("erkek_kesim", mehmet)), new() { Kaynak = "whatsapp", Not = "Geri kazanım mesajına yanıt verdi." }),
			Gelecek(2, "fatma", Sat(new DemoSatir("kadin_kesim", elif), new DemoSatir("fon", elif)), new() { Paket = PaketVeyaNull("fatma", "fon") }),
			Gelecek(5, "gizem", Sat(new DemoSatir("maske", elif), new DemoSatir("fon", elif)), new() { Kaynak = "instagram" }),
		};
		// kara listedeki müşterinin randevusuna kapora alınır
		long? muratRandevu = Gelecek(6, "murat", Sat(new DemoSatir("sac_sakal", mehmet)), new() { Saatler = new[] { "18:00", "17:00", "11:00" } });
		// The appointment id is null when every slot failed; the deposit update needs a real id.
		if (muratRandevu != null)
			try
			{
				// Marks the deposit as taken on the existing appointment through an update by id.
				app.Kaydet("randevu", new Kayit { ["kapora_durumu"] = "alindi", ["kapora_odeme_yontemi"] = "nakit" }, muratRandevu, secenek: S);
			}
			catch (Hata he) { hatalar.Add("murat kapora: " + he.Message); }
		// These appointments are appended to `aday` after the deposit step; list order decides the
		// confirmation messages below.
		aday.Add(Gelecek(12, "seda", Sat(new DemoSatir("gelin", elif)), new() { Saatler = new[] { "09:30", "10:00", "11:00" }, Kaynak = "instagram", Not = "Düğün günü; saç + makyaj, eve dönüş 13:00." }));
		aday.Add(Gelecek(13, "cansu", Sat(new DemoSatir("cilt", zeynep)), new() { Paket = PaketVeyaNull("cansu", "cilt") }));
		aday.Add(Gelecek(9, "irem", Sat(new DemoSatir("pedikur", selin), new DemoSatir("manikur", selin)), null));
		aday.Add(Gelecek(10, "burak", Sat(new DemoSatir("sac_sakal", mehmet)), new() { Kaynak = "whatsapp" }));
		aday.Add(Gelecek(11, "hande", Sat(new DemoSatir("manikur", selin), new DemoSatir("kalici_oje", selin)), null));
		aday.Add(Gelecek(29, "ece", Sat(new DemoSatir("lazer_bacak", zeynep)), new() { Paket = PaketVeyaNull("ece", "bacak") }));
		// Requests are not added to `aday`, so no automatic message is created for them.
		Gelecek(4, "kubra", Sat(new DemoSatir("lifting", zeynep)), new() { Durum = "talep", Kaynak = "online", Not = "Web sitesinden talep: hafta içi öğleden sonra uygun." });
		Gelecek(2, null, Sat(new DemoSatir("kalici_oje", selin)), new() { Durum = "talep", Kaynak = "online", MusteriAdi = "Nisa Çakır", Not = "Instagram formundan talep, tel: 0532 418 77 09" });
		// randevuya bağlı otomatik mesajlar (onay, 24 saat ve 2 saat hatırlatma)
		for (int k = 0; k < aday.Count; k++)
			if (aday[k] is { } rid)
			{
				// Reads the appointment back to learn its final date and customer.
				Kayit rc = app.Bul("randevu", rid);
				// Rows with no customer (or not found) get no message.
				if (rc == null || rc.Bos("musteri_id")) continue;
				// Tomorrow's appointment gets the 24-hour reminder, today's the 2-hour reminder,
				// any other date a confirmation.
				string kod = rc.Metin("tarih") == Gun(1) ? "hatirlatma_24s" : rc.Metin("tarih") == bugun ? "hatirlatma_2s" : "randevu_onayi";
				// Reminders are always sent; confirmations only for even list positions, so
				// positions 1, 3, 5 and so on get none.
				if (kod != "randevu_onayi" || k % 2 == 0)
					Sr.MesajKaydet(app, kod, rc.Tam("musteri_id"), Sr.MesajMetni(app, kod, Sr.RandevuDegiskenleri(app, rc)), new MesajEk(null, null, rid, null, null));
			}
	}

	// -------- geçmiş olaylar: zaman damgalı, saatlik damgası olanlar --------

	private void Olay(string zaman, Action fn) => olaylar.Add((zaman, olaylar.Count, fn));

	/// <summary>off gününden geriye doğru, personellerin hiçbirinin izinli ya da kapalı olmadığı ilk günü seçer.</summary>
	private string UygunGun(int off, IReadOnlyList<Kayit> pler)
	{
		// Checks at most seven days: `off`, `off-1`, ... `off-6`.
		for (int k = 0; k < 7; k++)
		{
			// Moves backwards, so a busy target day falls on an earlier date, never a later one.
			string tarih = Gun(off - k);
			// For past offsets a date on or after today is skipped, so past visits never land on
			// today.
			if (off < 0 && string.CompareOrdinal(tarih, bugun) >= 0) continue;
			// A day is usable only when `Sr.PersonelGunDurumu` returns null for every listed staff
			// member; any other status rules the day out.
			if (pler.All(p => Sr.PersonelGunDurumu(app, p, tarih) == null))
				return tarih;
		}
		// No usable day among the seven; callers then drop the event or use a plain date.
		return null;
	}

	/// <summary>Personelin o günkü dolu saatine, mesai başlangıcına ve molasına göre ilk boş başlangıcı.</summary>
	private int SaatAl(IReadOnlyList<Kayit> pler, string tarih, int sure, int tercih)
	{
		// Start is the latest of the preferred minute, each staff member's next free minute that
		// day and their shift start.
		int bas = tercih;
		// Takes the maximum over all staff, so a two-person visit waits for the later one.
		foreach (Kayit p in pler)
			bas = Math.Max(bas, Math.Max(isaretci.TryGetValue((p.Id, tarih), out int s) ? s : 0, Sr.MesaiHesapla(app, p).Bas));
		// Only the first staff member's break is considered.
		Mesai m = Sr.MesaiHesapla(app, pler[0]);
		// A visit that would overlap the break moves to the break end. Example: break 780–810,
		// start 760, duration 45 ends at 805, so start becomes 810; start 640 ends 685 and stays.
		if (m.MolaBas is { } mb && m.MolaBit is { } me && bas < me && bas + sure > mb)
			bas = me;
		// Every staff member is marked busy until the end plus a random gap of 0, 15 or 30
		// minutes, with 15 twice as likely.
		foreach (Kayit p in pler)
			isaretci[(p.Id, tarih)] = bas + sure + Demo.Sec(new[] { 0, 15, 15, 30 });
		// Returned in the same minute scale as the preference.
		return bas;
	}

	/// <summary>
	/// Writes a consumption stock movement for one product key and quantity, charged to the given
	/// staff member.
	/// </summary>
	private void Sarf(string tarih, string urun, decimal miktar, Kayit p, string aciklama)
		=> app.Kaydet("stok_hareket", new Kayit
		{
			["tarih"] = tarih, ["urun_id"] = U[urun].Id, ["hareket_turu"] = "sarf", ["miktar"] = miktar, ["personel_id"] = p.Id, ["aciklama"] = aciklama,
		}, secenek: S);

	/// <summary>Ziyaret adisyonlarını kapat (nakit/kart/karma/açık hesap), bahşiş ve belge durumuyla.</summary>
	private void Kapat(long aid, DemoSecenek o)
	{
		// Reads the saved ticket to get the subtotal and deposit offset the system calculated.
		Kayit adisyon = app.Bul("adisyon", aid);
		decimal indirim = o.GenelIndirim;
		// Net is subtotal minus general discount, never below zero.
		decimal net = Sr.Yuvarla(Math.Max(0m, adisyon.Ondalik("ara_toplam") - indirim), 2);
		// The deposit offset is capped at the net, so a deposit larger than the bill leaves
		// nothing to collect rather than a negative amount.
		decimal kalanTahsilat = Sr.Yuvarla(net - Math.Min(adisyon.Ondalik("kapora_mahsup"), net), 2);
		// Open-account amount is capped at what remains. Example: net 3500, deposit 500, open
		// account 650 leaves 2350 to collect.
		decimal acikHesap = Sr.Yuvarla(Math.Min(kalanTahsilat, o.AcikHesap), 2);
		// What is left after the open account is paid by the chosen method.
		kalanTahsilat = Sr.Yuvarla(kalanTahsilat - acikHesap, 2);
		// Without a given method, card is drawn with probability 3/6, cash 2/6, transfer 1/6.
		string odeme = o.Odeme ?? Demo.Sec(new[] { "kart", "kart", "kart", "nakit", "nakit", "havale" });
		// All three payment fields start at 0 so only the chosen one carries the amount.
		Kayit set = new()
		{
			["durum"] = "kapandi", ["genel_indirim"] = indirim, ["nakit"] = 0m, ["kart"] = 0m, ["havale"] = 0m, ["acik_hesap"] = acikHesap,
		};
		// Mixed payment puts half, rounded down to a multiple of 50, in cash and the rest on card.
		// Example: 1150 gives 575, then 11 steps of 50 = 550 cash and 600 card.
		if (odeme == "karisik")
		{
			decimal nakit = Math.Floor(kalanTahsilat / 2 / 50m) * 50m;
			set["nakit"] = nakit;
			set["kart"] = Sr.Yuvarla(kalanTahsilat - nakit, 2);
		}
		else
			set[odeme] = kalanTahsilat;
		// A tip is always recorded as paid in cash to the named staff member.
		if (o.Bahsis is { } bahsis)
		{
			set["bahsis"] = bahsis.Item1;
			set["bahsis_personel_id"] = bahsis.Item2.Id;
			set["bahsis_yontemi"] = "nakit";
		}
		// Receipt type defaults to "okc".
		string belge = o.Belge ?? "okc";
		set["belge_durumu"] = belge;
		// Any document type other than "okc" or "gerekmez" needs a tax or ID number and title.
		if (belge is not ("okc" or "gerekmez"))
		{
			// Without a given number a generated ID number is used.
			set["fatura_vkn_tckn"] = o.Vkn ?? Demo.Tckn();
			set["fatura_unvan"] = o.Unvan;
			// Only an issued e-archive gets a number: prefix, four-digit year, then the counter
			// plus 120 in nine digits, so the first is ...000000121.
			if (belge == "earsiv_kesildi")
				set["e_arsiv_no"] = "LVK" + Saat.Simdi.Year.ToString("0000", Inv) + (++earsivNo + 120).ToString("000000000", Inv);
		}
		// Closes the ticket by updating it in place through its id.
		app.Kaydet("adisyon", set, aid, secenek: S);
	}

	/// <summary>Bir ziyareti (adisyon + hizmet/ürün kalemleri + stok düşümü) kaydeder.</summary>
	private long? Ziyaret(string tarih, long? musteriId, IReadOnlyList<DemoSatir> satirlar, DemoSecenek o)
	{
		// Total duration sums each service's time plus buffer; a service without a buffer field is
		// read through `Tam`.
		int sure = 0;
		// Distinct staff in order of first appearance; the first one decides the break check, the
		// package session staff and the default product seller.
		var pler = new List<Kayit>();
		foreach (DemoSatir x in satirlar)
		{
			sure += (int)H[x.Hizmet].Tam("sure_dk") + (int)H[x.Hizmet].Tam("tampon_dk");
			if (pler.All(p => p.Id != x.Personel.Id))
				pler.Add(x.Personel);
		}
		// Uses 10:00 (600) when no preferred time is set.
		int bas = SaatAl(pler, tarih, sure, o.Tercih ?? 600);
		// End minute; it can pass the end of the day, so it is clamped when formatted.
		int bit = bas + sure;
		// Moves the clock to the visit end so the records it writes carry that time; 1439 is the
		// last minute of the day.
		Sr.ZamanAyarla(tarih + " " + Sr.SaatYaz(Math.Min(bit, 1439)) + ":00");
		// Defaults to a booked appointment.
		string tur = o.Tur ?? "randevulu";
		// The appointment is saved as already completed, with arrival, start and end times filled
		// in.
		var set = new Kayit
		{
			["tur"] = tur,
			["kaynak"] = o.Kaynak ?? (tur == "siradan" ? "yoldan" : Demo.Sec(new[] { "telefon", "whatsapp", "whatsapp", "instagram", "salonda" })),
			["musteri_id"] = musteriId, ["musteri_adi"] = musteriId is > 0 ? null : o.MusteriAdi ?? "Misafir",
			["tarih"] = tarih, ["baslangic_saati"] = Sr.SaatYaz(bas), ["durum"] = "tamamlandi",
			["gelis_saati"] = Sr.SaatYaz(Math.Max(0, bas - (tur == "siradan" ? Demo.Sayi(5, 35) : Demo.Sayi(0, 10)))),
			["baslama_zamani"] = tarih + " " + Sr.SaatYaz(bas) + ":00", ["bitis_zamani"] = tarih + " " + Sr.SaatYaz(Math.Min(bit, 1439)) + ":00",
			["musteri_paket_id"] = o.Paket, ["hatirlatma_24s"] = tur == "randevulu" && Demo.Olasilik(70) ? 1 : 0, ["notlar"] = o.Not,
		};
		// A deposit tuple holds amount and payment method.
		if (o.Kapora is { } kapora)
		{
			set["kapora_durumu"] = "alindi";
			set["kapora_tutari"] = kapora.Item1;
			set["kapora_odeme_yontemi"] = kapora.Item2;
		}
		// One line per service with its main staff member; helpers are added later on the ticket
		// items.
		var satirSet = satirlar.Select(x => new Kayit { ["hizmet_id"] = H[x.Hizmet].Id, ["personel_id"] = x.Personel.Id }).ToList();
		// Saving the completed appointment is expected to create the ticket; its id is read from
		// the row.
		long rid = app.Kaydet("randevu", set, secenek: S, altSatirlar: satirSet);
		Kayit r = app.Bul("randevu", rid);
		// A missing ticket id comes back as 0 here.
		long aid = r.Tam("adisyon_id");
		// With no ticket, nothing else (items, stock, closing) is written and null is returned.
		if (aid == 0L) return null;
		// lazerli işaretlenen satırlara seans ölçüm kaydı
		if (o.Lazer != null && o.Lazer.Count > 0 && o.Paket is > 0)
			app.Kaydet("paket_seans", Birlesim(o.Lazer, new() { ["musteri_paket_id"] = o.Paket, ["tarih"] = tarih, ["personel_id"] = pler[0].Id, ["randevu_id"] = rid }), secenek: S);
		// Ticket items as generated from the appointment lines; they are changed in memory and
		// saved once.
		var kalemler = app.Kalemler("adisyon", aid);
		// yardımcılar (personel 2) — hizmet satırı sırasıyla eşleşir
		bool degisti = false;
		// Helpers are matched by position: service line k is assumed to be ticket item k. Extra
		// lines beyond the item count are ignored.
		for (int k = 0; k < satirlar.Count; k++)
			if (satirlar[k].Yardimci != null && k < kalemler.Count)
			{
				// Helper staff gets a share, 30 when the line gives none.
				kalemler[k]["personel2_id"] = satirlar[k].Yardimci.Id;
				kalemler[k]["personel2_pay"] = satirlar[k].Pay ?? 30m;
				degisti = true;
			}
		// The line discount applies only to the first ticket item.
		if (o.SatirIndirim is > 0m && kalemler.Count > 0)
		{
			// Only positive discounts are written.
			kalemler[0]["indirim_yuzde"] = o.SatirIndirim;
			degisti = true;
		}
		// Product sales become extra items; the seller defaults to the first staff member.
		foreach (DemoUrun x in o.Urunler)
		{
			// Product items carry quantity and no discount.
			kalemler.Add(new()
			{
				["kalem_turu"] = "urun", ["urun_id"] = U[x.Urun].Id, ["miktar"] = x.Miktar,
				["personel_id"] = (x.Personel ?? pler[0]).Id, ["indirim_yuzde"] = 0,
			});
			degisti = true;
		}
		// Saves the changed item list with an empty header update, only if anything was actually
		// changed.
		if (degisti)
			app.Kaydet("adisyon", new Kayit(), aid, kalemler, S);
		// sarf malzemesi düşümü
		string randevuNo = r.Metin("randevu_no");
		// Consumables are deducted per service line and charged to that line's main staff member,
		// with the appointment number in the note.
		foreach (DemoSatir s in satirlar)
		{
			// All three dye services use one tube of one shade; only root dye uses one tube of the
			// second shade, the others two.
			if (s.Hizmet is "dip_boya" or "komple_boya" or "rofle")
			{
				Sarf(tarih, "boya71", 1m, s.Personel, randevuNo + " boya");
				Sarf(tarih, "boya80", s.Hizmet == "dip_boya" ? 1m : 2m, s.Personel, randevuNo + " boya");
				Sarf(tarih, "oksidan", 0.12m, s.Personel, randevuNo + " oksidan");
			}
			else if (s.Hizmet == "keratin")
				Sarf(tarih, "keratin", 0.15m, s.Personel, randevuNo + " keratin");
			else if (s.Hizmet == "agda")
				Sarf(tarih, "agda", 0.3m, s.Personel, randevuNo + " ağda");
		}
		// Open tickets stay unpaid; all others go through `Kapat` with the same options.
		if (!o.Acik)
			Kapat(aid, o);
		// Returns the ticket id.
		return aid;
	}

	/// <summary>
	/// Returns the newest package of that definition owned by the customer; `DegerTam` gives the
	/// value for no row, which callers treat as none when not positive.
	/// </summary>
	private long PaketId(string mk, string pt) => app.Db.DegerTam(
		"SELECT `id` FROM `musteri_paket` WHERE `musteri_id` = ? AND `paket_tanim_id` = ? ORDER BY `id` DESC LIMIT 1", M[mk], PT[pt].Id);

	/// <summary>
	/// Resolves a "customer_package" key: the text before the first underscore is the customer key,
	/// the rest the package key.
	/// </summary>
	private long? PaketCoz(string anahtar)
	{
		// The first underscore splits the key, so customer keys must not contain one; a key with
		// none gives -1 and the slice throws.
		int alt = anahtar.IndexOf('_', StringComparison.Ordinal);
		// Example: "abc_koltuk" splits into "abc" and "koltuk".
		long id = PaketId(anahtar[..alt], anahtar[(alt + 1)..]);
		return id > 0 ? id : null;
	}

	/// <summary>
	/// Helper that lets call sites list visit lines without building an array by hand.
	/// </summary>
	private static DemoSatir[] Sat(params DemoSatir[] satirlar) => satirlar;

	/// <summary>
	/// Queues a past visit: finds a day on or before `off` when all staff involved are free and
	/// schedules the visit at the given time on it.
	/// </summary>
	private void ZiyaretEkle(int off, string saat, string mk, DemoSatir[] satirlar, DemoSecenek o = null)
	{
		// Options are mutated later (package and preferred time), so a shared options object
		// carries those changes.
		o ??= new DemoSecenek();
		// Distinct staff list used only for the day check.
		var pler = new List<Kayit>();
		foreach (DemoSatir x in satirlar)
			if (pler.All(p => p.Id != x.Personel.Id)) pler.Add(x.Personel);
		// Dates are fixed now, while the visit itself is written later during the replay.
		string tarih = UygunGun(off, pler);
		// No usable day in the week window means the visit is silently skipped.
		if (tarih == null) return;
		// The stamp uses the requested time, which also orders this visit among the other events
		// of that day.
		Olay(tarih + " " + saat + ":00", () =>
		{
			// The package is resolved during the replay because the package record is created by
			// an earlier event, not before the queue runs.
			if (o.PaketAnahtari != null)
				o.Paket = PaketCoz(o.PaketAnahtari);
			try
			{
				// The queued time becomes the preferred start unless one was already set.
				o.Tercih ??= Sr.Dk(saat);
				// Walk-ins without a customer key pass a null customer id.
				Ziyaret(tarih, mk != null ? M[mk] : (long?)null, satirlar, o);
			}
			catch (Hata he) { hatalar.Add($"ziyaret {tarih} {mk ?? "-"}: {he.Message}"); }
		});
	}

	/// <summary>
	/// Queues a cash-book entry at the given day and time; the optional customer, package and staff
	/// links are added only when given.
	/// </summary>
	private void Kasa(int off, string saat, string kat, decimal tutar, string yontem, string aciklama, long? musteriId = null, string paketAnahtari = null, long? personelId = null)
	{
		// The stamp string is also written as the entry time.
		string zaman = Gun(off) + " " + saat + ":00";
		// Deferred so the entry is saved in time order with the other events.
		Olay(zaman, () =>
		{
			// Category, amount, method and note are always set.
			Kayit d = new() { ["tarih_saat"] = zaman, ["kategori"] = kat, ["tutar"] = tutar, ["odeme_yontemi"] = yontem, ["aciklama"] = aciklama };
			if (musteriId != null) d["musteri_id"] = musteriId;
			// The package key is resolved at replay time, after the package exists; an unresolved
			// key stores null.
			if (paketAnahtari != null) d["musteri_paket_id"] = PaketCoz(paketAnahtari);
			if (personelId != null) d["personel_id"] = personelId;
			try { app.Kaydet("kasa_hareket", d, secenek: S); }
			catch (Hata he) { hatalar.Add($"kasa {zaman}: {he.Message}"); }
		});
	}

	/// <summary>
	/// Queues a service card (formula, patch test, analysis) for the customer at 19:00 on a day the
	/// staff member is free.
	/// </summary>
	private void Kart(int off, string mk, Kayit p, Kayit veri)
	{
		// Falls back to the plain offset date when no free day is found, so a card is never
		// dropped.
		string tarih = UygunGun(off, new[] { p }) ?? Tr.TarihEkle(Tr.Bugun(), off, "day");
		// The card is written in the evening, after the day's visits.
		Olay(tarih + " 19:00:00", () =>
		{
			// The card data is the left side of the merge, so its fields win over customer, date
			// and staff.
			try { app.Kaydet("hizmet_karti", Birlesim(veri, new() { ["musteri_id"] = M[mk], ["tarih"] = tarih, ["personel_id"] = p.Id }), secenek: S); }
			catch (Hata he) { hatalar.Add($"kart {mk}: {he.Message}"); }
		});
	}

	/// <summary>
	/// Queues an outgoing message of the given type to one customer, optionally tagged with a
	/// campaign name.
	/// </summary>
	private void Mesaj(int off, string saat, string tur, string mk, string kampanyaAdi = null)
	{
		// Deferred to its time stamp so it sees the customer's state at that moment.
		Olay(Gun(off) + " " + saat + ":00", () =>
		{
			// Reads the customer at replay time, after earlier visits have updated it.
			Kayit m = Sr.Satir(app, "musteri", M[mk]);
			var duz = new Dictionary<string, string>(StringComparer.Ordinal) { ["ad"] = Sr.IlkAd(m.Metin("ad_soyad")), ["kampanya"] = kampanyaAdi ?? string.Empty };
			// Win-back messages also name the last service and the days since the last visit.
			if (tur == "geri_kazanim")
			{
				duz["hizmet"] = Sr.Ad(app, "hizmet", m["son_hizmet_id"], "ad");
				// Day count runs from the last visit date to `Sr.Bugun()`.
				duz["gun"] = Tr.GunFarki(m.Metin("son_ziyaret_tarihi"), Sr.Bugun()).ToString(Inv);
			}
			// The campaign name goes in the message attachment; other message types pass null
			// there.
			Sr.MesajKaydet(app, tur, M[mk], Sr.MesajMetni(app, tur, duz), new MesajEk(null, null, null, null, kampanyaAdi));
		});
	}

	/// <summary>
	/// Builds laser session values for a body area, device, pulse count and energy; pulse duration
	/// is always 30, and the outcome text has a default.
	/// </summary>
	private static Kayit LazerVerisi(string bolge, long cihaz, int atis, decimal enerji, string cilt, string sonuc = "Uygulama sorunsuz; güneşten korunma hatırlatıldı.")
		=> new() { ["bolge"] = bolge, ["cihaz_id"] = cihaz, ["atis_sayisi"] = atis, ["enerji_joule"] = enerji, ["atim_suresi_ms"] = 30, ["cilt_tipi"] = cilt, ["sonuc"] = sonuc };

	/// <summary>Devir edilen paket: kayıt satırı + ödenmiş seansları (müşterinin geçmişten getirdiği gerçek seanslar).</summary>
	private void Devir(int off, string mk, string pt, decimal toplam, decimal pesin, string not, (int Off, Kayit Veri)[] seanslar = null, int? kayitOff = null)
	{
		// The seller depends on the package key: two keys each map to their own staff member, all
		// others to the third.
		Kayit satan = pt switch { "fon" => elif, "berber" => mehmet, _ => zeynep };
		// Registration is stamped at `kayitOff` when given, otherwise on the sale day, always at
		// 10:00.
		Olay(Gun(kayitOff ?? off) + " 10:00:00", () =>
		{
			try
			{
				// The sale date is always the `off` day even when registration happens later.
				long id = app.Kaydet("musteri_paket", new Kayit
				{
					["musteri_id"] = M[mk], ["paket_tanim_id"] = PT[pt].Id, ["satis_tarihi"] = Gun(off),
					["satan_personel_id"] = satan.Id, ["toplam_tutar"] = toplam, ["pesin_odenen"] = pesin, ["notlar"] = not,
				}, secenek: S);
				// No session list means no sessions are added.
				foreach (var (sOff, sVeri) in seanslar ?? Array.Empty<(int, Kayit)>())
				{
					// Each past session moves the clock to its own day at noon before saving, so
					// the session carries its real date.
					Sr.ZamanAyarla(Gun(sOff) + " 12:00:00");
					// Session data is the left side, so given fields win over package, date and
					// staff.
					app.Kaydet("paket_seans", Birlesim(sVeri, new() { ["musteri_paket_id"] = id, ["tarih"] = Gun(sOff), ["personel_id"] = satan.Id }), secenek: S);
				}
			}
			catch (Hata he) { hatalar.Add($"devir {mk}: {he.Message}"); }
		});
	}

	/// <summary>
	/// Queues a package sale: an open ticket with one package line, closed immediately with the
	/// given options.
	/// </summary>
	private void PaketSat(int off, string saat, string mk, string pt, Kayit p, DemoSecenek o)
	{
		// The stamp is computed now, falling back to the plain offset date when the staff member
		// has no free day.
		string zaman = (UygunGun(off, new[] { p }) ?? Tr.TarihEkle(Tr.Bugun(), off, "day")) + " " + saat + ":00";
		Olay(zaman, () =>
		{
			try
			{
				// The line discount comes from `o.Indirim`, separate from the general discount
				// `Kapat` applies.
				long aid = app.Kaydet("adisyon", new Kayit { ["tarih_saat"] = zaman, ["musteri_id"] = M[mk], ["durum"] = "acik" }, secenek: S,
					altSatirlar: new Kayit[] { new() { ["kalem_turu"] = "paket_satisi", ["paket_tanim_id"] = PT[pt].Id, ["personel_id"] = p.Id, ["miktar"] = 1, ["indirim_yuzde"] = o.Indirim } });
				// Payment, open account and receipt handling are shared with visit tickets.
				Kapat(aid, o);
			}
			catch (Hata he) { hatalar.Add($"paket satışı {mk}: {he.Message}"); }
		});
	}

	/// <summary>Kaporalı bir randevu açar, ardından iptal eder (aynı gün sabah ya da 3 gün önceden).</summary>
	private void Iptal(int off, string saat, int alisOff, string mk, string hz, Kayit p, decimal kapora, string yontem, string iptalZamani, string sekil, string neden)
	{
		// Picks the appointment date on or before `off` when the staff member is free.
		string tarih = UygunGun(off, new[] { p });
		// No such day means neither the booking nor the cancellation is queued.
		if (tarih == null) return;
		// Shared between the two closures: the booking event sets it, the cancel event reads it.
		long rid = 0;
		// The booking is stamped on the `alisOff` day at noon, which must sort before the
		// cancellation time.
		Olay(Gun(alisOff) + " 12:00:00", () =>
		{
			try
			{
				rid = app.Kaydet("randevu", new Kayit
				{
					["tur"] = "randevulu", ["kaynak"] = "instagram", ["musteri_id"] = M[mk], ["tarih"] = tarih,
					["baslangic_saati"] = saat, ["durum"] = "onayli", ["kapora_durumu"] = "alindi", ["kapora_tutari"] = kapora, ["kapora_odeme_yontemi"] = yontem,
				}, secenek: S, altSatirlar: new Kayit[] { new() { ["hizmet_id"] = H[hz].Id, ["personel_id"] = p.Id } });
			}
			catch (Hata he) { hatalar.Add($"iptal-1 {mk}: {he.Message}"); }
		});
		// Same-day cancellations happen at 08:00 on the appointment date; otherwise at 10:00 three
		// days earlier.
		string iptalAni = iptalZamani == "ayni_gun" ? tarih + " 08:00:00" : Tr.TarihEkle(tarih, -3, "day") + " 10:00:00";
		Olay(iptalAni, () =>
		{
			// Skipped when the booking failed and the id stayed 0.
			if (rid != 0) app.Kaydet("randevu", new Kayit
			{ ["durum"] = "iptal", ["iptal_zamani"] = iptalAni, ["kapora_iade_sekli"] = sekil, ["iptal_nedeni"] = neden }, rid, secenek: S);
		});
	}

	/// <summary>Geçmiş olayları zaman damgasıyla sıraya ekler; OlaylariIsle onları zamana göre çalıştırır.</summary>
	private void Olaylar()
	{
		// Helper share percentages for assistant staff: normal and higher.
		decimal yardimciPay = 30m, yardimciPayYuksek = 40m;
		// -------- stok: açılış, alış, haftalık sarf ve sayım --------
		Olay(Gun(-140) + " 09:30:00", () =>
		{
			// Opening stock is recorded as a purchase at cost for every product, in declaration
			// order; the document number is derived from the product id.
			foreach ((string k, Kayit urun) in U)
				app.Kaydet("stok_hareket", new Kayit
				{
					["tarih"] = Gun(-140), ["urun_id"] = urun.Id, ["hareket_turu"] = "alis", ["miktar"] = uIlk[k],
					["birim_maliyet"] = urun.Ondalik("alis_fiyati"), ["alis_belge_no"] = "İRS-2026-" + (4100L + urun.Id).ToString(Inv),
					["aciklama"] = "Açılış stoğu",
				}, secenek: S);
		});
		// A later purchase of six items at cost plus 4 percent.
		Olay(Gun(-25) + " 09:30:00", () =>
		{
			foreach ((string k, int miktar) in new[] { ("boya71", 10), ("boya80", 10), ("oksidan", 3), ("havlu", 6), ("oje", 6), ("sakal_yag", 6) })
				app.Kaydet("stok_hareket", new Kayit
				{
					["tarih"] = Gun(-25), ["urun_id"] = U[k].Id, ["hareket_turu"] = "alis", ["miktar"] = miktar,
					["birim_maliyet"] = U[k].Ondalik("alis_fiyati") * 1.04m,
					["alis_belge_no"] = "FTR-" + Saat.Simdi.Year.ToString("0000", Inv) + "-00" + (812L + U[k].Id).ToString(Inv),
				}, secenek: S);
		});
		// Towel use every 28 days, from 120 down to 8 days back.
		foreach (int off in new[] { -120, -92, -64, -36, -8 })
			Olay(Gun(off) + " 09:15:00", () => Sarf(Gun(off), "havlu", 1m, emre, "Haftalık tek kullanımlık havlu"));
		// A negative count correction of one item on day -15.
		Olay(Gun(-15) + " 20:00:00", () => app.Kaydet("stok_hareket", new Kayit
		{
			["tarih"] = Gun(-15), ["urun_id"] = U["isi"].Id, ["hareket_turu"] = "sayim", ["miktar"] = -1,
			["aciklama"] = "Ay ortası sayım: 1 adet test ürünü olarak açıldı",
		}, secenek: S));

		// -------- devredilen ve satılan paketler --------
		Devir(-140, "burak", "berber", 4500m, 4500m, "Berber kartı (kâğıt karttan devir).", new[] { (-128, new Kayit()), (-100, new Kayit()) });
		// Half paid up front; the rest is collected later through open-account cash entries.
		Devir(-96, "buse", "koltuk", 3200m, 1600m, "Programa geçişte devir; kalan tutar taksitle ödenecek.",
			new[] { (-96, LazerVerisi("koltuk_alti", C["diode"], 380, 14m, "f2")), (-64, LazerVerisi("koltuk_alti", C["diode"], 360, 15m, "f2")) });
		Devir(-130, "nazli", "tum", 18000m, 18000m, "Programa geçişte devir; peşin ödendi.",
			new[] { (-130, LazerVerisi("tum_vucut", C["diode"], 6400, 11m, "f4", "Koyu ten; düşük enerji, uzun atım.")), (-88, LazerVerisi("tum_vucut", C["diode"], 6600, 11.5m, "f4")) });
		Devir(-100, "fatma", "fon", 2500m, 2500m, "Fön kartı (kâğıt karttan devir).", new[] { (-95, new Kayit()), (-88, new Kayit()), (-74, new Kayit()) });
		// Sold 420 days ago but registered the day before today, with no sessions.
		Devir(-420, "pinar", "koltuk", 3200m, 3200m, "Eski kayıttan devir; müşteri seanslara gelmedi.", kayitOff: -1);
		// Freezes the package after its sessions were recorded, if it exists by then.
		Olay(Gun(-20) + " 15:00:00", () =>
		{
			long id = PaketId("nazli", "tum");
			if (id > 0)
				app.Kaydet("musteri_paket", new Kayit { ["durum"] = "donduruldu", ["notlar"] = "Hamilelik nedeniyle donduruldu (doktor raporu dosyada)." }, id, secenek: S);
		});
		// Session offsets shared by the package sale and the three laser visits so they line up on
		// the same days.
		int[] eceSeans = { -75, -40, -5 };
		// The sale is queued at 10:30 and the first session at 11:00 on the same target day, so
		// the package exists when the visit resolves it.
		PaketSat(eceSeans[0], "10:30", "ece", "bacak", zeynep, new DemoSecenek { Odeme = "kart", Belge = "earsiv_kesildi", Vkn = Demo.Tckn() });
		// 2000 of this sale goes to open account, later partly paid through a cash entry.
		PaketSat(-50, "10:30", "cansu", "cilt", zeynep, new DemoSecenek { Odeme = "kart", AcikHesap = 2000m, Indirim = 5m });

		// -------- erkek müşteriler --------
		ZiyaretEkle(-5, "11:00", "burak", Sat(new DemoSatir("sac_sakal", mehmet)), new() { PaketAnahtari = "burak_berber", Bahsis = (50m, mehmet) });
		// A product sold on the same ticket as a package visit.
		ZiyaretEkle(-26, "18:00", "burak", Sat(new DemoSatir("sac_sakal", mehmet)), new() { PaketAnahtari = "burak_berber", Urunler = { new("sakal_yag", 1m) } });
		ZiyaretEkle(-47, "17:30", "burak", Sat(new DemoSatir("sac_sakal", mehmet, emre, yardimciPay)));
		ZiyaretEkle(-12, "16:00", "can", Sat(new DemoSatir("erkek_kesim", emre)), new() { Odeme = "nakit" });
		ZiyaretEkle(-37, "16:00", "can", Sat(new DemoSatir("erkek_kesim", mehmet, emre, yardimciPay)));
		ZiyaretEkle(-61, "16:00", "can", Sat(new DemoSatir("erkek_kesim", emre)), new() { Odeme = "nakit" });
		// Five regular visits at 14-day steps.
		int[] serkanGunleri = { -2, -16, -30, -44, -58 };
		for (int k = 0; k < serkanGunleri.Length; k++)
		{
			int off = serkanGunleri[k];
			// Only -16 uses mixed payment; odd positions (-16 and -44) get a tip.
			DemoSecenek o = new() { Odeme = off == -16 ? "karisik" : null, Bahsis = k % 2 == 1 ? (40m, mehmet) : null };
			// Only the -30 visit adds a product.
			if (off == -30)
				o.Urunler.Add(new("wax", 1m));
			// The -44 visit has a helper with the higher share.
			ZiyaretEkle(off, "10:00", "serkan", Sat(off == -44 ? new DemoSatir("sac_sakal", mehmet, emre, yardimciPayYuksek) : new DemoSatir("sac_sakal", mehmet)), o);
		}
		ZiyaretEkle(-50, "12:00", "oguz", Sat(new DemoSatir("erkek_kesim", mehmet)));
		ZiyaretEkle(-72, "12:00", "oguz", Sat(new DemoSatir("erkek_kesim", mehmet)));
		ZiyaretEkle(-58, "11:00", "tolga", Sat(new DemoSatir("erkek_kesim", emre)), new() { Odeme = "nakit" });
		ZiyaretEkle(-80, "11:00", "tolga", Sat(new DemoSatir("erkek_kesim", emre)));
		ZiyaretEkle(-66, "15:00", "murat", Sat(new DemoSatir("sac_sakal", mehmet)));
		ZiyaretEkle(-9, "15:00", "efe", Sat(new DemoSatir("cocuk", emre)), new() { Odeme = "nakit" });
		ZiyaretEkle(-35, "15:00", "efe", Sat(new DemoSatir("cocuk", emre)), new() { Odeme = "nakit" });

		// -------- kadın müşteriler, boya ve bakım --------
		ZiyaretEkle(-7, "10:00", "ayse", Sat(new DemoSatir("dip_boya", elif), new DemoSatir("fon", elif)),
			new() { Urunler = { new("sampuan", 1m) }, Bahsis = (100m, elif) });
		ZiyaretEkle(-47, "10:00", "ayse", Sat(new DemoSatir("dip_boya", elif), new DemoSatir("fon", elif)));
		// Service card for the same day as the matching visit.
		Kart(-47, "ayse", elif, new()
		{
			["tur"] = "boya_formulu", ["boya_marka"] = "Wella Koleston Perfect", ["renk_kodu"] = "7/1 + 8/0 (30 g + 30 g)", ["oksidan"] = "o6",
			["karisim_orani"] = "1:1", ["bekleme_dk"] = 35, ["kullanilan_gram"] = 60,
			["sonuc"] = "Dip 3 cm, beyaz oranı ~%30; tam kapattı. Bir sonraki sefer 7/1 oranı artırılabilir.",
		});
		Kart(-7, "ayse", elif, new()
		{
			["tur"] = "boya_formulu", ["boya_marka"] = "Wella Koleston Perfect", ["renk_kodu"] = "7/1 + 8/0 (40 g + 20 g)", ["oksidan"] = "o6",
			["karisim_orani"] = "1:1", ["bekleme_dk"] = 40, ["kullanilan_gram"] = 60, ["sonuc"] = "Küllü ton daha iyi tuttu; müşteri memnun.",
		});
		ZiyaretEkle(-15, "11:00", "fatma", Sat(new DemoSatir("kadin_kesim", elif), new DemoSatir("fon", elif)),
			new() { PaketAnahtari = "fatma_fon", Belge = "earsiv_bekliyor", Odeme = "kart" });
		ZiyaretEkle(-60, "11:00", "fatma", Sat(new DemoSatir("kadin_kesim", elif), new DemoSatir("fon", elif)),
			new() { PaketAnahtari = "fatma_fon" });
		Kart(-15, "fatma", elif, new() { ["tur"] = "diger", ["sonuc"] = "Kat kesim; uçlardan 4 cm alındı, fönle hacim verildi." });
		ZiyaretEkle(-20, "10:00", "derya", Sat(new DemoSatir("rofle", elif)), new() { Odeme = "kart", Not = "Önceki iptal randevunun kaporası devredildi." });
		Kart(-20, "derya", elif, new()
		{
			["tur"] = "boya_formulu", ["boya_marka"] = "Schwarzkopf Igora Royal", ["renk_kodu"] = "Blondme açıcı + 9.5-1 tonlama", ["oksidan"] = "o9",
			["karisim_orani"] = "1:2", ["bekleme_dk"] = 45, ["kullanilan_gram"] = 90, ["sonuc"] = "Balyaj, folyo tekniği; sarı yansıma 9.5-1 ile nötrlendi.",
		});
		Kart(-32, "gizem", elif, new() { ["tur"] = "yama_testi", ["yama_testi_sonucu"] = "olumsuz", ["sonuc"] = "Kulak arkası 48 saat yama testi; reaksiyon görülmedi." });
		ZiyaretEkle(-30, "10:00", "gizem", Sat(new DemoSatir("keratin", elif)),
			new() { Kapora = (500m, "nakit"), Belge = "earsiv_kesildi", Odeme = "kart" });
		Kart(-30, "gizem", elif, new() { ["tur"] = "perma_keratin", ["boya_marka"] = "Keratin (brezilya fönü)", ["bekleme_dk"] = 30, ["sonuc"] = "Keratin uygulandı; 72 saat yıkamama ve toka kullanmama anlatıldı." });
		ZiyaretEkle(-3, "11:00", "merve", Sat(new DemoSatir("topuz", elif), new DemoSatir("manikur", selin)),
			new() { Bahsis = (100m, elif), Odeme = "kart" });
		ZiyaretEkle(-14, "16:00", "seda", Sat(new DemoSatir("makyaj", elif)), new() { Not = "Gelin makyajı provası." });

		// -------- lazer ve cilt bakımı --------
		ZiyaretEkle(eceSeans[0], "11:00", "ece", Sat(new DemoSatir("lazer_bacak", zeynep)), new() { PaketAnahtari = "ece_bacak", Lazer = LazerVerisi("bacak", C["diode"], 2050, 12m, "f3") });
		ZiyaretEkle(eceSeans[1], "11:00", "ece", Sat(new DemoSatir("lazer_bacak", zeynep)), new() { PaketAnahtari = "ece_bacak", Lazer = LazerVerisi("bacak", C["diode"], 1980, 12.5m, "f3") });
		ZiyaretEkle(eceSeans[2], "11:00", "ece", Sat(new DemoSatir("lazer_bacak", zeynep)), new() { PaketAnahtari = "ece_bacak", Lazer = LazerVerisi("bacak", C["diode"], 1900, 13m, "f3", "Kıl yoğunluğu belirgin azaldı.") });
		Kart(eceSeans[0], "ece", zeynep, new() { ["tur"] = "cilt_analizi", ["cilt_tipi"] = "f3", ["sonuc"] = "Lazer öncesi cilt tipi tespiti; son 4 haftada güneş teması yok." });
		ZiyaretEkle(-32, "15:00", "buse", Sat(new DemoSatir("lazer_koltuk", zeynep)), new() { PaketAnahtari = "buse_koltuk", Lazer = LazerVerisi("koltuk_alti", C["diode"], 340, 15m, "f2") });
		Kasa(-32, "15:45", "acik_hesap_tahsilat", 800m, "kart", "Lazer paketi taksit ödemesi", M["buse"], "buse_koltuk");
		// Three facial sessions; `Lazer` is reused for the device and result, so they are saved as
		// package sessions when the package resolves.
		foreach (int off in new[] { -50, -29, -8 })
			ZiyaretEkle(off, "12:00", "cansu", Sat(new DemoSatir("cilt", zeynep)), new() { PaketAnahtari = "cansu_cilt", Lazer = new() { ["cihaz_id"] = C["hydra"], ["sonuc"] = "Derin temizlik + nem maskesi." } });
		Kasa(-8, "13:30", "acik_hesap_tahsilat", 1000m, "kart", "Cilt bakım paketi ara ödeme", M["cansu"], "cansu_cilt");
		// One customer, three visits; the -46 visit sells a product, the -25 visit mixes two staff
		// members.
		foreach (int off in new[] { -4, -25, -46 })
		{
			DemoSecenek o = new();
			if (off == -46)
				o.Urunler.Add(new("oje", 1m, selin));
			// With two staff on one visit both must be free for `UygunGun` to accept the day.
			ZiyaretEkle(off, "14:30", "hande", off == -25
				? Sat(new DemoSatir("kalici_oje", selin), new DemoSatir("kas", zeynep))
				: Sat(new DemoSatir("manikur", selin), new DemoSatir("kalici_oje", selin)), o);
		}
		ZiyaretEkle(-10, "11:00", "irem", Sat(new DemoSatir("pedikur", selin), new DemoSatir("manikur", selin)));
		ZiyaretEkle(-38, "11:00", "irem", Sat(new DemoSatir("agda", zeynep)));
		ZiyaretEkle(-18, "16:00", "melis", Sat(new DemoSatir("cilt", zeynep)), new() { Lazer = null });
		Kart(-18, "melis", zeynep, new() { ["tur"] = "cilt_analizi", ["cilt_tipi"] = "f2", ["sonuc"] = "Karma cilt, T bölgesinde yağlanma; nem desteği ve SPF 50 önerildi." });
		// veresiye: hesaba işle, sonra tahsil edilir
		ZiyaretEkle(-22, "17:00", "sibel", Sat(new DemoSatir("kalici_oje", selin)), new() { AcikHesap = 650 });
		// Part of this bill (300) goes to open account and the rest is paid in cash.
		ZiyaretEkle(-1, "17:00", "sibel", Sat(new DemoSatir("manikur", selin), new DemoSatir("kas", selin)), new() { AcikHesap = 300, Odeme = "nakit" });
		Kasa(-6, "18:30", "acik_hesap_tahsilat", 650, "nakit", "Veresiye tahsilatı (kalıcı oje)", M["sibel"]);
		ZiyaretEkle(-13, "12:00", "yasemin", Sat(new DemoSatir("kadin_kesim", elif)), new() { Urunler = { new("yag", 1m) }, Odeme = "kart" });
		ZiyaretEkle(-27, "12:00", "elcin", Sat(new DemoSatir("manikur", selin)), new() { Odeme = "nakit" });
		ZiyaretEkle(-41, "15:00", "kubra", Sat(new DemoSatir("kas", zeynep), new DemoSatir("lifting", zeynep)));
		ZiyaretEkle(-55, "12:00", "pinar", Sat(new DemoSatir("agda", zeynep)));
		// hafta sonu ve cuma akşamları sıradan gelen erkek müşteriler
		string[] erkekAd = { "Ahmet", "Hasan Bey", "Kemal", "Yusuf", "Okan", "Barış", "Cem", "Kaan", "Onur", "Volkan", "Mert", "Uğur", "Sinan", "Ferhat", "Taner", "Hakan" };
		// Walk-in services cycle through this list, independently of the names.
		string[] erkekHz = { "erkek_kesim", "sac_sakal", "sakal", "erkek_kesim", "cocuk", "ustura", "sac_sakal" };
		// One running index drives name, service and the extra-product rule.
		int erkekIdx = 0;
		// Walks every day from 56 days back to yesterday.
		for (int n = -56; n <= -1; n++)
		{
			// Weekday key decides how many walk-in slots the day gets.
			string g = Sr.GunAnahtari(Gun(n));
			// Weekends get two slots, Fridays one, other days none.
			var saatler = g is "cmt" or "paz" ? new[] { "15:00", "16:30" } : g == "cum" ? new[] { "18:30" } : Array.Empty<string>();
			for (int k = 0; k < saatler.Length; k++)
			{
				// Odd slots go to the second barber, even slots to the first.
				var p = k % 2 == 1 ? emre : mehmet;
				// Example: index 13 uses name 13 and service 13 mod 7 = 6.
				string hz = erkekHz[erkekIdx % erkekHz.Length];
				// Cash with 70 percent probability, card otherwise.
				var o = new DemoSecenek { Tur = "siradan", MusteriAdi = erkekAd[erkekIdx % erkekAd.Length], Odeme = Demo.Olasilik(70) ? "nakit" : "kart" };
				o.Bahsis = Demo.Olasilik(30) ? (Demo.Sec(new[] { 20m, 30m, 50m }), p) : null;
				// Every ninth walk-in from index 4 (4, 13, 22, ...) also buys a product.
				if (erkekIdx % 9 == 4)
					o.Urunler.Add(new("wax", 1m));
				ZiyaretEkle(n, saatler[k], null, Sat(new DemoSatir(hz, p)), o);
				erkekIdx++;
			}
		}
		// randevuya gelmeyen
		foreach (int off in new[] { -40, -25, -11 })
		{
			// The no-show date is found before queueing; if none the event is skipped.
			string tarih = UygunGun(off, new[] { mehmet });
			if (tarih != null)
			{
				// Stamped at 08:00 so it sorts before that day's visits.
				Olay(tarih + " 08:00:00", () =>
				{
					try
					{
						app.Kaydet("randevu", new Kayit
						{
							["tur"] = "randevulu", ["kaynak"] = "telefon", ["musteri_id"] = M["murat"], ["tarih"] = tarih,
							["baslangic_saati"] = "19:00", ["durum"] = "gelmedi", ["hatirlatma_24s"] = 0,
						}, secenek: S, altSatirlar: new Kayit[] { new() { ["hizmet_id"] = H["sac_sakal"].Id, ["personel_id"] = mehmet.Id } });
					}
					catch (Hata he) { hatalar.Add("gelmedi: " + he.Message); }
				});
			}
		}
		// üç kez gelmeyen Murat kara listeye alınır
		Olay(Gun(-10) + " 10:00:00", () => app.Kaydet("musteri", new Kayit { ["kara_liste"] = 1, ["notlar"] = "Üç kez haber vermeden gelmedi; randevuda kapora alınır." }, M["murat"], secenek: S));
		// Can: haber vermeden gelmedi
		string canTarih = UygunGun(-19, new[] { emre });
		// Only queued when a free day was found.
		if (canTarih != null)
		{
			// The no-show record is created directly with that status, without a reminder failing
			// it first.
			Olay(canTarih + " 08:00:00", () => app.Kaydet("randevu", new Kayit
			{
				["tur"] = "randevulu", ["kaynak"] = "whatsapp", ["musteri_id"] = M["can"], ["tarih"] = canTarih,
				["baslangic_saati"] = "18:00", ["durum"] = "gelmedi", ["hatirlatma_24s"] = 1,
			}, secenek: S, altSatirlar: new Kayit[] { new() { ["hizmet_id"] = H["erkek_kesim"].Id, ["personel_id"] = emre.Id } }));
		}
		// iptaller
		Iptal(-45, "09:30", -52, "gizem", "rofle", elif, 500, "nakit", "ayni_gun", "iade", "Aynı sabah haber verdi (rahatsızlık).");
		Iptal(-24, "10:00", -34, "derya", "rofle", elif, 500, "havale", "onceden", "devret", "İş seyahati; ileri tarihe alınacak.");
		// Date for a booking that is cancelled in the same event.
		string fatmaTarih = UygunGun(-33, new[] { elif });
		if (fatmaTarih != null)
		{
			// Created 36 days back; the appointment date is at or before day -33.
			Olay(Gun(-36) + " 12:00:00", () =>
			{
				try
				{
					// Saves the booking and cancels it right away through the returned id.
					long rid = app.Kaydet("randevu", new Kayit
					{
						["tur"] = "randevulu", ["kaynak"] = "telefon", ["musteri_id"] = M["fatma"], ["tarih"] = fatmaTarih,
						["baslangic_saati"] = "15:00", ["durum"] = "onayli",
					}, secenek: S, altSatirlar: new Kayit[] { new() { ["hizmet_id"] = H["komple_boya"].Id, ["personel_id"] = elif.Id } });
					// This cancellation sets only status and reason, no deposit fields.
					app.Kaydet("randevu", new Kayit { ["durum"] = "iptal", ["iptal_nedeni"] = "Hastalık nedeniyle iptal; kendisi arayacak." }, rid, secenek: S);
				}
				catch (Hata he) { hatalar.Add("iptal fatma: " + he.Message); }
			});
		}
		// aylık kira (bu ay + geçen ay)
		string bu = Tr.AyBasi(), onceki = Tr.TarihEkle(bu, -1, "month");
		// Rent for the previous and current month.
		foreach (string ayBaslangici in new[] { onceki, bu })
		{
			// Negative or zero when the month started on or before today; the value is also the
			// offset for the entry.
			int fark = Tr.GunFarki(bugun, ayBaslangici);
			// Month starts after today would give no entry; the month name comes from the month
			// digits of the date.
			if (fark <= 0)
				Kasa(fark, "09:05", "kira", 38000m, "havale", Tr.AyAdi(int.Parse(ayBaslangici.Substring(5, 2), Inv)) + " ayı dükkân kirası");
		}
		// Fixed expense entries; all of them go through the same deferred cash-entry path.
		Kasa(-40, "11:20", "fatura", 4650m, "havale", "Uludağ Elektrik faturası");
		Kasa(-12, "11:20", "fatura", 1380m, "havale", "İnternet + su faturası");
		Kasa(-22, "14:10", "vergi_sgk", 18500m, "havale", "SGK primi ve muhtasar beyanname");
		Kasa(-25, "10:00", "malzeme_alimi", 1850m, "nakit", "Bursa Kuaför Malzemeleri — boya, oksidan (fatura dosyada)");
		Kasa(-9, "17:40", "diger_gider", 450m, "nakit", "Çay, kahve ve temizlik malzemesi");
		Kasa(-3, "12:30", "diger_gider", 300m, "nakit", "Havlu yıkama (çamaşırhane)");
		Kasa(-12, "19:30", "personel_avans", 2000m, "nakit", "Avans", personelId: emre.Id);
		Kasa(-35, "19:30", "personel_avans", 1500m, "nakit", "Avans", personelId: selin.Id);
		Kasa(-17, "16:00", "diger_gelir", 600m, "nakit", "Kurs öğrencisine uygulama malzemesi satışı");
		// mesajlar
		Mesaj(-8, "11:00", "geri_kazanim", "oguz");
		Mesaj(-6, "12:00", "kampanya", "ayse", "Ekim ayına özel keratin bakımında %15 indirim!");
		Mesaj(-6, "12:01", "kampanya", "cansu", "Ekim ayına özel keratin bakımında %15 indirim!");
		Mesaj(-6, "12:02", "kampanya", "pinar", "Ekim ayına özel keratin bakımında %15 indirim!");
		Mesaj(-3, "19:30", "tesekkur", "merve");
		Mesaj(-5, "19:30", "tesekkur", "burak");
	}

	/// <summary>
	/// Runs the queued events in time order, each with the clock pinned to its stamp.
	/// </summary>
	private void OlaylariIsle()
	{
		// Read once before the loop, so moving the clock inside events does not change the cutoff.
		string simdi = Tr.Simdi();
		// Stamps are "yyyy-MM-dd HH:mm:ss" text, so ordinal order is time order; equal stamps keep
		// queue order through `Sira`.
		foreach (var x in olaylar.OrderBy(x => x.Zaman, StringComparer.Ordinal).ThenBy(x => x.Sira))
		{
			// Events stamped later than the current moment are skipped, so today's later entries
			// are not written ahead of time.
			if (string.CompareOrdinal(x.Zaman, simdi) > 0)
				continue;
			// Pins the clock so records saved by the closure carry the event time.
			Sr.ZamanAyarla(x.Zaman);
			// Closures handle their own `Hata` errors; an exception they do not catch stops the
			// replay and reaches the `finally` in `Yukle`.
			x.Fn();
		}
	}
}
