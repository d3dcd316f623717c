/*
 * Runs one import from start to finish against the host's in-memory company database. It first
 * adds a cash register KASA and a bank register BANK, and saves every name=value argument that is
 * not an import parameter as a setting through _confRALDALIA. It then starts the import filter and
 * prints what it returns or why it was refused. In a second session on the same Login, it fills
 * SubiektImportParams from the arguments and imports the EPP file named by the first argument.
 * Finally it prints the contractors, the VAT register documents with their lines, the cash
 * documents and the payments.
 */
using System;
using System.IO;
using System.Linq;
using PriveTec.ImportSubiekt._config;
using PriveTec.ImportSubiekt._dodatek._impPage;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Config;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Kasa;

namespace PriveTec.ImportSubiekt.Example
{
    /// <summary>
    /// Plays the host's part: a company database, the settings a user saved, the import filter's
    /// start, and behind the licence gate the import of one EPP file with the given parameters.
    /// Usage: file.epp [name=value ...]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// These names are import parameters read at 67-74; the loop at 41 skips them, so they are
        /// never stored as settings.
        /// </summary>
        static readonly string[] parametry = { "boolDokSubiektSPT", "boolDokSubiektZR", "boolDokKasSubiekt", "MetodaImportuDokEwiSub", "KasaSubiekt", "BankSubiekt", "KasaEnovaSource", "BankEnovaSource" };

        public static int Main(string[] args)
        {
            var login = new Login();
            // The first argument is the file; each later one is split at its first '=' only, so
            // "Opis=a=b" gives key "Opis" and value "a=b". An argument without '=' gives a
            // one-element array and a[1] throws, and a repeated name makes ToDictionary throw.
            var argumenty = args.Skip(1).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a[1]);
            using (var session = login.CreateSession(false, false))
            {
                var kasy = KasaModule.GetInstance(session).EwidencjeSP;
                // KASA and BANK are the symbols that the KasaEnovaSource and BankEnovaSource
                // arguments are expected to name; any other value leaves that source null at
                // 73-74.
                kasy.AddRow(new Kasa { Symbol = "KASA", Nazwa = "Kasa główna", TypDanych = TypDanychESP.Dokumenty, OkresRaportow = OkresRaportuESP.WgDnia });
                var bank = new RachunekBankowyFirmy { Symbol = "BANK", Nazwa = "Rachunek główny", TypDanych = TypDanychESP.Raporty, OkresRaportow = OkresRaportuESP.WgMiesiaca };
                bank.Rachunek.Numer.CS = "12";
                bank.Rachunek.Numer.Kierunek = "1020";
                bank.Rachunek.Numer.NumerF = "34567890";
                bank.Rachunek.Bank.Nazwa = "Bank Testowy";
                kasy.AddRow(bank);

                foreach (var ustawienie in argumenty.Where(a => !parametry.Contains(a.Key)))
                {
                    string v = ustawienie.Value;
                    // The value's type is decided by the first parse that succeeds: "true" is
                    // stored as Boolean, "5" as Integer, a GUID text as _guid, and anything else
                    // as String, so a setting meant as text but written "1" is saved as an
                    // integer.
                    if (bool.TryParse(v, out bool b)) _confRALDALIA.SetValue(session, ustawienie.Key, b, AttributeType.Boolean);
                    else if (int.TryParse(v, out int i)) _confRALDALIA.SetValue(session, ustawienie.Key, i, AttributeType.Integer);
                    else if (Guid.TryParse(v, out Guid g)) _confRALDALIA.SetValue(session, ustawienie.Key, g, AttributeType._guid);
                    else _confRALDALIA.SetValue(session, ustawienie.Key, v, AttributeType.String);
                }
            }

            Console.WriteLine("== Start filtra importu (CreateReader10)");
            // Any exception from CreateReader10 is printed as a refusal, and the run goes on to
            // the import anyway.
            try
            {
                Console.WriteLine(new FileImportFilterIS { Login = login }.CreateReader10());
            }
            catch (Exception e)
            {
                Console.WriteLine("Odmowa: " + e.Message);
            }

