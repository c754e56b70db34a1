// Replacement for the unavailable CY framework (CY.Veri): conversions, Turkish formats, clock, demo helpers.
using System.Globalization;
using System.Text;

namespace CY.Veri;

/// <summary>Loose conversions of database and form values.</summary>
public static class Cevir
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static string Metin(object? deger) => deger switch
    {
        null or DBNull => "",
        string s => s,
        bool b => b ? "1" : "0",
        double d => ((decimal)d).ToString(Inv),
        float f => ((decimal)f).ToString(Inv),
        IFormattable f => f.ToString(null, Inv),
        _ => deger.ToString() ?? ""
    };

    public static long Tam(object? deger) => deger switch
    {
        null or DBNull => 0,
        long l => l,
        int i => i,
        bool b => b ? 1 : 0,
        decimal m => (long)Math.Round(m),
        double d => (long)Math.Round(d),
        string s when long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var l) => l,
        string s when decimal.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Number, Inv, out var m) => (long)Math.Round(m),
        IConvertible c and not string => c.ToInt64(Inv),
        _ => 0
    };

    public static decimal Ondalik(object? deger) => deger switch
    {
        null or DBNull => 0,
        decimal m => m,
        long l => l,
        int i => i,
        double d => (decimal)d,
        bool b => b ? 1 : 0,
        string s => decimal.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Number, Inv, out var m) ? m : 0,
        IConvertible c => c.ToDecimal(Inv),
        _ => 0
    };

    public static bool Bool(object? deger) => deger switch
    {
        null or DBNull => false,
        bool b => b,
        string s => s.Trim() is "1" or "true" or "True" or "evet" or "on",
        _ => SayisalMi(deger) && Ondalik(deger) != 0
    };

    public static bool Bos(object? deger) => deger is null or DBNull || (deger is string s && s.Trim().Length == 0);
    public static bool NullVeyaBos(object? deger) => Bos(deger);

    public static bool SayisalMi(object? deger) => deger switch
    {
        null or DBNull => false,
        long or int or decimal or double or float or short or byte => true,
        string s => decimal.TryParse(s.Trim(), NumberStyles.Number, Inv, out _),
        _ => false
    };
}

/// <summary>The clock.</summary>
public static class Saat
{
    public static DateTime Simdi => DateTime.Now;
    public static DateTime Bugun => DateTime.Today;
}

