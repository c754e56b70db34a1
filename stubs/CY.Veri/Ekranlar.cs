// Replacement for the unavailable CY framework (CY.Veri): what the record screens show (list, detail,
// form), built from the schema and the sector's rules. No WPF here, so tests reach it; the windows in
// CY.Arayuz (KayitEkranlari.cs) only show these models.
using System.Globalization;

namespace CY.Veri;

/// <summary>A list column: a schema field or a virtual (Sanal) column; Sag = right-aligned number.</summary>
public sealed record ListeSutunu(string Alan, string Baslik, bool Sanal, bool Sag);

/// <summary>A list row: the record with its virtual values, the text of each column and the row colour.</summary>
public sealed record ListeSatiri(long Id, Kayit Kayit, IReadOnlyList<string> Hucreler, string? Renk);

/// <summary>The rows of a table as its list screen shows them.</summary>
public sealed class ListeModeli
{
    public string Tablo { get; init; } = "";
    public string Baslik { get; init; } = "";
    public IReadOnlyList<ListeSutunu> Sutunlar { get; init; } = [];
    public IReadOnlyList<ListeSatiri> Satirlar { get; init; } = [];
    /// <summary>False when the user's role may not read the table (the list is then empty).</summary>
    public bool Okunur { get; init; } = true;
    public bool Ekleyebilir { get; init; }
}

/// <summary>A field on the detail screen: its label, display text, stored value and option colour.</summary>
public sealed record DetayAlani(string Alan, string Etiket, string Metin, object? Deger, string? Renk);

/// <summary>A record action (index = Sira in Varlik.Islemler): opens page Sayfa with Parametreler (v, id).</summary>
public sealed record DetayIslemi(int Sira, string Ad, string Sayfa, bool Acik, IReadOnlyDictionary<string, object?> Parametreler);

/// <summary>A document of the table (Varlik.Belgeler), enabled by its BelgeKosulu.</summary>
public sealed record DetayBelgesi(string Anahtar, string Ad, bool Acik);

/// <summary>One record as its detail screen shows it.</summary>
public sealed class DetayModeli
{
    public string Tablo { get; init; } = "";
    public long Id { get; init; }
    public Kayit Kayit { get; init; } = new();
    public string Baslik { get; init; } = "";
    public string? Renk { get; init; }
    public IReadOnlyList<DetayAlani> Alanlar { get; init; } = [];
    public IReadOnlyList<DetayIslemi> Islemler { get; init; } = [];
    public IReadOnlyList<DetayBelgesi> Belgeler { get; init; } = [];
    /// <summary>Line columns and lines (randevu, adisyon); empty for other tables.</summary>
    public IReadOnlyList<ListeSutunu> KalemSutunlari { get; init; } = [];
    public IReadOnlyList<ListeSatiri> Kalemler { get; init; } = [];
    /// <summary>Whether a DetayEk panel is registered (the WPF side builds it).</summary>
    public bool PanelVar { get; init; }
    public bool Duzenlenebilir { get; init; }
    public bool Silinebilir { get; init; }
}

/// <summary>A form input: the schema field and whether it is shown read-only.</summary>
public sealed record FormAlani(Alan Alan, bool SaltOkunur);

/// <summary>A new or edited record as its form shows it.</summary>
public sealed class FormModeli
{
    public string Tablo { get; init; } = "";
    /// <summary>Null for a new record.</summary>
    public long? Id { get; init; }
    public string Baslik { get; init; } = "";
    /// <summary>Starting values: the stored row, or the defaults of a new record.</summary>
    public Kayit Kayit { get; init; } = new();
    public IReadOnlyList<FormAlani> Alanlar { get; init; } = [];
    public string? KalemTablo { get; init; }
    public string? KalemBag { get; init; }
    /// <summary>The editable columns of the line grid.</summary>
    public IReadOnlyList<Alan> KalemAlanlari { get; init; } = [];
    public List<Kayit> Kalemler { get; init; } = [];
    public bool Yazilabilir { get; init; }
    /// <summary>The user form: it takes a password (Ekran.SifreAlani, typed twice), needed for a new user.</summary>
    public bool SifreSorar { get; init; }
}

