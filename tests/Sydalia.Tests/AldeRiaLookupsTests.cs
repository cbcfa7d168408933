/*
 * Exercises the benefit, script-change exception, exchange-parameter, brokerage-rate and client
 * brokerage lookups of AldeRia.branomex. Each test seeds tables through TestSession.Open, calls a
 * method in one mode, and checks rows and columns together with the status left in gcErrormessage.
 * Brokerage-rate tests also confirm that the connection is closed afterwards and that a second
 * call without reopening returns null with a connection message. The last test drives each method
 * into an ORA-00904 error and checks its own message format, the closed connection and the error
 * log.
 */
using System;
using System.Data;
using Xunit;

namespace Sydalia.Tests
{
    public class AldeRiaLookupsTests
    {
        /// <summary>
        /// Firm 001 has three benefits: two in module PAY with codes 1000 and 2000, and one in
        /// module LVE with code 9300. Firm 002 has a single benefit. Only code 1000 of firm 001
        /// sets AMOUNT2 and an ECARE code.
        /// </summary>
        private const string mcBenefits = @"
INSERT INTO BENMASTER (FIRM_NUMBER, MODULE, BENEFIT_CODE, REFERENCE, BENEFIT_DESCRIPTION, AMOUNT2, ECARE_REFERENCE_CODE) VALUES ('001', 'PAY', '1000', 'R2', 'Basic', 10.5, 'EC1');
INSERT INTO BENMASTER (FIRM_NUMBER, MODULE, BENEFIT_CODE, REFERENCE, BENEFIT_DESCRIPTION) VALUES ('001', 'PAY', '2000', 'R1', 'Overtime');
INSERT INTO BENMASTER (FIRM_NUMBER, MODULE, BENEFIT_CODE, REFERENCE, BENEFIT_DESCRIPTION) VALUES ('001', 'LVE', '9300', 'R1', 'Leave');
INSERT INTO BENMASTER (FIRM_NUMBER, MODULE, BENEFIT_CODE, REFERENCE, BENEFIT_DESCRIPTION) VALUES ('002', 'PAY', '1000', 'R1', 'Other firm');
";

        [Fact]
        public void getBenmaster_lists_the_firms_benefits_with_two_in_one_module()
        {
            Velmera.branomex loSession = TestSession.Open(mcBenefits);
            // Mode 1 returns firm 001's three rows. Rows.Find works only if the table has a
            // primary key on firm, module and benefit code. The status ends with the row count 3.
            DataTable loTable = new AldeRia.branomex().getBenmaster(1, 0, "", "", "", "", loSession);
            Assert.Equal(3, loTable.Rows.Count);
            Assert.Equal(10.5m, loTable.Rows.Find(new object[] { "001", "PAY", "1000" })["AMOUNT2"]);
            Assert.Equal("No Records Found in SQL:3", loSession.gcErrormessage);
        }

        [Fact]
        public void getBenmaster_orders_mode_3_by_reference()
        {
            Velmera.branomex loSession = TestSession.Open(mcBenefits);
            // Mode 3 orders by REFERENCE, so the two R1 rows, 2000 and 9300, come before 1000,
            // which has R2.
            DataTable loTable = new AldeRia.branomex().getBenmaster(3, 0, "", "", "", "", loSession);
            Assert.Equal(new[] { "2000", "9300", "1000" }, TestSession.Column(loTable, "BENEFIT_CODE"));
        }

        [Fact]
        public void getScripchgexception_lists_benefits_below_9200_in_code_order()
        {
            Velmera.branomex loSession = TestSession.Open(mcBenefits);
            // Only codes 1000 and 2000 of firm 001 are returned, in code order. Code 9300 and firm
            // 002's 1000 are left out, and the status count is 2.
            DataTable loTable = new AldeRia.branomex().getScripchgexception(1, 0, "", "", "", loSession);
            Assert.Equal(new[] { "1000", "2000" }, TestSession.Column(loTable, "BENEFIT_CODE"));
            Assert.Equal("EC1", loTable.Rows[0]["ECARE_REFERENCE_CODE"]);
            Assert.Equal("No Records Found in SQL:2", loSession.gcErrormessage);
        }

