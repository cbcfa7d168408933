/*
 * Builds and runs the Oracle queries for two cash and F&O reports on cashfotransaction, both
 * returned as a DataTable. Each public method first passes the session through Cashfosessionok. It
 * then chooses a statement by tnAngleselection and appends the shared conditions from
 * Cashfofilter, followed by the caller's raw tcMainstring and tcSubstring. Cashfofill binds the
 * two window dates, fills the table, reports the row count in gcErrormessage and closes the
 * connection. Any exception goes to Cashfoerror, which records and logs it, closes the connection
 * and returns null. The connection, firm number, error text and data adapter all live on the
 * loVelmera session, so the caller has to reopen the connection before each report.
 */
using System;
using System.Data;

namespace globalreports
{
    public partial class globaldetails
    {
        /// <summary>
        /// The cash and F&amp;O transaction statement (mode 1): the client's trades of the window in the firm, exchanges, book types,
        /// settlements, products and scrips asked for. tcClientfilter is "clientcode~financialyear".
        /// </summary>
        public DataTable globalcashplusfotransaction(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, int tnIgnoreexchange, string tchavingfilter, string tcTransactiontype, string tcOrdercriteria, bool tlIgnorebroughtforward, string tcClientfilter, string tcFirmfilter, Velmera.branomex loVelmera, string tcProductfilter, string tcScripfilter, AldeRia.branomex loAldeRia, bool tlExcludeOptionsbf)
        {
            // Declared outside the try so that the catch can hand whatever query was built so far
            // to the error log.
            string lcQuery = string.Empty;
            DataTable loProcessdt = new DataTable();
            try
            {
                // A closed connection, or a 32-bit process on a 64-bit OS, stops here with null
                // and leaves the reason in gcErrormessage.
                if (!Cashfosessionok(loVelmera))
                {
                    return null;
                }
                // Only mode 1 builds a statement; any other mode passes an empty lcQuery on to
                // Cashfofill.
                if (tnAngleselection == 1)
                {
                    lcQuery = "select t.clientcode, t.trandate, t.exchange, t.booktype, t.settno, t.contractno, t.product, t.scripcode, t.buysell, ";
                    lcQuery = lcQuery + "t.quantity, t.rate, round(t.quantity * t.rate, 2) tradevalue, t.brokerage, ";
                    // Brokerage is added on buys and subtracted on sells. A buy of 10 at 100 with
                    // brokerage 5 nets 1005; the same sell nets 995.
                    lcQuery = lcQuery + "round(decode(t.buysell, 'B', t.quantity * t.rate + t.brokerage, t.quantity * t.rate - t.brokerage), 2) netamount ";
                    // Both ends of the window are inclusive, and :lddate1 and :lddate2 are bound
                    // by name in Cashfofill from the date parts of tdStartdate and tdEnddate.
                    lcQuery = lcQuery + "from cashfotransaction t where t.trandate >= :lddate1 and t.trandate <= :lddate2 ";
                    lcQuery = lcQuery + Cashfofilter(tnEntireexchange, tcExchangecode, tnEntirebooktype, tcBooktypecode, tnStartsettlement, tnEndSettlement, tnIgnorefirmnumber, tcClientfilter, tcFirmfilter, tcScripfilter, loVelmera);
                    if (!string.IsNullOrEmpty(tcProductfilter))
                    {
                        // Quotes are doubled before commas become quote-comma-quote, so "EQ,FUT"
                        // turns into ('EQ','FUT'). A space after a comma stays inside the next
                        // value.
                        lcQuery = lcQuery + " and t.product in ('" + tcProductfilter.Replace("'", "''").Replace(",", "','") + "') ";
                    }
                    // The caller's strings land after the shared filters and before ORDER BY, so
                    // they are read as further WHERE text.
                    lcQuery = lcQuery + tcMainstring + tcSubstring + " order by t.trandate, t.exchange, t.contractno, t.scripcode";
                }
                // Cashfofill closes the connection after the fill.
                return Cashfofill(lcQuery, tdStartdate, tdEnddate, loVelmera);
            }
            catch (Exception loException)
            {
                return Cashfoerror(loException, lcQuery, loVelmera);
            }
        }

