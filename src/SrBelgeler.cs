/*
 * Builds the salon's printable documents by writing into a BelgeYazici: an info slip, appointment
 * confirmation, package contract, session card, data-protection consent, pre-treatment consent,
 * service history, end-of-day report and commission statement. Each public method takes the
 * writer, one source record and the Uygulama context. It reads related rows through the Sr helpers
 * and app queries, turns values into text with Tr, and then emits paragraphs, boxes, tables,
 * totals, notes and signatures. The order of calls on the writer inside a method is the order the
 * blocks appear in the document. The methods share no mutable state; they use only the small
 * private helpers, the culture constant and the read-only health-question list.
 */
using System.Globalization;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace SalonRitim;

/// <summary>
/// Salon Ritim belgeleri: bilgi fişi, randevu onayı, paket sözleşmesi, seans kartı,
/// KVKK onamı, uygulama onam formu, hizmet geçmişi, gün sonu raporu ve prim hakedişi.
/// </summary>
public static class SrBelgeler
{
    #region Yardımcılar

    /// <summary>Onay kutucuğu.</summary>
    private static string Kutucuk(bool isaretli) => isaretli ? "■" : "□";

    /// <summary>Seans kartındaki imza hücresi.</summary>
    private const string ImzaYeri = "\n..............................";

    /// <summary>Hücrelerden tablo satırı oluşturur.</summary>
    private static IReadOnlyList<string> Satir(params string[] hucreler) => hucreler;

    /// <summary>
    /// Used when integer counters such as session numbers and row counts become cell text, so the
    /// result does not depend on the current thread culture.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    #endregion

    /// <summary><b>Bilgi fişi</b> — ÖKC fişi ya da e-Arşiv faturanın yerini tutmaz; mali değeri yoktur.</summary>
    public static void BilgiFisi(BelgeYazici b, Kayit a, Uygulama app)
    {
        // The customer row can be null, for example when the slip has no customer. It is only used
        // for the optional name line in the header.
        var musteri = Sr.Satir(app, "musteri", a["musteri_id"]);
        var satirlar = new List<IReadOnlyList<string>>();
        // Keyed by the customer-package id, so several lines touching the same package produce one
        // note. A later line overwrites the text but keeps the key's first position, so notes
        // print in first-seen order.
        var paketNotlari = new OrderedDictionary<long, string>();
        // Walks the slip's line items; each becomes one two-cell table row and may add a package
        // note.
        foreach (var k in app.Kalemler("adisyon", a.Id))
        {
            var turu = k.Metin("kalem_turu");
            // Picks the display name by line type. Any type other than the three listed, including
            // an empty one, falls back to the service name.
            var ad = turu switch
            {
                "urun" => Sr.Ad(app, "urun", k["urun_id"], "ad"),
                "paket_satisi" => "Paket: " + Sr.Ad(app, "paket_tanim", k["paket_tanim_id"], "ad"),
                "paket_seansi" => Sr.Ad(app, "hizmet", k["hizmet_id"], "ad") + " (paket seansı)",
                _ => Sr.Ad(app, "hizmet", k["hizmet_id"], "ad"),
            };
            // Quantity and discount are only appended when they differ from the plain case. A
            // quantity of 1 and a discount of 0 or less add nothing, while a quantity of 2 with a
            // discount of 10 adds a "× " part and a "(%… ind.)" part. The staff member's first
            // name goes on a second line of the same cell.
            var hizmet = ad
                + (k.Ondalik("miktar") != 1 ? " × " + Tr.SayiKisa(k["miktar"], 2) : string.Empty)
                + (k.Ondalik("indirim_yuzde") > 0 ? " (%" + Tr.SayiKisa(k["indirim_yuzde"], 4) + " ind.)" : string.Empty)
                + "\n" + Sr.IlkAd(Sr.Ad(app, "personel", k["personel_id"], "ad_soyad"));
            // The cell shows the line's stored amount as-is; nothing is recalculated from quantity
            // or discount here.
            satirlar.Add(Satir(hizmet, Tr.ParaBicim(k["tutar"], "₺")));

            // Only package-session and package-sale lines that actually link a customer package
            // get a remaining-sessions note.
            if ((turu == "paket_seansi" || turu == "paket_satisi") && !k.Bos("musteri_paket_id"))
            {
                var mp = Sr.Satir(app, "musteri_paket", k["musteri_paket_id"]);
                // A dangling package id yields no row, and the line is then printed without a note
                // instead of failing.
                if (mp is not null)
                {
                    // Expiry is added only when set, and outstanding debt only when it is above
                    // zero. A package with 7 of 10 sessions left and no debt reads "…: kalan 7 /
                    // 10 seans".
                    paketNotlari[mp.Id] = Sr.Ad(app, "paket_tanim", mp["paket_tanim_id"], "ad")
                        + ": kalan " + mp.Tam("kalan_seans") + " / " + mp.Tam("toplam_seans") + " seans"
                        + (mp.Bos("son_kullanma_tarihi") ? string.Empty : " · son kullanma " + Tr.TarihBicim(mp["son_kullanma_tarihi"]))
                        + (mp.Ondalik("kalan_borc") > 0 ? " · kalan borç " + Tr.ParaBicim(mp["kalan_borc"], "₺") : string.Empty);
                }
            }
        }

        // Centred header with the slip number and date-time; the customer name is added on a new
        // line only when the customer row was found.
        b.Paragraf("**" + a.Metin("adisyon_no") + "** · " + Tr.TarihSaatBicim(a["tarih_saat"])
            + (musteri is not null ? "\n" + musteri.Metin("ad_soyad") : string.Empty),
            Hiza.Merkez);
        // The last argument lists column indexes; here it holds only the amount column.
        BelgeServisi.TabloYaz(b, ["Hizmet / ürün", "Tutar"], satirlar, [1]);

        // The general discount row appears only when positive. The VAT and grand-total rows are
        // always written from the stored slip fields, not summed from the lines.
        var toplamlar = new List<(string Etiket, string Deger)>();
        if (a.Ondalik("genel_indirim") > 0) toplamlar.Add(("Genel indirim", "− " + Tr.ParaBicim(a["genel_indirim"], "₺")));
        toplamlar.Add(("İçindeki KDV", Tr.ParaBicim(a["kdv_tutari"], "₺")));
        toplamlar.Add(("TOPLAM", Tr.ParaBicim(a["toplam"], "₺")));
        b.Toplamlar(toplamlar);

        var odemeler = new List<(string Etiket, string Deger)>();
        // Payment methods are checked in this fixed order. Only those with a positive amount are
        // listed, so a cash-only slip shows a single "Nakit" row.
        foreach (var (kol, etiket) in new[] { ("kapora_mahsup", "Kapora mahsubu"), ("nakit", "Nakit"), ("kart", "Kart"), ("havale", "Havale / EFT"), ("acik_hesap", "Açık hesap") })
        {
            if (a.Ondalik(kol) > 0) odemeler.Add((etiket, Tr.ParaBicim(a[kol], "₺")));
        }
        // A tip is listed after the payment rows, labelled with the first name of the staff member
        // it belongs to.
        if (a.Ondalik("bahsis") > 0) odemeler.Add(("Bahşiş (" + Sr.IlkAd(Sr.Ad(app, "personel", a["bahsis_personel_id"], "ad_soyad")) + ")", Tr.ParaBicim(a["bahsis"], "₺")));
        // With no positive payments and no tip, the whole "Ödeme" section, heading included, is
        // omitted.
        if (odemeler.Count > 0)
        {
            b.Bolum("Ödeme");
            b.TanimTablosu(odemeler, 1);
        }
        // All package notes go into one note block, one package per line.
        if (paketNotlari.Count > 0)
            b.Not(string.Join("\n", paketNotlari.Values));

        // The closing disclaimer is written on every slip, whatever the content above.
        b.Paragraf("**BİLGİ FİŞİDİR — MALİ DEĞERİ YOKTUR.**\nYasal belge ÖKC fişi ya da e-Arşiv faturadır.\nBizi tercih ettiğiniz için teşekkür ederiz.",
            Hiza.Merkez, true);
    }

