// Replacement for the unavailable CY framework (CY.Belge): lays out the blocks of a BelgeYazici and
// writes them as a PDF with PDFsharp. A4 portrait with a firm header, a short header on the
// following pages and page numbers; or one 80 mm wide receipt page whose height is that of the
// content. Layout first records drawing operations per page, so the receipt's height and the page
// count are known before anything is drawn.
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace CY.Belge;

internal sealed class PdfCizici
{
    private enum Yon { Sol, Orta, Sag, IkiYana }

    /// <summary>A piece of a laid-out line: a word or a space, at X from the line start.</summary>
    private readonly record struct Parca(string Metin, bool Kalin, double X, double G, bool Bosluk);

    private sealed class Satir
    {
        public readonly List<Parca> Parcalar = [];
        public double Genislik;
        /// <summary>Last line of a paragraph (not stretched when justified).</summary>
        public bool Son;
    }

    private static readonly XColor MetinRengi = XColor.FromArgb(26, 26, 26);
    private static readonly XBrush Metin = new XSolidBrush(MetinRengi);
    private static readonly XBrush Soluk = new XSolidBrush(XColor.FromArgb(95, 95, 95));
    private static readonly XBrush Zemin = new XSolidBrush(XColor.FromArgb(239, 239, 239));
    private static readonly XPen Cizgi = new(XColor.FromArgb(190, 190, 190), 0.6);
    private static readonly XPen AcikCizgi = new(XColor.FromArgb(222, 222, 222), 0.5);
    private static readonly XPen KoyuCizgi = new(MetinRengi, 0.9);
    private static readonly XPen KesikCizgi = new(XColor.FromArgb(120, 120, 120), 0.6) { DashStyle = XDashStyle.Dash };

    private readonly BelgeYazici _b;
    private readonly bool _fis;
    private readonly double _sayfaG, _sayfaY, _sol, _ust, _altSinir, _W;
    /// <summary>Base and small type sizes.</summary>
    private readonly double _P, _PK;
    private readonly XGraphics _olcu;
    private readonly Dictionary<(double, bool), XFont> _yazilar = [];
    private readonly Dictionary<(string, double, bool), double> _genislikler = [];
    private readonly List<List<Action<XGraphics>>> _sayfalar = [];
    private double _y;
    /// <summary>Y where the content of the current page starts (below its header).</summary>
    private double _sayfaBasi;

    private PdfCizici(BelgeYazici b, XGraphics olcu)
    {
        _b = b; _olcu = olcu; _fis = b.Fis;
        if (_fis)
        {
            _sayfaG = XUnit.FromMillimeter(80).Point; _sayfaY = double.MaxValue;
            _sol = 11; _ust = 12; _altSinir = double.MaxValue; _P = 8; _PK = 7;
        }
        else
        {
            _sayfaG = XUnit.FromMillimeter(210).Point; _sayfaY = XUnit.FromMillimeter(297).Point;
            _sol = 42; _ust = 38; _altSinir = _sayfaY - 52; _P = 9.5; _PK = 8;
        }
        _W = _sayfaG - 2 * _sol;
    }

    public static byte[] Ciz(BelgeYazici b)
    {
        YaziTipleri.Kur();
        using var olcu = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        var c = new PdfCizici(b, olcu);
        c.Yerlestir();
        return c.Yaz();
    }

    #region Text

    private XFont Yazi(double punto, bool kalin)
    {
        if (!_yazilar.TryGetValue((punto, kalin), out var f))
            _yazilar[(punto, kalin)] = f = new XFont(YaziTipleri.Aile, punto, kalin ? XFontStyleEx.Bold : XFontStyleEx.Regular,
                new XPdfFontOptions(PdfFontEncoding.Unicode));
        return f;
    }

    private double Olc(string metin, double punto, bool kalin)
    {
        if (metin.Length == 0) return 0;
        if (!_genislikler.TryGetValue((metin, punto, kalin), out var g))
            _genislikler[(metin, punto, kalin)] = g = _olcu.MeasureString(metin, Yazi(punto, kalin)).Width;
        return g;
    }

