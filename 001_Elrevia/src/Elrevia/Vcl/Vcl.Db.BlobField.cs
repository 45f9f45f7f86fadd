/*
 * Holds binary large object field values outside the record buffer. Every read or write opens a
 * blob stream from the owning DataSet through CreateBlobStream, in read or write mode, and frees
 * it in a finally block. Assign and AssignTo move data between the field and TStrings, another
 * blob field, or any object implementing IStreamPersist. Graphic fields can get a small header in
 * front of the saved object. A Modified flag is tied to the record that was active when it was
 * set, and FreeBuffers closes the blob only while that flag is up.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elrevia.Delphi;

namespace Elrevia.Vcl
{
	[TUnitName("Elrevia.Vcl.Db")]
	public partial class TBlobField : TField
	{
		#region Protected Members
		
		#region Methods
		internal TBlobType GetBlobType()
		{
			TBlobType result = (TBlobType) DataType;
			return result;
		}
		
		internal bool GetModified()
		{
			int tmp;
			// Modified reads true only while the flag is set and the data set is still on the
			// record that set it. After scrolling to another record it reads false, although
			// FModified itself stays set until FreeBuffers clears it.
			if (!FModified || (FModifiedRecord != DataSet.ActiveRecord))
			{
				tmp = 0;
			}
			else
			{
				tmp = 1;
			}
			bool result = tmp != 0;
			return result;
		}
		
		internal void LoadFromBlob(TBlobField Blob)
		{
			// The write-mode stream is the target, and the source blob copies its own read stream
			// into it through SaveToStream.
			TStream stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmWrite);
			try
			{
				Blob.SaveToStream(stream);
			}
			finally
			{
				stream.Free();
			}
		}
		
		internal void LoadFromStrings(TStrings Strings)
		{
			TStream stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmWrite);
			try
			{
				Strings.SaveToStream(stream);
			}
			finally
			{
				stream.Free();
			}
		}
		
		internal unsafe void LoadFromStreamPersist(IStreamPersist StreamPersist)
		{
			TStream stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmWrite);
			try
			{
				// The header is added only when GraphicHeader is on and the field type is
				// ftGraphic or ftTypedBinary; in every other case the object's bytes are stored
				// without a prefix.
				if (GraphicHeader && ((DataType == TFieldType.ftGraphic) || (DataType == TFieldType.ftTypedBinary)))
				{
					GraphicHeaderRecord header = default(GraphicHeaderRecord);
					// A placeholder header with Size 0 is written first, because the payload
					// length is only known after the object has saved itself.
					header.Count = 1;
					header.HType = 256;
					header.Size = 0;
					byte[] hdr = Elrevia.Vcl.Units.Db.GraphicHeaderToBytes(header);
					stream.Write(hdr, sizeof(GraphicHeaderRecord));
					StreamPersist.SaveToStream(stream);
					// Size is the payload length: if the object wrote 1000 bytes after the header,
					// Position is the header size plus 1000 and Size becomes 1000.
					header.Size = (int) (stream.Position - sizeof(GraphicHeaderRecord));
					// Rewinds so the finished header overwrites the placeholder.
					stream.Position = 0;
					hdr = Elrevia.Vcl.Units.Db.GraphicHeaderToBytes(header);
					stream.Write(hdr, sizeof(GraphicHeaderRecord));
				}
				else
				{
					StreamPersist.SaveToStream(stream);
				}
			}
			finally
			{
				stream.Free();
			}
		}
		
		internal virtual void SaveToStrings(TStrings Strings)
		{
			TStream stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmRead);
			try
			{
				Strings.LoadFromStream(stream);
			}
			finally
			{
				stream.Free();
			}
		}
		
		internal unsafe void SaveToStreamPersist(IStreamPersist StreamPersist)
		{
			TStream stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmRead);
			int Size;
			GraphicHeaderRecord Header;
			byte[] data;
			
			try
			{
				Size = (int) stream.Size;
				// A blob shorter than a header is passed to the object whole.
				if (Size >= sizeof(GraphicHeaderRecord))
				{
					data = new byte[sizeof(GraphicHeaderRecord)];
					stream.Read(ref data, sizeof(GraphicHeaderRecord));
					Header = Elrevia.Vcl.Units.Db.BytesToGraphicHeader(data);
					// A header is accepted only when Count is 1, HType is 256 and Size equals the
					// number of bytes after it, which is what LoadFromStreamPersist writes. On any
					// mismatch the stream is rewound so the object reads from the first byte; on a
					// match it reads from just after the header.
					if ((Header.Count != 1) || (Header.HType != 256) || (Header.Size != (Size - sizeof(GraphicHeaderRecord))))
					{
						stream.Position = 0;
					}
				}
				StreamPersist.LoadFromStream(stream);
			}
			finally
			{
				stream.Free();
			}
		}
		
		internal void SetBlobType(TBlobType Value)
		{
			SetFieldType((TFieldType) Value);
		}
		
		internal void SetModified(bool Value)
		{
			FModified = Value;
			if (FModified)
			{
				// Remembers the current record so GetModified can tell whether the flag belongs to
				// it; clearing the flag leaves the stored record as it is.
				FModifiedRecord = DataSet.ActiveRecord;
			}
		}
		
		internal bool SupportsStreamPersist([In] MarshalByRefObject Persistent, ref IStreamPersist StreamPersist)
		{
			int tmp;
			// Succeeds only for a non-null object that implements IStreamPersist; on failure the
			// ref argument is left untouched.
			if ((Persistent == null) || !(Persistent is IStreamPersist))
			{
				tmp = 0;
			}
			else
			{
				tmp = 1;
			}
			bool result = tmp != 0;
			if (result)
			{
				StreamPersist = (IStreamPersist) (object) Persistent;
			}
			return result;
		}
		#endregion Methods
		
		#region Override
		protected internal override void AssignTo(MarshalByRefObject Dest)
		{
			IStreamPersist StreamPersist = default(IStreamPersist);
			// TStrings is tested before IStreamPersist, so a strings object always receives the
			// blob as text lines. Anything else falls back to the base class.
			if (Dest is TStrings)
			{
				SaveToStrings(Dest as TStrings);
			}
			else if (SupportsStreamPersist(Dest, ref StreamPersist))
			{
				SaveToStreamPersist(StreamPersist);
			}
			else
			{
				base.AssignTo(Dest);
			}
		}
		
		protected internal override void FreeBuffers()
		{
			// CloseBlob runs only for a modified blob, and the flag is cleared afterwards, so a
			// second call does nothing.
			if (FModified)
			{
				DataSet.CloseBlob(this);
				FModified = false;
			}
		}
		
		protected internal override string GetAsString()
		{
			TStream stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmRead);
			int Size;
			string result;
			byte[] data;
			
			try
			{
				// Reads the whole blob into one array of the stream's size and converts it with
				// StringOf.
				Size = (int) stream.Size;
				data = new byte[(Size < 0) ? 0 : Size];
				stream.ReadBuffer(data, Size);
				result = Elrevia.Delphi.Units.System.StringOf(data);
			}
			finally
			{
				stream.Free();
			}
			return result;
		}
		
		protected internal override byte[] GetAsBytes()
		{
			TStream stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmRead);
			int Size;
			byte[] result, data;
			
			try
			{
				Size = (int) stream.Size;
				data = new byte[(Size < 0) ? 0 : Size];
				stream.ReadBuffer(data, Size);
				result = data;
			}
			finally
			{
				stream.Free();
			}
			return result;
		}
		
		[return: Variant]
		protected internal override object GetAsVariant()
		{
			// The variant form is the string form, so it goes through the same byte-to-string
			// conversion.
			object result = (object) GetAsString();
			return result;
		}
		
		protected internal virtual int GetBlobSize()
		{
			TStream stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmRead);
			try
			{
				// The size is taken before the finally block frees the stream, so the stream is
				// released even though the method returns from inside the try.
				return (int) stream.Size;
			}
			finally
			{
				stream.Free();
			}
		}
		
		protected internal override string GetClassDesc()
		{
			string frmt = "(%s)";
			string result = Elrevia.Vcl.Units.SysUtils.Format(frmt, new object[] {Elrevia.Vcl.Units.Db.FieldTypeNames[(int) (byte) DataType]});
			// A blob holding data shows its parenthesised type name in upper case; a null blob
			// shows it unchanged.
			if (!IsNull)
			{
				result = Elrevia.Vcl.Units.SysUtils.WideUpperCase(result);
			}
			return result;
		}
		
		protected internal override bool GetIsNull()
		{
			TStream stream;
			bool result;
			// An unmodified field defers to the base test. A field modified on the current record
			// counts as null exactly when its blob stream is empty.
			if (!Modified)
			{
				result = base.GetIsNull();
			}
			else
			{
				stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmRead);
				try
				{
					result = stream.Size == 0;
				}
				finally
				{
					stream.Free();
				}
			}
			return result;
		}
		
		protected internal override void GetText(ref string Text, bool DisplayText)
		{
			Text = base.GetAsString();
		}
		
		protected internal override void SetAsString([In] string Value)
		{
			TStream stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmWrite);
			try
			{
				byte[] bytes = Elrevia.Delphi.Units.System.BytesOf(Value);
				// A null byte array from BytesOf is written as zero bytes.
				stream.WriteBuffer(bytes, (bytes == null) ? 0 : bytes.Length);
			}
			finally
			{
				stream.Free();
			}
		}
		
		protected internal override void SetAsBytes([In] byte[] Value)
		{
			TStream stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmWrite);
			try
			{
				stream.WriteBuffer(Value, (Value == null) ? 0 : Value.Length);
			}
			finally
			{
				stream.Free();
			}
		}
		
		protected internal override void SetText([In] string Value)
		{
			base.SetText(Value);
		}
		
		protected internal override void SetVarValue([In] [Variant] object Value)
		{
			// Variants are stored through their string conversion.
			SetAsString(VariantHelper.op_Implicit(Value));
		}
		#endregion Override
		
		#endregion Protected Members
		
		#region Public Members
		
		#region Constructors
		static TBlobField()
		{
			RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.Units.Db).TypeHandle);
		}
		
		public TBlobField(Component AOwner) : base(AOwner)
		{
			// New blob fields start as ftBlob with GraphicHeader on.
			SetDataType(TFieldType.ftBlob);
			FGraphicHeader = true;
		}
		#endregion Constructors
		
		#region Methods
		public override void Assign(MarshalByRefObject Source)
		{
			IStreamPersist StreamPersist = default(IStreamPersist);
			// Another blob field is tested first, then TStrings, then IStreamPersist; anything
			// else goes to the base Assign.
			if (Source is TBlobField)
			{
				LoadFromBlob(Source as TBlobField);
			}
			else if (Source is TStrings)
			{
				LoadFromStrings(Source as TStrings);
			}
			else if (SupportsStreamPersist(Source, ref StreamPersist))
			{
				LoadFromStreamPersist(StreamPersist);
			}
			else
			{
				base.Assign(Source);
			}
		}
		
		override public void Clear()
		{
			// Clearing is done by opening a write-mode blob stream and freeing it without writing
			// any bytes.
			DataSet.CreateBlobStream(this, TBlobStreamMode.bmWrite).Free();
		}
		
		public void LoadFromFile([In] string FileName)
		{
			// The file stream is freed in the finally block even when the copy fails.
			TStream stream = new TFileStream(FileName, 0);
			try
			{
				LoadFromStream(stream);
			}
			finally
			{
				stream.Free();
			}
		}
		
		public void LoadFromStream(TStream Stream)
		{
			TStream _stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmWrite);
			try
			{
				_stream.CopyFrom(Stream, 0);
			}
			finally
			{
				_stream.Free();
			}
		}
		
		public void SaveToFile([In] string FileName)
		{
			TStream stream = new TFileStream(FileName, 65535);
			try
			{
				SaveToStream(stream);
			}
			finally
			{
				stream.Free();
			}
		}
		
		public void SaveToStream(TStream Stream)
		{
			TStream _stream = DataSet.CreateBlobStream(this, TBlobStreamMode.bmRead);
			try
			{
				Stream.CopyFrom(_stream, 0);
			}
			finally
			{
				_stream.Free();
			}
		}
		
		public override void SetFieldType(TFieldType Value)
		{
			// Types outside the range ftBlob to ftWideMemo are ignored without error, so the data
			// type stays as it was.
			if (((byte) Value < (byte) TFieldType.ftBlob) || ((byte) Value > (byte) TFieldType.ftWideMemo))
			{
			}
			else
			{
				SetDataType(Value);
			}
		}
		#endregion Methods
		
		#region Properties
		[Browsable(false)]
		public int BlobSize
		{
			get
			{
				// Each read opens and frees a blob stream.
				int result = GetBlobSize();
				return result;
			}
		}
		
		[Browsable(false)]
		public bool Modified
		{
			get
			{
				bool result = GetModified();
				return result;
			}
			set
			{
				SetModified(value);
			}
		}
		
		[Browsable(false)]
		new public byte[] Value
		{
			get
			{
				// Each read copies the whole blob into a new array.
				byte[] result = GetAsBytes();
				return result;
			}
			[param: In]
			set
			{
				SetAsBytes(value);
			}
		}
		
		[Browsable(false)]
		public bool Transliterate
		{
			get
			{
				bool result = FTransliterate;
				return result;
			}
			set
			{
				FTransliterate = value;
			}
		}
		
		[Browsable(true)]
		[DefaultValue((short)15)]
		public TBlobType BlobType
		{
			get
			{
				TBlobType result = GetBlobType();
				return result;
			}
			set
			{
				SetBlobType(value);
			}
		}
		
		[Browsable(true)]
		[DefaultValue((short)(-1))]
		public bool GraphicHeader
		{
			get
			{
				bool result = FGraphicHeader;
				return result;
			}
			set
			{
				FGraphicHeader = value;
			}
		}
		
		[DefaultValue(0)]
		[Browsable(true)]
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
		[CLSCompliant(false)]
		[ComVisible(false)]
		public partial class BlobFieldClass : TField.FieldClass
		{
			public BlobFieldClass()
			{
				FInstanceTypeHandle = typeof(TBlobField).TypeHandle;
				FClassParent = TField.FieldClass.Instance;
			}
			
			static BlobFieldClass()
			{
				// Instance is created first, then TBlobField's class constructor runs, which in
				// turn runs the Db unit's, so the unit is initialised before the class object is
				// used.
				Instance = new TBlobField.BlobFieldClass();
				RuntimeHelpers.RunClassConstructor(typeof(TBlobField).TypeHandle);
			}
			
			public override object CreateField(Component AOwner)
			{
				object result = new TBlobField(AOwner);
				return result;
			}
			
			/// <summary>
			/// Always reports true, so code holding only the class object can treat these fields as
			/// blobs.
			/// </summary>
			public override bool IsBlob()
			{
				bool result = true;
				return result;
			}
		}
		#endregion ClassHelpers
	}
}
