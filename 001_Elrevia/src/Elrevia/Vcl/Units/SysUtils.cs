/*
 * Supplies Delphi's SysUtils, StrUtils and Math routines on top of .NET strings and DateTime:
 * case-insensitive comparison, trimming, replacing, integer parsing, Delphi-style Format, and date
 * and time encoding to TDateTime. Format reads the static DecimalSeparator and CurrencyDecimals,
 * both taken once from the current culture when the class is initialised. Assigning
 * DecimalSeparator later changes every Format and FillDefaults result from then on. Null strings
 * are treated as empty by most routines.
 */
namespace Elrevia.Vcl.Units
{
    using System;
    using System.Globalization;
    using System.Text;
    using Elrevia.Delphi;
    using Elrevia.Vcl;

    /// <summary>Delphi's TFormatSettings record (only the decimal separator is read here).</summary>
    public struct TFormatSettings
    {
        public string DecimalSeparator;

        /// <summary>Fills the fields the record was created without from the current settings.</summary>
        public void FillDefaults()
        {
            // Only an unset separator is filled, so a value the caller set is kept.
            if (string.IsNullOrEmpty(DecimalSeparator))
                DecimalSeparator = SysUtils.DecimalSeparator;
        }
    }

    /// <summary>The SysUtils unit: string, format and date routines.</summary>
    public sealed class SysUtils
    {
        /// <summary>Taken from the culture the program starts in, as Delphi takes it from the locale.</summary>
        public static string DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        public static byte CurrencyDecimals = (byte)CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits;

        /// <summary>
        /// Ordinal and case-insensitive, with nulls read as empty; Sign reduces the result to -1, 0
        /// or 1.
        /// </summary>
        public static int CompareText(string S1, string S2) => Math.Sign(string.Compare(S1 ?? "", S2 ?? "", StringComparison.OrdinalIgnoreCase));
        public static bool SameText(string S1, string S2) => CompareText(S1, S2) == 0;
        public static string LowerCase(string S) => (S ?? "").ToLowerInvariant();
        /// <summary>
        /// Unlike LowerCase, the Wide versions follow the current culture's casing rules.
        /// </summary>
        public static string WideLowerCase(string S) => (S ?? "").ToLower(CultureInfo.CurrentCulture);
        public static string WideUpperCase(string S) => (S ?? "").ToUpper(CultureInfo.CurrentCulture);

        /// <summary>Removes leading and trailing spaces and control characters.</summary>
        public static string Trim(string S)
        {
            if (S == null) return "";
            int i = 0, j = S.Length - 1;
            while (i <= j && S[i] <= ' ') i++;
            while (j >= i && S[j] <= ' ') j--;
            return S.Substring(i, j - i + 1);
        }

        public static string StringReplace(string S, string OldPattern, string NewPattern, TReplaceFlags Flags)
        {
            // An empty pattern would match at every position, so the text is returned unchanged.
            if (string.IsNullOrEmpty(S) || string.IsNullOrEmpty(OldPattern)) return S ?? "";
            StringComparison cmp = (Flags & TReplaceFlags.rfIgnoreCase) != 0 ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            StringBuilder sb = new StringBuilder();
            int start = 0;
            while (true)
            {
                int i = S.IndexOf(OldPattern, start, cmp);
                if (i < 0) break;
                sb.Append(S, start, i - start).Append(NewPattern);
                // The search resumes after the match in the original text, so replacement text is
                // never searched again; 'aaa' with 'a' to 'b' under rfReplaceAll gives 'bbb'.
                start = i + OldPattern.Length;
                // Without rfReplaceAll only the first match is replaced.
                if ((Flags & TReplaceFlags.rfReplaceAll) == 0) break;
            }
            return sb.Append(S, start, S.Length - start).ToString();
        }

        /// <summary>Decimal or $hex integer text; anything else raises.</summary>
        public static int StrToInt(string S)
        {
            string t = Trim(S);
            // '$' marks hex; AllowHexSpecifier reads the digits as a 32-bit pattern, so '$FF' is
            // 255 and '$FFFFFFFF' is -1.
            if (t.StartsWith("$") && int.TryParse(t.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int h)) return h;
            // Decimal text allows a leading sign but no thousands separators or blanks inside.
            if (int.TryParse(t, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int v)) return v;
            throw new FormatException(string.Format("'{0}' is not a valid integer value", S));
        }

