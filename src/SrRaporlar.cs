/*
 * Builds the application's report pages: a daily cash summary, staff performance, service revenue
 * compared with the previous period, package balances, lost customers, a no-show and cancellation
 * analysis, sales waiting for an e-archive invoice, and a price list. Each public method takes the
 * application and the page context and runs its queries through app.Db or app.Listele. It returns
 * a SayfaIcerigi assembled from the Ui and SrArayuz helpers. Most pages take their date range from
 * the context parameters "bas" and "bit", and the shared Filtre helper writes a newly chosen range
 * back into those parameters and calls Yenile, so the same method runs again. Pages that export
 * keep a second row list of plain values, because the on-screen rows hold UI elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace SalonRitim;

#nullable enable

/// <summary>
/// Raporlar. Her grup ayrı liste ekranıdır: tarih aralığı ile daraltılır, Excel'e
/// aktarılır; kayıtlara gidilebilir.
/// </summary>
public static class SrRaporlar
{
    /// <summary>
    /// Counts and other integers are formatted with the invariant culture, so their digits do not
    /// depend on the current thread culture.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Builds the date-range bar shared by the reports. The caller's extra elements come first,
    /// followed by an export button when excel is not null. Earsiv passes null and gets no button.
    /// </summary>
    private static UIElement Filtre(SayfaBaglami b, string bas, string bit, System.Action? excel,
        params UIElement[] ek)
    {
        // Copies the params array into a list so the export button can be appended after the
        // caller's elements.
        var butonlar = new List<UIElement>(ek);
        if (excel is not null) butonlar.Add(Ui.Buton("Excel'e aktar", "hayalet", "excel", excel));
        // When the user applies a range, the callback stores the new bounds where the page methods
        // read them with b.Al. Yenile then rebuilds the page with those bounds.
        return SrArayuz.TarihAraligi(bas, bit, (yb, ye) =>
        {
            b.Parametreler["bas"] = yb;
            b.Parametreler["bit"] = ye;
            b.Yenile();
        }, "Tarih aralığı", "Uygula", "filtre", butonlar.ToArray());
    }

    /// <summary>
    /// Returns the dash that fills cells with no value, such as a missing percentage change or no
    /// last message.
    /// </summary>
    private static TextBlock Tire() => Ui.Yazi("—", true);

    /// <summary>
    /// Uses SetResourceReference rather than a fixed brush, so the text colour follows whatever
    /// resource the key "firca" resolves to, including later changes to that resource.
    /// </summary>
    private static TextBlock Renkli(string metin, string firca)
    {
        var y = Ui.Yazi(metin);
        y.SetResourceReference(TextBlock.ForegroundProperty, firca);
        return y;
    }

    /// <summary>
    /// Keeps the first five characters of the formatted date. A ten-character result is cut to its
    /// first five, and a result shorter than five is returned unchanged.
    /// </summary>
    private static string KisaTarih(string tarih)
    {
        var s = Tr.TarihBicim(tarih);
        return s.Length >= 5 ? s[..5] : s;
    }

    /// <summary>
    /// A hint text with wrapping turned on, so a long note wraps inside the card instead of
    /// widening it.
    /// </summary>
    private static UIElement Not(string metin)
    {
        var y = Ui.Ipucu(metin);
        y.TextWrapping = TextWrapping.Wrap;
        return y;
    }

    // ------------------------------------------------------------ Günlük kasa kapanışı

    /// <summary>Gün sonu öncesi kasayı sayabilmek için: ödeme yöntemine göre giriş/çıkış ve ciro özeti.</summary>
    public static object GunlukKasa(Uygulama app, SayfaBaglami b)
    {
        // Both bounds default to today, so the page first opens on a single day.
        var (bas, bit) = Sr.Aralik(b.Al("bas"), b.Al("bit"), Tr.Bugun(), Tr.Bugun());
        // Time suffixes make the bounds cover whole days. Without " 23:59:59", an upper bound made
        // of the bare date would, in a text comparison, exclude every movement later that same
        // day.
        var basZamani = bas + " 00:00:00";
        var bitZamani = bit + " 23:59:59";
        var db = app.Db;
        // Two-level totals: payment method, then direction ("giris" or "cikis"), then the summed
        // amount.
        var yontem = new Dictionary<string, Dictionary<string, decimal>>(StringComparer.Ordinal);
        // Key "direction|category", for example "giris|kapora", mapped to row count and total.
        // Being ordered, it keeps first-seen order for the category table.
        var kategori = new OrderedDictionary<string, (long Adet, decimal Tutar)>(StringComparer.Ordinal);
        decimal giris = 0m, cikis = 0m;
        // The query returns one row per direction, category and payment-method combination. The
        // loop folds each row into both the per-method and the per-category view.
        foreach (var r in db.Satirlar(
                     "SELECT `yon`, `kategori`, `odeme_yontemi`, COUNT(*) AS n, COALESCE(SUM(`tutar`),0) AS t FROM `kasa_hareket` "
                     + "WHERE `tarih_saat` >= ? AND `tarih_saat` <= ? GROUP BY `yon`, `kategori`, `odeme_yontemi`",
                     basZamani, bitZamani))
        {
            var odemeYontemi = r.Metin("odeme_yontemi");
            var yon = r.Metin("yon");
            var t = r.Ondalik("t");
            // Creates the inner dictionary the first time a payment method appears.
            if (!yontem.TryGetValue(odemeYontemi, out var y)) yontem[odemeYontemi] = y = new Dictionary<string, decimal>(StringComparer.Ordinal);
            // Adds to the existing amount because one method appears once per category. For
            // example, cash income of 300 in one category and 100 in another adds up to 400.
            y[yon] = (y.TryGetValue(yon, out var o) ? o : 0m) + t;
            // The key is split again on '|' when the category rows are built.
            var anahtar = yon + "|" + r.Metin("kategori");
            var mevcut = kategori.TryGetValue(anahtar, out var m) ? m : (0L, 0m);
            // Count and total are added because the same direction and category recur once per
            // payment method.
            kategori[anahtar] = (mevcut.Item1 + r.Tam("n"), mevcut.Item2 + t);
            // Any direction other than "cikis" counts as income.
            if (yon == "cikis") cikis += t; else giris += t;
        }
        // Acık hesaba yazılan tutarlar nakit akışı değil (alacak); ayrıca gösterilir.
        var acik = db.DegerOndalik(
            "SELECT COALESCE(SUM(`acik_hesap`),0) FROM `adisyon` WHERE `durum` = 'kapandi' AND `tarih_saat` >= ? AND `tarih_saat` <= ?", basZamani, bitZamani);
        // Looks up the income key first and falls back to the outflow key only when no income
        // entry exists. A category present in both directions therefore reports its income total.
        decimal KategoriTutar(string k) => kategori.TryGetValue("giris|" + k, out var g) ? g.Tutar : (kategori.TryGetValue("cikis|" + k, out var c) ? c.Tutar : 0m);
        // Returns zero when the method or the direction has no movement in the range.
        decimal YontemTutar(string y, string yon) => yontem.TryGetValue(y, out var d) && d.TryGetValue(yon, out var v) ? v : 0m;
        // Net is income minus outflow, with the cash-only net as a subtitle. Expense is total
        // outflow minus deposit refunds. For example, outflow 500 with refunds 120 shows an
        // expense of 380.
        var ozet = SrArayuz.KutuIzgarasi(4,
            Ui.Istatistik("Toplam giriş", Tr.ParaBicim(giris), "gelen", "yesil"),
            Ui.Istatistik("Toplam çıkış", Tr.ParaBicim(cikis), "cuzdan", "kirmizi"),
            Ui.Istatistik("Net", Tr.ParaBicim(giris - cikis), "hesap", "mavi",
                "Nakit net " + Tr.ParaBicim(YontemTutar("nakit", "giris") - YontemTutar("nakit", "cikis"))),
            Ui.Istatistik("Kapora (emanet)", Tr.ParaBicim(KategoriTutar("kapora")), "kilit", "mor",
                "İade " + Tr.ParaBicim(KategoriTutar("kapora_iade"))),
            Ui.Istatistik("Yanan kapora", Tr.ParaBicim(KategoriTutar("yanan_kapora")), "alev", "turuncu"),
            Ui.Istatistik("Bahşiş", Tr.ParaBicim(KategoriTutar("bahsis")), "kalp", "pembe"),
            Ui.Istatistik("Açık hesaba yazılan", Tr.ParaBicim(acik), "uyari", "sari",
                "Tahsil edilen " + Tr.ParaBicim(KategoriTutar("acik_hesap_tahsilat"))),
            Ui.Istatistik("Gider (adisyon dışı çıkış)", Tr.ParaBicim(cikis - KategoriTutar("kapora_iade")), "fis", "gri"));
        // Rows follow the entries of Sr.Odeme, so each listed method appears even with zeros. A
        // method missing from Sr.Odeme still counts in the totals above but gets no row.
        var yontemSatirlari = Sr.Odeme.Select(kv => new object[] { kv.Value,
            Tr.ParaBicim(YontemTutar(kv.Key, "giris")), Tr.ParaBicim(YontemTutar(kv.Key, "cikis")),
            SrArayuz.Kalin(Tr.ParaBicim(YontemTutar(kv.Key, "giris") - YontemTutar(kv.Key, "cikis"))) }).ToList();
        // Splits the composite key back into direction and category for the badge and the category
        // name.
        var kategoriSatirlari = kategori.Select(kv =>
        {
            var p = kv.Key.Split('|');
            return (object[])[
                Ui.Rozet(p[0] == "giris" ? "Giriş" : "Çıkış", p[0] == "giris" ? "yesil" : "kirmizi"),
                Sr.KasaKategoriAdi(p[1]), kv.Value.Adet.ToString(Inv), Tr.ParaBicim(kv.Value.Tutar)];
        }).ToList();

        // Gün sonu kapanışları: beklenen ile sayılan arasındaki fark işaretlenir.
        var esik = app.SektorAyarOndalik("kasa_fark_esigi", 50m);
        // Day-end records in the range, oldest first. A difference is marked when its absolute
        // value exceeds the threshold, which defaults to 50. A difference of -75 is marked; a
        // difference of exactly 50 is not.
        var gunler = app.Listele("gun_sonu", new Kosul { ["tarih >="] = bas, ["tarih <="] = bit }, "tarih ASC")
            .Select(g => (object[])[
                SrArayuz.Baglanti(Tr.TarihBicim(g["tarih"]), () => Gezgin.Ac("gun_sonu", g.Id)),
                Tr.ParaBicim(g["beklenen_nakit"]), Tr.ParaBicim(g["sayilan_nakit"]),
                Math.Abs(g.Ondalik("fark")) > esik ? SrArayuz.Eksi(Tr.ParaBicim(g["fark"])) : Tr.ParaBicim(g["fark"]),
                SrArayuz.SecimRozeti(app, "gun_sonu", "durum", g["durum"])]).ToList();

        // Tüm hareketleri kalemleriyle dışa aktar.
        Action excel = () => CY.Arayuz.DisaAktar.Tablo(app, $"kasa-hareketleri-{bas}-{bit}", "Kasa hareketleri",
            ["Tarih", "Yön", "Kategori", "Ödeme yöntemi", "Tutar", "Müşteri", "Personel", "Açıklama"],
            db.Satirlar("SELECT * FROM `kasa_hareket` WHERE `tarih_saat` >= ? AND `tarih_saat` <= ? ORDER BY `tarih_saat`", basZamani, bitZamani)
                .Select(k => (IReadOnlyList<object>)[
                    Tr.TarihSaatBicim(k["tarih_saat"]), k.Metin("yon") == "cikis" ? "Çıkış" : "Giriş", Sr.KasaKategoriAdi(k.Metin("kategori")),
                    Sr.Odeme.TryGetValue(k.Metin("odeme_yontemi"), out var od) ? od : string.Empty,
                    Sr.Yuvarla(k.Ondalik("tutar")), Sr.Ad(app, "musteri", k["musteri_id"], "ad_soyad"),
                    Sr.Ad(app, "personel", k["personel_id"], "ad_soyad"), k.Metin("aciklama")]));
        // The export action queries all movements in the range only when the button is clicked, so
        // it reflects the data at that moment rather than when the page was built.
        return new SayfaIcerigi(Ui.Dikey(16d,
            Filtre(b, bas, bit, excel),
            ozet,
            Ui.Izgara([
                Ui.Kart(Ui.Tablo([new TabloSutunu("Ödeme yöntemi", false, "*", 0d, false), "Giriş:sag", "Çıkış:sag", "Net:sag"], yontemSatirlari, emptyText: "Kayıt bulunamadı."), "Ödeme yöntemine göre"),
                Ui.Kart(Ui.Tablo([new TabloSutunu("Gün", false, "Auto", 0d, false), "Beklenen:sag", "Sayılan:sag", "Fark:sag", new TabloSutunu("Durum", false, "*", 0d, false)], gunler, emptyText: "Bu aralıkta gün sonu kaydı yok."), "Gün sonu kapanışları")],
                2, 16d, 380d),
            Ui.Kart(Ui.Tablo([new TabloSutunu("Yön", false, "Auto", 0d, false), new TabloSutunu("Kategori", false, "*", 0d, false), "Adet:sag", "Tutar:sag"], kategoriSatirlari, emptyText: "Bu aralıkta kasa hareketi yok."), "Kategoriye göre")));
    }

    // ---------------------------------------------------------------- Personel performans

    /// <summary>Personel bazında ciro, ortalama, doluluk ve gelmeme; prim için dışa aktarılır.</summary>
    public static object PersonelPerformans(Uygulama app, SayfaBaglami b)
    {
        // The range defaults to the start of the month through today.
        var (bas, bit) = Sr.Aralik(b.Al("bas"), b.Al("bit"), Tr.AyBasi(), Tr.Bugun());
        // Screen rows and export rows are filled side by side in the same loop, so their order
        // matches.
        var satirlar = new List<object[]>();
        var csv = new List<IReadOnlyList<object>>();
        // Staff revenue for the bar chart, in staff order. Each staff member gets one key.
        var cirolar = new OrderedDictionary<string, decimal>(StringComparer.Ordinal);
        // Only active staff are listed, excluding the title "resepsiyon", ordered by name.
        foreach (var personel in app.Listele("personel", new Kosul { ["aktif"] = 1, ["unvan !="] = "resepsiyon" }, "ad_soyad ASC"))
        {
            var prim = Sr.PrimHesapla(app, personel.Id, bas, bit);
            var doluluk = Sr.Doluluk(app, personel, bas, bit);
            // The join yields one row per appointment line, so DISTINCT counts each appointment
            // once even when it has several lines for this staff member. Only scheduled
            // appointments in the three listed statuses count.
            var g = app.Db.Satir(
                "SELECT COUNT(DISTINCT r.`id`) AS toplam, COUNT(DISTINCT CASE WHEN r.`durum` = 'gelmedi' THEN r.`id` END) AS gelmedi "
                + "FROM `randevu` r JOIN `randevu_kalem` rk ON rk.`randevu_id` = r.`id` "
                + "WHERE rk.`personel_id` = ? AND r.`tarih` >= ? AND r.`tarih` <= ? AND r.`tur` = 'randevulu' AND r.`durum` IN ('tamamlandi','gelmedi','islemde')",
                personel.Id, bas, bit);
            // Treats a missing result row as zero appointments.
            var randevu = g?.Tam("toplam") ?? 0L;
            var gelmedi = g?.Tam("gelmedi") ?? 0L;
            // The no-show share of this staff member's appointments, rounded to one decimal. For
            // example, 3 of 40 gives 7.5. It is 0 when there are no appointments.
            var gelmemeYuzde = randevu > 0 ? Sr.Yuvarla(gelmedi / (decimal)randevu * 100m, 1) : 0m;
            var ciro = prim.Ciro;
            // Average revenue per customer. For example, 12000 over 30 customers gives 400. It is
            // 0 when there were no customers.
            var ortalama = prim.MusteriSayisi > 0 ? ciro / prim.MusteriSayisi : 0m;
            var pid = personel.Id;
            // The chart is keyed by first name. A later staff member sharing a first name is keyed
            // by the full name, so each keeps a bar.
            var ilkAd = Sr.IlkAd(personel.Metin("ad_soyad"));
            // If a key with the same text already exists, the full name is used instead. A later
            // entry whose full name also matches an existing key replaces that value.
            cirolar[cirolar.ContainsKey(ilkAd) ? personel.Metin("ad_soyad") : ilkAd] = ciro;
            // The cell order must match the twelve column definitions of the table built below.
            satirlar.Add(new object[]
            {
                SrArayuz.Baglanti(personel.Metin("ad_soyad"), () => Gezgin.Ac("personel", pid)),
                prim.MusteriSayisi.ToString(Inv), prim.Uygulama.ToString(Inv), Tr.ParaBicim(prim.HizmetCirosu),
                Tr.ParaBicim(prim.UrunCirosu), Tr.ParaBicim(prim.PaketCirosu), Tr.ParaBicim(ortalama),
                SrArayuz.CubukYuzde(doluluk.Yuzde), gelmedi + " (%" + Tr.SayiKisa(gelmemeYuzde, 1) + ")",
                SrArayuz.Kalin(Tr.ParaBicim(prim.PrimToplam)), Tr.ParaBicim(prim.BahsisToplami), Tr.ParaBicim(prim.AvansKesinti),
            });
            // The export gets raw numbers instead of formatted text. The counts are cast to long,
            // and the average is rounded.
            csv.Add([personel.Metin("ad_soyad"), (long)prim.MusteriSayisi, (long)prim.Uygulama, prim.HizmetCirosu, prim.UrunCirosu,
                prim.PaketCirosu, Sr.Yuvarla(ortalama), doluluk.Yuzde, gelmedi, gelmemeYuzde, prim.PrimToplam, prim.BahsisToplami, prim.AvansKesinti]);
        }
        // Tablo geniş; kart taşmasın diye yalnız tabloyu yatay kaydırırız.
        UIElement tablo = SrArayuz.YatayKaydir(Ui.Tablo([new TabloSutunu("Personel", false, "1.6*", 100d, false), "Müşteri:sag", "İşlem:sag", "Hizmet:sag", "Ürün:sag", "Paket:sag", "Ort. adisyon:sag",
            new TabloSutunu("Doluluk", false, "Auto", 0d, false), "Gelmeme:sag", "Prim:sag", "Bahşiş:sag", "Avans:sag"], satirlar, emptyText: "Aktif personel yok."));
        // Filter bar with export, then the revenue chart, the scrollable table, and a note on how
        // the figures are computed.
        return new SayfaIcerigi(Ui.Dikey(16d,
            Filtre(b, bas, bit, () => CY.Arayuz.DisaAktar.Tablo(app, $"personel-performans-{bas}-{bit}", "Personel performans",
                ["Personel", "Müşteri", "Uygulama", "Hizmet cirosu", "Ürün cirosu", "Paket cirosu", "Ortalama adisyon", "Doluluk %", "Gelmeme", "Gelmeme %", "Prim", "Bahşiş", "Avans"], csv)),
            Ui.Kart(Ui.CubukGrafik(cirolar.Select(kv => (kv.Key, (double)kv.Value)), "para"), "Personel bazında net ciro"),
            Ui.Kart(tablo, "Performans", null, "Hizmet / ürün / paket: KDV hariç ciro · İşlem: hizmet ve paket seansı uygulaması"),
            Not("Ciro KDV hariçtir; usta–çırak paylaşımlı satırlarda ciro yardımcı payına göre bölünür. Doluluk = işlemde / tamamlanan randevu süreleri ÷ (mesai − mola). Gelmeme oranı randevulu kayıtlar üzerindendir.")));
    }

    // ------------------------------------------------------------------ Hizmet ciro

    private sealed record HizmetCiroSatiri(long HizmetId, string Kategori, string Ad, long N, decimal T, decimal Ind, long Seans);

    /// <summary>
    /// For each service it sums closed sales lines in the range. n counts lines and t sums line
    /// amounts. ind is list price times quantity minus the amount, for plain service lines only.
    /// seans counts package-session lines. For example, quantity 2, list price 500 and amount 850
    /// give a discount of 150.
    /// </summary>
    private static List<HizmetCiroSatiri> HizmetCiroSorgu(Uygulama app, string bas, string bit)
        => app.Db.Satirlar(
            "SELECT k.`hizmet_id`, h.`kategori`, h.`ad`, COUNT(*) AS n, COALESCE(SUM(k.`tutar`),0) AS t, "
            + "COALESCE(SUM(CASE WHEN k.`kalem_turu` = 'hizmet' THEN k.`miktar` * h.`fiyat` - k.`tutar` ELSE 0 END),0) AS ind, "
            + "COALESCE(SUM(CASE WHEN k.`kalem_turu` = 'paket_seansi' THEN 1 ELSE 0 END),0) AS seans "
            + "FROM `adisyon_kalem` k JOIN `adisyon` a ON a.`id` = k.`adisyon_id` JOIN `hizmet` h ON h.`id` = k.`hizmet_id` "
            + "WHERE a.`durum` = 'kapandi' AND a.`tarih_saat` >= ? AND a.`tarih_saat` <= ? "
            + "AND k.`kalem_turu` IN ('hizmet','paket_seansi') GROUP BY k.`hizmet_id`, h.`kategori`, h.`ad`",
            bas + " 00:00:00", bit + " 23:59:59")
            .Select(r => new HizmetCiroSatiri(r.Tam("hizmet_id"), r.Metin("kategori"), r.Metin("ad"), r.Tam("n"), r.Ondalik("t"), r.Ondalik("ind"), r.Tam("seans"))).ToList();

    /// <summary>Hizmet ve kategori bazında ciro; önceki eşit süreli dönemle karşılaştırılır.</summary>
    public static object HizmetCiro(Uygulama app, SayfaBaglami b)
    {
        // The range defaults to the start of the month through today.
        var (bas, bit) = Sr.Aralik(b.Al("bas"), b.Al("bit"), Tr.AyBasi(), Tr.Bugun());
        // The day count is inclusive, so a single-day range gives 1.
        var gun = Tr.GunFarki(bas, bit) + 1;
        // The comparison period ends the day before the start and covers the same number of days.
        // For a range from day 10 to day 16, gun is 7, onceBit is day 9 and onceBas is day 3.
        var onceBit = Tr.TarihEkle(bas, -1, "day");
        var onceBas = Tr.TarihEkle(onceBit, -(gun - 1), "day");
        // Current-period services, highest revenue first. This order drives the table and the
        // export.
        var secilen = HizmetCiroSorgu(app, bas, bit).OrderByDescending(x => x.T).ToList();
        // Indexes the previous period by service id, keeping the first row per id. A service with
        // no sales then simply has no entry.
        var onceki = HizmetCiroSorgu(app, onceBas, onceBit).GroupBy(x => x.HizmetId).ToDictionary(g => g.Key, g => g.First());
        var kategoriler = new OrderedDictionary<string, decimal>(StringComparer.Ordinal);
        var satirlar = new List<object[]>();
        var csv = new List<IReadOnlyList<object>>();
        foreach (var x in secilen)
        {
            // Maps the category code to its display name through Sr.Kategoriler, or keeps the raw
            // code when there is no mapping.
            var anaKategori = Sr.Kategoriler.TryGetValue(x.Kategori, out var ad) ? ad : x.Kategori;
            kategoriler[anaKategori] = (kategoriler.TryGetValue(anaKategori, out var o) ? o : 0m) + x.T;
            // Ortalama fiyat indirim yazıldıktan sonraki net ciroyu içerir; ayrı sütunda gelen indirim eklenmez.
            var normal = x.N - x.Seans;
            var ort = normal > 0 ? x.T / normal : 0m;
            // A service with no sales in the previous period compares against 0.
            var onceCiro = onceki.TryGetValue(x.HizmetId, out var p) ? p.T : 0m;
            // Percentage change rounded to one decimal. For example, 1000 rising to 1250 gives
            // 25.0. When the previous revenue is 0 the change is null and shows as a dash.
            var degisim = onceCiro > 0m ? Sr.Yuvarla((x.T - onceCiro) / onceCiro * 100m, 1) : (decimal?)null;
            var hid = x.HizmetId;
            // In the change cell, negatives are shown through SrArayuz.Eksi, positives get a
            // leading "+", and zero has no sign.
            satirlar.Add(new object[]
            {
                anaKategori, SrArayuz.Baglanti(x.Ad, () => Gezgin.Ac("hizmet", hid)),
                x.N.ToString(Inv), x.Seans.ToString(Inv), SrArayuz.Kalin(Tr.ParaBicim(x.T)), Tr.ParaBicim(ort), Tr.ParaBicim(x.Ind),
                Tr.ParaBicim(onceCiro),
                degisim is null ? Tire() : (degisim < 0m ? SrArayuz.Eksi(Tr.SayiKisa(degisim, 1) + "%") : (degisim > 0m ? "+" : string.Empty) + Tr.SayiKisa(degisim, 1) + "%"),
            });
            // The export keeps the change as a nullable number, so a missing comparison stays
            // empty instead of 0.
            csv.Add([anaKategori, x.Ad, x.N, x.Seans, Sr.Yuvarla(x.T), Sr.Yuvarla(ort), Sr.Yuvarla(x.Ind), Sr.Yuvarla(onceCiro), degisim]);
        }
        // The category sums add up every current-period revenue, so this equals the total of x.T.
        var toplam = kategoriler.Values.Sum();
        // The previous total also includes services that sold nothing in the current period, which
        // have no row in the table.
        var oncekiToplam = onceki.Values.Sum(h => h.T);
        var ozet = SrArayuz.KutuIzgarasi(4,
            Ui.Istatistik("Hizmet cirosu", Tr.ParaBicim(toplam), "para", "yesil", $"Önceki dönem {Tr.ParaBicim(oncekiToplam)}"),
            Ui.Istatistik("Uygulama", secilen.Sum(x => x.N).ToString(Inv), "yildiz", "mavi"),
            Ui.Istatistik("İndirim (liste fiyatına göre)", Tr.ParaBicim(secilen.Sum(x => x.Ind)), "yuzde", "turuncu"),
            Ui.Istatistik("Karşılaştırma dönemi", KisaTarih(onceBas) + " – " + KisaTarih(onceBit), "takvim", "gri", Tr.TarihBicim(onceBas) + " – " + Tr.TarihBicim(onceBit)));
        // Chart categories are sorted by revenue, largest first, independent of the table order.
        var grafik = kategoriler.OrderByDescending(kv => kv.Value).Select(kv => (kv.Key, (double)kv.Value));
        return new SayfaIcerigi(Ui.Dikey(16d,
            Filtre(b, bas, bit, () => CY.Arayuz.DisaAktar.Tablo(app, $"hizmet-ciro-{bas}-{bit}", "Hizmet ciro",
                ["Kategori", "Hizmet", "Uygulama", "Paket seansı", "Ciro (KDV dahil)", "Ortalama fiyat", "İndirim", "Önceki dönem ciro", "Değişim %"], csv)),
            ozet,
            Ui.Kart(Ui.CubukGrafik(grafik, "para"), "Kategoriye göre ciro"),
            Ui.Kart(Ui.Tablo([new TabloSutunu("Kategori", false, "1.2*", 0d, false), new TabloSutunu("Hizmet", false, "2*", 140d, false), "Uygulama:sag", "Paket seansı:sag", "Ciro:sag", "Ort. fiyat:sag", "İndirim:sag", "Önceki dönem:sag", "Değişim:sag"], satirlar, emptyText: "Bu aralıkta kapanmış hizmet satışı yok."), "Hizmet bazında"),
            Not("Ciro adisyon satır tutarlarıdır (KDV dahil, genel indirim dağıtılmadan). Paket seansları paket satışında tahsil edildiği için burada 0 TL ile sayılır; paket satışları «Paket bakiye» raporundadır.")));
    }

    // ---------------------------------------------------------------- Paket bakiye yaşlandırma

    /// <summary>Aktif paketler, ertelenmiş gelir (kalan seans × seans değeri) ve dönemde satılanlar.</summary>
    public static object PaketBakiye(Uygulama app, SayfaBaglami b)
    {
        // The range defaults to the first day of the current year through today. It affects only
        // the sales-by-package query.
        var (bas, bit) = Sr.Aralik(b.Al("bas"), b.Al("bit"), Saat.Simdi.Year.ToString("0000", Inv) + "-01-01", Tr.Bugun());
        // Lists active and frozen packages ordered by expiry date, ignoring the chosen range.
        var paketler = app.Listele("musteri_paket", new Kosul { ["durum"] = new[] { "aktif", "donduruldu" } }, "son_kullanma_tarihi ASC", 2000);
        // The cutoff is 30 days from today. An expiry on or before it counts as near.
        var esik = Tr.TarihEkle(Tr.Bugun(), 30, "day");
        var satirlar = new List<object[]>();
        var csv = new List<IReadOnlyList<object>>();
        // Running totals for the summary boxes, updated once per package.
        long kalanToplam = 0;
        long suresiYakin = 0;
        decimal ertelenmis = 0m, borc = 0m;
        foreach (var pkt in paketler)
        {
            var kalan = pkt.Tam("kalan_seans");
            // Deferred value is remaining sessions times session value. For example, 4 sessions at
            // 250 give 1000.
            var deger = kalan * pkt.Ondalik("seans_degeri");
            kalanToplam += kalan;
            ertelenmis += deger;
            borc += pkt.Ondalik("kalan_borc");
            // The dates are compared as ordinal text. Expiries already in the past are also on or
            // before the cutoff and count as near. An empty expiry never does.
            var yakin = !pkt.Bos("son_kullanma_tarihi") && string.CompareOrdinal(pkt.Metin("son_kullanma_tarihi"), esik) <= 0;
            if (yakin) suresiYakin++;
            var pid = pkt.Id;
            var musteri = Sr.Ad(app, "musteri", pkt["musteri_id"], "ad_soyad");
            var paketAdi = Sr.Ad(app, "paket_tanim", pkt["paket_tanim_id"], "ad");
            // Row cells: package number link, customer and package name, sale date, remaining over
            // total sessions, session value, deferred value, outstanding debt, expiry and status.
            satirlar.Add([SrArayuz.Baglanti(pkt.Metin("paket_no"), () => Gezgin.Ac("musteri_paket", pid)),
                SrArayuz.IkiSatir(musteri, paketAdi), Tr.TarihBicim(pkt["satis_tarihi"]), kalan + " / " + pkt.Tam("toplam_seans"),
                Tr.ParaBicim(pkt["seans_degeri"]), SrArayuz.Kalin(Tr.ParaBicim(deger)),
                pkt.Ondalik("kalan_borc") > 0m ? SrArayuz.Eksi(Tr.ParaBicim(pkt["kalan_borc"])) : Tr.ParaBicim(0m),
                yakin ? Renkli(Tr.TarihBicim(pkt["son_kullanma_tarihi"]), "WarnBrush") : Tr.TarihBicim(pkt["son_kullanma_tarihi"]),
                SrArayuz.SecimRozeti(app, "musteri_paket", "durum", pkt["durum"])]);
            // The export mirrors the row with rounded plain numbers and the status display text.
            csv.Add([pkt.Metin("paket_no"), musteri, paketAdi, Tr.TarihBicim(pkt["satis_tarihi"]), pkt.Tam("toplam_seans"),
                kalan, Sr.Yuvarla(pkt.Ondalik("seans_degeri")), Sr.Yuvarla(deger), Sr.Yuvarla(pkt.Ondalik("kalan_borc")),
                Tr.TarihBicim(pkt["son_kullanma_tarihi"]), app.Goster("musteri_paket", "durum", pkt["durum"])]);
        }
        // Package sales in the chosen range, excluding refunded ones, grouped by package
        // definition with the largest revenue first. Usage is used sessions over total sessions
        // for the group. For example, 30 of 120 gives 25. When total sessions is 0 a dash is
        // shown.
        var satis = app.Db.Satirlar(
            "SELECT `paket_tanim_id`, COUNT(*) AS n, COALESCE(SUM(`toplam_tutar`),0) AS t, "
            + "COALESCE(SUM(`kullanilan_seans`),0) AS ks, COALESCE(SUM(`toplam_seans`),0) AS ts FROM `musteri_paket` "
            + "WHERE `satis_tarihi` >= ? AND `satis_tarihi` <= ? AND `durum` <> 'iade' GROUP BY `paket_tanim_id` ORDER BY t DESC", bas, bit)
            .Select(s => (object[])[Sr.Ad(app, "paket_tanim", s["paket_tanim_id"], "ad"), s.Tam("n").ToString(Inv),
                Tr.ParaBicim(s["t"]), s.Tam("ts") > 0 ? "%" + Tr.SayiKisa(s.Tam("ks") / (decimal)s.Tam("ts") * 100m, 1) : "—"]).ToList();
        // The package count is the number of rows loaded above, and the sessions total is summed
        // from the same rows.
        var ozet = SrArayuz.KutuIzgarasi(4,
            Ui.Istatistik("Aktif / dondurulmuş paket", paketler.Count.ToString(Inv), "katman", "mavi"),
            Ui.Istatistik("Kullanılmamış seans", Tr.SayiBicim(kalanToplam, 0), "simsek", "mor"),
            Ui.Istatistik("Ertelenmiş gelir (seans borcu)", Tr.ParaBicim(ertelenmis), "hesap", "turuncu", "Salonun müşterilere seans borcu"),
            Ui.Istatistik("Tahsil edilecek paket borcu", Tr.ParaBicim(borc), "cuzdan", "kirmizi", suresiYakin + " paketin süresi 30 günde doluyor"));
        // The customer and package column sets a minimum width of 150. The other text columns size
        // to their content.
        var tablo = Ui.Tablo([new TabloSutunu("Paket no", false, "Auto", 0d, false), new TabloSutunu("Müşteri / paket", false, "*", 150d, true), new TabloSutunu("Satış", false, "Auto", 0d, false),
            new TabloSutunu("Kalan / toplam", false, "Auto", 0d, false), "Seans değeri:sag", "Ertelenmiş:sag", "Kalan borç:sag", new TabloSutunu("Son kullanma", false, "Auto", 0d, false), new TabloSutunu("Durum", false, "Auto", 0d, false)], satirlar, emptyText: "Aktif paket yok.");
        var satisTablo = Ui.Tablo([new TabloSutunu("Paket", false, "*", 0d, false), "Satış adedi:sag", "Satış tutarı:sag", "Kullanım oranı:sag"], satis, emptyText: "Seçilen aralıkta paket satışı yok.");
        // The export file is named with today's date rather than the range, because the exported
        // package list does not depend on the range.
        return new SayfaIcerigi(Ui.Dikey(16d,
            Filtre(b, bas, bit, () => CY.Arayuz.DisaAktar.Tablo(app, $"paket-bakiye-{Tr.Bugun()}", "Paket bakiye",
                ["Paket no", "Müşteri", "Paket", "Satış", "Toplam seans", "Kalan seans", "Seans değeri", "Ertelenmiş gelir", "Kalan borç", "Son kullanma", "Durum"], csv)),
            ozet,
            Ui.Kart(tablo, "Aktif paketler (son kullanma tarihine göre)"),
            Ui.Kart(satisTablo, $"Paket bazında satış ({Tr.TarihBicim(bas)} – {Tr.TarihBicim(bit)})"),
            Not("Ertelenmiş gelir = kalan seans × seans değeri (paket tutarı ÷ toplam seans, hediye seanslar dahil). Tarih aralığı yalnız «Paket bazında satış» tablosunu etkiler.")));
    }

    // ---------------------------------------------------------------- Kayıp müşteri

    /// <summary>Geri kazanım için son hizmetini geçen eşik gün kuralına uyan müşteriler.</summary>
    public static object KayipMusteri(Uygulama app, SayfaBaglami b)
    {
        // The customer list comes from Sr.KayipMusteriler already filtered, and it is shown in the
        // order returned.
        var liste = Sr.KayipMusteriler(app);
        var satirlar = new List<object[]>();
        // Counts the customers with commercial-message consent, who are the ones that can be
        // messaged.
        long mesajVerilebilir = 0;
        decimal ziyaretBasiKayip = 0m;
        foreach (var x in liste)
        {
            var m = x.M;
            if (m.Bool("ticari_ileti_onay")) mesajVerilebilir++;
            // Adds each customer's average spend per visit. For example, 6000 over 12 visits adds
            // 500. Customers with zero visits add nothing, which avoids dividing by zero.
            ziyaretBasiKayip += m.Tam("ziyaret_sayisi") > 0 ? m.Ondalik("toplam_harcama") / m.Tam("ziyaret_sayisi") : 0m;
            var mid = m.Id;
            // The customer cell shows name and phone and opens the customer record on click.
            satirlar.Add([SrArayuz.IkiSatir(m.Metin("ad_soyad"), Tr.TelefonBicim(m.MetinVeyaNull("telefon")), false, () => Gezgin.Ac("musteri", mid)),
                Tr.TarihBicim(m["son_ziyaret_tarihi"]), SrArayuz.ZenginMetin("**" + x.Gecen + "** / " + x.Esik),
                x.Hizmet.Length > 0 ? x.Hizmet : "—", Tr.ParaBicim(m["toplam_harcama"]), m.Tam("ziyaret_sayisi").ToString(Inv),
                Sr.Ad(app, "personel", m["tercih_personel_id"], "ad_soyad"),
                m.Bool("ticari_ileti_onay") ? Ui.Rozet("Onaylı", "yesil") : Ui.Rozet("Onay yok", "gri"),
                x.SonMesaj is not null ? Ui.Rozet(Tr.TarihBicim(x.SonMesaj), "mavi") : Tire()]);
        }
        // This page has no date range, so the top row holds its own export button and a link to
        // the messaging page instead of Filtre.
        var ustSira = Ui.Yatay(8d,
        [
            Ui.Buton("Excel'e aktar", "hayalet", "excel", () => CY.Arayuz.DisaAktar.Tablo(app, $"kayip-musteriler-{Tr.Bugun()}", "Kayıp müşteriler",
                ["Müşteri", "Telefon", "Son ziyaret", "Geçen gün", "Eşik gün", "Son hizmet", "Toplam harcama", "Ziyaret", "Tercih personel", "Ticari ileti onayı", "Son geri kazanım mesajı"],
                liste.Select(x => (IReadOnlyList<object>)[x.M.Metin("ad_soyad"), Tr.TelefonBicim(x.M.MetinVeyaNull("telefon")), Tr.TarihBicim(x.M["son_ziyaret_tarihi"]),
                    (long)x.Gecen, (long)x.Esik, x.Hizmet, Sr.Yuvarla(x.M.Ondalik("toplam_harcama")), x.M.Tam("ziyaret_sayisi"),
                    Sr.Ad(app, "personel", x.M["tercih_personel_id"], "ad_soyad"),
                    x.M.Bool("ticari_ileti_onay") ? "Evet" : "Hayır", x.SonMesaj is not null ? Tr.TarihSaatBicim(x.SonMesaj) : string.Empty]))),
            Ui.Buton("Geri kazanım mesajları", "basari", "mesaj", () => Gezgin.Sayfa("mesaj", new { sekme = "kayip" })),
        ]);
        // Three boxes: the list size, the consenting count, and the summed per-visit revenue.
        var ozet = SrArayuz.KutuIzgarasi(3,
            Ui.Istatistik("Kayıp müşteri", liste.Count.ToString(Inv), "kullanicilar", "kirmizi"),
            Ui.Istatistik("Mesaj gönderilebilir (onaylı)", mesajVerilebilir.ToString(Inv), "mesaj", "yesil"),
            Ui.Istatistik("Ziyaret başı kayıp ciro", Tr.ParaBicim(ziyaretBasiKayip), "para", "turuncu", "Her biri bir kez gelse"));
        // Column definitions must follow the nine cells added per row above.
        var tablo = Ui.Tablo([new TabloSutunu("Müşteri", false, "1.6*", 140d, false), new TabloSutunu("Son ziyaret", false, "Auto", 0d, false), new TabloSutunu("Geçen / eşik gün", false, "Auto", 0d, false),
            new TabloSutunu("Son hizmet", false, "1.4*", 0d, false), "Harcama:sag", "Ziyaret:sag", new TabloSutunu("Tercih", false, "1.2*", 0d, false),
            new TabloSutunu("Ticari ileti", false, "Auto", 0d, false), new TabloSutunu("Son mesaj", false, "Auto", 0d, false)], satirlar, emptyText: "Kayıp müşteri yok.");
        // The note shows the loss multiplier setting, which defaults to 1.5.
        return new SayfaIcerigi(Ui.Dikey(16d, ustSira, ozet,
            Ui.Kart(tablo, "Kayıp müşteriler (toplam harcamaya göre)"),
            Not($"Eşik = son hizmetin tekrar günü × kayıp çarpanı ({Tr.SayiKisa(app.SektorAyarOndalik("kayip_carpani", 1.5m), 2)}). İleri tarihli randevusu olan ve kara listedeki müşteriler hariçtir.")));
    }

    // ---------------------------------------------------------------- Gelmeme + iptal analizi

    /// <summary>
    /// Gelmeyen + iptal analizi; ücretsiz iptal süresinden geç yapılan iptaller ayrıca sayılır.
    /// </summary>
    public static object NoshowIptal(Uygulama app, SayfaBaglami b)
    {
        // The range defaults to the last 90 days through today.
        var (bas, bit) = Sr.Aralik(b.Al("bas"), b.Al("bit"), Tr.TarihEkle(Tr.Bugun(), -90, "day"), Tr.Bugun());
        var db = app.Db;
        // The subquery takes the staff member on the appointment's lowest-id line as its main
        // staff. Only scheduled appointments in the listed statuses are loaded.
        var randevular = db.Satirlar(
            "SELECT r.*, (SELECT rk.`personel_id` FROM `randevu_kalem` rk WHERE rk.`randevu_id` = r.`id` ORDER BY rk.`id` LIMIT 1) AS ana_personel "
            + "FROM `randevu` r WHERE r.`tur` = 'randevulu' AND r.`tarih` >= ? AND r.`tarih` <= ? "
            + "AND r.`durum` IN ('tamamlandi','gelmedi','iptal','islemde','geldi')", bas, bit);
        // The free-cancellation window in hours, defaulting to 24.
        var ucretsizSaat = app.SektorAyarOndalik("ucretsiz_iptal_saat", 24m);
        long toplam = 0, gelmedi = 0, iptal = 0, gecIptal = 0;
        // Counts of no-shows and cancellations per channel, staff, weekday and start hour, each in
        // first-seen order.
        var dagilim = new Dictionary<string, OrderedDictionary<string, long>>(StringComparer.Ordinal)
        {
            ["kaynak"] = new(StringComparer.Ordinal), ["personel"] = new(StringComparer.Ordinal), ["gun"] = new(StringComparer.Ordinal), ["saat"] = new(StringComparer.Ordinal),
        };
        // For each reminder group, index 0 counts all appointments and index 1 counts no-shows.
        var hatirlatmaGruplari = new Dictionary<string, long[]>(StringComparer.Ordinal)
        {
            ["evet"] = [0, 0], ["hayir"] = [0, 0],
        };
        var csv = new List<IReadOnlyList<object>>();
        foreach (var r in randevular)
        {
            // The total includes every loaded status, cancellations too, so it is the denominator
            // of the no-show rate.
            toplam++;
            var durum = r.Metin("durum");
            var kotuDurum = durum == "gelmedi" || durum == "iptal";
            if (durum == "gelmedi") gelmedi++;
            if (durum == "iptal")
            {
                iptal++;
                // Builds the start time from the date and start hour with seconds added. A
                // cancellation counts as late when it came less than the window before the start.
                // For example, a start at 14:00 cancelled at 20:00 the day before is 18 hours
                // before, so it is late under 24. If either time fails to parse, the cancellation
                // is not counted as late.
                if (Sr.TarihSaatCoz(r.Metin("tarih") + " " + r.Metin("baslangic_saati") + ":00") is { } randevu
                    && Sr.TarihSaatCoz(r.MetinVeyaNull("iptal_zamani")) is { } iptalAni
                    && (randevu - iptalAni).TotalHours < (double)ucretsizSaat)
                    gecIptal++;
            }
            // Reminder groups cover all loaded appointments, so the no-show rate per group
            // compares like with like.
            var hatirlatma = r.Bool("hatirlatma_24s") ? "evet" : "hayir";
            hatirlatmaGruplari[hatirlatma][0]++;
            if (durum == "gelmedi") hatirlatmaGruplari[hatirlatma][1]++;
            // Only no-shows and cancellations feed the distributions and the export.
            if (!kotuDurum) continue;
            var kanal = app.Goster("randevu", "kaynak", r["kaynak"]);
            var personel = Sr.Ad(app, "personel", r["ana_personel"], "ad_soyad");
            var saat = r.Metin("baslangic_saati");
            // An empty channel or staff name becomes a dash. The hour bucket keeps the first two
            // characters, so "09:30" becomes "09:00".
            var gruplar = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["kaynak"] = kanal.Length > 0 ? kanal : "—",
                ["personel"] = personel.Length > 0 ? personel : "—",
                ["gun"] = Sr.GunAdiBul(r.Metin("tarih")),
                ["saat"] = (saat.Length >= 2 ? saat[..2] : saat) + ":00",
            };
            // Increments the matching key in each of the four distributions, starting at 1 for a
            // new key.
            foreach (var (grup, anahtar) in gruplar)
                dagilim[grup][anahtar] = dagilim[grup].TryGetValue(anahtar, out var o) ? o + 1 : 1;
            // One export row per no-show or cancellation, with status and deposit codes translated
            // when a display name exists.
            csv.Add([r.Metin("randevu_no"), Tr.TarihBicim(r["tarih"]), saat, SrArayuz.MusteriAdi(app, r), gruplar["personel"], gruplar["kaynak"],
                Sr.RandevuDurum.TryGetValue(durum, out var dt) ? dt : durum, Tr.TarihSaatBicim(r["iptal_zamani"]),
                Sr.KaporaDurum.TryGetValue(r.Metin("kapora_durumu"), out var kd) ? kd : string.Empty, r.Bool("hatirlatma_24s") ? "Evet" : "Hayır"]);
        }
        // Sums forfeited deposits recorded as cash movements over the same days, using full-day
        // time bounds.
        decimal YananKapora() => db.DegerOndalik(
            "SELECT COALESCE(SUM(`tutar`),0) FROM `kasa_hareket` WHERE `kategori` = 'yanan_kapora' AND `tarih_saat` >= ? AND `tarih_saat` <= ?", bas + " 00:00:00", bit + " 23:59:59");
        var yanan = YananKapora();
        // No-shows as a share of all loaded appointments, rounded to one decimal. For example, 6
        // of 120 gives 5.0. It is 0 when nothing was loaded.
        var noshowYuzde = toplam > 0 ? Sr.Yuvarla(gelmedi / (decimal)toplam * 100m, 1) : 0m;
        // Always two rows, for appointments with and without a reminder, even when a group is
        // empty.
        var hatirlatmaSatirlari = new[]
        {
            ("evet", "24 saat hatırlatması gönderilen"),
            ("hayir", "Hatırlatma gönderilmeyen"),
        }.Select(x =>
        {
            var adet = hatirlatmaGruplari[x.Item1][0];
            var gelmeyen = hatirlatmaGruplari[x.Item1][1];
            // The rate is 0 when a group has no appointments.
            return (object[])[x.Item2, adet.ToString(Inv), gelmeyen.ToString(Inv), SrArayuz.Kalin("%" + Tr.SayiKisa(adet > 0 ? gelmeyen / (decimal)adet * 100m : 0m, 1))];
        }).ToList();
        // The late-cancellation label casts the window to long, which drops any fraction, so 1.5
        // hours shows as 1.
        var ozet = SrArayuz.KutuIzgarasi(4,
            Ui.Istatistik("Gelmeyen (no-show)", gelmedi.ToString(Inv), "uyari", "kirmizi", $"Oran %{Tr.SayiKisa(noshowYuzde, 1)} ({toplam} randevuda)"),
            Ui.Istatistik("İptal", iptal.ToString(Inv), "kapat", "gri", $"Geç iptal ({(long)ucretsizSaat} saatten az): {gecIptal}"),
            Ui.Istatistik("Yanan kapora geliri", Tr.ParaBicim(yanan), "alev", "turuncu"),
            Ui.Istatistik("Kayıp randevu", (gelmedi + iptal).ToString(Inv), "takvim", "mor"));
        var hatirlatmaTablo = Ui.Kart(Ui.Tablo([new TabloSutunu("Grup", false, "*", 0d, false), "Randevu:sag", "Gelmeyen:sag", "Gelmeme oranı:sag"], hatirlatmaSatirlari, emptyText: "Kayıt bulunamadı."), "Hatırlatmanın etkisi");
        // A local helper that builds a two-column card for one distribution.
        UIElement Tablo(string baslik, IEnumerable<KeyValuePair<string, long>> veri)
        {
            var satirlar = veri.Select(kv => (object[])[kv.Key, kv.Value.ToString(Inv)]).ToList();
            return Ui.Kart(Ui.Tablo([new TabloSutunu(baslik, false, "*", 0d, false), "Gelmeyen + iptal:sag"], satirlar, emptyText: "Kayıt yok."), baslik + " dağılımı");
        }
        // The ten customers with the highest no-show count. This list comes from the customer
        // record and ignores the chosen range.
        var enCok = app.Listele("musteri", new Kosul { ["no_show_sayisi >"] = 0 }, "no_show_sayisi DESC", 10);
        var enCokSatirlar = enCok.Select(m =>
        {
            var mid = m.Id;
            // The blacklist cell is null when the customer is not blacklisted, which leaves the
            // unnamed column empty.
            return (object[])[SrArayuz.Baglanti(m.Metin("ad_soyad"), () => Gezgin.Ac("musteri", mid)), m.Tam("no_show_sayisi").ToString(Inv), m.Bool("kara_liste") ? Ui.Rozet("Kara liste", "kirmizi") : null, m.Tam("ziyaret_sayisi").ToString(Inv)];
        }).ToList();
        // Hours are ordered by key, so they read in time order. The other distributions are
        // ordered by count, highest first.
        var ust = Ui.Izgara([
            Tablo("Randevu kanalı", dagilim["kaynak"].OrderByDescending(kv => kv.Value)),
            Tablo("Personel", dagilim["personel"].OrderByDescending(kv => kv.Value)),
            Tablo("Gün", dagilim["gun"].OrderByDescending(kv => kv.Value)),
            Tablo("Saat", dagilim["saat"].OrderBy(kv => kv.Key, StringComparer.Ordinal))],
            2, 16d, 320d);
        var enCokTablo = Ui.Kart(Ui.Tablo([new TabloSutunu("Müşteri", false, "2*", 0d, false), "Gelmeme:sag", new TabloSutunu(string.Empty, false, "Auto", 0d, false), "Ziyaret:sag"], enCokSatirlar, emptyText: "Gelmeme kaydı olan müşteri yok."), "En çok gelmeyen müşteriler");
        // Filter bar with export, summary boxes, reminder effect, the four distributions, then the
        // top no-show customers.
        return new SayfaIcerigi(Ui.Dikey(16d,
            Filtre(b, bas, bit, () => CY.Arayuz.DisaAktar.Tablo(app, $"noshow-iptal-{bas}-{bit}", "Gelmeme ve iptal",
                ["Randevu", "Tarih", "Saat", "Müşteri", "Personel", "Kanal", "Durum", "İptal zamanı", "Kapora", "24 saat hatırlatması"], csv)),
            ozet, hatirlatmaTablo, ust, enCokTablo));
    }

    // ------------------------------------------------------------ e-Arşiv bekleyenler

    private static string AdisyonOzeti(Uygulama app, Kayit a) => string.Join(", ", app.Kalemler("adisyon", a.Id).Select(
        k => (k.Metin("kalem_turu") == "urun" ? Sr.Ad(app, "urun", k["urun_id"], "ad") : k.Metin("kalem_turu") == "paket_satisi" ? Sr.Ad(app, "paket_tanim", k["paket_tanim_id"], "ad") : Sr.Ad(app, "hizmet", k["hizmet_id"], "ad"))
        + (k.Ondalik("miktar") != 1m ? " ×" + Tr.SayiKisa(k["miktar"], 2) : string.Empty)));

    /// <summary>e-Arşiv yasal faturayı kesip GİB'e gönderir; program bu adıma girmez. Bekleyen satışlar listelenir.</summary>
    public static object Earsiv(Uygulama app, SayfaBaglami b)
    {
        // The range only feeds the "all sales" export. The pending list below ignores it.
        var (bas, bit) = Sr.Aralik(b.Al("bas"), b.Al("bit"), Tr.AyBasi(), Tr.Bugun());
        // Lists closed sales whose document state is waiting for an e-archive invoice, oldest
        // first.
        var bekleyen = app.Listele("adisyon", new Kosul { ["durum"] = "kapandi", ["belge_durumu"] = "earsiv_bekliyor" }, "tarih_saat ASC", 1000);
        var satirlar = new List<object[]>();
        decimal toplam = 0m;
        var bugun = Tr.Bugun();
        foreach (var a in bekleyen)
        {
            // The running total feeds the table's footer row.
            toplam += a.Ondalik("toplam");
            var zaman = a.Metin("tarih_saat");
            // Days from the sale date to today, using the first ten characters of the timestamp.
            var gecen = Tr.GunFarki(zaman.Length >= 10 ? zaman[..10] : zaman, bugun);
            var tarihHucresi = new WrapPanel();
            tarihHucresi.Children.Add(Ui.Yazi(Tr.TarihSaatBicim(a["tarih_saat"])));
            // The age suffix appears only from one day on. Up to 5 days uses the warning brush and
            // more uses the danger brush, so 3 days is a warning and 6 is danger.
            if (gecen > 0)
                tarihHucresi.Children.Add(Renkli(" (" + gecen + " gün)", gecen > 5 ? "DangerBrush" : "WarnBrush"));
            // «Kesildi» fatura numarası ister; satıra gömülü küçük bir alan, ayrı bir pencere ismektense.
            var aid = a.Id;
            // A per-row text box for the invoice number. The button closure reads no.Deger when
            // clicked, not when the row is built.
            var no = Ui.Metin(null, null, "e-Arşiv no");
            no.Width = 150d;
            // SrArayuz.Dene runs the marking. On failure the method returns without refreshing. On
            // success other views are notified through Duyur("adisyon") and the list reloads.
            var isle = SrArayuz.KucukButon("Kesildi", "ikincil", "tik", () =>
            {
                if (!SrArayuz.Dene(app, () => SrIslemler.EarsivKesildi(app, aid, no.Deger))) return;
                SrArayuz.Duyur("adisyon");
                b.Yenile();
            });
            isle.Margin = new Thickness(6d, 0d, 0d, 0d);
            isle.VerticalAlignment = VerticalAlignment.Center;
            // The number box and the button sit side by side in the last cell.
            var sag = new StackPanel { Orientation = Orientation.Horizontal, Children = { no, isle } };
            // The pre-tax amount is the total minus VAT. The invoice title falls back to the
            // customer's name, and the tax number falls back to a fixed text.
            satirlar.Add([tarihHucresi, SrArayuz.Baglanti(a.Metin("adisyon_no"), () => Gezgin.Ac("adisyon", aid)),
                SrArayuz.IkiSatir(Sr.DoluMu(a["fatura_unvan"]) ?? Sr.Ad(app, "musteri", a["musteri_id"], "ad_soyad"),
                    Sr.DoluMu(a["fatura_vkn_tckn"]) ?? "VKN/TCKN yok (nihai tüketici)"),
                Tr.ParaBicim(a.Ondalik("toplam") - a.Ondalik("kdv_tutari")), Tr.ParaBicim(a["kdv_tutari"]), SrArayuz.Kalin(Tr.ParaBicim(a["toplam"])), sag]);
        }
        // Passing null leaves the filter bar without an export button, since this page places its
        // two exports in the row below.
        UIElement ust = Filtre(b, bas, bit, null);
        var ustSira = Ui.Yatay(8d,
        [
            Ui.Buton("Bekleyenler (Excel)", "ikincil", "excel", () =>
            {
                // Built only when clicked. Each sale's customer is loaded for phone and e-mail,
                // and the tax number falls back to the fixed number given in the notice.
                // AdisyonOzeti lists the line names, chosen by line type (product, package sale,
                // otherwise service), adding "×" and the quantity when it is not 1.
                var icerik = bekleyen.Select(a =>
                {
                    var musteri = Sr.Satir(app, "musteri", a["musteri_id"]);
                    return (IReadOnlyList<object>)[Tr.TarihBicim(a["tarih_saat"]), a.Metin("adisyon_no"), Sr.DoluMu(a["fatura_unvan"]) ?? musteri?.Metin("ad_soyad") ?? string.Empty,
                        Sr.DoluMu(a["fatura_vkn_tckn"]) ?? "11111111111", musteri is not null ? Tr.TelefonBicim(musteri.MetinVeyaNull("telefon")) : string.Empty,
                        musteri?.Metin("e_posta") ?? string.Empty, Sr.Yuvarla(a.Ondalik("toplam") - a.Ondalik("kdv_tutari")), Sr.Yuvarla(a.Ondalik("kdv_tutari")),
                        Sr.Yuvarla(a.Ondalik("toplam")), AdisyonOzeti(app, a)];
                });
                CY.Arayuz.DisaAktar.Tablo(app, $"earsiv-bekleyen-{Tr.Bugun()}", "e-Arşiv bekleyen", ["Tarih", "Adisyon no", "Alıcı ünvanı", "VKN / TCKN", "Telefon", "E-posta", "Matrah", "KDV", "Toplam", "Açıklama"], icerik);
            }),
            Ui.Buton("Dönemin tüm satışları (Excel)", "hayalet", "excel", () =>
            {
                // Every closed sale in the range with full-day time bounds, oldest first,
                // including payment split, document state and invoice number.
                var icerik = app.Listele("adisyon", new Kosul { ["durum"] = "kapandi", ["tarih_saat >="] = bas + " 00:00:00", ["tarih_saat <="] = bit + " 23:59:59" }, "tarih_saat ASC", 20000)
                    .Select(a => (IReadOnlyList<object>)[Tr.TarihSaatBicim(a["tarih_saat"]), a.Metin("adisyon_no"), Sr.Ad(app, "musteri", a["musteri_id"], "ad_soyad"),
                        a.Metin("fatura_vkn_tckn"), a.Metin("fatura_unvan"),
                        Sr.Yuvarla(a.Ondalik("toplam") - a.Ondalik("kdv_tutari")), Sr.Yuvarla(a.Ondalik("kdv_tutari")), Sr.Yuvarla(a.Ondalik("toplam")), Sr.Yuvarla(a.Ondalik("kapora_mahsup")),
                        Sr.Yuvarla(a.Ondalik("nakit")), Sr.Yuvarla(a.Ondalik("kart")), Sr.Yuvarla(a.Ondalik("havale")), Sr.Yuvarla(a.Ondalik("acik_hesap")),
                        app.Goster("adisyon", "belge_durumu", a["belge_durumu"]), a.Metin("e_arsiv_no"), AdisyonOzeti(app, a)]);
                CY.Arayuz.DisaAktar.Tablo(app, $"satislar-{bas}-{bit}", "Satışlar",
                    ["Tarih", "Adisyon no", "Müşteri", "VKN / TCKN", "Ünvan", "Matrah", "KDV", "Toplam", "Kapora mahsubu", "Nakit", "Kart", "Havale", "Açık hesap", "Belge durumu", "e-Arşiv no", "Satırlar"], icerik);
            }),
        ]);
        // The notice tells users to type the invoice number and mark the row, and states how empty
        // tax numbers are exported.
        UIElement not = Ui.Uyari("Program e-Arşiv faturası düzenlemez ve GİB'e göndermez. Bu liste, entegratör portalına ya da muhasebe programına aktarım için hazırlanır; faturayı kestikten sonra numarasını yazıp «Kesildi» ile işaretleyin. VKN/TCKN boş satırlar nihai tüketici (11111111111) olarak dışa aktarılır.", "bilgi");
        // The footer row puts the overall total under the Toplam column and appears only when
        // there are pending rows.
        var tablo = Ui.Tablo([new TabloSutunu("Tarih", false, "Auto", 0d, false), new TabloSutunu("Adisyon", false, "Auto", 0d, false), new TabloSutunu("Alıcı", false, "1.6*", 150d, false), "Matrah:sag", "KDV:sag", "Toplam:sag", new TabloSutunu(string.Empty, false, "Auto", 0d, false)], satirlar,
            bekleyen.Count > 0 ? [null, null, "Toplam", null, null, Tr.ParaBicim(toplam), null] : null, emptyText: "e-Arşiv bekleyen satış yok.");
        // The card title shows how many sales are pending.
        return new SayfaIcerigi(Ui.Dikey(16d, ust, ustSira, not, Ui.Kart(tablo, $"e-Arşiv bekleyen satışlar ({bekleyen.Count})")));
    }

    // ------------------------------------------------------- Hizmet fiyat tarifesi

    /// <summary>Aktif hizmet ve paket fiyatları; işyerinde asılan tarife ve müşteriye verilen çıktı.</summary>
    public static object FiyatTarifesi(Uygulama app, SayfaBaglami b)
    {
        // Service groups in first-seen order. Services come sorted by category code, so groups
        // follow that order, and codes that map to the same display name merge into one group.
        var gruplar = new OrderedDictionary<string, List<Kayit>>(StringComparer.Ordinal);
        foreach (var h in app.Listele("hizmet", new Kosul { ["aktif"] = 1 }, "kategori ASC, sira ASC, ad ASC"))
        {
            // Maps the category code to its display name, or keeps the raw code when there is
            // none.
            var anaKategori = Sr.Kategoriler.TryGetValue(h.Metin("kategori"), out var ad) ? ad : h.Metin("kategori");
            if (!gruplar.TryGetValue(anaKategori, out var liste))
                gruplar[anaKategori] = liste = [];
            liste.Add(h);
        }
        var paketler = app.Listele("paket_tanim", new Kosul { ["aktif"] = 1 }, "ad ASC");
        // These local formatters are used by both the preview and the print output, so both show
        // the same text for variable prices and bonus sessions.
        string Ad(Kayit h) => h.Metin("ad") + (h.Bool("fiyat_degisken") ? " (saç uzunluğuna göre değişir)" : string.Empty);
        string Fiyat(Kayit h) => Tr.ParaBicim(h["fiyat"]) + (h.Bool("fiyat_degisken") ? " ve üzeri" : string.Empty);
        string PaketSeans(Kayit p) => p.Tam("seans_sayisi") + (p.Tam("hediye_seans") > 0 ? " + " + p.Tam("hediye_seans") + " hediye" : string.Empty) + " seans";
        string PaketFiyat(Kayit p) => Tr.ParaBicim(p["fiyat"]);
        // The note includes the free-cancellation hours setting, defaulting to 24, and is shown
        // under the preview and added to the printed page.
        var not = "Fiyatlara KDV dahildir. Kaporalı hizmetlerde randevuya " + app.SektorAyarTam("ucretsiz_iptal_saat", 24) + " saatten kısa süre kala yapılan iptallerde ve randevuya gelinmediğinde kapora iade edilmez. Fiyat tarifesi 6502 sayılı Kanun gereği işyerinde görünür yerde bulundurulur.";
        var kartlar = new List<UIElement>();
        foreach (var (grup, hizmetler) in gruplar)
        {
            // One card per category, each row showing name, duration in minutes and price.
            var satirlar = hizmetler.Select(h => (object[])[Ad(h), h.Tam("sure_dk") + " dk", SrArayuz.Kalin(Fiyat(h))]).ToList();
            kartlar.Add(Ui.Bolum(grup, Ui.Tablo([new TabloSutunu("Hizmet", false, "*", 0d, false), new TabloSutunu("Süre", true, "90", 0d, false),
                new TabloSutunu("Fiyat (KDV dahil)", true, "180", 0d, false)], satirlar, emptyText: "Kayıt bulunamadı.")));
        }
        // The package section is added only when at least one active package exists.
        if (paketler.Count > 0)
        {
            var satirlar = paketler.Select(p => (object[])[p.Metin("ad"), PaketSeans(p), SrArayuz.Kalin(PaketFiyat(p))]).ToList();
            kartlar.Add(Ui.Bolum("Paketler", Ui.Tablo([new TabloSutunu("Paket", false, "*", 0d, false), new TabloSutunu("Seans", true, "150", 0d, false),
                new TabloSutunu("Fiyat (KDV dahil)", true, "180", 0d, false)], satirlar, emptyText: "Kayıt bulunamadı.")));
        }
        // The empty-state message appears only when there are neither services nor packages.
        UIElement onizleme = gruplar.Count == 0 && paketler.Count == 0
            ? Ui.Bos("Aktif hizmet yok.", "yildiz")
            : Ui.Dikey(18d, [.. kartlar, Not(not)]);
        var islemler = Ui.Yatay(8d,
        [
            Ui.Buton("A4 yazdır", "ana", "yazdir", () =>
            {
                // Builds the print document with the company name from settings and today's date.
                var belge = BelgeServisi.Yazici(app, "Hizmet fiyat tarifesi", app.Ayar("firma_adi", string.Empty), null, DateTime.Today, false);
                // Writes the same groups in the same order as the preview.
                foreach (var (grup, hizmetler) in gruplar)
                {
                    belge.Bolum(grup);
                    BelgeServisi.TabloYaz(belge, ["Hizmet", "Süre", "Fiyat (KDV dahil)"],
                        hizmetler.Select(h => (IReadOnlyList<string>)[Ad(h), h.Tam("sure_dk") + " dk", "**" + Fiyat(h) + "**"]), [1, 2]);
                }
                if (paketler.Count > 0)
                {
                    belge.Bolum("Paketler");
                    BelgeServisi.TabloYaz(belge, ["Paket", "Seans", "Fiyat (KDV dahil)"],
                        paketler.Select(p => (IReadOnlyList<string>)[p.Metin("ad"), PaketSeans(p), "**" + Tr.ParaBicim(p["fiyat"]) + "**"]), [1, 2]);
                }
                // The same note as the preview ends the document before it is exported as a PDF
                // named with today's date.
                belge.Not(not);
                CY.Arayuz.DisaAktar.Pdf(app, belge, "hizmet-fiyat-tarifesi-" + Tr.Bugun());
            }),
            Ui.Buton("Hizmetleri düzenle", "hayalet", "duzenle", () => Gezgin.Liste("hizmet")),
        ]);
        // Action buttons above a preview card holding the category tables and the note.
        return new SayfaIcerigi(Ui.Dikey(16d, islemler, Ui.Kart(onizleme, "Önizleme")));
    }
}
