/*
 * Wraps the TSQLTimeStamp and TSQLTimeStampOffset records as boxed variant objects, and converts
 * them to and from strings, TDateTime and UTC or local time. Most methods pass straight through to
 * the record's own Parse, TryParse, ToString, Validate, Empty or cast operators. Only the
 * offset-to-TDateTime conversions, the emptiness test and the time zone shifts do their own field
 * work. The static constructor fills the adjustment tables and runs the class constructors this
 * code relies on. It then registers both records as custom variant types, and VarSQLTimeStamp and
 * VarSQLTimeStampOffset return the codes it stores.
 */
using System;
using System.Runtime.InteropServices;
using Elrevia.Delphi;
using Elrevia.Vcl;

namespace Elrevia.Vcl.Units
{
	public sealed class SqlTimSt
	{
		/// <summary>
		/// The static constructor fills these with paired signed amounts: IncrementAmount holds 1
		/// and -1, and each Adjust table holds the negative and positive unit count, such as -12
		/// and 12 for months.
		/// </summary>
		internal static readonly int[] IncrementAmount;
		internal static readonly int[] AdjustMonthAmt;
		internal static readonly int[] AdjustHoursAmt;
		internal static readonly int[] AdjustMinutesAmt;
		internal static readonly int[] AdjustSecondsAmt;
		/// <summary>
		/// Holds the code that Variants.RegisterCustomVariantType returned for TSQLTimeStamp; it
		/// stays 0 until RegisterVariantTypes has run.
		/// </summary>
		internal static int FVarType;
		internal static int FVarTypeOffset;
		[return: Elrevia.Vcl.Variant]
		public static object VarSQLTimeStampCreate([In] string AValue)
		{
			return TSQLTimeStamp.Parse(AValue);
		}
		[return: Elrevia.Vcl.Variant]
		public static object VarSQLTimeStampCreate([In] TDateTime AValue)
		{
			return new TSQLTimeStamp(AValue);
		}
		/// <summary>
		/// Every variant is just the boxed record, so the object-returning overloads all funnel
		/// through this assignment.
		/// </summary>
		public static void VarSQLTimeStampCreate([Elrevia.Vcl.Variant] ref Object aDest, [In] TSQLTimeStamp ASQLTimeStamp)
		{
			aDest = ASQLTimeStamp;
		}
		[return: Elrevia.Vcl.Variant]
		public static object VarSQLTimeStampCreate()
		{
			object result = default;
			// With no argument, the variant holds the record that TSQLTimeStamp.Empty returns.
			VarSQLTimeStampCreate(ref result, TSQLTimeStamp.Empty());
			return result;
		}
		[return: Elrevia.Vcl.Variant]
		public static object VarSQLTimeStampCreate([In] TSQLTimeStamp ASQLTimeStamp)
		{
			object result = default;
			VarSQLTimeStampCreate(ref result, ASQLTimeStamp);
			return result;
		}
		public static int VarSQLTimeStamp()
		{
			return FVarType;
		}
		/// <summary>
		/// The type test is true only for a boxed TSQLTimeStamp; null or any other type gives
		/// false.
		/// </summary>
		public static bool VarIsSQLTimeStamp([In] [Elrevia.Vcl.Variant] object aValue)
		{
			return aValue is TSQLTimeStamp;
		}
		public static TSQLTimeStamp VarToSQLTimeStamp([In] [Elrevia.Vcl.Variant] object aValue)
		{
			// Unboxing throws InvalidCastException when aValue holds another type, and
			// NullReferenceException when it is null.
			return (TSQLTimeStamp)aValue;
		}
		public static TSQLTimeStampOffset VarToSQLTimeStampOffset([In] [Elrevia.Vcl.Variant] object aValue)
		{
			return (TSQLTimeStampOffset)aValue;
		}

