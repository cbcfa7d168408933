/*
 * Exercises two lookups of the Velmera.branomex session. CompanyForExchange_Booktype runs on a
 * database seeded from mcScrips through Open, and the tests check its rows, its derived columns,
 * the status text in gcErrormessage and how it handles a closed connection or a failing query.
 * getdescription is given small in-memory tables built by Table, or SELECT texts when it is
 * invoked through Sydalia.Run.Start. Those tests check which source each code's caption comes from
 * and which fallback texts it returns.
 */
using System;
using System.Data;
using Xunit;
using static Sydalia.Tests.TestSession;

namespace Sydalia.Tests
{
    public class VelmeraLookupsTests
    {
        /// <summary>
        /// Seed rows: firm 001 has INFY on NSE and BSE and TCS on two NSE book types. TCS's TT row
        /// has no STOCKCODE, and only INFY on NSE TT has a trade-for-trade entry. WIPRO belongs to
        /// firm 002 and has no scrip row.
        /// </summary>
        private const string mcScrips = @"
INSERT INTO COMPANYMASTER (FIRMNUMBER, COMPANYCODE, COMPANYNAME, ISINCODE, GROUPCODE, FACEVALUE) VALUES ('001', 'INFY', 'Infosys', 'INE009A01021', 'A', 5);
INSERT INTO COMPANYMASTER (FIRMNUMBER, COMPANYCODE, COMPANYNAME, ISINCODE, GROUPCODE, FACEVALUE) VALUES ('001', 'TCS', 'Tata Consultancy', 'INE467B01029', 'A', 1);
INSERT INTO COMPANYMASTER (FIRMNUMBER, COMPANYCODE, COMPANYNAME, ISINCODE, GROUPCODE, FACEVALUE) VALUES ('002', 'WIPRO', 'Wipro', 'INE075A01022', 'A', 2);
INSERT INTO EXCHSCRIP (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, COMPANYCODE, STOCKCODE, FULLSTOCKCODE, SERIES, MARKETLOT, ACTIVE) VALUES ('001', 'NSE', 'TT', 'INFY', 'INFY', 'INFY-BE', 'BE', 1, 'Y');
INSERT INTO EXCHSCRIP (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, COMPANYCODE, STOCKCODE, FULLSTOCKCODE, SERIES, MARKETLOT, ACTIVE) VALUES ('001', 'NSE', 'TT', 'TCS', NULL, 'TCS-BE', 'BE', 1, 'Y');
INSERT INTO EXCHSCRIP (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, COMPANYCODE, STOCKCODE, FULLSTOCKCODE, SERIES, MARKETLOT, ACTIVE) VALUES ('001', 'NSE', 'RL', 'TCS', 'TCS', 'TCS-EQ', 'EQ', 1, 'Y');
INSERT INTO EXCHSCRIP (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, COMPANYCODE, STOCKCODE, FULLSTOCKCODE, SERIES, MARKETLOT, ACTIVE) VALUES ('001', 'BSE', 'TT', 'INFY', 'INFY', 'INFY-T', 'T', 1, 'Y');
INSERT INTO TRADEFORTRADE (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, COMPANYCODE, FROMDATE) VALUES ('001', 'NSE', 'TT', 'INFY', '01-Jan-2020');
INSERT INTO BOOKTYPEMASTER (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, DESCRIPTION) VALUES ('001', 'NSE', 'TT', 'Trade for trade');
";

        /// <summary>
        /// Fixes the three middle arguments to "", 0 and 0. tcMain is SQL text appended to the
        /// generated query, as the ORDER BY and AND clauses in the tests show.
        /// </summary>
        private static DataTable Companies(Velmera.branomex toSession, string tcExchange, string tcBook, int tnFullstkcode, int tnMode, string tcMain = "") =>
            toSession.CompanyForExchange_Booktype(tcExchange, tcBook, tnFullstkcode, "", 0, 0, tcMain, tnMode);

