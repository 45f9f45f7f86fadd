/*
 * Holds a statement parameter's name, data type, direction and value. Parameters that share a name
 * inside a TParams read and write one common value through ParamRef. Writing a value marks it
 * bound and, if the type is still unknown, infers the type from the value. Stored bytes are
 * decoded according to the data type. Named items hash their names for fast lookups, TFieldDefs
 * creates TFieldDef items, TLookupList caches key/result pairs, and TDataSetDesigner counts nested
 * design brackets.
 */
namespace Elrevia.Vcl
{
    using System;
    using System.Runtime.CompilerServices;
    using Elrevia.Delphi;
    using Elrevia.Vcl.Units;

    /// <summary>A parameter of an SQL statement: name, data type, direction and value.</summary>
    [TUnitName("Elrevia.Vcl.Db")]
    public class TParam : TCollectionItem
    {
        internal string FName = "";
        internal TFieldType FDataType;
        internal TParamType FParamType;
        internal object FData;
        internal bool FBound;
        /// <summary>
        /// Cache for ParamRef; null until its first call.
        /// </summary>
        internal TParam FParamRef;

        static TParam()
        {
            RuntimeHelpers.RunClassConstructor(typeof(Units.Db).TypeHandle);
        }

        public TParam(TCollection Collection) : base(Collection) { }

        public string Name
        {
            get => FName;
            // A null name is stored as "", and Changed(false) notifies the owning collection.
            set { FName = value ?? ""; Changed(false); }
        }

        public TFieldType DataType { get => FDataType; set => FDataType = value; }
        public TParamType ParamType { get => FParamType; set => FParamType = value; }
        public bool Bound { get => FBound; set => FBound = value; }

        /// <summary>Setting a value binds the param; an unknown data type is taken from the value.</summary>
        public object Value
        {
            // Reads and writes both go to ParamRef, so every param of one name shares a single
            // value and bound flag.
            get => ParamRef().FData;
            set
            {
                TParam p = ParamRef();
                p.FData = value;
                p.FBound = true;
                // The type is inferred only while it is still ftUnknown: setting 5 first gives
                // ftInteger, and a later "x" keeps ftInteger.
                if (p.FDataType == TFieldType.ftUnknown)
                    p.FDataType = TypeOfValue(value);
            }
        }

        private static TFieldType TypeOfValue(object V)
        {
            // Matches the exact runtime type; null and any other type give ftUnknown, and a date
            // must come as a TDateTime, not as DateTime.
            switch (V)
            {
                case short _: return TFieldType.ftSmallint;
                case int _: return TFieldType.ftInteger;
                case long _: return TFieldType.ftLargeint;
                case double _: return TFieldType.ftFloat;
                case float _: return TFieldType.ftSingle;
                case Currency _: return TFieldType.ftCurrency;
                case bool _: return TFieldType.ftBoolean;
                case string _: return TFieldType.ftString;
                case TDateTime _: return TFieldType.ftDateTime;
                case TBcd _: return TFieldType.ftFMTBcd;
                case TSQLTimeStamp _: return TFieldType.ftTimeStamp;
                case byte[] _: return TFieldType.ftBytes;
                default: return TFieldType.ftUnknown;
            }
        }

        /// <summary>Params of one name share the first one's value: this is that first param.</summary>
        public TParam ParamRef()
        {
            // Worked out on the first call and then cached. A param with an empty name, or outside
            // a TParams, refers to itself, as it does when FindParam finds nothing.
            if (FParamRef == null)
                FParamRef = Collection is TParams ps && FName != "" ? ps.FindParam(FName) ?? this : this;
            return FParamRef;
        }

        /// <summary>
        /// object.Equals copes with null values; byte arrays compare by reference, and names
        /// compare case-sensitively.
        /// </summary>
        public bool IsEqual(TParam Value) =>
            Value != null && Value.Name == Name && Value.DataType == DataType && Value.ParamType == ParamType
            && Value.Bound == Bound && Equals(Value.FData, FData);

        /// <summary>Decodes the value of DataType from the stored bytes of the "Data" stream.</summary>
        public void SetData(byte[] Buffer)
        {
            // BitConverter reads from offset 0 in machine byte order, so the buffer needs at least
            // the type's width. Booleans come from 2 bytes, dates are doubles wrapped as
            // TDateTime, trailing NULs are trimmed from strings, and unlisted types keep the raw
            // buffer.
            switch (FDataType)
            {
                case TFieldType.ftString: case TFieldType.ftFixedChar: case TFieldType.ftMemo: case TFieldType.ftWideString:
                    FData = Elrevia.Delphi.Units.System.StringOf(Buffer).TrimEnd('\0'); break;
                case TFieldType.ftSmallint: FData = BitConverter.ToInt16(Buffer, 0); break;
                case TFieldType.ftInteger: case TFieldType.ftAutoInc: FData = BitConverter.ToInt32(Buffer, 0); break;
                case TFieldType.ftWord: FData = BitConverter.ToUInt16(Buffer, 0); break;
                case TFieldType.ftBoolean: FData = BitConverter.ToInt16(Buffer, 0) != 0; break;
                case TFieldType.ftFloat: case TFieldType.ftCurrency: FData = BitConverter.ToDouble(Buffer, 0); break;
                case TFieldType.ftDate: case TFieldType.ftTime: case TFieldType.ftDateTime: FData = (TDateTime)BitConverter.ToDouble(Buffer, 0); break;
                case TFieldType.ftLargeint: FData = BitConverter.ToInt64(Buffer, 0); break;
                case TFieldType.ftBCD: case TFieldType.ftFMTBcd: FData = TBcd.FromBytes(Buffer); break;
                default: FData = Buffer; break;
            }
            // The param is bound even when the type fell to the raw-buffer case.
            FBound = true;
        }

