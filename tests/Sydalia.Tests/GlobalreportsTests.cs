/*
 * Tests the report queries of globaldetails against seed data for each test, with one region per
 * report method, each having a fixture string and a helper that fixes every argument except the
 * ones under test. The session carries the login scope: gcBranchid and gcBranchcode, gnSubho with
 * gaSubbranchho, and the dealer, cross-dealer and family switches with gaSubbranchcode. Tests
 * change these fields between calls to show how each report narrows its rows. The reports leave
 * gcConn closed, so each later call on the same session is preceded by gcConn.Open(). Rows are
 * compared as space-joined column text, and failures are checked as a null table, a message with a
 * positive line number, a closed connection and an error-log entry.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    public class GlobalreportsTests
    {
        /// <summary>
        /// Turns each row into the text of the chosen columns joined by single spaces.
        /// Convert.ToString makes a database null an empty string, which is why expected strings
        /// such as "U3  " end in spaces.
        /// </summary>
        private static string[] Rows(DataTable toTable, params string[] taColumns) =>
            toTable.Rows.Cast<DataRow>().Select(r => string.Join(" ", taColumns.Select(c => Convert.ToString(r[c])))).ToArray();

        #region getClientlisttable
        /// <summary>
        /// Firm 1 has users U1 to U3, and U4 belongs to firm 2. FIRM has two SM1 rows, one of them
        /// without a branch. CLIENT supplies the dealer name for U2's SUBDEALERCODE, and U3 sits
        /// under the branch firm.
        /// </summary>
        private const string mcUsers = @"
INSERT INTO FIRM (FIRMKEY, FIRM, BRANCH, DENYSTATUS) VALUES ('SM1', 'Head firm', NULL, 'N');
INSERT INTO FIRM (FIRMKEY, FIRM, BRANCH, DENYSTATUS) VALUES ('SM1', 'Branch firm', 'B1', 'N');
INSERT INTO CLIENT (SOURCEID, CATEGORY, CFULLNAME) VALUES ('D1', 'S', 'Dealer one');
INSERT INTO SECURITY (FIRMNUMBER, USERID, SECURITYCODE, SUBHOCODE, DEALERCODE, SECURFIRM, SUBSMCODE, SUBDEALERCODE, INTRODUCER) VALUES (1, 'U1', 'AAA', 'S1', 'DL1', 'Head firm', 'SM1', NULL, 0);
INSERT INTO SECURITY (FIRMNUMBER, USERID, SECURITYCODE, SUBHOCODE, DEALERCODE, SECURFIRM, SUBSMCODE, SUBDEALERCODE, INTRODUCER) VALUES (1, 'U2', 'ZZZZZ', 'S2', 'DL2', 'Head firm', NULL, 'D1', 0);
INSERT INTO SECURITY (FIRMNUMBER, USERID, SECURITYCODE, SUBHOCODE, DEALERCODE, SECURFIRM, SUBSMCODE, SUBDEALERCODE, INTRODUCER) VALUES (1, 'U3', 'BBB', 'S1', 'DL2', 'Branch firm', NULL, NULL, 0);
INSERT INTO SECURITY (FIRMNUMBER, USERID, SECURITYCODE, SUBHOCODE, SECURFIRM, INTRODUCER) VALUES (2, 'U4', 'CCC', 'S1', 'Head firm', 0);
";

        /// <summary>
        /// Only the mode and the quoted firm filter vary; every other argument stays fixed.
        /// </summary>
        private static DataTable Users(Velmera.branomex toSession, int tnAngleselection, string tcFirmfilter = "") =>
            new globalreports.globaldetails().getClientlisttable(tnAngleselection, 0, "", "", "", "", "", toSession, tcFirmfilter);

        [Fact]
        public void getClientlisttable_lists_the_firms_users_with_their_sub_broker_firm_and_dealer()
        {
            Velmera.branomex loSession = TestSession.Open(mcUsers);
            // U4 is dropped because it belongs to firm 2. U1 shows only the head firm, so the SM1
            // join matches the FIRM row without a branch and does not duplicate U1. U2 gets its
            // dealer's name through SUBDEALERCODE, and U3 has neither.
            Assert.Equal(new[] { "U1 Head firm ", "U2  Dealer one", "U3  " }, Rows(Users(loSession, 4), "USERID", "SUBSMFFIRM", "CFULLNAME"));
            Assert.Equal("E_TOTSL 3", loSession.gcErrormessage);
        }

        [Fact]
        public void getClientlisttable_head_firm_users_are_cut_at_the_modes_security_code()
        {
            Velmera.branomex loSession = TestSession.Open(mcUsers);
            // Modes 38 and 40 keep only head-firm users but differ in the codes they accept: 38
            // keeps AAA, and 40 adds ZZZZZ. A firm filter given as a quoted list brings in firm
            // 2's U4 as well.
            Assert.Equal(new[] { "U1" }, Rows(Users(loSession, 38), "USERID"));
            Assert.Equal(new[] { "U1", "U2" }, Rows(Users(loSession, 40), "USERID"));
            Assert.Equal(new[] { "U1", "U2", "U4" }, Rows(Users(loSession, 40, "'1','2'"), "USERID"));
        }

        [Fact]
        public void getClientlisttable_branch_users_see_their_sub_branches_and_their_dealers()
        {
            Velmera.branomex loSession = TestSession.Open(mcUsers);
            loSession.gcBranchid = "5A";
            loSession.gcBranchcode = "S1";
            // A branch login with code S1 sees, under mode 4, the users whose SUBHOCODE is S1,
            // including U3 from the branch firm.
            Assert.Equal(new[] { "U1", "U3" }, Rows(Users(loSession, 4), "USERID"));
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "S1", "S2", "" };
            loSession.gnDealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "DL2", "" };
            // With sub-branches S1 and S2 and dealer filter DL2, mode 40 leaves only U2: U1 fails
            // the dealer filter and U3 is not a head-firm user.
            Assert.Equal(new[] { "ZZZZZ" }, Rows(Users(loSession, 40), "SECURITYCODE"));
            loSession.gcBranchid = "318740";
            // This branch id brings back all three firm-1 users, so it is not treated as a branch
            // login.
            Assert.Equal(3, Users(loSession, 4).Rows.Count);
        }

        [Fact]
        public void getClientlisttable_branch_family_introducer_team_leader_and_sm_modes()
        {
            Velmera.branomex loSession = TestSession.Open(mcUsers + @"
INSERT INTO FIRMBRANCH (BRNGROUP, BRANCHKEY, SUBCODE, INTRODUCERCODE, DENYSTATUS) VALUES (1, 'AAA', 'BBB', 'ZZZZZ', 'N');
INSERT INTO FIRMBRANCH (BRNGROUP, BRANCHKEY, SUBCODE, INTRODUCERCODE, DENYSTATUS) VALUES (1, 'CCC', NULL, NULL, 'Y');
INSERT INTO FIRMFAMILY (FIRMNUMBERBRANCH, SUBCODE) VALUES (1, 'BBB');
INSERT INTO FIRMINTRODUCER (INTRODUCERCODE) VALUES ('AAA');
INSERT INTO FIRMTEAMLEADER (LEADERCODE) VALUES ('BBB');
INSERT INTO SMSECUR (FIRMNUMBER, FNAME, JOBCODE, SECURFIRM, BOSSNAME) VALUES (1, 'Esha', 'J1', 'Head firm', 'boss');
");
            // Each mode's expected code is the one that only its own helper table supplies. Mode 5
            // reads the non-denied FIRMBRANCH group (CCC is denied), 22 reads FIRMFAMILY, 28 reads
            // the FIRMBRANCH introducer code, 19 reads FIRMINTRODUCER and 23 reads FIRMTEAMLEADER.
            Assert.Equal(new[] { "AAA", "BBB" }, Rows(Users(loSession, 5), "SECURITYCODE"));
            Assert.Equal(new[] { "BBB" }, Rows(Users(loSession, 22), "SECURITYCODE"));
            Assert.Equal(new[] { "ZZZZZ" }, Rows(Users(loSession, 28), "SECURITYCODE"));
            Assert.Equal(new[] { "AAA" }, Rows(Users(loSession, 19), "SECURITYCODE"));
            Assert.Equal(new[] { "BBB" }, Rows(Users(loSession, 23), "SECURITYCODE"));
            // A negative mode gives the same single code as its positive counterpart.
            Assert.Equal(new[] { "AAA", "BBB", "BBB" }, new[] { -19, -22, -23 }.Select(n => Rows(Users(loSession, n), "SECURITYCODE").Single()));
            // Mode 5018 reads SMSECUR and maps it onto the user layout, with the job code as
            // SECURITYCODE and the boss name as FIRMCONTACT. FIRMNUMBER comes back as 0, not the
            // stored 1.
            Assert.Equal(new[] { "0 Esha J1 Head firm boss" }, Rows(Users(loSession, 5018), "FIRMNUMBER", "FIRSTNAME", "SECURITYCODE", "FIRM", "FIRMCONTACT"));
        }

        [Fact]
        public void getClientlisttable_sm_users_of_a_branch_login_are_those_of_its_sub_branch()
        {
            Velmera.branomex loSession = TestSession.Open(mcUsers + @"
INSERT INTO SMSECUR (FIRMNUMBER, FNAME, JOBCODE, SECURFIRM, SUBHOCODE) VALUES (1, 'Esha', 'J1', 'Head firm', 'S1');
INSERT INTO SMSECUR (FIRMNUMBER, FNAME, JOBCODE, SECURFIRM, SUBHOCODE) VALUES (1, 'Mira', 'J2', 'Head firm', 'S2');
");
            loSession.gcBranchid = "5A";
            loSession.gcBranchcode = "S1";
            // Under mode 5018, a branch login keeps only the SMSECUR rows whose SUBHOCODE is its
            // branch code, so J1 alone is returned.
            Assert.Equal(new[] { "J1" }, Rows(Users(loSession, 5018), "SECURITYCODE"));
        }

        [Fact]
        public void getClientlisttable_a_mode_without_sql_fails_with_its_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcUsers);
            // A mode with no query gives null, not an empty table, along with a catch message
            // naming the method and a line, a closed connection and a logged entry.
            Assert.Null(Users(loSession, 99));
            Assert.Matches(@"^E_CATCHMESSAGE:.*\r?\n INSIDE METHOD: getClientlisttable ON LINENO: [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("CLS_GLOBALDETAILS  getClientlisttable", TestSession.ErrorLog(loSession));
        }
        #endregion

        #region getRealfamilybalance, getRealfamilydetails
        /// <summary>
        /// K1 has a futures account and an equity account, K2 has one equity account and K3 has
        /// only a deleted one. K1's futures account holds a C credit of 1000 and an M credit of 200
        /// before the report date, plus a C debit of 50 after it. K1's equity account holds a C
        /// credit of 70. The opening balance is keyed by branch, product and account joined with
        /// dots.
        /// </summary>
        private const string mcFamily = @"
INSERT INTO TRAN_CUSTOMERMASTER (TRANCMP_FINCD, TRANFYEAR_FYEAR, TRANKYC_NO, TRANCLIENT_NAME1, TRANBRN_FCLYCO, TRANTBL_MKTCDE, TRANTBL_EXCD, TRANTBL_CMDCD, TRANBRN_CODE, TRANPRO_CODE, TRANACT_NO, TRANSCR_NO, TRANREC_DELIND) VALUES ('001', '2024-25', 'K1', 'Ravi', 'BR00001X', 'N', 'F', 'FU', 'B1', 'FU', 'A1', 'S1', 'N');
INSERT INTO TRAN_CUSTOMERMASTER (TRANCMP_FINCD, TRANFYEAR_FYEAR, TRANKYC_NO, TRANCLIENT_NAME1, TRANBRN_FCLYCO, TRANTBL_MKTCDE, TRANTBL_EXCD, TRANTBL_CMDCD, TRANBRN_CODE, TRANPRO_CODE, TRANACT_NO, TRANSCR_NO, TRANREC_DELIND) VALUES ('001', '2024-25', 'K1', 'Ravi', 'BR00001X', 'N', 'C', 'EQ', 'B1', 'EQ', 'A2', 'S2', 'N');
INSERT INTO TRAN_CUSTOMERMASTER (TRANCMP_FINCD, TRANFYEAR_FYEAR, TRANKYC_NO, TRANCLIENT_NAME1, TRANBRN_FCLYCO, TRANTBL_MKTCDE, TRANTBL_EXCD, TRANTBL_CMDCD, TRANBRN_CODE, TRANPRO_CODE, TRANACT_NO, TRANSCR_NO, TRANREC_DELIND) VALUES ('001', '2024-25', 'K2', 'Sita', 'BR00002X', 'N', 'C', 'EQ', 'B2', 'EQ', 'A3', 'S3', 'N');
INSERT INTO TRAN_CUSTOMERMASTER (TRANCMP_FINCD, TRANFYEAR_FYEAR, TRANKYC_NO, TRANCLIENT_NAME1, TRANBRN_FCLYCO, TRANTBL_MKTCDE, TRANTBL_EXCD, TRANTBL_CMDCD, TRANBRN_CODE, TRANPRO_CODE, TRANACT_NO, TRANSCR_NO, TRANREC_DELIND) VALUES ('001', '2024-25', 'K3', 'Gone', 'BR00001X', 'N', 'C', 'EQ', 'B1', 'EQ', 'A4', 'S4', 'D');
INSERT INTO RPT_OPENINGBAL (TRANBAL_ACCNO, TRANBAL_AMOUNT) VALUES ('B1.FU.A1', 500);
INSERT INTO TRAN_COLLATERALREPORT (TRANCOLLAT_PARTYNO, TRANTRAN_BRANCHCODE, TRANTRAN_PRODCODE, TRANTRAN_ACTNO, TRANCOLLAT_DATE, TRANCOLLAT_TYPE, TRANVOU_DATE, TRANTRAN_CR_DR, TRANCOLLAT_AMOUNT) VALUES ('S1', 'B1', 'FU', 'A1', '02-Jan-2024', 'C', '02-Jan-2024', 'CR', 1000);
INSERT INTO TRAN_COLLATERALREPORT (TRANCOLLAT_PARTYNO, TRANTRAN_BRANCHCODE, TRANTRAN_PRODCODE, TRANTRAN_ACTNO, TRANCOLLAT_DATE, TRANCOLLAT_TYPE, TRANVOU_DATE, TRANTRAN_CR_DR, TRANCOLLAT_AMOUNT) VALUES ('S1', 'B1', 'FU', 'A1', '03-Jan-2024', 'M', '03-Jan-2024', 'CR', 200);
INSERT INTO TRAN_COLLATERALREPORT (TRANCOLLAT_PARTYNO, TRANTRAN_BRANCHCODE, TRANTRAN_PRODCODE, TRANTRAN_ACTNO, TRANCOLLAT_DATE, TRANCOLLAT_TYPE, TRANVOU_DATE, TRANTRAN_CR_DR, TRANCOLLAT_AMOUNT) VALUES ('S1', 'B1', 'FU', 'A1', '09-Jan-2024', 'C', '09-Jan-2024', 'DR', 50);
INSERT INTO TRAN_COLLATERALREPORT (TRANCOLLAT_PARTYNO, TRANTRAN_BRANCHCODE, TRANTRAN_PRODCODE, TRANTRAN_ACTNO, TRANCOLLAT_DATE, TRANCOLLAT_TYPE, TRANVOU_DATE, TRANTRAN_CR_DR, TRANCOLLAT_AMOUNT) VALUES ('S2', 'B1', 'EQ', 'A2', '02-Jan-2024', 'C', '02-Jan-2024', 'CR', 70);
";

        /// <summary>
        /// The report date falls between the 200 entry and the 50 debit. Mode 1 and the filter
        /// K1,B1 are fixed, leaving the margin, exchange and product switches to vary.
        /// </summary>
        private static DataTable Balance(Velmera.branomex toSession, int tnIncludemargin, int tnEntireexchange, string tcExchange, int tnEntireproduct) =>
            new globalreports.globaldetails().getRealfamilybalance(new DateTime(2024, 1, 5), 1, "K1,B1", toSession, false, tnIncludemargin, tnEntireexchange, tcExchange, tnEntireproduct);

        [Fact]
        public void getRealfamilybalance_lists_the_familys_collateral_up_to_the_date()
        {
            Velmera.branomex loSession = TestSession.Open(mcFamily);
            // With margin excluded and every exchange and product taken, the M entry of 200 and
            // the later debit of 50 drop out, leaving 1000 and 70.
            Assert.Equal(new[] { "K1 Ravi Y FU 1000 0 0", "K1 Ravi Y EQ 70 0 0" },
                Rows(Balance(loSession, 0, 1, "", 1), "FCLIENT", "REALFAMILY", "TRANTRAN_PRODCODE", "TRANCOLLAT_AMOUNT", "CMNAMT", "TRANCOSE_ROYE"));
            Assert.Equal("Total records returned : 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getRealfamilybalance_margin_accounts_exchanges_and_futures_only()
        {
            Velmera.branomex loSession = TestSession.Open(mcFamily);
            // Margin with exchanges F,X and futures only gives both FU entries, 1000 and 200.
            // Exchanges C,F with all products give 1000 and 70. Exchange C with futures only
            // leaves nothing, since that exchange holds only the equity account.
            Assert.Equal(new[] { "1000", "200" }, Rows(Balance(loSession, 1, 0, "F,X", 0), "TRANCOLLAT_AMOUNT"));
            Assert.Equal(new[] { "1000", "70" }, Rows(Balance(loSession, 0, 0, "C,F", 1), "TRANCOLLAT_AMOUNT"));
            Assert.Empty(Balance(loSession, 0, 0, "C", 0).Rows);
        }

        [Fact]
        public void getRealfamilydetails_gives_the_clients_accounts_and_their_opening_balances()
        {
            Velmera.branomex loSession = TestSession.Open(mcFamily);
            // With this id no branch filter narrows the rows, as mode 4 below returns clients of
            // both branches.
            loSession.gcBranchid = "HO0000";
            globalreports.globaldetails loReports = new globalreports.globaldetails();
            // FCLIENT is market, exchange and commodity joined with dots, so K1's two accounts
            // read N.F.FU and N.C.EQ.
            Assert.Equal(new[] { "N.F.FU Y", "N.C.EQ Y" }, Rows(loReports.getRealfamilydetails(1, 0, loSession, "K1"), "FCLIENT", "REALFAMILY"));
            Assert.Equal("Total records returned : 2", loSession.gcErrormessage);
            // The previous call left the connection closed, so it is reopened before the next
            // report.
            loSession.gcConn.Open();
            // Mode 2 takes an FCLIENT value and pairs it with the opening balance whose key is
            // branch, product and account, here B1.FU.A1 with 500.
            Assert.Equal(new[] { "N.F.FU B1.FU.A1 500" }, Rows(loReports.getRealfamilydetails(2, 0, loSession, "N.F.FU"), "CLIENT_CODE", "TRANBAL_ACCNO", "TRANBAL_AMOUNT"));
            loSession.gcConn.Open();
            // Mode 4 with no filter lists every live account; K3's deleted account does not
            // appear.
            Assert.Equal(new[] { "K1 N.C.EQ", "K2 N.C.EQ", "K1 N.F.FU" }, Rows(loReports.getRealfamilydetails(4, 0, loSession, ""), "CLIENT_CODE", "FCLIENT"));
        }

        [Fact]
        public void getRealfamilydetails_branch_angle_and_dealer_filters_hold_in_both_union_halves()
        {
            Velmera.branomex loSession = TestSession.Open(mcFamily);
            loSession.gcBranchid = "HO0000";
            globalreports.globaldetails loReports = new globalreports.globaldetails();
            // Mode 3 takes a branch and a second value separated by a comma. BR00001 picks K1's
            // two rows, whose branch code starts with it, and not K2's.
            Assert.Equal(new[] { "K1", "K1" }, Rows(loReports.getRealfamilydetails(3, 0, loSession, "BR00001,1"), "CLIENT_CODE"));
            loSession.gcConn.Open();
            loSession.gcBranchid = "HB1";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR00001", "BR00002", "" };
            loSession.gnDealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "BR00002", "" };
            // A branch login with sub-branches BR00001 and BR00002 and dealer filter BR00002 keeps
            // only K2.
            Assert.Equal(new[] { "K2" }, Rows(loReports.getRealfamilydetails(4, 0, loSession, ""), "CLIENT_CODE"));
            loSession.gcConn.Open();
            loSession.gnSubho = 0;
            loSession.gcBranchcode = "BR00002";
            // Without sub-branches, the login's own gcBranchcode limits mode 1 to K2's equity
            // account.
            Assert.Equal(new[] { "N.C.EQ" }, Rows(loReports.getRealfamilydetails(1, 0, loSession, "K2"), "FCLIENT"));
            loSession.gcConn.Open();
            // Mode 3 without the comma part fails: it returns null and sets a message naming the
            // method with a positive line number, and it logs an entry.
            Assert.Null(loReports.getRealfamilydetails(3, 0, loSession, "BR00001"));
            Assert.Matches(@"^Error in execution : .*\r?\n in executing method getRealfamilydetails at line number [1-9]\d*$", loSession.gcErrormessage);
            Assert.Contains("getRealfamilydetails", TestSession.ErrorLog(loSession));
        }
        [Fact]
        public void getRealfamilydetails_cross_dealer_filter_takes_the_branch_or_the_cross_dealer()
        {
            // K4 sits under branch BR00003X but has BR00002 as its cross type.
            Velmera.branomex loSession = TestSession.Open(mcFamily + @"
INSERT INTO TRAN_CUSTOMERMASTER (TRANCMP_FINCD, TRANKYC_NO, TRANCLIENT_NAME1, TRANBRN_FCLYCO, TRANCROSS_TYPE, TRANTBL_MKTCDE, TRANTBL_EXCD, TRANTBL_CMDCD, TRANBRN_CODE, TRANPRO_CODE, TRANACT_NO, TRANREC_DELIND) VALUES ('001', 'K4', 'Uma', 'BR00003X', 'BR00002', 'N', 'C', 'EQ', 'B3', 'EQ', 'A5', 'N');
");
            loSession.gcBranchid = "HB1";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR00001", "BR00002", "BR00003", "" };
            loSession.gnCrossdealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "BR00002", "" };
            // With the cross-dealer filter on BR00002, K2 comes in through its branch and K4
            // through its cross type.
            Assert.Equal(new[] { "K2", "K4" }, Rows(new globalreports.globaldetails().getRealfamilydetails(4, 0, loSession, ""), "CLIENT_CODE"));
            loSession.gcConn.Open();
            loSession.gaSubbranchho = new[] { "BR00001", "BR00002", "BR00003" };
            loSession.gaSubbranchcode = new[] { "BR00002" };
            // The same lists without the empty last entry give the same two clients.
            Assert.Equal(new[] { "K2", "K4" }, Rows(new globalreports.globaldetails().getRealfamilydetails(4, 0, loSession, ""), "CLIENT_CODE"));
        }
        #endregion

        #region Globaldigitalclientfilter
        /// <summary>
        /// B1 is e-confirmed and has no sub-broker or family. B2 is not e-confirmed and has family
        /// F1 and dealer D2. B2's second document has no target location. ARMAST and ARMAST_LK
        /// supply the firm name and the report header joined to each row.
        /// </summary>
        private const string mcDigital = @"
INSERT INTO ARBRAN_VW (FIRMNUMBER, BRANCHCODE, BRANCHNAME, ECONFIRM, SUBBROKER, FAMILYCODE, DEALERCODE, SINGLELOGIN) VALUES ('001', 'B1', 'Branch one', 1, NULL, NULL, 'D1', '001ADMIN');
INSERT INTO ARBRAN_VW (FIRMNUMBER, BRANCHCODE, BRANCHNAME, ECONFIRM, SUBBROKER, FAMILYCODE, DEALERCODE, SINGLELOGIN) VALUES ('001', 'B2', 'Branch two', 0, 'SB', 'F1', 'D2', '001OTHER');
INSERT INTO ARMAST (FIRMNUMBER, FIRMNAME) VALUES ('001', 'Firm one');
INSERT INTO ARMAST_LK (FIRMNUMBER, BRANCHHO, REPORTHEADER) VALUES ('001', 'HO1', 'Header');
INSERT INTO ACTDITYDATA (FIRMNUMBER, BRANCHCODE, LADOCNAME, TGTLOCATION, EMAILID, MOBILENO) VALUES ('001', 'B1', 'doc1.pdf', 'x', 'a@b', '99');
INSERT INTO ACTDITYDATA (FIRMNUMBER, BRANCHCODE, LADOCNAME, TGTLOCATION, EMAILID, MOBILENO) VALUES ('001', 'B2', 'doc2.pdf', 'y', 'c@d', '98');
INSERT INTO ACTDITYDATA (FIRMNUMBER, BRANCHCODE, LADOCNAME, TGTLOCATION, EMAILID, MOBILENO) VALUES ('001', 'B2', 'doc3.pdf', NULL, 'c@d', '98');
INSERT INTO ARENDER (FIRMNUMBER, USERID) VALUES ('001', 'ADMIN');
";

        /// <summary>
        /// Only the folder and the two ignore switches vary; the activity date and the other
        /// arguments are fixed.
        /// </summary>
        private static DataTable Digital(Velmera.branomex toSession, string tcFolder, int tnIgnoreeconfirm = 0, int tnIgnorefamily = 0) =>
            new globalreports.globaldetails().Globaldigitalclientfilter(new DateTime(2024, 1, 5), toSession, 1, 0, "", "", "CIAL", tcFolder, 0, 0, null, tnIgnoreeconfirm, tnIgnorefamily, 0);

        [Fact]
        public void Globaldigitalclientfilter_lists_the_branches_documents_and_whether_each_file_is_there()
        {
            Velmera.branomex loSession = TestSession.Open(mcDigital);
            string lcFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sydalia-digital-" + Guid.NewGuid().ToString("N"));
            // The expected path is the folder, then LD_Documents, the provider folder, the
            // activity date in day-month-year form and the document name, joined with backslashes.
            string lcFile = lcFolder + @"\LD_Documents\ANGEL\05-Jan-2024\doc1.pdf";
            System.IO.File.WriteAllText(lcFile, "pdf");
            try
            {
                DataTable loTable = Digital(loSession, lcFolder);
                // doc3 is missing because it has no target location, and FILEEXISTS is Yes only
                // for the file written above. The provider column does not echo the provider
                // argument passed in.
                Assert.Equal(new[] { "B1 doc1.pdf ANGEL Firm one Header Yes", "B2 doc2.pdf ANGEL Firm one Header No" },
                    Rows(loTable, "BRANCHCODE", "LADOCNAME", "DIGITALPROVIDER", "FIRMNAME", "REPORTHEADER", "FILEEXISTS"));
                Assert.Equal(lcFile, loTable.Rows[0]["FILEPATH"]);
                Assert.Equal(new DateTime(2024, 1, 5), loTable.Rows[0]["ACTIVITYDATE"]);
                Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            }
            finally { System.IO.File.Delete(lcFile); }
        }

        [Fact]
        public void Globaldigitalclientfilter_econfirm_family_and_branch_filters()
        {
            Velmera.branomex loSession = TestSession.Open(mcDigital);
            // Ignoring e-confirmation keeps only B2, the branch that is not e-confirmed; ignoring
            // family keeps only B1, the branch without a family code.
            Assert.Equal(new[] { "B2" }, Rows(Digital(loSession, "", 1), "BRANCHCODE"));
            loSession.gcConn.Open();
            Assert.Equal(new[] { "B1" }, Rows(Digital(loSession, "", 0, 1), "BRANCHCODE"));
            loSession.gcConn.Open();
            loSession.gcBranchid = "F1";
            loSession.gcBranchcode = "HO2";
            // A branch login whose code matches no head office finds nothing and returns null with
            // "No rows found", not an empty table.
            Assert.Null(Digital(loSession, ""));
            Assert.Equal("No rows found", loSession.gcErrormessage);
            loSession.gcConn.Open();
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "HO2", "HO1", "" };
            loSession.gnDealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "D2", "" };
            // Adding head office HO1 to the sub-branch list, with dealer filter D2, brings back B2
            // alone.
            Assert.Equal(new[] { "B2" }, Rows(Digital(loSession, ""), "BRANCHCODE"));
            loSession.gcConn.Open();
            loSession.gnDealerfilter = 0;
            loSession.gaSubbranchho = Enumerable.Repeat("HO2", 76).ToArray();
            // A 76-entry list repeating HO2, which on its own matched nothing, now returns B1, and
            // the test pins that outcome for long lists.
            Assert.Equal(new[] { "B1" }, Rows(Digital(loSession, ""), "BRANCHCODE"));
        }
        #endregion

        #region Futuresnotionalplincl
        /// <summary>
        /// VUMASUB ties the user to branch BR1. C1 has an NSE trade inside the window, an NSE trade
        /// after it and a BSE trade in settlement 6. C1 also has one NSE notional row in settlement
        /// 5 with a fractional quantity and business value.
        /// </summary>
        private const string mcTrades = @"
INSERT INTO VUMASUB (BRANCHCODE, USERID, SUBBRANCHCODE) VALUES ('001', 'ADMIN', 'BR1');
INSERT INTO TRD_CLIENT_MASTER (FIRMNUMBER, CLICODE, CLIBB, BRANCHCODE, SUBBRANCHCODE, BOOKTYPE, PRODUCT) VALUES ('001', 'C1', 'C1BB', 'BR1', 'SB1', 'FO', 'FUT');
INSERT INTO TRDBOOK (TRANSACTIONNUMBER, FIRMNUMBER, CLICODE, CLIBB, EXCHANGE, SEGMENT, CONTRACT, TMARK, NORMAL, COMPETITIVE, SAUDA_DATE, BARGAIN, BARIND, BRANCHCODE, SETTNO, SETTYPE, BOOKTYPE, SCRIP_CD, SERIES, ORDER_NO, DP_TYPE, DPAM_ID, SETT_NO, SETT_TYPE, PRO_CLI, TRADEFOR, MARKETRATE, CONTRACTNUMBER, CONTRACTSTATUS, VALUETYPE, ISIN, PRODUCTCODE, INSTRUMENTNAME, CONTRACTVALUE, ORDERQTY, SETTLEMENTVALUE, CANCELLED, INTERNAL)
 VALUES (1, '001', 'C1', 'C1BB', 'NSE', 'FO', 'NIFTY', 'T', 'N', 'C', '03/01/2024', '03-Jan-2024', 'B', 'BR1', 5, 'F', 'FO', 'NIFTY', 'FUT', 'O1', 'D', 'X', 5, 'F', 'PC', 'C', 100.5, 'CN1', 'A', 'V', 'INE1', 'FUT', 'FUTIDX', 1005.456, 10, 1005, '0', '0');
INSERT INTO TRDBOOK (TRANSACTIONNUMBER, FIRMNUMBER, CLICODE, CLIBB, EXCHANGE, SEGMENT, CONTRACT, TMARK, NORMAL, COMPETITIVE, SAUDA_DATE, BARGAIN, BARIND, BRANCHCODE, SETTNO, SETTYPE, BOOKTYPE, SCRIP_CD, SERIES, ORDER_NO, DP_TYPE, DPAM_ID, SETT_NO, SETT_TYPE, PRO_CLI, TRADEFOR, MARKETRATE, CONTRACTNUMBER, CONTRACTSTATUS, VALUETYPE, ISIN, PRODUCTCODE, INSTRUMENTNAME, CONTRACTVALUE, ORDERQTY, SETTLEMENTVALUE, CANCELLED, INTERNAL)
 VALUES (2, '001', 'C1', 'C1BB', 'NSE', 'FO', 'NIFTY', 'T', 'N', 'C', '09/01/2024', '09-Jan-2024', 'B', 'BR1', 5, 'F', 'FO', 'NIFTY', 'FUT', 'O2', 'D', 'X', 5, 'F', 'PC', 'C', 100.5, 'CN2', 'A', 'V', 'INE1', 'FUT', 'FUTIDX', 2000, 10, 2000, '0', '0');
INSERT INTO TRDBOOK (TRANSACTIONNUMBER, FIRMNUMBER, CLICODE, CLIBB, EXCHANGE, SEGMENT, CONTRACT, TMARK, NORMAL, COMPETITIVE, SAUDA_DATE, BARGAIN, BARIND, BRANCHCODE, SETTNO, SETTYPE, BOOKTYPE, SCRIP_CD, SERIES, ORDER_NO, DP_TYPE, DPAM_ID, SETT_NO, SETT_TYPE, PRO_CLI, TRADEFOR, MARKETRATE, CONTRACTNUMBER, CONTRACTSTATUS, VALUETYPE, ISIN, PRODUCTCODE, INSTRUMENTNAME, CONTRACTVALUE, ORDERQTY, SETTLEMENTVALUE, CANCELLED, INTERNAL)
 VALUES (3, '001', 'C1', 'C1BB', 'BSE', 'FO', 'SENSEX', 'T', 'N', 'C', '04/01/2024', '04-Jan-2024', 'B', 'BR1', 6, 'F', 'FO', 'SENSEX', 'FUT', 'O3', 'D', 'X', 6, 'F', 'PC', 'C', 10, 'CN3', 'A', 'V', 'INE2', 'FUT', 'FUTIDX', 300, 3, 300, '0', '0');
INSERT INTO TRDNOTIONALINTEG (FIRMNUMBER, BPFIRMNUMBER, POABB, EXCHANGE, SEGMENT, TMARK, MIGRATION, BARGAINDATE, BARIND, BPBRANCHCODE, SUBBRANCHCODE, SETTNO, SETT_NO, SETT_TYPE, PF, BOOKTYPE, POPARTY, INST_CODE, BRRETCD, TRCLCODE, CONTRACTNUMBER, ST_PRODUCT, QUANTITY, BUSINESS, CANCELLED, INTERNAL)
 VALUES ('001', '001', 'C1', 'NSE', 'FO', 'T', 'M', '04-Jan-2024', 'N', 'BR1', 'SB1', 5, 5, 'F', 'P', 'FO', 'NIFTY', 'I1', 'D', 'TC', 'CN9', 'FUT', 7.6, 70.4, '0', '0');
";

        /// <summary>
        /// The window covers the first five days. The exchange, the settlement range, the
        /// ignore-firm switch and the firm filter vary.
        /// </summary>
        private static DataTable Notional(Velmera.branomex toSession, int tnEntireexchange, string tcExchange, int tnStartsettlement = 0, int tnEndsettlement = 0, int tnIgnorefirm = 0, string tcFirmfilter = "") =>
            new globalreports.globaldetails().Futuresnotionalplincl(tnEntireexchange, tcExchange, 0, "FO", tnStartsettlement, tnEndsettlement, new DateTime(2024, 1, 1), new DateTime(2024, 1, 5),
                tnIgnorefirm, 1, 0, "", "", "", 0, "", "", false, "", 0, 0, new DateTime(2024, 1, 5), tcFirmfilter, toSession, "", "", null, 0);

        [Fact]
        public void Futuresnotionalplincl_gives_the_exchanges_trades_and_notional_rows_in_the_window()
        {
            Velmera.branomex loSession = TestSession.Open(mcTrades);
            DataTable loTable = Notional(loSession, 0, "NSE");
            // The notional row comes first as transaction 0, with POABB as CLIBB and TRCLCODE as
            // PRO_CLI. Its 7.6 and 70.4 come back as whole numbers 8 and 70, while the trade's
            // 1005.456 is rounded to 1005.46. The later NSE trade falls outside the window.
            Assert.Equal(new[] { "0 C1 TC 8 70", "1 C1BB PC 1005.46 1005" }, Rows(loTable, "TRANSACTIONNUMBER", "CLIBB", "PRO_CLI", "CONTRACTVALUE", "SETTLEMENTVALUE"));
            Assert.Equal("Grid Populated Successfully. Number of records fetched is- 2", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        [Fact]
        public void Futuresnotionalplincl_exchange_settlement_firm_and_branch_filters()
        {
            Velmera.branomex loSession = TestSession.Open(mcTrades);
            // Taking every exchange with a null list gives both NSE rows and the BSE trade.
            Assert.Equal(new[] { "0", "1", "3" }, Rows(Notional(loSession, 1, null), "TRANSACTIONNUMBER"));
            loSession.gcConn.Open();
            // Settlement range 6 to 6 keeps only the BSE trade, and 4 to 5 keeps the two NSE rows.
            Assert.Equal(new[] { "3" }, Rows(Notional(loSession, 0, "NSE,BSE", 6, 6), "TRANSACTIONNUMBER"));
            loSession.gcConn.Open();
            Assert.Equal(new[] { "0", "1" }, Rows(Notional(loSession, 0, "NSE", 4, 5), "TRANSACTIONNUMBER"));
            loSession.gcConn.Open();
            // With the ignore-firm switch on and a firm filter of 002,003, nothing matches.
            Assert.Empty(Notional(loSession, 0, "NSE", 0, 0, 1, "002,003").Rows);
            loSession.gcConn.Open();
            loSession.gcBranchid = "$B";
            loSession.gcBranchcode = "BR2";
            // A branch login at BR2 sees none of BR1's rows. Adding BR1 as a sub-branch brings
            // both rows back, and a 76-entry list of BR2 alone also returns both.
            Assert.Empty(Notional(loSession, 0, "NSE").Rows);
            loSession.gcConn.Open();
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR2", "BR1", "" };
            Assert.Equal(2, Notional(loSession, 0, "NSE").Rows.Count);
            loSession.gcConn.Open();
            loSession.gaSubbranchho = Enumerable.Repeat("BR2", 76).ToArray();
            Assert.Equal(2, Notional(loSession, 0, "NSE").Rows.Count);
        }

        [Fact]
        public void Futuresnotionalplincl_family_filter_holds_in_both_union_halves()
        {
            // C2 gets its own trade and notional row, and TRDREL puts C1 in family F1 and C2 in
            // F2.
            Velmera.branomex loSession = TestSession.Open(mcTrades + @"
INSERT INTO TRD_CLIENT_MASTER (FIRMNUMBER, CLICODE, CLIBB, BRANCHCODE, SUBBRANCHCODE, BOOKTYPE, PRODUCT) VALUES ('001', 'C2', 'C2BB', 'BR1', 'SB1', 'FO', 'FUT');
INSERT INTO TRDBOOK (TRANSACTIONNUMBER, FIRMNUMBER, CLICODE, CLIBB, EXCHANGE, SEGMENT, CONTRACT, TMARK, NORMAL, COMPETITIVE, SAUDA_DATE, BARGAIN, BARIND, BRANCHCODE, SETTNO, SETTYPE, BOOKTYPE, SCRIP_CD, SERIES, ORDER_NO, DP_TYPE, DPAM_ID, SETT_NO, SETT_TYPE, PRO_CLI, TRADEFOR, MARKETRATE, CONTRACTNUMBER, CONTRACTSTATUS, VALUETYPE, ISIN, PRODUCTCODE, INSTRUMENTNAME, CONTRACTVALUE, ORDERQTY, SETTLEMENTVALUE, CANCELLED, INTERNAL)
 VALUES (4, '001', 'C2', 'C2BB', 'NSE', 'FO', 'NIFTY', 'T', 'N', 'C', '03/01/2024', '03-Jan-2024', 'B', 'BR1', 5, 'F', 'FO', 'NIFTY', 'FUT', 'O4', 'D', 'X', 5, 'F', 'PC', 'C', 100.5, 'CN4', 'A', 'V', 'INE1', 'FUT', 'FUTIDX', 500, 5, 500, '0', '0');
INSERT INTO TRDNOTIONALINTEG (FIRMNUMBER, BPFIRMNUMBER, POABB, EXCHANGE, SEGMENT, TMARK, MIGRATION, BARGAINDATE, BARIND, BPBRANCHCODE, SUBBRANCHCODE, SETTNO, SETT_NO, SETT_TYPE, PF, BOOKTYPE, POPARTY, INST_CODE, BRRETCD, TRCLCODE, CONTRACTNUMBER, ST_PRODUCT, QUANTITY, BUSINESS, CANCELLED, INTERNAL)
 VALUES ('001', '001', 'C2', 'NSE', 'FO', 'T', 'M', '04-Jan-2024', 'N', 'BR1', 'SB1', 5, 5, 'F', 'P', 'FO', 'NIFTY', 'I1', 'D', 'TC', 'CN8', 'FUT', 3, 30, '0', '0');
INSERT INTO TRDREL (CLICODE, RELATION) VALUES ('C1', 'F1');
INSERT INTO TRDREL (CLICODE, RELATION) VALUES ('C2', 'F2');
");
            loSession.gcBranchid = "$B";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR1", "" };
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "F1", "" };
            // The family filter F1 removes C2 from both the notional half and the trade half,
            // leaving C1's two rows.
            Assert.Equal(new[] { "0 C1", "1 C1BB" }, Rows(Notional(loSession, 0, "NSE"), "TRANSACTIONNUMBER", "CLIBB"));
        }

        [Fact]
        public void Futuresnotionalplincl_fails_with_the_line_of_the_fault()
        {
            Velmera.branomex loSession = TestSession.Open(mcTrades);
            // Naming no exchange while not taking every exchange makes the query fail. The result
            // is null, with a message giving the class, the method and a line, a closed connection
            // and a log entry labelled Tentativegrossmargin.
            Assert.Null(Notional(loSession, 0, null));
            Assert.Matches(@"^CLASS--> .*\r?\nFUNCTION--> Futuresnotionalplincl\.\.LINE NO\.\.\.[1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("Tentativegrossmargin", TestSession.ErrorLog(loSession));
        }
        #endregion

        #region getBillplusfinance
        /// <summary>
        /// Tables carry the prefix BP, matching the firm number the tests set. P1 and P2 come from
        /// two client tables, and P3 comes from CLIENT1 and CLIENT2 with trading and FP account
        /// numbers. The dealer tables hold cash codes U1/C1 (TYPE 1) and U2/C2 (TYPE 0), plus
        /// U1/C9, whose deal falls after the window.
        /// </summary>
        private const string mcBills = @"
INSERT INTO BPclient3 (PARTY_CODE, PARTY_NAME, PAN_NO, CL_CODE, SUB_BROKER, BRANCH_CD, TRADER, CUR_TRADER, HEAD_BO) VALUES ('P1', 'asha', 'AAAPA1111A', 'CL1', 'SB1', 'BR1', 'T1', 'CT1', 'HB1');
INSERT INTO BPRMSclient3 (PARTY_CODE, PARTY_NAME, PAN_NO, CL_CODE, SUB_BROKER, BRANCH_CD, TRADER, CUR_TRADER, HEAD_BO) VALUES ('P2', 'bala', 'BBBPB2222B', 'CL2', 'SB2', 'BR2', 'T2', 'CT2', 'HB2');
INSERT INTO BPCLIENT1 (CL_CODE, SUB_BR, CD, HO_BR) VALUES ('CL3', 'SB3', 'D3', 'HB3');
INSERT INTO BPCLIENT1 (CL_CODE, SUB_BR, CD, HO_BR) VALUES ('CL9', 'SB9', 'D9', 'HB9');
INSERT INTO BPclient2 (CL_CODE, PARTY_CODE, PARTY_NAME, LONG_NAME, PAN_NO, PAN_GIR_NO, BRANCH_CD, ACCOUNTID, AC_TYPE, TD_ACC_NO, FP_ACC_NO, D_MAPIN) VALUES ('CL3', 'P3', 'chitra', 'Chitra K', 'CCCPC3333C', 'CCCPC3333C', 'BR3', 'AC3', 'T', 'TD3', 'FP3', '123456789');
INSERT INTO BPaccbill (ACCOUNTID, PAN, DBADDR1, DBADDR4) VALUES ('AC3', 'X', 'BR3', ' SB3 ');
INSERT INTO BPaccounts (ACCOUNTID, OTH_AC_TYP) VALUES ('AC3', 'FP');
INSERT INTO BPtradact (CL_CODE) VALUES ('0123456789');
INSERT INTO BPclc_deal (PARTY_CODE, SAUDA_DATE) VALUES ('U1/C1', '03-Jan-2024');
INSERT INTO BPclc_deal (PARTY_CODE, SAUDA_DATE) VALUES ('U2/C2', '04-Jan-2024');
INSERT INTO BPclc_deal (PARTY_CODE, SAUDA_DATE) VALUES ('U1/C9', '09-Jan-2024');
INSERT INTO BPclc_dealer (PARTY_CODE, USERCODE, NSE_MCX, CASH_SIN_NO, TYPE, CASH_NAME, CASH_GROUP, CASH_CATEGORY) VALUES ('U1/C1', 'U1', 1, 'AJNH', 1, 'KTWL', 'AR', NULL);
INSERT INTO BPclc_dealer (PARTY_CODE, USERCODE, NSE_MCX, CASH_SIN_NO, TYPE, CASH_NAME, CASH_GROUP, CASH_CATEGORY) VALUES ('U2/C2', 'C2', 1, 'S22', 0, 'Plain', 'G2', 'K2');
INSERT INTO BPclc_dealer (PARTY_CODE, USERCODE, NSE_MCX, CASH_SIN_NO, TYPE, CASH_NAME, CASH_GROUP, CASH_CATEGORY) VALUES ('U1/C9', 'U1', 1, 'S9', 0, 'Late', 'G9', 'K9');
";

        /// <summary>
        /// Both date pairs cover the first five days. The mode, the exchange switch and list, and
        /// the client-code range vary.
        /// </summary>
        private static DataTable Bills(Velmera.branomex toSession, int tnAngleselection, int tnEntireexchange = 1, string tcExchangecode = "", string tcStartclientcode = "", string tcEndclientcode = "") =>
            new globalreports.globaldetails().getBillplusfinance(new DateTime(2024, 1, 1), new DateTime(2024, 1, 5), new DateTime(2024, 1, 1), new DateTime(2024, 1, 5), tnEntireexchange, tcExchangecode, tnAngleselection, "", "", "", "", toSession, null, tcStartclientcode, tcEndclientcode, "", "");

        [Fact]
        public void getBillplusfinance_lists_the_firms_clients_and_its_cash_codes_with_their_decrypted_details()
        {
            Velmera.branomex loSession = TestSession.Open(mcBills);
            // gcFirmnumber becomes the prefix of the table names, which is why the ZZ test later
            // fails with a missing table.
            loSession.gcFirmnumber = "BP";
            DataTable loTable = Bills(loSession, 1);
            // P3 appears three times: with its own dealer and team, with its FP account and with
            // its trading account. The cash codes follow with USERCODE as the dealer, and U1/C9 is
            // left out as outside the window. MERGE1 for the TYPE 0 code is its stored fields,
            // each followed by "#", while the TYPE 1 code comes back in a different, decrypted
            // form.
            Assert.Equal(new[] { "P1 SB1 T1 HB1 ", "P2 SB2 T2 HB2 ", "P3 SB3 D3 HB3 ", "P3 SB3 FP3  ", "P3 SB3 TD3  ", "U1/C1   U1 ABC#WXY#G###", "U2/C2   C2 S22#Plain#G2#K2#" },
                Rows(loTable, "CLIENTCODE", "SUBBROKERCODE", "DEALERCODE", "TEAMCODE", "MERGE1"));
            // The raw Cash_Sin_no column is removed, and a ServiceError entry is logged even
            // though the call succeeds.
            Assert.False(loTable.Columns.Contains("Cash_Sin_no"));
            Assert.Equal("Number of records -> 7", loSession.gcErrormessage);
            Assert.Contains("ServiceError", TestSession.ErrorLog(loSession));
        }

        [Fact]
        public void getBillplusfinance_branch_users_see_their_branches_clients_and_dealers()
        {
            // P4 sits at branch D9, which BPRMSBRANCHES lists together with D1, and BPRMSSUBBROK
            // ties the user to D5.
            Velmera.branomex loSession = TestSession.Open(mcBills + @"
INSERT INTO BPclient3 (PARTY_CODE, PARTY_NAME, CL_CODE, BRANCH_CD, TRADER) VALUES ('P4', 'devi', 'CL4', 'D9', 'T4');
INSERT INTO BPRMSBRANCHES (BRANCH_CD) VALUES ('D9');
INSERT INTO BPRMSBRANCHES (BRANCH_CD) VALUES ('D1');
INSERT INTO BPRMSSUBBROK (SUB_BROKER, BRANCH_CD) VALUES ('ADMIN', 'D5');
");
            loSession.gcFirmnumber = "BP";
            loSession.gcBranchid = "D1";
            loSession.gcBranchcode = "BR3";
            // Branch D1 with code BR3 sees P3's three rows. The cash codes appear in every branch
            // case without being filtered.
            Assert.Equal(new[] { "P3", "P3", "P3", "U1/C1", "U2/C2" }, Rows(Bills(loSession, 1), "CLIENTCODE"));
            loSession.gcConn.Open();
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR1", "BR2", "" };
            loSession.gnDealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "T2", "" };
            // Sub-branches BR1 and BR2 with dealer filter T2 keep only P2 among the clients.
            Assert.Equal(new[] { "P2", "U1/C1", "U2/C2" }, Rows(Bills(loSession, 1), "CLIENTCODE"));
            loSession.gcConn.Open();
            loSession.gcBranchid = "D";
            loSession.gnDealerfilter = 0;
            loSession.gaSubbranchho = Enumerable.Repeat("BR1", 76).ToArray();
            // Branch id D with 76 copies of BR1 returns P4, whose branch is listed in
            // BPRMSBRANCHES, rather than P1.
            Assert.Equal(new[] { "P4", "U1/C1", "U2/C2" }, Rows(Bills(loSession, 1), "CLIENTCODE"));
        }

        [Fact]
        public void getBillplusfinance_cross_dealer_exchange_and_client_code_filters()
        {
            Velmera.branomex loSession = TestSession.Open(mcBills + @"
INSERT INTO BPclient3 (PARTY_CODE, PARTY_NAME, CL_CODE, BRANCH_CD, TRADER, CROSSDEALER) VALUES ('P5', 'esha', 'CL5', 'BR1', 'T5', 'X9');
INSERT INTO BPclc_dealer (PARTY_CODE, USERCODE, NSE_MCX) VALUES ('P3', 'C2', 1);
");
            loSession.gcFirmnumber = "BP";
            // With a quoted USERCODE list, only U2/C2 is kept among the cash codes, and its dealer
            // column is then empty. The client rows are not narrowed, so P5 appears too.
            Assert.Equal(new[] { "P1 T1", "P2 T2", "P3 D3", "P3 FP3", "P3 TD3", "P5 T5", "U2/C2 " }, Rows(Bills(loSession, 1, 0, "'C2'"), "CLIENTCODE", "DEALERCODE"));
            loSession.gcConn.Open();
            // A client range given in lower case still matches P2 and P3, and the cash codes drop
            // out once a range is set.
            Assert.Equal(new[] { "P2", "P3", "P3", "P3" }, Rows(Bills(loSession, 1, 1, "", "p2", "p3"), "CLIENTCODE"));
            loSession.gcConn.Open();
            loSession.gcBranchid = "D1";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR1", "BR2", "" };
            loSession.gnCrossdealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "X9", "" };
            // The cross-dealer filter X9 keeps P5, whose CROSSDEALER is X9, along with the cash
            // codes.
            Assert.Equal(new[] { "P5", "U1/C1", "U2/C2" }, Rows(Bills(loSession, 1), "CLIENTCODE"));
        }

        [Fact]
        public void getBillplusfinance_other_modes_list_the_clients_exchange_codes_and_the_cash_codes()
        {
            Velmera.branomex loSession = TestSession.Open(mcBills);
            loSession.gcFirmnumber = "BP";
            DataTable loTable = Bills(loSession, 2);
            // Mode 2 lists P3 once with its party code in UCCCODE. The cash codes keep MERGE1, and
            // their other columns are empty.
            Assert.Equal(new[] { "P1    ", "P2    ", "P3  P3  ", "U1/C1    ABC#WXY#G###", "U2/C2    S22#Plain#G2#K2#" }, Rows(loTable, "CLIENTCODE", "DEALERCODE", "UCCCODE", "CLRMEM", "MERGE1"));
            Assert.Equal("Number of records -> 5", loSession.gcErrormessage);
        }

        [Fact]
        public void getBillplusfinance_fails_on_a_firm_without_its_tables_with_the_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcBills);
            loSession.gcFirmnumber = "ZZ";
            // A firm number without tables of its prefix fails with ORA-00942, reported with a
            // three-digit line number. The connection is left closed and an entry is logged.
            Assert.Null(Bills(loSession, 1));
            Assert.Matches(@"^Error -> ORA-00942: .*\r?\n in Function getBillplusfinance @ Line [1-9]\d{2}$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("getBillplusfinance Procedure", TestSession.ErrorLog(loSession));
        }

        [Fact]
        public void getBillplusfinance_a_client_filter_that_is_not_type_code_pairs_fails_with_the_message()
        {
            Velmera.branomex loSession = TestSession.Open(mcBills);
            loSession.gcFirmnumber = "BP";
            // The fourth string after the mode holds a bare code instead of type and code pairs,
            // so the method runs past the array's bounds. Its catch reports the .NET message
            // together with the line.
            Assert.Null(new globalreports.globaldetails().getBillplusfinance(new DateTime(2024, 1, 1), new DateTime(2024, 1, 5), new DateTime(2024, 1, 1), new DateTime(2024, 1, 5), 1, "", 1, "", "", "", "P1", loSession, null, "", "", "", ""));
            Assert.Matches(@"^Error -> Index was outside the bounds of the array\.\r?\n in Function getBillplusfinance @ Line [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("getBillplusfinance Procedure", TestSession.ErrorLog(loSession));
        }
        #endregion
    }
}
