/*
 * Represents a field whose value is a whole nested dataset, which the owning dataset creates on
 * first use. While a nested dataset is attached, its Fields collection replaces the field's own
 * list; otherwise FOwnedFields is used. Binding the field opens the nested dataset if it is
 * inactive, and unbinding closes it. Dispose detaches the nested dataset before freeing any owned
 * dataset. Assign copies rows from another such field by matching field names.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elrevia.Delphi;
using Elrevia.Vcl.Units;

namespace Elrevia.Vcl
{
	[TUnitName("Elrevia.Vcl.Db")]
	public partial class TDataSetField : TObjectField
	{
		/// <summary>
		/// Creates the nested dataset lazily through the owning dataset, but not while that dataset
		/// is still being read (csReading). In that case null is returned and a later call creates
		/// it.
		/// </summary>
		internal TDataSet GetNestedDataSet()
		{
			if (FNestedDataSet == null && ((TComponentHelper.get_ComponentState(DataSet) & TComponentState.csReading) != TComponentState.csReading))
			{
				FNestedDataSet = DataSet.CreateNestedDataSet(this);
			}
			TDataSet Result = FNestedDataSet;
			return Result;
		}

		internal void AssignNestedDataSet(TDataSet Value)
		{
			// Detaching the previous dataset closes it, clears its back-reference to this field
			// and drops it from the owning dataset's NestedDataSets list. All of this happens
			// before the new one is registered.
			if (FNestedDataSet != null)
			{
				FNestedDataSet.Close();
				FNestedDataSet.FDataSetField = null;
				if (((object) DataSet != null))
				{
					DataSet.NestedDataSets.Remove(FNestedDataSet);
				}
			}
			if (Value != null)
			{
				DataSet.NestedDataSets.Add(Value);
				FFields = Value.Fields;
			}
			else
			{
				// With no nested dataset, the field falls back to its own field list.
				FFields = FOwnedFields;
			}
			FNestedDataSet = Value;
		}

		internal void SetIncludeObjectField(bool Value)
		{
			if (FNestedDataSet != null)
			{
				// Changing the flag is checked by CheckInactive on the nested dataset before the
				// value is stored.
				FNestedDataSet.CheckInactive();
			}
			FIncludeObjectField = Value;
		}

		protected internal override void Bind(bool Binding)
		{
			base.Bind(Binding);
			if (FNestedDataSet != null)
			{
				if (Binding)
				{
					// An already open nested dataset is left as it is.
					if (FNestedDataSet.State == TDataSetState.dsInactive)
					{
						FNestedDataSet.Open();
					}
				}
				else
				{
					FNestedDataSet.Close();
				}
			}
		}

		protected internal override bool GetCanModify()
		{
			// Reading NestedDataSet may create the nested dataset. The field is modifiable only if
			// that dataset exists and is active.
			bool Result = base.GetCanModify() && !(NestedDataSet == null || !FNestedDataSet.Active);
			return Result;
		}

		protected internal override string GetClassDesc()
		{
			string Result = Units.SysUtils.Format("(%s)", new object[] {Units.Db.FieldTypeNames[((int) (DataType))]});
			// The text is upper-cased only when the field holds a value.
			if (!IsNull)
			{
				Result = Units.SysUtils.WideUpperCase(Result);
			}
			return Result;
		}

		protected internal override TFields GetFields()
		{
			if (FNestedDataSet == null)
			{
				// Forces lazy creation so that the field list is looked up after a nested dataset
				// can exist.
				GetNestedDataSet();
			}
			TFields Result = base.GetFields();
			return Result;
		}

		public TDataSetField(System.ComponentModel.Component AOwner) : base(AOwner)
		{
			SetDataType(TFieldType.ftDataSet);
		}

		[TIdentifier("Destroy")]
		public override void Dispose()
		{
			if (!Disposed_)
			{
				// The nested dataset is detached before the owned dataset is freed and before the
				// base class is disposed.
				AssignNestedDataSet(null);
				object obj = FOwnedDataSet;
				Units.SysUtils.FreeAndNil(ref obj);
				FOwnedDataSet = obj as TDataSet;
				base.Dispose();
				Disposed_ = true;
			}
		}

		public override void Assign(MarshalByRefObject Source)
		{
			
			if (Source is TDataSetField)
			{
				TField FromField;
				TDataSet FromDataSet;
				int I;
				FromDataSet = ((TDataSetField) Source).NestedDataSet;
				// Rows are appended to whatever is already in this nested dataset. Nothing is
				// copied when either side has no nested dataset, and afterwards the source cursor
				// is left at Eof.
				if (((object) FromDataSet != null) && ((object) NestedDataSet != null))
				{
					FromDataSet.First();
					while (!FromDataSet.Eof)
					{
						NestedDataSet.Append();
						{
							int stop70 = NestedDataSet.Fields.Count - 1;
							for (I = 0; I <= stop70; I++)
							{
								FromField = FromDataSet.FieldByName(NestedDataSet.Fields[I].FieldName);
								// Destination fields whose name FieldByName does not resolve to a
								// field are left as the append made them.
								if (FromField != null)
								{
									NestedDataSet.Fields[I].Assign(FromField);
								}
							}
						}
						NestedDataSet.Post();
						FromDataSet.Next();
					}
				}
			}
			else
			{
				base.Assign(Source);
			}
		}

		[Browsable(false)]
		public TDataSet NestedDataSet
		{
			get
			{
				TDataSet Result = GetNestedDataSet();
				return Result;
			}
		}

		[DefaultValue(typeof(System.Int16), "0")]
		[Browsable(true)]
		public bool IncludeObjectField
		{
			get
			{
				bool Result = FIncludeObjectField;
				return Result;
			}
			set
			{
				SetIncludeObjectField(value);
			}
		}

		static TDataSetField()
		{
			// Runs the Units.Db class constructor before this type is used.
			RuntimeHelpers.RunClassConstructor(typeof(Units.Db).TypeHandle);
		}

		[ComVisible(false)]
		[CLSCompliant(false)]
		public partial class DataSetFieldMetaclass : TObjectField.ObjectFieldMetaclass
		{
			static DataSetFieldMetaclass()
			{
				// Sets the shared metaclass instance, then makes sure TDataSetField's own static
				// constructor has run.
				Instance = new DataSetFieldMetaclass();
				RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.TDataSetField).TypeHandle);
			}

			public DataSetFieldMetaclass()
			{
				FInstanceTypeHandle = typeof(TDataSetField).TypeHandle;
				// Links this metaclass to the TObjectField metaclass as its parent.
				FClassParent = TObjectField.ObjectFieldMetaclass.Instance;
			}

			public override object CreateInstance(System.ComponentModel.Component AOwner)
			{
				object Result = new TDataSetField(AOwner);
				return Result;
			}
		}
	}
}
