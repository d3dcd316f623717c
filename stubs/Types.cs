// Stand-in for the ERP host API (Soneta.Types): dates, periods, amounts and attributes that the add-in uses.
using System;

namespace Soneta.Types
{
    public readonly struct Date : IEquatable<Date>
    {
        internal readonly DateTime Value;

        public Date(int year, int month, int day)
        {
            Value = new DateTime(year, month, day);
        }

        public static explicit operator Date(DateTime value) => new Date(value.Year, value.Month, value.Day);
        public static Date Today => (Date)DateTime.Today;
        public YearMonth ToYearMonth() => new YearMonth(Value.Year, Value.Month);
        internal Date AddDays(int days) => (Date)Value.AddDays(days);

        public bool Equals(Date other) => Value == other.Value;
        public override bool Equals(object obj) => obj is Date d && Equals(d);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(Date a, Date b) => a.Equals(b);
        public static bool operator !=(Date a, Date b) => !a.Equals(b);
        /// <summary>
        /// Only ==, !=, &lt;= and &gt;= are defined here and AddDays is internal; enova365's Date
        /// also offers &lt; and &gt; and a public AddDays.
        /// </summary>
        public static bool operator <=(Date a, Date b) => a.Value <= b.Value;
        public static bool operator >=(Date a, Date b) => a.Value >= b.Value;
        public override string ToString() => Value.ToString("yyyy-MM-dd");
    }

    public readonly struct YearMonth
    {
        readonly int year, month;

        public YearMonth(int year, int month)
        {
            this.year = year;
            this.month = month;
        }

        public FromTo ToFromTo() => FromTo.Month(new Date(year, month, 1));
    }

    /// <summary>A period of whole days; Empty holds no day.</summary>
    public readonly struct FromTo
    {
        public FromTo(Date from, Date to)
        {
            From = from;
            To = to;
        }

        public Date From { get; }
        public Date To { get; }
        public static FromTo Empty => default;
        public static FromTo Day(Date d) => new FromTo(d, d);

        public static FromTo Week(Date d)
        {
            Date monday = d.AddDays(-(((int)d.Value.DayOfWeek + 6) % 7));
            return new FromTo(monday, monday.AddDays(6));
        }

        public static FromTo Month(Date d)
        {
            Date first = new Date(d.Value.Year, d.Value.Month, 1);
            return new FromTo(first, (Date)first.Value.AddMonths(1).AddDays(-1));
        }

        internal bool Contains(Date d) => From <= d && d <= To;
    }

    public readonly struct Currency : IEquatable<Currency>
    {
        public Currency(decimal value) : this(value, "PLN") { }
        public Currency(double value) : this((decimal)Math.Round(value, 2), "PLN") { }
        public Currency(double value, string symbol) : this((decimal)Math.Round(value, 2), symbol) { }

        Currency(decimal value, string symbol)
        {
            Value = value;
            Symbol = symbol;
        }

        public decimal Value { get; }
        public string Symbol { get; }
        public static readonly Currency Zero = new Currency(0m);
        public static Currency operator +(Currency a, Currency b) => new Currency(a.Value + b.Value, a.Symbol);

        public bool Equals(Currency other) => Value == other.Value && Symbol == other.Symbol;
        public override bool Equals(object obj) => obj is Currency c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(Value, Symbol);
        public static bool operator ==(Currency a, Currency b) => a.Equals(b);
        public static bool operator !=(Currency a, Currency b) => !a.Equals(b);
        public override string ToString() => $"{Value:0.00} {Symbol}";
    }

    /// <summary>A percentage held as a fraction: 23% is 0.23.</summary>
    public readonly struct Percent : IEquatable<Percent>
    {
        public Percent(decimal fraction)
        {
            Value = fraction;
        }

        public decimal Value { get; }
        public static readonly Percent Zero = new Percent(0m);

        public bool Equals(Percent other) => Value == other.Value;
        public override bool Equals(object obj) => obj is Percent p && Equals(p);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(Percent a, Percent b) => a.Equals(b);
        public static bool operator !=(Percent a, Percent b) => !a.Equals(b);
        public override string ToString() => $"{Value * 100:0.##}%";
    }

    public readonly struct Quantity
    {
        public Quantity(double value, string symbol)
        {
            Value = value;
            Symbol = symbol;
        }

        public double Value { get; }
        public string Symbol { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class CaptionAttribute : Attribute
    {
        public CaptionAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class HiddenAttribute : Attribute
    {
    }
}
