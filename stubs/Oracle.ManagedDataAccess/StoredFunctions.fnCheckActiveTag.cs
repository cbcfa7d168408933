// Part of the Oracle stand-in: the product's stored function fnCheckActiveTag(tagtype), the
// description of a demat transaction's active tag shown beside it: 'Inactive' for tag type 0,
// 'Active' for any other; NULL for NULL.
using System;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        static void RegisterFnCheckActiveTag(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("fnCheckActiveTag", (object toTagtype) =>
                toTagtype == null || toTagtype == DBNull.Value ? (object)DBNull.Value : Convert.ToDecimal(toTagtype) == 0 ? "Inactive" : "Active");
        }
    }
}
