namespace Elrevia.Delphi.Units
{
    using global::System.Collections.Generic;
    using global::System.Text;
    using Elrevia.Delphi;

    /// <summary>
    /// The System unit: resource strings, 1-based string routines, byte/short-string conversions and
    /// the set helpers the generated code calls. Inside this namespace "System" is this class, so the
    /// framework is reached through global::System.
    /// </summary>
    public static partial class System
    {
        private static readonly Encoding Ansi = Encoding.UTF8;
        private static readonly Encoding Short = Encoding.GetEncoding(28591);

        /// <summary>The text of a resource key such as "Elrevia.Vcl.DBConsts:SFieldRangeError"; an unknown key gives the key.</summary>
        public static string LoadResString(global::System.Type Unit, string Key)
        {
            return ResourceTexts.TryGetValue(Key ?? "", out string text) ? text : Key;
        }

        public static string GetResourceString(global::System.Type Unit, string Key) => LoadResString(Unit, Key);

        /// <summary>1-based position of SubStr in S, 0 when absent.</summary>
        public static int Pos(string SubStr, string S)
        {
            if (string.IsNullOrEmpty(SubStr) || string.IsNullOrEmpty(S)) return 0;
            return S.IndexOf(SubStr, global::System.StringComparison.Ordinal) + 1;
        }

        /// <summary>Count characters from the 1-based Index; out-of-range parts are cut off, not errors.</summary>
        public static string Copy(string S, int Index, int Count)
        {
            if (S == null) return "";
            if (Index < 1) Index = 1;
            if (Index > S.Length || Count <= 0) return "";
            if (Count > S.Length - Index + 1) Count = S.Length - Index + 1;
            return S.Substring(Index - 1, Count);
        }

        /// <summary>Ordinal comparison, null being the empty string.</summary>
        public static int CompareStr(string S1, string S2) => global::System.Math.Sign(string.CompareOrdinal(S1 ?? "", S2 ?? ""));
        public static int CompareStrings(string S1, string S2) => CompareStr(S1, S2);

        public static string CharToString(char C) => C.ToString();

        public static string StringOf(byte[] Bytes) => Bytes == null ? "" : Ansi.GetString(Bytes);
        public static byte[] BytesOf(string S) => Ansi.GetBytes(S ?? "");

        /// <summary>The exception being handled by the code that is running.</summary>
        public static global::System.Exception ExceptObject;

        /// <summary>Copies a set of Size bytes into a new array held by Dest.</summary>
        public static void SetCopy(ref byte[] Dest, byte[] Source, int Size)
        {
            byte[] result = new byte[Size];
            if (Source != null)
                global::System.Array.Copy(Source, result, global::System.Math.Min(Size, Source.Length));
            Dest = result;
        }

        /// <summary>Stores S as a length-prefixed byte string of at most MaxLen characters.</summary>
        public static void StringToShortString(ref byte[] Dest, int MaxLen, string S)
        {
            byte[] bytes = Short.GetBytes(S ?? "");
            int len = global::System.Math.Min(global::System.Math.Min(bytes.Length, MaxLen), 255);
            if (Dest == null || Dest.Length < len + 1) Dest = new byte[len + 1];
            Dest[0] = (byte)len;
            global::System.Array.Copy(bytes, 0, Dest, 1, len);
        }

        /// <summary>Copies a length-prefixed byte string, cut to MaxLen characters.</summary>
        public static void ShortStringCopy(ref byte[] Dest, byte[] Source, int MaxLen)
        {
            int len = global::System.Math.Min(Source[0], MaxLen);
            if (Dest == null || Dest.Length < len + 1) Dest = new byte[len + 1];
            Dest[0] = (byte)len;
            global::System.Array.Copy(Source, 1, Dest, 1, len);
        }

        /// <summary>Count characters of a length-prefixed byte string from the 1-based Index, into Dest.</summary>
        public static void ShortStringSubstring(ref byte[] Dest, int DestSize, byte[] Source, int Index, int Count)
        {
            int srcLen = Source[0];
            if (Index < 1) Index = 1;
            if (Count < 0 || Index > srcLen) Count = 0;
            if (Count > srcLen - Index + 1) Count = srcLen - Index + 1;
            if (Count > DestSize - 1) Count = DestSize - 1;
            if (Dest == null || Dest.Length < DestSize) Dest = new byte[DestSize];
            Dest[0] = (byte)Count;
            global::System.Array.Copy(Source, Index, Dest, 1, Count);
        }

        /// <summary>The text of a length-prefixed byte string.</summary>
        public static string ShortStringToString(byte[] Source) => Source == null ? "" : Short.GetString(Source, 1, Source[0]);

        /// <summary>
        /// A set held in OldSize bytes whose first byte stands for element OldLow*8, widened or narrowed
        /// to NewSize bytes starting at element NewLow*8.
        /// </summary>
        public static byte[] ResizeSet(byte[] Set, int NewSize, int NewLow, int OldSize, int OldLow)
        {
            byte[] result = new byte[NewSize];
            if (Set == null) return result;
            for (int i = 0; i < global::System.Math.Min(OldSize, Set.Length); i++)
            {
                int j = i + OldLow - NewLow;
                if (j >= 0 && j < NewSize) result[j] = Set[i];
            }
            return result;
        }

        public static object Raise_EAbstractError() => new global::System.InvalidOperationException("Abstract Error");
    }
}
