/*
 * Builds and runs one Oracle query that lists order rows from TBLPDCORDER together with the
 * ordering client, a bill-to client and an alternate-address client, all three read from CLIENT,
 * plus an optional region row. The caller's session object supplies the open connection, firm
 * number, branch, user and permission arrays. It also receives the status text in gcErrormessage
 * and keeps the data adapter that fills the result. The method checks the connection, process
 * bitness and bill filter first. It then assembles client-range, branch-permission,
 * family-permission and failure-history clauses as strings and joins them into the final WHERE
 * clause before filling a DataTable.
 */
using System;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
namespace Billdetails
{
    public partial class clientbill
    {
        /// <summary>
        /// Returns the filled table on success, or null after setting gcErrormessage with a numeric
        /// prefix. The connection must already be open. The method closes it on every failure path
        /// but leaves it open on success. Only selections whose absolute value is 1, 4 or 5 produce
        /// SQL.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcBillfilter, string tcBackend, Velmera.branomex loVelmera, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname, string tcClientfilter, int tnPrintbouncedcontract, int tnOnlyfailures, string tcDigitalfilter, bool tlPrintatho)
        {
            // Starts empty so the catch block can log whatever SQL had been built when an
            // exception happened, or an empty string if it failed before any was built.
            string lcSqlstring=string.Empty;
            string lcClientrefinestring;
            DataTable loRetbilldetails;
            string lcSubbranchpermission;
            string lcFamilypermsission;
            // Holds the source line number parsed from the exception stack trace, or 0 if none is
            // found.
            int lnI,lnErrnoForSQLErrorLog=0;
            string lcFailhist;
            string lcBouncefilter;
           
            try
            {
                // An unopened connection is reported without closing anything, because there is
                // nothing open to close.
                if (loVelmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "989-Connection cannot be opened Please contact Lornetro support";

                    return null;
                }
                // A 32-bit process on a 64-bit operating system is refused before any SQL is
                // built, and the open connection is closed.
                if (System.Environment.Is64BitOperatingSystem == true)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "254-Please change the platform of the project to 'Any CPU' or 'x64' to load 64 bit dll";
                        if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }

                        return null;
                    }
                }
                // The bill filter is appended as raw SQL later, so a null or empty value stops the
                // call here.
                if (string.IsNullOrEmpty(tcBillfilter) == true )
                {
                    loVelmera.gcErrormessage ="154837 - Recon number/ Firm std expcnt is null. Please contact Lornetro";
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
            
                lcClientrefinestring = string.Empty;
                
                // Each comma splits the list into a new quoted item, and embedded quotes are
                // doubled first. For example "A,B" becomes AND CLIENT.CLOIOW IN ('A','B'). A null
                // tcClientfilter throws here and ends up in the catch block.
                if (tcClientfilter.Trim() != string.Empty)
                {
                    lcClientrefinestring+= "AND CLIENT.CLOIOW IN ('" + tcClientfilter.Replace("'", "''").Replace(",", "','") + "')";
                }
                // The code range is added only when both start and end are non-empty. A single
                // bound is ignored.
                if (string.IsNullOrEmpty(tcStartclientcode) == false )
                {
                    if (string.IsNullOrEmpty(tcEndclientcode) == false )
                    {
                        lcClientrefinestring = lcClientrefinestring + " AND CLIENT.CLOCODE BETWEEN '" + tcStartclientcode.Replace("'", "''") + "' AND '" + tcEndclientcode.Replace("'", "''") + "'";
                    }
                }
                // The name range follows the same rule: both bounds are needed, or no name filter
                // is added.
                if (string.IsNullOrEmpty(tcStartclientname) == false && string.IsNullOrEmpty(tcEndclientname) == false)
                {
                    lcClientrefinestring = lcClientrefinestring + " AND CLIENT.CLONAM BETWEEN '" + tcStartclientname.Replace("'", "''") + "' AND '" + tcEndclientname.Replace("'", "''") + "'";
                }
                loRetbilldetails = new DataTable();
                lcSubbranchpermission = "";
                lcFamilypermsission = "";
                
                lnI = 0;
                // Permission clauses apply only to branch ids whose first character is "1", except
                // "155". Other branches get no branch or family restriction. An empty gcBranchid
                // throws in Substring and is handled by the catch.
                if (loVelmera.gcBranchid.Substring(0, 1) == "1")
                {
                    if (loVelmera.gcBranchid != "155")
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            // Up to 75 sub-branches, or any individual login, are written inline
                            // as an OR list. Larger sets are resolved in the database through the
                            // firm-prefixed FILTERLOGIN table instead.
                            if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
                            {
                                lcSubbranchpermission = " AND (";
                                // The list closes at the first blank entry after the current one.
                                // For {"A","B",""} the result is AND (CLIENT.CLOSNH='A' OR
                                // CLIENT.CLOSNH='B' ). On index 1 the next entry is blank, so " )"
                                // is appended and the loop breaks.
                                for (lnI = 0; lnI <= loVelmera.gaSubbranchho.Length - 1; lnI++)
                                {
                                    lcSubbranchpermission = lcSubbranchpermission + "CLIENT.CLOSNH='" +
                                        loVelmera.gaSubbranchho[lnI] + "'";

                                    // When the current entry is the last element, the bracket is
                                    // closed without looking ahead, so no index past the array end
                                    // is read.
                                    if (lnI + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchpermission += " OR ";
                                        }
                                        else
                                        {
                                            lcSubbranchpermission += " )";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcSubbranchpermission += " )";
                                    }
                                }
                            }
                            else
                            {
                                lcSubbranchpermission = " AND CLIENT.CLOSNH IN (";
                                // The user id has its quotes doubled and null is treated as empty.
                                // The firm number is used as a table-name prefix.
                                lcSubbranchpermission = lcSubbranchpermission + " SELECT SBR2 FROM " +
                                    loVelmera.gcFirmnumber + "FILTERLOGIN WHERE TRIM(USR)='" + (loVelmera.gcUserid ?? "").Replace("'", "''") + "'";
                                lcSubbranchpermission += ")";
                            }
                            // Family-type permissions are built only for sub-HO sessions. If
                            // several flags are set, the first one tested in the if/else chain
                            // below picks the column for every entry.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                lcFamilypermsission += " AND (";
                                // Uses the same stop-at-next-blank loop as the sub-branch list,
                                // but over gaSubbranchcode.
                                for (lnI = 0; lnI <= loVelmera.gaSubbranchcode.Length - 1; lnI++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcFamilypermsission = lcFamilypermsission + "CLIENT.CLOARE='" +
                                                loVelmera.gaSubbranchcode[lnI] + "'";

                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {

                                        lcFamilypermsission = lcFamilypermsission + "CLIENT.CLOSUB='" +
                                                loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {

                                        lcFamilypermsission = lcFamilypermsission + "CLIENT.CLOASC='" +
                                                loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {

                                        lcFamilypermsission = lcFamilypermsission + "CLIENT.CLOSAE='" +
                                                loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {

                                        // The cross-dealer filter matches a code in either dealer
                                        // column, so each entry adds two OR'ed conditions inside
                                        // the shared parentheses.
                                        lcFamilypermsission = lcFamilypermsission + "CLIENT.CLOASC='" +
                                                loVelmera.gaSubbranchcode[lnI] + "' OR CLIENT.CLOSAE='" + loVelmera.gaSubbranchcode[lnI] + "'";
                                    }

                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {

                                        lcFamilypermsission = lcFamilypermsission + "CLIENT.CLOASA='" +
                                                loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {

                                        lcFamilypermsission = lcFamilypermsission + "CLIENT.CLOAPA='" +
                                                loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    else
                                    {//relationship manager
                                        // Reached whenever the relationship flag is the only one
                                        // set, because the enclosing if guarantees at least one
                                        // flag is 1.
                                        lcFamilypermsission = lcFamilypermsission + "CLIENT.CLOCRM='" +
                                                loVelmera.gaSubbranchcode[lnI] + "'";
                                    }
                                    if (lnI + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcFamilypermsission += " OR ";
                                        }
                                        else
                                        {
                                            lcFamilypermsission += " )";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcFamilypermsission += " )";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A branch that is not sub-HO is limited to its own branch code, and
                            // no family clause is added.
                            lcSubbranchpermission = lcSubbranchpermission + "AND CLIENT.CLOSNH='" +
                                loVelmera.gcBranchcode + "'";
                        }
                    }
                }
                // The sign is dropped only for choosing the case. The bounced and pending checks
                // further down test the signed value. With -4 the case is entered, but the
                // TBLBOUNCEDINVOICE condition is not added.
                int tnSelection = Math.Abs(tnAngleselection);
                switch (tnSelection)
                {
                    case 1://DIRECT DELIVERY
                    case 4://Bounced
                    case 5://Pending Orders

                        // The failure-history clause is built only when one of the two flags is 1.
                        // If both are 1, the bounced-contract form wins.
                        lcFailhist = string.Empty;
                        if (tnPrintbouncedcontract == 1)
                        {
                            // Repeats the client list filter inside the subqueries, correlated to
                            // the outer CLIENT alias.
                            lcBouncefilter = "AND CLIENT.CLOIOW IN ('" + tcClientfilter.Replace("'", "''").Replace(",", "','") + "')";
                            // Requires a failure-history row for this order whose INBILID change
                            // gave a new number different from the old one.
                            lcFailhist += "EXISTS ( SELECT 1 FROM TBLDIGITALFAILHIST WHERE DBF='INVOICE' ";
                            lcFailhist = lcFailhist + " AND TBLDIGITALFAILHIST.FIRMNUMBER='" + loVelmera.gcFirmnumber + "'";
                            lcFailhist += " AND BPINUM=INVOICE.INUM AND INUMOR=INVOICE.INUMOR ";
                            lcFailhist += " AND FLD='INBILID'  AND INUM <> NEWINUM ";
                            lcFailhist = lcFailhist + tcDigitalfilter + " " + lcBouncefilter;
                            lcFailhist += " )";
                            // Also excludes orders already recorded as BILLSENT with bill type -2
                            // through any of the four listed NAM4 values. The digital filter and
                            // client list are applied again inside this subquery.
                            lcFailhist += " AND NOT EXISTS ( SELECT 1 FROM TBLALLBILLS WHERE INUM=INVOICE.INUM AND INGIMZ='BILLSENT' AND BILLTYPID=-2 AND NAM4 IN ( 'DI' , 'EA' , 'AC','SM') ";
                            lcFailhist = lcFailhist + " AND FIRMNUMBER='" + loVelmera.gcFirmnumber + "' ";
                            lcFailhist = lcFailhist + tcDigitalfilter + " " + lcBouncefilter;
                            lcFailhist += " ) ";
                        }
                        else if (tnOnlyfailures == 1)
                        {
                            // The only-failures form keeps just the EXISTS test, so orders already
                            // sent are not excluded.
                            lcBouncefilter = "AND CLIENT.CLOIOW IN ('" + tcClientfilter.Replace("'", "''").Replace(",", "','") + "')";
                            lcFailhist += "EXISTS ( SELECT 1 FROM TBLDIGITALFAILHIST WHERE DBF='INVOICE' ";
                            lcFailhist = lcFailhist + " AND TBLDIGITALFAILHIST.FIRMNUMBER='" + loVelmera.gcFirmnumber + "' ";
                            lcFailhist = lcFailhist + tcDigitalfilter + " ";
                            lcFailhist = lcFailhist + " AND BPINUM=INVOICE.INUM AND INUMOR=INVOICE.INUMOR AND FLD='INBILID'  AND INUM <> NEWINUM " + lcBouncefilter + " ) ";
                        }

                        // DISTINCT drops duplicate rows the comma joins can produce. The client
                        // name is cut to its first 100 characters.
                        lcSqlstring = "SELECT DISTINCT SUBSTR(CLIENT.CLONAM,1,100) AS CLONAM,CLIENT.CLOBPB,CLIENT.CLON1,CLIENT.CLON2,CLIENT.CLON3,";
                        lcSqlstring = lcSqlstring + "NVL(CLIENT.CLONB1,'') AS CLONB1,NVL(CLIENT.CLONB2,'') AS CLONB2,NVL(CLIENT.CLOREX,'') AS CLOREX,";
                        lcSqlstring = lcSqlstring + "NVL(CLIENT.CLOCO1,'') AS CLOCO1,NVL(CLIENT.CLOCDE,'') AS CLOCDE,NVL(CLIENT.CLOCO2,'') AS CLOCO2,";
                        lcSqlstring = lcSqlstring + "NVL(CLIENT.CLOTE1,'') AS CLOTE1,NVL(CLIENT.CLOTE2,'') AS CLOTE2,NVL(CLIENT.CLOREM,'') AS CLOREM,";
                        lcSqlstring = lcSqlstring + "NVL(CLIENT.CLOMOB,'') AS CLOMOB,NVL(CLIENT.CLOFAX,'') AS CLOFAX,";
                        lcSqlstring = lcSqlstring + "CLIENT.CLOPOS,CLIENT.CLOSAL,NVL(CLIENT.CLONA1,'') AS CLONA1,NVL(CLIENT.CLONA2,'') AS CLONA2,";
                        lcSqlstring = lcSqlstring + "NVL(CLIENT.CLONA3,'') AS CLONA3,NVL(CLIENT.CLOMN1,'') AS CLOMN1,NVL(CLIENT.CLOMN2,'') AS CLOMN2,";
                        lcSqlstring = lcSqlstring + "NVL(CLIENT.CLOMN3,'') AS CLOMN3,BILLTO.CLOCDE AS BILLTOCLOCDE,BILLTO.CLOCO1 AS BILLTOCLOCO1,BILLTO.CLOCO2 AS BILLTOCLOCO2,";
                        lcSqlstring = lcSqlstring + "BILLTO.CLOTE1 AS BILLTOCLOTE1,BILLTO.CLOTE2 AS BILLTOCLOTE2,BILLTO.CLOREM AS BILLTOCLOREM, ";
                        lcSqlstring = lcSqlstring + "BILLTO.CLOMOB AS BILLTOCLOMOB,BILLTO.CLOFAX AS BILLTOCLOFAX,";
                        lcSqlstring = lcSqlstring + "BILLTO.CLOPOS AS BILLTOCLOPOS,BILLTO.CLOSAL AS BILLTOCLOSAL,BILLTO.CLONA1 AS BILLTOCLONA1,";
                        lcSqlstring = lcSqlstring + "BILLTO.CLONA2 AS BILLTOCLONA2,BILLTO.CLONA3 AS BILLTOCLONA3,";
                        lcSqlstring = lcSqlstring + "BILLTO.CLOMN1 AS BILLTOCLOMN1,BILLTO.CLOMN2 AS BILLTOCLOMN2,";
                        // CODEX joins the region name with spaces removed, the region code, and
                        // the alternate client's CLOREX with spaces removed. If the outer-joined
                        // region is missing, the Oracle string concatenation treats its null parts
                        // as empty.
                        lcSqlstring = lcSqlstring + "BILLTO.CLOMN3 AS BILLTOCLOMN3,ADDALT.CLON6,(REPLACE(STAX.RGNNAM,' ', '') || STAX.RGNCODE || REPLACE(ADDALT.CLOREX,' ', '')) AS CODEX,ADDALT.CLOMOB,ADDALT.CLOPOS,ADDALT.CLOSAL,";
                        lcSqlstring = lcSqlstring + "ADDALT.CLONA1,ADDALT.CLONA2,ADDALT.CLONA3,ADDALT.CLOMN1,ADDALT.CLOMN2,ADDALT.CLOMN3,";
                        lcSqlstring += "INVOICE.IVRIOB,INVOICE.IVRCDE,INVOICE.INUM,INVOICE.INUMOR, ";
                        // Joins by listing tables and conditions in the WHERE clause. CLIENT
                        // appears three times under the aliases CLIENT, BILLTO and ADDALT.
                        lcSqlstring += "INVOICE.INUMFS,INVOICE.INUMFSO, INVOICE.INDAT,INVOICE.IVRPAC,INVOICE.IVRAMT,INVOICE.IVRADD,INVOICE.IVRPRT FROM TBLPDCORDER INVOICE, ";
                        lcSqlstring += "CLIENT CLIENT, CLIENT BILLTO,";
                        lcSqlstring += "CLIENT ADDALT,SYSTEM.RGN STAX WHERE INVOICE.FIRMNUMBER=CLIENT.FIRMNUMBER ";
                        lcSqlstring = lcSqlstring + "AND INVOICE.FIRMNUMBER='" + loVelmera.gcFirmnumber + "' ";
                        lcSqlstring += "AND CLIENT.CLOIOW=INVOICE.IVRIOB ";
                        // Bill-to matching strips every 'Z' from both keys, so a CLOADR of "Z123"
                        // matches a CLOCLI of "123".
                        lcSqlstring += "AND BILLTO.FIRMNUMBER=CLIENT.FIRMNUMBER AND REPLACE(BILLTO.CLOADR, 'Z', '') = REPLACE(CLIENT.CLOCLI, 'Z', '') ";
                        lcSqlstring += "AND ADDALT.FIRMNUMBER=CLIENT.FIRMNUMBER AND INVOICE.IVRIOW=ADDALT.CLOIOW ";
                        // The refine string is inserted with a leading space because it may begin
                        // with AND and no separator.
                        lcSqlstring = lcSqlstring + " " + lcClientrefinestring;
                        lcSqlstring += " AND INVOICE.IVRCDE=ADDALT.CLOCOD AND INVOICE.IVRADD=ADDALT.CLOADD ";
                        if (tlPrintatho)
                        {
                            // Printing at head office keeps only bill-to addresses whose
                            // Z-stripped code is listed in BILLSUBHO.
                            lcSqlstring += " AND REPLACE(BILLTO.CLOADR,'Z','') IN ( SELECT CLOSNH FROM BILLSUBHO ) ";
                        }
                        if (tnAngleselection == 4 || tnAngleselection == 5)
                        {
                            if (tnAngleselection == 4)
                            {
                                // Selection 4 keeps only orders that have a bounced-invoice
                                // record.
                                lcSqlstring += " AND EXISTS ( SELECT 1 FROM TBLBOUNCEDINVOICE WHERE INUM=INVOICE.INUM AND INUMOR=INVOICE.INUMOR ) ";
                            }
                            else
                            {
                                // Selection 5 keeps only orders with no BILLSENT record of any
                                // bill type.
                                lcSqlstring += " AND NOT EXISTS ( SELECT 1 FROM TBLALLBILLS WHERE INUM=INVOICE.INUM AND INGIMZ='BILLSENT' ) ";
                            }
                        }
                        if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
                        {
                            // lcFailhist starts with EXISTS, so it needs the AND connector added
                            // here.
                            lcSqlstring = lcSqlstring + " AND " + lcFailhist;
                        }
                        // The bill filter and the two permission clauses are appended in that
                        // order with no separator. The bill filter therefore has to start with its
                        // own connector.
                        lcSqlstring = lcSqlstring + tcBillfilter + lcSubbranchpermission + lcFamilypermsission;
                        // The Oracle (+) marker makes STAX optional, so rows without a matching
                        // region are kept, with null region columns.
                        lcSqlstring += " AND STAX.RGNCODE (+) = ADDALT.RGNCODE ";
                        // Only the exact text "IN (1)" selects IVRIOW 1. Any other value,
                        // including "NOT IN (1,120)", excludes 1 and 120.
                        switch (tcOrdercriteria)
                        {
                            case "IN (1)":
                                lcSqlstring += " AND INVOICE.IVRIOW IN (1) ";
                                break;
                            case "NOT IN (1,120)":
                                lcSqlstring += " AND INVOICE.IVRIOW NOT IN (1,120)";
                                break;
                            default:
                                lcSqlstring += " AND INVOICE.IVRIOW NOT IN (1,120)";
                                break;
                        }
                        break;
                }
                // The adapter is stored on the session object and replaces any earlier one. It
                // uses the connection that is already open.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loRetbilldetails);
                // On success the message carries the row count. For 12 rows it reads 0-No of
                // Rows-12.
                loVelmera.gcErrormessage = "0-No of Rows-" + loRetbilldetails.Rows.Count;
                return loRetbilldetails;
            }
            catch (Exception loEx)
            {
                lnErrnoForSQLErrorLog = 0;
                if (Regex.IsMatch(loEx.StackTrace, "(\\d+)$"))
                {
                    if (Regex.Match(loEx.StackTrace, "(\\d+)$").Index > 0)
                    {
                        int.TryParse(Regex.Match(loEx.StackTrace, "(\\d+)$").Value, out lnErrnoForSQLErrorLog);

                    }
                }
                // The error message combines the exception text, this method's name and the parsed
                // line number.
                loVelmera.gcErrormessage = "9875-" + loEx.Message + Environment.NewLine + " Method:" + MethodBase.GetCurrentMethod().Name + " Line No:" + lnErrnoForSQLErrorLog;

                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // The log entry gets the firm, the user id joined with the login address, and the
                // SQL text as far as it was built.
                loVelmera.WriteToErrorLog("Method: " + MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstring);

                return null;
            }
        }
    }
}