/// <summary>The outcome of a form save: the id, or the error and the per-field messages.</summary>
public sealed record KaydetSonucu(long? Id, string? Hata, IReadOnlyDictionary<string, string> AlanHatalari)
{
    public bool Basarili => Id != null;
}

/// <summary>Builds the record screens' models and saves and deletes through Uygulama.</summary>
public static class Ekran
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly CultureInfo Tur = CultureInfo.GetCultureInfo("tr-TR");
    static readonly HashSet<string> Sayisal = ["tam", "ondalik", "para", "yuzde"];
    static readonly HashSet<string> Metinsel = ["metin", "uzun_metin", "telefon", "eposta"];

    /// <summary>The label of a virtual column: "seans_basi" → "Seans basi".</summary>
    public static string SanalEtiket(string alan)
    {
        var m = alan.Replace('_', ' ');
        return m.Length == 0 ? m : m[..1].ToUpper(Tur) + m[1..];
    }

    /// <summary>A value in the form the column stores: dates and times as text, yes/no as 0/1, numbers typed, "" as null.</summary>
    public static object? Deger(Alan a, object? d)
    {
        if (Cevir.Bos(d)) return null;
        switch (a.Tip)
        {
            case "evet_hayir": return Cevir.Bool(d) ? 1L : 0L;
            case "tam" or "ref": return d is string s1 && !Cevir.SayisalMi(s1.Replace(',', '.')) ? d : Cevir.Tam(d);
            case "ondalik" or "para" or "yuzde": return d is string s2 && !Cevir.SayisalMi(s2.Replace(',', '.')) ? d : Cevir.Ondalik(d);
            case "tarih": return d is DateTime t1 ? t1.ToString("yyyy-MM-dd", Inv) : d;
            case "tarih_saat": return d is DateTime t2 ? t2.ToString("yyyy-MM-dd HH:mm:ss", Inv) : d;
            case "saat":
                return d switch { DateTime t3 => t3.ToString("HH:mm", Inv), TimeSpan z => z.ToString(@"hh\:mm", Inv), TimeOnly o => o.ToString("HH:mm", Inv), _ => d };
            case "coklu" when d is IEnumerable<string> l: return string.Join(",", l);
            default: return d is DateTime t4 ? t4.ToString(t4.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", Inv) : d;
        }
    }

    /// <summary>The list filter: the caller's fields (equal), "alan__bas" (&gt;=) and "alan__bit" (&lt;=, up to the end of the day for date-time columns), plus the table's ListeKosul rule.</summary>
    public static Kosul Filtre(Uygulama app, string tablo, object? filtre)
    {
        var v = app.Varlik(tablo);
        var k = new Kosul();
        if (filtre is Kosul hazir) k += hazir;
        else
            foreach (var (anahtar, d0) in Nesne.Sozluk(filtre))
            {
                string ad = anahtar, op = "";
                if (anahtar.EndsWith("__bas")) { ad = anahtar[..^5]; op = " >="; }
                else if (anahtar.EndsWith("__bit")) { ad = anahtar[..^5]; op = " <="; }
                else if (anahtar.Contains(' ')) { ad = anahtar.Split(' ', 2)[0]; op = " " + anahtar.Split(' ', 2)[1].Trim(); }
                var a = v.Alan(ad);
                if (a == null && ad != "id") continue;
                var d = a == null ? d0 : a.Tip == "tarih_saat" && d0 is DateTime { TimeOfDay.Ticks: 0 } gun ? gun.ToString("yyyy-MM-dd", Inv) : Deger(a, d0);
                if (op == " <=" && a?.Tip == "tarih_saat" && d is string s && s.Length == 10) d = s + " 23:59:59";
                k[ad + op] = d;
            }
        if (app.Davranis.ListeKosullari.TryGetValue(tablo, out var kural) && kural(app) is { } lk) k += lk;
        return k;
    }

    /// <summary>Display text of a stored value; references are looked up once per list.</summary>
    sealed class Gosterici(Uygulama app, string tablo)
    {
        readonly Dictionary<(string, object), string> _on = [];

        public string Metin(string alan, object? d)
        {
            var a = app.Sema.Tablolar.TryGetValue(tablo, out var v) ? v.Alan(alan) : null;
            if (a == null) return d is decimal m ? Tr.SayiKisa(m) : Cevir.Metin(d);
            if (a.Tip == "ref" && d != null)
            {
                if (_on.TryGetValue((alan, d), out var s)) return s;
                return _on[(alan, d)] = app.Goster(tablo, alan, d);
            }
            return a.Tip switch
            {
                "yuzde" when !Cevir.Bos(d) => "%" + Tr.SayiKisa(d),
                _ => app.Goster(tablo, alan, d)
            };
        }
    }

    static Kayit SanallarIle(Uygulama app, string tablo, Kayit k)
    {
        if (app.Davranis.Sanallar.TryGetValue(tablo, out var s))
            foreach (var (ad, f) in s) k[ad] = f(k, app);
        return k;
    }

    static bool Sag(Varlik v, string alan) => v.Alan(alan) is { } a && Sayisal.Contains(a.Tip);

    static List<ListeSutunu> Sutunlar(Uygulama app, Varlik v, IEnumerable<string> alanlar)
    {
        var sanal = app.Davranis.Sanallar.TryGetValue(v.Ad, out var s) ? s : [];
        return alanlar.Where(a => (v.Alan(a) != null || sanal.ContainsKey(a)) && app.AlaniGorur(v.Ad, a))
            .Select(a => new ListeSutunu(a, v.Alan(a)?.Etiket ?? SanalEtiket(a), v.Alan(a) == null, Sag(v, a))).ToList();
    }

    static List<ListeSatiri> Satirlar(Uygulama app, Varlik v, List<ListeSutunu> sutunlar, IEnumerable<Kayit> kayitlar)
    {
        var g = new Gosterici(app, v.Ad);
        app.Davranis.SatirRenkleri.TryGetValue(v.Ad, out var renk);
        return kayitlar.Select(k =>
        {
            SanallarIle(app, v.Ad, k);
            return new ListeSatiri(k.Id, k, sutunlar.Select(s => g.Metin(s.Alan, k[s.Alan])).ToList(), renk?.Invoke(k, app));
        }).ToList();
    }

    /// <summary>Lower case with the Turkish letters folded to plain ones, so "ayse" finds "Ayşe" and "IŞIK" finds "ışık".</summary>
    static string Sade(string m) => new(m.ToLower(Tur).Select(c => c switch
    { 'ç' => 'c', 'ğ' => 'g', 'ı' => 'i', 'ö' => 'o', 'ş' => 's', 'ü' => 'u', 'â' => 'a', 'î' => 'i', 'û' => 'u', _ => c }).ToArray());

    static bool Iceriyor(string kaynak, string sadeAra) => Sade(kaynak).Contains(sadeAra, StringComparison.Ordinal);

    /// <summary>
    /// The list screen of a table: rows under its ListeKosul rule and the caller's filter, in the
    /// schema's order, with virtual columns and row colours; <paramref name="ara"/> keeps the rows
    /// whose text columns (or shown list cells) contain it.
    /// </summary>
    public static ListeModeli Liste(Uygulama app, string tablo, object? filtre = null, string? ara = null)
    {
        var v = app.Varlik(tablo);
        var sutunlar = Sutunlar(app, v, v.Liste);
        if (!app.Kimlik.Izin(tablo, "oku"))
            return new ListeModeli { Tablo = tablo, Baslik = v.Baslik, Sutunlar = sutunlar, Okunur = false };
        var kayitlar = app.Listele(tablo, Filtre(app, tablo, filtre), v.Siralama);
        var satirlar = Satirlar(app, v, sutunlar, kayitlar);
        ara = ara?.Trim();
        if (!string.IsNullOrEmpty(ara))
        {
            var rakam = new string(ara.Where(char.IsDigit).ToArray()).TrimStart('0');
            var telefonla = rakam.Length >= 3 && ara.All(c => char.IsDigit(c) || " -()+".Contains(c));
            var sade = Sade(ara);
            var metinAlanlari = v.Alanlar.Values.Where(a => Metinsel.Contains(a.Tip) && app.AlaniGorur(tablo, a.Ad)).ToList();
            bool Uyar(Kayit k, Alan a) => Iceriyor(k.Metin(a.Ad), sade)
                || (telefonla && a.Tip == "telefon" && new string(k.Metin(a.Ad).Where(char.IsDigit).ToArray()).Contains(rakam));
            satirlar = satirlar.Where(s => s.Hucreler.Any(h => Iceriyor(h, sade)) || metinAlanlari.Any(a => Uyar(s.Kayit, a))).ToList();
        }
        return new ListeModeli { Tablo = tablo, Baslik = v.Baslik, Sutunlar = sutunlar, Satirlar = satirlar, Ekleyebilir = app.Kimlik.Izin(tablo, "yaz") };
    }

    /// <summary>The detail screen of a record, or null when it does not exist.</summary>
    public static DetayModeli? Detay(Uygulama app, string tablo, long id)
    {
        var v = app.Varlik(tablo);
        if (!app.Kimlik.Izin(tablo, "oku")) throw new Hata(v.Baslik + " için görme yetkiniz yok.");
        var k = app.Bul(tablo, id);
        if (k == null) return null;
        SanallarIle(app, tablo, k);
        var g = new Gosterici(app, tablo);
        var alanlar = new List<DetayAlani>();
        foreach (var a in v.Alanlar.Values.Where(a => app.AlaniGorur(tablo, a.Ad)))
            alanlar.Add(new DetayAlani(a.Ad, a.Etiket, g.Metin(a.Ad, k[a.Ad]), k[a.Ad],
                a.Renkler != null && a.Renkler.TryGetValue(k.Metin(a.Ad), out var r) ? r : null));
        if (app.Davranis.Sanallar.TryGetValue(tablo, out var sanal))
            foreach (var ad in sanal.Keys.Where(a => v.Alan(a) == null && app.AlaniGorur(tablo, a)))
                alanlar.Add(new DetayAlani(ad, SanalEtiket(ad), g.Metin(ad, k[ad]), k[ad], null));

        var islemler = v.Islemler.Select((s, i) => new DetayIslemi(i, s.Ad, s.Sayfa, app.Davranis.IslemAcik(tablo, i, k, app),
            new Dictionary<string, object?> { ["v"] = tablo, ["id"] = id })).ToList();
        var belgeler = v.Belgeler.Select(b => new DetayBelgesi(b.Key, b.Value, app.Davranis.BelgeAcik(b.Key, k, app))).ToList();

        List<ListeSutunu> kalemSutunlari = [];
        List<ListeSatiri> kalemler = [];
        if (v.KalemTablo != null && app.Sema.Tablolar.TryGetValue(v.KalemTablo, out var kv))
        {
            kalemSutunlari = Sutunlar(app, kv, kv.Liste.Where(a => a != v.KalemBag));
            kalemler = Satirlar(app, kv, kalemSutunlari, app.Kalemler(tablo, id));
        }
        app.Davranis.SatirRenkleri.TryGetValue(tablo, out var renk);
        return new DetayModeli
        {
            Tablo = tablo, Id = id, Kayit = k, Baslik = v.Tekil + " · " + app.GorunumAdi(tablo, k), Renk = renk?.Invoke(k, app),
            Alanlar = alanlar, Islemler = islemler, Belgeler = belgeler, KalemSutunlari = kalemSutunlari, Kalemler = kalemler,
            PanelVar = app.Davranis.DetayPanelleri.ContainsKey(tablo),
            Duzenlenebilir = app.Kimlik.Izin(tablo, "yaz"), Silinebilir = app.Kimlik.Izin(tablo, "sil")
        };
    }

    /// <summary>
    /// Starting values of a new record: the caller's fields first, then the defaults (the schema's,
    /// overridden by the sector's Varsayilan rules) for the fields the caller did not give, then the
    /// table's FormOnce rule.
    /// </summary>
    public static Kayit FormVarsayilanlari(Uygulama app, string tablo, object? varsayilanlar)
    {
        var v = app.Varlik(tablo);
        var k = new Kayit();
        foreach (var (ad, d) in Nesne.Sozluk(varsayilanlar))
            if (v.Alan(ad) is { } a) k[ad] = Deger(a, d);
        var oneriler = new Dictionary<string, object?>(v.Varsayilanlar);
        if (app.Davranis.Varsayilanlar.TryGetValue(tablo, out var kurallar))
            foreach (var (ad, f) in kurallar) oneriler[ad] = f(app);
        foreach (var (ad, d) in oneriler)
            if (!k.ContainsKey(ad)) k[ad] = v.Alan(ad) is { } a ? Deger(a, Oneri(a, d)) : d;
        if (app.Davranis.FormOncesi.TryGetValue(tablo, out var once)) k = once(k, app, null);
        return k;
    }

    /// <summary>A schema default as a new record gets it: "simdi" is now, or today for a date field.</summary>
    static object? Oneri(Alan a, object? d) => Equals(d, "simdi") ? a.Tip == "tarih" ? Tr.Bugun() : Tr.Simdi() : d;

    /// <summary>Starting values of a new line of <paramref name="tablo"/>'s line table (its schema defaults).</summary>
    public static Kayit YeniKalem(Uygulama app, string tablo)
    {
        var v = app.Varlik(tablo);
        var k = new Kayit();
        if (v.KalemTablo != null && app.Sema.Tablolar.TryGetValue(v.KalemTablo, out var kv))
            foreach (var (ad, d) in kv.Varsayilanlar) if (kv.Alan(ad) is { } a) k[ad] = Deger(a, Oneri(a, d));
        return k;
    }

    /// <summary>The form of a new record (<paramref name="id"/> null) or of a stored one (then FormOnce runs with its id).</summary>
    public static FormModeli Form(Uygulama app, string tablo, long? id = null, object? varsayilanlar = null)
    {
        var v = app.Varlik(tablo);
        Kayit k;
        List<Kayit> kalemler = [];
        if (id is > 0)
        {
            k = app.Bul(tablo, id.Value) ?? throw new Hata(v.Tekil + " kaydı bulunamadı.");
            kalemler = app.Kalemler(tablo, id.Value);
            if (app.Davranis.FormOncesi.TryGetValue(tablo, out var once)) k = once(k, app, id);
        }
        else k = FormVarsayilanlari(app, tablo, varsayilanlar);

        var alanlar = v.Alanlar.Values.Where(a => app.AlaniGorur(tablo, a.Ad)).Select(a => new FormAlani(a, a.SaltOkunur)).ToList();
        List<Alan> kalemAlanlari = [];
        if (v.KalemTablo != null && app.Sema.Tablolar.TryGetValue(v.KalemTablo, out var kv))
            kalemAlanlari = kv.Alanlar.Values.Where(a => a.Ad != v.KalemBag && !a.SaltOkunur && app.AlaniGorur(kv.Ad, a.Ad)).ToList();
        return new FormModeli
        {
            Tablo = tablo, Id = id is > 0 ? id : null, Kayit = k, Alanlar = alanlar,
            Baslik = id is > 0 ? v.Tekil + " · " + app.GorunumAdi(tablo, k) : "Yeni " + v.Tekil.ToLower(Tur),
            KalemTablo = v.KalemTablo, KalemBag = v.KalemBag, KalemAlanlari = kalemAlanlari, Kalemler = kalemler,
            Yazilabilir = app.Kimlik.Izin(tablo, "yaz"), SifreSorar = tablo == "kullanici"
        };
    }

    /// <summary>Whether two values of a field are the same once stored (350 and 350.00, "" and null).</summary>
    public static bool Ayni(Alan a, object? x, object? y)
    {
        x = Deger(a, x); y = Deger(a, y);
        if (x == null || y == null) return x == null && y == null;
        // The date-time input shows minutes only, so a value the user did not touch differs only in its seconds.
        if (a.Tip == "tarih_saat" && x is string sx && y is string sy) return sx[..Math.Min(16, sx.Length)] == sy[..Math.Min(16, sy.Length)];
        return Sayisal.Contains(a.Tip) || a.Tip is "ref" or "evet_hayir"
            ? Cevir.SayisalMi(x) && Cevir.SayisalMi(y) ? Cevir.Ondalik(x) == Cevir.Ondalik(y) : Cevir.Metin(x) == Cevir.Metin(y)
            : Cevir.Metin(x) == Cevir.Metin(y);
    }

    /// <summary>Whether a new grid line has nothing entered beyond a new line's defaults (such lines are not saved).</summary>
    public static bool KalemBos(Uygulama app, FormModeli form, Kayit satir)
    {
        if (satir.Id > 0) return false;
        var yeni = YeniKalem(app, form.Tablo);
        return form.KalemAlanlari.All(a => satir.Bos(a.Ad) || Ayni(a, satir[a.Ad], yeni[a.Ad]));
    }

    /// <summary>
    /// Saves a form: for a new record its starting values with the entered ones over them, for a
    /// stored one only the entered fields that changed (Kaydet merges them over the row, so a value
    /// an input cannot show is not lost); lines left empty are dropped. DogrulamaHatasi gives per-field messages, Hata a message.
    /// </summary>
    public static KaydetSonucu Kaydet(Uygulama app, FormModeli form, IDictionary<string, object?> girilen, IEnumerable<Kayit>? kalemler = null)
    {
        var v = app.Varlik(form.Tablo);
        var k = form.Id == null ? form.Kayit.Kopya() : new Kayit();
        foreach (var f in form.Alanlar.Where(f => !f.SaltOkunur))
            if (girilen.TryGetValue(f.Alan.Ad, out var d) && (form.Id == null || !Ayni(f.Alan, d, form.Kayit[f.Alan.Ad])))
                k[f.Alan.Ad] = Deger(f.Alan, d);
        List<Kayit>? satirlar = null;
        if (form.KalemTablo != null && app.Sema.Tablolar.TryGetValue(form.KalemTablo, out var kv))
        {
            satirlar = [];
            foreach (var s0 in kalemler ?? form.Kalemler)
            {
                if (KalemBos(app, form, s0)) continue;
                var s = s0.Kopya();
                foreach (var a in form.KalemAlanlari) if (s.ContainsKey(a.Ad)) s[a.Ad] = Deger(a, s[a.Ad]);
                satirlar.Add(s);
            }
        }
        k.Remove("id");
        return form.SifreSorar ? KullaniciKaydet(app, form, k, girilen) : Kaydet(app, form.Tablo, k, form.Id, satirlar);
    }

    /// <summary>The keys of the user form's password and its repetition in the entered values.</summary>
    public const string SifreAlani = "sifre", SifreTekrarAlani = "sifre_tekrar";

    /// <summary>The password rule of the first-run and user forms (at least 6 characters, typed the same twice): the message, or null.</summary>
    public static string? SifreSorunu(string sifre, string tekrar) =>
        sifre.Length < 6 ? "Şifre en az 6 karakter olmalı." : sifre != tekrar ? "İki şifre aynı değil." : null;

    /// <summary>
    /// Saves the user form: a new user is made by KullaniciOlustur with the password, a stored one gets
    /// the new password when one is entered; the e-mail is stored as login looks it up.
    /// </summary>
    static KaydetSonucu KullaniciKaydet(Uygulama app, FormModeli form, Kayit k, IDictionary<string, object?> girilen) => Yakala("kullanici", () =>
    {
        string Oku(string ad) => girilen.TryGetValue(ad, out var d) ? Cevir.Metin(d) : "";
        var sifre = Oku(SifreAlani);
        var sorun = sifre.Length == 0 ? form.Id == null ? "Şifre boş bırakılamaz." : null : SifreSorunu(sifre, Oku(SifreTekrarAlani));
        if (sorun != null) throw new DogrulamaHatasi(new Dictionary<string, string> { [SifreAlani] = sorun });
        if (!k.Bos("eposta")) k["eposta"] = Uygulama.EpostaAnahtari(k.Metin("eposta"));
        else if (form.Id == null) throw new DogrulamaHatasi(new Dictionary<string, string> { ["eposta"] = "E-posta boş bırakılamaz." });
        if (!app.Kimlik.Izin("kullanici", "yaz")) throw new Hata(app.Varlik("kullanici").Baslik + " için yazma yetkiniz yok.");
        return app.Islem(() =>
        {
            var id = form.Id ?? app.KullaniciOlustur(k.Metin("ad_soyad"), k.Metin("eposta"), sifre, k.Metin("rol"));
            app.Kaydet("kullanici", k, id);
            if (form.Id != null && sifre.Length > 0) app.SifreYaz(id, sifre);
            return id;
        });
    });

    /// <summary>app.Kaydet with its errors caught: the id, or the message and the per-field messages.</summary>
    public static KaydetSonucu Kaydet(Uygulama app, string tablo, Kayit kayit, long? id = null, IEnumerable<Kayit>? kalemler = null) =>
        Yakala(tablo, () => app.Kaydet(tablo, kayit, id, kalemler));

    /// <summary>Runs a save; once it has succeeded the table is announced (KayitIslemleri.Duyur), so the open views redraw.</summary>
    static KaydetSonucu Yakala(string tablo, Func<long> kaydet)
    {
        try
        {
            var id = kaydet();
            KayitIslemleri.Duyur(tablo);
            return new KaydetSonucu(id, null, new Dictionary<string, string>());
        }
        catch (DogrulamaHatasi h) { return new KaydetSonucu(null, h.Message, new Dictionary<string, string>(h.Hatalar)); }
        catch (Hata h) { return new KaydetSonucu(null, h.Message, new Dictionary<string, string>()); }
    }

    /// <summary>Deletes through app.Sil and announces the table; the Hata message, or null when deleted.</summary>
    public static string? Sil(Uygulama app, string tablo, long id)
    {
        if (!app.Kimlik.Izin(tablo, "sil")) return app.Varlik(tablo).Baslik + " için silme yetkiniz yok.";
        try { app.Sil(tablo, id); KayitIslemleri.Duyur(tablo); return null; }
        catch (Hata h) { return h.Message; }
    }
}

