/*
 * Gives a field's value as a wide string through a static helper that reads TField.AsString
 * directly, with no further conversion. The other members forward instance and class-reference
 * calls to TObjectHelper. The static constructor runs the DBPlatform unit class's initialization
 * before the class is first used.
 */
namespace DBPlatform
{
    using Elrevia.Delphi;
    using Elrevia.Vcl;

    [TUnitNameAttribute("DBPlatform")]
    public partial class TPlatformField
    {        
        /// <summary>
        /// Field must not be null, because AsString is read from it straight away; the string is
        /// returned as it is.
        /// </summary>
        public static string AsWideString(TField Field)
        {
            return Field.AsString;
        }

        /// <summary>
        /// This and the members below pass this instance, or the class reference Self, to
        /// TObjectHelper and return whatever it gives.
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
        public static string ClassName(TPlatformField.PlatformFieldClass Self)
        {
            return TObjectHelper.ClassName(Self);
        }

        [TMethodAttribute(4u)]
        public static bool ClassNameIs(TPlatformField.PlatformFieldClass Self, [System.Runtime.InteropServices.In] string Name)
        {
            return TObjectHelper.ClassNameIs(Self, Name);
        }

        [TMethodAttribute(4u)]
        [return: TAliasTypeAttribute(typeof(Elrevia.Delphi.ObjectClass))]
        public static Elrevia.Delphi.ObjectClass ClassParent(TPlatformField.PlatformFieldClass Self)
        {
            return TObjectHelper.ClassParent(Self);
        }

        [TMethodAttribute(4u)]
        public static System.Type ClassInfo(TPlatformField.PlatformFieldClass Self)
        {
            return TObjectHelper.ClassInfo(Self);
        }

        [TMethodAttribute(4u)]
        public static bool InheritsFrom(TPlatformField.PlatformFieldClass Self, Elrevia.Delphi.ObjectClass AClass)
        {
            return TObjectHelper.InheritsFrom(Self, AClass);
        }

        [TMethodAttribute(4u)]
        public static System.Reflection.MemberInfo MethodAddress(TPlatformField.PlatformFieldClass Self, [System.Runtime.InteropServices.In] string AName)
        {
            return TObjectHelper.MethodAddress(Self, AName);
        }

        [TMethodAttribute(4u)]
        public static string MethodName(TPlatformField.PlatformFieldClass Self, System.Reflection.MemberInfo ACode)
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

        static TPlatformField()
        {
            // Makes sure DBPlatform.Units.DBPlatform is set up first; calling RunClassConstructor
            // again does not run that constructor a second time.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DBPlatform.Units.DBPlatform).TypeHandle);
        }
    }
}