/// <summary>Turkish formats and date helpers. Dates are "yyyy-MM-dd", times "yyyy-MM-dd HH:mm:ss".</summary>
public static class Tr
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly CultureInfo Tur = CultureInfo.GetCultureInfo("tr-TR");
    static readonly string[] Gunler = ["Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi", "Pazar"];
    static readonly string[] Aylar = ["Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık"];

    public static string Bugun() => Saat.Bugun.ToString("yyyy-MM-dd", Inv);
    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", Inv);
    public static string AyBasi() => new DateTime(Saat.Bugun.Year, Saat.Bugun.Month, 1).ToString("yyyy-MM-dd", Inv);
    public static string AySonu(DateTime? tarih = null)
    {
        var t = tarih ?? Saat.Bugun;
        return new DateTime(t.Year, t.Month, DateTime.DaysInMonth(t.Year, t.Month)).ToString("yyyy-MM-dd", Inv);
    }

    internal static DateTime? Coz(object? deger)
    {
        if (deger is DateTime d) return d;
        var s = Cevir.Metin(deger).Trim();
        if (s.Length == 0) return null;
        string[] bicimler = ["yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd", "dd.MM.yyyy", "dd.MM.yyyy HH:mm", "d.M.yyyy", "dd/MM/yyyy"];
        return DateTime.TryParseExact(s, bicimler, Inv, DateTimeStyles.None, out var t) ? t
             : s.Length >= 10 && DateTime.TryParseExact(s[..10], "yyyy-MM-dd", Inv, DateTimeStyles.None, out t) ? t : null;
    }

    public static string TarihEkle(string tarih, int miktar, string birim = "day")
    {
        var t = Coz(tarih) ?? Saat.Bugun;
        t = birim switch
        {
            "month" or "ay" => t.AddMonths(miktar),
            "year" or "yil" => t.AddYears(miktar),
            _ => t.AddDays(miktar)
        };
        return t.ToString("yyyy-MM-dd", Inv);
    }

    public static int IsoGun(DateTime tarih) => tarih.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)tarih.DayOfWeek;
    public static string GunAdi(int isoGun) => isoGun is >= 1 and <= 7 ? Gunler[isoGun - 1] : "";
    public static string AyAdi(int ay) => ay is >= 1 and <= 12 ? Aylar[ay - 1] : "";

    public static int GunFarki(object? bas, object? bit)
    {
        var a = Coz(bas); var b = Coz(bit);
        return a is null || b is null ? 0 : (int)(b.Value.Date - a.Value.Date).TotalDays;
    }

    public static string TrBuyuk(string metin) => (metin ?? "").ToUpper(Tur);

    public static string TarihBicim(object? tarih) => Coz(tarih) is DateTime t ? t.ToString("dd.MM.yyyy", Inv) : "";
    public static string TarihSaatBicim(object? zaman) => Coz(zaman) is DateTime t ? t.ToString("dd.MM.yyyy HH:mm", Inv) : "";
    public static string TarihUzun(object? tarih) => Coz(tarih) is DateTime t ? $"{t.Day} {AyAdi(t.Month)} {t.Year} {GunAdi(IsoGun(t))}" : "";

    public static string ParaBicim(object? tutar, string? sembol = null) =>
        Cevir.Ondalik(tutar).ToString("#,##0.00", Tur) + " " + (sembol ?? "₺");

    public static string SayiBicim(object? sayi, int basamak) => Cevir.Ondalik(sayi).ToString("N" + basamak, Tur);

    public static string SayiKisa(object? sayi, int enFazlaBasamak = 2) =>
        Math.Round(Cevir.Ondalik(sayi), enFazlaBasamak).ToString("#,##0." + new string('#', Math.Max(0, enFazlaBasamak)), Tur).TrimEnd(',');

    public static string TelefonBicim(string? telefon)
    {
        var t = Alan.TelefonCoz(telefon ?? "") ?? "";
        return t.Length == 11 ? $"{t[..4]} {t[4..7]} {t[7..9]} {t[9..]}" : telefon ?? "";
    }

    public static string TelefonUluslararasi(string? telefon)
    {
        var t = Alan.TelefonCoz(telefon ?? "") ?? "";
        return t.Length == 11 && t[0] == '0' ? "9" + t : t;
    }

    public static string Kisalt(string metin, int uzunluk) =>
        metin is null ? "" : metin.Length <= uzunluk ? metin : metin[..Math.Max(0, uzunluk - 1)].TrimEnd() + "…";

    static readonly string[] Birler = ["", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz"];
    static readonly string[] Onlar = ["", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan"];

    static string Uclu(int n)
    {
        var s = new StringBuilder();
        if (n / 100 > 0) s.Append(n / 100 == 1 ? "yüz" : Birler[n / 100] + "yüz");
        s.Append(Onlar[n / 10 % 10]).Append(Birler[n % 10]);
        return s.ToString();
    }

    static string Sayiyla(long n)
    {
        if (n == 0) return "sıfır";
        string[] basamak = ["", "bin", "milyon", "milyar", "trilyon"];
        var parca = new List<string>();
        for (int i = 0; n > 0 && i < basamak.Length; i++, n /= 1000)
        {
            int u = (int)(n % 1000);
            if (u == 0) continue;
            parca.Insert(0, (i == 1 && u == 1 ? "" : Uclu(u)) + basamak[i]);
        }
        return string.Concat(parca);
    }

    /// <summary>An amount in words, as written on contracts: "binikiyüzTL ellikr".</summary>
    public static string Yaziyla(decimal tutar)
    {
        tutar = Math.Round(Math.Abs(tutar), 2);
        long tl = (long)Math.Floor(tutar);
        int kr = (int)((tutar - tl) * 100);
        return Sayiyla(tl) + "TL" + (kr > 0 ? " " + Sayiyla(kr) + "kr" : "");
    }
}

/// <summary>A field of a table in the schema; the statics normalise typed values.</summary>
public sealed class Alan
{
    public string Ad { get; init; } = "";
    public string Tip { get; init; } = "metin";
    public string Etiket { get; init; } = "";
    public bool Zorunlu { get; init; }
    public bool SaltOkunur { get; init; }
    public string? Formul { get; init; }
    public string? Referans { get; init; }
    public string? Numara { get; init; }
    public IReadOnlyDictionary<string, string>? Secenekler { get; init; }
    public IReadOnlyDictionary<string, string>? Renkler { get; init; }

    /// <summary>A date text in any common form as "yyyy-MM-dd", or null.</summary>
    public static string? TarihCoz(string? metin) => Tr.Coz(metin)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>A phone number in the stored form "05xxxxxxxxx" (digits only otherwise), or null.</summary>
    public static string? TelefonCoz(string metin)
    {
        var d = new string((metin ?? "").Where(char.IsDigit).ToArray());
        if (d.Length == 0) return null;
        if (d.Length == 12 && d.StartsWith("90")) return "0" + d[2..];
        if (d.Length == 10 && d[0] != '0') return "0" + d;
        return d;
    }
}

/// <summary>Random demo values from one seeded generator, so the demo is the same on every run.</summary>
public static class Demo
{
    static Random R = new(20240601);
    public static void Sifirla(int tohum = 20240601) => R = new Random(tohum);

    static string Rakam(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => R.Next(10).ToString()));
    public static string Vkn() => (R.Next(1, 10)).ToString() + Rakam(9);

    public static string Tckn()
    {
        var d = new int[11];
        d[0] = R.Next(1, 10);
        for (int i = 1; i < 9; i++) d[i] = R.Next(10);
        d[9] = ((d[0] + d[2] + d[4] + d[6] + d[8]) * 7 - (d[1] + d[3] + d[5] + d[7])) % 10;
        if (d[9] < 0) d[9] += 10;
        d[10] = d.Take(10).Sum() % 10;
        return string.Concat(d);
    }

    public static string Iban() => "TR" + R.Next(10, 100) + "0" + Rakam(4) + "0" + Rakam(16);
    public static string Telefon() => "05" + R.Next(30, 56) + Rakam(7);

    public static string Eposta(string adSoyad)
    {
        var s = adSoyad.ToLowerInvariant().Replace('ç', 'c').Replace('ğ', 'g').Replace('ı', 'i').Replace('ö', 'o').Replace('ş', 's').Replace('ü', 'u');
        s = string.Concat(s.Where(c => char.IsLetter(c) || c == ' ')).Trim().Replace(' ', '.');
        return s + Sec(new[] { "@gmail.com", "@hotmail.com", "@outlook.com" });
    }

    public static T Sec<T>(IReadOnlyList<T> secenekler) => secenekler[R.Next(secenekler.Count)];
    public static bool Olasilik(int yuzde) => R.Next(100) < yuzde;
    public static int Sayi(int enAz, int enCok) => R.Next(enAz, enCok + 1);
}