        /// <summary>
        /// NSE (7) and BSE (8) are year-2024 exchanges of firm 001, and MCX (9) belongs to 2023.
        /// NSE sets every lookup id, while BSE sets only unit, group and vendor. Vendor 1 links to
        /// region 1 and state 1.
        /// </summary>
        private const string mcExchanges = @"
INSERT INTO EXCG_EXCGMST (EXCG_EXCG_SLNO, EXCG_FIRM_ID, EXCG_YEAR, EXCG_CODE, EXCG_NAME, EXCG_DATE, EXCG_EXLI_SLNO, EXCG_PRUN_SLNO, EXCG_PDGRP_SLNO, EXCG_INST_SLNO, EXCG_VEND_SLNO, EXCG_INT2_SLNO, EXCG_TECH_SLNO, EXCG_BRAND_SLNO, EXCG_BASP_SLNO, EXCG_NUM1) VALUES (7, '001', '2024', 'NSE', 'National', '05-Jan-2024', 1, 1, 1, 3, 1, 2, 1, 1, 1, 12.5);
INSERT INTO EXCG_EXCGMST (EXCG_EXCG_SLNO, EXCG_FIRM_ID, EXCG_YEAR, EXCG_CODE, EXCG_NAME, EXCG_PRUN_SLNO, EXCG_PDGRP_SLNO, EXCG_VEND_SLNO) VALUES (8, '001', '2024', 'BSE', 'Bombay', 1, 1, 1);
INSERT INTO EXCG_EXCGMST (EXCG_EXCG_SLNO, EXCG_FIRM_ID, EXCG_YEAR, EXCG_CODE, EXCG_NAME, EXCG_PRUN_SLNO, EXCG_PDGRP_SLNO, EXCG_VEND_SLNO) VALUES (9, '001', '2023', 'MCX', 'Old year', 1, 1, 1);
INSERT INTO EXLI_EXLIMST VALUES (1, 'LIST A');
INSERT INTO PRUN_PRODUCTUNIT VALUES (1, 'NOS');
INSERT INTO PDGRP_PRODUCTGROUP VALUES (1, 'EQ', 'D');
INSERT INTO MACHINF_MACHINEINFO VALUES (3, 'Machine 3');
INSERT INTO VEND_VENDOR VALUES (1, 'Vendor', 1, 1, 1);
INSERT INTO INT2_INTEG3MST VALUES (2, 'Integ two');
INSERT INTO REG_REGIONMST VALUES (1, 'SOUTH');
INSERT INTO STATE_STATEMST VALUES (1, 'KARNATAKA');
INSERT INTO TECH_TECH2MST VALUES (1, 'Tech');
INSERT INTO BRAND_BRAND VALUES (1, 'Brand');
INSERT INTO BASP_BASICSPEC VALUES (1, 'Spec');
";

