/*
 * Range<T> is a closed numeric interval [Min, Max] that can be built from bounds, a single value,
 * a string or a sequence, then parsed, formatted, tested, combined and scaled. The bounds are held
 * as dynamic, so comparisons and arithmetic on T are resolved at runtime rather than through
 * generic constraints. An interval whose Max is below its Min counts as empty, and every operation
 * checks for that before using the bounds. Full takes the MinValue and MaxValue constants of T,
 * and ToString and Parse share the "[a, b]", "[a]", "[]" and "[*]" forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Quabevel
{
    public class Range<T> : IFormattable where T:IFormattable
    {
        /// <summary>
        /// Dynamic storage lets operators such as &lt;, + and / apply to T; the Min and Max
        /// properties cast back to T on read.
        /// </summary>
        protected dynamic min;
        public T Min { get { return (T)min; } set { this.min = value; } }
        protected dynamic max;
        public T Max { get { return (T)max; } set { this.max = value; } }
        private void SetBounds(T min, T max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// Any range whose Max is less than its Min is empty; this instance uses 0 and -1.
        /// </summary>
        public static Range<T> Empty = new Range<T>();
        /// <summary>
        /// Reads the MinValue and MaxValue constant fields of T by reflection, so T must be a type
        /// that declares both as constants, such as int or double.
        /// </summary>
        public static Range<T> Full = new Range<T>((T)typeof(T).GetField("MinValue").GetRawConstantValue(), (T)typeof(T).GetField("MaxValue").GetRawConstantValue());
        public Range() {
            this.min = 0;
            this.max = -1;
        }
        public Range(T min, T max) {
            SetBounds(min, max);
        }
        public Range(T value)
        {
            SetBounds(value,value);
        }
        public Range(string s)
        {
            var r = Parse(s);
            SetBounds(r.Min, r.Max);
        }
        /// <param name="v">values can be any numeric type, will be converted to double for determining ranges.</param>
        public Range(IEnumerable v)
        {
            // Starting at the inverted extremes lets the first value set both bounds; an empty
            // sequence leaves Max below Min, so the result is empty.
            min = Full.Max;
            max = Full.Min;
            foreach(var t in v)
            {
                var value = Convert.ToDouble(t);
                max = (T)Math.Max(max, value);
                min = (T)Math.Min(min, value);
            }
        }

        /// <summary>
        /// Covers indices start through end inclusive; for start 2 and end 4 it reads v[2], v[3]
        /// and v[4].
        /// </summary>
        public Range(IList v, int start, int end)
        {
            min = Full.Max;
            max = Full.Min;
            for(int i = start; i <= end; i++)
            {
                var t = v[i];
                var value = Convert.ToDouble(v[i]);
                max = (T)Math.Max(max, value);
                min = (T)Math.Min(min, value);
            }
        }
        public string ToString(string format, IFormatProvider formatProvider = null)
        {
            // Full is checked first, then Empty, then a single value; [3,3] prints as "[3]" and
            // [1,5] as "[1, 5]", which Parse accepts back.
            if (IsFull()) return "[*]";
            if (IsEmpty()) return "[]";
            string s = Min.ToString(format, formatProvider);
            if(min!=max)s+=", "+Max.ToString(format, formatProvider);
            return "["+s+"]";
        }
        public override string ToString()
        {
            return ToString(null, null);
        }

        public static Range<T> Parse(string s)
        {
            // Brackets are optional but must come as a pair, so "[1,5" throws and "1,5" and
            // "[1,5]" both parse.
            s = s.Trim();
            var open = s.StartsWith("[");
            var close = s.EndsWith("]");
            if (open != close)
            {
                throw new FormatException("The format for a Range is [n1,n2], brackets optional but must be matched.");
            };
            if (open)
            {
                if (close)
                {
                    s = s.Substring(1, s.Length - 2).Trim();
                }
            }
            // After the brackets are stripped, "" and "[]" give Empty and "*" gives Full.
            if (s.Length == 0) return Empty;//empty range
            if (s == "*") return Full;//full range

            var vals = s.Split(",".ToCharArray());

            if (vals.Length > 2) throw new FormatException("The format for a Range is [n1,n2], brackets optional but must be matched.");
            if (vals.Length == 2)
            {
                // A blank side gives a single-value range, so "4," and ",4" both give [4]; ","
                // alone gives Empty.
                if (vals[0].Length == 0 && vals[1].Length == 0) return Empty;
                if (vals[1].Length == 0) return new Range<T>(Conversions.Parse<T>(vals[0]));
                if (vals[0].Length == 0) return new Range<T>(Conversions.Parse<T>(vals[1]));
                return new Range<T>(Conversions.Parse<T>(vals[0]), Conversions.Parse<T>(vals[1]));
            }
            return new Range<T>(Conversions.Parse<T>(s));
        }
        public static bool TryParse(string s, out Range<T> value)
        {
            try
            {
                value = Parse(s);
                return true;
            }
            catch
            {
                // Any exception from Parse, including one from Conversions.Parse, is turned into
                // false, and value is set to Empty.
                value = Empty;
                return false;
            }
        }

        public static bool TryParse(string s, System.Globalization.NumberStyles numberStyles, IFormatProvider fmtProvider, out Range<T> value)
        {
            // Forwards only the string, so the number styles and format provider do not change the
            // result.
            return TryParse(s, out value);
        }

        public T Mid
        {
            get
            {
                if (IsEmpty()) throw new InvalidOperationException("Range is Empty.");
                // With an integer T the division truncates, so [2,7] gives 4.
                return (min + max) / 2;
            }
        }

        public T Length
        {
            get
            {
                if (IsEmpty()) throw new InvalidOperationException("Range is Empty.");
                return max - min;
            }
        }
        [Obsolete("use Length()")]
        public bool IsExact()
        {
            return (max - min) == 0;
        }
        /// <summary>
        /// Emptiness is determined only by the bounds being inverted, so any range with Max below
        /// Min counts as empty, not just the Empty instance.
        /// </summary>
        public bool IsEmpty()
        {
            return max < min;
        }
        public bool IsFull()
        {
            // Uses the == operator, so a separately built range with the same bounds as Full also
            // counts as full.
            return this == Full;
        }

        [Obsolete("use Contains()")]
        public bool IsInRange(double value)
        {
            return Contains(value);
        }

        public bool Contains(double value)
        {
            return (value >= min && value <= max);
        }
        public bool Contains(Range<T> r2)
        {
            // An empty range counts as contained in any range, even an empty one; a non-empty one
            // is never inside an empty one.
            if (r2.IsEmpty()) return true;
            if (IsEmpty()) return false;
            return ((dynamic)r2.Min >= Min && (dynamic)r2.Max <= Max);
        }
        public Range<T> Union(T min2, T max2)
        {
            // An inverted pair (max2 < min2) is treated as empty and leaves this range as it is.
            if(IsEmpty())return new Range<T>(min2,max2);
            if ((dynamic)max2 < min2) return this;
            object mi = min;
            object ma = max;
            bool change = false;
            if (min2 < min)
            {
                mi = min2;
                change = true;
            }
            if (max2 > max)
            {
                ma = max2;
                change = true;
            }
            // Returns this instance when neither bound widens; [1,5] united with [3,8] gives a new
            // range [1,8].
            return change ? new Range<T>((T)mi, (T)ma) : this;
        }

        public Range<T> Union(T value)
        {
            return Union(value, value);
        }
        public Range<T> Union(Range<T> range2)
        {
            if (IsEmpty()) return range2;
            if (range2.IsEmpty()) return this;
            return Union(range2.Min, range2.Max);
        }
        public Range<T> Intersect(Range<T> r2)
        {
            // Disjoint ranges give Empty; otherwise the overlap is the larger Min to the smaller
            // Max, so [1,5] and [3,8] give [3,5].
            if (IsEmpty() || r2.IsEmpty() || ((this.min > r2.max) || (r2.min > this.max))) return Range<T>.Empty;
            return new Range<T>((Math.Max(this.min, r2.min)), (Math.Min(this.max, r2.max)));
        }
        public bool Intersects(Range<T> r2)
        {
            // Any empty intersection equals Empty under ==, whatever its bounds.
            return Intersect(r2) != Empty;
        }
        public static Range<T> FromTolerance(T value, double d)
        {
            // Widens by d on each side: value 10 and d 2 give [8,12].
            return new Range<T>((T)(value - (dynamic)d), (T)(value + (dynamic)d));
        }

        public static Range<T> FromRatio(T value, double r)
        {
            // The tolerance is value times r: value 10 and r 0.1 give a tolerance of 1 and the
            // range [9,11].
            return FromTolerance(value, value * (dynamic)r);
        }

        public static Range<T> FromPercentage(T value, double p)
        {
            // Converts the percentage to a ratio: value 10 and p 5 give a ratio of 0.05, a
            // tolerance of 0.5 and, for double, [9.5,10.5].
            return FromRatio(value, p / 100);
        }

        #region Overrides
        public static bool operator ==(Range<T> left, Range<T> right)
        {
            if (ReferenceEquals(left, null) && ReferenceEquals(right, null))
            {
                return true;
            }
            if (ReferenceEquals(left,null) || ReferenceEquals(right,null))
            {
                return false;
            }
            // Every pair of empty ranges is equal, whatever their stored bounds.
            if(left.IsEmpty() && right.IsEmpty())
            {
                return true;
            }
            return left.min == right.min && left.max == right.max;
        }
        public static bool operator !=(Range<T> left, Range<T> right)
        {
            return !(left == right);
        }
        public override bool Equals(object obj)
        {
            return (obj is Range<T> && this==(Range<T>)obj);
        }
        public override int GetHashCode()
        {
            int hash = 17;
            // Combines the hashes of both bounds with the constants 17 and 23.
            hash = hash * 23 + min.GetHashCode();
            hash = hash * 23 + max.GetHashCode();
            return hash;
        }

        public static Range<T> operator *(Range<T> left, double multiplier)
        {
            // Empty ranges are returned as they are; otherwise each bound is scaled, so [2,4] * 3
            // gives [6,12].
            if (left.IsEmpty()) return left;
            return new Range<T>((T)(left.min* multiplier),(T)(left.max*multiplier));
        }

        public static Range<T> operator *(double multiplier, Range<T> right)
        {
            if (right.IsEmpty()) return right;
            return new Range<T>((T)(right.min* multiplier),(T)(right.max* multiplier));
        }
        public static Range<T> operator +(Range<T> left, double addend)
        {
            if (left.IsEmpty()) return left;
            // Shifts both bounds by the same amount, so the length stays the same: [2,4] + 1 gives
            // [3,5].
            return new Range<T>((T)(left.min+ addend),(T)(left.max+ addend));
        }
        public static Range<T> operator -(Range<T> left, double subtrahend)
        {
            if (left.IsEmpty()) return left;
            return new Range<T>((T)(left.min- subtrahend),(T)(left.max- subtrahend));
        }
        public static Range<T> operator /(Range<T> left, double divisor)
        {
            if (left.IsEmpty()) return left;
            // Divides each bound; for double, [2,4] / 2 gives [1,2].
            return new Range<T>((T)(left.min/ divisor),(T)(left.max/ divisor));
        }

        #endregion
    }
}
