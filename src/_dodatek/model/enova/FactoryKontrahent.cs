/*
 * Creates new ERP contractor rows from imported contractor records. Create first asks
 * Utils.GetKontrahent for an existing match and returns it when found. Otherwise it adds a row and
 * fills in the code (by the configured code method), the name, an EU VAT number and the address
 * fields, and raises the caller's counter. The EU VAT number is normalised by
 * PoprawPodwojnyKrajNIP and FormatujNIP. CreateOne adds a row from a header record without looking
 * for a match, using a settings-driven suffix and the letter series of SprawdzKodKontrahenta to
 * get the code. City, phone and country writes that throw are retried with the text cut to 26 or
 * 30 characters and logged.
 */
using System;
using Soneta.Business;
using Soneta.CRM;
using PriveTec.ImportSubiekt._dodatek.model.subiekt;
using PriveTec.ImportSubiekt._config.model;
using PriveTec.ImportSubiekt._config;
using Soneta.Types;

namespace PriveTec.ImportSubiekt._dodatek.model.enova
{
    public class FactoryKontrahent
    {

        /// <summary>
        /// Returns an existing match, a newly filled row, or null when the source code or full name
        /// is empty. The counter rises only when a row is created. Any exception is logged with the
        /// source code and thrown on to the caller.
        /// </summary>
        public Kontrahent Create(Session session, KontrahentSub kontrahentSubiekt, UstawieniaConfigEnova konfiguracja, ref int licznikDodanychKontrahentow, Log log)
        {
           Kontrahent kon = null;
            try
            {
                CRMModule crm = CRMModule.GetInstance(session);

                // Without both a code and a full name nothing is searched or added, and kon stays
                // null.
                if (!string.IsNullOrEmpty(kontrahentSubiekt.Kod) && !string.IsNullOrEmpty(kontrahentSubiekt.NazwaPelna))
                {
                    // The lookup follows the configured identification method, and passing false
                    // means the incidental contractor is never returned here.
                    Kontrahent k = Utils.GetKontrahent(session, false, kontrahentSubiekt, konfiguracja);
                    {
                        if (k == null)
                        {
                            kon = new Kontrahent();
                            crm.Kontrahenci.AddRow(kon);
                            // With DomyslnyEnova the code is not set in this method.
                            if (konfiguracja.KodKontrahenta == SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta.DomyslnyEnova)
                            {
                            }
                            else if (konfiguracja.KodKontrahenta == SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta.PlikSubiekt)
                            {
                                kon.Kod = kontrahentSubiekt.Kod;
                            }
                            else if (konfiguracja.KodKontrahenta == SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta.PlikSubiektCiete)
                            {
                                string nowyKod = kontrahentSubiekt.Kod;
                                // PlikSubiektCiete keeps the first 20 characters, so a
                                // 25-character code becomes 20. GetKontrahentByKod cuts in the
                                // same way, so later lookups build the same code.
                                if (nowyKod.Length > 20)
                                {
                                    nowyKod = nowyKod.Substring(0, 20);
                                }
                                // A cut code another partner already has gives "?", so the ERP numbers it.
                                kon.Kod = FactoryKontrahent.SprawdzKodKontrahentaBezSerii(session, nowyKod, kon.ID, kontrahentSubiekt.NazwaPelna);
                            }
                            else if (konfiguracja.KodKontrahenta == SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta.PlikSubiektSuffix)
                            {
                                // GetKontrahentByKod appends the same configured suffix when it
                                // searches by code.
                                kon.Kod = kontrahentSubiekt.Kod + konfiguracja.SuffixKontrahenta;
                            }
                            else if (konfiguracja.KodKontrahenta == SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta.PlikNIP)
                            {
                                // The code becomes the NIP with spaces, dots and dashes removed,
                                // so "123-456 78.90" gives "1234567890"; a missing NIP gives "?".
                                if (!string.IsNullOrEmpty(kontrahentSubiekt.NIPKontrahenta))
                                {
                                    kon.Kod = FactoryKontrahent.FormatujNIP(kontrahentSubiekt.NIPKontrahenta);

                                }
                                else
                                {
                                    kon.Kod = "?";
                                }
                            }


                            kon.Nazwa = kontrahentSubiekt.NazwaPelna;

                            // A null prefix is replaced by an empty one in the source record
                            // itself, so the ToUpper calls below cannot throw on it. An empty
                            // prefix always counts as contained, so the NIP is then kept as given.
                            if (kontrahentSubiekt.PrefiksPanstwaUEKontrahenta == null) kontrahentSubiekt.PrefiksPanstwaUEKontrahenta = "";
                            try
                            {
                                string nip = "";
                                if (kontrahentSubiekt.NIPKontrahenta != "" && kontrahentSubiekt.NIPKontrahenta != null)
                                {
                                    // With standard NIPs on and prefix "PL", every "PL" is
                                    // removed. For example "PL123-456" becomes "123-456" here and
                                    // "123456" after formatting, and a NIP without "PL" is kept as
                                    // is.
                                    if (konfiguracja.StandardNIPKontrahenci && kontrahentSubiekt.PrefiksPanstwaUEKontrahenta.ToUpper() == "PL")
                                    {
                                        if (kontrahentSubiekt.NIPKontrahenta.ToUpper().Contains(kontrahentSubiekt.PrefiksPanstwaUEKontrahenta.ToUpper()))
                                        {
                                            nip = kontrahentSubiekt.NIPKontrahenta.Replace("PL", "");
                                            nip = FactoryKontrahent.PoprawPodwojnyKrajNIP(nip);
                                        }
                                        else
                                        {
                                            nip = kontrahentSubiekt.NIPKontrahenta;
                                            nip = FactoryKontrahent.PoprawPodwojnyKrajNIP(nip);
                                        }
                                    }
                                    else
                                    {
                                        // The containment test is case-insensitive, so a NIP
                                        // already carrying its country prefix is not prefixed a
                                        // second time.
                                        if (kontrahentSubiekt.NIPKontrahenta.ToUpper().Contains(kontrahentSubiekt.PrefiksPanstwaUEKontrahenta.ToUpper()))
                                        {
                                            nip = kontrahentSubiekt.NIPKontrahenta;
                                            nip = FactoryKontrahent.PoprawPodwojnyKrajNIP(nip);
                                        }
                                        else
                                        {
                                            // The prefix is put in front, so "DE" and "123456789"
                                            // give "DE123456789". PoprawPodwojnyKrajNIP then
                                            // collapses a start such as "PLDE" to "DE".
                                            nip = kontrahentSubiekt.PrefiksPanstwaUEKontrahenta + kontrahentSubiekt.NIPKontrahenta;
                                            nip = FactoryKontrahent.PoprawPodwojnyKrajNIP(nip);
                                        }
                                    }

                                    // Separators are removed only after the prefix handling, so
                                    // prefixes are matched against the NIP as it was written.
                                    nip = FactoryKontrahent.FormatujNIP(nip);

                                    kon.EuVAT = nip;
                                }
                                else
                                {
                                    kon.EuVAT = "";
                                }

                            }
                            catch
                            {
                                // A failed NIP step is only logged, and the row is still created
                                // with its other fields.
                                log.WriteLine(string.Format("Błąd NIP. Kod : {0}", kontrahentSubiekt.Kod));
                            }

                            try
                            {
                                kon.Adres.Miejscowosc = kontrahentSubiekt.Miasto;
                            }
                            catch
                            {
                                // The fallback keeps at most 26 characters, so a 30-character city
                                // becomes 26. If this write throws as well, the outer catch logs
                                // and rethrows.
                                kon.Adres.Miejscowosc = kontrahentSubiekt.Miasto.Substring(0, kontrahentSubiekt.Miasto.Length > 26 ? 26 : kontrahentSubiekt.Miasto.Length);
                                log.WriteLine(string.Format("Błąd Miejscowosc. Kod : {0}", kontrahentSubiekt.Kod));
                            }


                            // Postcode, phone, fax and country are written only when non-empty, so
                            // empty source values leave the new row's own values in place.
                            if (!string.IsNullOrEmpty(kontrahentSubiekt.KodPocztowy))
                            {
                                kon.Adres.KodPocztowyS = kontrahentSubiekt.KodPocztowy;
                            }

                            if (!string.IsNullOrEmpty(kontrahentSubiekt.Telefon))
                            {
                                try
                                {
                                    kon.Adres.Telefon = kontrahentSubiekt.Telefon;
                                }
                                catch
                                {
                                    // The fallback keeps at most 30 characters of the phone number
                                    // and logs the contractor code.
                                    kon.Adres.Telefon = kontrahentSubiekt.Telefon.Substring(0, kontrahentSubiekt.Telefon.Length > 30 ? 30 : kontrahentSubiekt.Telefon.Length); ;
                                    log.WriteLine(string.Format("Błąd Telefon. Kod : {0}", kontrahentSubiekt.Kod));
                                }
                            }
                            if (!string.IsNullOrEmpty(kontrahentSubiekt.Faks))
                            {
                                kon.Adres.Faks = kontrahentSubiekt.Faks;
                            }

                            if (!string.IsNullOrEmpty(kontrahentSubiekt.PanstwoKontrahenta))
                            {
                                try
                                {
                                    kon.Adres.Kraj = kontrahentSubiekt.PanstwoKontrahenta;
                                }
                                catch
                                {
                                    // The fallback keeps at most 26 characters of the country name
                                    // and logs the contractor code.
                                    kon.Adres.Kraj = kontrahentSubiekt.PanstwoKontrahenta.Substring(0, kontrahentSubiekt.PanstwoKontrahenta.Length > 26 ? 26 : kontrahentSubiekt.PanstwoKontrahenta.Length);
                                    log.WriteLine(string.Format("Błąd Kraj. Kod : {0}", kontrahentSubiekt.Kod));
                                }
                            }

                            kon.Adres.ParseUlicaNumer(kontrahentSubiekt.Ulica);

                            // The counter rises only on this path. A found match is returned at
                            // once below, without any field updates.
                            licznikDodanychKontrahentow = licznikDodanychKontrahentow + 1;

                        }else
                        {
                            return k;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                log.WriteLine(string.Format("Kod: {0}, {1}", kontrahentSubiekt.Kod, ex.Message));
                // After logging, the exception goes on to the caller, and this method does not
                // remove a row it already added.
                throw ex;
            }
            return kon;
        }

        /// <summary>
        /// Removes only spaces, dots and dashes, keeping letters and case, so "PL 123.456-78" gives
        /// "PL12345678". A null argument throws.
        /// </summary>
        public static string FormatujNIP(string NIP)
        {
            return NIP.Replace(" ", "").Replace(".", "").Replace("-", "");
        }
        /// <summary>
        /// Collapses a "PL" written before another listed country code, so "PLDE123" gives "DE123".
        /// Only the first pair found in the order DE, BE, NL, FR, BG, PL is handled, but every
        /// occurrence of that pair is replaced. Other strings pass unchanged.
        /// </summary>
        public static string PoprawPodwojnyKrajNIP(string nip)
        {
            string s = nip;
            if (s.Contains("PLDE"))
            {
                s = s.Replace("PLDE", "DE");
            }
            else if (s.Contains("PLBE"))
            {
                s = s.Replace("PLBE", "BE");
            }
            else if (s.Contains("PLNL"))
            {
                s = s.Replace("PLNL", "NL");
            }
            else if (s.Contains("PLFR"))
            {
                s = s.Replace("PLFR", "FR");
            }
            else if (s.Contains("PLBG"))
            {
                s = s.Replace("PLBG", "BG");
            }
            else if (s.Contains("PLPL"))
            {
                s = s.Replace("PLPL", "PL");
            }
            return s;
        }
        /// <summary>
        /// Returns kod unchanged when no contractor holds that code, and "?" when one does.
        /// </summary>
        public static string SprawdzKodKontrahentaBezSerii(Session session, string kod, int IdNew, string NazwaKon)
        {
            CRMModule crm = CRMModule.GetInstance(session);
            string nowy = kod;

            Kontrahent wgKodu = crm.Kontrahenci.WgKodu[nowy];
            if (wgKodu == null)
            {
                return nowy;
            }
            else
            {
                return "?";
            }
        }
        /// <summary>
        /// Searches for a usable code by appending series letters: kod, then kod+"a", kod+"b" and
        /// so on. If "ABC" is held by a differently named contractor and "ABCa" is free, the result
        /// is "ABCa". A holder whose name equals NazwaKon ends the search and its code is returned.
        /// Once the letter reaches "z", the loop ends and returns the "z" code without looking it
        /// up.
        /// </summary>
        public static string SprawdzKodKontrahenta(Session session, string kod, int IdNew, string NazwaKon)
        {
            CRMModule crm = CRMModule.GetInstance(session);


            string nowy = kod;
            bool flaga = true;
            string nowykod = nowy;
            string znakSerii = "";
            do
            {
                Kontrahent wgKodu = crm.Kontrahenci.WgKodu[nowy];
                if (wgKodu == null) return nowy;

                if (wgKodu.Nazwa != NazwaKon)
                {
                    // A code held by the row being created itself is free for it.
                    if (!(wgKodu.ID == IdNew))
                    {
                        znakSerii = PobierzKolejnyZnakSerii(znakSerii);
                        nowy = nowykod + znakSerii;
                    }
                    else return nowy;
                }
                else
                {
                   
                    flaga = false;
                }
                if (znakSerii == "z") flaga = false;
            }
            while (flaga);

            return nowy;
        }
        /// <summary>
        /// Steps through a to z without q and v, 24 letters in all. Any value not listed, "y" and
        /// "z" included, maps to "z".
        /// </summary>
        private static string PobierzKolejnyZnakSerii(string znakSerii)
        {
            if (znakSerii == "") return "a";
            else if (znakSerii == "a") return "b";
            else if (znakSerii == "b") return "c";
            else if (znakSerii == "c") return "d";
            else if (znakSerii == "d") return "e";
            else if (znakSerii == "e") return "f";
            else if (znakSerii == "f") return "g";
            else if (znakSerii == "g") return "h";
            else if (znakSerii == "h") return "i";
            else if (znakSerii == "i") return "j";
            else if (znakSerii == "j") return "k";
            else if (znakSerii == "k") return "l";
            else if (znakSerii == "l") return "m";
            else if (znakSerii == "m") return "n";
            else if (znakSerii == "n") return "o";
            else if (znakSerii == "o") return "p";
            else if (znakSerii == "p") return "r";
            else if (znakSerii == "r") return "s";
            else if (znakSerii == "s") return "t";
            else if (znakSerii == "t") return "u";
            else if (znakSerii == "u") return "w";
            else if (znakSerii == "w") return "x";
            else if (znakSerii == "x") return "y";
            else return "z";
        }
        /// <summary>
        /// When the code and full name are both set, adds a row without searching for a match and
        /// fills in the code, name, EU VAT, city and postcode. Exceptions are logged and not
        /// rethrown, so the result can be a partly filled row, or null if the failure came before
        /// the row was added.
        /// </summary>
        public static Kontrahent CreateOne(Session session, KonSub kon, ref Log log)
        {
            Kontrahent kontr = null;
            try
            {
                CRMModule crm = CRMModule.GetInstance(session);

               

                if (!string.IsNullOrEmpty(kon.KodIdentyfikacyjnyKontrahenta) && !string.IsNullOrEmpty(kon.NazwaPelnaKontrahenta))
                {
                    // Both settings are read by key, with "S" and true as their defaults.
                    string sufiks = _confRALDALIA.GetValue<string>(session, "opcjaSufixKodKontrahenta_conf", "S");
                    bool czyDodacSufiks = _confRALDALIA.GetValue<bool>(session, "opcjaboolSufixKodKontrahenta_conf", true);
                    kontr = new Kontrahent();
                    crm.Kontrahenci.AddRow(kontr);
                    // Codes longer than 19 characters are cut to 15, so 22 characters keep 15,
                    // while codes of up to 19 characters stay whole.
                    string kodZPliku = kon.KodIdentyfikacyjnyKontrahenta; if (kodZPliku.Length > 19) { kodZPliku = kodZPliku.Substring(0, 15); }
                    string nowyKod;
                    if (czyDodacSufiks)
                    {
                        string kodZSufiksem = kodZPliku + sufiks;
                        // If code plus suffix exceeds 20, the code is first cut to 15. For example
                        // a 19-character code with suffix "SS" (21) becomes 15 characters plus
                        // "SS".
                        if (kodZSufiksem.Length > 20)
                        {
                            kodZPliku = kodZPliku.Substring(0, 15);

                        }
                        kodZPliku = kodZPliku + sufiks;
                    }

                    // Passing the new row's ID and the full name lets the series search accept a
                    // code that this row, or a contractor with the same name, already holds.
                    nowyKod = FactoryKontrahent.SprawdzKodKontrahenta(session, kodZPliku, kontr.ID, kon.NazwaPelnaKontrahenta);

                    kontr.Kod = nowyKod;
                    kontr.Nazwa = kon.NazwaPelnaKontrahenta;
                    try
                    {
                        string nip = "";
                        if (kon.NIPKontrahenta != "" && kon.NIPKontrahenta != null)
                        {
                            // A missing country code counts as contained, so the NIP is kept as it is.
                            if (kon.NIPKontrahenta.ToUpper().Contains((kon.KodPanstwaKontrahenta ?? "").ToUpper()))
                            {
                                nip = kon.NIPKontrahenta;
                                nip = FactoryKontrahent.PoprawPodwojnyKrajNIP(nip);
                            }
                            else
                            {
                                // The country code is prepended when missing, so "DE" and "123
                                // 456" give "DE123 456", which becomes "DE123456" after the
                                // clean-up below.
                                nip = kon.KodPanstwaKontrahenta + kon.NIPKontrahenta;
                                nip = FactoryKontrahent.PoprawPodwojnyKrajNIP(nip);
                            }

                            // Removes the same separators as FormatujNIP.
                            nip = nip.Replace(" ", "").Replace(".", "").Replace("-", "");

                            kontr.EuVAT = nip;
                        }
                        else
                        {
                            kontr.EuVAT = "";
                        }

                    }
                    catch
                    {
                        log.WriteLine(string.Format("Błąd NIP. Kod : {0}", kon.KodIdentyfikacyjnyKontrahenta));
                    }

                    try
                    {
                        kontr.Adres.Miejscowosc = kon.MiastoKontrahenta;
                    }
                    catch
                    {
                        // At most 26 characters are kept. If this write throws too, the outer
                        // catch logs it and the row is returned as it stands.
                        kontr.Adres.Miejscowosc = kon.MiastoKontrahenta.Substring(0, kon.MiastoKontrahenta.Length > 26 ? 26 : kon.MiastoKontrahenta.Length);
                        log.WriteLine(string.Format("Błąd Miejscowosc. Kod : {0}", kon.KodIdentyfikacyjnyKontrahenta));
                    }

                    // The postcode is written as given, empty or null included; a throw here ends
                    // the filling through the outer catch.
                    kontr.Adres.KodPocztowyS = kon.KodPocztowyKontrahenta;





                }


            }
            catch (Exception ex)
            {
                log.WriteLine(string.Format("Dodawanie Kontrahenta z Nagłówka, Kod: {0}, {1}", kon.KodIdentyfikacyjnyKontrahenta, ex.Message));
            }
            return kontr;
        }

    }
}
