/*
 * Exercises the add-in's pieces one at a time, outside a full import. It covers building a trade
 * document from a parsed register document, reading an EPP file from disk with FileHelper,
 * splitting records, and creating and finding contractors from header data. It also covers
 * choosing document types and VAT rates, and the about texts. Most tests open one session on a
 * fresh base and put the rows they need straight into it, so the call under test sees them in that
 * session. Settings are written with _confRALDALIA.SetValue where a test changes them midway.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PriveTec.ImportSubiekt._config;
using PriveTec.ImportSubiekt._config.model;
using PriveTec.ImportSubiekt._dodatek._impPage;
using PriveTec.ImportSubiekt._dodatek.model.enova;
using PriveTec.ImportSubiekt._dodatek.model.subiekt;
using PriveTec.ImportSubiekt._dodatek.model.Tools;
using Soneta.Business;
using Soneta.Config;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Handel;
using Soneta.Towary;
using Soneta.Types;
using Xunit;
using static PriveTec.ImportSubiekt._config.SubiektEnumConfig;
using static PriveTec.ImportSubiekt.Tests.TestHost;
using EnovaUtils = PriveTec.ImportSubiekt._dodatek.model.enova.Utils;
using ToolsUtils = PriveTec.ImportSubiekt._dodatek.model.Tools.Utils;

namespace PriveTec.ImportSubiekt.Tests
{
    /// <summary>The parts of the add-in used on their own.</summary>
    public class PartsTests
    {
        [Fact]
        public void TradeDocumentGetsAPositionForEachKnownItemOnce()
        {
            using var s = Baza().CreateSession(false, false);
            var hm = HandelModule.GetInstance(s);
            // The base gets a trade definition FV, one item T1 and contractor KOWAL; the document
            // below also refers to an item code the base lacks.
            hm.DefDokHandlowych.AddRow(new DefDokHandlowego { Symbol = "FV" });
            var towar = new Towar { Kod = "T1" };
            TowaryModule.GetInstance(s).Towary.AddRow(towar);
            var kowal = new Kontrahent { Kod = "KOWAL", Nazwa = "Jan Kowalski" };
            CRMModule.GetInstance(s).Kontrahenci.AddRow(kowal);
            var dok = new DokEwidencjiSub(Naglowek("FS", "FS 1/2025", "KOWAL", (21, "20250115153000"), (48, "\"Uwagi\"")), new List<string>
            {
                Pozycja(1, "1", "T1", "2.0000", "10.0000", "23.0000", "20.0000", "4.6000", "24.6000"),
                Pozycja(2, "1", "NIEZNANY", "1.0000", "5.0000", "23.0000", "5.0000", "1.1500", "6.1500")
            }, MetodaImportuEwidencji.SubiektDoSubiekt);
            // The parameters name the contractor and the FV definition used for the trade
            // document.
            var p = new SubiektImportHandelParams(Context.Empty.Clone(s)) { KodKontrahenta = "KOWAL", DefinicjaDokumentu = "FV" };
            var fabryka = new FactoryDokEwidencji();
            int licznik = 0;
            var log = new Log("t");

            // The same document is imported twice: the first call creates and counts it, and the
            // second finds it already there.
            fabryka.CreateDokumentEwidencjiasHandel(p, s, dok, ref licznik, ref log, new List<KontrahentSub>());
            fabryka.CreateDokumentEwidencjiasHandel(p, s, dok, ref licznik, ref log, new List<KontrahentSub>());

            var doc = Assert.Single(hm.DokHandlowe);
            // One trade document in FV, for KOWAL, carrying the source number as its external
            // number and the header's day and remark; it lands in the warehouse named Firma.
            Assert.Equal(("FV", kowal, "FS 1/2025", new Date(2025, 1, 15), "Uwagi", "Firma"), (doc.Definicja.Symbol, doc.Kontrahent, doc.Obcy.Numer, doc.Data, doc.Opis, doc.Magazyn.Nazwa));
            // Only the known item T1 becomes a position, 2 pieces at 10.00; the unknown item is
            // logged and skipped.
            var poz = Assert.Single(hm.PozycjeDokHan);
            Assert.Equal((towar, new Currency(10.0, "PLN"), 2.0, "szt"), (poz.Towar, poz.Cena, poz.Ilosc.Value, poz.Ilosc.Symbol));
            // The counter is 1, so the second call did not count a document.
            Assert.Equal(1, licznik);
            Assert.Contains(log.Lines, l => l.EndsWith("Brak towaru o kodzie NIEZNANY"));
            Assert.Contains("Dokument: 1, Został już zaimportowany.", log.Lines);
        }

        [Fact]
        public void FileHelperReadsTheFileFromDisk()
        {
            var plik = new FileHelper(Dane("przyklad.epp"));

            // The sample file declares code page 1250. Its bank and cash headers come out in file
            // order, BW before KP, each with bank or cash code, account or cash name, and value.
            Assert.Equal("1250", plik.GetInfo().StronaKodowaZapisu);
            var kasowe = plik.GetNaglowkiKasBank(null);
            Assert.Equal(new[] { ("BW", "Bank Testowy", "12 1020 3456 7890", "61.50"), ("KP", "KASA", "Kasa główna", "173.00") },
                kasowe.Select(d => (d.TypDokumentu, d.NazwaBanku_KodKasy, d.NumerRach_NazwaKasy, d.WartoscDokumentuKasowego)));
            // The two contractor records are read with their cities.
            Assert.Equal(new[] { ("KOWAL", "Kraków"), ("HURT", "Berlin") }, plik.GetKontrahenci().Select(k => (k.Kod, k.Miasto)));
            // Without the contractor section the last document, a BW, ends at the end of the file.
            var bezKontrahentow = Path.GetTempFileName();
            var cp1250 = Encoding.GetEncoding(1250);
            var linie = File.ReadAllLines(Dane("przyklad.epp"), cp1250);
            // Keeps every line before the contractor section's name and drops the header line just
            // above it.
            File.WriteAllLines(bezKontrahentow, linie.TakeWhile(l => l != "\"KONTRAHENCI\"").SkipLast(1), cp1250);
            Assert.Equal(new[] { "BW", "KP" }, new FileHelper(bezKontrahentow).GetNaglowkiKasBank(null).Select(d => d.TypDokumentu));
            // A short contractor record on the last line is read as it is, and the others stay.
            var krotkiNaKoncu = Path.GetTempFileName();
            // Drops the empty lines and appends a record with only two fields.
            File.WriteAllLines(krotkiNaKoncu, linie.Where(l => l != "").Append("3,\"KROTKI\""), cp1250);
            Assert.Equal(new[] { "KOWAL", "HURT", null }, new FileHelper(krotkiNaKoncu).GetKontrahenci().Select(k => k.Kod));
            // Commas inside quotes are not counted, so three commas with one quoted give 2; a
            // trailing comma still counts.
            Assert.Equal(2, plik.LiczPrzecinki("\"a\",1,\"b, c\""));
            Assert.Equal(1, plik.LiczPrzecinki("a,"));

            // For brak.epp, GetInfo returns null and GetKontrahenci an empty list.
            var brak = new FileHelper(Dane("brak.epp"));
            Assert.Null(brak.GetInfo());
            Assert.Empty(brak.GetKontrahenci());
        }

        [Fact]
        public void RecordsAreSplitOutsideQuotes()
        {
            // Quoted fields keep their commas and lose their quotes, an empty field between two
            // commas stays, and empty input gives one empty field.
            Assert.Equal(new[] { "a,b", "c", "", "d" }, ToolsUtils.Split("\"a,b\",c,,\"d\"", ','));
            Assert.Equal(new[] { "" }, ToolsUtils.Split("", ','));
            // Quotes are removed only when the value is longer than one character and both starts
            // and ends with one; a lone quote or a trailing one stays.
            Assert.Equal(("x", "x\"", "\""), (ToolsUtils.UsunCudzyslowy("\"x\""), ToolsUtils.UsunCudzyslowy("x\""), ToolsUtils.UsunCudzyslowy("\"")));
        }

        [Fact]
        public void ContractorFromHeaderGetsSuffixedFreeCodeAndPrefixedNip()
        {
            using var s = Baza().CreateSession(false, false);
            var log = new Log("t");
            // Builds header data for a contractor with a default NIP, country, city and postal
            // code.
            KonSub Naglowek(string kod, string nazwa, string nip = "123-456-32-18", string kraj = "PL") => new KonSub
            {
                KodIdentyfikacyjnyKontrahenta = kod, NazwaPelnaKontrahenta = nazwa, NIPKontrahenta = nip, KodPanstwaKontrahenta = kraj, MiastoKontrahenta = "Kraków", KodPocztowyKontrahenta = "30-001"
            };

            // With the suffix option on in a fresh base, KOWAL gets S, the NIP gets the PL prefix,
            // and the city and postal code come from the header.
            var pierwszy = FactoryKontrahent.CreateOne(s, Naglowek("KOWAL", "Jan Kowalski"), ref log);
            Assert.Equal(("KOWALS", "Jan Kowalski", "PL1234563218", "Kraków", "30-001"), (pierwszy.Kod, pierwszy.Nazwa, pierwszy.EuVAT, pierwszy.Adres.Miejscowosc, pierwszy.Adres.KodPocztowyS));
            // When the suffixed code is taken, a letter is added: first a, then b.
            Assert.Equal("KOWALSa", FactoryKontrahent.CreateOne(s, Naglowek("KOWAL", "Anna Kowalska"), ref log).Kod);
            Assert.Equal("KOWALSb", FactoryKontrahent.CreateOne(s, Naglowek("KOWAL", "Piotr Kowalski"), ref log).Kod);
            // A 22-character code plus S would pass 20 characters, so it is cut to 15 before the
            // S, giving 16. The DE NIP loses its spaces and dots.
            var dlugi = FactoryKontrahent.CreateOne(s, Naglowek("ABCDEFGHIJKLMNOPQRSTUV", "Długi", "DE 123.456.789", "DE"), ref log);
            Assert.Equal(("ABCDEFGHIJKLMNOS", "DE123456789"), (dlugi.Kod, dlugi.EuVAT));
            // A 19-character code plus S is exactly 20 characters and is kept whole.
            Assert.Equal("ABCDEFGHIJKLMNOPQRSS", FactoryKontrahent.CreateOne(s, Naglowek("ABCDEFGHIJKLMNOPQRS", "Dziewiętnaście"), ref log).Kod);
            // A header with an empty name creates no contractor.
            Assert.Null(FactoryKontrahent.CreateOne(s, Naglowek("BEZNAZWY", ""), ref log));

            // With the suffix option off, the code is taken as it is.
            _confRALDALIA.SetValue(s, "opcjaboolSufixKodKontrahenta_conf", false, AttributeType.Boolean);
            Assert.Equal("NOWAK", FactoryKontrahent.CreateOne(s, Naglowek("NOWAK", "Jan Nowak"), ref log).Kod);
            // The host numbers the new row 1 before its code is checked, so code 1 is held by the row itself.
            Assert.Equal("1", FactoryKontrahent.CreateOne(s, Naglowek("1", "Jeden"), ref log).Kod);
        }

        [Fact]
        public void ContractorIsFoundByParameters()
        {
            using var s = Baza().CreateSession(false, false);
            // The only row has code ALFA, name Alfa SA and a PL-prefixed NIP.
            var alfa = new Kontrahent { Kod = "ALFA", Nazwa = "Alfa SA", EuVAT = "PL1234563218" };
            CRMModule.GetInstance(s).Kontrahenci.AddRow(alfa);

            // A code match with a wrong NIP finds the row, and so does the dashed NIP with another
            // code once the PL prefix is put in front.
            Assert.Same(alfa, EnovaUtils.GetKontrahent2(s, "ALFA", "999", false, false, false, "PL", "", false));
            Assert.Same(alfa, EnovaUtils.GetKontrahent2(s, "X", "123-456-32-18", false, false, false, "PL", "", false));
            // With the third boolean on and the last off, the same code finds nothing. Turning the
            // last boolean on lets the name Alfa SA find the row, and the name alone finds it with
            // code X and no NIP.
            Assert.Null(EnovaUtils.GetKontrahent2(s, "ALFA", "999", false, false, true, "PL", "Alfa SA", false));
            Assert.Same(alfa, EnovaUtils.GetKontrahent2(s, "ALFA", "999", false, false, true, "PL", "Alfa SA", true));
            Assert.Same(alfa, EnovaUtils.GetKontrahent2(s, "X", "", false, false, false, "PL", "Alfa SA", true));
            // With the second boolean on and the last off, code ALFA with no NIP finds nothing.
            // With the first boolean on, the same inputs yield the incidental contractor instead
            // of the row.
            Assert.Null(EnovaUtils.GetKontrahent2(s, "ALFA", "", false, true, false, "PL", "Alfa SA", false));
            Assert.Same(CRMModule.GetInstance(s).Kontrahenci.Incydentalny, EnovaUtils.GetKontrahent2(s, "ALFA", "", true, false, false, "PL", "", false));
        }

        [Fact]
        public void DocumentTypesEnabledForImportCarryTheirDefinitions()
        {
            // FS and FZ are switched on, each with its own definition symbol.
            var login = Baza(("cbDokFS", true), ("cbDokFZ", true), ("defSPTDokFS_conf", "SP2"), ("defDokSubiektZR", "ZR2"));
            using var s = login.CreateSession(false, false);
            var p = Parametry(s);

            var typy = DokEwidencjiSub.PobierzTypyImport(login, p);

            // FZ comes before FS, each with its symbol and the name of the setting that holds it.
            // The FZ symbol set under defDokSubiektZR is reported under defZRDokFZ_conf.
            Assert.Equal(new[] { ("FZ", "ZR2", "defZRDokFZ_conf"), ("FS", "SP2", "defSPTDokFS_conf") }, typy.Select(t => (t.TypDokumentu, t.DefDokSymbol, t.NazwaZmiennejEnova)));
            // Only switched-on types are added: FS is, KFS is not.
            Assert.True(DokEwidencjiSub.CzyDodacDokumentTyp("FS", login, p));
            Assert.False(DokEwidencjiSub.CzyDodacDokumentTyp("KFS", login, p));

            // With cbEwiPodczasImportu on, the symbols come from the definitions on the parameters
            // instead, so clearing the FS setting to null changes nothing.
            _confRALDALIA.SetValue(s, "cbEwiPodczasImportu", true, AttributeType.Boolean);
            _confRALDALIA.SetValue<string>(s, "defSPTDokFS_conf", null, AttributeType.String);
            p.DefinicjaZakup = CoreModule.GetInstance(s).DefDokumentow.WgSymbolu["ZR"];
            p.DefinicjaSprzedaz = new SprzedazEwidencja.SprzedazEwidencjaDefDok { Symbol = "SPF" };
            Assert.Equal(new[] { "ZR", "SPF" }, DokEwidencjiSub.PobierzTypyImport(login, p).Select(t => t.DefDokSymbol));
            // The type list holds 20 types, each keyed by its code with a description.
            Assert.Equal(20, DokEwidencjiSub.GetTypyDokumentow().Count);
            Assert.Equal("korekta faktury sprzedaży", DokEwidencjiSub.GetTypyDokumentow()["KFS"]);
        }

        [Fact]
        public void VatRateIsFoundForASymbol()
        {
            using var s = Baza().CreateSession(false, false);
            var stawki = CoreModule.GetInstance(s).DefStawekVat;
            // Adds a VAT rate definition with the given status and percent, and returns it for
            // identity checks.
            DefinicjaStawkiVat Stawka(StatusStawkiVat status, decimal procent)
            {
                var d = new DefinicjaStawkiVat();
                d.Stawka.Status = status;
                d.Stawka.Procent = new Percent(procent);
                stawki.AddRow(d);
                return d;
            }
            var osiem = Stawka(StatusStawkiVat.Normalna, 0.08m);
            var zw = Stawka(StatusStawkiVat.NieOpodatkowany, 0m);
            var np = Stawka(StatusStawkiVat.Unit, 0m);
            // Maps source symbols to percents, with the letter keys in upper case.
            var slownik = new Dictionary<string, decimal> { ["23"] = 0.23m, ["8"] = 0.08m, ["ZW"] = 0m, ["NP"] = 0m };

            Assert.Same(osiem, EnovaUtils.GetDefinicjaStawkiVAT(s, slownik, "8"));
            // Lookups match symbols regardless of case: zw and np find the exempt row and the Unit
            // row.
            Assert.Same(zw, EnovaUtils.GetDefinicjaStawkiVAT(s, slownik, "zw"));
            Assert.Same(np, EnovaUtils.GetDefinicjaStawkiVAT(s, slownik, "np"));
            // A symbol missing from the map, or an empty one, falls back to the basic 23%
            // definition.
            Assert.Same(stawki.Podstawowa_23, EnovaUtils.GetDefinicjaStawkiVAT(s, slownik, "5"));
            Assert.Same(stawki.Podstawowa_23, EnovaUtils.GetDefinicjaStawkiVAT(s, slownik, ""));
        }

        [Fact]
        public void AboutTextsGiveVersionAndDates()
        {
            // The build date comes out compact when the argument is true and as an Aktualizacja
            // line by default; the version line uses ToolsVersion.Version.
            Assert.Equal("20250601", ToolsVersion.PobierzDateKompilacji(true));
            Assert.Equal("Aktualizacja: 2025-06-01 00:00", ToolsVersion.PobierzDateKompilacji());
            Assert.Equal("Wersja: " + ToolsVersion.Version, ToolsVersion.PobierzWersje());
            Assert.EndsWith("2025", ToolsVersion.PobierzCopyrigth());

            var info = new InfoCompilation();
            Assert.Matches(new Regex(@"^Aktualizacja: \d{4}-\d{2}-\d{2}$"), info.Aktualizacja);
            Assert.EndsWith("2018", info.Copyright);
        }
    }
}
