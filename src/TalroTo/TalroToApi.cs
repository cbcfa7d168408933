/*
 * Runs per-client report queries over an Oracle connection carried by a Velmera.branomex object,
 * and returns each result as a DataTable, DataSet or JSON string. Each report method except
 * getContractDetails first checks three things: the shared connection must be open, a 64-bit OS
 * must be running a 64-bit process, and Getfirmlist must return a string beginning "OK". Most of
 * them then read the client's parameter-file rows to get a footer value, pass it to a routine in
 * another component, and judge that routine by the prefix it leaves in loVelmera.gcErrormessage.
 * Failures reach the caller as a null return with the reason in gcErrormessage. Most exit paths
 * close the shared connection, so a caller reusing loVelmera must reopen it before the next call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TalroTo
{
    /// <summary>
    /// Keeps no state of its own. The connection, the data adapter in moDataadapter and the error
    /// text in gcErrormessage all live on the loVelmera object passed to each call, and each later
    /// query overwrites them.
    /// </summary>
    public class SYDALIAApi
    {
        public SYDALIAApi()
        {
        }

        //Stcplus FInancial statement api
        public DataSet getFinancialstmt(DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber,
            string tcClientcode, int tnAngleselection, int tnParticularexchange, string tcExchangecode, Velmera.branomex loVelmera, 
            AldeRia.branomex loAldeRia,int tnEconfirmFlag, int tnPrintacctwithouttran, string tcFirmFilter)
        {
            // Declared outside the try so the catch block can log the statement. It stays null if
            // the failure happens before the query text is built.
            string lcSqlcommand = null;
            string lcTranFinyear = null;
            // ds starts as an empty DataSet and is replaced by the statement routine's result.
            // frmdetail receives the client's parameter-file rows.
            var ds = new DataSet();
            var frmdetail =new DataTable();
            // Wraps the client code in single quotes for the financial-statement routine, so
            // client C1 is passed as 'C1'.
            string lccode = "'" + tcClientcode + "'";
            
            try
            {
                // A closed connection returns null at once, with no close call, and takes its
                // message from loAldeRia.gcDbConnectionerr.
                if ((loVelmera.gcConn.State != ConnectionState.Open))
                {
                    loVelmera.gcErrormessage = loAldeRia.gcDbConnectionerr;
                    return null;
                }
                // Only a 32-bit process on a 64-bit OS is rejected. On a 32-bit OS this check is
                // skipped entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loVelmera.gcErrormessage ="Please run the API in the x64 (64-Bit) Mode.";
                        if ((loVelmera.gcConn.State == ConnectionState.Open))
                        { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }

                // Getfirmlist signals success with a string beginning "OK". Any other text,
                // including its own <<error>> message, is copied into gcErrormessage as the reason
                // for the null return.
                var loFirmfilter = Getfirmlist(tcFirmFilter, loVelmera);
                
                if ((string.IsNullOrEmpty(loFirmfilter) || loFirmfilter.Substring(0, 2) != "OK"))
                {
                    loVelmera.gcErrormessage = loFirmfilter;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                var loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand();
                loCommand.Connection = loVelmera.gcConn;
                // BindByName makes Oracle match :clientcode and the :firmN placeholders by name,
                // so the order of the Parameters.Add calls need not follow their order in the SQL.
                loCommand.BindByName = true;
                // AddFirmListParameters adds the firm parameters to loCommand and returns their
                // placeholders, so it must run against this same command. Firms in the filter get
                // sortnumber 2 and sort first. For filter "'01','02'" the IN list is
                // ":firm0,:firm1". For an empty filter it is NULL, which matches nothing and
                // leaves every row at 1.
                lcSqlcommand = "select case when FIRMNUMBER in (" + AddFirmListParameters(loCommand, tcFirmFilter) + ") then  2 else 1 end  as sortnumber , trim(FORMNAME) formname,FORMFOOTER,FORMQUESTIONNAIRE,DPCD,RESIPHNO FROM MSAJAG.PARAMETERFILE WHERE FIRMNUMBER IN (SELECT FIRMNUMBER FROM MSAJAG.CLIENTMASTER WHERE CLIENTCODE = :clientcode) order by sortnumber desc, FIRMNUMBER ";
                loCommand.CommandText = lcSqlcommand;
                // A null client code binds as DBNull. CLIENTCODE = NULL then matches no row, so
                // frmdetail comes back empty.
                loCommand.Parameters.Add("clientcode", (object)tcClientcode ?? DBNull.Value);
                // Stored on loVelmera, replacing the adapter Getfirmlist left there.
                loVelmera.moDataadapter = new  Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
                var rcnt = loVelmera.moDataadapter.Fill(frmdetail);
                if ((frmdetail.Rows.Count > 0))
                {
                    // Row 0 is the top firm by the ORDER BY, meaning a filtered firm first and
                    // then the lowest FIRMNUMBER. "Formfooter" finds the FORMFOOTER column because
                    // DataTable column lookup falls back to a case-insensitive match. With no
                    // rows, lcTranFinyear stays null and this method still goes on, unlike the
                    // other report methods.
                    lcTranFinyear = Convert.ToString(frmdetail.Rows[0]["Formfooter"]);
                }

                var loFinancialst = new financialstatement.financestmt();
                // The statement routine receives the quoted client code, the footer value and
                // loVelmera.gcFirmnumber together with the caller's dates, angle, exchange and
                // flag values. The remaining zeros, ones and empty strings are fixed for this
                // call.
                ds = loFinancialst.getFinancialstatement(tdStartdate, tdEnddate, 0, tnAngleselection, 0, "", "", lccode, "", 0, 0,
                    tnParticularexchange, tcExchangecode, 1, lcTranFinyear, loVelmera.gcFirmnumber, loVelmera, tnEconfirmFlag, tnPrintacctwithouttran, 0);
                // The routine signals success by leaving gcErrormessage beginning "OK". Otherwise
                // the caller gets an empty DataSet rather than null, and the routine's message
                // stays in gcErrormessage.
                if (((loVelmera.gcErrormessage).ToString().Substring(0, 2) != "OK"))
                {
                    ds = new DataSet();
                }
                
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                // On every path that reaches here, ds may be empty but is never null.
                return ds;
            }
            catch(Exception ex)
            {
                var api_Detail_Stacktrace = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
                { if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0) { api_Detail_Stacktrace = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 4)); } }
                // Builds the error text with <<error>> and <<<detail>>> markers around the
                // message, method name and location. Because it never begins "OK", callers that
                // test that prefix treat it as a failure.
                loVelmera.gcErrormessage = "<<error>>" + ex.Message + System.Environment.NewLine + "Method Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "<<<detail>>>" + api_Detail_Stacktrace;
                // Logs lcSqlcommand as the failing statement. It is null when the exception came
                // before the query text was built.
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "","0",lcSqlcommand);
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                // A null return with gcErrormessage beginning "<<error>>" marks an exception, as
                // distinct from the plain messages the guard checks leave.
                return null;
            }
            
        }

        /// <summary>
        /// Returns a client's transaction rows from globalcashplusfotransaction. It runs the same
        /// guard and parameter-file steps as getFinancialstmt, but returns null when the client has
        /// no parameter rows.
        /// </summary>
        public DataTable getTransactionStmt(DateTime tdStartdate, DateTime tdEnddate, string tcExchangecode, string tcBooktype, 
            string tcClientcode, string tcFirmFilter, string tcProduct, Velmera.branomex loVelmera, AldeRia.branomex loAldeRia)
        {
            string lcSqlcommand = null;
            string lcTranFinyear = null;
            
            // frmdetail holds the parameter-file rows, and foTrantt holds the routine's result or
            // an empty table.
            var frmdetail = new DataTable();
            var foTrantt = new DataTable();
            
            try
            {
                if ((loVelmera.gcConn.State != ConnectionState.Open))
                {
                    loVelmera.gcErrormessage = loAldeRia.gcDbConnectionerr;
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please run the API in the x64 (64-Bit) Mode.";
                        if ((loVelmera.gcConn.State == ConnectionState.Open))
                        { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }

                var loFirmfilter = Getfirmlist(tcFirmFilter, loVelmera);

                if ((string.IsNullOrEmpty(loFirmfilter) || loFirmfilter.Substring(0, 2) != "OK"))
                {
                    loVelmera.gcErrormessage = loFirmfilter;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                var loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand();
                loCommand.Connection = loVelmera.gcConn;
                loCommand.BindByName = true;
                // Same firm-priority query as in getFinancialstmt, so the first row again belongs
                // to a firm named in tcFirmFilter when one matches.
                lcSqlcommand = "select case when FIRMNUMBER in (" + AddFirmListParameters(loCommand, tcFirmFilter) + ") then  2 else 1 end  as sortnumber , trim(FORMNAME) formname,FORMFOOTER,FORMQUESTIONNAIRE,DPCD,RESIPHNO FROM MSAJAG.PARAMETERFILE WHERE FIRMNUMBER IN (SELECT FIRMNUMBER FROM MSAJAG.CLIENTMASTER WHERE CLIENTCODE = :clientcode) order by sortnumber desc, FIRMNUMBER ";
                loCommand.CommandText = lcSqlcommand;
                loCommand.Parameters.Add("clientcode", (object)tcClientcode ?? DBNull.Value);
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
                loVelmera.moDataadapter.Fill(frmdetail);
                var lcUserDetail = string.Empty;
                if ((frmdetail.Rows.Count > 0))
                {
                    lcTranFinyear = Convert.ToString(frmdetail.Rows[0]["Formfooter"]);
                    // Joins the client code and footer value with a tilde. For example, client C1
                    // and footer F give "C1~F", and the routine receives this string in place of
                    // the bare client code.
                    lcUserDetail = tcClientcode + "~" + lcTranFinyear;
                }
                else
                {
                    // Reached when the client code matched no CLIENTMASTER row, or was null, so
                    // there is no footer value to pass on.
                    loVelmera.gcErrormessage = "Problem in fetching detail for " + tcClientcode;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                var loGlobaldetails = new globalreports.globaldetails();

                // nd_LP is 1 when tcExchangecode is null, empty or only whitespace, and 0
                // otherwise. It is passed next to the code itself. nd_LP1 below does the same for
                // tcBooktype.
                short nd_LP = 0;
                if (string.IsNullOrWhiteSpace(tcExchangecode))
                {
                    nd_LP = 1;
                }

                short nd_LP1 = 0;
                if (string.IsNullOrWhiteSpace(tcBooktype))
                {
                    nd_LP1 = 1;
                }

                // tcFirmFilter and tcProduct pass through unchanged. The literal numbers, empty
                // strings and false flags are fixed for this call.
                foTrantt = loGlobaldetails.globalcashplusfotransaction(nd_LP, tcExchangecode,
                          nd_LP1, tcBooktype, 1, 9999999, tdStartdate, tdEnddate,
                          0, 1, 0, "", "", "",
                          0, "", "", "", false, lcUserDetail, tcFirmFilter,
                          loVelmera, tcProduct, "", loAldeRia, false);
                // Any prefix other than "OK" swaps the result for an empty DataTable, so a failed
                // routine yields an empty table, not null.
                if (((loVelmera.gcErrormessage).ToString().Substring(0, 2) != "OK"))
                {
                    foTrantt = new DataTable();
                }

                // Closed here because every method leaves the shared connection closed on this
                // path.
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return foTrantt;
            }
            catch (Exception ex)
            {
                var api_Detail_Stacktrace = string.Empty;
                // Same stack-trace trimming as in getFinancialstmt.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
                { if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0) { api_Detail_Stacktrace = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 4)); } }
                loVelmera.gcErrormessage = "<<error>>" + ex.Message + System.Environment.NewLine + "Method Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "<<<detail>>>" + api_Detail_Stacktrace;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "0", lcSqlcommand);
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return null;
            }
        }

        /// <summary>
        /// Follows getTransactionStmt step for step, but hands the work to geteachtranprofitloss
        /// with report value 9 and the caller's market date.
        /// </summary>
        public DataTable getCapitalgainstmt(DateTime tdStartdate, DateTime tdEnddate, DateTime tdMarketdate, string tcExchangecode, string tcBooktype, string tcClientcode,
           string tcFirmFilter, string tcProduct, Velmera.branomex loVelmera, AldeRia.branomex loAldeRia)
        {
            string lcSqlcommand = null;
            string lcTranFinyear = null;

            var frmdetail = new DataTable();
            var foTrantt = new DataTable();

            try
            {
                if ((loVelmera.gcConn.State != ConnectionState.Open))
                {
                    loVelmera.gcErrormessage = loAldeRia.gcDbConnectionerr;
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please run the API in the x64 (64-Bit) Mode.";
                        if ((loVelmera.gcConn.State == ConnectionState.Open))
                        { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }

                var loFirmfilter = Getfirmlist(tcFirmFilter, loVelmera);

                if ((string.IsNullOrEmpty(loFirmfilter) || loFirmfilter.Substring(0, 2) != "OK"))
                {
                    loVelmera.gcErrormessage = loFirmfilter;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                var loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand();
                loCommand.Connection = loVelmera.gcConn;
                loCommand.BindByName = true;
                lcSqlcommand = "select case when FIRMNUMBER in (" + AddFirmListParameters(loCommand, tcFirmFilter) + ") then  2 else 1 end  as sortnumber , trim(FORMNAME) formname,FORMFOOTER,FORMQUESTIONNAIRE,DPCD,RESIPHNO FROM MSAJAG.PARAMETERFILE WHERE FIRMNUMBER IN (SELECT FIRMNUMBER FROM MSAJAG.CLIENTMASTER WHERE CLIENTCODE = :clientcode) order by sortnumber desc, FIRMNUMBER ";
                loCommand.CommandText = lcSqlcommand;
                loCommand.Parameters.Add("clientcode", (object)tcClientcode ?? DBNull.Value);
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
                loVelmera.moDataadapter.Fill(frmdetail);
                var lcUserDetail = string.Empty;
                if ((frmdetail.Rows.Count > 0))
                {
                    lcTranFinyear = Convert.ToString(frmdetail.Rows[0]["Formfooter"]);
                    lcUserDetail = tcClientcode + "~" + lcTranFinyear;
                }
                else
                {
                    loVelmera.gcErrormessage = "Problem in fetching detail for " + tcClientcode;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                var loGlobaldetails = new globalreports.globaldetails();

                short nd_LP = 0;
                if (string.IsNullOrWhiteSpace(tcExchangecode))
                {
                    nd_LP = 1;
                }

                short nd_LP1 = 0;
                if (string.IsNullOrWhiteSpace(tcBooktype))
                {
                    nd_LP1 = 1;
                }

                // The 9 sits in the argument position that getProfitandloss fills with 1 or 3.
                // This method and getProfitandloss share geteachtranprofitloss and differ only in
                // that value and in the flags derived from their inputs.
                foTrantt = loGlobaldetails.geteachtranprofitloss(nd_LP, tcExchangecode, 
                    nd_LP1, tcBooktype, 1, 9999999, tdStartdate, tdEnddate,                   
                    0, 9, 0, "", 
                    lcUserDetail, "", "", loVelmera, tcFirmFilter, loAldeRia,0,tdMarketdate, false, "", 0);
                if (((loVelmera.gcErrormessage).ToString().Substring(0, 2) != "OK"))
                {
                    foTrantt = new DataTable();
                }

                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return foTrantt;
            }
            catch (Exception ex)
            {
                var api_Detail_Stacktrace = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
                { if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0) { api_Detail_Stacktrace = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 4)); } }
                loVelmera.gcErrormessage = "<<error>>" + ex.Message + System.Environment.NewLine + "Method Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "<<<detail>>>" + api_Detail_Stacktrace;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "0", lcSqlcommand);
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return null;
            }
        }

        /// <summary>
        /// Follows the same flow, calling Futuresnotionalplincl with value 20, tcProduct and the
        /// market date.
        /// </summary>
        public DataTable getGlobalDeriExp(DateTime tdStartdate, DateTime tdEnddate, DateTime tdMarketdate, string tcExchangecode, 
            string tcBooktype, string tcClientcode, string tcFirmFilter, string tcProduct, Velmera.branomex loVelmera, AldeRia.branomex loAldeRia)
        {
            string lcSqlcommand = null;
            string lcTranFinyear = null;

            var frmdetail = new DataTable();
            var foTrantt = new DataTable();

            try
            {
                if ((loVelmera.gcConn.State != ConnectionState.Open))
                {
                    loVelmera.gcErrormessage = loAldeRia.gcDbConnectionerr;
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please run the API in the x64 (64-Bit) Mode.";
                        if ((loVelmera.gcConn.State == ConnectionState.Open))
                        { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }

                var loFirmfilter = Getfirmlist(tcFirmFilter, loVelmera);

                if ((string.IsNullOrEmpty(loFirmfilter) || loFirmfilter.Substring(0, 2) != "OK"))
                {
                    loVelmera.gcErrormessage = loFirmfilter;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                var loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand();
                loCommand.Connection = loVelmera.gcConn;
                loCommand.BindByName = true;
                lcSqlcommand = "select case when FIRMNUMBER in (" + AddFirmListParameters(loCommand, tcFirmFilter) + ") then  2 else 1 end  as sortnumber , trim(FORMNAME) formname,FORMFOOTER,FORMQUESTIONNAIRE,DPCD,RESIPHNO FROM MSAJAG.PARAMETERFILE WHERE FIRMNUMBER IN (SELECT FIRMNUMBER FROM MSAJAG.CLIENTMASTER WHERE CLIENTCODE = :clientcode) order by sortnumber desc, FIRMNUMBER ";
                loCommand.CommandText = lcSqlcommand;
                loCommand.Parameters.Add("clientcode", (object)tcClientcode ?? DBNull.Value);
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
                var rcnt = loVelmera.moDataadapter.Fill(frmdetail);
                var lcUserDetail = string.Empty;
                if ((frmdetail.Rows.Count > 0))
                {
                    lcTranFinyear = Convert.ToString(frmdetail.Rows[0]["Formfooter"]);
                    lcUserDetail = tcClientcode + "~" + lcTranFinyear;
                }
                else
                {
                    loVelmera.gcErrormessage = "Problem in fetching detail for " + tcClientcode;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                var loGlobaldetails = new globalreports.globaldetails();

                short nd_LP = 0;
                if (string.IsNullOrWhiteSpace(tcExchangecode))
                {
                    nd_LP = 1;
                }

                short nd_LP1 = 0;
                if (string.IsNullOrWhiteSpace(tcBooktype))
                {
                    nd_LP1 = 1;
                }

                // The user detail string "client~footer" is passed as in the other methods, along
                // with tcFirmFilter and tcProduct.
                foTrantt = loGlobaldetails.Futuresnotionalplincl(nd_LP, tcExchangecode,                                         
                      nd_LP1, tcBooktype, 1, 9999999, tdStartdate, tdEnddate,  
                      0, 20, 0, "", "", "",
                      0, "", "", false, lcUserDetail,0,0, tdMarketdate, tcFirmFilter,
                      loVelmera, tcProduct, "", loAldeRia, 0);
                // This routine's success is recognised by gcErrormessage beginning "Grid", not
                // "OK". Any other prefix yields an empty table.
                if (((loVelmera.gcErrormessage).ToString().Substring(0, 4) != "Grid"))
                {
                    foTrantt = new DataTable();
                }

                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return foTrantt;
            }
            catch (Exception ex)
            {
                var api_Detail_Stacktrace = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
                { if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0) { api_Detail_Stacktrace = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 4)); } }
                loVelmera.gcErrormessage = "<<error>>" + ex.Message + System.Environment.NewLine + "Method Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "<<<detail>>>" + api_Detail_Stacktrace;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "0", lcSqlcommand);
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return null;
            }
        }

        //demat 
        public DataTable getClientDemat(DateTime tdStartdate, DateTime tdEnddate, string tcExchangecode, string tcClientcode, string tcFirmFilter, Velmera.branomex loVelmera, AldeRia.branomex loAldeRia)
        {
            // Skips the parameter-file query. After the guard steps, it passes the raw client code
            // straight to demattransaction with the literal "NSDL" and only the exchange flag.
            string lcSqlcommand = null;
            var foDemat = new DataTable();
            dematconfirmation.dematconf foDematconf;
            
            try
            {
                if ((loVelmera.gcConn.State != ConnectionState.Open))
                {
                    loVelmera.gcErrormessage = loAldeRia.gcDbConnectionerr;
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please run the API in the x64 (64-Bit) Mode.";
                        if ((loVelmera.gcConn.State == ConnectionState.Open))
                        { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }

                var loFirmfilter = Getfirmlist(tcFirmFilter, loVelmera);

                if ((string.IsNullOrEmpty(loFirmfilter) || loFirmfilter.Substring(0, 2) != "OK"))
                {
                    loVelmera.gcErrormessage = loFirmfilter;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                foDematconf = new dematconfirmation.dematconf();

                short nd_LP = 0;
                if (string.IsNullOrWhiteSpace(tcExchangecode))
                {
                    nd_LP = 1;
                }

                // The value 2 and the empty strings are fixed for this call. The caller supplies
                // the dates, client code and exchange code.
                foDemat = foDematconf.demattransaction(loVelmera, "NSDL", tdStartdate, tdEnddate, 
                             1, tcClientcode, 2, nd_LP, tcExchangecode, "",
                            "", "", "", 0);
                // Success here is gcErrormessage beginning "Row count". Substring(0, 9) takes
                // exactly those nine characters.
                if (((loVelmera.gcErrormessage).ToString().Substring(0, 9) != "Row count"))
                {
                    foDemat = new DataTable();
                }
                
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return foDemat;
            }
            catch (Exception ex)
            {
                var api_Detail_Stacktrace = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
                { if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0) { api_Detail_Stacktrace = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 4)); } }
                loVelmera.gcErrormessage = "<<error>>" + ex.Message + System.Environment.NewLine + "Method Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "<<<detail>>>" + api_Detail_Stacktrace;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "0", lcSqlcommand);
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return null;
            }
        }

        /// <summary>
        /// reporttype chooses the geteachtranprofitloss mode: 1 maps to 3, and every other value
        /// maps to 1.
        /// </summary>
        public DataTable getProfitandloss(DateTime tdStartdate, DateTime tdEnddate, DateTime tdMarketdate, string tcExchangecode, string tcBooktype, 
            string tcClientcode, string tcFirmFilter, string tcProduct, Velmera.branomex loVelmera, AldeRia.branomex loAldeRia,int reporttype)
        {
            string lcSqlcommand = null;
            string lcTranFinyear = null;
            
            var frmdetail = new DataTable();
            var foTrantt = new DataTable();

            try
            {
                if ((loVelmera.gcConn.State != ConnectionState.Open))
                {
                    loVelmera.gcErrormessage = loAldeRia.gcDbConnectionerr;
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please run the API in the x64 (64-Bit) Mode.";
                        if ((loVelmera.gcConn.State == ConnectionState.Open))
                        { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }

                var loFirmfilter = Getfirmlist(tcFirmFilter, loVelmera);

                if ((string.IsNullOrEmpty(loFirmfilter) || loFirmfilter.Substring(0, 2) != "OK"))
                {
                    loVelmera.gcErrormessage = loFirmfilter;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                var loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand();
                loCommand.Connection = loVelmera.gcConn;
                loCommand.BindByName = true;
                lcSqlcommand = "select case when FIRMNUMBER in (" + AddFirmListParameters(loCommand, tcFirmFilter) + ") then  2 else 1 end  as sortnumber , trim(FORMNAME) formname,FORMFOOTER,FORMQUESTIONNAIRE,DPCD,RESIPHNO FROM MSAJAG.PARAMETERFILE WHERE FIRMNUMBER IN (SELECT FIRMNUMBER FROM MSAJAG.CLIENTMASTER WHERE CLIENTCODE = :clientcode) order by sortnumber desc, FIRMNUMBER ";
                loCommand.CommandText = lcSqlcommand;
                loCommand.Parameters.Add("clientcode", (object)tcClientcode ?? DBNull.Value);
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
                var rcnt = loVelmera.moDataadapter.Fill(frmdetail);
                var lcUserDetail = string.Empty;
                if ((frmdetail.Rows.Count > 0))
                {
                    lcTranFinyear = Convert.ToString(frmdetail.Rows[0]["Formfooter"]);
                    lcUserDetail = tcClientcode + "~" + lcTranFinyear;
                }
                else
                {
                    loVelmera.gcErrormessage = "Problem in fetching detail for " + tcClientcode;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                var loGlobaldetails = new globalreports.globaldetails();

                short nd_LP = 0;
                if (string.IsNullOrWhiteSpace(tcExchangecode))
                {
                    nd_LP = 1;
                }

                short nd_LP1 = 0;
                if (string.IsNullOrWhiteSpace(tcBooktype))
                {
                    nd_LP1 = 1;
                }

                // For example, reporttype 1 sends 3, while 0 or 2 sends 1.
                short reportty = 1;
                if (reporttype == 1)
                {
                    reportty = 3;
                }

                foTrantt = loGlobaldetails.geteachtranprofitloss(nd_LP, tcExchangecode,
                    nd_LP1, tcBooktype, 1, 9999999, tdStartdate, tdEnddate,
                    0, reportty, 0, "",
                    lcUserDetail, "", "", loVelmera, tcFirmFilter, loAldeRia,0, tdMarketdate, false, "", 0);
                if (((loVelmera.gcErrormessage).ToString().Substring(0, 2) != "OK"))
                {
                    foTrantt = new DataTable();
                }
                
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return foTrantt;
            }
            catch(Exception ex)
            {
                var api_Detail_Stacktrace = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
                { if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0) { api_Detail_Stacktrace = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 4)); } }
                loVelmera.gcErrormessage = "<<error>>" + ex.Message + System.Environment.NewLine + "Method Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "<<<detail>>>" + api_Detail_Stacktrace;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "0", lcSqlcommand);
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return null;
            }
        }


        /// <summary>
        /// After the guard steps, calls getBilldata directly with the raw client code. No
        /// parameter-file query or footer value is involved.
        /// </summary>
        public DataTable getBillDetails(DateTime tdStartdate, DateTime tdEnddate, string tcExchangecode, string tcBooktype, string tcClientcode,
            string tcFirmFilter, Velmera.branomex loVelmera, AldeRia.branomex loAldeRia)
        {
            string lcSqlcommand = null;

            Ldmasters.branomex foParamInfo;
            var foTrantt = new DataTable();

            Billdetails.clientbill foClientbill;

            try
            {
                if ((loVelmera.gcConn.State != ConnectionState.Open))
                {
                    loVelmera.gcErrormessage = loAldeRia.gcDbConnectionerr;
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please run the API in the x64 (64-Bit) Mode.";
                        if ((loVelmera.gcConn.State == ConnectionState.Open))
                        { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }

                var loFirmfilter = Getfirmlist(tcFirmFilter, loVelmera);
                // A fresh Ldmasters.branomex is created before the firm check and passed to
                // getBilldata. It is built even when the check then fails.
                foParamInfo = new Ldmasters.branomex();

                if ((string.IsNullOrEmpty(loFirmfilter) || loFirmfilter.Substring(0, 2) != "OK"))
                {
                    loVelmera.gcErrormessage = loFirmfilter;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    { loVelmera.gcConn.Close(); }
                    return null;
                }

                
                foClientbill = new Billdetails.clientbill();
                short nd_LP = 0;
                if (string.IsNullOrWhiteSpace(tcExchangecode))
                {
                    nd_LP = 1;
                }

                short nd_LP1 = 0;
                if (string.IsNullOrWhiteSpace(tcBooktype))
                {
                    nd_LP1 = 1;
                }

                // The flags and codes lead the argument list and the start and end dates come near
                // its end. The remaining literals are fixed for this call.
                foTrantt = foClientbill.getBilldata(nd_LP, tcExchangecode,
                                 nd_LP1, tcBooktype, 1, 9999999, 0, 2, 0, tcClientcode, loVelmera,
                                 loAldeRia, foParamInfo, "", "",
                                "", false, "", "", "", "", 1,
                               tdStartdate, tdEnddate, 0, false, -1, false, "", "", "", "");
                // A prefix other than "OK" returns an empty table, with the routine's message left
                // in gcErrormessage.
                if (((loVelmera.gcErrormessage).ToString().Substring(0, 2) != "OK"))
                {
                    foTrantt = new DataTable();
                }


                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return foTrantt;
            }
            catch (Exception ex)
            {
                var api_Detail_Stacktrace = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
                { if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0) { api_Detail_Stacktrace = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 4)); } }
                loVelmera.gcErrormessage = "<<error>>" + ex.Message + System.Environment.NewLine + "Method Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "<<<detail>>>" + api_Detail_Stacktrace;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "0", lcSqlcommand);
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                return null;
            }
            

        }
        /// <summary>
        /// Queries CONTRACTMASTER directly for loVelmera.gcFirmnumber and the client within a date
        /// range, and returns the rows as a JSON array of DigitalContract objects, or null on
        /// error. It runs none of the connection, 64-bit or firm-list checks the other methods use.
        /// </summary>
        public string getContractDetails(DateTime tdStartdate, DateTime tdEnddate, string tcExchangecode, string tcClientcode,string tcFirmFilter, Velmera.branomex loVelmera, AldeRia.branomex loAldeRia)
        {
            var lcSqlcommand = string.Empty;

            var frmdetail = new DataTable();

            try
            {
                // The column aliases must match the names FillDigitalContract reads, such as
                // settno and contractno. Renaming one here breaks the mapping.
                lcSqlcommand = lcSqlcommand + "select ";
                lcSqlcommand = lcSqlcommand + "vchclientcode as clientcode ";
                lcSqlcommand = lcSqlcommand + ",vchexchange as exchange ";
                lcSqlcommand = lcSqlcommand + ",vchbooktype as booktype ";
                lcSqlcommand = lcSqlcommand + ",nsett_no as settno ";
                lcSqlcommand = lcSqlcommand + ",cont_no as contractno ";
                lcSqlcommand = lcSqlcommand + ",dcont_date as contractdate ";
                lcSqlcommand = lcSqlcommand + ",nproduct_code as producttype ";
                lcSqlcommand = lcSqlcommand + ",vchproductdesc as productdes ";
                lcSqlcommand = lcSqlcommand + "from MSAJAG.CONTRACTMASTER where firmnumber = :firmnumber ";
                lcSqlcommand = lcSqlcommand + "and vchclientcode = :clientcode ";
                // Both date bounds are inclusive and are bound as the date part only, so any time
                // of day in tdStartdate or tdEnddate is dropped.
                lcSqlcommand = lcSqlcommand + "and dcont_date >= :startdate ";
                lcSqlcommand = lcSqlcommand + "and dcont_date <= :enddate ";
                // The exchange filter and its parameter are added under the same test, so the SQL
                // never names :exchange without a bound value. The bound value is trimmed.
                if (!string.IsNullOrEmpty(tcExchangecode))
                {
                    lcSqlcommand = lcSqlcommand + "and vchexchange = :exchange ";
                }
                lcSqlcommand = lcSqlcommand + "order by dcont_date, cont_no ";

                var loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand(lcSqlcommand, loVelmera.gcConn);
                loCommand.BindByName = true;
                // A null firm number or client code binds as DBNull. That matches no row, and the
                // method returns an empty JSON array.
                loCommand.Parameters.Add("firmnumber", (object)loVelmera.gcFirmnumber ?? DBNull.Value);
                loCommand.Parameters.Add("clientcode", (object)tcClientcode ?? DBNull.Value);
                loCommand.Parameters.Add("startdate", tdStartdate.Date);
                loCommand.Parameters.Add("enddate", tdEnddate.Date);
                if (!string.IsNullOrEmpty(tcExchangecode))
                {
                    loCommand.Parameters.Add("exchange", tcExchangecode.Trim());
                }
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
                var rcnt = loVelmera.moDataadapter.Fill(frmdetail);
                var loDigitalContracts = FillDigitalContract(frmdetail);

                // System.Text.Json writes the list using the DigitalContract property names. An
                // empty result gives "[]", not null.
                return System.Text.Json.JsonSerializer.Serialize(loDigitalContracts);
            }
            catch (Exception ex)
            {
                var api_Detail_Stacktrace = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
                { if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0) { api_Detail_Stacktrace = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 4)); } }
                loVelmera.gcErrormessage = "<<error>>" + ex.Message + System.Environment.NewLine + "Method Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "<<<detail>>>" + api_Detail_Stacktrace;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "0", lcSqlcommand);
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                // As in the other methods, null plus an <<error>> message in gcErrormessage tells
                // the caller an exception occurred.
                return null;
            }
        }

        public List<DigitalContract> FillDigitalContract(DataTable vdataTable)
        {
            List<DigitalContract> DigCList = null;
            var query = from DataRow dr in vdataTable.Rows
                        select new DigitalContract()
                        {
                            Clientcode = Convert.ToString(dr["clientcode"]),
                            Exchange = Convert.ToString(dr["exchange"]),
                            BookType = Convert.ToString(dr["booktype"]),
                            Settle = Convert.ToInt32(dr["settno"]),
                            Contract = Convert.ToDouble(dr["contractno"]),
                            ContDate = Convert.ToDateTime(dr["contractdate"]),
                            Product = Convert.ToInt32(dr["producttype"]),
                            ProdDescription = Convert.ToString(dr["productdes"]),
                        };

            // ToList runs the deferred query, so conversion errors surface on this line and not
            // where the query is declared.
            DigCList = query.ToList();

            return DigCList;

        }

        #region funnctionCalls
        /// <summary>
        /// Checks that the user in gcUserid has at least one parameter-file row with PARAMETER3='Y'
        /// and fortype 'FIRM LIST' for gcFinancialyear. It returns "OK" if so. Callers only test
        /// the first two characters of the result, so the selected columns are not read.
        /// </summary>
        public string Getfirmlist(string tcFirmFilter, Velmera.branomex loVelmera)
        {
            var lcSqlcommand = string.Empty;
            var lcFirmFilter = string.Empty;
            var frmdetail = new DataTable();
            try
            {

                lcSqlcommand = "select parameter3,parameterfile.firmnumber,INITCAP(shortname) shortname,authorisedby from msajag.parameterfile inner join dmisajag.usersuser";
                // The join on 1=1 pairs every parameterfile row with every usersuser row, and the
                // WHERE conditions then narrow the pairs by flag, type, user and year.
                lcSqlcommand += " on 1=1 WHERE PARAMETER3='Y' AND (fortype='FIRM LIST')";
                lcSqlcommand = lcSqlcommand + " AND userid = :userid ";
                lcSqlcommand = lcSqlcommand + "  and finanicalyear = :finyear ";
                var loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand(lcSqlcommand, loVelmera.gcConn);
                loCommand.BindByName = true;
                // A null user id or financial year binds as DBNull. That gives zero rows, which is
                // reported as a problem fetching the firm list.
                loCommand.Parameters.Add("userid", (object)loVelmera.gcUserid ?? DBNull.Value);
                loCommand.Parameters.Add("finyear", (object)loVelmera.gcFinancialyear ?? DBNull.Value);
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
                var rcnt = loVelmera.moDataadapter.Fill(frmdetail);
                // Zero rows produces a message beginning "Problem" that includes the SQL text, and
                // closes the connection. The caller's later close-if-open check then finds it
                // already closed.
                if ((frmdetail.Rows.Count == 0))
                {
                    lcFirmFilter = "Problem in fetching firmlist " + lcSqlcommand;
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    {
                        loVelmera.gcConn.Close();
                    }
                }
                else
                {
                    lcFirmFilter = "OK";
                }
                return lcFirmFilter;
            }
            catch(Exception ex)
            {
                var api_Detail_Stacktrace = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
                { if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0) { api_Detail_Stacktrace = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" in ", 0) + 4)); } }
                loVelmera.gcErrormessage = "<<error>>" + ex.Message + System.Environment.NewLine + "Method Name :" + System.Reflection.MethodBase.GetCurrentMethod().Name + "<<<detail>>>" + api_Detail_Stacktrace;
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "0", lcSqlcommand);
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                { loVelmera.gcConn.Close(); }
                // Returns the <<error>> text, which never begins "OK", so every caller treats it
                // as a failure.
                return loVelmera.gcErrormessage;
            }
        }

        /// <summary>
        /// Turns a comma-separated firm list into named bind parameters firm0, firm1 and so on, on
        /// loCommand, and returns their placeholders joined for an IN list.
        /// </summary>
        private static string AddFirmListParameters(Oracle.ManagedDataAccess.Client.OracleCommand loCommand, string tcFirmFilter)
        {
            var loNames = new List<string>();
            // A null filter is treated as an empty string. Its single empty piece is then skipped
            // below.
            foreach (var lcFirm in (tcFirmFilter ?? string.Empty).Split(','))
            {
                // Trims spaces, then single quotes, then spaces again, so " '01' " becomes 01.
                // Quotes are stripped rather than kept in the bound value.
                var lcValue = lcFirm.Trim().Trim('\'').Trim();
                // Empty pieces, as produced by ",," or a trailing comma, add no parameter.
                if (lcValue.Length == 0)
                {
                    continue;
                }
                // Names come from the count of kept values, so "'A',,'B'" yields firm0 and firm1
                // with no gap.
                var lcName = "firm" + loNames.Count;
                loCommand.Parameters.Add(lcName, lcValue);
                loNames.Add(":" + lcName);
            }
            // With no values the literal NULL is returned. IN (NULL) is still valid SQL, matches
            // no firm, and so sends every row to the ELSE branch.
            return loNames.Count == 0 ? "NULL" : string.Join(",", loNames);
        }
        #endregion
    }
}
