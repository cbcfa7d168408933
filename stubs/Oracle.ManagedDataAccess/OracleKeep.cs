// Part of the Oracle stand-in: aggregates with a KEEP clause,
// `MAX(x) KEEP (DENSE_RANK FIRST|LAST ORDER BY y [ASC|DESC])` — the MAX (or MIN) of x over
// the rows that rank first (or last) by y — rewritten to the aggregate ORA_KEEP('MAX', 'LAST', 'ASC', x, y).
// Nulls of y sort as Oracle's defaults do: last when ascending, first when descending.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using static Oracle.ManagedDataAccess.Client.OracleSql;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleKeep
    {
        internal static void Rewrite(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                int lnOpen = Next(t, i), lnArgsend = Prev(t, i);
                if (!t[i].Is("KEEP") || lnOpen >= t.Count || t[lnOpen].Text != "(" || lnArgsend < 0 || t[lnArgsend].Text != ")") continue;
                int lnArgs = Match(t, lnArgsend), lnFunction = Prev(t, lnArgs), lnClose = Match(t, lnOpen);
                int lnRank = Next(t, Next(t, lnOpen)), lnBy = Next(t, Next(t, lnRank)), lnEnd = Prev(t, lnClose);
                string lcOrder = t[lnEnd].Is("DESC") ? "'DESC'" : "'ASC'";
                // Only a final ASC or DESC is read as the direction. Oracle also accepts NULLS
                // FIRST or NULLS LAST after it in this ORDER BY, but that is not read here, so an
                // explicit null placement is not carried into ORA_KEEP.
                if (t[lnEnd].Is("DESC") || t[lnEnd].Is("ASC")) lnEnd = Prev(t, lnEnd);
                List<Token> laNew = new List<Token>
                {
                    new Token(Kind.Word, "ORA_KEEP"), new Token(Kind.Symbol, "("),
                    new Token(Kind.Text, "'" + t[lnFunction].Text.ToUpperInvariant() + "'"), new Token(Kind.Symbol, ","),
                    new Token(Kind.Text, "'" + t[lnRank].Text.ToUpperInvariant() + "'"), new Token(Kind.Symbol, ","),
                    new Token(Kind.Text, lcOrder), new Token(Kind.Symbol, ",")
                };
                laNew.AddRange(t.GetRange(lnArgs + 1, lnArgsend - lnArgs - 1));
                laNew.Add(new Token(Kind.Symbol, ","));
                laNew.AddRange(t.GetRange(lnBy + 1, lnEnd - lnBy));
                laNew.Add(new Token(Kind.Symbol, ")"));
                t.RemoveRange(lnFunction, lnClose - lnFunction + 1);
                t.InsertRange(lnFunction, laNew);
                i = lnFunction;
            }
        }

        internal static void Register(SqliteConnection toConnection)
        {
            toConnection.CreateAggregate("ORA_KEEP", (Has: false, Key: (object)null, Value: (object)null), (a, r) =>
            {
                object loKey = Null(r[4]), loValue = Null(r[3]);
                int lnPlace = Place(loKey, a.Key) * (Convert.ToString(r[2]) == "DESC" ? -1 : 1) * (Convert.ToString(r[1]) == "FIRST" ? -1 : 1);
                if (!a.Has || lnPlace > 0) return (true, loKey, loValue);
                if (lnPlace < 0 || loValue == null) return a;
                if (a.Value == null) return (true, a.Key, loValue);
                int lnCompare = OracleFunctions.Compare(loValue, a.Value);
                bool llTake = Convert.ToString(r[0]) == "MIN" ? lnCompare < 0 : lnCompare > 0;
                return llTake ? (true, a.Key, loValue) : a;
            }, a => a.Value ?? DBNull.Value);
        }

        private static object Null(object toValue) => toValue == DBNull.Value || (toValue is string lcText && lcText.Length == 0) ? null : toValue;

        /// <summary>Ascending order with nulls last.</summary>
        private static int Place(object a, object b) => a == null ? (b == null ? 0 : 1) : b == null ? -1 : Math.Sign(OracleFunctions.Compare(a, b));
    }
}
