/*
 * Implements a dataset engine on top of three abstract record operations that a concrete dataset
 * supplies. Open binds the fields and puts the cursor on the first record. Navigation and edits
 * move the dataset between browse, edit and insert states, and each change goes out as a data
 * event to every attached data source. Edit copies the current record into a private buffer
 * (Append starts an empty one), field writes go to that buffer, and Post stores it back at the
 * remembered index while Cancel drops it. Field reads come from the buffer while editing and from
 * the stored record otherwise; lookup fields are computed from another dataset or a cache.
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

    /// <summary>
    /// The abstract dataset: state (inactive, browse, edit, insert), a cursor over the records, an edit
    /// buffer, the fields and the data sources it notifies. A concrete dataset stores the records: it
    /// gives their count, hands out a record's values (one per field, in Fields order; null for a
    /// null value) and stores a record posted at an index (the count to append).
    /// </summary>
    [TUnitName("Elrevia.Vcl.Db")]
    public abstract class TDataSet : Component
    {
        /// <summary>
        /// Fields order is the value order: position i in Fields is element i of every record array
        /// and of the edit buffer.
        /// </summary>
        internal TFields FFields;
        internal TFields FAggFields;
        internal TDataSetDesigner FDesigner;
        internal TDataSetField FDataSetField;
        private readonly TFieldDefs FFieldDefs = new TFieldDefs();
        private readonly List<TDataSource> FDataSources = new List<TDataSource>();
        private readonly TList FNestedDataSets = new TList();
        private bool FActive;
        private TDataSetState FState;
        /// <summary>
        /// FRecNo is the zero-based current record (-1 when there is none), FEditIndex is where
        /// Post will store the buffer, and FDisableCount counts nested DisableControls calls.
        /// </summary>
        private int FRecNo = -1, FEditIndex = -1, FDisableCount;
        private bool FEof = true, FBof = true, FChangedWhileDisabled;
        /// <summary>
        /// The edit buffer. It is non-null only between Edit or Append and the following Post,
        /// Cancel or Close.
        /// </summary>
        private object[] FBuffer;

        static TDataSet()
        {
            // Forces the Units.Db type initializer to run before any dataset is created, so
            // whatever it sets up is in place for the first dataset.
            RuntimeHelpers.RunClassConstructor(typeof(Units.Db).TypeHandle);
        }

        protected TDataSet(Component AOwner)
        {
            TComponentHelper.Create(this, AOwner);
            FFields = new TFields(this);
            FAggFields = new TFields(this);
        }

        #region Record storage (the concrete dataset)
        protected internal abstract int GetRecordCount();
        /// <summary>
        /// Edit clones what this returns, so changes in the edit buffer never reach the stored
        /// array before SetRecord.
        /// </summary>
        protected internal abstract object[] GetRecord(int Index);
        /// <summary>
        /// Index equals GetRecordCount() when Post appends a new record.
        /// </summary>
        protected internal abstract void SetRecord(int Index, object[] Values);
        protected internal virtual void InternalOpen() { }
        protected internal virtual void InternalClose() { }
        #endregion

        #region State
        public bool Active { get => FActive; set { if (value) Open(); else Close(); } }
        public TDataSetState State => FState;
        public bool IsManaged => true;
        public virtual bool CanModify => true;
        /// <summary>
        /// Zero while the dataset is closed, without asking the concrete dataset.
        /// </summary>
        public int RecordCount => FActive ? GetRecordCount() : 0;
        public int ActiveRecord => FRecNo;
        /// <summary>
        /// One-based: the first record is 1, and no current record gives 0.
        /// </summary>
        public int RecNo => FRecNo + 1;
        public bool Eof => FEof;
        public bool Bof => FBof;
        public TDataSetDesigner Designer => FDesigner;
        public string Name { get => TComponentHelper.GetName(this); set => TComponentHelper.SetName(this, value); }

        private void SetState(TDataSetState Value)
        {
            // Listeners hear deUpdateState only on a real change; setting the same state twice
            // sends nothing.
            if (FState == Value) return;
            FState = Value;
            DataEvent(TDataEvent.deUpdateState, 0);
        }

        public void CheckInactive()
        {
            if (FActive)
                Db.DatabaseError(Res(DBConsts.SDataSetOpen), this);
        }

        public void CheckActive()
        {
            if (!FActive)
                Db.DatabaseError(Res(DBConsts.SDataSetClosed), this);
        }

        internal static string Res(string Key) => Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), Key);

        /// <summary>Opens the records, numbers and binds the data fields and moves to the first record.</summary>
        public void Open()
        {
            if (FActive) return;
            // Set directly, without an event, so data sources see only the final switch to browse.
            FState = TDataSetState.dsOpening;
            try
            {
                InternalOpen();
                for (int i = 0; i < FFields.Count; i++)
                    if (FFields[i].FieldKind == TFieldKind.fkData)
                        FFields[i].FFieldNo = i + 1;
                // The dataset is marked active before binding, so code run by Bind already sees an
                // open dataset.
                FActive = true;
                foreach (TField f in FFields.FList.ToArray())
                    f.Bind(true);
            }
            catch
            {
                // A failure while opening leaves the dataset inactive and rethrows the original
                // exception.
                FActive = false;
                FState = TDataSetState.dsInactive;
                throw;
            }
            SetState(TDataSetState.dsBrowse);
            First();
        }

        /// <summary>Drops an unposted edit, unbinds the fields and closes the records.</summary>
        public void Close()
        {
            if (!FActive) return;
            // The buffer is dropped without posting, so an edit in progress is lost.
            FBuffer = null;
            foreach (TField f in FFields.FList.ToArray())
                f.Bind(false);
            InternalClose();
            FActive = false;
            FRecNo = -1;
            FEof = FBof = true;
            SetState(TDataSetState.dsInactive);
        }

        public void UpdateBufferCount() { }
        #endregion

        #region Navigation and editing
        public void First()
        {
            // Posts any edit in progress first, and raises when the dataset is closed.
            CheckBrowseMode();
            // An empty dataset gets no current record and is at both Bof and Eof.
            FRecNo = GetRecordCount() > 0 ? 0 : -1;
            FBof = true;
            FEof = FRecNo < 0;
            DataEvent(TDataEvent.deDataSetChange, 0);
        }

        public void Next()
        {
            CheckBrowseMode();
            // At the last record, Next only sets Eof: it sends no event and the position stays.
            // With 3 records and FRecNo 2, the cursor stays on the third record.
            if (FRecNo < GetRecordCount() - 1)
            {
                FRecNo++;
                FBof = false;
                DataEvent(TDataEvent.deDataSetScroll, 0);
            }
            else
                FEof = true;
        }

        /// <summary>Posts an edit in progress.</summary>
        public void CheckBrowseMode()
        {
            CheckActive();
            if (FState == TDataSetState.dsEdit || FState == TDataSetState.dsInsert)
            {
                // Data sources receive deCheckBrowseMode before Post runs, so anything they write
                // to the fields is included in the posted record.
                DataEvent(TDataEvent.deCheckBrowseMode, 0);
                Post();
            }
        }

        /// <summary>Starts editing the current record (on an empty dataset: a new one).</summary>
        public void Edit()
        {
            // Calling Edit while already editing or inserting does nothing and keeps the current
            // buffer.
            if (FState == TDataSetState.dsEdit || FState == TDataSetState.dsInsert) return;
            CheckActive();
            if (!CanModify)
                Db.DatabaseError(Res(DBConsts.SDataSetReadOnly), this);
            // With no current record, Edit becomes Append.
            if (FRecNo < 0) { Append(); return; }
            // The array copy is shallow, so field writes replace elements of the buffer only; the
            // stored record stays untouched until Post.
            FBuffer = (object[])GetRecord(FRecNo).Clone();
            FEditIndex = FRecNo;
            SetState(TDataSetState.dsEdit);
            DataEvent(TDataEvent.deRecordChange, 0);
        }

        /// <summary>Starts a new record that Post adds after the last one.</summary>
        public void Append()
        {
            CheckBrowseMode();
            if (!CanModify)
                Db.DatabaseError(Res(DBConsts.SDataSetReadOnly), this);
            FBuffer = new object[FFields.Count];
            // Appending to 5 records targets index 5, so Post passes the current count and the new
            // record lands after the last one.
            FEditIndex = GetRecordCount();
            SetState(TDataSetState.dsInsert);
            DataEvent(TDataEvent.deDataSetChange, 0);
        }

        /// <summary>Stores the edited record; a required data field left null raises and keeps the edit.</summary>
        public void Post()
        {
            if (FState != TDataSetState.dsEdit && FState != TDataSetState.dsInsert)
                Db.DatabaseError(Res(DBConsts.SNotEditing), this);
            // deUpdateRecord goes out before the required check, so values that data sources write
            // in response are both checked and posted.
            DataEvent(TDataEvent.deUpdateRecord, 0);
            foreach (TField f in FFields.FList)
                if (f.Required && f.FieldKind == TFieldKind.fkData && IsNullValue(FBuffer[FFields.IndexOf(f)]))
                {
                    f.FocusControl();
                    Db.DatabaseErrorFmt(Res(DBConsts.SFieldRequired), new object[] { f.DisplayName }, this);
                }
            SetRecord(FEditIndex, FBuffer);
            // The cursor moves to the stored record, so after an append it sits on the new last
            // record.
            FRecNo = FEditIndex;
            FEof = false;
            FBuffer = null;
            SetState(TDataSetState.dsBrowse);
            DataEvent(TDataEvent.deDataSetChange, 0);
        }

        public void Cancel()
        {
            // Outside edit or insert, Cancel does nothing. After a cancelled append, the cursor
            // stays where it was.
            if (FState != TDataSetState.dsEdit && FState != TDataSetState.dsInsert) return;
            FBuffer = null;
            SetState(TDataSetState.dsBrowse);
            DataEvent(TDataEvent.deDataSetChange, 0);
        }
        #endregion

        #region Fields
        public TFields Fields => FFields;
        public TFieldDefs FieldDefs => FFieldDefs;
        public int FieldCount => FFields.Count;
        public TField FindField(string FieldName) => FFields.FindField(FieldName);
        public TField FieldByName(string FieldName) => FFields.FieldByName(FieldName);
        public virtual bool GetIsIndexField(TField Field) => false;

        public string GetFieldFullName(TField Field) =>
            Field.ParentField == null ? Field.FieldName : Field.ParentField.FullName + "." + Field.FieldName;

        /// <summary>One name gives its field's value; a ';' list an array of the values.</summary>
        public object get_FieldValues(string FieldName)
        {
            if (FieldName != null && FieldName.IndexOf(';') >= 0)
            {
                List<object> values = new List<object>();
                // Positions are one-based and ExtractFieldName advances them, so "A;B" gives an
                // array of A's value followed by B's.
                int pos = 1;
                while (pos <= FieldName.Length)
                    values.Add(FieldByName(Db.ExtractFieldName(FieldName, ref pos)).Value);
                return values.ToArray();
            }
            // A name with no ';' gives the single value, not a one-element array.
            return FieldByName(FieldName).Value;
        }

        public void set_FieldValues(string FieldName, object Value) => FieldByName(FieldName).Value = Value;

        /// <summary>The result field(s) of the first record whose key field(s) equal KeyValues, else Null.</summary>
        public object Lookup(string KeyFields, object KeyValues, string ResultFields)
        {
            CheckActive();
            List<int> keys = ColumnsOf(KeyFields), results = ColumnsOf(ResultFields);
            // With one key field, KeyValues is the value itself. With several, it must be an
            // object array with one value per key field, in the same order.
            object[] wanted = keys.Count == 1 ? new[] { KeyValues } : (object[])KeyValues;
            // A linear scan in record order; the first match wins.
            for (int r = 0; r < GetRecordCount(); r++)
            {
                object[] rec = GetRecord(r);
                bool match = true;
                for (int k = 0; k < keys.Count && match; k++)
                    match = SameValue(rec[keys[k]], wanted[k]);
                if (!match) continue;
                // Null results come back as Variants.Null through Norm. Several result fields give
                // an array in the order they were named.
                if (results.Count == 1) return Norm(rec[results[0]]);
                return results.ConvertAll(i => Norm(rec[i])).ToArray();
            }
            return Variants.Null();
        }

        private List<int> ColumnsOf(string FieldNames)
        {
            List<int> cols = new List<int>();
            int pos = 1;
            while (pos <= (FieldNames?.Length ?? 0))
                cols.Add(FFields.IndexOf(FieldByName(Db.ExtractFieldName(FieldNames, ref pos))));
            return cols;
        }

        private static object Norm(object V) => V ?? Variants.Null();
        private static bool IsNullValue(object V) => V == null || V is DBNull;

        /// <summary>Values compare as numbers when both are numbers, else as their text (ignoring case).</summary>
        internal static bool SameValue(object A, object B)
        {
            // Two nulls are equal, and a null never equals a value; DBNull counts as null.
            if (IsNullValue(A) || IsNullValue(B)) return IsNullValue(A) && IsNullValue(B);
            if (A is TBcd ba) A = (double)ba;
            if (B is TBcd bb) B = (double)bb;
            // Non-string convertible values compare as doubles, so int 3 equals decimal 3.0 and
            // true equals 1. A type that Convert cannot turn into a double throws
            // InvalidCastException and falls through to the text comparison.
            if (A is IConvertible && B is IConvertible && !(A is string) && !(B is string))
                try { return Convert.ToDouble(A) == Convert.ToDouble(B); } catch (InvalidCastException) { }
            // The text comparison ignores case, so "abc" matches "ABC", and a number matches the
            // string "3" when its own text is "3".
            return SysUtils.SameText(Variants.VarToStr(A), Variants.VarToStr(B));
        }
        #endregion

        #region Field data
        /// <summary>The values the fields read: the edit buffer while editing, else the current record.</summary>
        private object[] ActiveValues(TDataSetState State)
        {
            // dsNewValue also reads the buffer, so the new values are the edited ones. Without a
            // buffer, the stored record is used.
            if ((State == TDataSetState.dsEdit || State == TDataSetState.dsInsert || State == TDataSetState.dsNewValue) && FBuffer != null)
                return FBuffer;
            // Null when the dataset is closed or has no current record; every reader treats that
            // as a null field value.
            if (!FActive || FRecNo < 0) return null;
            return GetRecord(FRecNo);
        }

        /// <summary>A lookup field's value is the result field of the lookup record whose keys equal its key fields.</summary>
        private object ValueOf(TField Field, TDataSetState State)
        {
            if (Field.FieldKind == TFieldKind.fkLookup)
            {
                // A lookup needs the current row's key fields; with no row, the lookup field is
                // null.
                if (ActiveValues(State) == null) return null;
                // KeyFields may list several fields separated by ';', which gives an array of key
                // values to match.
                object keys = get_FieldValues(Field.KeyFields);
                if (Field.LookupCache) return Field.LookupList.ValueOfKey(keys);
                // Without an active lookup dataset, the value is null.
                return Field.LookupDataSet != null && Field.LookupDataSet.Active ? Field.LookupDataSet.Lookup(Field.LookupKeyFields, keys, Field.LookupResultField) : null;
            }
            object[] values = ActiveValues(State);
            int i = FFields.IndexOf(Field);
            // A field beyond the record's length reads as null instead of throwing.
            return values == null || i < 0 || i >= values.Length ? null : values[i];
        }

        public bool GetFieldData(TField Field, out object Data, bool NativeFormat)
        {
            Data = ValueOf(Field, FState);
            // Data is set even when the result is false; the return value only reports whether the
            // value is non-null.
            return !IsNullValue(Data);
        }

        /// <summary>As the managed form; when Buffer is given the value is written there in its native layout.</summary>
        public bool GetFieldData(TField Field, IntPtr Buffer, bool NativeFormat)
        {
            if (!GetFieldData(Field, out object v, NativeFormat)) return false;
            if (Buffer != IntPtr.Zero)
            {
                byte[] bytes = NativeBytes(Field, v);
                // When DataSize is positive, at most DataSize bytes are copied, so a 10-byte value
                // for a field with DataSize 4 writes 4 bytes. A zero Buffer only reports whether
                // the value is non-null.
                Marshal.Copy(bytes, 0, Buffer, Field.DataSize > 0 ? System.Math.Min(bytes.Length, Field.DataSize) : bytes.Length);
            }
            return true;
        }

        private static byte[] NativeBytes(TField Field, object V)
        {
            switch (Field.DataType)
            {
                case TFieldType.ftSmallint: return BitConverter.GetBytes(Convert.ToInt16(V));
                case TFieldType.ftInteger: case TFieldType.ftAutoInc: return BitConverter.GetBytes(Convert.ToInt32(V));
                case TFieldType.ftLargeint: return BitConverter.GetBytes(Convert.ToInt64(V));
                // A boolean becomes a 16-bit value, -1 for true and 0 for false, and the IntPtr
                // SetFieldData reads any nonzero value back as true.
                case TFieldType.ftBoolean: return BitConverter.GetBytes((short)(Convert.ToBoolean(V) ? -1 : 0));
                case TFieldType.ftFloat: case TFieldType.ftCurrency: return BitConverter.GetBytes(Convert.ToDouble(V));
                case TFieldType.ftFMTBcd: case TFieldType.ftBCD: return TBcd.ToBytes(TBcd.op_Implicit(V));
            }
            // For any other type, a byte array passes through unchanged and every other value
            // becomes the bytes of its text.
            return V as byte[] ?? Elrevia.Delphi.Units.System.BytesOf(Variants.VarToStr(V));
        }

        /// <summary>Writes a field of the record being edited (null clears it) and tells the field and the data sources.</summary>
        public void SetFieldData(TField Field, object Data, bool NativeFormat)
        {
            if (FState != TDataSetState.dsEdit && FState != TDataSetState.dsInsert)
                Db.DatabaseError(Res(DBConsts.SNotEditing), this);
            // The read-only check applies only to data fields.
            if (Field.ReadOnly && Field.FieldKind == TFieldKind.fkData)
                Db.DatabaseErrorFmt(Res(DBConsts.SFieldReadOnly), new object[] { Field.DisplayName }, this);
            int i = FFields.IndexOf(Field);
            // A field that is not in Fields is ignored without an error.
            if (i < 0) return;
            // Validate runs before the value is stored, so a raise there leaves the buffer
            // unchanged.
            Field.Validate(IntPtr.Zero);
            FBuffer[i] = Data;
            Field.Change();
            // The changed field goes out as the event's info.
            DataEvent(TDataEvent.deFieldChange, Field);
        }

        /// <summary>As the managed form, the value read from Buffer in the field type's native layout.</summary>
        public void SetFieldData(TField Field, IntPtr Buffer, bool NativeFormat)
        {
            object v = null;
            // A zero Buffer leaves v null, which clears the field.
            if (Buffer != IntPtr.Zero)
                switch (Field.DataType)
                {
                    // A Smallint is widened to int when it is read back.
                    case TFieldType.ftSmallint: v = (int)Marshal.ReadInt16(Buffer); break;
                    case TFieldType.ftInteger: case TFieldType.ftAutoInc: v = Marshal.ReadInt32(Buffer); break;
                    case TFieldType.ftLargeint: v = Marshal.ReadInt64(Buffer); break;
                    case TFieldType.ftBoolean: v = Marshal.ReadInt16(Buffer) != 0; break;
                    case TFieldType.ftFloat: case TFieldType.ftCurrency: v = BitConverter.Int64BitsToDouble(Marshal.ReadInt64(Buffer)); break;
                    default:
                        // BCD types read 34 bytes and become a TBcd; any other type reads DataSize
                        // bytes and is stored as a byte array.
                        byte[] b = new byte[Field.DataType == TFieldType.ftFMTBcd || Field.DataType == TFieldType.ftBCD ? 34 : Field.DataSize];
                        Marshal.Copy(Buffer, b, 0, b.Length);
                        v = b.Length == 34 && (Field.DataType == TFieldType.ftFMTBcd || Field.DataType == TFieldType.ftBCD) ? (object)TBcd.FromBytes(b) : b;
                        break;
                }
            SetFieldData(Field, v, NativeFormat);
        }

        /// <summary>dsOldValue/dsCurValue: the value stored in the record; dsNewValue: the edited one.</summary>
        public object GetStateFieldValue(TDataSetState State, TField Field)
        {
            // Old and current values come from the stored record and ignore the buffer. During
            // insert there is no stored record, so the value is null.
            object v = State == TDataSetState.dsNewValue ? ValueOf(Field, FState) : (FActive && FRecNo >= 0 && FState != TDataSetState.dsInsert ? GetRecord(FRecNo)[FFields.IndexOf(Field)] : null);
            return Norm(v);
        }

        /// <summary>
        /// State is not consulted. The write goes through SetFieldData, so the dataset must be
        /// editing, and DBNull is stored as null.
        /// </summary>
        public void SetStateFieldValue(TDataSetState State, TField Field, object Value) => SetFieldData(Field, IsNullValue(Value) ? null : Value, true);

        /// <summary>A stream over the blob value; what is written to it is stored in the record when it is freed.</summary>
        public virtual TStream CreateBlobStream(TField Field, TBlobStreamMode Mode) => new TBlobStream(this, Field, Mode);

        public virtual void CloseBlob(TField Field) { }

        private sealed class TBlobStream : TMemoryStream
        {
            private readonly TDataSet FDataSet;
            private readonly TField FField;
            private readonly TBlobStreamMode FMode;
            private bool FDone;

            public TBlobStream(TDataSet DataSet, TField Field, TBlobStreamMode Mode)
            {
                FDataSet = DataSet;
                FField = Field;
                FMode = Mode;
                // A write-only stream starts empty; the other modes load the current value first.
                if (Mode == TBlobStreamMode.bmWrite)
                    return;
                DataSet.GetFieldData(Field, out object v, true);
                // Null becomes zero bytes, and a value that is not a byte array becomes the bytes
                // of its text.
                byte[] data = v as byte[] ?? (v == null || v is DBNull ? new byte[0] : Elrevia.Delphi.Units.System.BytesOf(Variants.VarToStr(v)));
                FStream.Write(data, 0, data.Length);
                FStream.Position = 0;
            }

            public override void Dispose()
            {
                // The flag makes a second Dispose or Free write nothing.
                if (FDone) return;
                FDone = true;
                // Read-only streams never write back. The others store their bytes through
                // SetFieldData, so the dataset must still be editing when the stream is freed; an
                // empty stream clears the field.
                if (FMode != TBlobStreamMode.bmRead)
                {
                    byte[] data = ToArray();
                    FDataSet.SetFieldData(FField, data.Length == 0 ? null : data, true);
                    if (FField is TBlobField blob) blob.Modified = true;
                }
            }
        }
        #endregion

        #region Data sources and events
        public void AddDataSource(TDataSource DataSource)
        {
            FDataSources.Add(DataSource);
            // The back-reference is set before UpdateState, so the source sees this dataset's
            // state.
            DataSource.FDataSet = this;
            UpdateBufferCount();
            DataSource.UpdateState();
        }

        public void RemoveDataSource(TDataSource DataSource)
        {
            // The reference is cleared before UpdateState, so the source then reflects having no
            // dataset.
            DataSource.FDataSet = null;
            FDataSources.Remove(DataSource);
            UpdateBufferCount();
            DataSource.UpdateState();
        }

        /// <summary>The master data source of a detail dataset; none here.</summary>
        public virtual TDataSource GetDataSource() => null;

        /// <summary>Passes an event to the data sources; while controls are disabled it is held back.</summary>
        public void DataEvent(TDataEvent Event, object Info)
        {
            // While controls are disabled, events are dropped instead of queued; only the fact
            // that one happened is kept.
            if (FDisableCount > 0)
            {
                FChangedWhileDisabled = true;
                return;
            }
            // Iterates a copy, so a handler that attaches or detaches a source does not break the
            // loop.
            foreach (TDataSource ds in FDataSources.ToArray())
                ds.DataEvent(Event, Info);
        }

        public void DisableControls() => FDisableCount++;

        public void EnableControls()
        {
            // Only the call that brings the count back to zero acts, and only if an event was
            // dropped. For example, Disable twice, Next, then Enable once sends nothing; the
            // second Enable sends deUpdateState and then deDataSetChange. Extra calls at zero are
            // ignored.
            if (FDisableCount > 0 && --FDisableCount == 0 && FChangedWhileDisabled)
            {
                FChangedWhileDisabled = false;
                DataEvent(TDataEvent.deUpdateState, 0);
                DataEvent(TDataEvent.deDataSetChange, 0);
            }
        }
        #endregion

        #region Nested datasets
        public TList NestedDataSets => FNestedDataSets;

        /// <summary>The dataset field this dataset is nested in; setting it registers with that field.</summary>
        public TDataSetField DataSetField
        {
            get => FDataSetField;
            set
            {
                if (FDataSetField == value) return;
                // Only a closed dataset can change its field.
                CheckInactive();
                // Detaches from the old field before registering with the new one.
                FDataSetField?.AssignNestedDataSet(null);
                FDataSetField = value;
                value?.AssignNestedDataSet(this);
            }
        }

        /// <summary>A dataset of this dataset's class, nested in Field.</summary>
        public virtual TDataSet CreateNestedDataSet(TDataSetField Field)
        {
            // Needs a public constructor of the concrete class that accepts the field as its only
            // argument.
            TDataSet result = (TDataSet)Activator.CreateInstance(GetType(), Field);
            result.DataSetField = Field;
            return result;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Closes first, which drops any unposted edit, then detaches the data sources from
                // last to first.
                Close();
                while (FDataSources.Count > 0)
                    RemoveDataSource(FDataSources[FDataSources.Count - 1]);
            }
            base.Dispose(disposing);
        }
    }
}
