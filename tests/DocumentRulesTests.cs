/*
 * Checks the rules for importing register documents: which document types are taken, how a file is
 * read into document blocks and lines, and how each document gets its dates, VAT rates and kinds,
 * payment and definition. Most tests build a base with Baza settings and write an EPP file from
 * header, VAT-line and item-line helpers. They then run Importuj, where the spt flag brings in FS
 * and the zr flag brings in FZ, and read the results back through Ewidencja and Elementy, each in
 * its own session. Some tests call the reader and DokEwidencjiSub directly to check parsing
 * without an import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriveTec.ImportSubiekt._config.Ewidencja.Mapowanie;
using PriveTec.ImportSubiekt._config.Ewidencja.Zaawansowane;
using PriveTec.ImportSubiekt._config.model;
using PriveTec.ImportSubiekt._dodatek._impPage;
using PriveTec.ImportSubiekt._dodatek.model.subiekt;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Kasa;
using Soneta.Types;
using Xunit;
using static PriveTec.ImportSubiekt._config.SubiektEnumConfig;
using static PriveTec.ImportSubiekt.Tests.TestHost;

namespace PriveTec.ImportSubiekt.Tests
{
    /// <summary>The rules the register-document import rests on.</summary>
    public class DocumentRulesTests
    {
        /// <summary>
        /// One 23% VAT line whose values add up (100 + 23 = 123), shared by the tests that need a
        /// document with a consistent line.
        /// </summary>
        static readonly string[] vat23 = { Vat("23", "100.0000", "23.0000", "123.0000") };

        /// <summary>
        /// Lists the trade register documents in a new session; ToList materializes them before the
        /// session is disposed.
        /// </summary>
        static List<HandlowyEwidencja> Ewidencja(Login login)
        {
            using var s = login.CreateSession(false, false);
            return CoreModule.GetInstance(s).DokEwidencja.OfType<HandlowyEwidencja>().ToList();
        }

        /// <summary>
        /// Lists the VAT register elements whose document is e, read in a new session.
        /// </summary>
        static List<ElemEwidencjiVAT> Elementy(Login login, HandlowyEwidencja e)
        {
            using var s = login.CreateSession(false, false);
            return EwidencjaVatModule.GetInstance(s).EleEwidencjiVATT.Where(el => el.Dokument == e).ToList();
        }

        /// <summary>
        /// Adds each row to the table for its type: document definitions, countries or payment
        /// methods. A row of any other type is skipped without notice.
        /// </summary>
        static void Dodaj(Login login, params Row[] wiersze)
        {
            using var s = login.CreateSession(false, false);
            foreach (var w in wiersze)
                switch (w)
                {
                    case DefinicjaDokumentu d: CoreModule.GetInstance(s).DefDokumentow.AddRow(d); break;
                    case KrajTbl k: CoreModule.GetInstance(s).KrajeTbl.AddRow(k); break;
                    case SposobZaplaty z: KasaModule.GetInstance(s).SposobyZaplaty.AddRow(z); break;
                }
        }

        [Fact]
        public void MissingDefinitionOfASwitchedOnTypeStopsTheRun()
        {
            // FS is switched on with the definition symbol XX, which no definition in the base
            // has.
            var login = Baza(("cbDokFS", true), ("defSPTDokFS_conf", "XX"));

            var log = Importuj(login, Plik("przyklad.epp"), out bool wynik, spt: true);

            // The run fails with exactly one log line. The base still holds only the single
            // contractor it started with, so the file's contractors are not added once a
            // definition is missing.
            Assert.False(wynik);
            Assert.Equal(new[] { "Nieznaleziona definicja dokumentu o symbolu: XX" }, log.Lines);
            using var s = login.CreateSession(false, false);
            Assert.Single(CRMModule.GetInstance(s).Kontrahenci);
        }

        [Fact]
        public void EncodingIsChosenByTheInfoRecord()
        {
            var rekord = Kontrahent("LODZ", "Łódź Żółw");
            // The same record is written in code page 852 with an INFO line saying so, and in 1250
            // with no INFO section. Reading either file must give back its Polish letters, which
            // the two pages encode differently.
            var ibm852 = Epp(new[] { "[INFO]", Info("852"), "", "[ZAWARTOSC]", rekord }, 852);
            var bezInfo = Epp(new[] { "[ZAWARTOSC]", rekord }, 1250);

            Assert.Contains(rekord, ImportSubiektCodeIS.PobierzLiniePliku(new Log("t"), ibm852));
            Assert.Contains(rekord, ImportSubiektCodeIS.PobierzLiniePliku(new Log("t"), bezInfo));
            // PobierzInfo on lines without an INFO section still returns an object, with no code
            // page set in it.
            Assert.Equal("", ImportSubiektCodeIS.PobierzInfo(new Log("t"), new List<string> { "[NAGLOWEK]" }).StronaKodowaZapisu);
        }

        [Fact]
        public void DocumentsAreTakenByTypeSettingAndOption()
        {
            var login = Baza(("cbDokFS", true), ("cbDokFZ", true));
            var plik = Plik(new[] { (Naglowek("FS", "FS 1", "A"), vat23), (Naglowek("FZ", "FZ 1", "A"), vat23), (Naglowek("KFS", "KFS 1", "A"), vat23) }, Kontrahent("A", "Firma A"));

            // A run with only the spt flag brings in FS 1 and skips FZ 1 even though FZ is
            // switched on. KFS 1 is never taken because its type is off.
            Importuj(login, plik, out _, spt: true);
            Assert.Equal(new[] { "FS 1" }, Ewidencja(login).Select(e => e.NumerDokumentu));

            // A second run of the same file with the zr flag adds FZ 1 without duplicating FS 1.
            Importuj(login, plik, out _, zr: true);
            Assert.Equal(new[] { "FS 1", "FZ 1" }, Ewidencja(login).Select(e => e.NumerDokumentu));
        }

        [Fact]
        public void DocumentBlocksAreFoundAfterTheContractorsAndBrokenLinesJoined()
        {
            // The file has INFO and contractor sections before the document, and the document's
            // first VAT line breaks inside a quoted remark, so uwaga and dalej must be joined into
            // one line before it is split.
            var linie = new List<string> { "[INFO]", Info(), "", "[NAGLOWEK]", "\"KONTRAHENCI\"", "", "[ZAWARTOSC]", Kontrahent("A", "Firma A"), "",
                "[NAGLOWEK]", Naglowek("FS", "FS 1", "A"), "", "[ZAWARTOSC]", "\"23\",23.0000,100.0000,23.0000,123.0000,\"uwaga", "dalej\"", Vat("8", "10.0000", "0.8000", "10.8000") };

            // The reader skips past the contractors to the first document header and groups the
            // following lines under it.
            var dokumenty = ImportSubiektCodeIS.WczytajDokumentyEwidencja(linie, null, new Info(""), new Log("t"), MetodaImportuEwidencji.Domyslna);

            var fs = Assert.Single(dokumenty);
            Assert.Equal(("FS", "A"), (fs.TypDokumentu, fs.KodIdentyfikacyjnyKontrahenta));
            // Two VAT lines, not three, show that the broken line was joined.
            Assert.Equal(new[] { ("23", "123.0000"), ("8", "10.8000") }, fs.GetPozycje.Select(p => (p.VatTekst, p.WartoscBrutto)));

            // A file without contractors is read to its last line with no error.
            var log = new Log("t");
            // Skip(9) drops the INFO and contractor sections, so the list starts at the document
            // header.
            Assert.Single(ImportSubiektCodeIS.WczytajDokumentyEwidencja(linie.Skip(9).ToList(), null, new Info(""), log, MetodaImportuEwidencji.Domyslna));
            Assert.Empty(log.Lines);
        }

        [Fact]
        public void ItemLinesBrokenAcrossRowsAreJoined()
        {
            // The first item line ends inside a quoted description, and the next row closes it.
            var wiersze = new List<string>
            {
                "1,1,\"T1\",0,0,0,0.0000,\"szt.\",2.0000,2.0000,0.0000,10.0000,12.3000,23.0000,20.0000,4.6000,24.6000,0.0000,\"opis",
                "dalszy\",\"\"",
                Pozycja(2, "2", "U1", "1.0000", "50.0000", "23.0000", "50.0000", "11.5000", "61.5000")
            };

            // With SubiektDoSubiekt the block is read as item lines: the broken row is joined,
            // giving two items and no VAT lines.
            var dok = new DokEwidencjiSub(Naglowek("FS", "FS 1", "A"), wiersze, MetodaImportuEwidencji.SubiektDoSubiekt);

            Assert.Equal(new[] { ("T1", "24.6000"), ("U1", "61.5000") }, dok.GetPozycjeSub.Select(p => (p.KodIdentyfikacyjny, p.WartoscBrutto)));
            Assert.Empty(dok.GetPozycje);
            // Domyslna reads the same rows as VAT lines and makes one per row, three in all.
            // DokEwidencjiSub does not join broken rows in that mode; the file reader does, as the
            // previous test shows.
            Assert.Equal(3, new DokEwidencjiSub(Naglowek("FS", "FS 1", "A"), wiersze, MetodaImportuEwidencji.Domyslna).GetPozycje.Count);
            // Cutting the first five characters off the header leaves a header that does not
            // parse: no type and no items.
            var bezPola = new DokEwidencjiSub(Naglowek("FS", "FS 1", "A").Substring(5), wiersze, MetodaImportuEwidencji.SubiektDoSubiekt);
            Assert.Null(bezPola.TypDokumentu);
            Assert.Empty(bezPola.GetPozycjeSub);
        }

        [Fact]
        public void EntryDatesFollowTheSettings()
        {
            // Times after noon: EPP dates use a 24-hour clock.
            var plik = Plik(new[] { (Naglowek("FS", "FS 1", "A", (21, "20250115153000"), (22, "20250114230000"), (23, "")), vat23) }, Kontrahent("A", "Firma A"));
            // The header carries a later and an earlier day. With DataOperacjiSubiekt 0 the
            // operation date takes the later one, with DataWplywuSubiekt 1 the receipt date takes
            // the earlier one, and the register date follows the document date.
            var ustawione = Baza(("cbDokFS", true), ("DataEwidencjiSubiekt", "DataDokumentu"), ("DataOperacjiSubiekt", 0), ("DataWplywuSubiekt", 1));
            var domyslne = Baza(("cbDokFS", true));

            Importuj(ustawione, plik, out _, spt: true);
            Importuj(domyslne, plik, out _, spt: true);

            var e = Ewidencja(ustawione).Single();
            Assert.Equal((new Date(2025, 1, 15), new Date(2025, 1, 15), new Date(2025, 1, 14)), (e.DataEwidencji, e.DataOperacji, e.DataWplywu));
            var d = Ewidencja(domyslne).Single();
            // With default settings the register date is the day of the run, the operation date is
            // the earlier header day and the receipt date the later one.
            Assert.Equal((Date.Today, new Date(2025, 1, 14), new Date(2025, 1, 15)), (d.DataEwidencji, d.DataOperacji, d.DataWplywu));

            // Each setting gets its own base, so each holds one document and Single() finds it.
            var wystawienia = Baza(("cbDokFS", true), ("DataEwidencjiSubiekt", "DataWystawienia"));
            var operacji = Baza(("cbDokFS", true), ("DataEwidencjiSubiekt", "DataOperacji"));
            Importuj(wystawienia, plik, out _, spt: true);
            Importuj(operacji, plik, out _, spt: true);
            // DataWystawienia picks the later header day and DataOperacji the earlier one.
            Assert.Equal((new Date(2025, 1, 15), new Date(2025, 1, 14)), (Ewidencja(wystawienia).Single().DataEwidencji, Ewidencja(operacji).Single().DataEwidencji));
        }

        [Fact]
        public void VatTableLinesGetRateAndKind()
        {
            // FZ goes to ZU and FS to SU; SU has its extension on and services as its default VAT
            // kind.
            var login = Baza(("cbDokFZ", true), ("defZRDokFZ_conf", "ZU"), ("cbDokFS", true), ("defSPTDokFS_conf", "SU"));
            Dodaj(login, new ZakupEwidencja.ZakupEwidencjaDefDok { Symbol = "ZU", Nazwa = "Zakup usług" },
                new SprzedazEwidencja.SprzedazEwidencjaDefDok { Symbol = "SU", Nazwa = "Sprzedaż", RozszerzenieAktywne = true, DomyslnyRodzajVAT = RodzajZakupuVAT.Uslugi });
            // Four VAT lines: a non-taxable one, an exempt one, an 8% one and a 23% one with all
            // values zero.
            var zakup = new[] { Vat("npo", "10.0000", "0.0000", "10.0000"), Vat("zw", "20.0000", "0.0000", "20.0000"), Vat("8", "30.0000", "2.4000", "32.4000"), Vat("23", "0.0000", "0.0000", "0.0000") };

            var log = Importuj(login, Plik(new[] { (Naglowek("FZ", "FZ 1", "A"), zakup), (Naglowek("FS", "FS 1", "A"), vat23) }, Kontrahent("A", "Firma A")), out _, spt: true, zr: true);

            // The header gross of FZ 1 is 123.00, while its lines sum to 62.40; FS 1 agrees with its line.
            Assert.Equal(new[] { "Dokument FZ 1: wartość brutto 123,00 PLN różni się od sumy pozycji 62,40 PLN." }, log.Lines.Where(l => l.StartsWith("Dokument ")));

            // The all-zero 23% line yields no element, leaving three. npo maps to status Unit, zw
            // to NieOpodatkowany and 8 to the normal 8% rate.
            var fz = Elementy(login, Ewidencja(login).Single(e => e.NumerDokumentu == "FZ 1"));
            Assert.Equal(new[] { (StatusStawkiVat.Unit, 0m), (StatusStawkiVat.NieOpodatkowany, 0m), (StatusStawkiVat.Normalna, 0.08m) },
                fz.Select(el => (el.DefinicjaStawki.Stawka.Status, el.DefinicjaStawki.Stawka.Procent.Value)));
            // Every FZ element is classed as services, and the 8% line keeps the VAT of 2.40 from
            // the file.
            Assert.All(fz, el => Assert.Equal(RodzajZakupuVAT.Uslugi, el.Rodzaj));
            Assert.Equal(new Currency(2.4m), fz[2].VAT);
            var fs = Elementy(login, Ewidencja(login).Single(e => e.NumerDokumentu == "FS 1")).Single();
            // FS 1 under SU gets services as both its purchase kind and its sale kind.
            Assert.Equal((RodzajZakupuVAT.Uslugi, RodzajSprzedazyVAT.Uslugi), (fs.Rodzaj, fs.RodzajSprzedazy));
        }

        [Fact]
        public void ItemLinesGetRateAndServiceKind()
        {
            var login = Baza(("cbDokFS", true));
            var pozycje = new[] { Pozycja(1, "1", "T1", "2.0000", "10.0000", "23.0000", "20.0000", "4.6000", "24.6000"), Pozycja(2, "2", "U1", "1.0000", "50.0000", "23.0000", "50.0000", "11.5000", "61.5000") };

            // With SubiektDoSubiekt the document is built from item lines instead of VAT lines.
            Importuj(login, Plik(new[] { (Naglowek("FS", "FS 1", "A"), pozycje) }, Kontrahent("A", "Firma A")), out _, spt: true, metoda: MetodaImportuEwidencji.SubiektDoSubiekt);

            var elementy = Elementy(login, Ewidencja(login).Single());
            // Each item becomes its own element with its net value. T1 is classed T_E and U1
            // Uslugi, and both keep the 23% rate.
            Assert.Equal(new[] { (new Currency(20m), RodzajZakupuVAT.T_E), (new Currency(50m), RodzajZakupuVAT.Uslugi) }, elementy.Select(el => (el.Netto, el.Rodzaj)));
            Assert.All(elementy, el => Assert.Equal(new Percent(0.23m), el.DefinicjaStawki.Stawka.Procent));
        }

        [Fact]
        public void PaymentMethodAndDueDateFollowMappingAndDates()
        {
            var karta = new SposobZaplaty { Nazwa = "Karta płatnicza" };
            var przelewBankowy = new SposobZaplaty { Nazwa = "Przelew bankowy" };
            // Payment mapping is on, cash is due on the payment day, the default payment may be
            // changed, and the transfer method is the added Przelew bankowy row, referred to by
            // its Guid.
            var login = Baza(("cbDokFS", true), ("cbCzyMapowacPlatnosc", true), ("cbTerminWdniuPlatnosciGotowka", true), ("cbZmienDomyslnaPlatnosc", true), ("SposobZaplatyPrzelew", przelewBankowy.Guid));
            Dodaj(login, karta, przelewBankowy);
            using (var s = login.CreateSession(false, false))
                MapowaniePlatnosci2.ZapiszGrupyConfig(new List<MapowaniePlatnosci> { new MapowaniePlatnosci(s) { Nazwa = "KARTA", SposobZaplaty = karta } }, s);
            // FS 2 and FS 3 differ only in one header date. The one at midnight ends as cash, and
            // the one on a later day gets the configured transfer method with that day as its
            // term.
            var plik = Plik(new[]
            {
                (Naglowek("FS", "FS 1", "A", (55, "\"Karta\"")), vat23),
                (Naglowek("FS", "FS 2", "A", (34, "20250115000000")), vat23),
                (Naglowek("FS", "FS 3", "A", (34, "20250130150000")), vat23),
                (Naglowek("FS", "FS 4", "A", (29, "-30.0000"), (46, "\"EUR\""), (47, "4.0000")), new[] { Vat("23", "10.0000", "2.3000", "12.3000") })
            }, Kontrahent("A", "Firma A"));

            Importuj(login, plik, out _, spt: true);

            var p = Ewidencja(login).ToDictionary(e => e.NumerDokumentu, e => e.Platnosci.GetPrev());
            Assert.Equal("Karta płatnicza", p["FS 1"].SposobZaplaty.Nazwa);
            Assert.Equal("Gotówka", p["FS 2"].SposobZaplaty.Nazwa);
            Assert.Equal(("Przelew bankowy", new Date(2025, 1, 30)), (p["FS 3"].SposobZaplaty.Nazwa, p["FS 3"].Termin));
            // FS 4 holds -30.00 in EUR at rate 4, so the payment is 30 EUR at that rate. The
            // element net is its VAT line's 10.00 times 4, which is 40.00 PLN.
            Assert.Equal((new Currency(30.0, "EUR"), 4.0), (p["FS 4"].Kwota, p["FS 4"].Kurs));
            Assert.Equal(new Currency(40m), Elementy(login, Ewidencja(login).Single(e => e.NumerDokumentu == "FS 4")).Single().Netto);
        }

        [Fact]
        public void DefinitionComesFromTheCountryOrTheForm()
        {
            var login = Baza(("cbDokFZ", true));
            var zue = new ZakupEwidencja.ZakupEwidencjaDefDok { Symbol = "ZUE", Nazwa = "Zakup UE" };
            var zot = new ZakupEwidencja.ZakupEwidencjaDefDok { Symbol = "ZOT", Nazwa = "Import" };
            // Niemcy is marked as an EU country and Chiny is not.
            Dodaj(login, zue, zot, new KrajTbl { Nazwa = "Niemcy", UE = true }, new KrajTbl { Nazwa = "Chiny" });
            using (var s = login.CreateSession(false, false))
            {
                var fz = UstawieniaConfigEnova.PobierzDefinicje(s).Single(d => d.TypDokumentu == "FZ");
                var zr = CoreModule.GetInstance(s).DefDokumentow.WgSymbolu["ZR"];
                // Stores one advanced-definition group for FZ, with ZR as the PL definition, ZUE
                // for EU countries and ZOT for others.
                DocAdvancedDef2.ZapiszGrupyConfig(new List<DocAdvancedDef> { new DocAdvancedDef(s, null) { DefinicjaDokC = fz, DefinicjaPL = zr, DefinicjaUE = zue, DefinicjaOT = zot } }, s);
            }
            var plik = Plik(new[] { (Naglowek("FZ", "FZ 1", "A", (59, "\"Niemcy\"")), vat23), (Naglowek("FZ", "FZ 2", "A", (59, "\"Chiny\"")), vat23), (Naglowek("FZ", "FZ 3", "A", (59, "\"\"")), vat23) }, Kontrahent("A", "Firma A"));

            Importuj(login, plik, out _, zr: true);

            // Niemcy gives ZUE, Chiny gives ZOT, and an empty country falls back to the PL
            // definition ZR.
            Assert.Equal(new[] { "ZUE", "ZOT", "ZR" }, Ewidencja(login).Select(e => e.Definicja.Symbol));

            // On a second base with cbEwiPodczasImportu on, every document takes the purchase
            // definition that ustaw sets on the form parameters.
            var zFormularza = Baza(("cbDokFZ", true), ("cbEwiPodczasImportu", true));
            var zf = new ZakupEwidencja.ZakupEwidencjaDefDok { Symbol = "ZF", Nazwa = "Zakup z formularza" };
            Dodaj(zFormularza, zf);
            Importuj(zFormularza, plik, out _, zr: true, ustaw: p => p.DefinicjaZakup = zf);
            Assert.All(Ewidencja(zFormularza), e => Assert.Same(zf, e.Definicja));
        }
    }
}
