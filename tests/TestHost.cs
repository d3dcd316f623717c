/*
 * Plays the host's part for the tests: in-memory Login databases, saved settings, cash and bank
 * registers, and EPP import files built from text lines. Settings and registers are written in
 * sessions of their own, which are closed before the helper returns. Importuj opens a session,
 * builds the parameters form, lets the caller adjust it, and runs the file import, returning the
 * log. The EPP builders write section-tagged lines joined with CRLF and encoded in a code page,
 * 1250 by default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using PriveTec.ImportSubiekt._config;
using PriveTec.ImportSubiekt._dodatek._impPage;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Config;
using Soneta.Kasa;
using Xunit;
using static PriveTec.ImportSubiekt._config.SubiektEnumConfig;

// The cash and bank import keeps its run in static fields, so imports must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriveTec.ImportSubiekt.Tests
{
    /// <summary>Plays the host's part for the tests: databases, saved settings, registers and EPP files.</summary>
    static class TestHost
    {
        static TestHost()
        {
            // Forces the module initializer of the assembly holding Login to run once, before any
            // helper creates a database.
            RuntimeHelpers.RunModuleConstructor(typeof(Login).Module.ModuleHandle);
        }

        /// <summary>A new database with the settings a user would have saved on the settings pages.</summary>
        public static Login Baza(params (string nazwa, object wartosc)[] ustawienia)
        {
            var login = new Login();
            // Each setting is saved in order, each in a session of its own.
            foreach (var (nazwa, wartosc) in ustawienia)
                Ustaw(login, nazwa, wartosc);
            return login;
        }

        /// <summary>Saves one setting with the attribute type of its value.</summary>
        public static void Ustaw(Login login, string nazwa, object wartosc)
        {
            using var s = login.CreateSession(false, false);
            // Chooses the attribute type from the value's runtime type. Enums, strings and null
            // all fall through to String, since a boxed enum does not match the int pattern.
            // SetValue keeps an existing attribute's type, so this choice only counts the first
            // time a name is saved.
            _confRALDALIA.SetValue(s, nazwa, wartosc, wartosc switch
            {
                bool => AttributeType.Boolean,
                int => AttributeType.Integer,
                Guid => AttributeType._guid,
                _ => AttributeType.String
            });
        }

        public static SubiektImportParams Parametry(Session s, bool spt = false, bool zr = false, bool kas = false, MetodaImportuEwidencji metoda = MetodaImportuEwidencji.Domyslna) =>
            new SubiektImportParams(Context.Empty.Clone(s)) { boolDokSubiektSPT = spt, boolDokSubiektZR = zr, boolDokKasSubiekt = kas, MetodaImportuDokEwiSub = metoda };

        /// <summary>Runs the import as the filter does once the user confirmed the parameters.</summary>
        public static Log Importuj(Login login, NamedStream plik, out bool wynik, bool spt = false, bool zr = false, bool kas = false,
            MetodaImportuEwidencji metoda = MetodaImportuEwidencji.Domyslna, Action<SubiektImportParams> ustaw = null)
        {
            var log = new Log("test");
            // The session is disposed before the log is returned; the import's result is passed
            // out through wynik.
            using (var s = login.CreateSession(false, false, "Import Subiekt"))
            {
                var p = Parametry(s, spt, zr, kas, metoda);
                // Runs after the defaults are set and before the import, so it can override any of
                // them.
                ustaw?.Invoke(p);
                wynik = ImportSubiektCodeIS.ImportujSubiektPlik(p, log, s, plik);
            }
            return log;
        }

        /// <summary>
        /// Data files are read from a "data" folder under the test output directory.
        /// </summary>
        public static string Dane(string nazwa) => Path.Combine(AppContext.BaseDirectory, "data", nazwa);
        public static NamedStream Plik(string nazwa) => new NamedStream(nazwa, File.ReadAllBytes(Dane(nazwa)));

        public static NamedStream Epp(IEnumerable<string> linie, int stronaKodowa = 1250) =>
            new NamedStream("test.epp", Encoding.GetEncoding(stronaKodowa).GetBytes(string.Join("\r\n", linie) + "\r\n"));

        /// <summary>
        /// The third field carries the code page as text. Its default, 1250, matches Epp's default
        /// encoding.
        /// </summary>
        public static string Info(string stronaKodowa = "1250") => $"\"1.05\",3,{stronaKodowa},\"Program sprzedaży\",\"PS\",\"Firma Testowa\"";

        /// <summary>A 62-field document header; the changes put values at the given fields (0-based).</summary>
        public static string Naglowek(string typ, string pelnyNumer, string kod, params (int pole, string wartosc)[] zmiany)
        {
            // All 62 fields start as empty quoted strings, and a fixed set is then filled. Fields
            // 21–23 are timestamps in yyyyMMddHHmmss form, and field 34 is left empty without
            // quotes.
            var f = Enumerable.Repeat("\"\"", 62).ToArray();
            f[0] = $"\"{typ}\""; f[3] = "1"; f[6] = $"\"{pelnyNumer}\""; f[11] = $"\"{kod}\""; f[13] = $"\"Firma {kod}\"";
            f[21] = "20250115000000"; f[22] = "20250114000000"; f[23] = "20250116000000";
            f[29] = "123.0000"; f[34] = ""; f[46] = "\"PLN\""; f[47] = "1.0000"; f[59] = "\"Polska\""; f[60] = "\"PL\"";
            // Changes are applied last, so they override the defaults. An index outside 0–61
            // throws IndexOutOfRangeException.
            foreach (var (pole, wartosc) in zmiany)
                f[pole] = wartosc;
            return string.Join(",", f);
        }

        /// <summary>A 30-field KONTRAHENCI record.</summary>
        public static string Kontrahent(string kod, string nazwa, string nip = "", string prefiks = "PL", string panstwo = "Polska", string miasto = "Kraków") =>
            $"0,\"{kod}\",\"{kod}\",\"{nazwa}\",\"{miasto}\",\"30-001\",\"ul. Długa 5\",\"{nip}\",\"\",\"\",\"\"," + string.Concat(Enumerable.Repeat("\"\",", 16)) + $"\"{panstwo}\",\"{prefiks}\",0";

        /// <summary>A file of documents, each a header with its content lines, and then the contractors.</summary>
        public static NamedStream Plik(IEnumerable<(string naglowek, string[] zawartosc)> dokumenty, params string[] kontrahenci)
        {
            // The INFO section comes first. Each document follows as a NAGLOWEK section, a blank
            // line, and a ZAWARTOSC section with its lines, then another blank line.
            var linie = new List<string> { "[INFO]", Info(), "" };
            foreach (var (naglowek, zawartosc) in dokumenty)
                linie.AddRange(new[] { "[NAGLOWEK]", naglowek, "", "[ZAWARTOSC]" }.Concat(zawartosc).Append(""));
            // The contractors section comes last without a trailing blank line, because Epp
            // already ends the file with CRLF.
            linie.AddRange(new[] { "[NAGLOWEK]", "\"KONTRAHENCI\"", "", "[ZAWARTOSC]" }.Concat(kontrahenci));
            return Epp(linie);
        }

        /// <summary>A line of a document's VAT table.</summary>
        public static string Vat(string symbol, string netto, string vat, string brutto) => $"\"{symbol}\",0.0000,{netto},{vat},{brutto}";

        /// <summary>An item line of a document: type "2" is a service.</summary>
        public static string Pozycja(int lp, string typ, string kod, string ilosc, string cena, string stawka, string netto, string vat, string brutto) =>
            $"{lp},{typ},\"{kod}\",0,0,0,0.0000,\"szt.\",{ilosc},{ilosc},0.0000,{cena},{cena},{stawka},{netto},{vat},{brutto},0.0000,\"\",\"\"";

        public static string Kasowy(string typ, int numer, string kod, string data, string kwota, string opis, string bankKasa, string rachunekNazwa) =>
            $"\"{typ}\",{numer},\"\",\"{typ} {numer}/2025\",\"{kod}\",\"\",{data},{kwota},\"{opis}\",\"{bankKasa}\",\"{rachunekNazwa}\",\"PLN\"";

        public static T Rejestr<T>(Login login, string symbol, TypDanychESP typDanych, OkresRaportuESP okres, Action<T> ustaw = null) where T : EwidencjaSP, new()
        {
            // ustaw runs before the row is added, so it can set any field the defaults leave
            // empty.
            var e = new T { Symbol = symbol, Nazwa = "Rejestr " + symbol, TypDanych = typDanych, OkresRaportow = okres };
            ustaw?.Invoke(e);
            using (var s = login.CreateSession(false, false))
                KasaModule.GetInstance(s).EwidencjeSP.AddRow(e);
            return e;
        }
    }
}
