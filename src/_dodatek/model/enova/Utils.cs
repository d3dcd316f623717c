/*
 * Finds existing ERP contractors for imported records and picks VAT rate definitions.
 * GetKontrahent runs code, NIP and name lookups in the order set by the configured identification
 * method. Its code lookup rebuilds the code from the configured code method. Its NIP lookup tries
 * the raw, dash-keeping, dash-free and prefixed forms of the NIP against both the NIP and EU VAT
 * indexes, skipping blocked contractors when configured. GetKontrahent2 runs a similar search
 * driven by flags instead of settings. GetDefinicjaStawkiVAT turns a rate symbol into a VAT
 * definition, starting from the Podstawowa_23 definition.
 */
using Soneta.Business;
using Soneta.CRM;
using Soneta.Types;
using System.Collections.Generic;
using PriveTec.ImportSubiekt._config;
using PriveTec.ImportSubiekt._dodatek.model.subiekt;
using PriveTec.ImportSubiekt._config.model;
using Soneta.Core;

namespace PriveTec.ImportSubiekt._dodatek.model.enova
{
    public static class Utils
    {
        /// <summary>
        /// With incydentalny true, the module's incidental contractor is returned at once.
        /// Otherwise the chain for the configured method runs until one step finds a row; for
        /// example, KodNipNazwa tries code, then NIP, then the first row indexed under the exact
        /// full name. An unlisted method returns null.
        /// </summary>
        public static Kontrahent GetKontrahent(Session session, bool incydentalny, KontrahentSub KS, UstawieniaConfigEnova konfiguracja)
        {
            CRMModule cm = CRMModule.GetInstance(session);
            Kontrahent k = null;
            if (incydentalny) return cm.Kontrahenci.Incydentalny;

            if (konfiguracja.IdentyfikacjaKontrahenta == SubiektEnumConfig.MetodyIdentyfikacjiKontrahent.Kod)
            { k = GetKontrahentByKod(konfiguracja, session, cm, KS); }
            else if (konfiguracja.IdentyfikacjaKontrahenta == SubiektEnumConfig.MetodyIdentyfikacjiKontrahent.Nip)
            { k = GetKontrahentbyNIP(konfiguracja, session, cm, KS); }
            else if (konfiguracja.IdentyfikacjaKontrahenta == SubiektEnumConfig.MetodyIdentyfikacjiKontrahent.NipNazwa)
            {
                k = GetKontrahentbyNIP(konfiguracja, session, cm, KS);
                if (k == null)
                {
                    k = cm.Kontrahenci.WgNazwy[KS.NazwaPelna].GetNext();
                }
            }
            else if (konfiguracja.IdentyfikacjaKontrahenta == SubiektEnumConfig.MetodyIdentyfikacjiKontrahent.NipKodNazwa)
            {
                k = GetKontrahentbyNIP(konfiguracja, session, cm, KS);
                if (k == null)
                {
                    k = GetKontrahentByKod(konfiguracja, session, cm, KS);
                }
                if (k == null)
                {
                    k = cm.Kontrahenci.WgNazwy[KS.NazwaPelna].GetNext();
                }
            }
            else if (konfiguracja.IdentyfikacjaKontrahenta == SubiektEnumConfig.MetodyIdentyfikacjiKontrahent.KodNipNazwa)
            {
                k = GetKontrahentByKod(konfiguracja, session, cm, KS);
                if (k == null)
                {
                    k = GetKontrahentbyNIP(konfiguracja, session, cm, KS);
                }
                if (k == null)
                {
                    k = cm.Kontrahenci.WgNazwy[KS.NazwaPelna].GetNext();
                }
            }
            else if (konfiguracja.IdentyfikacjaKontrahenta == SubiektEnumConfig.MetodyIdentyfikacjiKontrahent.KodNip)
            {
                k = GetKontrahentByKod(konfiguracja, session, cm, KS);
                if (k == null)
                {
                    k = GetKontrahentbyNIP(konfiguracja, session, cm, KS);
                }
            }
            else if (konfiguracja.IdentyfikacjaKontrahenta == SubiektEnumConfig.MetodyIdentyfikacjiKontrahent.NipKod)
            { 
                k = GetKontrahentbyNIP(konfiguracja, session, cm, KS);
                if (k == null)
                {
                    k = GetKontrahentByKod(konfiguracja, session, cm, KS);
                }
            }


            return k;
        }

