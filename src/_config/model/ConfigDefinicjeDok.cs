/*
 * Describes one importable document type: its code, description, configured definition symbol, use
 * flag, whether that symbol resolved, and its sales or purchase category.
 */
using Soneta.Core;

namespace PriveTec.ImportSubiekt._config.model
{
    public class ConfigDefinicjeDok
    {
        public string TypDokumentu { get; set; }
        public string OpisDokumentu { get; set; }
        public string SymbolDefinicji { get; set; }
        public bool CzyUzywac { get; set; }
        public bool CzyDefinicjaIsnieje { get; set; }
        public TypDokumentu KatDokumentu { get; set; }

        /// <summary>
        /// Gives the code alone when there is no description, otherwise code and description, e.g.
        /// "FS - Faktura Sprzedaży".
        /// </summary>
        public override string ToString()
        {
            if(string.IsNullOrEmpty(OpisDokumentu))
            {
                return TypDokumentu;
            }
            else
            {
                return TypDokumentu + " - " + OpisDokumentu; 
            }
        }
    }
}
