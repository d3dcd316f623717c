/*
 * Imports a Subiekt EPP text export into enova. The file is decoded with the code page named in
 * its [INFO] section and split into [NAGLOWEK] and [ZAWARTOSC] blocks, which become contractors,
 * register documents and cash or bank documents. ImportujSubiektPlik checks the document
 * definitions in use, then ImportEPP parses every selected kind before saving contractors,
 * register documents and cash or bank documents in that order, each stage in sessions of its own.
 * Saved contractors are attached to their parsed records, and later stages match those records by
 * Kod. The cash and bank helpers share parameters, log and document lists through static fields
 * set by DodajEnovaDokumentyKasBank.
 */
using Soneta.Business;
using Soneta.CRM;
using Soneta.Core;
using Soneta.Kasa;
using Soneta.Types;
using PriveTec.ImportSubiekt._config;
using PriveTec.ImportSubiekt._config.model;
using static PriveTec.ImportSubiekt._config.SubiektEnumConfig;
using PriveTec.ImportSubiekt._dodatek.model.enova;
using PriveTec.ImportSubiekt._dodatek.model.subiekt;
using PriveTec.ImportSubiekt._dodatek.model.Tools;
using Utils = PriveTec.ImportSubiekt._dodatek.model.Tools.Utils;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using DayOfWeek = System.DayOfWeek;

namespace PriveTec.ImportSubiekt._dodatek._impPage
{
    public class ImportSubiektCodeIS
    {
        #region zmienne

        /// <summary>
        /// Import parameters for the cash and bank pass, set at the start of
        /// DodajEnovaDokumentyKasBank. importujRecznie reads the chosen Subiekt cash or bank name
        /// and the chosen enova register from it.
        /// </summary>
        private static SubiektImportParams _params;
        /// <summary>
        /// KP and KW documents of the current run, filtered from the full list by TypDokumentu.
        /// These go to cash registers.
        /// </summary>
        private static List<DokKasBankSub> _dokumentyKasowe;
        /// <summary>
        /// BP and BW documents of the current run. These go to bank registers.
        /// </summary>
        private static List<DokKasBankSub> _dokumentyBankowe;
        /// <summary>
        /// Every parsed cash and bank document. It is used only as the total in progress reports,
        /// so both passes report against one combined count.
        /// </summary>
        private static List<DokKasBankSub> _dokumentyWszystkie;
        /// <summary>
        /// Log shared by the cash and bank helpers, which do not take a log parameter.
        /// </summary>
        private static Log _log;
        #endregion
        /// <summary>
        /// Returns true when at least one import kind is selected: contractors, sales or purchase
        /// register documents, or cash and bank documents. Every branch sets the same value, so the
        /// result equals the OR of the four flags. False means an import would have nothing to do.
        /// </summary>
        public static bool SprawdzCheck(SubiektImportParams Params)
        {
            var spr = false;
            if (Params.boolKontrahenciSubiekt)
            {
                spr = true;
            }
            else if (Params.boolDokSubiektSPT || Params.boolDokSubiektZR)
            {
                spr = true;
            }
            else if (Params.boolDokKasSubiekt)
            {
                spr = true;
            }

            return spr;
        }
        #region ImportSubiektPlik
        /// <summary>
        /// Entry point of the file import. It returns false without reading the file when any
        /// definition marked for use is missing. Otherwise it returns the result of ImportEPP and
        /// writes a summary line for each selected kind. A counter in the summary is zero when
        /// saving that kind failed, because ImportEPP resets the counter on failure.
        /// </summary>
        public static bool ImportujSubiektPlik(SubiektImportParams Params, Log log, Session session, NamedStream namedStream)
        {
            var poprawnieZakonczono = false;

            int licznikDodanychKontrahentow = 0;
            int licznikDodanychDokEwi = 0;
            int licznikDodanychKasBank = 0;

            // Trace.Write with a category sends the message to the System.Diagnostics trace
            // listeners under the category Progress.
            Trace.Write("Rozpoczynanie importu...", "Progress");

            // The configuration is read from the import session. Its DefinicjeDok list drives both
            // the definition check below and the filtering of register documents by type.
            var konfiguracja = new UstawieniaConfigEnova(session);

            // This check runs before the file is parsed, so a missing definition stops the whole
            // import and leaves nothing half written.
            poprawnieZakonczono = SprawdzDefinicjeDokumentow(session, log, konfiguracja.DefinicjeDok);
            if (!poprawnieZakonczono)
                return poprawnieZakonczono;

            poprawnieZakonczono = ImportEPP(Params, log, session, namedStream, konfiguracja, ref licznikDodanychKontrahentow, ref licznikDodanychDokEwi, ref licznikDodanychKasBank);

            // The heading is written only when some kind was selected, so a run with every flag
            // off writes no summary.
            if (Params.boolKontrahenciSubiekt || Params.boolDokSubiektSPT || Params.boolDokSubiektZR || Params.boolDokKasSubiekt)
            {
                log.WriteLine("PODSUMOWANIE: ");
            }

            if (Params.boolKontrahenciSubiekt)
            {
                log.WriteLine(" ==> Kontrahenci:              " + licznikDodanychKontrahentow.ToString());
            }
            if (Params.boolDokSubiektZR || Params.boolDokSubiektSPT)
            {
                log.WriteLine(" ==> Dokumenty Ewidencji:      " + licznikDodanychDokEwi.ToString());
            }
            if (Params.boolDokKasSubiekt)
            {
                log.WriteLine(" ==> Dokumenty Kasowo Bankowe: " + licznikDodanychKasBank.ToString());
            }

            return poprawnieZakonczono;
        }
        /// <summary>
        /// Visits every definition instead of stopping at the first missing one, so the log names
        /// each missing symbol in one run. Entries with CzyUzywac false are ignored. An empty list
        /// returns true.
        /// </summary>
        private static bool SprawdzDefinicjeDokumentow(Session session, Log log, List<ConfigDefinicjeDok> definicjeDok)
        {
            bool definicjeDokIstnieja = true;
            foreach (ConfigDefinicjeDok definicjaDok in definicjeDok)
            {
                if (!definicjaDok.CzyUzywac)
                    continue;
                if (!definicjaDok.CzyDefinicjaIsnieje)
                {
                    log.WriteLine("Nieznaleziona definicja dokumentu o symbolu: " + definicjaDok.SymbolDefinicji);
                    definicjeDokIstnieja = false;
                }
            }

            return definicjeDokIstnieja;
        }
        /// <summary>
        /// Reads the stream twice, once for each GetStream call. The first ten lines are read as
        /// Windows-1250 to find the [INFO] section, and then the whole file is read with the code
        /// page it names. "852" selects IBM852 and "850" selects IBM850. Any other value, including
        /// one missing because no [INFO] was found, keeps Windows-1250.
        /// </summary>
        public static List<string> PobierzLiniePliku(Log log, NamedStream namedStream)
        {
            List<string> liniePlikuInfo = WczytajInfoPlik(namedStream);
            Info plikInfo = PobierzInfo(log, liniePlikuInfo);
            string kodowanieZapisu = plikInfo.StronaKodowaZapisu;
            Encoding kodowanie = Encoding.GetEncoding("Windows-1250");
            if (kodowanieZapisu == "852")
            {
                kodowanie = Encoding.GetEncoding("ibm852");
            }
            else if (kodowanieZapisu == "850")
            {
                kodowanie = Encoding.GetEncoding("ibm850");
            }

            List<string> linieDokPlik = WczytajPlikDoZmiennej(namedStream, kodowanie);
            return linieDokPlik;
        }
        /// <summary>
        /// Parses first and saves afterwards, so the contractor records exist when documents are
        /// saved. The save order matters: DodajEnovaKontrahenci sets KontrahentEnova on each parsed
        /// contractor, and the document stages look contractors up through it. When contractors are
        /// not selected, KontrahenciSubL stays empty and cash or bank documents fall back to the
        /// incidental contractor. A failed stage zeroes its own counter and makes the result false,
        /// but later stages still run.
        /// </summary>
        private static bool ImportEPP(SubiektImportParams Params, Log log, Session session, NamedStream namedStream, UstawieniaConfigEnova konfiguracja, ref int licznikDodanychKontrahentow, ref int licznikDodanychDokEwi, ref int licznikDodanychKasBank)
        {
            var poprawnieZakonczono = true;


            // The full file is decoded here with the code page from its own header.
            List<string> liniePliku = PobierzLiniePliku(log, namedStream);
            // The [INFO] section is parsed again from the fully decoded lines. This Info, not the
            // one read from the first ten lines, is passed to the register parser.
            Info plikInfo = PobierzInfo(log, liniePliku);

            // The lists start empty so that unselected kinds fail the Count checks below and are
            // never saved.
            List<DokEwidencjiSub> DokEwidencjiSubL = new List<DokEwidencjiSub>();
            List<KontrahentSub> KontrahenciSubL = new List<KontrahentSub>();
            List<DokKasBankSub> listaDokumentow = new List<DokKasBankSub>();

            Trace.Write("Pobieranie danych z pliku...", "Progress");

            if (Params.boolDokSubiektSPT || Params.boolDokSubiektZR)
            {
                Trace.Write("Pobieranie dokumentów...", "Progress");
                DokEwidencjiSubL = WczytajDokumentyEwidencja(Params, liniePliku, session, konfiguracja, plikInfo, log);
            }

            //kontrahenci subiekt
            if (Params.boolKontrahenciSubiekt)
            {
                Trace.Write("Pobieranie Kontrahentów...", "Progress");
                KontrahenciSubL = WczytajKontrahentow(liniePliku, log);
            }

            if (Params.boolDokKasSubiekt)
            {
                Trace.Write("Pobieranie Dokumenty Kasowe...", "Progress");
                listaDokumentow = WczytajDokumentyKasBank(liniePliku, session, log);
            }



            // An empty parse result skips the save entirely, so the counter stays 0 and the
            // overall result is not affected.
            if (Params.boolKontrahenciSubiekt && KontrahenciSubL.Count > 0)
            {
                Trace.Write("Zapis Kontrahentów do Enova...", "Progress");
                if (!DodajEnovaKontrahenci(Params, KontrahenciSubL, konfiguracja, session, ref log, ref licznikDodanychKontrahentow))
                {
                    licznikDodanychKontrahentow = 0;
                    poprawnieZakonczono = false;
                }
            }
            //dokumenty ewidencji subiekt
            if ((Params.boolDokSubiektSPT || Params.boolDokSubiektZR) && DokEwidencjiSubL.Count > 0)
            {
                Trace.Write("Zapis Dokumentów Ewidencji do Enova...", "Progress");
                if (!DodajEnovaDokumentyEwidencji(Params, DokEwidencjiSubL, KontrahenciSubL, konfiguracja, session, ref log, ref licznikDodanychDokEwi))
                {
                    licznikDodanychDokEwi = 0;
                    poprawnieZakonczono = false;
                }
            }
            //dokumenty Kasowe Bankowe 
            if (Params.boolDokKasSubiekt && listaDokumentow.Count > 0)
            {
                Trace.Write("Zapis Dokumentów Kasowych i Bankowych do Enova...", "Progress");
                if (!DodajEnovaDokumentyKasBank(Params, listaDokumentow, KontrahenciSubL, session, log, ref licznikDodanychKasBank))
                {
                    licznikDodanychKasBank = 0;
                    poprawnieZakonczono = false;
                }
            }

            return poprawnieZakonczono;
        }