    /// <summary><b>Randevu onay ve kapora bilgilendirmesi</b>.</summary>
    public static void RandevuOnay(BelgeYazici b, Kayit r, Uygulama app)
    {
        // Falls back to 0 when the appointment's start cannot be read by Sr.Dk, so later
        // arithmetic never sees null.
        var ilkDk = Sr.Dk(r["baslangic_saati"]) ?? 0;
        var kalemler = app.Kalemler("randevu", r.Id);
        // Reference value of the first item's start. Without items, or when the first item's start
        // is unreadable, it equals the appointment's own start.
        var ilk = kalemler.Count > 0 ? Sr.Dk(kalemler[0]["baslangic"]) ?? ilkDk : ilkDk;
        var satirlar = kalemler.Select(k =>
        {
            // Each item keeps its offset from the first item but is shifted onto the appointment's
            // start. If the appointment gives 840 and items give 600 and 645, the items land on
            // 840 and 885. An item without a start uses the reference value and lands on the
            // appointment start. The end is the shifted start plus the item's sure_dk.
            var bas = ilkDk + ((Sr.Dk(k["baslangic"]) ?? ilk) - ilk);
            return Satir(
                Sr.SaatYaz(bas) + "–" + Sr.SaatYaz(bas + (int)k.Tam("sure_dk")),
                Sr.Ad(app, "hizmet", k["hizmet_id"], "ad"),
                Sr.Ad(app, "personel", k["personel_id"], "ad_soyad"),
                Tr.ParaBicim(k["fiyat"], "₺"));
        }).ToList();

        // The free-cancellation window defaults to 24 when the sector setting is missing. The same
        // value feeds the cancellation text below.
        var sure = app.SektorAyarTam("ucretsiz_iptal_saat", 24);
        // An unset IBAN becomes empty, and the IBAN sentence is then left out of the
        // pending-deposit text.
        var iban = app.Ayar("firma_iban") ?? string.Empty;
        // Three deposit wordings. Any status other than "bekleniyor" or "alindi", including an
        // empty one, states that no deposit is needed.
        var kapora = r.Metin("kapora_durumu") switch
        {
            "bekleniyor" => "Randevunuzun kesinleşmesi için **" + Tr.ParaBicim(r["kapora_tutari"], "₺") + "** kapora ödemesi beklenmektedir."
                            + (iban.Length > 0 ? " IBAN: **" + Sr.IbanGrupla(iban) + "**" : string.Empty),
            "alindi" => "**" + Tr.ParaBicim(r["kapora_tutari"], "₺") + "** kapora alınmıştır; hizmet bedelinden düşülecektir.",
            _ => "Bu randevu için kapora gerekmemektedir.",
        };

        // The location link is optional; the note only mentions it when it is non-empty.
        var konum = app.SektorAyarMetin("konum_baglantisi", string.Empty);
        // Customer and appointment summary boxes. The times printed here are the stored start and
        // end text, not the shifted values computed for the rows.
        b.Kutular([
            new KutuIcerigi("Müşteri", ["**" + SrArayuz.MusteriAdi(app, r) + "**", "Randevu no: " + r.Metin("randevu_no")]),
            new KutuIcerigi("Randevu", ["**" + Tr.TarihUzun(r["tarih"]) + "**", "Saat: **" + r.Metin("baslangic_saati") + " – " + r.Metin("bitis_saati") + "**", "Toplam süre: " + r.Tam("toplam_sure_dk") + " dk"])]);
        BelgeServisi.TabloYaz(b, ["Saat", "Hizmet", "Personel", "Fiyat"], satirlar, [3]);
        // The estimated total comes from the appointment record, not from adding the row prices.
        b.Toplamlar([("Tahmini tutar (KDV dahil)", Tr.ParaBicim(r["toplam_tutar"], "₺"))]);
        b.Kutu("Kapora ve iptal", [kapora,
            "Randevudan en az **" + sure + " saat** önce yapılan iptallerde alınan kapora iade edilir ya da sonraki randevuya aktarılır. Daha kısa süre kala yapılan iptallerde ve randevuya gelinmediğinde kapora iade edilmez."]);
        // The contact phone comes from the firm settings, not from the appointment.
        b.Not("Lütfen randevu saatinden 5 dakika önce salonda olunuz. Değişiklik için: "
            + Tr.TelefonBicim(app.Ayar("firma_telefon")) + (konum.Length > 0 ? " · Konum: " + konum : string.Empty));
    }

