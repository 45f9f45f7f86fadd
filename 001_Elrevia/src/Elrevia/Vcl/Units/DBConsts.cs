/*
 * Supplies a fixed set of string lookup keys, each declared as a constant in one sealed class,
 * plus a static setup path. Because the keys are compile-time constants, reading one never touches
 * this class at run time and never runs its static constructor. Only a call to Initialize, the one
 * static method, forces that constructor. It first runs the class constructor of
 * Elrevia.Delphi.Units.System and then calls Initialize, whose body is empty.
 */
namespace Elrevia.Vcl.Units {
    using System.Runtime.CompilerServices;
    using Elrevia.Delphi;
    
    
    /// <summary>
    /// This class holds only compile-time constant lookup keys, plus a static constructor that
    /// triggers the core runtime's setup. Every key has the form "Elrevia.Vcl.DBConsts:" followed
    /// by a name equal to the constant's own identifier; for example, SFieldNotFound maps to
    /// "Elrevia.Vcl.DBConsts:SFieldNotFound". Keep that rule when adding entries so no two keys
    /// collide. Because the values are constants, callers hold their own copies. Renaming or
    /// editing a key string changes nothing in already compiled callers until they are rebuilt, and
    /// a mismatch between an old and a new key would make their lookup miss.
    /// </summary>
    public sealed class DBConsts {
        
