/*
 * Runs an Oracle query that selects demat transaction rows of category M for one firm and a date
 * range, then turns each row into an upload record with a computed PDF path and a Yes/No flag for
 * whether that file is on disk. The method reads the connection, firm, user and branch-filter
 * state from the passed object and narrows the query with branch and broker-code fragments built
 * from that object's arrays. Caller-supplied SQL fragments are appended as they are. A second
 * query that returns no rows supplies the typed result schema, which the row loop then fills.
 * Status and errors go back through the object's message field, and the shared connection is
 * closed on every path past the first check.
 */
using System;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;//For Oracle
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;

namespace dematconfirmation
{
    public partial class dematconf
    {

        /// <summary>
        /// Returns the filled upload table, or null when the connection is not open, when a 64-bit
        /// OS runs this as a 32-bit process, or when any step throws. In each of those cases
        /// gcErrormessage says why, and on success it holds the row count.
        /// </summary>
        public DataTable Dematconfdigitalfilter(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring,
    string tcBackend, Velmera.branomex loVelmera, string tcFilepath, string tcDigitalprovider, DateTime tdStartdate, DateTime tdEnddate, int tnEconfirmFlag)
        {
            string CmdStr = string.Empty;
            DataTable Newtable;
            string strBranchcode;
            string strResult;
            int n;
            DataTable tblResult;
            string strFilepath;

            try
            {
                // The connection must already be open; this is the only exit that leaves it as it
                // was, since every later exit closes it.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection should open to get result.";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused before any query runs, and the
                // connection is closed first.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loVelmera.gcErrormessage = "Your TUP is Window requires 64-Bit, Please contact Application Administrator.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }

                        return null;
                    }
                }

                Newtable = new DataTable();

                strBranchcode = "";
                strResult = "";
                n = 0;



