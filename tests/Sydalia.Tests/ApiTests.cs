/*
 * Runs the SYDALIA API end to end against a database seeded per test. Each test opens a session on
 * a script of INSERTs through TestSession.Open, calls one report method of TalroTo.SYDALIAApi, and
 * checks the rows, the computed amounts and the text left in gcErrormessage. The report methods
 * leave the session's connection closed, so a test reopens gcConn before each further call on the
 * same session. Refused requests and a failing firm lookup give null. A failing bill query gives
 * an empty table. Both leave their reason in gcErrormessage.
 */
using System;
using System.Data;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>The SYDALIA API: firm list, firm details and the reports each method calls.</summary>
    public class ApiTests
    {
        /// <summary>
        /// Shared fixture: firms 001 and 002 in the firm list, ADMIN as a user of firm 001 for
        /// 2024, and client C1 in both firms. C1's ledger debit of 01-Apr-2024 lies before the May
        /// window, so it can only reach the report through the opening balance. The INFY buy of
        /// 02-May-2023 lies outside the window but is older stock for the capital gain. Both
        /// closing rates are dated 31-May-2024, the market date the valuation tests pass.
        /// </summary>
        private const string mcRows = @"
INSERT INTO MSAJAG.PARAMETERFILE (FIRMNUMBER, FORTYPE, PARAMETER3, SHORTNAME, FORMNAME, FORMFOOTER) VALUES ('001', 'FIRM LIST', 'Y', 'FIRM ONE', 'Firm One', '2024');
INSERT INTO MSAJAG.PARAMETERFILE (FIRMNUMBER, FORTYPE, PARAMETER3, SHORTNAME, FORMNAME, FORMFOOTER) VALUES ('002', 'FIRM LIST', 'Y', 'FIRM TWO', 'Firm Two', '2023');
INSERT INTO DMISAJAG.USERSUSER (USERID, FIRMNUMBER, AUTHORISEDBY, FINANICALYEAR) VALUES ('ADMIN', '001', 'ROOT', '2024');
INSERT INTO MSAJAG.CLIENTMASTER (FIRMNUMBER, CLIENTCODE, CLIENTNAME, ECONFIRM, ACTIVE) VALUES ('001', 'C1', 'Anil', 'Y', 'Y');
INSERT INTO MSAJAG.CLIENTMASTER (FIRMNUMBER, CLIENTCODE, CLIENTNAME, ECONFIRM, ACTIVE) VALUES ('002', 'C1', 'Anil', 'Y', 'Y');
INSERT INTO MSAJAG.CLIENTLEDGER (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, VOUCHERDATE, VOUCHERNO, NARRATION, DEBIT, CREDIT) VALUES ('001', '2024', 'C1', 'NSE', '01-Apr-2024', 1, 'Bill', 1000, 0);
INSERT INTO MSAJAG.CLIENTLEDGER (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, VOUCHERDATE, VOUCHERNO, NARRATION, DEBIT, CREDIT) VALUES ('001', '2024', 'C1', 'NSE', '10-May-2024', 2, 'Receipt', 0, 400);
INSERT INTO MSAJAG.CLIENTLEDGER (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, VOUCHERDATE, VOUCHERNO, NARRATION, DEBIT, CREDIT) VALUES ('001', '2024', 'C1', 'BSE', '12-May-2024', 3, 'Bill', 250, 0);
INSERT INTO CASHFOTRANSACTION (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, BOOKTYPE, SETTNO, TRANDATE, CONTRACTNO, PRODUCT, SCRIPCODE, BUYSELL, QUANTITY, RATE, BROKERAGE) VALUES ('001', '2024', 'C1', 'NSE', 'RL', 101, '02-May-2023', 5, 'CASH', 'INFY', 'B', 10, 100, 1);
INSERT INTO CASHFOTRANSACTION (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, BOOKTYPE, SETTNO, TRANDATE, CONTRACTNO, PRODUCT, SCRIPCODE, BUYSELL, QUANTITY, RATE, BROKERAGE) VALUES ('001', '2024', 'C1', 'NSE', 'RL', 201, '02-May-2024', 6, 'CASH', 'INFY', 'B', 10, 140, 1);
INSERT INTO CASHFOTRANSACTION (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, BOOKTYPE, SETTNO, TRANDATE, CONTRACTNO, PRODUCT, SCRIPCODE, BUYSELL, QUANTITY, RATE, BROKERAGE) VALUES ('001', '2024', 'C1', 'NSE', 'RL', 202, '20-May-2024', 7, 'CASH', 'INFY', 'S', 5, 150, 1);
INSERT INTO CASHFOTRANSACTION (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, BOOKTYPE, SETTNO, TRANDATE, CONTRACTNO, PRODUCT, SCRIPCODE, BUYSELL, QUANTITY, RATE, BROKERAGE) VALUES ('001', '2024', 'C1', 'NFO', 'FO', 203, '21-May-2024', 8, 'FUT', 'NIFTY', 'B', 50, 22000, 20);
INSERT INTO CLOSINGRATE (EXCHANGE, SCRIPCODE, RATEDATE, CLOSERATE) VALUES ('NSE', 'INFY', '31-May-2024', 160);
INSERT INTO CLOSINGRATE (EXCHANGE, SCRIPCODE, RATEDATE, CLOSERATE) VALUES ('NFO', 'NIFTY', '31-May-2024', 22100);
INSERT INTO CLIENTBILL (FIRMNUMBER, CLIENTCODE, EXCHANGE, BOOKTYPE, SETTNO, BILLNO, BILLDATE, BILLAMOUNT, DRCR) VALUES ('001', 'C1', 'NSE', 'RL', 201, 11, '03-May-2024', 1401, 'D');
INSERT INTO CLIENTBILL (FIRMNUMBER, CLIENTCODE, EXCHANGE, BOOKTYPE, SETTNO, BILLNO, BILLDATE, BILLAMOUNT, DRCR) VALUES ('001', 'C1', 'BSE', 'RL', 202, 12, '21-May-2024', 749, 'C');
INSERT INTO MSAJAG.CONTRACTMASTER (FIRMNUMBER, VCHCLIENTCODE, VCHEXCHANGE, VCHBOOKTYPE, NSETT_NO, CONT_NO, DCONT_DATE, NPRODUCT_CODE, VCHPRODUCTDESC) VALUES ('001', 'C1', 'NSE', 'RL', 201, 6, '02-May-2024', 1, 'Cash');
INSERT INTO MSAJAG.CONTRACTMASTER (FIRMNUMBER, VCHCLIENTCODE, VCHEXCHANGE, VCHBOOKTYPE, NSETT_NO, CONT_NO, DCONT_DATE, NPRODUCT_CODE, VCHPRODUCTDESC) VALUES ('001', 'C1', 'NFO', 'FO', 203, 8, '21-May-2024', 2, 'Futures');
";
        /// <summary>
        /// The May 2024 window used by most tests; mdEnd also serves as the market date of the
        /// valuations and equals the date of the closing rates.
        /// </summary>
        private static readonly DateTime mdStart = new DateTime(2024, 5, 1), mdEnd = new DateTime(2024, 5, 31);

        [Fact]
        public void getFinancialstmt_gives_the_ledger_from_its_opening_balance_in_the_year_of_the_filtered_firm()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // The firm filter "001,002" names both firms; the two zeros before it leave the
            // e-confirmation and idle-account options off, as the idle-account test shows.
            DataSet loSet = new TalroTo.SYDALIAApi().getFinancialstmt(mdStart, mdEnd, 0, "C1", 1, 0, "", loSession, new AldeRia.branomex(), 0, 0, "001,002");
            DataTable loLedger = loSet.Tables["Ledger"];
            // The April voucher is folded into one opening-balance row that precedes the window's
            // vouchers in date order.
            Assert.Equal(new[] { "Opening balance", "Receipt", "Bill" }, TestSession.Column(loLedger, "NARRATION"));
            // Running balance: opening 1000 debit, minus the 400 receipt of 10-May gives 600, plus
            // the 250 BSE bill of 12-May gives 850.
            Assert.Equal(new[] { "1000", "600", "850" }, TestSession.Column(loLedger, "BALANCE"));
            Assert.StartsWith("OK", loSession.gcErrormessage);
            // The report closes the connection it used, which is why the next call is preceded by
            // reopening it.
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            loSession.gcConn.Open();
            // With 1 in the sixth argument and "BSE" as exchange only the 250 BSE bill of 12-May
            // remains; the NSE opening balance and receipt drop out.
            loLedger = new TalroTo.SYDALIAApi().getFinancialstmt(mdStart, mdEnd, 0, "C1", 1, 1, "BSE", loSession, new AldeRia.branomex(), 0, 0, "001").Tables["Ledger"];
            Assert.Equal(new[] { "Bill" }, TestSession.Column(loLedger, "NARRATION"));
        }

        [Fact]
        public void the_firm_details_take_the_filtered_firm_first_and_an_empty_filter_the_lowest_firm()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // All of C1's ledger rows belong to firm 001, so filtering on firm 002 alone yields an
            // empty ledger.
            DataSet loSet = new TalroTo.SYDALIAApi().getFinancialstmt(mdStart, mdEnd, 0, "C1", 1, 0, "", loSession, new AldeRia.branomex(), 0, 0, "002");
            Assert.Empty(loSet.Tables["Ledger"].Rows);
            loSession.gcConn.Open();
            // An empty firm filter falls to firm 001, the lower of the two firm numbers, giving
            // back the opening balance, receipt and bill.
            loSet = new TalroTo.SYDALIAApi().getFinancialstmt(mdStart, mdEnd, 0, "C1", 1, 0, "", loSession, new AldeRia.branomex(), 0, 0, "");
            Assert.Equal(3, loSet.Tables["Ledger"].Rows.Count);
        }

        [Fact]
        public void the_ledger_keeps_idle_accounts_only_when_asked_and_e_confirmation_clients_when_asked()
        {
            // C1's vouchers of the window are firm 002's and a voucher of another year: C1 is idle in firm 001's year
            const string lcIdle = "UPDATE MSAJAG.CLIENTMASTER SET ECONFIRM = 'N' WHERE CLIENTCODE = 'C1';" + @"
INSERT INTO MSAJAG.CLIENTLEDGER (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, VOUCHERDATE, VOUCHERNO, NARRATION, DEBIT, CREDIT) VALUES ('002', '2024', 'C1', 'NSE', '05-Jun-2024', 4, 'Bill', 50, 0);
INSERT INTO MSAJAG.CLIENTLEDGER (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, VOUCHERDATE, VOUCHERNO, NARRATION, DEBIT, CREDIT) VALUES ('001', '2023', 'C1', 'NSE', '06-Jun-2024', 5, 'Bill', 70, 0);";
            // The extra script marks C1 as not e-confirmed and adds two June vouchers, neither of
            // which belongs to firm 001's 2024 year.
            Velmera.branomex loSession = TestSession.Open(mcRows + lcIdle);
            DateTime ldStart = new DateTime(2024, 6, 1), ldEnd = new DateTime(2024, 6, 30);
            // Without the idle-account flag C1 has no qualifying June voucher and produces no rows
            // at all.
            Assert.Empty(new TalroTo.SYDALIAApi().getFinancialstmt(ldStart, ldEnd, 0, "C1", 1, 0, "", loSession, new AldeRia.branomex(), 0, 0, "001").Tables["Ledger"].Rows);
            loSession.gcConn.Open();
            // With the idle-account flag set C1 appears as a single row whose balance carries
            // forward April and May: 1000 − 400 + 250 = 850.
            DataTable loLedger = new TalroTo.SYDALIAApi().getFinancialstmt(ldStart, ldEnd, 0, "C1", 1, 0, "", loSession, new AldeRia.branomex(), 0, 1, "001").Tables["Ledger"];
            Assert.Equal(new[] { "850" }, TestSession.Column(loLedger, "BALANCE"));
            loSession.gcConn.Open();
            // Setting the e-confirmation flag as well drops C1 again, because the script set its
            // ECONFIRM to 'N'.
            Assert.Empty(new TalroTo.SYDALIAApi().getFinancialstmt(ldStart, ldEnd, 0, "C1", 1, 0, "", loSession, new AldeRia.branomex(), 1, 1, "001").Tables["Ledger"].Rows);
        }

        [Fact]
        public void getTransactionStmt_lists_the_clients_trades_of_the_window_in_the_exchange_asked_for()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // Empty exchange, book type and product take every trade of C1 in firm 001 inside the
            // window; contract 5 of 02-May-2023 falls outside it.
            DataTable loTable = new TalroTo.SYDALIAApi().getTransactionStmt(mdStart, mdEnd, "", "", "C1", "001", "", loSession, new AldeRia.branomex());
            Assert.Equal(new[] { "6", "7", "8" }, TestSession.Column(loTable, "CONTRACTNO"));
            // Buys add brokerage and sells deduct it: 10 × 140 + 1 = 1401, 5 × 150 − 1 = 749, 50 ×
            // 22000 + 20 = 1100020.
            Assert.Equal(new[] { "1401", "749", "1100020" }, TestSession.Column(loTable, "NETAMOUNT"));
            loSession.gcConn.Open();
            // Exchange NFO, book type FO and product FUT keep only the NIFTY future of contract 8.
            loTable = new TalroTo.SYDALIAApi().getTransactionStmt(mdStart, mdEnd, "NFO", "FO", "C1", "001", "FUT", loSession, new AldeRia.branomex());
            Assert.Equal(new[] { "8" }, TestSession.Column(loTable, "CONTRACTNO"));
        }

        [Fact]
        public void getCapitalgainstmt_values_each_sale_against_the_average_purchase_and_its_term()
        {
            // a purchase after the sale and another firm's purchase are not in the sale's buy rate
            Velmera.branomex loSession = TestSession.Open(mcRows + @"
INSERT INTO CASHFOTRANSACTION (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, BOOKTYPE, SETTNO, TRANDATE, CONTRACTNO, PRODUCT, SCRIPCODE, BUYSELL, QUANTITY, RATE, BROKERAGE) VALUES ('001', '2024', 'C1', 'NSE', 'RL', 204, '25-May-2024', 9, 'CASH', 'INFY', 'B', 20, 160, 1);
INSERT INTO CASHFOTRANSACTION (FIRMNUMBER, FINANCIALYEAR, CLIENTCODE, EXCHANGE, BOOKTYPE, SETTNO, TRANDATE, CONTRACTNO, PRODUCT, SCRIPCODE, BUYSELL, QUANTITY, RATE, BROKERAGE) VALUES ('002', '2024', 'C1', 'NSE', 'RL', 201, '02-May-2024', 1, 'CASH', 'INFY', 'B', 100, 50, 1);");
            // Buy rate: firm 001's purchases up to the 20-May sale are 10 at 100 and 10 at 140, so
            // 2400 / 20 = 120. Counting the later 25-May buy of 20 at 160, or firm 002's 100 at
            // 50, would move it away from 120.
            DataTable loTable = new TalroTo.SYDALIAApi().getCapitalgainstmt(mdStart, mdEnd, mdEnd, "", "", "C1", "001", "", loSession, new AldeRia.branomex());
            Assert.Single(loTable.Rows);
            Assert.Equal(120m, loTable.Rows[0]["BUYRATE"]);
            // Gain 5 × (150 − 120) = 150; brokerage takes no part in it.
            Assert.Equal(150m, loTable.Rows[0]["CAPITALGAIN"]);
            // The 02-May-2023 purchase lies more than a year before the 20-May-2024 sale.
            Assert.Equal("LONG TERM", loTable.Rows[0]["GAINTERM"]);
        }

        [Fact]
        public void getProfitandloss_values_each_trade_or_each_scrip_at_the_market_date()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // Mode 0 values each NSE trade of the window at the 31-May close of 160. The buy of 10
            // at 140 gives (160 − 140) × 10 = 200. The sale of 5 at 150 gives (150 − 160) × 5 =
            // −50. Brokerage is not deducted.
            DataTable loTable = new TalroTo.SYDALIAApi().getProfitandloss(mdStart, mdEnd, mdEnd, "NSE", "", "C1", "001", "", loSession, new AldeRia.branomex(), 0);
            Assert.Equal(new[] { "200", "-50" }, TestSession.Column(loTable, "PROFITLOSS"));
            loSession.gcConn.Open();
            // Mode 1 over all exchanges gives one row per scrip, NIFTY first. NIFTY: (22100 −
            // 22000) × 50 = 5000. INFY's 150 equals its two trade results, 200 and −50, added.
            loTable = new TalroTo.SYDALIAApi().getProfitandloss(mdStart, mdEnd, mdEnd, "", "", "C1", "001", "", loSession, new AldeRia.branomex(), 1);
            Assert.Equal(new[] { "NIFTY", "INFY" }, TestSession.Column(loTable, "SCRIPCODE"));
            Assert.Equal(new[] { "5000", "150" }, TestSession.Column(loTable, "PROFITLOSS"));
        }

        [Fact]
        public void getBillDetails_lists_the_clients_bills_of_the_window()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // Both of C1's bills fall in the window: 11 of 03-May on NSE and 12 of 21-May on BSE.
            DataTable loTable = new TalroTo.SYDALIAApi().getBillDetails(mdStart, mdEnd, "", "", "C1", "001", loSession, new AldeRia.branomex());
            Assert.Equal(new[] { "11", "12" }, TestSession.Column(loTable, "BILLNO"));
            loSession.gcConn.Open();
            // Exchange BSE with book type RL keeps bill 12 only.
            loTable = new TalroTo.SYDALIAApi().getBillDetails(mdStart, mdEnd, "BSE", "RL", "C1", "001", loSession, new AldeRia.branomex());
            Assert.Equal(new[] { "12" }, TestSession.Column(loTable, "BILLNO"));
        }

        [Fact]
        public void getContractDetails_returns_the_contracts_as_json()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // Only C1's NFO contract is serialised. The expected text fixes the property names,
            // their order, numeric settle, contract and product values, and the ISO form of the
            // contract date.
            string lcJson = new TalroTo.SYDALIAApi().getContractDetails(mdStart, mdEnd, "NFO", "C1", "001", loSession, new AldeRia.branomex());
            Assert.Equal("[{\"Clientcode\":\"C1\",\"Exchange\":\"NFO\",\"BookType\":\"FO\",\"Settle\":203,\"Contract\":8,\"ContDate\":\"2024-05-21T00:00:00\",\"Product\":2,\"ProdDescription\":\"Futures\"}]", lcJson);
        }

        /// <summary>
        /// Position fixture: C1 and C2 in the trading client master, one futures trade each in
        /// TRDBOOK, and one notional position of C1 in TRDNOTIONALINTEG, all dated early January
        /// 2024.
        /// </summary>
        private const string mcPositions = @"
