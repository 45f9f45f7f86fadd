/*
 * Defines a base numeric field that right-aligns its values and keeps display and edit format
 * strings, and a decimal field that stores values as 34-byte TBcd data. TFMTBCDField routes every
 * setter into SetAsBCD. Floats, integers and large integers become Currency and then a TBcd with
 * precision 18 and scale 4, while strings are parsed directly. SetAsBCD checks the optional
 * MinValue/MaxValue range, then writes either the TBcd object on managed data sets or its bytes
 * through a temporary unmanaged buffer. Readers go the other way through GetValue, and GetText
 * chooses between format masks and built-in float formats.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elrevia.Delphi;

namespace Elrevia.Vcl
{
	[TUnitName("Elrevia.Vcl.Db")]
	public partial class TNumericField : TField
	{
		#region Protected Members
		
		#region Methods
		protected internal void RangeError([Elrevia.Delphi.Extended] double Value, [Elrevia.Delphi.Extended] double Min, [Elrevia.Delphi.Extended] double Max)
		{
			// The message gets the value, the DisplayName and the two limits in that order, and is
			// passed to DatabaseErrorFmt.
			string start = Elrevia.Delphi.Units.System.LoadResString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SFieldRangeError");
			Elrevia.Vcl.Units.Db.DatabaseErrorFmt(start, new object[] {Value, DisplayName, Min, Max}, null);
		}
		
		protected internal void SetDisplayFormat([In] string Value)
		{
			// PropertyChanged fires only when the new text differs under CompareStr, so assigning
			// the same string sends no notification.
			if (Elrevia.Delphi.Units.System.CompareStr(FDisplayFormat, Value) != 0)
			{
				FDisplayFormat = Value;
				PropertyChanged(false);
			}
		}
		
		protected internal void SetEditFormat([In] string Value)
		{
			if (Elrevia.Delphi.Units.System.CompareStr(FEditFormat, Value) != 0)
			{
				FEditFormat = Value;
				PropertyChanged(false);
			}
		}
		#endregion Methods
		
		#endregion Protected Members
		
		#region Public Members
		
		#region Constructors
		static TNumericField()
		{
			RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.Units.Db).TypeHandle);
		}
		
		public TNumericField(Component AOwner) : base(AOwner)
		{
			{
				// Numeric fields start right-aligned.
				Alignment = TAlignment.taRightJustify;
			}
		}
		#endregion Constructors
		
		#region Properties
		[DefaultValue((short)1)]
		[Browsable(true)]
		new public TAlignment Alignment
		{
			get
			{
				TAlignment result = base.Alignment;
				return result;
			}
			set
			{
				base.Alignment = value;
			}
		}
		
		[Browsable(true)]
		public string DisplayFormat
		{
			get
			{
				string result = FDisplayFormat;
				return result;
			}
			[param: In]
			set
			{
				SetDisplayFormat(value);
			}
		}
		
		[Browsable(true)]
		public string EditFormat
		{
			get
			{
				string result = FEditFormat;
				return result;
			}
			[param: In]
			set
			{
				SetEditFormat(value);
			}
		}
		#endregion Properties
		
		#endregion Public Members
		
		#region ClassHelpers
		[ComVisible(false)]
		[CLSCompliant(false)]
		public partial class NumericFieldClass : TField.FieldClass
		{
			public NumericFieldClass()
			{
				FInstanceTypeHandle = typeof(TNumericField).TypeHandle;
				FClassParent = TField.FieldClass.Instance;
			}
			
			static NumericFieldClass()
			{
				// Instance is created first, then TNumericField's class constructor runs, and
				// through it the Db unit's, so the unit is initialised before the class object is
				// used.
				Instance = new TNumericField.NumericFieldClass();
				RuntimeHelpers.RunClassConstructor(typeof(TNumericField).TypeHandle);
			}
			
			public override object CreateField(Component AOwner)
			{
				object result = new TNumericField(AOwner);
				return result;
			}
		}
		#endregion ClassHelpers
	}
	
	[TUnitName("Elrevia.Vcl.Db")]
	public partial class TFMTBCDField : TNumericField
	{
		#region Protected Members
		
		#region Methods
		internal void BcdRangeError([Variant] object Value, string Max, string Min)
		{
			string start = Elrevia.Delphi.Units.System.LoadResString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SBcdFieldRangeError");
			// The arguments follow the order value, FieldName, Max, Min, unlike RangeError, which
			// uses DisplayName and puts the minimum first.
			Elrevia.Vcl.Units.Db.DatabaseErrorFmt(start, new object[] {Value, FieldName, Max, Min}, null);
		}
		
		internal void BcdRangeError(TBcd Value, string Max, string Min)
		{
			Value.CloneDigits();
			string start = Elrevia.Delphi.Units.System.LoadResString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SBcdFieldRangeError");
			Elrevia.Vcl.Units.Db.DatabaseErrorFmt(start, new object[] {Value.ToString(), FieldName, Max, Min}, null);
		}
		
		internal void SetCurrency(bool Value)
		{
			if (FCurrency != Value)
			{
				FCurrency = Value;
				PropertyChanged(false);
			}
		}
		
		internal void SetMaxValue(string Value)
		{
			FMaxValue = Value;
			UpdateCheckRange();
		}
		
		internal void SetMinValue(string Value)
		{
			FMinValue = Value;
			UpdateCheckRange();
		}
		
		internal void SetPrecision(int Value)
		{
			// Precision may only change while the data set is inactive; a field with no data set
			// skips that check.
			if (DataSet != null)
			{
				DataSet.CheckInactive();
			}
			// Clamps into 0 to 64, so setting 100 stores 64 and setting -5 stores 0. Only an
			// actual change calls PropertyChanged.
			if (Value < 0)
			{
				Value = 0;
			}
			if (Value > 64)
			{
				Value = 64;
			}
			if (FPrecision != Value)
			{
				FPrecision = Value;
				PropertyChanged(false);
			}
		}
		
		internal void UpdateCheckRange()
		{
			TFMTBCDField tmp = this;
			int tmp2;
			// Range checking turns on as soon as either limit is non-empty, and turns off only
			// when both are empty.
			if ((Elrevia.Delphi.Units.System.CompareStr(FMinValue, "") == 0) && (Elrevia.Delphi.Units.System.CompareStr(FMaxValue, "") == 0))
			{
				tmp2 = 0;
			}
			else
			{
				tmp2 = 1;
			}
			tmp.FCheckRange = tmp2 != 0;
		}
		#endregion Methods
		
		#region Override
		protected internal override void CopyData(nint Source, nint Dest)
		{
			// Copies exactly 34 bytes, the size GetDataSize reports, one byte at a time.
			for (int offset = 0; offset <= 34 - 1; offset++)
			{
				Marshal.WriteByte(Dest, offset, Marshal.ReadByte(Source, offset));
			}
		}
		
		protected internal override Currency GetAsCurrency()
		{
			// The value goes through double, so currency reads carry the float conversion.
			Currency result = (Currency) GetAsFloat();
			return result;
		}
		
		protected internal override TBcd GetAsBCD()
		{
			TBcd result = default(TBcd);
			result.__Initialize__();
			// A missing value yields the empty TBcd rather than an uninitialised one.
			if (!GetValue(ref result))
			{
				result = TBcd.Empty();
				result.CloneDigits();
			}
			return result;
		}
		
		protected internal override double GetAsFloat()
		{
			double result;
			TBcd val = default(TBcd);
			val.__Initialize__();
			if (!GetValue(ref val))
			{
				result = 0.0;
			}
			else
			{
				result = (double)val;
			}
			return result;
		}
		
		protected internal override int GetAsInteger()
		{
			// Math.Round rounds halves to even, so 2.5 reads as 2 and 3.5 as 4. The checked cast
			// raises OverflowException when the double lies outside the long range.
			int result = (int)checked((long)System.Math.Round(GetAsFloat()));
			return result;
		}
		
		protected internal override long GetAsLargeInt()
		{
			long result = checked((long)System.Math.Round(GetAsFloat()));
			return result;
		}
		
		protected internal override string GetAsString()
		{
			string result;
			TBcd val = default(TBcd);
			val.__Initialize__();
			if (GetValue(ref val))
			{
				result = val.ToString();
			}
			else
			{
				result = "";
			}
			return result;
		}
		
		[return: Variant]
		protected internal override object GetAsVariant()
		{
			object result;
			TBcd value = default(TBcd);
			value.__Initialize__();
			if (GetValue(ref value))
			{
				result = Elrevia.Vcl.Units.FMTBcd.VarFMTBcdCreate(value);
			}
			else
			{
				// A missing value becomes a variant Null; any other value becomes an FMTBcd
				// variant.
				result = Elrevia.Vcl.Units.Variants.Null();
			}
			return result;
		}
		
		protected internal override int GetDataSize()
		{
			int result = 34;
			return result;
		}
		
		protected internal override int GetDefaultWidth()
		{
			int result;
			if (FPrecision > 0)
			{
				// Leaves room for one character beyond the digits, so precision 10 gives width 11.
				// Precision 0 uses the base width.
				result = FPrecision + 1;
			}
			else
			{
				result = base.GetDefaultWidth();
			}
			return result;
		}
		
		protected internal override void GetText(ref string Text, bool DisplayText)
		{
			TFloatFormat format;
			int decimalDigits;
			string mask;
			TBcd val = default(TBcd);
			val.__Initialize__();
			
			try
			{
				if (GetValue(ref val))
				{
					// DisplayFormat is used for display text, and also for edit text when
					// EditFormat is empty; otherwise EditFormat is used.
					if (DisplayText || Elrevia.Delphi.Units.System.CompareStr(EditFormat, "") == 0)
					{
						mask = DisplayFormat;
					}
					else
					{
						mask = EditFormat;
					}
					if (Elrevia.Delphi.Units.System.CompareStr(mask, "") == 0)
					{
						// With no mask, currency fields use the currency format for display and
						// the fixed format for editing, both with CurrencyDecimals digits. Other
						// fields use the general format with 0 decimal digits, and every case uses
						// FPrecision.
						if (FCurrency)
						{
							if (DisplayText)
							{
								format = TFloatFormat.ffCurrency;
							}
							else
							{
								format = TFloatFormat.ffFixed;
							}
							decimalDigits = Elrevia.Vcl.Units.SysUtils.CurrencyDecimals;
						}
						else
						{
							format = TFloatFormat.ffGeneral;
							decimalDigits = 0;
						}
						Text = val.ToString(format, FPrecision, decimalDigits);
					}
					else
					{
						Text = val.Format(mask);
					}
				}
				else
				{
					Text = "";
				}
			}
			catch (Exception error)
			{
				// Any formatting failure shows the SBcdOverflow resource text instead of
				// propagating. ExceptObject is set while the failure is handled and cleared
				// afterwards.
				Elrevia.Delphi.Units.System.ExceptObject = error;
				Text = Elrevia.Delphi.Units.System.LoadResString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SBcdOverflow");
				Elrevia.Delphi.Units.System.ExceptObject = null;
			}
		}
		
		protected internal override void SetAsCurrency(Currency Value)
		{
			TBcd value = default(TBcd);
			// Currency is converted with precision 18 and scale 4; SetAsFloat, SetAsInteger and
			// SetAsLargeInt all arrive here.
			value = new TBcd(Value, 18, 4);
			value.CloneDigits();
			SetAsBCD(value);
		}
		
		protected internal override void SetAsBCD([In] TBcd Value)
		{
			if (FCheckRange)
			{
				// While checking is on, both limits are parsed on each write. A value above
				// MaxValue or below MinValue goes to BcdRangeError before any data is written.
				if ((TBcd.Compare(Value, TBcd.Parse(FMaxValue, '\0')) > 0) || (TBcd.Compare(Value, TBcd.Parse(FMinValue, '\0')) < 0))
				{
					BcdRangeError(Value, FMaxValue, FMinValue);
				}
			}
			// Managed data sets take the TBcd object itself. Others get its bytes in a 34-byte
			// unmanaged buffer, which is freed whatever SetData does.
			if (DataSet.IsManaged)
			{
				SetData((object) Value, true);
			}
			else
			{
				nint buffer = Marshal.AllocHGlobal(34);
				try
				{
					byte[] Bytes = TBcd.ToBytes(Value);
					Marshal.Copy(Bytes, 0, buffer, (Bytes == null) ? 0 : Bytes.Length);
					SetData(buffer, true);
				}
				finally
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
		}
		
		protected internal override void SetAsFloat(double Value)
		{
			SetAsCurrency((Currency) Value);
		}
		
		protected internal override void SetAsInteger(int Value)
		{
			SetAsCurrency((Currency) Value);
		}
		
		protected internal override void SetAsLargeInt(long Value)
		{
			SetAsCurrency((Currency) Value);
		}
		
		protected internal override void SetAsString([In] string Value)
		{
			// An empty string clears the field instead of being parsed.
			if (Elrevia.Delphi.Units.System.CompareStr(Value, "") == 0)
			{
				Clear();
			}
			else
			{
				SetAsBCD(TBcd.Parse(Value, '\0'));
			}
		}
		
		protected internal override void SetVarValue([In] [Variant] object Value)
		{
			SetAsBCD(TBcd.op_Implicit(Value));
		}
		
		public override bool IsValidChar(char InputChar)
		{
			bool result = base.IsValidChar(InputChar);
			if (!result)
			{
				// The locale's decimal separator is accepted in addition to whatever the base
				// class allows.
				result = Elrevia.Delphi.Units.System.CompareStr(Elrevia.Delphi.Units.System.CharToString(InputChar), Elrevia.Vcl.Units.SysUtils.DecimalSeparator) == 0;
			}
			return result;
		}
		#endregion Override
		
		#endregion Protected Members
		
		#region Public Members
		
		#region Constructors
		static TFMTBCDField()
		{
			RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.Units.Db).TypeHandle);
		}
		
		public TFMTBCDField(Component AOwner) : base(AOwner)
		{
			{
				SetDataType(TFieldType.ftFMTBcd);
				// New fields start as ftFMTBcd with Size 8.
				Size = 8;
				Alignment = TAlignment.taRightJustify;
			}
		}
		#endregion Constructors
		
		#region Properties
		[Browsable(false)]
		new public TBcd Value
		{
			get
			{
				TBcd result = default(TBcd);
				result = GetAsBCD();
				result.CloneDigits();
				return result;
			}
			[param: In]
			set
			{
				SetAsBCD(value);
			}
		}
		
		[Browsable(true)]
		[DefaultValue((short)0)]
		public bool currency
		{
			get
			{
				bool result = FCurrency;
				return result;
			}
			set
			{
				SetCurrency(value);
			}
		}
		
		[Browsable(true)]
		public string MaxValue
		{
			get
			{
				string result = FMaxValue;
				return result;
			}
			set
			{
				SetMaxValue(value);
			}
		}
		
		[Browsable(true)]
		public string MinValue
		{
			get
			{
				string result = FMinValue;
				return result;
			}
			set
			{
				SetMinValue(value);
			}
		}
		
		[DefaultValue(0)]
		[Browsable(true)]
		public int Precision
		{
			get
			{
				int result = FPrecision;
				return result;
			}
			set
			{
				SetPrecision(value);
			}
		}
		
		[Browsable(true)]
		[DefaultValue(8)]
		new public int Size
		{
			get
			{
				int result = base.Size;
				return result;
			}
			set
			{
				base.Size = value;
			}
		}
		#endregion Properties
		
		#endregion Public Members
		
		#region ClassHelpers
		[ComVisible(false)]
		[CLSCompliant(false)]
		public partial class FMTBCDFieldClass : TNumericField.NumericFieldClass
		{
			public FMTBCDFieldClass()
			{
				FInstanceTypeHandle = typeof(TFMTBCDField).TypeHandle;
				FClassParent = TNumericField.NumericFieldClass.Instance;
			}
			
			static FMTBCDFieldClass()
			{
				Instance = new TFMTBCDField.FMTBCDFieldClass();
				RuntimeHelpers.RunClassConstructor(typeof(TFMTBCDField).TypeHandle);
			}
			
			protected internal override void CheckTypeSize(int Value)
			{
				// Sizes above 64 are rejected with SInvalidFieldSize, the same ceiling
				// SetPrecision clamps to.
				if (Value > 64)
				{
					Elrevia.Vcl.Units.Db.DatabaseError(Elrevia.Delphi.Units.System.LoadResString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SInvalidFieldSize"), null);
				}
			}
			
			public override object CreateField(Component AOwner)
			{
				object result = new TFMTBCDField(AOwner);
				return result;
			}
		}
		#endregion ClassHelpers
	}
}