    /// <summary><b>Paket sözleşmesi</b> — paket bilgileri, ödemeler, koşullar ve imzalar.</summary>
    public static void PaketSozlesmesi(BelgeYazici b, Kayit p, Uygulama app)
    {
        // The customer, package definition and service lookups can each be null. The
        // null-conditional reads below then print empty text or 0 instead of throwing.
        var musteri = Sr.Satir(app, "musteri", p["musteri_id"]);
        var paket = Sr.Satir(app, "paket_tanim", p["paket_tanim_id"]);
        var hizmet = paket is null ? null : Sr.Satir(app, "hizmet", paket["hizmet_id"]);

        var firmaAdi = app.Ayar("firma_adi") ?? string.Empty;
        // Cash movements linked to this customer package, oldest first, become the instalment
        // table.
        var odemeler = app.Listele("kasa_hareket",
            new Kosul { ["musteri_paket_id"] = p.Id }, "tarih_saat ASC");
        // A payment-method code missing from Sr.Odeme leaves the method cell empty instead of
        // failing.
        var taksitler = odemeler.Select(k => Satir(
                Tr.TarihBicim(k["tarih_saat"]),
                Sr.Odeme.TryGetValue(k.Metin("odeme_yontemi"), out var yontem) ? yontem : string.Empty,
                Tr.ParaBicim(k["tutar"], "₺")))
            .ToList();
        // Joins tax office and tax number around " V.D. ". Trim only strips the outer space left
        // when one side is empty, so the middle literal always remains.
        var vergi = ((app.Ayar("firma_vergi_dairesi") ?? string.Empty) + " V.D. " + (app.Ayar("firma_vergi_no") ?? string.Empty)).Trim();

        b.Kutular([
            new KutuIcerigi("Hizmet veren", [
                "**" + firmaAdi + "**",
                app.Ayar("firma_adres") ?? string.Empty,
                vergi]),
            new KutuIcerigi("Müşteri", [
                "**" + (musteri?.Metin("ad_soyad") ?? string.Empty) + "**",
                "Telefon: " + Tr.TelefonBicim(musteri?.MetinVeyaNull("telefon")),
                "TC kimlik no: ............................................"])]);

        // Base sessions plus bonus sessions, then the contract's own total in brackets. With 8
        // base and 2 bonus this reads "8 seans + 2 hediye seans (toplam 10)". The bonus part is
        // skipped when it is not above zero or when the package definition is missing, because a
        // null comparison is false.
        var seansMetni = (paket?.Tam("seans_sayisi") ?? 0) + " seans"
            + (paket?.Tam("hediye_seans") > 0 ? " + " + paket.Tam("hediye_seans") + " hediye seans" : string.Empty)
            + " (toplam " + p.Tam("toplam_seans") + ")";
        // The package price is shown both as an amount and spelled out through Tr.Yaziyla on the
        // decimal value. Expiry is bolded because clause 2 depends on it.
        b.TanimTablosu([
                ("Sözleşme / paket no", p.Metin("paket_no")),
                ("Paket", "**" + (paket?.Metin("ad") ?? string.Empty) + "** (" + (hizmet?.Metin("ad") ?? string.Empty) + ")"),
                ("Seans sayısı", seansMetni),
                ("Önerilen seans aralığı", (paket?.Tam("seans_araligi_gun") ?? 0) + " gün"),
                ("Satış tarihi / son kullanma", Tr.TarihBicim(p["satis_tarihi"]) + " / **" + Tr.TarihBicim(p["son_kullanma_tarihi"]) + "**"),
                ("Dondurma hakkı", (paket?.Tam("dondurma_hakki_gun") ?? 0) + " gün (dondurulan süre son kullanma tarihine eklenir)"),
                ("Paket bedeli (KDV dahil)", "**" + Tr.ParaBicim(p["toplam_tutar"], "₺") + "** — yalnız " + Tr.Yaziyla(p.Ondalik("toplam_tutar"))),
                ("Satışta ödenen", Tr.ParaBicim(p["pesin_odenen"], "₺")),
                ("Kalan borç", Tr.ParaBicim(p["kalan_borc"], "₺"))], 1);
        // The instalment heading and table appear only when at least one linked cash movement
        // exists.
        if (taksitler.Count > 0)
        {
            b.Bolum("Taksit ödemeleri");
            BelgeServisi.TabloYaz(b, ["Tarih", "Yöntem", "Tutar"], taksitler, [2]);
        }

        // Clause 1 reads the same cancellation-hours setting, with the same default, as the
        // appointment confirmation. Clause 5 prints the package's refund text, or nothing after
        // the colon when the definition is missing.
        b.Kutu("Koşullar",
        [
            "1. Seanslar randevu ile kullanılır. Randevudan en az " + app.SektorAyarTam("ucretsiz_iptal_saat", 24) + " saat önce bildirilmeyen iptaller ve gelinmeyen randevular kullanılmış seans sayılabilir.",
            "2. Paket, son kullanma tarihine kadar kullanılmalıdır; süresi dolan paketteki seanslar için işletme yönetimi uzatma yapabilir.",
            "3. Müşteri, sağlık durumundaki değişiklikleri (gebelik, ilaç kullanımı, cilt hastalığı vb.) her seans öncesi bildirmeyi kabul eder.",
            "4. Paket kişiye özeldir; başkasına devri işletmenin onayına bağlıdır.",
            "5. İade koşulu: " + (paket?.Metin("iade_kosulu") ?? string.Empty),
            "6. Uyuşmazlıklarda 6502 sayılı Tüketicinin Korunması Hakkında Kanun hükümleri ve tüketici hakem heyetleri / tüketici mahkemeleri yetkilidir."]);
        b.Not("İki nüsha düzenlenmiş, bir nüshası müşteriye verilmiştir. Tarih: " + Tr.TarihBicim(p["satis_tarihi"]));
        // The business signature falls back to "Hizmet veren" when no firm name is configured, and
        // names the staff member who sold the package.
        b.Imzalar(new Imza("Müşteri", musteri?.Metin("ad_soyad")), new Imza(firmaAdi.Length > 0 ? firmaAdi : "Hizmet veren", Sr.Ad(app, "personel", p["satan_personel_id"], "ad_soyad"), "İmza / kaşe"));
    }

