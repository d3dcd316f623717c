/*
 * Wraps the platform's add-in licence check with the fixed values from LicenceParams; the static
 * flag can turn the check off.
 */
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Licence;

namespace PriveTec.ImportSubiekt._licence
{
    public class LicenceAddons
    {
        private static bool licencjonowanie = true;

        public static void CheckLicence(Login login)
        {
            if (licencjonowanie)
            {
                login.CheckAddinLicence(LicenceParams.Company, LicenceParams.DllName, LicenceParams.PublicKey, LicenceParams.Date, true);
            }
        }

        /// <summary>
        /// Context overload that uses the context's Login.
        /// </summary>
        public static void CheckLicence(Context cx)
        {
            CheckLicence(cx.Login);

        }
    }
}