        /// <summary>
        /// Profit and loss of each transaction: mode 1 each trade of the window valued at the closing rate of tdMarketdate,
        /// mode 3 the same summed per scrip (realised plus open quantity at the closing rate), mode 9 the capital gain of each
        /// sale against the average rate of the client's purchases of the scrip up to the sale, short or long term by the
        /// first purchase. tcClientfilter is "clientcode~financialyear".
        /// </summary>
        public DataTable geteachtranprofitloss(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcClientfilter, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera, string tcFirmfilter, AldeRia.branomex loAldeRia, int tnMarkethistory, DateTime tdMarketdate, bool tlIgnorebroughtforward, string tcScripfilter, int tnExcludeOptionsbf)
        {
            string lcQuery = string.Empty;
            string lcFilter;
            try
            {
                if (!Cashfosessionok(loVelmera))
                {
                    return null;
                }
                // The filter is built once and reused by every mode. In mode 3 it sits inside the
                // grouping subquery; in mode 9 it follows the join conditions.
                lcFilter = Cashfofilter(tnEntireexchange, tcExchangecode, tnEntirebooktype, tcBooktypecode, tnStartsettlement, tnEndSettlement, tnIgnorefirmnumber, tcClientfilter, tcFirmfilter, tcScripfilter, loVelmera) + tcMainstring + tcSubstring;
                // Modes 1, 3 and 9 build a statement; any other value leaves lcQuery empty.
                if (tnAngleselection == 1)
                {
                    lcQuery = "select t.clientcode, t.trandate, t.exchange, t.booktype, t.settno, t.contractno, t.scripcode, t.buysell, t.quantity, t.rate, ";
                    // A buy gains when the close is above its rate, and a sell gains when the
                    // close is below. A buy of 10 at 100 with a close of 110 gives 100; a sell on
                    // the same figures gives -100.
                    lcQuery = lcQuery + "r.closerate, round(decode(t.buysell, 'B', r.closerate - t.rate, t.rate - r.closerate) * t.quantity, 2) profitloss ";
                    lcQuery = lcQuery + "from cashfotransaction t, closingrate r where t.trandate >= :lddate1 and t.trandate <= :lddate2 ";
                    // The (+) outer join keeps trades that have no closing rate on the market
                    // date, with closerate and profitloss null. The market date goes into the text
                    // as a literal; only the window dates are bound.
                    lcQuery = lcQuery + "and r.exchange(+) = t.exchange and r.scripcode(+) = t.scripcode and r.ratedate(+) = to_date('" + tdMarketdate.ToString("dd-MMM-yyyy") + "','dd-mon-yyyy') " + lcFilter;
                    lcQuery = lcQuery + " order by t.trandate, t.contractno, t.scripcode";
                }
                else if (tnAngleselection == 3)
                {
                    lcQuery = "select p.clientcode, p.exchange, p.scripcode, p.buyqty, p.buyvalue, p.sellqty, p.sellvalue, p.buyqty - p.sellqty netqty, r.closerate, ";
                    // Realised value plus the open quantity at the close. Buying 10 at 100 (1000)
                    // and selling 6 at 120 (720) with a close of 110 gives 720 - 1000 + 4 * 110 =
                    // 160.
                    lcQuery = lcQuery + "round(p.sellvalue - p.buyvalue + (p.buyqty - p.sellqty) * r.closerate, 2) profitloss from (";
                    lcQuery = lcQuery + "select t.clientcode, t.exchange, t.scripcode, sum(decode(t.buysell, 'B', t.quantity, 0)) buyqty, ";
                    lcQuery = lcQuery + "sum(decode(t.buysell, 'B', t.quantity * t.rate, 0)) buyvalue, sum(decode(t.buysell, 'S', t.quantity, 0)) sellqty, ";
                    lcQuery = lcQuery + "sum(decode(t.buysell, 'S', t.quantity * t.rate, 0)) sellvalue from cashfotransaction t ";
                    // Only filtered trades are summed. The left outer join keeps scrips that have
                    // no closing rate, with null profit.
                    lcQuery = lcQuery + "where t.trandate >= :lddate1 and t.trandate <= :lddate2 " + lcFilter + " group by t.clientcode, t.exchange, t.scripcode) p left outer join closingrate r ";
                    lcQuery = lcQuery + "on r.exchange = p.exchange and r.scripcode = p.scripcode and r.ratedate = to_date('" + tdMarketdate.ToString("dd-MMM-yyyy") + "','dd-mon-yyyy') order by p.exchange, p.scripcode";
                }
                else if (tnAngleselection == 9)
                {
                    lcQuery = "select t.clientcode, t.trandate saledate, t.exchange, t.scripcode, t.quantity, t.rate salerate, b.buyrate, b.firstbuydate, ";
                    lcQuery = lcQuery + "round((t.rate - b.buyrate) * t.quantity, 2) capitalgain, ";
                    // A gap of more than 365 days is long term, so exactly 365 days counts as
                    // short term. A sale with no purchase on or before its date drops out through
                    // the inner join.
                    lcQuery = lcQuery + "case when t.trandate - b.firstbuydate > 365 then 'LONG TERM' else 'SHORT TERM' end gainterm ";
                    // Weighted average of the buys: purchases of 10 at 100 and 30 at 120 give
                    // (1000 + 3600) / 40 = 115, so a sale of 20 at 130 gains (130 - 115) * 20 =
                    // 300.
                    lcQuery = lcQuery + "from cashfotransaction t, (select c.clientcode, c.scripcode, round(sum(c.quantity * c.rate) / sum(c.quantity), 4) buyrate, ";
                    // Each buy row repeats once per sale on the same date, which scales numerator
                    // and denominator alike and leaves buyrate and the earliest date unchanged.
                    // This subquery carries no window or lcFilter, so purchases before the window
                    // count.
                    lcQuery = lcQuery + "min(c.trandate) firstbuydate, s.firmnumber, s.trandate from cashfotransaction c, cashfotransaction s where c.buysell = 'B' and s.buysell = 'S' and c.clientcode = s.clientcode and c.scripcode = s.scripcode and c.firmnumber = s.firmnumber and c.trandate <= s.trandate group by c.clientcode, c.scripcode, s.firmnumber, s.trandate) b ";
                    // Joining on sale date and firm gives each sale the average of the purchases
                    // up to its own date.
                    lcQuery = lcQuery + "where t.buysell = 'S' and t.trandate >= :lddate1 and t.trandate <= :lddate2 and b.clientcode = t.clientcode and b.scripcode = t.scripcode and b.firmnumber = t.firmnumber and b.trandate = t.trandate " + lcFilter;
                    lcQuery = lcQuery + " order by t.trandate, t.scripcode";
                }
                return Cashfofill(lcQuery, tdStartdate, tdEnddate, loVelmera);
            }
            catch (Exception loException)
            {
                return Cashfoerror(loException, lcQuery, loVelmera);
            }
        }

