// Part of the Oracle stand-in: the product's stored function GETVARCLRGVR2(fcode).
// The masters (hr_segment, hr_seccategory, hr_sectype) carry LACTIVE, a string of '0'/'1' flags
// with one position per firm; callers read SUBSTR(lactive, getvarclrgvr2(fcode), 1) = '1'.
// The function gives the firm's position: its firm code as a number ('002' gives 2); NULL for
// NULL, and ORA-01722 for a code that is not a number, as TO_NUMBER would.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        private static void RegisterGETVARCLRGVR2(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("GETVARCLRGVR2", (object tcFcode) =>
            {
                string lcCode = tcFcode == null ? null : System.Convert.ToString(tcFcode, CultureInfo.InvariantCulture).Trim();
                if (string.IsNullOrEmpty(lcCode)) return (object)null;
                if (!long.TryParse(lcCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out long lnPosition)) throw new SqliteException("ORA-01722: invalid number", 1);
                return lnPosition;
            });
        }
    }
}
