using System;

namespace PriveTec.ImportSubiekt._dodatek.model.subiekt
{
    /// <summary>
    /// Contractor data taken from a document header, for FactoryKontrahent.CreateOne.
    /// </summary>
    public class KonSub
    {
        public String KodIdentyfikacyjnyKontrahenta;
        public String NazwaPelnaKontrahenta;
        public String NIPKontrahenta;
        public String KodPanstwaKontrahenta;
        public String MiastoKontrahenta;
        public String KodPocztowyKontrahenta;
    }
}