/// <summary>A setting as the settings screen shows it: its field, the key it is stored under and its stored value (or its default).</summary>
public sealed record AyarAlani(Alan Alan, string Anahtar, object? Deger);

/// <summary>A tab of the settings screen.</summary>
public sealed record AyarSekmesi(string Baslik, IReadOnlyList<AyarAlani> Alanlar);

/// <summary>The settings screen ("Ayarlar", manager only): the schema's settings by tab, saved with Uygulama.AyarYaz.</summary>
public static class AyarEkrani
{
    public static IReadOnlyList<AyarSekmesi> Sekmeler(Uygulama app)
    {
        if (!app.Kimlik.Yonetici) throw new Hata("Ayarları yalnız yönetici değiştirebilir.");
        return app.Sema.Ayarlar.Select(g => new AyarSekmesi(g.Baslik, g.Alanlar.Values.Select(a => new AyarAlani(a, g.Onek + a.Ad,
            Ekran.Deger(a, app.Ayar(g.Onek + a.Ad) ?? Cevir.Metin(g.Varsayilanlar.GetValueOrDefault(a.Ad))))).ToList())).ToList();
    }

    /// <summary>Writes the entered settings (by field name) that differ from what the screen showed.</summary>
    public static void Kaydet(Uygulama app, IDictionary<string, object?> girilen)
    {
        foreach (var a in Sekmeler(app).SelectMany(s => s.Alanlar))
            if (girilen.TryGetValue(a.Alan.Ad, out var d) && !Ekran.Ayni(a.Alan, d, a.Deger))
                app.AyarYaz(a.Anahtar, Cevir.Metin(Ekran.Deger(a.Alan, d)));
    }
}
