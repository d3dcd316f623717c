/*
 * Holds a document type, its definition symbol and an optional variable name, which the
 * two-argument constructor leaves null.
 */
namespace PriveTec.ImportSubiekt._dodatek.model.enova
{
    public class TypyDokDef
    {
        public string TypDokumentu { get; set; }
        public string DefDokSymbol { get; set; }
        public string NazwaZmiennejEnova { get; set; }

        public TypyDokDef(string typ, string symbol)
        {
            
            TypDokumentu = typ;
            DefDokSymbol = symbol;
        }
        public TypyDokDef(string typ, string symbol, string zmiennaNazwa)
        {

            TypDokumentu = typ;
            DefDokSymbol = symbol;
            NazwaZmiennejEnova = zmiennaNazwa;
        }
    }
}
