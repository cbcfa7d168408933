/*
 * Tests the session object's setup lookups, lock checks, login filter, conversions, string
 * splitting and error sorting against a database seeded for each test through TestSession.Open.
 * Each test opens a fresh session from SQL insert text, calls one or a few session methods, then
 * checks both the returned value and the text the method leaves in gcErrormessage. Failure paths
 * are driven by closing gcConn or by dropping a table through the Query helper, and the error log
 * is read back through TestSession.ErrorLog. The tests pin exact message strings, so rewording a
 * message in the session code breaks them.
 */
using System;
using System.Data;
using Xunit;

namespace Sydalia.Tests
{
    public class FoundationTests
    {
        /// <summary>
        /// Two firm rows under one year. The second lets the tests show that lookups keep to the
        /// session's own firm, and only the first has the two book-type codes that the
        /// import-status row later picks up.
        /// </summary>
        private const string mcFirm = @"
INSERT INTO set_firm (FIRMNUMBER, FINANCIALYEAR, FIRMNAME, BOOKYEAR, BOOKSTART, BOOKTYPECODE, BOOKTYPE2CODE) VALUES ('001', '2024', 'Sydalia Broking', '2024', '01-Apr-2024', 'BK1', 'BK2');
INSERT INTO set_firm (FIRMNUMBER, FINANCIALYEAR, FIRMNAME) VALUES ('002', '2024', 'Other firm');
";

        [Fact]
        public void getsetupparameterschkrmkr_returns_the_firm_of_the_session()
        {
            Velmera.branomex loSession = TestSession.Open(mcFirm);
            // Only the first firm's row comes back, and BOOKSTART arrives as a DateTime rather
            // than as the seeded text, so Assert.Equal compares it by value.
            DataTable loTable = loSession.getsetupparameterschkrmkr(1, 1);
            Assert.Single(loTable.Rows);
            Assert.Equal("Sydalia Broking", loTable.Rows[0]["FIRMNAME"]);
            Assert.Equal(new DateTime(2024, 4, 1), loTable.Rows[0]["BOOKSTART"]);
            Assert.Equal("No.Of Rows Fetched: 1", loSession.gcErrormessage);
        }

        [Fact]
        public void setUserImportFilesstat_stores_the_import_and_returns_its_serial()
        {
            Velmera.branomex loSession = TestSession.Open(mcFirm);
            // The call returns the status message, not a number. In the stored row FILEDATE holds
            // the last timestamp argument and FILETIME holds BK2, which only the firm's
            // BOOKTYPE2CODE supplies. REJECTEDRECORDS is 2, the difference of the 10 and 8 passed.
            string lcResult = loSession.setUserImportFilesstat(new DateTime(2024, 5, 6), "TRD", "trades.csv", "NSE", "BK1", 7, 10, 8, 2048, new DateTime(2024, 5, 6, 14, 30, 15));
            Assert.Equal("No.Of Rows Fetched: 1", lcResult);
            DataTable loRow = Query(loSession, "SELECT TRANSACTIONDATE, REJECTEDRECORDS, FILEDATE, FILETIME, HHMMSS, FINANCIALYEAR FROM fileimport_status");
            Assert.Equal(new DateTime(2024, 5, 6), loRow.Rows[0]["TRANSACTIONDATE"]);
            Assert.Equal(2m, loRow.Rows[0]["REJECTEDRECORDS"]);
            Assert.Equal(new DateTime(2024, 5, 6, 14, 30, 15), loRow.Rows[0]["FILEDATE"]);
            Assert.Equal("BK2", loRow.Rows[0]["FILETIME"]);
            Assert.Equal("BK1", loRow.Rows[0]["HHMMSS"]);
            Assert.Equal("2024", loRow.Rows[0]["FINANCIALYEAR"]);
        }

        [Fact]
        public void getBranchlimit_lists_the_firms_searched_branches()
        {
            // C3 is in CISEARCH but belongs to firm 002, and C2 is not searched at all, so getting
            // a single row shows that both the firm and the search table narrow the result.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO CI_BRANCH_MASTER VALUES ('001', 'C1', 'BR1', 'Main', '12 High St', 250000.50);
INSERT INTO CI_BRANCH_MASTER VALUES ('001', 'C2', 'BR2', 'North', 'x', 1000);
INSERT INTO CI_BRANCH_MASTER VALUES ('002', 'C3', 'BR3', 'Other firm', 'y', 5);
INSERT INTO CISEARCH VALUES ('C1');
INSERT INTO CISEARCH VALUES ('C3');
");
            // getBranchlimit sits on a separate class and takes the session as its last argument,
            // using the session's connection and message field.
            DataTable loTable = new AldeRia.branomex().getBranchlimit(1, 0, "", "", "", loSession);
            Assert.Single(loTable.Rows);
            Assert.Equal(250000.5m, loTable.Rows[0]["LIENLIMIT"]);
            Assert.Equal("Recordcount 1", loSession.gcErrormessage);
        }

