// Replacement for the unavailable CY framework (CY.Veri): the running program, its data and its user.
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

public sealed class Yollar
{
    public Yollar(string kok) => Kok = kok;
    public string Kok { get; }
}

/// <summary>The logged-in user and what the role allows.</summary>
public sealed class Kimlik
{
    readonly Sema _sema;
    internal Kimlik(Sema sema, string? rol, long? kullaniciId, string? ad) { _sema = sema; Rol = rol; KullaniciId = kullaniciId; Ad = ad; }

    public string? Rol { get; }
    public long? KullaniciId { get; }
    public string? Ad { get; }
    public bool Yonetici => Rol == "yonetici";
    public bool RolIzinli(params string[] roller) => Yonetici || (Rol != null && roller.Contains(Rol));

    public bool Izin(string tablo, string islem)
    {
        if (Yonetici) return true;
        if (Rol == null || !_sema.Roller.TryGetValue(Rol, out var r)) return false;
        return (r.Izinler.TryGetValue(tablo, out var l) || r.Izinler.TryGetValue("*", out l)) && l.Contains(islem);
    }

    /// <summary>Whether the role may open the page or report <paramref name="ad"/>: the dashboard and, for the manager, all.</summary>
    public bool Acar(string ad) =>
        Yonetici || ad == "pano" || (Rol != null && _sema.Roller.TryGetValue(Rol, out var r) && r.Ekranlar.Values.Any(l => l.Contains(ad)));

    internal bool Gorur(string tablo, string alan) =>
        Rol == null || !_sema.Roller.TryGetValue(Rol, out var r) || !r.Gizli.TryGetValue(tablo, out var g) || !g.Contains(alan);
}

/// <summary>Fails the running self-test (Uygulama.Dogrula); not a Hata, so rule code never catches it.</summary>
public sealed class DogrulamaBasarisiz(string mesaj) : Exception(mesaj);

/// <summary>Anonymous objects and dictionaries as name/value pairs.</summary>
public static class Nesne
{
    public static Dictionary<string, object?> Sozluk(object? kaynak) => kaynak switch
    {
        null => [],
        IDictionary<string, object?> d => new(d),
        IDictionary<string, string> d => d.ToDictionary(p => p.Key, p => (object?)p.Value),
        _ => kaynak.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(kaynak))
    };
}

/// <summary>The running program: schema, rules, SQLite data in Yollar.Kok/veri.db, settings and the user.</summary>
public class Uygulama : IDisposable
{
    readonly SqliteConnection _baglanti;
    readonly Dictionary<string, Dictionary<string, Alan>> _yazilir = [];
    int _derinlik;

    public Uygulama(string kok, Sema sema, Davranis davranis)
    {
        Directory.CreateDirectory(kok);
        Yollar = new Yollar(kok);
        Sema = sema;
        Davranis = davranis;
        _baglanti = new SqliteConnection("Data Source=" + Path.Combine(kok, "veri.db"));
        _baglanti.Open();
        Db = new Db(_baglanti) { Temizle = Temizle };
        Kimlik = new Kimlik(sema, null, null, null);
        Kur();
    }

    public Sema Sema { get; }
    public Davranis Davranis { get; }
    public Db Db { get; }
    public Kimlik Kimlik { get; private set; }
    public Yollar Yollar { get; }
    public List<(string Tur, string Mesaj)> Bildirimler { get; } = [];
    public event Action<string, string>? Bildirim;

    public void Dispose() => _baglanti.Dispose();

    static string Tip(Alan a) => a.Tip switch
    {
        "evet_hayir" => "INTEGER",
        "tam" or "ref" => "INTEGER",
        "ondalik" or "para" or "yuzde" => "REAL",
        _ => "TEXT"
    };

    static string Sabit(object? d) => d switch
    {
        null => "NULL",
        string s => "'" + s.Replace("'", "''") + "'",
        _ => Cevir.Metin(d)
    };

