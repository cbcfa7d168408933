// Part of the Oracle stand-in: the product's stored function ldfinconf_fn_checkclientconfirm(client, branch),
// 1 when a contract confirmation names both its client and its branch, else 0.
using System;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        static void RegisterLdfinconf_fn_checkclientconfirm(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("ldfinconf_fn_checkclientconfirm", (Func<object, object, int>)CheckClientconfirm);
        }

        static int CheckClientconfirm(object toClient, object toBranch) =>
            string.IsNullOrWhiteSpace(Convert.ToString(toClient)) || string.IsNullOrWhiteSpace(Convert.ToString(toBranch)) ? 0 : 1;
    }
}