        [Fact]
        public void getExchangeparameter_lists_the_years_exchanges_with_their_lookups()
        {
            Velmera.branomex loSession = TestSession.Open(mcExchanges);
            // Mode 1 with empty arguments returns only the two 2024 exchanges.
            DataTable loTable = new AldeRia.branomex().getExchangeparameter(1, 0, "", "", "", "", "", "", loSession);
            Assert.Equal(2, loTable.Rows.Count);
            DataRow loNse = loTable.Select("EXCG_EXCG_SLNO = '7'")[0];
            // For NSE, the missing location gives a single space, the lookup ids come back as
            // strings ("3", "1", "2"), EXCG_DATE is a DateTime and EXCG_NUM1 is a decimal.
            Assert.Equal(new object[] { "LIST A", "Vendor", "SOUTH", " ", "Integ two", "3", "1", "2", new DateTime(2024, 1, 5), 12.5m },
                new[] { loNse["EXLI_LIST"], loNse["VEND_NAME"], loNse["REG_REGION"], loNse["LOC_NAME"], loNse["INT2_NAME"], loNse["EXCG_INST_SLNO"], loNse["EXCG_VEND_SLNO"], loNse["EXCG_INT2_SLNO"], loNse["EXCG_DATE"], loNse["EXCG_NUM1"] });
            // BSE has no institution id, so EXCG_INST_SLNO is a single space.
            Assert.Equal(" ", loTable.Select("EXCG_EXCG_SLNO = '8'")[0]["EXCG_INST_SLNO"]);
            Assert.Equal("ROW COUNT : 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getExchangeparameter_gives_a_default_row_for_a_new_exchange_and_mode_2_needs_its_inner_lookups()
        {
            Velmera.branomex loSession = TestSession.Open(mcExchanges);
            // Code XYZ and name ADD match no exchange, so a default row echoes them back. In that
            // row EXLI_LIST holds the year 2024, STATE_NAME is KARNATAKA, the ids are "0" and
            // EXCG_DATE is DBNull.
            DataTable loTable = new AldeRia.branomex().getExchangeparameter(1, 0, "", "", "", "", "XYZ", "ADD", loSession);
            DataRow loRow = loTable.Rows[0];
            Assert.Equal(new object[] { "XYZ", "ADD", "2024", "KARNATAKA", "0", "0", DBNull.Value },
                new[] { loRow["EXCG_CODE"], loRow["EXCG_NAME"], loRow["EXLI_LIST"], loRow["STATE_NAME"], loRow["EXCG_INST_SLNO"], loRow["EXCG_VEND_SLNO"], loRow["EXCG_DATE"] });
            Assert.Equal("ROW COUNT : 1", loSession.gcErrormessage);

            // Mode 2 returns only NSE, the one exchange with technology, machine and basic-spec
            // rows. It also adds their names as columns.
            loTable = new AldeRia.branomex().getExchangeparameter(2, 0, "", "", "", "", "", "", loSession);
            Assert.Single(loTable.Rows);
            Assert.Equal(new object[] { "NSE", "Tech", "Machine 3", "Spec" }, new[] { loTable.Rows[0]["EXCG_CODE"], loTable.Rows[0]["TECH_TECH"], loTable.Rows[0]["MACHINF_NAME"], loTable.Rows[0]["BASP_NAME"] });
            // In mode 2, an unmatched code gives an empty table instead of a default row.
            Assert.Empty(new AldeRia.branomex().getExchangeparameter(2, 0, "", "", "", "", "XYZ", "", loSession).Rows);
        }

        [Fact]
        public void getfamilysegactivate_lists_the_firms_rates_with_their_type_and_client_and_closes_the_connection()
        {
            // Firm 001 has rate R1 for segment EQ and R2 for FO, and firm 002 has another EQ row.
            // IA_CUSTOMERS holds two rows for client C1 with fund F1.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO BROKERAGE_RATE_CHARGE_MASTER VALUES ('001', 'R1', 'C1', 'F1', 'EQ', 'PCT', 0.25);
INSERT INTO BROKERAGE_RATE_CHARGE_MASTER VALUES ('001', 'R2', 'C2', 'F2', 'FO', 'FLAT', 10);
INSERT INTO BROKERAGE_RATE_CHARGE_MASTER VALUES ('002', 'R1', 'C1', 'F1', 'EQ', 'OTHER', 1);
INSERT INTO IA_CUSTOMERS VALUES ('C1', 'F1', 'Client one');
INSERT INTO IA_CUSTOMERS VALUES ('C1', 'F1', 'Client one again');
");
            // The EQ filter leaves firm 001's R1 as the single row, even though C1 has two
            // customer rows, and the client name comes from the first of them. The status ends
            // with the count 1.
            DataTable loTable = new AldeRia.branomex().getfamilysegactivate(0, 1, "", "", " AND SEGMENT = 'EQ'", "", loSession);
            Assert.Single(loTable.Rows);
            Assert.Equal(new object[] { "PCT", "Client one", "R1", 0.25m }, new[] { loTable.Rows[0]["COMMTYPE"], loTable.Rows[0]["CLIENTNAME"], loTable.Rows[0]["COMMRATEID"], loTable.Rows[0]["COMMRATEVALUE"] });
            Assert.Equal("Brokera Generated - Settled1", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // Without reopening, the method finds the connection closed and returns null with a
            // connection message.
            Assert.Null(new AldeRia.branomex().getfamilysegactivate(0, 1, "", "", "", "", loSession));
            Assert.Equal("Unable to Connect to pNetLiq Database", loSession.gcErrormessage);
        }

        /// <summary>
        /// Order O1 for client C1 with fund F1 has three trades. Trade 1 is a buy on 5 Jan, trade 2
        /// a sell on 6 Jan with null CASH_TRADE and position EC, and trade 3 a buy on 15 Feb. C1's
        /// brokerage type is RETAIL at rate 0.123456 with charge 2. AG1 and T1 are employees.
        /// </summary>
        private const string mcTrades = @"
INSERT INTO INWARD_TRANSACTION_DETAILS (TRANID, FIRM_NUMBER, ORDNO, CLI_CODE, FUND_CODE, CLIENT_NAME, ISSUE_CODE, FC_REMARKS, INITAUTHID, OP_CODE, CLIORDREF, TRADER, OPEN_REP, TRANSACTION_CATEGORY, EXCHANGE, BUY_SEC, ORIG_PRICE, SHARED_PCT, SATDATE, PRINCIPAL, APPLIEDCOMMRATEVALUE, CURRENCY, BUY_SELL, INITIAL_SHARES, RETURN_SHARES, PENDING_SHARES, FINAL_POSTRADE_SHARES, TOTAL_POSTTRADE_SHARES, UPDATED_POSTTRADE_SHARES, POSTTRADE_STATUS_FLAG, TRADER_STATUS_FLAG, AUTH_STATUS_FLAG, TRADE_BALANCE_STATUS, QUANTITY_ORDER_FLAG, FIRM_PNL_FLAG, CASH_TRADE, POSITION_TYPE, PRODCAT, MIC, ASSET_CLASS, ENTITY_MEMBER_NO, CONTRA_BROKER_CODE, ENTITYORPARENTID, LOCATION_CODE, CREATIONTMESTAMP, CREATEDBY, MODIFIEDBY)
VALUES (1, '001', 'O1', 'C1', 'F1', 'Client one', 'INFY', 'first', 'A1', 'OP', 'REF1', 'T1', 'AG1', 'NEW', 'NSE', 'INFY', 100, 50, '05-Jan-2024', 10000, 0.25, 'INR', 'B', 100, 10, 5, 90, 90, 0, '1', '1', '1', '0', 'N', 'N', 'Y', 'C', 'EQ', 'XNSE', 'EQ', 'E1M1', 'CB1', 'M1E1', 'L1', '05-Jan-2024 10:30', 'U1', 'U2');
INSERT INTO INWARD_TRANSACTION_DETAILS (TRANID, FIRM_NUMBER, ORDNO, CLI_CODE, FUND_CODE, CLIENT_NAME, ISSUE_CODE, FC_REMARKS, INITAUTHID, OP_CODE, CLIORDREF, TRADER, OPEN_REP, TRANSACTION_CATEGORY, EXCHANGE, BUY_SEC, ORIG_PRICE, SHARED_PCT, SATDATE, PRINCIPAL, APPLIEDCOMMRATEVALUE, CURRENCY, BUY_SELL, INITIAL_SHARES, RETURN_SHARES, PENDING_SHARES, FINAL_POSTRADE_SHARES, TOTAL_POSTTRADE_SHARES, UPDATED_POSTTRADE_SHARES, POSTTRADE_STATUS_FLAG, TRADER_STATUS_FLAG, AUTH_STATUS_FLAG, TRADE_BALANCE_STATUS, QUANTITY_ORDER_FLAG, FIRM_PNL_FLAG, CASH_TRADE, POSITION_TYPE, PRODCAT, MIC, ASSET_CLASS, ENTITY_MEMBER_NO, CONTRA_BROKER_CODE, ENTITYORPARENTID, LOCATION_CODE, CREATIONTMESTAMP, CREATEDBY, MODIFIEDBY)
VALUES (2, '001', 'O1', 'C1', 'F1', 'Client one', 'INFY', 'second', 'A1', 'OP', 'REF1', 'T1', 'AG1', 'NEW', 'NSE', 'INFY', 100, 50, '05-Jan-2024', 5000, 0.25, 'INR', 'S', 40, 0, 0, 40, 40, 0, '2', '1', '1', '4', 'N', 'N', NULL, 'EC', 'EQ', 'XNSE', 'EQ', 'E1M1', 'CB1', 'M1E1', 'L1', '06-Jan-2024 11:00', 'U1', 'U2');
INSERT INTO INWARD_TRANSACTION_DETAILS (TRANID, FIRM_NUMBER, ORDNO, CLI_CODE, FUND_CODE, CLIENT_NAME, ISSUE_CODE, FC_REMARKS, INITAUTHID, OP_CODE, CLIORDREF, TRADER, OPEN_REP, TRANSACTION_CATEGORY, EXCHANGE, BUY_SEC, ORIG_PRICE, SHARED_PCT, SATDATE, PRINCIPAL, APPLIEDCOMMRATEVALUE, CURRENCY, BUY_SELL, INITIAL_SHARES, RETURN_SHARES, PENDING_SHARES, FINAL_POSTRADE_SHARES, TOTAL_POSTTRADE_SHARES, UPDATED_POSTTRADE_SHARES, POSTTRADE_STATUS_FLAG, TRADER_STATUS_FLAG, AUTH_STATUS_FLAG, TRADE_BALANCE_STATUS, QUANTITY_ORDER_FLAG, FIRM_PNL_FLAG, CASH_TRADE, POSITION_TYPE, PRODCAT, MIC, ASSET_CLASS, ENTITY_MEMBER_NO, CONTRA_BROKER_CODE, ENTITYORPARENTID, LOCATION_CODE, CREATIONTMESTAMP, CREATEDBY, MODIFIEDBY)
VALUES (3, '001', 'O1', 'C1', 'F1', 'Client one', 'INFY', 'late', 'A1', 'OP', 'REF1', 'T1', 'AG1', 'NEW', 'NSE', 'INFY', 100, 50, '05-Jan-2024', 10000, 0.25, 'INR', 'B', 100, 10, 5, 90, 90, 0, '1', '1', '1', '0', 'N', 'N', 'Y', 'C', 'EQ', 'XNSE', 'EQ', 'E1M1', 'CB1', 'M1E1', 'L1', '15-Feb-2024 10:30', 'U1', 'U2');
INSERT INTO ORDER_MASTER VALUES ('O1', 'IA', NULL);
INSERT INTO BROKERAGE_TYPES VALUES ('C1', 'F1', 'EQ', 'XNSE', 'Y', 'INR', 'EQ', 'RETAIL', 'PCT', 0.123456, 2);
INSERT INTO CLIENT_FUND_MASTER (FIRM_NUMBER, CLIENT_CODE, FUND_CODE, ENTITY_NO, MEMBER_NO, ENTITY_NAME, ALT_TRDR_ID, ENABLE_ORDER_TRANSFER, ECN_LOCATIONCODE, ML_LOCATIONCODE, CLI_CODE) VALUES ('001', 'C1', 'F1', 'E1', 'M1', 'Entity one', 'ALT1', 'Y', 'L1', 'L9', 'C1');
INSERT INTO CONTRA_BROKER_INFO VALUES ('RETAIL', 'CB1', 'A');
INSERT INTO EMPLOYEE_MASTER VALUES ('AG1', 'Agent one', NULL, 'AGNT');
INSERT INTO EMPLOYEE_MASTER VALUES ('T1', 'Trader one', 'TRDR', NULL);
INSERT INTO IA_CUSTOMERS VALUES ('C1', 'F1', 'IA client one');
";

        [Fact]
        public void Clientscripbrokerage_mode_4_sums_the_windows_trades_with_their_brokerage_type()
        {
            Velmera.branomex loSession = TestSession.Open(mcTrades);
            // The 1 to 31 January window takes trades 1 and 2 and leaves out trade 3 from 15
            // February.
            DataTable loTable = new AldeRia.branomex().Clientscripbrokerage(4, 0, "", "", "", "", "", "", new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), loSession);
            Assert.Equal(2, loTable.Rows.Count);
            DataRow loBuy = loTable.Select("ORDER_REMARKS = 'first'")[0], loSell = loTable.Select("ORDER_REMARKS = 'second'")[0];
            // For the buy, ACCEPT_SHARES and RECEIVED are its 100 initial shares. BROKERAGE is
            // 0.25 written with six decimals and padded to eleven characters. COMMRATE is 0.123456
            // rounded to 0.1235.
            Assert.Equal(new object[] { "Agent one", "C1", "T1", "Trader one", 100m, 95m, 100m, "   0.250000", "RETAIL", 0.1235m, 2m, "N" },
                new[] { loBuy["AGENTNAME"], loBuy["TRADER"], loBuy["TRADER1"], loBuy["TRADERNAME"], loBuy["ACCEPT_SHARES"], loBuy["POSTTOTACCEPTEDSHARES"], loBuy["RECEIVED"], loBuy["BROKERAGE"], loBuy["ACCTTYPE"], loBuy["COMMRATE"], loBuy["COMMTYPECHARGE"], loBuy["CANCEL_ORDER_FLAG"] });
            // For the sell, ACCEPT_SHARES is 0, while SENT and DELIVERED carry its 40 shares.
            // UPDATETIME is its creation timestamp.
            Assert.Equal(new object[] { 0m, 40m, 40m, new DateTime(2024, 1, 6, 11, 0, 0) }, new[] { loSell["ACCEPT_SHARES"], loSell["SENT"], loSell["DELIVERED"], loSell["UPDATETIME"] });
            Assert.Equal("Brokera Generated - Settled2", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // The connection was closed by the previous call and is not reopened, so the call
            // fails to connect.
            Assert.Null(new AldeRia.branomex().Clientscripbrokerage(4, 0, "", "", "", "", "", "", new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), loSession));
            Assert.Equal("Unable to Connect to pNetLiq Database", loSession.gcErrormessage);
        }

        [Fact]
        public void Clientscripbrokerage_mode_5_names_the_alternate_trader_and_takes_the_brokerage_type_of_the_entity()
        {
            // The extra BROKERAGE_TYPES row is keyed on M1E1, the trades' ENTITYORPARENTID. The
            // window up to 29 February with a buy-only filter gives trades 1 and 3, which makes
            // two rows.
            Velmera.branomex loSession = TestSession.Open(mcTrades + "INSERT INTO BROKERAGE_TYPES VALUES ('M1E1', 'F1', 'EQ', 'XNSE', 'Y', 'INR', 'EQ', 'INST', 'PCT', 0.5, 3);");
            DataTable loTable = new AldeRia.branomex().Clientscripbrokerage(5, 0, "", "", "", " AND b.buy_sell = 'B' ", "", "", new DateTime(2024, 1, 1), new DateTime(2024, 2, 29), loSession);
            Assert.Equal(2, loTable.Rows.Count);
            DataRow loRow = loTable.Rows[0];
            // Mode 5 appends the fund master's alternate trader ALT1 to the agent name and sets it
            // as EMPLOYEEID. It takes the client name from IA_CUSTOMERS and uses the entity's INST
            // rate 0.5 with charge 3.
            Assert.Equal(new object[] { "Agent one-ALT1", "IA client one", "ALT1", "Trader one", "INST", 0.5m, 3m },
                new[] { loRow["AGENTNAME"], loRow["CLIENTNAME"], loRow["EMPLOYEEID"], loRow["TRADERNAME"], loRow["ACCTTYPE"], loRow["COMMRATE"], loRow["COMMTYPECHARGE"] });
            Assert.Equal("Brokera Generated - Settled2", loSession.gcErrormessage);
        }

        [Fact]
        public void Clientscripbrokerage_mode_6_unites_the_mode_4_and_mode_5_rows()
        {
            Velmera.branomex loSession = TestSession.Open(mcTrades);
            // Mode 6 returns the two mode-4 rows, with null EMPLOYEEID and the trade's client
            // name, followed by the two mode-5 rows, and the status reports 4.
            DataTable loTable = new AldeRia.branomex().Clientscripbrokerage(6, 0, "", "", "", "", "", "", new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), loSession);
            Assert.Equal(new[] { null, null, "ALT1", "ALT1" }, TestSession.Column(loTable, "EMPLOYEEID"));
            Assert.Equal(new[] { "Client one", "Client one", "IA client one", "IA client one" }, TestSession.Column(loTable, "CLIENTNAME"));
            Assert.Equal("Brokera Generated - Settled4", loSession.gcErrormessage);
        }

        [Fact]
        public void a_failing_statement_reports_its_line_closes_the_connection_and_is_logged()
        {
            // No seed rows are needed, because every call below fails before reading data.
            Velmera.branomex loSession = TestSession.Open();
            AldeRia.branomex loAlderia = new AldeRia.branomex();
            // The unknown column raises ORA-00904. getBenmaster builds its message with bare
            // newlines and ends it with a positive line number.
            Assert.Null(loAlderia.getBenmaster(1, 0, "", "AND NOSUCH = 1", "", "", loSession));
            Assert.Matches(@"^Error message:\nORA-00904: .*\nAddOn :getBenmaster\nLine Number : [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // getBenmaster left the connection closed, so this method reports that the connection
            // is not open. Its message differs from the connection message of
            // getfamilysegactivate.
            Assert.Null(loAlderia.getScripchgexception(1, 0, "", "", "", loSession));
            Assert.Equal("Connection Not Open", loSession.gcErrormessage);
            loSession.gcConn.Open();
            // Here the filter goes in the third argument, where getExchangeparameter places it
            // into its query. The message may use a CRLF or LF line break.
            Assert.Null(loAlderia.getExchangeparameter(1, 0, " AND NOSUCH = 1", "", "", "", "", "", loSession));
            Assert.Matches(@"^ERROR : ORA-00904: .*\r?\nIN METHOD : getExchangeparameter - Line No : [1-9]\d*$", loSession.gcErrormessage);
            loSession.gcConn.Open();
            // getfamilysegactivate and Clientscripbrokerage share a report-error format that puts
            // the method name directly after "Class Name".
            Assert.Null(loAlderia.getfamilysegactivate(0, 1, "", "", " AND NOSUCH = 1", "", loSession));
            Assert.Matches(@"^Error Found While Generating Report\. ORA-00904: .*\r?\nClass Namegetfamilysegactivate : [1-9]\d*$", loSession.gcErrormessage);
            loSession.gcConn.Open();
            Assert.Null(loAlderia.Clientscripbrokerage(4, 0, "", "", " AND NOSUCH = 1", "", "", "", DateTime.Today, DateTime.Today, loSession));
            Assert.Matches(@"^Error Found While Generating Report\. ORA-00904: .*\r?\nClass NameClientscripbrokerage : [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // The error log records the failing SQL text, including the unknown column name.
            Assert.Contains("NOSUCH", TestSession.ErrorLog(loSession));
        }
    }
}