    /// <summary>Creates the missing tables and columns of the schema, and the settings and users tables.</summary>
    void Kur()
    {
        Db.Sorgu("CREATE TABLE IF NOT EXISTS `ayar` (`anahtar` TEXT PRIMARY KEY, `deger` TEXT)");
        foreach (var v in Sema.Tablolar.Values)
        {
            var tanim = v.Alanlar.Values.Select(a =>
            {
                var t = Db.Q(a.Ad) + " " + Tip(a);
                if (a.Formul != null) return t + " GENERATED ALWAYS AS (" + a.Formul + ") STORED";
                v.Varsayilanlar.TryGetValue(a.Ad, out var vd);
                if (a.Tip == "evet_hayir") return t + " NOT NULL DEFAULT " + Cevir.Tam(vd);
                if (Equals(vd, "simdi")) return t + (a.Tip == "tarih" ? " DEFAULT (date('now', 'localtime'))" : " DEFAULT (strftime('%Y-%m-%d %H:%M:%S', 'now', 'localtime'))");
                return vd != null ? t + " DEFAULT " + Sabit(vd) : t;
            });
            Db.Sorgu("CREATE TABLE IF NOT EXISTS " + Db.Q(v.Ad) + " (`id` INTEGER PRIMARY KEY AUTOINCREMENT, " + string.Join(", ", tanim) + ")");
            var var_ = Db.Satirlar("PRAGMA table_xinfo(" + Db.Q(v.Ad) + ")").Select(s => s.Metin("name")).ToHashSet();
            foreach (var a in v.Alanlar.Values.Where(a => a.Formul == null && !var_.Contains(a.Ad)))
                Db.Sorgu("ALTER TABLE " + Db.Q(v.Ad) + " ADD COLUMN " + Db.Q(a.Ad) + " " + Tip(a) + (a.Tip == "evet_hayir" ? " NOT NULL DEFAULT 0" : ""));
            _yazilir[v.Ad] = v.Alanlar.Values.Where(a => a.Formul == null).ToDictionary(a => a.Ad);
        }
    }

    /// <summary>Only the table's stored columns; yes/no as 0/1, phones in the form TelefonCoz gives.</summary>
    Kayit Temizle(string tablo, Kayit k)
    {
        if (!_yazilir.TryGetValue(tablo, out var alanlar)) return k;
        var s = new Kayit();
        foreach (var (ad, d) in k)
        {
            if (!alanlar.TryGetValue(ad, out var a)) continue;
            s[ad] = a.Tip switch
            {
                "evet_hayir" => Cevir.Bool(d) ? 1L : 0L,
                "telefon" when !Cevir.Bos(d) => Alan.TelefonCoz(Cevir.Metin(d)) ?? d,
                _ when Cevir.Bos(d) => null,
                _ => d
            };
        }
        return s;
    }

    public Varlik Varlik(string tablo) => Sema.Tablolar.TryGetValue(tablo, out var v) ? v : throw new Hata("Tanımsız tablo: " + tablo);

    public Kayit? Bul(string tablo, long id) => Db.Satir("SELECT * FROM " + Db.Q(tablo) + " WHERE `id` = ?", id);

    public List<Kayit> Kalemler(string tablo, long id)
    {
        var v = Varlik(tablo);
        return v.KalemTablo == null ? []
            : Db.Satirlar("SELECT * FROM " + Db.Q(v.KalemTablo) + " WHERE " + Db.Q(v.KalemBag!) + " = ? ORDER BY `id`", id);
    }

    /// <summary>" FROM `tablo` WHERE ..." of a filter, its values added to <paramref name="p"/>.</summary>
    string Kaynak(string tablo, Kosul? kosul, List<object?> p) =>
        " FROM " + Db.Q(tablo) + (kosul?.Sql(p) is { Length: > 0 } w ? " WHERE " + w : "");

    public List<Kayit> Listele(string tablo, Kosul? kosul = null, string? siralama = null, int? limit = null)
    {
        var p = new List<object?>();
        return Db.Satirlar("SELECT *" + Kaynak(tablo, kosul, p) + " ORDER BY " + (siralama ?? "`id`") + (limit is int l ? " LIMIT " + l : ""), [.. p]);
    }