        [Fact]
        public void CompanyForExchange_Booktype_lists_the_scrips_of_an_exchange_and_book_type()
        {
            Velmera.branomex loSession = Open(mcScrips);
            DataTable loTable = Companies(loSession, "NSE", "TT", 0, 1, " ORDER BY E.COMPANYCODE");
            Assert.Equal(new[] { "INFY", "TCS" }, Column(loTable, "COMPANYCODE"));
            // With tnFullstkcode 0 the STOCKCODE column shows STOCKCODE, and TCS, whose STOCKCODE
            // is NULL, gets its FULLSTOCKCODE TCS-BE instead.
            Assert.Equal(new[] { "INFY", "TCS-BE" }, Column(loTable, "STOCKCODE"));
            // T2T is Y only where a TRADEFORTRADE row matches, so INFY gets Y and TCS gets N.
            Assert.Equal(new[] { "Y", "N" }, Column(loTable, "T2T"));
            // The status carries the row count after "OK:".
            Assert.Equal("OK:2", loSession.gcErrormessage);

            // With tnFullstkcode 1 the STOCKCODE column holds the FULLSTOCKCODE values.
            Assert.Equal(new[] { "INFY-BE", "TCS-BE" }, Column(Companies(loSession, "NSE", "TT", 1, 1, " AND E.SERIES = 'BE'"), "STOCKCODE"));
            Assert.False(Companies(loSession, "NSE", "RL", 1, 1).Columns.Contains("T2T"));
            // A blank exchange and book type list each company once, even though INFY and TCS each
            // have two scrip rows.
            Assert.Equal(new[] { "INFY", "TCS" }, Column(Companies(loSession, "", "", 0, 1), "COMPANYCODE"));
            // A book type containing a quote checks that the value still matches when it is passed
            // as "O'T".
            Sydalia.Run.Start.RunScript(loSession.gcConn, "INSERT INTO EXCHSCRIP (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, COMPANYCODE, STOCKCODE, ACTIVE) VALUES ('001', 'NSE', 'O''T', 'INFY', 'INFY', 'Y');");
            Assert.Equal(new[] { "INFY" }, Column(Companies(loSession, "NSE", "O'T", 0, 1), "COMPANYCODE"));
        }

        [Fact]
        public void CompanyForExchange_Booktype_mode_14_adds_the_book_types_description()
        {
            Velmera.branomex loSession = Open(mcScrips + "INSERT INTO COMPANYMASTER (FIRMNUMBER, COMPANYCODE, COMPANYNAME) VALUES ('002', 'INFY', 'Infosys of firm 002');");
            // Firm 002 also has an INFY company row, and the names below show that firm 001's
            // Infosys is the one picked.
            DataTable loTable = Companies(loSession, "NSE", "TT", 0, 14, " ORDER BY E.COMPANYCODE");
            Assert.Equal(new[] { "INFY", "TCS" }, Column(loTable, "COMPANYCODE"));
            Assert.Equal(new[] { "Trade for trade", "Trade for trade" }, Column(loTable, "BOOKTYPEDESCRIPTION"));
            Assert.Equal(new[] { "Infosys", "Tata Consultancy" }, Column(loTable, "COMPANYNAME"));
        }