    /// <summary><b>Seans kartı</b> — yapılan seanslar listelenir; kalan seanslar için boş satırlar uygulama anında elle doldurulur.</summary>
    public static void SeansKarti(BelgeYazici b, Kayit p, Uygulama app)
    {
        var musteri = Sr.Satir(app, "musteri", p["musteri_id"]);
        // Recorded sessions in session-number order; each fills one row that ends with an empty
        // signature cell.
        var seanslar = app.Listele("paket_seans", new Kosul { ["musteri_paket_id"] = p.Id }, "seans_no ASC");
        var satirlar = seanslar.Select(s => Satir(s.Tam("seans_no").ToString(Inv), Tr.TarihBicim(s["tarih"]),
            app.Goster("paket_seans", "bolge", s["bolge"]), Tr.SayiBicim(s["atis_sayisi"], 0), Tr.SayiKisa(s["enerji_joule"], 1),
            Sr.Ad(app, "cihaz", s["cihaz_id"], "ad"), Sr.Ad(app, "personel", s["personel_id"], "ad_soyad"), ImzaYeri)).ToList();
        // Pads the card with blank rows up to the contract's total. With 3 recorded sessions and a
        // total of 10, rows 4 to 10 are added. When the recorded count reaches or passes the
        // total, no blank rows are added. Blank numbering continues from the row count, not from
        // the last stored session number.
        for (var bos = seanslar.Count + 1; bos <= p.Tam("toplam_seans"); bos++)
        {
            satirlar.Add(Satir(bos.ToString(Inv), "....../....../.........", "", "", "", "", "", ImzaYeri));
        }

        // Skin type is printed only when the customer exists, has given special-data consent and
        // has a skin type set. Otherwise the line is null.
        var ozelVeri = musteri is not null && musteri.Bool("ozel_veri_riza") && !musteri.Bos("cilt_tipi")
            ? "Cilt tipi: " + app.Goster("musteri", "cilt_tipi", musteri["cilt_tipi"])
            : null;
        // Null and empty lines, such as a missing phone or the withheld skin type, are filtered
        // out before the box is built. The "!" only silences the nullable warning on the filtered
        // array.
        b.Kutular([
            new KutuIcerigi("Müşteri", new[] { "**" + musteri?.Metin("ad_soyad") + "**", Tr.TelefonBicim(musteri?.MetinVeyaNull("telefon")), ozelVeri }.Where(x => !string.IsNullOrEmpty(x)).ToArray()!),
            new KutuIcerigi("Paket", ["**" + Sr.Ad(app, "paket_tanim", p["paket_tanim_id"], "ad") + "**", p.Metin("paket_no") + " · " + p.Tam("toplam_seans") + " seans · son kullanma " + Tr.TarihBicim(p["son_kullanma_tarihi"])])]);
        // Columns 3 and 4 (shots and energy) are passed as the special column list.
        BelgeServisi.TabloYaz(b, ["#", "Tarih", "Bölge", "Atış", "J/cm²", "Cihaz", "Uygulayan", "Müşteri imzası"], satirlar, [3, 4]);
        b.Not("Her seans sonrası müşteri, uygulamanın yapıldığını imzasıyla onaylar. Seans aralığı ve bakım önerilerine uyulması sonucu etkiler.");
    }

