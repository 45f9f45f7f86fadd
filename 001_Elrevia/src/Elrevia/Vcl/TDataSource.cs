/*
 * Sits between one dataset and a list of data links. It keeps a copy of the dataset's state,
 * passes dataset events on to each link, and raises OnStateChange, OnDataChange and OnUpdateData.
 * Links register through AddDataLink and RemoveDataLink, which also set the link's back-reference
 * and ask the dataset to recount its buffers. The state changes only through UpdateState and
 * SetState, which notify links with deUpdateState before user handlers run. SetDataSet refuses a
 * dataset whose chain of data sources leads back here. The remaining members forward component,
 * persistence and class-level behaviour to TComponentHelper, TPersistentHelper and TObjectHelper.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elrevia.Delphi;
using Elrevia.Vcl.Units;

namespace Elrevia.Vcl
{
	[TUnitName("Elrevia.Vcl.Db")]
	[RootDesignerSerializer("", "", false)]
	public partial class TDataSource : System.ComponentModel.Component, IDisposable, IComponentObject, IPersistentObject
	{
		/// <summary>
		/// The link is listed and pointed at this source before the dataset recounts its buffers.
		/// The link's UpdateState runs last, once the link is fully attached.
		/// </summary>
		internal void AddDataLink(TDataLink DataLink)
		{
			FDataLinks.Add(DataLink);
			DataLink.FDataSource = this;
			TDataSet tempRefParam = DataSet;
			if (tempRefParam != null)
			{
				tempRefParam.UpdateBufferCount();
			}
			DataLink.UpdateState();
		}

		internal void DataEvent(TDataEvent Event, object Info)
		{
			// deUpdateState is handled even while inactive, because it re-syncs the stored state.
			// Every other event is dropped while the stored state is dsInactive.
			if (Event == TDataEvent.deUpdateState)
			{
				UpdateState();
			}
			else
			if (FState != TDataSetState.dsInactive)
			{
				// Links receive the event before the OnDataChange or OnUpdateData handler runs.
				NotifyDataLinks(Event, Info);
				switch (Event)
				{
					// A field change passes the changed field, while record, dataset, scroll and
					// layout changes pass null. A handler can therefore tell a single-field change
					// apart from the others.
					case TDataEvent.deFieldChange:
						if (FOnDataChange != null)
						{
							FOnDataChange(this, (TField) Info);
						}
						break;
					case TDataEvent.deRecordChange:
					case TDataEvent.deDataSetChange:
					case TDataEvent.deDataSetScroll:
					case TDataEvent.deLayoutChange:
						if (FOnDataChange != null)
						{
							FOnDataChange(this, null);
						}
						break;
					case TDataEvent.deUpdateRecord:
						if (((object) FOnUpdateData != null))
						{
							FOnUpdateData(this);
						}
						break;
				}
			}
		}

		internal void NotifyDataLinks(TDataEvent Event, object Info)
		{
			// Non-visual links are notified before visual controls.
			NotifyLinkTypes(Event, Info, false);
			NotifyLinkTypes(Event, Info, true);
		}

		internal void NotifyLinkTypes(TDataEvent Event, object Info, bool LinkType)
		{
			int I = FDataLinks.Count - 1;
			if (I >= 0)
			{
				do
				{
					// Only links whose VisualControl flag matches LinkType are notified in this
					// pass.
					TDataLink DataLink = FDataLinks[I] as TDataLink;
					if (LinkType == DataLink.VisualControl)
					{
						DataLink.DataEvent(Event, Info);
					}
					--I;
				}
				while (!(I == -1));
			}
		}

		internal void RemoveDataLink(TDataLink DataLink)
		{
			// The back-reference is cleared before the link refreshes its state, so the link
			// updates as detached.
			DataLink.FDataSource = null;
			FDataLinks.Remove(DataLink);
			DataLink.UpdateState();
			// The buffer recount happens after the link is gone from the list.
			TDataSet tempRefParam = DataSet;
			if (tempRefParam != null)
			{
				tempRefParam.UpdateBufferCount();
			}
		}

		internal void SetDataSet(TDataSet ADataSet)
		{
			// Assigning a dataset that already feeds back into this source raises a database
			// error. Null passes, because IsLinkedTo(null) returns false.
			if (IsLinkedTo(ADataSet))
			{
				Units.Db.DatabaseError(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), DBConsts.SCircularDataLink), this);
			}
			// FDataSet is not written here; the switch goes through the datasets' RemoveDataSource
			// and AddDataSource calls. Setting the same dataset again removes it and adds it back.
			if (FDataSet != null)
			{
				FDataSet.RemoveDataSource(this);
			}
			if (ADataSet != null)
			{
				ADataSet.AddDataSource(this);
			}
		}

		internal void SetEnabled(bool Value)
		{
			// Disabling drives the stored state to dsInactive through UpdateState. Enabling copies
			// the dataset's state back.
			FEnabled = Value;
			UpdateState();
		}

		internal void SetState(TDataSetState Value)
		{
			TDataSetState OldState;
			// Nothing happens when the state is unchanged, so repeated UpdateState calls fire no
			// events.
			if (FState != Value)
			{
				OldState = FState;
				FState = Value;
				{
					NotifyDataLinks(TDataEvent.deUpdateState, null);
					// During destruction the links are still told of the new state, but no user
					// handler runs.
					if ((TComponentHelper.get_ComponentState(this) & TComponentState.csDestroying) == TComponentState.csDestroying)
					{
						return;
					}
					if (!((object) FOnStateChange == null))
					{
						FOnStateChange(this);
					}
					if ((object) FOnDataChange != null)
					{
						// OnDataChange fires, with a null field, only when leaving dsInactive, for
						// example going from dsInactive to dsBrowse. A change from dsBrowse to
						// dsEdit raises only OnStateChange.
						if (OldState == TDataSetState.dsInactive)
						{
							FOnDataChange(this, null);
						}
					}
				}
			}
		}

		internal void UpdateState()
		{
			// The stored state equals the dataset's state only while the source is enabled and
			// attached; otherwise it is dsInactive.
			if (Enabled && ((object) DataSet != null))
			{
				SetState(DataSet.State);
			}
			else
			{
				SetState(TDataSetState.dsInactive);
			}
		}

		protected internal TObjectList DataLinks
		{
			get
			{
				TObjectList Result = FDataLinks;
				return Result;
			}
		}

		public TDataSource(System.ComponentModel.Component AOwner) : base()
		{
			// Registers with the component helper and owner before the link list and defaults are
			// set up. Enabled and AutoEdit start as true.
			TComponentHelper.Create(this, AOwner);
			{
				FDataLinks = new TObjectList(false);
				FEnabled = true;
				FAutoEdit = true;
				Units.Db.RPR();
			}
		}

		[TIdentifier("Destroy")]
		public virtual void Dispose()
		{
			// Disposed_ makes later calls do nothing.
			if (!Disposed_)
			{
				// OnStateChange is cleared first, so detaching the dataset below raises no user
				// event.
				FOnStateChange = null;
				SetDataSet(null);
				if ((object) FDataLinks != null)
				{
					// Links are removed from the end until none remain. Each one gets its
					// back-reference cleared and its state refreshed before the list itself is
					// freed.
					while (FDataLinks.Count > 0)
					{
						RemoveDataLink(((TDataLink) FDataLinks.Last()));
					}
					// FreeAndNil works on an object variable, so the list is copied out and the
					// cast result written back, which leaves FDataLinks null.
					object obj = FDataLinks;
					Units.SysUtils.FreeAndNil(ref obj);
					FDataLinks = obj as TObjectList;
				}
				base.Dispose();
				Disposed_ = true;
			}
		}

		public void Edit()
		{
			// Edit is passed to the dataset only when AutoEdit is on and the stored state is
			// dsBrowse. In any other state the call does nothing.
			if (AutoEdit && State == TDataSetState.dsBrowse)
			{
				DataSet.Edit();
			}
		}

		/// <summary>
		/// Follows the chain of data sources upward from DataSet and returns true when this source
		/// is reached. Example: if DataSet's source is S2, S2.DataSet is D2 and D2's source is this
		/// one, the second step returns true. The walk ends with false when DataSet is null, when a
		/// dataset has no source, or when a source has no dataset.
		/// </summary>
		public bool IsLinkedTo(TDataSet DataSet)
		{
			TDataSource DataSource;
			// Result starts as true so that each early return reports a link. It is set to false
			// only after the walk ends.
			bool Result = true;
			if (DataSet != null)
			{
				do
				{
					// For a nested dataset, the check uses the source of the dataset that owns its
					// DataSetField.
					if (DataSet.DataSetField != null)
					{
						if (object.Equals(DataSet.DataSetField.DataSet.GetDataSource(), this))
						{
							return Result;
						}
					}
					DataSource = DataSet.GetDataSource();
					if (DataSource == null)
					{
						break;
					}
					if (object.Equals(DataSource, this))
					{
						return Result;
					}
					DataSet = DataSource.DataSet;
				}
				while (DataSet != null);
			}
			Result = false;
			return Result;
		}

		[Browsable(false)]
		public TDataSetState State
		{
			// Returns the stored copy set by SetState, which differs from DataSet.State while the
			// source is disabled.
			get
			{
				TDataSetState Result = FState;
				return Result;
			}
		}

		[DefaultValue(typeof(System.Int16), "-1")]
		[Browsable(true)]
		public bool AutoEdit
		{
			get
			{
				bool Result = FAutoEdit;
				return Result;
			}
			set
			{
				FAutoEdit = value;
			}
		}

		[Browsable(true)]
		public TDataSet DataSet
		{
			get
			{
				TDataSet Result = FDataSet;
				return Result;
			}
			set
			{
				// Goes through SetDataSet so that the circular-link check and dataset registration
				// apply.
				SetDataSet(value);
			}
		}

		[DefaultValue(typeof(System.Int16), "-1")]
		[Browsable(true)]
		public bool Enabled
		{
			get
			{
				bool Result = FEnabled;
				return Result;
			}
			set
			{
				SetEnabled(value);
			}
		}

		/// <summary>
		/// The handler accessors are synchronized, so each one locks on this instance.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public TNotifyEvent get_OnStateChange()
		{
			TNotifyEvent Result = FOnStateChange;
			return Result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void set_OnStateChange(TNotifyEvent Value)
		{
			FOnStateChange = Value;
		}

		/// <summary>
		/// The event holds one handler only. Add replaces whatever was set, and remove clears it
		/// whatever delegate is passed.
		/// </summary>
		public event TNotifyEvent OnStateChange
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				set_OnStateChange(value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				set_OnStateChange(null);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public TDataChangeEvent get_OnDataChange()
		{
			TDataChangeEvent Result = FOnDataChange;
			return Result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void set_OnDataChange(TDataChangeEvent Value)
		{
			FOnDataChange = Value;
		}

		/// <summary>
		/// Follows the same single-handler rule as OnStateChange.
		/// </summary>
		public event TDataChangeEvent OnDataChange
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				set_OnDataChange(value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				set_OnDataChange(null);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public TNotifyEvent get_OnUpdateData()
		{
			TNotifyEvent Result = FOnUpdateData;
			return Result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void set_OnUpdateData(TNotifyEvent Value)
		{
			FOnUpdateData = Value;
		}

		/// <summary>
		/// Follows the same single-handler rule: add replaces, remove clears.
		/// </summary>
		public event TNotifyEvent OnUpdateData
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				set_OnUpdateData(value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				set_OnUpdateData(null);
			}
		}

		[return: TComponentName]
		protected internal string GetName()
		{
			string Result = TComponentHelper.GetName(this);
			return Result;
		}

		[return: TComponentName]
		public string get_Name()
		{
			string Result = GetName();
			return Result;
		}

		/// <summary>
		/// Explicit interface members forward to the protected virtual methods, so a subclass
		/// override is also reached through IComponentObject or IPersistentObject.
		/// </summary>
		void IComponentObject.SetName(string NewName)
		{
			SetName(NewName);
		}

		protected internal virtual void SetName([In] [TComponentName] string NewName)
		{
			TComponentHelper.SetName(this, NewName);
		}

		public void set_Name([In] [TComponentName] string NewName)
		{
			SetName(NewName);
		}

		public bool stored_Name()
		{
			return TComponentHelper.stored_Name(this);
		}

		[return: Variant]
		protected internal object GetTag()
		{
			return TComponentHelper.GetTag(this);
		}

		[Variant]
		[Browsable(true)]
		public object Tag
		{
			[return: Variant]
			get
			{
				object Result = GetTag();
				return Result;
			}
			[param: Variant]
			set
			{
				SetTag(value);
			}
		}

		protected internal void SetTag([Variant] object Value)
		{
			TComponentHelper.SetTag(this, Value);
		}

		protected internal void ChangeName([In] [TComponentName] string NewName)
		{
			TComponentHelper.ChangeName(this, NewName);
		}

		protected internal virtual void DefineProperties(TFiler Filer)
		{
			TComponentHelper.DefineProperties(this, Filer);
		}

		void IPersistentObject.DefineProperties(TFiler Filer)
		{
			DefineProperties(Filer);
		}

		protected internal virtual void GetChildren(TGetChildProc Proc, System.ComponentModel.Component Root)
		{
			TComponentHelper.GetChildren(this, Proc, Root);
		}

		void IComponentObject.GetChildren(TGetChildProc Proc, System.ComponentModel.Component Root)
		{
			GetChildren(Proc, Root);
		}

		protected internal virtual System.ComponentModel.Component GetChildOwner()
		{
			System.ComponentModel.Component Result = TComponentHelper.GetChildOwner(this);
			return Result;
		}

		System.ComponentModel.Component IComponentObject.GetChildOwner()
		{
			System.ComponentModel.Component Result = GetChildOwner();
			return Result;
		}

		protected internal virtual System.ComponentModel.Component GetChildParent()
		{
			System.ComponentModel.Component Result = TComponentHelper.GetChildParent(this);
			return Result;
		}

		System.ComponentModel.Component IComponentObject.GetChildParent()
		{
			System.ComponentModel.Component Result = GetChildParent();
			return Result;
		}

		protected internal virtual MarshalByRefObject GetOwner()
		{
			MarshalByRefObject Result = TComponentHelper.GetOwner(this);
			return Result;
		}

		MarshalByRefObject IPersistentObject.GetOwner()
		{
			MarshalByRefObject Result = GetOwner();
			return Result;
		}

		protected internal TComponentSite GetSiteObject()
		{
			TComponentSite Result = TComponentHelper.GetSiteObject(this);
			return Result;
		}

		protected internal void HandleDisposed(object Sender, System.EventArgs Args)
		{
			TComponentHelper.HandleDisposed(this, Sender, Args);
		}

		protected internal virtual void Loaded()
		{
			TComponentHelper.Loaded(this);
		}

		void IComponentObject.Loaded()
		{
			Loaded();
		}

		protected internal virtual void Notification(System.ComponentModel.Component AComponent, TOperation Operation)
		{
			TComponentHelper.Notification(this, AComponent, Operation);
		}

		void IComponentObject.Notification(System.ComponentModel.Component AComponent, TOperation Operation)
		{
			Notification(AComponent, Operation);
		}

		protected internal virtual void PaletteCreated()
		{
			TComponentHelper.PaletteCreated(this);
		}

		void IComponentObject.PaletteCreated()
		{
			PaletteCreated();
		}

		protected internal virtual void ReadState(TReader Reader)
		{
			TComponentHelper.ReadState(this, Reader);
		}

		void IComponentObject.ReadState(TReader Reader)
		{
			ReadState(Reader);
		}

		protected internal void SetAncestor(bool Value)
		{
			TComponentHelper.SetAncestor(this, Value);
		}

		/// <summary>
		/// SetChildren defaults to true when omitted.
		/// </summary>
		protected internal void SetDesigning(bool Value, [DefaultParameterValue(true)] bool SetChildren)
		{
			TComponentHelper.SetDesigning(this, Value, SetChildren);
		}

		protected internal void SetInline(bool Value)
		{
			TComponentHelper.SetInline(this, Value);
		}

		protected internal void SetDesignInstance(bool Value)
		{
			TComponentHelper.SetDesignInstance(this, Value);
		}

		protected internal virtual void SetChildOrder(System.ComponentModel.Component Child, int Order)
		{
			TComponentHelper.SetChildOrder(this, Child, Order);
		}

		void IComponentObject.SetChildOrder(System.ComponentModel.Component Child, int Order)
		{
			SetChildOrder(Child, Order);
		}

		protected internal virtual void Updating()
		{
			TComponentHelper.Updating(this);
		}

		void IComponentObject.Updating()
		{
			Updating();
		}

		protected internal virtual void Updated()
		{
			TComponentHelper.Updated(this);
		}

		void IComponentObject.Updated()
		{
			Updated();
		}

		protected internal virtual void ValidateRename(System.ComponentModel.Component AComponent, [In] string CurName, [In] string NewName)
		{
			TComponentHelper.ValidateRename(this, AComponent, CurName, NewName);
		}

		void IComponentObject.ValidateRename(System.ComponentModel.Component AComponent, string CurName, string NewName)
		{
			ValidateRename(AComponent, CurName, NewName);
		}

		protected internal virtual void ValidateContainer(System.ComponentModel.Component AComponent)
		{
			TComponentHelper.ValidateContainer(this, AComponent);
		}

		void IComponentObject.ValidateContainer(System.ComponentModel.Component AComponent)
		{
			ValidateContainer(AComponent);
		}

		protected internal virtual void ValidateInsert(System.ComponentModel.Component AComponent)
		{
			TComponentHelper.ValidateInsert(this, AComponent);
		}

		void IComponentObject.ValidateInsert(System.ComponentModel.Component AComponent)
		{
			ValidateInsert(AComponent);
		}

		protected internal virtual void WriteState(TWriter Writer)
		{
			TComponentHelper.WriteState(this, Writer);
		}

		void IComponentObject.WriteState(TWriter Writer)
		{
			WriteState(Writer);
		}

		public void DestroyComponents()
		{
			TComponentHelper.DestroyComponents(this);
		}

		public void Destroying()
		{
			TComponentHelper.Destroying(this);
		}

		public virtual bool ExecuteAction(TBasicAction Action)
		{
			bool Result = TComponentHelper.ExecuteAction(this, Action);
			return Result;
		}

		public System.ComponentModel.Component FindComponent([In] string AName)
		{
			System.ComponentModel.Component Result = TComponentHelper.FindComponent(this, AName);
			return Result;
		}

		public void FreeNotification(System.ComponentModel.Component AComponent)
		{
			TComponentHelper.FreeNotification(this, AComponent);
		}

		public void RemoveFreeNotification(System.ComponentModel.Component AComponent)
		{
			TComponentHelper.RemoveFreeNotification(this, AComponent);
		}

		public TComponentEnumerator GetEnumerator()
		{
			TComponentEnumerator Result = TComponentHelper.GetEnumerator(this);
			return Result;
		}

		public virtual System.ComponentModel.Component GetParentComponent()
		{
			System.ComponentModel.Component Result = TComponentHelper.GetParentComponent(this);
			return Result;
		}

		public virtual string GetNamePath()
		{
			string Result = TComponentHelper.GetNamePath(this);
			return Result;
		}

		public virtual bool HasParent()
		{
			bool Result = TComponentHelper.HasParent(this);
			return Result;
		}

		public void InsertComponent(System.ComponentModel.Component AComponent)
		{
			TComponentHelper.InsertComponent(this, AComponent);
		}

		public void RemoveComponent(System.ComponentModel.Component AComponent)
		{
			TComponentHelper.RemoveComponent(this, AComponent);
		}

		public virtual void SetParentComponent(System.ComponentModel.Component Value)
		{
			TComponentHelper.SetParentComponent(this, Value);
		}

		public void SetSubComponent(bool IsSubComponent)
		{
			TComponentHelper.SetSubComponent(this, IsSubComponent);
		}

		public virtual bool UpdateAction(TBasicAction Action)
		{
			bool Result = TComponentHelper.UpdateAction(this, Action);
			return Result;
		}

		public bool IsImplementorOf([In] [IInterface] object I)
		{
			bool Result = TComponentHelper.IsImplementorOf(this, I);
			return Result;
		}

		public bool ReferenceInterface([In] [IInterface] object I, TOperation Operation)
		{
			bool Result = TComponentHelper.ReferenceInterface(this, I, Operation);
			return Result;
		}

		/// <summary>
		/// These static helpers act on whichever component is passed in, not on this instance.
		/// </summary>
		public static void ChangeComponentName(System.ComponentModel.Component Instance, [In] string NewName)
		{
			TComponentHelper.ChangeComponentName(Instance, NewName);
		}

		public static void SetComponentParent(System.ComponentModel.Component Instance, System.ComponentModel.Component Parent)
		{
			TComponentHelper.SetComponentParent(Instance, Parent);
		}

		/// <summary>
		/// AssignTo and Assign delegate to TPersistentHelper; no data-source fields are handled in
		/// this class.
		/// </summary>
		protected internal virtual void AssignTo(MarshalByRefObject Dest)
		{
			TPersistentHelper.AssignTo(this, Dest);
		}

		void IPersistentObject.AssignTo(MarshalByRefObject Dest)
		{
			AssignTo(Dest);
		}

		public virtual void Assign(MarshalByRefObject Source)
		{
			TPersistentHelper.Assign(this, Source);
		}

		public virtual IDesignerNotify GetRootDesigner()
		{
			IDesignerNotify Result = TPersistentHelper.GetRootDesigner(this);
			return Result;
		}

		public void Free()
		{
			TObjectHelper.Free(this);
		}

		[return: TAliasType(typeof(ObjectClass))]
		public ObjectClass ClassType()
		{
			ObjectClass Result = TObjectHelper.ClassType(this);
			return Result;
		}

		/// <summary>
		/// Class-level methods take the metaclass as Self and delegate to TObjectHelper.
		/// </summary>
		[TMethod(4U + 0U)]
		public static string ClassName(DataSourceMetaclass Self)
		{
			string Result = TObjectHelper.ClassName(Self);
			return Result;
		}

		[TMethod(4U + 0U)]
		public static bool ClassNameIs(DataSourceMetaclass Self, [In] string Name)
		{
			bool Result = TObjectHelper.ClassNameIs(Self, Name);
			return Result;
		}

		[TMethod(4U + 0U)]
		[return: TAliasType(typeof(ObjectClass))]
		public static ObjectClass ClassParent(DataSourceMetaclass Self)
		{
			ObjectClass Result = TObjectHelper.ClassParent(Self);
			return Result;
		}

		[TMethod(4U + 0U)]
		public static Type ClassInfo(DataSourceMetaclass Self)
		{
			Type Result = TObjectHelper.ClassInfo(Self);
			return Result;
		}

		[TMethod(4U + 0U)]
		public static bool InheritsFrom(DataSourceMetaclass Self, ObjectClass AClass)
		{
			bool Result = TObjectHelper.InheritsFrom(Self, AClass);
			return Result;
		}

		[TMethod(4U + 0U)]
		public static MemberInfo MethodAddress(DataSourceMetaclass Self, [In] string AName)
		{
			MemberInfo Result = TObjectHelper.MethodAddress(Self, AName);
			return Result;
		}

		[TMethod(4U + 0U)]
		public static string MethodName(DataSourceMetaclass Self, MemberInfo ACode)
		{
			string Result = TObjectHelper.MethodName(Self, ACode);
			return Result;
		}

		public object FieldAddress([In] string AName)
		{
			object Result = TObjectHelper.FieldAddress(this, AName);
			return Result;
		}

		public void Dispatch(ref object Message)
		{
			TObjectHelper.Dispatch(this, ref Message);
		}

		static TDataSource()
		{
			// Runs the Units.Db class constructor before this type is used.
			RuntimeHelpers.RunClassConstructor(typeof(Units.Db).TypeHandle);
		}

		[ComVisible(false)]
		[CLSCompliant(false)]
		public partial class DataSourceMetaclass : ObjectClass
		{
			static DataSourceMetaclass()
			{
				// Creates the shared metaclass instance, then makes sure TDataSource's static
				// constructor has run.
				Instance = new DataSourceMetaclass();
				RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.TDataSource).TypeHandle);
			}

			public DataSourceMetaclass()
			{
				// Records TDataSource as the type that this metaclass creates.
				FInstanceTypeHandle = typeof(TDataSource).TypeHandle;
			}

			public virtual object CreateInstance(System.ComponentModel.Component AOwner)
			{
				// Creates a new TDataSource owned by AOwner.
				object Result = new TDataSource(AOwner);
				return Result;
			}

			protected internal virtual void UpdateRegistry(bool Register, [In] string ClassID, [In] string ProgID)
			{
				// Registry updates are delegated to TComponentHelper with this metaclass.
				TComponentHelper.UpdateRegistry(this, Register, ClassID, ProgID);
			}
		}
	}
}
