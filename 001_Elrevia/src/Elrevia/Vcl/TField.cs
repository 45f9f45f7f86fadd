/*
 * Gives TField the component, persistence and object-model members that VCL-style callers expect.
 * Each method forwards in one line to TComponentHelper, TPersistentHelper or TObjectHelper,
 * passing the field itself, or the class reference for class methods, as the subject. The
 * properties wrap those methods, and no fields are declared here. Overridable behavior is exposed
 * as protected internal virtual methods, and the explicit IVclComponent and IPersistentObject
 * implementations call those virtuals, so a caller that holds only the interface still reaches a
 * descendant's override. Class-level methods are statics that take a FieldClass as Self instead of
 * an implicit class reference.
 */
using Elrevia.Delphi;
using Elrevia.Vcl;
using Elrevia.Vcl.Units;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Runtime.InteropServices;

namespace Elrevia.Vcl
{
    /// <summary>
    /// TField encapsulates a database independent interface to the columns of a table or query.
    /// Client applications use TField components to display and edit individual items with the
    /// records in a dataset.
    ///
    /// TField components provide an abstraction of column values, allowing database independent
    /// access to database columns.
    /// </summary>
    [TUnitName("Elrevia.Vcl.Db")]
    [RootDesignerSerializer("", "", false)]
    public partial class TField : System.ComponentModel.Component, System.IDisposable, Elrevia.Vcl.IVclComponent, Elrevia.Vcl.IPersistentObject
    {
        #region Useful stuff

        /// <summary>
        /// Name has no backing field in this class; the property getter reads it through this
        /// method and the helper, with this field as the subject.
        /// </summary>
        [return: TComponentName]
        protected internal string GetName()
        {
            return TComponentHelper.GetName(this);
        }

        public string Name
        {
            [return: TComponentName]
            get
            {
                string Result = GetName();
                return Result;
            }
            [param: In]
            [param: TComponentName]
            set
            {
                SetName(value);
            }
        }

        /// <summary>
        /// Virtual so that descendants can react to renaming. Both the Name setter and the explicit
        /// IVclComponent.SetName route here, so an override sees renames made through the property
        /// and through the interface.
        /// </summary>
        protected internal virtual void SetName([In] [TComponentName] string NewName)
        {
            TComponentHelper.SetName(this, NewName);
        }

        /// <summary>
        /// The explicit interface member calls the protected virtual rather than the helper
        /// directly, so overrides stay in effect for callers that only hold an IVclComponent. Every
        /// explicit implementation below follows the same pattern.
        /// </summary>
        void Elrevia.Vcl.IVclComponent.SetName(string NewName)
        {
            this.SetName(NewName);
        }

        /// <summary>
        /// Answers the streaming question of whether Name should be written; the answer comes
        /// entirely from the helper.
        /// </summary>
        public bool stored_Name()
        {
            return TComponentHelper.stored_Name(this);
        }

        [return: Variant]
        protected internal object GetTag()
        {
            return TComponentHelper.GetTag(this);
        }

        /// <summary>
        /// Tag is exposed as a Variant, typed object, and has no field here; get and set go through
        /// GetTag and SetTag to the helper.
        /// </summary>
        [Browsable(true)]
        [Variant]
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

        /// <summary>
        /// Separate from SetName: it calls TComponentHelper.ChangeName and does not pass through
        /// the virtual SetName, so an override of SetName is not invoked for changes made this way.
        /// </summary>
        protected internal void ChangeName([In] [TComponentName] string NewName)
        {
            TComponentHelper.ChangeName(this, NewName);
        }

        /// <summary>
        /// Proc and Root are handed to the helper unchanged; overriding this method also changes
        /// what the IVclComponent.GetChildren call below reports.
        /// </summary>
        protected internal virtual void GetChildren(TGetChildProc Proc, System.ComponentModel.Component Root)
        {
            TComponentHelper.GetChildren(this, Proc, Root);
        }

        void Elrevia.Vcl.IVclComponent.GetChildren(TGetChildProc Proc, System.ComponentModel.Component Root)
        {
            this.GetChildren(Proc, Root);
        }

        protected internal virtual System.ComponentModel.Component GetChildOwner()
        {
            return TComponentHelper.GetChildOwner(this);
        }

        System.ComponentModel.Component Vcl.IVclComponent.GetChildOwner()
        {
            return this.GetChildOwner();
        }

        protected internal virtual System.ComponentModel.Component GetChildParent()
        {
            return TComponentHelper.GetChildParent(this);
        }

        System.ComponentModel.Component Vcl.IVclComponent.GetChildParent()
        {
            return this.GetChildParent();
        }

        /// <summary>
        /// Typed as MarshalByRefObject to match IPersistentObject.GetOwner, which the explicit
        /// implementation below forwards to this virtual.
        /// </summary>
        protected internal virtual System.MarshalByRefObject GetOwner()
        {
            return TComponentHelper.GetOwner(this);
        }

        System.MarshalByRefObject Vcl.IPersistentObject.GetOwner()
        {
            return this.GetOwner();
        }

