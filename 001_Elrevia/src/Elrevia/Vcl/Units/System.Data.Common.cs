/*
 * Answers questions about SQL text by reading it token by token: the first table after FROM,
 * whether a query uses several tables, whether it needs parameters, which fields its ORDER BY
 * sorts on, and where to insert a parameterised where clause for a detail query. Scans pass a
 * 1-based position to NextSQLToken or NextSQLTokenEx, which advance it. Most scans track the
 * current clause by taking any token kind from stSelect to stForUpdate as the new section. The
 * rest are helpers for field origins, field-type tests and byte-wise work on unmanaged memory,
 * plus bit-flag enums used as sets.
 */
namespace Elrevia.Vcl.Units
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Elrevia.Delphi;
    using Elrevia.Delphi.Units;
    using Elrevia.Vcl;

    public sealed partial class DBCommon
    {
        public const byte CANEXPRSIZE = 10;
        public const byte CANHDRSIZE = 8;
        public const byte CANEXPRVERSION = 2;
        /// <summary>
        /// Flag set of the nine clause keywords: SELECT, FROM, WHERE, GROUP BY, HAVING, UNION,
        /// PLAN, ORDER BY and FOR UPDATE.
        /// </summary>
        public const SQLTokenFlags SQLSections = SQLTokenFlags.stSelect | SQLTokenFlags.stFrom | SQLTokenFlags.stWhere | SQLTokenFlags.stGroupBy | SQLTokenFlags.stHaving | SQLTokenFlags.stUnion | SQLTokenFlags.stPlan | SQLTokenFlags.stOrderBy | SQLTokenFlags.stForUpdate;
        internal static readonly TCANOperator[] ReverseOperator;
        internal static readonly ushort BoolFalse;
        internal static readonly TCANOperator[] LogicalOperators;
        internal static readonly TCANOperator[] ArithOperators;

        /// <summary>
        /// Assigns the three operator tables and BoolFalse first. It then makes sure the static
        /// constructors of the units used here have run, and finally calls InitStatics, which is
        /// empty.
        /// </summary>
        static DBCommon()
        {
            RuntimeHelpers.RunClassConstructor(typeof(DBCommon).TypeHandle);
            ReverseOperator = new TCANOperator[] { TCANOperator.coEQ, TCANOperator.coNE, TCANOperator.coLT, TCANOperator.coGT, TCANOperator.coLE, TCANOperator.coGE };
            BoolFalse = 0;
            LogicalOperators = new TCANOperator[] { TCANOperator.coEQ, TCANOperator.coNE, TCANOperator.coGE, TCANOperator.coLE, TCANOperator.coGT, TCANOperator.coLT };
            ArithOperators = new TCANOperator[] { TCANOperator.coADD, TCANOperator.coSUB, TCANOperator.coMUL, TCANOperator.coDIV };
            RuntimeHelpers.RunClassConstructor(typeof(Elrevia.Delphi.Units.System).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Variants).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Classes).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Db).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(SqlTimSt).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(StrUtils).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(SysUtils).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(FMTBcd).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(DBConsts).TypeHandle);
            DBCommon.InitStatics();
        }

        /// <summary>
        /// Looks ahead at the next token without moving p, using the scan's own section and
        /// identifier option. Only when that token equals Value, ignoring case, does it append a
        /// space and the token to Str and move p past it, so a failed match leaves both p and Str
        /// as they were. For example, Str "GROUP" followed by the word "by" becomes "GROUP by".
        /// </summary>
        internal static bool MatchKeyword([In] ref SqlScanState ctx, [In] ref int p, string Value, ref string Str)
        {
            bool flag;
            // Works on a copy of the position so that p moves only on a match.
            int p2 = p;
            string s2;
            DBCommon.NextSQLTokenEx(ctx.SQL, ref p2, out s2, ctx.CurSection, ctx.idOption);
            if (SysUtils.CompareText(Value, s2) == 0)
            {
                Str = (Str + " ") + s2;
                p = p2;
                flag = true;
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Maps the word in Str to a token kind, and the first branch that matches wins. Keywords
        /// are compared without regard to case. Two-word keywords read the following word through
        /// MatchKeyword, which advances p and extends Str, so the caller receives the whole phrase
        /// as one token.
        /// </summary>
        internal static TSQLToken ClassifySqlToken([In] ref int p, [In] ref SqlScanState ctx, ref string Str)
        {
            TSQLToken token;
            int p3;
            string s;
            string str = Str;
            // A null or empty word means the text is used up.
            if (((str != null) ? str.Length : 0) == 0)
            {
                token = TSQLToken.stEnd;
            }
            else if ((Elrevia.Delphi.Units.System.CompareStr(Str, "*") == 0) && (ctx.CurSection == TSQLToken.stSelect))
            {
                token = TSQLToken.stAllFields;
            }
            else if (ctx.DotStart)
            {
                token = TSQLToken.stFieldName;
            }
            else if ((SysUtils.CompareText("DISTINCT", Str) == 0) && (ctx.CurSection == TSQLToken.stSelect))
            {
                token = TSQLToken.stDistinct;
            }
            else if ((SysUtils.CompareText("ASC", Str) == 0) || (SysUtils.CompareText("ASCENDING", Str) == 0))
            {
                token = TSQLToken.stAscending;
            }
            else if ((SysUtils.CompareText("DESC", Str) == 0) || (SysUtils.CompareText("DESCENDING", Str) == 0))
            {
                token = TSQLToken.stDescending;
            }
            else if (SysUtils.CompareText("SELECT", Str) == 0)
            {
                token = TSQLToken.stSelect;
            }
            else if (SysUtils.CompareText("AND", Str) == 0)
            {
                token = TSQLToken.stAnd;
            }
            else if (SysUtils.CompareText("OR", Str) == 0)
            {
                token = TSQLToken.stOr;
            }
            else if (SysUtils.CompareText("LIKE", Str) == 0)
            {
                token = TSQLToken.stLike;
            }
            else if (SysUtils.CompareText("IS", Str) == 0)
            {
                // IS NULL is tried first; if NULL does not follow, IS NOT NULL is tried next.
                if (DBCommon.MatchKeyword(ref ctx, ref p, "NULL", ref Str))
                {
                    token = TSQLToken.stIsNull;
                }
                else
                {
                    // Saves p and Str because the match on NOT can succeed and advance before the
                    // match on NULL fails. Restoring them lets the next call read NOT again. For
                    // example, "IS NOT x" yields stValue with Str still "IS".
                    p3 = p;
                    s = Str;
                    if (DBCommon.MatchKeyword(ref ctx, ref p, "NOT", ref Str) && DBCommon.MatchKeyword(ref ctx, ref p, "NULL", ref Str))
                    {
                        token = TSQLToken.stIsNotNull;
                    }
                    else
                    {
                        p = p3;
                        Str = s;
                        token = TSQLToken.stValue;
                    }
                }
            }
            else if (SysUtils.CompareText("FROM", Str) == 0)
            {
                token = TSQLToken.stFrom;
            }
            else if (SysUtils.CompareText("WHERE", Str) == 0)
            {
                token = TSQLToken.stWhere;
            }
            else if ((SysUtils.CompareText("GROUP", Str) == 0) && DBCommon.MatchKeyword(ref ctx, ref p, "BY", ref Str))
            {
                token = TSQLToken.stGroupBy;
            }
            else if (SysUtils.CompareText("HAVING", Str) == 0)
            {
                token = TSQLToken.stHaving;
            }
            else if (SysUtils.CompareText("UNION", Str) == 0)
            {
                token = TSQLToken.stUnion;
            }
            else if (SysUtils.CompareText("PLAN", Str) == 0)
            {
                token = TSQLToken.stPlan;
            }
            else if ((SysUtils.CompareText("FOR", Str) == 0) && DBCommon.MatchKeyword(ref ctx, ref p, "UPDATE", ref Str))
            {
                token = TSQLToken.stForUpdate;
            }
            else if ((SysUtils.CompareText("ORDER", Str) == 0) && DBCommon.MatchKeyword(ref ctx, ref p, "BY", ref Str))
            {
                token = TSQLToken.stOrderBy;
            }
            else if (SysUtils.CompareText("NULL", Str) == 0)
            {
                token = TSQLToken.stValue;
            }
            else if (ctx.CurSection == TSQLToken.stFrom)
            {
                token = TSQLToken.stTableName;
            }
            else
            {
                token = TSQLToken.stFieldName;
            }
            return token;
        }

        /// <summary>
        /// Changes case only for field and table names; keywords and values keep their spelling.
        /// Any option other than the two case options, idMixCase included, leaves the token
        /// unchanged.
        /// </summary>
        internal static void ApplyIdentifierCase(TSQLToken TokenType, ref string Token, IDENTIFIEROption IdOption)
        {
            if ((TokenType == TSQLToken.stFieldName) || (TokenType == TSQLToken.stTableName))
            {
                switch (IdOption)
                {
                    case IDENTIFIEROption.idMakeLowerCase:
                        Token = SysUtils.WideLowerCase(Token);
                        break;

                    case IDENTIFIEROption.idMakeUpperCase:
                        Token = SysUtils.WideUpperCase(Token);
                        break;
                }
            }
        }

        /// <summary>
        /// Records p only while TokenStart is zero or below, so the first call wins. Later calls
        /// keep that position until TokenStart is set back to zero or below.
        /// </summary>
        internal static void MarkTokenStart([In] ref int p, [In] ref SqlScanState ctx)
        {
            if (ctx.TokenStart <= 0)
            {
                ctx.TokenStart = p;
            }
        }

        /// <summary>
        /// Same as NextSQLTokenEx with the idMixCase option. Callers start p at 1, and the call
        /// leaves p past the token it read.
        /// </summary>
        public static TSQLToken NextSQLToken([In] string SQL, ref int p, out string Token, TSQLToken CurSection)
        {
            TSQLToken local = DBCommon.NextSQLTokenEx(SQL, ref p, out Token, CurSection, IDENTIFIEROption.idMixCase);
            return local;
        }

        /// <summary>
        /// Builds one equality test per parameter and joins them with " and ". Each name is wrapped
        /// in QuoteChar. With Native set, the test uses a ? placeholder; otherwise it uses a colon
        /// followed by the same quoted name. With QuoteChar "" and Native false, parameters Id and
        /// Name give " where Id = :Id and Name = :Name".
        /// </summary>
        internal static string BuildParamWhereClause([In] ref ParamQueryInfo p)
        {
            int i = 0;
            int To = p.Params.Count - 1;
            int num1 = i;
            string result = default;
            // Runs i from 0 to Count-1; with no parameters the loop is skipped and the result is
            // only the prefix.
            if (To >= num1)
            {
                To++;
                do
                {
                    string s;
                    // A double-quote QuoteChar also doubles any quote inside the name. The name
                    // a"b becomes "a""b", giving "a""b" = :"a""b" in the non-native form.
                    if (Elrevia.Delphi.Units.System.CompareStr(p.QuoteChar, "\"") == 0)
                    {
                        s = "\"" + SysUtils.StringReplace(p.Params[i].Name, "\"", "\"\"", TReplaceFlags.rfReplaceAll) + "\"";
                    }
                    else
                    {
                        s = p.QuoteChar + p.Params[i].Name + p.QuoteChar;
                    }
                    if (i > 0)
                    {
                        result = result + " and ";
                    }
                    if (p.Native)
                    {
                        result = result + SysUtils.Format("%s = ?", new object[] { s });
                    }
                    else
                    {
                        result = result + SysUtils.Format("%s = :%s", new object[] { s, s });
                    }
                    i++;
                }
                while (i != To);
            }
            if (Elrevia.Delphi.Units.System.Pos(" where ", SysUtils.LowerCase(result)) > 0)
            {
                result = " and " + result;
            }
            else
            {
                result = " where " + result;
            }
            return result;
        }

        /// <summary>
        /// Reads tokens until FROM or the end, then reads one more token, normally the first table
        /// name, and inserts the clause at the position reached. The section passed stays stUnknown
        /// throughout, because only the end position of each token matters here.
        /// </summary>
        internal static string InsertParamsIntoSql([In] ref ParamQueryInfo p)
        {
            TSQLToken token;
            TSQLToken curSection = TSQLToken.stUnknown;
            string r;
            string s;
            int position = 1;
            do
            {
                token = DBCommon.NextSQLToken(p.SQL, ref position, out s, curSection);
            }
            while ((token != TSQLToken.stFrom) && (token != TSQLToken.stEnd));
            if (token == TSQLToken.stFrom)
            {
                DBCommon.NextSQLToken(p.SQL, ref position, out s, curSection);
            }
            string sQL = p.SQL;
            // If the position has passed the last character, the clause is appended after a space.
            // Otherwise the text is split at the position, and the clause goes between the two
            // halves, after a space.
            if (position > ((sQL != null) ? sQL.Length : 0))
            {
                r = p.SQL + " " + DBCommon.BuildParamWhereClause(ref p);
            }
            else
            {
                string str3 = Elrevia.Delphi.Units.System.Copy(p.SQL, 1, position - 1) + " ";
                r = str3 + DBCommon.BuildParamWhereClause(ref p) + Elrevia.Delphi.Units.System.Copy(p.SQL, position, ((sQL != null) ? sQL.Length : 0) - position + 1);
            }
            return r;
        }

        /// <summary>
        /// Returns the SQL unchanged when there are no parameters. Otherwise it packs the inputs
        /// into a ParamQueryInfo and inserts a where clause after the table that follows FROM.
        /// Params.Count is read first, so a null Params throws. The default empty QuoteChar leaves
        /// names unquoted.
        /// </summary>
        public static string AddParamSQLForDetail(TParams Params, string SQL, bool Native, [Optional, DefaultParameterValue("")] string QuoteChar)
        {
            ParamQueryInfo definition;
            definition.QuoteChar = QuoteChar;
            definition.Native = Native;
            definition.SQL = SQL;
            definition.Params = Params;
            string str2;
            if (definition.Params.Count > 0)
            {
                str2 = DBCommon.InsertParamsIntoSql(ref definition);
            }
            else
            {
                str2 = definition.SQL;
            }
            return str2;
        }

        /// <summary>
        /// Text with no "select" anywhere in it, ignoring case, is taken to be a bare table name
        /// and returned as given. The test is a substring search, so a table name such as
        /// preselected also goes through the SQL scan.
        /// </summary>
        public static string GetTableNameFromQuery([In] string SQL)
        {
            string str;
            if (Elrevia.Delphi.Units.System.Pos("select", SysUtils.LowerCase(SQL)) < 1)
            {
                str = SQL;
            }
            else
            {
                str = DBCommon.GetTableNameFromSQL(SQL);
            }
            return str;
        }

        public static string GetTableNameFromSQL([In] string SQL)
        {
            string str = DBCommon.GetTableNameFromSQLEx(SQL, IDENTIFIEROption.idMixCase);
            return str;
        }

        /// <summary>
        /// The first loop skips to FROM while it tracks the section. The second loop stays in FROM
        /// until it finds the first table-name or value token. A section keyword ends the search,
        /// because `continue` re-tests the loop condition with the new section. The result is ""
        /// when there is no FROM or no name before the next clause.
        /// </summary>
        public static string GetTableNameFromSQLEx([In] string SQL, IDENTIFIEROption idOption)
        {
            TSQLToken stFrom;
            TSQLToken CurSection;
            int num;
            string s;
            string str = "";
            num = 1;
            CurSection = TSQLToken.stUnknown;
            do
            {
                stFrom = DBCommon.NextSQLTokenEx(SQL, ref num, out s, CurSection, idOption);
                if ((stFrom >= TSQLToken.stSelect) && (stFrom <= TSQLToken.stForUpdate))
                {
                    CurSection = stFrom;
                }
            }
            while ((stFrom != TSQLToken.stFrom) && (stFrom != TSQLToken.stEnd));
            if (stFrom == TSQLToken.stFrom)
            {
                do
                {
                    stFrom = DBCommon.NextSQLTokenEx(SQL, ref num, out s, CurSection, idOption);
                    if ((stFrom >= TSQLToken.stSelect) && (stFrom <= TSQLToken.stForUpdate))
                    {
                        CurSection = stFrom;
                        continue;
                    }
                    if ((stFrom == TSQLToken.stTableName) || (stFrom == TSQLToken.stValue))
                    {
                        // A semicolon stuck to the name is removed, and surrounding whitespace is
                        // trimmed.
                        if (Elrevia.Delphi.Units.System.CompareStr(StrUtils.RightStr(s, 1), ";") == 0)
                        {
                            s = StrUtils.LeftStr(s, ((s != null) ? s.Length : 0) - 1);
                        }
                        str = SysUtils.Trim(s);
                        // While the character right after the last token read is a dot, the next
                        // token is appended after a dot, so a qualified name is returned in full.
                        // SQL[num - 1] is the character at the 1-based position num.
                        while ((num <= ((SQL != null) ? SQL.Length : 0)) && ((SQL[num - 1] == '.') && (stFrom != TSQLToken.stEnd)))
                        {
                            stFrom = DBCommon.NextSQLTokenEx(SQL, ref num, out s, CurSection, idOption);
                            str = (str + ".") + s;
                        }
                        break;
                    }
                }
                while ((CurSection == TSQLToken.stFrom) && ((stFrom != TSQLToken.stTableName) && (stFrom != TSQLToken.stEnd)));
            }
            return str;
        }

        /// <summary>
        /// Starts from true and returns false only when it finds a single table after FROM. A query
        /// without FROM, or one where a clause keyword or the end comes before any table name,
        /// counts as multi-table.
        /// </summary>
        public static bool IsMultiTableQuery([In] string SQL)
        {
            TSQLToken stFrom;
            TSQLToken CurSection;
            bool flag;
            int num;
            string s;
            string str = "";
            num = 1;
            CurSection = TSQLToken.stUnknown;
            flag = true;
            do
            {
                stFrom = DBCommon.NextSQLToken(SQL, ref num, out s, CurSection);
                if ((stFrom >= TSQLToken.stSelect) && (stFrom <= TSQLToken.stForUpdate))
                {
                    CurSection = stFrom;
                }
            }
            while ((stFrom != TSQLToken.stFrom) && (stFrom != TSQLToken.stEnd));
            if (stFrom == TSQLToken.stFrom)
            {
                do
                {
                    stFrom = DBCommon.NextSQLToken(SQL, ref num, out s, CurSection);
                    if ((stFrom >= TSQLToken.stSelect) && (stFrom <= TSQLToken.stForUpdate))
                    {
                        CurSection = stFrom;
                        continue;
                    }
                    if ((stFrom == TSQLToken.stTableName) || (stFrom == TSQLToken.stValue))
                    {
                        str = s;
                        while ((num <= ((SQL != null) ? SQL.Length : 0)) && ((SQL[num - 1] == '.') && (stFrom != TSQLToken.stEnd)))
                        {
                            stFrom = DBCommon.NextSQLToken(SQL, ref num, out s, CurSection);
                            str = (str + ".") + s;
                        }
                        // If the table name runs to the end of the text, there is only one table.
                        if (num <= ((SQL != null) ? SQL.Length : 0))
                        {
                            // A comma right after the name, or one character later, means a table
                            // list. "from A , B" gives true, while "from A  , B" with two spaces
                            // is left to the token checks below.
                            if ((SQL[num - 1] == ',') || ((num < ((SQL != null) ? SQL.Length : 0)) && (SQL[(num + 1) - 1] == ',')))
                            {
                                break;
                            }
                            // Reads the word after the table, typically an alias or a clause
                            // keyword, and keeps the section up to date.
                            stFrom = DBCommon.NextSQLToken(SQL, ref num, out s, CurSection);
                            if ((stFrom >= TSQLToken.stSelect) && (stFrom <= TSQLToken.stForUpdate))
                            {
                                CurSection = stFrom;
                            }
                            // An "inner join " or "outer join " anywhere from here to the end of
                            // the text also counts as multi-table.
                            if ((num < ((SQL != null) ? SQL.Length : 0)) && ((StrUtils.PosEx("inner join ", SQL, num) >= 1) || (StrUtils.PosEx("outer join ", SQL, num) >= 1)))
                            {
                                break;
                            }
                            // A further table name means another table. For example, in "from A a
                            // join B", the word join is classified as a table name in FROM. After
                            // WHERE, by contrast, the next words are field names, and the result
                            // stays false.
                            stFrom = DBCommon.NextSQLToken(SQL, ref num, out s, CurSection);
                            if (stFrom == TSQLToken.stTableName)
                            {
                                break;
                            }
                        }
                        flag = false;
                        break;
                    }
                }
                while ((CurSection == TSQLToken.stFrom) && ((stFrom != TSQLToken.stTableName) && (stFrom != TSQLToken.stEnd)));
            }
            return flag;
        }

        /// <summary>
        /// Asks a temporary TParams to parse the SQL and looks at the first six characters of the
        /// result, lower-cased, after leading spaces are removed. INSERT always needs parameters.
        /// SELECT, UPDATE and DELETE need them only when a WHERE token occurs in the original SQL.
        /// Any other statement returns false.
        /// </summary>
        public static bool SQLRequiresParams([In] string SQL)
        {
            TSQLToken local;
            bool local2;
            string s;
            TParams paramList = new TParams((MarshalByRefObject)null);
            try
            {
                s = paramList.ParseSQL(SQL, false);
                // Removes only space characters and always keeps at least one character, so "
                // select" becomes "select", while text starting with a tab or newline matches no
                // verb.
                while (((s != null) ? (s.Length > 1) : false) && (s[0] == ' '))
                {
                    s = Elrevia.Delphi.Units.System.Copy(s, 2, ((s != null) ? s.Length : 0) - 1);
                }
                s = SysUtils.LowerCase(Elrevia.Delphi.Units.System.Copy(s, 1, 6));
                local2 = Elrevia.Delphi.Units.System.CompareStr(s, "insert") == 0;
                if (!local2)
                {
                    local2 = (Elrevia.Delphi.Units.System.CompareStr(s, "select") == 0) || ((Elrevia.Delphi.Units.System.CompareStr(s, "update") == 0) || (Elrevia.Delphi.Units.System.CompareStr(s, "delete") == 0));
                    if (local2)
                    {
                        local = TSQLToken.stUnknown;
                        int CurSection = 1;
                        do
                        {
                            string str;
                            // The kind of the previous token is passed as the section for the next
                            // one.
                            local = DBCommon.NextSQLToken(SQL, ref CurSection, out str, local);
                            local2 = local == TSQLToken.stWhere;
                        }
                        while (local != TSQLToken.stWhere && local != TSQLToken.stEnd);
                    }
                }
            }
            finally
            {
                // Frees the parameter list even if parsing throws.
                paramList.Free();
            }
            return local2;
        }

        /// <summary>
        /// Keeps a semicolon-separated field list: "A" plus "B" gives "A;B", and an empty list plus
        /// "B" gives "B".
        /// </summary>
        internal static string AppendFieldName([In] string Fields, [In] string NewField)
        {
            string str = Fields;
            if (Elrevia.Delphi.Units.System.CompareStr(Fields, "") != 0)
            {
                str = Fields + ";" + NewField;
            }
            else
            {
                str = NewField;
            }
            return str;
        }

        /// <summary>
        /// Turns the ORDER BY clause into an index definition that has no owning collection. Field
        /// names go into Fields only when DataSet.FindField resolves them. A DESC or DESCENDING
        /// token adds lastField, the last accepted field, to DescFields. The loop ends at the next
        /// clause keyword or at the end of the text. The result is null when there is no ORDER BY
        /// or no field was accepted; otherwise the new definition is handed to the caller.
        /// </summary>
        public static TIndexDef GetIndexForOrderBy([In] string SQL, TDataSet DataSet)
        {
            TSQLToken stOrderBy;
            TSQLToken CurSection = TSQLToken.stUnknown;
            TIndexDef def = null;
            int len;
            int p = 1;
            string s;
            do
            {
                stOrderBy = DBCommon.NextSQLToken(SQL, ref p, out s, CurSection);
                if ((stOrderBy >= TSQLToken.stSelect) && (stOrderBy <= TSQLToken.stForUpdate))
                {
                    CurSection = stOrderBy;
                }
            }
            while ((stOrderBy != TSQLToken.stOrderBy) && (stOrderBy != TSQLToken.stEnd));
            string str2;
            string lastField = null;
            if (stOrderBy == TSQLToken.stOrderBy)
            {
                def = new TIndexDef((TCollection)null);
                try
                {
                    str2 = "";
                    do
                    {
                        stOrderBy = DBCommon.NextSQLToken(SQL, ref p, out s, CurSection);
                        if ((stOrderBy >= TSQLToken.stSelect) && (stOrderBy <= TSQLToken.stForUpdate))
                        {
                            CurSection = stOrderBy;
                            continue;
                        }
                        switch (stOrderBy)
                        {
                            case TSQLToken.stFieldName:
                            {
                                str2 = s;
                                if (DataSet.FindField(str2) != null)
                                {
                                    def.Fields = DBCommon.AppendFieldName(def.Fields, str2);
                                    lastField = str2;
                                }
                                break;
                            }
                            case TSQLToken.stDescending:
                            {
                                def.DescFields = DBCommon.AppendFieldName(def.DescFields, lastField);
                                break;
                            }
                            // A number is a 1-based column position. It is resolved through Fields
                            // when the dataset has enough fields, otherwise through FieldDefs, and
                            // otherwise it is ignored. With FieldCount 0 and three FieldDefs,
                            // "order by 2" picks FieldDefs[1].Name, which must still pass
                            // FindField.
                            case TSQLToken.stNumber:
                            {
                                len = SysUtils.StrToInt(s);
                                if (DataSet.FieldCount >= len)
                                {
                                    str2 = DataSet.Fields[len - 1].FieldName;
                                }
                                else if (DataSet.FieldDefs.Count >= len)
                                {
                                    str2 = DataSet.FieldDefs[len - 1].Name;
                                }
                                else
                                {
                                    break;
                                }
                                if (DataSet.FindField(str2) != null)
                                {
                                    def.Fields = DBCommon.AppendFieldName(def.Fields, str2);
                                    lastField = str2;
                                }
                                break;
                            }
                        }
                    }
                    while ((CurSection == TSQLToken.stOrderBy) && (stOrderBy != TSQLToken.stEnd));
                }
                finally
                {
                    // Frees the definition when no field was added. Because this is in a finally
                    // block, it also happens when a lookup throws.
                    if (Elrevia.Delphi.Units.System.CompareStr(def.Fields, "") == 0)
                    {
                        def.Free();
                        def = null;
                    }
                }
            }
            return def;
        }

        /// <summary>
        /// Reads identifiers from Origin with icpNextIdent, starting at position 1 with Len set to
        /// the origin's length, and stops at the first empty one. Once four identifiers have been
        /// read, the fifth slot stops the loop and the origin is rejected, leaving FieldInfo
        /// untouched. Otherwise the parts are assigned from the last backwards: three identifiers
        /// a, b, c give DatabaseName a, TableName b and OriginalFieldName c. The result is true
        /// only when both the field and table names are non-empty, so a single identifier gives
        /// false.
        /// </summary>
        public static bool GetFieldInfo([In] string Origin, ref TFieldInfo FieldInfo)
        {
            ScanState definition = default;
            definition.Origin = Origin;
            int num2;
            bool flag;
            string[] values = new string[5];
            flag = false;
            if (Elrevia.Delphi.Units.System.CompareStr(definition.Origin, "") != 0)
            {
                definition.Current = 1;
                string origin = definition.Origin;
                definition.Len = (origin != null) ? origin.Length : 0;
                num2 = -1;
                do
                {
                    num2++;
                    values[num2] = icpNextIdent(ref definition);
                }
                while (Elrevia.Delphi.Units.System.CompareStr(values[num2], "") != 0 && num2 != 4);
                if (num2 != 4)
                {
                    // Steps back from the empty entry that ended the loop to the last identifier
                    // that was read.
                    num2--;
                    if (num2 >= 0)
                    {
                        FieldInfo.OriginalFieldName = values[num2];
                        num2--;
                    }
                    else
                    {
                        FieldInfo.OriginalFieldName = "";
                    }
                    if (num2 >= 0)
                    {
                        FieldInfo.TableName = values[num2];
                        num2--;
                    }
                    else
                    {
                        FieldInfo.TableName = "";
                    }
                    if (num2 >= 0)
                    {
                        FieldInfo.DatabaseName = values[num2];
                    }
                    else
                    {
                        FieldInfo.DatabaseName = "";
                    }
                    flag = (((Elrevia.Delphi.Units.System.CompareStr(FieldInfo.OriginalFieldName, "") != 0) && (Elrevia.Delphi.Units.System.CompareStr(FieldInfo.TableName, "") != 0))) ? true : false;
                }
            }
            return flag;
        }

        /// <summary>
        /// True for the integer, floating-point, currency and BCD kinds, including ftAutoInc; every
        /// other kind, ftBoolean included, is false.
        /// </summary>
        internal static bool IsNumeric(TFieldType DataType)
        {
            switch (DataType)
            {
                case TFieldType.ftSmallint:
                case TFieldType.ftInteger:
                case TFieldType.ftWord:
                case TFieldType.ftFloat:
                case TFieldType.ftCurrency:
                case TFieldType.ftBCD:
                case TFieldType.ftAutoInc:
                case TFieldType.ftLargeint:
                case TFieldType.ftFMTBcd:
                case TFieldType.ftLongWord:
                case TFieldType.ftShortint:
                case TFieldType.ftByte:
                case TFieldType.ftExtended:
                case TFieldType.ftSingle:
                    return true;

                default:
                    return false;
            }
        }

        internal static bool IsTemporal(TFieldType DataType)
        {
            // Covers the ftDate to ftDateTime range of the enum plus ftTimeStamp. Other timestamp
            // kinds, such as ftOraTimeStamp and ftTimeStampOffset, return false.
            return (((DataType >= TFieldType.ftDate) && (DataType <= TFieldType.ftDateTime)) || (DataType == TFieldType.ftTimeStamp));
        }

        /// <summary>
        /// Copies Len bytes one at a time, from offset 0 upward. In an unchecked context, Len 0
        /// gives Len - 1 = 4294967295, which casts to the int -1, so nothing is copied.
        /// </summary>
        public static void CopyBuffer(nint Source, nint Dest, uint Len)
        {
            int num = 0;
            int i = (int)(Len - 1);
            int num4 = num;
            if (i >= num4)
            {
                i++;
                do
                {
                    Marshal.WriteByte(Dest, num4, Marshal.ReadByte(Source, num4));
                    num4++;
                }
                while (num4 != i);
            }
        }

        /// <summary>
        /// Writes Value into each of the first Size bytes; a Size of zero or below writes nothing.
        /// </summary>
        public static void InitializeBuffer(nint Buffer, int Size, byte Value)
        {
            int num = 0;
            int num2 = Size - 1;
            int num3 = num;
            if (num2 >= num3)
            {
                num2++;
                do
                {
                    Marshal.WriteByte(Buffer, num3, Value);
                    num3++;
                }
                while (num3 != num2);
            }
        }

        public static void InitStatics()
        {
        }
    }
}

