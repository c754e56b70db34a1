// Replacement for the unavailable CY framework (CY.Belge): document builder. Each call adds a block;
// Pdf() lays the blocks out (PdfCizici.cs) and Metin() gives their plain text.
using System.Globalization;
using System.Text;

namespace CY.Belge;

/// <summary>Paragraph alignment.</summary>
public enum Hiza { Sol = 0, Merkez = 1, IkiYana = 2 }

/// <summary>A titled box: <c>new KutuIcerigi("Müşteri", ["line", ...])</c>. Lines use **bold** markup.</summary>
public sealed record KutuIcerigi(string Baslik, IReadOnlyList<string> Satirlar);

/// <summary>A signature place: title above, the line, the name and a caption under it.</summary>
public sealed record Imza(string Baslik, string? Ad = null, string? Alt = null);

/// <summary>One block of a document, in the order the calls added them.</summary>
public abstract record Blok;
public sealed record BolumBlogu(string Baslik) : Blok;
public sealed record ParagrafBlogu(string Metin, Hiza Hiza, bool Kucuk) : Blok;
public sealed record NotBlogu(string Metin) : Blok;
public sealed record UzunMetinBlogu(string Baslik, string? Metin) : Blok;
public sealed record TanimBlogu(IReadOnlyList<(string Etiket, string Deger)> Satirlar, int Sutun) : Blok;
public sealed record ToplamBlogu(IReadOnlyList<(string Etiket, string Deger)> Satirlar) : Blok;
/// <summary>Boxes side by side (one box for <see cref="BelgeYazici.Kutu"/>).</summary>
public sealed record KutuBlogu(IReadOnlyList<KutuIcerigi> Kutular) : Blok;
public sealed record ImzaBlogu(IReadOnlyList<Imza> Imzalar) : Blok;
/// <summary>A table; <see cref="Sag"/> holds the zero-based indexes of right-aligned columns.</summary>
public sealed record TabloBlogu(IReadOnlyList<string> Basliklar, IReadOnlyList<IReadOnlyList<string>> Satirlar, IReadOnlySet<int> Sag) : Blok;

/// <summary>A document: title, firm header and the blocks added by the BelgeYaz callbacks.</summary>
public sealed class BelgeYazici
{
    public string Baslik { get; }
    public string? AltBaslik { get; }
    /// <summary>True: an 80 mm wide receipt whose height grows with the content; false: A4.</summary>
    public bool Fis { get; set; }
    /// <summary>The blocks (<see cref="Blok"/> records) in the order they were added.</summary>
    public List<object> Bloklar { get; } = [];

    /// <summary>Firm header (BelgeServisi fills these from the firm settings).</summary>
    public string? FirmaAdi { get; set; }
    public string? FirmaAdres { get; set; }
    public string? FirmaTelefon { get; set; }
    /// <summary>Date printed in the header; a value at midnight prints as a date alone.</summary>
    public DateTime Tarih { get; set; } = DateTime.Now;

    public BelgeYazici(string baslik, string? altBaslik = null, bool fis = false)
    {
        Baslik = baslik; AltBaslik = altBaslik; Fis = fis;
    }

    public void Bolum(string baslik) => Bloklar.Add(new BolumBlogu(baslik ?? string.Empty));
    public void Paragraf(string metin, Hiza hiza = Hiza.Sol, bool kucuk = false) => Bloklar.Add(new ParagrafBlogu(metin ?? string.Empty, hiza, kucuk));
    public void Not(string metin) => Bloklar.Add(new NotBlogu(metin ?? string.Empty));
    public void UzunMetin(string baslik, string? metin) => Bloklar.Add(new UzunMetinBlogu(baslik ?? string.Empty, metin));
    public void TanimTablosu(IEnumerable<(string Etiket, string Deger)> satirlar, int sutun) => Bloklar.Add(new TanimBlogu(satirlar.ToList(), Math.Max(1, sutun)));
    public void Toplamlar(IEnumerable<(string Etiket, string Deger)> satirlar) => Bloklar.Add(new ToplamBlogu(satirlar.ToList()));
    public void Kutu(string baslik, IEnumerable<string> satirlar) => Bloklar.Add(new KutuBlogu([new KutuIcerigi(baslik, satirlar.ToList())]));
    public void Kutular(IEnumerable<KutuIcerigi> kutular) => Bloklar.Add(new KutuBlogu(kutular.ToList()));
    public void Imzalar(params Imza[] imzalar) => Bloklar.Add(new ImzaBlogu(imzalar.ToList()));

