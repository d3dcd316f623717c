/*
 * Loads all import settings for a session in one constructor pass and exposes them as read-only
 * properties. Plain values come from _confRALDALIA.GetValue with a named key and a default. Enum
 * options are parsed from stored strings or cast from stored integers, and the payment mapping
 * comes from MapowaniePlatnosci2. The fixed list of eleven document types is built by
 * PobierzDefinicje before the advanced rows are loaded, because DocAdvancedDef2 matches stored
 * rows against that list. Nothing is read again after construction, so a changed setting needs a
 * new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using PriveTec.ImportSubiekt._config.Ewidencja.Zaawansowane;
using PriveTec.ImportSubiekt._config.Ewidencja.Mapowanie;
using static PriveTec.ImportSubiekt._config.SubiektEnumConfig;

namespace PriveTec.ImportSubiekt._config.model
{
    public class UstawieniaConfigEnova
    {
        /// <summary>
        /// Both lists are replaced by freshly loaded ones in the constructor.
        /// </summary>
        private List<ConfigDefinicjeDok> definicjeDok = new List<ConfigDefinicjeDok>();
        /// <summary>
        /// Read-only reference only; callers can still change the list's contents.
        /// </summary>
        public List<ConfigDefinicjeDok> DefinicjeDok { get { return definicjeDok; } }
        private List<DocAdvancedDef> definicjeDokZaaw = new List<DocAdvancedDef>();
        public List<DocAdvancedDef> DefinicjeDokZaaw { get { return definicjeDokZaaw; } }

        private bool czyMapowacPlat = false;
        /// <summary>
        /// Loaded in the constructor regardless of czyMapowacPlat.
        /// </summary>
        private List<MapowaniePlatnosci> mapowaniePlat = null;
        private SubDataEwi dataEwidencji;
        public SubDataEwi DataEwidencji { get { return dataEwidencji; } }
        public SubDataEwi2 DataOperacji { get; private set; }
        public SubDataEwi2 DataWplywu { get; private set; }
        public bool CzyMapowacPlat { get { return czyMapowacPlat; } }
        public List<MapowaniePlatnosci> MapowaniePlat { get { return mapowaniePlat; } }
        MetodyIdentyfikacjiKontrahent identyfikacjaKontrahent;
        public MetodyIdentyfikacjiKontrahent IdentyfikacjaKontrahenta { get { return identyfikacjaKontrahent; } }
        private MetodaTworzeniaKoduKontrahenta kodKontrahenta;
        public MetodaTworzeniaKoduKontrahenta KodKontrahenta { get { return kodKontrahenta; } }
        /// <summary>
        /// Starts empty and is replaced by the stored suffix in the constructor.
        /// </summary>
        private string suffixKontrahenta = "";
        public string SuffixKontrahenta { get { return suffixKontrahenta; } }

        private bool wyborEwidencjiPrzyImporcie;
        public bool WyborEwidencjiPrzyImporcie { get { return wyborEwidencjiPrzyImporcie; } }
        /// <summary>
        /// This field default is overwritten in the constructor, which passes the same value to
        /// GetValue as its default.
        /// </summary>
        private bool _TerminWdniuPlatnosciGotowka = _confRALDALIA.defaultTerminWdniuPlatnosciGotowka;
        public bool TerminWdniuPlatnosciGotowka { get { return _TerminWdniuPlatnosciGotowka; } }
        /// <summary>
        /// These auto-properties have private setters and are assigned only in the constructor.
        /// </summary>
        public bool ZablokowaniKontrahenci { get; private set; }
        public bool StandardNIPKontrahenci { get; private set; }

        public Guid SposobZaplatyPrzelew { get; private set; }
        public Guid SposobZaplatyGotowka { get; private set; }
        public bool cbZmienDomyslnaPlatnosc { get; private set; }

        public UstawieniaConfigEnova(Session session)
        {
            // Must run first, because the next call resolves stored advanced rows against this
            // list.
            definicjeDok = PobierzDefinicje(session);
            definicjeDokZaaw = DocAdvancedDef2.PobierzdefinicjeZaawConfig(session, definicjeDok);
            // The stored string is parsed case-insensitively into SubDataEwi, with "Bieżąca" as
            // the default passed to GetValue. A string naming no member makes Enum.Parse throw,
            // which aborts the constructor.
            dataEwidencji = (SubDataEwi)Enum.Parse(typeof(SubDataEwi), _confRALDALIA.GetValue<string>(session, "DataEwidencjiSubiekt", "Bieżąca"), true);
            // Stored as an integer and cast to SubDataEwi2; the cast does no checking, so a number
            // with no matching member is kept as it is.
            DataOperacji = (SubDataEwi2)_confRALDALIA.GetValue<int>(session, _confRALDALIA.nazwaDataOperacjiSubiekt, (int)_confRALDALIA.defaultDataOperacjiSubiekt);
            DataWplywu = (SubDataEwi2)_confRALDALIA.GetValue<int>(session, _confRALDALIA.nazwaDataWplywuSubiekt, (int)_confRALDALIA.defaultDataWplywuSubiekt);
            wyborEwidencjiPrzyImporcie = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwaWyborEwidencjiPrzyImporcie, _confRALDALIA.defaultWyborEwidencjiPrzyImporcie);
            _TerminWdniuPlatnosciGotowka = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwaTerminWdniuPlatnosciGotowka, _confRALDALIA.defaultTerminWdniuPlatnosciGotowka);
            // Only the flag is read here; the mapping list below is loaded either way.
            czyMapowacPlat = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbCzyMapowacPlatnosc, _confRALDALIA.defaultcbCzyMapowacPlatnosc);

            mapowaniePlat = MapowaniePlatnosci2.PobierzGrupyConfig(session);

            // Both payment methods are read as Guid values, each with its own default.
            SposobZaplatyPrzelew = _confRALDALIA.GetValue<Guid>(session, _confRALDALIA.nazwaSposobZaplatyPrzelew_conf, _confRALDALIA.defaultSposobZaplatyPrzelew_conf);
            SposobZaplatyGotowka = _confRALDALIA.GetValue<Guid>(session, _confRALDALIA.nazwaSposobZaplatyGotowka_conf, _confRALDALIA.defaultSposobZaplatyGotowka_conf);
            cbZmienDomyslnaPlatnosc = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbZmienDomyslnaPlatnosc, _confRALDALIA.defaultcbZmienDomyslnaPlatnosc);

            // Both contractor options are parsed case-insensitively like the date option above and
            // throw on an unknown name.
            identyfikacjaKontrahent = (MetodyIdentyfikacjiKontrahent)Enum.Parse(typeof(MetodyIdentyfikacjiKontrahent), _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwaopcjaIdentyfikacjaKontrahenta, _confRALDALIA.defaultopcjaIdentyfikacjaKontrahenta), true);
            kodKontrahenta = (MetodaTworzeniaKoduKontrahenta)Enum.Parse(typeof(MetodaTworzeniaKoduKontrahenta), _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwaopcjaTworzeniaKoduKontrahenta, _confRALDALIA.defaultopcjaTworzeniaKoduKontrahenta), true);
            suffixKontrahenta = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwaopcjaSufixKodKontrahenta_conf, _confRALDALIA.defaultopcjaSufixKodKontrahenta_conf);

            ZablokowaniKontrahenci = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwaZablokowaniKontrahenci, _confRALDALIA.defaultZablokowaniKontrahenci);
            StandardNIPKontrahenci = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwaStandardNIPKontrahenci, _confRALDALIA.defaultStandardNIPKontrahenci);
        }

        /// <summary>
        /// Builds the eleven document types in a fixed order. Each reads its use flag and
        /// definition symbol. Purchase types fall back to defaultdefDokSubiektZR_conf and sales
        /// types to defaultdefDokSubiektSPT_conf. KatDokumentu puts each type in the sales or
        /// purchase group that DocAdvancedDef uses to filter definitions.
        /// </summary>
        public static List<ConfigDefinicjeDok> PobierzDefinicje(Session session)
        {
            List<ConfigDefinicjeDok> defDokumentowConf = new List<ConfigDefinicjeDok>();
            // Purchase group: FR, KFZ, FZ, RZ and KRZ all use ZakupEwidencja and the ZR default
            // symbol. Every entry starts with CzyDefinicjaIsnieje false until the check below.
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokFR, _confRALDALIA.defaultcbDokFR),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefZRDokFR_conf, _confRALDALIA.defaultdefDokSubiektZR_conf),
                TypDokumentu = "FR",
                OpisDokumentu = "Faktura Zakupu RR",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.ZakupEwidencja
            });
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokKFZ, _confRALDALIA.defaultcbDokKFZ),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefZRDokKFZ_conf, _confRALDALIA.defaultdefDokSubiektZR_conf),
                TypDokumentu = "KFZ",
                OpisDokumentu = "Korekta Faktura Zakupu",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.ZakupEwidencja
            });
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokFZ, _confRALDALIA.defaultcbDokFZ),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefZRDokFZ_conf, _confRALDALIA.defaultdefDokSubiektZR_conf),
                TypDokumentu = "FZ",
                OpisDokumentu = "Faktura Zakupu",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.ZakupEwidencja
            });
            // Sales group: FS, KFS, RS, KRS, PA and FM all use SprzedażEwidencja and the SPT
            // default symbol.
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokFS, _confRALDALIA.defaultcbDokFS),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefSPTDokFS_conf, _confRALDALIA.defaultdefDokSubiektSPT_conf),
                TypDokumentu = "FS",
                OpisDokumentu = "Faktura Sprzedaży",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.SprzedażEwidencja
            });
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokKFS, _confRALDALIA.defaultcbDokKFS),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefSPTDokKFS_conf, _confRALDALIA.defaultdefDokSubiektSPT_conf),
                TypDokumentu = "KFS",
                OpisDokumentu = "Korekta Faktura Sprzedaży",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.SprzedażEwidencja
            });
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokRS, _confRALDALIA.defaultcbDokRS),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefSPTDokRS_conf, _confRALDALIA.defaultdefDokSubiektSPT_conf),
                TypDokumentu = "RS",
                OpisDokumentu = "Rachunek Sprzedaży",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.SprzedażEwidencja
            });
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokKRS, _confRALDALIA.defaultcbDokKRS),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefSPTDokKRS_conf, _confRALDALIA.defaultdefDokSubiektSPT_conf),
                TypDokumentu = "KRS",
                OpisDokumentu = "Korekta Rachunek Sprzedaży",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.SprzedażEwidencja
            });
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokRZ, _confRALDALIA.defaultcbDokRZ),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefZRDokRZ_conf, _confRALDALIA.defaultdefDokSubiektZR_conf),
                TypDokumentu = "RZ",
                OpisDokumentu = "Rachunek Zakupu",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.ZakupEwidencja
            });
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokKRZ, _confRALDALIA.defaultcbDokKRZ),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefZRDokKRZ_conf, _confRALDALIA.defaultdefDokSubiektZR_conf),
                TypDokumentu = "KRZ",
                OpisDokumentu = "Korekta Rachunek Zakupu",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.ZakupEwidencja
            });
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokPA, _confRALDALIA.defaultcbDokPA),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefSPTDokPA_conf, _confRALDALIA.defaultdefDokSubiektSPT_conf),
                TypDokumentu = "PA",
                OpisDokumentu = "Paragon",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.SprzedażEwidencja
            });
            defDokumentowConf.Add(new ConfigDefinicjeDok
            {
                CzyUzywac = _confRALDALIA.GetValue<bool>(session, _confRALDALIA.nazwacbDokFM, _confRALDALIA.defaultcbDokFM),
                SymbolDefinicji = _confRALDALIA.GetValue<string>(session, _confRALDALIA.nazwadefSPTDokFM_conf, _confRALDALIA.defaultdefDokSubiektSPT_conf),
                TypDokumentu = "FM",
                OpisDokumentu = "Faktura Marża",
                CzyDefinicjaIsnieje = false,
                KatDokumentu = TypDokumentu.SprzedażEwidencja
            });

            // Marks a type as existing only when its symbol resolves to a non-null definition; a
            // lookup that throws leaves it false. Example: if FS is set to a symbol present in
            // DefDokumentow and KFS to one that is not, FS becomes true and KFS stays false.
            for (int i = 0; i < defDokumentowConf.Count(); i++)
            {
                ConfigDefinicjeDok d = defDokumentowConf[i];
                try
                {
                    DefinicjaDokumentu defDok = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[d.SymbolDefinicji];
                    if (defDok != null)
                    {
                        defDokumentowConf[i].CzyDefinicjaIsnieje = true;
                    }
                }
                catch (Exception) { defDokumentowConf[i].CzyDefinicjaIsnieje = false; }
            }

            // The list keeps insertion order, FR first and FM last.
            return defDokumentowConf;
        }
    }
}
