/*
 * Tests reports on AldeRia.branomex against small seeded tables: each test opens a
 * Velmera.branomex session through TestSession.Open with a block of INSERT statements, calls one
 * report through a helper that fixes most positional arguments, and checks the returned DataTable
 * and the session's gcErrormessage. Branch scope comes from session fields set between calls:
 * gcBranchid, gcBranchcode, gnSubho, gaSubbranchho, gaSubbranchcode and gnCrossdealerfilter.
 * Several tests call gcConn.Open() before each later holding, demat or bill-summary call, while
 * the day-book and client-list tests call again without it. Expected values are compared as text
 * through TestSession.Column unless a test converts them itself.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>
    /// Each fact builds its own session from a seed constant, so tables and session fields set in
    /// one test never reach another.
    /// </summary>
    public class AldeRiaReportsTests
    {
        /// <summary>
        /// Seed for beneficiaryholding: four DP movement rows for one client in settlement 2024001,
        /// an instrument name per firm, two BO detail rows and three pay-in rows, two for firm 001
        /// (confirmed and unconfirmed) and one for firm 002.
        /// </summary>
        private const string mcHoldings = @"
INSERT INTO Security_report_v10 (FIRMNUMBER, TRN_SEGMENT, TRN_SCRIPCD, TRN_MISID, TRN_TYPE, SETTLEMENT_ID, SETTLEMENT_PERIOD, EXCHANGE, SEGMENT, DPM_QTY, TRANUPTODATE, CREATEDBY) VALUES ('001', 'CM', 'S1', 'CLIENT000001', '1192', '2024001', 'P1', 'NSE', 'CM', 10, '10-Jan-2024', 'USER');
INSERT INTO Security_report_v10 (FIRMNUMBER, TRN_SEGMENT, TRN_SCRIPCD, TRN_MISID, TRN_TYPE, SETTLEMENT_ID, SETTLEMENT_PERIOD, EXCHANGE, SEGMENT, DPM_QTY, TRANUPTODATE, CREATEDBY) VALUES ('001', 'CM', 'S1', 'CLIENT000001', '1193', '2024001', 'P1', 'NSE', 'CM', 5, '11-Jan-2024', 'USER');
INSERT INTO Security_report_v10 (FIRMNUMBER, TRN_SEGMENT, TRN_SCRIPCD, TRN_MISID, TRN_TYPE, SETTLEMENT_ID, SETTLEMENT_PERIOD, EXCHANGE, SEGMENT, DPM_QTY, TRANUPTODATE, CREATEDBY) VALUES ('001', 'CM', 'S1', 'CLIENT000001', '1192', '2024001', 'P1', 'NSE', 'CM', 7, '11-Jan-2024', 'EODJOB');
INSERT INTO Security_report_v10 (FIRMNUMBER, TRN_SEGMENT, TRN_SCRIPCD, TRN_MISID, TRN_TYPE, SETTLEMENT_ID, SETTLEMENT_PERIOD, EXCHANGE, SEGMENT, DPM_QTY, TRANUPTODATE, CREATEDBY) VALUES ('001', 'CM', 'S1', 'CLIENT000001', '9999', '2024001', 'P1', 'NSE', 'CM', 7, '11-Jan-2024', 'USER');
INSERT INTO exchange_instruments (FIRMNUMBER, EXCHANGE, SEGMENT, SCRIP_CD, SCRIPNAME) VALUES ('001', 'NSE', 'CM', 'S1', 'Scrip one');
INSERT INTO exchange_instruments (FIRMNUMBER, EXCHANGE, SEGMENT, SCRIP_CD, SCRIPNAME) VALUES ('002', 'NSE', 'CM', 'S1', 'Scrip one');
INSERT INTO client_mst (FIRMNUMBER, ACCOUNTNUMBER, ACTIVITYCODE) VALUES ('001', 'CLIENT000001', 'B1');
INSERT INTO CLIENT_PERSONAL_BO_DTLS (CLICODE, DP_CODE, BO_CODE, BO_DPMID) VALUES ('LIENT000001', 'IN31', '456', '2');
INSERT INTO CLIENT_PERSONAL_BO_DTLS (CLICODE, DP_CODE, BO_CODE, BO_DPMID) VALUES ('LIENT000001', 'IN30', '123', '1');
INSERT INTO imposed_payin_summ_v10 (FIRMNUMBER, CLIENT_CODE, EXCHANGE, SEGMENT, SCRIP_CD, SETTM_ID, QTY, SUBMITTED_DATE, ECONFIRM_STATUS) VALUES ('001', 'CLIENT000001', 'NSE', 'CM', 'S1', '2024001', 3, '09-Jan-2024', 'Y');
INSERT INTO imposed_payin_summ_v10 (FIRMNUMBER, CLIENT_CODE, EXCHANGE, SEGMENT, SCRIP_CD, SETTM_ID, QTY, SUBMITTED_DATE, ECONFIRM_STATUS) VALUES ('001', 'CLIENT000001', 'NSE', 'CM', 'S1', '2024001', 4, '09-Jan-2024', 'N');
INSERT INTO imposed_payin_summ_v10 (FIRMNUMBER, CLIENT_CODE, EXCHANGE, SEGMENT, SCRIP_CD, SETTM_ID, QTY, SUBMITTED_DATE, ECONFIRM_STATUS) VALUES ('002', 'CLIENT000001', 'NSE', 'CM', 'S1', '2024001', 9, '09-Jan-2024', 'Y');
";

        /// <summary>
        /// Passes a null exchange as flag 1 with an empty string, and a given exchange list as flag
        /// 0 with that list; the other dates and codes stay fixed, so tests differ only in session,
        /// exchange and confirm flag.
        /// </summary>
        private static DataTable Holding(Velmera.branomex toSession, string tcExchange, int tnEconfirm) =>
            new AldeRia.branomex().beneficiaryholding(1, 8, "", "", new DateTime(2024, 1, 31), "", "", "", tcExchange == null ? 1 : 0, tcExchange ?? "", "", 0, "",
                new DateTime(2024, 1, 5), new DateTime(2024, 1, 1), toSession, tnEconfirm);

        [Fact]
        public void beneficiaryholding_sums_the_dp_movements_and_the_firms_confirmed_payins()
        {
            Velmera.branomex loSession = TestSession.Open(mcHoldings);
            // Confirm flag 1 with the quoted, pipe-separated list of both exchanges.
            DataTable loTable = Holding(loSession, "'NSE|BSE'", 1);
            // Two groups come back: the pay-in key without a period, then the movement key with
            // period P1.
            Assert.Equal(new[] { "2024001~NSE~CM", "2024001~P1~NSE~CM" }, TestSession.Column(loTable, "SETID"));
            // The 15 is 10 + 5 from the USER rows of types 1192 and 1193; the EODJOB row and the
            // 9999 row, both 7, stay out. The 3 is firm 001's confirmed pay-in; its unconfirmed 4
            // and firm 002's 9 do not count.
            Assert.Equal(new[] { "3", "15" }, TestSession.Column(loTable, "DPMQINCQTY"));
            // Both BO detail rows appear as DP code plus BO code, joined by a comma, with the
            // BO_DPMID 1 row first even though it was inserted second.
            Assert.Equal("IN30123,IN31456", loTable.Rows[0]["MISNAME"]);
            // The message ends with the row count, here 2.
            Assert.Equal("Records retrieved Successfully .2", loSession.gcErrormessage);
        }

        [Fact]
        public void beneficiaryholding_keeps_the_unconfirmed_payins_apart_and_the_branch_scope()
        {
            Velmera.branomex loSession = TestSession.Open(mcHoldings);
            // Confirm flag 2 picks firm 001's unconfirmed pay-in of 4 instead of the confirmed 3;
            // the movement total of 15 is unchanged.
            Assert.Equal(new[] { "4", "15" }, TestSession.Column(Holding(loSession, null, 2), "DPMQINCQTY"));
            // Reopens the connection so the next holding call starts from an open connection.
            loSession.gcConn.Open();
            loSession.gcBranchid = "H2";
            loSession.gnSubho = 1;
            // The login branch H2 lists sub-branches B2 and B3, closed by an empty entry; the
            // client's activity code in client_mst is B1, which is not in the list.
            loSession.gaSubbranchho = new[] { "B2", "B3", "" };
            // Under that scope the movement group of 15 drops out and only the pay-in row of 4
            // remains.
            Assert.Equal(new[] { "4" }, TestSession.Column(Holding(loSession, null, 2), "DPMQINCQTY"));
            loSession.gcConn.Open();
            // With gcBranchid back to HO the sub-branch list no longer limits the result, although
            // gnSubho stays 1.
            loSession.gcBranchid = "HO";
            // Every seeded movement is on NSE, so a BSE-only list drops the movement group and
            // leaves the confirmed pay-in of 3.
            Assert.Equal(new[] { "3" }, TestSession.Column(Holding(loSession, "'BSE'", 1), "DPMQINCQTY"));
            loSession.gcConn.Open();
            // An exchange value with a stray quote still returns the same single pay-in row as the
            // BSE case and does not fail.
            Assert.Equal(new[] { "3" }, TestSession.Column(Holding(loSession, "'N'SE'", 1), "DPMQINCQTY"));
        }

        /// <summary>
        /// Seed for getBillsummaryInformation: one area, two book types with different instrument
        /// types and last dates, and four day-book rows, three for firm 001 on NSE branches B1 and
        /// B2 and BSE branch B3, one for firm 002.
        /// </summary>
        private const string mcDaybook = @"
INSERT INTO area (FIRMNUMBER, AREA) VALUES ('001', 'A1');
INSERT INTO cashbooktype (FIRMNUMBER, FIRMNAME, KEYFIELD, BOOKTYPECODE, INSTYPE, LEANAMOUNT, LASTDATE) VALUES ('001', 'Firm one', 2, 'C', 'CH', 10, '05-Jan-2024');
INSERT INTO cashbooktype (FIRMNUMBER, FIRMNAME, KEYFIELD, BOOKTYPECODE, INSTYPE, LEANAMOUNT, LASTDATE) VALUES ('001', 'Firm one', 1, 'PC', 'DD', 5, '06-Feb-2024');
INSERT INTO accountmast (FIRMNUMBER, FIRMNAME, ACCOUNTCODE, ACCOUNTNAME) VALUES ('001', 'Firm one', 'GL1', 'Cash account');
INSERT INTO cashdaybook (FIRMNUMBER, FIRMNAME, AREA, PINCODE, BRANCHCODE, EXCHANGECODE, INSTYPE, EXCHANGELAN, NUMBEROFTRANSACTION, CURRENCYVALUE, GLCODE) VALUES ('001', 'Firm one', 'A1', '400001', 'B1', 'NSE', 'CH', 5, 1, 100, 'GL1');
INSERT INTO cashdaybook (FIRMNUMBER, FIRMNAME, AREA, PINCODE, BRANCHCODE, EXCHANGECODE, INSTYPE, EXCHANGELAN, NUMBEROFTRANSACTION, CURRENCYVALUE, GLCODE) VALUES ('001', 'Firm one', 'A1', '400001', 'B2', 'NSE', 'CH', 7, 2, 200, 'GL1');
INSERT INTO cashdaybook (FIRMNUMBER, FIRMNAME, AREA, PINCODE, BRANCHCODE, EXCHANGECODE, INSTYPE, EXCHANGELAN, NUMBEROFTRANSACTION, CURRENCYVALUE, GLCODE) VALUES ('001', 'Firm one', 'A1', '400001', 'B3', 'BSE', 'CH', 9, 1, 900, 'GL1');
INSERT INTO cashdaybook (FIRMNUMBER, FIRMNAME, AREA, PINCODE, BRANCHCODE, EXCHANGECODE, INSTYPE, EXCHANGELAN, NUMBEROFTRANSACTION, CURRENCYVALUE) VALUES ('002', 'Firm two', 'A1', '400001', 'B1', 'NSE', 'CH', 9, 1, 900);
";

        /// <summary>
        /// tnEntire fills both the first and third arguments; mode 1 asks for book type CH and
        /// every other mode for C. The window is January 2024.
        /// </summary>
        private static DataTable Daybook(Velmera.branomex toSession, int tnEntire, int tnStart, int tnEnd, int tnMode) =>
            new AldeRia.branomex().getBillsummaryInformation(tnEntire, "NSE", tnEntire, tnMode == 1 ? "CH" : "C", tnStart, tnEnd, tnMode, 1, "", "", "", toSession,
                new DateTime(2024, 1, 1), new DateTime(2024, 1, 31));

        [Fact]
        public void getBillsummaryInformation_sums_the_firms_day_book_for_the_exchange_and_book_type()
        {
            Velmera.branomex loSession = TestSession.Open(mcDaybook);
            // Entire 1, no amount bounds, mode 1.
            DataTable loTable = Daybook(loSession, 1, 0, 0, 1);
            DataRow loRow = Assert.Single(loTable.Rows.Cast<DataRow>());
            // Only firm 001's two NSE rows are summed: 5 + 7 = 12, 1 + 2 = 3, 100 + 200 = 300.
            // Decimal cells become long so they compare with the long literals; text cells compare
            // as they are.
            Assert.Equal(new object[] { "001", "A1", 12L, 3L, 300L }, new[] { "FIRMNUMBER", "AREA", "EXCHANGELAN", "NUMBEROFTRANSACTION", "CURRENCYVALUE" }.Select(c => loRow[c] is decimal n ? (long)n : loRow[c]));
            // The message reports the number of rows the report returns.
            Assert.Equal("Rows Fetched=1", loSession.gcErrormessage);
        }

        [Fact]
        public void getBillsummaryInformation_filters_exchange_book_type_amounts_branches_and_dates()
        {
            Velmera.branomex loSession = TestSession.Open(mcDaybook);
            // With entire 0 and mode 6, bounds 5 to 9 keep both NSE rows (5 + 7 = 12); the BSE row
            // of 9 is left out although it lies inside the bounds.
            Assert.Equal(new[] { "12" }, TestSession.Column(Daybook(loSession, 0, 5, 9, 6), "EXCHANGELAN"));
            // Narrowing the bounds to 5 to 5 keeps only branch B1's row of 5.
            Assert.Equal(new[] { "5" }, TestSession.Column(Daybook(loSession, 0, 5, 5, 6), "EXCHANGELAN"));
            // Mode -6 with entire 1 returns one row per exchange code, BSE before NSE.
            Assert.Equal(new[] { "BSE", "NSE" }, TestSession.Column(Daybook(loSession, 1, 0, 0, -6), "EXCHANGECODE"));
            // Mode 4 reads the book-type table: the C row last dated 5 January lies inside the
            // window and the PC row dated 6 February does not.
            Assert.Equal(new[] { "C" }, TestSession.Column(Daybook(loSession, 1, 0, 0, 4), "BOOKTYPECODE"));
            loSession.gcBranchid = "41";
            loSession.gcBranchcode = "B2";
            // A branch login with code B2 sees only B2's own row of 7.
            Assert.Equal(new[] { "7" }, TestSession.Column(Daybook(loSession, 1, 0, 0, 1), "EXCHANGELAN"));
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "B3", "" };
            // With the sub-branch list B1 and B3 the rows come from those branches, B3's 9 before
            // B1's 5, and the login's B2 row is not included.
            Assert.Equal(new[] { "9", "5" }, TestSession.Column(Daybook(loSession, 1, 0, 0, 6), "EXCHANGELAN"));
        }

        [Fact]
        public void getBillsummaryInformation_closes_a_sub_branch_list_without_a_blank_slot()
        {
            Velmera.branomex loSession = TestSession.Open(mcDaybook);
            loSession.gcBranchid = "41";
            loSession.gnSubho = 1;
            // A one-entry sub-branch list with no closing empty entry must still give a usable
            // branch filter.
            loSession.gaSubbranchho = new[] { "B2" };
            // The expected result is B2's row of 7.
            Assert.Equal(new[] { "7" }, TestSession.Column(Daybook(loSession, 1, 0, 0, 1), "EXCHANGELAN"));
        }

        [Fact]
        public void getBillsummaryInformation_book_type_and_service_tax_modes_filter_their_own_table_by_exchange_and_branch()
        {
            // Adds a book-type row tied to exchange NSE and branch B2, and two service-tax rows
            // for branch B2, one on NSE and one on BSE.
            Velmera.branomex loSession = TestSession.Open(mcDaybook + @"
INSERT INTO cashbooktype (FIRMNUMBER, FIRMNAME, KEYFIELD, BOOKTYPECODE, INSTYPE, LEANAMOUNT, LASTDATE, EXCHANGECODE, BRANCHCODE, BOID) VALUES ('001', 'Firm one', 3, 'C', 'CQ', 20, '07-Jan-2024', 'NSE', 'B2', 'B2');
INSERT INTO accountservicetax (FIRMNUMBER, KEYFIELD, SERVICETAXCODE, LASTDATE, EXCHANGECODE, BOOKTYPECODE, BRANCHCODE) VALUES ('001', 1, 'ST1', '07-Jan-2024', 'NSE', 'C', 'B2');
INSERT INTO accountservicetax (FIRMNUMBER, KEYFIELD, SERVICETAXCODE, LASTDATE, EXCHANGECODE, BOOKTYPECODE, BRANCHCODE) VALUES ('001', 2, 'ST2', '07-Jan-2024', 'BSE', 'C', 'B2');
");
            // With entire 0, mode 4 keeps only the book-type row tagged NSE; the older C and PC
            // rows carry no exchange code.
            Assert.Equal(new[] { "CQ" }, TestSession.Column(Daybook(loSession, 0, 0, 0, 4), "INSTYPE"));
            // Mode 12 reads the service-tax table and keeps the NSE code ST1 over the BSE code
            // ST2.
            Assert.Equal(new[] { "ST1" }, TestSession.Column(Daybook(loSession, 0, 0, 0, 12), "SERVICETAXCODE"));
            loSession.gcBranchid = "41";
            loSession.gcBranchcode = "B2";
            // Mode 5 under branch B2 returns the added row's amount of 20.
            Assert.Equal(new[] { 20m }, TestSession.Column(Daybook(loSession, 0, 0, 0, 5), "LEANAMOUNT").Select(decimal.Parse));
            loSession.gcBranchcode = "B1";
            // Both service-tax rows belong to B2, so a B1 login gets no rows from mode 12.
            Assert.Empty(Daybook(loSession, 1, 0, 0, 12).Rows);
        }

        /// <summary>
        /// Seed for demattransaction: five transactions for firm 001, four dated 5 January on NSE
        /// and one dated 7 January on BSE, with scrips (S2 without an opening date), entity,
        /// instruction, opening-slip, group, type and DP masters, and two holding rows keyed by
        /// lower-case ISINs.
        /// </summary>
        private const string mcDemat = @"
INSERT INTO vw_dmattransactiondetails_multientitylot (FIRMNUMBER, ISIN2, SCRIPCODE, SETTFLAG, TRXTYPE, DDPPID, DDPCLTID, DEPTRXID, DEPTRXTYPE, BRANCHCODE, PARTYCODE, QTY, EXCHANGE, BOOKTYPE, SETTTYPE, TRANDATE, SETTDATE, GROUPCODE, PHYSLIP, ACTIVETAGTYPE, ACTIVE, REAPPAVALS, APPROAVALS) VALUES ('001', 'INE001', 'S1', 'N', 1, 'IN30', 'C001', 'T1', 1, 'B1', 'P1', 100, 'NSE', 'CM', 5, '05/01/2024 10:30', '06/01/2024', 'G1', NULL, 0, 0, 2, 0);
INSERT INTO vw_dmattransactiondetails_multientitylot (FIRMNUMBER, ISIN2, SCRIPCODE, SETTFLAG, TRXTYPE, DDPPID, DDPCLTID, DEPTRXID, DEPTRXTYPE, BRANCHCODE, PARTYCODE, QTY, EXCHANGE, BOOKTYPE, SETTTYPE, TRANDATE, SETTDATE, GROUPCODE, PHYSLIP, ACTIVETAGTYPE, ACTIVE, REAPPAVALS, APPROAVALS) VALUES ('001', 'INE002', 'S2', 'A', 95599, 'IN30', 'C001', 'T2', 1, 'B1', 'P1', 50, 'NSE', 'CM', 5, '05/01/2024 11:00', '06/01/2024', 'G1', NULL, 8, 0, 0, 0);
INSERT INTO vw_dmattransactiondetails_multientitylot (FIRMNUMBER, ISIN2, SCRIPCODE, SETTFLAG, TRXTYPE, DDPPID, DDPCLTID, DEPTRXID, DEPTRXTYPE, BRANCHCODE, PARTYCODE, QTY, EXCHANGE, BOOKTYPE, SETTTYPE, TRANDATE, SETTDATE, GROUPCODE, PHYSLIP, ACTIVETAGTYPE, ACTIVE, REAPPAVALS, APPROAVALS) VALUES ('001', 'INE003', 'S3', 'N', -2, 'IN30', 'C002', 'T3', 1, 'B2', 'P2', 70, 'NSE', 'CM', 5, '05/01/2024 12:00', '06/01/2024', 'G1', 'SL1', 1, 0, 0, 0);
INSERT INTO vw_dmattransactiondetails_multientitylot (FIRMNUMBER, ISIN2, SCRIPCODE, SETTFLAG, TRXTYPE, DDPPID, DDPCLTID, DEPTRXID, DEPTRXTYPE, BRANCHCODE, PARTYCODE, QTY, EXCHANGE, BOOKTYPE, SETTTYPE, TRANDATE, SETTDATE, GROUPCODE, PHYSLIP, ACTIVETAGTYPE, ACTIVE, REAPPAVALS, APPROAVALS) VALUES ('001', 'INE004', 'S4', 'N', 7, 'IN30', 'C002', 'T4', 1, 'B2', 'P2', 70, 'NSE', 'CM', 5, '05/01/2024 12:00', '06/01/2024', 'G1', NULL, 1, 0, 0, 0);
INSERT INTO vw_dmattransactiondetails_multientitylot (FIRMNUMBER, ISIN2, SCRIPCODE, SETTFLAG, TRXTYPE, DDPPID, DDPCLTID, DEPTRXID, DEPTRXTYPE, BRANCHCODE, PARTYCODE, QTY, EXCHANGE, BOOKTYPE, SETTTYPE, TRANDATE, SETTDATE, GROUPCODE, PHYSLIP, ACTIVETAGTYPE, ACTIVE, REAPPAVALS, APPROAVALS) VALUES ('001', 'INE005', 'S5', 'N', 1, 'IN30', 'C002', 'T5', 1, 'B2', 'P2', 70, 'BSE', 'CM', 5, '07/01/2024 12:00', '08/01/2024', 'G1', NULL, 1, 0, 0, 0);
INSERT INTO tblscrips (SCRIPCODE, SCRIPNAME, OPENINGDATE) VALUES ('S1', 'Scrip one', '01-Jan-2020');
INSERT INTO tblscrips (SCRIPCODE, SCRIPNAME) VALUES ('S2', 'Scrip two');
INSERT INTO tblscrips (SCRIPCODE, SCRIPNAME, OPENINGDATE) VALUES ('S3', 'Scrip three', '01-Jan-2021');
INSERT INTO entitymaster (FIRMNUMBER, STPACCOUNTNUMBER, DDPID, BRANCHCODE, ENTITYNAME, ACCOUNTNUMBER) VALUES ('001', 'C001', '1', 'B1', 'Entity one', 'A1');
INSERT INTO entitymaster (FIRMNUMBER, STPACCOUNTNUMBER, BRANCHCODE, ENTITYNAME, ACCOUNTNUMBER) VALUES ('001', 'P1', 'B1', 'Entity one', 'A1');
INSERT INTO instruction (FIRMNUMBER, DDPID, DDPCLTID, DEPTRXID, EXCTRXTYPE, SENTDATE) VALUES ('001', 'IN30', 'C001', 'T1', 1, '05-Jan-2024');
INSERT INTO DMATOPENINGSLIP (FIRMNUMBER, DEPOSITORYCODE, BODCLIENTID, PARTYCODE, OPENINGDATE) VALUES ('001', 'IN30', 'C001', 'P1', '01-Jan-2023');
INSERT INTO tblgroup (FIRMNUMBER, GROUPCODE) VALUES ('001', 'G1');
INSERT INTO tbldmattrxtypemaster (TABLETRXCODE, TRXDESC, TRANTYPEDESC) VALUES (1, 0, 'Delivery in');
INSERT INTO dpdetailmaster (DPCODE, DPNAME) VALUES ('IN30', 'NSDL DP');
INSERT INTO dpholdingtransaction (ISIN1, PARTYCODE, SCRIPCODE, CUSTODIANACCOUNT, PARVALUE, BRANCHCODE, SETTFLAG, VALTABLENAME, TRXACTIVETAGTYPE, ADDDPCODE, ROLLTYPE, TRXTYPE, ACTIVETAGTYPE, ACTIVE, REAPPAVALS, EXCHANGE, TRANDATE, PHYSLIP, GROUPCODE) VALUES ('ine001', 'P1', 'S1', 'CU1', 10, 'B1', 'N', 'V1', 1, 'IN30', 1, 1, 0, 0, 3, 'NSE', '05/01/2024', NULL, 'G1');
INSERT INTO dpholdingtransaction (ISIN1, PARTYCODE, SCRIPCODE, CUSTODIANACCOUNT, PARVALUE, BRANCHCODE, SETTFLAG, VALTABLENAME, TRXACTIVETAGTYPE, ADDDPCODE, ROLLTYPE, TRXTYPE, ACTIVETAGTYPE, ACTIVE, REAPPAVALS, EXCHANGE, TRANDATE, PHYSLIP) VALUES ('ine002', 'P1', 'S2', 'CU1', 20, 'B1', 'A', 'V1', 0, 'IN30', 7, 1, 0, 0, 0, 'NSE', '05/01/2024', NULL);
";

        /// <summary>
        /// The day arguments become dates in January 2024; the criteria text defaults to empty.
        /// </summary>
        private static DataTable Demat(Velmera.branomex toSession, int tnMode, int tnStartday, int tnEndday, string tcCriteria = "") =>
            new AldeRia.branomex().demattransaction(0, "NSE", 1, "", 0, 0, 0, tnMode, 1, "", "", "", "", new DateTime(2024, 1, tnStartday), new DateTime(2024, 1, tnEndday), tcCriteria, 0, toSession);

        [Fact]
        public void demattransaction_lists_the_days_transactions_with_their_status_marks()
        {
            Velmera.branomex loSession = TestSession.Open(mcDemat);
            // Mode 4 over 5 January only.
            DataTable loTable = Demat(loSession, 4, 5, 5);
            // INE005 is dated 7 January and on BSE, so it stays out; INE004, type 7, also stays
            // out. The order puts INE002 first.
            Assert.Equal(new[] { "INE002", "INE001", "INE003" }, TestSession.Column(loTable, "ISIN"));
            // Each row carries its own status mark, checked as 6, 1 and 3.
            Assert.Equal(new[] { "6", "1", "3" }, TestSession.Column(loTable, "active"));
            // INE003, whose type is -2, is the only SELL.
            Assert.Equal(new[] { "BUY", "BUY", "SELL" }, TestSession.Column(loTable, "TRANSACTIONTYPE"));
            // The message ends with the row count.
            Assert.Equal("Rows :3", loSession.gcErrormessage);
        }

        [Fact]
        public void demattransaction_modes_sort_filter_opening_dates_read_holdings_and_refuse_modes_without_sql()
        {
            Velmera.branomex loSession = TestSession.Open(mcDemat);
            // Mode 6 over the whole month returns the three scrips in the same order as mode 4.
            Assert.Equal(new[] { "S2", "S1", "S3" }, TestSession.Column(Demat(loSession, 6, 1, 31), "Scrip Code"));
            loSession.gcConn.Open();
            // The opening-date criteria drop INE002, whose scrip S2 has no opening date in
            // tblscrips.
            Assert.Equal(new[] { "INE001", "INE003" }, TestSession.Column(Demat(loSession, 4, 1, 31, " opening date"), "ISIN"));
            loSession.gcConn.Open();
            // Mode 8 reads the holding table, where only the ine001 row is expected back.
            DataRow loRow = Assert.Single(Demat(loSession, 8, 1, 31).Rows.Cast<DataRow>());
            // The lower-case ISIN comes back upper-cased, with text labels and the firm number.
            Assert.Equal(new object[] { "INE001", "Active", "purchaseinout", "001" }, new[] { "ISIN", "DETAILEDDESC", "CONDITION", "FIRMNUMBER" }.Select(c => loRow[c]));
            loSession.gcConn.Open();
            // Mode 3 gives back null instead of a table.
            Assert.Null(Demat(loSession, 3, 5, 5));
            // The error text begins with the Oracle command's own message.
            Assert.StartsWith("Error:OracleCommand.CommandText is invalid", loSession.gcErrormessage);
            // The same text ends with a three-digit location.
            Assert.Matches(@"line no:\d{3}$", loSession.gcErrormessage);
        }

        /// <summary>
        /// Seed for getClientlisttable: two firm-001 clients in branches Y1/B1 and Y2/B2 with units
        /// INDIVIDUAL and CORPORATE, one firm-002 client, one detail row for C1, and branch,
        /// adviser, unit, occupation, qualification, country, pincode and relation masters, most
        /// filled for C1 only.
        /// </summary>
        private const string mcClients = @"
INSERT INTO clientm (FIRMNUMBER, CLIENTCODE, CLIENTNAME, BRANCHID, BRANCHCODE, UNITCODE, OCCUPATIONCODE, QUALIFICODE, RESIDENTINDICATOR, RESCOUNTRY, RESPINCODE, DEPENDANTS, FINYEAR, INCEPTIONDATE, APPLNTCODE, RELATCHCODE) VALUES ('001', 'C1', 'Asha', 'Y1', 'B1', 'U1', 'O1', 'Q1', 'R', 'IN', '400001', 2, 2024, '05-Jan-2024', 'C2', 'R1');
INSERT INTO clientm (FIRMNUMBER, CLIENTCODE, CLIENTNAME, BRANCHID, BRANCHCODE, UNITCODE, RESIDENTINDICATOR, RESCOUNTRY, FINYEAR, INCEPTIONDATE) VALUES ('001', 'C2', 'Bala', 'Y2', 'B2', 'U2', 'R', 'IN', 2023, '06-Feb-2023');
INSERT INTO clientm (FIRMNUMBER, CLIENTCODE, CLIENTNAME, BRANCHID, BRANCHCODE) VALUES ('002', 'C9', 'Other firm', 'Y1', 'B1');
INSERT INTO clientdetail (FIRMNUMBER, CLIENTCODE, CLIENTNAME, BRANCHID, BRANCHCODE, UNITCODE, FINYEAR, MONTHNUMBER, PHASECODE) VALUES ('001', 'C1', 'Asha', 'Y1', 'B1', 'U1', 2024, 1, 'P1');
INSERT INTO branchm (FIRMNUMBER, BRANCHID, BRANCHCODE, BRANCHNAME) VALUES ('001', 'Y1', 'B1', 'Main');
INSERT INTO branchm (FIRMNUMBER, BRANCHID, BRANCHCODE, BRANCHNAME) VALUES ('001', 'Y2', 'B2', 'Second');
INSERT INTO brokaddm (FIRMNUMBER, BRANCHID, BRANCHCODE, BRANCHNAME, REMUNARATIONTYPE, REMUNARATION) VALUES ('001', 'Y1', 'B1', 'Adviser one', 'F', 100);
INSERT INTO brokaddmlt (FIRMNUMBER, BRANCHID, BRANCHCODE, BRANCHNAME, REMUNARATIONTYPE, REMUNARATION) VALUES ('001', 'Y1', 'B1', 'Adviser one', 'F', 100);
INSERT INTO unit (FIRMNUMBER, UNITCODE, UNITNAME) VALUES ('001', 'U1', 'INDIVIDUAL');
INSERT INTO unit (FIRMNUMBER, UNITCODE, UNITNAME) VALUES ('001', 'U2', 'CORPORATE');
INSERT INTO ind375m (FIRMNUMBER, OCCUPATIONCODE) VALUES ('001', 'O1');
INSERT INTO qualifim (FIRMNUMBER, QUALIFICODE) VALUES ('001', 'Q1');
INSERT INTO country (COUNTRYCODE) VALUES ('IN');
INSERT INTO pincodedata (FIRMNUMBER, PINCODE, PINCODETYPE) VALUES ('001', '400001', 'Respincode');
INSERT INTO relationts (FIRMNUMBER, RELATIVECODE) VALUES ('001', 'R1');
";

        /// <summary>
        /// The helper leaves the firm and an unnamed text argument fixed; tests pass the mode, the
        /// main and sub filter texts, and the order text.
        /// </summary>
        private static DataTable Clients(Velmera.branomex toSession, int tnMode, string tcMainstring = "", string tcSubstring = "", string tcOrder = "") =>
            new AldeRia.branomex().getClientlisttable(tnMode, 1, "", tcOrder, tcMainstring, tcSubstring, "", toSession);

        [Fact]
        public void getClientlisttable_lists_the_firms_clients()
        {
            Velmera.branomex loSession = TestSession.Open(mcClients);
            DataTable loTable = Clients(loSession, 0);
            // Firm 002's client C9 is left out; the codes are sorted first because the row order
            // is not checked.
            Assert.Equal(new[] { "C1", "C2" }, TestSession.Column(loTable, "CLIENTCODE").OrderBy(c => c));
            // The message ends with the count of rows loaded.
            Assert.Equal("LOADED 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getClientlisttable_mode_17_counts_the_clients_its_filter_keeps_and_refuses_a_statement_as_filter()
        {
            Velmera.branomex loSession = TestSession.Open(mcClients);
            // Mode 17 returns one count row covering both firm-001 clients.
            Assert.Equal(new[] { "2" }, TestSession.Column(Clients(loSession, 17), "CNT"));
            // The main filter text refers to the alias cA; keeping unit U1 leaves one client.
            Assert.Equal(new[] { "1" }, TestSession.Column(Clients(loSession, 17, " and cA.unitcode = 'U1'"), "CNT"));
            // A whole statement passed as filter text gives back null.
            Assert.Null(Clients(loSession, 17, "delete from lihform_mst where formnumber='27'"));
            // The database's ORA-00933 error is kept with the method name and a number; line
            // breaks are replaced before matching.
            Assert.Matches(@"^PROCERROR ORA-00933: .*getClientlisttable \d+$", loSession.gcErrormessage.Replace(Environment.NewLine, " "));
        }

        [Fact]
        public void getClientlisttable_keeps_a_branch_login_to_its_branches()
        {
            Velmera.branomex loSession = TestSession.Open(mcClients);
            // This login's branch code Y2 matches C2's BRANCHID column, not its BRANCHCODE of B2.
            loSession.gcBranchid = "Y5";
            loSession.gcBranchcode = "Y2";
            Assert.Equal(new[] { "C2" }, TestSession.Column(Clients(loSession, 0), "CLIENTCODE"));
            // Mode 21 can return several rows for one client, so they are reduced to distinct
            // codes before the check.
            Assert.Equal(new[] { "C2" }, TestSession.Column(Clients(loSession, 21), "CLIENTCODE").Distinct());
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "Y1", "Y2", "" };
            // With gnSubho set, the list Y1 and Y2 takes both clients in again.
            Assert.Equal(2, Clients(loSession, 0).Rows.Count);
        }

        [Fact]
        public void getClientlisttable_mode_8_lists_each_client_once_with_its_own_unit()
        {
            Velmera.branomex loSession = TestSession.Open(mcClients);
            // Each client appears once, paired with the name of its own unit.
            Assert.Equal(new[] { "C1 INDIVIDUAL", "C2 CORPORATE" }, Clients(loSession, 8).Rows.Cast<DataRow>().Select(r => r["CLIENTCODE"] + " " + r["UNITNAME"]).OrderBy(c => c));
        }

        /// <summary>
        /// Seed for Billsummary: two banks, ledger GL1 with its codes, group tree and
        /// bill-outstanding row, journal rows for GL1 and GL2, and three glsmasterview rows: GL1
        /// with amounts on BK1, GL2 without amounts on BK1, and GL1 with zero amounts on BK2.
        /// </summary>
        private const string mcLedgers = @"
INSERT INTO schbranches (FIRMNUMBER, BANKCODE, DESCRIPTION) VALUES ('001', 'BK1', 'Bank one');
INSERT INTO schledgers (FIRMNUMBER, FINANCIALYEAR, LEDGERCODE, MAINGROUPCODE, GROUPCODE, LEDGERNAME, LEDGERAPPDATE, NIGHTSPROOF, CREDITBILLWISE, EXTRA1, CONDITIONSTART, CONDITION, CONDITIONEND) VALUES ('001', 2024, 'GL1', 'MG', 'G1', 'Ledger one', '01-Apr-2024', 'N', 'Y', 5, '<a [glcode] [title]>', '[ledcd]', '</a>');
INSERT INTO schledgercodes (FIRMNUMBER, LEDGERCODE, MAINLEDGERCODE, LEDGERGLCODE, HIERARICHALORDER, MAXIMUMBILLNO) VALUES ('001', 'GL1', 'ML1', 'GL1', 1, 3);
INSERT INTO schaccountgroups (FIRMNUMBER, GROUPCODE, PARENTGROUP, ROOTID, GROUPNAME, NATURE, HEADCODE, DEALERTYPE) VALUES ('001', 'G1', NULL, NULL, 'Group one', 1, 'GL1', 'D');
INSERT INTO schaccountgroups (FIRMNUMBER, GROUPCODE, PARENTGROUP, ROOTID, GROUPNAME, NATURE) VALUES ('001', 'G2', 'G1', 'G3', 'Group two', 1);
INSERT INTO schaccountgroups (FIRMNUMBER, GROUPCODE, GROUPNAME, NATURE) VALUES ('001', 'G3', 'Main group', 3);
INSERT INTO schglcodewiseledgercodes (FIRMNUMBER, BRANCHCODE, GLCODE, LEDCODE, LEDTYPE, BANKAC) VALUES ('001', 'B1', 'GL1', 'LC1', 'P', 'N');
INSERT INTO ledgerops (FIRMNUMBER, BANKCODE, LEDGERGLCODE, LEDCODE, BSE_ENTRYTYPE, LEDGERAMOUNT, COMPLEDGERAMOUNT) VALUES ('001', 'BK1', 'GL1', 'LC1', 'M', 100, 40);
INSERT INTO ledgerops (FIRMNUMBER, BANKCODE, LEDGERGLCODE, LEDCODE, BSE_ENTRYTYPE, LEDGERAMOUNT, COMPLEDGERAMOUNT) VALUES ('001', 'BK1', 'GL2', 'LC2', 'M', 50, 50);
INSERT INTO ledgersummary (FIRMNUMBER, BANKCODE, LEDGERGLCODE, FINANCIALYEAR) VALUES ('001', 'BK1', 'GL1', 2024);
INSERT INTO schgllmledgers (FIRMNUMBER, MAINGLCODE, LEDGERGLCODE, TAG, BSE_ENTRYTYPE) VALUES ('001', 'GL1', 'GL1', 2, 'M');
INSERT INTO billoutstanding (FIRMNUMBER, LEDGERGLCODE, OBDB, OBCR, AMT, AMTCR, RECEIVABLEDATA) VALUES ('001', 'GL1', 10, 0, 5, 0, 3);
INSERT INTO glsmasterview (FIRMNUMBER, BANKCODE, GLCODE, MODULE_HEAD, HEADS, LEDCODE, LEB_HEAD, LEDGERAPPDATE, LEDGERNAME, NIGHTSPROOF, DEALERTYPE, PARENT, CREDITBILLWISE, BSE_ENTRYTYPE, TAG, OBDB, OBCR, OBBALANCE, OBBALANCECR, AMT, AMTCR, RECEIVABLEDATA) VALUES ('001', 'BK1', 'GL1', 'Accounts', 'Head one', 'LC1', 'Ledger', '01-Apr-2024', 'Ledger one', 'N', 'D', 'P1', 'Y', 'M', 'T', 60, 0, 60, 0, 60, 0, 0);
INSERT INTO glsmasterview (FIRMNUMBER, BANKCODE, GLCODE, HEADS, LEDCODE, LEDGERNAME, PARENT, BSE_ENTRYTYPE) VALUES ('001', 'BK1', 'GL2', 'Head two', 'LC2', 'Ledger two', 'P1', 'M');
INSERT INTO schbranches (FIRMNUMBER, BANKCODE, DESCRIPTION) VALUES ('001', 'BK2', 'Bank two');
INSERT INTO glsmasterview (FIRMNUMBER, BANKCODE, GLCODE, HEADS, LEDCODE, LEDGERNAME, PARENT, BSE_ENTRYTYPE, OBDB, OBCR, OBBALANCE, OBBALANCECR, AMT, AMTCR, RECEIVABLEDATA) VALUES ('001', 'BK2', 'GL1', 'Head three', 'LC3', 'Ledger three', 'P1', 'M', 0, 0, 0, 0, 0, 0, 0);
";

        /// <summary>
        /// Both filter texts are 1=1, so rows are limited only by session scope and mode; the dates
        /// are 31 December 2024 and 1 June 2024.
        /// </summary>
        private static DataTable Bills(Velmera.branomex toSession, int tnIncludejv, int tnMode) =>
            new AldeRia.branomex().Billsummary("", 1, "", tnIncludejv, tnMode, "1=1", "1=1", new DateTime(2024, 12, 31), toSession, 0, new DateTime(2024, 6, 1));

        [Fact]
        public void Billsummary_lists_the_unbalanced_ledgers_with_the_banks()
        {
            Velmera.branomex loSession = TestSession.Open(mcLedgers);
            // Reports in this group are ordered by the HEADS column.
            loSession.gcReportorder = "Heads";
            DataTable loTable = Bills(loSession, 0, 2);
            // Each bank's description appears among the heads; GL2's Head two is not listed, while
            // BK2's all-zero Head three is.
            Assert.Equal(new[] { "Bank one", "Bank two", "Head one", "Head three" }, TestSession.Column(loTable, "HEADS"));
            // Only Head one carries the opening debit of 60; the bank rows carry 0.
            Assert.Equal(new[] { "0", "0", "60", "0" }, TestSession.Column(loTable, "OBDB"));
            // The message ends with the row count.
            Assert.Equal("No of records in Billsum 4", loSession.gcErrormessage);
        }

        [Fact]
        public void Billsummary_runs_from_the_start_with_its_optional_parameters_left_out()
        {
            Velmera.branomex loSession = TestSession.Open(mcLedgers);
            loSession.gcReportorder = "Heads";
            // The eight strings cover only the leading parameters; Start.Invoke must convert them
            // and fill the rest itself, and the result should match the direct call.
            object loResult = Sydalia.Run.Start.Invoke(loSession, "AldeRia.branomex", "Billsummary", new[] { "", "1", "", "0", "2", "1=1", "1=1", "2024-12-31" }, out _, out _);
            Assert.Equal(new[] { "Bank one", "Bank two", "Head one", "Head three" }, TestSession.Column((DataTable)loResult, "HEADS"));
        }

        [Fact]
        public void Billsummary_keeps_a_branch_to_its_banks_sums_the_journal_and_links_the_last_row()
        {
            Velmera.branomex loSession = TestSession.Open(mcLedgers);
            loSession.gcReportorder = "Heads";
            // With the journal included, mode 4 returns opening balances 60 and 0.
            Assert.Equal(new[] { "60", "0" }, TestSession.Column(Bills(loSession, 1, 4), "OBBALANCE"));
            loSession.gcConn.Open();
            DataTable loTable = Bills(loSession, 0, 1);
            // In mode 1 only the last row carries the closing text from the ledger's CONDITIONEND;
            // the rows before it are null.
            Assert.Equal(new[] { null, null, null, "</a>" }, TestSession.Column(loTable, "CONDITION"));
            loSession.gcConn.Open();
            loSession.gcBranchid = "1B";
            loSession.gcBranchcode = "BK1";
            // A login with branch code BK1 sees only its bank and its head.
            Assert.Equal(new[] { "Bank one", "Head one" }, TestSession.Column(Bills(loSession, 0, 2), "HEADS"));
            loSession.gcConn.Open();
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BK2", "BK9", "" };
            // The sub-branch list replaces BK1 with BK2; BK9 has no rows, so only BK2's bank and
            // head remain.
            Assert.Equal(new[] { "Bank two", "Head three" }, TestSession.Column(Bills(loSession, 0, 2), "HEADS"));
        }

        [Fact]
        public void Billsummary_with_the_journal_keeps_a_branch_to_its_banks_and_a_cross_dealer_to_its_banks_and_agencies()
        {
            // Adds a third bank whose ANGENCODE points at BK2.
            Velmera.branomex loSession = TestSession.Open(mcLedgers + "INSERT INTO schbranches (FIRMNUMBER, BANKCODE, DESCRIPTION, ANGENCODE) VALUES ('001', 'BK3', 'Bank three', 'BK2');");
            loSession.gcReportorder = "Heads";
            loSession.gcBranchid = "1B";
            loSession.gcBranchcode = "BK1";
            // With the journal included, a BK1 login still gets opening balances 60 and 0.
            Assert.Equal(new[] { "60", "0" }, TestSession.Column(Bills(loSession, 1, 4), "OBBALANCE"));
            loSession.gcConn.Open();
            loSession.gnSubho = 1;
            loSession.gnCrossdealerfilter = 1;
            loSession.gaSubbranchho = new[] { "BK2", "BK3", "" };
            loSession.gaSubbranchcode = new[] { "BK2", "" };
            // With the cross-dealer flag, bank BK3, whose ANGENCODE is BK2, appears beside BK2's
            // bank and head.
            Assert.Equal(new[] { "Bank three", "Bank two", "Head three" }, TestSession.Column(Bills(loSession, 0, 2), "HEADS"));
        }

        [Fact]
        public void getClientlisttable_modes_close_their_subqueries_join_before_filtering_and_select_the_dependants()
        {
            Velmera.branomex loSession = TestSession.Open(mcClients);
            // Mode 2 returns one row per firm-001 client.
            Assert.Equal(2, Clients(loSession, 2).Rows.Count);
            // Mode 6 returns only C1, with or without an order text that names an alias.
            Assert.Equal(new[] { "C1" }, TestSession.Column(Clients(loSession, 6), "CLIENTCODE"));
            Assert.Equal(new[] { "C1" }, TestSession.Column(Clients(loSession, 6, "", "", "cl. applstatgrpcode , applstat"), "CLIENTCODE"));
            // The main filter uses the alias cl; both clients have a financial year above 2000.
            Assert.Equal(new[] { "C1", "C2" }, TestSession.Column(Clients(loSession, 24, " and cl.finyear > 2000"), "CLIENTCODE").OrderBy(c => c));
            // C1's branch has an adviser row and C2's does not, so C2's branch name is null.
            Assert.Equal(new[] { "Adviser one", null }, TestSession.Column(Clients(loSession, 13, "", "", " applstatgrpcode , applstat , clientcode"), "BRANCHNAME"));
            DataRow loRow = Assert.Single(Clients(loSession, 5).Rows.Cast<DataRow>());
            // Mode 5 returns only C1, with its adviser branch code and its 2 dependants.
            Assert.Equal(new object[] { "C1", "B1", "2" }, new[] { "CLIENTCODE", "ADVBRANCHCODE", "DEPENDANTS1" }.Select(c => Convert.ToString(loRow[c])));
            // Mode 86 takes a quoted client list as its main text.
            Assert.Equal(new[] { "C1" }, TestSession.Column(Clients(loSession, 86, "'C1'"), "CLIENTCODE"));
            // Mode 21 gives 12 rows from this seed.
            Assert.Equal(12, Clients(loSession, 21).Rows.Count);
            Assert.Equal(new[] { "Adviser one", null }, TestSession.Column(Clients(loSession, 30, "", "", " applstatgrpcode , applstat , clientcode"), "BRANCHNAME"));
            // Mode 49 gives no rows.
            Assert.Empty(Clients(loSession, 49).Rows);
            // The message counts the last call's rows, here 0.
            Assert.Equal("LOADED 0", loSession.gcErrormessage);
        }

        [Fact]
        public void getClientlisttable_count_modes_group_the_columns_they_show_and_count_a_branch_logins_clients()
        {
            Velmera.branomex loSession = TestSession.Open(mcClients);
            // C2 has no dependants value and its group shows 0; C1's shows 2.
            Assert.Equal(new[] { "0", "2" }, TestSession.Column(Clients(loSession, 300), "DEPENDANTS").OrderBy(c => c));
            // Mode 35 returns two groups, each counting one client.
            Assert.Equal(new[] { "1", "1" }, TestSession.Column(Clients(loSession, 35), "CNT"));
            DataRow loRow = Assert.Single(Clients(loSession, 89).Rows.Cast<DataRow>());
            // Mode 89 returns a single group: one client with 2 dependants in unit INDIVIDUAL.
            Assert.Equal(new object[] { "1", "2", "INDIVIDUAL" }, new[] { "CNT", "DEPENDANTS", "UNITNAME" }.Select(c => Convert.ToString(loRow[c])));
            loSession.gcBranchid = "Y5";
            loSession.gcBranchcode = "Y2";
            // Under the Y2 login each of modes 1, 17 and 23 counts one client.
            Assert.Equal(new[] { "1", "1", "1" }, new[] { 1, 17, 23 }.Select(n => TestSession.Column(Clients(loSession, n), "CNT").Single()));
        }

        [Fact]
        public void getClientlisttable_modes_close_their_lists_join_before_filtering_and_pad_their_union_arms()
        {
            // Adds a CCODEIL row for C1 that fills COLUMN150.
            Velmera.branomex loSession = TestSession.Open(mcClients + "INSERT INTO CCODEIL (FIRMNUMBER, CLIENTCODE, PKEY, NAME, COLUMN150) VALUES ('001', 'C1', 1, 'Asha', 'last');");
            Assert.Equal(new[] { "C1" }, TestSession.Column(Clients(loSession, 7), "CLIENTCODE"));
            // The main and sub filters each pick a different client, and both clients come back
            // together.
            Assert.Equal(new[] { "C1", "C2" }, TestSession.Column(Clients(loSession, 66, " and clientcode = 'C2'", " and clientcode = 'C1'"), "CLIENTCODE").OrderBy(c => c));
            // Mode 84 with a cA filter on C1 returns C1's branch id Y1.
            Assert.Equal(new[] { "Y1" }, TestSession.Column(Clients(loSession, 84, " and cA.clientcode = 'C1'"), "BRANCHID"));
            // Modes 71, 77 and 88 each return two rows from this seed.
            Assert.Equal(new[] { 2, 2, 2 }, new[] { 71, 77, 88 }.Select(n => Clients(loSession, n).Rows.Count));
            DataTable loTable = Clients(loSession, 99, "'C1'");
            // Mode 99 returns 185 columns.
            Assert.Equal(185, loTable.Columns.Count);
            // The last column holds the CCODEIL value for one row and a null for the other.
            Assert.Equal(new object[] { DBNull.Value, "last" }, loTable.Rows.Cast<DataRow>().Select(r => r[184]).OrderBy(c => c as string));
            loSession.gcBranchid = "Y5";
            loSession.gcBranchcode = "Y2";
            // Under the Y2 login modes 71 and 88 return one row, mode 86 for C1 none, and mode 4
            // still two.
            Assert.Equal(new[] { 1, 1, 0, 2 }, new[] { Clients(loSession, 71), Clients(loSession, 88), Clients(loSession, 86, "'C1'"), Clients(loSession, 4) }.Select(t => t.Rows.Count));
        }
    }
}
