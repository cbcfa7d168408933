/*
 * Runs the bill-detail and demat-confirmation report queries against small seeded databases and
 * checks their rows, their status text and how they fail. Each test opens a session with
 * TestSession.Open and one of the insert scripts below. It then calls a query through a helper
 * that fixes most arguments and compares columns read with TestSession.Column. Queries report both
 * success and failure through the session's gcErrormessage; on failure they return null and leave
 * gcConn closed. Later steps change session fields such as gcBranchid, gnSubho or gaSubbranchho on
 * the same session, so the branch filters run against the same data.
 */
using System;
using System.Data;
using System.Linq;
using Sydalia.Run;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>
    /// The dematconf and Billdetaildigfilter tests call gcConn.Open before each further query on
    /// the same session, while the getClientlisttable tests repeat calls without it; keep that
    /// pattern when adding calls.
    /// </summary>
    public class DematAndBillDetailsTests
    {
        /// <summary>
        /// Three rows: the first is under code 001 and not suspended, the second shares code 001
        /// but has CURR_SSPND 1, and the third is under code 002. Only the first carries a start
        /// date.
        /// </summary>
        private const string mcCurrencies = @"
INSERT INTO CURRENCY (CURR_CODE_PK, CURR_EXRNCIES, CURR_LOCCURR, CURR_SSPND, CURR_STRTDATE) VALUES ('001', 'USD', 'INR', 0, '01-Jan-2024');
INSERT INTO CURRENCY (CURR_CODE_PK, CURR_EXRNCIES, CURR_LOCCURR, CURR_SSPND) VALUES ('001', 'EUR', 'INR', 1);
INSERT INTO CURRENCY (CURR_CODE_PK, CURR_EXRNCIES, CURR_LOCCURR, CURR_SSPND) VALUES ('002', 'GBP', 'INR', 0);
";

        [Fact]
        public void getExchangemaster_lists_the_active_currencies_of_the_firms_code_and_reports_a_failure()
        {
            Velmera.branomex loSession = TestSession.Open(mcCurrencies);
            // Firm 1 is expected to select code 001; the suspended EUR row and the GBP row of code
            // 002 drop out, leaving USD alone.
            DataTable loTable = new Billdetails.clientbill().getExchangemaster(1, "", loSession);
            Assert.Equal(new[] { "USD" }, TestSession.Column(loTable, "CURR_EXRNCIES"));
            // The start date comes back as a DateTime value, not text, so the column keeps its
            // database date type.
            Assert.Equal(new DateTime(2024, 1, 1), loTable.Rows[0]["CURR_STRTDATE"]);
            // A successful call also writes to gcErrormessage, here the row count in this exact
            // wording.
            Assert.Equal("Rows : 1", loSession.gcErrormessage);

            // Dropping the table makes the query fail with Oracle's ORA-00942, which drives the
            // error branch.
            Start.RunScript(loSession.gcConn, "DROP TABLE CURRENCY;");
            // On failure the method returns null instead of throwing.
            Assert.Null(new Billdetails.clientbill().getExchangemaster(1, "", loSession));
            // The message must name the method between @ signs and end with a positive number.
            Assert.Matches(@"^Error occurred : ORA-00942: .*\r?\n @getExchangemaster @ [1-9]\d*$", loSession.gcErrormessage);
            // The failure path closes gcConn, so any later call on this session would need it
            // reopened.
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // The error log is expected to hold the failing SQL text itself, checked by its FROM
            // CURRENCY clause.
            Assert.Contains("FROM CURRENCY", TestSession.ErrorLog(loSession));
        }

        /// <summary>
        /// Client B1 holds INE1 through broker BR1, whose bank id K1 links it to the scrip. Its
        /// demat rows show 50 on the window's first day, then 100 with 5 pending two days later,
        /// then 999 after the window ends. One pledge of 30 shares gives B1 a PLEDGE row and B2 a
        /// PLEDGEE row. The four rate rows differ by series and date, so the price choice can be
        /// traced.
        /// </summary>
        private const string mcHoldings = @"
INSERT INTO tam (firm_number, beneficiary_code, sh_name, subho_code) VALUES ('001', 'B1', 'ASHA', 'S1');
INSERT INTO tam (firm_number, beneficiary_code, sh_name, subho_code) VALUES ('001', 'B2', 'BINU', 'S2');
INSERT INTO scrip (firm_number, isin_code, scrip_name, category, scrip_bankid) VALUES ('001', 'INE1', 'ACME LTD', 'equity', 'K1');
INSERT INTO brmaster (brcode, scrip_bankid) VALUES ('BR1', 'K1');
INSERT INTO dmat_angnabarddetail (firm_number, beneficiary_code, dpm_id, isin_code, scrip_broker_id, holding_date, benef_current_balance, pending_bal) VALUES ('001', 'B1', 'D1', 'INE1', 'BR1', '01-Jan-2024', 50, 0);
INSERT INTO dmat_angnabarddetail (firm_number, beneficiary_code, dpm_id, isin_code, scrip_broker_id, holding_date, benef_current_balance, pending_bal) VALUES ('001', 'B1', 'D1', 'INE1', 'BR1', '03-Jan-2024', 100, 5);
INSERT INTO dmat_angnabarddetail (firm_number, beneficiary_code, dpm_id, isin_code, scrip_broker_id, holding_date, benef_current_balance, pending_bal) VALUES ('001', 'B1', 'D1', 'INE1', 'BR1', '09-Jan-2024', 999, 0);
INSERT INTO dmat_angnabarddetail_pledge (firm_number, pledge_dpm_id, beneficiary_code, dpm_id, isin_code, scrip_broker_id, holding_date, qty, scrip_status) VALUES ('001', 'B1', 'B2', 'D1', 'INE1', 'BR1', '02-Jan-2024', 30, 'PLEDGED');
INSERT INTO marketrate (isin_code, series, eff_date, ltp, closeprc) VALUES ('INE1', 'EQ', '02-Jan-2024', 11, 10);
INSERT INTO marketrate (isin_code, series, eff_date, ltp, closeprc) VALUES ('INE1', 'BE', '02-Jan-2024', 12, 9);
INSERT INTO marketrate (isin_code, series, eff_date, ltp, closeprc) VALUES ('INE1', 'EQ', '01-Jan-2024', 50, 50);
INSERT INTO marketrate (isin_code, series, eff_date, ltp, closeprc) VALUES ('INE1', 'EQ', '08-Jan-2024', 70, 70);
INSERT INTO charges_slab (firm_number, beneficiary_code, isin_code, eff_date, charges_applied_upto, charges_per_qty) VALUES ('001', 'B1', 'INE1', '01-Jan-2024', '31-Dec-2024', 0.5);
INSERT INTO dpaccounts (firm_number, cd_bna, dpm_id, beneficiary_type) VALUES ('001', 'B1', 'D1', 'IND');
INSERT INTO client (firm_number, beneficiary_code, client_name, address, phone, mobile, pan) VALUES ('001', 'B1', 'Asha K', ' Kochi ', 4842, 98470, 'ABCDE1234F');
";

        /// <summary>
        /// Fixes a five-day window whose last day is also the market date and a scrip name range
        /// from A to tcEndname. The final argument is 1 only in browse mode, so one flag switches
        /// both browse arguments together.
        /// </summary>
        private static DataTable Holdings(Velmera.branomex toSession, string tcClients, int tnAngle, int tnLtp, bool tlBrowse, string tcEndname = "Z") =>
            new dematconfirmation.dematconf().dematpluspledgeholding(toSession, new DateTime(2024, 1, 1), new DateTime(2024, 1, 5), tcClients, tnAngle,
                "A", tcEndname, "", "", tnLtp, new DateTime(2024, 1, 5), tlBrowse, tlBrowse ? 1 : 0);

        [Fact]
        public void dematpluspledgeholding_lists_demat_pledged_and_pending_holdings_at_the_last_close_on_or_before_the_market_date()
        {
            Velmera.branomex loSession = TestSession.Open(mcHoldings);
            // Angle 1, closing price (tnLtp 0), no client list and the full A to Z name range.
            DataTable loTable = Holdings(loSession, "", 1, 0, false);
            // The 999 row lies after the window and is ignored. DEMAT takes 100 and PENDING its 5
            // from the last row on or before the window end; the earlier 50 is not added.
            Assert.Equal(new[] { "PENDING", "PLEDGE", "DEMAT", "PLEDGEE" }, TestSession.Column(loTable, "HOLDING_TYPE"));
            Assert.Equal(new[] { "5", "0", "100", "0" }, TestSession.Column(loTable, "QTY"));
            // With tnLtp 0 the price is the EQ close on the latest rate date on or before the
            // market date: 10 wins over the BE close of 9 on that day, the older 50 and the later
            // 70. PENDING shows 0.
            Assert.Equal(new[] { "0", "10", "10", "10" }, TestSession.Column(loTable, "LTP"));
            // Pledged value is the pledged quantity times the price, 30 × 10 = 300, on both sides
            // of the pledge. Demat and pending rows carry 0.
            Assert.Equal(new[] { "0", "300", "0", "300" }, TestSession.Column(loTable, "PLEDGED_VALUE"));
            // Dates come back as day-first text with slashes: the pledge's date as
            // LAST_PLEDGE_DATE and the market date as REPORT_DATE.
            Assert.Equal("02/01/2024", loTable.Rows[2]["LAST_PLEDGE_DATE"]);
            Assert.Equal("05/01/2024", loTable.Rows[2]["REPORT_DATE"]);
            // The count message must match this exact text.
            Assert.Equal("Total recors 4", loSession.gcErrormessage);
        }

        [Fact]
        public void dematpluspledgeholding_browse_mode_takes_the_latest_ltp_the_category_and_the_client_details()
        {
            Velmera.branomex loSession = TestSession.Open(mcHoldings);
            // Browse mode with tnLtp 1, angle 0 and only client B1 in the list.
            DataTable loTable = Holdings(loSession, "B1", 0, 1, true);
            // B2 is outside the client list, so no PLEDGEE row appears.
            Assert.Equal(new[] { "PENDING", "PLEDGE", "DEMAT" }, TestSession.Column(loTable, "HOLDING_TYPE"));
            // tnLtp 1 takes the latest rate even though it is dated after the market date, giving
            // 70 instead of 10.
            Assert.Equal(new[] { "0", "70", "70" }, TestSession.Column(loTable, "LTP"));
            // Browse mode adds the category, address and client columns. 'equity' is expected back
            // capitalised and cut to five characters, and the padded address trimmed.
            Assert.Equal("Equit", loTable.Rows[2]["CATEGORY"]);
            Assert.Equal("Kochi", loTable.Rows[2]["ADDRESS"]);
            // Pledge rows carry the scrip status of their pledge row.
            Assert.Equal("PLEDGED", loTable.Rows[1]["SCRIP_STATUS"]);
            loSession.gcConn.Open();
            // Adds the reverse pledge, 20 shares with B1 as beneficiary, so B1 now also appears on
            // the pledgee side.
            Start.RunScript(loSession.gcConn, "INSERT INTO dmat_angnabarddetail_pledge (firm_number, pledge_dpm_id, beneficiary_code, dpm_id, isin_code, scrip_broker_id, holding_date, qty, scrip_status) VALUES ('001', 'B2', 'B1', 'D1', 'INE1', 'BR1', '02-Jan-2024', 20, 'PLEDGED');");
            // Name range A to B: B2's short name sorts after 'B' and drops out, so every row
            // returned, the new PLEDGEE row included, belongs to B1.
            loTable = Holdings(loSession, "", 0, 0, false, "B");
            Assert.Equal(new[] { "PENDING", "PLEDGEE", "PLEDGE", "DEMAT" }, TestSession.Column(loTable, "HOLDING_TYPE"));
            Assert.Equal(new[] { "ASHA", "ASHA", "ASHA", "ASHA" }, TestSession.Column(loTable, "CLIENT_NAME"));
        }

        [Fact]
        public void dematpluspledgeholding_scopes_a_branch_login_to_its_branches_and_sub_brokers()
        {
            Velmera.branomex loSession = TestSession.Open(mcHoldings);
            // A branch login whose branch code BR2 matches nothing, since every holding sits under
            // broker BR1, so no rows may come back.
            loSession.gcBranchid = "AB2";
            loSession.gcBranchcode = "BR2";
            Assert.Empty(Holdings(loSession, "", 1, 0, false).Rows);

            loSession.gcConn.Open();
            // With gnSubho 1 the sub-branch list holds BR1. With gnFamilyfilter 1 the subho list
            // must hold B1's code S1. Both lists end with an empty entry.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR9", "BR1", "" };
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "S1", "" };
            // All four rows return, the same as with no branch login.
            Assert.Equal(new[] { "PENDING", "PLEDGE", "DEMAT", "PLEDGEE" }, TestSession.Column(Holdings(loSession, "", 1, 0, false), "HOLDING_TYPE"));
        }

        [Fact]
        public void dematpluspledgeholding_reports_the_failing_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcHoldings);
            // Dropping charges_slab makes the holdings query fail, so that table is read even with
            // browse mode off.
            Start.RunScript(loSession.gcConn, "DROP TABLE charges_slab;");
            Assert.Null(Holdings(loSession, "", 1, 0, false));
            // This method's error text names the function and a fixed line number. Moving the
            // failing statement changes the expected string.
            Assert.Matches(@"^Error Message: ORA-00942: .*\r?\nFunction: dematpluspledgeholding Line No\.: 545$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        /// <summary>
        /// Two sub-accounts, C1 and C2, opened inside the report window, with sub-brokers OB1 and
        /// OB2, trading accounts T1 and T2 and client ids 1001 and 1002. C1 has e-confirmation X1
        /// of 10 at 25, and C2 has X2 of 5 at 10. The transaction master adds fund transfer F1 on
        /// C1 with ALT_ID C2. The exchange rows give X1, X2 and F1 the confirmation flags B, E and
        /// D.
        /// </summary>
        private const string mcTransfers = @"
INSERT INTO ali_data.SUB_ACCOUNT_TABLE (SUB_ACCOUNT_IN, SUB_ACCOUNT_SH_NAME, SUB_ACCOUNT_NAME, AC_OPEN_DATE, AC_STATUS, TIME_STAMP, INCOME_TAX_PAN, FRM_SUB_ACCOUNT_IN, TO_SUB_ACCOUNT_IN, ETL_CURRENT_FLAG) VALUES ('C1', 'ASHA K', 'Asha Kumar', '10-Jan-2024', 'A', '10-Jan-2024', 'ABCDE1234F', 'C1', 'C1', 1);
INSERT INTO ali_data.SUB_ACCOUNT_TABLE (SUB_ACCOUNT_IN, SUB_ACCOUNT_SH_NAME, SUB_ACCOUNT_NAME, AC_OPEN_DATE, AC_STATUS, TIME_STAMP, FRM_SUB_ACCOUNT_IN, TO_SUB_ACCOUNT_IN, ETL_CURRENT_FLAG) VALUES ('C2', 'BINU', 'Binu', '10-Jan-2024', 'A', '10-Jan-2024', 'C2', 'C2', 1);
INSERT INTO ali_data.SUB_BRK (SUB_ACCOUNT_IN, SUB_BROKER, AC_OPEN_DATE, ETL_CURRENT_FLAG) VALUES ('C1', 'OB1', '10-Jan-2024', 1);
INSERT INTO ali_data.SUB_BRK (SUB_ACCOUNT_IN, SUB_BROKER, AC_OPEN_DATE, ETL_CURRENT_FLAG) VALUES ('C2', 'OB2', '10-Jan-2024', 1);
INSERT INTO ali_data.SUB_ACCOUNT_DETAILS (SUB_ACCOUNT_IN, COMPANY_CODE, TRADING_ACCOUNT, DPID_CODE, CLIENT_ID, RES_FAX1, ETL_CURRENT_FLAG) VALUES ('C1', 'NSE', 'T1', 'IN300', '1001', 'F1', 1);
INSERT INTO ali_data.SUB_ACCOUNT_DETAILS (SUB_ACCOUNT_IN, COMPANY_CODE, TRADING_ACCOUNT, DPID_CODE, CLIENT_ID, ETL_CURRENT_FLAG) VALUES ('C2', 'NSE', 'T2', 'IN300', '1002', 1);
INSERT INTO ali_data.common_company (COMPANY_CODE, COMPANY_SHORT_NAME, COMPANY_NAME) VALUES ('NSE', 'NSE', 'National Stock Exchange');
INSERT INTO ali_data.PROVIDER_ACCOUNT (PROVIDER_CODE, ACCOUNT_IN, COMPANY_CODE, RES_PHONE1, RES_CITY, RES_STATE, RES_PIN, ETL_CURRENT_FLAG) VALUES ('OB1', 'C1', 'NSE', '484', 'KOCHI', 'KERALA', '682001', '1');
INSERT INTO ali_data.PROVIDER_ACCOUNT (PROVIDER_CODE, ACCOUNT_IN, COMPANY_CODE, RES_CITY, ETL_CURRENT_FLAG) VALUES ('OB2', 'C2', 'NSE', 'PUNE', '1');
INSERT INTO ali_data.capital_gain_total_sub_prof (SUB_ACCOUNT_IN, TOTAL_LT_DIV_PAID, TOTAL_TDS_PAID) VALUES ('C1', 100, 10);
INSERT INTO ali_data.MST_PERMISSIBLE_TRAN_TYPE (ACCOUNT_IN, PERMITTED_TRAN_TYPE, TRAN_ACCOUNT_TYPE, TRAN_DATE, TRAN_NUMBER, TRAN_QUANTITY, TRAN_PRICE, TRAN_CHARGE, TRAN_TYPE, ALT_ID, TRAN_SETTM_NO) VALUES ('C1', '01', '105', '12-Jan-2024', 'X1', 10, 25, 2, 'TIG', 'C1', 'S1');
INSERT INTO ali_data.MST_PERMISSIBLE_TRAN_TYPE (ACCOUNT_IN, PERMITTED_TRAN_TYPE, TRAN_ACCOUNT_TYPE, TRAN_DATE, TRAN_NUMBER, TRAN_QUANTITY, TRAN_PRICE, TRAN_CHARGE, TRAN_TYPE, ALT_ID, TRAN_SETTM_NO) VALUES ('C2', '02', '104', '12-Jan-2024', 'X2', 5, 10, 1, 'BUY', 'C2', 'S1');
INSERT INTO ali_data.MST_TRANSACTION_MASTER (FIRM_NUMBER, ACCOUNT_IN, TRAN_DATE, TRAN_NUMBER, TRAN_TYPE, ALT_ID, DEL_TRN_TRANSACTION_FLAG) VALUES ('001', 'C1', '13-Jan-2024', 'F1', 'TNF', 'C2', '1');
INSERT INTO ali_data.EXCHANGE_ASP_DATA (ASP_BO_TRANSFER_ID, CLIENT_ACN_NO, TRADING_ACN_NO, EXECUTION_DATE, DP_QUANTITY, DP_ID, EXCHANGE, INOUT_FLAG, CONFIRMATION_FLAG, SETTM_NO) VALUES ('X1', '1001', 'T1', '12-Jan-2024', 10, 'IN300', 'NSE', 'I', 'B', 'S1');
INSERT INTO ali_data.EXCHANGE_ASP_DATA (ASP_BO_TRANSFER_ID, CLIENT_ACN_NO, TRADING_ACN_NO, EXECUTION_DATE, DP_QUANTITY, DP_ID, EXCHANGE, INOUT_FLAG, CONFIRMATION_FLAG, SETTM_NO) VALUES ('X2', '1002', '1002', '12-Jan-2024', 5, 'IN300', 'NSE', 'O', 'E', 'S1');
INSERT INTO ali_data.EXCHANGE_ASP_DATA (ASP_BO_TRANSFER_ID, CLIENT_ACN_NO, TRADING_ACN_NO, EXECUTION_DATE, DP_QUANTITY, DP_ID, EXCHANGE, INOUT_FLAG, CONFIRMATION_FLAG, EMAIL_STATUS) VALUES ('F1', '1001', 'T1', '13-Jan-2024', 0, 'IN300', 'NSE', 'O', 'D', NULL);
INSERT INTO ali_data.xml_deliver_rev_master (EH_SUB_ACCOUNT_IN, EH_NOTICE_CLIENTS, DEL_REV_TRAN_TYPE, ETL_CURRENT_FLAG) VALUES ('C1', 'Notice sent', 'XCP', 1);
";

        /// <summary>
        /// Fixes depository NSDL, exchange NSE and a one-month window; the remaining arguments are
        /// the filters each test varies.
        /// </summary>
        private static DataTable Transfers(Velmera.branomex toSession, int tnIncludebeneficiary, string tcClients, int tnAngle, int tnEntireexchange, string tcStartname, string tcEndname, int tnEconfirm) =>
            new dematconfirmation.dematconf().demattransaction(toSession, "NSDL", new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), tnIncludebeneficiary, tcClients, tnAngle,
                tnEntireexchange, "NSE", tcStartname, tcEndname, "", "", tnEconfirm);

        [Fact]
        public void demattransaction_lists_the_e_confirmations_and_fund_transfers_of_clients_opened_in_the_window()
        {
            Velmera.branomex loSession = TestSession.Open(mcTransfers);
            // Include-beneficiary 1, angle 2, no client list, no name range and no e-confirm
            // filter.
            DataTable loTable = Transfers(loSession, 1, "", 2, 0, "", "", 0);
            // Including beneficiary details yields 55 columns; the next test shows 37 without
            // them.
            Assert.Equal(55, loTable.Columns.Count);
            Assert.Equal(new[] { "X1", "X2", "F1" }, TestSession.Column(loTable, "TRAN_NUMBER"));
            // The test expects account type codes 105 and 104 to read DEMAT and PHYSICAL, and the
            // fund transfer from the transaction master to read FUND_DELIVERY.
            Assert.Equal(new[] { "DEMAT", "PHYSICAL", "FUND_DELIVERY" }, TestSession.Column(loTable, "TRAN_ACCOUNT_TYPE"));
            // Confirmation flags B, E and D read BOTH, EXCHANGE and DEPOSITORY.
            Assert.Equal(new[] { "BOTH", "EXCHANGE", "DEPOSITORY" }, TestSession.Column(loTable, "EAD_CONFIRMATION_FLAG_DESC"));
            // Worked values of the first row. The state is title-cased from its upper-case form.
            // REALISEDPROFITHQ adds C1's 100 dividend and 10 tax to 110. AMOUNT is quantity 10
            // times price 25, giving 250.
            Assert.Equal(new[] { "National Stock Exchange", "Kerala", "110", "250" }, new[] { "COMPANY_NAME", "RES_STATE", "REALISEDPROFITHQ", "AMOUNT" }.Select(c => Convert.ToString(loTable.Rows[0][c])));
            Assert.Equal("Row count: 3", loSession.gcErrormessage);
            loSession.gcConn.Open();
            // After X2 is set to flag D, e-confirm filter 2 keeps only the D rows X2 and F1 and
            // drops X1, flagged B.
            Start.RunScript(loSession.gcConn, "UPDATE ali_data.EXCHANGE_ASP_DATA SET CONFIRMATION_FLAG = 'D' WHERE ASP_BO_TRANSFER_ID = 'X2';");
            Assert.Equal(new[] { "X2", "F1" }, TestSession.Column(Transfers(loSession, 1, "", 2, 0, "", "", 2), "TRAN_NUMBER"));
        }

        [Fact]
        public void demattransaction_filters_clients_exchanges_transfer_types_confirmations_and_the_branch()
        {
            // Moves the transaction master row to firm F01 and points the session at that firm.
            Velmera.branomex loSession = TestSession.Open(mcTransfers.Replace("'001'", "'F01'"));
            loSession.gcFirmnumber = "F01";
            // Client list C1,C2, angle 1 and entire-exchange 1 with beneficiary details off; X2 is
            // expected to drop out under these filters.
            DataTable loTable = Transfers(loSession, 0, "C1,C2", 1, 1, "", "", 0);
            Assert.Equal(37, loTable.Columns.Count);
            Assert.Equal(new[] { "X1", "F1" }, TestSession.Column(loTable, "TRAN_NUMBER"));
            loSession.gcConn.Open();
            // Name range A to B: C2's short name sorts after B, leaving C1's X1 and F1; e-confirm
            // 1 keeps both.
            Assert.Equal(new[] { "X1", "F1" }, TestSession.Column(Transfers(loSession, 1, "", 2, 0, "A", "B", 1), "TRAN_NUMBER"));

            loSession.gcConn.Open();
            // Branch OB2 keeps C2's X2. F1, whose ALT_ID is C2, stays as well.
            loSession.gcBranchid = "OB2";
            loSession.gcBranchcode = "OB2";
            Assert.Equal(new[] { "X2", "F1" }, TestSession.Column(Transfers(loSession, 1, "", 2, 0, "", "", 0), "TRAN_NUMBER"));
            loSession.gcConn.Open();
            loSession.gnSubho = 1;
            // A sub-branch list holding OB1 selects C1's rows.
            loSession.gaSubbranchho = new[] { "OB1", "" };
            Assert.Equal(new[] { "X1", "F1" }, TestSession.Column(Transfers(loSession, 1, "", 2, 0, "", "", 0), "TRAN_NUMBER"));
            loSession.gcConn.Open();
            // The same list without the trailing empty entry gives the same rows.
            loSession.gaSubbranchho = new[] { "OB1" };
            Assert.Equal(new[] { "X1", "F1" }, TestSession.Column(Transfers(loSession, 1, "", 2, 0, "", "", 0), "TRAN_NUMBER"));
            loSession.gcConn.Open();
            // An all-null list with gnSubho still 1. The branch then follows the inserted
            // ld_users_user_providers row, which gives login ADMIN of firm F01 the broker OB2.
            loSession.gaSubbranchho = new string[80];
            Start.RunScript(loSession.gcConn, "INSERT INTO ld_users_user_providers (firm_number, login_name, ldp_broker_code) VALUES ('F01', 'ADMIN', 'OB2');");
            Assert.Equal(new[] { "X2", "F1" }, TestSession.Column(Transfers(loSession, 1, "", 2, 0, "", "", 0), "TRAN_NUMBER"));
        }

        /// <summary>
        /// Four CDSL transactions of account CAM00001, issued at branch W01. N1 and N2 carry scheme
        /// SC1, trans flag 0020 and every file-name part. N3 and N4 carry other flags, no scheme
        /// and fewer parts, and the tests do not expect them. The other rows supply the financial
        /// year, branch, broker codes, pledge, bill indicators, bank, account master and the scheme
        /// rule chain.
        /// </summary>
        private const string mcDocuments = @"
