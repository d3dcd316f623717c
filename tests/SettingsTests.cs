/*
 * Checks the add-on's settings pages and its import parameters form against a new database from
 * TestHost.Baza for each test. Each page must refuse to open without a licence. Values saved
 * through _confRALDALIA must come back through GetValue and UstawieniaConfigEnova. Committing one
 * row of a grid must store every row held in the context. The last test covers the form's
 * defaults, the definition and register lists it offers, and which controls become read-only or
 * visible as options change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriveTec.ImportSubiekt._config;
using PriveTec.ImportSubiekt._config.Ewidencja.Mapowanie;
using PriveTec.ImportSubiekt._config.Ewidencja.Zaawansowane;
using PriveTec.ImportSubiekt._config.model;
using PriveTec.ImportSubiekt._dodatek._impPage;
using Soneta.Business;
using Soneta.Config;
using Soneta.Core;
using Soneta.EwidencjaVat;
using Soneta.Kasa;
using Xunit;
using static PriveTec.ImportSubiekt._config.SubiektEnumConfig;
using static PriveTec.ImportSubiekt.Tests.TestHost;

namespace PriveTec.ImportSubiekt.Tests
{
    /// <summary>The settings pages and the import parameters form.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Builds a page on a context cloned from a new session and expects it to fail. ThrowsAny
        /// accepts any exception type, so only the message text, "nie posiada licencji", is
        /// checked.
        /// </summary>
        static void OdmowaLicencji(Func<Context, object> strona)
        {
            using var s = Baza().CreateSession(false, false);
            Assert.Contains("nie posiada licencji", Assert.ThrowsAny<Exception>(() => strona(Context.Empty.Clone(s))).Message);
        }

        [Fact]
        public void MainSettingsAreStoredAndReadBack()
        {
            OdmowaLicencji(cx => new _confRALDALIA(cx));
            using var s = Baza().CreateSession(false, false);
            // Nothing has been saved yet, so GetValue returns the supplied default.
            Assert.Equal("ZR", _confRALDALIA.GetValue(s, "defDokSubiektZR", "ZR"));

            _confRALDALIA.SetValue(s, "cbDokFS", true, AttributeType.Boolean);
            _confRALDALIA.SetValue(s, "opcjaIdentyfikacjaKontrahenta", "Kod", AttributeType.String);
            _confRALDALIA.SetValue(s, "DataOperacjiSubiekt", 2, AttributeType.Integer);
            _confRALDALIA.SetValue(s, "optPrzypisanieKas", 2, AttributeType.Integer);

            var ustawienia = new UstawieniaConfigEnova(s);
            Assert.True(ustawienia.DefinicjeDok.Single(d => d.TypDokumentu == "FS").CzyUzywac);
            // The integer 2 saved for DataOperacjiSubiekt is expected to read back as
            // SubDataEwi2.DataWystawienia, and the string "Kod" as
            // MetodyIdentyfikacjiKontrahent.Kod.
            Assert.Equal((MetodyIdentyfikacjiKontrahent.Kod, SubDataEwi2.DataWystawienia), (ustawienia.IdentyfikacjaKontrahenta, ustawienia.DataOperacji));
            // The default's type decides the conversion: the stored integer 2 comes back as
            // PrzypisaniaEwidencji.Automatycznie because the default is of that enum.
            Assert.Equal(PrzypisaniaEwidencji.Automatycznie, _confRALDALIA.GetValue(s, "optPrzypisanieKas", PrzypisaniaEwidencji.Brak));
        }

        [Fact]
        public void StoredTypeIsKeptUnlessChangedWithType()
        {
            using var s = Baza().CreateSession(false, false);
            // Reads the raw attribute under "SUBIEKT Import"/"Ustawienia" without going through
            // GetValue, so the stored type and value can be checked apart. A new CfgManager is
            // built on each call.
            CfgAttribute Atrybut() => new CfgManager(s).Root.FindSubNode("SUBIEKT Import", false).FindSubNode("Ustawienia", false).FindAttribute("opcja", false);

            _confRALDALIA.SetValue(s, "opcja", 1, AttributeType.Integer);
            // On an existing attribute SetValue changes only the value. The type stays Integer
            // while the value becomes "tekst", so reading it with an int default throws
            // InvalidCastException.
            _confRALDALIA.SetValue(s, "opcja", "tekst", AttributeType.String);
            Assert.Equal((AttributeType.Integer, (object)"tekst"), (Atrybut().Type, Atrybut().Value));
            Assert.Throws<InvalidCastException>(() => _confRALDALIA.GetValue(s, "opcja", 0));

            // SetValueWithType replaces the stored type too, so the int read and then the bool
            // read both succeed.
            _confRALDALIA.SetValueWithType(s, "opcja", 7, AttributeType.Integer);
            Assert.Equal(7, _confRALDALIA.GetValue(s, "opcja", 0));
            _confRALDALIA.SetValueWithType(s, "opcja", true, AttributeType.Boolean);
            Assert.Equal((AttributeType.Boolean, true), (Atrybut().Type, _confRALDALIA.GetValue(s, "opcja", false)));
        }

        [Fact]
        public void CommittedPaymentMappingSavesTheWholeList()
        {
            OdmowaLicencji(cx => new _confRALDALIA_1(cx));
            using var s = Baza().CreateSession(false, false);
            var sposoby = KasaModule.GetInstance(s).SposobyZaplaty;
            var lista = new ArrayListImpSubiekt
            {
                new MapowaniePlatnosci(s) { Nazwa = "KARTA", SposobZaplaty = sposoby.Gotówka },
                new MapowaniePlatnosci(s) { Nazwa = "BLIK", SposobZaplaty = sposoby.Przelew },
                new MapowaniePlatnosci(s) { Nazwa = "?" }
            };
            var cx = Context.Empty.Clone(s);
            // Only lista[1] is committed, but all three rows come back in order, so OnCommitting
            // saves the whole list found in the context.
            cx.Set(lista);

            // A null result means OnCommitting reported no error.
            Assert.Null(((MapowaniePlatnosci)lista[1]).OnCommitting(cx));

            var zapisane = MapowaniePlatnosci2.PobierzGrupyConfig(s);
            Assert.Equal(new[] { ("KARTA", sposoby.Gotówka), ("BLIK", sposoby.Przelew), ("?", null) }, zapisane.Select(m => (m.Nazwa, m.SposobZaplaty)));
            Assert.Equal(new[] { "KARTA", "BLIK", "?" }, new UstawieniaConfigEnova(s).MapowaniePlat.Select(m => m.Nazwa));
        }

        [Fact]
        public void CommittedAdvancedDefinitionSavesTheWholeList()
        {
            OdmowaLicencji(cx => new _confZaawansowaneDef(cx));
            using var s = Baza().CreateSession(false, false);
            var defs = CoreModule.GetInstance(s).DefDokumentow;
            var zue = new ZakupEwidencja.ZakupEwidencjaDefDok { Symbol = "ZUE", Nazwa = "Zakup UE" };
            // A purchase definition ZUE is added so it can be chosen as the row's DefinicjaUE.
            defs.AddRow(zue);
            var wiersz = new DocAdvancedDef(s) { DefinicjaDokC = UstawieniaConfigEnova.PobierzDefinicje(s).Single(d => d.TypDokumentu == "FZ"), DefinicjaPL = defs.WgSymbolu["ZR"], DefinicjaUE = zue };
            var cx = Context.Empty.Clone(s);
            // A new row with no document type yet is saved with the others.
            cx.Set(new ArrayListImpSubiektDefDok { wiersz, new DocAdvancedDef(s) { DefinicjaPL = defs.WgSymbolu["ZR"] } });

            Assert.Null(wiersz.OnCommitting(cx));

            var zapisane = new UstawieniaConfigEnova(s).DefinicjeDokZaaw.First();
            // DefinicjaOT was never set and stays null after the save.
            Assert.Equal(("FZ", "ZR", "ZUE", null), (zapisane.DefinicjaDokC.TypDokumentu, zapisane.DefinicjaPL.Symbol, zapisane.DefinicjaUE.Symbol, zapisane.DefinicjaOT));
            // The second row had no document type and reads back with a null DefinicjaDokC, hence
            // the null-conditional access.
            Assert.Equal(new[] { "FZ", null }, DocAdvancedDef2.PobierzdefinicjeZaawConfig(s, UstawieniaConfigEnova.PobierzDefinicje(s)).Select(d => d.DefinicjaDokC?.TypDokumentu));
        }

        [Fact]
        public void DefinitionListsOfARowFollowItsDocumentType()
        {
            using var s = Baza().CreateSession(false, false);
            var wiersz = new DocAdvancedDef(s, null);
            // Calls GetListDefinicjaUE anew each time, so the list follows the row's current
            // DefinicjaDokC.
            IEnumerable<string> Symbole() => ((View)wiersz.GetListDefinicjaUE()).Cast<DefinicjaDokumentu>().Select(d => d.Symbol);

            // With no document type chosen, both ZR and SPT are offered. Choosing FS narrows the
            // list to SPT, and choosing KRZ narrows it to ZR.
            Assert.Equal(new[] { "ZR", "SPT" }, Symbole());
            wiersz.DefinicjaDokC = ((System.Collections.ArrayList)wiersz.GetListDefinicjaDokC()).Cast<ConfigDefinicjeDok>().Single(d => d.TypDokumentu == "FS");
            Assert.Equal(new[] { "SPT" }, Symbole());
            wiersz.DefinicjaDokC = UstawieniaConfigEnova.PobierzDefinicje(s).Single(d => d.TypDokumentu == "KRZ");
            Assert.Equal(new[] { "ZR" }, Symbole());
        }

        [Fact]
        public void ImportParametersFormOffersDefaultsListsAndRules()
        {
            // The database starts with SP2 saved as the default sale definition and 2 saved for
            // optPrzypisanieBank.
            var login = Baza(("defDokSubiektSPT", "SP2"), ("optPrzypisanieBank", 2));
            using var s = login.CreateSession(false, false);
            // SP2 is added before the form is built so that the saved default can be found among
            // the definitions.
            CoreModule.GetInstance(s).DefDokumentow.AddRow(new SprzedazEwidencja.SprzedazEwidencjaDefDok { Symbol = "SP2", Nazwa = "Sprzedaż 2" });
            // The cash register holds documents and the bank register holds reports; each list
            // below offers only its own register.
            var kasa = Rejestr<Kasa>(login, "KASA", TypDanychESP.Dokumenty, OkresRaportuESP.WgDnia);
            var bank = Rejestr<RachunekBankowyFirmy>(login, "BANK", TypDanychESP.Raporty, OkresRaportuESP.WgMiesiaca);
            var p = Parametry(s);

            Assert.Equal(("SP2", "ZR"), (p.DefinicjaSprzedaz.Symbol, p.DefinicjaZakup.Symbol));
            Assert.Equal(new[] { "SPT", "SP2" }, ((View)p.GetListDefinicjaSprzedaz()).Cast<DefinicjaDokumentu>().Select(d => d.Symbol));
            Assert.Equal(new[] { "ZR" }, ((View)p.GetListDefinicjaZakup()).Cast<DefinicjaDokumentu>().Select(d => d.Symbol));
            Assert.Equal(new[] { kasa.ID }, ((View)p.GetListKasaEnovaSource()).Select(r => r.ID));
            Assert.Equal(new[] { bank.ID }, ((View)p.GetListBankEnovaSource()).Select(r => r.ID));

            // The saved option cbEwiPodczasImportu is still unset here. When it is saved later,
            // both values flip without a new form, so these properties read the setting each time.
            Assert.Equal((false, true), (p.EwidencjaIsVisible, p.EwidencjaIsVisibleNeg));
            Assert.Equal((true, true), (p.IsReadOnlyKasa(), p.IsReadOnlyBank()));
            p.boolDokKasSubiekt = true;
            // Turning on boolDokKasSubiekt makes cash editable while bank stays read-only. The
            // automatic option is shown for bank but not for cash.
            Assert.Equal((false, true, false, true), (p.IsReadOnlyKasa(), p.IsReadOnlyBank(), p.KasaAutomatIsVisible(), p.BankAutomatIsVisible()));
            // SprawdzCheck gets a new form with every option at its default, not p.
            Assert.True(ImportSubiektCodeIS.SprawdzCheck(Parametry(s)));

            _confRALDALIA.SetValue(s, "cbEwiPodczasImportu", true, AttributeType.Boolean);
            Assert.Equal((true, false), (p.EwidencjaIsVisible, p.EwidencjaIsVisibleNeg));
        }
    }
}
