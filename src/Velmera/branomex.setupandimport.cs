/*
 * Reads firm setup from the set_firm table and records file-import status rows in
 * fileimport_status, both over the shared Oracle connection gcConn and the shared adapter field
 * moDataadapter. getsetupparameterschkrmkr requires gcConn to be open already and a 64-bit OS to
 * run a 64-bit process, then fills a DataTable for the firm and year held in gcFirmnumber and
 * gcFinancialyear. setUserImportFilesstat reads book year and book type codes from the first
 * set_firm row, inserts one status row, then queries back the largest SRNO matching that row's
 * keys. Both report failure by setting gcErrormessage, calling WriteToErrorLog and returning null.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace Velmera
{
    public partial class branomex
    {
        /// <summary>
        /// Returns the set_firm rows for the current firm and financial year, or null when the
        /// connection is not open, the bitness check fails or a query throws. gcErrormessage
        /// carries the outcome in every case, including the row count on success, and the
        /// connection is closed on every path past the open check.
        /// </summary>
        public DataTable getsetupparameterschkrmkr(int tnDatasessionid, int tnAngleselection)
        {
            string lcsqlcmd = string.Empty;
            DataTable loDatatable;

            try
            {
                // This method never opens the connection itself, so a closed connection ends the
                // call before any query runs.
                if (gcConn.State != System.Data.ConnectionState.Open)
                {
                    gcErrormessage = "Please Check Cloud Connection";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is rejected, and the connection is closed before
                // returning null so it is not left open.
                if (System.Environment.Is64BitOperatingSystem == true)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        gcErrormessage = "Invalid lib. Will not load under 64 bit OS.Please Check the Executable is build in (x86) and start program via (x86) directory";
                        if (gcConn.State == ConnectionState.Open)
                            gcConn.Close();
                        return null;
                    }

                }

                loDatatable = new DataTable();


                lcsqlcmd += " SELECT FIRMNUMBER ,FIRMNAME ,FIRMSHORTNAME ,ADDRESSLINE1 ,ADDRESSLINE2 ,ADDRESSLINE3";
                lcsqlcmd += " ,CITYCODE,PHONENUMBER1,PHONENUMBER2,PINCODE,EMAILID		";
                lcsqlcmd += " ,CSTNUMBER,TINNUMBER,PANNUMBER,ORGANISATIONTYPECODE,BOOKYEAR				";
                lcsqlcmd += " ,BOOKSTART,BOOKEND ,LOGOFILENAME  ,HEADER  ,FOOTER";
                lcsqlcmd += " ,BASECURRENCYCODE";
                lcsqlcmd += " ,PAYMENTTHROUGH,AUTOGENERATEACCOUNTS				";
                lcsqlcmd += " ,ACCOUNTSASSIGNED				";
                lcsqlcmd += " ,AUTOGENSTARTINGNO,AUTOGENINCREMENTONO,BROKERAGECALCTYPE,EXCHSESSUBSPZ,CLISUB_CREATIONTYPE,BALANCECLOSURETYPE,AUTOPICKSCRIPSCRATE,APSCSETTNO";
                lcsqlcmd += " ,APSCSHAREINSHARES,DISCLOSEBALCONTRACTS,MOBILESERVICE,AUTOGENLETTERSTARTINGNO,AUTOGENCREDITLETTER,";
                lcsqlcmd += " AUTOGENLETTERINCREMENTONO,CLOSINGACCOUNT,FIRMSECURITYGROUPCODE,GROUPSECURITYGROUPCODE,RENTINC_MINUSAMOUNT";
                lcsqlcmd += " ,RENTEXC_PLUSAMOUNT,BROKERLITE_BILLTAGS,WAP_URL,BILLINGSYSTEM,PORTFOLIOURL,EXCHANGESETTINGS ";
                lcsqlcmd += " ,ACCOUNTCSV_PATH,ACCOUNTCSVINFO ";
                lcsqlcmd += " ,DECREASE_BUYQTY_BILL,WEBSITEURL,INTERNETACCESS,ADVORDERFINAL_PRICE ";
                lcsqlcmd += " ,BROKERAGETDSAPPLICABLE,BROKERAGETAXAPPLICABLE,OPENOUTPUTFILENAME,AUTO_ALLOCATION";
                lcsqlcmd += " FROM set_firm where  ";
               
                lcsqlcmd += "  FIRMNUMBER= :FIRMNUMBER";
                lcsqlcmd += "  and FINANCIALYEAR=:FINANCIALYEAR";
                // The adapter is kept in the shared moDataadapter field, so any later call in this
                // class replaces it. ODP.NET binds by position unless BindByName is set, so the
                // two Add calls must follow the order of :FIRMNUMBER and :FINANCIALYEAR; a null
                // value is sent as DBNull.
                moDataadapter = new OracleDataAdapter(lcsqlcmd, gcConn);
                moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", (object)gcFirmnumber ?? DBNull.Value));
                moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FINANCIALYEAR", (object)gcFinancialyear ?? DBNull.Value));

                moDataadapter.Fill(loDatatable);

                // An empty result is still returned as an empty table, not null; only the message
                // tells the caller no row matched.
                if (loDatatable.Rows.Count == 0)
                {
                    gcErrormessage = "No such  Data Session";
                }
                else
                {
                    gcErrormessage = "No.Of Rows Fetched: " + loDatatable.Rows.Count.ToString();
                }

                if (gcConn.State == ConnectionState.Open)
                    gcConn.Close();

                return loDatatable;
            }
            catch (Exception e_sql)
            {
                int nLinePos;
                nLinePos = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(e_sql.StackTrace, "line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(e_sql.StackTrace, "line").Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(e_sql.StackTrace, @":line (\d+)").Groups[1].Value, out nLinePos);
                    }
                }

                gcErrormessage = "Msg:" + e_sql.Message + Environment.NewLine + "MODULE=" + MethodInfo.GetCurrentMethod().Name + "Line No:" + nLinePos;
                // Logged under the fixed tag INIT with whatever SQL text had been built when the
                // exception occurred, empty if it came before the query was assembled.
                WriteToErrorLog("INIT", e_sql.StackTrace, gcErrormessage, gcFirmnumber, "STARTUP", lcsqlcmd);

                if (gcConn.State == ConnectionState.Open)
                    gcConn.Close();

                return null;
            }
        }

       

        /// <summary>
        /// Inserts one fileimport_status row describing an imported file and returns 'No.Of Rows
        /// Fetched: ' followed by the highest SRNO stored for the same date, file type, file name,
        /// exchange, book type and settlement, or null on error. A successful call leaves gcConn
        /// open.
        /// </summary>
        public string setUserImportFilesstat(DateTime tdTransactiondate, string tcFiletype, string tcMainFilename, string tcExchange, string tcBooktypecode, int tnSettlement, long tnTotapprovedrecords, long tnTotapprovedsucess, long tnlengthoffile, DateTime tdFiledate)
        {
            string lcsqlcmd = string.Empty;

            string lcfinyear = string.Empty, lcbooktype = string.Empty, lcbooktype2 = string.Empty;
            DataTable loDatatable = new DataTable();
            OracleCommand lcCmd = gcConn.CreateCommand();
            OracleTransaction lcTxn = null;
            long lntAPPREC;
            try
            {

                // Only the first set_firm row is read, with no firm filter; if the table is empty
                // the three values stay empty strings, which Oracle stores as NULL.
                lcsqlcmd = " Select BOOKYEAR ";
                lcsqlcmd += " ,BOOKTYPECODE ,BOOKTYPE2CODE ";
                lcsqlcmd += " from set_firm ";
                lcsqlcmd += " where rownum = 1 ";
                moDataadapter = new OracleDataAdapter(lcsqlcmd, gcConn);
                int lnVal = moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count > 0)
                {
                    lcfinyear = Convert.ToString(loDatatable.Rows[0]["BOOKYEAR"]);
                    lcbooktype = Convert.ToString(loDatatable.Rows[0]["BOOKTYPECODE"]);
                    lcbooktype2 = Convert.ToString(loDatatable.Rows[0]["BOOKTYPE2CODE"]);
                }
                // The rejected count is total minus approved: 100 records with 97 approved gives
                // 3.
                lntAPPREC = tnTotapprovedrecords - tnTotapprovedsucess;
                lcsqlcmd = "Insert into fileimport_status(TRANSACTIONDATE, FILETYPE, ";
                lcsqlcmd += "MAINFILENAME,EXCHANGE,BOOKTYPECODE,";
                lcsqlcmd += "SETTLEMENTNUMBER, TOTALRECORDS,APPROVEDRECORDS, REJECTEDRECORDS,  ";
                lcsqlcmd += "FILEDATE,FILETIME,FINANCIALYEAR,LENGTHOFFILE,HHMMSS )                      ";
                // Dates are inlined as TO_DATE text whose .NET pattern mirrors the Oracle mask
                // field for field; the transaction date keeps only the day, the file date also
                // keeps hours, minutes and seconds in 24-hour form. Settlement, counts and file
                // length are inlined as numbers, so only string values are bound.
                lcsqlcmd += "values( " + "TO_DATE('" + tdTransactiondate.ToString("dd-MM-yyyy") + "'" + ",'DD-MM-YYYY'" + "),:FILETYPE,:MAINFILENAME," + "\r\n";
                lcsqlcmd += ":EXCHANGE,:BOOKTYPECODE," + tnSettlement + "," + tnTotapprovedrecords + "," + tnTotapprovedsucess + "," + lntAPPREC + ", ";
                lcsqlcmd += "TO_DATE('" + tdFiledate.ToString("dd-MM-yyyy HH:mm:ss") + "'" + ",'DD-MM-YYYY HH24:MI:SS'" + "),:FILETIME,:FINANCIALYEAR," + tnlengthoffile + "," + ":HHMMSS" + ")";

                lcCmd.CommandText = lcsqlcmd;
                lcCmd.CommandType = CommandType.Text;
                // With BindByName off, values bind by position, so the Add calls below must stay
                // in the order the placeholders appear: FILETYPE, MAINFILENAME, EXCHANGE,
                // BOOKTYPECODE, FILETIME, FINANCIALYEAR, HHMMSS. Moving one placeholder or one
                // call shifts every later value into a different column.
                lcCmd.BindByName = false;
                lcCmd.ArrayBindCount = 0;
                lcCmd.Parameters.Clear();
                lcCmd.Parameters.Add(new OracleParameter("FILETYPE", (object)tcFiletype ?? DBNull.Value));
                lcCmd.Parameters.Add(new OracleParameter("MAINFILENAME", (object)tcMainFilename ?? DBNull.Value));
                lcCmd.Parameters.Add(new OracleParameter("EXCHANGE", (object)tcExchange ?? DBNull.Value));
                lcCmd.Parameters.Add(new OracleParameter("BOOKTYPECODE", (object)tcBooktypecode ?? DBNull.Value));
                // By position, FILETIME receives BOOKTYPE2CODE, FINANCIALYEAR receives BOOKYEAR
                // and HHMMSS receives BOOKTYPECODE from the set_firm row read above.
                lcCmd.Parameters.Add(new OracleParameter("FILETIME", lcbooktype2));
                lcCmd.Parameters.Add(new OracleParameter("FINANCIALYEAR", lcfinyear));
                lcCmd.Parameters.Add(new OracleParameter("HHMMSS", lcbooktype));

                int lnResults = lcCmd.ExecuteNonQuery();

                if (lcTxn != null)
                {
                    lcTxn.Commit();
                }
                // Clearing the rows makes the max query's single row the first row, instead of
                // appending it after the set_firm row.
                loDatatable.Clear();

                // The filter repeats the keys just inserted, so the result counts the new row; MAX
                // always yields one row, and its value is null, giving an empty string, only when
                // nothing matches.
                lcsqlcmd = "select max(SRNO) from   fileimport_status                                                     ";
                lcsqlcmd += "where  1 = 1  ";
                lcsqlcmd += "and TRANSACTIONDATE=TO_DATE('" + tdTransactiondate.ToString("dd-MM-yyyy") + "'" + ",'DD-MM-YYYY'" + ") ";
                lcsqlcmd += "and FILETYPE=:FILETYPE  ";
                lcsqlcmd += "and MAINFILENAME=:MAINFILENAME  ";
                lcsqlcmd += "and EXCHANGE=:EXCHANGE  ";
                lcsqlcmd += "and BOOKTYPECODE=:BOOKTYPECODE  ";
                lcsqlcmd += "and SETTLEMENTNUMBER=" + tnSettlement + " ";

                moDataadapter = new OracleDataAdapter(lcsqlcmd, gcConn);
                moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FILETYPE", (object)tcFiletype ?? DBNull.Value));
                moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("MAINFILENAME", (object)tcMainFilename ?? DBNull.Value));
                moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("EXCHANGE", (object)tcExchange ?? DBNull.Value));
                moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("BOOKTYPECODE", (object)tcBooktypecode ?? DBNull.Value));
                int lnVal2 = moDataadapter.Fill(loDatatable);
                string lcMaxsrno = String.Empty;
                if (loDatatable.Rows.Count > 0)
                {
                    // The column is looked up by the expression text itself because the query
                    // gives it no alias.
                    lcMaxsrno = Convert.ToString(loDatatable.Rows[0]["max(SRNO)"]);
                }

                return "No.Of Rows Fetched: " + lcMaxsrno;
            }
            catch (Exception e_sql)
            {
                string lcLinePos;
                lcLinePos = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(e_sql.StackTrace, "line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(e_sql.StackTrace, "line").Index > 0)
                    {
                        lcLinePos = Convert.ToString(e_sql.StackTrace.Substring(e_sql.StackTrace.IndexOf(":line", 0) + 6));
                    }
                }
                gcErrormessage = "Msg:" + e_sql.Message + Environment.NewLine + "MODULE=" + MethodInfo.GetCurrentMethod().Name + "Line No:" + lcLinePos;
                // Logged under this method's name, with the SQL text that was being built or run
                // when the failure happened.
                WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, e_sql.StackTrace, gcErrormessage, gcFirmnumber, "STARTUP", lcsqlcmd);
                if (gcConn.State == ConnectionState.Open)
                    gcConn.Close();

                return null;
            }
        }
    }
}
