/*
 * Checks two listings against a small database: the demat confirmation client list from
 * dematconfirmation.dematconf, and the sub-family, analyst and courier masters from
 * Ldmasters.branomex. Every test opens a fresh session through TestSession.Open with the rows in
 * mcRows. Some tests then set the session's branch fields (gcBranchid, gcBranchcode, gnSubho,
 * gaSubbranchho, gnFamilyfilter, gaSubbranchcode) to narrow what a branch login sees. The first
 * argument picks the listing mode, and one string argument is taken into the statement as a
 * condition, which is how the error tests bring in an unknown column. Results are read back as
 * text through TestSession.Column, and status or error text through the session's gcErrormessage.
 */
using System.Data;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>The demat confirmation client list and the sub-family, analyst and courier masters.</summary>
    public class MastersAndDematClientlistTests
    {
        /// <summary>
        /// These are firm 001 rows plus one firm-002 sub-family, so firm scoping can be seen. Among
        /// the clients, CL1 has two pending confirmations (MAILSTATUS 'P'), CL2 has one with status
        /// 'S', and CL3 has none and no email. Only branch B1 has a dpbranchmaster row, so clients
        /// of other branches come back without a branch name. Analyst A2 is inactive and inserted
        /// before A1. Courier C2 is active but has a close date.
        /// </summary>
        private const string mcRows = @"
INSERT INTO PS_RCIFILE5 (FIRMNUMBER, FMLYCODE, FMLYNAME) VALUES ('001', 'F1', 'Shah family');
INSERT INTO dealingmember (FIRMCD, DEALINGMEMBERCD, DEALINGMEMBERNAME) VALUES ('001', 'D1', 'Dealer One');
INSERT INTO subfamilymaster (FIRMNUMBER, SUBFAMCODE, SUBFAMNAME, FAMILYCODE, BRANCHCODE, ACTIVESW, DEALERCODE) VALUES ('001', 'SF1', 'Shah juniors', 'F1', 'B1', 1, 'D1');
INSERT INTO subfamilymaster (FIRMNUMBER, SUBFAMCODE, SUBFAMNAME, FAMILYCODE, BRANCHCODE, ACTIVESW, DEALERCODE) VALUES ('001', 'SF2', 'Shah seniors', 'F1', 'B2', 1, NULL);
INSERT INTO subfamilymaster (FIRMNUMBER, SUBFAMCODE, SUBFAMNAME, FAMILYCODE, BRANCHCODE, ACTIVESW) VALUES ('002', 'SF3', 'Other firm', 'F1', 'B1', 1);
INSERT INTO analystmaster (FIRMNUMBER, ANALYSTCODE, ANALYSTNAME, ACTIVESW) VALUES ('001', 'A2', 'Rao', 0);
INSERT INTO analystmaster (FIRMNUMBER, ANALYSTCODE, ANALYSTNAME, ACTIVESW) VALUES ('001', 'A1', 'Iyer', 1);
INSERT INTO couriermaster (FIRMNUMBER, COURIERCODE, COURIERNAME, ACTIVESW, CLOSEDATE) VALUES ('001', 'C1', 'Blue Dart', 1, NULL);
INSERT INTO couriermaster (FIRMNUMBER, COURIERCODE, COURIERNAME, ACTIVESW, CLOSEDATE) VALUES ('001', 'C2', 'Closed Co', 1, '01-Jan-2024');
INSERT INTO dpclientmaster (FIRMNUMBER, CLIENTCODE, CLIENTNAME, BRANCHCODE, FAMILYCODE, EMAILID, ACTIVEFLAG) VALUES ('001', 'CL1', 'Anil', 'B1', 'F1', 'anil@x.in', 'Y');
INSERT INTO dpclientmaster (FIRMNUMBER, CLIENTCODE, CLIENTNAME, BRANCHCODE, FAMILYCODE, EMAILID, ACTIVEFLAG) VALUES ('001', 'CL2', 'Bina', 'B2', 'F2', 'bina@x.in', 'Y');
INSERT INTO dpclientmaster (FIRMNUMBER, CLIENTCODE, CLIENTNAME, BRANCHCODE, FAMILYCODE, EMAILID, ACTIVEFLAG) VALUES ('001', 'CL3', 'Chetan', 'B1', 'F1', NULL, 'Y');
INSERT INTO dpbeneficiary (FIRMNUMBER, CLIENTCODE, DPID, BENEFICIARYID, EMAILCONFIRM, ACTIVEFLAG, OPENINGDATE) VALUES ('001', 'CL1', 'IN300', '1001', 'Y', 'Y', '05-Jan-2024');
INSERT INTO dpbeneficiary (FIRMNUMBER, CLIENTCODE, DPID, BENEFICIARYID, EMAILCONFIRM, ACTIVEFLAG) VALUES ('001', 'CL2', 'IN300', '1002', 'Y', 'Y');
INSERT INTO dpbeneficiary (FIRMNUMBER, CLIENTCODE, DPID, BENEFICIARYID, EMAILCONFIRM, ACTIVEFLAG) VALUES ('001', 'CL3', 'IN300', '1003', 'Y', 'Y');
INSERT INTO dpbranchmaster (FIRMNUMBER, BRANCHCODE, BRANCHNAME) VALUES ('001', 'B1', 'Main branch');
INSERT INTO dematconfirmation (FIRMNUMBER, CLIENTCODE, BENEFICIARYID, MAILSTATUS) VALUES ('001', 'CL1', '1001', 'P');
INSERT INTO dematconfirmation (FIRMNUMBER, CLIENTCODE, BENEFICIARYID, MAILSTATUS) VALUES ('001', 'CL1', '1001', 'P');
INSERT INTO dematconfirmation (FIRMNUMBER, CLIENTCODE, BENEFICIARYID, MAILSTATUS) VALUES ('001', 'CL2', '1002', 'S');
";

        [Fact]
        public void getClientlisttable_lists_the_clients_with_pending_demat_confirmations()
        {
            // Open builds a new database on each call, so each test starts from mcRows alone.
            Velmera.branomex loSession = TestSession.Open(mcRows);
            DataTable loTable = new dematconfirmation.dematconf().getClientlisttable(1, 0, "", "", "", "", "", loSession);
            Assert.Equal(new[] { "CL1" }, TestSession.Column(loTable, "CLIENTCODE"));
            // PENDINGMAILS counts CL1's two 'P' rows and comes back as a decimal, hence 2m rather
            // than the integer 2.
            Assert.Equal(2m, loTable.Rows[0]["PENDINGMAILS"]);
            Assert.Equal("Main branch", loTable.Rows[0]["BRANCHNAME"]);
            // The status text is 'OK:' followed by the number of rows returned.
            Assert.Equal("OK:1", loSession.gcErrormessage);
            // Mode 3 adds CL2, whose only confirmation has status 'S'. CL3 never appears because
            // it has no dematconfirmation row.
            DataTable loAll = new dematconfirmation.dematconf().getClientlisttable(3, 0, "", "", "", "", "", loSession);
            Assert.Equal(new[] { "CL1", "CL2" }, TestSession.Column(loAll, "CLIENTCODE"));
        }

        [Fact]
        public void getClientlisttable_keeps_a_branch_login_to_its_sub_branches_and_filter_codes()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            loSession.gcBranchid = "S0001";
            loSession.gnSubho = 1;
            // With gnSubho set, the visible branches come from gaSubbranchho, which ends with an
            // empty string like every such list in these tests. B2 holds only CL2, so only CL2 is
            // expected.
            loSession.gaSubbranchho = new[] { "B2", "B3", "" };
            DataTable loTable = new dematconfirmation.dematconf().getClientlisttable(3, 0, "", "", "", "", "", loSession);
            Assert.Equal(new[] { "CL2" }, TestSession.Column(loTable, "CLIENTCODE"));
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            // gnFamilyfilter adds the family codes in gaSubbranchcode as a further condition: of
            // the clients in B1 and B2, only CL2 is in family F2.
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "F2", "" };
            // For the same scope the test expects mode 2 to give an empty table, not null, while
            // mode 3 below still lists CL2.
            loTable = new dematconfirmation.dematconf().getClientlisttable(2, 0, "", "", "", "", "", loSession);
            Assert.Empty(loTable.Rows);
            loTable = new dematconfirmation.dematconf().getClientlisttable(3, 0, "", "", "", "", "", loSession);
            Assert.Equal(new[] { "CL2" }, TestSession.Column(loTable, "CLIENTCODE"));
            // With gnSubho off, the single gcBranchcode decides. B1 holds CL1 and CL3, and only
            // CL1 has confirmations.
            loSession.gnSubho = 0;
            loSession.gcBranchcode = "B1";
            loTable = new dematconfirmation.dematconf().getClientlisttable(3, 0, "", "", "", "", "", loSession);
            Assert.Equal(new[] { "CL1" }, TestSession.Column(loTable, "CLIENTCODE"));
        }

        [Fact]
        public void getClientlisttable_reports_a_failing_statement_with_its_line_and_logs_it()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // The fifth argument goes into the statement as a condition, so an unknown column
            // makes the query fail. The method then returns null instead of throwing.
            Assert.Null(new dematconfirmation.dematconf().getClientlisttable(2, 0, "", "", " and a.nosuchcolumn = 1", "", "", loSession));
            // The message carries the database error text, then, after a newline, the method name
            // and a positive line number.
            Assert.Matches(@"^Error in the process : ORA-00904.*\nMethod : getClientlisttable Line No : [1-9]\d*$", loSession.gcErrormessage);
            Assert.Contains("nosuchcolumn", TestSession.ErrorLog(loSession));
            // The connection is closed on the error path, so any later call on this session has to
            // reopen it.
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        [Fact]
        public void getSubfamily_lists_the_firms_sub_families_with_family_and_dealer_names()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // SF3 belongs to firm 002 and is left out. SF1 and SF2 both take FAMILYNAME from the
            // family F1 row in PS_RCIFILE5.
            DataTable loTable = new Ldmasters.branomex().getSubfamily(1, 0, "", "", "", 0, loSession);
            Assert.Equal(new[] { "SF1", "SF2" }, TestSession.Column(loTable, "SUBFAMCODE"));
            Assert.Equal(new[] { "Shah family", "Shah family" }, TestSession.Column(loTable, "FAMILYNAME"));
            // This method's status text is 'Total no. of records :' followed by the count, unlike
            // the 'OK:' form of the client list.
            Assert.Equal("Total no. of records :2", loSession.gcErrormessage);
            // Here the condition is the fourth argument, whereas the client list took it fifth.
            // DEALERNAME comes from dealingmember through SF1's dealer code D1.
            loTable = new Ldmasters.branomex().getSubfamily(3, 0, "", " and a.subfamcode = 'SF1'", "", 0, loSession);
            Assert.Equal(new[] { "Dealer One" }, TestSession.Column(loTable, "DEALERNAME"));
        }

        [Fact]
        public void getSubfamily_keeps_a_branch_login_to_its_branches()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            loSession.gcBranchid = "S0001";
            // Without gnSubho, the login sees only the sub-families of gcBranchcode, and SF2 is
            // the one in B2.
            loSession.gcBranchcode = "B2";
            DataTable loTable = new Ldmasters.branomex().getSubfamily(2, 0, "", "", "", 0, loSession);
            Assert.Equal(new[] { "SF2" }, TestSession.Column(loTable, "SUBFAMCODE"));
            loSession.gnSubho = 1;
            // With gnSubho on, gaSubbranchho takes over from gcBranchcode, so the rows of both B1
            // and B2 come back.
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            loTable = new Ldmasters.branomex().getSubfamily(2, 0, "", "", "", 0, loSession);
            Assert.Equal(2, loTable.Rows.Count);
            // The test expects branch id S0000 with gnSubho off to see both rows, even though
            // gcBranchcode is still B2.
            loSession.gcBranchid = "S0000";
            loSession.gnSubho = 0;
            loTable = new Ldmasters.branomex().getSubfamily(2, 0, "", "", "", 0, loSession);
            Assert.Equal(2, loTable.Rows.Count);
        }

        [Fact]
        public void getSubfamily_reports_a_failing_statement_with_its_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            Assert.Null(new Ldmasters.branomex().getSubfamily(2, 0, "", " and a.nosuchcolumn = 1", "", 0, loSession));
            // This method prefixes 'Error : ' rather than 'Error in the process : ', so anything
            // matching the text has to tell the two forms apart.
            Assert.Matches(@"^Error : ORA-00904.*\nMethod : getSubfamily Line No : [1-9]\d*$", loSession.gcErrormessage);
            // The log entry names the class and method together as Ldmasters.getSubfamily.
            Assert.Contains("Ldmasters.getSubfamily", TestSession.ErrorLog(loSession));
        }

        [Fact]
        public void getAnalystmaster_lists_all_analysts_or_only_the_active_ones()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // Mode 1 lists the inactive A2 as well, and A1 comes first even though A2 was inserted
            // first.
            Assert.Equal(new[] { "A1", "A2" }, TestSession.Column(new Ldmasters.branomex().getAnalystmaster(1, 0, "", "", "", loSession), "ANALYSTCODE"));
            // Mode 2 keeps only the ACTIVESW 1 row and exposes the name in a column called NAME,
            // not ANALYSTNAME.
            DataTable loActive = new Ldmasters.branomex().getAnalystmaster(2, 0, "", "", "", loSession);
            Assert.Equal(new[] { "Iyer" }, TestSession.Column(loActive, "NAME"));
            Assert.Equal("Total no. of records :1", loSession.gcErrormessage);
        }

        [Fact]
        public void getCouriermaster_lists_the_couriers_not_closed()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            DataTable loTable = new Ldmasters.branomex().getCouriermaster(1, 0, "", "", "", loSession);
            // C2 is left out by its CLOSEDATE even though its ACTIVESW is 1, so the courier with a
            // null close date is the only row.
            Assert.Equal(new[] { "Blue Dart" }, TestSession.Column(loTable, "COURIERNAME"));
            Assert.Equal("Total no. of records :1", loSession.gcErrormessage);
        }
    }
}