namespace Elrevia.Vcl
{
    using System;
    using System.Runtime.InteropServices;
    using Elrevia.Delphi;

    /// <summary>
    /// Scan context passed by reference to MatchKeyword, ClassifySqlToken and MarkTokenStart.
    /// MatchKeyword reads SQL, CurSection and idOption for its lookahead, ClassifySqlToken tests
    /// DotStart and CurSection, and MarkTokenStart sets TokenStart once.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct SqlScanState
    {
        public string SQL;
        public TSQLToken CurSection;
        public IDENTIFIEROption idOption;
        public bool DotStart;
        public int TokenStart;
    }

    /// <summary>
    /// Inputs of AddParamSQLForDetail, carried together to InsertParamsIntoSql and
    /// BuildParamWhereClause.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct ParamQueryInfo
    {
        public TParams Params;
        public string QuoteChar;
        public bool Native;
        public string SQL;
    }

    /// <summary>
    /// Each member is one bit and is tagged with TFieldType as its set element type, so values
    /// combine into a set of field types. This 32-bit form covers ftBCD through ftWideMemo.
    /// </summary>
    [Flags, TSetElementType(typeof(TFieldType)), Serializable]
    public enum FieldTypeFlags32 : uint
    {
        ftBCD = 0x1,
        ftDate = 0x2,
        ftTime = 0x4,
        ftDateTime = 0x8,
        ftBytes = 0x10,
        ftVarBytes = 0x20,
        ftAutoInc = 0x40,
        ftBlob = 0x80,
        ftMemo = 0x100,
        ftGraphic = 0x200,
        ftFmtMemo = 0x400,
        ftParadoxOle = 0x800,
        ftDBaseOle = 0x1000,
        ftTypedBinary = 0x2000,
        ftCursor = 0x4000,
        ftFixedChar = 0x8000,
        ftWideString = 0x10000,
        ftLargeint = 0x20000,
        ftADT = 0x40000,
        ftArray = 0x80000,
        ftReference = 0x100000,
        ftDataSet = 0x200000,
        ftOraBlob = 0x400000,
        ftOraClob = 0x800000,
        ftVariant = 0x1000000,
        ftInterface = 0x2000000,
        ftIDispatch = 0x4000000,
        ftGuid = 0x8000000,
        ftTimeStamp = 0x10000000,
        ftFMTBcd = 0x20000000,
        ftFixedWideChar = 0x40000000,
        ftWideMemo = 0x80000000
    }

