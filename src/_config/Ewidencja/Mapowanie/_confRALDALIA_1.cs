/*
 * Backs a configuration page that lists payment mappings and holds the default transfer and cash
 * payment methods. The mapping list lives in the context as an ArrayListImpSubiekt. InitContext
 * loads it once from MapowaniePlatnosci2, CreateView shows it, the Default action appends a new
 * row, and Delete removes the focused row and saves at once. Saving copies the rows into new
 * MapowaniePlatnosci objects and hands them to MapowaniePlatnosci2.ZapiszGrupyConfig;
 * MapowaniePlatnosci.OnCommitting uses the same static path. The default payment methods are
 * stored as Guids through _confRALDALIA and cached as SposobZaplaty objects in two fields.
 */
using System;
using System.Web;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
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

namespace PriveTec.ImportSubiekt._config.Ewidencja.Mapowanie
{
    /// <summary>
    /// Configuration page for payment-method mappings and the default transfer and cash payment
    /// methods. Simple settings are read and written through _confRALDALIA.
    /// </summary>
    public class _confRALDALIA_1 : ContextBase
    {
        public enum StanZapisu
        {
            DoZapisu, Koniec
        }
        /// <summary>
        /// Caches for the resolved default payment methods. Null means not resolved yet, so the
        /// getters look the method up again on the next read.
        /// </summary>
        private  SposobZaplaty _SposobZaplatyPrzelew;
        private  SposobZaplaty _SposobZaplatyGotowka;


        /// <summary>
        /// Informacje o programie
        /// </summary>
        public InfoCompilation info { get; set; }

        public static string defaultdefDokSubiektZR_conf = "ZR";

        public static string defaultdefDokSubiektSPT_conf = "SPT";

       
        #region konstruktor

        /// <summary>
        /// The licence check runs every time this page object is constructed.
        /// </summary>
        public _confRALDALIA_1(Context context)
			: base(context)
		{
            this.info = new InfoCompilation();
            LicenceAddons.CheckLicence(context);
        }
        #endregion konstruktor

        #region logotyp

        public NamedStream Logo
        {
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = "enova365.ImportSubiekt.Resources.logo3.png";
                // Copies the embedded PNG into memory. A missing resource gives null rather than
                // an error.
                using (Stream stream = assembly.GetManifestResourceStream(resourceName)){
                    if (stream == null) 
                        return null;
                    byte[] buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                    return new Soneta.Business.NamedStream(resourceName, buffer);
                }


                }
        }

        #endregion logotyp


        /// <summary>
        /// Built once by CreateViewInfo and then reused, so the event handlers are attached only
        /// once for this page object.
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
		/// <summary>
		/// Creates the view lazily and wires its InitContext, CreateView and Action events. NewRows
		/// declares MapowaniePlatnosci as the row type offered for new rows.
		/// </summary>
		private ViewInfo CreateViewInfo()
		{
            if (cacheViewInfo == null)
            {
                cacheViewInfo = new ViewInfo();
                cacheViewInfo.InitContext += new ContextEventHandler(ViewInfo_InitContext);
                cacheViewInfo.CreateView += new CreateViewEventHandler(ViewInfo_CreateView);

                cacheViewInfo.Action += new EventHandler<ActionEventArgs>(ViewInfo_Action);

                cacheViewInfo.NewRows = new NewRowAttribute[] {
                    new NewRowAttribute("MapowaniePlatnosci", typeof(MapowaniePlatnosci)) };
            }
            return cacheViewInfo;
        }