        /// <summary>
        /// Returns the first row of the subtable, passing over blocked rows only when
        /// ZablokowaniKontrahenci is on. The result is null when the subtable is empty or every row
        /// is blocked under that setting.
        /// </summary>
        private static Kontrahent GetKontrahentSubTable(UstawieniaConfigEnova ustEnova, SubTable stKontrahenci)
        {
            Kontrahent wynik = null;
            foreach (Kontrahent k in stKontrahenci)
            {
                if (ustEnova.ZablokowaniKontrahenci)
                {
                    if (k.Blokada)
                    {
                        continue;
                    }
                }

                wynik = k;
                break;

            }
            return wynik;
        }
        /// <summary>
        /// Builds the lookup code from the configured code method: cut to 20, suffixed, or the NIP
        /// cleaned by FormatujNIP. DomyslnyEnova and a missing NIP look up the empty code, and
        /// PlikSubiekt uses the source code unchanged.
        /// </summary>
        private static Kontrahent GetKontrahentByKod(UstawieniaConfigEnova konfiguracja, Session session, CRMModule cm, KontrahentSub KS)
        {
            string kod = KS.Kod;
            if (konfiguracja.KodKontrahenta == SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta.PlikSubiektCiete)
            {
                if (kod.Length > 20)
                {
                    kod = kod.Substring(0, 20);
                }
            }
            else if (konfiguracja.KodKontrahenta == SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta.DomyslnyEnova)
            {
                kod = "";
            }
            else if (konfiguracja.KodKontrahenta == SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta.PlikSubiektSuffix)
            {
                kod = kod + konfiguracja.SuffixKontrahenta;
            }
            else if (konfiguracja.KodKontrahenta == SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta.PlikNIP)
            {
                if (!string.IsNullOrEmpty(KS.NIPKontrahenta))
                {
                    kod = FactoryKontrahent.FormatujNIP(KS.NIPKontrahenta);
                }
                else
                {
                    kod = "";
                }
            }
            return cm.Kontrahenci.WgKodu[kod];
        }
        private static Kontrahent GetKontrahentbyNIP(UstawieniaConfigEnova konfiguracja, Session session, CRMModule cm, KontrahentSub KS)
        {
            Kontrahent k = null;
            
            // A null prefix is replaced by an empty one in the source record. An empty prefix
            // always counts as contained, so no prefix is added below.
            if (KS.PrefiksPanstwaUEKontrahenta == null) KS.PrefiksPanstwaUEKontrahenta = "";
            if (string.IsNullOrEmpty(KS.NIPKontrahenta)) return null;

            string nipZKreskami = KS.NIPKontrahenta.Replace(".", "").Replace(" ", "");
            // nipZKreskami keeps dashes, nipBezKresek removes them, e.g. "123-45.67 89" gives
            // "123-456789" and "123456789".
            string nipBezKresek = KS.NIPKontrahenta.Replace("-", "").Replace(".", "").Replace(" ", "");
            string nipZKreskamiZPrefiksem = "";
            string nipBezKresekZPrefiksem = "";
            // A NIP that lacks the prefix gets it upper-cased. For example, prefix "de" and NIP
            // "123-45" give "DE123-45" and "DE12345".
            if (!KS.NIPKontrahenta.ToUpper().Contains(KS.PrefiksPanstwaUEKontrahenta.ToUpper()))
            {
                nipZKreskamiZPrefiksem = KS.PrefiksPanstwaUEKontrahenta.ToUpper() + nipZKreskami; nipBezKresekZPrefiksem = KS.PrefiksPanstwaUEKontrahenta.ToUpper() + nipBezKresek;
            }
            else
            {
                nipZKreskamiZPrefiksem = nipZKreskami; nipBezKresekZPrefiksem = nipBezKresek;
            }

            // Ten lookups in all: for each form, the NIP index and then the EU VAT index. The
            // order is raw, dash-keeping, dash-free, prefixed dash-free and prefixed dash-keeping,
            // and the first hit wins.
            k = GetKontrahentSubTable(konfiguracja, cm.Kontrahenci.WgNIP[KS.NIPKontrahenta]);
            if (k == null) k = GetKontrahentSubTable(konfiguracja, cm.Kontrahenci.WgEuVAT[KS.NIPKontrahenta]);

            if (k == null) k = GetKontrahentSubTable(konfiguracja, cm.Kontrahenci.WgNIP[nipZKreskami]);
            if (k == null) k = GetKontrahentSubTable(konfiguracja, cm.Kontrahenci.WgEuVAT[nipZKreskami]);

            if (k == null) k = GetKontrahentSubTable(konfiguracja, cm.Kontrahenci.WgNIP[nipBezKresek]);
            if (k == null) k = GetKontrahentSubTable(konfiguracja, cm.Kontrahenci.WgEuVAT[nipBezKresek]);

            if (k == null) k = GetKontrahentSubTable(konfiguracja, cm.Kontrahenci.WgNIP[nipBezKresekZPrefiksem]);
            if (k == null) k = GetKontrahentSubTable(konfiguracja, cm.Kontrahenci.WgEuVAT[nipBezKresekZPrefiksem]);

            if (k == null) k = GetKontrahentSubTable(konfiguracja, cm.Kontrahenci.WgNIP[nipZKreskamiZPrefiksem]);
            if (k == null) k = GetKontrahentSubTable(konfiguracja, cm.Kontrahenci.WgEuVAT[nipZKreskamiZPrefiksem]);

            return k;
           
            
            
        }
        /// <summary>
        /// Runs a flag-driven search. The code is tried first unless pomijajKod or TylkoNIP is set,
        /// then the ten NIP forms. A name fallback runs only with jeslibrakNIPszukajNazwa, either
        /// for an empty NIP or after the NIP forms miss in NIP-only mode. Each NIP lookup takes the
        /// first row the index gives, with no blocked-contractor filter.
        /// </summary>
        public static Kontrahent GetKontrahent2(Session session, string kod, string nip, bool incydentalny, bool pomijajKod, bool TylkoNIP, string kodKraju,string nazwaKon, bool jeslibrakNIPszukajNazwa)
        {
            CRMModule cm = CRMModule.GetInstance(session);
            Kontrahent k = null;
            if (incydentalny) return cm.Kontrahenci.Incydentalny;

            // nipZKreskami keeps dashes, nipBezKresek removes them. Throws when nip or kodKraju is
            // null.
            string nipZKreskami = nip.Replace(".", "").Replace(" ", "");
            string nipBezKresek = nip.Replace("-", "").Replace(".", "").Replace(" ", "");
            string nipZKreskamiZPrefiksem = "";
            string nipBezKresekZPrefiksem = "";
            if (!nip.ToUpper().Contains(kodKraju.ToUpper()))
            {
                nipZKreskamiZPrefiksem = kodKraju.ToUpper() + nipZKreskami; nipBezKresekZPrefiksem = kodKraju.ToUpper() + nipBezKresek;
            }
            else
            {
                nipZKreskamiZPrefiksem = nipZKreskami; nipBezKresekZPrefiksem = nipBezKresek;
            }
            // For an empty NIP a name match is tried first when allowed. If none is found, the
            // code lookup below still runs, but the NIP chain does not.
            if (nip=="")
            {
                if (jeslibrakNIPszukajNazwa)
                {
                    k = cm.Kontrahenci.WgNazwy[nazwaKon].GetNext();
                    if (k != null)
                    {
                        return k;
                    }
                }
                else
                {
                    k = null;
                }
            }

            if (!pomijajKod && !TylkoNIP)
            {
                
                k = cm.Kontrahenci.WgKodu[kod];
                if (k != null) return k;
            }

            // Only a non-empty NIP reaches the NIP chain, and with TylkoNIP the code is never
            // looked up.
            if (k == null && nip != "")
            {
                if (!TylkoNIP)
                {
                    if (!pomijajKod)
                    {
                        k = cm.Kontrahenci.WgKodu[kod];
                    }
                    if (k == null)
                    {
                        k = cm.Kontrahenci.WgNIP[nip].GetNext();
                        if (k == null) k = cm.Kontrahenci.WgEuVAT[nip].GetNext();

                        if (k == null) k = cm.Kontrahenci.WgNIP[nipZKreskami].GetNext();
                        if (k == null) k = cm.Kontrahenci.WgEuVAT[nipZKreskami].GetNext();

                        if (k == null) k = cm.Kontrahenci.WgNIP[nipBezKresek].GetNext();
                        if (k == null) k = cm.Kontrahenci.WgEuVAT[nipBezKresek].GetNext();

                        if (k == null) k = cm.Kontrahenci.WgNIP[nipBezKresekZPrefiksem].GetNext();
                        if (k == null) k = cm.Kontrahenci.WgEuVAT[nipBezKresekZPrefiksem].GetNext();

                        if (k == null) k = cm.Kontrahenci.WgNIP[nipZKreskamiZPrefiksem].GetNext();
                        if (k == null) k = cm.Kontrahenci.WgEuVAT[nipZKreskamiZPrefiksem].GetNext();


                    }
                }
                else
                {
                    // In NIP-only mode the same ten forms are tried in the same order as in the
                    // branch above.
                    k = cm.Kontrahenci.WgNIP[nip].GetNext();
                    if (k == null) k = cm.Kontrahenci.WgEuVAT[nip].GetNext();

                    if (k == null) k = cm.Kontrahenci.WgNIP[nipZKreskami].GetNext();
                    if (k == null) k = cm.Kontrahenci.WgEuVAT[nipZKreskami].GetNext();

                    if (k == null) k = cm.Kontrahenci.WgNIP[nipBezKresek].GetNext();
                    if (k == null) k = cm.Kontrahenci.WgEuVAT[nipBezKresek].GetNext();

                    if (k == null) k = cm.Kontrahenci.WgNIP[nipBezKresekZPrefiksem].GetNext();
                    if (k == null) k = cm.Kontrahenci.WgEuVAT[nipBezKresekZPrefiksem].GetNext();

                    if (k == null) k = cm.Kontrahenci.WgNIP[nipZKreskamiZPrefiksem].GetNext();
                    if (k == null) k = cm.Kontrahenci.WgEuVAT[nipZKreskamiZPrefiksem].GetNext();

                    // In NIP-only mode the name is tried only after all ten NIP forms miss.
                    if (k == null && jeslibrakNIPszukajNazwa)
                    {
                        k = cm.Kontrahenci.WgNazwy[nazwaKon].GetNext();
                    }
                }
            }
            return k;
        }

