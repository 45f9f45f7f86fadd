/*
 * Declares a one-byte, fieldless TTimeZone struct whose static constructor makes sure the SqlTimSt
 * unit's type initializer has run before GetTimeZone can be called.
 */
namespace Elrevia.Vcl
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Time zone data
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1)]
    [Elrevia.Delphi.TUnitName("Elrevia.Vcl.SqlTimSt")]
    public struct TTimeZone
    {
        /// <summary>
        /// Get the current runtime time zone
        /// </summary>
        /// <returns>Time zone</returns>
        public static TTimeZone GetTimeZone()
        {
            // The struct has no instance fields, so this uninitialized local counts as definitely
            // assigned and the returned value carries no data.
            TTimeZone result;

            return result;
        }

        /// <summary>
        /// Runs before the first use of a static member such as GetTimeZone.
        /// </summary>
        static TTimeZone()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.Units.SqlTimSt).TypeHandle);
        }
    }
}
