/*
 * Checks how the contractor import turns source records into host contractors. It covers which
 * code a new row gets under each code method, which lookup order finds an existing row, how NIP
 * and address are normalized, and how broken contractor lines in a file are joined. Settings are
 * written into a test base built by Baza and changed between steps with Ustaw, so each step sees
 * the settings and rows left by the steps before it. Every creation and lookup opens its own
 * session.
 */
using System.Linq;
using PriveTec.ImportSubiekt._config.model;
using PriveTec.ImportSubiekt._dodatek.model.enova;
using PriveTec.ImportSubiekt._dodatek.model.subiekt;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.CRM;
using Xunit;
using static PriveTec.ImportSubiekt.Tests.TestHost;

namespace PriveTec.ImportSubiekt.Tests
{
    /// <summary>The rules the contractor import rests on: code methods, identification orders, NIP.</summary>
    public class ContractorRulesTests
    {
        /// <summary>
        /// Creates one contractor through the factory in a fresh session, reading the import
        /// settings from that same session. The counter is local and the log defaults to a
        /// throwaway one, so callers see only the returned row and, when they pass one, the log.
        /// </summary>
        static Kontrahent Utworz(Login login, KontrahentSub k, Log log = null)
        {
            using var s = login.CreateSession(false, false);
            int licznik = 0;
            return new FactoryKontrahent().Create(s, k, new UstawieniaConfigEnova(s), ref licznik, log ?? new Log("t"));
        }

        [Fact]
        public void CodeMethodsGiveTheContractorCode()
        {
            // Cut mode keeps the first 20 characters, so the 24-character code becomes
            // ABCDEFGHIJKLMNOPQRST. The second, 22-character code cuts to that same code, which is
            // now taken, so it falls back to the host number 1.
            var login = Baza(("opcjaTworzeniaKoduKontrahenta", "PlikSubiektCiete"));
            Assert.Equal("ABCDEFGHIJKLMNOPQRST", Utworz(login, new KontrahentSub { Kod = "ABCDEFGHIJKLMNOPQRSTUVWX", NazwaPelna = "Długa", NIPKontrahenta = "" }).Kod);
            Assert.Equal("1", Utworz(login, new KontrahentSub { Kod = "ABCDEFGHIJKLMNOPQRSTYZ", NazwaPelna = "Druga długa", NIPKontrahenta = "" }).Kod);

            Ustaw(login, "opcjaTworzeniaKoduKontrahenta", "PlikSubiektSuffix");
            Ustaw(login, "opcjaSufixKodKontrahenta_conf", "SUB");
            // Suffix mode appends the configured suffix: A plus SUB gives ASUB.
            var alfa = Utworz(login, new KontrahentSub { Kod = "A", NazwaPelna = "Alfa", NIPKontrahenta = "" });
            Assert.Equal("ASUB", alfa.Kod);
            Ustaw(login, "opcjaIdentyfikacjaKontrahenta", "Kod");
            // With identification by code, the same source code A finds the row created as ASUB
            // instead of making a second one.
            Assert.Same(alfa, Utworz(login, new KontrahentSub { Kod = "A", NazwaPelna = "Alfa", NIPKontrahenta = "" }));

            Ustaw(login, "opcjaTworzeniaKoduKontrahenta", "PlikNIP");
            // NIP mode builds the code from the NIP digits alone: the dashes are dropped and the
            // PL prefix is not added.
            Assert.Equal("1234563218", Utworz(login, new KontrahentSub { Kod = "C", NazwaPelna = "Gamma", NIPKontrahenta = "123-456-32-18", PrefiksPanstwaUEKontrahenta = "PL" }).Kod);

            Ustaw(login, "opcjaTworzeniaKoduKontrahenta", "DomyslnyEnova");
            // Host numbering gives 2 because 1 is already held by the contractor made in cut mode
            // above.
            Assert.Equal("2", Utworz(login, new KontrahentSub { Kod = "D", NazwaPelna = "Delta", NIPKontrahenta = "" }).Kod);
        }

        [Fact]
        public void IdentificationOrdersFindTheExistingContractor()
        {
            var login = Baza();
            Kontrahent alfa;
            using (var s = login.CreateSession(false, false))
                CRMModule.GetInstance(s).Kontrahenci.AddRow(alfa = new Kontrahent { Kod = "ALFA", Nazwa = "Alfa SA", EuVAT = "PL1234563218" });
            var poKodzie = new KontrahentSub { Kod = "ALFA", NazwaPelna = "Inna", NIPKontrahenta = "999" };
            var poNip = new KontrahentSub { Kod = "X", NazwaPelna = "Inna", NIPKontrahenta = "123-456-32-18", PrefiksPanstwaUEKontrahenta = "PL" };
            var poNazwie = new KontrahentSub { Kod = "X", NazwaPelna = "Alfa SA", NIPKontrahenta = "" };

            // Writes the lookup order into the settings and only then opens a new session, so each
            // call runs with the order given. With the false argument, a miss returns null.
            Kontrahent Znajdz(string metoda, KontrahentSub k)
            {
                Ustaw(login, "opcjaIdentyfikacjaKontrahenta", metoda);
                using var s = login.CreateSession(false, false);
                return Utils.GetKontrahent(s, false, k, new UstawieniaConfigEnova(s));
            }

            // Each order finds the row through a key it allows and misses when only another key
            // would match. Orders with several keys fall through to the next key after a miss, and
            // NipKod with no NIP set still reaches the code.
            Assert.Same(alfa, Znajdz("Kod", poKodzie));
            Assert.Null(Znajdz("Kod", poNip));
            Assert.Same(alfa, Znajdz("Nip", poNip));
            Assert.Null(Znajdz("Nip", poNazwie));
            Assert.Same(alfa, Znajdz("NipNazwa", poNazwie));
            Assert.Same(alfa, Znajdz("KodNip", poNip));
            Assert.Same(alfa, Znajdz("NipKodNazwa", poKodzie));
            Assert.Same(alfa, Znajdz("NipKod", new KontrahentSub { Kod = "ALFA", NazwaPelna = "Inna" }));

            // Blocking the row and switching on ZablokowaniKontrahenci hides it from the NIP
            // lookup that found it above.
            alfa.Blokada = true;
            Ustaw(login, "ZablokowaniKontrahenci", true);
            Assert.Null(Znajdz("Nip", poNip));
            // With the second argument true, the same miss yields the module's incidental
            // contractor instead of null.
            using (var s = login.CreateSession(false, false))
                Assert.Same(CRMModule.GetInstance(s).Kontrahenci.Incydentalny, Utils.GetKontrahent(s, true, poNip, new UstawieniaConfigEnova(s)));
        }

