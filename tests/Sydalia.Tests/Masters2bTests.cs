using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>Masters II (part b): Ldmasters.branomex jobs J030-J037.</summary>
    public class Masters2bTests
    {
        private const string mcShortfalls = @"
INSERT INTO counterparty VALUES ('001', 'CP1', 'Alpha Securities');
INSERT INTO counterparty VALUES ('002', 'CP1', 'Other firm party');
INSERT INTO setteleshortfall VALUES ('001', 'R1', 'B1', 2024, 'S100', 1500.5, 'MB1', 'CP1', 1, 0, NULL, '05-Jan-2024');
INSERT INTO setteleshortfall VALUES ('001', 'R2', 'B2', 2023, 'S101', 10, 'MB1', 'CP1', 1, 0, NULL, NULL);
INSERT INTO setteleshortfall VALUES ('001', 'R4', 'B2', 2024, 'S103', 30, 'MB2', 'CP9', 1, 0, NULL, NULL);
INSERT INTO setteleshortfall VALUES ('002', 'R5', 'B1', 2024, 'S104', 40, 'MB1', 'CP1', 1, 0, NULL, NULL);
INSERT INTO setteleshortfall_deleted VALUES ('001', 'R3', 'B1', 2024, 'S102', 20, 'MB1', 'CP1', 0, 1, 'ADMIN', '06-Jan-2024');
";

        private static string[] Column(DataTable toTable, string tcColumn) => toTable.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[tcColumn])).ToArray();

        [Fact]
        public void getBillprefix_lists_the_years_shortfalls_with_their_counterparty()
        {
            Velmera.branomex loSession = TestSession.Open(mcShortfalls);
            DataTable loTable = new Ldmasters.branomex().getBillprefix(1, 0, "", " order by a.firmrefno", "", loSession);
            Assert.Equal(new[] { "R1", "R4" }, Column(loTable, "FIRMREFNO"));
            Assert.Equal("Alpha Securities", loTable.Rows[0]["COUNTERPARTYNAME"]);
            Assert.Equal(DBNull.Value, loTable.Rows[1]["COUNTERPARTYNAME"]);
            Assert.Equal(1500.5m, loTable.Rows[0]["SETTELESHORTFALL"]);
            Assert.Equal(new DateTime(2024, 1, 5), loTable.Rows[0]["LOCKDT"]);
            Assert.Equal("Data Count: 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getBillprefix_modes_read_the_deleted_shortfalls_and_the_plain_list()
        {
            Velmera.branomex loSession = TestSession.Open(mcShortfalls);
            DataTable loDeleted = new Ldmasters.branomex().getBillprefix(2, 0, "", "", "", loSession);
            Assert.Equal(new[] { "R3" }, Column(loDeleted, "FIRMREFNO"));
            Assert.Equal("ADMIN", loDeleted.Rows[0]["LOCKBY"]);
            DataTable loPlain = new Ldmasters.branomex().getBillprefix(3, 0, "", " and branchcd='B2'", "", loSession);
            Assert.Equal(new[] { "R4" }, Column(loPlain, "FIRMREFNO"));
            Assert.False(loPlain.Columns.Contains("COUNTERPARTYNAME"));
        }

        [Fact]
        public void getInstrument_lists_the_firms_client_matches_with_their_names()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO counterparty VALUES ('001', 'CP1', 'Alpha Securities');
INSERT INTO dealingmember VALUES ('001', 'DM1', 'Dealer One');
INSERT INTO scripmaster VALUES ('001', 'INE001', 'E', 'ABC', 'ABC', 'EQ', NULL, 'A');
INSERT INTO custclientmaster VALUES (77, '001', 'CL1');
INSERT INTO matchedtranmaster VALUES ('001', 'M1', 'CP1', 'DM1', 'EQ', 'INE001', 'ABC', 100, 1, 2, 3, 0, 'NSE', 'X1', 'B1', 'C1', 'CL1', '10-Jan-2024', '11-Jan-2024', 'MR1', 'ADMIN');
INSERT INTO matchedtranmaster VALUES ('001', 'M2', 'CP1', 'DM1', 'EQ', 'INE001', 'ABC', 100, 1, 2, 3, 0, 'NSE', 'X2', 'B1', 'C1', NULL, '10-Jan-2024', '10-Jan-2024', 'MR2', 'ADMIN');
INSERT INTO matchedtranmaster VALUES ('002', 'M3', 'CP1', 'DM1', 'EQ', 'INE001', 'ABC', 100, 1, 2, 3, 0, 'NSE', 'X3', 'B1', 'C1', 'CL1', '10-Jan-2024', '10-Jan-2024', 'MR3', 'ADMIN');
");
            DataTable loTable = new Ldmasters.branomex().getInstrument(1, 0, "", "", " order by firmrefno", "", loSession);
            Assert.Equal(new[] { "M1" }, Column(loTable, "FIRMREFNO"));
            DataRow loRow = loTable.Rows[0];
            Assert.Equal("ABC-EQ", loRow["SYMBOL"]);
            Assert.Equal("Alpha Securities", loRow["COUNTERPARTYNAME"]);
            Assert.Equal("Dealer One", loRow["DEALINGMEMBERNAME"]);
            Assert.Equal(77m, loRow["ID"]);
            Assert.Equal(new DateTime(2024, 1, 11), loRow["CREATIONDT"]);
            Assert.Equal("Data Count: 1", loSession.gcErrormessage);

            Assert.Null(new Ldmasters.branomex().getInstrument(1, 0, "", " and a.branchcd='B9'", "", "", loSession));
            Assert.Equal("No Data Found.", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        [Fact]
        public void getIsinmaster_lists_live_contracts_series_and_equities()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO scripmaster VALUES ('001', 'INE001', 'E', 'ABC', 'ABC', 'EQ', NULL, 'A');
INSERT INTO scripmaster VALUES ('001', 'INE002', 'F', 'NIFTY', 'NIFTYFUT', 'FUT', '30-Dec-2099', 'A');
INSERT INTO scripmaster VALUES ('001', 'INE003', 'F', 'NIFTY', 'NIFTYOLD', 'FUT', '30-Dec-2000', 'A');
INSERT INTO scripmaster VALUES ('001', 'INE005', 'O', 'NIFTY', 'NIFTYOPT', 'OPT', '30-Dec-2099', 'I');
INSERT INTO scripmaster VALUES ('001', 'INE004', 'N', 'GSEC', 'GSEC1', 'NC', '30-Dec-2030', 'A');
INSERT INTO scripmaster VALUES ('001', 'INE006', 'N', 'GSEC', 'GSEC2', 'NC', '30-Dec-2030', 'A');
INSERT INTO series VALUES ('001', 'GSEC1', '30-Dec-2030', 'N');
");
            DataTable loTable = new Ldmasters.branomex().getIsinmaster(1, 0, "", "", " order by symbol", "", 0, loSession);
            Assert.Equal(new[] { "ABC", "GSEC1", "NIFTYFUT" }, Column(loTable, "SYMBOL"));
            Assert.Equal(DBNull.Value, loTable.Rows[0]["EXPIRY_DATE"]);
            Assert.Equal(new DateTime(2099, 12, 30), loTable.Rows[2]["EXPIRY_DATE"]);
        }

        [Fact]
        public void getdpreason_lists_the_active_reasons_in_code_order()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO dpreasoncode VALUES ('R2', 'Pledge', 1);
INSERT INTO dpreasoncode VALUES ('R1', 'Transfer', 1);
INSERT INTO dpreasoncode VALUES ('R3', 'Old', 0);
");
            DataTable loTable = new Ldmasters.branomex().getdpreason(1, 0, "", "", "", "", loSession);
            Assert.Equal(new[] { "R1-Transfer", "R2-Pledge" }, Column(loTable, "REASON"));
            Assert.Equal("Data Count: 2", loSession.gcErrormessage);
        }
    }
}
