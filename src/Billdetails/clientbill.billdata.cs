/*
 * Reads client bills from Oracle into a table named Billdata. The connection and the process
 * bitness are checked first; then, in selection mode 2, a SELECT over CLIENTBILL and the client
 * master is built from the filters, and the dates are bound as named parameters. The row count or
 * the error text is left in the session's gcErrormessage. On an error the connection is closed,
 * the failure is logged with the SQL built so far, and null is returned.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Billdetails
{
    public partial class clientbill
    {
        /// <summary>
        /// The client's bills (mode 2): the bills of the window in the firm, exchanges, book types and settlements asked for,
        /// for the clients of tcClientfilter (a comma list) or the code and name ranges; tnBillnumber -1 takes every bill.
        /// </summary>
        public DataTable getBilldata(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcClientfilter, Velmera.branomex lobranomex, AldeRia.branomex loAldeRia, Ldmasters.branomex loLdmasters, string tcBackend, string tcMainstring, string tcSubstring, bool tlPrintatho, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname, int tnBillprinttype, DateTime tdStartdate, DateTime tdEnddate, int tnPrintbouncedcontract, bool tlSummary, int tnBillnumber, bool tlDigital, string tcDigitalfilter, string tcFilepath, string tcOrdercriteria, string tcBillfilter)
        {
            string lcSql = "";
            DataTable loTable;
            int lnLine;
            try
            {
                // An unopened connection returns null with the message and leaves the connection
                // as it is.
                if (lobranomex.gcConn.State != ConnectionState.Open)
                {
                    lobranomex.gcErrormessage = "Connect to database";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    // Here the connection is also closed, so later calls on this session stop at
                    // the open check above.
                    lobranomex.gcErrormessage = "Start this progarm in 64 bit mode";
                    lobranomex.gcConn.Close();
                    return null;
                }
                loTable = new DataTable();
                loTable.TableName = "Billdata";
                // Only mode 2 builds a query; for every other value lcSql stays empty.
                if (tnAngleselection == 2)
                {
                    lcSql += "SELECT B.CLIENTCODE, C.CLIENTNAME, B.EXCHANGE, B.BOOKTYPE, B.SETTNO, B.BILLNO, B.BILLDATE, B.BILLAMOUNT, B.DRCR";
                    lcSql += " FROM CLIENTBILL B, MSAJAG.CLIENTMASTER C";
                    lcSql += " WHERE B.FIRMNUMBER = C.FIRMNUMBER AND B.CLIENTCODE = C.CLIENTCODE";
                    lcSql += " AND B.BILLDATE >= :startdate AND B.BILLDATE <= :enddate";
                    // Both settlement ends are inclusive.
                    lcSql += " AND B.SETTNO >= " + tnStartsettlement + " AND B.SETTNO <= " + tnEndSettlement;
                    if (tnIgnorefirmnumber == 0)
                    {
                        lcSql += " AND B.FIRMNUMBER = '" + lobranomex.gcFirmnumber + "'";
                    }
                    if (tnEntireexchange == 0)
                    {
                        // A comma list becomes a quoted IN list with its quotes doubled, so
                        // "NSE,BSE" gives IN ('NSE','BSE'). Spaces are kept, so "A, B" gives 'A'
                        // and ' B'.
                        lcSql += " AND B.EXCHANGE IN ('" + tcExchangecode.Replace("'", "''").Replace(",", "','") + "')";
                    }
                    if (tnEntirebooktype == 0)
                    {
                        lcSql += " AND B.BOOKTYPE IN ('" + tcBooktypecode.Replace("'", "''").Replace(",", "','") + "')";
                    }
                    if (!string.IsNullOrEmpty(tcClientfilter))
                    {
                        lcSql += " AND B.CLIENTCODE IN ('" + tcClientfilter.Replace("'", "''").Replace(",", "','") + "')";
                    }
                    // A code or name range applies only when both ends are given, and BETWEEN
                    // includes both ends.
                    if (!string.IsNullOrEmpty(tcStartclientcode) && !string.IsNullOrEmpty(tcEndclientcode))
                    {
                        lcSql += " AND B.CLIENTCODE BETWEEN '" + tcStartclientcode.Replace("'", "''") + "' AND '" + tcEndclientcode.Replace("'", "''") + "'";
                    }
                    if (!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname))
                    {
                        lcSql += " AND C.CLIENTNAME BETWEEN '" + tcStartclientname.Replace("'", "''") + "' AND '" + tcEndclientname.Replace("'", "''") + "'";
                    }
                    if (tnBillnumber != -1)
                    {
                        lcSql += " AND B.BILLNO = " + tnBillnumber;
                    }
                    // tcMainstring and tcSubstring go in raw after the last condition and before
                    // ORDER BY, so each must be empty or begin with its own AND.
                    lcSql += tcMainstring + tcSubstring + " ORDER BY B.BILLDATE, B.EXCHANGE, B.BILLNO";
                }
                OracleCommand loCommand = new OracleCommand(lcSql, lobranomex.gcConn);
                loCommand.BindByName = true;
                // Only the date parts are bound, so both bounds sit at midnight.
                loCommand.Parameters.Add("startdate", tdStartdate.Date);
                loCommand.Parameters.Add("enddate", tdEnddate.Date);
                // The adapter is kept on the session in moDataadapter.
                lobranomex.moDataadapter = new OracleDataAdapter(loCommand);
                lobranomex.moDataadapter.Fill(loTable);
                lobranomex.gcErrormessage = "OK Rows : " + loTable.Rows.Count.ToString();
                return loTable;
            }
            catch (Exception ex)
            {
                lnLine = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    // The first ":line N" in the stack trace gives the number; without line
                    // information it stays 0.
                    lnLine = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value);
                }
                lobranomex.gcErrormessage = "Error occurred : " + ex.Message + Environment.NewLine + " @" + MethodBase.GetCurrentMethod().Name + " @ " + lnLine;
                if (lobranomex.gcConn.State == ConnectionState.Open)
                {
                    lobranomex.gcConn.Close();
                }
                lobranomex.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, lobranomex.gcErrormessage, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, lcSql);
                return null;
            }
        }
    }
}
