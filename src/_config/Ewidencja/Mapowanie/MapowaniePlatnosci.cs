/*
 * Keeps the list of payment mappings, each pairing a name with an enova payment method, and stores
 * it as JSON in the login's storage provider. MapowaniePlatnosci is the editable row that the
 * configuration page shows. Its setters flag the session as changed, and committing it saves the
 * whole list held in the context through _confRALDALIA_1.ZapiszDoJsonStatic. MapowaniePlatnosci2
 * is the serialized form and keeps the payment method only as its Guid text. Loading reads the
 * JSON, deserializes it and resolves each Guid back through KasaModule; saving runs the reverse
 * path and writes under the storage context named "Wszyscy operatorzy".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Soneta.Kasa;
using Soneta.Business;
using Soneta.Tools;


namespace PriveTec.ImportSubiekt._config.Ewidencja.Mapowanie
{
    /// <summary>
    /// Row object for one mapping. It keeps the session passed in so that each setter can call
    /// InvokeChanged on it.
    /// </summary>
    public class MapowaniePlatnosci : ISessionable, Soneta.Business.UI.ICommittable
    {
        private Session session;

        private SposobZaplaty _sposobZaplaty;
        private string _nazwa = "";


        public MapowaniePlatnosci(Session session)
		{
            this.session = session;
        }

        /// <summary>
        /// Saves the whole list rather than this row alone, because ZapiszDoJsonStatic reads the
        /// list from the context. Only the exact text "Zapisano" from
        /// MapowaniePlatnosci2.ZapiszGrupyConfig gives null. Any other text, such as "Błąd zapisu",
        /// is handed back to the caller as is.
        /// </summary>
        public object OnCommitting(Context cx)
        {
            string wynikzapisu = _confRALDALIA_1.ZapiszDoJsonStatic(cx);
            if (wynikzapisu == "Zapisano")
            {
                return null;
            }
            else
            {
                return wynikzapisu;
            }

        }
        public object OnCommitted(Context cx)
        {
            return null;
        }


        public Session Session
		{
			get
			{
				return session;
			}
		}

        public string Nazwa
		{
			get
			{
                return _nazwa;
            }
            set
			{
                _nazwa = value;
				// InvokeChanged runs after every assignment, even when the new value equals the
				// old one.
				session.InvokeChanged();
			}
		}
        public SposobZaplaty SposobZaplaty
        {
			get
			{
                return _sposobZaplaty;
            }
            set
			{
                _sposobZaplaty = value;
                session.InvokeChanged();
            }
        }
       


    }

    /// <summary>
    /// Serialized form of a mapping, read and written with DataContractJsonSerializer. Only the two
    /// DataMember properties reach the JSON.
    /// </summary>
    [DataContract]
    public class MapowaniePlatnosci2
    {
        /// <summary>
        /// The same path is used for reading and writing, so both directions always refer to one
        /// stored entry.
        /// </summary>
        private static string sciezkaDoPlikuUstawien = "ustawieniaPRIDAREX/MapowaniePlatnosciJSON";
        private SposobZaplaty _SposobZaplaty;


        [DataMember(Name = "Nazwa")]
        public string Nazwa { get; set; }
        /// <summary>
        /// Holds the payment method's Guid as text, or null when no payment method is set.
        /// </summary>
        [DataMember(Name = "SposobZaplaty")]
        public string SposobZaplatyS { get; set; }

        /// <summary>
        /// Not serialized. Setting it keeps SposobZaplatyS in step, but setting SposobZaplatyS does
        /// not fill this field. After deserialization this property is therefore null, and callers
        /// resolve the Guid themselves, as castToMapowaniePlatnosci does.
        /// </summary>
        public SposobZaplaty SposobZaplaty
        {
            get
            {
                return _SposobZaplaty;
            }
            set
            {
                _SposobZaplaty = value;
                SposobZaplatyS = _SposobZaplaty != null ? _SposobZaplaty.Guid.ToString() : null;
            }
        }


        #region pobranie danych do starego ustawien

        /// <summary>
        /// Returns an empty list when nothing can be read, because PobierzJSON then gives an empty
        /// string and DeserializerJSON maps that to an empty list.
        /// </summary>
        public static List<MapowaniePlatnosci2> PobierzGrupy(Session session)
        {
            string json = PobierzJSON(session);
            return DeserializerJSON(json);

        }

        /// <summary>
        /// Pobieranie z Configów
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static List<MapowaniePlatnosci> PobierzGrupyConfig(Session session)
        {
            // Turns the raw entries into editable rows bound to this session, resolving each
            // payment method by its Guid.
            List<MapowaniePlatnosci2> zapisane = PobierzGrupy(session);
            return castToMapowaniePlatnosci(zapisane, session);
        }

        /// <summary>
        /// Returns "Zapisano" when ZapiszJSON reports success and "Błąd zapisu" when it reports
        /// failure. MapowaniePlatnosci.OnCommitting compares against the first text exactly.
        /// </summary>
        public static string ZapiszGrupyConfig(List<MapowaniePlatnosci> list, Session session)
        {
            string wynik = "";
            string jsonString = SerializeJSON(castToMapowaniePlatnosci2(list));
            bool czyzrobione = ZapiszJSON(session, jsonString);

            if (czyzrobione)
            {
                wynik = "Zapisano";
            }
            else
            {
                wynik = "Błąd zapisu";

            }
            return wynik;

        }

        /// <summary>
        /// Cast listy MapowaniePlatnosci2 do MapowaniePlatnosci - do użytku zewnętrzenego
        /// </summary>
        /// <param name="zapisane"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        private static List<MapowaniePlatnosci> castToMapowaniePlatnosci(List<MapowaniePlatnosci2> zapisane, Session session)
        {
            List<MapowaniePlatnosci> lista = new List<MapowaniePlatnosci>();

            foreach (MapowaniePlatnosci2 item in zapisane)
            {
                SposobZaplaty zapl = null;

                // An empty or missing Guid leaves the payment method null. If parsing the Guid or
                // the lookup throws, the empty catch swallows the error and the row is still added
                // with a null payment method rather than dropped.
                if (!string.IsNullOrEmpty(item.SposobZaplatyS))
                {
                    try
                    {
                        Guid szG = new Guid(item.SposobZaplatyS);

                        zapl = KasaModule.GetInstance(session).SposobyZaplaty[szG];
                    }
                    catch { }

                }

                // Each stored entry yields one row, in stored order, so names are kept even when
                // their payment method could not be resolved.
                lista.Add(new MapowaniePlatnosci(session)
                {
                    Nazwa = item.Nazwa,
                    SposobZaplaty = zapl
                });
            }

            return lista;

        }

        /// <summary>
        /// Cast listy MapowaniePlatnosci do MapowaniePlatnosci2 - do użytku zewnętrzenego
        /// </summary>
        private static List<MapowaniePlatnosci2> castToMapowaniePlatnosci2(List<MapowaniePlatnosci> list)
        {
            List<MapowaniePlatnosci2> lista = new List<MapowaniePlatnosci2>();


            foreach (MapowaniePlatnosci item in list)
            {
                // Assigning through the SposobZaplaty setter fills SposobZaplatyS with the Guid
                // text, and that text is what gets serialized.
                lista.Add(new MapowaniePlatnosci2()
                {
                    Nazwa = item.Nazwa,
                    SposobZaplaty = item.SposobZaplaty
                });
            }

            return lista;
        }

        private static List<MapowaniePlatnosci2> DeserializerJSON(string JSON)
        {
            List<MapowaniePlatnosci2> lista = new List<MapowaniePlatnosci2>();
            // Null or empty input gives an empty list instead of a deserializer error.
            if (string.IsNullOrEmpty(JSON))
                return lista;

            // The text is turned into UTF-16 bytes. DataContractJsonSerializer accepts UTF-8 or
            // UTF-16 input, so these bytes read back correctly.
            using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(JSON)))
            {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(List<MapowaniePlatnosci2>));
                lista = (List<MapowaniePlatnosci2>)jsonSerializer.ReadObject(stream);
                
            }
            return lista;
        }

        private static string SerializeJSON(List<MapowaniePlatnosci2> lista)
        {
            DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(List<MapowaniePlatnosci2>));


            MemoryStream stream = new MemoryStream();
            json.WriteObject(stream, lista);
            // WriteObject leaves the position at the end of the stream. Resetting it to zero lets
            // the reader return the whole JSON instead of an empty string.
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            string jsonString = sr.ReadToEnd();


            sr.Close();
            stream.Close();
            return jsonString;
        }



        /// <summary>
        /// Pobranie Json z ustawień grup
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private static string PobierzJSON(Session session)
        {
            string ustawienia = "";

            try
            {
                // Any exception during the read is swallowed, and the empty string is returned
                // instead.
                IStorageProvider sp = session.Login.StorageProvider;
                Stream s = sp.GetStreamReader(sciezkaDoPlikuUstawien);
                using (StreamReader sr = new StreamReader(s))
                {
                    ustawienia = sr.ReadToEnd();
                }

            }
            catch
            {

            }
            return ustawienia;

        }

        /// <summary>
        /// Zapis Json z ustawień grup
        /// </summary>
        /// <param name="session"></param>
        /// <param name="JSON"></param>
        /// <returns></returns>
        private static bool ZapiszJSON(Session session, string JSON)
        {
            try
            {
                IStorageProvider sp = session.Login.StorageProvider;
                // Finds the target storage context by its display name. If no context matches,
                // wszyscyOperatorzy stays null, and null is what GetStreamWriter receives.
                IEnumerable<IStorageContext> contx = sp.GetContexts(false);


                IStorageContext wszyscyOperatorzy = null;
                foreach (IStorageContext context in contx)
                {
                    if (context.Name == "Wszyscy operatorzy")
                    {
                        wszyscyOperatorzy = context;
                        break;
                    }
                }

                Stream s = sp.GetStreamWriter(sciezkaDoPlikuUstawien, wszyscyOperatorzy);
                using (StreamWriter jWriter = new StreamWriter(s))
                {
                    // Disposing the writer flushes the JSON and closes the underlying stream.
                    jWriter.Write(JSON);
                }
            }
            catch (Exception)
            {
                // A failure in the lookup or the write is reported only as false, and the
                // exception itself is dropped.
                return false;
            }
            return true;
        }



        #endregion pobranie danych do starego ustawien

        



    }






}
