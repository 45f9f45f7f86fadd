/*
 * Declares the shared value types of the database layer: plain enums for single choices, with a
 * [Flags] set enum beside many of them that holds a set of those choices in one byte or ushort. In
 * each pair checked here, bit n of the set stands for ordinal n of the element enum named by
 * TSetElementType, so TFieldKinds bit 2 (value 4) is TFieldKind.fkLookup (ordinal 2). TBlobType
 * and TSQLCommandType reuse a slice of another enum's ordinals, with the bounds given by
 * TUInt32Subrange. The delegates and interfaces give the shapes of login callbacks, session
 * password handling and provider support. The remaining internal structs each hold a value or two.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Elrevia.Delphi;
using Elrevia.Vcl;

namespace Elrevia.Vcl
{
	/// <summary>
	/// A set of TFieldKind values, one bit per ordinal: membership of kind k is (set &amp; (1
	/// &lt;&lt; (int)k)) != 0. For example, fkData | fkLookup is 5, and testing fkLookup (ordinal
	/// 2) masks with 4. No member has value 0, so the empty set is plain 0, and Enum.ToString
	/// prints it as "0".
	/// </summary>
	[Serializable]
	[TUnitName("Elrevia.Vcl.Db")]
	[Flags]
	[TSetElementType(typeof(TFieldKind))]
	public enum TFieldKinds : byte
	{
		fkData = 1,
		fkCalculated = 2,
		fkLookup = 4,
		fkInternalCalc = 8,
		fkAggregate = 0x10
	}

	/// <summary>
	/// Ordinals are implicit and start at 0; reordering or inserting members moves every later
	/// ordinal and breaks the bit positions TFieldKinds relies on.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TFieldKind : byte
	{
		fkData,
		fkCalculated,
		fkLookup,
		fkInternalCalc,
		fkAggregate
	}

	/// <summary>
	/// The 52 members take ordinals 0 through 51, so default(TFieldType) is ftUnknown. Ordinals 15
	/// (ftBlob) through 39 (ftWideMemo) must stay where they are because TBlobType repeats them by
	/// number.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TFieldType : byte
	{
		ftUnknown,
		ftString,
		ftSmallint,
		ftInteger,
		ftWord,
		ftBoolean,
		ftFloat,
		ftCurrency,
		ftBCD,
		ftDate,
		ftTime,
		ftDateTime,
		ftBytes,
		ftVarBytes,
		ftAutoInc,
		ftBlob,
		ftMemo,
		ftGraphic,
		ftFmtMemo,
		ftParadoxOle,
		ftDBaseOle,
		ftTypedBinary,
		ftCursor,
		ftFixedChar,
		ftWideString,
		ftLargeint,
		ftADT,
		ftArray,
		ftReference,
		ftDataSet,
		ftOraBlob,
		ftOraClob,
		ftVariant,
		ftInterface,
		ftIDispatch,
		ftGuid,
		ftTimeStamp,
		ftFMTBcd,
		ftFixedWideChar,
		ftWideMemo,
		ftOraTimeStamp,
		ftOraInterval,
		ftLongWord,
		ftShortint,
		ftByte,
		ftExtended,
		ftConnection,
		ftParams,
		ftStream,
		ftTimeStampOffset,
		ftObject,
		ftSingle
	}


	/// <summary>
	/// Bit n is TUpdateStatus ordinal n: usUnmodified 0 gives 1, and usDeleted 3 gives 8. A record
	/// that is both modified and inserted would be 2 | 4 = 6.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
	[Serializable]
	[Flags]
	[TSetElementType(typeof(TUpdateStatus))]
	public enum TUpdateStatusSet : byte
	{
		usUnmodified = 1,
		usModified = 2,
		usInserted = 4,
		usDeleted = 8
	}



	[Serializable]
	[TUnitName("Elrevia.Vcl.Db")]
	[Flags]
	[TSetElementType(typeof(TFilterOption))]
	public enum TFilterOptions : byte
	{
		foCaseInsensitive = 1,
		foNoPartialCompare = 2
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TParamType : byte
	{
		ptUnknown,
		ptInput,
		ptOutput,
		ptInputOutput,
		ptResult
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TGroupPosInd : byte
	{
		gbFirst,
		gbMiddle,
		gbLast
	}

	[Serializable]
	[TSetElementType(typeof(TGroupPosInd))]
	[Flags]
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TGroupPosInds : byte
	{
		gbFirst = 1,
		gbMiddle = 2,
		gbLast = 4
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TBookmarkFlag : byte
	{
		bfCurrent,
		bfBOF,
		bfEOF,
		bfInserted
	}



	[TUnitName("Elrevia.Vcl.Db")]
	[TSetElementType(typeof(TFieldAttribute))]
	[Flags]
	[Serializable]
	public enum TFieldAttributes : byte
	{
		faHiddenCol = 1,
		faReadonly = 2,
		faRequired = 4,
		faLink = 8,
		faUnNamed = 0x10,
		faFixed = 0x20
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TFieldAttribute : byte
	{
		faHiddenCol,
		faReadonly,
		faRequired,
		faLink,
		faUnNamed,
		faFixed
	}

	/// <summary>
	/// The element type of TResyncMode: rmExact (0) maps to bit value 1 and rmCenter (1) maps to
	/// bit value 2.
	/// </summary>
	public enum ResyncPosition : byte
	{
		rmExact,
		rmCenter
	}



	[Serializable]
	[Flags]
	[TSetElementType(typeof(TProviderFlag))]
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TProviderFlags : byte
	{
		pfInUpdate = 1,
		pfInWhere = 2,
		pfInKey = 4,
		pfHidden = 8
	}



	[TUnitName("Elrevia.Vcl.Db")]
	public enum TProviderFlag : byte
	{
		pfInUpdate,
		pfInWhere,
		pfInKey,
		pfHidden
	}

	[Serializable]
	[TSetElementType(typeof(TFieldType))]
	[Flags]
	public enum FieldTypeFlags : byte
	{
		ftWideString = 1,
		ftLargeint = 2,
		ftADT = 4,
		ftArray = 8,
		ftReference = 0x10,
		ftDataSet = 0x20,
		ftOraBlob = 0x40,
		ftOraClob = 0x80
	}

	/// <summary>
	/// Backed by ushort because sixteen bits are needed. The bits cover TSQLToken ordinals 0
	/// (stUnknown) through 15 (stPredicate), so stPredicate is 1 &lt;&lt; 15 = 0x8000. A token from
	/// stValue onward has no bit in this set.
	/// </summary>
	[Serializable]
	[Flags]
	[TSetElementType(typeof(TSQLToken))]
	public enum SQLTokenFlags : ushort
	{
		stUnknown = 1,
		stTableName = 2,
		stFieldName = 4,
		stAscending = 8,
		stDescending = 0x10,
		stSelect = 0x20,
		stFrom = 0x40,
		stWhere = 0x80,
		stGroupBy = 0x100,
		stHaving = 0x200,
		stUnion = 0x400,
		stPlan = 0x800,
		stOrderBy = 0x1000,
		stForUpdate = 0x2000,
		stEnd = 0x4000,
		stPredicate = 0x8000
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TFilterOption : byte
	{
		foCaseInsensitive,
		foNoPartialCompare
	}


	/// <summary>
	/// The user name and password are passed by ref, so a handler can replace the caller's values
	/// before it returns its bool result.
	/// </summary>
	public delegate bool DatabaseLoginDelegate(string ADatabaseName, ref string AUserName, ref string APassword);

	/// <summary>
	/// The Guid attribute from InteropServices gives the interface a fixed identity when it is
	/// exposed through COM interop.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
	[Guid("FAA0DF76-EC6A-48AA-9754-2D36DF815C0D")]
	public interface IDBApplication
	{
		void ProcessMessages();
	}

	public delegate bool CredentialsDelegate(ref string AUserName, ref string APassword);

	public delegate bool LoginWithReadOnlyDelegate(string ADatabaseName, ref string AUserName, ref string APassword, bool NameReadOnly);


	public delegate bool SessionValidator(IDBSession ASession);


	[TUnitName("Elrevia.Vcl.Db")]
	[Guid("CC2448FB-B672-4BA2-93F7-77CBEDA815FE")]
	public interface IDBSession
	{
		/// <summary>
		/// [In] only sets the marshaling direction for interop callers; managed callers see an
		/// ordinary string parameter.
		/// </summary>
		void AddPassword([In] string APassword);

		void RemovePassword([In] string APassword);

		void RemoveAllPasswords();
	}
}
namespace Elrevia.Vcl
{
	/// <summary>
	/// LayoutKind.Auto lets the runtime order the fields as it chooses, so this struct cannot be
	/// passed to unmanaged code by layout.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	internal struct StringResult
	{
		public string Result;
	}

	/// <summary>
	/// Each member keeps the same number as the TFieldType member of the same name, from 15 to 39.
	/// A cast in either direction within that range keeps the name: TBlobType.ftMemo is 16, and so
	/// is TFieldType.ftMemo. Values outside 15 to 39 are not members here.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
	[TSubrange]
	[TUInt32Subrange(15u, 39u, typeof(TFieldType))]
	public enum TBlobType : byte
	{
		ftBlob = 15,
		ftMemo,
		ftGraphic,
		ftFmtMemo,
		ftParadoxOle,
		ftDBaseOle,
		ftTypedBinary,
		ftCursor,
		ftFixedChar,
		ftWideString,
		ftLargeint,
		ftADT,
		ftArray,
		ftReference,
		ftDataSet,
		ftOraBlob,
		ftOraClob,
		ftVariant,
		ftInterface,
		ftIDispatch,
		ftGuid,
		ftTimeStamp,
		ftFMTBcd,
		ftFixedWideChar,
		ftWideMemo
	}

	/// <summary>
	/// Mirrors TPSCommandType ordinals 1 to 4 (ctQuery to ctServerMethod), so a cast keeps the
	/// name. ctUnknown (0) and the values from ctSelect upward have no member here, and
	/// default(TSQLCommandType) is the unnamed value 0.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
	[TSubrange]
	[TUInt32Subrange(1u, 4u, typeof(TPSCommandType))]
	public enum TSQLCommandType : byte
	{
		ctQuery = 1,
		ctTable,
		ctStoredProc,
		ctServerMethod
	}

	[StructLayout(LayoutKind.Auto)]
	internal struct FilerHolder
	{
		public TFiler Filer;
	}

	[StructLayout(LayoutKind.Auto)]
	internal struct FilerContext
	{
		public TFiler Filer;
	}

	[StructLayout(LayoutKind.Auto)]
	internal struct BindingHolder
	{
		public bool Binding;
	}

	[StructLayout(LayoutKind.Auto)]
	internal struct EventInfo
	{
		public object Info;

		public TDataEvent Event;
	}

	[StructLayout(LayoutKind.Auto)]
	internal struct NameValuePair
	{
		public string OldName;

		public string Value;
	}

	public enum UpdateRecordType : byte
	{
		rtModified,
		rtInserted,
		rtDeleted,
		rtUnmodified
	}

	[Serializable]
	[TSetElementType(typeof(UpdateRecordType))]
	[TUnitName("Elrevia.Vcl.Db")]
	[Flags]
	public enum TUpdateRecordTypes : byte
	{
		rtModified = 1,
		rtInserted = 2,
		rtDeleted = 4,
		rtUnmodified = 8
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TUpdateStatus : byte
	{
		usUnmodified,
		usModified,
		usInserted,
		usDeleted
	}

	[Guid("E4F74DF0-E318-4597-BEE3-9C391D0996A6")]
	[TUnitName("Elrevia.Vcl.Db")]
	public interface IParamObject
	{
		TFieldType GetDataType();

		/// <summary>
		/// DefaultParameterValue records true as the default for ReleaseOwnership in the metadata.
		/// </summary>
		object GetInstance([DefaultParameterValue(true)] bool ReleaseOwnership);
	}

	[Guid("7E69E6E7-E1DA-4DCC-8ED1-D91A7BC3E5CB")]
	[TUnitName("Elrevia.Vcl.Db")]
	public interface IParamStreamObject : IParamObject
	{
		TStream GetStream();

		byte[] GetBytes();

		void SetKnownSize(int KnownSize);
	}

	[TUnitName("Elrevia.Vcl.Db")]
	[Guid("7AF8F684-0660-47B5-A1B3-E168D2ACB908")]
	public interface IProviderSupport
	{
		void PSEndTransaction(bool Commit);

		void PSExecute();

		/// <summary>
		/// ResultSet is passed by ref so the implementation can assign an object back to the
		/// caller, separate from the int it returns.
		/// </summary>
		int PSExecuteStatement([In] string ASQL, TParams AParams, ref object ResultSet);

		void PSGetAttributes(TList List);

		string PSGetCommandText();

		TPSCommandType PSGetCommandType();

		TIndexDef PSGetDefaultOrder();

		string PSGetKeyFields();

		TParams PSGetParams();

		string PSGetQuoteChar();

		string PSGetTableName();

		EUpdateError PSGetUpdateException(Exception E, EUpdateError Prev);

		bool PSInTransaction();

		bool PSIsSQLBased();

		bool PSIsSQLSupported();

		void PSReset();

		void PSSetParams(TParams AParams);

		void PSSetCommandText([In] string CommandText);

		void PSStartTransaction();
	}

	/// <summary>
	/// rmCenter has no initializer and follows rmExact = 1, so it is 2; both together are 3.
	/// </summary>
	[Serializable]
	[TSetElementType(typeof(ResyncPosition))]
	[Flags]
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TResyncMode : byte
	{
		rmExact = 1,
		rmCenter
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TLocateOption : byte
	{
		loCaseInsensitive,
		loPartialKey
	}

	/// <summary>
	/// loPartialKey is implicitly 2, bit 1, which matches TLocateOption ordinal 1. Case-insensitive
	/// partial matching is 1 | 2 = 3.
	/// </summary>
	[TSetElementType(typeof(TLocateOption))]
	[TUnitName("Elrevia.Vcl.Db")]
	[Flags]
	[Serializable]
	public enum TLocateOptions : byte
	{
		loCaseInsensitive = 1,
		loPartialKey
	}

	/// <summary>
	/// dsInactive is 0, so a zero-initialized field or default(TDataSetState) reads as inactive.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TDataSetState : byte
	{
		dsInactive,
		dsBrowse,
		dsEdit,
		dsInsert,
		dsSetKey,
		dsCalcFields,
		dsFilter,
		dsNewValue,
		dsOldValue,
		dsCurValue,
		dsBlockRead,
		dsInternalCalc,
		dsOpening
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TGetMode : byte
	{
		gmCurrent,
		gmNext,
		gmPrior
	}

	/// <summary>
	/// grOK is 0, so a default or zero-initialized TGetResult reads as success rather than an
	/// error.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TGetResult : byte
	{
		grOK,
		grBOF,
		grEOF,
		grError
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TUpdateMode : byte
	{
		upWhereAll,
		upWhereChanged,
		upWhereKeyOnly
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TUpdateKind : byte
	{
		ukModify,
		ukInsert,
		ukDelete
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TDataAction : byte
	{
		daFail,
		daAbort,
		daRetry
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TBlobStreamMode : byte
	{
		bmRead,
		bmWrite,
		bmReadWrite
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TAutoRefreshFlag : byte
	{
		arNone,
		arAutoInc,
		arDefault
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TPSCommandType : byte
	{
		ctUnknown,
		ctQuery,
		ctTable,
		ctStoredProc,
		ctServerMethod,
		ctSelect,
		ctInsert,
		ctUpdate,
		ctDelete,
		ctDDL
	}

	[TUnitName("Elrevia.Vcl.Db")]
	[Flags]
	[TSetElementType(typeof(TParamType))]
	[Serializable]
	public enum TParamTypes : byte
	{
		ptUnknown = 1,
		ptInput = 2,
		ptOutput = 4,
		ptInputOutput = 8,
		ptResult = 0x10
	}

	/// <summary>
	/// uaFail is 0, so an action that is never assigned stays at failure, as does TDataAction's
	/// daFail.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TUpdateAction : byte
	{
		uaFail,
		uaAbort,
		uaSkip,
		uaRetry,
		uaApplied
	}

	[Serializable]
	[Flags]
	[TSetElementType(typeof(TIndexOption))]
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TIndexOptions : byte
	{
		ixPrimary = 1,
		ixUnique = 2,
		ixDescending = 4,
		ixCaseInsensitive = 8,
		ixExpression = 0x10,
		ixNonMaintained = 0x20
	}

	[TUnitName("Elrevia.Vcl.Db")]
	public enum TIndexOption : byte
	{
		ixPrimary,
		ixUnique,
		ixDescending,
		ixCaseInsensitive,
		ixExpression,
		ixNonMaintained
	}

	[TUnitName("Elrevia.Vcl.FMTBcd")]
	public enum TFormatSection : byte
	{
		sectionPositive,
		sectionNegative,
		sectionZero
	}

	/// <summary>
	/// Unlike the login delegates above, Username and Password are passed by value, so a handler
	/// cannot change the caller's strings.
	/// </summary>
	[TUnitName("Elrevia.Vcl.DBCommonTypes")]
	public delegate void TLoginEvent(object Sender, string Username, string Password);
}
namespace Elrevia.Vcl
{
	[TUnitName("Elrevia.Vcl.DBCommon")]
	public enum IDENTIFIEROption : byte
	{
		idKeepQuotes,
		idMixCase,
		idMakeLowerCase,
		idMakeUpperCase
	}

	[TUnitName("Elrevia.Vcl.DBCommon")]
	public enum NODEClass : byte
	{
		nodeNULL,
		nodeUNARY,
		nodeBINARY,
		nodeCOMPARE,
		nodeFIELD,
		nodeCONST,
		nodeTUPLE,
		nodeCONTINUE,
		nodeUDF,
		nodeLIST,
		nodeFUNC,
		nodeLISTELEM
	}

	[TUnitName("Elrevia.Vcl.DBCommon")]
	public enum TExprNodeKind : byte
	{
		enField,
		enConst,
		enOperator,
		enFunc
	}

	[TUnitName("Elrevia.Vcl.DBCommon")]
	public enum TExprScopeKind : byte
	{
		skField,
		skAgg,
		skConst
	}

	[TUnitName("Elrevia.Vcl.DBCommon")]
	public enum TExprToken : byte
	{
		etEnd,
		etSymbol,
		etName,
		etLiteral,
		etLParen,
		etRParen,
		etEQ,
		etNE,
		etGE,
		etLE,
		etGT,
		etLT,
		etADD,
		etSUB,
		etMUL,
		etDIV,
		etComma,
		etLIKE,
		etISNULL,
		etISNOTNULL,
		etIN,
		/// <summary>
		/// etEOF is an alias of etEnd with the same value 0: the two compare equal, and formatting
		/// the value gives one of the two names.
		/// </summary>
		etEOF = etEnd
	}

	[TUnitName("Elrevia.Vcl.DBCommonTypes")]
	public enum CBRType : uint
	{
		cbrUSEDEF,
		cbrCONTINUE,
		cbrABORT,
		cbrCHKINPUT,
		cbrYES,
		cbrNO,
		cbrPARTIALASSIST,
		cbrSKIP,
		cbrRETRY
	}

	[TUnitName("Elrevia.Vcl.DBCommonTypes")]
	public enum CBType : uint
	{
		cbGENERAL,
		cbRESERVED1,
		cbRESERVED2,
		cbINPUTREQ,
		cbRESERVED4,
		cbRESERVED5,
		cbBATCHRESULT,
		cbRESERVED7,
		cbRESTRUCTURE,
		cbRESERVED9,
		cbRESERVED10,
		cbRESERVED11,
		cbRESERVED12,
		cbRESERVED13,
		cbRESERVED14,
		cbRESERVED15,
		cbRESERVED16,
		cbRESERVED17,
		cbTABLECHANGED,
		cbRESERVED19,
		cbCANCELQRY,
		cbSERVERCALL,
		cbRESERVED22,
		cbGENPROGRESS,
		cbDBASELOGIN,
		cbDELAYEDUPD,
		cbFIELDRECALC,
		cbTRACE,
		cbDBLOGIN,
		cbDETACHNOTIFY,
		/// <summary>
		/// Its value, 30, is the number of members before it.
		/// </summary>
		cbNBROFCBS
	}

	[TUnitName("Elrevia.Vcl.DBCommonTypes")]
	public enum FLDRights : uint
	{
		fldrREADWRITE,
		fldrREADONLY,
		fldrNONE,
		fldrUNKNOWN
	}

	[TUnitName("Elrevia.Vcl.DBCommonTypes")]
	public enum FLDVchk : uint
	{
		fldvNOCHECKS,
		fldvHASCHECKS,
		fldvUNKNOWN
	}

	[TUnitName("Elrevia.Vcl.DBCommonTypes")]
	public enum TKeyIndex : uint
	{
		kiLookup,
		kiRangeStart,
		kiRangeEnd,
		kiCurRangeStart,
		kiCurRangeEnd,
		kiSave
	}

	[StructLayout(LayoutKind.Auto)]
	internal struct ScanState
	{
		public int Current;

		public int Len;

		public string Origin;
	}

	[StructLayout(LayoutKind.Auto)]
	internal struct LengthSpan
	{
		public int Start;

		public int Len;
	}

	[TUnitName("Elrevia.Vcl.DBCommon")]
	public enum TCANOperator : byte
	{
		coNOTDEFINED,
		coISBLANK,
		coNOTBLANK,
		coEQ,
		coNE,
		coGT,
		coLT,
		coGE,
		coLE,
		coNOT,
		coAND,
		coOR,
		coTUPLE2,
		coFIELD2,
		coCONST2,
		coMINUS,
		coADD,
		coSUB,
		coMUL,
		coDIV,
		coMOD,
		coREM,
		coSUM,
		coCOUNT,
		coMIN,
		coMAX,
		coAVG,
		coCONT,
		coUDF2,
		coCONTINUE2,
		coLIKE,
		coIN,
		coLIST2,
		coUPPER,
		coLOWER,
		coFUNC2,
		coLISTELEM2,
		coASSIGN
	}

	[TUnitName("Elrevia.Vcl.DBCommon")]
	[Serializable]
	[TSetElementType(typeof(TParserOption))]
	[Flags]
	public enum TParserOptions : byte
	{
		poExtSyntax = 1,
		poAggregate = 2,
		poDefaultExpr = 4,
		poUseOrigNames = 8,
		poFieldNameGiven = 0x10,
		poFieldDepend = 0x20,
		poAssign = 0x40
	}

	[TUnitName("Elrevia.Vcl.DBCommon")]
	public enum TParserOption : byte
	{
		poExtSyntax,
		poAggregate,
		poDefaultExpr,
		poUseOrigNames,
		poFieldNameGiven,
		poFieldDepend
	}

	/// <summary>
	/// The 26 members take ordinals 0 through 25; only the first sixteen have a bit in
	/// SQLTokenFlags.
	/// </summary>
	[TUnitName("Elrevia.Vcl.DBCommon")]
	public enum TSQLToken : byte
	{
		stUnknown,
		stTableName,
		stFieldName,
		stAscending,
		stDescending,
		stSelect,
		stFrom,
		stWhere,
		stGroupBy,
		stHaving,
		stUnion,
		stPlan,
		stOrderBy,
		stForUpdate,
		stEnd,
		stPredicate,
		stValue,
		stIsNull,
		stIsNotNull,
		stLike,
		stAnd,
		stOr,
		stNumber,
		stAllFields,
		stComment,
		stDistinct
	}
}
namespace Elrevia.Vcl
{
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TDBScreenCursor : byte
	{
		dcrDefault,
		dcrHourGlass,
		dcrSQLWait,
		dcrOther
	}

	public delegate void RecordIndexHandler(int CurIndex);

	[TUnitName("Elrevia.Vcl.Db")]
	public delegate void TConnectChangeEvent(object Sender, bool Connecting);

	[TUnitName("Elrevia.Vcl.Db")]
	public delegate void TDefUpdateMethod();

	[TUnitName("Elrevia.Vcl.Db")]
	public delegate void TDataOperation();

	/// <summary>
	/// The 15 events take ordinals 0 through 14; deFieldChange is 0 and is therefore the default
	/// value.
	/// </summary>
	[TUnitName("Elrevia.Vcl.Db")]
	public enum TDataEvent : byte
	{
		deFieldChange,
		deRecordChange,
		deDataSetChange,
		deDataSetScroll,
		deLayoutChange,
		deUpdateRecord,
		deUpdateState,
		deCheckBrowseMode,
		dePropertyChange,
		deFieldListChange,
		deFocusControl,
		deParentScroll,
		deConnectChange,
		deReconcileError,
		deDisabledStateChange
	}
}
