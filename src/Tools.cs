using System;
using System.Globalization;

namespace PriveTec.ImportSubiekt
{
    /// <summary>
    /// Its field is never used; the class holds a static field of type Soneta.Types.FromTo.
    /// </summary>
    public static class EnsureSonetaTypesReferenceClass
    {
        static readonly Soneta.Types.FromTo EnsureSonetaTypesReferenceVariable;
    }
    class Tools
    {
        public static decimal ParseToDecimal(string value)
        {
            try
            {
                // konwersja na decimal -> musi być Parse bo jeśli użyjesz zamiennie Convert to nie zadziała
                // używam amerykańskiego standardu z łóżkiem ;) czyli , = dzielimy jednostki setek, a separator dziesiętnych to .
                CultureInfo culture = new CultureInfo("en-US");
        
                // zamieniamy separator dziesiętnych , na .
                string nowa = value.Replace(",", ".");

                // zamieniamy twardą spację, którą wstawia jako separator tysięcy (npr.: 1 000,00 PLN), na ,
                nowa = nowa.Replace('\xA0',',');
                nowa = nowa.Trim();

                // Null input throws at Replace and lands in the same catch, so every failure comes
                // out as ApplicationException.
                return decimal.Parse(nowa, culture);


            }
            catch (Exception e)
            {
                // wystąpił błąd z parsowaniem i dalsze działanie nie ma sensu
                throw ParseFailed(value, typeof(decimal), e);

            }
        }

        /// <summary>
        /// Same conversion rules as ParseToDecimal, returning double.
        /// </summary>
        public static double ParseToDouble(string value)
        {
            {
                try
                {
                    // konwersja na double z klasy Double -> musi być Parse bo jeśli użyjesz zamiennie Convert to nie zadziała
                    // używam amerykańskiego standardu z łóżkiem ;) czyli , = dzielimy jednostki setek, a separator dziesiętnych to .
                    CultureInfo culture = new CultureInfo("en-US");
            
                    // zamieniamy separator dziesiętnych , na .
                    string nowa = value.Replace(",", ".");

                    // zamieniamy twardą spację, którą wstawia jako separator tysięcy (npr.: 1 000,00 PLN), na ,
                    nowa = nowa.Replace('\xA0',',');
                    nowa = nowa.Trim();

                    return double.Parse(nowa, culture);


                }
                catch (Exception e)
                {
                    // wystąpił błąd z parsowaniem i dalsze działanie nie ma sensu
                    throw ParseFailed(value, typeof(Double), e);

                }
            }

        }

        /// <summary>
        /// The exception is returned, not thrown, so callers write "throw ParseFailed(...)"; the
        /// original error is kept as InnerException.
        /// </summary>
        private static Exception ParseFailed(string value, Type dataType, Exception ex)
        {
            return new ApplicationException(String.Format("Wartość ({0}) jest niepoprawna dla spodziewanego typu danych {1}.", value, dataType.FullName), ex);
        }

    }
}
