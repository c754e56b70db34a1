/*
 * Holds the salon's business rules in one static class. It has code-to-label tables for statuses,
 * categories and payment methods, plus hook methods named ...Once, ...Sonra and ...SilOnce that
 * check and complete a Kayit before or after it is stored, writing related rows through Uygulama
 * and its Db. The main path runs from appointment to bill: RandevuOnce and RandevuSonra compute
 * line times, deposits and queue estimates, and a completed appointment gets an open bill from
 * RandevudanAdisyon. Closing that bill in AdisyonSonra and AdisyonKapanis writes cash, stock and
 * package-session rows, which AdisyonIptal deletes again. Package counters, stock levels, device
 * shot totals and customer statistics are recomputed from their source rows by the ...Yenile
 * methods, and most date rules read the clock through Zaman, which ZamanAyarla can pin per thread.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CY.Veri;

namespace SalonRitim;

/// <summary>Kuaför/güzellik salonu iş kuralları: adisyon, randevu ve sıra, kapora, paket/seans, cihaz,
/// stok, kasa / gün sonu, prim hakedişi, KVKK izinleri ve mesaj şablonları.</summary>
public static class Sr
{
    /// <summary>Servisin kendi yazdığı kayıtlar için sessiz ve denetimsiz kaydetme seçeneği.</summary>
    public static readonly KaydetSecenek SessizDenetimsiz = new() { Sessiz = true, Denetim = false };

    /// <summary>
    /// Invariant culture for every number formatted or parsed here, so digits, separators and the
    /// yyyy-MM-dd HH:mm:ss layout do not follow the machine's locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Matches placeholders made only of lowercase ASCII letters and underscores, such as {ad} or
    /// {kalan_seans}; a brace group with digits or capitals is not matched and stays in the text as
    /// typed.
    /// </summary>
    private static readonly Regex YerTutucuDeseni = new(@"\{[a-z_]+\}", RegexOptions.Compiled);
    /// <summary>
    /// Runs of two or more spaces or tabs; MesajMetni collapses them to one space so that
    /// placeholders replaced by empty text do not leave gaps in the message.
    /// </summary>
    private static readonly Regex CokBoslukDeseni = new(@"[ \t]{2,}", RegexOptions.Compiled);

    /// <summary>
    /// Keys are the day codes stored in personel.calisma_gunleri and in the kapali_gun setting;
    /// PersonelGunDurumu indexes this map with GunAnahtari results, so every value of GunSira must
    /// be a key here.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Gunler = Sozluk(
        ("pzt", "Pazartesi"), ("sal", "Salı"), ("car", "Çarşamba"), ("per", "Perşembe"),
        ("cum", "Cuma"), ("cmt", "Cumartesi"), ("paz", "Pazar"));

    /// <summary>
    /// Service category codes and labels; PersonelYapabilir compares a service's kategori with the
    /// codes listed on a staff card, so the stored values are these keys, not the labels.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Kategoriler = Sozluk(
        ("sac_kesimi", "Saç kesimi"), ("sakal_tiras", "Sakal / tıraş"), ("boya_rofle", "Boya / röfle"),
        ("fon_sekillendirme", "Fön / şekillendirme"), ("sac_bakimi", "Saç bakımı (keratin, maske)"),
        ("manikur_pedikur", "Manikür / pedikür"), ("kas_kirpik", "Kaş / kirpik"), ("cilt_bakimi", "Cilt bakımı"),
        ("lazer_epilasyon", "Lazer epilasyon"), ("agda", "Ağda"), ("makyaj", "Makyaj"), ("gelin_damat", "Gelin / damat"));

    /// <summary>
    /// Appointment statuses: talep and onayli come before arrival, geldi and islemde while the
    /// customer is in the salon, tamamlandi when finished, and gelmedi or iptal end the appointment
    /// and free the slot.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> RandevuDurum = Sozluk(
        ("talep", "Talep (onay bekliyor)"), ("onayli", "Onaylı"), ("geldi", "Geldi – bekliyor"),
        ("islemde", "İşlemde"), ("tamamlandi", "Tamamlandı"), ("gelmedi", "Gelmedi"), ("iptal", "İptal"));

    public static readonly IReadOnlyDictionary<string, string> RandevuRenk = Sozluk(
        ("talep", "mor"), ("onayli", "mavi"), ("geldi", "sari"), ("islemde", "turuncu"),
        ("tamamlandi", "yesil"), ("gelmedi", "kirmizi"), ("iptal", "gri"));

    /// <summary>
    /// Statuses that occupy staff time. RandevuOnce builds an old signature for the conflict check
    /// only when the previous status is one of these, and the SQL in DoluAraliklar repeats the same
    /// four values.
    /// </summary>
    public static readonly string[] MesgulDurum = ["onayli", "geldi", "islemde", "tamamlandi"];

    /// <summary>
    /// Deposit lifecycle: gerekmez or bekleniyor before money moves, alindi once received, then
    /// mahsup (offset on the bill), iade (refunded), yandi (kept as income) or devredildi (carried
    /// to the customer's next appointment).
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> KaporaDurum = Sozluk(
        ("gerekmez", "Gerekmez"), ("bekleniyor", "Bekleniyor"), ("alindi", "Alındı"),
        ("mahsup", "Adisyona mahsup edildi"), ("iade", "İade edildi"), ("yandi", "Yandı (gelir yazıldı)"),
        ("devredildi", "Sonraki randevuya devredildi"));

    public static readonly IReadOnlyDictionary<string, string> KaporaRenk = Sozluk(
        ("gerekmez", "gri"), ("bekleniyor", "sari"), ("alindi", "yesil"), ("mahsup", "mavi"),
        ("iade", "turkuaz"), ("yandi", "kirmizi"), ("devredildi", "mor"));

    /// <summary>
    /// States in which deposit money has actually been taken. KaporaKasa writes cash rows only for
    /// these, RandevuOnce refuses to move from them back to gerekmez or bekleniyor, and
    /// RandevuSilOnce refuses to delete such appointments.
    /// </summary>
    public static readonly string[] KaporaIslenmis = ["alindi", "mahsup", "iade", "yandi", "devredildi"];

    /// <summary>
    /// Income categories. KasaOnce decides direction only by membership in KasaCikis, so any code
    /// missing from both maps is booked as income (giris).
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> KasaGiris = Sozluk(
        ("acik_hesap_tahsilat", "Açık hesap (veresiye) tahsilatı"), ("diger_gelir", "Diğer gelir"),
        ("adisyon_tahsilat", "Adisyon tahsilatı"), ("kapora", "Kapora (emanet)"),
        ("yanan_kapora", "Yanan kapora"), ("bahsis", "Bahşiş"));

    /// <summary>
    /// Expense categories; a code found here is the only thing that makes KasaOnce set yon to
    /// cikis.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> KasaCikis = Sozluk(
        ("kira", "Kira"), ("fatura", "Elektrik / su / doğalgaz / internet"), ("malzeme_alimi", "Malzeme alımı"),
        ("personel_maas", "Personel maaşı"), ("personel_avans", "Personel avansı"), ("paket_iade", "Paket iadesi"),
        ("vergi_sgk", "Vergi / SGK"), ("diger_gider", "Diğer gider"), ("kapora_iade", "Kapora iadesi"),
        ("prim_odemesi", "Prim / hakediş ödemesi"));

    /// <summary>
    /// Categories that only this class writes: bill collections and tips, deposits and their
    /// refunds, and commission payouts. KasaOnce refuses new rows of these without their source
    /// link and edits of their key fields, and KasaSilOnce refuses to delete them.
    /// </summary>
    public static readonly string[] KasaSistem = ["adisyon_tahsilat", "kapora", "yanan_kapora", "bahsis", "kapora_iade", "prim_odemesi"];

    /// <summary>
    /// Payment methods. The keys are also column names on the bill (nakit, kart, havale), which
    /// AdisyonKapanis reads one by one to write one cash row per non-zero method, and which
    /// AdisyonOnce adds up on closing.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Odeme = Sozluk(
        ("nakit", "Nakit"), ("kart", "Kredi / banka kartı"), ("havale", "Havale / EFT"));

    /// <summary>
    /// Bill line types; AdisyonSatir treats any value not listed here as hizmet.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> KalemTuru = Sozluk(
        ("hizmet", "Hizmet"), ("urun", "Ürün"), ("paket_satisi", "Paket satışı"), ("paket_seansi", "Paket seansı"));

    public static readonly IReadOnlyDictionary<string, string> KalemTuruRenk = Sozluk(
        ("hizmet", "mavi"), ("urun", "yesil"), ("paket_satisi", "mor"), ("paket_seansi", "turkuaz"));

    // === VERİ KURALLARI ==========================================================================

    /// <summary>Adisyon kaleminde servisin yeniden hesaplayıp yazdığı alanlar.</summary>
    public static readonly string[] KalemYaz =
    [
        "kalem_turu", "hizmet_id", "urun_id", "paket_tanim_id", "musteri_paket_id", "personel2_id", "personel2_pay",
        "miktar", "birim_fiyat", "indirim_yuzde", "tutar", "kdv_orani", "kdv_haric", "prim_tutari", "prim_tutari2"
    ];

    /// <summary>
    /// Fields compared between submitted and stored lines of a closed bill in AdisyonOnce. Unlike
    /// KalemYaz it contains personel_id and leaves out the computed amounts, so a change of staff
    /// on a closed bill is refused.
    /// </summary>
    public static readonly string[] KalemKarsilastir =
    [
        "kalem_turu", "hizmet_id", "urun_id", "paket_tanim_id", "personel_id", "personel2_id", "personel2_pay",
        "miktar", "birim_fiyat", "indirim_yuzde"
    ];

    /// <summary>Adisyon kalemini hesaplar: tutar, KDV, prim.</summary>
    public static Kayit AdisyonSatir(Uygulama app, Kayit k0, int sira = 1)
    {
        // Every computed field below is written to k, the Kopya of k0, and k is returned;
        // AdisyonSonra compares it field by field with the stored line to decide what to update.
        Kayit k = k0.Kopya();
        string tur = k.Metin("kalem_turu");
        // An empty or unknown line type becomes hizmet, e.g. "" or "xyz", and then needs a valid
        // hizmet_id or the hizmet branch throws.
        if (tur.Length == 0 || !KalemTuru.ContainsKey(tur)) tur = "hizmet";
        k["kalem_turu"] = tur;
        // Default VAT rate from the sector setting, 20 when unset; the branches below replace it
        // with the rate on the chosen service, product or package service when one is available.
        decimal kdvOran = app.SektorAyarOndalik("kdv_orani", 20m);
        decimal fiyat = 0m;
        Kayit? paket = null;
        // Prefix naming the row in error messages: sira 3 gives "3. satır: ", so the user can tell
        // which line of the bill failed.
        string onEk = sira + ". satır: ";
        switch (tur)
        {
            case "hizmet":
                Kayit hz = Satir(app, "hizmet", k["hizmet_id"]) ?? throw new Hata(onEk + "hizmet seçin.");
                fiyat = hz.Ondalik("fiyat");
                kdvOran = hz.OndalikVeyaNull("kdv_orani") ?? kdvOran;
                // Ids that belong to other line types are cleared, so a line switched from product
                // to service keeps no stale product or package link; each branch clears the ids it
                // does not use.
                k["urun_id"] = null; k["paket_tanim_id"] = null; k["musteri_paket_id"] = null;
                break;
            case "urun":
                Kayit ur = Satir(app, "urun", k["urun_id"]) ?? throw new Hata(onEk + "ürün seçin.");
                fiyat = ur.Ondalik("satis_fiyati");
                kdvOran = ur.OndalikVeyaNull("kdv_orani") ?? kdvOran;
                k["hizmet_id"] = null; k["paket_tanim_id"] = null; k["musteri_paket_id"] = null;
                break;
            // A package sale takes its price from the package definition and its VAT rate from the
            // service that definition points at.
            case "paket_satisi":
                Kayit pt = Satir(app, "paket_tanim", k["paket_tanim_id"]) ?? throw new Hata(onEk + "satılacak paketi seçin.");
                fiyat = pt.Ondalik("fiyat");
                Kayit? pHizmet = Satir(app, "hizmet", pt["hizmet_id"]);
                kdvOran = pHizmet?.Ondalik("kdv_orani") ?? kdvOran;
                k["hizmet_id"] = null; k["urun_id"] = null; k["musteri_paket_id"] = null;
                break;
            // Session taken from a bought package: service and definition ids are filled from the
            // package, and price and discount are forced to 0, so the line adds nothing to the
            // bill total but still records which service was given.
            case "paket_seansi":
                paket = Satir(app, "musteri_paket", k["musteri_paket_id"]) ?? throw new Hata(onEk + "seansı düşülecek müşteri paketini seçin.");
                Kayit? ptn = Satir(app, "paket_tanim", paket["paket_tanim_id"]);
                Kayit? sHizmet = ptn is null ? null : Satir(app, "hizmet", ptn["hizmet_id"]);
                k["hizmet_id"] = ptn?.TamVeyaNull("hizmet_id");
                k["urun_id"] = null; k["paket_tanim_id"] = paket.TamVeyaNull("paket_tanim_id");
                kdvOran = sHizmet?.Ondalik("kdv_orani") ?? kdvOran;
                k["birim_fiyat"] = 0m; k["indirim_yuzde"] = 0m;
                break;
        }

        decimal miktar = k.Ondalik("miktar");
        // Zero, negative or missing quantity counts as one.
        if (miktar <= 0) miktar = 1m;
        // A filled unit price wins over the catalogue price; only a null or empty birim_fiyat
        // falls back to fiyat. A typed 0 is kept, which is how paket_seansi lines stay free.
        decimal birim = Cevir.NullVeyaBos(k["birim_fiyat"]) ? fiyat : k.Ondalik("birim_fiyat");
        // Discount percentage is clamped to 0–100: 120 becomes 100 and -5 becomes 0.
        decimal indirim = Math.Max(0m, Math.Min(100m, k.Ondalik("indirim_yuzde")));
        // Example: quantity 2, unit price 150 and 10% discount give 2 × 150 × 0.9 = 270.00.
        decimal tutar = Yuvarla(miktar * birim * (1m - indirim / 100m));
        // Prices include VAT, so the net amount is taken back out: tutar 270 at 20% gives 270 /
        // 1.2 = 225.00.
        decimal kdvHaric = Yuvarla(tutar / (1m + kdvOran / 100m));
        Kayit? personel = Satir(app, "personel", k["personel_id"]);
        Kayit? personel2 = Satir(app, "personel", k["personel2_id"]);
        // The same person cannot be both main and assistant staff on a line; the assistant is
        // dropped in that case, and with it the assistant's share.
        if (personel2 is not null && personel is not null && personel2.Id == personel.Id) personel2 = null;
        decimal yuzde2 = personel2 is null ? 0m : Math.Max(0m, Math.Min(100m, k.Ondalik("personel2_pay")));

        // Prim oranı: hizmet/ürün/paket satış alanı
        string oranAlan = tur switch { "urun" => "prim_orani_urun", "paket_satisi" => "prim_orani_paket", _ => "prim_orani_hizmet" };
        // Paket seansında prim yalnız "uygulamada" modelinde, seans değeri üzerinden hesaplanır
        decimal primBaz = kdvHaric;
        // Package sessions carry no price, so under the default satista model they earn no
        // commission here. Under uygulamada the base is the package's seans_degeri net of VAT
        // times quantity: 240 at 20% for one session gives 200.
        if (tur == "paket_seansi")
        {
            primBaz = 0m;
            if (app.SektorAyarMetin("paket_prim_modeli", "satista") == "uygulamada" && paket is not null)
                primBaz = Yuvarla(paket.Ondalik("seans_degeri") / (1m + kdvOran / 100m) * miktar);
        }
        k["personel2_id"] = personel2?.Id;
        k["personel2_pay"] = yuzde2;
        k["miktar"] = miktar; k["birim_fiyat"] = Yuvarla(birim); k["indirim_yuzde"] = indirim;
        k["tutar"] = tutar; k["kdv_orani"] = kdvOran; k["kdv_haric"] = kdvHaric;
        // Main staff earn on the base minus the assistant's share: base 225, share 30, rate 10
        // gives 225 × 0.7 × 10 / 100 = 15.75. An assistant with rate 20 gets 225 × 0.3 × 20 / 100
        // = 13.50. Both rates come from the same field, chosen by line type.
        k["prim_tutari"] = personel is null ? 0m : Yuvarla(primBaz * (1m - yuzde2 / 100m) * personel.Ondalik(oranAlan) / 100m);
        k["prim_tutari2"] = personel2 is null ? 0m : Yuvarla(primBaz * yuzde2 / 100m * personel2.Ondalik(oranAlan) / 100m);
        return k;
    }

    /// <summary>
    /// Pre-save rules for a bill. a is the incoming record, eski the stored one or null for a new
    /// bill, and kalemler the submitted lines or null when none were sent. It guards status
    /// transitions, recomputes lines and totals, checks discounts, the deposit offset and package
    /// sessions, and on closing checks that payments match the total. It returns a with durum,
    /// ara_toplam, kdv_tutari and kapora_mahsup set, and throws Hata on any rule break.
    /// </summary>
    public static Kayit AdisyonOnce(Kayit a, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        bool yonetici = app.Kimlik.Yonetici;
        string durum = a.Metin("durum");
        // A missing status means an open bill, acik.
        if (durum.Length == 0) durum = "acik";
        a["durum"] = durum;
        string? eskiDurum = eski?.MetinVeyaNull("durum");
        // A cancelled bill is final: it can only be saved again as iptal, only by a manager, and
        // nothing below is recomputed.
        if (eskiDurum == "iptal")
        {
            if (durum != "iptal") throw new Hata("İptal edilmiş adisyon yeniden açılamaz; yeni adisyon oluşturun.");
            if (!yonetici) throw new Hata("İptal edilmiş adisyon değiştirilemez.");
            return a;
        }
        // Closed bill: going back to acik is never allowed and cancelling needs a manager. Staying
        // closed allows changes only to fields outside the locked list, such as receipt details.
        if (eskiDurum == "kapandi")
        {
            if (durum == "acik") throw new Hata("Kapanmış adisyon yeniden açılamaz. Gerekirse yönetici iptal edip yenisini oluşturur.");
            if (durum == "iptal" && !yonetici) throw new Hata("Kapanmış adisyonu yalnız yönetici iptal edebilir.");
            if (durum == "kapandi")
            {
                // Kapalı adisyon: satırlar ve tutarlar kilitli
                foreach (string alan in new[] { "tarih_saat", "musteri_id", "genel_indirim", "nakit", "kart", "havale", "acik_hesap", "bahsis", "bahsis_personel_id" })
                    if (a.ContainsKey(alan) && Farkli(a[alan], eski![alan]))
                        throw new Hata("Kapanmış adisyonda yalnız belge (ÖKC / e-Arşiv) bilgileri değiştirilebilir.");
                // Submitted lines must match the stored ones one to one by id and in every
                // KalemKarsilastir field; an added, removed or edited line throws. A field that a
                // submitted line does not contain is not compared.
                if (kalemler is not null)
                {
                    Dictionary<long, Kayit> orj = app.Kalemler("adisyon", eski!.Id).ToDictionary(k => k.Id);
                    if (kalemler.Count != orj.Count) throw new Hata("Kapanmış adisyonun satırları değiştirilemez.");
                    foreach (Kayit k in kalemler)
                    {
                        if (!orj.TryGetValue(k.Tam("id"), out Kayit? o)) throw new Hata("Kapanmış adisyonun satırları değiştirilemez.");
                        foreach (string alan in KalemKarsilastir)
                            if (k.ContainsKey(alan) && Farkli(k[alan], o[alan])) throw new Hata("Kapanmış adisyonun satırları değiştirilemez.");
                    }
                }
                return a;
            }
        }
        // Cancelling an open bill, or a manager cancelling a closed one, skips all recomputation;
        // AdisyonSonra then reverses side effects only when the bill was closed before.
        if (durum == "iptal") return a;

        // 1) Satırlar → hesaplanır, tutarlar ve indirimler doğrulanır
        List<Kayit> norm = (kalemler ?? (eski is null ? [] : app.Kalemler("adisyon", eski.Id)))
            .Select((k, i) => AdisyonSatir(app, k, i + 1)).ToList();
        decimal araToplam = Yuvarla(norm.Sum(k => k.Ondalik("tutar")));
        a["ara_toplam"] = araToplam;
        decimal genelIndirim = Math.Max(0m, a.Ondalik("genel_indirim"));
        // The 0.001 slack absorbs rounding; an overall discount larger than the subtotal throws
        // instead of producing a negative total.
        if (genelIndirim > araToplam + 0.001m) throw new Hata("Genel indirim ara toplamdan büyük olamaz.");
        decimal toplam = Math.Max(0m, Yuvarla(araToplam - genelIndirim));
        decimal kdvSatirlari = norm.Sum(k => k.Ondalik("tutar") - k.Ondalik("kdv_haric"));
        // Bill VAT is the lines' VAT scaled by what remains after the overall discount. Lines with
        // VAT 45 and 20, subtotal 390 and discount 39 give 65 × 351 / 390 = 58.50. An empty
        // subtotal gives 0, which avoids dividing by zero.
        a["kdv_tutari"] = araToplam > 0m ? Yuvarla(kdvSatirlari * toplam / araToplam) : 0m;
        // Non-managers are limited by max_indirim_yuzde (15 when unset), both per line and for the
        // overall discount; with subtotal 390 the overall cap is 390 × 15 / 100 = 58.50, plus a
        // 0.009 tolerance.
        if (!yonetici)
        {
            decimal izinVerilen = app.SektorAyarOndalik("max_indirim_yuzde", 15m);
            for (int i0 = 0; i0 < norm.Count; i0++)
            {
                decimal ip = norm[i0].Ondalik("indirim_yuzde");
                if (ip > izinVerilen + 0.001m)
                    throw new Hata((i0 + 1) + ". satırdaki %" + Tr.SayiKisa(ip, 4) + " indirim, izin verilen en yüksek indirimi (%" + Tr.SayiKisa(izinVerilen, 4) + ") aşıyor. Bu indirimi yalnız yönetici yapabilir.");
            }
            if (genelIndirim > araToplam * izinVerilen / 100m + 0.009m)
                throw new Hata("Genel indirim, ara toplamın %" + Tr.SayiKisa(izinVerilen, 4) + "'ini aşamaz (" + Tr.ParaBicim(araToplam * izinVerilen / 100m) + "). Daha yüksek indirimi yalnız yönetici yapabilir.");
        }

        // 2) Randevu köprüsü, kapora mahsubu ve paket seans hazırlıkları
        a["kapora_mahsup"] = 0m;
        // The deposit offset is recomputed on every save. Only a linked appointment whose deposit
        // is alindi or already mahsup counts, and the offset never exceeds the bill total: a
        // deposit of 200 on a total of 150 offsets 150.
        Kayit? rnd = Satir(app, "randevu", a["randevu_id"]);
        if (rnd is not null && rnd.Metin("kapora_durumu") is "alindi" or "mahsup")
            a["kapora_mahsup"] = Yuvarla(Math.Min(rnd.Ondalik("kapora_tutari"), toplam));
        // Sessions requested per customer package across all lines, with quantities rounded up: a
        // line with 1.5 asks for 2 sessions.
        Dictionary<long, long> paketSeans = [];
        foreach (Kayit k in norm.Where(k => k.Metin("kalem_turu") == "paket_seansi"))
        {
            long pid = k.Tam("musteri_paket_id");
            paketSeans[pid] = (paketSeans.TryGetValue(pid, out long s) ? s : 0L) + (long)Math.Ceiling(k.Ondalik("miktar"));
        }
        // Date part of the bill time, used to find manual sessions entered for the same package on
        // the same day; Zaman is the fallback when the bill has no time.
        string gun = a.MetinVeyaNull("tarih_saat") ?? Zaman();
        string gunTarih = gun.Length >= 10 ? gun.Substring(0, 10) : gun;
        foreach ((long id, long sayi) in paketSeans)
        {
            Kayit? mp = Satir(app, "musteri_paket", id);
            string no = mp is null ? "Paket" : mp.Metin("paket_no");
            // The package must exist and belong to the bill's customer.
            if (mp is null || mp.Tam("musteri_id") != a.Tam("musteri_id")) throw new Hata(no + " bu adisyonun müşterisine ait değil. Önce müşteriyi seçin.");
            if (mp.Metin("durum") != "aktif") throw new Hata(no + " paketi «" + app.Goster("musteri_paket", "durum", mp["durum"]) + "» durumunda; seans düşülemez.");
            // Expiry is checked by ordinal comparison of date strings, so both sides must share
            // the yyyy-MM-dd layout. A package whose last day is today still accepts sessions
            // today and fails from the next day.
            if (!mp.Bos("son_kullanma_tarihi") && string.CompareOrdinal(Tr.Bugun(), mp.Metin("son_kullanma_tarihi")) > 0)
                throw new Hata(no + " paketinin geçerlilik süresi " + Tr.TarihBicim(mp["son_kullanma_tarihi"]) + " tarihinde doldu. Yönetici paket kartından süre uzatabilir.");
            // Aynı gündeki aynı paketten önce girilmiş manuel seanslar bu adisyonun parçası sayılır
            long ayniGunManuel = app.Db.DegerTam("SELECT COUNT(*) FROM `paket_seans` WHERE `musteri_paket_id` = ? AND `adisyon_id` IS NULL AND `tarih` = ?", id, gunTarih);
            // Manual sessions already recorded today for this package without a bill are adopted
            // by AdisyonKapanis, so up to that many extra sessions are allowed beyond kalan_seans.
            // With 2 left and one manual session, 3 requested pass and 4 fail, because 4 > 2 + 1.
            if (sayi > mp.Tam("kalan_seans") + Math.Min(ayniGunManuel, sayi))
                throw new Hata(no + " paketinde " + mp.Tam("kalan_seans").ToString(Inv) + " seans kaldı; " + sayi.ToString(Inv) + " seans düşülemez.");
        }

        // 3) Kapanış doğrulaması: ödeme toplamı ve bahşiş hedefi
        if (durum == "kapandi")
        {
            // Closing needs lines, and the deposit offset plus the four payment columns must equal
            // the total within 0.009: a total of 351 with offset 100, cash 200 and card 51 closes.
            if (norm.Count == 0) throw new Hata("Boş adisyon kapatılamaz.");
            decimal odenen = a.Ondalik("kapora_mahsup") + a.Ondalik("nakit") + a.Ondalik("kart") + a.Ondalik("havale") + a.Ondalik("acik_hesap");
            if (Math.Abs(toplam - odenen) > 0.009m)
                throw new Hata("Ödemeler toplamı (" + Tr.ParaBicim(odenen) + ") adisyon tutarına (" + Tr.ParaBicim(toplam) + ") eşit olmalı. Fark: " + Tr.ParaBicim(toplam - odenen) + ".");
            // Account credit needs a customer to owe it, a tip needs the staff member it goes to,
            // and a package sale needs the customer who will own the package.
            if (a.Ondalik("acik_hesap") > 0 && a.Bos("musteri_id")) throw new Hata("Açık hesaba (veresiye) yazmak için müşteri seçin.");
            if (a.Ondalik("bahsis") > 0 && a.Bos("bahsis_personel_id")) throw new Hata("Bahşişin hangi personele ait olduğunu seçin.");
            if (norm.Any(k => k.Metin("kalem_turu") == "paket_satisi") && a.Bos("musteri_id")) throw new Hata("Paket satışı için müşteri seçin.");
        }
        return a;
    }

    /// <summary>Adisyon sonrası: kalemler yeniden hesaplanır; kapanışta kasa/stok/paket, iptalde geri alma.</summary>
    public static void AdisyonSonra(Kayit a, Kayit? eski, Uygulama app)
    {
        long id = a.Id;
        string? eskiDurum = eski?.MetinVeyaNull("durum");
        string durum = a.Metin("durum");

        // 1) Kalemler her kayıtta yeniden hesaplanır
        if (durum == "acik" || (durum == "kapandi" && eskiDurum != "kapandi"))
        {
            // Stored lines of an open bill, or of a bill being closed now, are recomputed with
            // AdisyonSatir. Lines of a bill that stays closed or is cancelled keep their stored
            // values.
            List<Kayit> kalemler = app.Kalemler("adisyon", id);
            for (int i = 0; i < kalemler.Count; i++)
            {
                Kayit k = kalemler[i];
                Kayit hesap = AdisyonSatir(app, k, i + 1);
                Kayit fark = new();
                foreach (string alan in KalemYaz)
                    if (Farkli(hesap[alan], k[alan])) fark[alan] = hesap[alan];
                // Only KalemYaz fields that Farkli finds different are written; a stored 270.00
                // against a computed 270 causes no update.
                if (fark.Count > 0) app.Db.Guncelle("adisyon_kalem", fark, k.Id);
            }
        }
        // Closing side effects run once, on the transition into kapandi. The bill is read again
        // with app.Bul instead of using a.
        if (durum == "kapandi" && eskiDurum != "kapandi")
        {
            Kayit? kap = app.Bul("adisyon", id);
            if (kap is not null) AdisyonKapanis(app, kap);
        }
        // Only a closed bill being cancelled has side effects to reverse; an open bill being
        // cancelled has written none.
        if (durum == "iptal" && eskiDurum == "kapandi") AdisyonIptal(app, a);
    }

    /// <summary>
    /// Writes the side effects of closing a bill: cash rows per payment method and for the tip, a
    /// stock exit per product line, a customer package per package sale and session rows per
    /// package session. It then updates the linked appointment and the customer's statistics.
    /// AdisyonSonra calls it only on the transition into kapandi, and AdisyonIptal deletes what it
    /// writes.
    /// </summary>
    public static void AdisyonKapanis(Uygulama app, Kayit a)
    {
        long id = a.Id;
        string zaman = a.Metin("tarih_saat");
        // Stock and session rows use the bill's date part; a bill time shorter than 10 characters
        // falls back to Tr.Bugun.
        string gun = zaman.Length >= 10 ? zaman.Substring(0, 10) : Tr.Bugun();
        // Customer id, or null for an anonymous bill; the null-forgiving operator only satisfies
        // the nullability check on the object-typed variable.
        object musteriDeger = a.Bos("musteri_id") ? null! : a.Tam("musteri_id");

        // 2) Kasa hareketleri: ödeme girişleri
        foreach (string yontem in Odeme.Keys)
            if (a.Ondalik(yontem) > 0m)
                app.Kaydet("kasa_hareket", new Kayit
                {
                    ["tarih_saat"] = zaman, ["kategori"] = "adisyon_tahsilat", ["tutar"] = a.Ondalik(yontem),
                    ["odeme_yontemi"] = yontem, ["musteri_id"] = musteriDeger, ["adisyon_id"] = id,
                    ["aciklama"] = a.Metin("adisyon_no") + " tahsilatı"
                }, secenek: SessizDenetimsiz);
        // The tip goes in as its own bahsis row linked to the chosen staff member, with method
        // nakit unless bahsis_yontemi is filled.
        if (a.Ondalik("bahsis") > 0m)
            app.Kaydet("kasa_hareket", new Kayit
            {
                ["tarih_saat"] = zaman, ["kategori"] = "bahsis", ["tutar"] = a.Ondalik("bahsis"),
                ["odeme_yontemi"] = DoluMu(a["bahsis_yontemi"]) ?? "nakit",
                ["personel_id"] = a["bahsis_personel_id"], ["musteri_id"] = musteriDeger, ["adisyon_id"] = id,
                ["aciklama"] = a.Metin("adisyon_no") + " bahşişi"
            }, secenek: SessizDenetimsiz);

        // 3) Kalemler: stok çıkışı, paket satışı/seans
        decimal acik = a.Ondalik("acik_hesap");
        // Lines are read again from the store so that line ids and any existing musteri_paket_id
        // links are the stored ones.
        foreach (Kayit k in app.Kalemler("adisyon", id))
        {
            switch (k.Metin("kalem_turu"))
            {
                case "urun":
                    Kayit? urun = Satir(app, "urun", k["urun_id"]);
                    // A product sale writes a stock exit valued at the product's current purchase
                    // price, or 0 when the product row is not found.
                    app.Kaydet("stok_hareket", new Kayit
                    {
                        ["tarih"] = gun, ["urun_id"] = k.Tam("urun_id"), ["hareket_turu"] = "satis",
                        ["miktar"] = k.Ondalik("miktar"), ["birim_maliyet"] = (object?)urun?.Ondalik("alis_fiyati") ?? 0m,
                        ["adisyon_id"] = id, ["personel_id"] = k.Bos("personel_id") ? null : k["personel_id"],
                        ["aciklama"] = a.Metin("adisyon_no") + " satışı"
                    }, secenek: SessizDenetimsiz);
                    break;
                case "paket_satisi":
                    // A sale line that already points at a customer package was processed before,
                    // so no second package is created for it.
                    if (!k.Bos("musteri_paket_id")) break; // zaten bağlı (tekrar kayıt)
                    // The bill's account credit is spread over package sale lines in order until
                    // used up. With acik_hesap 300 and two package lines of 200, the first gets
                    // 200 on credit and 0 paid up front, the second 100 on credit and 100 up
                    // front.
                    decimal veresiye = Math.Min(acik, k.Ondalik("tutar"));
                    acik -= veresiye;
                    long mpId = app.Kaydet("musteri_paket", new Kayit
                    {
                        ["musteri_id"] = a.Tam("musteri_id"), ["paket_tanim_id"] = k.Tam("paket_tanim_id"),
                        ["satis_tarihi"] = gun, ["toplam_tutar"] = k.Ondalik("tutar"),
                        ["pesin_odenen"] = Yuvarla(k.Ondalik("tutar") - veresiye),
                        ["satan_personel_id"] = k.Bos("personel_id") ? null : k["personel_id"],
                        ["adisyon_id"] = id, ["durum"] = "aktif"
                    }, secenek: KaydetSecenek.SessizSecenek);
                    // Links the sale line to the new package; the check at the start of this case
                    // relies on this link.
                    app.Db.Guncelle("adisyon_kalem", new Kayit { ["musteri_paket_id"] = mpId }, k.Id);
                    break;
                case "paket_seansi":
                    // At least one session per line, with fractions rounded up: a quantity of 2.5
                    // writes three sessions.
                    long sayi = Math.Max(1L, (long)Math.Ceiling(k.Ondalik("miktar")));
                    for (int s = 0; s < sayi; s++)
                    {
                        // Aynı gün/paket için önden girilmiş manuel seans varsa satışa bağla (çift düşürme olmaz)
                        long manuel = app.Db.DegerTam("SELECT `id` FROM `paket_seans` WHERE `musteri_paket_id` = ? AND `adisyon_id` IS NULL AND `tarih` = ? ORDER BY `id` LIMIT 1", k.Tam("musteri_paket_id"), gun);
                        // The oldest manual session of the same package and day without a bill is
                        // adopted by setting its adisyon_id instead of inserting a new row. This
                        // matches the allowance AdisyonOnce made, so a session entered by hand
                        // earlier is not counted twice.
                        if (manuel != 0)
                        {
                            app.Db.Guncelle("paket_seans", new Kayit { ["adisyon_id"] = id }, manuel);
                            continue;
                        }
                        app.Kaydet("paket_seans", new Kayit
                        {
                            ["musteri_paket_id"] = k.Tam("musteri_paket_id"), ["tarih"] = gun,
                            ["personel_id"] = k.Bos("personel_id") ? null : k["personel_id"],
                            ["randevu_id"] = a.Bos("randevu_id") ? null : a["randevu_id"], ["adisyon_id"] = id
                        }, secenek: KaydetSecenek.SessizSecenek);
                    }
                    // Package counters are rebuilt from the session rows once all sessions of the
                    // line are written.
                    PaketYenile(app, k.Tam("musteri_paket_id"));
                    break;
            }
        }

        // 4) Randevu köprüsü ve müşteri istatistiği
        if (!a.Bos("randevu_id"))
        {
            Kayit? rnd = Satir(app, "randevu", a["randevu_id"]);
            if (rnd is not null)
            {
                Kayit ozet = new() { ["adisyon_id"] = id };
                // The appointment gets the bill id. If it was still confirmed, arrived or in
                // progress, it becomes tamamlandi with the bill time as its end time.
                if (rnd.Metin("durum") is "onayli" or "geldi" or "islemde")
                {
                    ozet["durum"] = "tamamlandi"; ozet["bitis_zamani"] = zaman;
                }
                // A received deposit that was offset on this bill becomes mahsup; AdisyonIptal
                // turns it back to alindi.
                if (rnd.Metin("kapora_durumu") == "alindi" && a.Ondalik("kapora_mahsup") > 0) ozet["kapora_durumu"] = "mahsup";
                app.Db.Guncelle("randevu", ozet, rnd.Id);
            }
        }
        if (!a.Bos("musteri_id")) MusteriYenile(app, a.Tam("musteri_id"));
    }

    /// <summary>Adisyon iptali: kasa hareketleri silinir, stok çıkışı ve seanslar geri alınır, satılan paketler iade olur.</summary>
    public static void AdisyonIptal(Uygulama app, Kayit a)
    {
        // Reverses AdisyonKapanis. Cash rows are deleted one by one, and a row on a closed day
        // throws. A package sold on this bill blocks cancellation when any of its sessions was
        // recorded outside this bill, either by hand or on another bill. Stock exits and sessions
        // of the bill are then deleted and their products and packages recomputed.
        long id = a.Id;
        Db db = app.Db;
        // Gün kapalıyken hareket silinemez
        foreach (Kayit h in db.Satirlar("SELECT * FROM `kasa_hareket` WHERE `adisyon_id` = ?", id))
        {
            // A day counts as closed when its gun_sonu row is kapandi or onaylandi; the user must
            // reopen that day before cancelling.
            if (GunKapaliMi(app, h.Metin("tarih_saat")))
                throw new Hata(Tr.TarihBicim(h["tarih_saat"]) + " gününün kasası kapatılmış; adisyonu iptal etmeden önce o günün gün sonunu yeniden açın.");
            db.SilId("kasa_hareket", h.Id);
        }
        // Bu adisyonda satılan paketlerden seans kullanıldıysa iptal edilemez
        foreach (Kayit mp in db.Satirlar("SELECT * FROM `musteri_paket` WHERE `adisyon_id` = ?", id))
            if (db.DegerTam("SELECT COUNT(*) FROM `paket_seans` WHERE `musteri_paket_id` = ? AND (`adisyon_id` IS NULL OR `adisyon_id` <> ?)", mp.Id, id) > 0)
                throw new Hata(mp.Metin("paket_no") + " paketinden seans kullanılmış; adisyon iptal edilemez. Paket iadesini paket kartından yapın.");
        // Stok çıkışları
        List<long> urunler = db.KolonTam("SELECT DISTINCT `urun_id` FROM `stok_hareket` WHERE `adisyon_id` = ?", id);
        // Products are collected before their stock rows are deleted, so StokYenile can recompute
        // each one from the movements that remain.
        db.Sorgu("DELETE FROM `stok_hareket` WHERE `adisyon_id` = ?", id);
        foreach (long uid in urunler) StokYenile(app, uid);
        // Bu adisyondan düşülen seanslar
        List<long> paketler = db.KolonTam("SELECT DISTINCT `musteri_paket_id` FROM `paket_seans` WHERE `adisyon_id` = ?", id);
        // Same order for package sessions: packages are collected first, sessions deleted, then
        // counters rebuilt. Packages sold on this bill are kept but set to iade with a note naming
        // the bill number.
        db.Sorgu("DELETE FROM `paket_seans` WHERE `adisyon_id` = ?", id);
        foreach (long pid in paketler) PaketYenile(app, pid);
        // Bu adisyonda satılan paketler
        foreach (long pid in db.KolonTam("SELECT `id` FROM `musteri_paket` WHERE `adisyon_id` = ?", id))
            db.Guncelle("musteri_paket", new Kayit { ["durum"] = "iade", ["notlar"] = "Satış adisyonu iptal edildi (" + a.Metin("adisyon_no") + ")." }, pid);
        // Randevu köprüsü kopar (mahsup edilmiş kapora tekrar alındı sayılır)
        if (!a.Bos("randevu_id"))
        {
            // The appointment is unlinked, and a deposit that was offset returns to alindi so a
            // later bill can offset it again.
            Kayit? rnd = Satir(app, "randevu", a["randevu_id"]);
            if (rnd is not null)
                db.Guncelle("randevu", new Kayit
                {
                    ["adisyon_id"] = null,
                    ["kapora_durumu"] = rnd.Metin("kapora_durumu") == "mahsup" ? "alindi" : rnd["kapora_durumu"]
                }, rnd.Id);
        }
        if (!a.Bos("musteri_id")) MusteriYenile(app, a.Tam("musteri_id"));
    }

    /// <summary>Silme öncesi: adisyona bağlı köprüler çözülür.</summary>
    public static void AdisyonSilOnce(Kayit a, Uygulama app)
    {
        // Only bills that are not closed can be deleted. Appointments, sessions and packages that
        // point at this bill are unlinked first, so none keeps the deleted id.
        if (a.Metin("durum") == "kapandi")
            throw new Hata("Kapanmış adisyon silinemez; yönetici «İptal» durumuna alabilir.");
        long id = a.Id;
        app.Db.Sorgu("UPDATE `randevu` SET `adisyon_id` = NULL WHERE `adisyon_id` = ?", id);
        app.Db.Sorgu("UPDATE `paket_seans` SET `adisyon_id` = NULL WHERE `adisyon_id` = ?", id);
        app.Db.Sorgu("UPDATE `musteri_paket` SET `adisyon_id` = NULL WHERE `adisyon_id` = ?", id);
    }

    /// <summary>Müşteri istatistikleri: ziyaret, toplam harcama, son hizmet, gelmedi sayısı.</summary>
    public static void MusteriYenile(Uygulama app, long id)
    {
        // Statistics are rebuilt from closed bills and gelmedi appointments each time, so repeated
        // calls give the same result.
        Db db = app.Db;
        Kayit? ozet = db.Satir("SELECT COUNT(*) AS n, COALESCE(SUM(`toplam`),0) AS t, MAX(`tarih_saat`) AS son FROM `adisyon` WHERE `musteri_id` = ? AND `durum` = 'kapandi'", id);
        // Last service: from the most recent closed bill, the service line with the highest
        // amount. A DegerTam result of 0 means none and is stored as null.
        long sonHizmet = db.DegerTam("SELECT k.`hizmet_id` FROM `adisyon_kalem` k JOIN `adisyon` a ON a.`id` = k.`adisyon_id` WHERE a.`musteri_id` = ? AND a.`durum` = 'kapandi' AND k.`hizmet_id` IS NOT NULL ORDER BY a.`tarih_saat` DESC, k.`tutar` DESC LIMIT 1", id);
        long noShow = db.DegerTam("SELECT COUNT(*) FROM `randevu` WHERE `musteri_id` = ? AND `durum` = 'gelmedi'", id);
        // Only the date part of the newest closed bill time is kept as son_ziyaret_tarihi.
        string? son = ozet?.MetinVeyaNull("son");
        db.Guncelle("musteri", new Kayit
        {
            ["ziyaret_sayisi"] = ozet?.Tam("n") ?? 0L,
            ["toplam_harcama"] = Yuvarla(ozet?.Ondalik("t") ?? 0m),
            ["son_ziyaret_tarihi"] = string.IsNullOrEmpty(son) ? null : son!.Substring(0, 10),
            ["son_hizmet_id"] = sonHizmet != 0 ? sonHizmet : null,
            ["no_show_sayisi"] = noShow
        }, id);
    }

    /// <summary>Müşterinin açık hesap bakiyesi: kapanmış adisyonlardaki veresiye toplamı
    /// eksi `acik_hesap_tahsilat` girişleri. Pozitif = müşteri borçlu.</summary>
    public static decimal MusteriBakiye(Uygulama app, long musteriId)
    {
        // Example: credit of 500 on closed bills and 200 collected gives 300 owed. A negative
        // result means the customer has paid more than was owed.
        decimal veresiye = app.Db.DegerOndalik("SELECT COALESCE(SUM(`acik_hesap`),0) FROM `adisyon` WHERE `musteri_id` = ? AND `durum` = 'kapandi'", musteriId);
        decimal tahsilat = app.Db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `kasa_hareket` WHERE `musteri_id` = ? AND `kategori` = 'acik_hesap_tahsilat'", musteriId);
        return Yuvarla(veresiye - tahsilat);
    }

    /// <summary>
    /// Pre-save rules for a customer card. A phone number may belong to only one card, and consent
    /// timestamps follow the consent flags. Personal data that needs consent is refused without it,
    /// and a new card starts with zeroed statistics.
    /// </summary>
    public static Kayit MusteriOnce(Kayit m, Kayit? eski, Uygulama app)
    {
        // Teklik: aynı telefon iki karta ayrılmasın
        if (!m.Bos("telefon"))
        {
            // Exact string match on telefon. The card itself is excluded by its id, and a new card
            // uses 0, which excludes nothing.
            Kayit? ayni = app.Db.Satir("SELECT `id`, `ad_soyad`, `musteri_no` FROM `musteri` WHERE `telefon` = ? AND `id` <> ? LIMIT 1", m.Metin("telefon"), eski?.Id ?? 0L);
            if (ayni is not null) throw new Hata("Bu telefon numarası " + ayni.Metin("ad_soyad") + " (" + ayni.Metin("musteri_no") + ") kartında kayıtlı. Aynı kişiyse mevcut kartı kullanın; kart birleştirme yönetici yetkisindedir.");
        }

        // Rıza tarihleri: rıza verildiği an yazılır, geri alınınca silinir
        string simdi = Zaman();
        bool kvkk = m.Tam("kvkk_acik_riza") == 1;
        // The consent date is set when consent is new (new card, or the flag was 0) or when the
        // date is empty, and is kept while consent continues; clearing the flag clears the date.
        // The messaging consent below follows the same rule.
        if (kvkk && (eski is null || eski.Tam("kvkk_acik_riza") == 0 || m.Bos("kvkk_riza_tarihi"))) m["kvkk_riza_tarihi"] = simdi;
        if (!kvkk) m["kvkk_riza_tarihi"] = null;
        bool ileti = m.Tam("ticari_ileti_onay") == 1;
        if (ileti && (eski is null || eski.Tam("ticari_ileti_onay") == 0 || m.Bos("ileti_onay_tarihi"))) m["ileti_onay_tarihi"] = simdi;
        if (!ileti) m["ileti_onay_tarihi"] = null;
        // Granting commercial messaging without naming channels defaults to whatsapp, which
        // MesajOnce checks against the channel of each commercial message.
        if (ileti && m.Bos("ileti_kanallari")) m["ileti_kanallari"] = "whatsapp"; // varsayılan onaylı kanal

        // Temel rıza olmadan ek veriler ve ek izinler kaydedilmez
        if (!kvkk)
        {
            // Without kvkk_acik_riza only name and phone may be stored: e-mail, birth date and the
            // special-data and photo consent flags are refused. Allergy notes and skin type
            // additionally need ozel_veri_riza whatever the basic consent.
            if (!m.Bos("e_posta") || !m.Bos("dogum_tarihi"))
                throw new Hata("KVKK açık rızası olmayan müşteride yalnız ad ve telefon tutulur. E-posta ve doğum tarihi için «KVKK açık rızası alındı» kutusunu işaretleyin.");
            if (!m.Bos("ozel_veri_riza") || !m.Bos("foto_riza"))
                throw new Hata("Özel nitelikli veri ve fotoğraf rızası için önce KVKK açık rızası alınmalıdır.");
        }
        // Alerji / hassasiyet ve cilt tipi sağlık verisidir: ayrı açık rıza gerekir
        if (m.Tam("ozel_veri_riza") == 0 && (m.Metin("alerji_hassasiyet").Trim().Length > 0 || !m.Bos("cilt_tipi")))
            throw new Hata("Alerji / hassasiyet ve cilt tipi sağlık niteliğinde özel nitelikli kişisel veridir; önce müşteriden ayrı açık rıza alın (Özel nitelikli veri rızası).");

        // A new card starts with zero statistics whatever the form sent; MusteriYenile writes
        // these fields afterwards.
        if (eski is null)
        {
            m["ziyaret_sayisi"] = 0L; m["toplam_harcama"] = 0m; m["no_show_sayisi"] = 0L;
            m["son_ziyaret_tarihi"] = null; m["son_hizmet_id"] = null;
        }
        return m;
    }

    // === İŞ KURALLARI ==========================================================================

    /// <summary>Kayıp müşteriler: son hizmetin tekrar süresinin kat çarpanı (varsayılan 1,5) kadar
    /// süredir gelmeyenler; yaklaşan randevusu olanlar ve kara listedekiler hariç. Son 30 günde
    /// gönderilen geri kazanım mesajı ayrıca işaretlenir.</summary>
    public static List<KayipMusteri> KayipMusteriler(Uygulama app, bool mesajlilarHaric = false)
    {
        // The multiplier is never below 1 and the default repeat interval never below 7 days,
        // whatever the settings hold.
        decimal carpan = Math.Max(1m, app.SektorAyarOndalik("kayip_carpani", 1.5m));
        int varsayilan = (int)Math.Max(7L, app.SektorAyarTam("varsayilan_tekrar_gun", 45));
        string bugun = Tr.Bugun();
        // Customers with a pending or active appointment from today on are never reported as lost.
        HashSet<long> randevulu = app.Db.KolonTam("SELECT DISTINCT `musteri_id` FROM `randevu` WHERE `musteri_id` IS NOT NULL AND `tarih` >= ? AND `durum` IN ('talep','onayli','geldi','islemde')", bugun).ToHashSet();
        Dictionary<long, string?> mesajli = [];
        // Latest win-back message per customer in the last 30 real-clock days, counting both sent
        // and skipped records, so a skipped attempt also marks the customer.
        foreach (Kayit s in app.Db.Satirlar("SELECT `musteri_id`, MAX(`tarih_saat`) AS son FROM `mesaj_kaydi` WHERE `mesaj_turu` = 'geri_kazanim' AND `durum` IN ('gonderildi','atlandi') AND `tarih_saat` >= ? GROUP BY `musteri_id`", Saat.Simdi.AddDays(-30).ToString("yyyy-MM-dd HH:mm:ss", Inv)))
            mesajli[s.Tam("musteri_id")] = s.Metin("son");
        List<KayipMusteri> sonuc = [];
        foreach (Kayit m in app.Db.Satirlar("SELECT m.*, h.`tekrar_gun` AS h_tekrar, h.`ad` AS h_ad FROM `musteri` m LEFT JOIN `hizmet` h ON h.`id` = m.`son_hizmet_id` WHERE m.`son_ziyaret_tarihi` IS NOT NULL AND m.`kara_liste` = 0"))
        {
            long id = m.Id;
            if (randevulu.Contains(id)) continue;
            // No last service, or one with tekrar_gun 0, uses the default interval. Example:
            // tekrar 30 and multiplier 1.5 give a threshold of 45 days, so a last visit 50 days
            // ago is reported and one 45 days ago is not.
            int tekrar = (int)m.Tam("h_tekrar");
            if (tekrar == 0) tekrar = varsayilan;
            int esik = (int)Math.Ceiling(tekrar * carpan);
            int sonGun = Tr.GunFarki(m["son_ziyaret_tarihi"], bugun);
            if (sonGun <= esik) continue;
            string? mesaj = mesajli.TryGetValue(id, out string? s0) ? s0 : null;
            if (mesajlilarHaric && mesaj is not null) continue;
            sonuc.Add(new KayipMusteri(m, sonGun, esik, tekrar, m.Metin("h_ad"), mesaj));
        }
        // Highest total spending first, so the most valuable lost customers head the list.
        return [.. sonuc.OrderByDescending(x => x.M.Ondalik("toplam_harcama"))];
    }

    /// <summary>Doğum günü verilen güne düşen müşteriler (ay-gün karşılaştırması).</summary>
    public static List<Kayit> DogumGunleri(Uygulama app, string? tarih = null)
    {
        // Month and day are characters 5–9 of a yyyy-MM-dd date. Matching happens in memory, and
        // birth dates shorter than 10 characters are ignored.
        string ayGun = (tarih ?? Tr.Bugun()).Substring(5, 5); // MM-DD
        return app.Db.Satirlar("SELECT * FROM `musteri` WHERE `dogum_tarihi` IS NOT NULL ORDER BY `ad_soyad`")
            .Where(m => m.Metin("dogum_tarihi").Length >= 10 && m.Metin("dogum_tarihi").Substring(5, 5) == ayGun).ToList();
    }

    // === YARDIMCILAR ============================================================================

    /// <summary>Şimdiki yerel zaman ("yyyy-MM-dd HH:mm:ss"); sabitlenmişse sabit değer.</summary>
    [ThreadStatic]
    private static string? _sabitZaman;
    /// <summary>
    /// The pinned value is thread-static, so ZamanAyarla affects only the calling thread. GercekDk
    /// and the direct Saat.Simdi reads in this class do not see it.
    /// </summary>
    public static string Zaman() => _sabitZaman ?? Tr.Simdi();
    /// <summary>Şimdiki zamanı sabitler (null → gerçek saate dön).</summary>
    public static void ZamanAyarla(string? zaman) => _sabitZaman = zaman;
    /// <summary>
    /// Date part: the first 10 characters of Zaman.
    /// </summary>
    public static string Bugun() => Zaman()[..10];

    /// <summary>"HH:mm" → gün başından dakika; saat olarak okunmayan değer null döner.</summary>
    public static int? Dk(object? saat)
    {
        // Accepts one- or two-digit hours with ':' or '.' and ignores anything after the minutes:
        // "9.30" gives 570 and "10:05:00" gives 605. Hours and minutes are not range-checked, so
        // "25:00" gives 1500.
        if (saat is null) return null;
        Match m = DkDeseni.Match(Cevir.Metin(saat));
        return m.Success ? int.Parse(m.Groups[1].Value, Inv) * 60 + int.Parse(m.Groups[2].Value, Inv) : null;
    }

    /// <summary>Dakika → "HH:mm" (0–1439'la sınırlı).</summary>
    public static string SaatYaz(int dk)
    {
        // Clamping keeps the result a clock time: 605 gives "10:05", 1500 gives "23:59" and -10
        // gives "00:00".
        dk = Math.Max(0, Math.Min(1439, dk));
        return (dk / 60).ToString("00", Inv) + ":" + (dk % 60).ToString("00", Inv);
    }


    /// <summary>
    /// Characters 11–15 of Zaman are the HH:mm part; when they cannot be read the result is 0.
    /// </summary>
    public static int SimdiDk() => Dk(Zaman()[11..16]) ?? 0;
    /// <summary>
    /// Anchored at the start of the text; the two groups are the hour and the minutes.
    /// </summary>
    private static readonly Regex DkDeseni = new(@"^(\d{1,2})[:.](\d{2})", RegexOptions.Compiled);

    /// <summary>Gerçek saatteki gün başından dakika (sabitlenmiş zamandan bağımsız).</summary>
    public static int GercekDk() { DateTime n = Saat.Simdi; return n.Hour * 60 + n.Minute; }
    /// <summary>
    /// Only the first 10 characters are parsed as yyyy-MM-dd, so a full date-time string gives its
    /// date; anything shorter or malformed gives null.
    /// </summary>
    public static DateTime? TarihCoz(string? tarih)
        => string.IsNullOrWhiteSpace(tarih) || tarih.Length < 10
            ? null : DateTime.TryParseExact(tarih[..10], "yyyy-MM-dd", Inv, DateTimeStyles.None, out DateTime d) ? d : null;
    public static DateTime? TarihSaatCoz(string? metin)
    {
        if (string.IsNullOrWhiteSpace(metin)) return null;
        // A 'T' between date and time is turned into a space. The formats are tried longest first,
        // so seconds and the time part are both optional.
        string s0 = metin.Trim().Replace('T', ' ');
        foreach (string bicim in new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd" })
            if (DateTime.TryParseExact(s0, bicim, Inv, DateTimeStyles.None, out DateTime d0)) return d0;
        return null;
    }
    public static string Gun(DateTime t) => t.ToString("yyyy-MM-dd", Inv);
    public static string GunSonra(int fark) => Tr.TarihEkle(Tr.Bugun(), fark, "day");
    /// <summary>ISO gün numarası (Pzt=1) → `calisma_gunleri` anahtarı.</summary>
    public static readonly IReadOnlyDictionary<int, string> GunSira = new Dictionary<int, string> { [1] = "pzt", [2] = "sal", [3] = "car", [4] = "per", [5] = "cum", [6] = "cmt", [7] = "paz" };
    /// <summary>
    /// A date that cannot be parsed falls back to key 4 of GunSira.
    /// </summary>
    public static string GunAnahtari(string tarih) => GunSira[TarihCoz(tarih) is DateTime d ? Tr.IsoGun(d) : 4];
    public static string GunAdiBul(string tarih) => TarihCoz(tarih) is DateTime d ? Tr.GunAdi(Tr.IsoGun(d)) : string.Empty;

    /// <summary>İş günü sayısı kadar sonra (hafta sonları atlanır).</summary>
    public static string IsGunuEkle(string tarih, int gun)
    {
        DateTime baz = TarihCoz(tarih) ?? Saat.Bugun;
        // Steps one day at a time and counts only days whose Tr.IsoGun value is at most 5, so days
        // numbered 6 and 7 are skipped. A zero or negative gun returns the start date unchanged,
        // and an unreadable start uses Saat.Bugun.
        while (gun > 0) { baz = baz.AddDays(1); if (Tr.IsoGun(baz) <= 5) gun--; }
        return Gun(baz);
    }

    /// <summary>
    /// Midpoints round away from zero: 2.345 gives 2.35 and -2.345 gives -2.35, where the default
    /// banker's rounding of Math.Round would give 2.34.
    /// </summary>
    public static decimal Yuvarla(decimal x, int n = 2) => Math.Round(x, n, MidpointRounding.AwayFromZero);

    /// <summary>Kimlikten satır; null ya da sayı olmayan kimlikte null.</summary>
    public static Kayit? Satir(Uygulama app, string tablo, object? id)
        => Cevir.Bos(id) || !Cevir.SayisalMi(id) ? null : app.Db.Satir("SELECT * FROM " + app.Db.Q(tablo) + " WHERE `id` = ?", Cevir.Tam(id!));

    /// <summary>Kimlikten görünen ad; null ya da geçersiz kimlikte boş.</summary>
    public static string Ad(Uygulama app, string tablo, object? id, string alan = "ad")
        => Cevir.Bos(id) || !Cevir.SayisalMi(id) ? string.Empty
            : Cevir.Metin(app.Db.Deger("SELECT " + app.Db.Q(alan) + " FROM " + app.Db.Q(tablo) + " WHERE `id` = ?", Cevir.Tam(id!)));

    /// <summary>İki değer farklı mı: boşlar eşit, sayılar küçük toleransla, gerisi metin olarak karşılaştırılır.</summary>
    public static bool Farkli(object? a, object? b)
    {
        // null, DBNull and the empty string all count as empty. Two empties are equal, and an
        // empty against a value is different.
        bool bosA = a is null or DBNull || (a is string s1 && s1.Length == 0);
        bool bosB = b is null or DBNull || (b is string s2 && s2.Length == 0);
        if (bosA || bosB) return bosA != bosB;
        // Two numeric values differ only by more than 0.004, so 10 and "10.003" are equal. Other
        // values are compared by their text exactly, case included.
        return Cevir.SayisalMi(a) && Cevir.SayisalMi(b)
            ? Math.Abs(Cevir.Ondalik(a) - Cevir.Ondalik(b)) > 0.004m
            : Cevir.Metin(a) != Cevir.Metin(b);
    }

    /// <summary>Dolu değerin metni; boşsa null.</summary>
    public static string? DoluMu(object? deger)
    {
        // Null for an empty text and for anything Cevir.Bos calls empty, so callers can supply a
        // default with ??.
        string s = deger is null ? string.Empty : Cevir.Metin(deger);
        return s.Length == 0 || Cevir.Bos(deger) ? null : s;
    }

    /// <summary>Virgüllü alanı listeye çevirir (boş ve "0" öğeler atılır).</summary>
    public static List<string> Liste(object? metin)
        => Cevir.Metin(metin).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0 && x != "0").ToList();

    /// <summary>Adın ilk kelimesi.</summary>
    public static string IlkAd(string? ad)
    {
        // Splits on single spaces after trimming, so " a b c " gives "a".
        ad = (ad ?? string.Empty).Trim();
        return ad.Length == 0 ? string.Empty : ad.Split(' ')[0];
    }

    /// <summary>Adı baş harflerine indirger ("Ayşe Tan" → "A. T.").</summary>
    public static string BasHarf(string? ad)
    {
        // Empty parts from repeated spaces are dropped; a blank name gives a dash instead of an
        // empty string.
        string[] p = (ad ?? string.Empty).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string s = string.Join(" ", p.Select(x => Tr.TrBuyuk(x[..1]) + "."));
        return s.Length == 0 ? "—" : s;
    }

    /// <summary>Telefonu maskeler ("5325 *** ** 03").</summary>
    public static string Maskele(string? tel)
    {
        // Only digits are kept. Fewer than 7 digits are fully starred; otherwise the first four
        // and last two digits stay visible, e.g. an 11-digit number shows 4 digits, then "*** **",
        // then 2 digits.
        string d0 = Regex.Replace(tel ?? string.Empty, @"\D+", string.Empty);
        if (d0.Length == 0) return string.Empty;
        return d0.Length < 7 ? new string('*', d0.Length) : d0[..4] + " *** ** " + d0[^2..];
    }

    /// <summary>
    /// Only the first character goes through Tr.TrBuyuk; the rest is appended unchanged.
    /// </summary>
    public static string IlkBuyuk(string? metin)
        => string.IsNullOrEmpty(metin) ? string.Empty : Tr.TrBuyuk(metin[..1]) + metin[1..];

    /// <summary>IBAN'ı dört karakterlik gruplara böler.</summary>
    public static string IbanGrupla(string? iban)
    {
        string d0 = (iban ?? string.Empty).Replace(" ", string.Empty);
        // (length + 3) / 4 groups include a shorter last group: 26 characters give six groups of
        // four and one of two.
        return string.Join(" ", Enumerable.Range(0, (d0.Length + 3) / 4)
            .Select(n => d0.Substring(n * 4, Math.Min(4, d0.Length - n * 4))));
    }

    // === ROL / KATALOG ========================================================================

    public static bool PersonelRolu(Uygulama app) => app.Kimlik.Rol == "personel";

    /// <summary>Oturumdaki kullanıcıya bağlı personel kartları.</summary>
    public static List<long> BenimPersonellerim(Uygulama app)
    {
        // Without a logged-in user id the list is empty and no query runs.
        long u = app.Kimlik.KullaniciId ?? 0L;
        return u == 0L ? [] : app.Db.KolonTam("SELECT `id` FROM `personel` WHERE `kullanici_id` = ?", u);
    }

    /// <summary>Personel rolünde listeyi kullanıcının kendi personel kartlarıyla sınırlar.</summary>
    public static Kosul ListeKosulu(Uygulama app, string alan = "personel_id")
    {
        Kosul k = new();
        if (!PersonelRolu(app)) return k;
        List<long> ids = BenimPersonellerim(app);
        // A personel-role user with no linked card gets 0 as the only allowed id instead of no
        // filter at all, so an unlinked user is not shown every staff member's rows.
        k[alan] = ids.Count > 0 ? ids.ToArray() : [0L];
        return k;
    }

    /// <summary>Randevu listeleri: personel rolü yalnız kendi kalemlerinin bulunduğu randevuları görür.</summary>
    public static Kosul RandevuListeKosulu(Uygulama app)
    {
        Kosul k = new();
        if (!PersonelRolu(app)) return k;
        List<long> ids = BenimPersonellerim(app);
        if (ids.Count == 0) ids.Add(0L);
        // The ids are longs formatted with the invariant culture and joined into the IN list; with
        // no linked card the list is just 0, as in ListeKosulu.
        k.Add("`id` IN (SELECT `randevu_id` FROM `randevu_kalem` WHERE `personel_id` IN (" + string.Join(",", ids.Select(i => i.ToString(Inv))) + "))");
        return k;
    }

    /// <summary>Boş koşul → null (filtresiz).</summary>
    public static Kosul? BosIseNull(Kosul k) => k.Bos ? null : k;

    // === MESAİ ==================================================================================

    /// <summary>Salon açılış–kapanışı dakika olarak (varsayılan 09:00–20:00).</summary>
    public static (int Bas, int Bit) SalonSaatleri(Uygulama app)
    {
        // Unreadable settings fall back to 540 and 1200 minutes, 09:00 and 20:00.
        int bas = Dk(app.SektorAyarMetin("acilis_saati", "09:00")) ?? 540;
        int bit = Dk(app.SektorAyarMetin("kapanis_saati", "20:00")) ?? 1200;
        // A closing time not after opening becomes opening plus 600 minutes, capped at 1439:
        // opening 13:00 with closing 12:00 gives 23:00.
        if (bit <= bas) bit = Math.Min(1439, bas + 600);
        return (bas, bit);
    }

    /// <summary>Personelin fiili mesaisi: kart değeri yoksa ya da bozuksa salon saatleri.</summary>
    public static Mesai MesaiHesapla(Uygulama app, Kayit p)
    {
        var (salonBas, salonBit) = SalonSaatleri(app);
        int? bas = Dk(p["mesai_baslangic"]), bit = Dk(p["mesai_bitis"]);
        // A staff shift is used only if both ends parse and the end is after the start; otherwise
        // the salon hours apply.
        if (bas is null || bit is null || bit <= bas) { bas = salonBas; bit = salonBit; }
        int? mb = Dk(p["mola_baslangic"]), me = Dk(p["mola_bitis"]);
        // A break is kept only when both ends parse and the end is after the start; otherwise the
        // day has no break.
        if (mb is null || me is null || me <= mb) { mb = null; me = null; }
        return new Mesai(bas ?? salonBas, bit ?? salonBit, mb, me);
    }

    /// <summary>Personel o gün çalışmıyorsa nedeni (pasif, salonun kapalı günü, çalışma günü değil,
    /// izin); çalışıyorsa null.</summary>
    public static string? PersonelGunDurumu(Uygulama app, Kayit p, string tarih)
    {
        // Checks run in order and the first reason is returned: inactive, the salon's closed day,
        // not a working day, then leave. An empty calisma_gunleri list means every day is a
        // working day.
        if (p.Tam("aktif") == 0) return "personel pasif";
        string gun = GunAnahtari(tarih);
        string kapali = app.SektorAyarMetin("kapali_gun", "yok");
        if (kapali != "yok" && kapali == gun) return "salonun haftalık kapalı günü (" + Gunler[gun] + ")";
        List<string> gunler = Liste(p["calisma_gunleri"]);
        if (gunler.Count > 0 && !gunler.Contains(gun)) return Gunler[gun] + " çalışma günü değil";
        // A leave with only a start date covers that single day, since the end falls back to the
        // start. Dates are compared as strings, inclusive at both ends.
        string? ib = DoluMu(p["izin_baslangic"]), ie = DoluMu(p["izin_bitis"]) ?? ib;
        if (ib is not null && string.CompareOrdinal(tarih, ib) >= 0 && string.CompareOrdinal(tarih, ie) <= 0)
            return "izinde (" + Tr.TarihBicim(ib) + " – " + Tr.TarihBicim(ie) + ")";
        return null;
    }

    /// <summary>Personel hizmeti verebilir mi (boş kategori listesi = her hizmet).</summary>
    public static bool PersonelYapabilir(Kayit p, Kayit? hizmet)
    {
        // An empty category list, or no service, means the person can do it.
        List<string> k = Liste(p["yapabildigi_kategoriler"]);
        return k.Count == 0 || hizmet is null || k.Contains(hizmet.Metin("kategori"));
    }

    /// <summary>Personelin o günkü dolu aralıkları (dakika); hariç tutulan randevu sayılmaz.</summary>
    public static List<DoluAralik> DoluAraliklar(Uygulama app, long personelId, string tarih, long haricRandevu = 0)
    {
        // Only timed appointments (tur randevulu) in busy statuses count; walk-ins are not turned
        // into fixed intervals here. haricRandevu leaves out the appointment being edited so it
        // does not conflict with itself, and 0 leaves out nothing.
        var satirlar = app.Db.Satirlar(
            "SELECT rk.`baslangic`, rk.`sure_dk`, rk.`tampon_dk`, r.`id` AS rid, r.`randevu_no` " +
            "FROM `randevu_kalem` rk JOIN `randevu` r ON r.`id` = rk.`randevu_id` " +
            "WHERE r.`tarih` = ? AND rk.`personel_id` = ? AND r.`tur` = 'randevulu' " +
            "AND r.`durum` IN ('onayli','geldi','islemde','tamamlandi') AND r.`id` <> ?", tarih, personelId, haricRandevu);
        // Each interval runs from the line's start to start plus duration plus buffer; lines whose
        // baslangic cannot be read are dropped.
        return satirlar.Select(r0 => (bas: Dk(r0["baslangic"]), sure: (int)r0.Tam("sure_dk") + (int)r0.Tam("tampon_dk"), no: r0.Metin("randevu_no")))
            .Where(x => x.bas is not null).Select(x => new DoluAralik(x.bas!.Value, x.bas.Value + x.sure, x.no)).ToList();
    }

    /// <summary>Personel verilen aralığı alabilir mi (null → müsait, değilse nedeni); dolu aralıklar
    /// önceden verilebilir.</summary>
    public static string? Musaitlik(Uygulama app, Kayit p, string tarih, int bas, int bit, long haricRandevu = 0, List<DoluAralik>? dolu = null)
    {
        string ad = p.Metin("ad_soyad");
        // Checks run in order: day status, shift bounds, break, then existing bookings. The first
        // failure is returned as a message starting with the staff name.
        if (PersonelGunDurumu(app, p, tarih) is { } gun) return ad + ": " + gun;
        Mesai mesai = MesaiHesapla(app, p);
        if (bas < mesai.Bas || bit > mesai.Bit) return ad + ": mesai dışında (mesai " + SaatYaz(mesai.Bas) + "–" + SaatYaz(mesai.Bit) + ")";
        // Intervals are half-open: a request from 11:00 to 11:30 does not touch a break or booking
        // that ends at 11:00, because bas < end is false when they are equal.
        if (mesai.MolaBas is int mb && mesai.MolaBit is int me && bas < me && bit > mb)
            return ad + ": mola saatine denk geliyor (" + SaatYaz(mb) + "–" + SaatYaz(me) + ")";
        // Passing dolu lets BosYerler test many start times against one query result; without it
        // the day's bookings are read on each call.
        foreach (DoluAralik d in dolu ?? DoluAraliklar(app, p.Id, tarih, haricRandevu))
            if (bas < d.Bit && bit > d.Bas) return ad + ": " + d.No + " randevusuyla çakışıyor (" + SaatYaz(d.Bas) + "–" + SaatYaz(d.Bit) + ")";
        return null;
    }

    /// <summary>Randevu kalemleri sıralı akış: ilk satır randevunun başlangıç saatinden başlar,
    /// her satır süresi ve tamponu kadar ilerler.</summary>
    public static List<NormKalem> RandevuKalemleri(Uygulama app, Kayit r, IEnumerable<Kayit> kalemler)
    {
        int salonBas = SalonSaatleri(app).Bas;
        // The chain starts at the appointment's start time, or at salon opening when that cannot
        // be read.
        int cursor = Dk(r["baslangic_saati"]) ?? salonBas;
        List<NormKalem> norm = [];
        foreach (Kayit k0 in kalemler)
        {
            Kayit k = k0.Kopya();
            Kayit? h = Satir(app, "hizmet", k["hizmet_id"]);
            int sure = (int)k.Tam("sure_dk");
            // Duration comes from the line when positive, else from the service, else 30 minutes;
            // a service duration of 0 also becomes 30.
            if (sure <= 0)
            {
                sure = h is null || h["sure_dk"] is null ? 30 : (int)h.Tam("sure_dk");
                if (sure == 0) sure = 30;
            }
            // An empty line price takes the service price, or 0 without a service; an entered
            // price, 0 included, is kept.
            decimal fiyat = Cevir.NullVeyaBos(k["fiyat"]) ? h?.Ondalik("fiyat") ?? 0m : k.Ondalik("fiyat");
            long tampon = h?.Tam("tampon_dk") ?? 0L;
            k["baslangic"] = SaatYaz(cursor); k["sure_dk"] = (long)sure; k["tampon_dk"] = tampon;
            k["fiyat"] = Yuvarla(fiyat);
            norm.Add(new NormKalem(k, h));
            // The next line starts after this one's duration and buffer. Starting at 10:00 with a
            // 45-minute service plus 15 minutes buffer and then a 30-minute one, the lines start
            // at 10:00 and 11:00.
            cursor += sure + (int)tampon;
        }
        return norm;
    }

    /// <summary>Randevunun tarih, saat, personel, hizmet ve süre imzası; değişince çakışma kontrolü çalışır.</summary>
    public static string RandevuImza(Kayit r, IEnumerable<NormKalem> norm)
        => r.Metin("tarih") + "|" + r.Metin("baslangic_saati") + "|" + string.Join(";", norm.Select(k => k.K.Tam("personel_id").ToString(Inv) + "," + k.K.Tam("hizmet_id").ToString(Inv) + "," + k.SureDk.ToString(Inv)));

    /// <summary>Kapora kararı: kapora gerektiren hizmet varsa, müşterinin gelmeme sayısı eşiğe
    /// ulaştıysa ya da kara listedeyse; tutar hizmet kaporaları ile toplamın salon oranından (varsayılan
    /// %20) büyüğü, tam paraya yuvarlanır.</summary>
    public static decimal KaporaHesapla(Uygulama app, IEnumerable<NormKalem> norm, decimal toplam, Kayit? musteri)
    {
        // A deposit is needed when any service requires one, when the customer's no-show count has
        // reached noshow_kapora_esigi (2 when unset; 0 turns this test off), or when the customer
        // is blacklisted.
        bool gerekir = false;
        decimal gerekenToplam = 0m;
        foreach (NormKalem n in norm)
        {
            Kayit? h = n.Hizmet;
            if (h is not null && h.Tam("kapora_gerekli") == 1)
            {
                gerekir = true;
                gerekenToplam += h.Ondalik("kapora_tutari");
            }
        }
        long esik = app.SektorAyarTam("noshow_kapora_esigi", 2L);
        if (musteri is not null && ((esik > 0 && musteri.Tam("no_show_sayisi") >= esik) || musteri.Tam("kara_liste") == 1))
            gerekir = true;
        if (!gerekir) return 0m;
        // The amount is the larger of the services' own deposits and the percentage of the total,
        // rounded up to a whole amount. Service deposits of 100 on a total of 1234.50 at 20% give
        // max(100, 246.90), then 247.
        return Math.Ceiling(Math.Max(gerekenToplam, toplam * app.SektorAyarOndalik("kapora_orani", 20m) / 100m)); // tam paraya yuvarla
    }

    /// <summary>
    /// Checks a staff card before saving: shift, break and leave may not end before they start, and
    /// one program user can be linked to only one staff card.
    /// </summary>
    public static Kayit PersonelOnce(Kayit p, Kayit? eski, Uygulama app)
    {
        int? bas = Dk(p["mesai_baslangic"]), bit = Dk(p["mesai_bitis"]);
        if (bas is not null && bit is not null && bit < bas) throw new Hata("Mesai bitişi başlangıçtan önce olamaz.");
        int? mb = Dk(p["mola_baslangic"]), me = Dk(p["mola_bitis"]);
        if (mb is not null && me is not null && me < mb) throw new Hata("Mola bitişi başlangıçtan önce olamaz.");
        if (!p.Bos("izin_baslangic") && !p.Bos("izin_bitis") && string.CompareOrdinal(p.Metin("izin_bitis"), p.Metin("izin_baslangic")) < 0)
            throw new Hata("İzin bitişi başlangıçtan önce olamaz.");
        // Counts other cards with the same kullanici_id; eski?.Id ?? 0 excludes the card itself
        // when editing.
        if (!p.Bos("kullanici_id") && app.Db.DegerTam("SELECT COUNT(*) FROM `personel` WHERE `kullanici_id` = ? AND `id` <> ?", p.Tam("kullanici_id"), eski?.Id ?? 0L) > 0)
            throw new Hata("Bu program kullanıcısı başka bir personel kartına bağlı.");
        return p;
    }

    // === FORM / RENK KARARLARI ==================================================================

    public static string PersonelBugun(Uygulama app, Kayit p)
        => IlkBuyuk(PersonelGunDurumu(app, p, Tr.Bugun()) ?? "Çalışıyor");

    /// <summary>Personel rengi: pasif → gri; aktif, hijyen belgesi yok ve resepsiyon değilse → sarı.</summary>
    public static string? PersonelRengi(Kayit k) => k.Bool("aktif")
        ? (!k.Bos("hijyen_belge_no") || k.Metin("unvan") == "resepsiyon") ? null : "sari"
        : "gri";

    /// <summary>Yeni randevu için başlangıç saati: şimdiki saatin sonraki 15 dakikalık dilimi.</summary>
    public static Kayit RandevuFormOnce(Kayit r, Uygulama app, long? id)
    {
        if (id is > 0) return r;
        // Existing appointments are left alone. A new form without a start time gets the real
        // clock rounded up to the next quarter hour: 613 minutes (10:13) gives 615, shown as
        // 10:15, while an exact 10:15 stays.
        if (!r.ContainsKey("baslangic_saati")) r["baslangic_saati"] = SaatYaz((int)(Math.Ceiling(GercekDk() / 15.0) * 15));
        return r;
    }

    /// <summary>
    /// Row colour by status: gelmedi red, iptal grey, talep blue, islemde yellow, tamamlandi green;
    /// every other status, onayli and geldi included, gets none.
    /// </summary>
    public static string? RandevuRengi(Kayit k) => k.Metin("durum") switch
    { "gelmedi" => "kirmizi", "iptal" => "gri", "talep" => "mavi", "islemde" => "sari", "tamamlandi" => "yesil", _ => null };

    public static decimal SeansBasi(Kayit k)
    {
        // Gift sessions count toward the per-session price: 1000 for 8 sessions plus 2 gifts gives
        // 100. With no sessions the result is 0.
        long n = k.Tam("seans_sayisi") + k.Tam("hediye_seans");
        return n > 0 ? Yuvarla(k.Ondalik("fiyat") / n) : 0m;
    }

    /// <summary>
    /// Checks are ordered: expired is red, finished or refunded grey, and any other package with a
    /// positive kalan_borc yellow.
    /// </summary>
    public static string? PaketRengi(Kayit k) => k.Metin("durum") == "suresi_doldu" ? "kirmizi"
        : k.Metin("durum") is "bitti" or "iade" ? "gri" : k.Ondalik("kalan_borc") > 0 ? "sari" : null;

    public static void SeansSilOnce(Kayit s, Uygulama app)
    {
        // Only a session whose linked bill still exists is protected; an adisyon_id pointing at no
        // row does not block deletion.
        if (!s.Bos("adisyon_id") && Satir(app, "adisyon", s["adisyon_id"]) is not null)
            throw new Hata("Bu seans bir adisyonla düşüldü; silmek yerine yönetici adisyonu iptal edebilir.");
    }

    /// <summary>Yeni seans formu: personel rolünde kendi kartı, cihaz olarak son kullanılan cihaz seçilir.</summary>
    public static Kayit SeansFormOnce(Kayit s, Uygulama app, long? id)
    {
        // For a new record entered by a personel-role user, the first linked staff card is
        // preselected.
        if ((id is null or 0) && s.Bos("personel_id") && PersonelRolu(app))
        {
            List<long> benim = BenimPersonellerim(app);
            s["personel_id"] = benim.Count > 0 ? benim[0] : null;
        }
        if ((id is null or 0) && s.Bos("cihaz_id"))
        {
            // Default device: the one on the most recently inserted session row that has a device.
            long son = app.Db.DegerTam("SELECT `cihaz_id` FROM `paket_seans` WHERE `cihaz_id` IS NOT NULL ORDER BY `id` DESC LIMIT 1");
            s["cihaz_id"] = son > 0 ? son : null;
        }
        return s;
    }

    /// <summary>Hizmet kartı: yama testi ve cilt analizi özel nitelikli veri rızası, önce–sonra
    /// fotoğrafı fotoğraf rızası ister; personel rolünde kendi kartı seçilir.</summary>
    public static Kayit HizmetKartiOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        Kayit? m = Satir(app, "musteri", k["musteri_id"]);
        // Patch tests and skin analyses need the customer's ozel_veri_riza, and before/after
        // photos need foto_riza. When the customer cannot be found, neither check runs.
        if (m is not null && k.Metin("tur") is "yama_testi" or "cilt_analizi" && !m.Bool("ozel_veri_riza"))
            throw new Hata("Yama testi ve cilt analizi sağlık niteliğinde özel nitelikli veridir; önce müşteri kartında özel nitelikli veri rızasını kaydedin.");
        if (m is not null && (!k.Bos("foto_once") || !k.Bos("foto_sonra")) && !m.Bool("foto_riza"))
            throw new Hata("Önce–sonra fotoğrafı için müşterinin fotoğraf rızası gerekir (müşteri kartı › KVKK izinleri).");
        if (k.Bos("personel_id") && PersonelRolu(app))
        {
            List<long> benim = BenimPersonellerim(app);
            k["personel_id"] = benim.Count > 0 ? benim[0] : null;
        }
        return k;
    }

    /// <summary>Ürün marjı: KDV hariç satış fiyatına göre yüzde.</summary>
    public static decimal UrunMarji(Kayit k)
    {
        decimal satis = k.Ondalik("satis_fiyati");
        if (satis <= 0m) return 0m;
        // Margin on the net selling price: 120 at 20% VAT is 100 net, and a purchase price of 60
        // gives (100 − 60) / 100 × 100 = 40.0, rounded to one decimal. A zero or negative selling
        // price gives 0.
        decimal kdvHaric = satis / (1m + k.Ondalik("kdv_orani") / 100m);
        return kdvHaric == 0 ? 0m : Yuvarla((kdvHaric - k.Ondalik("alis_fiyati")) / kdvHaric * 100m, 1);
    }

    public static Kayit UrunOnce(Kayit u, Kayit? eski)
    {
        // A new product starts with zero stock and no last purchase date; StokYenile recomputes
        // both from stock movements afterwards.
        if (eski is null) { u["stok_miktari"] = 0m; u["son_alis_tarihi"] = null; }
        return u;
    }

    public static void StokSilOnce(Kayit s, Uygulama app)
    {
        // Only an exit whose linked bill still exists is protected; deleting it would let stock
        // drift from the bill that sold the product.
        if (!s.Bos("adisyon_id") && Satir(app, "adisyon", s["adisyon_id"]) is not null)
            throw new Hata("Adisyondan gelen satış çıkışı silinemez; yönetici adisyonu iptal edebilir.");
    }

    /// <summary>Ürün rengi: pasif → gri; stok kritik stokta ya da altında → kırmızı.</summary>
    public static string? UrunRengi(Kayit k) => k.Bool("aktif")
        ? (k.Ondalik("stok_miktari") <= k.Ondalik("kritik_stok") ? "kirmizi" : null)
        : "gri";

    /// <summary>Kasa hareketi silinince bağlı paketin ödeme bilgisi yenilenir.</summary>
    public static void KasaSilSonra(Kayit k, Uygulama app)
    {
        // A deleted cash row linked to a package changes what that package has been paid, so its
        // figures are rebuilt.
        if (!k.Bos("musteri_paket_id")) PaketYenile(app, k.Tam("musteri_paket_id"));
    }
    /// <summary>Kasa hareketi kaydedilince yeni ve eski bağlı paket yenilenir.</summary>
    public static void KasaSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Rebuilds both the package linked now and the one linked before; Distinct avoids a double
        // rebuild when they are the same, and 0 means no link.
        foreach (long pid in new[] { k.Tam("musteri_paket_id"), eski?.Tam("musteri_paket_id") ?? 0L }.Where(x => x != 0L).Distinct())
            PaketYenile(app, pid);
    }
    public static void GunsonuSilOnce(Kayit g)
    {
        // Only a day sheet still in acik status can be deleted.
        if (g.Metin("durum") != "acik") throw new Hata("Kapanmış gün sonu silinemez; yönetici «Açık» durumuna alabilir.");
    }
    /// <summary>
    /// Red when the count difference exceeds kasa_fark_esigi (50 when unset), otherwise yellow
    /// while the day is still open.
    /// </summary>
    public static string? GunsonuRengi(Kayit k, Uygulama app)
        => Math.Abs(k.Ondalik("fark")) > app.SektorAyarOndalik("kasa_fark_esigi", 50m) ? "kirmizi"
            : k.Metin("durum") == "acik" ? "sari" : null;
    public static void HakedisSilOnce(Kayit h)
    {
        // A paid commission sheet has a cash row from HakedisSonra, so deleting the sheet is
        // refused.
        if (h.Metin("durum") == "odendi") throw new Hata("Ödenmiş hakediş silinemez.");
    }
    /// <summary>
    /// Under 10% of head life left is red, under 25% yellow.
    /// </summary>
    public static string? CihazRengi(Kayit k) => k.Ondalik("baslik_kalan_yuzde") < 10 ? "kirmizi" : k.Ondalik("baslik_kalan_yuzde") < 25 ? "sari" : null;


    // === GÜNLÜK KASA / GÜN SONU =================================================================

    public static bool GunKapaliMi(Uygulama app, string tarih)
        => app.Db.DegerTam("SELECT COUNT(*) FROM `gun_sonu` WHERE `tarih` = ? AND `durum` IN ('kapandi','onaylandi')", tarih.Length >= 10 ? tarih[..10] : tarih) > 0;

    /// <summary>
    /// Falls back to the raw code, so an unknown category still shows something.
    /// </summary>
    public static string KasaKategoriAdi(string kategori)
        => KasaGiris.TryGetValue(kategori, out string? a) ? a : KasaCikis.TryGetValue(kategori, out string? b) ? b : kategori;

    /// <summary>
    /// Pre-save rules for a cash movement. Direction and in/out amounts follow from the category,
    /// and system categories are limited to rows that carry their source link. It checks the
    /// customer, staff and package links, refuses dates on closed days (both the new date and the
    /// stored one), and warns when a collection exceeds the customer's balance.
    /// </summary>
    public static Kayit KasaOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        string kategori = k.Metin("kategori");
        // Direction comes only from the category; the rounded amount goes to giren or cikan and
        // the other side is 0. Example: kira 1500 gives yon cikis, giren 0, cikan 1500.
        k["yon"] = KasaCikis.ContainsKey(kategori) ? "cikis" : "giris";
        decimal tutar = Yuvarla(k.Ondalik("tutar"));
        k["giren"] = k.Metin("yon") == "giris" ? tutar : 0m;
        k["cikan"] = k.Metin("yon") == "cikis" ? tutar : 0m;

        bool sistem = KasaSistem.Contains(kategori);
        // New rows: a system category must carry its source link, while any other category has all
        // three source links cleared so a manual row cannot pose as a bill, deposit or payout row.
        if (eski is null)
        {
            if (sistem)
            {
                // The source link depends on the category: a bill for collections and tips, an
                // appointment for deposits, burned deposits and deposit refunds, and a commission
                // sheet for payouts.
                string bagAlan = kategori switch { "adisyon_tahsilat" or "bahsis" => "adisyon_id", "kapora" or "yanan_kapora" or "kapora_iade" => "randevu_id", _ => "prim_hakedis_id" };
                if (k.Bos(bagAlan))
                    throw new Hata("«" + KasaKategoriAdi(kategori) + "» hareketleri otomatik oluşur (adisyon, randevu kaporası ya da prim hakedişinden). Elle giriş için başka bir kategori seçin.");
            }
            else { k["adisyon_id"] = null; k["randevu_id"] = null; k["prim_hakedis_id"] = null; }
        }
        else if (KasaSistem.Contains(eski.Metin("kategori")))
        {
            // Existing system rows may change only fields outside category, amount, method and
            // time, such as the description.
            foreach (string alan in new[] { "kategori", "tutar", "odeme_yontemi", "tarih_saat" })
                if (Farkli(k[alan], eski[alan])) throw new Hata("Otomatik oluşan kasa hareketi elle değiştirilemez; kaynağından (adisyon, randevu, hakediş) düzeltin.");
        }

        if (kategori == "acik_hesap_tahsilat" && k.Bos("musteri_id")) throw new Hata("Açık hesap tahsilatı için müşteri seçin.");
        if (kategori is "personel_avans" or "personel_maas" && k.Bos("personel_id")) throw new Hata("Avans / maaş ödemesi için personel seçin.");
        // Only account collections may point at a customer package, and that package must belong
        // to the same customer.
        if (kategori != "acik_hesap_tahsilat") k["musteri_paket_id"] = null;
        else if (!k.Bos("musteri_paket_id"))
        {
            Kayit? mp = Satir(app, "musteri_paket", k["musteri_paket_id"]);
            if (mp is null || mp.Tam("musteri_id") != k.Tam("musteri_id")) throw new Hata("Seçilen paket bu müşteriye ait değil.");
        }

        // Ne eski ne yeni tarih kapanmış bir güne düşebilir
        foreach (string g in new[] { GunKismi(k.Metin("tarih_saat")), eski is not null ? GunKismi(eski.Metin("tarih_saat")) : string.Empty }.Where(x => x.Length > 0).Distinct())
            if (GunKapaliMi(app, g)) throw new Hata(Tr.TarihBicim(g) + " gününün kasası kapatılmış; kapanmış günün hareketleri değiştirilemez. Yönetici gün sonunu yeniden açabilir.");

        // Bakiyeyi aşan tahsilat uyarı verir
        if (eski is null && kategori == "acik_hesap_tahsilat" && !k.Bos("musteri_id"))
        {
            // Only new collections are checked, and the excess is a warning, not an error: balance
            // 300 and a collection of 350 warn, and the 0.009 slack ignores rounding differences.
            decimal bakiye = MusteriBakiye(app, k.Tam("musteri_id"));
            if (tutar > bakiye + 0.009m)
                app.Bildir("uyari", "Tahsilat (" + Tr.ParaBicim(tutar) + ") müşterinin açık hesap bakiyesini (" + Tr.ParaBicim(bakiye) + ") aşıyor; fazlası alacak olarak kalır.");
        }
        return k;
    }

    /// <summary>
    /// Date part of a timestamp, or the whole string when shorter than 10 characters.
    /// </summary>
    private static string GunKismi(string zaman) => zaman.Length >= 10 ? zaman[..10] : zaman;

    public static void KasaSilOnce(Kayit k, Uygulama app)
    {
        // System rows can never be deleted here; manual rows cannot be deleted once their day is
        // closed.
        if (KasaSistem.Contains(k.Metin("kategori")))
            throw new Hata("Otomatik oluşan kasa hareketi silinemez; kaynağından (adisyon iptali, randevu, hakediş) düzeltin.");
        if (GunKapaliMi(app, k.Metin("tarih_saat"))) throw new Hata(Tr.TarihBicim(k["tarih_saat"]) + " gününün kasası kapatılmış; hareket silinemez.");
    }

    /// <summary>Günün kasa hareketlerinden özet: yönteme göre tahsilat/gider, bahşiş, kategoriler,
    /// adisyon ve müşteri sayısı, önceki günden devreden nakit.</summary>
    public static GunOzeti GunOzetiHesapla(Uygulama app, string tarih)
    {
        Db db = app.Db;
        GunOzeti o = new();
        // The day is the range 00:00:00 to 23:59:59 compared as text on tarih_saat, so timestamps
        // must use the yyyy-MM-dd HH:mm:ss layout to fall inside it.
        string bas = tarih + " 00:00:00", bit = tarih + " 23:59:59";
        foreach (Kayit g in db.Satirlar("SELECT `yon`, `odeme_yontemi`, `kategori`, COALESCE(SUM(`tutar`),0) AS t, COUNT(*) AS n FROM `kasa_hareket` WHERE `tarih_saat` >= ? AND `tarih_saat` <= ? GROUP BY `yon`, `odeme_yontemi`, `kategori`", bas, bit))
        {
            // Rows with a missing or unknown method are counted as cash.
            string yontem = g.Metin("odeme_yontemi") is "nakit" or "kart" or "havale" ? g.Metin("odeme_yontemi") : "nakit";
            decimal tutar = g.Ondalik("t");
            bool cikis = g.Metin("yon") == "cikis";
            if (yontem == "kart")
            {
                if (cikis) o.KartGider += tutar; else o.KartTahsilat += tutar;
            }
            else if (yontem == "havale")
            {
                if (cikis) o.HavaleGider += tutar; else o.HavaleTahsilat += tutar;
            }
            else
            {
                if (cikis) o.NakitGider += tutar; else o.NakitTahsilat += tutar;
            }
            // Tips are also inside the method totals above; Bahsis is a breakdown of those totals,
            // not an extra amount.
            if (g.Metin("kategori") == "bahsis") o.Bahsis += tutar;
            string yon = g.Metin("yon");
            // Kategoriler is keyed first by direction and then by category, summing the groups of
            // different methods.
            if (!o.Kategoriler.TryGetValue(yon, out Dictionary<string, decimal>? kat))
                o.Kategoriler[yon] = kat = new Dictionary<string, decimal>(StringComparer.Ordinal);
            kat[g.Metin("kategori")] = (kat.TryGetValue(g.Metin("kategori"), out decimal v) ? v : 0m) + tutar;
        }
        o.AdisyonSayisi = db.DegerTam("SELECT COUNT(*) FROM `adisyon` WHERE `durum` = 'kapandi' AND `tarih_saat` >= ? AND `tarih_saat` <= ?", bas, bit);
        // Distinct customers; each anonymous bill counts once through its negated bill id.
        o.MusteriSayisi = db.DegerTam("SELECT COUNT(DISTINCT COALESCE(`musteri_id`, -`id`)) FROM `adisyon` WHERE `durum` = 'kapandi' AND `tarih_saat` >= ? AND `tarih_saat` <= ?", bas, bit);
        // Opening cash is the carried-over cash of the latest earlier day sheet, whatever that
        // sheet's status.
        o.Acilis = db.DegerOndalik("SELECT `devreden_nakit` FROM `gun_sonu` WHERE `tarih` < ? ORDER BY `tarih` DESC LIMIT 1", tarih);
        return o;
    }

    /// <summary>
    /// Pre-save rules for the day-end sheet. Only managers reopen a closed day or change an
    /// approved one. Totals are refreshed from GunOzetiHesapla unless the sheet stays approved.
    /// Closing needs a counted cash figure, and a difference beyond the threshold needs an
    /// explanation.
    /// </summary>
    public static Kayit GunsonuOnce(Kayit g, Kayit? eski, Uygulama app)
    {
        bool yonetici = app.Kimlik.Yonetici;
        string durum = g.Metin("durum"); if (durum.Length == 0) durum = "acik";
        string? eskiDurum = eski?.MetinVeyaNull("durum");
        // Reopening a closed or approved day, and moving an approved day to any other status, need
        // a manager.
        if ((eskiDurum == "kapandi" || eskiDurum == "onaylandi") && durum == "acik" && !yonetici)
            throw new Hata("Kapanmış günü yalnız yönetici yeniden açabilir.");
        if (eskiDurum == "onaylandi" && durum != "onaylandi" && !yonetici) throw new Hata("Onaylanmış gün sonunu yalnız yönetici değiştirebilir.");

        string tarih = g.Metin("tarih");
        // Without a date there is nothing to summarise, so the record is returned as it came.
        if (tarih.Length == 0) return g;
        GunOzeti o = GunOzetiHesapla(app, tarih);
        // A new sheet without opening cash takes the carried-over cash of the latest earlier day.
        if (eski is null && Cevir.NullVeyaBos(g["acilis_nakit"])) g["acilis_nakit"] = o.Acilis;
        // Onaylı kalan günün özet alanları yeniden hesaplanmaz
        if (eskiDurum != "onaylandi" || durum != "onaylandi")
        {
            // These totals are overwritten on every save except when an approved sheet stays
            // approved, which freezes the approved figures.
            g["nakit_tahsilat"] = Yuvarla(o.NakitTahsilat); g["kart_tahsilat"] = Yuvarla(o.KartTahsilat); g["havale_tahsilat"] = Yuvarla(o.HavaleTahsilat);
            g["nakit_gider"] = Yuvarla(o.NakitGider); g["bahsis_toplam"] = Yuvarla(o.Bahsis);
            g["adisyon_sayisi"] = o.AdisyonSayisi; g["musteri_sayisi"] = o.MusteriSayisi;
        }
        long? oturum = app.Kimlik.KullaniciId is > 0 ? app.Kimlik.KullaniciId : null;
        if (durum != "acik")
        {
            if (Cevir.NullVeyaBos(g["sayilan_nakit"])) throw new Hata("Günü kapatmak için kasada sayılan nakit tutarını girin.");
            // Expected cash is opening plus cash collected minus cash spent: 500 + 2000 − 300 =
            // 2200, so 2150 counted gives −50. At the default threshold of 50 that needs no
            // explanation, while −50.01 does.
            decimal fark = g.Ondalik("sayilan_nakit") - (g.Ondalik("acilis_nakit") + g.Ondalik("nakit_tahsilat") - g.Ondalik("nakit_gider"));
            decimal esik = app.SektorAyarOndalik("kasa_fark_esigi", 50m);
            if (Math.Abs(fark) > esik + 0.009m && g.Metin("aciklama").Trim().Length == 0)
                throw new Hata("Kasa farkı " + Tr.ParaBicim(fark) + " eşiği (" + Tr.ParaBicim(esik) + ") aşıyor; farkın açıklamasını yazın.");
            // The bank deposit comes out of the counted cash, so it cannot exceed it.
            if (g.Ondalik("bankaya_yatan") > g.Ondalik("sayilan_nakit") + 0.009m) throw new Hata("Bankaya yatan tutar sayılan nakitten büyük olamaz.");
            // kapatan records who first closed the day and is kept on later edits of a closed day;
            // onaylayan works the same way for approval, and reopening clears both.
            if (eskiDurum != "kapandi" && eskiDurum != "onaylandi") g["kapatan"] = oturum;
            if (durum == "onaylandi")
            {
                // Beyond the threshold only a manager may approve; others must leave the day as
                // kapandi.
                if (Math.Abs(fark) > esik + 0.009m && !yonetici)
                    throw new Hata("Kasa farkı (" + Tr.ParaBicim(fark) + ") eşiği (" + Tr.ParaBicim(esik) + ") aştığı için onayı yönetici verir. Günü «Kapandı» olarak kaydedin.");
                if (eskiDurum != "onaylandi") g["onaylayan"] = oturum;
            }
        }
        else { g["kapatan"] = null; g["onaylayan"] = null; }
        g["durum"] = durum;
        return g;
    }

    // === PRİM / HAKEDİŞ =========================================================================

    /// <summary>Personel primi dönem hesabı: kapanmış adisyon kalemlerinde uygulayan ve yardımcı
    /// payına göre ciro ve prim; bahşiş ve avans ayrı toplanır.</summary>
    public static PrimSonucu PrimHesapla(Uygulama app, long personelId, string bas, string bit)
    {
        // Collects a staff member's commission for a period from closed bill lines where the
        // person is main or assistant staff. Turnover is the net amount split by the assistant
        // share, and commission is the amount AdisyonSatir stored on the line, not a fresh
        // calculation.
        Db db = app.Db;
        PrimSonucu o = new();
        // Inclusive day range compared as text on tarih_saat, like GunOzetiHesapla.
        string basZamani = bas + " 00:00:00", bitZamani = bit + " 23:59:59";
        var satirlar = db.Satirlar(
            "SELECT k.*, a.`tarih_saat`, a.`adisyon_no`, a.`musteri_id` FROM `adisyon_kalem` k " +
            "JOIN `adisyon` a ON a.`id` = k.`adisyon_id` WHERE a.`durum` = 'kapandi' " +
            "AND a.`tarih_saat` >= ? AND a.`tarih_saat` <= ? AND (k.`personel_id` = ? OR k.`personel2_id` = ?) " +
            "ORDER BY a.`tarih_saat`", basZamani, bitZamani, personelId, personelId);
        HashSet<long> adisyonlar = [];
        decimal hizmetCiro = 0m, urunCiro = 0m, paketCiro = 0m, hizmetPrim = 0m, urunPrim = 0m, paketPrim = 0m, yardimciPrim = 0m;
        foreach (Kayit k in satirlar)
        {
            // Assistant share as a fraction, 0 when the line has no assistant.
            decimal yuzde2 = !k.Bos("personel2_id") ? k.Ondalik("personel2_pay") / 100m : 0m;
            // Adds turnover to the bucket of the line type; package sessions and any type other
            // than product and package sale count as service turnover.
            void CiroEkle(decimal x)
            {
                if (k.Metin("kalem_turu") == "urun") urunCiro += x;
                else if (k.Metin("kalem_turu") == "paket_satisi") paketCiro += x;
                else hizmetCiro += x;
            }
            decimal prim = 0m;
            string rol = string.Empty;
            if (k.Tam("personel_id") == personelId)
            {
                // As main staff the person's turnover is the net amount minus the assistant share:
                // net 225 with a 30% share gives 157.50.
                CiroEkle(k.Ondalik("kdv_haric") * (1m - yuzde2));
                if (k.Metin("kalem_turu") == "urun") urunPrim += k.Ondalik("prim_tutari");
                else if (k.Metin("kalem_turu") == "paket_satisi") paketPrim += k.Ondalik("prim_tutari");
                else hizmetPrim += k.Ondalik("prim_tutari");
                prim += k.Ondalik("prim_tutari");
                rol = "Uygulayan";
            }
            // As assistant the person's turnover is the assistant share of the net amount and the
            // commission is prim_tutari2; a line where the person holds both roles is labelled as
            // both.
            if (k.Tam("personel2_id") == personelId)
            {
                CiroEkle(k.Ondalik("kdv_haric") * yuzde2);
                yardimciPrim += k.Ondalik("prim_tutari2");
                prim += k.Ondalik("prim_tutari2");
                rol = rol.Length > 0 ? "Uygulayan + yardımcı" : "Yardımcı (%" + Tr.SayiKisa(k["personel2_pay"], 4) + ")";
            }
            string kalemTur = k.Metin("kalem_turu");
            // Service and package-session lines count as treatments; product and package sales do
            // not.
            if (kalemTur == "hizmet" || kalemTur == "paket_seansi") o.Uygulama++;
            adisyonlar.Add(k.Tam("adisyon_id"));
            o.Satirlar.Add(new PrimSatiri(k.Metin("tarih_saat"), k.Metin("adisyon_no"), k.Tam("adisyon_id"), kalemTur,
                k.Tam("hizmet_id"), k.Tam("urun_id"), k.Tam("paket_tanim_id"), k.Ondalik("kdv_haric"), rol, prim));
        }
        // MusteriSayisi counts distinct bills, not distinct customers.
        o.MusteriSayisi = adisyonlar.Count;
        o.HizmetCirosu = Yuvarla(hizmetCiro); o.UrunCirosu = Yuvarla(urunCiro); o.PaketCirosu = Yuvarla(paketCiro);
        o.HizmetPrimi = Yuvarla(hizmetPrim); o.UrunPrimi = Yuvarla(urunPrim); o.PaketPrimi = Yuvarla(paketPrim);
        o.YardimciPrimi = Yuvarla(yardimciPrim);
        // Tips and advances are summed over the same period but kept out of PrimToplam.
        o.BahsisToplami = Yuvarla(db.DegerOndalik("SELECT COALESCE(SUM(`bahsis`),0) FROM `adisyon` WHERE `durum` = 'kapandi' AND `bahsis_personel_id` = ? AND `tarih_saat` >= ? AND `tarih_saat` <= ?", personelId, basZamani, bitZamani));
        o.AvansKesinti = Yuvarla(db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `kasa_hareket` WHERE `kategori` = 'personel_avans' AND `personel_id` = ? AND `tarih_saat` >= ? AND `tarih_saat` <= ?", personelId, basZamani, bitZamani));
        // The total is the sum of the already rounded parts, so it always equals what the sheet
        // shows line by line.
        o.PrimToplam = Yuvarla(o.HizmetPrimi + o.UrunPrimi + o.PaketPrimi + o.YardimciPrimi);
        return o;
    }

    public static string PrimSatirAdi(Uygulama app, PrimSatiri k)
        => k.Tur == "urun" ? Ad(app, "urun", k.UrunId) : k.Tur == "paket_satisi" ? Ad(app, "paket_tanim", k.PaketTanimId) : Ad(app, "hizmet", k.HizmetId);

    /// <summary>
    /// Pre-save rules for a commission sheet: needs a staff member and a valid period, a paid sheet
    /// cannot go back, and no two sheets of the same person may overlap. Figures are recomputed
    /// while the sheet is new or a draft.
    /// </summary>
    public static Kayit HakedisOnce(Kayit h, Kayit? eski, Uygulama app)
    {
        Kayit p = Satir(app, "personel", h["personel_id"]) ?? throw new Hata("Personel seçin.");
        // Period dates are compared as strings.
        if (string.CompareOrdinal(h.Metin("donem_bitis"), h.Metin("donem_baslangic")) < 0) throw new Hata("Dönem bitişi başlangıçtan önce olamaz.");
        string durum = h.Metin("durum"); if (durum.Length == 0) durum = "taslak";
        // Once paid, a sheet cannot move to another status.
        if (eski is not null && eski.Metin("durum") == "odendi" && durum != "odendi") throw new Hata("Ödenmiş hakediş geri alınamaz.");
        // Aynı personelin dönemi çakışan iki hakedişi olamaz
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `prim_hakedis` WHERE `personel_id` = ? AND `donem_baslangic` <= ? AND `donem_bitis` >= ? AND `id` <> ?",
                p.Id, h.Metin("donem_bitis"), h.Metin("donem_baslangic"), eski?.Id ?? 0L) > 0)
            throw new Hata(p.Metin("ad_soyad") + " için bu dönemle çakışan bir hakediş zaten var.");
        // The overlap test above is start ≤ other end and end ≥ other start, so sheets sharing
        // even one day conflict. After the draft stage the figures stay as saved even if bills
        // change later.
        if (eski is null || durum == "taslak")
        {
            PrimSonucu o = PrimHesapla(app, p.Id, h.Metin("donem_baslangic"), h.Metin("donem_bitis"));
            h["musteri_sayisi"] = (long)o.MusteriSayisi; h["hizmet_cirosu"] = o.HizmetCirosu; h["urun_cirosu"] = o.UrunCirosu;
            h["paket_cirosu"] = o.PaketCirosu; h["hizmet_primi"] = o.HizmetPrimi; h["urun_primi"] = o.UrunPrimi;
            h["paket_primi"] = o.PaketPrimi; h["yardimci_primi"] = o.YardimciPrimi; h["bahsis_toplami"] = o.BahsisToplami;
            h["avans_kesinti"] = o.AvansKesinti;
            // The fixed salary is taken from the staff card only on creation and only when none
            // was entered.
            if (eski is null && Cevir.NullVeyaBos(h["sabit_maas"])) h["sabit_maas"] = p.Ondalik("sabit_maas");
        }
        if (durum == "odendi" && h.Bos("odeme_tarihi")) h["odeme_tarihi"] = Bugun();
        h["durum"] = durum;
        return h;
    }

    /// <summary>Ödenen net tutar kasaya aktarılır (aynı hakedişten ikinci hareket yazılmaz).</summary>
    public static void HakedisSonra(Kayit h, Kayit? eski, Uygulama app)
    {
        // The payout is written only on the transition into odendi with a positive odenecek.
        if (h.Metin("durum") != "odendi" || (eski is not null && eski.Metin("durum") == "odendi") || h.Ondalik("odenecek") <= 0m) return;
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `kasa_hareket` WHERE `prim_hakedis_id` = ? AND `kategori` = 'prim_odemesi'", h.Id) > 0) return;
        // A second save cannot add another payout, since an existing prim_odemesi row for the
        // sheet stops the method first. Today's payment uses the current time; any other day is
        // stamped 18:00:00.
        string tarih = DoluMu(h["odeme_tarihi"]) ?? Bugun();
        string saat = tarih == Bugun() ? Zaman()[11..] : "18:00:00";
        app.Kaydet("kasa_hareket", new Kayit
        {
            ["tarih_saat"] = tarih + " " + saat, ["kategori"] = "prim_odemesi", ["tutar"] = h.Ondalik("odenecek"),
            ["odeme_yontemi"] = DoluMu(h["odeme_yontemi"]) ?? "havale", ["personel_id"] = h.Tam("personel_id"),
            ["prim_hakedis_id"] = h.Id, ["aciklama"] = h.Metin("hakedis_no") + " hakediş ödemesi (" + Tr.TarihBicim(h["donem_baslangic"]) + " – " + Tr.TarihBicim(h["donem_bitis"]) + ")"
        }, secenek: KaydetSecenek.SessizSecenek);
    }


    // === MESAJ ===================================================================================

    /// <summary>Varsayılan mesaj şablonları; {..} yer tutucuları mesaj anında doldurulur.</summary>
    public static readonly IReadOnlyDictionary<string, string> Sablonlar = Sozluk(
        ("randevu_onayi", "Merhaba {ad}, {tarih} {saat} için {hizmet} randevunuz {personel} ile oluşturuldu.{kapora} Değişiklik için bu mesajı yanıtlayabilirsiniz. {salon} {konum}"),
        ("hatirlatma_24s", "Merhaba {ad}, yarın saat {saat}'te {personel} ile {hizmet} randevunuz var. Gelemeyecekseniz lütfen en az {iptal_saat} saat önce haber verin. {salon}"),
        ("hatirlatma_2s", "Merhaba {ad}, bugün saat {saat}'teki {hizmet} randevunuzu hatırlatırız. Görüşmek üzere! {salon} {konum}"),
        ("sira_cagrisi", "Merhaba {ad}, sıranız yaklaştı (yaklaşık {dakika} dk). {sira_no} numaralı sıra için salona gelebilirsiniz. {salon}"),
        ("tesekkur", "Bizi tercih ettiğiniz için teşekkürler {ad}! Deneyiminizi Google üzerinden değerlendirirseniz çok seviniriz. {salon}"),
        ("dogum_gunu", "Doğum gününüz kutlu olsun {ad}! Bu ay yapacağınız işlemlerde size özel sürprizimiz var. {salon}"),
        ("geri_kazanim", "Merhaba {ad}, sizi özledik! Son {hizmet} işleminizin üzerinden {gun} gün geçti. Size uygun bir saat ayarlayalım mı? {salon}"),
        ("paket_seans", "Merhaba {ad}, {paket} paketinizin sonraki seans zamanı geldi (kalan {kalan_seans} seans). Randevu için bu mesajı yanıtlayabilirsiniz. {salon}"),
        ("paket_bitiyor", "Merhaba {ad}, {paket} paketinizde {kalan_seans} seans kaldı, son kullanım {son_tarih}. Yenileme avantajları için bize yazın. {salon}"),
        ("kampanya", "Merhaba {ad}, {kampanya} {salon}"));

    /// <summary>Ticari ileti onayı gerektiren mesaj türleri.</summary>
    public static readonly string[] TicariTurler = ["dogum_gunu", "geri_kazanim", "kampanya", "paket_bitiyor"];

    public static readonly IReadOnlyDictionary<string, string> HizliKanallar = Sozluk(
        ("telefon", "Telefon"), ("whatsapp", "WhatsApp"), ("instagram", "Instagram DM"),
        ("google", "Google"), ("online", "Online talep"), ("salonda", "Salonda"));

    /// <summary>
    /// Labels for the mesaj_turu codes; the keys match those of Sablonlar.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> MesajTuru = Sozluk(
        ("randevu_onayi", "Randevu onayı"), ("hatirlatma_24s", "Hatırlatma (24 saat)"),
        ("hatirlatma_2s", "Hatırlatma (2 saat)"), ("sira_cagrisi", "Sıra çağrısı"),
        ("tesekkur", "Teşekkür / yorum isteği"), ("dogum_gunu", "Doğum günü"),
        ("geri_kazanim", "Geri kazanım"), ("paket_seans", "Paket seans zamanı"),
        ("paket_bitiyor", "Paket bitiyor"), ("kampanya", "Kampanya"));

    /// <summary>Mesaj metni: ayardaki özel şablon (yoksa varsayılan) yer tutucuları doldurur.</summary>
    public static string MesajMetni(Uygulama app, string tur, IReadOnlyDictionary<string, string>? degiskenler)
    {
        // A custom template in sablon_<tur> wins over the built-in one; a blank setting falls back
        // to the built-in text, and a type with neither gives just "{ad}".
        string varsayilan = Sablonlar.TryGetValue(tur, out string? v) ? v : string.Empty;
        string sablon = app.SektorAyarMetin("sablon_" + tur, varsayilan).Trim();
        if (sablon.Length == 0) sablon = varsayilan.Length > 0 ? varsayilan : "{ad}";
        // Caller values win, because the defaults below are added with TryAdd only for missing
        // keys.
        Dictionary<string, string> d = new(degiskenler ?? new Dictionary<string, string>(), StringComparer.Ordinal);
        d.TryAdd("salon", app.Ayar("firma_adi", "Salonumuz") ?? "Salonumuz");
        d.TryAdd("konum", app.SektorAyarMetin("konum_baglantisi", string.Empty));
        d.TryAdd("iptal_saat", app.SektorAyarTam("ucretsiz_iptal_saat", 24).ToString(Inv));
        d.TryAdd("kapora", string.Empty);
        // Unknown placeholders become empty text. Then runs of spaces collapse and the ends are
        // trimmed, so "{ad} {x} {salon}" without x leaves the name and salon one space apart.
        string metin = YerTutucuDeseni.Replace(sablon, m => d.TryGetValue(m.Value[1..^1], out string? x) ? x : string.Empty);
        return CokBoslukDeseni.Replace(metin, " ").Trim();
    }

    /// <summary>Hazır metinli WhatsApp bağlantısı; numara geçersizse null.</summary>
    public static string? WaBaglanti(string? tel, string metin)
    {
        // A number whose international form has fewer than 11 characters gives no link.
        string no = Tr.TelefonUluslararasi(tel ?? string.Empty);
        // The message text is escaped with Uri.EscapeDataString so spaces and Turkish letters
        // survive in the query string.
        return no.Length < 11 ? null : "https://wa.me/" + no + "?text=" + Uri.EscapeDataString(metin);
    }

    public static Dictionary<string, string> RandevuDegiskenleri(Uygulama app, Kayit r)
    {
        // Service names are joined with " + " and staff names, without repeats, with commas; empty
        // names are dropped.
        List<Kayit> kalemler = app.Kalemler("randevu", r.Id);
        string hizmetler = string.Join(" + ", kalemler.Select(k => Ad(app, "hizmet", k["hizmet_id"])).Where(s => s.Length > 0));
        string personeller = string.Join(", ", kalemler.Select(k => Ad(app, "personel", k["personel_id"], "ad_soyad")).Where(s => s.Length > 0).Distinct());
        Kayit? m = Satir(app, "musteri", r["musteri_id"]);
        string kapora = string.Empty;
        // The deposit sentence appears only while a deposit is awaited, with the salon's IBAN in
        // groups of four when set and the free cancellation window (24 hours when unset).
        if (r.Metin("kapora_durumu") == "bekleniyor" && r.Ondalik("kapora_tutari") > 0)
        {
            string iban = app.Ayar("firma_iban", string.Empty) ?? string.Empty;
            kapora = " Randevunuzu kesinleştirmek için " + Tr.ParaBicim(r["kapora_tutari"]) + " kapora" + (iban.Length > 0 ? " (IBAN: " + IbanGrupla(iban) + ")" : string.Empty)
                + " rica ederiz; " + app.SektorAyarTam("ucretsiz_iptal_saat", 24).ToString(Inv) + " saatten kısa sürede yapılan iptallerde kapora iade edilmez.";
        }
        // ad is the first word of the linked customer's name, or of musteri_adi for appointments
        // without a customer card.
        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["ad"] = IlkAd(m?.Metin("ad_soyad") ?? r.Metin("musteri_adi")),
            ["tarih"] = Tr.TarihBicim(r["tarih"]),
            ["saat"] = r.Metin("baslangic_saati"),
            ["hizmet"] = hizmetler,
            ["personel"] = personeller,
            ["kapora"] = kapora,
            ["sira_no"] = r.Metin("sira_no"),
            ["dakika"] = r.Tam("tahmini_bekleme_dk").ToString(Inv)
        };
    }

    public static Dictionary<string, string> PaketDegiskenleri(Uygulama app, Kayit mp)
    {
        // The first name is empty when the package's customer cannot be found.
        Kayit? m = Satir(app, "musteri", mp["musteri_id"]);
        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["ad"] = IlkAd(m?.Metin("ad_soyad")),
            ["paket"] = Ad(app, "paket_tanim", mp["paket_tanim_id"]),
            ["kalan_seans"] = mp.Tam("kalan_seans").ToString(Inv),
            ["son_tarih"] = Tr.TarihBicim(mp["son_kullanma_tarihi"])
        };
    }

    /// <summary>Mesajı kayda yazar; kayıt "gönderildi" kaldıysa WhatsApp bağlantısını, değilse null döner.</summary>
    public static string? MesajKaydet(Uygulama app, string tur, long? musteriId, string metin, MesajEk? ek = null)
    {
        // Missing extra data becomes an all-null MesajEk, so the record gets no appointment,
        // package or campaign link and durum defaults to gonderildi.
        ek ??= new MesajEk(null, null, null, null, null);
        Kayit? m = Satir(app, "musteri", musteriId);
        // The phone number comes from the extra data first, then from the customer card.
        string? telefon = ek.Telefon ?? m?.MetinVeyaNull("telefon");
        long id = app.Kaydet("mesaj_kaydi", new Kayit
        {
            ["tarih_saat"] = Zaman(), ["musteri_id"] = musteriId is > 0 ? musteriId : null,
            ["telefon"] = telefon, ["kanal"] = "whatsapp", ["mesaj_turu"] = tur, ["mesaj_metni"] = metin,
            ["durum"] = ek.Durum ?? "gonderildi", ["randevu_id"] = ek.RandevuId,
            ["musteri_paket_id"] = ek.MusteriPaketId, ["kampanya_adi"] = ek.KampanyaAdi
        }, secenek: KaydetSecenek.SessizSecenek);
        // The row is read back and a link is returned only if the stored durum is gonderildi, not
        // just the value that was passed in.
        Kayit? kayit = Satir(app, "mesaj_kaydi", id);
        return kayit is not null && kayit.Metin("durum") == "gonderildi" ? WaBaglanti(telefon, metin) : null;
    }

    /// <summary>Mesaj denetimi: ticari türler onay ve kanal izni olmadan atlanır; geçersiz numarada hata.</summary>
    public static Kayit MesajOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        string tur = k.Metin("mesaj_turu");
        // Commercial types are those in TicariTurler; the flag is recomputed on every save.
        k["ticari_mi"] = TicariTurler.Contains(tur) ? 1L : 0L;
        // A new message starts as not converted; DonusumIsle sets these fields later.
        if (eski is null) { k["donustu"] = 0L; k["donusen_randevu_id"] = null; }
        Kayit? m = Satir(app, "musteri", k["musteri_id"]);
        // An empty phone is filled from the customer card.
        if (m is not null && k.Bos("telefon")) k["telefon"] = m["telefon"];
        string durum = k.Metin("durum"); if (durum.Length == 0) durum = "gonderildi";
        if (durum == "gonderildi" || durum == "kuyrukta")
        {
            // Only messages about to go out are checked. A commercial one without a customer,
            // without ticari_ileti_onay, or on a channel missing from ileti_kanallari becomes
            // atlandi rather than failing; an empty kanal never matches.
            if (k.Tam("ticari_mi") == 1 && (m is null || m.Tam("ticari_ileti_onay") == 0 || !Liste(m["ileti_kanallari"]).Contains(k.Metin("kanal"))))
                durum = "atlandi";
            string kanal = k.MetinVeyaNull("kanal") ?? "whatsapp";
            // WhatsApp or SMS messages whose number has fewer than 11 characters in international
            // form end as hata; other channels skip the number check.
            if (durum != "atlandi" && (kanal == "whatsapp" || kanal == "sms") && Tr.TelefonUluslararasi(k.Metin("telefon")).Length < 11)
                durum = "hata";
        }
        k["durum"] = durum;
        return k;
    }

    public static void MesajSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // A sent reminder sets the appointment column of the same name to 1; other types and
        // unsent records change nothing.
        if (k.Metin("durum") != "gonderildi" || k.Bos("randevu_id")) return;
        string? isaret = k.Metin("mesaj_turu") switch { "hatirlatma_24s" => "hatirlatma_24s", "hatirlatma_2s" => "hatirlatma_2s", _ => null };
        if (isaret is not null) app.Db.Guncelle("randevu", new Kayit { [isaret] = 1L }, k.Tam("randevu_id"));
    }

    /// <summary>Doluluk: personelin çalıştığı günlerdeki mesai (mola hariç) içinde randevu süresinin oranı.
    /// `planli = false` yalnız işlemde ve tamamlanmış randevuları sayar.</summary>
    public static DolulukSonucu Doluluk(Uygulama app, Kayit p, string bas, string bit, bool planli = true)
    {
        // Walks day by day from bas to bit, at most 400 days, and adds each working day's shift
        // minus break.
        int mesai = 0;
        string s = bas;
        for (int i = 0; i < 400 && string.CompareOrdinal(s, bit) <= 0; i++, s = Tr.TarihEkle(s, 1, "day"))
            if (PersonelGunDurumu(app, p, s) is null)
            {
                Mesai m = MesaiHesapla(app, p);
                // A 09:00–20:00 shift with a 30-minute break gives 660 − 30 = 630 minutes.
                mesai += m.Bit - m.Bas - (m.MolaBas is int mb && m.MolaBit is int me ? me - mb : 0);
            }
        // planli counts confirmed and arrived appointments too; otherwise only appointments in
        // progress or completed count.
        string durumKosulu = planli ? "'onayli','geldi','islemde','tamamlandi'" : "'islemde','tamamlandi'";
        int sure = (int)app.Db.DegerTam("SELECT COALESCE(SUM(rk.`sure_dk` + COALESCE(rk.`tampon_dk`,0)),0) FROM `randevu_kalem` rk JOIN `randevu` r ON r.`id` = rk.`randevu_id` WHERE rk.`personel_id` = ? AND r.`tarih` >= ? AND r.`tarih` <= ? AND r.`durum` IN (" + durumKosulu + ")", p.Id, bas, bit);
        // Booked minutes include buffers and the ratio is capped at 100: 2205 of 3150 shift
        // minutes gives 70.0, and no shift minutes gives 0.
        return new DolulukSonucu(mesai, sure, mesai > 0 ? Math.Min(100m, Yuvarla((decimal)sure / mesai * 100m, 1)) : 0m);
    }

    /// <summary>Rapor aralığı: geçersiz tarihte varsayılan kullanılır, ters girilirse yer değiştirilir.</summary>
    public static (string Bas, string Bit) Aralik(string? basParam, string? bitParam, string bas, string bit)
    {
        // Invalid inputs use the given defaults, and a reversed pair is swapped, so an end before
        // the start still gives a valid range.
        string s = Alan.TarihCoz(basParam) ?? bas, e = Alan.TarihCoz(bitParam) ?? bit;
        return string.CompareOrdinal(e, s) < 0 ? (e, s) : (s, e);
    }

    // === PAKET =================================================================================

    /// <summary>Paketin kullanılan seans sayısı, son seans tarihi ve ödenen tutarı (peşin + açık hesap
    /// tahsilatları) yeniden hesaplanır.</summary>
    public static void PaketYenile(Uygulama app, long id)
    {
        // A package that cannot be found is left alone.
        Kayit? mp = Satir(app, "musteri_paket", id);
        if (mp is null) return;
        Db db = app.Db;
        // Sessions are counted and the last date taken from the session rows. The amount paid is
        // the up-front amount plus account collections booked to this package.
        long kullanilan = db.DegerTam("SELECT COUNT(*) FROM `paket_seans` WHERE `musteri_paket_id` = ?", id);
        string? son = db.DegerMetin("SELECT MAX(`tarih`) FROM `paket_seans` WHERE `musteri_paket_id` = ?", id);
        // Açık hesap tahsilatları ödenen tutara dahildir
        decimal tahsilat = db.DegerOndalik("SELECT COALESCE(SUM(`tutar`),0) FROM `kasa_hareket` WHERE `musteri_paket_id` = ? AND `kategori` = 'acik_hesap_tahsilat'", id);
        app.Kaydet("musteri_paket", new Kayit
        {
            ["kullanilan_seans"] = kullanilan, ["son_seans_tarihi"] = string.IsNullOrEmpty(son) ? null : son,
            ["odenen"] = Yuvarla(mp.Ondalik("pesin_odenen") + tahsilat)
        }, id, secenek: SessizDenetimsiz);
    }

    /// <summary>Paket satışı: tanımdan seans sayısı ve tutar, geçerlilik ve sonraki seans tarihi türetilir;
    /// dondurma süresi geçerliliğe eklenir, durum kalan seans ve süreden belirlenir.</summary>
    public static Kayit PaketOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Pre-save rules for a customer package: figures from the definition, freeze accounting,
        // expiry and next-session dates, status and a suggested refund. Only donduruldu and iade
        // are kept as entered; every other status is derived here.
        Kayit pt = Satir(app, "paket_tanim", k["paket_tanim_id"]) ?? throw new Hata("Paket tanımını seçin.");
        string bugun = Bugun();
        // Gift sessions count toward the total.
        long seans = pt.Tam("seans_sayisi") + pt.Tam("hediye_seans");
        if (eski is null)
        {
            // A new package starts with no used sessions and paid equal to the up-front amount,
            // takes the definition's price when none was entered, and never has a negative
            // frozen-day count.
            k["toplam_seans"] = seans;
            if (Cevir.NullVeyaBos(k["toplam_tutar"])) k["toplam_tutar"] = pt.Ondalik("fiyat");
            k["pesin_odenen"] = k.Ondalik("pesin_odenen");
            k["kullanilan_seans"] = 0L; k["son_seans_tarihi"] = null;
            k["odenen"] = k["pesin_odenen"];
            k["dondurma_tarihi"] = null; k["dondurulan_gun"] = Math.Max(0L, k.Tam("dondurulan_gun"));
            k["durum"] = "aktif";
            // Adisyon bağı yalnız o adisyonda bu paketin satış kalemi varsa kurulur
            if (!k.Bos("adisyon_id") && app.Db.DegerTam("SELECT COUNT(*) FROM `adisyon_kalem` WHERE `adisyon_id` = ? AND `kalem_turu` = 'paket_satisi' AND `paket_tanim_id` = ?", k.Tam("adisyon_id"), pt.Id) == 0) k["adisyon_id"] = null;
        }
        else if (eski.Tam("paket_tanim_id") != pt.Id)
        {
            // The definition may change only before any session is used, and the session total
            // then follows the new definition.
            if (eski.Tam("kullanilan_seans") > 0) throw new Hata("Seans kullanılmış paketin tanımı değiştirilemez.");
            k["toplam_seans"] = seans;
        }
        // Up-front payment may not exceed the package price beyond a 0.009 rounding slack.
        if (k.Ondalik("pesin_odenen") > k.Ondalik("toplam_tutar") + 0.009m) throw new Hata("Peşin ödenen tutar paket tutarını aşamaz.");

        // Dondurma: donmadan çıkışta geçen gün dondurulan güne eklenir (yönetici değilse hak kadar)
        string? eskiDurum = eski?.MetinVeyaNull("durum");
        string durum = k.Metin("durum"); if (durum.Length == 0) durum = "aktif";
        // Entering the frozen state records today as the freeze date.
        if (durum == "donduruldu" && eskiDurum != "donduruldu") k["dondurma_tarihi"] = bugun;
        if (eskiDurum == "donduruldu" && durum != "donduruldu")
        {
            // Leaving the frozen state adds the days since the freeze date; a missing date adds
            // none.
            int gecen = !eski!.Bos("dondurma_tarihi") ? Math.Max(0, Tr.GunFarki(eski["dondurma_tarihi"], bugun)) : 0;
            long hak = pt.Tam("dondurma_hakki_gun");
            long toplam = k.Tam("dondurulan_gun") + gecen;
            long eskiDon = eski.Tam("dondurulan_gun");
            // Without manager rights the total is capped at the larger of the allowance and what
            // was already recorded. Allowance 30, recorded 20 and 15 more days make 35, capped to
            // 30 with a warning, while a manager keeps 35; an allowance of 0 means no cap.
            if (hak > 0 && toplam > Math.Max(hak, eskiDon))
            {
                if (!app.Kimlik.Yonetici) { toplam = Math.Max(hak, eskiDon); app.Bildir("uyari", "Dondurma hakkı (" + hak.ToString(Inv) + " gün) doldu; fazlası paket süresine eklenmedi."); }
            }
            k["dondurulan_gun"] = toplam;
            k["dondurma_tarihi"] = null;
        }

        // Geçerlilik tarihi: satıştan + süre + dondurulan günler; seans aralığıyla sonraki seans tahmini
        int gecerlilik = (int)pt.Tam("gecerlilik_gun");
        // Expiry is the sale date plus validity plus frozen days: 180 days of validity and 10
        // frozen days put it 190 days after the sale. Validity 0 means no expiry.
        k["son_kullanma_tarihi"] = gecerlilik > 0 && !k.Bos("satis_tarihi")
            ? Tr.TarihEkle(k.Metin("satis_tarihi"), gecerlilik + (int)k.Tam("dondurulan_gun"), "day") : null;
        int aralik = (int)pt.Tam("seans_araligi_gun");
        // The next session is estimated from the last session date and the definition's interval;
        // without either it is empty.
        k["sonraki_seans_tarihi"] = !k.Bos("son_seans_tarihi") && aralik > 0
            ? Tr.TarihEkle(k.Metin("son_seans_tarihi"), aralik, "day") : null;

        // Durum: iade ve donduruldu elle girilir, gerisi türetilir
        long kalan = k.Tam("toplam_seans") - k.Tam("kullanilan_seans");
        // Derived status: no sessions left gives bitti, expiry before today gives suresi_doldu,
        // and otherwise aktif.
        if (durum != "donduruldu" && durum != "iade")
        {
            string? bitis = k.MetinVeyaNull("son_kullanma_tarihi");
            durum = kalan <= 0 ? "bitti" : !string.IsNullOrEmpty(bitis) && string.CompareOrdinal(bitis, bugun) < 0 ? "suresi_doldu" : "aktif";
        }
        if (durum == "iade" && eskiDurum != "iade" && Cevir.NullVeyaBos(k["iade_tutari"]))
        {
            // A suggested refund is made on entering iade without an amount: paid minus used
            // sessions at the service's single-session list price, never below 0. Paid 1000 with 3
            // sessions at 200 suggests 400.
            decimal seansFiyati = app.Db.DegerOndalik("SELECT `fiyat` FROM `hizmet` WHERE `id` = ?", pt.Tam("hizmet_id"));
            k["iade_tutari"] = Math.Max(0m, Yuvarla(k.Ondalik("odenen") - k.Tam("kullanilan_seans") * seansFiyati));
            app.Bildir("bilgi", "Önerilen iade tutarı " + Tr.ParaBicim(k["iade_tutari"]) + " (kullanılan seanslar tek seans liste fiyatından düşüldü). Ödemeyi kasadan «Paket iadesi» olarak yazın.");
        }
        k["durum"] = durum;
        return k;
    }

    public static void PaketSilOnce(Kayit k, Uygulama app)
    {
        // A package with used sessions or a sale bill cannot be deleted, because sessions and
        // bills point at it.
        if (k.Tam("kullanilan_seans") > 0) throw new Hata("Seans kullanılmış paket silinemez; gerekirse «İade» durumuna alın.");
        if (!k.Bos("adisyon_id")) throw new Hata("Adisyonla satılmış paket silinemez; yönetici satış adisyonunu iptal edebilir.");
    }

    /// <summary>Ertelenmiş gelir: aktif ve dondurulmuş paketlerde kalan seansların değeri.</summary>
    public static decimal ErtelenmisGelir(Uygulama app)
        => Yuvarla(app.Db.DegerOndalik("SELECT COALESCE(SUM(`kalan_seans` * `seans_degeri`),0) FROM `musteri_paket` WHERE `durum` IN ('aktif','donduruldu')"));

    /// <summary>
    /// Pre-save rules for a package session: the package is fixed once saved, and a new session
    /// needs an active, unexpired package with sessions left. It receives the next session number
    /// and a skin type copied only with the customer's special-data consent.
    /// </summary>
    public static Kayit SeansOnce(Kayit s, Kayit? eski, Uygulama app)
    {
        Kayit pk = Satir(app, "musteri_paket", s["musteri_paket_id"]) ?? throw new Hata("Müşteri paketini seçin.");
        // Moving a session to another package would leave both counters wrong, so it is refused.
        if (eski is not null && eski.Tam("musteri_paket_id") != pk.Id) throw new Hata("Seans kaydının paketi değiştirilemez; kaydı silip doğru pakete yeniden girin.");
        if (eski is null)
        {
            if (pk.Metin("durum") != "aktif") throw new Hata(pk.Metin("paket_no") + " paketi «" + app.Goster("musteri_paket", "durum", pk["durum"]) + "» durumunda; seans düşülemez.");
            if (!pk.Bos("son_kullanma_tarihi") && string.CompareOrdinal(Tr.Bugun(), pk.Metin("son_kullanma_tarihi")) > 0)
                throw new Hata(pk.Metin("paket_no") + " paketinin geçerlilik süresi " + Tr.TarihBicim(pk["son_kullanma_tarihi"]) + " tarihinde doldu. Yönetici süre uzatabilir.");
            if (pk.Tam("kalan_seans") <= 0) throw new Hata(pk.Metin("paket_no") + " paketinde kalan seans yok.");
            // Session number is the count of the package's existing sessions plus one.
            s["seans_no"] = app.Db.DegerTam("SELECT COUNT(*) FROM `paket_seans` WHERE `musteri_paket_id` = ?", pk.Id) + 1;
            // The bill link is kept only if that bill has a session line for this package.
            if (!s.Bos("adisyon_id") && app.Db.DegerTam("SELECT COUNT(*) FROM `adisyon_kalem` WHERE `adisyon_id` = ? AND `kalem_turu` = 'paket_seansi' AND `musteri_paket_id` = ?", s.Tam("adisyon_id"), pk.Id) == 0) s["adisyon_id"] = null;
            if (s.Bos("cilt_tipi"))
            {
                Kayit? m = Satir(app, "musteri", pk["musteri_id"]);
                // Skin type is copied from the customer only with ozel_veri_riza; otherwise it
                // stays empty.
                s["cilt_tipi"] = m is not null && m.Tam("ozel_veri_riza") == 1 ? DoluMu(m["cilt_tipi"]) : null;
            }
            if (s.Bos("personel_id") && PersonelRolu(app))
            {
                List<long> benim = BenimPersonellerim(app);
                s["personel_id"] = benim.Count > 0 ? benim[0] : null;
            }
        }
        return s;
    }

    /// <summary>Seans sonrası paket ve ilgili cihaz sayaçları yenilenir.</summary>
    public static void SeansSonra(Kayit s, Kayit? eski, Uygulama app)
    {
        // The package is rebuilt after every session save.
        PaketYenile(app, s.Tam("musteri_paket_id"));
        // Both the new and the previous device are rebuilt, since moving a session between devices
        // changes both totals; 0 means no device.
        foreach (long cid in new[] { s.Tam("cihaz_id"), eski?.Tam("cihaz_id") ?? 0L }.Where(c => c != 0L).Distinct())
            CihazYenile(app, cid);
    }

    /// <summary>Cihazın sonraki bildirim tarihi: alış ve son bildirim tarihine göre yıl sonu.</summary>
    public static string BildirimTarihi(string? alis, string? bildirim)
    {
        // Uses the real current year, not the pinned Zaman.
        int yil = Saat.Simdi.Year;
        string oncekiYil = (yil - 1).ToString(Inv);
        // With no previous notification and a purchase from last year or later, the purchase date
        // plus 10 working days is returned if it falls on or after 31 December of last year.
        if (string.IsNullOrEmpty(bildirim) && !string.IsNullOrEmpty(alis) && alis.Length >= 4 && int.TryParse(alis[..4], out int alisYili) && alisYili >= yil - 1 && string.CompareOrdinal(IsGunuEkle(alis, 10), oncekiYil + "-12-31") >= 0) return IsGunuEkle(alis, 10);
        // A previous notification on or after 1 December of this year moves the next one to 31
        // December of next year; otherwise it is 31 December of this year.
        if (!string.IsNullOrEmpty(bildirim) && string.CompareOrdinal(bildirim, yil.ToString(Inv) + "-12-01") >= 0) return (yil + 1).ToString(Inv) + "-12-31";
        return yil.ToString(Inv) + "-12-31";
    }

    public static Kayit CihazOnce(Kayit c, Kayit? eski, Uygulama app)
    {
        // On creation the shot total starts from the opening counter, never below 0.
        if (eski is null) c["toplam_atis"] = Math.Max(0L, c.Tam("acilis_atis"));
        int periyot = (int)c.Tam("bakim_periyodu_gun");
        // Next maintenance is the last maintenance plus the period; without either it is empty.
        c["sonraki_bakim_tarihi"] = !c.Bos("son_bakim_tarihi") && periyot > 0
            ? Tr.TarihEkle(c.Metin("son_bakim_tarihi"), periyot, "day") : null;
        // Device types cilt_bakim and diger get no notification date.
        c["sonraki_bildirim_tarihi"] = c.Metin("cihaz_turu") is "cilt_bakim" or "diger" ? null : BildirimTarihi(c.MetinVeyaNull("alis_tarihi"), c.MetinVeyaNull("bildirim_tarihi"));
        // The counter at the last head change cannot exceed the device's total shots.
        if (c.Tam("baslik_degisim_atis") > c.Tam("toplam_atis")) throw new Hata("Başlık değişimindeki sayaç, cihazın toplam atış sayısından büyük olamaz.");
        return c;
    }
    /// <summary>Cihazın toplam atışı: açılış sayacı + paket seanslarının atış toplamı.</summary>
    public static void CihazYenile(Uygulama app, long id)
    {
        Kayit? c = Satir(app, "cihaz", id);
        if (c is null) return;
        // Total shots are the opening counter plus the shots of every session that used this
        // device.
        long atis = c.Tam("acilis_atis") + app.Db.DegerTam("SELECT COALESCE(SUM(`atis_sayisi`),0) FROM `paket_seans` WHERE `cihaz_id` = ?", id);
        app.Kaydet("cihaz", new Kayit { ["toplam_atis"] = atis }, id, secenek: SessizDenetimsiz);
    }

    // === ÜRÜN / STOK ============================================================================

    /// <summary>Stok miktarı ve son alış tarihi hareketlerden yeniden hesaplanır.</summary>
    public static void StokYenile(Uygulama app, long urunId)
    {
        Db db = app.Db;
        // Stock is purchases and returns minus sales and consumption plus signed count
        // corrections: 10 + 1 − 4 − 2 − 1 gives 4.
        decimal giris = db.DegerOndalik("SELECT COALESCE(SUM(`miktar`),0) FROM `stok_hareket` WHERE `urun_id` = ? AND `hareket_turu` IN ('alis','iade')", urunId);
        decimal cikis = db.DegerOndalik("SELECT COALESCE(SUM(`miktar`),0) FROM `stok_hareket` WHERE `urun_id` = ? AND `hareket_turu` IN ('satis','sarf')", urunId);
        decimal sayim = db.DegerOndalik("SELECT COALESCE(SUM(`miktar`),0) FROM `stok_hareket` WHERE `urun_id` = ? AND `hareket_turu` = 'sayim'", urunId);
        string? son = db.DegerMetin("SELECT MAX(`tarih`) FROM `stok_hareket` WHERE `urun_id` = ? AND `hareket_turu` = 'alis'", urunId);
        // The last purchase date comes only from alis movements; none leaves it empty.
        db.Guncelle("urun", new Kayit { ["stok_miktari"] = Yuvarla(giris - cikis + sayim), ["son_alis_tarihi"] = string.IsNullOrEmpty(son) ? null : son }, urunId);
    }

    public static Kayit StokOnce(Kayit s, Kayit? eski, Uygulama app)
    {
        // A missing movement type is treated as alis.
        string tur = s.MetinVeyaNull("hareket_turu") ?? "alis";
        decimal miktar = s.Ondalik("miktar");
        // Count corrections (sayim) may be positive or negative but not zero; every other type
        // needs a positive quantity.
        if (tur == "sayim" ? Math.Abs(miktar) < 0.0001m : miktar <= 0)
            throw new Hata(tur == "sayim" ? "Sayım farkını artı (fazla) ya da eksi (eksik) olarak girin." : "Miktar sıfırdan büyük olmalı.");
        // Only sales keep a bill link on new rows.
        if (eski is null && !s.Bos("adisyon_id") && tur != "satis") s["adisyon_id"] = null;
        Kayit? urun = Satir(app, "urun", s["urun_id"]);
        // Unit cost defaults to the product's purchase price.
        if (urun is not null && Cevir.NullVeyaBos(s["birim_maliyet"])) s["birim_maliyet"] = urun.Ondalik("alis_fiyati");
        // Stock going below zero is only a warning; the movement is still saved.
        if (urun is not null && eski is null && tur is "satis" or "sarf" && urun.Ondalik("stok_miktari") - miktar < 0)
            app.Bildir("uyari", urun.Metin("ad") + " stoğu eksiye düştü (" + Tr.SayiKisa(urun.Ondalik("stok_miktari") - miktar) + "). Alış girişini kontrol edin.");
        return s;
    }

    public static void StokSonra(Kayit s, Kayit? eski, Uygulama app)
    {
        // Both the current and the previous product are recomputed when a movement moves to
        // another product.
        StokYenile(app, s.Tam("urun_id"));
        if (eski is not null && eski.Tam("urun_id") != s.Tam("urun_id")) StokYenile(app, eski.Tam("urun_id"));
        // Alış hareketinin maliyeti ürün kartının alış fiyatına da yazılır
        if (s.Metin("hareket_turu") == "alis" && s.Ondalik("birim_maliyet") > 0)
            app.Db.Guncelle("urun", new Kayit { ["alis_fiyati"] = s.Ondalik("birim_maliyet") }, s.Tam("urun_id"));
    }

    // === RANDEVU ================================================================================

    public static Kayit RandevuOnce(Kayit r, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        // Start of the pre-save rules for an appointment: type and status defaults, required lines
        // and customer, status guards, walk-in numbering, arrival and start timestamps, totals
        // from lines, staff skills, conflict checks, the deposit lifecycle and the blacklist.
        bool yeni = eski is null;
        // Any type other than siradan becomes randevulu.
        r["tur"] = r.Metin("tur") == "siradan" ? "siradan" : "randevulu";
        string durum = r.Metin("durum"); if (durum.Length == 0) durum = "onayli";
        string? eskiDurum = eski?.MetinVeyaNull("durum");

        // Yeni kayıtta köprüler servis tarafından atanır
        if (yeni) foreach (string a in new[] { "adisyon_id", "kapora_devir_id", "sira_no", "baslama_zamani", "bitis_zamani", "tahmini_baslama", "tahmini_bekleme_dk" })
            r[a] = null;
        // Lines come from the submission, else from the stored appointment; at least one is
        // required.
        List<Kayit> kaydedilenKalemler = kalemler ?? (eski is not null ? app.Kalemler("randevu", eski.Id) : []);
        if (kaydedilenKalemler.Count == 0) throw new Hata("Randevuya en az bir hizmet satırı ekleyin.");
        Kayit? m = Satir(app, "musteri", r["musteri_id"]);
        // Either a customer card or a typed customer name is needed.
        if (m is null && r.Metin("musteri_adi").Trim().Length == 0) throw new Hata("Müşteri seçin ya da müşteri adını yazın.");

        // Kaporası işlem görmüş iptal/gelmedi randevusu yeniden açılamaz
        if (eski is not null && (eskiDurum == "iptal" || eskiDurum == "gelmedi") && !(durum == "iptal" || durum == "gelmedi")
            && eski.Metin("kapora_durumu") is "yandi" or "iade" or "devredildi")
            throw new Hata("Kaporası işlem görmüş (yandı / iade / devir) bir randevu yeniden açılamaz; yeni randevu oluşturun.");
        // A completed appointment whose bill is closed cannot change status, since the bill
        // already used it.
        if (eskiDurum == "tamamlandi" && durum != "tamamlandi" && !eski!.Bos("adisyon_id"))
        {
            Kayit? adisyon = Satir(app, "adisyon", eski["adisyon_id"]);
            if (adisyon is not null && adisyon.Metin("durum") == "kapandi") throw new Hata("Adisyonu kapanmış randevunun durumu değiştirilemez.");
        }

        // simdi is the HH:mm part of Zaman.
        string bugun = Bugun(), simdi = Zaman()[11..16];
        if (r.Bos("tarih")) r["tarih"] = bugun;
        string tarih = r.Metin("tarih");
        if (r.Metin("tur") == "siradan")
        {
            // Sıra numarası: günün en büyük numarası + 1
            if (yeni)
            {
                // Walk-in number is the day's highest walk-in number plus one: with 1, 2 and 4
                // used, the new one gets 5.
                r["sira_no"] = app.Db.DegerTam("SELECT COALESCE(MAX(`sira_no`),0) FROM `randevu` WHERE `tur` = 'siradan' AND `tarih` = ?", tarih) + 1;
                // A walk-in is already in the salon, so a new one saved as talep or onayli becomes
                // geldi, with arrival and start time set to now unless given.
                if (durum is "talep" or "onayli") durum = "geldi";
                r["gelis_saati"] = DoluMu(r["gelis_saati"]) ?? simdi;
                r["baslangic_saati"] = (object?)DoluMu(r["baslangic_saati"]) ?? r["gelis_saati"];
            }
            // A walk-in starting treatment today gets its start time moved to now.
            if (durum == "islemde" && eskiDurum != "islemde" && tarih == bugun) r["baslangic_saati"] = simdi;
        }
        // An arrival time is filled on reaching geldi or later: now for today, otherwise the
        // planned start.
        if ((durum == "geldi" || durum == "islemde" || durum == "tamamlandi") && r.Bos("gelis_saati"))
            r["gelis_saati"] = tarih == bugun ? (object)simdi : r["baslangic_saati"];
        // Start timestamp for in-progress or completed appointments: now for today, otherwise the
        // date with the planned start (09:00 when empty).
        if ((durum == "islemde" || durum == "tamamlandi") && r.Bos("baslama_zamani"))
            r["baslama_zamani"] = tarih == bugun ? Zaman() : tarih + " " + (r.MetinVeyaNull("baslangic_saati") ?? "09:00") + ":00";
        r["durum"] = durum;

        // Toplam süre, tutar ve bitiş saati kalemlerden hesaplanır
        List<NormKalem> norm = RandevuKalemleri(app, r, kaydedilenKalemler);
        // Total length includes buffers: 45+15 and 30 give 90 minutes, so a 10:00 start ends at
        // 11:30.
        int sure = norm.Sum(k => k.SureDk + k.TamponDk);
        r["toplam_sure_dk"] = (long)sure;
        r["toplam_tutar"] = Yuvarla(norm.Sum(k => k.Fiyat));
        int bsl = Dk(r["baslangic_saati"]) ?? 0;
        // An unreadable start counts as minute 0.
        r["bitis_saati"] = SaatYaz(bsl + sure);
        if (durum == "tamamlandi" && r.Bos("bitis_zamani"))
            r["bitis_zamani"] = tarih == bugun ? Zaman() : tarih + " " + r.Metin("bitis_saati") + ":00";

        // cakisma_onay lets a manager skip the skill and conflict checks; a non-manager setting it
        // is refused.
        bool zorla = !r.Bos("cakisma_onay");
        if (zorla && !app.Kimlik.Yonetici) throw new Hata("Çakışma / mesai kontrolünü atlama yetkisi yalnız yöneticidedir.");
        // Her satırda personel seçili olmalı ve hizmeti verebilmeli (yönetici onayında yetkinlik atlanır)
        for (int i0 = 0; i0 < norm.Count; i0++)
        {
            NormKalem kalem = norm[i0];
            Kayit p = Satir(app, "personel", kalem.K["personel_id"]) ?? throw new Hata((i0 + 1) + ". satırda personel seçin.");
            // Every line needs a staff member, and without the override that person must offer the
            // service's category.
            if (!zorla && !PersonelYapabilir(p, kalem.Hizmet))
                throw new Hata(p.Metin("ad_soyad") + " «" + (kalem.Hizmet?.MetinVeyaNull("ad") ?? "hizmet") + "» hizmetini vermiyor (personel kartındaki hizmet kategorileri).");
        }

        // Çakışma ve mesai kontrolü: yalnız imza (tarih/saat/personel/hizmet/süre) değiştiyse
        if (r.Metin("tur") == "randevulu" && durum is "onayli" or "geldi" or "islemde")
        {
            // The old signature is built from the stored lines only when the previous status was
            // busy; otherwise it is null and always differs. Conflicts are checked only when the
            // signature changes, so unrelated edits are not blocked by an overlap that already
            // exists.
            string? eskiImza = eski is not null && eskiDurum is not null && MesgulDurum.Contains(eskiDurum)
                ? RandevuImza(eski, RandevuKalemleri(app, eski, app.Kalemler("randevu", eski.Id))) : null;
            if (eskiImza != RandevuImza(r, norm))
            {
                if (zorla) app.Bildir("uyari", "Randevu, çakışma ve mesai kontrolü yönetici onayıyla atlanarak kaydedildi.");
                else foreach (NormKalem n in norm)
                {
                    Kayit p = Satir(app, "personel", n.K["personel_id"])!;
                    int s0 = Dk(n.Baslangic) ?? 0;
                    // The appointment's own id is excluded so its stored lines do not conflict
                    // with the new ones.
                    if (Musaitlik(app, p, tarih, s0, s0 + n.SureDk + n.TamponDk, eski?.Id ?? 0) is { } neden)
                        throw new Hata("Randevu kaydedilemedi — " + neden + ". En yakın boş yer için takvimdeki aramayı kullanın.");
                }
            }
        }
        // The override flag is reset on every save, so it covers only this save.
        r["cakisma_onay"] = 0L;

        // Kapora: alınmış kapora geri alınamaz
        string kapora = r.Metin("kapora_durumu"); if (kapora.Length == 0) kapora = "gerekmez";
        string? eskiKapora = eski?.MetinVeyaNull("kapora_durumu");
        // Once deposit money has moved, the status cannot go back to gerekmez or bekleniyor.
        if (eski is not null && eskiKapora is not null && KaporaIslenmis.Contains(eskiKapora) && kapora is "gerekmez" or "bekleniyor")
            throw new Hata("Alınmış kapora geri alınamaz. İade için randevuyu iptal edin (iptal süresi kuralı uygulanır).");

        // Müşterinin önceki randevusundan devreden kapora yeni randevuya aktarılır
        if (yeni && m is not null && r.Metin("tur") == "randevulu" && durum is not ("iptal" or "gelmedi"))
        {
            // A carried deposit is taken from the customer's oldest devredildi appointment that no
            // other appointment has already claimed through kapora_devir_id.
            Kayit? devredenRandevu = app.Db.Satir("SELECT `id`, `kapora_tutari`, `kapora_odeme_yontemi` FROM `randevu` WHERE `musteri_id` = ? AND `kapora_durumu` = 'devredildi' AND `id` NOT IN (SELECT `kapora_devir_id` FROM `randevu` WHERE `kapora_devir_id` IS NOT NULL) ORDER BY `id` LIMIT 1", m.Id);
            if (devredenRandevu is not null)
            {
                r["kapora_devir_id"] = devredenRandevu.Id;
                r["kapora_tutari"] = devredenRandevu.Ondalik("kapora_tutari");
                r["kapora_odeme_yontemi"] = DoluMu(devredenRandevu["kapora_odeme_yontemi"]) ?? "nakit";
                kapora = "alindi";
                app.Bildir("bilgi", "Müşterinin önceki randevusundan devreden " + Tr.ParaBicim(devredenRandevu["kapora_tutari"]) + " kapora bu randevuya aktarıldı.");
            }
        }
        // Otomatik kapora isteği: yeni ya da onaylanan randevuda
        if (r.Metin("tur") == "randevulu" && kapora == "gerekmez" && (durum is "talep" or "onayli"))
        {
            // The deposit is computed only for new appointments or on approval from talep; a
            // manually entered amount is kept.
            if (yeni || (eskiDurum == "talep" && durum == "onayli"))
            {
                decimal gerekli = KaporaHesapla(app, norm, r.Ondalik("toplam_tutar"), m);
                if (gerekli > 0m) { kapora = "bekleniyor"; if (r.Ondalik("kapora_tutari") <= 0m) r["kapora_tutari"] = gerekli; }
            }
        }

        if (durum == "iptal" && eskiDurum != "iptal")
        {
            r["iptal_zamani"] = DoluMu(r["iptal_zamani"]) ?? Zaman();
            if (kapora == "alindi")
            {
                DateTime? baslangic = TarihSaatCoz(tarih + " " + (r.MetinVeyaNull("baslangic_saati") ?? "00:00") + ":00");
                DateTime? iptal = TarihSaatCoz(r.Metin("iptal_zamani"));
                // Hours between the planned start and the cancellation; unreadable times count as
                // 0 hours, which burns the deposit.
                double saat = baslangic is null || iptal is null ? 0 : (baslangic.Value - iptal.Value).TotalHours;
                double sinir = (double)app.SektorAyarOndalik("ucretsiz_iptal_saat", 24m);
                // Example with the default 24 hours: a 14:00 appointment cancelled at 10:00 the
                // day before is 28 hours ahead and refunded or carried over, depending on
                // kapora_iade_sekli; cancelled at 18:00 the evening before, it is 20 hours ahead
                // and burned.
                if (saat >= sinir)
                {
                    kapora = r.Metin("kapora_iade_sekli") == "devret" ? "devredildi" : "iade";
                    app.Bildir("bilgi", "İptal randevuya " + ((long)Math.Floor(saat)).ToString(Inv) + " saat kala yapıldı; kapora " + (kapora == "iade" ? "iade edilir (kasadan çıkış yazıldı)." : "müşterinin sonraki randevusuna devredildi."));
                }
                else
                {
                    kapora = "yandi";
                    app.Bildir("uyari", "İptal " + ((long)sinir).ToString(Inv) + " saatten kısa süre kala yapıldı; kapora yandı ve gelir olarak yazıldı.");
                }
            }
            else if (kapora == "bekleniyor") kapora = "gerekmez";
        }
        if (durum == "gelmedi" && eskiDurum != "gelmedi")
        {
            // A no-show burns a received deposit and drops an awaited one.
            if (kapora == "alindi") kapora = "yandi";
            else if (kapora == "bekleniyor") kapora = "gerekmez";
        }
        // Only cancelled appointments keep a cancellation time.
        if (durum != "iptal") r["iptal_zamani"] = null;
        if (KaporaIslenmis.Contains(kapora))
        {
            // Any state with money moved needs a positive amount, and the method defaults to
            // nakit.
            if (r.Ondalik("kapora_tutari") <= 0m) throw new Hata("Alınan kapora tutarını girin.");
            if (r.Bos("kapora_odeme_yontemi")) r["kapora_odeme_yontemi"] = "nakit";
        }
        // When no deposit is needed the amount is cleared.
        if (kapora == "gerekmez") r["kapora_tutari"] = null;
        r["kapora_durumu"] = kapora;

        if (yeni && m is not null && m.Tam("kara_liste") == 1)
        {
            // Online requests from blacklisted customers are refused; other sources only get a
            // warning.
            if (r.Metin("kaynak") == "online") throw new Hata("Bu müşteri kara listede; online randevu talebi kabul edilmez.");
            app.Bildir("uyari", m.Metin("ad_soyad") + " kara listede (gelmeme geçmişi). Kapora almanız önerilir.");
        }
        return r;
    }

    public static void RandevuSonra(Kayit r, Kayit? eski, Uygulama app)
    {
        // After saving: the computed line fields are written back, then deposit cash rows, the
        // automatic bill, customer statistics and conversion marks are handled, and the queue is
        // refreshed.
        long id = r.Id;
        // Kalemlerin hesaplanan başlangıç, süre, tampon ve fiyatı yazılır
        var kalemler = app.Kalemler("randevu", id);
        List<NormKalem> norm = RandevuKalemleri(app, r, kalemler);
        for (int i0 = 0; i0 < norm.Count; i0++)
        {
            NormKalem n0 = norm[i0];
            Kayit k0 = kalemler[i0];
            // norm is built from kalemler in the same order, one entry per line, so index i refers
            // to the same line in both lists; only changed lines are updated.
            if (k0.Metin("baslangic") != n0.Baslangic || k0.Tam("sure_dk") != n0.SureDk || k0.Tam("tampon_dk") != n0.TamponDk
                || Math.Abs(k0.Ondalik("fiyat") - n0.Fiyat) > 0.001m)
                app.Db.Guncelle("randevu_kalem", new Kayit { ["baslangic"] = n0.Baslangic, ["sure_dk"] = (long)n0.SureDk, ["tampon_dk"] = (long)n0.TamponDk, ["fiyat"] = n0.Fiyat }, k0.Id);
        }
        // KaporaKasa runs on every save and decides from the current deposit state and existing
        // cash rows whether anything is written.
        KaporaKasa(app, r);
        // A completed appointment without a bill gets an open one.
        if (r.Metin("durum") == "tamamlandi" && r.Bos("adisyon_id"))
            RandevudanAdisyon(app, r);
        // Durum değişince müşteri istatistiği yenilenir; gelmeme eşiği aşılınca kara liste önerilir
        if (!r.Bos("musteri_id"))
        {
            // Statistics are refreshed when the status changes or the appointment is new; a
            // no-show that brings the count to noshow_kara_liste_esigi (3 when unset) suggests
            // blacklisting.
            if (eski is null || eski.Metin("durum") != r.Metin("durum"))
            {
                MusteriYenile(app, r.Tam("musteri_id"));
                if (r.Metin("durum") == "gelmedi")
                {
                    Kayit? mm = Satir(app, "musteri", r["musteri_id"]);
                    long esik = app.SektorAyarTam("noshow_kara_liste_esigi", 3);
                    if (mm is not null && mm.Tam("kara_liste") == 0 && esik > 0 && mm.Tam("no_show_sayisi") >= esik)
                        app.Bildir("uyari", mm.Metin("ad_soyad") + " " + mm.Tam("no_show_sayisi").ToString(Inv) + " kez randevusuna gelmedi; müşteri kartından kara listeye almayı düşünün.");
                }
            }
        }
        // Moving the appointment to another customer refreshes the previous customer too.
        if (eski is not null && !eski.Bos("musteri_id") && eski.Tam("musteri_id") != r.Tam("musteri_id"))
            MusteriYenile(app, eski.Tam("musteri_id"));
        // Only new, non-cancelled appointments with a customer can mark marketing messages as
        // converted.
        if (eski is null && !r.Bos("musteri_id") && r.Metin("durum") != "iptal") DonusumIsle(app, r);
        // The queue is refreshed when the new or previous date is today.
        if (r.Metin("tarih") == Bugun() || (eski is not null && eski.Metin("tarih") == Bugun())) SiraYenile(app);
    }

    public static void RandevuSilOnce(Kayit r, Uygulama app)
    {
        // An appointment with an existing bill or with deposit money is never deleted. Otherwise
        // messages, sessions and service cards pointing at it are unlinked first, and messages
        // converted by it lose that mark.
        long id = r.Id;
        if (!r.Bos("adisyon_id") && Satir(app, "adisyon", r["adisyon_id"]) is not null)
            throw new Hata("Adisyonu oluşmuş randevu silinemez; durumunu «İptal» yapın.");
        if (KaporaIslenmis.Contains(r.Metin("kapora_durumu")))
            throw new Hata("Kaporası alınmış randevu silinemez; iptal edin (iptal süresi kuralı uygulanır).");
        Db db = app.Db;
        db.Sorgu("UPDATE `mesaj_kaydi` SET `randevu_id` = NULL WHERE `randevu_id` = ?", id);
        db.Sorgu("UPDATE `mesaj_kaydi` SET `donusen_randevu_id` = NULL, `donustu` = 0 WHERE `donusen_randevu_id` = ?", id);
        db.Sorgu("UPDATE `paket_seans` SET `randevu_id` = NULL WHERE `randevu_id` = ?", id);
        db.Sorgu("UPDATE `hizmet_karti` SET `randevu_id` = NULL WHERE `randevu_id` = ?", id);
    }

    /// <summary>Kaporanın kasa hareketleri: ilk alınışta 'kapora' (yandıysa 'yanan_kapora') girişi,
    /// yandığında mevcut girişin 'yanan_kapora'ya çevrilmesi, iadede 'kapora_iade' çıkışı. Devredilen
    /// kaporada para kök randevunun hareketindedir.</summary>
    public static void KaporaKasa(Uygulama app, Kayit r)
    {
        // Nothing is written unless money has moved and the amount is positive.
        string kaporaDurumu = r.Metin("kapora_durumu");
        decimal tutar = r.Ondalik("kapora_tutari");
        if (!KaporaIslenmis.Contains(kaporaDurumu) || tutar <= 0m) return;
        // Devirli akışta para kök hareketindedir (devir satırına ikinci kez girilmez)
        long kok = r.Id;
        // Follows kapora_devir_id back at most 5 steps to the appointment where the money first
        // came in.
        for (int i = 0; i < 5; i++)
        {
            long kaynak = app.Db.DegerTam("SELECT `kapora_devir_id` FROM `randevu` WHERE `id` = ?", kok);
            if (kaynak == 0) break;
            kok = kaynak;
        }
        // The first deposit row of the root appointment, burned or not.
        Kayit? mevcut = app.Db.Satir("SELECT * FROM `kasa_hareket` WHERE `randevu_id` = ? AND `kategori` IN ('kapora','yanan_kapora') ORDER BY `id` LIMIT 1", kok);
        string yontem = DoluMu(r["kapora_odeme_yontemi"]) ?? "nakit";
        // A row is created only for the root itself when it has none; a carried-over deposit whose
        // root has no row creates nothing here.
        if (mevcut is null && kok == r.Id)
        {
            app.Kaydet("kasa_hareket", new Kayit
            {
                ["tarih_saat"] = Zaman(), ["kategori"] = kaporaDurumu == "yandi" ? "yanan_kapora" : "kapora", ["tutar"] = tutar,
                ["odeme_yontemi"] = yontem, ["musteri_id"] = r.Bos("musteri_id") ? null : r["musteri_id"],
                ["randevu_id"] = r.Id, ["aciklama"] = r.Metin("randevu_no") + " kaporası"
            }, secenek: KaydetSecenek.SessizSecenek);
            return;
        }
        // Burning turns the root's existing deposit row into yanan_kapora and appends this
        // appointment's number to its description.
        if (kaporaDurumu == "yandi" && mevcut is not null && mevcut.Metin("kategori") == "kapora")
            app.Db.Guncelle("kasa_hareket", new Kayit
            {
                ["kategori"] = "yanan_kapora", ["aciklama"] = mevcut.Metin("aciklama") + " (yandı: " + r.Metin("randevu_no") + ")"
            }, mevcut.Id);
        // A refund writes one kapora_iade exit per appointment; an existing one stops a second.
        if (kaporaDurumu == "iade" && app.Db.DegerTam("SELECT COUNT(*) FROM `kasa_hareket` WHERE `randevu_id` = ? AND `kategori` = 'kapora_iade'", r.Id) == 0)
            app.Kaydet("kasa_hareket", new Kayit
            {
                ["tarih_saat"] = Zaman(), ["kategori"] = "kapora_iade", ["tutar"] = tutar, ["odeme_yontemi"] = yontem,
                ["musteri_id"] = r.Bos("musteri_id") ? null : r["musteri_id"], ["randevu_id"] = r.Id,
                ["aciklama"] = r.Metin("randevu_no") + " kapora iadesi"
            }, secenek: KaydetSecenek.SessizSecenek);
    }

    /// <summary>Tamamlanan randevudan açık adisyon: paketteki hizmetler kalan seans kadar paket seansı
    /// (fiyatsız), diğerleri hizmet satırı olur.</summary>
    public static long? RandevudanAdisyon(Uygulama app, Kayit r)
    {
        // Without lines there is nothing to bill.
        var kalemler = app.Kalemler("randevu", r.Id);
        if (kalemler.Count == 0) return null;
        Kayit? pk = Satir(app, "musteri_paket", r["musteri_paket_id"]);
        long paketHizmet = pk is null ? 0L : app.Db.DegerTam("SELECT `hizmet_id` FROM `paket_tanim` WHERE `id` = ?", pk.Tam("paket_tanim_id"));
        // Package sessions are used only if the package is active, belongs to the same customer
        // and has not expired.
        long kalan = pk is not null && pk.Metin("durum") == "aktif" && pk.Tam("musteri_id") == r.Tam("musteri_id")
            && (pk.Bos("son_kullanma_tarihi") || string.CompareOrdinal(pk.Metin("son_kullanma_tarihi"), Tr.Bugun()) >= 0)
            ? pk.Tam("kalan_seans") : 0L;
        List<Kayit> adisyonKalemleri = [];
        foreach (Kayit k in kalemler)
        {
            // Lines of the package's service use up remaining sessions in order: with 1 left and
            // two such lines, the first becomes a free paket_seansi and the second a priced hizmet
            // line.
            bool paketli = kalan > 0 && k.Tam("hizmet_id") == paketHizmet;
            if (paketli) kalan--;
            adisyonKalemleri.Add(new()
            {
                ["kalem_turu"] = paketli ? "paket_seansi" : "hizmet", ["hizmet_id"] = k.Tam("hizmet_id"),
                ["musteri_paket_id"] = paketli ? pk!.Id : null, ["personel_id"] = k.Bos("personel_id") ? null : k.Tam("personel_id"),
                ["miktar"] = 1, ["birim_fiyat"] = paketli ? 0m : k.Ondalik("fiyat"), ["indirim_yuzde"] = 0
            });
        }
        // The bill is saved with its lines in one call and dated by the appointment's end time, or
        // now.
        long adisyon = app.Kaydet("adisyon", new Kayit
        {
            ["tarih_saat"] = DoluMu(r["bitis_zamani"]) ?? Zaman(), ["musteri_id"] = r.Bos("musteri_id") ? null : r["musteri_id"],
            ["randevu_id"] = r.Id, ["durum"] = "acik",
            ["aciklama"] = r.Bos("musteri_id") ? "Müşteri: " + r.Metin("musteri_adi") : null
        }, null, adisyonKalemleri, KaydetSecenek.SessizSecenek);
        // The appointment is linked to the new bill, which stops RandevuSonra from creating
        // another.
        app.Db.Guncelle("randevu", new Kayit { ["adisyon_id"] = adisyon }, r.Id);
        return adisyon;
    }

    /// <summary>Son 30 günde müşteriye gönderilen pazarlama mesajları bu randevuya dönüşmüş sayılır.</summary>
    public static void DonusumIsle(Uygulama app, Kayit r)
    {
        // The 30-day window is measured from Zaman, so a pinned time shifts it.
        DateTime baz = TarihSaatCoz(Zaman()) ?? Saat.Simdi;
        string sinir = baz.AddDays(-30).ToString("yyyy-MM-dd HH:mm:ss", Inv);
        // Every sent, not yet converted marketing message of these five types within the window is
        // marked as converted by this appointment.
        foreach (long mid in app.Db.KolonTam("SELECT `id` FROM `mesaj_kaydi` WHERE `musteri_id` = ? AND `durum` = 'gonderildi' AND `donustu` = 0 AND `mesaj_turu` IN ('geri_kazanim','dogum_gunu','kampanya','paket_seans','paket_bitiyor') AND `tarih_saat` >= ?", r.Tam("musteri_id"), sinir))
            app.Db.Guncelle("mesaj_kaydi", new Kayit { ["donustu"] = 1L, ["donusen_randevu_id"] = r.Id }, mid);
    }

    /// <summary>Sıradan gelen müşteri için hizmeti verebilen ve en erken boşalacak personel; yoksa null.</summary>
    public static long? EnErkenUsta(Uygulama app, long hizmetId)
    {
        Kayit? h = Satir(app, "hizmet", hizmetId);
        // Duration is the service time plus buffer, 30 without a service, never below 5 minutes.
        int sure = (int)Math.Max(5L, (h?.Tam("sure_dk") ?? 30) + (h?.Tam("tampon_dk") ?? 0));
        long? enIyi = null;
        int? enIyiZaman = null;
        foreach (SiraUsta usta in SiraDurumu(app))
            if (usta.Calisiyor && usta.Personel.Tam("sira_ekraninda") != 0 && PersonelYapabilir(usta.Personel, h))
            {
                int tahmin = YeniSiraTahmini(usta, sure);
                // The earliest estimate wins; on a tie the first staff member in SiraDurumu's name
                // order is kept.
                if (enIyiZaman is null || tahmin < enIyiZaman.Value) { enIyi = usta.Personel.Id; enIyiZaman = tahmin; }
            }
        return enIyi;
    }

    /// <summary>Boş yer önerileri: başlangıç tarihinden itibaren en çok `gun` gün, takvim adımlarıyla,
    /// hizmetleri verebilen personelin mesaisi içinde ilk `adet` boş yer.</summary>
    public static List<BosYer> BosYerler(Uygulama app, IEnumerable<long> hizmetIds, long? personelId, string basTarih, int adet = 5, int gun = 14)
    {
        var hizmetler = hizmetIds.Select(id => Satir(app, "hizmet", id)).Where(h => h is not null).ToList();
        if (hizmetler.Count == 0) return [];
        // Each service counts at least 5 minutes plus its buffer.
        int sureToplam = hizmetler.Sum(h => Math.Max(5, (int)h!.Tam("sure_dk")) + (int)h.Tam("tampon_dk"));
        // The calendar step is at least 5 minutes (15 when unset).
        int adim = (int)Math.Max(5L, app.SektorAyarTam("takvim_adim_dk", 15));
        // Seçili hizmetlerin tümünü verebilen aktif personel
        List<Kayit> personeller = [];
        foreach (Kayit p in app.Db.Satirlar("SELECT * FROM `personel` WHERE `aktif` = 1 ORDER BY `ad_soyad`"))
        {
            if (personelId is > 0 && p.Id != personelId) continue;
            // Only staff who can do every selected service are candidates; personelId narrows the
            // list to one person.
            if (hizmetler.All(h => PersonelYapabilir(p, h))) personeller.Add(p);
        }
        List<BosYer> aday = [];
        string bugun = Tr.Bugun();
        // The real clock rounded up to the next step; 613 minutes with a step of 15 gives 615.
        int saat0 = (int)(Math.Ceiling(GercekDk() / (double)adim) * adim);
        for (int i0 = 0; i0 < gun && aday.Count < adet; i0++)
        {
            string tarih = Tr.TarihEkle(basTarih, i0, "day");
            // Days before today are skipped.
            if (string.CompareOrdinal(tarih, bugun) < 0) continue;
            List<(Kayit P, Mesai M, List<DoluAralik> D)> uygun = [];
            foreach (Kayit p in personeller)
                if (PersonelGunDurumu(app, p, tarih) is null) uygun.Add((p, MesaiHesapla(app, p), DoluAraliklar(app, p.Id, tarih)));
            if (uygun.Count == 0) continue;
            var (salonBas, salonBit) = SalonSaatleri(app);
            // Today starts at the later of opening and the rounded current time, other days at
            // opening, both rounded up to the step.
            int bas = (int)(Math.Ceiling((tarih == bugun ? Math.Max(salonBas, saat0) : salonBas) / (double)adim) * adim);
            while (bas + sureToplam <= 1440 && aday.Count < adet)
            {
                foreach ((Kayit p, Mesai m, List<DoluAralik> dolu) in uygun)
                {
                    if (bas < m.Bas || bas + sureToplam > m.Bit) continue;
                    // The shift test above cheaply skips impossible starts; Musaitlik then uses
                    // the preloaded busy list.
                    if (Musaitlik(app, p, tarih, bas, bas + sureToplam, 0, dolu) is null)
                    {
                        // Only the first available person (by name) is taken per start time, so
                        // each suggestion is a different time.
                        aday.Add(new BosYer(tarih, SaatYaz(bas), p.Id, p.Metin("ad_soyad"))); break;
                    }
                }
                // Starts more than 240 minutes past salon closing end the day.
                if (bas > salonBit + 240) break;
                bas += adim;
            }
        }
        return aday;
    }

    /// <summary>Bugünün canlı sırası: her personel için işlemdeki müşteri, sıradan gelenler ve planlı
    /// randevular tahmini başlama ve bekleme süreleriyle.</summary>
    public static List<SiraUsta> SiraDurumu(Uygulama app)
    {
        // Both bugun and simdi come from Zaman, so a pinned time gives a reproducible queue.
        string bugun = Bugun();
        int simdi = SimdiDk();
        Dictionary<long, List<SiraKisi>> dolu = [];
        // Only today's confirmed, arrived and in-progress appointments, in start-time order.
        Kosul kosul = new() { ["tarih"] = bugun, ["durum"] = new[] { "onayli", "geldi", "islemde" } };
        foreach (Kayit r in app.Listele("randevu", kosul, "baslangic_saati ASC"))
        {
            List<Kayit> randevuKalemleri = app.Kalemler("randevu", r.Id);
            // An appointment is queued under the staff member of its first line; one without lines
            // or staff on the first line is left out.
            if (randevuKalemleri.Count == 0 || randevuKalemleri[0].Bos("personel_id")) continue;
            long pid = randevuKalemleri[0].Tam("personel_id");
            string hzm = string.Join(", ", randevuKalemleri.Select(k => Ad(app, "hizmet", k["hizmet_id"])));
            string mus = r.Bos("musteri_id") ? r.Metin("musteri_adi") : Ad(app, "musteri", r["musteri_id"], "ad_soyad");
            if (!dolu.TryGetValue(pid, out List<SiraKisi>? l)) dolu[pid] = l = [];
            // Each entry lasts the appointment's total length, at least 5 minutes.
            l.Add(new SiraKisi(r, (int)Math.Max(5L, r.Tam("toplam_sure_dk")), hzm, mus));
        }
        List<SiraUsta> sonuc = [];
        foreach (Kayit p in app.Db.Satirlar("SELECT * FROM `personel` WHERE `aktif` = 1 ORDER BY `ad_soyad`"))
        {
            long pid = p.Id;
            List<SiraKisi> randevular = dolu.TryGetValue(pid, out List<SiraKisi>? l0) ? l0 : [];
            bool calisiyor = PersonelGunDurumu(app, p, bugun) is null;
            // Staff with no entries are listed only if working today and shown on the queue
            // screen.
            if (randevular.Count == 0 && !(calisiyor && p.Tam("sira_ekraninda") != 0)) continue;
            Mesai m = MesaiHesapla(app, p);
            SiraKisi? islemde = null;
            List<SiraKisi> siradan = [], planli = [];
            foreach (SiraKisi k in randevular)
                if (k.R.Metin("durum") == "islemde" && islemde is null) islemde = k;
                else if (k.Siradan) siradan.Add(k);
                else { k.Bas = Dk(k.R["baslangic_saati"]) ?? simdi; planli.Add(k); }
            // Walk-ins are served by queue number, planned appointments by start time.
            siradan = [.. siradan.OrderBy(x => x.R.Tam("sira_no"))];
            planli = [.. planli.OrderBy(x => x.Bas)];
            // Moladaki süreye denk gelen sıradan müşteri moladan sonraya kayar
            int MolaAtla(int t0, int sure) => m.MolaBas is int mb && m.MolaBit is int me && t0 < me && t0 + sure > mb ? me : t0;
            // The queue starts now, or at shift start if that is later and the person is working.
            int baz = simdi;
            if (calisiyor && baz < m.Bas) baz = m.Bas;
            if (islemde is not null)
            {
                // The in-progress customer started at the HH:mm part of baslama_zamani, else at
                // the planned start. Started at 570 with 60 minutes and now at 600, it ends at 630
                // with 30 left, and the queue continues from 630.
                int? kayitli = islemde.R.Bos("baslama_zamani") ? Dk(islemde.R["baslangic_saati"]) : Dk(islemde.R.Metin("baslama_zamani").Length >= 16 ? islemde.R.Metin("baslama_zamani")[11..16] : null);
                islemde.Bitis = Math.Max(simdi, (kayitli ?? simdi) + islemde.Sure);
                islemde.Kalan = islemde.Bitis - simdi;
                baz = Math.Max(baz, islemde.Bitis);
            }
            SiraUsta satir = new(p, calisiyor, m) { Islemde = islemde };
            Queue<SiraKisi> planliKuyruk = new(planli);
            foreach (SiraKisi k in siradan)
            {
                // A planned appointment starting before this walk-in could finish goes first. At
                // 630, a 40-minute walk-in and a planned 30-minute appointment at 650 give the
                // appointment 650–680 and the walk-in 680.
                while (planliKuyruk.Count > 0 && planliKuyruk.Peek().Bas < baz + k.Sure) // araya sığmayan planlı randevu önce alınır
                {
                    SiraKisi r1 = planliKuyruk.Dequeue().Kopya();
                    r1.Tahmini = Math.Max(baz, r1.Bas); baz = r1.Tahmini + r1.Sure; satir.Sira.Add(r1);
                }
                SiraKisi y = k.Kopya();
                // A walk-in that would overlap the break moves to the break end: starting at 700
                // for 40 minutes with a 720–750 break, it starts at 750.
                baz = MolaAtla(baz, y.Sure);
                y.Tahmini = baz; baz += y.Sure; satir.Sira.Add(y);
            }
            // SiraSonu and KalanRandevu keep the state after the walk-ins so YeniSiraTahmini can
            // place a newcomer without rebuilding the queue.
            satir.SiraSonu = baz;
            satir.KalanRandevu.AddRange(planliKuyruk.Select(x => x.Kopya()));
            // Remaining planned appointments follow, each at its own start or when the queue frees
            // up, whichever is later.
            foreach (SiraKisi k in planliKuyruk)
            {
                SiraKisi y = k.Kopya();
                y.Tahmini = Math.Max(baz, y.Bas);
                baz = y.Tahmini + y.Sure;
                satir.Sira.Add(y);
            }
            // Waiting time is the estimated start minus now, never negative.
            foreach (SiraKisi k in satir.Sira) k.Bekleme = Math.Max(0, k.Tahmini - simdi);
            sonuc.Add(satir);
        }
        return sonuc;
    }

    /// <summary>Sıraya yeni giren `sure` dakikalık müşterinin tahmini başlama dakikası (kalan planlı
    /// randevular ve mola hesaba katılır).</summary>
    public static int YeniSiraTahmini(SiraUsta d, int sure)
    {
        // Starts from the end of the current walk-in queue.
        int t = d.SiraSonu;
        foreach (SiraKisi r in d.KalanRandevu)
            if (r.Bas < t + sure) t = Math.Max(t, r.Bas) + r.Sure;
        Mesai m = d.Mesai;
        // The break is checked once, after the appointments: a start that overlaps it moves to the
        // break end.
        if (m.MolaBas is int mb && m.MolaBit is int me && t < me && t + sure > mb) t = me;
        return t;
    }

    /// <summary>Sıradan gelen randevuların tahmini başlama, bekleme ve saatleri güncellenir.</summary>
    public static void SiraYenile(Uygulama app)
    {
        foreach (SiraUsta s in SiraDurumu(app))
            foreach (SiraKisi r in s.Sira)
            {
                Kayit k = r.R;
                // Only walk-ins get estimates written; planned appointments keep their times.
                if (!r.Siradan) continue;
                string tahmin = SaatYaz(r.Tahmini);
                // Writes only when the estimate or waiting time changed. The walk-in's start and
                // end time follow the estimate, so the calendar shows the expected slot.
                if (k.Metin("tahmini_baslama") != tahmin || k.Tam("tahmini_bekleme_dk") != r.Bekleme)
                    app.Db.Guncelle("randevu", new Kayit
                    {
                        ["tahmini_baslama"] = tahmin, ["tahmini_bekleme_dk"] = (long)r.Bekleme,
                        ["baslangic_saati"] = tahmin, ["bitis_saati"] = SaatYaz(r.Tahmini + r.Sure)
                    }, k.Id);
            }
    }

    // === ORTAK YARDIMCILAR ======================================================================

    private static IReadOnlyDictionary<string, string> Sozluk(params (string K, string V)[] ogeler)
    {
        Dictionary<string, string> d = new(StringComparer.Ordinal);
        // A later duplicate key overwrites an earlier one.
        foreach ((string k, string v) in ogeler) d[k] = v;
        return d;
    }
}