INSERT INTO TRD_CLIENT_MASTER (FIRMNUMBER, CLICODE, CLIBB, BRANCHCODE, SUBBRANCHCODE, BOOKTYPE, PRODUCT) VALUES ('001', 'C1', 'C1BB', 'BR1', 'SB1', 'FO', 'FUT');
INSERT INTO TRD_CLIENT_MASTER (FIRMNUMBER, CLICODE, CLIBB, BRANCHCODE, SUBBRANCHCODE, BOOKTYPE, PRODUCT) VALUES ('001', 'C2', 'C2BB', 'BR1', 'SB1', 'FO', 'FUT');
INSERT INTO TRDBOOK (TRANSACTIONNUMBER, FIRMNUMBER, CLICODE, CLIBB, EXCHANGE, SEGMENT, CONTRACT, TMARK, NORMAL, COMPETITIVE, SAUDA_DATE, BARGAIN, BARIND, BRANCHCODE, SETTNO, SETTYPE, BOOKTYPE, SCRIP_CD, SERIES, ORDER_NO, DP_TYPE, DPAM_ID, SETT_NO, SETT_TYPE, PRO_CLI, TRADEFOR, MARKETRATE, CONTRACTNUMBER, CONTRACTSTATUS, VALUETYPE, ISIN, PRODUCTCODE, INSTRUMENTNAME, CONTRACTVALUE, ORDERQTY, SETTLEMENTVALUE, CANCELLED, INTERNAL)
 VALUES (1, '001', 'C1', 'C1BB', 'NSE', 'FO', 'NIFTY', 'T', 'N', 'C', '03/01/2024', '03-Jan-2024', 'B', 'BR1', 5, 'F', 'FO', 'NIFTY', 'FUT', 'O1', 'D', 'X', 5, 'F', 'PC', 'C', 100.5, 'CN1', 'A', 'V', 'INE1', 'FUT', 'FUTIDX', 1005.456, 10, 1005, '0', '0');