INSERT INTO cloperation (tran_cat_type, fodarf_firm_name, fodarf_fin_year, fodarf_cln_ac, fodarf_cln_ac1, fodarf_cln_ac1_type, fodarf_cln_ac1_edit, fodarf_cln_ac2, fodarf_isin, fodarf_scheme, fodarf_trans_flag, foacnt_firm_name, fobrnc_trnf_issf_br, fotrdb_date, fotrdb_trans_no, fotrdb_trans_catg, fotrdb_trans_type, fotrdb_trans_locn, fotrdb_service_type, fotrdb_foacnt_no, fotrdb_upf_no, fotrdb_lf_no, fotrdb_batch_no, fotrdb_regd_seqno, fotrdb_bill_no) VALUES ('CDSL', '001', '2024', 'CAM00001', 'A1', 'T', 'A1', 'K2', 'INE1', 'SC1', '0020', '001', 'W01', '10-Jan-2024', 'N1', 'M', 'DL', 'L2', 'D', 'F1', 'U1', 'L1', 'B1', 'R1', 'BL1');
INSERT INTO cloperation (tran_cat_type, fodarf_firm_name, fodarf_fin_year, fodarf_cln_ac, fodarf_cln_ac1, fodarf_cln_ac1_type, fodarf_cln_ac1_edit, fodarf_cln_ac2, fodarf_isin, fodarf_scheme, fodarf_trans_flag, foacnt_firm_name, fobrnc_trnf_issf_br, fotrdb_date, fotrdb_trans_no, fotrdb_trans_catg, fotrdb_trans_type, fotrdb_trans_locn, fotrdb_service_type, fotrdb_foacnt_no, fotrdb_upf_no, fotrdb_lf_no, fotrdb_batch_no, fotrdb_regd_seqno, fotrdb_bill_no) VALUES ('CDSL', '001', '2024', 'CAM00001', 'A1', 'T', 'A1', 'K1', 'INE1', 'SC1', '0020', '001', 'W01', '11-Jan-2024', 'N2', 'M', 'RC', 'L1', 'I', 'F2', 'U2', 'L2', 'B2', 'R2', 'BL2');
INSERT INTO cloperation (tran_cat_type, fodarf_firm_name, fodarf_fin_year, fodarf_cln_ac, fodarf_cln_ac1, fodarf_cln_ac1_type, fodarf_cln_ac2, fodarf_isin, fodarf_trans_flag, foacnt_firm_name, fobrnc_trnf_issf_br, fotrdb_date, fotrdb_trans_no, fotrdb_trans_catg, fotrdb_trans_type, fotrdb_service_type) VALUES ('CDSL', '001', '2024', 'CAM00001', 'A1', 'T', 'K3', 'INE1', '0050', '001', 'W01', '12-Jan-2024', 'N3', 'M', 'DL', 'I');
INSERT INTO cloperation (tran_cat_type, fodarf_firm_name, fodarf_fin_year, fodarf_cln_ac, fodarf_cln_ac1, fodarf_cln_ac1_type, fodarf_cln_ac2, fodarf_isin, fodarf_trans_flag, foacnt_firm_name, fobrnc_trnf_issf_br, fotrdb_date, fotrdb_trans_no, fotrdb_trans_catg, fotrdb_trans_type, fotrdb_service_type) VALUES ('CDSL', '001', '2024', 'CAM00001', 'A1', 'T', 'K4', 'INE1', '0010', '001', 'W01', '12-Jan-2024', 'N4', 'M', 'DL', 'D');
INSERT INTO foeffinancialyear (foefinbt_fin_yr) VALUES ('2024');
INSERT INTO fobranch (fobrnc_firm_name, fobrnc_brok_name) VALUES ('W01', 'West branch');
INSERT INTO fo_cp_report_bro_code (fodarf_firm_name, fotrdb_fin_yr, fodarf_cln_ac, main_brok_brok_code, sub_brok_brok_code) VALUES ('001', '2024', 'CAM00001', 'MB1', 'SB1');
INSERT INTO cloppledge (fodarf_firm_no, fodarf_fin_year, fodarf_wrac_bnfccy_no, fodarf_isin) VALUES ('001', '2024', 'CAM00001', 'INE1');
INSERT INTO foefinbt_cdsl_id_table (foefinbt_nsdl_cdsl_id, foefinbt_cam_id_no) VALUES ('W01', 'CAM00001');
INSERT INTO fotrdbocharge_dt (fotrdbo_firm_name, fotrdbo_fin_year, fotrdbo_trans_no, fotrdbo_bill_indicator) VALUES ('001', '2024', 'N1', '00');
INSERT INTO fotrdbocharge_dt (fotrdbo_firm_name, fotrdbo_fin_year, fotrdbo_trans_no, fotrdbo_bill_indicator) VALUES ('001', '2024', 'N2', '00');
INSERT INTO fotrdbocharge_dt (fotrdbo_firm_name, fotrdbo_fin_year, fotrdbo_trans_no, fotrdbo_bill_indicator) VALUES ('001', '2024', 'N3', '00');
INSERT INTO fotrdbocharge_dt (fotrdbo_firm_name, fotrdbo_fin_year, fotrdbo_trans_no, fotrdbo_bill_indicator) VALUES ('001', '2024', 'N4', '00');
INSERT INTO fttabt (fotabt_firm_code, fotabt_fin_yr, fotabt_tab_acno, fotabt_tab_actype, fotabt_cc_cd, fttab_schm_efct_from) VALUES ('001', '2024', 'A1', 'T', 'HDF', '01-Apr-2023');
INSERT INTO fattmf_account_master (attmfacm_firm_name, attmfacm_cln_ac1, attmfacm_cln_ac1_type, attmfacm_cln_ac_edit, attmfacm_cln_ac2, attmfacm_firmname_entry_date, foename_bb_name) VALUES ('001', 'A1', 'T', 'A1', 'K2', '01-Jan-2024', 'Asha K');
INSERT INTO fostrategymaster (foscherule_firm_code, foscherule_scheme_code, foscherule_effctve_from_dt, foscheme_scheme_name) VALUES ('001', 'SC1', '01-Apr-2023', 'Gold scheme');
INSERT INTO foscherulesd_dt (foscherulesd_firm_no, foscherulesd_scheme_code, foscherulesd_effctve_from_dt, foscherulesd_bill_no, foscherulesd_type_of_fees, foscherulesd_ruleorper_code, foscherulesoft_err_desc) VALUES ('001', 'SC1', '01-Apr-2023', 'BL1', 'P1', 'R9', 'Flat fee');
INSERT INTO fottprulesop_details (foscherulesop_id_no, foscherulesop_short_name) VALUES ('R9', 'FLAT');
INSERT INTO foscherulestype_details (foschemetype_id_no, foschemetype_penaltyschemename) VALUES ('P1', 'Late penalty');
INSERT INTO fobank (foebnk_bnk_code, foebnk_bnk_nm) VALUES ('HDF', 'HDFC Bank');
";

        /// <summary>
        /// Passes the output folder 'docs', a provider code that selects the file-name layout, a
        /// one-month window and the e-confirm option; the other filters stay blank.
        /// </summary>
        private static DataTable Documents(Velmera.branomex toSession, string tcProvider, int tnEconfirm) =>
            new dematconfirmation.dematconf().Dematconfdigitalfilter(1, 1, "", "", "", "", "", toSession, "docs", tcProvider, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), tnEconfirm);

        [Fact]
        public void Dematconfdigitalfilter_lists_the_confirmation_documents_of_the_window_with_their_file_names()
        {
            Velmera.branomex loSession = TestSession.Open(mcDocuments);
            DataTable loTable = Documents(loSession, "115", 2);
            // N2's K1 comes before N1's K2, so the second row is N1.
            Assert.Equal(new[] { "K1", "K2" }, TestSession.Column(loTable, "KEYWORD2"));
            // N1's KEYWORD1 runs: category CDSL, three backslashes, @@, category M with type DL,
            // then W01, F1, an empty segment, U1, L1, B1 and R1, joined by @, ending .pdf.
            Assert.Equal(@"CDSL\\\@@MDL@W01@F1@@U1@L1@B1@R1.pdf", loTable.Rows[1]["KEYWORD1"]);
            // For provider 115 the upload path is the folder, a backslash and @@, the KEYWORD1
            // name, then the window end as year-month-day and .pdf.
            Assert.Equal(@"docs\@@CDSL\\\@@MDL@W01@F1@@U1@L1@B1@R1.pdf.2024-01-31.pdf", loTable.Rows[1]["FILETOUPLOAD"]);
            // KEYWORD9 holds each row's bill number in the same row order.
            Assert.Equal(new[] { "BL2", "BL1" }, TestSession.Column(loTable, "KEYWORD9"));
            // Isexists is text, No for this row.
            Assert.Equal("No", loTable.Rows[0]["Isexists"]);
            // The status text reports the number of rows kept.
            Assert.Equal("Total Records Selected:2", loSession.gcErrormessage);
            loSession.gcConn.Open();
            // For provider 500 and e-confirm 1 the folder joins the name with no separator, and /1
            // follows the name's .pdf before the window-end date. The regular literal writes each
            // of the three backslashes as two.
            Assert.Equal("docsCDSL\\\\\\@@MRC@W01@F2@@U2@L2@B2@R2.pdf/1.2024-01-31.pdf", Documents(loSession, "500", 1).Rows[0]["FILETOUPLOAD"]);
        }

        [Fact]
        public void Dematconfdigitalfilter_keeps_the_transactions_after_march_2026_of_a_scheme_without_an_end()
        {
            // Only the dates in the report month move to a later year. The financial year and the
            // scheme and tab effective dates stay put, so both rows must still match scheme SC1,
            // which has no end date.
            Velmera.branomex loSession = TestSession.Open(mcDocuments.Replace("-Jan-2024", "-Jan-2027"));
            DataTable loTable = new dematconfirmation.dematconf().Dematconfdigitalfilter(1, 1, "", "", "", "", "", loSession, "docs", "115", new DateTime(2027, 1, 1), new DateTime(2027, 1, 31), 2);
            Assert.Equal(new[] { "K1", "K2" }, TestSession.Column(loTable, "KEYWORD2"));
        }

        [Fact]
        public void Dematconfdigitalfilter_closes_the_branch_and_family_lists_of_a_branch_login()
        {
            // Adds a cp_firmuser row giving login ADMIN branch W01 under firm 001; a later step
            // shows it is used when the sub-branch list is empty.
            Velmera.branomex loSession = TestSession.Open(mcDocuments + @"
INSERT INTO cp_firmuser (firm_code, col2, br_sbrk) VALUES ('001', 'ADMIN', 'W01');
");
            // A branch login at W02, where no transaction was issued, gets no rows.
            loSession.gcBranchid = "W02";
            loSession.gcBranchcode = "W02";
            Assert.Empty(Documents(loSession, "115", 1).Rows);
            loSession.gcConn.Open();
            // A sub-branch list holding W01 and a family list holding SB1, the sub-broker code in
            // fo_cp_report_bro_code, bring both rows back.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "W02", "W01", "" };
            loSession.gnSubFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "SB9", "SB1", "" };
            Assert.Equal(2, Documents(loSession, "115", 1).Rows.Count);
            loSession.gcConn.Open();
            // Without SB1 in the family list the rows vanish again, so both lists apply together.
            loSession.gaSubbranchcode = new[] { "SB9", "" };
            Assert.Empty(Documents(loSession, "115", 1).Rows);
            loSession.gcConn.Open();
            // Family filter off and an all-null sub-branch list: the branch now comes from the
            // cp_firmuser row, W01.
            loSession.gnSubFamilyfilter = 0;
            loSession.gaSubbranchho = new string[80];
            Assert.Equal(2, Documents(loSession, "115", 1).Rows.Count);

            loSession.gcConn.Open();
            // Dropping the bank table makes the query fail. This message puts the method name
            // directly before Line: and a positive number.
            Start.RunScript(loSession.gcConn, "DROP TABLE fobank;");
            Assert.Null(Documents(loSession, "115", 1));
            Assert.Matches(@"^Error: ORA-00942: .*\r?\nMethod: DematconfdigitalfilterLine: [1-9]\d*$", loSession.gcErrormessage);
        }

        /// <summary>
        /// Three orders: I1 for client 11, I2 for client 12 and I3 for the counter-sale client 1.
        /// I2 is bounced, I1 has a BILLSENT bill row, and both have a failure-history row. Region
        /// KL is stored with an inner space, and client 12's region XX has no region row.
        /// </summary>
        private const string mcOrders = @"
