/*
 * Splits SQL text into tokens one at a time for a caller that keeps the position p between calls,
 * and reads the dotted parts of a field origin. NextSQLTokenEx starts each call with a fresh
 * SqlScanState, so only p carries over between calls. A word closes only when a delimiter,
 * comparison sign, comment start, dot or the end of the text is reached; Finish then hands it to
 * ClassifySqlToken and ApplyIdentifierCase. Positions are 1-based throughout, and Ch returns '\0'
 * past the end so every loop stops there.
 */
namespace Elrevia.Vcl.Units
{
    using Elrevia.Delphi;
    using Elrevia.Vcl;

    public sealed partial class DBCommon
    {
        /// <summary>
        /// The next token of SQL from the 1-based p, which is left on the character after it (a ',',
        /// '(', '.' or blank that ends a word is not consumed). Quoted names keep their quotes only with
        /// idKeepQuotes; '...' literals are stValue; numbers stNumber; comparison signs stPredicate;
        /// comments stComment; words are classified by ClassifySqlToken; stEnd at the end of the text.
        /// </summary>
        public static TSQLToken NextSQLTokenEx(string SQL, ref int p, out string Token, TSQLToken CurSection, IDENTIFIEROption idOption)
        {
            SqlScanState ctx = new SqlScanState { SQL = SQL, CurSection = CurSection, idOption = idOption };
            int len = SQL?.Length ?? 0;
            // Maps a 1-based index to a character, giving '\0' past the end; with a null SQL len
            // is 0, so the call returns stEnd with an empty Token.
            char Ch(int i) => i <= len ? SQL[i - 1] : '\0';
            TSQLToken result;
            while (true)
            {
                char c = Ch(p);
                switch (c)
                {
                    case '"':
                    case '\'':
                    case '`':
                    case '[':
                        {
                            MarkTokenStart(ref p, ref ctx);
                            // Brackets close with ']', every other quote with itself.
                            char close = c == '[' ? ']' : c;
                            p++;
                            while (Ch(p) != '\0' && Ch(p) != close) p++;
                            // The closing quote is consumed only if found; an unterminated quote
                            // runs to the end of the text.
                            if (Ch(p) == close) p++;
                            Token = SQL.Substring(ctx.TokenStart - 1, p - ctx.TokenStart);
                            if (c == '\'')
                                result = TSQLToken.stValue;
                            else
                            {
                                if (idOption != IDENTIFIEROption.idKeepQuotes && Token.Length >= 2)
                                    Token = Token.Substring(1, Token.Length - (Ch(p - 1) == close ? 2 : 1));
                                // A quoted name after a dot, or outside the FROM section, is a
                                // field; inside FROM it is a table.
                                result = ctx.DotStart || CurSection != TSQLToken.stFrom ? TSQLToken.stFieldName : TSQLToken.stTableName;
                            }
                            return result;
                        }
                    case '/':
                    case '-':
                        if ((c == '/' && (Ch(p + 1) == '*' || Ch(p + 1) == '/')) || (c == '-' && Ch(p + 1) == '-'))
                        {
                            // A word already in progress is returned first, leaving p on the
                            // comment start for the next call.
                            if (ctx.TokenStart > 0) goto case ' ';
                            ctx.TokenStart = p;
                            if (Ch(p + 1) == '*')
                            {
                                p += 2;
                                while (Ch(p) != '\0' && !(Ch(p) == '*' && Ch(p + 1) == '/')) p++;
                                if (Ch(p) != '\0') p += 2;
                            }
                            else
                                while (Ch(p) != '\0' && Ch(p) != '\n' && Ch(p) != '\r') p++;
                            Token = SQL.Substring(ctx.TokenStart - 1, p - ctx.TokenStart);
                            return TSQLToken.stComment;
                        }
                        // A '/' or '-' that does not start a comment is part of the current word,
                        // so a-b stays one word.
                        MarkTokenStart(ref p, ref ctx);
                        p++;
                        break;
                    case ' ':
                    case '\t':
                    case '\r':
                    case '\n':
                    case ',':
                    case '(':
                    case ')':
                        // The delimiter ends the word without being consumed; with no word open,
                        // whole runs of blanks, commas and brackets are skipped, so these never
                        // come back as tokens.
                        if (ctx.TokenStart > 0)
                            return Finish(ref p, ref ctx, out Token);
                        while (Ch(p) == ' ' || Ch(p) == '\t' || Ch(p) == '\r' || Ch(p) == '\n' || Ch(p) == ',' || Ch(p) == '(' || Ch(p) == ')') p++;
                        break;
                    case '.':
                        if (ctx.TokenStart > 0)
                        {
                            // A word before a dot comes back as a table name with p left on the
                            // dot; the next call then sets DotStart, so in T."F" the quoted F
                            // comes back as a field name.
                            Token = SQL.Substring(ctx.TokenStart - 1, p - ctx.TokenStart);
                            result = TSQLToken.stTableName;
                            ApplyIdentifierCase(result, ref Token, idOption);
                            return result;
                        }
                        ctx.DotStart = true;
                        p++;
                        break;
                    case '=':
                    case '<':
                    case '>':
                        if (ctx.TokenStart > 0)
                            return Finish(ref p, ref ctx, out Token);
                        ctx.TokenStart = p;
                        while (Ch(p) == '=' || Ch(p) == '<' || Ch(p) == '>') p++;
                        Token = SQL.Substring(ctx.TokenStart - 1, p - ctx.TokenStart);
                        return TSQLToken.stPredicate;
                    case '\0':
                        if (ctx.TokenStart > 0)
                            return Finish(ref p, ref ctx, out Token);
                        Token = "";
                        return TSQLToken.stEnd;
                    default:
                        // A digit starts a number only when no word is open and no dot came just
                        // before, so T1 and T.1 stay words while 3.14 reads as one number.
                        if (c >= '0' && c <= '9' && ctx.TokenStart <= 0 && !ctx.DotStart)
                        {
                            ctx.TokenStart = p;
                            while ((Ch(p) >= '0' && Ch(p) <= '9') || Ch(p) == '.') p++;
                            Token = SQL.Substring(ctx.TokenStart - 1, p - ctx.TokenStart);
                            return TSQLToken.stNumber;
                        }
                        MarkTokenStart(ref p, ref ctx);
                        p++;
                        break;
                }
            }
        }

