// Replacement for the unavailable CY framework (CY.Veri): raw SQL on the program's SQLite database.
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

/// <summary>Runs SQL as written: backtick names, '?' placeholders bound in order.</summary>
public sealed class Db
{
    readonly SqliteConnection _baglanti;
    internal Func<string, Kayit, Kayit> Temizle = (_, k) => k;

    internal Db(SqliteConnection baglanti) => _baglanti = baglanti;

    /// <summary>A value as SQLite stores it: yes/no as 0/1, decimals as REAL, dates as text.</summary>
    internal static object? Hazirla(object? d) => d switch
    {
        null => null,
        bool b => b ? 1L : 0L,
        decimal m => (double)m,
        int i => (long)i,
        DateTime t => t.ToString(t.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
        Enum e => e.ToString(),
        _ => d
    };

    SqliteCommand Komut(string sql, object?[] p)
    {
        var k = _baglanti.CreateCommand();
        var s = new StringBuilder();
        int n = 0;
        char? tirnak = null;
        foreach (var c in sql)
        {
            if (tirnak != null) { if (c == tirnak) tirnak = null; s.Append(c); }
            else if (c is '\'' or '"' or '`') { tirnak = c; s.Append(c); }
            else if (c == '?') s.Append("@p").Append(n++);
            else s.Append(c);
        }
        k.CommandText = s.ToString();
        for (int i = 0; i < n; i++)
            k.Parameters.AddWithValue("@p" + i, i < p.Length ? Hazirla(p[i]) ?? DBNull.Value : DBNull.Value);
        return k;
    }

    static object? Oku(SqliteDataReader r, int i) => r.IsDBNull(i) ? null : r.GetValue(i) switch
    {
        double d => (decimal)d,
        var v => v
    };

    public List<Kayit> Satirlar(string sql, params object?[] parametreler)
    {
        using var k = Komut(sql, parametreler);
        using var r = k.ExecuteReader();
        var liste = new List<Kayit>();
        while (r.Read())
        {
            var s = new Kayit();
            for (int i = 0; i < r.FieldCount; i++) s[r.GetName(i)] = Oku(r, i);
            liste.Add(s);
        }
        return liste;
    }

    public Kayit? Satir(string sql, params object?[] parametreler) => Satirlar(sql, parametreler).FirstOrDefault();

    public object? Deger(string sql, params object?[] parametreler)
    {
        using var k = Komut(sql, parametreler);
        using var r = k.ExecuteReader();
        return r.Read() && r.FieldCount > 0 ? Oku(r, 0) : null;
    }

    public long DegerTam(string sql, params object?[] parametreler) => Cevir.Tam(Deger(sql, parametreler));
    public decimal DegerOndalik(string sql, params object?[] parametreler) => Cevir.Ondalik(Deger(sql, parametreler));
    public string? DegerMetin(string sql, params object?[] parametreler) => Deger(sql, parametreler) is { } d ? Cevir.Metin(d) : null;

    public List<long> KolonTam(string sql, params object?[] parametreler)
    {
        using var k = Komut(sql, parametreler);
        using var r = k.ExecuteReader();
        var l = new List<long>();
        while (r.Read()) l.Add(Cevir.Tam(Oku(r, 0)));
        return l;
    }

    public int Sorgu(string sql, params object?[] parametreler)
    {
        using var k = Komut(sql, parametreler);
        return k.ExecuteNonQuery();
    }

    /// <summary>Writes the given columns of one row directly; no hook runs.</summary>
    public void Guncelle(string tablo, Kayit degerler, long id)
    {
        degerler = Temizle(tablo, degerler);
        var alanlar = degerler.Keys.Where(a => a != "id").ToList();
        if (alanlar.Count == 0) return;
        Sorgu("UPDATE " + Q(tablo) + " SET " + string.Join(", ", alanlar.Select(a => Q(a) + " = ?")) + " WHERE `id` = ?",
            [.. alanlar.Select(a => degerler[a]), id]);
    }

    public void SilId(string tablo, long id) => Sorgu("DELETE FROM " + Q(tablo) + " WHERE `id` = ?", id);

    public string Q(string ad) => "`" + ad.Replace("`", "``") + "`";

    /// <summary>Inserts the table's columns of a record and returns the new id.</summary>
    internal long Ekle(string tablo, Kayit degerler)
    {
        degerler = Temizle(tablo, degerler);
        var l = degerler.Keys.Where(a => a != "id").ToList();
        Sorgu(l.Count == 0 ? "INSERT INTO " + Q(tablo) + " DEFAULT VALUES"
            : "INSERT INTO " + Q(tablo) + " (" + string.Join(", ", l.Select(Q)) + ") VALUES (" + string.Join(", ", l.Select(_ => "?")) + ")",
            [.. l.Select(a => degerler[a])]);
        return DegerTam("SELECT last_insert_rowid()");
    }
}
