using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace tranpluspos
{
    public partial class tranposplus
    {
        /// <summary>
        /// loVelmera supplies the open connection gcConn, the firm number, the adapter slot and the
        /// error channel gcErrormessage; loAldeRia supplies the LIHFORM_NUMBER lookup.
        /// tdTransactiondate is written as TRADE_DATE with its time dropped. A tnBonusmultiplier
        /// above zero takes strike prices from the strike file and scales amounts; otherwise the
        /// strike is PURCH_RATE minus tnReductionvalue. tnHavalarate replaces ROE wherever
        /// PURCH_RATE is zero. Success returns an empty string and failure returns null, so callers
        /// must test for null.
        /// </summary>
        public string Strikemodification(Velmera.branomex loVelmera, DateTime tdTransactiondate, string tcPositionXmlFilename, string tcStrikexmlfile, AldeRia.branomex loAldeRia, double tnBonusmultiplier, double tnReductionvalue, double tnHavalarate)
        {
            // Holds the text of the most recent query or statement. The catch block passes it to
            // WriteToErrorLog, so after a failure the log shows the last SQL assigned before the
            // exception.
            string lcSql = string.Empty;
            DataTable loPositionxmldata = new DataTable();
            DataTable loStrikexmldata = new DataTable();
            // Stays null until every position row has been processed and validated. The early
            // returns inside the loop therefore leave the database untouched, and the catch rolls
            // back only once BeginTransaction has actually run.
            OracleTransaction loOracletransaction = null;
            // One command object is reused for all seven write statements; each statement resets
            // CommandText, ArrayBindCount and the parameter collection before it executes.
            OracleCommand loOraclecommand = loVelmera.gcConn.CreateCommand();
            DataTable lcloReadfiletable;
            DataTable loVelmeradata;
            string lcLihformNumber;
            string lcExchangecode;
            string lcErrorMessage;
            // Re-run for every original and strike entry, and only Rows[0] is used, for
            // ADJ_MASTER_SLNO and WORK_SERIAL. If the query returns no rows, Rows[0] throws and
            // the catch turns that into a null return with the message set.
            string lcTradelogSql = "SELECT * FROM SETT_TRADE_LOG WHERE SETT_TRADE_LOG.TRADE_ZONE = 'I'";
            // Selects the SETT_PTY_ADJ_WORK row whose WORK_SERIAL is one past PREV_WORK_SERIAL in
            // the zone 'I' control row. The mirrored entries store that row's ADJ_MASTER_SLNO in
            // their WORK_SERIAL slot. An empty result makes Rows[0] throw into the catch.
            string lcWorkserialSql = "SELECT * FROM SETT_PTY_ADJ_WORK WHERE WORK_SERIAL = (SELECT PREV_WORK_SERIAL + 1 FROM SETT_PTY_ADJ_CONTROL WHERE TRADE_ZONE = 'I')";
            string lcDefaultExchange;
            //
            List<Int64> lnAdjmasterslno_infile2 = new List<Int64>();
            // The _infile2 lists are parallel with lcWorkAdjmasterslno, lcParentAdjmasterslno,
            // lcTradeZone, lcAdjSeriesSlno and lcExpiryDay: index k of each describes the same
            // SETT_PTY_ADJ_WORK row. Every position row adds exactly two entries (original and
            // strike) whichever branch it takes, so all these lists keep the same length.
            List<String> lcPartyCode_infile2 = new List<String>();
            List<String> lcPartyBranch_infile2 = new List<String>();
            List<int> lnDealtypecode_infile2 = new List<int>();
            List<String> lcOrigTerminal_infile2 = new List<String>();
            List<String> lcOrigPartycode_infile2 = new List<String>();
            List<int> lnOrigSlno_infile2 = new List<int>();
            List<String> lcWorkAdjmasterslno = new List<String>();
            List<String> lcParentAdjmasterslno = new List<String>();
            List<String> lcTradeZone = new List<String>();
            List<String> lcAdjSeriesSlno = new List<String>();
            List<String> lcExpiryDay = new List<String>();
            //
            List<Int64> lnBseAdjslnoValue = new List<Int64>();
            // Parallel lists feeding the single LIHFOR_TEMP insert, with lnBseAdjslnoValue setting
            // its ArrayBindCount. A row whose exchanges differ adds four entries here, and a row
            // whose exchanges match adds two (only the default-exchange mirrors). A new field must
            // be added in every Add block, or the array lengths drift apart.
            List<Int64> lnWorkSerial = new List<Int64>();
            List<String> lcPartyCodeValue = new List<String>();
            List<String> lcPartyBranch = new List<String>();
            List<int> lnBseDealTypeCodeValue = new List<int>();
            List<String> lcBseScripCode = new List<String>();
            List<String> lcBseExchangeCode = new List<String>();
            List<Double> lnDiffAmount = new List<Double>();
            List<String> lcDrcrFlag = new List<String>();
            List<Double> lcSettlRate = new List<Double>();
            List<String> lcSettlCurrency = new List<String>();
            List<String> lcRemark = new List<String>();
            List<Double> lcSellDRate = new List<Double>();
            List<String> lcTradeCode = new List<String>();
            List<int> lnTransSlno = new List<int>();
            List<String> lcOrigTerminal = new List<String>();
            List<String> lcOrigPartycode = new List<String>();
            List<int> lnOrigSlno = new List<int>();
            //
            List<Int64> lnAdjmasterslno_infile3 = new List<Int64>();
            // Entries for SETT_PTY_ADJUSTMENT. Only rows whose derived exchange matches
            // EXCHANGE_CODE fill these, two entries per row, and the insert is skipped when none
            // did.
            List<Int64> lnWorkSerial_infile3 = new List<Int64>();
            List<String> lcPartyCode_infile3 = new List<String>();
            List<String> lcPartyBranch_infile3 = new List<String>();
            List<int> lnDealtypecode_infile3 = new List<int>();
            List<String> lcScripCode_infile3 = new List<String>();
            List<String> lcExchangecode_infile3 = new List<String>();
            List<Double> lnDiffAmount_infile3 = new List<Double>();
            List<String> lcDrcrFlag_infile3 = new List<String>();
            List<Double> lnSettlRate_infile3 = new List<Double>();
            List<String> lcSettlCurrency_infile3 = new List<String>();
            List<Double> lnSellDRate_infile3 = new List<Double>();
            List<String> lcTradeCode_infile3 = new List<String>();
            List<String> lcRemark_infile3 = new List<String>();
            List<int> lnTransSlno_infile3 = new List<int>();
            List<String> lcOrigTerminal_infile3 = new List<String>();
            List<String> lcOrigPartycode_infile3 = new List<String>();
            List<int> lnOrigSlno_infile3 = new List<int>();
            //
            List<String> loActualKeyList = new List<String>();
            // Distinct party/branch/scrip/dealtype combinations for the SETT_ADJ_ACTUAL_STOCK
            // merge. The key list only guards against duplicates and is never sent to the
            // database.
            List<String> loActualPartycodeList = new List<String>();
            List<String> loActualBranchcodeList = new List<String>();
            List<String> loActualScripcodeList = new List<String>();
            List<int> loActualDealtypecodeList = new List<int>();
            //
            List<String> loMarketKeyList = new List<String>();
            // Distinct exchanges for the SETT_ADJ_ACTUAL_MARKET merge: the default exchange plus
            // each row's EXCHANGE_CODE.
            List<String> loMarketExchangecodeList = new List<String>();
            //
            List<String> loFutureKeyList = new List<String>();
            // Distinct exchange/scrip pairs for SETT_ADJ_ACTUAL_FUTURE. Each scrip appears once
            // with the default exchange and once with each exchange it was seen on.
            List<String> loFutureExchangecodeList = new List<String>();
            List<String> loFutureScripcodeList = new List<String>();
            //
            List<String> loOptionKeyList = new List<String>();
            // Holds the same four fields as the stock lists, keyed in a different order, so it
            // ends up with the same combinations; these feed SETT_ADJ_ACTUAL_OPTION.
            List<String> loOptionPartycodeList = new List<String>();
            List<int> loOptionDealtypecodeList = new List<int>();
            List<String> loOptionBranchcodeList = new List<String>();
            List<String> loOptionScripcodeList = new List<String>();

            // Every exception from here on lands in the single catch, which rolls back if needed
            // and returns null. That covers missing XML columns, failed conversions, empty query
            // results and Oracle errors.
            try
            {
                lcloReadfiletable = new DataTable();
                // Fails fast without closing, since there is no open connection to close. Every
                // later guard closes gcConn before returning null.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Db connection not established";
                    return null;
                }
                // add for validating architecture bit
                if (System.Environment.Is64BitOperatingSystem)
                {
                    // A 32-bit process on a 64-bit OS is refused before any file or database work.
                    // On a 32-bit OS this test is not reached.
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Operating System is 64-bit but executing process is not 64-bit.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                //
                if (string.IsNullOrEmpty(tcPositionXmlFilename) == true)
                {
                    // The ?? keeps Trim from throwing when the path is null; the message then
                    // shows an empty name.
                    loVelmera.gcErrormessage = "Position file name  " + (tcPositionXmlFilename ?? string.Empty).Trim() + " There is nothing to load";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // Runs only after the null/empty test above, so Trim here never sees null. A
                // missing file is reported before any XML is read.
                if (File.Exists(tcPositionXmlFilename) == false)
                {
                    loVelmera.gcErrormessage = "Position file name  " + tcPositionXmlFilename.Trim() + " does not exist. There is nothing to load";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                //
                if (string.IsNullOrEmpty(tcStrikexmlfile) == true)
                {
                    // The same pair of checks as for the position file, applied to the strike
                    // file. The strike file is required even when tnBonusmultiplier is zero and no
                    // strike lookup will happen.
                    loVelmera.gcErrormessage = "Strike file name  " + (tcStrikexmlfile ?? string.Empty).Trim() + " There is nothing to load";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                if (File.Exists(tcStrikexmlfile) == false)
                {
                    loVelmera.gcErrormessage = "Strike file name  " + tcStrikexmlfile.Trim() + " does not exist. There is nothing to load";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                //
                if (tnBonusmultiplier > 0 && tnHavalarate <= 0)
                {
                    // Ties into the later rule that a zero PURCH_RATE takes tnHavalarate as its
                    // rate: with a bonus, a non-positive havala rate is rejected up front. Without
                    // a bonus no such check is made, and a zero-PURCH_RATE row takes whatever
                    // tnHavalarate was passed.
                    loVelmera.gcErrormessage = "Havala rate not supplied for bonus multiplier";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                //
                System.Data.XmlReadMode loin = loPositionxmldata.ReadXml(tcPositionXmlFilename);
                // ReadXml infers the columns from each file. The loop needs these position
                // columns: TERMINAL_ID, EXCHANGE_CODE, PARTY_CODE, PARTY_BRANCH, DEALTYPE_CODE,
                // SCRIP_CODE, NET_AMT, ROE, FE_CURR, PURCH_RATE, TRADE_CODE, REMARK,
                // SERIES_TRANS_SLNO, ADJ_SERIES_SLNO, EXPIRY_DAY and the three ORIGINAL_ ones.
                // When a bonus is used it also needs strike columns STOCK and STRIKE. A missing
                // column throws into the catch.
                loStrikexmldata.ReadXml(tcStrikexmlfile);
                //
                lcLihformNumber = string.Empty;
                // The value fetched next becomes the REMARK of every default-exchange mirror
                // entry, so it must be known before the loop starts.
                loVelmeradata = new DataTable();
                //
                loVelmeradata = loAldeRia.getClientlisttable(17, 1, "", "", "delete from lihform_mst where formnumber='27'", "", "LIHFORM_NUMBER", loVelmera);
                // getClientlisttable reports through gcErrormessage: any text not starting with
                // "1-" counts as failure and is returned with that message left in place. A null
                // message, or one shorter than two characters, makes Substring throw, which the
                // catch handles.
                if (loVelmera.gcErrormessage.Substring(0, 2) != "1-")
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // An empty result is also a failure. When several rows come back, only the first
                // row's LIHFORM_NUMBER is used.
                if (loVelmeradata.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "Error in LIhform_number";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // Convert.ToString turns DBNull into an empty string, so a null LIHFORM_NUMBER
                // gives empty remarks rather than an error.
                lcLihformNumber = Convert.ToString(loVelmeradata.Rows[0]["LIHFORM_NUMBER"]);

                // Working values for the loop. lnPrevAdjmasterslno carries a trade-log
                // ADJ_MASTER_SLNO across the refill of lcloReadfiletable, so the mirror entry can
                // reuse it.
                double lnstrikePrice;
                Int64 lnPrevAdjmasterslno;
                DataRow[] loStrikerow;
                DataRow loPositionrow;
                string lcKey;

                // A constant tag used both in the dedup keys of the market and future lists and as
                // the MANAGE_TAG literal inside their MERGE statements, so the two stay
                // consistent.
                string lcTobemanage = "ALL Remaining Exchanges";
                // Padded to ten characters: "NCD" followed by seven spaces. This exact padded
                // string is what the mirrored entries and the market/future merges store and
                // compare on.
                lcDefaultExchange = "NCD".PadRight(10, ' ');

                // Each parameter object is built once and reused by every statement below; each
                // statement reassigns the Value arrays and re-adds only the objects it needs.
                // Binding is by position (BindByName keeps its default of false), so the names
                // only label the objects. The order of Parameters.Add must follow the placeholder
                // order in each SQL text.
                OracleParameter loOraobjectmaster1 = new OracleParameter("CN_ADJ_MASTER_SLNO", OracleDbType.NChar, 10, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster2 = new OracleParameter("CN_WORK_SERIAL", OracleDbType.NChar, 10, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster3 = new OracleParameter("CP_PARTY_CODE", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster4 = new OracleParameter("CP_PARTY_BRANCH", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster5 = new OracleParameter("CN_DEALTYPE_CODE", OracleDbType.NChar, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster6 = new OracleParameter("CP_SCRIP_CODE", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster7 = new OracleParameter("CP_EXCHANGE_CODE", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster8 = new OracleParameter("CN_NET_AMT", OracleDbType.NChar, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster9 = new OracleParameter("CP_DRCR_FLAG", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster10 = new OracleParameter("CN_ROE", OracleDbType.Double, System.Data.ParameterDirection.Input);
                // A second object under the name CN_ROE. The insert texts use :CN_ROE twice (for
                // ROE and SETTL_RATE), and positional binding needs one object per occurrence.
                OracleParameter loOraobjectmaster11 = new OracleParameter("CN_ROE", OracleDbType.Double, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster12 = new OracleParameter("CP_SETTL_CURRENCY", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster13 = new OracleParameter("CN_PURCH_RATE", OracleDbType.NChar, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster14 = new OracleParameter("CP_TRADE_CODE", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster15 = new OracleParameter("CP_REMARK", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster16 = new OracleParameter("CP_ORIGINAL_TERMINAL_ID", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster17 = new OracleParameter("CP_ORIGINAL_PARTY_CODE", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster18 = new OracleParameter("CN_ORIGINAL_SLNO", OracleDbType.NChar, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster19 = new OracleParameter("CP_WORK_ADJ_MASTER_SLNO", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster20 = new OracleParameter("CP_PARENT_ADJ_MASTER_SLNO", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster21 = new OracleParameter("CP_TRADE_ZONE", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster22 = new OracleParameter("CP_SETT_ZONE", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster23 = new OracleParameter("CP_ADJ_SERIES_SLNO", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster24 = new OracleParameter("CP_EXPIRY_DAY", OracleDbType.Char, System.Data.ParameterDirection.Input);
                OracleParameter loOraobjectmaster25 = new OracleParameter("CN_SERIES_TRANS_SLNO", OracleDbType.NChar, System.Data.ParameterDirection.Input);
                //
                for (int i = 0; i <= loPositionxmldata.Rows.Count - 1; i++)
                {
                    // Each position row takes one of the two branches below and then adds its keys
                    // to the four dedup lists.
                    loPositionrow = loPositionxmldata.Rows[i];
                    // Derives an exchange code from the row's TERMINAL_ID. The comparison below
                    // trims both sides, so padding differences alone never send a row down the
                    // mismatch branch.
                    lcExchangecode = loVelmera.getStockexchangecode(Convert.ToString(loPositionrow["TERMINAL_ID"]));
                    // Mismatch branch: all four entries of the row go to LIHFOR_TEMP (two under
                    // the row's EXCHANGE_CODE, two under the default exchange) and none to
                    // SETT_PTY_ADJUSTMENT. Two SETT_PTY_ADJ_WORK entries are queued as well.
                    if (lcExchangecode.Trim() != Convert.ToString(loPositionrow["EXCHANGE_CODE"]).Trim())
                    {
                        // Fill appends to rows already in the table, so the table is cleared
                        // first; otherwise Rows[0] would keep returning an earlier query's row.
                        lcloReadfiletable.Clear();
                        lcSql = lcTradelogSql;
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                        // Fill works on the already-open gcConn and leaves it open. A fresh
                        // adapter replaces loVelmera.moDataadapter for every query.
                        loVelmera.moDataadapter.Fill(lcloReadfiletable);
                        //
                        lnAdjmasterslno_infile2.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        // Original entry: SETT_PTY_ADJ_WORK gets the trade log's ADJ_MASTER_SLNO
                        // together with the row's party fields.
                        lcPartyCode_infile2.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch_infile2.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnDealtypecode_infile2.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcOrigTerminal_infile2.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode_infile2.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno_infile2.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        // lcOrigTerminal, lcOrigPartycode and lnOrigSlno belong to the LIHFOR_TEMP
                        // lists and need one value for every lnBseAdjslnoValue entry. In this
                        // branch they get one here and one with each of the three entries that
                        // follow.
                        lcOrigTerminal.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        //
                        lnBseAdjslnoValue.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        // The original entry keeps the row's EXCHANGE_CODE, PURCH_RATE and REMARK,
                        // with WORK_SERIAL taken from the trade-log row.
                        lnWorkSerial.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["WORK_SERIAL"]));
                        lcPartyCodeValue.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnBseDealTypeCodeValue.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcBseScripCode.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                        lcBseExchangeCode.Add(Convert.ToString(loPositionrow["EXCHANGE_CODE"]));
                        // The amount is stored unsigned; the sign of NET_AMT moves into the D/C
                        // flag instead.
                        lnDiffAmount.Add(Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])));
                        // A positive NET_AMT gives "D"; zero or negative gives "C". Example:
                        // NET_AMT -500 stores amount 500 with "C".
                        lcDrcrFlag.Add((Convert.ToDouble(loPositionrow["NET_AMT"]) > 0 ? "D" : "C"));
                        lcSettlRate.Add(Convert.ToDouble(loPositionrow["ROE"]));
                        // Convert.ToString maps DBNull to an empty string, so a missing or blank
                        // FE_CURR becomes "INR".
                        lcSettlCurrency.Add((string.IsNullOrEmpty(Convert.ToString(loPositionrow["FE_CURR"])) ? "INR" : Convert.ToString(loPositionrow["FE_CURR"])));
                        lcSellDRate.Add(Convert.ToDouble(loPositionrow["PURCH_RATE"]));
                        lcTradeCode.Add(Convert.ToString(loPositionrow["TRADE_CODE"]));
                        lcRemark.Add(Convert.ToString(loPositionrow["REMARK"]));
                        lnTransSlno.Add(Convert.ToInt32(loPositionrow["SERIES_TRANS_SLNO"]));
                        //
                        lcWorkAdjmasterslno.Add(Convert.ToString(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        // WORK_ADJ_MASTER_SLNO and PARENT_ADJ_MASTER_SLNO both get the same
                        // trade-log ADJ_MASTER_SLNO, as text.
                        lcParentAdjmasterslno.Add(Convert.ToString(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        // Matches the zone that both queries filter on. The same list is later
                        // bound to SETT_ZONE as well.
                        lcTradeZone.Add("I");
                        lcAdjSeriesSlno.Add(Convert.ToString(loPositionrow["ADJ_SERIES_SLNO"]));
                        lcExpiryDay.Add(Convert.ToString(loPositionrow["EXPIRY_DAY"]));
                        // Saved before lcloReadfiletable is cleared and refilled, because the
                        // mirror still needs this ADJ_MASTER_SLNO once the table holds the work
                        // row.
                        lnPrevAdjmasterslno = Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]);
                        //
                        lcloReadfiletable.Clear();
                        // Mirror of the original entry against the default exchange. It goes only
                        // to LIHFOR_TEMP, with no SETT_PTY_ADJ_WORK entry of its own.
                        lcSql = lcWorkserialSql;
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                        loVelmera.moDataadapter.Fill(lcloReadfiletable);
                        //
                        lnBseAdjslnoValue.Add(lnPrevAdjmasterslno);
                        // The mirror's WORK_SERIAL is taken from the ADJ_MASTER_SLNO column of the
                        // row found by lcWorkserialSql.
                        lnWorkSerial.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcPartyCodeValue.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnBseDealTypeCodeValue.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcOrigTerminal.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        lcBseScripCode.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                        // The mirror uses lcDefaultExchange in place of the row's exchange.
                        lcBseExchangeCode.Add(lcDefaultExchange);
                        lnDiffAmount.Add(Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])));
                        // The flag reverses the original entry's flag: NET_AMT 500 gives "D" above
                        // and "C" here, so the pair offset each other.
                        lcDrcrFlag.Add((Convert.ToDouble(loPositionrow["NET_AMT"]) > 0 ? "C" : "D"));
                        lcSettlRate.Add(Convert.ToDouble(loPositionrow["ROE"]));
                        lcSettlCurrency.Add((string.IsNullOrEmpty(Convert.ToString(loPositionrow["FE_CURR"])) ? "INR" : Convert.ToString(loPositionrow["FE_CURR"])));
                        lcSellDRate.Add(Convert.ToDouble(loPositionrow["PURCH_RATE"]));
                        lcTradeCode.Add(Convert.ToString(loPositionrow["TRADE_CODE"]));
                        // Mirrors carry the LIHFORM_NUMBER fetched before the loop as REMARK, in
                        // place of the row's own REMARK.
                        lcRemark.Add(lcLihformNumber);
                        lnTransSlno.Add(Convert.ToInt32(loPositionrow["SERIES_TRANS_SLNO"]));
                        //
                        lnstrikePrice = 0;
                        // Strike entry. With a bonus, it uses STRIKE from the strike-file row
                        // whose STOCK equals PURCH_RATE; when several rows match, only the first
                        // counts. The reset above ensures a zero-PURCH_RATE row without a match
                        // gets 0 rather than the previous row's strike.
                        if (tnBonusmultiplier > 0)
                        {
                            // The filter is built from the double's text form; PURCH_RATE 120
                            // gives the expression STOCK=120.
                            loStrikerow = loStrikexmldata.Select("STOCK=" + Convert.ToDouble(loPositionrow["PURCH_RATE"]));
                            if (loStrikerow.Length > 0)
                            {
                                lnstrikePrice = Convert.ToDouble(loStrikerow[0]["STRIKE"]);
                            }
                            else
                            {
                                // A missing strike is tolerated only when PURCH_RATE is zero,
                                // leaving strike 0. The transaction has not started yet, so this
                                // return leaves nothing written.
                                if (Convert.ToDouble(loPositionrow["PURCH_RATE"]) != 0)
                                {
                                    loVelmera.gcErrormessage = "Strike price not found for " + Convert.ToDouble(loPositionrow["PURCH_RATE"]) + " Add data before you can run this";
                                    if (loVelmera.gcConn.State == ConnectionState.Open)
                                    {
                                        loVelmera.gcConn.Close();
                                    }
                                    return null;
                                }
                            }
                        }
                        else
                        {
                            // Without a positive bonus, the strike is PURCH_RATE less
                            // tnReductionvalue: 120 - 20 gives 100. A negative multiplier also
                            // lands here, yet still scales the amount below, because only zero
                            // skips the multiplication.
                            lnstrikePrice = Convert.ToDouble(loPositionrow["PURCH_RATE"]) - tnReductionvalue;
                        }
                        //
                        lcloReadfiletable.Clear();
                        // The trade log is queried again for the strike entry; lcloReadfiletable
                        // now holds the work row and no longer the earlier trade-log row.
                        lcSql = lcTradelogSql;
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                        loVelmera.moDataadapter.Fill(lcloReadfiletable);
                        //
                        lnAdjmasterslno_infile2.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcPartyCode_infile2.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch_infile2.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnDealtypecode_infile2.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcOrigTerminal_infile2.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode_infile2.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno_infile2.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        lcOrigTerminal.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        //
                        lnBseAdjslnoValue.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lnWorkSerial.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["WORK_SERIAL"]));
                        lcPartyCodeValue.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnBseDealTypeCodeValue.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcBseScripCode.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                        lcBseExchangeCode.Add(Convert.ToString(loPositionrow["EXCHANGE_CODE"]));
                        // With a bonus, the unsigned amount is scaled: NET_AMT -400 with
                        // multiplier 1.5 gives 600. With a zero multiplier it stays 400.
                        lnDiffAmount.Add((tnBonusmultiplier == 0 ? Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])) : Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])) * tnBonusmultiplier));
                        // The strike entry reverses the original's flag: a positive NET_AMT gives
                        // "C" here.
                        lcDrcrFlag.Add((Convert.ToDouble(loPositionrow["NET_AMT"]) > 0 ? "C" : "D"));
                        // A row with PURCH_RATE 0 takes tnHavalarate as its rate; any other row
                        // takes its ROE. Example: PURCH_RATE 0 with tnHavalarate 82.5 writes 82.5
                        // to both ROE and SETTL_RATE.
                        lcSettlRate.Add((Convert.ToDouble(loPositionrow["PURCH_RATE"]) == 0 ? tnHavalarate : Convert.ToDouble(loPositionrow["ROE"])));
                        lcSettlCurrency.Add((string.IsNullOrEmpty(Convert.ToString(loPositionrow["FE_CURR"])) ? "INR" : Convert.ToString(loPositionrow["FE_CURR"])));
                        // PURCH_RATE on the strike entry is the strike worked out above, not the
                        // row's own PURCH_RATE.
                        lcSellDRate.Add(lnstrikePrice);
                        lcTradeCode.Add(Convert.ToString(loPositionrow["TRADE_CODE"]));
                        lcRemark.Add(Convert.ToString(loPositionrow["REMARK"]));
                        lnTransSlno.Add(Convert.ToInt32(loPositionrow["SERIES_TRANS_SLNO"]));
                        //
                        lcWorkAdjmasterslno.Add(Convert.ToString(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcParentAdjmasterslno.Add(Convert.ToString(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcTradeZone.Add("I");
                        lcAdjSeriesSlno.Add(Convert.ToString(loPositionrow["ADJ_SERIES_SLNO"]));
                        lcExpiryDay.Add(Convert.ToString(loPositionrow["EXPIRY_DAY"]));
                        lnPrevAdjmasterslno = Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]);
                        //
                        lcloReadfiletable.Clear();
                        lcSql = lcWorkserialSql;
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                        loVelmera.moDataadapter.Fill(lcloReadfiletable);
                        //
                        lcOrigTerminal.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        // Mirror of the strike entry against the default exchange, with the same
                        // scaled amount and rate. Its three original-reference values are added
                        // first here, but they still land at the same index as the other lists.
                        lcOrigPartycode.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        lnBseAdjslnoValue.Add(lnPrevAdjmasterslno);
                        lnWorkSerial.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcPartyCodeValue.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnBseDealTypeCodeValue.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcBseScripCode.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                        lcBseExchangeCode.Add(lcDefaultExchange);
                        lnDiffAmount.Add((tnBonusmultiplier == 0 ? Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])) : Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])) * tnBonusmultiplier));
                        // Reversed against the strike entry, so for NET_AMT 500 the four flags run
                        // D, C, C, D.
                        lcDrcrFlag.Add((Convert.ToDouble(loPositionrow["NET_AMT"]) > 0 ? "D" : "C"));
                        lcSettlRate.Add((Convert.ToDouble(loPositionrow["PURCH_RATE"]) == 0 ? tnHavalarate : Convert.ToDouble(loPositionrow["ROE"])));
                        lcSettlCurrency.Add((string.IsNullOrEmpty(Convert.ToString(loPositionrow["FE_CURR"])) ? "INR" : Convert.ToString(loPositionrow["FE_CURR"])));
                        lcSellDRate.Add(lnstrikePrice);
                        lcTradeCode.Add(Convert.ToString(loPositionrow["TRADE_CODE"]));
                        lcRemark.Add(lcLihformNumber);
                        lnTransSlno.Add(Convert.ToInt32(loPositionrow["SERIES_TRANS_SLNO"]));
                    }
                    else
                    {
                        // Match branch: the row's own-exchange entries go to SETT_PTY_ADJUSTMENT,
                        // and only the default-exchange mirrors go to LIHFOR_TEMP. Amounts, flags,
                        // rates and strike logic follow the same rules as in the mismatch branch.
                        lcloReadfiletable.Clear();
                        lcSql = lcTradelogSql;
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                        loVelmera.moDataadapter.Fill(lcloReadfiletable);
                        //
                        lnAdjmasterslno_infile2.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcPartyCode_infile2.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch_infile2.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnDealtypecode_infile2.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcOrigTerminal_infile2.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode_infile2.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno_infile2.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        // Original-reference values for SETT_PTY_ADJUSTMENT. In this branch
                        // lcOrigTerminal is filled only alongside the mirrors, which keeps it
                        // aligned with lnBseAdjslnoValue.
                        lcOrigTerminal_infile3.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode_infile3.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno_infile3.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        //
                        lnAdjmasterslno_infile3.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        // As for the original entry in the other branch, WORK_SERIAL here comes
                        // from the trade-log row.
                        lnWorkSerial_infile3.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["WORK_SERIAL"]));
                        lcPartyCode_infile3.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch_infile3.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnDealtypecode_infile3.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcScripCode_infile3.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                        lcExchangecode_infile3.Add(Convert.ToString(loPositionrow["EXCHANGE_CODE"]));
                        lnDiffAmount_infile3.Add(Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])));
                        lcDrcrFlag_infile3.Add((Convert.ToDouble(loPositionrow["NET_AMT"]) > 0 ? "D" : "C"));
                        lnSettlRate_infile3.Add(Convert.ToDouble(loPositionrow["ROE"]));
                        lcSettlCurrency_infile3.Add((string.IsNullOrEmpty(Convert.ToString(loPositionrow["FE_CURR"])) ? "INR" : Convert.ToString(loPositionrow["FE_CURR"])));
                        lnSellDRate_infile3.Add(Convert.ToDouble(loPositionrow["PURCH_RATE"]));
                        lcTradeCode_infile3.Add(Convert.ToString(loPositionrow["TRADE_CODE"]));
                        lcRemark_infile3.Add(Convert.ToString(loPositionrow["REMARK"]));
                        lnTransSlno_infile3.Add(Convert.ToInt32(loPositionrow["SERIES_TRANS_SLNO"]));
                        //
                        lcWorkAdjmasterslno.Add(Convert.ToString(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcParentAdjmasterslno.Add(Convert.ToString(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcTradeZone.Add("I");
                        lcAdjSeriesSlno.Add(Convert.ToString(loPositionrow["ADJ_SERIES_SLNO"]));
                        lcExpiryDay.Add(Convert.ToString(loPositionrow["EXPIRY_DAY"]));
                        lnPrevAdjmasterslno = Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]);
                        //
                        lcloReadfiletable.Clear();
                        lcSql = lcWorkserialSql;
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                        loVelmera.moDataadapter.Fill(lcloReadfiletable);
                        //
                        lnBseAdjslnoValue.Add(lnPrevAdjmasterslno);
                        // The mirror still goes to LIHFOR_TEMP under the default exchange, with
                        // the reversed flag and the LIHFORM_NUMBER remark.
                        lnWorkSerial.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcPartyCodeValue.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnBseDealTypeCodeValue.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcOrigTerminal.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        lcBseScripCode.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                        lcBseExchangeCode.Add(lcDefaultExchange);
                        lnDiffAmount.Add(Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])));
                        lcDrcrFlag.Add((Convert.ToDouble(loPositionrow["NET_AMT"]) > 0 ? "C" : "D"));
                        lcSettlRate.Add(Convert.ToDouble(loPositionrow["ROE"]));
                        lcSettlCurrency.Add((string.IsNullOrEmpty(Convert.ToString(loPositionrow["FE_CURR"])) ? "INR" : Convert.ToString(loPositionrow["FE_CURR"])));
                        lcSellDRate.Add(Convert.ToDouble(loPositionrow["PURCH_RATE"]));
                        lcTradeCode.Add(Convert.ToString(loPositionrow["TRADE_CODE"]));
                        lcRemark.Add(lcLihformNumber);
                        lnTransSlno.Add(Convert.ToInt32(loPositionrow["SERIES_TRANS_SLNO"]));
                        //
                        lnstrikePrice = 0;
                        // The same strike lookup as in the mismatch branch, including the early
                        // return when a nonzero PURCH_RATE has no strike row.
                        if (tnBonusmultiplier > 0)
                        {
                            loStrikerow = loStrikexmldata.Select("STOCK=" + Convert.ToDouble(loPositionrow["PURCH_RATE"]));
                            if (loStrikerow.Length > 0)
                            {
                                lnstrikePrice = Convert.ToDouble(loStrikerow[0]["STRIKE"]);
                            }
                            else
                            {
                                if (Convert.ToDouble(loPositionrow["PURCH_RATE"]) != 0)
                                {
                                    loVelmera.gcErrormessage = "Strike price not found for " + Convert.ToDouble(loPositionrow["PURCH_RATE"]) + " Add data before you can run this";
                                    if (loVelmera.gcConn.State == ConnectionState.Open)
                                    {
                                        loVelmera.gcConn.Close();
                                    }
                                    return null;
                                }
                            }
                        }
                        else
                        {
                            lnstrikePrice = Convert.ToDouble(loPositionrow["PURCH_RATE"]) - tnReductionvalue;
                        }
                        //
                        lcloReadfiletable.Clear();
                        lcSql = lcTradelogSql;
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                        loVelmera.moDataadapter.Fill(lcloReadfiletable);
                        //
                        lnAdjmasterslno_infile2.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        // The strike entry for SETT_PTY_ADJUSTMENT, again after a fresh trade-log
                        // read, with its own SETT_PTY_ADJ_WORK entry.
                        lcPartyCode_infile2.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch_infile2.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnDealtypecode_infile2.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcOrigTerminal_infile2.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode_infile2.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno_infile2.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        lcOrigTerminal_infile3.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode_infile3.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno_infile3.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        //
                        lnAdjmasterslno_infile3.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lnWorkSerial_infile3.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["WORK_SERIAL"]));
                        lcPartyCode_infile3.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch_infile3.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnDealtypecode_infile3.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcScripCode_infile3.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                        lcExchangecode_infile3.Add(Convert.ToString(loPositionrow["EXCHANGE_CODE"]));
                        // Bonus scaling works as in the mismatch branch: NET_AMT 200 with
                        // multiplier 2 gives 400.
                        lnDiffAmount_infile3.Add((tnBonusmultiplier == 0 ? Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])) : Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])) * tnBonusmultiplier));
                        lcDrcrFlag_infile3.Add((Convert.ToDouble(loPositionrow["NET_AMT"]) > 0 ? "C" : "D"));
                        // A zero PURCH_RATE takes tnHavalarate here too.
                        lnSettlRate_infile3.Add((Convert.ToDouble(loPositionrow["PURCH_RATE"]) == 0 ? tnHavalarate : Convert.ToDouble(loPositionrow["ROE"])));
                        lcSettlCurrency_infile3.Add((string.IsNullOrEmpty(Convert.ToString(loPositionrow["FE_CURR"])) ? "INR" : Convert.ToString(loPositionrow["FE_CURR"])));
                        // The strike price is written as PURCH_RATE.
                        lnSellDRate_infile3.Add(lnstrikePrice);
                        lcTradeCode_infile3.Add(Convert.ToString(loPositionrow["TRADE_CODE"]));
                        lcRemark_infile3.Add(Convert.ToString(loPositionrow["REMARK"]));
                        lnTransSlno_infile3.Add(Convert.ToInt32(loPositionrow["SERIES_TRANS_SLNO"]));
                        //
                        lcWorkAdjmasterslno.Add(Convert.ToString(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcParentAdjmasterslno.Add(Convert.ToString(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcTradeZone.Add("I");
                        lcAdjSeriesSlno.Add(Convert.ToString(loPositionrow["ADJ_SERIES_SLNO"]));
                        lcExpiryDay.Add(Convert.ToString(loPositionrow["EXPIRY_DAY"]));
                        lnPrevAdjmasterslno = Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]);
                        //
                        lcloReadfiletable.Clear();
                        lcSql = lcWorkserialSql;
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                        loVelmera.moDataadapter.Fill(lcloReadfiletable);
                        //
                        lnBseAdjslnoValue.Add(lnPrevAdjmasterslno);
                        // The last mirror of the row. After it, lnBseAdjslnoValue has grown by two
                        // in this branch, against four in the other.
                        lnWorkSerial.Add(Convert.ToInt64(lcloReadfiletable.Rows[0]["ADJ_MASTER_SLNO"]));
                        lcPartyCodeValue.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        lcPartyBranch.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        lnBseDealTypeCodeValue.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        lcOrigTerminal.Add(Convert.ToString(loPositionrow["ORIGINAL_TERMINAL_ID"]));
                        lcOrigPartycode.Add(Convert.ToString(loPositionrow["ORIGINAL_PARTY_CODE"]));
                        lnOrigSlno.Add(Convert.ToInt32(loPositionrow["ORIGINAL_SLNO"]));
                        lcBseScripCode.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                        lcBseExchangeCode.Add(lcDefaultExchange);
                        lnDiffAmount.Add((tnBonusmultiplier == 0 ? Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])) : Math.Abs(Convert.ToDouble(loPositionrow["NET_AMT"])) * tnBonusmultiplier));
                        // "D" for a positive NET_AMT, reversing the strike entry's "C".
                        lcDrcrFlag.Add((Convert.ToDouble(loPositionrow["NET_AMT"]) > 0 ? "D" : "C"));
                        lcSettlRate.Add((Convert.ToDouble(loPositionrow["PURCH_RATE"]) == 0 ? tnHavalarate : Convert.ToDouble(loPositionrow["ROE"])));
                        lcSettlCurrency.Add((string.IsNullOrEmpty(Convert.ToString(loPositionrow["FE_CURR"])) ? "INR" : Convert.ToString(loPositionrow["FE_CURR"])));
                        lcSellDRate.Add(lnstrikePrice);
                        lcTradeCode.Add(Convert.ToString(loPositionrow["TRADE_CODE"]));
                        lcRemark.Add(lcLihformNumber);
                        lnTransSlno.Add(Convert.ToInt32(loPositionrow["SERIES_TRANS_SLNO"]));
                    }
                    //
                    lcKey = Convert.ToString(loPositionrow["PARTY_CODE"]) + "|" + Convert.ToString(loPositionrow["PARTY_BRANCH"]) + "|" + Convert.ToString(loPositionrow["SCRIP_CODE"]) + "|" + Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]);
                    // A linear IndexOf keeps each party/branch/scrip/dealtype combination only
                    // once; the search runs over the growing list for every row.
                    if (loActualKeyList.IndexOf(lcKey) < 0)
                    {
                        loActualKeyList.Add(lcKey);
                        loActualPartycodeList.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        loActualBranchcodeList.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        loActualScripcodeList.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                        loActualDealtypecodeList.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                    }
                    //
                    if (loMarketKeyList.IndexOf(lcDefaultExchange + "|" + lcTobemanage) < 0)
                    {
                        // The default exchange is added on the first row only; later rows find its
                        // key already present.
                        loMarketKeyList.Add(lcDefaultExchange + "|" + lcTobemanage);
                        loMarketExchangecodeList.Add(lcDefaultExchange);
                    }
                    // Both the market and future keys include lcTobemanage, which never changes,
                    // so in effect they dedup on exchange alone and on exchange plus scrip.
                    if (loMarketKeyList.IndexOf(Convert.ToString(loPositionrow["EXCHANGE_CODE"]) + "|" + lcTobemanage) < 0)
                    {
                        loMarketKeyList.Add(Convert.ToString(loPositionrow["EXCHANGE_CODE"]) + "|" + lcTobemanage);
                        loMarketExchangecodeList.Add(Convert.ToString(loPositionrow["EXCHANGE_CODE"]));
                    }
                    //
                    lcKey = lcDefaultExchange + "|" + Convert.ToString(loPositionrow["SCRIP_CODE"]) + "|" + lcTobemanage;
                    // Each scrip is registered under the default exchange as well as under the
                    // row's exchange, matching the two exchanges its entries are booked against.
                    if (loFutureKeyList.IndexOf(lcKey) < 0)
                    {
                        loFutureKeyList.Add(lcKey);
                        loFutureExchangecodeList.Add(lcDefaultExchange);
                        loFutureScripcodeList.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                    }
                    lcKey = Convert.ToString(loPositionrow["EXCHANGE_CODE"]) + "|" + Convert.ToString(loPositionrow["SCRIP_CODE"]) + "|" + lcTobemanage;
                    if (loFutureKeyList.IndexOf(lcKey) < 0)
                    {
                        loFutureKeyList.Add(lcKey);
                        loFutureExchangecodeList.Add(Convert.ToString(loPositionrow["EXCHANGE_CODE"]));
                        loFutureScripcodeList.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                    }
                    //
                    lcKey = Convert.ToString(loPositionrow["PARTY_CODE"]) + "|" + Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]) + "|" + Convert.ToString(loPositionrow["PARTY_BRANCH"]) + "|" + Convert.ToString(loPositionrow["SCRIP_CODE"]);
                    // The key order differs from the stock key but covers the same four fields, so
                    // the option lists receive the same set of combinations.
                    if (loOptionKeyList.IndexOf(lcKey) < 0)
                    {
                        loOptionKeyList.Add(lcKey);
                        loOptionPartycodeList.Add(Convert.ToString(loPositionrow["PARTY_CODE"]));
                        loOptionDealtypecodeList.Add(Convert.ToInt32(loPositionrow["DEALTYPE_CODE"]));
                        loOptionBranchcodeList.Add(Convert.ToString(loPositionrow["PARTY_BRANCH"]));
                        loOptionScripcodeList.Add(Convert.ToString(loPositionrow["SCRIP_CODE"]));
                    }
                }
                //
                loOraclecommand.CommandType = CommandType.Text;
                // The transaction begins only now, after all reads and validations, so every write
                // below commits or rolls back as a unit.
                loOracletransaction = loVelmera.gcConn.BeginTransaction();
                loOraclecommand.Transaction = loOracletransaction;
                //
                if (lnBseAdjslnoValue.Count > 0)
                {
                    // The firm number is inlined into the SQL as a quoted literal. Doubling each
                    // single quote keeps the literal intact, and a null firm number becomes an
                    // empty string.
                    string lcFirmnumber = (loVelmera.gcFirmnumber ?? string.Empty).Replace("'", "''");
                    //
                    lcSql = "INSERT INTO LIHFOR_TEMP" +
                            "  (FIRM_NUMBER,TRADE_DATE" +
                            "  ,ADJ_MASTER_SLNO,WORK_SERIAL" +
                            "  ,PARTY_CODE,DEALTYPE_CODE,PARTY_BRANCH" +
                            "  ,SCRIP_CODE,EXCHANGE_CODE" +
                            "  ,NET_AMT,DRCR_FLAG,ROE,SETTL_RATE" +
                            "  ,SERIES_TRANS_SLNO,SETTL_CURRENCY,REMARK" +
                            "  ,PURCH_RATE,TRADE_CODE" +
                            "  ,ORIGINAL_TERMINAL_ID,ORIGINAL_PARTY_CODE,ORIGINAL_SLNO" +
                            "  )" +
                            "  VALUES" +
                            "  ('" + lcFirmnumber + "',TO_DATE('" + tdTransactiondate.ToString("yyyyMMdd") + "','YYYYMMDD')" +
                            "  ,:CN_ADJ_MASTER_SLNO,:CN_WORK_SERIAL" +
                            "  ,:CP_PARTY_CODE,:CN_DEALTYPE_CODE,:CP_PARTY_BRANCH" +
                            "  ,:CP_SCRIP_CODE,:CP_EXCHANGE_CODE" +
                            "  ,:CN_NET_AMT,:CP_DRCR_FLAG,:CN_ROE,:CN_ROE" +
                            "  ,:CN_SERIES_TRANS_SLNO,:CP_SETTL_CURRENCY,:CP_REMARK" +
                            "  ,:CN_PURCH_RATE,:CP_TRADE_CODE" +
                            "  ,:CP_ORIGINAL_TERMINAL_ID,:CP_ORIGINAL_PARTY_CODE,:CN_ORIGINAL_SLNO" +
                            "  )";
                    // TRADE_DATE is inlined through TO_DATE from yyyyMMdd text, so any time of day
                    // on tdTransactiondate is dropped.
                    loOraclecommand.CommandText = lcSql;
                    // Array binding: one execution inserts ArrayBindCount rows, taking element k
                    // of every bound array for row k. Every array assigned below must therefore
                    // hold exactly this many elements.
                    loOraclecommand.ArrayBindCount = Convert.ToInt32(lnBseAdjslnoValue.Count);
                    // Clearing first drops the previous statement's parameters, so the objects can
                    // be re-added in this statement's positional order.
                    loOraclecommand.Parameters.Clear();
                    // This array's length is the row count set just above.
                    loOraobjectmaster1.Value = lnBseAdjslnoValue.ToArray();
                    loOraobjectmaster2.Value = lnWorkSerial.ToArray();
                    loOraobjectmaster3.Value = lcPartyCodeValue.ToArray();
                    // Parameter 5 (dealtype) is assigned and added before 4 (branch) because that
                    // is the placeholder order in the text.
                    loOraobjectmaster5.Value = lnBseDealTypeCodeValue.ToArray();
                    loOraobjectmaster4.Value = lcPartyBranch.ToArray();
                    loOraobjectmaster6.Value = lcBseScripCode.ToArray();
                    loOraobjectmaster7.Value = lcBseExchangeCode.ToArray();
                    loOraobjectmaster8.Value = lnDiffAmount.ToArray();
                    loOraobjectmaster9.Value = lcDrcrFlag.ToArray();
                    loOraobjectmaster10.Value = lcSettlRate.ToArray();
                    // Both CN_ROE objects get the same array, so ROE and SETTL_RATE are always
                    // written equal.
                    loOraobjectmaster11.Value = lcSettlRate.ToArray();
                    loOraobjectmaster25.Value = lnTransSlno.ToArray();
                    loOraobjectmaster12.Value = lcSettlCurrency.ToArray();
                    loOraobjectmaster15.Value = lcRemark.ToArray();
                    loOraobjectmaster13.Value = lcSellDRate.ToArray();
                    loOraobjectmaster14.Value = lcTradeCode.ToArray();
                    loOraobjectmaster16.Value = lcOrigTerminal.ToArray();
                    loOraobjectmaster17.Value = lcOrigPartycode.ToArray();
                    loOraobjectmaster18.Value = lnOrigSlno.ToArray();
                    //
                    loOraclecommand.Parameters.Add(loOraobjectmaster1);
                    // The add order mirrors the VALUES list: ADJ_MASTER_SLNO, WORK_SERIAL,
                    // PARTY_CODE, DEALTYPE_CODE, PARTY_BRANCH, and so on. Reordering these lines
                    // would shift values into the wrong columns.
                    loOraclecommand.Parameters.Add(loOraobjectmaster2);
                    loOraclecommand.Parameters.Add(loOraobjectmaster3);
                    loOraclecommand.Parameters.Add(loOraobjectmaster5);
                    loOraclecommand.Parameters.Add(loOraobjectmaster4);
                    loOraclecommand.Parameters.Add(loOraobjectmaster6);
                    loOraclecommand.Parameters.Add(loOraobjectmaster7);
                    loOraclecommand.Parameters.Add(loOraobjectmaster8);
                    loOraclecommand.Parameters.Add(loOraobjectmaster9);
                    loOraclecommand.Parameters.Add(loOraobjectmaster10);
                    loOraclecommand.Parameters.Add(loOraobjectmaster11);
                    loOraclecommand.Parameters.Add(loOraobjectmaster25);
                    loOraclecommand.Parameters.Add(loOraobjectmaster12);
                    loOraclecommand.Parameters.Add(loOraobjectmaster15);
                    loOraclecommand.Parameters.Add(loOraobjectmaster13);
                    loOraclecommand.Parameters.Add(loOraobjectmaster14);
                    loOraclecommand.Parameters.Add(loOraobjectmaster16);
                    loOraclecommand.Parameters.Add(loOraobjectmaster17);
                    loOraclecommand.Parameters.Add(loOraobjectmaster18);
                    // Inserts every LIHFOR_TEMP entry in one round trip.
                    loOraclecommand.ExecuteNonQuery();
                    //
                    lcSql = "INSERT INTO SETT_PTY_ADJ_WORK" +
                            "(FIRM_NUMBER,ADJ_MASTER_SLNO" +
                            ",PARTY_CODE,DEALTYPE_CODE,PARTY_BRANCH" +
                            ",WORK_ADJ_MASTER_SLNO,PARENT_ADJ_MASTER_SLNO" +
                            ",TRADE_ZONE,SETT_ZONE" +
                            ",ADJ_SERIES_SLNO,EXPIRY_DAY" +
                            ",ORIGINAL_TERMINAL_ID,ORIGINAL_PARTY_CODE,ORIGINAL_SLNO" +
                            ")" +
                            "VALUES" +
                            "('" + lcFirmnumber + "',:CN_ADJ_MASTER_SLNO" +
                            ",:CP_PARTY_CODE,:CN_DEALTYPE_CODE,:CP_PARTY_BRANCH" +
                            ",:CP_WORK_ADJ_MASTER_SLNO,:CP_PARENT_ADJ_MASTER_SLNO" +
                            ",:CP_TRADE_ZONE,:CP_SETT_ZONE" +
                            ",:CP_ADJ_SERIES_SLNO,:CP_EXPIRY_DAY" +
                            ",:CP_ORIGINAL_TERMINAL_ID,:CP_ORIGINAL_PARTY_CODE,:CN_ORIGINAL_SLNO" +
                            ")";
                    // SETT_PTY_ADJ_WORK gets two entries per position row, from the _infile2 lists
                    // and their companions.
                    loOraclecommand.CommandText = lcSql;
                    // The row count comes from lnAdjmasterslno_infile2. The other arrays bound
                    // here grow in the same steps, so they match it.
                    loOraclecommand.ArrayBindCount = Convert.ToInt32(lnAdjmasterslno_infile2.Count);
                    loOraclecommand.Parameters.Clear();
                    loOraobjectmaster1.Value = lnAdjmasterslno_infile2.ToArray();
                    loOraobjectmaster3.Value = lcPartyCode_infile2.ToArray();
                    loOraobjectmaster5.Value = lnDealtypecode_infile2.ToArray();
                    loOraobjectmaster4.Value = lcPartyBranch_infile2.ToArray();
                    loOraobjectmaster19.Value = lcWorkAdjmasterslno.ToArray();
                    loOraobjectmaster20.Value = lcParentAdjmasterslno.ToArray();
                    loOraobjectmaster21.Value = lcTradeZone.ToArray();
                    // SETT_ZONE is bound to the trade-zone list, so it is written as "I" as well.
                    loOraobjectmaster22.Value = lcTradeZone.ToArray();
                    loOraobjectmaster23.Value = lcAdjSeriesSlno.ToArray();
                    loOraobjectmaster24.Value = lcExpiryDay.ToArray();
                    loOraobjectmaster16.Value = lcOrigTerminal_infile2.ToArray();
                    loOraobjectmaster17.Value = lcOrigPartycode_infile2.ToArray();
                    loOraobjectmaster18.Value = lnOrigSlno_infile2.ToArray();
                    //
                    loOraclecommand.Parameters.Add(loOraobjectmaster1);
                    loOraclecommand.Parameters.Add(loOraobjectmaster3);
                    loOraclecommand.Parameters.Add(loOraobjectmaster5);
                    loOraclecommand.Parameters.Add(loOraobjectmaster4);
                    loOraclecommand.Parameters.Add(loOraobjectmaster19);
                    loOraclecommand.Parameters.Add(loOraobjectmaster20);
                    loOraclecommand.Parameters.Add(loOraobjectmaster21);
                    loOraclecommand.Parameters.Add(loOraobjectmaster22);
                    loOraclecommand.Parameters.Add(loOraobjectmaster23);
                    loOraclecommand.Parameters.Add(loOraobjectmaster24);
                    loOraclecommand.Parameters.Add(loOraobjectmaster16);
                    loOraclecommand.Parameters.Add(loOraobjectmaster17);
                    loOraclecommand.Parameters.Add(loOraobjectmaster18);
                    loOraclecommand.ExecuteNonQuery();
                    //
                    if (lnAdjmasterslno_infile3.Count > 0)
                    {
                        // Skipped when no row took the match branch, so this insert never runs
                        // with empty arrays.
                        lcSql = "INSERT INTO SETT_PTY_ADJUSTMENT" +
                                "  (FIRM_NUMBER,TRADE_DATE" +
                                "  ,ADJ_MASTER_SLNO,WORK_SERIAL" +
                                "  ,PARTY_CODE,DEALTYPE_CODE,PARTY_BRANCH" +
                                "  ,SCRIP_CODE,EXCHANGE_CODE" +
                                "  ,NET_AMT,DRCR_FLAG,ROE,SETTL_RATE" +
                                "  ,SERIES_TRANS_SLNO,SETTL_CURRENCY,REMARK" +
                                "  ,PURCH_RATE,TRADE_CODE" +
                                "  ,ORIGINAL_TERMINAL_ID,ORIGINAL_PARTY_CODE,ORIGINAL_SLNO" +
                                "  )" +
                                "  VALUES" +
                                "  ('" + lcFirmnumber + "',TO_DATE('" + tdTransactiondate.ToString("yyyyMMdd") + "','YYYYMMDD')" +
                                "  ,:CN_ADJ_MASTER_SLNO,:CN_WORK_SERIAL" +
                                "  ,:CP_PARTY_CODE,:CN_DEALTYPE_CODE,:CP_PARTY_BRANCH" +
                                "  ,:CP_SCRIP_CODE,:CP_EXCHANGE_CODE" +
                                "  ,:CN_NET_AMT,:CP_DRCR_FLAG,:CN_ROE,:CN_ROE" +
                                "  ,:CN_SERIES_TRANS_SLNO,:CP_SETTL_CURRENCY,:CP_REMARK" +
                                "  ,:CN_PURCH_RATE,:CP_TRADE_CODE" +
                                "  ,:CP_ORIGINAL_TERMINAL_ID,:CP_ORIGINAL_PARTY_CODE,:CN_ORIGINAL_SLNO" +
                                "  )";
                        loOraclecommand.CommandText = lcSql;
                        // Values are reassigned from the _infile3 lists. Parameter 2 is bound
                        // here, but not in the SETT_PTY_ADJ_WORK insert, which has no WORK_SERIAL
                        // placeholder.
                        loOraclecommand.ArrayBindCount = Convert.ToInt32(lnAdjmasterslno_infile3.Count);
                        loOraclecommand.Parameters.Clear();
                        loOraobjectmaster1.Value = lnAdjmasterslno_infile3.ToArray();
                        loOraobjectmaster2.Value = lnWorkSerial_infile3.ToArray();
                        loOraobjectmaster3.Value = lcPartyCode_infile3.ToArray();
                        loOraobjectmaster5.Value = lnDealtypecode_infile3.ToArray();
                        loOraobjectmaster4.Value = lcPartyBranch_infile3.ToArray();
                        loOraobjectmaster6.Value = lcScripCode_infile3.ToArray();
                        loOraobjectmaster7.Value = lcExchangecode_infile3.ToArray();
                        loOraobjectmaster8.Value = lnDiffAmount_infile3.ToArray();
                        loOraobjectmaster9.Value = lcDrcrFlag_infile3.ToArray();
                        loOraobjectmaster10.Value = lnSettlRate_infile3.ToArray();
                        loOraobjectmaster11.Value = lnSettlRate_infile3.ToArray();
                        loOraobjectmaster12.Value = lcSettlCurrency_infile3.ToArray();
                        loOraobjectmaster15.Value = lcRemark_infile3.ToArray();
                        loOraobjectmaster13.Value = lnSellDRate_infile3.ToArray();
                        loOraobjectmaster14.Value = lcTradeCode_infile3.ToArray();
                        loOraobjectmaster25.Value = lnTransSlno_infile3.ToArray();
                        loOraobjectmaster16.Value = lcOrigTerminal_infile3.ToArray();
                        loOraobjectmaster17.Value = lcOrigPartycode_infile3.ToArray();
                        loOraobjectmaster18.Value = lnOrigSlno_infile3.ToArray();
                        //
                        loOraclecommand.Parameters.Add(loOraobjectmaster1);
                        loOraclecommand.Parameters.Add(loOraobjectmaster2);
                        loOraclecommand.Parameters.Add(loOraobjectmaster3);
                        loOraclecommand.Parameters.Add(loOraobjectmaster5);
                        loOraclecommand.Parameters.Add(loOraobjectmaster4);
                        loOraclecommand.Parameters.Add(loOraobjectmaster6);
                        loOraclecommand.Parameters.Add(loOraobjectmaster7);
                        loOraclecommand.Parameters.Add(loOraobjectmaster8);
                        loOraclecommand.Parameters.Add(loOraobjectmaster9);
                        loOraclecommand.Parameters.Add(loOraobjectmaster10);
                        loOraclecommand.Parameters.Add(loOraobjectmaster11);
                        loOraclecommand.Parameters.Add(loOraobjectmaster25);
                        loOraclecommand.Parameters.Add(loOraobjectmaster12);
                        loOraclecommand.Parameters.Add(loOraobjectmaster15);
                        loOraclecommand.Parameters.Add(loOraobjectmaster13);
                        loOraclecommand.Parameters.Add(loOraobjectmaster14);
                        loOraclecommand.Parameters.Add(loOraobjectmaster16);
                        loOraclecommand.Parameters.Add(loOraobjectmaster17);
                        loOraclecommand.Parameters.Add(loOraobjectmaster18);
                        loOraclecommand.ExecuteNonQuery();
                    }
                    //
                    if (loMarketExchangecodeList.Count > 0)
                    {
                        // Adds each exchange with the fixed MANAGE_TAG and this firm only when
                        // that triple is absent. There is no WHEN MATCHED clause, so existing rows
                        // stay as they are.
                        lcSql = "MERGE INTO SETT_ADJ_ACTUAL_MARKET T" +
                                " USING (SELECT :CP_EXCHANGE_CODE EXCHANGE_CODE" +
                                "        ,'" + lcFirmnumber + "' FIRM_NUMBER" +
                                "        ,'" + lcTobemanage + "' MANAGE_TAG FROM DUAL) S" +
                                " ON (T.EXCHANGE_CODE = S.EXCHANGE_CODE AND T.FIRM_NUMBER = S.FIRM_NUMBER AND T.MANAGE_TAG = S.MANAGE_TAG)" +
                                " WHEN NOT MATCHED THEN" +
                                " INSERT (EXCHANGE_CODE,FIRM_NUMBER,MANAGE_TAG)" +
                                " VALUES (S.EXCHANGE_CODE,S.FIRM_NUMBER,S.MANAGE_TAG)";
                        loOraclecommand.CommandText = lcSql;
                        // Only :CP_EXCHANGE_CODE is bound; the firm number and tag are literals,
                        // so one array drives all executions.
                        loOraclecommand.ArrayBindCount = loMarketExchangecodeList.Count();
                        loOraclecommand.Parameters.Clear();
                        loOraobjectmaster7.Value = loMarketExchangecodeList.ToArray();
                        loOraclecommand.Parameters.Add(loOraobjectmaster7);
                        loOraclecommand.ExecuteNonQuery();
                    }
                    //
                    if (loFutureExchangecodeList.Count > 0)
                    {
                        // The same insert-if-missing pattern, matched on exchange, scrip, firm and
                        // tag.
                        lcSql = "MERGE INTO SETT_ADJ_ACTUAL_FUTURE T" +
                                " USING (SELECT :CP_EXCHANGE_CODE EXCHANGE_CODE,:CP_SCRIP_CODE SCRIP_CODE" +
                                "        ,'" + lcFirmnumber + "' FIRM_NUMBER" +
                                "        ,'" + lcTobemanage + "' MANAGE_TAG FROM DUAL) S" +
                                " ON (T.EXCHANGE_CODE = S.EXCHANGE_CODE AND T.SCRIP_CODE = S.SCRIP_CODE AND T.FIRM_NUMBER = S.FIRM_NUMBER AND T.MANAGE_TAG = S.MANAGE_TAG)" +
                                " WHEN NOT MATCHED THEN" +
                                " INSERT (EXCHANGE_CODE,SCRIP_CODE,FIRM_NUMBER,MANAGE_TAG)" +
                                " VALUES (S.EXCHANGE_CODE,S.SCRIP_CODE,S.FIRM_NUMBER,S.MANAGE_TAG)";
                        loOraclecommand.CommandText = lcSql;
                        loOraclecommand.ArrayBindCount = loFutureExchangecodeList.Count();
                        loOraclecommand.Parameters.Clear();
                        loOraobjectmaster7.Value = loFutureExchangecodeList.ToArray();
                        loOraobjectmaster6.Value = loFutureScripcodeList.ToArray();
                        loOraclecommand.Parameters.Add(loOraobjectmaster7);
                        loOraclecommand.Parameters.Add(loOraobjectmaster6);
                        loOraclecommand.ExecuteNonQuery();
                    }
                    //
                    if (loActualPartycodeList.Count() > 0)
                    {
                        // DEALTYPE_CODE is inserted but is not part of the ON match. An existing
                        // row for the same party, branch, scrip and firm keeps its own dealtype,
                        // and no row is added.
                        lcSql = "MERGE INTO SETT_ADJ_ACTUAL_STOCK T" +
                                " USING (SELECT :CP_PARTY_CODE PARTY_CODE,:CP_PARTY_BRANCH PARTY_BRANCH" +
                                "        ,:CN_DEALTYPE_CODE DEALTYPE_CODE,:CP_SCRIP_CODE SCRIP_CODE" +
                                "        ,'" + lcFirmnumber + "' FIRM_NUMBER FROM DUAL) S" +
                                " ON (T.PARTY_CODE = S.PARTY_CODE AND T.PARTY_BRANCH = S.PARTY_BRANCH AND T.SCRIP_CODE = S.SCRIP_CODE AND T.FIRM_NUMBER = S.FIRM_NUMBER)" +
                                " WHEN NOT MATCHED THEN" +
                                " INSERT (PARTY_CODE,PARTY_BRANCH,DEALTYPE_CODE,SCRIP_CODE,FIRM_NUMBER)" +
                                " VALUES (S.PARTY_CODE,S.PARTY_BRANCH,S.DEALTYPE_CODE,S.SCRIP_CODE,S.FIRM_NUMBER)";
                        loOraclecommand.CommandText = lcSql;
                        loOraclecommand.ArrayBindCount = loActualPartycodeList.Count();
                        loOraclecommand.Parameters.Clear();
                        loOraobjectmaster3.Value = loActualPartycodeList.ToArray();
                        loOraobjectmaster5.Value = loActualDealtypecodeList.ToArray();
                        loOraobjectmaster4.Value = loActualBranchcodeList.ToArray();
                        loOraobjectmaster6.Value = loActualScripcodeList.ToArray();
                        loOraclecommand.Parameters.Add(loOraobjectmaster3);
                        loOraclecommand.Parameters.Add(loOraobjectmaster4);
                        loOraclecommand.Parameters.Add(loOraobjectmaster5);
                        loOraclecommand.Parameters.Add(loOraobjectmaster6);
                        loOraclecommand.ExecuteNonQuery();
                    }
                    //
                    if (loOptionPartycodeList.Count > 0)
                    {
                        // The same statement shape as the stock merge, aimed at
                        // SETT_ADJ_ACTUAL_OPTION.
                        lcSql = "MERGE INTO SETT_ADJ_ACTUAL_OPTION T" +
                                " USING (SELECT :CP_PARTY_CODE PARTY_CODE,:CP_PARTY_BRANCH PARTY_BRANCH" +
                                "        ,:CN_DEALTYPE_CODE DEALTYPE_CODE,:CP_SCRIP_CODE SCRIP_CODE" +
                                "        ,'" + lcFirmnumber + "' FIRM_NUMBER FROM DUAL) S" +
                                " ON (T.PARTY_CODE = S.PARTY_CODE AND T.PARTY_BRANCH = S.PARTY_BRANCH AND T.SCRIP_CODE = S.SCRIP_CODE AND T.FIRM_NUMBER = S.FIRM_NUMBER)" +
                                " WHEN NOT MATCHED THEN" +
                                " INSERT (PARTY_CODE,PARTY_BRANCH,DEALTYPE_CODE,SCRIP_CODE,FIRM_NUMBER)" +
                                " VALUES (S.PARTY_CODE,S.PARTY_BRANCH,S.DEALTYPE_CODE,S.SCRIP_CODE,S.FIRM_NUMBER)";
                        loOraclecommand.CommandText = lcSql;
                        // All four option lists grow together, so the scrip list's count equals
                        // the others.
                        loOraclecommand.ArrayBindCount = loOptionScripcodeList.Count();
                        loOraclecommand.Parameters.Clear();
                        loOraobjectmaster3.Value = loOptionPartycodeList.ToArray();
                        loOraobjectmaster5.Value = loOptionDealtypecodeList.ToArray();
                        loOraobjectmaster4.Value = loOptionBranchcodeList.ToArray();
                        loOraobjectmaster6.Value = loOptionScripcodeList.ToArray();
                        loOraclecommand.Parameters.Add(loOraobjectmaster3);
                        loOraclecommand.Parameters.Add(loOraobjectmaster4);
                        loOraclecommand.Parameters.Add(loOraobjectmaster5);
                        loOraclecommand.Parameters.Add(loOraobjectmaster6);
                        loOraclecommand.ExecuteNonQuery();
                    }
                    //
                    loOracletransaction.Commit();
                }
                //  'Close the Database Connection
                loVelmera.gcConn.Close();
                // When the position file has no rows, lnBseAdjslnoValue stays empty, no statement
                // runs and execution comes straight to this point.
                lcErrorMessage = "";
                // An empty string is the success value, so callers tell success from failure by
                // comparing against null.
                return lcErrorMessage;
            }
            catch (Exception loErr)
            {
                // Rolls back only when the failure came after BeginTransaction; earlier failures
                // have no writes to undo.
                if (loOracletransaction != null)
                {
                    loOracletransaction.Rollback();
                }
                string lcMainMethodName = string.Empty;
                // Extracts everything after the first ":line " marker in the stack trace, that is,
                // the line number and the rest of the trace. A trace without that marker leaves
                // the suffix empty.
                if (Regex.IsMatch(loErr.StackTrace, ":line "))
                {
                    // IsMatch already guarantees a match; this test additionally skips a marker at
                    // position 0.
                    if (Regex.Match(loErr.StackTrace, ":line ").Index > 0)
                    {
                        // +6 skips the six characters of ":line ".
                        lcMainMethodName = Convert.ToString(loErr.StackTrace.Substring(loErr.StackTrace.IndexOf(":line ", 0) + 6));
                    }
                }
                // The message combines the exception text, this method's name and the extracted
                // suffix; callers read it from gcErrormessage after the null return.
                loVelmera.gcErrormessage = "Error in Module - " + loErr.Message + Environment.NewLine + " Navigation Flow - " + MethodBase.GetCurrentMethod().Name + "  >> " + lcMainMethodName;
                // Logged together with the last assigned SQL text, which points to the statement
                // in progress.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loErr.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "", lcSql);
                //
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    // The failure path also leaves the connection closed, as the early returns do.
                    loVelmera.gcConn.Close();
                }
                // Null signals failure; the reason is in gcErrormessage.
                return null;
            }
        }
    }
}
