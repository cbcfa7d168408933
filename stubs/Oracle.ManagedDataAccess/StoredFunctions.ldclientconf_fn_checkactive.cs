// Part of the Oracle stand-in: the product's stored function ldclientconf_fn_checkactive(nstatus),
// 1 when a client's confirmation address is active (status 1), else 0.
using System;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        static void RegisterLdclientconf_fn_checkactive(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("ldclientconf_fn_checkactive", (object toStatus) =>
                toStatus != null && toStatus != DBNull.Value && Convert.ToString(toStatus).Trim() == "1" ? 1 : 0);
        }
    }
}
