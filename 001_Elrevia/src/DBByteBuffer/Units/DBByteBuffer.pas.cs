/*
 * Forces the System and SysUtils class constructors before calling the empty InitializeUnit, so
 * touching this class initializes both units first.
 */
using System.Runtime.CompilerServices;
namespace DBByteBuffer.Units
{
    public sealed class DBByteBuffer
{
    static DBByteBuffer()
    {
        RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Delphi.Units.System).TypeHandle);
        RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.Units.SysUtils).TypeHandle);
        InitializeUnit();
    }
    public static void InitializeUnit()
{
}
}
}
