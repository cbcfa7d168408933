/*
 * Checks whether postings are locked and reads a firm's setup flags, using Oracle queries over the
 * shared connection gcConn, which must already be open. Neither method opens the connection. Both
 * close it when an exception occurs, so later calls return "Not connected" until it is reopened.
 * Results come back as return values. The reason for a failure or the outcome goes into the shared
 * field gcErrormessage, and exceptions are not thrown to the caller. Each call replaces the
 * adapter held in moDataadapter, and exceptions are written to the log with the SQL text built so
 * far.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Velmera
{
    public partial class branomex
    {
        /// <summary>
        /// Returns 1 when posting is allowed and 0 when it is locked or a check fails, with the
        /// reason in gcErrormessage. With tlFinance false, any matching LOCKSTATUS row counts as a
        /// lock and tdFinancedate is ignored. With tlFinance true, tdFinancedate is compared with a
        /// lock-date column of the first matching FINANCELOCK row.
        /// </summary>
        public int checklockstatus(string tcFieldname, string tcExchange, string tcBooktypecode, int tnVallan, string tcDbfalias, DateTime tdFinancedate, bool tlFinance)
        {
            string loSql = string.Empty;
            DataTable loDatatable;

            try
            {
                // Returns 0 without closing anything, because the connection is not open to begin
                // with.
                if (gcConn.State != ConnectionState.Open)
                {
                    gcErrormessage = "Not connected";
                    return 0;
                }

#pragma warning disable CS0162 // Unreachable code detected
                // A 32-bit process on a 64-bit OS is rejected and the connection is closed; any
                // process on a 32-bit OS passes this check.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (false == Environment.Is64BitProcess)
                    {
                        gcErrormessage = "has to be 64 bit";
                        if (gcConn.State == ConnectionState.Open) gcConn.Close();
                        return 0;
                    }
                }

                // tcFieldname is concatenated into the SQL as a column name, so it must look like
                // a plain identifier: a letter or underscore first, then letters, digits,
                // underscore, $ or #. A null name becomes empty and fails. For example,
                // OVERALLLOCKDATE passes, while "1X" or "A B" are rejected.
                if (!Regex.IsMatch(tcFieldname ?? string.Empty, @"^[A-Za-z_][A-Za-z0-9_$#]*$"))
                {
                    gcErrormessage = "Invalid field name";
                    return 0;
                }

                loDatatable = new DataTable();
                if (tlFinance == false)
                {
                    loSql  = "SELECT " + tcFieldname + " FROM ";
                    loSql = loSql + "LOCKSTATUS WHERE FIRMNUMBER = :firmnumber AND ";
                    loSql = loSql + "EXCH_CODE = :exchange AND VALLAN = :vallan";
                    // Because of the IS NOT NULL filter, a row whose lock column is null does not
                    // count as a lock in this mode.
                    loSql = loSql + " AND BOOKTYPE = :booktype AND " + tcFieldname + " IS NOT NULL";
                }
                else
                {
                    loSql = "SELECT " + tcFieldname + " FROM ";
                    loSql = loSql + "FINANCELOCK WHERE FIRMNUMBER = :firmnumber AND ";
                    loSql = loSql + "EXCH_CODE = :exchange AND VALLAN = :vallan";
                    // There is no null filter here; null lock dates are handled per column with
                    // IsDBNull further down.
                    loSql = loSql + " AND BOOKTYPE = :booktype";
                }

                moDataadapter = new OracleDataAdapter(loSql, gcConn);
                // With BindByName set, the :name placeholders are matched by name instead of by
                // the order of the Add calls.
                moDataadapter.SelectCommand.BindByName = true;
                moDataadapter.SelectCommand.Parameters.Add("firmnumber", gcFirmnumber);
                moDataadapter.SelectCommand.Parameters.Add("exchange", tcExchange);
                moDataadapter.SelectCommand.Parameters.Add("vallan", tnVallan);
                moDataadapter.SelectCommand.Parameters.Add("booktype", tcBooktypecode);
                moDataadapter.Fill(loDatatable);

                // No matching row means nothing is locked. This path returns before gcErrormessage
                // is set, so the field keeps whatever value an earlier call left in it.
                if (loDatatable.Rows.Count == 0)
                {
                    return 1;
                }
                

                // In lock-status mode, reaching this point means at least one matching row exists,
                // so the date is reported as locked.
                if (tlFinance == false)
                {
                    if (loDatatable.Rows.Count > 0)
                    {
                        gcErrormessage = "Date is locked";
                        return 0;
                    }
                }
                else
                {
                    // Only these three column names are evaluated, and only against the first
                    // returned row. Any other valid column name falls through to success. The
                    // comparison is inclusive and includes time of day: a tdFinancedate equal to
                    // the stored lock date is locked, while one a day later passes.
                    switch (tcFieldname.ToUpper().Trim())
                    {
                        case "YEAR_ENDLOCKDATE":
                            if (!Convert.IsDBNull(loDatatable.Rows[0]["YEAR_ENDLOCKDATE"]) && tdFinancedate <= Convert.ToDateTime(loDatatable.Rows[0]["YEAR_ENDLOCKDATE"]))
                            {
                                gcErrormessage = "Date is locked";
                                return 0;
                            }
                            break;
                        case "OVERALLLOCKDATE":
                            if (!Convert.IsDBNull(loDatatable.Rows[0]["OVERALLLOCKDATE"]) && tdFinancedate <= Convert.ToDateTime(loDatatable.Rows[0]["OVERALLLOCKDATE"]))
                            {
                                gcErrormessage = "Date is locked";
                                return 0;
                            }
                            break;
                        case "STT_GENLOCKDATE":
                            if ((!Convert.IsDBNull(loDatatable.Rows[0]["STT_GENLOCKDATE"])) && (tdFinancedate <= Convert.ToDateTime(loDatatable.Rows[0]["STT_GENLOCKDATE"])))
                            {
                                gcErrormessage = "Date is locked";
                                return 0;
                            }
                            break;
                    }
                }
#pragma warning restore CS0162 // Unreachable code detected

                // Reached in finance mode when the lock date is null, the date is later than the
                // lock, or the column is not one of the three handled above.
                gcErrormessage = "No error";
                return 1;
            }
            catch (Exception e)
            {
                int lnLine = 0;
                if (Regex.IsMatch(e.StackTrace, @":line (\d+)$"))
                {
                    if (((Conversion.Val(Regex.Match(e.StackTrace, @":line (\d+)$").Index)) > 0))
                    {
                        lnLine = Convert.ToInt32(Regex.Match(e.StackTrace, @":line (\d+)$").Groups[1].Value);
                    }
                }
                gcErrormessage = "Error at line no :" + e.Message + System.Environment.NewLine + "Method name :" + MethodBase.GetCurrentMethod().Name + ".Line No:" + lnLine;
                // Closing here means every later call fails the open-connection check until the
                // connection is reopened.
                if (gcConn.State == ConnectionState.Open) gcConn.Close();

                // The user id and login IP address are joined into a single argument. loSql is
                // still empty if the exception happened before the query was built.
                WriteToErrorLog("checklockstatus", e.StackTrace, gcErrormessage, gcFirmnumber, gcUserid + gcLoginipaddress, loSql);
                return 0;
            }
        }


        /// <summary>
        /// Returns the setup columns for gcFirmnumber and gcFinancialyear. It returns null when not
        /// connected, on a 32-bit process under a 64-bit OS, or on an exception. If no setup row
        /// exists, it returns an empty table rather than null, so callers must check Rows.Count or
        /// gcErrormessage.
        /// </summary>
        public DataTable getsetupparameters(int tnDatasessionid, int tnAngleselection)
        {
            string loSql = string.Empty;
            DataTable loDatatable;
            string lcSetupparams = string.Empty;
 
            try
            {
                if (gcConn.State != ConnectionState.Open)
                {
                    gcErrormessage = "Not connected";
                    return null;
                }

#pragma warning disable CS0162 // Unreachable code detected
                // This bitness check matches the one in checklockstatus and also closes the
                // connection before returning null.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (false == Environment.Is64BitProcess)
                    {
                        gcErrormessage = "has to be 64 bit";
                        if (gcConn.State == ConnectionState.Open) gcConn.Close();
                        return null;
                    }
                }


                loDatatable = new DataTable();
                lcSetupparams = string.Empty;
                // Each column in the list ends with a comma except the last. A new column inserted
                // before the final one needs its own trailing comma, or the SELECT becomes
                // invalid.
                lcSetupparams = lcSetupparams + "select cotrans_inhouse,";
                lcSetupparams = lcSetupparams + "hedcur_trans,";
                lcSetupparams = lcSetupparams + "secondarypricedefn,";
                lcSetupparams = lcSetupparams + "occodefn,";
                lcSetupparams = lcSetupparams + "muhrtcalc,";
                lcSetupparams = lcSetupparams + "tendersett_setup,";
                lcSetupparams = lcSetupparams + "fixseriesbystclrate,";
                lcSetupparams = lcSetupparams + "noterollover,";
                lcSetupparams = lcSetupparams + "chkreceiptdt_mrgnpldue,";
                lcSetupparams = lcSetupparams + "auct_area,";
                lcSetupparams = lcSetupparams + "autoauction_eod,";
                lcSetupparams = lcSetupparams + "stampduty_tendregcount,";
                lcSetupparams = lcSetupparams + "gbconsideration,";

                lcSetupparams = lcSetupparams + "smf,";

                lcSetupparams = lcSetupparams + "ledgerbalcheck,";
                lcSetupparams = lcSetupparams + "closingrate,";
                lcSetupparams = lcSetupparams + "awstatechecking,";
                lcSetupparams = lcSetupparams + "clientcodeset,";
                lcSetupparams = lcSetupparams + "playintsblmsg,";
                lcSetupparams = lcSetupparams + "blacklstauthorisation,";
                lcSetupparams = lcSetupparams + "nparef_grpsubgrp,";
                lcSetupparams = lcSetupparams + "carriedfwdoffuturemargin,";
                lcSetupparams = lcSetupparams + "noofdebitpostdates,";
                lcSetupparams = lcSetupparams + "failid,";
                lcSetupparams = lcSetupparams + "failname,";
                lcSetupparams = lcSetupparams + "salestaxregdate,";
                lcSetupparams = lcSetupparams + "holdingtol_calcpercent,";
                lcSetupparams = lcSetupparams + "enable_sharebln_recbl,";
                lcSetupparams = lcSetupparams + "chknomination_mrgnpldue,";

                lcSetupparams = lcSetupparams + "deliveryburst_calc,";

                lcSetupparams = lcSetupparams + "deliveryburst_toleranceper,";
                lcSetupparams = lcSetupparams + "enable_theoritical_closingrate,";
                lcSetupparams = lcSetupparams + "blmdrrt_req,";
                lcSetupparams = lcSetupparams + "mrgnchk_runningship_tollper,";
                lcSetupparams = lcSetupparams + "auctiondatablktime,";
                lcSetupparams = lcSetupparams + "allownegshares_inbrs_areastks,";
                lcSetupparams = lcSetupparams + "mrgn_collection_entitytype,";
                lcSetupparams = lcSetupparams + "isnselive,";
                lcSetupparams = lcSetupparams + "ishpcl_inbuilt,";
                lcSetupparams = lcSetupparams + "suspenseclosing_mrgnpl,";
                lcSetupparams = lcSetupparams + "isdpavailable,";
                lcSetupparams = lcSetupparams + "isclbavailable,";
                lcSetupparams = lcSetupparams + "sharenote_nocheck,";
                lcSetupparams = lcSetupparams + "combinedefftrmgn,";
                lcSetupparams = lcSetupparams + "equitytrades_oncomplexsec,";


                lcSetupparams = lcSetupparams + "enforce_clientdoc_existence,";

                lcSetupparams = lcSetupparams + "generateobligationnos,";
                lcSetupparams = lcSetupparams + "generateobligationnos_networkwithmoi,";

                lcSetupparams = lcSetupparams + "generateobligationnos_withmoi,";
                lcSetupparams = lcSetupparams + "generateobligationnos_usersackmeonly,";
                lcSetupparams = lcSetupparams + "generatebrsforclientsecurity,";
                lcSetupparams = lcSetupparams + "generateobligationnos_digits,";
                lcSetupparams = lcSetupparams + "allowexchclearingwithoutobli,";
                lcSetupparams = lcSetupparams + "excgainloss_auto,";
                lcSetupparams = lcSetupparams + "autoallotcontractdesc,";
                lcSetupparams = lcSetupparams + "chkdelivery_from_report_mrgnpl,";
                lcSetupparams = lcSetupparams + "blockstkauction_summs,";
                lcSetupparams = lcSetupparams + "netsecurity_auctions,";
                lcSetupparams = lcSetupparams + "nettoff_shortandadvdebit_sameday,";
                lcSetupparams = lcSetupparams + "excbill_5digits,";
                lcSetupparams = lcSetupparams + "allowteqtoteqmovement,";
                lcSetupparams = lcSetupparams + "navdecimal,";
                lcSetupparams = lcSetupparams + "brcbalchk_withtrades,";
                // This is the last column, so it has no comma, and " from " follows directly.
                lcSetupparams = lcSetupparams + "allowmf_trading_eqmarket";
                lcSetupparams = lcSetupparams + " from ";
                // Firm number and financial year come from shared fields and are bound as
                // parameters, not concatenated.
                lcSetupparams = lcSetupparams + "setups where firmnumber = :firmnumber";
                lcSetupparams = lcSetupparams + " and financialyear = :financialyear";

                moDataadapter = new OracleDataAdapter(lcSetupparams, gcConn);
                moDataadapter.SelectCommand.BindByName = true;
                moDataadapter.SelectCommand.Parameters.Add("firmnumber", gcFirmnumber);
                moDataadapter.SelectCommand.Parameters.Add("financialyear", gcFinancialyear);
                moDataadapter.Fill(loDatatable);

                // An empty result leaves an empty table to return and records the reason.
                if (loDatatable.Rows.Count == 0)
                {
                    gcErrormessage = "Setups do not exists";
                }
                else
                {
                    // The row count is appended directly to the text, so a single setup row yields
                    // "No error1".
                    gcErrormessage = "No error" + loDatatable.Rows.Count;
                }
                return loDatatable;
#pragma warning restore CS0162 // Unreachable code detected
            }
            catch (Exception e)
            {
                int lnLine = 0;
                // This is the same trailing ":line N" extraction as in checklockstatus; lnLine
                // stays 0 when the trace has no line info.
                if (Regex.IsMatch(e.StackTrace, @":line (\d+)$"))
                {
                    if (((Regex.Match(e.StackTrace, @":line (\d+)$").Index) > 0))
                    {
                        lnLine = Convert.ToInt32(Regex.Match(e.StackTrace, @":line (\d+)$").Groups[1].Value);
                    }
                }
                gcErrormessage = "Error at line no :" + e.Message + System.Environment.NewLine + "Method name :" + MethodBase.GetCurrentMethod().Name + ".Line No:" + lnLine;
                // The log entry gets an empty user string and the full setup SELECT text, because
                // the query is built before any database call.
                WriteToErrorLog("getsetupparameters", e.StackTrace, gcErrormessage, gcFirmnumber, "", lcSetupparams);

                // The connection is closed after logging, so later calls return "Not connected"
                // until it is reopened.
                if (gcConn.State == ConnectionState.Open) gcConn.Close();
                return null;
            }
        }


    }
}