        /// <summary>
        /// The connection is checked first, so a closed one reports the connection message. Only
        /// the 64-bit mismatch closes the connection itself.
        /// </summary>
        private static bool Cashfosessionok(Velmera.branomex loVelmera)
        {
            if (loVelmera.gcConn.State != ConnectionState.Open)
            {
                loVelmera.gcErrormessage = "CONNECTION TO DATABASE FAILED..";
                return false;
            }
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                loVelmera.gcErrormessage = "TRYING TO ACCESS 64 BIT FROM 32 BIT ASSEMBLY.";
                loVelmera.gcConn.Close();
                return false;
            }
            return true;
        }

        /// <summary>The filters both reports share, on the transactions' alias t.</summary>
        private static string Cashfofilter(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, int tnIgnorefirmnumber, string tcClientfilter, string tcFirmfilter, string tcScripfilter, Velmera.branomex loVelmera)
        {
            // The settlement range is always applied, inclusive at both ends.
            string lcFilter = " and t.settno >= " + tnStartsettlement + " and t.settno <= " + tnEndSettlement + " ";
            // Zero means restrict to the listed codes; any other value takes every exchange, and
            // the same holds for book types below.
            if (tnEntireexchange == 0)
            {
                lcFilter = lcFilter + " and t.exchange in ('" + tcExchangecode.Replace("'", "''").Replace(",", "','") + "') ";
            }
            if (tnEntirebooktype == 0)
            {
                lcFilter = lcFilter + " and t.booktype in ('" + tcBooktypecode.Replace("'", "''").Replace(",", "','") + "') ";
            }
            // A nonzero flag takes the firms listed in tcFirmfilter; zero restricts to the
            // session's own firm.
            if (tnIgnorefirmnumber != 0)
            {
                lcFilter = lcFilter + " and t.firmnumber in ('" + tcFirmfilter.Replace("'", "''").Replace(",", "','") + "') ";
            }
            else
            {
                lcFilter = lcFilter + " and t.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
            }
            if (!string.IsNullOrEmpty(tcClientfilter))
            {
                // Quotes are doubled before the split. "C001~Y1" filters client C001 and financial
                // year Y1; with no "~", or a blank year, only the client code is filtered.
                string[] laClient = tcClientfilter.Replace("'", "''").Split('~');
                lcFilter = lcFilter + " and t.clientcode = '" + laClient[0] + "' ";
                if (laClient.Length > 1 && laClient[1].Trim() != string.Empty)
                {
                    lcFilter = lcFilter + " and t.financialyear = '" + laClient[1].Trim() + "' ";
                }
            }
            if (!string.IsNullOrEmpty(tcScripfilter))
            {
                lcFilter = lcFilter + " and t.scripcode in ('" + tcScripfilter.Replace("'", "''").Replace(",", "','") + "') ";
            }
            return lcFilter;
        }

