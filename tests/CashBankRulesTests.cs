/*
 * Checks the cash and bank import from start to finish against the stub host. Each test builds its
 * own database with saved settings through Baza and adds cash or bank registers with Rejestr. It
 * then runs Importuj on a file of cash rows and opens a fresh session to read the documents,
 * reports and payments the run left behind. Manual assignment is driven by the ustaw callback,
 * which sets KasaSubiekt and KasaEnovaSource on the import parameters; the other tests leave those
 * unset and rely on the saved assignment settings.
 */
using System.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Core;
using Soneta.Kasa;
using Soneta.Types;
using Xunit;
using static PriveTec.ImportSubiekt.Tests.TestHost;

namespace PriveTec.ImportSubiekt.Tests
{
    /// <summary>The rules of the cash and bank import: register assignment, data types, report periods.</summary>
    public class CashBankRulesTests
    {
        /// <summary>
        /// Puts the given rows into one file together with a single contractor, A, named Firma A. A
        /// row for B has no contractor in the file, which is why its document below carries
        /// Incydentalny.
        /// </summary>
        static NamedStream Kasowe(params string[] naglowki) => Plik(naglowki.Select(n => (n, new string[0])), Kontrahent("A", "Firma A"));

        [Fact]
        public void ManualAssignmentTakesTheChosenSourceRegister()
        {
            // The cash assignment is left as the settings page shows it, Ręcznie; the bank one is saved as Brak.
            var login = Baza(("optPrzypisanieBank", 0));
            var kasa = Rejestr<Kasa>(login, "KASA", TypDanychESP.Dokumenty, OkresRaportuESP.WgDnia);
            // Only the first and third rows name KASA, the KasaSubiekt value below. The second
            // row's INNA register is left out, which is why two documents are expected and not
            // three.
            var plik = Kasowe(Kasowy("KP", 1, "A", "20250115143000", "100.00", "Wpłata", "KASA", "Kasa główna"),
                Kasowy("KP", 2, "A", "20250115000000", "50.00", "Inna kasa", "INNA", "Inna kasa"),
                Kasowy("KW", 3, "B", "20250115000000", "20.00", "", "KASA", "Kasa główna"));

            var log = Importuj(login, plik, out _, kas: true, ustaw: p => { p.KasaSubiekt = "KASA"; p.KasaEnovaSource = kasa; });

            using var s = login.CreateSession(false, false);
            var dokumenty = KasaModule.GetInstance(s).DokumentyKasowe.ToList();
            Assert.Equal(new[] { (typeof(DokumentWplata), 1, "Firma A"), (typeof(DokumentWyplata), 3, "Incydentalny") }, dokumenty.Select(d => (d.GetType(), d.Numer.Numer, d.Zaplata.Podmiot.Nazwa)));
            // The third row's empty description becomes Brak opisu. Both rows fall on 2025-01-15
            // and the register reports daily, so a single report holds them; the 14:30 time on the
            // first row does not start another.
            Assert.Equal(("Brak opisu", 1), (dokumenty[1].Zaplata.Opis, KasaModule.GetInstance(s).RaportyESP.Count()));
            // With the bank assignment saved as Brak, the log asks for an assignment while the
            // cash documents are still written.
            Assert.Contains("Należy ustawić przypisanie ewidencji w konfiguracji: ręczne lub automatyczne.", log.Lines);

            // Setting KasaSubiekt without KasaEnovaSource leaves the chosen cash register empty,
            // and the run logs this error instead of importing.
            var bezRejestru = Importuj(login, plik, out _, kas: true, ustaw: p => p.KasaSubiekt = "KASA");
            Assert.Contains("Błędne kasy w parametrach importu.", bezRejestru.Lines);
        }

