// Replacement for the unavailable CY framework (CY.Arayuz): labelled inputs (GirdiAlani and its kinds, Ui.Metin … Ui.AlanGirdisi).
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>A labelled input: the label (hidden when empty) above the input control.</summary>
public abstract class GirdiAlani : ContentControl
{
    readonly TextBlock etiketYazi = Ui.Yazi("", boyut: 12, kalin: true);
    string? etiket;

    protected GirdiAlani(string? etiket, UIElement girdi)
    {
        etiketYazi.Margin = new Thickness(0, 0, 0, 5);
        Content = new StackPanel { Children = { etiketYazi, girdi } };
        IsTabStop = false;
        Focusable = false;
        Etiket = etiket;
    }

    bool zorunlu;

    /// <summary>Shows a "*" after the label.</summary>
    public bool Zorunlu
    {
        get => zorunlu;
        set { zorunlu = value; EtiketGoster(etiket, value); }
    }

    public string? Etiket
    {
        get => etiket;
        set { etiket = value; EtiketGoster(value, zorunlu); }
    }

    /// <summary>Shows the label above the input (hidden when empty).</summary>
    protected virtual void EtiketGoster(string? metin, bool yildiz)
    {
        etiketYazi.Text = (metin ?? "") + (yildiz ? " *" : "");
        etiketYazi.Visibility = string.IsNullOrEmpty(metin) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>A box with a muted placeholder text that shows while the box is empty.</summary>
    protected static UIElement IpucluKutu(TextBox kutu, string? ornek)
    {
        if (string.IsNullOrEmpty(ornek)) return kutu;
        var yer = Ui.Yazi(ornek, soluk: true, boyut: 12.5);
        yer.IsHitTestVisible = false;
        yer.Margin = new Thickness(11, 8, 8, 0);
        yer.VerticalAlignment = kutu.AcceptsReturn ? VerticalAlignment.Top : VerticalAlignment.Center;
        void Guncelle() => yer.Visibility = kutu.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        kutu.TextChanged += (_, _) => Guncelle();
        Guncelle();
        return new Grid { Children = { kutu, yer } };
    }

    /// <summary>A box with a fixed suffix ("₺", "%") on its right.</summary>
    protected static UIElement EkliKutu(TextBox kutu, string? ek)
    {
        if (string.IsNullOrEmpty(ek)) return kutu;
        var e = Ui.Yazi(ek, soluk: true, boyut: 12.5);
        e.Margin = new Thickness(6, 0, 0, 0);
        e.VerticalAlignment = VerticalAlignment.Center;
        DockPanel.SetDock(e, Dock.Right);
        return new DockPanel { Children = { e, kutu } };
    }

    protected static TextBox YeniKutu(string? metin, bool sag = false) => new()
    {
        Text = metin ?? "",
        Padding = new Thickness(8, 6, 8, 6),
        MinHeight = 34,
        FontSize = 13,
        VerticalContentAlignment = VerticalAlignment.Center,
        TextAlignment = sag ? TextAlignment.Right : TextAlignment.Left,
    };

    internal static readonly CultureInfo Tur = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>A number typed in Turkish ("1.234,5") or plain ("12.5") form, without a currency or percent sign; null when unreadable.</summary>
    internal static decimal? SayiCoz(string? metin)
    {
        var s = (metin ?? "").Replace("₺", "").Replace("%", "").Replace("TL", "").Replace(" ", "").Trim();
        if (s.Length == 0) return null;
        // A single dot with at most two digits after it and no comma is a decimal point ("12.5").
        if (!s.Contains(',') && s.Count(c => c == '.') == 1 && s.Length - s.IndexOf('.') - 1 <= 2)
            return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : null;
        return decimal.TryParse(s, NumberStyles.Number, Tur, out var t) ? t : null;
    }
}

/// <summary>Single- or multi-line text input.</summary>
public sealed class MetinAlani : GirdiAlani
{
    public TextBox Kutu { get; }

    public MetinAlani(string? etiket, string? deger, string? ornek, bool cokSatir = false) : this(etiket, YeniKutu(deger), ornek, cokSatir) { }

    MetinAlani(string? etiket, TextBox kutu, string? ornek, bool cokSatir) : base(etiket, Hazirla(kutu, ornek, cokSatir)) => Kutu = kutu;

    static UIElement Hazirla(TextBox kutu, string? ornek, bool cokSatir)
    {
        if (cokSatir)
        {
            kutu.AcceptsReturn = true;
            kutu.TextWrapping = TextWrapping.Wrap;
            kutu.MinHeight = 90;
            kutu.VerticalContentAlignment = VerticalAlignment.Top;
            kutu.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
        return IpucluKutu(kutu, ornek);
    }

    /// <summary>The trimmed text, or null when empty.</summary>
    public string? Deger => string.IsNullOrWhiteSpace(Kutu.Text) ? null : Kutu.Text.Trim();
}

/// <summary>Drop-down of (key, text) options; an optional empty option with key null comes first.</summary>
public sealed class SecimAlani : GirdiAlani
{
    public ComboBox Kutu { get; }

