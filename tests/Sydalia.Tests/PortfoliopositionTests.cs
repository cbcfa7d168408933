/*
 * Drives globaldetails.Portfolioposition, which values holdings per client and scrip, over one
 * year of trades, transactions, deliveries, holdings, corporate actions and annexure entries for
 * two clients. The Position helper fixes the period, the market date and the remaining arguments,
 * and reopens the session's connection first because a failed run leaves it closed. Cell picks one
 * client-and-scrip row out of the result. The tests check worked quantities, rates and gains, the
 * other layouts chosen by the mode, valuation at the market date, narrowing by filters, branch
 * fields and user rights, and how a failing statement is reported and logged.
 */
using System;
using System.Data;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>The portfolio position report (globalreports.globaldetails.Portfolioposition).</summary>
    public class PortfoliopositionTests
    {
        /// <summary>
        /// These are firm 001 rows. C1 has an opening annexure entry plus a buy and a sale of
        /// INE001 in the year. C2 has an INE001 trade dated before the period starts, DP and RMS
        /// holdings, a purchase and a sale transaction, a delivery in, a split, a later annexure
        /// entry of type 'S', and an auction buy of INE002 with charges. Current rates come from
        /// pf_scriprate, and the history rate comes from pf_scripratehistory, for INE001 only. C2's
        /// pf_userclient row is blocked. The last two rows belong to firm 002 and must not reach
        /// firm 001's report.
        /// </summary>
        private const string mcRows = @"
INSERT INTO set_firm (FIRMNUMBER, FINANCIALYEAR, FIRMNAME) VALUES ('001', '2024', 'Velmera Broking');
INSERT INTO dpclientmaster (FIRMNUMBER, CLIENTCODE, CLIENTNAME, BRANCHCODE, FAMILYCODE, ACTIVEFLAG) VALUES ('001', 'C1', 'Asha Rao', 'BR1', 'F1', 'Y');
INSERT INTO dpclientmaster (FIRMNUMBER, CLIENTCODE, CLIENTNAME, BRANCHCODE, FAMILYCODE, ACTIVEFLAG) VALUES ('001', 'C2', 'Ravi Das', 'BR2', 'F2', 'Y');
INSERT INTO dpbranchmaster (FIRMNUMBER, BRANCHCODE, BRANCHNAME) VALUES ('001', 'BR1', 'Main branch');
INSERT INTO scripmaster (FIRMCD, ISINNO, SYMBOL, SERIESNAME, ACTIVE_STATUS) VALUES ('001', 'INE001', 'ALPHA', 'EQ', 'A');
INSERT INTO scripmaster (FIRMCD, ISINNO, SYMBOL, SERIESNAME, ACTIVE_STATUS) VALUES ('001', 'INE002', 'BETA', 'EQ', 'A');
INSERT INTO pf_annexure (FIRMNUMBER, CLIENTCODE, SCRIPCODE, HOLDINGDATE, ENTRYTYPE, QUANTITY, RATE) VALUES ('001', 'C1', 'INE001', '01-Apr-2024', 'O', 100, 50);
INSERT INTO pf_trade (FIRMNUMBER, BRANCHCODE, CLIENTCODE, SCRIPCODE, TRADEDATE, SETTLEMENTTYPE, BUYSELL, QUANTITY, RATE) VALUES ('001', 'BR1', 'C1', 'INE001', '10-May-2024', 'N', 'B', 100, 70);
INSERT INTO pf_trade (FIRMNUMBER, BRANCHCODE, CLIENTCODE, SCRIPCODE, TRADEDATE, SETTLEMENTTYPE, BUYSELL, QUANTITY, RATE) VALUES ('001', 'BR1', 'C1', 'INE001', '12-Jun-2024', 'N', 'S', 50, 80);
INSERT INTO pf_trade (FIRMNUMBER, BRANCHCODE, CLIENTCODE, SCRIPCODE, TRADEDATE, SETTLEMENTTYPE, BUYSELL, QUANTITY, RATE, BROKERAGE, STAMPDUTY, EXCHANGECHARGES) VALUES ('001', 'BR2', 'C2', 'INE002', '15-Jul-2024', 'A', 'B', 10, 100, 10, 1, 1);
INSERT INTO pf_trade (FIRMNUMBER, BRANCHCODE, CLIENTCODE, SCRIPCODE, TRADEDATE, SETTLEMENTTYPE, BUYSELL, QUANTITY, RATE) VALUES ('001', 'BR2', 'C2', 'INE001', '10-Mar-2024', 'N', 'B', 4, 30);
INSERT INTO pf_transaction (FIRMNUMBER, CLIENTCODE, SCRIPCODE, TRANDATE, TRANTYPE, TRANCATEGORY, QUANTITY, RATE) VALUES ('001', 'C2', 'INE001', '05-May-2024', 'B', 'P', 20, 60);
INSERT INTO pf_transaction (FIRMNUMBER, CLIENTCODE, SCRIPCODE, TRANDATE, TRANTYPE, TRANCATEGORY, QUANTITY, RATE) VALUES ('001', 'C2', 'INE001', '07-May-2024', 'S', 'C', 5, 65);
INSERT INTO pf_delivery (FIRMNUMBER, BRANCHCODE, CLIENTCODE, SCRIPCODE, DELIVERYDATE, DELIVERYTYPE, INOUT, QUANTITY, RATE) VALUES ('001', 'BR2', 'C2', 'INE001', '08-May-2024', 'N', 'I', 10, 60);
INSERT INTO pf_dpholding (FIRMNUMBER, BRANCHCODE, CLIENTCODE, SCRIPCODE, HOLDINGDATE, HOLDINGTYPE, QUANTITY, RATE) VALUES ('001', 'BR2', 'C2', 'INE001', '01-Apr-2024', 'F', 7, 40);
INSERT INTO pf_rmsholding (FIRMNUMBER, CLIENTCODE, SCRIPCODE, HOLDINGDATE, QUANTITY, RATE) VALUES ('001', 'C2', 'INE001', '01-Apr-2024', 3, 40);
INSERT INTO pf_corpaction (FIRMNUMBER, CLIENTCODE, SCRIPCODE, ACTIONDATE, RECORDDATE, ACTIONTYPE, INOUT, QUANTITY, RATE, RATIO) VALUES ('001', 'C2', 'INE001', '11-Jun-2024', '01-Jun-2024', 'S', 'I', 10, 0, 2);
INSERT INTO pf_annexure (FIRMNUMBER, CLIENTCODE, SCRIPCODE, HOLDINGDATE, ENTRYTYPE, QUANTITY, RATE) VALUES ('001', 'C2', 'INE001', '01-Feb-2025', 'S', 2, 70);
INSERT INTO pf_scriprate (FIRMNUMBER, SCRIPCODE, RATEDATE, CLOSERATE) VALUES ('001', 'INE001', '31-Mar-2025', 90);
INSERT INTO pf_scriprate (FIRMNUMBER, SCRIPCODE, RATEDATE, CLOSERATE) VALUES ('001', 'INE002', '31-Mar-2025', 120);
INSERT INTO pf_scripratehistory (FIRMNUMBER, SCRIPCODE, RATEDATE, CLOSERATE) VALUES ('001', 'INE001', '15-Jan-2025', 75);
INSERT INTO pf_userclient (FIRMNUMBER, USERID, CLIENTCODE, BLOCKFLAG) VALUES ('001', 'ADMIN', 'C1', 'N');
INSERT INTO pf_userclient (FIRMNUMBER, USERID, CLIENTCODE, BLOCKFLAG) VALUES ('001', 'ADMIN', 'C2', 'Y');
INSERT INTO pf_trade (FIRMNUMBER, BRANCHCODE, CLIENTCODE, SCRIPCODE, TRADEDATE, SETTLEMENTTYPE, BUYSELL, QUANTITY, RATE) VALUES ('002', 'BR1', 'C1', 'INE001', '20-Jun-2024', 'N', 'B', 5, 70);
INSERT INTO scripmaster (FIRMCD, ISINNO, SYMBOL, SERIESNAME, ACTIVE_STATUS) VALUES ('002', 'INE001', 'ZETA', 'EQ', 'A');
";

        /// <summary>
        /// Runs the report over a fixed one-year period, with a market date that matches the single
        /// history rate row. tnMode picks the layout, and tnMarkethistory 1 values holdings at that
        /// market date. The client filter, scrip filter and client range are passed through, and
        /// the remaining strings are left empty.
        /// </summary>
        private static DataTable Position(Velmera.branomex toSession, int tnMode, int tnMarkethistory = 0, string tcClientfilter = "", string tcScripfilter = "", string tcStartclient = "", string tcEndclient = "")
        {
            // A failing run leaves gcConn closed (see the last test), so it is reopened before
            // each call.
            if (toSession.gcConn.State != ConnectionState.Open) toSession.gcConn.Open();
            return new globalreports.globaldetails().Portfolioposition(new DateTime(2024, 4, 1), new DateTime(2025, 3, 31), 0, tnMode, "", "", "", tcClientfilter,
                tnMarkethistory, new DateTime(2025, 1, 15), "", toSession, new AldeRia.branomex(), tcScripfilter, tcStartclient, tcEndclient, "", "");
        }

        /// <summary>
        /// Indexing [0] throws IndexOutOfRangeException when no row matches, so a missing row fails
        /// the test instead of yielding null.
        /// </summary>
        private static object Cell(DataTable toTable, string tcClient, string tcScrip, string tcColumn) =>
            toTable.Select("CLIENTCODE = '" + tcClient + "' AND SCRIPCODE = '" + tcScrip + "'")[0][tcColumn];

        [Fact]
        public void Portfolioposition_values_each_clients_holdings_at_current_market_rates()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // C1's figures asserted below work out as follows: HOLDQTY 150 = 100 + 100 - 50;
            // AVGRATE 60 = (100 × 50 + 100 × 70) / 200; MARKETVALUE 13500 = 150 × 90; NOTIONALGAIN
            // 4500 = 150 × (90 - 60); BOOKEDGAIN 1000 = 50 × (80 - 60).
            DataTable loTable = Position(loSession, 0);
            // The count 3 covers C1/INE001, C2/INE001 and C2/INE002.
            Assert.Equal("OK:3", loSession.gcErrormessage);
            // Only BR1 has a dpbranchmaster row, so C2's branch BR2 rows get a null name.
            Assert.Equal(new[] { "Main branch", null, null }, TestSession.Column(loTable, "BRANCHNAME"));
            // C1: 100 opening at 50, 100 bought at 70, 50 sold at 80, valued at 90.
            Assert.Equal(new object[] { 100m, 100m, 50m, 150m, 60m, 13500m, 4500m, 1000m, 100m },
                Array.ConvertAll(new[] { "OPQTY", "BUYQTY", "SELLQTY", "HOLDQTY", "AVGRATE", "MARKETVALUE", "NOTIONALGAIN", "BOOKEDGAIN", "PORTFOLIOPERCENT" },
                    c => (object)Convert.ToDecimal(Cell(loTable, "C1", "INE001", c))));
            // firm 002's later trade and symbol of the same client and scrip are not this firm's
            Assert.Equal("ALPHA", Cell(loTable, "C1", "INE001", "SCRIPNAME"));
            // The last trade date is C1's sale; firm 002's later trade of the same client and
            // scrip does not replace it.
            Assert.Equal(new DateTime(2024, 6, 12), Cell(loTable, "C1", "INE001", "LASTTRADEDATE"));
            // 292 is the number of days from that sale to the period's end date.
            Assert.Equal(292m, Convert.ToDecimal(Cell(loTable, "C1", "INE001", "DAYSHELD")));
            // C2 INE001: opening from a trade before the period, DP and collateral holdings; buys from entries, deliveries and a split; sales.
            Assert.Equal(14m, Convert.ToDecimal(Cell(loTable, "C2", "INE001", "OPQTY")));
            // BUYQTY 50 = 20 bought + 10 delivered in + 20 from the split row. The split row holds
            // 10 at ratio 2, and it has to count as 20 for the total to reach 50.
            Assert.Equal(50m, Convert.ToDecimal(Cell(loTable, "C2", "INE001", "BUYQTY")));
            // SELLQTY 7 = the 5 sold in pf_transaction + 2 from the annexure entry of type 'S'.
            Assert.Equal(7m, Convert.ToDecimal(Cell(loTable, "C2", "INE001", "SELLQTY")));
            // The opening of 14 is 4 from the pre-period trade, 7 from DP and 3 from RMS. The rate
            // is (4 × 30 + 7 × 40 + 3 × 40) / 14 = 520 / 14 = 37.142..., shown to two places.
            Assert.Equal(37.14m, Convert.ToDecimal(Cell(loTable, "C2", "INE001", "OPRATE")));
            // the auction trade carries brokerage, its tax, stamp duty and exchange charges
            Assert.Equal(101.38m, Convert.ToDecimal(Cell(loTable, "C2", "INE002", "BUYRATE")));
        }

        [Fact]
        public void Portfolioposition_scrip_wise_and_scrip_named_layouts()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // Mode 1 sums across clients by scrip. INE001's 207 is C1's 150 plus C2's 14 + 50 - 7
            // = 57, and the CLIENTCODE column is dropped.
            DataTable loScrips = Position(loSession, 1);
            Assert.Equal(new[] { "INE001", "INE002" }, TestSession.Column(loScrips, "SCRIPCODE"));
            Assert.Equal(new[] { "207", "10" }, TestSession.Column(loScrips, "HOLDQTY"));
            Assert.False(loScrips.Columns.Contains("CLIENTCODE"));
            // Mode 3 keeps one row per client and scrip, ordered by client.
            DataTable loClients = Position(loSession, 3);
            Assert.Equal(new[] { "C1", "C2", "C2" }, TestSession.Column(loClients, "CLIENTCODE"));
            // Mode 4 adds a SYMBOL column taken from firm 001's scripmaster rows, so ZETA from
            // firm 002 does not appear.
            DataTable loNamed = Position(loSession, 4);
            Assert.Equal(new[] { "ALPHA", "ALPHA", "BETA" }, TestSession.Column(loNamed, "SYMBOL"));
        }

        [Fact]
        public void Portfolioposition_values_at_the_market_date_when_asked()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // tnMarkethistory 1 switches valuation to the rate on the market date that Position
            // passes.
            DataTable loTable = Position(loSession, 0, 1);
            // 75 is the history rate, not the current 90.
            Assert.Equal(75m, Convert.ToDecimal(Cell(loTable, "C1", "INE001", "MARKETRATE")));
            Assert.Equal(new DateTime(2025, 1, 15), Cell(loTable, "C1", "INE001", "RATEDATE"));
            // INE002 has no history row, and the test expects a null rate rather than a fallback
            // to its current rate of 120.
            Assert.Equal(DBNull.Value, Cell(loTable, "C2", "INE002", "MARKETRATE"));
        }

        [Fact]
        public void Portfolioposition_narrows_by_client_range_scrip_list_branch_login_and_user_rights()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // The scrip filter INE002 with the client range C1 to C2 leaves only C2's INE002
            // holding.
            DataTable loTable = Position(loSession, 0, 0, "", "INE002", "C1", "C2");
            Assert.Equal(new[] { "C2" }, TestSession.Column(loTable, "CLIENTCODE"));
            loSession.gcBranchid = "S0001";
            loSession.gcBranchcode = "BR1";
            // A branch login with gcBranchcode BR1 sees only C1, the client of branch BR1.
            Assert.Equal(new[] { "C1" }, TestSession.Column(Position(loSession, 0), "CLIENTCODE"));
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "BR1", "BR2", "" };
            loSession.gnFamilyfilter = 1;
            // With gnSubho on, both branches are visible, and the family filter F2 then keeps C2's
            // two rows.
            loSession.gaSubbranchcode = new[] { "F2", "" };
            Assert.Equal(new[] { "C2", "C2" }, TestSession.Column(Position(loSession, 0), "CLIENTCODE"));
            // glEnablesecurity brings in pf_userclient: C2's row there has BLOCKFLAG 'Y', and the
            // test expects no rows left.
            loSession.glEnablesecurity = true;
            Assert.Empty(Position(loSession, 0).Rows);
        }

        [Fact]
        public void Portfolioposition_reports_a_failing_statement_and_logs_it()
        {
            Velmera.branomex loSession = TestSession.Open(mcRows);
            // 'K1,V1' is a code,counter pair, so it reaches the statement and produces a condition
            // on a column that does not exist.
            Assert.Null(Position(loSession, 0, 0, "K1,V1"));
            Assert.Matches(@"^Error in the process : ORA-00904.*\nMethod : Portfolioposition Line No : [1-9]\d*$", loSession.gcErrormessage);
            // The logged statement shows the firm condition followed directly by the filter's
            // opening brackets.
            Assert.Contains("'001'  and ((", TestSession.ErrorLog(loSession));
            // The error path closes the connection, and Position reopens it for the next call.
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // a filter that is not code,counter pairs fails before the statement: the line is the method's own
            Assert.Null(Position(loSession, 0, 0, "K1"));
            // No statement runs here, so the line in the message is the one in the last ':line N'
            // of the logged stack trace, which LoggedLine extracts.
            Assert.EndsWith("\nMethod : Portfolioposition Line No : " + TestSession.LoggedLine(loSession), loSession.gcErrormessage);
        }
    }
}
