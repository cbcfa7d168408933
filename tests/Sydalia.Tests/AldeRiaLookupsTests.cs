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

        private static string[] Codes(DataTable toTable)
        {
            string[] laCodes = new string[toTable.Rows.Count];
            for (int lnX = 0; lnX < laCodes.Length; lnX++) laCodes[lnX] = (string)toTable.Rows[lnX]["BENEFIT_CODE"];
            return laCodes;
        }
    }
}
