/*
 * Reads lookup and report data from an Oracle database into DataTables, using a Velmera.branomex
 * object for the open connection, firm number, branch settings, a shared data adapter and a status
 * message field. Every method runs the same steps. It stops if the connection is not open, and
 * stops and closes the connection when a 32-bit process runs on a 64-bit OS. It then builds its
 * SQL, binds :firmnumber from gcFirmnumber, fills a new DataTable through loVelmera.moDataadapter
 * and puts the row count in gcErrormessage. On an exception it writes an error text with the
 * method name and a line number taken from the stack trace, closes the connection, logs through
 * WriteToErrorLog and returns null, so callers must check for null and read gcErrormessage.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using Microsoft.Win32.SafeHandles;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Ldmasters
{
    public partial class branomex
    {
        /// <summary>ctclipType data set store ctclipType information .</summary>
        /// <param name="tnAngleselection">Show what exe call this method</param>
        /// <param name="tnDatasessionid">Muti user session value .</param>
        /// <param name="tcDbfalias">Show what exe call this method</param> 
        /// <param name="tcMainstring">Show what exe call this method</param> 
        /// <param name="tcSubstring">Show what exe call this method</param> 
        /// <param name="loVelmera">Colleciton of library Velmera.branomex</param> 
        /// <returns>ctclipType DataTable</returns>

        public DataTable getCtclipgroup(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera)
        {
            // Filled by the adapter further down and returned on success; the null returns mean
            // failure.
            DataTable oData = new DataTable();
            string lcSql = string.Empty;
            // The loop counters reuse i, and the catch block reuses ln for the line number it
            // parses out of the stack trace.
            int i, ln;
            try
            {
                // The method never opens the connection itself, so the caller must open gcConn
                // before calling; a closed connection only gets the message "Connection issue".
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection issue";
                    return null;
                }
                // On a 32-bit OS this check is skipped entirely; only a 32-bit process on a 64-bit
                // OS is refused, and that path also closes the caller's connection.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please run the Application in 64 bit";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                var tcFilter = string.Empty;
                var tcFilter_dpm = string.Empty;
                // The branch filter is built only for branch ids that start with "7" and are not
                // exactly "7000". Any other id leaves both filters empty, so only the firm number
                // and the caller's fragments limit the rows. An empty gcBranchid makes Substring
                // throw, which lands in the catch and returns null.
                if (loVelmera.gcBranchid.Substring(0, 1) == "7")
                {
                    if (loVelmera.gcBranchid != "7000")
                    {
                        // With gnSubho set to 1 the IN list comes from the sub-branch array.
                        // Otherwise it holds the single gcBranchcode (see the else branch below).
                        if (loVelmera.gnSubho == 1)
                        {
                            i = 1;
                            tcFilter = " AND ctm.branchid IN ( ";
                            i = 0;
                            // Builds a quoted, comma-separated IN list and stops at the first
                            // blank entry that follows the current one. For example,
                            // ["A","B","",...] becomes " AND ctm.branchid IN ( 'A','B')": 'A' is
                            // followed by a comma because "B" is not blank, then 'B' is closed
                            // with ")" and the loop breaks. The first entry is always appended.
                            for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
                            {
                                // Doubling each single quote keeps a value such as O'X inside its
                                // SQL literal as 'O''X'.
                                tcFilter = tcFilter + "'" + (loVelmera.gaSubbranchho[i] ?? string.Empty).Replace("'", "''") + "'";
                                if (i + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        tcFilter += ",";
                                    }
                                    else
                                    {
                                        tcFilter += ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    // This is reached only on the last array slot, when every
                                    // entry was non-blank, so the list is closed here instead of
                                    // by the break above.
                                    tcFilter += ")";
                                }
                            }
                            // The customer filter is added only when at least one of these seven
                            // flags is 1. It is joined to the branch filter with AND, so a row has
                            // to match both.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1)
                            {
                                i = 0;
                                tcFilter_dpm = " AND (";
                                i = 0;
                                for (i = 0; i <= loVelmera.gaSubbranchcode.Length - 1; i++)
                                {
                                    // Only one flag decides the prefix for the whole loop, in this
                                    // order: Family F, SubFamily S, Dealer D, current dealer D,
                                    // team leader TL, introducer I, and otherwise R. The final
                                    // else is reached only when the relationship flag is the one
                                    // set. For example, the family flag with sub-branch codes
                                    // "101" and "102" gives " AND (dpm.custcategory='F101' OR
                                    // dpm.custcategory='F102')".
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        tcFilter_dpm = tcFilter_dpm + "dpm.custcategory='F" + (loVelmera.gaSubbranchcode[i] ?? string.Empty).Replace("'", "''") + "'";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        tcFilter_dpm = tcFilter_dpm + "dpm.custcategory='S" + (loVelmera.gaSubbranchcode[i] ?? string.Empty).Replace("'", "''") + "'";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        tcFilter_dpm = tcFilter_dpm + "dpm.custcategory='D" + (loVelmera.gaSubbranchcode[i] ?? string.Empty).Replace("'", "''") + "'";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        // The current-dealer flag is the only case that tests
                                        // dpm.loancategory instead of dpm.custcategory.
                                        tcFilter_dpm = tcFilter_dpm + "dpm.loancategory='D" + (loVelmera.gaSubbranchcode[i] ?? string.Empty).Replace("'", "''") + "'";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        tcFilter_dpm = tcFilter_dpm + "dpm.custcategory='TL" + (loVelmera.gaSubbranchcode[i] ?? string.Empty).Replace("'", "''") + "'";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        tcFilter_dpm = tcFilter_dpm + "dpm.custcategory='I" + (loVelmera.gaSubbranchcode[i] ?? string.Empty).Replace("'", "''") + "'";
                                    }
                                    else
                                    {
                                        tcFilter_dpm = tcFilter_dpm + "dpm.custcategory='R" + (loVelmera.gaSubbranchcode[i] ?? string.Empty).Replace("'", "''") + "'";
                                    }
                                    // The terminator logic matches the branch loop: " OR " goes
                                    // between entries, and ")" goes either before the first blank
                                    // entry or after the last slot.
                                    if (i + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            tcFilter_dpm += " OR ";
                                        }
                                        else
                                        {
                                            tcFilter_dpm += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        tcFilter_dpm += ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The single branch code goes through the same quote doubling as the
                            // list entries.
                            tcFilter = " AND ctm.branchid IN ('" + (loVelmera.gcBranchcode ?? string.Empty).Replace("'", "''") + "') ";
                        }
                    }
                }
                // Only case 1 builds a query. Any other tnAngleselection leaves lcSql empty when
                // it is handed to the adapter.
                int lnSelect = tnAngleselection;
                switch (lnSelect)
                {
                    case 1:
                        lcSql = " Select distinct ctc.ctclipgroup,ctm.branchid ";
                        lcSql += " From ldmasters.tblctclipmaster ctm ";
                        lcSql += " join kesdata.t_cntrl_hdr_full ctc on ctm.firmnumber=ctc.firm_no and ctm.branchid =ctc.com_code and ctm.acctclipgroup =ctc.sl_act_no ";
                        // dpm is a left join, but the customer filter puts dpm columns in the
                        // WHERE clause. When that filter is active, rows with no dpm match are
                        // dropped.
                        lcSql += " left join kesdata.lmv_dp_only dpm on ctc.firm_no=dpm.firm_no and ctc.com_code=dpm.com_code and ctc.sl_act_no =dpm.custcategory and ctc.iss_no=dpm.applicationnumber ";
                        lcSql = lcSql + " WHERE ctm.firmnumber = :firmnumber ";
                        // The caller fragments go in straight after the firm condition and before
                        // the branch and customer filters, so each one needs its own leading
                        // connector such as AND.
                        lcSql = lcSql + tcMainstring + tcSubstring + tcFilter + tcFilter_dpm;
                        // Sorts by the first two selected columns, ctclipgroup and then branchid.
                        lcSql += " order by 1,2 ";
                        break;
                }
                // Replaces the adapter stored on loVelmera, so after this call moDataadapter
                // belongs to this query.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                // The parameter name firmnumber binds to the :firmnumber placeholder in the WHERE
                // clause.
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loVelmera.gcFirmnumber));
                int data = loVelmera.moDataadapter.Fill(oData);

                // On success gcErrormessage holds a row count, not an error, e.g. "Number of Rows
                // Selected 12".
                loVelmera.gcErrormessage = "Number of Rows Selected " + oData.Rows.Count;
                return oData;
            }
            catch (Exception loEx)
            {
                ln = 0;
                if (Regex.IsMatch(loEx.StackTrace, @"\d+$"))
                {
                    if (Regex.Match(loEx.StackTrace, @"\d+$").Index > 0)
                    {
                        int.TryParse(Regex.Match(loEx.StackTrace, @":line (\d+)").Groups[1].Value, out ln);
                    }
                }
                // The text looks like "Error is :<message>", then a newline, then "procedure
                // name:getCtclipgroup,line number153".
                loVelmera.gcErrormessage = "Error is :" + loEx.Message + System.Environment.NewLine + "procedure name:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",line number" + ln;
                // Closing here means later calls with the same loVelmera fail the connection check
                // until the caller reopens gcConn.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The log gets the source name, the trace, the message, the firm number, the user
                // id joined directly to the login IP, and the failing SQL text.
                loVelmera.WriteToErrorLog("Velmera", loEx.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSql);
                return null;
            }
           }

        /// <summary>get Accountgroupmaster data set store Accountgroupmaster information .</summary>
        /// <param name="tnAngleselection">Show what exe call this method</param>
        /// <param name="tnDatasessionid">Muti user session value .</param>
        /// <param name="tcDbfalias">Show what exe call this method</param> 
        /// <param name="tcMainstring">Show what exe call this method</param> 
        /// <param name="tcSubstring">Show what exe call this method</param> 
        /// <param name="tcBackend">this is for oracle," cursor to return for oracle. for mysql it will be empty string</param> 
        /// <param name="loVelmera">Colleciton of library Velmera.branomex</param> 
        /// <returns>Accountgroupmaster DataTable</returns>

        public DataTable getAccountgroupmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera)
        {
            // Declared outside the try so the catch block can pass the SQL text to the error log.
            string lcsql = string.Empty;
            try
            {
                DataTable Oda = new DataTable();
                // These guards run in the same order as in getCtclipgroup, so a closed connection
                // or a 32-bit process gives the same messages and null result.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection issue";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please run the Application in 64 bit";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // The query is fixed apart from the firm number. It lists distinct GL names and
                // account numbers that have a control header with the same account, firm and
                // company code.
                lcsql = " SELECT distinct gl.gl_name, gl.sl_act_no as groupcode ";
                lcsql += " FROM kesdata.t_gl_file gl ";
                lcsql += " INNER JOIN kesdata.t_cntrl_hdr cn ON gl.sl_act_no=cn.sl_act_no ";
                lcsql += " AND gl.firm_no=cn.firm_no ";
                lcsql += " AND gl.com_code=cn.com_code ";
                lcsql += " WHERE gl.firm_no = :firmnumber ";

                // This overwrites the shared adapter on loVelmera, just as the other methods do.
                loVelmera.moDataadapter = new OracleDataAdapter(lcsql, loVelmera.gcConn);
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loVelmera.gcFirmnumber));
                loVelmera.moDataadapter.Fill(Oda);
                loVelmera.gcErrormessage = "Number of Rows Selected " + Oda.Rows.Count;

                return Oda;

            }
            catch (Exception loEx)
            {
                // The line number is parsed the same way as in getCtclipgroup, and 0 means none
                // was found.
                int ln = 0;
                if (Regex.IsMatch(loEx.StackTrace, @"\d+$"))
                {
                    if (Regex.Match(loEx.StackTrace, @"\d+$").Index > 0)
                    {
                        int.TryParse(Regex.Match(loEx.StackTrace, @":line (\d+)").Groups[1].Value, out ln);
                    }
                }
                loVelmera.gcErrormessage = "Error is :" + loEx.Message + System.Environment.NewLine + "procedure name:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",line number" + ln;
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The SQL text is logged with the error so the query that failed can be seen.
                loVelmera.WriteToErrorLog("Velmera", loEx.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcsql);
                return null;
            }
        }

        /// <summary>
        /// Returns one row per slip joined to its loan header, beneficiary GL account, issuer
        /// customer and issuer DP record, limited to the connection's firm number. The guards,
        /// adapter use and error handling follow the same order as the methods above.
        /// </summary>
        public DataTable getNbfcpoaslipbook(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex Velmera)
        {
            string lcsql = string.Empty;

            try
            {
                DataTable oData = new DataTable();
                if (Velmera.gcConn.State != ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "Connection issue";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        Velmera.gcErrormessage = "Please run the Application in 64 bit";
                        if (Velmera.gcConn.State == ConnectionState.Open)
                        {
                            Velmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Dates come back as dd/mm/yyyy strings, not date values. tell_aprofessionalfirm
                // is called four times with the first three characters of the issuer custcode and
                // a different last argument each time (9, 7, 6, 8), giving the parent house,
                // branch, region and division columns.
                lcsql = " select co.slipno,ps.appno,iss.iss_no as issuerno,to_char(ps.issuedate,'dd/mm/yyyy') as issuedate,iss.custname as issuername,ps.beneficiaryname,ps.beneficiarycustcode,to_char(ps.firstexpdate,'dd/mm/yyyy')as firstexpdate,tell_aprofessionalfirm(iss.firm_no,substr(iss.custcode,1,3),0,9) as issparenthouse";
                lcsql += " ,ps.ppurpose,ps.dulycertifiedddoc,dp.custname,tell_aprofessionalfirm(iss.firm_no,substr(iss.custcode,1,3),0,7) as issbranch,tell_aprofessionalfirm(iss.firm_no,substr(iss.custcode,1,3),0,6) as issregion";
                lcsql += " ,tell_aprofessionalfirm(iss.firm_no,substr(iss.custcode,1,3),0,8) as issdivision from";
                // The tables are listed with commas and joined in the WHERE clause, so these are
                // inner joins and a slip missing any related row is left out.
                lcsql += " kesdata.t_poa_file_full ps,kesdata.t_gl_file_full ben,kesdata.lmv_customer_join iss,kesdata.lmv_dp_only dp,kesdata.t_loan_header_full co";
                // The slip number is matched against the end of the loan reference. substr with a
                // negative start takes the last length(slipno) characters, so slipno '1234'
                // matches ref_no 'AB001234'.
                lcsql += " where ps.firmnumber=co.firm_no and ps.branchid=co.com_code and ps.slipno=substr(co.ref_no,-length(ps.slipno)) and ps.firmnumber=ben.firm_no and ben.com_code=ps.branchid";
                lcsql += " and ps.beneficiarycustcode=ben.sl_act_no and ps.firmnumber=iss.firm_no and ps.branchid=iss.com_code and iss.iss_no=co.iss_no and ps.firmnumber=dp.firm_no and dp.com_code=iss.com_code";
                // The DP record is tied to the issuer by both category and application number.
                lcsql += " and dp.custcategory=iss.custcategory and dp.applicationnumber=iss.applicationnumber";
                lcsql += " and ps.firmnumber=:firmnumber";

                Velmera.moDataadapter = new OracleDataAdapter(lcsql, Velmera.gcConn);
                Velmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", Velmera.gcFirmnumber));
                int data = Velmera.moDataadapter.Fill(oData);
                Velmera.gcErrormessage = "Number of Rows Selected " + oData.Rows.Count;

                return oData;
            }
            catch (Exception loEx)
            {
                // The line number is extracted the same way as in the first two methods.
                int ln = 0;
                if (Regex.IsMatch(loEx.StackTrace, @"\d+$"))
                {
                    if (Regex.Match(loEx.StackTrace, @"\d+$").Index > 0)
                    {
                        int.TryParse(Regex.Match(loEx.StackTrace, @":line (\d+)").Groups[1].Value, out ln);
                    }
                }
                Velmera.gcErrormessage = "Error is :" + loEx.Message + System.Environment.NewLine + "procedure name:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",line number" + ln;
                if (Velmera.gcConn.State == ConnectionState.Open)
                {
                    Velmera.gcConn.Close();
                }
                // The user id and IP are logged together with the SQL text.
                Velmera.WriteToErrorLog("Velmera", loEx.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, lcsql);
                return null;
            }

        }

        /// <summary>
        /// Builds a wide record of DP customer details together with clip master firm and bank
        /// details, asset group, and make and model data, limited to the connection's firm number.
        /// On failure it logs before closing the connection, and it passes an empty user field.
        /// </summary>
        public DataTable getdpmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring,
           string tcBackend, Velmera.branomex loVelmera)
        {
            string lcSql = string.Empty;

            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection issue";
                    return null;
                }
                //THIS FUNCTION IS USED TO CHECKING CLIENT SYSTEM OPERATING SYSTEM AND APPLICATION RUNNING MODE.
                //THIS FUNCTION SHOULD BE CALLED BEFORE CALLING SQL CONNECTION
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please run the Application in 64 bit";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Created only after both guards pass and filled by the single query below.
                DataTable oData = new DataTable();
                lcSql = "  select distinct dpm.branchid,dpm.applicationnumber,dpm.custcategory,dpm.custname,dpm.level1purpose,dpm.dpamt,dpm.cust2,dpm.age1a,dpm.age1m,dpm.age1d,dpm.age2a,dpm.age2m,dpm.age2d,dpm.profession1,dpm.income2,dpm.category1,dpm.dialcode11,dpm.dialcode12,dpm.dialcode13,dpm.communcationadd1,dpm.level1purpose ";
                lcSql = lcSql + " ,dpm.custsubcategory,dpm.cust1,dpm.applicantname2,dpm.tenure,dpm.income1,dpm.authid,dpm.authname,dpm.rnetworth,dpm.fnetworth,dpm.placeofworkpb1,dpm.assetclasification,dpm.remarks,dpm.transportationnamedp,dpm.assetstatustype,dpm.totalestimatecost ";
                lcSql = lcSql + " ,dpm.desiantionplace,dpm.distancedp,dpm.amountpurchasepolicy,dpm.amount_2wheelerdp,dpm.totalpowerdp,dpm.cust3,dpm.paymentwisedp,to_char(dpm.dateofbirth3,'dd/mm/yyyy') as dobdp ";
                lcSql = lcSql + " ,dpm.age3a, dpm.terms as dpterms,trunc(dpm.noofinstall,0) as monthlyemidp,tell_aprofessionalfirm(dpm.firm_no,substr(dpm.custcategory,1,3),0,2) as depositornamedp ";
                lcSql = lcSql + " ,dpm.pitbranch,dpm.pitbranchcode,dpm.pitperadd1branch,dpm.pitperadd2branch ";
                lcSql = lcSql + " ,dpm.pitperadd3branch,dpm.pitperadd4branch,dpm.pitpercitybranch,dpm.pitperpinbranch, ";
                lcSql = lcSql + " dpm.pitperadd1branchc,dpm.pitperadd2branchc ";
                lcSql = lcSql + " ,dpm.pitperadd3branchc,dpm.pitperadd4branchc,dpm.pitpercitybranchc,dpm.pitperpinbranchc,dpm.pitpinpb,dpm.pit_pcitypb,dpm.pitperadd,dpm.pitperadd2,dpm.pitperadd3,dpm.pitperadd4 ";
                // The branch name comes from a scalar subquery on lcv_branch with bank_code 'CTC'.
                // A branch with no matching row gives a null dpbranchnamepb, not a dropped row.
                lcSql = lcSql + " ,dpm.pitpercity,dpm.pitperpin,dpm.pstate as pitstate,(select branchname from kesdata.lcv_branch where branchid=dpm.branchid and bank_code='CTC') as dpbranchnamepb,ctm.firmname,ctm.firmadd1 ";
                lcSql = lcSql + " , ctm.firmadd2, ctm.firmadd3, ctm.firmadd4, ctm.firmcity, ctm.firmpin, ctm.contactperson, ctm.bankname, ctm.banksubbranch, ctm.bankifsec, ctm.acctclipgroup, tblctassetmaster.ctassetgroupname, tblctassetmaster.ctassetgroup,dpm.language1 ";
                // The control header joins the clip master on branch_code, and the derived table
                // mt brings asset and make/model data per agreement.
                lcSql = lcSql + "from kesdata.t_cntrl_hdr_full ctc join ldmasters.tblctclipmaster ctm On ctc.branch_code = ctm.branchid join (SELECT cm.AGREEMENTNO, cnhdr.sl_act_no,cnhdr.ref_no,cnhdr.iss_no,mt.maketype,mt.modeltype,mt.contactpersonname,mt.mobileno typetype ";
                lcSql = lcSql + " FROM kesdata.t_cntrl_hdr_full cnhdr INNER JOIN kesdata.lmv_CTCLIP_ASSET su ON (cnhdr.REF_NO = su.REF_NO) AND (cnhdr.COM_CODE = su.COM_CODE) AND (cnhdr.FIRM_NO = su.FIRM_NO) INNER JOIN ";
                lcSql = lcSql + " kesdata.t_assetmaster cm  ON (su.COM_CODE = cm.COM_CODE) AND (su.FIRM_NO = cm.FIRM_NO) AND (su.ITEMNO = cm.ITEMNO) INNER JOIN kesdata.t_makemodel_master mt ";
                // A make/model row must match the asset on every listed code column, from make
                // through cost centre and colour. An asset with any code that has no match drops
                // out.
                lcSql = lcSql + " on cnhdr.firm_no=mt.firm_no and mt.makeiscd=cm.o_makeiscd and mt.modelfamilycode=cm.o_modelfamilycode and mt.modelseriescode=cm.o_modelseriescode and mt.enginecapcode=cm.o_enginecapcode and mt.varientcode=cm.o_varientcode and";
                lcSql = lcSql + " mt.modelyearcode=cm.o_modelyearcode and mt.fueltypecode=cm.o_fueltypecode and mt.seatingcapcode=cm.o_seatingcapcode and mt.vehiclebodycode=cm.o_vehiclebodycode and mt.transmissiomcode=cm.o_trannsmissioncode and  mt.costcentrecode=cm.o_costcentrecode ";
                // Assets whose chassis number is the literal 'EMPTYCHASISNO' are excluded.
                lcSql = lcSql + " and mt.colourcode=cm.o_colourcode and cm.chasisno<>'EMPTYCHASISNO'  ";
                // The derived table is joined on cmpassetdes, and the DP and PC views are inner
                // joins, so a control header lacking a DP or PC record is left out.
                lcSql = lcSql + " ) mt on cmpassetdes=mt.agreementno join kesdata.lmv_dp_only dpm on ctc.firm_no=dpm.firm_no and ctc.com_code=dpm.com_code and ctc.sl_act_no =dpm.custcategory and ctc.iss_no=dpm.applicationnumber join kesdata.lmv_pc_only pbpit on ctc.firm_no=pbpit.firm_no and ctc.com_code=pbpit.com_code and ctc.ref_no = pbpit.ref_no ";
                // The asset group name comes from tblctassetmaster, matched on clip group, branch
                // and firm together.
                lcSql = lcSql + " join ldmasters.tblctassetmaster tblctassetmaster on ctm.acctclipgroup=tblctassetmaster.acctclipgroup and ctm.BRANCHID=tblctassetmaster.BRANCHID and ctm.FIRMNUMBER=tblctassetmaster.FIRMNUMBER where ctc.FIRM_NO = :firmnumber  ";
                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loVelmera.gcFirmnumber));
                loVelmera.moDataadapter.Fill(oData);
                loVelmera.gcErrormessage = "Number of Rows Selected " + oData.Rows.Count;

                return oData;

            }
            catch (Exception loEx)
            {
                // Here the line value is kept as a string, not parsed to an integer.
                string ln = string.Empty;
                if (Regex.IsMatch(loEx.StackTrace, @"\d+$"))
                {
                    if (Regex.Match(loEx.StackTrace, @"\d+$").Index > 0)
                    {
                        // This takes everything after the first ":line " up to the end of the
                        // trace. For a multi-frame trace it therefore holds the first line number
                        // followed by the remaining frames, not just the number.
                        ln = Convert.ToString((loEx.StackTrace.Substring((loEx.StackTrace.IndexOf(":line ", 0) + 6))));
                    }
                }
                loVelmera.gcErrormessage = "Error is :" + loEx.Message + System.Environment.NewLine + "procedure name:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",line number" + ln;
                // The error is logged before the connection is closed, and the user field is an
                // empty string.
                loVelmera.WriteToErrorLog("Velmera", loEx.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "", lcSql);
                // Closing here, as in the other methods, means the caller has to reopen gcConn
                // before the next call.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }

        }
    }
}
