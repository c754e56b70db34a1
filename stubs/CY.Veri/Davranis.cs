// Replacement for the unavailable CY framework (CY.Veri): the rules registry a sector plug-in fills.
using CY.Arayuz;
using CY.Belge;

namespace CY.Veri;

/// <summary>Hooks, virtual fields, colours, pages, reports, documents, demo loader and self-tests of a sector.</summary>
public sealed class Davranis
{
    static List<T> L<T>(Dictionary<string, List<T>> s, string k) => s.TryGetValue(k, out var l) ? l : s[k] = [];

    public Dictionary<string, List<Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>>> Oncesi { get; } = [];
    public Dictionary<string, List<Action<Kayit, Kayit?, Uygulama, List<Kayit>?>>> Sonrasi { get; } = [];
    public Dictionary<string, List<Action<Kayit, Uygulama>>> SilOncesi { get; } = [];
    public Dictionary<string, List<Action<Kayit, Uygulama>>> SilSonrasi { get; } = [];
    public Dictionary<string, Dictionary<string, Func<Kayit, Uygulama, object?>>> Sanallar { get; } = [];
    public Dictionary<string, Func<Kayit, Uygulama, string?>> SatirRenkleri { get; } = [];
    public Dictionary<string, Func<Kayit, Uygulama, long?, Kayit>> FormOncesi { get; } = [];
    public Dictionary<string, Func<Kayit, Uygulama, object?>> DetayPanelleri { get; } = [];
    public Dictionary<string, Func<Uygulama, Kosul?>> ListeKosullari { get; } = [];
    public Dictionary<string, Dictionary<string, Func<Uygulama, object?>>> Varsayilanlar { get; } = [];
    public Dictionary<(string, int), Func<Kayit, Uygulama, bool>> IslemKosullari { get; } = [];
    public SortedDictionary<int, Func<Uygulama, object?>> PanoOzeller { get; } = [];
    public Dictionary<string, Func<Uygulama, SayfaBaglami, object>> Raporlar { get; } = [];
    public Dictionary<string, Func<Uygulama, SayfaBaglami, object>> Sayfalar { get; } = [];
    public Dictionary<string, Func<Kayit, Uygulama, bool>> BelgeKosullari { get; } = [];
    public Dictionary<string, Action<BelgeYazici, Kayit, Uygulama>> BelgeYazanlar { get; } = [];
    public List<(string Ad, Action<Uygulama> Test)> Testler { get; } = [];
    public Action<Uygulama>? DemoYukleyici { get; private set; }

    public void KaydetOnce(string tablo, Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit> islem) => L(Oncesi, tablo).Add(islem);
    public void KaydetSonra(string tablo, Action<Kayit, Kayit?, Uygulama, List<Kayit>?> islem) => L(Sonrasi, tablo).Add(islem);
    public void SilOnce(string tablo, Action<Kayit, Uygulama> islem) => L(SilOncesi, tablo).Add(islem);
    public void SilSonra(string tablo, Action<Kayit, Uygulama> islem) => L(SilSonrasi, tablo).Add(islem);
    public void Sanal(string tablo, string alan, Func<Kayit, Uygulama, object?> hesap) =>
        (Sanallar.TryGetValue(tablo, out var d) ? d : Sanallar[tablo] = [])[alan] = hesap;
    public void SatirRengi(string tablo, Func<Kayit, Uygulama, string?> renk) => SatirRenkleri[tablo] = renk;
    public void FormOnce(string tablo, Func<Kayit, Uygulama, long?, Kayit> islem) => FormOncesi[tablo] = islem;
    /// <summary>The panel is a WPF element; it is typed object so that registering it loads no WPF.</summary>
    public void DetayEk(string tablo, Func<Kayit, Uygulama, object?> panel) => DetayPanelleri[tablo] = panel;
    public void ListeKosul(string tablo, Func<Uygulama, Kosul?> kosul) => ListeKosullari[tablo] = kosul;
    public void Varsayilan(string tablo, string alan, Func<Uygulama, object?> deger) =>
        (Varsayilanlar.TryGetValue(tablo, out var d) ? d : Varsayilanlar[tablo] = [])[alan] = deger;
    public void IslemKosulu(string tablo, int islem, Func<Kayit, Uygulama, bool> kosul) => IslemKosullari[(tablo, islem)] = kosul;
    public void PanoOzel(int sira, Func<Uygulama, object?> ciz) => PanoOzeller[sira] = ciz;
    public void Rapor(string ad, Func<Uygulama, SayfaBaglami, object> ciz) => Raporlar[ad] = ciz;
    public void Sayfa(string ad, Func<Uygulama, SayfaBaglami, object> ciz) => Sayfalar[ad] = ciz;
    public void BelgeKosulu(string belge, Func<Kayit, Uygulama, bool> kosul) => BelgeKosullari[belge] = kosul;
    public void BelgeYaz(string belge, Action<BelgeYazici, Kayit, Uygulama> yaz) => BelgeYazanlar[belge] = yaz;
    public void Demo(Action<Uygulama> yukle) => DemoYukleyici = yukle;
    public void Test(string ad, Action<Uygulama> test) => Testler.Add((ad, test));

    /// <summary>Whether record action <paramref name="islem"/> is offered for the record (true when no rule is registered).</summary>
    public bool IslemAcik(string tablo, int islem, Kayit k, Uygulama app) =>
        !IslemKosullari.TryGetValue((tablo, islem), out var f) || f(k, app);

    /// <summary>Whether document <paramref name="belge"/> may be printed for the record (true when no rule is registered).</summary>
    public bool BelgeAcik(string belge, Kayit k, Uygulama app) =>
        !BelgeKosullari.TryGetValue(belge, out var f) || f(k, app);

    /// <summary>Runs each self-test in order; prints "ok ad" or "HATA ad: mesaj", then the totals. Returns the failed count.</summary>
    public int TestleriCalistir(Uygulama app, TextWriter cikti)
    {
        int gecen = 0, kalan = 0;
        foreach (var (ad, test) in Testler)
        {
            try { test(app); cikti.WriteLine("ok " + ad); gecen++; }
            catch (Exception e) { cikti.WriteLine("HATA " + ad + ": " + e.Message); kalan++; }
        }
        cikti.WriteLine($"{gecen} passed, {kalan} failed");
        return kalan;
    }
}

/// <summary>Change broadcast: open screens showing a table refresh when it changes.</summary>
public static class KayitIslemleri
{
    public static event Action<string>? Degisti;
    public static void Duyur(string tablo) => Degisti?.Invoke(tablo);
}
