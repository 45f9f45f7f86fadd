/*
 * Holds a dataset's fields in column order, and sends a field-list-change event to an active
 * dataset whenever the list's members or their order change. Name lookups compare a
 * case-insensitive name hash first and then the text itself. TDataLink works out its active and
 * editing flags from its data source's state on each update-state event, and passes other dataset
 * events to overridable hooks only while it is active. TObjectField owns a child field list whose
 * changes are reported to the owning field's dataset. TIntegerField reads and writes a 4-byte
 * integer either as managed object data or through a short-lived unmanaged buffer. Each write is
 * checked against MinValue..MaxValue, or against the full int range when no range is set.
 */
namespace Elrevia.Vcl
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Elrevia.Delphi;
    using Elrevia.Vcl.Units;

    /// <summary>The fields of a dataset or of an object field, in column order.</summary>
    [TUnitName("Elrevia.Vcl.Db")]
    public class TFields
    {
        /// <summary>
        /// While a field is in this list, its FFields points back here; Add, Remove and Clear keep
        /// that back-reference in step with membership.
        /// </summary>
        internal readonly List<TField> FList = new List<TField>();
        internal readonly TDataSet FDataSet;
        /// <summary>
        /// Set only for the child list of an object field; FDataSet then holds the owner's dataset
        /// as it was at construction.
        /// </summary>
        internal readonly TObjectField FOwnerField;

        public TFields(TDataSet DataSet) { FDataSet = DataSet; }
        internal TFields(TObjectField Owner) { FOwnerField = Owner; FDataSet = Owner.DataSet; }

        public int Count => FList.Count;
        public TField this[int Index] => FList[Index];
        public int IndexOf(TField Field) => FList.IndexOf(Field);

        public void Add(TField Field)
        {
            // Names are not checked here; CheckFieldName does that as a separate step.
            FList.Add(Field);
            Field.FFields = this;
            Changed();
        }

        public void Remove(TField Field)
        {
            // The back-reference is cleared and the change is sent only when the field was really
            // in the list, so removing a field that is not there does nothing.
            if (FList.Remove(Field))
            {
                Field.FFields = null;
                Changed();
            }
        }

        public void Clear()
        {
            // Each field's back-reference is cleared before the list empties; Changed is sent even
            // when the list was already empty.
            foreach (TField f in FList) f.FFields = null;
            FList.Clear();
            Changed();
        }

        /// <summary>Tells the dataset that its field list changed.</summary>
        public void Changed()
        {
            // A child list asks its owner field for its dataset at the moment of the change,
            // rather than using the one captured at construction; a missing or inactive dataset
            // gets no event.
            TDataSet ds = FOwnerField != null ? FOwnerField.DataSet : FDataSet;
            if (ds != null && ds.Active)
                ds.DataEvent(TDataEvent.deFieldListChange, 0);
        }

        public TField FindField(string FieldName)
        {
            // The name is hashed once, and fields whose stored hash differs are skipped without
            // the text compare; equal hashes still need SameText, so a hash collision cannot give
            // a wrong match; the first match in column order wins.
            int hash = TNamedItem.HashName(FieldName);
            foreach (TField f in FList)
                if (f.FFieldNameHashValue == hash && SysUtils.SameText(f.FieldName, FieldName))
                    return f;
            return null;
        }

        public TField FieldByName(string FieldName)
        {
            TField f = FindField(FieldName);
            // A missing name raises SFieldNotFound with that name, with this list's dataset as
            // context.
            if (f == null)
                Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), DBConsts.SFieldNotFound), new object[] { FieldName }, FDataSet);
            return f;
        }

        /// <summary>A new field's name must be given and not yet used here.</summary>
        public void CheckFieldName(string FieldName)
        {
            // A null or empty name reports SFieldNameMissing; a name already present in any letter
            // case reports SDuplicateFieldName.
            if (string.IsNullOrEmpty(FieldName))
                Db.DatabaseError(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), DBConsts.SFieldNameMissing), FDataSet);
            if (FindField(FieldName) != null)
                Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), DBConsts.SDuplicateFieldName), new object[] { FieldName }, FDataSet);
        }

        /// <summary>Every name of a ';'-separated list must be a field here.</summary>
        public void CheckFieldNames(string FieldNames)
        {
            // pos is 1-based and passed by ref, so ExtractFieldName moves it forward; the loop
            // ends once pos is past the end, and a null or empty list checks nothing; every
            // extracted name must resolve through FieldByName.
            int pos = 1;
            while (pos <= (FieldNames?.Length ?? 0))
                FieldByName(Db.ExtractFieldName(FieldNames, ref pos));
        }

        /// <summary>The child fields of an object field hold data only.</summary>
        public void CheckFieldKind(TFieldKind FieldKind, TField Field)
        {
            // Only the child list of an object field limits kinds; a dataset's top-level list
            // accepts any kind.
            if (FOwnerField != null && FieldKind != TFieldKind.fkData)
                Db.DatabaseError(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), DBConsts.SInvalidFieldKind), FDataSet);
        }

        public void SetFieldIndex(TField Field, int Value)
        {
            int cur = FList.IndexOf(Field);
            if (cur < 0) return;
            // The target is clamped into the list; with 3 fields, 10 becomes 2 and -1 becomes 0;
            // an unknown field, or one already at the target, returns without a change notice.
            Value = System.Math.Max(0, System.Math.Min(Value, FList.Count - 1));
            if (cur == Value) return;
            FList.RemoveAt(cur);
            FList.Insert(Value, Field);
            Changed();
        }
    }

    /// <summary>The link between a data source and a control or another dataset.</summary>
    [TUnitName("Elrevia.Vcl.Db")]
    public class TDataLink
    {
        internal TDataSource FDataSource;
        internal bool FActive, FEditing, FVisualControl;

        public TDataSource DataSource
        {
            get => FDataSource;
            set
            {
                // Assigning the current source returns early, with no detach and re-attach;
                // otherwise the link leaves the old source before joining the new one, and null
                // only detaches.
                if (FDataSource == value) return;
                FDataSource?.RemoveDataLink(this);
                value?.AddDataLink(this);
            }
        }

        public TDataSet DataSet => FDataSource?.DataSet;
        public bool Active => FActive;
        public bool Editing => FEditing;
        public bool VisualControl { get => FVisualControl; set => FVisualControl = value; }

        protected internal virtual void ActiveChanged() { }
        protected internal virtual void EditingChanged() { }
        /// <summary>
        /// By default a whole-dataset change is handled as a record change with no particular
        /// field.
        /// </summary>
        protected internal virtual void DataSetChanged() => RecordChanged(null);
        protected internal virtual void RecordChanged(TField Field) { }
        protected internal virtual void UpdateData() { }

        /// <summary>State changes are always passed on; data events only while the link is active.</summary>
        protected internal virtual void DataEvent(TDataEvent Event, object Info)
        {
            // deUpdateState is handled even while inactive, because it is how the link becomes
            // active; every other event is dropped until FActive is set. Field and record changes
            // pass Info as TField, so Info that is not a field arrives as null.
            if (Event == TDataEvent.deUpdateState)
                UpdateState();
            else if (FActive)
                switch (Event)
                {
                    case TDataEvent.deFieldChange:
                    case TDataEvent.deRecordChange: RecordChanged(Info as TField); break;
                    case TDataEvent.deDataSetChange:
                    case TDataEvent.deDataSetScroll:
                    case TDataEvent.deLayoutChange: DataSetChanged(); break;
                    case TDataEvent.deUpdateRecord: UpdateData(); break;
                }
        }

        internal void UpdateState()
        {
            // Active means a source whose state is not dsInactive; editing also needs dsEdit or
            // dsInsert. Each hook fires only when its flag really flips, and ActiveChanged runs
            // before FEditing has been updated.
            bool active = FDataSource != null && FDataSource.State != TDataSetState.dsInactive;
            if (active != FActive) { FActive = active; ActiveChanged(); }
            bool editing = active && (FDataSource.State == TDataSetState.dsEdit || FDataSource.State == TDataSetState.dsInsert);
            if (editing != FEditing) { FEditing = editing; EditingChanged(); }
        }

        public class DataLinkClass : ObjectClass
        {
            public static DataLinkClass Instance = new DataLinkClass();
            public DataLinkClass() { FInstanceTypeHandle = typeof(TDataLink).TypeHandle; }
        }
    }

    /// <summary>A field made of child fields (ADT, array, nested dataset).</summary>
    [TUnitName("Elrevia.Vcl.Db")]
    public class TObjectField : TField
    {
        /// <summary>
        /// Hides the inherited FFields, which is the list this field belongs to; TFields.Add types
        /// the field as TField and so sets the base member, and the two never overwrite each other.
        /// </summary>
        internal new TFields FFields;
        internal TFields FOwnedFields;

        public TObjectField(Component AOwner) : base(AOwner)
        {
            // The child list is owned by this field, so its changes go to this field's dataset;
            // Fields starts out as this owned list.
            FOwnedFields = new TFields(this);
            FFields = FOwnedFields;
        }

        public TFields Fields => GetFields();
        /// <summary>
        /// Virtual, so a subclass can expose a different child list.
        /// </summary>
        protected internal virtual TFields GetFields() => FFields;

        public class ObjectFieldMetaclass : TField.FieldClass
        {
            public static new ObjectFieldMetaclass Instance = new ObjectFieldMetaclass();
            public ObjectFieldMetaclass()
            {
                FInstanceTypeHandle = typeof(TObjectField).TypeHandle;
                // Links this metaclass to TField's metaclass as its parent.
                FClassParent = TField.FieldClass.Instance;
            }
            public override object CreateInstance(Component AOwner) => new TObjectField(AOwner);
        }
    }

    /// <summary>A 32-bit integer field with an optional MinValue..MaxValue range.</summary>
    [TUnitName("Elrevia.Vcl.Db")]
    public class TIntegerField : TNumericField
    {
        /// <summary>
        /// MinValue and MaxValue both zero means no user range; MinRange and MaxRange then supply
        /// the full int bounds.
        /// </summary>
        internal int FMinValue, FMaxValue, FMinRange, FMaxRange;

        static TIntegerField()
        {
            // Makes sure the static constructor of Units.Db has run before any TIntegerField is
            // used.
            RuntimeHelpers.RunClassConstructor(typeof(Units.Db).TypeHandle);
        }

        public TIntegerField(Component AOwner) : base(AOwner)
        {
            SetDataType(TFieldType.ftInteger);
            FMinRange = int.MinValue;
            FMaxRange = int.MaxValue;
            FValidChars = new byte[32];
            // Builds a 256-bit character set: c >> 3 picks the byte and c & 7 picks the bit, so
            // '0' (48) sets bit 0 of byte 6.
            foreach (char c in "+-0123456789") FValidChars[c >> 3] |= (byte)(1 << (c & 7));
        }

        public int MinValue { get => FMinValue; set { FMinValue = value; } }
        public int MaxValue { get => FMaxValue; set { FMaxValue = value; } }

        protected internal void CheckRange(int Value, int Min, int Max)
        {
            if (Value < Min || Value > Max)
                RangeError(Value, Min, Max);
        }

        /// <summary>The field's value from the record; false when it is null.</summary>
        protected internal virtual bool GetValue(ref int Value)
        {
            bool result;
            // The managed path converts the object data; the other path reads 4 bytes from a
            // buffer that the finally block frees even if GetData throws. Value is left untouched
            // when the field is null.
            if (IsManaged)
            {
                result = GetData(out object data, true);
                if (result) Value = VariantHelper.op_Implicit(data);
            }
            else
            {
                IntPtr buffer = Marshal.AllocHGlobal(4);
                try
                {
                    result = GetData(buffer, true);
                    if (result) Value = Marshal.ReadInt32(buffer);
                }
                finally { Marshal.FreeHGlobal(buffer); }
            }
            return result;
        }

        protected internal override int GetDataSize() => 4;

        protected internal override int GetAsInteger()
        {
            int v = 0;
            // A null field reads as 0 here, as "" in GetAsString and as Null in GetAsVariant.
            return GetValue(ref v) ? v : 0;
        }

        protected internal override double GetAsFloat() => GetAsInteger();
        protected internal override long GetAsLargeInt() => GetAsInteger();

        protected internal override string GetAsString()
        {
            int v = 0;
            return GetValue(ref v) ? v.ToString(System.Globalization.CultureInfo.InvariantCulture) : "";
        }

        protected internal override object GetAsVariant()
        {
            int v = 0;
            return GetValue(ref v) ? (object)v : Variants.Null();
        }

        /// <summary>DisplayFormat (or EditFormat while editing) as a FormatFloat mask, else plain digits.</summary>
        protected internal override void GetText(ref string Text, bool DisplayText)
        {
            int v = 0;
            if (!GetValue(ref v)) { Text = ""; return; }
            // Display text always uses DisplayFormat; edit text uses EditFormat only when it is
            // set, and DisplayFormat otherwise. With no mask, -42 becomes "-42" in invariant
            // digits; a mask is applied through TBcd's Format.
            string mask = DisplayText || string.IsNullOrEmpty(EditFormat) ? DisplayFormat : EditFormat;
            Text = string.IsNullOrEmpty(mask) ? v.ToString(System.Globalization.CultureInfo.InvariantCulture) : ((TBcd)v).Format(mask);
        }

        protected internal override void SetAsInteger(int Value)
        {
            // With MinValue 1 and MaxValue 10, writing 11 raises the range error; with both at
            // zero any int passes.
            if (FMinValue != 0 || FMaxValue != 0)
                CheckRange(Value, FMinValue, FMaxValue);
            else
                CheckRange(Value, FMinRange, FMaxRange);
            // Managed datasets take the boxed value; others get a 4-byte buffer that is freed
            // after SetData, even when SetData throws.
            if (DataSet.IsManaged)
                SetData((object)Value, true);
            else
            {
                IntPtr buffer = Marshal.AllocHGlobal(4);
                try
                {
                    Marshal.WriteInt32(buffer, Value);
                    SetData(buffer, true);
                }
                finally { Marshal.FreeHGlobal(buffer); }
            }
        }

        /// <summary>A float is rounded; one outside the field's range raises the range error.</summary>
        protected internal override void SetAsFloat(double Value)
        {
            // Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. The range is
            // checked on the rounded double before the int cast, so a value too large raises
            // instead of overflowing the cast; the error reports the unrounded value.
            double r = System.Math.Round(Value);
            int min = FMinValue != 0 || FMaxValue != 0 ? FMinValue : FMinRange;
            int max = FMinValue != 0 || FMaxValue != 0 ? FMaxValue : FMaxRange;
            if (r < min || r > max)
                RangeError(Value, min, max);
            SetAsInteger((int)r);
        }

        /// <summary>
        /// A long passes through double, so values outside the int range raise the range error
        /// instead of being truncated.
        /// </summary>
        protected internal override void SetAsLargeInt(long Value) => SetAsFloat(Value);

        /// <summary>Empty text clears the field; text that is no integer raises.</summary>
        protected internal override void SetAsString(string Value)
        {
            // Only a leading sign is allowed after trimming: " 7 " sets 7, while "12.0" and
            // "1,000" raise. Parsing as long turns "3000000000" into a range error, not a format
            // error. The message shows the untrimmed text.
            if (string.IsNullOrEmpty(Value))
                Clear();
            else if (long.TryParse(SysUtils.Trim(Value), System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out long v))
                SetAsLargeInt(v);
            else
                Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), DBConsts.SInvalidIntegerValue), new object[] { Value, DisplayName }, null);
        }

        /// <summary>
        /// A variant is converted to int first and then goes through the same range check.
        /// </summary>
        protected internal override void SetVarValue(object Value) => SetAsInteger(VariantHelper.op_Implicit(Value));

        public class IntegerFieldClass : TNumericField.NumericFieldClass
        {
            public static new IntegerFieldClass Instance = new IntegerFieldClass();
            public IntegerFieldClass()
            {
                FInstanceTypeHandle = typeof(TIntegerField).TypeHandle;
                // Links this metaclass to TNumericField's metaclass as its parent.
                FClassParent = TNumericField.NumericFieldClass.Instance;
            }
            public override object CreateField(Component AOwner) => new TIntegerField(AOwner);
        }
    }
}
