using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    public class Alde2Tests
    {
        private const string mcHoldings = @"
INSERT INTO Security_report_v10 (FIRMNUMBER, TRN_SEGMENT, TRN_SCRIPCD, TRN_MISID, TRN_TYPE, SETTLEMENT_ID, SETTLEMENT_PERIOD, EXCHANGE, SEGMENT, DPM_QTY, TRANUPTODATE, CREATEDBY) VALUES ('001', 'CM', 'S1', 'CLIENT000001', '1192', '2024001', 'P1', 'NSE', 'CM', 10, '10-Jan-2024', 'USER');
INSERT INTO Security_report_v10 (FIRMNUMBER, TRN_SEGMENT, TRN_SCRIPCD, TRN_MISID, TRN_TYPE, SETTLEMENT_ID, SETTLEMENT_PERIOD, EXCHANGE, SEGMENT, DPM_QTY, TRANUPTODATE, CREATEDBY) VALUES ('001', 'CM', 'S1', 'CLIENT000001', '1193', '2024001', 'P1', 'NSE', 'CM', 5, '11-Jan-2024', 'USER');
INSERT INTO Security_report_v10 (FIRMNUMBER, TRN_SEGMENT, TRN_SCRIPCD, TRN_MISID, TRN_TYPE, SETTLEMENT_ID, SETTLEMENT_PERIOD, EXCHANGE, SEGMENT, DPM_QTY, TRANUPTODATE, CREATEDBY) VALUES ('001', 'CM', 'S1', 'CLIENT000001', '1192', '2024001', 'P1', 'NSE', 'CM', 7, '11-Jan-2024', 'EODJOB');
INSERT INTO Security_report_v10 (FIRMNUMBER, TRN_SEGMENT, TRN_SCRIPCD, TRN_MISID, TRN_TYPE, SETTLEMENT_ID, SETTLEMENT_PERIOD, EXCHANGE, SEGMENT, DPM_QTY, TRANUPTODATE, CREATEDBY) VALUES ('001', 'CM', 'S1', 'CLIENT000001', '9999', '2024001', 'P1', 'NSE', 'CM', 7, '11-Jan-2024', 'USER');
INSERT INTO exchange_instruments (FIRMNUMBER, EXCHANGE, SEGMENT, SCRIP_CD, SCRIPNAME) VALUES ('001', 'NSE', 'CM', 'S1', 'Scrip one');
INSERT INTO exchange_instruments (FIRMNUMBER, EXCHANGE, SEGMENT, SCRIP_CD, SCRIPNAME) VALUES ('002', 'NSE', 'CM', 'S1', 'Scrip one');
INSERT INTO client_mst (FIRMNUMBER, ACCOUNTNUMBER, ACTIVITYCODE) VALUES ('001', 'CLIENT000001', 'B1');
INSERT INTO CLIENT_PERSONAL_BO_DTLS (CLICODE, DP_CODE, BO_CODE, BO_DPMID) VALUES ('LIENT000001', 'IN30', '123', '1');
INSERT INTO CLIENT_PERSONAL_BO_DTLS (CLICODE, DP_CODE, BO_CODE, BO_DPMID) VALUES ('LIENT000001', 'IN31', '456', '2');
INSERT INTO imposed_payin_summ_v10 (FIRMNUMBER, CLIENT_CODE, EXCHANGE, SEGMENT, SCRIP_CD, SETTM_ID, QTY, SUBMITTED_DATE, ECONFIRM_STATUS) VALUES ('001', 'CLIENT000001', 'NSE', 'CM', 'S1', '2024001', 3, '09-Jan-2024', 'Y');
INSERT INTO imposed_payin_summ_v10 (FIRMNUMBER, CLIENT_CODE, EXCHANGE, SEGMENT, SCRIP_CD, SETTM_ID, QTY, SUBMITTED_DATE, ECONFIRM_STATUS) VALUES ('001', 'CLIENT000001', 'NSE', 'CM', 'S1', '2024001', 4, '09-Jan-2024', 'N');
INSERT INTO imposed_payin_summ_v10 (FIRMNUMBER, CLIENT_CODE, EXCHANGE, SEGMENT, SCRIP_CD, SETTM_ID, QTY, SUBMITTED_DATE, ECONFIRM_STATUS) VALUES ('002', 'CLIENT000001', 'NSE', 'CM', 'S1', '2024001', 9, '09-Jan-2024', 'Y');
";

        private static DataTable Holding(Velmera.branomex toSession, string tcExchange, int tnEconfirm) =>
            new AldeRia.branomex().beneficiaryholding(1, 8, "", "", new DateTime(2024, 1, 31), "", "", "", tcExchange == null ? 1 : 0, tcExchange ?? "", "", 0, "",
                new DateTime(2024, 1, 5), new DateTime(2024, 1, 1), toSession, tnEconfirm);

        [Fact]
        public void beneficiaryholding_sums_the_dp_movements_and_the_firms_confirmed_payins()
        {
            Velmera.branomex loSession = TestSession.Open(mcHoldings);
            DataTable loTable = Holding(loSession, "'NSE|BSE'", 1);
            Assert.Equal(new[] { "2024001~NSE~CM", "2024001~P1~NSE~CM" }, TestSession.Column(loTable, "SETID"));
            Assert.Equal(new[] { "3", "15" }, TestSession.Column(loTable, "DPMQINCQTY"));
            Assert.Equal("IN30123,IN31456", loTable.Rows[0]["MISNAME"]);
            Assert.Equal("Records retrieved Successfully .2", loSession.gcErrormessage);
        }

        [Fact]
        public void beneficiaryholding_keeps_the_unconfirmed_payins_apart_and_the_branch_scope()
        {
            Velmera.branomex loSession = TestSession.Open(mcHoldings);
            Assert.Equal(new[] { "4", "15" }, TestSession.Column(Holding(loSession, null, 2), "DPMQINCQTY"));
            loSession.gcConn.Open();
            loSession.gcBranchid = "H2";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B2", "B3", "" };
            Assert.Equal(new[] { "4" }, TestSession.Column(Holding(loSession, null, 2), "DPMQINCQTY"));
            loSession.gcConn.Open();
            loSession.gcBranchid = "HO";
            Assert.Equal(new[] { "3" }, TestSession.Column(Holding(loSession, "'BSE'", 1), "DPMQINCQTY"));
        }
    }
}
