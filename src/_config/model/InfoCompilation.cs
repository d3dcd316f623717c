using System;
using System.IO;
using System.Reflection;

namespace PriveTec.ImportSubiekt._config.model
{
    public class InfoCompilation
    {
        public string Aktualizacja { get { return PobierzDateKompilacji(); } }
        public string Copyright { get { return PobierzCopyright(); } }

        private string PobierzDateKompilacji()
        {
            DateTime d = new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime;
            // Pads the year to four digits and the month and day to two, so month 3 becomes 03.
            return "Aktualizacja: " + d.Year.ToString("0000") + "-" + d.Month.ToString("00") + "-" + d.Day.ToString("00");
        }

        private string PobierzCopyright()
        {
            return "created by PRIDAREX Copyright Ⓒ 2018";
        }
    }
}
