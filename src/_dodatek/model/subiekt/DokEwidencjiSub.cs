/*
 * Turns one comma-separated header row of a document into public string fields and builds the
 * document's line items from the text lines passed with it. The constructor hands the row, the
 * item lines and the import method to SetNaglowek. SetNaglowek fills the 62 fields only when the
 * split row has exactly 62 columns, and only then does it call SetPozycje, which fills one of the
 * two item lists depending on the method. Static helpers return a code-to-description map of
 * document types and, from configuration read in a new session, the types enabled for import with
 * their target definition symbols. CzyDodacDokumentTyp tests one type code against that enabled
 * list.
 */
using System;
using System.Collections.Generic;


using PriveTec.ImportSubiekt._dodatek.model.Tools;
using Utils = PriveTec.ImportSubiekt._dodatek.model.Tools.Utils;
using Soneta.Business;
using Soneta.Business.App;


using Soneta.Types;





using PriveTec.ImportSubiekt._dodatek._impPage;
using PriveTec.ImportSubiekt._dodatek.model.enova;
using PriveTec.ImportSubiekt._config;
using static PriveTec.ImportSubiekt._config.SubiektEnumConfig;

namespace PriveTec.ImportSubiekt._dodatek.model.subiekt
{
    /// <summary>
    /// Every header field holds the column text after Utils.UsunCudzyslowy and nothing more:
    /// amounts, dates and flags stay strings, and conversion is left to the code that reads them.
    /// Fields stay null when the header row is rejected.
    /// </summary>
    public class DokEwidencjiSub
    {
        public String TypDokumentu;
        public String StatusDokumentu;
        public String StatusRejestracjiFiskalnejDokumentu;
        public String NumerDokumentu;
        public String NumerDokumentuDostawcy;
        public String RozszerzenieNumeruWpisanePrzezUzytkownika;
        public String PelnyNumerDokumentu;
        public String NumerDokumentuKorygujacego;
        public String DataWystawieniaDokumentuKorygowanego;
        public String NumerZamowienia;
        public String MagazynDocelowyDlaMM;
        public String KodIdentyfikacyjnyKontrahenta;
        public String NazwaSkroconaKontrahenta;
        public String NazwaPelnaKontrahenta;
        public String MiastoKontrahenta;
        public String KodPocztowyKontrahenta;
        public String UlicaINumerKontrahenta;
        public String NIPKontrahenta;
        public String Kategoria;
        public String PodtytulKategorii;
        public String MiejsceWystawienia;
        public String DataWystawienia;
        public String DataSprzedazy;
        public String DataOtrzymania;
        public String LiczbaPozycji;
        public String CzyDokumentWystawionyWgCenNetto;
        public String AktywnaCena;
        public String WartoscNetto;
        public String WartoscVat;
        public String WartoscBrutto;
        public String Koszt;
        public String RabatNazwa;
        public String RabatProcent;
        public String FormaPlatnosci;
        public String TerminPlatnosci;
        public String KwotaZaplaconaPrzyOdbiorzeDokumentu;
        public String WartoscDoZaplaty;
        public String ZaokraglenieWartosciDoZaplaty;
        public String ZaokraglenieWartosciVAT;
        public String AutomatyczniePrzeliczanaTabelaVATiWartoscDokumentu;
        public String NieUzywane1;
        public String NazwiskoImieOsobyWystawiajacejDokument;
        public String NazwiskoImieOsobyOdbierajacejDokument;
        public String PodstawaWydaniaDokumentu;
        public String WartoscWydanychOpakowan;
        public String WartoscZwroconychOpakowan;
        public String WalutaSymbol;
        public String KursWaluty;
        public String Uwagi;
        public String Komentarz;
        public String PodtytulDokumentu;
        public String NieUzywane2;
        public String PrzeprowadzonyImportDokumentu;
        public String DokumentEksportowy;
        public String RodzajTransakcji;
        public String PlatnoscKartaNazwa;
        public String PlatnoscKartaKwota;
        public String PlatnoscKredytowaNazwa;
        public String PlatnoscKredytowaKwota;
        public String PanstwoKontrahenta;
        public String PrefiksPanstwaUEKontrahenta;
        public String CzyKontrahentJestUnijny;
        public String NaglowekTXT;

