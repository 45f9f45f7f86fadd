/*
 * Static initialization forces the System and Types class constructors before calling
 * InitializeWindowsUnit, so those units are ready first.
 */
namespace Elrevia.Vcl.Units
{
    using System.Runtime.CompilerServices;
    using Elrevia.Delphi;
    using Elrevia.Delphi.Units;
    using Elrevia.Vcl;

    internal sealed class Windows
    {
        static Windows()
        {
            RuntimeHelpers.RunClassConstructor(typeof(Windows).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Delphi.Units.System).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Types).TypeHandle);
            InitializeWindowsUnit();
        }
        internal static void InitializeWindowsUnit()
        {
        }
    }
}
