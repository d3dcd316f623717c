using System;
using PriveTec.ImportSubiekt._dodatek.model.Tools;

namespace PriveTec.ImportSubiekt._dodatek.model.subiekt
{
    /// <summary>
    /// One item line of a document: 1 line number, 2 item type ("2" is a service), 3 item code,
    /// 4-6 discount flags, 7 discount percent, 8 unit, 9 quantity in that unit, 10 quantity in the
    /// stock unit, 11 stock price, 12 net price, 13 gross price, 14 VAT rate in percent, 15 net
    /// value, 16 VAT value, 17 gross value.
    /// </summary>
    public class PozDokEwidencjiSubDoSub
    {
        public String TypTowaru;
        public String KodIdentyfikacyjny;
        public String JednostkaMiary;
        public String JIloscJednostka;
        public String CenaNetto;
        public String CenaBrutto;
        public String StawkaVatProcent;
        public String WartoscNetto;
        public String WartoscVAT;
        public String WartoscBrutto;

        public PozDokEwidencjiSubDoSub(String row)
        {
            string[] csvRow = Utils.Split(row, new char[] { ',' });
            if (csvRow.Length >= 17)
            {
                TypTowaru = Utils.UsunCudzyslowy(csvRow[1]);
                KodIdentyfikacyjny = Utils.UsunCudzyslowy(csvRow[2]);
                JednostkaMiary = Utils.UsunCudzyslowy(csvRow[7]);
                JIloscJednostka = Utils.UsunCudzyslowy(csvRow[8]);
                CenaNetto = Utils.UsunCudzyslowy(csvRow[11]);
                CenaBrutto = Utils.UsunCudzyslowy(csvRow[12]);
                StawkaVatProcent = Utils.UsunCudzyslowy(csvRow[13]);
                WartoscNetto = Utils.UsunCudzyslowy(csvRow[14]);
                WartoscVAT = Utils.UsunCudzyslowy(csvRow[15]);
                WartoscBrutto = Utils.UsunCudzyslowy(csvRow[16]);
            }
        }
    }
}
