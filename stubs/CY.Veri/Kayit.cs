// Replacement for the unavailable CY framework (CY.Veri): records, filters, save options, errors.
using System.Collections;
using System.Globalization;

namespace CY.Veri;

/// <summary>A row: column name to value. A missing column reads null.</summary>
public class Kayit : Dictionary<string, object?>
{
    public Kayit() : base(StringComparer.Ordinal) { }
    public Kayit(IDictionary<string, object?> kaynak) : base(kaynak, StringComparer.Ordinal) { }

    public new object? this[string alan]
    {
        get => TryGetValue(alan, out var d) ? d : null;
        set => base[alan] = value;
    }

    public long Id => Tam("id");
    public string Metin(string alan) => Cevir.Metin(this[alan]);
    public string? MetinVeyaNull(string alan) => Cevir.Bos(this[alan]) ? null : Cevir.Metin(this[alan]);
    public long Tam(string alan) => Cevir.Tam(this[alan]);
    public long? TamVeyaNull(string alan) => Cevir.Bos(this[alan]) ? null : Cevir.Tam(this[alan]);
    public decimal Ondalik(string alan) => Cevir.Ondalik(this[alan]);
    public decimal? OndalikVeyaNull(string alan) => Cevir.Bos(this[alan]) ? null : Cevir.Ondalik(this[alan]);
    public bool Bool(string alan) => Cevir.Bool(this[alan]);
    public bool Bos(string alan) => Cevir.Bos(this[alan]);
    public Kayit Kopya() => new(this);
}

/// <summary>A list filter: "kolon" equals, "kolon &gt;" etc. compare, an array is IN, null is IS NULL.</summary>
public class Kosul : Dictionary<string, object?>
{
    internal readonly List<string> Ham = [];
    public Kosul() : base(StringComparer.Ordinal) { }
    public bool Bos => Count == 0 && Ham.Count == 0;
    public void Add(string hamIfade) => Ham.Add(hamIfade);

    public static Kosul operator +(Kosul a, Kosul? b)
    {
        var k = new Kosul();
        foreach (var (x, d) in a) k[x] = d;
        k.Ham.AddRange(a.Ham);
        if (b != null) { foreach (var (x, d) in b) k[x] = d; k.Ham.AddRange(b.Ham); }
        return k;
    }

    /// <summary>Builds the WHERE text (without the word) and its values.</summary>
    public string Sql(List<object?> degerler)
    {
        var parcalar = new List<string>();
        foreach (var (anahtar, deger) in this)
        {
            var p = anahtar.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var kolon = "`" + p[0] + "`";
            var op = p.Length > 1 ? p[1].Trim() : "=";
            if (deger is null) { parcalar.Add(kolon + (op == "!=" ? " IS NOT NULL" : " IS NULL")); continue; }
            if (deger is IEnumerable e && deger is not string)
            {
                var ogeler = e.Cast<object?>().ToList();
                if (ogeler.Count == 0) { parcalar.Add(op == "!=" ? "1=1" : "1=0"); continue; }
                parcalar.Add(kolon + (op == "!=" ? " NOT IN (" : " IN (") + string.Join(",", ogeler.Select(_ => "?")) + ")");
                degerler.AddRange(ogeler.Select(Db.Hazirla));
                continue;
            }
            parcalar.Add(kolon + " " + op + " ?");
            degerler.Add(Db.Hazirla(deger));
        }
        parcalar.AddRange(Ham.Select(h => "(" + h + ")"));
        return string.Join(" AND ", parcalar);
    }
}

/// <summary>Save options: Sessiz = no notices, Denetim = permission and required-field checks.</summary>
public sealed class KaydetSecenek
{
    public bool Sessiz { get; init; }
    public bool Denetim { get; init; } = true;
    public static KaydetSecenek SessizSecenek { get; } = new() { Sessiz = true };
}

/// <summary>A business-rule error; its message is shown to the user.</summary>
public class Hata : Exception
{
    public Hata(string mesaj) : base(mesaj) { }
}

/// <summary>Validation error with a message per field.</summary>
public class DogrulamaHatasi : Hata
{
    public IDictionary<string, string> Hatalar { get; }
    public DogrulamaHatasi(string mesaj) : this(new Dictionary<string, string> { [""] = mesaj }) { }
    public DogrulamaHatasi(IDictionary<string, string> hatalar) : base(string.Join(" ", hatalar.Values)) => Hatalar = hatalar;
}