        /// <summary>
        /// At most one list is filled, by SetPozycje: _pozycje for the Domyslna method and
        /// _pozycjeSub for SubiektDoSubiekt. The other list keeps its empty initial instance, so
        /// callers can iterate either one without a null check.
        /// </summary>
        private List<PozDokEwidencjiSub> _pozycje = new List<PozDokEwidencjiSub>();
        private List<PozDokEwidencjiSubDoSub> _pozycjeSub = new List<PozDokEwidencjiSubDoSub>();
        /// <summary>
        /// The getters return the stored list itself, so changes a caller makes to it change this
        /// document's items.
        /// </summary>
        public List<PozDokEwidencjiSub> GetPozycje => _pozycje;
        public List<PozDokEwidencjiSubDoSub> GetPozycjeSub => _pozycjeSub;

        /// <summary>
        /// Leaves every header field null and both item lists empty; nothing here calls
        /// SetNaglowek.
        /// </summary>
        public DokEwidencjiSub()
        {
            
        }
        /// <summary>
        /// Parsing happens entirely in the constructor; a row with the wrong column count still
        /// yields an object, just with null fields and no items.
        /// </summary>
        public DokEwidencjiSub(String row, List<String> pozycjeTekst, MetodaImportuEwidencji metoda)
        {
            SetNaglowek(row, pozycjeTekst, metoda);
        }
        protected void SetNaglowek(String row, List<String> pozycjeTekst, MetodaImportuEwidencji metoda)
        {
            // The column count checked below depends on how Utils.Split separates the row, so a
            // change to that splitting can change which rows are accepted.
            string[] csvRow = Utils.Split(row, new char[] { ',' });



            // Any count other than 62 makes the whole header row be ignored without an error, and
            // its item lines are then never parsed. Columns map to fields by position, index 0 to
            // TypDokumentu through index 61 to CzyKontrahentJestUnijny, so inserting a column
            // shifts every later field.
            if (csvRow.Length == 62)
            {
                TypDokumentu = Utils.UsunCudzyslowy(csvRow[0]);
                StatusDokumentu = Utils.UsunCudzyslowy(csvRow[1]);
                StatusRejestracjiFiskalnejDokumentu = Utils.UsunCudzyslowy(csvRow[2]);
                NumerDokumentu = Utils.UsunCudzyslowy(csvRow[3]);
                NumerDokumentuDostawcy = Utils.UsunCudzyslowy(csvRow[4]);
                RozszerzenieNumeruWpisanePrzezUzytkownika = Utils.UsunCudzyslowy(csvRow[5]);
                PelnyNumerDokumentu = Utils.UsunCudzyslowy(csvRow[6]);
                NumerDokumentuKorygujacego = Utils.UsunCudzyslowy(csvRow[7]);
                DataWystawieniaDokumentuKorygowanego = Utils.UsunCudzyslowy(csvRow[8]);
                NumerZamowienia = Utils.UsunCudzyslowy(csvRow[9]);
                MagazynDocelowyDlaMM = Utils.UsunCudzyslowy(csvRow[10]);
                KodIdentyfikacyjnyKontrahenta = Utils.UsunCudzyslowy(csvRow[11]);
                NazwaSkroconaKontrahenta = Utils.UsunCudzyslowy(csvRow[12]);
                NazwaPelnaKontrahenta = Utils.UsunCudzyslowy(csvRow[13]);
                MiastoKontrahenta = Utils.UsunCudzyslowy(csvRow[14]);
                KodPocztowyKontrahenta = Utils.UsunCudzyslowy(csvRow[15]);
                UlicaINumerKontrahenta = Utils.UsunCudzyslowy(csvRow[16]);
                NIPKontrahenta = Utils.UsunCudzyslowy(csvRow[17]);
                Kategoria = Utils.UsunCudzyslowy(csvRow[18]);
                PodtytulKategorii = Utils.UsunCudzyslowy(csvRow[19]);
                MiejsceWystawienia = Utils.UsunCudzyslowy(csvRow[20]);
                DataWystawienia = Utils.UsunCudzyslowy(csvRow[21]);
                DataSprzedazy = Utils.UsunCudzyslowy(csvRow[22]);
                DataOtrzymania = Utils.UsunCudzyslowy(csvRow[23]);
                LiczbaPozycji = Utils.UsunCudzyslowy(csvRow[24]);
                CzyDokumentWystawionyWgCenNetto = Utils.UsunCudzyslowy(csvRow[25]);
                AktywnaCena = Utils.UsunCudzyslowy(csvRow[26]);
                WartoscNetto = Utils.UsunCudzyslowy(csvRow[27]);
                WartoscVat = Utils.UsunCudzyslowy(csvRow[28]);
                WartoscBrutto = Utils.UsunCudzyslowy(csvRow[29]);
                Koszt = Utils.UsunCudzyslowy(csvRow[30]);
                RabatNazwa = Utils.UsunCudzyslowy(csvRow[31]);
                RabatProcent = Utils.UsunCudzyslowy(csvRow[32]);
                FormaPlatnosci = Utils.UsunCudzyslowy(csvRow[33]);
                TerminPlatnosci = Utils.UsunCudzyslowy(csvRow[34]);
                KwotaZaplaconaPrzyOdbiorzeDokumentu = Utils.UsunCudzyslowy(csvRow[35]);
                WartoscDoZaplaty = Utils.UsunCudzyslowy(csvRow[36]);
                ZaokraglenieWartosciDoZaplaty = Utils.UsunCudzyslowy(csvRow[37]);
                ZaokraglenieWartosciVAT = Utils.UsunCudzyslowy(csvRow[38]);
                AutomatyczniePrzeliczanaTabelaVATiWartoscDokumentu = Utils.UsunCudzyslowy(csvRow[39]);
                NieUzywane1 = Utils.UsunCudzyslowy(csvRow[40]);
                NazwiskoImieOsobyWystawiajacejDokument = Utils.UsunCudzyslowy(csvRow[41]);
                NazwiskoImieOsobyOdbierajacejDokument = Utils.UsunCudzyslowy(csvRow[42]);
                PodstawaWydaniaDokumentu = Utils.UsunCudzyslowy(csvRow[43]);
                WartoscWydanychOpakowan = Utils.UsunCudzyslowy(csvRow[44]);
                WartoscZwroconychOpakowan = Utils.UsunCudzyslowy(csvRow[45]);
                WalutaSymbol = Utils.UsunCudzyslowy(csvRow[46]);
                KursWaluty = Utils.UsunCudzyslowy(csvRow[47]);
                Uwagi = Utils.UsunCudzyslowy(csvRow[48]);
                Komentarz = Utils.UsunCudzyslowy(csvRow[49]);
                PodtytulDokumentu = Utils.UsunCudzyslowy(csvRow[50]);
                NieUzywane2 = Utils.UsunCudzyslowy(csvRow[51]);
                PrzeprowadzonyImportDokumentu = Utils.UsunCudzyslowy(csvRow[52]);
                DokumentEksportowy = Utils.UsunCudzyslowy(csvRow[53]);
                RodzajTransakcji = Utils.UsunCudzyslowy(csvRow[54]);
                PlatnoscKartaNazwa = Utils.UsunCudzyslowy(csvRow[55]);
                PlatnoscKartaKwota = Utils.UsunCudzyslowy(csvRow[56]);
                PlatnoscKredytowaNazwa = Utils.UsunCudzyslowy(csvRow[57]);
                PlatnoscKredytowaKwota = Utils.UsunCudzyslowy(csvRow[58]);
                PanstwoKontrahenta = Utils.UsunCudzyslowy(csvRow[59]);
                PrefiksPanstwaUEKontrahenta = Utils.UsunCudzyslowy(csvRow[60]);
                CzyKontrahentJestUnijny = Utils.UsunCudzyslowy(csvRow[61]);

                // Items are parsed only after the header has been accepted, using the same method
                // value the caller passed to the constructor.
                SetPozycje(pozycjeTekst, metoda);
            }
        }
        /// <summary>
        /// Builds a new dictionary on each call, so callers may change the result freely. Adding a
        /// key twice would throw ArgumentException, so each code must stay unique.
        /// </summary>
        public static Dictionary<string, string> GetTypyDokumentow()
        {
            Dictionary<string, string> typyAll = new Dictionary<string, string>();


            typyAll.Add("FZ", "faktura zakupu");
            typyAll.Add("FR", "faktura zakupu RR");
            typyAll.Add("FS", "faktura sprzedaży");
            typyAll.Add("RZ", "rachunek zakupu");
            typyAll.Add("RS", "rachunek sprzedaży");
            typyAll.Add("KFZ", "korekta faktury zakupu");
            typyAll.Add("KFS", "korekta faktury sprzedaży");
            typyAll.Add("KRZ", "korekta rachunku zakupu");

            typyAll.Add("KRS", "korekta rachunku sprzedaży");
            typyAll.Add("MMW", "przesunięcie międzymagazynowe");
            typyAll.Add("PZ", "przyjęcie zawnętrzne");
            typyAll.Add("WZ", "wydanie zawnętrzne");
            typyAll.Add("VPZ", "PZ z VAT");
            typyAll.Add("VWZ", "WZ z VAT");
            typyAll.Add("PW", "przychód wewnętrzny");
            typyAll.Add("RW", "rozchód wewnętrzny");
            typyAll.Add("ZW", "zwrot ze sprzedaży detalicznej");
            typyAll.Add("ZD", "zamówienie do dostawcy");
            typyAll.Add("ZK", "zamówienia od klienta");
            typyAll.Add("PA", "paragon");

            return typyAll;
        }


