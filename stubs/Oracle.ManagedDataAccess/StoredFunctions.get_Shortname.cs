// Part of the Oracle stand-in: the product's stored function get_Shortname(name), the short
// form of a series (or any) name that the masters show beside it: the initials of its words,
// in capitals ("Retail Series Mumbai" -> "RSM"). NULL for a NULL or blank name.
using System;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        static void RegisterGet_Shortname(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("get_Shortname", (object toName) =>
            {
                string lcName = toName == null || toName == DBNull.Value ? string.Empty : Convert.ToString(toName).Trim();
                if (lcName.Length == 0) return (object)DBNull.Value;
                return string.Concat(lcName.Split(new[] { ' ', '-', '_', '.', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(w => char.ToUpperInvariant(w[0])));
            });
        }
    }
}
