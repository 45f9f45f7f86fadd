/*
 * Manages unmanaged record memory from Marshal.AllocHGlobal and moves data between it and managed
 * arrays or TBcd values. A caller creates a buffer and may clear it with FillChar, because
 * AllocHGlobal does not zero memory. It then reads or writes through SetFMTBcd, GetFMTBcd and
 * Copy, and releases the buffer with Free exactly once. SetFMTBcd and GetFMTBcd use the same
 * layout at the start of the buffer.
 */
namespace DBPlatform
{
    using System;
    using Elrevia.Delphi;
    using Elrevia.Vcl;

    [TUnitNameAttribute("DBPlatform")]
    public partial class TPlatformRecordBuffer
    {        
        /// <summary>
        /// Length is a byte count; the pointer stays valid until it is passed to Free, and the
        /// garbage collector does not track it.
        /// </summary>
        public static System.IntPtr CreateRecordBuffer(int Length)
        {
            return System.Runtime.InteropServices.Marshal.AllocHGlobal(Length);
        }
        
        /// <summary>
        /// Only pointers from CreateRecordBuffer belong here, and the buffer must not be touched
        /// after this call.
        /// </summary>
        public static void Free(IntPtr Buffer)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(Buffer);
        }
        
        /// <summary>Writes the 34 bytes of value at Buffer, the layout GetFMTBcd reads back.</summary>
        public static void SetFMTBcd(IntPtr Buffer, TBcd value)
        {
            value.CloneDigits();
            byte[] bytes = TBcd.ToBytes(value);
            // The bytes are written from the first byte of Buffer, which must hold at least
            // bytes.Length bytes.
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, Buffer, bytes.Length);
        }
        
        public static void GetFMTBcd(IntPtr Buffer, ref TBcd value)
        {
            // Exactly 0x22 (34) bytes are read from the start of Buffer, so it must hold at least
            // that many; value is then replaced by the TBcd that FromBytes builds.
            byte[] buffer = new byte[0x22];
            System.Runtime.InteropServices.Marshal.Copy(Buffer, buffer, 0, 0x22);
            value = TBcd.FromBytes(buffer);
            value.CloneDigits();
        }
        
        public static void FillChar(IntPtr Buffer, int Length, byte value)
        {      
            // A Length of zero or less writes nothing; otherwise offsets 0 to Length-1 are set one
            // byte at a time, so Length 3 writes offsets 0, 1 and 2.
            if (0 < Length)
                for (int i = 0; i != Length; i++)
                    System.Runtime.InteropServices.Marshal.WriteByte(Buffer, i, value);
        }

        public static void Copy(IntPtr Buffer, byte[] Dest, int Offset, int Length)
        {     
            // Reads Length bytes from the start of Buffer into Dest beginning at index Offset, so
            // Dest needs at least Offset+Length elements.
            System.Runtime.InteropServices.Marshal.Copy(Buffer, Dest, Offset, Length);
        }

        /// <summary>
        /// ClassType and the members below forward to TObjectHelper with this or Self.
        /// </summary>
        [return: TAliasTypeAttribute(typeof(Elrevia.Delphi.ObjectClass))]
        public Elrevia.Delphi.ObjectClass ClassType()
        {
            return TObjectHelper.ClassType(this);
        }

        [TMethodAttribute(4u)]
        public static string ClassName(TPlatformRecordBuffer.PlatformRecordBufferClass Self)
        {
            return TObjectHelper.ClassName(Self);
        }

        [TMethodAttribute(4u)]
        public static bool ClassNameIs(TPlatformRecordBuffer.PlatformRecordBufferClass Self, [System.Runtime.InteropServices.In] string Name)
        {
            return TObjectHelper.ClassNameIs(Self, Name);
        }

        [TMethodAttribute(4u)]
        [return: TAliasTypeAttribute(typeof(Elrevia.Delphi.ObjectClass))]
        public static Elrevia.Delphi.ObjectClass ClassParent(TPlatformRecordBuffer.PlatformRecordBufferClass Self)
        {
            return TObjectHelper.ClassParent(Self);
        }

        [TMethodAttribute(4u)]
        public static System.Type ClassInfo(TPlatformRecordBuffer.PlatformRecordBufferClass Self)
        {
            return TObjectHelper.ClassInfo(Self);
        }

        [TMethodAttribute(4u)]
        public static bool InheritsFrom(TPlatformRecordBuffer.PlatformRecordBufferClass Self, Elrevia.Delphi.ObjectClass AClass)
        {
            return TObjectHelper.InheritsFrom(Self, AClass);
        }

        [TMethodAttribute(4u)]
        public static System.Reflection.MemberInfo MethodAddress(TPlatformRecordBuffer.PlatformRecordBufferClass Self, [System.Runtime.InteropServices.In] string AName)
        {
            return TObjectHelper.MethodAddress(Self, AName);
        }

        [TMethodAttribute(4u)]
        public static string MethodName(TPlatformRecordBuffer.PlatformRecordBufferClass Self, System.Reflection.MemberInfo ACode)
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

        static TPlatformRecordBuffer()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DBPlatform.Units.DBPlatform).TypeHandle);
        }
    }
}