		[return: Elrevia.Vcl.Variant]
		public static object VarSQLTimeStampOffsetCreate([In] string AValue)
		{
			return TSQLTimeStampOffset.Parse(AValue);
		}
		[return: Elrevia.Vcl.Variant]
		public static object VarSQLTimeStampOffsetCreate([In] TDateTime AValue)
		{
			return new TSQLTimeStampOffset(AValue);
		}
		public static void VarSQLTimeStampOffsetCreate([Elrevia.Vcl.Variant] ref Object aDest, [In] TSQLTimeStampOffset ASQLTimeStampOffset)
		{
			aDest = ASQLTimeStampOffset;
		}
		[return: Elrevia.Vcl.Variant]
		public static object VarSQLTimeStampOffsetCreate()
		{
			object result = default;
			VarSQLTimeStampOffsetCreate(ref result, TSQLTimeStampOffset.Empty());
			return result;
		}
		[return: Elrevia.Vcl.Variant]
		public static object VarSQLTimeStampOffsetCreate([In] TSQLTimeStampOffset ASQLTimeStampOffset)
		{
			object result = default;
			VarSQLTimeStampOffsetCreate(ref result, ASQLTimeStampOffset);
			return result;
		}
		public static int VarSQLTimeStampOffset()
		{
			return FVarTypeOffset;
		}
		public static bool VarIsSQLTimeStampOffset([In] [Elrevia.Vcl.Variant] object aValue)
		{
			return aValue is TSQLTimeStampOffset;
		}
		/// <summary>
		/// The format string goes unchanged to the record's ToString, so its rules decide which
		/// patterns are accepted.
		/// </summary>
		public static string SQLTimeStampToStr([In] string Format, TSQLTimeStamp DateTime)
		{
			return DateTime.ToString(Format);
		}
		public static bool TryStrToSQLTimeStamp([In] string S, ref TSQLTimeStamp TimeStamp)
		{
			return TSQLTimeStamp.TryParse(S, ref TimeStamp);
		}
		public static TSQLTimeStamp StrToSQLTimeStamp([In] string S)
		{
			return TSQLTimeStamp.Parse(S);
		}
		public static TSQLTimeStamp DateTimeToSQLTimeStamp([In] TDateTime DateTime)
		{
			// The cast operators defined on TSQLTimeStamp carry out this conversion and the
			// reverse one below.
			return (TSQLTimeStamp)DateTime;
		}
		public static TDateTime SQLTimeStampToDateTime([In] TSQLTimeStamp DateTime)
		{
			return (TDateTime)DateTime;
		}
		public static int SQLDayOfWeek([In] TSQLTimeStamp DateTime)
		{
			return DateTime.DayOfWeek();
		}
		public static void CheckSqlTimeStamp([In] TSQLTimeStamp ASQLTimeStamp)
		{
			ASQLTimeStamp.Validate();
		}

		public static TSQLTimeStamp NullSQLTimeStamp()
		{
			return TSQLTimeStamp.Empty();
		}
		public static string SQLTimeStampOffsetToStr([In] string Format, TSQLTimeStampOffset DateTime)
		{
			return DateTime.ToString(Format);
		}

		public static bool TryStrToSQLTimeStampOffset([In] string S, ref TSQLTimeStampOffset TimeStampOffset)
		{
			return TSQLTimeStampOffset.TryParse(S, ref TimeStampOffset);
		}
		public static TSQLTimeStampOffset StrToSQLTimeStampOffset([In] string S)
		{
			return TSQLTimeStampOffset.Parse(S);
		}

		public static TSQLTimeStampOffset DateTimeToSQLTimeStampOffset([In] TDateTime DateTime)
		{
			TSQLTimeStampOffset result = default;
			ushort A = 0, B = 0;
			// Month and day decode straight into the result's fields; the year passes through A
			// because Year is a short, and the checked cast throws OverflowException above 32767.
			SysUtils.DecodeDate(DateTime, ref A, ref result.Month, ref result.Day);
			result.Year = checked((short)A);
			// Milliseconds land in B and become Fractions; for example, a time of 13:05:07.250
			// gives Hour 13, Minute 5, Second 7 and Fractions 250.
			SysUtils.DecodeTime(DateTime, ref result.Hour, ref result.Minute, ref result.Second, ref B);
			result.Fractions = B;
			// Both zone fields are zero, so the TDateTime is taken as being at offset zero.
			result.TimeZoneHour = 0;
			result.TimeZoneMinute = 0;
			return result;
		}
		internal static bool IsEmptyTimeStampOffset(TSQLTimeStampOffset DateTime)
		{
			// Every field must be zero, the zone fields included; a single nonzero field makes the
			// value non-empty.
			return DateTime.Year == 0 && DateTime.Month == 0 && DateTime.Day == 0 &&
				DateTime.Hour == 0 && DateTime.Minute == 0 && DateTime.Second == 0 &&
				DateTime.Fractions == 0 && DateTime.TimeZoneHour == 0 && DateTime.TimeZoneMinute == 0;
		}
		public static TDateTime SQLTimeStampOffsetToDateTime([In] TSQLTimeStampOffset DateTime)
		{
			TDateTime result;
			// An all-zero value maps to TDateTime 0, so month 0 and day 0 never reach EncodeDate.
			if (IsEmptyTimeStampOffset(DateTime))
			{
				result = (TDateTime)0;
			}
			else
			{
				// A negative Year makes this checked cast throw. The zone fields are ignored, so
				// the result keeps the stored wall-clock time.
				result = SysUtils.EncodeDate(checked((ushort)DateTime.Year), DateTime.Month, DateTime.Day);
				// A negative TDateTime counts its time of day away from zero, so the time is
				// subtracted there; for example, day -2 at 6:00 (0.25) gives -2.25 rather than
				// -1.75.
				if (result >= (TDateTime)0)
				{
					result = (TDateTime)(result + SysUtils.EncodeTime(DateTime.Hour, DateTime.Minute, DateTime.Second, checked((ushort)DateTime.Fractions)));
				}
				else
				{
					result = (TDateTime)(result - SysUtils.EncodeTime(DateTime.Hour, DateTime.Minute, DateTime.Second, checked((ushort)DateTime.Fractions)));
				}
			}
			return result;
		}