    public int Say(string tablo, Kosul? kosul = null)
    {
        var p = new List<object?>();
        return (int)Db.DegerTam("SELECT COUNT(*)" + Kaynak(tablo, kosul, p), [.. p]);
    }

    /// <summary>
    /// Saves a record: merges it over the stored row, runs the before-save hooks, checks permission and
    /// required fields, writes the row and its lines, fills the number, reads the row back and runs the
    /// after-save hooks. One transaction; a Hata undoes the whole save. Permission is checked on the
    /// outermost save only: the saves its hooks make belong to what the user was allowed to do.
    /// </summary>
    public long Kaydet(string tablo, Kayit kayit, long? id = null, IEnumerable<Kayit>? altSatirlar = null, KaydetSecenek? secenek = null)
    {
        secenek ??= new KaydetSecenek();
        var v = Varlik(tablo);
        return Islem(() =>
        {
            Kayit? eski = id is > 0 ? Bul(tablo, id.Value) ?? throw new Hata(v.Tekil + " kaydı bulunamadı.") : null;
            var k = eski?.Kopya() ?? new Kayit();
            foreach (var (a, d) in kayit) if (a != "id") k[a] = d;
            if (eski != null) k["id"] = eski.Id;
            foreach (var a in v.Alanlar.Values.Where(a => a.Tip == "telefon" && !k.Bos(a.Ad)))
                k[a.Ad] = Alan.TelefonCoz(k.Metin(a.Ad)) ?? k[a.Ad];
            // An unticked yes/no field reaches the hooks empty, as the rules test it with Bos; it is stored as 0.
            foreach (var a in v.Alanlar.Values.Where(a => a.Tip == "evet_hayir" && k.ContainsKey(a.Ad) && !k.Bool(a.Ad)))
                k[a.Ad] = null;
            var kalemler = altSatirlar?.ToList();
            if (Davranis.Oncesi.TryGetValue(tablo, out var once))
                foreach (var h in once) k = h(k, eski, this, kalemler);
            if (secenek.Denetim)
            {
                if (_derinlik == 1 && !Kimlik.Izin(tablo, "yaz")) throw new Hata(v.Baslik + " için yazma yetkiniz yok.");
                var hatalar = v.Alanlar.Values.Where(a => a.Zorunlu && k.Bos(a.Ad)).ToDictionary(a => a.Ad, a => a.Etiket + " boş bırakılamaz.");
                if (hatalar.Count > 0) throw new DogrulamaHatasi(hatalar);
            }
            long yeniId;
            if (eski != null) { Db.Guncelle(tablo, k, eski.Id); yeniId = eski.Id; }
            else
            {
                yeniId = Db.Ekle(tablo, k);
                if (v.NumaraAlan != null && k.Bos(v.NumaraAlan))
                    Db.Sorgu("UPDATE " + Db.Q(tablo) + " SET " + Db.Q(v.NumaraAlan) + " = ? WHERE `id` = ?",
                        v.NumaraOnek + yeniId.ToString().PadLeft(v.NumaraBasamak, '0'), yeniId);
            }
            if (kalemler != null && v.KalemTablo != null) KalemleriYaz(v, yeniId, kalemler);
            var yeni = Bul(tablo, yeniId)!;
            if (Davranis.Sonrasi.TryGetValue(tablo, out var sonra))
                foreach (var h in sonra) h(yeni, eski, this, kalemler);
            return yeniId;
        });
    }

    void KalemleriYaz(Varlik v, long id, List<Kayit> kalemler)
    {
        var kt = v.KalemTablo!;
        var mevcut = Db.KolonTam("SELECT `id` FROM " + Db.Q(kt) + " WHERE " + Db.Q(v.KalemBag!) + " = ?", id).ToHashSet();
        var kalan = new HashSet<long>();
        foreach (var s in kalemler)
        {
            s[v.KalemBag!] = id;
            if (s.Id > 0 && mevcut.Contains(s.Id)) { Db.Guncelle(kt, s, s.Id); kalan.Add(s.Id); }
            else s["id"] = Db.Ekle(kt, s);
        }
        foreach (var sil in mevcut.Except(kalan)) Db.SilId(kt, sil);
    }