    private static double SatirY(double punto) => Math.Round(punto * 1.3, 2);

    /// <summary>Splits text into words, spaces and line breaks; **markup** toggles bold.</summary>
    private static IEnumerable<(string Metin, bool Kalin, char Tur)> Parcala(string metin, bool kalin)
    {
        var bolumler = (metin ?? string.Empty).Replace("\r\n", "\n").Split("**");
        for (var i = 0; i < bolumler.Length; i++)
        {
            var k = kalin ^ (i % 2 == 1);
            var s = bolumler[i];
            var j = 0;
            while (j < s.Length)
            {
                var c = s[j];
                if (c == '\n') { yield return ("\n", k, 'n'); j++; continue; }
                var bosluk = c == ' ' || c == '\t';
                var bas = j;
                while (j < s.Length && s[j] != '\n' && (s[j] == ' ' || s[j] == '\t') == bosluk) j++;
                yield return (s[bas..j].Replace('\t', ' '), k, bosluk ? 's' : 'w');
            }
        }
    }

    /// <summary>Wraps text to a width. Gives at least one (maybe empty) line.</summary>
    private List<Satir> Sar(string metin, double genislik, double punto, bool kalin = false)
    {
        var satirlar = new List<Satir>();
        var cur = new Satir();
        var bekleyen = new List<(string Metin, bool Kalin)>();
        void Bitir(bool son)
        {
            cur.Son = son;
            satirlar.Add(cur);
            cur = new Satir();
            bekleyen.Clear();
        }
        void Ekle(string m, bool k, bool bosluk)
        {
            var g = Olc(m, punto, k);
            cur.Parcalar.Add(new Parca(m, k, cur.Genislik, g, bosluk));
            cur.Genislik += g;
        }
        foreach (var (m, k, tur) in Parcala(metin, kalin))
        {
            if (tur == 'n') { Bitir(true); continue; }
            if (tur == 's') { if (cur.Parcalar.Count > 0) bekleyen.Add((m, k)); continue; }
            var w = Olc(m, punto, k);
            var bw = bekleyen.Sum(p => Olc(p.Metin, punto, p.Kalin));
            if (cur.Parcalar.Count > 0 && cur.Genislik + bw + w > genislik + 0.01)
                Bitir(false);
            foreach (var (bm, bk) in bekleyen) Ekle(bm, bk, true);
            bekleyen.Clear();
            if (w <= genislik + 0.01) { Ekle(m, k, false); continue; }
            // A word wider than the whole width is cut where it must.
            var kalan = m;
            while (kalan.Length > 0)
            {
                var n = 1;
                while (n < kalan.Length && cur.Genislik + Olc(kalan[..(n + 1)], punto, k) <= genislik) n++;
                if (cur.Parcalar.Count > 0 && cur.Genislik + Olc(kalan[..n], punto, k) > genislik) { Bitir(false); continue; }
                Ekle(kalan[..n], k, false);
                kalan = kalan[n..];
                if (kalan.Length > 0) Bitir(false);
            }
        }
        Bitir(true);
        return satirlar;
    }

    /// <summary>Records one laid-out line at (x, top) within a width.</summary>
    private void SatirCiz(Satir s, double x, double ust, double genislik, Yon yon, double punto, XBrush renk)
    {
        if (s.Parcalar.Count == 0) return;
        var ek = 0.0;
        var baslangic = yon switch
        {
            Yon.Orta => (genislik - s.Genislik) / 2,
            Yon.Sag => genislik - s.Genislik,
            _ => 0,
        };
        var sayfa = _sayfalar[^1];
        if (yon == Yon.IkiYana && !s.Son)
        {
            var bosluk = s.Parcalar.Count(p => p.Bosluk);
            if (bosluk > 0) ek = Math.Max(0, genislik - s.Genislik) / bosluk;
        }
        if (ek > 0)
        {
            var kayma = 0.0;
            foreach (var p in s.Parcalar)
            {
                if (p.Bosluk) { kayma += ek; continue; }
                var (m, f, px) = (p.Metin, Yazi(punto, p.Kalin), x + baslangic + p.X + kayma);
                sayfa.Add(g => g.DrawString(m, f, renk, px, ust, XStringFormats.TopLeft));
            }
            return;
        }
        // Runs of the same weight are drawn as one string, spaces included.
        var i = 0;
        while (i < s.Parcalar.Count)
        {
            var j = i;
            while (j + 1 < s.Parcalar.Count && s.Parcalar[j + 1].Kalin == s.Parcalar[i].Kalin) j++;
            var m = string.Concat(s.Parcalar.Skip(i).Take(j - i + 1).Select(p => p.Metin));
            var f = Yazi(punto, s.Parcalar[i].Kalin);
            var px = x + baslangic + s.Parcalar[i].X;
            sayfa.Add(g => g.DrawString(m, f, renk, px, ust, XStringFormats.TopLeft));
            i = j + 1;
        }
    }