        /// <summary>
        /// Each constant carries TResourceKeyStringAttribute, which sits in the field's metadata
        /// where reflection can find it. The attribute does not alter the string, and a compiled
        /// caller receives only the copied value, not the attribute.
        /// </summary>
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidFieldSize = "Elrevia.Vcl.DBConsts:SInvalidFieldSize";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidFieldKind = "Elrevia.Vcl.DBConsts:SInvalidFieldKind";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidFieldRegistration = "Elrevia.Vcl.DBConsts:SInvalidFieldRegistration";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SUnknownFieldType = "Elrevia.Vcl.DBConsts:SUnknownFieldType";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldNameMissing = "Elrevia.Vcl.DBConsts:SFieldNameMissing";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDuplicateFieldName = "Elrevia.Vcl.DBConsts:SDuplicateFieldName";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldNotFound = "Elrevia.Vcl.DBConsts:SFieldNotFound";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldAccessError = "Elrevia.Vcl.DBConsts:SFieldAccessError";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldValueError = "Elrevia.Vcl.DBConsts:SFieldValueError";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldRangeError = "Elrevia.Vcl.DBConsts:SFieldRangeError";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SBcdFieldRangeError = "Elrevia.Vcl.DBConsts:SBcdFieldRangeError";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidIntegerValue = "Elrevia.Vcl.DBConsts:SInvalidIntegerValue";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidBoolValue = "Elrevia.Vcl.DBConsts:SInvalidBoolValue";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidFloatValue = "Elrevia.Vcl.DBConsts:SInvalidFloatValue";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldTypeMismatch = "Elrevia.Vcl.DBConsts:SFieldTypeMismatch";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldSizeMismatch = "Elrevia.Vcl.DBConsts:SFieldSizeMismatch";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidVarByteArray = "Elrevia.Vcl.DBConsts:SInvalidVarByteArray";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldOutOfRange = "Elrevia.Vcl.DBConsts:SFieldOutOfRange";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SCantAdjustPrecision = "Elrevia.Vcl.DBConsts:SCantAdjustPrecision";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldRequired = "Elrevia.Vcl.DBConsts:SFieldRequired";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDataSetMissing = "Elrevia.Vcl.DBConsts:SDataSetMissing";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidCalcType = "Elrevia.Vcl.DBConsts:SInvalidCalcType";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldReadOnly = "Elrevia.Vcl.DBConsts:SFieldReadOnly";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldIndexError = "Elrevia.Vcl.DBConsts:SFieldIndexError";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SNoFieldIndexes = "Elrevia.Vcl.DBConsts:SNoFieldIndexes";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SNotIndexField = "Elrevia.Vcl.DBConsts:SNotIndexField";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SIndexFieldMissing = "Elrevia.Vcl.DBConsts:SIndexFieldMissing";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDuplicateIndexName = "Elrevia.Vcl.DBConsts:SDuplicateIndexName";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SNoIndexForFields = "Elrevia.Vcl.DBConsts:SNoIndexForFields";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SIndexNotFound = "Elrevia.Vcl.DBConsts:SIndexNotFound";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDBDuplicateName = "Elrevia.Vcl.DBConsts:SDBDuplicateName";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SCircularDataLink = "Elrevia.Vcl.DBConsts:SCircularDataLink";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SLookupInfoError = "Elrevia.Vcl.DBConsts:SLookupInfoError";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SNewLookupFieldCaption = "Elrevia.Vcl.DBConsts:SNewLookupFieldCaption";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDataSourceChange = "Elrevia.Vcl.DBConsts:SDataSourceChange";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SNoNestedMasterSource = "Elrevia.Vcl.DBConsts:SNoNestedMasterSource";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDataSetOpen = "Elrevia.Vcl.DBConsts:SDataSetOpen";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SNotEditing = "Elrevia.Vcl.DBConsts:SNotEditing";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDataSetClosed = "Elrevia.Vcl.DBConsts:SDataSetClosed";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDataSetEmpty = "Elrevia.Vcl.DBConsts:SDataSetEmpty";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDataSetReadOnly = "Elrevia.Vcl.DBConsts:SDataSetReadOnly";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SNestedDataSetClass = "Elrevia.Vcl.DBConsts:SNestedDataSetClass";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprTermination = "Elrevia.Vcl.DBConsts:SExprTermination";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprNameError = "Elrevia.Vcl.DBConsts:SExprNameError";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprStringError = "Elrevia.Vcl.DBConsts:SExprStringError";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprInvalidChar = "Elrevia.Vcl.DBConsts:SExprInvalidChar";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprNoLParen = "Elrevia.Vcl.DBConsts:SExprNoLParen";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprNoRParen = "Elrevia.Vcl.DBConsts:SExprNoRParen";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprNoRParenOrComma = "Elrevia.Vcl.DBConsts:SExprNoRParenOrComma";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprExpected = "Elrevia.Vcl.DBConsts:SExprExpected";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprBadField = "Elrevia.Vcl.DBConsts:SExprBadField";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprBadNullTest = "Elrevia.Vcl.DBConsts:SExprBadNullTest";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprRangeError = "Elrevia.Vcl.DBConsts:SExprRangeError";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprNotBoolean = "Elrevia.Vcl.DBConsts:SExprNotBoolean";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprIncorrect = "Elrevia.Vcl.DBConsts:SExprIncorrect";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprNothing = "Elrevia.Vcl.DBConsts:SExprNothing";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprTypeMis = "Elrevia.Vcl.DBConsts:SExprTypeMis";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprBadScope = "Elrevia.Vcl.DBConsts:SExprBadScope";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprNoArith = "Elrevia.Vcl.DBConsts:SExprNoArith";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprNotAgg = "Elrevia.Vcl.DBConsts:SExprNotAgg";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprBadConst = "Elrevia.Vcl.DBConsts:SExprBadConst";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprNoAggFilter = "Elrevia.Vcl.DBConsts:SExprNoAggFilter";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprEmptyInList = "Elrevia.Vcl.DBConsts:SExprEmptyInList";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidKeywordUse = "Elrevia.Vcl.DBConsts:SInvalidKeywordUse";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string STextFalse = "Elrevia.Vcl.DBConsts:STextFalse";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string STextTrue = "Elrevia.Vcl.DBConsts:STextTrue";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SParameterNotFound = "Elrevia.Vcl.DBConsts:SParameterNotFound";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidVersion = "Elrevia.Vcl.DBConsts:SInvalidVersion";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SParamTooBig = "Elrevia.Vcl.DBConsts:SParamTooBig";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SBadFieldType = "Elrevia.Vcl.DBConsts:SBadFieldType";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SAggActive = "Elrevia.Vcl.DBConsts:SAggActive";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SProviderSQLNotSupported = "Elrevia.Vcl.DBConsts:SProviderSQLNotSupported";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SProviderExecuteNotSupported = "Elrevia.Vcl.DBConsts:SProviderExecuteNotSupported";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SExprNoAggOnCalcs = "Elrevia.Vcl.DBConsts:SExprNoAggOnCalcs";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SRecordChanged = "Elrevia.Vcl.DBConsts:SRecordChanged";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDataSetUnidirectional = "Elrevia.Vcl.DBConsts:SDataSetUnidirectional";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDataSetManaged = "Elrevia.Vcl.DBConsts:SDataSetManaged";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SUnassignedVar = "Elrevia.Vcl.DBConsts:SUnassignedVar";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SRecordNotFound = "Elrevia.Vcl.DBConsts:SRecordNotFound";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFileNameBlank = "Elrevia.Vcl.DBConsts:SFileNameBlank";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldNameTooLarge = "Elrevia.Vcl.DBConsts:SFieldNameTooLarge";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SBcdOverflow = "Elrevia.Vcl.DBConsts:SBcdOverflow";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidBcdValue = "Elrevia.Vcl.DBConsts:SInvalidBcdValue";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidFormatType = "Elrevia.Vcl.DBConsts:SInvalidFormatType";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SCouldNotParseTimeStamp = "Elrevia.Vcl.DBConsts:SCouldNotParseTimeStamp";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInvalidSqlTimeStamp = "Elrevia.Vcl.DBConsts:SInvalidSqlTimeStamp";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDeleteRecordQuestion = "Elrevia.Vcl.DBConsts:SDeleteRecordQuestion";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDeleteMultipleRecordsQuestion = "Elrevia.Vcl.DBConsts:SDeleteMultipleRecordsQuestion";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string STooManyColumns = "Elrevia.Vcl.DBConsts:STooManyColumns";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SSkip = "Elrevia.Vcl.DBConsts:SSkip";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SAbort = "Elrevia.Vcl.DBConsts:SAbort";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SMerge = "Elrevia.Vcl.DBConsts:SMerge";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SCorrect = "Elrevia.Vcl.DBConsts:SCorrect";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SCancel = "Elrevia.Vcl.DBConsts:SCancel";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SRefresh = "Elrevia.Vcl.DBConsts:SRefresh";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SModified = "Elrevia.Vcl.DBConsts:SModified";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SInserted = "Elrevia.Vcl.DBConsts:SInserted";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SDeleted = "Elrevia.Vcl.DBConsts:SDeleted";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SCaption = "Elrevia.Vcl.DBConsts:SCaption";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SUnchanged = "Elrevia.Vcl.DBConsts:SUnchanged";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SBinary = "Elrevia.Vcl.DBConsts:SBinary";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SAdt = "Elrevia.Vcl.DBConsts:SAdt";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SArray = "Elrevia.Vcl.DBConsts:SArray";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SFieldName = "Elrevia.Vcl.DBConsts:SFieldName";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SOriginal = "Elrevia.Vcl.DBConsts:SOriginal";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SConflict = "Elrevia.Vcl.DBConsts:SConflict";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SValue = "Elrevia.Vcl.DBConsts:SValue";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SNoData = "Elrevia.Vcl.DBConsts:SNoData";
        
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SNew = "Elrevia.Vcl.DBConsts:SNew";
        
