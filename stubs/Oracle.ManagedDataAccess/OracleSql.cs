// Part of the Oracle stand-in: translates Oracle SQL into SQLite SQL, token by token
// ('' as NULL, session-format date literals, SYSDATE, DUAL, schema prefixes, || with
// NULL as '', ROWNUM, (+) outer joins, LISTAGG, FETCH NEXT, :name binds).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSql
    {
        internal enum Kind { Space, Comment, Text, Quoted, Number, Word, Bind, Symbol }

        internal sealed class Token
        {
            public Kind Kind;
            public string Text;
            public Token(Kind tnKind, string tcText) { Kind = tnKind; Text = tcText; }
            public bool Is(string tcWord) => (Kind == Kind.Word || Kind == Kind.Symbol) && string.Equals(Text, tcWord, StringComparison.OrdinalIgnoreCase);
            public override string ToString() => Text;
        }

        internal sealed class Translation
        {
            public string Sql;
            public List<string> Binds = new List<string>();
            public List<string> Parameters = new List<string>();
            public ISet<string> QuotedNames = new HashSet<string>();
            public IDictionary<string, string> CastTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); // column alias -> CAST's target type
        }

        private static readonly string[] maClauses = { "SELECT", "FROM", "WHERE", "GROUP", "HAVING", "ORDER", "CONNECT", "START", "UNION", "EXCEPT", "INTERSECT", "FETCH" };

        #region Tokens
        internal static List<Token> Tokenize(string tcSql)
        {
            List<Token> laTokens = new List<Token>();
            int lnPos = 0;
            while (lnPos < tcSql.Length)
            {
                char lcChar = tcSql[lnPos];
                int lnStart = lnPos;
                Kind lnKind;
                if (char.IsWhiteSpace(lcChar)) { while (lnPos < tcSql.Length && char.IsWhiteSpace(tcSql[lnPos])) lnPos++; lnKind = Kind.Space; }
                else if (lcChar == '-' && At(tcSql, lnPos + 1) == '-') { while (lnPos < tcSql.Length && tcSql[lnPos] != '\n') lnPos++; lnKind = Kind.Comment; }
                else if (lcChar == '/' && At(tcSql, lnPos + 1) == '*') { int lnEnd = tcSql.IndexOf("*/", lnPos + 2, StringComparison.Ordinal); lnPos = lnEnd < 0 ? tcSql.Length : lnEnd + 2; lnKind = Kind.Comment; }
                else if (lcChar == '\'' || lcChar == '"')
                {
                    // Only '...' and "..." with doubled inner quotes are read. Oracle's
                    // alternative quoting q'[...]' is not, so its q comes out as a separate word
                    // token in front of an ordinary string.
                    lnPos++;
                    while (lnPos < tcSql.Length && !(tcSql[lnPos] == lcChar && At(tcSql, lnPos + 1) != lcChar)) lnPos += tcSql[lnPos] == lcChar ? 2 : 1;
                    if (lnPos >= tcSql.Length) throw new OracleException(lcChar == '\'' ? "ORA-01756: quoted string not properly terminated" : "ORA-01740: missing double quote in identifier");
                    lnPos = Math.Min(lnPos + 1, tcSql.Length);
                    lnKind = lcChar == '\'' ? Kind.Text : Kind.Quoted;
                }
                else if (char.IsDigit(lcChar) || (lcChar == '.' && char.IsDigit(At(tcSql, lnPos + 1))))
                {
                    while (lnPos < tcSql.Length && (char.IsDigit(tcSql[lnPos]) || tcSql[lnPos] == '.')) lnPos++;
                    if (lnPos < tcSql.Length && (tcSql[lnPos] == 'e' || tcSql[lnPos] == 'E') && char.IsDigit(At(tcSql, lnPos + 1))) { lnPos++; while (lnPos < tcSql.Length && char.IsDigit(tcSql[lnPos])) lnPos++; }
                    lnKind = Kind.Number;
                }
                else if (IsWordChar(lcChar)) { while (lnPos < tcSql.Length && (IsWordChar(tcSql[lnPos]) || char.IsDigit(tcSql[lnPos]))) lnPos++; lnKind = Kind.Word; }
                else if (lcChar == ':' && (IsWordChar(At(tcSql, lnPos + 1)) || char.IsDigit(At(tcSql, lnPos + 1)))) { lnPos++; while (lnPos < tcSql.Length && (IsWordChar(tcSql[lnPos]) || char.IsDigit(tcSql[lnPos]))) lnPos++; lnKind = Kind.Bind; }
                else
                {
                    string lcTwo = lnPos + 1 < tcSql.Length ? tcSql.Substring(lnPos, 2) : string.Empty;
                    lnPos += lcTwo == "||" || lcTwo == "<=" || lcTwo == ">=" || lcTwo == "<>" || lcTwo == "!=" ? 2 : 1;
                    lnKind = Kind.Symbol;
                }
                laTokens.Add(new Token(lnKind, tcSql.Substring(lnStart, lnPos - lnStart)));
            }
            return laTokens;
        }

        private static char At(string tcText, int tnPos) => tnPos < tcText.Length ? tcText[tnPos] : '\0';
        private static bool IsWordChar(char tcChar) => char.IsLetter(tcChar) || tcChar == '_' || tcChar == '$' || tcChar == '#';
        private static string Join(IEnumerable<Token> taTokens) => string.Concat(taTokens.Select(t => t.Text));

        /// <summary>Index of the next (or previous) token that is not space or comment.</summary>
        internal static int Next(List<Token> t, int i) { i++; while (i < t.Count && (t[i].Kind == Kind.Space || t[i].Kind == Kind.Comment)) i++; return i; }
        internal static int Prev(List<Token> t, int i) { i--; while (i >= 0 && (t[i].Kind == Kind.Space || t[i].Kind == Kind.Comment)) i--; return i; }
        private static bool IsAt(List<Token> t, int i, string tcWord) => i >= 0 && i < t.Count && t[i].Is(tcWord);

        /// <summary>Index of the parenthesis matching the one at i (either direction).</summary>
        internal static int Match(List<Token> t, int i)
        {
            int lnStep = t[i].Text == "(" ? 1 : -1, lnDepth = 0;
            for (int j = i; j >= 0 && j < t.Count; j += lnStep)
            {
                if (t[j].Text == "(") lnDepth += lnStep;
                else if (t[j].Text == ")") lnDepth -= lnStep;
                if (lnDepth == 0) return j;
            }
            return lnStep > 0 ? t.Count - 1 : 0;
        }
        #endregion

        /// <summary>Splits a `BEGIN ... END;` block of plain statements; any other text is one statement.</summary>
        internal static List<string> SplitBlock(string tcSql)
        {
            List<Token> t = Tokenize(tcSql ?? string.Empty);
            int lnFirst = Next(t, -1);
            List<string> laStatements = new List<string>();
            if (!IsAt(t, lnFirst, "BEGIN")) { laStatements.Add(tcSql); return laStatements; }
            int lnLast = Prev(t, t.Count);
            if (IsAt(t, lnLast, ";")) lnLast = Prev(t, lnLast);
            if (IsAt(t, lnLast, "END")) t = t.GetRange(lnFirst + 1, lnLast - lnFirst - 1);
            StringBuilder loCurrent = new StringBuilder();
            foreach (Token loToken in t)
            {
                if (loToken.Text == ";") { laStatements.Add(loCurrent.ToString()); loCurrent.Clear(); }
                else loCurrent.Append(loToken.Text);
            }
            laStatements.Add(loCurrent.ToString());
            return laStatements.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        }

        internal static Translation Translate(string tcSql, bool tlBindbyname)
        {
            Translation loResult = new Translation();
            List<Token> t = Tokenize(OracleMerge.Rewrite(tcSql).Trim().TrimEnd(';'));
            foreach (Token loToken in t.Where(x => x.Kind == Kind.Quoted)) loResult.QuotedNames.Add(loToken.Text.Trim('"'));

            for (int i = 0; i < t.Count; i++)
            {
                Token k = t[i];
                if (k.Kind == Kind.Text && k.Text == "''") k.Text = i + 1 < t.Count && t[i + 1].Kind == Kind.Word ? "NULL " : "NULL"; // ''ALIAS
                else if (k.Kind == Kind.Text && OracleFunctions.TryParseSessionDate(k.Text.Substring(1, k.Text.Length - 2).Replace("''", "'"), out DateTime ldDate))
                    k.Text = OracleFunctions.Encode(ldDate).ToString("R", CultureInfo.InvariantCulture);
                else if (k.Is("SYSDATE")) k.Text = "ORA_SYSDATE()";
                else if (k.Is("CAST") && IsAt(t, Next(t, i), "("))
                {
                    int lnClose = Match(t, Next(t, i)), lnAs = Next(t, i) + 1, lnAlias = Next(t, lnClose);
                    while (lnAs < lnClose && !t[lnAs].Is("AS")) lnAs = t[lnAs].Text == "(" ? Match(t, lnAs) + 1 : lnAs + 1;
                    if (IsAt(t, lnAlias, "AS")) lnAlias = Next(t, lnAlias);
                    if (lnAs < lnClose && lnAlias < t.Count && (t[lnAlias].Kind == Kind.Word || t[lnAlias].Kind == Kind.Quoted))
                        loResult.CastTypes[t[lnAlias].Text.Trim('"')] = t[Next(t, lnAs)].Text.ToUpperInvariant();
                }
                else if (k.Kind == Kind.Symbol && k.Text == "/") k.Text = "* 1.0 /"; // Oracle divides as numbers, never as integers
                else if (k.Is("LISTAGG"))
                {
                    // The measure goes in as Oracle's text (a date in the session format); NULLs stay out.
                    k.Text = "group_concat";
                    // Oracle's LISTAGG fails with ORA-01489 when the result grows past the
                    // VARCHAR2 limit. The group_concat it becomes here has no such limit, and an
                    // ON OVERFLOW clause is not translated.
                    int lnOpen = Next(t, i);
                    if (!IsAt(t, lnOpen, "(")) continue;
                    int lnArg = IsAt(t, Next(t, lnOpen), "DISTINCT") ? Next(t, lnOpen) : lnOpen, lnEnd = lnArg + 1;
                    while (lnEnd < t.Count && t[lnEnd].Text != "," && t[lnEnd].Text != ")") lnEnd = t[lnEnd].Text == "(" ? Match(t, lnEnd) + 1 : lnEnd + 1;
                    t.Insert(lnEnd, new Token(Kind.Symbol, ")"));
                    t.Insert(lnArg + 1, new Token(Kind.Symbol, "("));
                    t.Insert(lnArg + 1, new Token(Kind.Word, "ORA_LISTVAL"));
                }
                else if (k.Is("WITHIN") && IsAt(t, Next(t, i), "GROUP") && IsAt(t, Next(t, Next(t, i)), "("))
                {
                    // Its ORDER BY goes inside group_concat's parentheses.
                    int lnOpen = Next(t, Next(t, i)), lnClose = Match(t, lnOpen), lnInto = Prev(t, i);
                    List<Token> loOrder = t.GetRange(lnOpen + 1, lnClose - lnOpen - 1);
                    t.RemoveRange(i, lnClose - i + 1);
                    t.InsertRange(lnInto, loOrder);
                    t.Insert(lnInto, new Token(Kind.Space, " "));
                    i = lnInto;
                }
                else if (k.Is("GENERATED") && t.Skip(i).FirstOrDefault(x => x.Is("IDENTITY") || x.Text == "," || x.Text == ")") is Token loIdentity && loIdentity.Is("IDENTITY"))
                {
                    // NUMBER GENERATED ... AS IDENTITY [PRIMARY KEY]: SQLite's own row id.
                    int lnEnd = t.IndexOf(loIdentity, i);
                    if (IsAt(t, Next(t, lnEnd), "PRIMARY")) lnEnd = Next(t, Next(t, lnEnd));
                    // Oracle's GENERATED ALWAYS AS IDENTITY rejects an explicit value on insert
                    // with ORA-32795. Everything from GENERATED to IDENTITY is dropped here,
                    // including ALWAYS or BY DEFAULT, and SQLite's INTEGER PRIMARY KEY
                    // AUTOINCREMENT accepts an explicit value.
                    t.RemoveRange(i, lnEnd - i + 1);
                    t.Insert(i, new Token(Kind.Word, "PRIMARY KEY AUTOINCREMENT"));
                    if (IsAt(t, Prev(t, i), "NUMBER")) t[Prev(t, i)].Text = "INTEGER";
                }
                else if (k.Is("DUAL") && IsAt(t, Prev(t, i), "FROM"))
                {
                    int lnFrom = Prev(t, i);
                    t.RemoveRange(lnFrom, i - lnFrom + 1);
                    i = lnFrom - 1;
                }
                else if (k.Kind == Kind.Word && IsAt(t, i + 1, ".") && i + 2 < t.Count && t[i + 2].Kind == Kind.Word && IsSchemaPrefix(t, i))
                {
                    // Oracle keeps tables of different schemas apart. Once the prefix is dropped,
                    // s1.orders and s2.orders both name orders in the translated SQL.
                    t.RemoveRange(i, 2);
                    i--;
                }
            }

            OracleKeep.Rewrite(t);
            OracleOrderBy.NameColumns(t);
            OracleRowValues.Rewrite(t);
            RewriteOrder(t);
            RewriteNumberCompare(t);
            OracleCollections.Rewrite(t);
            CheckCaseValues(t);
            RewriteConcat(t);
            RewriteFetch(t);
            RewriteCompoundBlocks(t);
            for (int i = t.Count - 1; i >= 0; i--)
                if (t[i].Is("SELECT")) RewriteSelect(t, i);

            StringBuilder loSql = new StringBuilder();
            Dictionary<string, string> laNamed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Token k in t)
            {
                if (k.Kind != Kind.Bind) { loSql.Append(k.Text); continue; }
                string lcName = k.Text.Substring(1);
                if (tlBindbyname)
                {
                    if (!laNamed.TryGetValue(lcName, out string lcParameter))
                    {
                        lcParameter = "b" + laNamed.Count;
                        laNamed.Add(lcName, lcParameter);
                        loResult.Binds.Add(lcName);
                        loResult.Parameters.Add(lcParameter);
                    }
                    loSql.Append(':').Append(lcParameter);
                }
                else
                {
                    string lcParameter = "p" + loResult.Parameters.Count;
                    loResult.Binds.Add(lcName);
                    loResult.Parameters.Add(lcParameter);
                    loSql.Append(':').Append(lcParameter);
                }
            }
            loResult.Sql = loSql.ToString();
            return loResult;
        }

        /// <summary>A `schema.` before a table name: after FROM/JOIN/INTO/UPDATE/TABLE/VIEW or a comma of a FROM list, or the head of a three-part name.</summary>
        private static bool IsSchemaPrefix(List<Token> t, int i)
        {
            if (i + 4 < t.Count && t[i + 3].Text == "." && t[i + 4].Kind == Kind.Word && !IsAt(t, i - 1, ".")) return true;
            if (IsAt(t, i - 1, ".")) return false;
            int p = Prev(t, i);
            if (p < 0) return false;
            if (t[p].Is("FROM") || t[p].Is("JOIN") || t[p].Is("INTO") || t[p].Is("UPDATE") || t[p].Is("TABLE") || t[p].Is("VIEW") || t[p].Is("USING") || t[p].Is("EXISTS")) return true;
            if (t[p].Text != ",") return false;
            for (int j = p - 1, lnDepth = 0; j >= 0; j--)
            {
                if (t[j].Text == ")") lnDepth++;
                else if (t[j].Text == "(") { if (lnDepth == 0) return false; lnDepth--; }
                else if (lnDepth == 0 && t[j].Kind == Kind.Word && maClauses.Contains(t[j].Text.ToUpperInvariant())) return t[j].Is("FROM");
            }
            return false;
        }

        #region || with NULL as '', and NULL when every part is
        private static void RewriteConcat(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Text != "||") continue;
                int lnLeft = PrimaryStart(t, Prev(t, i));
                int lnLeftend = Prev(t, i);
                if (!(lnLeftend >= 0 && t[lnLeftend].Text == ")" && IsAt(t, lnLeft, "ORA_STR")))
                {
                    t.Insert(lnLeftend + 1, new Token(Kind.Symbol, ")"));
                    t.Insert(lnLeft, new Token(Kind.Symbol, "("));
                    t.Insert(lnLeft, new Token(Kind.Word, "ORA_STR"));
                    t.Insert(lnLeft, new Token(Kind.Symbol, "("));
                    t.Insert(lnLeft, new Token(Kind.Word, "NULLIF")); // the whole chain: '' is NULL
                    i += 5;
                }
                int lnRight = Next(t, i);
                int lnRightend = PrimaryEnd(t, lnRight);
                t.Insert(lnRightend + 1, new Token(Kind.Symbol, ")"));
                t.Insert(lnRight, new Token(Kind.Symbol, "("));
                t.Insert(lnRight, new Token(Kind.Word, "ORA_STR"));
                if (!IsAt(t, Next(t, lnRightend + 3), "||"))
                    t.InsertRange(lnRightend + 4, new[] { new Token(Kind.Symbol, ","), new Token(Kind.Text, "''"), new Token(Kind.Symbol, ")") });
            }
        }

        private static int PrimaryStart(List<Token> t, int i)
        {
            if (i < 0) return 0;
            if (t[i].Text == ")")
            {
                i = Match(t, i);
                int p = Prev(t, i);
                if (p >= 0 && t[p].Kind == Kind.Word && !IsKeyword(t[p])) i = p;
            }
            else if (t[i].Is("END"))
            {
                for (int lnDepth = 0; i >= 0; i--)
                {
                    if (t[i].Is("END")) lnDepth++;
                    else if (t[i].Is("CASE") && --lnDepth == 0) break;
                }
            }
            while (i >= 2 && t[i - 1].Text == "." && (t[i - 2].Kind == Kind.Word || t[i - 2].Kind == Kind.Quoted)) i -= 2;
            return i;
        }

        private static int PrimaryEnd(List<Token> t, int i)
        {
            if (i >= t.Count) return t.Count - 1;
            if (t[i].Text == "-" || t[i].Text == "+") i = Next(t, i);
            if (t[i].Text == "(") return Match(t, i);
            if (t[i].Is("CASE"))
            {
                for (int lnDepth = 0; i < t.Count; i++)
                {
                    if (t[i].Is("CASE")) lnDepth++;
                    else if (t[i].Is("END") && --lnDepth == 0) return i;
                }
                return t.Count - 1;
            }
            while (i + 2 < t.Count && t[i + 1].Text == "." && (t[i + 2].Kind == Kind.Word || t[i + 2].Kind == Kind.Quoted)) i += 2;
            int n = Next(t, i);
            if (t[i].Kind == Kind.Word && n < t.Count && t[n].Text == "(") return Match(t, n);
            return i;
        }

        private static bool IsKeyword(Token k) => k.Is("AND") || k.Is("OR") || k.Is("NOT") || k.Is("IN") || k.Is("SELECT") || k.Is("WHERE") || k.Is("ON") || k.Is("THEN") || k.Is("ELSE") || k.Is("WHEN") || k.Is("EXISTS");
        #endregion

        /// <summary>`column op number`: Oracle compares a character column with a number as a number
        /// (firmnumber = 001 matches '001'); the column goes through ORA_NUM, which turns numeric text into a number.</summary>
        private static void RewriteNumberCompare(List<Token> t)
        {
            string[] laOperators = { "=", "<>", "!=", "<", ">", "<=", ">=" };
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind != Kind.Symbol || !laOperators.Contains(t[i].Text)) continue;
                int n = Next(t, i);
                if (IsAt(t, n, "-")) n = Next(t, n);
                int lnEnd = Prev(t, i);
                if (n < t.Count && t[n].Kind == Kind.Bind && IsNumericNvl(t, lnEnd))
                {
                    // NVL(column, 0) = :bind: Oracle reads the bound text as a number.
                    t.Insert(n + 1, new Token(Kind.Symbol, ")"));
                    t.Insert(n, new Token(Kind.Symbol, "("));
                    t.Insert(n, new Token(Kind.Word, "ORA_NUM"));
                    continue;
                }
                if (n >= t.Count || t[n].Kind != Kind.Number || lnEnd < 0 || t[lnEnd].Kind != Kind.Word || IsKeyword(t[lnEnd]) || t[lnEnd].Is("ROWNUM") || t[lnEnd].Is("LEVEL")) continue;
                int lnStart = lnEnd;
                while (lnStart >= 2 && t[lnStart - 1].Text == "." && t[lnStart - 2].Kind == Kind.Word) lnStart -= 2;
                int p = Prev(t, lnStart);
                // Only the form column op number-literal is wrapped, and only after WHERE, AND,
                // OR, ON, WHEN, NOT, HAVING or an opening parenthesis. Oracle converts a character
                // column to a number the same way in any position and on either side, as in 001 =
                // firmnumber, which is left as it is here.
                if (!(p < 0 || t[p].Text == "(" || t[p].Is("WHERE") || t[p].Is("AND") || t[p].Is("OR") || t[p].Is("ON") || t[p].Is("WHEN") || t[p].Is("NOT") || t[p].Is("HAVING"))) continue;
                t.Insert(lnEnd + 1, new Token(Kind.Symbol, ")"));
                t.Insert(lnStart, new Token(Kind.Symbol, "("));
                t.Insert(lnStart, new Token(Kind.Word, "ORA_NUM"));
                i += 3;
            }
        }

        private static bool IsNumericNvl(List<Token> t, int tnClose) =>
            tnClose > 0 && t[tnClose].Text == ")" && IsAt(t, Prev(t, Match(t, tnClose)), "NVL") && t[Prev(t, tnClose)].Kind == Kind.Number;

        /// <summary>A condition as the value of a CASE branch (THEN a = 0) is not SQL in Oracle: ORA-00905.</summary>
        private static void CheckCaseValues(List<Token> t)
        {
            string[] laComparisons = { "=", "<", ">", "<=", ">=", "<>", "!=" };
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("CASE")) continue;
                bool llValue = false;
                for (int j = i + 1, lnDepth = 0; j < t.Count; j++)
                {
                    if (t[j].Text == "(") { j = Match(t, j); continue; }
                    if (t[j].Text == ")") break;
                    if (t[j].Is("CASE")) lnDepth++;
                    else if (t[j].Is("END") && lnDepth-- == 0) break;
                    else if (lnDepth > 0) continue;
                    else if (t[j].Is("THEN") || t[j].Is("ELSE")) llValue = true;
                    else if (t[j].Is("WHEN")) llValue = false;
                    else if (llValue && t[j].Kind == Kind.Symbol && laComparisons.Contains(t[j].Text))
                        throw new OracleException("ORA-00905: missing keyword");
                }
            }
        }

        /// <summary>ORDER BY: Oracle puts NULLs last ascending and first descending (SQLite the opposite).</summary>
        private static void RewriteOrder(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("ORDER") || !IsAt(t, Next(t, i), "BY")) continue;
                for (int j = Next(t, Next(t, i)); ; j++)
                {
                    if (j < t.Count && t[j].Text == "(") { j = Match(t, j); continue; }
                    bool llEnd = j >= t.Count || t[j].Text == ")" || t[j].Text == ";" || (t[j].Kind == Kind.Word && maClauses.Contains(t[j].Text.ToUpperInvariant()));
                    if (!llEnd && t[j].Text != ",") continue;
                    int lnLast = Prev(t, j);
                    if (!IsAt(t, Prev(t, lnLast), "NULLS")) { t.Insert(lnLast + 1, new Token(Kind.Word, IsAt(t, lnLast, "DESC") ? " NULLS FIRST" : " NULLS LAST")); j++; }
                    if (llEnd) break;
                }
            }
        }

        /// <summary>FETCH FIRST/NEXT n ROWS ONLY → LIMIT n.</summary>
        private static void RewriteFetch(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("FETCH")) continue;
                // Only FETCH FIRST|NEXT n ROWS ONLY with a literal n becomes LIMIT n. Oracle also
                // accepts OFFSET ... ROWS before it, a bind variable for n, PERCENT and WITH TIES,
                // and these are left untranslated.
                int n = Next(t, Next(t, i)), lnRows = Next(t, n), lnOnly = Next(t, lnRows);
                if (n < t.Count && t[n].Kind == Kind.Number && IsAt(t, lnOnly, "ONLY"))
                {
                    string lcCount = t[n].Text;
                    t.RemoveRange(i, lnOnly - i + 1);
                    t.Insert(i, new Token(Kind.Word, "LIMIT " + lcCount));
                }
            }
        }

        /// <summary>Oracle's parenthesised query blocks of a compound query, (SELECT ...) UNION (SELECT ...): SQLite takes them bare.</summary>
        private static void RewriteCompoundBlocks(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Text != "(" || !IsAt(t, Next(t, i), "SELECT")) continue;
                int lnClose = Match(t, i), lnPrev = Prev(t, i);
                bool llBlockAfter = IsSetOperator(t, lnPrev) || (IsAt(t, lnPrev, "ALL") && IsSetOperator(t, Prev(t, lnPrev)));
                bool llBlockBefore = IsSetOperator(t, Next(t, lnClose)) && (lnPrev < 0 || t[lnPrev].Text == "(" || t[lnPrev].Is("AS"));
                if (!llBlockAfter && !llBlockBefore) continue;
                t[i] = new Token(Kind.Space, " ");
                t[lnClose] = new Token(Kind.Space, " ");
            }
        }

        private static bool IsSetOperator(List<Token> t, int i) => IsAt(t, i, "UNION") || IsAt(t, i, "INTERSECT") || IsAt(t, i, "EXCEPT") || IsAt(t, i, "MINUS");

        #region SELECT scopes: ROWNUM and (+) outer joins
        private static void RewriteSelect(List<Token> t, int tnSelect)
        {
            int lnEnd = tnSelect;
            int lnFrom = -1, lnWhere = -1, lnWhereend = -1;
            for (int j = tnSelect + 1; j < t.Count; j++)
            {
                if (t[j].Text == "(") { j = lnEnd = Match(t, j); continue; }
                if (t[j].Text == ")" || t[j].Text == ";") break;
                if (t[j].Kind == Kind.Word && maClauses.Contains(t[j].Text.ToUpperInvariant()))
                {
                    if (t[j].Is("UNION") || t[j].Is("EXCEPT") || t[j].Is("INTERSECT")) break;
                    if (t[j].Is("FROM") && lnFrom < 0) lnFrom = j;
                    else if (t[j].Is("WHERE") && lnWhere < 0) lnWhere = j;
                    else if (lnWhere >= 0 && lnWhereend < 0) lnWhereend = j;
                }
                if (t[j].Is("LIMIT") || t[j].Text.StartsWith("LIMIT ", StringComparison.OrdinalIgnoreCase)) { if (lnWhere >= 0 && lnWhereend < 0) lnWhereend = j; }
                lnEnd = j;
            }
            if (lnWhere >= 0 && lnWhereend < 0) lnWhereend = lnEnd + 1;

            string lcLimit = null;
            if (lnWhere >= 0)
            {
                List<List<Token>> laConditions = SplitAnd(t.GetRange(lnWhere + 1, lnWhereend - lnWhere - 1));
                List<List<Token>> laKept = new List<List<Token>>();
                Dictionary<string, List<List<Token>>> laOuter = new Dictionary<string, List<List<Token>>>(StringComparer.OrdinalIgnoreCase);
                foreach (List<Token> laCondition in laConditions)
                {
                    string lcRownum = RownumLimit(laCondition);
                    if (lcRownum != null) { lcLimit = lcRownum; continue; }
                    string lcOptional = OuterTable(laCondition);
                    if (lcOptional != null)
                    {
                        if (laCondition.Any(k => k.Is("SELECT"))) throw new OracleException("ORA-01799: a column may not be outer-joined to a subquery");
                        if (!laOuter.ContainsKey(lcOptional)) laOuter[lcOptional] = new List<List<Token>>();
                        laOuter[lcOptional].Add(laCondition);
                        continue;
                    }
                    laKept.Add(laCondition);
                }
                if (lcLimit != null || laOuter.Count > 0)
                {
                    List<Token> laWhere = new List<Token>();
                    if (laKept.Count > 0)
                    {
                        laWhere.Add(new Token(Kind.Space, " "));
                        for (int c = 0; c < laKept.Count; c++)
                        {
                            if (c > 0) laWhere.Add(new Token(Kind.Word, " AND "));
                            laWhere.AddRange(laKept[c]);
                        }
                        laWhere.Add(new Token(Kind.Space, " "));
                    }
                    else laWhere.Add(new Token(Kind.Word, " 1=1 "));
                    t.RemoveRange(lnWhere + 1, lnWhereend - lnWhere - 1);
                    t.InsertRange(lnWhere + 1, laWhere);
                    if (laOuter.Count > 0 && lnFrom >= 0) RewriteFrom(t, lnFrom, lnWhere, laOuter);
                }
            }

            // ROWNUM left in the select list numbers the rows.
            for (int j = tnSelect + 1; j < t.Count; j++)
            {
                if (t[j].Text == "(") { j = Match(t, j); continue; }
                if (t[j].Text == ")" || t[j].Is("FROM") || t[j].Text == ";") break;
                if (t[j].Is("ROWNUM")) t[j].Text = "ROW_NUMBER() OVER ()";
            }
            if (lcLimit != null)
            {
                // Oracle assigns ROWNUM before its ORDER BY, so WHERE ROWNUM <= 5 ORDER BY x sorts
                // five arbitrary rows. This LIMIT goes at the end of the scope, after ORDER BY,
                // and so keeps the first five rows in sorted order.
                int lnClose = ScopeEnd(t, tnSelect);
                t.Insert(lnClose, new Token(Kind.Word, " LIMIT " + lcLimit + " "));
            }
        }

        private static int ScopeEnd(List<Token> t, int tnSelect)
        {
            for (int j = tnSelect + 1; j < t.Count; j++)
            {
                if (t[j].Text == "(") { j = Match(t, j); continue; }
                if (t[j].Text == ")" || t[j].Text == ";" || t[j].Is("UNION") || t[j].Is("EXCEPT") || t[j].Is("INTERSECT")) return j;
            }
            return t.Count;
        }

        /// <summary>Top-level AND conjuncts (the AND of a BETWEEN stays inside its condition).</summary>
        private static List<List<Token>> SplitAnd(List<Token> taTokens)
        {
            List<List<Token>> laConditions = new List<List<Token>>();
            List<Token> laCurrent = new List<Token>();
            bool llBetween = false, llOr = false;
            for (int j = 0; j < taTokens.Count; j++)
            {
                Token k = taTokens[j];
                if (k.Text == "(") { int m = Match(taTokens, j); laCurrent.AddRange(taTokens.GetRange(j, m - j + 1)); j = m; continue; }
                if (k.Is("BETWEEN")) llBetween = true;
                if (k.Is("OR")) llOr = true;
                if (k.Is("AND"))
                {
                    if (llBetween) llBetween = false;
                    else { laConditions.Add(laCurrent); laCurrent = new List<Token>(); continue; }
                }
                laCurrent.Add(k);
            }
            laConditions.Add(laCurrent);
            // With a top-level OR, the whole WHERE is kept as one condition. Oracle rejects (+) in
            // an operand of OR with ORA-01719, but here such a WHERE, if it holds a (+), becomes
            // the ON of a single LEFT JOIN.
            if (llOr) return new List<List<Token>> { taTokens };
            return laConditions;
        }

        private static string RownumLimit(List<Token> taCondition)
        {
            List<Token> c = taCondition.Where(k => k.Kind != Kind.Space && k.Kind != Kind.Comment).ToList();
            if (c.Count != 3 || !c[0].Is("ROWNUM") || c[2].Kind != Kind.Number) return null;
            int lnValue = int.Parse(c[2].Text, CultureInfo.InvariantCulture);
            switch (c[1].Text)
            {
                case "=": return lnValue == 1 ? "1" : "0";
                case "<=": return lnValue.ToString(CultureInfo.InvariantCulture);
                case "<": return (lnValue - 1).ToString(CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>The alias marked (+) in a condition (the (+) is removed); null if none.</summary>
        private static string OuterTable(List<Token> taCondition)
        {
            string lcAlias = null;
            for (int j = 0; j + 2 < taCondition.Count; j++)
            {
                if (taCondition[j].Text != "(" || taCondition[j + 1].Text != "+" || taCondition[j + 2].Text != ")") continue;
                int p = j - 1;
                while (p >= 0 && taCondition[p].Kind == Kind.Space) p--;
                // When one condition marks columns of two aliases with (+), Oracle raises
                // ORA-01468. Here the alias of the last marked column is used and no error is
                // raised.
                if (p >= 2 && taCondition[p - 1].Text == ".") lcAlias = taCondition[p - 2].Text;
                taCondition.RemoveRange(j, 3);
            }
            return lcAlias;
        }

        private static void RewriteFrom(List<Token> t, int tnFrom, int tnWhere, Dictionary<string, List<List<Token>>> taOuter)
        {
            List<List<Token>> laItems = new List<List<Token>>();
            List<Token> laCurrent = new List<Token>();
            for (int j = tnFrom + 1; j < tnWhere; j++)
            {
                if (t[j].Text == "(") { int m = Match(t, j); laCurrent.AddRange(t.GetRange(j, m - j + 1)); j = m; continue; }
                if (t[j].Text == ",") { laItems.Add(laCurrent); laCurrent = new List<Token>(); continue; }
                laCurrent.Add(t[j]);
            }
            laItems.Add(laCurrent);

            List<string> laPlain = new List<string>();
            List<(string Alias, string Text)> laJoins = new List<(string, string)>();
            foreach (List<Token> laItem in laItems)
            {
                List<Token> w = laItem.Where(k => k.Kind != Kind.Space && k.Kind != Kind.Comment).ToList();
                string lcAlias = w.Count > 0 ? w[w.Count - 1].Text : string.Empty;
                string lcText = Join(laItem).Trim();
                if (taOuter.TryGetValue(lcAlias, out List<List<Token>> laOn))
                    laJoins.Add((lcAlias, " LEFT JOIN " + lcText + " ON (" + string.Join(" AND ", laOn.Select(c => Join(c).Trim())) + ")"));
                else laPlain.Add(lcText);
            }
            // A join whose ON names another optional table comes after it.
            List<(string Alias, string Text)> laOrdered = new List<(string, string)>();
            while (laJoins.Count > 0)
            {
                var loNext = laJoins.FirstOrDefault(a => !laJoins.Any(b => b.Alias != a.Alias && Regex.IsMatch(a.Text.Substring(a.Text.IndexOf(" ON (", StringComparison.Ordinal)), @"\b" + Regex.Escape(b.Alias) + @"\.", RegexOptions.IgnoreCase)));
                if (loNext.Text == null) loNext = laJoins[0];
                laOrdered.Add(loNext);
                laJoins.Remove(loNext);
            }
            string lcFrom = " " + string.Join(", ", laPlain) + string.Concat(laOrdered.Select(a => a.Text)) + " ";
            t.RemoveRange(tnFrom + 1, tnWhere - tnFrom - 1);
            t.Insert(tnFrom + 1, new Token(Kind.Word, lcFrom));
        }
        #endregion
    }
}
