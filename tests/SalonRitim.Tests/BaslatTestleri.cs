using CY.Arayuz;
using Xunit;

namespace SalonRitim.Tests;

/// <summary>The start's screen scenarios (--ekran), checked without WPF.</summary>
public class BaslatTestleri
{
    /// <summary>The parameters each page reads (SayfaBaglami.Al/AlTam in its Ciz) that a scenario may set.</summary>
    static readonly Dictionary<string, string[]> Okunan = new()
    {
        ["randevu-takvimi"] = ["tarih", "gorunum", "v", "id"],
        ["kasa"] = ["sekme", "adisyon", "v", "id"],
        ["mesaj"] = ["sekme", "kampanya"],
        ["sira"] = ["tv"],
        ["prim"] = ["personel", "bas", "bit"],
    };

    [Fact]
    public void ScreenScenariosOpenRegisteredPagesWithParametersTheyRead()
    {
        var app = Ortam.Demolu;
        var senaryolar = new SalonRitimSektoru().EkranSenaryolari(app).ToList();

        // With the demo data every conditional scenario is produced, each under its own file name.
        Assert.Equal(11, senaryolar.Count);
        Assert.Equal(senaryolar.Count, senaryolar.Select(s => s.Ad).Distinct().Count());
        foreach (var s in senaryolar)
        {
            Assert.True(s.Ad.Length > 0 && s.Ad.IndexOfAny(['/', '\\', ':', '*', '?', '"', '<', '>', '|']) < 0, s.Ad);
            Assert.StartsWith("s:", s.Hedef);
            var sayfa = s.Hedef[2..];
            Assert.True(app.Davranis.Sayfalar.ContainsKey(sayfa), s.Ad + ": unregistered page " + sayfa);
            var p = SayfaBaglami.Parametre(s.Parametreler);
            Assert.True(p.Count > 0 && p.Keys.All(Okunan[sayfa].Contains), s.Ad + ": " + string.Join(", ", p.Keys));
            Assert.All(p.Values, d => Assert.False(string.IsNullOrEmpty(d), s.Ad));
        }
    }
}
