// Part of the Oracle stand-in: the product's stored function FNNULLVAL(value, default), which the
// real-family reports wrap round every column they read: the value itself, or the default when
// the value is NULL (Oracle's '' included), as NVL gives.
using System;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        private static void RegisterFNNULLVAL(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("FNNULLVAL", (object toValue, object toDefault) =>
                toValue == null || toValue == DBNull.Value || (toValue is string lcValue && lcValue.Length == 0) ? toDefault : toValue);
        }
    }
}
