/*
 * Builds Oracle report queries over PNETLIQADDON tables and fills DataTables from them, using the
 * connection, firm number, adapter slot and error-message field held on the passed loVelmera
 * object. Clientscripbrokerage picks one of three SQL texts by tnAngleselection, binds a start and
 * end timestamp, fills a table and returns it. getfamilysegactivate reads the brokerage
 * rate-charge master for the firm. Both expect gcConn to be open on entry and close it on every
 * path that finds it open, so the caller must reopen it before the next call. On failure they
 * return null and leave the reason in gcErrormessage.
 */
namespace AldeRia
{
    using Velmera;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using Oracle.ManagedDataAccess.Client;
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.Reflection;
    using System.Text.RegularExpressions;
    
    public partial class branomex
    {
        /// <summary>
        /// Returns grouped transaction rows whose B.CREATIONTMESTAMP lies between tdStartdate and
        /// tdEnddate, both ends included, for the firm in loVelmera.gcFirmnumber, narrowed further
        /// by the caller's tcMainstring and tcSubstring fragments. tnAngleselection chooses the
        /// query: 4 reads transactions with brokerage types only, 5 also joins client_fund_master
        /// for entity and alternate trader data, and 6 concatenates both with UNION ALL. The result
        /// is null, with gcErrormessage set, when the connection is not open, when a 32-bit process
        /// runs on a 64-bit OS, or when anything inside the try throws.
        /// </summary>
        public  DataTable Clientscripbrokerage(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, string tcMainstring1, string tcBackend, DateTime tdStartdate, DateTime tdEnddate, Velmera.branomex loVelmera)
        {
            // Declared before the try and started empty so that the catch block can pass whatever
            // text was built so far to the error log; it stays empty if the failure happens before
            // the switch runs.
            string lcSqlstmt = string.Empty;
            DataTable loBrokeragereportdt;
            string lcProcessname;
            try
            {
                // Connection state is checked before anything else. Nothing is closed on this path
                // because the connection is not open, and the method falls through to return null
                // with the message set here.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Unable to Connect to pNetLiq Database";
                    loBrokeragereportdt = null;
                }
                else
                {
                    // Only the combination of a 64-bit OS and a 32-bit process is refused; a
                    // 64-bit process, or any process on a 32-bit OS, continues. The refusal path
                    // closes the open connection itself, because it returns null without reaching
                    // the close that follows Fill.
                    if ((Environment.Is64BitOperatingSystem == true) &&
                        (Environment.Is64BitProcess == false))
                    {
                        loVelmera.gcErrormessage = "Please choose \"Run as 64-Bit Executable\" option from the Configuration";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        loBrokeragereportdt = null;
                    }
                    else
                    {
                        // The table is created only on the path that runs a query. If Fill or
                        // anything after it throws, the catch block replaces this reference with
                        // null, so a partly filled table is never returned.
                        loBrokeragereportdt = new DataTable();
                        // Each case appends to the still-empty lcSqlstmt. A tnAngleselection other
                        // than 4, 5 or 6 matches no case, so no query text is built and the empty
                        // string is what gets handed to the adapter below.
                        switch (tnAngleselection)
                        {
                            case 4:
                                // Outer projection for the case-4 query: it reads from the grouped
                                // inner query aliased A and renames its columns to the report's
                                // names, wrapping AGENTNAME, COMMTYPECHARGE and COMMRATE in NVL.
                                // Case 6 repeats this same list in its first branch with one extra
                                // column, so a change to the columns here has to be made there
                                // too.
                                lcSqlstmt = lcSqlstmt + "SELECT NVL(AGENTNAME,'') AGENTNAME," +
                                        "FIRM_NO FIRMNUMBER," +
                                        "CLI_CODE TRADER," +
                                        "ORDNO," +
                                        "TRANSACTION_CATEGORY TYPE," +
                                        "EXCHANGE TRD_ON," +
                                        "BUY_SEC ," +
                                        "ORIG_PRICE ORIGPRICE," +
                                        "SHARED_PCT SHAREDPCT, " +
                                        "SATDATE," +
                                        "INITIALSHARES ACCEPT_SHARES,";
                                // POSTTOTAVSHARES from the inner query is published under the name
                                // POSTTOTACCEPTEDSHARES.
                                lcSqlstmt = lcSqlstmt + "POSTTOTAVSHARES POSTTOTACCEPTEDSHARES,";
                                lcSqlstmt = lcSqlstmt + "EMP_ID TRADER," +
                                        "NVL(TRADERNAME,'') TRADERNAME," +
                                        "PRINCIPAL ,";
                                lcSqlstmt = lcSqlstmt + "BROKERAGE BROKERAGE,";
                                lcSqlstmt = lcSqlstmt + "CURRENCY CURRENCY," +
                                        "BUY_SELL CURRENCYCODE ," +
                                        "SENT SENT," +
                                        "RECEIVED RECEIVED," +
                                        "DELIVERED DELIVERED,";
                                // fc_expiry_date and fc_incr_decr arrive from the inner query
                                // already NVL-wrapped to a single space, so ML_EXPIRY and TICK
                                // hold ' ' rather than null when the source is empty.
                                lcSqlstmt = lcSqlstmt + " CLIENTNAME,UPDATETIME,fc_expiry_date AS ML_EXPIRY, fc_incr_decr AS TICK," +
                                        "REMARKS AS ORDER_REMARKS ,";
                                lcSqlstmt = lcSqlstmt + "cliordref AS CLIENTORDERREFNO," +
                                        "INITAUTHID AUTH ," +
                                        "op_code AS OWNER,";
                                lcSqlstmt = lcSqlstmt + "ml_fund_code AS ML_FUNDCODE," +
                                        "CREATEDBY AS CREATEDUSER," +
                                        "MODIFIEDBY AS MODIFIEDUSER," +
                                        "customer_acct_type AS ACCTTYPE," +
                                        "MIC AS MIC," +
                                        "NVL(COMMTYPECHARGE,0) AS COMMTYPECHARGE," +
                                        "NVL(COMMRATE,0) AS COMMRATE," +
                                        "CANCEL_ORDER_FLAG AS CANCEL_ORDER_FLAG " +
                                        ",ISSUE_CODE   from (";
                                // Scalar subquery for the agent name: the EMPLOYEE_MASTER row
                                // whose employee_number equals B.OPEN_REP and whose tran_type_REP
                                // is 'AGNT'. It gives null when there is no match and raises an
                                // Oracle error, which lands in the catch, if more than one row
                                // matches. Because it refers to OPEN_REP, open_rep has to stay in
                                // the GROUP BY list.
                                lcSqlstmt = lcSqlstmt + "select ((SELECT employee_name FROM PNETLIQADDON.EMPLOYEE_MASTER S where  S.employee_number=B.OPEN_REP AND S.tran_type_REP= 'AGNT' ) ) AGENTNAME ,";
                                lcSqlstmt = lcSqlstmt + "TRANID,";
                                lcSqlstmt = lcSqlstmt + "firm_number FIRM_NO,";
                                lcSqlstmt = lcSqlstmt + "ISSUE_CODE,";
                                lcSqlstmt = lcSqlstmt + "fc_remarks REMARKS, ";
                                lcSqlstmt = lcSqlstmt + " ORDNO,";
                                lcSqlstmt = lcSqlstmt + "INITAUTHID,";
                                lcSqlstmt = lcSqlstmt + "b.op_code, ";
                                lcSqlstmt = lcSqlstmt + "cliordref ,b.cli_code,";
                                lcSqlstmt = lcSqlstmt + "trader TRADER ," +
                                        "TRANSACTION_CATEGORY TRANSACTION_CATEGORY," +
                                        "EXCHANGE EXCHANGE," +
                                        "BUY_SEC BUY_SEC," +
                                        "orig_price ORIG_PRICE, ";
                                // EMP_ID and TRADERNAME look up B.TRADER among 'TRDR' employees.
                                // EMP_ID is the matched employee_number, which by the join
                                // condition equals B.TRADER, so it is either the trader code
                                // itself or null when no such employee exists. B.TRADER has to
                                // appear in GROUP BY for these subqueries to be legal.
                                lcSqlstmt = lcSqlstmt + "shared_pct SHARED_PCT," +
                                        "SATDATE SATDATE," +
                                        "(SELECT employee_number FROM PNETLIQADDON.EMPLOYEE_MASTER S WHERE S.employee_number= B.TRADER AND S.tran_type= 'TRDR' ) EMP_ID ," +
                                        "(SELECT employee_name FROM PNETLIQADDON.EMPLOYEE_MASTER S WHERE S.employee_number= B.TRADER AND S.tran_type= 'TRDR' ) TRADERNAME,";
                                lcSqlstmt = lcSqlstmt + "PRINCIPAL, ";
                                // The NVL forms used here are repeated word for word in GROUP BY;
                                // Oracle matches grouped expressions by their text, so changing
                                // one without the other makes the statement fail.
                                lcSqlstmt = lcSqlstmt + "NVL(fc_expiry_date,' ') fc_expiry_date,  NVL(fc_incr_decr,' ') fc_incr_decr , ";
                                // APPLIEDCOMMRATEVALUE is turned into text with three integer
                                // places and six decimals, so 0.25 becomes '0.250000' padded with
                                // a leading blank. Oracle renders a value with more than three
                                // integer digits as a row of '#' characters under this mask, and
                                // BROKERAGE reaches the DataTable as a string, not a number.
                                lcSqlstmt = lcSqlstmt + "TO_CHAR(APPLIEDCOMMRATEVALUE, '990.999999') BROKERAGE,";
                                lcSqlstmt = lcSqlstmt + "b.CURRENCY CURRENCY,";
                                lcSqlstmt = lcSqlstmt + "b.fund_code  ml_fund_code,";
                                // Buy rows ('B') report the summed INITIAL_SHARES; every other
                                // buy_sell value reports 0. buy_sell is a grouping column, so
                                // within one group the CASE sees a single value.
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN SUM(INITIAL_SHARES) ELSE 0  END) INITIALSHARES,";
                                // For buys, accepted shares are initial minus the difference of
                                // returns and pendings. With sums of 1000 initial, 200 returned
                                // and 50 pending the result is 1000 - (200 - 50) = 850; sells get
                                // 0. If any of the three sums is null the whole expression is
                                // null.
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN (SUM(INITIAL_SHARES) - (SUM(RETURN_SHARES) - SUM(PENDING_SHARES))) ELSE 0  END) POSTTOTAVSHARES,";
                                lcSqlstmt = lcSqlstmt + "BUY_SELL BUY_SELL,";
                                // SENT, RECEIVED and DELIVERED split quantities by side: a sell
                                // group with 300 initial and 280 final post-trade shares gives
                                // SENT 300, RECEIVED 0, DELIVERED 280, while a buy group with 300
                                // initial gives SENT 0, RECEIVED 300, DELIVERED 0. RECEIVED
                                // therefore always equals INITIALSHARES.
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='S' THEN SUM(INITIAL_SHARES) ELSE 0  END) SENT,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN SUM(INITIAL_SHARES) ELSE 0  END) RECEIVED,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN 0 ELSE SUM(FINAL_POSTRADE_SHARES)  END) DELIVERED ,";
                                lcSqlstmt = lcSqlstmt + " CASE WHEN POSTTRADE_STATUS_FLAG='2' THEN TOTAL_POSTTRADE_SHARES-updated_posttrade_shares ELSE CASE WHEN POSTTRADE_STATUS_FLAG NOT IN('2','3','4') THEN TOTAL_POSTTRADE_SHARES ELSE 0  END  END  TOTAVSHARES,";
                                lcSqlstmt = lcSqlstmt + "CLIENT_NAME CLIENTNAME,";
                                lcSqlstmt = lcSqlstmt + "B.CREATIONTMESTAMP UPDATETIME,";
                                lcSqlstmt = lcSqlstmt + "B.CREATEDBY,";
                                lcSqlstmt = lcSqlstmt + "B.MODIFIEDBY,";
                                // The unqualified customer_acct_type is preferred and the
                                // brokerage_types value is the fallback; case 5 uses the opposite
                                // order, so the two queries can report different ACCTTYPE values
                                // for the same transaction.
                                lcSqlstmt = lcSqlstmt + "nvl(customer_acct_type,nvl(ia_brokerage_types.customer_acct_type,'')) customer_acct_type, ";
                                // The rate is rounded to four decimals after nulls become 0:
                                // 0.123456 becomes 0.1235. COMMTYPECHARGE is passed through and
                                // gets its NVL in the outer select.
                                lcSqlstmt = lcSqlstmt + "B.MIC,round(nvl(commratevalue,0),4) COMMRATE,COMMTYPECHARGE,";
                                // trader_status_flag '5' is reported as CANCEL_ORDER_FLAG 'Y';
                                // every other value, including null, gives 'N'.
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN trader_status_flag = '5' THEN 'Y' ELSE 'N' END) AS CANCEL_ORDER_FLAG";
                                // Old-style comma joins: order_master is inner-joined through the
                                // WHERE clause below, while brokerage_types is outer-joined
                                // through the (+) markers, so a transaction without a matching
                                // brokerage type is kept with that table's columns null.
                                lcSqlstmt = lcSqlstmt + " FROM PNETLIQADDON.INWARD_TRANSACTION_DETAILS b ,PNETLIQADDON.order_master ia_orders,PNETLIQADDON.brokerage_types ia_brokerage_types  ";
                                // :3 and :4 are named placeholders bound by name to tdStartdate
                                // and tdEnddate after the switch. Both comparisons are inclusive,
                                // so a row stamped exactly at either bound is returned.
                                lcSqlstmt = lcSqlstmt + " WHERE B.CREATIONTMESTAMP >= :3";
                                lcSqlstmt = lcSqlstmt + " AND B.CREATIONTMESTAMP <= :4 ";
                                // The firm number is placed as a quoted literal, and the caller's
                                // tcMainstring and tcSubstring are appended verbatim right after
                                // it. The next fragment begins with "AND" and no leading space, so
                                // the combined caller text must be empty or be complete conditions
                                // that begin with their own AND and end with a space, for example
                                // " AND b.cli_code='C1' ".
                                lcSqlstmt = lcSqlstmt + " AND b.firm_number='" + loVelmera.gcFirmnumber + "' " + tcMainstring + tcSubstring;
                                // Keeps rows whose QUANTITY_ORDER_FLAG is not 'Y' (null counts as
                                // 'N') and whose trader_status_flag is not '5', or rows flagged
                                // 'Y' with status '5' whose initial shares equal final post-trade
                                // shares. A null trader_status_flag fails the <> test, so such
                                // rows can only pass through the second branch, which they also
                                // fail.
                                lcSqlstmt = lcSqlstmt + "AND ( b.trade_balance_status='0' OR b.trade_balance_status ='4') AND ((nvl(QUANTITY_ORDER_FLAG,'N') <> 'Y' and trader_status_flag<>'5') " +
																						"OR (QUANTITY_ORDER_FLAG = 'Y' and trader_status_flag = '5' and initial_shares = final_postrade_shares)) AND ";
                                // Only rows with firm_pnl_flag 'N' pass; cash_trade may be 'Y',
                                // 'N' or null, and any other value removes the row.
                                lcSqlstmt = lcSqlstmt + "firm_pnl_flag='N' AND ";
                                lcSqlstmt = lcSqlstmt + "(cash_trade IN('Y','N') OR cash_trade is null) ";
                                // These two conditions, positive final shares unless the category
                                // is 'CLOSING ORDER' and position_type 'C' or 'EC', appear in case
                                // 4 and the first branch of case 6 only; case 5 and the second
                                // branch of case 6 do not apply them.
                                lcSqlstmt = lcSqlstmt + "AND (FINAL_POSTRADE_SHARES >  0  or  TRANSACTION_CATEGORY ='CLOSING ORDER') " ;
                                lcSqlstmt = lcSqlstmt + "AND position_type IN ('C','EC') ";
                                // Together with the earlier filter, a status '5' row has initial =
                                // final, so this branch also needs RETURN_SHARES = 0: initial 100,
                                // final 100, return 0 passes, while return 10 fails here and the
                                // row survives only if auth_status_flag is '1' or '4', or '2' on a
                                // closing order. A null auth_status_flag becomes 'x' and matches
                                // neither.
                                lcSqlstmt = lcSqlstmt + "AND POSTTRADE_STATUS_FLAG in ( '1','2','3','4') AND ((trader_status_flag='5' and initial_shares = (FINAL_POSTRADE_SHARES + RETURN_SHARES)) or ";
                                lcSqlstmt = lcSqlstmt + "(NVL(auth_status_flag,'x') IN('1','4') OR (NVL(auth_status_flag,'x')='2' AND transaction_category='CLOSING ORDER') )";
                                // Closes the parenthesis opened before trader_status_flag='5' on
                                // the POSTTRADE_STATUS_FLAG line; without it the OR branches would
                                // mix with the join conditions that follow.
                                lcSqlstmt = lcSqlstmt + ")";
                                // Inner join to order_master by order number, keeping only
                                // channels 'IA' and 'C'. A null channel becomes 'N' and is
                                // excluded, as is any transaction with no order_master row.
                                lcSqlstmt = lcSqlstmt + " AND ia_orders.order_no  = b.ordno  AND nvl(ia_orders.order_channel,'N')  IN('IA','C')";
                                // Every brokerage_types condition carries (+), so all of them
                                // belong to the outer join: the is_active 'Y' test only decides
                                // which brokerage row may match and never removes the transaction
                                // itself. The client and fund keys prefer the ia_ codes on the
                                // transaction and fall back to cli_code and fund_code when those
                                // are null.
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.client_code(+)  = nvl(b.ia_client_code,b.cli_code) ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.fund_code(+)  = nvl(b.ia_fund_code,b.fund_code) ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.prodcat(+)  = b.prodcat ";
                                // The MIC key uses ia_additional_info when present and the
                                // transaction's MIC otherwise.
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.mic(+)  = nvl(ia_additional_info,b.MIC) ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.is_active(+)  = 'Y' ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.currency(+) = b.currency ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.asset_class(+) = b.asset_class";
                                // ENTITY_MEMBER_NO must equal entity_no||member_no of the
                                // client_fund_master row for the same client and fund. The
                                // subquery has to return at most one row or Oracle raises an error
                                // that ends in the catch block; when no row exists both sides
                                // become null, the comparison is not true and the row is dropped.
                                lcSqlstmt = lcSqlstmt + " AND NVL(b.ENTITY_MEMBER_NO,'') = nvl((select entity_no||member_no from PNETLIQADDON.CLIENT_FUND_MASTER cfm where cfm.client_code=b.CLI_CODE AND CFM.FUND_CODE=b.FUND_CODE),'') ";
                                // When an active contra_broker_info row exists for the brokerage
                                // account type, the first one found (rownum < 2) must equal
                                // CONTRA_BROKER_CODE. When none exists, NVL substitutes the column
                                // itself, so the test reduces to CONTRA_BROKER_CODE =
                                // CONTRA_BROKER_CODE, which holds for any non-null code and fails
                                // only when the code is null.
                                lcSqlstmt = lcSqlstmt + " AND CONTRA_BROKER_CODE =nvl((select contra_broker_code from PNETLIQADDON.contra_broker_info where broker_code =ia_brokerage_types.customer_acct_type and status_flag='A' and rownum <2),CONTRA_BROKER_CODE) ";
                                // Every non-aggregated column or expression used by the inner
                                // select, including OPEN_REP and TRADER referenced inside the
                                // scalar subqueries, has to be listed here; adding a plain column
                                // to the select list needs a matching entry. TRANID is among the
                                // grouping columns, so sums never combine rows with different
                                // TRANID values.
                                lcSqlstmt = lcSqlstmt + " GROUP BY ordno,";
                                lcSqlstmt = lcSqlstmt + " trader,b.op_code,";
                                lcSqlstmt = lcSqlstmt + " TRANSACTION_CATEGORY,";
                                lcSqlstmt = lcSqlstmt + "NVL(fc_expiry_date,' '), NVL(fc_incr_decr,' '),";
                                lcSqlstmt = lcSqlstmt + "INITAUTHID,";
                                lcSqlstmt = lcSqlstmt + "firm_number,";
                                lcSqlstmt = lcSqlstmt + "ISSUE_CODE,";
                                lcSqlstmt = lcSqlstmt + "fc_remarks,";
                                lcSqlstmt = lcSqlstmt + "cliordref,b.cli_code,";
                                lcSqlstmt = lcSqlstmt + "EXCHANGE,";
                                lcSqlstmt = lcSqlstmt + "BUY_SEC,";
                                lcSqlstmt = lcSqlstmt + "orig_price,";
                                lcSqlstmt = lcSqlstmt + "shared_pct, ";
                                lcSqlstmt = lcSqlstmt + "SATDATE, ";
                                lcSqlstmt = lcSqlstmt + "open_rep,";
                                lcSqlstmt = lcSqlstmt + "PRINCIPAL,";
                                lcSqlstmt = lcSqlstmt + "APPLIEDCOMMRATEVALUE,";
                                lcSqlstmt = lcSqlstmt + "b.CURRENCY,";
                                lcSqlstmt = lcSqlstmt + "b.fund_code,";
                                lcSqlstmt = lcSqlstmt + "BUY_SELL,";
                                lcSqlstmt = lcSqlstmt + "buy_sell,";
                                lcSqlstmt = lcSqlstmt + "TRANID,";
                                lcSqlstmt = lcSqlstmt + "posttrade_status_flag,";
                                lcSqlstmt = lcSqlstmt + "TOTAL_POSTTRADE_SHARES,";
                                lcSqlstmt = lcSqlstmt + "FINAL_POSTRADE_SHARES,";
                                lcSqlstmt = lcSqlstmt + "updated_posttrade_shares,";
                                lcSqlstmt = lcSqlstmt + "RETURN_SHARES,";
                                lcSqlstmt = lcSqlstmt + "PENDING_SHARES,";
                                lcSqlstmt = lcSqlstmt + "CLIENT_NAME,";
                                lcSqlstmt = lcSqlstmt + "trader_status_flag,";
                                lcSqlstmt = lcSqlstmt + "B.CREATIONTMESTAMP,";
                                lcSqlstmt = lcSqlstmt + "B.CREATEDBY,";
                                lcSqlstmt = lcSqlstmt + "B.MODIFIEDBY,";
                                lcSqlstmt = lcSqlstmt + " customer_acct_type,";
                                lcSqlstmt = lcSqlstmt + "B.MIC,commratevalue,commtype, COMMTYPECHARGE";
								lcSqlstmt = lcSqlstmt + ",quantity_order_flag,trader_status_flag";
                                // Closes the inner query and names it A, which is the source the
                                // outer projection reads from.
                                lcSqlstmt = lcSqlstmt + " ) A";
                                break;
                            case 5:
                                // The agent name is shown alone when ENTITYORPARENTID equals
                                // AGENTid, the f.alt_trdr_id aliased agentid in the inner query;
                                // otherwise the alternate trader id is appended after a dash, so
                                // name 'X' with ALTTRADERID 'T1' gives 'X-T1'. If either id is
                                // null the comparison is not true and the suffixed form is used.
                                lcSqlstmt = lcSqlstmt + "SELECT " +
                            "CASE WHEN ENTITYORPARENTID=AGENTid THEN NVL(AGENTNAME,'') ELSE  NVL(AGENTNAME,'')||'-'|| NVL(ALTTRADERID,'') END AGENTNAME," +
                            "FIRM_NO FIRMNUMBER," +
                            "CLI_CODE TRADER," +
                            "ORDNO," +
                            "TRANSACTION_CATEGORY TYPE," +
                            "EXCHANGE TRD_ON," +
                            "BUY_SEC ," +
                            "ORIG_PRICE ORIGPRICE," +
                            "SHARED_PCT SHAREDPCT, " +
                            "SATDATE," +
                            "INITIALSHARES ACCEPT_SHARES,";
                                lcSqlstmt = lcSqlstmt + "POSTTOTAVSHARES POSTTOTACCEPTEDSHARES,";
                                lcSqlstmt = lcSqlstmt + "EMP_ID TRADER," +
                                        "EMPLOYEENAME TRADERNAME," +
                                        "PRINCIPAL ,";
                                lcSqlstmt = lcSqlstmt + "BROKERAGE BROKERAGE,";
                                lcSqlstmt = lcSqlstmt + "CURRENCY CURRENCY," +
                                        "BUY_SELL CURRENCYCODE ," +
                                        "SENT SENT," +
                                        "RECEIVED RECEIVED," +
                                        "DELIVERED DELIVERED,";
                                lcSqlstmt = lcSqlstmt + " CLIENTNAME,UPDATETIME,fc_expiry_date AS ML_EXPIRY, fc_incr_decr AS TICK," +
                                        "REMARKS AS ORDER_REMARKS ,";
                                lcSqlstmt = lcSqlstmt + "cliordref AS CLIENTORDERREFNO," +
                                        "INITAUTHID AUTH ,";
                                lcSqlstmt = lcSqlstmt + "op_code AS OWNER,";
                                lcSqlstmt = lcSqlstmt + "ml_fund_code AS ML_FUNDCODE," +
                                        "CREATEDBY AS CREATEDUSER," +
                                        "MODIFIEDBY AS MODIFIEDUSER," +
                                        "customer_acct_type AS ACCTTYPE," +
                                        "MIC AS MIC," +
                                        "NVL(COMMTYPECHARGE,0) AS COMMTYPECHARGE," +
                                        "NVL(COMMRATE,0) AS COMMRATE," +
                                        "NVL(ALTTRADERID,'') AS EMPLOYEEID," +
                                        "CANCEL_ORDER_FLAG AS CANCEL_ORDER_FLAG " +
                                        ",ISSUE_CODE   from (";
                                // Same agent lookup on OPEN_REP as in case 4, including the need
                                // for open_rep in GROUP BY.
                                lcSqlstmt = lcSqlstmt + "select ((SELECT employee_name FROM PNETLIQADDON.EMPLOYEE_MASTER S where  S.employee_number=B.OPEN_REP AND  S.tran_type_REP= 'AGNT' ) ) AGENTNAME ,";
                                lcSqlstmt = lcSqlstmt + "TRANID,";
                                lcSqlstmt = lcSqlstmt + "b.firm_number FIRM_NO,";
                                lcSqlstmt = lcSqlstmt + "ISSUE_CODE,";
                                lcSqlstmt = lcSqlstmt + "fc_remarks REMARKS, ";
                                lcSqlstmt = lcSqlstmt + " ORDNO,";
                                lcSqlstmt = lcSqlstmt + "INITAUTHID,";
                                lcSqlstmt = lcSqlstmt + "b.op_code, ";
                                // The client name is taken from ia_customers for the client code
                                // of the first client_fund_master row with the same fund and firm;
                                // max(name) collapses several customer rows into one value, and
                                // the transaction's own client_name is used when nothing is found.
                                // Because client_name appears in this expression, it is added to
                                // this case's GROUP BY.
                                lcSqlstmt = lcSqlstmt + "cliordref ,b.cli_code," +
                                        "NVL((SELECT max(name) from pnetliqaddon.ia_customers where cli_code = (select cli_code from pnetliqaddon.client_fund_master where fund_code = b.fund_code and firm_number = b.firm_number and rownum = 1)),client_name) clientname ,";
                                lcSqlstmt = lcSqlstmt + "trader TRADER ," +
                                        "TRANSACTION_CATEGORY TRANSACTION_CATEGORY," +
                                        "EXCHANGE EXCHANGE," +
                                        "BUY_SEC BUY_SEC," +
                                        "orig_price ORIG_PRICE, ";
                                // Unlike case 4, a trader with no 'TRDR' employee row falls back
                                // to E.ALT_TRDR_ID, and that same id then fills both EMP_ID and
                                // EMPLOYEENAME.
                                lcSqlstmt = lcSqlstmt + "shared_pct SHARED_PCT," +
                                        "SATDATE SATDATE," +
                                        "nvl((SELECT employee_number FROM PNETLIQADDON.EMPLOYEE_MASTER S WHERE S.employee_number= B.TRADER AND S.tran_type= 'TRDR' ) ,E.ALT_TRDR_ID) EMP_ID ," +
                                        "nvl((SELECT employee_name FROM PNETLIQADDON.EMPLOYEE_MASTER S WHERE S.employee_number= B.TRADER AND S.tran_type= 'TRDR' ) ,E.ALT_TRDR_ID) EMPLOYEENAME,";
                                lcSqlstmt = lcSqlstmt + "PRINCIPAL, ";
                                lcSqlstmt = lcSqlstmt + "NVL(fc_expiry_date,' ') fc_expiry_date,  NVL(fc_incr_decr,' ') fc_incr_decr , ";
                                lcSqlstmt = lcSqlstmt + "TO_CHAR(APPLIEDCOMMRATEVALUE, '990.999999') BROKERAGE,";
                                lcSqlstmt = lcSqlstmt + "b.CURRENCY CURRENCY,";
                                lcSqlstmt = lcSqlstmt + "b.fund_code  ml_fund_code,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN SUM(INITIAL_SHARES) ELSE 0  END) INITIALSHARES,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN (SUM(INITIAL_SHARES) - (SUM(RETURN_SHARES) - SUM(PENDING_SHARES))) ELSE 0  END) POSTTOTAVSHARES,";
                                lcSqlstmt = lcSqlstmt + "BUY_SELL BUY_SELL,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='S' THEN SUM(INITIAL_SHARES) ELSE 0  END) SENT,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN SUM(INITIAL_SHARES) ELSE 0  END) RECEIVED,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN 0 ELSE SUM(FINAL_POSTRADE_SHARES)  END) DELIVERED ,";
                                lcSqlstmt = lcSqlstmt + "CASE WHEN POSTTRADE_STATUS_FLAG='2' THEN TOTAL_POSTTRADE_SHARES-updated_posttrade_shares ELSE CASE WHEN POSTTRADE_STATUS_FLAG NOT IN('2','3','4') THEN TOTAL_POSTTRADE_SHARES ELSE 0  END  END  TOTAVSHARES,";
                                lcSqlstmt = lcSqlstmt + "B.CREATIONTMESTAMP UPDATETIME,";
                                lcSqlstmt = lcSqlstmt + "B.CREATEDBY,";
                                lcSqlstmt = lcSqlstmt + "B.MODIFIEDBY,";
                                // Brokerage-type account type first, then the unqualified
                                // customer_acct_type; this order is the reverse of cases 4 and 6's
                                // first branch, and GROUP BY repeats the exact expression.
                                lcSqlstmt = lcSqlstmt + "nvl(ia_brokerage_types.customer_acct_type,nvl(customer_acct_type,'')) customer_acct_type, ";
                                lcSqlstmt = lcSqlstmt + "B.MIC,round(nvl(commratevalue,0),4) COMMRATE,COMMTYPECHARGE,";
                                // entityorparentid is carried up to the outer select, where it is
                                // compared with agentid to build AGENTNAME.
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN trader_status_flag = '5' THEN 'Y' ELSE 'N' END) AS CANCEL_ORDER_FLAG,b.entityorparentid";
                                // enable_order_transfer is 'Y' only when the client-fund row has
                                // the flag 'Y' and the transaction's location_code equals either
                                // its ECN or ML location code; a null location_code or a missing e
                                // row gives 'N'.
                                lcSqlstmt = lcSqlstmt + ",E.ALT_TRDR_ID as alttraderid " +
                                        ",e.entity_name,e.alt_trdr_id,f.entity_name agenname,f.alt_trdr_id agentid ,case when e.enable_order_transfer = 'Y' and (b.location_code = e.ECN_LOCATIONCODE or b.location_code = e.ML_LOCATIONCODE) then 'Y' else 'N' end as enable_order_transfer ";
                                // Two inline views over client_fund_master: e gives the
                                // client-fund details for the transaction's own client and fund,
                                // and f exposes member_no||entity_no as agentid together with that
                                // row's alternate trader id and entity name.
                                lcSqlstmt = lcSqlstmt + " FROM PNETLIQADDON.INWARD_TRANSACTION_DETAILS b ,PNETLIQADDON.order_master ia_orders,PNETLIQADDON.brokerage_types ia_brokerage_types," +
                                        "(select client_code,fund_code,firm_number,entity_no,member_no,entity_name,nvl(alt_trdr_id,'')alt_trdr_id,enable_order_transfer,ECN_LOCATIONCODE,ML_LOCATIONCODE from pnetliqaddon.client_fund_master)e," +
                                        "(select member_no||entity_no agentid, alt_trdr_id, entity_name from pnetliqaddon.client_fund_master)f ";
                                // e is outer-joined on client and fund code and f is outer-joined
                                // on the contra broker code, so transactions without client-fund
                                // or agent rows are kept. Every f row whose member_no||entity_no
                                // matches produces its own joined row, and since f's columns are
                                // grouped, those rows stay separate in the result.
                                lcSqlstmt = lcSqlstmt + " WHERE e.client_code(+)=b.cli_code and e.fund_code(+)=b.fund_code and nvl(b.CONTRA_BROKER_CODE,'')=nvl(F.AGENTID(+),'') ";
                                lcSqlstmt = lcSqlstmt + " AND B.CREATIONTMESTAMP >= :3";
                                lcSqlstmt = lcSqlstmt + " AND B.CREATIONTMESTAMP <= :4 ";
                                lcSqlstmt = lcSqlstmt + " AND b.firm_number='" + loVelmera.gcFirmnumber + "' " + tcMainstring + tcSubstring;
                                lcSqlstmt = lcSqlstmt + "AND ( b.trade_balance_status='0' OR b.trade_balance_status ='4') AND ((nvl(QUANTITY_ORDER_FLAG,'N') <> 'Y' and trader_status_flag<>'5') " +
																						"OR (QUANTITY_ORDER_FLAG = 'Y' and trader_status_flag = '5' and initial_shares = final_postrade_shares)) AND ";
                                lcSqlstmt = lcSqlstmt + "firm_pnl_flag='N' AND ";
                                lcSqlstmt = lcSqlstmt + "(cash_trade IN('Y','N') OR cash_trade is null) ";
                                // This case has no final-shares or position_type filter, so it can
                                // return rows that case 4 excludes for those two reasons.
                                lcSqlstmt = lcSqlstmt + "AND POSTTRADE_STATUS_FLAG in ( '1','2','3','4') AND ((trader_status_flag='5' and initial_shares = (FINAL_POSTRADE_SHARES + RETURN_SHARES)) or ";
                                lcSqlstmt = lcSqlstmt + " (NVL(auth_status_flag,'x') IN('1','4') OR (NVL(auth_status_flag,'x')='2' AND transaction_category='CLOSING ORDER') )";
                                lcSqlstmt = lcSqlstmt + ")";
                                lcSqlstmt = lcSqlstmt + " AND ia_orders.order_no  = b.ordno  AND nvl(ia_orders.order_channel,'N')  IN('IA','C')";
                                // The brokerage client key falls back through three sources:
                                // ia_client_code, then e.member_no||e.entity_no, then cli_code.
                                // With ia_client_code null and an e row with member 'M1' and
                                // entity 'E1', the key is 'M1E1'.
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.client_code(+)  = nvl(nvl(b.ia_client_code,e.member_no||e.entity_no),b.cli_code)";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.fund_code(+)  = nvl(b.ia_fund_code,b.fund_code) ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.prodcat(+)  = b.prodcat ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.mic(+)  = nvl(ia_additional_info,b.MIC) ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.is_active(+)  = 'Y' ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.currency(+) = b.currency ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.asset_class(+) = b.asset_class";
                                lcSqlstmt = lcSqlstmt + " AND NVL(b.ENTITY_MEMBER_NO,'') = nvl((select entity_no||member_no from PNETLIQADDON.CLIENT_FUND_MASTER cfm where cfm.client_code=b.CLI_CODE AND CFM.FUND_CODE=b.FUND_CODE),'') ";
                                lcSqlstmt = lcSqlstmt + " AND CONTRA_BROKER_CODE =nvl((select contra_broker_code from PNETLIQADDON.contra_broker_info where broker_code =ia_brokerage_types.customer_acct_type and status_flag='A' and rownum <2),CONTRA_BROKER_CODE) ";
                                lcSqlstmt = lcSqlstmt + " GROUP BY ordno,";
                                lcSqlstmt = lcSqlstmt + " trader,b.op_code,";
                                lcSqlstmt = lcSqlstmt + " TRANSACTION_CATEGORY,";
                                lcSqlstmt = lcSqlstmt + "NVL(fc_expiry_date,' '), NVL(fc_incr_decr,' '),";
                                lcSqlstmt = lcSqlstmt + "INITAUTHID,";
                                lcSqlstmt = lcSqlstmt + "b.firm_number,";
                                lcSqlstmt = lcSqlstmt + "ISSUE_CODE,";
                                lcSqlstmt = lcSqlstmt + "fc_remarks,";
                                // CLIENT_NAME is grouped here because the client name expression
                                // in the select falls back to it.
                                lcSqlstmt = lcSqlstmt + "cliordref,b.cli_code,CLIENT_NAME,";
                                lcSqlstmt = lcSqlstmt + "EXCHANGE,";
                                lcSqlstmt = lcSqlstmt + "BUY_SEC,";
                                lcSqlstmt = lcSqlstmt + "orig_price,";
                                lcSqlstmt = lcSqlstmt + "shared_pct, ";
                                lcSqlstmt = lcSqlstmt + "SATDATE, ";
                                lcSqlstmt = lcSqlstmt + "open_rep,";
                                lcSqlstmt = lcSqlstmt + "PRINCIPAL,";
                                lcSqlstmt = lcSqlstmt + "APPLIEDCOMMRATEVALUE,";
                                lcSqlstmt = lcSqlstmt + "b.CURRENCY,";
                                lcSqlstmt = lcSqlstmt + "b.fund_code,";
                                lcSqlstmt = lcSqlstmt + "BUY_SELL,";
                                lcSqlstmt = lcSqlstmt + "buy_sell,";
                                lcSqlstmt = lcSqlstmt + "TRANID,";
                                lcSqlstmt = lcSqlstmt + "posttrade_status_flag,";
                                lcSqlstmt = lcSqlstmt + "TOTAL_POSTTRADE_SHARES,";
                                lcSqlstmt = lcSqlstmt + "FINAL_POSTRADE_SHARES,";
                                lcSqlstmt = lcSqlstmt + "updated_posttrade_shares,";
                                lcSqlstmt = lcSqlstmt + "RETURN_SHARES,";
                                lcSqlstmt = lcSqlstmt + "PENDING_SHARES,";
                                lcSqlstmt = lcSqlstmt + "trader_status_flag,";
                                // Repeats the select's account type expression exactly, as Oracle
                                // requires for a grouped expression.
                                lcSqlstmt = lcSqlstmt + "nvl(ia_brokerage_types.customer_acct_type,nvl(customer_acct_type,'')),";
                                lcSqlstmt = lcSqlstmt + "B.CREATIONTMESTAMP,";
                                lcSqlstmt = lcSqlstmt + "B.CREATEDBY,";
                                lcSqlstmt = lcSqlstmt + "B.MODIFIEDBY,";
                                lcSqlstmt = lcSqlstmt + " customer_acct_type,";
                                lcSqlstmt = lcSqlstmt + "B.MIC,commratevalue,commtype, COMMTYPECHARGE,";
                                lcSqlstmt = lcSqlstmt + "b.entityorparentid";
                                // All e and f columns used in the select, plus location_code and
                                // both location codes feeding enable_order_transfer, are grouping
                                // columns so those expressions remain legal.
                                lcSqlstmt = lcSqlstmt + ",E.ALT_TRDR_ID,e.entity_name,e.alt_trdr_id,f.entity_name,f.alt_trdr_id,e.enable_order_transfer ,b.location_code,e.ECN_LOCATIONCODE,e.ML_LOCATIONCODE";
								lcSqlstmt = lcSqlstmt + ",quantity_order_flag,trader_status_flag";
                                lcSqlstmt = lcSqlstmt + " ) A";
                                break;
                            case 6:
                                // First branch of the combined mode: the case-4 query with its
                                // filters, plus a NULL EMPLOYEEID column so that its column count
                                // matches the case-5 branch below.
                                lcSqlstmt = lcSqlstmt + "SELECT NVL(AGENTNAME,'') AGENTNAME," +
                                        "FIRM_NO FIRMNUMBER," +
                                        "CLI_CODE TRADER," +
                                        "ORDNO," +
                                        "TRANSACTION_CATEGORY TYPE," +
                                        "EXCHANGE TRD_ON," +
                                        "BUY_SEC ," +
                                        "ORIG_PRICE ORIGPRICE," +
                                        "SHARED_PCT SHAREDPCT, " +
                                        "SATDATE," +
                                        "INITIALSHARES ACCEPT_SHARES,";
                                lcSqlstmt = lcSqlstmt + "POSTTOTAVSHARES POSTTOTACCEPTEDSHARES," +
                                        "EMP_ID TRADER," +
                                        "NVL(TRADERNAME,'') TRADERNAME," +
                                        "PRINCIPAL ," +
                                        "BROKERAGE BROKERAGE," +
                                        "CURRENCY CURRENCY," +
                                        "BUY_SELL CURRENCYCODE ," +
                                        "SENT SENT," +
                                        "RECEIVED RECEIVED," +
                                        "DELIVERED DELIVERED,";
                                lcSqlstmt = lcSqlstmt + " CLIENTNAME,UPDATETIME,fc_expiry_date AS ML_EXPIRY, fc_incr_decr AS TICK," +
                                        "REMARKS AS ORDER_REMARKS ,";
                                lcSqlstmt = lcSqlstmt + "cliordref AS CLIENTORDERREFNO," +
                                        "INITAUTHID AUTH ," +
                                        "op_code AS OWNER,";
                                lcSqlstmt = lcSqlstmt + "ml_fund_code AS ML_FUNDCODE," +
                                        "CREATEDBY AS CREATEDUSER," +
                                        "MODIFIEDBY AS MODIFIEDUSER," +
                                        "customer_acct_type AS ACCTTYPE," +
                                        "MIC AS MIC," +
                                        "NVL(COMMTYPECHARGE,0) AS COMMTYPECHARGE," +
                                        "NVL(COMMRATE,0) AS COMMRATE,NULL AS EMPLOYEEID," +
                                        "CANCEL_ORDER_FLAG AS CANCEL_ORDER_FLAG " +
                                        ",ISSUE_CODE   from (";
                                lcSqlstmt = lcSqlstmt + "select ((SELECT employee_name FROM PNETLIQADDON.EMPLOYEE_MASTER S where  S.employee_number=B.OPEN_REP AND S.tran_type_REP= 'AGNT' ) ) AGENTNAME ,";
                                lcSqlstmt = lcSqlstmt + "TRANID,";
                                lcSqlstmt = lcSqlstmt + "firm_number FIRM_NO,";
                                lcSqlstmt = lcSqlstmt + "ISSUE_CODE,";
                                lcSqlstmt = lcSqlstmt + "fc_remarks REMARKS, ";
                                lcSqlstmt = lcSqlstmt + " ORDNO,";
                                lcSqlstmt = lcSqlstmt + "INITAUTHID,";
                                lcSqlstmt = lcSqlstmt + "b.op_code, ";
                                lcSqlstmt = lcSqlstmt + "cliordref ,b.cli_code,";
                                lcSqlstmt = lcSqlstmt + "trader TRADER ," +
                                        "TRANSACTION_CATEGORY TRANSACTION_CATEGORY," +
                                        "EXCHANGE EXCHANGE," +
                                        "BUY_SEC BUY_SEC," +
                                        "orig_price ORIG_PRICE, ";
                                lcSqlstmt = lcSqlstmt + "shared_pct SHARED_PCT," +
                                        "SATDATE SATDATE," +
                                        "(SELECT employee_number FROM PNETLIQADDON.EMPLOYEE_MASTER S WHERE S.employee_number= B.TRADER AND S.tran_type= 'TRDR' ) EMP_ID ," +
                                        "(SELECT employee_name FROM PNETLIQADDON.EMPLOYEE_MASTER S WHERE S.employee_number= B.TRADER AND S.tran_type= 'TRDR' ) TRADERNAME,";
                                lcSqlstmt = lcSqlstmt + "PRINCIPAL, ";
                                lcSqlstmt = lcSqlstmt + "NVL(fc_expiry_date,' ') fc_expiry_date,  NVL(fc_incr_decr,' ') fc_incr_decr , ";
                                lcSqlstmt = lcSqlstmt + "TO_CHAR(APPLIEDCOMMRATEVALUE, '990.999999') BROKERAGE,";
                                lcSqlstmt = lcSqlstmt + "b.CURRENCY CURRENCY,";
                                lcSqlstmt = lcSqlstmt + "b.fund_code  ml_fund_code,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN SUM(INITIAL_SHARES) ELSE 0  END) INITIALSHARES,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN (SUM(INITIAL_SHARES) - (SUM(RETURN_SHARES) - SUM(PENDING_SHARES))) ELSE 0  END) POSTTOTAVSHARES,";
                                lcSqlstmt = lcSqlstmt + "BUY_SELL BUY_SELL,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='S' THEN SUM(INITIAL_SHARES) ELSE 0  END) SENT,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN SUM(INITIAL_SHARES) ELSE 0  END) RECEIVED,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN 0 ELSE SUM(FINAL_POSTRADE_SHARES)  END) DELIVERED ,";
                                lcSqlstmt = lcSqlstmt + " CASE WHEN POSTTRADE_STATUS_FLAG='2' THEN TOTAL_POSTTRADE_SHARES-updated_posttrade_shares ELSE CASE WHEN POSTTRADE_STATUS_FLAG NOT IN('2','3','4') THEN TOTAL_POSTTRADE_SHARES ELSE 0  END  END  TOTAVSHARES,";
                                lcSqlstmt = lcSqlstmt + "CLIENT_NAME CLIENTNAME,";
                                lcSqlstmt = lcSqlstmt + "B.CREATIONTMESTAMP UPDATETIME,";
                                lcSqlstmt = lcSqlstmt + "B.CREATEDBY,";
                                lcSqlstmt = lcSqlstmt + "B.MODIFIEDBY,";
                                lcSqlstmt = lcSqlstmt + "nvl(customer_acct_type,nvl(ia_brokerage_types.customer_acct_type,'')) customer_acct_type, ";
                                lcSqlstmt = lcSqlstmt + "B.MIC,round(nvl(commratevalue,0),4) COMMRATE,COMMTYPECHARGE,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN trader_status_flag = '5' THEN 'Y' ELSE 'N' END) AS CANCEL_ORDER_FLAG";
                                lcSqlstmt = lcSqlstmt + " FROM PNETLIQADDON.INWARD_TRANSACTION_DETAILS b ,PNETLIQADDON.order_master ia_orders,PNETLIQADDON.brokerage_types ia_brokerage_types  ";
                                lcSqlstmt = lcSqlstmt + " WHERE B.CREATIONTMESTAMP >= :3";
                                lcSqlstmt = lcSqlstmt + " AND B.CREATIONTMESTAMP <= :4 ";
                                lcSqlstmt = lcSqlstmt + " AND b.firm_number='" + loVelmera.gcFirmnumber + "' " + tcMainstring + tcSubstring;
                                lcSqlstmt = lcSqlstmt + "AND ( b.trade_balance_status='0' OR b.trade_balance_status ='4') AND ((nvl(QUANTITY_ORDER_FLAG,'N') <> 'Y' and trader_status_flag<>'5') " +
																						"OR (QUANTITY_ORDER_FLAG = 'Y' and trader_status_flag = '5' and initial_shares = final_postrade_shares)) AND ";
                                lcSqlstmt = lcSqlstmt + "firm_pnl_flag='N' AND ";
                                lcSqlstmt = lcSqlstmt + "(cash_trade IN('Y','N') OR cash_trade is null) ";
                                lcSqlstmt = lcSqlstmt + "AND (FINAL_POSTRADE_SHARES >  0  or  TRANSACTION_CATEGORY ='CLOSING ORDER') " ;
                                lcSqlstmt = lcSqlstmt + "AND position_type IN ('C','EC') ";
                                lcSqlstmt = lcSqlstmt + "AND POSTTRADE_STATUS_FLAG in ( '1','2','3','4') AND ((trader_status_flag='5' and initial_shares = (FINAL_POSTRADE_SHARES + RETURN_SHARES)) or ";
                                lcSqlstmt = lcSqlstmt + "(NVL(auth_status_flag,'x') IN('1','4') OR (NVL(auth_status_flag,'x')='2' AND transaction_category='CLOSING ORDER') )";
                                lcSqlstmt = lcSqlstmt + ")";
                                lcSqlstmt = lcSqlstmt + " AND ia_orders.order_no  = b.ordno  AND nvl(ia_orders.order_channel,'N')  IN('IA','C')";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.client_code(+)  = nvl(b.ia_client_code,b.cli_code) ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.fund_code(+)  = nvl(b.ia_fund_code,b.fund_code) ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.prodcat(+)  = b.prodcat ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.mic(+)  = nvl(ia_additional_info,b.MIC) ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.is_active(+)  = 'Y' ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.currency(+) = b.currency ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.asset_class(+) = b.asset_class";
                                lcSqlstmt = lcSqlstmt + " AND NVL(b.ENTITY_MEMBER_NO,'') = nvl((select entity_no||member_no from PNETLIQADDON.CLIENT_FUND_MASTER cfm where cfm.client_code=b.CLI_CODE AND CFM.FUND_CODE=b.FUND_CODE),'') ";
                                lcSqlstmt = lcSqlstmt + " AND CONTRA_BROKER_CODE =nvl((select contra_broker_code from PNETLIQADDON.contra_broker_info where broker_code =ia_brokerage_types.customer_acct_type and status_flag='A' and rownum <2),CONTRA_BROKER_CODE) ";
                                lcSqlstmt = lcSqlstmt + " GROUP BY ordno,";
                                lcSqlstmt = lcSqlstmt + " trader,b.op_code,";
                                lcSqlstmt = lcSqlstmt + " TRANSACTION_CATEGORY,";
                                lcSqlstmt = lcSqlstmt + "NVL(fc_expiry_date,' '), NVL(fc_incr_decr,' '),";
                                lcSqlstmt = lcSqlstmt + "INITAUTHID,";
                                lcSqlstmt = lcSqlstmt + "firm_number,";
                                lcSqlstmt = lcSqlstmt + "ISSUE_CODE,";
                                lcSqlstmt = lcSqlstmt + "fc_remarks,";
                                lcSqlstmt = lcSqlstmt + "cliordref,b.cli_code,";
                                lcSqlstmt = lcSqlstmt + "EXCHANGE,";
                                lcSqlstmt = lcSqlstmt + "BUY_SEC,";
                                lcSqlstmt = lcSqlstmt + "orig_price,";
                                lcSqlstmt = lcSqlstmt + "shared_pct, ";
                                lcSqlstmt = lcSqlstmt + "SATDATE, ";
                                lcSqlstmt = lcSqlstmt + "open_rep,";
                                lcSqlstmt = lcSqlstmt + "PRINCIPAL,";
                                lcSqlstmt = lcSqlstmt + "APPLIEDCOMMRATEVALUE,";
                                lcSqlstmt = lcSqlstmt + "b.CURRENCY,";
                                lcSqlstmt = lcSqlstmt + "b.fund_code,";
                                lcSqlstmt = lcSqlstmt + "BUY_SELL,";
                                lcSqlstmt = lcSqlstmt + "buy_sell,";
                                lcSqlstmt = lcSqlstmt + "TRANID,";
                                lcSqlstmt = lcSqlstmt + "posttrade_status_flag,";
                                lcSqlstmt = lcSqlstmt + "TOTAL_POSTTRADE_SHARES,";
                                lcSqlstmt = lcSqlstmt + "FINAL_POSTRADE_SHARES,";
                                lcSqlstmt = lcSqlstmt + "updated_posttrade_shares,";
                                lcSqlstmt = lcSqlstmt + "RETURN_SHARES,";
                                lcSqlstmt = lcSqlstmt + "PENDING_SHARES,";
                                lcSqlstmt = lcSqlstmt + "CLIENT_NAME,";
                                lcSqlstmt = lcSqlstmt + "trader_status_flag,";
                                lcSqlstmt = lcSqlstmt + "B.CREATIONTMESTAMP,";
                                lcSqlstmt = lcSqlstmt + "B.CREATEDBY,";
                                lcSqlstmt = lcSqlstmt + "B.MODIFIEDBY,";
                                lcSqlstmt = lcSqlstmt + " customer_acct_type,";
                                lcSqlstmt = lcSqlstmt + "B.MIC,commratevalue,commtype, COMMTYPECHARGE";
								lcSqlstmt = lcSqlstmt + ",quantity_order_flag,trader_status_flag";
                                lcSqlstmt = lcSqlstmt + " ) A";
                                // UNION ALL keeps duplicates, so a transaction that passes both
                                // branches' filters appears twice in the result. Oracle takes the
                                // result's column names from the first branch.
                                lcSqlstmt = lcSqlstmt + " UNION ALL ";
                                // Second branch: the case-5 query repeated word for word, so any
                                // change to case 5 has to be copied here for the two modes to stay
                                // consistent.
                                lcSqlstmt = lcSqlstmt + "SELECT " +
                            "CASE WHEN ENTITYORPARENTID=AGENTid THEN NVL(AGENTNAME,'') ELSE  NVL(AGENTNAME,'')||'-'|| NVL(ALTTRADERID,'') END AGENTNAME," +
                            "FIRM_NO FIRMNUMBER," +
                            "CLI_CODE TRADER," +
                            "ORDNO," +
                            "TRANSACTION_CATEGORY TYPE," +
                            "EXCHANGE TRD_ON," +
                            "BUY_SEC ," +
                            "ORIG_PRICE ORIGPRICE," +
                            "SHARED_PCT SHAREDPCT, " +
                            "SATDATE," +
                            "INITIALSHARES ACCEPT_SHARES,";
                                lcSqlstmt = lcSqlstmt + "POSTTOTAVSHARES POSTTOTACCEPTEDSHARES,";
                                lcSqlstmt = lcSqlstmt + "EMP_ID TRADER," +
                                        "EMPLOYEENAME TRADERNAME," +
                                        "PRINCIPAL ,";
                                lcSqlstmt = lcSqlstmt + "BROKERAGE BROKERAGE,";
                                lcSqlstmt = lcSqlstmt + "CURRENCY CURRENCY," +
                                        "BUY_SELL CURRENCYCODE ," +
                                        "SENT SENT," +
                                        "RECEIVED RECEIVED," +
                                        "DELIVERED DELIVERED,";
                                lcSqlstmt = lcSqlstmt + " CLIENTNAME,UPDATETIME,fc_expiry_date AS ML_EXPIRY, fc_incr_decr AS TICK," +
                                        "REMARKS AS ORDER_REMARKS ,";
                                lcSqlstmt = lcSqlstmt + "cliordref AS CLIENTORDERREFNO," +
                                        "INITAUTHID AUTH ,";
                                lcSqlstmt = lcSqlstmt + "op_code AS OWNER,";
                                lcSqlstmt = lcSqlstmt + "ml_fund_code AS ML_FUNDCODE," +
                                        "CREATEDBY AS CREATEDUSER," +
                                        "MODIFIEDBY AS MODIFIEDUSER," +
                                        "customer_acct_type AS ACCTTYPE," +
                                        "MIC AS MIC," +
                                        "NVL(COMMTYPECHARGE,0) AS COMMTYPECHARGE," +
                                        "NVL(COMMRATE,0) AS COMMRATE," +
                                        "NVL(ALTTRADERID,'') AS EMPLOYEEID," +
                                        "CANCEL_ORDER_FLAG AS CANCEL_ORDER_FLAG " +
                                        ",ISSUE_CODE   from (";
                                lcSqlstmt = lcSqlstmt + "select ((SELECT employee_name FROM PNETLIQADDON.EMPLOYEE_MASTER S where  S.employee_number=B.OPEN_REP AND  S.tran_type_REP= 'AGNT' ) ) AGENTNAME ,";
                                lcSqlstmt = lcSqlstmt + "TRANID,";
                                lcSqlstmt = lcSqlstmt + "b.firm_number FIRM_NO,";
                                lcSqlstmt = lcSqlstmt + "ISSUE_CODE,";
                                lcSqlstmt = lcSqlstmt + "fc_remarks REMARKS, ";
                                lcSqlstmt = lcSqlstmt + " ORDNO,";
                                lcSqlstmt = lcSqlstmt + "INITAUTHID,";
                                lcSqlstmt = lcSqlstmt + "b.op_code, ";
                                lcSqlstmt = lcSqlstmt + "cliordref ,b.cli_code," +
                                        "NVL((SELECT max(name) from pnetliqaddon.ia_customers where cli_code = (select cli_code from pnetliqaddon.client_fund_master where fund_code = b.fund_code and firm_number = b.firm_number and rownum = 1)),client_name) clientname ,";
                                lcSqlstmt = lcSqlstmt + "trader TRADER ," +
                                        "TRANSACTION_CATEGORY TRANSACTION_CATEGORY," +
                                        "EXCHANGE EXCHANGE," +
                                        "BUY_SEC BUY_SEC," +
                                        "orig_price ORIG_PRICE, ";
                                lcSqlstmt = lcSqlstmt + "shared_pct SHARED_PCT," +
                                        "SATDATE SATDATE," +
                                        "nvl((SELECT employee_number FROM PNETLIQADDON.EMPLOYEE_MASTER S WHERE S.employee_number= B.TRADER AND S.tran_type= 'TRDR' ) ,E.ALT_TRDR_ID) EMP_ID ," +
                                        "nvl((SELECT employee_name FROM PNETLIQADDON.EMPLOYEE_MASTER S WHERE S.employee_number= B.TRADER AND S.tran_type= 'TRDR' ) ,E.ALT_TRDR_ID) EMPLOYEENAME,";
                                lcSqlstmt = lcSqlstmt + "PRINCIPAL, ";
                                lcSqlstmt = lcSqlstmt + "NVL(fc_expiry_date,' ') fc_expiry_date,  NVL(fc_incr_decr,' ') fc_incr_decr , ";
                                lcSqlstmt = lcSqlstmt + "TO_CHAR(APPLIEDCOMMRATEVALUE, '990.999999') BROKERAGE,";
                                lcSqlstmt = lcSqlstmt + "b.CURRENCY CURRENCY,";
                                lcSqlstmt = lcSqlstmt + "b.fund_code  ml_fund_code,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN SUM(INITIAL_SHARES) ELSE 0  END) INITIALSHARES,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN (SUM(INITIAL_SHARES) - (SUM(RETURN_SHARES) - SUM(PENDING_SHARES))) ELSE 0  END) POSTTOTAVSHARES,";
                                lcSqlstmt = lcSqlstmt + "BUY_SELL BUY_SELL,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='S' THEN SUM(INITIAL_SHARES) ELSE 0  END) SENT,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN SUM(INITIAL_SHARES) ELSE 0  END) RECEIVED,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN B.buy_sell='B' THEN 0 ELSE SUM(FINAL_POSTRADE_SHARES)  END) DELIVERED ,";
                                lcSqlstmt = lcSqlstmt + "CASE WHEN POSTTRADE_STATUS_FLAG='2' THEN TOTAL_POSTTRADE_SHARES-updated_posttrade_shares ELSE CASE WHEN POSTTRADE_STATUS_FLAG NOT IN('2','3','4') THEN TOTAL_POSTTRADE_SHARES ELSE 0  END  END  TOTAVSHARES,";
                                lcSqlstmt = lcSqlstmt + "B.CREATIONTMESTAMP UPDATETIME,";
                                lcSqlstmt = lcSqlstmt + "B.CREATEDBY,";
                                lcSqlstmt = lcSqlstmt + "B.MODIFIEDBY,";
                                lcSqlstmt = lcSqlstmt + "nvl(ia_brokerage_types.customer_acct_type,nvl(customer_acct_type,'')) customer_acct_type, ";
                                lcSqlstmt = lcSqlstmt + "B.MIC,round(nvl(commratevalue,0),4) COMMRATE,COMMTYPECHARGE,";
                                lcSqlstmt = lcSqlstmt + "(CASE WHEN trader_status_flag = '5' THEN 'Y' ELSE 'N' END) AS CANCEL_ORDER_FLAG,b.entityorparentid";
                                lcSqlstmt = lcSqlstmt + ",E.ALT_TRDR_ID as alttraderid " +
                                        ",e.entity_name,e.alt_trdr_id,f.entity_name agenname,f.alt_trdr_id agentid ,case when e.enable_order_transfer = 'Y' and (b.location_code = e.ECN_LOCATIONCODE or b.location_code = e.ML_LOCATIONCODE) then 'Y' else 'N' end as enable_order_transfer ";
                                lcSqlstmt = lcSqlstmt + " FROM PNETLIQADDON.INWARD_TRANSACTION_DETAILS b ,PNETLIQADDON.order_master ia_orders,PNETLIQADDON.brokerage_types ia_brokerage_types," +
                                        "(select client_code,fund_code,firm_number,entity_no,member_no,entity_name,nvl(alt_trdr_id,'')alt_trdr_id,enable_order_transfer,ECN_LOCATIONCODE,ML_LOCATIONCODE from pnetliqaddon.client_fund_master)e," +
                                        "(select member_no||entity_no agentid, alt_trdr_id, entity_name from pnetliqaddon.client_fund_master)f ";
                                lcSqlstmt = lcSqlstmt + " WHERE e.client_code(+)=b.cli_code and e.fund_code(+)=b.fund_code and nvl(b.CONTRA_BROKER_CODE,'')=nvl(F.AGENTID(+),'') ";
                                lcSqlstmt = lcSqlstmt + " AND B.CREATIONTMESTAMP >= :3";
                                lcSqlstmt = lcSqlstmt + " AND B.CREATIONTMESTAMP <= :4 ";
                                lcSqlstmt = lcSqlstmt + " AND b.firm_number='" + loVelmera.gcFirmnumber + "' " + tcMainstring + tcSubstring;
                                lcSqlstmt = lcSqlstmt + "AND ( b.trade_balance_status='0' OR b.trade_balance_status ='4') AND ((nvl(QUANTITY_ORDER_FLAG,'N') <> 'Y' and trader_status_flag<>'5') " +
																						"OR (QUANTITY_ORDER_FLAG = 'Y' and trader_status_flag = '5' and initial_shares = final_postrade_shares)) AND ";
                                lcSqlstmt = lcSqlstmt + "firm_pnl_flag='N' AND ";
                                lcSqlstmt = lcSqlstmt + "(cash_trade IN('Y','N') OR cash_trade is null) ";
                                lcSqlstmt = lcSqlstmt + "AND POSTTRADE_STATUS_FLAG in ( '1','2','3','4') AND ((trader_status_flag='5' and initial_shares = (FINAL_POSTRADE_SHARES + RETURN_SHARES)) or ";
                                lcSqlstmt = lcSqlstmt + " (NVL(auth_status_flag,'x') IN('1','4') OR (NVL(auth_status_flag,'x')='2' AND transaction_category='CLOSING ORDER') )";
                                lcSqlstmt = lcSqlstmt + ")";
                                lcSqlstmt = lcSqlstmt + " AND ia_orders.order_no  = b.ordno  AND nvl(ia_orders.order_channel,'N')  IN('IA','C')";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.client_code(+)  = nvl(nvl(b.ia_client_code,e.member_no||e.entity_no),b.cli_code)";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.fund_code(+)  = nvl(b.ia_fund_code,b.fund_code) ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.prodcat(+)  = b.prodcat ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.mic(+)  = nvl(ia_additional_info,b.MIC) ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.is_active(+)  = 'Y' ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.currency(+) = b.currency ";
                                lcSqlstmt = lcSqlstmt + " AND ia_brokerage_types.asset_class(+) = b.asset_class";
                                lcSqlstmt = lcSqlstmt + " AND NVL(b.ENTITY_MEMBER_NO,'') = nvl((select entity_no||member_no from PNETLIQADDON.CLIENT_FUND_MASTER cfm where cfm.client_code=b.CLI_CODE AND CFM.FUND_CODE=b.FUND_CODE),'') ";
                                lcSqlstmt = lcSqlstmt + " AND CONTRA_BROKER_CODE =nvl((select contra_broker_code from PNETLIQADDON.contra_broker_info where broker_code =ia_brokerage_types.customer_acct_type and status_flag='A' and rownum <2),CONTRA_BROKER_CODE) ";
                                lcSqlstmt = lcSqlstmt + " GROUP BY ordno,";
                                lcSqlstmt = lcSqlstmt + " trader,b.op_code,";
                                lcSqlstmt = lcSqlstmt + " TRANSACTION_CATEGORY,";
                                lcSqlstmt = lcSqlstmt + "NVL(fc_expiry_date,' '), NVL(fc_incr_decr,' '),";
                                lcSqlstmt = lcSqlstmt + "INITAUTHID,";
                                lcSqlstmt = lcSqlstmt + "b.firm_number,";
                                lcSqlstmt = lcSqlstmt + "ISSUE_CODE,";
                                lcSqlstmt = lcSqlstmt + "fc_remarks,";
                                lcSqlstmt = lcSqlstmt + "cliordref,b.cli_code,CLIENT_NAME,";
                                lcSqlstmt = lcSqlstmt + "EXCHANGE,";
                                lcSqlstmt = lcSqlstmt + "BUY_SEC,";
                                lcSqlstmt = lcSqlstmt + "orig_price,";
                                lcSqlstmt = lcSqlstmt + "shared_pct, ";
                                lcSqlstmt = lcSqlstmt + "SATDATE, ";
                                lcSqlstmt = lcSqlstmt + "open_rep,";
                                lcSqlstmt = lcSqlstmt + "PRINCIPAL,";
                                lcSqlstmt = lcSqlstmt + "APPLIEDCOMMRATEVALUE,";
                                lcSqlstmt = lcSqlstmt + "b.CURRENCY,";
                                lcSqlstmt = lcSqlstmt + "b.fund_code,";
                                lcSqlstmt = lcSqlstmt + "BUY_SELL,";
                                lcSqlstmt = lcSqlstmt + "buy_sell,";
                                lcSqlstmt = lcSqlstmt + "TRANID,";
                                lcSqlstmt = lcSqlstmt + "posttrade_status_flag,";
                                lcSqlstmt = lcSqlstmt + "TOTAL_POSTTRADE_SHARES,";
                                lcSqlstmt = lcSqlstmt + "FINAL_POSTRADE_SHARES,";
                                lcSqlstmt = lcSqlstmt + "updated_posttrade_shares,";
                                lcSqlstmt = lcSqlstmt + "RETURN_SHARES,";
                                lcSqlstmt = lcSqlstmt + "PENDING_SHARES,";
                                lcSqlstmt = lcSqlstmt + "trader_status_flag,";
                                lcSqlstmt = lcSqlstmt + "nvl(ia_brokerage_types.customer_acct_type,nvl(customer_acct_type,'')),";
                                lcSqlstmt = lcSqlstmt + "B.CREATIONTMESTAMP,";
                                lcSqlstmt = lcSqlstmt + "B.CREATEDBY,";
                                lcSqlstmt = lcSqlstmt + "B.MODIFIEDBY,";
                                lcSqlstmt = lcSqlstmt + " customer_acct_type,";
                                lcSqlstmt = lcSqlstmt + "B.MIC,commratevalue,commtype, COMMTYPECHARGE,";
                                lcSqlstmt = lcSqlstmt + "b.entityorparentid";
                                lcSqlstmt = lcSqlstmt + ",E.ALT_TRDR_ID,e.entity_name,e.alt_trdr_id,f.entity_name,f.alt_trdr_id,e.enable_order_transfer ,b.location_code,e.ECN_LOCATIONCODE,e.ML_LOCATIONCODE";
								lcSqlstmt = lcSqlstmt + ",quantity_order_flag,trader_status_flag";
                                lcSqlstmt = lcSqlstmt + " ) A";
                                break;
                        }
                        // The adapter is stored on loVelmera.moDataadapter, replacing whatever
                        // adapter was there, so after this call that field refers to the adapter
                        // of this query.
                        loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstmt, loVelmera.gcConn);
                        // ODP.NET binds parameters by position unless BindByName is set; with it,
                        // the parameters named "3" and "4" attach to the :3 and :4 placeholders.
                        // In case 6 each placeholder occurs twice, once per branch.
                        loVelmera.moDataadapter.SelectCommand.BindByName = true;
                        // The two DateTime bounds are passed as they are, with no conversion of
                        // their time part; tdEnddate at midnight therefore excludes rows stamped
                        // later on that day.
                        loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("3", tdStartdate));
                        loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("4", tdEnddate));
                        // Fill adds the returned rows to the new table. A DataAdapter leaves a
                        // connection open when it was already open before Fill, which is why the
                        // explicit close follows.
                        int nRowCount = loVelmera.moDataadapter.Fill(loBrokeragereportdt);
                        // The shared connection is closed after every successful fill, so the
                        // caller has to reopen gcConn before its next query.
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        // On success the message carries the row count appended with no separator,
                        // so a 12-row result yields "Brokera Generated - Settled12".
                        loVelmera.gcErrormessage = "Brokera Generated - Settled" + loBrokeragereportdt.Rows.Count.ToString();
                    }
                }
            }
            catch (Exception loSqlEx)
            {
                // lcProcessname stays empty unless the stack trace contains the ':line ' marker
                // that a trace carries when source information is available.
                lcProcessname = string.Empty;
                // The pattern looks for "line" followed by one to four digits; the nested check
                // then requires that match not to start at position 0 before any text is cut.
                if (Regex.IsMatch(loSqlEx.StackTrace.ToString(), @"line ((\d)|(\d\d)|(\d\d\d)|(\d\d\d\d))"))
                {
                    if (Regex.Match(loSqlEx.StackTrace.ToString(), @"line ((\d)|(\d\d)|(\d\d\d)|(\d\d\d\d))").Index > 0)
                    {
                        lcProcessname = Convert.ToString(loSqlEx.StackTrace.Substring(loSqlEx.StackTrace.IndexOf(":line ", 0) + 6));
                    }
                }
                // The message joins the exception text, a newline, the label "Class Name" glued to
                // the current method name, Clientscripbrokerage, then " : " and the extracted
                // text.
                loVelmera.gcErrormessage = "Error Found While Generating Report. " + loSqlEx.Message + Environment.NewLine + "Class Name" + MethodBase.GetCurrentMethod().Name + " : " + lcProcessname;
                // The error log receives a heading, the stack trace, the composed message, the
                // firm number, an empty fifth argument and the SQL text built so far, which may be
                // partial or empty depending on where the failure happened.
                loVelmera.WriteToErrorLog("Error While Generating NetPosition report", loSqlEx.StackTrace.ToString(), loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "", lcSqlstmt);
                // Closed here as well, because a failure inside Fill leaves the connection in the
                // state it was in before the call.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The half-built table is discarded; callers see null and must read gcErrormessage
                // for the reason.
                loBrokeragereportdt = null;
            }
            return loBrokeragereportdt;
        }

        /// <summary>
        /// Returns every brokerage rate-charge master row for the firm in gcFirmnumber, each with
        /// its charge type and client name added in front, after the caller's tcMainstring and
        /// tcSubstring are appended to the WHERE clause. It returns null with gcErrormessage set on
        /// a 32-bit process under a 64-bit OS, when the connection is not open, or when an
        /// exception occurs.
        /// </summary>
        public  DataTable getfamilysegactivate(int tnDatasessionid, int tnAngleselection, string tcBackend, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera)
        {
            // Declared outside the try so the catch block can log the statement text.
            string lcSqlstmt = string.Empty;
            DataTable loBrokeragereportdt;
            // Here the extracted process text is an int, so the catch keeps only a purely numeric
            // value and otherwise reports 0.
            int lcProcessname;
            try
            {
                // This method tests bitness before the connection, the reverse of
                // Clientscripbrokerage; a refused 32-bit process closes the open connection, while
                // the not-open path below has nothing to close.
                if ((Environment.Is64BitOperatingSystem == true) &&
                    (Environment.Is64BitProcess == false))
                {
                    loVelmera.gcErrormessage = "Please choose \"Run as 64-Bit Executable\" option from the Configuration";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Unable to Connect to pNetLiq Database";
                    return null;
                }
                // The table exists only once both checks have passed; every failure path returns
                // null rather than this object.
                loBrokeragereportdt = new DataTable();
                // COMMTYPE is looked up from the same master table for the row's FIRM_NO and
                // COMMRATEID; if more than one row shares that pair, Oracle raises a single-row
                // subquery error and the method returns null through the catch.
                lcSqlstmt = "SELECT (SELECT COMMTYPE FROM PNETLIQADDON.BROKERAGE_RATE_CHARGE_MASTER CHARGE WHERE CHARGE.FIRM_NO = MASTERS.FIRM_NO AND CHARGE.COMMRATEID=MASTERS.COMMRATEID) AS COMMTYPE" ;
                // CLIENTNAME matches IA_CUSTOMERS on client and fund code, and ROWNUM < 2 limits
                // the lookup to one row so several customers for the pair cannot raise an error;
                // no match gives null.
                lcSqlstmt = lcSqlstmt +" ,(SELECT NAME FROM PNETLIQADDON.IA_CUSTOMERS IA_CUST WHERE IA_CUST.CLI_CODE=MASTERS.CLIENTCODE";
                lcSqlstmt = lcSqlstmt +" AND IA_CUST.FUND_CODE = MASTERS.FUNDCODE AND ROWNUM < 2";
                lcSqlstmt = lcSqlstmt +" )CLIENTNAME";
                // MASTERS.* appends every column of the master table after COMMTYPE and
                // CLIENTNAME, so the result's column set follows the table definition rather than
                // a fixed list.
                lcSqlstmt = lcSqlstmt +",MASTERS.*";
                lcSqlstmt = lcSqlstmt +" FROM PNETLIQADDON.BROKERAGE_RATE_CHARGE_MASTER MASTERS";
                // The firm number is bound through :FIRMNO. BindByName is not set, so ODP.NET
                // binds positionally, which maps the single parameter to this first placeholder.
                lcSqlstmt = lcSqlstmt+" WHERE FIRM_NO=:FIRMNO";
                // Caller fragments are appended directly after the bind name with nothing in
                // between, so they must start with a space, for example " AND CLIENTCODE='C1'".
                lcSqlstmt = lcSqlstmt + tcMainstring + tcSubstring;
                // A separate command object carries the parameter; the adapter built from it
                // becomes loVelmera.moDataadapter, replacing any earlier one.
                OracleCommand loCommand = new OracleCommand(lcSqlstmt, loVelmera.gcConn);
                loCommand.Parameters.Add(new OracleParameter("FIRMNO", loVelmera.gcFirmnumber));
                loVelmera.moDataadapter = new OracleDataAdapter(loCommand);
                // Fill leaves the already-open connection open, which is why it is closed
                // explicitly afterwards.
                int lnRecordcount = loVelmera.moDataadapter.Fill(loBrokeragereportdt);
                // The success message is the same text as in Clientscripbrokerage with the row
                // count appended, and it is set before the connection is closed.
                loVelmera.gcErrormessage = "Brokera Generated - Settled" + loBrokeragereportdt.Rows.Count.ToString();
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return loBrokeragereportdt;
            }
            catch (Exception ex)
            {
                // Reset to 0 so that a trace without a usable marker reports 0.
                lcProcessname = 0;
                if (Regex.IsMatch(ex.StackTrace.ToString(), @"line ((\d)|(\d\d)|(\d\d\d)|(\d\d\d\d))"))
                {
                    // Conversion.Val turns the integer match position into a number, so this is
                    // the same "match does not start at position 0" test as in
                    // Clientscripbrokerage.
                    if (Conversion.Val(Regex.Match(ex.StackTrace.ToString(), @"line ((\d)|(\d\d)|(\d\d\d)|(\d\d\d\d))").Index) > 0)
                    {
                        // TryParse succeeds only when the text after the first ":line " is nothing
                        // but digits, such as "42" when that frame is the last one in the trace;
                        // any further frames make it fail, and it then sets lcProcessname to 0.
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line ", 0) + 6), out lcProcessname);
                    }
                }
                // Built the same way as in Clientscripbrokerage, with this method's name and the
                // numeric value after " : ".
                loVelmera.gcErrormessage = "Error Found While Generating Report. " + ex.Message + Environment.NewLine + "Class Name" + MethodBase.GetCurrentMethod().Name + " : " + lcProcessname;
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                 // Unlike the other method, the fifth log argument is the user id and login IP
                 // address concatenated without a separator, and the logged heading names a charge
                 // report.
                 loVelmera.WriteToErrorLog("Error While generating CSharge report", ex.StackTrace.ToString(), loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstmt);
                // Null tells the caller to read gcErrormessage; the connection has already been
                // closed if it was open.
                return null;
            }
        }
    }
}