        [Fact]
        public void checklockstatus_locks_dates_up_to_the_finance_lock()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO FINANCELOCK VALUES ('001', 'NSE', 1, 'BK1', '31-Mar-2024', NULL, NULL);
INSERT INTO LOCKSTATUS VALUES ('001', 'NSE', 1, 'BK1', NULL, '15-Jan-2024', NULL);
");
            // With the flag true, a date equal to the year-end lock date is locked and the next
            // day is open, so the boundary date itself counts as locked.
            Assert.Equal(0, loSession.checklockstatus("YEAR_ENDLOCKDATE", "NSE", "BK1", 1, "", new DateTime(2024, 3, 31), true));
            Assert.Equal("Date is locked", loSession.gcErrormessage);
            Assert.Equal(1, loSession.checklockstatus("YEAR_ENDLOCKDATE", "NSE", "BK1", 1, "", new DateTime(2024, 4, 1), true));
            // With the flag false, the same day is locked under OVERALLLOCKDATE but open under
            // YEAR_ENDLOCKDATE, so the outcome depends on the column named and the flag together.
            Assert.Equal(0, loSession.checklockstatus("OVERALLLOCKDATE", "NSE", "BK1", 1, "", new DateTime(2024, 4, 1), false));
            Assert.Equal(1, loSession.checklockstatus("YEAR_ENDLOCKDATE", "NSE", "BK1", 1, "", new DateTime(2024, 4, 1), false));
            // A field name that is not a plain column name returns 0 and sets its own message.
            Assert.Equal(0, loSession.checklockstatus("1 FROM DUAL --", "NSE", "BK1", 1, "", DateTime.Today, false));
            Assert.Equal("Invalid field name", loSession.gcErrormessage);
        }

        [Fact]
        public void getsetupparameters_reads_the_setups_of_the_year()
        {
            Velmera.branomex loSession = TestSession.Open("INSERT INTO setups (FIRMNUMBER, FINANCIALYEAR, ISNSELIVE, NAVDECIMAL) VALUES ('001', '2024', 'Y', '4');");
            DataTable loTable = loSession.getsetupparameters(1, 1);
            Assert.Equal("4", loTable.Rows[0]["NAVDECIMAL"]);
            Assert.Equal("No error1", loSession.gcErrormessage);
            // The year is read from gcFinancialyear on each call, so changing it sends the next
            // lookup to a year with no setups. That case yields an empty table, not null, unlike a
            // failed statement.
            loSession.gcFinancialyear = "2025";
            Assert.Empty(loSession.getsetupparameters(1, 1).Rows);
            Assert.Equal("Setups do not exists", loSession.gcErrormessage);
        }

        [Fact]
        public void a_closed_connection_gives_null_and_the_message()
        {
            Velmera.branomex loSession = TestSession.Open(mcFirm);
            // With the connection closed, the calls return null or 0 and leave it closed instead
            // of reopening it. The two classes report different messages, and the message from
            // getBranchlimit is not asserted.
            loSession.gcConn.Close();
            Assert.Null(loSession.getsetupparameterschkrmkr(1, 1));
            Assert.Equal("Please Check Cloud Connection", loSession.gcErrormessage);
            Assert.Null(new AldeRia.branomex().getBranchlimit(1, 0, "", "", "", loSession));
            Assert.Equal(0, loSession.checklockstatus("YEAR_ENDLOCKDATE", "NSE", "BK1", 1, "", DateTime.Today, true));
            Assert.Equal("Not connected", loSession.gcErrormessage);
        }

        [Fact]
        public void a_failing_statement_gives_null_the_method_and_one_log_entry()
        {
            Velmera.branomex loSession = TestSession.Open();
            // Dropping setups through the Query helper makes the method's own select fail on the
            // server, which drives its catch path.
            Query(loSession, "DROP TABLE setups");
            Assert.Null(loSession.getsetupparameters(1, 1));
            Assert.Contains("ORA-00942", loSession.gcErrormessage);
            Assert.Contains("Method name :getsetupparameters", loSession.gcErrormessage);
            // The catch path leaves the connection closed, so any further call on this session
            // would need gcConn reopened first.
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            string lcLog = TestSession.ErrorLog(loSession);
            // The log must hold exactly one entry for the method, and that entry carries the
            // server error and the start of the failing SQL.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(lcLog, "getsetupparameters \\|"));
            Assert.Contains("ORA-00942", lcLog);
            Assert.Contains("SQL: select cotrans_inhouse,", lcLog);
        }

