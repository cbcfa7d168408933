/*
 * Selects the clients whose contract notes qualify on a transaction date and returns one row per
 * client with the expected PDF file name and whether that file already exists on disk. One of
 * three modes (bounced only, failures only, or default) builds a first query. It unions clients
 * found through str_client_rela and the contract print table with a ranked set of relation rows
 * for the branch segment. Branch and hierarchy filters taken from loVelmera's sub-branch arrays
 * are spliced into each part, and an explicit client list goes through bound parameters. A second
 * query loads, per client, the confirmation row with the highest nmaxid into a table whose columns
 * are reused for the result rows. The shared gcConn must be open on entry and is closed before
 * returning whenever it is open; failures set gcErrormessage and return null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;

namespace tranpluspos
{
    public partial class tranposplus
    {
        /// <summary>
        /// tnPrintonlybounced takes priority over tnPrintonlyFailures, and with neither set to 1
        /// the default mode runs. tnMergecontract switches between per-contract and merged naming
        /// and date rules. tnIgnoreeconfirm picks where eligibility comes from: 0, 2 or any other
        /// value. tnIgnoreFamily drops relation types 04 to 07 from the ranked part.
        /// tnEntirecontract of 0 adds the start-to-end contract number range. tnAngleselection
        /// controls the pending-settlement join and the ctranstype value.
        /// </summary>
        public DataTable Confdigitalclientfilter(DateTime tdTransactiondate, Velmera.branomex loVelmera, int tnAngleselection, int tnDatasessionid, string tcClientfilter, string tcClientnamefilter, string tcDigitalprovider, string tcFilepath, int tnPrintonlybounced, int tnPrintonlyFailures, AldeRia.branomex loAldeRia, string tcCashsettlementfilter, string tcFosettlementfilter, int tnIgnoreeconfirm, int tnIgnoreFamily, int tnMergecontract, int tnEntirecontract, double tnStartcontractno, double tnEndcontractno, string tcContractselfilter, int tnIgnoresubbroker)
        {
            // Declared outside the try so the catch can pass it to the error log. Only the default
            // mode assigns it, so the other modes log null.
            string loSql = null;

            try
            {
                if (loVelmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    // gfGetErrorMessage supplies the text for numbered message 1.
                    loVelmera.gcErrormessage = loVelmera.gfGetErrorMessage(1);
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused with message 205, and the connection
                // is closed first.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loVelmera.gcErrormessage = loVelmera.gfGetErrorMessage(205);
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                // An empty cash or FO settlement filter falls back to a default settlement number
                // held on loVelmera. Both filters are spliced in as raw SQL text, so a caller's
                // own value must begin with ' and'.
                if (string.IsNullOrEmpty(tcCashsettlementfilter))
                    tcCashsettlementfilter = " and ncsetno = " + loVelmera.gcDefaultSettlementno + " ";

                if (string.IsNullOrEmpty(tcFosettlementfilter))
                    tcFosettlementfilter = " and ncsetno = " + loVelmera.gcDefaultFOSettlementno + " ";

                DataTable loClientconf = new DataTable();
                string lcClientfilter = string.Empty;
                // Collects the OracleParameter objects produced by BuildInList for the client
                // list; they are attached to the first query just before it runs.
                List<OracleParameter> laFilterparams = new List<OracleParameter>();
                // These start empty, so when the branch id test below fails no branch filter is
                // added and every branch is visible.
                string lcBranchfilter = string.Empty;
                string lcStartbranchho = string.Empty;
                string lcFossubbrhconditions = string.Empty;

                // Branch filtering applies only when the first character of gcBranchid equals
                // gnBranchlevel written as text, for example gnBranchlevel 5 with an id starting
                // with '5', and the id is not the single excluded value below. An empty gcBranchid
                // makes Substring throw, and the catch returns null.
                if (loVelmera.gcBranchid.Substring(0, 1) == loVelmera.gnBranchlevel.ToString())
                {
                    if (loVelmera.gcBranchid != "1001000000000000000000000000000000")
                    {
                        // With gnSubho equal to 1, three parallel OR groups are built from
                        // gaSubbranchho: lcBranchfilter on a.cbranchcode, seeded with '0';
                        // lcStartbranchho on a.crefcode; and lcFossubbrhconditions on p.crefcode
                        // with p.casset_class '1'. The last two are seeded with the always-false 1
                        // = 2, so every code is added with the same ' or' prefix.
                        if (loVelmera.gnSubho == 1)
                        {
                            int i;
                            lcBranchfilter = "and (a.cbranchcode ='0'";
                            lcStartbranchho = "(1=2";
                            lcFossubbrhconditions = "( 1 = 2 ";
                            // For B1 and B2 followed by a blank entry, lcBranchfilter becomes "and
                            // (a.cbranchcode ='0' or a.cbranchcode = 'B1' or a.cbranchcode =
                            // 'B2')". Each term carries its own ' or', so the separator between
                            // terms is only a space.
                            for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
                            {
                                lcBranchfilter = lcBranchfilter + " or a.cbranchcode = '" + loVelmera.gaSubbranchho[i] + "'";
                                lcStartbranchho = lcStartbranchho + " or a.crefcode = '" + loVelmera.gaSubbranchho[i] + "'";
                                lcFossubbrhconditions = lcFossubbrhconditions + " or (p.crefcode = '" + loVelmera.gaSubbranchho[i] + "' and p.casset_class = '1') ";
                                // A blank next entry closes all three groups and stops the loop,
                                // so codes after the first blank are ignored; the last element
                                // closes them without a break.
                                if (i + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcBranchfilter += " ";
                                        lcStartbranchho += " ";
                                        lcFossubbrhconditions += " ";
                                    }
                                    else
                                    {
                                        lcBranchfilter += ")";
                                        lcStartbranchho += ")";
                                        lcFossubbrhconditions += ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcBranchfilter += ")";
                                    lcStartbranchho += ")";
                                    lcFossubbrhconditions += ")";
                                }
                            }

                            // A hierarchy filter is added only under gnSubho and only when one of
                            // these flags is 1. Its codes come from gaSubbranchcode, inside a
                            // group seeded with ' and (1 = 2 ' so each code is OR-ed in.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 ||
                                loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 ||
                                loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                lcClientfilter += " and (1 = 2 ";
                                for (i = 0; i <= loVelmera.gaSubbranchcode.Length - 1; i++)
                                {
                                    // The first flag set in this chain picks the column:
                                    // gnFamilyfilter uses a.crefcode, gnSubFamilyfilter
                                    // a.ccatcode, gnDealerfilter a.cdealerid, gnCurDealerfilter
                                    // a.cbranchcode, gnCrossdealerfilter a.cdealerid or
                                    // a.cconnectingdealercode, gnTeamleaderfilter a.cmgrcode,
                                    // gnIntroducerfilter a.cservedempcode, and otherwise
                                    // a.cempcode.
                                    if (loVelmera.gnFamilyfilter == 1)
                                        lcClientfilter = lcClientfilter + " or a.crefcode = '" + loVelmera.gaSubbranchcode[i] + "'";
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                        lcClientfilter = lcClientfilter + " or a.ccatcode = '" + loVelmera.gaSubbranchcode[i] + "'";
                                    else if (loVelmera.gnDealerfilter == 1)
                                        lcClientfilter = lcClientfilter + " or a.cdealerid = '" + loVelmera.gaSubbranchcode[i] + "'";
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                        lcClientfilter = lcClientfilter + " or a.cbranchcode = '" + loVelmera.gaSubbranchcode[i] + "'";
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                        lcClientfilter = lcClientfilter + " or a.cdealerid = '" + loVelmera.gaSubbranchcode[i] + "' or a.cconnectingdealercode = '" + loVelmera.gaSubbranchcode[i]  + "'";
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                        lcClientfilter = lcClientfilter + " or a.cmgrcode = '" + loVelmera.gaSubbranchcode[i] + "'";
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                        lcClientfilter = lcClientfilter + " or a.cservedempcode = '" + loVelmera.gaSubbranchcode[i] + "'";
                                    else
                                        lcClientfilter = lcClientfilter + " or a.cempcode = '" + loVelmera.gaSubbranchcode[i] + "'";

                                    // Termination follows the branch loop: a blank next code
                                    // closes the group and breaks, and the last code closes it.
                                    if (i + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            lcClientfilter += " ";
                                        else
                                        {
                                            lcClientfilter += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcClientfilter += ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without gnSubho, lcBranchfilter allows only the user's own
                            // gcBranchcode.
                            lcStartbranchho = "( a.crefcode = '" + loVelmera.gcBranchcode + "'";
                            lcBranchfilter = "and (a.cbranchcode ='" + loVelmera.gcBranchcode + "')";
                            lcFossubbrhconditions = "(p.crefcode = '" + loVelmera.gcBranchcode + "' and p.casset_class = '1' ";
                        }
                    }
                }

                // In every mode lcSql1 ends up holding the complete first query, and lcSql3 holds
                // the ranked relation part that each mode appends with UNION.
                string lcSql1 = string.Empty;
                string lcSql3 = string.Empty;

                // Bounced mode: clients whose contract print row for this session and date carries
                // a bounce remark.
                if (tnPrintonlybounced == 1)
                {
                    // A tab-separated client list becomes a quoted list before BuildInList:
                    // C1<tab>C2 turns into C1','C2. The returned text is placed inside IN (...),
                    // and this assignment replaces any hierarchy filter built above.
                    if (!string.IsNullOrEmpty(tcClientfilter))
                        lcClientfilter = " and a.cclientcode in (" + BuildInList(tcClientfilter.Replace("\t", "','"), "pClient", laFilterparams) + ")";

                    // First part: str_client rows inner-joined to LD_FIN_CONTRACTPRINT_DET_FIRM
                    // for this firm, session and exchange date with prefix 'CT', keeping rows
                    // whose bounce remark does not start with '@'. NVL turns a null remark into
                    // '@', so rows with no remark are left out. The client filter sits in this
                    // join's ON clause.
                    lcSql1 += " select a.cclientcode,f.creltype,a.crefcode cbranchcode,f.cempcode cdealerid,h.CBROKERCODE,";
                    // Contract numbers are cast to nvarchar2(100) and nmaxid is the constant 0, so
                    // both UNION halves agree on column count and types.
                    lcSql1 += "cast(be.NSTARTCONTRACT_NOS as nvarchar2(100)) NSTARTCONTRACT_NOS,";
                    lcSql1 += "cast(be.NENDCONTRACT_NOS as nvarchar2(100)) NENDCONTRACT_NOS,a.crefcode,0 nmaxid,b.cclientname,b.ifileflg ";
                    lcSql1 = lcSql1 + " from str_client a left outer join client_master b on a.cclientcode = b.cclientcode ";
                    lcSql1 = lcSql1 + " join LD_FIN_CONTRACTPRINT_DET_FIRM be on a.cclientcode = be.cclientcode  and be.cfirmid='" + loVelmera.gcFirmnumber + "' " + lcClientfilter;
                    lcSql1 = lcSql1 + " and be.nref_sessionid ='" + loVelmera.gcSessionno + "'";
                    lcSql1 = lcSql1 + " and be.DEXCHANGE_DATE = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','DD/MM/YYYY')";
                    lcSql1 = lcSql1 + " and be.ccontract_prefix_suffix = 'CT'";
                    lcSql1 = lcSql1 + " and substr(NVL(CBOUNCE_REMARKS,'@'),1,1) <> '@'";
                    // The broker code comes from client_brok_det for segment gnSegment and
                    // brokerage type 'E'. The outer join keeps clients that have no such row, with
                    // CBROKERCODE null.
                    lcSql1 += " left outer join client_brok_det h on a.cclientcode=h.cclientcode and h.casset_class='" + loVelmera.gnSegment + "' and h.cbrok_type ='E'";
                    // Derived table f picks one relation row per asset class, client and relation
                    // type 00 to 04. Its first branch takes rows whose remark is '@' or null that
                    // hold the highest ndefault and the highest ndefaultrelationship among such
                    // rows with dtodate after the transaction date.
                    lcSql1 = lcSql1 + " join (";
                    lcSql1 = lcSql1 + " select a.cempcode,a.crefcode,a.cclientcode,cbranchcode,cdealerid,";
                    lcSql1 += "(select x.cowncategory from sett_mst x where x.cdefstlid ='CASH' and x.cinterface ='Y' and x.cdefault ='1') casegment,";
                    lcSql1 += "cmgrcode,ccatcode,cconnectingdealercode,cservedempcode,trim(cprev_dealer) cprev_dealer,creltype,ncsetno ";
                    lcSql1 = lcSql1 + " from str_client_rela a ";
                    lcSql1 = lcSql1 + " where  a.cfirmid='" + loVelmera.gcFirmnumber + "' and casset_class = '" + loVelmera.gnSegment + "' and creltype in ('00','01','02','03','04')";
                    lcSql1 = lcSql1 + " and substr(nvl(cbounce_remarks,'@'),1,1) = '@'";
                    lcSql1 += " and (casset_class, cclientcode, creltype, ndefault) in (";
                    lcSql1 += "select casset_class, cclientcode, creltype, max(ndefault) ";
                    lcSql1 += "from str_client_rela q ";
                    lcSql1 += "where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                    lcSql1 += "and casset_class = '" + loVelmera.gnSegment + "' ";
                    lcSql1 += "and creltype in ('00','01','02','03','04') ";
                    lcSql1 += "and substr(nvl(cbounce_remarks,'@'),1,1) = '@' ";
                    lcSql1 += "and dtodate > '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' ";
                    lcSql1 += "group by casset_class, cclientcode, creltype ";
                    lcSql1 += ") ";
                    lcSql1 += "and (casset_class, cclientcode, creltype, ndefaultrelationship) in (";
                    lcSql1 += "select casset_class, cclientcode, creltype, max(ndefaultrelationship) ";
                    lcSql1 += "from str_client_rela q ";
                    lcSql1 += "where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                    lcSql1 += "and casset_class = '" + loVelmera.gnSegment + "' ";
                    lcSql1 += "and creltype in ('00','01','02','03','04') ";
                    lcSql1 += "and substr(nvl(cbounce_remarks,'@'),1,1) = '@' ";
                    lcSql1 += "and dtodate > '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' ";
                    lcSql1 += "group by casset_class, cclientcode, creltype ";
                    lcSql1 += ") ";
                    // The remark test here has no NVL, so rows with a null remark do not count
                    // toward this earliest dtodate, unlike the NVL tests above.
                    lcSql1 += "and dtodate = (select min(dtodate) from str_client_rela where cfirmid=a.cfirmid and casset_class = a.casset_class and cclientcode = a.cclientcode and creltype = a.creltype and substr(cbounce_remarks,1,1) = '@') ";
                    // The second branch is the fallback for keys whose remarks are not '@'. It
                    // makes the same highest-ndefault and highest-ndefaultrelationship choice
                    // without a date limit.
                    lcSql1 = lcSql1 + " union (";
                    lcSql1 = lcSql1 + " select a.cempcode,a.crefcode,a.cclientcode,cbranchcode,cdealerid,";
                    lcSql1 += "(select x.cowncategory from sett_mst x where x.cdefstlid ='CASH' and x.cinterface ='Y' and x.cdefault ='1') casegment,";
                    lcSql1 += "cmgrcode,ccatcode,cconnectingdealercode,cservedempcode,trim(cprev_dealer) cprev_dealer,creltype,ncsetno ";
                    lcSql1 = lcSql1 + " from str_client_rela a ";
                    lcSql1 = lcSql1 + " where  a.cfirmid='" + loVelmera.gcFirmnumber + "' and casset_class = '" + loVelmera.gnSegment + "' and creltype in ('00','01','02','03','04')";
                    lcSql1 = lcSql1 + " and substr(nvl(cbounce_remarks,'@'),1,1) <> '@'";
                    lcSql1 += " and (casset_class, cclientcode, creltype, ndefault) in (";
                    lcSql1 += "select casset_class, cclientcode, creltype, max(ndefault) ";
                    lcSql1 += "from str_client_rela q ";
                    lcSql1 += "where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                    lcSql1 += "and casset_class = '" + loVelmera.gnSegment + "' ";
                    lcSql1 += "and creltype in ('00','01','02','03','04') ";
                    lcSql1 += "and substr(nvl(cbounce_remarks,'@'),1,1) <> '@' ";
                    lcSql1 += "group by casset_class, cclientcode, creltype ";
                    lcSql1 += ") ";
                    lcSql1 += "and (casset_class, cclientcode, creltype, ndefaultrelationship) in (";
                    lcSql1 += "select casset_class, cclientcode, creltype, max(ndefaultrelationship) ";
                    lcSql1 += "from str_client_rela q ";
                    lcSql1 += "where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                    lcSql1 += "and casset_class = '" + loVelmera.gnSegment + "' ";
                    lcSql1 += "and creltype in ('00','01','02','03','04') ";
                    lcSql1 += "and substr(nvl(cbounce_remarks,'@'),1,1) <> '@' ";
                    lcSql1 += "group by casset_class, cclientcode, creltype ";
                    lcSql1 += ") ";
                    // The not exists test keeps fallback rows only when the same key has no '@'
                    // row. The firm test on a.cfirmid is part of the outer join condition for
                    // str_client_brok_det with brokerage type 'O'.
                    lcSql1 = lcSql1 + " and not exists (select casset_class, cclientcode, creltype from str_client_rela where cfirmid=a.cfirmid and casset_class = a.casset_class and cclientcode = a.cclientcode and creltype = a.creltype and substr(cbounce_remarks,1,1) = '@')))f on a.cclientcode = f.cclientcode left outer join str_client_brok_det g on a.cclientcode = g.cclientcode and ";
                    lcSql1 = lcSql1 + " g.casset_class = '" + loVelmera.gnSegment + "' and g.cbrok_type='O' and a.cfirmid ='" + loVelmera.gcFirmnumber + "'";
                    // tt limits the result to clients that ldclientconf_fn_checkactive accepts in
                    // client_brok_details for the segment. AND binds tighter than OR, so the whole
                    // clause reduces to cconfemailaddr1 or cconfemailaddr2 being set.
                    lcSql1 = lcSql1 + " join(";
                    lcSql1 = lcSql1 + " select cclientcode from client_brok_details ";
                    lcSql1 = lcSql1 + " where casset_class = '" + loVelmera.gnSegment + "' ";
                    lcSql1 = lcSql1 + " and ldclientconf_fn_checkactive (nstatus) = 1";
                    lcSql1 = lcSql1 + " and ((cconfemailaddr2 is not null or cconfemailaddr1 is not null)";
                    lcSql1 = lcSql1 + " or (cinstitutional=1 and cnonstandard=1)";
                    lcSql1 = lcSql1 + " and (cconfemailaddr2 is not null or cconfemailaddr1 is not null)))tt on a.cclientcode = tt.cclientcode ";
                    // The outer WHERE adds the segment, the branch filter, the caller's raw
                    // client-name filter and the cash settlement filter. A null name filter adds
                    // nothing, because concatenating null gives an empty string.
                    lcSql1 = lcSql1 + " where a.casset_class = '" + loVelmera.gnSegment + "' " + lcBranchfilter;
                    lcSql1 += "";
                    lcSql1 += " " + tcClientnamefilter;
                    lcSql1 += " " + tcCashsettlementfilter;

                    // Ranked part: relation rows for gcBranchsegment under the firm. Each gets an
                    // isettled flag and a ROW_NUMBER per client ordered by isettled, then
                    // ntotalcontracts with null counted as 0, then start contract number. The
                    // outer select repeats the first part's column list so the UNION lines up.
                    lcSql3 += "select aa.cclientcode,creltype,cbranchcode,cdealerid,CBROKERCODE,NSTARTCONTRACT_NOS,NENDCONTRACT_NOS,crefcode,0 nmaxid,b.cclientname,b.ifileflg from (";
                    lcSql3 += "select p.nsrno, p.cclientcode,p.creltype,p.cbranchcode,p.cdealerid,h.CBROKERCODE,p.crefcode,";
                    lcSql3 += "cast(p.NSTARTCONTRACT_NOS as nvarchar2(100)) NSTARTCONTRACT_NOS,";
                    lcSql3 += "cast(p.NENDCONTRACT_NOS as nvarchar2(100)) NENDCONTRACT_NOS from (";
                    lcSql3 += "select q.nsrno, q.casset_class, q.crefcode, q.cclientcode,q.creltype,q.cbranchcode,q.cdealerid,q.NSTARTCONTRACT_NOS,q.NENDCONTRACT_NOS,";
                    lcSql3 += "ROW_NUMBER() over ( partition By cclientcode order by isettled,ntotalcontracts asc,nstartcontract_nos asc ) ntemp from ( ";
                    lcSql3 += "select casset_class,cfirmid,cclientcode,cbranchcode,cdealerid,creltype,trim(cprev_dealer) cprev_dealer,crefcode,NSTARTCONTRACT_NOS,NENDCONTRACT_NOS,ncsetno,nsrno,nvl(ntotalcontracts,0) ntotalcontracts,";
                    // isettled is 1 when ldfoclicon shows nresidual_pnl_actual of 0 for the client
                    // on the transaction date, 0 for any other value, and null when no row
                    // matches. A scalar subquery must return at most one row, so the FO settlement
                    // filter has to narrow ldfoclicon to a single row per client.
                    lcSql3 += "(select (case when nresidual_pnl_actual = 0 then 1 else 0 end) from ldfoclicon where cclientcode = f.cclientcode ";
                    lcSql3 += " and dposition_date = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','DD/MM/YYYY')";
                    // Removes the exact text to_date(' / ') from the caller's FO filter before it
                    // is spliced in; any other text passes through unchanged.
                    tcFosettlementfilter = tcFosettlementfilter.Replace("to_date(' / ')", String.Empty);
                    lcSql3 += tcFosettlementfilter;
                    lcSql3 += ") isettled ";
                    lcSql3 += " from str_client_rela f where casset_class ='" + loVelmera.gcBranchsegment + "' and cfirmid ='" + loVelmera.gcFirmnumber + "'";

                    // Per-contract mode keeps rows whose ifrom..ito range covers the transaction
                    // date, or covers the fixed early date in the to_date literal, and whose
                    // dfromdate..dtodate covers the transaction date. Merged mode adds the neutral
                    // 1 = 1 and keeps every row.
                    if (tnMergecontract == 0)
                    {
                        lcSql3 += " and ((('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' between ifrom and ito) or (to_date('1900-01-01','YYYY-MM-DD') between ifrom and ito)) and '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' between dfromdate and dtodate)";
                    }
                    else
                        lcSql3 += " and 1 = 1 ";
                    lcSql3 += ") q ) p";
                    // The broker code here uses gnBranchsegment and gcBranchbrok_type, rather than
                    // the first part's gnSegment and 'E'.
                    lcSql3 += " left outer join client_brok_det h on p.cclientcode=h.cclientcode and h.casset_class='" + loVelmera.gnBranchsegment + "' and h.cbrok_type ='" + loVelmera.gcBranchbrok_type + "' ";
                    lcSql3 += " join (";
                    // tnIgnoreeconfirm chooses who is eligible. 0 reads client_brok_details and
                    // requires an email or the institutional and non-standard flags. 2 reads
                    // str_client_confemail and requires an email. Any other value takes
                    // non-standard clients with cinstitutional 2 whose rounding method in
                    // str_client_brok or client_brok_det is not B, R, C or A.
                    // gbUnspecifiedconfirmflagused adds a test that the third address column
                    // equals 'Y'.
                    if (tnIgnoreeconfirm == 0)
                    {
                        // joined with client_brok_details  
                        lcSql3 += " select cclientcode from client_brok_details";
                        lcSql3 += " where casset_class = '" + loVelmera.gcBranchsegment + "'";
                        lcSql3 += " and  ldclientconf_fn_checkactive (nstatus) =1";
                        lcSql3 += " and ((cconfemailaddr2 is not null or cconfemailaddr1 is not null ) or (cinstitutional =1 and cnonstandard = 1 ))";
                        if (loVelmera.gbUnspecifiedconfirmflagused == true)
                            lcSql3 += " and cconfemailaddr3 = 'Y'";
                        // joined with client_brok_details 
                    }
                    else if (tnIgnoreeconfirm == 2)
                    {
                        // joined with str_client_confemail
                        lcSql3 += " select cclientcode from str_client_confemail where casset_class ='" + loVelmera.gcBranchsegment + "'";
                        lcSql3 += " and  ldclientconf_fn_checkactive (nstatus) = 1 ";
                        lcSql3 += " and (cemailaddr1 is not null or cemailaddr2 is not null)";
                        if (loVelmera.gbUnspecifiedconfirmflagused == true)
                            lcSql3 += " and cemailaddr3 = 'Y'";
                        // joined with str_client_confemail
                    }
                    else
                    {
                        // joined with client_brok_details
                        lcSql3 += " select cclientcode from client_brok_details";
                        lcSql3 += " where casset_class = '" + loVelmera.gcBranchsegment + "'";
                        lcSql3 += " and ldclientconf_fn_checkactive (nstatus) =1";
                        lcSql3 += " and cnonstandard = 1";
                        lcSql3 += " and cinstitutional = 2";
                        if (loVelmera.gbUnspecifiedconfirmflagused == true)
                            lcSql3 += " and cconfemailaddr3 = 'Y'";
                        // ' and ( 1 = 2' opens an OR group whose first term is always false, so
                        // each cclientcode in (...) alternative can be prefixed with ' or'.
                        lcSql3 += " and ( 1 = 2";
                        lcSql3 += " or cclientcode in";
                        lcSql3 += " (select cclientcode from str_client_brok a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                        lcSql3 += " or cclientcode in";
                        lcSql3 += " (select cclientcode from client_brok_det a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                        lcSql3 += ") ";
                        // joined with client_brok_details
                    }

                    // The inner join to u drops every relation row whose client is not in the
                    // eligibility list.
                    lcSql3 += " )u on p.cclientcode = u.cclientcode ";
                    lcSql3 += " where p.casset_class = '" + loVelmera.gnBranchsegment + "'";
                    // The filters were written for alias a, so the text 'a.c' is replaced with
                    // 'p.c'; for example a.cbranchcode becomes p.cbranchcode, because this level
                    // of the query only has alias p.
                    lcSql3 += " and p.casset_class = '" + loVelmera.gnBranchsegment + "' " + lcBranchfilter.Replace("a.c", "p.c") + " " + lcClientfilter.Replace("a.c", "p.c");
                    // tnIgnoreFamily of 1 drops relation types 04 to 07, and only from this ranked
                    // part.
                    if (tnIgnoreFamily == 1)
                        lcSql3 += " and p.creltype not in ('04','05','06','07')";
                    // client_master is outer-joined for the client name and ifileflg. The NDOCNO
                    // range below is appended after this ON clause and becomes part of it.
                    lcSql3 += " ) aa left outer join client_master b on aa.cclientcode = b.cclientcode ";

                    if (tnEntirecontract == 0)
                    {
                        lcSql3 += " and NDOCNO BETWEEN " + tnStartcontractno.ToString() + " AND " + tnEndcontractno.ToString(); ;
                    }

                    if (tnMergecontract == 1)
                        lcSql3 = lcSql3  + " ";

                    // UNION merges both parts and removes identical rows; a client that appears in
                    // both with different values stays listed more than once.
                    lcSql1 = lcSql1 + " UNION " + lcSql3;
                }
                else if (tnPrintonlyFailures == 1)
                {
                    if (!string.IsNullOrEmpty(tcClientfilter))
                        lcClientfilter = " and a.cclientcode in (" + BuildInList(tcClientfilter.Replace("\t", "','"), "pClient", laFilterparams) + ")";

                    lcSql1 += " select a.cclientcode,f.creltype,a.crefcode cbranchcode , f.cempcode cdealerid, h.CBROKERCODE,";
                    lcSql1 += "cast(be.NSTARTCONTRACT_NOS as nvarchar2(100)) NSTARTCONTRACT_NOS,";
                    lcSql1 += "cast(be.NENDCONTRACT_NOS as nvarchar2(100)) NENDCONTRACT_NOS,a.crefcode,0 nmaxid,b.cclientname,b.ifileflg ";
    
                    lcSql1 = lcSql1 + " from str_client a left outer join client_master b on a.cclientcode = b.cclientcode";
                    // Because this join is outer, clients with no print row for this session, firm
                    // and date still appear, with null contract numbers.
                    lcSql1 = lcSql1 + " left outer join LD_FIN_CONTRACTPRINT_DET_FIRM be on a.cclientcode = be.cclientcode  and be.cfirmid='" + loVelmera.gcFirmnumber + "' " + lcClientfilter;
                    lcSql1 = lcSql1 + " and be.nref_sessionid ='" + loVelmera.gcSessionno + "'";
                    lcSql1 = lcSql1 + " and be.DEXCHANGE_DATE = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','DD/MM/YYYY')";
                    lcSql1 = lcSql1 + " and be.ccontract_prefix_suffix = 'CT'";
                    lcSql1 += " left outer join client_brok_det h on a.cclientcode=h.cclientcode and h.casset_class='" + loVelmera.gnSegment + "' and h.cbrok_type ='E'";
                    // f is built the same way as in bounced mode: the '@' or null-remark row when
                    // one exists, otherwise the best row with a different remark.
                    lcSql1 = lcSql1 + " join (";
                    lcSql1 = lcSql1 + " select a.cempcode,a.crefcode,a.cclientcode,cbranchcode,cdealerid,";
                    lcSql1 += "(select x.cowncategory from sett_mst x where x.cdefstlid ='CASH' and x.cinterface ='Y' and x.cdefault ='1') casegment,";
                    lcSql1 += "cmgrcode,ccatcode,cconnectingdealercode,cservedempcode,trim(cprev_dealer) cprev_dealer,creltype,ncsetno";
                    lcSql1 = lcSql1 + " from str_client_rela a";
                    lcSql1 = lcSql1 + " where  a.cfirmid='" + loVelmera.gcFirmnumber + "' and casset_class = '" + loVelmera.gnSegment + "'";
                    lcSql1 = lcSql1 + " and creltype in ('00','01','02','03','04')";
                    lcSql1 = lcSql1 + " and substr(nvl(cbounce_remarks,'@'),1,1) = '@'";
                    lcSql1 += " and (casset_class, cclientcode, creltype, ndefault) in (";
                    lcSql1 += "select casset_class, cclientcode, creltype, max(ndefault) ";
                    lcSql1 += "from str_client_rela q ";
                    lcSql1 += "where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                    lcSql1 += "and casset_class = '" + loVelmera.gnSegment + "' ";
                    lcSql1 += "and creltype in ('00','01','02','03','04') ";
                    lcSql1 += "and substr(nvl(cbounce_remarks,'@'),1,1) = '@' ";
                    lcSql1 += "and dtodate > '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' ";
                    lcSql1 += "group by casset_class, cclientcode, creltype ";
                    lcSql1 += ") ";
                    lcSql1 += "and (casset_class, cclientcode, creltype, ndefaultrelationship) in (";
                    lcSql1 += "select casset_class, cclientcode, creltype, max(ndefaultrelationship) ";
                    lcSql1 += "from str_client_rela q ";
                    lcSql1 += "where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                    lcSql1 += "and casset_class = '" + loVelmera.gnSegment + "' ";
                    lcSql1 += "and creltype in ('00','01','02','03','04') ";
                    lcSql1 += "and substr(nvl(cbounce_remarks,'@'),1,1) = '@' ";
                    lcSql1 += "and dtodate > '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' ";
                    lcSql1 += "group by casset_class, cclientcode, creltype ";
                    lcSql1 += ") ";
                    lcSql1 = lcSql1 + " and dtodate = (select min(dtodate) from str_client_rela where cfirmid=a.cfirmid and casset_class = a.casset_class and cclientcode = a.cclientcode and creltype = a.creltype and substr(cbounce_remarks,1,1) = '@')";
                    lcSql1 = lcSql1 + " union (";
                    lcSql1 = lcSql1 + " select a.cempcode,a.crefcode,a.cclientcode,cbranchcode,cdealerid,";
                    lcSql1 += "(select x.cowncategory from sett_mst x where x.cdefstlid ='CASH' and x.cinterface ='Y' and x.cdefault ='1') casegment,";
                    lcSql1 += "cmgrcode,ccatcode,cconnectingdealercode,cservedempcode,trim(cprev_dealer) cprev_dealer,creltype,ncsetno";
                    lcSql1 = lcSql1 + " from str_client_rela a";
                    lcSql1 = lcSql1 + " where  a.cfirmid='" + loVelmera.gcFirmnumber + "' and casset_class = '" + loVelmera.gnSegment + "'";
                    lcSql1 = lcSql1 + " and creltype in ('00','01','02','03','04')";
                    lcSql1 = lcSql1 + " and substr(nvl(cbounce_remarks,'@'),1,1) <> '@'";
                    lcSql1 += " and (casset_class, cclientcode, creltype, ndefault) in (";
                    lcSql1 += "select casset_class, cclientcode, creltype, max(ndefault) ";
                    lcSql1 += "from str_client_rela q ";
                    lcSql1 += "where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                    lcSql1 += "and casset_class = '" + loVelmera.gnSegment + "' ";
                    lcSql1 += "and creltype in ('00','01','02','03','04') ";
                    lcSql1 += "and substr(nvl(cbounce_remarks,'@'),1,1) <> '@' ";
                    lcSql1 += "group by casset_class, cclientcode, creltype ";
                    lcSql1 += ") ";
                    lcSql1 += "and (casset_class, cclientcode, creltype, ndefaultrelationship) in (";
                    lcSql1 += "select casset_class, cclientcode, creltype, max(ndefaultrelationship) ";
                    lcSql1 += "from str_client_rela q ";
                    lcSql1 += "where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                    lcSql1 += "and casset_class = '" + loVelmera.gnSegment + "' ";
                    lcSql1 += "and creltype in ('00','01','02','03','04') ";
                    lcSql1 += "and substr(nvl(cbounce_remarks,'@'),1,1) <> '@' ";
                    lcSql1 += "group by casset_class, cclientcode, creltype ";
                    lcSql1 += ") ";
                    lcSql1 = lcSql1 + " and not exists (select casset_class, cclientcode, creltype from str_client_rela where cfirmid=a.cfirmid and casset_class = a.casset_class and cclientcode = a.cclientcode and creltype = a.creltype and substr(cbounce_remarks,1,1) = '@'))";
                    lcSql1 = lcSql1 + ")f";
                    lcSql1 = lcSql1 + " on a.cclientcode = f.cclientcode";
                    lcSql1 = lcSql1 + " left outer join str_client_brok_det g on a.cclientcode = g.cclientcode";
                    lcSql1 = lcSql1 + " and g.casset_class = '" + loVelmera.gnSegment + "' and g.cbrok_type='O' and a.cfirmid ='" + loVelmera.gcFirmnumber + "'";
                    lcSql1 = lcSql1 + " join(select cclientcode";
                    lcSql1 = lcSql1 + " from client_brok_details";
                    lcSql1 = lcSql1 + " where casset_class = '" + loVelmera.gnSegment + "'";
                    lcSql1 = lcSql1 + " and  ldclientconf_fn_checkactive (nstatus) =1";
                    // The same eligibility as in bounced mode, written with explicit parentheses;
                    // it again comes down to cconfemailaddr1 or cconfemailaddr2 being set.
                    lcSql1 = lcSql1 + " and ((cconfemailaddr2 is not null or cconfemailaddr1 is not null ) or (cinstitutional =1 and cnonstandard = 1 and (cconfemailaddr2 is not null or cconfemailaddr1 is not null ))))tt";
                    lcSql1 = lcSql1 + " on a.cclientcode = tt.cclientcode";
                    lcSql1 = lcSql1 + " where a.casset_class = '" + loVelmera.gnSegment + "' " + lcBranchfilter;
                    lcSql1 += "";
                    lcSql1 += " " + tcClientnamefilter;
                    lcSql1 += " " + tcCashsettlementfilter;

                    // The ranked part repeats bounced mode's construction, with the same filters,
                    // date rules and eligibility choices.
                    lcSql3 += "select aa.cclientcode,creltype,cbranchcode,cdealerid,CBROKERCODE,NSTARTCONTRACT_NOS,NENDCONTRACT_NOS,crefcode,0 nmaxid,b.cclientname,b.ifileflg from (";
                    lcSql3 += "select p.nsrno, p.cclientcode,p.creltype,p.cbranchcode,p.cdealerid,h.CBROKERCODE,p.crefcode,";
                    lcSql3 += "cast(p.NSTARTCONTRACT_NOS as nvarchar2(100)) NSTARTCONTRACT_NOS,";
                    lcSql3 += "cast(p.NENDCONTRACT_NOS as nvarchar2(100)) NENDCONTRACT_NOS from ( ";
                    lcSql3 += "select q.nsrno, q.casset_class, q.crefcode, q.cclientcode,q.creltype,q.cbranchcode,q.cdealerid,q.NSTARTCONTRACT_NOS,q.NENDCONTRACT_NOS,";
                    lcSql3 += "ROW_NUMBER() over ( partition By cclientcode order by isettled,ntotalcontracts asc,nstartcontract_nos asc ) ntemp from ( ";
                    lcSql3 += "select casset_class,cfirmid,cclientcode,cbranchcode,cdealerid,creltype,trim(cprev_dealer) cprev_dealer,crefcode,NSTARTCONTRACT_NOS,NENDCONTRACT_NOS,ncsetno,nsrno,nvl(ntotalcontracts,0) ntotalcontracts,";
                    lcSql3 += "(select (case when nresidual_pnl_actual = 0 then 1 else 0 end) from ldfoclicon where cclientcode = f.cclientcode ";
                    lcSql3 += " and dposition_date = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','DD/MM/YYYY')";
                    tcFosettlementfilter = tcFosettlementfilter.Replace("to_date(' / ')", String.Empty);
                    lcSql3 += tcFosettlementfilter;
                    lcSql3 += ") isettled ";
                    lcSql3 += " from str_client_rela f where casset_class ='" + loVelmera.gcBranchsegment + "' and cfirmid ='" + loVelmera.gcFirmnumber + "'";

                    if (tnMergecontract == 0)
                    {
                        // As in bounced mode, merged runs skip the date-range test so every
                        // relation row of the segment is ranked.
                        lcSql3 += " and ((('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' between ifrom and ito) or (to_date('1900-01-01','YYYY-MM-DD') between ifrom and ito)) and '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' between dfromdate and dtodate)";
                    }
                    else
                        lcSql3 += " and 1 = 1 ";
                    lcSql3 += ") q ) p"; 
                    lcSql3 += " left outer join client_brok_det h on p.cclientcode=h.cclientcode and h.casset_class='" + loVelmera.gnBranchsegment + "' and h.cbrok_type ='" + loVelmera.gcBranchbrok_type + "' ";
                    lcSql3 += " join (";
                    // This eligibility choice matches the bounced-mode one and is read against
                    // gcBranchsegment.
                    if (tnIgnoreeconfirm == 0)
                    {
                        // joined with client_brok_details 
                        lcSql3 += " select cclientcode from client_brok_details";
                        lcSql3 += " where casset_class = '" + loVelmera.gcBranchsegment + "'";
                        lcSql3 += " and  ldclientconf_fn_checkactive (nstatus) =1";
                        lcSql3 += " and ((cconfemailaddr2 is not null or cconfemailaddr1 is not null ) or (cinstitutional =1 and cnonstandard = 1 ))";
                        if (loVelmera.gbUnspecifiedconfirmflagused == true)
                            lcSql3 += " and cconfemailaddr3 = 'Y'";
                        // joined with client_brok_details 
                    }
                    else if (tnIgnoreeconfirm == 2)
                    {
                        // joined with str_client_confemail
                        lcSql3 += " select cclientcode from str_client_confemail where casset_class ='" + loVelmera.gcBranchsegment + "'";
                        lcSql3 += " and  ldclientconf_fn_checkactive (nstatus) = 1 ";
                        lcSql3 += " and (cemailaddr1 is not null or cemailaddr2 is not null)";
                        if (loVelmera.gbUnspecifiedconfirmflagused == true)
                            lcSql3 += " and cemailaddr3 = 'Y'";
                        // joined with str_client_confemail
                    }
                    else
                    {
                        // joined with client_brok_details
                        lcSql3 += " select cclientcode from client_brok_details";
                        lcSql3 += " where casset_class = '" + loVelmera.gcBranchsegment + "'";
                        lcSql3 += " and ldclientconf_fn_checkactive (nstatus) =1";
                        lcSql3 += " and cnonstandard = 1";
                        lcSql3 += " and cinstitutional = 2";
                        if (loVelmera.gbUnspecifiedconfirmflagused == true)
                            lcSql3 += " and cconfemailaddr3 = 'Y'";
                        lcSql3 += " and ( 1 = 2";
                        lcSql3 += " or cclientcode in";
                        lcSql3 += " (select cclientcode from str_client_brok a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                        lcSql3 += " or cclientcode in";
                        lcSql3 += " (select cclientcode from client_brok_det a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                        lcSql3 += ") ";
                        // joined with client_brok_details
                    }

                    lcSql3 += " )u on p.cclientcode = u.cclientcode ";
                    lcSql3 += " where p.casset_class = '" + loVelmera.gnBranchsegment + "'";
                    // The branch and client filters are again retargeted from alias a to p by text
                    // replacement.
                    lcSql3 += " and p.casset_class = '" + loVelmera.gnBranchsegment + "' " + lcBranchfilter.Replace("a.c", "p.c") + " " + lcClientfilter.Replace("a.c", "p.c");
                    if (tnIgnoreFamily == 1)
                        lcSql3 += " and p.creltype not in ('04','05','06','07')";
                    lcSql3 += " ) aa left outer join client_master b on aa.cclientcode = b.cclientcode ";

                    if (tnEntirecontract == 0)
                    {
                        // With tnEntirecontract 0, the caller's contract number range is written
                        // as plain numbers through double.ToString.
                        lcSql3 += " and NDOCNO BETWEEN " + tnStartcontractno.ToString() + " AND " + tnEndcontractno.ToString();
                    }

                    if (tnMergecontract == 1)
                        lcSql3 = lcSql3  + " ";

                    lcSql1 = lcSql1 + " UNION " + lcSql3;
                }
                else
                {
                    if (!string.IsNullOrEmpty(tcClientfilter))
                    {
                        // The client list works as in the other modes; it is also appended, with
                        // alias p, to lcFossubbrhconditions.
                        lcClientfilter = " and a.cclientcode in (" + BuildInList(tcClientfilter.Replace("\t", "','"), "pClient", laFilterparams) + ")";
                        lcFossubbrhconditions += lcClientfilter.Replace("a.c", "p.c");
                    }
                    // tnAngleselection 2 adds an outer join to
                    // str_pendingsettlement_clildsettement on firm and parent client code; any
                    // other value adds nothing. The text names alias f, and some branches below
                    // rewrite it to a.
                    string lcJoinpendingsetting = tnAngleselection == 2 ? " left join str_pendingsettlement_clildsettement sp on f.cfirmid = sp.cfirmid and f.cclientcode = sp.cparentclientcode " : "";
                    // Merged default mode; whether a name filter is present decides between the
                    // relation-subquery form and the DISTINCT form.
                    if (tnMergecontract == 1)
                    {
                        if (string.IsNullOrEmpty(tcClientnamefilter))
                        {
                            // Merged, no name filter. The inner select takes this firm's relation
                            // rows whose ifrom equals the smallest ifrom under the client and
                            // branch filters, and whose ito equals the largest ito under those
                            // filters plus the cash settlement filter. It also requires a remark
                            // that does not start with '*' (a null remark fails this too) and the
                            // highest ndefault and ndefaultrelationship among rows whose remark is
                            // not '@'.
                            loSql = "select a.cclientcode,e.creltype,a.cbranchcode,a.cdealerid,h.CBROKERCODE,";
                            loSql += "cast(NVL(f.NSTARTCONTRACT_NOS,'0') as nvarchar2(100)) NSTARTCONTRACT_NOS,";
                            // The client name and ifileflg come from scalar subqueries on
                            // client_master, which must find at most one row per client code.
                            loSql += "cast(NVL(f.NENDCONTRACT_NOS,'0') as nvarchar2(100)) NENDCONTRACT_NOS,a.crefcode,0 nmaxid,(select cclientname from client_master where cclientcode = a.cclientcode) cclientname,(select ifileflg from client_master where cclientcode = a.cclientcode) ifileflg from (";
                            loSql = loSql + " select cclientcode,cbranchcode,cdealerid,cmgrcode,cempcode,crefcode,cfirmid from str_client_rela a ";
                            loSql = loSql + " where cfirmid ='" + loVelmera.gcFirmnumber + "'";
                            loSql = loSql + tcCashsettlementfilter + " " + lcClientfilter + " " + lcBranchfilter;
                            loSql = loSql + " and ifrom = (select min(ifrom) from str_client_rela a where cfirmid ='" + loVelmera.gcFirmnumber + "' ";
                            loSql = loSql + lcClientfilter + " " + lcBranchfilter + ")";
                            loSql = loSql + " and ito = (select max(ito) from str_client_rela a where cfirmid ='" + loVelmera.gcFirmnumber + "'";
                            loSql = loSql + tcCashsettlementfilter + " " + lcClientfilter + " " + lcBranchfilter + ")";
                            loSql = loSql + " and substr(cbounce_remarks,1,1) <> '*'";
                            loSql = loSql + " and casset_class = '" + loVelmera.gnSegment + "'";
                            loSql = loSql + lcClientfilter;
                            loSql = loSql + " and (casset_class, cclientcode, creltype, ndefault) in (";
                            loSql = loSql + "                    select casset_class, cclientcode, creltype, max(ndefault) ";
                            loSql = loSql + "                    from str_client_rela q ";
                            loSql = loSql + "                    where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                            loSql = loSql + "                          and casset_class = '" + loVelmera.gnSegment + "' ";
                            loSql = loSql + "                          and creltype in ('00','01','02','03','04') ";
                            loSql = loSql + "                          and substr(nvl(cbounce_remarks,'@'),1,1) <> '@' ";
                            loSql = loSql + "                    group by casset_class, cclientcode, creltype ";
                            loSql = loSql + ") ";
                            loSql = loSql + " and (casset_class, cclientcode, creltype, ndefaultrelationship) in (";
                            loSql = loSql + "                    select casset_class, cclientcode, creltype, max(ndefaultrelationship) ";
                            loSql = loSql + "                    from str_client_rela q ";
                            loSql = loSql + "                    where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                            loSql = loSql + "                          and casset_class = '" + loVelmera.gnSegment + "' ";
                            loSql = loSql + "                          and creltype in ('00','01','02','03','04') ";
                            loSql = loSql + "                          and substr(nvl(cbounce_remarks,'@'),1,1) <> '@' ";
                            loSql = loSql + "                    group by casset_class, cclientcode, creltype ";
                            loSql = loSql + ") ";
                            loSql = loSql + ") a";

                            // e supplies creltype. It is outer-joined, but the final WHERE also
                            // tests e.casset_class, so only clients with a matching e row remain.
                            loSql = loSql + " left outer join str_client_rela e on a.cclientcode = e.cclientcode";
                            loSql = loSql + " and e.cfirmid ='" + loVelmera.gcFirmnumber + "'";
                            loSql = loSql + " and e.casset_class = '" + loVelmera.gnSegment + "' ";
                            loSql = loSql + tcCashsettlementfilter + " ";

                            // f builds display contract numbers by concatenating cno_prefix,
                            // cdate_prefix, a padded number, cds_prefix, cdate_suffix and a second
                            // padded number. lpad pads to 7 minus the number's own length, so 123
                            // becomes '0123' and 12345 is cut to '12'. As an inner join, it drops
                            // clients without a print row.
                            loSql = loSql + " inner join (";
                            loSql = loSql + "select concat(concat(concat(concat(concat(cno_prefix,cdate_prefix),lpad(nstart,7-length(nstart),'0')),cds_prefix),cdate_suffix),lpad(nend,7-length(nend),'0')) NSTARTCONTRACT_NOS,";
                            loSql = loSql + "concat(concat(concat(concat(concat(cno_prefix,cdate_prefix),lpad(nend,7-length(nend),'0')),cds_prefix),cdate_suffix),lpad(nend,7-length(nend),'0')) NENDCONTRACT_NOS,cclientcode";
                            loSql = loSql + " from  LD_FIN_CONTRACTPRINT_DET_FIRM a";
                            // The client filter is repeated on the print table, whose alias is
                            // also a. The exchange date is matched through the dd-MMM-yyyy text of
                            // the transaction date and the DD-MON-yy mask.
                            loSql = loSql + " where cfirmid ='" + loVelmera.gcFirmnumber + "'" + lcClientfilter + " and dexchange_date = to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-yy' )";
                            loSql = loSql + " and nref_sessionid = " + loVelmera.gcSessionno + " and cbroktype = '" + loVelmera.gcBranchbrok_type + "') f  on a.cclientcode = f.cclientcode";
                            // f exposes only the contract numbers and cclientcode, so the
                            // pending-settlement join is pointed at alias a, which has cfirmid and
                            // cclientcode.
                            lcJoinpendingsetting = lcJoinpendingsetting.Replace("f.cfirmid", "a.cfirmid");
                            lcJoinpendingsetting = lcJoinpendingsetting.Replace("f.cclientcode", "a.cclientcode");
                            loSql = loSql + lcJoinpendingsetting;

                            loSql = loSql + " left outer join client_brok_det h on a.cclientcode=h.cclientcode and h.casset_class='" + loVelmera.gnSegment + "' and h.cbrok_type ='E'";

                            // Eligibility join as in the ranked part, except that options 0 and
                            // 'other' read client_brok_details by gnSegment.
                            loSql = loSql + " join(";
                            
                            if (tnIgnoreeconfirm == 0)
                            {
                                // joined with client_brok_details 
                                loSql = loSql + " select cclientcode from client_brok_details ";
                                loSql = loSql + " where casset_class = '" + loVelmera.gnSegment + "' ";
                                loSql = loSql + " and ldclientconf_fn_checkactive (nstatus) =1";
                                loSql = loSql + " and ((cconfemailaddr2 is not null or cconfemailaddr1 is not null ) or (cinstitutional =1 and cnonstandard = 1 ))";
                                if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                    loSql = loSql + " and cconfemailaddr3 = 'Y'";
                                // joined with client_brok_details 
                            }
                            else if (tnIgnoreeconfirm == 2)
                            {
                                // joined with str_client_confemail
                                loSql = loSql + " select cclientcode from str_client_confemail where casset_class ='" + loVelmera.gcBranchsegment + "'";
                                loSql = loSql + " and  ldclientconf_fn_checkactive (nstatus) = 1 ";
                                loSql = loSql + " and (cemailaddr1 is not null or cemailaddr2 is not null)";
                                if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                    loSql = loSql + " and cemailaddr3 = 'Y'";
                                // joined with str_client_confemail
                            }
                            else
                            {
                                // joined with client_brok_details
                                loSql = loSql + " select cclientcode from client_brok_details";
                                loSql = loSql + " where casset_class = '" + loVelmera.gnSegment + "'";
                                loSql = loSql + " and ldclientconf_fn_checkactive (nstatus) =1";
                                loSql = loSql + " and cnonstandard = 1";
                                loSql = loSql + " and cinstitutional = 2";
                                if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                    loSql = loSql + " and cconfemailaddr3 = 'Y'";
                                loSql = loSql + " and ( 1 = 2";
                                loSql = loSql + " or cclientcode in";
                                loSql = loSql + " (select cclientcode from str_client_brok a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                                loSql = loSql + " or cclientcode in";
                                loSql = loSql + " (select cclientcode from client_brok_det a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                                loSql = loSql + ") ";
                                // joined with client_brok_details
                            }

                            loSql = loSql + ")tt on a.cclientcode = tt.cclientcode";
                            // The final WHERE applies the firm, client, branch and cash settlement
                            // filters again at the outer level, together with the e segment test.
                            loSql = loSql + " where a.cfirmid ='" + loVelmera.gcFirmnumber + "'";
                            loSql = loSql + lcClientfilter + " " + lcBranchfilter;
                            loSql = loSql + tcCashsettlementfilter + " ";
                            loSql = loSql + " and e.casset_class = '" + loVelmera.gnSegment + "'";
                        }
                        else
                        {
                            // Merged with a name filter: DISTINCT removes repeats produced by the
                            // joins, and ifrom and ito must equal the firm-wide smallest and
                            // largest values without client or branch filters.
                            loSql = "select distinct a.cclientcode,e.creltype,a.cbranchcode,a.cdealerid,h.CBROKERCODE,";
                            loSql += "cast(NVL(f.NSTARTCONTRACT_NOS,'0') as nvarchar2(100)) NSTARTCONTRACT_NOS,";
                            loSql += "cast(NVL(f.NENDCONTRACT_NOS,'0') as nvarchar2(100)) NENDCONTRACT_NOS,a.crefcode,0 nmaxid,(select cclientname from client_master where cclientcode = a.cclientcode) cclientname,(select ifileflg from client_master where cclientcode = a.cclientcode) ifileflg from (";
                            loSql = loSql + " select cclientcode,cbranchcode,cdealerid,cmgrcode,cempcode,crefcode,cfirmid";
                            loSql = loSql + " from str_client_rela ";
                            loSql = loSql + " where cfirmid ='" + loVelmera.gcFirmnumber + "'";
                            loSql = loSql + " and ifrom = (select min(ifrom) from str_client_rela where cfirmid ='" + loVelmera.gcFirmnumber + "')";
                            loSql = loSql + " and ito = (select max(ito) from str_client_rela where cfirmid ='" + loVelmera.gcFirmnumber + "')";
                            loSql = loSql + " and substr(cbounce_remarks,1,1) <> '*'";
                            loSql = loSql + " and casset_class = '" + loVelmera.gnSegment + "'";
                            loSql = loSql + " and (casset_class, cclientcode, creltype, ndefault) in (";
                            loSql = loSql + "                    select casset_class, cclientcode, creltype, max(ndefault) ";
                            loSql = loSql + "                    from str_client_rela q ";
                            loSql = loSql + "                    where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                            loSql = loSql + "                          and casset_class = '" + loVelmera.gnSegment + "' ";
                            loSql = loSql + "                          and creltype in ('00','01','02','03','04') ";
                            loSql = loSql + "                          and substr(nvl(cbounce_remarks,'@'),1,1) <> '@' ";
                            loSql = loSql + "                    group by casset_class, cclientcode, creltype ";
                            loSql = loSql + ") ";
                            loSql = loSql + " and (casset_class, cclientcode, creltype, ndefaultrelationship) in (";
                            loSql = loSql + "                    select casset_class, cclientcode, creltype, max(ndefaultrelationship) ";
                            loSql = loSql + "                    from str_client_rela q ";
                            loSql = loSql + "                    where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                            loSql = loSql + "                          and casset_class = '" + loVelmera.gnSegment + "' ";
                            loSql = loSql + "                          and creltype in ('00','01','02','03','04') ";
                            loSql = loSql + "                          and substr(nvl(cbounce_remarks,'@'),1,1) <> '@' ";
                            loSql = loSql + "                    group by casset_class, cclientcode, creltype ";
                            loSql = loSql + ") ";
                            loSql = loSql + ") a";

                            // As in the form without a name filter, e is outer-joined by firm,
                            // segment and the cash settlement filter, and then tested in the final
                            // WHERE.
                            loSql = loSql + " left outer join str_client_rela e on a.cclientcode = e.cclientcode";
                            loSql = loSql + " and e.cfirmid ='" + loVelmera.gcFirmnumber + "'";
                            loSql = loSql + " and e.casset_class = '" + loVelmera.gnSegment + "' ";
                            loSql = loSql + tcCashsettlementfilter + " ";

                            // The contract numbers are built from the same prefix and padding
                            // pieces, with the pending-settlement text appended straight after
                            // this join.
                            loSql = loSql + " inner join (";
                            loSql = loSql + "select concat(concat(concat(concat(concat(cno_prefix,cdate_prefix),lpad(nstart,7-length(nstart),'0')),cds_prefix),cdate_suffix),lpad(nstart,7-length(nstart),'0')) NSTARTCONTRACT_NOS,";
                            loSql = loSql + "concat(concat(concat(concat(concat(cno_prefix,cdate_prefix),lpad(nend,7-length(nend),'0')),cds_prefix),cdate_suffix),lpad(nend,7-length(nend),'0')) NENDCONTRACT_NOS,cclientcode";
                            loSql = loSql + " from  LD_FIN_CONTRACTPRINT_DET_FIRM";
                            loSql = loSql + " where cfirmid ='" + loVelmera.gcFirmnumber + "' and dexchange_date = to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-yy' )";
                            loSql = loSql + " and nref_sessionid = " + loVelmera.gcSessionno + " and cbroktype = '" + loVelmera.gcBranchbrok_type + "') f  on a.cclientcode = f.cclientcode" + lcJoinpendingsetting;

                            loSql = loSql + " left outer join client_brok_det h on a.cclientcode=h.cclientcode and h.casset_class='" + loVelmera.gnSegment + "' and h.cbrok_type ='E'";

                            // Eligibility follows the same three options, with gnSegment for
                            // options 0 and 'other'.
                            loSql = loSql + " join(";
                            
                            if (tnIgnoreeconfirm == 0)
                            {
                                // joined with client_brok_details 
                                loSql = loSql + " select cclientcode from client_brok_details ";
                                loSql = loSql + " where casset_class = '" + loVelmera.gnSegment + "' ";
                                loSql = loSql + " and ldclientconf_fn_checkactive (nstatus) =1";
                                loSql = loSql + " and ((cconfemailaddr2 is not null or cconfemailaddr1 is not null ) or (cinstitutional =1 and cnonstandard = 1 ))";
                                if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                    loSql = loSql + " and cconfemailaddr3 = 'Y'";
                                // joined with client_brok_details 
                            }
                            else if (tnIgnoreeconfirm == 2)
                            {
                                // joined with str_client_confemail
                                loSql = loSql + " select cclientcode from str_client_confemail where casset_class ='" + loVelmera.gcBranchsegment + "'";
                                loSql = loSql + " and  ldclientconf_fn_checkactive (nstatus) = 1 ";
                                loSql = loSql + " and (cemailaddr1 is not null or cemailaddr2 is not null)";
                                if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                    loSql = loSql + " and cemailaddr3 = 'Y'";
                                // joined with str_client_confemail
                            }
                            else
                            {
                                // joined with client_brok_details
                                loSql = loSql + " select cclientcode from client_brok_details";
                                loSql = loSql + " where casset_class = '" + loVelmera.gnSegment + "'";
                                loSql = loSql + " and ldclientconf_fn_checkactive (nstatus) =1";
                                loSql = loSql + " and cnonstandard = 1";
                                loSql = loSql + " and cinstitutional = 2";
                                if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                    loSql = loSql + " and cconfemailaddr3 = 'Y'";
                                loSql = loSql + " and ( 1 = 2";
                                loSql = loSql + " or cclientcode in";
                                loSql = loSql + " (select cclientcode from str_client_brok a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                                loSql = loSql + " or cclientcode in";
                                loSql = loSql + " (select cclientcode from client_brok_det a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                                loSql = loSql + ") ";
                                // joined with client_brok_details
                            }

                            loSql = loSql + ")tt on a.cclientcode = tt.cclientcode";
                            loSql = loSql + " where a.cfirmid ='" + loVelmera.gcFirmnumber + "'";
                            loSql = loSql + lcClientfilter + " " + lcBranchfilter + " ";
                            // This form keeps only rows whose remark starts with '@', then appends
                            // the caller's name filter as raw SQL.
                            loSql = loSql + " and e.casset_class = '" + loVelmera.gnSegment + "' and substr(cbounce_remarks,1,1) = '@'" + tcClientnamefilter;
                        }
                    }
                    else if (string.IsNullOrEmpty(tcClientnamefilter))
                    {
                        loSql = "select a.cclientcode,e.creltype,a.cbranchcode,a.cdealerid,h.CBROKERCODE,";
                        loSql += "cast(NVL(f.NSTARTCONTRACT_NOS,'0') as nvarchar2(100)) NSTARTCONTRACT_NOS,";
                        loSql += "cast(NVL(f.NENDCONTRACT_NOS,'0') as nvarchar2(100)) NENDCONTRACT_NOS,a.crefcode,0 nmaxid,(select cclientname from client_master where cclientcode = a.cclientcode) cclientname,(select ifileflg from client_master where cclientcode = a.cclientcode) ifileflg from (";
                        loSql = loSql + " select cclientcode,cbranchcode,cdealerid,cmgrcode,cempcode,crefcode,cfirmid ";
                        loSql = loSql + " from str_client_rela ";
                        loSql = loSql + " where cfirmid ='" + loVelmera.gcFirmnumber + "'";
                        loSql = loSql + " and ifrom = (select min(ifrom) from str_client_rela where cfirmid ='" + loVelmera.gcFirmnumber + "')";
                        loSql = loSql + " and ito = (select max(ito) from str_client_rela where cfirmid ='" + loVelmera.gcFirmnumber + "')";
                        loSql = loSql + " and substr(cbounce_remarks,1,1) <> '*'";
                        loSql = loSql + " and casset_class = '" + loVelmera.gnSegment + "'";
                        loSql = loSql + " and (casset_class, cclientcode, creltype, ndefault) in (";
                        loSql = loSql + "                    select casset_class, cclientcode, creltype, max(ndefault) ";
                        loSql = loSql + "                    from str_client_rela q ";
                        loSql = loSql + "                    where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                        loSql = loSql + "                          and casset_class = '" + loVelmera.gnSegment + "' ";
                        loSql = loSql + "                          and creltype in ('00','01','02','03','04') ";
                        loSql = loSql + "                          and substr(nvl(cbounce_remarks,'@'),1,1) <> '@' ";
                        loSql = loSql + "                    group by casset_class, cclientcode, creltype ";
                        loSql = loSql + ") ";
                        loSql = loSql + " and (casset_class, cclientcode, creltype, ndefaultrelationship) in (";
                        loSql = loSql + "                    select casset_class, cclientcode, creltype, max(ndefaultrelationship) ";
                        loSql = loSql + "                    from str_client_rela q ";
                        loSql = loSql + "                    where q.cfirmid='" + loVelmera.gcFirmnumber + "' ";
                        loSql = loSql + "                          and casset_class = '" + loVelmera.gnSegment + "' ";
                        loSql = loSql + "                          and creltype in ('00','01','02','03','04') ";
                        loSql = loSql + "                          and substr(nvl(cbounce_remarks,'@'),1,1) <> '@' ";
                        loSql = loSql + "                    group by casset_class, cclientcode, creltype ";
                        loSql = loSql + ") ";
                        loSql = loSql + ") a";

                        loSql = loSql + " left outer join str_client_rela e on a.cclientcode = e.cclientcode";
                        loSql = loSql + " and e.cfirmid ='" + loVelmera.gcFirmnumber + "'";
                        // e is restricted to gnSegment here, and the cash settlement filter
                        // follows in the same ON clause.
                        loSql = loSql + " and e.casset_class = '" + loVelmera.gnSegment + "'";

                        loSql = loSql + tcCashsettlementfilter + " ";

                        // Inner join to the print rows of this firm, date, session and
                        // gcBranchbrok_type; clients without one are dropped.
                        loSql = loSql + " inner join (";
                        loSql = loSql + "select concat(concat(concat(concat(concat(cno_prefix,cdate_prefix),lpad(nstart,7-length(nstart),'0')),cds_prefix),cdate_suffix),lpad(nstart,7-length(nstart),'0')) NSTARTCONTRACT_NOS,";
                        loSql = loSql + "concat(concat(concat(concat(concat(cno_prefix,cdate_prefix),lpad(nend,7-length(nend),'0')),cds_prefix),cdate_suffix),lpad(nend,7-length(nend),'0')) NENDCONTRACT_NOS,cclientcode";
                        loSql = loSql + " from  LD_FIN_CONTRACTPRINT_DET_FIRM";
                        loSql = loSql + " where cfirmid ='" + loVelmera.gcFirmnumber + "' and dexchange_date = to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-yy' )";
                        loSql = loSql + " and nref_sessionid = " + loVelmera.gcSessionno + " and cbroktype = '" + loVelmera.gcBranchbrok_type + "') f  on a.cclientcode = f.cclientcode";
                        
                        // f exposes no cfirmid, so the pending-settlement join is rewritten to
                        // alias a as in the merged form.
                        lcJoinpendingsetting = lcJoinpendingsetting.Replace("f.cfirmid", "a.cfirmid");
                        lcJoinpendingsetting = lcJoinpendingsetting.Replace("f.cclientcode", "a.cclientcode");
                        loSql = loSql + lcJoinpendingsetting;

                        loSql = loSql + " left outer join client_brok_det h on a.cclientcode=h.cclientcode and h.casset_class='" + loVelmera.gnSegment + "' and h.cbrok_type ='E'";

                        loSql = loSql + " join(";
                        
                        // Option 0 reads client_brok_details by gnBranchsegment in this form;
                        // options 2 and 'other' match the other default forms.
                        if (tnIgnoreeconfirm == 0)
                        {
                            // joined with client_brok_details 
                            loSql = loSql + " select cclientcode from client_brok_details ";
                            loSql = loSql + " where casset_class = '" + loVelmera.gnBranchsegment + "' ";
                            loSql = loSql + " and ldclientconf_fn_checkactive (nstatus) =1";
                            loSql = loSql + " and ((cconfemailaddr2 is not null or cconfemailaddr1 is not null ) or (cinstitutional =1 and cnonstandard = 1 ))";
                            if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                loSql = loSql + " and cconfemailaddr3 = 'Y'";
                            // joined with client_brok_details 
                        }
                        else if (tnIgnoreeconfirm == 2)
                        {
                            // joined with str_client_confemail
                            loSql = loSql + " select cclientcode from str_client_confemail where casset_class ='" + loVelmera.gcBranchsegment + "'";
                            loSql = loSql + " and  ldclientconf_fn_checkactive (nstatus) = 1 ";
                            loSql = loSql + " and (cemailaddr1 is not null or cemailaddr2 is not null)";
                            if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                loSql = loSql + " and cemailaddr3 = 'Y'";
                            // joined with str_client_confemail
                        }
                        else
                        {
                            // joined with client_brok_details
                            loSql = loSql + " select cclientcode from client_brok_details";
                            loSql = loSql + " where casset_class = '" + loVelmera.gnSegment + "'";
                            loSql = loSql + " and ldclientconf_fn_checkactive (nstatus) =1";
                            loSql = loSql + " and cnonstandard = 1";
                            loSql = loSql + " and cinstitutional = 2";
                            if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                loSql = loSql + " and cconfemailaddr3 = 'Y'";
                            loSql = loSql + " and ( 1 = 2";
                            loSql = loSql + " or cclientcode in";
                            loSql = loSql + " (select cclientcode from str_client_brok a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                            loSql = loSql + " or cclientcode in";
                            loSql = loSql + " (select cclientcode from client_brok_det a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                            loSql = loSql + ") ";
                            // joined with client_brok_details
                        }

                        loSql = loSql + ")tt on a.cclientcode = tt.cclientcode";
                        loSql = loSql + " where a.cfirmid ='" + loVelmera.gcFirmnumber + "'";
                        // The client and branch filters stay on alias a, which here is the
                        // relation subquery.
                        loSql = loSql + lcClientfilter + " " + lcBranchfilter;

                        loSql = loSql + tcCashsettlementfilter + " ";
                        loSql = loSql + " and e.casset_class = '" + loVelmera.gnSegment + "'";
                    }
                    else
                    {
                        loSql = "select distinct a.cclientcode,e.creltype,a.cbranchcode,a.cdealerid,h.CBROKERCODE,";
                        loSql += "cast(NVL(d.NSTARTCONTRACT_NOS,'0') as nvarchar2(100)) NSTARTCONTRACT_NOS,";
                        loSql += "cast(NVL(d.NENDCONTRACT_NOS,'0') as nvarchar2(100)) NENDCONTRACT_NOS,a.crefcode,0 nmaxid,b.cclientname,b.ifileflg ";
                        loSql = loSql + " from str_client a";
                        loSql = loSql + " left outer join client_master b on a.cclientcode = b.cclientcode";
                        loSql = loSql + " left outer join str_client_rela e on a.cclientcode = e.cclientcode";
                        loSql = loSql + " and e.cfirmid ='" + loVelmera.gcFirmnumber + "'";
                        loSql = loSql + " and e.casset_class = '" + loVelmera.gnSegment + "'";

                        loSql = loSql + tcCashsettlementfilter + " ";

                        loSql = loSql + " inner join (";
                        loSql = loSql + "select concat(concat(concat(concat(concat(cno_prefix,cdate_prefix),lpad(nstart,7-length(nstart),'0')),cds_prefix),cdate_suffix),lpad(nstart,7-length(nstart),'0')) NSTARTCONTRACT_NOS,";
                        loSql = loSql + "concat(concat(concat(concat(concat(cno_prefix,cdate_prefix),lpad(nend,7-length(nend),'0')),cds_prefix),cdate_suffix),lpad(nend,7-length(nend),'0')) NENDCONTRACT_NOS,";
                        loSql = loSql + "cclientcode";
                        loSql = loSql + " from  LD_FIN_CONTRACTPRINT_DET_FIRM";
                        loSql = loSql + " where cfirmid ='" + loVelmera.gcFirmnumber + "' and dexchange_date = to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-yy' )";
                        loSql = loSql + " and nref_sessionid = " + loVelmera.gcSessionno + " and cbroktype = '" + loVelmera.gcBranchbrok_type + "') d  on a.cclientcode = d.cclientcode";
                        loSql = loSql + " left outer join client_brok_det h on a.cclientcode=h.cclientcode and h.casset_class='" + loVelmera.gnSegment + "' and h.cbrok_type ='E'";
                        loSql = loSql + " join(";
                        
                        // Eligibility follows the same three options, with gnSegment for options 0
                        // and 'other'.
                        if (tnIgnoreeconfirm == 0)
                        {
                            // joined with client_brok_details 
                            loSql = loSql + " select cclientcode from client_brok_details ";
                            loSql = loSql + " where casset_class = '" + loVelmera.gnSegment + "' ";
                            loSql = loSql + " and ldclientconf_fn_checkactive (nstatus) =1";
                            loSql = loSql + " and ((cconfemailaddr2 is not null or cconfemailaddr1 is not null ) or (cinstitutional =1 and cnonstandard = 1 ))";

                            if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                loSql = loSql + " and cconfemailaddr3 = 'Y'";
                            // joined with client_brok_details 
                        }
                        else if (tnIgnoreeconfirm == 2)
                        {
                            // joined with str_client_confemail
                            loSql = loSql + " select cclientcode from str_client_confemail where casset_class ='" + loVelmera.gcBranchsegment + "'";
                            loSql = loSql + " and  ldclientconf_fn_checkactive (nstatus) = 1 ";
                            loSql = loSql + " and (cemailaddr1 is not null or cemailaddr2 is not null)";
                            if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                loSql = loSql + " and cemailaddr3 = 'Y'";
                            // joined with str_client_confemail
                        }
                        else
                        {
                            // joined with client_brok_details
                            loSql = loSql + " select cclientcode from client_brok_details";
                            loSql = loSql + " where casset_class = '" + loVelmera.gnSegment + "'";
                            loSql = loSql + " and ldclientconf_fn_checkactive (nstatus) =1";
                            loSql = loSql + " and cnonstandard = 1";
                            loSql = loSql + " and cinstitutional = 2";
                            if (loVelmera.gbUnspecifiedconfirmflagused == true)
                                loSql = loSql + " and cconfemailaddr3 = 'Y'";
                            loSql = loSql + " and ( 1 = 2";
                            loSql = loSql + " or cclientcode in";
                            loSql = loSql + " (select cclientcode from str_client_brok a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                            loSql = loSql + " or cclientcode in";
                            loSql = loSql + " (select cclientcode from client_brok_det a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                            loSql = loSql + ") ";
                            // joined with client_brok_details
                        }

                        loSql = loSql + ")tt on a.cclientcode = tt.cclientcode";
                        loSql = loSql + " where a.cfirmid ='" + loVelmera.gcFirmnumber + "'";
                        loSql = loSql + lcClientfilter + " " + lcBranchfilter + "";

                        loSql = loSql + tcCashsettlementfilter + " ";
                        // Only rows whose remark starts with '@' are kept; the name filter then
                        // follows as raw SQL.
                        loSql = loSql + " and e.casset_class = '" + loVelmera.gnSegment + "' and substr(cbounce_remarks,1,1) = '@'" + tcClientnamefilter;
                    }
                    // The ranked part is rebuilt from empty for the default mode. It differs from
                    // the other modes' copy only in matching dposition_date with dd-MMM-yyyy text
                    // and the DD-MON-yy mask.
                    lcSql3 = string.Empty;
                    lcSql3 += "select aa.cclientcode,creltype,cbranchcode,cdealerid,CBROKERCODE,NSTARTCONTRACT_NOS,NENDCONTRACT_NOS,crefcode,0 nmaxid,b.cclientname,b.ifileflg from (";
                    lcSql3 += "select p.nsrno, p.cclientcode,p.creltype,p.cbranchcode,p.cdealerid,h.CBROKERCODE,p.crefcode,";
                    lcSql3 += "cast(p.NSTARTCONTRACT_NOS as nvarchar2(100)) NSTARTCONTRACT_NOS,";
                    lcSql3 += "cast(p.NENDCONTRACT_NOS as nvarchar2(100)) NENDCONTRACT_NOS from ( ";
                    lcSql3 += "select q.nsrno, q.casset_class, q.crefcode, q.cclientcode,q.creltype,q.cbranchcode,q.cdealerid,q.NSTARTCONTRACT_NOS,q.NENDCONTRACT_NOS,";
                    lcSql3 += "ROW_NUMBER() over ( partition By cclientcode order by isettled,ntotalcontracts asc,nstartcontract_nos asc ) ntemp from ( ";
                    lcSql3 += "select casset_class,cfirmid,cclientcode,cbranchcode,cdealerid,creltype,trim(cprev_dealer) cprev_dealer,crefcode,NSTARTCONTRACT_NOS,NENDCONTRACT_NOS,ncsetno,nsrno,nvl(ntotalcontracts,0) ntotalcontracts,";
                    lcSql3 += "(select (case when nresidual_pnl_actual = 0 then 1 else 0 end) from ldfoclicon where cclientcode = f.cclientcode ";
                    lcSql3 += " and dposition_date = to_date('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-yy')";
                    tcFosettlementfilter = tcFosettlementfilter.Replace("to_date(' / ')", "");
                    lcSql3 += tcFosettlementfilter;
                    lcSql3 += ") isettled ";
                    lcSql3 += " from str_client_rela f where casset_class ='" + loVelmera.gcBranchsegment + "' and cfirmid ='" + loVelmera.gcFirmnumber + "'";

                    // The same date-range rule as the other modes: per-contract runs check
                    // ifrom..ito and dfromdate..dtodate, merged runs keep every row.
                    if (tnMergecontract == 0)
                    {
                        lcSql3 += " and ((('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' between ifrom and ito) or (to_date('1900-01-01','YYYY-MM-DD') between ifrom and ito)) and '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' between dfromdate and dtodate)";
                    }
                    else
                        lcSql3 += " and 1 = 1 ";
                    lcSql3 += ") q ) p";
                    lcSql3 += " left outer join client_brok_det h on p.cclientcode=h.cclientcode and h.casset_class='" + loVelmera.gnBranchsegment + "' and h.cbrok_type ='" + loVelmera.gcBranchbrok_type + "' ";
                    lcSql3 += " join (";
                    // The eligibility choice here uses gcBranchsegment for all three options.
                    if (tnIgnoreeconfirm == 0)
                    {
                        // joined with client_brok_details 
                        lcSql3 += " select cclientcode from client_brok_details";
                        lcSql3 += " where casset_class = '" + loVelmera.gcBranchsegment + "'";
                        lcSql3 += " and  ldclientconf_fn_checkactive (nstatus) =1";
                        lcSql3 += " and ((cconfemailaddr2 is not null or cconfemailaddr1 is not null ) or (cinstitutional =1 and cnonstandard = 1 ))";
                        if (loVelmera.gbUnspecifiedconfirmflagused == true)
                            lcSql3 += " and cconfemailaddr3 = 'Y'";
                        // joined with client_brok_details 
                    }
                    else if (tnIgnoreeconfirm == 2)
                    {
                        // joined with str_client_confemail
                        lcSql3 += " select cclientcode from str_client_confemail where casset_class ='" + loVelmera.gcBranchsegment + "'";
                        lcSql3 += " and  ldclientconf_fn_checkactive (nstatus) = 1 ";
                        lcSql3 += " and (cemailaddr1 is not null or cemailaddr2 is not null)";
                        if (loVelmera.gbUnspecifiedconfirmflagused == true)
                            lcSql3 += " and cemailaddr3 = 'Y'";
                        // joined with str_client_confemail
                    }
                    else
                    {
                        // joined with client_brok_details
                        lcSql3 += " select cclientcode from client_brok_details";
                        lcSql3 += " where casset_class = '" + loVelmera.gcBranchsegment + "'";
                        lcSql3 += " and ldclientconf_fn_checkactive (nstatus) =1";
                        lcSql3 += " and cnonstandard = 1";
                        lcSql3 += " and cinstitutional = 2";
                        if (loVelmera.gbUnspecifiedconfirmflagused == true)
                            lcSql3 += " and cconfemailaddr3 = 'Y'";
                        lcSql3 += " and ( 1 = 2";
                        lcSql3 += " or cclientcode in";
                        lcSql3 += " (select cclientcode from str_client_brok a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                        lcSql3 += " or cclientcode in";
                        lcSql3 += " (select cclientcode from client_brok_det a where casset_class = '" + loVelmera.gcBranchsegment + "' and a.cbrok_type = '" + loVelmera.gcBranchbrok_type + "' and (a.cbillroundingmethod not in ('B','R','C','A')))";
                        lcSql3 += ") ";
                        // joined with client_brok_details
                    }

                    lcSql3 += " )u on p.cclientcode = u.cclientcode ";
                    lcSql3 += " where p.casset_class = '" + loVelmera.gnBranchsegment + "'";
                    // The branch and client filters, now including any client list, are retargeted
                    // to alias p by text replacement.
                    lcSql3 += " and p.casset_class = '" + loVelmera.gnBranchsegment + "' " + lcBranchfilter.Replace("a.c", "p.c") + " " + lcClientfilter.Replace("a.c", "p.c");
                    if (tnIgnoreFamily == 1)
                        lcSql3 += " and p.creltype not in ('04','05','06','07')";
                    lcSql3 += " ) aa left outer join client_master b on aa.cclientcode = b.cclientcode ";
                    if (tnEntirecontract == 0)
                    {
                        lcSql3 += " and NDOCNO BETWEEN " + tnStartcontractno.ToString() + " AND " + tnEndcontractno.ToString();
                    }
                    if (tnMergecontract == 1)
                        lcSql3 = lcSql3 + " ";
                    // Replaces lcSql1, which is still empty in this mode, with the chosen default
                    // query plus the ranked part.
                    lcSql1 = loSql + " UNION " + lcSql3;
                }

                loVelmera.moDataadapter = new OracleDataAdapter(lcSql1, loVelmera.gcConn);
                // BindByName makes ODP.NET match parameters by name rather than by position, so
                // the order of the placeholders in the text does not matter.
                loVelmera.moDataadapter.SelectCommand.BindByName = true;
                // Only parameters whose ':name' placeholder appears in the final text are
                // attached; laFilterparams is empty when no client list was given.
                foreach (OracleParameter loFilterparam in laFilterparams)
                {
                    if (lcSql1.Contains(":" + loFilterparam.ParameterName))
                        loVelmera.moDataadapter.SelectCommand.Parameters.Add(loFilterparam);
                }
                loVelmera.moDataadapter.Fill(loClientconf);

                // No qualifying clients is reported as a message and a null result with the
                // connection closed, not as an empty table.
                if (loClientconf.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No Records found.";
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                DataTable loconfemailmaxid = new DataTable();

                // The second query returns, per client, the confirmation row with the highest
                // nmaxid, padded with literal columns (empty strings, sysdate, zeros) so the table
                // carries every column the loop below fills. The literals set the column types;
                // for example sysdate makes dtransdate a date column.
                lcSql1 = "select cclientcode,cfirmid,cbranchcode,ccontractpath,nmaxid,'' cfinyear,'' ctranstype,sysdate dtransdate,'' crefcode,'' cuploadstatus,'' cdocsgserrordesc,'' corigfilename,'' cclientname,'' creltype,0 ifileflg,0 nstatus,'' cfileexists from (";
                lcSql1 = lcSql1 + "select cclientcode,cfirmid,cbranchcode,ccontractpath,";
                lcSql1 = lcSql1 + "nmaxid,row_number() over (partition by cclientcode order by nmaxid desc ) as nmin  from (";
                lcSql1 = lcSql1 + "select log.cclientcode,log.cfirmid,log.cbranchcode,log.ccontractpath,log.nmaxid from(";
                // Confirmation rows are taken for the transaction date, gcBranchsegment, this firm
                // and the prefixes CT, R, D, OP and DT, once the ldfinconf check function accepts
                // the client and branch.
                lcSql1 = lcSql1 + " select ccon.cclientcode,ccon.cfirmid,ccon.cbranchcode, '' ccontractpath,max(ccon.nmaxid) nmaxid from (select cconf.cclientcode,cconf.cfirmid,cconf.cbranchcode,max(cconf.nmaxid) nmaxid";
                lcSql1 = lcSql1 + " from LD_FINAPP_CLIENT_CONTRACT_CONFIRM cconf ";
                lcSql1 = lcSql1 + " , ";
                lcSql1 = lcSql1 + " ld_fin_contractprint_det_firm_pri cpri ";
                // The (+) marks an Oracle outer join that keeps every confirmation row. Together
                // with cpri.nref_serial IS NULL, it keeps rows that have no print-table match or
                // whose match has a null serial.
                lcSql1 = lcSql1 + " where cconf.nautono = cpri.nautono(+)"; 
                lcSql1 = lcSql1 + " and ldfinconf_fn_checkclientconfirm_pri(cconf.cclientcode,cconf.cbranchcode) = 1 ";
                lcSql1 = lcSql1 + " and cconf.transtart_date = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','DD/MM/YYYY')";
                lcSql1 = lcSql1 + " and cpri.nref_serial IS NULL ";
                lcSql1 = lcSql1 + " and cconf.casset_class = '" + loVelmera.gcBranchsegment + "'";
                lcSql1 = lcSql1 + " and cconf.ccontract_prefix_suffix in ('CT','R','D','OP','DT')";
                lcSql1 = lcSql1 + " and cconf.cfirmid ='" + loVelmera.gcFirmnumber + "' group by cconf.cclientcode,cconf.cfirmid,cconf.cbranchcode)ccon ";
                // The provider is trimmed once here and compared with these five names; the named
                // providers skip the log filter.
                tcDigitalprovider = tcDigitalprovider.Trim();
                // Other providers keep only clients that have a log row with ifolderupd 0 for
                // these contract types.
                if (tcDigitalprovider != "DOCUSIGN" && tcDigitalprovider != "TRUEIL" && tcDigitalprovider != "SIGNZY" && tcDigitalprovider != "CHILKATESIGN" && tcDigitalprovider != "INVESTRAZESIGN")
                    lcSql1 = lcSql1 + "where ccon.cclientcode in (select cclientcode from ld_finapp_client_confemail_log where ccontract_type in ('CT','R','D','OP','DT') and ifolderupd = 0)";
                lcSql1 = lcSql1 + " group by ccon.cclientcode,ccon.cfirmid,ccon.cbranchcode union";
                // The second source is the _AUTO table checked against
                // ld_fin_contractprint_det_firm; it also carries ccontractpath, and UNION merges
                // both sources.
                lcSql1 = lcSql1 + " select ccon.cclientcode,ccon.cfirmid,ccon.cbranchcode, ccon.ccontractpath,max(ccon.nmaxid) nmaxid from (select cconf.cclientcode,cconf.cfirmid,cconf.cbranchcode,cconf.ccontractpath,max(nmaxid) nmaxid";
                lcSql1 = lcSql1 + " from LD_FINAPP_CLIENT_CONTRACT_CONFIRM_AUTO cconf ";
                lcSql1 = lcSql1 + " , ";
                lcSql1 = lcSql1 + " ld_fin_contractprint_det_firm cpri ";
                lcSql1 = lcSql1 + " where cconf.nautono = cpri.nautono(+) ";
                lcSql1 = lcSql1 + " and ldfinconf_fn_checkclientconfirm(cconf.cclientcode,cconf.cbranchcode) = 1 ";
                lcSql1 = lcSql1 + " and cconf.transtart_date = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "','DD/MM/YYYY')";
                lcSql1 = lcSql1 + " and cpri.nref_serial IS NULL ";
                lcSql1 = lcSql1 + " and cconf.casset_class = '" + loVelmera.gcBranchsegment + "'";
                lcSql1 = lcSql1 + " and cconf.ccontract_prefix_suffix in ('CT','R','D','OP','DT')";
                lcSql1 = lcSql1 + " and cconf.cfirmid ='" + loVelmera.gcFirmnumber + "' group by cconf.cclientcode,cconf.cfirmid,cconf.cbranchcode,cconf.ccontractpath) ccon ";
                if (tcDigitalprovider != "DOCUSIGN" && tcDigitalprovider != "TRUEIL" && tcDigitalprovider != "SIGNZY" && tcDigitalprovider != "CHILKATESIGN" && tcDigitalprovider != "INVESTRAZESIGN")
                    lcSql1 = lcSql1 + "where ccon.cclientcode in (select cclientcode from ld_finapp_client_confemail_log where ccontract_type in ('CT','R','D','OP','DT') and ifolderupd = 0)";
                lcSql1 = lcSql1 + " group by ccon.cclientcode,ccon.cfirmid,ccon.cbranchcode,ccon.ccontractpath ) log";
                // The join to the log table adds no selected columns but can repeat rows.
                // row_number over nmaxid in descending order, filtered to nmin = 1, keeps exactly
                // one row per client.
                lcSql1 = lcSql1 + " left outer join ld_finapp_client_confemail_log xmllog ";
                lcSql1 = lcSql1 + " on log.nmaxid=xmllog.nmaxid ";
                lcSql1 = lcSql1 + " and log.cclientcode = xmllog.cclientcode ";
                lcSql1 = lcSql1 + " and log.cbranchcode = xmllog.cbranchcode ";
                lcSql1 = lcSql1 + " and log.cfirmid = xmllog.cfirmid))xmllog1 where nmin = 1";

                loVelmera.moDataadapter = new OracleDataAdapter(lcSql1, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loconfemailmaxid);

                // Each client row from the first query adds one result row after the rows that the
                // second query loaded.
                int i1 = 0;
                while (i1 <= loClientconf.Rows.Count - 1)
                {
                    string loContractname = string.Empty;

                    // In per-contract mode the file name depends on the provider. The default
                    // shape is path-date-branch-broker-client-0-TransPlusContract.pdf; with
                    // tcFilepath X, branch B1, broker K2 and client C3 it reads
                    // X-<date>-B1-K2-C3-0-TransPlusContract.pdf. The date argument is already
                    // text, so the ddmmyyyy specifier has no effect and the dd/MMM/yyyy text is
                    // used as it is.
                    if (tnMergecontract == 0)
                    {
                        switch (tcDigitalprovider.Trim())
                        {
                            case "SEYFARTH":
                                // SEYFARTH produces the same name as the default case.
                                loContractname = string.Format("{5}-{0:ddmmyyyy}-{1}-{2}-{3}-{4}-TransPlusContract.pdf", tdTransactiondate.ToString("dd/MMM/yyyy"), loClientconf.Rows[i1]["cbranchcode"], loClientconf.Rows[i1]["CBROKERCODE"], loClientconf.Rows[i1]["cclientcode"], 0, tcFilepath);
                            break;

                            case "DOCUSIGN":
                                // DOCUSIGN passes its arguments in a different order, so the name
                                // reads X-B1-K2-C3-<date>-0-TransPlusContract.pdf.
                                loContractname = string.Format("{5}-{0:ddmmyyyy}-{1}-{2}-{3}-{4}-TransPlusContract.pdf", loClientconf.Rows[i1]["cbranchcode"], loClientconf.Rows[i1]["CBROKERCODE"], loClientconf.Rows[i1]["cclientcode"], tdTransactiondate.ToString("dd/MMM/yyyy"), 0, tcFilepath);
                            break;

                            case "TRUEIL":
                                // TRUEIL inserts the start contract number and then
                                // gcFinancialyear: X-<date>-B1-K2-C3-<start number>-<financial
                                // year>-TransPlusContract.pdf.
                                loContractname = string.Format("{6}-{0:ddmmyyyy}-{1}-{2}-{3}-{5}-{4}-TransPlusContract.pdf", tdTransactiondate.ToString("dd/MMM/yyyy"), loClientconf.Rows[i1]["cbranchcode"],
                                    loClientconf.Rows[i1]["CBROKERCODE"], loClientconf.Rows[i1]["cclientcode"], loVelmera.gcFinancialyear, loClientconf.Rows[i1]["NSTARTCONTRACT_NOS"], tcFilepath);
                                break;

                            case "SIGNZY":
                                // Branch IB1206 gets the default shape. Other branches use two
                                // characters of gcFinancialyear from index 4 and the start
                                // contract number from its fifth character on: ABCDEFGH gives EF,
                                // and CT0012345 gives 12345. PadRight(4) makes a number of four or
                                // fewer characters contribute nothing instead of throwing, but
                                // gcFinancialyear needs at least six characters.
                                if (Convert.ToString(loClientconf.Rows[i1]["cbranchcode"]).Trim() == "IB1206")
                                    loContractname = string.Format("{5}-{0:ddmmyyyy}-{1}-{2}-{3}-{4}-TransPlusContract.pdf", tdTransactiondate.ToString("dd/MMM/yyyy"), loClientconf.Rows[i1]["cbranchcode"], loClientconf.Rows[i1]["CBROKERCODE"], loClientconf.Rows[i1]["cclientcode"], 0, tcFilepath);
                                else
                                    loContractname = string.Format("{6}-{0:ddmmyyyy}-{1}-{2}-{3}-{5}-{4}-TransPlusContract.pdf", tdTransactiondate.ToString("dd/MMM/yyyy"), loClientconf.Rows[i1]["cbranchcode"],
                                        loClientconf.Rows[i1]["CBROKERCODE"], loClientconf.Rows[i1]["cclientcode"], loVelmera.gcFinancialyear.Substring(4, 2), loClientconf.Rows[i1]["NSTARTCONTRACT_NOS"].ToString().Trim().PadRight(4).Substring(4), tcFilepath);
                                break;

                            case "CHILKATESIGN":
                                // Same naming rule as SIGNZY, including the IB1206 exception.
                                if (Convert.ToString(loClientconf.Rows[i1]["cbranchcode"]).Trim() == "IB1206")
                                    loContractname = string.Format("{5}-{0:ddmmyyyy}-{1}-{2}-{3}-{4}-TransPlusContract.pdf", tdTransactiondate.ToString("dd/MMM/yyyy"), loClientconf.Rows[i1]["cbranchcode"], loClientconf.Rows[i1]["CBROKERCODE"], loClientconf.Rows[i1]["cclientcode"], 0, tcFilepath);
                                else
                                    loContractname = string.Format("{6}-{0:ddmmyyyy}-{1}-{2}-{3}-{5}-{4}-TransPlusContract.pdf", tdTransactiondate.ToString("dd/MMM/yyyy"),
                                        loClientconf.Rows[i1]["cbranchcode"], loClientconf.Rows[i1]["CBROKERCODE"], loClientconf.Rows[i1]["cclientcode"], loVelmera.gcFinancialyear.Substring(4, 2), loClientconf.Rows[i1]["NSTARTCONTRACT_NOS"].ToString().Trim().PadRight(4).Substring(4), tcFilepath);
                                break;

                            case "INVESTRAZESIGN":
                                // Same naming rule as SIGNZY, including the IB1206 exception.
                                if (Convert.ToString(loClientconf.Rows[i1]["cbranchcode"]).Trim() == "IB1206")
                                    loContractname = string.Format("{5}-{0:ddmmyyyy}-{1}-{2}-{3}-{4}-TransPlusContract.pdf", tdTransactiondate.ToString("dd/MMM/yyyy"), loClientconf.Rows[i1]["cbranchcode"], loClientconf.Rows[i1]["CBROKERCODE"], loClientconf.Rows[i1]["cclientcode"], 0, tcFilepath);
                                else
                                    loContractname = string.Format("{6}-{0:ddmmyyyy}-{1}-{2}-{3}-{5}-{4}-TransPlusContract.pdf", tdTransactiondate.ToString("dd/MMM/yyyy"),
                                        loClientconf.Rows[i1]["cbranchcode"], loClientconf.Rows[i1]["CBROKERCODE"], loClientconf.Rows[i1]["cclientcode"], loVelmera.gcFinancialyear.Substring(4, 2), loClientconf.Rows[i1]["NSTARTCONTRACT_NOS"].ToString().Trim().PadRight(4).Substring(4), tcFilepath);
                                break;

                            default:
                                loContractname = string.Format(@"{5}-{0:ddmmyyyy}-{1}-{2}-{3}-{4}-TransPlusContract.pdf", tdTransactiondate.ToString("dd/MMM/yyyy"),
                                    loClientconf.Rows[i1]["cbranchcode"], loClientconf.Rows[i1]["CBROKERCODE"], loClientconf.Rows[i1]["cclientcode"], 0, tcFilepath);
                                break;
                        }
                    }
                    else if (tcDigitalprovider == "SEYFARTH")
                    {
                        // Merged mode names one file per client: the path, 'TransPlusContract-',
                        // the date text, the trimmed client code and '.pdf'; SEYFARTH and every
                        // other provider get this same form.
                        loContractname = tcFilepath + @"TransPlusContract-" + tdTransactiondate.ToString("dd/MMM/yyyy") + @"-" + Convert.ToString(loClientconf.Rows[i1]["cclientcode"]).Trim() + @".pdf";
                    }
                    else
                    {
                        loContractname = tcFilepath + @"TransPlusContract-" + tdTransactiondate.ToString("dd/MMM/yyyy") + @"-" + Convert.ToString(loClientconf.Rows[i1]["cclientcode"]).Trim() + @".pdf";
                    }
                    
                    DataRow loDr;
                    // NewRow gives a row with the second query's columns, so every column set
                    // below must exist in that query's select list.
                    loDr = loconfemailmaxid.NewRow();
                    loDr["cfirmid"] = loVelmera.gcFirmnumber;
                    loDr["cfinyear"] = loVelmera.gcFinancialyear;
                    loDr["cclientcode"] = loClientconf.Rows[i1]["cclientcode"];
                    loDr["cbranchcode"] = loClientconf.Rows[i1]["cbranchcode"];
                    // tnAngleselection 1 marks the row PRIMARY; every other value, including 2,
                    // marks it INTRODUCER.
                    if (tnAngleselection == 1)
                    {
                        loDr["ctranstype"] = "PRIMARY";
                    }
                    else
                    {
                        loDr["ctranstype"] = "INTRODUCER";
                    }
                    
                    loDr["dtransdate"] = tdTransactiondate;
                    // Merged rows carry no contract path, ref code or id. Per-contract rows copy
                    // cdealerid into ccontractpath, along with crefcode and the first query's
                    // nmaxid, which every variant selects as 0.
                    if (tnMergecontract == 1) {
                        loDr["ccontractpath"] = "";
                        loDr["crefcode"] = "";
                        loDr["nmaxid"] = 0;
                    } else {
                        loDr["ccontractpath"] = loClientconf.Rows[i1]["cdealerid"];
                        loDr["crefcode"] = loClientconf.Rows[i1]["crefcode"];
                        loDr["nmaxid"] = loClientconf.Rows[i1]["nmaxid"];
                    }
                    // cuploadstatus carries the expected contract file name.
                    loDr["cuploadstatus"] = loContractname;
                    loDr["cdocsgserrordesc"] = "";
                    loDr["corigfilename"] = ""; 
                    loDr["cclientname"] = loClientconf.Rows[i1]["cclientname"];
                    loDr["creltype"] = loClientconf.Rows[i1]["creltype"];
                    loDr["ifileflg"] = loClientconf.Rows[i1]["ifileflg"];
                    loDr["nstatus"] = 0;
                    // File.Exists returns false rather than throwing for an invalid path or one
                    // the process cannot read, so those cases are marked 'N'.
                    if (System.IO.File.Exists(loContractname))
                        loDr["cfileexists"] = "Y";
                    else
                        loDr["cfileexists"] = "N";

                    // New rows follow the ones loaded by the second query, so the result holds
                    // both sets.
                    loconfemailmaxid.Rows.Add(loDr);
                
                    i1 += 1;
                }
                // The connection is also closed on success, so the next call needs gcConn
                // reopened.
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    loVelmera.gcConn.Close();

                // DefaultView.ToTable copies the rows into a new table; with no filter or sort on
                // the view, every row is included.
                return loconfemailmaxid.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                string strParam = "";
                // strParam receives everything after the first ':line ' in the trace: the line
                // number of the frame nearest the throw, followed by the rest of the trace text.
                if (Regex.IsMatch(ex.StackTrace, @":line "))
                {
                    if ((Regex.Match(ex.StackTrace, @":line ").Index > 0))
                        strParam = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(@":line ", 0) + 6));
                }
                loVelmera.gcErrormessage = "Method/Module Name  : " + ex.Message + Environment.NewLine + "Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + " module " + "Near " + strParam;
                // The log call passes empty firm and user fields, together with loSql, which holds
                // SQL only in the default mode.
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "", loSql);
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    loVelmera.gcConn.Close();
                return null;
            }
        }
    }
}