    /// <summary>
    /// <b>KVKK aydınlatma metni, açık rıza beyanı ve ticari elektronik ileti onayı</b> —
    /// ileti kanalları yalnız ticari ileti onayı varsa işaretli gösterilir.
    /// </summary>
    public static void KvkkOnam(BelgeYazici b, Kayit m, Uygulama app)
    {
        var firmaAdi = app.Ayar("firma_adi") ?? string.Empty;
        // The channel list is parsed from the record's stored value.
        var kanallar = Sr.Liste(m["ileti_kanallari"]);
        var ticari = m.Bool("ticari_ileti_onay");
        // A channel box is ticked only when the general commercial-message consent is on and the
        // channel is in the list. A listed channel without that consent is still printed unticked.
        bool Kanal(string k) => ticari && kanallar.Contains(k);

        // The disclosure text embeds the firm name and address. Both become empty when the
        // settings are missing, which leaves an empty bold marker and empty brackets.
        b.Kutu("Kişisel Verilerin Korunması Aydınlatma Metni",
        [
            "6698 sayılı Kişisel Verilerin Korunması Kanunu (KVKK) kapsamında veri sorumlusu sıfatıyla **" + firmaAdi + "** (" + (app.Ayar("firma_adres") ?? string.Empty) + ") olarak; kimlik (ad soyad, doğum tarihi), iletişim (telefon, e-posta), müşteri işlem (randevu, hizmet ve ödeme geçmişi, boya formülü gibi teknik hizmet bilgileri) verilerinizi; hizmetin sunulması, randevu ve hatırlatmaların yönetimi, ödeme ve faturalandırma, yasal yükümlülüklerin yerine getirilmesi amaçlarıyla, KVKK m.5/2 (c) sözleşmenin ifası, (ç) hukuki yükümlülük ve (f) meşru menfaat hukuki sebeplerine dayanarak işlemekteyiz.",
            "Verileriniz yalnız yasal yükümlülükler kapsamında yetkili kamu kurumlarına, mali müşavirimize ve e-Arşiv fatura için yetkili entegratöre aktarılabilir. KVKK m.11 uyarınca verilerinize ilişkin bilgi talep etme, düzeltme, silme ve itiraz haklarınızı işletmemize yazılı olarak başvurarak kullanabilirsiniz.",
        ]);
        // Each consent line's box mirrors one boolean on the customer record, so the printed form
        // shows what is already stored.
        b.Kutu("Açık rıza beyanı",
        [
            Kutucuk(m.Bool("kvkk_acik_riza")) + " Aydınlatma metnini okudum; doğum tarihi ve e-posta bilgilerimin doğum günü bildirimi ve iletişim amacıyla işlenmesine açık rıza veriyorum.",
            Kutucuk(m.Bool("ozel_veri_riza")) + " Alerji, hassasiyet, ilaç kullanımı ve cilt tipi gibi **sağlık niteliğindeki özel nitelikli kişisel verilerimin**, bana uygulanacak işlemlerin güvenli yapılması amacıyla işlenmesine açık rıza veriyorum.",
            Kutucuk(m.Bool("foto_riza")) + " Uygulama öncesi ve sonrası fotoğraflarımın yalnız hizmet takibi amacıyla çekilmesine ve saklanmasına açık rıza veriyorum (fotoğraflar reklam amacıyla kullanılmaz).",
        ]);
        b.Kutu("Ticari elektronik ileti onayı",
        [
            "6563 sayılı Kanun ve Ticari İletişim ve Ticari Elektronik İletiler Hakkında Yönetmelik kapsamında; kampanya, indirim, doğum günü ve paket yenileme bilgilendirmelerinin aşağıda işaretlediğim kanallardan tarafıma gönderilmesine onay veriyorum. Onayımı istediğim zaman ücretsiz olarak geri alabilirim.",
            Kutucuk(Kanal("whatsapp")) + " WhatsApp     " + Kutucuk(Kanal("sms")) + " SMS     " + Kutucuk(Kanal("eposta")) + " E-posta     " + Kutucuk(Kanal("arama")) + " Telefon araması",
            "Randevu onayı, hatırlatma ve sıra bildirimi gibi hizmete ilişkin bilgilendirme mesajları ticari ileti değildir ve bu onaydan bağımsız gönderilir.",
        ]);
        // The date row is today's date at print time, not a date stored on the record.
        b.TanimTablosu([
            ("Ad soyad", m.Metin("ad_soyad")),
            ("Telefon", Tr.TelefonBicim(m.MetinVeyaNull("telefon"))),
            ("Müşteri no", m.Metin("musteri_no")),
            ("Tarih", Tr.TarihBicim(Tr.Bugun()))], 1);
        // The second signer falls back to "Salon" when no firm name is set, and carries no
        // personal name.
        b.Imzalar(new Imza("Müşteri", m.Metin("ad_soyad")), new Imza(firmaAdi.Length > 0 ? firmaAdi : "Salon", null, "Yetkili"));
    }

