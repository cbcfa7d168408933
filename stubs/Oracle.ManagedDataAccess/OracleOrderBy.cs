// Part of the Oracle stand-in: Oracle's ORDER BY finds a column of the select list by its name
// (ORDER BY CLIENT_NAME after `SELECT pd.CLIENT_NAME ...`) before the columns of the joined tables;
// SQLite does so only for names given with AS, so a plain `alias.column` item gets its name as alias.
using System.Collections.Generic;
using static Oracle.ManagedDataAccess.Client.OracleSql;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleOrderBy
    {
        internal static void NameColumns(List<Token> t)
        {
            for (int i = t.Count - 1; i >= 0; i--)
            {
                if (!t[i].Is("SELECT")) continue;
                int s = Next(t, i);
                if (s < t.Count && (t[s].Is("DISTINCT") || t[s].Is("ALL"))) s = Next(t, s);
                for (int j = s; j < t.Count; j = Next(t, j))
                {
                    if (t[j].Text == "(") { j = Match(t, j); continue; }
                    if (t[j].Text != "," && t[j].Text != ")" && !t[j].Is("FROM")) continue;
                    if (Prev(t, j) == s + 2 && t[s].Kind == Kind.Word && t[s + 1].Text == "." && t[s + 2].Kind == Kind.Word)
                    {
                        t.Insert(s + 3, new Token(Kind.Word, " AS " + t[s + 2].Text));
                        j++;
                    }
                    if (t[j].Text != ",") break;
                    s = Next(t, j);
                }
            }
        }
    }
}
