/*
 * Checks AldeRia.branomex.getSettlementmaster, which looks up settlements by exchange, book type,
 * number or date, using firm 001 rows with firm-002 counterparts. The Settlements helper fixes
 * exchange NSE and a first argument of 0, and passes the mode, book type, settlement number and
 * date. It uses the imported TestSession members unqualified. The tests cover finding the
 * settlement that holds a date, finding one by number, and the messages left in gcErrormessage
 * when an input is missing or nothing matches.
 */
using System;
using System.Data;
using Xunit;
using static Sydalia.Tests.TestSession;

namespace Sydalia.Tests
{
    public class SettlementmasterTests
    {
        /// <summary>
        /// Settlement 2024102 spans two days and, together with 2024901 of type 'A', covers the
        /// same date. Firm 002 has its own book type name and a settlement with the same number
        /// 2024102, so firm scoping decides which of the two a lookup returns.
        /// </summary>
        private const string mcSettlements = @"
INSERT INTO BOOKTYPEMASTER (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, DESCRIPTION, SHORTNAME, ACTIVE) VALUES ('001', 'NSE', 'RL', 'Rolling settlement', 'Rolling', 'Y');
INSERT INTO BOOKTYPEMASTER (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, DESCRIPTION, SHORTNAME, ACTIVE) VALUES ('002', 'NSE', 'RL', 'Rolling of firm 002', 'Rolling2', 'Y');
INSERT INTO SETTLEMENTMASTER (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, SETTLEMENTNUMBER, SETTLEMENTTYPE, STARTDATE, ENDDATE, PAYINDATE, PAYOUTDATE) VALUES ('001', 'NSE', 'RL', 2024101, 'N', '01-Jul-2024', '01-Jul-2024', '02-Jul-2024', '03-Jul-2024');
INSERT INTO SETTLEMENTMASTER (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, SETTLEMENTNUMBER, SETTLEMENTTYPE, STARTDATE, ENDDATE, PAYINDATE, PAYOUTDATE) VALUES ('001', 'NSE', 'RL', 2024102, 'N', '02-Jul-2024', '03-Jul-2024', '04-Jul-2024', '05-Jul-2024');
INSERT INTO SETTLEMENTMASTER (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, SETTLEMENTNUMBER, SETTLEMENTTYPE, STARTDATE, ENDDATE, PAYINDATE, PAYOUTDATE) VALUES ('001', 'NSE', 'RL', 2024901, 'A', '03-Jul-2024', '03-Jul-2024', '05-Jul-2024', '06-Jul-2024');
INSERT INTO SETTLEMENTMASTER (FIRMNUMBER, EXCHANGECODE, BOOKTYPECODE, SETTLEMENTNUMBER, SETTLEMENTTYPE, STARTDATE, ENDDATE) VALUES ('002', 'NSE', 'RL', 2024102, 'N', '02-Jul-2024', '03-Jul-2024');
";

        /// <summary>
        /// Every call goes to exchange NSE with 0 as the first argument; only the mode, book type,
        /// number and date vary.
        /// </summary>
        private static DataTable Settlements(Velmera.branomex toSession, int tnMode, string tcBook, int tnSettlement, DateTime tdDate) =>
            new AldeRia.branomex().getSettlementmaster(0, tnMode, "NSE", tcBook, tnSettlement, tdDate, toSession);

        [Fact]
        public void getSettlementmaster_finds_the_normal_settlement_holding_a_date()
        {
            Velmera.branomex loSession = Open(mcSettlements);
            // Mode 6 takes the 'N' settlement whose start and end dates hold the date. 2024901
            // covers the date too but is of type 'A'.
            DataTable loTable = Settlements(loSession, 6, "RL", 0, new DateTime(2024, 7, 3));
            Assert.Equal(new[] { "2024102" }, Column(loTable, "SETTLEMENTNUMBER"));
            // BOOKTYPENAME is firm 001's description, not firm 002's.
            Assert.Equal(new[] { "Rolling settlement" }, Column(loTable, "BOOKTYPENAME"));
            // FROMDT comes back as dd/MM/yyyy text.
            Assert.Equal(new[] { "02/07/2024" }, Column(loTable, "FROMDT"));
            Assert.Equal("OK:1", loSession.gcErrormessage);
            // Mode 11 admits both types, giving the normal settlement and the 'A' one.
            Assert.Equal(new[] { "2024102", "2024901" }, Column(Settlements(loSession, 11, "RL", 0, new DateTime(2024, 7, 3)), "SETTLEMENTNUMBER"));
            // Mode 1 returns three rows, matching the three 'N' settlements of both firms, each
            // with its own firm's book type name.
            Assert.Equal(new[] { "Rolling settlement", "Rolling settlement", "Rolling of firm 002" }, Column(Settlements(loSession, 1, "RL", 0, DateTime.MinValue), "BOOKTYPENAME"));
        }

        [Fact]
        public void getSettlementmaster_finds_a_settlement_by_its_number()
        {
            Velmera.branomex loSession = Open(mcSettlements);
            // Mode 5 finds a normal settlement by number, and mode 10 finds the type 'A' one.
            Assert.Equal(new[] { "2024101" }, Column(Settlements(loSession, 5, "RL", 2024101, DateTime.MinValue), "SETTLEMENTNUMBER"));
            Assert.Equal(new[] { "2024901" }, Column(Settlements(loSession, 10, "RL", 2024901, DateTime.MinValue), "SETTLEMENTNUMBER"));
            // An empty book type gives a null result and a message asking for both exchange and
            // book type.
            Assert.Null(Settlements(loSession, 5, "", 2024101, DateTime.MinValue));
            Assert.Equal("Exchange and book type are needed to list their settlements.", loSession.gcErrormessage);
        }

        [Fact]
        public void getSettlementmaster_names_the_book_type_when_no_settlement_is_found()
        {
            Velmera.branomex loSession = Open(mcSettlements);
            // When the number is not found, the message names the book type by its SHORTNAME.
            Assert.Null(Settlements(loSession, 5, "RL", 99, DateTime.MinValue));
            Assert.Equal("No settlement found for NSE Rolling 99 in the settlement master. Check it.", loSession.gcErrormessage);
            // An unknown book type has no name to show, so the code XX itself appears in the
            // message.
            Assert.Null(Settlements(loSession, 5, "XX", 99, DateTime.MinValue));
            Assert.Equal("No settlement found for NSE XX 99 in the settlement master. Check it.", loSession.gcErrormessage);
            // Mode 9 looks up by date, and the message shows the uncovered date as dd/MM/yyyy.
            Assert.Null(Settlements(loSession, 9, "", 0, new DateTime(2024, 8, 15)));
            Assert.Equal("No settlement in the settlement master covers the transaction date of 15/08/2024", loSession.gcErrormessage);
        }
    }
}
