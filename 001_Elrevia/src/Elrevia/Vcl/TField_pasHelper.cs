/*
 * Holds the internal state and machinery behind TField's properties. Setters compare before
 * storing and notify an active dataset through PropertyChanged, and setters that must not run
 * while the dataset is open call CheckInactive. It also provides lookup-field support, streaming
 * hooks and the base type-conversion chain. Membership is kept in two places at once: the FDataSet
 * and FParentField links, and the collections that list the field (dataset FFields or FAggFields,
 * or a parent's Fields). SetDataSet and SetParentField update both in a fixed order. Base
 * conversions either chain to another conversion or throw AccessError.
 */
using Elrevia.Delphi;
using Elrevia.Vcl.Units;
using System;
using System.Runtime.InteropServices;

namespace Elrevia.Vcl
{
    public partial class TField
    {
        /// <summary>
        /// Single-handler storage behind the four events. Change, GetDisplayText, GetEditText,
        /// SetEditText and Validate read these fields when deciding whether to call a handler.
        /// </summary>
        internal TFieldNotifyEvent FOnChange;

        internal TFieldGetTextEvent FOnGetText;

        internal TFieldSetTextEvent FOnSetText;

        internal TFieldNotifyEvent FOnValidate;

        /// <summary>
        /// The pending raw value shared by SetData, Validate and GetData. SetData sets it for the
        /// duration of a write and resets it to zero afterward, Validate fills it only when it is
        /// still zero, and GetData reads it while FValidating is true.
        /// </summary>
        internal System.IntPtr FValueBuffer;

        internal string FEditMask;

        internal byte[] FValidChars;

        /// <summary>
        /// When true, lookup values come from the in-memory LookupList filled by RefreshLookupList;
        /// otherwise each lookup queries LookupDataSet.
        /// </summary>
        internal bool FLookupCache;

        /// <summary>
        /// Sets Value for a lookup field from the current record's KeyFields values. With caching,
        /// the key is looked up in LookupList. Otherwise LookupDataSet.Lookup matches
        /// LookupKeyFields and returns LookupResultField, but only when that dataset is active;
        /// with no cache and a closed or missing lookup dataset, Value is left unchanged.
        /// </summary>
        internal void CalcLookupValue()
        {
            if (FLookupCache)
            {
                Value = LookupList.ValueOfKey(FDataSet.get_FieldValues(FKeyFields));
            }
            else if (FLookupDataSet != null && FLookupDataSet.Active)
            {
                Value = FLookupDataSet.Lookup(FLookupKeyFields, FDataSet.get_FieldValues(FKeyFields), FLookupResultField);
            }
        }

        internal bool GetCalculated()
        {
            bool Result = FFieldKind == TFieldKind.fkCalculated;
            return Result;
        }

        /// <summary>
        /// The display label and the display name are the same value; see GetDisplayName.
        /// </summary>
        internal string GetDisplayLabel()
        {
            string Result = GetDisplayName();
            return Result;
        }

        /// <summary>
        /// An explicit label takes precedence, and an empty label falls back to the field name. For
        /// example, FieldName CUST_NO with no label yields CUST_NO, and with the label Customer it
        /// yields Customer.
        /// </summary>
        internal string GetDisplayName()
        {
            string Result;
            if (Elrevia.Delphi.Units.System.CompareStr(FDisplayLabel, "") != 0)
            {
                Result = FDisplayLabel;
            }
            else
            {
                Result = FFieldName;
            }
            return Result;
        }

        /// <summary>
        /// Display mode passes true as the third argument. When OnGetText is assigned it replaces
        /// GetText entirely, and Result starts empty, so a handler that sets nothing yields an
        /// empty string.
        /// </summary>
        internal string GetDisplayText()
        {
            string Result = "";
            if (FOnGetText != null)
            {
                FOnGetText(this, ref Result, true);
            }
            else
            {
                GetText(ref Result, true);
            }
            return Result;
        }

        /// <summary>
        /// A positive stored width takes precedence; zero or negative falls back to
        /// GetDefaultWidth, which is 10 in the base class.
        /// </summary>
        internal int GetDisplayWidth()
        {
            int Result;
            if (FDisplayWidth > 0)
            {
                Result = FDisplayWidth;
            }
            else
            {
                Result = GetDefaultWidth();
            }
            return Result;
        }

        internal string GetEditText()
        {
            string Result = "";
            if (FOnGetText != null)
            {
                FOnGetText(this, ref Result, false);
            }
            else
            {
                GetText(ref Result, false);
            }
            return Result;
        }

        /// <summary>
        /// Only a nested field with a dataset asks the dataset for a qualified name; a top-level
        /// field, or a nested one with no dataset, returns plain FieldName.
        /// </summary>
        internal string GetFullName()
        {
            string Result;
            if (FParentField == null || DataSet == null)
            {
                Result = FieldName;
            }
            else
            {
                Result = DataSet.GetFieldFullName(this);
            }
            return Result;
        }