        /// <summary>
        /// Returns at most ten lines, or fewer when the file is shorter. The [INFO] section has to
        /// start within them for its code page to be picked up. The reader disposes the stream it
        /// was given, which is why the whole file is opened again later with a second GetStream
        /// call.
        /// </summary>
        private static List<string> WczytajInfoPlik(NamedStream namedStream)
        {
            List<string> infoLinie = new List<string>();
            int howManyLinesRead = 10; //10 lines of info
            using (StreamReader r = new StreamReader(namedStream.GetStream(), Encoding.GetEncoding("Windows-1250")))
            {
                for (int i = 0; i < howManyLinesRead; i++)
                {
                    string line = r.ReadLine();
                    if (line != null)
                    {
                        infoLinie.Add(line);
                    }
                }
            }
            return infoLinie;
        }
        /// <summary>
        /// Loads the whole file into memory, one list entry per line, with line terminators removed
        /// by ReadLine. Empty lines are kept, and the section parsers rely on them.
        /// </summary>
        private static List<string> WczytajPlikDoZmiennej(NamedStream namedStream, Encoding kodowanie)
        {
            List<string> listaLini = new List<string>();
            using (StreamReader r = new StreamReader(namedStream.GetStream(), kodowanie))
            {
                string line = "";
                while ((line = r.ReadLine()) != null)
                {
                    listaLini.Add(line);
                }
            }
            return listaLini;
        }


