/*
 * Copies the binary form of strings, integers, doubles, BCD values and SQL timestamps into a byte
 * array the caller supplies. Each ToBytes method builds a new array for its value and hands it to
 * Put. Put copies as much as fits into the front of the caller's array, so a short target gets
 * only the first bytes and a null target is left alone. Numeric values go through BitConverter, so
 * their bytes follow the machine's byte order. The remaining members forward to TObjectHelper, and
 * the static constructor sets up the DBPlatform unit class first.
 */
namespace DBPlatform
{
    using Elrevia.Delphi;
    using Elrevia.Vcl;

    [TUnitNameAttribute("DBPlatform")]
    public partial class TPlatformBytes
    {
        
        // Each writes the bytes of Value into the start of the caller's Bytes array (as far as it
        // reaches); the array is not replaced, so the caller sees the result.
        public static void StringToBytes(string Value, params byte[] Bytes)
        {
            Put(Elrevia.Delphi.Units.System.BytesOf(Value), Bytes);
        }

        public static void WideStringToBytes(string Value, params byte[] Bytes)
        {
            // A null Value becomes an empty string, so nothing is written; otherwise each
            // character takes two UTF-16 little-endian bytes, so "ab" gives 4 bytes.
            Put(System.Text.Encoding.Unicode.GetBytes(Value ?? ""), Bytes);
        }

        public static void Int16ToBytes(short Value, params byte[] Bytes)
        {
            Put(System.BitConverter.GetBytes(Value), Bytes);
        }

        public static void Int32ToBytes(int Value, params byte[] Bytes)
        {
            // An int gives 4 bytes; if Bytes has only 2 elements, only the first two of those
            // bytes land in it.
            Put(System.BitConverter.GetBytes(Value), Bytes);
        }

        public static void Int64ToBytes(long Value, params byte[] Bytes)
        {
            Put(System.BitConverter.GetBytes(Value), Bytes);
        }

        public static void DoubleToBytes(double Value, params byte[] Bytes)
        {
            Put(System.BitConverter.GetBytes(Value), Bytes);
        }

        public static void BcdToBytes(TBcd Value, params byte[] Bytes)
        {
            Value.CloneDigits();
            Put(TBcd.ToBytes(Value), Bytes);
        }

        /// <summary>Year, Month, Day, Hour, Minute, Second as 2 bytes each, then Fractions as 4 (16 bytes).</summary>
        public static void TimeStampToBytes(TSQLTimeStamp Value, params byte[] Bytes)
        {
            byte[] data = new byte[16];
            // Year is cast explicitly to ushort, so a year outside 0..65535 wraps around; the
            // other parts go in as they are.
            ushort[] parts = { (ushort)Value.Year, Value.Month, Value.Day, Value.Hour, Value.Minute, Value.Second };
            for (int i = 0; i < parts.Length; i++)
                System.BitConverter.GetBytes(parts[i]).CopyTo(data, i * 2);
            // Fractions starts at offset 12, right after the six 2-byte parts.
            System.BitConverter.GetBytes(Value.Fractions).CopyTo(data, 12);
            Put(data, Bytes);
        }

        private static void Put(byte[] Data, byte[] Bytes)
        {
            // The copy length is the shorter of the two arrays. 16 timestamp bytes into a 10-byte
            // array fill all 10, while 8 double bytes into a 10-byte array leave its last 2 bytes
            // as they were.
            if (Bytes != null)
                System.Array.Copy(Data, Bytes, System.Math.Min(Data.Length, Bytes.Length));
        }

        /// <summary>
        /// Free and the members below pass this instance, or the class reference Self, to
        /// TObjectHelper and return its result unchanged.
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
        public static string ClassName(TPlatformBytes.PlatformBytesClass Self)
        {
            return TObjectHelper.ClassName(Self);
        }

        [TMethodAttribute(4u)]
        public static bool ClassNameIs(TPlatformBytes.PlatformBytesClass Self, [System.Runtime.InteropServices.In] string Name)
        {
            return TObjectHelper.ClassNameIs(Self, Name);
        }

        [TMethodAttribute(4u)]
        [return: TAliasTypeAttribute(typeof(Elrevia.Delphi.ObjectClass))]
        public static Elrevia.Delphi.ObjectClass ClassParent(TPlatformBytes.PlatformBytesClass Self)
        {
            return TObjectHelper.ClassParent(Self);
        }

        [TMethodAttribute(4u)]
        public static System.Type ClassInfo(TPlatformBytes.PlatformBytesClass Self)
        {
            return TObjectHelper.ClassInfo(Self);
        }

        [TMethodAttribute(4u)]
        public static bool InheritsFrom(TPlatformBytes.PlatformBytesClass Self, Elrevia.Delphi.ObjectClass AClass)
        {
            return TObjectHelper.InheritsFrom(Self, AClass);
        }

        [TMethodAttribute(4u)]
        public static System.Reflection.MemberInfo MethodAddress(TPlatformBytes.PlatformBytesClass Self, [System.Runtime.InteropServices.In] string AName)
        {
            return TObjectHelper.MethodAddress(Self, AName);
        }

        [TMethodAttribute(4u)]
        public static string MethodName(TPlatformBytes.PlatformBytesClass Self, System.Reflection.MemberInfo ACode)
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

        static TPlatformBytes()
        {
            // Runs the static initialization of DBPlatform.Units.DBPlatform before this class is
            // first used; RunClassConstructor does nothing if that constructor has already run.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DBPlatform.Units.DBPlatform).TypeHandle);
        }
    }
}
