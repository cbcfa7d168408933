using System;
using System.Data;
using Xunit;

namespace Sydalia.Tests
{
    public class AldeRiaLookupsTests
    {
        private const string mcBenefits = @"
INSERT INTO BENMASTER (FIRM_NUMBER, MODULE, BENEFIT_CODE, REFERENCE, BENEFIT_DESCRIPTION, AMOUNT2, ECARE_REFERENCE_CODE) VALUES ('001', 'PAY', '1000', 'R2', 'Basic', 10.5, 'EC1');
INSERT INTO BENMASTER (FIRM_NUMBER, MODULE, BENEFIT_CODE, REFERENCE, BENEFIT_DESCRIPTION) VALUES ('001', 'PAY', '2000', 'R1', 'Overtime');
INSERT INTO BENMASTER (FIRM_NUMBER, MODULE, BENEFIT_CODE, REFERENCE, BENEFIT_DESCRIPTION) VALUES ('001', 'LVE', '9300', 'R1', 'Leave');
INSERT INTO BENMASTER (FIRM_NUMBER, MODULE, BENEFIT_CODE, REFERENCE, BENEFIT_DESCRIPTION) VALUES ('002', 'PAY', '1000', 'R1', 'Other firm');
";

        [Fact]
        public void getBenmaster_lists_the_firms_benefits_with_two_in_one_module()
        {
            Velmera.branomex loSession = TestSession.Open(mcBenefits);
            DataTable loTable = new AldeRia.branomex().getBenmaster(1, 0, "", "", "", "", loSession);
            Assert.Equal(3, loTable.Rows.Count);
            Assert.Equal(10.5m, loTable.Rows.Find(new object[] { "001", "PAY", "1000" })["AMOUNT2"]);
            Assert.Equal("No Records Found in SQL:3", loSession.gcErrormessage);
        }

        [Fact]
        public void getBenmaster_orders_mode_3_by_reference_and_takes_the_callers_filter()
        {
            Velmera.branomex loSession = TestSession.Open(mcBenefits);
            DataTable loTable = new AldeRia.branomex().getBenmaster(3, 0, "", "", "", "", loSession);
            Assert.Equal(new[] { "2000", "9300", "1000" }, Codes(loTable));
            loTable = new AldeRia.branomex().getBenmaster(2, 0, "", "AND BENMASTER.module = 'LVE'", "", "", loSession);
            Assert.Equal(new[] { "9300" }, Codes(loTable));
        }

        [Fact]
        public void getScripchgexception_lists_benefits_below_9200_in_code_order()
        {
            Velmera.branomex loSession = TestSession.Open(mcBenefits);
            DataTable loTable = new AldeRia.branomex().getScripchgexception(1, 0, "", "", "", loSession);
            Assert.Equal(new[] { "1000", "2000" }, Codes(loTable));
            Assert.Equal("EC1", loTable.Rows[0]["ECARE_REFERENCE_CODE"]);
            Assert.Equal("No Records Found in SQL:2", loSession.gcErrormessage);
        }

        private const string mcExchanges = @"
INSERT INTO EXCG_EXCGMST (EXCG_EXCG_SLNO, EXCG_FIRM_ID, EXCG_YEAR, EXCG_CODE, EXCG_NAME, EXCG_DATE, EXCG_EXLI_SLNO, EXCG_PRUN_SLNO, EXCG_PDGRP_SLNO, EXCG_INST_SLNO, EXCG_VEND_SLNO, EXCG_INT2_SLNO, EXCG_TECH_SLNO, EXCG_BRAND_SLNO, EXCG_BASP_SLNO, EXCG_NUM1) VALUES (7, '001', '2024', 'NSE', 'National', '05-Jan-2024', 1, 1, 1, 3, 1, 2, 1, 1, 1, 12.5);
INSERT INTO EXCG_EXCGMST (EXCG_EXCG_SLNO, EXCG_FIRM_ID, EXCG_YEAR, EXCG_CODE, EXCG_NAME, EXCG_PRUN_SLNO, EXCG_PDGRP_SLNO, EXCG_VEND_SLNO) VALUES (8, '001', '2024', 'BSE', 'Bombay', 1, 1, 1);
INSERT INTO EXCG_EXCGMST (EXCG_EXCG_SLNO, EXCG_FIRM_ID, EXCG_YEAR, EXCG_CODE, EXCG_NAME, EXCG_PRUN_SLNO, EXCG_PDGRP_SLNO, EXCG_VEND_SLNO) VALUES (9, '001', '2023', 'MCX', 'Old year', 1, 1, 1);
INSERT INTO EXLI_EXLIMST VALUES (1, 'LIST A');
INSERT INTO PRUN_PRODUCTUNIT VALUES (1, 'NOS');
INSERT INTO PDGRP_PRODUCTGROUP VALUES (1, 'EQ', 'D');
INSERT INTO MACHINF_MACHINEINFO VALUES (3, 'Machine 3');
INSERT INTO VEND_VENDOR VALUES (1, 'Vendor', 1, 1, 1);
INSERT INTO INT2_INTEG3MST VALUES (2, 'Integ two');
INSERT INTO REG_REGIONMST VALUES (1, 'SOUTH');
INSERT INTO STATE_STATEMST VALUES (1, 'KARNATAKA');
INSERT INTO TECH_TECH2MST VALUES (1, 'Tech');
INSERT INTO BRAND_BRAND VALUES (1, 'Brand');
INSERT INTO BASP_BASICSPEC VALUES (1, 'Spec');
";

