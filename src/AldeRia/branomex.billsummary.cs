/*
 * Builds, runs and then reworks one Oracle query that returns ledgers whose summed ledgeramount
 * differs from their summed compledgeramount, plus rows for the firm's branches from schbranches.
 * The rows are limited to the session's firm, its bank codes and the caller's SQL filter
 * fragments. The session object passed in carries the open connection, the data adapter, the user
 * and firm identity and the error text. Every failure sets its gcErrormessage and returns null.
 * Control runs from input checks, to bank-scope predicate strings, to two lookup queries, to one
 * of four query shapes picked by the angle selection and the JV flag. For angle 1 or 3 it then
 * fills the condition column from templates. The connection must be open on entry and is closed
 * again before any return that finds it open.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;

namespace AldeRia
{
    public partial class branomex
    {
        
        /// <summary>
        /// Returns the filled table, or null with loVelmera.gcErrormessage saying why; on success
        /// gcErrormessage is set to a row-count message instead. tnAngleselection picks the query
        /// by its absolute value (1 or 3 versus 2 or 4), but only the exact values 1 and 3 trigger
        /// the condition rework afterwards, so -1 and -3 get the same rows without it. tnIncludejv
        /// of 0 selects the glsmasterview shape and any other value the ledgerops netting shape. A
        /// nonzero tnClearbalance widens the open-balance test to bill allocations, and
        /// tdTransactiondate only fills the [trandate] placeholder.
        /// </summary>
        public DataTable Billsummary(String tcBackend, int tnDatasessionid, String tcDbfalias, int tnIncludejv, int tnAngleselection, String tcBillsumfilter, String tcLedgersumfilter, DateTime tdLedgerdate, Velmera.branomex loVelmera, int tnClearbalance = 0, DateTime tdTransactiondate = default(DateTime))
        {
            // Filled once by whichever final statement is built, and handed back to the caller on
            // success.
            DataTable loBillsum = new DataTable();
            // Declared outside the try block so the catch block can pass the last statement built,
            // finished or not, to the error log.
            String lcSqlstatement = String.Empty;

            try
            {

                // The method never opens the connection itself; the caller must open
                // loVelmera.gcConn first, and since later exits close it when open, each call
                // needs the connection reopened beforehand.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {

                    loVelmera.gcErrormessage = "Connection with database in source library is not open";
                    
                    return null;
                }

                //Checking whether the environment is On 64bit or not
                if (System.Environment.Is64BitOperatingSystem)
                {
                    // A 32-bit process running on a 64-bit operating system is refused before any
                    // query runs; on a 32-bit operating system this check is skipped entirely.
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please change property of EXE from build tab to any cpu";

                        if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }

                // The filter is required because the scope prefix built below ends in AND and this
                // text is appended straight after it, and the JV shapes also place it directly
                // after WHERE; a null or empty value returns null here with the connection closed.
                if (string.IsNullOrEmpty(tcBillsumfilter))
                {
                    loVelmera.gcErrormessage = "Billsum filter cannot be empty";
                    
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }

                    return null;
                }


                // These three strings start neutral. lcBankcode and lcBankwithledgers are prefixes
                // that end in AND once built, so an empty string adds nothing where they are
                // concatenated. lcBankwithoutledgers is used as a whole predicate after AND, so
                // its neutral value has to be the always-true 1=1.
                String lcBankcode = "";
                string lcBankwithledgers = string.Empty;
                string lcBankwithoutledgers = "1=1";
                //CREATING BANK CONDITION
                if (loVelmera.gcBranchid.Substring(0, 1) == "1")
                {

                    // Scoping applies only when gcBranchid starts with 1 and is not exactly 1A;
                    // any other branch id leaves all three strings neutral, so the queries are
                    // then limited only by firm and the caller's filters. An empty gcBranchid
                    // makes Substring throw, which ends in the catch block.
                    if (loVelmera.gcBranchid != "1A")
                    {
                        // With gnSubho equal to 1 the scope covers the sub-branch list in
                        // gaSubbranchho; any other value scopes to the single gcBranchcode.
                        if (loVelmera.gnSubho == 1)
                        {
                            int i = 0;

                            // Lists of at most 75 entries, or any list when gnIndividuallogin is
                            // 1, are written inline as IN lists; a longer list without individual
                            // login switches to a subquery on tmp_userowndepartments.
                            if ((loVelmera.gaSubbranchho.Length <= 75) || (loVelmera.gnIndividuallogin == 1))
                            {
                                lcBankcode = "(Bankcode in (";
                                lcBankwithoutledgers = "(Bankcode in (";

                                // The list ends at the first blank entry or at the end of the
                                // array, whichever comes first. For gaSubbranchho {B1, B2, blank},
                                // i=0 adds 'B1' and a comma because B2 is not blank. Then i=1 adds
                                // 'B2', sees the blank next entry, closes and breaks. That gives
                                // lcBankcode (Bankcode in ( 'B1', 'B2')) AND, and
                                // lcBankwithoutledgers the same text without the AND.
                                for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; ++i)
                                {

                                    // Each code passes through Sqlvalue so any single quote inside
                                    // it is doubled before the code is wrapped in quotes.
                                    lcBankcode = lcBankcode + " '" + Sqlvalue(loVelmera.gaSubbranchho[i]) + "'";
                                    lcBankwithoutledgers = lcBankwithoutledgers + " '" + Sqlvalue(loVelmera.gaSubbranchho[i]) + "'";
                                    if (i + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchho[i + 1].Trim() != String.Empty)
                                        {
                                            lcBankcode += ",";
                                            lcBankwithoutledgers += ",";
                                        }
                                        else
                                        {
                                            lcBankcode += ")) AND ";
                                            lcBankwithoutledgers += "))";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBankcode += ")) AND ";
                                        lcBankwithoutledgers += "))";
                                    }
                                }

                                // A second list, lcBankwithledgers, is built from gaSubbranchcode
                                // only when at least one of the eight ledger-filter flags is 1;
                                // with all of them 0 it stays empty and adds nothing to the outer
                                // WHERE clauses it prefixes.
                                if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                                {
                                    i = 0;

                                    lcBankwithledgers += "(Bankcode IN (";

                                    // The flags are tested in order, so gnCrossdealerfilter only
                                    // takes effect when the family, sub-family, dealer and
                                    // current-dealer flags are all 0; every other branch appends
                                    // the code the same way. A cross-dealer code X produces
                                    // (Bankcode IN ( 'X') OR (angencode='X') OR Bankcode IN ('X'))
                                    // AND, which matches on either column.
                                    for (i = 0; i <= loVelmera.gaSubbranchcode.Length - 1; ++i)
                                    {
                                        if (loVelmera.gnFamilyfilter == 1)
                                        {
                                            lcBankwithledgers = lcBankwithledgers + " '" + Sqlvalue(loVelmera.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loVelmera.gnSubFamilyfilter == 1)
                                        {
                                            lcBankwithledgers = lcBankwithledgers + " '" + Sqlvalue(loVelmera.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loVelmera.gnDealerfilter == 1)
                                        {
                                            lcBankwithledgers = lcBankwithledgers + " '" + Sqlvalue(loVelmera.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loVelmera.gnCurDealerfilter == 1)
                                        {
                                            lcBankwithledgers = lcBankwithledgers + " '" + Sqlvalue(loVelmera.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loVelmera.gnCrossdealerfilter == 1)
                                        {
                                            lcBankwithledgers = lcBankwithledgers + " '" + Sqlvalue(loVelmera.gaSubbranchcode[i]) + "') OR (angencode='" + Sqlvalue(loVelmera.gaSubbranchcode[i]) + "') OR Bankcode IN ('" + Sqlvalue(loVelmera.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loVelmera.gnTeamleaderfilter == 1)
                                        {
                                            lcBankwithledgers = lcBankwithledgers + " '" + Sqlvalue(loVelmera.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loVelmera.gnIntroducerfilter == 1)
                                        {
                                            lcBankwithledgers = lcBankwithledgers + " '" + Sqlvalue(loVelmera.gaSubbranchcode[i]) + "'";
                                        }
                                        else
                                        {
                                            lcBankwithledgers = lcBankwithledgers + " '" + Sqlvalue(loVelmera.gaSubbranchcode[i]) + "'";
                                        }
                                        // Same end rule as the first list: a blank next entry, or
                                        // reaching the last element, closes the list with )) AND,
                                        // so codes after a blank entry are never read.
                                        if (i + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                        {
                                            if (loVelmera.gaSubbranchcode[i + 1].Trim() != String.Empty)
                                            {
                                                lcBankwithledgers += ",";
                                            }
                                            else
                                            {
                                                lcBankwithledgers += ")) AND ";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcBankwithledgers += ")) AND ";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // In the long-list case the scope becomes a subquery of the
                                // department codes stored for this firm and user in
                                // tmp_userowndepartments. The closing parenthesis and AND are
                                // added separately so lcBankcode keeps the same prefix form as the
                                // inline case.
                                lcBankcode = "((bankcode in (Select code from tmp_userowndepartments";
                                lcBankcode = lcBankcode + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' and userid='" + Sqlvalue(loVelmera.gcUserid) + "' ))";

                                lcBankcode += ") AND ";

                                // lcBankwithoutledgers gets the same subquery with no trailing AND
                                // because it is used as a standalone predicate.
                                lcBankwithoutledgers = " (bankcode in (Select code from tmp_userowndepartments";
                                lcBankwithoutledgers = lcBankwithoutledgers + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' and userid='" + Sqlvalue(loVelmera.gcUserid) + "' ))";

                                lcBankwithoutledgers += " ";
                            }
                        }
                        else
                        {
                            // Outside sub-branch mode the scope is just the session's branch code,
                            // again as an AND-terminated prefix and a standalone predicate;
                            // lcBankwithledgers stays empty on this path.
                            lcBankcode = "(bankcode='" + Sqlvalue(loVelmera.gcBranchcode) + "') AND ";
                            lcBankwithoutledgers = "(Bankcode='" + Sqlvalue(loVelmera.gcBranchcode) + "')";
                        }
                    }

                }

                // Reads every branch row for the firm. Only the first row's ledgercode (the bank
                // code) is used later, as the [hyperlink] value in the angle 1 and 3 rework. The
                // query has no ORDER BY, so which row comes first is up to the database, and a
                // firm with no branch rows makes that later Rows[0] read throw into the catch
                // block.
                DataTable ldtTempbankledger = new DataTable();
                lcSqlstatement = "SELECT CASE WHEN description IS NULL THEN '' ELSE description END AS description, ";
                lcSqlstatement += "     bankcode AS ledgercode  ";
                lcSqlstatement = lcSqlstatement + "FROM schbranches WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                // Each query replaces loVelmera.moDataadapter with a new adapter, so after the
                // call it holds the adapter of the last statement run.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstatement, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(ldtTempbankledger);

                DataTable ldtLedgerEntries = new DataTable();
                // Loads ledger heads for the firm and the session's financial year, joined through
                // schledgercodes to GL codes of ledger type P under account groups whose root
                // group has nature 3, plus any ledger limits. Only the first row is used
                // afterwards. Its extra1 picks the marker string, and its condition,
                // conditionstart and conditionend columns are the templates for the rework.
                lcSqlstatement = "select led.creditbillwise,led.leb_head,led.ledgerappdate,led.module_head,led.lastreconciledate,led.bankreconciliation,led.mul_branchcode,led.ledgerglcode,sc.ledgercode,sc.maingroupcode,sc.groupcode,le.mainledgercode,le.ledgercode,led.maingrouphead,led.groupname,sc.ledgername as ledgerhead,ledgergroupcode,li.limitsharing,le.hierarichalorder,led.subledtype,led.bankac,le.maximumbillno,sc.extra1,sc.condition,sc.conditionstart,sc.conditionend ";
                lcSqlstatement += "from schledgers sc ";
                lcSqlstatement += "inner join schledgercodes le on sc.ledgercode=le.ledgercode and sc.firmnumber=le.firmnumber ";
                lcSqlstatement += "inner join ( ";
                lcSqlstatement += "SELECT ag.groupcode AS ledgergroupcode , ag1.groupcode AS maingroupcode , mg.groupname AS maingrouphead , ag.groupname , gl.glcode AS ledgerglcode , gl.ledcode AS ledledcode , gl.ledtype AS subledtype , gl.bankac AS bankac , gl.bankreconciliation AS bankreconciliation , gl.lastreconciledate AS lastreconciledate , gl.module_head AS module_head , gl.leb_head AS leb_head , gl.ledgerappdate AS ledgerappdate , gl.creditbillwise AS creditbillwise , gl.firmnumber AS firmnumber , gl.branchcode AS mul_branchcode ";
                lcSqlstatement += "FROM schaccountgroups ag INNER JOIN schaccountgroups ag1 ON ag1.parentgroup = ag.groupcode INNER JOIN schaccountgroups mg ON ag1.rootid = mg.groupcode INNER JOIN schglcodewiseledgercodes gl ON gl.firmnumber=ag.firmnumber AND gl.ledtype='P' AND (mg.nature=3)";
                lcSqlstatement += ") led on led.ledgerglcode=le.ledgerglcode ";
                lcSqlstatement += "left outer join schledgerlimits li on li.ledgercode=le.ledgercode and li.firmnumber=le.firmnumber ";
                lcSqlstatement = lcSqlstatement + "where sc.firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "'";
                lcSqlstatement = lcSqlstatement + " and sc.financialyear='" + Sqlvalue(loVelmera.gcFinancialyear) + "'";
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstatement, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(ldtLedgerEntries);

                // An empty result stops here with null, which also guarantees that every later
                // Rows[0] read on this table finds a row.
                if (ldtLedgerEntries.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No records found in ledger heads";
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }

                    return null;
                }
             


                string lcFinancialyear = string.Empty;
                // Maps the first ledger head's extra1 to a one-character marker that is later
                // appended between fields and into templates. The value 5 gives 2, the values 2,
                // 6, 7, 10 and 11 give 5, and any other value gives 1. A NULL or negative extra1
                // cannot convert to an unsigned integer and throws into the catch block.
                switch (Convert.ToUInt32(ldtLedgerEntries.Rows[0]["extra1"]))
                {

                    case 5:
                        {
                            lcFinancialyear = "2";
                            break;
                        }
                    case 6:
                    case 10:
                    case 11:
                        {

                            lcFinancialyear = "5";
                            break;
                        }
                    case 2:

                        {

                            lcFinancialyear = "5";
                            break;
                        }
                    case 7:
                        {

                            lcFinancialyear = "5";
                            break;
                        }
                    default:
                        {

                            lcFinancialyear = "1";
                            break;
                        }
                }
                //Billsum query
                switch (Math.Abs(tnAngleselection))
                {
                    // Angle values 1 and 3, or -1 and -3, share this query, which carries the
                    // wider column list, including MAINGROUPHEAD1 to 22 and the cheque and due
                    // date fields.
                    case 1:
                    case 3:
                        {
                            // With tnIncludejv 0 the rows come from glsmasterview. They are
                            // limited by firm, the scope prefix and tcBillsumfilter, and kept only
                            // when their GL code is in the open set built inside the IN list that
                            // follows.
                            if (tnIncludejv == 0)
                            {
                                //CREATING SQLSTATEMENT
                                lcSqlstatement = "SELECT * FROM (SELECT '1' AS RECORDOPTIONS,led.glcode AS ledgerglcode,led.module_head ,led.heads,";
                                lcSqlstatement += " led.ledcode as ledcd,led.leb_head,led.ledgerappdate,led.ledgername,led.nightsproof,";
                                lcSqlstatement += " CASE WHEN COALESCE(dealertype,'D')<>'S' THEN 'YES' ELSE 'NO' END AS Detailing,";
                                lcSqlstatement += " parent,dealertype,led.creditbillwise,bse_entrytype,TAG,led.MAINGROUPNAME,";
                                lcSqlstatement += " led.MAINGROUPHEAD1,led.MAINGROUPHEAD2,led.MAINGROUPHEAD3,led.MAINGROUPHEAD4,led.MAINGROUPHEAD5,led.MAINGROUPHEAD6,led.MAINGROUPHEAD7,led.MAINGROUPHEAD8,led.MAINGROUPHEAD9,led.MAINGROUPHEAD10,led.MAINGROUPHEAD11,led.MAINGROUPHEAD12,led.MAINGROUPHEAD13,led.MAINGROUPHEAD14,led.MAINGROUPHEAD15,led.MAINGROUPHEAD16,led.MAINGROUPHEAD17,led.MAINGROUPHEAD18,led.MAINGROUPHEAD19,led.MAINGROUPHEAD20,led.MAINGROUPHEAD21,led.MAINGROUPHEAD22,";
                                lcSqlstatement += " led.ledgersource,led.ledgerdestination,led.invoiceno,led.CUSTOMERNO,led.CHEQUEBANKNAME,led.CHEQUEDATE,led.DUEDATE,led.receivabledata,";
                                lcSqlstatement += " led.TRANSACTIONTYPECODE,led.dealerholddetails,led.obdb,led.obcr,led.obbalance,led.obbalancecr,led.amt,led.amtcr,";
                                lcSqlstatement += " led.employeelevel,led.bankreconciliation,led.lastreconciledate,led.mul_branchcode,led.maximumbillno,led.show_availablemarginflag,";
                                lcSqlstatement += " led.tag_cheque,led.condition,led.ledcode,led.bankcode,led.angencode FROM glsmasterview led ";
                                lcSqlstatement = lcSqlstatement + " WHERE led.firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' AND ";
                                lcSqlstatement = lcSqlstatement + " " + lcBankcode + tcBillsumfilter + " AND led.glcode IN (";
                                lcSqlstatement += "SELECT ledgerglcode FROM ledgerops WHERE bse_entrytype='M' ";
                                lcSqlstatement += " GROUP BY ledgerglcode ";
                                lcSqlstatement += " ,ledcode ";
                                // A tnClearbalance of 0 keeps GL codes whose M entries, grouped by
                                // GL code and ledcode, do not net to zero. Any other value also
                                // keeps GL codes that have M rows in billallocations where
                                // billamount and adjustedamount differ, with NULL counted as 0,
                                // and the bill total is nonzero. GL codes with any M row whose
                                // clearedflag is N are kept as well.
                                if (tnClearbalance == 0)
                                {
                                    lcSqlstatement += " HAVING sum(ledgeramount)<>sum(compledgeramount) ";
                                }
                                else
                                {
                                    lcSqlstatement += " HAVING (sum(ledgeramount)<>sum(compledgeramount) ";
                                    lcSqlstatement += " OR ledgerglcode IN (SELECT ledgerglcode ";
                                    lcSqlstatement += " FROM billallocations ";
                                    lcSqlstatement += " WHERE COALESCE(billamount,0)<>COALESCE(adjustedamount,0) ";
                                    lcSqlstatement += " AND bse_entrytype='M' ";
                                    lcSqlstatement += " GROUP BY ledgerglcode ";
                                    lcSqlstatement += " HAVING sum(billamount)<>0 ";
                                    lcSqlstatement += " UNION ";
                                    lcSqlstatement += " SELECT ledgerglcode FROM billallocations ";
                                    lcSqlstatement += " WHERE clearedflag='N' AND bse_entrytype='M' ";
                                    lcSqlstatement += " )) ";
                                }
                                // Removes GL codes that have a closure in ledgerclosures for this
                                // firm, the session financial year and the bank scope, dated on or
                                // before tdLedgerdate. The date is written with ToString in
                                // dd-MMM-yyyy form, which uses the current culture's month
                                // abbreviations.
                                lcSqlstatement += " AND ledgerglcode NOT IN (SELECT ledgerglcode FROM ledgerclosures ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND closuredate<='" + tdLedgerdate.ToString("dd-MMM-yyyy") + "' ";
                                lcSqlstatement = lcSqlstatement + " AND financialyear=" + loVelmera.gnFinancialyear + " ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithoutledgers;
                                lcSqlstatement += ")";
                                // A second arm adds GL codes from ledgeropenings whose M opening
                                // debit and credit differ, under the same HAVING and closure
                                // rules; UNION ALL may repeat a code, which has no effect inside
                                // an IN list.
                                lcSqlstatement += " UNION ALL SELECT ledgerglcode FROM ledgeropenings ";
                                lcSqlstatement += " WHERE COALESCE(obdb,0)<>COALESCE(obcr,0) ";
                                lcSqlstatement += " AND bse_entrytype='M' ";
                                lcSqlstatement += " GROUP BY ledgerglcode ";
                                if (tnClearbalance == 0)
                                {
                                    lcSqlstatement += " HAVING sum(ledgeramount)<>sum(compledgeramount) ";
                                }
                                else
                                {
                                    lcSqlstatement += " HAVING (sum(ledgeramount)<>sum(compledgeramount) ";
                                    lcSqlstatement += " OR ledgerglcode IN (SELECT ledgerglcode ";
                                    lcSqlstatement += " FROM billallocations ";
                                    lcSqlstatement += " WHERE COALESCE(billamount,0)<>COALESCE(adjustedamount,0) ";
                                    lcSqlstatement += " AND bse_entrytype='M' ";
                                    lcSqlstatement += " GROUP BY ledgerglcode ";
                                    lcSqlstatement += " HAVING sum(billamount)<>0 ";
                                    lcSqlstatement += " UNION ";
                                    lcSqlstatement += " SELECT ledgerglcode FROM billallocations ";
                                    lcSqlstatement += " WHERE clearedflag='N' AND bse_entrytype='M' ";
                                    lcSqlstatement += " )) ";
                                }
                                lcSqlstatement += " AND ledgerglcode NOT IN (SELECT ledgerglcode FROM ledgerclosures ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND closuredate<='" + tdLedgerdate.ToString("dd-MMM-yyyy") + "' ";
                                lcSqlstatement = lcSqlstatement + " AND financialyear=" + loVelmera.gnFinancialyear + " ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithoutledgers;
                                lcSqlstatement += ")";
                                // This parenthesis closes the IN list opened after led.glcode IN,
                                // ending the glsmasterview arm.
                                lcSqlstatement += ")";

                                //ADDING TEMP BANK LEDGER
                                lcSqlstatement += " UNION ALL SELECT '1' AS RECORDOPTIONS,led.bankcode AS ledgerglcode,";
                                // Each branch in schbranches is added as one Banking row whose
                                // codes, heads and ledger name come from the branch, with fixed
                                // literals in every other column so both UNION ALL arms line up
                                // column for column. Its parent is the branch description prefixed
                                // with b, and its condition is an empty literal, which Oracle
                                // stores as NULL.
                                lcSqlstatement += " 'Banking' AS module_head,led.description as heads,led.bankcode as ledcd,'Banking' as leb_head, ";
                                lcSqlstatement += " NULL as ledgerappdate,led.description as ledgername,'' as nightsproof,";
                                lcSqlstatement += " 'YES' AS Detailing,'b'||(led.description) as parent,";
                                lcSqlstatement += " '' as dealertype,'N' creditbillwise,'M' AS bse_entrytype,'' AS tag,";
                                lcSqlstatement += " 'Banking' AS MAINGROUPNAME,'Banking' as MAINGROUPHEAD1,";
                                lcSqlstatement += " '' as MAINGROUPHEAD2,'' as MAINGROUPHEAD3,'' as MAINGROUPHEAD4,'' as MAINGROUPHEAD5,'' as MAINGROUPHEAD6,";
                                lcSqlstatement += " '' as MAINGROUPHEAD7, '' as MAINGROUPHEAD8,'' as MAINGROUPHEAD9,'' as MAINGROUPHEAD10,'' as MAINGROUPHEAD11,";
                                lcSqlstatement += " '' as MAINGROUPHEAD12,'' as MAINGROUPHEAD13,'' as MAINGROUPHEAD14,'' as MAINGROUPHEAD15,'' as MAINGROUPHEAD16,";
                                lcSqlstatement += " '' as MAINGROUPHEAD17,'' as MAINGROUPHEAD18,";
                                lcSqlstatement += " '' as MAINGROUPHEAD19,'' as MAINGROUPHEAD20,'' as MAINGROUPHEAD21,'' as MAINGROUPHEAD22,'' AS ledgersource,";
                                lcSqlstatement += " '' AS ledgerdestination,'' AS invoiceno,'' AS CUSTOMERNO,'' AS CHEQUEBANKNAME,'13-Aug-1947' AS CHEQUEDATE,";
                                lcSqlstatement += " '13-Aug-1947' AS DUEDATE,0.00 AS receivabledata,'' AS TRANSACTIONTYPECODE,'' AS dealerholddetails,";
                                lcSqlstatement += " 0.00 AS obdb,0.00 AS obcr,0.00 AS obbalance,0.00 AS obbalancecr,0.00 AS amt,0.00 AS amtcr,";
                                lcSqlstatement += " '' AS employeelevel,'' AS bankreconciliation,'13-Aug-1947' AS lastreconciledate,'9999' AS mul_branchcode,";
                                lcSqlstatement += " 3 AS maximumbillno,'' AS show_availablemarginflag,'' AS tag_cheque,";
                                lcSqlstatement += " '' AS condition,led.bankcode AS ledcode,led.bankcode AS bankcode,led.angencode ";
                                lcSqlstatement += " FROM schbranches led ";

                                // With security enabled, only branches listed for this firm and
                                // user in tmp_userowndepartments are joined in.
                                if (loVelmera.glEnablesecurity)
                                {
                                    lcSqlstatement += " INNER JOIN tmp_userowndepartments u ON u.code=led.bankcode ";
                                    lcSqlstatement = lcSqlstatement + " AND u.firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                    lcSqlstatement = lcSqlstatement + " AND u.userid='" + Sqlvalue(loVelmera.gcUserid) + "' ";
                                    lcSqlstatement += " ";
                                }

                                // Both arms are wrapped as t and filtered again by the ledger
                                // scope, the branch scope and tcBillsumfilter. The filter text
                                // therefore has to be valid both inside the glsmasterview arm and
                                // against t's columns, and Banking rows survive only when they
                                // match it too.
                                lcSqlstatement = lcSqlstatement + " WHERE led.firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " ) t where " + lcBankwithledgers + lcBankcode + tcBillsumfilter;

                                //ADDITIONAL FILTER
                                if (loVelmera.glEnablesecurity)
                                {
                                    // Security also restricts rows to ledcd values listed in
                                    // tmp_uservisibleledgers. Banking rows carry the branch code
                                    // as ledcd, so they pass only when that code is listed there.
                                    lcSqlstatement += " AND ledcd IN (SELECT ledgercode FROM tmp_uservisibleledgers)";
                                }

                                lcSqlstatement += " ORDER BY ";
                                // A report order of Heads sorts by heads first, and any other
                                // value sorts by parent and then heads; ties break on GL code,
                                // ledcd and RECORDOPTIONS. The rework starts a new group each time
                                // ledgerglcode changes between consecutive rows, so this order
                                // decides how rows are grouped.
                                if (loVelmera.gcReportorder.Trim() == "Heads")
                                {
                                    lcSqlstatement += "  heads ";
                                }
                                else
                                {
                                    lcSqlstatement += " parent,";
                                    lcSqlstatement += "  heads ";
                                }
                                lcSqlstatement += " ,ledgerglcode";
                                lcSqlstatement += " ,ledcd";
                                lcSqlstatement += " ,RECORDOPTIONS";
                            }
                            else
                            {
                                // Any nonzero tnIncludejv builds the netting shape. Here ledgerops
                                // rows of types M and O for the firm, scope and filter are grouped
                                // by GL code, ledcode and entry type. tr_ledgeramount is their
                                // ledgeramount total minus their compledgeramount total, and that
                                // net value is copied into both obbalance and obbalancecr with the
                                // same sign.
                                lcSqlstatement = String.Empty;
                                lcSqlstatement += "SELECT * FROM (SELECT '1' AS RECORDOPTIONS,c.ledgerglcode AS ledgerglcode,c.ledcode as ledcd,";
                                lcSqlstatement += " c.tr_ledgeramount as obbalance,c.tr_ledgeramount as obbalancecr,c.tr_bse_entrytype as bse_entrytype ";
                                lcSqlstatement += " FROM (SELECT ledgerglcode,ledcode,bse_entrytype AS tr_bse_entrytype,";
                                lcSqlstatement += " sum(ledgeramount)-sum(compledgeramount) AS tr_ledgeramount FROM ledgerops ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' AND ";
                                lcSqlstatement = lcSqlstatement + " " + lcBankcode + tcBillsumfilter + " ";
                                lcSqlstatement += " AND bse_entrytype IN ('M','O') ";
                                lcSqlstatement += " GROUP BY ledgerglcode,ledcode,bse_entrytype ";
                                lcSqlstatement += " ";
                                lcSqlstatement += " ";
                                lcSqlstatement += " ";
                                lcSqlstatement += " ";
                                lcSqlstatement += " ";
                                // The HAVING test is the same open-balance rule as before, but
                                // over M and O entries. With tnClearbalance nonzero it adds the
                                // bill allocation conditions for M and O rows, and again for O
                                // rows alone.
                                if (tnClearbalance == 0)
                                {
                                    lcSqlstatement += " HAVING sum(ledgeramount)<>sum(compledgeramount) ";
                                    lcSqlstatement += " ";
                                }
                                else
                                {
                                    lcSqlstatement += " HAVING (sum(ledgeramount)<>sum(compledgeramount) ";
                                    lcSqlstatement += " OR ledgerglcode IN (SELECT ledgerglcode ";
                                    lcSqlstatement += " FROM billallocations ";
                                    lcSqlstatement += " WHERE COALESCE(billamount,0)<>COALESCE(adjustedamount,0) ";
                                    lcSqlstatement += " AND bse_entrytype IN ('M','O') ";
                                    lcSqlstatement += " GROUP BY ledgerglcode ";
                                    lcSqlstatement += " HAVING sum(billamount)<>0 ";
                                    lcSqlstatement += " UNION ";
                                    lcSqlstatement += " SELECT ledgerglcode FROM billallocations ";
                                    lcSqlstatement += " WHERE clearedflag='N' AND bse_entrytype IN ('M','O') ";
                                    lcSqlstatement += " )) ";
                                    lcSqlstatement += " OR ledgerglcode IN (SELECT ledgerglcode ";
                                    lcSqlstatement += " FROM billallocations ";
                                    lcSqlstatement += " WHERE COALESCE(billamount,0)<>COALESCE(adjustedamount,0) ";
                                    lcSqlstatement += " AND bse_entrytype='O' ";
                                    lcSqlstatement += " GROUP BY ledgerglcode ";
                                    lcSqlstatement += " HAVING sum(billamount)<>0 ";
                                    lcSqlstatement += " UNION ";
                                    lcSqlstatement += " SELECT ledgerglcode FROM billallocations ";
                                    lcSqlstatement += " WHERE clearedflag='N' AND bse_entrytype='O' ";
                                    lcSqlstatement += " ) ";
                                }
                                // Net rows are inner joined to ledgersummary rows for the firm,
                                // the session financial year, tcLedgersumfilter and the bank
                                // scope, so GL codes absent there drop out. tcLedgersumfilter is
                                // placed after AND and so has to be a complete predicate.
                                lcSqlstatement += " ) c INNER JOIN (SELECT ledgerglcode,bankcode,angencode FROM ledgersummary ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND " + tcLedgersumfilter + " AND " + lcBankwithoutledgers;
                                lcSqlstatement = lcSqlstatement + " AND financialyear=" + loVelmera.gnFinancialyear + " ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithoutledgers + " ";
                                lcSqlstatement += " ) s ON s.ledgerglcode=c.ledgerglcode ";
                                // Heads and parent come from schaccountgroups matched on headcode
                                // equal to the GL code. For angle 1 and 3, only GL codes that are
                                // the main GL code of a tag-2 row in schgllmledgers are kept.
                                lcSqlstatement += " INNER JOIN (SELECT headcode,dealertype, groupname as heads,parentgroup as parent,firmnumber ";
                                lcSqlstatement += " FROM schaccountgroups) ag ON ag.headcode=c.ledgerglcode ";
                                lcSqlstatement += " INNER JOIN (SELECT mainglcode,ledgerglcode,'P' as ledtype,tag,bse_entrytype,firmnumber ";
                                lcSqlstatement += " FROM schgllmledgers where tag=2 ) ldg ON ldg.mainglcode=ag.headcode ";
                                lcSqlstatement = lcSqlstatement + " WHERE ldg.firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                // The trailing 1=1 absorbs the AND left by the two scope prefixes
                                // and stays valid when both are empty; net rows that come to
                                // exactly zero are then dropped.
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithledgers + lcBankcode + " 1=1 ";
                                lcSqlstatement += " AND c.tr_ledgeramount<>0 ";
                                // A second arm adds zero-balance rows straight from ledgerops for
                                // rows matching tcBillsumfilter whose GL code is in the open set.
                                // Each matching ledgerops row gives one result row, so one GL code
                                // can appear several times.
                                lcSqlstatement += " UNION ALL SELECT '1' AS RECORDOPTIONS,ledgerglcode,ledcode as ledcd,";
                                lcSqlstatement += " 0 AS obbalance,0 AS obbalancecr,bse_entrytype FROM ledgerops ";
                                lcSqlstatement = lcSqlstatement + " WHERE " + tcBillsumfilter + " AND ledgerglcode IN (";
                                lcSqlstatement += "SELECT ledgerglcode FROM ledgerops WHERE bse_entrytype='M' ";
                                lcSqlstatement += " GROUP BY ledgerglcode ";
                                lcSqlstatement += " ,ledcode ";
                                if (tnClearbalance == 0)
                                {
                                    lcSqlstatement += " HAVING sum(ledgeramount)<>sum(compledgeramount) ";
                                }
                                else
                                {
                                    lcSqlstatement += " HAVING (sum(ledgeramount)<>sum(compledgeramount) ";
                                    lcSqlstatement += " OR ledgerglcode IN (SELECT ledgerglcode ";
                                    lcSqlstatement += " FROM billallocations ";
                                    lcSqlstatement += " WHERE COALESCE(billamount,0)<>COALESCE(adjustedamount,0) ";
                                    lcSqlstatement += " AND bse_entrytype='M' ";
                                    lcSqlstatement += " GROUP BY ledgerglcode ";
                                    lcSqlstatement += " HAVING sum(billamount)<>0 ";
                                    lcSqlstatement += " UNION ";
                                    lcSqlstatement += " SELECT ledgerglcode FROM billallocations ";
                                    lcSqlstatement += " WHERE clearedflag='N' AND bse_entrytype='M' ";
                                    lcSqlstatement += " )) ";
                                }
                                lcSqlstatement += " AND ledgerglcode NOT IN (SELECT ledgerglcode FROM ledgerclosures ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND financialyear=" + loVelmera.gnFinancialyear + " ";
                                lcSqlstatement = lcSqlstatement + " AND closuredate<='" + tdLedgerdate.ToString("dd-MMM-yyyy") + "' ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithoutledgers;
                                lcSqlstatement += ")";
                                // In this shape the openings arm has no HAVING. Instead it
                                // excludes GL codes with a closure flagged Y for M entries within
                                // the same firm, year, date and scope limits.
                                lcSqlstatement += " UNION ALL SELECT ledgerglcode FROM ledgeropenings ";
                                lcSqlstatement += " WHERE COALESCE(obdb,0)<>COALESCE(obcr,0) ";
                                lcSqlstatement += " AND bse_entrytype='M' ";
                                lcSqlstatement += " AND ledgerglcode NOT IN (SELECT ledgerglcode FROM ledgerclosures ";
                                lcSqlstatement += " WHERE bse_entrytype='M' ";
                                lcSqlstatement += " AND closureflag='Y' ";
                                lcSqlstatement = lcSqlstatement + " AND firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND financialyear=" + loVelmera.gnFinancialyear + " ";
                                lcSqlstatement = lcSqlstatement + " AND closuredate<='" + tdLedgerdate.ToString("dd-MMM-yyyy") + "' ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithoutledgers;
                                lcSqlstatement += ")) ";
                                // Every branch of the firm is added as a zero-balance M row whose
                                // GL code and ledcd are both the branch code; this arm has no
                                // security join.
                                lcSqlstatement += " UNION ALL SELECT '1' AS RECORDOPTIONS,led.bankcode AS ledgerglcode,led.bankcode as ledcd,";
                                lcSqlstatement += " 0.00 AS obbalance,0.00 AS obbalancecr,'M' AS bse_entrytype FROM schbranches led ";
                                lcSqlstatement = lcSqlstatement + " WHERE led.firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement += " ) t ";
                                // The combined rows t are enriched by left joins, so unmatched
                                // rows keep NULLs. They take billoutstanding totals per GL code,
                                // ledger name and flags from schledgers, the branch description as
                                // heads and parent when ledcd is a branch code, and an empty
                                // condition per GL code. Oracle stores the empty literal as NULL,
                                // so the rework loop skips every row of this shape.
                                lcSqlstatement += " LEFT OUTER JOIN (SELECT ledgerglcode AS glcode,sum(obdb) AS obdb,sum(obcr) AS obcr,";
                                lcSqlstatement += " sum(amt) AS amt,sum(amtcr) AS amtcr,sum(receivabledata) AS receivabledata FROM billoutstanding ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement += " GROUP BY ledgerglcode) b ON b.glcode=t.ledgerglcode ";
                                lcSqlstatement += " LEFT OUTER JOIN (SELECT ledgercode,ledgername,ledgerappdate,nightsproof,creditbillwise ";
                                lcSqlstatement = lcSqlstatement + " FROM schledgers WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement += " ) l ON l.ledgercode=t.ledgerglcode ";
                                lcSqlstatement += " LEFT OUTER JOIN (SELECT bankcode,description AS heads,description AS parent,bankcode AS ledcode ";
                                lcSqlstatement = lcSqlstatement + " FROM schbranches WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement += " ) h ON h.bankcode=t.ledcd ";
                                lcSqlstatement += " LEFT OUTER JOIN (SELECT ledgerglcode AS condglcode,'' AS condition FROM ledgerops ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement += " GROUP BY ledgerglcode) cd ON cd.condglcode=t.ledgerglcode ";
                                // A one-row select from dual is cross joined so every row carries
                                // the Banking MAINGROUPNAME and MAINGROUPHEAD columns that the
                                // glsmasterview shape has.
                                lcSqlstatement += " ,(SELECT 'Banking' AS MAINGROUPNAME,'Banking' as MAINGROUPHEAD1,'' as MAINGROUPHEAD2,'' as MAINGROUPHEAD3,";
                                lcSqlstatement += " '' as MAINGROUPHEAD4,'' as MAINGROUPHEAD5,'' as MAINGROUPHEAD6,'' as MAINGROUPHEAD7,'' as MAINGROUPHEAD8,";
                                lcSqlstatement += " '' as MAINGROUPHEAD9,'' as MAINGROUPHEAD10,'' as MAINGROUPHEAD11,'' as MAINGROUPHEAD12,'' as MAINGROUPHEAD13,";
                                lcSqlstatement += " '' as MAINGROUPHEAD14,'' as MAINGROUPHEAD15,'' as MAINGROUPHEAD16,'' as MAINGROUPHEAD17,'' as MAINGROUPHEAD18,";
                                lcSqlstatement += " '' as MAINGROUPHEAD19,'' as MAINGROUPHEAD20,'' as MAINGROUPHEAD21,'' as MAINGROUPHEAD22";
                                lcSqlstatement += " FROM dual) m ";
                                lcSqlstatement += " ORDER BY ";
                                // In this shape the non-Heads order is GL code then heads, not
                                // parent then heads.
                                if (loVelmera.gcReportorder.Trim() == "Heads")
                                {
                                    lcSqlstatement += "  heads ";
                                }
                                else
                                {
                                    lcSqlstatement += " ledgerglcode,";
                                    lcSqlstatement += "  heads ";
                                }
                                lcSqlstatement += " ,ledgerglcode";
                                lcSqlstatement += " ,ledcd";
                                lcSqlstatement += " ,RECORDOPTIONS";
                            }
                        }
                        break;
                    // Angle values 2 and 4, or their negatives, build the same two shapes with a
                    // shorter column list, and no rework follows them.
                    case 2:
                    case 4:
                        {
                            // This glsmasterview shape drops the MAINGROUPHEAD, cheque, due date
                            // and reconciliation columns, so its Banking arm supplies exactly the
                            // shorter list to keep UNION ALL aligned.
                            if (tnIncludejv == 0)
                            {
                                // CREATING QUERY
                                lcSqlstatement = "SELECT * FROM (SELECT '1' AS RECORDOPTIONS,led.glcode AS ledgerglcode,led.module_head ,led.heads,";
                                lcSqlstatement += " led.ledcode as ledcd,led.leb_head,led.ledgerappdate,led.ledgername,led.nightsproof,";
                                lcSqlstatement += " CASE WHEN COALESCE(dealertype,'D')<>'S' THEN 'YES' ELSE 'NO' END AS Detailing,";
                                lcSqlstatement += " parent,dealertype,led.creditbillwise,bse_entrytype,TAG,led.ledgersource,led.ledgerdestination,led.invoiceno,led.CUSTOMERNO,";
                                lcSqlstatement += " led.obdb,led.obcr,led.obbalance,led.obbalancecr,led.amt,led.amtcr,led.receivabledata,led.condition,led.ledcode,led.bankcode,led.angencode FROM glsmasterview led ";
                                lcSqlstatement = lcSqlstatement + " WHERE led.firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' AND ";
                                lcSqlstatement = lcSqlstatement + " " + lcBankcode + tcBillsumfilter + " AND led.glcode IN (";
                                lcSqlstatement += "SELECT ledgerglcode FROM ledgerops WHERE bse_entrytype='M' ";
                                lcSqlstatement += " GROUP BY ledgerglcode ";
                                lcSqlstatement += " ,ledcode ";
                                if (tnClearbalance == 0)
                                {
                                    lcSqlstatement += " HAVING sum(ledgeramount)<>sum(compledgeramount) ";
                                }
                                else
                                {
                                    lcSqlstatement += " HAVING (sum(ledgeramount)<>sum(compledgeramount) ";
                                    lcSqlstatement += " OR ledgerglcode IN (SELECT ledgerglcode ";
                                    lcSqlstatement += " FROM billallocations ";
                                    lcSqlstatement += " WHERE COALESCE(billamount,0)<>COALESCE(adjustedamount,0) ";
                                    lcSqlstatement += " AND bse_entrytype='M' ";
                                    lcSqlstatement += " GROUP BY ledgerglcode ";
                                    lcSqlstatement += " HAVING sum(billamount)<>0 ";
                                    lcSqlstatement += " UNION ";
                                    lcSqlstatement += " SELECT ledgerglcode FROM billallocations ";
                                    lcSqlstatement += " WHERE clearedflag='N' AND bse_entrytype='M' ";
                                    lcSqlstatement += " )) ";
                                }
                                lcSqlstatement += " AND ledgerglcode NOT IN (SELECT ledgerglcode FROM ledgerclosures ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND closuredate<='" + tdLedgerdate.ToString("dd-MMM-yyyy") + "' ";
                                lcSqlstatement = lcSqlstatement + " AND financialyear=" + loVelmera.gnFinancialyear + " ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithoutledgers;
                                lcSqlstatement += ")";
                                lcSqlstatement += " UNION ALL SELECT ledgerglcode FROM ledgeropenings ";
                                lcSqlstatement += " WHERE COALESCE(obdb,0)<>COALESCE(obcr,0) ";
                                lcSqlstatement += " AND bse_entrytype='M' ";
                                lcSqlstatement += " GROUP BY ledgerglcode ";
                                if (tnClearbalance == 0)
                                {
                                    lcSqlstatement += " HAVING sum(ledgeramount)<>sum(compledgeramount) ";
                                }
                                else
                                {
                                    lcSqlstatement += " HAVING (sum(ledgeramount)<>sum(compledgeramount) ";
                                    lcSqlstatement += " OR ledgerglcode IN (SELECT ledgerglcode ";
                                    lcSqlstatement += " FROM billallocations ";
                                    lcSqlstatement += " WHERE COALESCE(billamount,0)<>COALESCE(adjustedamount,0) ";
                                    lcSqlstatement += " AND bse_entrytype='M' ";
                                    lcSqlstatement += " GROUP BY ledgerglcode ";
                                    lcSqlstatement += " HAVING sum(billamount)<>0 ";
                                    lcSqlstatement += " UNION ";
                                    lcSqlstatement += " SELECT ledgerglcode FROM billallocations ";
                                    lcSqlstatement += " WHERE clearedflag='N' AND bse_entrytype='M' ";
                                    lcSqlstatement += " )) ";
                                }
                                lcSqlstatement += " AND ledgerglcode NOT IN (SELECT ledgerglcode FROM ledgerclosures ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND closuredate<='" + tdLedgerdate.ToString("dd-MMM-yyyy") + "' ";
                                lcSqlstatement = lcSqlstatement + " AND financialyear=" + loVelmera.gnFinancialyear + " ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithoutledgers;
                                lcSqlstatement += ")";
                                lcSqlstatement += ")";

                                lcSqlstatement += " UNION ALL SELECT '1' AS RECORDOPTIONS,led.bankcode AS ledgerglcode,";
                                lcSqlstatement += " 'Banking' AS module_head,led.description as heads,led.bankcode as ledcd,'Banking' as leb_head, ";
                                lcSqlstatement += " NULL as ledgerappdate,led.description as ledgername,'' as nightsproof,";
                                lcSqlstatement += " 'YES' AS Detailing,'b'||(led.description) as parent,";
                                lcSqlstatement += " '' as dealertype,'N' creditbillwise,'M' AS bse_entrytype,'' AS tag,";
                                lcSqlstatement += " '' AS ledgersource,'' AS ledgerdestination,'' AS invoiceno,'' AS CUSTOMERNO,";
                                lcSqlstatement += " 0.00 AS obdb,0.00 AS obcr,0.00 AS obbalance,0.00 AS obbalancecr,0.00 AS amt,0.00 AS amtcr,";
                                lcSqlstatement += " 0.00 AS receivabledata,'' AS condition,led.bankcode AS ledcode,led.bankcode AS bankcode,led.angencode ";
                                lcSqlstatement = lcSqlstatement + " FROM schbranches led WHERE led.firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                // Branch rows with a NULL bank code are left out here. Security is
                                // applied through an IN subquery on tmp_userowndepartments rather
                                // than a join, and the firm test is repeated after it.
                                lcSqlstatement += " AND led.bankcode IS NOT NULL ";

                                if (loVelmera.glEnablesecurity)
                                {
                                    lcSqlstatement += " AND led.bankcode IN (SELECT code FROM tmp_userowndepartments ";
                                    lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                    lcSqlstatement = lcSqlstatement + " AND userid='" + Sqlvalue(loVelmera.gcUserid) + "' ";
                                    lcSqlstatement += ") ";
                                }

                                lcSqlstatement = lcSqlstatement + " AND led.firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                // As in the angle 1 shape, the wrapped rows are filtered again by
                                // both scopes and tcBillsumfilter before the optional
                                // visible-ledger test.
                                lcSqlstatement = lcSqlstatement + " ) t where " + lcBankwithledgers + lcBankcode + tcBillsumfilter;

                                //ADDITIONAL FILTER
                                if (loVelmera.glEnablesecurity)
                                {
                                    lcSqlstatement += " AND ledcd IN (SELECT ledgercode FROM tmp_uservisibleledgers)";
                                }

                                lcSqlstatement += " ORDER BY ";
                                if (loVelmera.gcReportorder.Trim() == "Heads")
                                {
                                    lcSqlstatement += "  heads ";
                                }
                                else
                                {
                                    lcSqlstatement += " parent,";
                                    lcSqlstatement += "  heads ";
                                }
                                lcSqlstatement += " ,ledgerglcode";
                                lcSqlstatement += " ,ledcd";
                                lcSqlstatement += " ,RECORDOPTIONS";
                            }
                            else
                            {
                                // This netting shape matches the angle 1 one except in three ways.
                                // It has no schgllmledgers join and no branch arm in the union,
                                // and its firm test applies to the account group row.
                                lcSqlstatement = String.Empty;
                                lcSqlstatement += "SELECT * FROM (SELECT '1' AS RECORDOPTIONS,c.ledgerglcode AS ledgerglcode,c.ledcode as ledcd,";
                                lcSqlstatement += " c.tr_ledgeramount as obbalance,c.tr_ledgeramount as obbalancecr,c.tr_bse_entrytype as bse_entrytype ";
                                lcSqlstatement += " FROM (SELECT ledgerglcode,ledcode,bse_entrytype AS tr_bse_entrytype,";
                                lcSqlstatement += " sum(ledgeramount)-sum(compledgeramount) AS tr_ledgeramount FROM ledgerops ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' AND ";
                                lcSqlstatement = lcSqlstatement + " " + lcBankcode + tcBillsumfilter + " ";
                                lcSqlstatement += " AND bse_entrytype IN ('M','O') ";
                                lcSqlstatement += " GROUP BY ledgerglcode,ledcode,bse_entrytype ";
                                lcSqlstatement += " ";
                                lcSqlstatement += " ";
                                lcSqlstatement += " ";
                                lcSqlstatement += " ";
                                lcSqlstatement += " ";
                                if (tnClearbalance == 0)
                                {
                                    lcSqlstatement += " HAVING sum(ledgeramount)<>sum(compledgeramount) ";
                                    lcSqlstatement += " ";
                                }
                                else
                                {
                                    lcSqlstatement += " HAVING (sum(ledgeramount)<>sum(compledgeramount) ";
                                    lcSqlstatement += " OR ledgerglcode IN (SELECT ledgerglcode ";
                                    lcSqlstatement += " FROM billallocations ";
                                    lcSqlstatement += " WHERE COALESCE(billamount,0)<>COALESCE(adjustedamount,0) ";
                                    lcSqlstatement += " AND bse_entrytype IN ('M','O') ";
                                    lcSqlstatement += " GROUP BY ledgerglcode ";
                                    lcSqlstatement += " HAVING sum(billamount)<>0 ";
                                    lcSqlstatement += " UNION ";
                                    lcSqlstatement += " SELECT ledgerglcode FROM billallocations ";
                                    lcSqlstatement += " WHERE clearedflag='N' AND bse_entrytype IN ('M','O') ";
                                    lcSqlstatement += " )) ";
                                    lcSqlstatement += " OR ledgerglcode IN (SELECT ledgerglcode ";
                                    lcSqlstatement += " FROM billallocations ";
                                    lcSqlstatement += " WHERE COALESCE(billamount,0)<>COALESCE(adjustedamount,0) ";
                                    lcSqlstatement += " AND bse_entrytype='O' ";
                                    lcSqlstatement += " GROUP BY ledgerglcode ";
                                    lcSqlstatement += " HAVING sum(billamount)<>0 ";
                                    lcSqlstatement += " UNION ";
                                    lcSqlstatement += " SELECT ledgerglcode FROM billallocations ";
                                    lcSqlstatement += " WHERE clearedflag='N' AND bse_entrytype='O' ";
                                    lcSqlstatement += " ) ";
                                }
                                lcSqlstatement += " ) c INNER JOIN (SELECT ledgerglcode,bankcode,angencode FROM ledgersummary ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND " + tcLedgersumfilter + " AND " + lcBankwithoutledgers;
                                lcSqlstatement = lcSqlstatement + " AND financialyear=" + loVelmera.gnFinancialyear + " ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithoutledgers + " ";
                                lcSqlstatement += " ) s ON s.ledgerglcode=c.ledgerglcode ";
                                lcSqlstatement += " INNER JOIN (SELECT headcode,dealertype, groupname as heads,parentgroup as parent,firmnumber ";
                                lcSqlstatement += " FROM schaccountgroups) ag ON ag.headcode=c.ledgerglcode ";
                                lcSqlstatement = lcSqlstatement + " WHERE ag.firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithledgers + lcBankcode + " 1=1 ";
                                lcSqlstatement += " AND c.tr_ledgeramount<>0 ";
                                lcSqlstatement += " UNION ALL SELECT '1' AS RECORDOPTIONS,ledgerglcode,ledcode as ledcd,";
                                lcSqlstatement += " 0 AS obbalance,0 AS obbalancecr,bse_entrytype FROM ledgerops ";
                                lcSqlstatement = lcSqlstatement + " WHERE " + tcBillsumfilter + " AND ledgerglcode IN (";
                                lcSqlstatement += "SELECT ledgerglcode FROM ledgerops WHERE bse_entrytype='M' ";
                                lcSqlstatement += " GROUP BY ledgerglcode ";
                                lcSqlstatement += " ,ledcode ";
                                if (tnClearbalance == 0)
                                {
                                    lcSqlstatement += " HAVING sum(ledgeramount)<>sum(compledgeramount) ";
                                }
                                else
                                {
                                    lcSqlstatement += " HAVING (sum(ledgeramount)<>sum(compledgeramount) ";
                                    lcSqlstatement += " OR ledgerglcode IN (SELECT ledgerglcode ";
                                    lcSqlstatement += " FROM billallocations ";
                                    lcSqlstatement += " WHERE COALESCE(billamount,0)<>COALESCE(adjustedamount,0) ";
                                    lcSqlstatement += " AND bse_entrytype='M' ";
                                    lcSqlstatement += " GROUP BY ledgerglcode ";
                                    lcSqlstatement += " HAVING sum(billamount)<>0 ";
                                    lcSqlstatement += " UNION ";
                                    lcSqlstatement += " SELECT ledgerglcode FROM billallocations ";
                                    lcSqlstatement += " WHERE clearedflag='N' AND bse_entrytype='M' ";
                                    lcSqlstatement += " )) ";
                                }
                                lcSqlstatement += " AND ledgerglcode NOT IN (SELECT ledgerglcode FROM ledgerclosures ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND financialyear=" + loVelmera.gnFinancialyear + " ";
                                lcSqlstatement = lcSqlstatement + " AND closuredate<='" + tdLedgerdate.ToString("dd-MMM-yyyy") + "' ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithoutledgers;
                                lcSqlstatement += ")";
                                lcSqlstatement += " UNION ALL SELECT ledgerglcode FROM ledgeropenings ";
                                lcSqlstatement += " WHERE COALESCE(obdb,0)<>COALESCE(obcr,0) ";
                                lcSqlstatement += " AND bse_entrytype='M' ";
                                lcSqlstatement += " AND ledgerglcode NOT IN (SELECT ledgerglcode FROM ledgerclosures ";
                                lcSqlstatement += " WHERE bse_entrytype='M' ";
                                lcSqlstatement += " AND closureflag='Y' ";
                                lcSqlstatement = lcSqlstatement + " AND firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement = lcSqlstatement + " AND financialyear=" + loVelmera.gnFinancialyear + " ";
                                lcSqlstatement = lcSqlstatement + " AND closuredate<='" + tdLedgerdate.ToString("dd-MMM-yyyy") + "' ";
                                lcSqlstatement = lcSqlstatement + " AND " + lcBankwithoutledgers;
                                lcSqlstatement += ")) ";
                                lcSqlstatement += " ) t ";
                                lcSqlstatement += " LEFT OUTER JOIN (SELECT ledgerglcode AS glcode,sum(obdb) AS obdb,sum(obcr) AS obcr,";
                                lcSqlstatement += " sum(amt) AS amt,sum(amtcr) AS amtcr,sum(receivabledata) AS receivabledata FROM billoutstanding ";
                                lcSqlstatement = lcSqlstatement + " WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement += " GROUP BY ledgerglcode) b ON b.glcode=t.ledgerglcode ";
                                lcSqlstatement += " LEFT OUTER JOIN (SELECT ledgercode,ledgername,ledgerappdate,nightsproof,creditbillwise ";
                                lcSqlstatement = lcSqlstatement + " FROM schledgers WHERE firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement += " ) l ON l.ledgercode=t.ledgerglcode ";
                                // Heads, parent and an empty condition come from branches with a
                                // non-NULL bank code matched on ledcd; there is no dual cross
                                // join, so this result has no MAINGROUPNAME columns.
                                lcSqlstatement += " LEFT OUTER JOIN (SELECT bankcode,description AS heads,description AS parent,'' AS condition,bankcode AS ledcode ";
                                lcSqlstatement += " FROM schbranches ";
                                lcSqlstatement += " WHERE bankcode IS NOT NULL ";
                                lcSqlstatement = lcSqlstatement + " AND firmnumber='" + Sqlvalue(loVelmera.gcFirmnumber) + "' ";
                                lcSqlstatement += " ) h ON h.bankcode=t.ledcd ";
                                lcSqlstatement += " ORDER BY ";
                                if (loVelmera.gcReportorder.Trim() == "Heads")
                                {
                                    lcSqlstatement += "  heads ";
                                }
                                else
                                {
                                    lcSqlstatement += " ledgerglcode,";
                                    lcSqlstatement += "  heads ";
                                }
                                lcSqlstatement += " ,ledgerglcode";
                                lcSqlstatement += " ,ledcd";
                                lcSqlstatement += " ,RECORDOPTIONS";
                            }
                        }
                        break;
                }

                // Whichever statement was built runs on the caller's open connection and fills
                // loBillsum.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstatement, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loBillsum);

                //IF BILL ALLOCATION 
                if (tnAngleselection == 1 || tnAngleselection == 3) 
                {
                    // Only the exact angle values 1 and 3 reach this pass, which walks the rows in
                    // query order and rewrites the condition column. When the template row has no
                    // condition it writes a flat quoted field list. Otherwise it writes markup
                    // from the conditionstart, condition and conditionend templates, grouped by
                    // consecutive GL code. lcExtlink accumulates the current group's text and
                    // lcprevledgerGlcode remembers which GL code it belongs to.
                    string lcExtlink = string.Empty;
                    string lcprevledgerGlcode = string.Empty;
                    int i = 0;

                    for (i = 0; i <= loBillsum.Rows.Count - 1; ++i)
                    {
                        // Rows whose condition is NULL or empty, the Banking rows among them, are
                        // left as they are and do not end the current group.
                        if (!(String.IsNullOrEmpty(Convert.ToString(loBillsum.Rows[i]["condition"]))))
                        {
                            // The choice between the flat list and the templated markup rests on
                            // whether the first ledger head's condition template is blank.
                            if (ldtLedgerEntries.Rows.Count == 0 || string.IsNullOrWhiteSpace(Convert.ToString(ldtLedgerEntries.Rows[0]["Condition"])))
                            {
                                // Without a template the row gets a quoted list: the GL code, then
                                // appdate, name, now, cbw, amount and balance fields joined with
                                // the marker, mostly after a space. Amount is amt with ~ when
                                // positive, otherwise amtcr with -, and balance does the same with
                                // obdb and obcr. The replaces strip every +, C and - from the
                                // whole string. With marker 1, amt 0 and amtcr 40, the part reads
                                // amount=40 1.
                                loBillsum.Rows[i]["Condition"] = ("\"" + Convert.ToString(loBillsum.Rows[i]["ledgerglcode"]) + " " + lcFinancialyear
                                    + "appdate=" + Convert.ToString(loBillsum.Rows[i]["ledgerappdate"]) + lcFinancialyear
                                    + "name=" + Convert.ToString(loBillsum.Rows[i]["ledgername"]).Trim() + " " + lcFinancialyear
                                    + "now=" + Convert.ToString(loBillsum.Rows[i]["nightsproof"]).Trim() + " " + lcFinancialyear
                                    + "cbw=" + Convert.ToString(loBillsum.Rows[i]["creditbillwise"]).Trim() + " " + lcFinancialyear
                                    + "amount=" + (Convert.ToDouble(loBillsum.Rows[i]["amt"]) > 0 ? Convert.ToString(Convert.ToDouble(loBillsum.Rows[i]["amt"])) + "~" : Convert.ToString(Convert.ToDouble(loBillsum.Rows[i]["amtcr"])) + "-") + " " + lcFinancialyear
                                    + "balance=" + (Convert.ToDouble(loBillsum.Rows[i]["obdb"]) > 0 ? Convert.ToString(Convert.ToDouble(loBillsum.Rows[i]["obdb"])) + "~" : Convert.ToString(Convert.ToDouble(loBillsum.Rows[i]["obcr"])) + "-") + " " + lcFinancialyear)
                                    .Replace("+", "").Replace("C", "").Replace("-", "");
                            }
                            else
                            {
                                // A change of GL code between rows that have a condition closes
                                // the previous group and opens a new one.
                                if (lcprevledgerGlcode != Convert.ToString(loBillsum.Rows[i]["ledgerglcode"]))
                                {
                                    // Closing appends conditionend with [hyperlink] set to the
                                    // first branch code. It fills [clickevent] from the row just
                                    // before the current one: obbalance with ~ when positive, the
                                    // absolute obbalancecr with - when negative, a lone - when
                                    // zero. The group text, with ~ turned into &, goes into that
                                    // earlier row's condition. The first group skips this, so i is
                                    // at least 1 here; obbalancecr -25 gives 25-.
                                    if (!String.IsNullOrEmpty(lcprevledgerGlcode))
                                    {
                                        lcExtlink += Convert.ToString(ldtLedgerEntries.Rows[0]["conditionend"]).Replace("[hyperlink]", Convert.ToString(ldtTempbankledger.Rows[0]["ledgercode"]).Trim());

                                        if (Convert.ToDouble(loBillsum.Rows[i - 1]["obbalance"]) > 0) { lcExtlink = lcExtlink.Replace("[clickevent]", Convert.ToString(loBillsum.Rows[i - 1]["obbalance"]).Trim() + "~"); }
                                        else if (Convert.ToDouble(loBillsum.Rows[i - 1]["obbalance"]) < 0) { lcExtlink = lcExtlink.Replace("[clickevent]", Convert.ToString(Math.Abs(Convert.ToDouble(loBillsum.Rows[i - 1]["obbalancecr"]))).Trim() + "-"); }
                                        else { lcExtlink = lcExtlink.Replace("[clickevent]", "-"); }

                                        loBillsum.Rows[i - 1]["Condition"] = lcExtlink.Replace('~', '&');
                                    }
                                    // The new group starts from conditionstart. If that text
                                    // contains <A Onclick='openLdallocation, that part is replaced
                                    // by the row's ledcode; otherwise [glcode] is replaced by the
                                    // GL code.
                                    if (ldtLedgerEntries.Rows[0]["conditionstart"].ToString().IndexOf("<A Onclick='openLdallocation") >= 0)
                                    {
                                        lcExtlink = Convert.ToString(ldtLedgerEntries.Rows[0]["conditionstart"]).Replace("<A Onclick='openLdallocation", Convert.ToString(loBillsum.Rows[i]["ledcode"]).Trim());
                                    }
                                    else
                                    {
                                        lcExtlink = Convert.ToString(ldtLedgerEntries.Rows[0]["conditionstart"]).Replace("[glcode]", Convert.ToString(loBillsum.Rows[i]["ledgerglcode"]).Trim());
                                    }
                                    // [title] becomes the row's heads and the marker is appended,
                                    // then every +, C and - is removed from the opening text.
                                    lcExtlink = (lcExtlink.Replace("[title]", Convert.ToString(loBillsum.Rows[i]["heads"]).Trim()) + lcFinancialyear).Replace("+", "").Replace("C", "").Replace("-", "");
                                    // Remembering the GL code means later rows with the same code
                                    // only append their own per-row text.
                                    lcprevledgerGlcode = Convert.ToString(loBillsum.Rows[i]["ledgerglcode"]);
                                }
                                // Each row with a condition appends one copy of the condition
                                // template and fills its placeholders from this row. Replace works
                                // on the whole accumulated string, so any placeholder left in the
                                // group's opening text is also filled from the group's first row.
                                lcExtlink += Convert.ToString(ldtLedgerEntries.Rows[0]["Condition"]);

                                // With obbalance 120 the placeholder becomes 120~, which is later
                                // written as 120&; a negative balance uses the absolute
                                // obbalancecr followed by -, and zero gives a lone -.
                                if (Convert.ToDouble(loBillsum.Rows[i]["obbalance"]) > 0) { lcExtlink = lcExtlink.Replace("[clickevent]", Convert.ToString(loBillsum.Rows[i]["obbalance"]).Trim() + "~"); }
                                else if (Convert.ToDouble(loBillsum.Rows[i]["obbalance"]) < 0) { lcExtlink = lcExtlink.Replace("[clickevent]", Convert.ToString(Math.Abs(Convert.ToDouble(loBillsum.Rows[i]["obbalancecr"]))).Trim() + "-"); }
                                else { lcExtlink = lcExtlink.Replace("[clickevent]", "-"); }

                                // [hyperlink] takes the first branch row's code as read, without
                                // the Trim used when a group closes, and [ledcd] takes this row's
                                // trimmed ledcd.
                                lcExtlink = lcExtlink.Replace("[hyperlink]", Convert.ToString(ldtTempbankledger.Rows[0]["ledgercode"]));
                                lcExtlink = lcExtlink.Replace("[ledcd]", Convert.ToString(loBillsum.Rows[i]["ledcd"]).Trim());

                                // [receivable] follows the same sign rule on receivabledata alone:
                                // 30 gives 30~, -30 gives 30-, and zero gives -.
                                if (Convert.ToDouble(loBillsum.Rows[i]["receivabledata"]) > 0) { lcExtlink = lcExtlink.Replace("[receivable]", Convert.ToString(loBillsum.Rows[i]["receivabledata"]).Trim() + "~"); }
                                else if (Convert.ToDouble(loBillsum.Rows[i]["receivabledata"]) < 0) { lcExtlink = lcExtlink.Replace("[receivable]", Convert.ToString(Math.Abs(Convert.ToDouble(loBillsum.Rows[i]["receivabledata"]))).Trim() + "-"); }
                                else { lcExtlink = lcExtlink.Replace("[receivable]", "-"); }

                                // [trandate] is tdTransactiondate in dd-MMM-yyyy form; when the
                                // caller leaves the parameter at its default it prints
                                // DateTime.MinValue.
                                lcExtlink = lcExtlink.Replace("[trandate]", Convert.ToString(tdTransactiondate.ToString("dd-MMM-yyyy")));
                                lcExtlink = lcExtlink.Replace("[ledgername]", Convert.ToString(loBillsum.Rows[i]["ledgername"]).Trim());
                                lcExtlink = lcExtlink.Replace("[now]", Convert.ToString(loBillsum.Rows[i]["nightsproof"]).Trim());
                                lcExtlink = lcExtlink.Replace("[cbw]", Convert.ToString(loBillsum.Rows[i]["creditbillwise"]).Trim());
                                lcExtlink = lcExtlink.Replace("[amount]", (Convert.ToDouble(loBillsum.Rows[i]["amt"]) > 0 ? Convert.ToString(Convert.ToDouble(loBillsum.Rows[i]["amt"])) + "~" : Convert.ToString(Convert.ToDouble(loBillsum.Rows[i]["amtcr"])) + "-"));
                                // [appdate] needs a convertible ledgerappdate, so a row that has a
                                // condition but a NULL ledgerappdate ends the whole call in the
                                // catch block.
                                lcExtlink = lcExtlink.Replace("[appdate]", Convert.ToDateTime(loBillsum.Rows[i]["ledgerappdate"]).ToString("dd-MMM-yyyy"));
                                // [dramt] and [cramt] become Amount followed by obdb with ~ or
                                // obcr with - when that side is positive, and vanish otherwise;
                                // both can appear for the same row.
                                lcExtlink = lcExtlink.Replace("[dramt]", (Convert.ToDouble(loBillsum.Rows[i]["obdb"]) > 0 ? "Amount " + Convert.ToString(Convert.ToDouble(loBillsum.Rows[i]["obdb"])) + "~" : ""));
                                lcExtlink = lcExtlink.Replace("[cramt]", (Convert.ToDouble(loBillsum.Rows[i]["obcr"]) > 0 ? "Amount " + Convert.ToString(Convert.ToDouble(loBillsum.Rows[i]["obcr"])) + "-" : ""));
                                lcExtlink = lcExtlink.Replace("[glcode]", Convert.ToString(loBillsum.Rows[i]["ledgerglcode"]).Trim());
                                lcExtlink = lcExtlink.Replace("[title]", Convert.ToString(loBillsum.Rows[i]["heads"]).Trim());
                            }
                        }
                    }
                    // After the loop i equals the row count, so i-1 is the last row. The final
                    // group is closed here with conditionend and stored in that row. Here
                    // [clickevent] uses obbalance itself with - when it is not positive, so -25
                    // becomes -25-. This runs whenever there are rows; if no row had a condition,
                    // only the conditionend text is written.
                    if (loBillsum.Rows.Count != 0)
                    {
                        lcExtlink += Convert.ToString(ldtLedgerEntries.Rows[0]["conditionend"]).Replace("[hyperlink]", Convert.ToString(ldtTempbankledger.Rows[0]["ledgercode"]).Trim()).Replace("[clickevent]", (Convert.ToDouble(loBillsum.Rows[i - 1]["obbalance"]) > 0 ? Convert.ToString(loBillsum.Rows[i - 1]["obbalance"]).Trim() + "~" : Convert.ToString(loBillsum.Rows[i - 1]["obbalance"]).Trim() + "-"));
                        loBillsum.Rows[i - 1]["Condition"] = lcExtlink.Replace('~', '&');
                    }
                }

                
                // csf is the same object as loVelmera, so on success gcErrormessage carries a
                // count such as No of records in Billsum 12. Callers have to test the return value
                // for null rather than the message for emptiness.
                Velmera.branomex csf = loVelmera;
                csf.gcErrormessage = "No of records in Billsum " + loBillsum.Rows.Count.ToString();

                // The connection is closed on success as well, so the caller must reopen it before
                // using it again.
                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }

                return loBillsum;
            }
            catch (Exception ex)
            {

                // Keeps the stack trace from six characters past the first occurrence of branomex;
                // when that text is absent or matches at index 0 the trace part stays empty.
                String lcRegularExpressionMatch = string.Empty;

                if ((Regex.IsMatch(ex.StackTrace, "branomex")))
                {
                    if ((Regex.Match(ex.StackTrace, "branomex")).Index > 0)
                    {
                        lcRegularExpressionMatch = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, "branomex").Index + 6);
                    }

                }

                // The message combines the exception text, the name of this method as reported by
                // reflection (Billsummary) and the cut stack trace.
                loVelmera.gcErrormessage = " Error in class " + ex.Message + Environment.NewLine + "In method of " + System.Reflection.MethodBase.GetCurrentMethod().Name + " stack trace " + lcRegularExpressionMatch;
                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }

                // The log entry receives the method name, the full stack trace, the message, the
                // firm, the user id joined directly to the login IP address, and lcSqlstatement.
                // When the error came from a Fill, that is the statement that failed.
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstatement);

                return null;
            }
        }

        /// <summary>
        /// Doubles every single quote so a value can sit between quotes in the SQL text; for
        /// example AB'C becomes AB''C. A null input returns null, which string concatenation treats
        /// as empty.
        /// </summary>
        private static string Sqlvalue(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }
        
    }
}
