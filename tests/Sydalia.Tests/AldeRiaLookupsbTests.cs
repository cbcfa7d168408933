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
    }
}
