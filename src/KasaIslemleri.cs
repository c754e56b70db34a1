/*
 * Runs the salon's bills (adisyon): opening one from an appointment, adding, editing and removing
 * line items, setting the customer, closing with payments, and the end-of-day cash count. Each
 * bill-changing method loads the bill, rejects it unless its status is open, builds header and/or
 * row changes and saves them through Kaydet. Saving with id 0 creates a new bill, so Ekle can
 * start a bill on the first item. The returned bill id is what callers pass to the next call, and
 * 0 means no bill.
 */
using CY.Arayuz;
using CY.Veri;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SalonRitim;

/// <summary>
/// Input for GunSonu; AcilisNakit is stored only when the day's record is first created.
/// </summary>
public sealed record GunSonuGirdisi(decimal? SayilanNakit, decimal? BankayaYatan, string Aciklama, bool Onayla, decimal? AcilisNakit);

public static class KasaIslemleri
{
    /// <summary>
    /// A null bill passes, so callers creating a new bill can share this check. Any status other
    /// than "acik" throws, and the message says "closed" for "kapandi" and "cancelled" for every
    /// other status.
    /// </summary>
    private static void AcikOlmali(Kayit? adisyon)
    {
        if (adisyon != null && adisyon.Metin("durum") != "acik")
        {
            throw new Hata("Bu adisyon " + (adisyon.Metin("durum") == "kapandi" ? "kapanmış" : "iptal edilmiş") + "; yeni adisyon açın.");
        }
    }

    /// <summary>
    /// An aid of 0 or less is passed as a null id, so a new bill is saved instead of an update.
    /// </summary>
    private static long Kaydet(Uygulama app, long aid, Kayit ust, IEnumerable<Kayit>? rows) =>
        app.Kaydet("adisyon", ust, aid > 0 ? aid : null, rows?.ToList(), KaydetSecenek.SessizSecenek);

    /// <summary>
    /// Header for a brand-new bill: current time and open status, with the customer left null when
    /// secMusteri is 0 or less.
    /// </summary>
    private static Kayit YeniUst(long secMusteri) => new()
    {
        ["tarih_saat"] = Sr.Zaman(),
        ["durum"] = "acik",
        ["musteri_id"] = secMusteri > 0 ? secMusteri : null,
    };

    public static long Randevudan(Uygulama app, long randevuId)
    {
        var randevu = app.Bul("randevu", randevuId) ?? throw new Hata("Randevu bulunamadı.");
        // An appointment that already has a bill returns that id before any status check, so
        // repeated calls do not open a second bill.
        if (!randevu.Bos("adisyon_id"))
        {
            return randevu.Tam("adisyon_id");
        }
        var durum = randevu.Metin("durum");
        if (durum != "onayli" && durum != "geldi" && durum != "islemde" && durum != "tamamlandi")
        {
            throw new Hata("Bu durumdaki randevudan adisyon açılamaz.");
        }
        // A null result from the helper becomes 0, and the success notice is still shown.
        var aid = Sr.RandevudanAdisyon(app, randevu).GetValueOrDefault();
        app.Bildir("basari", randevu.Metin("randevu_no") + " randevusundan adisyon açıldı.");
        return aid;
    }