        /// <summary>
        /// CharSet is a bit set holding character C in bit C &amp; 7 of byte C &gt;&gt; 3, so 'A'
        /// (65) is bit 1 of byte 8; characters of 256 or above, and any past the array, are not
        /// members.
        /// </summary>
        public static bool CharInSet(char C, byte[] CharSet) => C < 256 && CharSet != null && (C >> 3) < CharSet.Length && (CharSet[C >> 3] & (1 << (C & 7))) != 0;

        public static void FreeAndNil(ref object Obj)
        {
            object o = Obj;
            // The variable is cleared before Free runs, so it is already null even if Free raises.
            Obj = null;
            TObjectHelper.Free(o);
        }

        public static void FmtStr(ref string Result, string Format, object[] Args) => Result = SysUtils.Format(Format, Args);

        /// <summary>
        /// Delphi format strings: %[index:][-][width][.precision]type with types d u e f g n m p s x and %%.
        /// A length-prefixed byte string argument is taken as its text.
        /// </summary>
        public static string Format(string Fmt, object[] Args)
        {
            StringBuilder sb = new StringBuilder();
            NumberFormatInfo nf = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            nf.NumberDecimalSeparator = DecimalSeparator;
            int argIndex = 0, i = 0;
            Fmt = Fmt ?? "";
            while (i < Fmt.Length)
            {
                char c = Fmt[i++];
                if (c != '%') { sb.Append(c); continue; }
                // '%%' yields one percent sign and uses no argument.
                if (i < Fmt.Length && Fmt[i] == '%') { sb.Append('%'); i++; continue; }
                int start = i;
                int num = ReadNum(Fmt, ref i);
                // Digits followed by ':' select the argument and later specs go on from it, so
                // '%1:s %0:s %s' with a and b gives b, a, then b.
                if (i < Fmt.Length && Fmt[i] == ':') { argIndex = num; i++; }
                else i = start;
                bool left = i < Fmt.Length && Fmt[i] == '-';
                if (left) i++;
                int width = ReadNum(Fmt, ref i);
                int prec = -1;
                if (i < Fmt.Length && Fmt[i] == '.') { i++; prec = ReadNum(Fmt, ref i); }
                if (i >= Fmt.Length) throw new FormatException("Format '" + Fmt + "' invalid or incompatible with argument");
                char type = char.ToLowerInvariant(Fmt[i++]);
                // A spec cut off before its type letter, or one with no argument left, raises
                // FormatException.
                if (Args == null || argIndex >= Args.Length) throw new FormatException("Format '" + Fmt + "' invalid or incompatible with argument");
                object arg = Args[argIndex++];
                string s;
                switch (type)
                {
                    // Precision pads the digits, not the sign: '%.4d' of -7 gives '-0007'.
                    case 'd': s = Convert.ToInt64(arg).ToString(CultureInfo.InvariantCulture); if (prec > 0) s = s.StartsWith("-") ? "-" + s.Substring(1).PadLeft(prec, '0') : s.PadLeft(prec, '0'); break;
                    case 'u': s = Convert.ToUInt64(arg).ToString(CultureInfo.InvariantCulture); break;
                    case 'x': s = Convert.ToInt64(arg).ToString("X", CultureInfo.InvariantCulture); if (prec > 0) s = s.PadLeft(prec, '0'); break;
                    // Precision for 'e' counts all digits while the .NET E format counts those
                    // after the point, hence prec - 1.
                    case 'e': s = ToDouble(arg).ToString("E" + (prec < 0 ? 15 : System.Math.Max(prec - 1, 0)), nf); break;
                    case 'f': s = ToDouble(arg).ToString("F" + (prec < 0 ? 2 : prec), nf); break;
                    case 'n': s = ToDouble(arg).ToString("N" + (prec < 0 ? 2 : prec), nf); break;
                    // 'm' takes CurrencyDecimals as its default precision and adds no currency
                    // symbol.
                    case 'm': s = ToDouble(arg).ToString("N" + (prec < 0 ? (int)CurrencyDecimals : prec), nf); break;
                    case 'g': s = ToDouble(arg).ToString("G" + (prec < 0 ? 15 : prec), nf); break;
                    case 'p': s = arg == null ? "00000000" : arg.GetHashCode().ToString("X8"); break;
                    case 's':
                        // byte[] arguments are read as length-prefixed strings; precision
                        // truncates, so '%.2s' of 'abc' gives 'ab'.
                        s = arg is byte[] bs ? Elrevia.Delphi.Units.System.ShortStringToString(bs) : Convert.ToString(arg, CultureInfo.InvariantCulture);
                        if (prec >= 0 && s.Length > prec) s = s.Substring(0, prec);
                        break;
                    default: throw new FormatException("Format '" + Fmt + "' invalid or incompatible with argument");
                }
                // Width pads with blanks, on the right when '-' was given; text longer than the
                // width is kept whole.
                sb.Append(left ? s.PadRight(width) : s.PadLeft(width));
            }
            return sb.ToString();
        }

