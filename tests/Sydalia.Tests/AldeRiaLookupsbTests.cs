using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Sydalia.Tests
{
    public class AldeRiaLookupsbTests
    {
        [Fact]
        public void Branchsecurity_pairs_the_firms_branches_with_the_memo_servers_security()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO ldmemosecurity VALUES ('MEMO1', 'DB1');
INSERT INTO ldmemosecurity VALUES ('MEMO2', 'DB2');
INSERT INTO lddefault (CFIRMNUMBER, CBRANCH1, CBRANCH14) VALUES ('001', 'B1', 'B14');
INSERT INTO lddefault (CFIRMNUMBER, CBRANCH1) VALUES ('002', 'X1');
INSERT INTO lddefault2 (CMEMOSERVER, CDATABASE, BRANCH1, CKBRANCH1, CKBRANCH14) VALUES ('MEMO1', 'DB1', 'Main', 'Y', 'N');
INSERT INTO lddefault2 (CMEMOSERVER, CDATABASE, BRANCH1) VALUES ('MEMO2', 'DBX', 'Other');
");
            DataTable loTable = new AldeRia.branomex().Branchsecurity("001", "ADMIN", loSession);
            DataRow loRow = Assert.Single(loTable.Rows.Cast<DataRow>());
            Assert.Equal("MEMO1", loRow["CMEMOSERVER"]);
            Assert.Equal(new object[] { "B1", "B14", "Main", "Y", "N" }, new[] { "CBRANCH1", "CBRANCH14", "BRANCH1", "CKBRANCH1", "CKBRANCH14" }.Select(c => loRow[c]));
            Assert.Equal("branch", loTable.TableName);
            Assert.Equal("ok. Number of records returned = 1", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        private const string mcBranches = @"
INSERT INTO LD_DEPT VALUES (1, 10, 'Equity', 'EQ', 'Y', 'N');
INSERT INTO LD_DEPT VALUES (1, 20, 'Derivatives', 'FO', 'N', 'N');
INSERT INTO LD_DEPTBRANCH VALUES (1, 10, 0);
INSERT INTO LD_DEPTBRANCH VALUES (1, 10, 5);
INSERT INTO LD_DEPTBRANCH VALUES (1, 20, -1);
INSERT INTO LD_BRANCH VALUES (1, 0, 'Head office', 'HO');
INSERT INTO LD_BRANCH VALUES (1, 5, 'Pune', 'PUN');
INSERT INTO LD_BRANCH VALUES (1, -1, 'Closed', 'CLS');
INSERT INTO LD_STATEGSTINCODE VALUES ('27', 'Maharashtra');
INSERT INTO LD_STATEGSTINCODE VALUES ('23', 'Madhya Pradesh');
INSERT INTO LD_STATEGSTINCODE VALUES ('29', 'Karnataka');
INSERT INTO LD_STATEGSTDETAIL VALUES (1, '27');
INSERT INTO LD_STATEGSTDETAIL VALUES (1, '23');
INSERT INTO LD_STATEGSTDETAIL VALUES (1, '29');
";

        [Fact]
        public void getBranchmaster_lists_the_departments_for_the_firm()
        {
            Velmera.branomex loSession = TestSession.Open(mcBranches);
            DataTable loTable = new AldeRia.branomex().getBranchmaster(1, 0, "", "", "", "", loSession);
            Assert.Equal(new object[] { "Equity", "Derivatives" }, loTable.Rows.Cast<DataRow>().Select(r => r["DEPTDESC"]));
            Assert.Equal("ALL", loTable.Rows[0]["BRANCHDESC"]);
            Assert.Equal(1, Convert.ToInt32(loTable.Rows[0]["USEFIRMNUMBER"]));
            Assert.Equal("RowCount 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getBranchmaster_modes_pair_branches_pick_listed_states_and_serve_branch_logins()
        {
            Velmera.branomex loSession = TestSession.Open(mcBranches);
            DataTable loTable = new AldeRia.branomex().getBranchmaster(2, 0, "", "", "", "", loSession);
            Assert.Equal(new object[] { "Head office", "Pune" }, loTable.Rows.Cast<DataRow>().Select(r => r["BRANCHDESC"]).OrderBy(x => x));
            loSession.gcConn.Open();
            loTable = new AldeRia.branomex().getBranchmaster(5, 0, "", "", "", "", loSession);
            Assert.Equal(new object[] { "Madhya Pradesh", "Maharashtra" }, loTable.Rows.Cast<DataRow>().Select(r => r["SGNAME"]).OrderBy(x => x));
            loSession.gcConn.Open();
            loSession.gcBranchid = "1B";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            Assert.Equal(2, new AldeRia.branomex().getBranchmaster(1, 0, "", "", "", "", loSession).Rows.Count);
        }
    }
}