    public SecimAlani(string? etiket, IEnumerable<KeyValuePair<string, string>> secenekler, string? secili, string? bosSecenek)
        : this(etiket, new ComboBox { MinHeight = 34, FontSize = 13, Padding = new Thickness(8, 6, 8, 6), VerticalContentAlignment = VerticalAlignment.Center }, secenekler, secili, bosSecenek) { }

    SecimAlani(string? etiket, ComboBox kutu, IEnumerable<KeyValuePair<string, string>> secenekler, string? secili, string? bosSecenek) : base(etiket, kutu)
    {
        Kutu = kutu;
        if (bosSecenek != null) kutu.Items.Add(new ComboBoxItem { Content = bosSecenek, Tag = null });
        foreach (var (anahtar, metin) in secenekler)
        {
            var oge = new ComboBoxItem { Content = metin, Tag = anahtar };
            kutu.Items.Add(oge);
            if (secili != null && anahtar == secili) kutu.SelectedItem = oge;
        }
        if (kutu.SelectedItem == null && bosSecenek != null) kutu.SelectedIndex = 0;
    }

    /// <summary>The key of the selected option, or null (nothing or the empty option selected).</summary>
    public string? SeciliDeger => (Kutu.SelectedItem as ComboBoxItem)?.Tag is string s && s.Length > 0 ? s : null;
}

/// <summary>Several options as check boxes; the value is the comma-separated keys (the "coklu" field type).</summary>
public sealed class CokluSecimAlani : GirdiAlani
{
    readonly List<CheckBox> kutular;

    public CokluSecimAlani(string? etiket, IEnumerable<KeyValuePair<string, string>> secenekler, string? secili)
        : this(etiket, secenekler.Select(kv => new CheckBox { Content = kv.Value, Tag = kv.Key, Margin = new Thickness(0, 2, 14, 4) }).ToList(), secili) { }

    CokluSecimAlani(string? etiket, List<CheckBox> kutular, string? secili) : base(etiket, Panel(kutular))
    {
        this.kutular = kutular;
        var secilenler = (secili ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        foreach (var k in kutular) k.IsChecked = secilenler.Contains((string)k.Tag);
    }

    static WrapPanel Panel(List<CheckBox> kutular)
    {
        var p = new WrapPanel();
        foreach (var k in kutular) p.Children.Add(k);
        return p;
    }

    /// <summary>The checked keys joined by commas, or null when none is checked.</summary>
    public string? Deger
    {
        get
        {
            var s = string.Join(",", kutular.Where(k => k.IsChecked == true).Select(k => (string)k.Tag));
            return s.Length == 0 ? null : s;
        }
    }
}

/// <summary>Money input (Turkish number format, "₺" suffix).</summary>
public sealed class ParaAlani : GirdiAlani
{
    readonly TextBox kutu;
    readonly bool bosOlabilir;

    public ParaAlani(string? etiket, decimal? deger, bool bosOlabilir) : this(etiket, YeniKutu(deger?.ToString("#,0.00", Tur), sag: true), bosOlabilir) { }

    ParaAlani(string? etiket, TextBox kutu, bool bosOlabilir) : base(etiket, EkliKutu(kutu, "₺"))
    {
        this.kutu = kutu;
        this.bosOlabilir = bosOlabilir;
    }

    /// <summary>The amount; an empty box gives null when the field may be empty, else 0; unreadable text gives null.</summary>
    public decimal? Deger => string.IsNullOrWhiteSpace(kutu.Text) ? (bosOlabilir ? null : 0m) : SayiCoz(kutu.Text);
}

/// <summary>Number input with a number of decimals and an optional suffix ("%").</summary>
public sealed class SayiAlani : GirdiAlani
{
    readonly TextBox kutu;
    readonly int ondalik;

    public SayiAlani(string? etiket, decimal? deger, int ondalik, string? ek)
        : this(etiket, YeniKutu(deger?.ToString("0." + new string('#', Math.Max(0, ondalik)), Tur), sag: true), ondalik, ek) { }

    SayiAlani(string? etiket, TextBox kutu, int ondalik, string? ek) : base(etiket, EkliKutu(kutu, ek))
    {
        this.kutu = kutu;
        this.ondalik = Math.Max(0, ondalik);
    }