    /// <summary>Records lines from the current y without page breaks; returns their height.</summary>
    private double SatirlarCiz(List<Satir> satirlar, double x, double ust, double genislik, Yon yon, double punto, XBrush renk)
    {
        var lh = SatirY(punto);
        for (var i = 0; i < satirlar.Count; i++) SatirCiz(satirlar[i], x, ust + i * lh, genislik, yon, punto, renk);
        return satirlar.Count * lh;
    }

    /// <summary>Wraps and records text at the current y, breaking pages between lines.</summary>
    private void Akis(string metin, double x, double genislik, Yon yon, double punto, XBrush renk, bool kalin = false)
    {
        var lh = SatirY(punto);
        foreach (var s in Sar(metin, genislik, punto, kalin))
        {
            Yer(lh);
            SatirCiz(s, x, _y, genislik, yon, punto, renk);
            _y += lh;
        }
    }

    private void Ekle(Action<XGraphics> islem) => _sayfalar[^1].Add(islem);
    private void Yatay(double y, XPen kalem, double x1, double x2) => Ekle(g => g.DrawLine(kalem, x1, y, x2, y));
    private void Yatay(double y, XPen kalem) => Yatay(y, kalem, _sol, _sol + _W);

    #endregion

    #region Pages

    private bool Sigar(double h) => _y + h <= _altSinir;

    /// <summary>Starts a new page unless h fits here or the page is still empty.</summary>
    private void Yer(double h)
    {
        if (!Sigar(h) && _y > _sayfaBasi + 0.5) YeniSayfa();
    }

    private void YeniSayfa()
    {
        _sayfalar.Add([]);
        _y = _ust;
        if (_sayfalar.Count == 1) IlkBaslik();
        else
        {
            // Short header on the following pages: firm on the left, title on the right.
            var f = Yazi(_PK, false);
            var (firma, baslik, y, sol, sag) = (_b.FirmaAdi ?? string.Empty, BelgeYazici.Duz(_b.Baslik), _y, _sol, _sol + _W);
            Ekle(g => g.DrawString(firma, f, Soluk, sol, y, XStringFormats.TopLeft));
            Ekle(g => g.DrawString(baslik, f, Soluk, new XRect(sol, y, sag - sol, SatirY(_PK)), XStringFormats.TopRight));
            _y += SatirY(_PK) + 3;
            Yatay(_y, Cizgi);
            _y += 10;
        }
        _sayfaBasi = _y;
    }

