// Replacement for the unavailable CY framework (CY.Veri): the schema (tables, fields, roles) read from sema.json.
using System.Reflection;
using System.Text.Json;

namespace CY.Veri;

/// <summary>A record action of a table: opens page Sayfa with v=table and id.</summary>
public sealed record Islem(string Ad, string Sayfa);

/// <summary>A table of the schema.</summary>
public sealed class Varlik
{
    public string Ad { get; init; } = "";
    public string Baslik { get; init; } = "";
    public string Tekil { get; init; } = "";
    public string Gorunum { get; init; } = "id";
    public string? Siralama { get; init; }
    public string? Ust { get; init; }
    public string? KalemTablo { get; init; }
    public string? KalemBag { get; init; }
    public string? NumaraAlan { get; init; }
    public string NumaraOnek { get; init; } = "";
    public int NumaraBasamak { get; init; } = 5;
    public IReadOnlyList<string> Liste { get; init; } = [];
    public IReadOnlyDictionary<string, Alan> Alanlar { get; init; } = new Dictionary<string, Alan>();
    public IReadOnlyDictionary<string, string> Belgeler { get; init; } = new Dictionary<string, string>();
    public IReadOnlyList<Islem> Islemler { get; init; } = [];
    public Dictionary<string, object?> Varsayilanlar { get; } = [];

    public Alan? Alan(string ad) => Alanlar.TryGetValue(ad, out var a) ? a : null;
}

/// <summary>A role: permissions per table ("*" for the rest), the fields it may not see and the pages and reports it may open ("sayfalar", "raporlar").</summary>
public sealed record Rol(string Ad, string Etiket, IReadOnlyDictionary<string, string[]> Izinler, IReadOnlyDictionary<string, string[]> Gizli, IReadOnlyDictionary<string, string[]> Ekranlar);

/// <summary>A tab of the settings screen: its settings as fields, stored under Onek + the field's name.</summary>
public sealed record AyarGrubu(string Baslik, string Onek, IReadOnlyDictionary<string, Alan> Alanlar, IReadOnlyDictionary<string, object?> Varsayilanlar);

public sealed class Sema
{
    public IReadOnlyDictionary<string, Varlik> Tablolar { get; }
    public IReadOnlyDictionary<string, Rol> Roller { get; }
    public IReadOnlyList<AyarGrubu> Ayarlar { get; }

    Sema(IReadOnlyDictionary<string, Varlik> t, IReadOnlyDictionary<string, Rol> r, IReadOnlyList<AyarGrubu> a) { Tablolar = t; Roller = r; Ayarlar = a; }

