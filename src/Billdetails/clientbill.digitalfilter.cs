/*
 * Builds and runs an Oracle query that lists post-dated and cash-on-delivery payment rows for one
 * firm. The rows are narrowed by client ranges, caller-supplied SQL fragments, branch lists and
 * optional bounced or failure conditions, then copied into the column layout of the multiple-KYC
 * view. Billdetaildigfilter expects loVelmera's connection to be open already, reads firm, branch
 * and filter flags from that shared object, and stores both its status text and its data adapter
 * back on it. For each payment it builds a PDF path from the row keys and the transaction date,
 * and records whether that file exists. On any failure it returns null with the reason in
 * gcErrormessage.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using Velmera;
using System.Windows;
using System.IO;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;




namespace Billdetails
{
  public partial class clientbill
    {

        /// <summary>
        /// tcClientfilter, tcDigitalfilter and tcBillfilter are raw SQL fragments spliced into the
        /// query. The last two are appended after existing conditions, so they must either be empty
        /// or begin with a connective such as " and ". tcFilepath is prefixed to every file path
        /// with no separator added, so it must end with one.
        /// </summary>
        public DataTable Billdetaildigfilter(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria,
          string tcBillfilter, string tcBackend, Velmera.branomex loVelmera, string tcStartclientcode,
          string tcEndclientcode, string tcStartclientname, string tcEndclientname,string tcClientfilter,int tnPrintbouncedcontract,
          int tnOnlyfailures,string tcDigitalfilter,string tcFilepath, DateTime tdTransactiondate)
        {
            string lcSqlcmd = string.Empty;
            string lcSqlwhere;
            DataTable aro;
            string lcSubbranchclause, lcCurdealerclause;
            int lnI;
            string lcBouncedclause, lcFailureclause, lcStatusclause;
            DataTable tempdatatable;
            int i;
            string lcFile;
            DataRow rows;
            int ln_Err;
            try
            {
                #region
                // The method never opens the connection itself, so the caller must open it first.
                // This check has nothing to close because the connection is not open.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection failed with server!!!";
                    return null;
                }
                // Refuses to run in a 32-bit process on a 64-bit OS, closing the connection before
                // returning null.
                if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
                {
                    loVelmera.gcErrormessage = " This reports cannot be proceed under 32-bit (x86) platform";
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                    return null;
                }
                // tcBillfilter is later appended to the WHERE clause unconditionally, so a null or
                // empty value is rejected here instead.
                if (string.IsNullOrEmpty(tcBillfilter))
                {
                    loVelmera.gcErrormessage = "Please select a filter condition..!!";
                    if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                    return null;
                }
                #endregion

                // lcSqlwhere collects optional conditions, each starting with " and ", so it can
                // follow the fixed presentationdate condition directly.
                lcSqlwhere = string.Empty;
                #region
                if (tcClientfilter.Trim() != string.Empty)
                {
                    // Each "^^" in the client filter is turned into a single quote before
                    // splicing. The same fragment is repeated inside the bounced and failure
                    // clauses.
                    lcSqlwhere = lcSqlwhere + " and (" + tcClientfilter.Replace("^^", "'") + ")";
                }
                // A range is applied only when both bounds are given; a single bound adds nothing.
                // Embedded quotes are doubled, and the bounds are compared as given against the
                // uppercased column.
                if (!string.IsNullOrEmpty(tcStartclientcode))
                {
                    if (!string.IsNullOrEmpty(tcEndclientcode))
                    {
                        lcSqlwhere = lcSqlwhere + " and upper(ldm.clientcode) between '" + tcStartclientcode.Replace("'", "''") + "' and '" + tcEndclientcode.Replace("'", "''") + "'";
                    }
                }
                if (!string.IsNullOrEmpty(tcStartclientname))
                {
                    if (!string.IsNullOrEmpty(tcEndclientname))
                    {
                        lcSqlwhere = lcSqlwhere + " and upper(ldm.clientname) between '" + tcStartclientname.Replace("'", "''") + "' and '" + tcEndclientname.Replace("'", "''") + "'";
                    }
                }
                #endregion


                aro = new DataTable();
                lcSubbranchclause = "";
                lcCurdealerclause = "";
                lnI = 0;
                // Branch restrictions apply only when gcBranchid starts with "C" and is not "C00".
                // Any other branch ID leaves both clauses empty, so no branch condition is added.
                if (loVelmera.gcBranchid.Substring(0, 1) == "C")
                {
                    #region
                    if (loVelmera.gcBranchid != "C00")
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            lnI = 0;
                            // The IN list starts with an empty-string entry so every code can be
                            // prefixed with a comma, and the loop stops at the first blank entry.
                            // For example, with gaSubbranchho {"B1","B2",""}, B1 is added and the
                            // next entry is not blank. B2 is added, the next entry is blank, so
                            // "))" closes the list and the loop breaks, giving " and (ldm.bhocode
                            // in ('','B1','B2'))". With {"B1"} the last-element branch closes the
                            // list instead.
                            lcSubbranchclause = " and (ldm.bhocode in (''";
                            for (lnI = 0; lnI <= loVelmera.gaSubbranchho.Length - 1; lnI++)
                            {
                                lcSubbranchclause = lcSubbranchclause + ",'" + loVelmera.gaSubbranchho[lnI] + "'";
                                if ((lnI + 1) <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                    {
                                        lcSubbranchclause += "";
                                    }
                                    else
                                    {
                                        lcSubbranchclause += "))";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcSubbranchclause += "))";
                                }
                            }

                            // When any listed filter flag is 1, a second bhocode IN list built
                            // from gaSubbranchcode is ANDed with the first, so a row must match
                            // both lists. It follows the same leading-empty-entry and
                            // stop-at-blank rules.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                lnI = 0;
                                lcCurdealerclause += " and (ldm.bhocode in (''";
                                for (lnI = 0; lnI <= loVelmera.gaSubbranchcode.Length - 1; lnI++)
                                {
                                    // Every branch of this chain appends the current code once,
                                    // except the cross-dealer branch, which appends it twice.
                                    // Inside an IN list a repeated value selects the same rows.
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcCurdealerclause = lcCurdealerclause + ",'" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcCurdealerclause = lcCurdealerclause + ",'" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcCurdealerclause = lcCurdealerclause + ",'" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcCurdealerclause = lcCurdealerclause + ",'" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        lcCurdealerclause = lcCurdealerclause + ",'" + loVelmera.gaSubbranchcode[lnI] + "','" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcCurdealerclause = lcCurdealerclause + ",'" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcCurdealerclause = lcCurdealerclause + ",'" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else
                                    {
                                        lcCurdealerclause = lcCurdealerclause + ",'" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    if ((lnI + 1) <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcCurdealerclause += "";
                                        }
                                        else
                                        {
                                            lcCurdealerclause += "))";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcCurdealerclause += "))";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without sub-head-office mode, the restriction is a single equality
                            // between the uppercased bhocode and gcBranchcode.
                            lcSubbranchclause = lcSubbranchclause + " and upper(ldm.bhocode) = '" + loVelmera.gcBranchcode + "'";
                        }
                    }
                    #endregion
                }
                // For any other tnAngleselection, lcSqlcmd stays empty. The sign is ignored only
                // here: -4 passes this check, but the exact "== 4" tests below skip the extra
                // column and the deposit condition for it.
                if (Math.Abs(tnAngleselection) == 1 || Math.Abs(tnAngleselection) == 4)
                {
                    lcStatusclause = string.Empty;
                    // When both tnPrintbouncedcontract and tnOnlyfailures are 1, this bounced
                    // branch is taken and the failure branch is not.
                    if (tnPrintbouncedcontract == 1)
                    {
                        // lcBouncedclause keeps two kinds of contracts. The first is approved
                        // contracts, or unauthorised LEASE contracts, whose status is C and hold
                        // status is N, with nulls counted as those values. The second is contracts
                        // whose status is '*' or '#'.
                        lcBouncedclause = " and ((((upper(ldm.DataAuthsta) = 'APPROVED' or (upper(ldm.DataAuthsta) = 'UNAUTHORISED' and upper(ldm.applmode)='LEASE')) and coalesce(ldm.status,'C')='C' and coalesce(ldm.holdstatus,'N')='N') or (coalesce(status,' ') in ('*','#'))) " + (tcClientfilter.Trim() != string.Empty ? " and (" + tcClientfilter.Replace("^^", "'") + ")" : "") + ")";
                        // The clause ORs two groups. The first is clients with a DRW power of
                        // attorney whose relationship is CLIENT or SLF. The second is web-entered
                        // contracts with norefund 'BD' whose client has a DRW power of attorney of
                        // any relationship. In both groups tcDigitalfilter goes inside the
                        // subquery and lcBouncedclause outside it.
                        lcStatusclause += " and ((ldm.clientcode in (select distinct po.clientcode from ivmultipoa po";
                        lcStatusclause = lcStatusclause + " where po.firmnumber='" + loVelmera.gcFirmnumber + "'";
                        lcStatusclause += " and upper(po.poatype)='DRW'";
                        lcStatusclause += " and (po.relationship='CLIENT' or po.relationship='SLF')";
                        lcStatusclause = lcStatusclause + tcDigitalfilter + ")" + lcBouncedclause;
                        lcStatusclause += ")";
                        lcStatusclause += " or (ldm.sourceofentrycode='WEB' and ldm.norefund='BD'";
                        lcStatusclause = lcStatusclause + " and ldm.clientcode in (select distinct po.clientcode from ivmultipoa po where po.firmnumber='" + loVelmera.gcFirmnumber + "' and upper(po.poatype)='DRW'";
                        lcStatusclause = lcStatusclause + tcDigitalfilter + ")" + lcBouncedclause;
                        lcStatusclause += "))";
                    }
                    else if (tnOnlyfailures == 1)
                    {
                        // The failure clause keeps only the web-entered, norefund 'BD' group,
                        // applying the same contract-status rules as lcBouncedclause.
                        lcFailureclause = " and ((((upper(ldm.DataAuthsta) = 'APPROVED' or (upper(ldm.DataAuthsta) = 'UNAUTHORISED' and upper(ldm.applmode)='LEASE')) and coalesce(ldm.status,'C')='C' and coalesce(ldm.holdstatus,'N')='N') or (coalesce(status,' ') in ('*','#'))) " + (tcClientfilter.Trim() != string.Empty ? " and (" + tcClientfilter.Replace("^^", "'") + ")" : "") + ")";
                        lcStatusclause += " and ((ldm.clientcode in (select distinct po.clientcode from ivmultipoa po";
                        lcStatusclause = lcStatusclause + " where po.firmnumber='" + loVelmera.gcFirmnumber + "' and upper(po.poatype)='DRW'";
                        lcStatusclause = lcStatusclause + tcDigitalfilter + ") and ldm.norefund='BD'";
                        lcStatusclause = lcStatusclause + " and ldm.sourceofentrycode='WEB'" + lcFailureclause + "))";
                    }

                    // The payment, contract and product columns selected here are read by name in
                    // the row-copy loop below; name2 falls back from the payment's transactionid
                    // to the BEN1 name row.
                    lcSqlcmd = "select ldm.firmnumber,ldm.financialyear,ldm.bhocode,'Client' as relationship";
                    lcSqlcmd = lcSqlcmd + ",ldm.clientcode clientcode,ldm.clientname clientname";
                    lcSqlcmd = lcSqlcmd + ",ldm.emailaddress1,ldm.phonenum1,coalesce(cob.transactionid,ban2.name2) as name2";
                    lcSqlcmd = lcSqlcmd + ",upper(cob.transtype) transtype,cob.presentationdate paymentdate,cob.bank_account_no bankaccount,cob.chequenumber,cob.chequedate,cob.https httputserveraddress,cob.lastmonth yearandmonth,cob.monthendtype,cob.https";
                    lcSqlcmd = lcSqlcmd + ",cob.pr_amount amount,cob.dep_amount depositsettelmentamount,cob.transactionid,ld.productcode,ld.productdesc productname,ld.unitname,ldm.branchcode,ldm.instructionnumber,ldm.lasaccountnumber";
                    lcSqlcmd = lcSqlcmd + ",ldm.nationality,ldm.repaymentmethod,ldm.loansanctiondate";


                    // Angle 4 adds an empty datesettlementamount column. The output rows below
                    // never read it.
                    if (tnAngleselection == 4)
                    {
                        lcSqlcmd = lcSqlcmd + ",'' as datesettlementamount";
                    }
                    // Payment rows are first restricted to the firm in a subquery, then matched to
                    // the contract master on six key columns, where a null contract business type
                    // is compared as a single space.
                    lcSqlcmd = lcSqlcmd + " from (select * from dataentry.CO_PAYMENTDETAILS where firmnumber = '" + loVelmera.gcFirmnumber + "') cob";
                    lcSqlcmd = lcSqlcmd + " join dataentry.LD_MASTER ldm on (ldm.firmnumber=cob.firmnumber and ldm.financialyear=cob.financialyear and ldm.branchcode=cob.branchcode and ldm.instructionnumber=cob.instructionnumber and ldm.lasaccountnumber=cob.lasaccountnumber and coalesce(ldm.businesstype,' ')=cob.BUSINESSTYPE)";
                    // Left joins keep payments that have no BEN1 name row or no product
                    // description. The description is matched on the contract's bhocode, not its
                    // branchcode.
                    lcSqlcmd = lcSqlcmd + " left join dataentry.CORP_name_ind ban2 on (cob.firmnumber=ban2.firmnumber and cob.financialyear=ban2.financialyear and cob.branchcode=ban2.branchcode and cob.instructionnumber=ban2.instructionnumber and cob.lasaccountnumber=ban2.lasaccountnumber and coalesce(cob.businesstype,' ')=ban2.businesstype and cob.transactionid=ban2.transactionid and upper(trim(ban2.relationshiptype))='BEN1')";
                    lcSqlcmd = lcSqlcmd + " left join armasters.LD_DESCRIPTION ld on (ld.firmnumber = ldm.firmnumber and ld.branchcode=ldm.bhocode and ld.categorycode = ldm.categorycode and ld.subcategorycode=ldm.subcategorycode and ld.productcode = ldm.productcode and ld.unitcode=ldm.unitcode and ld.colourcode=ldm.colourcode)";
                    // Only payments presented on or before the database server's current date are
                    // fetched.
                    lcSqlcmd = lcSqlcmd + " where cob.presentationdate <= sysdate" + lcSqlwhere;
                    // Angle 4 further keeps only payments without a recorded deposit: a zero or
                    // null deposit amount, or a missing deposit date.
                    if (tnAngleselection == 4)
                    {
                        lcSqlcmd = lcSqlcmd + " and (coalesce(cob.dep_amount,0) = 0";
                        lcSqlcmd = lcSqlcmd + " or cob.depdate is null";
                        lcSqlcmd = lcSqlcmd + ")";
                    }
                    // lcStatusclause is appended only when one of the two flags is 1; when neither
                    // is set it stays empty.
                    if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
                    {
                        lcSqlcmd = lcSqlcmd + " " + lcStatusclause;
                    }
                    // Only uncancelled cheques in the three listed statuses are kept; the bill
                    // filter and both branch clauses follow, and each must supply its own leading
                    // " and ".
                    lcSqlcmd = lcSqlcmd + " and upper(cob.chequestatus) in ('AUTO BOUNCED', 'NORMAL', 'STOPPED') and cob.cancelstatus='N'";
                    lcSqlcmd = lcSqlcmd + tcBillfilter + lcSubbranchclause + lcCurdealerclause;
                    lcSqlcmd = lcSqlcmd + " and (cob.transtype in ('PDC','COD'))";
                    // Only "Name" sorts by client name; any other value, null included, falls to
                    // the default and sorts by client code.
                    switch (tcOrdercriteria)
                    {
                        case "Name":
                            {
                                lcSqlcmd = lcSqlcmd + " order by ldm.clientname";
                                break;
                            }
                        case "ClientCode":
                            {
                                lcSqlcmd = lcSqlcmd + " order by ldm.clientcode";
                                break;
                            }
                        default:
                            {
                                lcSqlcmd = lcSqlcmd + " order by ldm.clientcode";
                                break;
                            }
                    }
                }


                // The adapter is stored on loVelmera and replaced by the next query. Fill returns
                // the number of payment rows loaded into aro.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcmd, loVelmera.gcConn);
                int ln_TransCount = loVelmera.moDataadapter.Fill(aro);
                tempdatatable = new DataTable();

                #region
                // The condition "1=2" matches no rows, so this Fill loads only the view's column
                // schema into tempdatatable. The result is an empty template with the output
                // layout.
                lcSqlcmd = " select firmnumber,clientcode,clientname,nationality,registeredaddress,supportingfile,supportingfilename" +
                              ",fathername,address,place,housenumber,street,taluk,pincode,apartment,skyscapercomplex,building,blocktype,colony,locality,district,townname,latitude,longitude,statename,countryname,adhaarifnotpresent,"+
                              " phonenum1,phonenum2,phonenum3,urlslink,emailaddress1,emailaddress2,circle,linktype,clientbirthday,panno" +
                              ",financialyear,instructionnumber,lasaccountnumber,bhocode,transactiondate,chequenumber,ifscissuingbank,repaymentmethod,loansanctiondate" +
                              ",transactionid,printflag,presentationdate,transactionamount,transtype,filequalityflag from dataentry.cv_ivmultiplekyc_all";
                                lcSqlcmd = lcSqlcmd + " where 1=2 order by clientname";

                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcmd, loVelmera.gcConn);
                int ln_custCount= loVelmera.moDataadapter.Fill(tempdatatable);
                #endregion
                #region
                // One output row is built per fetched payment, in the order set by the query's
                // ORDER BY.
                for (i = 0; i <= aro.Rows.Count - 1; i++)
                {
                    lcFile = string.Empty;
                    // Example: with tcFilepath "root/", clientcode " ABC ", bankaccount "12",
                    // chequenumber "7" and instructionnumber "9", the path is "root/ABC/12/7/"
                    // followed by tdTransactiondate as ddMMyyyy and then "/9.pdf". Every row uses
                    // the tdTransactiondate argument, not the payment's own date.
                    lcFile = tcFilepath + "" + Convert.ToString(aro.Rows[i]["clientcode"]).Trim() + "/" + Convert.ToString(aro.Rows[i]["bankaccount"]).Trim() + "/" + Convert.ToString(aro.Rows[i]["chequenumber"]) + "/" + tdTransactiondate.ToString("ddMMyyyy") + "/" + Convert.ToString(aro.Rows[i]["instructionnumber"]).Trim() + ".pdf";

                    rows = tempdatatable.NewRow();
                    // firmnumber and financialyear come from the session object rather than the
                    // fetched row. bhocode, supportingfilename and ifscissuingbank are set to
                    // empty strings.
                    rows["firmnumber"] = loVelmera.gcFirmnumber;
                    rows["financialyear"] = loVelmera.gcFinancialyear;
                    rows["instructionnumber"] = aro.Rows[i]["instructionnumber"];
                    rows["lasaccountnumber"] = aro.Rows[i]["lasaccountnumber"];
                    rows["bhocode"] = "";
                    rows["transactiondate"] = tdTransactiondate;
                    rows["clientcode"] = aro.Rows[i]["clientcode"];
                    rows["nationality"] = aro.Rows[i]["nationality"];
                    rows["chequenumber"] = aro.Rows[i]["chequenumber"];
                    rows["supportingfile"] = lcFile;
                    rows["supportingfilename"] = "";
                    rows["ifscissuingbank"] = "";
                    rows["repaymentmethod"] = aro.Rows[i]["repaymentmethod"];
                    rows["loansanctiondate"] = aro.Rows[i]["loansanctiondate"];
                    rows["transactionid"] = aro.Rows[i]["transactionid"];
                    rows["printflag"] = 0;
                    // The query aliases paymentdate and amount map onto the view's
                    // presentationdate and transactionamount columns.
                    rows["presentationdate"] = aro.Rows[i]["paymentdate"];
                    rows["transactionamount"] = aro.Rows[i]["amount"];
                    rows["transtype"] = aro.Rows[i]["transtype"];

                    // The flag reflects whether the file exists when this loop runs; the path is
                    // resolved by the running process.
                    if (System.IO.File.Exists(lcFile))
                    {
                        rows["filequalityflag"] = @"Exists";
                    }
                    else
                    {
                        rows["filequalityflag"] = @"Missing";
                    }

                    tempdatatable.Rows.Add(rows);
                }


                // The connection is closed after both fills, so a later call needs the caller to
                // reopen it.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // gcErrormessage also carries success status, here the count of fetched payment
                // rows.
                loVelmera.gcErrormessage = "Total Records fetched " + aro.Rows.Count.ToString();
                // DefaultView.ToTable builds a new table from the view. No sort or filter is set,
                // so it holds the same rows in the same order.
                return tempdatatable.DefaultView.ToTable();
                #endregion
            }

            catch (Exception ex)
            {
                #region Error Handling
                // ln_Err stays 0 when the stack trace has no ":line " marker, which happens when
                // line information is unavailable.
                ln_Err = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out ln_Err);
                    }
                }
                // The message combines the exception text, the method name as the error code, and
                // the parsed line number.
                loVelmera.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + @"ErrorCode : " + MethodBase.GetCurrentMethod().Name + @", LineNo : " + ln_Err;
                // The connection is closed here as well, so every path that fails after the first
                // check leaves it closed.
                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                // The user field is gcUserid joined directly to gcLoginipaddress. The logged SQL
                // is whatever lcSqlcmd held at failure: the payment query, the schema query, or an
                // empty string if neither was built yet.
                loVelmera.WriteToErrorLog("Error loading " + MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlcmd);
                // Callers must treat null as failure and read gcErrormessage for the reason.
                return null;
                #endregion
            }
        }
    }
}
