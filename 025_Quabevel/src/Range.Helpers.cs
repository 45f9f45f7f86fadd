using System;

namespace Quabevel
{
	internal static class Range
	{
		public static int Span<T>( this Range<T> r )
		where T : IFormattable
		{
			if( r.IsEmpty() ) throw new InvalidOperationException( "Range is Empty." );
			// Inclusive count of values, so Min 3 and Max 7 give 5. The dynamic subtraction is
			// resolved at run time, so T must support arithmetic.
			return (int)((dynamic)r.Max - r.Min + 1);
		}

		#region approximation
		// https://stackoverflow.com/a/1611995

		/// <summary>
		/// For Floating-Point value.
		/// </summary>
		public static bool IsWithinToleranceOf( double v, double target, double tolerance )
		{
			// Taking the absolute value of tolerance lets a negative tolerance behave like a
			// positive one.
			return Math.Abs(v - target) <= Math.Abs(tolerance);
		}

		/// <summary>
		/// For Floating-Point value.
		/// </summary>
		/// <param name="ratio">0 - 1</param>
		public static bool IsWithinRatioOf( double v, double target, double ratio )
		{
			// The allowed deviation scales with target, so a target of zero only matches v
			// exactly.
			return IsWithinToleranceOf( v, target, target * ratio );
		}

		/// <summary>
		/// For Floating-Point value.
		/// </summary>
		/// <param name="percentage">0 - 100</param>
		public static bool IsWithinPercentageOf( double v, double target, double percentage )
		{
			return IsWithinRatioOf( v, target, percentage / 100.0 );
		}
		#endregion
	}
}