		/// <summary>
		/// Loads saved mappings only when the context has no list yet. Edits already in the context
		/// therefore survive a repeated initialisation.
		/// </summary>
		private void ViewInfo_InitContext(object sender, ContextEventArgs args)
		{
            if (getlistfromcx(args.Context) == null)
                args.Context.Set(newlist(args.Context.Session));
        }
		/// <summary>
		/// The grid gets an array copy of the context list, not the list itself.
		/// </summary>
		private void ViewInfo_CreateView(object sender, CreateViewEventArgs args)
		{
            ArrayListImpSubiekt ImpList = getlistfromcx(args.Context);
            args.DataSource = ImpList.ToArray();
        }
		private void ViewInfo_Action(object sender, ActionEventArgs args)
		{
            ArrayListImpSubiekt ImpList = getlistfromcx(args.Context);

            // Delete removes the focused row, puts the list back into the context and saves
            // straight away. The order matters because ZapiszDoJsonStatic reads the list from the
            // context.
            if (args.Action == ActionEventArgs.Actions.Delete)
            {
                ImpList.Remove((MapowaniePlatnosci)args.FocusedData);
                args.Context.Set(ImpList);
                ZapiszXML();
            }
            else if (args.Action == ActionEventArgs.Actions.Default)
            {
                // A new row starts with the name "?" and no payment method. Adding a row does not
                // save; the list is written when a row commits or when a delete runs.
                MapowaniePlatnosci item = new MapowaniePlatnosci(args.Context.Session) { Nazwa="?" };
                ImpList.Add(item);
                args.FocusedData = item;
            }
        }
        /// <summary>
        /// Returns null when the context holds no list yet, which is the case ViewInfo_InitContext
        /// checks for.
        /// </summary>
        private ArrayListImpSubiekt getlistfromcx(Context cx)
        {
            if (cx.Contains(typeof(ArrayListImpSubiekt)))
            {
                return (ArrayListImpSubiekt)cx[typeof(ArrayListImpSubiekt)];
            }
            return null;
        }

       
        /// <summary>
        /// Pobranie generycznie listy z zapisanymi informacjami
        /// </summary>
        /// <returns></returns>
        private ArrayListImpSubiekt newlist(Session session)
        {

            ArrayListImpSubiekt lista = new ArrayListImpSubiekt();
            // The try below covers only the copying step. An exception while copying keeps the
            // rows added so far and returns them.
            List<MapowaniePlatnosci> zapisane = MapowaniePlatnosci2.PobierzGrupyConfig(Session);

            try
            {
                foreach (MapowaniePlatnosci item in zapisane)
                    lista.Add(item);
            }
            catch
            {

            }
            return lista;
        }

        /// <summary>
        /// Zapis do JSON PRZESTARZALE!
        /// </summary>
        private void ZapiszListeDoJsonOLD(ArrayListImpSubiekt lista)
        {
            List<MapowaniePlatnosci> lg = new List<MapowaniePlatnosci>();
            foreach (MapowaniePlatnosci item in lista)
            {

                lg.Add(new MapowaniePlatnosci(Session)
                {
                    Nazwa = item.Nazwa,
                    SposobZaplaty = item.SposobZaplaty
                });

            }
            MapowaniePlatnosci2.ZapiszGrupyConfig(lg, Session);
        }


        /// <summary>
        /// Saves the list currently in this page's context and discards the result text.
        /// </summary>
        public void ZapiszXML()
        {
            ZapiszDoJsonStatic(base.Context);
        }

        /// <summary>
        /// Because it is static, MapowaniePlatnosci.OnCommitting also calls it with the commit
        /// context. It returns the text produced by ZapiszGrupyConfig.
        /// </summary>
        public static string ZapiszDoJsonStatic(Context cx)
        {
            // If the context holds some other type, "as" gives null and the save fails inside
            // ZapiszListeDoJson.
            ArrayListImpSubiekt lista = getlistfromcxStatic(cx) as ArrayListImpSubiekt;
            return ZapiszListeDoJson(cx.Session, lista);
        }

        /// <summary>
        /// Zapis do JSON
        /// </summary>
        private static string ZapiszListeDoJson(Session session, ArrayListImpSubiekt lista)
        {
            // Copies each row into a fresh MapowaniePlatnosci bound to the given session, so only
            // the name and the payment method reach the save.
            List<MapowaniePlatnosci> lg = new List<MapowaniePlatnosci>();
            foreach (MapowaniePlatnosci item in lista)
            {

                lg.Add(new MapowaniePlatnosci(session)
                {
                    Nazwa = item.Nazwa,
                    SposobZaplaty = item.SposobZaplaty
                });

            }
            return MapowaniePlatnosci2.ZapiszGrupyConfig(lg, session);
        }

        /// <summary>
        /// Expects a value under the ArrayListImpSubiekt key, since GetType is called on it
        /// directly. Only an object whose exact type is ArrayList is copied into a new
        /// ArrayListImpSubiekt; that copy is not stored back into the context. Any other value is
        /// cast from the context again.
        /// </summary>
        public static object getlistfromcxStatic(Context cx)
        {
            object lista = cx[typeof(ArrayListImpSubiekt)];
            Type typ = lista.GetType();

            if (typ == typeof(ArrayList))
            {
                ArrayListImpSubiekt item = new ArrayListImpSubiekt();

                foreach (object a in (ArrayList)lista)
                {
                    item.Add(a);
                }


                return item;
            }
            else
            {
                return (ArrayListImpSubiekt)cx[typeof(ArrayListImpSubiekt)];
            }

        }

        #region Configi - zapisz!

        #region mapuj platności
        /// <summary>
        /// Czy mapować rodzaj płatności
        /// </summary>
        public bool cbCzyMapowacPlatnosc
        {
            get
            {

                // The flag is read through _confRALDALIA by its setting name, with its own
                // default, and is not cached in this object.
                return _confRALDALIA.GetValue<bool>(Session, _confRALDALIA.nazwacbCzyMapowacPlatnosc, _confRALDALIA.defaultcbCzyMapowacPlatnosc);
            }
            set
            {
                _confRALDALIA.SetValue(Session, _confRALDALIA.nazwacbCzyMapowacPlatnosc, value, AttributeType._boolean);
            }

        }
        #endregion mapuj płatności