INSERT INTO TRDBOOK (TRANSACTIONNUMBER, FIRMNUMBER, CLICODE, CLIBB, EXCHANGE, SEGMENT, CONTRACT, TMARK, NORMAL, COMPETITIVE, SAUDA_DATE, BARGAIN, BARIND, BRANCHCODE, SETTNO, SETTYPE, BOOKTYPE, SCRIP_CD, SERIES, ORDER_NO, DP_TYPE, DPAM_ID, SETT_NO, SETT_TYPE, PRO_CLI, TRADEFOR, MARKETRATE, CONTRACTNUMBER, CONTRACTSTATUS, VALUETYPE, ISIN, PRODUCTCODE, INSTRUMENTNAME, CONTRACTVALUE, ORDERQTY, SETTLEMENTVALUE, CANCELLED, INTERNAL)
 VALUES (3, '001', 'C2', 'C2BB', 'NSE', 'FO', 'SENSEX', 'T', 'N', 'C', '04/01/2024', '04-Jan-2024', 'B', 'BR1', 6, 'F', 'FO', 'SENSEX', 'FUT', 'O3', 'D', 'X', 6, 'F', 'PC', 'C', 10, 'CN3', 'A', 'V', 'INE2', 'FUT', 'FUTIDX', 300, 3, 300, '0', '0');