    private void IlkBaslik()
    {
        var firma = _b.FirmaAdi ?? string.Empty;
        var adres = _b.FirmaAdres ?? string.Empty;
        var tel = string.IsNullOrWhiteSpace(_b.FirmaTelefon) ? string.Empty : "Tel: " + _b.FirmaTelefon;
        var alt = _b.GorunenAltBaslik;
        if (_fis)
        {
            void Orta(string metin, double punto, bool kalin, XBrush renk)
            {
                if (string.IsNullOrWhiteSpace(metin)) return;
                _y += SatirlarCiz(Sar(metin, _W, punto, kalin), _sol, _y, _W, Yon.Orta, punto, renk);
            }
            Orta(firma, _P + 2.5, true, Metin);
            Orta(adres, _PK, false, Soluk);
            Orta(tel, _PK, false, Soluk);
            _y += 4; Yatay(_y, KesikCizgi); _y += 5;
            Orta(_b.Baslik, _P + 1.5, true, Metin);
            Orta(alt ?? string.Empty, _P, false, Metin);
            Orta(_b.TarihMetni, _PK, false, Soluk);
            _y += 4; Yatay(_y, KesikCizgi); _y += 7;
            return;
        }
        var solG = _W * 0.55;
        var sagG = _W - solG - 12;
        var sagX = _sol + solG + 12;
        var ySol = _y;
        if (firma.Length > 0) ySol += SatirlarCiz(Sar(firma, solG, _P + 4, true), _sol, ySol, solG, Yon.Sol, _P + 4, Metin) + 2;
        if (adres.Length > 0) ySol += SatirlarCiz(Sar(adres, solG, _PK, false), _sol, ySol, solG, Yon.Sol, _PK, Soluk);
        if (tel.Length > 0) ySol += SatirlarCiz(Sar(tel, solG, _PK, false), _sol, ySol, solG, Yon.Sol, _PK, Soluk);
        var ySag = _y;
        ySag += SatirlarCiz(Sar(_b.Baslik, sagG, _P + 6, true), sagX, ySag, sagG, Yon.Sag, _P + 6, Metin) + 1;
        if (alt != null) ySag += SatirlarCiz(Sar(alt, sagG, _P, false), sagX, ySag, sagG, Yon.Sag, _P, Metin);
        ySag += SatirlarCiz(Sar(_b.TarihMetni, sagG, _PK, false), sagX, ySag, sagG, Yon.Sag, _PK, Soluk);
        _y = Math.Max(ySol, ySag) + 6;
        Yatay(_y, KoyuCizgi);
        _y += 14;
    }

    private void Altliklar()
    {
        if (_fis) return;
        var n = _sayfalar.Count;
        var f = Yazi(_PK - 0.5, false);
        var y = _sayfaY - 34;
        var sol = string.Join(" · ", new[] { _b.FirmaAdi, BelgeYazici.Duz(_b.Baslik) }.Where(s => !string.IsNullOrWhiteSpace(s)));
        for (var i = 0; i < n; i++)
        {
            var sag = "Sayfa " + (i + 1) + " / " + n;
            var (x1, x2) = (_sol, _sol + _W);
            _sayfalar[i].Add(g =>
            {
                g.DrawLine(AcikCizgi, x1, y - 4, x2, y - 4);
                g.DrawString(sol, f, Soluk, x1, y, XStringFormats.TopLeft);
                g.DrawString(sag, f, Soluk, new XRect(x1, y, x2 - x1, 12), XStringFormats.TopRight);
            });
        }
    }

    #endregion

    #region Blocks

    private void Yerlestir()
    {
        YeniSayfa();
        foreach (var blok in _b.Bloklar)
        {
            switch (blok)
            {
                case BolumBlogu x: BolumCiz(x); break;
                case ParagrafBlogu x: ParagrafCiz(x); break;
                case NotBlogu x: NotCiz(x.Metin); break;
                case UzunMetinBlogu x: UzunMetinCiz(x); break;
                case TanimBlogu x: TanimCiz(x); break;
                case ToplamBlogu x: ToplamCiz(x); break;
                case KutuBlogu x: KutularCiz(x.Kutular); break;
                case ImzaBlogu x: ImzalarCiz(x.Imzalar); break;
                case TabloBlogu x: TabloCiz(x); break;
            }
        }
        Altliklar();
    }

    private void BolumCiz(BolumBlogu x)
    {
        var punto = _P + 1.5;
        var satirlar = Sar(x.Baslik, _W, punto, true);
        var h = satirlar.Count * SatirY(punto) + 6;
        // Keeps the heading with some of what follows.
        Yer(h + 4 + 3 * SatirY(_P));
        if (_y > _sayfaBasi + 0.5) _y += 4;
        _y += SatirlarCiz(satirlar, _sol, _y, _W, Yon.Sol, punto, Metin) + 1;
        Yatay(_y, Cizgi);
        _y += 5;
    }