    /// <summary>Reads the embedded resource named sema.json from the program assembly.</summary>
    public static Sema Yukle(Assembly asm)
    {
        var ad = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("sema.json", StringComparison.OrdinalIgnoreCase))
                 ?? throw new InvalidOperationException("sema.json bulunamadı.");
        using var s = asm.GetManifestResourceStream(ad)!;
        using var r = new StreamReader(s);
        return Coz(r.ReadToEnd());
    }

    static string? M(JsonElement e, string ad) => e.TryGetProperty(ad, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    static bool B(JsonElement e, string ad) => e.TryGetProperty(ad, out var v) && v.ValueKind == JsonValueKind.True;
    static Dictionary<string, string>? Sozluk(JsonElement e, string ad) =>
        e.TryGetProperty(ad, out var v) && v.ValueKind == JsonValueKind.Object ? v.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString() ?? "") : null;
    static Dictionary<string, string[]> Listeler(JsonElement e, string ad) =>
        e.TryGetProperty(ad, out var v) && v.ValueKind == JsonValueKind.Object
            ? v.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ValueKind == JsonValueKind.Array ? p.Value.EnumerateArray().Select(x => x.GetString() ?? "").ToArray() : (p.Value.GetString() ?? "").Split(','))
            : [];

    internal static object? Deger(JsonElement v) => v.ValueKind switch
    {
        JsonValueKind.String => v.GetString(),
        JsonValueKind.Number => v.TryGetInt64(out var l) ? l : v.GetDecimal(),
        JsonValueKind.True => 1L,
        JsonValueKind.False => 0L,
        _ => null
    };

    /// <summary>The "alanlar" of a table or settings group: the fields and their defaults.</summary>
    static (Dictionary<string, Alan>, Dictionary<string, object?>) Alanlar(JsonElement e)
    {
        var alanlar = new Dictionary<string, Alan>();
        var varsayilan = new Dictionary<string, object?>();
        foreach (var a in e.GetProperty("alanlar").EnumerateObject())
        {
            var x = a.Value;
            var tip = M(x, "tip") ?? "metin";
            alanlar[a.Name] = new Alan
            {
                Ad = a.Name, Tip = tip, Etiket = M(x, "etiket") ?? a.Name, Zorunlu = B(x, "zorunlu"),
                SaltOkunur = B(x, "salt") || x.TryGetProperty("formul", out _), Formul = M(x, "formul"), Referans = M(x, "ref"),
                Secenekler = Sozluk(x, "secenekler"), Renkler = Sozluk(x, "renkler")
            };
            if (x.TryGetProperty("varsayilan", out var vd)) varsayilan[a.Name] = Deger(vd);
        }
        return (alanlar, varsayilan);
    }

    public static Sema Coz(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var kok = doc.RootElement;
        var tablolar = new Dictionary<string, Varlik>();
        foreach (var t in kok.GetProperty("tablolar").EnumerateObject())
        {
            var e = t.Value;
            var (alanlar, varsayilan) = Alanlar(e);
            e.TryGetProperty("numara", out var no);
            e.TryGetProperty("kalem", out var kalem);
            var v = new Varlik
            {
                Ad = t.Name, Baslik = M(e, "baslik") ?? t.Name, Tekil = M(e, "tekil") ?? t.Name, Gorunum = M(e, "gorunum") ?? "id",
                Siralama = M(e, "siralama"), Ust = M(e, "ust"),
                KalemTablo = kalem.ValueKind == JsonValueKind.Object ? M(kalem, "tablo") : null,
                KalemBag = kalem.ValueKind == JsonValueKind.Object ? M(kalem, "bag") : null,
                NumaraAlan = no.ValueKind == JsonValueKind.Object ? M(no, "alan") : null,
                NumaraOnek = no.ValueKind == JsonValueKind.Object ? M(no, "onek") ?? "" : "",
                NumaraBasamak = no.ValueKind == JsonValueKind.Object && no.TryGetProperty("basamak", out var bs) ? bs.GetInt32() : 5,
                Liste = e.TryGetProperty("liste", out var l) ? l.EnumerateArray().Select(x => x.GetString() ?? "").ToList() : alanlar.Keys.Take(6).ToList(),
                Alanlar = alanlar,
                Belgeler = Sozluk(e, "belgeler") ?? [],
                Islemler = e.TryGetProperty("islemler", out var isl) ? isl.EnumerateArray().Select(x => new Islem(M(x, "ad") ?? "", M(x, "sayfa") ?? "")).ToList() : []
            };
            foreach (var (k, d) in varsayilan) v.Varsayilanlar[k] = d;
            tablolar[t.Name] = v;
        }
        var roller = new Dictionary<string, Rol>();
        if (kok.TryGetProperty("roller", out var rl))
            foreach (var r in rl.EnumerateObject())
                roller[r.Name] = new Rol(r.Name, M(r.Value, "etiket") ?? r.Name, Listeler(r.Value, "izinler"), Listeler(r.Value, "gizli"), Listeler(r.Value, "ekranlar"));
        var ayarlar = new List<AyarGrubu>();
        if (kok.TryGetProperty("ayarlar", out var ay))
            foreach (var g in ay.EnumerateArray())
            {
                var (alanlar, varsayilan) = Alanlar(g);
                ayarlar.Add(new AyarGrubu(M(g, "baslik") ?? "", M(g, "onek") ?? "", alanlar, varsayilan));
            }
        return new Sema(tablolar, roller, ayarlar);
    }
}
