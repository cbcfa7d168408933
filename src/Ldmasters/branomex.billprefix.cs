/*
 * Builds Oracle SELECT statements for lookup and listing screens and fills DataTables through a
 * connection and data adapter held on the Velmera.branomex object passed into each method. The
 * methods share one path: reject a 32-bit process on a 64-bit OS, require the shared connection to
 * be open already, append caller-supplied SQL fragments to a fixed query, bind the firm code where
 * the query uses :firmcd, and fill a new table. Outcomes are reported through gcErrormessage,
 * which holds either a row count or an error text, and a null return signals failure. On errors,
 * and in some methods on an empty result, the shared connection is closed, so callers must reopen
 * it before the next call.
 */
using System;
using System.Linq;
using System.Data;
using Velmera;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Ldmasters
{
    public partial class branomex
    {

        #region Match Settlement and Upload Match Settlement             
  

        #region gettinstrument
        /// <summary>
        /// Returns matched transactions for the current firm that have a client id, with
        /// counterparty, dealing member, scrip series and client id joined in. The query is wrapped
        /// in an outer SELECT, so tcMainstring lands inside the inner WHERE after the fixed
        /// conditions and must start with a connector such as "and". tcSubstring follows the
        /// closing parenthesis and acts on the wrapped result, for example as an ORDER BY. Returns
        /// null with gcErrormessage set when the platform check fails, the connection is not open,
        /// no rows match, or the query throws.
        /// </summary>
        public DataTable getInstrument(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera)
        {
            string tcSQL = string.Empty;

            // A 32-bit process on a 64-bit OS is rejected before any database work; on a 32-bit OS
            // the check is skipped. The connection is left as it was in this case.
            bool Server64 = Environment.Is64BitOperatingSystem;
            if (Server64 == true)
            {
                bool Proc64 = Environment.Is64BitProcess;
                if (Proc64 == false)
                {
                    loVelmera.gcErrormessage = "Service host process dosnt set to x64 platform, Please check";
                    return null;
                }
            }

            // The connection is never opened here; the caller must open gcConn beforehand.
            if (loVelmera.gcConn.State != ConnectionState.Open)
            {
                loVelmera.gcErrormessage = "Connection Dead.";
                return null;
            }
            DataTable sqlData = new DataTable();
            
            try
            {
                tcSQL = "select * from (select a.firmcd, a.firmrefno, a.counterpartycd, b.counterpartyname,a.dealingmembercd, c.dealingmembername, a.segment, ";
                tcSQL += " a.isinno, a.symbol || '-' || d.seriesname as symbol, a.irdamt, a.irdtds, a.irdcgst, a.irdsgst,a.irdigst,a.exchanagecd, a.exchangerefno,";
                tcSQL += " a.branchcd,a.custid,a.clientid, a.matchdt, a.creationdt,e.id, a.matchrefno,a.userid from matchedtranmaster a ";
                tcSQL += " left outer join counterparty b on a.firmcd = b.firmcd and a.counterpartycd = b.counterpartycd left outer join dealingmember c on a.firmcd = c.firmcd and";
                tcSQL += " a.dealingmembercd = c.dealingmembercd left outer join Scripmaster d on a.isinno=d.isinno left outer join custclientmaster e on a.firmcd=e.firmcd and a.clientid=e.clientid where  ";
                tcSQL = tcSQL + " a.firmcd =:firmcd and a.clientid is not null";

                // Both fragments are appended exactly as given, with no spacing added, so each
                // must supply its own leading space.
                tcSQL = tcSQL + tcMainstring + ") " + tcSubstring + "";
                
                
                // The adapter is stored on loVelmera, replacing whatever adapter an earlier call
                // left there.
                loVelmera.moDataadapter = new OracleDataAdapter(tcSQL, loVelmera.gcConn);
                // Only the firm code is bound, under the same name as :firmcd in the text.
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmcd", loVelmera.gcFirmnumber));

                int lnResult = loVelmera.moDataadapter.Fill(sqlData);
                    // An empty result counts as failure: the shared connection is closed and null
                    // returned instead of an empty table, so only gcErrormessage tells it apart
                    // from an error.
                    if (sqlData.Rows.Count == 0)
                    {
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        loVelmera.gcErrormessage = "No Data Found.";
                        return null;
                    }
                    else
                    {
                        // On success gcErrormessage carries a count, e.g. 12 rows gives "Data
                        // Count: 12".
                        loVelmera.gcErrormessage = "Data Count: " + sqlData.Rows.Count;
                        return sqlData;
                    }
            }
            catch (Exception loError)
            {
                int lccatch = 0;

                // The line number is taken from the first "line N" in the stack trace, which
                // appears only when debug symbols are available; if no digits follow, TryParse
                // fails and lccatch stays 0.
                if (Regex.IsMatch(loError.StackTrace, "line(.*)"))
                {
                    if (Regex.Match(loError.StackTrace, "line(.*)").Index > 0)
                    {
                        int.TryParse(Regex.Match(loError.StackTrace, @"line (\d+)").Groups[1].Value, out lccatch);
                    }

                }
                // The resulting text is "Error Message::<text>", a newline, then "Function
                // Name::<method>Line No.::<n>" with nothing between the method name and the label.
                loVelmera.gcErrormessage = "Error Message::" + loError.Message + Environment.NewLine
                + "Function Name::" + MethodBase.GetCurrentMethod().Name + "Line No.::" + lccatch;
                // The failing SQL text goes to the log with firm and user so the statement can be
                // reproduced.
                loVelmera.WriteToErrorLog("Error Class  [ TalroTo.branomex  ]-[GetMatchedtran]", loError.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid, tcSQL);

                // Closing here means the next call reports "Connection Dead." until the caller
                // reopens gcConn.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                return null;
            }
        }
        #endregion

        #region getdpreason
        /// <summary>
        /// Returns active DP reason codes as a single column "reason", formatted as code, a dash,
        /// then description, ordered by code. The query text is fixed and has no bind parameter, so
        /// it is not filtered by firm.
        /// </summary>
        public DataTable getdpreason(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera)
        {
            string tcSQL = string.Empty;

            bool Server64 = Environment.Is64BitOperatingSystem;
            if (Server64 == true)
            {
                bool Proc64 = Environment.Is64BitProcess;
                if (Proc64 == false)
                {
                    loVelmera.gcErrormessage = "Service host process dosnt set to x64 platform, Please check";
                    return null;
                }
            }

            if (loVelmera.gcConn.State != ConnectionState.Open)
            {
                loVelmera.gcErrormessage = "Connection Dead.";
                return null;
            }
            DataTable sqlData = new DataTable();

            try
            {
                tcSQL = "select dpreasoncd || '-' || dreasondesc as reason from dpreasoncode where";
                tcSQL += " activestatus=1 order by dpreasoncd";

                loVelmera.moDataadapter = new OracleDataAdapter(tcSQL, loVelmera.gcConn);

                loVelmera.moDataadapter.Fill(sqlData);
                // Same empty-result rule as getInstrument: the connection is closed and null
                // returned.
                if (sqlData.Rows.Count == 0)
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    loVelmera.gcErrormessage = "No Data Found.";
                    return null;
                }
                else
                {
                    loVelmera.gcErrormessage = "Data Count: " + sqlData.Rows.Count;
                    return sqlData;
                }
            }
            catch (Exception loError)
            {
                int lccatch = 0;

                if (Regex.IsMatch(loError.StackTrace, "line(.*)"))
                {
                    if (Regex.Match(loError.StackTrace, "line(.*)").Index > 0)
                    {
                        int.TryParse(Regex.Match(loError.StackTrace, @"line (\d+)").Groups[1].Value, out lccatch);
                    }

                }
                loVelmera.gcErrormessage = "Error Message::" + loError.Message + Environment.NewLine
                + "Function Name::" + MethodBase.GetCurrentMethod().Name + "Line No.::" + lccatch;
                loVelmera.WriteToErrorLog("Error Class  [ TalroTo.branomex  ]-[getdpreason]", loError.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid, tcSQL);

                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                return null;
            }
        }
        #endregion

        #region getIsinmaster 
        /// <summary>
        /// Returns active scrips as market type, underlying, symbol and expiry from the union of
        /// three sets. tcMainstring and tcSubstring follow the closing parenthesis and act on the
        /// combined set, so they must supply a whole clause such as WHERE or ORDER BY. The inner
        /// set has no alias, so such clauses refer to the bare column names.
        /// </summary>
        public DataTable getIsinmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, int tnIndexOrder, Velmera.branomex loVelmera)
        {
            string tcSQL = string.Empty;
            try
            {
                // Unlike getInstrument and getdpreason, this check closes an open connection
                // before returning null.
                bool Server64 = Environment.Is64BitOperatingSystem;
                if (Server64 == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Service host process dosnt set to x64 platform, Please check";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }

                }

                if (System.Data.ConnectionState.Open != loVelmera.gcConn.State)
                {
                    loVelmera.gcErrormessage = "Connection Dead.";
                    return null;
                }

                DataTable sqlData = new DataTable();

               // First branch: any market type other than N and C, active, with expiry on or after
               // today; subtracting trunc(sysdate) keeps a scrip expiring today (difference 0) and
               // drops one that expired yesterday (-1). The left join to series adds no columns
               // and removes no rows.
               tcSQL = "select market_type,underlying,symbol,expiry_date from (";    
                tcSQL += " select a.market_type,a.underlying,a.symbol,a.expiry_date from scripmaster a";     
                tcSQL += " left outer join series b on a.firmcd=b.firmcd and a.symbol=b.symbol and";   
                tcSQL += " a.expiry_date=b.expirydt and a.market_type=b.market_type where a.market_type not in ('N','C') and a.active_status='A' and (a.expiry_date-trunc(sysdate))>=0";
                tcSQL += " union";
                // Second branch: N and C types only where a series row exists for the same firm,
                // symbol and market type; it is the only branch filtered by :firmcd.
                tcSQL += " select a.market_type,a.underlying,a.symbol,a.expiry_date from scripmaster a inner join series b on a.firmcd=b.firmcd";
                tcSQL += " and a.symbol=b.symbol and a.market_type=b.market_type where a.firmcd=:firmcd";
                tcSQL += " and a.market_type in ('N', 'C') and a.active_status='A'";
                tcSQL += " union";
                // Third branch: E and C types with the symbol repeated as underlying and a null
                // expiry, so a C scrip can appear in both this and the second branch as different
                // rows. UNION drops only exact duplicate rows across the three.
                tcSQL += " select market_type,symbol as underlying,symbol,null as expiry_date from scripmaster where market_type in ('E','C')";
                tcSQL += "  and active_status='A')";
                tcSQL = tcSQL + tcMainstring + tcSubstring + "";

                loVelmera.moDataadapter = new OracleDataAdapter(tcSQL, loVelmera.gcConn);
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmcd", loVelmera.gcFirmnumber));

                // No empty-result check here: an empty table is returned and gcErrormessage keeps
                // whatever an earlier call left in it.
                loVelmera.moDataadapter.Fill(sqlData);
                return sqlData;


            }
            catch (Exception loError)
            {
                int lccatch = 0;
                if (Regex.IsMatch(loError.StackTrace, "line(.*)"))
                {
                    // Val converts the match index to a number; the test is the same as in the
                    // other handlers, a match not at the very start of the trace.
                    if (Microsoft.VisualBasic.Conversion.Val(Regex.Match(loError.StackTrace, "line(.*)").Index) > 0)
                    {
                        int.TryParse(Regex.Match(loError.StackTrace, @"line (\d+)").Groups[1].Value, out lccatch);
                    }
                }
                loVelmera.gcErrormessage = "Error Message::" + loError.Message + Environment.NewLine
               + "Function Name::" + MethodBase.GetCurrentMethod().Name + "Line No.::" + lccatch;
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // User id and login IP address are joined into one argument with no separator.
                loVelmera.WriteToErrorLog("Error Class  [ LdISTCI.branomex  ]-[getIsinmaster]", loError.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, tcSQL);
                return null;
            }
        }
        #endregion

      
        #region getBillprefix
        /// <summary>
        /// Returns settlement shortfall rows for the current firm and financial year, chosen by
        /// tnAngleselection. Value 1 reads the live table with counterparty names, 2 reads the same
        /// columns from the deleted-rows table, and 3 reads the live table's core columns without
        /// the join. Any other value leaves tcSQL empty.
        /// </summary>
        public DataTable getBillprefix(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex Velmera)
        {

            DataTable sqlData = new DataTable();
            string tcSQL = string.Empty;
            try
            {
                // Here the connection check runs before the platform check, the reverse of the
                // order in the other methods.
                if (Velmera.gcConn.State != ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "Connection Dead.";
                    return null;
                }


                bool server64 = Environment.Is64BitOperatingSystem;
                if (server64 == true)
                {
                    bool proc64 = Environment.Is64BitProcess;
                    if (proc64 == false)
                    {
                        Velmera.gcErrormessage = "Service host process dosnt set to x64 platform, Please check";
                        if (Velmera.gcConn.State == ConnectionState.Open)
                        {
                            Velmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                switch (tnAngleselection)
                {
                    case 1:
                        tcSQL = "select a.firmcd,a.firmrefno,a.branchcd,a.finyear,a.settno,a.setteleshortfall,a.metbranchcd, ";
                        tcSQL += " a.counterpartycd, b.counterpartyname, a.activeflag, a.lockstatus, a.lockby, a.lockdt ";
                        tcSQL += " from setteleshortfall a left outer join counterparty b ";
                        // The financial year is written into the text while firmcd is bound;
                        // tcMainstring continues the WHERE clause, so it must begin with "and" or
                        // with a clause such as ORDER BY.
                        tcSQL += " on a.firmcd = b.firmcd and a.counterpartycd = b.counterpartycd where a.firmcd=:firmcd and finyear= " + Velmera.gnFinancialyear + " ";
                        tcSQL = tcSQL + " " + tcMainstring + tcSubstring;
                        break;
                    case 2:
                        tcSQL = "select a.firmcd,a.firmrefno,a.branchcd,a.finyear,a.settno,a.setteleshortfall,a.metbranchcd, ";
                        tcSQL += " a.counterpartycd, b.counterpartyname, a.activeflag, a.lockstatus, a.lockby, a.lockdt ";
                        tcSQL += " from setteleshortfall_deleted a left outer join counterparty b ";
                        tcSQL += " on a.firmcd = b.firmcd and a.counterpartycd = b.counterpartycd where a.firmcd=:firmcd and finyear= " + Velmera.gnFinancialyear + "  ";
                        tcSQL = tcSQL + tcMainstring + tcSubstring;
                        break;
                    case 3:
                        tcSQL = "select firmcd,firmrefno,branchcd,finyear,settno,setteleshortfall,metbranchcd ";
                        tcSQL += " from setteleshortfall where firmcd=:firmcd and finyear= " + Velmera.gnFinancialyear + " ";
                        tcSQL = tcSQL + " " + tcMainstring + tcSubstring;
                        break;

                }

                Velmera.moDataadapter = new OracleDataAdapter(tcSQL, Velmera.gcConn);
                Velmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmcd", Velmera.gcFirmnumber));

                int lnResult = Velmera.moDataadapter.Fill(sqlData);
                // Zero rows is not treated as failure here: the empty table is returned with "Data
                // Count: 0".
                Velmera.gcErrormessage = "Data Count: " + sqlData.Rows.Count;
                return sqlData;



            }
            catch (Exception loError)
            {
                int lccatch = 0;

                if (Regex.IsMatch(loError.StackTrace, "line(.*)"))
                {
                    if (Regex.Match(loError.StackTrace, "line(.*)").Index > 0)
                    {
                        int.TryParse(Regex.Match(loError.StackTrace, @"line (\d+)").Groups[1].Value, out lccatch);
                    }

                }
                Velmera.gcErrormessage = "Error Message::" + loError.Message + Environment.NewLine
                + "Function Name::" + MethodBase.GetCurrentMethod().Name + "Line No.::" + lccatch;
                // The connection is closed before the error is logged, the reverse of the order in
                // getInstrument.
                if (Velmera.gcConn.State == ConnectionState.Open)
                {
                    Velmera.gcConn.Close();
                }

                Velmera.WriteToErrorLog("Error Class  [ TalroTo.branomex  ]-[getBillprefix]", loError.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, tcSQL);
                return null;

            }

        }
        #endregion
        #endregion


    }
}