    /// <summary>The number rounded to the decimals, or null when empty or unreadable.</summary>
    public decimal? Deger => SayiCoz(kutu.Text) is decimal d ? Math.Round(d, ondalik, MidpointRounding.AwayFromZero) : null;
}

/// <summary>Date input.</summary>
public sealed class TarihAlani : GirdiAlani
{
    public DatePicker Secici { get; }

    public TarihAlani(string? etiket, DateTime? deger)
        : this(etiket, new DatePicker { SelectedDate = deger?.Date, MinHeight = 34, FontSize = 13, VerticalContentAlignment = VerticalAlignment.Center, Language = XmlLanguage.GetLanguage("tr-TR") }) { }

    TarihAlani(string? etiket, DatePicker secici) : base(etiket, secici) => Secici = secici;

    public DateTime? Deger => Secici.SelectedDate?.Date;
}

/// <summary>Yes/no check box; the label is the check box text.</summary>
public sealed class AnahtarAlani : GirdiAlani
{
    readonly CheckBox kutu;

    public AnahtarAlani(string etiket, bool deger) : this(new CheckBox { Content = etiket, IsChecked = deger, FontSize = 13, VerticalContentAlignment = VerticalAlignment.Center }) { }

    AnahtarAlani(CheckBox kutu) : base(null, kutu)
    {
        this.kutu = kutu;
        Etiket = kutu.Content as string;
        kutu.Margin = new Thickness(0, 0, 0, 8);
        VerticalAlignment = VerticalAlignment.Bottom;
    }

    public bool Deger => kutu.IsChecked == true;

    /// <summary>The label is the check box text.</summary>
    protected override void EtiketGoster(string? metin, bool yildiz)
    {
        if (kutu != null) kutu.Content = (metin ?? "") + (yildiz ? " *" : "");
    }
}

/// <summary>An input made for a schema field: the element to place and its current value in the stored form.</summary>
public sealed class AlanKontrolu
{
    readonly Func<object?> oku;

    public AlanKontrolu(GirdiAlani girdi, Func<object?> oku)
    {
        Girdi = girdi;
        this.oku = oku;
    }

    public GirdiAlani Girdi { get; }

    /// <summary>The value as stored: string, long, decimal, "yyyy-MM-dd" … or null.</summary>
    public object? Deger => oku();
}

public static partial class Ui
{
    /// <summary>Text input; the placeholder is <paramref name="ornek"/> or else <paramref name="ipucu"/> (which is also the tooltip).</summary>
    public static MetinAlani Metin(string? etiket = null, string? deger = null, string? ornek = null, string? ipucu = null)
        => new(etiket, deger, ornek ?? ipucu) { ToolTip = ipucu };

    /// <summary>Multi-line text input.</summary>
    public static MetinAlani UzunMetin(string? etiket, string? deger = null, string? ornek = null)
        => new(etiket, deger, ornek, cokSatir: true);

    /// <summary>Drop-down; <paramref name="bosSecenek"/> adds a first option meaning "none"; <paramref name="zorunlu"/> marks the label.</summary>
    public static SecimAlani Secim(string? etiket, IEnumerable<KeyValuePair<string, string>> secenekler, string? secili = null, string? bosSecenek = null, bool zorunlu = false)
        => new(etiket, secenekler, secili, bosSecenek) { Zorunlu = zorunlu };

    /// <summary>Money input; <paramref name="bosOlabilir"/>: an empty box means null instead of 0.</summary>
    public static ParaAlani Para(string? etiket, decimal? deger, bool bosOlabilir = false) => new(etiket, deger, bosOlabilir);

    /// <summary>Number input with <paramref name="ondalik"/> decimals and a suffix <paramref name="ek"/>.</summary>
    public static SayiAlani Sayi(string? etiket, decimal? deger, int ondalik = 0, string? ek = null) => new(etiket, deger, ondalik, ek);

    /// <summary>Date input.</summary>
    public static TarihAlani Tarih(string? etiket, DateTime? deger, bool zorunlu = false)
        => new(etiket, deger) { Zorunlu = zorunlu };

    /// <summary>Yes/no check box.</summary>
    public static AnahtarAlani Anahtar(string etiket, bool deger = false) => new(etiket, deger);

    /// <summary>The input for a schema field by its type, labelled with the field's label; read-only fields are disabled.</summary>
    public static AlanKontrolu AlanGirdisi(Uygulama app, Alan alan, object? deger)
    {
        var k = AlanKontrolunuYap(app, alan, deger);
        k.Girdi.Zorunlu = alan.Zorunlu && k.Girdi is not AnahtarAlani;
        if (alan.SaltOkunur) k.Girdi.IsEnabled = false;
        return k;
    }

