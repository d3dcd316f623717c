using Soneta.Types;

namespace PriveTec.ImportSubiekt._licence
{
    /// <summary>
    /// Values passed as a set to Login.CheckAddinLicence; they have to match the licence issued for
    /// this add-on.
    /// </summary>
    public class LicenceParams
    {
        // Firma, dla której dodatek został zakodowany
        public static readonly string Company = "PRIDAREX";

        // Nazwa dodatku bez rozszerzenia DLL
        public static readonly string DllName = "enova365.ImportSubiekt";

        // Data obowiązywania licencji. Wynosi zwykle 1.01 bieżącego roku.
        public static readonly Date Date = new Soneta.Types.Date(2018, 01, 1);

        // Klucz publiczny dodatku (PUBLIC_KEY_PLACEHOLDER)
        public static readonly byte[] PublicKey = { };
    }
}