    /// <summary>Deletes a record: before-delete hooks, its lines, the row, after-delete hooks.</summary>
    public void Sil(string tablo, long id)
    {
        var v = Varlik(tablo);
        Islem(() =>
        {
            var k = Bul(tablo, id) ?? throw new Hata(v.Tekil + " kaydı bulunamadı.");
            if (Davranis.SilOncesi.TryGetValue(tablo, out var once)) foreach (var h in once) h(k, this);
            if (v.KalemTablo != null) Db.Sorgu("DELETE FROM " + Db.Q(v.KalemTablo) + " WHERE " + Db.Q(v.KalemBag!) + " = ?", id);
            Db.SilId(tablo, id);
            if (Davranis.SilSonrasi.TryGetValue(tablo, out var sonra)) foreach (var h in sonra) h(k, this);
            return 0L;
        });
    }

    /// <summary>Runs <paramref name="is_"/> in a savepoint: the outermost one is the transaction.</summary>
    internal T Islem<T>(Func<T> is_)
    {
        var ad = "k" + (++_derinlik);
        Db.Sorgu("SAVEPOINT " + ad);
        try
        {
            var s = is_();
            Db.Sorgu("RELEASE " + ad);
            return s;
        }
        catch
        {
            Db.Sorgu("ROLLBACK TO " + ad);
            Db.Sorgu("RELEASE " + ad);
            throw;
        }
        finally { _derinlik--; }
    }

    public void Bildir(string tur, string mesaj)
    {
        Bildirimler.Add((tur, mesaj));
        Bildirim?.Invoke(tur, mesaj);
    }

