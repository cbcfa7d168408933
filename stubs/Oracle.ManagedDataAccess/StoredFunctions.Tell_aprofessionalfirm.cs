// Part of the Oracle stand-in: the stored function tell_aprofessionalfirm(firm, unit code, levels, field).
// It tells one field of a unit of the firm (kesdata.t_professional_firm): field 2 name, 6 region,
// 7 branch, 8 division, 9 parent house, the fields its callers read, all at level 0 (the unit itself).
// NULL when the unit or the field does not exist.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        private static readonly Dictionary<int, string> maProfessionalfirmfields = new Dictionary<int, string> { [2] = "PF_NAME", [6] = "PF_REGION", [7] = "PF_BRANCH", [8] = "PF_DIVISION", [9] = "PF_PARENTHOUSE" };

        private static void RegisterTell_aprofessionalfirm(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("TELL_APROFESSIONALFIRM", (object tcFirm, object tcCode, object tnLevels, object tnField) =>
            {
                if (tcFirm == null || tcFirm == DBNull.Value || tcCode == null || tcCode == DBNull.Value || tnField == null || tnField == DBNull.Value
                    || !maProfessionalfirmfields.TryGetValue(Convert.ToInt32(tnField, CultureInfo.InvariantCulture), out string lcColumn)) return DBNull.Value;
                using (SqliteCommand loCommand = toConnection.CreateCommand())
                {
                    loCommand.CommandText = "SELECT " + lcColumn + " FROM t_professional_firm WHERE FIRM_NO = $firm AND PF_CODE = $code";
                    loCommand.Parameters.AddWithValue("$firm", Convert.ToString(tcFirm, CultureInfo.InvariantCulture));
                    loCommand.Parameters.AddWithValue("$code", Convert.ToString(tcCode, CultureInfo.InvariantCulture));
                    return loCommand.ExecuteScalar() ?? DBNull.Value;
                }
            });
        }
    }
}