                strBranchcode = "";
                // Branch narrowing applies only when the branch id starts with "W" and is not
                // exactly "WWW"; any other id adds no branch or broker-code condition.
                if (loVelmera.gcBranchid.Substring(0, 1) == "W")
                {
                    if (loVelmera.gcBranchid != "WWW")
                    {
                        // When gnSubho is 1, the branch list comes from gaSubbranchho or from a
                        // view lookup; otherwise only the single gcBranchcode is used.
                        if (loVelmera.gnSubho == 1)
                        {
                            n = 0;
                            // Up to 75 sub-branch entries, or any count for an individual login,
                            // become a literal IN list; longer lists are replaced by a subquery on
                            // the firm/user view.
                            if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
                            {
                                strBranchcode = "and x.fobrnc_trnf_issf_br IN (";
                                // Adds each entry in turn and stops at the first blank entry after
                                // it. For example, {"B01","B02"," "} becomes "and
                                // x.fobrnc_trnf_issf_br IN ('B01','B02')": after B02 the next
                                // entry is blank, so the trailing comma is trimmed, ")" is added
                                // and the loop breaks.
                                for (n = 0; n <= loVelmera.gaSubbranchho.Length - 1; n++)
                                {
                                    strBranchcode = strBranchcode + "\'" + EscapeSqlLiteral(loVelmera.gaSubbranchho[n]) + "',";
                                    // When the current entry is the last element, the list is
                                    // closed here, so an array with no blank entry still ends with
                                    // ")".
                                    if (n + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchho[n + 1].Trim() != string.Empty)
                                        {
                                            strBranchcode += "";
                                        }
                                        else
                                        {
                                            strBranchcode = strBranchcode.TrimEnd(',') + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        strBranchcode = strBranchcode.TrimEnd(',') + ")";
                                    }
                                }
                            }
                            else
                            {
                                // Matches branch and firm pairs against the rows that
                                // cp_firmuser_vw lists for this firm and user id, rather than
                                // spelling out each branch.
                                strBranchcode = "and (x.fobrnc_trnf_issf_br,x.fodarf_firm_name) in (select br_sbrk,firm_code from cp_firmuser_vw where firm_code='" + EscapeSqlLiteral(loVelmera.gcFirmnumber) +
                                    "' and col2='" + EscapeSqlLiteral(loVelmera.gcUserid) + "')";
                                strBranchcode += "";
                            }

                            

                            // Builds an OR group over gaSubbranchcode whenever any broker-code
                            // filter flag is set, but it is only reached in the sub-HO case.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 ||
                                loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1)
                            {
                                n = 0;
                                strResult += "and (";
                                // For every entry, only the first flag set in the order family,
                                // sub-family, dealer, current dealer, team leader, introducer
                                // picks the column. If none of those is set, the relationship
                                // column is used, so gnRelationshipfilter needs no branch of its
                                // own.
                                for (n = 0; n <= loVelmera.gaSubbranchcode.Length - 1; n++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        strResult = strResult + "d.main_brok_brok_code" + "='" + EscapeSqlLiteral(loVelmera.gaSubbranchcode[n]) + "'" + " or ";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        strResult = strResult + "d.sub_brok_brok_code" + "='" + EscapeSqlLiteral(loVelmera.gaSubbranchcode[n]) + "'" + " or ";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        strResult = strResult + "d.dealer_brok_brok_code" + "='" + EscapeSqlLiteral(loVelmera.gaSubbranchcode[n]) + "'" + " or ";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        strResult = strResult + "d.cur_dealer_brok_code" + "='" + EscapeSqlLiteral(loVelmera.gaSubbranchcode[n]) + "'" + " or ";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        strResult = strResult + "d.team_leader_brok_code" + "='" + EscapeSqlLiteral(loVelmera.gaSubbranchcode[n]) + "'" + " or ";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        strResult = strResult + "substr(d.is_introducer_flag,1,10)" + "='" + EscapeSqlLiteral(loVelmera.gaSubbranchcode[n]) + "'" + " or ";
                                    }
                                    else
                                    {
                                        strResult = strResult + "d.relation_details_2" + "='" + EscapeSqlLiteral(loVelmera.gaSubbranchcode[n]) + "'" + " or ";
                                    }


                                    // Each entry leaves a trailing " or ", and closing the group
                                    // removes those 4 characters. For example, with the dealer
                                    // flag set, {"A1","B2",""} gives "and
                                    // (d.dealer_brok_brok_code='A1' or
                                    // d.dealer_brok_brok_code='B2')", closed when the blank third
                                    // entry is seen.
                                    if (n + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[n + 1].Trim() != string.Empty)
                                        {
                                            strResult += "";
                                        }
                                        else
                                        {
                                            strResult = strResult.Substring(0, strResult.Length - 4) + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        strResult = strResult.Substring(0, strResult.Length - 4) + ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without sub-HO rights the rows are limited to the user's own branch
                            // code.
                            strBranchcode = "and x.fobrnc_trnf_issf_br IN (" + "\'" + EscapeSqlLiteral(loVelmera.gcBranchcode) + "\'" + ")";
                        }
                    }
                }

                CmdStr = string.Empty;
                // The renamepath column joins the category/type, branch, account, UPF, LF, batch
                // and sequence numbers with '@' separators and ends in ".pdf". The later loop uses
                // it as both KEYWORD1 and part of the file path.
                CmdStr += "select tran_cat_type||'"+ @"\" + @"\" +@"\@@'||x.fotrdb_trans_catg||x.fotrdb_trans_type||'@'||x.fobrnc_trnf_issf_br||'@'||x.fotrdb_foacnt_no||'@"+"@'||x.fotrdb_upf_no||'@'||x.fotrdb_lf_no||'@'||x.fotrdb_batch_no||'@'||x.fotrdb_regd_seqno||'.pdf' as renamepath,tran_cat_type as foefinbt_nsdl_cdsl_id";
                CmdStr += ",x.fotrdb_trans_catg as fotrdb_trans_catg";
                CmdStr += ",x.fotrdb_trans_type as KEYWORD3";
                CmdStr += ",x.fobrnc_trnf_issf_br as fobrnc_trnf_issf_br";
                CmdStr += ",x.fotrdb_foacnt_no as fotrdb_foacnt_no";
                CmdStr += ",x.fotrdb_upf_no as fotrdb_upf_no";
                CmdStr += ",x.fotrdb_lf_no as fotrdb_lf_no";
                CmdStr += ",x.fotrdb_batch_no as fotrdb_batch_no";
                CmdStr += ",x.fotrdb_regd_seqno as fotrdb_regd_seqno";
                CmdStr += ",x.fodarf_cln_ac2 as KEYWORD2";
                CmdStr += ",c.foefinbt_nsdl_cdsl_id as checkingcdsl";
                CmdStr += ",b.fobrnc_brok_name as fobrnc_brok_name";

                CmdStr += ",d.dealer_brok_brok_code as dealerbrokcode";
                CmdStr += ",d.cur_dealer_brok_code as curdealerbrokecode";
                CmdStr += ",d.sub_brok_brok_code as subbrokcode";
                CmdStr += ",d.main_brok_brok_code as mainbrokcode";
                CmdStr += ",d.team_leader_brok_code as teamleadhbrokcode";
                CmdStr += ",d.relation_details_1 as relationshipcode";
                CmdStr += ",d.relation_details_2 as relationshipcode1";
                CmdStr += ",d.is_introducer_flag as introducercode";

                CmdStr += ",g.foename_bb_name as foename_bb_name";
                CmdStr += ",x.fotrdb_bill_no as KEYWORD9";
                CmdStr += ",h.foebnk_bnk_nm as foebnk_bnk_nm";

                CmdStr += ",x.fodarf_ac_schm_code as scripcode";

                CmdStr += ",l.foscherulesoft_err_desc as foschemetype1";
                CmdStr += ",m.foscherulesop_short_name as foscrop_short_name";
                CmdStr += ",k.foscheme_scheme_name as scheme_name";
                CmdStr += ",n.foschemetype_penaltyschemename as penaltyschemename";

                // The tables are joined in the WHERE clause, and the Oracle (+) marker makes the
                // pledge, account master, scheme, rule, rule type and bank joins outer joins, so
                // missing rows there do not drop a transaction.
                CmdStr += " FROM cloperation_vw x";
                CmdStr += ",foeffinancialyear e";
                CmdStr += ",fobranch b";
                CmdStr += ",FO_CP_REPORT_BRO_CODE_VW d";
                CmdStr += ",cloppledge_vw t";
                CmdStr += ",foefinbt_cdsl_id_table c";
                CmdStr += ",fotrdbocharge_dt j";
                CmdStr += ",fttabt f";
                CmdStr += ",fattmf_account_master g";
                CmdStr += ",fostrategymaster k";
                CmdStr += ",foscherulesd_dt l";
                CmdStr += ",fottprulesop_details m";
                CmdStr += ",foscherulestype_details n";
                CmdStr += ",fobank h";
                CmdStr += " where e.foefinbt_fin_yr=x.fodarf_fin_year";
                CmdStr = CmdStr + " and d.fodarf_firm_name='" + EscapeSqlLiteral(loVelmera.gcFirmnumber) + "'";
                // The dates are sent as dd-MMM-yyyy text literals, and both bounds are inclusive.
                CmdStr = CmdStr + " and x.fotrdb_date >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
                CmdStr = CmdStr + " and x.fotrdb_date <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "'";
                CmdStr += " and e.foefinbt_fin_yr=t.fodarf_fin_year";
                CmdStr += " and e.foefinbt_fin_yr=d.fotrdb_fin_yr";
                CmdStr += " and e.foefinbt_fin_yr=f.fotabt_fin_yr";

                CmdStr += " and b.fobrnc_firm_name=x.fobrnc_trnf_issf_br";
                CmdStr += " and d.fodarf_firm_name=x.fodarf_firm_name";

                // The CDSL id table must match on the trimmed account id, the branch, and the
                // first 8 characters of the client account, so a transaction with no such entry is
                // excluded.
                CmdStr += " and x.fodarf_cln_ac=trim(c.FOEFINBT_CAM_ID_NO)";
                CmdStr += " and c.FOEFINBT_NSDL_CDSL_ID=x.fobrnc_trnf_issf_br";
                CmdStr += " and substr(c.FOEFINBT_CAM_ID_NO,1,8) = substr(d.fodarf_cln_ac,1,8)";

                CmdStr += " and x.fodarf_cln_ac=t.fodarf_wrac_bnfccy_no(+)";
                CmdStr += " and x.fodarf_fin_year=t.fodarf_fin_year(+)";
                CmdStr += " and x.fodarf_firm_name=t.fodarf_firm_no(+)";
                CmdStr += " and x.fodarf_isin=t.fodarf_isin(+)";

                // Drops the listed transaction flags outright, and drops the three
                // flag/service-type pairs even where the flag alone is allowed.
                CmdStr += " and x.fodarf_trans_flag not in ('0000','9998','9999')";
                CmdStr += " and (x.fodarf_trans_flag,x.fotrdb_service_type) not in (('0000','D'),('0050','I'),('0051','B'))";

                // Flags 0010 and 0011 are kept only when a microdoc serial number exists; all
                // other flags pass this test.
                CmdStr += " and ((x.fodarf_trans_flag in ('0010','0011') and x.fotrdb_microdoc_serial_no is not null) or (x.fodarf_trans_flag not in ('0010','0011')))";

                CmdStr += " and j.fotrdbo_trans_no=x.fotrdb_trans_no";
                CmdStr += " and j.fotrdbo_firm_name=x.fodarf_firm_name";
                CmdStr += " and j.fotrdbo_fin_year=x.fodarf_fin_year";
                // Keeps only charge rows whose bill indicator is '00'.
                CmdStr += " and j.fotrdbo_bill_indicator='00'";

                CmdStr += " and x.foacnt_firm_name=f.fotabt_firm_code";
                CmdStr += " and x.fodarf_cln_ac1=f.fotabt_tab_acno";
                CmdStr += " and x.fodarf_cln_ac1_type=f.fotabt_tab_actype";

                CmdStr += " and x.fodarf_cln_ac2=g.attmfacm_cln_ac2(+)";
                CmdStr += " and x.fodarf_cln_ac1=g.attmfacm_cln_ac1(+)";
                CmdStr += " and x.fodarf_cln_ac1_edit=g.attmfacm_cln_ac_edit(+)";
                CmdStr += " and x.fodarf_cln_ac1_type=g.attmfacm_cln_ac1_type(+)";
                CmdStr += " and x.fodarf_firm_name=g.attmfacm_firm_name(+)";
                // Picks the account-master record whose entry/closing window contains the
                // transaction date, and an open window (null closing date) counts up to sysdate.
                CmdStr += " and x.fotrdb_date between g.attmfacm_firmname_entry_date(+) and nvl(g.attmfacm_firmname_crsv_date(+),sysdate)";

                CmdStr += " and x.fodarf_firm_name=k.foscherule_firm_code(+)";
                CmdStr += " and x.fodarf_scheme=k.foscherule_scheme_code(+)";

                // The scheme effective window is applied to the transaction date, and a null end
                // date is treated as the transaction date itself, so open-ended schemes match.
                CmdStr += " and x.fotrdb_date>=fttab_schm_efct_from(+)";
                CmdStr += " and x.fotrdb_date<=coalesce(fttab_schm_efct_to(+), x.fotrdb_date)";
                CmdStr += " and x.fodarf_firm_name=l.foscherulesd_firm_no(+)";
                CmdStr += " and k.foscherule_firm_code=l.foscherulesd_firm_no(+)";
                CmdStr += " and k.foscherule_scheme_code=l.foscherulesd_scheme_code(+)";
                CmdStr += " and k.foscherule_effctve_from_dt=l.foscherulesd_effctve_from_dt(+)";
                CmdStr += " and x.fotrdb_bill_no=l.foscherulesd_bill_no(+)";
                CmdStr += " and l.foscherulesd_type_of_fees=n.foschemetype_id_no(+)";

                CmdStr += " and l.foscherulesd_ruleorper_code=m.foscherulesop_id_no(+)";

                CmdStr += " and f.fotabt_cc_cd=h.foebnk_bnk_code(+)";

                CmdStr += " and x.fodarf_firm_name='"+ EscapeSqlLiteral(loVelmera.gcFirmnumber) +"'";
                CmdStr += " and x.fotrdb_trans_catg = 'M' ";
                // The caller fragments are appended before the branch and broker filters, so each
                // must begin with " and" or be empty for the statement to stay valid.
                CmdStr = CmdStr + tcMainstring + tcSubstring + strBranchcode + strResult;

                // Flag 1 sorts by client account, flag 2 also by transaction location, and any
                // other value leaves the row order to the database.
                if (tnEconfirmFlag == 1)
                {
                    CmdStr += " order by x.fodarf_cln_ac2 ";
                } else if (tnEconfirmFlag == 2)
                {
                    CmdStr += " order by x.fodarf_cln_ac2,x.fotrdb_trans_locn ";
                }

                CmdStr += " ";
                CmdStr += "";
                // The adapter is stored on the shared object and replaced by the next query.
                loVelmera.moDataadapter = new OracleDataAdapter(CmdStr, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(Newtable);

                tblResult = new DataTable();

                // The schema query returns no rows because of "where 1=2". Filling from it still
                // creates the columns with Oracle types: TITLE is a date because it comes from
                // sysdate, and NUMBEROFATTACHMENTS and KEYWORD4 are numeric.
                CmdStr = "select '' as FIRM_NO";
                CmdStr += ",'' as FINYEAR";
                CmdStr += ",'' as KEYWORD1";
                CmdStr += ",'' as CLNT_ACNT";
                CmdStr += ",'' as DOCUMENTTYPE";
                CmdStr += ",sysdate as TITLE";
                CmdStr += ",'' as SUBJECT";
                CmdStr += ",'' as STATUS";
                CmdStr += ",0 as NUMBEROFATTACHMENTS";
                CmdStr += ",'' as FILETOUPLOAD";
                CmdStr += ",'' as ADDITIONALINFO";
                CmdStr += ",'' as ADDITIONALINFO1";
                CmdStr += ",'' as KEYWORD2";
                CmdStr += ",'' as KEYWORD11";
                CmdStr += ",'' as KEYWORD3";
                CmdStr += ",0 as KEYWORD4";
                CmdStr += ",'' as KEYWORD7";
                CmdStr += ",'' as KEYWORD8";
                CmdStr += ",'' as KEYWORD9";
                CmdStr += ",'' as Isexists";
                CmdStr += " from dual";
                CmdStr += " where 1=2";
                
                loVelmera.moDataadapter = new OracleDataAdapter(CmdStr, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(tblResult);

                n = 0;
                // Builds one output row per selected row, in query order, and n also feeds the
                // sequence number in provider 500 paths.
                while (n <= Newtable.Rows.Count - 1)
                {
                    strFilepath = string.Empty;

                    // The provider code picks the file naming scheme. Codes 115 and 500 have their
                    // own layouts, and any other code, including an empty one, uses the default.
                    switch (tcDigitalprovider.Trim())
                    {
                        case "115":
                            strFilepath = tcFilepath + @"\@@" + Convert.ToString(Newtable.Rows[n]["renamepath"]).Trim() + "." + tdEnddate.ToString("yyyy-MM-dd") + ".pdf";
                            break;
                        case "500":
                            // Provider 500 appends renamepath directly to tcFilepath, then "/", a
                            // 1-based row number and the end date as yyyy-MM-dd. For example, the
                            // first row (n = 0) gets the sequence ".../1.<date>.pdf".
                            strFilepath = tcFilepath + Convert.ToString(Newtable.Rows[n]["renamepath"]).Trim() + "/" + Convert.ToString(n + 1).Trim() + "." + tdEnddate.ToString("yyyy-MM-dd") + ".pdf";
                            break;
                        default:
                            // The default layout puts the fixed prefix and the end date before
                            // renamepath, so files are grouped by run date.
                            strFilepath = tcFilepath + @"\ECM_ECM_COMMSEPRESULT" + tdEnddate.ToString("yyyy-MM-dd") + Convert.ToString(Newtable.Rows[n]["renamepath"]).Trim() + ".pdf";
                            break;
                    }

                    DataRow dr = tblResult.NewRow();
                    dr["FIRM_NO"] = loVelmera.gcFirmnumber;
                    dr["FINYEAR"] = loVelmera.gcFinancialyear;
                    // KEYWORD1 keeps the untrimmed renamepath, while the path above uses the
                    // trimmed value.
                    dr["KEYWORD1"] = Newtable.Rows[n]["renamepath"];
                    dr["CLNT_ACNT"] = Newtable.Rows[n]["foefinbt_nsdl_cdsl_id"];
                    dr["DOCUMENTTYPE"] = "TXN011";

                    dr["TITLE"] = tdEnddate;
                    dr["SUBJECT"] = "";
                    dr["STATUS"] = "";
                    dr["NUMBEROFATTACHMENTS"] = 0;

                    dr["FILETOUPLOAD"] = strFilepath;
                    dr["ADDITIONALINFO"] = "";
                    dr["ADDITIONALINFO1"] = "";
                    dr["KEYWORD2"] = Newtable.Rows[n]["KEYWORD2"];

                    dr["KEYWORD11"] = Newtable.Rows[n]["fotrdb_trans_catg"];
                    dr["KEYWORD3"] = Newtable.Rows[n]["KEYWORD3"];
                    dr["KEYWORD4"] = 0;
                    dr["KEYWORD7"] = Newtable.Rows[n]["fotrdb_upf_no"];
                    dr["KEYWORD8"] = Newtable.Rows[n]["fotrdb_lf_no"];
                    dr["KEYWORD9"] = Newtable.Rows[n]["KEYWORD9"];

                    // The existence check runs against the local or network file system for each
                    // row, so with large results this loop costs one file lookup per row.
                    if (File.Exists(strFilepath))
                    {
                        dr["Isexists"] = "Yes";
                    }
                    else
                    {
                        dr["Isexists"] = "No";
                    }

                    tblResult.Rows.Add(dr);

                    n += 1;
                }


                // The connection is closed after a successful run, so callers must reopen it
                // before the next call.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                loVelmera.gcErrormessage = "Total Records Selected:" + tblResult.Rows.Count.ToString();

                // Returns a copy of the table taken through its default view; no sort or filter is
                // set on that view here.
                return tblResult.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                // Gets the number after ":line " in the stack trace for the message, and it stays
                // 0 when the trace has none.
                n = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line "))
                {
                    if (Regex.Match(ex.StackTrace, @":line ").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out n);
                    }
                }

                loVelmera.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Method: " + MethodBase.GetCurrentMethod().Name + "Line: " + n;

                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // Logs whichever command text was built last, which is the main query or the
                // schema query depending on where the failure happened.
                loVelmera.WriteToErrorLog("Error in method:- " + MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, CmdStr);
                Newtable = null;
            }

            // On the success path this is not reached; after an exception, Newtable has been set
            // to null, so the caller gets null.
            return Newtable;
        }

        /// <summary>
        /// Doubles each single quote so that a value can sit inside a quoted SQL literal; for
        /// example, O'Neil becomes O''Neil. A null input returns null, which string concatenation
        /// then treats as empty text.
        /// </summary>
        private static string EscapeSqlLiteral(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

    }
}
