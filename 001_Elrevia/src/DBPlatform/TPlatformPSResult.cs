/*
 * Stores a value into a result variable the caller holds, through a static setter that writes via
 * a ref parameter. The other members forward to TObjectHelper, passing either this instance or the
 * class reference Self. The static constructor triggers DBPlatform.Units.DBPlatform's
 * initialization before the class is first used.
 */
namespace DBPlatform
{
    using Elrevia.Delphi;
    using Elrevia.Vcl;

    [TUnitNameAttribute("DBPlatform")]
    public partial class TPlatformPSResult
    {        
        /// <summary>
        /// The caller's variable is overwritten with the Value reference, null included; whatever
        /// it held before is dropped without being read.
        /// </summary>
        public static void SetPSResult(ref object PSResult, object Value)
        {
            PSResult = Value;
        }

        /// <summary>
        /// Free and the members that follow are thin forwards to TObjectHelper with no logic of
        /// their own.
        /// </summary>
        public void Free()
        {
            TObjectHelper.Free(this);
        }

        [return: TAliasTypeAttribute(typeof(Elrevia.Delphi.ObjectClass))]
        public Elrevia.Delphi.ObjectClass ClassType()
        {
            return TObjectHelper.ClassType(this);
        }

        [TMethodAttribute(4u)]
        public static string ClassName(TPlatformPSResult.PlatformPSResultClass Self)
        {
            return TObjectHelper.ClassName(Self);
        }

        [TMethodAttribute(4u)]
        public static bool ClassNameIs(TPlatformPSResult.PlatformPSResultClass Self, [System.Runtime.InteropServices.In] string Name)
        {
            return TObjectHelper.ClassNameIs(Self, Name);
        }

        [TMethodAttribute(4u)]
        [return: TAliasTypeAttribute(typeof(Elrevia.Delphi.ObjectClass))]
        public static Elrevia.Delphi.ObjectClass ClassParent(TPlatformPSResult.PlatformPSResultClass Self)
        {
            return TObjectHelper.ClassParent(Self);
        }

        [TMethodAttribute(4u)]
        public static System.Type ClassInfo(TPlatformPSResult.PlatformPSResultClass Self)
        {
            return TObjectHelper.ClassInfo(Self);
        }

        [TMethodAttribute(4u)]
        public static bool InheritsFrom(TPlatformPSResult.PlatformPSResultClass Self, Elrevia.Delphi.ObjectClass AClass)
        {
            return TObjectHelper.InheritsFrom(Self, AClass);
        }

        [TMethodAttribute(4u)]
        public static System.Reflection.MemberInfo MethodAddress(TPlatformPSResult.PlatformPSResultClass Self, [System.Runtime.InteropServices.In] string AName)
        {
            return TObjectHelper.MethodAddress(Self, AName);
        }

        [TMethodAttribute(4u)]
        public static string MethodName(TPlatformPSResult.PlatformPSResultClass Self, System.Reflection.MemberInfo ACode)
        {
            return TObjectHelper.MethodName(Self, ACode);
        }

        public object FieldAddress([System.Runtime.InteropServices.In] string AName)
        {
            return TObjectHelper.FieldAddress(this, AName);
        }

        public void Dispatch(ref object Message)
        {
            TObjectHelper.Dispatch(this, ref Message);
        }

        static TPlatformPSResult()
        {
            // RunClassConstructor runs that constructor at most once, so calling it from several
            // DBPlatform classes has no further effect.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DBPlatform.Units.DBPlatform).TypeHandle);
        }
    }
}