        /// <summary>
        /// The position within the collection that lists this field: the parent's Fields for a
        /// nested field, the dataset's FFields for a top-level one, and -1 when the field is
        /// detached.
        /// </summary>
        internal int GetIndex()
        {
            int Result;
            if (FParentField != null)
            {
                Result = ((int)FParentField.Fields.IndexOf(this));
            }
            else
            {
                if (FDataSet != null)
                {
                    Result = ((int)DataSet.FFields.IndexOf(this));
                }
                else
                {
                    Result = -1;
                }
            }
            return Result;
        }

        /// <summary>
        /// Only top-level fields of a dataset ask the dataset; nested or detached fields always
        /// report false.
        /// </summary>
        internal bool GetIsIndexField()
        {
            bool Result;
            if (FDataSet != null && FParentField == null)
            {
                Result = DataSet.GetIsIndexField(this);
            }
            else
            {
                Result = false;
            }
            return Result;
        }

        internal bool GetLookup()
        {
            bool Result = FFieldKind == TFieldKind.fkLookup;
            return Result;
        }

        /// <summary>
        /// Created on first access, so this getter never returns null; Dispose frees the list.
        /// </summary>
        internal TLookupList GetLookupList()
        {
            if (FLookupList == null)
            {
                FLookupList = new TLookupList();
            }
            TLookupList Result = FLookupList;
            return Result;
        }

        [return: Variant]
        internal object GetCurValue()
        {
            // DataSet must be non-null; each of these three state reads dereferences it directly.
            object Result = DataSet.GetStateFieldValue(TDataSetState.dsCurValue, this);
            return Result;
        }

        [return: Variant]
        internal object GetNewValue()
        {
            object Result = DataSet.GetStateFieldValue(TDataSetState.dsNewValue, this);
            return Result;
        }

        [return: Variant]
        internal object GetOldValue()
        {
            object Result = DataSet.GetStateFieldValue(TDataSetState.dsOldValue, this);
            return Result;
        }

        internal bool IsDisplayLabelStored()
        {
            bool Result = Elrevia.Delphi.Units.System.CompareStr(FDisplayLabel, "") != 0;
            return Result;
        }

        internal bool IsDisplayWidthStored()
        {
            bool Result = FDisplayWidth > 0;
            return Result;
        }

        internal void ReadAttributeSet(TReader Reader)
        {
            // Reader callbacks registered in DefineProperties. ReadCalculated and ReadLookup
            // change the kind only when the stored flag is true; a false flag leaves FFieldKind as
            // it was.
            FAttributeSet = Reader.ReadString();
        }

        internal void ReadCalculated(TReader Reader)
        {
            if (Reader.ReadBoolean())
            {
                FFieldKind = TFieldKind.fkCalculated;
            }
        }

        internal void ReadLookup(TReader Reader)
        {
            if (Reader.ReadBoolean())
            {
                FFieldKind = TFieldKind.fkLookup;
            }
        }

        /// <summary>
        /// The setters in this group store only on change and then call PropertyChanged. Alignment
        /// and the edit mask pass false, meaning layout is not affected, while label, width,
        /// read-only and visibility changes pass true.
        /// </summary>
        internal void SetAlignment(TAlignment Value)
        {
            if (FAlignment != Value)
            {
                FAlignment = Value;
                PropertyChanged(false);
            }
        }

        /// <summary>
        /// Setting true forces fkCalculated. Setting false reverts to fkData only when the field is
        /// currently calculated, so setting Calculated to false on a lookup field leaves it a
        /// lookup field. Both paths go through the FieldKind property and its checks.
        /// </summary>
        internal void SetCalculated(bool Value)
        {
            if (Value)
            {
                FieldKind = TFieldKind.fkCalculated;
            }
            else
            {
                if (FieldKind == TFieldKind.fkCalculated)
                {
                    FieldKind = TFieldKind.fkData;
                }
            }
        }

        /// <summary>
        /// A label equal to FieldName is stored as empty, so the display falls back to the name,
        /// the label is not streamed, and the display follows a later rename. For example, with
        /// FieldName Price, setting the label Price stores empty, while Unit price is stored as
        /// given.
        /// </summary>
        internal void SetDisplayLabel(string Value)
        {
            if (Elrevia.Delphi.Units.System.CompareStr(Value, FFieldName) == 0)
            {
                Value = "";
            }
            if (Elrevia.Delphi.Units.System.CompareStr(FDisplayLabel, Value) != 0)
            {
                FDisplayLabel = Value;
                PropertyChanged(true);
            }
        }

        internal void SetDisplayWidth(int Value)
        {
            if (FDisplayWidth != Value)
            {
                FDisplayWidth = Value;
                PropertyChanged(true);
            }
        }

        /// <summary>
        /// Unlike the other setters it does not compare first, so every assignment calls
        /// PropertyChanged(false).
        /// </summary>
        internal void SetEditMask([In] [TEditMask] string Value)
        {
            FEditMask = Value;
            PropertyChanged(false);
        }

        internal void SetEditText([In] string Value)
        {
            if (FOnSetText != null)
            {
                FOnSetText(this, Value);
            }
            else
            {
                SetText(Value);
            }
        }