    /// <summary>Satır ekler. tur: urun | hizmet | paket_satisi | paket_seansi; oge: kalemin id'si.</summary>
    public static long Ekle(Uygulama app, long aid, long secMusteri, long secPersonel, string tur, long oge, string? barkod = null)
    {
        var adisyon = aid > 0 ? app.Bul("adisyon", aid) : null;
        if (adisyon == null)
        {
            // A missing bill resets aid to 0, so the save creates a new bill instead of updating
            // an id that no longer exists.
            aid = 0;
        }
        AcikOlmali(adisyon);
        var rows = adisyon != null ? app.Kalemler("adisyon", aid) : new List<Kayit>();
        // An existing bill gets an empty header, so only its rows change.
        var ust = adisyon != null ? new Kayit() : YeniUst(secMusteri);
        // A barcode replaces both tur and oge with an active product's id, and a lookup result of
        // 0 is treated as not found.
        if (barkod != null)
        {
            var kod = barkod.Trim();
            oge = app.Db.DegerTam("SELECT `id` FROM `urun` WHERE `barkod` = ? AND `aktif` = 1", kod);
            tur = "urun";
            if (oge == 0)
            {
                throw new Hata("«" + kod + "» barkodlu aktif ürün bulunamadı.");
            }
        }
        if (!Sr.KalemTuru.ContainsKey(tur) || oge == 0)
        {
            throw new Hata("Eklenecek kalemi seçin.");
        }
        // Picks the row column that holds the item id; any kind not listed, such as "hizmet", uses
        // hizmet_id.
        var alan = tur switch { "urun" => "urun_id", "paket_satisi" => "paket_tanim_id", "paket_seansi" => "musteri_paket_id", _ => "hizmet_id" };
        var birlesti = false;
        // The same product is merged by raising its quantity by one (for example 2 becomes 3)
        // instead of adding a row; other kinds always get a new row.
        if (tur == "urun")
        {
            foreach (var r in rows.Where(r => r.Metin("kalem_turu") == "urun" && r.Tam("urun_id") == oge))
            {
                r["miktar"] = r.Ondalik("miktar") + 1m;
                birlesti = true;
            }
        }
        if (!birlesti)
        {
            rows.Add(new Kayit { ["kalem_turu"] = tur, [alan] = oge, ["personel_id"] = secPersonel > 0 ? secPersonel : null, ["miktar"] = 1, ["indirim_yuzde"] = 0 });
        }
        return Kaydet(app, aid, ust, rows);
    }

    public static long Satir(Uygulama app, long aid, long kalemId, KasaSatirGirdisi g)
    {
        AcikOlmali(app.Bul("adisyon", aid) ?? throw new Hata("Adisyon bulunamadı."));
        var rows = app.Kalemler("adisyon", aid);
        // If no row matches kalemId, the rows are saved unchanged and the success notice still
        // appears.
        foreach (var r in rows.Where(r => r.Id == kalemId))
        {
            r["personel_id"] = g.PersonelId > 0 ? g.PersonelId : null;
            r["personel2_id"] = g.Personel2Id > 0 ? g.Personel2Id : null;
            r["personel2_pay"] = g.Personel2Pay ?? 0m;
            r["miktar"] = g.Miktar ?? 1m;
            r["indirim_yuzde"] = g.IndirimYuzde ?? 0m;
            // Package session rows keep their unit price even when a new one is given.
            if (g.BirimFiyat != null && r.Metin("kalem_turu") != "paket_seansi")
            {
                r["birim_fiyat"] = g.BirimFiyat;
            }
        }
        aid = Kaydet(app, aid, [], rows);
        app.Bildir("basari", "Satır güncellendi.");
        return aid;
    }

    public static long SatirSil(Uygulama app, long aid, long kalemId)
    {
        AcikOlmali(app.Bul("adisyon", aid) ?? throw new Hata("Adisyon bulunamadı."));
        var rows = app.Kalemler("adisyon", aid).Where(r => r.Id != kalemId).ToList();
        // Removing the last row deletes the whole bill and returns 0.
        if (rows.Count == 0)
        {
            app.Sil("adisyon", aid);
            app.Bildir("bilgi", "Son satır silindi; boş adisyon kaldırıldı.");
            return 0;
        }
        return Kaydet(app, aid, [], rows);
    }

    public static long Musteri(Uygulama app, long aid, long musteriId)
    {
        AcikOlmali(app.Bul("adisyon", aid) ?? throw new Hata("Adisyon bulunamadı."));
        // Passing null rows changes only the header; a musteriId of 0 or less clears the customer.
        aid = Kaydet(app, aid, new() { ["musteri_id"] = musteriId > 0 ? musteriId : null }, null);
        app.Bildir("basari", "Müşteri güncellendi.");
        return aid;
    }

