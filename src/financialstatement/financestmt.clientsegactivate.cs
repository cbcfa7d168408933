/*
 * Builds an Oracle SELECT from report options and session state, runs it on the session's open
 * connection and returns the matching client keys (company, branch, instrument type, party code,
 * holding type) as a DataTable. getClientsegactivate first turns the session's branch, sub-branch
 * and hierarchy settings into WHERE fragments, then picks one of four query shapes by
 * tnAngleselection and appends those fragments, the exchange filter and the caller's extra
 * conditions. Every quoted value taken from session state goes through escapeSqlliteral before
 * concatenation. The caller must open loVelmera.gcConn first; each return path that gets past the
 * first check closes it, and outcomes are reported through loVelmera.gcErrormessage rather than by
 * throwing.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Reflection;
namespace financialstatement
{
    public partial class financestmt
    {
        /// <summary>
        /// Returns the filled table on success and null on any failure, with the reason left in
        /// loVelmera.gcErrormessage. The dates bound slip_dt in the transaction arms.
        /// tnPrintacctwithouttran == 0 adds a UNION arm for master rows that have no matching
        /// transaction. tnEconfirmFlag 1 or 2 selects clients without or with the email flag.
        /// tnOnlyactiveclients == 1 excludes cm_active_flag 9. tnAngleselection, tnDatasessionid,
        /// tcDbfalias and tcBackend are not read except for the angle switch.
        /// </summary>
        public DataTable getClientsegactivate(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera, DateTime tdStartdate, DateTime tdEnddate, int tnParticularexchange, string tcExchangecode, int tnEconfirmFlag, int tnPrintacctwithouttran, int tnOnlyactiveclients)
        {
            // Declared outside the try so the catch block can pass the partly or fully built SQL
            // text to the error log.
            string lcSqlStatement = string.Empty;
            try
            {
                // The connection is not opened here, so an unopened connection ends the call at
                // once with a message and no query.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Could not connect to database... please check.";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused before any SQL is built, and the
                // connection is closed before the null return.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Operating System is 64 bit and Application is 32 bit. This Application can run only in 64 bit mode.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }

                var loDataTable = new DataTable();
                // lcSptbranchconstring filters on the unqualified cm_brok_code and is appended
                // near the end; lcSptbranchconstring1 filters on clm.con_credited and goes into
                // each date-range clause. lcWhere holds the hierarchy filter. All three stay empty
                // unless the branch rules below fill them.
                string lcSptbranchconstring = "";
                string lcSptbranchconstring1 = "";
                string lcWhere = "";
                // Branch filtering applies only to ids starting with "H" other than "H000"; any
                // other id leaves all three fragments empty. An empty gcBranchid makes Substring
                // throw, which lands in the catch block.
                if (loVelmera.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loVelmera.gcBranchid != "H000")
                    {
                        // gnSubho == 1 restricts to the sub-branch list (or the user's mapped
                        // branches); otherwise the single gcBranchcode is used.
                        if (loVelmera.gnSubho == 1)
                        {
                            int ilCount = 0;
                            // Small lists (75 entries or fewer) or individual logins get an
                            // explicit OR list. Larger lists are replaced by a subquery on
                            // mism_cust_trades keyed by firm and user id, which keeps the
                            // statement short.
                            if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
                            {
                                lcSptbranchconstring = " and (";
                                lcSptbranchconstring1 = " and (";
                                ilCount = 0;

                                // Each code adds one "= 'code' or" term to both fragments. The
                                // list is closed with " 1 = 0)", a false term that makes the
                                // trailing "or" harmless.
                                for (ilCount = 0; ilCount <= loVelmera.gaSubbranchho.Length - 1; ilCount++)
                                {
                                    lcSptbranchconstring = lcSptbranchconstring + " cm_brok_code = '" + escapeSqlliteral(loVelmera.gaSubbranchho[ilCount]) + "' or ";
                                    lcSptbranchconstring1 = lcSptbranchconstring1 + " clm.con_credited = '" + escapeSqlliteral(loVelmera.gaSubbranchho[ilCount]) + "' or ";
                                    // A blank next entry marks the end of the useful list.
                                    // Example: {"B1","B2",""} yields " and ( cm_brok_code = 'B1'
                                    // or  cm_brok_code = 'B2' or  1 = 0)" and stops before the
                                    // blank entry.
                                    if (ilCount + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchho[ilCount + 1].Trim() != string.Empty)
                                        {
                                        }
                                        else
                                        {
                                            lcSptbranchconstring = lcSptbranchconstring + " 1 = 0)";
                                            lcSptbranchconstring1 = lcSptbranchconstring1 + " 1 = 0)";
                                            break;
                                        }
                                    }
                                }
                                // Closes the list when the loop ran off the array end without
                                // meeting a blank entry. For example, {"B1"} ends with " or " and
                                // gets " 1 = 0)" here. A list closed inside the loop ends with ")"
                                // and is skipped.
                                if (lcSptbranchconstring.EndsWith(" or "))
                                {
                                    lcSptbranchconstring = lcSptbranchconstring + " 1 = 0)";
                                    lcSptbranchconstring1 = lcSptbranchconstring1 + " 1 = 0)";
                                }
                            }
                            else
                            {
                                // Both fragments use the same subquery and differ only in the
                                // column compared: cm_brok_code versus clm.con_credited.
                                lcSptbranchconstring = " and (cm_brok_code";
                                lcSptbranchconstring = lcSptbranchconstring + " in (select cm_brok_code from mism_cust_trades where mism_cust_trades.firm_number = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "' and mism_cust_trades.letter_code = '" + escapeSqlliteral(loVelmera.gcUserid) + "') ";
                                lcSptbranchconstring = lcSptbranchconstring + ")";
                                lcSptbranchconstring1 = " and (clm.con_credited";
                                lcSptbranchconstring1 = lcSptbranchconstring1 + " in (select cm_brok_code from mism_cust_trades where mism_cust_trades.firm_number = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "' and mism_cust_trades.letter_code = '" + escapeSqlliteral(loVelmera.gcUserid) + "') ";
                                lcSptbranchconstring1 = lcSptbranchconstring1 + ")";
                            }
                            // Any of the eight hierarchy flags turns on the lcWhere filter over
                            // gaSubbranchcode. Which column is compared is decided per entry by
                            // the else-if chain below, in its own priority order.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                ilCount = 0;
                                lcWhere = lcWhere + " and (";
                                // Uses the same OR-list and " 1 = 0)" closing scheme as the
                                // sub-branch loop. The terms are written with the citrd. prefix;
                                // the query builders rewrite it to clm. when the last arm has no
                                // citrd alias.
                                for (ilCount = 0; ilCount <= loVelmera.gaSubbranchcode.Length - 1; ilCount++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcWhere = lcWhere + " citrd.sb_family_code = '" + escapeSqlliteral(loVelmera.gaSubbranchcode[ilCount]) + "' or ";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcWhere = lcWhere + " citrd.sub_fam_code = '" + escapeSqlliteral(loVelmera.gaSubbranchcode[ilCount]) + "' or ";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcWhere = lcWhere + " citrd.sb_orignal_dealer_code = '" + escapeSqlliteral(loVelmera.gaSubbranchcode[ilCount]) + "' or ";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcWhere = lcWhere + " citrd.sb_cur_dealer_code = '" + escapeSqlliteral(loVelmera.gaSubbranchcode[ilCount]) + "' or ";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // SQL gives AND higher precedence than OR, so each
                                        // "original = X and current != X" pair binds as one term
                                        // inside the OR list.
                                        lcWhere = lcWhere + " citrd.sb_orignal_dealer_code = '" + escapeSqlliteral(loVelmera.gaSubbranchcode[ilCount]) + "' and citrd.sb_cur_dealer_code != '" + escapeSqlliteral(loVelmera.gaSubbranchcode[ilCount]) + "' or ";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcWhere = lcWhere + " citrd.sb_team_leader_code = '" + escapeSqlliteral(loVelmera.gaSubbranchcode[ilCount]) + "' or ";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcWhere = lcWhere + " citrd.sb_introducer_code = '" + escapeSqlliteral(loVelmera.gaSubbranchcode[ilCount]) + "' or ";
                                    }
                                    else
                                    {
                                        // Reached when none of the other flags is set; given the
                                        // guard above, that means only gnRelationshipfilter is on.
                                        lcWhere = lcWhere + " citrd.sb_rele_mgr_code = '" + escapeSqlliteral(loVelmera.gaSubbranchcode[ilCount]) + "' or ";
                                    }
                                    // Same blank-entry stop as the sub-branch loop: a blank next
                                    // code closes the group with " 1 = 0)".
                                    if (ilCount + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[ilCount + 1].Trim() != string.Empty)
                                        {
                                        }
                                        else
                                        {
                                            lcWhere = lcWhere + " 1 = 0)";
                                            break;
                                        }
                                    }
                                }
                                // Closes the group when every code in the array was used.
                                if (lcWhere.EndsWith(" or "))
                                {
                                    lcWhere = lcWhere + " 1 = 0)";
                                }
                            }
                        }
                        else
                        {
                            // Non-sub-HO branches compare against the single session branch code,
                            // with no parentheses needed.
                            lcSptbranchconstring = " and cm_brok_code = '" + escapeSqlliteral(loVelmera.gcBranchcode) + "' ";
                            lcSptbranchconstring1 = " and clm.con_credited = '" + escapeSqlliteral(loVelmera.gcBranchcode) + "' ";
                        }
                    }
                }
                string lcExchname = string.Empty;
                // tcExchangecode is inserted raw after "~" is turned into a single quote, so the
                // caller must supply its own quotes this way. Example: "~AB~" becomes " and
                // citrd.sb_exch_code ='AB' ".
                if (tnParticularexchange == 1)
                {
                    lcExchname = " and citrd.sb_exch_code =" + tcExchangecode.Replace("~", @"'") + " ";
                }
                // Each case builds a complete statement. For any value other than 2 to 5,
                // lcSqlStatement stays empty and is passed to the adapter as is.
                switch (tnAngleselection)
                {
                    // Angle 2: client keys with transactions in the date range, plus (when
                    // tnPrintacctwithouttran == 0) master rows entered on or after the start date
                    // that have no transaction row, all limited to nonzero balance and
                    // cm_active_flag 0.
                    case 2:
                        {
                            lcSqlStatement = lcSqlStatement + "select citrd.cm_co_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_brch_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_inst_type,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_trd_party_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_holding_type";
                            lcSqlStatement = lcSqlStatement + "  from iv_clin_pos_trf_rates citrd,";
                            lcSqlStatement = lcSqlStatement + "       iv_client_master clm";
                            lcSqlStatement = lcSqlStatement + " where clm.cm_co_code = citrd.cm_co_code";
                            lcSqlStatement = lcSqlStatement + "   and clm.cm_brch_code = citrd.cm_brch_code";
                            lcSqlStatement = lcSqlStatement + "   and clm.cm_inst_type = citrd.cm_inst_type";
                            lcSqlStatement = lcSqlStatement + "   and clm.cm_trd_party_code = citrd.cm_trd_party_code";
                            lcSqlStatement = lcSqlStatement + " and citrd.firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                            lcSqlStatement = lcSqlStatement + "  and citrd.fin_year = " + loVelmera.gnFinancialyear;
                            // The dates are formatted MM/dd/yyyy and parsed back with the matching
                            // To_date mask. The branch fragment on clm.con_credited and the
                            // exchange filter follow.
                            lcSqlStatement = lcSqlStatement + "   and citrd.slip_dt >= To_date('" + tdStartdate.ToString("MM/dd/yyyy") + "', 'MM/dd/yyyy') " + "and citrd.slip_dt <= To_date('" + tdEnddate.ToString("MM/dd/yyyy") + "', 'MM/dd/yyyy') " + lcSptbranchconstring1 + " " + lcExchname + "";
                            // The UNION arm's NOT IN subquery is left open here. Its closing " )"
                            // is added just below, so the shared clm filters that follow attach to
                            // this last arm.
                            if (tnPrintacctwithouttran == 0)
                            {
                                lcSqlStatement = lcSqlStatement + " union";
                                lcSqlStatement = lcSqlStatement + " select distinct";
                                lcSqlStatement = lcSqlStatement + "  		   cm_co_code, cm_brch_code,cm_inst_type,";
                                lcSqlStatement = lcSqlStatement + "  		   cm_trd_party_code, cm_holding_type";
                                lcSqlStatement = lcSqlStatement + "  from iv_client_master clm";
                                lcSqlStatement = lcSqlStatement + " where firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                                lcSqlStatement = lcSqlStatement + "  and fin_year = " + loVelmera.gnFinancialyear;
                                // This arm's only alias is clm, so the exchange filter is
                                // rewritten from citrd. to clm. to match.
                                lcSqlStatement = lcSqlStatement + "   and slp_entry_dt >= To_date('" + tdStartdate.ToString("MM/dd/yyyy") + "', 'MM/dd/yyyy') " + "" + lcSptbranchconstring1 + " " + lcExchname.Replace("citrd.", "clm.") + "";
                                lcSqlStatement = lcSqlStatement + " and (cm_trd_party_code, cm_inst_type, cm_co_code,";
                                lcSqlStatement = lcSqlStatement + "   cm_brch_code, cm_holding_type ) not in";
                                lcSqlStatement = lcSqlStatement + "   (select citrd.cm_trd_party_code,";
                                lcSqlStatement = lcSqlStatement + " citrd.cm_inst_type, citrd.cm_co_code, citrd.cm_brch_code, citrd.cm_holding_type";
                                lcSqlStatement = lcSqlStatement + "  from iv_clin_pos_trf_rates citrd";
                            }
                            // Closes the NOT IN subquery only when it was opened. Without the
                            // UNION, the clm filters below extend the first select's WHERE, where
                            // clm is also in scope.
                            lcSqlStatement = lcSqlStatement + (tnPrintacctwithouttran == 0 ? " )" : "");
                            lcSqlStatement = lcSqlStatement + " and clm.firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                            lcSqlStatement = lcSqlStatement + " and clm.cm_cd_balamt <> 0 and clm.cm_active_flag = 0 ";
                            if (tnEconfirmFlag == 1)
                            {
                                lcSqlStatement = lcSqlStatement + " and (clm.cm_email = 'N' or clm.cm_email is null) ";
                            }
                            else if (tnEconfirmFlag == 2)
                            {
                                // The email = 'Y' condition goes into lcSptbranchconstring rather
                                // than lcSqlStatement. It still reaches the query because that
                                // fragment is appended at the end of this case.
                                lcSptbranchconstring = lcSptbranchconstring + " and (clm.cm_email = 'Y')";
                            }
                            if (tnOnlyactiveclients == 1)
                            {
                                lcSqlStatement = lcSqlStatement + " and clm.cm_active_flag <> 9 ";
                            }
                            // tcMainstring and tcSubstring are appended unchanged, so they must be
                            // valid continuations of the WHERE clause. lcWhere switches to the
                            // clm. prefix when the UNION arm is last, because citrd is not an
                            // alias there.
                            lcSqlStatement = lcSqlStatement + lcSptbranchconstring + tcMainstring + tcSubstring + (tnPrintacctwithouttran == 0 ? lcWhere.Replace("citrd.", "clm.") : lcWhere);
                            break;
                        }
                    // Angle 3: same shape as angle 2, with an extra address/category/POA condition
                    // on the client master.
                    case 3:
                        {
                            lcSqlStatement = lcSqlStatement + "select citrd.cm_co_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_brch_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_inst_type,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_trd_party_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_holding_type";
                            lcSqlStatement = lcSqlStatement + "  from iv_clin_pos_trf_rates citrd,";
                            lcSqlStatement = lcSqlStatement + "       IV_CLIENT_MASTER CLM";
                            lcSqlStatement = lcSqlStatement + " WHERE CLM.CM_CO_CODE = CITRD.CM_CO_CODE";
                            lcSqlStatement = lcSqlStatement + "   AND CLM.CM_BRCH_CODE = CITRD.CM_BRCH_CODE";
                            lcSqlStatement = lcSqlStatement + "   AND CLM.CM_INST_TYPE = CITRD.CM_INST_TYPE";
                            lcSqlStatement = lcSqlStatement + "   AND CLM.CM_TRD_PARTY_CODE = CITRD.CM_TRD_PARTY_CODE";
                            lcSqlStatement = lcSqlStatement + " and citrd.firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                            lcSqlStatement = lcSqlStatement + "  and citrd.fin_year = " + loVelmera.gnFinancialyear;
                            lcSqlStatement = lcSqlStatement + "   and citrd.slip_dt >= To_date('" + tdStartdate.ToString("MM/dd/yyyy") + "', 'MM/dd/yyyy') " + "and citrd.slip_dt <= To_date('" + tdEnddate.ToString("MM/dd/yyyy") + "', 'MM/dd/yyyy') " + lcSptbranchconstring1 + " " + lcExchname + "";
                            if (tnPrintacctwithouttran == 0)
                            {
                                lcSqlStatement = lcSqlStatement + " union";
                                lcSqlStatement = lcSqlStatement + " select distinct";
                                lcSqlStatement = lcSqlStatement + "  		   cm_co_code, cm_brch_code,cm_inst_type,";
                                lcSqlStatement = lcSqlStatement + "  		   cm_trd_party_code, cm_holding_type";
                                lcSqlStatement = lcSqlStatement + "  from iv_client_master clm";
                                lcSqlStatement = lcSqlStatement + " where firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                                lcSqlStatement = lcSqlStatement + "  and fin_year = " + loVelmera.gnFinancialyear;
                                lcSqlStatement = lcSqlStatement + "   and slp_entry_dt >= To_date('" + tdStartdate.ToString("MM/dd/yyyy") + "', 'MM/dd/yyyy') " + "" + lcSptbranchconstring1 + " " + lcExchname.Replace("citrd.", "clm.") + "";
                                lcSqlStatement = lcSqlStatement + " and (cm_trd_party_code, cm_inst_type, cm_co_code,";
                                lcSqlStatement = lcSqlStatement + "   cm_brch_code, cm_holding_type ) not in";
                                lcSqlStatement = lcSqlStatement + "   (select citrd.cm_trd_party_code,";
                                lcSqlStatement = lcSqlStatement + " citrd.cm_inst_type, citrd.cm_co_code, citrd.cm_brch_code, citrd.cm_holding_type";
                                lcSqlStatement = lcSqlStatement + "  from iv_clin_pos_trf_rates citrd";
                            }
                            lcSqlStatement = lcSqlStatement + (tnPrintacctwithouttran == 0 ? " )" : "");
                            lcSqlStatement = lcSqlStatement + " and clm.firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                            lcSqlStatement = lcSqlStatement + " and clm.cm_cd_balamt <> 0 and clm.cm_active_flag = 0  ";
                            // The OR group is parenthesised so that it is ANDed as a whole with
                            // the balance and active-flag conditions.
                            lcSqlStatement = lcSqlStatement + " and (clm.cm_addr_type = 'T' OR  clm.cm_addr_type is null OR ";
                            lcSqlStatement = lcSqlStatement + "  clm.cm_cat_cd = 'O' OR ";
                            lcSqlStatement = lcSqlStatement + "  clm.NSDL_POA_FLAG = 'Y' OR  ";
                            lcSqlStatement = lcSqlStatement + "  clm.CDSL_POA_FLAG = 'Y') ";

                            if (tnEconfirmFlag == 1)
                            {
                                lcSqlStatement = lcSqlStatement + " and (clm.cm_email = 'N' or clm.cm_email is null) ";
                            }
                            else if (tnEconfirmFlag == 2)
                            {
                                // Like angle 2, the 'Y' email condition travels in
                                // lcSptbranchconstring and is added in the final append.
                                lcSptbranchconstring = lcSptbranchconstring + " and (clm.cm_email = 'Y')";
                            }
                            if (tnOnlyactiveclients == 1)
                            {
                                lcSqlStatement = lcSqlStatement + " and clm.cm_active_flag <> 9 ";
                            }

                            lcSqlStatement = lcSqlStatement + lcSptbranchconstring + tcMainstring + tcSubstring + (tnPrintacctwithouttran == 0 ? lcWhere.Replace("citrd.", "clm.") : lcWhere);
                            break;
                        }
                    // Angle 4: three arms. The first gives transaction rows whose party code is
                    // absent from the firm's client master (filtered by tcMainstring); the other
                    // two follow the angle 2 and 3 pattern with a different address condition.
                    case 4:
                        {
                            lcSqlStatement = lcSqlStatement + " SELECT citrd.CM_CO_CODE,";
                            lcSqlStatement = lcSqlStatement + " 		   citrd.CM_BRCH_CODE,";
                            lcSqlStatement = lcSqlStatement + " 		   citrd.CM_INST_TYPE,";
                            lcSqlStatement = lcSqlStatement + " 		   citrd.CM_TRD_PARTY_CODE,";
                            lcSqlStatement = lcSqlStatement + " 		   citrd.CM_HOLDING_TYPE";
                            lcSqlStatement = lcSqlStatement + "  FROM IV_CLIN_POS_TRF_RATES citrd,";
                            lcSqlStatement = lcSqlStatement + "       IV_CLIENT_MASTER CLM";
                            lcSqlStatement = lcSqlStatement + " WHERE CLM.CM_CO_CODE = CITRD.CM_CO_CODE";
                            lcSqlStatement = lcSqlStatement + "   AND CLM.CM_BRCH_CODE = CITRD.CM_BRCH_CODE";
                            lcSqlStatement = lcSqlStatement + "   AND CLM.CM_INST_TYPE = CITRD.CM_INST_TYPE";
                            lcSqlStatement = lcSqlStatement + "   AND CLM.CM_TRD_PARTY_CODE = CITRD.CM_TRD_PARTY_CODE";
                            lcSqlStatement = lcSqlStatement + " and citrd.firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                            // tcMainstring is stripped of its citrd. prefix so it can run inside a
                            // subquery on iv_client_master, which has no citrd alias.
                            lcSqlStatement = lcSqlStatement + " and citrd.cm_trd_party_code not in (select CM_TRD_PARTY_CODE from iv_client_master where firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'" + tcMainstring.Replace("citrd.CM_TRD_PARTY_CODE", "CM_TRD_PARTY_CODE") + ")";
                            // The next arm repeats the transaction-range select used in angles 2
                            // and 3.
                            lcSqlStatement = lcSqlStatement + " union";
                            lcSqlStatement = lcSqlStatement + " select citrd.cm_co_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_brch_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_inst_type,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_trd_party_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_holding_type";
                            lcSqlStatement = lcSqlStatement + "  from iv_clin_pos_trf_rates citrd,";
                            lcSqlStatement = lcSqlStatement + "       iv_client_master clm";
                            lcSqlStatement = lcSqlStatement + " where clm.cm_co_code = citrd.cm_co_code";
                            lcSqlStatement = lcSqlStatement + "   and clm.cm_brch_code = citrd.cm_brch_code";
                            lcSqlStatement = lcSqlStatement + "   and clm.cm_inst_type = citrd.cm_inst_type";
                            lcSqlStatement = lcSqlStatement + "   and clm.cm_trd_party_code = citrd.cm_trd_party_code";
                            lcSqlStatement = lcSqlStatement + " and citrd.firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                            lcSqlStatement = lcSqlStatement + "  and citrd.fin_year = " + loVelmera.gnFinancialyear;
                            lcSqlStatement = lcSqlStatement + "   and citrd.slip_dt >= To_date('" + tdStartdate.ToString("MM/dd/yyyy") + "', 'MM/dd/yyyy') " + "and citrd.slip_dt <= To_date('" + tdEnddate.ToString("MM/dd/yyyy") + "', 'MM/dd/yyyy') " + lcSptbranchconstring1 + " " + lcExchname + "";
                            if (tnPrintacctwithouttran == 0)
                            {
                                lcSqlStatement = lcSqlStatement + " union";
                                lcSqlStatement = lcSqlStatement + " select distinct";
                                lcSqlStatement = lcSqlStatement + "  		   cm_co_code, cm_brch_code,cm_inst_type,";
                                lcSqlStatement = lcSqlStatement + "  		   cm_trd_party_code, cm_holding_type";
                                lcSqlStatement = lcSqlStatement + "  from iv_client_master clm";
                                lcSqlStatement = lcSqlStatement + " where firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                                lcSqlStatement = lcSqlStatement + "  and fin_year = " + loVelmera.gnFinancialyear;
                                lcSqlStatement = lcSqlStatement + "   and slp_entry_dt >= To_date('" + tdStartdate.ToString("MM/dd/yyyy") + "', 'MM/dd/yyyy') " + "" + lcSptbranchconstring1 + " " + lcExchname.Replace("citrd.", "clm.") + "";
                                lcSqlStatement = lcSqlStatement + " and (cm_trd_party_code, cm_inst_type, cm_co_code,";
                                lcSqlStatement = lcSqlStatement + "   cm_brch_code, cm_holding_type ) not in";
                                lcSqlStatement = lcSqlStatement + "   (select citrd.cm_trd_party_code,";
                                lcSqlStatement = lcSqlStatement + " citrd.cm_inst_type, citrd.cm_co_code, citrd.cm_brch_code, citrd.cm_holding_type";
                                lcSqlStatement = lcSqlStatement + "  from iv_clin_pos_trf_rates citrd";
                            }
                            lcSqlStatement = lcSqlStatement + (tnPrintacctwithouttran == 0 ? " )" : "");
                            lcSqlStatement = lcSqlStatement + " and clm.firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                            lcSqlStatement = lcSqlStatement + " and clm.cm_cd_balamt <> 0 and clm.cm_active_flag = 0  ";
                            // Unlike angle 3, a null cm_addr_type is not accepted here, and
                            // category 'O' qualifies only with a null cm_hold_temp.
                            lcSqlStatement = lcSqlStatement + " and (clm.cm_addr_type = 'T' OR  clm.cm_addr_type = '0' OR ";
                            lcSqlStatement = lcSqlStatement + " (clm.cm_cat_cd = 'O' and clm.cm_hold_temp is null))";

                            if (tnEconfirmFlag == 1)
                            {
                                lcSqlStatement = lcSqlStatement + " and (clm.cm_email = 'N' or clm.cm_email is null) ";
                            }
                            else if (tnEconfirmFlag == 2)
                            {
                                lcSptbranchconstring = lcSptbranchconstring + " and (clm.cm_email = 'Y')";
                            }
                            if (tnOnlyactiveclients == 1)
                            {
                                lcSqlStatement = lcSqlStatement + " and clm.cm_active_flag <> 9 ";
                            }
                            // tcMainstring first loses any citrd. prefix on CM_TRD_PARTY_CODE,
                            // then every CM_TRD_PARTY_CODE gets the alias of the last arm.
                            // Example: with tnPrintacctwithouttran == 0, "citrd.CM_TRD_PARTY_CODE"
                            // ends up as "clm.CM_TRD_PARTY_CODE".
                            lcSqlStatement = lcSqlStatement + lcSptbranchconstring + tcMainstring.Replace("citrd.CM_TRD_PARTY_CODE", "CM_TRD_PARTY_CODE").Replace("CM_TRD_PARTY_CODE", tnPrintacctwithouttran == 0 ? "clm.CM_TRD_PARTY_CODE" : "citrd.CM_TRD_PARTY_CODE") + tcSubstring + (tnPrintacctwithouttran == 0 ? lcWhere.Replace("citrd.", "clm.") : lcWhere);
                            break;
                        }
                    // Angle 5: a single join of transactions and client master with no firm filter
                    // on citrd, no fin_year, date range or exchange filter, and no email or
                    // active-client options.
                    case 5:
                        {
                            lcSqlStatement = lcSqlStatement + "select citrd.cm_co_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_brch_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_inst_type,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_trd_party_code,";
                            lcSqlStatement = lcSqlStatement + "		   citrd.cm_holding_type";
                            lcSqlStatement = lcSqlStatement + "  from iv_clin_pos_trf_rates citrd,";
                            lcSqlStatement = lcSqlStatement + "       iv_client_master clm";
                            lcSqlStatement = lcSqlStatement + " where clm.cm_co_code = citrd.cm_co_code";
                            lcSqlStatement = lcSqlStatement + "   and clm.cm_brch_code = citrd.cm_brch_code";
                            lcSqlStatement = lcSqlStatement + "   and clm.cm_inst_type = citrd.cm_inst_type";
                            lcSqlStatement = lcSqlStatement + "   and clm.cm_trd_party_code = citrd.cm_trd_party_code";
                            lcSqlStatement = lcSqlStatement + " and clm.firm_no = '" + escapeSqlliteral(loVelmera.gcFirmnumber) + "'";
                            lcSqlStatement = lcSqlStatement + "   and clm.cm_cd_balamt <> 0 and clm.cm_active_flag = 0 ";
                            lcSqlStatement = lcSqlStatement + " and (clm.cm_addr_type = 'T' OR  clm.cm_addr_type = '0' OR ";
                            lcSqlStatement = lcSqlStatement + " (clm.cm_cat_cd = 'O' and clm.cm_hold_temp is null))";
                            // With no UNION, citrd is in scope, so lcWhere keeps its citrd.
                            // prefix.
                            lcSqlStatement = lcSqlStatement + lcSptbranchconstring + tcMainstring + tcSubstring + lcWhere;
                            break;
                        }
                }
                // The adapter is stored on loVelmera, so it stays reachable after this call
                // returns.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlStatement, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDataTable);
                // On success gcErrormessage carries the row count, not an error text.
                loVelmera.gcErrormessage = "Number of rows retrieved = " + (Convert.ToString(loDataTable.Rows.Count));
                // The connection is closed after the fill, so the caller must reopen it before the
                // next query.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return loDataTable;
            }
            catch (Exception ex)
            {
                // Reads the first number after the first "line" in the stack trace, which is the
                // line of the innermost frame when line info is present; it stays 0 when there is
                // none. A match at index 0 is skipped by the Index > 0 test.
                int ilLinenumber = 0;
                if (Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        Match loLinematch = Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0)), @"\d+");
                        if (loLinematch.Success)
                        {
                            ilLinenumber = Convert.ToInt32(loLinematch.Value);
                        }
                    }
                }
                // Builds the user-facing error text from the exception message, this method's name
                // and the line found above.
                loVelmera.gcErrormessage = System.Environment.NewLine + "Error ocurred while Executing the Function" + Environment.NewLine + ex.Message + Environment.NewLine + " at the Function " + MethodBase.GetCurrentMethod().Name + "At the Line" + ilLinenumber;
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The SQL text is logged as built so far, which may be empty or partial if the
                // failure came before or during building.
                loVelmera.WriteToErrorLog("error at the Class " + MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlStatement);
            }
            // Reached only after the catch block, so every failure returns null.
            return null;
        }

        /// <summary>
        /// Makes a value safe to place inside single quotes by doubling each quote. Example: O'Neil
        /// becomes O''Neil. Null is returned as null; C# concatenation then writes it as nothing,
        /// giving ''.
        /// </summary>
        private static string escapeSqlliteral(string tcValue)
        {
            if (tcValue == null)
            {
                return null;
            }
            return tcValue.Replace("'", "''");
        }
    }
}
