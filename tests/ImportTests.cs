/*
 * Runs the whole import of the sample file into a test base and checks the licence gate on the
 * file filter. The main test imports contractors, register documents, and cash and bank documents
 * in one run, then reads every result back. It then repeats the same import to show that nothing
 * is added twice and that each skipped item is logged.
 */
using System;
using System.Linq;
using PriveTec.ImportSubiekt._dodatek._impPage;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Kasa;
using Soneta.Types;
using Xunit;
using static PriveTec.ImportSubiekt.Tests.TestHost;

namespace PriveTec.ImportSubiekt.Tests
{
    /// <summary>Importing an EPP file, behind the licence gate at ImportujSubiektPlik.</summary>
    public class ImportTests
    {
        [Fact]
        public void LicenceRefusesTheFilterStart()
        {
            // The base has no licence, so asking the filter for a reader throws, and the message
            // says the licence is missing.
            var filtr = new FileImportFilterIS { Login = Baza() };
            var e = Assert.ThrowsAny<Exception>(() => filtr.CreateReader10());
            Assert.Contains("nie posiada licencji", e.Message);
        }

        [Fact]
        public void ImportsContractorsRegisterAndCashDocumentsOnce()
        {
            // The cash assignment and the bank matching are left as the settings page shows them: Ręcznie and WgNumeru.
            var login = Baza(("cbDokFS", true), ("cbDokFZ", true), ("optPrzypisanieBank", 2));
            // Creates a cash register KASA that keeps daily documents and a bank register BANK
            // with monthly reports. The account number parts are set so the bank document in the
            // file lands in BANK.
            var kasa = Rejestr<Kasa>(login, "KASA", TypDanychESP.Dokumenty, OkresRaportuESP.WgDnia);
            Rejestr<RachunekBankowyFirmy>(login, "BANK", TypDanychESP.Raporty, OkresRaportuESP.WgMiesiaca, b =>
            {
                b.Rachunek.Numer.CS = "12"; b.Rachunek.Numer.Kierunek = "1020"; b.Rachunek.Numer.NumerF = "34567890";
            });
            // The form maps the file's cash code KASA to the created register.
            Action<SubiektImportParams> formularz = p => { p.KasaSubiekt = "KASA"; p.KasaEnovaSource = kasa; };

            var log = Importuj(login, Plik("przyklad.epp"), out bool wynik, spt: true, zr: true, kas: true, ustaw: formularz);

            Assert.True(wynik);
            // The summary line counts the two contractors in the file.
            Assert.Contains(" ==> Kontrahenci:              2", log.Lines);
            using var s = login.CreateSession(false, false);
            var kowal = CRMModule.GetInstance(s).Kontrahenci.WgKodu["KOWAL"];
            Assert.Equal(("Jan Kowalski Handel", "PL1234563218", "Kraków"), (kowal.Nazwa, kowal.EuVAT, kowal.Adres.Miejscowosc));
            Assert.Equal("DE123456789", CRMModule.GetInstance(s).Kontrahenci.WgKodu["HURT"].EuVAT);

            var ewidencja = CoreModule.GetInstance(s).DokEwidencja.OfType<HandlowyEwidencja>().ToList();
            // FS 1/2025 becomes a sales register document under SPT, linked to the imported
            // contractor.
            var fs = Assert.IsType<SprzedazEwidencja>(ewidencja.Single(e => e.NumerDokumentu == "FS 1/2025"));
            Assert.Equal(("SPT", kowal, new Date(2025, 1, 15), new Date(2025, 1, 14)), (fs.Definicja.Symbol, fs.Podmiot, fs.DataDokumentu, fs.DataOperacji));
            var elementy = EwidencjaVatModule.GetInstance(s).EleEwidencjiVATT.Where(e => e.Dokument == fs).ToList();
            // Its two VAT lines become two elements, the first at 23%.
            Assert.Equal(new[] { new Currency(100m), new Currency(50m) }, elementy.Select(e => e.Netto));
            Assert.Equal(new Percent(0.23m), elementy[0].DefinicjaStawki.Stawka.Procent);
            var platnosc = fs.Platnosci.GetPrev();
            Assert.Equal(("Przelew", new Date(2025, 1, 29)), (platnosc.SposobZaplaty.Nazwa, platnosc.Termin));
            var fz = Assert.IsType<ZakupEwidencja>(ewidencja.Single(e => e.NumerDokumentu == "RE-77/2025"));
            Assert.Equal(("ZR", "Gotówka"), (fz.Definicja.Symbol, fz.Platnosci.GetPrev().SposobZaplaty.Nazwa));

            // The KP becomes a cash deposit numbered 1 in KASA, for 173.00 from KOWAL. The BW
            // becomes a bank payout in a BANK report, described by the document it pays.
            var kp = Assert.IsType<DokumentWplata>(Assert.Single(KasaModule.GetInstance(s).DokumentyKasowe));
            Assert.Equal((kasa.ID, 1, new Currency(173m), kowal), (kp.Kasa.ID, kp.Numer.Numer, kp.Zaplata.Kwota, kp.Zaplata.Podmiot));
            var bw = Assert.IsType<WyplataRaport>(Assert.Single(KasaModule.GetInstance(s).Zaplaty));
            Assert.Equal(("BANK", new Currency(61.5m), "Zapłata RE-77/2025"), (((RaportESP)bw.Raport).Kasa.Symbol, bw.Kwota, bw.Opis));

            // A second run over the same file must find everything already in place.
            var ponownie = Importuj(login, Plik("przyklad.epp"), out wynik, spt: true, zr: true, kas: true, ustaw: formularz);

            // Three contractors are the two from the file plus the one the base starts with. The
            // register, cash and payment counts stay as they were after the first run, and each
            // skipped item is logged.
            Assert.Equal(3, CRMModule.GetInstance(s).Kontrahenci.Count());
            Assert.Equal(2, CoreModule.GetInstance(s).DokEwidencja.Count());
            Assert.Single(KasaModule.GetInstance(s).DokumentyKasowe);
            Assert.Single(KasaModule.GetInstance(s).Zaplaty);
            Assert.Contains(ponownie.Lines, l => l.Contains("Został już zaimportowany"));
            Assert.Contains("W bazie znajduje się już dokument, o numerze z Subiekta: KP 1/2025.", ponownie.Lines);
            Assert.Contains("W bazie znajduje się już zapłata w raporcie: Zapłata RE-77/2025.", ponownie.Lines);
        }
    }
}
