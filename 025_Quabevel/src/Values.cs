using System.Collections;

namespace Quabevel
{
	internal class Values
	{
		/// <summary>
		/// Changes and returns the same sum array; image needs at least sum.Length items, and any
		/// extra are ignored.
		/// </summary>
		public static int[] SubtractImage(int[] sum, byte[]	  image	)
		{
			var l = sum.Length;
			for(var i = 0; i < l; ++i)
				sum[i] -= image[i];
			return sum;
		}
		
		public static int[] SubtractImage(int[] sum, ushort[] image)
		{
			var l = sum.Length;
			for(var i = 0; i < l; ++i)
				sum[i] -= image[i];
			return sum;
		}
		
		#region Enumerable Max / Min
		/// <summary>
		/// The first item seeds the result and the strict comparison keeps the earliest index on
		/// ties, e.g. {3,7,7} gives 7 at index 1; empty input gives 0 at index 0.
		/// </summary>
		public static double Max(IEnumerable v, out int maxIndex)
		{
			var first = false;
			double htm = 0;
			var i = 0;
			maxIndex = 0;
			double d;

			foreach( var o in v )
			{
				d = System.Convert.ToDouble(o);

				if( !first || d > htm )
				{
					htm = d;
					first = true;
					maxIndex = i;
				}
				++i;
			}
			return htm;
		}

		/// <summary>
		/// Mirrors Max: the earliest lowest item wins, and empty input gives 0 at index 0.
		/// </summary>
		public static double Min(IEnumerable v, out int minIndex)
		{
			var first = false;
			double lm = 0; // lowest so far
			var i = 0;
			minIndex = 0;
			double d;

			foreach( var o in v )
			{
				d = System.Convert.ToDouble(o);

				if( !first || d < lm )
				{
					lm = d;
					minIndex = i;
					first = true;
				}
				++i;
			}
			return lm;
		}
		
		public static double Max(IEnumerable v)
		{
			int maxIndex;
			return Max(v, out maxIndex);
		}

		public static double Min(IEnumerable v )
		{
			int minIndex;
			return Min(v, out minIndex);
		}
		public static int MaxIndex(IEnumerable v)
		{
			int maxIndex;
			Max(v, out maxIndex);
			return maxIndex;
		}
		public static int MinIndex(IEnumerable v)
		{
			int minIndex;
			Min(v, out minIndex);
			return minIndex;
		}
		
		/// <summary>
		/// Mixed numeric arguments work, e.g. Min(2, 1.5f) gives 1.5.
		/// </summary>
		public static double Min( params object[] values )
		{
			return Min( values as IEnumerable );
		}

		public static double Max( params object[] values )
		{
			return Max( values as IEnumerable );
		}
		#endregion
	}
}
