/*
 * Builds and runs one Oracle query that totals the quantities from security report rows and
 * imposed pay-in rows, grouped by segment, scrip, client and settlement, and returns the result as
 * a DataTable. All shared state sits on the Velmera.branomex object passed in. The method uses its
 * open gcConn and closes it on every exit after the connection check. It replaces its
 * moDataadapter and leaves the outcome in gcErrormessage. A branch condition and an exchange
 * condition are built first and spliced into the SQL text; the exchange values travel as named
 * Oracle parameters. Any exception is logged through WriteToErrorLog together with the SQL built
 * so far, and the method returns null.
 */
using System;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Json;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess;

namespace AldeRia
{
    public partial class branomex
	{
        /// <summary>
        /// Returns null, with the reason in loVelmera.gcErrormessage, in four cases: a 32-bit
        /// process on a 64-bit OS, a gcConn that is not open, a query that finds no rows, or
        /// anything that throws. Otherwise it returns the filled table.
        /// </summary>
        public DataTable beneficiaryholding(int tnDatasessionid, int tnAngleselection, string tcDbfalias, string tcBackend, DateTime tdUptodate,
            string tcOperation, string tcDpcode, string tcDpid, int tnEntireexchange, string tcExchangecode, string tcMainstring, int tnHaircut,
            string tcClispecfilter, DateTime tdMarketdate, DateTime tdIllstartdate, Velmera.branomex loVelmera, int tnEconfirmFlag)
        {
            // Kept outside the try so the catch block can pass whatever SQL had been built to
            // WriteToErrorLog.
            string sqlstr = String.Empty;

            try
            {
               
                
                    // A 32-bit process on a 64-bit OS is turned away before any SQL is built, and
                    // the connection is closed on the way out, as on the later exits.
                    if (System.Environment.Is64BitOperatingSystem)
                    {
                        if (System.Environment.Is64BitProcess == false)
                        {
                            loVelmera.gcErrormessage = "You must set Platform target to x64 and try again.";
                            if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                            {
                                loVelmera.gcConn.Close();
                            }
                            return null;
                        }
                    }

                    // The connection is never opened here: the caller must supply an open gcConn,
                    // and this exit leaves it as it is.
                    if (loVelmera.gcConn.State != ConnectionState.Open)
                    {
                        loVelmera.gcErrormessage = "Connection state is closed";
                        return null;
                    }

                 
                        DataTable dtbl = new DataTable();
                        // Stays empty unless gcBranchid starts with H and is not HO. Otherwise it
                        // holds an and-prefixed condition that is appended to the security report
                        // half of the query.
                        string branchcodestring = string.Empty;

                        // Substring(0, 1) needs gcBranchid to have at least one character; an
                        // empty id throws, and the catch block handles it.
                        if (loVelmera.gcBranchid.Substring(0, 1) == "H")
                        {
                            if (loVelmera.gcBranchid != "HO")
                            {
                                //nSubho = 1
                                if (loVelmera.gnSubho == 1)
                                {
                                    // Example: gaSubbranchho {A1, B2, blank} gives and (
                                    // ACTIVITYCODE ='A1' or ACTIVITYCODE ='B2' ). After A1 the
                                    // next entry B2 is not blank, so or is added. After B2 the
                                    // next entry is blank, so the group is closed and the loop
                                    // stops.
                                    int j = 0;
                                    branchcodestring = "and (";
                                    for (j = 0; j <= loVelmera.gaSubbranchho.Length - 1; j++)
                                    {
                                        // Each code is written as a quoted literal with its single
                                        // quotes doubled, so O'K becomes 'O''K'; a null entry
                                        // becomes an empty literal.
                                        branchcodestring = branchcodestring + " ACTIVITYCODE ='" + (loVelmera.gaSubbranchho[j] ?? string.Empty).Replace("'", "''") + @"' ";
                                        // The entry at j is always written. The group ends either
                                        // at the last array slot or just before the first blank
                                        // entry that follows.
                                        if (j + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                        {
                                            if (loVelmera.gaSubbranchho[j + 1].Trim() != string.Empty)
                                            {
                                                branchcodestring += " or ";
                                            }
                                            else
                                            {
                                                branchcodestring += " )";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            branchcodestring += " )";
                                        }
                                    }

                                    // When any of these eight flags is 1, a second and-group over
                                    // gaSubbranchcode is added. The if-chain below sets the
                                    // priority: family, then subfamily, dealer, current dealer,
                                    // cross dealer, team leader and introducer, with relationship
                                    // manager taking every remaining case.
                                    if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1
                                        || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1
                                        || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        j = 0;
                                        branchcodestring += "and (";
                                        for (j = 0; j <= loVelmera.gaSubbranchcode.Length - 1; j++)
                                        {
                                            string subbranchcode = (loVelmera.gaSubbranchcode[j] ?? string.Empty).Replace("'", "''");
                                            if (loVelmera.gnFamilyfilter == 1)
                                            {
                                                branchcodestring = branchcodestring + " FAMILY ='" + subbranchcode + @"' ";
                                            }
                                            else if (loVelmera.gnSubFamilyfilter == 1)
                                            {
                                                branchcodestring = branchcodestring + " SUBFAMILY ='" + subbranchcode + @"' ";
                                            }
                                            else if (loVelmera.gnDealerfilter == 1)
                                            {
                                                branchcodestring = branchcodestring + " DEALER ='" + subbranchcode + @"' ";
                                            }
                                            else if (loVelmera.gnCurDealerfilter == 1)
                                            {
                                                branchcodestring = branchcodestring + " CURRENTDEALER ='" + subbranchcode + @"' ";
                                            }
                                            else if (loVelmera.gnCrossdealerfilter == 1)
                                            {
                                                // Cross dealer matches a code against either DEALER
                                                // or CURRENTDEALER. The group's parentheses keep
                                                // these or terms apart from the outer and
                                                // conditions.
                                                branchcodestring = branchcodestring + " DEALER ='" + subbranchcode + @"' or CURRENTDEALER ='" + subbranchcode + @"' ";
                                            }
                                            else if (loVelmera.gnTeamleaderfilter == 1)
                                            {
                                                branchcodestring = branchcodestring + " TEAMLEADER ='" + subbranchcode + @"' ";
                                            }
                                            else if (loVelmera.gnIntroducerfilter == 1)
                                            {
                                                branchcodestring = branchcodestring + " INTRODUCER ='" + subbranchcode + @"' ";
                                            }
                                            else
                                            {
                                                branchcodestring = branchcodestring + " RELATIONSHIPMGR ='" + subbranchcode + @"' ";
                                            }
                                            // Uses the same closing rule as the activity code
                                            // group: close at the array end, or before the first
                                            // blank entry that follows.
                                            if (j + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                            {
                                                if (loVelmera.gaSubbranchcode[j + 1].Trim() != string.Empty)
                                                {
                                                    branchcodestring += " or ";
                                                }
                                                else
                                                {
                                                    branchcodestring += " )";
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                branchcodestring += " )";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a sub-head-office list, the single gcBranchcode
                                    // restricts ACTIVITYCODE.
                                    branchcodestring = @"and ACTIVITYCODE ='" + (loVelmera.gcBranchcode ?? string.Empty).Replace("'", "''") + @"' ";
                                }
                            }
                        }

                        string sidestring = "";
                        System.Collections.Generic.List<OracleParameter> laExchangeparams = new System.Collections.Generic.List<OracleParameter>();

                        // An entire-exchange request adds no exchange condition at all.
                        if (tnEntireexchange == 1)
                        {
                            sidestring = "";
                        }
                        else
                        {
                            // tcExchangecode is pipe-separated, so A|B becomes A','B before
                            // BuildInList is called. BuildInList receives the prefix pExchange and
                            // laExchangeparams, which collects the Oracle parameters that are
                            // later added to the select command and bound by name.
                            sidestring = @" and Trn.Exchange in (" + tranpluspos.tranposplus.BuildInList(tcExchangecode.Replace("|", @"','"), "pExchange", laExchangeparams) + @") ";
                        }

                        // differentiate query based on angle.
                        int tnAngle = Math.Abs(tnAngleselection);

                        // Math.Abs makes -8 and 8 run the same query. For any other magnitude no
                        // SQL is appended, and sqlstr stays empty when it reaches the adapter.
                        if (tnAngle == 8)
                        {
                            string tcBlockqt = string.Empty;
                            // Escaped once and reused as the firm filter on every table in both
                            // halves.
                            string firmnumber = (loVelmera.gcFirmnumber ?? string.Empty).Replace("'", "''");

                            // The inner set QT unions security report rows with imposed pay-in
                            // rows; each gives holding 0 and its own quantity as AdditionalQty,
                            // and the outer query sums them per group and fills every other column
                            // with constant zeros. setid joins the settlement fields with ~: id
                            // S1, period P, exchange E and segment C give S1~P~E~C, and a null
                            // period gives S1~E~C. boid lists each client's dp_code||bo_code
                            // pairs, comma-separated, matched on the last 11 characters of the
                            // account number.
                            sqlstr = sqlstr + @"select  trn_segment,scrip_cd,scripname, TRN_MISID as clicode, misname,  
                                        case when settlement_period is not null then settlement_id || '~' || settlement_period || '~' || exchange || '~' || segment            else settlement_id || '~' || exchange || '~' || segment end setid, 
                                        sum(holding) as holding, 0 as collqty, 0 as auctioned, 0 as shortage, sum(AdditionalQty) as DPMQINCQTY, 0 as ISSUEQTY, 0 as BENHOLDPLDGCM, 0 as BENHOLDLDGQM, 0 as NETLENDING, 0 as NETBORROWING, 0 as UNCLEAR,
                                        0 as UNCLEARQT, 0 as SUSPENSEQTY, 0 as MELTINGVAULTQTY, 0 as UNAPPROVEDQT, 0 as RESERVEDQTY, 0 as INSPECTIONQTY, 0 as UNMAPPED, 0 as MARGINPLDGQT, 0 as PTSTOCKBAL, 0 as REMISIERQTY,
                                        0 as AVAILABLEQTY, 0 as BILATERALQTY, 0 as FREEQTY, 0 as OPENTRNQTY, 0 as FROZENQTY, 0 as PLEDGEQTY, 0 as SELFQTY, 0 as SLBDNET, 0 as NSEBUL, 0 as BSEBUL, 0 as CASBUL, 0 as MYBUL, 0 as MYCASBUL,
                                        0 as TRADEQTYAFTRCO, 0 as ISSUERQTY, 0 as COLLREQQTY, 0 as PLEDGEMTMQTY, 0 as STTFQTY,0 as minqty,0 as maxqty,0 as avgqty,0 as bestqty, 0 as QUOTSOLOQTY, 
                                        0 as QUOTDPHLDQTY, 0 as QUOTBORROWQTY, 0 as QUOTNEBRQTY, 0 as DEMATTAXQTY, 0 as ISSUEUSENAPRQTY, 0 as REVOCABLEQTY, 0 as SOFACONTRACTQTY,0 as STNCPTSHORTAGE,0 as QUOTLENT,0 as AGRSELLTRNQTY,0 as ELLQTY, 0 as MARGINPLDGINQTY, 0 as ORGMARGINPLDGINQTY from      
                                            (select Trn.TRN_SEGMENT as trn_segment, Trn.TRN_SCRIPCD as scrip_cd, ei.scripname, Trn.TRN_MISID, boid.misname,
                                            Trn.SETTLEMENT_ID as settlement_id, Trn.settlement_period, Trn.exchange, Trn.segment,
                                            0 as holding, Trn.DPM_QTY as AdditionalQty
                                            from Security_report_v10 Trn
                                            inner join exchange_instruments ei on Trn.TRN_SCRIPCD = ei.SCRIP_CD
                                            inner join client_mst clm on Trn.TRN_MISID = clm.accountnumber
                                            left outer join (select cp.clicode, LISTAGG(dp_code||bo_code,',') WITHIN GROUP (ORDER BY BO_DPMID) misname
                                                from CLIENT_PERSONAL_BO_DTLS cp group by cp.clicode) boid
                                            on boid.CLICODE = substr(clm.Accountnumber,-11)
                                            where Trn.DPM_QTY <> 0 " + tcBlockqt + " ";
                            // A security report row counts only when its TRN_TYPE is one of this
                            // fixed list of codes.
                            sqlstr += @"and Trn.TRN_TYPE in ('1192','1193','1299','1198','1199','1194','1185','1186','1260','1261','1313','1421','1356','1357','1358','1359','1210','1147','1148','1139','1140','1484','1485','1486','1487','1488','1489','1520','1521',
                                            '1624','1625','1329','1330','2010','2087','2088','1453','1725','1726','1727','1728','1766','1767','1768','1769','1206','1731','1732','1733','1734') ";
                            sqlstr = sqlstr + @"and Trn.FIRMNUMBER = '" + firmnumber + @"' ";
                            // Only rows whose tranuptodate is strictly after the market date
                            // qualify. The date text uses the current culture's month
                            // abbreviation, which to_date must be able to read as DD-MON-YYYY
                            // under the session's language.
                            sqlstr = sqlstr + @"and Trn.tranuptodate > to_date('" + tdMarketdate.ToString("dd-MMM-yyyy") + @"','DD-MON-YYYY') ";
                            // Rows whose CREATEDBY starts with EOD are left out.
                            sqlstr += @"and Trn.CREATEDBY NOT like 'EOD%' ";
                            // The exchange IN list is appended here, so it filters Trn.Exchange in
                            // the security report half only.
                            sqlstr = sqlstr + @"and ei.FIRMNUMBER = '" + firmnumber + @"' " + sidestring;
                            // tcMainstring is spliced in raw between two conditions, so it must be
                            // a complete fragment that carries its own leading connector.
                            sqlstr = sqlstr + " " + tcMainstring + @" and clm.FIRMNUMBER = '" + firmnumber + @"' ";
                            // NVL turns a null remark into X so that such rows pass the NOT IN
                            // test. A bare null would make NOT IN unknown and drop the row.
                            sqlstr = sqlstr + @"and NVL(Trn.spl_remark,'X') not in ('XDF','XD1') " + branchcodestring + " ";
                            // The imposed pay-in half joins instruments on scrip, exchange and
                            // segment. It receives none of the branch, exchange or tcMainstring
                            // conditions.
                            sqlstr += @"
                                            union all
                                            select clm.segment as trn_segment, clm.Scrip_cd as scrip_cd, ei.scripname, clm.client_code as TRN_MISID, boid.misname,
                                            clm.settm_id as settlement_id, clm.settlement_period, clm.exchange, clm.segment,
                                            0 as holding, clm.QTY as AdditionalQty
                                            from imposed_payin_summ_v10 clm
                                            inner join exchange_instruments ei on clm.scrip_cd = ei.scrip_cd and clm.EXCHANGE = ei.EXCHANGE and clm.SEGMENT = ei.SEGMENT
                                            left outer join (select cp.clicode, LISTAGG(dp_code||bo_code,',') WITHIN GROUP (ORDER BY BO_DPMID) misname
                                                from CLIENT_PERSONAL_BO_DTLS cp group by cp.clicode) boid
                                            on boid.CLICODE = substr(clm.client_code,-11) ";
                            // trunc drops the time part, so anything submitted during the
                            // tdUptodate day itself is included.
                            sqlstr = sqlstr + @"where trunc(clm.submitted_date) <= to_date('" + tdUptodate.ToString("dd-MMM-yyyy") + @"','DD-MON-YYYY') ";
                            sqlstr = sqlstr + @"and clm.FIRMNUMBER = '" + firmnumber + @"' and ei.FIRMNUMBER = '" + firmnumber + @"' ";
                            // Flag 1 keeps only e-confirmed rows. Flag 2 keeps the rest, with a
                            // null status counting as N. Any other value leaves the status
                            // unfiltered. This filter applies only to the pay-in half.
                            if (tnEconfirmFlag == 1)
                            {
                                sqlstr += @"and NVL(clm.ECONFIRM_STATUS,'N') = 'Y' ";
                            }
                            else if (tnEconfirmFlag == 2)
                            {
                                sqlstr += @"and NVL(clm.ECONFIRM_STATUS,'N') <> 'Y' ";
                            }
                            // Every input row has holding 0, so the summed holding column is 0,
                            // and DPMQINCQTY carries the combined quantity of both sources for
                            // each group.
                            sqlstr += @"
                                            ) QT
                                            group by trn_segment, scrip_cd, scripname, TRN_MISID, misname, settlement_id, settlement_period, exchange, segment
                                            order by trn_segment, TRN_MISID, scrip_cd";
                        }

    // A new adapter replaces whatever loVelmera.moDataadapter held before.
    loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(sqlstr, loVelmera.gcConn);
                // Binding by name lets each exchange parameter match its placeholder regardless of
                // the order in which the parameters were added.
                loVelmera.moDataadapter.SelectCommand.BindByName = true;
                loVelmera.moDataadapter.SelectCommand.Parameters.AddRange(laExchangeparams.ToArray());
                loVelmera.moDataadapter.Fill(dtbl);

                    // An empty result is reported as null rather than as an empty table, and the
                    // connection is closed.
                    if (dtbl.Rows.Count == 0)
                    {
                        loVelmera.gcErrormessage = "No Records found for the .";
                        if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }

                    // The count is appended directly: 12 rows give Records retrieved Successfully
                    // .12.
                    loVelmera.gcErrormessage = "Records retrieved Successfully ." + dtbl.Rows.Count.ToString();

                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }

                    return dtbl;
            }
            catch (Exception ex)
            {
                int tnLineNumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line [0-9]+"))
                {
                    // Conversion.Val of the match index is positive whenever the match does not
                    // begin at position 0.
                    if (Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line [0-9]+").Index) > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out tnLineNumber);
                    }
                }

                loVelmera.gcErrormessage = "An Error has occured while retrieving Sale After Consolidation."
                                            + ex.Message + Environment.NewLine + @"Method :"
                                            + System.Reflection.MethodBase.GetCurrentMethod().Name + "  Line : " + tnLineNumber;
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // The log call carries a fixed code, the stack trace, the message, the firm, the
                // user id joined with the login address, and the SQL text built so far.
                loVelmera.WriteToErrorLog("CODE = " + (1711080), ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress,sqlstr);

                return null;
            }
        }
}

}
