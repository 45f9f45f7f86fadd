/*
 * Implements fixed-point decimal arithmetic by converting each value to an exact BigInteger
 * mantissa and a count of decimal places, computing there, and packing the result back through
 * Make. Mantissa unpacks Precision nibbles, high nibble first, and applies the sign bit. Make
 * rounds away places to fit 64 digits and 63 places, rejects values that cannot fit, and repacks
 * the rest. Sums, differences, products and quotients pass through Trimmed, so they carry no
 * trailing zero places, while Normalize fixes an exact scale. Text, double, Currency and the
 * packed byte record convert in both directions.
 */
namespace Elrevia.Vcl
{
    using System;
    using System.Globalization;
    using System.Numerics;
    using System.Text;
    using Elrevia.Delphi;
    using SysUtils = Elrevia.Vcl.Units.SysUtils;

    /// <summary>
    /// The FMTBcd binary-coded decimal: Precision digits (at most 64) packed two per byte in Fraction,
    /// the sign in bit 7 of SignSpecialPlaces and the number of decimal places in its low 6 bits (34
    /// bytes in all). Arithmetic is exact; results are cut to 64 digits by rounding decimal places, and
    /// more integer digits than that overflow.
    /// </summary>
    [Serializable]
    [TUnitName("Elrevia.Vcl.FMTBcd")]
    public struct TBcd
    {
        public const int MaxDigits = 64;
        public const int MaxPlaces = 63;
        /// <summary>
        /// Resource key for the overflow message raised by every range check in the struct.
        /// </summary>
        private const string OverflowKey = "Elrevia.Vcl.DBConsts:SBcdOverflow";

        public byte Precision;
        public byte SignSpecialPlaces;
        /// <summary>
        /// 32 bytes hold the 64 digit nibbles. A default TBcd has a null array, which Mantissa
        /// reads as zero and ToBytes writes as zero bytes.
        /// </summary>
        public byte[] Fraction;

        #region Construction
        /// <summary>
        /// Each constructor converts first and then normalizes. The stored value therefore has
        /// exactly Scale places, and it overflows when it needs more than Precision - Scale integer
        /// digits.
        /// </summary>
        public TBcd(string Value, ushort Precision, ushort Scale) : this() { this = Parse(Value, '\0').Normalize(Precision, Scale); }
        public TBcd(double Value, ushort Precision, ushort Scale) : this() { this = ((TBcd)Value).Normalize(Precision, Scale); }
        public TBcd(object Value, ushort Precision, ushort Scale) : this() { this = op_Implicit(Value).Normalize(Precision, Scale); }
        public TBcd(Currency Value, int Precision, int Scale) : this() { this = ((TBcd)Value).Normalize((ushort)Precision, (ushort)Scale); }

        /// <summary>
        /// Zero, with precision 0 and an allocated digit array; Make and FromBytes fill it in.
        /// </summary>
        public static TBcd Empty() => new TBcd { Fraction = new byte[32] };

        /// <summary>
        /// Gives a default-initialized struct its digit array and keeps any existing array.
        /// </summary>
        public void __Initialize__()
        {
            if (Fraction == null) Fraction = new byte[32];
        }

        /// <summary>Gives this copy its own digit array, so that copies of a value never share one.</summary>
        public void CloneDigits()
        {
            if (Fraction != null) Fraction = (byte[])Fraction.Clone();
        }
        #endregion

        #region Digits
        private static readonly BigInteger Ten = 10;

        /// <summary>
        /// Only the low 6 bits hold places, which caps them at 63 (MaxPlaces). Bit 7 is the sign,
        /// and bit 6 is not read here.
        /// </summary>
        internal int Places => SignSpecialPlaces & 0x3F;

