/*
 * Holds two collection types for a database layer: check constraints, whose string setters notify
 * their collection only on a real change, and TParams, a list of query parameters. TParams finds
 * parameters by case-insensitive name and reads or writes their values one at a time, or as a
 * variant array for semicolon-separated names. It can rebuild itself from a versioned binary
 * "Data" stream. ParseSQL replaces colon-prefixed names in SQL text with question marks and can
 * create one parameter per occurrence. Both classes run the Db unit's class constructor before
 * first use, so unit-level values such as the default parameter class are set.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Elrevia.Delphi;

namespace Elrevia.Vcl
{
	using Elrevia.Vcl.Units;

	/// <summary>
	/// Each string setter compares old and new values ordinally, with null treated as empty.
	/// Assigning null over "" or an identical string stores nothing and raises no Changed
	/// notification.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
    public class TCheckConstraint : TCollectionItem
    {
        internal string FImportedConstraint;
        internal string FCustomConstraint;
        internal string FErrorMessage;
        /// <summary>
        /// FromDictionary is set without calling Changed, and Assign does not copy it.
        /// </summary>
        internal bool FFromDictionary;

        [Browsable(true)]
        public string ImportedConstraint
        {
            get => FImportedConstraint;
			[param: In]
			set => SetImportedConstraint(value);
		}

        [Browsable(true)]
        public string CustomConstraint
        {
            get => FCustomConstraint;
			[param: In]
			set => SetCustomConstraint(value);
		}

        [Browsable(true)]
        public string ErrorMessage
        {
            get => FErrorMessage;
			[param: In]
			set => SetErrorMessage(value);
		}

        [Browsable(true)]
        public bool FromDictionary
        {
            get => FFromDictionary;
			set => FFromDictionary = value;
		}

        /// <summary>
        /// The ordinal compare is case-sensitive, so changing "a" to "A" counts as a change and
        /// calls Changed(true).
        /// </summary>
        internal void SetImportedConstraint([In] string Value)
        {
            if (string.CompareOrdinal(ImportedConstraint ?? "", Value ?? "") != 0)
            {
                FImportedConstraint = Value;
                base.Changed(true);
            }
        }

        internal void SetCustomConstraint([In] string Value)
        {
            if (string.CompareOrdinal(CustomConstraint ?? "", Value ?? "") != 0)
            {
                FCustomConstraint = Value;
                base.Changed(true);
            }
        }

        internal void SetErrorMessage([In] string Value)
        {
            if (string.CompareOrdinal(ErrorMessage ?? "", Value ?? "") != 0)
            {
                FErrorMessage = Value;
                base.Changed(true);
            }
        }

        /// <summary>
        /// Falls back from ImportedConstraint to CustomConstraint to the base display name,
        /// treating null and "" alike as empty.
        /// </summary>
        protected internal override string GetDisplayName()
        {
            string result = ImportedConstraint;
            if (string.CompareOrdinal(result ?? "", "") == 0)
            {
                result = CustomConstraint;
            }
            if (string.CompareOrdinal(result ?? "", "") == 0)
            {
                result = base.GetDisplayName();
            }
            return result;
        }

        /// <summary>
        /// Copies through the property setters, so each field that really differs raises its own
        /// Changed, and FromDictionary is left as it was. Any other source goes to base.Assign.
        /// </summary>
        public override void Assign(MarshalByRefObject Source)
        {
            if (Source is TCheckConstraint)
            {
                ImportedConstraint = (Source as TCheckConstraint).ImportedConstraint;
                CustomConstraint = (Source as TCheckConstraint).CustomConstraint;
                ErrorMessage = (Source as TCheckConstraint).ErrorMessage;
            }
            else
            {
                base.Assign(Source);
            }
        }

        /// <summary>
        /// Runs the Db unit's class constructor first, so unit-level state is set up before members
        /// here read it.
        /// </summary>
        static TCheckConstraint()
        {
            RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.Units.Db).TypeHandle);
        }

        public TCheckConstraint(TCollection Collection)
			: base(Collection)
        {
        }

        /// <summary>The class reference TCheckConstraints creates its items from.</summary>
        public class CheckConstraintClass : TCollectionItem.ItemClassRef
        {
            public static CheckConstraintClass Instance = new CheckConstraintClass();

            public CheckConstraintClass()
            {
                // Items created from this class reference get TCheckConstraint as their runtime
                // type.
                FInstanceTypeHandle = typeof(TCheckConstraint).TypeHandle;
            }
        }
    }

	/// <summary>
	/// The item class comes from Db.DefaultParamClass at construction. FOwner is only read back
	/// through GetOwner and GetDataSet.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
    public class TParams : TCollection
    {
        internal MarshalByRefObject FOwner;

        [Browsable(false)]
        [IndexerName("Items")]
        public TParam this[int Index]
        {
            get => GetItem(Index);
			set => SetItem(Index, value);
		}

		/// <summary>
		/// This get/set pair forms a property indexed by name, and a name containing ';' addresses
		/// several params at once.
		/// </summary>
		[SpecialName]
		[return: Variant]
		public object get_ParamValues([In] string ParamName)
        {
            object result = GetParamValue(ParamName);
            return result;
        }

        [SpecialName]
        public void set_ParamValues([In] string ParamName, [In][Variant] object Value)
        {
            SetParamValue(ParamName, Value);
        }

        /// <summary>
        /// With a ';' in the name, builds a variant array indexed 0..n-1 in list order, so "A;B"
        /// puts A's value at 0 and B's at 1. The list is non-owning, so Free releases only the list
        /// and not the params.
        /// </summary>
        [return: Variant]
        internal object GetParamValue([In] string ParamName)
        {
            if (Elrevia.Delphi.Units.System.Pos(";", ParamName) != 0)
            {
                TObjectList List = new TObjectList(false);
                try
                {
                    GetParamList(List, ParamName);
                    int[] Bounds = new int[2];
                    Bounds[0] = 0;
                    Bounds[1] = List.Count - 1;
                    object result = Variants.VarArrayCreate(Bounds, 12);
                    for (int i = 0; i <= List.Count - 1; i++)
                    {
                        VariantHelper.set_Items(result, new[] { i }, ((TParam)List.get_Items(i)).Value);
                    }
                    return result;
                }
                finally
                {
                    List.Free();
                }
            }
            object result2 = ParamByName(ParamName).Value;
            return result2;
        }

        /// <summary>
        /// Reads the streamed "Data" property and clears existing params first, so the stream
        /// replaces them rather than appending. Version 2 uses 4-byte param counts, name lengths
        /// and data lengths. Lower versions use a 2-byte count, a 1-byte name length and a 2-byte
        /// data length. Each param holds name bytes, a param-type byte, a data-type byte, data
        /// unless the type is ftUnknown, a null flag byte and a bound flag byte.
        /// </summary>
        internal void ReadBinaryData(TStream Stream)
        {
            byte[] Buffer = null;
            ushort version = 0;
            Clear();
            Stream.ReadBuffer(ref version, 2);
            // Versions above 2 are rejected through DatabaseError before any param is read.
            if (version > 2u)
            {
                Db.DatabaseError(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), "Elrevia.Vcl.DBConsts:SInvalidVersion"), null);
            }
            int ParamCount = 0;
            if (version == 2)
            {
                Stream.ReadBuffer(ref ParamCount, 4);
            }
            else
            {
                Stream.ReadBuffer(ref ParamCount, 2);
            }
            for (int i = 0; i < ParamCount; i++)
            {
                TParam param = Add() as TParam;
                int Size = 0;
                if (version == 2)
                {
                    Stream.ReadBuffer(ref Size, 4);
                }
                else
                {
                    Stream.ReadBuffer(ref Size, 1);
                }
                // The conditional keeps the array length from going negative.
                Buffer = new byte[Size > 0 ? Size : 0];
                Stream.ReadBuffer(Buffer, Size);
                param.Name = Elrevia.Delphi.Units.System.StringOf(Buffer);
                Buffer = new byte[1];
                Stream.ReadBuffer(Buffer, 1);
                // Both type bytes are cast straight into the fields, bypassing the ParamType and
                // DataType setters.
                param.FParamType = (TParamType)Buffer[0];
                Buffer = new byte[1];
                Stream.ReadBuffer(Buffer, 1);
                param.FDataType = (TFieldType)Buffer[0];
                if (param.DataType != TFieldType.ftUnknown)
                {
                    Size = 0;
                    if (version == 2)
                    {
                        Stream.ReadBuffer(ref Size, 4);
                    }
                    else
                    {
                        Stream.ReadBuffer(ref Size, 2);
                    }
                    Buffer = new byte[Size > 0 ? Size : 0];
                    Stream.ReadBuffer(Buffer, Size);
                    TFieldType dataType = param.DataType;
                    // Blob-like types go to SetBlobData with the explicit size: ftBlob, ftGraphic
                    // through ftTypedBinary, ftOraBlob and ftOraClob. Every other type is decoded
                    // by SetData.
                    if (dataType == TFieldType.ftBlob
                        || (dataType >= TFieldType.ftGraphic && dataType <= TFieldType.ftTypedBinary)
                        || dataType == TFieldType.ftOraBlob
                        || dataType == TFieldType.ftOraClob)
                    {
                        param.SetBlobData(Buffer, Size);
                    }
                    else
                    {
                        param.SetData(Buffer);
                    }
                }
                // A fresh one-byte buffer holds the one-byte flags.
                Buffer = new byte[1];
                Stream.ReadBuffer(Buffer, 1);
                // A nonzero null flag overwrites whatever SetData or SetBlobData just stored, so
                // the data bytes are discarded for that param.
                if (Buffer[0] != 0)
                {
                    param.FData = Variants.Null();
                }
                // The same one-byte buffer is reused for the bound flag.
                Stream.ReadBuffer(Buffer, 1);
                param.FBound = Buffer[0] != 0;
            }
        }

        /// <summary>
        /// Mirrors GetParamValue: for "A;B", element 0 of the variant array goes to A and element 1
        /// to B. Value therefore needs an element for each listed name.
        /// </summary>
        internal void SetParamValue([In] string ParamName, [In][Variant] object Value)
        {
            if (Elrevia.Delphi.Units.System.Pos(";", ParamName) != 0)
            {
                TObjectList List = new TObjectList(false);
                try
                {
                    GetParamList(List, ParamName);
                    for (int i = 0; i <= List.Count - 1; i++)
                    {
                        (List.get_Items(i) as TParam).Value = VariantHelper.get_Items(Value, new[] { i });
                    }
                }
                finally
                {
                    List.Free();
                }
            }
            else
            {
                ParamByName(ParamName).Value = Value;
            }
        }

        /// <summary>
        /// The indexer returns ParamRef() of the stored item, whereas FindParam returns the stored
        /// item itself.
        /// </summary>
        internal TParam GetItem(int Index)
        {
            TParam result = base.get_Items(Index) as TParam;
            result = result.ParamRef();
            return result;
        }

        internal void SetItem(int Index, TParam Value)
        {
            base.SetItem(Index, Value);
        }

        /// <summary>
        /// Copying into another TParams is done by the destination's Assign, with this collection
        /// as the source.
        /// </summary>
        protected internal override void AssignTo(MarshalByRefObject Dest)
        {
            if (Dest is TParams)
            {
                (Dest as TParams).Assign((MarshalByRefObject)this);
            }
            else
            {
                base.AssignTo(Dest);
            }
        }

        protected internal override void DefineProperties(TFiler Filer)
        {
            base.DefineProperties(Filer);
            // Registers a reader for "Data" with no writer and hasData false. The binary block is
            // read when present in streamed input but never written out.
            Filer.DefineBinaryProperty("Data", new TStreamProc(ReadBinaryData), (TStreamProc)null, false);
        }

        /// <summary>
        /// Null when there is no owner or the owner isn't a TDataSet. ParamByName passes the result
        /// as error context.
        /// </summary>
        protected internal TDataSet GetDataSet()
        {
            TDataSet result;
            if (FOwner is TDataSet)
            {
                result = FOwner as TDataSet;
            }
            else
            {
                result = null;
            }
            return result;
        }

        protected internal override MarshalByRefObject GetOwner()
        {
            MarshalByRefObject result = FOwner;
            return result;
        }

        /// <summary>
        /// Before the base update, clears FParamRef on the param the indexer returns at every
        /// index.
        /// </summary>
        protected internal override void Update(TCollectionItem Item)
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                this[i].FParamRef = null;
            }
            base.Update(Item);
        }

        protected internal static TParam.ParamClass GetParamClass()
        {
            TParam.ParamClass result = Db.DefaultParamClass;
            return result;
        }

        /// <summary>
        /// Matches by name, case-insensitively. Params in Value with no match here are skipped, and
        /// matched ones take Value's state through TParam.Assign.
        /// </summary>
        public void AssignValues(TParams Value)
        {
            for (int i = 0; i <= Value.Count - 1; i++)
            {
                TParam param = FindParam(Value[i].Name);
                if (param != null)
                {
                    param.Assign(Value[i]);
                }
            }
        }

        public TParams() : base((TCollectionItem.ItemClassRef)GetParamClass())
        {
        }

        public TParams(MarshalByRefObject Owner) : this()
        {
            FOwner = Owner;
        }

        /// <summary>
        /// A param joins or leaves the collection through its Collection property, and RemoveParam
        /// sets it to null.
        /// </summary>
        public void AddParam(TParam Value)
        {
            Value.Collection = this;
        }

        public void RemoveParam(TParam Value)
        {
            Value.Collection = null;
        }

        /// <summary>
        /// After Add, sets the param type, then the name, then the data type.
        /// </summary>
        public TParam CreateParam(TFieldType FldType, [In] string ParamName, TParamType ParamType)
        {
            TParam result = (TParam)Add();
            result.ParamType = ParamType;
            result.Name = ParamName;
            result.DataType = FldType;
            return result;
        }

        /// <summary>
        /// Pos is 1-based, and the loop ends only once ExtractFieldName has advanced it past the
        /// last name. Each name goes through ParamByName, and a name listed twice is added twice.
        /// </summary>
        public void GetParamList(TObjectList List, [In] string ParamNames)
        {
            int Pos = 1;
            while (Pos <= (ParamNames?.Length ?? 0))
            {
                List.Add(ParamByName(Db.ExtractFieldName(ParamNames, ref Pos)));
            }
        }

        /// <summary>
        /// Equal only if the counts match and the params compare equal pairwise by position, so the
        /// same params in a different order are unequal.
        /// </summary>
        public bool IsEqual(TParams Value)
        {
            bool result = Count == Value.Count;
            if (result)
            {
                for (int i = 0; i <= Count - 1; i++)
                {
                    result = this[i].IsEqual(Value[i]);
                    if (!result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Scans with a 1-based cursor, so sb[realPtr - 1] is the current character, and tracks
        /// whether it is inside a literal. With DoCreate, existing params are cleared and a param
        /// is added per occurrence, repeats included. Without it, only the text is rewritten. Null
        /// or empty SQL is returned unchanged.
        /// </summary>
        public string ParseSQL(string SQL, bool DoCreate)
        {
            bool value = true;
            StringBuilder sb = new StringBuilder(SQL);
            int SQLSize = SQL?.Length ?? 0;
            string result = SQL;
            if (DoCreate)
            {
                Clear();
            }
            if (SQLSize != 0)
            {
                int realPtr = 1;
				bool Literal = false;
                bool LiteralEscape = false;
                while (true)
                {
                    char c = sb[realPtr - 1];
                    // Because of realPtr <= SQLSize - 1, a ':' in the last position never starts a
                    // parameter.
                    if (c == ':' && !Literal && realPtr <= SQLSize - 1 && sb[realPtr] != ':')
                    {
                        int startPtr = realPtr;
                        // The name runs until a NameDelimiter character, the end of text or a NUL.
                        // Delimiters inside a literal don't stop it, so a quoted name can contain
                        // them. LiteralEscape marks a literal directly after the colon.
                        while (c != 0 && (realPtr < SQLSize && (Literal || !Db.NameDelimiter(c))))
                        {
                            realPtr++;
                            c = sb[realPtr - 1];
                            if (Db.IsLiteral(c))
                            {
                                Literal ^= value;
                                if (realPtr == startPtr + 1)
                                {
                                    LiteralEscape = true;
                                }
                            }
                        }
                        // At the end of text the loop stops on the last character, and this step
                        // includes it. For "a=:id", startPtr is 3 and the loop stops at 5 on 'd';
                        // if 'd' is no delimiter, realPtr becomes 6 and ToString(3, 2) yields
                        // "id".
                        if (realPtr == SQLSize && !Db.NameDelimiter(c))
                        {
                            realPtr++;
                        }
                        string S;
                        if (LiteralEscape)
                        {
                            S = StripLiterals(sb, startPtr + 1, realPtr);
                            LiteralEscape = false;
                        }
                        else
                        {
                            S = sb.ToString(startPtr, realPtr - startPtr - 1);
                        }
                        if (DoCreate)
                        {
                            (Add() as TParam).Name = S;
                        }
                        // Removes the colon and the name and puts one '?' in their place, so the
                        // text shrinks by realPtr - startPtr - 1. For "a=:id", ":id" is removed,
                        // leaving "a=?", and SQLSize drops from 5 to 3.
                        sb.Remove(startPtr - 1, realPtr - startPtr);
                        sb.Insert(startPtr - 1, '?');
                        SQLSize -= realPtr - startPtr - 1;
                        realPtr = startPtr + 1;
                    }
                    else
                    {
                        // For "::", one colon is removed and the cursor then steps over the other,
                        // so "a::b" becomes "a:b" with no parameter.
                        if (c == ':' && !Literal && realPtr <= SQLSize - 1 && sb[realPtr] == ':')
                        {
                            sb.Remove(realPtr - 1, 1);
                            SQLSize--;
                        }
                        else if (Db.IsLiteral(c))
                        {
                            Literal ^= value;
                        }
                    }
                    realPtr++;
                    // Scanning stops at the end of text or at a NUL character.
                    if (!(c != 0 && realPtr <= SQLSize))
                    {
                        break;
                    }
                }
                result = sb.ToString();
            }
            return result;
        }

        /// <summary>
        /// A missing name is reported through DatabaseErrorFmt, with the owning dataset, if any, as
        /// context.
        /// </summary>
        public TParam ParamByName([In] string Value)
        {
            TParam result = FindParam(Value);
            if (result == null)
            {
                string SBody = Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), "Elrevia.Vcl.DBConsts:SParameterNotFound");
                object[] Args = new object[1];
                Args[0] = Value;
                Db.DatabaseErrorFmt(SBody, Args, GetDataSet());
            }
            return result;
        }

        /// <summary>
        /// Linear case-insensitive search (SameText) that returns the first match or null. It
        /// returns the stored item, not ParamRef().
        /// </summary>
        public TParam FindParam([In] string Value)
        {
        	for (int i = 0; i <= Count - 1; i++)
        	{
        		TParam result = base.get_Items(i) as TParam;
        		if (SysUtils.SameText(result.Name, Value))
        		{
        			return result;
        		}
        	}
			return null;
        }

        /// <summary>
        /// Runs the Db unit's class constructor before the instance constructor reads
        /// Db.DefaultParamClass.
        /// </summary>
        static TParams()
        {
            RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Vcl.Units.Db).TypeHandle);
        }

        /// <summary>
        /// StartPos is the 1-based position after the ':', and EndPos is one past the name's end. A
        /// leading literal character is skipped, then a trailing one is cut. If '"' counts as
        /// literal, `:"ab"` with StartPos 2 and EndPos 6 gives ToString(2, 3) = `ab"`, trimmed to
        /// `ab`.
        /// </summary>
        private static string StripLiterals(StringBuilder SB, int StartPos, int EndPos)
        {
            string result;
            if (Db.IsLiteral(SB[StartPos - 1]))
            {
                result = SB.ToString(StartPos, EndPos - StartPos - 1);
            }
            else
            {
                result = SB.ToString(StartPos - 1, EndPos - StartPos);
            }
            if (Db.IsLiteral(result[(result?.Length ?? 0) - 1]))
            {
                int value = (result?.Length ?? 0) - 1;
                if (result == null)
                {
					result = string.Empty;
                }
                if (value > result.Length)
                {
                    result = result.PadRight(value);
                }
                else
                {
                    result = result.Substring(0, value);
                }
            }
            return result;
        }
    }
}