    /// <summary><b>Uygulama öncesi sağlık beyanı ve bilgilendirme onamı</b>.</summary>
    public static void OnamFormu(BelgeYazici b, Kayit m, Uygulama app)
    {
        // Every box is printed empty for manual ticking. The non-breaking space keeps each box on
        // the same line as its label when the text wraps.
        b.Kutu("Uygulama",
        [
            "□\u00A0Lazer / IPL epilasyon     □\u00A0Saç boyası / röfle / kimyasal işlem     □\u00A0Keratin / perma",
            "□\u00A0Cilt bakımı     □\u00A0Diğer: ....................",
            "Bölge / işlem: ..............................................................................................",
        ]);
        b.Bolum("Sağlık beyanı");
        // Questions are numbered from 1 in list order, and each answer cell offers Evet and Hayır
        // boxes to tick by hand.
        BelgeServisi.TabloYaz(b, ["#", "Soru", "Yanıt"],
            OnamSorulari.Select((s, i) => Satir((i + 1).ToString(Inv), s, "□ Evet   □ Hayır")),
            [2]);
        // The stored allergy note is printed only with special-data consent and non-blank text.
        // Text made only of spaces counts as blank.
        if (m.Bool("ozel_veri_riza") && m.Metin("alerji_hassasiyet").Trim().Length > 0)
            b.Not("**Kayıtlı alerji / hassasiyet notu:** " + m.Metin("alerji_hassasiyet"));
        b.Kutu("Bilgilendirme",
        [
            "Uygulama sonrası geçici kızarıklık, hassasiyet, ödem, nadiren su toplama, renk değişikliği (hiper / hipopigmentasyon) ve kimyasal işlemlerde saç dokusunda değişiklik görülebileceği; sonucun kişiden kişiye değiştiği ve seans sayısının garanti edilemediği; uygulama öncesi yama testi önerildiği ve işlem sonrası güneşten korunma, sıcak ortamlardan kaçınma gibi önerilere uyulması gerektiği tarafıma anlatılmıştır.",
        ]);
        b.Paragraf("Yukarıdaki sorulara verdiğim yanıtların doğru olduğunu, sağlık durumumdaki değişiklikleri her seans öncesi bildireceğimi, bilgilendirildiğimi ve uygulamayı kendi isteğimle kabul ettiğimi beyan ederim.", Hiza.IkiYana);
        b.TanimTablosu([
            ("Ad soyad", m.Metin("ad_soyad")),
            ("Telefon", Tr.TelefonBicim(m.MetinVeyaNull("telefon"))),
            ("Tarih", Tr.TarihBicim(Tr.Bugun()))], 1);
        // The practitioner signature has no preset name; it is filled in by hand.
        b.Imzalar(new Imza("Müşteri", m.Metin("ad_soyad")), new Imza("Uygulayan uzman"));
    }

    /// <summary>
    /// <b>Müşteri hizmet geçmişi dökümü</b> — teknik hizmet kartları ve kapanmış adisyonlardaki
    /// son hizmetler; salon içi kullanım içindir.
    /// </summary>
    public static void HizmetGecmisi(BelgeYazici b, Kayit m, Uygulama app)
    {
        // Technical service cards for this customer, newest first, with 40 passed to Listele
        // alongside the sort order.
        var kartlar = app.Listele("hizmet_karti", new Kosul { ["musteri_id"] = m.Id }, "tarih DESC", 40)
            .Select(k =>
            {
                // Only the filled-in formula details are kept, joined with " · ". A card with just
                // a brand and a developer value prints "brand · Oksidan …". A card with nothing
                // filled prints an empty cell.
                var detay = string.Join(" · ", new[]
                {
                    Sr.DoluMu(k["boya_marka"]), Sr.DoluMu(k["renk_kodu"]),
                    k.Bos("oksidan") ? null : "Oksidan " + app.Goster("hizmet_karti", "oksidan", k["oksidan"]),
                    k.Bos("karisim_orani") ? null : "Karışım " + k.Metin("karisim_orani"),
                    k.Bos("bekleme_dk") ? null : k.Tam("bekleme_dk") + " dk",
                    k.Bos("kullanilan_gram") ? null : Tr.SayiKisa(k["kullanilan_gram"], 0) + " gr",
                    k.Bos("yama_testi_sonucu") ? null : "Yama testi: " + app.Goster("hizmet_karti", "yama_testi_sonucu", k["yama_testi_sonucu"]),
                }.Where(x => !string.IsNullOrEmpty(x)));
                // The result text is shortened to 90 characters through Tr.Kisalt so long notes do
                // not stretch the table.
                return Satir(Tr.TarihBicim(k["tarih"]), app.Goster("hizmet_karti", "tur", k["tur"]), detay,
                    Sr.Ad(app, "personel", k["personel_id"], "ad_soyad"), Tr.Kisalt(k.Metin("sonuc"), 90));
            }).ToList();
        // Raw SQL over lines of closed slips for this customer, limited to service and
        // package-session lines, so product and package-sale lines never appear. The 25 newest are
        // taken, and the placeholder is bound to the customer id.
        var adisyonlar = app.Db.Satirlar(
            "SELECT k.*, a.`tarih_saat` FROM `adisyon_kalem` k JOIN `adisyon` a ON a.`id` = k.`adisyon_id` "
            + "WHERE a.`musteri_id` = ? AND a.`durum` = 'kapandi' AND k.`kalem_turu` IN ('hizmet','paket_seansi') "
            + "ORDER BY a.`tarih_saat` DESC LIMIT 25", m.Id)
            .Select(k => Satir(Tr.TarihBicim(k["tarih_saat"]),
                Sr.Ad(app, "hizmet", k["hizmet_id"], "ad") + (k.Metin("kalem_turu") == "paket_seansi" ? " (paket)" : string.Empty),
                Sr.Ad(app, "personel", k["personel_id"], "ad_soyad"), Tr.ParaBicim(k["tutar"], "₺"))).ToList();

        // An empty preferred-staff name is shown as "—" in the customer box.
        var tercih = Sr.Ad(app, "personel", m["tercih_personel_id"], "ad_soyad");
        // The allergy text is only shown with special-data consent. Without consent, or with blank
        // text, the box says no allergy note is recorded, even if text is stored.
        var saglik = m.Bool("ozel_veri_riza") && m.Metin("alerji_hassasiyet").Trim().Length > 0
            ? "**Alerji / hassasiyet:** " + m.Metin("alerji_hassasiyet") : "Kayıtlı alerji notu yok";
        b.Kutular([
            new KutuIcerigi("Müşteri", ["**" + m.Metin("ad_soyad") + "** (" + m.Metin("musteri_no") + ")", Tr.TelefonBicim(m.MetinVeyaNull("telefon")), "Tercih: " + (tercih.Length > 0 ? tercih : "—")]),
            new KutuIcerigi("Özet", ["Ziyaret: " + m.Tam("ziyaret_sayisi") + " · son ziyaret " + Tr.TarihBicim(m["son_ziyaret_tarihi"]), saglik])]);

        b.Bolum("Renk formülü ve teknik kartlar");
        // Each section always prints its heading, then either its table or "Kayıt yok.". The cards
        // table passes null instead of a column list.
        if (kartlar.Count > 0)
            BelgeServisi.TabloYaz(b, ["Tarih", "Tür", "Formül / ayrıntı", "Uygulayan", "Sonuç"], kartlar, null);
        else
            b.Paragraf("Kayıt yok.");
        b.Bolum("Son hizmetler");
        if (adisyonlar.Count > 0)
            BelgeServisi.TabloYaz(b, ["Tarih", "Hizmet", "Uygulayan", "Tutar"], adisyonlar, [3]);
        else
            b.Paragraf("Kayıt yok.");
        b.Not("Bu döküm salon içi kullanım içindir; kişisel veriler KVKK kapsamında korunur.");
    }