    public static long Kapat(Uygulama app, long aid, KasaOdemeGirdisi g)
    {
        var adisyon = aid > 0 ? app.Bul("adisyon", aid) : null;
        AcikOlmali(adisyon);
        // The open check lets null through, so a missing bill is rejected here.
        if (adisyon == null)
        {
            throw new Hata("Önce adisyona satır ekleyin.");
        }
        var ust = new Kayit
        {
            ["genel_indirim"] = g.GenelIndirim,
            ["nakit"] = g.Nakit,
            ["kart"] = g.Kart,
            ["havale"] = g.Havale,
            ["acik_hesap"] = g.AcikHesap,
            ["bahsis"] = g.Bahsis,
            ["bahsis_personel_id"] = g.BahsisPersonelId > 0 ? g.BahsisPersonelId : null,
            ["bahsis_yontemi"] = string.IsNullOrEmpty(g.BahsisYontemi) ? "nakit" : g.BahsisYontemi,
            ["belge_durumu"] = string.IsNullOrEmpty(g.BelgeDurumu) ? "okc" : g.BelgeDurumu,
            ["fatura_vkn_tckn"] = string.IsNullOrWhiteSpace(g.FaturaVknTckn) ? null : g.FaturaVknTckn.Trim(),
            ["fatura_unvan"] = string.IsNullOrWhiteSpace(g.FaturaUnvan) ? null : g.FaturaUnvan.Trim(),
        };
        // For single-method payment, the discount is saved first so the bill's total can be read
        // back. Payable is total minus the deposit offset, rounded to 2 places and never below 0.
        // For example, a total of 500 with 100 offset puts 400 on the chosen method and 0 on the
        // others.
        if (g.Hepsi is "nakit" or "kart" or "havale")
        {
            var yeniAid = app.Kaydet("adisyon", new Kayit { ["genel_indirim"] = g.GenelIndirim }, aid, null, Sr.SessizDenetimsiz);
            var a = app.Bul("adisyon", yeniAid)!;
            var odenecek = Math.Max(0m, Sr.Yuvarla(a.Ondalik("toplam") - a.Ondalik("kapora_mahsup"), 2));
            ust["nakit"] = 0m;
            ust["kart"] = 0m;
            ust["havale"] = 0m;
            ust["acik_hesap"] = 0m;
            ust[g.Hepsi] = odenecek;
        }
        // The closed status goes in the same save as the payments.
        ust["durum"] = "kapandi";
        aid = Kaydet(app, aid, ust, null);
        app.Bildir("basari", "Adisyon kapandı; tahsilat kasaya, ürünler stoktan, seanslar paketten düşüldü.");
        return aid;
    }

    public static void GunSonu(Uygulama app, GunSonuGirdisi g)
    {
        var tarih = Tr.Bugun();
        // Only one end-of-day record per date is expected; if one exists it is updated instead of
        // duplicated.
        var mevcut = app.Listele("gun_sonu", new Kosul { ["tarih"] = tarih }, null, 1).FirstOrDefault();
        var satir = new Kayit
        {
            ["tarih"] = tarih,
            ["sayilan_nakit"] = g.SayilanNakit,
            ["bankaya_yatan"] = g.BankayaYatan ?? 0m,
            ["aciklama"] = string.IsNullOrWhiteSpace(g.Aciklama) ? null : g.Aciklama.Trim(),
            ["durum"] = g.Onayla ? "onaylandi" : "kapandi",
        };
        if (mevcut == null && g.AcilisNakit is { } acilis)
        {
            satir["acilis_nakit"] = acilis;
        }
        var id = app.Kaydet("gun_sonu", satir, mevcut?.Id);
        // The record is read back after saving so the notice can show its beklenen_nakit and fark
        // values.
        var kayit = app.Bul("gun_sonu", id)!;
        app.Bildir("basari", "Gün kapatıldı. Beklenen nakit " + Tr.ParaBicim(kayit["beklenen_nakit"]) + ", sayılan " + Tr.ParaBicim(kayit["sayilan_nakit"]) + ", fark " + Tr.ParaBicim(kayit["fark"]) + ".");
    }
}
