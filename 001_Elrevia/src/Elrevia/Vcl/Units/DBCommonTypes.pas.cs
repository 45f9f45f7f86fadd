/*
 * Forces the System class constructor, then calls the empty InitializeUnit, so referencing this
 * class initializes System first.
 */
using System.Runtime.CompilerServices;
namespace Elrevia.Vcl.Units
{
        public sealed class DBCommonTypes
{
    static DBCommonTypes()
    {
        RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Delphi.Units.System).TypeHandle);
        InitializeUnit();
    }
    public static void InitializeUnit()
{
}
}
}