        [Fact]
        public void AFailedCashStepIsRolledBackAndFailsTheRun()
        {
            var login = Baza();
            var kasa = Rejestr<Kasa>(login, "KASA", TypDanychESP.Dokumenty, OkresRaportuESP.WgDnia);
            // The second row's month is 13, so its date cannot be read, while the first row is
            // valid on its own.
            var plik = Kasowe(Kasowy("KP", 1, "A", "20250115000000", "100.00", "Wpłata", "KASA", "Kasa"), Kasowy("KP", 2, "A", "20251315000000", "50.00", "Zła data", "KASA", "Kasa"));

            var log = Importuj(login, plik, out bool wynik, kas: true, ustaw: p => { p.KasaSubiekt = "KASA"; p.KasaEnovaSource = kasa; });

            Assert.False(wynik);
            // The count is 0 and no document survives, even though the first row was valid,
            // because the failure undoes the whole cash step.
            Assert.Contains(" ==> Dokumenty Kasowo Bankowe: 0", log.Lines);
            using var s = login.CreateSession(false, false);
            Assert.Empty(KasaModule.GetInstance(s).DokumentyKasowe);
        }

        [Theory]
        [InlineData(null)]
        [InlineData(2)]
        [InlineData(3)]
        public void AutomaticCashAssignmentFindsTheRegister(int? dopasowanie)
        {
            // Not saved, the matching is WgSymbolu as the settings page shows it.
            var login = Baza(("optPrzypisanieKas", 2), ("optDopasowanieKasCecha", "KOD"));
            if (dopasowanie != null)
                Ustaw(login, "optDopasowanieKas", dopasowanie.Value);
            Rejestr<Kasa>(login, "INNA", TypDanychESP.Dokumenty, OkresRaportuESP.WgDnia, k => { k.Nazwa = "Inna kasa"; k.Features["KOD"] = "INNA"; });
            // The row names KASA and Kasa główna, and this register agrees with it on symbol, name
            // and the KOD feature, while INNA agrees on none. So whichever matching the theory
            // picks, only this register fits.
            var kasa = Rejestr<Kasa>(login, "KASA", TypDanychESP.Dokumenty, OkresRaportuESP.WgDnia, k => { k.Nazwa = "Kasa główna"; k.Features["KOD"] = "KASA"; });
            // Registers KOD as a feature of EwidencjeSP, so the feature lookup can find it.
            // Without this step the run would end like the missing-feature test below.
            using (var s = login.CreateSession(false, false))
                KasaModule.GetInstance(s).EwidencjeSP.FeatureDefinitions.Add("KOD");

            Importuj(login, Kasowe(Kasowy("KP", 1, "A", "20250115000000", "100.00", "Wpłata", "KASA", "Kasa główna")), out _, kas: true);

            using var s2 = login.CreateSession(false, false);
            Assert.Same(kasa, Assert.Single(KasaModule.GetInstance(s2).DokumentyKasowe).Kasa);
        }

        [Fact]
        public void AutomaticAssignmentByAMissingFeatureIsLogged()
        {
            // The feature named BRAK is never registered, so the feature matching has nothing to
            // look up. The run logs the name and writes no document.
            var login = Baza(("optPrzypisanieKas", 2), ("optDopasowanieKas", 3), ("optDopasowanieKasCecha", "BRAK"));
            Rejestr<Kasa>(login, "KASA", TypDanychESP.Dokumenty, OkresRaportuESP.WgDnia);

            var log = Importuj(login, Kasowe(Kasowy("KP", 1, "A", "20250115000000", "100.00", "Wpłata", "KASA", "Kasa główna")), out _, kas: true);

            Assert.Contains("Cecha o nazwie: BRAK nie została znaleziona w tabeli EwidencjeSP.", log.Lines);
            using var s = login.CreateSession(false, false);
            Assert.Empty(KasaModule.GetInstance(s).DokumentyKasowe);
        }

