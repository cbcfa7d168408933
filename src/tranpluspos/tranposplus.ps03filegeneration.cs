/*
 * Builds a comma-separated text file of transaction rows for one firm, exchange, book type,
 * settlement number and close-out date, and returns the data behind it. The caller must open
 * loVelmera.gcConn first. Branch settings on loVelmera add SQL filter text, and rows are then
 * loaded from ldm_fo_git_transactions. Each row's quantity columns are converted in place
 * according to TRX_TYPE, and only rows that pass a STATUS_CODE, ORDER_VALUE and TRADED_QTY test
 * are written to the file. On success it returns the converted rows plus a master table that ends
 * with a row holding the file path. On failure it sets gcErrormessage and returns null; every
 * return path shown closes the connection.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Data;
using System.Reflection;
using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;
using System.Runtime.InteropServices;

namespace tranpluspos
{
    public partial class tranposplus
    {
        /// <summary>
        /// Returns a new DataSet whose first table is the converted transaction rows and whose
        /// second is ldm_dpca_depo_pca_master with one extra row whose FILEPATH holds the written
        /// file. It returns null when the connection is not open, on a 32-bit process under a
        /// 64-bit OS, when the directory cannot be created, when no rows match, or on any
        /// exception. In each of those cases gcErrormessage explains why.
        /// </summary>
        public DataSet Ps03Filegeneration(int tnAngleselection, DateTime tdCloseoutdate, String tcFohavingfilter, String tcExchangecode,
                                                 String tcBooktypecode, int tnSettlement,string tcFilepath, Velmera.branomex loVelmera)
        {
            // Starts as null so the catch block can tell whether a file was opened before closing
            // it.
            StreamWriter loStreamwriter = default(StreamWriter);
            // Later holds the SQL text of the latest query, and is passed as the last argument to
            // WriteToErrorLog. In the directory-failure path it is still empty.
            string lcLogpath = String.Empty;
            DataSet loStateledgerds = new DataSet();
            string lcSubbranch;

            string lcMainfilename;
            int lnI;
            string lcTemppath;
            DataTable loStateledgerdt;
            DataTable loAccountIgategendt;
            string lcStateledgerfilename;
            DataRow loNewdr;
            int lnJ;
            double lnTotalqty = 0.00, lnUnitconqty, lnCalfctor, lnHoldingqty;
            bool llErrorflg = false;
            string lcCostcenter;
            int lnErrorline;
            DataSet loReturnds;

            try
            {
                // Appends to any message already in gcErrormessage instead of replacing it, and
                // leaves the connection state as it is.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = loVelmera.gcErrormessage + " Data base connection not opened";
                    return null;
                }

                // Rejects a 32-bit process on a 64-bit operating system and closes the connection
                // before returning null.
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    loVelmera.gcErrormessage = "Requires x64 platform...";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }

                // When both fragments stay empty, no branch restriction is added to the query.
                // They are filled only for a branch id starting with "O" that is not the one id
                // excluded below.
                lcSubbranch = "";
                lcCostcenter = "";
                //~Login name would be of branch means
                if (loVelmera.gcBranchid.Substring(0, 1) == "O")
                {

                    if (loVelmera.gcBranchid != "OR1000000000062")
                    {

                        if (loVelmera.gnSubho == 1)
                        {


                            // Builds an OR list of LIKE tests over gaSubbranchho. For
                            // {"A","B",""}, the result is "and (z.ccostid like '%~' or z.ccostid
                            // like '%A~%'  or z.ccostid like '%B~%')". The loop closes the bracket
                            // and stops as soon as the next entry is blank. Index 0 is always
                            // added, even when it is blank.
                            lcCostcenter = "and (z.ccostid like '%~'";
                            for (lnJ = 0; lnJ <= loVelmera.gaSubbranchho.Length - 1; lnJ++)
                            {
                                lcCostcenter = lcCostcenter + " or z.ccostid like '%" + loVelmera.gaSubbranchho[lnJ] + "~%'";
                                if (lnJ + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[lnJ + 1].Trim() != string.Empty)
                                    {
                                        lcCostcenter = lcCostcenter + " ";
                                    }
                                    else
                                    {
                                        lcCostcenter = lcCostcenter + ")";
                                        break;
                                    }
                                }

                            }
                            // Closes the bracket when no blank entry ended the loop, for example
                            // when the array has one element, none are blank, or it is empty. An
                            // empty array gives "and (z.ccostid like '%~')".
                            if (!lcCostcenter.EndsWith(")")) lcCostcenter = lcCostcenter + ")";

                            // lcSubbranch is built only if at least one of these eight filter
                            // flags equals 1. Otherwise it stays empty while lcCostcenter still
                            // applies.
                            if ((loVelmera.gnFamilyfilter == 1) || (loVelmera.gnSubFamilyfilter == 1) || (loVelmera.gnDealerfilter == 1) || (loVelmera.gnTeamleaderfilter == 1) ||
                            (loVelmera.gnIntroducerfilter == 1) || (loVelmera.gnRelationshipfilter == 1) || (loVelmera.gnCurDealerfilter == 1) || (loVelmera.gnCrossdealerfilter == 1))
                            {


                                // Builds an IN list over gaSubbranchcode. For {"X",""}, the result
                                // is " and trim(z.cbranchcd) in ('~','X~')", because the blank at
                                // index 1 stops the loop and closes the bracket.
                                lcSubbranch = " and trim(z.cbranchcd) in ('~'";
                                for (lnJ = 0; lnJ <= loVelmera.gaSubbranchcode.Length - 1; lnJ++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + ",'" + loVelmera.gaSubbranchcode[lnJ] + "~'";

                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + ",'" + loVelmera.gaSubbranchcode[lnJ] + "~'";

                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + ",'" + loVelmera.gaSubbranchcode[lnJ] + "~'";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + ",'" + loVelmera.gaSubbranchcode[lnJ] + "~'";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // For the cross-dealer flag each code is listed twice. A
                                        // repeated value in an IN list matches the same rows as a
                                        // single one.
                                        lcSubbranch = lcSubbranch + ",'" + loVelmera.gaSubbranchcode[lnJ] + "~','" + loVelmera.gaSubbranchcode[lnJ] + "~'";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + ",'" + loVelmera.gaSubbranchcode[lnJ] + "~'";

                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranch = lcSubbranch + ",'" + loVelmera.gaSubbranchcode[lnJ] + "~'";

                                    }
                                    else
                                    {
                                        lcSubbranch = lcSubbranch + ",'" + loVelmera.gaSubbranchcode[lnJ] + "~'";

                                    }

                                    // Same stop rule as the cost-center loop: the first blank
                                    // entry after the current one ends the list. Appending "" here
                                    // leaves the text unchanged.
                                    if (lnJ + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[lnJ + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranch = lcSubbranch + "";
                                        }
                                        else
                                        {
                                            lcSubbranch = lcSubbranch + ")";
                                            break;
                                        }
                                    }

                                }
                                // Closes the list when the loop ran to the end without meeting a
                                // blank entry.
                                if (!lcSubbranch.EndsWith(")")) lcSubbranch = lcSubbranch + ")";
                            }
                        }
                        else
                        {
                            // Without the sub-HO setting, only the logged-in branch code is
                            // matched, and lcSubbranch stays empty.
                            lcCostcenter = "and trim(z.cbranchcd) ='" + loVelmera.gcBranchcode + "~'";
                        }
                    }

                }


                // A blank or whitespace-only path falls back to the current user's temporary
                // folder.
                lcMainfilename = tcFilepath.Trim();
                lcTemppath = String.Empty;
                lcStateledgerfilename = String.Empty;

                if (lcMainfilename == "")
                {
                    lcMainfilename = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcMainfilename = tcFilepath.Trim();
                }
                // Creates the folder, including any missing parents. A failure is logged with code
                // "031", the connection is closed, and null is returned.
                if (!Directory.Exists(lcMainfilename))
                {
                    try
                    {
                        DirectoryInfo di = Directory.CreateDirectory(lcMainfilename);
                    }
                    catch (Exception excep)
                    {
                        loVelmera.gcErrormessage = "Selected Directory is Not Available or Invalid Directory Please select valid directory.." + lcMainfilename + " Not Found";
                        loVelmera.WriteToErrorLog("CI File generation", excep.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "031", lcLogpath);
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                            loVelmera.gcConn.Close();
                        return null;
                    }
                }


                loStateledgerdt = new DataTable();
                lcLogpath = string.Empty;
                // The query text is built in lcLogpath so that, if an exception occurs, the same
                // text reaches the error log.
                lcLogpath = lcLogpath + "  select trim(z.account_id) account_id,trim(z.investor_id) investor_id,trim(z.company_name) company_name,";
                lcLogpath = lcLogpath + "  trim(z.con_cm_id) con_cm_id,trim(z.cre_cm_id) cre_cm_id,trim(z.req_no) req_no,trim(z.order_no) order_no,trim(z.order_time) order_time,";
                lcLogpath = lcLogpath + "  trim(z.fill_date) fill_date,trim(z.fill_time) fill_time,trim(z.account_type) account_type,trim(z.member_deposit_no) member_deposit_no,";
                lcLogpath = lcLogpath + "  trim(z.trx_type) trx_type,trim(z.deposit_no) deposit_no,trim(z.market_type) market_type,to_char(z.txn_date,'DDMMRR') txn_Date,trim(z.customer_cp_id) customer_cp_id,";
                lcLogpath = lcLogpath + "  trim(z.cp_short_name) cp_short_name,trim(z.business_partner) business_partner,z.qty,z.avg_rate,storage_id,settlement_no,quantity_in_custody_after,";
                lcLogpath = lcLogpath + "  z.quantity_in_custody_before,trim(series) series,instrument_type,trim(isin) isin,trim(z.security_desc) security_desc,";
                lcLogpath = lcLogpath + "  trim(z.exchange_cm_id) exchange_cm_id,trim(z.system_type) system_type,trim(z.order_value) order_value,trim(z.citadel_trade_no) citadel_trade_no,";
                lcLogpath = lcLogpath + "  trim(z.nnf_field) nnf_field,trim(z.mod_cm_deposit_no) mod_cm_deposit_no,co_id,trim(z.delv_period) delv_period,curve_yield,";
                lcLogpath = lcLogpath + "  trim(z.oe_pool_id) oe_pool_id,trim(z.depository) depository,trim(z.dp_name) dp_name,trim(z.dp_id) dp_id,trim(z.client_account_number) client_account_number,";
                lcLogpath = lcLogpath + "  trim(z.demat_com_dtls) demat_com_dtls,trim(z.participant_remarks) participant_remarks,trim(z.market_transaction_id) market_transaction_id,";
                lcLogpath = lcLogpath + "  trim(z.market_transaction_id) market_transaction_id, ";
                lcLogpath = lcLogpath + "  trim(z.efttn_Accperiod_fromtime) efttn_Accperiod_fromtime,trim(z.efttn_Accperiod_toTime) efttn_Accperiod_toTime,";
                lcLogpath = lcLogpath + "  trim(z.nscclpro_Cr_index) nscclpro_Cr_index,trim(z.multi_isin_flag) multi_isin_flag,trim(z.strategy_deal_flag) strategy_deal_flag,";
                lcLogpath = lcLogpath + "  trim(z.last_modified_on) last_modified_on,z.settlement_rate,trim(z.citadel_status) citadel_status,";
                lcLogpath = lcLogpath + "  trim(z.status_code) status_code,z.traded_qty,z.market_lot,z.face_value,trim(z.trx_branch_dp) trx_branch_dp,trim(z.depository_participant_id) depository_participant_id,trim(z.ucc) ucc";
                lcLogpath = lcLogpath + "  from ldm_fo_git_transactions z ";
                // Firm number, exchange code and book type are bound parameters. The settlement
                // number, close-out date and the branch fragments are written straight into the
                // SQL text.
                lcLogpath = lcLogpath + "  where z.firmnumber = :firmnumber";
                // nvl maps a null TRX_TYPE to 'Z', so rows with a null or 'Z' type are both
                // excluded.
                lcLogpath = lcLogpath + " and nvl(z.trx_type,'Z') not in ('Z')";
                lcLogpath = lcLogpath + " and upper(trim(z.exchange_cm_id)) = :exchangecode";
                lcLogpath = lcLogpath + " and upper(trim(z.market_type)) = :booktypecode";
                // A null settlement_no is treated as 0, so passing tnSettlement = 0 also picks up
                // rows without a settlement number.
                lcLogpath = lcLogpath + " and nvl(z.settlement_no,0) =" + tnSettlement + "  " + lcCostcenter + lcSubbranch;
                // A null txn_date is compared as the database's current day.
                lcLogpath = lcLogpath + " and trunc(nvl(z.txn_date,sysdate)) = to_date('" + tdCloseoutdate.ToString("yyyyMMdd") + "','YYYYMMDD')";
                // Both decode calls use the CONFIRMED_BY value from its third character onward.
                // That value must equal 'MM', and AUTHORISED_BY, treated the same way, must equal
                // it.
                lcLogpath = lcLogpath + " and decode(z.CONFIRMED_BY ,'','MM',SUBSTR(z.CONFIRMED_BY,3)) ='MM' and decode(z.AUTHORISED_BY,'','MM',SUBSTR(z.AUTHORISED_BY,3)) =decode(z.CONFIRMED_BY,'','MM',SUBSTR(z.CONFIRMED_BY,3)) ";
                // The nvl placeholder followed by its exclusion drops rows where CONFIRMED_BY or
                // AUTHORISED_BY is null. The last test requires the two columns to hold the same
                // value.
                lcLogpath += "  and nvl(z.CONFIRMED_BY,'MM1003') not in ('MM1003')   and nvl(z.AUTHORISED_BY,'MM1003') not in ('MM1003')   and nvl(z.AUTHORISED_BY,'MM1003') in  (nvl(z.CONFIRMED_BY,'MM1003'))";
                OracleCommand loCommand = new OracleCommand(lcLogpath, loVelmera.gcConn);
                // Oracle commands bind by position by default. Binding by name lets the ":name"
                // markers match these parameters whatever order they are added in.
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", loVelmera.gcFirmnumber);
                loCommand.Parameters.Add("exchangecode", tcExchangecode);
                loCommand.Parameters.Add("booktypecode", tcBooktypecode);
                loVelmera.moDataadapter = new OracleDataAdapter(loCommand);
                var count = loVelmera.moDataadapter.Fill(loStateledgerdt);
                var rowCount = loStateledgerdt.Rows.Count;
                // No file has been created yet at this point, so nothing needs cleaning up apart
                // from closing the connection.
                if (rowCount == 0)
                {
                    loVelmera.gcErrormessage = "No Transactions found!";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return null;
                }


                loAccountIgategendt = new DataTable();
                // Loads every master row without a filter. The constant '' column creates a
                // FILEPATH column that only the appended row fills in.
                lcLogpath = "select trim(bank_name) bank_name,trim(client_account_no) client_account_no,trim(depository_account_no) depository_account_no,trim(participant_name) participant_name,"
                          + "participant_remarks,trim(cm_id) cm_id,trim(depository) depository, trim(dp_id) dp_id, '' filepath  from ldm_dpca_depo_pca_master";
                loVelmera.moDataadapter = new OracleDataAdapter(lcLogpath, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loAccountIgategendt);

                lcStateledgerfilename = String.Empty;
                // For exchange " EX ", book type "BK" and settlement 12, the file is
                // "EX_BK_CI_12.txt" in the chosen folder; codes are trimmed before use.
                lcStateledgerfilename = Path.Combine(lcMainfilename, tcExchangecode.Trim() + "_" + tcBooktypecode.Trim() + "_CI_" + tnSettlement + ".txt");


                // Any earlier file for the same exchange, book type and settlement is removed
                // before writing starts.
                if (File.Exists(lcStateledgerfilename))
                {
                    File.Delete(lcStateledgerfilename);
                }
                // Adds a row that carries only the output path, so the caller can find the file
                // through the second returned table.
                loNewdr = loAccountIgategendt.NewRow();
                loNewdr["FILEPATH"] = lcStateledgerfilename;
                loAccountIgategendt.Rows.Add(loNewdr);
                loStreamwriter = new StreamWriter(lcStateledgerfilename);

                // From here the variable holds the SETTLEMENT_NO of the last row instead of a file
                // name.
                lcStateledgerfilename = loStateledgerdt.Rows[loStateledgerdt.Rows.Count - 1]["SETTLEMENT_NO"].ToString();
                // Rows are processed from last to first, so lines appear in the file in reverse of
                // the order the query returned. QTY and both custody columns are overwritten in
                // place with converted values.
                for (lnI = loStateledgerdt.Rows.Count - 1; lnI >= 0; lnI--)
                {
                    switch (loStateledgerdt.Rows[lnI]["TRX_TYPE"].ToString().Trim())
                    {
                        case "P":
                            // For type "P", conversion of QTY and both custody quantities is
                            // handed to loVelmera.Qtytounitconversion, which receives the row's
                            // TXN_DATE, ISIN, SETTLEMENT_RATE and TRX_TYPE.
                            lnTotalqty = loVelmera.Qtytounitconversion(Convert.ToDouble(loStateledgerdt.Rows[lnI]["QTY"]), loStateledgerdt.Rows[lnI]["TXN_DATE"].ToString().Trim(), loStateledgerdt.Rows[lnI]["ISIN"].ToString().Trim(), Convert.ToDouble(loStateledgerdt.Rows[lnI]["SETTLEMENT_RATE"]), Convert.ToString(loStateledgerdt.Rows[lnI]["TRX_TYPE"]));
                            loStateledgerdt.Rows[lnI]["QTY"] = lnTotalqty;
                            lnUnitconqty = loVelmera.Qtytounitconversion(Convert.ToDouble(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_BEFORE"]), loStateledgerdt.Rows[lnI]["TXN_DATE"].ToString().Trim(), loStateledgerdt.Rows[lnI]["ISIN"].ToString().Trim(), Convert.ToDouble(loStateledgerdt.Rows[lnI]["SETTLEMENT_RATE"]), Convert.ToString(loStateledgerdt.Rows[lnI]["TRX_TYPE"]));
                            loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_BEFORE"] = lnUnitconqty;
                            lnHoldingqty = loVelmera.Qtytounitconversion(Convert.ToDouble(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_AFTER"]), loStateledgerdt.Rows[lnI]["TXN_DATE"].ToString().Trim(), loStateledgerdt.Rows[lnI]["ISIN"].ToString().Trim(), Convert.ToDouble(loStateledgerdt.Rows[lnI]["SETTLEMENT_RATE"]), Convert.ToString(loStateledgerdt.Rows[lnI]["TRX_TYPE"]));
                            loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_AFTER"] = lnHoldingqty;
                            break;

                        case "A":
                        case "Z":
                        case "B":
                        case "R":
                            // Value divided by CURVE_YIELD times DELV_PERIOD. With QTY 1000,
                            // AVG_RATE 2, CURVE_YIELD 4 and DELV_PERIOD 5, the result is 2000 / 20
                            // = 100. Because these are doubles, a zero divisor gives infinity or
                            // NaN rather than an exception.
                            lnCalfctor = (Convert.ToDouble(loStateledgerdt.Rows[lnI]["QTY"])) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["AVG_RATE"]);
                            lnTotalqty = lnCalfctor / (Convert.ToDouble(loStateledgerdt.Rows[lnI]["CURVE_YIELD"]) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["DELV_PERIOD"]));
                            loStateledgerdt.Rows[lnI]["QTY"] = lnTotalqty;
                            //-----Qty Unit Conversion-------
                            lnCalfctor = (Convert.ToDouble(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_BEFORE"])) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["AVG_RATE"]);
                            lnUnitconqty = lnCalfctor / (Convert.ToDouble(loStateledgerdt.Rows[lnI]["CURVE_YIELD"]) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["DELV_PERIOD"]));
                            loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_BEFORE"] = lnUnitconqty;

                            lnCalfctor = (Convert.ToDouble(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_AFTER"])) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["AVG_RATE"]);
                            lnHoldingqty = lnCalfctor / (Convert.ToDouble(loStateledgerdt.Rows[lnI]["CURVE_YIELD"]) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["DELV_PERIOD"]));
                            loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_AFTER"] = lnHoldingqty;
                            break;
                        case "M":
                        case "N":
                        case "BF":
                        case "BG":

                            // Also scales by MARKET_LOT and divides by FACE_VALUE. With QTY 10,
                            // AVG_RATE 3, MARKET_LOT 50, CURVE_YIELD 2, DELV_PERIOD 5 and
                            // FACE_VALUE 10, the result is 1500 / 100 = 15.
                            lnTotalqty = ((Convert.ToDouble(loStateledgerdt.Rows[lnI]["QTY"])) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["AVG_RATE"]));
                            lnTotalqty = ((lnTotalqty) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["MARKET_LOT"]));
                            lnTotalqty = lnTotalqty / (Convert.ToDouble(loStateledgerdt.Rows[lnI]["CURVE_YIELD"]) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["DELV_PERIOD"]) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["FACE_VALUE"]));
                            loStateledgerdt.Rows[lnI]["QTY"] = lnTotalqty;

                            lnUnitconqty = ((Convert.ToDouble(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_BEFORE"])) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["AVG_RATE"]));
                            lnUnitconqty = ((lnUnitconqty) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["MARKET_LOT"]));
                            lnUnitconqty = lnUnitconqty / (Convert.ToDouble(loStateledgerdt.Rows[lnI]["CURVE_YIELD"]) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["DELV_PERIOD"]) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["FACE_VALUE"]));
                            loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_BEFORE"] = lnUnitconqty;


                            lnHoldingqty = ((Convert.ToDouble(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_AFTER"])) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["AVG_RATE"]));
                            lnHoldingqty = ((lnHoldingqty) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["MARKET_LOT"]));
                            lnHoldingqty = lnHoldingqty / (Convert.ToDouble(loStateledgerdt.Rows[lnI]["CURVE_YIELD"]) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["DELV_PERIOD"]) * Convert.ToDouble(loStateledgerdt.Rows[lnI]["FACE_VALUE"]));
                            loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_AFTER"] = lnHoldingqty;

                            break;
                        case "C":
                        case "D":
                            // Each quantity is divided by SETTLEMENT_RATE, so QTY 500 at rate 2.5
                            // becomes 200.
                            lnTotalqty = Convert.ToDouble(loStateledgerdt.Rows[lnI]["QTY"]) / Convert.ToDouble(loStateledgerdt.Rows[lnI]["SETTLEMENT_RATE"]);
                            loStateledgerdt.Rows[lnI]["QTY"] = lnTotalqty;
                            lnUnitconqty = Convert.ToDouble(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_BEFORE"]) / Convert.ToDouble(loStateledgerdt.Rows[lnI]["SETTLEMENT_RATE"]);
                            loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_BEFORE"] = lnUnitconqty;
                            lnHoldingqty = Convert.ToDouble(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_AFTER"]) / Convert.ToDouble(loStateledgerdt.Rows[lnI]["SETTLEMENT_RATE"]);
                            loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_AFTER"] = lnHoldingqty;
                            break;

                        // Other types keep their values as loaded but still go through the write
                        // test below.
                        default:
                            break;
                    }



                    // Reset for each row. A row is written when STATUS_CODE is "BG" and
                    // ORDER_VALUE exceeds TRADED_QTY, or when it is "BF" and ORDER_VALUE is below
                    // TRADED_QTY. For example, BG with order value 100 and traded 80 is written.
                    llErrorflg = false;
                    if (Convert.ToDouble(loStateledgerdt.Rows[lnI]["QTY"]) < 0)
                    {
                        if (Convert.ToString(loStateledgerdt.Rows[lnI]["STATUS_CODE"]) == "BG" && Convert.ToDouble(loStateledgerdt.Rows[lnI]["ORDER_VALUE"]) > Convert.ToDouble(loStateledgerdt.Rows[lnI]["TRADED_QTY"]))
                        {
                            llErrorflg = true;
                        }
                        else if (Convert.ToString(loStateledgerdt.Rows[lnI]["STATUS_CODE"]) == "BF" && Convert.ToDouble(loStateledgerdt.Rows[lnI]["ORDER_VALUE"]) < Convert.ToDouble(loStateledgerdt.Rows[lnI]["TRADED_QTY"]))
                        {
                            llErrorflg = true;
                        }
                    }
                    else
                    {
                        if (Convert.ToString(loStateledgerdt.Rows[lnI]["STATUS_CODE"]) == "BG" && Convert.ToDouble(loStateledgerdt.Rows[lnI]["ORDER_VALUE"]) > Convert.ToDouble(loStateledgerdt.Rows[lnI]["TRADED_QTY"]))
                        {
                            llErrorflg = true;
                        }
                        else if (Convert.ToString(loStateledgerdt.Rows[lnI]["STATUS_CODE"]) == "BF" && Convert.ToDouble(loStateledgerdt.Rows[lnI]["ORDER_VALUE"]) < Convert.ToDouble(loStateledgerdt.Rows[lnI]["TRADED_QTY"]))
                        {
                            llErrorflg = true;
                        }
                    }

                    if (llErrorflg)
                    {

                        // FILL_DATE arrives as trimmed text and is parsed with the current
                        // culture, so text that cannot be parsed throws and ends the run in the
                        // catch block. It is written as two-digit day, month and year.
                        DateTime dt = Convert.ToDateTime(loStateledgerdt.Rows[lnI]["FILL_DATE"]);
                        lcTemppath = dt.ToString("ddMMyy");

                        string StatusCode = string.Empty;

                        // A traded quantity of zero writes two spaces as the status. Otherwise
                        // every 'O' in the status is replaced by 'E'.
                        if (Convert.ToDouble(loStateledgerdt.Rows[lnI]["TRADED_QTY"]) == 0)
                        {
                            StatusCode = StatusCode.PadLeft(2, ' ');
                        }
                        else
                        {
                            StatusCode = Convert.ToString(loStateledgerdt.Rows[lnI]["STATUS_CODE"]).Replace('O', 'E');
                        }
                        // ACCOUNT_TYPE must convert to a 16-bit integer. A value of 1 adds
                        // CITADEL_TRADE_NO and CO_ID at the end of the line; other values end the
                        // line after ORDER_VALUE with a trailing comma.
                        if (Convert.ToInt16(loStateledgerdt.Rows[lnI]["ACCOUNT_TYPE"]) == 1)
                        {
                            // The date is followed directly by "CI0" and TRX_BRANCH_DP with no
                            // separator; commas come after that. QTY is split into two columns: a
                            // positive value fills the first and a negative value the second, with
                            // "0" in the other.
                            loStreamwriter.WriteLine(lcTemppath +
                                                     "CI0" +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["TRX_BRANCH_DP"]).Trim() +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["DEPOSITORY_PARTICIPANT_ID"]).Trim() +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["CLIENT_ACCOUNT_NUMBER"]).Trim() +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["SETTLEMENT_NO"]).Trim() +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["UCC"]).Trim() +
                                                     "," +
                                                     lcTemppath +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["TRADED_QTY"]).Trim() +
                                                     "," +
                                                     StatusCode +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_BEFORE"]) +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["EXCHANGE_CM_ID"]) +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_AFTER"]) +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["SECURITY_DESC"]) +
                                                     "," +
                                                     (Convert.ToDouble(loStateledgerdt.Rows[lnI]["QTY"]) > 0 ? Convert.ToString(loStateledgerdt.Rows[lnI]["QTY"]) : "0") +
                                                     "," +
                                                     (Convert.ToDouble(loStateledgerdt.Rows[lnI]["QTY"]) < 0 ? Convert.ToString(loStateledgerdt.Rows[lnI]["QTY"]) : "0") +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["ORDER_VALUE"]) +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["CITADEL_TRADE_NO"]) +
                                                     "," +
                                                     Convert.ToString(loStateledgerdt.Rows[lnI]["CO_ID"]));
                        }
                        else
                        {
                            // Same layout as the account-type-1 line up to ORDER_VALUE.
                            loStreamwriter.WriteLine(lcTemppath + "CI0" + Convert.ToString(loStateledgerdt.Rows[lnI]["TRX_BRANCH_DP"]).Trim() + "," +
                                                          Convert.ToString(loStateledgerdt.Rows[lnI]["DEPOSITORY_PARTICIPANT_ID"]).Trim() + "," +
                                                          Convert.ToString(loStateledgerdt.Rows[lnI]["CLIENT_ACCOUNT_NUMBER"]).Trim() + "," +
                                                          Convert.ToString(loStateledgerdt.Rows[lnI]["SETTLEMENT_NO"]).Trim() + "," +
                                                          Convert.ToString(loStateledgerdt.Rows[lnI]["UCC"]).Trim() + "," +
                                                          lcTemppath + "," +
                                                          Convert.ToString(loStateledgerdt.Rows[lnI]["TRADED_QTY"]).Trim() + "," + StatusCode + "," +
                                                          Convert.ToString(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_BEFORE"]) + "," +
                                                          Convert.ToString(loStateledgerdt.Rows[lnI]["EXCHANGE_CM_ID"]) + "," +
                                                          Convert.ToString(loStateledgerdt.Rows[lnI]["QUANTITY_IN_CUSTODY_AFTER"]) + "," +
                                                          Convert.ToString(loStateledgerdt.Rows[lnI]["SECURITY_DESC"]) + "," +
                                                          (Convert.ToDouble(loStateledgerdt.Rows[lnI]["QTY"]) > 0 ? Convert.ToString(loStateledgerdt.Rows[lnI]["QTY"]) : "0") + "," +
                                                          (Convert.ToDouble(loStateledgerdt.Rows[lnI]["QTY"]) < 0 ? Convert.ToString(loStateledgerdt.Rows[lnI]["QTY"]) : "0") + "," +
                                                          Convert.ToString(loStateledgerdt.Rows[lnI]["ORDER_VALUE"]) + ",");
                        }
                    }
                }
                // Commits the in-place quantity edits, so the returned rows show as unchanged
                // rather than modified.
                loStateledgerdt.AcceptChanges();

                // The connection is closed before the writer. Closing the writer flushes the
                // buffered lines to the file.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                    loVelmera.gcConn.Close();
                if (loStreamwriter != null)
                    loStreamwriter.Close();

                // Both tables are added to a fresh DataSet. A DataTable can belong to only one
                // DataSet, and neither has been added to one before.
                loReturnds = new DataSet();
                loReturnds.Tables.Add(loStateledgerdt);
                loReturnds.Tables.Add(loAccountIgategendt);

                return loReturnds;
            }
            catch (Exception excep)
            {
                lnErrorline = 0;

                if (Regex.IsMatch(excep.StackTrace, ":line "))
                {
                    Match linenumber = Regex.Match(excep.StackTrace, ":line ");
                    if (linenumber.Index > 0)
                    {
                        Match lineDigits = Regex.Match(excep.StackTrace.Substring(excep.StackTrace.IndexOf(":line ", 0) + 6), "^\\d+");
                        int.TryParse(lineDigits.Value, out lnErrorline);
                    }
                }
                // Combines the exception message, this method's name and the parsed line number.
                loVelmera.gcErrormessage = "Error Line No : " + excep.Message + Environment.NewLine + "Error in : " + MethodBase.GetCurrentMethod().Name + " : " + lnErrorline;

                if (loVelmera.gcConn.State == ConnectionState.Open)
                    loVelmera.gcConn.Close();
                // The log receives the user id joined to the login IP address, and lcLogpath,
                // which holds whichever SQL text was built last.
                loVelmera.WriteToErrorLog("CI FILE GENERATION", excep.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcLogpath);
                // Releases the file handle if the writer was opened. Lines written before the
                // exception stay in the file.
                if (loStreamwriter != null)
                    loStreamwriter.Close();
                return null;
            }

        }
    }
}