        private static double ToDouble(object arg) => arg is Currency c ? (double)c : arg is TBcd b ? (double)b : Convert.ToDouble(arg, CultureInfo.InvariantCulture);

        private static int ReadNum(string s, ref int i)
        {
            int n = 0;
            while (i < s.Length && char.IsDigit(s[i])) n = n * 10 + (s[i++] - '0');
            return n;
        }

        public static TDateTime EncodeDate(ushort Year, ushort Month, ushort Day)
        {
            if (Year < 1 || Year > 9999 || Month < 1 || Month > 12 || Day < 1 || Day > DateTime.DaysInMonth(Year, Month))
                throw new ArgumentOutOfRangeException(nameof(Day), "Invalid argument to date encode");
            // The date is its day count from TDateTime.Epoch; the range check runs first so bad
            // parts raise this ArgumentOutOfRangeException rather than DateTime's own.
            return (TDateTime)(new DateTime(Year, Month, Day) - TDateTime.Epoch).TotalDays;
        }

        public static TDateTime EncodeTime(ushort Hour, ushort Min, ushort Sec, ushort MSec)
        {
            if (Hour > 23 || Min > 59 || Sec > 59 || MSec > 999)
                throw new ArgumentOutOfRangeException(nameof(Hour), "Invalid argument to time encode");
            // The time is the fraction of a day in milliseconds: 12:00:00.000 gives 43200000 /
            // 86400000 = 0.5.
            return (TDateTime)((((Hour * 60 + Min) * 60 + Sec) * 1000 + MSec) / 86400000.0);
        }

        public static void DecodeDate(TDateTime Date, ref ushort Year, ref ushort Month, ref ushort Day)
        {
            DateTime d = Date.ToDateTime();
            Year = (ushort)d.Year; Month = (ushort)d.Month; Day = (ushort)d.Day;
        }

        public static void DecodeTime(TDateTime Time, ref ushort Hour, ref ushort Min, ref ushort Sec, ref ushort MSec)
        {
            DateTime d = Time.ToDateTime();
            Hour = (ushort)d.Hour; Min = (ushort)d.Minute; Sec = (ushort)d.Second; MSec = (ushort)d.Millisecond;
        }
    }

    /// <summary>The StrUtils unit.</summary>
    public sealed class StrUtils
    {
        public static string LeftStr(string S, int Count) => Elrevia.Delphi.Units.System.Copy(S, 1, Count);
        public static string RightStr(string S, int Count)
        {
            int len = S?.Length ?? 0;
            // A Count of at least the length returns the whole string; a negative Count gives an
            // empty one.
            return Count >= len ? (S ?? "") : S.Substring(len - System.Math.Max(Count, 0));
        }
        /// <summary>1-based position of SubStr in S from Offset on, 0 when absent.</summary>
        public static int PosEx(string SubStr, string S, int Offset)
        {
            if (string.IsNullOrEmpty(SubStr) || S == null || Offset < 1 || Offset > S.Length) return 0;
            // Offset is 1-based; adding one to the 0-based IndexOf result turns 'not found' into
            // 0, and PosEx('b', 'abcb', 3) gives 4.
            return S.IndexOf(SubStr, Offset - 1, StringComparison.Ordinal) + 1;
        }
    }

    /// <summary>The Math unit.</summary>
    public sealed class Math
    {
        public static int Min(int A, int B) => A < B ? A : B;
        internal static int Sign(int V) => V < 0 ? -1 : V > 0 ? 1 : 0;
    }

    // Units the Db units initialise first; nothing of them is used beyond their start-up.
    public sealed class Classes { }
    public sealed class TypInfo { }
    public sealed class DateUtils { }
    public sealed class Types { }
    public sealed class Messages { }
}