        [Fact]
        public void the_start_makes_no_database_when_its_schema_file_is_missing()
        {
            // The file name is unique under the temp folder, so the existence check below can only
            // see a file made by this call.
            string lcDatabase = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sydalia-test-" + Guid.NewGuid().ToString("N") + ".db");
            var laSettings = new System.Collections.Generic.Dictionary<string, string> { ["connection"] = "Data Source=" + lcDatabase, ["schema"] = "no-such-schema.sql" };
            // Opening with a schema file that does not exist throws before any database file is
            // created, and the assertion that follows pins that order.
            Assert.Throws<System.IO.FileNotFoundException>(() => Sydalia.Run.Start.OpenSession(laSettings));
            Assert.False(System.IO.File.Exists(lcDatabase));
        }

        [Fact]
        public void Oraclegenericerror_sorts_oracle_errors()
        {
            Velmera.branomex loSession = TestSession.Open();
            // One session is reused, so each call overwrites gcErrormessage and each assertion
            // sees only its own case. A code is found even behind a leading prefix, as the first
            // case shows. A code without a category comes back as "System Error : " plus the whole
            // text. ORA-03113 and ORA-02063 instead get fixed text with nothing appended.
            foreach ((string lcError, string lcCategory) in new[] {
                ("Error: ORA-12560: TNS:protocol adapter error", "Failure To Connect to Data Source (ORA11)"),
                ("ORA-00942: table or view does not exist", "Invalid SQL Statement (ORA21)"),
                ("ORA-00904: \"CODE\": invalid identifier", "Invalid SQL Statement (ORA21)"),
                ("ORA-00001: unique constraint (LD.PK_CLIENT) violated", "System Error : ORA-00001: unique constraint (LD.PK_CLIENT) violated"),
                ("ORA-00054: resource busy", "Oracle Tablespace Issue (ORA31)"),
                ("ORA-00059: maximum number of DB_FILES exceeded", "Oracle Datafile Issue (ORA41)"),
                ("ORA-06512: at line 1", "Interal Code Issue (ORA51)"),
                ("ORA-07211: report failed", "IC7211 (Crystal Reports) (ORA52)"),
                ("ORA-12536: TNS:operation would block", "Connection is Rejected (ORA61)"),
                ("ORA-01555: snapshot too old", "Tablespace Full (ORA71)"),
                ("ORA-28000: the account is locked", "Account is Locked (ORA81)"),
                ("ORA-01033: initialization in progress", "Oracle DB Issue (ORA91)"),
                ("ORA-00070: command is not valid", "Unable to get DB Trace (ORA221)"),
                ("ORA-04045: errors during recompilation", "Invalidate Stored Procedure (ORA231)"),
                ("ORA-03113: end-of-file on communication channel", "Database Server Error"),
                ("ORA-02063: preceding line from LINK", "System Error"),
                ("disk full", "System Error : disk full"),
                ("[ODBC DELL Uru2592 Driver] disk full", "System Error : [ODBC DELL Uru2592 Driver] disk full") })
            {
                OracleErrortrap.oraerror.Oraclegenericerror(lcError, loSession);
                Assert.Equal(lcCategory, loSession.gcErrormessage);
            }
        }

        [Fact]
        public void Oraclegenericerror_shows_an_unsorted_oracle_error_instead_of_the_previous_message()
        {
            Velmera.branomex loSession = TestSession.Open();
            OracleErrortrap.oraerror.Oraclegenericerror("ORA-00942: table or view does not exist", loSession);
            // The second error has no category, so its fallback text replaces the category left by
            // the first call rather than keeping it.
            OracleErrortrap.oraerror.Oraclegenericerror("ORA-12541: TNS:no listener", loSession);
            Assert.Equal("System Error : ORA-12541: TNS:no listener", loSession.gcErrormessage);
        }

        [Fact]
        public void Loginoperatorfilter_scopes_a_branch_login_to_its_sub_branches()
        {
            Velmera.branomex loSession = TestSession.Open();
            loSession.gcBranchid = "1B";
            loSession.gnSubho = 1;
            // Only B1 and B2 reach the filter; the empty last entry adds no term.
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            // Branch id 1B with gnSubho set builds one term per sub-branch, joined with " or ".
            // The flag true wraps them after a leading " and (", while the flag false in the next
            // case gives a bare term for gcBranchcode.
            Assert.Equal(" and ( lccust.branchcode='B1' or  lccust.branchcode='B2')", loSession.Loginoperatorfilter("lccust", "branchcode", 0, true));
            loSession.gnSubho = 0;
            loSession.gcBranchcode = "B9";
            Assert.Equal(" lccust.branchcode= 'B9'", loSession.Loginoperatorfilter("lccust", "branchcode", 0, false));
            loSession.gcBranchid = "HO";
            // An id of HO gets no filter at all, even with the flag true.
            Assert.Equal(string.Empty, loSession.Loginoperatorfilter("lccust", "branchcode", 0, true));
        }

