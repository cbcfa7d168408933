// Part of the Oracle stand-in: the product's stored function ldfinconf_fn_checkclientconfirm_pri(client, branch),
// the primary-contract twin of ldfinconf_fn_checkclientconfirm, with the same answer.
using System;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        static void RegisterLdfinconf_fn_checkclientconfirm_pri(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("ldfinconf_fn_checkclientconfirm_pri", (Func<object, object, int>)CheckClientconfirm);
        }
    }
}
