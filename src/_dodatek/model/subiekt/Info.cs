using System;
using PriveTec.ImportSubiekt._dodatek.model.Tools;

namespace PriveTec.ImportSubiekt._dodatek.model.subiekt
{
    /// <summary>
    /// The [INFO] record: field 1 is the format version, field 2 the purpose, field 3 the code page
    /// of the file (1250, 852, 850). An "[INFO]" line glued in front only joins the first field.
    /// </summary>
    public class Info
    {
        public String StronaKodowaZapisu = "";

        public Info(String row)
        {
            string[] csvRow = Utils.Split(row, new char[] { ',' });
            if (csvRow.Length > 2)
                StronaKodowaZapisu = Utils.UsunCudzyslowy(csvRow[2]);
        }
    }
}
