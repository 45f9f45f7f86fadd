/*
 * Holds the database, table and original field name behind a field. Its static constructor forces
 * the DBCommon unit's class constructor to run before the struct is first used.
 */
using System.Runtime.InteropServices;
using Elrevia.Delphi;
using Elrevia.Vcl;

namespace Elrevia.Vcl
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [Elrevia.Delphi.TUnitName("Elrevia.Vcl.DBCommon")]
    public struct TFieldInfo
    {
        public string DatabaseName;
        public string TableName;
        public string OriginalFieldName;

        static TFieldInfo()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.Units.DBCommon).TypeHandle);
        }
    }
}