    private void ParagrafCiz(ParagrafBlogu x)
    {
        var punto = x.Kucuk ? _PK : _P;
        var yon = x.Hiza switch { Hiza.Merkez => Yon.Orta, Hiza.IkiYana => Yon.IkiYana, _ => Yon.Sol };
        Akis(x.Metin, _sol, _W, yon, punto, Metin);
        _y += 6;
    }

    private void NotCiz(string metin)
    {
        var lh = SatirY(_PK);
        var x = _sol + 8;
        _y += 1;
        foreach (var s in Sar(metin, _W - 8, _PK))
        {
            Yer(lh);
            var y = _y;
            Ekle(g => g.DrawLine(Cizgi, _sol + 1.5, y, _sol + 1.5, y + lh));
            SatirCiz(s, x, _y, _W - 8, Yon.Sol, _PK, Soluk);
            _y += lh;
        }
        _y += 7;
    }

    private void UzunMetinCiz(UzunMetinBlogu x)
    {
        if (string.IsNullOrWhiteSpace(x.Metin)) return;
        Yer(SatirY(_PK) + 2 * SatirY(_P));
        _y += SatirlarCiz(Sar(x.Baslik, _W, _PK, true), _sol, _y, _W, Yon.Sol, _PK, Soluk) + 1;
        Akis(x.Metin, _sol, _W, Yon.Sol, _P, Metin);
        _y += 6;
    }

    /// <summary>Label/value pairs; N pairs a row on A4, one a row with values on the right on a receipt.</summary>
    private void TanimCiz(TanimBlogu x)
    {
        var sutun = _fis ? 1 : Math.Min(x.Sutun, Math.Max(1, x.Satirlar.Count));
        const double bosluk = 8, pad = 2.5;
        var sutunG = (_W - (sutun - 1) * bosluk * 2) / sutun;
        var etiketG = _fis ? sutunG * 0.55 : sutun == 1 ? Math.Min(170, sutunG * 0.38) : sutunG * 0.45;
        var degerG = sutunG - etiketG - bosluk;
        var lh = SatirY(_P);
        for (var i = 0; i < x.Satirlar.Count; i += sutun)
        {
            var hucreler = x.Satirlar.Skip(i).Take(sutun)
                .Select(t => (Etiket: Sar(t.Etiket, etiketG, _P), Deger: Sar(t.Deger, degerG, _P))).ToList();
            var h = hucreler.Max(c => Math.Max(c.Etiket.Count, c.Deger.Count)) * lh + 2 * pad;
            Yer(h);
            for (var c = 0; c < hucreler.Count; c++)
            {
                var x0 = _sol + c * (sutunG + 2 * bosluk);
                SatirlarCiz(hucreler[c].Etiket, x0, _y + pad, etiketG, Yon.Sol, _P, Soluk);
                SatirlarCiz(hucreler[c].Deger, x0 + etiketG + bosluk, _y + pad, degerG, _fis ? Yon.Sag : Yon.Sol, _P, Metin);
                if (c > 0)
                {
                    var (cx, y0, y1) = (x0 - bosluk, _y + 1, _y + h - 1);
                    Ekle(g => g.DrawLine(AcikCizgi, cx, y0, cx, y1));
                }
            }
            _y += h;
            Yatay(_y, AcikCizgi);
        }
        _y += 8;
    }

