/*
 * Persists the advanced definition rows as JSON in the login's storage provider and converts them
 * to and from live DocAdvancedDef objects. Loading reads the text at sciezkaDoPlikuUstawien and
 * deserializes a list of this flat type. It then resolves each stored code or symbol against the
 * configured document types and the definitions in CoreModule. Saving reduces each row to strings,
 * serializes the list and writes it to the storage context named "Wszyscy operatorzy". Only codes
 * and symbols are stored, so a definition that can no longer be resolved loads back as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Soneta.Business;
using Soneta.Core;
using Soneta.Tools;
using PriveTec.ImportSubiekt._config.model;

namespace PriveTec.ImportSubiekt._config.Ewidencja.Zaawansowane
{
    /// <summary>
    /// String-only form of a row; the DataMember names fix the JSON keys. DefinicjaDokC holds a
    /// document type code such as FS, and the other three hold definition symbols.
    /// </summary>
    [DataContract]
    public class DocAdvancedDef2
    {
        [DataMember(Name = "DefinicjaDokC")]
        public string DefinicjaDokC { get; set; }
        [DataMember(Name = "DefinicjaPL")]
        public string DefinicjaPL { get; set; }
        [DataMember(Name = "DefinicjaUE")]
        public string DefinicjaUE { get; set; }
        [DataMember(Name = "DefinicjaOT")]
        public string DefinicjaOT { get; set; }

        /// <summary>
        /// Single storage path shared by PobierzJSON and ZapiszJSON.
        /// </summary>
        static string sciezkaDoPlikuUstawien = "ustawieniaPRIDAREX/DefinicjeZaawansowaneJSON";

        /// <summary>
        /// Missing or unreadable storage gives an empty string, which deserializes to an empty
        /// list.
        /// </summary>
        static List<DocAdvancedDef2> PobierzdefinicjeZaaw(Session session)
        {
            string json = PobierzJSON(session);
            return DeserializerJSON(json);
        }

        public static List<DocAdvancedDef> PobierzdefinicjeZaawConfig(Session session, List<ConfigDefinicjeDok> DefinicjeDok)
        {
            List<DocAdvancedDef2> lista = PobierzdefinicjeZaaw(session);
            return castToDocAdvancedDef(lista, session, DefinicjeDok);
        }

        /// <summary>
        /// Returns "Zapisano" when ZapiszJSON succeeded and "Błąd zapisu" when it reported failure.
        /// </summary>
        public static string ZapiszGrupyConfig(List<DocAdvancedDef> list, Session session)
        {
            string response = "";

            string json = SerializeJSON(castToDocAdvancedDef2(list));
            bool response_save = ZapiszJSON(session, json);
            if(response_save)
            {
                response = "Zapisano";
            }
            else
            {
                response = "Błąd zapisu";
            }

            return response;
        }

        /// <summary>
        /// DefinicjeDok must be the configured document types. DefinicjaDokC is matched against
        /// their TypDokumentu codes, the first match is taken, and no match leaves the row's type
        /// null.
        /// </summary>
        static List<DocAdvancedDef> castToDocAdvancedDef(List<DocAdvancedDef2> zapisane, Session session, List<ConfigDefinicjeDok> DefinicjeDok)
        {
            var module = CoreModule.GetInstance(session);
            List<DocAdvancedDef> listResult = new List<DocAdvancedDef>();
            foreach (DocAdvancedDef2 zapis in zapisane)
            {
                ConfigDefinicjeDok defDoc = DefinicjeDok.Where(p => p.TypDokumentu == zapis.DefinicjaDokC).FirstOrDefault();
                DefinicjaDokumentu defPL = null;
                DefinicjaDokumentu defUE = null;
                DefinicjaDokumentu defOT = null;
                // Empty symbols are skipped, and a lookup that throws is swallowed, so an
                // unresolved symbol leaves that definition null. Example: a record with
                // DefinicjaPL "X" and an empty DefinicjaUE gets defPL from WgSymbolu["X"] if that
                // resolves, and defUE stays null.
                if (!string.IsNullOrEmpty(zapis.DefinicjaPL))
                {
                    try
                    {
                        defPL = module.DefDokumentow.WgSymbolu[zapis.DefinicjaPL];
                    }
                    catch
                    {

                    }
                }
                if (!string.IsNullOrEmpty(zapis.DefinicjaUE))
                {
                    try
                    {
                        defUE = module.DefDokumentow.WgSymbolu[zapis.DefinicjaUE];
                    }
                    catch
                    {

                    }
                }
                if (!string.IsNullOrEmpty(zapis.DefinicjaOT))
                {
                    try
                    {
                        defOT = module.DefDokumentow.WgSymbolu[zapis.DefinicjaOT];
                    }
                    catch
                    {

                    }
                }

                // Built with null settings to avoid re-entering UstawieniaConfigEnova; each
                // initializer assignment goes through a setter and so calls session.InvokeChanged.
                listResult.Add(new DocAdvancedDef(session, null)
                {
                    DefinicjaDokC = defDoc,
                    DefinicjaPL = defPL,
                    DefinicjaUE = defUE,
                    DefinicjaOT = defOT
                });
            }
            return listResult;
        }
        /// <summary>
        /// Reverses castToDocAdvancedDef. Null or unreadable definitions become empty strings,
        /// which loading treats as absent, while a missing document type is written as null.
        /// </summary>
        static List<DocAdvancedDef2> castToDocAdvancedDef2(List<DocAdvancedDef> list)
        {
            List<DocAdvancedDef2> retlists = new List<DocAdvancedDef2>();
            foreach (DocAdvancedDef item in list)
            {
                string pl = "";
                string ue = "";
                string ot = "";
                if (item.DefinicjaPL != null)
                {
                    try
                    {
                        pl = item.DefinicjaPL.Symbol;
                    }
                    catch { }
                }
                if (item.DefinicjaUE != null)
                {
                    try
                    {
                        ue = item.DefinicjaUE.Symbol;
                    }
                    catch { }
                }
                if (item.DefinicjaOT != null)
                {
                    try
                    {
                        ot = item.DefinicjaOT.Symbol;
                    }
                    catch { }
                }
                retlists.Add(new DocAdvancedDef2()
                {
                    DefinicjaDokC = item.DefinicjaDokC?.TypDokumentu,
                    DefinicjaPL = pl,
                    DefinicjaUE = ue,
                    DefinicjaOT = ot
                });
            }            
            return retlists;
        }

        /// <summary>
        /// Null or empty input gives an empty list. Otherwise the text is encoded as UTF-16 bytes
        /// for the serializer, and malformed JSON throws out of this method uncaught.
        /// </summary>
        static List<DocAdvancedDef2> DeserializerJSON(String JSON)
        {
            List<DocAdvancedDef2> lista = new List<DocAdvancedDef2>();

            if (String.IsNullOrEmpty(JSON)) return lista;
            else
            {
                using (MemoryStream memoryStream = new MemoryStream(Encoding.Unicode.GetBytes(JSON)))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<DocAdvancedDef2>));
                    lista = (List<DocAdvancedDef2>)ser.ReadObject(memoryStream);
                }
                return lista;
            }
        }

        static string SerializeJSON(List<DocAdvancedDef2> lista)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<DocAdvancedDef2>));
            MemoryStream memoryStream = new MemoryStream();
            ser.WriteObject(memoryStream, lista);
            // WriteObject leaves the stream at its end, so it is rewound first; without this
            // ReadToEnd would return an empty string.
            memoryStream.Position = 0;
            StreamReader r = new StreamReader(memoryStream);
            string json = r.ReadToEnd();
            r.Close();
            memoryStream.Close();

            return json;
        }

        static string PobierzJSON(Session session)
        {
            string JSON = "";

            // Any failure, such as no stored entry at the path, is swallowed and leaves JSON
            // empty.
            try
            {
                IStorageProvider storage = session.Login.StorageProvider;
                Stream streamR = storage.GetStreamReader(sciezkaDoPlikuUstawien);
                using (StreamReader reader = new StreamReader(streamR))
                {
                    JSON = reader.ReadToEnd();
                }
            }
            catch
            {
                ;
            }

            return JSON;
        }

        /// <summary>
        /// Writes to the first context named "Wszyscy operatorzy"; if there is none, context stays
        /// null and is passed as null. Any exception makes the method return false.
        /// </summary>
        static bool ZapiszJSON(Session session, string JSON)
        {
            try
            {
                IStorageProvider storage = session.Login.StorageProvider;
                IEnumerable<IStorageContext> contexts = storage.GetContexts(false);
                IStorageContext context = null;
                foreach (IStorageContext con in contexts)
                {
                    if (con.Name == "Wszyscy operatorzy")
                    {
                        context = con;
                        break;
                    }
                }
                Stream streamW = storage.GetStreamWriter(sciezkaDoPlikuUstawien, context);
                // Disposing the writer flushes the text and closes the underlying stream.
                using (StreamWriter writer = new StreamWriter(streamW))
                {
                    writer.Write(JSON);
                }
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }
    }
}
