// Replacement for the unavailable CY framework (CY.Arayuz): the settings screen (firm details, program settings, message templates).
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>The manager's "Ayarlar" screen: a tab per settings group of the schema (AyarEkrani), an input per setting, one save.</summary>
internal sealed class AyarlarGorunumu : ScrollViewer
{
    readonly Uygulama app;
    readonly Dictionary<string, AlanKontrolu> girdiler = [];
    readonly ContentControl sonuc = new();

    public AyarlarGorunumu(Uygulama app)
    {
        this.app = app;
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        var sekmeler = new TabControl { Margin = new Thickness(0, 0, 0, 12) };
        foreach (var s in AyarEkrani.Sekmeler(app))
        {
            var alanlar = s.Alanlar.Select(a =>
            {
                var k = girdiler[a.Alan.Ad] = Ui.AlanGirdisi(app, a.Alan, a.Deger);
                return (k.Girdi as UIElement, a.Alan.Tip == "uzun_metin" ? AlanGenisligi.Tam : AlanGenisligi.Yarim);
            });
            sekmeler.Items.Add(new TabItem { Header = s.Baslik, Content = new Border { Padding = new Thickness(12), Child = Ui.Form([.. alanlar]) } });
        }
        var kaydet = Ui.Buton("Kaydet", "ana", "tik", Kaydet);
        kaydet.HorizontalAlignment = HorizontalAlignment.Left;
        kaydet.MinWidth = 96;
        Content = new StackPanel { Margin = new Thickness(24, 4, 24, 24), Children = { sekmeler, sonuc, kaydet } };
    }

    void Kaydet()
    {
        try
        {
            AyarEkrani.Kaydet(app, girdiler.ToDictionary(p => p.Key, p => p.Value.Deger));
            sonuc.Content = null;
            app.Bildir("basari", "Ayarlar kaydedildi.");
        }
        catch (Hata h) { sonuc.Content = Ui.Uyari(h.Message, "hata"); }
    }
}