    /// <summary>Totals on the right; the last line (TOPLAM, ÖDENECEK…) is bold under a line.</summary>
    private void ToplamCiz(ToplamBlogu x)
    {
        if (x.Satirlar.Count == 0) return;
        var genislik = _fis ? _W : Math.Min(_W, 290);
        var x0 = _sol + _W - genislik;
        var sonIndis = x.Satirlar.Count - 1;
        var degerG = Math.Min(genislik * 0.5, x.Satirlar.Select((t, i) =>
            Sar(t.Deger, double.MaxValue / 4, i == sonIndis ? _P + 1.5 : _P, i == sonIndis).Max(s => s.Genislik)).Max() + 2);
        var etiketG = genislik - degerG;
        var satirlar = x.Satirlar.Select((t, i) =>
        {
            var son = i == x.Satirlar.Count - 1;
            var punto = son ? _P + 1.5 : _P;
            return (Etiket: Sar(t.Etiket, etiketG - 6, punto, son), Deger: Sar(t.Deger, degerG, punto, son), Punto: punto, Son: son);
        }).ToList();
        var yukseklik = satirlar.Sum(s => Math.Max(s.Etiket.Count, s.Deger.Count) * SatirY(s.Punto) + 3) + 4;
        Yer(yukseklik);
        _y += 2;
        foreach (var s in satirlar)
        {
            if (s.Son) { Yatay(_y + 1, KoyuCizgi, x0, x0 + genislik); _y += 4; }
            var h = Math.Max(
                SatirlarCiz(s.Etiket, x0, _y, etiketG - 6, Yon.Sol, s.Punto, s.Son ? Metin : Soluk),
                SatirlarCiz(s.Deger, x0 + etiketG, _y, degerG, Yon.Sag, s.Punto, Metin));
            _y += h + 3;
        }
        _y += 6;
    }

    private const double KutuPad = 6, KutuAra = 10;

    private double KutuBaslikY => SatirY(_PK) + 5;

    private List<List<Satir>> KutuSatirlari(KutuIcerigi k, double ic)
        => (k.Satirlar ?? []).Select(s => Sar(s ?? string.Empty, ic, _P)).ToList();

    private double GovdeY(List<List<Satir>> satirlar)
        => satirlar.Sum(s => s.Count * SatirY(_P)) + Math.Max(0, satirlar.Count - 1) * 3;

    private void KutuBasligi(KutuIcerigi k, double x, double genislik, double y)
    {
        var band = KutuBaslikY;
        Ekle(g => g.DrawRectangle(Zemin, x, y, genislik, band));
        SatirCiz(Sar(k.Baslik ?? string.Empty, genislik - 2 * KutuPad, _PK, true)[0], x + KutuPad, y + 2.5, genislik - 2 * KutuPad, Yon.Sol, _PK, Metin);
    }

    private void KutularCiz(IReadOnlyList<KutuIcerigi> kutular)
    {
        if (kutular.Count == 0) return;
        if (_fis || kutular.Count == 1) { foreach (var k in kutular) TekKutu(k); return; }
        var n = kutular.Count;
        var bw = (_W - (n - 1) * KutuAra) / n;
        var icerik = kutular.Select(k => KutuSatirlari(k, bw - 2 * KutuPad)).ToList();
        var h = KutuBaslikY + 2 * KutuPad + icerik.Max(GovdeY);
        if (h > _altSinir - _sayfaBasi) { foreach (var k in kutular) TekKutu(k); return; }
        Yer(h);
        for (var i = 0; i < n; i++)
        {
            var x = _sol + i * (bw + KutuAra);
            KutuBasligi(kutular[i], x, bw, _y);
            var y = _y + KutuBaslikY + KutuPad;
            foreach (var s in icerik[i]) y += SatirlarCiz(s, x + KutuPad, y, bw - 2 * KutuPad, Yon.Sol, _P, Metin) + 3;
            var y0 = _y;
            Ekle(g => g.DrawRectangle(Cizgi, x, y0, bw, h));
        }
        _y += h + 10;
    }

    /// <summary>A full-width box; a box longer than the page goes on over the next pages.</summary>
    private void TekKutu(KutuIcerigi k)
    {
        var ic = _W - 2 * KutuPad;
        var icerik = KutuSatirlari(k, ic);
        var lh = SatirY(_P);
        var h = KutuBaslikY + 2 * KutuPad + GovdeY(icerik);
        if (h <= _altSinir - _sayfaBasi) Yer(h);
        else Yer(KutuBaslikY + KutuPad + 3 * lh);
        var bas = _y;
        void Kapat(double son)
        {
            var (y0, yh) = (bas, son - bas);
            Ekle(g => g.DrawRectangle(Cizgi, _sol, y0, _W, yh));
        }
        KutuBasligi(k, _sol, _W, _y);
        _y += KutuBaslikY + KutuPad;
        for (var i = 0; i < icerik.Count; i++)
        {
            if (i > 0) _y += 3;
            foreach (var s in icerik[i])
            {
                if (!Sigar(lh + KutuPad))
                {
                    Kapat(_y + 2);
                    YeniSayfa();
                    bas = _y;
                    _y += KutuPad;
                }
                SatirCiz(s, _sol + KutuPad, _y, ic, Yon.Sol, _P, Metin);
                _y += lh;
            }
        }
        _y += KutuPad;
        Kapat(_y);
        _y += 10;
    }