        /// <summary>
        /// Refuses to run while the dataset is active. The duplicate-name check runs only when the
        /// field has a dataset and the new name differs under SameText, so a rename that SameText
        /// treats as equal skips it. FFieldNameHashValue is recomputed from the new name so it
        /// never holds a stale hash, a label equal to the new name is emptied as in
        /// SetDisplayLabel, and the dataset's field list is then told it changed.
        /// </summary>
        internal void SetFieldName([In] string Value)
        {
            CheckInactive();
            if (FDataSet != null && !Units.SysUtils.SameText(Value, FFieldName))
            {
                FFields.CheckFieldName(Value);
            }
            FFieldName = Value;
            FFieldNameHashValue = TNamedItem.HashName(FFieldName);
            if (Elrevia.Delphi.Units.System.CompareStr(FDisplayLabel, Value) == 0)
            {
                FDisplayLabel = "";
            }
            if (FDataSet != null)
            {
                FDataSet.FFields.Changed();
            }
        }

        /// <summary>
        /// Does nothing for a field that is in no collection; otherwise the collection moves the
        /// field to position Value.
        /// </summary>
        internal void SetIndex(int Value)
        {
            if (FFields != null)
            {
                FFields.SetFieldIndex(this, Value);
            }
        }

        /// <summary>
        /// Mirrors SetCalculated: false reverts to fkData only when the field is currently a lookup
        /// field.
        /// </summary>
        internal void SetLookup(bool Value)
        {
            if (Value)
            {
                FieldKind = TFieldKind.fkLookup;
            }
            else
            {
                if (FieldKind == TFieldKind.fkLookup)
                {
                    FieldKind = TFieldKind.fkData;
                }
            }
        }

