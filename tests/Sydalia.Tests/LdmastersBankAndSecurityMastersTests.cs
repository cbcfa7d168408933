/*
 * Tests the Ldmasters.branomex queries for settlement shortfalls, matched instruments, ISINs,
 * reason codes, banks, cheque books, exchange book types and families. Each test seeds a database
 * through TestSession.Open with INSERT scripts. It then calls a query with a mode number and raw
 * SQL filter and order fragments, and checks the DataTable, the status text left in gcErrormessage
 * and sometimes the connection state. Some calls leave gcConn closed, so tests that make another
 * call reopen it first. The last test shows that a dropped table gives null with a message and log
 * entry naming the method, and a closed connection gives a method-specific fixed message.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>The bank, cheque book, family, instrument and ISIN masters of Ldmasters.branomex.</summary>
    public class LdmastersBankAndSecurityMastersTests
    {
        /// <summary>
        /// Shared by both shortfall tests. Firm 001 has live rows in years 2024 (R1, R4) and 2023
        /// (R2), firm 002 has R5, and R3 sits only in the deleted table. Both counterparties use
        /// code CP1, so the expected name shows the join is scoped by firm. R4 points at CP9, which
        /// has no counterparty row, yet R4 is still expected with a null name.
        /// </summary>
        private const string mcShortfalls = @"
INSERT INTO counterparty VALUES ('001', 'CP1', 'Alpha Securities');
INSERT INTO counterparty VALUES ('002', 'CP1', 'Other firm party');
INSERT INTO setteleshortfall VALUES ('001', 'R1', 'B1', 2024, 'S100', 1500.5, 'MB1', 'CP1', 1, 0, NULL, '05-Jan-2024');
INSERT INTO setteleshortfall VALUES ('001', 'R2', 'B2', 2023, 'S101', 10, 'MB1', 'CP1', 1, 0, NULL, NULL);
INSERT INTO setteleshortfall VALUES ('001', 'R4', 'B2', 2024, 'S103', 30, 'MB2', 'CP9', 1, 0, NULL, NULL);
INSERT INTO setteleshortfall VALUES ('002', 'R5', 'B1', 2024, 'S104', 40, 'MB1', 'CP1', 1, 0, NULL, NULL);
INSERT INTO setteleshortfall_deleted VALUES ('001', 'R3', 'B1', 2024, 'S102', 20, 'MB1', 'CP1', 0, 1, 'ADMIN', '06-Jan-2024');
";

        /// <summary>
        /// Of the five families, only FAM1, FAM2 and FAM4 belong to firm 001 and have status 1.
        /// FAM3 is closed with a real closing date, and FAM5 belongs to firm 002, which the
        /// branch-scope test expects to reappear.
        /// </summary>
        private const string mcFamilies = @"
INSERT INTO PS_RCIFILE5 VALUES ('001', 'B1', 1, 'FAM1', 'Shah family', 1, 'W1', 5000, 'IND', to_date('01/01/1901','dd/mm/yyyy'));
INSERT INTO PS_RCIFILE5 VALUES ('001', 'B2', 2, 'FAM2', 'Mehta family', 1, 'W2', 6000, 'IND', to_date('01/01/1901','dd/mm/yyyy'));
INSERT INTO PS_RCIFILE5 VALUES ('001', 'B3', 4, 'FAM4', 'Rao family', 1, 'W4', 100, 'IND', to_date('01/01/1901','dd/mm/yyyy'));
INSERT INTO PS_RCIFILE5 VALUES ('001', 'B1', 3, 'FAM3', 'Closed family', 0, 'W3', 0, 'IND', '31-Mar-2023');
INSERT INTO PS_RCIFILE5 VALUES ('002', 'B1', 5, 'FAM5', 'Other firm', 1, 'W5', 0, 'IND', to_date('01/01/1901','dd/mm/yyyy'));
";


        [Fact]
        public void getBillprefix_lists_the_years_shortfalls_with_their_counterparty()
        {
            Velmera.branomex loSession = TestSession.Open(mcShortfalls);
            // The order fragment uses the alias a, so it is appended as raw SQL to the method's
            // query. Mode 1 keeps only firm 001's 2024 rows, so R2 (2023) and R5 (firm 002) drop
            // out.
            DataTable loTable = new Ldmasters.branomex().getBillprefix(1, 0, "", " order by a.firmrefno", "", loSession);
            Assert.Equal(new[] { "R1", "R4" }, TestSession.Column(loTable, "FIRMREFNO"));
            Assert.Equal("Alpha Securities", loTable.Rows[0]["COUNTERPARTYNAME"]);
            // R4 has no counterparty row, so it still comes back with DBNull as its name.
            Assert.Equal(DBNull.Value, loTable.Rows[1]["COUNTERPARTYNAME"]);
            Assert.Equal(1500.5m, loTable.Rows[0]["SETTELESHORTFALL"]);
            Assert.Equal(new DateTime(2024, 1, 5), loTable.Rows[0]["LOCKDT"]);
            // The status text carries the number of rows returned.
            Assert.Equal("Data Count: 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getBillprefix_modes_read_the_deleted_shortfalls_and_the_plain_list()
        {
            Velmera.branomex loSession = TestSession.Open(mcShortfalls);
            // Mode 2 reads the deleted table, so only R3 and its LOCKBY user come back.
            DataTable loDeleted = new Ldmasters.branomex().getBillprefix(2, 0, "", "", "", loSession);
            Assert.Equal(new[] { "R3" }, TestSession.Column(loDeleted, "FIRMREFNO"));
            Assert.Equal("ADMIN", loDeleted.Rows[0]["LOCKBY"]);
            // Mode 3 with a B2 branch filter returns R4 but not R2, which is also in B2, so the
            // year filter still applies in this mode. The missing name column shows that the
            // counterparty is not joined.
            DataTable loPlain = new Ldmasters.branomex().getBillprefix(3, 0, "", " and branchcd='B2'", "", loSession);
            Assert.Equal(new[] { "R4" }, TestSession.Column(loPlain, "FIRMREFNO"));
            Assert.False(loPlain.Columns.Contains("COUNTERPARTYNAME"));
        }

        [Fact]
        public void getInstrument_lists_the_firms_client_matches_with_their_names()
        {
            // M1 is the only firm 001 match whose client code has a custclientmaster row (id 77).
            // M2 has no client and M3 belongs to firm 002, and neither is expected.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO counterparty VALUES ('001', 'CP1', 'Alpha Securities');
INSERT INTO dealingmember VALUES ('001', 'DM1', 'Dealer One');
INSERT INTO scripmaster (FIRMCD, ISINNO, MARKET_TYPE, UNDERLYING, SYMBOL, SERIESNAME, EXPIRY_DATE, ACTIVE_STATUS) VALUES ('001', 'INE001', 'E', 'ABC', 'ABC', 'EQ', NULL, 'A');
INSERT INTO custclientmaster VALUES (77, '001', 'CL1');
INSERT INTO matchedtranmaster VALUES ('001', 'M1', 'CP1', 'DM1', 'EQ', 'INE001', 'ABC', 100, 1, 2, 3, 0, 'NSE', 'X1', 'B1', 'C1', 'CL1', '10-Jan-2024', '11-Jan-2024', 'MR1', 'ADMIN');
INSERT INTO matchedtranmaster VALUES ('001', 'M2', 'CP1', 'DM1', 'EQ', 'INE001', 'ABC', 100, 1, 2, 3, 0, 'NSE', 'X2', 'B1', 'C1', NULL, '10-Jan-2024', '10-Jan-2024', 'MR2', 'ADMIN');
INSERT INTO matchedtranmaster VALUES ('002', 'M3', 'CP1', 'DM1', 'EQ', 'INE001', 'ABC', 100, 1, 2, 3, 0, 'NSE', 'X3', 'B1', 'C1', 'CL1', '10-Jan-2024', '10-Jan-2024', 'MR3', 'ADMIN');
");
            DataTable loTable = new Ldmasters.branomex().getInstrument(1, 0, "", "", " order by firmrefno", "", loSession);
            Assert.Equal(new[] { "M1" }, TestSession.Column(loTable, "FIRMREFNO"));
            DataRow loRow = loTable.Rows[0];
            // SYMBOL is built as symbol, hyphen, series.
            Assert.Equal("ABC-EQ", loRow["SYMBOL"]);
            Assert.Equal("Alpha Securities", loRow["COUNTERPARTYNAME"]);
            Assert.Equal("Dealer One", loRow["DEALINGMEMBERNAME"]);
            Assert.Equal(77m, loRow["ID"]);
            // CREATIONDT comes from the second of M1's two date columns.
            Assert.Equal(new DateTime(2024, 1, 11), loRow["CREATIONDT"]);
            Assert.Equal("Data Count: 1", loSession.gcErrormessage);

            // A filter that matches nothing returns null rather than an empty table. It also sets
            // "No Data Found." and leaves the connection closed, even though the earlier
            // successful call left it usable.
            Assert.Null(new Ldmasters.branomex().getInstrument(1, 0, "", " and a.branchcd='B9'", "", "", loSession));
            Assert.Equal("No Data Found.", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        [Fact]
        public void getIsinmaster_lists_live_contracts_series_and_equities()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO scripmaster (FIRMCD, ISINNO, MARKET_TYPE, UNDERLYING, SYMBOL, SERIESNAME, EXPIRY_DATE, ACTIVE_STATUS) VALUES ('001', 'INE001', 'E', 'ABC', 'ABC', 'EQ', NULL, 'A');
INSERT INTO scripmaster (FIRMCD, ISINNO, MARKET_TYPE, UNDERLYING, SYMBOL, SERIESNAME, EXPIRY_DATE, ACTIVE_STATUS) VALUES ('001', 'INE002', 'F', 'NIFTY', 'NIFTYFUT', 'FUT', '30-Dec-2099', 'A');
INSERT INTO scripmaster (FIRMCD, ISINNO, MARKET_TYPE, UNDERLYING, SYMBOL, SERIESNAME, EXPIRY_DATE, ACTIVE_STATUS) VALUES ('001', 'INE003', 'F', 'NIFTY', 'NIFTYOLD', 'FUT', '30-Dec-2000', 'A');
INSERT INTO scripmaster (FIRMCD, ISINNO, MARKET_TYPE, UNDERLYING, SYMBOL, SERIESNAME, EXPIRY_DATE, ACTIVE_STATUS) VALUES ('001', 'INE005', 'O', 'NIFTY', 'NIFTYOPT', 'OPT', '30-Dec-2099', 'I');
INSERT INTO scripmaster (FIRMCD, ISINNO, MARKET_TYPE, UNDERLYING, SYMBOL, SERIESNAME, EXPIRY_DATE, ACTIVE_STATUS) VALUES ('001', 'INE004', 'N', 'GSEC', 'GSEC1', 'NC', '30-Dec-2030', 'A');
INSERT INTO scripmaster (FIRMCD, ISINNO, MARKET_TYPE, UNDERLYING, SYMBOL, SERIESNAME, EXPIRY_DATE, ACTIVE_STATUS) VALUES ('001', 'INE006', 'N', 'GSEC', 'GSEC2', 'NC', '30-Dec-2030', 'A');
INSERT INTO series VALUES ('001', 'GSEC1', '30-Dec-2030', 'N');
");
            DataTable loTable = new Ldmasters.branomex().getIsinmaster(1, 0, "", "", " order by symbol", "", 0, loSession);
            Assert.Equal(new[] { "ABC", "GSEC1", "NIFTYFUT" }, TestSession.Column(loTable, "SYMBOL"));
            Assert.Equal(DBNull.Value, loTable.Rows[0]["EXPIRY_DATE"]);
            Assert.Equal(new DateTime(2099, 12, 30), loTable.Rows[2]["EXPIRY_DATE"]);
            // Ascending by expiry, the null expiry of ABC sorts last, as Oracle does by default.
            loTable = new Ldmasters.branomex().getIsinmaster(1, 0, "", "", " order by expiry_date", "", 0, loSession);
            Assert.Equal(new[] { "GSEC1", "NIFTYFUT", "ABC" }, TestSession.Column(loTable, "SYMBOL"));
            // The filter is passed through unchanged and LIKE is case-sensitive, so lowercase
            // 'nifty%' matches nothing.
            Assert.Empty(new Ldmasters.branomex().getIsinmaster(1, 0, "", " where symbol like 'nifty%'", "", "", 0, loSession).Rows);
            Assert.Equal(new[] { "NIFTYFUT" }, TestSession.Column(new Ldmasters.branomex().getIsinmaster(1, 0, "", " where symbol like 'NIFTY%'", "", "", 0, loSession), "SYMBOL"));
            // Oracle treats an empty string as null, so ltrim(symbol, 'ABC') is null only for
            // symbols made entirely of A, B and C characters. Here that leaves only ABC.
            Assert.Equal(new[] { "ABC" }, TestSession.Column(new Ldmasters.branomex().getIsinmaster(1, 0, "", " where ltrim(symbol, 'ABC') is null", "", "", 0, loSession), "SYMBOL"));
        }

        [Fact]
        public void getdpreason_lists_the_active_reasons_in_code_order()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO dpreasoncode VALUES ('R2', 'Pledge', 1);
INSERT INTO dpreasoncode VALUES ('R1', 'Transfer', 1);
INSERT INTO dpreasoncode VALUES ('R3', 'Old', 0);
");
            // R3 is inactive and dropped. The rest are ordered by code even though R2 was inserted
            // first, and REASON is code, hyphen, description.
            DataTable loTable = new Ldmasters.branomex().getdpreason(1, 0, "", "", "", "", loSession);
            Assert.Equal(new[] { "R1-Transfer", "R2-Pledge" }, TestSession.Column(loTable, "REASON"));
            Assert.Equal("Data Count: 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getBankmaster_numbers_the_firms_banks_and_their_storage_files()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO PS_cmmbank VALUES ('001', 20, 'HDFC', 'HDFC Bank');
INSERT INTO PS_cmmbank VALUES ('001', 10, 'SBI', 'State Bank');
INSERT INTO PS_cmmbank VALUES ('002', 5, 'AXIS', 'Axis Bank');
");
            // Only firm 001's banks are returned, ordered by bank id: SBI (10) before HDFC (20).
            DataTable loTable = new Ldmasters.branomex().getBankmaster(1, 0, "", "", "", 0, loSession);
            Assert.Equal(new[] { "SBI", "HDFC" }, TestSession.Column(loTable, "BANKCODE"));
            // Row 1 is the bank with id 20. Its SERIALNO is 2, which matches its 1-based position
            // in the result.
            Assert.Equal(new[] { "F52", "F02", "F02", "F02", "2" }, new[] { "STORAGEFILE", "STORAGECHQI", "STORAGECHQR", "STORAGESIGN", "SERIALNO" }.Select(c => Convert.ToString(loTable.Rows[1][c])));
            // The wording of this status text differs from the shortfall and instrument queries.
            Assert.Equal("No.of records found=2", loSession.gcErrormessage);
        }

        [Fact]
        public void getBankmaster_modes_filters_and_the_first_hundred_rows()
        {
            // Seeds 101 banks with ids 1 to 101 for firm 001.
            Velmera.branomex loSession = TestSession.Open(string.Concat(Enumerable.Range(1, 101).Select(n => "INSERT INTO PS_cmmbank VALUES ('001', " + n + ", 'B" + n + "', 'Bank " + n + "');\n")));
            // Mode 1 stops at 100 rows.
            Assert.Equal(100, new Ldmasters.branomex().getBankmaster(1, 0, "", "", "", 0, loSession).Rows.Count);
            // Mode -2 with bankid > 98 returns ids 99, 100 and 101, so id 101 past the first
            // hundred is included. These rows have storage files F51 to F53 and no STORAGESIGN
            // column.
            DataTable loOther = new Ldmasters.branomex().getBankmaster(-2, 0, "", " and bankid > 98", "", 0, loSession);
            Assert.Equal(new[] { "F51", "F52", "F53" }, TestSession.Column(loOther, "STORAGEFILE"));
            Assert.False(loOther.Columns.Contains("STORAGESIGN"));
            // No matching bank returns null while still reporting a count of 0.
            Assert.Null(new Ldmasters.branomex().getBankmaster(1, 0, "", " and bankid > 500", "", 0, loSession));
            Assert.Equal("No.of records found=0", loSession.gcErrormessage);
        }

        [Fact]
        public void getChqbook_lists_the_accounts_with_their_type_and_bank()
        {
            // Firm 002 reuses bank id 10 and account type 1 with other names. Because of that, the
            // expected Current and State Bank values show that both lookups are scoped to firm
            // 001.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO PS_cmmbank VALUES ('001', 10, 'SBI', 'State Bank');
INSERT INTO PS_cmmbank VALUES ('002', 10, 'SBI', 'Other firm bank');
INSERT INTO PS_CMMBANKACCTY VALUES ('001', 1, 'Current');
INSERT INTO PS_CMMBANKACCTY VALUES ('002', 1, 'Savings');
INSERT INTO PS_CMMBANKACC VALUES ('001', 10, 'SBI01', 'SBI Fort', '1234567', 1, 'V', 1);
INSERT INTO PS_CMMBANKACC VALUES ('002', 10, 'SBI02', 'SBI Other', '7654321', 1, 'V', 1);
");
            DataTable loTable = new Ldmasters.branomex().getChqbook(1, 0, "", "", "", loSession);
            Assert.Equal(new[] { "SBI01" }, TestSession.Column(loTable, "BANKCODE"));
            Assert.Equal("Current", loTable.Rows[0]["ACCTYPE"]);
            Assert.Equal("State Bank", loTable.Rows[0]["BANKNAME1"]);
            Assert.Equal("No.of records found=1", loSession.gcErrormessage);
            // The empty result returns null with a differently worded status text from the success
            // case.
            Assert.Null(new Ldmasters.branomex().getChqbook(1, 0, "", " and a.activesw = 0", "", loSession));
            Assert.Equal("No.of records =0", loSession.gcErrormessage);
        }

        [Fact]
        public void getExchangebooktype_lists_the_firms_book_types_with_their_row_ids()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO PS_cmmexappty VALUES ('001', 1, 11, 'B', 'NSE Cash', 'NSEC', 'IR1', 'DR1', 5, 1, 3, 0, 9);
INSERT INTO PS_cmmexappty VALUES ('002', 2, 12, 'B', 'BSE Cash', 'BSEC', 'IR2', 'DR2', 6, 1, 3, 0, 9);
");
            // Only firm 001's book type is returned, and ROWID comes first as column 0.
            DataTable loTable = new Ldmasters.branomex().getExchangebooktype(0, "", loSession);
            Assert.Equal(new[] { "NSEC" }, TestSession.Column(loTable, "SHORTNAME"));
            Assert.Equal("ROWID", loTable.Columns[0].ColumnName);
            Assert.Equal("No.of records found=1", loSession.gcErrormessage);
        }

        [Fact]
        public void getFamilymaster_lists_the_open_families()
        {
            Velmera.branomex loSession = TestSession.Open(mcFamilies);
            // Only the three open firm 001 families come back, and the call leaves the connection
            // closed.
            DataTable loTable = new Ldmasters.branomex().getFamilymaster(0, 2, "", loSession);
            Assert.Equal(new[] { "FAM1", "FAM2", "FAM4" }, TestSession.Column(loTable, "FMLYCODE"));
            Assert.Equal("No.of records found=3", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        [Fact]
        public void getFamilymaster_scopes_a_branch_login_to_its_branches()
        {
            Velmera.branomex loSession = TestSession.Open(mcFamilies);
            // With this branch id and gnSubho set to 1, the test expects rows from the branches
            // listed in gaSubbranchho. FAM4 in B3 drops out, while FAM5 of firm 002 in B1 is
            // expected.
            loSession.gcBranchid = "81";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            Assert.Equal(new[] { "FAM1", "FAM2", "FAM5" }, TestSession.Column(new Ldmasters.branomex().getFamilymaster(0, -1, "", loSession), "FMLYCODE"));
            // The previous call closed the connection, so it is reopened before the next one.
            loSession.gcConn.Open();
            // With gnSubho cleared, the scope narrows to the single gcBranchcode, so only FAM2 in
            // B2 remains.
            loSession.gnSubho = 0;
            loSession.gcBranchcode = "B2";
            Assert.Equal(new[] { "FAM2" }, TestSession.Column(new Ldmasters.branomex().getFamilymaster(0, 3, "", loSession), "FMLYCODE"));
            loSession.gcConn.Open();
            // With this other branch id, the same three open families as the unscoped call come
            // back.
            loSession.gcBranchid = "8888";
            Assert.Equal(3, new Ldmasters.branomex().getFamilymaster(0, 5, "", loSession).Rows.Count);
        }

        [Fact]
        public void a_closed_connection_or_a_failing_statement_gives_null_and_the_message()
        {
            // Opened with no seed script, so the tables exist but are empty.
            Velmera.branomex loSession = TestSession.Open();
            FoundationTests.Query(loSession, "DROP TABLE dpreasoncode");
            // Dropping the table makes the statement fail. The method returns null, and its
            // message holds the database error, the method name and a line number that matches the
            // one written to the error log.
            Assert.Null(new Ldmasters.branomex().getdpreason(1, 0, "", "", "", "", loSession));
            Assert.Contains("ORA-00942", loSession.gcErrormessage);
            Assert.Contains("Function Name::getdpreason", loSession.gcErrormessage);
            Assert.Contains("[getdpreason]", TestSession.ErrorLog(loSession));
            Assert.EndsWith("Line No.::" + TestSession.LoggedLine(loSession), loSession.gcErrormessage);
            // The failed call left the connection closed, so this query stops with its own
            // closed-connection message.
            Assert.Null(new Ldmasters.branomex().getBillprefix(1, 0, "", "", "", loSession));
            Assert.Equal("Connection Dead.", loSession.gcErrormessage);

            loSession.gcConn.Open();
            FoundationTests.Query(loSession, "DROP TABLE PS_cmmexappty");
            Assert.Null(new Ldmasters.branomex().getExchangebooktype(0, "", loSession));
            // The message layout ("Method:" and "Line No" with no separator) is specific to this
            // method.
            Assert.Contains("Method:getExchangebooktype", loSession.gcErrormessage);
            Assert.EndsWith("Line No" + TestSession.LoggedLine(loSession), loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // Each method words the closed-connection case differently; here it is "Connection to
            // database failed".
            Assert.Null(new Ldmasters.branomex().getBankmaster(1, 0, "", "", "", 0, loSession));
            Assert.Equal("Connection to database failed", loSession.gcErrormessage);
        }
    }
}