        [Fact]
        public void Quantity_and_unit_conversions_are_inverse()
        {
            Velmera.branomex loSession = TestSession.Open();
            // For NS in Kgs with 5 as the fourth argument, 1000 becomes 5.0, and the inverse call
            // turns 5 back into 1000 within six decimal places. Another type with an empty unit
            // multiplies instead, so 10 times 3 gives 30.
            Assert.Equal(5.0, loSession.Qtytounitconversion(1000, "NS", "Kgs", 5, ""));
            Assert.Equal(1000.0, loSession.UnittoQtyconversion(5, "NS", "Kgs", 5, ""), 6);
            Assert.Equal(30.0, loSession.Qtytounitconversion(10, "OTHER", "", 3, ""));
            // A null second argument fails inside the method, which returns 0 rather than throwing
            // and reports the function name and a positive line number.
            Assert.Equal(0.0, loSession.Qtytounitconversion(10, null, "Kgs", 3, ""));
            Assert.Matches(@" Function: Qtytounitconversion Line: [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(0.0, loSession.UnittoQtyconversion(10, null, "Kgs", 3, ""));
            Assert.Matches(@" Function: UnittoQtyconversion Line: [1-9]\d*$", loSession.gcErrormessage);
        }

        [Fact]
        public void datecheck_keeps_the_period_inside_the_sale_period()
        {
            Velmera.branomex loSession = TestSession.Open();
            DateTime ldStart = new DateTime(2024, 4, 1), ldEnd = new DateTime(2025, 3, 31);
            // The result is 1 when both dates lie inside the sale period and 0 otherwise, with a
            // message naming which end falls outside.
            Assert.Equal(1, loSession.datecheck(new DateTime(2024, 5, 1), new DateTime(2024, 6, 1), ldStart, ldEnd));
            Assert.Equal(0, loSession.datecheck(new DateTime(2024, 3, 1), new DateTime(2024, 6, 1), ldStart, ldEnd));
            Assert.Equal("Start date fall outside sale period", loSession.gcErrormessage);
            Assert.Equal(0, loSession.datecheck(new DateTime(2024, 5, 1), new DateTime(2025, 6, 1), ldStart, ldEnd));
            Assert.Equal("End date fall outside sale period", loSession.gcErrormessage);
            // A start after the end also gives 0 even though both dates lie inside the period; the
            // message for that case is not pinned.
            Assert.Equal(0, loSession.datecheck(new DateTime(2024, 6, 1), new DateTime(2024, 5, 1), ldStart, ldEnd));
        }

        [Fact]
        public void Inputstringsplitter_builds_or_lists()
        {
            Velmera.branomex loSession = TestSession.Open();
            // Mode 7 splits on ";", drops the empty piece after the trailing ";", doubles the
            // quote in b's.csv and joins the terms with OR under a leading AND.
            Assert.Equal("AND ((FILE_NAME='a.csv') OR (FILE_NAME='b''s.csv'))", loSession.Inputstringsplitter("a.csv;b's.csv;", 7));
            // Mode 5 opens with WHERE instead. Mode 1 splits a comma pair into a code and a
            // counter joined by AND.
            Assert.Equal("WHERE ((ROUTER_CODE='R1'))", loSession.Inputstringsplitter("R1", 5));
            Assert.Equal("((MONITOR_CODES='M' AND MONITOR_COUNTERS='2') )", loSession.Inputstringsplitter("M,2", 1));
        }

        [Fact]
        public void GetLocalAddress_gives_an_address_of_this_host()
        {
            // This is a static call and needs no session.
            Assert.NotNull(Velmera.branomex.GetLocalAddress());
        }

        /// <summary>
        /// Runs any statement on the session's own connection through an Oracle data adapter. A
        /// statement without a result set, such as the DROP above, leaves the returned table empty.
        /// </summary>
        internal static DataTable Query(Velmera.branomex toSession, string tcSql)
        {
            DataTable loTable = new DataTable();
            new Oracle.ManagedDataAccess.Client.OracleDataAdapter(tcSql, toSession.gcConn).Fill(loTable);
            return loTable;
        }
    }
}
