using System;
using PriveTec.ImportSubiekt._dodatek.model.Tools;

namespace PriveTec.ImportSubiekt._dodatek.model.subiekt
{
    /// <summary>
    /// The header of a KP, KW, BP or BW document: 1 type, 2 number, 3 number extension, 4 full
    /// number, 5 contractor code, 6 contractor short name, 7 issue date (yyyyMMddHHmmss), 8 amount,
    /// 9 description, 10 bank name or cash-desk code, 11 account number ("12 1020 3456 7890") or
    /// cash-desk name, 12 currency. Lines glued behind the header are not read.
    /// </summary>
    public class DokKasBankSub
    {
        public String TypDokumentu;
        public String NumerDokumentu;
        public String PelnyNumerDokumentu;
        public String KodIdentyfikacyjnyKontrahenta;
        public String DataWystawieniaDokumentu;
        public String WartoscDokumentuKasowego;
        public String Opis;
        public String NazwaBanku_KodKasy;
        public String NumerRach_NazwaKasy;

        public DokKasBankSub(String row)
        {
            string[] csvRow = Utils.Split(row, new char[] { ',' });
            if (csvRow.Length >= 12)
            {
                TypDokumentu = Utils.UsunCudzyslowy(csvRow[0]);
                NumerDokumentu = Utils.UsunCudzyslowy(csvRow[1]);
                PelnyNumerDokumentu = Utils.UsunCudzyslowy(csvRow[3]);
                KodIdentyfikacyjnyKontrahenta = Utils.UsunCudzyslowy(csvRow[4]);
                DataWystawieniaDokumentu = Utils.UsunCudzyslowy(csvRow[6]);
                WartoscDokumentuKasowego = Utils.UsunCudzyslowy(csvRow[7]);
                Opis = Utils.UsunCudzyslowy(csvRow[8]);
                NazwaBanku_KodKasy = Utils.UsunCudzyslowy(csvRow[9]);
                NumerRach_NazwaKasy = Utils.UsunCudzyslowy(csvRow[10]);
            }
        }
    }
}
