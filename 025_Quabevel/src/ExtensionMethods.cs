using System;
using System.Collections;
using System.Linq;
using Quabevel.USB;

namespace Quabevel
{
    /// <summary>
    /// Small helpers used by the api facade: set membership, readable enum/dictionary text and
    /// pixel format sizes.
    /// </summary>
    internal static class ExtensionMethods
    {
        /// <summary>
        /// True if v equals one of the given values, e.g. p.In(A, B).
        /// </summary>
        public static bool In<T>(this T v, params T[] values)
        {
            return values.Contains(v);
        }

        /// <summary>
        /// Name and number of an enum value, e.g. "CameraNotFound (0x12)". Flags that share a bit
        /// print all their names, so the number is what identifies the value.
        /// </summary>
        public static string Format(this Enum e)
        {
            return string.Format("{0} (0x{1:X})", e, Convert.ToUInt64(e));
        }

        /// <summary>
        /// "key: value" entries joined by sep.
        /// </summary>
        public static string Format(this IDictionary d, string sep)
        {
            return string.Join(sep, d.Keys.Cast<object>().Select(k => k + ": " + d[k]));
        }

        public static int GetBitsPerPixel(this LucamNative.LucamPixelFormat pf)
        {
            switch (pf)
            {
                case LucamNative.LucamPixelFormat.PF_8: return 8;
                case LucamNative.LucamPixelFormat.PF_16: return 16;
                case LucamNative.LucamPixelFormat.PF_YUV422: return 16;
                case LucamNative.LucamPixelFormat.PF_24: return 24;
                case LucamNative.LucamPixelFormat.PF_32: return 32;
                case LucamNative.LucamPixelFormat.PF_48: return 48;
                default: throw new ArgumentException("No pixel size for pixel format " + pf);
            }
        }

        public static int GetBytesPerPixel(this LucamNative.LucamPixelFormat pf)
        {
            return pf.GetBitsPerPixel() / 8;
        }
    }

    /// <summary>
    /// Trace output for one DebugContexts area, compiled in DEBUG builds only.
    /// </summary>
    internal static class DebugLog
    {
        [System.Diagnostics.Conditional("DEBUG")]
        public static void WriteLine(DebugContexts context, string message)
        {
            System.Diagnostics.Trace.WriteLine(message, context.ToString());
        }
    }
}