    public void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new DogrulamaBasarisiz(mesaj);
    }

    /// <summary>The label of a stored value: option labels, referenced record names, Evet/Hayır, dates, money.</summary>
    public string Goster(string tablo, string alan, object? deger)
    {
        var a = Sema.Tablolar.TryGetValue(tablo, out var v) ? v.Alan(alan) : null;
        if (a == null || Cevir.Bos(deger)) return Cevir.Metin(deger);
        string Etiket(string x) => a.Secenekler != null && a.Secenekler.TryGetValue(x, out var e) ? e : x;
        return a.Tip switch
        {
            "coklu" => string.Join(", ", Cevir.Metin(deger).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(Etiket)),
            "ref" when a.Referans != null => Bul(a.Referans, Cevir.Tam(deger)) is { } r ? GorunumAdi(a.Referans, r) : "",
            "evet_hayir" => Cevir.Bool(deger) ? "Evet" : "Hayır",
            "tarih" => Tr.TarihBicim(deger),
            "tarih_saat" => Tr.TarihSaatBicim(deger),
            "para" => Tr.ParaBicim(deger),
            "ondalik" or "yuzde" => Tr.SayiKisa(deger),
            "telefon" => Tr.TelefonBicim(Cevir.Metin(deger)),
            _ => Etiket(Cevir.Metin(deger))
        };
    }

    public string GorunumAdi(string tablo, Kayit kayit)
    {
        var v = Varlik(tablo);
        var m = v.Alan(v.Gorunum) is { } a && a.Tip is "tarih" or "tarih_saat" ? Goster(tablo, v.Gorunum, kayit[v.Gorunum]) : kayit.Metin(v.Gorunum);
        return m.Length > 0 ? m : v.Tekil + " #" + kayit.Id;
    }

    public bool AlaniGorur(string tablo, string alan) => Kimlik.Gorur(tablo, alan);

    public string? Ayar(string anahtar, string? varsayilan = null) =>
        Db.DegerMetin("SELECT `deger` FROM `ayar` WHERE `anahtar` = ?", anahtar) ?? varsayilan;

    public void AyarYaz(string anahtar, string deger) =>
        Db.Sorgu("INSERT OR REPLACE INTO `ayar` (`anahtar`, `deger`) VALUES (?, ?)", anahtar, deger);

    public object? SektorAyar(string anahtar, object? varsayilan = null) => Ayar("sektor_" + anahtar) ?? varsayilan;
    public string SektorAyarMetin(string anahtar, string varsayilan) => Ayar("sektor_" + anahtar) ?? varsayilan;
    public decimal SektorAyarOndalik(string anahtar, decimal varsayilan) => Ayar("sektor_" + anahtar) is { } s && Cevir.SayisalMi(s.Replace(',', '.')) ? Cevir.Ondalik(s) : varsayilan;
    public long SektorAyarTam(string anahtar, long varsayilan) => Ayar("sektor_" + anahtar) is { } s && Cevir.SayisalMi(s.Replace(',', '.')) ? Cevir.Tam(s) : varsayilan;

    static string Ozet(string sifre, string tuz) =>
        Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(sifre, Convert.FromHexString(tuz), 100_000, HashAlgorithmName.SHA256, 32));

    /// <summary>An e-mail in the form users are stored and looked up under.</summary>
    public static string EpostaAnahtari(string eposta) => eposta.Trim().ToLowerInvariant();

    public long KullaniciOlustur(string adSoyad, string eposta, string sifre, string rol)
    {
        eposta = EpostaAnahtari(eposta);
        if (Db.DegerTam("SELECT COUNT(*) FROM `kullanici` WHERE `eposta` = ?", eposta) > 0)
            throw new Hata(eposta + " adresiyle bir kullanıcı zaten var.");
        return Islem(() =>
        {
            var id = Db.Ekle("kullanici", new Kayit { ["ad_soyad"] = adSoyad, ["eposta"] = eposta, ["rol"] = rol, ["aktif"] = 1 });
            SifreYaz(id, sifre);
            return id;
        });
    }

    /// <summary>Gives a user a new password: a new salt and its hash.</summary>
    public void SifreYaz(long kullaniciId, string sifre)
    {
        var tuz = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        Db.Sorgu("UPDATE `kullanici` SET `tuz` = ?, `sifre_ozeti` = ? WHERE `id` = ?", tuz, Ozet(sifre, tuz), kullaniciId);
    }

    public string? KullaniciAdi(long? kullaniciId) =>
        kullaniciId is long id ? Db.DegerMetin("SELECT `ad_soyad` FROM `kullanici` WHERE `id` = ?", id) : null;

    public bool KullaniciVar => Db.DegerTam("SELECT COUNT(*) FROM `kullanici`") > 0;

    /// <summary>Logs in with e-mail and password; false when they do not match an active user.</summary>
    public bool GirisYap(string eposta, string sifre)
    {
        var k = Db.Satir("SELECT * FROM `kullanici` WHERE `eposta` = ? AND `aktif` = 1", EpostaAnahtari(eposta));
        if (k == null || !CryptographicOperations.FixedTimeEquals(Convert.FromHexString(Ozet(sifre, k.Metin("tuz"))), Convert.FromHexString(k.Metin("sifre_ozeti"))))
            return false;
        Oturum(k.Id);
        return true;
    }

    /// <summary>Acts as the given user.</summary>
    public void Oturum(long kullaniciId)
    {
        var k = Db.Satir("SELECT * FROM `kullanici` WHERE `id` = ?", kullaniciId) ?? throw new Hata("Kullanıcı bulunamadı.");
        Kimlik = new Kimlik(Sema, k.Metin("rol"), k.Id, k.Metin("ad_soyad"));
    }

    /// <summary>Acts as the salon's manager, creating the account when there is none (self-tests, screens).</summary>
    public void YoneticiOturumu()
    {
        var id = Db.DegerTam("SELECT `id` FROM `kullanici` WHERE `rol` = 'yonetici' ORDER BY `id` LIMIT 1");
        Oturum(id > 0 ? id : KullaniciOlustur("Salon Yöneticisi", "yonetici@salon.local", Convert.ToHexString(RandomNumberGenerator.GetBytes(12)), "yonetici"));
    }

    /// <summary>Loads the sector's demo data with the seeded generator, so it is the same on every run.</summary>
    public void DemoYukle()
    {
        Demo.Sifirla();
        Davranis.DemoYukleyici?.Invoke(this);
    }
}