            Console.WriteLine("== Za bramką licencji: import pliku " + args[0]);
            // Both sessions work on the Login's single Database, so the registers and settings
            // added in the first session are visible here.
            using (var session = login.CreateSession(false, false, "Import Subiekt"))
            {
                // The cloned context holds no items; it only binds the parameters to this session.
                var p = new SubiektImportParams(Context.Empty.Clone(session));
                string Arg(string name) => argumenty.TryGetValue(name, out var v) ? v : null;
                EwidencjaSP Ewidencja(string symbol) => KasaModule.GetInstance(session).EwidencjeSP.FirstOrDefault(e => e.Symbol == symbol);
                // Only the exact lowercase text "true" switches an option on; "True", which
                // bool.TryParse at 44 accepts, gives false here.
                p.boolDokSubiektSPT = Arg("boolDokSubiektSPT") == "true";
                p.boolDokSubiektZR = Arg("boolDokSubiektZR") == "true";
                p.boolDokKasSubiekt = Arg("boolDokKasSubiekt") == "true";
                // A missing argument falls back to "Domyslna"; a name that is not a member of the
                // enum makes Enum.Parse throw, because matching is case-sensitive.
                p.MetodaImportuDokEwiSub = Enum.Parse<SubiektEnumConfig.MetodaImportuEwidencji>(Arg("MetodaImportuDokEwiSub") ?? "Domyslna");
                p.KasaSubiekt = Arg("KasaSubiekt");
                p.BankSubiekt = Arg("BankSubiekt");
                // An absent argument passes a null symbol, which matches no register with a
                // symbol, so the source stays null.
                p.KasaEnovaSource = Ewidencja(Arg("KasaEnovaSource"));
                p.BankEnovaSource = Ewidencja(Arg("BankEnovaSource"));
                // When SprawdzCheck returns false, the file is never opened and the exit code is
                // 1.
                if (!ImportSubiektCodeIS.SprawdzCheck(p))
                {
                    Console.WriteLine("Nie zaznaczono żadnej opcji importu.");
                    return 1;
                }
                var log = new Log("Szczegóły Import Subiekt");
                // The whole file is read into memory; NamedStream gets only the file name, without
                // its folder.
                bool wynik = ImportSubiektCodeIS.ImportujSubiektPlik(p, log, session, new NamedStream(Path.GetFileName(args[0]), File.ReadAllBytes(args[0])));
                Console.WriteLine("== Wynik importu: " + (wynik ? "poprawny" : "z błędami"));

                Console.WriteLine("== Kontrahenci");
                foreach (var k in CRMModule.GetInstance(session).Kontrahenci)
                    Console.WriteLine($"{k.Kod} | {k.Nazwa} | {k.EuVAT} | {k.Adres.Miejscowosc}");
                Console.WriteLine("== Ewidencja VAT");
                foreach (var e in CoreModule.GetInstance(session).DokEwidencja.OfType<HandlowyEwidencja>())
                {
                    // GetPrev gives the last payment or null, which is why the payment fields
                    // below are read with ?.
                    var platnosc = e.Platnosci.GetPrev();
                    Console.WriteLine($"{e.GetType().Name} {e.NumerDokumentu} | {e.Definicja} | dok. {e.DataDokumentu} ewid. {e.DataEwidencji} oper. {e.DataOperacji} wpływ {e.DataWplywu} | {e.Podmiot} | płatność {platnosc?.SposobZaplaty} termin {platnosc?.Termin}");
                    foreach (var el in EwidencjaVatModule.GetInstance(session).EleEwidencjiVATT.Where(el => el.Dokument == e))
                        Console.WriteLine($"    {el.DefinicjaStawki} | netto {el.Netto} | VAT {el.VAT} | {el.Rodzaj}/{el.RodzajSprzedazy}");
                }
                Console.WriteLine("== Dokumenty kasowe i zapłaty");
                foreach (var d in KasaModule.GetInstance(session).DokumentyKasowe)
                    Console.WriteLine($"{d.GetType().Name} {d.Kasa} | {d.Data} | {d.Definicja} {d.Numer.Numer} | {d.Zaplata.Kwota} | {d.Zaplata.Podmiot} | {d.Zaplata.Opis}");
                foreach (var z in KasaModule.GetInstance(session).Zaplaty)
                    Console.WriteLine($"{z.GetType().Name} {((RaportESP)z.Raport).Kasa} | {z.DataDokumentu} | {z.NumerDokumentu} | {z.Kwota} | {z.Podmiot} | {z.Opis}");
                // A failed import returns 1, the same code as the no-option exit at 78, so the two
                // cases differ only in the printed text.
                return wynik ? 0 : 1;
            }
        }
    }
}
