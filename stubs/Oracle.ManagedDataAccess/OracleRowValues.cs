// Part of the Oracle stand-in: a row value compared with a list of rows,
// `(a, b) [NOT] IN (('x', 'y'), ('z', 'w'))`, which SQLite takes only from a subquery:
// the list becomes `(VALUES ('x', 'y'), ('z', 'w'))`.
using System.Collections.Generic;
using static Oracle.ManagedDataAccess.Client.OracleSql;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleRowValues
    {
        internal static void Rewrite(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                int lnOpen = Next(t, i), lnRow = Next(t, lnOpen), lnBefore = Prev(t, i);
                if (!t[i].Is("IN") || lnRow >= t.Count || t[lnOpen].Text != "(" || t[lnRow].Text != "(") continue;
                if (IsNot(t, lnBefore)) lnBefore = Prev(t, lnBefore);
                if (lnBefore >= 0 && t[lnBefore].Text == ")" && IsRow(t, Prev(t, Match(t, lnBefore))) && !IsSubquery(t, lnRow))
                    t.Insert(lnOpen + 1, new Token(Kind.Word, "VALUES "));
            }
        }

        /// <summary>The parenthesis after token p opens a row value, not a function's arguments.</summary>
        private static bool IsRow(List<Token> t, int p) => p < 0 || t[p].Kind != Kind.Word || t[p].Is("AND") || t[p].Is("OR") || t[p].Is("NOT") || t[p].Is("WHERE") || t[p].Is("ON") || t[p].Is("WHEN");

        private static bool IsNot(List<Token> t, int i) => i >= 0 && t[i].Is("NOT");
        private static bool IsSubquery(List<Token> t, int i) => Next(t, i) < t.Count && t[Next(t, i)].Is("SELECT");
    }
}