        protected internal TComponentSite GetSiteObject()
        {
            return TComponentHelper.GetSiteObject(this);
        }

        /// <summary>
        /// Its (object, EventArgs) signature matches System.EventHandler, so it can be attached to
        /// a Disposed event; the handling itself is done by the helper.
        /// </summary>
        protected internal void HandleDisposed(object Sender, System.EventArgs Args)
        {
            TComponentHelper.HandleDisposed(this, Sender, Args);
        }

        /// <summary>
        /// Loaded, PaletteCreated, Updating, Updated and the Validate methods are virtual hooks
        /// whose default behavior comes entirely from the helper; an override that does not call
        /// base bypasses that behavior.
        /// </summary>
        protected internal virtual void Loaded()
        {
            TComponentHelper.Loaded(this);
        }

        void Elrevia.Vcl.IVclComponent.Loaded()
        {
            this.Loaded();
        }

        protected internal virtual void PaletteCreated()
        {
            TComponentHelper.PaletteCreated(this);
        }

        void Elrevia.Vcl.IVclComponent.PaletteCreated()
        {
            this.PaletteCreated();
        }

        protected internal void SetAncestor(bool Value)
        {
            TComponentHelper.SetAncestor(this, Value);
        }

        /// <summary>
        /// SetChildren defaults to true, and both arguments pass to the helper unchanged.
        /// </summary>
        protected internal void SetDesigning(bool Value, bool SetChildren = true)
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

        void Elrevia.Vcl.IVclComponent.SetChildOrder(System.ComponentModel.Component Child, int Order)
        {
            this.SetChildOrder(Child, Order);
        }

        protected internal virtual void Updating()
        {
            TComponentHelper.Updating(this);
        }

        void Elrevia.Vcl.IVclComponent.Updating()
        {
            this.Updating();
        }

        protected internal virtual void Updated()
        {
            TComponentHelper.Updated(this);
        }

        void Elrevia.Vcl.IVclComponent.Updated()
        {
            this.Updated();
        }

        /// <summary>
        /// The component being renamed and both names pass unchanged to the helper; an override can
        /// add its own checks before or after calling base.
        /// </summary>
        protected internal virtual void ValidateRename(System.ComponentModel.Component AComponent, [In] string CurName, [In] string NewName)
        {
            TComponentHelper.ValidateRename(this, AComponent, CurName, NewName);
        }

        void Elrevia.Vcl.IVclComponent.ValidateRename(System.ComponentModel.Component AComponent, string CurName, string NewName)
        {
            this.ValidateRename(AComponent, CurName, NewName);
        }

        protected internal virtual void ValidateContainer(System.ComponentModel.Component AComponent)
        {
            TComponentHelper.ValidateContainer(this, AComponent);
        }

        void Elrevia.Vcl.IVclComponent.ValidateContainer(System.ComponentModel.Component AComponent)
        {
            this.ValidateContainer(AComponent);
        }

        protected internal virtual void ValidateInsert(System.ComponentModel.Component AComponent)
        {
            TComponentHelper.ValidateInsert(this, AComponent);
        }

        void Elrevia.Vcl.IVclComponent.ValidateInsert(System.ComponentModel.Component AComponent)
        {
            this.ValidateInsert(AComponent);
        }

        protected internal virtual void WriteState(TWriter Writer)
        {
            TComponentHelper.WriteState(this, Writer);
        }

        void Elrevia.Vcl.IVclComponent.WriteState(TWriter Writer)
        {
            this.WriteState(Writer);
        }

        /// <summary>
        /// DestroyComponents and Destroying are public and not virtual, unlike the hooks above, so
        /// descendants cannot override them.
        /// </summary>
        public void DestroyComponents()
        {
            TComponentHelper.DestroyComponents(this);
        }

        public void Destroying()
        {
            TComponentHelper.Destroying(this);
        }

        /// <summary>
        /// ExecuteAction and UpdateAction are virtual and return the helper's bool result without
        /// change.
        /// </summary>
        public virtual bool ExecuteAction(Elrevia.Vcl.TBasicAction Action)//virtual
        {
            return TComponentHelper.ExecuteAction(this, Action);
        }

        public System.ComponentModel.Component FindComponent([In] string AName)
        {
            return TComponentHelper.FindComponent(this, AName);
        }

        public void FreeNotification(System.ComponentModel.Component AComponent)
        {
            TComponentHelper.FreeNotification(this, AComponent);
        }

        public void RemoveFreeNotification(System.ComponentModel.Component AComponent)
        {
            TComponentHelper.RemoveFreeNotification(this, AComponent);
        }

        public Elrevia.Vcl.TComponentEnumerator GetEnumerator()
        {
            return TComponentHelper.GetEnumerator(this);
        }

        public virtual string GetNamePath()//virtual
        {
            return TComponentHelper.GetNamePath(this);
        }

        public void InsertComponent(System.ComponentModel.Component AComponent)
        {
            TComponentHelper.InsertComponent(this, AComponent);
        }

