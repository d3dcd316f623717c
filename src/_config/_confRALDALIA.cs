/*
 * Holds the settings of the Subiekt import and stores each one as an attribute in the enova
 * configuration tree, under the directory node SUBIEKT Import and its leaf Ustawienia. Each stored
 * setting is read through the static GetValue, which returns a coded default when the node, the
 * leaf, the attribute or its value is missing. Each setting is written through the static
 * SetValue, which creates any missing level and commits in its own transaction. Document
 * definitions are stored as symbols and looked up again on every read, and several setters reset
 * or cascade dependent settings so the stored values stay consistent.
 */
using PriveTec.ImportSubiekt._licence;
using Soneta.Business;
using Soneta.Config;
using Soneta.Core;
using System;
using System.Reflection;

namespace PriveTec.ImportSubiekt._config
{
    /// <summary>
    /// All instances read and write the same configuration leaf through the Session inherited from
    /// ContextBase, so a value set through one instance is what any other instance reads next; the
    /// private DefinicjaDokumentu fields only hold the result of the last lookup.
    /// </summary>
    public class _confRALDALIA : ContextBase
    {
        public _confRALDALIA(Context context) : base(context)
        {
            // The info holder is created before the licence check runs, so it is already set if
            // that check throws out of the constructor.
            info = new();
             LicenceAddons.CheckLicence(context);
        }

        #region LOGO

        /// <summary>
        /// Loads the embedded logo image on every read and returns it as a NamedStream named after
        /// the resource, or null when the assembly has no resource under that name.
        /// </summary>
        public NamedStream Logo
        {
            get
            {
                // The executing assembly is the one containing this class, so the resource must be
                // embedded in this same project under the exact manifest name on the next line.
                Assembly asm = Assembly.GetExecutingAssembly();
                var streamName = "enova365.ImportSubiekt.Resources.logo3.png";

                // Wczytywanie z pliku ...
                using (System.IO.Stream stream = asm.GetManifestResourceStream(streamName))
                {
                    // A missing resource gives a null stream, and the property then returns null
                    // instead of throwing.
                    if (stream == null) return null;

                    // The buffer is sized from the stream length, so the whole image is held in
                    // memory and handed to NamedStream as a byte array.
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);

                    return new NamedStream(streamName, bytes);
                }
            }
        }

        #endregion LOGO

        public model.InfoCompilation info { get; set; }

        #region Pokazuj ekran przyporządkowania ewidencji podczas importu

        /// <summary>
        /// Stored under the key cbEwiPodczasImportu with false as default;
        /// nazwaWyborEwidencjiPrzyImporcie in the Bajt region holds the same key, so both name one
        /// stored value.
        /// </summary>
        public bool cbEwiPodczasImportu
        {
            get
            {
                return this.GetValue(nameof(cbEwiPodczasImportu), false);
            }

            set
            {
                this.SetValue(nameof(cbEwiPodczasImportu), value, AttributeType.Boolean);
            }
        }

        #endregion Pokazuj ekran przyporządkowania ewidencji podczas importu

        #region Definicja Dokumentów

        /// <summary>
        /// Holds only the result of the most recent lookup in defDokSubiektZR; the getter replaces
        /// it on every read, so it is never used as a cache.
        /// </summary>
        private DefinicjaDokumentu DefDokSubiektZR;
        /// <summary>
        /// nameof gives the key defDokSubiektZR, the name of the resolving property and not of
        /// defDokSubiektZR_conf; renaming that property changes the key, and values saved under the
        /// old key are no longer found.
        /// </summary>
        public static string nazwadefDokSubiektZR_conf = nameof(defDokSubiektZR);
        /// <summary>
        /// The general purchase symbol used when nothing is stored, and also the fallback for every
        /// per-document purchase definition key (FZ, FR, RZ, KFZ, KRZ).
        /// </summary>
        public static string defaultdefDokSubiektZR_conf = "ZR";

        /// <summary>
        /// The raw symbol text of the general purchase definition; reading it never touches the
        /// definition table, so it may name a symbol that does not exist.
        /// </summary>
        public string defDokSubiektZR_conf
        {
            get
            {
                return this.GetValue(nazwadefDokSubiektZR_conf, defaultdefDokSubiektZR_conf);
            }

            set
            {
                this.SetValue(nazwadefDokSubiektZR_conf, value, AttributeType.String);
            }
        }

        /// <summary>
        /// Resolves the stored symbol to a document definition on every read, so a change to the
        /// stored symbol or to the definitions table shows up at once.
        /// </summary>
        public DefinicjaDokumentu defDokSubiektZR
        {

            get
            {
                try
                {
                    // Looks the symbol up in the WgSymbolu index of document definitions in the
                    // current session; with nothing stored this looks up ZR.
                    DefDokSubiektZR = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokSubiektZR_conf];
                    return DefDokSubiektZR;
                }
                catch
                {
                    // Any exception from the module lookup or the symbol index ends here and
                    // yields null, so callers must handle a null definition rather than an error.
                    DefDokSubiektZR = null;
                    return DefDokSubiektZR;
                }
            }

