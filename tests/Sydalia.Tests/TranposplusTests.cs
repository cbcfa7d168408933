/*
 * Drives the public methods of tranpluspos.tranposplus through xUnit tests. Each test hands a seed
 * SQL script to TestSession.Open, calls one method, and checks the returned table or data set, the
 * text in gcErrormessage, the state of gcConn, and any files written. Seed constants and helpers
 * such as Contracts, Clients and ConfirmationSession hold the long argument lists for each area;
 * Xml writes temporary input files and Query reads tables back. When a session is reused, gcConn
 * is opened again before the next call, and several error cases assert that the method left it
 * closed.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Sydalia.Run;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>
    /// Tests are grouped by the method they call, and most groups open with the seed script they
    /// share.
    /// </summary>
    public class TranposplusTests
    {
        /// <summary>
        /// Seed for Contractdetails: one MONTHLYBALANCE row for NIFTY with two matching positionbal
        /// rows (50 and 25), and three orders. Of these, the BANKNIFTY order dated 01-Feb-2024
        /// falls outside the 25-Jan-2024 expiry condition that Contracts passes.
        /// </summary>
        private const string mcContracts = @"
INSERT INTO MONTHLYBALANCE (FIRMNUMBER, PRODUCT, RECORDTYPE, SEGMENT1, SEGMENT2, SEGMENT3, SEGMENT4, SEGMENT5, SEGMENT6, SEGMENT7) VALUES ('001', 'OPT', 'PP', 'NIFTY', '25-Jan-2024', '21000', 'C1', 'C', 'D1', 'X1');
INSERT INTO positionbal (SEGMENT1, SEGMENT2, SEGMENT3, SEGMENT4, SEGMENT5, SEGMENT6, SEGMENT7, QTY_BL) VALUES ('NIFTY', '25-Jan-2024', '21000', 'C1', 'C', 'D1', 'X1', 50);
INSERT INTO positionbal (SEGMENT1, SEGMENT2, SEGMENT3, SEGMENT4, SEGMENT5, SEGMENT6, SEGMENT7, QTY_BL) VALUES ('NIFTY', '25-Jan-2024', '21000', 'C1', 'C', 'D1', 'X1', 25);
INSERT INTO orders (FIRMNUMBER, PRODUCT, FIRSTCONTRACT, EXPIRYDATE, STRIKEPRICE, CLIENT_CODE, CLIENT_NAME, BUYSELL, DEALER, CROSSDEALER, QTY, VENUE, CANCELYN, ENTIT_ID) VALUES ('001', 'OPT', 'BANKNIFTY', '25-Jan-2024', '45000', 'C2', 'Two', 'P', 'D2', 'X2', 10, '001', 0, 5);
INSERT INTO orders (FIRMNUMBER, PRODUCT, FIRSTCONTRACT, EXPIRYDATE, STRIKEPRICE, CLIENT_CODE, CLIENT_NAME, BUYSELL, DEALER, CROSSDEALER, QTY, VENUE, CANCELYN, ENTIT_ID) VALUES ('001', 'OPT', 'BANKNIFTY', '01-Feb-2024', '45000', 'C3', 'Three', 'P', 'D2', 'X2', 10, '001', 0, 5);
INSERT INTO orders (FIRMNUMBER, PRODUCT, FIRSTCONTRACT, EXPIRYDATE, STRIKEPRICE, CLIENT_CODE, CLIENT_NAME, BUYSELL, DEALER, CROSSDEALER, QTY, VENUE, CANCELYN, ENTIT_ID) VALUES ('001', 'OPT', 'FINNIFTY', '25-Jan-2024', '20000', 'C4', 'Four', 'C', 'D3', 'X3', 10, '001', 0, 5);
";

        /// <summary>
        /// Fixes every argument except the mode and the client filter. The expiry condition is
        /// passed as raw SQL text and the product as the quoted literal 'OPT' in both product
        /// slots, matching the product and expiry of the seed rows above.
        /// </summary>
        private static DataTable Contracts(Velmera.branomex toSession, int tnAngle, string tcClientfilter = "") =>
            new tranpluspos.tranposplus().Contractdetails(tnAngle, tcClientfilter, "expirydate = '25-Jan-2024'", toSession, "", "", "", "", "'OPT'", "'OPT'");

        [Fact]
        public void Contractdetails_sums_the_positions_of_each_open_contract()
        {
            Velmera.branomex loSession = TestSession.Open(mcContracts);
            // Mode 1 with no client filter.
            DataTable loTable = Contracts(loSession, 1);
            // Instruments come back in alphabetical order, one row each. BANKNIFTY appears once
            // although two BANKNIFTY orders are seeded, since the 01-Feb-2024 one does not meet
            // the expiry condition.
            Assert.Equal(new[] { "BANKNIFTY", "FINNIFTY", "NIFTY" }, TestSession.Column(loTable, "INSTRUMENT_CODE"));
            // Worked case: NIFTY's 75 is the sum of its two positionbal rows, 50 + 25. BANKNIFTY
            // and FINNIFTY have orders but no positionbal rows, so their quantity is 0.
            Assert.Equal(new[] { "0", "0", "75" }, TestSession.Column(loTable, "QTY"));
            // The expiry comes back as a DateTime rather than as the '25-Jan-2024' text of the
            // seed; row 2 is NIFTY by the ordering checked above.
            Assert.Equal(new DateTime(2024, 1, 25), loTable.Rows[2]["EXPIRY_DATE"]);
            // Opened again before the second call on this session, as in every test here that
            // reuses a session after a method has run.
            loSession.gcConn.Open();
            // With mode 6 and a client filter naming C2, the client of the BANKNIFTY order, the
            // expected result is NIFTY alone.
            Assert.Equal(new[] { "NIFTY" }, TestSession.Column(Contracts(loSession, 6, "and a.client_code = 'C2'"), "INSTRUMENT_CODE"));
        }

        [Fact]
        public void Contractdetails_branch_scope_takes_the_dealer_or_the_cross_dealer()
        {
            Velmera.branomex loSession = TestSession.Open(mcContracts);
            // Branch scope: gcBranchid is set, with gnSubho and gnCrossdealerfilter switched on;
            // the two arrays below give the dealer and cross-dealer lists.
            loSession.gcBranchid = "B1";
            loSession.gnSubho = 1;
            loSession.gnCrossdealerfilter = 1;
            // Like every list seeded in these tests, both arrays end with an empty entry.
            loSession.gaSubbranchho = new[] { "D2", "D3", "" };
            loSession.gaSubbranchcode = new[] { "X2", "" };
            // FINNIFTY, whose dealer D3 is listed but whose cross dealer X3 is not, is expected to
            // drop out. BANKNIFTY with D2 and X2 stays, and so does the NIFTY balance row.
            Assert.Equal(new[] { "BANKNIFTY", "NIFTY" }, TestSession.Column(Contracts(loSession, 1), "INSTRUMENT_CODE"));
            loSession.gcConn.Open();
            // An empty expiry condition makes Contractdetails return null instead of a table and
            // leave the message below.
            Assert.Null(new tranpluspos.tranposplus().Contractdetails(1, "", "", loSession, "", "", "", "", "'OPT'", "'OPT'"));
            Assert.Equal("Please Input Date Expiry", loSession.gcErrormessage);
            // The failing call closes the connection it was handed, so a caller cannot count on it
            // staying open after an error.
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        /// <summary>
        /// Seed for updatelottransaction: market M1 with its unit values and commission 8, and
        /// items I1 and I2 in game G1, each with a Hodetail allowance of 30. It also holds three
        /// Gametran lots: two for firm 001 and one, N3, for firm 002.
        /// </summary>
        private const string mcLots = @"
INSERT INTO Masterhead (marketcode, unit, unitval1, unitval2, comission) VALUES ('M1', 2, 5, 4, 8);
INSERT INTO Baselevelhodetailgocode (itemcode, drgamecode) VALUES ('I1', 'G1');
INSERT INTO Baselevelhodetailgocode (itemcode, drgamecode) VALUES ('I2', 'G1');
INSERT INTO Baselevelhodetail (ItemCode, drgamecode) VALUES ('I1', 'G1');
INSERT INTO Baselevelhodetail (ItemCode, drgamecode) VALUES ('I2', 'G1');
INSERT INTO Hodetail (ItemCode, upallowatho) VALUES ('I1', 30);
INSERT INTO Hodetail (ItemCode, upallowatho) VALUES ('I2', 30);
INSERT INTO Gametran (firmnumber, branchcode, marketcode, drgamecode, gameno, gamenumber, gameqty, itemcode, itemname, size, type, bettype, betamt, insertdate, Batno) VALUES ('001', 'B1', 'M1', 'G1', '1', 'N1', 10, 'I1', 'Lot one', 'S', 'T', 'BOX', 30, '05-Jan-2024', 'BT1');
INSERT INTO Gametran (firmnumber, branchcode, marketcode, drgamecode, gameno, gamenumber, gameqty, itemcode, itemname, size, type, bettype, betamt, insertdate, Batno) VALUES ('001', 'B1', 'M1', 'G1', '2', 'N2', 10, 'I2', 'Lot two', 'S', 'T', 'BOXCC', 30, '05-Jan-2024', 'BT1');
INSERT INTO Gametran (firmnumber, branchcode, marketcode, drgamecode, gameno, gamenumber, gameqty, itemcode, itemname, size, type, bettype, betamt, insertdate, Batno) VALUES ('002', 'B1', 'M1', 'G1', '3', 'N3', 10, 'I2', 'Other firm', 'S', 'T', 'BOX', 30, '05-Jan-2024', 'BT1');
";

        [Fact]
        public void updatelottransaction_keeps_the_firms_lots_whose_value_differs_from_the_allowance()
        {
            // Adds a fourth firm-001 lot, N4 on item I3. I3 has game rows but no Hodetail row.
            Velmera.branomex loSession = TestSession.Open(mcLots + @"
INSERT INTO Baselevelhodetailgocode (itemcode, drgamecode) VALUES ('I3', 'G1');
INSERT INTO Baselevelhodetail (ItemCode, drgamecode) VALUES ('I3', 'G1');
INSERT INTO Gametran (firmnumber, branchcode, marketcode, drgamecode, gameno, gamenumber, gameqty, itemcode, itemname, size, type, bettype, betamt, insertdate, Batno) VALUES ('001', 'B1', 'M1', 'G1', '4', 'N4', 10, 'I3', 'No allowance', 'S', 'T', 'BOX', 30, '05-Jan-2024', 'BT1');");
            DataTable loTable = new tranpluspos.tranposplus().updatelottransaction(1, loSession);
            // N1 and the firm-002 lot N3 are expected to be left out. N2, whose bet type is BOXCC,
            // and N4 remain, in gamenumber order.
            Assert.Equal(new[] { "N2", "N4" }, TestSession.Column(loTable, "GAMENUMBER"));
            // Both rows carry the market's commission of 8 from Masterhead.
            Assert.Equal(new[] { "8", "8" }, TestSession.Column(loTable, "COMISSION"));
            // N4's allowance comes back as 0, not null, although I3 has no Hodetail row at all.
            Assert.Equal(new[] { "30", "0" }, TestSession.Column(loTable, "UPALLOWATHO"));
        }

        [Fact]
        public void updatelottransaction_branch_login_takes_the_branchs_own_allowance_columns()
        {
            // Gives item I2 branch-specific allowance columns: the columns with suffix 01 hold 3
            // and 7, while the plain Hodetailgocode column holds 5.
            Velmera.branomex loSession = TestSession.Open(mcLots + @"
UPDATE Baselevelhodetailgocode SET allowupsetatho = 'F', allowsetatho01 = 3 WHERE itemcode = 'I2';
INSERT INTO Hodetailgocode (itemcode, allowupsetatho, allowupsetatho01) VALUES ('I2', 5, 7);");
            // A branch login whose gcBranchcode "01" matches the suffix of the columns the asserts
            // below expect to be read.
            loSession.gcBranchid = "0101";
            loSession.gcBranchcode = "01";
            DataTable loTable = new tranpluspos.tranposplus().updatelottransaction(1, loSession);
            // Worked case: with branch code 01, UPALLOWSETHO_00 takes allowupsetatho01 (7) from
            // Hodetailgocode rather than allowupsetatho (5). Only one row comes back.
            Assert.Equal(new[] { "7" }, TestSession.Column(loTable, "UPALLOWSETHO_00"));
            // ALLOWSETATHO_00 likewise takes allowsetatho01 (3) from Baselevelhodetailgocode.
            Assert.Equal(new[] { "3" }, TestSession.Column(loTable, "ALLOWSETATHO_00"));
        }

        [Fact]
        public void updatelottransaction_sub_ho_login_of_many_branches_takes_the_users_own_allowances()
        {
            // Seeds a user-level allowance: a Hodetail row for firm 001, user ADMIN and item I2
            // holding 6. It sits next to a base-level allowsetatho of 4 for the same item.
            Velmera.branomex loSession = TestSession.Open(mcLots + @"
UPDATE Baselevelhodetail SET allowupsetatho = 'F', allowsetatho = 4 WHERE ItemCode = 'I2';
INSERT INTO Hodetail (firmnumber, userid, ItemCode, allowupsetatho) VALUES ('001', 'ADMIN', 'I2', 6);");
            loSession.gcBranchid = "0101";
            loSession.gnSubho = 1;
            // Seventy-six null entries give the sub-HO login with many branches that the test name
            // describes.
            loSession.gaSubbranchho = new string[76];
            DataTable loTable = new tranpluspos.tranposplus().updatelottransaction(1, loSession);
            // The user's own Hodetail value, 6, fills UPALLOWSETHO_00, and the base-level
            // allowsetatho, 4, fills ALLOWSETATHO_00.
            Assert.Equal(new[] { "6" }, TestSession.Column(loTable, "UPALLOWSETHO_00"));
            Assert.Equal(new[] { "4" }, TestSession.Column(loTable, "ALLOWSETATHO_00"));
        }

        [Fact]
        public void updatelottransaction_error_names_the_method_and_its_line()
        {
            // A null unit on the market row is the input that drives updatelottransaction into its
            // error path.
            Velmera.branomex loSession = TestSession.Open(mcLots + "UPDATE Masterhead SET unit = NULL;");
            // On error the method returns null and leaves its text in gcErrormessage.
            Assert.Null(new tranpluspos.tranposplus().updatelottransaction(1, loSession));
            // The message starts with "ERROR :". Then, on its own line, it names the method
            // directly followed by "Line:" with no space between them, and ends with a positive
            // line number.
            Assert.Matches(@"^ERROR :.*\r?\nMETHOD: updatelottransactionLine: [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        /// <summary>An XML file with its inline schema: one table of text columns.</summary>
        private static string Xml(string tcColumns, params object[][] taRows)
        {
            // Columns are added by name only, so each is a string column and every value added
            // below is stored as text.
            DataTable loTable = new DataTable("row");
            // One column per space-separated name, in the given order; each row array passed in
            // must list its values in that same order.
            foreach (string lcColumn in tcColumns.Split(' ')) loTable.Columns.Add(lcColumn);
            // A row with more values than there are columns makes Rows.Add throw.
            foreach (object[] laRow in taRows) loTable.Rows.Add(laRow);
            // A fresh GUID in the name keeps tests from sharing a file; the caller deletes the
            // file when done.
            string lcFile = Path.Combine(Path.GetTempPath(), "sydalia-tran1-" + Guid.NewGuid().ToString("N") + ".xml");
            // Writing the schema inline lets the reader rebuild the table, with its column names
            // and types, from the file alone.
            loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }

        [Fact]
        public void savelottransaction_writes_the_changed_quantities_to_the_voucher_and_loyalty_details()
        {
            // Two voucher lines of voucher 1 with quantities 3 and 4, and one loyalty line of
            // voucher 2 with redeem quantity 1.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO timvoucherdet001 (voucherno, voucherdetno, quantity) VALUES (1, 1, 3);
INSERT INTO timvoucherdet001 (voucherno, voucherdetno, quantity) VALUES (1, 2, 4);
INSERT INTO timloyvoucherdet001 (voucherno, voucherdetno, redeemqty) VALUES (2, 1, 1);");
            // One XML row per seeded line, keyed by voucherno and voucherdetno. Voucher 1's lines
            // get sale types M and S; voucher 2's loyalty line gets type P with two packs of value
            // 3 and a gift.
            string lcXml = Xml("voucherno voucherdetno saletype inputsaleqty saleunitvalue vouchorret unitvalue noofpack packval saleqty gift", new object[] { 1, 1, "M", 10, 2, 4, 1, 0, 0, 3, 0 },
                new object[] { 1, 2, "S", 8, 1, 2, 1, 0, 0, 4, 0 },
                new object[] { 2, 1, "P", 6, 1, 1, 1, 2, 3, 1, 1 });
            // The returned table holds one row for each of the three input rows.
            Assert.Equal(3, new tranpluspos.tranposplus().savelottransaction(1, loSession, lcXml).Rows.Count);
            Assert.Equal(new[] { "5", "4" }, TestSession.Column(Query(loSession, "SELECT quantity FROM timvoucherdet001 ORDER BY voucherdetno"), "QUANTITY"));
            // The loyalty line's redeem quantity goes from 1 to 4.
            Assert.Equal(new[] { "4" }, TestSession.Column(Query(loSession, "SELECT redeemqty FROM timloyvoucherdet001"), "REDEEMQTY"));
            // Deleting the file sets up the missing-file case on the same session.
            File.Delete(lcXml);

            Assert.Null(new tranpluspos.tranposplus().savelottransaction(1, loSession, lcXml));
            // A missing file gives null and a message that quotes the full path.
            Assert.Equal("Xml " + lcXml + " File Not Exists! Pls check proper xml file is passed.", loSession.gcErrormessage);
            // Clears the earlier message so the next assert can only match what the following call
            // writes.
            loSession.gcErrormessage = string.Empty;
            // Closes the connection while the file is still missing.
            loSession.gcConn.Close();
            Assert.Null(new tranpluspos.tranposplus().savelottransaction(1, loSession, lcXml));
            // The connection failure is reported instead of the missing file, so
            // savelottransaction checks gcConn before it looks for the XML file.
            Assert.Equal("Oracle connection failed, Please check connection parameters!", loSession.gcErrormessage);
        }

        [Fact]
        public void savelottransaction_keeps_the_quantity_of_a_sale_type_it_does_not_convert()
        {
            Velmera.branomex loSession = TestSession.Open("INSERT INTO timvoucherdet001 (voucherno, voucherdetno, quantity) VALUES (1, 1, 4);");
            // Sale type X with an input quantity of 8, against a stored quantity of 4.
            string lcXml = Xml("voucherno voucherdetno saletype inputsaleqty saleunitvalue vouchorret unitvalue noofpack packval saleqty gift", new object[] { 1, 1, "X", 8, 1, 2, 1, 0, 0, 4, 0 });
            new tranpluspos.tranposplus().savelottransaction(1, loSession, lcXml);
            File.Delete(lcXml);
            // The stored quantity stays at 4, so a sale type outside the converted ones leaves the
            // line as it was.
            Assert.Equal(new[] { "4" }, TestSession.Column(Query(loSession, "SELECT quantity FROM timvoucherdet001"), "QUANTITY"));
        }

        /// <summary>
        /// Runs a query on the session's own connection, so the test sees what the method under
        /// test wrote.
        /// </summary>
        private static DataTable Query(Velmera.branomex toSession, string tcSql)
        {
            // The methods under test may leave gcConn closed, so it is opened first. Fill then
            // returns the connection to the state it found, which leaves it open afterwards.
            if (toSession.gcConn.State != ConnectionState.Open) toSession.gcConn.Open();
            DataTable loTable = new DataTable();
            // Oracle returns unquoted column names in upper case, which is why the asserts read
            // columns such as QUANTITY.
            new Oracle.ManagedDataAccess.Client.OracleDataAdapter(tcSql, toSession.gcConn).Fill(loTable);
            return loTable;
        }

        [Fact]
        public void Updatecommoditydeliverymarking_marks_the_active_work_of_live_heads_with_the_rate()
        {
            // Template for one work head: {0} is the job number suffix and {1} the wrktcancel
            // flag. Each head gets a sheet, an open CR item and one ACTV wrktcomm line at rate 100
            // that is not yet marked.
            const string lcHead = "INSERT INTO wrktsheet (firmcode, wrktlno, instno, sheetno) VALUES ('001', 'W{0}', 'I1', 'S1');"
                + "INSERT INTO wrktitem (firmcode, wrktlno, instno, itemcode, wrktstatus) VALUES ('001', 'W{0}', 'I1', 'CR', 'OPEN');"
                + "INSERT INTO wrkthead (firmcode, wrktlno, wrktdate, wrktcancel, doctorcode, patientcode) VALUES ('001', 'W{0}', SYSDATE - 2, {1}, 'DR1', 'P1');"
                + "INSERT INTO wrktcomm (firmcode, worktype, wrktlno, instno, sheetno, teethcode, teethcount, teethdeliveryrate, wrktdelmarking) VALUES ('001', 'ACTV', 'W{0}', 'I1', 'S1', 'T11', 2, 100, 0);";
            // Head W1 is live (cancel 0) and W2 is cancelled (cancel 1). The dates use SYSDATE, so
            // a head dated two days back stays inside the doctor's thirty-day window on any day
            // the test runs.
            Velmera.branomex loSession = TestSession.Open(string.Format(lcHead, 1, 0) + string.Format(lcHead, 2, 1) + @"
INSERT INTO doctor (firmcode, doctorcode, startdate, enddate) VALUES ('001', 'DR1', SYSDATE - 30, SYSDATE + 30);
INSERT INTO patient (firmcode, patientcode) VALUES ('001', 'P1');
INSERT INTO item (firmcode, itemcode, itemcodetype) VALUES ('001', 'CR', 'CHRG');
INSERT INTO itemextn (firmcode, itemcode, extncode) VALUES ('001', 'CR', 'T11');");
            // One XML row per head, each repeating that head's instrument, sheet, tooth code,
            // count and current rate.
            string lcXml = Xml("jobnumber Instno sheetnumber teethcode teethcount teethdeliveryrate", new object[] { "W1", "I1", "S1", "T11", "2", "100" }, new object[] { "W2", "I1", "S1", "T11", "2", "100" });
            // 150 is passed as the new rate, and the method returns true on success.
            Assert.True(new tranpluspos.tranposplus().Updatecommoditydeliverymarking(loSession, lcXml, 150, "max"));
            // Success is also reported through gcErrormessage, as a count.
            Assert.Equal("Records updated : 2", loSession.gcErrormessage);
            DataTable loWork = Query(loSession, "SELECT wrktdelmarking, teethdeliveryrate FROM wrktcomm ORDER BY wrktlno");
            // Only W1, the uncancelled head, is marked (1); W2 stays at 0.
            Assert.Equal(new[] { "1", "0" }, TestSession.Column(loWork, "WRKTDELMARKING"));
            // W1's rate changes from 100 to the 150 passed in, while W2 keeps 100.
            Assert.Equal(new[] { "150", "100" }, TestSession.Column(loWork, "TEETHDELIVERYRATE"));
            File.Delete(lcXml);
            // A missing XML file gives false rather than an exception, together with the message
            // below.
            Assert.False(new tranpluspos.tranposplus().Updatecommoditydeliverymarking(loSession, lcXml, 150, "max"));
            Assert.Equal("Xml file " + lcXml + " does not exist", loSession.gcErrormessage);
        }

        /// <summary>
        /// Seed for Ps03Filegeneration: four transactions on settlement 1 of NSE CM dated 5 Jan
        /// 2024, of types C, Z, null and D. The D row has status BF, account type 2 and cost centre
        /// B9~X. A depository master row for IN300 completes the seed.
        /// </summary>
        private const string mcPs03 = @"
INSERT INTO ldm_fo_git_transactions (firmnumber, trx_type, exchange_cm_id, market_type, settlement_no, txn_date, confirmed_by, authorised_by, qty, avg_rate, quantity_in_custody_before, quantity_in_custody_after, settlement_rate, status_code, order_value, traded_qty, fill_date, account_type, trx_branch_dp, depository_participant_id, client_account_number, ucc, security_desc, citadel_trade_no, co_id, ccostid) VALUES ('001', 'C', 'NSE', 'CM', 1, '05-Jan-2024', 'ABMM', 'ABMM', 100, 1, 50, 150, 2, 'BG', '90', 40, '2024-01-05', '1', 'BR1', 'IN300', 'CA1', 'U1', 'Sec one', 'T1', 'C01', 'B2~');
INSERT INTO ldm_fo_git_transactions (firmnumber, trx_type, exchange_cm_id, market_type, settlement_no, txn_date, confirmed_by, authorised_by, qty, avg_rate, quantity_in_custody_before, quantity_in_custody_after, settlement_rate, status_code, order_value, traded_qty, fill_date, account_type, ccostid) VALUES ('001', 'Z', 'NSE', 'CM', 1, '05-Jan-2024', 'ABMM', 'ABMM', 100, 1, 50, 150, 2, 'BG', '90', 40, '2024-01-05', '1', 'B2~');
INSERT INTO ldm_fo_git_transactions (firmnumber, trx_type, exchange_cm_id, market_type, settlement_no, txn_date, confirmed_by, authorised_by, qty, avg_rate, quantity_in_custody_before, quantity_in_custody_after, settlement_rate, status_code, order_value, traded_qty, fill_date, account_type, ccostid) VALUES ('001', NULL, 'NSE', 'CM', 1, '05-Jan-2024', 'ABMM', 'ABMM', 100, 1, 50, 150, 2, 'BG', '90', 40, '2024-01-05', '1', 'B2~');
INSERT INTO ldm_fo_git_transactions (firmnumber, trx_type, exchange_cm_id, market_type, settlement_no, txn_date, confirmed_by, authorised_by, qty, avg_rate, quantity_in_custody_before, quantity_in_custody_after, settlement_rate, status_code, order_value, traded_qty, fill_date, account_type, ccostid) VALUES ('001', 'D', 'NSE', 'CM', 1, '05-Jan-2024', 'ABMM', 'ABMM', 100, 1, 50, 150, 2, 'BF', '90', 40, '2024-01-05', '2', 'B9~X');
INSERT INTO ldm_dpca_depo_pca_master (bank_name, dp_id) VALUES ('Bank one', 'IN300');
";

        [Fact]
        public void Ps03Filegeneration_writes_the_confirmed_transactions_out_of_their_limits()
        {
            Velmera.branomex loSession = TestSession.Open(mcPs03);
            // The folder is only named here, not created, so the method must create it.
            string lcFolder = Path.Combine(Path.GetTempPath(), "sydalia-ps03-" + Guid.NewGuid().ToString("N"));
            DataSet loResult = new tranpluspos.tranposplus().Ps03Filegeneration(1, new DateTime(2024, 1, 5), "", "NSE", "CM", 1, lcFolder, loSession);
            // Only types C and D come out; the Z row and the row with a null type do not.
            Assert.Equal(new[] { "C", "D" }, TestSession.Column(loResult.Tables[0], "TRX_TYPE"));
            // Both rows report a quantity of 50.
            Assert.Equal(new[] { "50", "50" }, TestSession.Column(loResult.Tables[0], "QTY"));
            // The second row of table 1 gives the file path, whose name joins the exchange, the
            // market, CI and the settlement number.
            Assert.Equal(Path.Combine(lcFolder, "NSE_CM_CI_1.txt"), loResult.Tables[1].Rows[1]["FILEPATH"]);
            // The CI file has a single line, for the C transaction. It opens with the date as
            // 050124 and CI0, then carries the seeded branch, depository, account, account type,
            // UCC, traded quantity 40, status BG, exchange, description, order value 90, trade
            // number and co_id.
            Assert.Equal(new[] { "050124CI0BR1,IN300,CA1,1,U1,050124,40,BG,25,NSE,75,Sec one,50,0,90,T1,C01" }, File.ReadAllLines(Path.Combine(lcFolder, "NSE_CM_CI_1.txt")));
            // Removes the folder along with the files written into it.
            Directory.Delete(lcFolder, true);
        }

        [Fact]
        public void Ps03Filegeneration_branch_scope_takes_the_cost_centres_of_its_branches_and_the_dealers_list()
        {
            Velmera.branomex loSession = TestSession.Open(mcPs03);
            loSession.gcBranchid = "O1";
            loSession.gnSubho = 1;
            // Sub-branches B1 and B2: the C, Z and null-type rows carry cost centre B2~ and the D
            // row B9~X. Only C is expected, since Z and the null type drop out anyway and D's
            // centre is outside the list.
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            DataSet loResult = new tranpluspos.tranposplus().Ps03Filegeneration(1, new DateTime(2024, 1, 5), "", "NSE", "CM", 1, Path.GetTempPath(), loSession);
            Assert.Equal(new[] { "C" }, TestSession.Column(loResult.Tables[0], "TRX_TYPE"));
            loSession.gcConn.Open();
            loSession.gnDealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "K1", "K2", "" };
            // With gnDealerfilter on, the C row's cbranchcd is set to K2~, which is in the list
            // K1, K2.
            Start.RunScript(loSession.gcConn, "UPDATE ldm_fo_git_transactions SET cbranchcd = 'K2~' WHERE trx_type = 'C';");
            loResult = new tranpluspos.tranposplus().Ps03Filegeneration(1, new DateTime(2024, 1, 5), "", "NSE", "CM", 1, Path.GetTempPath(), loSession);
            Assert.Equal(new[] { "C" }, TestSession.Column(loResult.Tables[0], "TRX_TYPE"));
            loSession.gcConn.Open();
            loSession.gaSubbranchcode = new[] { "K1", "" };
            // With K2 taken off the list, the C row no longer matches, and the call returns null
            // with the message below.
            Assert.Null(new tranpluspos.tranposplus().Ps03Filegeneration(1, new DateTime(2024, 1, 5), "", "NSE", "CM", 1, Path.GetTempPath(), loSession));
            Assert.Equal("No Transactions found!", loSession.gcErrormessage);
        }

        /// <summary>
        /// Seed for focashsettle: two FO trades of client C1 on 5 Jan 2024 in settlement group G1
        /// under trader TR1. T1 is on NIFTY with 2 lots, amount 1000 and broker 10; T2 is on BANK
        /// with -1 lot, brokerage -5, amount 500 and broker 20. Matching family, client, scrip and
        /// trader rows are included.
        /// </summary>
        private const string mcFocash = @"
INSERT INTO SCRIPMASTER (CFIRMCODE, CEXCHCODE, CBOOKTYPE, CSETTTYPE, NSETTPERIOD, CTRNNO, CCONTRACTNO, CCLIENTCODE, CODE, CCODE, CFIRM_ID, CGROUPSETT, CCURTRADERCD, DTRANSACTIONDATE, CCONTRACTSYMBOL, NCONTAMNT, NQTY, MPRICE, NLOTQTY, MFOBROKCHARGEAMT, DBRCR, NCURBROKERCODE) VALUES ('001', 'NSE', 'FO', 'N', 7, 'T1', 'K1', 'C1', 'C1', 'NIFTY', 'F1', 'G1', 'TR1', '05-Jan-2024', 'NIFTY', 1000, 50, 20, 2, 0, 'DR', '10');
INSERT INTO SCRIPMASTER (CFIRMCODE, CEXCHCODE, CBOOKTYPE, CSETTTYPE, NSETTPERIOD, CTRNNO, CCONTRACTNO, CCLIENTCODE, CODE, CCODE, CFIRM_ID, CGROUPSETT, CCURTRADERCD, DTRANSACTIONDATE, CCONTRACTSYMBOL, NCONTAMNT, NQTY, MPRICE, NLOTQTY, MFOBROKCHARGEAMT, DBRCR, NCURBROKERCODE) VALUES ('001', 'NSE', 'FO', 'N', 7, 'T2', 'K1', 'C1', 'C1', 'BANK', 'F1', 'G1', 'TR1', '05-Jan-2024', 'NIFTY', 500, 25, 20, -1, -5, 'CR', '20');
INSERT INTO family (CFIRMCODE, CCODE, CCONFIRM_ID, NCONFIRM, CCLICODE, CFIRSTHOLDERNAME) VALUES ('001', 'C1', 'F1', 1041, 'C1', 'Client one');
INSERT INTO CLIENTS (CCLICODE, CCITY, CCLIENTTYPE1) VALUES ('C1', 'KOC', 'IND');
INSERT INTO SCRIPTBL (CSETTTYPE, CEXCHCODE, CDESCRIPT, CCONTNO, CSERIESTYPE, CTOKENNO, CINSTRUM) VALUES ('N', 'NSE', 'NIFTY-25JAN-FUT', 'NIFTY', 'FUTIDX', '35001', 'FUTIDX');
INSERT INTO TRADERS (CTRADERCODE, CDESCRIPT) VALUES ('TR1', 'Trader one');
";

        [Fact]
        public void focashsettle_writes_one_line_a_lot_traded_and_heads_each_settlement_group_once()
        {
            Velmera.branomex loSession = TestSession.Open(mcFocash);
            string lcFolder = Path.Combine(Path.GetTempPath(), "sydalia-focash-" + Guid.NewGuid().ToString("N"));
            // The 0 before "BSE" asks for a single output file; the next test passes 1.
            DataSet loResult = new tranpluspos.tranposplus().focashsettle(1, "", "", new DateTime(2024, 1, 5), "", "NSE", "FO", 7, lcFolder, loSession, 0, "BSE");
            // The settlement group is shown on the first row only; the second row of the same
            // group G1 carries null.
            Assert.Equal(new[] { "G1", null }, TestSession.Column(loResult.Tables[0], "CGROUPSETT"));
            // Each row carries the trader name from TRADERS.
            Assert.Equal(new[] { "Trader one", "Trader one" }, TestSession.Column(loResult.Tables[0], "CTRADERNAME"));
            // The single file's name ends with the exchange, the book type and the settlement
            // period, 7.
            string[] laLines = File.ReadAllLines(Path.Combine(lcFolder, "SYDALIA_NSE_FO_7.txt"));
            // The first line is pipe-separated and belongs to trade T2. It carries token 35001 and
            // instrument FUTIDX from SCRIPTBL, the date as 05/01/2024, side SAL, brokerage -5,
            // price 20 and amount 500.
            Assert.Equal(new[] { "2024-01-050000001", "F", "35001", "FUTIDX", "NIFTY", "05/01/2024", "SAL", "1", "-5", "20", "500" }, laLines[0].Split('|').Take(11));
            // Of the second line, only fields 6, 7, 8 and 15 are checked: SAL, 2, 2 and client C1.
            Assert.Equal(new[] { "SAL", "2", "2", "C1" }, laLines[1].Split('|').Where((c, i) => i == 6 || i == 7 || i == 8 || i == 15));
            Directory.Delete(lcFolder, true);
        }

        [Fact]
        public void focashsettle_separate_files_by_branch_and_filters_by_client_and_contract()
        {
            Velmera.branomex loSession = TestSession.Open(mcFocash);
            string lcFolder = Path.Combine(Path.GetTempPath(), "sydalia-focash-" + Guid.NewGuid().ToString("N"));
            // With 1, the trades go to one file per NCURBROKERCODE value, and the file names end
            // in _20 and _10, in that order.
            DataSet loResult = new tranpluspos.tranposplus().focashsettle(1, "", "", new DateTime(2024, 1, 5), "", "NSE", "FO", 7, lcFolder, loSession, 1, "BSE");
            Assert.Equal(new[] { "20", "10" }, loResult.Tables[1].Rows.Cast<DataRow>().Select(r => Path.GetFileNameWithoutExtension((string)r["CFILE"]).Split('_').Last()));
            loSession.gcConn.Open();
            // Client and contract filters are quoted SQL literals. With C1 and BANK, only trade T2
            // (amount 500) comes back, here for a date of 9 Jan 2024, four days after the trade.
            loResult = new tranpluspos.tranposplus().focashsettle(1, "'C1'", "'BANK'", new DateTime(2024, 1, 9), "", "NSE", "FO", 7, lcFolder, loSession, 0, "BSE");
            Assert.Equal(new[] { "500" }, TestSession.Column(loResult.Tables[0], "NCONTAMNT"));
            loSession.gcConn.Open();
            // A client with no trades gives null and the message below.
            Assert.Null(new tranpluspos.tranposplus().focashsettle(1, "'C2'", "", new DateTime(2024, 1, 5), "", "NSE", "FO", 7, lcFolder, loSession, 0, "BSE"));
            Assert.Equal("Transaction is not available!", loSession.gcErrormessage);
            Directory.Delete(lcFolder, true);
        }

        /// <summary>
        /// Seed for getClientlisttable: individual, joint and bi-confirmed clients under firm
        /// prefixes AB and CD. Contract rows exist for AB.C1, CD.C2 and AB.C4, and vcontractclient
        /// rows for AB.C1 and AB.C4. CD.C5 has no email, CD.C7 no second pincode, and AB.C8 leaves
        /// most contact fields null.
        /// </summary>
        private const string mcClients = @"
INSERT INTO vconfirmindi (cFirmnumber, cclientname, dTransactiondate, cAddress1, cCity, cPincode, cState, CCountry, cMobileno, cOffphoneno, cbroker, nweight, nrate, cemail, istciangle, nstatus, cvalidbackdate, dinterdate, ctfamily, ccustcode, cStarclientcode, csecpincode) VALUES ('AB.C1', 'Anil', '05-Jan-2024', '1 Road', 'Kochi', '682001', 'KL', 'IN', '9000000000', '0484', 'BK1', 1, 1, 'a@x.in', 1, 1, 'N', '05-Jan-2024', 'FA', '001', 'C1', '682001');
INSERT INTO vconfirmindi (cFirmnumber, cclientname, dTransactiondate, cAddress1, cCity, cPincode, cState, CCountry, cMobileno, cOffphoneno, cbroker, nweight, nrate, cemail, istciangle, nstatus, cvalidbackdate, dinterdate, ctfamily, ccustcode, cStarclientcode, csecpincode) VALUES ('CD.C2', 'Bina', '05-Jan-2024', '1 Road', 'Kochi', '682001', 'KL', 'IN', '9000000000', '0484', 'BK1', 1, 1, 'a@x.in', 2, 1, 'N', '05-Jan-2024', 'FB', '001', 'C2', '682001');
INSERT INTO vconfirmindi (cFirmnumber, cclientname, dTransactiondate, cAddress1, cCity, cPincode, cState, CCountry, cMobileno, cOffphoneno, cbroker, nweight, nrate, cemail, istciangle, nstatus, cvalidbackdate, dinterdate, ctfamily, ccustcode, cStarclientcode, csecpincode) VALUES ('AB.C3', 'Chitra', '05-Jan-2024', '1 Road', 'Kochi', '682001', 'KL', 'IN', '9000000000', '0484', 'BK1', 1, 1, 'a@x.in', 3, 1, 'N', '05-Jan-2024', 'FA', '001', 'C3', '682001');
INSERT INTO vconfirmjoint (cFirmnumber, cclientname, dTransactiondate, cAddress1, cCity, cPincode, cState, CCountry, cMobileno, cOffphoneno, cbroker, nweight, nrate, cemail, istciangle, nstatus, cvalidbackdate, dinterdate, ctfamily, ccustcode, cStarclientcode, csecpincode) VALUES ('AB.C4', 'Deepa', '05-Jan-2024', '1 Road', 'Kochi', '682001', 'KL', 'IN', '9000000000', '0484', 'BK1', 1, 1, 'a@x.in', 11, 1, 'N', '05-Jan-2024', 'FA', '001', 'C4', '682001');
INSERT INTO vconfirmjoint (cFirmnumber, cclientname, dTransactiondate, cAddress1, cCity, cPincode, cState, CCountry, cMobileno, cOffphoneno, cbroker, nweight, nrate, cemail, istciangle, nstatus, cvalidbackdate, dinterdate, ctfamily, ccustcode, cStarclientcode, csecpincode) VALUES ('CD.C5', 'Esha', '05-Jan-2024', '1 Road', 'Kochi', '682001', 'KL', 'IN', '9000000000', '0484', 'BK1', 1, 1, NULL, 12, 1, 'N', '05-Jan-2024', 'FB', '001', 'C5', '682001');
INSERT INTO vbiconfirmedclient (cFirmnumber, cclientname, dTransactiondate, cAddress1, cCity, cPincode, cState, CCountry, cMobileno, cOffphoneno, cbroker, nweight, nrate, cemail, istciangle, nstatus, cvalidbackdate, dinterdate, ctfamily, ccustcode, cStarclientcode, csecpincode) VALUES ('AB.C6', 'Farid', '05-Jan-2024', '1 Road', 'Kochi', '682001', 'KL', 'IN', '9000000000', '0484', 'BK1', 1, 1, 'a@x.in', 1, 1, 'N', '05-Jan-2024', 'FA', '001', 'C6', '682001');
INSERT INTO vbiconfirmedclient (cFirmnumber, cclientname, dTransactiondate, cAddress1, cCity, cPincode, cState, CCountry, cMobileno, cOffphoneno, cbroker, nweight, nrate, cemail, istciangle, nstatus, cvalidbackdate, dinterdate, ctfamily, ccustcode, cStarclientcode, csecpincode) VALUES ('CD.C7', 'Gita', '05-Jan-2024', '1 Road', 'Kochi', '682001', 'KL', 'IN', '9000000000', '0484', 'BK1', 1, 1, 'a@x.in', 11, 1, 'N', '05-Jan-2024', 'FB', '001', 'C7', NULL);
INSERT INTO vbiconfirmedclient (cFirmnumber, cclientname, dTransactiondate, cAddress1, cCity, cPincode, cState, CCountry, cOffphoneno, istciangle, nstatus, cvalidbackdate, ccustcode) VALUES ('AB.C8', 'Hari', '05-Jan-2024', '1 Road', 'Kochi', '682001', 'KL', 'IN', '0484', 3, 1, 'N', '001');
INSERT INTO vcontractindi (cFirmnumber, ccustcode, STATUS, ACCOUNTHOLDERNAME, ADDRESS, CONTACT_PERSON_CENTER, CONTACT_PERSON_AREA, PINCODE, DISTRICT, COUNTRY, BRANCHCODE, cemail, nstatus, dtransactiondate, cAddress1, cCity, cPincode, cState, CCountry, cMobileno, cemail1) VALUES ('AB.C1', '001', 1, 'Anil', 'Road', 'C', 'A', '682001', 'EKM', 'IN', 'AB', 'a@x.in', 1, '05-Jan-2024', 'Road', 'Kochi', '682001', 'KL', 'IN', '9000000000', 'a@y.in');
INSERT INTO vcontractindi (cFirmnumber, ccustcode, STATUS, cemail) VALUES ('CD.C2', '001', 2, 'b@x.in');
INSERT INTO vcontractjoint (cFirmnumber, ccustcode, STATUS, cemail, nstatus, dentrydate) VALUES ('AB.C4', '001', 1, 'd@x.in', 1, '05-Jan-2024');
INSERT INTO vcontractclient (cFirmnumber, ccustcode, cLedgeracc) VALUES ('AB.C1', '001', 'N');
INSERT INTO vcontractclient (cFirmnumber, ccustcode, cLedgeracc) VALUES ('AB.C4', '001', 'N');
";

        /// <summary>
        /// Fixes every argument except the mode and the bounced, failures and merge switches. " and
        /// istciangle &gt; 10 " is raw SQL text passed as a filter, the email column is cemail, and
        /// the date is 5 Jan 2024.
        /// </summary>
        private static DataTable Clients(Velmera.branomex toSession, int tnAngle, int tnBounced = 0, int tnFailures = 0, int tnMerge = 0) =>
            new tranpluspos.tranposplus().getClientlisttable(tnAngle, 0, "", "", "", " and istciangle > 10 ", "", toSession, "", "", "", "", "", tnBounced, tnFailures, "cemail", tnMerge, new DateTime(2024, 1, 5));

        /// <summary>
        /// Each case gives the mode, the bounced, failures and merge switches, and the expected
        /// firm numbers, space-separated in returned order. An empty string means no firm numbers
        /// come back.
        /// </summary>
        [Theory]
        [InlineData(1, 0, 0, 0, "AB.C1 AB.C4 CD.C2 CD.C5")]
        [InlineData(2, 0, 0, 0, "AB.C8")]
        [InlineData(3, 0, 0, 0, "AB.C6")]
        [InlineData(5, 0, 0, 0, "CD.C7")]
        [InlineData(6, 0, 0, 0, "")]
        [InlineData(7, 0, 1, 0, "")]
        [InlineData(1, 1, 0, 0, "AB.C1 AB.C4")]
        [InlineData(1, 1, 0, 1, "AB.C1 AB.C4")]
        [InlineData(1, 0, 1, 0, "CD.C2")]
        public void getClientlisttable_lists_the_confirmed_clients_of_each_mode(int tnAngle, int tnBounced, int tnFailures, int tnMerge, string tcClients)
        {
            Velmera.branomex loSession = TestSession.Open(mcClients);
            // Every case uses branch id HHO.
            loSession.gcBranchid = "HHO";
            Assert.Equal(tcClients, string.Join(" ", TestSession.Column(Clients(loSession, tnAngle, tnBounced, tnFailures, tnMerge), "CFIRMNUMBER")));
        }

        [Fact]
        public void getClientlisttable_mode_7_filters_the_individual_clients_by_the_client_filter()
        {
            // Gives CD.C2 a vcontractclient row too, so that the client filter, not a missing row,
            // is what leaves CD.C2 out.
            Velmera.branomex loSession = TestSession.Open(mcClients + "INSERT INTO vcontractclient (cFirmnumber, ccustcode, cLedgeracc) VALUES ('CD.C2', '001', 'N');");
            loSession.gcBranchid = "HHO";
            // Mode 7 with client filter C1 passed as plain text rather than as a quoted literal.
            DataTable loTable = new tranpluspos.tranposplus().getClientlisttable(7, 0, "", "", "", " and istciangle > 10 ", "", loSession, "", "", "", "", "C1", 0, 0, "cemail", 0, new DateTime(2024, 1, 5));
            Assert.Equal(new[] { "AB.C1" }, TestSession.Column(loTable, "CFIRMNUMBER"));
        }

        [Fact]
        public void getClientlisttable_branch_scope_takes_the_sub_branches_and_their_families()
        {
            Velmera.branomex loSession = TestSession.Open(mcClients);
            loSession.gcBranchid = "H1";
            loSession.gnSubho = 1;
            // Sub-branch scope over prefixes AB and CD returns the same four clients as mode 1
            // does for HHO.
            loSession.gaSubbranchho = new[] { "AB", "CD", "" };
            Assert.Equal(new[] { "AB.C1", "AB.C4", "CD.C2", "CD.C5" }, TestSession.Column(Clients(loSession, 1), "CFIRMNUMBER"));
            loSession.gcConn.Open();
            // Mode 4 gives the same four.
            Assert.Equal(new[] { "AB.C1", "AB.C4", "CD.C2", "CD.C5" }, TestSession.Column(Clients(loSession, 4), "CFIRMNUMBER"));
            loSession.gcConn.Open();
            loSession.gnFamilyfilter = 1;
            // With gnFamilyfilter on, gaSubbranchcode lists families. FA and FC keep the FA
            // clients AB.C1 and AB.C4, and no client belongs to FC.
            loSession.gaSubbranchcode = new[] { "FA", "FC", "" };
            Assert.Equal(new[] { "AB.C1", "AB.C4" }, TestSession.Column(Clients(loSession, 1), "CFIRMNUMBER"));
            // Links AB.C4 and CD.C5 to user 001.ADMIN in muserdealers.
            Start.RunScript(loSession.gcConn, "INSERT INTO muserdealers (cFirmnumber, cUserid) VALUES ('AB.C4', '001.ADMIN'); INSERT INTO muserdealers (cFirmnumber, cUserid) VALUES ('CD.C5', '001.ADMIN');");
            loSession.gnFamilyfilter = 0;
            // Eighty AB entries plus the closing empty one. Now the result is the two firms linked
            // in muserdealers, including CD.C5, whose prefix is not in the list at all.
            loSession.gaSubbranchho = Enumerable.Repeat("AB", 80).Append("").ToArray();
            Assert.Equal(new[] { "AB.C4", "CD.C5" }, TestSession.Column(Clients(loSession, 1), "CFIRMNUMBER"));
            loSession.gcConn.Open();
            // A call with an empty filter and today's date returns null with a message asking for
            // a branch.
            Assert.Null(new tranpluspos.tranposplus().getClientlisttable(1, 0, "", "", "", "", "", loSession, "", "", "", "", "", 0, 0, "cemail", 0, DateTime.Today));
            Assert.Equal("Please try after selecting a branch.", loSession.gcErrormessage);
        }

        /// <summary>
        /// Seed for Confdigitalclientfilter: relations for C1 and C3 in asset class 1 (settlements
        /// 101 and 102) and for C2 in class 2 (settlement 201). It also holds contract print rows
        /// for C1 and C3 in session 7, email details, client names, and one stored confirmation for
        /// C1 with nmaxid 10.
        /// </summary>
        private const string mcConfirmations = @"
INSERT INTO str_client_rela (cfirmid, casset_class, cclientcode, creltype, cbranchcode, cdealerid, crefcode, cbounce_remarks, ndefault, ndefaultrelationship, ifrom, ito, ncsetno) VALUES ('001', '1', 'C1', '00', 'B1', 'D1', 'R1', 'OK', 1, 1, '01-Apr-2023', '31-Mar-2025', 101);
INSERT INTO str_client_rela (cfirmid, casset_class, cclientcode, creltype, cbranchcode, cdealerid, crefcode, cbounce_remarks, ndefault, ndefaultrelationship, ifrom, ito, ncsetno) VALUES ('001', '1', 'C3', '00', 'B1', 'D1', 'R1', 'OK', 1, 1, '01-Apr-2023', '31-Mar-2025', 102);
INSERT INTO str_client_rela (cfirmid, casset_class, cclientcode, creltype, cbranchcode, cdealerid, crefcode, ifrom, ito, dfromdate, dtodate, NSTARTCONTRACT_NOS, NENDCONTRACT_NOS, nsrno, ncsetno) VALUES ('001', '2', 'C2', '01', 'B2', 'D2', 'R2', '01-Apr-2023', '31-Mar-2025', '01-Jan-2024', '31-Dec-2024', 'F100', 'F200', 1, 201);
INSERT INTO LD_FIN_CONTRACTPRINT_DET_FIRM (cfirmid, cclientcode, DEXCHANGE_DATE, nref_sessionid, cbroktype, cno_prefix, cdate_prefix, nstart, cds_prefix, cdate_suffix, nend) VALUES ('001', 'C1', '05-Jan-2024', 7, 'E', 'CN', '24', 5, '-', 'X', 9);
INSERT INTO LD_FIN_CONTRACTPRINT_DET_FIRM (cfirmid, cclientcode, DEXCHANGE_DATE, nref_sessionid, cbroktype, cno_prefix, cdate_prefix, nstart, cds_prefix, cdate_suffix, nend) VALUES ('001', 'C3', '05-Jan-2024', 7, 'E', 'CN', '24', 6, '-', 'X', 8);
INSERT INTO client_brok_details (cclientcode, casset_class, nstatus, cconfemailaddr1) VALUES ('C1', '2', 1, 'c1@x.in');
INSERT INTO client_brok_details (cclientcode, casset_class, nstatus, cconfemailaddr1) VALUES ('C3', '2', 1, 'c3@x.in');
INSERT INTO client_brok_details (cclientcode, casset_class, nstatus, cconfemailaddr2) VALUES ('C2', '2', 1, 'c2@x.in');
INSERT INTO client_brok_det (cclientcode, casset_class, cbrok_type, CBROKERCODE) VALUES ('C1', '1', 'E', 'BR9');
INSERT INTO client_master (cclientcode, cclientname, ifileflg) VALUES ('C1', 'Client one', 1);
INSERT INTO client_master (cclientcode, cclientname, ifileflg) VALUES ('C2', 'Client two', 0);
INSERT INTO LD_FINAPP_CLIENT_CONTRACT_CONFIRM (cfirmid, cclientcode, cbranchcode, casset_class, ccontract_prefix_suffix, transtart_date, nautono, nmaxid) VALUES ('001', 'C1', 'B1', '2', 'CT', '05-Jan-2024', 1, 10);
INSERT INTO ld_finapp_client_confemail_log (cfirmid, cclientcode, cbranchcode, ccontract_type, ifolderupd, nmaxid) VALUES ('001', 'C1', 'B1', 'CT', 0, 10);
";

        /// <summary>
        /// Builds the session shared by the confirmation tests. Its segment, branch segment 2,
        /// brokerage type E, session 7 and default settlements 101 and 201 match the seed rows
        /// above.
        /// </summary>
        private static Velmera.branomex ConfirmationSession()
        {
            Velmera.branomex loSession = TestSession.Open(mcConfirmations);
            loSession.gnSegment = 1;
            loSession.gcBranchsegment = "2";
            loSession.gnBranchsegment = 2;
            loSession.gcBranchbrok_type = "E";
            loSession.gcSessionno = "7";
            loSession.gcDefaultSettlementno = "101";
            loSession.gcDefaultFOSettlementno = "201";
            return loSession;
        }

        [Fact]
        public void Confdigitalclientfilter_lists_the_confirmations_and_the_clients_of_the_settlements()
        {
            Velmera.branomex loSession = ConfirmationSession();
            DataTable loTable = new tranpluspos.tranposplus().Confdigitalclientfilter(new DateTime(2024, 1, 5), loSession, 1, 0, "", "", "", "", 0, 0, null, "", "", 0, 0, 0, 1, 0, 0, "", 0);
            // Three rows: the stored confirmation for C1, then C1 from settlement 101 and C2 from
            // settlement 201. C3, whose relation is on settlement 102, is absent.
            Assert.Equal(new[] { "C1", "C1", "C2" }, TestSession.Column(loTable, "CCLIENTCODE"));
            // The stored confirmation keeps its nmaxid of 10, while the settlement rows carry 0.
            Assert.Equal(new[] { "10", "0", "0" }, TestSession.Column(loTable, "NMAXID"));
            // Settlement rows are typed PRIMARY and carry the client_master name; the stored
            // confirmation row has neither.
            Assert.Equal(new[] { null, "PRIMARY", "PRIMARY" }, TestSession.Column(loTable, "CTRANSTYPE"));
            Assert.Equal(new[] { null, "Client one", "Client two" }, TestSession.Column(loTable, "CCLIENTNAME"));
            // CFILEEXISTS is N for C1's settlement row.
            Assert.Equal("N", loTable.Rows[1]["CFILEEXISTS"]);
        }

        [Fact]
        public void Confdigitalclientfilter_failures_run_names_the_signed_contract_of_a_client_without_a_print_row()
        {
            Velmera.branomex loSession = ConfirmationSession();
            // Gives C1 a str_client row and a class-1 email, and removes C1's contract print row.
            Start.RunScript(loSession.gcConn, @"
INSERT INTO str_client (cclientcode, cfirmid, casset_class, crefcode) VALUES ('C1', '001', '1', 'R1');
INSERT INTO client_brok_details (cclientcode, casset_class, nstatus, cconfemailaddr1) VALUES ('C1', '1', 1, 'c1@x.in');
DELETE FROM LD_FIN_CONTRACTPRINT_DET_FIRM WHERE cclientcode = 'C1';");
            loSession.gcFinancialyear = "2023-2024";
            // Provider SIGNZY with the failures switch on: C1 still appears twice and C2 once,
            // even with C1's print row gone.
            DataTable loTable = new tranpluspos.tranposplus().Confdigitalclientfilter(new DateTime(2024, 1, 5), loSession, 1, 0, "", "", "SIGNZY", "", 0, 1, null, "", "", 0, 0, 0, 1, 0, 0, "", 0);
            Assert.Equal(new[] { "C1", "C1", "C2" }, TestSession.Column(loTable, "CCLIENTCODE"));
        }

        [Theory]
        [InlineData(2, 0, 0, 0, "DOCUSIGN", "C1 C1 C2 C3")]
        [InlineData(1, 1, 0, 0, "", "C1 C1 C2 C3")]
        [InlineData(1, 0, 1, 0, "", "C1 C2 C3")]
        [InlineData(1, 0, 0, 2, "", "C1 C1")]
        [InlineData(1, 0, 0, 1, "", "C1 C2")]
        public void Confdigitalclientfilter_modes_merge_bounced_and_confirmation_sources(int tnAngle, int tnMerge, int tnBounced, int tnIgnore, string tcProvider, string tcClients)
        {
            Velmera.branomex loSession = ConfirmationSession();
            // Adds str_client rows for C1 and C3 and email and brokerage details for C1, C2 and
            // C3. It also moves C3 onto settlement 101 and gives C3's print row the prefix CT and
            // a bounce remark.
            Start.RunScript(loSession.gcConn, @"
INSERT INTO str_client (cclientcode, cfirmid, casset_class, crefcode) VALUES ('C1', '001', '1', 'R1');
INSERT INTO str_client_confemail (cclientcode, casset_class, nstatus, cemailaddr1) VALUES ('C1', '2', 1, 'c1@x.in');
INSERT INTO client_brok_details (cclientcode, casset_class, nstatus, cinstitutional, cnonstandard) VALUES ('C2', '2', 1, 2, 1);
INSERT INTO str_client_brok (cclientcode, casset_class, cbrok_type, cbillroundingmethod) VALUES ('C2', '2', 'E', 'N');
INSERT INTO client_brok_details (cclientcode, casset_class, nstatus, cconfemailaddr1) VALUES ('C1', '1', 1, 'c1@x.in');
INSERT INTO client_brok_details (cclientcode, casset_class, nstatus, cconfemailaddr1) VALUES ('C3', '1', 1, 'c3@x.in');
INSERT INTO str_client (cclientcode, cfirmid, casset_class, crefcode) VALUES ('C3', '001', '1', 'R1');
UPDATE str_client_rela SET ncsetno = 101 WHERE cclientcode = 'C3';
UPDATE LD_FIN_CONTRACTPRINT_DET_FIRM SET ccontract_prefix_suffix = 'CT', CBOUNCE_REMARKS = 'Cheque bounced' WHERE cclientcode = 'C3';");
            // Each case varies only the mode, provider, bounced, ignore and merge arguments; the
            // rest match the other confirmation calls.
            DataTable loTable = new tranpluspos.tranposplus().Confdigitalclientfilter(new DateTime(2024, 1, 5), loSession, tnAngle, 0, "", "", tcProvider, "", tnBounced, 0, null, "", "", tnIgnore, 0, tnMerge, 1, 0, 0, "", 0);
            Assert.Equal(tcClients, string.Join(" ", TestSession.Column(loTable, "CCLIENTCODE")));
        }

        [Fact]
        public void Confdigitalclientfilter_branch_login_takes_its_branch_its_families_and_the_merged_clients_filter()
        {
            Velmera.branomex loSession = ConfirmationSession();
            loSession.gnBranchlevel = 2;
            loSession.gcBranchid = "2B1";
            loSession.gcBranchcode = "B1";
            // A level-2 branch login for B1 sees only C1's two rows; C2's relation is on branch
            // B2.
            Assert.Equal(new[] { "C1", "C1" }, TestSession.Column(new tranpluspos.tranposplus().Confdigitalclientfilter(new DateTime(2024, 1, 5), loSession, 1, 0, "", "", "", "", 0, 0, null, "", "", 0, 0, 0, 1, 0, 0, "", 0), "CCLIENTCODE"));
            loSession.gcConn.Open();
            loSession.gnSubho = 1;
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchho = new[] { "B1", "B2", "" };
            loSession.gaSubbranchcode = new[] { "R2", "" };
            // Sub-branches B1 and B2 with the family filter on and R2, C2's reference code, in
            // gaSubbranchcode: the result is C1 once and C2.
            Assert.Equal(new[] { "C1", "C2" }, TestSession.Column(new tranpluspos.tranposplus().Confdigitalclientfilter(new DateTime(2024, 1, 5), loSession, 1, 0, "", "", "", "", 0, 0, null, "", "", 0, 0, 0, 1, 0, 0, "", 0), "CCLIENTCODE"));
            loSession.gcConn.Open();
            loSession.gcBranchid = "HO";
            Start.RunScript(loSession.gcConn, "INSERT INTO str_client (cclientcode, cfirmid, casset_class, crefcode) VALUES ('C1', '001', '1', 'R1');");
            // Branch id HO with merge on and client filter 'C2' returns C1 and C2.
            Assert.Equal(new[] { "C1", "C2" }, TestSession.Column(new tranpluspos.tranposplus().Confdigitalclientfilter(new DateTime(2024, 1, 5), loSession, 1, 0, "'C2'", "", "", "", 0, 0, null, "", "", 0, 0, 1, 1, 0, 0, "", 0), "CCLIENTCODE"));
            loSession.gcConn.Open();
            // A filter literal with an unbalanced quote, 'D'SOUZA', gives null and "No Records
            // found." rather than an exception.
            Assert.Null(new tranpluspos.tranposplus().Confdigitalclientfilter(new DateTime(2024, 1, 5), loSession, 1, 0, "'D'SOUZA'", "", "", "", 0, 0, null, "", "", 0, 0, 1, 1, 0, 0, "", 0));
            Assert.Equal("No Records found.", loSession.gcErrormessage);
        }

        private const string mcStrikes = @"
INSERT INTO SETT_TERMINAL_MST (FIRM_NUMBER, TERMINAL_ID, EXCHANGE_CODE) VALUES ('001', 'T1', 'NSE');
INSERT INTO SETT_TRADE_LOG (TRADE_ZONE, ADJ_MASTER_SLNO, WORK_SERIAL) VALUES ('I', 500, 9);
INSERT INTO SETT_PTY_ADJ_CONTROL (TRADE_ZONE, PREV_WORK_SERIAL) VALUES ('I', 9);
INSERT INTO SETT_PTY_ADJ_WORK (WORK_SERIAL, ADJ_MASTER_SLNO) VALUES (10, 600);
";
        /// <summary>
        /// Eighteen position column names; the position row in the test below lists eighteen values
        /// in the same order.
        /// </summary>
        private const string mcPositioncolumns = "TERMINAL_ID EXCHANGE_CODE PARTY_CODE PARTY_BRANCH DEALTYPE_CODE ORIGINAL_TERMINAL_ID ORIGINAL_PARTY_CODE ORIGINAL_SLNO SCRIP_CODE NET_AMT ROE FE_CURR PURCH_RATE TRADE_CODE REMARK SERIES_TRANS_SLNO ADJ_SERIES_SLNO EXPIRY_DAY";

        [Fact]
        public void Strikemodification_needs_both_files_and_a_havala_rate_for_a_bonus()
        {
            Velmera.branomex loSession = TestSession.Open(mcStrikes);
            // One position row and one strike row are enough, since each call below stops at an
            // input check.
            string lcPositions = Xml(mcPositioncolumns, new object[] { "T1", "BSE", "P1", "B1", "1", "T0", "P0", "3", "S1", "250", "1", "", "100", "TR", "r1", "1", "A1", "25" });
            string lcStrikes = Xml("STOCK STRIKE", new object[] { "100", "95" });
            // A path that is never written, for the missing-positions case.
            string lcMissing = lcStrikes + ".none";
            Assert.Null(new tranpluspos.tranposplus().Strikemodification(loSession, new DateTime(2024, 1, 5), lcMissing, lcStrikes, new AldeRia.branomex(), 0, 5, 0));
            // The message has two spaces after "name" before the path.
            Assert.Equal("Position file name  " + lcMissing + " does not exist. There is nothing to load", loSession.gcErrormessage);
            loSession.gcConn.Open();
            Assert.Null(new tranpluspos.tranposplus().Strikemodification(loSession, new DateTime(2024, 1, 5), lcPositions, "", new AldeRia.branomex(), 0, 5, 0));
            // An empty strike file name gives this message, and the blank name leaves three spaces
            // after "name".
            Assert.Equal("Strike file name   There is nothing to load", loSession.gcErrormessage);
            loSession.gcConn.Open();
            // Only the first numeric argument changes, from 0 to 2. With it, the call fails on the
            // missing havala rate and returns null.
            Assert.Null(new tranpluspos.tranposplus().Strikemodification(loSession, new DateTime(2024, 1, 5), lcPositions, lcStrikes, new AldeRia.branomex(), 2, 5, 0));
            Assert.Equal("Havala rate not supplied for bonus multiplier", loSession.gcErrormessage);
            // As in the other error cases, the connection is closed afterwards.
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            // Removes both temporary XML files.
            File.Delete(lcPositions);
            File.Delete(lcStrikes);
        }
    }
}