    private void ImzalarCiz(IReadOnlyList<Imza> imzalar)
    {
        if (imzalar.Count == 0) return;
        var n = imzalar.Count;
        const double ara = 24, bosluk = 38;
        var iw = (_W - (n - 1) * ara) / n;
        var parcalar = imzalar.Select(i => (
            Baslik: Sar(i.Baslik ?? string.Empty, iw, _PK, true),
            Ad: Sar(i.Ad ?? string.Empty, iw, _P),
            Alt: Sar(i.Alt ?? string.Empty, iw, _PK))).ToList();
        var h = parcalar.Max(p => p.Baslik.Count * SatirY(_PK) + bosluk + 3 + p.Ad.Count * SatirY(_P) + p.Alt.Count * SatirY(_PK));
        Yer(h + 14);
        _y += 14;
        for (var i = 0; i < n; i++)
        {
            var x = _sol + i * (iw + ara);
            var y = _y + SatirlarCiz(parcalar[i].Baslik, x, _y, iw, Yon.Sol, _PK, Soluk) + bosluk;
            var cy = y;
            Ekle(g => g.DrawLine(KoyuCizgi, x, cy, x + iw * 0.85, cy));
            y += 3;
            if (!string.IsNullOrEmpty(imzalar[i].Ad)) y += SatirlarCiz(parcalar[i].Ad, x, y, iw, Yon.Sol, _P, Metin);
            if (!string.IsNullOrEmpty(imzalar[i].Alt)) SatirlarCiz(parcalar[i].Alt, x, y, iw, Yon.Sol, _PK, Soluk);
        }
        _y += h + 8;
    }