        /// <summary>The value as an integer Mantissa divided by 10^Places.</summary>
        internal BigInteger Mantissa
        {
            get
            {
                BigInteger m = BigInteger.Zero;
                for (int i = 0; i < Precision && Fraction != null; i++)
                {
                    // Digit i sits in byte i/2, with even-indexed digits in the high nibble. Bytes
                    // 0x12 0x30 with Precision 3 give digits 1, 2, 3 and so 123.
                    byte b = Fraction[i >> 1];
                    m = m * 10 + ((i & 1) == 0 ? b >> 4 : b & 0xF);
                }
                // The sign is applied after unpacking, so a set sign bit over all-zero digits
                // still gives zero; IsNegative therefore also tests for zero.
                return (SignSpecialPlaces & 0x80) != 0 ? -m : m;
            }
        }

        /// <summary>
        /// Counts the decimal digits of the magnitude; zero counts as one digit.
        /// </summary>
        private static int DigitCount(BigInteger v)
        {
            v = BigInteger.Abs(v);
            return v.IsZero ? 1 : v.ToString(CultureInfo.InvariantCulture).Length;
        }

        /// <summary>
        /// Divides and rounds half away from zero, comparing twice the remainder with the divisor.
        /// 125/10 gives 13, -125/10 gives -13 (DivRem gives -12 and remainder -5), and 124/10 gives
        /// 12.
        /// </summary>
        private static BigInteger RoundDiv(BigInteger v, BigInteger d)
        {
            BigInteger q = BigInteger.DivRem(v, d, out BigInteger r);
            if (BigInteger.Abs(r) * 2 >= BigInteger.Abs(d))
                q += v.Sign * d.Sign;
            return q;
        }

