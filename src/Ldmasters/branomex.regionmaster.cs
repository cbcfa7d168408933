/*
 * Builds Oracle SELECT statements over firm, branch, zone and region tables and over a per-year
 * month table, runs them into a DataTable, and uses the connection, session fields and status
 * message held on the passed loVelmera object. Each method first needs gcConn to be open already
 * and needs a 64-bit process on a 64-bit OS. It then builds the SQL from fixed text, the escaped
 * firm number, condition strings from the caller and, for some Z branch users, a zone or region
 * filter. The query runs through an OracleDataAdapter kept in loVelmera.moDataadapter. Outcomes
 * are reported in gcErrormessage, and on an exception each method closes the connection, calls
 * WriteToErrorLog and returns null.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;

using System.Net.Mail;
namespace Ldmasters
{
    public partial class branomex
    {
        /// <summary>
        /// Returns zone and branch rows for the firm in loVelmera.gcFirmnumber, in one of three
        /// column layouts picked by tnAngleselection. It returns null both when there are no rows
        /// and on any error, and closes gcConn in both cases, so the caller must reopen the
        /// connection before the next call. tcMainstring is added to the WHERE clause as it stands,
        /// so it must be empty or start with its own AND.
        /// </summary>
        public DataTable getZonalmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera)
        {
            DataTable loTable = new DataTable();
            string lcSelectstring = string.Empty;
            try
            {
                // The method never opens the connection itself; it only reads and closes the one
                // the caller set up.
                if (loVelmera.gcConn.State != ConnectionState.Open) { loVelmera.gcErrormessage = "Please open the Database connection...!"; return null; }
                // A 32-bit process on a 64-bit OS is turned away and the connection is closed. A
                // 32-bit OS passes this check.
                if ((Environment.Is64BitOperatingSystem == true) && (Environment.Is64BitProcess == false))
                {
                    loVelmera.gcErrormessage = "!! Please Run the Application in 64Bit Mode !!";
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                    return null;
                }
                // Stays empty, so no zone filter is added, unless gcBranchid starts with Z and is
                // not exactly ZONAL. An empty gcBranchid makes Substring throw, which goes to the
                // catch block.
                string lcZonalprecondition = "";
                if (loVelmera.gcBranchid.Substring(0, 1) == "Z")
                {
                    if (loVelmera.gcBranchid != "ZONAL")
                    {
                        // When gnSubho is 1, the zone list comes from gaZonalfilter. Otherwise a
                        // single gcZonalcode is used, if one is set.
                        if (loVelmera.gnSubho == 1)
                        {
                            int lnZc = 0;
                            // Builds an IN list from the array up to the first blank entry after
                            // the first one. For {"Z1","Z2",""}: 'Z1', is added, the next entry is
                            // non-blank, 'Z2', is added, the next entry is blank, so " NULL)"
                            // closes the list and the loop breaks. The result is " AND B.Zonalcode
                            // IN( 'Z1','Z2', NULL)". The trailing NULL only closes the comma-ended
                            // list, since a NULL member never matches in SQL.
                            lcZonalprecondition = " AND B.Zonalcode IN( ";

                            for (lnZc = 0; lnZc <= loVelmera.gaZonalfilter.Length - 1; lnZc++)
                            {
                                // Single quotes are doubled so a code containing ' stays inside
                                // its SQL string literal.
                                lcZonalprecondition = lcZonalprecondition + "'" + (loVelmera.gaZonalfilter[lnZc] ?? "").Replace("'", "''") + "'" + ",";
                                // Looks one entry ahead to decide whether to keep listing or to
                                // close the list now.
                                if (lnZc + 1 <= loVelmera.gaZonalfilter.Length - 1)
                                {
                                    if ((loVelmera.gaZonalfilter[lnZc + 1].Trim() != string.Empty))
                                    {
                                        lcZonalprecondition += "";
                                    }
                                    else
                                    {
                                        lcZonalprecondition += " NULL)";
                                        break;
                                    }
                                }
                                else
                                {
                                    // The last array entry has been added, so the list is closed
                                    // here. The loop then ends on its own condition.
                                    lcZonalprecondition += " NULL)";
                                }
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(loVelmera.gcZonalcode))
                        {
                            // Filters on one zone. A blank or whitespace gcZonalcode leaves the
                            // filter empty.
                            lcZonalprecondition = " AND B.ZONALCODE='" + loVelmera.gcZonalcode.Replace("'", "''") + "'";
                        }
                    }
                }

                #region Master
                // Values other than 1, 2 and 3 leave lcSelectstring empty when it reaches the
                // adapter.
                switch (tnAngleselection)
                {
                    case 1:
                        #region Angle1
                        // Layout 1 takes the zone from the grouped subquery A. Rows whose branch
                        // code is ZONAL show a blank BranchCode and the description
                        // "Companyname-", because Oracle treats '' as NULL and appends nothing.
                        // For example, north trading becomes North Trading-.
                        lcSelectstring = "SELECT A.Zonalcode,DECODE(A.Branchcode,'ZONAL','',A.BranchCode) AS BranchCode,";
                        lcSelectstring += " B.Ho_branch ,A.Firmid, A.Branchcd,B.Address1, B.Address2, B.Address3, B.Address4, B.Address5,";
                        lcSelectstring += " DECODE(A.BRANCHCODE,'ZONAL',Initcap(A.Companyname)||'-'||DECODE(A.Branchcode,'ZONAL','',A.BranchCode),B.DESCRIPTION) AS DESCRIPTION,";
                        lcSelectstring += " B.MOBILE,B.EMAIL,B.Tin_Tax,B.EARTH1,B.EARTH2,B.Exstring,B.Gstno,B.Exintstring  from ";
                        // Grouping by zonalcode as well as branch, firm and company gives one A
                        // row per zone of a branch. MAX(BRANCHCD) picks a single Branchcd per
                        // group.
                        lcSelectstring += " (SELECT Firmid,Branchcode  ,MAX(BRANCHCD) Branchcd,Companyname,zonalcode  from INV_SUB_FIRM GROUP BY BranchCode,Firmid,Companyname,zonalcode) A";
                        // Trimming both sides lets branch codes that differ only in padding join.
                        // The join also matches on firm, so B rows from other firms are left out.
                        lcSelectstring += " LEFT OUTER JOIN INV_SUB_FIRM B ON trim(a.Branchcode)=trim(B.Branchcode) AND a.firmid=b.firmid";
                        // tcMainstring goes in first and then the zone filter, both added after
                        // the firm condition.
                        lcSelectstring += " WHERE A.Firmid='" + (loVelmera.gcFirmnumber ?? "").Replace("'", "''") + "'" + tcMainstring + " " + lcZonalprecondition;
                        lcSelectstring += " ORDER BY A.Zonalcode";
                        #endregion
                        break;
                    case 2:
                        #region Angle2
                        // Layout 2 drops zonalcode from the grouping, so there is one A row per
                        // branch. The zone shown, and the sort order, come from the joined B rows.
                        lcSelectstring = "SELECT B.Zonalcode,DECODE(A.Branchcode,'ZONAL','',A.BranchCode) AS BranchCode,";
                        lcSelectstring += " B.Ho_branch ,A.Firmid, A.Branchcd,B.Address1, B.Address2, B.Address3, B.Address4, B.Address5,";
                        lcSelectstring += " DECODE(A.BRANCHCODE,'ZONAL',Initcap(A.Companyname)||'-'||DECODE(A.Branchcode,'ZONAL','',A.BranchCode),B.DESCRIPTION) AS DESCRIPTION,";
                        lcSelectstring += " B.MOBILE,B.EMAIL,B.Tin_Tax,B.EARTH1,B.EARTH2,B.Exstring,B.Gstno,B.Exintstring  from ";
                        lcSelectstring += " (SELECT Firmid,Branchcode,MAX(BRANCHCD) Branchcd,Companyname  from INV_SUB_FIRM GROUP BY BranchCode,Firmid,Companyname) A";
                        lcSelectstring += " LEFT OUTER JOIN INV_SUB_FIRM B ON trim(a.Branchcode)=trim(B.Branchcode) AND a.firmid=b.firmid";
                        lcSelectstring += " WHERE A.Firmid='" + (loVelmera.gcFirmnumber ?? "").Replace("'", "''") + "'" + tcMainstring + " " + lcZonalprecondition;
                        lcSelectstring += " ORDER BY B.Zonalcode";
                        #endregion
                        break;
                    case 3:
                        #region Angle3
                        // Layout 3 reads firms from INV_FIRM only and fills the branch and contact
                        // columns with blanks. firmname is shown under Firmid and firmcd replaces
                        // Branchcd.
                        lcSelectstring = "SELECT a.zonalcode,' ' AS  BranchCode,' ' AS Ho_branch ,firmname as Firmid,'' as  firmcd,'' as  Address1,'' as  Address2,'' as  Address3,'' as  Address4,'' as  Address5,";
                        lcSelectstring += "initcap(Companyname) AS DESCRIPTION , '' AS MOBILE,'' AS    EMAIL, '' AS   TIN_TAX ,'' AS  EARTH1,'' AS EARTH2,'' AS  Exstring,'' AS Gstno,'' AS Exintstring ";
                        lcSelectstring += "From INV_FIRM a";
                        // The zone filter is written against alias B, so B. is changed to A. to
                        // point it at INV_FIRM. WHERE 1=1 lets every added condition start with
                        // AND.
                        lcSelectstring = lcSelectstring + " WHERE 1=1" + tcMainstring + " " + lcZonalprecondition.Replace("B.", "A.");
                        lcSelectstring += " ORDER BY A.Zonalcode";
                        #endregion
                        break;
                }
                #endregion
                // The adapter is kept on loVelmera, so each call replaces the one left by the call
                // before.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSelectstring, loVelmera.gcConn);


                int iTotal = loVelmera.moDataadapter.Fill(loTable);
                // Zero rows is treated as a failure: the connection is closed and null is returned
                // instead of an empty table.
                if (loTable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No Data Found";
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                    return null;
                }
                else
                {
                    // The success path leaves the connection open and puts the row count in
                    // gcErrormessage.
                    loVelmera.gcErrormessage = "Number of Records Found : " + loTable.Rows.Count.ToString();
                    return loTable;
                }
            }
            catch (Exception loEx)
            {
                // Stays 0 when the stack trace has no line information.
                var lnLineNumber = 0;
                // Without Multiline, $ matches only at the end of the whole trace, so this passes
                // only when the last frame has a line number.
                if (System.Text.RegularExpressions.Regex.IsMatch(loEx.StackTrace, @":line\s(\d+)$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, @":line\s(\d+)$").Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineNumber);
                    }
                }

                // GetCurrentMethod inside this method gives getZonalmaster, so the message names
                // this method.
                loVelmera.gcErrormessage = "Error : " + loEx.Message + Environment.NewLine + "Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name + "()  Line: " + lnLineNumber;
                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                // User id and login IP are joined with no separator. The SQL text is logged as it
                // stood at the failure and may be empty or only partly built.
                loVelmera.WriteToErrorLog("getZonalmaster", loEx.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSelectstring);
                return null;
            }
        }
        /// <summary>
        /// Works like getZonalmaster but filters by region, using gaRegionfilter or gcRegioncode.
        /// Its layouts return regioncode where the zone layouts return Gstno, except layout 3,
        /// which returns both. Null on no rows or on error, with gcConn closed in both cases.
        /// </summary>
        public DataTable getRegionmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera)
        {
            DataTable loTable = new DataTable();
            string lcSelectstring = string.Empty;
            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open) { loVelmera.gcErrormessage = "Please open the Database connection...!"; return null; }
                if ((Environment.Is64BitOperatingSystem == true) && (Environment.Is64BitProcess == false))
                {
                    loVelmera.gcErrormessage = "!! Please Run the Application in 64Bit Mode !!";
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                    return null;
                }
                string lcZonalprecondition = "";
                // Same gate as the zone method: only gcBranchid values that start with Z but are
                // not ZONAL get a region filter. The variable keeps its zone name but holds a
                // region condition.
                if (loVelmera.gcBranchid.Substring(0, 1) == "Z")
                {
                    if (loVelmera.gcBranchid != "ZONAL")
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            int lnZc = 0;
                            // Same look-ahead IN list as the zone method, with the same trailing
                            // NULL close and the same early stop at the first blank entry after
                            // the first.
                            lcZonalprecondition = " AND B.Regioncode IN( ";
                            for (lnZc = 0; lnZc <= loVelmera.gaRegionfilter.Length - 1; lnZc++)
                            {
                                lcZonalprecondition = lcZonalprecondition + "'" + (loVelmera.gaRegionfilter[lnZc] ?? "").Replace("'", "''") + "'" + ",";
                                if (lnZc + 1 <= loVelmera.gaRegionfilter.Length - 1)
                                {
                                    if ((loVelmera.gaRegionfilter[lnZc + 1].Trim() != string.Empty))
                                    {
                                        lcZonalprecondition += "";
                                    }
                                    else
                                    {
                                        lcZonalprecondition += " NULL)";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcZonalprecondition += " NULL)";
                                }
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(loVelmera.gcRegioncode))
                        {
                            // Single region filter, with quotes doubled. Used when gnSubho is not
                            // 1 and gcRegioncode is not blank.
                            lcZonalprecondition = " AND B.REGIONCODE='" + loVelmera.gcRegioncode.Replace("'", "''") + "'";
                        }
                    }
                }

                #region Master
                switch (tnAngleselection)
                {
                    case 1:
                        #region Angle1
                        lcSelectstring = "SELECT A.Zonalcode,DECODE(A.Branchcode,'ZONAL','',A.BranchCode) AS BranchCode,";
                        lcSelectstring += " B.Ho_branch ,A.Firmid, A.Branchcd,B.Address1, B.Address2, B.Address3, B.Address4, B.Address5,";
                        lcSelectstring += " DECODE(A.BRANCHCODE,'ZONAL',Initcap(A.Companyname)||'-'||DECODE(A.Branchcode,'ZONAL','',A.BranchCode),B.DESCRIPTION) AS DESCRIPTION,";
                        lcSelectstring += " B.MOBILE,B.EMAIL,B.Tin_Tax,B.EARTH1,B.EARTH2,B.Exstring,b.regioncode,B.Exintstring  from ";
                        // Grouping also by regioncode gives one A row per zone, branch and region.
                        // The region column itself is read from the joined B row.
                        lcSelectstring += " (SELECT zonalcode, Firmid, Branchcode ,MAX(BRANCHCD) Branchcd,Companyname , regioncode from INV_SUB_FIRM GROUP BY zonalcode,Branchcode,Firmid,Companyname,regioncode) A";
                        lcSelectstring += " LEFT OUTER JOIN INV_SUB_FIRM B ON trim(a.Branchcode)=trim(B.Branchcode) AND a.firmid=b.firmid";
                        lcSelectstring += " WHERE 1=1";
                        lcSelectstring = lcSelectstring + " AND A.Firmid='" + (loVelmera.gcFirmnumber ?? "").Replace("'", "''") + "'";
                        // Here the region filter comes before tcMainstring. Layout 2 adds them the
                        // other way round. Both are AND terms, so the order does not change which
                        // rows match.
                        lcSelectstring = lcSelectstring + lcZonalprecondition + tcMainstring + " ";
                        lcSelectstring += " ORDER BY A.Zonalcode";
                        #endregion
                        break;
                    case 2:
                        #region Angle2
                        lcSelectstring = "SELECT B.Zonalcode,DECODE(A.Branchcode,'ZONAL','',A.BranchCode) AS BranchCode,";
                        lcSelectstring += " B.Ho_branch ,A.Firmid, A.Branchcd,B.Address1, B.Address2, B.Address3, B.Address4, B.Address5,";
                        lcSelectstring += " DECODE(A.BRANCHCODE,'ZONAL',Initcap(A.Companyname)||'-'||DECODE(A.Branchcode,'ZONAL','',A.BranchCode),B.DESCRIPTION) AS DESCRIPTION,";
                        lcSelectstring += " B.MOBILE,B.EMAIL,B.Tin_Tax,B.EARTH1,B.EARTH2,B.Exstring,A.regioncode,B.Exintstring  from ";
                        // Layout 2 groups without zonalcode, so the zone comes from B, while
                        // regioncode comes from A.
                        lcSelectstring += " (SELECT Firmid,Branchcode,MAX(BRANCHCD) Branchcd,regioncode,Companyname  from INV_SUB_FIRM GROUP BY BranchCode,Firmid,Companyname,regioncode) A";
                        lcSelectstring += " LEFT OUTER JOIN INV_SUB_FIRM B ON trim(a.Branchcode)=trim(B.Branchcode) AND a.firmid=b.firmid WHERE 1=1";
                        lcSelectstring = lcSelectstring + " AND A.Firmid='" + (loVelmera.gcFirmnumber ?? "").Replace("'", "''") + "'" + tcMainstring;
                        lcSelectstring = lcSelectstring + " " + lcZonalprecondition + " ";
                        lcSelectstring += " ORDER BY B.Zonalcode";
                        #endregion
                        break;
                    case 3:
                        #region Angle3
                        lcSelectstring = "SELECT a.zonalcode,' ' AS  BranchCode,' ' AS Ho_branch ,firmname as Firmid,'' as  firmcd,'' as  Address1,'' as  Address2,'' as  Address3,'' as  Address4,'' as  Address5,";
                        lcSelectstring += "initcap(Companyname) AS DESCRIPTION , '' AS MOBILE,'' AS    EMAIL, '' AS   TIN_TAX ,'' AS  EARTH1,'' AS EARTH2,'' AS  Exstring,'' AS Gstno,regioncode, '' AS Exintstring ";
                        // Layout 3 joins firms to regions on zonalcode. The region filter already
                        // points at alias B, which here is INV_REGION, so no renaming is needed.
                        lcSelectstring += "From INV_FIRM a , INV_REGION B";
                        // No space is added between tcMainstring and the filter. The filter text
                        // starts with its own space, so the result is still valid.
                        lcSelectstring = lcSelectstring + " WHERE A.Zonalcode=B.Zonalcode" + tcMainstring + lcZonalprecondition;
                        lcSelectstring += " ORDER BY A.Zonalcode";
                        #endregion
                        break;
                }
                #endregion
                loVelmera.moDataadapter = new OracleDataAdapter(lcSelectstring, loVelmera.gcConn);


                int iTotal = loVelmera.moDataadapter.Fill(loTable);
                // As in the zone method, an empty result closes gcConn and returns null.
                if (loTable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No Data Found";
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                    return null;
                }
                else
                {
                    loVelmera.gcErrormessage = "Number of Records Found : " + loTable.Rows.Count.ToString();
                    return loTable;
                }
            }
            catch (Exception loEx)
            {
                var lnLineNumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(loEx.StackTrace, @":line\s(\d+)$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, @":line\s(\d+)$").Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineNumber);
                    }
                }

                loVelmera.gcErrormessage = "Error : " + loEx.Message + Environment.NewLine + "Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name + "()  Line: " + lnLineNumber;
                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                loVelmera.WriteToErrorLog("getRegionmaster", loEx.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSelectstring);
                return null;
            }
        }

        /// <summary>
        /// Returns month/series rows for the financial year in loVelmera.gnFinancialyear. Unlike
        /// the other two methods, it returns an empty table rather than null when nothing matches,
        /// and it leaves the connection open.
        /// </summary>
        public DataTable getSeriesmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera)
        {
            string lcSelectstring = string.Empty;
            try
            {

                // Checks the process bitness before the connection state and returns without
                // closing the connection.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if ((Environment.Is64BitProcess == false))
                    {

                        loVelmera.gcErrormessage = "!! Please Run the Application in 64Bit Mode !!";
                        return null;
                    }
                }
                // A closed connection gives null with a message, and no exception is logged.
                if (loVelmera.gcConn.State != ConnectionState.Open) { loVelmera.gcErrormessage = "Please open the Database connection...!"; return null; }

                DataTable loTable = new DataTable();
                lcSelectstring = "Select ";
                lcSelectstring += "BACKEND, ";
                lcSelectstring += "INV_FRMMONTH.Firmid AS SERIESID, ";
                lcSelectstring += "INV_FRMMONTH.Monthnm As Seriesname, ";
                lcSelectstring += "INV_FRMMONTH.SMALLNM AS SMALLNM, ";
                lcSelectstring += "INV_FRMMONTH.SERIESNM AS SERIESNM, ";
                lcSelectstring += "INV_FRMMONTH.SHORTNM AS SHORTNM, ";
                lcSelectstring += "INV_FRMMONTH.Firmid As Binno, ";
                // get_Shortname is a database function called in the query. Its result is shown
                // alone and after the firm id with " : ".
                lcSelectstring += "INV_FRMMONTH.Firmid ||' : '||get_Shortname(INV_FRMMONTH.Monthnm) As Series_disp_detail, ";
                lcSelectstring += "get_Shortname(INV_FRMMONTH.Monthnm) As SeriesShortname, ";
                lcSelectstring += "INV_FRMMONTH.BRANCHCD, ";
                lcSelectstring += "INV_FRMMONTH.sGST_PER, ";
                lcSelectstring += "INV_FRMMONTH.cGST_PER, ";
                lcSelectstring += "INV_FRMMONTH.iGST_PER ";
                // The escaped firm number becomes a constant BACKEND column on every row of the
                // inner query.
                lcSelectstring = lcSelectstring + "From (SELECT '" + (loVelmera.gcFirmnumber ?? "").Replace("'", "''") + "'";
                // The table name is built from gnFinancialyear, so a value of 5 reads
                // INV_5_FRMMONTH. tcMainstring and then tcSubstring are added after WHERE 1=1 with
                // no separator, so each must begin with its own space and AND.
                lcSelectstring = lcSelectstring + " AS BACKEND, A.* FROM INV_" + loVelmera.gnFinancialyear + "_FRMMONTH A WHERE 1=1 " + tcMainstring + tcSubstring;
                lcSelectstring += ") INV_FRMMONTH ";
                lcSelectstring += "LEFT OUTER JOIN ";
                // Joins on DATAFOR but selects no column from INV_FIRM_MONTH_DET. Because it is a
                // left join, each inner row appears once for every matching detail row, or once if
                // none match.
                lcSelectstring += "INV_FIRM_MONTH_DET ON INV_FIRM_MONTH_DET.DATAFOR=INV_FRMMONTH.DATAFOR ";
                loVelmera.moDataadapter = new OracleDataAdapter(lcSelectstring, loVelmera.gcConn);

                int iTotal = loVelmera.moDataadapter.Fill(loTable);
                // Zero rows only sets the message; the empty table is still returned below.
                if (loTable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No Data Found";
                }
                else
                {
                    loVelmera.gcErrormessage = "Number of Records Found : " + loTable.Rows.Count.ToString();
                }
                return loTable;
            }
            catch (Exception loEx)
            {
                int lnLineNumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(loEx.StackTrace, @":line\s(\d+)$"))
                {
                    if (Convert.ToDouble(System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, @":line\s(\d+)$").Index) > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineNumber);
                    }
                }

                loVelmera.gcErrormessage = "Error : " + loEx.Message + Environment.NewLine + "Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name + "()  Line: " + lnLineNumber;
                // Only this exception path closes the connection in this method.
                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                loVelmera.WriteToErrorLog("getSeriesmaster", loEx.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSelectstring);
                return null;
            }
        }
    }
}
