/*
 * xUnit tests for four query methods of AldeRia.branomex: getcompanylisttable,
 * getServicetaxPayable, getAccountlisttable and getCollateraldetails. Each runs against a session
 * built by TestSession.Open from an SQL insert script. Each group has its own seed constant and,
 * for three of the methods, a helper that fixes the arguments not under test. Tests check returned
 * columns and values, the status text left in gcErrormessage and the connection state after a
 * call. Failure tests also check the error-message format and the error log. Several tests change
 * session fields such as gcBranchid, gnSubho and the sub-branch arrays between calls to alter
 * which rows come back.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    public class AldeRiaAccountsTests
    {
        /// <summary>
        /// Seeds two companies, C1 OPEN and C2 SHUT, and two sd7 account rows for events E1 and E2.
        /// It also adds three Projects rows, two of them with a null INVENTORY, and one row in each
        /// of sd3, sd4, sd8, sd10, sd11 and sd12 for event E1 only.
        /// </summary>
        private const string mcCompanies = @"
INSERT INTO ""001MPQ_256"" (COMPANY, NAME, FUNCTION, STATUS, DEPARTMENT, EVENT, DATE_ADDED, VAL_1TX) VALUES ('C1', 'Alpha', '001MPQ_256', 'OPEN', 'Sales', 'E1', '05-Jan-2024', 'Stems');
INSERT INTO ""001MPQ_256"" (COMPANY, NAME, FUNCTION, STATUS, DEPARTMENT, EVENT, DATE_ADDED, VAL_1TX) VALUES ('C2', 'Beta', '001MPQ_256', 'SHUT', 'Ops', 'E2', '05-Feb-2024', 'Plugs');
INSERT INTO sd7 (EVENT, ACCOUNT, ""DATE"", AMOUNT, EFFORT) VALUES ('E1', 'A1', '01-Mar-2024', 100, 2);
INSERT INTO sd7 (EVENT, ACCOUNT, ""DATE"", AMOUNT, EFFORT) VALUES ('E2', 'A2', '02-Mar-2024', 50, 1);
INSERT INTO Projects (INVENTORY, QUESTIONS) VALUES (NULL, 5);
INSERT INTO Projects (INVENTORY, QUESTIONS) VALUES ('X', 5);
INSERT INTO Projects (INVENTORY, QUESTIONS) VALUES (NULL, 50);
INSERT INTO sd3 (EVENT, WORK_DESCRIPTION) VALUES ('E1', '  fix pump  ');
INSERT INTO sd4 (EVENT, RESPONSIBLE, TITLE) VALUES ('E1', 'Ravi', 'Pump');
INSERT INTO sd8 (EVENT, DUR) VALUES ('E1', 3);
INSERT INTO sd10 (EVENT, FUNCTION) VALUES ('E1', 'Repair');
INSERT INTO sd11 (EVENT, QUESTION) VALUES ('E1', 'Why?');
INSERT INTO sd12 (EVENT, REMARK) VALUES ('E1', 'done');
";

        [Fact]
        public void getcompanylisttable_lists_the_firms_companies()
        {
            Velmera.branomex loSession = TestSession.Open(mcCompanies);
            DataTable loTable = new AldeRia.branomex().getcompanylisttable(1, 0, "", "", " where status = 'OPEN'", " order by company", loSession);
            // Only C1 is OPEN, so the where fragment leaves one row, and its ItemArray shows that
            // mode 1 returns just company and name.
            DataRow loRow = Assert.Single(loTable.Rows.Cast<DataRow>());
            Assert.Equal(new object[] { "C1", "Alpha" }, loRow.ItemArray);
            Assert.Equal("Number of rows returned: 1", loSession.gcErrormessage);
        }

        [Fact]
        public void getcompanylisttable_events_join_their_accounts_for_projects_with_no_inventory()
        {
            Velmera.branomex loSession = TestSession.Open(mcCompanies);
            // Ordered by account, A1 (event E1) comes before A2 (event E2), and sd7.SORT numbers
            // them 1 and 2. DATE arrives as a DateTime built from the seeded 01-Mar-2024.
            DataTable loTable = new AldeRia.branomex().getcompanylisttable(99, 0, "", "", "1 and 9", "order by sd7.ACCOUNT", loSession);
            Assert.Equal(new[] { "A1", "A2" }, TestSession.Column(loTable, "sd7.ACCOUNT"));
            Assert.Equal(new[] { "1", "2" }, TestSession.Column(loTable, "sd7.SORT"));
            Assert.Equal(new DateTime(2024, 3, 1), loTable.Rows[0]["DATE"]);

            // With descending account order, A2's amount of 50 precedes A1's 100.
            loTable = new AldeRia.branomex().getcompanylisttable(-98, 0, "", "", "1 and 9", "order by sd7.ACCOUNT desc", loSession);
            Assert.Equal(new[] { "50", "100" }, TestSession.Column(loTable, "sd7.[1]Total"));

            loTable = new AldeRia.branomex().getcompanylisttable(8, 0, "", "", "", "", loSession);
            // The seeded WORK_DESCRIPTION '  fix pump  ' is expected trimmed as sd3.ACTION, and
            // the Oracle NUMBER DUR arrives as the decimal 3m.
            Assert.Equal(new object[] { "E1", "fix pump", "Ravi", 3m }, new[] { "EVENT", "sd3.ACTION", "RESPONSIBLE", "DUR" }.Select(c => loTable.Rows[0][c]).ToArray());
            loTable = new AldeRia.branomex().getcompanylisttable(13, 0, "", "", " where sd2.status = 'OPEN'", "", loSession);
            // NOTE_035 does not appear in the seed script, so this sd5.NOTE value comes from the
            // method's own query.
            Assert.Equal(new object[] { "OPEN", "NOTE_035", 3m, "Repair", "done" }, new[] { "sd3.STATUS", "sd5.NOTE", "DUR", "FUNCTION", "REMARK" }.Select(c => loTable.Rows[0][c]).ToArray());

            loTable = new AldeRia.branomex().getcompanylisttable(5, 0, "", "", "", " order by company desc", loSession);
            // Descending company order puts C2 (SHUT) first, so the status column named 'WDL <>0'
            // reads SHUT then OPEN. The first row's 'NEW <= 100' is C2's DATE_ADDED of
            // 05-Feb-2024.
            Assert.Equal(new[] { "SHUT", "OPEN" }, TestSession.Column(loTable, "WDL <>0"));
            Assert.Equal(new DateTime(2024, 2, 5), loTable.Rows[0]["NEW <= 100"]);
        }

        [Fact]
        public void getcompanylisttable_a_failing_statement_closes_the_connection_and_names_the_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcCompanies);
            // An unknown column in the where fragment makes Oracle raise ORA-00904, so the method
            // returns null instead of a table.
            Assert.Null(new AldeRia.branomex().getcompanylisttable(1, 0, "", "", " where nosuchcolumn = 1", "", loSession));
            // The [1-9]\d* pattern requires a non-zero line number at the very end of the message.
            Assert.Matches(@"ORA-00904.*\r?\nThe error occured in getcompanylisttable The error occured on line number [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("getcompanylisttable", TestSession.ErrorLog(loSession));
        }

        /// <summary>
        /// Three com_location rows share region L1: E1 falls in January and has a vendor, E2 has a
        /// null COMPVENDOR, and E3 lies in March. One invoice, PO and vendor chain leads from L1 to
        /// Kochi and Kerala.
        /// </summary>
        private const string mcServicetax = @"
INSERT INTO adm_locationmaster (AENTRYID, AWORD, AEXCHANGE, AFUNSTANDCHARGE, AZONE, AVENDOR) VALUES ('L1', 'V1', 'X1', 25, 'Z1', 'L1');
INSERT INTO com_location (AENTRYID, AACCID, AREGION, COMPVENDOR, AFROMDATE, ATODATE, APUNCHDATE, VSERVICE, SECURITYDEPOSIT, ARECIEVEDDOCUMENTREFPARTI, EVENTCODE) VALUES ('E1', 'AC1', 'L1', 'CV', '01-Jan-2024', '10-Jan-2024', '05-Jan-2024', 3650, 100, 'R1', 'EV1');
INSERT INTO com_location (AENTRYID, AACCID, AREGION, COMPVENDOR, AFROMDATE, ATODATE, APUNCHDATE, VSERVICE, SECURITYDEPOSIT, ARECIEVEDDOCUMENTREFPARTI, EVENTCODE) VALUES ('E2', 'AC2', 'L1', NULL, '01-Jan-2024', '10-Jan-2024', '05-Jan-2024', 3650, 100, 'R1', 'EV2');
INSERT INTO com_location (AENTRYID, AACCID, AREGION, COMPVENDOR, AFROMDATE, ATODATE, APUNCHDATE, VSERVICE, SECURITYDEPOSIT, ARECIEVEDDOCUMENTREFPARTI, EVENTCODE) VALUES ('E3', 'AC3', 'L1', 'CV', '01-Mar-2024', '10-Mar-2024', '05-Mar-2024', 3650, 100, 'R1', 'EV3');
INSERT INTO adm_exchange (AENTRYID) VALUES ('X1');
INSERT INTO am_po (APONO, APOCUSTOMER) VALUES ('PO1', 'R1');
INSERT INTO am_invoice (AENTRYID, AVENDOR, ATRANSDATE, ANUMBER, ASUFFIX, AFINANCIALYEAR) VALUES ('I1', 'L1', '06-Jan-2024', 'INV9', 'A', '2024');
INSERT INTO am_invoicedata (APARENTID, APONO, APOCUSTOMER, AENTRYTYPE, INVOICENUMBER, INVOICEDATE) VALUES ('I1', 'PO1', 'R1', 'T', 'N1', '07-Jan-2024');
INSERT INTO adm_vendor (AENTRYID, VENDORNAME, AAREA, ACITY, STATE) VALUES ('V1', 'Vendor one', 'A1', 'CT1', 'ST1');
INSERT INTO adm_area (AENTRYID, AREANAME) VALUES ('A1', 'Area one');
INSERT INTO adm_city (AENTRYID, CITYNAME) VALUES ('CT1', 'Kochi');
INSERT INTO adm_state (AENTRYID, STATEDESC) VALUES ('ST1', 'Kerala');
";

        /// <summary>
        /// Fixes the window to January 2024 and the financial year to '2024'. Only the charge label
        /// and the first zone fragment vary, and the fragment defaults to "azone='Z1' or".
        /// </summary>
        private static DataTable Servicetax(Velmera.branomex toSession, string tcScripcharges, string tcTrxcharge = "azone='Z1' or") =>
            new AldeRia.branomex().getServicetaxPayable(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), tcScripcharges, tcTrxcharge, "azone='Z1' or", "azone='Z1' or", "2024", toSession);

        [Fact]
        public void getServicetaxPayable_prorates_the_vendors_service_in_the_window_with_its_invoices()
        {
            Velmera.branomex loSession = TestSession.Open(mcServicetax);
            DataTable loTable = Servicetax(loSession, "SCRIP CHARGES");
            // The first row has a null AENTRYID and carries zone Z1 in RAZO; the second is E1,
            // while E2 and E3 are absent.
            Assert.Equal(new[] { null, "E1" }, TestSession.Column(loTable, "AENTRYID"));
            DataRow loRow = loTable.Rows[1];
            // NUMBEROFDAYS counts 01-Jan to 10-Jan inclusive as 10, and the expected VSERVICE of
            // 100 equals 3650 × 10 / 365. REFDOCNO joins ANUMBER and ASUFFIX with '//', and
            // POINVDT comes back as the text 07-JAN-24.
            Assert.Equal(new object[] { 100m, 10m, "INV9//A", "PO1", "N1", "07-JAN-24", "X1", "Vendor one", "Kochi", "Kerala" },
                new[] { "VSERVICE", "NUMBEROFDAYS", "REFDOCNO", "PONO", "POINVNO", "POINVDT", "CLIENTCODE", "VENDORNAME", "CITYNAME", "STATEDESC" }.Select(c => loRow[c]));
            Assert.Equal("Z1", loTable.Rows[0]["RAZO"]);
            // The status message carries the row count, and the connection ends up closed even
            // after a successful call.
            Assert.Equal("Rec_Count:2", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        [Fact]
        public void getServicetaxPayable_the_vendors_other_invoices_do_not_multiply_its_service()
        {
            // Adds a December 2023 invoice for the same vendor, dated outside the window.
            Velmera.branomex loSession = TestSession.Open(mcServicetax + @"
INSERT INTO am_invoice (AENTRYID, AVENDOR, ATRANSDATE, ANUMBER, ASUFFIX, AFINANCIALYEAR) VALUES ('I0', 'L1', '06-Dec-2023', 'INV1', 'A', '2023');
");
            DataRow loRow = Servicetax(loSession, "SCRIP CHARGES").Rows[1];
            // E1's service stays at 100 rather than doubling, and the reversal invoice is INV9
            // from the in-window invoice, not INV1.
            Assert.Equal(new object[] { "E1", 100m, "INV9" }, new[] { "AENTRYID", "VSERVICE", "REVERSALINVOICE" }.Select(c => loRow[c]));
        }

        [Fact]
        public void getServicetaxPayable_other_charges_take_the_same_rows_and_an_empty_fragment_fails_with_its_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcServicetax);
            // TRX CHARGES yields the same null-id row and E1 as SCRIP CHARGES.
            Assert.Equal(new[] { null, "E1" }, TestSession.Column(Servicetax(loSession, "TRX CHARGES"), "AENTRYID"));

            // The previous call closed the connection, as the test above asserts, so it is
            // reopened before the failing call.
            loSession.gcConn.Open();
            // An empty first zone fragment makes the statement fail. The method then returns null
            // and leaves an 'Exception:' message ending with the method name and a non-zero line.
            Assert.Null(Servicetax(loSession, "SCRIP CHARGES", ""));
            Assert.Matches(@"^Exception:(.|\n)*\nMethod:getServicetaxPayable\|line:[1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        /// <summary>
        /// Three cards with NUMBER 7, 8 and 9 each have a lvardar row; K3 has DATAORIGIN 'X' and no
        /// name. Three que transactions differ in group, agent and FINAL, and only NUMBER 1 has
        /// CUST_IDNO, CREATED and RUNTIME. Two accessright rows carry the memos read and write.
        /// </summary>
        private const string mcAccounts = @"
INSERT INTO vartable (""NUMBER"", CLIENTID, CARDNO, CARDNAME, INVALIDYN, EXPIRED_DATE, MEMO, DATAORIGIN, ETYPE) VALUES (7, 'CL1', 'K2', 'Card two', 'F', '01-Jan-2020', 'note', 'P', 'C');
INSERT INTO vartable (""NUMBER"", CLIENTID, CARDNO, CARDNAME, INVALIDYN, EXPIRED_DATE, MEMO, DATAORIGIN, ETYPE) VALUES (8, 'CL2', 'K1', 'Card one', 'T', '01-Jan-2099', 'limit', 'P', 'C');
INSERT INTO vartable (""NUMBER"", CLIENTID, CARDNO, DATAORIGIN, ETYPE) VALUES (9, 'CL3', 'K3', 'X', 'C');
INSERT INTO ""001-lvardar"" (""NUMBER"", DTYPE, EMAIL, UNITNO) VALUES (7, 'D7', 'a@x', '001');
INSERT INTO ""001-lvardar"" (""NUMBER"", DTYPE, EMAIL, UNITNO) VALUES (8, 'D8', 'b@x', '001');
INSERT INTO ""001-lvardar"" (""NUMBER"", DTYPE, EMAIL, UNITNO) VALUES (9, 'D9', 'c@x', '001');
INSERT INTO ""001-que"" (""NUMBER"", TRAN_DATE, BDESC, AMOUNT, UNITNO, PCBRANCHID, CGROUPID, CAGENTID, FINAL, CUST_IDNO, CREATED, RUNTIME) VALUES (1, '05-Jan-2024', 'first', 10, '001', 'B1', 'G1', 'AG1', 'T', 'C9', '04-Jan-2024', '10:15');
INSERT INTO ""001-que"" (""NUMBER"", TRAN_DATE, BDESC, AMOUNT, UNITNO, PCBRANCHID, CGROUPID, CAGENTID, FINAL) VALUES (2, '06-Jan-2024', 'second', 20, '001', 'B2', 'G2', 'AG2', 'F');
INSERT INTO ""001-que"" (""NUMBER"", TRAN_DATE, BDESC, AMOUNT, UNITNO, PCBRANCHID, CGROUPID, CAGENTID, FINAL) VALUES (3, '07-Jan-2024', 'third', 30, '001', 'B3', 'G3', 'AG1', 'F');
INSERT INTO fsevent.ql_001_que (""NUMBER"", TRAN_DATE, BDESC, AMOUNT, CUST_IDNO, UNITNO) VALUES (1, '05-Jan-2024', 'q', 10, 'AD1', '001');
INSERT INTO administrator (ID, NAME, USERLOGIN, ACCESS1, ACCESS2, ACCESS3, ACCESS4, ACCESS5, ACCESS6, ACCESS7, ACCESS8) VALUES ('AD1', 'Admin', 'adm', 1, 1, 1, 1, 1, 1, 1, 1);
INSERT INTO accessright (NUM1, NUM2, NUM3, NUM4, NUM5, NUM6, NUM7, NUM8, MEMO) VALUES (1, 1, 1, 1, 1, 1, 1, 1, 'read');
INSERT INTO accessright (NUM1, NUM2, NUM3, NUM4, NUM5, NUM6, NUM7, NUM8, MEMO) VALUES (1, 1, 1, 1, 1, 1, 1, 1, 'write');
";

        /// <summary>
        /// Leaves the two string filters and the order fragment empty, passing tcMainstring through
        /// as the fragment under test.
        /// </summary>
        private static DataTable Accounts(Velmera.branomex toSession, int tnMode, string tcMainstring) =>
            new AldeRia.branomex().getAccountlisttable(tnMode, 0, "", "", tcMainstring, "", toSession);

        [Fact]
        public void getAccountlisttable_lists_the_firms_cards_with_their_data_entry()
        {
            Velmera.branomex loSession = TestSession.Open(mcAccounts);
            DataTable loTable = Accounts(loSession, 1, "");
            // K3 is not listed, and K1 precedes K2. INVALIDYN T maps to INVALID and F to ACTIVE,
            // and the 2099 expiry reads NOT EXPIRED while the 2020 one reads EXPIRED. DTYPE and
            // EMAIL come from the lvardar row with the same NUMBER.
            Assert.Equal(new[] { "K1", "K2" }, TestSession.Column(loTable, "CARDNO"));
            Assert.Equal(new[] { "INVALID", "ACTIVE" }, TestSession.Column(loTable, "INVALIDYN"));
            Assert.Equal(new[] { "NOT EXPIRED", "EXPIRED" }, TestSession.Column(loTable, "EXPIREDDATE"));
            Assert.Equal(new[] { "D8", "D7" }, TestSession.Column(loTable, "DATAID"));
            Assert.Equal(new[] { "b@x", "a@x" }, TestSession.Column(loTable, "EMAIL"));
            Assert.Equal("Successfully retrieve accountlist - Query  with 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getAccountlisttable_a_branch_login_sees_its_group_code_or_its_sub_branches()
        {
            Velmera.branomex loSession = TestSession.Open(mcAccounts);
            loSession.gcBranchid = "Y0001";
            loSession.gcBranchcode = "AG1";
            // With branch id Y0001 and no sub-branches, mode 8 keeps the que rows whose CAGENTID
            // is the branch code AG1, which are NUMBER 1 and 3.
            Assert.Equal(new[] { "1", "3" }, TestSession.Column(Accounts(loSession, 8, " where unitno = '001'"), "NUMBER"));
            // With gnSubho set, the sub-branch list G1, G3 and a trailing blank matches the
            // CGROUPID of rows 1 and 3. Mode 17's row order is not fixed, so its result is sorted
            // before comparing.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "G1", "G3", "" };
            Assert.Equal(new[] { "1", "3" }, TestSession.Column(Accounts(loSession, 5, " order by 1"), "NUMBER"));
            Assert.Equal(new[] { "1", "3" }, TestSession.Column(Accounts(loSession, 17, "1=1"), "NUMBER").OrderBy(c => c));
            // Branch id Y0000 lifts the branch restriction, and all three que rows come back.
            loSession.gcBranchid = "Y0000";
            Assert.Equal(3, Accounts(loSession, 5, "").Rows.Count);
        }

        [Fact]
        public void getAccountlisttable_mode_17_filters_a_branch_logins_clients_on_the_group()
        {
            Velmera.branomex loSession = TestSession.Open(mcAccounts);
            loSession.gcBranchid = "Y0001";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "G1", "G3", "" };
            // The client filter list G3 narrows the sub-branch result to row 3.
            loSession.gnClientfilter = 1;
            loSession.gaSubbranchclient = new[] { "G3", "" };
            Assert.Equal(new[] { "3" }, TestSession.Column(Accounts(loSession, 17, "1=1"), "NUMBER"));
            loSession.gcConn.Open();
            // Without sub-branches, branch code G2 selects row 2, the only row with CGROUPID G2.
            loSession.gnSubho = 0;
            loSession.gcBranchcode = "G2";
            Assert.Equal(new[] { "2" }, TestSession.Column(Accounts(loSession, 17, "1=1"), "NUMBER"));
        }

        [Fact]
        public void getAccountlisttable_cancel_remarks_and_access_rights_in_oracle_sql()
        {
            Velmera.branomex loSession = TestSession.Open(mcAccounts);
            // Mode 27 builds a cancel remark only for row 1, which has CREATED, CUST_IDNO and
            // RUNTIME; rows 2 and 3 give null. Mode 7 maps FINAL T to Encashed and F to Pending.
            Assert.Equal(new[] { "Cancel on 04-JAN-24 by C9 (10:15)", null, null }, TestSession.Column(Accounts(loSession, 27, " order by 1"), "REMARKS"));
            Assert.Equal(new[] { "Encashed", "Pending", "Pending" }, TestSession.Column(Accounts(loSession, 7, " order by 2"), "STATUS"));
            // Oracle's || treats null as empty text, so the concatenation is null only when all
            // four parts are null. That condition drops row 1, whose CUST_IDNO is C9.
            Assert.Equal(new[] { "2", "3" }, TestSession.Column(Accounts(loSession, 12, "(Credno1||credno2||CUST_IDNO||CUST_CONT) is null order by 1"), "NUMBER"));
            // Mode 25 gives one administrator row, with the two accessright memos joined as
            // read,write.
            DataRow loRow = Assert.Single(Accounts(loSession, 25, "").Rows.Cast<DataRow>());
            Assert.Equal("read,write", loRow["access"]);
            Assert.Equal("Admin", loRow["NAME"]);
        }

        [Fact]
        public void getAccountlisttable_a_failing_statement_closes_the_connection_and_names_the_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcAccounts);
            // Row 1 under mode 17 has 31 columns, and its BDESC 'first' appears at positions 2, 9
            // and 16.
            object[] loRow = Accounts(loSession, 17, "p1.\"NUMBER\"=1").Rows[0].ItemArray;
            Assert.Equal(new object[] { 31, "first", "first", "first" }, new object[] { loRow.Length, loRow[2], loRow[9], loRow[16] });
            Assert.Null(Accounts(loSession, 17, "nosuchcolumn=1"));
            Assert.Matches(@"^Error occurs:ORA-00904.*\r?\n in :getAccountlisttable at line [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // The log entry uses the spelling GetAccountlistTable, while the message uses
            // getAccountlisttable.
            Assert.Contains("GetAccountlistTable", TestSession.ErrorLog(loSession));
        }

        /// <summary>
        /// AC1 has a full chain: credit request, lender, status, lease L1, insurance, lender group
        /// and loan closure. AC2 has only an FNINVESTOR row with a 2025 LPADATE and an INSURAUTH
        /// row sharing insurance code U1.
        /// </summary>
        private const string mcCollateral = @"
INSERT INTO FNINVESTOR (ACCOUNTNO, SEQUENCENO, LENDCODE, ACCSTSID, ACCTYPID, INVESTORREFNO, APPROVALDATE, LPADATE, LRDDATE, UINSURCODE, UREQUEST, BOOKTYPE, FIRMNUMBER) VALUES ('AC1', 1, 'LN1', 1, 1, 'RF1', '01-Feb-2024', '05-Feb-2024', '01-Mar-2024', 'U1', 'UP', 'ACR', '001');
INSERT INTO FNCREDITREQ (SEQUENCENO, ACCOUNTNO, ACCOUNTSTATUS, ACCOUNTSUBSTAT, BRANCHCODE, BRANCHDESC, LEASENUMBER, LRDATE, LEGACY_SYSTEM, CURDEALERID, BROKERID) VALUES (1, 'AC1', 1, 2, 'BR1', 'North', 10, '02-Mar-2024', 'Y', 'CD1', 'BK1');
INSERT INTO INVESTOR (SEQUENCE_NO, INVESTOR_ID, INVESTOR_DESCR) VALUES ('LN1', 'INV1', 'First Funder');
INSERT INTO ACCSTS (ACCSTSID, ACCSTSDESC) VALUES (1, 'Active');
INSERT INTO ACCTYP (ACCTYPID, ACCTYPDESC) VALUES (2, 'Current');
INSERT INTO L1 (SEQUENCENO, TOP, DIVISION, TOP2) VALUES (10, 'P1', 'Car loans', 'T2');
INSERT INTO ""F$INSUR"" (ACCOUNTNO, COLLATERALCODE, INSPREM, OBJ_INSURV) VALUES ('AC1', 'RF1', 120, 5000);
INSERT INTO FN_INLS_DEALERGROUP (GROUPID, GROUPHEADER, INVESTORPRODID, STARTDATE) VALUES ('LN1', 'Lender Ownership', 7, '01-Jan-2020');
INSERT INTO FN_INLS_INVESTORPRODUCT (INVESTORPRODID, PARAMETERDETAILID2) VALUES (7, 'PD');
INSERT INTO PARAMETERDETAIL (PARAHEADERID, ALPHACODE, PARAHEADER) VALUES (98, 'ACR', 'Accrual');
INSERT INTO PARAMETERDETAIL (PARAHEADERID, ALPHACODE, ALPHADESC, INSTLCALCCODE) VALUES (7, 'UP', 'Upfront pay', 1);
INSERT INTO LOAN (ACCOUNTNO, CL_DT) VALUES ('AC1', '30-Jun-2024');
INSERT INTO INSURAUTH (ACCOUNTNO, INSURCODE) VALUES ('AC1', 'U1');
INSERT INTO INSURAUTH (ACCOUNTNO, INSURCODE) VALUES ('AC2', 'U1');
INSERT INTO FNINVESTOR (ACCOUNTNO, SEQUENCENO, LENDCODE, ACCSTSID, ACCTYPID, INVESTORREFNO, APPROVALDATE, LPADATE) VALUES ('AC2', 1, 'LN1', 1, 1, 'RF2', '01-Feb-2024', '05-Feb-2025');
";

        /// <summary>
        /// Fixes the window to the whole of 2024; the mode, status and entire-dates flag vary.
        /// </summary>
        private static DataTable Collateral(Velmera.branomex toSession, int tnMode, string tcStatus, int tnEntiredates = 0) =>
            new AldeRia.branomex().getCollateraldetails(tnMode, "", "", tcStatus, tnEntiredates, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), toSession);

        [Fact]
        public void getCollateraldetails_lists_the_funded_accounts_with_their_collateral_insurance()
        {
            Velmera.branomex loSession = TestSession.Open(mcCollateral + @"
INSERT INTO FN_INLS_TERMLINKAGE (LENDCODE, TYPE, PATH, ANGLEID) VALUES ('LN1', 'CAH', 'Negotiated rate', 5);
INSERT INTO FN_INLS_TERMLINKAGE (LENDCODE, TYPE, PATH, ANGLEID) VALUES ('LN2', 'CAH', 'Negotiated rate', 9);");
            // Only LN1's term linkage applies to AC1. Mode 2 returns the rate as the text 500, and
            // mode 1 below returns it as the decimal 500m.
            Assert.Equal(new[] { "500" }, TestSession.Column(Collateral(loSession, 2, "All"), "Negotiated Interest Rate *A "));
            loSession.gcConn.Open();
            // AC2 is left out, so exactly one row comes back.
            DataRow loRow = Assert.Single(Collateral(loSession, 1, "All").Rows.Cast<DataRow>());
            Assert.Equal(500m, loRow["Negotiated Interest Rate *A "]);
            // The insurance counts 2 and 1 match the two INSURAUTH rows under code U1 against the
            // one row for AC1. The closure date is LOAN.CL_DT.
            Assert.Equal(new object[] { "AC1", "First Funder", "Live", 120m, 2m, 1m, "Upfront", "Upfront pay", "Retained", new DateTime(2024, 6, 30) },
                new[] { "CAH_CUSTOMER REFNO", "FUNDER_DESC", "ACCOUNT_SUBSTATUS1", "Premium amount charged to the Customer", "Total No of Insurance Covered - B by CAH Collateral Code",
                    "Total No of Insurance Covered - A by Account No", "Single Premmium Deduction", "Premium Payable Method", "Vehicle Sales Status", "Closure date from the Loanbook" }.Select(c => loRow[c]).ToArray());
        }

        [Fact]
        public void getCollateraldetails_counts_the_agreements_own_collateral_and_keeps_an_account_without_a_lender_group()
        {
            // FN_INLS_DEALERGROUP is emptied, and each account gets a repayment of its own.
            Velmera.branomex loSession = TestSession.Open(mcCollateral + "DELETE FROM FN_INLS_DEALERGROUP;" + @"
INSERT INTO FN_INLS_AMT_REPSREPH (ACCOUNTNO, MSOURCE, AMOUNT, PRINCRECEIVED, VALUEDATE, ENTRYDATE) VALUES ('AC1', 'CASH', 50, 50, '01-Mar-2024', '05-Mar-2024');
INSERT INTO FN_INLS_AMT_REPSREPH (ACCOUNTNO, MSOURCE, AMOUNT, PRINCRECEIVED, VALUEDATE, ENTRYDATE) VALUES ('AC2', 'CASH', 70, 70, '01-Mar-2024', '05-Mar-2024');");
            DataRow loRow = Assert.Single(Collateral(loSession, 1, "All").Rows.Cast<DataRow>());
            // AC1 still comes back, and its repayment column holds its own 50, not AC2's 70 or
            // their sum of 120.
            Assert.Equal(new object[] { "AC1", 1m, 50m }, new[] { "CAH_CUSTOMER REFNO", "Number of collateral available on the agreement at origination. Excluding any replacements.", "Repayment Occurred  prior to the date of Completion" }.Select(c => loRow[c]));
        }

        [Fact]
        public void getCollateraldetails_other_modes_write_off_on_the_credit_request_and_exits_filter_on_termination()
        {
            Velmera.branomex loSession = TestSession.Open(mcCollateral);
            DataRow loRow = Assert.Single(Collateral(loSession, 2, "All").Rows.Cast<DataRow>());
            // Mode 2 reports the write-off date as FNCREDITREQ.LRDATE (02-Mar-2024), not
            // FNINVESTOR.LRDDATE (01-Mar-2024).
            Assert.Equal(new object[] { "AC1", new DateTime(2024, 3, 2), "Upfront pay" }, new[] { "CAH_CUSTOMER REFNO", "Abwriteoffdate", "Premium Payable Method " }.Select(c => loRow[c]).ToArray());
            // Status Exit returns nothing for this seed, while Live over the entire dates returns
            // AC1.
            Assert.Empty(Collateral(loSession, 2, "Exit").Rows);
            Assert.Single(Collateral(loSession, 1, "Live", 1).Rows);
            // A branch login with code BR2 does not match AC1's credit-request branch BR1 until a
            // sub-branch list containing BR1 is set.
            loSession.gcBranchid = "101";
            loSession.gcBranchcode = "BR2";
            Assert.Empty(Collateral(loSession, 1, "Live", 1).Rows);
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR2", "BR1", "" };
            Assert.Single(Collateral(loSession, 2, "Live", 1).Rows);
        }

        [Fact]
        public void getCollateraldetails_sub_branch_filters_read_the_lease_customer_staff_and_credit_request()
        {
            const string lcScope = @"
INSERT INTO L2 (LEASENUMBER, CUSTOMERID) VALUES (10, 'TL1');
INSERT INTO L3 (LEASENUMBER, CUSTOMERID) VALUES (10, 'IN1');
INSERT INTO L4 (LEASENUMBER, CUSTOMERID) VALUES (10, 'EM1');
INSERT INTO L5 (LEASENUMBER, CUSTOMERID) VALUES (10, 'CU1');
INSERT INTO CUSTOMER (CUSTOMERID) VALUES ('CU1');
";
            // Each filter flag is paired with the customer id seeded for it. These come from the
            // L2–L5 lease links, FNCREDITREQ's BROKERID for the relationship filter and
            // CURDEALERID for the current-dealer filter. CU9 matches nothing and expects no rows.
            foreach ((Action<Velmera.branomex> loFilter, string lcCode) in new (Action<Velmera.branomex>, string)[] {
                (s => s.gnFamilyfilter = 1, "CU1"), (s => s.gnSubFamilyfilter = 1, "CU1"), (s => s.gnDealerfilter = 1, "EM1"), (s => s.gnCrossdealerfilter = 1, "EM1"),
                (s => s.gnTeamleaderfilter = 1, "TL1"), (s => s.gnIntroducerfilter = 1, "IN1"), (s => s.gnRelationshipfilter = 1, "BK1"), (s => s.gnCurDealerfilter = 1, "CD1"), (s => s.gnFamilyfilter = 1, "CU9") })
            {
                // Each case opens a fresh session so a flag set in one case never carries into the
                // next.
                Velmera.branomex loSession = TestSession.Open(mcCollateral + lcScope);
                loSession.gcBranchid = "101";
                loSession.gnSubho = 1;
                loSession.gaSubbranchho = new[] { "BR1", "" };
                // The code under test sits second, after ZZ, and the list ends with a blank entry.
                loSession.gaSubbranchcode = new[] { "ZZ", lcCode, "" };
                loFilter(loSession);
                Assert.Equal(lcCode == "CU9" ? 0 : 1, Collateral(loSession, 1, "Live", 1).Rows.Count);
                Assert.Equal(lcCode == "CU9" ? 0 : 1, Collateral(loSession, 2, "Live", 1).Rows.Count);
            }
        }

        [Fact]
        public void getCollateraldetails_ends_in_its_error_path_with_the_line_and_a_closed_connection()
        {
            // Dropping LOAN makes the query fail, so the call returns null.
            Velmera.branomex loSession = TestSession.Open("DROP TABLE LOAN;");
            Assert.Null(new AldeRia.branomex().getCollateraldetails(1, "", "", "All", 1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), loSession));
            // The message starts with 'Class - ' and the Oracle error code, and ends with the
            // method name and a non-zero line.
            Assert.Matches(@"^Class - ORA-\d{5}.*\r?\n Function - getCollateraldetails:line[1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("getCollateraldetails", TestSession.ErrorLog(loSession));
        }
    }
}
