/*
 * Implements the behavior of a dataset column. Typed accessors such as AsInteger, AsString and
 * AsBCD, and Value, route through protected virtual Get and Set methods; the base versions either
 * chain to another type or throw an access error, so a descendant field type overrides only the
 * conversions it supports. Raw data moves between the field and its owning TDataSet through
 * GetData and SetData, which require a dataset and call its GetFieldData and SetFieldData. SetData
 * and Validate share FValueBuffer and FValidating, so an OnValidate handler that reads the field
 * during a write sees the pending buffer instead of the stored record. The nested FieldClass
 * supplies the class-level size check and the factory.
 */
using Elrevia.Delphi;
using Elrevia.Vcl;
using Elrevia.Vcl.Units;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Elrevia.Vcl
{
    public partial class TField
    {
        #region Destructors

        /// <summary>
        /// Runs once, guarded by Disposed_. With a dataset attached, it closes the dataset before
        /// removing the field from FFields. It then frees the lookup list through FreeAndNil, using
        /// a local of type object because a ref argument must match the parameter type exactly,
        /// copies the nulled result back, and finally disposes the base component.
        /// </summary>
        [TIdentifier("Destroy")]
        public virtual void Dispose()
        {
            if (!Disposed_)
            {
                if (FDataSet != null)
                {
                    FDataSet.Close();
                    if (FFields != null)
                    {
                        FFields.Remove(this);
                    }
                }
                object ALookupList = FLookupList;
                Units.SysUtils.FreeAndNil(ref ALookupList);
                FLookupList = (TLookupList)ALookupList;
                base.Dispose();
                Disposed_ = true;
            }
        }

        #endregion Destructors

        #region Public Methods

        /// <summary>
        /// A null source clears the field. Another TField contributes only its Value variant, so
        /// its display settings and other properties are not copied. Any other source falls back to
        /// TPersistentHelper.Assign.
        /// </summary>
        public virtual void Assign(System.MarshalByRefObject Source)//virtual
        {
            if (Source == null)
            {
                Clear();
            }
            else if ((Source is TField))
            {
                Value = (Source as TField).Value;
            }
            else
            {
                TPersistentHelper.Assign(this, Source);
            }
        }

        /// <summary>
        /// Picks the typed setter from the variant type code of Value, so a typed descendant
        /// receives the value through its own conversion instead of SetVarValue; empty and null go
        /// to Clear. For example, a variant holding a double goes to AsFloat and one holding a
        /// currency goes to AsCurrency.
        /// </summary>
        public void AssignValue([In] [Variant] object Value)
        {
            int T = Units.Variants.VarType(Value);
            switch (T)
            {
                case Units.Variants.varEmpty:
                case Units.Variants.varNull:
                    {
                        Clear();
                        break;
                    }
                case Units.Variants.varSmallint:
                case Units.Variants.varInteger:
                case Units.Variants.varShortInt:
                case Units.Variants.varByte:
                case Units.Variants.varWord:
                // The bare numeric codes listed beside the named constants are routed exactly like
                // the named cases in the same group.
                case 0x13:
                case 0x14:
                case 0x15:
                    {
                        AsInteger = VariantHelper.op_Implicit(Value);
                        break;
                    }
                case Units.Variants.varSingle:
                    {
                        AsSingle = VariantHelper.op_Implicit(Value);
                        break;
                    }
                case Units.Variants.varDouble:
                    {
                        AsFloat = VariantHelper.op_Implicit(Value);
                        break;
                    }
                case Units.Variants.varCurrency:
                    {
                        AsCurrency = VariantHelper.op_Implicit(Value);
                        break;
                    }
                case Units.Variants.varDate:
                case 0x17:
                    {
                        AsDateTime = VariantHelper.op_Implicit(Value);
                        break;
                    }
                case Units.Variants.varOleStr:
                case 0x16:
                    {
                        AsString = VariantHelper.op_Implicit(Value);
                        break;
                    }
                case 11:
                    {
                        AsBoolean = VariantHelper.op_Implicit(Value);
                        break;
                    }
                // A nested variant passes on unchanged through AsVariant.
                case Units.Variants.varVariant:
                    {
                        AsVariant = Value;
                        break;
                    }
                case 14:
                    {
                        AsBCD = TBcd.op_Implicit(Value);
                        break;
                    }
                case 9:
                case 10:
                case 13:
                case 15:
                // Codes not matched above reach this block, including the four listed explicitly.
                // Arrays are stored whole through AsVariant. The SQL timestamp and FMTBcd variant
                // types are tested with if statements because their codes come from function
                // calls, which C# does not accept as case labels; they go to AsDateTime and AsBCD.
                // Anything else raises SFieldValueError naming the field.
                default:
                    {
                        if ((Units.Variants.VarIsArray(Value)))
                        {
                            AsVariant = Value;
                        }
                        else if ((Units.Variants.VarType(Value) == Units.SqlTimSt.VarSQLTimeStamp()))
                        {
                            AsDateTime = VariantHelper.op_Implicit(Value);
                        }
                        else if ((Units.Variants.VarType(Value) == Units.FMTBcd.VarFMTBcd()))
                        {
                            AsBCD = TBcd.op_Implicit(Value);
                        }
                        else
                        {
                            string Msg = Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SFieldValueError");
                            object[] Args = new object[]
                            {
                                DisplayName
                            };
                            Units.Db.DatabaseErrorFmt(Msg, Args, null);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes a null by calling SetData with a zero buffer. Only fkData and fkInternalCalc
        /// fields are cleared; for any other kind, such as fkCalculated or fkLookup, Clear does
        /// nothing.
        /// </summary>
        public virtual void Clear()//virtual
        {
            TFieldKind field;
            field = FieldKind;
            if (field == TFieldKind.fkData || field == TFieldKind.fkInternalCalc)
            {
                SetData(System.IntPtr.Zero, true);
            }
        }

        public void FocusControl()
        {
            // Does nothing when there is no dataset or it is not active; otherwise the dataset
            // receives deFocusControl with this field as the argument.
            if ((FDataSet != null && FDataSet.Active))
            {
                TField pField = this;
                FDataSet.DataEvent(TDataEvent.deFocusControl, pField);
            }
        }

        /// <summary>
        /// Reports whether the field holds a value and optionally copies it into Buffer. A missing
        /// dataset raises SDataSetMissing first. While Validate is running, the answer comes from
        /// FValueBuffer, the pending value, and CopyData copies DataSize bytes from it; otherwise
        /// the dataset reads the current record. A zero Buffer asks only whether a value exists,
        /// which is how GetIsNull uses it.
        /// </summary>
        public bool GetData(System.IntPtr Buffer, [DefaultParameterValue(true)] bool NativeFormat)
        {
            bool Result;
            if ((FDataSet == null))
            {
                string Msg = Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SDataSetMissing");
                object[] Args = new object[]
                {
                    DisplayName
                };
                Units.Db.DatabaseErrorFmt(Msg, Args, null);
            }
            if (FValidating)
            {
                Result = (FValueBuffer != IntPtr.Zero);
                if ((Result && Buffer != IntPtr.Zero))
                {
                    CopyData(FValueBuffer, Buffer);
                }
            }
            else
            {
                Result = FDataSet.GetFieldData(this, Buffer, NativeFormat);
            }
            return Result;
        }

        /// <summary>
        /// Managed-dataset counterpart. Buffer starts as null and Result as false. It has no
        /// validation path: calling it while Validate is running raises a database error instead of
        /// reading a pending value.
        /// </summary>
        public bool GetData([Variant] out object Buffer, [DefaultParameterValue(true)] bool NativeFormat)
        {
            bool Result = false;
            Buffer = null;
            if ((FDataSet == null))
            {
                string Msg = Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SDataSetMissing");
                object[] Args = new object[]
                {
                    DisplayName
                };
                Units.Db.DatabaseErrorFmt(Msg, Args, null);
            }
            if (FValidating)
            {
                Units.Db.DatabaseError("Validating not supported on Managed DataSets", null);
            }
            else
            {
                Result = FDataSet.GetFieldData(this, out Buffer, NativeFormat);
            }
            return Result;
        }

        /// <summary>
        /// A nested field reports its parent object field as its parent component; a top-level
        /// field reports its dataset, which may be null.
        /// </summary>
        public virtual System.ComponentModel.Component GetParentComponent()//virtual
        {
            System.ComponentModel.Component Result;
            if (ParentField != null)
            {
                Result = ParentField;
            }
            else
            {
                Result = DataSet;
            }
            return Result;
        }

        public virtual bool HasParent()//virtual
        {
            bool Result = true;
            return Result;
        }

        /// <summary>
        /// Rebuilds the cached lookup list from LookupDataSet. ValidateLookupInfo(true) opens that
        /// dataset, so its Active state is saved first and restored in the outer finally, which
        /// closes it again if it was closed. The list is cleared through the LookupList getter,
        /// which creates the list when missing, and the loop then calls Add on FLookupList
        /// directly, relying on that creation. Controls stay disabled during the scan and are
        /// re-enabled even if a read fails.
        /// </summary>
        public void RefreshLookupList()
        {
            if (FLookupDataSet != null)
            {
                TDataSet LookupDataSet;
                bool ADataSetActive = FLookupDataSet.Active;
                ValidateLookupInfo(true);
                LookupDataSet = FLookupDataSet;
                try
                {
                    ((TList)LookupList).Clear();
                    LookupDataSet.DisableControls();
                    try
                    {
                        LookupDataSet.First();
                        while (!LookupDataSet.Eof)
                        {
                            // Each record adds one pair: the values of LookupKeyFields as the key
                            // and the value of LookupResultField as the result.
                            FLookupList.Add(LookupDataSet.get_FieldValues(FLookupKeyFields), LookupDataSet.get_FieldValues(FLookupResultField));
                            LookupDataSet.Next();
                        }
                    }
                    finally
                    {
                        LookupDataSet.EnableControls();
                    }
                }
                finally
                {
                    LookupDataSet.Active = ADataSetActive;
                }
            }
            else
            {
                // Without a lookup dataset, only the presence and validity of KeyFields is
                // checked.
                ValidateLookupInfo(false);
            }
        }

        /// <summary>
        /// Publishes Buffer in FValueBuffer for the duration of SetFieldData, so a Validate call
        /// made by the dataset during the write keeps this buffer, and an OnValidate handler reads
        /// the new value through GetData. The finally resets the buffer to zero even if the write
        /// throws. A zero Buffer is how Clear writes a null.
        /// </summary>
        public void SetData(System.IntPtr Buffer, [DefaultParameterValue(true)] bool NativeFormat)
        {
            if ((FDataSet == null))
            {
                string Msg = Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SDataSetMissing");
                object[] Args = new object[]
                {
                    DisplayName
                };
                Units.Db.DatabaseErrorFmt(Msg, Args, null);
            }
            FValueBuffer = Buffer;
            try
            {
                FDataSet.SetFieldData(this, Buffer, NativeFormat);
            }
            finally
            {
                FValueBuffer = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Managed-dataset overload: the value goes straight to SetFieldData without touching
        /// FValueBuffer, so validation has no pending value to see.
        /// </summary>
        public void SetData([Variant] object Buffer, [DefaultParameterValue(true)] bool NativeFormat)
        {
            if ((FDataSet == null))
            {
                string Msg = Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SDataSetMissing");
                object[] Args = new object[]
                {
                    DisplayName
                };
                Units.Db.DatabaseErrorFmt(Msg, Args, null);
            }
            FDataSet.SetFieldData(this, Buffer, NativeFormat);
        }

        /// <summary>
        /// Empty in the base class; SetDataType is what stores FDataType.
        /// </summary>
        public virtual void SetFieldType(TFieldType Value)//virtual
        {
        }

        /// <summary>
        /// Ignored while the component is loading, because ReadState assigns ParentField or DataSet
        /// from the reader's parent at that point. Otherwise a TObjectField parent makes this a
        /// nested field, and anything else is cast to TDataSet, so AParent must be a TObjectField,
        /// a TDataSet or null.
        /// </summary>
        public virtual void SetParentComponent(System.ComponentModel.Component AParent)//virtual
        {
            if ((TComponentHelper.get_ComponentState(this) & Elrevia.Vcl.TComponentState.csLoading) == 0)
            {
                if (AParent is TObjectField)
                {
                    ParentField = (TObjectField)AParent;
                }
                else
                {
                    DataSet = (TDataSet)AParent;
                }
            }
        }

        /// <summary>
        /// Calls OnValidate only when a handler is assigned. A FValueBuffer already set by an
        /// enclosing SetData is kept; otherwise Buffer becomes the pending value. FValidating makes
        /// GetData read that buffer and is cleared in finally even if the handler raises. Validate
        /// itself never resets FValueBuffer; SetData's finally does.
        /// </summary>
        public void Validate(System.IntPtr Buffer)
        {
            if (get_OnValidate() != null)
            {
                if (FValueBuffer == IntPtr.Zero)
                {
                    FValueBuffer = Buffer;
                }
                FValidating = true;
                try
                {
                    get_OnValidate()(this);
                }
                finally
                {
                    FValidating = false;
                }
            }
        }

        #endregion Public Methods

        #region Public Properties

        [Browsable(false)]
        public TBcd AsBCD
        {
            get
            {
                TBcd Result = default(TBcd);
                Result = GetAsBCD();
                Result.CloneDigits();
                return Result;
            }
            [param: In]
            set
            {
                SetAsBCD(value);
            }
        }

        [Browsable(false)]
        public bool AsBoolean
        {
            get
            {
                bool Result = GetAsBoolean();
                return Result;
            }
            set
            {
                SetAsBoolean(value);
            }
        }

        [Browsable(false)]
        public Elrevia.Delphi.Currency AsCurrency
        {
            get
            {
                Elrevia.Delphi.Currency Result = GetAsCurrency();
                return Result;
            }
            set
            {
                SetAsCurrency(value);
            }
        }

        [Browsable(false)]
        public TDateTime AsDateTime
        {
            get
            {
                TDateTime Result = GetAsDateTime();
                return Result;
            }
            set
            {
                SetAsDateTime(value);
            }
        }

        /// <summary>
        /// AsSQLTimeStamp
        /// </summary>
        [Browsable(false)]
        public TSQLTimeStamp AsSQLTimeStamp
        {
            get
            {
                TSQLTimeStamp Result = GetAsSqlTimeStamp();
                return Result;
            }
            [param: In]
            set
            {
                SetAsSQLTimeStamp(value);
            }
        }

        /// <summary>
        /// AsSQLTimeStampOffset
        /// </summary>
        [Browsable(false)]
        public TSQLTimeStampOffset AsSQLTimeStampOffset
        {
            get
            {
                TSQLTimeStampOffset Result = GetAsSqlTimeStampOffset();
                return Result;
            }
            [param: In]
            set
            {
                SetAsSQLTimeStampOffset(value);
            }
        }

        [Browsable(false)]
        public float AsSingle
        {
            get
            {
                float Result = GetAsSingle();
                return Result;
            }
            set
            {
                SetAsSingle(value);
            }
        }

        [Browsable(false)]
        public double AsFloat
        {
            get
            {
                double Result = GetAsFloat();
                return Result;
            }
            set
            {
                SetAsFloat(value);
            }
        }

        [Browsable(false)]
        [Extended]
        public double AsExtended
        {
            [return: Extended]
            get
            {
                double Result = GetAsExtended();
                return Result;
            }
            [param: Extended]
            set
            {
                SetAsExtended(value);
            }
        }

        [Browsable(false)]
        public int AsInteger
        {
            get
            {
                int Result = GetAsInteger();
                return Result;
            }
            set
            {
                SetAsInteger(value);
            }
        }

        [Browsable(false)]
        public long AsLargeInt
        {
            get
            {
                Int64 Result = GetAsLargeInt();
                return Result;
            }
            set
            {
                SetAsLargeInt(value);
            }
        }

        [Browsable(false)]
        public string AsString
        {
            get
            {
                string Result = GetAsString();
                return Result;
            }
            [param: In]
            set
            {
                SetAsString(value);
            }
        }

        /// <summary>
        /// AsAnsiString
        /// </summary>
        [Browsable(false)]
        public AnsiString AsAnsiString
        {
            get
            {
                AnsiString Result = GetAsAnsiString();
                return Result;
            }
            [param: In]
            set
            {
                SetAsAnsiString(value);
            }
        }

        [Browsable(false)]
        public byte[] AsBytes
        {
            get
            {
                byte[] Result = GetAsBytes();
                return Result;
            }
            [param: In]
            set
            {
                SetAsBytes(value);
            }
        }

        [Browsable(false)]
        [Variant]
        public object AsVariant
        {
            [return: Variant]
            get
            {
                // AsVariant and Value share GetAsVariant and SetAsVariant. The base getter throws
                // an access error; the base setter clears on null and otherwise calls SetVarValue.
                object Result = GetAsVariant();
                return Result;
            }
            [param: In]
            [param: Variant]
            set
            {
                SetAsVariant(value);
            }
        }

        [Browsable(false)]
        public string AttributeSet
        {
            get
            {
                string Result = FAttributeSet;
                return Result;
            }
            set
            {
                FAttributeSet = value;
            }
        }

        [Browsable(false)]
        public bool Calculated
        {
            get
            {
                bool Result = GetCalculated();
                return Result;
            }
            set
            {
                SetCalculated(value);
            }
        }

        [Browsable(false)]
        public bool CanModify
        {
            get
            {
                bool Result = GetCanModify();
                return Result;
            }
        }

        [Browsable(false)]
        [Variant]
        public object CurValue
        {
            [return: Variant]
            get
            {
                // CurValue, NewValue and OldValue read the field through the dataset's
                // GetStateFieldValue for dsCurValue, dsNewValue and dsOldValue, so DataSet must be
                // set.
                object Result = GetCurValue();
                return Result;
            }
        }

        /// <summary>
        /// DataSet
        /// Indicates the dataset that owns the field.
        /// </summary>
        public TDataSet DataSet
        {
            get
            {
                TDataSet Result = FDataSet;
                return Result;
            }
            set
            {
                SetDataSet(value);
            }
        }

        /// <summary>
        /// DataSet is never written as a property. When a stream is read back, the link is restored
        /// from the reader's parent in ReadState.
        /// </summary>
        public bool stored_DataSet()
        {
            bool Result = false;
            return Result;
        }

        /// <summary>
        /// Actual data size of field
        /// </summary>
        [Browsable(false)]
        public int DataSize
        {
            get
            {
                int Result = GetDataSize();
                return Result;
            }
        }

        /// <summary>
        /// Data type of field
        /// </summary>
        [Browsable(false)]
        public TFieldType DataType
        {
            get
            {
                TFieldType Result = FDataType;
                return Result;
            }
        }

        /// <summary>
        /// Display label of the field
        /// </summary>
        [Browsable(false)]
        public string DisplayName
        {
            get
            {
                string Result = GetDisplayName();
                return Result;
            }
        }

        /// <summary>
        /// Display text of the field value
        /// </summary>
        [Browsable(false)]
        public string DisplayText
        {
            get
            {
                string Result = GetDisplayText();
                return Result;
            }
        }

        /// <summary>
        /// EditMask provides a mask for the text being inserted/modified in the
        /// associated data-aware control.
        /// </summary>
        [Browsable(false)]
        [TEditMask]
        public string EditMask
        {
            [return: TEditMask]
            get
            {
                string Result = FEditMask;
                return Result;
            }
            [param: In]
            [param: TEditMask]
            set
            {
                SetEditMask(value);
            }
        }

        /// <summary>
        /// Read-only alias that returns the same FEditMask string as EditMask.
        /// </summary>
        [Browsable(false)]
        [TEditMask]
        public string EditMaskPtr
        {
            [return: TEditMask]
            get
            {
                string Result = FEditMask;
                return Result;
            }
        }

        /// <summary>
        /// FieldNo represents the column.
        /// </summary>
        [Browsable(false)]
        public int FieldNo
        {
            get
            {
                int Result = GetFieldNo();
                return Result;
            }
        }

        /// <summary>
        /// Qualified field name
        /// </summary>
        [Browsable(false)]
        public string FullName
        {
            get
            {
                string Result = GetFullName();
                return Result;
            }
        }

        /// <summary>
        /// IsIndexField indicates whether the data field is part of the index.
        /// </summary>
        [Browsable(false)]
        public bool IsIndexField // IsIndexField is read-only.
        {
            get
            {
                bool Result = GetIsIndexField();
                return Result;
            }
        }

        /// <summary>
        /// IsNull specifies whether the field has no value.
        /// </summary>
        [Browsable(false)]
        public bool IsNull // IsNull is read-only.
        {
            get
            {
                bool Result = GetIsNull();
                return Result;
            }
        }

        /// <summary>
        /// Indicates whether this field is a lookup field.
        /// If it is a lookup field, the
        /// LookupDataSet, LookupKeyFields, LookupResultFields, and KeyFields properties
        /// must also be set.
        /// </summary>
        [Browsable(false)]
        public bool Lookup
        {
            get
            {
                bool Result = GetLookup();
                return Result;
            }
            set
            {
                SetLookup(value);
            }
        }

        [Browsable(false)]
        public TLookupList LookupList
        {
            get
            {
                TLookupList Result = GetLookupList();
                return Result;
            }
        }

        /// <summary>
        /// When editing a field, NewValue refers to the field value typed in by
        /// the user.
        /// </summary>
        [Browsable(false)]
        [Variant]
        public object NewValue
        {
            [return: Variant]
            get
            {
                object Result = GetNewValue();
                return Result;
            }
            [param: In]
            [param: Variant]
            set
            {
                SetNewValue(value);
            }
        }

        /// <summary>
        /// Read-only here. GetFieldNo adds this Offset, or that of an ancestor field, to compute
        /// the column number of a nested field.
        /// </summary>
        [Browsable(false)]
        public int Offset
        {
            get
            {
                int Result = FOffset;
                return Result;
            }
        }

        /// <summary>
        /// This property applies to a field component when the dataset is in
        /// edit mode (dsEdit or dsInsert).
        /// </summary>
        [Browsable(false)]
        [Variant]
        public object OldValue
        {
            [return: Variant]
            get
            {
                object Result = GetOldValue();
                return Result;
            }
        }

        /// <summary>
        /// When the field is a child of another field, ParentField identifies the parent field.
        /// </summary>
        [Browsable(false)]
        public TObjectField ParentField
        {
            get
            {
                TObjectField Result = FParentField;
                return Result;
            }
            set
            {
                SetParentField(value);
            }
        }

        /// <summary>
        /// Maximum data size
        /// </summary>
        [Browsable(false)]
        public int Size
        {
            get
            {
                int Result = GetSize();
                return Result;
            }
            set
            {
                SetSize(value);
            }
        }

        /// <summary>
        /// When a field represents text (string) data, Text refers to the displayed value of the data.
        /// </summary>
        [Browsable(false)]
        public string Text
        {
            get
            {
                // Text reads in edit mode, passing false to OnGetText or GetText, while
                // DisplayText passes true. Writing Text goes to OnSetText when it is assigned and
                // to SetText otherwise.
                string Result = GetEditText();
                return Result;
            }
            [param: In]
            set
            {
                SetEditText(value);
            }
        }

        [Browsable(false)]
        public byte[] ValidChars
        {
            get
            {
                byte[] Result = default(byte[]);
                Elrevia.Delphi.Units.System.SetCopy(ref Result, FValidChars, 32);
                return Result;
            }
            set
            {
                Elrevia.Delphi.Units.System.SetCopy(ref FValidChars, value, 32);
            }
        }

        /// <summary>
        /// When a field component represents a single data item, Value provides easy access to
        /// the value of the field as a Variant.
        ///
        /// When a field represents a set of data items or object handles, Value can be used to get
        /// or set the values of its components.
        /// </summary>
        [Browsable(false)]
        [Variant]
        public object Value
        {
            [return: Variant]
            get
            {
                // Uses the same accessors as AsVariant, so the two properties are interchangeable.
                object Result = GetAsVariant();
                return Result;
            }
            [param: In]
            [param: Variant]
            set
            {
                SetAsVariant(value);
            }
        }

        #endregion Public Properties

        #region Published Properties

        /// <summary>
        /// Alignment used in data-aware controls.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue((short)0)]
        public TAlignment Alignment
        {
            get
            {
                TAlignment Result = FAlignment;
                return Result;
            }
            set
            {
                SetAlignment(value);
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue((short)0)]
        public TAutoRefreshFlag AutoGenerateValue
        {
            get
            {
                TAutoRefreshFlag Result = FAutoGenerateValue;
                return Result;
            }
            [param: In]
            set
            {
                // SetAutoGenerateValue calls CheckInactive before storing.
                SetAutoGenerateValue(value);
            }
        }

        /// <summary>
        /// A plain field with no dataset check and no change notification. A non-empty value here,
        /// in ImportedConstraint or in DefaultExpression makes HasConstraints true.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public string CustomConstraint
        {
            get
            {
                string Result = FCustomConstraint;
                return Result;
            }
            set
            {
                FCustomConstraint = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        public string ConstraintErrorMessage
        {
            get
            {
                string Result = FConstraintErrorMessage;
                return Result;
            }
            set
            {
                FConstraintErrorMessage = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        public string DefaultExpression
        {
            get
            {
                string Result = FDefaultExpression;
                return Result;
            }
            set
            {
                FDefaultExpression = value;
            }
        }

        /// <summary>
        /// DisplayLabel provides a convenient way of modifying the displayed the name of the
        /// field bound to a data-aware control.
        /// </summary>
        public string DisplayLabel
        {
            get
            {
                string Result = GetDisplayLabel();
                return Result;
            }
            set
            {
                SetDisplayLabel(value);
            }
        }

        /// <summary>
        /// The label is written only when it is non-empty. SetDisplayLabel stores a label equal to
        /// FieldName as empty, so such a label is not written either.
        /// </summary>
        public bool stored_DisplayLabel()
        {
            bool Result = IsDisplayLabelStored();
            return Result;
        }

        public int DisplayWidth
        {
            get
            {
                int Result = GetDisplayWidth();
                return Result;
            }
            set
            {
                SetDisplayWidth(value);
            }
        }

        /// <summary>
        /// The width is written only when an explicit positive width is set; zero or negative means
        /// GetDefaultWidth supplies the value.
        /// </summary>
        public bool stored_DisplayWidth()
        {
            bool Result = IsDisplayWidthStored();
            return Result;
        }

        /// <summary>
        /// FieldKind
        /// </summary>
        [System.ComponentModel.DefaultValue((short)0)]
        [System.ComponentModel.Browsable(true)]
        public TFieldKind FieldKind
        {
            get
            {
                TFieldKind Result = FFieldKind;
                return Result;
            }
            set
            {
                // Goes through SetFieldKind, where the owning collection checks the kind and the
                // dataset must be inactive unless a designer is attached.
                SetFieldKind(value);
            }
        }

        /// <summary>
        /// FieldName, specify the source field.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public string FieldName
        {
            get
            {
                string Result = FFieldName;
                return Result;
            }
            [param: In]
            set
            {
                SetFieldName(value);
            }
        }

        /// <summary>
        /// Is true when the field has constraints (custom, imported, or default, or some combination).
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue((short)0)]
        public bool HasConstraints
        {
            get
            {
                bool Result = GetHasConstraints();
                return Result;
            }
        }

        public int Index
        {
            get
            {
                // The position in the parent field's Fields or in the dataset's FFields, and -1
                // without either. It is not streamed, because stored_Index returns false, and
                // setting it has no effect on a field that is in no collection.
                int Result = GetIndex();
                return Result;
            }
            set
            {
                SetIndex(value);
            }
        }

        public bool stored_Index()
        {
            bool Result = false;
            return Result;
        }

        [System.ComponentModel.Browsable(true)]
        public string ImportedConstraint
        {
            get
            {
                string Result = FImportedConstraint;
                return Result;
            }
            set
            {
                FImportedConstraint = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        public TDataSet LookupDataSet
        {
            get
            {
                TDataSet Result = FLookupDataSet;
                return Result;
            }
            set
            {
                SetLookupDataSet(value);
            }
        }

        /// <summary>
        /// LookupKeyFields, used to specify
        /// the fields of LookupDataSet to match.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public string LookupKeyFields
        {
            get
            {
                string Result = FLookupKeyFields;
                return Result;
            }
            [param: In]
            set
            {
                SetLookupKeyFields(value);
            }
        }

        /// <summary>
        /// LookupResultField, used to specify the field of the find record in LookupDataSet to return
        /// as the value of the lookup field.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public string LookupResultField
        {
            get
            {
                string Result = FLookupResultField;
                return Result;
            }
            [param: In]
            set
            {
                SetLookupResultField(value);
            }
        }

        /// <summary>
        /// KeyFields, specify the fields in the dataset to be matched against LookupKeyFields.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public string KeyFields
        {
            get
            {
                string Result = FKeyFields;
                return Result;
            }
            [param: In]
            set
            {
                SetKeyFields(value);
            }
        }

        /// <summary>
        /// LookupCache, specifies whether or not to cache the lookup values.
        /// </summary>
        [System.ComponentModel.DefaultValue((short)0)]
        [System.ComponentModel.Browsable(true)]
        public bool LookupCache
        {
            get
            {
                bool Result = FLookupCache;
                return Result;
            }
            [param: In]
            set
            {
                SetLookupCache(value);
            }
        }

        /// <summary>
        /// Specifies the originating table and name of the field in the related dataset, if not the same as FieldName.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public string Origin
        {
            get
            {
                string Result = FOrigin;
                return Result;
            }
            set
            {
                FOrigin = value;
            }
        }

        [System.ComponentModel.DefaultValue((short)3)]
        [System.ComponentModel.Browsable(true)]
        public TProviderFlags ProviderFlags
        {
            get
            {
                var Result = FProviderFlags;
                return Result;
            }
            set
            {
                FProviderFlags = value;
            }
        }

        /// <summary>
        /// Determines whether or not the field is read-only.
        /// </summary>
        [System.ComponentModel.DefaultValue((short)0)]
        [System.ComponentModel.Browsable(true)]
        public bool ReadOnly
        {
            get
            {
                bool Result = FReadOnly;
                return Result;
            }
            [param: In]
            set
            {
                SetReadOnly(value);
            }
        }

        /// <summary>
        /// Required specifies whether a value is required when posting the record.
        /// </summary>
        [System.ComponentModel.DefaultValue((short)0)]
        [System.ComponentModel.Browsable(true)]
        public bool Required
        {
            get
            {
                bool Result = FRequired;
                return Result;
            }
            set
            {
                FRequired = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue((short)(-1))]
        public bool Visible
        {
            get
            {
                bool Result = FVisible;
                return Result;
            }
            set
            {
                SetVisible(value);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public TFieldNotifyEvent get_OnChange()
        {
            TFieldNotifyEvent Result = FOnChange;
            return Result;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void set_OnChange(TFieldNotifyEvent Value)
        {
            FOnChange = Value;
        }

        // OnChange event is fired by the field.
        public event TFieldNotifyEvent OnChange
        {
            // Each event stores a single handler in one field, and its accessors are synchronized
            // on this instance. Adding replaces the stored handler instead of combining delegates,
            // so a second subscriber displaces the first.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                set_OnChange(value);
            }
            // Removing clears the handler regardless of which delegate is passed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                set_OnChange(null);
            }
        }


        /// <summary>
        /// GetDisplayText and GetEditText call the stored FOnGetText directly rather than this
        /// accessor.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public TFieldGetTextEvent get_OnGetText()
        {
            TFieldGetTextEvent Result = FOnGetText;
            return Result;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void set_OnGetText(TFieldGetTextEvent Value)
        {
            FOnGetText = Value;
        }
        /// <summary>
        /// OnGetText follows the same single-handler rules as OnChange, and so do OnSetText and
        /// OnValidate.
        /// </summary>
        public event TFieldGetTextEvent OnGetText
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                set_OnGetText(value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                set_OnGetText(null);
            }
        }


        /// <summary>
        /// When a handler is assigned, SetEditText calls it instead of SetText, so SetText is not
        /// called for Text assignments.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public TFieldSetTextEvent get_OnSetText()
        {
            TFieldSetTextEvent Result = FOnSetText;
            return Result;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void set_OnSetText(TFieldSetTextEvent Value)
        {
            FOnSetText = Value;
        }
        public event TFieldSetTextEvent OnSetText
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                set_OnSetText(value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                set_OnSetText(null);
            }
        }


        /// <summary>
        /// OnValidate event is fired when the application or dataset calls validation method for the current field.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public TFieldNotifyEvent get_OnValidate()
        {
            TFieldNotifyEvent Result = FOnValidate;
            return Result;
        }

        /// <summary>
        /// Validate checks the handler through get_OnValidate and does nothing when it is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void set_OnValidate(TFieldNotifyEvent Value)
        {
            FOnValidate = Value;
        }
        public event TFieldNotifyEvent OnValidate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                set_OnValidate(value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                set_OnValidate(null);
            }
        }

        #endregion Published Properties
    }


    public partial class TField
    {
        /// <summary>
        /// A class reference object for TField that carries its type handle and the overridable
        /// class-level members IsBlob, CheckTypeSize and CreateField. SetSize and GetFieldNo reach
        /// it by casting ClassType(this) to FieldClass.
        /// </summary>
        [ComVisible(false)]
        [CLSCompliant(false)]
        [TUnitName("Elrevia.Vcl.Db")]
        public class FieldClass : Elrevia.Delphi.ObjectClass
        {
            /// <summary>
            /// Shared instance, created when FieldClass is first initialized.
            /// </summary>
            public static FieldClass Instance = new FieldClass();

            #region Constructors

            public FieldClass()
            {
                // Records TField's type handle as the instance type that this class reference
                // describes.
                FInstanceTypeHandle = typeof(TField).TypeHandle;
            }

            #endregion Constructors

            #region Protected and Private Methods

            /// <summary>
            /// CheckTypeSize
            /// </summary>
            protected internal virtual void CheckTypeSize(int Value)//virtual
            {
                // Rejects any nonzero size unless IsBlob is true. The base IsBlob returns false,
                // so a plain TField accepts only 0; for example, setting Size to 20 on such a
                // field raises SInvalidFieldSize before FSize changes.
                if ((Value != 0 && !IsBlob()))
                {
                    Units.Db.DatabaseError(Elrevia.Delphi.Units.System.LoadResString(typeof(Units.DBConsts), "Elrevia.Vcl.DBConsts:SInvalidFieldSize"), null);
                }
            }

            #endregion Protected and Private Methods

            #region Instance creation

            public virtual object CreateField(System.ComponentModel.Component AOwner)
            {
                // Creates a plain TField owned by AOwner. The result is returned as object, so an
                // override can return a descendant type.
                object Result = new TField(AOwner);
                return Result;
            }

            #endregion Instance creation

            #region Public Methods

            /// <summary>
            /// IsBlob
            /// </summary>
            public virtual bool IsBlob()//virtual
            {
                bool Result = false;
                return Result;
            }

            /// <summary>
            /// UpdateRegistry
            /// </summary>
            protected internal virtual void UpdateRegistry(bool Register, [In] string ClassID, [In] string ProgID)//virtual
            {
                TComponentHelper.UpdateRegistry(this, Register, ClassID, ProgID);
            }

            #endregion Public Methods
        }
    }
}
