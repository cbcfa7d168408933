/*
 * Builds and runs one Oracle report query over lending, collateral, insurance and vehicle tables
 * and returns the rows as a DataTable. Three pieces are prepared before the query text. The first
 * is a branch condition whose values are bound as named parameters on loCmd. The second is a block
 * of account-level outer joins. The third is a date condition chosen by tcCollateralstatus.
 * tnAngleselection equal to 1 selects the first of two long select statements and any other value
 * selects the second; both end with the same WHERE 1 = 1 tail. The shared Velmera.branomex object
 * supplies the open connection, the filter flags and arrays and the firm number, and it receives
 * the adapter and any error message.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using Velmera;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System.Data.SqlClient;
using Microsoft.VisualBasic.CompilerServices;
using Oracle.ManagedDataAccess.Client;

namespace AldeRia
{
	public partial class branomex
	{
        /// <summary>
        /// Returns the filled table, which may have no rows. Returns null, with the reason in
        /// gcErrormessage, when gcConn is not open, when a 32-bit process runs on a 64-bit OS, or
        /// when anything throws.
        /// </summary>
        public DataTable getCollateraldetails(int tnAngleselection, string tcMainstring, string tcSubstring, string tcCollateralstatus, int tnEntiredates, DateTime tdStartdate, DateTime tdEnddate, Velmera.branomex loVelmera)
        {
            // Declared outside the try so the catch block can log the query text built so far.
            string lcsasqry5 = string.Empty;

            try
            {
                // The connection check comes first, so a closed connection is reported even on a
                // mismatched platform. This exit does not touch the connection.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Database connection not found";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused, and the open connection is closed
                // before returning null.
                if (Environment.Is64BitOperatingSystem && (Environment.Is64BitProcess == false))
                {
                    loVelmera.gcErrormessage = "For 64-bit operating system the process should be set to 64-bit";
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                // Parameters are collected on this command while the branch condition is built,
                // and the text is attached only at the end. Binding by name lets one parameter
                // serve every placeholder that carries its name, which the cross dealer filter
                // relies on.
                OracleCommand loCmd = new OracleCommand();
                loCmd.BindByName = true;

                // Stays empty when gcBranchid does not start with 1 or is exactly 100, so the
                // report is then not filtered by branch.
                string lcBranchcondition;
                lcBranchcondition = string.Empty;

                // An empty gcBranchid makes Substring throw, which lands in the catch block.
                if (loVelmera.gcBranchid.Substring(0,1) == "1")
                {
                    if (loVelmera.gcBranchid != "100")
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            // The same counter drives both loops, so each loop resets it in its
                            // own header.
                            int i;
                            // Example: gaSubbranchho {B1, B2, blank} adds pHo0 = B1 and pHo1 = B2
                            // and gives AND ( a.BRANCHCODE = :pHo0 or a.BRANCHCODE = :pHo1). After
                            // B2 the next slot is blank, so the group closes and the loop stops.
                            lcBranchcondition = " AND (";
                            for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
                            {
                                // Each parameter is added before its placeholder is written, so
                                // every :pHo name in the text has a value. The blank entry that
                                // stops the loop gets neither a parameter nor a placeholder.
                                loCmd.Parameters.Add(new OracleParameter("pHo" + i, loVelmera.gaSubbranchho[i]));
                                lcBranchcondition = lcBranchcondition + " a.BRANCHCODE = :pHo" + i;
                                // The group closes at the last slot or just before the first blank
                                // entry after the current one. The current entry is written even
                                // if it is blank itself.
                                if (i + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcBranchcondition += " or";
                                    }
                                    else
                                    {
                                        lcBranchcondition += ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcBranchcondition += ")";
                                }
                            }
                            // When any of the eight filter flags is 1, a second AND group over
                            // gaSubbranchcode follows. The if-chain picks one column per call, in
                            // this order: family, subfamily, dealer, current dealer, cross dealer,
                            // team leader, introducer, and a.BROKERID for everything else,
                            // including the relationship flag.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1
                                || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1
                                || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                // The second group is joined to the branch group with AND, so a
                                // row must satisfy both lists.
                                lcBranchcondition += " AND (";
                                for (i = 0; i <= loVelmera.gaSubbranchcode.Length - 1; i++)
                                {
                                    // One :pCode parameter is added per entry, numbered by
                                    // position, whichever column it is later compared with.
                                    loCmd.Parameters.Add(new OracleParameter("pCode" + i, loVelmera.gaSubbranchcode[i]));
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        // Family and subfamily compare the same column,
                                        // CUSTOMER.CUSTOMERID, which the query outer-joins from
                                        // L5.CUSTOMERID.
                                        lcBranchcondition = lcBranchcondition + " CUSTOMER.CUSTOMERID = :pCode" + i;
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcBranchcondition = lcBranchcondition + " CUSTOMER.CUSTOMERID = :pCode" + i;
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        // Dealer compares the customer id on L4, the table that
                                        // also supplies the Employee ID column.
                                        lcBranchcondition = lcBranchcondition + " L4.CUSTOMERID = :pCode" + i;
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcBranchcondition = lcBranchcondition + " a.CurDEALERID = :pCode" + i;
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // Both alternatives use the same :pCode name, and name
                                        // binding lets the single parameter fill both. The group's
                                        // parentheses keep these or terms inside the AND group.
                                        lcBranchcondition = lcBranchcondition + " L4.CUSTOMERID = :pCode" + i + " or a.CurDEALERID = :pCode" + i;
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        // Team leader and introducer compare the L2 and L3
                                        // customer ids, both of which are outer-joined on the
                                        // lease number.
                                        lcBranchcondition = lcBranchcondition + " L2.CUSTOMERID = :pCode" + i;
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcBranchcondition = lcBranchcondition + " L3.CUSTOMERID = :pCode" + i;
                                    }
                                    else
                                    {
                                        lcBranchcondition = lcBranchcondition + " a.BROKERID = :pCode" + i;
                                    }
                                    // Uses the same closing rule as the branch group.
                                    if (i + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcBranchcondition += " or";
                                        }
                                        else
                                        {
                                            lcBranchcondition += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchcondition += ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without a sub-head-office list, one pBranchcode parameter restricts
                            // a.BRANCHCODE to gcBranchcode.
                            loCmd.Parameters.Add(new OracleParameter("pBranchcode", loVelmera.gcBranchcode));
                            lcBranchcondition = " AND a.BRANCHCODE = :pBranchcode";
                        }
                    }

                }
                // These outer joins on I.ACCOUNTNO supply columns that both select lists read,
                // such as loan.cl_dt, BAD_DEBT.BOOKVALUE, FEEAMOUNT.AMOUNT, COMMUNICATION.TAGNAME,
                // USR.DESCRIPTION, Bill_ref.SALE_INVOICE and the Para4, Para5 and SALEVehicleSold
                // headers, so they must stay in both queries. The trailing space keeps the
                // appended WHERE separate.
                string lcAccountjoins = " LEFT OUTER JOIN LOAN ON LOAN.ACCOUNTNO = I.ACCOUNTNO LEFT OUTER JOIN BAD_DEBT ON BAD_DEBT.ACCOUNTNO = I.ACCOUNTNO LEFT OUTER JOIN FEEAMOUNT ON FEEAMOUNT.ACCOUNTNO = I.ACCOUNTNO"
                    + " LEFT OUTER JOIN COMMUNICATION ON COMMUNICATION.ACCOUNTNO = I.ACCOUNTNO LEFT OUTER JOIN USR ON USR.ACCOUNTNO = I.ACCOUNTNO LEFT OUTER JOIN BILL_REF ON BILL_REF.ACCOUNTNO = I.ACCOUNTNO"
                    + " LEFT OUTER JOIN SALEVEHICLESOLD ON SALEVEHICLESOLD.ACCOUNTNO = I.ACCOUNTNO LEFT OUTER JOIN PARA4 ON PARA4.ACCOUNTNO = I.ACCOUNTNO LEFT OUTER JOIN PARA5 ON PARA5.ACCOUNTNO = I.ACCOUNTNO ";
                DataTable loDt;
                loDt = new DataTable();
                // Filled by the switch below; it stays empty when no date filter applies.
                string lcdatecondition = string.Empty;
                // The status is trimmed but compared case-sensitively, so all or exit fall through
                // to the default case. Dates are written into the SQL as quoted dd-MMM-yyyy text
                // rather than as parameters. The database must therefore convert that text under
                // its session date settings, and the month abbreviation comes from the current
                // culture.
                switch (tcCollateralstatus.Trim())
                {
                    // All keeps collateral approved by the end date whose LPADATE lies in the
                    // inclusive start-to-end range; tnEntiredates is not consulted.
                    case "All":
                        lcdatecondition = " AND ( i.APPROVALDATE <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "') ";
                        lcdatecondition = lcdatecondition + " AND i.LPADATE >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";
                        lcdatecondition = lcdatecondition + " AND i.LPADATE <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "' ";
                        break;
                    // Exit filters on TERMINATIONDATE within the inclusive range, again regardless
                    // of tnEntiredates.
                    case "Exit":
                        lcdatecondition = lcdatecondition + " AND i.TERMINATIONDATE >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";
                        lcdatecondition = lcdatecondition + " AND i.TERMINATIONDATE <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "' ";
                        break;
                    // Any other status filters LPADATE by the range only when tnEntiredates is 0.
                    // Any other value of tnEntiredates leaves the condition empty, so no date
                    // restriction applies.
                    default:
                        if (tnEntiredates == 0)
                        {
                            lcdatecondition = lcdatecondition + " AND i.LPADATE >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "' ";
                            lcdatecondition = lcdatecondition + " AND i.LPADATE <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "' ";
                        }
                        break;
                }
                if (tnAngleselection == 1)
                {
                    // The collateral package and employment review columns both return No for a
                    // fixed cover type id or for a No description, and Yes otherwise; the
                    // employment review also matches that description in any letter case. When L7
                    // has no row, its DELETEFLAG is null and fails the '0' test, so suspension
                    // shows Y with a null date. CREDITHEADER, ADDBILLREFERALHEADER and
                    // CREDITVALIDATION are the constants A, B and C on every row. Negotiated
                    // Interest Rate A multiplies the joined ANGLEID by 100, so 0.05 shows 5 and a
                    // missing link shows 0. B is the unscaled maximum over all CAH negotiated rows
                    // and is the same on every row.
                    lcsasqry5 = " select "
                    + " L1 .TOP AS \"Product ID\", "
                    + " L1 .DIVISION AS \"Product Name\","
                    + " L1 .SFAMILY AS \"Product SubType\", "
                    + " L1 .FAMILY AS \"Product Type\", "
                    + " INS.ANGLE AS \"Top_Up as a % for Colletral package\", "
 
                    + "  ( CASE WHEN INSURTYPES.INSURANCETYPESID ='86' THEN 'No' "
                    + "	WHEN INSURTYPES.INSURANCETYPESDESC ='No' THEN 'No'"
                    + "	ELSE 'Yes' END ) AS \"Colletral Package Yes or No\", "

                    + "L2.ULTITLE AS \"Policy/Team Leader\", "
                    + "L3.CUSTOMERID AS \"fix charge amount to introducer Level analysis\","
                    + "L3.CUSTOMERNAME AS \"Introducer Name\", "
                    + "L1 .TOP2 AS \"Lender ID\", "
                    + "L1 .INVESTOR AS \"Lender Name\", "
                    + "L1 .TOP1 AS \"Distributor ID\","
                    + "L1 .DISTRIBUTOR AS \"Distributor Name\","
                    + "L1 .DISTRIBUTORTYPE AS \"Distributor Type\","
             
                    + "L1 .BRANCHCODE  AS \"Area Team\", "
                    + "L1 .BRANCH AS \"Area Team Name\", "
                    + "L1 .BRANCHR AS \"Branch\","
                    + "L4 .CUSTOMERID AS \"Employee ID\","
                    + "L4 .CUSTOMERNAME AS \"Employee Name\", "
                    + "L5 .CODE AS \"Source\", "
                    + "L5 .SOURCEDESC AS \"Source Description\", "
                    + "L6 .DEFVALUE5 AS \"Origination Data\","                   
                    + "L8 .DEFVALUE1 AS \"Reason Description\", "    
                    + "(case when INSURTYPES.INSURANCETYPESID ='86' then 'No' when UPPER( INSURTYPES.INSURANCETYPESDESC) ='NO' THEN 'No' ELSE 'Yes' END  )AS \"Employment Status Review\", "
                    + "( CASE WHEN L7.DELETEFLAG ='0' THEN 'N' ELSE 'Y' END ) AS \"Account Processing Suspended\" ,"
                    + "( CASE WHEN L7.DELETEFLAG ='0' THEN NULL ELSE L7.HISTDATE END ) AS \"Account Processing Suspended_Date \" , "
                  
                    + " 'A' AS CREDITHEADER ,"
                    + "a.branchcode as  \"Area Team ID\", "
                     + "a.branchdesc AS \"Area Team Name_A \", "
                    + " i.lpadate AS \"CAH Start Date\" "
                    + ",'B' AS ADDBILLREFERALHEADER, "
                    + " 'C' AS CREDITVALIDATION ,"
                    + "I.LENDCODE AS  \"FUNDER_CODE\",INVESTOR.investor_descr AS \"FUNDER_DESC\","
                    + "i.LEND_CAT AS \"CATECORY_CODE\",LENCAT.LENCAT_DESCR AS \"CATOGERY_DESCRIPTION\", "
                    + "(K.CUSTOMERTYPECODEVALUE)  AS \"ENTITY_Type\", "
                    + "(I.LENDPLANPERC) AS \"CAH_FUNDING_%\", "
                    + "I.LPADATE AS \"CAH  INSTALLMENT_START_DATE\", "
                    + "i.LrdDate as Abwriteoffdate,"
                    + "A. ACCOUNTNO AS \"CAH_CUSTOMER REFNO\","
                    + "I.INVESTORREFNO AS \"FUNDER__REFNO\", "
                    + "ACCSTS.ACCSTSDESC AS \"ACCOUNT_STATUS\", "
                    + "ACCTYP.ACCTYPDESC AS \"ACCOUNT_SUBSTATUS\", "
                    +"(CASE WHEN ACCSTS.ACCSTSID=1 THEN (CASE WHEN para.PARAHEADER='Accrual' THEN 'Live'  WHEN para.PARAHEADER='Non-accrual'THEN 'Bad -Debt' ELSE '' END) ELSE '' END) as \"ACCOUNT_SUBSTATUS\","
                    + "TERMINATEREASON.PARADETAILVALUE AS \"Account Closure/Termination Reason\","
                    + "ACCTYP.ACCTYPDESC AS \"Account Status\","
                    + "(case when TERMTRIGGER.PARADETAILVALUE in ('User - Customer Requested Early Settlement','User – Closed in Advance of Payout','User – Early Settlement Exception','User – Seized/Held','User - Bankruptcy','User - 909 Handback & Closure') then GLPAYMENT.ENTRYDATE "
                    + "When TERMTRIGGER.PARADETAILVALUE in ('System – Completed Payout','User - Death of AH Customer') then STATUSHISTORY.HISTDATE else null end) AS \"CAH Closure Date \", "
                    + "loan.cl_dt AS \"Closure date from the Loanbook\", "
                    + "BAD_DEBT.BOOKVALUE AS \"Net Book Value \"," 
                    + "obj_insurv  AS \"Assured Amount \"," 
                    + "NVL(legacy_system,0) AS \"Has a prior system transferred in this contract (Legacy) YES/NO\", "
                    + "Legacy_system AS \"Was the legacy system prior to going live with the Northgate Lending IPA?/YES/NO\", "
                    + "X. insprem AS \"Premium amount charged to the Customer\", "
                    + "(select   count(* ) from insurauth where insurauth.accountno = I.ACCOUNTNO) AS \"Number of collateral available on the agreement at origination. Excluding any replacements.\", "
                    + " ((D.TENORVALUE)||' '||INITCAP(D.TENOR))AS \"COOLING OFF PERIOD\", "
                    + "(case INSSTLV.INSTLCALCCODE  when 1 then 'Upfront'  else 'Added to the negotiated interest rate applied to the Principal element of the Monthly repayment Amount and continues to be charged for the full term of the Account' end)  AS \"Single Premmium Deduction\","
                    + " L9.DESCRIPTION AS POLICYID,L9.DATE_FROM AS POLICYDATE, L9.STATUS POLICYSTATUS,"
                    + " (select count(*)  from insurauth where  insurauth.accountno = I.ACCOUNTNO) as \"Total No of Insurance Covered - A by Account No\","
                    + " (select count(*)  from insurauth where  insurauth.insurcode = I.UINSURCODE) as \"Total No of Insurance Covered - B by CAH Collateral Code\","
                    + " INSURTYPES.DESCRIPTION AS \"CTPI_Insurer Name\","
                    + " INSURTYPES1.DESCRIPTION AS \"Comprehensive_Insureres Name\","
                    + " INSSTLV.ALPHADESC AS \"Premium Payable Method\",  "
                    + "( case when  L6.CHAR_1V_4  ='Prime' then L6.CHAR_1V_4 ELSE 'Non Prime' END) AS \"Account risk classification - prime booking\", "  
                    + "NVL(FN_INLS_TERMLINKAGE.ANGLEID,0)*100 AS \"Negotiated Interest Rate *A \", "

                    + "(select max(ANGLEID) from FN_INLS_TERMLINKAGE  where type ='CAH'  and path  like '%Negotiated%') AS \"Negotiated Interest Rate *B\", "

                    + "(CASE WHEN PARATWO.PARAHEADER='Negotiated Closure' THEN  ACCOUNTSETTLEMENT.ENTRYDATE ELSE '' END) AS \"Negotiated Agreement Start Date\", " 

                    + "(select  sum(amount) FROM FN_INLS_AMT_REPSREPH G  WHERE MSOURCE='CASH' AND G.ACCOUNTNO = I.ACCOUNTNO AND G.PRINCRECEIVED>0  AND G.VALUEDATE < G.ENTRYDATE) AS \"Repayment Occurred  prior to the date of Completion\"," 
                    + "Para4.PARAHEADER   AS \"Repayment at Closure\",  "
                    + "FEEAMOUNT.AMOUNT AS \" Repayment at Closure Value \", " 
                    + "Para5.PARAHEADER AS \"Call Initiated/Sent\" , "
                    + "COMMUNICATION.TAGNAME AS \"Call Type\" , " 
                    + "NVL(TPIASSESSMENT1,0)+NVL(TPIASSESSMENT2,0) AS \"Vehicle assessment final (valuation) amount\", "
                    + "(CASE WHEN ( ( Assets.DATEOFSALE is NULL and Bill_ref.SALE_INVOICE IS NULL ) OR ( Assets.DATEOFSALE IS NULL  ) ) THEN 'Retained' ELSE 'Sold' END ) AS  \"Vehicle Sales Status\" ," 
                    + "(CASE WHEN  ( ( Assets.DATEOFSALE IS NULL  AND Bill_ref.SALE_INVOICE IS NULL) OR ( Assets.DATEOFSALE IS NULL  ) ) THEN '' ELSE SALEVehicleSold.ParaHeader END ) AS  \"Vehicle Sales Notification Status \"," 
                    + "USR.DESCRIPTION  AS \"Report Reason Description\"  , " 
                    + "obj_insvalue AS \"Assured Value \","
                    + "CASE WHEN ( Bill_ref.SALE_INVOICE IS NULL OR  ( Assets.DATEOFSALE  IS NULL ) OR ( Bill_ref.SALE_INVOICE  IS NULL  AND Assets.DATEOFSALE  IS NULL) )  THEN  '' ELSE CURRENCY_CODEvv END AS \"Sale Invoice Currency Code\", "
                    + "CASE WHEN ( Bill_ref.SALE_INVOICE IS NULL OR  ( Assets.DATEOFSALE  IS NULL ) OR ( Bill_ref.SALE_INVOICE  IS NULL  AND Assets.DATEOFSALE  IS NULL) )  THEN  ( CASE  WHEN K.VATADHERENCE ='1' THEN RETURN_VAT  WHEN K.VATADHERENCE ='2' THEN AUCTION_INVOIC_AMOUNT ELSE '' END ) ELSE ( CASE WHEN  K.VATADHERENCE ='1' THEN RETURN_VAT WHEN K.VATADHERENCE ='2'  THEN SALE_INVOIC_AMOUNT ELSE '' END ) END AS \" Inoice Posting Date \" "
                    + " FROM"
                    + " FNINVESTOR I INNER JOIN FNCREDITREQ A ON A.SEQUENCENO=I.SEQUENCENO  "
                    + " INNER JOIN INVESTOR ON INVESTOR.sequence_no = I.LENDCODE "
                    + " INNER JOIN ACCSTS ON ACCSTS.ACCSTSID = A.ACCOUNTSTATUS "
                    + " INNER JOIN ACCTYP ON ACCTYP.ACCTYPID = A.ACCOUNTSUBSTAT "
                    + " INNER JOIN L1 ON L1.SEQUENCENO = A.LEASENUMBER  "
                    + " LEFT OUTER JOIN L2 ON L2.LEASENUMBER = A.LEASENUMBER "
                    + " LEFT OUTER JOIN L3 ON L3.LEASENUMBER = A.LEASENUMBER "
                    + " LEFT OUTER JOIN L4 ON L4.LEASENUMBER = A.LEASENUMBER "
                    + " LEFT OUTER JOIN L5 ON L5.LEASENUMBER = A.LEASENUMBER "
                    + " LEFT OUTER JOIN L6 ON L6.LEASENUMBER = A.LEASENUMBER "
                    + " INNER JOIN F$INSUR X ON X.ACCOUNTNO = A.ACCOUNTNO AND i.INVESTORREFNo=x.COLLATERALCODE AND X.ACCOUNTNO = I.ACCOUNTNO "
                    + " LEFT OUTER JOIN L8 ON L8.LEASENUMBER = A.LEASENUMBER "
                    + " LEFT OUTER JOIN L7 ON L7.LEASENUMBER = A.LEASENUMBER "
                    + " LEFT OUTER JOIN INSURTYPES ON INSURTYPES.INSURANCETYPESID = I.UCOVERTYPE "
                    + " LEFT OUTER JOIN INSURTYPES INSURTYPES1 ON INSURTYPES1.INSURANCETYPESID = I.UINSURERS "
                    + " LEFT OUTER JOIN PARAMETERDETAIL INSSTLV ON INSSTLV.ALPHACODE = I.UREQUEST "
                    + " LEFT OUTER JOIN L9 ON L9.CUSTOMERID = I.UINSURCODE AND L9.BANK_CODE = 1 AND L9.DESCRIPTION LIKE '%Collateral%'"
                    + " LEFT OUTER JOIN LENCAT ON LENCAT.LEND_CAT = I.LEND_CAT "
                    + " LEFT OUTER JOIN MGVLD K ON K.BRANCHCODE = L1.TOP2 AND K.CUSTTYPE = 'VOB' AND K.PARAID = I.ORGCODE "
                    + " LEFT OUTER JOIN MGDT D ON D.BRANCHCODE = INVESTOR.INVESTOR_ID AND D.CUSTTYPE = 'BRANCH' "
                    + " LEFT OUTER JOIN  MGHAS E ON A.ACCOUNTNO = E.ACCOUNTNO AND E.MSOURCE = 'INSURANCE' AND E.AUDUSER IS NULL "
                                + "left join  FN_INLS_DEALERGROUP On I.LENDCODE= FN_INLS_DEALERGROUP.GROUPID AND GROUPHEADER = 'Lender Ownership' AND STARTDATE<=(SELECT SYSDATE FROM DUAL)  AND(FN_INLS_DEALERGROUP.ENDDATE >= (SELECT SYSDATE FROM DUAL) OR FN_INLS_DEALERGROUP.ENDDATE IS NULL) "
                                + "left join FN_INLS_INVESTORPRODUCT M on M.INVESTORPRODID =FN_INLS_DEALERGROUP.INVESTORPRODID AND  STARTDATE<=(SELECT SYSDATE FROM DUAL)  AND(M.ENDDATE >= (SELECT SYSDATE FROM DUAL) OR M.ENDDATE IS NULL) "
                                + "left join  PARAMETERDETAIL On M.PARAMETERDETAILID2= PARAMETERDETAIL.ALPHACODE AND PARAMETERDETAIL.PARAHEADERID = 120 "
                                + "left JOIN PARAMETERHEADER ON PARAMETERHEADER.PARAHEADERID = PARAMETERDETAIL.PARAHEADERID "
                                + "LEFT OUTER JOIN  CUSTOMER ON CUSTOMER.CUSTOMERID = L5.CUSTOMERID "
                                + "LEFT OUTER JOIN  ADDRESS ON ADDRESS.ADDRESSID = CUSTOMER.ADDRESSID "
                                    + " left outer join  ("
                                            + "	SELECT "
                                                + "EQ.FIRMNUMBER AS FIRMNUMBER,"
                                                + "EQ.ACCOUNTNO AS ACCOUNTNO, "
                                                + "EQ.INVESTORREFNO AS INVESTORREFNO, "
                                                + "EQ.VEHREGNO AS VEHREGNO, "
                                                + "EQ.VEHFORMATION AS VEHFORMATION, "
                                                + "EQ.VEHMODEL AS VEHMODEL, "
                                                + "EQ.VEHBASEPRICE AS VEHBASEPRICE, "
                                                + "EQ.FULLYINSTALLEDPRICE AS FULLYINSTALLEDPRICE, "
                                                + "EQ.ACCESSORYPRICE AS ACCESSORYPRICE, "
                                                + "EQ.FUELTYPE AS FUELTYPE, "
                                                + "EQ.VYEAR AS VYEAR, "
                                                + "EQ.VENGINECAPACITY AS VENGINECAPACITY, "
                                                + "EQ.VCHASSISNO AS VCHASSISNO, "
                                                + "EQ.USAGECONDITIONS AS USAGECONDITIONS, "
                                                + "EQ.VCOLOR AS VCOLOR, "
                                                + "EQ.VCO2 AS VCO2, "
                                                + "EQ.ECOPENALTY AS ECOPENALTY, "
                                                + "EQ.NEWVEHICLE AS NEWVEHICLE, "
                                                + "EQ.OBSOLETE AS OBSOLETE, "
                                                + "EQ.STATEREGNBY AS STATEREGNBY, "
                                                + "EQ.VEHICLEID AS VEHICLEID, "
                                                + "EQ.VEHICLECODE AS VEHICLECODE, "
                                                + "EQ.VEHICLEDESC AS VEHICLEDESC, "
                                                + "EQ.MODLALPHA AS MODLALPHA, "
                                                + "EQ.SPECTYPE AS SPECTYPE, "
                                                + "EQ.FUELTYPEDESC AS FUELTYPEDESC, "
                                                + "EQ.REGNPLATE1 AS REGNPLATE1, "
                                                + "EQ.REGNPLATE2 AS REGNPLATE2, "
                                                + "EQ.REGNPLATE3 AS REGNPLATE3, "
                                                + "EQ.MANUFACTDATE AS MANUFACTDATE, "
                                                + "EQ.VINNO AS VINNO, "
                                                + "EQ.CONVEQUIP AS CONVEQUIP, "
                                                + "EQ.EMISSIONSTAND AS EMISSIONSTAND, "
                                                + "EQ.MODELYEAR AS MODELYEAR, "
                                                + "EQ.CO2EMISSIONS AS CO2EMISSIONS, "
                                                + "EQ.CO2EMISSIONSUNITS AS CO2EMISSIONSUNITS, "
                                                + "EQ.ENGINESIZECC AS ENGINESIZECC, "
                                                + "EQ.SYSTEMCODE AS SYSTEMCODE, "
                                                + "EQ.DISPLACEMENTDESC AS DISPLACEMENTDESC, "
                                                + "EQ.BODYSTYLE AS BODYSTYLE, "
                                                + "EQ.GROSSVEHWT AS GROSSVEHWT, "
                                                + "EQ.MOMAUTH AS MOMAUTH, "
                                                + "EQ.VSRETAILPRICE AS VSRETAILPRICE, "
                                                + "EQ.PARTNUMBER AS PARTNUMBER  "
                                            + "FROM "
                                               + "VEHICLEXTK EQ,"
                                               + "FNINVESTOR W,"
                                               + "PDCFIGURINGX AA "
                                            + "WHERE  "
                                                + "EQ.FIRMNUMBER = AA.FIRMNUMBER AND  "
                                                + "EQ.ACCOUNTNO = AA.ACCOUNTNO AND  "
                                                + "EQ.INVESTORREFNO = W.INVESTORREFNO AND "
                                                + "EQ.VEHREGNO = AA.VEHREGNO AND "
                                                + "AA.VALIDFROM = TO_DATE('01-Jan-01', 'DD-MM-YY') AND  "
                                                + "AA.STATUS IN('A', ' ') AND  "
                                                + "EQ.DELETEFLAG = '0' "
                        + ")  Q ON Q.ACCOUNTNO = i.ACCOUNTNO ";

                        // INS and FINPROVIDER pair MGHDT rows with INSURAUTH rows through any of
                        // four transaction numbers and attach them by the vehicle id from Q, so a
                        // vehicle with several matches repeats its account row once per match.
                        // PMDEFN picks the policy whose INSURCODE||POLIC_NO is the smallest for
                        // L9's customer. TERMINATEREASON and TERMTRIGGER both key on
                        // I.TERMINATIONCODE, the first through ALPHACODE and the second through
                        // TAGNAME, under different parameter headers. ACCOUNTSETTLEMENT2 and
                        // PARATWO follow the negotiated term link to its reversal reason. The two
                        // count subqueries count INSURAUTH rows per account and per collateral
                        // code.
                        lcsasqry5 = lcsasqry5 
                        + "LEFT OUTER JOIN  PARAMETERDETAIL TERMINATEREASON ON (TERMINATEREASON.ALPHACODE = I.TERMINATIONCODE  AND TERMINATEREASON.PARAHEADERID =121) "
                        + "LEFT OUTER JOIN  PARAMETERDETAIL TERMTRIGGER ON (TERMTRIGGER.TAGNAME = I.TERMINATIONCODE  AND TERMTRIGGER.PARAHEADERID =118) "
                        + "LEFT OUTER JOIN  STATUSHISTORY ON (STATUSHISTORY.HISTORYID = I.STATUSHISTORYID) "
                        + "LEFT OUTER JOIN  PARAMETERDETAIL PARA ON (PARA.ALPHACODE = I.BOOKTYPE  AND PARA.PARAHEADERID = 98) "
                        + "LEFT OUTER JOIN  TRANS GLPAYMENT ON (GLPAYMENT.TRANSID = I.TRANSIDPAYM) "
                        + "LEFT OUTER JOIN  TRANS ACCOUNTSETTLEMENT ON (ACCOUNTSETTLEMENT.TRANSID = I.TRANSIDNP) "
                        + "LEFT OUTER JOIN(SELECT YY.MASTERID AS MASTERID,YY.OBJECTNO AS OBJECTNO,YY.INSURCODE AS INSURCODE,MM.INSURCOMPANYNO AS INSURCOM,MM.ANGLE AS ANGLE FROM MGHDT YY,INSURAUTH MM  "
                        + " WHERE(YY.TRANSNO = MM.COMPTRANSNO OR YY.TRANSNO = MM.TPTRANSNO OR YY.TRANSNO = MM.CANCELTRANSNO OR YY.TRANSNO = MM.BACKOUTTRANSNO) ) INS ON (INS.OBJECTNO = Q.VEHICLEID) "
                        + "LEFT OUTER JOIN(SELECT  YY.ACCOUNTNO AS ACCOUNTNO, YY.OBJECTNO AS OBJECTNO, YY.INSURCODE AS INSURCODE, MM.INSURCOMPANYNO AS INSURCOM FROM MGHDT YY, INSURAUTH MM " +
   "               WHERE(YY.TRANSNO = mm.COMPTRANSNO OR YY.TRANSNO = MM.TPTRANSNO OR YY.TRANSNO = MM.CANCELTRANSNO OR YY.TRANSNO = MM.BACKOUTTRANSNO ) ) FINPROVIDER ON(FINPROVIDER.OBJECTNO = Q.VEHICLEID) " +
                        "LEFT OUTER JOIN  PARAMETERDETAIL FINPROVIDERPARAMETER ON (FINPROVIDERPARAMETER.ALPHACODE = FINPROVIDER.INSURCODE  AND FINPROVIDERPARAMETER.PARAHEADERID = 161) "
                        + "LEFT OUTER JOIN  MGMST ON (MGMST.ACCOUNTNO = I.ACCOUNTNO  AND MGMST.FIRMNUMBER = I.FIRMNUMBER) "
                        + "LEFT OUTER JOIN  PMDEFN PMDEFN ON (PMDEFN.INSURCODE || PMDEFN.POLIC_NO = (SELECT MIN(DD.INSURCODE || DD.POLIC_NO ) FROM PMDEFN DD WHERE DD.CUSTOMERID = L9.CUSTOMERID)) "
                        + "LEFT OUTER JOIN  PARAMETERDETAIL COVERTYPE ON (COVERTYPE.PARADETAILID = I.UCOVERTYPEID  AND COVERTYPE.PARAHEADERID = 169) "
                        + "LEFT OUTER JOIN  FN_INLS_AMT_REPSREPH_REPAY_AATGDE N ON (N.ACCOUNTNO = I.ACCOUNTNO  AND N.MSOURCE = 'REGULARINSTALLMENT') "
                        + "LEFT OUTER JOIN  MGHAS ON (MGHAS.ACCOUNTNO = I.ACCOUNTNO  AND MGHAS.MSOURCE = 'INSURANCE') "
                        + "LEFT OUTER JOIN  MGHDT Am On (Am.ACCOUNTNO = i.ACCOUNTNO  AND Am.MSOURCE = 'INSURANCE') "
                        + "LEFT OUTER JOIN  Assets On (Assets.ACCOUNTNO = i.ACCOUNTNO)  "
                    + "LEFT OUTER JOIN  PARAMETERDETAIL RISKCLASS ON (RISKCLASS.ALPHACODE = L6.CHAR_1V_4  AND RISKCLASS.PARAHEADERID = 154) "
                    + "LEFT OUTER JOIN  FN_INLS_TERMLINKAGE On FN_INLS_TERMLINKAGE.PATH LIKE '%Negotiated%' AND FN_INLS_TERMLINKAGE.LENDCODE = I.LENDCODE "
                    + "LEFT OUTER JOIN  TRANS ACCOUNTSETTLEMENT2 On (ACCOUNTSETTLEMENT2.TRANSID = FN_INLS_TERMLINKAGE.FILTERCODE) "
                    + "LEFT OUTER JOIN  PARAMETERDETAIL PARATWO ON (PARATWO.ALPHACODE = ACCOUNTSETTLEMENT2.REVREASCODE  AND PARATWO.PARAHEADERID = 105) "
                     + "LEFT OUTER JOIN(SELECT MAX(YY.HISTORYID) AS HISTORYID,YY.ACCOUNTNO AS ACCOUNTNO,YY.INVESTOR_ID AS INVESTOR_ID,YY.ACCSTSDESC AS ACCSTSDESC,"
                               + "YY.ACCTYPDESC AS ACCTYPDESC,YY.LEASENUMBER AS LEASENUMBER,YY.BRANCHCODE AS BRANCHCODE,YY.CUSTOMERID AS CUSTOMERID,YY.ADDRESSTYPE AS ADDRESSTYPE,"
                               + "YY.ADDRESS1 AS ADDRESS1,YY.ADDRESS2 AS ADDRESS2 ,YY.ADDRESS3 AS ADDRESS3,YY.ADDRESS4 AS ADDRESS4,YY.ADDRESS5 AS ADDRESS5,YY.REGION AS REGION,"
                               + "YY.POSTALREGION AS POSTALREGION,YY.COUNTRYID AS COUNTRYID,YY.L5CUSTOMERID AS L5CUSTOMERID,YY.SFAMILY AS SFAMILY,YY.FAMILY AS FAMILY, YY.CATEGORY AS CATEGORY,"
                               + "YY.TERMLENGTH AS TERMLENGTH, YY.RATE AS RATE ,YY.TYPE AS TYPE,YY.PATH AS PATH,YY.ANGLEID AS ANGLEID,YY.UINSURCODE AS UINSURCODE,YY.INSSTL AS INSSTL,"
                               + "YY.INSUEXPIRY AS INSUEXPIRY,YY.REPAYTYPEDESC AS REPAYTYPEDESC,YY.REPAYTYPECODE AS REPAYTYPECODE,YY.AUCTIONDATE AS AUCTIONDATE,YY.ORGCODE AS ORGCODE,"
                               + "YY.SALEINVOICEDATE AS SALEINVOICEDATE,YY.RETURNVATDATE AS RETURNVATDATE,YY.DATEOFDELIVERY AS DATEOFDELIVERY,YY.AUCTIONINVOICEAMT AS AUCTIONINVOICEAMT,"
                               + "YY.SALEINVOICEAMT AS SALEINVOICEAMT, YY.RETURNVAT AS RETURNVAT,YY.CURRENCYCODE AS CURRENCYCODE,YY.REFERENCEDATE AS REFERENCEDATE,YY.HISTDATE AS HISTDATE,YY.VEHICLEID AS VEHICLEID "
                               + "FROM (SELECT I.ACCOUNTNO AS ACCOUNTNO, I.LENDCODE AS INVESTOR_ID, B.ACCSTSDESC AS ACCSTSDESC,C.ACCTYPDESC AS ACCTYPDESC, D.LEASENUMBER AS LEASENUMBER,"
                               + "D.BRANCHCODE AS BRANCHCODE,D.CUSTOMERID AS CUSTOMERID,E.ADDRESSTYPE AS ADDRESSTYPE,E.ADDRESS1 AS ADDRESS1, E.ADDRESS2 AS ADDRESS2,  E.ADDRESS3 AS ADDRESS3,"
                               + "E.ADDRESS4 AS ADDRESS4,E.ADDRESS5 AS ADDRESS5,E.REGION AS REGION,E.POSTALREGION AS POSTALREGION, E.COUNTRYID AS COUNTRYID,L5.CUSTOMERID AS L5CUSTOMERID ,"
                               + "K.SFAMILY AS SFAMILY, K.FAMILY AS FAMILY, K.CATEGORY AS CATEGORY,K.TERMLENGTH AS TERMLENGTH, K.RATE AS RATE,L.TYPE AS TYPE, L.PATH AS PATH,L.ANGLEID AS ANGLEID,"
                               + "I.UINSURCODE AS UINSURCODE,I.INSSTL AS INSSTL,I.INSUEXPIRY AS INSUEXPIRY,G.REPAYTYPEDESC AS REPAYTYPEDESC,G.REPAYTYPECODE AS REPAYTYPECODE,"
                               + "DD.AUCTIONDATE AS AUCTIONDATE,I.ORGCODE AS ORGCODE,DD.SALEINVOICEDATE AS SALEINVOICEDATE ,DD.RETURNVATDATE AS RETURNVATDATE ,"
                               + "DD.DATEOFDELIVERY AS DATEOFDELIVERY,DD.AUCTIONINVOICEAMT AS AUCTIONINVOICEAMT ,DD.SALEINVOICEAMT AS SALEINVOICEAMT,DD.RETURNVAT AS RETURNVAT ,"
                               + "DD.CURRENCYCODE AS CURRENCYCODE, ZZ.REFERENCEDATE AS REFERENCEDATE, N.HISTDATE AS HISTDATE, Z.VEHICLEID AS VEHICLEID, W.HISTORYID AS HISTORYID FROM FNINVESTOR I, ACCSTS B,ACCTYP C,DPNPAY D,ADDRESS E,FN_INLS_PRODUCT K,"
                               + "FN_INLS_TERMLINKAGE L,REPAYTYPE G,CUSTOMER L5, (SELECT MAX(HISTORYID) AS HISTORYID, ACCOUNTNO FROM FN_INLS_EMP_STATUS WHERE STATUSID = 1 GROUP BY ACCOUNTNO) WW, "
                               + "(SELECT MAX(LOGID) AS LOGID, HELPKEYFIELD FROM AUDITTRAIL WHERE TABLENAME = 'FN_INLS_DATATOPROPOSAL' GROUP BY HELPKEYFIELD) XX, (SELECT MAX(TRANSDTLID) AS TRANSDTLID,ACCOUNTNO,TAGNAME,CASE WHEN (TAGNAME ='DPNPAY.RCUST_IND') THEN VALUEAFTER ELSE NULL END AS ONESTIND,"
                               + "CASE WHEN (TAGNAME ='DPNPAY.BCUST_IND') THEN VALUEAFTER ELSE NULL END AS TWONDIND FROM TRANSDTL WHERE TAGNAME IN ('DPNPAY.RCUST_IND','DPNPAY.BCUST_IND') GROUP BY ACCOUNTNO,TAGNAME,VALUEAFTER) FF,"
                               + "(SELECT MAX(YY.HISTORYID) AS HISTORYID,YY.ACCOUNTNO AS ACCOUNTNO,YY.INVESTORREFNO AS INVESTORREFNO,YY.VEHREGNO AS VEHREGNO FROM FN_INLS_INSUR YY GROUP BY YY.ACCOUNTNO,YY.INVESTORREFNO,VEHREGNO) W,"
                               + "INSURAUTH Y,VEHICLEXTL Z, TX DD,HIR ZZ, (SELECT MAX(Y.HISTORYID) AS HISTORYID,Y.ACCOUNTNO AS ACCOUNTNO,Y.HISTDATE AS HISTDATE FROM FN_INLS_EMP_STATUS Y,EMPMATSTSV Z WHERE Y.ACCOUNTNO = Z.ACCOUNTNO GROUP BY Y.ACCOUNTNO,Y.HISTDATE) N "
                               + "WHERE I.ACCSTSID = B.ACCSTSID AND I.ACCTYPID = C.ACCTYPID AND I.ACCOUNTNO = D.ACCOUNTNO AND D.ADDRESSID = E.ADDRESSID AND I.LENDCODE = K.LENDCODE AND I.LENDCODE = L.LENDCODE AND "
                               + "I.ACCOUNTNO = W.ACCOUNTNO AND I.INVESTORREFNO = W.INVESTORREFNO AND VEHREGNO = W.VEHREGNO AND verdate BETWEEN INSURDATE AND INSUREXPIRYDATE AND I.REPAYTYPEID = G.REPAYTYPEID AND "
                               + "D.CUSTOMERID = L5.CUSTOMERID AND Z.ACCOUNTNO = DD.ACCOUNTNO AND Y.OBJECTNO = Z.VEHICLEID AND Z.ACCOUNTNO = ZZ.ACCOUNTNO AND I.ACCOUNTNO = WW.ACCOUNTNO AND I.ACCOUNTNO = XX.HELPKEYFIELD "
                               + "AND I.ACCOUNTNO = FF.ACCOUNTNO AND ((WW.ACCOUNTNO = N.ACCOUNTNO AND WW.HISTORYID = N.HISTORYID) OR N.ACCOUNTNO IS NULL)   "
                               + "AND (( CASE WHEN ( Last_day(add_months(trunc(sysdate,'MM'),-1))) <=N.HISTDATE THEN  xx.LOGID || '-1ID' ELSE  'ALLACCOUNT'  END )IN ("
                              + "SELECT MAX( CASE WHEN ( Last_day(add_months(trunc(sysdate,'MM'),-1))) <=N.HISTDATE THEN  R.LOGID || '-1ID'  ELSE  'ALLACCOUNT' END )AS LOGID  "
                              + "FROM AUDITTRAIL R,(SELECT MAX(HISTORYID) AS HISTORYID, ACCOUNTNO FROM FN_INLS_EMP_STATUS WHERE STATUSID = 1 GROUP BY ACCOUNTNO)X, "
                              + "(SELECT MAX(HISTORYID) AS HISTORYID, ACCOUNTNO FROM  FN_INLS_EMP_STATUS WHERE STATUSID= 2 GROUP BY ACCOUNTNO)Y,EMPMATSTSV Z WHERE R.HELPKEYFIELD = X.ACCOUNTNO "
                              + " AND X.ACCOUNTNO = Y.ACCOUNTNO AND R.HELPKEYFIELD = Z.ACCOUNTNO AND TO_CHAR(R.HISTORYDATE,'YYYY-MM') <=( TO_CHAR((Last_day(add_months(trunc(sysdate,'MM'),-1))),'YYYY-MM') )"
                              + "GROUP BY X.ACCOUNTNO)) ORDER BY VERDATE DESC, verno DESC) YY GROUP BY YY.ACCOUNTNO,YY.INVESTOR_ID,YY.ACCSTSDESC,YY.ACCTYPDESC,YY.LEASENUMBER,YY.BRANCHCODE,YY.CUSTOMERID, "
                              + "YY.ADDRESSTYPE,YY.ADDRESS1,YY.ADDRESS2,YY.ADDRESS3,YY.ADDRESS4,YY.ADDRESS5,YY.REGION,YY.POSTALREGION,YY.COUNTRYID,YY.L5CUSTOMERID,YY.SFAMILY,YY.FAMILY,YY.CATEGORY, "
                              + "YY.TERMLENGTH,YY.RATE,YY.TYPE,YY.PATH,YY.ANGLEID,YY.UINSURCODE,YY.INSSTL,YY.INSUEXPIRY,YY.REPAYTYPEDESC,YY.REPAYTYPECODE,YY.AUCTIONDATE,YY.ORGCODE,YY.SALEINVOICEDATE, "
                              + "YY.RETURNVATDATE,YY.DATEOFDELIVERY,YY.AUCTIONINVOICEAMT,YY.SALEINVOICEAMT,YY.RETURNVAT,YY.CURRENCYCODE,YY.REFERENCEDATE,YY.HISTDATE,YY.VEHICLEID )H ON (H.ACCOUNTNO = MGMST.ACCOUNTNO) ";

                    // H, built just above, collapses snapshot rows that agree on every other
                    // column into one row and keeps their highest HISTORYID. The snapshot joins
                    // investor, status, address, product, term link, repayment type, vehicle and
                    // history tables, limited to rows whose verdate lies between INSURDATE and
                    // INSUREXPIRYDATE. H reaches the report only through MGMST's account number.
                    // PMREGISTER then matches H's insurance code within the firm given by the
                    // :pFirmnumber parameter.
                    lcsasqry5 = lcsasqry5 + "left join PMREGISTER on PMREGISTER.POLIC_NO = H.UINSURCODE  AND PMREGISTER.FIRMNUMBER = :pFirmnumber";
                    // Only the MGHDT row with the highest INSUOVER for H's vehicle is joined. The
                    // string begins with a space because the PMREGISTER piece ends without one,
                    // and lcAccountjoins follows directly.
                    lcsasqry5 = lcsasqry5 + " LEFT JOIN MGHDT ON (MGHDT.OBJECTNO = H.VEHICLEID AND MGHDT.INSUOVER = (SELECT MAX(INSUOVER) FROM MGHDT WHERE OBJECTNO=H.VEHICLEID GROUP BY OBJECTNO)) "
                        + lcAccountjoins;
                    // WHERE 1 = 1 lets both the branch condition and the date condition begin with
                    // AND. When both are empty, the statement has no row filter beyond its joins.
                    lcsasqry5 = lcsasqry5 + "WHERE 1 = 1 " + lcBranchcondition + lcdatecondition;
                }
                else
                {
                    // The second statement repeats the first with some changes, among them: Area
                    // Team Name from L1.BRANCHDESC instead of L1.BRANCH, Abwriteoffdate from
                    // a.lrdate instead of i.LrdDate, the two negotiated rate columns in the
                    // opposite order, an F$INSUR join without the extra I.ACCOUNTNO test, and
                    // INSURAUTH and Assets joined in the first join block. Q, used by both
                    // statements, lists VEHICLEXTK vehicle rows that have a PDCFIGURINGX entry for
                    // the same firm, account and registration with a fixed VALIDFROM, a status of
                    // A or a single space, and DELETEFLAG 0.
                    lcsasqry5 = " select "
                    + " L1 .TOP AS \"Product ID\", "
                    + " L1 .DIVISION AS \"Product Name\", "
                    + " L1 .SFAMILY AS \"Product SubType\", "
                    + " L1 .FAMILY AS \"Product Type\", "

                     + "INS.ANGLE AS \"Top_Up as a % for Colletral package\", "

                     + "(  CASE WHEN INSURTYPES.INSURANCETYPESID ='86' THEN 'No' "
                     + "WHEN INSURTYPES.INSURANCETYPESDESC ='No' THEN 'No'"
                     + "ELSE 'Yes' END ) AS \"Colletral Package Yes or No\","

                    + "L2.ULTITLE AS \"Policy/Team Leader\", "
                    + "L3.CUSTOMERID AS \"fix charge amount to introducer Level analysis\", "
                    + "L3.CUSTOMERNAME AS \"Introducer Name\", "
                    + "L1 .TOP2 AS \"Lender ID\", "
                    + "L1 .INVESTOR AS \"Lender Name\", "
                    + "L1 .TOP1 AS \"Distributor ID\", "
                    + "L1 .DISTRIBUTOR AS \"Distributor Name\", "
                    + "L1 .DISTRIBUTORTYPE AS \"Distributor Type\", "
                    + "L1 .BRANCHCODE AS \"Area Team\","
                    + "L1 .BRANCHDESC AS \"Area Team Name\", "
                    + "L1 .BRANCHR AS \"Branch\","
                    + "L4 .CUSTOMERID AS \"Employee ID\","
                    + "L4 .CUSTOMERNAME AS \"Employee Name\", "
                    + "L5 .CODE AS \"Source\", "
                    + "L5 .SOURCEDESC AS \"Source Description\", "
                    + "L6 .DEFVALUE5 AS \"Origination Data\","
                  
                    + "L8 .DEFVALUE1 AS \"Reason Description\", "
                    + "(case when INSURTYPES.INSURANCETYPESID ='86' then 'No' when UPPER( INSURTYPES.INSURANCETYPESDESC) ='NO' THEN 'No' ELSE 'Yes' END  )AS \"Employment Status Review\", "
                    + "( CASE WHEN L7.DELETEFLAG ='0' THEN 'N' ELSE 'Y' END ) AS \"Account Processing Suspended\" ,"
                    + "( CASE WHEN L7.DELETEFLAG ='0' THEN NULL ELSE L7.HISTDATE END ) AS \"Account Processing Suspended_Date \" , "
                   
                    + " 'A' AS CREDITHEADER ,"
                     + "a.branchcode as  \"Area Team ID\", "
                     + "a.branchdesc AS \"Area Team Name_A \", "
                     + "i.lpadate as \"CAH Start Date\", "
                      + "'B' AS ADDBILLREFERALHEADER, "
                       + "'C' AS CREDITVALIDATION ,"
                    + "I.LENDCODE  AS  \"FUNDER_CODE\",INVESTOR.investor_descr AS \"FUNDER_DESC\","
                + "i.LEND_CAT AS \"CATECORY_CODE\",LENCAT.LENCAT_DESCR AS \"CATOGERY_DESCRIPTION\", "
                + "(K.CUSTOMERTYPECODEVALUE)  AS \"ENTITY_Type\", "
                + "(I.LENDPLANPERC) AS \"CAH_FUNDING_%\", "
                + "I.LPADATE AS \"CAH  INSTALLMENT_START_DATE\", "
                + "a.lrdate AS \"Abwriteoffdate\",  "

                + "A.ACCOUNTNO AS \"CAH_CUSTOMER REFNO\","
                + "I.INVESTORREFNO AS \"FUNDER__REFNO\", "
                + "ACCSTS.ACCSTSDESC AS \"ACCOUNT_STATUS\", "
                + "ACCTYP.ACCTYPDESC AS \"ACCOUNT_SUBSTATUS\", "
                + "(CASE WHEN ACCSTS.ACCSTSID=1 THEN (CASE WHEN para.PARAHEADER='Accrual' THEN 'Live'  WHEN para.PARAHEADER='Non-accrual'THEN 'Bad -Debt' ELSE '' END) ELSE '' END) as \"ACCOUNT_SUBSTATUS\","
                    + "TERMINATEREASON.PARADETAILVALUE AS \"Account Closure/Termination Reason\"," 
                    + "ACCTYP.ACCTYPDESC AS \"Account Status\","

                    + "(case when TERMTRIGGER.PARADETAILVALUE in ('User - Customer Requested Early Settlement','User – Closed in Advance of Payout','User – Early Settlement Exception','User – Seized/Held','User - Bankruptcy','User - 909 Handback & Closure') then GLPAYMENT.ENTRYDATE "
                    + "When TERMTRIGGER.PARADETAILVALUE in ('System – Completed Payout','User - Death of AH Customer') then STATUSHISTORY.HISTDATE else null end) AS \"CAH Closure Date \", "

                    + "loan.cl_dt AS \"Closure date from the Loanbook\", "
                    + "BAD_DEBT.BOOKVALUE AS \"Net Book Value \"," 
                    + "obj_insurv  AS \"Assured Amount \"," 
                    + "NVL(legacy_system,0) AS \"Has a prior system transferred in this contract (Legacy) YES/NO\", " 
                    + "Legacy_system AS \"Was the legacy system prior to going live with the Northgate Lending IPA?/YES/NO\", " 
                    + "X. insprem AS \"Premium amount charged to the Customer\", "
                    + "(select count(* ) from insurauth where insurauth.accountno = I.ACCOUNTNO) AS \"Number of collateral available on the agreement at origination. Excluding any replacements.\", "
                    + " ((D.TENORVALUE)||' '||INITCAP(D.TENOR))AS \"COOLING OFF PERIOD\", "

                   + "(case INSSTLV.INSTLCALCCODE  when 1 then 'Upfront'  else 'Added to the negotiated interest rate applied to the Principal element of the Monthly repayment Amount and continues to be charged for the full term of the Account' end)  AS \"Single Premmium Deduction\","

                      + " L9.DESCRIPTION AS POLICYID,L9.DATE_FROM AS POLICYDATE, L9.STATUS POLICYSTATUS,"
                      + " (select count(*)  from insurauth where  insurauth.accountno = I.ACCOUNTNO) as \"Total No of Insurance Covered - A by Account No\","
                      + " (select count(*)  from insurauth where  insurauth.insurcode = I.UINSURCODE) as \"Total No of Insurance Covered - B by CAH Collateral Code\","
                      + " INSURTYPES.DESCRIPTION AS \"CTPI_Insurer Name \","
                      + " INSURTYPES1.DESCRIPTION AS \"Comprehensive_Insureres Name \","
                      + " INSSTLV.ALPHADESC AS \"Premium Payable Method \", "

                    + "( case when  L6.CHAR_1V_4  ='Prime' then L6.CHAR_1V_4 ELSE 'Non Prime' END) AS \"Account risk classification - prime booking\", "
                    + "(select max(ANGLEID) from FN_INLS_TERMLINKAGE  where type ='CAH'  and path  like '%Negotiated%') AS \"Negotiated Interest Rate *B\", "
                    + "NVL(FN_INLS_TERMLINKAGE.ANGLEID,0)*100 AS \"Negotiated Interest Rate *A \", "

                    + "(CASE WHEN PARATWO.PARAHEADER='Negotiated Closure' THEN  ACCOUNTSETTLEMENT.ENTRYDATE ELSE '' END) AS \"Negotiated Agreement Start Date\", "
                    + "(select  sum(amount) FROM FN_INLS_AMT_REPSREPH G  WHERE MSOURCE='CASH' AND G.ACCOUNTNO = I.ACCOUNTNO AND G.PRINCRECEIVED>0  AND G.VALUEDATE < G.ENTRYDATE) AS \"Repayment Occurred  prior to the date of Completion\", "

                    + "Para4.PARAHEADER   AS \"Repayment at Closure\",  "
                    + "FEEAMOUNT.AMOUNT AS \"Repayment at Closure Value\", " 
                    + "Para5.PARAHEADER AS \"Call Initiated/Sent\" , "
                    + "COMMUNICATION.TAGNAME AS \"Call Type\" , "
                    + "NVL(TPIASSESSMENT1,0)+NVL(TPIASSESSMENT2,0) AS \"Vehicle assessment final (valuation) amount\", "

                    + "(CASE WHEN ( ( Assets.DATEOFSALE is NULL and Bill_ref.SALE_INVOICE IS NULL ) OR ( Assets.DATEOFSALE IS NULL  ) ) THEN 'Retained' ELSE 'Sold' END ) AS  \"Vehicle Sales Status\" ," 

                    + "(CASE WHEN  ( ( Assets.DATEOFSALE IS NULL  AND Bill_ref.SALE_INVOICE IS NULL) OR ( Assets.DATEOFSALE IS NULL  ) ) THEN '' ELSE SALEVehicleSold.ParaHeader END ) AS  \"Vehicle Sales Notification Status \", "

                    + "USR.DESCRIPTION  AS \"Report Reason Description\"  , "
                    + " obj_insvalue AS \"Assured Value \","
                    + "CASE WHEN ( Bill_ref.SALE_INVOICE IS NULL OR  ( Assets.DATEOFSALE  IS NULL ) OR ( Bill_ref.SALE_INVOICE  IS NULL  AND Assets.DATEOFSALE  IS NULL)  ) THEN   '' ELSE CURRENCY_CODEvv END AS \"Sale Invoice Currency Code\", "
                    + "CASE WHEN ( Bill_ref.SALE_INVOICE IS NULL OR  ( Assets.DATEOFSALE  IS NULL ) OR ( Bill_ref.SALE_INVOICE  IS NULL  AND Assets.DATEOFSALE  IS NULL) ) THEN ( CASE  WHEN K.VATADHERENCE ='1' THEN RETURN_VAT  WHEN K.VATADHERENCE ='2' THEN AUCTION_INVOIC_AMOUNT ELSE '' END ) ELSE ( CASE WHEN  K.VATADHERENCE ='1' THEN RETURN_VAT WHEN K.VATADHERENCE ='2'  THEN SALE_INVOIC_AMOUNT ELSE '' END )END  AS \"Inoice Posting Date\" "
                    + " FROM "
                    + "FNINVESTOR I "
                    + "INNER JOIN FNCREDITREQ A ON A.SEQUENCENO=I.SEQUENCENO "
                    + "INNER JOIN INVESTOR ON INVESTOR.sequence_no = I.LENDCODE "
                    + "INNER JOIN  ACCSTS ON ACCSTS.ACCSTSID = A.ACCOUNTSTATUS "
                    + "INNER JOIN  ACCTYP ON ACCTYP.ACCTYPID = A.ACCOUNTSUBSTAT "
                    + "INNER JOIN  L1 ON L1.SEQUENCENO = A.LEASENUMBER  "
                    + "LEFT OUTER JOIN  L2 ON L2.LEASENUMBER = A.LEASENUMBER "
                    + "LEFT OUTER JOIN  L3 ON L3.LEASENUMBER = A.LEASENUMBER "
                    + "LEFT OUTER  JOIN  L4 ON L4.LEASENUMBER = A.LEASENUMBER "
                    + "LEFT OUTER   JOIN  L5 ON L5.LEASENUMBER = A.LEASENUMBER "
                    + "LEFT OUTER   JOIN  L6 ON L6.LEASENUMBER = A.LEASENUMBER "
                    + "INNER JOIN  F$INSUR X ON X.ACCOUNTNO = A.ACCOUNTNO AND i.INVESTORREFNo=x.COLLATERALCODE "
                    + "LEFT OUTER JOIN  L8 ON L8.LEASENUMBER = A.LEASENUMBER "
                    + "LEFT OUTER JOIN  L7 ON L7.LEASENUMBER = A.LEASENUMBER "
                    + "LEFT OUTER JOIN  INSURTYPES ON INSURTYPES.INSURANCETYPESID = I.UCOVERTYPE "
                    + "LEFT OUTER JOIN  INSURTYPES INSURTYPES1 ON INSURTYPES1.INSURANCETYPESID = I.UINSURERS "
                    + "LEFT OUTER JOIN  PARAMETERDETAIL INSSTLV ON INSSTLV.ALPHACODE = I.UREQUEST "
                    + "LEFT OUTER JOIN  L9 ON L9.CUSTOMERID = I.UINSURCODE AND L9.BANK_CODE = 1 AND L9.DESCRIPTION LIKE '%Collateral%' "
                    + "LEFT OUTER JOIN  LENCAT ON LENCAT.LEND_CAT = I.LEND_CAT "
                    + "LEFT OUTER JOIN  MGVLD K ON K.BRANCHCODE = L1.TOP2 AND K.CUSTTYPE = 'VOB' AND K.PARAID = I.ORGCODE "
                    + "LEFT OUTER JOIN   MGDT D ON D.BRANCHCODE = INVESTOR.INVESTOR_ID AND D.CUSTTYPE = 'BRANCH' "
                    + "LEFT OUTER JOIN   MGHAS E ON A.ACCOUNTNO = E.ACCOUNTNO AND E.MSOURCE = 'INSURANCE' AND E.AUDUSER IS NULL "
                    + "LEFT OUTER JOIN   INSURAUTH ON INSURAUTH.ACCOUNTNO = A.ACCOUNTNO AND INSURAUTH.MASTERID=E.OBJECTNO "
                    + "LEFT OUTER JOIN   Assets On (Assets.ACCOUNTNO = i.ACCOUNTNO) "
                     
                     + "left join FN_INLS_DEALERGROUP On I.LENDCODE= FN_INLS_DEALERGROUP.GROUPID AND GROUPHEADER = 'Lender Ownership' AND STARTDATE<=(SELECT SYSDATE FROM DUAL) AND(FN_INLS_DEALERGROUP.ENDDATE >= (SELECT SYSDATE FROM DUAL) OR FN_INLS_DEALERGROUP.ENDDATE IS NULL) "
                     + "left join FN_INLS_INVESTORPRODUCT M on M.INVESTORPRODID =FN_INLS_DEALERGROUP.INVESTORPRODID  AND  STARTDATE<=(SELECT SYSDATE FROM DUAL)  AND(M.ENDDATE >= (SELECT SYSDATE FROM DUAL) OR M.ENDDATE IS NULL)  "
                     + "left  join PARAMETERDETAIL On M.PARAMETERDETAILID2= PARAMETERDETAIL.ALPHACODE  AND PARAMETERDETAIL.PARAHEADERID = 120 "
                     + "left JOIN PARAMETERHEADER ON PARAMETERHEADER.PARAHEADERID = PARAMETERDETAIL.PARAHEADERID "
                     + "LEFT OUTER JOIN  CUSTOMER ON CUSTOMER.CUSTOMERID = L5.CUSTOMERID "
                     + "LEFT OUTER JOIN  ADDRESS ON ADDRESS.ADDRESSID = CUSTOMER.ADDRESSID "
                     + "left outer join  (" 
                     + "	SELECT "
                                                + "EQ.FIRMNUMBER AS FIRMNUMBER,"
                                                + "EQ.ACCOUNTNO AS ACCOUNTNO, "
                                                + "EQ.INVESTORREFNO AS INVESTORREFNO, "
                                                + "EQ.VEHREGNO AS VEHREGNO, "
                                                + "EQ.VEHFORMATION AS VEHFORMATION, "
                                                + "EQ.VEHMODEL AS VEHMODEL, "
                                                + "EQ.VEHBASEPRICE AS VEHBASEPRICE, "
                                                + "EQ.FULLYINSTALLEDPRICE AS FULLYINSTALLEDPRICE, "
                                                + "EQ.ACCESSORYPRICE AS ACCESSORYPRICE, "
                                                + "EQ.FUELTYPE AS FUELTYPE, "
                                                + "EQ.VYEAR AS VYEAR, "
                                                + "EQ.VENGINECAPACITY AS VENGINECAPACITY, "
                                                + "EQ.VCHASSISNO AS VCHASSISNO, "
                                                + "EQ.USAGECONDITIONS AS USAGECONDITIONS, "
                                                + "EQ.VCOLOR AS VCOLOR, "
                                                + "EQ.VCO2 AS VCO2, "
                                                + "EQ.ECOPENALTY AS ECOPENALTY, "
                                                + "EQ.NEWVEHICLE AS NEWVEHICLE, "
                                                + "EQ.OBSOLETE AS OBSOLETE, "
                                                + "EQ.STATEREGNBY AS STATEREGNBY, "
                                                + "EQ.VEHICLEID AS VEHICLEID, "
                                                + "EQ.VEHICLECODE AS VEHICLECODE, "
                                                + "EQ.VEHICLEDESC AS VEHICLEDESC, "
                                                + "EQ.MODLALPHA AS MODLALPHA, "
                                                + "EQ.SPECTYPE AS SPECTYPE, "
                                                + "EQ.FUELTYPEDESC AS FUELTYPEDESC, "
                                                + "EQ.REGNPLATE1 AS REGNPLATE1, "
                                                + "EQ.REGNPLATE2 AS REGNPLATE2, "
                                                + "EQ.REGNPLATE3 AS REGNPLATE3, "
                                                + "EQ.MANUFACTDATE AS MANUFACTDATE, "
                                                + "EQ.VINNO AS VINNO, "
                                                + "EQ.CONVEQUIP AS CONVEQUIP, "
                                                + "EQ.EMISSIONSTAND AS EMISSIONSTAND, "
                                                + "EQ.MODELYEAR AS MODELYEAR, "
                                                + "EQ.CO2EMISSIONS AS CO2EMISSIONS, "
                                                + "EQ.CO2EMISSIONSUNITS AS CO2EMISSIONSUNITS, "
                                                + "EQ.ENGINESIZECC AS ENGINESIZECC, "
                                                + "EQ.SYSTEMCODE AS SYSTEMCODE, "
                                                + "EQ.DISPLACEMENTDESC AS DISPLACEMENTDESC, "
                                                + "EQ.BODYSTYLE AS BODYSTYLE, "
                                                + "EQ.GROSSVEHWT AS GROSSVEHWT, "
                                                + "EQ.MOMAUTH AS MOMAUTH, "
                                                + "EQ.VSRETAILPRICE AS VSRETAILPRICE, "
                                                + "EQ.PARTNUMBER AS PARTNUMBER  "
                                            + "FROM "
                                               + "VEHICLEXTK EQ,"
                                               + "FNINVESTOR W,"
                                               + "PDCFIGURINGX AA "
                                            + "WHERE  "
                                                + "EQ.FIRMNUMBER = AA.FIRMNUMBER AND  "
                                                + "EQ.ACCOUNTNO = AA.ACCOUNTNO AND  "
                                                + "EQ.INVESTORREFNO = W.INVESTORREFNO AND "
                                                + "EQ.VEHREGNO = AA.VEHREGNO AND "
                                                + "AA.VALIDFROM = TO_DATE('01-Jan-01', 'DD-MM-YY') AND  "
                                                + "AA.STATUS IN('A', ' ') AND  "
                                                + "EQ.DELETEFLAG = '0' "
                        + ")  Q ON Q.ACCOUNTNO = i.ACCOUNTNO ";
                        // The CAH Closure Date column, shared by both statements, takes the GL
                        // payment entry date for one list of termination trigger texts, the status
                        // history date for another list, and null otherwise. Vehicle Sales Status
                        // depends only on DATEOFSALE: a null sale date gives Retained even when a
                        // sale invoice exists, and any sale date gives Sold. The notification
                        // status is blank when the vehicle is unsold. The sale currency is blank
                        // when either the sale date or the invoice is missing. For the invoice
                        // posting column, VATADHERENCE 1 takes RETURN_VAT. VATADHERENCE 2 takes
                        // the auction amount in that same blank case and the sale amount
                        // otherwise. Any other value gives an empty string.
                        lcsasqry5 = lcsasqry5 
                        + "LEFT OUTER JOIN  PARAMETERDETAIL TERMINATEREASON ON (TERMINATEREASON.ALPHACODE = I.TERMINATIONCODE  AND TERMINATEREASON.PARAHEADERID =121) "
                        + "LEFT OUTER JOIN  PARAMETERDETAIL TERMTRIGGER ON (TERMTRIGGER.TAGNAME = I.TERMINATIONCODE  AND TERMTRIGGER.PARAHEADERID =118) "
                        + "LEFT OUTER JOIN  STATUSHISTORY ON (STATUSHISTORY.HISTORYID = I.STATUSHISTORYID) "
                        + "LEFT OUTER JOIN  PARAMETERDETAIL PARA ON (PARA.ALPHACODE = I.BOOKTYPE  AND PARA.PARAHEADERID = 98) "
                        + "LEFT OUTER JOIN  TRANS GLPAYMENT ON (GLPAYMENT.TRANSID = I.TRANSIDPAYM) "
                        + "LEFT OUTER JOIN  TRANS ACCOUNTSETTLEMENT ON (ACCOUNTSETTLEMENT.TRANSID = I.TRANSIDNP) "
                        + "LEFT OUTER JOIN(SELECT  YY.MASTERID AS MASTERID, YY.OBJECTNO AS OBJECTNO, YY.INSURCODE AS INSURCODE, MM.INSURCOMPANYNO AS INSURCOM,MM.ANGLE AS ANGLE FROM MGHDT YY, INSURAUTH MM " +
  "WHERE(YY.TRANSNO = MM.COMPTRANSNO OR YY.TRANSNO = MM.TPTRANSNO OR YY.TRANSNO = MM.CANCELTRANSNO OR YY.TRANSNO = MM.BACKOUTTRANSNO ) ) INS ON (INS.OBJECTNO = Q.VEHICLEID) "

                        +"LEFT OUTER JOIN(SELECT  YY.ACCOUNTNO AS ACCOUNTNO, YY.OBJECTNO AS OBJECTNO, YY.INSURCODE AS INSURCODE, MM.INSURCOMPANYNO AS INSURCOM FROM MGHDT YY, INSURAUTH MM " +
  "WHERE(YY.TRANSNO = mm.COMPTRANSNO OR YY.TRANSNO = MM.TPTRANSNO OR YY.TRANSNO = MM.CANCELTRANSNO OR YY.TRANSNO = MM.BACKOUTTRANSNO ) ) FINPROVIDER ON(FINPROVIDER.OBJECTNO = Q.VEHICLEID) "

                        + "LEFT OUTER JOIN  PARAMETERDETAIL FINPROVIDERPARAMETER ON (FINPROVIDERPARAMETER.ALPHACODE = FINPROVIDER.INSURCODE  AND FINPROVIDERPARAMETER.PARAHEADERID = 161) "
                        + "LEFT OUTER JOIN  MGMST ON (MGMST.ACCOUNTNO = I.ACCOUNTNO  AND MGMST.FIRMNUMBER = I.FIRMNUMBER) "
                        + "LEFT OUTER JOIN  PMDEFN PMDEFN ON (PMDEFN.INSURCODE || PMDEFN.POLIC_NO = (SELECT MIN(DD.INSURCODE || DD.POLIC_NO ) FROM PMDEFN DD WHERE DD.CUSTOMERID = L9.CUSTOMERID)) "
                        + "LEFT OUTER JOIN  PARAMETERDETAIL COVERTYPE ON (COVERTYPE.PARADETAILID = I.UCOVERTYPEID  AND COVERTYPE.PARAHEADERID = 169) "
                        + "LEFT OUTER JOIN  FN_INLS_AMT_REPSREPH_REPAY_AATGDE N ON (N.ACCOUNTNO = I.ACCOUNTNO  AND N.MSOURCE = 'REGULARINSTALLMENT') "
                        + "LEFT OUTER JOIN  MGHAS ON (MGHAS.ACCOUNTNO = I.ACCOUNTNO  AND MGHAS.MSOURCE = 'INSURANCE') "
                        + "LEFT OUTER JOIN  MGHDT Am On (Am.ACCOUNTNO = i.ACCOUNTNO  AND Am.MSOURCE = 'INSURANCE') "
    
                  + "LEFT OUTER JOIN  PARAMETERDETAIL RISKCLASS ON (RISKCLASS.ALPHACODE = L6.CHAR_1V_4  AND RISKCLASS.PARAHEADERID = 154) "                
                  + "LEFT OUTER JOIN  FN_INLS_TERMLINKAGE On FN_INLS_TERMLINKAGE.PATH LIKE '%Negotiated%' AND FN_INLS_TERMLINKAGE.LENDCODE = I.LENDCODE "
                  + "LEFT OUTER JOIN  TRANS ACCOUNTSETTLEMENT2 On (ACCOUNTSETTLEMENT2.TRANSID = FN_INLS_TERMLINKAGE.FILTERCODE) "
                  + "LEFT OUTER JOIN  PARAMETERDETAIL PARATWO ON (PARATWO.ALPHACODE = ACCOUNTSETTLEMENT2.REVREASCODE  AND PARATWO.PARAHEADERID = 105) "

                  + "LEFT OUTER JOIN(SELECT MAX(YY.HISTORYID) AS HISTORYID,YY.ACCOUNTNO AS ACCOUNTNO,YY.INVESTOR_ID AS INVESTOR_ID,YY.ACCSTSDESC AS ACCSTSDESC," 
                  + "YY.ACCTYPDESC AS ACCTYPDESC,YY.LEASENUMBER AS LEASENUMBER,YY.BRANCHCODE AS BRANCHCODE,YY.CUSTOMERID AS CUSTOMERID,YY.ADDRESSTYPE AS ADDRESSTYPE,"
                  + "YY.ADDRESS1 AS ADDRESS1,YY.ADDRESS2 AS ADDRESS2 ,YY.ADDRESS3 AS ADDRESS3,YY.ADDRESS4 AS ADDRESS4,YY.ADDRESS5 AS ADDRESS5,YY.REGION AS REGION,"
                  + "YY.POSTALREGION AS POSTALREGION,YY.COUNTRYID AS COUNTRYID,YY.L5CUSTOMERID AS L5CUSTOMERID,YY.SFAMILY AS SFAMILY,YY.FAMILY AS FAMILY, YY.CATEGORY AS CATEGORY,"
                  + "YY.TERMLENGTH AS TERMLENGTH, YY.RATE AS RATE ,YY.TYPE AS TYPE,YY.PATH AS PATH,YY.ANGLEID AS ANGLEID,YY.UINSURCODE AS UINSURCODE,YY.INSSTL AS INSSTL,"
                  + "YY.INSUEXPIRY AS INSUEXPIRY,YY.REPAYTYPEDESC AS REPAYTYPEDESC,YY.REPAYTYPECODE AS REPAYTYPECODE,YY.AUCTIONDATE AS AUCTIONDATE,YY.ORGCODE AS ORGCODE,"
                  + "YY.SALEINVOICEDATE AS SALEINVOICEDATE,YY.RETURNVATDATE AS RETURNVATDATE,YY.DATEOFDELIVERY AS DATEOFDELIVERY,YY.AUCTIONINVOICEAMT AS AUCTIONINVOICEAMT,"
                  + "YY.SALEINVOICEAMT AS SALEINVOICEAMT,YY.RETURNVAT AS RETURNVAT,YY.CURRENCYCODE AS CURRENCYCODE,YY.REFERENCEDATE AS REFERENCEDATE,YY.HISTDATE AS HISTDATE,YY.VEHICLEID AS VEHICLEID "
                  + "FROM (SELECT I.ACCOUNTNO AS ACCOUNTNO,I.LENDCODE AS INVESTOR_ID,B.ACCSTSDESC AS ACCSTSDESC,C.ACCTYPDESC AS ACCTYPDESC,D.LEASENUMBER AS LEASENUMBER,"
                  + "D.BRANCHCODE AS BRANCHCODE,D.CUSTOMERID AS CUSTOMERID,E.ADDRESSTYPE AS ADDRESSTYPE,E.ADDRESS1 AS ADDRESS1,E.ADDRESS2 AS ADDRESS2,E.ADDRESS3 AS ADDRESS3,"
                  + "E.ADDRESS4 AS ADDRESS4,E.ADDRESS5 AS ADDRESS5,E.REGION AS REGION,E.POSTALREGION AS POSTALREGION,E.COUNTRYID AS COUNTRYID,L5.CUSTOMERID AS L5CUSTOMERID,"
                  + "K.SFAMILY AS SFAMILY,K.FAMILY AS FAMILY,K.CATEGORY AS CATEGORY, K.TERMLENGTH AS TERMLENGTH,K.RATE AS RATE,L.TYPE AS TYPE,L.PATH AS PATH,L.ANGLEID AS ANGLEID,"
                  + "I.UINSURCODE AS UINSURCODE,I.INSSTL AS INSSTL,I.INSUEXPIRY AS INSUEXPIRY,G.REPAYTYPEDESC AS REPAYTYPEDESC,G.REPAYTYPECODE AS REPAYTYPECODE,"
                  + "DD.AUCTIONDATE AS AUCTIONDATE,I.ORGCODE AS ORGCODE,DD.SALEINVOICEDATE AS SALEINVOICEDATE ,DD.RETURNVATDATE AS RETURNVATDATE ,"
                  + "DD.DATEOFDELIVERY AS DATEOFDELIVERY,DD.AUCTIONINVOICEAMT AS AUCTIONINVOICEAMT ,DD.SALEINVOICEAMT AS SALEINVOICEAMT,DD.RETURNVAT AS RETURNVAT ,"
                  + "DD.CURRENCYCODE AS CURRENCYCODE, ZZ.REFERENCEDATE AS REFERENCEDATE, N.HISTDATE AS HISTDATE, Z.VEHICLEID AS VEHICLEID, W.HISTORYID AS HISTORYID "
                  + "FROM FNINVESTOR I, ACCSTS B,ACCTYP C,DPNPAY D,ADDRESS E,FN_INLS_PRODUCT K,FN_INLS_TERMLINKAGE L,REPAYTYPE G,CUSTOMER L5, "
                  + "(SELECT MAX(HISTORYID) AS HISTORYID,ACCOUNTNO FROM FN_INLS_EMP_STATUS WHERE STATUSID = 1 GROUP BY ACCOUNTNO) WW, "
                  + "(SELECT MAX(LOGID) AS LOGID,HELPKEYFIELD FROM AUDITTRAIL WHERE TABLENAME = 'FN_INLS_DATATOPROPOSAL' GROUP BY HELPKEYFIELD) XX, "
                  + "(SELECT MAX(TRANSDTLID) AS TRANSDTLID,ACCOUNTNO,TAGNAME,CASE WHEN (TAGNAME ='DPNPAY.RCUST_IND') THEN VALUEAFTER ELSE NULL END AS ONESTIND,"
                  + "CASE WHEN (TAGNAME ='DPNPAY.BCUST_IND') THEN VALUEAFTER ELSE NULL END AS TWONDIND FROM TRANSDTL WHERE TAGNAME IN ('DPNPAY.RCUST_IND','DPNPAY.BCUST_IND') GROUP BY ACCOUNTNO,TAGNAME,VALUEAFTER) FF,"
                  + "(SELECT MAX(YY.HISTORYID) AS HISTORYID,YY.ACCOUNTNO AS ACCOUNTNO,YY.INVESTORREFNO AS INVESTORREFNO,YY.VEHREGNO AS VEHREGNO FROM FN_INLS_INSUR YY GROUP BY YY.ACCOUNTNO,YY.INVESTORREFNO,VEHREGNO) W,"
                  + "INSURAUTH Y,VEHICLEXTL Z, TX DD,HIR ZZ,(SELECT MAX(Y.HISTORYID) AS HISTORYID,Y.ACCOUNTNO AS ACCOUNTNO,Y.HISTDATE AS HISTDATE "
                  + "FROM FN_INLS_EMP_STATUS Y,EMPMATSTSV Z WHERE Y.ACCOUNTNO = Z.ACCOUNTNO GROUP BY Y.ACCOUNTNO,Y.HISTDATE) N "
                  + "WHERE I.ACCSTSID = B.ACCSTSID AND I.ACCTYPID = C.ACCTYPID AND I.ACCOUNTNO = D.ACCOUNTNO AND D.ADDRESSID = E.ADDRESSID AND I.LENDCODE = K.LENDCODE  AND I.LENDCODE = L.LENDCODE AND I.ACCOUNTNO = W.ACCOUNTNO "
                  + "AND I.INVESTORREFNO = W.INVESTORREFNO AND VEHREGNO = W.VEHREGNO AND verdate BETWEEN INSURDATE AND INSUREXPIRYDATE AND I.REPAYTYPEID = G.REPAYTYPEID AND D.CUSTOMERID = L5.CUSTOMERID AND  Z.ACCOUNTNO = DD.ACCOUNTNO AND "
                  + "Y.OBJECTNO = Z.VEHICLEID AND Z.ACCOUNTNO = ZZ.ACCOUNTNO AND I.ACCOUNTNO = WW.ACCOUNTNO AND I.ACCOUNTNO = XX.HELPKEYFIELD AND I.ACCOUNTNO = FF.ACCOUNTNO   AND ((WW.ACCOUNTNO = N.ACCOUNTNO AND WW.HISTORYID = N.HISTORYID) OR N.ACCOUNTNO IS NULL) "
                 + "AND (( CASE WHEN ( Last_day(add_months(trunc(sysdate,'MM'),-1))) <=N.HISTDATE THEN  xx.LOGID || '-1ID' ELSE  'ALLACCOUNT'  END ) IN (SELECT MAX( CASE WHEN ( Last_day(add_months(trunc(sysdate,'MM'),-1))) <=N.HISTDATE THEN  R.LOGID || '-1ID'  ELSE  'ALLACCOUNT' END )AS LOGID"
                 + " FROM AUDITTRAIL R,(SELECT MAX(HISTORYID) AS HISTORYID,ACCOUNTNO FROM FN_INLS_EMP_STATUS WHERE STATUSID = 1 GROUP BY ACCOUNTNO) X,(SELECT MAX(HISTORYID) AS HISTORYID,ACCOUNTNO FROM FN_INLS_EMP_STATUS WHERE STATUSID = 2  GROUP BY ACCOUNTNO) Y,EMPMATSTSV Z WHERE R.HELPKEYFIELD = X.ACCOUNTNO "
                 + "AND X.ACCOUNTNO = Y.ACCOUNTNO AND R.HELPKEYFIELD = Z.ACCOUNTNO AND TO_CHAR(R.HISTORYDATE,'YYYY-MM') <=( TO_CHAR((Last_day(add_months(trunc(sysdate,'MM'),-1))),'YYYY-MM') ) GROUP BY X.ACCOUNTNO)) ORDER BY VERDATE DESC, verno DESC) YY GROUP BY YY.ACCOUNTNO,YY.INVESTOR_ID,YY.ACCSTSDESC,YY.ACCTYPDESC,YY.LEASENUMBER,YY.BRANCHCODE,YY.CUSTOMERID,"
                 + "YY.ADDRESSTYPE,YY.ADDRESS1,YY.ADDRESS2,YY.ADDRESS3,YY.ADDRESS4,YY.ADDRESS5,YY.REGION,YY.POSTALREGION,YY.COUNTRYID,YY.L5CUSTOMERID,YY.SFAMILY,YY.FAMILY,YY.CATEGORY,"
                 + "YY.TERMLENGTH,YY.RATE,YY.TYPE,YY.PATH,YY.ANGLEID,YY.UINSURCODE,YY.INSSTL,YY.INSUEXPIRY,YY.REPAYTYPEDESC,YY.REPAYTYPECODE,YY.AUCTIONDATE,YY.ORGCODE,YY.SALEINVOICEDATE,"
                 + "YY.RETURNVATDATE,YY.DATEOFDELIVERY,YY.AUCTIONINVOICEAMT,YY.SALEINVOICEAMT,YY.RETURNVAT,YY.CURRENCYCODE,YY.REFERENCEDATE,YY.HISTDATE,YY.VEHICLEID) H ON (H.ACCOUNTNO = MGMST.ACCOUNTNO) ";

                    // Inside H, Last_day(add_months(trunc(sysdate,'MM'),-1)) is the last day of
                    // the month before the current one. When that day is on or before N.HISTDATE,
                    // the account's key becomes its latest audit LOGID plus -1ID (42 gives
                    // 42-1ID); otherwise the key is ALLACCOUNT. The row survives only if that key
                    // is among the values of the inner audit query. That query applies the same
                    // rule per account to audit rows whose history month is not later than that
                    // month.
                    lcsasqry5 = lcsasqry5 + "left join PMREGISTER on PMREGISTER.POLIC_NO = H.UINSURCODE  AND PMREGISTER.FIRMNUMBER = :pFirmnumber";
                    // Because lcAccountjoins is shared, a table added to it reaches both
                    // statements.
                    lcsasqry5 = lcsasqry5 + " LEFT JOIN MGHDT ON (MGHDT.OBJECTNO = H.VEHICLEID AND MGHDT.INSUOVER = (SELECT MAX(INSUOVER) FROM MGHDT WHERE OBJECTNO=H.VEHICLEID GROUP BY OBJECTNO)) "
                        + lcAccountjoins;
                    // This tail matches the first statement's, so the branch and date filters act
                    // the same on either statement. Among the other columns, COOLING OFF PERIOD
                    // joins the tenor value and tenor with a space, so 14 and DAYS give 14 Days.
                    // Single Premmium Deduction is Upfront only for INSTLCALCCODE 1, and a null
                    // code gets the long text. The prime classification keeps Prime and turns
                    // anything else, null included, into Non Prime. The early repayment column
                    // sums CASH amounts that have principal received and a value date before the
                    // entry date, and it is null when there are none.
                    lcsasqry5 = lcsasqry5 + "WHERE 1 = 1 " + lcBranchcondition + lcdatecondition;
                }
                // pFirmnumber is added on every path, after any branch parameters, and both
                // statements reference it through the PMREGISTER join.
                loCmd.Parameters.Add(new OracleParameter("pFirmnumber", loVelmera.gcFirmnumber));
                // The text is attached only now, after every parameter it names has been added.
                loCmd.CommandText = lcsasqry5;
                loCmd.Connection = loVelmera.gcConn;
                // The adapter wraps loCmd and is stored on loVelmera.moDataadapter, replacing any
                // earlier adapter.
                loVelmera.moDataadapter = new OracleDataAdapter(loCmd);
                // Fill runs on the already open gcConn and leaves it open.
                loVelmera.moDataadapter.Fill(loDt);
                // The success path returns the table, even when it has no rows, without closing
                // gcConn, unlike every failure path after the connection check.
                return loDt;
            }

            catch (Exception lcsasqryErr)
            {
                int liErrorNumber = 0;
                if (Regex.IsMatch(lcsasqryErr.StackTrace, @":line\s\d+"))
                {
                    // The rounded Val of the match index is positive whenever the match does not
                    // start the trace.
                    if (Math.Round(Conversion.Val(Regex.Match(lcsasqryErr.StackTrace, @":line\s\d+").Index)) > 0)
                    {
                        int.TryParse(Regex.Match(lcsasqryErr.StackTrace,
        @":line (\d+)").Groups[1].Value, out liErrorNumber);
                    }
                }
                // The message joins the exception text, the method name and the line number.
                loVelmera.gcErrormessage = "Class - " + lcsasqryErr.Message + Environment.NewLine
                    + " Function - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ":line" + liErrorNumber;
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                {
                    loVelmera.gcConn.Close();
                }
                // Logged under CI with the user id and login address concatenated and the query
                // text as far as it was built.
                loVelmera.WriteToErrorLog("CI", lcsasqryErr.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcsasqry5);
                return null;
            }
        }
    }
}
