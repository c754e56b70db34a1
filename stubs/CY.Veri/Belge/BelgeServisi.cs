// Replacement for the unavailable CY framework (CY.Belge): makes documents with the firm header,
// adds tables, and builds a registered document (BelgeKosulu check, then the BelgeYaz callback).
using CY.Veri;

namespace CY.Belge;

public static class BelgeServisi
{
    /// <summary>A writer with the firm header read from the settings firma_adi, firma_adres, firma_telefon.</summary>
    public static BelgeYazici Yazici(Uygulama app, string baslik, string? altBaslik, object? bilinmiyor4, DateTime tarih, bool bilinmiyor6)
    {
        var b = new BelgeYazici(baslik, altBaslik) { Tarih = tarih };
        FirmaBasligi(b, app);
        return b;
    }

    /// <summary>Adds a table; <paramref name="sagaHizali"/> holds zero-based column indexes.</summary>
    public static void TabloYaz(BelgeYazici b, IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<string>> satirlar, IEnumerable<int>? sagaHizali)
        => b.Tablo(basliklar, satirlar, sagaHizali);

    /// <summary>
    /// Builds document <paramref name="belge"/> for record <paramref name="id"/> of
    /// <paramref name="tablo"/>. Throws <see cref="Hata"/> when the record is missing, when the
    /// document's BelgeKosulu refuses the record, or when no BelgeYaz callback is registered.
    /// </summary>
    public static BelgeYazici Olustur(Uygulama app, string tablo, long id, string belge)
    {
        var kayit = app.Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı.");
        var baslik = app.Varlik(tablo).Belgeler.TryGetValue(belge, out var etiket) && !string.IsNullOrWhiteSpace(etiket) ? etiket : belge;
        if (!app.Davranis.BelgeAcik(belge, kayit, app))
            throw new Hata("“" + baslik + "” bu kayıt için yazdırılamaz.");
        if (!app.Davranis.BelgeYazanlar.TryGetValue(belge, out var yaz))
            throw new Hata("Belge tanımlı değil: " + belge);
        var b = new BelgeYazici(baslik, null, belge == "bilgi-fisi");
        FirmaBasligi(b, app);
        yaz(b, kayit, app);
        return b;
    }

    private static void FirmaBasligi(BelgeYazici b, Uygulama app)
    {
        b.FirmaAdi = Bos(app.Ayar("firma_adi"));
        b.FirmaAdres = Bos(app.Ayar("firma_adres"));
        var tel = Bos(app.Ayar("firma_telefon"));
        b.FirmaTelefon = tel is null ? null : Bos(Tr.TelefonBicim(tel)) ?? tel;
    }

    private static string? Bos(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
