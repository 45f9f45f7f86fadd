/*
 * Makes sure the static constructors of the System, SysUtils, FMTBcd and Db units have run as soon
 * as DBPlatform is first used. It then calls InitPlatform, whose body is empty, so no further
 * setup happens.
 */
namespace DBPlatform.Units
{
    using Elrevia.Delphi;
    using Elrevia.Delphi.Units;
    using Elrevia.Vcl;
    using Elrevia.Vcl.Units;
    using System.Runtime.CompilerServices;

    public sealed class DBPlatform
    {
        static DBPlatform()
        {
            RuntimeHelpers.RunClassConstructor(typeof(DBPlatform).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Delphi.Units.System).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(SysUtils).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(FMTBcd).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Db).TypeHandle);
            DBPlatform.InitPlatform();
        }

        public static void InitPlatform()
        {
        }
    }
}