        /// <summary>
        /// Finds the first line that starts with [INFO]. It joins that line and every following
        /// line, with no separator, up to the first line that is exactly "[NAGLOWEK]" or the end of
        /// the list. For example, "[INFO]", "a,b", "c", "[NAGLOWEK]" gives "[INFO]a,bc". With no
        /// [INFO] line, Info is built from an empty string. An exception is logged and an Info is
        /// still returned.
        /// </summary>
        public static Info PobierzInfo(Log log, List<string> LiniePliku)
        {
            Info subInfo = null;
            string info = "";
            try
            {
                for (int i = 0; i < LiniePliku.Count; i++)
                {
                    if (LiniePliku[i].StartsWith("[INFO]"))
                    {
                        for (int j = i; j < LiniePliku.Count; j++)
                        {
                            if (LiniePliku[j] != "[NAGLOWEK]")
                            {
                                // No separator is inserted, so a field that is wrapped over two
                                // lines is joined back directly. Empty lines add nothing.
                                info = info + LiniePliku[j];
                            }
                            else if (LiniePliku[j] == "[NAGLOWEK]")
                            {
                                break;
                            }
                        }
                        // Only the first [INFO] section is used.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.WriteLine(ex.Message);
            }

            subInfo = new Info(info);
            return subInfo;
        }

        /// <summary>
        /// For each [NAGLOWEK] line, the header is the following non-empty lines joined together up
        /// to [ZAWARTOSC] or the next [NAGLOWEK]. The content comes from PobierzZawartosc. A
        /// document is kept only when its parsed TypDokumentu is non-empty. Errors are logged per
        /// line and the scan continues. A second pass runs when the first pass met no [ZAWARTOSC]
        /// at all, for example when the contractor section comes first and stopped the scan at
        /// once.
        /// </summary>
        public static List<DokEwidencjiSub> WczytajDokumentyEwidencja(List<string> _rows, Session session, Info Info, Log log, MetodaImportuEwidencji importMetoda)
        {
            var subLista = new List<DokEwidencjiSub>();
            var zawartoscDodana = false;

            for (int i = 0; i < _rows.Count; i++)
            {
                try
                {
                    // Register documents come before the contractor section, so this pass stops
                    // once it reaches that section; the last line has no next line to look at.
                    if (i + 1 < _rows.Count && (_rows[i + 1].StartsWith("\"KONTRAHENCI\"") || _rows[i + 1].StartsWith("KONTRAHENCI")))
                        break;

                    // Every header line opens one candidate document. Lines outside a header are
                    // skipped by the outer loop.
                    if (_rows[i].StartsWith("[NAGLOWEK]"))
                    {
                        var naglowek = "";
                        var list = new List<string>();
                        for (int j = i + 1; j < _rows.Count; j++)
                        {
                            if (_rows[j] != "[NAGLOWEK]")
                            {
                                // [ZAWARTOSC] ends the header. Its block becomes the document's
                                // content, and zawartoscDodana records that the first pass found
                                // content, which decides whether the second pass runs.
                                if (_rows[j] == "[ZAWARTOSC]")
                                {
                                    zawartoscDodana = true;
                                    list = PobierzZawartosc(_rows, j, importMetoda);
                                    break;
                                }

                                // Empty lines inside a header are dropped, and the remaining lines
                                // are joined with no separator.
                                if (!string.IsNullOrEmpty(_rows[j]))
                                {
                                    naglowek = naglowek + _rows[j];
                                }
                            }
                            else
                                break;
                        }

                        // NaglowekTXT keeps the raw joined header next to the fields that
                        // DokEwidencjiSub parsed from it.
                        var dokument = new DokEwidencjiSub(naglowek, list, importMetoda);
                        dokument.NaglowekTXT = naglowek;
                        // Headers whose type cannot be read, such as non-document sections, are
                        // dropped here.
                        if (dokument != null && !string.IsNullOrEmpty(dokument.TypDokumentu))
                        {
                            subLista.Add(dokument);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.WriteLine("Wystąpił błąd [Wczytywanie z pliku dok Ewidencji]: " + ex.Message);
                }
            }

            // The second pass scans the whole file without stopping at KONTRAHENCI. It starts
            // parsing only after the first [ZAWARTOSC] that has a [NAGLOWEK] on one of the next
            // three lines. Headers before that point are skipped, and from then on every
            // [NAGLOWEK] is parsed as in the first pass.
            if (!zawartoscDodana)
            {
                var sprawdzaj = true;
                for (int i = 0; i < _rows.Count; i++)
                {
                    try
                    {
                        if (sprawdzaj)
                        {
                            if (_rows[i].StartsWith("[ZAWARTOSC]"))
                            {
                                if (_rows[i + 1].StartsWith("[NAGLOWEK]"))
                                {
                                    // Once sprawdzaj is false it stays false, so every later
                                    // header in the file is parsed.
                                    sprawdzaj = false;
                                }
                                else if (_rows[i + 2].StartsWith("[NAGLOWEK]"))
                                {
                                    sprawdzaj = false;
                                }
                                else if (_rows[i + 3].StartsWith("[NAGLOWEK]"))
                                {
                                    sprawdzaj = false;
                                }
                            }
                        }

                        if (!sprawdzaj)
                        {
                            if (_rows[i].StartsWith("[NAGLOWEK]"))
                            {
                                var naglowek = "";
                                var list = new List<string>();
                                for (int j = i + 1; j < _rows.Count; j++)
                                {
                                    if (_rows[j] != "[NAGLOWEK]")
                                    {
                                        if (_rows[j] == "[ZAWARTOSC]")
                                        {
                                            zawartoscDodana = true;
                                            list = PobierzZawartosc(_rows, j, importMetoda);
                                            break;
                                        }
                                        if (!string.IsNullOrEmpty(_rows[j]))
                                        {
                                            naglowek = naglowek + _rows[j];
                                        }
                                    }
                                    else
                                        break;
                                }

                                var dokument = new DokEwidencjiSub(naglowek, list, importMetoda);
                                dokument.NaglowekTXT = naglowek;
                                if (dokument != null && !string.IsNullOrEmpty(dokument.TypDokumentu))
                                {
                                    subLista.Add(dokument);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.WriteLine("Wystąpił błąd [Wczytywanie z pliku dok Ewidencji]: " + ex.Message);
                    }
                }
            }

            return subLista;
        }
        /// <summary>
        /// Parses with the import method chosen in the parameters. It then keeps only the documents
        /// that CzyDodacDokumentDoListy accepts, so types that are not configured or not in use are
        /// dropped without a log entry.
        /// </summary>
        private static List<DokEwidencjiSub> WczytajDokumentyEwidencja(SubiektImportParams Params, List<string> _rows, Session session, UstawieniaConfigEnova konfiguracja, Info Info, Log log)
        {
            var subLista = new List<DokEwidencjiSub>();

            var wczytaneDokumentyEwidencji = WczytajDokumentyEwidencja(_rows, session, Info, log, Params.MetodaImportuDokEwiSub);

            foreach (var doc in wczytaneDokumentyEwidencji)
            {
                if (CzyDodacDokumentDoListy(Params, doc.TypDokumentu, konfiguracja.DefinicjeDok))
                    subLista.Add(doc);
            }

            return subLista;
        }
        /// <summary>
        /// With both flags set, any configured type is considered. With one flag, only definitions
        /// in the matching category, sales or purchase register, are considered. The first
        /// definition with an equal TypDokumentu decides through its CzyUzywac. No match, or
        /// neither flag set, gives false. For example, with only SPT set, a type configured only
        /// under ZakupEwidencja is rejected.
        /// </summary>
        private static bool CzyDodacDokumentDoListy(SubiektImportParams prms, string typ, List<ConfigDefinicjeDok> lista)
        {
            var zwrot = false;

            if (prms.boolDokSubiektSPT && prms.boolDokSubiektZR)
            {
                foreach (var dok in lista)
                {
                    if (typ == dok.TypDokumentu)
                    {
                        zwrot = dok.CzyUzywac;
                        break;
                    }
                }
            }
            else if (prms.boolDokSubiektSPT)
            {
                foreach (var dok in lista.Where(d => d.KatDokumentu == TypDokumentu.SprzedażEwidencja))
                {
                    if (typ == dok.TypDokumentu)
                    {
                        zwrot = dok.CzyUzywac;
                        break;
                    }
                }
            }
            else if (prms.boolDokSubiektZR)
            {
                foreach (var dok in lista.Where(d => d.KatDokumentu == TypDokumentu.ZakupEwidencja))
                {
                    if (typ == dok.TypDokumentu)
                    {
                        zwrot = dok.CzyUzywac;
                        break;
                    }
                }
            }

            return zwrot;
        }

        /// <summary>
        /// Starts at the [ZAWARTOSC] line and collects content lines until the next line that
        /// starts with "[". Empty lines are skipped. When a line leaves a quoted field open, the
        /// next line is appended with a space and the pair counts as one entry. For example, 1,"abc
        /// and def",2 give 1,"abc def",2. With SubiektDoSubiekt, each line is taken as it is.
        /// </summary>
        private static List<string> PobierzZawartosc(List<string> _rows, int start, MetodaImportuEwidencji importMetoda)
        {
            var lista = new List<string>();
            var znalezionoZawartosc = false;
            string nowaLinia = "";
            for (int i = start; i < _rows.Count; i++)
            {
                if (string.IsNullOrEmpty(_rows[i]))
                    continue;
                else if (_rows[i].StartsWith("[ZAWARTOSC]"))
                {
                    znalezionoZawartosc = true;
                    continue;
                }
                else if (_rows[i].StartsWith("["))
                    break;

                if (znalezionoZawartosc)
                {
                    nowaLinia = _rows[i];
                    var koniec = SprawdzCzyKoniecLiniToNapis(nowaLinia);
                    if (importMetoda == MetodaImportuEwidencji.SubiektDoSubiekt)
                        koniec = true;

                    if (koniec)
                    {
                        lista.Add(nowaLinia);
                    }
                    else
                    {
                        // The next line is consumed unchecked, even when it is empty or bracketed.
                        // The i++ stops it from being read again as its own entry.
                        nowaLinia = nowaLinia + " " + _rows[i + 1];
                        lista.Add(nowaLinia);
                        i++;
                    }
                }
            }
            return lista;
        }
        /// <summary>
        /// Scans from the end of the line for quotes and stops at a quote that directly follows a
        /// comma, that is, the opening quote of the last quoted field. It returns false only when
        /// that opening quote is the only quote seen, meaning the field is still open. 1,"abc gives
        /// false. 1,"abc",2 finds two quotes and gives true. A line that ends with a quote, or has
        /// no quotes, gives true.
        /// </summary>
        private static bool SprawdzCzyKoniecLiniToNapis(string linia)
        {
            var koniec = true;
            //sprawdzamy indeks ostatniego znaku " jeżeli ostatnim znakiem jest " to sprawdzamy
            //czy przedostatni znak przed ostatnim " jest ,
            try
            {
                var liczbaCudzyslowow = 0;
                for (int i = linia.Length - 1; i >= 0; i--)
                {
                    if (linia[i] == '"')
                    {
                        liczbaCudzyslowow++;
                        if (i == linia.Length - 1)
                        {
                            return true;
                        }
                        else
                        {
                            if (linia[i - 1] == ',')
                            {
                                break;
                            }
                        }

                    }
                }
                // Exactly one quote, counted from the end through the opening quote after a comma,
                // means the quoted field is not closed on this line.
                if (liczbaCudzyslowow == 1)
                {
                    koniec = false;
                }
            }
            catch (Exception)
            {
                // A quote at index 0 makes linia[i - 1] read index -1. The exception is caught,
                // and such a line, for example "abc, counts as complete.
                koniec = true;
            }

            return koniec;
        }

        /// <summary>
        /// Finds the first [NAGLOWEK] whose next line starts with KONTRAHENCI, quoted or not. Each
        /// record from GetZawartoscKontrahenci becomes a KontrahentSub. With no such section, the
        /// list is empty. An exception, for example from a KontrahentSub constructor, is logged,
        /// and the records built before it are still returned.
        /// </summary>
        public static List<KontrahentSub> WczytajKontrahentow(List<string> _rows, Log log)
        {
            var sublista = new List<KontrahentSub>();
            //search for kontrahenci.  ["NAGLOWEK"] nast "KONTRAHENCI" [NAGLOWEK]

            try
            {
                List<string> list = null;
                // The loop stops one line early so that _rows[i + 1] always exists.
                for (int i = 0; i < _rows.Count - 1; i++)
                {
                    if (_rows[i].StartsWith("[NAGLOWEK]") && (_rows[i + 1].StartsWith("\"KONTRAHENCI\"") || _rows[i + 1].StartsWith("KONTRAHENCI")))
                    {
                        list = GetZawartoscKontrahenci(_rows, i + 1);
                        break;
                    }
                }
                if (list != null)
                {
                    foreach (var v in list)
                    {
                        sublista.Add(new KontrahentSub(v));
                    }
                }
            }
            catch (Exception ex)
            {
                log.WriteLine(ex.Message);
            }
            return sublista;
        }

        /// <summary>
        /// Skips lines until [ZAWARTOSC], then treats each later line as the start of a record.
        /// index holds the last line already appended to an earlier record. Because it starts at
        /// indexStart, the KONTRAHENCI line itself is also skipped. Apart from the empty-line rule,
        /// collection runs to the end of the file.
        /// </summary>
        private static List<string> GetZawartoscKontrahenci(List<string> _rows, int indexStart)
        {
            var lista = new List<string>();
            var znalezionoZawartosc = false;
            int index = indexStart;

            for (int i = indexStart; i < _rows.Count; i++)
            {
                var linia = "";
                if (_rows[i].StartsWith("[ZAWARTOSC]"))
                {
                    znalezionoZawartosc = true;
                }
                else
                {
                    if (i > index)
                    {
                        if (znalezionoZawartosc)
                        {
                            linia = _rows[i];
                            // An empty line directly before the next [NAGLOWEK] or the end of
                            // the file ends the contractor content.
                            if (linia == "" && (i + 1 == _rows.Count || _rows[i + 1] == "[NAGLOWEK]"))
                                break;

                            // A contractor record is complete when it splits into at least 29
                            // comma-separated fields. Until then, up to 24 following lines, up to
                            // the end of the file, are appended with no separator.
                            var items = 0;
                            for (int j = 1; j < 25 && i + j < _rows.Count; j++)
                            {
                                var split = Utils.Split(linia, new char[] { ',' });
                                items = split.Count();
                                if (items < 29)
                                {
                                    linia = linia + _rows[i + j];
                                    // index moves to each appended line, so after the loop it
                                    // marks the last line this record consumed.
                                    index = i + j;
                                }
                                else
                                    break;
                            }
                            lista.Add(linia);
                        }
                    }
                }
            }
            return lista;
        }
        #endregion
        #region DodajEnovaKontrahenci
        /// <summary>
        /// Works in a new session from the import session's login, with one Logout(true) block per
        /// contractor that is committed after FactoryKontrahent.Create. When one contractor throws,
        /// it is logged by name and skipped, and its KontrahentEnova is not assigned. Changes reach
        /// the database only through the single Save after the loop. Only a failure outside the
        /// per-contractor blocks, such as session creation or Save, returns false.
        /// </summary>
        private static bool DodajEnovaKontrahenci(SubiektImportParams Params, List<KontrahentSub> KontrahenciSubL, UstawieniaConfigEnova konfiguracja, Session sesjaImportu, ref Log log, ref int licznikDodanychKontrahentow)
        {
            try
            {
                using (var session = sesjaImportu.Login.CreateSession(false, true))
                {
                    // The counter is reset here and incremented inside Create, which receives it
                    // by ref.
                    licznikDodanychKontrahentow = 0;
                    var fcKontrahent = new FactoryKontrahent();

                    int licznik = 1;
                    for (int i = 0; i < KontrahenciSubL.Count; i++)
                    {
                        try
                        {
                            using (var t = session.Logout(true))
                            {
                                Utils.MakeProgress(licznik, KontrahenciSubL.Count);
                                var kontrahentEnova = fcKontrahent.Create(session, KontrahenciSubL[i], konfiguracja, ref licznikDodanychKontrahentow, log);
                                // Later stages read this link to find the enova contractor. The
                                // cash and bank helpers look it up again by Guid in their own
                                // sessions.
                                KontrahenciSubL[i].KontrahentEnova = kontrahentEnova;
                                t.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            log.WriteLine("Wystąpił błąd [Zapis Kontrahenta]=> " + KontrahenciSubL[i].NazwaPelna + ": " + ex.Message);
                        }
                        licznik++;
                    }

                    // This is the one save for all committed contractors. If it throws, the method
                    // returns false and ImportEPP zeroes the counter.
                    session.Save();
                }
            }
            catch (Exception ex)
            {
                log.WriteLine("Wystąpił błąd [Zapis Kontrahentów]: " + ex.Message);
                return false;
            }
            return true;
        }

        #endregion
        #region DodajEnovaDokumenty
        /// <summary>
        /// Follows the same pattern as the contractor save: a new session, one committed Logout
        /// block per document, and a single Save at the end. A failing document is logged with its
        /// full number and skipped. The parsed contractor list is passed to the factory so
        /// documents can be linked to contractors saved earlier. Only a failure outside the
        /// per-document blocks returns false.
        /// </summary>
        private static bool DodajEnovaDokumentyEwidencji(SubiektImportParams Params, List<DokEwidencjiSub> DokEwidencjiSubL, List<KontrahentSub> KontrahenciSubL, UstawieniaConfigEnova konfiguracja, Session sesjaImportu, ref Log log, ref int licznikDodanychDokumentow)
        {
            try
            {
                using (var session = sesjaImportu.Login.CreateSession(false, true))
                {
                    licznikDodanychDokumentow = 0;
                    int licznik = 1;
                    var fcEwidencja = new FactoryDokEwidencji();
                    foreach (var doc in DokEwidencjiSubL)
                    {
                        Utils.MakeProgress(licznik, DokEwidencjiSubL.Count);
                        try
                        {
                            using (var t = session.Logout(true))
                            {
                                Utils.MakeProgress(licznik, DokEwidencjiSubL.Count);
                                fcEwidencja.CreateDokumentEwidencji(Params, session, doc, konfiguracja, ref licznikDodanychDokumentow, ref log, KontrahenciSubL);
                                // licznik advances only when CreateDokumentEwidencji returns, so
                                // after a failed document the progress position lags behind the
                                // loop.
                                licznik++;
                                t.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            log.WriteLine("Błąd: " + doc.PelnyNumerDokumentu + ": " + ex.Message);
                        }
                    }
                    // Called once after every document has been processed and before the session
                    // is saved, so its output covers the whole run.
                    fcEwidencja.WypiszDokORoznejWartosci(log);
                    session.Save();
                }
            }
            catch (Exception ex)
            {
                log.WriteLine("Wystąpił błąd [Zapis Sesji Dokumenty Ewidencji]: " + ex.Message);
                return false;
            }
            return true;
        }

        #endregion

        #region DokumentyKasowe
        /// <summary>
        /// Takes each [NAGLOWEK] whose next line starts with a quoted KP, KW, BP or BW. The
        /// following non-empty lines, up to the next [NAGLOWEK], are joined into one header. Unlike
        /// register documents, [ZAWARTOSC] does not end the header here. Exceptions are ignored
        /// without logging, so a document whose DokKasBankSub constructor throws is left out, and a
        /// header on the last line, which has no next line, is passed over.
        /// </summary>
        private static List<DokKasBankSub> WczytajDokumentyKasBank(List<string> _rows, Session session, Log log)
        {
            var subLista = new List<DokKasBankSub>();
            for (int i = 0; i < _rows.Count; i++)
            {
                try
                {
                    if (_rows[i].StartsWith("[NAGLOWEK]") && (_rows[i + 1].StartsWith("\"KP\"") || _rows[i + 1].StartsWith("\"KW\"") || _rows[i + 1].StartsWith("\"BP\"") || _rows[i + 1].StartsWith("\"BW\"")))
                    {
                        var naglowek = "";
                        for (int j = i + 1; j < _rows.Count; j++)
                        {
                            if (_rows[j] != "[NAGLOWEK]")
                            {
                                if (!string.IsNullOrEmpty(_rows[j]))
                                {
                                    naglowek = naglowek + _rows[j];
                                }
                            }
                            else
                                break;
                        }

                        subLista.Add(new DokKasBankSub(naglowek));
                    }
                }
                catch (Exception) { }
            }
            return subLista;
        }
        /// <summary>
        /// Stores the parameters, log and lists in the static fields, splits the documents into
        /// cash (KP, KW) and bank (BP, BW), then runs the cash pass and the bank pass. Both passes
        /// share one added-document counter and one progress position. Configuration problems in a
        /// pass are only logged and still return true. False comes only from an exception that
        /// escapes a pass, and a failed cash pass means the bank pass never runs.
        /// </summary>
        private static bool DodajEnovaDokumentyKasBank(SubiektImportParams Params, List<DokKasBankSub> list, List<KontrahentSub> KontrahenciSubL, Session session, Log log, ref int licznikDodanychDokKas)
        {
            _params = Params;
            _log = log;
            // Both lists are replaced before the try block, so a failing filter leaves them empty
            // instead of holding data from an earlier run.
            _dokumentyKasowe = new List<DokKasBankSub>();
            _dokumentyBankowe = new List<DokKasBankSub>();
            _dokumentyWszystkie = list;

            try
            {
                _dokumentyKasowe = list.Where(dokument => dokument.TypDokumentu == "KP" || dokument.TypDokumentu == "KW").ToList();
                _dokumentyBankowe = list.Where(dokument => dokument.TypDokumentu == "BP" || dokument.TypDokumentu == "BW").ToList();

                licznikDodanychDokKas = 0;
                int licznik = 1;

                sprawdzPrzypisanie(session, KontrahenciSubL, "kasa", ref licznikDodanychDokKas, ref licznik);
                sprawdzPrzypisanie(session, KontrahenciSubL, "bank", ref licznikDodanychDokKas, ref licznik);

            }
            catch (Exception ex)
            {
                log.WriteLine("Wystąpił błąd[Zapis Dokumentów KAS BANK]: " + ex.Message);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Maps typ "kasa" to the key optPrzypisanieKas and "bank" to optPrzypisanieBank. It reads
        /// the assignment method from _confRALDALIA, passing Recznie as the third argument. Recznie
        /// uses the register chosen in the parameters. Automatycznie matches registers per
        /// document. Any other value is only logged.
        /// </summary>
        private static void sprawdzPrzypisanie(Session session, List<KontrahentSub> KontrahenciSubL, string typ, ref int licznikDodanychDokKas, ref int licznik)
        {
            string konfPrzypisanie = "";
            if (typ == "kasa")
            {
                konfPrzypisanie = "optPrzypisanieKas";
            }
            else if (typ == "bank")
            {
                konfPrzypisanie = "optPrzypisanieBank";
            }

            var metodaPrzypisaniaEwidencji = _confRALDALIA.GetValue<PrzypisaniaEwidencji>(session, konfPrzypisanie, PrzypisaniaEwidencji.Recznie);
            if (metodaPrzypisaniaEwidencji == PrzypisaniaEwidencji.Recznie)
            {
                importujRecznie(session, KontrahenciSubL, typ, ref licznikDodanychDokKas, ref licznik);
            }
            else if (metodaPrzypisaniaEwidencji == PrzypisaniaEwidencji.Automatycznie)
            {
                if (konfPrzypisanie == "optPrzypisanieKas")
                {
                    importujKasoweAutomatycznie(session, KontrahenciSubL, ref licznikDodanychDokKas, ref licznik);
                }
                else if (konfPrzypisanie == "optPrzypisanieBank")
                {
                    importujBankoweAutomatycznie(session, KontrahenciSubL, ref licznikDodanychDokKas, ref licznik);
                }
            }
            else
            {
                _log.WriteLine("Należy ustawić przypisanie ewidencji w konfiguracji: ręczne lub automatyczne.");
            }
        }
        #region Przypisanie recznie
        /// <summary>
        /// Takes the Subiekt name and the enova register chosen in the parameters for this kind. If
        /// either is empty, the kind is only logged. Documents whose Subiekt cash code (kasa) or
        /// account or cash name (bank) equals the chosen name are written according to the
        /// register's TypDanych. Everything happens in one new session and one Logout block. An
        /// exception aborts the remaining documents of the kind and propagates to
        /// DodajEnovaDokumentyKasBank.
        /// </summary>
        private static void importujRecznie(Session session, List<KontrahentSub> KontrahenciSubL, string typ, ref int licznikDodanychDokKas, ref int licznik)
        {
            string wybranaEwidencja = "";
            EwidencjaSP enovaEwidencja = null;

            if (typ == "kasa")
            {
                wybranaEwidencja = _params.KasaSubiekt;
                enovaEwidencja = (EwidencjaSP)_params.KasaEnovaSource;
            }
            else if (typ == "bank")
            {
                wybranaEwidencja = _params.BankSubiekt;
                enovaEwidencja = (EwidencjaSP)_params.BankEnovaSource;
            }

            if (wybranaEwidencja == "" || enovaEwidencja == null)
            {
                _log.WriteLine("Błędne kasy w parametrach importu.");
            }
            else
            {
                // The document list depends on the register's class, not on typ. A Kasa register
                // receives KP and KW, and any other register receives BP and BW.
                var dokumenty = enovaEwidencja is Soneta.Kasa.Kasa ? _dokumentyKasowe : _dokumentyBankowe;

                using (var s = session.Login.CreateSession(false, false))
                {
                    using (var t = s.Logout(true))
                    {
                        foreach (var dokInfo in dokumenty)
                        {
                            Utils.MakeProgress(licznik, _dokumentyWszystkie.Count);

                            var km = KasaModule.GetInstance(s);
                            // The cash pass compares the cash code field, and the bank pass
                            // compares the account number or cash name field.
                            string kasaSubiekt = typ == "kasa" ? dokInfo.NazwaBanku_KodKasy : dokInfo.NumerRach_NazwaKasy;

                            if (kasaSubiekt == wybranaEwidencja)
                            {
                                if (enovaEwidencja.TypDanych == TypDanychESP.Dokumenty)
                                {
                                    zapiszJakoDokumenty(s, KontrahenciSubL, dokInfo, km, enovaEwidencja, ref licznikDodanychDokKas);
                                }
                                else if (enovaEwidencja.TypDanych == TypDanychESP.Raporty)
                                {
                                    zapiszJakoRaporty(s, KontrahenciSubL, dokInfo, km, enovaEwidencja, ref licznikDodanychDokKas);
                                }
                                else if (enovaEwidencja.TypDanych == TypDanychESP.Ewidencje)
                                {
                                    zapiszJakoEwidencje(s, KontrahenciSubL, dokInfo, km, enovaEwidencja, ref licznikDodanychDokKas);
                                }

                                // Only matching documents advance the progress position, so it may
                                // never reach the combined total.
                                licznik++;
                            }
                        }
                        // A single CommitUI and Save cover every document of this kind, so nothing
                        // from the pass is kept when it throws before this point.
                        t.CommitUI();
                    }
                    s.Save();
                }
            }
        }
        #endregion
        #region Przypisanie Automatyczne
        /// <summary>
        /// Match mode comes from optDopasowanieKas. WgSymbolu compares Symbol with the Subiekt cash
        /// code. WgNazwy compares Nazwa with the cash name field. WgCechy compares the named
        /// feature with the cash code. The first matching row is taken as the cash register, and a
        /// document with no match is logged and skipped. A missing feature or an unknown mode
        /// returns at once, which leaves both using blocks without CommitUI or Save.
        /// </summary>
        private static void importujKasoweAutomatycznie(Session session, List<KontrahentSub> KontrahenciSubL, ref int licznikDodanychDokKas, ref int licznik)
        {
            //Dopasowanie ewidencji kas wg
            DopasowaniaEwidencjiKas dopasowanie = _confRALDALIA.GetValue<DopasowaniaEwidencjiKas>(session, "optDopasowanieKas", DopasowaniaEwidencjiKas.WgSymbolu);

            // Nazwa cechy dla kas
            string nazwaCechy = _confRALDALIA.GetValue<string>(session, "optDopasowanieKasCecha", "");

            using (var s = session.Login.CreateSession(false, false))
            {
                using (var t = s.Logout(true))
                {
                    foreach (var dokInfo in _dokumentyKasowe)
                    {
                        Utils.MakeProgress(licznik, _dokumentyWszystkie.Count);

                        var km = Soneta.Kasa.KasaModule.GetInstance(s);
                        SubTable ewidencjeSP = null;
                        //Znajdź ewidencje
                        if (dopasowanie == DopasowaniaEwidencjiKas.WgSymbolu)
                        {
                            var condition = new FieldCondition.Equal(nameof(EwidencjaSP.Symbol), dokInfo.NazwaBanku_KodKasy);
                            // All three modes query through the WgSymbolu index, with the
                            // condition that selects the compared field.
                            ewidencjeSP = km.EwidencjeSP.WgSymbolu[condition];
                        }
                        else if (dopasowanie == DopasowaniaEwidencjiKas.WgNazwy)
                        {
                            var condition = new FieldCondition.Equal(nameof(EwidencjaSP.Nazwa), dokInfo.NumerRach_NazwaKasy);
                            ewidencjeSP = km.EwidencjeSP.WgSymbolu[condition];
                        }
                        else if (dopasowanie == DopasowaniaEwidencjiKas.WgCechy && nazwaCechy != "")
                        {
                            //Sprawdzamy czy istnieje taka cecha w ewidenciach
                            if (km.EwidencjeSP.FeatureDefinitions.Contains(nazwaCechy))
                            {
                                var condition = new FieldCondition.Equal("Features." + nazwaCechy, dokInfo.NazwaBanku_KodKasy);
                                ewidencjeSP = km.EwidencjeSP.WgSymbolu[condition];
                            }
                            else
                            {
                                _log.WriteLine("Cecha o nazwie: " + nazwaCechy + " nie została znaleziona w tabeli EwidencjeSP.");
                                return;
                            }
                        }
                        else
                        {
                            _log.WriteLine("Niepoprawne dopasowanie ewidencji kas.");
                            return;
                        }

                        //Zatrcymujemy się na pierwszym znalezionym
                        Soneta.Kasa.Kasa ewidencjaSP = null;
                        // Only the first matching register is used, even when several match.
                        foreach (EwidencjaSP row in ewidencjeSP)
                        {
                            ewidencjaSP = (Soneta.Kasa.Kasa)row;
                            break;
                        }

                        if (ewidencjaSP == null)
                        {
                            _log.WriteLine("Kasa o symbolu: " + dokInfo.NazwaBanku_KodKasy + " nie została znaleziona w bazie enovy, więc dokument o numerze: " + dokInfo.PelnyNumerDokumentu + " nie został zaimportowany.");
                        }
                        else
                        {
                            if (ewidencjaSP.TypDanych == TypDanychESP.Dokumenty)
                            {
                                zapiszJakoDokumenty(s, KontrahenciSubL, dokInfo, km, ewidencjaSP, ref licznikDodanychDokKas);
                            }
                            else if (ewidencjaSP.TypDanych == TypDanychESP.Raporty)
                            {
                                zapiszJakoRaporty(s, KontrahenciSubL, dokInfo, km, ewidencjaSP, ref licznikDodanychDokKas);
                            }
                            else if (ewidencjaSP.TypDanych == TypDanychESP.Ewidencje)
                            {
                                zapiszJakoEwidencje(s, KontrahenciSubL, dokInfo, km, ewidencjaSP, ref licznikDodanychDokKas);
                            }
                            // Progress advances only for documents that found a register.
                            licznik++;
                        }
                    }
                    t.CommitUI();
                }
                s.Save();
            }
        }
        /// <summary>
        /// Match mode comes from optDopasowanieBank. WgNumeru compares the split account number
        /// with Rachunek.Numer CS, Kierunek and NumerF. WgNazwyBanku compares Rachunek.Bank.Nazwa
        /// with the bank name field. WgCechy compares the named feature with the account field. An
        /// unknown mode or a missing account skips only that document, while a missing feature ends
        /// the pass without CommitUI or Save. Only the Raporty and Ewidencje data types are
        /// written.
        /// </summary>
        private static void importujBankoweAutomatycznie(Session session, List<KontrahentSub> KontrahenciSubL, ref int licznikDodanychDokKas, ref int licznik)
        {
            //Dopasowanie ewidencji banków wg
            DopasowaniaEwidencjiBank dopasowanie = _confRALDALIA.GetValue<DopasowaniaEwidencjiBank>(session, "optDopasowanieBank", DopasowaniaEwidencjiBank.WgNumeru);

            // Nazwa cechy dla banków
            string nazwaCechy = _confRALDALIA.GetValue<string>(session, "optDopasowanieBankCecha", "");

            using (var s = session.Login.CreateSession(false, false))
            {
                using (var t = s.Logout(true))
                {
                    foreach (var dokInfo in _dokumentyBankowe)
                    {
                        Utils.MakeProgress(licznik, _dokumentyWszystkie.Count);

                        var km = Soneta.Kasa.KasaModule.GetInstance(s);
                        View rachunkiBankowe = km.EwidencjeSP.CreateView();
                        // The number is split for every document, whatever the mode, before the
                        // mode is checked.
                        var podzielonyNumer = getNumerSubiektDict(dokInfo.NumerRach_NazwaKasy);
                        //Znajdź ewidencje
                        if (dopasowanie == DopasowaniaEwidencjiBank.WgNumeru)
                        {
                            // For example, "12 1020 3456 7890" becomes the conditions CS "12",
                            // Kierunek "1020" and NumerF "34567890", joined with AND.
                            var condition = new FieldCondition.Equal("Rachunek.Numer.CS", podzielonyNumer["CS"]) & new FieldCondition.Equal("Rachunek.Numer.Kierunek", podzielonyNumer["Kierunek"]) & new FieldCondition.Equal("Rachunek.Numer.NumerF", podzielonyNumer["Numer"]);
                            rachunkiBankowe.Condition = condition;
                        }
                        else if (dopasowanie == DopasowaniaEwidencjiBank.WgNazwyBanku)
                        {
                            var condition = new FieldCondition.Equal("Rachunek.Bank.Nazwa", dokInfo.NazwaBanku_KodKasy);
                            rachunkiBankowe.Condition = condition;
                        }
                        else if (dopasowanie == DopasowaniaEwidencjiBank.WgCechy && nazwaCechy != "")
                        {
                            //Sprawdzamy czy istnieje taka cecha w ewidenciach
                            if (km.EwidencjeSP.FeatureDefinitions.Contains(nazwaCechy))
                            {
                                var condition = new FieldCondition.Equal("Features." + nazwaCechy, dokInfo.NumerRach_NazwaKasy);
                                rachunkiBankowe.Condition = condition;
                            }
                            else
                            {
                                _log.WriteLine("Cecha o nazwie: " + nazwaCechy + " nie została znaleziona w tabeli EwidencjeSP.");
                                return;
                            }
                        }
                        else
                        {
                            _log.WriteLine("Niepoprawne dopasowanie ewidencji banków.");
                            continue;
                        }

                        if (rachunkiBankowe.Count == 0)
                        {
                            _log.WriteLine("W Ewidencjach brakuje rachunku bankowego o numerze rachunku: " + dokInfo.NumerRach_NazwaKasy);
                            continue;
                        }
                        // The first row of the view is used when several accounts match.
                        var enovaEwidencja = (RachunekBankowyFirmy)rachunkiBankowe[0];
                        if (enovaEwidencja == null)
                        {
                            _log.WriteLine("Rachunek bankowy o numerze: " + dokInfo.NazwaBanku_KodKasy + " nie został znaleziony w bazie enovy, więc dokument o numerze: " + dokInfo.PelnyNumerDokumentu + " nie został zaimportowany.");
                        }
                        else
                        {
                            if (enovaEwidencja.TypDanych == TypDanychESP.Raporty)
                            {
                                zapiszJakoRaporty(s, KontrahenciSubL, dokInfo, km, enovaEwidencja, ref licznikDodanychDokKas);
                            }
                            else if (enovaEwidencja.TypDanych == TypDanychESP.Ewidencje)
                            {
                                zapiszJakoEwidencje(s, KontrahenciSubL, dokInfo, km, enovaEwidencja, ref licznikDodanychDokKas);
                            }
                            // A register with TypDanych Dokumenty writes nothing here, but the
                            // progress position still advances.
                            licznik++;
                        }
                    }
                    t.CommitUI();
                }
                s.Save();
            }
        }

        /// <summary>
        /// Splits an account number on spaces. The first part is CS, the second is Kierunek, and
        /// the rest are joined into Numer. For example, "12 1020 3456 7890" gives CS "12", Kierunek
        /// "1020" and Numer "34567890". A number without a space gives an empty Kierunek and Numer.
        /// </summary>
        private static Dictionary<string, string> getNumerSubiektDict(string numerSubiekt)
        {
            var retDict = new Dictionary<string, string>();
            var skladowe = numerSubiekt.Split(' ');

            retDict.Add("CS", skladowe[0]);
            retDict.Add("Kierunek", skladowe.Length > 1 ? skladowe[1] : "");
            // With one or two parts there is nothing left after Skip(2), so Numer is empty. For
            // example, "12 1020" gives CS "12", Kierunek "1020" and an empty Numer.
            var numer = skladowe.Skip(2).Take(skladowe.Length - 2);
            retDict.Add("Numer", string.Join("", numer));

            return retDict;
        }
        /// <summary>
        /// Looks up the contractor by Kod equal to KodIdentyfikacyjnyKontrahenta, taking the first
        /// match. It falls back to the incidental contractor when there is no match or the record
        /// was not saved. The cash register is fetched again by ID in this session, and the
        /// definition by the document's type symbol. The issue date must be in yyyyMMddHHmmss form,
        /// and its time is dropped in the Date conversion. The document goes into the report for
        /// that date.
        /// </summary>
        private static void zapiszJakoDokumenty(Session session, List<KontrahentSub> KontrahenciSubL, DokKasBankSub dokInfo, KasaModule km, EwidencjaSP kasaEnova, ref int licznikDodanychDokKas)
        {
            var cm = CRMModule.GetInstance(session);
            var kontrahent = KontrahenciSubL.Where(k => k.Kod == dokInfo.KodIdentyfikacyjnyKontrahenta).FirstOrDefault();
            Kontrahent podmiot = null;
            if (kontrahent?.KontrahentEnova != null)
            {
                podmiot = cm.Kontrahenci[kontrahent.KontrahentEnova.Guid];
            }
            if (podmiot == null)
            {
                podmiot = cm.Kontrahenci[Kontrahent.INCYDENTALNY];
            }
            var defs = CoreModule.GetInstance(session);
            // Fetching by ID gives the register from the session being written, not the object
            // that came from the parameters or from the match query.
            var kasa = (Soneta.Kasa.Kasa)km.EwidencjeSP[kasaEnova.ID];
            var definicjaDokumentu = defs.DefDokumentow.WgSymbolu[dokInfo.TypDokumentu];
            if (definicjaDokumentu != null)
            {
                var dataDokumentu = (Date)DateTime.ParseExact(dokInfo.DataWystawieniaDokumentu, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                RaportESP raport = kasa.RaportWgDaty(session, dataDokumentu);

                FromTo fromTo = getFromToDlaEwidencji(kasa, dataDokumentu);

                // A missing or closed report is replaced by a new one for the period containing
                // the date. A document from a closed period therefore lands in a fresh report for
                // that period.
                if (raport == null || raport.Zamknięty)
                {
                    raport = new RaportESP(kasa, fromTo);
                    km.RaportyESP.AddRow(raport);
                }

                if (raport == null)
                {
                    _log.WriteLine("Wystąpił problem z raportem dla dokumentu o numerze: " + dokInfo.NumerDokumentu + ".");
                }
                else
                    dodajDokumentDoRaportu(km, raport, definicjaDokumentu, dokInfo, podmiot, dataDokumentu, ref licznikDodanychDokKas);
            }
            else
            {
                _log.WriteLine("Definicja dokumentu o symbolu: " + dokInfo.TypDokumentu + " nie znaleziona w bazie danych.");
            }
        }
        /// <summary>
        /// KP creates a receipt, and every other symbol creates a payout. A document counts as a
        /// duplicate when one already exists with the same cash register, report, date, definition
        /// and number. In that case it is only logged and not counted. NumerDokumentu must be an
        /// integer, otherwise int.Parse throws. The amount parse expects a culture whose decimal
        /// separator is a comma: "12.50" becomes "12,50", which is then read as 12.50.
        /// </summary>
        private static void dodajDokumentDoRaportu(KasaModule km, RaportESP raport, DefinicjaDokumentu definicjaDokumentu, DokKasBankSub dokInfo, Kontrahent podmiot, Date dataDokumentu, ref int licznikDodanychDokKas)
        {
            Soneta.Kasa.DokKasowyBase dokumentKasowy;
            if (definicjaDokumentu.Symbol == "KP")
            {
                dokumentKasowy = new DokumentWplata(raport);
            }
            else
            {
                dokumentKasowy = new DokumentWyplata(raport);
            }

            RowCondition condition = new FieldCondition.Equal("Kasa", raport.Kasa);
            condition &= new FieldCondition.Equal("Raport", raport);
            condition &= new FieldCondition.Equal("Data", dataDokumentu);
            condition &= new FieldCondition.Equal("Definicja", definicjaDokumentu);
            condition &= new FieldCondition.Equal("Numer.Numer", int.Parse(dokInfo.NumerDokumentu));
            View view = km.DokumentyKasowe.CreateView();
            view.Condition = condition;
            if (view.Count > 0)
            {
                _log.WriteLine("W bazie znajduje się już dokument, o numerze z Subiekta: " + dokInfo.PelnyNumerDokumentu + ".");
            }
            else
            {
                // The row is added to the table first, and its fields are set afterwards.
                km.DokumentyKasowe.AddRow(dokumentKasowy);
                dokumentKasowy.Data = dataDokumentu;
                dokumentKasowy.Definicja = definicjaDokumentu;
                dokumentKasowy.Numer.Numer = int.Parse(dokInfo.NumerDokumentu);
                dokumentKasowy.Zaplata.Kwota = new Currency(decimal.Parse(dokInfo.WartoscDokumentuKasowego.Replace(".", ",")));
                dokumentKasowy.Zaplata.Podmiot = podmiot;
                // An empty description is stored as "Brak opisu". A null Opis does not equal
                // string.Empty and is passed through as it is.
                dokumentKasowy.Zaplata.Opis = dokInfo.Opis == string.Empty ? "Brak opisu" : dokInfo.Opis;
                licznikDodanychDokKas++;
            }
        }

        /// <summary>
        /// Uses the same contractor fallback and report selection as zapiszJakoDokumenty, but
        /// records a payment row directly in the report. A payment is a duplicate when one exists
        /// with the same report, date, amount, contractor and description, and for a cash register
        /// also the same document number. KP and BP create an incoming payment, and KW and BW an
        /// outgoing one. Only cash registers store the Subiekt document number.
        /// </summary>
        private static void zapiszJakoRaporty(Session session, List<KontrahentSub> KontrahenciSubL, DokKasBankSub dokInfo, KasaModule km, EwidencjaSP ewidencjaEnova, ref int licznikDodanychDokKas)
        {
            var cm = CRMModule.GetInstance(session);
            var kontrahent = KontrahenciSubL.Where(k => k.Kod == dokInfo.KodIdentyfikacyjnyKontrahenta).FirstOrDefault();
            Kontrahent podmiot = null;
            if (kontrahent?.KontrahentEnova != null)
            {
                podmiot = cm.Kontrahenci[kontrahent.KontrahentEnova.Guid];
            }
            if (podmiot == null)
            {
                podmiot = cm.Kontrahenci[Kontrahent.INCYDENTALNY];
            }
            var ewidencja = km.EwidencjeSP[ewidencjaEnova.ID];

            RaportESP raport;
            Date dataZaplaty = (Date)DateTime.ParseExact(dokInfo.DataWystawieniaDokumentu, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            raport = ewidencja.RaportWgDaty(session, dataZaplaty);

            FromTo fromTo = getFromToDlaEwidencji(ewidencja, dataZaplaty);

            // A missing or closed report is replaced by a new one covering the period from
            // getFromToDlaEwidencji.
            if (raport == null || raport.Zamknięty)
            {
                raport = new RaportESP(ewidencja, fromTo);
                km.RaportyESP.AddRow(raport);
            }

            if (raport == null)
            {
                _log.WriteLine("Wystąpił problem z raportem dla dokumentu o numerze: " + dokInfo.PelnyNumerDokumentu + ".");
            }
            else
            {
                // The description as it is stored, so the duplicate check finds an empty one too.
                string opis = dokInfo.Opis == string.Empty ? "Brak opisu" : dokInfo.Opis;
                RowCondition condition = new FieldCondition.Equal("Raport", raport);
                condition &= new FieldCondition.Equal("DataDokumentu", dataZaplaty);
                // The amount is built the same way as the value stored below, so the comparison
                // matches rows this import saved earlier.
                condition &= new FieldCondition.Equal("Kwota", new Currency(decimal.Parse(dokInfo.WartoscDokumentuKasowego.Replace(".", ","))));
                condition &= new FieldCondition.Equal("Podmiot", podmiot);
                condition &= new FieldCondition.Equal("Opis", opis);
                if (ewidencja is Soneta.Kasa.Kasa)
                {
                    condition &= new FieldCondition.Equal("NumerDokumentu", dokInfo.NumerDokumentu);
                }

                View view = km.Zaplaty.CreateView();
                view.Condition = condition;
                if (view.Count > 0)
                {
                    _log.WriteLine("W bazie znajduje się już zapłata w raporcie: " + dokInfo.Opis + ".");
                }
                else
                {
                    Zaplata zaplata = null;
                    if (dokInfo.TypDokumentu == "KP" || dokInfo.TypDokumentu == "BP")
                    {
                        zaplata = new WplataRaport(raport);
                    }
                    else if (dokInfo.TypDokumentu == "KW" || dokInfo.TypDokumentu == "BW")
                    {
                        zaplata = new WyplataRaport(raport);
                    }
                    km.Zaplaty.AddRow(zaplata);
                    if (ewidencja is Soneta.Kasa.Kasa)
                    {
                        zaplata.NumerDokumentu = dokInfo.NumerDokumentu;
                    }
                    zaplata.DataDokumentu = dataZaplaty;
                    zaplata.Kwota = new Currency(decimal.Parse(dokInfo.WartoscDokumentuKasowego.Replace(".", ",")));
                    zaplata.Podmiot = podmiot;
                    zaplata.Opis = opis;
                    licznikDodanychDokKas++;
                }
            }
        }

        /// <summary>
        /// Looks for a register document for this register whose DataEwidencji equals the start of
        /// the period. If none exists, it creates one: a cash report for a Kasa register, otherwise
        /// a bank statement. The new document gets the period start as DataEwidencji, the period
        /// end as DataWplywu and the number "Raport " followed by the end. The payment is then
        /// attached to it after the same duplicate check used for reports.
        /// </summary>
        private static void zapiszJakoEwidencje(Session session, List<KontrahentSub> KontrahenciSubL, DokKasBankSub dokInfo, KasaModule km, EwidencjaSP ewidencjaEnova, ref int licznikDodanychDokKas)
        {
            var cm = CRMModule.GetInstance(session);
            var kontrahent = KontrahenciSubL.Where(k => k.Kod == dokInfo.KodIdentyfikacyjnyKontrahenta).FirstOrDefault();
            Kontrahent podmiot = null;
            if (kontrahent?.KontrahentEnova != null)
            {
                podmiot = cm.Kontrahenci[kontrahent.KontrahentEnova.Guid];
            }
            if (podmiot == null)
            {
                podmiot = cm.Kontrahenci[Kontrahent.INCYDENTALNY];
            }
            var defs = CoreModule.GetInstance(session);
            var ewidencja = km.EwidencjeSP[ewidencjaEnova.ID];

            View view = defs.DokEwidencja.CreateView();
            RaportESPEwidencja raportEwidencji = null;

            Date dataZaplaty = (Date)DateTime.ParseExact(dokInfo.DataWystawieniaDokumentu, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            FromTo fromTo = getFromToDlaEwidencji(ewidencja, dataZaplaty);
            RowCondition condition = new FieldCondition.Equal("EwidencjaSP", ewidencja) & new FieldCondition.Equal("DataEwidencji", fromTo.From);
            view.Condition = condition;
            if (view.Count > 0)
            {
                // The first matching entry is used. It is cast by the register's class, matching
                // how new entries are created below.
                Row row = view[0];
                if (ewidencja is Soneta.Kasa.Kasa)
                {
                    raportEwidencji = (RaportKasowyEwidencja)row;
                }
                else
                {
                    raportEwidencji = (WyciagBankowyEwidencja)row;
                }
            }

            if (raportEwidencji == null)
            {
                if (ewidencja is Soneta.Kasa.Kasa)
                {
                    raportEwidencji = new RaportKasowyEwidencja(ewidencja);
                }
                else
                {
                    raportEwidencji = new WyciagBankowyEwidencja(ewidencja);
                }
                defs.DokEwidencja.AddRow(raportEwidencji);
                raportEwidencji.DataEwidencji = fromTo.From;
                raportEwidencji.DataWplywu = fromTo.To;
                // The number holds the end of the period, so each period's entry carries a
                // distinct label.
                raportEwidencji.NumerDokumentu = $"Raport {fromTo.To}";
            }

            if (raportEwidencji == null)
            {
                _log.WriteLine("Wystąpił problem z raportem dla dokumentu o numerze: " + dokInfo.NumerDokumentu + ".");
            }
            else
            {
                string opis = dokInfo.Opis == string.Empty ? "Brak opisu" : dokInfo.Opis;
                RowCondition condition1 = new FieldCondition.Equal("Raport", raportEwidencji);
                condition1 &= new FieldCondition.Equal("DataDokumentu", dataZaplaty);
                condition1 &= new FieldCondition.Equal("Kwota", new Currency(decimal.Parse(dokInfo.WartoscDokumentuKasowego.Replace(".", ","))));
                condition1 &= new FieldCondition.Equal("Podmiot", podmiot);
                condition1 &= new FieldCondition.Equal("Opis", opis);
                if (ewidencja is Soneta.Kasa.Kasa)
                {
                    condition1 &= new FieldCondition.Equal("NumerDokumentu", dokInfo.NumerDokumentu);
                }

                // The view variable is reused, now over payments instead of register documents.
                view = km.Zaplaty.CreateView();
                view.Condition = condition1;
                if (view.Count > 0)
                {
                    _log.WriteLine("W bazie znajduje się już ewidencja: " + dokInfo.Opis + ".");
                }
                else
                {
                    Zaplata zaplata = null;
                    if (dokInfo.TypDokumentu == "KP" || dokInfo.TypDokumentu == "BP")
                    {
                        zaplata = new WplataEwidencja(raportEwidencji);
                    }
                    else if (dokInfo.TypDokumentu == "KW" || dokInfo.TypDokumentu == "BW")
                    {
                        zaplata = new WyplataEwidencja(raportEwidencji);
                    }
                    km.Zaplaty.AddRow(zaplata);
                    if (ewidencja is Soneta.Kasa.Kasa)
                    {
                        zaplata.NumerDokumentu = dokInfo.NumerDokumentu;
                    }
                    zaplata.DataDokumentu = dataZaplaty;
                    zaplata.Kwota = new Currency(decimal.Parse(dokInfo.WartoscDokumentuKasowego.Replace(".", ",")));
                    zaplata.Podmiot = podmiot;
                    zaplata.Opis = opis;
                    licznikDodanychDokKas++;
                }
            }
        }
        /// <summary>
        /// Chooses the report period from the register's OkresRaportow. Weekly gives the week
        /// containing the date and monthly gives the month. WgDnia, WgPeriodu and any other value
        /// give that single day. WgDokumentu gives FromTo.Empty, so every lookup keyed on the
        /// period start uses the same value for all such documents.
        /// </summary>
        static FromTo getFromToDlaEwidencji(EwidencjaSP ewidencjaEnova, Date dataZaplaty)
        {
            FromTo fromTo = FromTo.Empty;
            switch (ewidencjaEnova.OkresRaportow)
            {
                case OkresRaportuESP.WgDokumentu:
                    break;
                case OkresRaportuESP.WgTygodnia:
                    fromTo = FromTo.Week(dataZaplaty);
                    break;
                case OkresRaportuESP.WgMiesiaca:
                    fromTo = FromTo.Month(dataZaplaty);
                    break;
                case OkresRaportuESP.WgDnia:
                case OkresRaportuESP.WgPeriodu:
                default:
                    fromTo = FromTo.Day(dataZaplaty);
                    break;
            }

            return fromTo;
        }
        #endregion
        #endregion
    }
}
