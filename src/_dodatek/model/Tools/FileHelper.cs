/*
 * Reads an export text file into memory and extracts records from its bracketed sections. The
 * constructor loads every line, decoded as Windows-1250, into Rows. GetInfo, GetNaglowkiKasBank
 * and GetKontrahenci then scan Rows for markers such as [INFO], [NAGLOWEK] and [ZAWARTOSC]. They
 * rejoin records broken over several lines and hand the joined text to the Info, DokKasBankSub and
 * KontrahentSub constructors. Exceptions raised while scanning are caught and written to the
 * "Import Subiekt" log, and the caller gets whatever was built before the error. LiczPrzecinki
 * decides when a contractor record has all its fields.
 */
using PriveTec.ImportSubiekt._dodatek.model.subiekt;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.CRM;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PriveTec.ImportSubiekt._dodatek.model.Tools
{
    public class FileHelper
    {
        /// <summary>
        /// Returns the internal list itself, so changes made by a caller affect later parsing.
        /// </summary>
        public List<string> Rows => _rows;
        Log log = new Log("Import Subiekt");
        List<string> _rows = new List<string>();

        /// <summary>
        /// A path that does not exist is not an error: Rows stays empty, and every Get method then
        /// returns an empty result, or null from GetInfo.
        /// </summary>
        public FileHelper(string path)
        {
            if (File.Exists(path))
            {
                using (StreamReader reader = new StreamReader(path, Encoding.GetEncoding("Windows-1250")))
                {
                    string line = "";
                    while ((line = reader.ReadLine()) != null)
                    {
                        _rows.Add(line);
                    }
                }
            }
        }
        /// <summary>
        /// Only the first [INFO] block is used. It joins up to 9 following lines and stops at a
        /// line that is exactly "[NAGLOWEK]". If the file ends before that, the index exception is
        /// logged and the result is null.
        /// </summary>
        public Info GetInfo()
        {
            Info info = null;
            try
            {
                for (int i = 0; i < _rows.Count; i++)
                {
                    if (_rows[i].StartsWith("[INFO]"))
                    {
                        string infoStr = "";
                        for (int j = 1; j < 10; j++)
                        {
                            if (_rows[i + j] != "[NAGLOWEK]")
                            {
                                infoStr += _rows[i + j];
                            }
                            else
                            {
                                break;
                            }
                        }
                        infoStr = infoStr.Trim();
                        info = new Info(infoStr);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                log.WriteLine(e.Message);
            }
            return info;
        }
        /// <summary>
        /// Takes a header only when the next line starts with a quoted "KP", "KW", "BP" or "BW".
        /// Joined headers whose DokKasBankSub has an empty TypDokumentu are dropped.
        /// </summary>
        public List<DokKasBankSub> GetNaglowkiKasBank(Login login)
        {
            List<DokKasBankSub> naglowki = new List<DokKasBankSub>();
            try
            {
                DokKasBankSub sub = null;
                for (int i = 0; i < _rows.Count; i++)
                {
                    // When the last row is a [NAGLOWEK], reading the row after it throws. The
                    // catch logs the error and ends the scan, but headers already gathered are
                    // still returned.
                    if (_rows[i].StartsWith("[NAGLOWEK]") && (_rows[i + 1].StartsWith("\"KP\"") || _rows[i + 1].StartsWith("\"KW\"") || _rows[i + 1].StartsWith("\"BP\"") || _rows[i + 1].StartsWith("\"BW\"")))
                    {
                        string naglowek = "";
                        // Joins up to 24 following lines, skipping blanks, and stops at the end of
                        // the file or at a blank line followed by the next header or the end; with
                        // no blank line, text from later sections can be joined in.
                        for (int j = 1; j < 25 && i + j < _rows.Count; j++)
                        {
                            if (_rows[i + j] != "")
                            {
                                naglowek += _rows[i + j];
                            }
                            else
                            {
                                if (i + j + 1 == _rows.Count || _rows[i + j + 1].StartsWith("[NAGLOWEK]"))
                                {
                                    break;
                                }
                            }
                        }
                        naglowek = naglowek.Trim();
                        sub = new DokKasBankSub(naglowek);
                        if (sub != null)
                        {
                            if (!string.IsNullOrEmpty(sub.TypDokumentu))
                            {
                                naglowki.Add(sub);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.WriteLine(e.Message);
            }
            // Sorted by document type, so BP headers come before BW, KP and KW. OrderBy is stable,
            // so headers of the same type keep their file order.
            return naglowki.OrderBy(n => n.TypDokumentu).ToList();
        }
        /// <summary>
        /// Uses only the first [NAGLOWEK] followed by "KONTRAHENCI". If there is none, the result
        /// is an empty list and the failure is logged.
        /// </summary>
        public List<KontrahentSub> GetKontrahenci()
        {
            List<KontrahentSub> datas = new List<KontrahentSub>();
            try
            {
                List<string> koParsedData = null;
                for (int i = 0; i < _rows.Count - 1; i++)
                {
                    if (_rows[i].StartsWith("[NAGLOWEK]") && _rows[i + 1].StartsWith("\"KONTRAHENCI\""))
                    {
                        koParsedData = GetZawartoscKontrahenci(i + 1);
                        break;
                    }
                }
                foreach (string koData in koParsedData)
                {
                    datas.Add(new KontrahentSub(koData));
                }
            }
            catch (Exception e)
            {
                log.WriteLine(e.Message);
            }
            return datas;
        }
        /// <summary>
        /// Lines before "[ZAWARTOSC]" are skipped; after it, each line that does not continue an
        /// earlier record starts a new record.
        /// </summary>
        private List<string> GetZawartoscKontrahenci(int indexStart)
        {
            List<string> zawartosc = new List<string>();
            bool add = false;

            int index = indexStart;
            for (int i = indexStart; i < _rows.Count; i++)
            {
                string linia = "";
                if (_rows[i].StartsWith("[ZAWARTOSC]"))
                {
                    add = true;
                }
                else
                {
                    // index holds the last line merged into the previous record, so those
                    // continuation lines are not read again as records.
                    if (i > index)
                    {
                        if (add)
                        {
                            linia = _rows[i];
                            // A blank line before "[NAGLOWEK]" or the end ends the section; a blank line
                            // anywhere else is kept as an empty record.
                            if (linia == "" && (i + 1 == _rows.Count || _rows[i + 1] == "[NAGLOWEK]"))
                            {
                                break;
                            }
                            else
                            {
                                int liczbaPrzecinkow = 0;
                                // Appends at most 24 following lines, up to the end of the file; a
                                // record still short of 29 commas after that is added as it is.
                                for (int j = 1; j < 25 && i + j < _rows.Count; j++)
                                {
                                    // Commas are counted before appending. Example: a first line
                                    // with 20 counted commas gets the next line appended and index
                                    // moves to it. Once the count reaches 29, the loop stops, and
                                    // the outer loop then skips the appended line because i is not
                                    // greater than index.
                                    liczbaPrzecinkow = LiczPrzecinki(linia);
                                    if (liczbaPrzecinkow < 29) // 29 przecinków powinno być zawsze na jednym wierszu
                                    {
                                        linia += _rows[i + j];
                                        index = i + j;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                zawartosc.Add(linia);
                            }
                        }
                    }
                }
            }
            return zawartosc;
        }
        /// <summary>
        /// Counts only commas that act as separators: those followed by a quote, another comma or a
        /// digit, plus a comma at the very end. Example: "A",1,,"B" gives 3. A comma followed by a
        /// space or a letter, as in "a, b", is not counted. A null input is caught and gives 0.
        /// </summary>
        public int LiczPrzecinki(string sourceS)
        {
            int liczbaPrzecinkow = 0;
            bool koniec = false;
            try
            {
                for (int i = 0; i < sourceS.Length; i++)
                {
                    if (sourceS[i] == ',')
                    {
                        try
                        {
                            char x = sourceS[i + 1];
                        }
                        catch
                        {
                            liczbaPrzecinkow++;
                            koniec = true;
                        }
                        if (!koniec)
                        {
                            if (sourceS[i + 1] == '"')
                            {
                                liczbaPrzecinkow++;
                            }
                            else if (sourceS[i + 1] == ',')
                            {
                                liczbaPrzecinkow++;
                            }
                            else
                            {
                                try
                                {
                                    // Parsing a single character succeeds for a digit, so this
                                    // branch counts commas that start a number.
                                    double value = double.Parse(sourceS[i + 1].ToString());
                                    liczbaPrzecinkow++;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return liczbaPrzecinkow;
        }
        /// <summary>
        /// Same steps as LiczPrzecinki, so it returns the same count for every input.
        /// </summary>
        public int LiczPrzecinkiv2(string sourceS)
        {
            int liczbaPrzecinkow = 0;
            bool koniec = false;
            try
            {
                for (int i = 0; i < sourceS.Length; i++)
                {
                    if (sourceS[i] == ',')
                    {
                        try
                        {
                            char x = sourceS[i + 1];
                        }
                        catch
                        {
                            liczbaPrzecinkow++;
                            koniec = true;
                        }
                        if (!koniec)
                        {
                            if (sourceS[i + 1] == '"')
                            {
                                liczbaPrzecinkow++;
                            }
                            else if (sourceS[i + 1] == ',')
                            {
                                liczbaPrzecinkow++;
                            }
                            else
                            {
                                try
                                {
                                    double value = double.Parse(sourceS[i + 1].ToString());
                                    liczbaPrzecinkow++;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return liczbaPrzecinkow;
        }
    }
}