        /// <summary>
        /// Fills the report and closes the connection on success, so every successful report call
        /// leaves it closed.
        /// </summary>
        private static DataTable Cashfofill(string tcQuery, DateTime tdStartdate, DateTime tdEnddate, Velmera.branomex loVelmera)
        {
            DataTable loProcessdt = new DataTable();
            Oracle.ManagedDataAccess.Client.OracleCommand loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand(tcQuery, loVelmera.gcConn);
            // With BindByName the two parameters match :lddate1 and :lddate2 by name rather than
            // by position.
            loCommand.BindByName = true;
            loCommand.Parameters.Add("lddate1", tdStartdate.Date);
            loCommand.Parameters.Add("lddate2", tdEnddate.Date);
            // The adapter is kept on the session object rather than released here.
            loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
            loVelmera.moDataadapter.Fill(loProcessdt);
            loVelmera.gcErrormessage = "OK. Number of records fetched is- " + loProcessdt.Rows.Count;
            if (loVelmera.gcConn.State == ConnectionState.Open)
            {
                loVelmera.gcConn.Close();
            }
            return loProcessdt;
        }

        /// <summary>
        /// Turns a failure into a null result: it builds the message, closes the connection and
        /// writes the error log.
        /// </summary>
        private static DataTable Cashfoerror(Exception loException, string tcQuery, Velmera.branomex loVelmera)
        {
            int lnPos = 0;
            // Takes the first ":line N" in the stack trace, and 0 when the trace carries no line
            // information.
            if (System.Text.RegularExpressions.Regex.IsMatch(loException.StackTrace, @":line \d+"))
            {
                lnPos = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(loException.StackTrace, @":line (\d+)").Groups[1].Value);
            }
            // StackFrame(1) is the frame that called Cashfoerror, so the report method's name goes
            // into the message and the log.
            loVelmera.gcErrormessage = "CLASS--> " + loException.Message + Environment.NewLine + "FUNCTION--> " + new System.Diagnostics.StackFrame(1).GetMethod().Name + "..LINE NO..." + lnPos;
            if (loVelmera.gcConn.State == ConnectionState.Open)
            {
                loVelmera.gcConn.Close();
            }
            // The log receives the method name, the trace, the message just built, the firm
            // number, the fixed "$Branchparameter" text and the failing query.
            loVelmera.WriteToErrorLog(new System.Diagnostics.StackFrame(1).GetMethod().Name, loException.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "$Branchparameter", tcQuery);
            return null;
        }
    }
}
