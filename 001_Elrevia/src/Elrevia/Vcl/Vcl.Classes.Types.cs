/*
 * Supplies the shared vocabulary of the Classes and Db layers: small enums and flag sets, event
 * delegate shapes, the component and persistence interfaces, a forward-only component enumerator
 * and the exception hierarchy. Only the enumerator holds state, its position; the other types give
 * the units common signatures to agree on.
 */
namespace Elrevia.Vcl
{
    using System;
    using System.ComponentModel;

    // Classes, SysUtils and Variants declarations the Db units use.
    public enum TFloatFormat : byte { ffGeneral, ffExponent, ffFixed, ffNumber, ffCurrency }
    public enum TAlignment : byte { taLeftJustify, taRightJustify, taCenter }
    public enum TOperation : byte { opInsert, opRemove }
    /// <summary>
    /// Flags, so rfReplaceAll | rfIgnoreCase is 3 and each option can be tested on its own.
    /// </summary>
    [Flags] public enum TReplaceFlags : byte { rfReplaceAll = 1, rfIgnoreCase = 2 }

    /// <summary>
    /// Each member is its own bit, so a component's state is a combination; csLoading | csReading
    /// is 3, and csDesigning | csInline is 0x210.
    /// </summary>
    [Flags]
    public enum TComponentState : ushort
    {
        csLoading = 1, csReading = 2, csWriting = 4, csDestroying = 8, csDesigning = 0x10, csAncestor = 0x20,
        csUpdating = 0x40, csFixups = 0x80, csFreeNotification = 0x100, csInline = 0x200, csDesignInstance = 0x400,
        csSubComponent = 0x800
    }

    public delegate void TNotifyEvent(object Sender);
    public delegate void TDataChangeEvent(object Sender, TField Field);
    public delegate void TFieldNotifyEvent(TField Sender);
    /// <summary>
    /// Text is passed by ref so that a handler can replace the text the caller gets back.
    /// </summary>
    public delegate void TFieldGetTextEvent(TField Sender, ref string Text, bool DisplayText);
    public delegate void TFieldSetTextEvent(TField Sender, string Text);
    public delegate void TGetChildProc(Component Child);
    public delegate void TReaderProc(TReader Reader);
    public delegate void TWriterProc(TWriter Writer);
    public delegate void TStreamProc(TStream Stream);

    /// <summary>The IComponent methods a component answers to (name, children, streaming, notification).</summary>
    public interface IComponentObject
    {
        void SetName(string NewName);
        void GetChildren(TGetChildProc Proc, Component Root);
        Component GetChildOwner();
        Component GetChildParent();
        void Loaded();
        void PaletteCreated();
        void SetChildOrder(Component Child, int Order);
        void Updating();
        void Updated();
        void ValidateRename(Component AComponent, string CurName, string NewName);
        void ValidateContainer(Component AComponent);
        void ValidateInsert(Component AComponent);
        void WriteState(TWriter Writer);
        void Notification(Component AComponent, TOperation Operation);
        void ReadState(TReader Reader);
    }

    /// <summary>The same component methods under the interface name the field classes implement.</summary>
    public interface IVclComponent
    {
        void SetName(string NewName);
        void GetChildren(TGetChildProc Proc, Component Root);
        Component GetChildOwner();
        Component GetChildParent();
        void Loaded();
        void PaletteCreated();
        void SetChildOrder(Component Child, int Order);
        void Updating();
        void Updated();
        void ValidateRename(Component AComponent, string CurName, string NewName);
        void ValidateContainer(Component AComponent);
        void ValidateInsert(Component AComponent);
        void WriteState(TWriter Writer);
        void Notification(Component AComponent, TOperation Operation);
        void ReadState(TReader Reader);
    }

    public interface IPersistentObject
    {
        MarshalByRefObject GetOwner();
        void AssignTo(MarshalByRefObject Dest);
        void DefineProperties(TFiler Filer);
    }

    public interface IStreamPersist
    {
        void LoadFromStream(TStream Stream);
        void SaveToStream(TStream Stream);
    }

    public interface IDesignerNotify { }

    public class TBasicAction : Component { }
    public class TComponentSite { }

    /// <summary>
    /// Walks a fixed array forward. The position starts before the first element, MoveNext advances
    /// and then reports whether it is still in range, and Current reads the element at that
    /// position. For a two-item array MoveNext returns true, true, then false, and Current is
    /// meaningful only after MoveNext has returned true.
    /// </summary>
    public sealed class TComponentEnumerator
    {
        private readonly Component[] FItems;
        private int FIndex = -1;
        internal TComponentEnumerator(Component[] Items) { FItems = Items; }
        public Component Current => FItems[FIndex];
        public bool MoveNext() => ++FIndex < FItems.Length;
    }

    /// <summary>
    /// EUpdateError derives from EDatabaseError, so a handler that catches EDatabaseError also
    /// catches update errors; in the same way, EBcdOverflowException is caught as an EBcdException.
    /// </summary>
    public class EDatabaseError : Exception { public EDatabaseError(string Msg) : base(Msg) { } }
    public class EUpdateError : EDatabaseError { public EUpdateError(string Msg) : base(Msg) { } }
    public class EVariantError : Exception { public EVariantError(string Msg) : base(Msg) { } }
    public class EConvertError : Exception { public EConvertError(string Msg) : base(Msg) { } }
    public class EBcdException : Exception { public EBcdException(string Msg) : base(Msg) { } }
    public class EBcdOverflowException : EBcdException { public EBcdOverflowException(string Msg) : base(Msg) { } }
}
