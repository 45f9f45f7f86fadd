/*
 * Stores a two-byte signed integer field on top of TIntegerField. Reads go through GetValue and
 * writes through SetAsInteger, either as a managed object or through a short-lived unmanaged
 * buffer freed in a finally block. SmallintFieldClass creates instances and makes sure the Db unit
 * is initialised first.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elrevia.Delphi;

namespace Elrevia.Vcl
{
	[TUnitName("Elrevia.Vcl.Db")]
	public partial class TSmallintField : TIntegerField
	{
		#region Protected Members
		
		#region Override
		protected internal override int GetDataSize()
		{
			int result = 2;
			return result;
		}
		
		protected internal override bool GetValue(ref int Value)
		{
			bool result;
			if (IsManaged)
			{
				object data;
				result = GetData(out data, true);
				if (result)
				{
					Value = VariantHelper.op_Implicit(data);
				}
			}
			else
			{
				nint buffer = Marshal.AllocHGlobal(4);
				try
				{
					result = GetData(buffer, true);
					if (result)
					{
						// Only the first two bytes are read, as an Int16 that is sign-extended
						// into the int result.
						Value = Marshal.ReadInt16(buffer);
					}
				}
				finally
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
			return result;
		}
		
		protected internal override void SetAsInteger(int Value)
		{
			// The explicit MinValue/MaxValue limits are used when either is non-zero. With both at
			// zero the check falls back to the type range set in the constructor, so 40000 is
			// checked against -32768..32767.
			if ((FMinValue != 0) || (FMaxValue != 0))
			{
				CheckRange(Value, FMinValue, FMaxValue);
			}
			else
			{
				CheckRange(Value, FMinRange, FMaxRange);
			}
			if (DataSet.IsManaged)
			{
				SetData((object) (int) Value, true);
			}
			else
			{
				nint buffer = Marshal.AllocHGlobal(2);
				try
				{
					// The cast to short happens only after the range check has run.
					Marshal.WriteInt16(buffer, (short) Value);
					SetData(buffer, true);
				}
				finally
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
		}
		#endregion Override
		
		#endregion Protected Members
		
		#region Public Members
		
		#region Constructors
		static TSmallintField()
		{
			RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.Units.Db).TypeHandle);
		}
		
		public TSmallintField(Component AOwner) : base(AOwner)
		{
			{
				SetDataType(TFieldType.ftSmallint);
				// These are the signed 16-bit limits used when no explicit range is set.
				FMinRange = -32768;
				FMaxRange = 32767;
			}
		}
		#endregion Constructors
		
		#endregion Public Members
		
		#region ClassHelpers
		[ComVisible(false)]
		[CLSCompliant(false)]
		public partial class SmallintFieldClass : TIntegerField.IntegerFieldClass
		{
			public SmallintFieldClass()
			{
				FInstanceTypeHandle = typeof(TSmallintField).TypeHandle;
				FClassParent = TIntegerField.IntegerFieldClass.Instance;
			}
			
			static SmallintFieldClass()
			{
				Instance = new TSmallintField.SmallintFieldClass();
				RuntimeHelpers.RunClassConstructor(typeof(TSmallintField).TypeHandle);
			}
			
			public override object CreateField(Component AOwner)
			{
				object result = new TSmallintField(AOwner);
				return result;
			}
		}
		#endregion ClassHelpers
	}
}
