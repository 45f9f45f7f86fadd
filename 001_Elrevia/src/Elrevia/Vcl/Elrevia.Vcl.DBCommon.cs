/*
 * Compiles a text filter, aggregate or assignment expression over a dataset's fields into a filter
 * buffer. The constructor creates a TFilterExpr node factory and, when text is given, calls
 * SetExprParams. SetExprParams loads the first token and runs a recursive-descent chain from
 * ParseExpr down to ParseExpr7, one method per precedence level from OR down to single terms.
 * Every level shares the cursor state FText, FSourcePtr, FTokenPtr, FToken and FTokenString, and
 * each expects FToken to already hold the next unconsumed token on entry. While nodes are built,
 * TypeCheckArithOp, GetFuncResultInfo and the comparison code settle data types, and GetScopeKind
 * passes upward whether a subtree is constant, per-record or aggregate; SetExprParams then checks
 * the root against the options and stores the buffer that FilterData and DataSize expose.
 */
using Elrevia.Delphi;
using Elrevia.Delphi.Units;
using Elrevia.Vcl.Units;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Elrevia.Vcl
{
    [TUnitName("Elrevia.Vcl.DBCommon")]
    public partial class TExprParser : IDisposable
    {
        #region Fields
        /// <summary>
        /// Captured from SysUtils.DecimalSeparator when the parser is created, so this instance
        /// keeps the value it saw then.
        /// </summary>
        internal string FDecimalSeparator;
        /// <summary>
        /// Node factory for the expression tree; replaced on every SetExprParams call and freed in
        /// Dispose.
        /// </summary>
        internal TFilterExpr FFilter;
        /// <summary>
        /// Always a 52-byte buffer; the constructor fills it from the caller's map, or leaves it at
        /// its default bytes when no map is given, and SetExprParams passes it to each new
        /// TFilterExpr.
        /// </summary>
        internal byte[] FFieldMap;
        internal string FText;
        /// <summary>
        /// 1-based index of the first character after the current token; NextTokenIsLParen starts
        /// its look-ahead here.
        /// </summary>
        internal int FSourcePtr;
        /// <summary>
        /// 1-based start of the current token; TokenName quotes the text between this and
        /// FSourcePtr.
        /// </summary>
        internal int FTokenPtr;
        /// <summary>
        /// Text of the current token; symbols are compared with keywords here and become field or
        /// function names.
        /// </summary>
        internal string FTokenString;
        /// <summary>
        /// Localized words for true and false, read from DBConsts resources; a symbol matching one
        /// of them becomes the constant 1 or 0 in ParseExpr7.
        /// </summary>
        internal string FStrTrue;
        internal string FStrFalse;
        /// <summary>
        /// Current look-ahead token; every Parse method decides on it and leaves it on the first
        /// token it has not consumed.
        /// </summary>
        internal TExprToken FToken;
        internal TExprToken FPrevToken;
        /// <summary>
        /// Output of GetFilterData for the last completed parse; null until SetExprParams has run.
        /// </summary>
        internal byte[] FFilterData;
        /// <summary>
        /// Tells ParseExpr7 whether the current literal was numeric, which chooses ftFloat over
        /// ftString for the constant.
        /// </summary>
        internal bool FNumericLit;
        internal int FDataSize;
        /// <summary>
        /// Options from the last SetExprParams call; poExtSyntax enables arithmetic and function
        /// calls, while poAggregate and poAssign change what the root node must be.
        /// </summary>
        internal TParserOptions FParserOptions;
        internal string FFieldName;
        internal TBits FDependentFields;
        /// <summary>
        /// Set once Dispose has run, so a second call does not free FFilter again.
        /// </summary>
        protected internal bool Disposed_;
        #endregion
        #region PrivateMethods
        /// <summary>
        /// RunClassConstructor forces DBCommon's type initializer to run before any parser is used,
        /// so its static members read here, such as LogicalOperators and ArithOperators, are ready
        /// on first use.
        /// </summary>
        static TExprParser()
        {
            RuntimeHelpers.RunClassConstructor(typeof(DBCommon).TypeHandle);
        }
        /// <summary>
        /// Looks ahead without moving the cursor. Starting at FSourcePtr, it skips characters with
        /// codes 1 through 32 and reports whether the first other character is '('. A NUL character
        /// ends the skip and gives false, and so does running past the end of FText. Indices are
        /// 1-based, hence FText[p - 1]. ParseExpr7 uses this to tell a call such as "upper (Name)"
        /// from a field that happens to be named UPPER.
        /// </summary>
        internal bool NextTokenIsLParen()
        {
            int p = default;
            p = FSourcePtr;
            while ((p <= (FText?.Length ?? 0)) && (((FText[p - 1] != 0) && (((uint)FText[p - 1]) <= 32))))
                p = p + 1;
            return (p <= (FText?.Length ?? 0)) && FText[p - 1] == '(';
        }
        /// <summary>
        /// Lowest precedence: AND-terms joined by OR form a left-leaning chain, so "a OR b OR c"
        /// becomes OR(OR(a, b), c). The keyword match ignores case through TokenSymbolIs. ParseExpr
        /// is also the entry point for parenthesized subexpressions, function arguments and IN list
        /// items.
        /// </summary>
        internal TExprNode ParseExpr()
        {
            TExprNode Result = default;
            TExprNode Node = default;
            Result = ParseExpr2();
            while (TokenSymbolIs("OR"))
            {
                // The OR keyword is consumed before the right operand is parsed, so ParseExpr2
                // starts on that operand's first token.
                NextToken();
                Node = FFilter.NewNode(TExprNodeKind.enOperator, TCANOperator.coOR, Elrevia.Vcl.Units.Variants.Unassigned(), Result, ParseExpr2());
                GetScopeKind(Node, Node.FLeft, Node.FRight);
                // An OR node is boolean whatever its operands are; scope was taken from both
                // operands just before.
                Node.FDataType = TFieldType.ftBoolean;
                Result = Node;
            }
            return Result;
        }

        /// <summary>
        /// Same loop one level tighter: AND binds more strongly than OR, so "a OR b AND c" parses
        /// as OR(a, AND(b, c)).
        /// </summary>
        internal TExprNode ParseExpr2()
        {
            TExprNode Result = default;
            TExprNode Node = default;
            Result = ParseExpr3();
            while (TokenSymbolIs("AND"))
            {
                NextToken();
                Node = FFilter.NewNode(TExprNodeKind.enOperator, TCANOperator.coAND, Elrevia.Vcl.Units.Variants.Unassigned(), Result, ParseExpr3());
                GetScopeKind(Node, Node.FLeft, Node.FRight);
                Node.FDataType = TFieldType.ftBoolean;
                Result = Node;
            }
            return Result;
        }

        /// <summary>
        /// Recognizes one optional leading NOT. A second NOT right after it is not taken as a
        /// keyword here; it reaches ParseExpr7 as an ordinary symbol.
        /// </summary>
        internal TExprNode ParseExpr3()
        {
            TExprNode Node = default;
            if (TokenSymbolIs("NOT"))
            {
                NextToken();
                Node = FFilter.NewNode(TExprNodeKind.enOperator, TCANOperator.coNOT, Elrevia.Vcl.Units.Variants.Unassigned(), ParseExpr4(), null);
                Node.FDataType = TFieldType.ftBoolean;
            }
            else
                Node = ParseExpr4();
            // For a NOT node this copies the operand's scope, because the right child is null. For
            // any other node it recomputes the scope from that node's own children, and a leaf
            // with no children keeps its scope unchanged.
            GetScopeKind(Node, Node.FLeft, Node.FRight);
            return Node;
        }

        /// <summary>
        /// Comparison level: parses one additive expression and, if a comparison, LIKE, IS NULL, IS
        /// NOT NULL or IN token follows, builds a single boolean node. There is no loop, so "a = b
        /// = c" stops after "a = b". From here on the tested value is kept in Right and the other
        /// operand in Result, and Left ends up holding the new operator node.
        /// </summary>
        internal TExprNode ParseExpr4()
        {
            TExprNode Result = default;
            TExprNode Left = default;
            TExprNode Right = default;
            TCANOperator AOperator = default;
            Left = ParseExpr5();
            if ((FToken == TExprToken.etEQ) || (FToken == TExprToken.etNE) || (FToken == TExprToken.etGE) ||
                (FToken == TExprToken.etLE) || (FToken == TExprToken.etGT) || (FToken == TExprToken.etLT) ||
                (FToken == TExprToken.etLIKE) || (FToken == TExprToken.etISNULL) || (FToken == TExprToken.etISNOTNULL) || (FToken == TExprToken.etIN))
            {
                switch (FToken)
                {
                    case TExprToken.etEQ:
                    case TExprToken.etNE:
                    case TExprToken.etGE:
                    case TExprToken.etLE:
                    case TExprToken.etGT:
                    case TExprToken.etLT:
                        // The six comparison tokens are mapped through DBCommon.LogicalOperators
                        // by FToken's offset from etEQ.
                        AOperator = DBCommon.LogicalOperators[(int)FToken - (int)TExprToken.etEQ];
                        break;
                    case TExprToken.etLIKE:
                        {
                            AOperator = TCANOperator.coLIKE;
                            break;
                        }
                    case TExprToken.etISNULL:
                        {
                            AOperator = TCANOperator.coISBLANK;
                            break;
                        }
                    case TExprToken.etISNOTNULL:
                        {
                            AOperator = TCANOperator.coNOTBLANK;
                            break;
                        }
                    case TExprToken.etIN:
                        {
                            AOperator = TCANOperator.coIN;
                            break;
                        }

                    default:
                        AOperator = TCANOperator.coNOTDEFINED;
                        break;
                }
                // Consumes the operator token before any right operand is read.
                NextToken();
                Right = Left;
                // IN requires "(", then one or more comma-separated items, then ")".
                if (((int)AOperator) == ((int)TCANOperator.coIN))
                {
                    if (FToken != TExprToken.etLParen)
                    {
                        Vcl.Units.Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNoLParen"), new object[] { TokenName() }, null);
                    }
                    NextToken();
                    // The IN node's only child is the tested value; the list items are stored in
                    // FArgs instead.
                    Left = FFilter.NewNode(TExprNodeKind.enOperator, TCANOperator.coIN, Elrevia.Vcl.Units.Variants.Unassigned(), Right, null);
                    Left.FDataType = TFieldType.ftBoolean;
                    if (FToken != TExprToken.etRParen)
                    {
                        Left.FArgs = new Elrevia.Vcl.TList();
                        while (true)
                        {
                            Result = ParseExpr();
                            // When the tested value is a date or time type, each list item takes
                            // that same type, so a string item is compared as that temporal value.
                            if (DBCommon.IsTemporal(Right.FDataType))
                            {
                                Result.FDataType = Right.FDataType;
                            }
                            Left.FArgs.Add(Result);
                            // Each item must be followed by ',' or ')'. The loop also stops at
                            // etEOF, after which the check below raises SExprNoRParen.
                            if ((FToken != TExprToken.etComma) && (FToken != TExprToken.etRParen))
                            {
                                Vcl.Units.Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNoRParenOrComma"), new object[] { TokenName() }, null);
                            }
                            if (FToken == TExprToken.etComma)
                                NextToken();
                            if ((FToken == TExprToken.etRParen) || (((int)FToken) == ((int)TExprToken.etEOF)))
                                break;
                        }
                        if (FToken != TExprToken.etRParen)
                        {
                            Vcl.Units.Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNoRParen"), new object[] { TokenName() }, null);
                        }
                        NextToken();
                    }
                    else
                    {
                        // Empty parentheses after IN raise SExprEmptyInList.
                        Vcl.Units.Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprEmptyInList"), null);
                    }
                }
                else
                {
                    // IS NULL and IS NOT NULL take no right operand, so their node gets a null
                    // right child.
                    if ((AOperator != TCANOperator.coISBLANK) && (AOperator != TCANOperator.coNOTBLANK))
                        Result = ParseExpr5();
                    else
                        Result = null;
                    Left = FFilter.NewNode(TExprNodeKind.enOperator, AOperator, Elrevia.Vcl.Units.Variants.Unassigned(), Right, Result);
                    if (Result != null)
                    {
                        // A constant compared with a field takes the field's type and size, in
                        // either order, so "Price > 10" and "10 < Price" type the literal the same
                        // way.
                        if ((((int)Right.FKind) == ((int)TExprNodeKind.enField)) && (((int)Result.FKind) == ((int)TExprNodeKind.enConst)))
                        {
                            Result.FDataType = Right.FDataType;
                            Result.FDataSize = Right.FDataSize;
                        }
                        else
                            if ((((int)Result.FKind) == ((int)TExprNodeKind.enField)) && (((int)Right.FKind) == ((int)TExprNodeKind.enConst)))
                        {
                            Right.FDataType = Result.FDataType;
                            Right.FDataSize = Result.FDataSize;
                        }
                    }
                    // LIKE against a blob-family operand (ftBlob through ftTypedBinary, ftOraBlob
                    // or ftOraClob) is allowed, and a constant pattern is retyped as ftString.
                    if ((((Right.FDataType >= TFieldType.ftBlob) && (Right.FDataType <= TFieldType.ftTypedBinary)) ||
                         (Right.FDataType == TFieldType.ftOraBlob) || (Right.FDataType == TFieldType.ftOraClob)) &&
                        (((int)AOperator) == ((int)TCANOperator.coLIKE)))
                    {
                        if (((int)Result.FKind) == ((int)TExprNodeKind.enConst))
                        {
                            Result.FDataType = TFieldType.ftString;
                        }
                    }
                    else
                    if ((((int)AOperator) != ((int)TCANOperator.coISBLANK)) && (((int)AOperator) != ((int)TCANOperator.coNOTBLANK)) &&
                        ((Right.FDataType == TFieldType.ftBytes) ||
                         ((Right.FDataType >= TFieldType.ftBlob) && (Right.FDataType <= TFieldType.ftTypedBinary)) ||
                         (Right.FDataType == TFieldType.ftOraBlob) || (Right.FDataType == TFieldType.ftOraClob) ||
                         ((Result != null) &&
                          ((Result.FDataType == TFieldType.ftBytes) ||
                           ((Result.FDataType >= TFieldType.ftBlob) && (Result.FDataType <= TFieldType.ftTypedBinary)) ||
                           (Result.FDataType == TFieldType.ftOraBlob) || (Result.FDataType == TFieldType.ftOraClob)))))
                    {
                        // Any other use of ftBytes or blob-family operands, apart from IS NULL and
                        // IS NOT NULL, raises SExprTypeMis.
                        Vcl.Units.Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprTypeMis"), null);
                    }
                    // A comparison yields boolean whatever its operands are.
                    Left.FDataType = TFieldType.ftBoolean;
                    if (Result != null)
                    {
                        // A string-like operand (string, fixed char, wide string or GUID) facing a
                        // temporal one takes the temporal type, so a quoted date compared with a
                        // date field is typed as a date.
                        if ((DBCommon.IsTemporal(Right.FDataType)) &&
                            ((Result.FDataType == TFieldType.ftString) || (Result.FDataType == TFieldType.ftFixedChar) ||
                             (Result.FDataType == TFieldType.ftWideString) || (Result.FDataType == TFieldType.ftGuid)))
                        {
                            Result.FDataType = Right.FDataType;
                        }
                        else
                            if ((DBCommon.IsTemporal(Result.FDataType)) &&
                                ((Right.FDataType == TFieldType.ftString) || (Right.FDataType == TFieldType.ftFixedChar) ||
                                 (Right.FDataType == TFieldType.ftWideString) || (Right.FDataType == TFieldType.ftGuid)))
                        {
                            Right.FDataType = Result.FDataType;
                        }
                    }
                    // Scope comes from the tested value and the right operand; for IS NULL the
                    // null right child leaves the tested value's scope.
                    GetScopeKind(Left, Right, Result);
                }
            }
            // Holds the new operator node if a comparison was found, otherwise the unchanged
            // ParseExpr5 result.
            return Left;
        }

        /// <summary>
        /// Additive level, left-associative: "a - b + c" becomes ADD(SUB(a, b), c). Arithmetic is
        /// only accepted with poExtSyntax; without it the first + or - raises SExprNoArith.
        /// </summary>
        internal TExprNode ParseExpr5()
        {
            TExprNode Result = default;
            TExprNode Left = default;
            TExprNode Right = default;
            TCANOperator AOperator = default;
            Result = ParseExpr6();
            while ((FToken == TExprToken.etADD) || (FToken == TExprToken.etSUB))
            {
                if ((FParserOptions & TParserOptions.poExtSyntax) == 0)
                {
                    Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNoArith"), null);
                }
                // The operator comes from DBCommon.ArithOperators, indexed by FToken's offset from
                // etADD.
                AOperator = DBCommon.ArithOperators[(int)FToken - (int)TExprToken.etADD];
                Left = Result;
                NextToken();
                Right = ParseExpr6();
                Result = FFilter.NewNode(TExprNodeKind.enOperator, AOperator, Elrevia.Vcl.Units.Variants.Unassigned(), Left, Right);
                // The type is checked after the node exists, because TypeCheckArithOp reads the
                // node's children and may retype them.
                TypeCheckArithOp(Result);
                GetScopeKind(Result, Left, Right);
            }
            return Result;
        }

        /// <summary>
        /// Multiplicative level, shaped like ParseExpr5 but one step tighter, so "a + b * c" yields
        /// ADD(a, MUL(b, c)).
        /// </summary>
        internal TExprNode ParseExpr6()
        {
            TExprNode Result = default;
            TExprNode Left = default;
            TExprNode Right = default;
            TCANOperator AOperator = default;
            Result = ParseExpr7();
            while ((FToken == TExprToken.etMUL) || (FToken == TExprToken.etDIV))
            {
                if ((FParserOptions & TParserOptions.poExtSyntax) == 0)
                {
                    Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNoArith"), null);
                }
                // Also indexed from etADD, so MUL and DIV are looked up in the same ArithOperators
                // table as ADD and SUB.
                AOperator = DBCommon.ArithOperators[(int)FToken - (int)TExprToken.etADD];
                Left = Result;
                NextToken();
                Right = ParseExpr7();
                Result = FFilter.NewNode(TExprNodeKind.enOperator, AOperator, Elrevia.Vcl.Units.Variants.Unassigned(), Left, Right);
                TypeCheckArithOp(Result);
                GetScopeKind(Result, Left, Right);
            }
            return Result;
        }

        /// <summary>
        /// Single terms: function calls, NULL, the localized true and false words, field names,
        /// literals and parenthesized subexpressions. Each branch stops on the last token of its
        /// term, and the single NextToken at the end consumes it, so a call or group ends with its
        /// ')' consumed.
        /// </summary>
        internal TExprNode ParseExpr7()
        {
            TExprNode Result = default;
            TExprToken Token = default;
            string AFunc = default;
            Token = FToken;
            switch (Token)
            {
                case TExprToken.etSymbol:
                // A symbol is read as a function call only when extended syntax is on, the next
                // non-blank character is '(' and the name is in the TokenSymbolIsFunc list;
                // otherwise even "year" is a field name.
                if ((FParserOptions & TParserOptions.poExtSyntax) != 0 && NextTokenIsLParen() && TokenSymbolIsFunc(FTokenString))
                {
                    AFunc = FTokenString;
                    NextToken();
                    if (FToken != TExprToken.etLParen)
                        Vcl.Units.Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNoLParen"), new object[] { TokenName() }, null);
                    NextToken();
                    // "count(*)" becomes the function name "COUNT(*)" with the '*' consumed;
                    // GetFuncResultInfo lets this name have no arguments.
                    if ((SysUtils.CompareText(AFunc, "count") == 0) && (((int)FToken) == ((int)TExprToken.etMUL)))
                    {
                        AFunc = "COUNT(*)";
                        NextToken();
                    }
                    // The function name is stored as the node's data; each argument is a full
                    // expression parsed by ParseExpr.
                    Result = FFilter.NewNode(TExprNodeKind.enFunc, TCANOperator.coNOTDEFINED, VariantHelper.op_Implicit(AFunc), null, null);
                    if (FToken != TExprToken.etRParen)
                    {
                        Result.FArgs = new Elrevia.Vcl.TList();
                        while (true)
                        {
                            Result.FArgs.Add(ParseExpr());
                            if ((FToken != TExprToken.etComma) && (FToken != TExprToken.etRParen))
                            {
                                Vcl.Units.Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNoRParenOrComma"), new object[] { TokenName() }, null);
                            }
                            if (FToken == TExprToken.etComma)
                                NextToken();
                            if ((FToken == TExprToken.etRParen) || (((int)FToken) == ((int)TExprToken.etEOF)))
                                break;
                        }
                    }
                    else
                        Result.FArgs = null;
                    GetFuncResultInfo(Result);
                }
                else
                    if (TokenSymbolIs("NULL"))
                {
                    // NULL becomes a constant holding Null, with constant scope.
                    Result = FFilter.NewNode(TExprNodeKind.enConst, TCANOperator.coNOTDEFINED, Elrevia.Vcl.Units.Variants.Null(), null, null);
                    Result.FScopeKind = TExprScopeKind.skConst;
                }
                else
                        {
                    // The resource true and false words become sbyte constants 1 and 0; no data
                    // type is assigned to these nodes here.
                    if (TokenSymbolIs(FStrTrue))
                    {
                        Result = FFilter.NewNode(TExprNodeKind.enConst, TCANOperator.coNOTDEFINED, VariantHelper.op_Implicit((sbyte)1), null, null);
                        Result.FScopeKind = TExprScopeKind.skConst;
                    }
                    else
                        if (TokenSymbolIs(FStrFalse))
                    {
                        Result = FFilter.NewNode(TExprNodeKind.enConst, TCANOperator.coNOTDEFINED, VariantHelper.op_Implicit((sbyte)0), null, null);
                        Result.FScopeKind = TExprScopeKind.skConst;
                    }
                    else
                    {
                        // Any other symbol is a field reference named by its text.
                        Result = FFilter.NewNode(TExprNodeKind.enField, TCANOperator.coNOTDEFINED, VariantHelper.op_Implicit(FTokenString), null, null);
                        Result.FScopeKind = TExprScopeKind.skField;
                    }
                }
                break;
                case TExprToken.etName:
                    {
                        Result = FFilter.NewNode(TExprNodeKind.enField, TCANOperator.coNOTDEFINED, VariantHelper.op_Implicit(FTokenString), null, null);
                        Result.FScopeKind = TExprScopeKind.skField;
                        break;
                    }
                case TExprToken.etLiteral:
                    {
                        Result = FFilter.NewNode(TExprNodeKind.enConst, TCANOperator.coNOTDEFINED, VariantHelper.op_Implicit(FTokenString), null, null);
                        // The literal's type follows FNumericLit: a numeric literal such as 12.5
                        // becomes ftFloat, anything else ftString.
                        if (FNumericLit)
                            Result.FDataType = TFieldType.ftFloat;
                        else
                            Result.FDataType = TFieldType.ftString;
                        Result.FScopeKind = TExprScopeKind.skConst;
                        break;
                    }
                case TExprToken.etLParen:
                    {
                        // The '(' is consumed here; the matching ')' is checked below and consumed
                        // by the NextToken after the switch.
                        NextToken();
                        Result = ParseExpr();
                        if (FToken != TExprToken.etRParen)
                        {
                            Vcl.Units.Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNoRParen"), new object[] { TokenName() }, null);
                        }
                        break;
                    }

                default:
                    {
                        // Any other token raises SExprExpected, naming that token.
                        Vcl.Units.Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprExpected"), new object[] { TokenName() }, null);
                        Result = null;
                        break;
                    }
            }
            // Consumes the term's last token: the literal, name or symbol itself, or the closing
            // ')' of a call or group.
            NextToken();
            return Result;
        }

        /// <summary>
        /// Builds the text shown in error messages: the current token in quotes, so a cursor on ')'
        /// gives "')'". When FTokenPtr equals FSourcePtr the token span is empty, and the
        /// SExprNothing resource is used instead.
        /// </summary>
        internal string TokenName()
        {
            string Result = default;
            if (FSourcePtr == FTokenPtr)
                Result = Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNothing");
            else
            {
                Result = Elrevia.Delphi.Units.System.Copy(FText, FTokenPtr, FSourcePtr - FTokenPtr);
                Result = "'" + Result + "'";
            }
            return Result;
        }

        /// <summary>
        /// True only when the current token is a symbol and its text equals S ignoring case, so
        /// "and" or "Null" match, while a token of any other kind with the same text does not.
        /// </summary>
        internal bool TokenSymbolIs([In] string S)
        {
            bool Result = default;
            Result = (((int)FToken) == ((int)TExprToken.etSymbol)) && (SysUtils.CompareText(FTokenString, S) == 0);
            return Result;
        }

        /// <summary>
        /// Case-insensitive list of the twenty names that may be parsed as function calls; a name
        /// outside it that is followed by '(' is still read as a field.
        /// </summary>
        internal bool TokenSymbolIsFunc([In] string S)
        {
            bool Result = default;
            Result = SysUtils.CompareText(S, "UPPER") == 0 ||
                     SysUtils.CompareText(S, "LOWER") == 0 ||
                     SysUtils.CompareText(S, "SUBSTRING") == 0 ||
                     SysUtils.CompareText(S, "TRIM") == 0 ||
                     SysUtils.CompareText(S, "TRIMLEFT") == 0 ||
                     SysUtils.CompareText(S, "TRIMRIGHT") == 0 ||
                     SysUtils.CompareText(S, "YEAR") == 0 ||
                     SysUtils.CompareText(S, "MONTH") == 0 ||
                     SysUtils.CompareText(S, "DAY") == 0 ||
                     SysUtils.CompareText(S, "HOUR") == 0 ||
                     SysUtils.CompareText(S, "MINUTE") == 0 ||
                     SysUtils.CompareText(S, "SECOND") == 0 ||
                     SysUtils.CompareText(S, "GETDATE") == 0 ||
                     SysUtils.CompareText(S, "DATE") == 0 ||
                     SysUtils.CompareText(S, "TIME") == 0 ||
                     SysUtils.CompareText(S, "SUM") == 0 ||
                     SysUtils.CompareText(S, "MIN") == 0 ||
                     SysUtils.CompareText(S, "MAX") == 0 ||
                     SysUtils.CompareText(S, "AVG") == 0 ||
                     SysUtils.CompareText(S, "COUNT") == 0;
            return Result;
        }

        /// <summary>
        /// Sets a function node's result type and scope. It starts from ftString, so UPPER, LOWER,
        /// SUBSTRING and the TRIM family stay strings. Every function except COUNT(*) and GETDATE
        /// needs at least one argument, otherwise SExprTypeMis is raised. Scope is first copied
        /// from the first argument; the aggregates then override it with skAgg, and GETDATE with
        /// skConst.
        /// </summary>
        internal void GetFuncResultInfo(TExprNode Node)
        {
            string FuncName = default;
            Node.FDataType = TFieldType.ftString;
            FuncName = Elrevia.Vcl.Units.Variants.VarToStr(Node.FData);
            if (SysUtils.CompareText(FuncName, "COUNT(*)") == 0 ||
                SysUtils.CompareText(FuncName, "GETDATE") == 0)
            { }
            else
            {
                if (Node.FArgs == null || (Node.FArgs.Count == 0))
                {
                    Vcl.Units.Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprTypeMis"), null);
                }
            }
            // A count below or above zero is simply a non-empty test.
            if ((Node.FArgs != null) && ((Node.FArgs.Count < 0) || (Node.FArgs.Count > 0)))
            {
                Node.FScopeKind = ((TExprNode)Node.FArgs.get_Items(0)).FScopeKind;
            }
            // SUM and AVG always yield ftFloat and make the node an aggregate.
            if (SysUtils.CompareText(FuncName, "SUM") == 0 ||
                SysUtils.CompareText(FuncName, "AVG") == 0)
            {
                Node.FDataType = TFieldType.ftFloat;
                Node.FScopeKind = TExprScopeKind.skAgg;
            }
            else
            if (SysUtils.CompareText(FuncName, "MIN") == 0 ||
                SysUtils.CompareText(FuncName, "MAX") == 0)
            {
                // MIN and MAX return the type of their first argument, so MAX(OrderDate) keeps the
                // date field's type.
                Node.FDataType = ((TExprNode)Node.FArgs.get_Items(0)).FDataType;
                Node.FScopeKind = TExprScopeKind.skAgg;
            }
            else
            if (SysUtils.CompareText(FuncName, "COUNT") == 0 ||
                SysUtils.CompareText(FuncName, "COUNT(*)") == 0)
            {
                // COUNT and COUNT(*) yield ftInteger aggregates.
                Node.FDataType = TFieldType.ftInteger;
                Node.FScopeKind = TExprScopeKind.skAgg;
            }
            else
            if (SysUtils.CompareText(FuncName, "YEAR") == 0 ||
                SysUtils.CompareText(FuncName, "MONTH") == 0 ||
                SysUtils.CompareText(FuncName, "DAY") == 0 ||
                SysUtils.CompareText(FuncName, "HOUR") == 0 ||
                SysUtils.CompareText(FuncName, "MINUTE") == 0 ||
                SysUtils.CompareText(FuncName, "SECOND") == 0)
            {
                // YEAR through SECOND yield integers and keep the argument's scope, so
                // YEAR(HireDate) on a field is per record.
                Node.FDataType = TFieldType.ftInteger;
                Node.FScopeKind = ((TExprNode)Node.FArgs.get_Items(0)).FScopeKind;
            }
            else
            if (SysUtils.CompareText(FuncName, "GETDATE") == 0)
            {
                // GETDATE takes no argument, so it is a constant ftDateTime.
                Node.FDataType = TFieldType.ftDateTime;
                Node.FScopeKind = TExprScopeKind.skConst;
            }
            else
            if (SysUtils.CompareText(FuncName, "DATE") == 0)
            {
                Node.FDataType = TFieldType.ftDate;
                Node.FScopeKind = ((TExprNode)Node.FArgs.get_Items(0)).FScopeKind;
            }
            else
            if (SysUtils.CompareText(FuncName, "TIME") == 0)
            {
                Node.FDataType = TFieldType.ftTime;
                Node.FScopeKind = ((TExprNode)Node.FArgs.get_Items(0)).FScopeKind;
            }
        }

        /// <summary>
        /// Sets the result type of + - * / by the first rule that matches; any other combination
        /// raises SExprTypeMis. Two numeric operands give ftFloat; two string-like operands joined
        /// by + give ftString, while a string minus a string is rejected; a temporal value plus a
        /// number gives ftDateTime; a temporal value minus a number keeps the left side's temporal
        /// type; and the difference of two temporal values is ftFloat.
        /// </summary>
        internal void TypeCheckArithOp(TExprNode Node)
        {
            if (DBCommon.IsNumeric(Node.FLeft.FDataType) && DBCommon.IsNumeric(Node.FRight.FDataType))
            {
                Node.FDataType = TFieldType.ftFloat;
            }
            else
            if (((Node.FLeft.FDataType == TFieldType.ftString) || (Node.FLeft.FDataType == TFieldType.ftFixedChar) ||
                 (Node.FLeft.FDataType == TFieldType.ftWideString) || (Node.FLeft.FDataType == TFieldType.ftGuid)) &&
                ((Node.FRight.FDataType == TFieldType.ftString) || (Node.FRight.FDataType == TFieldType.ftFixedChar) ||
                 (Node.FRight.FDataType == TFieldType.ftWideString) || (Node.FRight.FDataType == TFieldType.ftGuid)) &&
                Node.FOperator == TCANOperator.coADD)
            {
                Node.FDataType = TFieldType.ftString;
            }
            else
            if (DBCommon.IsTemporal(Node.FLeft.FDataType) && DBCommon.IsNumeric(Node.FRight.FDataType) &&
                Node.FOperator == TCANOperator.coADD)
            {
                Node.FDataType = TFieldType.ftDateTime;
            }
            else
            if (DBCommon.IsTemporal(Node.FLeft.FDataType) && DBCommon.IsNumeric(Node.FRight.FDataType) &&
                Node.FOperator == TCANOperator.coSUB)
            {
                Node.FDataType = Node.FLeft.FDataType;
            }
            else
            if (DBCommon.IsTemporal(Node.FLeft.FDataType) && DBCommon.IsTemporal(Node.FRight.FDataType) &&
                Node.FOperator == TCANOperator.coSUB)
            {
                Node.FDataType = TFieldType.ftFloat;
            }
            else
            if (((Node.FLeft.FDataType == TFieldType.ftString) || (Node.FLeft.FDataType == TFieldType.ftFixedChar) ||
                 (Node.FLeft.FDataType == TFieldType.ftWideString) || (Node.FLeft.FDataType == TFieldType.ftGuid)) &&
                 DBCommon.IsTemporal(Node.FRight.FDataType) && Node.FOperator == TCANOperator.coSUB)
            {
                // A string on the left of a subtraction from a temporal value is retyped to that
                // temporal type, so a quoted date minus a date field yields a float difference.
                Node.FLeft.FDataType = Node.FRight.FDataType;
                Node.FDataType = TFieldType.ftFloat;
            }
            else
            if (((Node.FLeft.FDataType == TFieldType.ftString) || (Node.FLeft.FDataType == TFieldType.ftFixedChar) ||
                 (Node.FLeft.FDataType == TFieldType.ftWideString) || (Node.FLeft.FDataType == TFieldType.ftGuid)) &&
                 DBCommon.IsNumeric(Node.FRight.FDataType) &&
                 ((int)Node.FLeft.FKind) == ((int)TExprNodeKind.enConst))
            {
                // A string constant on the left of a number is retyped as ftDateTime, for any of
                // the four operators; the node's own data type is not assigned in this branch.
                Node.FLeft.FDataType = TFieldType.ftDateTime;
            }
            else
                Vcl.Units.Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprTypeMis"), null);
        }

        /// <summary>
        /// Derives Root's scope from its children. With only Left, Root copies Left's scope. With
        /// both, a field paired with an aggregate in either order raises SExprBadScope, as in
        /// "Price &gt; SUM(Price)". Two constants give skConst; otherwise any aggregate gives
        /// skAgg, and then any field gives skField, so a constant with a field is skField. When
        /// both children are null, Root keeps its scope.
        /// </summary>
        internal void GetScopeKind(TExprNode Root, TExprNode Left, TExprNode Right)
        {
            if (Left != null || Right != null)
            {
                if (Right == null)
                    Root.FScopeKind = Left.FScopeKind;
                else
                {
                    if (((((int)Left.FScopeKind) == ((int)TExprScopeKind.skField)) && ((int)Right.FScopeKind) == ((int)TExprScopeKind.skAgg)) ||
                        ((((int)Left.FScopeKind) == ((int)TExprScopeKind.skAgg)) && ((int)Right.FScopeKind) == ((int)TExprScopeKind.skField)))
                    {
                        Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprBadScope"), null);
                    }
                    if ((((int)Left.FScopeKind) == ((int)TExprScopeKind.skConst)) && ((int)Right.FScopeKind) == ((int)TExprScopeKind.skConst))
                        Root.FScopeKind = TExprScopeKind.skConst;
                    else
                        if ((((int)Left.FScopeKind) == ((int)TExprScopeKind.skAgg)) || ((int)Right.FScopeKind) == ((int)TExprScopeKind.skAgg))
                        Root.FScopeKind = TExprScopeKind.skAgg;
                    else
                            if ((((int)Left.FScopeKind) == ((int)TExprScopeKind.skField)) || ((int)Right.FScopeKind) == ((int)TExprScopeKind.skField))
                        Root.FScopeKind = TExprScopeKind.skField;
                }
            }
        }
        #endregion
        #region PublicFields
        #endregion
        #region PublicMethods
        /// <summary>
        /// Keeps its own copy of the field map: a clone of FieldMap whose first 52 bytes are copied
        /// into FFieldMap. Array.Copy throws for a non-null map shorter than 52 bytes. The
        /// constructor also captures the decimal separator and the true/false words and builds an
        /// initial TFilterExpr. It parses only when Text is non-empty; with empty text FilterData
        /// stays null and DataSize 0.
        /// </summary>
        public TExprParser(TDataSet DataSet, [In] string Text, TFilterOptions Options, TParserOptions ParserOptions, [In] string FieldName, TBits DepFields,
                            byte[] FieldMap)
        {
            if (FieldMap != null)
            {
                FieldMap = (byte[])FieldMap.Clone();
            }
            FFieldMap = new byte[52];
            FDecimalSeparator = Elrevia.Vcl.Units.SysUtils.DecimalSeparator;
            if (FieldMap != null)
                System.Array.Copy(FieldMap, 0, FFieldMap, 0, 52);
            FStrTrue = Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:STextTrue");
            FStrFalse = Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:STextFalse");
            FDataSet = DataSet;
            FDependentFields = DepFields;
            // This first TFilterExpr gets the cloned caller map; SetExprParams replaces it with
            // one built from FFieldMap.
            FFilter = new TFilterExpr(DataSet, Options, ParserOptions, FieldName, DepFields, FieldMap);
            if (Elrevia.Delphi.Units.System.CompareStrings(Text, "") != 0)
            {
                SetExprParams(Text, Options, ParserOptions, FieldName);
            }
        }

        /// <summary>
        /// FreeAndNil takes an object by reference, so FFilter goes through a local and ends up
        /// null. Disposed_ turns later calls into no-ops.
        /// </summary>
        [TIdentifier("Destroy")]
        public virtual void Dispose()
        {
            if (!Disposed_)
            {
                object passed_obj = null;
                passed_obj = FFilter;
                Elrevia.Vcl.Units.SysUtils.FreeAndNil(ref passed_obj);
                FFilter = passed_obj as TFilterExpr;
                Disposed_ = true;
            }
        }

        /// <summary>
        /// Parses Text and rebuilds FilterData and DataSize, and may be called again on the same
        /// parser. It frees the old TFilterExpr, resets the cursor to 1 because positions are
        /// 1-based, and loads the first token, since every Parse level expects a look-ahead in
        /// FToken. After the parse, all text must be consumed (SExprTermination). With poAggregate
        /// the root must be an aggregate (SExprNotAgg); without it the root must not be one
        /// (SExprNoAggFilter).
        /// </summary>
        public void SetExprParams([In] string Text, TFilterOptions Options, TParserOptions ParserOptions, [In] string FieldName)
        {
            TExprNode Node = default(TExprNode);
            TExprNode FieldRef = default(TExprNode);
            FParserOptions = ParserOptions;
            if (FFilter != null)
                FFilter.Free();
            FFilter = new TFilterExpr(FDataSet, Options, ParserOptions, FieldName, FDependentFields, FFieldMap);
            FText = Text;
            FSourcePtr = 1;
            FFieldName = FieldName;
            NextToken();
            Node = ParseExpr();
            if (((int)FToken) != ((int)TExprToken.etEOF))
            {
                Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprTermination"), null);
            }
            if (((FParserOptions & TParserOptions.poAggregate) != 0) &&
                ((int)Node.FScopeKind) != ((int)TExprScopeKind.skAgg))
            {
                Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNotAgg"), null);
            }
            if ((((FParserOptions & TParserOptions.poAggregate) == 0) &&
                ((int)Node.FScopeKind) == ((int)TExprScopeKind.skAgg)))
            {
                Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprNoAggFilter"), null);
            }
            // Assignment mode builds a field node for FFieldName. A string-like result assigned to
            // a temporal or boolean field takes the field's type; the pair must then be both
            // temporal, both numeric, both string-like or both boolean, so a string assigned to an
            // ftInteger field raises SExprTypeMis. The result is wrapped in an ASSIGN node, with
            // the expression on the left and the field on the right.
            if ((ParserOptions & TParserOptions.poAssign) != 0)
            {
                FieldRef = FFilter.NewNode(TExprNodeKind.enField, TCANOperator.coNOTDEFINED, VariantHelper.op_Implicit(FFieldName), null, null);
                if ((DBCommon.IsTemporal(FieldRef.FDataType) &&
                    ((Node.FDataType == TFieldType.ftString) || (Node.FDataType == TFieldType.ftFixedChar) ||
                     (Node.FDataType == TFieldType.ftWideString) || (Node.FDataType == TFieldType.ftGuid))) ||
                    (((int)FieldRef.FDataType) == ((int)TFieldType.ftBoolean) &&
                    ((Node.FDataType == TFieldType.ftString) || (Node.FDataType == TFieldType.ftFixedChar) ||
                     (Node.FDataType == TFieldType.ftWideString) || (Node.FDataType == TFieldType.ftGuid))))
                {
                    Node.FDataType = FieldRef.FDataType;
                }
                if (!((DBCommon.IsTemporal(FieldRef.FDataType) && DBCommon.IsTemporal(Node.FDataType))) &&
                    !((DBCommon.IsNumeric(FieldRef.FDataType) && DBCommon.IsNumeric(Node.FDataType))) &&
                    !(((FieldRef.FDataType == TFieldType.ftString) || (FieldRef.FDataType == TFieldType.ftFixedChar) ||
                       (FieldRef.FDataType == TFieldType.ftWideString) || (FieldRef.FDataType == TFieldType.ftGuid)) &&
                      ((Node.FDataType == TFieldType.ftString) || (Node.FDataType == TFieldType.ftFixedChar) ||
                       (Node.FDataType == TFieldType.ftWideString) || (Node.FDataType == TFieldType.ftGuid))) &&
                    ((int)FieldRef.FDataType != (int)TFieldType.ftBoolean || (int)Node.FDataType != (int)TFieldType.ftBoolean))
                {
                    Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprTypeMis"), null);
                }
                Node = FFilter.NewNode(TExprNodeKind.enOperator, TCANOperator.coASSIGN, Elrevia.Vcl.Units.Variants.Unassigned(), Node, FieldRef);
            }
            // A plain filter, neither aggregate nor assignment, must be boolean, so "Price + 1" on
            // its own raises SExprIncorrect.
            if (((FParserOptions & TParserOptions.poAggregate) == 0) && ((ParserOptions & TParserOptions.poAssign) == 0) && ((int)Node.FDataType) != ((int)TFieldType.ftBoolean))
            {
                Db.DatabaseError(Elrevia.Delphi.Units.System.GetResourceString(typeof(Elrevia.Vcl.Units.DBConsts), "Elrevia.Vcl.DBConsts:SExprIncorrect"), null);
            }
            // GetFilterData encodes the final root, and DataSize is then taken from the filter's
            // FExprBufSize.
            FFilterData = FFilter.GetFilterData(Node);
            FDataSize = FFilter.FExprBufSize;
        }

        /// <summary>
        /// The buffer from the last SetExprParams call, or null if nothing has been parsed yet.
        /// </summary>
        [Browsable(false)]
        public byte[] FilterData
        {
            get
            {
                byte[] Result = default;
                Result = FFilterData;
                return Result;
            }
        }

        /// <summary>
        /// The FExprBufSize recorded with FilterData, or 0 before any parse.
        /// </summary>
        [Browsable(false)]
        public int DataSize
        {
            get
            {
                int Result = default;
                Result = FDataSize;
                return Result;
            }
        }

        /// <summary>
        /// Releases the parser through TObjectHelper.Free.
        /// </summary>
        public void Free()
        {
            TObjectHelper.Free(this);
        }

        [return: TAliasType(typeof(ObjectClass))]
        public ObjectClass ClassType()
        {
            return TObjectHelper.ClassType(this);
        }

        /// <summary>
        /// The class-level members below take the class reference as Self, cast it to ObjectClass
        /// and forward to the matching TObjectHelper method.
        /// </summary>
        [TMethod(4u)]
        public static string ClassName(ParserClassRef Self)
        {
            return TObjectHelper.ClassName((ObjectClass)Self);
        }

        [TMethod(4u)]
        public static bool ClassNameIs(ParserClassRef Self, [In] string Name)
        {
            return TObjectHelper.ClassNameIs((ObjectClass)Self, Name);
        }

        [TMethod(4u)]
        [return: TAliasType(typeof(ObjectClass))]
        public static ObjectClass ClassParent(ParserClassRef Self)
        {
            return TObjectHelper.ClassParent((ObjectClass)Self);
        }

        [TMethod(4u)]
        public static Type ClassInfo(ParserClassRef Self)
        {
            return TObjectHelper.ClassInfo((ObjectClass)Self);
        }

        [TMethod(4u)]
        public static bool InheritsFrom(ParserClassRef Self, ObjectClass AClass)
        {
            return TObjectHelper.InheritsFrom((ObjectClass)Self, AClass);
        }

        [TMethod(4u)]
        public static MemberInfo MethodAddress(ParserClassRef Self, [In] string AName)
        {
            return TObjectHelper.MethodAddress((ObjectClass)Self, AName);
        }

        [TMethod(4u)]
        public static string MethodName(ParserClassRef Self, MemberInfo ACode)
        {
            return TObjectHelper.MethodName((ObjectClass)Self, ACode);
        }

        /// <summary>
        /// Instance counterpart of the forwarders above: looks up a field by name through
        /// TObjectHelper.
        /// </summary>
        public object FieldAddress([In] string AName)
        {
            return TObjectHelper.FieldAddress(this, AName);
        }

        /// <summary>
        /// Passes Message by reference to TObjectHelper.Dispatch, so any change it makes reaches
        /// the caller.
        /// </summary>
        public void Dispatch(ref object Message)
        {
            TObjectHelper.Dispatch(this, ref Message);
        }
        #endregion
        #region Unsorted
        /// <summary>
        /// Moves p.Start (1-based) past characters in TheSet, and past any character with code 256
        /// or above whatever the set holds. It stops at the first other character or once p.Start
        /// passes p.Len. TheSet goes through ResizeSet before the CharInSet test. Because p is
        /// passed by reference the caller sees the new position, and when Start already exceeds Len
        /// nothing changes.
        /// </summary>
        private static void SkipSetChars([In] TExprParser Self, [In] ref LengthSpan p, byte[] TheSet)
        {
            if (p.Start <= p.Len)
            {
                do
                {
                    if ((Self.FText[p.Start - 1] >= 256) ||
                        SysUtils.CharInSet(Self.FText[p.Start - 1], Elrevia.Delphi.Units.System.ResizeSet(TheSet, 32, 0, 32, 0)))
                    {
                        p.Start = p.Start + 1;
                    }
                    else
                        break;
                } while (!(p.Start > p.Len));
            }
        }
        #endregion
    }
}