        /// <summary>
        /// Keeps the Podstawowa_23 definition for an empty symbol or one whose upper-cased form is
        /// not a key in stawki, so the keys must be upper case. "NP" and "ZW" pick the not-subject
        /// and exempt definitions at zero percent, but only when stawki has those keys. Any other
        /// symbol, such as "a" with key "A", takes its percentage from stawki["A"]. A null symbol
        /// throws.
        /// </summary>
        public static DefinicjaStawkiVat GetDefinicjaStawkiVAT(Session session, Dictionary<string, decimal> stawki, string symbolVAT)
        {

            DefStawekVat dsvat = CoreModule.GetInstance(session).DefStawekVat;
            DefinicjaStawkiVat vat = dsvat.Podstawowa_23;
            if (symbolVAT != "" && stawki.ContainsKey(symbolVAT.ToUpper()))
            {
                if (symbolVAT.ToUpper() == "NP")
                {
                    vat = dsvat[StatusStawkiVat.NiePodlega, Percent.Zero,false];
                }else if (symbolVAT.ToUpper() == "ZW")
                {
                    vat = dsvat[StatusStawkiVat.Zwolniona, Percent.Zero, false];
                }
                else
                {
                    vat = dsvat[StatusStawkiVat.Opodatkowana, new Percent(stawki[symbolVAT.ToUpper()]), false];
                }
            }


            return vat;

        }

       
    }
}