            // value must not be null, because its Symbol is read straight away; it is stored as
            // the general symbol and then copied into each per-document purchase definition.
            set
            {
                DefDokSubiektZR = value;
                defDokSubiektZR_conf = DefDokSubiektZR.Symbol;

                // Each assignment here goes through the target property's own setter, and each
                // symbol write opens and commits its own transaction, so the cascade is several
                // separate commits rather than one.
                defZRDokFZ = value;
                defZRDokFZ_conf = DefDokSubiektZR.Symbol;

                defZRDokFR = value;
                defZRDokFR_conf = DefDokSubiektZR.Symbol;

                defZRDokRZ = value;
                defZRDokRZ_conf = DefDokSubiektZR.Symbol;

                defZRDokKFZ = value;
                defZRDokKFZ_conf = DefDokSubiektZR.Symbol;

                defZRDokKRZ = value;
                defZRDokKRZ_conf = DefDokSubiektZR.Symbol;

                defZRDokFR = value;
                defZRDokFR_conf = DefDokSubiektZR.Symbol;
            }
        }

        /// <summary>
        /// Gives the list of choices for defDokSubiektZR; it is the same purchase view that every
        /// per-document purchase definition returns.
        /// </summary>
        public object GetListdefDokSubiektZR()
        {
            return ListaZR();
        }

        /// <summary>
        /// Builds a new view of all document definitions each time it is called, narrowed by the
        /// condition below; the caller gets it typed only as object.
        /// </summary>
        private object ListaZR()
        {
            View list = CoreModule.GetInstance(Session).DefDokumentow.CreateView();
            // &= adds this filter to any condition the new view already has, so only definitions
            // whose Typ field equals the purchase register type are listed.
            list.Condition &= new FieldCondition.Equal("Typ", "Zakup ewidencja");
            return list;
        }

        /// <summary>
        /// Last result of the defDokSubiektSPT lookup, overwritten on each read just like the
        /// purchase field above.
        /// </summary>
        private DefinicjaDokumentu DefDokSubiektSPT;
        /// <summary>
        /// Stored under the key defDokSubiektSPT, the name of the resolving property, following the
        /// same pattern as the purchase key.
        /// </summary>
        public static string nazwadefDokSubiektSPT_conf = nameof(defDokSubiektSPT);
        /// <summary>
        /// The general sales symbol used when nothing is stored, and the fallback for every
        /// per-document sales definition key (FS, RS, KFS, KRS, PA, FM).
        /// </summary>
        public static string defaultdefDokSubiektSPT_conf = "SPT";

        public string defDokSubiektSPT_conf
        {
            get
            {
                return this.GetValue(nazwadefDokSubiektSPT_conf, defaultdefDokSubiektSPT_conf);
            }

            set
            {
                this.SetValue(nazwadefDokSubiektSPT_conf, value, AttributeType.String);
            }
        }

        /// <summary>
        /// Sales counterpart of defDokSubiektZR: the stored symbol is looked up on every read, and
        /// any lookup exception yields null.
        /// </summary>
        public DefinicjaDokumentu defDokSubiektSPT
        {

            get
            {
                try
                {
                    DefDokSubiektSPT = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokSubiektSPT_conf];
                    return DefDokSubiektSPT;
                }
                catch
                {
                    DefDokSubiektSPT = null;
                    return DefDokSubiektSPT;
                }
            }

            // value must not be null; its symbol is copied into the FS, RS, KFS, KRS and PA
            // definitions, while defSPTDokFM is not among them and keeps its own stored symbol.
            set
            {
                DefDokSubiektSPT = value;
                defDokSubiektSPT_conf = DefDokSubiektSPT.Symbol;

                defSPTDokFS = value;
                defSPTDokFS_conf = DefDokSubiektSPT.Symbol;

                defSPTDokRS = value;
                defSPTDokRS_conf = DefDokSubiektSPT.Symbol;

                defSPTDokKFS = value;
                defSPTDokKFS_conf = DefDokSubiektSPT.Symbol;

                defSPTDokKRS = value;
                defSPTDokKRS_conf = DefDokSubiektSPT.Symbol;

                defSPTDokPA = value;
                defSPTDokPA_conf = DefDokSubiektSPT.Symbol;
            }
        }

        public object GetListdefDokSubiektSPT()
        {
            return ListaSPT();
        }

        /// <summary>
        /// Same as ListaZR, but the filter keeps definitions whose Typ equals the sales register
        /// type.
        /// </summary>
        private object ListaSPT()
        {

            View list = CoreModule.GetInstance(Session).DefDokumentow.CreateView();
            list.Condition &= new FieldCondition.Equal("Typ", "Sprzedaż ewidencja");
            return list;
        }


        #endregion Definicja Dokumentów

        #region  Import dokumentu

        #region cbDokFZ: Faktura zakupu
        /// <summary>
        /// Key and default for the switch that enables importing purchase invoices; every cbDok
        /// switch below follows this pattern and defaults to false, so no document type is imported
        /// until it is switched on.
        /// </summary>
        public static string nazwacbDokFZ = nameof(cbDokFZ);
        public static bool defaultcbDokFZ = false;

        public bool cbDokFZ
        {
            get
            {
                return this.GetValue(nazwacbDokFZ, defaultcbDokFZ);
            }

            set
            {
                this.SetValue(nazwacbDokFZ, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defZRDokFZ_conf: Definicja dokumentu Faktura zakupu
        private DefinicjaDokumentu DefZRDokFZ;
        /// <summary>
        /// Unlike the general keys, this key is the name of the _conf property itself, so it is
        /// stored as defZRDokFZ_conf.
        /// </summary>
        public static string nazwadefZRDokFZ_conf = nameof(defZRDokFZ_conf);

        public string defZRDokFZ_conf
        {
            get
            {
                // Falls back to the constant ZR, not to the current general purchase symbol. For
                // example, if defDokSubiektZR_conf holds ZR2 and this key was never written, this
                // still reads ZR, until a set of defDokSubiektZR copies ZR2 here.
                return this.GetValue(nazwadefZRDokFZ_conf, defaultdefDokSubiektZR_conf);
            }

            set
            {
                this.SetValue(nazwadefZRDokFZ_conf, value, AttributeType.String);
            }
        }

        /// <summary>
        /// Resolves the purchase invoice definition on each read; a missing or unknown symbol gives
        /// null rather than an exception.
        /// </summary>
        public DefinicjaDokumentu defZRDokFZ
        {

            get
            {
                try
                {
                    DefZRDokFZ = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defZRDokFZ_conf];
                    return DefZRDokFZ;
                }
                catch
                {
                    DefZRDokFZ = null;
                    return DefZRDokFZ;
                }
            }

            // A null value throws when its Symbol is read, so a definition cannot be cleared
            // through this setter; setting the raw _conf string is the only way to store other
            // text.
            set
            {
                DefZRDokFZ = value;
                defZRDokFZ_conf = DefZRDokFZ.Symbol;
            }
        }

        /// <summary>
        /// Offers the same purchase register list as the general purchase definition, so any
        /// purchase register definition can be chosen for this document type.
        /// </summary>
        public object GetListdefZRDokFZ()
        {
            return ListaZR();
        }
        #endregion

        #region cbDokFR: Faktura zakupu do rozliczenia przesunięć (bez wartości)
        public static string nazwacbDokFR = nameof(cbDokFR);
        public static bool defaultcbDokFR = false;

        public bool cbDokFR
        {
            get
            {
                return this.GetValue(nazwacbDokFR, defaultcbDokFR);
            }

            set
            {
                this.SetValue(nazwacbDokFR, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defZRDokFR_conf: Definicja dokumentu Faktura zakupu do rozliczenia przesunięć (bez wartości)
        private DefinicjaDokumentu DefZRDokFR;
        public static string nazwadefZRDokFR_conf = nameof(defZRDokFR_conf);

        public string defZRDokFR_conf
        {
            get
            {
                // Falls back to ZR like the other purchase keys; the general purchase setter
                // writes this key as well.
                return this.GetValue(nazwadefZRDokFR_conf, defaultdefDokSubiektZR_conf);
            }

            set
            {
                this.SetValue(nazwadefZRDokFR_conf, value, AttributeType.String);
            }
        }

        public DefinicjaDokumentu defZRDokFR
        {

            get
            {
                try
                {
                    DefZRDokFR = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defZRDokFR_conf];
                    return DefZRDokFR;
                }
                catch
                {
                    DefZRDokFR = null;
                    return DefZRDokFR;
                }
            }

            set
            {
                DefZRDokFR = value;
                defZRDokFR_conf = DefZRDokFR.Symbol;
            }
        }

        public object GetListdefZRDokFR()
        {
            return ListaZR();
        }

        #endregion

        #region cbDokFS: Faktura sprzedaży
        public static string nazwacbDokFS = nameof(cbDokFS);
        public static bool defaultcbDokFS = false;

        public bool cbDokFS
        {
            get
            {
                return this.GetValue(nazwacbDokFS, defaultcbDokFS);
            }

            set
            {
                this.SetValue(nazwacbDokFS, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defSPTDokFS_conf: Definicja dokumentu Faktura sprzedaży
        private DefinicjaDokumentu DefSPTDokFS;
        public static string nazwadefSPTDokFS_conf = nameof(defSPTDokFS_conf);

        public string defSPTDokFS_conf
        {
            get
            {
                // Falls back to the constant SPT, not to whatever defDokSubiektSPT_conf currently
                // holds.
                return this.GetValue(nazwadefSPTDokFS_conf, defaultdefDokSubiektSPT_conf);
            }

            set
            {
                this.SetValue(nazwadefSPTDokFS_conf, value, AttributeType.String);
            }
        }

        public DefinicjaDokumentu defSPTDokFS
        {

            get
            {
                try
                {
                    DefSPTDokFS = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defSPTDokFS_conf];
                    return DefSPTDokFS;
                }
                catch
                {
                    DefSPTDokFS = null;
                    return DefSPTDokFS;
                }
            }

            set
            {
                DefSPTDokFS = value;
                defSPTDokFS_conf = DefSPTDokFS.Symbol;
            }
        }

        public object GetListdefSPTDokFS()
        {
            return ListaSPT();
        }
        #endregion

        #region cbDokRZ: Rachunek zakupu
        public static string nazwacbDokRZ = nameof(cbDokRZ);
        public static bool defaultcbDokRZ = false;

        public bool cbDokRZ
        {
            get
            {
                return this.GetValue(nazwacbDokRZ, defaultcbDokRZ);
            }

            set
            {
                this.SetValue(nazwacbDokRZ, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defZRDokRZ_conf: Definicja dokumentu Rachunek zakupu
        private DefinicjaDokumentu DefZRDokRZ;
        public static string nazwadefZRDokRZ_conf = nameof(defZRDokRZ_conf);

        public string defZRDokRZ_conf
        {
            get
            {
                // Purchase receipts share the ZR fallback and are overwritten whenever
                // defDokSubiektZR is set.
                return this.GetValue(nazwadefZRDokRZ_conf, defaultdefDokSubiektZR_conf);
            }

            set
            {
                this.SetValue(nazwadefZRDokRZ_conf, value, AttributeType.String);
            }
        }

        public DefinicjaDokumentu defZRDokRZ
        {

            get
            {
                try
                {
                    DefZRDokRZ = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defZRDokRZ_conf];
                    return DefZRDokRZ;
                }
                catch
                {
                    DefZRDokRZ = null;
                    return DefZRDokRZ;
                }
            }

            set
            {
                DefZRDokRZ = value;
                defZRDokRZ_conf = DefZRDokRZ.Symbol;
            }
        }

        public object GetListdefZRDokRZ()
        {
            return ListaZR();
        }

        #endregion

        #region cbDokRS: Rachunek sprzedaży
        public static string nazwacbDokRS = nameof(cbDokRS);
        public static bool defaultcbDokRS = false;

        public bool cbDokRS
        {
            get
            {
                return this.GetValue(nazwacbDokRS, defaultcbDokRS);
            }

            set
            {
                this.SetValue(nazwacbDokRS, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defSPTDokRS_conf: Definicja dokumentu Rachunek sprzedaży
        private DefinicjaDokumentu DefSPTDokRS;
        public static string nazwadefSPTDokRS_conf = nameof(defSPTDokRS_conf);

        public string defSPTDokRS_conf
        {
            get
            {
                return this.GetValue(nazwadefSPTDokRS_conf, defaultdefDokSubiektSPT_conf);
            }

            set
            {
                this.SetValue(nazwadefSPTDokRS_conf, value, AttributeType.String);
            }
        }

        public DefinicjaDokumentu defSPTDokRS
        {

            get
            {
                try
                {
                    // Resolved anew on every read; if the definition with the stored symbol is
                    // removed, the next read returns null.
                    DefSPTDokRS = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defSPTDokRS_conf];
                    return DefSPTDokRS;
                }
                catch
                {
                    DefSPTDokRS = null;
                    return DefSPTDokRS;
                }
            }

            set
            {
                DefSPTDokRS = value;
                defSPTDokRS_conf = DefSPTDokRS.Symbol;
            }
        }

        public object GetListdefSPTDokRS()
        {
            return ListaSPT();
        }

        #endregion

        #region cbDokKFZ: Korekta faktury zakupu
        public static string nazwacbDokKFZ = nameof(cbDokKFZ);
        public static bool defaultcbDokKFZ = false;

        public bool cbDokKFZ
        {
            get
            {
                return this.GetValue(nazwacbDokKFZ, defaultcbDokKFZ);
            }

            set
            {
                this.SetValue(nazwacbDokKFZ, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defZRDokKFZ_conf: Definicja dokumentu Korekta faktury zakupu
        private DefinicjaDokumentu DefZRDokKFZ;
        public static string nazwadefZRDokKFZ_conf = nameof(defZRDokKFZ_conf);

        public string defZRDokKFZ_conf
        {
            get
            {
                // Purchase invoice corrections use the same purchase fallback and list as the
                // purchase invoices themselves.
                return this.GetValue(nazwadefZRDokKFZ_conf, defaultdefDokSubiektZR_conf);
            }

            set
            {
                this.SetValue(nazwadefZRDokKFZ_conf, value, AttributeType.String);
            }
        }

        public DefinicjaDokumentu defZRDokKFZ
        {

            get
            {
                try
                {
                    DefZRDokKFZ = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defZRDokKFZ_conf];
                    return DefZRDokKFZ;
                }
                catch
                {
                    DefZRDokKFZ = null;
                    return DefZRDokKFZ;
                }
            }

            set
            {
                DefZRDokKFZ = value;
                defZRDokKFZ_conf = DefZRDokKFZ.Symbol;
            }
        }

        public object GetListdefZRDokKFZ()
        {
            return ListaZR();
        }
        #endregion

        #region cbDokKFS: Korekta faktury sprzedaży
        public static string nazwacbDokKFS = nameof(cbDokKFS);
        public static bool defaultcbDokKFS = false;

        public bool cbDokKFS
        {
            get
            {
                return this.GetValue(nazwacbDokKFS, defaultcbDokKFS);
            }

            set
            {
                this.SetValue(nazwacbDokKFS, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defSPTDokKFS_conf: Definicja dokumentu Korekta faktury sprzedaży
        private DefinicjaDokumentu DefSPTDokKFS;
        public static string nazwadefSPTDokKFS_conf = nameof(defSPTDokKFS_conf);

        public string defSPTDokKFS_conf
        {
            get
            {
                // Sales invoice corrections fall back to SPT and are overwritten by the general
                // sales setter.
                return this.GetValue(nazwadefSPTDokKFS_conf, defaultdefDokSubiektSPT_conf);
            }

            set
            {
                this.SetValue(nazwadefSPTDokKFS_conf, value, AttributeType.String);
            }
        }

        public DefinicjaDokumentu defSPTDokKFS
        {

            get
            {
                try
                {
                    DefSPTDokKFS = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defSPTDokKFS_conf];
                    return DefSPTDokKFS;
                }
                catch
                {
                    DefSPTDokKFS = null;
                    return DefSPTDokKFS;
                }
            }

            set
            {
                DefSPTDokKFS = value;
                defSPTDokKFS_conf = DefSPTDokKFS.Symbol;
            }
        }

        public object GetListdefSPTDokKFS()
        {
            return ListaSPT();
        }
        #endregion

        #region cbDokKRZ: Korekta rachunek zakupu
        public static string nazwacbDokKRZ = nameof(cbDokKRZ);
        public static bool defaultcbDokKRZ = false;

        public bool cbDokKRZ
        {
            get
            {
                return this.GetValue(nazwacbDokKRZ, defaultcbDokKRZ);
            }

            set
            {
                this.SetValue(nazwacbDokKRZ, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defZRDokKRZ_conf: Definicja dokumentu Korekta rachunek zakupu
        private DefinicjaDokumentu DefZRDokKRZ;
        public static string nazwadefZRDokKRZ_conf = nameof(defZRDokKRZ_conf);

        public string defZRDokKRZ_conf
        {
            get
            {
                // Purchase receipt corrections are among the keys the general purchase setter
                // overwrites.
                return this.GetValue(nazwadefZRDokKRZ_conf, defaultdefDokSubiektZR_conf);
            }

            set
            {
                this.SetValue(nazwadefZRDokKRZ_conf, value, AttributeType.String);
            }
        }

        public DefinicjaDokumentu defZRDokKRZ
        {

            get
            {
                try
                {
                    DefZRDokKRZ = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defZRDokKRZ_conf];
                    return DefZRDokKRZ;
                }
                catch
                {
                    DefZRDokKRZ = null;
                    return DefZRDokKRZ;
                }
            }

            set
            {
                DefZRDokKRZ = value;
                defZRDokKRZ_conf = DefZRDokKRZ.Symbol;
            }
        }

        public object GetListdefZRDokKRZ()
        {
            return ListaZR();
        }

        #endregion

        #region cbDokKRS: Korekta rachunek sprzedaży
        public static string nazwacbDokKRS = nameof(cbDokKRS);
        public static bool defaultcbDokKRS = false;

        public bool cbDokKRS
        {
            get
            {
                return this.GetValue(nazwacbDokKRS, defaultcbDokKRS);
            }

            set
            {
                this.SetValue(nazwacbDokKRS, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defSPTDokKRS_conf: Definicja dokumentu Korekta rachunek sprzedaży
        private DefinicjaDokumentu DefSPTDokKRS;
        public static string nazwadefSPTDokKRS_conf = nameof(defSPTDokKRS_conf);
        public string defSPTDokKRS_conf
        {
            get
            {
                // Sales receipt corrections fall back to SPT and are overwritten by the general
                // sales setter.
                return this.GetValue(nazwadefSPTDokKRS_conf, defaultdefDokSubiektSPT_conf);
            }

            set
            {
                this.SetValue(nazwadefSPTDokKRS_conf, value, AttributeType.String);
            }
        }

        public DefinicjaDokumentu defSPTDokKRS
        {

            get
            {
                try
                {
                    DefSPTDokKRS = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defSPTDokKRS_conf];
                    return DefSPTDokKRS;
                }
                catch
                {
                    DefSPTDokKRS = null;
                    return DefSPTDokKRS;
                }
            }

            set
            {
                DefSPTDokKRS = value;
                defSPTDokKRS_conf = DefSPTDokKRS.Symbol;
            }
        }

        public object GetListdefSPTDokKRS()
        {
            return ListaSPT();
        }

        #endregion

        #region cbDokPA: Paragon
        public static string nazwacbDokPA = nameof(cbDokPA);
        public static bool defaultcbDokPA = false;

        public bool cbDokPA
        {
            get
            {
                return this.GetValue(nazwacbDokPA, defaultcbDokPA);
            }

            set
            {
                this.SetValue(nazwacbDokPA, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defSPTDokPA_conf: Definicja dokumentu Paragon
        private DefinicjaDokumentu DefSPTDokPA;
        public static string nazwadefSPTDokPA_conf = nameof(defSPTDokPA_conf);

        public string defSPTDokPA_conf
        {
            get
            {
                // Receipts (paragon) fall back to SPT and are the last key the general sales
                // setter writes.
                return this.GetValue(nazwadefSPTDokPA_conf, defaultdefDokSubiektSPT_conf);
            }

            set
            {
                this.SetValue(nazwadefSPTDokPA_conf, value, AttributeType.String);
            }
        }

        public DefinicjaDokumentu defSPTDokPA
        {

            get
            {
                try
                {
                    DefSPTDokPA = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defSPTDokPA_conf];
                    return DefSPTDokPA;
                }
                catch
                {
                    DefSPTDokPA = null;
                    return DefSPTDokPA;
                }
            }

            set
            {
                DefSPTDokPA = value;
                defSPTDokPA_conf = DefSPTDokPA.Symbol;
            }
        }

        public object GetListdefSPTDokPA()
        {
            return ListaSPT();
        }

        #endregion

        #region cbDokFM: Faktura VAT marża
        public static string nazwacbDokFM = nameof(cbDokFM);
        public static bool defaultcbDokFM = false;

        public bool cbDokFM
        {
            get
            {
                return this.GetValue(nazwacbDokFM, defaultcbDokFM);
            }

            set
            {
                this.SetValue(nazwacbDokFM, value, AttributeType.Boolean);
            }
        }
        #endregion

        #region defSPTDokFM_conf: Definicja dokumentu Faktura VAT marża
        private DefinicjaDokumentu DefSPTDokFM;
        public static string nazwadefSPTDokFM_conf = nameof(defSPTDokFM_conf);

        public string defSPTDokFM_conf
        {
            get
            {
                // Falls back to SPT, but because the general sales setter does not write this key,
                // this definition only changes when it is set directly.
                return this.GetValue(nazwadefSPTDokFM_conf, defaultdefDokSubiektSPT_conf);
            }

            set
            {
                this.SetValue(nazwadefSPTDokFM_conf, value, AttributeType.String);
            }
        }

        public DefinicjaDokumentu defSPTDokFM
        {

            get
            {
                try
                {
                    DefSPTDokFM = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defSPTDokFM_conf];
                    return DefSPTDokFM;
                }
                catch
                {
                    DefSPTDokFM = null;
                    return DefSPTDokFM;
                }
            }

            set
            {
                DefSPTDokFM = value;
                defSPTDokFM_conf = DefSPTDokFM.Symbol;
            }
        }

        public object GetListdefSPTDokFM()
        {
            return ListaSPT();
        }
        #endregion

        #endregion  Import dokumentu

        #region Przypisania kas
        /// <summary>
        /// Chooses manual or automatic assignment of cash registers; it defaults to Recznie when
        /// nothing is stored, and the value is stored as an integer.
        /// </summary>
        public SubiektEnumConfig.PrzypisaniaEwidencji PrzypisanieKas
        {
            get
            {
                return this.GetValue("optPrzypisanieKas", SubiektEnumConfig.PrzypisaniaEwidencji.Recznie);
            }

            set
            {
                // Any choice other than Automatycznie resets the matching mode to Brak. That
                // setter then clears DopasowanieKasCecha, so switching to Recznie clears both
                // dependent settings before this value is saved.
                if (value != SubiektEnumConfig.PrzypisaniaEwidencji.Automatycznie)
                {
                    DopasowanieKas = SubiektEnumConfig.DopasowaniaEwidencjiKas.Brak;
                }
                this.SetValue("optPrzypisanieKas", (int)value, AttributeType.Integer);
            }
        }

        /// <summary>
        /// Reads WgSymbolu when nothing is stored, even while PrzypisanieKas reads as its default
        /// Recznie; the pair only becomes consistent once PrzypisanieKas is set to something other
        /// than Automatycznie, which stores Brak here.
        /// </summary>
        public SubiektEnumConfig.DopasowaniaEwidencjiKas DopasowanieKas
        {
            get
            {
                return this.GetValue("optDopasowanieKas", SubiektEnumConfig.DopasowaniaEwidencjiKas.WgSymbolu);
            }

            set
            {
                // Any mode other than WgCechy empties the feature name, so a stale feature name
                // never survives a switch to a symbol-based or empty match.
                if (value != SubiektEnumConfig.DopasowaniaEwidencjiKas.WgCechy)
                {
                    DopasowanieKasCecha = "";
                }
                this.SetValue("optDopasowanieKas", (int)value, AttributeType.Integer);
            }
        }
        /// <summary>
        /// True unless assignment is Automatycznie, so the matching mode can be edited only for
        /// automatic assignment.
        /// </summary>
        public bool DopasowanieKasReadOnly()
        {
            return !(PrzypisanieKas == SubiektEnumConfig.PrzypisaniaEwidencji.Automatycznie);
        }

        /// <summary>
        /// Name of the feature (cecha) to match cash registers on; defaults to an empty string and
        /// is emptied by the DopasowanieKas setter.
        /// </summary>
        public string DopasowanieKasCecha
        {
            get
            {
                return this.GetValue("optDopasowanieKasCecha", "");
            }

            set
            {
                this.SetValue("optDopasowanieKasCecha", value, AttributeType.String);
            }
        }

        /// <summary>
        /// True unless the match mode is WgCechy, which ties the feature field to that one mode.
        /// </summary>
        public bool DopasowanieKasCechaReadOnly()
        {
            return !(DopasowanieKas == SubiektEnumConfig.DopasowaniaEwidencjiKas.WgCechy);
        }
        #endregion Przypisania kas

        #region Przypisania banku
        /// <summary>
        /// Bank counterpart of PrzypisanieKas: defaults to Recznie, is stored as an integer, and
        /// resets DopasowanieBank whenever it is not Automatycznie.
        /// </summary>
        public SubiektEnumConfig.PrzypisaniaEwidencji PrzypisanieBank
        {
            get
            {
                return this.GetValue("optPrzypisanieBank", SubiektEnumConfig.PrzypisaniaEwidencji.Recznie);
            }

            set
            {
                if (value != SubiektEnumConfig.PrzypisaniaEwidencji.Automatycznie)
                {
                    DopasowanieBank = SubiektEnumConfig.DopasowaniaEwidencjiBank.Brak;
                }
                this.SetValue("optPrzypisanieBank", (int)value, AttributeType.Integer);
            }
        }

        /// <summary>
        /// Defaults to WgNumeru when nothing is stored; any value other than WgCechy clears
        /// DopasowanieBankCecha before this value is saved.
        /// </summary>
        public SubiektEnumConfig.DopasowaniaEwidencjiBank DopasowanieBank
        {
            get
            {
                return this.GetValue("optDopasowanieBank", SubiektEnumConfig.DopasowaniaEwidencjiBank.WgNumeru);
            }

            set
            {
                if (value != SubiektEnumConfig.DopasowaniaEwidencjiBank.WgCechy)
                {
                    DopasowanieBankCecha = "";
                }
                this.SetValue("optDopasowanieBank", (int)value, AttributeType.Integer);
            }
        }

        /// <summary>
        /// Editable only when bank assignment is Automatycznie, the same rule as for cash
        /// registers.
        /// </summary>
        public bool DopasowanieBankReadOnly()
        {
            return !(PrzypisanieBank == SubiektEnumConfig.PrzypisaniaEwidencji.Automatycznie);
        }

        public string DopasowanieBankCecha
        {
            get
            {
                return this.GetValue("optDopasowanieBankCecha", "");
            }

            set
            {
                this.SetValue("optDopasowanieBankCecha", value, AttributeType.String);
            }
        }

        /// <summary>
        /// The bank feature name can be edited only while DopasowanieBank is WgCechy.
        /// </summary>
        public bool DopasowanieBankCechaReadOnly()
        {
            return !(DopasowanieBank == SubiektEnumConfig.DopasowaniaEwidencjiBank.WgCechy);
        }
        #endregion Przypisania banku

        #region Data ewidencji Subiekt

        /// <summary>
        /// Key DataEwidencjiSubiekt; the static default field is not used by the getter, which has
        /// its own text default.
        /// </summary>
        public static string nazwaDataEwidencjiSubiekt = nameof(DataEwidencjiSubiekt);
        public static SubiektEnumConfig.SubDataEwi defaultDataEwidencjiSubiekt = SubiektEnumConfig.SubDataEwi.Bieżąca;
        public SubiektEnumConfig.SubDataEwi DataEwidencjiSubiekt
        {
            get
            {
                // Stored as the member name, not as a number, and parsed with case ignored, so
                // "bieżąca" also reads as Bieżąca. Stored text that names no member makes
                // Enum.Parse throw ArgumentException out of this getter.
                return (SubiektEnumConfig.SubDataEwi)System.Enum.Parse(typeof(SubiektEnumConfig.SubDataEwi), this.GetValue(nazwaDataEwidencjiSubiekt, "Bieżąca"), true);
            }

            set
            {
                // Writes the member name from ToString, which the getter above parses back.
                this.SetValue(nazwaDataEwidencjiSubiekt, value.ToString(), AttributeType.String);
            }
        }
        #endregion

        #region Data operacji Subiekt
        public static string nazwaDataOperacjiSubiekt = nameof(DataOperacjiSubiekt);
        public static SubiektEnumConfig.SubDataEwi2 defaultDataOperacjiSubiekt = SubiektEnumConfig.SubDataEwi2.DataSprzedazy;
        /// <summary>
        /// Unlike DataEwidencjiSubiekt this enum is stored as an integer; the getter reads it with
        /// the integer form of DataSprzedazy as default and casts the result back to the enum.
        /// </summary>
        public SubiektEnumConfig.SubDataEwi2 DataOperacjiSubiekt
        {
            get
            {
                // An integer that matches no member is still cast without error and comes back as
                // an undefined enum value.
                return (SubiektEnumConfig.SubDataEwi2)this.GetValue(nazwaDataOperacjiSubiekt, (int)defaultDataOperacjiSubiekt);
            }

            set
            {
                this.SetValue(nazwaDataOperacjiSubiekt, (int)value, AttributeType.Integer);
            }
        }
        #endregion Data operacji Subiekt

        #region Data wpływu Subiekt
        public static string nazwaDataWplywuSubiekt = nameof(DataWplywuSubiekt);
        public static SubiektEnumConfig.SubDataEwi2 defaultDataWplywuSubiekt = SubiektEnumConfig.SubDataEwi2.DataWystawienia;

        /// <summary>
        /// Same integer storage as DataOperacjiSubiekt, with DataWystawienia as the default.
        /// </summary>
        public SubiektEnumConfig.SubDataEwi2 DataWplywuSubiekt
        {
            get
            {
                return (SubiektEnumConfig.SubDataEwi2)this.GetValue(nazwaDataWplywuSubiekt, (int)defaultDataWplywuSubiekt);
            }

            set
            {
                this.SetValue(nazwaDataWplywuSubiekt, (int)value, AttributeType.Integer);
            }
        }
        #endregion Data wpływu Subiekt

        #region Identyfikacja kontrahenta
        public SubiektEnumConfig.MetodyIdentyfikacjiKontrahent opcjaIdentyfikacjaKontrahenta
        {
            get
            {
                // The getter uses a string literal for the key while the setter uses
                // nazwaopcjaIdentyfikacjaKontrahenta; both are the same text, so renaming the
                // property would split them. Parsing ignores case and falls back to NipNazwa.
                return (SubiektEnumConfig.MetodyIdentyfikacjiKontrahent)System.Enum.Parse(typeof(SubiektEnumConfig.MetodyIdentyfikacjiKontrahent), this.GetValue("opcjaIdentyfikacjaKontrahenta", defaultopcjaIdentyfikacjaKontrahenta), true);
            }

            set
            {
                this.SetValue(nazwaopcjaIdentyfikacjaKontrahenta, value.ToString(), AttributeType.String);
            }
        }

        public static string nazwaopcjaIdentyfikacjaKontrahenta = nameof(opcjaIdentyfikacjaKontrahenta);
        /// <summary>
        /// Text default that must name a member of MetodyIdentyfikacjiKontrahent, or every read
        /// with nothing stored would throw from Enum.Parse.
        /// </summary>
        public static string defaultopcjaIdentyfikacjaKontrahenta = "NipNazwa";

        #endregion Identyfikacja kontrahenta

        #region Opcje tworzenia kontrahenta
        public SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta opcjaTworzeniaKoduKontrahenta
        {
            get
            {
                // Stored as a member name, read back by a case-insensitive parse, with PlikSubiekt
                // as the default text; as above, the getter's literal key matches the nameof key
                // the setter uses.
                return (SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta)System.Enum.Parse(typeof(SubiektEnumConfig.MetodaTworzeniaKoduKontrahenta), this.GetValue("opcjaTworzeniaKoduKontrahenta", defaultopcjaTworzeniaKoduKontrahenta), true);
            }

            set
            {
                this.SetValue(nazwaopcjaTworzeniaKoduKontrahenta, value.ToString(), AttributeType.String);
            }
        }

        public static string nazwaopcjaTworzeniaKoduKontrahenta = nameof(opcjaTworzeniaKoduKontrahenta);
        public static string defaultopcjaTworzeniaKoduKontrahenta = "PlikSubiekt";

        /// <summary>
        /// Boolean contractor-code option stored under its own property name and defaulting to
        /// true.
        /// </summary>
        public bool opcjaKodKontrahenta_conf
        {
            get
            {
                return this.GetValue(nazwaopcjaKodKontrahenta_conf, defaultopcjaKodKontrahenta_conf);
            }

            set
            {
                this.SetValue(nazwaopcjaKodKontrahenta_conf, value, AttributeType.Boolean);
            }
        }
        public static string nazwaopcjaKodKontrahenta_conf = nameof(opcjaKodKontrahenta_conf);
        public static bool defaultopcjaKodKontrahenta_conf = true;

        /// <summary>
        /// Stored under the key opcjaNIPKontrahenta_conf; true when nothing is stored.
        /// </summary>
        public bool opcjaNIPKontrahenta_conf
        {
            get
            {
                return this.GetValue(nazwaopcjaNIPKontrahenta_conf, defaultopcjaNIPKontrahenta_conf);
            }

            set
            {
                this.SetValue(nazwaopcjaNIPKontrahenta_conf, value, AttributeType.Boolean);
            }
        }
        public static string nazwaopcjaNIPKontrahenta_conf = nameof(opcjaNIPKontrahenta_conf);
        public static bool defaultopcjaNIPKontrahenta_conf = true;

        /// <summary>
        /// Boolean switch that goes with the text option opcjaSufixKodKontrahenta_conf below; it
        /// defaults to true.
        /// </summary>
        public bool opcjaboolSufixKodKontrahenta_conf
        {
            get
            {
                return this.GetValue(nazwaopcjaboolSufixKodKontrahenta_conf, defaultopcjaboolSufixKodKontrahenta_conf);
            }

            set
            {
                this.SetValue(nazwaopcjaboolSufixKodKontrahenta_conf, value, AttributeType.Boolean);
            }
        }
        public static string nazwaopcjaboolSufixKodKontrahenta_conf = nameof(opcjaboolSufixKodKontrahenta_conf);
        public static bool defaultopcjaboolSufixKodKontrahenta_conf = true;

        /// <summary>
        /// Free text with no checks; it reads as S until something else is stored, and an empty
        /// string can be stored and read back as it is.
        /// </summary>
        public string opcjaSufixKodKontrahenta_conf
        {
            get
            {
                return this.GetValue(nazwaopcjaSufixKodKontrahenta_conf, defaultopcjaSufixKodKontrahenta_conf);
            }

            set
            {
                this.SetValue(nazwaopcjaSufixKodKontrahenta_conf, value, AttributeType.String);
            }
        }
        public static string nazwaopcjaSufixKodKontrahenta_conf = nameof(opcjaSufixKodKontrahenta_conf);
        public static string defaultopcjaSufixKodKontrahenta_conf = "S";

        /// <summary>
        /// The only contractor search option here that defaults to false.
        /// </summary>
        public bool opcjaSzukajNazwaKontrahenta_conf
        {
            get
            {
                return this.GetValue(nazwaopcjaSzukajNazwaKontrahenta_conf, defaultopcjaSzukajNazwaKontrahenta_conf);
            }

            set
            {
                this.SetValue(nazwaopcjaSzukajNazwaKontrahenta_conf, value, AttributeType.Boolean);
            }
        }
        public static string nazwaopcjaSzukajNazwaKontrahenta_conf = nameof(opcjaSzukajNazwaKontrahenta_conf);
        public static bool defaultopcjaSzukajNazwaKontrahenta_conf = false;

        /// <summary>
        /// Stored under ZablokowaniKontrahenci; false until set.
        /// </summary>
        public bool ZablokowaniKontrahenci
        {
            get
            {
                return this.GetValue(nazwaZablokowaniKontrahenci, defaultZablokowaniKontrahenci);
            }

            set
            {
                this.SetValue(nazwaZablokowaniKontrahenci, value, AttributeType.Boolean);
            }
        }

        public static string nazwaZablokowaniKontrahenci = nameof(ZablokowaniKontrahenci);
        public static bool defaultZablokowaniKontrahenci = false;

        /// <summary>
        /// Stored under StandardNIPKontrahenci; false until set.
        /// </summary>
        public bool StandardNIPKontrahenci
        {
            get
            {
                return this.GetValue(nazwaStandardNIPKontrahenci, defaultStandardNIPKontrahenci);
            }

            set
            {
                this.SetValue(nazwaStandardNIPKontrahenci, value, AttributeType.Boolean);
            }
        }

        public static string nazwaStandardNIPKontrahenci = nameof(StandardNIPKontrahenci);
        public static bool defaultStandardNIPKontrahenci = false;
        #endregion




        #region Bajt
        /// <summary>
        /// Only the key and default for this option are declared here, with no property, so reading
        /// it requires the static GetValue with this key and a Session.
        /// </summary>
        public static string nazwacbCzyMapowacPlatnosc = "cbCzyMapowacPlatnosc";
        public static bool defaultcbCzyMapowacPlatnosc = false;


        public static string nazwacbZmienDomyslnaPlatnosc = "cbZmienDomyslnaPlatnosc";
        public static bool defaultcbZmienDomyslnaPlatnosc = false;

        /// <summary>
        /// Same key text as cbEwiPodczasImportu, so static reads with this name see the value that
        /// property stores.
        /// </summary>
        public static string nazwaWyborEwidencjiPrzyImporcie = nameof(cbEwiPodczasImportu);
        public static bool defaultWyborEwidencjiPrzyImporcie = false;

        public static string nazwaTerminWdniuPlatnosciGotowka = "cbTerminWdniuPlatnosciGotowka";
        public static bool defaultTerminWdniuPlatnosciGotowka = false;
        /// <summary>
        /// Boolean option stored under the key cbTerminWdniuPlatnosciGotowka with false as its
        /// default.
        /// </summary>
        public bool TerminWdniuPlatnosciGotowka
        {
            get
            {
                return this.GetValue(nazwaTerminWdniuPlatnosciGotowka, defaultTerminWdniuPlatnosciGotowka);
            }

            set
            {
                this.SetValue(nazwaTerminWdniuPlatnosciGotowka, value, AttributeType.Boolean);
            }
        }

        public static string nazwaSposobZaplatyPrzelew_conf = "SposobZaplatyPrzelew";
        /// <summary>
        /// The default payment methods are Guid constants from Soneta.Kasa.SposobZaplaty; no
        /// property here reads or writes these keys.
        /// </summary>
        public static Guid defaultSposobZaplatyPrzelew_conf = Soneta.Kasa.SposobZaplaty.Przelew;

        public static string nazwaSposobZaplatyGotowka_conf = "SposobZaplatyGotowka";
        public static Guid defaultSposobZaplatyGotowka_conf = Soneta.Kasa.SposobZaplaty.Gotówka;


        #endregion

        /// <summary>
        /// Instance shortcut that supplies the context's Session to the static writer, so every
        /// setter above commits immediately.
        /// </summary>
        private void SetValue<T>(string name, T value, AttributeType type)
        {
            SetValue(Session, name, value, type);
        }

        /// <summary>
        /// Instance shortcut to the static reader with the context's Session; the type of def fixes
        /// T and so the cast applied to the stored value.
        /// </summary>
        private T GetValue<T>(string name, T def)
        {
            return GetValue(Session, name, def);
        }

        #region Methods
        /// <summary>
        /// Name of the directory node and leaf that hold all these attributes; both the readers and
        /// the writers locate the leaf through these two names.
        /// </summary>
        private static string NodeConfigS = "SUBIEKT Import";
        private static string LeafConfigS = "Ustawienia";

        /// <summary>
        /// Writes one attribute, creating the directory and leaf first if they are missing. If the
        /// attribute exists, only its value is replaced and its stored type stays as it was.
        /// </summary>
        public static void SetValue<T>(Session session, string name, T value, AttributeType type)
        {
            // Logout(true) opens an editable transaction on the session; the using block disposes
            // it whether or not CommitUI was reached.
            using (ITransaction transaction = session.Logout(true))
            {
                var manager = new CfgManager(session);

                var rootNode = manager.Root;

                // The directory is looked up without recursion and added only when absent, so
                // repeated writes reuse a single SUBIEKT Import node.
                var node = rootNode.FindSubNode(NodeConfigS, false)
                    ?? rootNode.AddNode(NodeConfigS, CfgNodeType.Directory);

                // The leaf is found or created under that directory in the same way, so all keys
                // share one Ustawienia leaf.
                var leaf = node.FindSubNode(LeafConfigS, false)
                    ?? node.AddNode(LeafConfigS, CfgNodeType.Leaf);

                var attribute = leaf.FindAttribute(name, false);

                // A new attribute gets the type passed in; an existing one keeps its original type
                // even if the type passed in differs.
                if (attribute == null)
                    leaf.AddAttribute(name, type, value);
                else
                    attribute.Value = value;

                // The changes stay in the transaction until this commit; an exception before it
                // skips the commit and leaves the using block.
                transaction.CommitUI();
            }
        }
        /// <summary>
        /// Same as SetValue, except that an existing attribute of another type is replaced. For
        /// example, a key stored as String and written again as Integer is deleted and re-added as
        /// Integer with the new value.
        /// </summary>
        public static void SetValueWithType<T>(Session session, string name, T value, AttributeType type)
        {
            using (ITransaction transaction = session.Logout(true))
            {
                var manager = new CfgManager(session);

                var rootNode = manager.Root;

                var node = rootNode.FindSubNode(NodeConfigS, false)
                    ?? rootNode.AddNode(NodeConfigS, CfgNodeType.Directory);

                var leaf = node.FindSubNode(LeafConfigS, false)
                    ?? node.AddNode(LeafConfigS, CfgNodeType.Leaf);

                var attribute = leaf.FindAttribute(name, false);

                if (attribute == null)
                    leaf.AddAttribute(name, type, value);
                else
                {
                    // When the types match, the value is replaced in place as in SetValue.
                    if (attribute.Type != type)
                    {
                        // The old attribute is removed before a new one with the same name is
                        // added, so that one attribute of that name is left under the leaf.
                        attribute.Delete();
                        leaf.AddAttribute(name, type, value);
                    }
                    else
                    {
                        attribute.Value = value;
                    }
                }
                transaction.CommitUI();
            }
        }

        /// <summary>
        /// Walks directory, leaf, attribute and value, returning def at the first level that is
        /// missing; it opens no transaction.
        /// </summary>
        public static T GetValue<T>(Session session, string name, T def)
        {
            var manager = new CfgManager(session);

            var rootNode = manager.Root;

            // A missing directory means nothing has ever been saved, so every setting reads as its
            // default until its first write.
            var node = rootNode.FindSubNode(NodeConfigS, false);

            if (node == null)
                return def;

            var leaf = node.FindSubNode(LeafConfigS, false);
            if (leaf == null)
                return def;

            var attribute = leaf.FindAttribute(name, false);
            if (attribute == null)
                return def;

            // An attribute that exists but holds null also reads as the default.
            if (attribute.Value == null)
                return def;

            // The stored value is cast directly to T, so the stored type must cast to the type of
            // def; for example, a Boolean setting read with a string default would throw
            // InvalidCastException.
            return (T)attribute.Value;
        }
        #endregion
    }
}
