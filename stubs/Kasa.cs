// Stand-in for the ERP host API (Soneta.Kasa): payment methods, cash and bank registers, their reports,
// cash documents, payments and the payments of VAT-register entries.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Types;

namespace Soneta.Kasa
{
    public class KasaModule
    {
        readonly Session session;

        KasaModule(Session session)
        {
            this.session = session;
        }

        public static KasaModule GetInstance(Session session) => new KasaModule(session);
        public SposobyZaplaty SposobyZaplaty => new SposobyZaplaty(session);
        public EwidencjeSP EwidencjeSP => new EwidencjeSP(session);
        public RaportyESP RaportyESP => new RaportyESP(session);
        public DokumentyKasowe DokumentyKasowe => new DokumentyKasowe(session);
        public Zaplaty Zaplaty => new Zaplaty(session);
    }

    public class SposobZaplaty : Row
    {
        public static readonly Guid Gotówka = new Guid("00000000-0006-0001-0001-000000000000");
        public static readonly Guid Przelew = new Guid("00000000-0006-0001-0002-000000000000");

        public string Nazwa { get; set; }
        public override string ToString() => Nazwa;
    }

    public class SposobyZaplaty : Table<SposobZaplaty>
    {
        internal SposobyZaplaty(Session session) : base(session)
        {
        }

        public SposobZaplaty this[Guid guid] => this.FirstOrDefault(s => s.Guid == guid);
        public SposobZaplaty Gotówka => this[SposobZaplaty.Gotówka];
        public SposobZaplaty Przelew => this[SposobZaplaty.Przelew];
    }

    /// <summary>A payment. An entry's payment reads, until they are set, the entry's gross as its amount and its document date as its due date.</summary>
    public class Platnosc : Row
    {
        Currency? kwota;
        Date? termin;

        internal Soneta.EwidencjaVat.HandlowyEwidencja Ewidencja { get; set; }
        public Currency Kwota { get => kwota ?? Ewidencja?.Brutto ?? default; set => kwota = value; }
        public double Kurs { get; set; }
        public SposobZaplaty SposobZaplaty { get; set; }
        public Date Termin { get => termin ?? Ewidencja?.DataDokumentu ?? default; set => termin = value; }
    }

    public enum TypEwidencjiSP
    {
        [Caption("Kasa")] Kasa,
        [Caption("Rachunek Bankowy")] RachunekBankowy
    }

    public enum TypDanychESP
    {
        Dokumenty,
        Raporty,
        Ewidencje
    }

    public enum OkresRaportuESP
    {
        WgDokumentu,
        WgDnia,
        WgTygodnia,
        WgMiesiaca,
        WgPeriodu
    }

    /// <summary>A cash or bank register.</summary>
    public abstract class EwidencjaSP : Row
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public abstract TypEwidencjiSP Typ { get; }
        public TypDanychESP TypDanych { get; set; }
        public OkresRaportuESP OkresRaportow { get; set; }

        public RaportESP RaportWgDaty(Session session, Date data) =>
            KasaModule.GetInstance(session).RaportyESP.FirstOrDefault(r => r.Kasa == this && r.Okres.Contains(data));

