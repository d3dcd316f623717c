// Stand-in for the ERP host API (Soneta.Core, Soneta.EwidencjaVat): document definitions, countries, VAT rates
// and the VAT-register entries with their elements.
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Kasa;
using Soneta.Types;

namespace Soneta.Core
{
    public class CoreModule
    {
        readonly Session session;

        CoreModule(Session session)
        {
            this.session = session;
        }

        public static CoreModule GetInstance(Session session) => new CoreModule(session);
        public DefDokumentow DefDokumentow => new DefDokumentow(session);
        public DokEwidencja DokEwidencja => new DokEwidencja(session);
        public KrajeTbl KrajeTbl => new KrajeTbl(session);
        public DefStawekVat DefStawekVat => new DefStawekVat(session);
    }

    public enum TypDokumentu
    {
        [Caption("Sprzedaż ewidencja")] SprzedażEwidencja = 1201,
        [Caption("Zakup ewidencja")] ZakupEwidencja = 1202
    }

    public enum StatusStawkiVat
    {
        Normalna,
        Unit,
        NieOpodatkowany,
        Opodatkowana = Normalna,
        Zwolniona = NieOpodatkowany,
        NiePodlega = Unit
    }

    public enum StanEwidencji
    {
        Bufor
    }

    public class DefinicjaDokumentu : Row
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public TypDokumentu Typ { get; set; }
        public override string ToString() => Symbol;
    }

    public class DefDokumentow : Table<DefinicjaDokumentu>
    {
        internal DefDokumentow(Session session) : base(session)
        {
        }

        public IndexWg<string, DefinicjaDokumentu> WgSymbolu => new(symbol => this.FirstOrDefault(d => d.Symbol == symbol));
    }

    public abstract class DokEwidencji : Row
    {
        public string NumerDokumentu { get; set; }
        public Date DataEwidencji { get; set; }
        public Date DataWplywu { get; set; }
    }

    public class DokEwidencja : Table<DokEwidencji>
    {
        internal DokEwidencja(Session session) : base(session)
        {
        }
    }

    public class KrajTbl : Row
    {
        public string Nazwa { get; set; }
        public bool UE { get; set; }
    }

    public class KrajeTbl : Table<KrajTbl>
    {
        internal KrajeTbl(Session session) : base(session)
        {
        }

        public IndexWg<string, KrajTbl> WgNazwa => new(nazwa => this.FirstOrDefault(k => k.Nazwa == nazwa));
        public KrajTbl Poland => WgNazwa["Polska"];
    }

    public class StawkaVat
    {
        public KrajTbl Kraj { get; set; }
        public Percent Procent { get; set; }
        public StatusStawkiVat Status { get; set; }
    }

    public class DefinicjaStawkiVat : Row
    {
        public StawkaVat Stawka { get; } = new StawkaVat();
        public override string ToString() => Stawka.Status == StatusStawkiVat.Normalna ? Stawka.Procent.ToString() : Stawka.Status.ToString();
    }

    public class DefStawekVat : Table<DefinicjaStawkiVat>
    {
        internal DefStawekVat(Session session) : base(session)
        {
        }

        /// <summary>
        /// The tylkoAktywne argument is ignored in this stub, so the first definition with the
        /// given status and percent is returned whether active or not; in enova365 a true value
        /// limits the lookup to active rate definitions.
        /// </summary>
        public DefinicjaStawkiVat this[StatusStawkiVat status, Percent procent, bool tylkoAktywne] =>
            this.FirstOrDefault(d => d.Stawka.Status == status && d.Stawka.Procent == procent);

        public DefinicjaStawkiVat Podstawowa_23 => this[StatusStawkiVat.Normalna, new Percent(0.23m), false];
    }
}

namespace Soneta.EwidencjaVat
{
    using Soneta.Core;

    public class EwidencjaVatModule
    {
        readonly Session session;

        EwidencjaVatModule(Session session)
        {
            this.session = session;
        }

        public static EwidencjaVatModule GetInstance(Session session) => new EwidencjaVatModule(session);
        public EleEwidencjiVATT EleEwidencjiVATT => new EleEwidencjiVATT(session);
    }

    public enum RodzajZakupuVAT
    {
        T_E = 0,
        Uslugi = 1
    }

    public enum RodzajSprzedazyVAT
    {
        T_E = 0,
        Uslugi = 1
    }

    /// <summary>A VAT-register entry: when it is added the host dates it today and gives it one payment of its gross.</summary>
    public abstract class HandlowyEwidencja : DokEwidencji
    {
        readonly System.Collections.Generic.List<Platnosc> platnosci = new System.Collections.Generic.List<Platnosc>();

        public string Opis { get; set; }
        public DefinicjaDokumentu Definicja { get; set; }
        public Date DataDokumentu { get; set; }
        public Date DataOperacji { get; set; }
        public Kontrahent Podmiot { get; set; }
        public StanEwidencji Stan { get; set; }
        public SubTable<Platnosc> Platnosci => new SubTable<Platnosc>(() => platnosci);

        internal override void OnAdded()
        {
            DataEwidencji = Date.Today;
            platnosci.Add(new Platnosc { Ewidencja = this });
        }

        internal Currency Brutto => EwidencjaVatModule.GetInstance(Session).EleEwidencjiVATT.Where(e => e.Dokument == this).Aggregate(Currency.Zero, (s, e) => s + e.Netto + e.VAT);
    }

    public class ZakupEwidencja : HandlowyEwidencja
    {
        public class ZakupEwidencjaDefDok : DefinicjaDokumentu
        {
            public ZakupEwidencjaDefDok()
            {
                Typ = TypDokumentu.ZakupEwidencja;
            }

            public bool RozszerzenieAktywne { get; set; }
            public RodzajZakupuVAT DomyslnyRodzajVAT { get; set; }
        }
    }

    public class SprzedazEwidencja : HandlowyEwidencja
    {
        public class SprzedazEwidencjaDefDok : DefinicjaDokumentu
        {
            public SprzedazEwidencjaDefDok()
            {
                Typ = TypDokumentu.SprzedażEwidencja;
            }

            public bool RozszerzenieAktywne { get; set; }
            public RodzajZakupuVAT DomyslnyRodzajVAT { get; set; }
        }
    }

    public abstract class ElemEwidencjiVAT : Row
    {
        protected ElemEwidencjiVAT(HandlowyEwidencja dokument)
        {
            Dokument = dokument;
        }

        public HandlowyEwidencja Dokument { get; }
        public DefinicjaStawkiVat DefinicjaStawki { get; set; }
        public Currency Netto { get; set; }
        public Currency VAT { get; set; }
        public RodzajZakupuVAT Rodzaj { get; set; }
        public RodzajSprzedazyVAT RodzajSprzedazy { get; set; }
    }

    public class ElemEwidencjiVATZakup : ElemEwidencjiVAT
    {
        public ElemEwidencjiVATZakup(ZakupEwidencja dokument) : base(dokument)
        {
        }
    }

    public class ElemEwidencjiVATSprzedaz : ElemEwidencjiVAT
    {
        public ElemEwidencjiVATSprzedaz(SprzedazEwidencja dokument) : base(dokument)
        {
        }
    }

    public class EleEwidencjiVATT : Table<ElemEwidencjiVAT>
    {
        internal EleEwidencjiVATT(Session session) : base(session)
        {
        }
    }
}
