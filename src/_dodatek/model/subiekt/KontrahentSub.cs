using System;
using PriveTec.ImportSubiekt._dodatek.model.Tools;
using Soneta.CRM;

namespace PriveTec.ImportSubiekt._dodatek.model.subiekt
{
    /// <summary>
    /// One KONTRAHENCI record of 30 fields: 1 type, 2 code, 3 short name, 4 full name, 5 city,
    /// 6 postal code, 7 street and number, 8 NIP, 9 REGON, 10 phone, 11 fax, 12 telex, 13 e-mail,
    /// 14 www, 15 contact person, 16-17 analytics, 18-25 user fields, 26 bank name, 27 account
    /// number, 28 country, 29 EU country prefix, 30 EU flag.
    /// </summary>
    public class KontrahentSub
    {
        public String Kod;
        public String NazwaSkrocona;
        public String NazwaPelna;
        public String Miasto;
        public String KodPocztowy;
        public String Ulica;
        public String NIPKontrahenta;
        public String Telefon;
        public String Faks;
        public String PanstwoKontrahenta;
        public String PrefiksPanstwaUEKontrahenta;
        public Kontrahent KontrahentEnova;

        public KontrahentSub()
        {

        }
        public KontrahentSub(String row)
        {
            string[] csvRow = Utils.Split(row, new char[] { ',' });
            if (csvRow.Length >= 29)
            {
                Kod = Utils.UsunCudzyslowy(csvRow[1]);
                NazwaSkrocona = Utils.UsunCudzyslowy(csvRow[2]);
                NazwaPelna = Utils.UsunCudzyslowy(csvRow[3]);
                Miasto = Utils.UsunCudzyslowy(csvRow[4]);
                KodPocztowy = Utils.UsunCudzyslowy(csvRow[5]);
                Ulica = Utils.UsunCudzyslowy(csvRow[6]);
                NIPKontrahenta = Utils.UsunCudzyslowy(csvRow[7]);
                Telefon = Utils.UsunCudzyslowy(csvRow[9]);
                Faks = Utils.UsunCudzyslowy(csvRow[10]);
                PanstwoKontrahenta = Utils.UsunCudzyslowy(csvRow[27]);
                PrefiksPanstwaUEKontrahenta = Utils.UsunCudzyslowy(csvRow[28]);
            }
        }
    }
}