		public static void CheckSqlTimeStampOffset([In] TSQLTimeStampOffset ASQLTimeStampOffset)
		{
			ASQLTimeStampOffset.Validate();
		}
		public static TSQLTimeStampOffset NullSQLTimeStampOffset()
		{
			return TSQLTimeStampOffset.Empty();
		}
		public static TSQLTimeStamp LocalToUTC(ref TTimeZone TZInfo, ref TSQLTimeStamp Value)
		{
			TSQLTimeStamp result = default;
			// Fractions is taken as milliseconds, so the DateTime constructor throws
			// ArgumentOutOfRangeException above 999. The Kind is Unspecified, so ToUniversalTime
			// treats the value as the system's local time.
			DateTime ADateTime = new DateTime(Value.Year, Value.Month, Value.Day, Value.Hour, Value.Minute, Value.Second, checked((int)Value.Fractions)).ToUniversalTime();
			result.Year = checked((short)ADateTime.Year);
			result.Month = checked((ushort)ADateTime.Month);
			result.Day = checked((ushort)ADateTime.Day);
			result.Hour = checked((ushort)ADateTime.Hour);
			result.Minute = checked((ushort)ADateTime.Minute);
			result.Second = checked((ushort)ADateTime.Second);
			// The result keeps only whole milliseconds, matching what went in.
			result.Fractions = checked((uint)ADateTime.Millisecond);
			return result;
		}
		public static TSQLTimeStamp UTCToLocal(ref TTimeZone TZInfo, ref TSQLTimeStamp Value)
		{
			TSQLTimeStamp result = default;
			// With an Unspecified Kind, ToLocalTime treats the value as UTC and shifts it into the
			// system's local zone.
			DateTime ADateTime = new DateTime(Value.Year, Value.Month, Value.Day, Value.Hour, Value.Minute, Value.Second, checked((int)Value.Fractions)).ToLocalTime();
			result.Year = checked((short)ADateTime.Year);
			result.Month = checked((ushort)ADateTime.Month);
			result.Day = checked((ushort)ADateTime.Day);
			result.Hour = checked((ushort)ADateTime.Hour);
			result.Minute = checked((ushort)ADateTime.Minute);
			result.Second = checked((ushort)ADateTime.Second);
			result.Fractions = checked((uint)ADateTime.Millisecond);
			return result;
		}
		public static void RegisterVariantTypes()
		{
			// The returned codes are stored so that VarSQLTimeStamp and VarSQLTimeStampOffset can
			// report them later.
			FVarType = Variants.RegisterCustomVariantType(typeof(TSQLTimeStamp));
			FVarTypeOffset = Variants.RegisterCustomVariantType(typeof(TSQLTimeStampOffset));
		}
		static SqlTimSt()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SqlTimSt).TypeHandle);
			// The tables are filled before any registration, so they are set by the time other
			// code can reach this class.
			IncrementAmount = new int[] {
				1,
				-1
			}
			;
			AdjustMonthAmt = new int[] {
				-12,
				12
			}
			;
			AdjustHoursAmt = new int[] {
				-24,
				24
			}
			;
			AdjustMinutesAmt = new int[] {
				-60,
				60
			}
			;
			AdjustSecondsAmt = new int[] {
				-60,
				60
			}
			;
			// These calls run the dependent units' class constructors first, so Variants and the
			// others are initialized before RegisterVariantTypes calls into them.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Delphi.Units.System).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Variants).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DBConsts).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SysUtils).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DateUtils).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Math).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TypInfo).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Classes).TypeHandle);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Types).TypeHandle);
			// Registration comes last, so the first access to SqlTimSt finds both variant codes
			// already set.
			Elrevia.Vcl.Units.SqlTimSt.RegisterVariantTypes();
		}

	}
}