        [Fact]
        public void AutomaticBankAssignmentByBankNameWritesMonthlyReportPayments()
        {
            var login = Baza(("optPrzypisanieBank", 2), ("optDopasowanieBank", 2));
            Rejestr<RachunekBankowyFirmy>(login, "INNY", TypDanychESP.Raporty, OkresRaportuESP.WgMiesiaca, b => b.Rachunek.Bank.Nazwa = "Inny Bank");
            // Both registers are bank accounts with Raporty data and monthly reports, and only
            // their bank names differ. The row's Bank Testowy is what picks this one.
            var bank = Rejestr<RachunekBankowyFirmy>(login, "BANK", TypDanychESP.Raporty, OkresRaportuESP.WgMiesiaca, b => b.Rachunek.Bank.Nazwa = "Bank Testowy");

            // An account number without a space does not stop the matching by bank name.
            Importuj(login, Kasowe(Kasowy("BP", 7, "A", "20250120000000", "99.99", "Przelew", "Bank Testowy", "12102034567890")), out _, kas: true);

            using var s = login.CreateSession(false, false);
            var wplata = Assert.IsType<WplataRaport>(Assert.Single(KasaModule.GetInstance(s).Zaplaty));
            var raport = (RaportESP)wplata.Raport;
            // The row date 2025-01-20 gives the month of its report: the first day is 2025-01-01,
            // adding one month gives 2025-02-01, and going back one day gives 2025-01-31.
            Assert.Equal((bank.ID, new Date(2025, 1, 1), new Date(2025, 1, 31)), (raport.Kasa.ID, raport.Okres.From, raport.Okres.To));
            // The text 99.99 becomes a Currency of 99.99 and the 00:00 time is dropped. A payment
            // in a Raporty register keeps no document number, unlike the Ewidencje payments below,
            // which get 1 and 2.
            Assert.Equal((new Currency(99.99m), new Date(2025, 1, 20), (string)null), (wplata.Kwota, wplata.DataDokumentu, wplata.NumerDokumentu));
        }

        [Fact]
        public void ReportsFollowTheRegisterPeriodAndDataType()
        {
            var plik = Kasowe(Kasowy("KP", 1, "A", "20250115000000", "100.00", "Pierwsza", "KASA", "Kasa"),
                Kasowy("KP", 2, "A", "20250117153000", "50.00", "", "KASA", "Kasa"));
            var tygodniowa = Baza(("optPrzypisanieKas", 1));
            var ewidencje = Rejestr<Kasa>(tygodniowa, "KASA", TypDanychESP.Ewidencje, OkresRaportuESP.WgTygodnia);
            var dzienna = Baza(("optPrzypisanieKas", 1));
            var raporty = Rejestr<Kasa>(dzienna, "KASA", TypDanychESP.Raporty, OkresRaportuESP.WgDnia);

            // Imported twice: a payment with an empty description is found again under "Brak opisu".
            for (int i = 0; i < 2; i++)
            {
                Importuj(tygodniowa, plik, out _, kas: true, ustaw: p => { p.KasaSubiekt = "KASA"; p.KasaEnovaSource = ewidencje; });
                Importuj(dzienna, plik, out _, kas: true, ustaw: p => { p.KasaSubiekt = "KASA"; p.KasaEnovaSource = raporty; });
            }

            using (var s = tygodniowa.CreateSession(false, false))
            {
                // Both rows, 2025-01-15 and 2025-01-17, fall in one week. The 15th is a Wednesday,
                // so the week runs from Monday 13 to Sunday 19, and a single register-type report
                // is made for it.
                var raport = Assert.IsType<RaportKasowyEwidencja>(Assert.Single(CoreModule.GetInstance(s).DokEwidencja));
                // The report is dated at the week's first day, while its receipt date and its
                // number both come from the week's last day.
                Assert.Equal((new Date(2025, 1, 13), new Date(2025, 1, 19), "Raport 2025-01-19"), (raport.DataEwidencji, raport.DataWplywu, raport.NumerDokumentu));
                Assert.All(KasaModule.GetInstance(s).Zaplaty, z => Assert.Same(raport, Assert.IsType<WplataEwidencja>(z).Raport));
                // Two payments remain after two runs, numbered by their rows, so the second run
                // added nothing.
                Assert.Equal(new[] { "1", "2" }, KasaModule.GetInstance(s).Zaplaty.Select(z => z.NumerDokumentu));
            }
            using (var s = dzienna.CreateSession(false, false))
            {
                // The daily register gets one report per day, the 15th and the 17th, and the 15:30
                // time on the second row does not shift it.
                Assert.Equal(new[] { new Date(2025, 1, 15), new Date(2025, 1, 17) }, KasaModule.GetInstance(s).RaportyESP.Select(r => r.Okres.From));
                Assert.Equal(new[] { "1", "2" }, KasaModule.GetInstance(s).Zaplaty.Select(z => z.NumerDokumentu));
            }
        }
    }
}
