/*
 * Builds the commission and payout summary page for a date period taken from the page parameters.
 * Each active personnel whose title is not reception gets one row with the figures from
 * Sr.PrimHesapla, a net payable amount, and the newest payout record overlapping the period, if
 * any. Clicking a name reloads the page with that person's id, which adds a line-by-line breakdown
 * card. A manager can tick rows without a payout record and create draft payouts for them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CY.Arayuz;
using CY.Veri;

namespace SalonRitim;

/// <summary>Prim ve hakediş dönem özeti.</summary>
public static class PrimSayfasi
{
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var (bas, bit) = Sr.Aralik(b.Al("bas"), b.Al("bit"),
            Tr.AyBasi(), Tr.Bugun());
        // Only the row whose id equals this value gets the breakdown card below the table.
        var secili = b.AlTam("personel");

        // Moving back Day minus one days gives the first of the current month, and AddMonths(-1)
        // gives the first of the previous month. For example, the 15th of March minus 14 days is
        // the 1st of March, which becomes the 1st of February.
        string gecenBas = Sr.Gun(Saat.Bugun.AddDays(1 - Saat.Bugun.Day).AddMonths(-1));
        string gecenBit = Tr.AySonu(Sr.TarihCoz(gecenBas));
        // Clearing first drops any earlier personnel id. A call with the default 0 therefore also
        // closes the breakdown card.
        void Donem(string yBas, string yBit, long personel = 0)
        {
            b.Parametreler.Clear();
            b.Parametreler["bas"] = yBas;
            b.Parametreler["bit"] = yBit;
            if (personel > 0) b.Parametreler["personel"] = personel.ToString(SrArayuz.Inv);
            b.Yenile();
        }

        // The range picker passes secili along, so it keeps the open breakdown. The two quick
        // buttons do not pass it, so they close the breakdown.
        var ust = SrArayuz.TarihAraligi(bas, bit, (yb, ye) => Donem(yb, ye, secili), "Dönem", "Hesapla", "hesap",
            Ui.Buton("Bu ay", "hayalet", onTik: () => Donem(Tr.AyBasi(), Tr.AySonu())),
            Ui.Buton("Geçen ay", "hayalet", onTik: () => Donem(gecenBas, gecenBit)));

        // Only the value "uygulamada" selects the per-session wording. Any other value, including
        // the default, selects the sales wording.
        string modelAdi = app.SektorAyarMetin("paket_prim_modeli", "satista")
            == "uygulamada" ? "paket primi her seansta uygulayana hizmet primi olarak"
            : "paket primi satışta satan personele";
        var not = Ui.Uyari("Prim KDV hariç tutar üzerinden hesaplanır. Yardımcı (çırak) seçilen satırda "
            + "tutarın yardımcı payı kadarı çırağın, kalanı ustanın prim oranıyla hesaplanır. Ayarlara göre "
            + modelAdi + " yazılır. Avanslar dönem içindeki «Personel avansı» kasa çıkışlarıdır.");

        bool yonetici = app.Kimlik.Yonetici;
        // Taslak hakediş için işaretli personeller. Seçim sayfa yenilenince sıfırlanır.
        var secilenler = new HashSet<long>();

        var satirlar = new List<object[]>();
        decimal toplamPrim = 0, toplamOdenecek = 0;
        UIElement? dokumKarti = null;

        foreach (var p in app.Listele("personel",
            new Kosul { ["aktif"] = 1, ["unvan !="] = "resepsiyon" }, "ad_soyad ASC").ToList())
        {
            var pid = p.Id;
            var ps = Sr.PrimHesapla(app, pid, bas, bit);
            // For example, a fixed salary of 20000, a commission of 3500, tips of 400 and an
            // advance of 1000 give a net of 22900.
            decimal net = p.Ondalik("sabit_maas") + ps.PrimToplam + ps.BahsisToplami - ps.AvansKesinti;
            toplamPrim += ps.PrimToplam;
            toplamOdenecek += net;

            // A record matches when its period overlaps the selected one, meaning it starts on or
            // before bit and ends on or after bas. The highest id wins.
            var hakedis = app.Db.Satir(
                "SELECT `id`, `hakedis_no`, `durum` FROM `prim_hakedis` WHERE `personel_id` = ? "
                + "AND `donem_baslangic` <= ? AND `donem_bitis` >= ? ORDER BY `id` DESC LIMIT 1",
                pid, bit, bas);

            UIElement? sec = null;
            // Rows that already have an overlapping record get no checkbox. IsChecked is set
            // before the handlers are attached, so no Checked event fires for it, and the id is
            // added by hand.
            if (hakedis is null)
            {
                sec = new System.Windows.Controls.CheckBox { IsChecked = true,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    ToolTip = "Seç", IsEnabled = yonetici };
                secilenler.Add(pid);
                ((System.Windows.Controls.CheckBox)sec).Checked += (_, _) => secilenler.Add(pid);
                ((System.Windows.Controls.CheckBox)sec).Unchecked += (_, _) => secilenler.Remove(pid);
            }

            string alt = app.Goster("personel", "unvan", p["unvan"])
                + " · hizmet %" + Tr.SayiKisa(p["prim_orani_hizmet"])
                + " · ürün %" + Tr.SayiKisa(p["prim_orani_urun"])
                + " · paket %" + Tr.SayiKisa(p["prim_orani_paket"]);

            UIElement durum = hakedis is null
                ? Ui.Ipucu("yok")
                : Ui.Yatay(6, SrArayuz.Baglanti(hakedis.Metin("hakedis_no"),
                      () => Gezgin.Ac("prim_hakedis", hakedis.Id)),
                    SrArayuz.SecimRozeti(app, "prim_hakedis", "durum", hakedis["durum"]));

            // The thirteen cells must follow the column order of the table built below.
            satirlar.Add(new object?[] {
                sec,
                SrArayuz.IkiSatir(p.Metin("ad_soyad"), alt, false, () => Donem(bas, bit, pid)),
                ps.MusteriSayisi.ToString(SrArayuz.Inv),
                Tr.ParaBicim(ps.HizmetCirosu), Tr.ParaBicim(ps.UrunCirosu), Tr.ParaBicim(ps.PaketCirosu),
                Tr.ParaBicim(ps.HizmetPrimi + ps.UrunPrimi + ps.PaketPrimi),
                Tr.ParaBicim(ps.YardimciPrimi), Tr.ParaBicim(ps.BahsisToplami),
                ps.AvansKesinti > 0 ? SrArayuz.Eksi("− " + Tr.ParaBicim(ps.AvansKesinti)) : Tr.ParaBicim(0m),
                Tr.ParaBicim(p["sabit_maas"]),
                SrArayuz.Kalin(Tr.ParaBicim(net)),
                durum
            });

            // Seçili personelin satır dökümü.
            if (secili == pid)
            {
                // Tarih is cut to its first ten characters when it is longer.
                var dokum = ps.Satirlar.Select(k =>
                {
                    // The id is copied to a local variable so that each link's lambda opens its
                    // own record.
                    var aid = k.AdisyonId;
                    return new object?[] {
                        Tr.TarihBicim(k.Tarih.Length >= 10 ? k.Tarih[..10] : k.Tarih),
                        SrArayuz.Baglanti(k.AdisyonNo, () => Gezgin.Ac("adisyon", aid)),
                        (Sr.KalemTuru.TryGetValue(k.Tur, out var tr) ? tr : "") + " · " + Sr.PrimSatirAdi(app, k),
                        k.Rol,
                        Tr.ParaBicim(k.KdvHaric),
                        SrArayuz.Kalin(Tr.ParaBicim(k.Prim))
                    };
                }).ToList();
                // dokumKarti stays null unless the selected person is found among the listed rows.
                dokumKarti = Ui.Kart(Ui.Tablo(new TabloSutunu[] {
                    new("Tarih"), new("Adisyon"), new("Satır", false, "3*"), new("Rol", false, "1.5*"),
                    new("KDV hariç", true), new("Prim", true) }, dokum, bosMesaji: "Bu dönemde prim doğuran satış yok."),
                    p.Metin("ad_soyad") + " — satır dökümü");
            }
        }

        // The totals row sums only the commission and payable columns, and it appears only when at
        // least one row exists.
        var tablo = Ui.Tablo(new TabloSutunu[] {
            new("", false, "34"), new("Personel", false, "2.4*", 210, true), new("Müşteri", true),
            new("Hizmet cirosu", true), new("Ürün cirosu", true), new("Paket cirosu", true),
            new("Prim", true), new("Yardımcı primi", true), new("Bahşiş", true), new("Avans", true),
            new("Sabit maaş", true), new("Ödenecek", true), new("Hakediş", false, "1.3*") },
            satirlar, toplam: satirlar.Count > 0
                ? new object?[] { null, "Toplam", null, null, null, null, Tr.ParaBicim(toplamPrim),
                    null, null, null, null, Tr.ParaBicim(toplamOdenecek), null }
                : null,
            bosMesaji: "Aktif personel yok.");

        var icerik = Ui.Dikey(12, tablo);
        // The button appears only if some rows were ticked when the page was built.
        if (yonetici && secilenler.Count > 0)
        {
            var uret = Ui.Buton("Seçili personel için taslak hakediş oluştur", "ana", "onay", () =>
            {
                var liste = secilenler.ToList();
                // Unticking every box after the page is built can empty the set, so it is checked
                // again here.
                if (liste.Count == 0)
                {
                    app.Bildir("uyari", "Hakediş oluşturulmadı. Personel seçin.");
                    return;
                }
                // When the call returns a positive count, the page opens the draft payout list.
                // Otherwise the page reloads, which rebuilds the rows and resets the ticks.
                if (SrIslemler.HakedisOlustur(app, liste, bas, bit) > 0)
                {
                    SrArayuz.Duyur("prim_hakedis");
                    Gezgin.Liste("prim_hakedis", new { durum = "taslak" });
                }
                else b.Yenile();
            });
            uret.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            uret.Margin = new System.Windows.Thickness(14, 0, 0, 12);
            icerik.Children.Add(uret);
        }
        var kart = Ui.Kart(icerik, Tr.TarihBicim(bas) + " – " + Tr.TarihBicim(bit) + " dönemi");

        return new SayfaIcerigi(
            Ui.Dikey(16, Ui.Kart(ust), not, kart, dokumKarti))
        {
            // The header action opens the full payout list without a filter.
            Aksiyonlar = { Ui.Buton("Hakedişler", "hayalet", "liste",
                () => Gezgin.Liste("prim_hakedis")) }
        };
    }
}