        /// <summary>
        /// Allowed only while the dataset is inactive. A field's own dataset is rejected as its
        /// lookup source with SCircularDataLink, while null is accepted and clears the link.
        /// </summary>
        internal void SetLookupDataSet(TDataSet Value)
        {
            CheckInactive();
            if (Value != null && Object.Equals(Value, FDataSet))
            {
                Db.DatabaseError(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SCircularDataLink"), this);
            }
            FLookupDataSet = Value;
        }

        /// <summary>
        /// This setter and the three after it only require an inactive dataset; the names are not
        /// checked until ValidateLookupInfo runs when the field is bound.
        /// </summary>
        internal void SetLookupKeyFields([In] string Value)
        {
            CheckInactive();
            FLookupKeyFields = Value;
        }

        internal void SetLookupResultField([In] string Value)
        {
            CheckInactive();
            FLookupResultField = Value;
        }

        internal void SetKeyFields([In] string Value)
        {
            CheckInactive();
            FKeyFields = Value;
        }

        internal void SetLookupCache([In] bool Value)
        {
            CheckInactive();
            FLookupCache = Value;
        }

        internal void SetNewValue([In] [Variant] object Value)
        {
            // Writes through the dataset's dsNewValue state, so DataSet must be set.
            DataSet.SetStateFieldValue(TDataSetState.dsNewValue, this, Value);
        }

        /// <summary>
        /// Read-only and visibility changes store only on change and pass true to PropertyChanged
        /// because they affect layout.
        /// </summary>
        internal void SetReadOnly([In] bool Value)
        {
            if (FReadOnly != Value)
            {
                FReadOnly = Value;
                PropertyChanged(true);
            }
        }

        internal void SetVisible(bool Value)
        {
            if (FVisible != Value)
            {
                FVisible = Value;
                PropertyChanged(true);
            }
        }

        internal void ValidateLookupInfo(bool All)
        {
            // Raises SLookupInfoError when KeyFields is empty in any call, or, with All, when
            // LookupDataSet, LookupKeyFields or LookupResultField is missing. For example, All
            // false with KeyFields set passes this check even without a lookup dataset.
            if (All && (FLookupDataSet == null || Elrevia.Delphi.Units.System.CompareStr(FLookupKeyFields, "") == 0 || Elrevia.Delphi.Units.System.CompareStr(FLookupResultField, "") == 0) || Elrevia.Delphi.Units.System.CompareStr(FKeyFields, "") == 0)
            {
                string Fmt = Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SLookupInfoError");
                object[] Args = new object[]
                {
                    DisplayName
                };
                Units.Db.DatabaseErrorFmt(Fmt, Args, null);
            }
            // KeyFields must name fields in this field's collection. With All, the lookup dataset
            // is then opened, which is why RefreshLookupList saves and restores its Active state,
            // and LookupResultField must resolve through FieldByName.
            FFields.CheckFieldNames(FKeyFields);
            if (All)
            {
                FLookupDataSet.Open();
                FLookupDataSet.FFields.CheckFieldNames(FLookupKeyFields);
                FLookupDataSet.FieldByName(FLookupResultField);
            }
        }

        internal void WriteAttributeSet(TWriter Writer)
        {
            Writer.WriteString(FAttributeSet);
        }

        internal void WriteCalculated(TWriter Writer)
        {
            // Both writers always write true; DefineProperties calls them only when the matching
            // Differs helper returns true.
            Writer.WriteBoolean(true);
        }

        internal void WriteLookup(TWriter Writer)
        {
            Writer.WriteBoolean(true);
        }

        /// <summary>
        /// Builds, but does not throw, an EDatabaseError that names the field and the requested
        /// type. The base Get and Set conversions throw what it returns, and it is virtual so
        /// descendants can change the error; for example, reading AsBoolean on a base TField throws
        /// it with the type name Boolean.
        /// </summary>
        protected internal virtual EDatabaseError AccessError([In] string TypeName)
        {
            string Msg = Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SFieldAccessError");

            EDatabaseError Result;
            object[] args = new object[]
            {
                DisplayName,
                TypeName
            };
            Result = new EDatabaseError(SysUtils.Format(Msg, args));
            return Result;
        }

        protected internal bool GetIsManaged()
        {
            bool Result;
            if (FDataSet == null)
            {
                Result = false;
            }
            else
            {
                Result = FDataSet.IsManaged;
            }
            return Result;
        }

        /// <summary>
        /// Only lookup fields react, and only when binding. A cached lookup rebuilds its list,
        /// which also validates; an uncached one validates and opens its lookup dataset. Unbinding
        /// does nothing here.
        /// </summary>
        protected internal virtual void Bind(bool Binding)
        {
            if (FFieldKind == TFieldKind.fkLookup)
            {
                if (Binding)
                {
                    if (FLookupCache)
                    {
                        RefreshLookupList();
                    }
                    else
                    {
                        ValidateLookupInfo(true);
                    }
                }
            }
        }

        /// <summary>
        /// Convenient property setter methods call CheckInactive to ensure they are not
        /// called while the related dataset is active.
        /// </summary>
        protected internal void CheckInactive()
        {
            if (FDataSet != null)
            {
                FDataSet.CheckInactive();
            }
        }

        /// <summary>
        /// Change fires the OnChange event.
        /// </summary>
        protected internal virtual void Change()
        {
            if (FOnChange != null)
            {
                FOnChange(this);
            }
        }

        /// <summary>
        /// DataChanged notifies the dataset that the field has been modified.
        /// </summary>
        protected internal void DataChanged()
        {
            // FDataSet must be set, because it is dereferenced without a check.
            FDataSet.DataEvent(TDataEvent.deFieldChange, this);
        }

        protected internal virtual void DefineProperties(TFiler Filer)//virtual
        {
            // Registers three extra streamed properties, each written only when its Differs helper
            // returns true. With an ancestor, a property is written only when it differs from the
            // ancestor field; without one, only when it is non-empty or true. The FilerContext
            // carries the filer to those static helpers.
            FilerContext Context = new FilerContext();
            Context.Filer = Filer;

            Context.Filer.DefineProperty("AttributeSet", new TReaderProc(ReadAttributeSet), new TWriterProc(WriteAttributeSet), AttributeSetDiffers(this, ref Context));
            Context.Filer.DefineProperty("Calculated", new TReaderProc(ReadCalculated), new TWriterProc(WriteCalculated), CalculatedDiffers(this, ref Context));
            Context.Filer.DefineProperty("Lookup", new TReaderProc(ReadLookup), new TWriterProc(WriteLookup), LookupDiffers(this, ref Context));
        }

        void Vcl.IPersistentObject.DefineProperties(TFiler Filer)
        {
            this.DefineProperties(Filer);
        }

        private static bool AttributeSetDiffers(TField Self, ref FilerContext Context)
        {
            bool Result;
            if (Context.Filer.Ancestor != null)
            {
                // The ancestor comparison uses CompareText, while the case without an ancestor
                // tests for a non-empty value with CompareStr.
                Result = Units.SysUtils.CompareText(Self.FAttributeSet, (Context.Filer.Ancestor as TField).FAttributeSet) != 0;
            }
            else
            {
                Result = Elrevia.Delphi.Units.System.CompareStr(Self.FAttributeSet, "") != 0;
            }
            return Result;
        }

        private static bool CalculatedDiffers(TField Self, ref FilerContext Context)
        {
            bool Result;
            if (Context.Filer.Ancestor != null)
            {
                Result = Self.Calculated != (Context.Filer.Ancestor as TField).Calculated;
            }
            else
            {
                Result = Self.Calculated;
            }
            return Result;
        }

        private static bool LookupDiffers(TField Self, ref FilerContext Context)
        {
            bool Result;
            if (Context.Filer.Ancestor != null)
            {
                Result = Self.Lookup != (Context.Filer.Ancestor as TField).Lookup;
            }
            else
            {
                Result = Self.Lookup;
            }
            return Result;
        }

        protected internal virtual void FreeBuffers()
        {
        }

        /// <summary>
        /// The base chain runs from BCD to Currency to Float, and Float throws. A descendant that
        /// overrides only GetAsFloat therefore also serves AsCurrency and AsBCD, while one that
        /// overrides nothing fails with the Float access error even when AsBCD was requested.
        /// </summary>
        protected internal virtual TBcd GetAsBCD()//virtual
        {
            TBcd Result = default(TBcd);
            Result = (TBcd)(GetAsCurrency());
            Result.CloneDigits();
            return Result;
        }

        protected internal virtual bool GetAsBoolean()//virtual
        {
            throw AccessError("Boolean");
        }

        /// <summary>
        /// Allocates DataSize bytes of unmanaged memory, asks GetData for the non-native format,
        /// and copies all DataSize bytes out; a null value gives an empty array. The buffer is
        /// freed in finally on every path. For example, with DataSize 8 and a value present, the
        /// result always has exactly 8 bytes.
        /// </summary>
        protected internal virtual byte[] GetAsByteArray()
        {
            byte[] Result = default(byte[]);
            System.IntPtr buf = Marshal.AllocHGlobal(DataSize);
            try
            {
                if (!(GetData(buf, false)))
                {
                    Result = new byte[0];
                }
                else
                {
                    Result = new byte[DataSize];
                    Marshal.Copy(buf, Result, 0, DataSize);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
            return Result;
        }

        protected internal virtual Currency GetAsCurrency()//virtual
        {
            Currency Result = (Currency)(GetAsFloat());
            return Result;
        }

        protected internal virtual TDateTime GetAsDateTime()//virtual
        {
            throw AccessError("DateTime");
        }

        protected internal virtual float GetAsSingle()//virtual
        {
            throw AccessError("Single");
        }

        protected internal virtual double GetAsFloat()//virtual
        {
            throw AccessError("Float");
        }

        [return: Extended]
        protected internal virtual double GetAsExtended()
        {
            // Extended values are carried as double and come from GetAsFloat, just as
            // SetAsExtended goes to SetAsFloat.
            double Result = GetAsFloat();
            return Result;
        }

        protected internal virtual int GetAsInteger()//virtual
        {
            throw AccessError("Integer");
        }

        protected internal virtual long GetAsLargeInt()//virtual
        {
            throw AccessError("Int64");
        }

        protected internal virtual TSQLTimeStamp GetAsSqlTimeStamp()//virtual
        {
            throw AccessError("SQLTimeStamp");
        }

        protected internal virtual TSQLTimeStampOffset GetAsSqlTimeStampOffset()//virtual
        {
            throw AccessError("SQLTimeStampOffset");
        }

        /// <summary>
        /// The base text is the class description from GetClassDesc rather than any data.
        /// </summary>
        protected internal virtual string GetAsString()//virtual
        {
            string Result = GetClassDesc();
            return Result;
        }

        protected internal virtual AnsiString GetAsAnsiString()//virtual
        {
            AnsiString Result = default(AnsiString);
            // Converts through BytesOf on the string value; SetAsAnsiString converts back with
            // StringOf and then calls SetAsString.
            Result.Data = Elrevia.Delphi.Units.System.BytesOf(GetAsString());
            return Result;
        }

        protected internal virtual byte[] GetAsBytes()//virtual
        {
            byte[] Result = GetAsByteArray();
            return Result;
        }

        [return: Variant]
        protected internal virtual object GetAsVariant()//virtual
        {
            throw AccessError("Variant");
        }

        /// <summary>
        /// A field with FieldNo 0 or less is never modifiable. In dsSetKey state only index fields
        /// are; in any other state the field must not be ReadOnly and the dataset's CanModify must
        /// be true.
        /// </summary>
        protected internal virtual bool GetCanModify()//virtual
        {
            bool Result;
            if ((FieldNo > 0))
            {
                if ((DataSet.State != TDataSetState.dsSetKey))
                {
                    int v;
                    if (ReadOnly || !DataSet.CanModify)
                    {
                        v = 0;
                    }
                    else
                    {
                        v = 1;
                    }
                    Result = (v != 0);
                }
                else
                {
                    Result = IsIndexField;
                }
            }
            else
            {
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Builds a label from the class name. The name is copied into a length-prefixed byte
        /// string, with the length at index 0 and the copy limited to 63 characters. The first
        /// character is skipped when its byte value is 84, a trailing FIELD is dropped, and the
        /// remainder is wrapped in parentheses and uppercased when the field is not null.
        /// </summary>
        protected internal virtual string GetClassDesc()//virtual
        {
            int i;
            int Len;
            string Result = default(string);
            byte[] ClassNameBytes = new byte[64];
            byte[] NameBuffer = new byte[256];
            Elrevia.Delphi.Units.System.StringToShortString(ref NameBuffer, 255, ClassName(TObjectHelper.ClassType(this) as TField.FieldClass));
            Elrevia.Delphi.Units.System.ShortStringCopy(ref ClassNameBytes, NameBuffer, 63);
            i = 1;
            Len = ClassNameBytes[0];
            if ((ClassNameBytes[1] == 84))
            {
                i = 2;
            }
            // The trailing five characters are tested with CompareText only when at least five
            // remain after the start position, so a very short name is never reduced to nothing.
            if (((Len - i) >= 5))
            {
                byte[] Temp = new byte[64];
                Elrevia.Delphi.Units.System.ShortStringSubstring(ref Temp, 64, ClassNameBytes, Len - 4, 5);
                if ((Units.SysUtils.CompareText(Elrevia.Delphi.Units.System.ShortStringToString(Temp), "FIELD") == 0))
                {
                    Len = (int)(Len - 5);
                }
            }

            byte[] Desc = new byte[64];
            // For example, a 12-character name whose first byte is 84 and that ends in Field gives
            // i=2; the last five characters, positions 8 through 12, match, so Len becomes 7, and
            // the (7+1)-2 = 6 characters from position 2 to 7 are kept.
            Elrevia.Delphi.Units.System.ShortStringSubstring(ref Desc, 64, ClassNameBytes, i, (Len + 1) - i);
            object[] Args = new object[]
            {
                Desc
            };
            Units.SysUtils.FmtStr(ref Result, "(%s)", Args);
            if (!(IsNull))
            {
                Result = Units.SysUtils.WideUpperCase(Result);
            }
            return Result;
        }

        /// <summary>
        /// The base class stores no raw data. GetAsByteArray, CopyData and SetAsByteArray size
        /// their work from this value, so in the base class they move zero bytes and any non-empty
        /// array is rejected.
        /// </summary>
        protected internal virtual int GetDataSize()//virtual
        {
            int Result = 0;
            return Result;
        }

        protected internal virtual void CopyData(System.IntPtr Source, System.IntPtr Dest)
        {
            int I = 0;
            int Temp = DataSize - 1;
            if ((Temp >= 0))
            {
                Temp = (int)(Temp + 1);
                do
                {
                    System.Runtime.InteropServices.Marshal.WriteByte(Dest, I, System.Runtime.InteropServices.Marshal.ReadByte(Source, I));
                    I = ((int)I + 1);
                }
                while (I != Temp);
            }
        }

        protected internal virtual int GetDefaultWidth()//virtual
        {
            int Result = 10;
            return Result;
        }

        /// <summary>
        /// Top-level, blob and non-data fields return FFieldNo as stored. A nested data field adds
        /// its own Offset when that is positive; otherwise the nearest ancestor with a positive
        /// Offset contributes Offset times (Size+1). For example, FFieldNo 2 with Offset 3 gives 5;
        /// with Offset 0 and a parent of Offset 3 and Size 4 it gives 2 + 3*5 = 17; with no such
        /// ancestor it stays 2.
        /// </summary>
        protected internal virtual int GetFieldNo()//virtual
        {
            int Result;
            TObjectField p;
            Result = FFieldNo;
            if (FParentField != null && !(TObjectHelper.ClassType(this) as TField.FieldClass).IsBlob() && FieldKind == TFieldKind.fkData)
            {
                if (Offset > 0)
                {
                    Result = ((int)FFieldNo + Offset);
                }
                else
                {
                    p = FParentField;
                    if (p != null)
                    {
                        do
                        {
                            if (p.Offset > 0)
                            {
                                Result = (int)((int)FFieldNo + (p.Offset * ((int)p.Size + 1)));
                                break;
                            }
                            p = p.ParentField;
                        }
                        while (p != null);
                    }
                }

            }
            return Result;
        }

        protected internal virtual bool GetHasConstraints()//virtual
        {
            int v;
            // True when any of the custom constraint, imported constraint or default expression is
            // non-empty.
            if (Elrevia.Delphi.Units.System.CompareStr(CustomConstraint, "") == 0 && Elrevia.Delphi.Units.System.CompareStr(ImportedConstraint, "") == 0 && Elrevia.Delphi.Units.System.CompareStr(DefaultExpression, "") == 0)
            {
                v = 0;
            }
            else
            {
                v = 1;
            }
            bool Result = (v != 0);
            return Result;
        }

        protected internal virtual bool GetIsNull()//virtual
        {
            // Calls GetData with a zero buffer, which reports presence without copying; during
            // validation the result reflects whether a pending buffer exists.
            bool Result = !(GetData(System.IntPtr.Zero, true));
            return Result;
        }

        protected internal virtual int GetSize()//virtual
        {
            int Result = FSize;
            return Result;
        }

        protected internal virtual void GetText(ref string Text, bool DisplayText)//virtual
        {
            // The base class ignores DisplayText, so display and edit text are both the
            // GetAsString value.
            Text = GetAsString();
        }

        protected internal virtual void Notification(System.ComponentModel.Component AComponent, Elrevia.Vcl.TOperation Operation)//virtual
        {
            TComponentHelper.Notification(this, AComponent, Operation);
            // After the helper's handling, a removed component that is this field's lookup dataset
            // is dropped, so the field does not keep the reference.
            if ((Operation == TOperation.opRemove && Object.Equals(AComponent, FLookupDataSet)))
            {
                FLookupDataSet = null;
            }
        }

        void Vcl.IVclComponent.Notification(System.ComponentModel.Component AComponent, Elrevia.Vcl.TOperation Operation)
        {
            this.Notification(AComponent, Operation);
        }

        protected internal void PropertyChanged(bool LayoutAffected)
        {
            // Only an active dataset is notified. The event comes from Db.DataEvents, the second
            // entry when layout is affected and the first otherwise, with 0 as the info argument.
            if ((FDataSet != null && FDataSet.Active))
            {
                FDataSet.DataEvent(Db.DataEvents[LayoutAffected ? 1 : 0], 0);
            }
        }

        protected internal virtual void ReadState(TReader Reader)//virtual
        {
            TComponentHelper.ReadState(this, Reader);
            // After the helper reads the stream, the reader's parent decides membership: an object
            // field makes this field nested, a dataset makes it top-level, and anything else
            // leaves both links unchanged. This is the loading-time counterpart of
            // SetParentComponent, which ignores calls while loading.
            if (((System.ComponentModel.Component)(Reader.Parent) is TObjectField))
            {
                ParentField = ((System.ComponentModel.Component)(Reader.Parent) as TObjectField);
            }
            else if (((System.ComponentModel.Component)(Reader.Parent) is TDataSet))
            {
                DataSet = ((System.ComponentModel.Component)(Reader.Parent) as TDataSet);
            }
        }

        void Vcl.IVclComponent.ReadState(TReader Reader)
        {
            this.ReadState(Reader);
        }

        protected internal virtual void SetAsBCD([In] TBcd Value)//virtual
        {
            SetAsCurrency((Currency)Value);
        }

        protected internal virtual void SetAsBoolean(bool Value)//virtual
        {
            throw AccessError("Boolean");
        }

        protected internal virtual void SetAsByteArray([In] byte[] Value)
        {
            int Len;
            // Null counts as length 0. An array longer than DataSize raises SInvalidVarByteArray;
            // for example, 10 bytes into an 8-byte field are rejected.
            if (Value == null)
            {
                Len = 0;
            }
            else
            {
                Len = Value.Length;
            }
            if (Len > DataSize)
            {
                string Msg = Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SInvalidVarByteArray");
                object[] Args = new object[]
                {
                    DisplayName
                };
                Units.Db.DatabaseErrorFmt(Msg, Args, null);
            }
            // Managed datasets receive the array as a variant. Otherwise a DataSize-byte unmanaged
            // buffer receives the bytes, is written in the non-native format and is freed in
            // finally.
            if (DataSet.IsManaged)
            {
                SetData(VariantHelper.op_Implicit(Value), true);
            }
            else
            {
                IntPtr p = Marshal.AllocHGlobal(DataSize);
                try
                {
                    if (Value != null) Marshal.Copy(Value, 0, p, Value.Length);
                    SetData(p, false);
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }

        protected internal virtual void SetAsCurrency(Currency Value)//virtual
        {
            // SetAsBCD, SetAsCurrency and SetAsFloat form the write-side mirror of the read chain,
            // so a descendant that overrides SetAsFloat also accepts currency and BCD values.
            SetAsFloat((double)Value);
        }

        protected internal virtual void SetAsDateTime(TDateTime Value)//virtual
        {
            throw AccessError("DateTime");
        }

        protected internal virtual void SetAsSingle(float Value)//virtual
        {
            throw AccessError("Single");
        }

        protected internal virtual void SetAsFloat(double Value)//virtual
        {
            throw AccessError("Float");
        }

        protected internal virtual void SetAsExtended([Extended] double Value)
        {
            SetAsFloat(Value);
        }

        protected internal virtual void SetAsInteger(int Value)//virtual
        {
            throw AccessError("Integer");
        }

        protected internal virtual void SetAsLargeInt(System.Int64 Value)//virtual
        {
            throw AccessError("Int64");
        }

        protected internal virtual void SetAsSQLTimeStamp([In] TSQLTimeStamp Value)//virtual
        {
            throw AccessError("SQLTimeStamp");
        }

        protected internal virtual void SetAsSQLTimeStampOffset([In] TSQLTimeStampOffset Value)//virtual
        {
            throw AccessError("SQLTimeStampOffset");
        }

        protected internal virtual void SetAsString([In] string Value)//virtual
        {
            throw AccessError("String");
        }

        protected internal virtual void SetAsAnsiString([In] AnsiString Value)//virtual
        {
            SetAsString(Elrevia.Delphi.Units.System.StringOf(Value.Data));
        }

        protected internal virtual void SetAsBytes([In] byte[] Value)//virtual
        {
            SetAsByteArray(Value);
        }

        protected internal virtual void SetAsVariant([In] [Variant] object Value)//virtual
        {
            // Null clears the field; any other value goes to SetVarValue. An EVariantError from
            // the conversion is reported as SFieldValueError naming the field, with ExceptObject
            // set to the original error while that database error is raised. Other exceptions
            // propagate unchanged.
            if (Units.Variants.VarIsNull(Value))
            {
                Clear();
            }
            else
            {
                try
                {
                    SetVarValue(Value);
                }
                catch (EVariantError e)
                {
                    Elrevia.Delphi.Units.System.ExceptObject = e;
                    string Msg = Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SFieldValueError");
                    object[] Args = new object[]
                    {
                        DisplayName
                    };
                    Units.Db.DatabaseErrorFmt(Msg, Args, null);
                    Elrevia.Delphi.Units.System.ExceptObject = null;
                }
            }
        }

        protected internal virtual void SetDataSet(TDataSet ADataSet)//virtual
        {
            // Both the old and the new dataset must be inactive, and the field name must be free
            // in the target's list: FAggFields for aggregates, FFields otherwise.
            if (!Object.Equals(ADataSet, FDataSet))
            {
                if (FDataSet != null)
                {
                    FDataSet.CheckInactive();
                }
                if (ADataSet != null)
                {
                    ADataSet.CheckInactive();
                    if (FieldKind == TFieldKind.fkAggregate)
                    {
                        ADataSet.FAggFields.CheckFieldName(FFieldName);
                    }
                    else
                    {
                        ADataSet.FFields.CheckFieldName(FFieldName);
                    }
                }
                // A field whose parent belongs to a different dataset than the target is detached
                // from that parent; otherwise it is removed from its old dataset's list. It joins
                // the target's list only when it has no parent after that step, and FDataSet is
                // assigned last.
                if (FParentField != null && !Object.Equals(FParentField.DataSet, ADataSet))
                {
                    FParentField.FFields.Remove(this);
                    FParentField = null;
                }
                else if (FDataSet != null)
                {
                    if (FieldKind == TFieldKind.fkAggregate)
                    {
                        FDataSet.FAggFields.Remove(this);
                    }
                    else
                    {
                        FDataSet.FFields.Remove(this);
                    }
                }
                if (ADataSet != null && FParentField == null)
                {
                    if (FieldKind == TFieldKind.fkAggregate)
                    {
                        ADataSet.FAggFields.Add(this);
                    }
                    else
                    {
                        ADataSet.FFields.Add(this);
                    }
                }
                FDataSet = ADataSet;
            }
        }

        protected internal void SetDataType(TFieldType Value)
        {
            FDataType = Value;
        }

        protected internal virtual void SetFieldKind(Elrevia.Vcl.TFieldKind Value)//virtual
        {
            // The owning collection checks the new kind first. With a dataset designer attached,
            // the change is wrapped in BeginDesign and EndDesign and CheckInactive is skipped;
            // without a designer, the dataset must be inactive.
            if (FFieldKind != Value)
            {
                if (FFields != null)
                {
                    FFields.CheckFieldKind(Value, this);
                }
                if (DataSet != null && DataSet.FDesigner != null)
                {
                    TDataSetDesigner Designer = DataSet.Designer;
                    Designer.BeginDesign();
                    try
                    {
                        FFieldKind = Value;
                    }
                    finally
                    {
                        Designer.EndDesign();
                    }
                }
                else
                {
                    CheckInactive();
                    FFieldKind = Value;
                }
            }
        }

        protected internal virtual void SetParentField(TObjectField AField)//virtual
        {
            // Attaching requires the field's dataset and the parent's dataset to be inactive and
            // the name to be free in the parent's Fields. The field then joins the parent's
            // Fields, leaves its dataset's FFields and takes the parent's dataset. Detaching with
            // null adds the field back to its dataset's FFields. In both cases the old parent
            // drops it last, after the new membership exists.
            if (!Object.Equals(AField, FParentField))
            {
                if (FDataSet != null)
                {
                    FDataSet.CheckInactive();
                }
                if (AField != null)
                {
                    if (AField.DataSet != null)
                    {
                        AField.DataSet.CheckInactive();
                    }
                    AField.Fields.CheckFieldName(FFieldName);
                    AField.Fields.Add(this);
                    if (FDataSet != null)
                    {
                        FDataSet.FFields.Remove(this);
                    }
                    FDataSet = AField.DataSet;
                }
                else if (FDataSet != null)
                {
                    FDataSet.FFields.Add(this);
                }
                if (FParentField != null)
                {
                    FParentField.Fields.Remove(this);
                }
                FParentField = AField;
            }
        }

        protected internal virtual void SetSize(int Value)//virtual
        {
            // The dataset must be inactive, and the class reference validates the size before
            // FSize changes, so a rejected size leaves FSize untouched.
            CheckInactive();
            (TObjectHelper.ClassType(this) as TField.FieldClass).CheckTypeSize(Value);
            FSize = Value;
        }

        protected internal virtual void SetText([In] string Value)//virtual
        {
            // In the base class this throws the String access error, because SetAsString is not
            // implemented there.
            SetAsString(Value);
        }

        protected internal virtual void SetVarValue([In] [Variant] object Value)//virtual
        {
            // Descendants override this to accept variants; AssignValue's fallback and
            // SetAsVariant both end up here for non-null values.
            throw AccessError("Variant");
        }

        protected internal void SetAutoGenerateValue([In] TAutoRefreshFlag Value)
        {
            CheckInactive();
            FAutoGenerateValue = Value;
        }

        /// <summary>
        /// False when there is no dataset; otherwise the dataset's IsManaged value.
        /// </summary>
        protected internal bool IsManaged { get { bool Result = GetIsManaged(); return Result; } }

    }
}
