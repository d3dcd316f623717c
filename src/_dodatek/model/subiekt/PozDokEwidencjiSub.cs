using System;
using PriveTec.ImportSubiekt._dodatek.model.Tools;

namespace PriveTec.ImportSubiekt._dodatek.model.subiekt
{
    /// <summary>
    /// One line of a document's VAT table: 1 rate symbol ("23", "zw", "npo"), 2 rate in percent,
    /// 3 net value, 4 VAT amount, 5 gross value.
    /// </summary>
    public class PozDokEwidencjiSub
    {
        public String VatTekst;
        public String WartoscNetto;
        public String KwotaVat;
        public String WartoscBrutto;

        public PozDokEwidencjiSub(String row)
        {
            string[] csvRow = Utils.Split(row, new char[] { ',' });
            if (csvRow.Length >= 5)
            {
                VatTekst = Utils.UsunCudzyslowy(csvRow[0]);
                WartoscNetto = Utils.UsunCudzyslowy(csvRow[2]);
                KwotaVat = Utils.UsunCudzyslowy(csvRow[3]);
                WartoscBrutto = Utils.UsunCudzyslowy(csvRow[4]);
            }
        }
    }
}