        private static TSQLToken Finish(ref int p, ref SqlScanState ctx, out string Token)
        {
            // The word runs from TokenStart up to the character before p.
            string s = ctx.SQL.Substring(ctx.TokenStart - 1, p - ctx.TokenStart);
            // ClassifySqlToken receives p and the text by reference, so it can move p and rewrite
            // the text before case is applied.
            TSQLToken result = ClassifySqlToken(ref p, ref ctx, ref s);
            ApplyIdentifierCase(result, ref s, ctx.idOption);
            Token = s;
            return result;
        }

        /// <summary>
        /// The next part of a dotted origin such as DB."TABLE".FIELD from def.Current (1-based), without
        /// quotes; "" when none is left.
        /// </summary>
        internal static string icpNextIdent(ref ScanState def)
        {
            string s = def.Origin;
            // Skips the dots and any blanks or control characters between parts.
            while (def.Current <= def.Len && (s[def.Current - 1] == '.' || s[def.Current - 1] <= ' '))
                def.Current++;
            if (def.Current > def.Len)
                return "";
            int start;
            string result;
            if (s[def.Current - 1] == '"' || s[def.Current - 1] == '[')
            {
                char close = s[def.Current - 1] == '"' ? '"' : ']';
                start = ++def.Current;
                while (def.Current <= def.Len && s[def.Current - 1] != close) def.Current++;
                result = s.Substring(start - 1, def.Current - start);
                // Steps past the closing quote so the next call starts on the dot.
                def.Current++;
            }
            else
            {
                start = def.Current;
                while (def.Current <= def.Len && s[def.Current - 1] != '.') def.Current++;
                // Unquoted parts end at the next dot and are trimmed; DB."TABLE".FIELD yields DB,
                // TABLE and FIELD in turn, then an empty string.
                result = SysUtils.Trim(s.Substring(start - 1, def.Current - start));
            }
            return result;
        }
    }
}