    /// <summary><b>Gün sonu raporu</b> — beklenen nakit ile sayılan nakit ayrı satırlarda, aradaki fark ayrıca gösterilir.</summary>
    public static void GunSonu(BelgeYazici b, Kayit g, Uygulama app)
    {
        // Summary rebuilt for the record's date. It is used only for the category breakdown; the
        // cash figures below come from the stored report fields.
        var ozet = Sr.GunOzetiHesapla(app, g.Metin("tarih"));
        var yonSatirlari = new List<IReadOnlyList<string>>();
        // Income categories are listed before expense categories, each row labelled with its
        // direction.
        foreach (var yon in new[] { "giris", "cikis" })
            foreach (var (kategori, toplam) in ozet.Yon(yon))
                yonSatirlari.Add(Satir(yon == "giris" ? "Giriş" : "Çıkış", Sr.KasaKategoriAdi(kategori), Tr.ParaBicim(toplam, "₺")));

        b.TanimTablosu([
            ("Tarih", "**" + Tr.TarihUzun(g["tarih"]) + "**"),
            ("Durum", app.Goster("gun_sonu", "durum", g["durum"])),
            ("Adisyon / müşteri", g.Tam("adisyon_sayisi") + " / " + g.Tam("musteri_sayisi"))], 1);
        // Shows the stored cash reconciliation as-is, including the stored difference. Nothing
        // here is recomputed from the other rows.
        b.TanimTablosu([
            ("Açılış nakdi", Tr.ParaBicim(g["acilis_nakit"], "₺")),
            ("Nakit giriş", Tr.ParaBicim(g["nakit_tahsilat"], "₺")),
            ("Nakit çıkış", "− " + Tr.ParaBicim(g["nakit_gider"], "₺")),
            ("Beklenen nakit", "**" + Tr.ParaBicim(g["beklenen_nakit"], "₺") + "**"),
            ("Sayılan nakit", Tr.ParaBicim(g["sayilan_nakit"], "₺")),
            ("Fark", Tr.ParaBicim(g["fark"], "₺")),
            ("Bankaya yatan", Tr.ParaBicim(g["bankaya_yatan"], "₺")),
            ("Devreden nakit", "**" + Tr.ParaBicim(g["devreden_nakit"], "₺") + "**")], 2);
        b.TanimTablosu([
            ("Kart tahsilatı", Tr.ParaBicim(g["kart_tahsilat"], "₺")),
            ("Havale tahsilatı", Tr.ParaBicim(g["havale_tahsilat"], "₺")),
            ("Bahşiş", Tr.ParaBicim(g["bahsis_toplam"], "₺"))], 1);

        b.Bolum("Kategori dökümü");
        // With no movements in either direction the table is replaced by "Hareket yok.", while the
        // heading stays.
        if (yonSatirlari.Count > 0)
            BelgeServisi.TabloYaz(b, ["Yön", "Kategori", "Tutar"], yonSatirlari, [2]);
        else
            b.Paragraf("Hareket yok.");
        b.UzunMetin("Açıklama", g.MetinVeyaNull("aciklama"));
        // Closing and approving users are resolved from possibly empty ids, so either signature
        // can come out without a name.
        b.Imzalar(new Imza("Kapatan", app.KullaniciAdi(g.TamVeyaNull("kapatan"))), new Imza("Onaylayan", app.KullaniciAdi(g.TamVeyaNull("onaylayan"))));
    }

