/*
 * Each fact seeds a database through TestSession.Open with an SQL insert script, calls one
 * master-list method of Ldmasters.branomex, and checks both the returned DataTable and the message
 * left in the session's gcErrormessage. mcFirms and mcParties are shared seed scripts, and every
 * fact opens its own session from a script before calling. The first argument of each master
 * method picks a mode. Session fields such as gcBranchid, gnSubho and the filter arrays are set
 * after Open and before a call, to narrow which rows the caller may see. Empty results and SQL
 * failures come back as null, with the reason placed in gcErrormessage.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    public class LdmastersPartyMastersTests
    {
        /// <summary>
        /// Two sub-firm rows belong to firm '001' and one to '002'; the asserts expect only the two
        /// '001' zones, ZN and ZS. INV_REGION holds R3 under ZN, but no sub-firm row uses R3, so R3
        /// shows up only in the region mode that reads INV_REGION itself.
        /// </summary>
        private const string mcFirms = @"
INSERT INTO INV_SUB_FIRM (FIRMID, BRANCHCODE, BRANCHCD, COMPANYNAME, ZONALCODE, REGIONCODE, HO_BRANCH, DESCRIPTION) VALUES ('001', 'ZONAL', 'Z01', 'NORTH ZONE', 'ZN', 'R1', 'HO', 'North office');
INSERT INTO INV_SUB_FIRM (FIRMID, BRANCHCODE, BRANCHCD, COMPANYNAME, ZONALCODE, REGIONCODE, HO_BRANCH, DESCRIPTION) VALUES ('001', 'B2', 'C02', 'SOUTH ZONE', 'ZS', 'R2', 'HO', 'Chennai branch');
INSERT INTO INV_SUB_FIRM (FIRMID, BRANCHCODE, BRANCHCD, COMPANYNAME, ZONALCODE, REGIONCODE, HO_BRANCH, DESCRIPTION) VALUES ('002', 'B9', 'C09', 'OTHER', 'ZA', 'R9', 'HO', 'Other firm');
INSERT INTO INV_FIRM VALUES ('ZN', 'North', 'NORTH ZONE LTD');
INSERT INTO INV_FIRM VALUES ('ZS', 'South', 'SOUTH ZONE LTD');
INSERT INTO INV_REGION VALUES ('ZN', 'R1');
INSERT INTO INV_REGION VALUES ('ZN', 'R3');
INSERT INTO INV_REGION VALUES ('ZS', 'R2');
";

        /// <summary>
        /// P1 has a live 'a' row in B1 and a 'd' row, and P2 has a live row in B2 and one under
        /// firm '002'. The dealer asserts expect one row per party, so the 'd' row and the firm
        /// '002' row are both left out.
        /// </summary>
        private const string mcParties = @"
INSERT INTO business_index VALUES ('P1', 'Zeta Traders', 'M1', 'CC2', 'PAN1', 'AAD1');
INSERT INTO business_index VALUES ('P2', 'Alpha Stores', 'M2', 'CC1', 'PAN2', 'AAD2');
INSERT INTO branch_customer_master (FIRMNUMBER, COMPANY_INDEX_ID, BRANCH_CD, ENTRYST, CURRENT_ROW_NO, ADD_DATE, ALLOW_INSURANCE, PARTY_TYPES, TCS_CREDIT_LIMIT) VALUES ('001', 'P1', 'B1', 'a', 1, '05-Jan-2024', 'Y', 'DEALER', 5000);
INSERT INTO branch_customer_master (FIRMNUMBER, COMPANY_INDEX_ID, BRANCH_CD, ENTRYST, CURRENT_ROW_NO, ADD_DATE, ALLOW_INSURANCE, PARTY_TYPES, TCS_CREDIT_LIMIT) VALUES ('001', 'P2', 'B2', 'a', 2, '06-Jan-2024', 'N', 'DEALER', 0);
INSERT INTO branch_customer_master (FIRMNUMBER, COMPANY_INDEX_ID, BRANCH_CD, ENTRYST, CURRENT_ROW_NO) VALUES ('001', 'P1', 'B1', 'd', 3);
INSERT INTO branch_customer_master (FIRMNUMBER, COMPANY_INDEX_ID, BRANCH_CD, ENTRYST, CURRENT_ROW_NO) VALUES ('002', 'P2', 'B2', 'a', 4);
";

        [Fact]
        public void getZonalmaster_lists_the_firms_branches_by_zone()
        {
            // The seed has no DESCRIPTION for ZN in INV_FIRM, yet the expected text differs from
            // the stored 'North office'.
            Velmera.branomex loSession = TestSession.Open(mcFirms);
            DataTable loTable = new Ldmasters.branomex().getZonalmaster(1, 0, "", "", "", loSession);
            // Mode 1 returns the zones in ZN, ZS order, one row per '001' sub-firm.
            Assert.Equal(new[] { "ZN", "ZS" }, TestSession.Column(loTable, "ZONALCODE"));
            // The sub-firm whose BRANCHCODE is 'ZONAL' comes back with a null branch code and the
            // description "North Zone-", while the ordinary B2 branch keeps its own code and
            // description.
            Assert.Equal(new[] { null, "B2" }, TestSession.Column(loTable, "BRANCHCODE"));
            Assert.Equal(new[] { "North Zone-", "Chennai branch" }, TestSession.Column(loTable, "DESCRIPTION"));
            // On success, the zonal and region masters report the row count in this exact wording.
            Assert.Equal("Number of Records Found : 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getRegionmaster_lists_the_firms_branches_with_their_regions()
        {
            Velmera.branomex loSession = TestSession.Open(mcFirms);
            DataTable loTable = new Ldmasters.branomex().getRegionmaster(1, 0, "", "", "", loSession);
            // Mode 1 lists only the regions tied to a '001' sub-firm, so R3 (INV_REGION only) and
            // R9 (firm '002') are absent.
            Assert.Equal(new[] { "R1", "R2" }, TestSession.Column(loTable, "REGIONCODE"));
            Assert.Equal("Number of Records Found : 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getSeriesmaster_reads_the_series_of_the_financial_year()
        {
            // The table name carries the year 2024. The 1999 case in the last fact fails on
            // INV_1999_FRMMONTH, which shows that the year part of the name follows
            // gnFinancialyear.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO INV_2024_FRMMONTH VALUES ('S1', 'Retail Series Mumbai', 'RS', 'SER1', 'RSM', 'C01', 9, 9, 18, 'D1');
INSERT INTO INV_FIRM_MONTH_DET VALUES ('D1');
");
            DataTable loTable = new Ldmasters.branomex().getSeriesmaster(1, 0, "", "", "", "", loSession);
            Assert.Single(loTable.Rows);
            // BACKEND is not seeded anywhere, so "001" has to come from the session rather than
            // from the table.
            Assert.Equal("001", loTable.Rows[0]["BACKEND"]);
            // SERIES_DISP_DETAIL joins the series id and its short name, 'S1' and 'RSM', with " :
            // ".
            Assert.Equal("S1 : RSM", loTable.Rows[0]["SERIES_DISP_DETAIL"]);
            Assert.Equal("RSM", loTable.Rows[0]["SERIESSHORTNAME"]);
            // The last tax column, 18, is read back as a decimal, so the comparison uses 18m.
            Assert.Equal(18m, loTable.Rows[0]["IGST_PER"]);
            Assert.Equal("Number of Records Found : 1", loSession.gcErrormessage);
        }

        [Fact]
        public void getAccountaddress_builds_the_search_string_of_active_accounts()
        {
            // Account 13 has status '01' and is expected to drop out, leaving accounts 11 and 12.
            // Employee -1 is attached to account 12.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO accountmaster2 VALUES ('001', 11, ' A100', 'Ravi Kumar', 'IND', 'SB', '00', 7, 'IC1', '12 Park Rd', 'IN', 'KA', 'BLR', 'JN');
INSERT INTO accountmaster2 VALUES ('001', 12, 'A200', 'Mala Rao', 'IND', 'SB', '00', -1, 'IC1', 'Flat 3', 'IN', 'KA', 'BLR', 'JN');
INSERT INTO accountmaster2 VALUES ('001', 13, 'A300', 'Closed One', 'IND', 'SB', '01', 7, 'IC1', 'x', 'IN', 'KA', 'BLR', 'JN');
INSERT INTO accountcategorymaster VALUES ('001', 'IND', 'Individual');
INSERT INTO accounttypemaster VALUES ('001', 'SB', 'Savings');
INSERT INTO accountstatusmaster VALUES ('00', 'Active');
INSERT INTO accountstatusmaster VALUES ('01', 'Closed');
INSERT INTO employeemaster VALUES ('001', 7, 'Suresh');
INSERT INTO employeemaster VALUES ('001', -1, 'None');
INSERT INTO investorcategory VALUES ('001', 'IC1', '00042');
INSERT INTO countrymaster VALUES ('001', 'IN', 'India');
INSERT INTO statemaster VALUES ('001', 'KA', 'Karnataka');
INSERT INTO citymaster VALUES ('001', 'BLR', 'Bangalore');
INSERT INTO areamaster VALUES ('001', 'JN', 'Jayanagar');
");
            DataTable loTable = new Ldmasters.branomex().getAccountaddress(1, "", "", 2, loSession, "");
            // ACCOUNTNOID values are compared as strings, even though they were inserted as
            // numbers.
            Assert.Equal(new[] { "11", "12" }, TestSession.Column(loTable, "ACCOUNTNOID"));
            // Reading the expected strings: ' A100' loses its leading space, and the employee
            // appears as "(( Suresh ))" after the status only for employee 7 (account 12 shows
            // none). The investor code '00042' becomes 42, and country, state, city and area each
            // carry a trailing space.
            Assert.Equal(new[]
            {
                "A100,Ravi Kumar,Individual,Savings,Active (( Suresh )),42,12 Park Rd,India ,Karnataka ,Bangalore ,Jayanagar ",
                "A200,Mala Rao,Individual,Savings,Active,42,Flat 3,India ,Karnataka ,Bangalore ,Jayanagar ",
            }, TestSession.Column(loTable, "UPSEARCHSTRING"));
            // This method uses a different count message from the zonal and region masters.
            Assert.Equal("Menu Items Loaded As ::2", loSession.gcErrormessage);

            // The last argument is appended as an extra condition. When it matches nothing, the
            // method returns null instead of an empty table and sets the message below.
            Assert.Null(new Ldmasters.branomex().getAccountaddress(1, "", "", 2, loSession, " and a.accountname = 'Nobody'"));
            Assert.Equal("Account Not Available In Account Master...", loSession.gcErrormessage);
        }

        [Fact]
        public void getCustodianmaster_lists_the_firms_custodians()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO custodianmaster VALUES ('001', 'HDFC Custody', 'MH', 0.5);
INSERT INTO custodianmaster VALUES ('002', 'Other', 'KA', 1);
");
            DataTable loTable = new Ldmasters.branomex().getCustodianmaster(1, 0, "", "", "", loSession);
            // Only the firm '001' custodian is listed, and its 0.5 share is rendered as ".5" in
            // the search string.
            Assert.Equal(new[] { "HDFC Custody,MH,.5" }, TestSession.Column(loTable, "UPSEARCHSTRING"));
            Assert.Equal("Menu Items Loaded As ::1", loSession.gcErrormessage);
        }

        [Fact]
        public void getIntroducermaster_lists_the_firms_introducers()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO introducermaster VALUES ('001', 'I1', '  Anil ', 'Anil Org', 'R1', 'B1', 'T1', 'Suresh', '1234', 'KA', 'Agent');
INSERT INTO introducermaster VALUES ('002', 'I2', 'Bina', 'Bina Org', 'R2', 'B2', 'T2', 'X', '99', 'TN', 'Agent');
");
            DataTable loTable = new Ldmasters.branomex().getIntroducermaster(1, 0, "", "", "", loSession);
            // '  Anil ' is trimmed to "Anil". The introducer id I1 sits near the end of the search
            // string, just before the type "Agent", not at the front.
            Assert.Equal(new[] { "Anil,Anil Org,R1,B1,T1,Suresh,1234,KA,I1,Agent" }, TestSession.Column(loTable, "UPSEARCHSTRING"));
            Assert.Equal("Menu Items Loaded As ::1", loSession.gcErrormessage);
        }

        [Fact]
        public void getDealermaster_lists_the_live_dealers_of_the_firm()
        {
            Velmera.branomex loSession = TestSession.Open(mcParties);
            // Names come back in alphabetical order, so Alpha Stores (P2) comes first even though
            // P1 was inserted first.
            DataTable loTable = new Ldmasters.branomex().getDealermaster(1, 0, "", "", "", 0, loSession);
            Assert.Equal(new[] { "Alpha Stores", "Zeta Traders" }, TestSession.Column(loTable, "NAME"));
            // ADD_DATE is read as a DateTime. The first row is P2's, whose date was inserted as
            // '06-Jan-2024'.
            Assert.Equal(new DateTime(2024, 1, 6), loTable.Rows[0]["ADD_DATE"]);
            // The party, pledge and product masters share this count wording.
            Assert.Equal("Total number of rows fetched 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getPledgeemaster_lists_the_live_pledges_by_date()
        {
            // Rows are inserted out of date order. The 'd' row and the firm '002' row must both be
            // excluded.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO fnpledgemaster VALUES ('001', 2, '10-Feb-2024', 'C2', 'OPEN', 'ADMIN', 'a', 502);
INSERT INTO fnpledgemaster VALUES ('001', 1, '05-Feb-2024', 'C1', 'OPEN', 'ADMIN', 'a', 501);
INSERT INTO fnpledgemaster VALUES ('001', 3, '01-Feb-2024', 'C3', 'OPEN', 'ADMIN', 'd', 503);
INSERT INTO fnpledgemaster VALUES ('002', 4, '01-Feb-2024', 'C4', 'OPEN', 'ADMIN', 'a', 504);
");
            DataTable loTable = new Ldmasters.branomex().getPledgeemaster(1, 0, "", "", "", "", loSession);
            // Live pledges are ordered by date ascending: 05-Feb (501) before 10-Feb (502).
            // PLEDGENO comes from the last column, compared as a string.
            Assert.Equal(new[] { "501", "502" }, TestSession.Column(loTable, "PLEDGENO"));
            Assert.Equal("Total number of rows fetched 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getProductmaster_lists_the_stock_of_live_products()
        {
            // Stock row 101 points at product 2, which is marked 'd', so only Rice is expected.
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO stockmaster VALUES (100, 1, 250.75, 'KG', 'ST1');
INSERT INTO stockmaster VALUES (101, 2, 10, 'NOS', 'ST2');
INSERT INTO prodmaster VALUES ('001', 1, 'Rice', 'a');
INSERT INTO prodmaster VALUES ('001', 2, 'Old', 'd');
");
            DataTable loTable = new Ldmasters.branomex().getProductmaster(1, 0, "", "", "", loSession);
            Assert.Single(loTable.Rows);
            Assert.Equal("Rice", loTable.Rows[0]["PRODNAME"]);
            // PMRPLN carries the stock figure 250.75 from stockmaster.
            Assert.Equal(250.75m, loTable.Rows[0]["PMRPLN"]);
            Assert.Equal("Total number of rows fetched 1", loSession.gcErrormessage);
        }

        [Fact]
        public void getRelationshipmaster_groups_the_firms_parties()
        {
            Velmera.branomex loSession = TestSession.Open(mcParties);
            DataTable loTable = new Ldmasters.branomex().getRelationshipmaster(1, 0, "", "", "", loSession);
            // Row order is not fixed here, so the party codes are sorted before comparing. Each
            // party appears once, even though P1 has two rows.
            Assert.Equal(new[] { "P1", "P2" }, TestSession.Column(loTable, "PARTYCODE").OrderBy(p => p));
            // PANNUMBER is taken from business_index for the party.
            Assert.Equal("PAN1", loTable.Select("PARTYCODE = 'P1'")[0]["PANNUMBER"]);
            Assert.Equal("Total number of rows fetched 2", loSession.gcErrormessage);
        }

        [Fact]
        public void zonal_and_region_masters_other_modes_read_their_own_aliases()
        {
            Velmera.branomex loSession = TestSession.Open(mcFirms);
            Ldmasters.branomex loMasters = new Ldmasters.branomex();
            // Modes 2 and 3 of the zonal master read FIRMID from INV_FIRM's second column
            // ('North', 'South') rather than from the sub-firm's '001'.
            Assert.Equal(new[] { "ZN", "ZS" }, TestSession.Column(loMasters.getZonalmaster(2, 0, "", "", "", loSession), "ZONALCODE"));
            Assert.Equal(new[] { "North", "South" }, TestSession.Column(loMasters.getZonalmaster(3, 0, "", "", "", loSession), "FIRMID"));
            Assert.Equal(new[] { "R1", "R2" }, TestSession.Column(loMasters.getRegionmaster(2, 0, "", "", "", loSession), "REGIONCODE"));
            DataTable loRegions = loMasters.getRegionmaster(3, 0, "", "", "", loSession);
            // Region mode 3 lists every INV_REGION pair, including ZN:R3, which no sub-firm uses.
            // Order is not asserted, so the pairs are sorted.
            Assert.Equal(new[] { "ZN:R1", "ZN:R3", "ZS:R2" }, loRegions.Rows.Cast<DataRow>().Select(r => r["ZONALCODE"] + ":" + r["REGIONCODE"]).OrderBy(s => s));
        }

        [Fact]
        public void zonal_and_region_users_see_only_their_zones_and_regions()
        {
            Velmera.branomex loSession = TestSession.Open(mcFirms);
            Ldmasters.branomex loMasters = new Ldmasters.branomex();
            // 'Z01' is the BRANCHCD of the ZN sub-firm. Together with gnSubho = 1, it makes the
            // filter arrays govern visibility.
            loSession.gcBranchid = "Z01";
            loSession.gnSubho = 1;
            // The trailing blank entries are ignored. The next fact checks the same arrays without
            // them.
            loSession.gaZonalfilter = new[] { "ZS", "" };
            loSession.gaRegionfilter = new[] { "R1", "R3", "" };
            Assert.Equal(new[] { "ZS" }, TestSession.Column(loMasters.getZonalmaster(1, 0, "", "", "", loSession), "ZONALCODE"));
            Assert.Equal(new[] { "South" }, TestSession.Column(loMasters.getZonalmaster(3, 0, "", "", "", loSession), "FIRMID"));
            // Region mode 1 also requires a sub-firm row, so only R1 of the filtered R1 and R3
            // survives. Region mode 3 keeps R3 as well.
            Assert.Equal(new[] { "R1" }, TestSession.Column(loMasters.getRegionmaster(1, 0, "", "", "", loSession), "REGIONCODE"));
            Assert.Equal(new[] { "R1", "R3" }, TestSession.Column(loMasters.getRegionmaster(3, 0, "", "", "", loSession), "REGIONCODE").OrderBy(s => s));

            // With gnSubho at 0, the single codes gcZonalcode and gcRegioncode replace the arrays.
            // ZN and R2 are chosen so they differ from the array picks above.
            loSession.gnSubho = 0;
            loSession.gcZonalcode = "ZN";
            loSession.gcRegioncode = "R2";
            Assert.Equal(new[] { "ZN" }, TestSession.Column(loMasters.getZonalmaster(1, 0, "", "", "", loSession), "ZONALCODE"));
            Assert.Equal(new[] { "R2" }, TestSession.Column(loMasters.getRegionmaster(1, 0, "", "", "", loSession), "REGIONCODE"));

            // 'ZONAL' matches the first sub-firm's BRANCHCODE. Even with gcZonalcode and
            // gcRegioncode still set, every zone and region is returned.
            loSession.gcBranchid = "ZONAL";
            Assert.Equal(2, loMasters.getZonalmaster(1, 0, "", "", "", loSession).Rows.Count);
            Assert.Equal(2, loMasters.getRegionmaster(1, 0, "", "", "", loSession).Rows.Count);
        }

        [Fact]
        public void zonal_and_region_users_whose_lists_end_without_a_blank_entry_see_the_same_zones_and_regions()
        {
            Velmera.branomex loSession = TestSession.Open(mcFirms);
            Ldmasters.branomex loMasters = new Ldmasters.branomex();
            loSession.gcBranchid = "Z01";
            loSession.gnSubho = 1;
            // These arrays lack the closing blank entry, yet yield the same ZS and R1 results as
            // the previous fact.
            loSession.gaZonalfilter = new[] { "ZS" };
            loSession.gaRegionfilter = new[] { "R1", "R3" };
            Assert.Equal(new[] { "ZS" }, TestSession.Column(loMasters.getZonalmaster(1, 0, "", "", "", loSession), "ZONALCODE"));
            Assert.Equal(new[] { "R1" }, TestSession.Column(loMasters.getRegionmaster(1, 0, "", "", "", loSession), "REGIONCODE"));
        }

        [Fact]
        public void dealer_branch_users_see_only_their_branches()
        {
            Velmera.branomex loSession = TestSession.Open(mcParties);
            Ldmasters.branomex loMasters = new Ldmasters.branomex();
            // gnSubho = 1 restricts the dealers to gaSubbranchho: B1 is present and B3 has no
            // parties, so only Zeta Traders (B1) remains.
            loSession.gcBranchid = "&B1";
            loSession.gcBranchcode = "B2";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B1", "B3", "" };
            Assert.Equal(new[] { "Zeta Traders" }, TestSession.Column(loMasters.getDealermaster(1, 0, "", "", "", 0, loSession), "NAME"));
            // With gnSubho at 0, mode 2 follows gcBranchcode 'B2' and returns Alpha Stores.
            loSession.gnSubho = 0;
            Assert.Equal(new[] { "Alpha Stores" }, TestSession.Column(loMasters.getDealermaster(2, 0, "", "", "", 0, loSession), "NAME"));
            // With branch id "&s", mode 3 drops the branch restriction and both live parties
            // return.
            loSession.gcBranchid = "&s";
            Assert.Equal(2, loMasters.getDealermaster(3, 0, "", "", "", 0, loSession).Rows.Count);
        }

        [Fact]
        public void masters_report_no_data_and_sql_errors()
        {
            // An unseeded session makes the zonal master return null with "No Data Found". The
            // connection must be closed afterwards.
            Velmera.branomex loSession = TestSession.Open();
            Assert.Null(new Ldmasters.branomex().getZonalmaster(1, 0, "", "", "", loSession));
            Assert.Equal("No Data Found", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);

            loSession = TestSession.Open();
            // No table exists for year 1999, so the series query fails. The message and the error
            // log report the failure and name the missing table.
            loSession.gnFinancialyear = 1999;
            Assert.Null(new Ldmasters.branomex().getSeriesmaster(1, 0, "", "", "", "", loSession));
            Assert.StartsWith("Error : ", loSession.gcErrormessage);
            Assert.Contains("getSeriesmaster()  Line: ", loSession.gcErrormessage);
            Assert.Contains("INV_1999_FRMMONTH", TestSession.ErrorLog(loSession));

            loSession = TestSession.Open();
            // The extra condition names an unknown column, nosuch. The dealer master reports the
            // database error with a different prefix and ends the message with a report naming
            // getDealermaster().
            Assert.Null(new Ldmasters.branomex().getDealermaster(4, 0, "", " and nosuch = 1", "", 0, loSession));
            Assert.Matches(@"^Error - ORA-00904: .*\n.*At getDealermaster\(\) hit line 2\d\d$", loSession.gcErrormessage);
        }
    }
}
