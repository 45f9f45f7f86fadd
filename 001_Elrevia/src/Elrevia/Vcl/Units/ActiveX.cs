/*
 * Static initialization first forces the class constructors of System, Messages, Windows and
 * Types, then calls InitializeActiveXUnit.
 */
namespace Elrevia.Vcl.Units
{
    using System.Runtime.CompilerServices;
    using Elrevia.Delphi;
    using Elrevia.Delphi.Units;
    using Elrevia.Vcl;

    internal sealed class ActiveX
    {
        static ActiveX()
        {
            RuntimeHelpers.RunClassConstructor(typeof(ActiveX).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Delphi.Units.System).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Messages).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Windows).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Types).TypeHandle);
            // Runs only after all the listed units are initialized, so it can rely on them.
            InitializeActiveXUnit();
        }
        internal static void InitializeActiveXUnit()
        {
        }
    }
}
