// Part of the Oracle stand-in: the stored function tell_aprofessionalfirm(firm, unit code, levels, field).
// It tells one field of a unit of the firm (kesdata.t_professional_firm), after climbing `levels`
// parent houses from the unit: field 1 code, 2 name, 3 address, 4 city, 5 zone, 6 region, 7 branch,
// 8 division, 9 parent house. NULL when the unit, a parent or the field does not exist.
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    internal static partial class StoredFunctions
    {
        private static readonly string[] maProfessionalfirmfields = { "PF_CODE", "PF_NAME", "PF_ADDRESS", "PF_CITY", "PF_ZONE", "PF_REGION", "PF_BRANCH", "PF_DIVISION", "PF_PARENTHOUSE" };

        private static void RegisterTell_aprofessionalfirm(SqliteConnection toConnection)
        {
            toConnection.CreateFunction("TELL_APROFESSIONALFIRM", (object tcFirm, object tcCode, object tnLevels, object tnField) =>
            {
                if (tcFirm == null || tcFirm == DBNull.Value || tcCode == null || tcCode == DBNull.Value || tnField == null || tnField == DBNull.Value) return DBNull.Value;
                int lnField = Convert.ToInt32(tnField, CultureInfo.InvariantCulture);
                if (lnField < 1 || lnField > maProfessionalfirmfields.Length) return DBNull.Value;
                int lnLevels = tnLevels == null || tnLevels == DBNull.Value ? 0 : Convert.ToInt32(tnLevels, CultureInfo.InvariantCulture);
                string lcCode = Convert.ToString(tcCode, CultureInfo.InvariantCulture);
                for (int lnLevel = 0; ; lnLevel++)
                {
                    using (SqliteCommand loCommand = toConnection.CreateCommand())
                    {
                        loCommand.CommandText = "SELECT " + maProfessionalfirmfields[lnField - 1] + ", PF_PARENTHOUSE FROM t_professional_firm WHERE FIRM_NO = $firm AND PF_CODE = $code";
                        loCommand.Parameters.AddWithValue("$firm", Convert.ToString(tcFirm, CultureInfo.InvariantCulture));
                        loCommand.Parameters.AddWithValue("$code", lcCode);
                        using (SqliteDataReader loReader = loCommand.ExecuteReader())
                        {
                            if (!loReader.Read()) return DBNull.Value;
                            if (lnLevel >= lnLevels) return loReader.GetValue(0);
                            if (loReader.IsDBNull(1)) return DBNull.Value;
                            lcCode = loReader.GetString(1);
                        }
                    }
                }
            });
        }
    }
}
