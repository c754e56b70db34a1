/*
 * Runs the program's entry with --test, checks what the demo loader wrote, and pins the data
 * layer's rules for saving, deleting, line items and queries. Kurgu builds a fresh Uygulama on the
 * program's schema with an empty Davranis, so each test registers only its own before and after
 * hooks and records their firing in the shared Iz list. The tests go through app.Kaydet and
 * app.Sil, then read results back with Bul, Kalemler, Say and Listele.
 */
using CY.Veri;
using SalonRitim;
using Xunit;

namespace SalonRitim.Tests;

/// <summary>The program's start with --test, the demo loader, and the data rules every job rests on.</summary>
public class CerceveTestleri
{
    [Fact]
    public void SelfTestsPassThroughTheProgramsEntry()
    {
        var cikti = new StringWriter();
        var eski = Console.Out;
        // Console output is captured so that the self-test report can be checked; it is restored
        // in finally so a throwing Main does not leave later tests writing into this StringWriter.
        Console.SetOut(cikti);
        int sonuc;
        try { sonuc = Giris.Main(["--test"]); }
        finally { Console.SetOut(eski); }
        // The captured report is the failure message, so a nonzero exit code shows which
        // self-tests failed.
        Assert.True(sonuc == 0, cikti.ToString());
        Assert.Contains("6 passed, 0 failed", cikti.ToString());
    }

    [Fact]
    public void DemoLoaderFillsAFreshDatabaseWithoutWarnings()
    {
        var app = Ortam.Demolu;
        // The loader must not have written its warnings file; if it did, the file's contents
        // become the failure message.
        Assert.False(File.Exists(Path.Combine(app.Yollar.Kok, "demo-uyarilari.txt")),
            File.Exists(Path.Combine(app.Yollar.Kok, "demo-uyarilari.txt")) ? File.ReadAllText(Path.Combine(app.Yollar.Kok, "demo-uyarilari.txt")) : "");
        Assert.Equal(5, app.Say("personel"));
        Assert.Equal(25, app.Say("musteri"));
        Assert.True(app.Say("randevu") > 80);
        Assert.True(app.Say("adisyon", new Kosul { ["durum"] = "kapandi" }) > 60);
        // Exactly one bill is still open on or after today.
        Assert.Equal(1, app.Say("adisyon", new Kosul { ["durum"] = "acik", ["tarih_saat >="] = Tr.Bugun() }));
        Assert.True(app.Say("kasa_hareket", new Kosul { ["kategori"] = "adisyon_tahsilat" }) > 60);
        Assert.True(app.Say("musteri_paket") > 0 && app.Say("gun_sonu") > 0);
        var adisyon = app.Listele("adisyon", new Kosul { ["durum"] = "kapandi" }, null, 1)[0];
        Assert.StartsWith("AD-", adisyon.Metin("adisyon_no"));
        // A closed bill's total is ara_toplam minus genel_indirim, for example 100 − 30 = 70.
        Assert.Equal(adisyon.Ondalik("ara_toplam") - adisyon.Ondalik("genel_indirim"), adisyon.Ondalik("toplam"));
    }

    /// <summary>An application on the program's schema with a rule set of the test's own.</summary>
    static (Uygulama App, Davranis D, List<string> Iz) Kurgu()
    {
        var d = new Davranis();
        // The Davranis starts empty, so only the hooks this test adds will run.
        var app = new Uygulama(Ortam.Klasor(), Sema.Yukle(typeof(SalonRitimSektoru).Assembly), d);
        // An admin session keeps permission checks from stopping the saves.
        app.YoneticiOturumu();
        return (app, d, []);
    }

