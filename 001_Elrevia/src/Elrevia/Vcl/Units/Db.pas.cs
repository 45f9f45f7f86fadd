namespace Elrevia.Vcl
{
    using System.Runtime.InteropServices;

    /// <summary>The header a graphic blob starts with (Count and HType 1 and 0x100, Size the bytes after it).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GraphicHeaderRecord
    {
        public short Count;
        public short HType;
        public int Size;
    }
}

namespace Elrevia.Vcl.Units
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using Elrevia.Delphi;
    using Elrevia.Vcl;

    /// <summary>The Db unit's routines and tables.</summary>
    public sealed class Db
    {
        public static TParam.ParamClass DefaultParamClass;
        public static TCheckConstraint.CheckConstraintClass DefaultCheckConstraintClass;

        public static readonly string[] FieldTypeNames =
        {
            "Unknown", "String", "SmallInt", "Integer", "Word", "Boolean", "Float", "Currency", "BCD", "Date", "Time",
            "DateTime", "Bytes", "VarBytes", "AutoInc", "Blob", "Memo", "Graphic", "FmtMemo", "ParadoxOle", "dBaseOle",
            "TypedBinary", "Cursor", "FixedChar", "WideString", "Largeint", "ADT", "Array", "Reference", "DataSet",
            "OraBlob", "OraClob", "Variant", "Interface", "IDispatch", "Guid", "TimeStamp", "FMTBcd", "FixedWideChar",
            "WideMemo", "OraTimeStamp", "OraInterval", "LongWord", "Shortint", "Byte", "Extended", "Connection",
            "Params", "Stream", "TimeStampOffset", "Object", "Single"
        };

        /// <summary>The event a property change sends: [false] data only, [true] layout too.</summary>
        public static readonly TDataEvent[] DataEvents = { TDataEvent.deDataSetChange, TDataEvent.deLayoutChange };

        static Db()
        {
            DefaultParamClass = TParam.ParamClass.Instance;
            DefaultCheckConstraintClass = TCheckConstraint.CheckConstraintClass.Instance;
        }

        /// <summary>Raises EDatabaseError, prefixed with the component's name when it has one.</summary>
        public static void DatabaseError(string Message, Component Component)
        {
            string name = Component == null ? "" : TComponentHelper.GetName(Component);
            if (!string.IsNullOrEmpty(name))
                throw new EDatabaseError(string.Format("{0}: {1}", name, Message));
            throw new EDatabaseError(Message);
        }

        public static void DatabaseErrorFmt(string Message, object[] Args, Component Component) =>
            DatabaseError(SysUtils.Format(Message, Args), Component);

        /// <summary>The next name of a ';'-separated list from the 1-based Pos, which moves past the ';'.</summary>
        public static string ExtractFieldName(string Fields, ref int Pos)
        {
            int i = Pos;
            int len = Fields?.Length ?? 0;
            while (i <= len && Fields[i - 1] != ';') i++;
            string result = SysUtils.Trim(Elrevia.Delphi.Units.System.Copy(Fields, Pos, i - Pos));
            if (i <= len && Fields[i - 1] == ';') i++;
            Pos = i;
            return result;
        }

        /// <summary>The characters that end a :name parameter in SQL text.</summary>
        public static bool NameDelimiter(char C) => C == ' ' || C == ',' || C == ';' || C == ')' || C == '*' || C == '\r' || C == '\n' || C == '\t';

        /// <summary>The quote characters of SQL literals and quoted names.</summary>
        public static bool IsLiteral(char C) => C == '\'' || C == '"' || C == '`';

        public static unsafe byte[] GraphicHeaderToBytes(GraphicHeaderRecord Header)
        {
            byte[] result = new byte[sizeof(GraphicHeaderRecord)];
            fixed (byte* p = result) *(GraphicHeaderRecord*)p = Header;
            return result;
        }

        public static unsafe GraphicHeaderRecord BytesToGraphicHeader(byte[] Bytes)
        {
            fixed (byte* p = Bytes) return *(GraphicHeaderRecord*)p;
        }

        /// <summary>
        /// Called by every TDataSource as it is created. Nothing is known of what it did in the original
        /// runtime, and nothing in this tree depends on it, so it does nothing here.
        /// </summary>
        public static void RPR() { }
    }
}
