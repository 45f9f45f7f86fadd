/*
 * Allocates unmanaged value buffers and copies bytes between them and managed arrays in either
 * direction. CreateValueBuffer returns memory from Marshal.AllocHGlobal; that memory is not zeroed
 * and must be released once with Free. Both Copy overloads start at the buffer's first byte and
 * apply Offset only to the managed array. The remaining members forward to TObjectHelper, and the
 * static constructor sets up DBPlatform.Units.DBPlatform first.
 */
namespace DBPlatform
{
    using System;
    using Elrevia.Delphi;
    using Elrevia.Vcl;

    [TUnitNameAttribute("DBPlatform")]
    public partial class TPlatformValueBuffer
    {
        public static IntPtr CreateValueBuffer(int Length)
        {
            return System.Runtime.InteropServices.Marshal.AllocHGlobal(Length);
        }

        public static void Free(IntPtr Buffer)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(Buffer);
        }

        /// <summary>
        /// From buffer to array: Count bytes from the buffer start land in Dest from index Offset,
        /// so Offset 4 and Count 8 fill Dest[4..11].
        /// </summary>
        public static void Copy(IntPtr Buffer, byte[] Dest, int Offset, int Count)
        {
            System.Runtime.InteropServices.Marshal.Copy(Buffer, Dest, Offset, Count);
        }

        /// <summary>
        /// From array to buffer: Source[Offset..Offset+Count-1] is written to the first Count bytes
        /// of Buffer, which must be at least that long.
        /// </summary>
        public static void Copy(byte[] Source, int Offset, IntPtr Buffer, int Count)
        {
            System.Runtime.InteropServices.Marshal.Copy(Source, Offset, Buffer, Count);
        }

        /// <summary>
        /// ClassType and the members below pass this or Self to TObjectHelper unchanged.
        /// </summary>
        [return: TAliasTypeAttribute(typeof(Elrevia.Delphi.ObjectClass))]
        public Elrevia.Delphi.ObjectClass ClassType()
        {
            return TObjectHelper.ClassType(this);
        }

        [TMethodAttribute(4u)]
        public static string ClassName(TPlatformValueBuffer.PlatformValueBufferClass Self)
        {
            return TObjectHelper.ClassName(Self);
        }

        [TMethodAttribute(4u)]
        public static bool ClassNameIs(TPlatformValueBuffer.PlatformValueBufferClass Self, [System.Runtime.InteropServices.In] string Name)
        {
            return TObjectHelper.ClassNameIs(Self, Name);
        }

        [TMethodAttribute(4u)]
        [return: TAliasTypeAttribute(typeof(Elrevia.Delphi.ObjectClass))]
        public static Elrevia.Delphi.ObjectClass ClassParent(TPlatformValueBuffer.PlatformValueBufferClass Self)
        {
            return TObjectHelper.ClassParent(Self);
        }

        [TMethodAttribute(4u)]
        public static System.Type ClassInfo(TPlatformValueBuffer.PlatformValueBufferClass Self)
        {
            return TObjectHelper.ClassInfo(Self);
        }

        [TMethodAttribute(4u)]
        public static bool InheritsFrom(TPlatformValueBuffer.PlatformValueBufferClass Self, Elrevia.Delphi.ObjectClass AClass)
        {
            return TObjectHelper.InheritsFrom(Self, AClass);
        }

        [TMethodAttribute(4u)]
        public static System.Reflection.MemberInfo MethodAddress(TPlatformValueBuffer.PlatformValueBufferClass Self, [System.Runtime.InteropServices.In] string AName)
        {
            return TObjectHelper.MethodAddress(Self, AName);
        }

        [TMethodAttribute(4u)]
        public static string MethodName(TPlatformValueBuffer.PlatformValueBufferClass Self, System.Reflection.MemberInfo ACode)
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

        static TPlatformValueBuffer()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DBPlatform.Units.DBPlatform).TypeHandle);
        }
    }
}
