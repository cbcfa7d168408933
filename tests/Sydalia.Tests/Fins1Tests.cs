using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Sydalia.Tests
{
    /// <summary>Financial statements I: financialstatement.financestmt jobs J078-J083.</summary>
    public class Fins1Tests
    {
        // The client list is firm-prefixed (<firm>partymaster): an Oracle table name starts with a letter.
        private const string mcDigitalclients = @"
CREATE TABLE LD1partymaster (partycode VARCHAR2(15));
INSERT INTO LD1partymaster (partycode) VALUES ('C1');
INSERT INTO LD1partymaster (partycode) VALUES ('C2');
INSERT INTO par_basic (partycode, ucc, shortname, mode_of_op, ac, acctype, obtype, openingdr, address1, city, phoneno1, email1, hiscreated, exchange, subbroker) VALUES ('C1', 'U1', 'Zeta', 'SINGLE', '1', 'C', 'D', 100, 'A1', 'Pune', '111', 'c1@x', '01-Apr-2024', 'NSE', 'SB1');
INSERT INTO par_basic (partycode, ucc, shortname, mode_of_op, ac, acctype, obtype, openingdr, address1, city, phoneno1, email1, hiscreated, exchange, subbroker) VALUES ('C2', 'U2', 'Alpha', 'SINGLE', '1', 'P', 'D', 0, 'A2', 'Goa', '222', 'c2@x', NULL, 'BSE', 'SB2');
INSERT INTO par_basic (partycode, ucc, shortname, mode_of_op, ac, acctype, obtype, openingdr, address1, city, phoneno1, email1, hiscreated, exchange, subbroker) VALUES ('C3', 'U3', 'Mid', 'PENDING', '1', 'C', 'D', 0, 'A3', 'Goa', '333', 'c3@x', '01-Apr-2024', 'NSE', 'SB2');
INSERT INTO par_history (pcode, tdt, exchange, subbroker) VALUES ('U1', '10-Apr-2024', 'NSE', 'SB1');
";

        private static Velmera.branomex Digitalsession(string tcBranchid = "HO")
        {
            Velmera.branomex loSession = TestSession.Open(mcDigitalclients);
            loSession.gcFirmnumber = "LD1";
            loSession.gcBranchid = tcBranchid;
            loSession.gcBranchcode = "SB1";
            return loSession;
        }

        [Fact]
        public void Financedigitalclifilter_lists_the_statement_clients_with_their_pdf_names()
        {
            Velmera.branomex loSession = Digitalsession();
            DataTable loTable = new financialstatement.financestmt().Financedigitalclifilter(loSession, "", 1, new DateTime(2024, 4, 1), new DateTime(2024, 4, 5), 0, 1, "", "OMNE", "/st", null, 0, "", 0, 0, 0);
            Assert.Equal(new[] { "C1", "C1", "C2", "C3" }, TestSession.Column(loTable, "partycode"));
            Assert.Equal("/st/C2_2024-04-05_C2.pdf", loTable.Rows[2]["pdfname"]);
            Assert.Equal("Digital", loTable.Rows[0]["filetype"]);
            Assert.Equal("Pune", loTable.Rows[0]["city"]);
        }

        [Fact]
        public void Financedigitalclifilter_margin_modes_merge_margin_clients_and_keep_the_branch_and_exchange_filters()
        {
            Velmera.branomex loSession = Digitalsession("01");
            DataTable loMargin = new financialstatement.financestmt().Financedigitalclifilter(loSession, "", 2, new DateTime(2024, 4, 1), new DateTime(2024, 4, 5), 0, 2, "", "", "/st", null, 1, "'NSE'", 1, 0, 0);
            Assert.Equal(new[] { "C1" }, TestSession.Column(loMargin, "partycode").Distinct());
            Assert.Equal("Margin", loMargin.Rows[0]["filetype"]);
            loSession = Digitalsession();
            DataTable loOther = new financialstatement.financestmt().Financedigitalclifilter(loSession, "", 1, new DateTime(2024, 4, 1), new DateTime(2024, 4, 5), 0, 3, "", "", "/st", null, 0, "", 1, 1, 0);
            Assert.Equal(new[] { "C1", "C2" }, TestSession.Column(loOther, "partycode").Distinct());
        }
    }
}