        [Fact]
        public void getExchangeparameter_lists_the_years_exchanges_with_their_lookups()
        {
            Velmera.branomex loSession = TestSession.Open(mcExchanges);
            DataTable loTable = new AldeRia.branomex().getExchangeparameter(1, 0, "", "", "", "", "", "", loSession);
            Assert.Equal(2, loTable.Rows.Count);
            DataRow loNse = loTable.Select("EXCG_EXCG_SLNO = '7'")[0];
            Assert.Equal(new object[] { "LIST A", "Vendor", "SOUTH", " ", "Integ two", "3", "1", "2", new DateTime(2024, 1, 5), 12.5m },
                new[] { loNse["EXLI_LIST"], loNse["VEND_NAME"], loNse["REG_REGION"], loNse["LOC_NAME"], loNse["INT2_NAME"], loNse["EXCG_INST_SLNO"], loNse["EXCG_VEND_SLNO"], loNse["EXCG_INT2_SLNO"], loNse["EXCG_DATE"], loNse["EXCG_NUM1"] });
            Assert.Equal(" ", loTable.Select("EXCG_EXCG_SLNO = '8'")[0]["EXCG_INST_SLNO"]);
            Assert.Equal("ROW COUNT : 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getExchangeparameter_gives_a_default_row_for_a_new_exchange_and_mode_2_needs_its_inner_lookups()
        {
            Velmera.branomex loSession = TestSession.Open(mcExchanges);
            DataTable loTable = new AldeRia.branomex().getExchangeparameter(1, 0, "", "", "", "", "XYZ", "ADD", loSession);
            DataRow loRow = loTable.Rows[0];
            Assert.Equal(new object[] { "XYZ", "ADD", "2024", "KARNATAKA", "0", "0", DBNull.Value },
                new[] { loRow["EXCG_CODE"], loRow["EXCG_NAME"], loRow["EXLI_LIST"], loRow["STATE_NAME"], loRow["EXCG_INST_SLNO"], loRow["EXCG_VEND_SLNO"], loRow["EXCG_DATE"] });
            Assert.Equal("ROW COUNT : 1", loSession.gcErrormessage);

            loTable = new AldeRia.branomex().getExchangeparameter(2, 0, "", "", "", "", "", "", loSession);
            Assert.Single(loTable.Rows);
            Assert.Equal(new object[] { "NSE", "Tech", "Machine 3", "Spec" }, new[] { loTable.Rows[0]["EXCG_CODE"], loTable.Rows[0]["TECH_TECH"], loTable.Rows[0]["MACHINF_NAME"], loTable.Rows[0]["BASP_NAME"] });
            Assert.Empty(new AldeRia.branomex().getExchangeparameter(2, 0, "", "", "", "", "XYZ", "", loSession).Rows);
        }

        [Fact]
        public void getfamilysegactivate_lists_the_firms_rates_with_their_type_and_client_and_closes_the_connection()
        {
            Velmera.branomex loSession = TestSession.Open(@"
INSERT INTO BROKERAGE_RATE_CHARGE_MASTER VALUES ('001', 'R1', 'C1', 'F1', 'EQ', 'PCT', 0.25, 'Y');
INSERT INTO BROKERAGE_RATE_CHARGE_MASTER VALUES ('001', 'R2', 'C2', 'F2', 'FO', 'FLAT', 10, 'N');
INSERT INTO BROKERAGE_RATE_CHARGE_MASTER VALUES ('002', 'R1', 'C1', 'F1', 'EQ', 'OTHER', 1, 'Y');
INSERT INTO IA_CUSTOMERS VALUES ('C1', 'F1', 'Client one');
INSERT INTO IA_CUSTOMERS VALUES ('C1', 'F1', 'Client one again');
");
            DataTable loTable = new AldeRia.branomex().getfamilysegactivate(0, 1, "", "", " AND SEGMENT = 'EQ'", "", loSession);
            Assert.Single(loTable.Rows);
            Assert.Equal(new object[] { "PCT", "Client one", "R1", 0.25m }, new[] { loTable.Rows[0]["COMMTYPE"], loTable.Rows[0]["CLIENTNAME"], loTable.Rows[0]["COMMRATEID"], loTable.Rows[0]["COMMRATEVALUE"] });
            Assert.Equal("Brokera Generated - Settled1", loSession.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loSession.gcConn.State);
            Assert.Null(new AldeRia.branomex().getfamilysegactivate(0, 1, "", "", "", "", loSession));
            Assert.Equal("Unable to Connect to pNetLiq Database", loSession.gcErrormessage);
        }

        private static string[] Codes(DataTable toTable)
        {
            string[] laCodes = new string[toTable.Rows.Count];
            for (int lnX = 0; lnX < laCodes.Length; lnX++) laCodes[lnX] = (string)toTable.Rows[lnX]["BENEFIT_CODE"];
            return laCodes;
        }
    }
}
