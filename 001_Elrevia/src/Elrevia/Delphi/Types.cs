/*
 * Value types for Delphi's Currency and TDateTime, plus an AnsiString byte holder. Currency keeps
 * an integer count of ten-thousandths and converts through scaled integer arithmetic or rounded
 * double arithmetic. TDateTime keeps Delphi's day count as a double and converts to and from
 * DateTime around the epoch.
 */
namespace Elrevia.Delphi
{
    using global::System;

    /// <summary>Delphi's Currency: a 64-bit integer counting ten-thousandths.</summary>
    [Serializable]
    public struct Currency : IComparable
    {
        internal long FValue;

        internal static Currency FromScaled(long Scaled) => new Currency { FValue = Scaled };

        /// <summary>
        /// An int times 10000 always fits in a long, so only the long overload needs checked
        /// arithmetic.
        /// </summary>
        public static explicit operator Currency(int Value) => FromScaled(Value * 10000L);
        public static explicit operator Currency(long Value) => FromScaled(checked(Value * 10000L));
        public static explicit operator Currency(double Value)
        {
            // Halves round to even after scaling, so a scaled 2.5 becomes 2 and a scaled 3.5
            // becomes 4.
            double scaled = Math.Round(Value * 10000.0, MidpointRounding.ToEven);
            // The bound is 2^63 as a double, where a cast to long stops being representable; NaN
            // fails every comparison, so it is tested separately.
            if (double.IsNaN(scaled) || scaled >= 9.2233720368547758E18 || scaled < -9.2233720368547758E18)
                throw new OverflowException("Currency overflow");
            return FromScaled((long)scaled);
        }
        public static explicit operator double(Currency Value) => Value.FValue / 10000.0;
        public static explicit operator decimal(Currency Value) => Value.FValue / 10000m;

        /// <summary>
        /// Anything that is not a Currency, null included, sorts before this value.
        /// </summary>
        public int CompareTo(object obj) => obj is Currency c ? FValue.CompareTo(c.FValue) : 1;
        /// <summary>
        /// Goes through decimal, so an FValue of 12345 prints as 1.2345 whatever the current
        /// culture.
        /// </summary>
        public override string ToString() => ((decimal)this).ToString(global::System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Delphi's TDateTime: days since 1899-12-30, the time as the fraction of a day.</summary>
    [Serializable]
    public struct TDateTime : IComparable
    {
        internal double FValue;

        internal static readonly DateTime Epoch = new DateTime(1899, 12, 30);

        public static explicit operator TDateTime(int Value) => new TDateTime { FValue = Value };
        public static explicit operator TDateTime(double Value) => new TDateTime { FValue = Value };
        public static explicit operator double(TDateTime Value) => Value.FValue;
        public static TDateTime operator +(TDateTime A, TDateTime B) => new TDateTime { FValue = A.FValue + B.FValue };
        public static TDateTime operator -(TDateTime A, TDateTime B) => new TDateTime { FValue = A.FValue - B.FValue };
        public static bool operator >=(TDateTime A, TDateTime B) => A.FValue >= B.FValue;
        public static bool operator <=(TDateTime A, TDateTime B) => A.FValue <= B.FValue;

        /// <summary>Delphi keeps the time part positive before 1899-12-30, so -1.25 is 1899-12-29 06:00.</summary>
        public DateTime ToDateTime()
        {
            // Truncation keeps the day part toward zero and Abs keeps the time positive: 2.5 is
            // two days and twelve hours after the epoch, and -1.25 is one day before it plus six
            // hours.
            double day = Math.Truncate(FValue);
            double frac = Math.Abs(FValue - day);
            return Epoch.AddDays(day).AddMilliseconds(Math.Round(frac * 86400000.0));
        }

        public static TDateTime FromDateTime(DateTime Value)
        {
            double days = (Value.Date - Epoch).TotalDays;
            double frac = Value.TimeOfDay.TotalMilliseconds / 86400000.0;
            // Before the epoch the time part is subtracted, which mirrors ToDateTime: one day
            // before at six hours gives -1 - 0.25 = -1.25.
            return new TDateTime { FValue = days >= 0 ? days + frac : days - frac };
        }

        public int CompareTo(object obj) => obj is TDateTime d ? FValue.CompareTo(d.FValue) : 1;
        public override string ToString() => ToDateTime().ToString("yyyy-MM-dd HH:mm:ss.fff");
    }

    /// <summary>A Delphi AnsiString: one byte per character.</summary>
    public struct AnsiString
    {
        public byte[] Data;
    }
}
