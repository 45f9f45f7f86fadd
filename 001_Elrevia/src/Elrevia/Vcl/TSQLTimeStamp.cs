/*
 * Holds SQL date-time values as separate calendar fields, converts them to and from TDateTime and
 * DateTime, parses them from text and formats them with Delphi-style patterns. TSQLTimeStampOffset
 * reuses TSQLTimeStamp for parsing, validation and formatting: it copies the seven date-time
 * fields in through Set and rebuilds a TSQLTimeStamp through Local, adding only the zone offset.
 * An all-zero value counts as empty and passes Validate. ToString, DayOfWeek and the TDateTime
 * conversion call Validate first, so out-of-range fields raise EConvertError before any text or
 * DateTime is produced.
 */
namespace Elrevia.Vcl
{
    using System;
    using System.Globalization;
    using System.Text;
    using Elrevia.Delphi;
    using SysUtils = Elrevia.Vcl.Units.SysUtils;

    /// <summary>The SqlTimSt date and time record; Fractions are milliseconds.</summary>
    [Serializable]
    [TUnitName("Elrevia.Vcl.SqlTimSt")]
    public struct TSQLTimeStamp
    {
        public short Year;
        public ushort Month, Day, Hour, Minute, Second;
        /// <summary>
        /// Milliseconds, 0 to 999 in a valid value.
        /// </summary>
        public uint Fractions;

        /// <summary>
        /// Goes through DateTime and FromDateTime, so anything finer than a millisecond is dropped.
        /// </summary>
        public TSQLTimeStamp(TDateTime Value) : this() { this = FromDateTime(Value.ToDateTime()); }

        public static TSQLTimeStamp Empty() => default(TSQLTimeStamp);

        internal static TSQLTimeStamp FromDateTime(DateTime d) => new TSQLTimeStamp
        {
            Year = (short)d.Year, Month = (ushort)d.Month, Day = (ushort)d.Day, Hour = (ushort)d.Hour,
            Minute = (ushort)d.Minute, Second = (ushort)d.Second, Fractions = (uint)d.Millisecond
        };

        /// <summary>
        /// Only the all-zero value counts as empty, which is exactly what Empty and default
        /// produce.
        /// </summary>
        internal bool IsEmpty => Year == 0 && Month == 0 && Day == 0 && Hour == 0 && Minute == 0 && Second == 0 && Fractions == 0;