INSERT INTO CLIENT (FIRMNUMBER, CLOIOW, CLOCODE, CLONAM, CLON1, CLOADR, CLOCLI, CLOCOD, CLOADD, RGNCODE, CLOREX, CLOSNH, CLOARE, CLOPOS) VALUES ('001', 11, 'C1', 'Asha Kumar', 'Asha', 'ZB1', 'B1', 'C1', 'A1', 'KL', 'Main Rd', 'BR1', 'F1', '682');
INSERT INTO CLIENT (FIRMNUMBER, CLOIOW, CLOCODE, CLONAM, CLON1, CLOADR, CLOCLI, CLOCOD, CLOADD, RGNCODE, CLOREX, CLOSNH, CLOARE, CLOPOS) VALUES ('001', 12, 'C2', 'Binu', 'Binu', 'B2', 'B2', 'C2', 'A2', 'XX', 'Hill Rd', 'BR2', 'F2', '411');
INSERT INTO SYSTEM.RGN (RGNCODE, RGNNAM) VALUES ('KL', 'Ker ala');
INSERT INTO TBLPDCORDER (FIRMNUMBER, INUM, INUMOR, INDAT, IVRIOB, IVRIOW, IVRCDE, IVRADD, IVRAMT) VALUES ('001', 'I1', 'O1', '05-Jan-2024', 11, 11, 'C1', 'A1', 100);
INSERT INTO TBLPDCORDER (FIRMNUMBER, INUM, INUMOR, INDAT, IVRIOB, IVRIOW, IVRCDE, IVRADD, IVRAMT) VALUES ('001', 'I2', 'O2', '06-Jan-2024', 12, 12, 'C2', 'A2', 200);
INSERT INTO TBLPDCORDER (FIRMNUMBER, INUM, INUMOR, INDAT, IVRIOB, IVRIOW, IVRCDE, IVRADD, IVRAMT) VALUES ('001', 'I3', 'O3', '06-Jan-2024', 1, 1, 'C9', 'A9', 300);
INSERT INTO CLIENT (FIRMNUMBER, CLOIOW, CLOCODE, CLONAM, CLOADR, CLOCLI, CLOCOD, CLOADD, CLOSNH) VALUES ('001', 1, 'C9', 'Counter sale', 'B9', 'B9', 'C9', 'A9', 'BR1');
INSERT INTO TBLBOUNCEDINVOICE (INUM, INUMOR) VALUES ('I2', 'O2');
INSERT INTO TBLALLBILLS (FIRMNUMBER, INUM, INGIMZ, BILLTYPID, NAM4) VALUES ('001', 'I1', 'BILLSENT', -2, 'DI');
INSERT INTO TBLDIGITALFAILHIST (FIRMNUMBER, DBF, FLD, BPINUM, INUMOR, INUM, NEWINUM) VALUES ('001', 'INVOICE', 'INBILID', 'I2', 'O2', 'I2', 'I9');
INSERT INTO TBLDIGITALFAILHIST (FIRMNUMBER, DBF, FLD, BPINUM, INUMOR, INUM, NEWINUM) VALUES ('001', 'INVOICE', 'INBILID', 'I1', 'O1', 'I1', 'I8');
INSERT INTO BILLSUBHO (CLOSNH) VALUES ('B1');
";

        /// <summary>
        /// Always adds the condition INVOICE.IVRAMT &gt; 0, so the query must know the order table
        /// as INVOICE. Angle, order filter, client list, the bounced and failures flags and the
        /// head-office flag vary.
        /// </summary>
        private static DataTable Orders(Velmera.branomex toSession, int tnAngle, string tcOrder, string tcClients, int tnBounced, int tnFailures, bool tlAtho) =>
            new Billdetails.clientbill().getClientlisttable(tnAngle, 1, "", tcOrder, " AND INVOICE.IVRAMT > 0 ", "", toSession, "", "", "", "", tcClients, tnBounced, tnFailures, "", tlAtho);

        [Fact]
        public void getClientlisttable_lists_the_pdc_orders_with_their_client_bill_to_and_delivery_addresses()
        {
            Velmera.branomex loSession = TestSession.Open(mcOrders);
            DataTable loTable = Orders(loSession, 1, "", "", 0, 0, false);
            // Without an order filter, I3 of client 1 is left out.
            Assert.Equal(new[] { "I1", "I2" }, TestSession.Column(loTable, "INUM"));
            Assert.Equal(new[] { "Asha", "Binu" }, TestSession.Column(loTable, "CLON1"));
            // CODEX joins region name, region code and street, with spaces removed: 'Ker ala' + KL
            // + 'Main Rd' gives KeralaKLMainRd. Client 12 has no region row, so only HillRd
            // remains.
            Assert.Equal(new[] { "KeralaKLMainRd", "HillRd" }, TestSession.Column(loTable, "CODEX"));
            // The status text is a leading 0 and the row count.
            Assert.Equal("0-No of Rows-2", loSession.gcErrormessage);
            // The order filter IN (1) is expected to select I3 alone.
            Assert.Equal(new[] { "I3" }, TestSession.Column(Orders(loSession, 1, "IN (1)", "", 0, 0, false), "INUM"));
        }

        [Fact]
        public void getClientlisttable_keeps_bounced_pending_failed_head_office_and_branch_orders()
        {
            Velmera.branomex loSession = TestSession.Open(mcOrders);
            // Angles 4 and 5 each keep only I2.
            Assert.Equal(new[] { "I2" }, TestSession.Column(Orders(loSession, 4, "", "", 0, 0, false), "INUM"));
            Assert.Equal(new[] { "I2" }, TestSession.Column(Orders(loSession, 5, "", "", 0, 0, false), "INUM"));
            // Client list 11,12 with the bounced flag keeps I2, the order in TBLBOUNCEDINVOICE.
            // With the failures flag, both orders in TBLDIGITALFAILHIST return.
            Assert.Equal(new[] { "I2" }, TestSession.Column(Orders(loSession, 1, "", "11,12", 1, 0, false), "INUM"));
            Assert.Equal(new[] { "I1", "I2" }, TestSession.Column(Orders(loSession, 1, "", "11,12", 0, 1, false), "INUM"));
            // The head-office flag keeps I1 only.
            Assert.Equal(new[] { "I1" }, TestSession.Column(Orders(loSession, 1, "", "", 0, 0, true), "INUM"));
            // Branch code BR2 matches client 12's CLOSNH.
            loSession.gcBranchid = "101";
            loSession.gcBranchcode = "BR2";
            Assert.Equal(new[] { "I2" }, TestSession.Column(Orders(loSession, 1, "", "", 0, 0, false), "INUM"));
            // A sub-branch list of BR1 and BR2 with family filter F1, client 11's CLOARE, narrows
            // the result to I1.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR1", "BR2", "" };
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "F1", "" };
            Assert.Equal(new[] { "I1" }, TestSession.Column(Orders(loSession, 1, "", "", 0, 0, false), "INUM"));
            // Angle 2 makes the query fail: it returns null, and the message starts with the fixed
            // prefix 9875-.
            Assert.Null(Orders(loSession, 2, "", "", 0, 0, false));
            Assert.StartsWith("9875-", loSession.gcErrormessage);
        }

        [Fact]
        public void getClientlisttable_takes_a_superusers_branches_from_the_firms_login_filter()
        {
            // Renames the firm to F01 and creates a table named from the firm number plus
            // FILTERLOGIN, giving the padded login ' ADMIN ' branch BR2.
            Velmera.branomex loSession = TestSession.Open(mcOrders.Replace("'001'", "'F01'") + @"
CREATE TABLE F01FILTERLOGIN (USR VARCHAR2(30), SBR2 VARCHAR2(20));
INSERT INTO F01FILTERLOGIN (USR, SBR2) VALUES (' ADMIN ', 'BR2');
");
            loSession.gcFirmnumber = "F01";
            loSession.gcBranchid = "101";
            loSession.gnSubho = 1;
            // An all-null sub-branch list sends the branch lookup to that table; the login matches
            // despite its padding, and BR2 keeps I2.
            loSession.gaSubbranchho = new string[80];
            Assert.Equal(new[] { "I2" }, TestSession.Column(Orders(loSession, 1, "", "", 0, 0, false), "INUM"));
        }

        /// <summary>
        /// Two loans. C1 is approved under head office H1, with an undeposited PDC cheque of 5000.
        /// C2 is pending under H2, with a COD payment of 700 that was deposited and auto bounced,
        /// and a cleared PDC of 800. The description, POA and payee rows feed extra columns; client
        /// K9 exists only in the KYC table.
        /// </summary>
        private const string mcPayments = @"
INSERT INTO dataentry.LD_MASTER (firmnumber, financialyear, branchcode, bhocode, instructionnumber, lasaccountnumber, clientcode, clientname, nationality, repaymentmethod, loansanctiondate, productcode, categorycode, subcategorycode, unitcode, colourcode, dataauthsta, status, sourceofentrycode, norefund) VALUES ('001', '2024', 'BR1', 'H1', 'IN1', 'LA1', 'C1', 'ASHA', 'Indian', 'PDC', '01-Jan-2024', 'P1', 'K', 'S', 'U', 'R', 'Approved', 'C', 'WEB', 'BD');
INSERT INTO dataentry.LD_MASTER (firmnumber, financialyear, branchcode, bhocode, instructionnumber, lasaccountnumber, clientcode, clientname, nationality, dataauthsta, status) VALUES ('001', '2024', 'BR1', 'H2', 'IN2', 'LA2', 'C2', 'BINU', 'Indian', 'Pending', 'C');
INSERT INTO dataentry.CO_PAYMENTDETAILS (firmnumber, financialyear, branchcode, businesstype, instructionnumber, lasaccountnumber, transactionid, transtype, presentationdate, bank_account_no, chequenumber, pr_amount, dep_amount, chequestatus, cancelstatus) VALUES ('001', '2024', 'BR1', ' ', 'IN1', 'LA1', 'T1', 'PDC', '05-Jan-2024', 'AC1', '000111', 5000, 0, 'Normal', 'N');
INSERT INTO dataentry.CO_PAYMENTDETAILS (firmnumber, financialyear, branchcode, businesstype, instructionnumber, lasaccountnumber, transactionid, transtype, presentationdate, bank_account_no, chequenumber, pr_amount, dep_amount, depdate, chequestatus, cancelstatus) VALUES ('001', '2024', 'BR1', ' ', 'IN2', 'LA2', 'T2', 'COD', '06-Jan-2024', 'AC2', '000222', 700, 700, '07-Jan-2024', 'Auto bounced', 'N');
INSERT INTO dataentry.CO_PAYMENTDETAILS (firmnumber, financialyear, branchcode, businesstype, instructionnumber, lasaccountnumber, transactionid, transtype, presentationdate, bank_account_no, chequenumber, pr_amount, chequestatus, cancelstatus) VALUES ('001', '2024', 'BR1', ' ', 'IN2', 'LA2', 'T3', 'PDC', '06-Jan-2024', 'AC2', '000333', 800, 'Cleared', 'N');
INSERT INTO dataentry.CORP_name_ind (firmnumber, financialyear, branchcode, instructionnumber, lasaccountnumber, transactionid, businesstype, relationshiptype, name2) VALUES ('001', '2024', 'BR1', 'IN2', 'LA2', 'T2', ' ', 'ben1', 'Payee two');
INSERT INTO armasters.LD_DESCRIPTION (firmnumber, branchcode, categorycode, subcategorycode, productcode, unitcode, colourcode, productdesc, unitname) VALUES ('001', 'H1', 'K', 'S', 'P1', 'U', 'R', 'Gold loan', 'Gram');
INSERT INTO ivmultipoa (firmnumber, clientcode, poatype, relationship) VALUES ('001', 'C1', 'drw', 'CLIENT');
INSERT INTO dataentry.ivmultiplekyc (firmnumber, clientcode, clientname) VALUES ('001', 'K9', 'Kyc only');
";

        /// <summary>
        /// Sorts by 'Name', adds an always-true condition, uses 'docs/' as the file root and the
        /// month end as the as-of date.
        /// </summary>
        private static DataTable Payments(Velmera.branomex toSession, int tnAngle, int tnBounced, int tnFailures, string tcClientfilter = "") =>
            new Billdetails.clientbill().Billdetaildigfilter(tnAngle, 1, "", "Name", " and 1=1 ", "", toSession, "", "", "", "", tcClientfilter, tnBounced, tnFailures, "", "docs/", new DateTime(2024, 1, 31));

        [Fact]
        public void Billdetaildigfilter_lists_the_pdc_and_cod_payments_due_with_their_document_paths_and_nothing_else()
        {
            Velmera.branomex loSession = TestSession.Open(mcPayments.Replace("'001'", "'F01'"));
            // With the firm renamed to F01, the query must take the firm from gcFirmnumber.
            loSession.gcFirmnumber = "F01";
            DataTable loTable = Payments(loSession, 1, 0, 0);
            // C2's cleared cheque and the KYC-only client K9 are absent.
            Assert.Equal(new[] { "C1", "C2" }, TestSession.Column(loTable, "clientcode"));
            // The supporting file path is the root, client code, bank account and cheque number,
            // then the as-of date as ddMMyyyy, then the instruction number with .pdf.
            Assert.Equal("docs/C1/AC1/000111/31012024/IN1.pdf", loTable.Rows[0]["supportingfile"]);
            // Amounts come from pr_amount: 5000 and 700.
            Assert.Equal(new[] { "5000", "700" }, TestSession.Column(loTable, "transactionamount"));
            // transactiondate carries the as-of argument, not the presentation date.
            Assert.Equal(new DateTime(2024, 1, 31), loTable.Rows[0]["transactiondate"]);
            // The quality flag reads Missing for this row.
            Assert.Equal("Missing", loTable.Rows[0]["filequalityflag"]);
            // The status text reports the number of rows fetched.
            Assert.Equal("Total Records fetched 2", loSession.gcErrormessage);
        }

        [Fact]
        public void Billdetaildigfilter_keeps_undeposited_bounced_failed_and_branch_payments()
        {
            Velmera.branomex loSession = TestSession.Open(mcPayments);
            // Angle 4 keeps only C1, whose cheque has no deposit date.
            Assert.Equal(new[] { "C1" }, TestSession.Column(Payments(loSession, 4, 0, 0), "clientcode"));
            loSession.gcConn.Open();
            // On this data the bounced and the failures flags each keep only C1.
            Assert.Equal(new[] { "C1" }, TestSession.Column(Payments(loSession, 1, 1, 0), "clientcode"));
            loSession.gcConn.Open();
            Assert.Equal(new[] { "C1" }, TestSession.Column(Payments(loSession, 1, 0, 1), "clientcode"));
            loSession.gcConn.Open();
            // A branch login with branch code H2 matches C2's bhocode.
            loSession.gcBranchid = "C01";
            loSession.gcBranchcode = "H2";
            Assert.Equal(new[] { "C2" }, TestSession.Column(Payments(loSession, 1, 0, 0), "clientcode"));
            loSession.gcConn.Open();
            // A sub-branch list of H1 and H2 with the dealer filter naming H1 narrows the result
            // to C1.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "H1", "H2", "" };
            loSession.gnDealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "H1", "" };
            Assert.Equal(new[] { "C1" }, TestSession.Column(Payments(loSession, 1, 0, 0), "clientcode"));
            loSession.gcConn.Open();
            // Angle 2 fails: the call returns null, and the message names the method after
            // ErrorCode and ends with a positive line number.
            Assert.Null(Payments(loSession, 2, 0, 0));
            Assert.Matches(@"^Error : .*\r?\nErrorCode : Billdetaildigfilter, LineNo : [1-9]\d*$", loSession.gcErrormessage);
        }

        [Fact]
        public void Billdetaildigfilter_takes_a_client_filter_with_the_bounced_or_failures_flag()
        {
            Velmera.branomex loSession = TestSession.Open(mcPayments);
            // A client filter on alias ldm works with the bounced flag and keeps C1. With the
            // failures flag, excluding C1 leaves nothing.
            Assert.Equal(new[] { "C1" }, TestSession.Column(Payments(loSession, 1, 1, 0, "ldm.clientcode = 'C1'"), "clientcode"));
            loSession.gcConn.Open();
            Assert.Empty(Payments(loSession, 1, 0, 1, "ldm.clientcode <> 'C1'").Rows);
        }

        [Fact]
        public void Billdetaildigfilter_reads_the_quote_marker_of_a_client_filter()
        {
            Velmera.branomex loSession = TestSession.Open(mcPayments);
            // ^^ in the filter is expected to act as a quote mark, so ldm.clientcode = ^^C2^^
            // selects C2.
            Assert.Equal(new[] { "C2" }, TestSession.Column(Payments(loSession, 1, 0, 0, "ldm.clientcode = ^^C2^^"), "clientcode"));
        }
    }
}
