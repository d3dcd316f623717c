// Stand-in for the ERP host API (Soneta.CRM): contractors and their addresses.
using System;
using System.Linq;
using Soneta.Business;

namespace Soneta.CRM
{
    public class CRMModule
    {
        readonly Session session;

        CRMModule(Session session)
        {
            this.session = session;
        }

        public static CRMModule GetInstance(Session session) => new CRMModule(session);
        public Kontrahenci Kontrahenci => new Kontrahenci(session);
    }

    public class Kontrahent : Row
    {
        public static readonly Guid INCYDENTALNY = new Guid("00000000-0001-0001-0001-000000000000");
        string kod;

        /// <summary>
        /// Unique: a code another contractor holds throws; a "?" becomes the lowest number that
        /// makes the code free. A contractor added without a code gets one.
        /// </summary>
        public string Kod
        {
            get => kod;
            set
            {
                if (Session != null)
                {
                    var zajete = CRMModule.GetInstance(Session).Kontrahenci.Where(k => k != this).Select(k => k.Kod).ToHashSet();
                    if (value.Contains('?'))
                    {
                        int numer = 1;
                        while (zajete.Contains(value.Replace("?", numer.ToString())))
                            numer++;
                        value = value.Replace("?", numer.ToString());
                    }
                    else if (zajete.Contains(value))
                        throw new InvalidOperationException($"Kontrahent o kodzie '{value}' już istnieje.");
                }
                kod = value;
            }
        }

        public string Nazwa { get; set; }
        public string EuVAT { get; set; }
        public string NIP => EuVAT != null && EuVAT.Length > 2 && char.IsLetter(EuVAT[0]) && char.IsLetter(EuVAT[1]) ? EuVAT.Substring(2) : EuVAT;
        public bool Blokada { get; set; }
        public Adres Adres { get; } = new Adres();

        internal override void OnAdded()
        {
            if (string.IsNullOrEmpty(kod))
                Kod = "?";
        }

        public override string ToString() => Kod;
    }

    public class Adres
    {
        string miejscowosc, kraj, telefon;

        public string Miejscowosc { get => miejscowosc; set => miejscowosc = Dlugosc(value, 26, nameof(Miejscowosc)); }
        public string Kraj { get => kraj; set => kraj = Dlugosc(value, 26, nameof(Kraj)); }
        public string Telefon { get => telefon; set => telefon = Dlugosc(value, 30, nameof(Telefon)); }
        public string KodPocztowyS { get; set; }
        public string Faks { get; set; }
        public string Ulica { get; set; }
        public string NrDomu { get; set; }

        /// <summary>"Długa 5/3" gives street "Długa" and number "5/3"; text with no number is all street.</summary>
        public void ParseUlicaNumer(string tekst)
        {
            tekst = (tekst ?? "").Trim();
            int spacja = tekst.LastIndexOf(' ');
            bool zNumerem = spacja > 0 && char.IsDigit(tekst[spacja + 1]);
            Ulica = zNumerem ? tekst.Substring(0, spacja) : tekst;
            NrDomu = zNumerem ? tekst.Substring(spacja + 1) : "";
        }

        static string Dlugosc(string value, int max, string pole) =>
            value != null && value.Length > max ? throw new ArgumentException($"{pole}: tekst dłuższy niż {max} znaków.") : value;
    }

    public class Kontrahenci : Table<Kontrahent>
    {
        internal Kontrahenci(Session session) : base(session)
        {
        }

        public Kontrahent this[Guid guid] => this.FirstOrDefault(k => k.Guid == guid);
        public IndexWg<string, Kontrahent> WgKodu => new(kod => this.FirstOrDefault(k => k.Kod == kod));
        public IndexWg<string, SubTable<Kontrahent>> WgNIP => new(nip => new SubTable<Kontrahent>(() => this.Where(k => k.NIP == nip)));
        public IndexWg<string, SubTable<Kontrahent>> WgEuVAT => new(euVat => new SubTable<Kontrahent>(() => this.Where(k => k.EuVAT == euVat)));
        public IndexWg<string, SubTable<Kontrahent>> WgNazwy => new(nazwa => new SubTable<Kontrahent>(() => this.Where(k => k.Nazwa == nazwa)));
        public Kontrahent Incydentalny => this[Kontrahent.INCYDENTALNY];
    }
}
