/*
 * Declares the state of the field, data source and expression-parser classes, plus a few of their
 * members. The TField constructor makes a field visible, sets every bit in FValidChars and
 * includes the field in the WHERE and UPDATE provider flags; IsValidChar then tests typed
 * characters against that set. TFMTBCDField.GetValue reads a record value either as a managed
 * object or as the packed 34-byte TBcd layout copied through unmanaged memory.
 */
namespace Elrevia.Vcl
{
    using System.ComponentModel;
    using Elrevia.Delphi;
    using Elrevia.Vcl.Units;

    public partial class TField
    {
        internal TAlignment FAlignment;
        internal string FAttributeSet;
        internal TAutoRefreshFlag FAutoGenerateValue;
        internal string FConstraintErrorMessage;
        internal string FCustomConstraint;
        internal TDataSet FDataSet;
        internal TFieldType FDataType;
        internal string FDefaultExpression;
        internal string FDisplayLabel;
        internal int FDisplayWidth;
        internal TFieldKind FFieldKind;
        internal string FFieldName;
        internal int FFieldNameHashValue;
        internal int FFieldNo;
        internal string FImportedConstraint;
        internal string FKeyFields;
        internal TDataSet FLookupDataSet;
        internal string FLookupKeyFields;
        internal TLookupList FLookupList;
        internal string FLookupResultField;
        internal int FOffset;
        internal string FOrigin;
        internal TObjectField FParentField;
        internal TProviderFlags FProviderFlags;
        internal bool FReadOnly;
        internal bool FRequired;
        internal int FSize;
        internal bool FValidating;
        internal bool FVisible;
        protected internal bool Disposed_;
        /// <summary>The field list this field is in (its dataset's or its parent field's).</summary>
        internal TFields FFields;

        public TField(Component AOwner)
        {
            TComponentHelper.Create(this, AOwner);
            FVisible = true;
            // 32 bytes of 0xFF turn on all 256 bits of the set, so IsValidChar starts by accepting
            // every character the set covers.
            FValidChars = new byte[32];
            for (int i = 0; i < 32; i++) FValidChars[i] = 0xFF;
            FProviderFlags = TProviderFlags.pfInWhere | TProviderFlags.pfInUpdate;
            FAutoGenerateValue = TAutoRefreshFlag.arNone;
        }

        /// <summary>Whether InputChar may be typed into the field: one of ValidChars.</summary>
        public virtual bool IsValidChar(char InputChar) => SysUtils.CharInSet(InputChar, FValidChars);
    }

    public partial class TBlobField
    {
        internal bool FModified;
        internal int FModifiedRecord;
        internal bool FTransliterate;
        internal bool FGraphicHeader;

        public partial class BlobFieldClass { public static new BlobFieldClass Instance; }
    }

    public partial class TNumericField
    {
        internal string FDisplayFormat;
        internal string FEditFormat;

        public partial class NumericFieldClass { public static new NumericFieldClass Instance; }
    }

    public partial class TFMTBCDField
    {
        internal bool FCurrency;
        internal string FMinValue;
        internal string FMaxValue;
        internal int FPrecision;
        internal bool FCheckRange;

        /// <summary>The field's value from the record; false when it is null.</summary>
        protected internal virtual bool GetValue(ref TBcd Value)
        {
            bool result;
            // Managed storage returns a boxed value, which op_Implicit converts: a boxed TBcd
            // comes back as is, and text is parsed with the current separator.
            if (IsManaged)
            {
                result = GetData(out object data, true);
                // When the field is null, Value is left as the caller passed it.
                if (result)
                    Value = TBcd.op_Implicit(data);
            }
            else
            {
                // 34 bytes match the FromBytes layout: precision, the sign-and-places byte, then
                // 32 digit bytes. The finally block frees the buffer even if GetData throws.
                System.IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(34);
                try
                {
                    result = GetData(buffer, true);
                    if (result)
                    {
                        byte[] bytes = new byte[34];
                        System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, 34);
                        Value = TBcd.FromBytes(bytes);
                    }
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                }
            }
            return result;
        }

        public partial class FMTBCDFieldClass { public static new FMTBCDFieldClass Instance; }
    }

    public partial class TSmallintField
    {
        public partial class SmallintFieldClass { public static new SmallintFieldClass Instance; }
    }

    public partial class TDetailDataLink
    {
        public partial class DetailDataLinkClass { public static new DetailDataLinkClass Instance; }
    }

    public partial class TDataSetField
    {
        internal TDataSet FNestedDataSet;
        internal TDataSet FOwnedDataSet;
        internal bool FIncludeObjectField;

        public partial class DataSetFieldMetaclass { public static new DataSetFieldMetaclass Instance; }
    }

    public partial class TDataSource
    {
        internal TObjectList FDataLinks;
        internal TDataSet FDataSet;
        internal bool FEnabled;
        internal bool FAutoEdit;
        internal TDataSetState FState;
        internal TNotifyEvent FOnStateChange;
        internal TDataChangeEvent FOnDataChange;
        internal TNotifyEvent FOnUpdateData;
        protected internal bool Disposed_;

        public partial class DataSourceMetaclass { public static DataSourceMetaclass Instance; }
    }

    public partial class TExprParser
    {
        internal TDataSet FDataSet;

        /// <summary>
        /// A class reference whose instance type handle is TExprParser, with one shared Instance.
        /// </summary>
        public class ParserClassRef : ObjectClass
        {
            public static ParserClassRef Instance = new ParserClassRef();
            public ParserClassRef() { FInstanceTypeHandle = typeof(TExprParser).TypeHandle; }
        }
    }
}
