/*
 * Holds the choices for importing Subiekt data. SubiektImportHandelParams exposes fixed read-only
 * flags and import method, plus hidden settable text for a contractor code and a document
 * definition. SubiektImportParams holds settable flags for sales, purchase and cash/bank
 * documents, the chosen document definitions, and the enova cash and bank registers. Its
 * visibility and read-only methods, the lazy definition lookups, and the list views all read saved
 * configuration through _confRALDALIA.GetValue with the context's Session. Each read passes an
 * explicit default value.
 */
using Soneta.Business;
using Soneta.Types;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.Kasa;
using Soneta.Handel;
using PriveTec.ImportSubiekt._config;

namespace PriveTec.ImportSubiekt._dodatek._impPage
{
    /// <summary>
    /// Its flags and import method have getters only, so an instance always reports importing
    /// documents and contractors with the SubiektDoSubiekt method.
    /// </summary>
    [Caption("Importuj Subiekt Handel")]
    public class SubiektImportHandelParams : ContextBase
    {
        /// <summary>
        /// Backs boolDokSubiekt and is not written anywhere else, so it stays true.
        /// </summary>
        bool BoolDokSubiekt = true;

        [Caption("Importuj Dokumenty")]
        public bool boolDokSubiekt
        {
            get { return BoolDokSubiekt; }
        }

        [Caption("Rodzaj importu")]
        public SubiektEnumConfig.MetodaImportuEwidencji MetodaImportuDokEwiSub
        {
            get
            {
                return metodaImportuDokEwiSub;
            }
        }
        /// <summary>
        /// Differs from SubiektImportParams, whose method starts at Domyslna and can be set.
        /// </summary>
        SubiektEnumConfig.MetodaImportuEwidencji metodaImportuDokEwiSub = SubiektEnumConfig.MetodaImportuEwidencji.SubiektDoSubiekt;


        /// <summary>
        /// Read-only backing value for BoolKontrahenciSubiekt; no member changes it after
        /// construction.
        /// </summary>
        bool boolKontrahenciSubiekt = true;

        [Hidden]
        public bool BoolKontrahenciSubiekt
        {
            get { return boolKontrahenciSubiekt; }
        }

        [Hidden]
        public string KodKontrahenta
        {
            get;
            set;
        }

        public SubiektImportHandelParams(Context cx) : base(cx) { }

        [Hidden]
        public string DefinicjaDokumentu { get; set; }
    }

    /// <summary>
    /// Unlike SubiektImportHandelParams, most flags here can be set and start false, so nothing is
    /// imported until a caller turns a flag on.
    /// </summary>
    public class SubiektImportParams : ContextBase
    {
        #region -->> Dokumenty
        public bool boolDokSubiektSPT { get => BoolDokSubiektSPT; set => BoolDokSubiektSPT = value; }

        public bool boolDokSubiektZR { get => BoolDokSubiektZR; set => BoolDokSubiektZR = value; }

        public SubiektEnumConfig.MetodaImportuEwidencji MetodaImportuDokEwiSub { get => metodaImportuDokEwiSub; set => metodaImportuDokEwiSub = value; }

        bool BoolDokSubiektSPT = false;
        bool BoolDokSubiektZR = false;
        SubiektEnumConfig.MetodaImportuEwidencji metodaImportuDokEwiSub = SubiektEnumConfig.MetodaImportuEwidencji.Domyslna;
        #endregion

        #region -->> Kasa/bank


        public bool boolDokKasSubiekt { get => BoolDokKasSubiekt; set => BoolDokKasSubiekt = value; }

        /// <summary>
        /// Getter only; the backing field is initialised to true and no member assigns it.
        /// </summary>
        public bool boolKontrahenciSubiekt { get => BoolKontrahenciSubiekt; }

        bool BoolDokKasSubiekt = false;
        #endregion

        #region -->> Kontrahenci
        bool BoolKontrahenciSubiekt = true;
        #endregion

        #region -->> Kasa/bank Automatic is visible
        public bool KasaAutomatIsVisible()
        {
            // True only when the saved "optPrzypisanieKas" value equals Automatycznie; Brak is the
            // default passed to the read.
            return ImportSubiekt._config._confRALDALIA.GetValue<SubiektEnumConfig.PrzypisaniaEwidencji>(this.Session, "optPrzypisanieKas", SubiektEnumConfig.PrzypisaniaEwidencji.Brak) == SubiektEnumConfig.PrzypisaniaEwidencji.Automatycznie;
        }

        public bool EwidencjaDokumentIsVisible()
        {
            // Reads the "cbEwiPodczasImportu" switch, passing false as the default.
            return ImportSubiekt._config._confRALDALIA.GetValue<bool>(this.Session, "cbEwiPodczasImportu", false);
        }

        /// <summary>
        /// Neither property caches its value, so every read of either one reads the configuration
        /// again.
        /// </summary>
        public bool EwidencjaIsVisible => EwidencjaDokumentIsVisible();
        public bool EwidencjaIsVisibleNeg => !EwidencjaDokumentIsVisible();

        #endregion

        #region -->> Definicja Sprzedaż
        /// <summary>
        /// Lazy lookup: when the field is null, it finds the definition whose symbol is the
        /// configured "defDokSubiektSPT" value (default "SPT"). Any exception leaves the field
        /// null. A null field is looked up again on the next read, so a failed lookup, or setting
        /// null, repeats the search.
        /// </summary>
        public DefinicjaDokumentu DefinicjaSprzedaz
        {
            get
            {
                if (_definicjaSprzedaz == null)
                {
                    try
                    {
                        _definicjaSprzedaz = Soneta.Core.CoreModule.GetInstance(this.Session).DefDokumentow.WgSymbolu[ImportSubiekt._config._confRALDALIA.GetValue<string>(this.Session, "defDokSubiektSPT", "SPT")];
                    }
                    catch
                    {
                        _definicjaSprzedaz = null;
                    }
                }
                return _definicjaSprzedaz;
            }
            set { 
                _definicjaSprzedaz = value;
            }
        }

