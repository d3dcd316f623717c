/*
 * Turns one parsed Subiekt document into an enova VAT register entry (ZakupEwidencja or
 * SprzedazEwidencja) or, on a separate path, into a trade document with item lines.
 * CreateDokumentEwidencji first skips headers already saved under the SubiektNumerDokumentu
 * feature. It then picks the document definition, dates, counterparty, VAT elements and payment.
 * Each path adds rows to the caller's Session, bumps the caller's counter and writes problems to
 * the caller's Log. When the listed gross differs from the summed lines, a note is kept in a
 * private list. WypiszDokORoznejWartosci writes those notes out after the documents have been
 * processed.
 */
using PriveTec.ImportSubiekt._config;
using PriveTec.ImportSubiekt._config.Ewidencja.Mapowanie;
using PriveTec.ImportSubiekt._config.Ewidencja.Zaawansowane;
using PriveTec.ImportSubiekt._config.model;
using static PriveTec.ImportSubiekt._config.SubiektEnumConfig;
using PriveTec.ImportSubiekt._dodatek._impPage;
using PriveTec.ImportSubiekt._dodatek.model.subiekt;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Towary;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace PriveTec.ImportSubiekt._dodatek.model.enova
{
    /// <summary>
    /// Holds no session or module state between calls, only the gross-mismatch notes, so one
    /// instance reused across a run collects the notes for every document it handled.
    /// </summary>
    public class FactoryDokEwidencji
    {
        /// <summary>
        /// Filled by CreateDokumentEwidencji whenever the document gross differs from the sum of
        /// imported VAT lines, and read only by WypiszDokORoznejWartosci; it is never cleared in
        /// this class.
        /// </summary>
        List<string> dokORoznejWartosci = new List<string>();

        /// <summary>
        /// Purchase type codes are FZ, RZ, KFZ, KRZ and FR; matching is exact and case-sensitive,
        /// and a null code falls to default and returns false.
        /// </summary>
        public bool sprawdzZakup(string typ)
        {
            switch (typ)
            {
                case "FZ":
                    return true;
                case "RZ":
                    return true;
                case "KFZ":
                    return true;
                case "KRZ":
                    return true;
                case "FR":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sale type codes are FS, RS, KFS, KRS, PA and FM; as with purchases the match is exact,
        /// and anything else, including null, returns false.
        /// </summary>
        public bool sprawdzSprzedaz(string typ)
        {
            switch (typ)
            {
                case "FS":
                    return true;
                case "RS":
                    return true;
                case "KFS":
                    return true;
                case "KRS":
                    return true;
                case "PA":
                    return true;
                case "FM":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds one VAT register entry from dok inside session. The order of steps is: duplicate
        /// check, register kind and definition, optional advanced override, position check, row
        /// creation, dates, counterparty, VAT lines, gross check, then payment. Any exception ends
        /// the method in the catch, which logs the document and leaves the counter unchanged.
        /// </summary>
        public void CreateDokumentEwidencji(SubiektImportParams Params, Session session, DokEwidencjiSub dok, UstawieniaConfigEnova konfiguracja, ref int licznikDodanychDokumentow, ref Log log, List<KontrahentSub> KontrahenciSubL)
        {
            try
            {
                CoreModule cm = CoreModule.GetInstance(session);

                Soneta.Core.DefinicjaDokumentu defDokKor = null;

                // The check uses NaglowekTXT, the same value stored in
                // Features["SubiektNumerDokumentu"] further down, so a header imported once is
                // logged and skipped on later runs.
                if (SprawdzCzyDokumentZostalJuzZaimportowany(session, dok.NaglowekTXT))
                {
                    log.WriteLine($"Dokument typ: {dok.TypDokumentu}, Numer dokumentu: {dok.NumerDokumentu}, Pełny numer: {dok.PelnyNumerDokumentu}, Numer obcy: {dok.NumerDokumentuDostawcy}, Został już zaimportowany.");
                    return;
                }

                bool czyParagon = false;

                Soneta.EwidencjaVat.HandlowyEwidencja ewi = null;

                #region Definicje Zaawansowane

                // Set only when the configuration has advanced definitions for the document's
                // category; the override below also needs docAdvDef to be found for this exact
                // type.
                bool czyZaawansDef = false;

                DocAdvancedDef docAdvDef = null;

                #endregion

                #region Dodaj Ewidencję

                // A type that is in neither list leaves ewi null and defDokKor unset.
                if (sprawdzZakup(dok.TypDokumentu))
                {
                    ewi = new Soneta.EwidencjaVat.ZakupEwidencja();

                    // With selection at import time the definition chosen in the import parameters
                    // is used for every purchase, and the per-type and advanced configuration is
                    // ignored.
                    if (konfiguracja.WyborEwidencjiPrzyImporcie)
                    {
                        defDokKor = Params.DefinicjaZakup;
                    }
                    else
                    {
                        // The configured entry for this purchase type supplies the definition
                        // symbol. If no entry matches, defDokC is null, the next line throws, and
                        // the outer catch logs the document.
                        ConfigDefinicjeDok defDokC = konfiguracja.DefinicjeDok.Where(d => d.KatDokumentu == TypDokumentu.ZakupEwidencja && d.TypDokumentu == dok.TypDokumentu).FirstOrDefault();

                        defDokKor = cm.DefDokumentow.WgSymbolu[defDokC.SymbolDefinicji];

                        // Advanced mode is enabled if any advanced entry exists for the purchase
                        // category. The entry itself is then looked up only by the type code.
                        if (konfiguracja.DefinicjeDokZaaw.Where(d => d.DefinicjaDokC.KatDokumentu == TypDokumentu.ZakupEwidencja).ToList().Count > 0)
                        {
                            czyZaawansDef = true;
                            docAdvDef = konfiguracja.DefinicjeDokZaaw.Where(d => d.DefinicjaDokC.TypDokumentu == dok.TypDokumentu).FirstOrDefault();
                        }
                    }
                }
                else if (sprawdzSprzedaz(dok.TypDokumentu))
                {
                    ewi = new Soneta.EwidencjaVat.SprzedazEwidencja();

                    // Sales start with the generic description; the switch below replaces it only
                    // for FS and KFS, so RS, KRS, PA and FM keep it.
                    ewi.Opis = "sprzedaż";

                    if (konfiguracja.WyborEwidencjiPrzyImporcie)
                    {
                        defDokKor = Params.DefinicjaSprzedaz;
                    }
                    else
                    {
                        ConfigDefinicjeDok defDokC = konfiguracja.DefinicjeDok.Where(d => d.KatDokumentu == TypDokumentu.SprzedażEwidencja && d.TypDokumentu == dok.TypDokumentu).FirstOrDefault();

                        defDokKor = cm.DefDokumentow.WgSymbolu[defDokC.SymbolDefinicji];

                        if (konfiguracja.DefinicjeDokZaaw.Where(d => d.DefinicjaDokC.KatDokumentu == TypDokumentu.SprzedażEwidencja).ToList().Count > 0)
                        {
                            czyZaawansDef = true;
                            docAdvDef = konfiguracja.DefinicjeDokZaaw.Where(d => d.DefinicjaDokC.TypDokumentu == dok.TypDokumentu).FirstOrDefault();
                        }
                    }
                }

                #endregion

                #region Definicje Zaawansowane

                // The advanced entry replaces the definition picked above with one chosen by the
                // counterparty's country.
                if (czyZaawansDef)
                {
                    if (docAdvDef != null)
                    {
                        string panstwoKontr = dok.PanstwoKontrahenta;

                        // The country is found by its name as given in the document; an unknown
                        // name counts as Poland, so it gets the Polish definition.
                        KrajTbl kraj = cm.KrajeTbl.WgNazwa[panstwoKontr];

                        if (kraj == null)
                        {
                            kraj = cm.KrajeTbl.Poland;
                        }

                        // Poland takes DefinicjaPL, any other EU country DefinicjaUE, and every
                        // other country DefinicjaOT.
                        if (kraj == cm.KrajeTbl.Poland)
                        {
                            defDokKor = docAdvDef.DefinicjaPL;
                        }
                        else if (kraj.UE)
                        {
                            defDokKor = docAdvDef.DefinicjaUE;
                        }
                        else
                        {
                            defDokKor = docAdvDef.DefinicjaOT;
                        }
                    }
                }

                #endregion

                // Only purchase types and FS/KFS get a description here; the other sale types keep
                // the one set when the register entry was created.
                switch (dok.TypDokumentu)
                {
                    case "FZ":
                        ewi.Opis = "zakup";
                        break;
                    case "FR":
                        ewi.Opis = "zakup RR";
                        break;
                    case "RZ":
                        ewi.Opis = "zakup rachunek";
                        break;
                    case "KFZ":
                        ewi.Opis = "korekta zakupu";
                        break;
                    case "KRZ":
                        ewi.Opis = "korekta zakupu";
                        break;
                    case "FS":
                        ewi.Opis = "sprzedaż";
                        break;
                    case "KFS":
                        ewi.Opis = "korekta sprzedaży";
                        break;
                }

                // Each import method reads its own position list, so only the count that matches
                // Params.MetodaImportuDokEwiSub decides whether the document is skipped.
                int ilePoz = dok.GetPozycje.Count;
                int ilePozSubDSub = dok.GetPozycjeSub.Count;

                // An empty list returns before AddRow, so no register row is created and the
                // counter is not increased; a method that is neither value skips this check.
                if (Params.MetodaImportuDokEwiSub == MetodaImportuEwidencji.Domyslna)
                {
                    if (ilePoz == 0)
                        return;
                }
                else if (Params.MetodaImportuDokEwiSub == MetodaImportuEwidencji.SubiektDoSubiekt)
                {
                    if (ilePozSubDSub == 0)
                        return;
                }
                // The row is added to the register table before its definition and fields are set.
                cm.DokEwidencja.AddRow(ewi);

                ewi.Definicja = defDokKor;

                // An empty receipt date takes the issue date, so the DataOtrzymania options for
                // operation and inflow dates below always have a value to parse.
                if (string.IsNullOrEmpty(dok.DataOtrzymania)) dok.DataOtrzymania = dok.DataWystawienia;

                // The supplier's number is used unless it equals the empty string; otherwise the
                // full Subiekt number goes into the register.
                ewi.NumerDokumentu = dok.NumerDokumentuDostawcy != "" ? dok.NumerDokumentuDostawcy : dok.PelnyNumerDokumentu;
                ewi.Features["SubiektNumerDokumentu"] = dok.NaglowekTXT;

                // Date keeps only the day, so the time part is read and then dropped.
                ewi.DataDokumentu = (Date)DateTime.ParseExact(dok.DataWystawienia, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                // Both the DataDokumentu and DataWystawienia options give the issue date, parsed
                // from the fixed 14-digit yyyyMMddHHmmss text.
                if (konfiguracja.DataEwidencji == SubDataEwi.DataDokumentu || konfiguracja.DataEwidencji == SubDataEwi.DataWystawienia)
                {
                    ewi.DataEwidencji = (Date)DateTime.ParseExact(dok.DataWystawienia, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                }

                // The operation date comes from the issue, sale or receipt date, following the
                // configuration; any other option leaves it unset here.
                if (konfiguracja.DataOperacji == SubDataEwi2.DataWystawienia)
                {
                    ewi.DataOperacji = (Date)DateTime.ParseExact(dok.DataWystawienia, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                }
                else if (konfiguracja.DataOperacji == SubDataEwi2.DataSprzedazy)
                {
                    ewi.DataOperacji = (Date)DateTime.ParseExact(dok.DataSprzedazy, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                }
                else if (konfiguracja.DataOperacji == SubDataEwi2.DataOtrzymania)
                {
                    ewi.DataOperacji = (Date)DateTime.ParseExact(dok.DataOtrzymania, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                }
                // This copy must run after the operation date is chosen, because the DataOperacji
                // option copies whatever value was set just above.
                if (konfiguracja.DataEwidencji == SubDataEwi.DataOperacji) ewi.DataEwidencji = ewi.DataOperacji;

                // The inflow date uses the same three sources as the operation date, chosen by a
                // separate setting.
                if (konfiguracja.DataWplywu == SubDataEwi2.DataWystawienia)
                {
                    ewi.DataWplywu = (Date)DateTime.ParseExact(dok.DataWystawienia, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                }
                else if (konfiguracja.DataWplywu == SubDataEwi2.DataSprzedazy)
                {
                    ewi.DataWplywu = (Date)DateTime.ParseExact(dok.DataSprzedazy, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                }
                else if (konfiguracja.DataWplywu == SubDataEwi2.DataOtrzymania)
                {
                    ewi.DataWplywu = (Date)DateTime.ParseExact(dok.DataOtrzymania, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                }

                // Only PA marks a receipt; the flag is handed to Utils.GetKontrahent when the
                // enova counterparty is looked up.
                if (dok.TypDokumentu == "PA") czyParagon = true;

                //bez weryfikacji danych kontrahenta

                bool cbKod = _config._confRALDALIA.GetValue<bool>(session, "opcjaKodKontrahenta_conf", true);
                bool cbNIP = _config._confRALDALIA.GetValue<bool>(session, "opcjaNIPKontrahenta_conf", true);
                bool cbNazwa = _config._confRALDALIA.GetValue<bool>(session, "opcjaSzukajNazwaKontrahenta_conf", false);

                // The counterparty is first matched by code in the list loaded from Subiekt.
                var kontraZnaleziony = KontrahenciSubL.Where(k => k.Kod == dok.KodIdentyfikacyjnyKontrahenta).ToList();

                KontrahentSub ktr = null;

                // A code is trusted only when it matches exactly one entry; zero or several
                // matches fall back to the first entry with the same full name.
                if (kontraZnaleziony.Count == 1)
                {
                    ktr = kontraZnaleziony.FirstOrDefault();
                }
                else
                {
                    ktr = KontrahenciSubL.Where(k => k.NazwaPelna == dok.NazwaPelnaKontrahenta).FirstOrDefault();
                }


                // When neither lookup finds a match, a transient KontrahentSub is built from the
                // address and tax fields printed on the document. It has no KontrahentEnova, so
                // the Guid lookup is skipped.
                if (ktr == null)     //jeśli nie znalazł kontrahenta w subiekcie
                {
                    ktr = new KontrahentSub();
                    ktr.NIPKontrahenta = dok.NIPKontrahenta;
                    ktr.NazwaPelna = dok.NazwaPelnaKontrahenta;
                    ktr.Kod = dok.KodIdentyfikacyjnyKontrahenta;
                    ktr.KodPocztowy = dok.KodPocztowyKontrahenta;
                    ktr.Miasto = dok.MiastoKontrahenta;
                    ktr.NazwaSkrocona = dok.NazwaSkroconaKontrahenta;
                    ktr.Ulica = dok.UlicaINumerKontrahenta;
                    ktr.PrefiksPanstwaUEKontrahenta = dok.PrefiksPanstwaUEKontrahenta;
                }



                Kontrahent kh = null;

                //jeśli istnieje guid kontrahenta

                if (ktr.KontrahentEnova != null)
                {
                    // A Guid saved on the Subiekt counterparty points straight at the enova
                    // record. If that record is missing, the next lookups run.
                    kh = CRMModule.GetInstance(session).Kontrahenci[ktr.KontrahentEnova.Guid];
                }
                // Without a Guid match the shared helper searches the existing enova
                // counterparties, using the configuration and the receipt flag.
                if (kh == null)
                {
                    kh = Utils.GetKontrahent(session, czyParagon, ktr, konfiguracja);
                }

                // As a last resort a new enova counterparty is created from ktr; its own counter
                // is local and is discarded.
                if (kh == null)
                {
                    FactoryKontrahent fk = new FactoryKontrahent();
                    int licznik = 0;
                    kh = fk.Create(session, ktr, konfiguracja, ref licznik, log);
                }

                ewi.Podmiot = kh;

                #region VAT

                // The register entry is left in the buffer state while its VAT lines are added.
                ewi.Stan = StanEwidencji.Bufor;

                // Sums the gross of the imported lines only, so that it can be compared with the
                // document total after both loops.
                Currency ewiBrutto = Currency.Zero;

                // Every amount below is multiplied by this rate, so values are in the base
                // currency; for example netto "100.00" at rate "4.30" gives 430.
                double parCurs = double.Parse(dok.KursWaluty, CultureInfo.InvariantCulture);

                // Default method: lines come from GetPozycje, and a rate definition is created
                // when none matches.
                if (Params.MetodaImportuDokEwiSub == MetodaImportuEwidencji.Domyslna)
                {
                    foreach (PozDokEwidencjiSub dhp in dok.GetPozycje)
                    {
                        // The element table and rate table are fetched again on every pass; each
                        // call goes through the same session.
                        Soneta.EwidencjaVat.EleEwidencjiVATT eleEwiVAT = Soneta.EwidencjaVat.EwidencjaVatModule.GetInstance(session).EleEwidencjiVATT;
                        Soneta.EwidencjaVat.ElemEwidencjiVAT eleEwiVATNew = null;
                        Soneta.Core.DefStawekVat defStawVat = CoreModule.GetInstance(session).DefStawekVat;

                        // The element type must match the concrete register type; the exact
                        // GetType comparison covers only the two register classes created above.
                        if (ewi.GetType() == typeof(Soneta.EwidencjaVat.ZakupEwidencja))
                        {
                            eleEwiVATNew = new Soneta.EwidencjaVat.ElemEwidencjiVATZakup((Soneta.EwidencjaVat.ZakupEwidencja)ewi);
                        }
                        else if (ewi.GetType() == typeof(Soneta.EwidencjaVat.SprzedazEwidencja))
                        {
                            eleEwiVATNew = new Soneta.EwidencjaVat.ElemEwidencjiVATSprzedaz((Soneta.EwidencjaVat.SprzedazEwidencja)ewi);
                        }

                        Double netto = Double.Parse(dhp.WartoscNetto, CultureInfo.InvariantCulture) * parCurs;
                        Double vat = Double.Parse(dhp.KwotaVat, CultureInfo.InvariantCulture) * parCurs;
                        Double brutto = Double.Parse(dhp.WartoscBrutto, CultureInfo.InvariantCulture) * parCurs;

                        // Lines with zero gross or zero net are skipped before AddRow. They add no
                        // element and are not summed, so they can cause a gross mismatch note.
                        if (brutto == 0 || netto == 0)
                        {
                            continue;
                        }

                        eleEwiVAT.AddRow(eleEwiVATNew);

                        decimal vatProc = default(decimal);

                        // The rate text is parsed in the current culture. Text such as "npo" or
                        // "ZW" fails to parse and leaves 0, and "23" becomes 23 / 100 = 0.23.
                        decimal.TryParse(dhp.VatTekst, out vatProc);
                        vatProc = vatProc / 100;

                        Soneta.Core.DefinicjaStawkiVat stawkiVat = null;

                        Soneta.Core.DefinicjaStawkiVat stawkiVatDefinicjaNowa = null;

                        Soneta.Core.StatusStawkiVat stawkiStat = Soneta.Core.StatusStawkiVat.Normalna;

                        // "npo" is matched case-sensitively, while the exempt code is matched
                        // after upper-casing, so "zw" and "Zw" are both exempt.
                        if (dhp.VatTekst == "npo")
                        {
                            stawkiStat = Soneta.Core.StatusStawkiVat.Unit;
                            vatProc = 0;
                        }
                        else if (dhp.VatTekst.ToUpper() == "ZW")
                        {
                            stawkiStat = Soneta.Core.StatusStawkiVat.NieOpodatkowany;
                            vatProc = 0;
                        }
                        else
                        {
                            stawkiStat = Soneta.Core.StatusStawkiVat.Normalna;
                        }

                        // Rates are looked up by status and fraction, so 0.23 finds the normal 23
                        // percent definition.
                        stawkiVat = defStawVat[stawkiStat, new Percent(vatProc), false];

                        // A missing rate is created for Poland with the same percent and status
                        // and added to the rate table, and the element uses the new definition.
                        if (stawkiVat == null)
                        {
                            stawkiVatDefinicjaNowa = new Soneta.Core.DefinicjaStawkiVat();
                            stawkiVatDefinicjaNowa.Stawka.Kraj = cm.KrajeTbl.Poland;
                            stawkiVatDefinicjaNowa.Stawka.Procent = new Percent(vatProc);
                            stawkiVatDefinicjaNowa.Stawka.Status = stawkiStat;
                            defStawVat.AddRow(stawkiVatDefinicjaNowa);
                        }

                        if (stawkiVat != null)
                        {
                            eleEwiVATNew.DefinicjaStawki = stawkiVat;
                        }
                        else
                        {
                            eleEwiVATNew.DefinicjaStawki = stawkiVatDefinicjaNowa;

                        }

                        eleEwiVATNew.Netto = new Currency(netto);
                        eleEwiVATNew.VAT = new Currency(vat);

                        // T_E is the default kind; the checks below may replace it, and a later
                        // rule overrides an earlier one.
                        eleEwiVATNew.Rodzaj = Soneta.EwidencjaVat.RodzajZakupuVAT.T_E;

                        // For purchases a definition name containing "usług" in any case makes the
                        // line a service. An active extension on the definition then wins with its
                        // own default kind.
                        if (sprawdzZakup(dok.TypDokumentu))
                        {
                            if (ewi.Definicja.Nazwa.ToLower().Contains("usług"))
                            {
                                eleEwiVATNew.Rodzaj = Soneta.EwidencjaVat.RodzajZakupuVAT.Uslugi;
                            }

                            if (ewi.Definicja is Soneta.EwidencjaVat.ZakupEwidencja.ZakupEwidencjaDefDok zakDef)
                            {
                                if (zakDef.RozszerzenieAktywne)
                                {
                                    eleEwiVATNew.Rodzaj = zakDef.DomyslnyRodzajVAT;
                                }
                            }
                        }
                        else if (sprawdzSprzedaz(dok.TypDokumentu))
                        {
                            if (ewi.Definicja.Nazwa.ToLower().Contains("usług"))
                            {
                                eleEwiVATNew.RodzajSprzedazy = Soneta.EwidencjaVat.RodzajSprzedazyVAT.Uslugi;
                            }

                            // For sales the extension sets both the purchase-style kind and the
                            // sale kind from the same DomyslnyRodzajVAT value by a cast.
                            if (ewi.Definicja is Soneta.EwidencjaVat.SprzedazEwidencja.SprzedazEwidencjaDefDok sprzDef)
                            {
                                if (sprzDef.RozszerzenieAktywne)
                                {
                                    eleEwiVATNew.Rodzaj = sprzDef.DomyslnyRodzajVAT;

                                    eleEwiVATNew.RodzajSprzedazy = (Soneta.EwidencjaVat.RodzajSprzedazyVAT)sprzDef.DomyslnyRodzajVAT;

                                }
                            }
                        }
                        // The sum adds the converted gross of each kept line; skipped lines never
                        // reach this point.
                        ewiBrutto = ewiBrutto + new Currency(brutto);
                    }
                }

                else if (Params.MetodaImportuDokEwiSub == MetodaImportuEwidencji.SubiektDoSubiekt)
                {
                    // Subiekt-to-Subiekt method: lines come from GetPozycjeSub, the VAT amount
                    // comes from WartoscVAT, and no rate definition is created when none is found.
                    foreach (PozDokEwidencjiSubDoSub dhp in dok.GetPozycjeSub)
                    {
                        Soneta.EwidencjaVat.EleEwidencjiVATT eleEwiVAT = Soneta.EwidencjaVat.EwidencjaVatModule.GetInstance(session).EleEwidencjiVATT;
                        Soneta.EwidencjaVat.ElemEwidencjiVAT eleEwiVATNew = null;
                        Soneta.Core.DefStawekVat defStawVat = CoreModule.GetInstance(session).DefStawekVat;

                        if (ewi.GetType() == typeof(Soneta.EwidencjaVat.ZakupEwidencja))
                        {
                            eleEwiVATNew = new Soneta.EwidencjaVat.ElemEwidencjiVATZakup((Soneta.EwidencjaVat.ZakupEwidencja)ewi);
                        }
                        else if (ewi.GetType() == typeof(Soneta.EwidencjaVat.SprzedazEwidencja))
                        {
                            eleEwiVATNew = new Soneta.EwidencjaVat.ElemEwidencjiVATSprzedaz((Soneta.EwidencjaVat.SprzedazEwidencja)ewi);
                        }

                        Double netto = Double.Parse(dhp.WartoscNetto, CultureInfo.InvariantCulture) * parCurs;
                        Double vat = Double.Parse(dhp.WartoscVAT, CultureInfo.InvariantCulture) * parCurs;
                        Double brutto = Double.Parse(dhp.WartoscBrutto, CultureInfo.InvariantCulture) * parCurs;

                        if (brutto == 0 || netto == 0)
                        {
                            continue;
                        }

                        eleEwiVAT.AddRow(eleEwiVATNew);

                        // The rate text is lower-cased for matching, but null or empty text is
                        // kept unchanged, so the switch takes its default branch.
                        string procStawkiVat = string.IsNullOrEmpty(dhp.StawkaVatProcent) ? dhp.StawkaVatProcent : dhp.StawkaVatProcent.ToLower();

                        Soneta.Core.StatusStawkiVat stawkiStat = Soneta.Core.StatusStawkiVat.Normalna;

                        // "npo" becomes Unit, and "zw" or "zw." becomes exempt; every other text,
                        // including a percent, stays Normalna.
                        switch (procStawkiVat)
                        {
                            case "npo":
                                stawkiStat = Soneta.Core.StatusStawkiVat.Unit;
                                break;
                            case "zw":
                                stawkiStat = Soneta.Core.StatusStawkiVat.NieOpodatkowany;
                                break;
                            case "zw.":
                                stawkiStat = Soneta.Core.StatusStawkiVat.NieOpodatkowany;
                                break;
                            default:
                                break;
                        }

                        decimal vatProc = default(decimal);

                        try
                        {
                            // Only normal rates are parsed, through Tools.ParseToDecimal. Any
                            // exception is swallowed and leaves 0, so a text that cannot be read
                            // becomes a zero percent rate.
                            vatProc = stawkiStat == Soneta.Core.StatusStawkiVat.Normalna ? ImportSubiekt.Tools.ParseToDecimal(dhp.StawkaVatProcent) : 0.0M;
                        }
                        catch (Exception)
                        {
                        }

                        // For example "8" gives 8 / 100 = 0.08, and exempt or npo lines stay 0.
                        vatProc /= 100;

                        // The rate comes straight from the lookup; if no definition matches,
                        // whatever the indexer returns is assigned as is.
                        eleEwiVATNew.DefinicjaStawki = defStawVat[stawkiStat, new Percent(vatProc), false];
                        eleEwiVATNew.Netto = new Currency(netto);
                        eleEwiVATNew.VAT = new Currency(vat);

                        // The kind comes from the item type: "2" marks a service, and any other
                        // value gives T_E.
                        if (dhp.TypTowaru == "2")
                        {
                            eleEwiVATNew.Rodzaj = Soneta.EwidencjaVat.RodzajZakupuVAT.Uslugi;
                        }
                        else
                        {
                            eleEwiVATNew.Rodzaj = Soneta.EwidencjaVat.RodzajZakupuVAT.T_E;
                        }

                        ewiBrutto = ewiBrutto + new Currency(brutto);
                    }
                }

                // The document total is converted with the same rate as the lines. Any difference,
                // however small, is recorded once per document.
                Currency dokBrutto = new Currency(Double.Parse(dok.WartoscBrutto, CultureInfo.InvariantCulture) * parCurs);
                if (dokBrutto != ewiBrutto)
                    dokORoznejWartosci.Add($"Dokument {dok.PelnyNumerDokumentu}: wartość brutto {dokBrutto} różni się od sumy pozycji {ewiBrutto}.");

                #endregion

                #region płatność i termin płatności

                // Cash and transfer default to the module's built-in methods and may be replaced
                // by methods chosen in the configuration.
                SposobyZaplaty sposobyZapl = KasaModule.GetInstance(session).SposobyZaplaty;

                SposobZaplaty sposobZaplGotowka = sposobyZapl.Gotówka;
                SposobZaplaty sposobZaplPrzelew = sposobyZapl.Przelew;

                // Each replacement applies only when its Guid is not empty, so one method can be
                // overridden while the other keeps its default.
                if (konfiguracja.cbZmienDomyslnaPlatnosc == true)
                {
                    if (konfiguracja.SposobZaplatyGotowka != Guid.Empty)
                    {
                        sposobZaplGotowka = sposobyZapl[konfiguracja.SposobZaplatyGotowka];
                    }

                    if (konfiguracja.SposobZaplatyPrzelew != Guid.Empty)
                    {
                        sposobZaplPrzelew = sposobyZapl[konfiguracja.SposobZaplatyPrzelew];
                    }
                }

                // The payment is taken from the register's Platnosci collection. When GetPrev
                // yields no Platnosc, the whole payment step is skipped.
                var platZNadania = ewi.Platnosci.GetPrev() as Platnosc;

                if (platZNadania != null)
                {
                    // For a foreign currency the payment keeps the original amount and currency
                    // with the rate. A negative total such as "-123.00" with EUR becomes 123 EUR.
                    if (dok.WalutaSymbol != "PLN")
                    {
                        double wartoscBrutto = double.Parse(dok.WartoscBrutto, CultureInfo.InvariantCulture);

                        if (wartoscBrutto < 0)
                        {
                            wartoscBrutto = wartoscBrutto * (-1);
                        }

                        platZNadania.Kwota = new Currency(wartoscBrutto, dok.WalutaSymbol);
                        platZNadania.Kurs = parCurs;
                    }

                    // Stays false unless a mapping entry matches, in which case the default
                    // cash/transfer rules below are skipped.
                    bool czyJestDopasowanaPlat = false;

                    if (konfiguracja.CzyMapowacPlat == true)
                    {
                        foreach (MapowaniePlatnosci mapPl in konfiguracja.MapowaniePlat)
                        {
                            // Payment names are compared case-insensitively, and the loop stops at
                            // the first matching mapping.
                            if (mapPl.Nazwa.ToUpper() == dok.PlatnoscKartaNazwa.ToUpper())
                            {
                                // An empty due date skips the date logic and only assigns the
                                // mapped method.
                                if (dok.TerminPlatnosci != "")
                                {
                                    Date terminKarta = (Date)DateTime.ParseExact(dok.TerminPlatnosci, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                                    Date dataDokument = (Date)DateTime.ParseExact(dok.DataWystawienia, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                                    bool czyUstawicTermin = false;

                                    // With this option, a due date on the issue day means cash and
                                    // no due date is set. Any other day, or the option switched
                                    // off, gives the mapped method and the due date.
                                    if (konfiguracja.TerminWdniuPlatnosciGotowka)
                                    {
                                        if (terminKarta == dataDokument)
                                        {
                                            platZNadania.SposobZaplaty = sposobZaplGotowka;
                                        }
                                        else
                                        {
                                            czyUstawicTermin = true;
                                        }
                                    }
                                    else
                                    {
                                        czyUstawicTermin = true;
                                    }

                                    if (czyUstawicTermin)
                                    {
                                        platZNadania.SposobZaplaty = mapPl.SposobZaplaty;
                                        platZNadania.Termin = (Date)DateTime.ParseExact(dok.TerminPlatnosci, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                                    }
                                }
                                else
                                {
                                    platZNadania.SposobZaplaty = mapPl.SposobZaplaty;
                                }

                                // Marking the match stops the fallback below from overwriting the
                                // mapped method.
                                czyJestDopasowanaPlat = true;
                                break;
                            }
                        }
                    }

                    // Without a mapping the same due-date rule applies, but transfer replaces the
                    // mapped method.
                    if (czyJestDopasowanaPlat == false)
                    {
                        if (dok.TerminPlatnosci != "")
                        {
                            Date terminKarta = (Date)DateTime.ParseExact(dok.TerminPlatnosci, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                            Date dataDokument = (Date)DateTime.ParseExact(dok.DataWystawienia, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                            bool czyUstawicTermin = false;

                            // When the due date equals the issue day the cash method is used;
                            // otherwise the transfer method and the due date are set.
                            if (konfiguracja.TerminWdniuPlatnosciGotowka)
                            {
                                if (terminKarta == dataDokument)
                                {
                                    platZNadania.SposobZaplaty = sposobZaplGotowka;
                                }
                                else
                                {
                                    czyUstawicTermin = true;
                                }
                            }
                            else
                            {
                                czyUstawicTermin = true;
                            }

                            if (czyUstawicTermin)
                            {
                                platZNadania.SposobZaplaty = sposobZaplPrzelew;
                                platZNadania.Termin = (Date)DateTime.ParseExact(dok.TerminPlatnosci, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            // A document with no due date is treated as paid in cash.
                            platZNadania.SposobZaplaty = sposobZaplGotowka;
                        }



                    }
                }

                #endregion

                // Reached only after every step has run without an exception; duplicate, empty and
                // failed documents return or jump to the catch first.
                licznikDodanychDokumentow += 1;
            }
            catch (Exception e)
            {
                // The message includes the type, full number and supplier number, so the failing
                // source document can be found.
                log.WriteLine($"Dokument typ: {dok.TypDokumentu}, Numer dokumentu: {dok.PelnyNumerDokumentu}, Numer obcy: {dok.NumerDokumentuDostawcy}, {e.Message}");
            }
        }

        /// <summary>
        /// Returns the symbol from the import parameters when the cbEwiPodczasImportu option is on.
        /// Otherwise it uses the first list entry for the document type, and falls back to
        /// configSymbol when there is none.
        /// </summary>
        private string getSymbolDef(DokEwidencjiSub dok, string paramsSymbol, List<TypyDokDef> list, Session session, string configSymbol)
        {
            string symbol;

            // The option is read from the session's configuration store and defaults to false when
            // not set.
            bool czyMapKatalogi = _config._confRALDALIA.GetValue<bool>(session, "cbEwiPodczasImportu", false);

            if (czyMapKatalogi)
            {
                symbol = paramsSymbol;
            }
            else
            {
                TypyDokDef wynik = list.Where(tdd => tdd.TypDokumentu == dok.TypDokumentu).FirstOrDefault();
                symbol = wynik == null ? configSymbol : wynik.DefDokSymbol;
            }

            return symbol;
        }

        /// <summary>
        /// Finds a trade document by the value stored in its SubiektNumerDokumentu feature. It
        /// returns the first row of the filtered view, or null when none matches.
        /// </summary>
        private DokumentHandlowy GetKorygowanyDokument(Session session, string subiektPelnyNumerDokumentu)
        {
            HandelModule hm = HandelModule.GetInstance(session);

            DokumentHandlowy korygowanyDokument = null;

            var viewKorNastepny = hm.DokHandlowe.CreateView();
            viewKorNastepny.Condition &= new FieldCondition.Equal("Features.SubiektNumerDokumentu", subiektPelnyNumerDokumentu);

            if (viewKorNastepny.Count > 0)
            {
                korygowanyDokument = viewKorNastepny.GetFirst() as DokumentHandlowy;
            }

            return korygowanyDokument;
        }

        /// <summary>
        /// Walks the subordinate relations of the base definition and returns the first one whose
        /// subordinate definition is definicjaKorekta. It returns null if none matches, and the
        /// cast throws if the matching relation is not a correction relation.
        /// </summary>
        private DefRelacjiKorekta GetRelacjaKorekta(DefDokHandlowego definicjaDok, DefDokHandlowego definicjaKorekta)
        {
            DefRelacjiKorekta zwrot = null;
            foreach (DefRelacjiHandlowej relacja in definicjaDok.Podrzedne)
            {
                if (relacja.DefinicjaPodrzednego == definicjaKorekta)
                {
                    zwrot = (DefRelacjiKorekta)relacja;
                    break;
                }
            }
            return zwrot;
        }

        /// <summary>
        /// Returns true when any register entry already stores this value in its
        /// SubiektNumerDokumentu feature; the filter is applied on the register table view.
        /// </summary>
        private bool SprawdzCzyDokumentZostalJuzZaimportowany(Session session, string subiektPelnyNumerDokumentu)
        {
            bool zwrot = true;

            CoreModule cm = CoreModule.GetInstance(session);


            var zaimportowane = cm.DokEwidencja.CreateView();
            zaimportowane.Condition &= new FieldCondition.Equal("Features.SubiektNumerDokumentu", subiektPelnyNumerDokumentu);

            if (zaimportowane.Count > 0)
            {
                zwrot = true;
            }
            else
            {
                zwrot = false;
            }

            return zwrot;
        }

        /// <summary>
        /// Writes the mismatch notes in the order they were collected. With no mismatches it writes
        /// nothing.
        /// </summary>
        public void WypiszDokORoznejWartosci(Log log)
        {
            foreach (string s in dokORoznejWartosci)
            {
                log.WriteLine(s);
            }
        }

        /// <summary>
        /// Imports the document as a trade document with item lines, using the definition and
        /// counterparty named in the parameters instead of those from the document. Each line's
        /// product must already exist, and failures are logged the same way as for register
        /// entries.
        /// </summary>
        public void CreateDokumentEwidencjiasHandel(SubiektImportHandelParams Params, Session session, DokEwidencjiSub dok, ref int licznikDodanychDokumentow, ref Log log, List<KontrahentSub> KontrahenciSubL)
        {
            try
            {
                HandelModule hm = HandelModule.GetInstance(session);
                CRMModule cm = CRMModule.GetInstance(session);
                TowaryModule tm = TowaryModule.GetInstance(session);

                // Both lookups use values from the parameters; a missing counterparty makes the
                // duplicate view below fail, and the catch logs it.
                DefDokHandlowego defDok = hm.DefDokHandlowych.WgSymbolu[Params.DefinicjaDokumentu];
                Kontrahent kontrahent = cm.Kontrahenci.WgKodu[Params.KodKontrahenta];

                DokumentHandlowy doc = null;

                // Duplicates for trade documents are found by the foreign number for the
                // counterparty, which holds the PelnyNumerDokumentu saved below.
                View dokumentyKontrahenta = hm.DokHandlowe.WgKontrahent[kontrahent].CreateView();
                dokumentyKontrahenta.Condition = new FieldCondition.Equal("Obcy.Numer", dok.PelnyNumerDokumentu);

                if (!dokumentyKontrahenta.IsEmpty)
                {
                    log.WriteLine($"Dokument: {dok.NumerDokumentu}, Został już zaimportowany.");
                    return;
                }

                // The definition is set before AddRow, and the warehouse, counterparty and number
                // after it.
                doc = new DokumentHandlowy();
                doc.Definicja = defDok;
                hm.DokHandlowe.AddRow(doc);
                doc.Magazyn = hm.Magazyny.Magazyny.Firma;
                doc.Kontrahent = kontrahent;
                // The description is set only when the remarks are not empty, so an empty value
                // never overwrites what the definition provides.
                if (!string.IsNullOrEmpty(dok.Uwagi))
                {
                    doc.Opis = dok.Uwagi;
                }
                doc.Obcy.Numer = dok.PelnyNumerDokumentu;
                doc.Data = (Date)DateTime.ParseExact(dok.DataWystawienia, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                doc.DataOtrzymania = doc.Data;

                // Only the Subiekt-to-Subiekt list is read here, whatever import method the
                // parameters hold.
                foreach (PozDokEwidencjiSubDoSub dhp in dok.GetPozycjeSub)
                {
                    // Products are matched by their code. A missing product logs the line and
                    // skips it, but the document is still kept and counted.
                    Towar towar = tm.Towary.WgKodu[dhp.KodIdentyfikacyjny];

                    if (towar == null)
                    {
                        log.WriteLine($"Dokument typ: {dok.TypDokumentu}, Numer dokumentu: {dok.PelnyNumerDokumentu}, Numer obcy: {dok.NumerDokumentuDostawcy}, {"Brak towaru o kodzie " + dhp.KodIdentyfikacyjny}");
                        continue;
                    }

                    // Each line is bound to the document when it is built and then added to the
                    // item table before its product, price and quantity are set.
                    PozycjaDokHandlowego poz = new PozycjaDokHandlowego(doc);
                    hm.PozycjeDokHan.AddRow(poz);
                    poz.Towar = towar;

                    Double cenaNetto = Double.Parse(dhp.CenaNetto, CultureInfo.InvariantCulture);
                    Double cenaBrutto = Double.Parse(dhp.CenaBrutto, CultureInfo.InvariantCulture);
                    // Documents that are calculated from gross take the gross unit price, and the
                    // others take the net price. Both are in PLN, with no rate applied.
                    poz.Cena = new Currency(doc.OdBrutto ? cenaBrutto : cenaNetto, "PLN");


                    Double jIlosc = Double.Parse(dhp.JIloscJednostka, CultureInfo.InvariantCulture);
                    // The Subiekt unit name is normalised first so that it fits the enova unit
                    // used by Quantity.
                    var jedn = ReplaceJednostka(dhp.JednostkaMiary);

                    poz.Ilosc = new Quantity(jIlosc, jedn);
                }

                // Counts the document even when some of its lines were skipped for missing
                // products.
                licznikDodanychDokumentow += 1;
            }
            catch (Exception e)
            {
                log.WriteLine($"Dokument typ: {dok.TypDokumentu}, Numer dokumentu: {dok.PelnyNumerDokumentu}, Numer obcy: {dok.NumerDokumentuDostawcy}, {e.Message}");
            }
        }

        /// <summary>
        /// Only "szt." is changed, to "szt"; every other unit, including null, is returned
        /// unchanged.
        /// </summary>
        private string ReplaceJednostka(string jedn)
        {
            if (jedn == "szt.")
                return "szt";
            else return jedn;
        }
    }
}
