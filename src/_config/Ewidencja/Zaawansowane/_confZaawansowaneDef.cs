/*
 * Backs a configuration page for advanced document definitions, kept in the context as an
 * ArrayListImpSubiektDefDok of DocAdvancedDef rows. When the view initialises, the list is loaded
 * once from UstawieniaConfigEnova.DefinicjeDokZaaw. It is then shown as an array, extended by the
 * Default action, and shrunk by Delete, which saves at once. Saving copies the four definition
 * fields of each row into new DocAdvancedDef objects and passes them to
 * DocAdvancedDef2.ZapiszGrupyConfig. The static save and list retrieval need only a Context, so
 * they can run without a page instance.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Collections;

using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Config;
using Soneta.Tools;
using Soneta.Types;
using Soneta.Core;

using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kasa;

using PriveTec.ImportSubiekt._licence;
using PriveTec.ImportSubiekt._config.model;

namespace PriveTec.ImportSubiekt._config.Ewidencja.Zaawansowane
{
    public class _confZaawansowaneDef : ContextBase
	{
        public enum StanZapisu
        {
            DoZapisu, Koniec
        }

        /// <summary>
        /// obiekt ustawien enova
        /// </summary>
        public UstawieniaConfigEnova ustawieniaEnova { get; set; }

        /// <summary>
        /// ustawieniaEnova is created here from the context's session. It must exist before newlist
        /// runs, because newlist reads DefinicjeDokZaaw from it.
        /// </summary>
        public _confZaawansowaneDef(Context context)
			: base(context)
		{
            this.info = new InfoCompilation();
            LicenceAddons.CheckLicence(context);
            this.ustawieniaEnova = new UstawieniaConfigEnova(context.Session);

        }

        /// <summary>
            /// Informacje o programie
            /// </summary>
        public InfoCompilation info { get; set; }

           /// <summary>
           /// Created once by CreateViewInfo and then reused, so the three handlers are wired only
           /// once per page object.
           /// </summary>
           private ViewInfo cacheViewInfo = null;

        private StanZapisu stanZ = StanZapisu.DoZapisu;

        public ViewInfo CustomList
		{
			get
			{
				return CreateViewInfo();
			}
		}
		private ViewInfo CreateViewInfo()
		{
            if (cacheViewInfo == null)
            {
                cacheViewInfo = new ViewInfo();
                cacheViewInfo.InitContext += new ContextEventHandler(ViewInfo_InitContext);
                cacheViewInfo.CreateView += new CreateViewEventHandler(ViewInfo_CreateView);

                cacheViewInfo.Action += new EventHandler<ActionEventArgs>(ViewInfo_Action);

                // New rows offered by the grid are of type DocAdvancedDef.
                cacheViewInfo.NewRows = new NewRowAttribute[] {
                    new NewRowAttribute("Definicja Zaawansowana", typeof(DocAdvancedDef)) };
            }
            return cacheViewInfo;
        }

		/// <summary>
		/// Loads the list only when the context has none, so unsaved edits already there are kept.
		/// </summary>
		private void ViewInfo_InitContext(object sender, ContextEventArgs args)
		{
            if (getlistfromcx(args.Context) == null)
                args.Context.Set(newlist(args.Context.Session));
        }
		private void ViewInfo_CreateView(object sender, CreateViewEventArgs args)
		{
            ArrayListImpSubiektDefDok ImpList = getlistfromcx(args.Context);
            // The grid gets an array copy of the context list.
            args.DataSource = ImpList.ToArray();
        }
		private void ViewInfo_Action(object sender, ActionEventArgs args)
		{
            ArrayListImpSubiektDefDok ImpList = getlistfromcx(args.Context);

            if (args.Action == ActionEventArgs.Actions.Delete)
            {
                ImpList.Remove((DocAdvancedDef)args.FocusedData);
                // The list is set back into the context before saving, because ZapiszDoJsonStatic
                // reads it from there and not from ImpList.
                args.Context.Set(ImpList);
                ZapiszXML();
            }
            else if (args.Action == ActionEventArgs.Actions.Default)
            {
                // A new row starts blank and is written only by a later save, such as the one a
                // delete triggers.
                DocAdvancedDef item = new DocAdvancedDef(args.Context.Session);
                ImpList.Add(item);
                args.FocusedData = item;
            }
        }
        /// <summary>
        /// Returns null when no list is in the context yet, which ViewInfo_InitContext relies on.
        /// </summary>
        private ArrayListImpSubiektDefDok getlistfromcx(Context cx)
        {
            if (cx.Contains(typeof(ArrayListImpSubiektDefDok)))
            {
                return (ArrayListImpSubiektDefDok)cx[typeof(ArrayListImpSubiektDefDok)];
            }
            return null;
        }

         
        /// <summary>
        /// Pobranie generycznie listy z zapisanymi informacjami
        /// </summary>
        /// <returns></returns>
        private ArrayListImpSubiektDefDok newlist(Session session)
        {

            ArrayListImpSubiektDefDok lista = new ArrayListImpSubiektDefDok();
            // DefinicjeDokZaaw is read before the try, so only errors during copying are
            // swallowed. Rows copied before such an error are still returned.
            List<DocAdvancedDef> zapisane = ustawieniaEnova.DefinicjeDokZaaw;
           try
            {
                
                foreach (DocAdvancedDef item in zapisane)    {
                    lista.Add(item);
                }

              
            }
            catch {

            }
            return lista;
        }
         
        /// <summary>
        /// Zapis do JSON PRZESTARZALE!
        /// </summary>
        private void ZapiszListeDoJsonOLD(ArrayListImpSubiektDefDok lista)
        {
            List<DocAdvancedDef> lg = new List<DocAdvancedDef>();

            foreach (DocAdvancedDef item in lista)
            {

                lg.Add(new DocAdvancedDef(base.Session)
                {
                    DefinicjaDokC = item.DefinicjaDokC,
                    DefinicjaPL = item.DefinicjaPL,
                    DefinicjaUE = item.DefinicjaUE,
                    DefinicjaOT = item.DefinicjaOT                    
                });

            }
            DocAdvancedDef2.ZapiszGrupyConfig(lg, base.Session);
        }


        /// <summary>
        /// Saves the list currently in this page's context and discards the result text.
        /// </summary>
        public void ZapiszXML()
        {
            ZapiszDoJsonStatic(base.Context);
        }

        /// <summary>
        /// Returns the text from DocAdvancedDef2.ZapiszGrupyConfig unchanged.
        /// </summary>
        public static string ZapiszDoJsonStatic(Context cx)
        {
            // The result of getlistfromcxStatic is cast with "as". Any other stored type gives
            // null here, and the foreach in ZapiszListeDoJson then fails.
            ArrayListImpSubiektDefDok lista = getlistfromcxStatic(cx) as ArrayListImpSubiektDefDok;
             return ZapiszListeDoJson(cx.Session, lista);
        }

        /// <summary>
        /// Zapis do JSON
        /// </summary>
        private static string ZapiszListeDoJson(Session session, ArrayListImpSubiektDefDok lista)
        {
            // Only DefinicjaDokC, DefinicjaPL, DefinicjaUE and DefinicjaOT are copied into the
            // fresh rows. Any other state of a row does not reach the save.
            List<DocAdvancedDef> lg = new List<DocAdvancedDef>();

            foreach (DocAdvancedDef item in lista)
            {
                lg.Add(new DocAdvancedDef(session)
                {
                    DefinicjaDokC = item.DefinicjaDokC,
                    DefinicjaPL = item.DefinicjaPL,
                    DefinicjaUE = item.DefinicjaUE,
                    DefinicjaOT = item.DefinicjaOT
                });

            }
            return DocAdvancedDef2.ZapiszGrupyConfig(lg, session);
        }

        /// <summary>
        /// Expects a value under the key, since GetType is called on it directly. A value whose
        /// exact type is ArrayList is copied into a new typed list, which is not put back into the
        /// context; any other value is cast from the context again.
        /// </summary>
        public static object getlistfromcxStatic(Context cx)
        {
            object lista = cx[typeof(ArrayListImpSubiektDefDok)];
            Type typ = lista.GetType();

            if (typ == typeof(ArrayList))
            {
                ArrayListImpSubiektDefDok item = new ArrayListImpSubiektDefDok();

                foreach (object a in (ArrayList)lista)
                {
                    item.Add(a);
                }


                return item;
            }
            else
            {
                return (ArrayListImpSubiektDefDok)cx[typeof(ArrayListImpSubiektDefDok)];
            }

        }

  
    }


}
