/*
 * Reads master data (families, exchange book types, banks and bank accounts) from Oracle through
 * the open connection held by the passed-in Velmera.branomex object. Each method first rejects a
 * 32-bit process on a 64-bit OS and a connection that is not open, then builds SQL text, binds
 * :firmnumber from gcFirmnumber by name and fills a DataTable. The adapter is stored in
 * moDataadapter before filling. Outcome is reported through gcErrormessage: a record count on
 * success, or the exception text with method name and a stack-trace line number on failure, which
 * is also passed to WriteToErrorLog. The caller must open gcConn beforehand; some paths close it
 * afterwards and others leave it open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Velmera;
using Microsoft.VisualBasic;

namespace Ldmasters
{
    public partial class branomex
    {
        /// <summary>
        /// Returns PS_RCIFILE5 rows whose closedate equals 01/01/1901, with tnAngleselection
        /// choosing the columns and firm filter, optionally restricted to sub-branches of the
        /// logged-in branch.
        /// </summary>
        public DataTable getFamilymaster(int tnDatasessionid, int tnAngleselection, string tcBackend, Velmera.branomex loVelmera)
        {
            string lcSqlstring = String.Empty;

            try
            {
                // The connection is never opened here; if it is not already open the method
                // returns null and leaves the connection state as it was.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection to database failed"; // ! Connection not open to DB
                    return null;
                }

                // On a 32-bit OS this check is skipped; on a 64-bit OS a 32-bit process closes the
                // connection and gets null.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Process is running on 32 bit !"; // Error !! 
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }

                        return null;
                    }
                }
                // lcsubbranch stays empty unless the branch filter below applies, in which case
                // the query covers every branch.
                string lcsubbranch = "";
                List<string> laSubbranch = new List<string>();

                // The filter applies only when gcBranchid starts with "8" and is not "8888"; an
                // empty gcBranchid makes Substring throw, which the catch block turns into a null
                // result.
                if (loVelmera.gcBranchid.Substring(0, 1) == "8" && loVelmera.gcBranchid != "8888")
                {

                    if (loVelmera.gnSubho == 1 )
                    {
                       
                        lcsubbranch = " and branchid in (";
                        // Builds one placeholder per entry (:subbranch0, :subbranch1, …) and adds
                        // the value to laSubbranch at the same index, so the binding loop below
                        // names each parameter to match. Example: {"A","B",""} gives " and
                        // branchid in (:subbranch0,:subbranch1)" bound to A and B.
                        for (int i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
                        {
                            lcsubbranch = lcsubbranch + ":subbranch" + i;
                            laSubbranch.Add(loVelmera.gaSubbranchho[i]);
                            if (i + 1 <= loVelmera.gaSubbranchho.Length - 1)
                            {
                                // A blank next entry closes the list and ends the loop, so that
                                // entry and anything after it are not bound.
                                if (loVelmera.gaSubbranchho[i + 1].Trim () != string.Empty)
                                    lcsubbranch = lcsubbranch + ",";
                                else
                                {
                                    lcsubbranch = lcsubbranch + ")";
                                    break;
                                }

                            }
                        }
                        // Closes the list when the loop reached the array end without meeting a
                        // blank entry.
                        if (!lcsubbranch.EndsWith(")"))
                            lcsubbranch = lcsubbranch + ")";

                    }
                    else
                    {
                        // A single placeholder bound to gcBranchcode, not gcBranchid.
                        lcsubbranch = " and BRANCHID in(:subbranch0)";
                        laSubbranch.Add(loVelmera.gcBranchcode);
                    }
                }


                DataTable loDatatable = new DataTable();
                // Math.Abs makes a negative selection behave like its positive value; any value
                // other than 1 to 5 leaves lcSqlstring empty, so Fill throws and the catch block
                // returns null.
                switch (Math.Abs(tnAngleselection))
                {
                    case 1:
                        // Case 1 has no firmnumber condition, so it returns rows for every firm
                        // and the firmnumber binding below is skipped.
                        lcSqlstring = "Select a.firmnumber,a.FMLYID,a.FMLYCODE,a.FMLYNAME,a.ACTIVESW,a.FMLYWORKINGLD,a.WLIMIT,a.APPLICATIONTYPE   ";
                        lcSqlstring = lcSqlstring + " from PS_RCIFILE5 a   ";
                        lcSqlstring = lcSqlstring + " where a.closedate = to_date('01/01/1901','dd/mm/yyyy') " + lcsubbranch;
                        break;

                    // Case 2 returns only code and name; cases 3, 4 and 5 build the same
                    // all-column query.
                    case 2:
                        lcSqlstring = "Select FMLYCODE,FMLYNAME  from PS_RCIFILE5 ";
                        lcSqlstring = lcSqlstring + " where closedate  = to_date('01/01/1901','dd/mm/yyyy') and firmnumber = :firmnumber" + lcsubbranch;
                        break;

                    case 3:
                        lcSqlstring = "Select  * from PS_RCIFILE5 ";
                        lcSqlstring = lcSqlstring + " where closedate  = to_date('01/01/1901','dd/mm/yyyy') and firmnumber = :firmnumber" + lcsubbranch;
                        break;

                    case 4:
                        lcSqlstring = "Select  * from PS_RCIFILE5 ";
                        lcSqlstring = lcSqlstring + " where closedate  = to_date('01/01/1901','dd/mm/yyyy') and firmnumber = :firmnumber" + lcsubbranch;
                        break;

                    case 5:
                        lcSqlstring = "Select  * from PS_RCIFILE5 ";
                        lcSqlstring = lcSqlstring + " where closedate  = to_date('01/01/1901','dd/mm/yyyy') and firmnumber = :firmnumber" + lcsubbranch;
                        break;

                }
                Oracle.ManagedDataAccess.Client.OracleDataAdapter loDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
                // Oracle binds by position unless BindByName is set; by name, parameters match
                // their placeholders whatever order they are added in.
                loDataadapter.SelectCommand.BindByName = true;
                // Binds firmnumber only when the text uses it, since case 1 does not.
                if (lcSqlstring.Contains(":firmnumber"))
                    loDataadapter.SelectCommand.Parameters.Add("firmnumber", loVelmera.gcFirmnumber);
                for (int i = 0; i < laSubbranch.Count; i++)
                    loDataadapter.SelectCommand.Parameters.Add("subbranch" + i, laSubbranch[i]);
                loVelmera.moDataadapter = loDataadapter;
                loVelmera.moDataadapter.Fill(loDatatable);

                // Closes the connection after a successful fill, so a further call on the same
                // object needs it reopened.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();

                }
                // Returns an empty table rather than null when no rows match; the message then
                // reads "No.of records found=0".
                loVelmera.gcErrormessage = "No.of records found=" + loDatatable.Rows.Count;
                return loDatatable;

            }

            catch (Exception ex)
            {
                string nLinenum = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line").Index > 0)
                        nLinenum = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5));
                }
                loVelmera.gcErrormessage = "Error :-" + ex.Message + Environment.NewLine + "Method:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "Line No" + nLinenum;
                // Logs under a fixed method label with an empty user field.
                loVelmera.WriteToErrorLog("TalroTo.getFamilymaster", ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "", lcSqlstring);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                return null;
            }

        }

        /// <summary>
        /// Returns all PS_cmmexappty rows for the firm in gcFirmnumber, including ROWID, with no
        /// branch filter.
        /// </summary>
        public DataTable getExchangebooktype(int tnDatasessionid, string tcDbfalias, Velmera.branomex loVelmera)
        {
            string lcSqlstring = null;

            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection to database failed"; // ! Connection not open to DB
                    return null;
                }

                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Process is running on 32 bit !"; // Error !! 
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }

                        return null;
                    }
                }
                DataTable loDatatable = new DataTable();


                lcSqlstring = "Select ROWID,EXCAPPTYPEID,IMAGEID,TRANTYPE,EXCAPPTYPE,SHORTNAME,IRCODE,DRCODE,TOKENSERNO,AUTOTOKENNO,FACEID,ANTIQUE,TBSCHEMID123 ";
                lcSqlstring = lcSqlstring + " from PS_cmmexappty where firmnumber = :firmnumber";




                Oracle.ManagedDataAccess.Client.OracleDataAdapter loDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
                loDataadapter.SelectCommand.BindByName = true;
                loDataadapter.SelectCommand.Parameters.Add("firmnumber", loVelmera.gcFirmnumber);
                loVelmera.moDataadapter = loDataadapter;
                // The connection stays open after a successful fill.
                loVelmera.moDataadapter.Fill(loDatatable);

                loVelmera.gcErrormessage = "No.of records found=" + loDatatable.Rows.Count;
                return loDatatable;

            }

            catch (Exception ex)
            {
                // The regex ^\s*\d+ keeps only the leading digits after "line ", and
                // Conversion.Val turns them into a number; no digits gives "" and so 0. Example:
                // "112\r\n   at …" gives 112.
                int nLinenum = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line").Index > 0)
                        nLinenum = (int)Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5), @"^\s*\d+").Value);
                }
                loVelmera.gcErrormessage = "Error :-" + ex.Message + Environment.NewLine + "Method:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "Line No" + nLinenum;

                // Closes the connection before logging; the user id and login IP address are
                // joined into one log field.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstring);
                return null;
            }

        }
        /// <summary>
        /// Returns up to 100 PS_cmmbank rows for the firm, with generated storage labels and a
        /// serial number; the parameter named Velmera refers to the object, not the namespace,
        /// inside this method.
        /// </summary>
        public DataTable getBankmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, int tnOrder, Velmera.branomex Velmera)
        
        {
            string cSqlstring = string.Empty;
            try
            {
                // Unlike the other methods, the process-bitness check runs before the connection
                // check.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        Velmera.gcErrormessage = "Process is running on 32 bit !"; // Error !! 
                        if (Velmera.gcConn.State == ConnectionState.Open)
                        {
                            Velmera.gcConn.Close();
                        }

                        return null;
                    }
                }
                if (Velmera.gcConn.State != ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "Connection to database failed"; // ! Connection not open to DB
                    return null;
                }
                DataTable ldDatatable = new DataTable();
      
                // Selection 1 (or -1) adds the storagesign column; every other value builds the
                // same query without it.
                if (Math.Abs(tnAngleselection) == 1)
                {
                    // DENSE_RANK over BANKID numbers distinct banks from 1, so for bank ids 10 and
                    // 20 storagefile is F51 and F52, and storagechqi, storagechqr and storagesign
                    // are F01 and F02; Serialno counts the rows 1, 2, … in bankid order.
                    cSqlstring += "Select firmnumber, BANKID,BANKCODE,Bankname,'F5' || (DENSE_RANK() OVER (ORDER BY BANKID )) as storagefile,";
                    cSqlstring += "'F0' || (DENSE_RANK() OVER (ORDER BY BANKID )) as storagechqi,";
                    cSqlstring += "'F0' || (DENSE_RANK() OVER (ORDER BY BANKID )) as storagechqr,";
                    cSqlstring += "'F0' || (DENSE_RANK() OVER (ORDER BY BANKID )) as storagesign,";
                    cSqlstring += "row_number() over (order by bankid) as Serialno ";
                    cSqlstring = cSqlstring + " from PS_cmmbank where firmnumber = :firmnumber";
                    // tcMainstring and tcSubstring are appended as SQL text, not bound, so they
                    // must be complete conditions that can follow the firmnumber test, such as one
                    // starting with " and ".
                    cSqlstring = cSqlstring + tcMainstring + tcSubstring;
                    cSqlstring +=  " order by bankid";
                    // The result is limited to the first 100 rows in bankid order, after the rank
                    // and serial values are computed over all rows that pass the WHERE conditions.
                    cSqlstring +=  " Fetch next 100 rows only";
                }
                else
                {
                    cSqlstring += "Select firmnumber, BANKID,BANKCODE,Bankname,'F5' || (DENSE_RANK() OVER (ORDER BY BANKID )) as storagefile,";
                    cSqlstring += "'F0' || (DENSE_RANK() OVER (ORDER BY BANKID )) as storagechqi,";
                    cSqlstring += "'F0' || (DENSE_RANK() OVER (ORDER BY BANKID )) as storagechqr,";
                    cSqlstring += "row_number() over (order by bankid) as Serialno ";
                    cSqlstring = cSqlstring + " from PS_cmmbank where firmnumber = :firmnumber";
                    cSqlstring = cSqlstring + tcMainstring + tcSubstring;
                    cSqlstring +=  " order by bankid";
                    cSqlstring +=  " Fetch next 100 rows only";
                }

                Oracle.ManagedDataAccess.Client.OracleDataAdapter loDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(cSqlstring, Velmera.gcConn);
                loDataadapter.SelectCommand.BindByName = true;
                loDataadapter.SelectCommand.Parameters.Add("firmnumber", Velmera.gcFirmnumber);
                Velmera.moDataadapter = loDataadapter;
                int cntrows = Velmera.moDataadapter.Fill(ldDatatable);
                // Zero rows returns null rather than an empty table, so only gcErrormessage tells
                // an empty result from an error; the connection is left open on both outcomes.
                if (ldDatatable.Rows.Count == 0)
                {
                    Velmera.gcErrormessage = "No.of records found=0";
                    return null;
                }
                else
                {
                    Velmera.gcErrormessage = "No.of records found=" + ldDatatable.Rows.Count;
                    return ldDatatable;
                }
            }

            catch (Exception ex)
            {
               int nLinenum = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "line"))
                {
                    // Conversion.Val of the match index is just that index, so this is the same
                    // test as Index > 0.
                    if (Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line").Index) > 0)
                        nLinenum = (int)Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5), @"^\s*\d+").Value);
                }
                Velmera.gcErrormessage = "Error :-" + ex.Message + Environment.NewLine + "Method:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "Line No" + nLinenum;
                if (Velmera.gcConn.State == ConnectionState.Open)
                {
                    Velmera.gcConn.Close();
                }
                Velmera.WriteToErrorLog("TalroTo.getBankmaster", ex.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, cSqlstring);
                return null;

            }

        }
        /// <summary>
        /// Returns bank accounts for the firm joined with their account type and bank name; the
        /// bitness and connection checks run outside the try block, and a 32-bit process does not
        /// close the connection here.
        /// </summary>
        public DataTable getChqbook(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loVelmera.gcErrormessage = "Process is running on 32 bit !"; // Error !! 
                    return null;
                }
            }
            if (loVelmera.gcConn.State != ConnectionState.Open)
            {
                loVelmera.gcErrormessage = "Connection to database failed"; // ! Connection not open to DB
                return null;
            }
            string lcSqlstring = string.Empty;
            try
            {
                DataTable loDatatable = new DataTable();
                // Only exactly 1 builds a query (no Math.Abs); any other value leaves lcSqlstring
                // empty, so Fill throws and the catch block returns null.
                if (tnAngleselection == 1)
                {
                    // The bank table's name is aliased bankname1 so it does not clash with the
                    // account's BANKNAME column.
                    lcSqlstring = "Select a.firmnumber,a.BANKID,a.BANKCODE,a.BANKNAME,a.ibnumber,a.ACTIVESW,LSTCHQVSTATUS,";
                    lcSqlstring = lcSqlstring + "b.acctype,c.bankname as bankname1 from PS_CMMBANKACC a";
                    lcSqlstring = lcSqlstring + " join  PS_CMMBANKACCTY b ON a.acctypeid = b.acctypeid and a.firmnumber = b.firmnumber";
                    lcSqlstring = lcSqlstring + " join  PS_CMMBANK c ON a.bankid = c.bankid and a.firmnumber = c.firmnumber where a.firmnumber = :firmnumber";
                    // The appended strings are SQL text added after the firmnumber condition,
                    // under the same rule as in getBankmaster.
                    lcSqlstring = lcSqlstring + tcMainstring + tcSubstring;
                }

                Oracle.ManagedDataAccess.Client.OracleDataAdapter loDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
                loDataadapter.SelectCommand.BindByName = true;
                if (lcSqlstring.Contains(":firmnumber"))
                    loDataadapter.SelectCommand.Parameters.Add("firmnumber", loVelmera.gcFirmnumber);
                loVelmera.moDataadapter = loDataadapter;
                loVelmera.moDataadapter.Fill(loDatatable);
                // With no rows the connection is closed and null returned; with rows it stays
                // open.
                if (loDatatable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No.of records =0";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                else
                {
                    loVelmera.gcErrormessage = "No.of records found=" + loDatatable.Rows.Count;
                    return loDatatable;
                }
            }

            catch (Exception ex)
            {
                // Uses the same stack-trace parsing as getBankmaster, giving 0 when no line number
                // is found.
                int nLinenum = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line").Index) > 0)
                        nLinenum = (int)Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5), @"^\s*\d+").Value);
                }
                loVelmera.gcErrormessage = "Error :-" + ex.Message + Environment.NewLine + "Method:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "Line No" + nLinenum;
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // Logs under a fixed method label, with user id and IP address as one field, and
                // includes the SQL text that was run.
                loVelmera.WriteToErrorLog("TalroTo.getChqbook", ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstring);
                return null;
            }

        }
    }
}