        /// <summary>
        /// Shared by both structs so that every range failure raises the same EConvertError.
        /// </summary>
        internal static void InvalidError() =>
            throw new EConvertError(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SInvalidSqlTimeStamp"));

        /// <summary>An empty value passes; otherwise every part must lie in its calendar range.</summary>
        public void Validate()
        {
            if (IsEmpty) return;
            // Year and Month are checked first so DaysInMonth, which throws on bad input, is
            // reached only with a valid year and month; Day 29 with Month 2 passes only in a leap
            // year.
            if (Year < 1 || Year > 9999 || Month < 1 || Month > 12 || Day < 1 || Day > DateTime.DaysInMonth(Year, Month)
                || Hour > 23 || Minute > 59 || Second > 59 || Fractions > 999)
                InvalidError();
        }

        /// <summary>1 for Sunday to 7 for Saturday.</summary>
        public int DayOfWeek()
        {
            Validate();
            // DateTime.DayOfWeek counts Sunday as 0, so adding 1 gives Sunday 1 and Saturday 7.
            return (int)new DateTime(Year, Month, Day).DayOfWeek + 1;
        }

        /// <summary>"yyyy-mm-dd hh:nn[:ss[.zzz]]" or the date text of the current culture; anything else raises.</summary>
        public static bool TryParse(string S, ref TSQLTimeStamp TimeStamp)
        {
            // The invariant patterns are tried before the current culture, so text in these forms
            // reads the same whatever the locale; seconds and milliseconds are optional, and a 'T'
            // may replace the blank.
            string[] formats = { "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff" };
            string t = SysUtils.Trim(S);
            if (DateTime.TryParseExact(t, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)
                || DateTime.TryParse(t, CultureInfo.CurrentCulture, DateTimeStyles.None, out d))
            {
                // On failure TimeStamp is not written, so the caller keeps its own start value.
                TimeStamp = FromDateTime(d);
                return true;
            }
            return false;
        }

        public static TSQLTimeStamp Parse(string S)
        {
            TSQLTimeStamp r = Empty();
            // A false result becomes an EConvertError carrying the original, untrimmed text.
            if (!TryParse(S, ref r))
                throw new EConvertError(SysUtils.Format(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SCouldNotParseTimeStamp"), new object[] { S }));
            return r;
        }

        /// <summary>Delphi date/time format (yyyy yy mmmm mmm mm m dd d hh h nn n ss s zzz, 'quoted'); "" = "yyyy-mm-dd hh:nn:ss".</summary>
        public string ToString(string Format)
        {
            Validate();
            return FormatParts(string.IsNullOrEmpty(Format) ? "yyyy-mm-dd hh:nn:ss" : Format, Year, Month, Day, Hour, Minute, Second, Fractions);
        }

        public override string ToString() => ToString("");

        /// <summary>
        /// Walks the pattern in runs of one letter, case ignored, and turns each run into a field
        /// chosen by the run's length; anything that is not a known letter is copied as written.
        /// </summary>
        internal static string FormatParts(string F, int y, int mo, int d, int h, int mi, int s, uint ms)
        {
            StringBuilder sb = new StringBuilder();
            bool lastWasHour = false;
            int i = 0;
            while (i < F.Length)
            {
                char c = char.ToLowerInvariant(F[i]);
                // n is the run length: 'yyyy' gives 4, and the cases below choose their output by
                // it.
                int n = 1;
                while (i + n < F.Length && char.ToLowerInvariant(F[i + n]) == c) n++;
                // Quoted text is copied without its quotes up to the matching quote; an unclosed
                // quote copies the rest of the pattern.
                if (F[i] == '\'' || F[i] == '"')
                {
                    int end = F.IndexOf(F[i], i + 1);
                    if (end < 0) end = F.Length;
                    sb.Append(F, i + 1, end - i - 1);
                    i = end + 1;
                    continue;
                }
                switch (c)
                {
                    // Up to two y's give the last two digits (year 5 gives '05'); more give four
                    // digits.
                    case 'y': sb.Append(n <= 2 ? (y % 100).ToString("00") : y.ToString("0000")); break;
                    case 'm':
                        // A run of one or two m's right after an hour run means minutes, as in
                        // 'hh:mm' with 9:05 giving '09:05'; otherwise m is the month, with three
                        // or more letters giving the current culture's abbreviated or full month
                        // name.
                        if (lastWasHour && n <= 2) sb.Append(n == 2 ? mi.ToString("00") : mi.ToString());
                        else sb.Append(n >= 4 ? CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(mo) : n == 3 ? CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(mo) : n == 2 ? mo.ToString("00") : mo.ToString());
                        break;
                    case 'd': sb.Append(n >= 2 ? d.ToString("00") : d.ToString()); break;
                    case 'h': sb.Append(n >= 2 ? h.ToString("00") : h.ToString()); break;
                    case 'n': sb.Append(n >= 2 ? mi.ToString("00") : mi.ToString()); break;
                    case 's': sb.Append(n >= 2 ? s.ToString("00") : s.ToString()); break;
                    // 'zzz' pads milliseconds to three digits (7 gives '007'); a shorter run
                    // prints the bare number.
                    case 'z': sb.Append(n >= 3 ? ms.ToString("000") : ms.ToString()); break;
                    default: sb.Append(F, i, n); break;
                }
                // Blanks and colons leave the flag as it was, so in 'h:m' and 'hh mm' the m still
                // reads as minutes; any other unquoted run clears it.
                if (c != ' ' && c != ':') lastWasHour = c == 'h';
                i += n;
            }
            return sb.ToString();
        }

        public static explicit operator TSQLTimeStamp(TDateTime Value) => new TSQLTimeStamp(Value);

        /// <summary>An empty value is 0; otherwise it must be valid.</summary>
        public static explicit operator TDateTime(TSQLTimeStamp Value)
        {
            // The empty value maps to TDateTime 0 instead of raising.
            if (Value.IsEmpty) return (TDateTime)0;
            Value.Validate();
            return TDateTime.FromDateTime(new DateTime(Value.Year, Value.Month, Value.Day, Value.Hour, Value.Minute, Value.Second, (int)Value.Fractions));
        }
    }

    /// <summary>A TSQLTimeStamp with the offset of its time zone from UTC.</summary>
    [Serializable]
    [TUnitName("Elrevia.Vcl.SqlTimSt")]
    public struct TSQLTimeStampOffset
    {
        public short Year;
        public ushort Month, Day, Hour, Minute, Second;
        public uint Fractions;
        public short TimeZoneHour, TimeZoneMinute;

        /// <summary>The local time Value with the local zone's offset at that time.</summary>
        public TSQLTimeStampOffset(TDateTime Value) : this()
        {
            DateTime d = Value.ToDateTime();
            // The offset is taken for that very moment, so any daylight saving in force at Value
            // is included.
            TimeSpan off = TimeZoneInfo.Local.GetUtcOffset(d);
            Set(TSQLTimeStamp.FromDateTime(d));
            TimeZoneHour = (short)off.Hours;
            // TimeSpan gives both parts with the offset's sign, so -3:30 yields Hours -3 and
            // Minutes -30; only the hour keeps the sign, and the stored pair is -3 and 30.
            TimeZoneMinute = (short)Math.Abs(off.Minutes);
        }

        private void Set(TSQLTimeStamp t)
        {
            Year = t.Year; Month = t.Month; Day = t.Day; Hour = t.Hour; Minute = t.Minute; Second = t.Second; Fractions = t.Fractions;
        }

        private TSQLTimeStamp Local => new TSQLTimeStamp { Year = Year, Month = Month, Day = Day, Hour = Hour, Minute = Minute, Second = Second, Fractions = Fractions };

        public static TSQLTimeStampOffset Empty() => default(TSQLTimeStampOffset);

        /// <summary>The date and time as TSQLTimeStamp.Validate, the offset within -12:59..+14:59.</summary>
        public void Validate()
        {
            Local.Validate();
            // The offset is checked after the date, so an empty date with a zero offset still
            // passes.
            if (TimeZoneHour < -12 || TimeZoneHour > 14 || TimeZoneMinute < 0 || TimeZoneMinute > 59)
                TSQLTimeStamp.InvalidError();
        }

        /// <summary>A TSQLTimeStamp text followed by an offset "+hh:mm" or "-hh:mm" (none = +00:00).</summary>
        public static bool TryParse(string S, ref TSQLTimeStampOffset TimeStampOffset)
        {
            string t = SysUtils.Trim(S);
            short zh = 0, zm = 0;
            // The offset starts at the last sign in the text; requiring k > 10 keeps the hyphens
            // of the leading yyyy-mm-dd date, at indexes 4 and 7, from being taken for it.
            int k = Math.Max(t.LastIndexOf('+'), t.LastIndexOf('-'));
            // The suffix must be exactly sign, two digits, colon, two digits at the very end;
            // NumberStyles.None accepts digits only.
            if (k > 10 && t.Length - k == 6 && t[k + 3] == ':'
                && short.TryParse(t.Substring(k + 1, 2), NumberStyles.None, CultureInfo.InvariantCulture, out zh)
                && short.TryParse(t.Substring(k + 4, 2), NumberStyles.None, CultureInfo.InvariantCulture, out zm))
            {
                if (t[k] == '-') zh = (short)-zh;
                // The text before the sign may end in a blank, which TSQLTimeStamp.TryParse trims.
                t = t.Substring(0, k);
            }
            else { zh = 0; zm = 0; }
            TSQLTimeStamp ts = TSQLTimeStamp.Empty();
            if (!TSQLTimeStamp.TryParse(t, ref ts)) return false;
            TSQLTimeStampOffset r = default(TSQLTimeStampOffset);
            r.Set(ts);
            r.TimeZoneHour = zh;
            r.TimeZoneMinute = zm;
            TimeStampOffset = r;
            return true;
        }

        public static TSQLTimeStampOffset Parse(string S)
        {
            TSQLTimeStampOffset r = Empty();
            if (!TryParse(S, ref r))
                throw new EConvertError(SysUtils.Format(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SCouldNotParseTimeStamp"), new object[] { S }));
            return r;
        }

        public string ToString(string Format)
        {
            Validate();
            string text = TSQLTimeStamp.FormatParts(string.IsNullOrEmpty(Format) ? "yyyy-mm-dd hh:nn:ss" : Format, Year, Month, Day, Hour, Minute, Second, Fractions);
            // The offset follows a blank with an explicit sign: hour -5 with minute 30 gives '
            // -05:30', and a zero offset gives ' +00:00'.
            return text + (TimeZoneHour < 0 ? " -" : " +") + Math.Abs((int)TimeZoneHour).ToString("00") + ":" + TimeZoneMinute.ToString("00");
        }

        public override string ToString() => ToString("");
    }
}
