/*
 * Tests the Ldmasters.branomex queries that build exchange file names and list team leaders,
 * derivative position limits, account groups, clip groups, slip books and depositor masters. Each
 * test seeds tables through TestSession.Open, sometimes from the shared scripts mcFiles, mcTeam
 * and mcUnits. It then checks the returned DataTable or string together with the gcErrormessage
 * status text. Calls that close gcConn are followed by gcConn.Open before the next call. The
 * error-path tests pin down each method's own message layout, including the closed-connection
 * messages, and check that the method name reaches the error log.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    public class LdmastersGroupMastersTests
    {
        /// <summary>
        /// Firm 001 has active BK1 files F1 (with a zip path) and F2, the inactive F3, bank files
        /// F5 (with a bank file format) and F6 (without), and F7, which uses a financial-year
        /// token. F4 belongs to firm 002. The bracketed parts of each file name pattern are tokens
        /// the method replaces.
        /// </summary>
        private const string mcFiles = @"
INSERT INTO tbma_filetype VALUES ('BHAV', 'Bhav copy', 'csv', 'R');
INSERT INTO tbma_filetype VALUES ('TRD', 'Trades', 'txt', 'R');
INSERT INTO TBMA_DATA_FILES (FIRM_NUMB, DATA_FILES_CODE, DATA_FILES_TYPE, DATA_FILES_STATUS, EXCH_CODE, BOOKS_TYPE, DATA_FILES_PATH2, DATA_FILES_FILENAMEFORMAT) VALUES ('001', 'F1', 'BHAV', 'A', 'NSE', 'BK1', 'C:\zip', 'cm[dd][mm][yyyy]bhav.csv');
INSERT INTO TBMA_DATA_FILES (FIRM_NUMB, DATA_FILES_CODE, DATA_FILES_TYPE, DATA_FILES_STATUS, EXCH_CODE, BOOKS_TYPE, DATA_FILES_FILENAMEFORMAT) VALUES ('001', 'F2', 'TRD', 'A', 'NSE', 'BK1', 'TRD_[YYYYMMDD]_[3digitSettno]_[lyear].txt');
INSERT INTO TBMA_DATA_FILES (FIRM_NUMB, DATA_FILES_CODE, DATA_FILES_TYPE, DATA_FILES_STATUS, EXCH_CODE, BOOKS_TYPE, DATA_FILES_FILENAMEFORMAT) VALUES ('001', 'F3', 'TRD', 'I', 'NSE', 'BK1', 'old.txt');
INSERT INTO TBMA_DATA_FILES (FIRM_NUMB, DATA_FILES_CODE, DATA_FILES_TYPE, DATA_FILES_STATUS, EXCH_CODE, BOOKS_TYPE, DATA_FILES_FILENAMEFORMAT) VALUES ('002', 'F4', 'TRD', 'A', 'NSE', 'BK1', 'other.txt');
INSERT INTO TBMA_DATA_FILES (FIRM_NUMB, DATA_FILES_CODE, DATA_FILES_TYPE, DATA_FILES_STATUS, EXCH_CODE, BANK_CODE, BANK_FILE_FORMAT, DATA_FILES_FILENAMEFORMAT) VALUES ('001', 'F5', 'PAY', 'A', 'NSE', 'HDFC', 'H2H', 'pay_[dd][mm].txt');
INSERT INTO TBMA_DATA_FILES (FIRM_NUMB, DATA_FILES_CODE, DATA_FILES_TYPE, DATA_FILES_STATUS, EXCH_CODE, BANK_CODE, DATA_FILES_FILENAMEFORMAT) VALUES ('001', 'F6', 'PAY', 'A', 'NSE', 'HDFC', 'noformat.txt');
INSERT INTO TBMA_DATA_FILES (FIRM_NUMB, DATA_FILES_CODE, DATA_FILES_TYPE, DATA_FILES_STATUS, EXCH_CODE, DATA_FILES_FILENAMEFORMAT) VALUES ('001', 'F7', 'FY', 'A', 'NSE', 'fy_[YYYYMMMYY].txt');
";

        /// <summary>
        /// Firm 1 has doctor rows 1 to 4 and firm 2 has row 5. Center C9 has no center row, and row
        /// 4's level of 7 keeps it out of mode 1.
        /// </summary>
        private const string mcTeam = @"
INSERT INTO tbma_segment VALUES ('EQ', 'CM');
INSERT INTO tbma_segment VALUES ('TS', 'TS');
INSERT INTO tbma_exc_centers_mas VALUES ('C1', 'Kerala');
INSERT INTO tbma_exc_headcount_mas VALUES ('C1');
INSERT INTO tbma_doctor VALUES (1, 1, 'EQ', 'C1', 1, 'U1');
INSERT INTO tbma_doctor VALUES (1, 2, 'EQ', 'C9', 33, 'U2');
INSERT INTO tbma_doctor VALUES (1, 3, 'TS', 'C1', 11, 'U3');
INSERT INTO tbma_doctor VALUES (1, 4, 'EQ', 'C1', 7, 'U4');
INSERT INTO tbma_doctor VALUES (2, 5, 'EQ', 'C1', 1, 'U5');
";

        /// <summary>
        /// Unit KOC lists KER as its parent house. Its branch, region and division are the unit
        /// fields expected in the slip book row.
        /// </summary>
        private const string mcUnits = @"
INSERT INTO kesdata.t_professional_firm (FIRM_NO, PF_CODE, PF_NAME, PF_REGION, PF_BRANCH, PF_DIVISION, PF_PARENTHOUSE) VALUES ('001', 'KOC', 'Kochi', 'Central', 'Kochi branch', 'Retail', 'KER');
INSERT INTO kesdata.t_professional_firm (FIRM_NO, PF_CODE, PF_NAME, PF_REGION, PF_BRANCH, PF_DIVISION, PF_PARENTHOUSE) VALUES ('001', 'KER', 'Kerala house', 'Kerala', 'Trivandrum', 'Retail', NULL);
";

        /// <summary>
        /// Fixes the exchange, the trading day and settlement number 2024123, leaving only the file
        /// type and bank code to vary.
        /// </summary>
        private static string Exchfilenames(Velmera.branomex toSession, string tcFiletype, string tcBankcode, out string tcFormat, out DataTable toExport) =>
            new Ldmasters.branomex().getExchfilenames("NSE", new DateTime(2024, 1, 5), tcFiletype, "", tcBankcode, "", toSession, out tcFormat, 2024123, out toExport);

        [Fact]
        public void getExchfilenames_names_the_active_files_of_the_firm()
        {
            Velmera.branomex loSession = TestSession.Open(mcFiles);
            // With book type BK1 and no type filter, F1 and F2 remain, since F3 is inactive and F4
            // belongs to another firm. The return value is the second file's name, while lcFormat
            // holds the first file's raw pattern. In TRD_[YYYYMMDD]_[3digitSettno]_[lyear], the
            // settlement token takes the last three digits of 2024123 (123) and lyear gives the
            // two-digit year 24.
            string lcFile = new Ldmasters.branomex().getExchfilenames("NSE", new DateTime(2024, 1, 5), "", "BK1", "", "", loSession, out string lcFormat, 2024123, out DataTable loExport);
            Assert.Equal("TRD_20240105_123_24.txt", lcFile);
            Assert.Equal("cm[dd][mm][yyyy]bhav.csv", lcFormat);
            Assert.Equal(new[] { "cm05012024bhav.csv", "TRD_20240105_123_24.txt" }, loExport.Rows.Cast<DataRow>().Select(r => (string)r["LINK"]));
            // The zip path is returned with a trailing backslash added.
            Assert.Equal(@"C:\zip\", loExport.Rows[0]["ZIP"]);
            Assert.Equal("Bhav copy", loExport.Rows[0]["FILETYPE_DESC"]);
            Assert.Equal("Total no. of records :2", loSession.gcErrormessage);
        }

        [Fact]
        public void getExchfilenames_bank_files_need_a_format_and_no_file_or_a_bad_format_gives_null()
        {
            Velmera.branomex loSession = TestSession.Open(mcFiles);
            // With a bank code and no type, only F5 comes back, because F6 has no bank file
            // format. [dd][mm] fills in day then month.
            Assert.Equal("pay_0501.txt", Exchfilenames(loSession, "", "HDFC", out string lcFormat, out DataTable loExport));
            Assert.Single(loExport.Rows);

            loSession.gcConn.Open();
            // An unknown type gives a null name and a null export table, and leaves the connection
            // closed.
            Assert.Null(Exchfilenames(loSession, "XX", "", out lcFormat, out loExport));
            Assert.Null(loExport);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);

            loSession.gcConn.Open();
            // With no gcFinancialyear set, the FY token fails. The result is null, with an
            // "Exception :" message that names the method and line and is also logged.
            Assert.Null(Exchfilenames(loSession, "FY", "", out lcFormat, out loExport));
            Assert.Matches(@"^Exception : .*\r?\nClass & Method :getExchfilenamesLine no: [1-9]\d*$", loSession.gcErrormessage);
            Assert.Contains("getExchfilenames", TestSession.ErrorLog(loSession));
            loSession.gcConn.Open();
            // Once the financial year is set, the [YYYYMMMYY] token is replaced with that text
            // exactly as given.
            loSession.gcFinancialyear = "2024-2025";
            Assert.Equal("fy_2024-2025.txt", Exchfilenames(loSession, "FY", "", out lcFormat, out loExport));
        }

        [Fact]
        public void getExchfilenames_fills_date_tokens_anywhere_and_keeps_the_bank_filter_with_a_format()
        {
            Velmera.branomex loSession = TestSession.Open(mcFiles + @"
INSERT INTO TBMA_DATA_FILES (FIRM_NUMB, DATA_FILES_CODE, DATA_FILES_TYPE, DATA_FILES_STATUS, EXCH_CODE, DATA_FILES_FILENAMEFORMAT) VALUES ('001', 'F8', 'TOK', 'A', 'NSE', '[ddMMMyy]_[dd-MMM-yyyy]_[ddmmmyy]_[ddMMM(lastyear)yy]_[ddMMM(nextyear)yyyy].txt');
");
            // Each bracketed token is filled with the trading day in its own layout, wherever it
            // sits in the name. Lowercase mmm gives the same month text as MMM, and lastyear and
            // nextyear shift the year by one.
            Assert.Equal("05Jan24_05-Jan-2024_05Jan24_05Jan23_05Jan2025.txt", Exchfilenames(loSession, "TOK", "", out string lcFormat, out DataTable loExport));
            loSession.gcConn.Open();
            // The last two string arguments are a bank code and a bank file format. Giving format
            // H2H still filters by bank and returns only F5.
            Assert.Equal("pay_0501.txt", new Ldmasters.branomex().getExchfilenames("NSE", new DateTime(2024, 1, 5), "", "", "HDFC", "H2H", loSession, out lcFormat, 2024123, out loExport));
            Assert.Single(loExport.Rows);
        }

        [Fact]
        public void getTeamleadermaster_lists_the_firms_team_leaders_with_their_level()
        {
            Velmera.branomex loSession = TestSession.Open(mcTeam);
            // Mode 1 returns id, segment, center name, region, level and role. Row 2's unmatched
            // center C9 leaves an empty name, which shows as two spaces. Row 4 (level 7) and firm
            // 2's row 5 are excluded.
            DataTable loTable = new Ldmasters.branomex().getTeamleadermaster(1, 0, "", "", "", loSession);
            Assert.Equal(new[] { "1 EQ Kerala NORTH 4UP ENGINEER", "2 EQ  SOUTH 33 AM/TMMH/TEAM-LEAD", "3 TS Kerala SOUTH 4UP ENGINEER" },
                loTable.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
            Assert.Equal("Total no. of records :3", loSession.gcErrormessage);
        }

        [Fact]
        public void getTeamleadermaster_other_modes_name_the_doctors_segment()
        {
            Velmera.branomex loSession = TestSession.Open(mcTeam);
            Ldmasters.branomex loMasters = new Ldmasters.branomex();
            // Mode 2 returns only id, segment and user, and yields rows 1 and 3. Mode 3 returns
            // all four firm 1 rows. Mode 4 returns the EQ rows of both firms.
            Assert.Equal(new[] { "1 EQ U1", "3 TS U3" }, loMasters.getTeamleadermaster(2, 0, "", "", "", loSession).Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
            Assert.Equal(4, loMasters.getTeamleadermaster(3, 0, "", "", "", loSession).Rows.Count);
            Assert.Equal(new[] { "1 EQ U1", "2 EQ U2", "4 EQ U4", "5 EQ U5" }, loMasters.getTeamleadermaster(4, 0, "", "", "", loSession).Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
        }

        [Fact]
        public void getTeamleadermaster_an_unknown_mode_runs_no_sql_and_ends_in_the_error_path()
        {
            Velmera.branomex loSession = TestSession.Open(mcTeam);
            // Mode 9 matches no branch, so no SQL runs and the call falls into the exception path.
            // That path returns null, closes the connection and writes a log entry with the method
            // name between bars.
            Assert.Null(new Ldmasters.branomex().getTeamleadermaster(9, 0, "", "", "", loSession));
            Assert.Matches(@"^Exception : .+\nClass & Method :getTeamleadermasterLine no: [1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("| getTeamleadermaster |", TestSession.ErrorLog(loSession));
        }

        [Fact]
        public void getderivunderlyingposlimit_sums_the_limits_of_option_profiles_live_on_the_expiry()
        {
            // NSE's option profile is active all quarter, BSE's ends on the day passed below, and
            // MCX's profile is a future. Firm 1's two P1 limit rows are summed column by column,
            // and firm 2's row is left out.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO tbma_exg_curr_profile_mas VALUES (1, 'NSE', 'DER', 'OPT', 'A', '01-Jan-2024', '31-Mar-2024', 'P1');
INSERT INTO tbma_exg_curr_profile_mas VALUES (1, 'BSE', 'DER', 'OPT', 'A', '01-Jan-2024', '25-Jan-2024', 'P1');
INSERT INTO tbma_exg_curr_profile_mas VALUES (1, 'MCX', 'DER', 'FUT', 'A', '01-Jan-2024', '31-Mar-2024', 'P1');
INSERT INTO tbma_prcl_limit VALUES (1, 'P1', '100', '200', '300', '10', '20', '30', '40.5');
INSERT INTO tbma_prcl_limit VALUES (1, 'P1', '1', '2', '3', '4', '5', '6', '7');
INSERT INTO tbma_prcl_limit VALUES (2, 'P1', '9', '9', '9', '9', '9', '9', '9');
");
            Ldmasters.branomex loMasters = new Ldmasters.branomex();
            DataTable loTable = loMasters.getderivunderlyingposlimit(loSession, "", new DateTime(2024, 1, 25));
            Assert.Equal(new[] { "BSE", "NSE" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["EXCH_CODE"]).OrderBy(x => x));
            // The sums work out as 100+1=101, 200+2=202, 300+3=303, 10+4=14, 20+5=25, 30+6=36 and
            // 40.5+7=47.5. The limit text is read back as decimals, followed by the exchange code.
            Assert.Equal(new object[] { 101m, 202m, 303m, 14m, 25m, 36m, 47.5m, "NSE" }, loTable.Select("EXCH_CODE = 'NSE'")[0].ItemArray);
            Assert.Equal("Total no. of records :2", loSession.gcErrormessage);
            loSession.gcConn.Open();
            // The exchange list may contain spaces around its commas. MCX is still excluded
            // because its profile is not an option.
            Assert.Equal("NSE", loMasters.getderivunderlyingposlimit(loSession, "NSE , MCX", new DateTime(2024, 1, 25)).Rows.Cast<DataRow>().Single()["EXCH_CODE"]);
            loSession.gcConn.Open();
            // One day later the BSE profile has ended, so only NSE remains. This shows the end day
            // itself counts as live.
            Assert.Equal("NSE", loMasters.getderivunderlyingposlimit(loSession, "BSE,NSE", new DateTime(2024, 1, 26)).Rows.Cast<DataRow>().Single()["EXCH_CODE"]);
        }

        [Fact]
        public void getAccountgroupmaster_lists_the_firms_groups_that_have_a_control_header()
        {
            // G1 appears with headers in both B1 and B2 but is expected once. G2's ledger row (B1)
            // and header (B2) are in different branches, so it is dropped. G4 belongs to firm 002.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO kesdata.t_gl_file VALUES ('001', 'B1', 'G1', 'Sundry debtors');
INSERT INTO kesdata.t_gl_file VALUES ('001', 'B2', 'G1', 'Sundry debtors');
INSERT INTO kesdata.t_gl_file VALUES ('001', 'B1', 'G2', 'Unused');
INSERT INTO kesdata.t_gl_file VALUES ('002', 'B1', 'G4', 'Other firm');
INSERT INTO kesdata.t_cntrl_hdr VALUES ('001', 'B1', 'G1');
INSERT INTO kesdata.t_cntrl_hdr VALUES ('001', 'B2', 'G1');
INSERT INTO kesdata.t_cntrl_hdr VALUES ('001', 'B2', 'G2');
INSERT INTO kesdata.t_cntrl_hdr VALUES ('002', 'B1', 'G4');
");
            DataTable loTable = new Ldmasters.branomex().getAccountgroupmaster(1, 0, "", "", "", "", loSession);
            Assert.Equal("Sundry debtors G1", string.Join(" ", loTable.Rows.Cast<DataRow>().Single().ItemArray));
            Assert.Equal("Number of Rows Selected 1", loSession.gcErrormessage);
        }

        [Fact]
        public void getCtclipgroup_lists_groups_within_the_branch_scope()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO ldmasters.tblctclipmaster (FIRMNUMBER, BRANCHID, ACCTCLIPGROUP) VALUES ('001', 'B1', 'A1');
INSERT INTO ldmasters.tblctclipmaster (FIRMNUMBER, BRANCHID, ACCTCLIPGROUP) VALUES ('001', 'B2', 'A2');
INSERT INTO ldmasters.tblctclipmaster (FIRMNUMBER, BRANCHID, ACCTCLIPGROUP) VALUES ('001', 'B3', 'A3');
INSERT INTO ldmasters.tblctclipmaster (FIRMNUMBER, BRANCHID, ACCTCLIPGROUP) VALUES ('002', 'B1', 'A1');
INSERT INTO kesdata.t_cntrl_hdr_full (FIRM_NO, COM_CODE, SL_ACT_NO, CTCLIPGROUP) VALUES ('001', 'B1', 'A1', 'CG2');
INSERT INTO kesdata.t_cntrl_hdr_full (FIRM_NO, COM_CODE, SL_ACT_NO, CTCLIPGROUP) VALUES ('001', 'B1', 'A1', 'CG2');
INSERT INTO kesdata.t_cntrl_hdr_full (FIRM_NO, COM_CODE, SL_ACT_NO, CTCLIPGROUP) VALUES ('001', 'B1', 'A1', 'CG1');
INSERT INTO kesdata.t_cntrl_hdr_full (FIRM_NO, COM_CODE, SL_ACT_NO, CTCLIPGROUP) VALUES ('001', 'B2', 'A2', 'CG3');
INSERT INTO kesdata.t_cntrl_hdr_full (FIRM_NO, COM_CODE, SL_ACT_NO, CTCLIPGROUP) VALUES ('001', 'B3', 'A3', 'CG4');
INSERT INTO kesdata.t_cntrl_hdr_full (FIRM_NO, COM_CODE, SL_ACT_NO, CTCLIPGROUP) VALUES ('002', 'B1', 'A1', 'CG9');
");
            Ldmasters.branomex loMasters = new Ldmasters.branomex();
            // Formats each result row as group/branch so whole scoped results can be compared.
            Func<string[]> laGroups = () => loMasters.getCtclipgroup(1, 0, "", "", "", loSession).Rows.Cast<DataRow>().Select(r => r["CTCLIPGROUP"] + "/" + r["BRANCHID"]).ToArray();
            // The duplicate CG2 rows collapse to one, firm 002's CG9 is excluded and rows sort by
            // group.
            Assert.Equal(new[] { "CG1/B1", "CG2/B1", "CG3/B2", "CG4/B3" }, laGroups());
            Assert.Equal("Number of Rows Selected 4", loSession.gcErrormessage);
            // The filter uses the alias ctc and is spliced into the query as-is.
            Assert.Equal(new[] { "CG1/B1" }, loMasters.getCtclipgroup(1, 0, "", " and ctc.ctclipgroup = 'CG1'", "", loSession).Rows.Cast<DataRow>().Select(r => r["CTCLIPGROUP"] + "/" + r["BRANCHID"]));

            // This branch id with gnSubho 1 limits the result to branches B1 and B3 from
            // gaSubbranchho.
            loSession.gcBranchid = "7001";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "B3", "" };
            Assert.Equal(new[] { "CG1/B1", "CG2/B1", "CG4/B3" }, laGroups());
            // With gnSubho cleared, the single gcBranchcode B2 applies.
            loSession.gnSubho = 0;
            loSession.gcBranchcode = "B2";
            Assert.Equal(new[] { "CG3/B2" }, laGroups());
            // With this branch id, all four groups return, the same as the unscoped call.
            loSession.gcBranchid = "7000";
            Assert.Equal(4, laGroups().Length);
        }

        [Fact]
        public void getCtclipgroup_family_and_current_dealer_filters_read_the_depositor()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO ldmasters.tblctclipmaster (FIRMNUMBER, BRANCHID, ACCTCLIPGROUP) VALUES ('001', 'B1', 'FA1');
INSERT INTO ldmasters.tblctclipmaster (FIRMNUMBER, BRANCHID, ACCTCLIPGROUP) VALUES ('001', 'B1', 'FA2');
INSERT INTO kesdata.t_cntrl_hdr_full (FIRM_NO, COM_CODE, SL_ACT_NO, ISS_NO, CTCLIPGROUP) VALUES ('001', 'B1', 'FA1', 'AP1', 'CG5');
INSERT INTO kesdata.t_cntrl_hdr_full (FIRM_NO, COM_CODE, SL_ACT_NO, ISS_NO, CTCLIPGROUP) VALUES ('001', 'B1', 'FA2', 'AP2', 'CG6');
INSERT INTO kesdata.lmv_dp_only (FIRM_NO, COM_CODE, APPLICATIONNUMBER, CUSTCATEGORY, LOANCATEGORY) VALUES ('001', 'B1', 'AP1', 'FA1', 'DX');
INSERT INTO kesdata.lmv_dp_only (FIRM_NO, COM_CODE, APPLICATIONNUMBER, CUSTCATEGORY, LOANCATEGORY) VALUES ('001', 'B1', 'AP2', 'FA2', 'DA2');
");
            loSession.gcBranchid = "7001";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "" };
            loSession.gaSubbranchcode = new[] { "A1", "A9", "" };
            // The family filter with codes A1 and A9 keeps only CG5. The dealer filter with A2
            // keeps only CG6. Both are checked against depositor rows that share application
            // numbers with the headers' ISS_NO.
            loSession.gnFamilyfilter = 1;
            Assert.Equal(new[] { "CG5" }, TestSession.Column(new Ldmasters.branomex().getCtclipgroup(1, 0, "", "", "", loSession), "CTCLIPGROUP"));
            loSession.gnFamilyfilter = 0;
            loSession.gnCurDealerfilter = 1;
            loSession.gaSubbranchcode = new[] { "A2", "" };
            Assert.Equal(new[] { "CG6" }, TestSession.Column(new Ldmasters.branomex().getCtclipgroup(1, 0, "", "", "", loSession), "CTCLIPGROUP"));
        }

        [Fact]
        public void getNbfcpoaslipbook_joins_each_slip_to_its_loan_issuer_and_depositor()
        {
            // Slip 778 has loan header SL/2024/778. Slip 999's only loan number is SL/2024/9990,
            // and that slip is not expected in the result. The issuer code KOC0042 begins with
            // unit code KOC.
            Velmera.branomex loSession = TestSession.Open(mcUnits + @"
INSERT INTO kesdata.t_poa_file_full VALUES ('001', 'B1', '778', 'AP1', '05-Jan-2024', '04-Jan-2025', 'Ravi', 'C100', 'Pledge', 'Y');
INSERT INTO kesdata.t_poa_file_full VALUES ('001', 'B1', '999', 'AP2', '06-Jan-2024', NULL, 'Anu', 'C100', 'Pledge', 'N');
INSERT INTO kesdata.t_gl_file_full VALUES ('001', 'B1', 'C100');
INSERT INTO kesdata.lmv_customer_join VALUES ('001', 'B1', 'I1', 'KOC0042', 'Issuer One', 'CAT1', 'APN1');
INSERT INTO kesdata.lmv_dp_only (FIRM_NO, COM_CODE, CUSTCATEGORY, APPLICATIONNUMBER, CUSTNAME) VALUES ('001', 'B1', 'CAT1', 'APN1', 'Depositor One');
INSERT INTO kesdata.t_loan_header_full VALUES ('001', 'B1', 'SL/2024/778', 'I1', 'S778');
INSERT INTO kesdata.t_loan_header_full VALUES ('001', 'B1', 'SL/2024/9990', 'I1', 'S999');
");
            DataTable loTable = new Ldmasters.branomex().getNbfcpoaslipbook(1, 0, "", "", "", "", loSession);
            // Dates come back as day/month/year text. The parent house, branch, region and
            // division are taken from unit KOC.
            Assert.Equal("S778 AP1 I1 05/01/2024 Issuer One Ravi C100 04/01/2025 KER Pledge Y Depositor One Kochi branch Central Retail",
                string.Join(" ", loTable.Rows.Cast<DataRow>().Single().ItemArray));
            Assert.Equal("Number of Rows Selected 1", loSession.gcErrormessage);
        }

        [Fact]
        public void getdpmaster_gives_the_depositor_of_each_control_header_with_a_real_chassis()
        {
            // Both headers share one depositor. R2's asset has the chassis value EMPTYCHASISNO,
            // and only one row is expected. Of the two lcv_branch rows for B1, the CTC one
            // supplies the branch name.
            Velmera.branomex loSession = TestSession.Open(mcUnits + @"
INSERT INTO kesdata.t_cntrl_hdr_full VALUES ('001', 'B1', 'B1', 'KOC01', 'APN1', 'R1', 'CG1', 'AG1');
INSERT INTO kesdata.t_cntrl_hdr_full VALUES ('001', 'B1', 'B1', 'KOC01', 'APN1', 'R2', 'CG1', 'AG2');
INSERT INTO ldmasters.tblctclipmaster VALUES ('001', 'B1', 'A1', 'Clip firm', 'a1', 'a2', 'a3', 'a4', 'Kochi', '682001', 'Mani', 'SBI', 'MG Road', 'SBIN0001');
INSERT INTO ldmasters.tblctassetmaster VALUES ('001', 'B1', 'A1', 'AG', 'Asset group');
INSERT INTO kesdata.lmv_ctclip_asset VALUES ('001', 'B1', 'R1', 'IT1');
INSERT INTO kesdata.lmv_ctclip_asset VALUES ('001', 'B1', 'R2', 'IT2');
INSERT INTO kesdata.t_assetmaster VALUES ('001', 'B1', 'IT1', 'AG1', 'CH1', 'MK', 'MF', 'MS', 'EC', 'VC', 'MY', 'FT', 'SC', 'VB', 'TR', 'CC', 'CL');
INSERT INTO kesdata.t_assetmaster VALUES ('001', 'B1', 'IT2', 'AG2', 'EMPTYCHASISNO', 'MK', 'MF', 'MS', 'EC', 'VC', 'MY', 'FT', 'SC', 'VB', 'TR', 'CC', 'CL');
INSERT INTO kesdata.t_makemodel_master VALUES ('001', 'MK', 'MF', 'MS', 'EC', 'VC', 'MY', 'FT', 'SC', 'VB', 'TR', 'CC', 'CL', 'Car', 'Sedan', 'Joy', '999');
INSERT INTO kesdata.lmv_dp_only (FIRM_NO, COM_CODE, BRANCHID, APPLICATIONNUMBER, CUSTCATEGORY, CUSTNAME, DPAMT, DATEOFBIRTH3, NOOFINSTALL) VALUES ('001', 'B1', 'B1', 'APN1', 'KOC01', 'Depositor One', 50000, '02-Feb-1980', 12.75);
INSERT INTO kesdata.lmv_pc_only VALUES ('001', 'B1', 'R1');
INSERT INTO kesdata.lmv_pc_only VALUES ('001', 'B1', 'R2');
INSERT INTO kesdata.lcv_branch VALUES ('B1', 'CTC', 'Kochi main');
INSERT INTO kesdata.lcv_branch VALUES ('B1', 'OTH', 'Other bank');
");
            DataTable loTable = new Ldmasters.branomex().getdpmaster(1, 0, "", "", "", "", loSession);
            DataRow loRow = loTable.Rows.Cast<DataRow>().Single();
            // NOOFINSTALL 12.75 becomes MONTHLYEMIDP 12, so the fraction is dropped rather than
            // rounded to 13. The firm name, IFSC code and asset group name come from the clip and
            // asset masters.
            Assert.Equal(new object[] { "Depositor One", 50000m, "02/02/1980", 12m, "Kochi", "Kochi main", "Clip firm", "SBIN0001", "Asset group" },
                new[] { "CUSTNAME", "DPAMT", "DOBDP", "MONTHLYEMIDP", "DEPOSITORNAMEDP", "DPBRANCHNAMEPB", "FIRMNAME", "BANKIFSEC", "CTASSETGROUPNAME" }.Select(c => loRow[c]));
            Assert.Equal("Number of Rows Selected 1", loSession.gcErrormessage);
        }

        [Fact]
        public void Ldmasters_jobs_report_a_lost_connection_and_a_failing_statement()
        {
            Velmera.branomex loSession = TestSession.Open();
            Ldmasters.branomex loMasters = new Ldmasters.branomex();
            // Dropping the loan header table makes the slip book query fail.
            FoundationTests.Query(loSession, "DROP TABLE t_loan_header_full");
            Assert.Null(loMasters.getNbfcpoaslipbook(1, 0, "", "", "", "", loSession));
            // This method's message starts "Error is :" and ends with "procedure name:" plus a
            // line number. The log names the missing table.
            Assert.Matches(@"^Error is :ORA-00942.*\r?\nprocedure name:getNbfcpoaslipbook,line number[1-9]\d*$", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Contains("t_loan_header_full", TestSession.ErrorLog(loSession));
            Assert.Null(loMasters.getdpmaster(1, 0, "", "", "", "", loSession));
            // The failure left the connection closed, and getdpmaster reports that with its own
            // fixed text.
            Assert.Equal("Connection issue", loSession.gcErrormessage);
        }
    }
}