INSERT INTO TRDNOTIONALINTEG (FIRMNUMBER, BPFIRMNUMBER, POABB, EXCHANGE, SEGMENT, TMARK, MIGRATION, BARGAINDATE, BARIND, BPBRANCHCODE, SUBBRANCHCODE, SETTNO, SETT_NO, SETT_TYPE, PF, BOOKTYPE, POPARTY, INST_CODE, BRRETCD, TRCLCODE, CONTRACTNUMBER, ST_PRODUCT, QUANTITY, BUSINESS, CANCELLED, INTERNAL)
 VALUES ('001', '001', 'C1', 'NSE', 'FO', 'T', 'M', '04-Jan-2024', 'N', 'BR1', 'SB1', 5, 5, 'F', 'P', 'FO', 'NIFTY', 'I1', 'D', 'TC', 'CN9', 'FUT', 7.6, 70.4, '0', '0');
";

        [Fact]
        public void getGlobalDeriExp_gives_the_clients_futures_and_notional_positions()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows + mcPositions);
            // Two rows come back, matching C1's one trade and one notional position; C2's SENSEX
            // trade does not appear.
            DataTable loTable = new TalroTo.SYDALIAApi().getGlobalDeriExp(new DateTime(2024, 1, 1), new DateTime(2024, 1, 5), new DateTime(2024, 1, 5), "NSE", "", "C1", "001", "", loSession, new AldeRia.branomex());
            Assert.Equal(new[] { "0", "1" }, TestSession.Column(loTable, "TRANSACTIONNUMBER"));
            Assert.StartsWith("Grid Populated Successfully", loSession.gcErrormessage);
        }

        /// <summary>
        /// Demat fixture for C1: the e-confirmation X1 with its inward NSE exchange record, and the
        /// fund transfer F1 from MST_TRANSACTION_MASTER with an outward record of zero quantity.
        /// </summary>
        private const string mcDemat = @"
