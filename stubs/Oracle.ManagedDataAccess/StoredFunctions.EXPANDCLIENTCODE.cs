// Part of the Oracle stand-in: the product's stored function EXPANDCLIENTCODE(sauda_date, party_code),
// which the bill-plus-finance report applies to the party codes of cash deals before it matches
// them with the cash-code dealers' party codes. A code that needs no expansion on the deal's date
// (every code the stand-in holds) comes back as it is; NULL for NULL.
using System;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        private static void RegisterEXPANDCLIENTCODE(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("EXPANDCLIENTCODE", (object toSaudadate, object toPartycode) =>
                toPartycode == null || toPartycode == DBNull.Value ? DBNull.Value : toPartycode);
        }
    }
}