        public void SetBlobData(byte[] Buffer, int Size)
        {
            // Copies as many bytes as Size and the buffer both allow: Size 8 with a 5-byte buffer
            // gives 8 bytes whose last three are zero; a negative Size gives an empty array.
            byte[] data = new byte[System.Math.Max(Size, 0)];
            Array.Copy(Buffer, data, System.Math.Min(data.Length, Buffer.Length));
            FData = data;
            FBound = true;
        }

        public override void Assign(MarshalByRefObject Source)
        {
            // Copies name, type, direction, value and bound flag; the ParamRef cache stays this
            // param's own.
            if (Source is TParam p)
            {
                FName = p.FName;
                FDataType = p.FDataType;
                FParamType = p.FParamType;
                FData = p.FData;
                FBound = p.FBound;
            }
            else
                base.Assign(Source);
        }

        /// <summary>
        /// With no name, falls back to the base display name.
        /// </summary>
        protected internal override string GetDisplayName() => FName == "" ? base.GetDisplayName() : FName;

        public class ParamClass : TCollectionItem.ItemClassRef
        {
            public static ParamClass Instance = new ParamClass();
            public ParamClass() { FInstanceTypeHandle = typeof(TParam).TypeHandle; }
        }
    }

    /// <summary>A named collection item; its hash speeds up name lookups.</summary>
    [TUnitName("Elrevia.Vcl.Db")]
    public class TNamedItem : TCollectionItem
    {
        public TNamedItem(TCollection Collection) : base(Collection) { }
        public string Name { get; set; } = "";

        /// <summary>A hash of the upper-cased name, equal for names that differ only in case.</summary>
        public static int HashName(string Name)
        {
            int h = 0;
            foreach (char c in (Name ?? "").ToUpperInvariant())
                h = unchecked((h << 5) + (h >> 27) + c);
            return h;
        }
    }

    /// <summary>An index: its ';'-separated Fields and those of them sorted descending.</summary>
    [TUnitName("Elrevia.Vcl.Db")]
    public class TIndexDef : TNamedItem
    {
        public TIndexDef(TCollection Owner) : base(Owner) { }
        public string Fields { get; set; } = "";
        public string DescFields { get; set; } = "";
    }

    /// <summary>The definition of a column of a dataset.</summary>
    [TUnitName("Elrevia.Vcl.Db")]
    public class TFieldDef : TNamedItem
    {
        public TFieldDef(TCollection Owner) : base(Owner) { }
        public TFieldType DataType { get; set; }
        public int Size { get; set; }
    }

    [TUnitName("Elrevia.Vcl.Db")]
    public class TFieldDefs : TCollection
    {
        /// <summary>
        /// Makes the collection create TFieldDef items.
        /// </summary>
        private sealed class DefClass : TCollectionItem.ItemClassRef { public DefClass() { FInstanceTypeHandle = typeof(TFieldDef).TypeHandle; } }
        public TFieldDefs() : base(new DefClass()) { }
        public TFieldDef this[int Index] => (TFieldDef)GetItem(Index);
        public TFieldDef Add(string Name, TFieldType DataType)
        {
            // base.Add creates an item of the DefClass type, so the cast holds.
            TFieldDef d = (TFieldDef)base.Add();
            d.Name = Name;
            d.DataType = DataType;
            return d;
        }
    }

    /// <summary>The lookup cache of a lookup field: key values and their results.</summary>
    [TUnitName("Elrevia.Vcl.Db")]
    public class TLookupList : TList
    {
        /// <summary>
        /// Each entry is a two-element array holding key and result; duplicate keys are kept, and
        /// lookups return the first.
        /// </summary>
        public void Add(object AKey, object AValue) => base.Add(new[] { AKey, AValue });

        public object ValueOfKey(object AKey)
        {
            // A null or DBNull key gives Null without a scan; otherwise a linear scan uses
            // TDataSet.SameValue, and no match also gives Null.
            if (AKey == null || AKey is DBNull) return Variants.Null();
            foreach (object[] pair in FList)
                if (TDataSet.SameValue(pair[0], AKey))
                    return pair[1];
            return Variants.Null();
        }
    }

    /// <summary>Stands for a design-time designer; the runtime only brackets field-kind changes with it.</summary>
    public class TDataSetDesigner
    {
        /// <summary>
        /// Counts nesting depth, so each BeginDesign needs a matching EndDesign to bring it back to
        /// zero.
        /// </summary>
        public int DesignLevel { get; private set; }
        public void BeginDesign() => DesignLevel++;
        public void EndDesign() => DesignLevel--;
    }
}
