using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    public class Alde3Tests
    {
        private const string mcCompanies = @"
INSERT INTO ""001MPQ_256"" (COMPANY, NAME, FUNCTION, STATUS, DEPARTMENT, EVENT, DATE_ADDED, VAL_1TX) VALUES ('C1', 'Alpha', '001MPQ_256', 'OPEN', 'Sales', 'E1', '05-Jan-2024', 'Stems');
INSERT INTO ""001MPQ_256"" (COMPANY, NAME, FUNCTION, STATUS, DEPARTMENT, EVENT, DATE_ADDED, VAL_1TX) VALUES ('C2', 'Beta', '001MPQ_256', 'SHUT', 'Ops', 'E2', '05-Feb-2024', 'Plugs');
INSERT INTO sd7 (EVENT, ACCOUNT, ""DATE"", AMOUNT, EFFORT) VALUES ('E1', 'A1', '01-Mar-2024', 100, 2);
INSERT INTO sd7 (EVENT, ACCOUNT, ""DATE"", AMOUNT, EFFORT) VALUES ('E2', 'A2', '02-Mar-2024', 50, 1);
INSERT INTO Projects (INVENTORY, QUESTIONS) VALUES (NULL, 5);
INSERT INTO Projects (INVENTORY, QUESTIONS) VALUES ('X', 5);
INSERT INTO Projects (INVENTORY, QUESTIONS) VALUES (NULL, 50);
";

        [Fact]
        public void getcompanylisttable_lists_the_firms_companies()
        {
            Velmera.branomex loSession = TestSession.Open(mcCompanies);
            DataTable loTable = new AldeRia.branomex().getcompanylisttable(1, 0, "", "", " where status = 'OPEN'", " order by company", loSession);
            DataRow loRow = Assert.Single(loTable.Rows.Cast<DataRow>());
            Assert.Equal(new object[] { "C1", "Alpha" }, loRow.ItemArray);
            Assert.Equal("Number of rows returned: 1", loSession.gcErrormessage);
        }

        [Fact]
        public void getcompanylisttable_events_join_their_accounts_for_projects_with_no_inventory()
        {
            Velmera.branomex loSession = TestSession.Open(mcCompanies);
            DataTable loTable = new AldeRia.branomex().getcompanylisttable(99, 0, "", "", "1 and 9", "order by sd7.ACCOUNT", loSession);
            Assert.Equal(new[] { "A1", "A2" }, TestSession.Column(loTable, "sd7.ACCOUNT"));
            Assert.Equal(new[] { "1", "2" }, TestSession.Column(loTable, "sd7.SORT"));
            Assert.Equal(new DateTime(2024, 3, 1), loTable.Rows[0]["DATE"]);

            loTable = new AldeRia.branomex().getcompanylisttable(-98, 0, "", "", "1 and 9", "group by sd2.EVENT, sd2.FUNCTION, sd7.\"DATE\", val_1tx, sd7.ACCOUNT", loSession);
            Assert.Equal(new[] { "100", "50" }, TestSession.Column(loTable, "sd7.[1]Total"));

            loTable = new AldeRia.branomex().getcompanylisttable(5, 0, "", "", "", " order by company desc", loSession);
            Assert.Equal(new[] { "SHUT", "OPEN" }, TestSession.Column(loTable, "WDL <>0"));
            Assert.Equal(new DateTime(2024, 2, 5), loTable.Rows[0]["NEW <= 100"]);
        }

        [Fact]
        public void getcompanylisttable_a_failing_statement_closes_the_connection_and_names_the_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcCompanies);
            Assert.Null(new AldeRia.branomex().getcompanylisttable(1, 0, "", "", " where nosuchcolumn = 1", "", loSession));
            Assert.Matches(@"ORA-00904.*\r?\nThe error occured in getcompanylisttable The error occured on line number [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("getcompanylisttable", TestSession.ErrorLog(loSession));
        }
    }
}
