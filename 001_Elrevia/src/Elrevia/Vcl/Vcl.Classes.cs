/*
 * Supplies the Classes runtime types the Db units use: owned item collections, reference lists, a
 * bit array, byte streams over memory and files, line-based text and a minimal property filer.
 * Items and collections keep each other consistent: an item's Collection setter moves it between
 * collections, and every insert, removal or Clear reports to the collection's overridable Update
 * hook. The streams share one abstract read/write core that the buffered helpers, CopyFrom,
 * TStrings and the TReader/TWriter pair all go through, so the reader and the writer agree on one
 * byte layout.
 */
namespace Elrevia.Vcl
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.ComponentModel;
    using Elrevia.Delphi;

    /// <summary>A Classes TCollectionItem: an item that belongs to one TCollection and reports its changes to it.</summary>
    public class TCollectionItem : MarshalByRefObject, IPersistentObject
    {
        /// <summary>
        /// Only TCollection's insert, remove and clear paths set this, and it must agree with the
        /// collection's list. That is why the Collection setter goes through those methods instead
        /// of assigning the field.
        /// </summary>
        internal TCollection FCollection;

        /// <summary>
        /// Passing a collection appends the item to it at once; passing null leaves the item
        /// detached.
        /// </summary>
        public TCollectionItem(TCollection Collection)
        {
            this.Collection = Collection;
        }

        public TCollection Collection
        {
            get => FCollection;
            set
            {
                // A move removes the item from the old collection, which clears the field, before
                // inserting it into the new one. Each move therefore reports Update twice, once to
                // each collection.
                if (FCollection == value) return;
                FCollection?.RemoveItem(this);
                value?.InsertItem(this);
            }
        }

        /// <summary>
        /// Found by searching the collection's list, which is a linear scan; -1 when the item is
        /// detached.
        /// </summary>
        public int Index => FCollection == null ? -1 : FCollection.FItems.IndexOf(this);

        /// <summary>
        /// AllItems passes null to Update, which the collection reads as a change to every item
        /// instead of to this one.
        /// </summary>
        protected internal void Changed(bool AllItems)
        {
            FCollection?.Update(AllItems ? null : this);
        }

        protected internal virtual string GetDisplayName() => GetType().Name;
        public string DisplayName => GetDisplayName();

        public virtual void Assign(MarshalByRefObject Source) => TPersistentHelper.Assign(this, Source);
        protected internal virtual void AssignTo(MarshalByRefObject Dest) => TPersistentHelper.AssignTo(this, Dest);
        protected internal virtual MarshalByRefObject GetOwner() => FCollection;
        protected internal virtual void DefineProperties(TFiler Filer) { }
        MarshalByRefObject IPersistentObject.GetOwner() => GetOwner();
        void IPersistentObject.AssignTo(MarshalByRefObject Dest) => AssignTo(Dest);
        void IPersistentObject.DefineProperties(TFiler Filer) => DefineProperties(Filer);

        /// <summary>
        /// Only detaches the item from its collection; nothing else is released.
        /// </summary>
        public void Free() => FCollection?.RemoveItem(this);

        /// <summary>The class reference a collection creates its items from.</summary>
        public class ItemClassRef : ObjectClass
        {
            /// <summary>
            /// Builds the item through the public constructor that takes a TCollection, so an item
            /// class used here must declare one. That constructor in turn adds the item to
            /// Collection.
            /// </summary>
            public virtual TCollectionItem Create(TCollection Collection) =>
                (TCollectionItem)Activator.CreateInstance(Type.GetTypeFromHandle(FInstanceTypeHandle), Collection);
        }
    }

    /// <summary>A Classes TCollection: an owned list of items of one item class.</summary>
    public class TCollection : MarshalByRefObject, IPersistentObject
    {
        internal readonly List<TCollectionItem> FItems = new List<TCollectionItem>();
        internal readonly TCollectionItem.ItemClassRef FItemClass;

        public TCollection(TCollectionItem.ItemClassRef ItemClass)
        {
            FItemClass = ItemClass;
        }

        public int Count => FItems.Count;

        /// <summary>
        /// The new item is appended through its constructor's Collection assignment, so it already
        /// sits at index Count-1 when it is returned.
        /// </summary>
        public TCollectionItem Add()
        {
            return FItemClass.Create(this);
        }

        public void Clear()
        {
            if (FItems.Count == 0) return;
            // Items are detached by clearing their back-reference directly instead of through
            // RemoveItem, so a Clear of any size reports Update only once. An empty collection
            // returns before reporting anything.
            foreach (TCollectionItem item in FItems.ToArray())
                item.FCollection = null;
            FItems.Clear();
            Update(null);
        }

        public TCollectionItem get_Items(int Index) => GetItem(Index);

        protected internal TCollectionItem GetItem(int Index)
        {
            // Valid indexes run from 0 to Count-1; for a collection of 3, index 3 raises
            // ArgumentOutOfRangeException.
            if (Index < 0 || Index >= FItems.Count)
                throw new ArgumentOutOfRangeException(nameof(Index), string.Format("List index out of bounds ({0})", Index));
            return FItems[Index];
        }

        /// <summary>
        /// Does not replace the stored item; it copies Value's content into the existing item
        /// through Assign.
        /// </summary>
        protected internal void SetItem(int Index, TCollectionItem Value) => GetItem(Index).Assign(Value);

        internal void InsertItem(TCollectionItem Item)
        {
            // Items always go to the end; there is no positional insert.
            FItems.Add(Item);
            Item.FCollection = this;
            Update(null);
        }

        internal void RemoveItem(TCollectionItem Item)
        {
            // Removing an item that is not in this collection changes nothing and reports no
            // Update.
            if (FItems.Remove(Item))
            {
                Item.FCollection = null;
                Update(null);
            }
        }

        protected internal virtual MarshalByRefObject GetOwner() => null;
        /// <summary>
        /// Receives the changed item, or null when the whole collection changed (an insert, a
        /// removal, Clear or Changed(true)); the base version does nothing with it.
        /// </summary>
        protected internal virtual void Update(TCollectionItem Item) { }
        protected internal virtual void DefineProperties(TFiler Filer) { }
        protected internal virtual void AssignTo(MarshalByRefObject Dest) => TPersistentHelper.AssignTo(this, Dest);

        /// <summary>From another collection: this one is cleared and gets a copy of each of its items.</summary>
        public virtual void Assign(MarshalByRefObject Source)
        {
            // Each source item is copied into a fresh item of this collection's own item class, so
            // the two collections share no item objects afterwards.
            if (Source is TCollection src)
            {
                Clear();
                foreach (TCollectionItem item in src.FItems.ToArray())
                    Add().Assign(item);
            }
            else
                TPersistentHelper.Assign(this, Source);
        }

        MarshalByRefObject IPersistentObject.GetOwner() => GetOwner();
        void IPersistentObject.AssignTo(MarshalByRefObject Dest) => AssignTo(Dest);
        void IPersistentObject.DefineProperties(TFiler Filer) => DefineProperties(Filer);

        public void Free() => Clear();
    }

    /// <summary>A Classes TList: a list of references.</summary>
    public class TList
    {
        internal readonly List<object> FList = new List<object>();
        public int Count => FList.Count;
        public int Add(object Item) { FList.Add(Item); return FList.Count - 1; }
        public object get_Items(int Index) => FList[Index];
        public object this[int Index] { get => FList[Index]; set => FList[Index] = value; }
        public int IndexOf(object Item) => FList.IndexOf(Item);
        /// <summary>
        /// Returns the index the item had, or -1 when it was absent; only the first occurrence is
        /// removed.
        /// </summary>
        public int Remove(object Item) { int i = FList.IndexOf(Item); if (i >= 0) FList.RemoveAt(i); return i; }
        public object Last() => FList[FList.Count - 1];
        public virtual void Clear() => FList.Clear();
        public void Free() => Clear();
    }

    /// <summary>A TObjectList: a TList that frees its items on removal when it owns them.</summary>
    public class TObjectList : TList, IDisposable
    {
        private readonly bool FOwnsObjects;
        public TObjectList(bool AOwnsObjects) { FOwnsObjects = AOwnsObjects; }
        /// <summary>
        /// This hides TList.Remove instead of overriding it, so the owning behaviour applies only
        /// when the call goes through a TObjectList reference.
        /// </summary>
        public new int Remove(object Item)
        {
            int i = base.Remove(Item);
            // An item is freed only when it was actually found and the list owns its objects.
            if (i >= 0 && FOwnsObjects) TObjectHelper.Free(Item);
            return i;
        }
        public override void Clear()
        {
            if (FOwnsObjects) foreach (object o in FList.ToArray()) TObjectHelper.Free(o);
            base.Clear();
        }
        public void Dispose() => Clear();
    }

    /// <summary>A Classes TBits: a growable bit array.</summary>
    public class TBits
    {
        private readonly List<bool> FBits = new List<bool>();
        public int Size
        {
            get => FBits.Count;
            // Growing pads the array with false; shrinking drops every bit from index value
            // upward, so going from Size 10 to 4 removes bits 4 to 9.
            set { while (FBits.Count < value) FBits.Add(false); if (FBits.Count > value) FBits.RemoveRange(value, FBits.Count - value); }
        }
        public bool this[int Index]
        {
            // Reading past the end gives false instead of throwing, so an unset bit and an
            // out-of-range bit look the same.
            get => Index < FBits.Count && FBits[Index];
            // Writing past the end grows the array first; setting index 7 on an empty array makes
            // Size 8, with bits 0 to 6 false.
            set { if (Index >= FBits.Count) Size = Index + 1; FBits[Index] = value; }
        }
    }

    /// <summary>A Classes TStream: a positioned byte stream.</summary>
    public abstract class TStream : IDisposable
    {
        protected abstract int ReadBytes(byte[] Buffer, int Offset, int Count);
        protected abstract int WriteBytes(byte[] Buffer, int Offset, int Count);
        public abstract long Position { get; set; }
        public abstract long Size { get; set; }

        /// <summary>
        /// Both always start at offset 0 of the buffer and return the count the concrete stream
        /// reports, without the short-read check that ReadBuffer makes.
        /// </summary>
        public int Read(ref byte[] Buffer, int Count) => ReadBytes(Buffer, 0, Count);
        public int Write(byte[] Buffer, int Count) => WriteBytes(Buffer, 0, Count);

        public void ReadBuffer(byte[] Buffer, int Count)
        {
            // A short read raises. A Count of 0 or less reads nothing and never raises.
            if (Count > 0 && ReadBytes(Buffer, 0, Count) != Count)
                throw new IOException("Stream read error");
        }

        public void ReadBuffer(ref ushort Value, int Count)
        {
            byte[] b = new byte[2];
            // Count bytes land in a 2-byte buffer that is read in machine byte order; bytes that
            // are not read stay zero.
            ReadBuffer(b, Count);
            Value = BitConverter.ToUInt16(b, 0);
        }

        public void ReadBuffer(ref int Value, int Count)
        {
            // Works like the 16-bit form with a 4-byte buffer; TReader reads its string length
            // prefixes through it.
            byte[] b = new byte[4];
            ReadBuffer(b, Count);
            Value = BitConverter.ToInt32(b, 0);
        }

        public void WriteBuffer(byte[] Buffer, int Count)
        {
            if (Count > 0 && WriteBytes(Buffer, 0, Count) != Count)
                throw new IOException("Stream write error");
        }

        /// <summary>Copies Count bytes from Source; a Count of 0 copies all of Source from its start.</summary>
        public long CopyFrom(TStream Source, long Count)
        {
            // A zero Count rewinds Source and copies its whole Size. Any other Count copies from
            // Source's current position.
            if (Count == 0)
            {
                Source.Position = 0;
                Count = Source.Size;
            }
            // The buffer holds at most 0xF000 (61440) bytes, so copying 100000 bytes takes two
            // passes: 61440 bytes, then 38560.
            byte[] buf = new byte[Math.Min(Count, 0xF000)];
            long left = Count;
            while (left > 0)
            {
                int n = (int)Math.Min(left, buf.Length);
                Source.ReadBuffer(buf, n);
                WriteBuffer(buf, n);
                left -= n;
            }
            // Returns the requested count; a source that runs short raises through ReadBuffer
            // instead of returning less.
            return Count;
        }

        public virtual void Dispose() { }
        public void Free() => Dispose();
    }

    /// <summary>A TMemoryStream: a stream over a growable byte array.</summary>
    public class TMemoryStream : TStream
    {
        protected MemoryStream FStream;
        public TMemoryStream() { FStream = new MemoryStream(); }
        /// <summary>
        /// The bytes are copied into a new buffer and the position is rewound to 0, so reading
        /// starts at the first byte; null gives an empty stream.
        /// </summary>
        public TMemoryStream(byte[] Data) { FStream = new MemoryStream(); if (Data != null) FStream.Write(Data, 0, Data.Length); FStream.Position = 0; }
        protected override int ReadBytes(byte[] Buffer, int Offset, int Count) => FStream.Read(Buffer, Offset, Count);
        /// <summary>
        /// Returns Count unconditionally, so WriteBuffer never sees a short write from a memory
        /// stream.
        /// </summary>
        protected override int WriteBytes(byte[] Buffer, int Offset, int Count) { FStream.Write(Buffer, Offset, Count); return Count; }
        public override long Position { get => FStream.Position; set => FStream.Position = value; }
        public override long Size { get => FStream.Length; set => FStream.SetLength(value); }
        public byte[] ToArray() => FStream.ToArray();
    }

    /// <summary>A TFileStream: Mode 0xFFFF (fmCreate) creates the file, the other modes open it (0 = read only).</summary>
    public class TFileStream : TStream
    {
        private readonly FileStream FStream;
        public TFileStream(string FileName, ushort Mode)
        {
            // Mode 0xFFFF creates the file or truncates it. Otherwise the low two bits choose the
            // access (0 read, 1 write, 2 or 3 read/write), and the file must already exist.
            if (Mode == 0xFFFF)
                FStream = new FileStream(FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            else
                FStream = new FileStream(FileName, FileMode.Open, (Mode & 3) == 0 ? FileAccess.Read : (Mode & 3) == 1 ? FileAccess.Write : FileAccess.ReadWrite, FileShare.ReadWrite);
        }
        protected override int ReadBytes(byte[] Buffer, int Offset, int Count) => FStream.Read(Buffer, Offset, Count);
        protected override int WriteBytes(byte[] Buffer, int Offset, int Count) { FStream.Write(Buffer, Offset, Count); return Count; }
        public override long Position { get => FStream.Position; set => FStream.Position = value; }
        public override long Size { get => FStream.Length; set => FStream.SetLength(value); }
        public override void Dispose() => FStream.Dispose();
    }

    /// <summary>A TStrings: lines of text, read from and written to a stream.</summary>
    public class TStrings : MarshalByRefObject
    {
        public readonly List<string> Lines = new List<string>();
        public string Text
        {
            // Every line ends with CR LF, the last line included, so the lines a and b give
            // "a\r\nb\r\n".
            get { StringBuilder sb = new StringBuilder(); foreach (string s in Lines) sb.Append(s).Append("\r\n"); return sb.ToString(); }
            // Null or empty text leaves no lines. Otherwise CR LF pairs become LF and the text is
            // split on LF.
            set { Lines.Clear(); if (!string.IsNullOrEmpty(value)) Lines.AddRange(value.TrimEnd('\n').Replace("\r\n", "\n").Split('\n')); }
        }
        public void LoadFromStream(TStream Stream)
        {
            // Reads from the stream's current position to its end, not from its start.
            byte[] data = new byte[Stream.Size - Stream.Position];
            Stream.ReadBuffer(data, data.Length);
            Text = Elrevia.Delphi.Units.System.StringOf(data);
        }
        public void SaveToStream(TStream Stream)
        {
            byte[] data = Elrevia.Delphi.Units.System.BytesOf(Text);
            Stream.WriteBuffer(data, data.Length);
        }
    }

    /// <summary>A Classes TFiler: lets a persistent object name the extra properties it streams itself.</summary>
    public abstract class TFiler
    {
        public MarshalByRefObject Ancestor;
        public abstract void DefineProperty(string Name, TReaderProc ReadData, TWriterProc WriteData, bool HasData);
        public abstract void DefineBinaryProperty(string Name, TStreamProc ReadData, TStreamProc WriteData, bool HasData);
    }

    /// <summary>Reads the defined property named PropName from a stream (booleans as a byte, strings length-prefixed).</summary>
    public class TReader : TFiler
    {
        private readonly TStream FStream;
        private readonly string FPropName;
        public Component Parent;
        public TReader(TStream Stream, string PropName) { FStream = Stream; FPropName = PropName; }
        public override void DefineProperty(string Name, TReaderProc ReadData, TWriterProc WriteData, bool HasData)
        {
            // Only the property whose name matches the one given at construction, ignoring case,
            // is read and every other definition is skipped. The stream must therefore already be
            // positioned at that property's data.
            if (ReadData != null && string.Equals(Name, FPropName, StringComparison.OrdinalIgnoreCase)) ReadData(this);
        }
        public override void DefineBinaryProperty(string Name, TStreamProc ReadData, TStreamProc WriteData, bool HasData)
        {
            if (ReadData != null && string.Equals(Name, FPropName, StringComparison.OrdinalIgnoreCase)) ReadData(FStream);
        }
        /// <summary>
        /// Any nonzero byte reads as true.
        /// </summary>
        public bool ReadBoolean() { byte[] b = new byte[1]; FStream.ReadBuffer(b, 1); return b[0] != 0; }
        public string ReadString()
        {
            int len = 0;
            // A 4-byte length prefix in machine byte order comes first, then that many UTF-8
            // bytes.
            FStream.ReadBuffer(ref len, 4);
            byte[] b = new byte[len];
            FStream.ReadBuffer(b, len);
            return Encoding.UTF8.GetString(b);
        }
    }

    /// <summary>Writes the defined properties that have data to a stream, in the format TReader reads.</summary>
    public class TWriter : TFiler
    {
        private readonly TStream FStream;
        public TWriter(TStream Stream) { FStream = Stream; }
        public override void DefineProperty(string Name, TReaderProc ReadData, TWriterProc WriteData, bool HasData)
        {
            // Only the data is written, with no property name. A stream therefore holds defined
            // properties back to back and must be read in the same order, with a TReader named for
            // each property.
            if (HasData && WriteData != null) WriteData(this);
        }
        public override void DefineBinaryProperty(string Name, TStreamProc ReadData, TStreamProc WriteData, bool HasData)
        {
            if (HasData && WriteData != null) WriteData(FStream);
        }
        public void WriteBoolean(bool Value) => FStream.WriteBuffer(new[] { (byte)(Value ? 1 : 0) }, 1);
        public void WriteString(string Value)
        {
            // Null is written as an empty string: a zero length and no bytes.
            byte[] b = Encoding.UTF8.GetBytes(Value ?? "");
            FStream.WriteBuffer(BitConverter.GetBytes(b.Length), 4);
            FStream.WriteBuffer(b, b.Length);
        }
    }
}