        #region Domyślna płatność
        /// <summary>
        /// Zmienia domyślną płatność
        /// </summary>
        public bool cbZmienDomyslnaPlatnosc
        {
            get
            {

                return _confRALDALIA.GetValue<bool>(Session, _confRALDALIA.nazwacbZmienDomyslnaPlatnosc,
                    _confRALDALIA.defaultcbZmienDomyslnaPlatnosc);
            }
            set
            {
                _confRALDALIA.SetValue(Session, _confRALDALIA.nazwacbZmienDomyslnaPlatnosc, value, AttributeType._boolean);
                // Switching the override off resets both default payment methods to the default
                // Guids. Because these assignments go through the setters, they also write those
                // Guids back to the stored settings.
                if (!value)
                {
                    SposobZaplatyPrzelew = KasaModule.GetInstance(Session).SposobyZaplaty[_confRALDALIA.defaultSposobZaplatyPrzelew_conf];
                    SposobZaplatyGotowka = KasaModule.GetInstance(Session).SposobyZaplaty[_confRALDALIA.defaultSposobZaplatyGotowka_conf];
                }
            }

        }
        /// <summary>
        /// Worked out on every read from the stored flag, so it follows the flag without caching.
        /// </summary>
        public bool ReadOnlyDomyslnaPlatn
        {
            get
            {
                return !cbZmienDomyslnaPlatnosc;
            }
        }

        /// <summary>
        /// Stored Guid of the transfer payment method. When nothing is stored, it falls back to
        /// defaultSposobZaplatyPrzelew_conf.
        /// </summary>
        public System.Guid _cSposobZaplatyPrzelew
        {
            get
            {

                return _confRALDALIA.GetValue<Guid>(Session, _confRALDALIA.nazwaSposobZaplatyPrzelew_conf,
                    _confRALDALIA.defaultSposobZaplatyPrzelew_conf);
            }
            set
            {
                _confRALDALIA.SetValue(Session, _confRALDALIA.nazwaSposobZaplatyPrzelew_conf, value, AttributeType._guid);
            }

        }

        public System.Guid _cSposobZaplatyGotowka
        {
            get
            {

                return _confRALDALIA.GetValue<Guid>(Session, _confRALDALIA.nazwaSposobZaplatyGotowka_conf,
                    _confRALDALIA.defaultSposobZaplatyGotowka_conf);
            }
            set
            {
                _confRALDALIA.SetValue(Session, _confRALDALIA.nazwaSposobZaplatyGotowka_conf, value, AttributeType._guid);
            }

        }


        /// <summary>
        /// Mapowanie domyślnego sposobu zapłaty
        /// </summary>
        public  SposobZaplaty SposobZaplatyPrzelew
        {
            get
            {
                // Resolved once from the stored Guid and then cached. If the lookup throws, the
                // field stays null, and the next read tries again.
                if (_SposobZaplatyPrzelew == null)
                {
                    try
                    {
                        _SposobZaplatyPrzelew = KasaModule.GetInstance(Session).SposobyZaplaty[_cSposobZaplatyPrzelew];

                    }
                    catch
                    {
                        _SposobZaplatyPrzelew = null;

                    }
                }
                
               
                return _SposobZaplatyPrzelew;
            }
            set
            {
                _SposobZaplatyPrzelew = value;
                // Assigning null clears only the cache and keeps the stored Guid. For example,
                // after SposobZaplatyPrzelew = null, the next read resolves the stored method
                // again.
                if (_SposobZaplatyPrzelew != null)
                {
                    _cSposobZaplatyPrzelew = _SposobZaplatyPrzelew.Guid;

                }
            }

        }

        /// <summary>
        /// Follows the same caching and write-through rules as SposobZaplatyPrzelew, using the cash
        /// Guid.
        /// </summary>
        public SposobZaplaty SposobZaplatyGotowka
        {
            get
            {
                if (_SposobZaplatyGotowka == null)
                {
                    try
                    {
                        _SposobZaplatyGotowka = KasaModule.GetInstance(Session).SposobyZaplaty[_cSposobZaplatyGotowka];

                    }
                    catch
                    {
                        _SposobZaplatyGotowka = null;

                    }
                }                

                
                return _SposobZaplatyGotowka;
            }
            set
            {
                _SposobZaplatyGotowka = value;
                if (_SposobZaplatyGotowka != null)
                {
                    _cSposobZaplatyGotowka = _SposobZaplatyGotowka.Guid;

                }
            }

        }


        #endregion Domyślna płatność
        #endregion Configi - zapisz!



    }


}
