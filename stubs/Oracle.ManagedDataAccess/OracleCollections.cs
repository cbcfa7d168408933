// Part of the Oracle stand-in: collections. A collection value (a nested table or VARRAY such
// as SYS.ODCIVARCHAR2LIST) is held as a JSON array text. CAST(x AS [SYS.]ODCI...LIST) gives
// its elements as texts, and a table collection expression
// TABLE(x) in a FROM list becomes a row source with the one column COLUMN_VALUE.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;
using Token = Oracle.ManagedDataAccess.Client.OracleSql.Token;
using Kind = Oracle.ManagedDataAccess.Client.OracleSql.Kind;
using static Oracle.ManagedDataAccess.Client.OracleSql;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Turns collection syntax in a token list into SQL that SQLite can run, and registers the
    /// ORA_COLLECTION function that the rewritten text calls. A CAST to an ODCI...LIST type keeps
    /// its operand and passes the type name as a quoted second argument. TABLE(x) after FROM, JOIN
    /// or a comma is wrapped in a subquery over json_each. Rewrite works on a connection only once
    /// Register has run on it.
    /// </summary>
    internal static class OracleCollections
    {
        internal static void Rewrite(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                int lnOpen = Next(t, i);
                if (lnOpen >= t.Count || t[lnOpen].Text != "(") continue;
                if (t[i].Is("CAST"))
                {
                    int lnClose = Match(t, lnOpen), lnAs = -1;
                    for (int j = lnOpen + 1; j < lnClose; j++)
                    {
                        if (t[j].Text == "(") j = Match(t, j);
                        else if (t[j].Is("AS")) lnAs = j;
                    }
                    if (lnAs < 0) continue;
                    string lcType = string.Concat(t.GetRange(lnAs + 1, lnClose - lnAs - 1).Where(k => k.Kind != Kind.Space).Select(k => k.Text)).ToUpperInvariant();
                    if (lcType.StartsWith("SYS.", StringComparison.Ordinal)) lcType = lcType.Substring(4);
                    if (!(lcType.StartsWith("ODCI", StringComparison.Ordinal) && lcType.EndsWith("LIST", StringComparison.Ordinal))) continue;
                    t.RemoveRange(lnAs, lnClose - lnAs);
                    t.Insert(lnAs, new Token(Kind.Text, ", '" + lcType + "'"));
                    t[i].Text = "ORA_COLLECTION";
                }
                else if (t[i].Is("TABLE") && Prev(t, i) >= 0 && (t[Prev(t, i)].Is("FROM") || t[Prev(t, i)].Is("JOIN") || t[Prev(t, i)].Text == ","))
                {
                    int lnClose = Match(t, lnOpen);
                    t.Insert(lnClose + 1, new Token(Kind.Symbol, ")"));
                    t.RemoveAt(i);
                    t.InsertRange(i, new[] { new Token(Kind.Symbol, "("), new Token(Kind.Word, "SELECT"), new Token(Kind.Space, " "), new Token(Kind.Word, "value AS COLUMN_VALUE"),
                        new Token(Kind.Space, " "), new Token(Kind.Word, "FROM"), new Token(Kind.Space, " "), new Token(Kind.Word, "json_each") });
                }
            }
        }

        internal static void Register(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("ORA_COLLECTION", (string tcList, string tcType) =>
            {
                if (tcList == null) return null;
                JsonArray laItems = new JsonArray();
                foreach (JsonNode loItem in JsonNode.Parse(tcList).AsArray())
                {
                    string lcValue = loItem == null ? null : loItem.GetValueKind() == JsonValueKind.String ? loItem.GetValue<string>() : loItem.ToJsonString();
                    if (lcValue == null) laItems.Add(null);
                    else laItems.Add(lcValue);
                }
                return laItems.ToJsonString();
            });
        }

        /// <summary>A collection of texts as the stand-in holds it (empty texts are NULL).</summary>
        internal static string FromTexts(IEnumerable<string> taItems) =>
            new JsonArray(taItems.Select(s => string.IsNullOrEmpty(s) ? null : (JsonNode)JsonValue.Create(s)).ToArray()).ToJsonString();
    }
}
