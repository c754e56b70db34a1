/*
 * Builds today's cash register and end-of-day page. It takes the day summary from
 * Sr.GunOzetiHesapla and today's gun_sonu record, if one exists, and turns them into stat cards
 * and a category breakdown table. It also adds a counting form that closes the day through
 * KasaIslemleri.GunSonu and then redraws the page on the gunsonu tab. Today's date is the shared
 * key for the summary, the record lookup and the open-ticket count.
 */
using System.Linq;
using CY.Arayuz;
using CY.Veri;

namespace SalonRitim {
  /// <summary>Kasa ve gün sonu: günün tahsilat-dökümü, fark hesabı ve gün sonunun kapatılması.</summary>
  internal static class KasaGunSonu {
    public static object Ciz(Uygulama app, SayfaBaglami b, System.Windows.UIElement sekmeler) {
      var tarih = Tr.Bugun();
      var ozet = Sr.GunOzetiHesapla(app, tarih);
      // At most one gun_sonu record is read for today; null means the day has no end-of-day record
      // yet.
      var gunSonu = app.Listele("gun_sonu", new Kosul { ["tarih"] = tarih }, null, 1).FirstOrDefault();
      // A saved opening amount takes priority over the summary's opening value.
      decimal acilis = gunSonu?.Ondalik("acilis_nakit") ?? ozet.Acilis;
      // Expected drawer cash is opening plus cash taken in minus cash paid out, e.g. 500 + 1200 −
      // 300 = 1400; card and transfer amounts are not counted.
      decimal beklenenNakit = acilis + ozet.NakitTahsilat - ozet.NakitGider;
      var ozetKartlari = Ui.Izgara(new System.Windows.UIElement[] {
        Ui.Istatistik("Nakit giriş", Tr.ParaBicim(ozet.NakitTahsilat), "para", "yesil"),
        Ui.Istatistik("Kart giriş", Tr.ParaBicim(ozet.KartTahsilat), "kart", "mavi"),
        Ui.Istatistik("Havale giriş", Tr.ParaBicim(ozet.HavaleTahsilat), "gonder", "turkuaz"),
        Ui.Istatistik("Nakit çıkış", Tr.ParaBicim(ozet.NakitGider), "cuzdan", "kirmizi"),
        Ui.Istatistik("Beklenen nakit", Tr.ParaBicim(beklenenNakit), "hesap", "mor", "Açılış " + Tr.ParaBicim(acilis)),
        Ui.Istatistik("Adisyon / müşteri", ozet.AdisyonSayisi + " / " + ozet.MusteriSayisi, "fis", "gri", "Bahşiş " + Tr.ParaBicim(ozet.Bahsis))}, 3);
      // Kategori dökümü.
      var dokum = new System.Collections.Generic.List<object[]>();
      // Incoming rows are added before outgoing rows, so the table lists all "giris" categories
      // first.
      foreach (var yon in new[] { "giris", "cikis" })
        foreach (var (kategori, tutar) in ozet.Yon(yon)) dokum.Add(new object[] { Ui.Rozet(yon == "giris" ? "Giriş" : "Çıkış", yon == "giris" ? "yesil" : "kirmizi"), Sr.KasaKategoriAdi(kategori), Tr.ParaBicim(tutar) });
      var dokumKart = Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Yön"), new TabloSutunu("Kategori", false, "*"), new TabloSutunu("Tutar", true) }, dokum, bosMetni: "Bugün kasa hareketi yok."), "Kategori dökümü");
      // Gün sonu kaydı ve kapatma formu.
      var gunSonuFormu = Ui.Dikey(12);
      if (gunSonu != null) {
        long gid = gunSonu.Id;
        gunSonuFormu.Children.Add(Ui.Yatay(8, Ui.Yazi("Bugünün gün sonu kaydı:", false, 13, false, false),
          SrArayuz.SecimRozeti(app, "gun_sonu", "durum", gunSonu["durum"]),
          SrArayuz.KucukButon("Kaydı aç", "hayalet", "goz", () => Gezgin.Ac("gun_sonu", gid)), SrArayuz.KucukButon("Yazdır", "hayalet", "yazdir", () => Gezgin.Yazdir("gun_sonu", gid, "gun-sonu-raporu"))));
      }
      // The day counts as closed only when the status is "kapandi" or "onaylandi"; any other
      // status leaves the form open.
      bool kapali = gunSonu != null && (gunSonu.Metin("durum") is "kapandi" or "onaylandi");
      // Managers still get the editable form on a closed day, while other users see only the
      // notice.
      if (kapali && !app.Kimlik.Yonetici) {
        gunSonuFormu.Children.Add(Ui.Uyari("Bugünün kasası kapatıldı. Değişiklik için yöneticiye başvurun.", "bilgi"));
      } else {
        // Açılış nakdi yalnız bugün için gün sonu kaydı henüz yokken girilir.
        var acilisGirdi = gunSonu == null ? Ui.Para("Açılış nakdi", acilis, false) : null;
        // OndalikVeyaNull keeps a missing counted amount as null rather than 0.
        var sayilan = Ui.Para("Kasada sayılan nakit", gunSonu?.OndalikVeyaNull("sayilan_nakit"), true);
        var banka = Ui.Para("Bankaya yatırılan", gunSonu?.Ondalik("bankaya_yatan") ?? 0m, false);
        var aciklama = Ui.Metin("Fark açıklaması", gunSonu?.Metin("aciklama"));
        // The threshold setting falls back to 50 when unset and is only shown in the label here.
        var onayla = Ui.Anahtar("Onayla (fark " + Tr.ParaBicim(app.SektorAyarOndalik("kasa_fark_esigi", 50m)) + " eşiğini aşıyorsa yalnız yönetici onaylayabilir)");
        var alanlar = new System.Collections.Generic.List<(System.Windows.UIElement, AlanGenisligi)>();
        if (acilisGirdi != null) alanlar.Add((acilisGirdi, AlanGenisligi.Yarim));
        alanlar.Add((sayilan, AlanGenisligi.Yarim)); alanlar.Add((banka, AlanGenisligi.Yarim));
        alanlar.Add((aciklama, AlanGenisligi.Yarim)); alanlar.Add((onayla, AlanGenisligi.Tam));
        // When Dene reports failure the handler returns before the announcement and reload. On
        // success the page parameters are reset to just the gunsonu tab before refreshing.
        var kapatBtn = Ui.Buton("Günü kapat", "ana", "kilit", () => {
          if (!SrArayuz.Dene(app, () => KasaIslemleri.GunSonu(app,
            new GunSonuGirdisi(sayilan.Deger, banka.Deger, aciklama.Deger, onayla.Deger, acilisGirdi?.Deger)))) return;
          SrArayuz.Duyur("gun_sonu"); b.Parametreler.Clear(); b.Parametreler["sekme"] = "gunsonu"; b.Yenile(); });
        kapatBtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        gunSonuFormu.Children.Add(Ui.Form(alanlar.ToArray()));
        gunSonuFormu.Children.Add(kapatBtn);
      }
      var panel = Ui.Dikey(16, sekmeler);
      // Bugün için hâlâ açık adisyon varsa kasa rakamları eksik çıkar; uyarı gösterilir.
      int acikAdisyon = app.Say("adisyon", new Kosul { ["durum"] = "acik", ["tarih_saat >="] = tarih });
      // The warning is shown but does not block closing the day.
      if (acikAdisyon > 0) panel.Children.Add(Ui.Uyari("Bugün açık kalan " + acikAdisyon + " adisyon var; günü kapatmadan önce tahsil edin ya da silin.", "uyari"));
      panel.Children.Add(ozetKartlari);
      panel.Children.Add(Ui.Kolonlar(18, (dokumKart, 1), (Ui.Kart(gunSonuFormu, "Gün sonu sayımı"), 1)));
      return new SayfaIcerigi(panel) {
        Aksiyonlar = { Ui.Buton("Gider gir", "ikincil", "cuzdan", () => { if (Gezgin.YeniKayit("kasa_hareket", new { kategori = "diger_gider" }) != null) b.Yenile(); }),
          Ui.Buton("Günlük kasa raporu", "hayalet", "grafik", () => Gezgin.Rapor("gunluk-kasa")) }};
    }
  }
}
