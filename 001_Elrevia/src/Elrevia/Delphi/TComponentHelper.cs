/*
 * Keeps the TComponent state of any System.ComponentModel.Component in a side table instead of in
 * the component, and creates a record the first time a component is touched. Ownership has two
 * sides: InsertComponent adds the child to the owner's Components list and points the child's
 * Owner at the owner, and RemoveComponent undoes both, so the two sides must stay in step. Names
 * are checked against the other components of the same owner without regard to case. Component
 * state is a flag set changed only through Flag, and free notifications are linked in both
 * directions.
 */
namespace Elrevia.Delphi
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Runtime.CompilerServices;
    using Elrevia.Vcl;

    /// <summary>
    /// The TComponent part of the runtime for classes that derive from System.ComponentModel.Component:
    /// name, tag, owner with its owned components, component state and free notifications, kept per
    /// component.
    /// </summary>
    public static class TComponentHelper
    {
        private sealed class Data
        {
            public string Name = "";
            public object Tag = 0;
            public Component Owner;
            public readonly List<Component> Components = new List<Component>();
            public readonly List<Component> FreeNotifies = new List<Component>();
            public TComponentState State;
        }

        /// <summary>
        /// A ConditionalWeakTable holds no strong reference to its key, so a component's record is
        /// dropped once the component itself is no longer reachable.
        /// </summary>
        private static readonly ConditionalWeakTable<Component, Data> Table = new ConditionalWeakTable<Component, Data>();

        /// <summary>
        /// Looking up a component that has no record creates an empty one: empty name, Tag boxed 0,
        /// no owner, no flags.
        /// </summary>
        private static Data D(Component c) => Table.GetValue(c, _ => new Data());

        public static void Create(Component Self, Component AOwner)
        {
            if (AOwner != null)
                InsertComponent(AOwner, Self);
        }

        /// <summary>
        /// A null component reports no flags and creates no record.
        /// </summary>
        public static TComponentState get_ComponentState(Component Self) => Self == null ? 0 : D(Self).State;

        public static string GetName(Component Self) => D(Self).Name;
        public static void SetName(Component Self, string NewName)
        {
            Data d = D(Self);
            // Null counts as the empty name, so renaming from empty to null does nothing.
            if (string.Equals(d.Name, NewName ?? "", StringComparison.Ordinal))
                return;
            // The duplicate check runs only for owned components with a non-empty new name, and it
            // compares without regard to case through FindComponent.
            if (d.Owner != null && !string.IsNullOrEmpty(NewName) && FindComponent(d.Owner, NewName) != null)
                throw new EDatabaseError(string.Format("A component named {0} already exists", NewName));
            ChangeName(Self, NewName);
        }
        public static bool stored_Name(Component Self) => true;
        /// <summary>
        /// Stores the name without any duplicate check; SetName and ChangeComponentName are the
        /// checked routes.
        /// </summary>
        public static void ChangeName(Component Self, string NewName) => D(Self).Name = NewName ?? "";
        public static object GetTag(Component Self) => D(Self).Tag;
        public static void SetTag(Component Self, object Value) => D(Self).Tag = Value;

        public static void GetChildren(Component Self, TGetChildProc Proc, Component Root) { }
        public static Component GetChildOwner(Component Self) => null;
        public static Component GetChildParent(Component Self) => Self;
        public static MarshalByRefObject GetOwner(Component Self) => D(Self).Owner;
        public static TComponentSite GetSiteObject(Component Self) => null;
        public static void HandleDisposed(Component Self, object Sender, EventArgs Args) { }

        public static void Loaded(Component Self) => D(Self).State &= ~TComponentState.csLoading;
        public static void PaletteCreated(Component Self) { }
        public static void SetAncestor(Component Self, bool Value) => Flag(Self, TComponentState.csAncestor, Value);
        public static void SetDesigning(Component Self, bool Value, bool SetChildren)
        {
            Flag(Self, TComponentState.csDesigning, Value);
            // Recurses through the owned components over a copied array, so the whole ownership
            // tree below Self gets the same flag.
            if (SetChildren)
                foreach (Component c in D(Self).Components.ToArray())
                    SetDesigning(c, Value, true);
        }
        public static void SetInline(Component Self, bool Value) => Flag(Self, TComponentState.csInline, Value);
        public static void SetDesignInstance(Component Self, bool Value) => Flag(Self, TComponentState.csDesignInstance, Value);
        public static void SetSubComponent(Component Self, bool IsSubComponent) => Flag(Self, TComponentState.csSubComponent, IsSubComponent);
        public static void SetChildOrder(Component Self, Component Child, int Order) { }
        public static void Updating(Component Self) => Flag(Self, TComponentState.csUpdating, true);
        public static void Updated(Component Self) => Flag(Self, TComponentState.csUpdating, false);
        public static void ValidateRename(Component Self, Component AComponent, string CurName, string NewName)
        {
            // A null AComponent, or a rename that only changes letter case, skips the search;
            // otherwise a component already named NewName in Self raises EDatabaseError.
            if (AComponent != null && !string.Equals(CurName, NewName, StringComparison.OrdinalIgnoreCase) && FindComponent(Self, NewName) != null)
                throw new EDatabaseError(string.Format("A component named {0} already exists", NewName));
        }
        public static void ValidateContainer(Component Self, Component AComponent) { }
        public static void ValidateInsert(Component Self, Component AComponent) { }
        public static void WriteState(Component Self, TWriter Writer) { }
        public static void ReadState(Component Self, TReader Reader) { }
        public static void DefineProperties(Component Self, TFiler Filer) { }

        public static void DestroyComponents(Component Self)
        {
            Data d = D(Self);
            // Takes the last owned component on each pass and unlinks it before Dispose, so the
            // list shrinks by one per pass and components go in reverse order of insertion.
            while (d.Components.Count > 0)
            {
                Component c = d.Components[d.Components.Count - 1];
                RemoveComponent(Self, c);
                c.Dispose();
            }
        }
        public static void Destroying(Component Self) => Flag(Self, TComponentState.csDestroying, true);
        public static bool ExecuteAction(Component Self, TBasicAction Action) => false;
        public static bool UpdateAction(Component Self, TBasicAction Action) => false;

        public static Component FindComponent(Component Self, string AName)
        {
            // Only direct children are searched, in insertion order and without regard to case; a
            // null or empty name matches nothing.
            if (string.IsNullOrEmpty(AName))
                return null;
            foreach (Component c in D(Self).Components)
                if (string.Equals(GetName(c), AName, StringComparison.OrdinalIgnoreCase))
                    return c;
            return null;
        }
        public static void FreeNotification(Component Self, Component AComponent)
        {
            // The Contains check looks only at Self's list; when it passes, each side is added to
            // the other's list so that either side can later drop the link.
            if (AComponent != null && !D(Self).FreeNotifies.Contains(AComponent))
            {
                D(Self).FreeNotifies.Add(AComponent);
                D(AComponent).FreeNotifies.Add(Self);
            }
        }
        public static void RemoveFreeNotification(Component Self, Component AComponent)
        {
            if (AComponent == null) return;
            D(Self).FreeNotifies.Remove(AComponent);
            D(AComponent).FreeNotifies.Remove(Self);
        }
        public static void Notification(Component Self, Component AComponent, TOperation Operation)
        {
            // Only opRemove acts, and only on Self's own lists: AComponent stops being a
            // free-notify partner and an owned component of Self, while AComponent's record and
            // Owner field stay unchanged.
            if (Operation == TOperation.opRemove && AComponent != null)
            {
                D(Self).FreeNotifies.Remove(AComponent);
                D(Self).Components.Remove(AComponent);
            }
        }
        /// <summary>
        /// Enumerates a snapshot, so components added or removed during the loop do not affect it.
        /// </summary>
        public static TComponentEnumerator GetEnumerator(Component Self) => new TComponentEnumerator(D(Self).Components.ToArray());
        public static string GetNamePath(Component Self) => GetName(Self);
        public static Component GetParentComponent(Component Self) => null;
        public static bool HasParent(Component Self) => false;
        public static void InsertComponent(Component Self, Component AComponent)
        {
            Data child = D(AComponent);
            // A component already owned elsewhere is first removed from that owner, so it sits in
            // at most one Components list; inserting it twice into the same owner still leaves one
            // entry.
            if (child.Owner != null)
                RemoveComponent(child.Owner, AComponent);
            D(Self).Components.Add(AComponent);
            child.Owner = Self;
        }
        public static void RemoveComponent(Component Self, Component AComponent)
        {
            D(Self).Components.Remove(AComponent);
            // Owner is cleared only when it points at Self, so removing a component from a list it
            // no longer belongs to leaves its real owner intact.
            if (D(AComponent).Owner == Self)
                D(AComponent).Owner = null;
        }
        public static void SetParentComponent(Component Self, Component Value) { }
        public static bool IsImplementorOf(Component Self, object I) => ReferenceEquals(I, Self);
        public static bool ReferenceInterface(Component Self, object I, TOperation Operation) => I is Component;
        public static void ChangeComponentName(Component Instance, string NewName) => SetName(Instance, NewName);
        public static void SetComponentParent(Component Instance, Component Parent) { }
        public static void UpdateRegistry(object Self, bool Register, string ClassID, string ProgID) { }

        private static void Flag(Component Self, TComponentState f, bool on)
        {
            Data d = D(Self);
            // Sets the bit when on is true and clears it otherwise; Updating and Updated toggle
            // csUpdating this way.
            d.State = on ? d.State | f : d.State & ~f;
        }
    }
}