        [Fact]
        public void CompanyForExchange_Booktype_needs_an_open_connection_and_logs_a_failing_query()
        {
            Velmera.branomex loSession = Open(mcScrips);
            loSession.gcConn.Close();
            // On a closed connection the call returns null instead of a table.
            Assert.Null(Companies(loSession, "NSE", "TT", 0, 1));
            Assert.Equal("ADO.NET connection failed. restart the!....", loSession.gcErrormessage);

            loSession.gcConn.Open();
            // The unknown column makes Oracle reject the query with ORA-00904. The call then
            // returns null, puts the message and line in gcErrormessage, closes the connection and
            // writes to the error log.
            Assert.Null(Companies(loSession, "NSE", "TT", 0, 5, " AND NOSUCHCOLUMN = 1"));
            Assert.Matches(@"^Error in the process : ORA-00904.*\r?\nMethod : CompanyForExchange_Booktype Line No : [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("CompanyForExchange_Booktype", ErrorLog(loSession));
        }

        /// <summary>
        /// Builds a table of strings: the entries before the "|" become columns and the rest fill
        /// rows of that width. Example: ("A", "B", "|", "1", "2", "3", "4") gives columns A and B
        /// with rows (1, 2) and (3, 4).
        /// </summary>
        private static DataTable Table(params string[] taColumnsThenValues)
        {
            DataTable loTable = new DataTable();
            int lnColumns = Array.IndexOf(taColumnsThenValues, "|");
            for (int i = 0; i < lnColumns; i++) loTable.Columns.Add(taColumnsThenValues[i]);
            // Each step takes the next lnColumns values starting at i as one row.
            for (int i = lnColumns + 1; i < taColumnsThenValues.Length; i += lnColumns) loTable.Rows.Add(new ArraySegment<string>(taColumnsThenValues, i, lnColumns).ToArray());
            return loTable;
        }

        [Fact]
        public void getdescription_reads_the_firms_caption_or_the_charge_table_with_default_texts()
        {
            // A bare session that is never opened is used, since the tables are passed in
            // directly.
            Velmera.branomex loSession = new Velmera.branomex();
            DataTable loFirm = Table("STAMPDUTY_CAPTION", "SEBI_CAPTION", "|", "Stamp duty (state)", "");
            DataTable loCharges = Table("SCRIPCODE", "CHARGEDESCRIPTION", "|", "BROKERAG", "Brokerage", "SGST_BRK", "");
            // The trailing space in the code still finds the firm's STAMPDUTY_CAPTION.
            Assert.Equal("Stamp duty (state)", loSession.getdescription("STAMPDUTY ", loFirm, loCharges));
            // An empty caption falls back to a built-in text, as does a code like ROUNDOFAMT that
            // has no column or row.
            Assert.Equal("SEBI Turnover Fee", loSession.getdescription("SEBIFEE", loFirm, loCharges));
            Assert.Equal("Round Off Adjustment", loSession.getdescription("ROUNDOFAMT", loFirm, loCharges));
            // Charge codes are looked up by SCRIPCODE in the charge table.
            Assert.Equal("Brokerage", loSession.getdescription("BROKERAG", loFirm, loCharges));
            Assert.Equal("State GST on Chgs.", loSession.getdescription("SGST_BRK", loFirm, loCharges));
            Assert.Equal("OK:", loSession.gcErrormessage);
            // The lookups leave the firm table's single row in place.
            Assert.Equal(1, loFirm.Rows.Count);
            // Clone copies the columns but no rows, so the code is not found and its default text
            // is returned.
            Assert.Equal("Brokerage on Trades", loSession.getdescription("BROKERAG", loFirm, loCharges.Clone()));
            // An unknown code with no default gives an empty string.
            Assert.Equal("", loSession.getdescription("NOSUCHCD", loFirm, loCharges));
            Assert.Equal("Stamp Duty Chgs", loSession.getdescription("STAMPDUTY", loFirm.Clone(), loCharges));
            // A null firm table makes the call return null and record the method and line in
            // gcErrormessage.
            Assert.Null(loSession.getdescription("BROKERAG", null, loCharges));
            Assert.Matches(@"^Execute Block : .*\r?\nError at: getdescription line- 22$", loSession.gcErrormessage);
        }

        [Fact]
        public void getdescription_runs_from_the_start_with_its_tables_given_as_selects()
        {
            Velmera.branomex loSession = Open("");
            // Through Run.Start.Invoke the method is named by strings, and each table argument is
            // a SELECT whose result becomes the table. The two out values are not used here.
            object loResult = Sydalia.Run.Start.Invoke(loSession, "Velmera.branomex", "getdescription", new[] { "STAMPDUTY",
                "SELECT 'Stamp (state)' AS STAMPDUTY_CAPTION FROM DUAL", "SELECT 'BROKERAG' AS SCRIPCODE FROM DUAL" }, out _, out _);
            Assert.Equal("Stamp (state)", loResult);
        }
    }
}
