using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    public class Glob1Tests
    {
        private static string[] Rows(DataTable toTable, params string[] taColumns) =>
            toTable.Rows.Cast<DataRow>().Select(r => string.Join(" ", taColumns.Select(c => Convert.ToString(r[c])))).ToArray();

        #region J057 getClientlisttable
        private const string mcUsers = @"
INSERT INTO FIRM (FIRMKEY, FIRM, BRANCH, DENYSTATUS) VALUES ('SM1', 'Head firm', NULL, 'N');
INSERT INTO FIRM (FIRMKEY, FIRM, BRANCH, DENYSTATUS) VALUES ('SM1', 'Branch firm', 'B1', 'N');
INSERT INTO CLIENT (SOURCEID, CATEGORY, CFULLNAME) VALUES ('D1', 'S', 'Dealer one');
INSERT INTO SECURITY (FIRMNUMBER, USERID, SECURITYCODE, SUBHOCODE, DEALERCODE, SECURFIRM, SUBSMCODE, SUBDEALERCODE, INTRODUCER) VALUES (1, 'U1', 'AAA', 'S1', 'DL1', 'Head firm', 'SM1', NULL, 0);
INSERT INTO SECURITY (FIRMNUMBER, USERID, SECURITYCODE, SUBHOCODE, DEALERCODE, SECURFIRM, SUBSMCODE, SUBDEALERCODE, INTRODUCER) VALUES (1, 'U2', 'ZZZZZ', 'S2', 'DL2', 'Head firm', NULL, 'D1', 0);
INSERT INTO SECURITY (FIRMNUMBER, USERID, SECURITYCODE, SUBHOCODE, DEALERCODE, SECURFIRM, SUBSMCODE, SUBDEALERCODE, INTRODUCER) VALUES (1, 'U3', 'BBB', 'S1', 'DL2', 'Branch firm', NULL, NULL, 0);
INSERT INTO SECURITY (FIRMNUMBER, USERID, SECURITYCODE, SUBHOCODE, SECURFIRM, INTRODUCER) VALUES (2, 'U4', 'CCC', 'S1', 'Head firm', 0);
";

        private static DataTable Users(Velmera.branomex toSession, int tnAngleselection, string tcFirmfilter = "") =>
            new globalreports.globaldetails().getClientlisttable(tnAngleselection, 0, "", "", "", "", "", toSession, tcFirmfilter);

        [Fact]
        public void getClientlisttable_lists_the_firms_users_with_their_sub_broker_firm_and_dealer()
        {
            Velmera.branomex loSession = TestSession.Open(mcUsers);
            Assert.Equal(new[] { "U1 Head firm ", "U2  Dealer one", "U3  " }, Rows(Users(loSession, 4), "USERID", "SUBSMFFIRM", "CFULLNAME"));
            Assert.Equal("E_TOTSL 3", loSession.gcErrormessage);
        }

        [Fact]
        public void getClientlisttable_head_firm_users_are_cut_at_the_modes_security_code()
        {
            Velmera.branomex loSession = TestSession.Open(mcUsers);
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
            Assert.Equal(new[] { "U1", "U3" }, Rows(Users(loSession, 4), "USERID"));
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "S1", "S2", "" };
            loSession.gnDealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "DL2", "" };
            Assert.Equal(new[] { "ZZZZZ" }, Rows(Users(loSession, 40), "SECURITYCODE"));
            loSession.gcBranchid = "318740";
            Assert.Equal(3, Users(loSession, 4).Rows.Count);
        }

        [Fact]
        public void getClientlisttable_a_mode_without_sql_fails_with_its_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcUsers);
            Assert.Null(Users(loSession, 99));
            Assert.Matches(@"^E_CATCHMESSAGE:.*\r?\n INSIDE METHOD: getClientlisttable ON LINENO: [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("CLS_GLOBALDETAILS  getClientlisttable", TestSession.ErrorLog(loSession));
        }
        #endregion
    }
}