    static AlanKontrolu AlanKontrolunuYap(Uygulama app, Alan alan, object? deger)
    {
        var etiket = alan.Etiket;
        var metin = Cevir.Bos(deger) ? null : Cevir.Metin(deger);
        decimal? sayi = Cevir.Bos(deger) ? null : Cevir.Ondalik(deger);
        switch (alan.Tip)
        {
            case "uzun_metin":
                var u = UzunMetin(etiket, metin);
                return new(u, () => u.Deger);
            case "tam":
                var t = Sayi(etiket, sayi);
                return new(t, () => t.Deger is decimal d ? (long)d : null);
            case "ondalik":
                var o = Sayi(etiket, sayi, 2);
                return new(o, () => o.Deger);
            case "yuzde":
                var y = Sayi(etiket, sayi, 2, "%");
                return new(y, () => y.Deger);
            case "para":
                var p = Para(etiket, sayi, bosOlabilir: !alan.Zorunlu);
                return new(p, () => p.Deger);
            case "tarih":
                var tr = Tarih(etiket, Alan.TarihCoz(metin) is string ts ? DateTime.ParseExact(ts, "yyyy-MM-dd", CultureInfo.InvariantCulture) : null);
                return new(tr, () => tr.Deger?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            case "saat":
                var s = Metin(etiket, SaatCoz(metin) ?? metin, "SS:dd");
                return new(s, () => SaatCoz(s.Deger) ?? s.Deger);
            case "tarih_saat":
                var z = Metin(etiket, metin == null ? null : Tr.TarihSaatBicim(metin), "gg.aa.yyyy SS:dd");
                return new(z, () => TarihSaatCoz(z.Deger) ?? z.Deger);
            case "evet_hayir":
                var a = Anahtar(etiket, Cevir.Bool(deger));
                return new(a, () => a.Deger ? 1L : 0L);
            case "secim":
                var c = Secim(etiket, alan.Secenekler ?? new Dictionary<string, string>(), metin, alan.Zorunlu ? "Seçiniz…" : "—");
                return new(c, () => c.SeciliDeger);
            case "coklu":
                var m = new CokluSecimAlani(etiket, alan.Secenekler ?? new Dictionary<string, string>(), metin);
                return new(m, () => m.Deger);
            case "ref" when alan.Referans is string tablo:
                var secenekler = app.Listele(tablo)
                    .Select(r => KeyValuePair.Create(r.Id.ToString(CultureInfo.InvariantCulture), app.GorunumAdi(tablo, r)));
                var id = Cevir.Tam(deger);
                var rs = Secim(etiket, secenekler, id > 0 ? id.ToString(CultureInfo.InvariantCulture) : null, alan.Zorunlu ? "Seçiniz…" : "—");
                rs.Kutu.IsTextSearchEnabled = true;
                return new(rs, () => rs.SeciliDeger is string k ? long.Parse(k, CultureInfo.InvariantCulture) : null);
            case "telefon":
                var tel = Metin(etiket, metin, "05xx xxx xx xx");
                return new(tel, () => tel.Deger);
            case "eposta":
                var e = Metin(etiket, metin, "ad@ornek.com");
                return new(e, () => e.Deger);
            case "iban":
                var i = Metin(etiket, metin, "TR.. .... .... .... .... .... ..");
                return new(i, () => i.Deger?.Replace(" ", "").ToUpperInvariant());
            case "resim":
                var r2 = Metin(etiket, metin, "Dosya yolu");
                return new(r2, () => r2.Deger);
            default:
                var d2 = Metin(etiket, metin);
                return new(d2, () => d2.Deger);
        }
    }

    /// <summary>A time text ("9:30", "0930", "09.30") as "HH:mm", or null.</summary>
    internal static string? SaatCoz(string? metin)
    {
        var s = (metin ?? "").Trim().Replace('.', ':');
        if (s.Length is 3 or 4 && s.All(char.IsDigit)) s = s[..^2] + ":" + s[^2..];
        string[] bicimler = ["H:mm", "HH:mm", "H:mm:ss", "HH:mm:ss"];
        return DateTime.TryParseExact(s, bicimler, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t.ToString("HH:mm", CultureInfo.InvariantCulture) : null;
    }

    /// <summary>A date and time ("dd.MM.yyyy HH:mm" or ISO) as "yyyy-MM-dd HH:mm:ss", or null.</summary>
    internal static string? TarihSaatCoz(string? metin)
    {
        string[] bicimler = ["d.M.yyyy H:mm", "d.M.yyyy H:mm:ss", "d.M.yyyy", "yyyy-MM-dd H:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd"];
        return DateTime.TryParseExact((metin ?? "").Trim(), bicimler, CultureInfo.InvariantCulture, DateTimeStyles.AllowInnerWhite, out var t)
            ? t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : null;
    }
}
