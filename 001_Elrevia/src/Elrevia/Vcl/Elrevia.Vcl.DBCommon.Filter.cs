/*
 * Turns a parsed filter expression tree into the binary CANEXPR buffer. NewNode creates the nodes,
 * binds field nodes to the dataset's fields and records field dependencies. GetFilterData then
 * clears both areas, writes the tree depth first through PutNode and its helpers, and prepends the
 * header. Operands are always written before the node that uses them, so their offsets are known
 * when the parent's operand words are written, and the root ends up as the last node.
 */
namespace Elrevia.Vcl
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Elrevia.Delphi;
    using Elrevia.Vcl.Units;

    /// <summary>A node of a parsed filter expression.</summary>
    [TUnitName("Elrevia.Vcl.DBCommon")]
    public class TExprNode
    {
        internal TExprNodeKind FKind;
        internal TCANOperator FOperator;
        internal object FData;
        internal TExprNode FLeft;
        internal TExprNode FRight;
        internal TList FArgs;
        /// <summary>
        /// For a field node this is copied from the field; for a constant it selects the binary
        /// form that PutConst writes.
        /// </summary>
        internal TFieldType FDataType;
        internal int FDataSize;
        internal TExprScopeKind FScopeKind;
        internal TField FField;
    }

    /// <summary>
    /// Builds the nodes of a filter expression and encodes them in the binary CANEXPR form: a 10-byte
    /// header (version, total size, node count $FFFF, node start, literal start), the nodes (an 8-byte
    /// header of node class and operator, then 16-bit operands that are offsets into the node area) and
    /// the literal area (field and function names, constant values).
    /// </summary>
    [TUnitName("Elrevia.Vcl.DBCommon")]
    public class TFilterExpr : IDisposable
    {
        private readonly TDataSet FDataSet;
        private readonly TFilterOptions FOptions;
        private readonly TParserOptions FParserOptions;
        private readonly TBits FDependentFields;
        /// <summary>
        /// Indexed by the integer value of a TFieldType, so it needs an entry for every type a
        /// constant can carry.
        /// </summary>
        private readonly byte[] FFieldMap;
        private readonly List<byte> FNodes = new List<byte>();
        private readonly List<byte> FLiterals = new List<byte>();
        internal int FExprBufSize;

        public TFilterExpr(TDataSet DataSet, TFilterOptions Options, TParserOptions ParserOptions, string FieldName, TBits DepFields, byte[] FieldMap)
        {
            FDataSet = DataSet;
            FOptions = Options;
            FParserOptions = ParserOptions;
            FDependentFields = DepFields;
            FFieldMap = FieldMap;
        }

        /// <summary>A new node; a field node takes its type and size from the dataset's field of that name.</summary>
        public TExprNode NewNode(TExprNodeKind Kind, TCANOperator Operator, object Data, TExprNode Left, TExprNode Right)
        {
            TExprNode node = new TExprNode { FKind = Kind, FOperator = Operator, FData = Data, FLeft = Left, FRight = Right };
            if (Kind == TExprNodeKind.enField)
            {
                TField field = FDataSet.FieldByName(Variants.VarToStr(Data));
                // Field kinds other than data, internal calculated and aggregate raise
                // SExprBadField.
                if (field.FieldKind != TFieldKind.fkData && field.FieldKind != TFieldKind.fkInternalCalc && field.FieldKind != TFieldKind.fkAggregate)
                    Db.DatabaseErrorFmt(TDataSet.Res(DBConsts.SExprBadField), new object[] { field.FieldName }, null);
                node.FField = field;
                node.FDataType = field.DataType;
                node.FDataSize = field.Size;
                // The dependency bit is set only when a TBits was supplied and poFieldDepend is
                // among the parser options.
                if (FDependentFields != null && (FParserOptions & TParserOptions.poFieldDepend) != 0)
                    FDependentFields[field.Index] = true;
            }
            return node;
        }

        public byte[] GetFilterData(TExprNode Root)
        {
            FNodes.Clear();
            FLiterals.Clear();
            PutNode(Root);
            // Node operands hold offsets relative to their own area, so the literal area starts
            // after the header and all the nodes. For example, Qty > 5 on an integer field writes
            // the literal Qty plus NUL (4 bytes) and a 4-byte integer, then a 12-byte field node
            // at 0, a 14-byte constant node at 12 and a 12-byte binary node at 26; literals start
            // at 10 + 38 = 48 and the buffer is 56 bytes.
            int literalStart = DBCommon.CANEXPRSIZE + FNodes.Count;
            FExprBufSize = literalStart + FLiterals.Count;
            List<byte> result = new List<byte>(FExprBufSize);
            // Header words and node operands are all written as 16 bits, so sizes and offsets must
            // stay within 65535; BitConverter writes them in the machine's byte order.
            foreach (int w in new[] { DBCommon.CANEXPRVERSION, FExprBufSize, 0xFFFF, DBCommon.CANEXPRSIZE, literalStart })
                result.AddRange(BitConverter.GetBytes((ushort)w));
            result.AddRange(FNodes);
            result.AddRange(FLiterals);
            return result.ToArray();
        }

        private int NewNodeSpace(NODEClass Class, TCANOperator Op, params int[] Words)
        {
            int offset = FNodes.Count;
            // Each node starts with two 32-bit words, node class and operator, followed by its
            // 16-bit operands.
            FNodes.AddRange(BitConverter.GetBytes((int)Class));
            FNodes.AddRange(BitConverter.GetBytes((int)Op));
            foreach (int w in Words)
                FNodes.AddRange(BitConverter.GetBytes((ushort)w));
            return offset;
        }

        private int PutLiteral(byte[] Data)
        {
            int offset = FLiterals.Count;
            FLiterals.AddRange(Data);
            return offset;
        }

        private int PutName(string Name) => PutLiteral(Encoding.UTF8.GetBytes((Name ?? "") + "\0"));

        private static bool IsString(TFieldType T) =>
            T == TFieldType.ftString || T == TFieldType.ftFixedChar || T == TFieldType.ftWideString || T == TFieldType.ftGuid
            || T == TFieldType.ftMemo || T == TFieldType.ftFixedWideChar || T == TFieldType.ftWideMemo;

        /// <summary>Writes the node's operands first, then the node; returns its offset in the node area.</summary>
        private int PutNode(TExprNode Node)
        {
            switch (Node.FKind)
            {
                case TExprNodeKind.enField:
                    string name = Node.FField != null && (FParserOptions & TParserOptions.poUseOrigNames) != 0 && !string.IsNullOrEmpty(Node.FField.Origin)
                        ? Node.FField.Origin : Variants.VarToStr(Node.FData);
                    // With poUseOrigNames a non-empty Origin replaces the field name; a node with
                    // no bound field writes field number 0.
                    return NewNodeSpace(NODEClass.nodeFIELD, TCANOperator.coFIELD2, Node.FField?.FieldNo ?? 0, PutName(name));
                case TExprNodeKind.enConst:
                    return PutConst(Node, Node.FData);
                case TExprNodeKind.enFunc:
                    // The argument list is written before the function's name literal; a function
                    // without arguments gets list offset 0.
                    int args = Node.FArgs == null ? 0 : PutList(Node.FArgs);
                    return NewNodeSpace(NODEClass.nodeFUNC, TCANOperator.coFUNC2, PutName(Variants.VarToStr(Node.FData)), args);
            }
            switch (Node.FOperator)
            {
                case TCANOperator.coNOT:
                case TCANOperator.coISBLANK:
                case TCANOperator.coNOTBLANK:
                case TCANOperator.coMINUS:
                    return NewNodeSpace(NODEClass.nodeUNARY, Node.FOperator, PutNode(Node.FLeft));
                case TCANOperator.coIN:
                    int left = PutNode(Node.FLeft);
                    return NewNodeSpace(NODEClass.nodeBINARY, TCANOperator.coIN, left, PutList(Node.FArgs));
                case TCANOperator.coEQ: case TCANOperator.coNE: case TCANOperator.coGT:
                case TCANOperator.coLT: case TCANOperator.coGE: case TCANOperator.coLE: case TCANOperator.coLIKE:
                    // A comparison goes to PutCompare when either side is string-typed, and LIKE
                    // always does; other comparisons fall through to the plain binary form below.
                    if (Node.FOperator == TCANOperator.coLIKE || IsString(Node.FLeft.FDataType) || IsString(Node.FRight.FDataType))
                        return PutCompare(Node);
                    break;
            }
            // Every operator not handled above ends here, so it needs both FLeft and FRight.
            int l = PutNode(Node.FLeft);
            return NewNodeSpace(NODEClass.nodeBINARY, Node.FOperator, l, PutNode(Node.FRight));
        }

        /// <summary>
        /// A string comparison: case-insensitive with foCaseInsensitive; for = and &lt;&gt; a constant
        /// ending in '*' compares only the text before it unless foNoPartialCompare is set.
        /// </summary>
        private int PutCompare(TExprNode Node)
        {
            int partial = 0;
            TExprNode right = Node.FRight;
            string text = right.FKind == TExprNodeKind.enConst ? Variants.VarToStr(right.FData) : null;
            // Example: Name = 'Sm*' gives partial 2 and writes only the constant 'Sm'. A lone '*'
            // is too short and compares as itself, and LIKE or a right side that is not a constant
            // never becomes partial.
            if ((Node.FOperator == TCANOperator.coEQ || Node.FOperator == TCANOperator.coNE) && text != null && text.Length > 1
                && text.EndsWith("*") && (FOptions & TFilterOptions.foNoPartialCompare) == 0)
                partial = text.Length - 1;
            int l = PutNode(Node.FLeft);
            int r = partial > 0 ? PutConst(right, text.Substring(0, partial)) : PutNode(right);
            // The operands are the case flag (1 or 0), the partial length, then the left and right
            // offsets.
            return NewNodeSpace(NODEClass.nodeCOMPARE, Node.FOperator, (FOptions & TFilterOptions.foCaseInsensitive) != 0 ? 1 : 0, partial, l, r);
        }

        private int PutList(TList Args)
        {
            int next = 0;
            // Walking backwards lets each element point at the one written after it: for [a, b],
            // b's element gets next 0, then a's element gets b's offset, and a's offset is
            // returned. An empty list returns 0.
            for (int i = Args.Count - 1; i >= 0; i--)
            {
                int elem = PutNode((TExprNode)Args.get_Items(i));
                next = NewNodeSpace(NODEClass.nodeLISTELEM, TCANOperator.coLISTELEM2, elem, next);
            }
            return next;
        }

        /// <summary>
        /// A constant in its type's native form: strings NUL-terminated, integers and floats in their
        /// width, booleans as a 16-bit word, BCD as 34 bytes, dates as days since 0001-01-01 plus one,
        /// times as milliseconds of the day, date-times as milliseconds since 0001-01-01 (a double).
        /// </summary>
        private int PutConst(TExprNode Node, object Value)
        {
            TFieldType t = Node.FDataType;
            byte[] data;
            // A null or DBNull constant becomes an empty literal of length 0 and keeps its
            // declared type.
            if (Value == null || Value is DBNull)
                data = new byte[0];
            else
            {
                string s = Variants.VarToStr(Value);
                try
                {
                    switch (t)
                    {
                        case TFieldType.ftSmallint: case TFieldType.ftWord: case TFieldType.ftShortint: case TFieldType.ftByte:
                            // Convert.ToInt16 rounds a fractional value to even and throws
                            // OverflowException outside -32768 to 32767, so a Word constant of
                            // 40000 ends in SExprTypeMis.
                            data = BitConverter.GetBytes(Convert.ToInt16(Number(Value, s))); break;
                        case TFieldType.ftInteger: case TFieldType.ftAutoInc: case TFieldType.ftLongWord:
                            data = BitConverter.GetBytes(Convert.ToInt32(Number(Value, s))); break;
                        case TFieldType.ftLargeint: data = BitConverter.GetBytes(Convert.ToInt64(Number(Value, s))); break;
                        case TFieldType.ftFloat: case TFieldType.ftCurrency: case TFieldType.ftExtended: case TFieldType.ftSingle:
                            // All four floating types are written as an 8-byte double, ftSingle
                            // included.
                            data = BitConverter.GetBytes(Number(Value, s)); break;
                        // A boxed sbyte counts as true when non-zero; any other value is true only
                        // when its text matches True under SameText.
                        case TFieldType.ftBoolean: data = BitConverter.GetBytes((short)(Value is sbyte b ? (b != 0 ? 1 : 0) : (SysUtils.SameText(s, "True") ? 1 : 0))); break;
                        case TFieldType.ftBCD: case TFieldType.ftFMTBcd: data = TBcd.ToBytes(TBcd.Parse(s.Replace(SysUtils.DecimalSeparator, "."), '.')); break;
                        // Day 1 is the first day of DateTime.MinValue, so a date one day later
                        // encodes as 2.
                        case TFieldType.ftDate: data = BitConverter.GetBytes((int)(DateOf(Value, s).Date - DateTime.MinValue).TotalDays + 1); break;
                        // Whole milliseconds since midnight, so six o'clock encodes as 21600000.
                        case TFieldType.ftTime: data = BitConverter.GetBytes((int)DateOf(Value, s).TimeOfDay.TotalMilliseconds); break;
                        case TFieldType.ftDateTime: case TFieldType.ftTimeStamp:
                            // One day's milliseconds are added, so the start of DateTime.MinValue
                            // encodes as 86400000.
                            data = BitConverter.GetBytes((DateOf(Value, s) - DateTime.MinValue).TotalMilliseconds + 86400000.0); break;
                        // Any other type is written as UTF-8 text with a NUL, and its type code
                        // becomes ftString unless it was already a string type.
                        default: data = Encoding.UTF8.GetBytes(s + "\0"); t = IsString(t) ? t : TFieldType.ftString; break;
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
                {
                    Db.DatabaseError(TDataSet.Res("Elrevia.Vcl.DBConsts:SExprTypeMis"), null);
                    // Only these three conversion errors are mapped to SExprTypeMis; the rethrow
                    // passes the original error on should DatabaseError return.
                    throw;
                }
            }
            int offset = PutLiteral(data);
            // The constant node's operands are the mapped type code, the literal's byte length and
            // its offset in the literal area.
            return NewNodeSpace(NODEClass.nodeCONST, TCANOperator.coCONST2, FFieldMap[(int)t], data.Length, offset);
        }

        private static double Number(object V, string S) =>
            V is string ? double.Parse(S.Replace(SysUtils.DecimalSeparator, "."), NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToDouble(V, CultureInfo.InvariantCulture);

        private static DateTime DateOf(object V, string S) =>
            V is TDateTime d ? d.ToDateTime() : DateTime.Parse(S, CultureInfo.InvariantCulture);

        public void Dispose() { }
        public void Free() => Dispose();
    }
}