    /// <summary>
    /// Wider set of field types, one bit per member, from ftUnknown through ftSingle.
    /// </summary>
    [Serializable, TSetElementType(typeof(TFieldType)), Flags]
    public enum FieldTypeFlags64 : ulong
    {
        ftUnknown = 0x1L,
        ftString = 0x2L,
        ftSmallint = 0x4L,
        ftInteger = 0x8L,
        ftWord = 0x10L,
        ftBoolean = 0x20L,
        ftFloat = 0x40L,
        ftCurrency = 0x80L,
        ftBCD = 0x100L,
        ftDate = 0x200L,
        ftTime = 0x400L,
        ftDateTime = 0x800L,
        ftBytes = 0x1000L,
        ftVarBytes = 0x2000L,
        ftAutoInc = 0x4000L,
        ftBlob = 0x8000L,
        ftMemo = 0x10000L,
        ftGraphic = 0x20000L,
        ftFmtMemo = 0x40000L,
        ftParadoxOle = 0x80000L,
        ftDBaseOle = 0x100000L,
        ftTypedBinary = 0x200000L,
        ftCursor = 0x400000L,
        ftFixedChar = 0x800000L,
        ftWideString = 0x1000000L,
        ftLargeint = 0x2000000L,
        ftADT = 0x4000000L,
        ftArray = 0x8000000L,
        ftReference = 0x10000000L,
        ftDataSet = 0x20000000L,
        ftOraBlob = 0x40000000L,
        ftOraClob = 0x80000000L,
        ftVariant = 0x100000000L,
        ftInterface = 0x200000000L,
        ftIDispatch = 0x400000000L,
        ftGuid = 0x800000000L,
        ftTimeStamp = 0x1000000000L,
        ftFMTBcd = 0x2000000000L,
        ftFixedWideChar = 0x4000000000L,
        ftWideMemo = 0x8000000000L,
        ftOraTimeStamp = 0x10000000000L,
        ftOraInterval = 0x20000000000L,
        ftLongWord = 0x40000000000L,
        ftShortint = 0x80000000000L,
        ftByte = 0x100000000000L,
        ftExtended = 0x200000000000L,
        ftConnection = 0x400000000000L,
        ftParams = 0x800000000000L,
        ftStream = 0x1000000000000L,
        ftTimeStampOffset = 0x2000000000000L,
        ftObject = 0x4000000000000L,
        ftSingle = 0x8000000000000L
    }

    /// <summary>
    /// Set of dataset states in one byte, covering dsInactive through dsNewValue.
    /// </summary>
    [Serializable, TSetElementType(typeof(TDataSetState)), Flags]
    public enum DataSetStateFlags8 : byte
    {
        dsInactive = 0x1,
        dsBrowse = 0x2,
        dsEdit = 0x4,
        dsInsert = 0x8,
        dsSetKey = 0x10,
        dsCalcFields = 0x20,
        dsFilter = 0x40,
        dsNewValue = 0x80
    }

    /// <summary>
    /// Sixteen-bit set of dataset states that extends the byte form with dsOldValue through
    /// dsOpening.
    /// </summary>
    [TSetElementType(typeof(TDataSetState)), Flags, Serializable]
    public enum DataSetStateFlags16 : ushort
    {
        dsInactive = 0x1,
        dsBrowse = 0x2,
        dsEdit = 0x4,
        dsInsert = 0x8,
        dsSetKey = 0x10,
        dsCalcFields = 0x20,
        dsFilter = 0x40,
        dsNewValue = 0x80,
        dsOldValue = 0x100,
        dsCurValue = 0x200,
        dsBlockRead = 0x400,
        dsInternalCalc = 0x800,
        dsOpening = 0x1000
    }
}