        public void RemoveComponent(System.ComponentModel.Component AComponent)
        {
            TComponentHelper.RemoveComponent(this, AComponent);
        }

        public void SetSubComponent(bool IsSubComponent)
        {
            TComponentHelper.SetSubComponent(this, IsSubComponent);
        }

        public virtual bool UpdateAction(Elrevia.Vcl.TBasicAction Action)//virtual
        {
            return TComponentHelper.UpdateAction(this, Action);
        }

        public bool IsImplementorOf([In] [IInterface] object I)
        {
            return TComponentHelper.IsImplementorOf(this, I);
        }

        public bool ReferenceInterface([In] [IInterface] object I, Elrevia.Vcl.TOperation Operation)
        {
            return TComponentHelper.ReferenceInterface(this, I, Operation);
        }

        /// <summary>
        /// These statics take the target component as an argument, so they work on any Component,
        /// not only on a TField.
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
        /// Virtual copy-to hook; the explicit IPersistentObject.AssignTo below forwards here, so
        /// descendants can extend copying by overriding this method.
        /// </summary>
        protected internal virtual void AssignTo(System.MarshalByRefObject Dest)//virtual
        {
            TPersistentHelper.AssignTo(this, Dest);
        }

        void Elrevia.Vcl.IPersistentObject.AssignTo(System.MarshalByRefObject Dest)
        {
            this.AssignTo(Dest);
        }

        public virtual IDesignerNotify GetRootDesigner()//virtual
        {
            return TPersistentHelper.GetRootDesigner(this);
        }

        public void Free()
        {
            TObjectHelper.Free(this);
        }

        /// <summary>
        /// ClassType
        /// </summary>
        [return: TAliasType(typeof(ObjectClass))]
        public Elrevia.Delphi.ObjectClass ClassType()
        {
            return TObjectHelper.ClassType(this);
        }

        /// <summary>
        /// ClassName
        /// </summary>
        [TMethod(TMethodKind.Class)]
        static public string ClassName(Elrevia.Vcl.TField.FieldClass Self)
        {
            // Class methods are modeled as statics that take a FieldClass as Self, so the result
            // describes the class reference passed in rather than any instance;
            // TField.FieldClass.Instance can be passed for the base class.
            return TObjectHelper.ClassName(Self);
        }

        /// <summary>
        /// ClassNameIs
        /// </summary>
        [TMethod(TMethodKind.Class)]
        static public bool ClassNameIs(Elrevia.Vcl.TField.FieldClass Self, [In] string Name)
        {
            return TObjectHelper.ClassNameIs(Self, Name);
        }

        /// <summary>
        /// ClassParent
        /// </summary>
        [TMethod(TMethodKind.Class)]
        [return: TAliasType(typeof(ObjectClass))]
        static public Elrevia.Delphi.ObjectClass ClassParent(Elrevia.Vcl.TField.FieldClass Self)
        {
            return TObjectHelper.ClassParent(Self);
        }

        /// <summary>
        /// ClassInfo
        /// </summary>
        [TMethod(TMethodKind.Class)]
        static public System.Type ClassInfo(Elrevia.Vcl.TField.FieldClass Self)
        {
            return TObjectHelper.ClassInfo(Self);
        }

        /// <summary>
        /// InheritsFrom
        /// </summary>
        [TMethod(TMethodKind.Class)]
        static public bool InheritsFrom(Elrevia.Vcl.TField.FieldClass Self, Elrevia.Delphi.ObjectClass AClass)
        {
            // AClass is the general ObjectClass, so any class reference, not only a FieldClass,
            // can be tested against Self.
            return TObjectHelper.InheritsFrom(Self, AClass);
        }

        /// <summary>
        /// MethodAddress
        /// </summary>
        [TMethod(TMethodKind.Class)]
        static public System.Reflection.MemberInfo MethodAddress(Elrevia.Vcl.TField.FieldClass Self, [In] string AName)
        {
            // MethodAddress maps a name to a reflection MemberInfo, and MethodName maps a
            // MemberInfo back to a name; both resolve against the class given as Self.
            return TObjectHelper.MethodAddress(Self, AName);
        }

        /// <summary>
        /// MethodName
        /// </summary>
        [TMethod(TMethodKind.Class)]
        static public string MethodName(Elrevia.Vcl.TField.FieldClass Self, System.Reflection.MemberInfo ACode)
        {
            return TObjectHelper.MethodName(Self, ACode);
        }

        /// <summary>
        /// Instance counterpart of the class lookups: AName is resolved against this object, and
        /// the result is returned untyped as object.
        /// </summary>
        public object FieldAddress([In] string AName)
        {
            return TObjectHelper.FieldAddress(this, AName);
        }

        /// <summary>
        /// Message is passed by reference, so the helper's dispatch can write a result back into
        /// the caller's variable.
        /// </summary>
        public void Dispatch(ref object Message)
        {
            TObjectHelper.Dispatch(this, ref Message);
        }

        #endregion Useful stuff
    }
}
