/*
 * Renders documents from demo rows and checks that their figures, the company name and the page
 * width appear in both the text form and the PDF. Bul returns the first demo row that matches a
 * SQL condition, or fails with a message naming the table and condition. PdfOku checks the PDF
 * header, joins all page texts with newlines and reports the first page's width. The theory covers
 * page-width documents; the facts cover the receipt-width slip, refusal when a document's
 * condition fails, and the free-form writer.
 */
using CY.Belge;
using CY.Veri;
using UglyToad.PdfPig;
using Xunit;

namespace SalonRitim.Tests;

/// <summary>The nine printed documents and the price list, rendered to PDF from the demo data.</summary>
public class BelgeTestleri
{
    static Uygulama App => Ortam.Demolu;

    /// <summary>
    /// The table and condition are pasted into the SQL as given; ordering by id with LIMIT 1 picks
    /// the same row on every run over the same demo data.
    /// </summary>
    static Kayit Bul(string tablo, string kosul)
        => App.Db.Satir("SELECT * FROM `" + tablo + "` WHERE " + kosul + " ORDER BY `id` LIMIT 1")
           ?? throw new Xunit.Sdk.XunitException("demo has no " + tablo + " where " + kosul);

    /// <summary>
    /// Internal so that other test classes can read the PDFs they render.
    /// </summary>
    internal static (string Metin, double Genislik) PdfOku(byte[] pdf)
    {
        // The first four bytes must be the "%PDF" header before parsing; a buffer shorter than
        // four bytes throws here.
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        using var d = PdfDocument.Open(pdf);
        var sayfalar = d.GetPages().ToList();
        // The width is taken from the first page only and is in PDF points, so 595 is an A4 width
        // and 226.8 is 80 mm (80 / 25.4 × 72).
        return (string.Join("\n", sayfalar.Select(s => s.Text)), sayfalar[0].Width);
    }

    // "$kolon" is the money column as the documents print it, "kolon" the plain value.
    [Theory]
    [InlineData("randevu", "randevu-onay", "`durum` IN ('onayli','talep')", "randevu_no $toplam_tutar")]
    [InlineData("musteri_paket", "paket-sozlesmesi", "1", "paket_no $toplam_tutar $kalan_borc")]
    [InlineData("musteri_paket", "seans-karti", "`id` IN (SELECT `musteri_paket_id` FROM `paket_seans`)", "paket_no")]
    [InlineData("musteri", "kvkk-onam", "1", "ad_soyad musteri_no")]
    [InlineData("musteri", "onam-formu", "1", "ad_soyad")]
    [InlineData("musteri", "hizmet-gecmisi", "`id` IN (SELECT `musteri_id` FROM `adisyon` WHERE `durum` = 'kapandi')", "ad_soyad musteri_no")]
    [InlineData("gun_sonu", "gun-sonu-raporu", "`sayilan_nakit` > 0", "$beklenen_nakit $sayilan_nakit $devreden_nakit")]
    [InlineData("prim_hakedis", "hakedis-dokumu", "`odenecek` > 0", "hakedis_no $odenecek $hizmet_primi")]
    public void BelgeKaydinRakamlariniYazar(string tablo, string belge, string kosul, string kolonlar)
    {
        var k = Bul(tablo, kosul);
        var b = BelgeServisi.Olustur(App, tablo, k.Id, belge);
        Assert.False(b.Fis);
        // "$toplam_tutar" drops its '$' and formats the raw value with the ₺ sign, while
        // "paket_no" takes the row's text; the firma_adi setting is appended, so every document
        // must also print the company name.
        var beklenenler = kolonlar.Split(' ').Select(c => c[0] == '$' ? Tr.ParaBicim(k[c[1..]], "₺") : k.Metin(c)).Append(App.Ayar("firma_adi")!).ToList();
        var metin = b.Metin();
        var (pdfMetni, genislik) = PdfOku(b.Pdf());
        // Precision 0 rounds both sides, so an A4 width of about 595.28 points matches 595.
        Assert.Equal(595, genislik, 0);
        foreach (var beklenen in beklenenler)
        {
            // An empty expected string would make both Contains checks pass on any text, so it
            // fails the test first.
            Assert.False(string.IsNullOrEmpty(beklenen));
            Assert.Contains(beklenen, metin);
            // A wrapped line loses its space in the extracted text.
            Assert.Contains(beklenen.Replace(" ", ""), pdfMetni.Replace(" ", ""));
        }
    }