    /// <summary><b>Personel prim hakedişi</b> — günlük döküm KDV hariç tutar üzerinden, gün gün toplanır.</summary>
    public static void Hakedis(BelgeYazici b, Kayit h, Uygulama app)
    {
        var pers = Sr.Satir(app, "personel", h["personel_id"]);
        // Per-line commission results for this staff member over the stored period; they feed only
        // the daily breakdown.
        PrimSonucu ozet = Sr.PrimHesapla(app, h.Tam("personel_id"), h.Metin("donem_baslangic"), h.Metin("donem_bitis"));
        // Ordinal keys compare day strings exactly, and insertion order keeps days in the order
        // the lines arrive.
        var gunler = new OrderedDictionary<string, (long Satir, decimal Ciro, decimal Prim)>(System.StringComparer.Ordinal);
        foreach (var s in ozet.Satirlar)
        {
            // Keeps the first 10 characters, so a "yyyy-MM-dd HH:mm" value groups under its
            // "yyyy-MM-dd" part. Shorter strings are used whole as their own key.
            var gun = s.Tarih.Length >= 10 ? s.Tarih[..10] : s.Tarih;
            // A new day gets the default (0, 0, 0), so its first line starts the count at 1. Two
            // lines on one day with net amounts of 100 and 50 end as 2 lines with 150 turnover.
            var onceki = gunler.GetValueOrDefault(gun);
            gunler[gun] = (onceki.Satir + 1, onceki.Ciro + s.KdvHaric, onceki.Prim + s.Prim);
        }

        // The IBAN line is added only when the staff row exists and has an IBAN; empty entries are
        // then filtered out.
        var iban = pers?.MetinVeyaNull("iban");
        b.Kutular([
            new KutuIcerigi("Personel", new[] {
                "**" + pers?.Metin("ad_soyad") + "**", app.Goster("personel", "unvan", pers?["unvan"]),
                string.IsNullOrEmpty(iban) ? null : "IBAN: " + Sr.IbanGrupla(iban)}
                .Where(x => !string.IsNullOrEmpty(x)).ToArray()!),
            new KutuIcerigi("Dönem", [
                "**" + Tr.TarihBicim(h["donem_baslangic"]) + " – " + Tr.TarihBicim(h["donem_bitis"]) + "**",
                h.Metin("hakedis_no") + " · " + app.Goster("prim_hakedis", "durum", h["durum"]),
                "Müşteri: " + h.Tam("musteri_sayisi")])]);
        b.Kutular([
            new KutuIcerigi("Ciro (KDV hariç)", [
                "Hizmet cirosu: **" + Tr.ParaBicim(h["hizmet_cirosu"], "₺") + "**",
                "Ürün cirosu: **" + Tr.ParaBicim(h["urun_cirosu"], "₺") + "**",
                "Paket cirosu: **" + Tr.ParaBicim(h["paket_cirosu"], "₺") + "**"]),
            new KutuIcerigi("Primler", [
                "Hizmet primi: **" + Tr.ParaBicim(h["hizmet_primi"], "₺") + "**",
                "Ürün primi: **" + Tr.ParaBicim(h["urun_primi"], "₺") + "**",
                "Paket primi: **" + Tr.ParaBicim(h["paket_primi"], "₺") + "**",
                "Yardımcı (çırak) primi: **" + Tr.ParaBicim(h["yardimci_primi"], "₺") + "**"])]);
        // "Primler toplamı" is summed here from the four stored commission fields. "ÖDENECEK" is
        // printed from the stored field and is not derived from these rows.
        b.Toplamlar([
            ("Sabit maaş", Tr.ParaBicim(h["sabit_maas"], "₺")),
            ("Primler toplamı", Tr.ParaBicim(h.Ondalik("hizmet_primi") + h.Ondalik("urun_primi") + h.Ondalik("paket_primi") + h.Ondalik("yardimci_primi"), "₺")),
            ("Bahşiş", Tr.ParaBicim(h["bahsis_toplami"], "₺")),
            ("Ek ödeme", Tr.ParaBicim(h["ek_odeme"], "₺")),
            ("Avans kesintisi", "− " + Tr.ParaBicim(h["avans_kesinti"], "₺")),
            ("Diğer kesinti", "− " + Tr.ParaBicim(h["diger_kesinti"], "₺")),
            ("ÖDENECEK", Tr.ParaBicim(h["odenecek"], "₺"))]);
        b.Bolum("Günlük döküm");
        // The daily table lists days in first-seen order and passes the count, turnover and
        // commission columns as the special columns. With no lines the section says there were no
        // sales.
        if (gunler.Count > 0)
        {
            BelgeServisi.TabloYaz(b, ["Gün", "Satır", "Ciro (KDV hariç)", "Prim"],
                gunler.Select(kv => Satir(Tr.TarihBicim(kv.Key), kv.Value.Satir.ToString(Inv), Tr.ParaBicim(kv.Value.Ciro, "₺"), Tr.ParaBicim(kv.Value.Prim, "₺"))).ToList(),
                [1, 2, 3]);
        }
        else
            b.Paragraf("Dönemde satış yok.");
        b.UzunMetin("Açıklama", h.MetinVeyaNull("aciklama"));
        b.Not("Primler adisyon satırlarının KDV hariç tutarı üzerinden, personel kartındaki oranlarla hesaplanmıştır. Usta–çırak paylaşımlı satırlarda yardımcı payı ayrıca gösterilir.");
        var firmaAdi = app.Ayar("firma_adi") ?? string.Empty;
        // The employer signature carries the firm name, or no name when none is configured.
        b.Imzalar(new Imza("Personel", pers?.Metin("ad_soyad")), new Imza("İşveren", firmaAdi.Length > 0 ? firmaAdi : null));
    }

    /// <summary>Onam formundaki sağlık soruları.</summary>
    private static readonly string[] OnamSorulari =
    [
        "Gebelik ya da emzirme döneminde misiniz?",
        "Son 6 ay içinde akne ilacı (isotretinoin) ya da ışığa duyarlılık yapan ilaç / antibiyotik kullandınız mı?",
        "Epilepsi, kalp pili, şeker hastalığı, kan sulandırıcı kullanımı ya da bağışıklık sorunu var mı?",
        "Uygulama bölgesinde aktif sivilce, uçuk, yara, dövme ya da cilt hastalığı var mı?",
        "Son 2 haftada güneşlendiniz ya da bronzlaştırıcı kullandınız mı?",
        "Saç boyası, kimyasal ürün ya da kozmetiklere karşı bilinen alerjiniz var mı?",
        "Daha önce benzer bir uygulamada reaksiyon (kızarıklık, kabarma, leke) yaşadınız mı?",
    ];
}