        /// <summary>
        /// Opens its own session from the login, reads the per-type enable flags and definition
        /// symbols from _config._confRALDALIA, and returns one TypyDokDef per enabled type. The
        /// list follows the order of the checks below: FZ, FR, FS, RZ, RS, KFZ, KFS, KRZ, KRS, PA.
        /// The other codes in GetTypyDokumentow are never added here.
        /// </summary>
        public static List<TypyDokDef> PobierzTypyImport(Login login, SubiektImportParams Params)
        {
            List<TypyDokDef> types = new List<TypyDokDef>();

            using (var sesja = login.CreateSession(true, true))
            {

                String symbol = "";

                // This flag decides where the fallback symbols come from: true takes them from the
                // import parameters, false from two configuration keys.
                bool setGlobalDocs = _config._confRALDALIA.GetValue<bool>(sesja, "cbEwiPodczasImportu", false);


                // Params.DefinicjaZakup and Params.DefinicjaSprzedaz are read only when
                // setGlobalDocs is true, so they matter only in that case. Otherwise the fallbacks
                // are the stored values, or "ZR" and "SPT" when nothing is stored. Purchase-side
                // types use the ZR fallback and sales-side types the SPT one.
                String defSubiektZR = setGlobalDocs ? Params.DefinicjaZakup.Symbol : _config._confRALDALIA.GetValue<String>(sesja, "defDokSubiektZR", "ZR");
                String defSubiektSPT = setGlobalDocs ? Params.DefinicjaSprzedaz.Symbol : _config._confRALDALIA.GetValue<String>(sesja, "defDokSubiektSPT", "SPT");
                
                //faktura zakupu
                if (_config._confRALDALIA.GetValue<bool>(sesja, "cbDokFZ", false))
                {
                    // A stored per-type symbol overrides the shared fallback. The key name is kept
                    // in the TypyDokDef as well, so other code can tell which setting the symbol
                    // came from; the same pattern repeats for each type below.
                    symbol = _config._confRALDALIA.GetValue<String>(sesja, "defZRDokFZ_conf", defSubiektZR);
                    types.Add(new TypyDokDef("FZ", symbol, "defZRDokFZ_conf"));
                }


                //faktura zakupu RR
                if (_config._confRALDALIA.GetValue<bool>(sesja, "cbDokFR", false))
                {
                    symbol = _config._confRALDALIA.GetValue<String>(sesja, "defZRDokFR_conf", defSubiektZR);
                    types.Add(new TypyDokDef("FR", symbol, "defZRDokFR_conf"));
                }

                //faktura sprzedaży
                if (_config._confRALDALIA.GetValue<bool>(sesja, "cbDokFS", false))
                {
                    symbol = _config._confRALDALIA.GetValue<String>(sesja, "defSPTDokFS_conf", defSubiektSPT);
                    types.Add(new TypyDokDef("FS", symbol, "defSPTDokFS_conf"));
                }


                //rachunek zakupu
                if (_config._confRALDALIA.GetValue<bool>(sesja, "cbDokRZ", false))
                {
                    symbol = _config._confRALDALIA.GetValue<String>(sesja, "defZRDokRZ_conf", defSubiektZR);
                    types.Add(new TypyDokDef("RZ", symbol, "defZRDokRZ_conf"));
                }

                //rachunek sprzedaży
                if (_config._confRALDALIA.GetValue<bool>(sesja, "cbDokRS", false))
                {
                    symbol = _config._confRALDALIA.GetValue<String>(sesja, "defSPTDokRS_conf", defSubiektSPT);
                    types.Add(new TypyDokDef("RS", symbol, "defSPTDokRS_conf"));
                }

                //korekta faktury zakupu
                if (_config._confRALDALIA.GetValue<bool>(sesja, "cbDokKFZ", false))
                {
                    symbol = _config._confRALDALIA.GetValue<String>(sesja, "defZRDokKFZ_conf", defSubiektZR);
                    types.Add(new TypyDokDef("KFZ", symbol, "defZRDokKFZ_conf"));
                }

                //korekta faktury sprzedaży
                if (_config._confRALDALIA.GetValue<bool>(sesja, "cbDokKFS", false))
                {
                    symbol = _config._confRALDALIA.GetValue<String>(sesja, "defSPTDokKFS_conf", defSubiektSPT);
                    types.Add(new TypyDokDef("KFS", symbol, "defSPTDokKFS_conf"));
                }

                //korekta rachunku zakupu
                if (_config._confRALDALIA.GetValue<bool>(sesja, "cbDokKRZ", false))
                {
                    symbol = _config._confRALDALIA.GetValue<String>(sesja, "defZRDokKRZ_conf", defSubiektZR);
                    types.Add(new TypyDokDef("KRZ", symbol, "defZRDokKRZ_conf"));
                }

                //korekta rachunku sprzedaży
                if (_config._confRALDALIA.GetValue<bool>(sesja, "cbDokKRS", false))
                {
                    symbol = _config._confRALDALIA.GetValue<String>(sesja, "defSPTDokKRS_conf", defSubiektSPT);
                    types.Add(new TypyDokDef("KRS", symbol, "defSPTDokKRS_conf"));
                }
                //paragon
                if (_config._confRALDALIA.GetValue<bool>(sesja, "cbDokPA", false))
                {
                    symbol = _config._confRALDALIA.GetValue<String>(sesja, "defSPTDokPA_conf", defSubiektSPT);
                    // The receipt type PA falls back to the sales-side symbol, like the other
                    // sales documents.
                    types.Add(new TypyDokDef("PA", symbol, "defSPTDokPA_conf"));
                }

            }

            return types;
        }
        /// <summary>
        /// Returns true only when a TypyDokDef from PobierzTypyImport has exactly this code,
        /// compared with case-sensitive ==. For example, "FZ" is accepted only if cbDokFZ is set.
        /// Each call opens a new session and reads the whole configuration again, so calling it
        /// once per document repeats that work.
        /// </summary>
        public static bool CzyDodacDokumentTyp(String typ, Login login, SubiektImportParams Params)
        {
            bool ret = false;
            // Only the first match matters, so the loop stops at it.
            List<TypyDokDef> listaTypow = PobierzTypyImport(login, Params);
            for (int i = 0; i < listaTypow.Count; i++)
            {
                if (listaTypow[i].TypDokumentu == typ)
                {
                    ret = true;
                    break;
                }
            }

            return ret;

        }
        /// <summary>
        /// Replaces the item list with a freshly built one instead of appending, so calling this
        /// again drops the earlier items.
        /// </summary>
        protected void SetPozycje(List<String> rows, MetodaImportuEwidencji metoda)
        {
            // In the default method each input line becomes exactly one PozDokEwidencjiSub; an
            // empty input gives an empty list.
            if (metoda == MetodaImportuEwidencji.Domyslna)
            {
                List<PozDokEwidencjiSub> newList = new List<PozDokEwidencjiSub>();
                foreach (String rowP in rows)
                {
                    newList.Add(new PozDokEwidencjiSub(rowP));
                }
                _pozycje = newList;

            }
            else if (metoda == MetodaImportuEwidencji.SubiektDoSubiekt)
            {
                // In this method one item can span several input lines. A line whose first column
                // parses to a positive integer starts a new item, and any other line is appended
                // to the current item with a single space.
                List<PozDokEwidencjiSubDoSub> newList = new List<PozDokEwidencjiSubDoSub>();

                List<String> pozycjeNew = new List<string>();
                String currentRow = "";
                for (int j = 0; j < rows.Count; j++)
                {
                    // Only the first column of each line is used here, to decide whether the line
                    // starts an item.
                    string[] dataDod = Utils.Split(rows[j], new char[] { ',' });

                    int currentIndex = -1;

                    try
                    {
                        // Any exception is swallowed, including a failed parse or a missing first
                        // column. currentIndex then stays -1 and the line is treated as a
                        // continuation.
                        currentIndex = int.Parse(Utils.UsunCudzyslowy(dataDod[0]));
                    }
                    catch
                    {
                    }

                    // Zero and negative numbers also count as continuations, not as item starts.
                    if (currentIndex > 0)
                    {

                        // The check skips the empty buffer before the first item, so no blank item
                        // is added. Example: the lines "1,a", "b", "2,c", with first columns 1, b
                        // and 2, give two items: "1,a b" and "2,c".
                        if (!String.IsNullOrEmpty(currentRow))
                        {
                            pozycjeNew.Add(currentRow);
                        }
                        currentRow = rows[j];
                    }
                    else
                    {
                        // A continuation line before any item start still builds a buffer, with a
                        // leading space: " b". That text is then saved as an item of its own when
                        // the next start line or the end of input arrives.
                        currentRow = currentRow + " " + rows[j];
                    }
                    
                    // The last buffer is flushed after the final line has been handled, whatever
                    // that line was. With no input lines the loop never runs and pozycjeNew stays
                    // empty.
                    if (j == rows.Count - 1)
                        pozycjeNew.Add(currentRow);
                }



                foreach (String rowP in pozycjeNew)
                {
                    // Each merged text becomes one PozDokEwidencjiSubDoSub, which does its own
                    // column parsing.
                    newList.Add(new PozDokEwidencjiSubDoSub(rowP));
                }
                _pozycjeSub = newList;
            }

        }

    }
}