        public override string ToString() => Symbol;
    }

    public class Kasa : EwidencjaSP
    {
        public override TypEwidencjiSP Typ => TypEwidencjiSP.Kasa;
    }

    public class RachunekBankowyFirmy : EwidencjaSP
    {
        public override TypEwidencjiSP Typ => TypEwidencjiSP.RachunekBankowy;
        public RachunekBankowy Rachunek { get; } = new RachunekBankowy();
    }

    public class RachunekBankowy
    {
        public NumerRachunku Numer { get; } = new NumerRachunku();
        public Bank Bank { get; } = new Bank();
    }

    public class NumerRachunku
    {
        public string CS { get; set; }
        public string Kierunek { get; set; }
        public string NumerF { get; set; }
    }

    public class Bank
    {
        public string Nazwa { get; set; }
    }

    public class EwidencjeSP : Table<EwidencjaSP>
    {
        internal EwidencjeSP(Session session) : base(session)
        {
        }

        public EwidencjaSP this[int id] => this.FirstOrDefault(e => e.ID == id);
        public IndexWg<RowCondition, SubTable> WgSymbolu => new(condition => new SubTable(() => this.Where(e => condition.Match(e))));
        public ICollection<string> FeatureDefinitions => Session.Login.Database.Features(typeof(EwidencjaSP));
    }

    public class RaportESP : Row
    {
        public RaportESP(EwidencjaSP kasa, FromTo okres)
        {
            Kasa = kasa;
            Okres = okres;
        }

        public EwidencjaSP Kasa { get; }
        public FromTo Okres { get; }
        public bool Zamknięty { get; set; }
    }

    public class RaportyESP : Table<RaportESP>
    {
        internal RaportyESP(Session session) : base(session)
        {
        }
    }

    /// <summary>A register-type report of a register whose data type is Ewidencje.</summary>
    public abstract class RaportESPEwidencja : DokEwidencji
    {
        protected RaportESPEwidencja(EwidencjaSP ewidencja)
        {
            EwidencjaSP = ewidencja;
        }

        public EwidencjaSP EwidencjaSP { get; }
    }

    public class RaportKasowyEwidencja : RaportESPEwidencja
    {
        public RaportKasowyEwidencja(EwidencjaSP ewidencja) : base(ewidencja)
        {
        }
    }

    public class WyciagBankowyEwidencja : RaportESPEwidencja
    {
        public WyciagBankowyEwidencja(EwidencjaSP ewidencja) : base(ewidencja)
        {
        }
    }

    public class NumerDok
    {
        public int Numer { get; set; }
    }

    public abstract class DokKasowyBase : Row
    {
        protected DokKasowyBase(RaportESP raport)
        {
            Raport = raport;
            Kasa = raport.Kasa;
            Zaplata = new Zaplata(raport);
        }

        public EwidencjaSP Kasa { get; }
        public RaportESP Raport { get; }
        public Date Data { get; set; }
        public DefinicjaDokumentu Definicja { get; set; }
        public NumerDok Numer { get; } = new NumerDok();
        public Zaplata Zaplata { get; }
    }

    public class DokumentWplata : DokKasowyBase
    {
        public DokumentWplata(RaportESP raport) : base(raport)
        {
        }
    }

    public class DokumentWyplata : DokKasowyBase
    {
        public DokumentWyplata(RaportESP raport) : base(raport)
        {
        }
    }

    public class DokumentyKasowe : Table<DokKasowyBase>
    {
        internal DokumentyKasowe(Session session) : base(session)
        {
        }
    }

    /// <summary>A payment in a report (RaportESP) or in a register-type report (RaportESPEwidencja).</summary>
    public class Zaplata : Row
    {
        internal Zaplata(Row raport)
        {
            Raport = raport;
        }

        public Row Raport { get; }
        public string NumerDokumentu { get; set; }
        public Date DataDokumentu { get; set; }
        public Currency Kwota { get; set; }
        public Kontrahent Podmiot { get; set; }
        public string Opis { get; set; }
    }

    public class WplataRaport : Zaplata
    {
        public WplataRaport(RaportESP raport) : base(raport)
        {
        }
    }

    public class WyplataRaport : Zaplata
    {
        public WyplataRaport(RaportESP raport) : base(raport)
        {
        }
    }

    public class WplataEwidencja : Zaplata
    {
        public WplataEwidencja(RaportESPEwidencja raport) : base(raport)
        {
        }
    }

    public class WyplataEwidencja : Zaplata
    {
        public WyplataEwidencja(RaportESPEwidencja raport) : base(raport)
        {
        }
    }

    public class Zaplaty : Table<Zaplata>
    {
        internal Zaplaty(Session session) : base(session)
        {
        }
    }
}