INSERT INTO ali_data.SUB_ACCOUNT_TABLE (SUB_ACCOUNT_IN, SUB_ACCOUNT_SH_NAME, SUB_ACCOUNT_NAME, AC_OPEN_DATE, AC_STATUS, TIME_STAMP, INCOME_TAX_PAN, FRM_SUB_ACCOUNT_IN, TO_SUB_ACCOUNT_IN, ETL_CURRENT_FLAG) VALUES ('C1', 'ASHA K', 'Asha Kumar', '10-Jan-2024', 'A', '10-Jan-2024', 'ABCDE1234F', 'C1', 'C1', 1);
INSERT INTO ali_data.SUB_BRK (SUB_ACCOUNT_IN, SUB_BROKER, AC_OPEN_DATE, ETL_CURRENT_FLAG) VALUES ('C1', 'OB1', '10-Jan-2024', 1);
INSERT INTO ali_data.SUB_ACCOUNT_DETAILS (SUB_ACCOUNT_IN, COMPANY_CODE, TRADING_ACCOUNT, DPID_CODE, CLIENT_ID, RES_FAX1, ETL_CURRENT_FLAG) VALUES ('C1', 'NSE', 'T1', 'IN300', '1001', 'F1', 1);
INSERT INTO ali_data.common_company (COMPANY_CODE, COMPANY_SHORT_NAME, COMPANY_NAME) VALUES ('NSE', 'NSE', 'National Stock Exchange');
INSERT INTO ali_data.PROVIDER_ACCOUNT (PROVIDER_CODE, ACCOUNT_IN, COMPANY_CODE, RES_PHONE1, RES_CITY, RES_STATE, RES_PIN, ETL_CURRENT_FLAG) VALUES ('OB1', 'C1', 'NSE', '484', 'KOCHI', 'KERALA', '682001', '1');
INSERT INTO ali_data.capital_gain_total_sub_prof (SUB_ACCOUNT_IN, TOTAL_LT_DIV_PAID, TOTAL_TDS_PAID) VALUES ('C1', 100, 10);
INSERT INTO ali_data.MST_PERMISSIBLE_TRAN_TYPE (ACCOUNT_IN, PERMITTED_TRAN_TYPE, TRAN_ACCOUNT_TYPE, TRAN_DATE, TRAN_NUMBER, TRAN_QUANTITY, TRAN_PRICE, TRAN_CHARGE, TRAN_TYPE, ALT_ID, TRAN_SETTM_NO) VALUES ('C1', '01', '105', '12-Jan-2024', 'X1', 10, 25, 2, 'TIG', 'C1', 'S1');
INSERT INTO ali_data.MST_TRANSACTION_MASTER (FIRM_NUMBER, ACCOUNT_IN, TRAN_DATE, TRAN_NUMBER, TRAN_TYPE, ALT_ID, DEL_TRN_TRANSACTION_FLAG) VALUES ('001', 'C1', '13-Jan-2024', 'F1', 'TNF', 'C2', '1');
INSERT INTO ali_data.EXCHANGE_ASP_DATA (ASP_BO_TRANSFER_ID, CLIENT_ACN_NO, TRADING_ACN_NO, EXECUTION_DATE, DP_QUANTITY, DP_ID, EXCHANGE, INOUT_FLAG, CONFIRMATION_FLAG, SETTM_NO) VALUES ('X1', '1001', 'T1', '12-Jan-2024', 10, 'IN300', 'NSE', 'I', 'B', 'S1');
INSERT INTO ali_data.EXCHANGE_ASP_DATA (ASP_BO_TRANSFER_ID, CLIENT_ACN_NO, TRADING_ACN_NO, EXECUTION_DATE, DP_QUANTITY, DP_ID, EXCHANGE, INOUT_FLAG, CONFIRMATION_FLAG, EMAIL_STATUS) VALUES ('F1', '1001', 'T1', '13-Jan-2024', 0, 'IN300', 'NSE', 'O', 'D', NULL);
INSERT INTO ali_data.xml_deliver_rev_master (EH_SUB_ACCOUNT_IN, EH_NOTICE_CLIENTS, DEL_REV_TRAN_TYPE, ETL_CURRENT_FLAG) VALUES ('C1', 'Notice sent', 'XCP', 1);
";

        [Fact]
        public void getClientDemat_gives_the_clients_demat_transactions_in_the_exchange_asked_for()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows + mcDemat);
            // Both X1 and F1 are dated in January; the message reports how many rows were
            // returned.
            DataTable loTable = new TalroTo.SYDALIAApi().getClientDemat(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), "", "C1", "001", loSession, new AldeRia.branomex());
            Assert.Equal(new[] { "X1", "F1" }, TestSession.Column(loTable, "TRAN_NUMBER"));
            Assert.Equal("Row count: 2", loSession.gcErrormessage);
            loSession.gcConn.Open();
            // Under exchange BSE the NSE e-confirmation X1 drops out while the fund transfer F1 is
            // still listed.
            loTable = new TalroTo.SYDALIAApi().getClientDemat(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), "BSE", "C1", "001", loSession, new AldeRia.branomex());
            Assert.Equal(new[] { "F1" }, TestSession.Column(loTable, "TRAN_NUMBER"));
        }

        [Fact]
        public void the_api_refuses_a_closed_connection_a_user_without_firm_list_and_an_unknown_client()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // With the connection closed beforehand the method returns null and copies the
            // connection error text held by AldeRia.branomex.
            loSession.gcConn.Close();
            Assert.Null(new TalroTo.SYDALIAApi().getBillDetails(mdStart, mdEnd, "", "", "C1", "001", loSession, new AldeRia.branomex()));
            Assert.Equal(new AldeRia.branomex().gcDbConnectionerr, loSession.gcErrormessage);
            loSession.gcConn.Open();
            // C9 has no client master row, so the call stops with null and a message naming the
            // client.
            Assert.Null(new TalroTo.SYDALIAApi().getTransactionStmt(mdStart, mdEnd, "", "", "C9", "001", "", loSession, new AldeRia.branomex()));
            Assert.Equal("Problem in fetching detail for C9", loSession.gcErrormessage);
            loSession.gcConn.Open();
            // GUEST has no DMISAJAG.USERSUSER row, so the firm list cannot be fetched; the
            // connection is still left closed.
            loSession.gcUserid = "GUEST";
            Assert.Null(new TalroTo.SYDALIAApi().getCapitalgainstmt(mdStart, mdEnd, mdEnd, "", "", "C1", "001", "", loSession, new AldeRia.branomex()));
            Assert.StartsWith("Problem in fetching firmlist", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        [Fact]
        public void a_failing_report_gives_an_empty_result_and_its_error()
        {
            // Dropping CLIENTBILL leaves the firm and client data intact but makes the bill query
            // fail. The result is an empty table rather than null, with a message that ends with
            // the method tag and a positive position.
            Velmera.branomex loSession = TestSession.Open(mcRows + "DROP TABLE CLIENTBILL;");
            DataTable loTable = new TalroTo.SYDALIAApi().getBillDetails(mdStart, mdEnd, "", "", "C1", "001", loSession, new AldeRia.branomex());
            Assert.Empty(loTable.Rows);
            Assert.StartsWith("Error occurred : ", loSession.gcErrormessage);
            Assert.Matches(@" @getBilldata @ [1-9][0-9]*$", loSession.gcErrormessage);
            // A script that only drops the user table fails already in the firm lookup. This gives
            // null and a message naming Getfirmlist with a stack location in TalroToApi.cs; the
            // pattern accepts both Unix and Windows paths.
            loSession = TestSession.Open("DROP TABLE DMISAJAG.USERSUSER;");
            Assert.Null(new TalroTo.SYDALIAApi().getBillDetails(mdStart, mdEnd, "", "", "C1", "001", loSession, new AldeRia.branomex()));
            Assert.StartsWith("<<error>>", loSession.gcErrormessage);
            Assert.Matches(@"Method Name :Getfirmlist<<<detail>>>(/|[A-Za-z]:\\)\S*TalroToApi.cs:line [0-9]+", loSession.gcErrormessage);
        }
    }
}