    [Fact]
    public void SaveMergesOverTheStoredRowAndRunsHooksInOrder()
    {
        var (app, d, iz) = Kurgu();
        d.KaydetOnce("musteri", (k, eski, a, _) => { iz.Add("once1:" + (eski?.Metin("ad_soyad") ?? "-") + ">" + k.Metin("ad_soyad")); return k; });
        d.KaydetOnce("musteri", (k, eski, a, _) => { iz.Add("once2"); k["notlar"] = "not"; return k; });
        d.KaydetSonra("musteri", (k, eski, a, _) => iz.Add("sonra:" + k.Metin("musteri_no") + ":" + k.Metin("telefon")));
        var id = app.Kaydet("musteri", new Kayit { ["ad_soyad"] = "Ayşe", ["telefon"] = "0532 111 22 33" });
        // The second save sends only ad_soyad with the id; the stored row supplies the rest.
        app.Kaydet("musteri", new Kayit { ["ad_soyad"] = "Ayşe Kaya" }, id);
        var m = app.Bul("musteri", id)!;
        // First save: once1 sees no stored row ("-"), and the after-hook sees musteri_no as "M-"
        // plus the id padded to five digits, with the phone reduced to digits. Second save: once1
        // sees the old name, and the number and phone come from the merged stored row.
        Assert.Equal(["once1:->Ayşe", "once2", "sonra:M-" + id.ToString("00000") + ":05321112233",
                      "once1:Ayşe>Ayşe Kaya", "once2", "sonra:M-" + id.ToString("00000") + ":05321112233"], iz);
        Assert.Equal("05321112233", m.Metin("telefon"));
        Assert.Equal("not", m.Metin("notlar"));
        // An unset flag reads 0, and an unknown column reads null rather than throwing.
        Assert.Equal(0, m.Tam("kara_liste"));
        Assert.Null(m["yok_boyle_kolon"]);
    }

    [Fact]
    public void AHataInAnAfterSaveHookUndoesTheWholeSaveWithItsNestedSaves()
    {
        var (app, d, _) = Kurgu();
        d.KaydetSonra("urun", (k, eski, a, _) =>
        {
            // A nested save inside the after-hook runs before the Hata is thrown.
            a.Kaydet("stok_hareket", new Kayit { ["urun_id"] = k.Id, ["miktar"] = 5, ["hareket_turu"] = "alis" });
            if (k.Ondalik("satis_fiyati") < 0) throw new Hata("negatif fiyat");
        });
        Assert.Equal("negatif fiyat", Ortam.HataMesaji(() => app.Kaydet("urun", new Kayit { ["ad"] = "Şampuan", ["satis_fiyati"] = -1 })));
        // Both counts are 0, so the thrown Hata undid the outer save and the nested stock row.
        Assert.Equal(0, app.Say("urun"));
        Assert.Equal(0, app.Say("stok_hareket"));
        // A product without "ad" fails validation with DogrulamaHatasi, and its errors are keyed
        // by field name.
        var h = Assert.Throws<DogrulamaHatasi>(() => app.Kaydet("urun", new Kayit { ["barkod"] = "1" }));
        Assert.True(h.Hatalar.ContainsKey("ad"));
    }

    [Fact]
    public void LinesAreWrittenInOrderUpdatedByIdAndDeletedWhenMissing()
    {
        var (app, d, _) = Kurgu();
        List<Kayit>? gorulen = null;
        decimal? sonrakiToplam = null;
        // The before-hook receives the line list passed to Kaydet as its fourth argument.
        d.KaydetOnce("adisyon", (k, eski, a, kalemler) => { gorulen = kalemler; return k; });
        // ??= keeps only the first save's total.
        d.KaydetSonra("adisyon", (k, eski, a, _) => sonrakiToplam ??= k.Ondalik("toplam"));
        var s = new[] { "hizmet", "urun", "paket_satisi" }.Select(t => new Kayit { ["kalem_turu"] = t }).ToList();
        var id = app.Kaydet("adisyon", new Kayit { ["durum"] = "acik", ["ara_toplam"] = 100, ["genel_indirim"] = 30 }, null, s);
        var l = app.Kalemler("adisyon", id);
        Assert.Equal(["hizmet", "urun", "paket_satisi"], l.Select(k => k.Metin("kalem_turu")));
        // The before-hook sees the caller's own Kayit objects, not copies.
        Assert.Same(s[2], gorulen![2]);
        // The total 100 − 30 = 70 is already set when the after-hook runs.
        Assert.Equal(70m, sonrakiToplam);
        l[1]["miktar"] = 3;
        // Only the "urun" line, now with miktar 3, and a new line are sent. The "hizmet" and
        // "paket_satisi" lines are deleted because they are missing, the sent id is updated, and
        // the new line is inserted with miktar 0.
        app.Kaydet("adisyon", new Kayit(), id, [l[1], new Kayit { ["kalem_turu"] = "paket_seansi" }]);
        var l2 = app.Kalemler("adisyon", id);
        Assert.Equal([(l[1].Id, "urun", 3L), (l2[1].Id, "paket_seansi", 0L)], l2.Select(k => (k.Id, k.Metin("kalem_turu"), k.Tam("miktar"))));
        // The new line gets a fresh id above every earlier line's id.
        Assert.True(l2[1].Id > l[2].Id);
    }

