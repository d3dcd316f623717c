/*
 * Declares eight nested enums with explicitly numbered members, each starting at zero, so the
 * default value of every enum is its first member.
 */
namespace PriveTec.ImportSubiekt._config;

public class SubiektEnumConfig
{
	public enum DopasowaniaEwidencjiBank
	{
		Brak = 0,
		WgNumeru = 1,
		WgNazwyBanku = 2,
		WgCechy = 3
	}

	public enum DopasowaniaEwidencjiKas
	{
		Brak = 0,
		WgSymbolu = 1,
		WgNazwy = 2,
		WgCechy = 3
	}

	public enum MetodaImportuEwidencji
	{
		Domyslna = 0,
		SubiektDoSubiekt = 1
	}

	public enum MetodaTworzeniaKoduKontrahenta
	{
		DomyslnyEnova = 0,
		PlikSubiekt = 1,
		PlikSubiektCiete = 2,
		PlikSubiektSuffix = 3,
		PlikNIP = 4
	}

	public enum MetodyIdentyfikacjiKontrahent
	{
		Kod = 0,
		KodNip = 1,
		KodNipNazwa = 2,
		Nip = 3,
		NipKod = 4,
		NipKodNazwa = 5,
		NipNazwa = 6
	}

	public enum PrzypisaniaEwidencji
	{
		Brak = 0,
		Recznie = 1,
		Automatycznie = 2
	}

	public enum SubDataEwi
	{
		Bieżąca = 0,
		DataDokumentu = 1,
		DataOperacji = 2,
		DataWystawienia = 3
	}

	/// <summary>
	/// DataWystawienia here is 2, while SubDataEwi.DataWystawienia is 3, so converting between
	/// these two types by integer cast picks a different member.
	/// </summary>
	public enum SubDataEwi2
	{
		DataOtrzymania = 0,
		DataSprzedazy = 1,
		DataWystawienia = 2
	}
}
