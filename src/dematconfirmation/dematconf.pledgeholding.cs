/*
 * Builds one Oracle query that reports a firm's depository holdings as of an end date and runs it
 * into a DataTable. The query has seven blocks joined by union all: demat balances, quantities the
 * client pledged, quantities pledged to the client, pending balances, third-party receipts,
 * blocked holdings and demat requests. The method first turns the branch rights held on the
 * loVelmera object, and the client code, name and list filters, into SQL fragments. Every block
 * reuses those fragments. An outer select then works out free quantity and values, and can join
 * extra browse columns. The connection must be open on entry, and the method closes it on every
 * path that gets past the first check.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;
using Velmera;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace dematconfirmation
{
    public partial class dematconf
    {
        /// <summary>
        /// Returns the filled table, or null when the connection is closed, the process is 32-bit
        /// on a 64-bit OS, or the query fails. In each null case the reason is in
        /// loVelmera.gcErrormessage. tnAngleselection 1 gives a scrip-first sort and a case-folded
        /// name range. tnPickupLtp 1 prices with the latest LTP instead of the closing price.
        /// tnProductbreakup 1 fills CATEGORY and drops scrips with no category.
        /// </summary>
        public DataTable dematpluspledgeholding(Velmera.branomex loVelmera,DateTime tdStartdate, DateTime tdEnddate, String tcClientfilter, int tnAngleselection, String tcStartclientnamefilter
          , String tcEndclientnamefilter, String tcStartclientcode, String tcEndclientcode, int tnPickupLtp, DateTime tdMarketdate, Boolean tlBrowsedata, int tnProductbreakup)
        {
          int I;
          // Stays in scope for the catch block, so the error log gets whatever SQL had been built
          // when the failure happened.
          String lcSql="";
          String lcBranchcode = "", lcSubhocodevalue="";
          var loTable = new DataTable();

          // The three date and six client fragments exist because each union block filters
          // different table aliases and columns. For example, the client code is ph.pledge_dpm_id
          // in the pledge block and ar.ca_clientid in the receipt block.
          String lcDematdate, lcPledgedate, lcPledgeedate;
          String lcDematclient, lcPledgeclient, lcPledgeeclient, lcReceiptclient, lcBlockedclient, lcPendingclient;
          String lcEndDate, lcMarketDate;

          try
          {
            // This early return leaves the connection as it was, unlike the later exits. A caller
            // must reopen it before each call, because a successful run closes it.
            if (loVelmera.gcConn.State != System.Data.ConnectionState.Open)
            {
                loVelmera.gcErrormessage = "Database connection is not open.";
                return null;
            }

            // On a 32-bit OS this check is skipped. Only a 32-bit process on a 64-bit OS is turned
            // away, and in that case the connection is closed first.
            if (System.Environment.Is64BitOperatingSystem)
            {
                if (!System.Environment.Is64BitProcess)
                {
                    loVelmera.gcErrormessage = "This report needs the 64-bit version of the application.";
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
            }

            // Each single quote is doubled so that the value still ends where intended once it is
            // pasted between quotes in the SQL text. For example, O'Neil becomes O''Neil. Null
            // inputs are left null and are later treated like empty ones.
            if (tcClientfilter != null) tcClientfilter = tcClientfilter.Replace("'", "''");
            if (tcStartclientnamefilter != null) tcStartclientnamefilter = tcStartclientnamefilter.Replace("'", "''");
            if (tcEndclientnamefilter != null) tcEndclientnamefilter = tcEndclientnamefilter.Replace("'", "''");
            if (tcStartclientcode != null) tcStartclientcode = tcStartclientcode.Replace("'", "''");
            if (tcEndclientcode != null) tcEndclientcode = tcEndclientcode.Replace("'", "''");

            lcBranchcode = "";
            lcSubhocodevalue = "";

            // Branch filter
            if (loVelmera.gcBranchid.Substring(0, 1) == "A")
            {
                // Reached only when gcBranchid starts with A. Any other gcBranchid, or exactly ALL
                // BRANCH, leaves both branch fragments empty, so no branch restriction is applied.
                if (loVelmera.gcBranchid != "ALL BRANCH")
                {
                    // With gnSubho other than 1 the filter is the single gcBranchcode. With 1 it
                    // is a list built from the user's branch arrays.
                    if (loVelmera.gnSubho == 1)
                    {
                        I = 0;

                        // Check whether it is Superuser Log On
                        if ((loVelmera.gaSubbranchho.Length <= 75) || (loVelmera.gnIndividuallogin == 1))
                        {
                            // Builds an IN list from gaSubbranchho. It stops at the first blank
                            // entry. For example, {B1, B2, "", B9} gives " and br.brcode in ('B1',
                            // 'B2')" and never reaches B9.
                            lcBranchcode = " and br.brcode in (";

                            for (I = 0; I <= loVelmera.gaSubbranchho.Length - 1; I++)
                            {
                                lcBranchcode = lcBranchcode + "'" + loVelmera.gaSubbranchho[I] + "'";

                                // When the current item is the last element, the list is closed
                                // here instead of at a blank entry.
                                if ((I + 1) <= (loVelmera.gaSubbranchho.Length - 1))
                                {
                                    if ((loVelmera.gaSubbranchho[(I + 1)].Trim() != String.Empty))
                                    {
                                        lcBranchcode = lcBranchcode + ", ";
                                    }
                                    else
                                    {
                                        lcBranchcode = lcBranchcode + ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcBranchcode = lcBranchcode + ")";
                                }
                            }
                        }
                        else
                        {
                            // When the branch array is longer than 75 entries and the login is not
                            // individual, the list is just gcFirmnumber and gcUserid used as
                            // branch codes.
                            lcBranchcode = " and br.brcode in (";
                            lcBranchcode = lcBranchcode + "'" + loVelmera.gcFirmnumber + "','" + loVelmera.gcUserid + "'";
                            lcBranchcode = lcBranchcode + ")";
                        }

                        // Any one of the seven filter flags turns on a tam.subho_code restriction.
                        // Every block joins tam, so this fragment fits into all of them unchanged.
                        if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1)
                        {
                            I = 0;
                            lcSubhocodevalue = lcSubhocodevalue + " and tam.subho_code in (";

                            for (I = 0; I <= loVelmera.gaSubbranchcode.Length - 1; I++)
                            {
                                // Each arm of this chain appends the same quoted code. The output
                                // depends only on whether some flag is 1, not on which one.
                                if (loVelmera.gnFamilyfilter == 1)
                                {
                                    lcSubhocodevalue = lcSubhocodevalue + "'" + loVelmera.gaSubbranchcode[I] + "'";
                                }
                                else if (loVelmera.gnSubFamilyfilter == 1)
                                {
                                    lcSubhocodevalue = lcSubhocodevalue + "'" + loVelmera.gaSubbranchcode[I] + "'";
                                }
                                else if (loVelmera.gnDealerfilter == 1)
                                {
                                    lcSubhocodevalue = lcSubhocodevalue + "'" + loVelmera.gaSubbranchcode[I] + "'";
                                }
                                else if (loVelmera.gnCurDealerfilter == 1)
                                {
                                    lcSubhocodevalue = lcSubhocodevalue + "'" + loVelmera.gaSubbranchcode[I] + "'";
                                }
                                else if (loVelmera.gnTeamleaderfilter == 1)
                                {
                                    lcSubhocodevalue = lcSubhocodevalue + "'" + loVelmera.gaSubbranchcode[I] + "'";
                                }
                                else if (loVelmera.gnIntroducerfilter == 1)
                                {
                                    lcSubhocodevalue = lcSubhocodevalue + "'" + loVelmera.gaSubbranchcode[I] + "'";
                                }
                                else
                                {
                                    lcSubhocodevalue = lcSubhocodevalue + "'" + loVelmera.gaSubbranchcode[I] + "'";
                                }

                                // The same stop-at-first-blank rule as the branch list applies
                                // here. For example, {S1, " "} gives " and tam.subho_code in
                                // ('S1')".
                                if ((I + 1) <= (loVelmera.gaSubbranchcode.Length - 1))
                                {
                                    if (((loVelmera.gaSubbranchcode[(I + 1)].Trim() != String.Empty)))
                                    {
                                        lcSubhocodevalue = lcSubhocodevalue + ", ";
                                    }
                                    else
                                    {
                                        lcSubhocodevalue = lcSubhocodevalue + ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcSubhocodevalue = lcSubhocodevalue + ")";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-sub-HO users get a one-element list. That still fits the br.brcode
                        // text that later blocks rewrite to their own broker column.
                        lcBranchcode = " and br.brcode in ('" + loVelmera.gcBranchcode + "')";
                    }
                }
            }

            //BranchFilter ends here

            loTable = new DataTable();
            // The end and market dates are passed to Oracle as text in day, abbreviated month,
            // year form. Every block compares against them through to_date.
            lcEndDate = tdEnddate.ToString("dd/MMM/yyyy");
            lcMarketDate = tdMarketdate.ToString("dd/MMM/yyyy");

            lcDematdate = "";
            lcPledgedate = "";
            lcPledgeedate = "";
            // The demat cutoff uses the bn alias. The pledge and pledgee cutoffs use ph, because
            // they are added to blocks over the pledge table.
            lcDematdate = lcDematdate + " and bn.holding_date <=to_date('" + tdEnddate.ToString("dd/MMM/yyyy") + "','DD/MM/YYYY')";
            lcPledgedate = " and ph.holding_date <=to_date('" + tdEnddate.ToString("dd/MMM/yyyy") + "','DD/MM/YYYY')";
            lcPledgeedate = " and ph.holding_date <=to_date('" + tdEnddate.ToString("dd/MMM/yyyy") + "','DD/MM/YYYY')";

            lcDematclient = String.Empty;
            lcPledgeclient = String.Empty;
            lcPledgeeclient = String.Empty;
            lcReceiptclient = String.Empty;
            lcBlockedclient = String.Empty;
            lcPendingclient = String.Empty;

            //For Clientwise
            if (tnAngleselection == 1)
            {
                // The comma list turns into an IN list by swapping each comma for
                // quote-comma-quote. For example, C1,C2 becomes in('C1','C2'). A space after a
                // comma would stay inside the quoted code.
                if (!String.IsNullOrEmpty(tcClientfilter))
                {
                    // This assignment replaces the fragment instead of appending, which is why the
                    // client list is applied before the name and code ranges that append to it.
                    lcDematclient = " and bn.beneficiary_code in('" + tcClientfilter.Replace(",", "','") + "')";
                    lcPledgeclient = " and ph.pledge_dpm_id in('" + tcClientfilter.Replace(",", "','") + "')";
                    lcPledgeeclient = " and ph.beneficiary_code in('" + tcClientfilter.Replace(",", "','") + "')";
                    lcReceiptclient = " and ar.ca_clientid in('" + tcClientfilter.Replace(",", "','") + "')";
                    lcBlockedclient = " and bn.beneficiary_code in('" + tcClientfilter.Replace(",", "','") + "')";
                    lcPendingclient = " and bn.beneficiary_code in('" + tcClientfilter.Replace(",", "','") + "')";
                }

                // The name range is applied only when both ends are given. Here the stored name is
                // upper-cased, so the bounds are expected in upper case. The pledgee block uses
                // pt.sh_name, the pledgee's name, instead of the pledgor's.
                if ((!String.IsNullOrEmpty(tcStartclientnamefilter)) && (!String.IsNullOrEmpty(tcEndclientnamefilter)))
                {
                    lcDematclient = lcDematclient + " and upper(tam.sh_name) between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                    lcPledgeclient = lcPledgeclient + " and upper(tam.sh_name) between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                    lcPledgeeclient = lcPledgeeclient + " and upper(pt.sh_name) between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                    lcReceiptclient = lcReceiptclient + " and upper(tam.sh_name) between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                    lcPendingclient = lcPendingclient + " and upper(tam.sh_name) between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                    lcBlockedclient = lcBlockedclient + " and upper(tam.sh_name) between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                }

                // The code range also needs both ends. A start code without an end code adds
                // nothing.
                if (!String.IsNullOrEmpty(tcStartclientcode))
                {
                    if (!String.IsNullOrEmpty(tcEndclientcode))
                    {
                        lcDematclient = lcDematclient + " and bn.beneficiary_code between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                        lcPledgeclient = lcPledgeclient + " and ph.pledge_dpm_id between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                        lcPledgeeclient = lcPledgeeclient + " and ph.beneficiary_code between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                        lcReceiptclient = lcReceiptclient + " and ar.ca_clientid between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                        lcBlockedclient = lcBlockedclient + " and bn.beneficiary_code between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                        lcPendingclient = lcPendingclient + " and bn.beneficiary_code between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                    }
                }
            }
            else
            {
                // For other angle values the client list and code range are the same as above. The
                // name range is different: it compares sh_name as stored, with no case folding.
                if (!String.IsNullOrEmpty(tcClientfilter))
                {
                    lcDematclient = " and bn.beneficiary_code in('" + tcClientfilter.Replace(",", "','") + "')";
                    lcPledgeclient = " and ph.pledge_dpm_id in('" + tcClientfilter.Replace(",", "','") + "')";
                    lcPledgeeclient = " and ph.beneficiary_code in('" + tcClientfilter.Replace(",", "','") + "')";
                    lcReceiptclient = " and ar.ca_clientid in('" + tcClientfilter.Replace(",", "','") + "')";
                    lcBlockedclient = " and bn.beneficiary_code in('" + tcClientfilter.Replace(",", "','") + "')";
                    lcPendingclient = " and bn.beneficiary_code in('" + tcClientfilter.Replace(",", "','") + "')";
                }

                // The nested checks mean a lone start or end name is ignored, the same as in the
                // clientwise branch.
                if ((!String.IsNullOrEmpty(tcStartclientnamefilter)))
                {
                    if ((!String.IsNullOrEmpty(tcEndclientnamefilter)))
                    {
                        lcDematclient = lcDematclient + " and tam.sh_name between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                        lcPledgeclient = lcPledgeclient + " and tam.sh_name between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                        lcPledgeeclient = lcPledgeeclient + " and pt.sh_name between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                        lcReceiptclient = lcReceiptclient + " and tam.sh_name between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                        lcPendingclient = lcPendingclient + " and tam.sh_name between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                        lcBlockedclient = lcBlockedclient + " and tam.sh_name between '" + tcStartclientnamefilter + "' and '" + tcEndclientnamefilter + "'";
                    }
                }

                if (!String.IsNullOrEmpty(tcStartclientcode))
                {
                    if (!String.IsNullOrEmpty(tcEndclientcode))
                    {
                        lcDematclient = lcDematclient + " and bn.beneficiary_code between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                        lcPledgeclient = lcPledgeclient + " and ph.pledge_dpm_id between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                        lcPledgeeclient = lcPledgeeclient + " and ph.beneficiary_code between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                        lcReceiptclient = lcReceiptclient + " and ar.ca_clientid between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                        lcBlockedclient = lcBlockedclient + " and bn.beneficiary_code between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                        lcPendingclient = lcPendingclient + " and bn.beneficiary_code between '" + tcStartclientcode + "' and '" + tcEndclientcode + "'";
                    }
                }
            }

            // Demat holdings
            lcSql += "with pd as (";
            // All seven blocks must give the same fifteen columns in the same order for union all.
            // Blocks that lack a value pass a constant such as 0 or NULL in its place.
            lcSql += " select 'DEMAT' HOLDING_TYPE, tam.sh_name CLIENT_NAME,";
            lcSql += " bn.beneficiary_code BENEFICIARY_CODE, bn.dpm_id DPM_ID,";
            // SR tags each block from 1 to 7. The final sort puts SR in descending order, so
            // within one client, scrip and code the demat request row comes first and the demat
            // row comes last.
            lcSql += " 1 SR,";
            // CATEGORY is the first five characters of the initcapped category only when a product
            // breakup is asked for. Otherwise it is NULL in every block.
            if (tnProductbreakup == 1)
            {
                lcSql += " substr(initcap(ps.category),1,5) CATEGORY,";
            }
            else
            {
                lcSql += " NULL CATEGORY,";
            }
            lcSql += " substr(ps.scrip_name,1,30) SCRIP, bn.isin_code SCRIP_CD, bn.benef_current_balance QTY," +
                     " to_char(bn.holding_date,'dd/mm/yyyy') STATEMENT_DATE,";
            // Shows the client's latest pledge date for this ISIN up to the end date, or NULL if
            // the client never pledged it.
            lcSql = lcSql + " (select to_char(max(x.holding_date),'dd/mm/yyyy') from dmat_angnabarddetail_pledge x where x.pledge_dpm_id = bn.beneficiary_code and x.isin_code = bn.isin_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')) LAST_PLEDGE_DATE,";
            lcSql += " 0 PLEDGED_QTY,";
            // The keep dense_rank last clause takes the price from the row with the greatest
            // eff_date. If several rows share that date, max picks among them. nvl turns no price
            // into 0, which makes both values 0 downstream.
            if (tnPickupLtp == 1)
            {
                // With LTP pickup the price lookup has no date bound, so the latest LTP on record
                // is used even if it falls after the market date.
                lcSql += " nvl((select max(mkv.ltp) keep (dense_rank last order by mkv.eff_date)";
            }
            else
            {
                lcSql += " nvl((select max(mkv.closeprc) keep (dense_rank last order by mkv.eff_date)";
            }
            lcSql += " from vw_marketrate_allseries mkv";
            lcSql += " where mkv.isin_code = bn.isin_code";
            if (tnPickupLtp == 0)
            {
                lcSql = lcSql + " and mkv.eff_date <=to_date('" + lcMarketDate + "','DD/MM/YYYY')";
            }
            lcSql += "),0) LTP,";
            // Takes the highest per-quantity charge among slabs that are in effect by the market
            // date and have charges_applied_upto not before eff_date. Without a match it returns
            // 0.
            lcSql = lcSql + " nvl((select max(cs.charges_per_qty) from charges_slab cs where cs.isin_code = bn.isin_code and cs.beneficiary_code = bn.beneficiary_code and cs.eff_date <=to_date('" + lcMarketDate + "','DD/MM/YYYY') and cs.charges_applied_upto >= cs.eff_date),0) PLEDGE_CHARGE_QTY";
            // Only the demat block joins brmaster, so only here does the br.brcode fragment work
            // as written. The other blocks rewrite it to a broker column of their own table.
            lcSql += " from dmat_angnabarddetail bn, tam tam, scrip ps, brmaster br";
            lcSql = lcSql + " where bn.firm_number = '" + loVelmera.gcFirmnumber + "'";
            // The fragments start with " and", so they can follow the firm condition directly.
            // Empty fragments add nothing.
            lcSql = lcSql + " " + lcBranchcode + " " + lcSubhocodevalue + lcDematdate + lcDematclient;
            lcSql += " and ps.isin_code = bn.isin_code and tam.beneficiary_code = bn.beneficiary_code";
            // The branch join also ties the scrip to the branch's scrip_bankid. A scrip row tied
            // to another bank id drops the holding.
            lcSql += " and bn.scrip_broker_id = br.brcode and br.scrip_bankid = ps.scrip_bankid";
            if (tnProductbreakup == 1)
            {
                lcSql += " and ps.category is not null";
            }
            // Zero balances are left out. The subquery on the next line keeps only each client and
            // ISIN's latest statement on or before the end date.
            lcSql += " and bn.benef_current_balance > 0";
            lcSql = lcSql + " and bn.holding_date = (select max(x.holding_date) from dmat_angnabarddetail x where x.beneficiary_code = bn.beneficiary_code and x.isin_code = bn.isin_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY'))";
            lcSql += " union all";

            // Pledged by the client
            lcSql += " select 'PLEDGE' HOLDING_TYPE, tam.sh_name CLIENT_NAME,";
            // Pledge rows are reported under the pledgor's code, so they sort beside that client's
            // demat rows.
            lcSql += " ph.pledge_dpm_id BENEFICIARY_CODE, ph.dpm_id DPM_ID,";
            lcSql += " 2 SR,";
            if (tnProductbreakup == 1)
            {
                lcSql += " substr(initcap(ps.category),1,5) CATEGORY,";
            }
            else
            {
                lcSql += " NULL CATEGORY,";
            }
            lcSql += " substr(ps.scrip_name,1,30) SCRIP, ph.isin_code SCRIP_CD, 0 QTY," +
                     " to_char(ph.holding_date,'dd/mm/yyyy') STATEMENT_DATE,";
            lcSql = lcSql + " (select to_char(max(x.holding_date),'dd/mm/yyyy') from dmat_angnabarddetail_pledge x where x.pledge_dpm_id = ph.pledge_dpm_id and x.isin_code = ph.isin_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')) LAST_PLEDGE_DATE,";
            // QTY is 0 and the pledged quantity carries the amount. FREE_QTY therefore comes out
            // negative for these rows.
            lcSql += " ph.qty PLEDGED_QTY,";
            if (tnPickupLtp == 1)
            {
                lcSql += " nvl((select max(mkv.ltp) keep (dense_rank last order by mkv.eff_date)";
            }
            else
            {
                lcSql += " nvl((select max(mkv.closeprc) keep (dense_rank last order by mkv.eff_date)";
            }
            lcSql += " from vw_marketrate_allseries mkv";
            lcSql += " where mkv.isin_code = ph.isin_code";
            if (tnPickupLtp == 0)
            {
                lcSql = lcSql + " and mkv.eff_date <=to_date('" + lcMarketDate + "','DD/MM/YYYY')";
            }
            lcSql += "),0) LTP,";
            lcSql = lcSql + " nvl((select max(cs.charges_per_qty) from charges_slab cs where cs.isin_code = ph.isin_code and cs.beneficiary_code = ph.pledge_dpm_id and cs.eff_date <=to_date('" + lcMarketDate + "','DD/MM/YYYY') and cs.charges_applied_upto >= cs.eff_date),0) PLEDGE_CHARGE_QTY";
            lcSql += " from dmat_angnabarddetail_pledge ph, tam tam, scrip ps";
            lcSql = lcSql + " where ph.firm_number = '" + loVelmera.gcFirmnumber + "'";
            // ph has no brmaster join, so the branch list is pointed at ph.scrip_broker_id by text
            // replacement on the br.brcode fragment.
            lcSql = lcSql + " " + lcBranchcode.Replace("br.brcode", "ph.scrip_broker_id") + " " + lcSubhocodevalue + lcPledgedate + lcPledgeclient;
            lcSql += " and ps.isin_code = ph.isin_code and tam.beneficiary_code = ph.pledge_dpm_id";
            if (tnProductbreakup == 1)
            {
                lcSql += " and ps.category is not null";
            }
            lcSql += " and ph.qty > 0";
            // The latest pledge date is taken per client across all ISINs, not per ISIN. A scrip
            // that does not appear on the client's latest pledge date is not listed.
            lcSql = lcSql + " and ph.holding_date = (select max(x.holding_date) from dmat_angnabarddetail_pledge x where x.pledge_dpm_id = ph.pledge_dpm_id and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY'))";
            lcSql += " union all";

            // Pledged to the client
            lcSql += " select 'PLEDGEE' HOLDING_TYPE, pt.sh_name CLIENT_NAME,";
            // Pledgee rows belong to the receiving client, so they take ph.beneficiary_code and
            // that client's name through the second tam alias pt.
            lcSql += " ph.beneficiary_code BENEFICIARY_CODE, ph.dpm_id DPM_ID,";
            lcSql += " 3 SR,";
            if (tnProductbreakup == 1)
            {
                lcSql += " substr(initcap(ps.category),1,5) CATEGORY,";
            }
            else
            {
                lcSql += " NULL CATEGORY,";
            }
            lcSql += " substr(ps.scrip_name,1,30) SCRIP, ph.isin_code SCRIP_CD, 0 QTY," +
                     " to_char(ph.holding_date,'dd/mm/yyyy') STATEMENT_DATE,";
            // This block looks up the last pledge date by beneficiary_code instead of
            // pledge_dpm_id, so it is the latest date on which this client received the ISIN.
            lcSql = lcSql + " (select to_char(max(x.holding_date),'dd/mm/yyyy') from dmat_angnabarddetail_pledge x where x.beneficiary_code = ph.beneficiary_code and x.isin_code = ph.isin_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')) LAST_PLEDGE_DATE,";
            lcSql += " ph.qty PLEDGED_QTY,";
            if (tnPickupLtp == 1)
            {
                lcSql += " nvl((select max(mkv.ltp) keep (dense_rank last order by mkv.eff_date)";
            }
            else
            {
                lcSql += " nvl((select max(mkv.closeprc) keep (dense_rank last order by mkv.eff_date)";
            }
            lcSql += " from vw_marketrate_allseries mkv";
            lcSql += " where mkv.isin_code = ph.isin_code";
            if (tnPickupLtp == 0)
            {
                lcSql = lcSql + " and mkv.eff_date <=to_date('" + lcMarketDate + "','DD/MM/YYYY')";
            }
            lcSql += "),0) LTP,";
            lcSql = lcSql + " nvl((select max(cs.charges_per_qty) from charges_slab cs where cs.isin_code = ph.isin_code and cs.beneficiary_code = ph.beneficiary_code and cs.eff_date <=to_date('" + lcMarketDate + "','DD/MM/YYYY') and cs.charges_applied_upto >= cs.eff_date),0) PLEDGE_CHARGE_QTY";
            // tam is joined to the pledgor and pt to the pledgee. The subho and name filters that
            // use tam therefore act on the pledgor here.
            lcSql += " from dmat_angnabarddetail_pledge ph, tam tam, tam pt, scrip ps";
            lcSql = lcSql + " where ph.firm_number = '" + loVelmera.gcFirmnumber + "'";
            lcSql = lcSql + " " + lcBranchcode.Replace("br.brcode", "ph.scrip_broker_id") + " " + lcSubhocodevalue + lcPledgeedate + lcPledgeeclient;
            lcSql += " and ps.isin_code = ph.isin_code and tam.beneficiary_code = ph.pledge_dpm_id and pt.beneficiary_code = ph.beneficiary_code";
            if (tnProductbreakup == 1)
            {
                lcSql += " and ps.category is not null";
            }
            lcSql += " and ph.qty > 0";
            // As in the pledge block, the latest date is per client and not per ISIN, this time
            // keyed on the receiving client.
            lcSql = lcSql + " and ph.holding_date = (select max(x.holding_date) from dmat_angnabarddetail_pledge x where x.beneficiary_code = ph.beneficiary_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY'))";

            // Pending balances
            lcSql += " union all select 'PENDING' HOLDING_TYPE, tam.sh_name CLIENT_NAME, bn.beneficiary_code BENEFICIARY_CODE, bn.dpm_id DPM_ID, 4 SR, NULL CATEGORY,";
            // The pending block reports pending_bal as QTY with no price, charge or pledge data.
            // Its values therefore come out as 0.
            lcSql += " substr(ps.scrip_name,1,30) SCRIP, bn.isin_code SCRIP_CD, bn.pending_bal QTY, to_char(bn.holding_date,'dd/mm/yyyy') STATEMENT_DATE,";
            lcSql += " NULL LAST_PLEDGE_DATE, 0 PLEDGED_QTY, 0 LTP, 0 PLEDGE_CHARGE_QTY";
            lcSql += " from dmat_angnabarddetail bn, tam tam, scrip ps";
            // This block has no firm_number condition on bn. The firm is applied through the
            // dpaccounts subquery two lines below.
            lcSql = lcSql + " where bn.pending_bal > 0 and bn.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')";
            lcSql += " and ps.isin_code = bn.isin_code and tam.beneficiary_code = bn.beneficiary_code";
            lcSql = lcSql + " and bn.beneficiary_code in (select cd_bna from dpaccounts where firm_number = '" + loVelmera.gcFirmnumber + "')";
            // ISIN codes containing DEMAT are kept out here and picked up only by the demat
            // request block, so a row never lands in both.
            lcSql += " and bn.isin_code not like '%DEMAT%'";
            // The client filter comes before the branch and subho fragments. Both orders work,
            // because every fragment starts with " and".
            lcSql = lcSql + " and bn.holding_date = (select max(x.holding_date) from dmat_angnabarddetail x where x.beneficiary_code = bn.beneficiary_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY'))" + lcPendingclient;
            lcSql = lcSql + " " + lcBranchcode.Replace("br.brcode", "bn.scrip_broker_id") + " " + lcSubhocodevalue;

            // Third party receipts
            lcSql += " union all select 'RECEIPT' HOLDING_TYPE, tam.sh_name CLIENT_NAME, bn.beneficiary_code BENEFICIARY_CODE, bn.dpm_id DPM_ID, 5 SR,";
            lcSql += " NULL CATEGORY,";
            // Receipt rows take their quantity and date from the audsmry transaction, not from the
            // holding statement.
            lcSql += " substr(ps.scrip_name,1,30) SCRIP, ar.isin_code SCRIP_CD, ar.qty QTY, to_char(ar.tran_date,'dd/mm/yyyy') STATEMENT_DATE,";
            lcSql = lcSql + " (select to_char(max(x.holding_date),'dd/mm/yyyy') from dmat_angnabarddetail_pledge x where x.pledge_dpm_id = bn.beneficiary_code and x.isin_code = ar.isin_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')) LAST_PLEDGE_DATE,";
            // PLEDGED_QTY adds up every pledge row for the client and ISIN up to the end date
            // across all dates, not only the latest statement.
            lcSql = lcSql + " nvl((select sum(x.qty) from dmat_angnabarddetail_pledge x where x.pledge_dpm_id = bn.beneficiary_code and x.isin_code = ar.isin_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')),0) PLEDGED_QTY,";
            // Unlike the first three blocks, the date bound here sits inside the else arm, so it
            // applies to every non-LTP price choice.
            if (tnPickupLtp == 1)
            {
                lcSql += " nvl((select max(mkv.ltp) keep (dense_rank last order by mkv.eff_date)";
                lcSql += " from vw_marketrate_allseries mkv";
                lcSql += " where mkv.isin_code = ar.isin_code";
            }
            else
            {
                lcSql += " nvl((select max(mkv.closeprc) keep (dense_rank last order by mkv.eff_date)";
                lcSql += " from vw_marketrate_allseries mkv";
                lcSql += " where mkv.isin_code = ar.isin_code";
                lcSql = lcSql + " and mkv.eff_date <=to_date('" + lcMarketDate + "','DD/MM/YYYY')";
            }
            lcSql += "),0) LTP, 0 PLEDGE_CHARGE_QTY";
            lcSql += " from audsmry ar, dmat_angnabarddetail bn, tam tam, scrip ps";
            // A receipt is joined to holdings on client, DP id and ISIN. A receipt with no
            // matching holding on the client's latest statement date is dropped.
            lcSql += " where ar.type = 'THIRD PARTY RECEIPT' and ar.ca_clientid = bn.beneficiary_code and ar.ca_dpmid = bn.dpm_id and ar.isin_code = bn.isin_code";
            lcSql += " and ps.isin_code = ar.isin_code and tam.beneficiary_code = bn.beneficiary_code";
            lcSql = lcSql + " and ar.tran_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')";
            lcSql = lcSql + " and ar.firm_number = '" + loVelmera.gcFirmnumber + "'" + lcReceiptclient;
            lcSql = lcSql + " and bn.holding_date = (select max(x.holding_date) from dmat_angnabarddetail x where x.beneficiary_code = bn.beneficiary_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY'))";
            lcSql = lcSql + " " + lcBranchcode.Replace("br.brcode", "bn.scrip_broker_id") + " " + lcSubhocodevalue;

            // Blocked holdings
            lcSql += " union all select 'BLOCKED' HOLDING_TYPE, tam.sh_name CLIENT_NAME, bn.beneficiary_code BENEFICIARY_CODE, bn.dpm_id DPM_ID, 6 SR,";
            lcSql += " NULL CATEGORY,";
            // Blocked rows carry no own quantity. The blocked pledge total below becomes
            // PLEDGED_QTY, so FREE_QTY is its negative.
            lcSql += " substr(ps.scrip_name,1,30) SCRIP, bn.isin_code SCRIP_CD, 0 QTY, to_char(bn.holding_date,'dd/mm/yyyy') STATEMENT_DATE,";
            // The date and total count only pledge rows whose scrip_status reads BLOCKED in any
            // letter case.
            lcSql = lcSql + " (select to_char(max(x.holding_date),'dd/mm/yyyy') from dmat_angnabarddetail_pledge x where x.pledge_dpm_id = bn.beneficiary_code and x.isin_code = bn.isin_code and upper(x.scrip_status) = 'BLOCKED' and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')) LAST_PLEDGE_DATE,";
            lcSql = lcSql + " nvl((select sum(x.qty) from dmat_angnabarddetail_pledge x where x.pledge_dpm_id = bn.beneficiary_code and x.isin_code = bn.isin_code and upper(x.scrip_status) = 'BLOCKED' and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')),0) PLEDGED_QTY,";
            if (tnPickupLtp == 1)
            {
                lcSql += " nvl((select max(mkv.ltp) keep (dense_rank last order by mkv.eff_date)";
                lcSql += " from vw_marketrate_allseries mkv";
                lcSql += " where mkv.isin_code = bn.isin_code";
            }
            else
            {
                lcSql += " nvl((select max(mkv.closeprc) keep (dense_rank last order by mkv.eff_date)";
                lcSql += " from vw_marketrate_allseries mkv";
                lcSql += " where mkv.isin_code = bn.isin_code";
                lcSql = lcSql + " and mkv.eff_date <=to_date('" + lcMarketDate + "','DD/MM/YYYY')";
            }
            lcSql += "),0) LTP, 0 PLEDGE_CHARGE_QTY";
            lcSql += " from dmat_angnabarddetail bn, tam tam, scrip ps";
            lcSql += " where ps.isin_code = bn.isin_code and tam.beneficiary_code = bn.beneficiary_code";
            // The exists test has no end-date bound, so a holding qualifies if it was ever
            // blocked. The quantity above only counts blocked rows up to the end date.
            lcSql += " and exists (select 1 from dmat_angnabarddetail_pledge x where x.pledge_dpm_id = bn.beneficiary_code and x.isin_code = bn.isin_code and upper(x.scrip_status) = 'BLOCKED')";
            lcSql = lcSql + " and bn.holding_date = (select max(x.holding_date) from dmat_angnabarddetail x where x.beneficiary_code = bn.beneficiary_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY'))";
            lcSql = lcSql + " and bn.firm_number = '" + loVelmera.gcFirmnumber + "'";
            lcSql = lcSql + " " + lcBranchcode.Replace("br.brcode", "bn.scrip_broker_id") + " " + lcSubhocodevalue + lcBlockedclient;

            // Demat requests
            lcSql += " union all select 'DEMAT REQUEST' HOLDING_TYPE, tam.sh_name CLIENT_NAME, bn.beneficiary_code BENEFICIARY_CODE, bn.dpm_id DPM_ID, 7 SR,";
            // Demat request rows use lcBlockedclient. That fragment holds the same
            // bn.beneficiary_code and tam.sh_name conditions as the pending one.
            lcSql += " NULL CATEGORY,";
            lcSql += " substr(ps.scrip_name,1,30) SCRIP, bn.isin_code SCRIP_CD, bn.benef_current_balance QTY, to_char(bn.holding_date,'dd/mm/yyyy') STATEMENT_DATE,";
            lcSql = lcSql + " (select to_char(max(x.holding_date),'dd/mm/yyyy') from dmat_angnabarddetail_pledge x where x.pledge_dpm_id = bn.beneficiary_code and x.isin_code = bn.isin_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')) LAST_PLEDGE_DATE,";
            // The same all-dates pledge sum used for receipts applies to demat requests.
            lcSql = lcSql + " nvl((select sum(x.qty) from dmat_angnabarddetail_pledge x where x.pledge_dpm_id = bn.beneficiary_code and x.isin_code = bn.isin_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')),0) PLEDGED_QTY,";
            if (tnPickupLtp == 1)
            {
                lcSql += " nvl((select max(mkv.ltp) keep (dense_rank last order by mkv.eff_date)";
                lcSql += " from vw_marketrate_allseries mkv";
                lcSql += " where mkv.isin_code = bn.isin_code";
            }
            else
            {
                lcSql += " nvl((select max(mkv.closeprc) keep (dense_rank last order by mkv.eff_date)";
                lcSql += " from vw_marketrate_allseries mkv";
                lcSql += " where mkv.isin_code = bn.isin_code";
                lcSql = lcSql + " and mkv.eff_date <=to_date('" + lcMarketDate + "','DD/MM/YYYY')";
            }
            lcSql += "),0) LTP, 0 PLEDGE_CHARGE_QTY";
            lcSql += " from dmat_angnabarddetail bn, tam tam, scrip ps";
            lcSql += " where ps.isin_code = bn.isin_code and tam.beneficiary_code = bn.beneficiary_code";
            // like '%DEMAT%' matches DEMAT anywhere in the ISIN code, with the same case the
            // pending block excludes.
            lcSql += " and bn.isin_code like '%DEMAT%'";
            lcSql = lcSql + " and bn.holding_date = (select max(x.holding_date) from dmat_angnabarddetail x where x.beneficiary_code = bn.beneficiary_code and x.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY'))";
            lcSql = lcSql + " and bn.firm_number = '" + loVelmera.gcFirmnumber + "'";
            lcSql = lcSql + " " + lcBranchcode.Replace("br.brcode", "bn.scrip_broker_id") + " " + lcSubhocodevalue + lcBlockedclient;
            lcSql = lcSql + " and bn.holding_date <=to_date('" + lcEndDate + "','DD/MM/YYYY')";

            // Report rows
            lcSql += ") select pd.HOLDING_TYPE, pd.CLIENT_NAME, pd.BENEFICIARY_CODE, pd.DPM_ID, pd.SR, pd.CATEGORY, pd.SCRIP, pd.SCRIP_CD, pd.STATEMENT_DATE, pd.LAST_PLEDGE_DATE,";
            // REPORT_DATE is the end date in dd/mm/yyyy form, repeated on every row.
            lcSql = lcSql + " to_char(to_date('" + lcEndDate + "','DD/MM/YYYY'),'dd/mm/yyyy') REPORT_DATE,";
            // For example, a demat row with QTY 100, PLEDGED_QTY 0 and LTP 12.5 gives FREE_QTY
            // 100, HOLDING_VALUE 1250 and PLEDGED_VALUE 0. A pledge row with QTY 0 and PLEDGED_QTY
            // 40 at that price gives FREE_QTY -40 and PLEDGED_VALUE 500.
            lcSql += " pd.QTY, pd.PLEDGED_QTY, pd.QTY - pd.PLEDGED_QTY FREE_QTY, pd.LTP, pd.QTY * pd.LTP HOLDING_VALUE, pd.PLEDGED_QTY * pd.LTP PLEDGED_VALUE, pd.PLEDGE_CHARGE_QTY";
            // The browse columns must come before " from pd", so this check runs apart from the
            // join check below and tests the same flag.
            if (tlBrowsedata)
            {
                lcSql += ", cl.client_name BROWSE_CLIENT_NAME, trim(cl.address) ADDRESS, to_char(trunc(cl.phone)) PHONE, trunc(cl.mobile) MOBILE, cl.pan PAN";
                lcSql += ", dp.beneficiary_type BENEFICIARY_TYPE, sc.category SCRIP_CATEGORY, tm.sh_name SHORT_NAME";
                lcSql += ", pl.scrip_status SCRIP_STATUS, cs.charges_applied_upto CHARGES_APPLIED_UPTO, vc.client_name VIEW_CLIENT_NAME";
            }
            lcSql += " from pd";
            if (tlBrowsedata)
            {
                // Left outer joins keep every report row even when a lookup misses. A lookup that
                // matches several rows repeats the report row once per match.
                lcSql += " left outer join client cl on cl.beneficiary_code = pd.BENEFICIARY_CODE";
                lcSql = lcSql + " and cl.firm_number = '" + loVelmera.gcFirmnumber + "'";
                lcSql += " left outer join dpaccounts dp on dp.cd_bna = pd.BENEFICIARY_CODE and dp.dpm_id = pd.DPM_ID";
                lcSql = lcSql + " and dp.firm_number = '" + loVelmera.gcFirmnumber + "'";
                lcSql += " left outer join scrip sc on sc.isin_code = pd.SCRIP_CD";
                lcSql = lcSql + " and sc.firm_number = '" + loVelmera.gcFirmnumber + "'";
                lcSql += " left outer join tam tm on tm.beneficiary_code = pd.BENEFICIARY_CODE";
                lcSql = lcSql + " and tm.firm_number = '" + loVelmera.gcFirmnumber + "'";
                // The pledge join converts the text statement date back to a date. It matches
                // pledge rows on this client's own pledges on that exact date.
                lcSql += " left outer join dmat_angnabarddetail_pledge pl on pl.pledge_dpm_id = pd.BENEFICIARY_CODE and pl.isin_code = pd.SCRIP_CD and pl.holding_date = to_date(pd.STATEMENT_DATE,'dd/mm/yyyy')";
                lcSql = lcSql + " and pl.firm_number = '" + loVelmera.gcFirmnumber + "'";
                lcSql += " left outer join charges_slab cs on cs.beneficiary_code = pd.BENEFICIARY_CODE and cs.isin_code = pd.SCRIP_CD and cs.charges_per_qty = pd.PLEDGE_CHARGE_QTY";
                lcSql = lcSql + " and cs.firm_number = '" + loVelmera.gcFirmnumber + "'";
                lcSql += " left outer join vw_client vc on vc.beneficiary_code = pd.BENEFICIARY_CODE";
                lcSql = lcSql + " and vc.firm_number = '" + loVelmera.gcFirmnumber + "'";
            }

            // Clientwise sorts scrip first, then client. Otherwise it sorts client first, then
            // scrip. In both cases SR desc decides the order within a client and scrip.
            if (tnAngleselection == 1)
            {
                lcSql += " order by";
                // A report order of SCRIP sorts by the shortened scrip name. Any other value sorts
                // by ISIN code. Trim allows padded values, but a null gcReportorder throws and
                // lands in the catch block.
                if (loVelmera.gcReportorder.Trim() == "SCRIP")
                {
                    lcSql += " SCRIP,";
                }
                else
                {
                    lcSql += " SCRIP_CD,";
                }
                lcSql += " CLIENT_NAME,";
                lcSql += " BENEFICIARY_CODE,";
                lcSql += " SR desc";
            }
            else
            {
                lcSql += " order by";
                lcSql += " CLIENT_NAME,";
                if (loVelmera.gcReportorder.Trim() == "SCRIP")
                {
                    lcSql += " SCRIP,";
                }
                else
                {
                    lcSql += " SCRIP_CD,";
                }
                lcSql += " BENEFICIARY_CODE,";
                lcSql += " SR desc";
            }

            // The adapter is kept on loVelmera, so the caller can reach the last adapter used
            // after the call.
            loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
            // Fill returns the number of rows added, and the code does not use that value.
            int cols = loVelmera.moDataadapter.Fill(loTable);
            // gcErrormessage carries the row count after a successful run, so callers should tell
            // success from failure by the null return and not by this text.
            loVelmera.gcErrormessage = "Total recors " + loTable.Rows.Count.ToString();
            // The connection is closed after a successful fill, which is why the next call needs
            // it reopened.
            if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
            {
                loVelmera.gcConn.Close();
            }
            return loTable;
          }
          catch (System.Exception excep)
          {
              // Get the line number from the stack trace
              int line = 0;
              // The stack trace holds "line N" only when line information is available to the
              // runtime. Otherwise line stays 0.
              if (Regex.IsMatch(excep.StackTrace, "line"))
              {
                  if (Regex.Match(excep.StackTrace, "line").Index > 0)
                  {
                      // The first line number in the trace is taken, and TryParse leaves line at 0
                      // if no digits follow.
                      int.TryParse(Regex.Match(excep.StackTrace, @"line (\d+)").Groups[1].Value, out line);
                  }
              }
              // GetCurrentMethod runs inside this method, so the message names
              // dematpluspledgeholding.
              loVelmera.gcErrormessage = "Error Message: " + excep.Message + System.Environment.NewLine + "Function: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line No.: " + line;
              // The connection is closed before logging, so a failure also leaves it closed for
              // the caller.
              if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
              {
                  loVelmera.gcConn.Close();
              }
              // The log gets the partly or fully built SQL, so a failing query can be inspected as
              // it was.
              loVelmera.WriteToErrorLog("dematpluspledgeholding", excep.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "", lcSql);
              // Null is returned without rethrowing. The caller sees the failure only through the
              // null result and gcErrormessage.
              return null;
          }
        }
    }
}