    /// <summary>Adds a table (BelgeServisi.TabloYaz calls this).</summary>
    public void Tablo(IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<string>> satirlar, IEnumerable<int>? sagaHizali = null)
        => Bloklar.Add(new TabloBlogu(basliklar.ToList(), satirlar.Select(s => (IReadOnlyList<string>)s.ToList()).ToList(), (sagaHizali ?? []).ToHashSet()));

    /// <summary>Header date as printed.</summary>
    internal string TarihMetni => Tarih.TimeOfDay == TimeSpan.Zero
        ? Tarih.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)
        : Tarih.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);

    /// <summary>Subtitle unless it only repeats the firm name that the header already shows.</summary>
    internal string? GorunenAltBaslik => string.IsNullOrWhiteSpace(AltBaslik) || AltBaslik == FirmaAdi ? null : AltBaslik;

    /// <summary>The PDF (A4 pages, or one 80 mm receipt page when <see cref="Fis"/>).</summary>
    public byte[] Pdf() => PdfCizici.Ciz(this);

    /// <summary>Writes the PDF to <paramref name="yol"/>, creating its folder.</summary>
    public void PdfKaydet(string yol)
    {
        var klasor = Path.GetDirectoryName(Path.GetFullPath(yol));
        if (!string.IsNullOrEmpty(klasor)) Directory.CreateDirectory(klasor);
        File.WriteAllBytes(yol, Pdf());
    }

    /// <summary>Plain text of the header and of every block, **markup** removed, one item a line.</summary>
    public string Metin()
    {
        var sb = new StringBuilder();
        void Yaz(string? s) { if (!string.IsNullOrEmpty(s)) sb.Append(Duz(s)).Append('\n'); }
        Yaz(FirmaAdi); Yaz(FirmaAdres); Yaz(FirmaTelefon);
        Yaz(Baslik); Yaz(GorunenAltBaslik); Yaz(TarihMetni);
        foreach (var b in Bloklar)
        {
            switch (b)
            {
                case BolumBlogu x: Yaz(x.Baslik); break;
                case ParagrafBlogu x: Yaz(x.Metin); break;
                case NotBlogu x: Yaz(x.Metin); break;
                case UzunMetinBlogu x when !string.IsNullOrWhiteSpace(x.Metin): Yaz(x.Baslik); Yaz(x.Metin); break;
                case TanimBlogu x: foreach (var (e, d) in x.Satirlar) Yaz(e + ": " + d); break;
                case ToplamBlogu x: foreach (var (e, d) in x.Satirlar) Yaz(e + ": " + d); break;
                case KutuBlogu x:
                    foreach (var k in x.Kutular) { Yaz(k.Baslik); foreach (var s in k.Satirlar) Yaz(s); }
                    break;
                case ImzaBlogu x: foreach (var i in x.Imzalar) { Yaz(i.Baslik); Yaz(i.Ad); Yaz(i.Alt); } break;
                case TabloBlogu x:
                    Yaz(string.Join(" | ", x.Basliklar));
                    foreach (var s in x.Satirlar) Yaz(string.Join(" | ", s.Select(h => (h ?? string.Empty).Replace('\n', ' '))));
                    break;
            }
        }
        return sb.ToString();
    }

    /// <summary>Text without the **bold** markers.</summary>
    internal static string Duz(string metin) => metin.Replace("**", string.Empty);
}