        /// <summary>
        /// Appending a constant here needs no other change in this class, because no list, array or
        /// count of the keys is kept that would have to be updated alongside it.
        /// </summary>
        [Elrevia.Delphi.TResourceKeyStringAttribute()]
        public const string SBufferNotBCD = "Elrevia.Vcl.DBConsts:SBufferNotBCD";
        
        /// <summary>
        /// Runs once per application domain, at the first call to Initialize, because nothing else
        /// in the class can trigger it: constants are copied into callers and there are no static
        /// fields. If it throws, the type is left unusable, and every later call to Initialize
        /// raises TypeInitializationException.
        /// </summary>
        static DBConsts() {
            // While this constructor is running, the runtime already counts DBConsts as being
            // initialized on this thread, so this call returns without running the constructor a
            // second time.
            RuntimeHelpers.RunClassConstructor(typeof(DBConsts).TypeHandle);
            // Forces the static constructor of Elrevia.Delphi.Units.System before Initialize is
            // called, so any setup done there is complete first. If that constructor has already
            // run, this returns at once. An exception thrown there surfaces here as a
            // TypeInitializationException.
            RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Delphi.Units.System).TypeHandle);
            // Called last, after the System type has been set up. The body is empty, so the call
            // changes no state.
            Initialize();
        }
        
        /// <summary>
        /// Public entry point that callers invoke to force the static constructor above. The first
        /// call runs that constructor before this body, and every later call only executes the
        /// empty body, so repeated calls have no further effect.
        /// </summary>
        public static void Initialize() {
        }
    }
}