    [Fact]
    public void BilgiFisiSekizSantimFisteTutarVeOdemeleriTasir()
    {
        // A closed bill with a positive total and some payment is chosen so that the slip has a
        // total and payment lines to check.
        var a = Bul("adisyon", "`durum` = 'kapandi' AND `toplam` > 0 AND `nakit` + `kart` + `havale` + `kapora_mahsup` > 0");
        var b = BelgeServisi.Olustur(App, "adisyon", a.Id, "bilgi-fisi");
        Assert.True(b.Fis);
        var (metin, genislik) = PdfOku(b.Pdf());
        // 226.8 points is an 80 mm receipt roll.
        Assert.Equal(226.8, genislik, 0);
        Assert.Contains(a.Metin("adisyon_no"), metin);
        // In the extracted text a label and its amount sit side by side with no space, so they are
        // concatenated.
        Assert.Contains("TOPLAM" + Tr.ParaBicim(a["toplam"], "₺"), metin);
        Assert.Contains("BİLGİ FİŞİDİR — MALİ DEĞERİ YOKTUR.", metin);
        Assert.Contains(App.Ayar("firma_adi")!, metin);
        foreach (var (kolon, etiket) in new[] { ("kapora_mahsup", "Kapora mahsubu"), ("nakit", "Nakit"), ("kart", "Kart"), ("havale", "Havale / EFT") })
            if (a.Ondalik(kolon) > 0) Assert.Contains(etiket + Tr.ParaBicim(a[kolon], "₺"), metin);
    }

    [Fact]
    public void KosuluTutmayanBelgeReddedilir()
    {
        var tamam = Bul("randevu", "`durum` = 'tamamlandi'");
        // A completed appointment fails the confirmation document's condition.
        Assert.Contains("yazdırılamaz", Ortam.HataMesaji(() => BelgeServisi.Olustur(App, "randevu", tamam.Id, "randevu-onay")));

        using var app = Ortam.Yeni();
        var id = app.Kaydet("adisyon", new Kayit { ["tarih_saat"] = Tr.Simdi(), ["durum"] = "acik" });
        // The state is changed to "iptal" straight through Db.Guncelle after the bill was saved
        // open.
        app.Db.Guncelle("adisyon", new Kayit { ["durum"] = "iptal" }, id);
        Assert.Contains("yazdırılamaz", Ortam.HataMesaji(() => BelgeServisi.Olustur(app, "adisyon", id, "bilgi-fisi")));
        // An unknown id gives the exact not-found message, not the condition message.
        Assert.Equal("Kayıt bulunamadı.", Ortam.HataMesaji(() => BelgeServisi.Olustur(app, "adisyon", 999999, "bilgi-fisi")));
    }

    [Fact]
    public void YaziciFirmaBasligiVeTabloYazar()
    {
        var b = BelgeServisi.Yazici(App, "Hizmet fiyat tarifesi", App.Ayar("firma_adi", ""), null, DateTime.Today, false);
        b.Bolum("Saç");
        // "**450,00**" marks bold, and the markers do not reach the PDF text; the extracted row
        // reads "Kesim30 dk450,00", while Metin() joins cells with " | ".
        BelgeServisi.TabloYaz(b, ["Hizmet", "Süre", "Fiyat"], [["Kesim", "30 dk", "**450,00**"], ["Fön", "20 dk", "200,00"]], [1, 2]);
        b.Paragraf("Şu **kalın** ğüşıöç İ\nikinci satır", Hiza.IkiYana);
        var yol = Path.Combine(Ortam.Klasor(), "tarife.pdf");
        b.PdfKaydet(yol);
        var (metin, _) = PdfOku(File.ReadAllBytes(yol));
        // "ğüşıöç" checks that Turkish letters survive the font's encoding.
        foreach (var s in new[] { App.Ayar("firma_adi")!, App.Ayar("firma_adres")!, "Hizmet fiyat tarifesi", "Kesim30 dk450,00", "ğüşıöç" })
            Assert.Contains(s, metin);
        Assert.Contains("Kesim | 30 dk | 450,00", b.Metin());
    }
}
