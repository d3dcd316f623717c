// Stand-in for the ERP host API (Soneta.Handel, Soneta.Towary): trade documents, their definitions and
// positions, warehouses and items.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Kasa;
using Soneta.Towary;
using Soneta.Types;

namespace Soneta.Handel
{
    public class HandelModule
    {
        readonly Session session;

        HandelModule(Session session)
        {
            this.session = session;
        }

        public static HandelModule GetInstance(Session session) => new HandelModule(session);
        public KasaModule Kasa => KasaModule.GetInstance(session);
        public DokHandlowe DokHandlowe => new DokHandlowe(session);
        public DefDokHandlowych DefDokHandlowych => new DefDokHandlowych(session);
        public MagazynyModule Magazyny => new MagazynyModule(session);
        public PozycjeDokHan PozycjeDokHan => new PozycjeDokHan(session);
    }

    public class MagazynyModule
    {
        readonly Session session;

        internal MagazynyModule(Session session)
        {
            this.session = session;
        }

        public Magazyny Magazyny => new Magazyny(session);
    }

    public class Magazyn : Row
    {
        public string Nazwa { get; set; }
    }

    public class Magazyny : Table<Magazyn>
    {
        internal Magazyny(Session session) : base(session)
        {
        }

        /// <summary>
        /// This stub takes whichever warehouse comes first in the table, or null when there is
        /// none; in enova365 Firma is the company's main warehouse, not simply the first row.
        /// </summary>
        public Magazyn Firma => this.FirstOrDefault();
    }

    public class DefRelacjiHandlowej
    {
        public DefDokHandlowego DefinicjaPodrzednego { get; set; }
    }

    public class DefRelacjiKorekta : DefRelacjiHandlowej
    {
    }

    public class DefDokHandlowego : Row
    {
        public string Symbol { get; set; }
        public List<DefRelacjiHandlowej> Podrzedne { get; } = new List<DefRelacjiHandlowej>();
    }

    public class DefDokHandlowych : Table<DefDokHandlowego>
    {
        internal DefDokHandlowych(Session session) : base(session)
        {
        }

        public IndexWg<string, DefDokHandlowego> WgSymbolu => new(symbol => this.FirstOrDefault(d => d.Symbol == symbol));
    }

    public class DaneObce
    {
        public string Numer { get; set; }
    }

    public class DokumentHandlowy : Row
    {
        public DefDokHandlowego Definicja { get; set; }
        public Magazyn Magazyn { get; set; }
        public Kontrahent Kontrahent { get; set; }
        public string Opis { get; set; }
        public DaneObce Obcy { get; } = new DaneObce();
        public Date Data { get; set; }
        public Date DataOtrzymania { get; set; }
        public bool OdBrutto { get; set; }
    }

    public class DokHandlowe : Table<DokumentHandlowy>
    {
        internal DokHandlowe(Session session) : base(session)
        {
        }

        public IndexWg<Kontrahent, SubTable> WgKontrahent => new(kontrahent => new SubTable(() => this.Where(d => d.Kontrahent == kontrahent)));
    }

    public class PozycjaDokHandlowego : Row
    {
        public PozycjaDokHandlowego(DokumentHandlowy dokument)
        {
            Dokument = dokument;
        }

        public DokumentHandlowy Dokument { get; }
        public Towar Towar { get; set; }
        public Currency Cena { get; set; }
        public Quantity Ilosc { get; set; }
    }

    public class PozycjeDokHan : Table<PozycjaDokHandlowego>
    {
        internal PozycjeDokHan(Session session) : base(session)
        {
        }
    }
}

namespace Soneta.Towary
{
    public class TowaryModule
    {
        readonly Session session;

        TowaryModule(Session session)
        {
            this.session = session;
        }

        public static TowaryModule GetInstance(Session session) => new TowaryModule(session);
        public Towary Towary => new Towary(session);
    }

    public class Towar : Row
    {
        public string Kod { get; set; }
    }

    public class Towary : Table<Towar>
    {
        internal Towary(Session session) : base(session)
        {
        }

        public IndexWg<string, Towar> WgKodu => new(kod => this.FirstOrDefault(t => t.Kod == kod));
    }
}
