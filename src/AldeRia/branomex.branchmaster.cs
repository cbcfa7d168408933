/*
 * Loads one of several lookup lists from an Oracle database into a DataTable, picking the SELECT
 * text by an integer selector and stamping every row with the caller's firm number. The caller
 * supplies an object that carries an open connection, an error-message slot, a data adapter field
 * and helper calls for filtering and error logging. The method requires the connection to be open
 * on entry and closes it before returning, whether it succeeds or fails. On success the message
 * slot holds a row count; on any failure it returns null and leaves a description in that slot.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using Chilkat;
// To Get - BranchMaster 
namespace AldeRia
{
    public partial class branomex
    {
        /// <summary>
        /// Returns the filled table, or null when the connection is not open, the process bitness
        /// check fails, or the query throws.
        /// </summary>
        public DataTable getBranchmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera)
        {
            DataTable loRetval = new DataTable();
            string lcSelectstr = string.Empty;
            string lcSubstr;
            try
            {
                // Nothing is touched when the connection is closed; only the message is set.
                if ((loVelmera.gcConn.State != ConnectionState.Open))
                {
                    loVelmera.gcErrormessage = "Connection Closed";
                    return null;
                }

                // A 32-bit process on a 64-bit system is refused; the connection is closed first
                // so the caller does not inherit an open one.
                if ((Environment.Is64BitOperatingSystem))
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loVelmera.gcErrormessage = "Application Build as 32 bit Use Wow32Node Registry Or use Setup";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }

                        return null;
                    }
                }

                lcSubstr = string.Empty;
                // Obtain Loginoperator filter string based on given Level - 0,1,2..
                // if datarepstation is used pass .T.
                lcSubstr = loVelmera.Loginoperatorfilter("a", "BRANCHCODE", 0, true);
                // A selector outside 1 to 8 leaves lcSelectstr empty, and that empty text still
                // goes to the adapter.
                switch (tnAngleselection)
                {
                    // Returns one row per department with BRANCHCODE 0 and BRANCHDESC 'ALL', so
                    // the row stands for every branch of that department; the DB columns are empty
                    // placeholders that keep the column set in line with selector 2.
                    case 1:         // Use firmnumber
                        lcSelectstr = "Select ";
                        lcSelectstr += " DEPTCODE,";
                        lcSelectstr += " DEPTDESC,";
                        lcSelectstr += " 0 as BRANCHCODE,";
                        lcSelectstr += " 'ALL' as BRANCHDESC,";
                        lcSelectstr += " DEPTSHORTNAME,";
                        lcSelectstr += " DEPTHASBRANCH,";
                        lcSelectstr += " DEPTBYBRLIST,";
                        lcSelectstr += " 0 as FIRMNUMBER,";
                        // The firm number is written into the SQL as a literal, so every row
                        // carries the same USEFIRMNUMBER value.
                        lcSelectstr = lcSelectstr + " " + loVelmera.gcFirmnumber + " as USEFIRMNUMBER,";
                        lcSelectstr += " '' as DBCODE,";
                        lcSelectstr += " '' as DBDESC,";
                        lcSelectstr += " '' as REGNDBCODE ";
                        lcSelectstr += " from LD_DEPT ";
                        break;
                    case 2:         // Use Departcode Department Branch Branchcode
                        lcSelectstr = "Select ";
                        lcSelectstr += " a.DEPTCODE,";
                        lcSelectstr += " b.DEPTDESC,";
                        lcSelectstr += " a.BRANCHCODE,";
                        lcSelectstr += " c.BRANCHDESC,";
                        lcSelectstr += " d.BRANCHSHORTNAME,";
                        lcSelectstr += " b.DEPTHASBRANCH,";
                        lcSelectstr += " b.DEPTBYBRLIST,";
                        lcSelectstr += " a.FIRMNUMBER,";
                        lcSelectstr = lcSelectstr + " " + loVelmera.gcFirmnumber + " as USEFIRMNUMBER,";
                        lcSelectstr += " '' as DBCODE,";
                        lcSelectstr += " '' as DBDESC,";
                        lcSelectstr += " '' as REGNDBCODE ";
                        lcSelectstr += " FROM ";
                        // LD_BRANCH is joined twice, as c for the description and d for the short
                        // name, both matched on firm number and branch code.
                        lcSelectstr += " LD_DEPTBRANCH a,";
                        lcSelectstr += " LD_DEPT b,";
                        lcSelectstr += " LD_BRANCH c,";
                        lcSelectstr += " LD_BRANCH d";
                        lcSelectstr += " WHERE" + " " + "a.FIRMNUMBER=b.FIRMNUMBER AND a.FIRMNUMBER=c.FIRMNUMBER AND";
                        lcSelectstr += " a.FIRMNUMBER=d.FIRMNUMBER AND a.DEPTCODE=b.DEPTCODE AND";
                        lcSelectstr += " a.BRANCHCODE=d.BRANCHCODE AND d.BRANCHCODE=c.BRANCHCODE";
                        // The CASE keeps rows whose BRANCHCODE is zero or positive: -1 gives -1,
                        // which fails "= 0"; 0 gives 0 and 5 gives 0, so both pass.
                        lcSelectstr += " and case when (a.BRANCHCODE < 1)";
                        // The filter text is appended with no separator, so a non-empty filter has
                        // to begin with its own space and conjunction.
                        lcSelectstr += " then a.BRANCHCODE else 0 end = 0" + lcSubstr;
                        break;
                    case 3:
                        lcSelectstr = "Select ";
                        // Customer account numbers and upper-cased names are exposed under
                        // BANKCODE and BANKDESC, sorted by account number.
                        lcSelectstr += " ACCTNO as BANKCODE ,";
                        lcSelectstr += " UPPER(CUSTNAME) as BANKDESC,";
                        lcSelectstr += " FIRMNUMBER,";
                        lcSelectstr = lcSelectstr + " " + loVelmera.gcFirmnumber + " as USEFIRMNUMBER ";
                        lcSelectstr += " FROM LD_GSTCUST ";
                        lcSelectstr += " order by ACCTNO";
                        break;
                    case 4:
                        lcSelectstr = "Select ";
                        lcSelectstr += " PAGETITLE as REPORTLABEL ";
                        lcSelectstr = lcSelectstr + ", " + loVelmera.gcFirmnumber + " as USEFIRMNUMBER ";
                        lcSelectstr += " from";
                        // Only page titles that are present are listed, one row each, with the
                        // firm number attached.
                        lcSelectstr += " VIEW_LD_TAXCODE_MAST";
                        lcSelectstr += " WHERE PAGETITLE IS NOT NULL";
                        break;
                    case 5:
                        lcSelectstr = "Select ";
                        lcSelectstr += " bx.FIRMNUMBER, ax.SGCODE,ax.SGNAME, " + loVelmera.gcFirmnumber + " as USEFIRMNUMBER ";
                        lcSelectstr += " from LD_STATEGSTINCODE ax,LD_STATEGSTDETAIL bx";
                        // The state names allowed through come from a database function given a
                        // fixed comma-separated list, cast to an Oracle VARCHAR2 collection and
                        // read back as rows through TABLE().
                        lcSelectstr += " where ax.SGNAME  IN (SELECT TO_CHAR(CT.COLUMN_VALUE) Z";
                        lcSelectstr += " FROM TABLE (CAST (STRING_TO_TABLE('Maharashtra, Madhya Pradesh, Chhattisgarh, Tamilnadu','',',') AS SYS.ODCIVARCHAR2LIST )) CT) and bx.sgcode=ax.sgcode";
                        break;
                    case 6:
                        // Selectors 6, 7 and 8 build the same query text, all rows of
                        // LD_POSDETAIL.
                        lcSelectstr = "Select ";
                        lcSelectstr += " PINCODE,";
                        lcSelectstr += " STATECODE,";
                        lcSelectstr += " PODESC,";
                        lcSelectstr += " PODIVISION,";
                        lcSelectstr += " POREGION,";
                        lcSelectstr = lcSelectstr + " " + loVelmera.gcFirmnumber + " as USEFIRMNUMBER ";
                        lcSelectstr += " from LD_POSDETAIL";
                        break;
                    case 7:
                        lcSelectstr = "Select ";
                        lcSelectstr += " PINCODE,";
                        lcSelectstr += " STATECODE,";
                        lcSelectstr += " PODESC,";
                        lcSelectstr += " PODIVISION,";
                        lcSelectstr += " POREGION,";
                        lcSelectstr = lcSelectstr + " " + loVelmera.gcFirmnumber + " as USEFIRMNUMBER ";
                        lcSelectstr += " from LD_POSDETAIL";
                        break;
                    case 8:
                        lcSelectstr = "Select ";
                        lcSelectstr += " PINCODE,";
                        lcSelectstr += " STATECODE,";
                        lcSelectstr += " PODESC,";
                        lcSelectstr += " PODIVISION,";
                        lcSelectstr += " POREGION,";
                        lcSelectstr = lcSelectstr + " " + loVelmera.gcFirmnumber + " as USEFIRMNUMBER ";
                        lcSelectstr += " from LD_POSDETAIL";
                        break;
                }

                // The adapter is kept on the caller's object rather than in a local variable.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSelectstr, ((Oracle.ManagedDataAccess.Client.OracleConnection)(loVelmera.gcConn)));
                // Fill runs on the already open connection and leaves it open, which is why the
                // explicit Close follows.
                int lnRetval = loVelmera.moDataadapter.Fill(loRetval);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // On success the message slot reports the count, for example "RowCount 12" for
                // twelve rows.
                loVelmera.gcErrormessage = "RowCount" + " " + loRetval.Rows.Count.ToString();
                return loRetval;
            }
            catch (Exception ex)
            {
                string lcFunctionname = string.Empty;
                // --
                if (Regex.IsMatch(ex.StackTrace, "at (.*?) in"))
                {
                    if (Regex.Match(ex.StackTrace, "at (.*?) in").Index > 0)
                        lcFunctionname = System.Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6));
                }

                // --
                loVelmera.gcErrormessage = "Error- " + ex.Message + Environment.NewLine + "Functionname -" + System.Reflection.MethodBase.GetCurrentMethod().Name + "-Linenumber" + lcFunctionname + "";
                // The SQL text built so far is logged with the error, so a failed query can be
                // read back from the log.
                loVelmera.WriteToErrorLog("GetBranchDetails", ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "", lcSelectstr);
                // --
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
            }
            // Reached only after an exception; the connection has been closed above if it was
            // still open.
            return null;
        }
    }
}