        /// <summary>
        /// The TBcd for Mantissa / 10^Places: places beyond 63, or beyond 64 digits in all, are rounded
        /// off; more than 64 integer digits overflow.
        /// </summary>
        internal static TBcd Make(BigInteger Mantissa, int Places)
        {
            // Negative places act as a power-of-ten multiplier, as exponents produce: Make(12, -3)
            // becomes mantissa 12000 with 0 places.
            if (Places < 0)
            {
                Mantissa *= BigInteger.Pow(Ten, -Places);
                Places = 0;
            }
            int digits = DigitCount(Mantissa);
            // excess is how many places must be dropped: the places above 63, or the digits beyond
            // 64, where the count is the larger of digits and places because leading fraction
            // zeros are stored. For example, 70 digits with 10 places gives max(-53, 6) = 6,
            // leaving 64 digits and 4 places.
            int excess = Math.Max(Places - MaxPlaces, Math.Max(digits, Places) - MaxDigits);
            if (excess > 0)
            {
                // If more digits must go than there are places, integer digits would be lost, so
                // the value overflows. For example, 65 digits with 0 places gives excess 1, which
                // is more than 0 places.
                if (excess > Places)
                    throw new EBcdOverflowException(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), OverflowKey));
                Mantissa = RoundDiv(Mantissa, BigInteger.Pow(Ten, excess));
                Places -= excess;
                // Rounding up can add a digit. For example, 65 nines with one place round to
                // 10^64, which has 65 digits and overflows.
                if (DigitCount(Mantissa) > MaxDigits)
                    throw new EBcdOverflowException(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), OverflowKey));
            }
            string s = BigInteger.Abs(Mantissa).ToString(CultureInfo.InvariantCulture);
            // Values below one are padded with leading zeros up to Places digits, so 0.05 is
            // stored as digits 05 with precision 2 and 2 places. A whole zero gets precision 1.
            int precision = Math.Max(s.Length, Places);
            if (Mantissa.IsZero && Places == 0) precision = 1;
            s = s.PadLeft(precision, '0');
            TBcd r = Empty();
            r.Precision = (byte)precision;
            // After the checks, Places is at most 63, so it fits beneath the sign bit.
            r.SignSpecialPlaces = (byte)((Mantissa.Sign < 0 ? 0x80 : 0) | Places);
            for (int i = 0; i < precision; i++)
                r.Fraction[i >> 1] |= (byte)((i & 1) == 0 ? (s[i] - '0') << 4 : s[i] - '0');
            return r;
        }

        /// <summary>The same value with trailing zero decimal places removed.</summary>
        private static TBcd Trimmed(BigInteger m, int places)
        {
            // Drops trailing zeros: 1.50 (m 150, 2 places) becomes m 15 with 1 place. Zero always
            // ends with no places.
            while (places > 0 && !m.IsZero && (m % 10).IsZero) { m /= 10; places--; }
            if (m.IsZero) places = 0;
            return Make(m, places);
        }

        /// <summary>
        /// Each caller passes places no smaller than v.Places, since BigInteger.Pow takes no
        /// negative exponent.
        /// </summary>
        private static BigInteger Scaled(TBcd v, int places) => v.Mantissa * BigInteger.Pow(Ten, places - v.Places);
        #endregion

        #region Bytes
        /// <summary>
        /// Reads the packed layout: byte 0 is the precision, byte 1 the sign and places, then 32
        /// digit bytes. Bytes must be at least 34 long.
        /// </summary>
        public static TBcd FromBytes(byte[] Bytes)
        {
            TBcd r = Empty();
            r.Precision = Bytes[0];
            r.SignSpecialPlaces = Bytes[1];
            Array.Copy(Bytes, 2, r.Fraction, 0, 32);
            return r;
        }

        /// <summary>
        /// Writes the same layout; a missing or short digit array leaves the rest of the bytes
        /// zero.
        /// </summary>
        public static byte[] ToBytes(TBcd Value)
        {
            byte[] r = new byte[34];
            r[0] = Value.Precision;
            r[1] = Value.SignSpecialPlaces;
            if (Value.Fraction != null) Array.Copy(Value.Fraction, 0, r, 2, Math.Min(32, Value.Fraction.Length));
            return r;
        }
        #endregion

        #region Parsing
        /// <summary>Text as [sign]digits[separator digits][E[sign]digits]; '\0' means SysUtils.DecimalSeparator.</summary>
        public static bool TryParse(string S, ref TBcd Bcd, char DecimalSeparator)
        {
            // '\0' selects the current SysUtils separator. Appending '.' gives '.' when that
            // separator is empty.
            char sep = DecimalSeparator == '\0' ? (SysUtils.DecimalSeparator + ".")[0] : DecimalSeparator;
            string t = SysUtils.Trim(S);
            int i = 0;
            bool neg = false;
            // One leading sign at most is allowed. The separator may appear once; a second
            // separator or any other character stops the digit scan.
            if (i < t.Length && (t[i] == '-' || t[i] == '+')) neg = t[i++] == '-';
            StringBuilder digits = new StringBuilder();
            int places = 0, count = 0;
            bool inFrac = false;
            for (; i < t.Length; i++)
            {
                char c = t[i];
                if (c >= '0' && c <= '9') { digits.Append(c); count++; if (inFrac) places++; }
                else if (c == sep && !inFrac) inFrac = true;
                else break;
            }
            // At least one digit is needed, so a bare sign or separator fails.
            if (count == 0) return false;
            int exp = 0;
            if (i < t.Length && (t[i] == 'e' || t[i] == 'E'))
            {
                // Everything after E must be one signed integer, so '1E' and '1E5x' fail.
                if (!int.TryParse(t.Substring(i + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out exp)) return false;
                i = t.Length;
            }
            // Any trailing text other than an exponent makes the parse fail.
            if (i != t.Length) return false;
            BigInteger m = BigInteger.Parse(digits.ToString(), CultureInfo.InvariantCulture);
            // The exponent shifts the places: '12.5E2' gives digits 125 with 1 - 2 = -1 places,
            // which Make turns into 1250.
            Bcd = Make(neg ? -m : m, places - exp);
            return true;
        }

        /// <summary>As TryParse; text that is no number raises EBcdException.</summary>
        public static TBcd Parse(string S, char DecimalSeparator)
        {
            TBcd r = Empty();
            if (!TryParse(S, ref r, DecimalSeparator))
                throw new EBcdException(SysUtils.Format(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SInvalidBcdValue"), new object[] { S }));
            return r;
        }

        /// <summary>
        /// Converts a boxed value. Any other IConvertible, such as int, long or bool, goes through
        /// Convert.ToInt64 and has no places.
        /// </summary>
        public static TBcd op_Implicit(object Value)
        {
            switch (Value)
            {
                case TBcd b: return b;
                case string s: return Parse(s, '\0');
                case Currency c: return (TBcd)c;
                case double d: return (TBcd)d;
                case float f: return (TBcd)(double)f;
                // A decimal goes through invariant text, so all of its digits are kept, unlike the
                // 15 kept for a double.
                case decimal m: return Parse(m.ToString(CultureInfo.InvariantCulture), '.');
                case null:
                case DBNull _:
                    throw new EVariantError("Could not convert variant of type (Null) into type (FMTBcd)");
            }
            if (Value is IConvertible)
                return Make(new BigInteger(Convert.ToInt64(Value, CultureInfo.InvariantCulture)), 0);
            throw new EVariantError(string.Format("Could not convert variant of type ({0}) into type (FMTBcd)", Value.GetType().Name));
        }

        /// <summary>Value rounded half away from zero to Position decimal places.</summary>
        public static string RoundAt(string Value, short Position)
        {
            TBcd v = Parse(Value, '\0');
            // Text with no more than Position places comes back unchanged. Otherwise the result is
            // the trimmed ToString form: 1.2650 at 2 places gives 1.27, and a negative Position
            // rounds to a whole number.
            if (v.Places <= Position) return Value;
            return v.Normalize((ushort)MaxDigits, (ushort)Math.Max((short)0, Position)).ToString();
        }

        public static long ToInt64(TBcd Value, bool Truncate)
        {
            BigInteger d = BigInteger.Pow(Ten, Value.Places);
            // With Truncate, the fraction is dropped toward zero, so -2.7 gives -2. Otherwise it
            // rounds half away from zero, so -2.5 gives -3.
            BigInteger q = Truncate ? BigInteger.Divide(Value.Mantissa, d) : RoundDiv(Value.Mantissa, d);
            if (q > long.MaxValue || q < long.MinValue)
                throw new EBcdOverflowException(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), OverflowKey));
            return (long)q;
        }
        #endregion

        #region Inspection
        public static int Compare(TBcd A, TBcd B)
        {
            // Both values are rescaled to the larger place count so the digits line up: 1.5
            // against 1.25 compares 150 with 125.
            int places = Math.Max(A.Places, B.Places);
            return Scaled(A, places).CompareTo(Scaled(B, places));
        }

        /// <summary>
        /// The value rounded to Scale places in a Precision-digit field; more integer digits than
        /// Precision - Scale leave room for overflow.
        /// </summary>
        public TBcd Normalize(ushort Precision, ushort Scale)
        {
            // Precision must be from 1 to 64, and Scale no more than Precision.
            if (Precision == 0 || Precision > MaxDigits || Scale > Precision)
                throw new EBcdOverflowException(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), OverflowKey));
            // Extra places are rounded off and missing ones are padded with zeros: 3.14159 at
            // Scale 2 gives m 314, and 2.5 at Scale 3 gives 2500.
            BigInteger m = Places > Scale ? RoundDiv(Mantissa, BigInteger.Pow(Ten, Places - Scale)) : Scaled(this, Scale);
            if (DigitCount(m) > Precision)
                throw new EBcdOverflowException(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), OverflowKey));
            return Make(m, Scale);
        }

        /// <summary>The digits from the first non-zero one on (1 for zero).</summary>
        public ushort SignificantDigits()
        {
            BigInteger m = BigInteger.Abs(Mantissa);
            // For a value below one the place count decides, so 0.005 reports 3, counting the
            // zeros after the point.
            return (ushort)(m.IsZero ? 1 : Math.Max(DigitCount(m), Places));
        }

        public ushort Scale() => (ushort)Places;
        public bool IsNegative() => (SignSpecialPlaces & 0x80) != 0 && !Mantissa.IsZero;
        #endregion

        #region Formatting
        /// <summary>The shortest plain text: no trailing zero places, SysUtils.DecimalSeparator.</summary>
        public override string ToString() => PlainText(Mantissa, Places, SysUtils.DecimalSeparator, true);

        private static string PlainText(BigInteger m, int places, string sep, bool trim)
        {
            // Padding to places + 1 keeps at least one integer digit: m 5 with 2 places becomes
            // '005', which splits into '0' and '05'.
            string s = BigInteger.Abs(m).ToString(CultureInfo.InvariantCulture).PadLeft(places + 1, '0');
            string ip = s.Substring(0, s.Length - places), fp = s.Substring(s.Length - places);
            if (trim) fp = fp.TrimEnd('0');
            string r = fp.Length > 0 ? ip + sep + fp : ip;
            return m.Sign < 0 && (ip.Trim('0').Length > 0 || fp.Trim('0').Length > 0) ? "-" + r : r;
        }

        /// <summary>
        /// FloatToStrF rules: ffGeneral keeps Precision significant digits (0 = all), ffFixed/ffNumber/
        /// ffCurrency round to Digits places (ffNumber and ffCurrency group thousands, ffCurrency adds
        /// the currency symbol), ffExponent gives Precision digits in scientific form.
        /// </summary>
        public string ToString(TFloatFormat Format, int Precision, int Digits)
        {
            BigInteger m = Mantissa;
            int places = Places;
            // Uses a copy of the current culture's format with both decimal separators set to
            // SysUtils.DecimalSeparator. Grouping and the currency symbol still come from the
            // culture.
            NumberFormatInfo nf = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            nf.NumberDecimalSeparator = nf.CurrencyDecimalSeparator = SysUtils.DecimalSeparator;
            switch (Format)
            {
                case TFloatFormat.ffGeneral:
                    // Only places are ever cut. 123.456 at Precision 4 loses 2 places and prints
                    // 123.5, while 123456 at Precision 4 stays whole because it has no places.
                    if (Precision > 0 && DigitCount(m) > Precision && places > 0)
                    {
                        int cut = Math.Min(places, DigitCount(m) - Precision);
                        m = RoundDiv(m, BigInteger.Pow(Ten, cut));
                        places -= cut;
                    }
                    return PlainText(m, places, SysUtils.DecimalSeparator, true);
                case TFloatFormat.ffExponent:
                    // Goes through double, so only about 15 significant digits take part in the
                    // exponent form.
                    return ((double)this).ToString("E" + Math.Max(Precision - 1, 0), nf);
                default:
                    // Digits is clamped to the range 0 to 63, and the value is rounded or
                    // zero-padded to exactly that many places before formatting.
                    Digits = Math.Max(0, Math.Min(Digits, MaxPlaces));
                    m = places > Digits ? RoundDiv(m, BigInteger.Pow(Ten, places - Digits)) : m * BigInteger.Pow(Ten, Digits - places);
                    string plain = PlainText(m, Digits, ".", false);
                    if (Format == TFloatFormat.ffFixed)
                        return plain.Replace(".", SysUtils.DecimalSeparator);
                    // ffNumber and ffCurrency pass the fixed text to decimal so that the culture's
                    // grouping and currency symbol are applied.
                    decimal d = decimal.Parse(plain, CultureInfo.InvariantCulture);
                    return d.ToString((Format == TFloatFormat.ffCurrency ? "C" : "N") + Digits, nf);
            }
        }

        /// <summary>FormatFloat masks ('0', '#', ',', '.', 'E+', ';' sections, quoted text).</summary>
        public string Format(string Mask)
        {
            NumberFormatInfo nf = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            nf.NumberDecimalSeparator = SysUtils.DecimalSeparator;
            string plain = PlainText(Mantissa, Places, ".", true);
            // Formatting through decimal keeps more digits than double does; double is used only
            // when the text does not parse as a decimal.
            if (decimal.TryParse(plain, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d))
                return d.ToString(Mask, nf);
            return ((double)this).ToString(Mask, nf);
        }
        #endregion

        #region Arithmetic
        public static TBcd StringMultiply(string A, string B) => Parse(A, '\0') * Parse(B, '\0');
        public static TBcd StringDivide(string A, string B) => Parse(A, '\0') / Parse(B, '\0');

        public static TBcd operator +(TBcd A, TBcd B)
        {
            int places = Math.Max(A.Places, B.Places);
            // The sum is exact at the larger place count, and trailing zeros are then dropped:
            // 1.25 + 0.75 gives m 200 at 2 places, which is stored as 2.
            return Trimmed(Scaled(A, places) + Scaled(B, places), places);
        }

        public static TBcd operator -(TBcd A, TBcd B)
        {
            int places = Math.Max(A.Places, B.Places);
            return Trimmed(Scaled(A, places) - Scaled(B, places), places);
        }

        /// <summary>
        /// The place counts add: 1.5 × 0.25 is 15 × 25 = 375 with 3 places, which is 0.375.
        /// </summary>
        public static TBcd operator *(TBcd A, TBcd B) => Trimmed(A.Mantissa * B.Mantissa, A.Places + B.Places);

        /// <summary>The quotient to as many places as 64 digits leave (63 at most), rounded.</summary>
        public static TBcd operator /(TBcd A, TBcd B)
        {
            // Zero is detected from the mantissa, so a zero divisor with any number of places
            // counts.
            if (B.Mantissa.IsZero)
                throw new DivideByZeroException("Division by zero");
            // Cross-scales both operands to whole numbers: A/B = (mA·10^pB)/(mB·10^pA).
            BigInteger num = A.Mantissa * BigInteger.Pow(Ten, B.Places);
            BigInteger den = B.Mantissa * BigInteger.Pow(Ten, A.Places);
            int intDigits = DigitCount(BigInteger.Divide(num, den));
            // Gives the places left after the integer digits, at most 63. For 1/3 the truncated
            // quotient 0 counts as one digit, so the result gets 63 places.
            int places = Math.Max(0, Math.Min(MaxPlaces, MaxDigits - intDigits));
            return Trimmed(RoundDiv(num * BigInteger.Pow(Ten, places), den), places);
        }

        public static TBcd operator *(TBcd A, double B) => A * (TBcd)B;
        public static TBcd operator /(TBcd A, double B) => A / (TBcd)B;
        public static TBcd operator *(TBcd A, string B) => A * Parse(B, '\0');
        public static TBcd operator /(TBcd A, string B) => A / Parse(B, '\0');
        #endregion

        #region Conversions
        /// <summary>From the 15 significant digits a double holds reliably.</summary>
        public static explicit operator TBcd(double Value)
        {
            if (double.IsNaN(Value) || double.IsInfinity(Value))
                throw new EBcdOverflowException(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), OverflowKey));
            // The G15 text keeps the value as it prints rather than as its binary expansion, so
            // 0.1 becomes exactly 0.1.
            return Parse(Value.ToString("G15", CultureInfo.InvariantCulture), '.');
        }

        public static explicit operator TBcd(int Value) => Make(Value, 0);
        /// <summary>
        /// FValue is read as the amount with four implied places, the same scaling
        /// Currency.FromScaled takes in reverse: 12345 gives 1.2345.
        /// </summary>
        public static explicit operator TBcd(Currency Value) => Trimmed(Value.FValue, 4);
        /// <summary>
        /// Parsed from invariant plain text, with trailing zero places trimmed.
        /// </summary>
        public static explicit operator double(TBcd Value) => double.Parse(PlainText(Value.Mantissa, Value.Places, ".", true), CultureInfo.InvariantCulture);
        /// <summary>
        /// Truncates toward zero; the checked cast then overflows for values outside the int range.
        /// </summary>
        public static explicit operator int(TBcd Value) => checked((int)ToInt64(Value, true));

        /// <summary>Rounded to the 4 places of Currency; a value beyond its range overflows.</summary>
        public static explicit operator Currency(TBcd Value)
        {
            // More than four places round half away from zero, and fewer are padded, so 2.5
            // becomes the scaled value 25000.
            BigInteger m = Value.Places > 4 ? RoundDiv(Value.Mantissa, BigInteger.Pow(Ten, Value.Places - 4)) : Scaled(Value, 4);
            if (m > long.MaxValue || m < long.MinValue)
                throw new EBcdOverflowException(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), OverflowKey));
            return Currency.FromScaled((long)m);
        }
        #endregion
    }
}
