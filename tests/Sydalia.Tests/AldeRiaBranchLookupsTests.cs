/*
 * Exercises the branch, department, client-bank, exchange-segment and security lookups of
 * AldeRia.branomex against sessions that TestSession.Open fills from seed SQL. Each test seeds
 * rows, calls one method with a mode number and filter fragments, and checks the returned rows
 * together with the status text the method leaves in gcErrormessage. A session is reused across
 * calls, so tests reopen gcConn before a further call where the previous one closed it. Failure
 * tests drop a table so the query raises ORA-00942, then take the source line from the logged
 * stack trace and expect the error message to end with that same line.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Sydalia.Tests
{
    public class AldeRiaBranchLookupsTests
    {
        /// <summary>
        /// Two memo servers have security rows, but MEMO2's lddefault2 row names database DBX while
        /// its security row names DB2. The single expected row is MEMO1's, and it carries firm
        /// 001's branch codes, not firm 002's X1.
        /// </summary>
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
            // Checks five columns at once: CBRANCH1 and CBRANCH14 come from firm 001's lddefault
            // row, and BRANCH1, CKBRANCH1 and CKBRANCH14 come from MEMO1's lddefault2 row.
            Assert.Equal(new object[] { "B1", "B14", "Main", "Y", "N" }, new[] { "CBRANCH1", "CBRANCH14", "BRANCH1", "CKBRANCH1", "CKBRANCH14" }.Select(c => loRow[c]));
            Assert.Equal("branch", loTable.TableName);
            // The status text ends with the row count, here 1. The next assertion expects the
            // method to have closed the connection itself.
            Assert.Equal("ok. Number of records returned = 1", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        /// <summary>
        /// Firm 1 has department 10, linked to branches 0 and 5, and department 20, linked only to
        /// branch -1. Three state codes are listed for the firm, but mode 5 is expected to return
        /// only two of them.
        /// </summary>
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
            // Mode 1 with empty filters gives one row per department in seed order. BRANCHDESC is
            // ALL and USEFIRMNUMBER is 1, and the status reports RowCount 2.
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
            // The assertion sorts the descriptions, so it does not depend on query order. Branch
            // -1, named Closed and linked to department 20, is not expected.
            DataTable loTable = new AldeRia.branomex().getBranchmaster(2, 0, "", "", "", "", loSession);
            Assert.Equal(new object[] { "Head office", "Pune" }, loTable.Rows.Cast<DataRow>().Select(r => r["BRANCHDESC"]).OrderBy(x => x));
            // The same session is reused, so its connection is opened again before the next call.
            loSession.gcConn.Open();
            // Mode 5 returns the names for codes 23 and 27 but not for code 29, although all three
            // are listed for firm 1.
            loTable = new AldeRia.branomex().getBranchmaster(5, 0, "", "", "", "", loSession);
            Assert.Equal(new object[] { "Madhya Pradesh", "Maharashtra" }, loTable.Rows.Cast<DataRow>().Select(r => r["SGNAME"]).OrderBy(x => x));
            loSession.gcConn.Open();
            // gcBranchid "1B" together with gnSubho 1 makes this a branch login whose sub-branch
            // list names only branch 5. The list ends with an empty entry, as in the other
            // branch-login tests, and mode 2 then returns only Pune.
            loSession.gcBranchid = "1B";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "5", "" };
            Assert.Equal(new object[] { "Pune" }, new AldeRia.branomex().getBranchmaster(2, 0, "", "", "", "", loSession).Rows.Cast<DataRow>().Select(r => r["BRANCHDESC"]));
        }

        [Fact]
        public void getBranchmaster_a_login_over_75_sub_branches_reads_the_users_areas()
        {
            // Adds Mumbai as branch 1 under department 20 and an Lcarea row for user ADMIN on top
            // of the shared branch seed.
            Velmera.branomex loSession = TestSession.Open(mcBranches + @"
INSERT INTO LD_DEPTBRANCH (FIRMNUMBER, DEPTCODE, BRANCHCODE) VALUES (1, 20, 1);
INSERT INTO LD_BRANCH (FIRMNUMBER, BRANCHCODE, BRANCHDESC, BRANCHSHORTNAME) VALUES (1, 1, 'Mumbai', 'MUM');
INSERT INTO Lcarea (USERID) VALUES ('ADMIN');");
            loSession.gcBranchid = "1B";
            loSession.gnSubho = 1;
            // The list holds 80 copies of "5" plus the trailing empty entry. That is more than the
            // 75 in the test name, and the result no longer follows the list: only Mumbai is
            // returned, not Pune.
            loSession.gaSubbranchho = Enumerable.Repeat("5", 80).Concat(new[] { "" }).ToArray();
            Assert.Equal(new object[] { "Mumbai" }, new AldeRia.branomex().getBranchmaster(2, 0, "", "", "", "", loSession).Rows.Cast<DataRow>().Select(r => r["BRANCHDESC"]));
        }

        /// <summary>
        /// Firm 001 has clients C1, C2, C3 and C5, and firm 002 has C4. C1 has two bank rows with
        /// null READSTATUS, C2 has only a row marked R, and C3 has one. Relationship R1 and dealer
        /// D2 have mfsccrules rows, but R7 has none. ldtable holds two rows for C1 that differ in
        /// their first column.
        /// </summary>
        private const string mcClients = @"
INSERT INTO Lddynamicdata (FIRMNUMBER, ID, CNOZ, PAN, NAME1, DYPNAME2, DYPNAME3, DATEOFINCORP, HOOLDCODE, DEALERCODE, LOS, RELATIONSHIP, EMAILZESOFT) VALUES ('001', 1, 'C1', 'PAN1', 'Asha Rao', ' Ravi ', 'Rao', '05-Jan-1980', 'B1', 'D1', 'D2', 'R1', 'asha');
INSERT INTO Lddynamicdata (FIRMNUMBER, ID, CNOZ, NAME1, HOOLDCODE, DEALERCODE, RELATIONSHIP) VALUES ('001', 2, 'C2', 'Bala', 'B2', 'D9', 'R1');
INSERT INTO Lddynamicdata (FIRMNUMBER, ID, CNOZ, NAME1, HOOLDCODE, DEALERCODE, RELATIONSHIP) VALUES ('001', 3, 'C3', 'Chitra', 'B3', 'D1', 'R1');
INSERT INTO Lddynamicdata (FIRMNUMBER, ID, CNOZ, NAME1, HOOLDCODE, DEALERCODE, RELATIONSHIP) VALUES ('001', 5, 'C5', 'No manager', 'B1', 'D1', 'R7');
INSERT INTO Lddynamicdata (FIRMNUMBER, ID, CNOZ, NAME1, HOOLDCODE, DEALERCODE, RELATIONSHIP) VALUES ('002', 4, 'C4', 'Other firm', 'B1', 'D1', 'R1');
INSERT INTO lddynamicbank (CNO, SRNO, READSTATUS, BANKCODE, HOLDINGPAN, BANKNAME, ACCOUNTNO, ACCOUNTTYPE, SOURCE) VALUES ('C1', 1, NULL, NULL, 'PANJ', ' State Bank ', '1234', '1', 'TF');
INSERT INTO lddynamicbank (CNO, SRNO, READSTATUS, BANKCODE, BANKNAME, ACCOUNTNO, ACCOUNTTYPE) VALUES ('C1', 2, NULL, NULL, 'Second bank', '999', '2');
INSERT INTO lddynamicbank (CNO, SRNO, READSTATUS, BANKCODE, BANKNAME, ACCOUNTNO, ACCOUNTTYPE) VALUES ('C2', 1, 'R', NULL, 'Read bank', '555', '2');
INSERT INTO lddynamicbank (CNO, SRNO, READSTATUS, BANKCODE, BANKNAME, ACCOUNTNO, ACCOUNTTYPE) VALUES ('C3', 1, NULL, NULL, 'Third bank', '333', '2');
INSERT INTO mfsccrules VALUES ('R1', 'Relation One', 'IFSC0001', 'BR1');
INSERT INTO mfsccrules VALUES ('D2', 'Curator Two', 'IFSC0002', 'BR2');
INSERT INTO ldtable VALUES (73236, 'C1', 'S1', 50, 'Nominee', 'Receiver');
INSERT INTO ldtable VALUES (1, 'C1', 'S9', 10, 'Other', 'Other');
";

        [Fact]
        public void getClientbankdetails_gives_each_clients_first_unread_bank()
        {
            Velmera.branomex loSession = TestSession.Open(mcClients);
            // The filter fragment excludes C3. C5, whose relationship R7 has no mfsccrules row,
            // and C4 of firm 002 are also not expected, which leaves C1 and C2.
            DataTable loTable = new AldeRia.branomex().getClientbankdetails(1, 0, "", " and a.cnoz <> 'C3'", "", loSession);
            Assert.Equal(new object[] { "Asha Rao", "Bala" }, loTable.Rows.Cast<DataRow>().Select(r => r["NAME"]));
            DataRow loRow = loTable.Rows[0];
            // C1 traced: SRNO 1's bank name is trimmed, and account type 1 is shown as SAVING. Its
            // holding PAN gives MODE J. Holder 2 is ' Ravi ' trimmed and joined to 'Rao'.
            // 05-Jan-1980 becomes 05/01/1980. The IFSC and the "D1 - " dealer text come from R1's
            // rule, and the curator text has an empty code before D2's description. The nominee
            // share of 50 comes from the ldtable row for S1, and EMAILZESOFT1 appends a fixed
            // domain to the stored value.
            Assert.Equal(new object[] { "State Bank", "1234", "SAVING", "J", "Ravi Rao", "05/01/1980", "IFSC0001", "D1 - Relation One", " - Curator Two", 50m, "asha @mail.example" },
                new[] { "BANKNAME", "ACCOUNTNO", "ACCOUNTTYPE", "MODE", "HOLDER2NM", "DOB_INC_DATE", "IFSC", "DEALERNAME", "CURATORDEALNAME", "NOMINEE_PERCENTAGE", "EMAILZESOFT1" }.Select(c => loRow[c]));
            // C2's only bank row is marked R, so its bank columns are DBNull. MODE is S, where C1,
            // with a holding PAN, had J.
            Assert.Equal(DBNull.Value, loTable.Rows[1]["BANKNAME"]);
            Assert.Equal("S", loTable.Rows[1]["MODE"]);
            Assert.Equal("Number of rows found 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getClientbankdetails_scopes_branch_logins_and_reports_missing_input_and_errors()
        {
            Velmera.branomex loSession = TestSession.Open(mcClients);
            loSession.gcBranchid = "1B";
            loSession.gnSubho = 1;
            // The branch login's sub-branch list B2 and B3 matches the HOOLDCODE values of C2 and
            // C3, so only those two clients are returned. C3's unread bank row then appears.
            loSession.gaSubbranchho = new[] { "B2", "B3", "" };
            DataTable loTable = new AldeRia.branomex().getClientbankdetails(1, 0, "", " and a.id > 0", "", loSession);
            Assert.Equal(new object[] { "Bala", "Chitra" }, loTable.Rows.Cast<DataRow>().Select(r => r["NAME"]));
            Assert.Equal("Third bank", loTable.Rows[1]["BANKNAME"]);
            loSession.gcConn.Open();
            // With gnSubho 0, gcBranchcode D9 restricts the result by dealer code, and only C2 has
            // DEALERCODE D9.
            loSession.gnSubho = 0;
            loSession.gcBranchcode = "D9";
            Assert.Equal("Bala", Assert.Single(new AldeRia.branomex().getClientbankdetails(1, 0, "", " and a.id > 0", "", loSession).Rows.Cast<DataRow>())["NAME"]);
            loSession.gcConn.Open();
            // gcBranchid "10" drops the branch scoping, and the same firm-001 clients as before
            // are returned: C1, C2 and C3, without C5.
            loSession.gcBranchid = "10";
            Assert.Equal(3, new AldeRia.branomex().getClientbankdetails(1, 0, "", " and a.id > 0", "", loSession).Rows.Count);

            loSession.gcConn.Open();
            // An empty filter fragment returns null with a configuration message, not an empty
            // table.
            Assert.Null(new AldeRia.branomex().getClientbankdetails(1, 0, "", "", "", loSession));
            Assert.Equal("Client details not configured", loSession.gcErrormessage);
            loSession.gcConn.Open();
            // Mode -1 returns null, and the message keeps its trailing space.
            Assert.Null(new AldeRia.branomex().getClientbankdetails(-1, 0, "", " and a.id < 0", "", loSession));
            Assert.Equal("Invalid range ", loSession.gcErrormessage);

            // Dropping ldtable makes the query fail with ORA-00942. The message starts with the
            // BranoMex prefix and ends with the method name and the line logged for
            // branomex.clientbankdetails.cs. The connection is expected to be closed after the
            // failure.
            FoundationTests.Query(loSession, "DROP TABLE ldtable");
            Assert.Null(new AldeRia.branomex().getClientbankdetails(1, 0, "", " and a.id > 0", "", loSession));
            string lcLine = Regex.Match(TestSession.ErrorLog(loSession), @"branomex\.clientbankdetails\.cs:line (\d+)").Groups[1].Value;
            Assert.StartsWith("BranoMex:ORA-00942", loSession.gcErrormessage);
            Assert.EndsWith("Method name:getClientbankdetails at line no:" + lcLine, loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
        }

        /// <summary>
        /// Segments EQ and FO belong to firm 001 and CM to firm 002. Sector categories S1 and S2
        /// belong to firms 001 and 002, and both security types belong to firm 001. Each row ends
        /// with a flag column that decides which rows the assertions expect.
        /// </summary>
        private const string mcExchange = @"
INSERT INTO hr_segment VALUES ('EQ', '001', 'Equity', 'EQ', '10');
INSERT INTO hr_segment VALUES ('FO', '001', 'Futures', 'FO', '01');
INSERT INTO hr_segment VALUES ('CM', '002', 'Commodity', 'CM', '01');
INSERT INTO hr_seccategory VALUES ('001', 'S1', 'Banks', '1');
INSERT INTO hr_seccategory VALUES ('002', 'S2', 'Metals', '11');
INSERT INTO hr_sectype VALUES ('SH', '001', 'Shares', 'SH', '1');
INSERT INTO hr_sectype VALUES ('BD', '001', 'Bonds', 'BD', '0');
";

        [Fact]
        public void getExchangemaster_lists_the_segments_and_sectors_active_for_their_firms()
        {
            Velmera.branomex loSession = TestSession.Open(mcExchange);
            // Mode 1 returns two tables: segments CM and EQ (FO is not expected), and sectors of
            // both firms formatted as firm/code : description. The status text ends with the colon
            // and no count.
            DataSet loSet = new AldeRia.branomex().getExchangemaster(0, 1, loSession);
            Assert.Equal(2, loSet.Tables.Count);
            Assert.Equal(new object[] { "CM", "EQ" }, loSet.Tables[0].Rows.Cast<DataRow>().Select(r => r["CODE"]));
            Assert.Equal(new object[] { "001/S1 : Banks", "002/S2 : Metals" }, loSet.Tables[1].Rows.Cast<DataRow>().Select(r => r["FFIRMSECTOR"]));
            Assert.Equal("Record(s)returned :", loSession.gcErrormessage);
        }

        [Fact]
        public void getExchangemaster_keeps_to_the_firm_in_modes_2_and_3_and_reports_the_failing_line()
        {
            Velmera.branomex loSession = TestSession.Open(mcExchange);
            // Mode 2 keeps to firm 001, giving segment EQ and sector S1 only.
            DataSet loSet = new AldeRia.branomex().getExchangemaster(0, 2, loSession);
            Assert.Equal(new object[] { "EQ" }, loSet.Tables[0].Rows.Cast<DataRow>().Select(r => r["CODE"]));
            Assert.Equal(new object[] { "S1" }, loSet.Tables[1].Rows.Cast<DataRow>().Select(r => r["FSECOTYPE"]));
            loSession.gcConn.Open();
            // Mode 3 returns six tables, and the fifth holds security types. SH is listed with its
            // description in FFIRMTYPE, and BD is not.
            loSet = new AldeRia.branomex().getExchangemaster(0, 3, loSession);
            Assert.Equal(6, loSet.Tables.Count);
            Assert.Equal(new object[] { "SH" }, loSet.Tables[4].Rows.Cast<DataRow>().Select(r => r["CODE"]));
            Assert.Equal("Shares", loSet.Tables[4].Rows[0]["FFIRMTYPE"]);

            loSession.gcConn.Open();
            // Dropping hr_sectype makes mode 3 fail. TrimEnd is applied before comparing, so
            // trailing whitespace after the logged Ldlibrary.cs line does not matter.
            FoundationTests.Query(loSession, "DROP TABLE hr_sectype");
            Assert.Null(new AldeRia.branomex().getExchangemaster(0, 3, loSession));
            string lcLine = Regex.Match(TestSession.ErrorLog(loSession), @"Ldlibrary\.cs:line (\d+)").Groups[1].Value;
            Assert.NotEmpty(lcLine);
            Assert.Contains("ORA-00942", loSession.gcErrormessage);
            Assert.EndsWith(" at getExchangemaster Line no. " + lcLine, loSession.gcErrormessage.TrimEnd());
        }

        [Fact]
        public void getExchangesecuritycode_names_each_securitys_company_of_the_firm()
        {
            // Firm 001 has securities CO1 and CO2. Only CO1 has a company row under the same firm;
            // CO2's company row belongs to firm 002.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO secumaster VALUES ('001', 'CO1', 'INE001', 'Alpha Ltd', '01-Apr-2024', '15-Apr-2024', 'Y');
INSERT INTO secumaster VALUES ('001', 'CO2', 'INE002', 'Beta Ltd', NULL, NULL, 'N');
INSERT INTO secumaster VALUES ('002', 'CO1', 'INE003', 'Gamma Ltd', NULL, NULL, 'N');
INSERT INTO company VALUES ('001', 'CO1', 'Alpha Holdings');
INSERT INTO company VALUES ('002', 'CO2', 'Beta of firm 2');
");
            // CO2's company name comes back as a single space. FDATE takes the second date column
            // of CO1, which is 15-Apr-2024. The status ends with the count 2.
            DataTable loTable = new AldeRia.branomex().getExchangesecuritycode(1, 0, "", " where a.fcode = '001' order by a.fsecucode", "", "", loSession);
            Assert.Equal(new object[] { "Alpha Holdings", " " }, loTable.Rows.Cast<DataRow>().Select(r => r["FCOMPANYNM"]));
            Assert.Equal(new DateTime(2024, 4, 15), loTable.Rows[0]["FDATE"]);
            Assert.Equal("Record(s)returned :2", loSession.gcErrormessage);

            // Dropping company gives an error message that starts with "Error: " and ends with a
            // newline and the method name plus the line logged for Ldlibrary.cs.
            FoundationTests.Query(loSession, "DROP TABLE company");
            Assert.Null(new AldeRia.branomex().getExchangesecuritycode(1, 0, "", "", "", "", loSession));
            string lcLine = Regex.Match(TestSession.ErrorLog(loSession), @"Ldlibrary\.cs:line (\d+)").Groups[1].Value;
            Assert.StartsWith("Error: ORA-00942", loSession.gcErrormessage);
            Assert.EndsWith(Environment.NewLine + " at getExchangesecuritycode Line no. " + lcLine, loSession.gcErrormessage);
        }
    }
}
