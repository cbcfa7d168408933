/*
 * Builds one Oracle query that returns unsent e-confirmation advice rows joined to client,
 * address, notice and transaction data, and returns them as a DataTable. The method first checks
 * that the shared connection on the passed object is open and that the process is 64-bit. It then
 * builds SUB_BROKER restriction fragments from branch settings on that object, adds date, client,
 * exchange and caller filters, and splices everything into a two-part UNION ALL statement. Success
 * and failure are both reported through gcErrormessage, and the connection is closed, if open, on
 * every return path past the first check, so callers must reopen it before each call.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Diagnostics;
using System.Web;
using Velmera;
using System.Text.RegularExpressions;


namespace dematconfirmation
{
    public partial class dematconf
    {
        /// <summary>
        /// Returns the filled table on success and null on any failure. tcMainstring and
        /// tcSubstring are pasted into the WHERE clause as given. tnAngleselection 2 adds extra
        /// columns, tnEconfirmFlag 1 or 2 filters on confirmation flag only in that mode, and
        /// tnIncludebeneficiary 0 restricts the first part to a fixed list of transaction types. A
        /// null tcExchangecode with tnEntireexchange 0, or an empty gcBranchid, throws inside the
        /// try block and ends in the catch path.
        /// </summary>
        public DataTable demattransaction(Velmera.branomex loVelmera, string tcDatacriteria, DateTime tdStartdate, DateTime tdEnddate, int tnIncludebeneficiary, string tcClientfilter, int tnAngleselection, int tnEntireexchange, string tcExchangecode, string tcStartclientnamefilter, string tcEndclientnamefilter, string tcMainstring, string tcSubstring, int tnEconfirmFlag)
        {
            // Declared and set before the try block so the catch block can pass whatever SQL was
            // built so far, possibly none, to the error log.
            string sqlstr = string.Empty;
            string lcSubbranchstr, lcFamilystr;
            int jj;
            DataTable loDetails;
            string lcRange, lcClientfilter, lcExchangecode;
            int lnmainstrindex, lnsubstrirndex, lnrowcount;
            // Never assigned, so it is the null returned from every failure path; callers detect
            // failure by the null and read gcErrormessage for the reason.
            DataTable loDemattran = null;

            try
            {
                // The method does not open the connection itself; the caller must open it first.
                // Nothing is closed here because the connection is not open.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    { loVelmera.gcErrormessage = "Connection to server not open"; }
                    return loDemattran;
                }
                // On a 32-bit OS any process passes this check; only a 32-bit process on a 64-bit
                // OS is rejected.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    //this is 64 bit OS 
                    //following if condition to check if this dll is being run in 64bit or 32 bit process
                    if (Environment.Is64BitProcess != true)
                    {
                        loVelmera.gcErrormessage = "Module to be run in 64-bit";
                        // Closed before the early return so this path leaves the connection in the
                        // same state as the success and error paths.
                        if (loVelmera.gcConn.State == ConnectionState.Open) loVelmera.gcConn.Close();
                        return loDemattran;
                    }
                }

                /***********************************************************************************************/
                /* Creating subbranch string to be included in sql statement */
                lcSubbranchstr = "";
                lcFamilystr = "";
                // Only branch ids whose first character is "O", other than exactly "OFFICE", get a
                // sub-broker restriction; every other id leaves both fragments empty, so the first
                // query part is not limited by sub-broker.
                if (loVelmera.gcBranchid.Substring(0, 1) == "O" && loVelmera.gcBranchid != "OFFICE")
                {
                    // gnSubho 1 builds the list from gaSubbranchho; any other value limits rows to
                    // the single gcBranchcode at the else branch below.
                    if (loVelmera.gnSubho == 1)
                    {
                        //To be sent in - asub.SUB_BROKER in (XX050,XX051,XX052)
                        jj = 0;
                        // Up to 75 codes, or any count for an individual login, are written inline
                        // as a literal list; larger lists are replaced by a subquery on the user's
                        // mapped codes.
                        if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
                        {
                            lcSubbranchstr = " and asub.SUB_BROKER in (";
                            jj = 0;
                            // Codes are quoted and comma-joined until the first blank entry, which
                            // closes the list and stops the loop. Example: {"A","B","","C"} gives
                            // " and asub.SUB_BROKER in ('A','B')", and "C" is dropped. The first
                            // entry is always added, even when blank.
                            for (jj = 0; jj <= loVelmera.gaSubbranchho.Length - 1; jj++)
                            {
                                lcSubbranchstr = lcSubbranchstr + "'" + loVelmera.gaSubbranchho[jj] + "'";
                                if ((jj + 1) <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[jj + 1].Trim() != string.Empty)
                                    {
                                        lcSubbranchstr += ",";
                                    }
                                    else
                                    {
                                        lcSubbranchstr += ")";
                                        break;
                                    }
                                }
                            }
                            // Closes the list when the loop reached the last element without a
                            // break. An empty array gives "in (null)", which matches no
                            // sub-broker, so the first query part returns no rows.
                            if (!lcSubbranchstr.EndsWith(")")) lcSubbranchstr += loVelmera.gaSubbranchho.Length == 0 ? "null)" : ")";
                        }
                        else
                        {
                            // The codes come from ld_users_user_providers rows for this firm
                            // number and login name.
                            lcSubbranchstr = " and asub.SUB_BROKER in (select ldp_broker_code from ld_users_user_providers a1 where a1.firm_number = '" + loVelmera.gcFirmnumber + "' and a1.login_name = '" + loVelmera.gcUserid + "'" + ")";
                            lcSubbranchstr += " and asub.SUB_BROKER <> " + "'" + "99999" + "'";
                        }
                        //Fam/Sub/Def/TL/Intro fiter conditions added
                        if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1)
                        {
                            jj = 0;
                            lcFamilystr += " and asub.SUB_BROKER in (";

                            // Every branch of the if-chain below appends the same quoted code, so
                            // which flag is set does not change the text. The same blank-entry
                            // stop rule as the loop above applies here.
                            for (jj = 0; jj <= loVelmera.gaSubbranchcode.Length - 1; jj++)
                            {
                                if (loVelmera.gnFamilyfilter == 1)
                                {
                                    lcFamilystr = lcFamilystr + "'" + loVelmera.gaSubbranchcode[jj] + "'";
                                }
                                else if (loVelmera.gnSubFamilyfilter == 1)
                                {
                                    lcFamilystr = lcFamilystr + "'" + loVelmera.gaSubbranchcode[jj] + "'";
                                }
                                else if (loVelmera.gnDealerfilter == 1)
                                {
                                    lcFamilystr = lcFamilystr + "'" + loVelmera.gaSubbranchcode[jj] + "'";
                                }
                                else if (loVelmera.gnCurDealerfilter == 1)
                                {
                                    lcFamilystr = lcFamilystr + "'" + loVelmera.gaSubbranchcode[jj] + "'";
                                }
                                else if (loVelmera.gnTeamleaderfilter == 1)
                                {
                                    lcFamilystr = lcFamilystr + "'" + loVelmera.gaSubbranchcode[jj] + "'";
                                }
                                else if (loVelmera.gnIntroducerfilter == 1)
                                {
                                    lcFamilystr = lcFamilystr + "'" + loVelmera.gaSubbranchcode[jj] + "'";
                                }
                                else
                                {
                                    lcFamilystr = lcFamilystr + "'" + loVelmera.gaSubbranchcode[jj] + "'";
                                }
                                if ((jj + 1) <= loVelmera.gaSubbranchcode.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchcode[jj + 1].Trim() != string.Empty)
                                    {
                                        lcFamilystr += ",";
                                    }
                                    else
                                    {
                                        lcFamilystr += ")";
                                        break;
                                    }
                                }

                            }
                            // Closes the list when the loop ran to the last element without
                            // meeting a blank entry.
                            if (!lcFamilystr.EndsWith(")")) lcFamilystr += ")";
                        }
                    }
                    else
                    {
                        // Without the sub-HO flag, the branch sees only rows for its own branch
                        // code.
                        lcSubbranchstr = " and asub.SUB_BROKER in ('" + loVelmera.gcBranchcode + "')";
                    }
                }
                /********************************************************************************************/


                loDetails = new DataTable();

                lcRange = "";
                // This fragment names the outer alias atype, so it is valid only inside the first
                // query part, where it becomes a correlated condition. Both dates are sent as
                // dd-MMM-yyyy text, and BETWEEN includes both end dates.
                lcRange = lcRange + " where atype.PERMITTED_TRAN_TYPE in ('01','02') and asub.AC_OPEN_DATE between '" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
                lcRange = lcRange + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "'";

                lcClientfilter = string.Empty;
                if (!String.IsNullOrEmpty(tcClientfilter))
                {
                    // A comma-separated list becomes a quoted IN list after single quotes are
                    // doubled. Example: "C1,C2" gives "in ('C1','C2')". Spaces after commas stay
                    // inside the quotes, so "C1, C2" yields ' C2'.
                    lcClientfilter = " and client.sub_account_in in ('" + tcClientfilter.Replace("'", "''").Replace(",", "','") + "')";

                }
                // A name range replaces, rather than adds to, the client-code filter, and it
                // applies only when both the start and end names are given; a start name alone is
                // ignored.
                if (!String.IsNullOrEmpty(tcStartclientnamefilter))
                {
                    if (!String.IsNullOrEmpty(tcEndclientnamefilter))
                    {
                        lcClientfilter = " and client.sub_account_sh_name between '" + tcStartclientnamefilter.Replace("'", "''") + "'" + " and '" + tcEndclientnamefilter.Replace("'", "''") + "'";

                    }
                }
                lcExchangecode = string.Empty;
                // Any value other than 0 leaves the exchange unfiltered. The code list is split on
                // commas and quoted the same way as the client list.
                if (tnEntireexchange == 0)
                {
                    lcExchangecode = " and client.company_code in ('" + tcExchangecode.Replace("'", "''").Replace(",", "','") + "'" + ")";
                }

                /* Default indexes for the e-confirm data held in the demat advice table */
                lnmainstrindex = 7;   // Default Main String To E & 1 - Both
                lnsubstrirndex = 17;  // Default Sub String To 1-All
                /********************************************************************************/

                sqlstr = sqlstr + " select CLIENT.SUB_ACCOUNT_IN,INITCAP(CLIENT.SUB_ACCOUNT_SH_NAME)SUB_ACCOUNT_SH_NAME,CLIENT.AC_OPEN_DATE,CLIENT.TRADING_ACCOUNT,CLIENT.AC_STATUS,";
                sqlstr = sqlstr + " ATYPE.TRAN_NUMBER,ATYPE.TRAN_DATE,CLIENT.DPID_CODE,CLIENT.CLIENT_ID,CLIENT.RES_PHONE1,INITCAP(CLIENT.RES_CITY)RES_CITY,client.COMPANY_SHORT_NAME, client.COMPANY_CODE,client.RES_ADD1,client.RES_ADD2,";



                // Both this block and the matching block in the second part add 18 columns in the
                // same order; a change to one must be mirrored in the other.
                if (tnAngleselection == 2)
                {
                    // AMOUNT is computed per row, e.g. quantity 100 at price 25.5 gives 2550.
                    sqlstr = sqlstr + " ATYPE.TRAN_QUANTITY,ATYPE.TRAN_PRICE,ATYPE.TRAN_CHARGE,ATYPE.TRAN_QUANTITY*ATYPE.TRAN_PRICE as AMOUNT,";
                    // Account type '105' reports TRAN_TYPE as 'DEMAT', otherwise the stored type;
                    // account type '104' maps to 'PHYSICAL' and every other value to 'DEMAT'.
                    sqlstr = sqlstr + " DECODE(ATYPE.TRAN_ACCOUNT_TYPE,'105','DEMAT',ATYPE.TRAN_TYPE) as TRAN_TYPE,DECODE(TRAN_ACCOUNT_TYPE,'104','PHYSICAL','DEMAT') AS TRAN_ACCOUNT_TYPE,";
                    sqlstr = sqlstr + " INITCAP(CLIENT.RES_PIN)RES_PIN,CLIENT.RES_FAX1,client.COMPANY_NAME,INITCAP(CLIENT.RES_STATE)RES_STATE,";
                    sqlstr = sqlstr + " INITCAP(CLIENT.RES_COUNTRY)RES_COUNTRY,CLIENT.RES_EMAIL1,CLIENT.DOB,CLIENT.PAN_GIR_NUMBER,CLIENT.REALISEDPROFITHQ,NOTICES.EH_NOTICE_CLIENTS,ATYPE.ALT_ID,ATYPE.tran_settm_no,";
                }

                sqlstr = sqlstr + " ADV.EAD_ASP_BO_TRANSFER_ID,ADV.EAD_CLIENT_ACN_NO, ADV.EAD_TRADING_ACN_NO, ADV.EAD_EXECUTION_DATE, ADV.EAD_DP_QUANTITY, ADV.EAD_AGGREGATE_WEIGHTED_PRICE,";
                sqlstr = sqlstr + " ADV.EAD_AGGREGATE_TRX_CHARGE, ADV.EAD_NET_AMOUNT_PAY_RCVBLE, ADV.EAD_ASP_COMPANY_CODE,ADV.EAD_DP_ID,ADV.EAD_BENEFICIARY_ID, ADV.EAD_EXCHANGE,";
                sqlstr = sqlstr + " ADV.EAD_FIRM_CITY, ADV.EAD_FIRM_PINCODE, ADV.EAD_FIRM_PH1, ADV.EAD_FIRM_PH2,";
                sqlstr = sqlstr + " ADV.EAD_FIRM_FAX, ADV.EAD_REMARKS_1, ADV.EAD_INOUT_FLAG,ADV.EAD_SETTM_NO,";
                // 'I' and 'O' map to words; any other flag value passes through unchanged.
                sqlstr = sqlstr + " DECODE(EAD_INOUT_FLAG,'I','PURCHASE','O','SALE',EAD_INOUT_FLAG) EAD_INOUT_FLAG_DESC, ";
                // Values other than B, E and D are returned as stored.
                sqlstr = sqlstr + " DECODE(EAD_CONFIRMATION_FLAG,'B','BOTH','E','EXCHANGE','D','DEPOSITORY',EAD_CONFIRMATION_FLAG) EAD_CONFIRMATION_FLAG_DESC";
                sqlstr = sqlstr + " from  ";
                sqlstr = sqlstr + " (";
                // Inner client row source. It joins account, SUB_BRK, details, company and current
                // provider address rows, and DISTINCT collapses duplicates the joins can produce.
                sqlstr = sqlstr + " select distinct client.SUB_ACCOUNT_IN, client.SUB_ACCOUNT_SH_NAME,client.sub_account_name, client.AC_OPEN_DATE, subdet.TRADING_ACCOUNT, client.AC_STATUS, TIME_STAMP,";
                sqlstr = sqlstr + " subdet.DPID_CODE, subdet.CLIENT_ID,prov01.RES_PHONE1,prov01.RES_CITY,comc.COMPANY_SHORT_NAME, comc.COMPANY_CODE,prov01.RES_ADD1,prov01.RES_ADD2,subdet.RES_FAX1,comc.COMPANY_NAME,";
                sqlstr = sqlstr + " prov01.RES_STATE,prov01.RES_COUNTRY,prov01.RES_EMAIL1,prov01.RES_PIN, ";
                // nvl turns a missing capital-gain row into zeros, e.g. no row gives 0, and 120
                // plus 30 gives 150.
                sqlstr = sqlstr + " client.sub_dob as DOB,client.INCOME_TAX_PAN as PAN_GIR_NUMBER,(nvl(cgtsplprft.total_lt_div_paid,0) + nvl(cgtsplprft.total_tds_paid,0)) as REALISEDPROFITHQ";
                sqlstr = sqlstr + " from ali_data.SUB_ACCOUNT_TABLE client,ali_data.SUB_BRK asub,ali_data.SUB_ACCOUNT_DETAILS subdet,ali_data.common_company comc, ";
                sqlstr = sqlstr + " (select distinct PROVIDER_CODE, ACCOUNT_IN, RES_PHONE1, RES_CITY, COMPANY_CODE, RES_ADD1, RES_ADD2, ";
                sqlstr = sqlstr + " RES_STATE, RES_COUNTRY, RES_EMAIL1, RES_PIN, ETL_CURRENT_FLAG  from ali_data.PROVIDER_ACCOUNT where ETL_CURRENT_FLAG = '1') prov01, ";
                sqlstr = sqlstr + " ali_data.capital_gain_total_sub_prof cgtsplprft ";
                sqlstr = sqlstr + " where client.SUB_ACCOUNT_IN = asub.SUB_ACCOUNT_IN and client.SUB_ACCOUNT_IN = subdet.SUB_ACCOUNT_IN and subdet.company_code = comc.company_code  ";
                sqlstr = sqlstr + " and asub.SUB_BROKER = prov01.PROVIDER_CODE and asub.SUB_ACCOUNT_IN = prov01.ACCOUNT_IN and prov01.company_code = comc.company_code ";
                sqlstr = sqlstr + " and client.ETL_CURRENT_FLAG=1 and asub.ETL_CURRENT_FLAG=1 and subdet.ETL_CURRENT_FLAG=1 and prov01.ETL_CURRENT_FLAG=1 ";
                // Oracle (+) outer join, so clients without a capital-gain row are kept.
                sqlstr = sqlstr + " and client.sub_account_in = cgtsplprft.SUB_ACCOUNT_IN(+)  ";
                sqlstr = sqlstr + " ) client,";


                sqlstr = sqlstr + " (";
                // Unfiltered here; the permitted-type and open-date rules reach these rows only
                // through lcRange in the correlated subquery below.
                sqlstr = sqlstr + " select PERMITTED_TRAN_TYPE,ACCOUNT_IN,TRAN_ACCOUNT_TYPE,TRAN_DATE,TRAN_NUMBER,TRAN_QUANTITY,TRAN_PRICE,TRAN_CHARGE,TRAN_TYPE,ALT_ID,tran_settm_no";
                sqlstr = sqlstr + " from ali_data.MST_PERMISSIBLE_TRAN_TYPE ";
                sqlstr = sqlstr + " ) atype,";
                sqlstr = sqlstr + " (";
                // Columns are renamed with an EAD_ prefix so the outer select and joins can name
                // them. Only rows whose EMAIL_STATUS is null are read.
                sqlstr = sqlstr + " select ASP_BO_TRANSFER_ID EAD_ASP_BO_TRANSFER_ID, CLIENT_ACN_NO EAD_CLIENT_ACN_NO, TRADING_ACN_NO EAD_TRADING_ACN_NO,EXECUTION_DATE EAD_EXECUTION_DATE,";
                sqlstr = sqlstr + " DP_QUANTITY EAD_DP_QUANTITY, AGGREGATE_WEIGHTED_PRICE EAD_AGGREGATE_WEIGHTED_PRICE, AGGREGATE_TRX_CHARGE EAD_AGGREGATE_TRX_CHARGE, NET_AMOUNT_PAY_RCVBLE EAD_NET_AMOUNT_PAY_RCVBLE, ASP_COMPANY_CODE EAD_ASP_COMPANY_CODE,DP_ID EAD_DP_ID,BENEFICIARY_ID EAD_BENEFICIARY_ID,";
                sqlstr = sqlstr + " EXCHANGE EAD_EXCHANGE,FIRM_NAME, FIRM_ADD1, FIRM_ADD2, FIRM_ADD3, FIRM_CITY EAD_FIRM_CITY, FIRM_PINCODE EAD_FIRM_PINCODE, FIRM_PH1 EAD_FIRM_PH1, FIRM_PH2 EAD_FIRM_PH2, ";
                sqlstr = sqlstr + " FIRM_FAX EAD_FIRM_FAX, REMARKS_1 EAD_REMARKS_1, INOUT_FLAG EAD_INOUT_FLAG,CONFIRMATION_FLAG EAD_CONFIRMATION_FLAG,SETTM_NO EAD_SETTM_NO";
                sqlstr = sqlstr + " from ali_data.EXCHANGE_ASP_DATA";
                sqlstr = sqlstr + " where EMAIL_STATUS is NULL";
                sqlstr = sqlstr + " ) adv,";
                sqlstr = sqlstr + " (";
                sqlstr = sqlstr + " select distinct client.SUB_ACCOUNT_IN from ali_data.SUB_ACCOUNT_TABLE client,ali_data.SUB_BRK asub";
                sqlstr = sqlstr + " where client.SUB_ACCOUNT_IN = asub.SUB_ACCOUNT_IN";
                sqlstr = sqlstr + " and client.ETL_CURRENT_FLAG=1 and asub.ETL_CURRENT_FLAG=1";
                sqlstr = sqlstr + " ) filtrclient,";
                sqlstr = sqlstr + " (";
                // fromclient and toclient are only outer-joined below; none of their columns are
                // selected.
                sqlstr = sqlstr + " select frm_sub_account_in, frm_sub_account_sh_name from ali_data.sub_account_table where etl_current_flag = 1 ";
                sqlstr = sqlstr + " ) fromclient,";
                sqlstr = sqlstr + " (";
                sqlstr = sqlstr + " select to_sub_account_in, to_sub_account_sh_name from ali_data.sub_account_table where etl_current_flag = 1 ";
                sqlstr = sqlstr + " ) toclient,";
                sqlstr = sqlstr + " (";
                sqlstr = sqlstr + " select eh_sub_account_in,eh_notice_clients,del_rev_tran_type,del_rev_settm_id,del_rev_party_trans_sta_no,del_rev_client_id,del_ad_addr1,";
                sqlstr = sqlstr + " del_ad_addr2,del_ad_area,del_ad_city,del_ad_state,del_ad_country,del_ad_pin  from ali_data.xml_deliver_rev_master ";
                // nvl makes a null CANCELLED or IS_FUTURE_NOTICE count as 'N', so such notices are
                // kept.
                sqlstr = sqlstr + " where del_rev_tran_type = 'XCP' and nvl(CANCELLED,'N') = 'N' and nvl(IS_FUTURE_NOTICE,'N') = 'N' and etl_current_flag = 1 ";
                sqlstr = sqlstr + " ) notices";
                sqlstr = sqlstr + " where client.SUB_ACCOUNT_IN=atype.ACCOUNT_IN";
                sqlstr = sqlstr + " and client.sub_account_in = filtrclient.sub_account_in  ";
                sqlstr = sqlstr + " and atype.TRAN_NUMBER = adv.EAD_ASP_BO_TRANSFER_ID ";
                sqlstr = sqlstr + " and client.dpid_code = adv.EAD_DP_ID and client.client_id = adv.EAD_CLIENT_ACN_NO";
                // The advice's trading account number may match either the client's trading
                // account or its client id.
                sqlstr = sqlstr + " and (client.trading_account = adv.EAD_TRADING_ACN_NO or client.client_id = adv.EAD_TRADING_ACN_NO )";
                sqlstr = sqlstr + " and atype.ACCOUNT_IN = fromclient.frm_sub_account_in(+)";

                sqlstr = sqlstr + " and atype.ALT_ID = toclient.to_sub_account_in(+)";
                // In mode 2, notices are also matched on transaction number, ALT_ID and settlement
                // number; otherwise they are matched only on the account, further down.
                if (tnAngleselection == 2)
                {
                    sqlstr = sqlstr + " and atype.TRAN_NUMBER = notices.del_rev_tran_type(+)";
                    sqlstr = sqlstr + " and atype.ALT_ID = notices.del_rev_settm_id(+)";
                    sqlstr = sqlstr + " and atype.tran_settm_no = notices.del_rev_party_trans_sta_no(+)";
                }

                // This subquery carries lcRange, which refers to the outer atype row, followed by
                // the two sub-broker fragments; each fragment starts with " and" or is empty.
                sqlstr = sqlstr + " and client.SUB_ACCOUNT_IN in (select asub.SUB_ACCOUNT_IN from ali_data.SUB_BRK asub" + lcRange + " ";
                sqlstr = sqlstr + " and asub.ETL_CURRENT_FLAG=1" + lcSubbranchstr + " " + lcFamilystr + ") and " + lnmainstrindex + " > 0";
                sqlstr = sqlstr + " and " + lnsubstrirndex + " > 0" + " ";
                // Accounts with status 'D' or 'S' are excluded.
                sqlstr = sqlstr + " and client.ac_status <> 'D' and client.ac_status <> 'S'";
                sqlstr = sqlstr + " and client.SUB_ACCOUNT_IN = notices.eh_sub_account_in(+)";
                // Appended verbatim, so each must be empty or begin with a connective such as "
                // and" to keep the SQL valid. They apply to the first part only.
                sqlstr = sqlstr + tcMainstring + " " + tcSubstring;

                if (tnAngleselection == 2)
                {
                    // 1 requires exactly 'B' after trimming; 2 matches 'd' or 'D'; any other value
                    // adds no condition.
                    if (tnEconfirmFlag == 1)
                    {
                        sqlstr = sqlstr + " and trim(ADV.EAD_CONFIRMATION_FLAG) = 'B'";
                    }
                    else if (tnEconfirmFlag == 2)
                    {
                        sqlstr += " and lower(trim(ADV.EAD_CONFIRMATION_FLAG)) = " + "'" + "d" + "'";
                    }
                }

                // Client and exchange filters, each empty when unused, also apply to the first
                // part only.
                sqlstr = sqlstr + lcClientfilter + " " + lcExchangecode;

                /* Following filter to be passed if Depository/Exchange e-confirmation is required only */
                if (tnIncludebeneficiary == 0)
                {
                    // Only when the flag is 0; any other value keeps every transaction type.
                    sqlstr = sqlstr + " and atype.TRAN_TYPE in ('TIG','TIF','TII','TNG','TRF','TRG','TRI','D95','WT1','ERF','WT2') ";
                }
                /*************************************************************************************/

                /* Funds transfers to be included */
                sqlstr = sqlstr + " union all ";
                // Second part of the union. It takes none of the date, sub-broker, client,
                // exchange, confirmation-flag or caller filters; only the firm number and the
                // joins narrow it.
                sqlstr = sqlstr + " select CLIENT.SUB_ACCOUNT_IN,INITCAP(CLIENT.SUB_ACCOUNT_SH_NAME)SUB_ACCOUNT_SH_NAME,CLIENT.AC_OPEN_DATE,CLIENT.TRADING_ACCOUNT,CLIENT.AC_STATUS,";
                sqlstr = sqlstr + " ATYPE.TRAN_NUMBER,ATYPE.TRAN_DATE,CLIENT.DPID_CODE,CLIENT.CLIENT_ID,CLIENT.RES_PHONE1,INITCAP(CLIENT.RES_CITY)RES_CITY,client.COMPANY_SHORT_NAME, client.COMPANY_CODE,client.RES_ADD1,client.RES_ADD2,";


                if (tnAngleselection == 2)
                {
                // Empty-string placeholders keep the column positions aligned with the numeric and
                // ALT_ID columns of the first part.
                sqlstr = sqlstr + " '' AS TRAN_QUANTITY,'' AS TRAN_PRICE,'' AS TRAN_CHARGE,'' as AMOUNT,";
                // 'TNF' is labelled FUND_DELIVERY and every other type FUND_RECEIPT.
                sqlstr = sqlstr + " ATYPE.TRAN_TYPE as TRAN_TYPE, decode(atype.tran_type,'TNF','FUND_DELIVERY','FUND_RECEIPT')  AS TRAN_ACCOUNT_TYPE,";
                sqlstr = sqlstr + " INITCAP(CLIENT.RES_PIN)RES_PIN,CLIENT.RES_FAX1,client.COMPANY_NAME,INITCAP(CLIENT.RES_STATE)RES_STATE,";
                sqlstr = sqlstr + " INITCAP(CLIENT.RES_COUNTRY)RES_COUNTRY,CLIENT.RES_EMAIL1,CLIENT.DOB,CLIENT.PAN_GIR_NUMBER,CLIENT.REALISEDPROFITHQ,NOTICES.EH_NOTICE_CLIENTS,'' AS ALT_ID,'' AS tran_settm_no,";
                }

                sqlstr = sqlstr + " ADV.EAD_ASP_BO_TRANSFER_ID,ADV.EAD_CLIENT_ACN_NO, ADV.EAD_TRADING_ACN_NO, ADV.EAD_EXECUTION_DATE, ADV.EAD_DP_QUANTITY, ADV.EAD_AGGREGATE_WEIGHTED_PRICE,";
                sqlstr = sqlstr + " ADV.EAD_AGGREGATE_TRX_CHARGE, ADV.EAD_NET_AMOUNT_PAY_RCVBLE, ADV.EAD_ASP_COMPANY_CODE,ADV.EAD_DP_ID,ADV.EAD_BENEFICIARY_ID, ADV.EAD_EXCHANGE,";
                sqlstr = sqlstr + " ADV.EAD_FIRM_CITY, ADV.EAD_FIRM_PINCODE, ADV.EAD_FIRM_PH1, ADV.EAD_FIRM_PH2,";
                sqlstr = sqlstr + " ADV.EAD_FIRM_FAX, ADV.EAD_REMARKS_1, ADV.EAD_INOUT_FLAG,ADV.EAD_SETTM_NO,";
                sqlstr = sqlstr + " DECODE(EAD_INOUT_FLAG,'I','PURCHASE','O','SALE',EAD_INOUT_FLAG) EAD_INOUT_FLAG_DESC, ";
                sqlstr = sqlstr + " DECODE(EAD_CONFIRMATION_FLAG,'B','BOTH','E','EXCHANGE','D','DEPOSITORY',EAD_CONFIRMATION_FLAG) EAD_CONFIRMATION_FLAG_DESC";
                sqlstr = sqlstr + " from  ";
                sqlstr = sqlstr + " (";
                sqlstr = sqlstr + " select distinct client.SUB_ACCOUNT_IN, client.SUB_ACCOUNT_SH_NAME, client.AC_OPEN_DATE, subdet.TRADING_ACCOUNT, client.AC_STATUS, TIME_STAMP,";
                sqlstr = sqlstr + " subdet.DPID_CODE, subdet.CLIENT_ID,prov01.RES_PHONE1,prov01.RES_CITY,comc.COMPANY_SHORT_NAME, comc.COMPANY_CODE,prov01.RES_ADD1,prov01.RES_ADD2,subdet.RES_FAX1,comc.COMPANY_NAME,";
                sqlstr = sqlstr + " prov01.RES_STATE,prov01.RES_COUNTRY,prov01.RES_EMAIL1,prov01.RES_PIN, ";
                sqlstr = sqlstr + " client.sub_dob as DOB,client.INCOME_TAX_PAN as PAN_GIR_NUMBER,(nvl(cgtsplprft.total_lt_div_paid,0) + nvl(cgtsplprft.total_tds_paid,0)) as REALISEDPROFITHQ";
                sqlstr = sqlstr + " from ali_data.SUB_ACCOUNT_TABLE client,ali_data.SUB_BRK asub,ali_data.SUB_ACCOUNT_DETAILS subdet,ali_data.common_company comc, ";
                sqlstr = sqlstr + " (select distinct PROVIDER_CODE, ACCOUNT_IN, RES_PHONE1, RES_CITY, COMPANY_CODE, RES_ADD1, RES_ADD2, ";
                sqlstr = sqlstr + " RES_STATE, RES_COUNTRY, RES_EMAIL1, RES_PIN, ETL_CURRENT_FLAG  from ali_data.PROVIDER_ACCOUNT where ETL_CURRENT_FLAG = '1') prov01, ";
                sqlstr = sqlstr + " ali_data.capital_gain_total_sub_prof cgtsplprft ";
                sqlstr = sqlstr + " where client.SUB_ACCOUNT_IN = asub.SUB_ACCOUNT_IN and client.SUB_ACCOUNT_IN = subdet.SUB_ACCOUNT_IN and subdet.company_code = comc.company_code  ";
                sqlstr = sqlstr + " and asub.SUB_BROKER = prov01.PROVIDER_CODE and asub.SUB_ACCOUNT_IN = prov01.ACCOUNT_IN and prov01.company_code = comc.company_code ";
                sqlstr = sqlstr + " and client.ETL_CURRENT_FLAG=1 and asub.ETL_CURRENT_FLAG=1 and subdet.ETL_CURRENT_FLAG=1 and prov01.ETL_CURRENT_FLAG=1 ";
                sqlstr = sqlstr + " and client.sub_account_in = cgtsplprft.SUB_ACCOUNT_IN(+)  ";
                sqlstr = sqlstr + " ) client,";


                sqlstr = sqlstr + " (";
                // Only rows with DEL_TRN_TRANSACTION_FLAG '1' for the caller's firm number are
                // read.
                sqlstr = sqlstr + " select ACCOUNT_IN,TRAN_DATE,TRAN_NUMBER,TRAN_TYPE,ALT_ID";
                sqlstr = sqlstr + " from ali_data.MST_TRANSACTION_MASTER ";
                sqlstr = sqlstr + " where DEL_TRN_TRANSACTION_FLAG = '1' and FIRM_NUMBER = '" + loVelmera.gcFirmnumber + "'";
                sqlstr = sqlstr + " ) atype,";
                sqlstr = sqlstr + " (";
                sqlstr = sqlstr + " select ASP_BO_TRANSFER_ID EAD_ASP_BO_TRANSFER_ID, CLIENT_ACN_NO EAD_CLIENT_ACN_NO, TRADING_ACN_NO EAD_TRADING_ACN_NO,EXECUTION_DATE EAD_EXECUTION_DATE,";
                sqlstr = sqlstr + " DP_QUANTITY EAD_DP_QUANTITY, AGGREGATE_WEIGHTED_PRICE EAD_AGGREGATE_WEIGHTED_PRICE, AGGREGATE_TRX_CHARGE EAD_AGGREGATE_TRX_CHARGE, NET_AMOUNT_PAY_RCVBLE EAD_NET_AMOUNT_PAY_RCVBLE, ASP_COMPANY_CODE EAD_ASP_COMPANY_CODE,DP_ID EAD_DP_ID,BENEFICIARY_ID EAD_BENEFICIARY_ID,";
                sqlstr = sqlstr + " EXCHANGE EAD_EXCHANGE,FIRM_NAME, FIRM_ADD1, FIRM_ADD2, FIRM_ADD3, FIRM_CITY EAD_FIRM_CITY, FIRM_PINCODE EAD_FIRM_PINCODE, FIRM_PH1 EAD_FIRM_PH1, FIRM_PH2 EAD_FIRM_PH2, ";
                sqlstr = sqlstr + " FIRM_FAX EAD_FIRM_FAX, REMARKS_1 EAD_REMARKS_1, INOUT_FLAG EAD_INOUT_FLAG,CONFIRMATION_FLAG EAD_CONFIRMATION_FLAG,SETTM_NO EAD_SETTM_NO";
                sqlstr = sqlstr + " from ali_data.EXCHANGE_ASP_DATA";
                sqlstr = sqlstr + " where EMAIL_STATUS is NULL";
                sqlstr = sqlstr + " ) adv,";

                sqlstr = sqlstr + " (";
                sqlstr = sqlstr + " select distinct client.SUB_ACCOUNT_IN from ali_data.SUB_ACCOUNT_TABLE client,ali_data.SUB_BRK asub";
                sqlstr = sqlstr + " where client.SUB_ACCOUNT_IN = asub.SUB_ACCOUNT_IN";
                sqlstr = sqlstr + " and client.ETL_CURRENT_FLAG=1 and asub.ETL_CURRENT_FLAG=1";
                sqlstr = sqlstr + " ) filtrclient,";
                sqlstr = sqlstr + " (";
                sqlstr = sqlstr + " select frm_sub_account_in, frm_sub_account_sh_name from ali_data.sub_account_table where etl_current_flag = 1 ";
                sqlstr = sqlstr + " ) fromclient,";
                sqlstr = sqlstr + " (";
                sqlstr = sqlstr + " select to_sub_account_in, to_sub_account_sh_name from ali_data.sub_account_table where etl_current_flag = 1 ";
                sqlstr = sqlstr + " ) toclient,";
                sqlstr = sqlstr + " (";
                sqlstr = sqlstr + " select eh_sub_account_in,eh_notice_clients,del_rev_tran_type,del_rev_settm_id,del_rev_party_trans_sta_no,del_rev_client_id,del_ad_addr1,";
                sqlstr = sqlstr + " del_ad_addr2,del_ad_area,del_ad_city,del_ad_state,del_ad_country,del_ad_pin  from ali_data.xml_deliver_rev_master ";
                sqlstr = sqlstr + " where del_rev_tran_type = 'XCP' and nvl(CANCELLED,'N') = 'N' and nvl(IS_FUTURE_NOTICE,'N') = 'N' and etl_current_flag = 1 ";
                sqlstr = sqlstr + " ) notices";

                // Same join keys as the first part, including the status exclusion.
                sqlstr = sqlstr + " where client.SUB_ACCOUNT_IN=atype.ACCOUNT_IN";
                sqlstr = sqlstr + " and client.sub_account_in = filtrclient.sub_account_in  ";
                sqlstr = sqlstr + " and atype.TRAN_NUMBER = adv.EAD_ASP_BO_TRANSFER_ID ";
                sqlstr = sqlstr + " and client.dpid_code = adv.EAD_DP_ID and client.client_id = adv.EAD_CLIENT_ACN_NO";
                sqlstr = sqlstr + " and (client.trading_account = adv.EAD_TRADING_ACN_NO or client.client_id = adv.EAD_TRADING_ACN_NO )";
                sqlstr = sqlstr + " and client.ac_status <> 'D' and client.ac_status <> 'S'";
                sqlstr = sqlstr + " and client.SUB_ACCOUNT_IN = notices.eh_sub_account_in(+)";
                sqlstr = sqlstr + " and atype.ACCOUNT_IN = fromclient.frm_sub_account_in(+)";
                sqlstr = sqlstr + " and atype.ALT_ID = toclient.to_sub_account_in(+)";
                // Unlike the first part, these notice keys are joined regardless of
                // tnAngleselection.
                sqlstr = sqlstr + " and atype.TRAN_NUMBER = notices.del_rev_tran_type(+)";
                sqlstr = sqlstr + " and atype.ALT_ID = notices.del_rev_settm_id(+)";


                // The adapter is stored on the passed object. Fill leaves an already open
                // connection open, so it is closed explicitly below.
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(sqlstr, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDetails);
                // On success gcErrormessage carries the row count, e.g. "Row count: 42", so
                // callers can read it on both paths.
                loVelmera.gcErrormessage = "Row count: " + loDetails.Rows.Count;
                if (loVelmera.gcConn.State == ConnectionState.Open) loVelmera.gcConn.Close();

                // Can be an empty table when no row matches; null is returned only from the
                // failure paths.
                return loDetails;
            }
            catch (Exception lo)
            {
                lnrowcount = 0;
                // Reads a line number from the stack trace. When the trace has no ":line" text, as
                // without debug symbols, lnrowcount stays 0.
                if (Regex.IsMatch(lo.StackTrace, @":line [0-9]*"))
                {
                    if (Regex.Match(lo.StackTrace, @":line [0-9]*").Index > 0)
                    {
                        // The first ":line N" in the trace belongs to the innermost frame that has
                        // line info, which may be in a called library rather than this method.
                        int.TryParse(Regex.Match(lo.StackTrace, @":line (\d+)").Groups[1].Value, out lnrowcount);
                    }
                }

                loVelmera.gcErrormessage = "Error in function " + lo.Message + System.Environment.NewLine + " Method name : " + MethodBase.GetCurrentMethod().Name + " on line " + lnrowcount;
                if (loVelmera.gcConn.State == ConnectionState.Open) loVelmera.gcConn.Close();

                // Logs the stack trace, the composed message, the firm number and the SQL built so
                // far, which may be partial or empty.
                loVelmera.WriteToErrorLog("dematconfirmation.cs", lo.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "", sqlstr);

                // Null tells the caller that the query failed; the reason is in gcErrormessage.
                return loDemattran;
            }

        }
    }
}