    /// <summary>A table: widths from the content, right-aligned columns, header repeated on each page.</summary>
    private void TabloCiz(TabloBlogu t)
    {
        var n = Math.Max(t.Basliklar.Count, t.Satirlar.Count == 0 ? 0 : t.Satirlar.Max(s => s.Count));
        if (n == 0) return;
        const double padX = 4, padY = 2.5;
        var hP = _PK;
        string Hucre(IReadOnlyList<string> satir, int i) => i < satir.Count ? satir[i] ?? string.Empty : string.Empty;

        // Natural width (longest line) and least width (longest word) of each column.
        var dogal = new double[n];
        var enAz = new double[n];
        void Tart(string metin, double punto, bool kalin, int i)
        {
            foreach (var satir in Sar(metin, double.MaxValue / 4, punto, kalin))
            {
                dogal[i] = Math.Max(dogal[i], satir.Genislik);
                foreach (var p in satir.Parcalar.Where(p => !p.Bosluk)) enAz[i] = Math.Max(enAz[i], p.G);
            }
        }
        for (var i = 0; i < n; i++)
        {
            Tart(Hucre(t.Basliklar, i), hP, true, i);
            foreach (var s in t.Satirlar) Tart(Hucre(s, i), _P, false, i);
        }
        var genislik = new double[n];
        for (var i = 0; i < n; i++)
        {
            // Right-aligned cells (amounts, counts, short answers) are not wrapped while they fit a third of the width.
            dogal[i] += 2 * padX;
            enAz[i] = Math.Min(t.Sag.Contains(i) ? dogal[i] : enAz[i] + 2 * padX, _W / 3);
        }
        var toplamDogal = dogal.Sum();
        if (toplamDogal <= _W)
        {
            // Room to spare goes to the left-aligned (text) columns.
            var metinSutunlari = Enumerable.Range(0, n).Where(i => !t.Sag.Contains(i)).ToList();
            if (metinSutunlari.Count == 0) metinSutunlari = [.. Enumerable.Range(0, n)];
            var pay = metinSutunlari.Sum(i => dogal[i]);
            for (var i = 0; i < n; i++)
                genislik[i] = dogal[i] + (metinSutunlari.Contains(i) ? (_W - toplamDogal) * dogal[i] / pay : 0);
        }
        else if (enAz.Sum() >= _W)
        {
            var toplamEnAz = enAz.Sum();
            for (var i = 0; i < n; i++) genislik[i] = enAz[i] * _W / toplamEnAz;
        }
        else
        {
            // Every column gets its least width; columns whose whole text fits a fair share of
            // what is left get it all, the rest is shared by the long columns.
            Array.Copy(enAz, genislik, n);
            var kalan = _W - enAz.Sum();
            var uzun = Enumerable.Range(0, n).Where(i => dogal[i] > genislik[i]).ToList();
            while (uzun.Count > 0)
            {
                var pay = kalan / uzun.Count;
                var sigan = uzun.Where(i => dogal[i] - genislik[i] <= pay).ToList();
                if (sigan.Count == 0)
                {
                    var eksik = uzun.Sum(i => dogal[i] - genislik[i]);
                    foreach (var i in uzun) genislik[i] += kalan * (dogal[i] - genislik[i]) / eksik;
                    break;
                }
                foreach (var i in sigan) { kalan -= dogal[i] - genislik[i]; genislik[i] = dogal[i]; uzun.Remove(i); }
            }
        }
        var xler = new double[n];
        for (var i = 1; i < n; i++) xler[i] = xler[i - 1] + genislik[i - 1];

        List<List<Satir>> Hucreler(IReadOnlyList<string> satir, double punto, bool kalin)
            => Enumerable.Range(0, n).Select(i => Sar(Hucre(satir, i), Math.Max(1, genislik[i] - 2 * padX), punto, kalin)).ToList();
        double Yukseklik(List<List<Satir>> h, double punto) => h.Max(c => c.Count) * SatirY(punto) + 2 * padY;
        void SatirYaz(List<List<Satir>> h, double punto, bool baslik)
        {
            var yh = Yukseklik(h, punto);
            if (baslik)
            {
                var y0 = _y;
                Ekle(g => g.DrawRectangle(Zemin, _sol, y0, _W, yh));
            }
            for (var i = 0; i < n; i++)
                SatirlarCiz(h[i], _sol + xler[i] + padX, _y + padY, genislik[i] - 2 * padX, t.Sag.Contains(i) ? Yon.Sag : Yon.Sol, punto, baslik ? Metin : Metin);
            _y += yh;
            Yatay(_y, baslik ? Cizgi : AcikCizgi);
        }

        var basliklar = Hucreler(t.Basliklar, hP, true);
        var satirlar = t.Satirlar.Select(s => Hucreler(s, _P, false)).ToList();
        var baslikY = Yukseklik(basliklar, hP);
        Yer(baslikY + (satirlar.Count > 0 ? Yukseklik(satirlar[0], _P) : 0));
        SatirYaz(basliklar, hP, true);
        foreach (var s in satirlar)
        {
            var h = Yukseklik(s, _P);
            if (!Sigar(h) && _y > _sayfaBasi + baslikY + 0.5)
            {
                YeniSayfa();
                SatirYaz(basliklar, hP, true);
            }
            SatirYaz(s, _P, false);
        }
        _y += 10;
    }

    #endregion

    private byte[] Yaz()
    {
        using var doc = new PdfDocument();
        doc.Info.Title = BelgeYazici.Duz(_b.Baslik);
        doc.Info.Creator = "SalonRitim";
        if (!string.IsNullOrWhiteSpace(_b.FirmaAdi)) doc.Info.Author = _b.FirmaAdi;
        foreach (var islemler in _sayfalar)
        {
            var sayfa = doc.AddPage();
            sayfa.Width = XUnit.FromPoint(_sayfaG);
            sayfa.Height = XUnit.FromPoint(_fis ? Math.Max(_y + 14, 120) : _sayfaY);
            using var g = XGraphics.FromPdfPage(sayfa);
            foreach (var islem in islemler) islem(g);
        }
        using var ms = new MemoryStream();
        doc.Save(ms, false);
        return ms.ToArray();
    }
}
