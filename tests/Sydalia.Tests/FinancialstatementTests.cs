/*
 * Tests the client-list and statement methods of financialstatement.financestmt against Oracle
 * rows seeded by the SQL script constants. Each test passes a script to TestSession.Open and sets
 * the firm and branch-scope fields on the returned session before calling one method. It then
 * checks the returned DataTable's columns, row order or distinct values, and the message the
 * method leaves in gcErrormessage. Scope fields stay on a session once set, so several tests open
 * a fresh one between cases. The failure tests expect a null table or false, a message ending in a
 * positive line number, and a closed connection.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>The financial statement jobs of financialstatement.financestmt.</summary>
    public class FinancialstatementTests
    {
        // The client list is firm-prefixed (<firm>partymaster): an Oracle table name starts with a letter.
        private const string mcDigitalclients = @"
CREATE TABLE LD1partymaster (partycode VARCHAR2(15));
INSERT INTO LD1partymaster (partycode) VALUES ('C1');
INSERT INTO LD1partymaster (partycode) VALUES ('C2');
INSERT INTO par_basic (partycode, ucc, shortname, mode_of_op, ac, acctype, obtype, openingdr, address1, city, phoneno1, email1, hiscreated, exchange, subbroker) VALUES ('C1', 'U1', 'Zeta', 'SINGLE', '1', 'C', 'D', 100, 'A1', 'Pune', '111', 'c1@x', '01-Apr-2024', 'NSE', 'SB1');
INSERT INTO par_basic (partycode, ucc, shortname, mode_of_op, ac, acctype, obtype, openingdr, address1, city, phoneno1, email1, hiscreated, exchange, subbroker) VALUES ('C2', 'U2', 'Alpha', 'SINGLE', '1', 'P', 'D', 0, 'A2', 'Goa', '222', 'c2@x', NULL, 'BSE', 'SB2');
INSERT INTO par_basic (partycode, ucc, shortname, mode_of_op, ac, acctype, obtype, openingdr, address1, city, phoneno1, email1, hiscreated, exchange, subbroker) VALUES ('C3', 'U3', 'Mid', 'PENDING', '1', 'C', 'D', 0, 'A3', 'Goa', '333', 'c3@x', '01-Apr-2024', 'NSE', 'SB2');
INSERT INTO par_history (pcode, tdt, exchange, subbroker) VALUES ('U1', '10-Apr-2024', 'NSE', 'SB1');
";

        /// <summary>
        /// Opens the digital-client seed as firm LD1 so the method's firm-prefixed client table
        /// resolves to LD1partymaster. Branch code is SB1, and the branch id defaults to "HO"
        /// unless a caller passes another, as the margin test does with "01".
        /// </summary>
        private static Velmera.branomex Digitalsession(string tcBranchid = "HO")
        {
            Velmera.branomex loSession = TestSession.Open(mcDigitalclients);
            // The failing-statement test at the end swaps this to "001" and expects 001partymaster
            // in the error log, so the firm number goes straight into the table name.
            loSession.gcFirmnumber = "LD1";
            loSession.gcBranchid = tcBranchid;
            // SB1 is the subbroker of C1 only, so any branch-scoped call on this session can keep
            // at most C1 among the seeded parties.
            loSession.gcBranchcode = "SB1";
            return loSession;
        }

        [Fact]
        public void Financedigitalclifilter_lists_the_statement_clients_with_their_pdf_names()
        {
            Velmera.branomex loSession = Digitalsession();
            // Expects C1 twice and then C2 and C3; C1 is the only party with a par_history row.
            // The rows come in party-code order, not short-name order (Zeta, Alpha, Mid).
            DataTable loTable = new financialstatement.financestmt().Financedigitalclifilter(loSession, "", 1, new DateTime(2024, 4, 1), new DateTime(2024, 4, 5), 0, 1, "", "OMNE", "/st", null, 0, "", 0, 0, 0);
            Assert.Equal(new[] { "C1", "C1", "C2", "C3" }, TestSession.Column(loTable, "partycode"));
            // The pdf name is the directory argument, a slash, the party code, the end date as
            // yyyy-MM-dd, and the party code again. For C2 with an end date of 5 Apr 2024 that is
            // "/st/C2_2024-04-05_C2.pdf".
            Assert.Equal("/st/C2_2024-04-05_C2.pdf", loTable.Rows[2]["pdfname"]);
            // These mode values label rows "Digital", while the margin call below labels them
            // "Margin", so filetype follows the chosen mode. City is copied from par_basic.
            Assert.Equal("Digital", loTable.Rows[0]["filetype"]);
            Assert.Equal("Pune", loTable.Rows[0]["city"]);
        }

        [Fact]
        public void Financedigitalclifilter_margin_modes_merge_margin_clients_and_keep_the_branch_and_exchange_filters()
        {
            Velmera.branomex loSession = Digitalsession("01");
            // Under branch "01" the exchange list arrives as the SQL-quoted text "'NSE'" with its
            // flag set to 1. C2 is a BSE party, and C3, though NSE, has subbroker SB2 rather than
            // the session's SB1, so only C1 remains.
            DataTable loMargin = new financialstatement.financestmt().Financedigitalclifilter(loSession, "", 2, new DateTime(2024, 4, 1), new DateTime(2024, 4, 5), 0, 2, "", "", "/st", null, 1, "'NSE'", 1, 0, 0);
            // Distinct is applied because a margin-mode merge can repeat a party code.
            Assert.Equal(new[] { "C1" }, TestSession.Column(loMargin, "partycode").Distinct());
            Assert.Equal("Margin", loMargin.Rows[0]["filetype"]);
            loSession = Digitalsession();
            // Back under branch "HO" with mode 3 and both trailing flags set, C3 is the one left
            // out. It is the only party missing from LD1partymaster and the only one whose
            // mode_of_op is PENDING.
            DataTable loOther = new financialstatement.financestmt().Financedigitalclifilter(loSession, "", 1, new DateTime(2024, 4, 1), new DateTime(2024, 4, 5), 0, 3, "", "", "/st", null, 0, "", 1, 1, 0);
            Assert.Equal(new[] { "C1", "C2" }, TestSession.Column(loOther, "partycode").Distinct());
        }

        /// <summary>
        /// P1, P2 and P3 share firm, year, company, branch and instrument, but differ in broker
        /// (SB1..SB3), exchange (NSE, BSE, NSE) and cm_email (N, NULL, Y). Only P1 has an
        /// iv_clin_pos_trf_rates row, dated inside the April window, which makes it the one traded
        /// account.
        /// </summary>
        private const string mcSegments = @"
INSERT INTO iv_client_master (firm_no, fin_year, cm_co_code, cm_brch_code, cm_inst_type, cm_trd_party_code, cm_holding_type, slp_entry_dt, con_credited, cm_brok_code, sb_exch_code, cm_cd_balamt, cm_active_flag, cm_email, cm_addr_type, cm_cat_cd) VALUES ('001', 2024, 'CO1', 'B1', 'EQ', 'P1', 'H', '02-Apr-2024', 'SB1', 'SB1', 'NSE', 500, 0, 'N', 'T', 'O');
INSERT INTO iv_client_master (firm_no, fin_year, cm_co_code, cm_brch_code, cm_inst_type, cm_trd_party_code, cm_holding_type, slp_entry_dt, con_credited, cm_brok_code, sb_exch_code, cm_cd_balamt, cm_active_flag, cm_email, cm_addr_type, cm_cat_cd) VALUES ('001', 2024, 'CO1', 'B1', 'EQ', 'P2', 'H', '03-Apr-2024', 'SB2', 'SB2', 'BSE', 700, 0, NULL, 'X', 'O');
INSERT INTO iv_client_master (firm_no, fin_year, cm_co_code, cm_brch_code, cm_inst_type, cm_trd_party_code, cm_holding_type, slp_entry_dt, con_credited, cm_brok_code, sb_exch_code, cm_cd_balamt, cm_active_flag, cm_email, cm_addr_type, cm_cat_cd) VALUES ('001', 2024, 'CO1', 'B1', 'EQ', 'P3', 'H', '03-Apr-2024', 'SB3', 'SB3', 'NSE', 900, 0, 'Y', 'T', 'O');
INSERT INTO iv_clin_pos_trf_rates (firm_no, fin_year, cm_co_code, cm_brch_code, cm_inst_type, cm_trd_party_code, cm_holding_type, slip_dt, sb_exch_code) VALUES ('001', 2024, 'CO1', 'B1', 'EQ', 'P1', 'H', '05-Apr-2024', 'NSE');
";

        /// <summary>
        /// Fixes the window to 1–30 Apr 2024 and the exchange list to the tilde-delimited "~NSE~".
        /// Callers vary the mode, the particular-exchange, e-confirm and print-without-transaction
        /// flags, and an optional SQL fragment.
        /// </summary>
        private static DataTable Segments(Velmera.branomex toSession, int tnAngleselection, int tnParticularexchange, int tnEconfirmflag, int tnPrintacctwithouttran, string tcMainstring = "") =>
            new financialstatement.financestmt().getClientsegactivate(tnAngleselection, 1, "", tcMainstring, "", "", toSession, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), tnParticularexchange, "~NSE~", tnEconfirmflag, tnPrintacctwithouttran, 1);

        [Fact]
        public void getClientsegactivate_lists_the_traded_accounts_and_the_new_ones_without_trades_when_asked()
        {
            Velmera.branomex loSession = TestSession.Open(mcSegments);
            loSession.gcBranchid = "H000";
            // With e-confirm on and the print-without-transaction flag at 0, the method returns P1
            // and P2. P3, the only account with cm_email 'Y', is absent in both calls of this
            // test.
            DataTable loTable = Segments(loSession, 2, 0, 1, 0);
            Assert.Equal(new[] { "P1", "P2" }, TestSession.Column(loTable, "CM_TRD_PARTY_CODE"));
            // The row count is reported through the session message in this exact wording, not
            // just through the table.
            Assert.Equal("Number of rows retrieved = 2", loSession.gcErrormessage);
            // A fresh session keeps the second call from seeing any state the first call left
            // behind.
            loSession = TestSession.Open(mcSegments);
            loSession.gcBranchid = "H000";
            // Setting the print-without-transaction flag to 1 narrows the same call to P1, the
            // account with a trade row.
            Assert.Equal(new[] { "P1" }, TestSession.Column(Segments(loSession, 2, 0, 1, 1), "CM_TRD_PARTY_CODE"));
        }

        [Fact]
        public void getClientsegactivate_under_branch_scope_keeps_the_sub_branch_exchange_and_family_filters()
        {
            Velmera.branomex loSession = TestSession.Open(mcSegments);
            // H001 with gnSubho at 1 turns on sub-branch scope. The list ends with a blank entry,
            // and the later tests check the same scope without one.
            loSession.gcBranchid = "H001";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "SB1", "SB3", "" };
            // Mode 3 with the particular-exchange flag keeps P1 and P3: both are NSE and their
            // brokers SB1 and SB3 are in the list. P2 is BSE under SB2.
            Assert.Equal(new[] { "P1", "P3" }, TestSession.Column(Segments(loSession, 3, 1, 0, 0), "CM_TRD_PARTY_CODE"));
            loSession = TestSession.Open(mcSegments);
            loSession.gcBranchid = "H001";
            loSession.gnSubho = 1;
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchho = new[] { "SB1", "SB3", "" };
            // Turning on the family filter with the code list FAM9 narrows the same call to P1,
            // the only one of the two with a trade row.
            loSession.gaSubbranchcode = new[] { "FAM9", "" };
            Assert.Equal(new[] { "P1" }, TestSession.Column(Segments(loSession, 3, 1, 0, 0), "CM_TRD_PARTY_CODE"));
            loSession = TestSession.Open(mcSegments);
            loSession.gcBranchid = "H001";
            loSession.gcBranchcode = "SB2";
            // Plain branch scope by code SB2 under mode 5 returns no rows, although P2 carries
            // broker SB2.
            Assert.Equal(new string[0], TestSession.Column(Segments(loSession, 5, 0, 0, 0), "CM_TRD_PARTY_CODE"));
        }

        [Fact]
        public void getClientsegactivate_mode_4_keeps_the_other_accounts_and_the_chosen_ones_of_the_window()
        {
            Velmera.branomex loSession = TestSession.Open(mcSegments);
            loSession.gcBranchid = "H000";
            // The fragment starts with " and " because it is appended to the method's own where
            // clause. With the print-without-transaction flag at 1, picking P1 keeps just P1.
            Assert.Equal(new[] { "P1" }, TestSession.Column(Segments(loSession, 4, 0, 0, 1, " and CM_TRD_PARTY_CODE = 'P1'"), "CM_TRD_PARTY_CODE"));
            loSession = TestSession.Open(mcSegments);
            loSession.gcBranchid = "H000";
            // With the flag at 0, picking P3 returns P3 together with P1, the traded account. P2
            // is neither picked nor traded, so it is dropped.
            Assert.Equal(new[] { "P1", "P3" }, TestSession.Column(Segments(loSession, 4, 0, 0, 0, " and CM_TRD_PARTY_CODE = 'P3'"), "CM_TRD_PARTY_CODE"));
        }

        /// <summary>
        /// CL1 and CL2 are the firm-001 life clients. Only CL1 has a WORK row, created today and
        /// ended 60 days back. The two policies differ in ldapp status (14 and 1) and AGEN_CODE.
        /// Their ZZLIFENBR values, L1 and 999999, are what the sub-branch lists below match
        /// against.
        /// </summary>
        private const string mcLifeclients = @"
INSERT INTO lifedata (firmnumber, clientnbr, idnbr, casename, lastname, firstname, middleinit, birthday, clientcode, ZZLIFENBR, dlracode) VALUES ('001', 'CL1', 'I2', 'C100', ' Rao ', 'Anil', 'K', '12-Mar-1980', 'X1', 'L1', 'D1');
INSERT INTO lifedata (firmnumber, clientnbr, idnbr, casename, lastname, firstname, middleinit, birthday, clientcode, ZZLIFENBR, dlracode) VALUES ('001', 'CL2', 'I1', 'C200', 'Shah', 'Bina', 'M', '01-Jan-1975', NULL, '999999', 'D2');
INSERT INTO ldapplicationdata (clientnbr, keyf) VALUES ('CL1', 'K1');
INSERT INTO ldapplicationdata (clientnbr, keyf) VALUES ('CL2', 'K2');
INSERT INTO ldapp (key, firmnumber, clientnbr, polnbr, agentnbr, status, smoexporttype, enrolmentdate, commencement_date, timetype, AGEN_CODE, ASSURING_CLIENTNBR, PROPOSALNBR, IMPORT_SCREEN) VALUES ('K1', '001', 'CL1', 'P1', '001', '14', 'NEW', '01-Jan-2020', '01-Jan-2020', 'TIM01', 'Reinstatement REQ', '0', 'PR1', 'SCREEN');
INSERT INTO ldapp (key, firmnumber, clientnbr, polnbr, agentnbr, status, smoexporttype, enrolmentdate, commencement_date, timetype, AGEN_CODE, ASSURING_CLIENTNBR, PROPOSALNBR, IMPORT_SCREEN) VALUES ('K2', '001', 'CL2', 'P2', '001', '1', 'NEW', '01-Jan-2021', '01-Jan-2021', 'TIM01', NULL, '0', 'PR2', 'SCREEN');
INSERT INTO SYREFCODEDATA (LABELID, code, fielddesc) VALUES ('WORK.WORKACT', 'A1', 'Review');
INSERT INTO workclass (WRKCLIENTNBR, keyf) VALUES ('CL1', 'W1');
INSERT INTO WORK (key, firmnumber, clientnbr, spanrecord, activity, creationdate, creationtime, enddate) VALUES ('W1', '001', 'CL1', 'P1', 'A1', trunc(sysdate), '120000', sysdate - 60);
";

        [Fact]
        public void getClientlisttable_lists_the_firms_life_clients_with_their_full_names()
        {
            Velmera.branomex loSession = TestSession.Open(mcLifeclients);
            // Mode 18 builds fullname as first name, middle initial, then the case name in
            // parentheses after a space. For CL1 that is "Anil K ( C100)", and rows come back in
            // that order.
            DataTable loTable = new financialstatement.financestmt().getClientlisttable(18, 1, "", "fullname", "", "", "", loSession);
            Assert.Equal(new[] { "Anil K ( C100)", "Bina M ( C200)" }, TestSession.Column(loTable, "fullname"));
            // The stored last name is ' Rao ' with spaces at both ends, so the method trims it.
            Assert.Equal("Rao", loTable.Rows[0]["lastname"]);
            // Birthday comes back as yyyy-MM-dd text, not a DateTime: 12-Mar-1980 becomes
            // "1980-03-12".
            Assert.Equal("1980-03-12", loTable.Rows[0]["birthday"]);
            Assert.Equal("Client Records Retrieved : 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getClientlisttable_modes_read_recent_work_lapsed_policies_and_the_branch_scope()
        {
            Velmera.branomex loSession = TestSession.Open(mcLifeclients);
            financialstatement.financestmt loStmt = new financialstatement.financestmt();
            // Mode 118 returns only I2, CL1's id. CL1 is the only client with WORK activity.
            Assert.Equal(new[] { "I2" }, TestSession.Column(loStmt.getClientlisttable(118, 1, "", "", "", "", "", loSession), "idnbr"));
            Assert.Equal(new[] { "I2" }, TestSession.Column(loStmt.getClientlisttable(86, 1, "", "", "", "", "", loSession), "idnbr"));
            // Mode 50 returns only I1, CL2's id, whose policy has status 1 and no AGEN_CODE.
            Assert.Equal(new[] { "I1" }, TestSession.Column(loStmt.getClientlisttable(50, 1, "", "", "", "", "", loSession), "idnbr"));
            loSession.gcBranchid = "Z001";
            loSession.gnSubho = 1;
            // Sub-branch scope compares against ZZLIFENBR. CL1 has L1, which is listed, and CL2
            // has 999999, which is not, so mode 86 still finds I2 and mode 50 loses I1.
            loSession.gaSubbranchho = new[] { "L1", "L9", "" };
            Assert.Equal(new[] { "I2" }, TestSession.Column(loStmt.getClientlisttable(86, 1, "", "", "", "", "", loSession), "idnbr"));
            Assert.Empty(loStmt.getClientlisttable(50, 1, "", "", "", "", "", loSession).Rows);
        }

        [Fact]
        public void getClientlisttable_branch_scope_needs_no_blank_entry_and_an_empty_list_keeps_no_client()
        {
            Velmera.branomex loSession = TestSession.Open(mcLifeclients);
            financialstatement.financestmt loStmt = new financialstatement.financestmt();
            loSession.gcBranchid = "Z001";
            loSession.gnSubho = 1;
            // A list without the trailing blank gives the same result as one with it.
            loSession.gaSubbranchho = new[] { "L1", "L9" };
            Assert.Equal(new[] { "I2" }, TestSession.Column(loStmt.getClientlisttable(86, 1, "", "", "", "", "", loSession), "idnbr"));
            loSession.gaSubbranchho = new string[0];
            // An empty sub-branch list keeps no client at all rather than lifting the scope.
            Assert.Empty(loStmt.getClientlisttable(86, 1, "", "", "", "", "", loSession).Rows);
        }

        /// <summary>
        /// F1–F3 are firm 001 and F4 is firm 002. F2 is the only row with zero balmarketvalue and
        /// F1 the only one with a blocked amount. Subbroker, broker, key_dealer and dealer differ
        /// across rows for the scope tests.
        /// </summary>
        private const string mcFlash = @"
INSERT INTO sbsflashdata.ldstclight (firm_number, cif_no, balmarketvalue, balcash, blocked, subbroker, broker, family_id, key_dealer, dealer) VALUES ('001', 'F1', '1500.00', '20.00', 5, 'SB1', 'BR1', 'FAM1', 'D1', 'D2');
INSERT INTO sbsflashdata.ldstclight (firm_number, cif_no, balmarketvalue, balcash, blocked, subbroker, broker, family_id, key_dealer, dealer) VALUES ('001', 'F2', '0.00', '20.00', NULL, 'SB1', 'BR1', 'FAM1', 'D1', 'D1');
INSERT INTO sbsflashdata.ldstclight (firm_number, cif_no, balmarketvalue, balcash, blocked, subbroker, broker, family_id, key_dealer, dealer) VALUES ('001', 'F3', '300.00', '10.00', NULL, 'SB2', 'BR2', 'FAM2', 'D3', 'D1');
INSERT INTO sbsflashdata.ldstclight (firm_number, cif_no, balmarketvalue, balcash, blocked, subbroker, broker, family_id, key_dealer, dealer) VALUES ('002', 'F4', '300.00', '10.00', NULL, 'SB2', 'BR2', 'FAM2', 'D3', 'D1');
";

        [Fact]
        public void getClientsubInformation_lists_the_firms_clients_with_stock_and_cash()
        {
            Velmera.branomex loSession = TestSession.Open(mcFlash);
            // F2 and F4 are the rows dropped: F2 is the only one with a zero balmarketvalue and F4
            // the only firm-002 row.
            DataTable loTable = new financialstatement.financestmt().getClientsubInformation(6, 1, "", "", "", loSession);
            Assert.Equal(new[] { "F1", "F3" }, TestSession.Column(loTable, "cif_no"));
            // The stock value keeps its stored text "1500.00" rather than becoming a number.
            Assert.Equal("1500.00", loTable.Rows[0]["stockval"]);
            Assert.Equal(5m, loTable.Rows[0]["blocked"]);
            // A NULL blocked amount comes back as decimal zero, so callers can sum the column
            // without DBNull checks.
            Assert.Equal(0m, loTable.Rows[1]["blocked"]);
            Assert.Equal("Records returned 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getClientsubInformation_branch_scope_filters_by_sub_branch_broker_and_cross_dealer()
        {
            Velmera.branomex loSession = TestSession.Open(mcFlash);
            loSession.gcBranchid = "11";
            loSession.gnSubho = 1;
            // With the cross-dealer filter on, the list in gaSubbranchcode is matched as well. F1
            // is the only row with dealer D2, so it is the only client kept, even though both SB1
            // and SB2 are listed.
            loSession.gnCrossdealerfilter = 1;
            loSession.gaSubbranchho = new[] { "SB1", "SB2", "" };
            loSession.gaSubbranchcode = new[] { "D2", "" };
            Assert.Equal(new[] { "F1" }, TestSession.Column(new financialstatement.financestmt().getClientsubInformation(6, 1, "", "", "", loSession), "cif_no"));
            loSession = TestSession.Open(mcFlash);
            loSession.gcBranchid = "11";
            // Plain branch scope by code BR2 keeps F3. F4 is also under BR2 but belongs to firm
            // 002.
            loSession.gcBranchcode = "BR2";
            Assert.Equal(new[] { "F3" }, TestSession.Column(new financialstatement.financestmt().getClientsubInformation(6, 1, "", "", "", loSession), "cif_no"));
        }

        // Branch codes are read against the firm number (CL.BRANCH_CODE in(001)): numbers in Oracle.
        private const string mcPrintclients = @"
INSERT INTO owner.client (client_code, trading_account_id, ORG_CO_CODE, BRANCH_CODE, sub_broker, short_name, full_name, P_ADDR1, P_ADDR2, p_email, EMAIL_ID, E_CONFIRM_EMAIL_YN, status, sec_pwd, dp_id) VALUES ('CL1', 1, '10', '1', 'S1', 'Ravi', 'Ravi Kumar', '1 Road', ' Pune', 'r@x', 'r@x', 'Y', 'A', 'pw1', 'IN302759');
INSERT INTO owner.client (client_code, trading_account_id, ORG_CO_CODE, BRANCH_CODE, sub_broker, short_name, full_name, status, sec_pwd) VALUES ('CL2', 1, '10', '1', 'S1', 'Asha', 'Asha Rao', 'N', 'pw2');
INSERT INTO owner.corporate_branchmaster (BRANCH_CODE, mem_short_name, tm_short_name, fm_short_name) VALUES ('1', 'MEM', 'TM', 'FIRM');
INSERT INTO owner.subbroking_master (sub_b_code) VALUES ('S1');
INSERT INTO owner.GTCDPARTY (trading_account_id, BRANCH_CODE, ACCOUNTNO, accounttype, llname, add_1, add_2, EMAIL, CMDUSERPASS) VALUES (1, '1', 'AC1', 'ANG', 'Angle One', 'A', 'B', 'a@x', 'cp');
INSERT INTO TRANSACTION_CLSBAL (trading_account_id, clientcode, BRANCH_CODE, org_co_code, exchange, f_year, sauda_date, obligation, closing_balance) VALUES (1, 'CL1', '1', '10', 'NSE', 2024, '05-Apr-2024', -250, 100);
INSERT INTO TRANSACTION_CLSBAL (trading_account_id, BRANCH_CODE, org_co_code, exchange, f_year, sauda_date, obligation, closing_balance) VALUES (1, '1', '10', 'BSE', 2024, '06-Apr-2024', 0, -40);
";

        /// <summary>
        /// Opens a fresh session over the print-client seed and applies the optional scope action
        /// before the call. The window is April 2024 and the exchange list is the
        /// parenthesis-delimited "(NSE(".
        /// </summary>
        private static DataTable Printinformation(int tnAngleselection, int tnEconfirmflag, int tnOnlyclients = 0, Action<Velmera.branomex> toScope = null)
        {
            Velmera.branomex loSession = TestSession.Open(mcPrintclients);
            toScope?.Invoke(loSession);
            return new financialstatement.financestmt().getClientprintinformation(loSession, "", 1, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), tnOnlyclients, tnAngleselection, "", 1, "(NSE(", tnEconfirmflag, 0, 0);
        }

        [Fact]
        public void getClientprintinformation_lists_open_clients_with_a_balance_and_their_branch()
        {
            // Mode 1 with e-confirm keeps CL1, the open client with a balance row and e-confirm
            // 'Y'. CL2 has status 'N' and no balance row of its own.
            DataTable loTable = Printinformation(1, 1);
            Assert.Equal(new[] { "CL1" }, TestSession.Column(loTable, "cclientcode"));
            // The display name is "CL:" followed by full_name.
            Assert.Equal("CL:Ravi Kumar", loTable.Rows[0]["cfullname"]);
            // P_ADDR2 is stored with a leading space, and the joined address has exactly one space
            // between "1 Road" and "Pune".
            Assert.Equal("1 Road Pune", loTable.Rows[0]["ctrdadd"]);
            // The branch's member short name comes from corporate_branchmaster, where branch 1 is
            // MEM.
            Assert.Equal("MEM", loTable.Rows[0]["ccptcode"]);
            // CL1 is the only client with a dp_id, and this column comes back as decimal 1.
            Assert.Equal(1m, loTable.Rows[0]["NSDCLIENT"]);
            Velmera.branomex loSession = TestSession.Open(mcPrintclients + mcSecondclient);
            // The caller's fragment refers to the method's client table by the alias cl. With
            // e-confirm off, CL3 from the second-client seed joins CL1.
            Assert.Equal(new[] { "CL1", "CL3" }, TestSession.Column(new financialstatement.financestmt().getClientprintinformation(loSession, "and cl.client_code in ('CL1', 'CL3')", 1, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), 0, 1, "", 1, "(NSE(", 0, 0, 0), "cclientcode"));
        }

        [Fact]
        public void getClientprintinformation_folio_and_angle_modes_join_their_parts_and_keep_the_email_filters()
        {
            Assert.Equal(new[] { "CL1" }, TestSession.Column(Printinformation(2, 1), "cclientcode"));
            // Select with "cclientcode" as the sort gives a stable order, since the method's row
            // order is not asserted for this mode.
            DataRow[] laAngles = Printinformation(3, 0).Select("", "cclientcode");
            // The angle mode adds an account row whose code is the trading account id 1. CL2 also
            // appears here, although it dropped out with e-confirm on.
            Assert.Equal(new[] { "1", "CL2" }, laAngles.Select(r => r["cclientcode"]));
            Assert.Equal("Angle One", laAngles[0]["cclientname"]);
            // The account row takes its name from the GTCDPARTY llname and a fixed "ANGLE" as its
            // full name.
            Assert.Equal("ANGLE", laAngles[0]["cfullname"]);
            Assert.Equal(new[] { "1", "CL1" }, TestSession.Column(Printinformation(4, 1), "cclientcode").OrderBy(c => c));
            // Setting the only-clients flag to 1 returns no rows for mode 1.
            Assert.Empty(Printinformation(1, 1, 1).Rows);
        }

        // 'ABZTC' turns the row by its first letter (A) and reads B, Z, T, C through the second row: RAVI.
        private const string mcStatementkeys = @"
INSERT INTO ITEXTRA (Firmnumber, year_, ac_number, description, memo1, memo2, accessword, sub_word, constant) VALUES ('001', 2024000000, 'A1', 'Cash', 'ABZTC', NULL, 'ABZTC', 'A/', 5);
INSERT INTO ITEXTRA (Firmnumber, year_, ac_number, description, memo1, memo2, accessword, sub_word, constant) VALUES ('001', 2024000000, 'A2', 'Bank', 'AZ', 'AC', NULL, NULL, NULL);
INSERT INTO ITEXTRA (Firmnumber, year_, ac_number, description, memo1, constant) VALUES ('001', 2023000000, 'A1', 'Cash', 'ABZTC', 5);
";

        [Fact]
        public void Financialstatementnonencrypt_writes_back_the_years_decrypted_texts()
        {
            Velmera.branomex loSession = TestSession.Open(mcStatementkeys);
            // The method returns true once the year's rows are rewritten.
            Assert.True(new financialstatement.financestmt().Financialstatementnonencrypt(loSession, 1));
            // Opening the connection here only works if the method closed it, because ADO.NET
            // throws when Open is called on an open connection.
            loSession.gcConn.Open();
            DataTable loTable = new DataTable();
            // The rows are read back newest year first, then by account, so index 0 is 2024/A1,
            // index 1 is 2024/A2 and index 2 is 2023/A1.
            new Oracle.ManagedDataAccess.Client.OracleDataAdapter("select memo1, memo2, sub_word from ITEXTRA order by year_ desc, ac_number", loSession.gcConn).Fill(loTable);
            // The 2023 row keeps its stored memo1, so only the 2024 rows are rewritten.
            Assert.Equal(new[] { "Ravi", "A", "ABZTC" }, TestSession.Column(loTable, "memo1"));
            // A NULL memo2 stays NULL.
            Assert.Equal(new[] { null, "I", null }, TestSession.Column(loTable, "memo2"));
            Assert.Equal("E", loTable.Rows[0]["sub_word"]);
        }

        [Fact]
        public void Financialstatementnonencrypt_reports_the_server_message_without_rows_or_connection()
        {
            // Opening with no script seeds no ITEXTRA rows.
            Velmera.branomex loSession = TestSession.Open();
            financialstatement.financestmt loStmt = new financialstatement.financestmt();
            Assert.False(loStmt.Financialstatementnonencrypt(loSession, 1));
            string lcMessage = loSession.gcErrormessage;
            // With nothing to decrypt, the method returns false and says so in the message.
            Assert.StartsWith("Financial statement data not available", lcMessage);
            Assert.False(loStmt.Financialstatementnonencrypt(loSession, 1));
            // A second failing call leaves the identical message, so it is replaced rather than
            // appended.
            Assert.Equal(lcMessage, loSession.gcErrormessage);
        }

        [Fact]
        public void getClientprintinformation_branch_logins_see_their_branch_or_sub_branch_list()
        {
            // Branch logins (id "51") without sub-branch scope keep clients whose branch equals
            // gcBranchcode. Code "1" finds CL1 and code "2" finds none.
            Assert.Equal(new[] { "CL1" }, TestSession.Column(Printinformation(1, 1, 0, s => { s.gcBranchid = "51"; s.gcBranchcode = "1"; }), "cclientcode"));
            Assert.Empty(Printinformation(1, 1, 0, s => { s.gcBranchid = "51"; s.gcBranchcode = "2"; }).Rows);
            // The angle mode under the same branch scope still returns the account row "1".
            Assert.Contains("1", TestSession.Column(Printinformation(3, 0, 0, s => { s.gcBranchid = "51"; s.gcBranchcode = "1"; }), "cclientcode"));
            // With sub-branch scope, any listed entry matching branch 1 is enough. The
            // non-matching "7" does not exclude CL1.
            Assert.Equal(new[] { "CL1" }, TestSession.Column(Printinformation(2, 1, 0, s => { s.gcBranchid = "51"; s.gnSubho = 1; s.gaSubbranchho = new[] { "7", "1", "" }; }), "cclientcode"));
            // Adding the family filter with code F9 empties the result, though branch 1 is listed.
            Assert.Empty(Printinformation(2, 1, 0, s => { s.gcBranchid = "51"; s.gnSubho = 1; s.gnFamilyfilter = 1; s.gaSubbranchho = new[] { "1", "" }; s.gaSubbranchcode = new[] { "F9", "" }; }).Rows);
        }

        [Fact]
        public void getClientprintinformation_takes_and_closes_a_sub_branch_list_without_a_blank_slot()
        {
            // The same sub-branch list without a trailing blank still finds CL1.
            Assert.Equal(new[] { "CL1" }, TestSession.Column(Printinformation(2, 1, 0, s => { s.gcBranchid = "51"; s.gnSubho = 1; s.gaSubbranchho = new[] { "7", "1" }; }), "cclientcode"));
        }

        // A second client of branch 1 whose account (5) is not the branch code, with the BSE balance the angle modes ask for.
        private const string mcSecondclient = @"
INSERT INTO owner.client (client_code, trading_account_id, ORG_CO_CODE, BRANCH_CODE, sub_broker, short_name, full_name, status) VALUES ('CL3', 5, '10', '1', 'S1', 'Mira', 'Mira Das', 'A');
INSERT INTO TRANSACTION_CLSBAL (trading_account_id, clientcode, BRANCH_CODE, org_co_code, exchange, f_year, sauda_date, obligation, closing_balance) VALUES (5, 'CL3', '1', '10', 'NSE', 2024, '05-Apr-2024', 90, 0);
INSERT INTO TRANSACTION_CLSBAL (trading_account_id, BRANCH_CODE, org_co_code, exchange, f_year, sauda_date, obligation, closing_balance) VALUES (5, '1', '10', 'BSE', 2024, '06-Apr-2024', 0, 30);
";

        [Fact]
        public void getClientprintinformation_angle_modes_scope_the_accounts_of_the_listed_sub_branches_and_cross_dealers_need_both_codes()
        {
            // The script runs on the session's own connection, so CL3 and its balances exist
            // before the call.
            Action<Velmera.branomex, string> loSubbranches = (s, c) => { Sydalia.Run.Start.RunScript(s.gcConn, mcSecondclient); s.gcBranchid = "51"; s.gnSubho = 1; s.gaSubbranchho = new[] { c, "" }; };
            // Listing branch 1 lets the angle mode bring in every client of that branch (CL2 and
            // CL3 along with the account row).
            Assert.Equal(new[] { "1", "CL2", "CL3" }, TestSession.Column(Printinformation(3, 0, 0, s => loSubbranches(s, "1")), "cclientcode").OrderBy(c => c));
            // Listing only "7" leaves just the account row under mode 4.
            Assert.Equal(new[] { "1" }, TestSession.Column(Printinformation(4, 0, 0, s => loSubbranches(s, "7")), "cclientcode"));
            // The cross-dealer case sets fm_fmly_code to D2 and cur_fm_fmly_code to the given
            // code, with D9 and D2 listed.
            Action<Velmera.branomex, string> loCrossdealer = (s, c) => { Sydalia.Run.Start.RunScript(s.gcConn, "UPDATE owner.corporate_branchmaster SET fm_fmly_code = 'D2', cur_fm_fmly_code = '" + c + "';"); s.gcBranchid = "51"; s.gnSubho = 1; s.gnCrossdealerfilter = 1; s.gaSubbranchho = new[] { "1", "" }; s.gaSubbranchcode = new[] { "D9", "D2", "" }; };
            // When both codes are D2, CL1 is kept.
            Assert.Equal(new[] { "CL1" }, TestSession.Column(Printinformation(2, 1, 0, s => loCrossdealer(s, "D2")), "cclientcode"));
            // With cur_fm_fmly_code at D3, CL1 is dropped though fm_fmly_code still matches.
            Assert.Empty(Printinformation(2, 1, 0, s => loCrossdealer(s, "D3")).Rows);
        }

        [Fact]
        public void getClientprintinformation_over_75_sub_branches_reads_the_users_accounts()
        {
            // Eighty entries, all null, exceed the 75 the test name refers to. The trxdattable row
            // for branch 1 under firm "1" supplies the scope instead.
            Action<Velmera.branomex, string> loUser = (s, c) => { Sydalia.Run.Start.RunScript(s.gcConn, "INSERT INTO trxdattable (tradecontVAL, BRANCHid, USERID) VALUES ('1', '1', '" + c + "');"); s.gcFirmnumber = "1"; s.gcBranchid = "51"; s.gnSubho = 1; s.gaSubbranchho = new string[80]; };
            // Only the row with USERID ADMIN lets CL1 through.
            Assert.Equal(new[] { "CL1" }, TestSession.Column(Printinformation(1, 1, 0, s => loUser(s, "ADMIN")), "cclientcode"));
            Assert.Empty(Printinformation(1, 1, 0, s => loUser(s, "OTHER")).Rows);
            Assert.Equal(new[] { "1", "CL2" }, TestSession.Column(Printinformation(3, 0, 0, s => loUser(s, "ADMIN")), "cclientcode").OrderBy(c => c));
            // With the OTHER row the angle mode still returns the account row, but no client.
            Assert.Equal(new[] { "1" }, TestSession.Column(Printinformation(3, 0, 0, s => loUser(s, "OTHER")), "cclientcode"));
        }

        [Fact]
        public void getClientprintinformation_mode_without_sql_ends_in_the_error_path_with_its_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcPrintclients);
            // Mode 102 has no query of its own, so the call ends in the error path and returns
            // null.
            Assert.Null(new financialstatement.financestmt().getClientprintinformation(loSession, "", 1, DateTime.Today, DateTime.Today, 0, 102, "", 0, "", 0, 0, 0));
            Assert.StartsWith("ST-9001", loSession.gcErrormessage);
            // The message ends with the failing line, which is always positive.
            Assert.Matches(@"Error Line No: [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // The error log entry carries the method's tag so it can be traced to
            // getClientprintinformation.
            Assert.Contains("SEGCLIENTTFRtx-getClientprintinformation", TestSession.ErrorLog(loSession));
        }

        [Fact]
        public void statement_lists_report_a_failing_statement_with_its_line_and_close_the_connection()
        {
            Velmera.branomex loSession = Digitalsession();
            // A firm number starting with a digit yields the table name 001partymaster, which
            // Oracle rejects, so the statement fails.
            loSession.gcFirmnumber = "001";
            Assert.Null(new financialstatement.financestmt().Financedigitalclifilter(loSession, "", 1, DateTime.Today, DateTime.Today, 0, 1, "", "", "", null, 0, "", 0, 0, 0));
            Assert.Matches(@"Thrown on Financedigitalclifilter Line [1-9]\d*$", loSession.gcErrormessage);
            Assert.Contains("001partymaster", TestSession.ErrorLog(loSession));
            loSession = TestSession.Open();
            loSession.glEnablesecurity = true;
            // With security enabled, the unknown column in the fragment makes Oracle raise
            // ORA-00904 (invalid identifier).
            Assert.Null(new financialstatement.financestmt().getClientlisttable(18, 1, "", "", " and fs.nosuchcolumn = 1", "", "", loSession));
            // Newlines are replaced so the whole multi-line message can be matched, from the ORA
            // code to the trailing line number.
            Assert.Matches(@"^Error : ORA-00904.*line: [1-9]\d*$", loSession.gcErrormessage.Replace(Environment.NewLine, " "));
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }
    }
}
