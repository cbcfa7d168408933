// Part of the Oracle stand-in: MERGE INTO t USING s ON (c) WHEN MATCHED THEN UPDATE SET ... [WHERE ...]
// WHEN NOT MATCHED THEN INSERT (...) VALUES (...) becomes SQLite's UPDATE ... FROM followed by
// INSERT ... SELECT ... WHERE NOT EXISTS, in one command text.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleMerge
    {
        internal static string Rewrite(string tcSql)
        {
            List<OracleSql.Token> t = OracleSql.Tokenize(tcSql.Trim().TrimEnd(';'));
            int i = OracleSql.Next(t, -1);
            if (i >= t.Count || !t[i].Is("MERGE")) return tcSql;
            int lnUsing = Find(t, i, "USING"), lnOn = Find(t, lnUsing, "ON");
            List<string> laTarget = Text(t, OracleSql.Next(t, i) + 1, lnUsing).Split(' ', System.StringSplitOptions.RemoveEmptyEntries).ToList();
            string lcTable = laTarget[0], lcAlias = laTarget.Count > 1 ? laTarget[laTarget.Count - 1] : laTarget[0];
            string lcSource = Text(t, lnUsing + 1, lnOn);
            int lnOpen = OracleSql.Next(t, lnOn), lnClose = OracleSql.Match(t, lnOpen);
            string lcOn = Text(t, lnOpen + 1, lnClose);
            List<int> laWhen = new List<int>();
            for (int j = lnClose + 1; j < t.Count; j++)
            {
                if (t[j].Text == "(") { j = OracleSql.Match(t, j); continue; }
                if (t[j].Is("WHEN")) laWhen.Add(j);
            }
            laWhen.Add(t.Count);
            StringBuilder loSql = new StringBuilder();
            for (int w = 0; w + 1 < laWhen.Count; w++)
            {
                int lnThen = Find(t, laWhen[w], "THEN"), lnEnd = laWhen[w + 1];
                bool llMatched = !Text(t, laWhen[w], lnThen).ToUpperInvariant().Contains("NOT");
                int lnWhere = Find(t, lnThen, "WHERE", lnEnd);
                string lcWhere = lnWhere < lnEnd ? " AND (" + Text(t, lnWhere + 1, lnEnd) + ")" : string.Empty;
                if (llMatched)
                {
                    int lnSet = Find(t, lnThen, "SET", lnEnd);
                    string lcSet = string.Join(", ", Split(t, lnSet + 1, lnWhere).Select(a => Unqualified(a)));
                    // Oracle fails with ORA-30926 when one target row matches several source rows.
                    // SQLite's UPDATE ... FROM instead updates that row from one of them, chosen
                    // arbitrarily, and raises no error.
                    loSql.Append("UPDATE " + lcTable + " AS " + lcAlias + " SET " + lcSet + " FROM " + lcSource + " WHERE (" + lcOn + ")" + lcWhere + ";\n");
                }
                else
                {
                    int lnCols = Find(t, lnThen, "(", lnEnd), lnValues = Find(t, lnCols, "VALUES", lnEnd);
                    int lnVals = OracleSql.Next(t, lnValues);
                    string lcCols = string.Join(", ", Split(t, lnCols + 1, OracleSql.Match(t, lnCols)).Select(c => Unqualified(c)));
                    // Oracle rejects a SET on a column named in ON with ORA-38104, and that is not
                    // checked here. This INSERT also runs after the UPDATE, so its NOT EXISTS sees
                    // the rows as already updated.
                    loSql.Append("INSERT INTO " + lcTable + " (" + lcCols + ") SELECT " + Text(t, lnVals + 1, OracleSql.Match(t, lnVals)) + " FROM " + lcSource
                        + " WHERE NOT EXISTS (SELECT 1 FROM " + lcTable + " " + lcAlias + " WHERE " + lcOn + ")" + lcWhere + ";\n");
                }
            }
            return loSql.ToString();
        }

        /// <summary>The first token tcWord at depth 0 after tnFrom (tnLimit or the end if none).</summary>
        private static int Find(List<OracleSql.Token> t, int tnFrom, string tcWord, int tnLimit = -1)
        {
            if (tnLimit < 0) tnLimit = t.Count;
            for (int j = tnFrom + 1; j < tnLimit; j++)
            {
                if (t[j].Is(tcWord)) return j;
                if (t[j].Text == "(") j = OracleSql.Match(t, j);
            }
            return tnLimit;
        }

        private static string Text(List<OracleSql.Token> t, int tnFrom, int tnTo) =>
            string.Concat(t.Skip(tnFrom).Take(tnTo - tnFrom).Select(k => k.Text)).Trim();

        /// <summary>Top-level comma-separated items between tnFrom and tnTo.</summary>
        private static List<string> Split(List<OracleSql.Token> t, int tnFrom, int tnTo)
        {
            List<string> laItems = new List<string>();
            int lnStart = tnFrom;
            for (int j = tnFrom; j <= tnTo; j++)
            {
                if (j < tnTo && t[j].Text == "(") { j = OracleSql.Match(t, j); continue; }
                if (j == tnTo || t[j].Text == ",") { laItems.Add(Text(t, lnStart, j)); lnStart = j + 1; }
            }
            return laItems;
        }

        /// <summary>A target column without its alias (T.col = ... becomes col = ...).</summary>
        private static string Unqualified(string tcItem)
        {
            int lnDot = tcItem.IndexOf('.'), lnEquals = tcItem.IndexOf('=');
            return lnDot >= 0 && (lnEquals < 0 || lnDot < lnEquals) ? tcItem.Substring(lnDot + 1) : tcItem;
        }
    }
}
