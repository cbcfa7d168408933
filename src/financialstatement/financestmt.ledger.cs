/*
 * Builds one Oracle statement for a client ledger and fills it into a DataSet table named Ledger.
 * An opening row per client nets every earlier voucher, the window's vouchers follow, and an
 * analytic sum gives the running balance. The shared filter lcFilter goes into both halves of a
 * UNION ALL, and named parameters bind the dates, the year and, when the firm is kept, the firm.
 * The row count or error text is left in gcErrormessage; on an error the connection is closed, the
 * failure logged and null returned.
 */
using System;
using System.Data;

namespace financialstatement
{
    public partial class financestmt
    {
        /// <summary>
        /// The client ledger statement: one table "Ledger" with, per client, the opening balance before tdStartdate
        /// (when tnOpeningbalance is 1) and the vouchers of the window with their running balance.
        /// tcClientFilter is a quoted list ('C1','C2'); tnParticularexchange 1 keeps the exchanges of tcExchangecode;
        /// tnIgnorefirmnumber 0 keeps the firm tcFirmnumber; tnEconfirmFlag 1 keeps the clients with e-confirmation;
        /// tnOnlyactiveclients 1 keeps active clients; tnPrintacctwithouttran 0 drops clients with no voucher in the window.
        /// </summary>
        public DataSet getFinancialstatement(DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid,
            string tcDbfalias, string tcMainstring, string tcClientFilter, string tcSubstring, int tnSortorder, int tnOnlyclients,
            int tnParticularexchange, string tcExchangecode, int tnOpeningbalance, string tcFinancialyear, string tcFirmnumber,
            Velmera.branomex loVelmera, int tnEconfirmFlag, int tnPrintacctwithouttran, int tnOnlyactiveclients)
        {
            string lcSqlStatement = string.Empty;
            string lcFilter = string.Empty;
            DataSet loDataset = new DataSet();
            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    // Returns null and leaves the connection as it is.
                    loVelmera.gcErrormessage = "Connection with the database is not open";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loVelmera.gcErrormessage = "Please run the statement in the x64 (64-Bit) Mode.";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // The year is always filtered. lcFilter uses the aliases l and c, which both
                // halves declare.
                lcFilter = " and l.financialyear = :finyear ";
                if (!string.IsNullOrEmpty(tcClientFilter))
                {
                    // The list is inserted unchanged, so it must arrive already quoted, as
                    // 'C1','C2'.
                    lcFilter = lcFilter + " and l.clientcode in (" + tcClientFilter + ") ";
                }
                if (tnIgnorefirmnumber == 0)
                {
                    // The :firmnumber placeholder and the parameter added for it below both depend
                    // on tnIgnorefirmnumber == 0, so they must stay in step.
                    lcFilter = lcFilter + " and l.firmnumber = :firmnumber ";
                }
                if (tnParticularexchange == 1)
                {
                    lcFilter = lcFilter + " and l.exchange in ('" + tcExchangecode.Replace("'", "''").Replace(",", "','") + "') ";
                }
                if (tnEconfirmFlag == 1)
                {
                    lcFilter = lcFilter + " and c.econfirm = 'Y' ";
                }
                if (tnOnlyactiveclients == 1)
                {
                    lcFilter = lcFilter + " and c.active = 'Y' ";
                }
                lcSqlStatement = "select clientcode, clientname, voucherdate, voucherno, narration, debit, credit, ";
                // The opening row has sortorder 0, so it comes first in each client's partition.
                // An opening debit of 100 followed by a credit of 30 gives balances of 100 and 70.
                lcSqlStatement = lcSqlStatement + "sum(debit - credit) over (partition by clientcode order by sortorder, voucherdate, voucherno) balance from (";
                lcSqlStatement = lcSqlStatement + "select l.clientcode, c.clientname, :startdate voucherdate, 0 voucherno, 'Opening balance' narration, ";
                // The earlier net goes to one side only, so a net of -50 gives debit 0 and credit
                // 50.
                lcSqlStatement = lcSqlStatement + "case when sum(l.debit - l.credit) > 0 then sum(l.debit - l.credit) else 0 end debit, ";
                lcSqlStatement = lcSqlStatement + "case when sum(l.debit - l.credit) < 0 then -sum(l.debit - l.credit) else 0 end credit, 0 sortorder ";
                lcSqlStatement = lcSqlStatement + "from msajag.clientledger l, msajag.clientmaster c where l.firmnumber = c.firmnumber and l.clientcode = c.clientcode ";
                // tnOpeningbalance is written as a literal condition, so any value other than 1
                // makes the opening half return no rows. A client with no earlier voucher gets no
                // opening row either. tcMainstring joins only this half and is followed directly
                // by "group by", so it must be empty or whole conditions starting with "and" and
                // ending in a space.
                lcSqlStatement = lcSqlStatement + "and l.voucherdate < :startdate and " + tnOpeningbalance + " = 1 " + lcFilter + tcMainstring;
                lcSqlStatement = lcSqlStatement + "group by l.clientcode, c.clientname ";
                lcSqlStatement = lcSqlStatement + "union all ";
                lcSqlStatement = lcSqlStatement + "select l.clientcode, c.clientname, l.voucherdate, l.voucherno, l.narration, l.debit, l.credit, 1 sortorder ";
                lcSqlStatement = lcSqlStatement + "from msajag.clientledger l, msajag.clientmaster c where l.firmnumber = c.firmnumber and l.clientcode = c.clientcode ";
                // Both window ends are inclusive, and the bound dates are cut to midnight.
                // tcSubstring applies only to the voucher half.
                lcSqlStatement = lcSqlStatement + "and l.voucherdate >= :startdate and l.voucherdate <= :enddate " + lcFilter + tcSubstring + ") stmt ";
                if (tnPrintacctwithouttran == 0)
                {
                    // The subquery checks only dates, year and firm, so a client with any voucher
                    // in the window is kept together with its opening row.
                    lcSqlStatement = lcSqlStatement + "where clientcode in (select l.clientcode from msajag.clientledger l where l.voucherdate >= :startdate and l.voucherdate <= :enddate and l.financialyear = :finyear " + (tnIgnorefirmnumber == 0 ? "and l.firmnumber = :firmnumber" : "") + ") ";
                }
                lcSqlStatement = lcSqlStatement + "order by clientcode, sortorder, voucherdate, voucherno";
                Oracle.ManagedDataAccess.Client.OracleCommand loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand(lcSqlStatement, loVelmera.gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("startdate", tdStartdate.Date);
                loCommand.Parameters.Add("enddate", tdEnddate.Date);
                // A null year or firm binds as DBNull, and an equality with NULL is never true, so
                // no rows come back.
                loCommand.Parameters.Add("finyear", (object)tcFinancialyear ?? DBNull.Value);
                if (tnIgnorefirmnumber == 0)
                {
                    loCommand.Parameters.Add("firmnumber", (object)tcFirmnumber ?? DBNull.Value);
                }
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
                // The table name given here is the one read back for the row count.
                loVelmera.moDataadapter.Fill(loDataset, "Ledger");
                loVelmera.gcErrormessage = "OK: " + loDataset.Tables["Ledger"].Rows.Count + " ledger line(s)";
                return loDataset;
            }
            catch (Exception loException)
            {
                int lnLine = 0;
                // The number comes from the first ":line N" in the stack trace and stays 0 when
                // there is none.
                if (System.Text.RegularExpressions.Regex.IsMatch(loException.StackTrace, @":line \d+"))
                {
                    lnLine = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(loException.StackTrace, @":line (\d+)").Groups[1].Value);
                }
                loVelmera.gcErrormessage = "Error: " + loException.Message + Environment.NewLine + "Method name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " at line no: " + lnLine;
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loException.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + "/" + loVelmera.gcLoginipaddress, lcSqlStatement);
                return null;
            }
        }
    }
}