        /// <summary>
        /// Returns a fresh view of document definitions whose Typ is "Sprzedaż ewidencja", a source
        /// for picking DefinicjaSprzedaz.
        /// </summary>
        public object GetListDefinicjaSprzedaz()
        {
            CoreModule core = Soneta.Core.CoreModule.GetInstance(this.Session);
            View view = core.DefDokumentow.CreateView();
            view.Condition &= new FieldCondition.Equal("Typ", "Sprzedaż ewidencja");
            return view;
        }
        #endregion
        #region -->> Definicja Zakup
        /// <summary>
        /// Same lazy pattern as DefinicjaSprzedaz, using the "defDokSubiektZR" key with "ZR" as the
        /// default symbol.
        /// </summary>
        public DefinicjaDokumentu DefinicjaZakup
        {
            get
            {
                if (_definicjaZakup == null)
                {
                    try
                    {
                        _definicjaZakup = Soneta.Core.CoreModule.GetInstance(this.Session).DefDokumentow.WgSymbolu[ImportSubiekt._config._confRALDALIA.GetValue<string>(this.Session, "defDokSubiektZR", "ZR")];
                    }
                    catch
                    {
                        _definicjaZakup = null;
                    }
                }

                return _definicjaZakup;
            }
            set
            {
                _definicjaZakup = value;
            }
        }

        /// <summary>
        /// Same as GetListDefinicjaSprzedaz, filtered to Typ "Zakup ewidencja".
        /// </summary>
        public object GetListDefinicjaZakup()
        {
            CoreModule core = Soneta.Core.CoreModule.GetInstance(this.Session);
            View view = core.DefDokumentow.CreateView();
            view.Condition &= new FieldCondition.Equal("Typ", "Zakup ewidencja");
            return view;
        }
        #endregion

        #region -->> KASA
        public string KasaSubiekt
        {
            set
            {
                _kasaSubiekt = value;
            }
            get
            {
                return _kasaSubiekt;
            }
        }
        /// <summary>
        /// Typed as object, so it holds whatever row the caller picks; GetListKasaEnovaSource
        /// supplies candidate registers.
        /// </summary>
        public object KasaEnovaSource
        {
            set
            {
                _kasaEnovaSource = value;
            }
            get
            {
                return _kasaEnovaSource;
            }
        }
        #endregion

        #region -->> BANK

        public bool BankAutomatIsVisible()
        {
            // Mirrors KasaAutomatIsVisible, but reads the "optPrzypisanieBank" key.
            return ImportSubiekt._config._confRALDALIA.GetValue<SubiektEnumConfig.PrzypisaniaEwidencji>(this.Session, "optPrzypisanieBank", SubiektEnumConfig.PrzypisaniaEwidencji.Brak) == SubiektEnumConfig.PrzypisaniaEwidencji.Automatycznie;
        }

        public string BankSubiekt
        {
            set
            {
                _bankSubiekt = value;
            }
            get
            {
                return _bankSubiekt;
            }
        }

        public object BankEnovaSource
        {
            set
            {
                _bankEnovaSource = value;
            }
            get
            {
                return _bankEnovaSource;
            }
        }

        /// <summary>
        /// Example: with boolDokKasSubiekt true and cash assignment set to Automatycznie, the
        /// result is true; with the flag true and Brak, it is false. With the flag false, it is
        /// always true.
        /// </summary>
        public bool IsReadOnlyKasa()
        {
            return !this.boolDokKasSubiekt || this.KasaAutomatIsVisible();
        }

        public bool IsReadOnlyBank()
        {
            // Uses the same cash-document flag as IsReadOnlyKasa; only the assignment setting is
            // bank-specific.
            return !this.boolDokKasSubiekt || this.BankAutomatIsVisible();
        }

        #endregion

        #region Private Fields

        DefinicjaDokumentu _definicjaSprzedaz;
        DefinicjaDokumentu _definicjaZakup;

        string _kasaSubiekt;
        object _kasaEnovaSource;

        string _bankSubiekt;
        object _bankEnovaSource;
        /// <summary>
        /// Computed once at construction from Date.Today as the span of the current year-month.
        /// </summary>
        Soneta.Types.FromTo zakres = Date.Today.ToYearMonth().ToFromTo();

        #endregion
        public SubiektImportParams(Context cx) : base(cx) { }

        /// <summary>
        /// Builds a new view of the cash/bank registers in the Handel module's Kasa, limited to Typ
        /// "Kasa".
        /// </summary>
        public object GetListKasaEnovaSource()
        {
            Soneta.Handel.HandelModule handelModule = Soneta.Handel.HandelModule.GetInstance(this.Session);
            Soneta.Business.View view = handelModule.Kasa.EwidencjeSP.CreateView();
            view.Condition &= new FieldCondition.Equal("Typ", "Kasa");
            return view;
        }

        /// <summary>
        /// Same register list as GetListKasaEnovaSource, limited to Typ "Rachunek Bankowy".
        /// </summary>
        public object GetListBankEnovaSource()
        {
            Soneta.Handel.HandelModule handelModule = Soneta.Handel.HandelModule.GetInstance(this.Session);
            Soneta.Business.View view = handelModule.Kasa.EwidencjeSP.CreateView();
            view.Condition &= new FieldCondition.Equal("Typ", "Rachunek Bankowy");
            return view;
        }
    }
}
