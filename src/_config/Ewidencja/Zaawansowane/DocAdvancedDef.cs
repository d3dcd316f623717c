/*
 * Holds one advanced mapping row in the import settings: a configured source document type
 * (DefinicjaDokC) paired with three document definitions, DefinicjaPL, DefinicjaUE and
 * DefinicjaOT. Each setter stores its value and calls session.InvokeChanged. The GetList methods
 * supply the selectable values, and the three definition lists are filtered by the sales or
 * purchase category of the chosen document type. DocAdvancedDef2 builds rows from stored JSON with
 * a null settings object, which GetListDefinicjaDokC creates on first use. On commit the row hands
 * saving to _confZaawansowaneDef.ZapiszDoJsonStatic and turns its status string into the commit
 * result.
 */
using System.Collections;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using PriveTec.ImportSubiekt._config.model;

namespace PriveTec.ImportSubiekt._config.Ewidencja.Zaawansowane
{
    public class DocAdvancedDef : ISessionable, ICommittable
    {
        Session session;
        /// <summary>
        /// Supplies the document-type choices; it is null when the row came from the two-argument
        /// constructor with null, and is then created lazily.
        /// </summary>
        UstawieniaConfigEnova ustawieniaE;
        /// <summary>
        /// Selected source document type; its KatDokumentu decides which definitions the three
        /// lists offer.
        /// </summary>
        ConfigDefinicjeDok definicjaDokC;
        DefinicjaDokumentu _definicjaPL;
        DefinicjaDokumentu _definicjaUE;
        DefinicjaDokumentu _definicjaOT;

        /// <summary>
        /// Only the exact status "Zapisano" counts as success and gives null; any other string from
        /// ZapiszDoJsonStatic is passed back as the commit result.
        /// </summary>
        public object OnCommitting(Context cx)
        {
            string result = _confZaawansowaneDef.ZapiszDoJsonStatic(cx);
            if (result == "Zapisano")
            {
                return null;
            }
            else
            {
                return result;
            }
        }
        public object OnCommitted(Context cx)
        {
            return null;
        }

        /// <summary>
        /// Builds a full UstawieniaConfigEnova, which reads every setting and loads the stored
        /// advanced rows as well.
        /// </summary>
        public DocAdvancedDef(Session Session)
        {
            session = Session;
            ustawieniaE = new UstawieniaConfigEnova(Session);
        }

        /// <summary>
        /// Accepts an existing settings object or null; DocAdvancedDef2 passes null so that loading
        /// settings, whose constructor itself builds these rows, does not re-enter this path.
        /// </summary>
        public DocAdvancedDef(Session Session, UstawieniaConfigEnova ust)
        {
            session = Session;
            ustawieniaE = ust;
        }

        public Session Session { get { return session; } }

        public ConfigDefinicjeDok DefinicjaDokC
        {
            get
            {
                return definicjaDokC;
            }
            set
            {
                definicjaDokC = value;
                // Notifies the session of the change; the three definition lists depend on this
                // value through ListaDefCombo.
                session.InvokeChanged();
            }
        }

        /// <summary>
        /// Returns the configured document types as an ArrayList, creating the settings on demand
        /// when the row was built without them.
        /// </summary>
        public object GetListDefinicjaDokC()
        {
            ArrayList list = new ArrayList();
            if (ustawieniaE == null)
            {
                ustawieniaE = new UstawieniaConfigEnova(session);
            }
            foreach (ConfigDefinicjeDok d in ustawieniaE.DefinicjeDok)
            {
                list.Add(d);
            }
            return list;
        }

        public DefinicjaDokumentu DefinicjaPL
        {
            get
            {
                return _definicjaPL;
            }
            set
            {
                _definicjaPL = value;
                session.InvokeChanged();
            }
        }

        public DefinicjaDokumentu DefinicjaUE
        {
            get
            {
                return _definicjaUE;
            }
            set
            {
                _definicjaUE = value;
                session.InvokeChanged();
            }
        }

        public DefinicjaDokumentu DefinicjaOT
        {
            get
            {
                return _definicjaOT;
            }
            set
            {
                _definicjaOT = value;
                session.InvokeChanged();
            }
        }
        /// <summary>
        /// Matches definitions whose Typ is either the sales or the purchase register; the two
        /// equalities are OR-ed and then AND-ed onto the view's existing condition.
        /// </summary>
        private object ListaSPTZR()
        {
            var coreModule = CoreModule.GetInstance(Session);
            var view = coreModule.DefDokumentow.CreateView();
            view.Condition &= new FieldCondition.Equal("Typ", TypDokumentu.SprzedażEwidencja) |
                              new FieldCondition.Equal("Typ", TypDokumentu.ZakupEwidencja);
            return view;
        }

        private object ListaSPT()
        {
            var coreModule = CoreModule.GetInstance(Session);
            var view = coreModule.DefDokumentow.CreateView();
            view.Condition &= new FieldCondition.Equal("Typ", TypDokumentu.SprzedażEwidencja);
            return view;
        }

        private object ListaZR()
        {
            var coreModule = CoreModule.GetInstance(Session);
            var view = coreModule.DefDokumentow.CreateView();
            view.Condition &= new FieldCondition.Equal("Typ", TypDokumentu.ZakupEwidencja);
            return view;
        }

        /// <summary>
        /// Picks the filter from the selected document type: with none selected it offers both
        /// categories, with a SprzedażEwidencja type only sales, and with any other category only
        /// purchase. Example: choosing FS, whose KatDokumentu is SprzedażEwidencja, limits the
        /// lists to ListaSPT.
        /// </summary>
        private object ListaDefCombo()
        {
            if (definicjaDokC == null)
            {
                return ListaSPTZR();
            }
            else
            {
                if (definicjaDokC.KatDokumentu == TypDokumentu.SprzedażEwidencja)
                {
                    return ListaSPT();
                }
                else
                {
                    return ListaZR();
                }
            }
        }

        /// <summary>
        /// All three definition lists share one filter, so PL, UE and OT offer the same choices.
        /// </summary>
        public object GetListDefinicjaPL()
        {
            return ListaDefCombo();
        }

        public object GetListDefinicjaUE()
        {
            return ListaDefCombo();
        }

        public object GetListDefinicjaOT()
        {
            return ListaDefCombo();
        }
    }
}
