/*
 * Turns the filter expression text FText into tokens, one per NextToken call. Each call skips
 * blanks and comments from FSourcePtr, classifies what follows, and leaves the kind in FToken, the
 * text in FTokenString and the start in FTokenPtr. FPrevToken keeps the token before it, so a '-'
 * in front of a digit becomes part of a number only when no operand precedes it. Ch gives the
 * 1-based character, or '\0' past the end, and every scanning loop stops on that '\0', so no scan
 * runs beyond the text.
 */
namespace Elrevia.Vcl
{
    using Elrevia.Delphi;
    using Elrevia.Vcl.Units;

    public partial class TExprParser
    {
        /// <summary>
        /// Maps 1-based positions onto the string: position p reads FText[p - 1]. Any position past
        /// the end, or a null FText, yields '\0', which every loop treats as end of text.
        /// </summary>
        private char Ch(int p) => p <= (FText?.Length ?? 0) ? FText[p - 1] : '\0';

        private static bool IsIdentStart(char c) => char.IsLetter(c) || c == '_';
        /// <summary>
        /// Dots count as name characters, so a qualified name such as A.B is one symbol token.
        /// Digits may follow the first character but cannot start a name.
        /// </summary>
        private static bool IsIdentChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '.';

        /// <summary>
        /// Reads the token at FSourcePtr (1-based) into FToken/FTokenString, FTokenPtr marking its start:
        /// words (LIKE, IN, IS [NOT] NULL become operators), [bracketed names], 'quoted ''literals''',
        /// numbers (FNumericLit; a '-' after an operand is a minus), the operator signs and etEOF.
        /// Blanks and /* comments */ are skipped.
        /// </summary>
        internal void NextToken()
        {
            // Saved before FToken changes, so the number branch can tell whether the previous
            // token was an operand.
            FPrevToken = FToken;
            FTokenString = "";
            FNumericLit = false;
            int p = FSourcePtr;
            while (true)
            {
                while (Ch(p) != '\0' && Ch(p) <= ' ') p++;
                // A comment with no closing mark runs to end of text: the scan stops at '\0'
                // without stepping past it, so the next token is etEOF. The continue lets blanks
                // and further comments follow a comment.
                if (Ch(p) == '/' && Ch(p + 1) == '*')
                {
                    p += 2;
                    while (Ch(p) != '\0' && !(Ch(p) == '*' && Ch(p + 1) == '/')) p++;
                    if (Ch(p) != '\0') p += 2;
                    continue;
                }
                break;
            }
            FTokenPtr = p;
            char c = Ch(p);
            if (IsIdentStart(c))
            {
                while (IsIdentChar(Ch(p))) p++;
                FTokenString = Elrevia.Delphi.Units.System.Copy(FText, FTokenPtr, p - FTokenPtr);
                FToken = TExprToken.etSymbol;
                // CompareText makes keywords case-insensitive, so like, Like and LIKE all give
                // etLIKE. Every other word stays an etSymbol.
                if (SysUtils.CompareText(FTokenString, "LIKE") == 0)
                    FToken = TExprToken.etLIKE;
                else if (SysUtils.CompareText(FTokenString, "IN") == 0)
                    FToken = TExprToken.etIN;
                else if (SysUtils.CompareText(FTokenString, "IS") == 0)
                {
                    // IS also consumes the following words into this one token by advancing p. 'IS
                    // NULL' gives etISNULL, 'is not null' gives etISNOTNULL, and any other word is
                    // reported as an invalid keyword use.
                    string word = NextWord(ref p);
                    bool not = SysUtils.CompareText(word, "NOT") == 0;
                    if (not) word = NextWord(ref p);
                    if (SysUtils.CompareText(word, "NULL") != 0)
                        Db.DatabaseError(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), DBConsts.SInvalidKeywordUse), null);
                    FToken = not ? TExprToken.etISNOTNULL : TExprToken.etISNULL;
                }
            }
            else if (c == '[' || c == '"')
            {
                // A name may be enclosed in [] or in double quotes. There is no escape inside it,
                // so the first closing character ends the name.
                char close = c == '[' ? ']' : '"';
                p++;
                while (Ch(p) != '\0' && Ch(p) != close) p++;
                if (Ch(p) == '\0')
                    Db.DatabaseError(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), DBConsts.SExprNameError), null);
                // The delimiters are left out: for "[AB]", FTokenPtr is 1 and p is 4, so
                // Copy(FText, 2, 2) gives AB.
                FTokenString = Elrevia.Delphi.Units.System.Copy(FText, FTokenPtr + 1, p - FTokenPtr - 1);
                p++;
                FToken = TExprToken.etName;
            }
            else if (c == '\'')
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                p++;
                while (true)
                {
                    if (Ch(p) == '\0')
                        Db.DatabaseError(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), DBConsts.SExprStringError), null);
                    // A doubled quote stands for one quote character: the first is skipped and the
                    // second is appended, so 'it''s' yields it's. A single quote that is not
                    // followed by another ends the literal.
                    if (Ch(p) == '\'')
                    {
                        if (Ch(p + 1) != '\'') { p++; break; }
                        p++;
                    }
                    sb.Append(Ch(p));
                    p++;
                }
                FTokenString = sb.ToString();
                FToken = TExprToken.etLiteral;
            }
            else if ((c >= '0' && c <= '9') || (c == '-' && Ch(p + 1) >= '0' && Ch(p + 1) <= '9' && !IsOperand(FPrevToken)))
            {
                // A '-' starts a number only when a digit follows and the previous token is not an
                // operand. In 'A -1' it is subtraction; in '= -1' or '(-1' it belongs to the
                // literal.
                p++;
                // The current decimal separator is accepted as well as '.'. Appending '.' keeps
                // index 0 valid when FDecimalSeparator is empty.
                char sep = (FDecimalSeparator + ".")[0];
                while ((Ch(p) >= '0' && Ch(p) <= '9') || Ch(p) == sep || Ch(p) == '.') p++;
                // An exponent is taken only when E is followed by a digit, or by a sign and then a
                // digit; otherwise the E is left for the next token. For 1.5E-3 the pointer skips
                // 'E-' and then the run of digits.
                if ((Ch(p) == 'e' || Ch(p) == 'E') && (char.IsDigit(Ch(p + 1)) || ((Ch(p + 1) == '-' || Ch(p + 1) == '+') && char.IsDigit(Ch(p + 2)))))
                {
                    p += 2;
                    while (char.IsDigit(Ch(p))) p++;
                }
                FTokenString = Elrevia.Delphi.Units.System.Copy(FText, FTokenPtr, p - FTokenPtr);
                FToken = TExprToken.etLiteral;
                // Marks this etLiteral as a number, since quoted strings use the same token kind.
                FNumericLit = true;
            }
            else
            {
                // Advancing before the switch makes each single-character sign one position long.
                // The two-character operators <>, <= and >= advance once more.
                p++;
                switch (c)
                {
                    // At end of text the pointer stays where it is, so repeated calls keep
                    // returning etEOF.
                    case '\0': FToken = TExprToken.etEOF; p = FTokenPtr; break;
                    case '(': FToken = TExprToken.etLParen; break;
                    case ')': FToken = TExprToken.etRParen; break;
                    case ',': FToken = TExprToken.etComma; break;
                    case '=': FToken = TExprToken.etEQ; break;
                    case '+': FToken = TExprToken.etADD; break;
                    case '-': FToken = TExprToken.etSUB; break;
                    case '*': FToken = TExprToken.etMUL; break;
                    case '/': FToken = TExprToken.etDIV; break;
                    case '<':
                        if (Ch(p) == '>') { p++; FToken = TExprToken.etNE; }
                        else if (Ch(p) == '=') { p++; FToken = TExprToken.etLE; }
                        else FToken = TExprToken.etLT;
                        break;
                    case '>':
                        if (Ch(p) == '=') { p++; FToken = TExprToken.etGE; }
                        else FToken = TExprToken.etGT;
                        break;
                    default:
                        // FSourcePtr is moved past the offending character before the error call,
                        // so the parser's position already lies after it.
                        FSourcePtr = p;
                        Db.DatabaseErrorFmt(Elrevia.Delphi.Units.System.LoadResString(typeof(DBConsts), DBConsts.SExprInvalidChar), new object[] { c.ToString() }, null);
                        break;
                }
            }
            FSourcePtr = p;
        }

        /// <summary>
        /// Tokens that end an operand. After one of these, a '-' is binary subtraction, not a sign.
        /// </summary>
        private static bool IsOperand(TExprToken T) =>
            T == TExprToken.etLiteral || T == TExprToken.etName || T == TExprToken.etSymbol || T == TExprToken.etRParen;

        /// <summary>
        /// Skips blanks, but not comments, and returns the next run of name characters, advancing
        /// the caller's position. It returns an empty string when no word follows.
        /// </summary>
        private string NextWord(ref int p)
        {
            while (Ch(p) != '\0' && Ch(p) <= ' ') p++;
            int start = p;
            while (IsIdentChar(Ch(p))) p++;
            return Elrevia.Delphi.Units.System.Copy(FText, start, p - start);
        }
    }
}