    [Fact]
    public void DeleteRunsItsHooksAndAHataKeepsTheRow()
    {
        var (app, d, iz) = Kurgu();
        // A Hata thrown by a before-delete hook stops the delete and keeps the row.
        d.SilOnce("adisyon", (k, a) => { iz.Add("once"); if (k.Metin("durum") == "kapandi") throw new Hata("kapalı"); });
        // The after-delete hook counts 0 lines, so the bill's lines are gone by the time it runs.
        d.SilSonra("adisyon", (k, a) => iz.Add("sonra:" + a.Say("adisyon_kalem")));
        var acik = app.Kaydet("adisyon", new Kayit { ["durum"] = "acik" }, null, [new Kayit { ["kalem_turu"] = "hizmet" }]);
        var kapali = app.Kaydet("adisyon", new Kayit { ["durum"] = "kapandi" });
        app.Sil("adisyon", acik);
        Assert.Equal("kapalı", Ortam.HataMesaji(() => app.Sil("adisyon", kapali)));
        // The refused delete logs "once" but no "sonra".
        Assert.Equal(["once", "sonra:0", "once"], iz);
        Assert.Null(app.Bul("adisyon", acik));
        Assert.NotNull(app.Bul("adisyon", kapali));
    }

    [Fact]
    public void FiltersAndPlaceholdersBuildTheQueryAsWritten()
    {
        var (app, _, _) = Kurgu();
        // "A?" holds a literal question mark, so the tests below can show that it is not taken for
        // a placeholder.
        foreach (var (ad, n, t) in new[] { ("A?", 1, "2026-01-01"), ("B", 2, "2026-02-01"), ("C", 3, (string?)null) })
            app.Kaydet("hizmet", new Kayit { ["ad"] = ad, ["sira"] = n, ["kategori"] = t });
        string Adlar(Kosul k) => string.Join(",", app.Listele("hizmet", k, "`ad` ASC").Select(h => h.Metin("ad")));
        // An operator after the column name in the key sets the comparison.
        Assert.Equal("B,C", Adlar(new Kosul { ["sira >="] = 2 }));
        // An array value matches any of its elements, here sira 1 or 3.
        Assert.Equal("A?,C", Adlar(new Kosul { ["sira"] = new long[] { 1, 3 } }));
        // A null value matches only the row whose kategori is null.
        Assert.Equal("C", Adlar(new Kosul { ["kategori"] = null }));
        // Two keys on the same column are combined with AND: sira ≠ 2 and sira < 3 leaves only
        // sira 1.
        Assert.Equal("A?", Adlar(new Kosul { ["sira !="] = 2, ["sira <"] = 3 }));
        var k = new Kosul { ["sira >"] = 1 };
        // Add appends a raw SQL fragment to the keyed conditions.
        k.Add("`ad` <> 'C'");
        Assert.Equal("B", Adlar(k));
        // + joins two Kosul with AND: sira ≤ 2 gives A? and B, and the name list gives A? and C,
        // so only A? is in both.
        Assert.Equal("A?", Adlar(new Kosul { ["sira <="] = 2 } + new Kosul { ["ad"] = new[] { "A?", "C" } }));
        Assert.Equal(2, app.Say("hizmet", new Kosul { ["sira <"] = 3 }));
        // A count of 1 requires the ? inside 'A?' to stay literal and the single placeholder to
        // take 1.
        Assert.Equal(1, app.Db.DegerTam("SELECT COUNT(*) FROM `hizmet` WHERE `ad` = 'A?' AND `sira` = ?", 1));
        Assert.Equal("B", app.Db.DegerMetin("SELECT `ad` FROM `hizmet` WHERE `sira` = ? AND `ad` <> ?", 2, "A?"));
    }
}
