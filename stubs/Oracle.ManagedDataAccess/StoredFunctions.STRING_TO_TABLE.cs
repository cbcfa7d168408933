// Part of the Oracle stand-in: the product's stored function STRING_TO_TABLE(list, quote, delimiter).
// It splits a delimited list (NULL delimiter: a comma) into a collection of texts that callers
// use as TABLE(CAST(STRING_TO_TABLE(...) AS SYS.ODCIVARCHAR2LIST)): each item is trimmed of
// blanks and of the quote characters given (NULL: none), so 'A, B' gives 'A' and 'B'.
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        private static void RegisterSTRING_TO_TABLE(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("STRING_TO_TABLE", (string tcList, string tcQuote, string tcDelimiter) =>
                tcList == null ? null : OracleCollections.FromTexts(tcList.Split(string.IsNullOrEmpty(tcDelimiter) ? "," : tcDelimiter)
                    .Select(s => s.Trim().Trim((tcQuote ?? string.Empty).ToCharArray()).Trim())));
        }
    }
}