        [Fact]
        public void NipGetsItsCountryPrefixAndAddressIsCut()
        {
            var login = Baza();
            // The NIP keeps only its digits and takes the EU prefix from the record. For DE the
            // letters already in the source NIP are dropped, giving DE123456789, and with no
            // prefix the value stays 555.
            Assert.Equal("PL1234563218", Utworz(login, new KontrahentSub { Kod = "A", NazwaPelna = "A", NIPKontrahenta = "123-456-32-18", PrefiksPanstwaUEKontrahenta = "PL" }).EuVAT);
            Assert.Equal("DE123456789", Utworz(login, new KontrahentSub { Kod = "B", NazwaPelna = "B", NIPKontrahenta = "PLDE 123.456.789", PrefiksPanstwaUEKontrahenta = "DE" }).EuVAT);
            Assert.Equal("555", Utworz(login, new KontrahentSub { Kod = "C", NazwaPelna = "C", NIPKontrahenta = "555" }).EuVAT);

            // With StandardNIPKontrahenci on, the prefix is left off: PL 765-432-10-98 becomes
            // 7654321098.
            Ustaw(login, "StandardNIPKontrahenci", true);
            var log = new Log("t");
            var d = Utworz(login, new KontrahentSub { Kod = "D", NazwaPelna = "D", NIPKontrahenta = "PL 765-432-10-98", PrefiksPanstwaUEKontrahenta = "PL", Miasto = "Miejscowość o nazwie dłuższej niż limit" }, log);
            Assert.Equal("7654321098", d.EuVAT);
            // The city is cut to its first 26 characters, and the cut is logged together with the
            // contractor code.
            Assert.Equal("Miejscowość o nazwie dłużs", d.Adres.Miejscowosc);
            Assert.Contains("Błąd Miejscowosc. Kod : D", log.Lines);

            // A doubled PL prefix is reduced to one; two different prefixes are left as they are.
            Assert.Equal("PL123", FactoryKontrahent.PoprawPodwojnyKrajNIP("PLPL123"));
            Assert.Equal("PLXX123", FactoryKontrahent.PoprawPodwojnyKrajNIP("PLXX123"));
        }

        [Fact]
        public void ContractorRecordsAreJoinedUntilComplete()
        {
            // Splitting one record just before its city field makes a record broken over two file
            // lines, which the reader must join before parsing.
            string rekord = Kontrahent("KOWAL", "Jan Kowalski", "123-456-32-18");
            int podzial = rekord.IndexOf("\"Kraków\"");
            var linie = new[] { "[NAGLOWEK]", "\"KONTRAHENCI\"", "", "[ZAWARTOSC]", rekord.Substring(0, podzial), rekord.Substring(podzial), Kontrahent("HURT", "Hurt GmbH", "DE123456789", "DE", "Niemcy"), "" };

            var kontrahenci = _dodatek._impPage.ImportSubiektCodeIS.WczytajKontrahentow(linie.ToList(), new Log("t"));

            // Two records come out, not three, and the joined one keeps its city, NIP and prefix.
            // The second shows that country name and prefix are read from their own fields.
            Assert.Equal(new[] { "KOWAL", "HURT" }, kontrahenci.Select(k => k.Kod));
            Assert.Equal(("Kraków", "123-456-32-18", "PL"), (kontrahenci[0].Miasto, kontrahenci[0].NIPKontrahenta, kontrahenci[0].PrefiksPanstwaUEKontrahenta));
            Assert.Equal(("Hurt GmbH", "Niemcy", "DE"), (kontrahenci[1].NazwaPelna, kontrahenci[1].PanstwoKontrahenta, kontrahenci[1].PrefiksPanstwaUEKontrahenta));
            // A short record on the last line is read as it is, and the others stay.
            var zKrotkim = _dodatek._impPage.ImportSubiektCodeIS.WczytajKontrahentow(linie.SkipLast(1).Append("3,\"KROTKI\"").ToList(), new Log("t"));
            // The short record that replaces the closing empty line has no code field, so its Kod
            // is null.
            Assert.Equal(new[] { "KOWAL", "HURT", null }, zKrotkim.Select(k => k.Kod));
        }
    }
}
