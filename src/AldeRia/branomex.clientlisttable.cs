/*
 * Builds one Oracle SELECT for a client listing, runs it on the connection held by the
 * Velmera.branomex object passed in, and returns the rows as a DataTable, or null on any failure.
 * Control passes through five steps: check that the connection is open and the process bitness,
 * build branch and code filter fragments from that object's session arrays and flags, pick the SQL
 * shape from the absolute value of tnAngleselection, optionally append an ORDER BY, then fill
 * through an OracleDataAdapter. Status goes back through gcErrormessage on the same object, so the
 * caller reads it there, because a null return alone gives no reason. The connection must already
 * be open; the method closes it on the bitness mismatch and on any exception, and leaves it open
 * on success.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Velmera;
using System.Drawing.Imaging;
using System.Data;
using System.Diagnostics;
using System.Media;
using System.Security.Principal;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace AldeRia
{
    public partial class branomex
    {
        #region clientSYDALIA
        /// <summary>
        /// Returns the rows of whichever query shape the absolute value of tnAngleselection picks,
        /// or null when the connection is not open, when a 32-bit process runs on a 64-bit OS, or
        /// when anything throws. tcMainstring, tcSubstring and tcOrdercriteria are pasted into the
        /// SQL text exactly as given. Each must already be valid SQL for the place it lands, which
        /// in most cases is after the firm test, so it normally starts with " and ". loVelmera
        /// provides the connection, firm number, branch arrays and filter flags, and receives the
        /// adapter and the status text.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring,string tcBackend, Velmera.branomex loVelmera)
        {
            // Declared outside the try block so that the catch block can pass the SQL built so far
            // to the error log. If the failure happens before the switch, the log gets the empty
            // text.
            string lcsqlstr = string.Empty;
            // Created before any check, but only handed back after a successful Fill. Every early
            // exit and the catch block return null, so callers never receive a half-filled table.
            DataTable loTable = new DataTable();

            try
            {
                // The method never opens the connection itself. Any state other than Open,
                // including Connecting or Broken, ends the call here with no query built. The cast
                // requires gcConn to be a DbConnection, and the same object is later given to
                // OracleDataAdapter.
                if (((DbConnection)loVelmera.gcConn).State != ConnectionState.Open)
                {
                    // Status code for a connection that is not open. The connection is left as it
                    // is and null is returned, so the caller must open gcConn and call again.
                    loVelmera.gcErrormessage = "NODBCONN";
                    return null;
                }

                // The bitness test runs only on a 64-bit operating system. On a 32-bit OS any
                // process passes, and only a 32-bit process on a 64-bit OS is turned away.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        // Unlike the not-open case, this path also closes the connection. Any
                        // later call will therefore stop at the not-open check with "NODBCONN"
                        // until the caller reopens gcConn.
                        loVelmera.gcErrormessage = "64BITDLLFILE";

                        if (((DbConnection)loVelmera.gcConn).State == ConnectionState.Open)
                        {
                            ((DbConnection)loVelmera.gcConn).Close();
                        }
                        // No SQL has been built at this point, so nothing is logged.
                        // gcErrormessage is the only record of why the call returned null.
                        return null;
                    }
                }
                 
                // Collects WHERE fragments that each begin with " and ", built from gaSubbranchho,
                // gaSubbranchclient or gcBranchcode. Most cases append it after their own
                // conditions. It stays empty whenever the branch block below does not run.
                string lcBranchstringho = "";
                // Holds the OR group built from gaSubbranchcode under the filter flags. Among the
                // cases below, only 18 and 23 append it to their SQL.
                string lcBranchstring = "";
                int i = 0;
                string lcSubbraagentcode = "";
                string lcSubbraagentccode = "";
                // Set to 1 only in case 68, where it is concatenated into the SQL as the number
                // compared against Phasecode.
                int lnIsbrokerappgen = 0;
                string lcSubbrabrokertype = "";
                // Receives the number of rows Fill adds. The row count reported to the caller is
                // read from loTable instead.
                int lnsuc = 0;
                // These text pieces are filled only in case 53 and spliced into that case's WHERE
                // clause. Every other case leaves them empty.
                string lcSubbrafamilycode = "";
                string lcSubbrafamilycodesub = "";
                string lcSubbraclientcode = "";
                string lcJoinadvcl = "";
                string lcJoinadvsf = "";
                string lcSubbradealercode = "";
                string lcSubbrastaffcode = "";
                string lcSubbrateamcode = "";
                string lcSubbraintroducercode = "";
                // Holds the brokaddm join text, which only case 0 builds and appends to its FROM
                // clause.
                string lcSubbranch = "";

                lcBranchstringho = "";
                lcBranchstring = "";
                i = 0;

                // Branch restriction is built only when gcBranchid starts with "Y". Otherwise both
                // fragments stay empty, and queries carry only the firm test plus the caller's
                // fragments. An empty gcBranchid makes Substring throw, which lands in the catch
                // block and returns null with a PROCERROR message.
                if ((loVelmera.gcBranchid.Substring(0, 1) == "Y") && (loVelmera.gcBranchid != "HO"))
                {
                    // With gnSubho equal to 1 the filters are OR lists built from the session
                    // arrays. Any other value gives a single equality test against gcBranchcode in
                    // the else branch below.
                    if (loVelmera.gnSubho == 1)
                    {
                        i = 0;
                        // Opens a parenthesised group so that the OR terms added in the loop stay
                        // grouped under one AND. The loop closes it with " ) ", either on a blank
                        // next entry or at the last element.
                        lcBranchstringho = " and ( ";
                        for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
                        {
                            // Every case of this switch appends the same cl.Branchid test, so the
                            // selection does not change this list. Math.Abs makes a negative
                            // selection fall into the same case as its positive value.
                            switch (Math.Abs(tnAngleselection))
                            {
                                case 26:
                                     lcBranchstringho = lcBranchstringho + " cl.Branchid ='" + loVelmera.gaSubbranchho[i] + "'";            
                                    break;
                                case 27:
                                     lcBranchstringho = lcBranchstringho + " cl.Branchid ='" + loVelmera.gaSubbranchho[i] + "'";            
                                    break;
                                case 8:
                                case 18:
                                case 19:
                                case 20:
                                case 21:
                                    lcBranchstringho = lcBranchstringho + " cl.Branchid ='" + loVelmera.gaSubbranchho[i] + "'";      
                                    break;
                                default:
                                    lcBranchstringho = lcBranchstringho + " cl.Branchid ='" + loVelmera.gaSubbranchho[i] + "'";   
                                    break;
                            }

                            // Looks one entry ahead to choose between " or " and closing the
                            // group. For example, {"A","B"} yields " and (  cl.Branchid ='A' or
                            // cl.Branchid ='B' ) ": after A the next entry is not blank, so " or "
                            // is added, and B is the last element, so the else branch closes the
                            // group.
                            if ((i + 1) <= loVelmera.gaSubbranchho.Length - 1)
                            {
                                if (loVelmera.gaSubbranchho[i + 1].Trim() != "")
                                {
                                    lcBranchstringho = lcBranchstringho + " or ";
                                }
                                else
                                {
                                    lcBranchstringho = lcBranchstringho + " ) ";
                                    // The first blank entry ends the list, and any later entries
                                    // are ignored even when they are not blank. For example,
                                    // {"A","","C"} gives " and (  cl.Branchid ='A' ) ", and C
                                    // never reaches the query.
                                    break;
                                }
                            }
                            else
                            {
                                // Reached only for the last element of the array. It closes the
                                // group when no blank entry has ended the loop earlier.
                                lcBranchstringho = lcBranchstringho + " ) ";
                            }
                        }
                        // Builds the second fragment when any one of the eight filter flags equals
                        // exactly 1. The column each array entry is tested against is decided
                        // inside the loop by an if-else chain.
                        if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1
                            || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1
                            || (loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1))
                        {
                            i = 0;
                            lcBranchstring = lcBranchstring + " and ( ";
                            for (i = 0; i <= loVelmera.gaSubbranchcode.Length - 1; i++)
                            {
                                // The chain picks one column for every entry, and the first true
                                // flag wins in this order: family, subfamily, dealer, current
                                // dealer, cross dealer, team leader, introducer. For example, with
                                // both gnDealerfilter and gnTeamleaderfilter set to 1, every entry
                                // is tested against cl.branchcode. The relationship flag has no
                                // branch of its own and ends in the final else, which tests
                                // cl.clientcode.
                                if (loVelmera.gnFamilyfilter == 1)
                                {
                                    lcBranchstring = lcBranchstring + " cl.branchcode ='" + loVelmera.gaSubbranchcode[i] + "'";
                                }
                                else if (loVelmera.gnSubFamilyfilter == 1)
                                {
                                    lcBranchstring = lcBranchstring + " cl.branchcode ='" + loVelmera.gaSubbranchcode[i] + "'";
                                }
                                else if (loVelmera.gnDealerfilter == 1)
                                {
                                    lcBranchstring = lcBranchstring + " cl.branchcode ='" + loVelmera.gaSubbranchcode[i] + "'";
                                }
                                else if (loVelmera.gnCurDealerfilter == 1)
                                {
                                    lcBranchstring = lcBranchstring + " cl.branchcode ='" + loVelmera.gaSubbranchcode[i] + "'";
                                }
                                else if (loVelmera.gnCrossdealerfilter == 1)
                                {
                                    // Each entry adds two alternatives inside the same group. The
                                    // entry "X" adds " cl.branchcode ='X' or
                                    // cl.crossdealercode='X'", so a row matches on either column.
                                    lcBranchstring = lcBranchstring + " cl.branchcode ='" + loVelmera.gaSubbranchcode[i] + "' or cl.crossdealercode='" + loVelmera.gaSubbranchcode[i] + "'";
                                }
                                else if (loVelmera.gnTeamleaderfilter == 1)
                                {
                                    // The team leader and introducer flags test different columns,
                                    // cl.team and cl.introducercode, against the same
                                    // gaSubbranchcode entries.
                                    lcBranchstring = lcBranchstring + " cl.team ='" + loVelmera.gaSubbranchcode[i] + "'";
                                }
                                else if (loVelmera.gnIntroducerfilter == 1)
                                {
                                    lcBranchstring = lcBranchstring + " cl.introducercode ='" + loVelmera.gaSubbranchcode[i] + "'";
                                }
                                else
                                {
                                    lcBranchstring = lcBranchstring + " cl.clientcode ='" + loVelmera.gaSubbranchcode[i] + "'";
                                }
                                // Uses the same look-ahead close-and-break rule as the branch list
                                // above, applied to gaSubbranchcode: the first blank entry closes
                                // the group and stops the loop.
                                if ((i + 1) <= loVelmera.gaSubbranchcode.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchcode[i + 1].Trim() != "")
                                    {
                                        lcBranchstring = lcBranchstring + " or ";
                                    }
                                    else
                                    {
                                        lcBranchstring = lcBranchstring + " ) ";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcBranchstring = lcBranchstring + " ) ";
                                }
                            }
                        }
                       // Adds a second parenthesised group to lcBranchstringho, so a row must pass
                       // both the branch group and this client group. The test sits inside the
                       // gnSubho block and is never applied when gnSubho is not 1.
                       if (loVelmera.gnClientfilter == 1)
                        {
                            i = 0;
                            lcBranchstringho = lcBranchstringho + " and ( ";
                            for (i = 0; i <= loVelmera.gaSubbranchclient.Length - 1; i++)
                            {
                                // Selection 27 compares gaSubbranchclient entries with
                                // cl.applntcode. Every other selection compares them with
                                // cl.clientcode.
                                switch (Math.Abs(tnAngleselection))
                                {
                                    case 26:
                                        lcBranchstringho = lcBranchstringho + " cl.clientcode ='" + loVelmera.gaSubbranchclient[i] + "'";
                                        break;
                                    case 27:
                                        lcBranchstringho = lcBranchstringho + " cl.applntcode ='" + loVelmera.gaSubbranchclient[i] + "'";
                                        break;
                                    case 8:
                                    case 18:
                                    case 19:
                                    case 20:
                                    case 21:
                                        lcBranchstringho = lcBranchstringho + " cl.clientcode ='" + loVelmera.gaSubbranchclient[i] + "'";
                                        break;
                                    default:
                                        lcBranchstringho = lcBranchstringho + " cl.clientcode ='" + loVelmera.gaSubbranchclient[i] + "'";
                                        break;
                                }

                                // Applies the same close-or-continue logic to gaSubbranchclient,
                                // so entries after the first blank one are dropped.
                                if ((i + 1) <= loVelmera.gaSubbranchclient.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchclient[i + 1].Trim() != "")
                                    {
                                        lcBranchstringho = lcBranchstringho + " or ";
                                    }
                                    else
                                    {
                                        lcBranchstringho = lcBranchstringho + " ) ";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcBranchstringho = lcBranchstringho + " ) ";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Single-branch mode: one equality on cl.Branchid against gcBranchcode.
                        // Cases 8 and 18 to 21 append to lcBranchstringho rather than assign it,
                        // but it is still empty at this point, so the result differs only in
                        // spacing and case.
                        switch (Math.Abs(tnAngleselection))
                        {
                            case 26:
                                lcBranchstringho = " and cl.Branchid ='" + loVelmera.gcBranchcode + "' ";
                                break;
                            case 27:
                                lcBranchstringho = " and cl.Branchid ='" + loVelmera.gcBranchcode + "' ";
                                break;
                            case 8:
                            case 18:
                            case 19:
                            case 20:
                            case 21:
                                lcBranchstringho = lcBranchstringho + " And  cl.branchid = '" + loVelmera.gcBranchcode + "'";
                                break;
                            default:
                                lcBranchstringho = " and cl.branchid = '" + loVelmera.gcBranchcode + "' ";
                                break;
                        }
                    }


                }
                // The switch uses the absolute value, but several cases then compare the raw
                // tnAngleselection, so a negative input can take a different inner branch. A value
                // that matches no case leaves lcsqlstr empty. Because lcsqlstr is empty on entry,
                // a first line written as "lcsqlstr + ..." acts the same as a plain assignment.
                switch (Math.Abs(tnAngleselection))
                {
                    case 0:
                        // Only cl.* is selected, so the branchm and brokaddm joins add no columns.
                        // Each left join still repeats a client row once for every matching row it
                        // finds.
                        lcSubbranch = "left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";

                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode " + lcSubbranch;
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + lcBranchstringho;
                        break;
                    case 1:
                    case 17:
                        // Selections 1 and 17 both return a single cnt column. Selection 17 leaves
                        // out the ra self-join on relatchcode. In both, tcMainstring comes before
                        // the rewritten branch fragment.
                        if (Math.Abs(tnAngleselection) == 1)
                        {
                            lcsqlstr = " Select count(cA.ClientCode) cnt From clientm cA ";
                            lcsqlstr = lcsqlstr + " left outer join branchm b on b.branchid = cA.branchid and b.branchcode = cA.branchcode ";
                            lcsqlstr = lcsqlstr + " left outer join clientm ra on ra.firmnumber = cA.firmnumber and ra.clientcode = cA.relatchcode ";
                            lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cA.firmnumber and sr.clientcode = cA.staffrelatch ";
                            lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cA.firmnumber and iq.occupationcode = cA.occupationcode ";
                            lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = cA.firmnumber and eq.qualificode = cA.qualificode ";
                            lcsqlstr = lcsqlstr + " left outer join unit feu on feu.firmnumber = cA.firmnumber and feu.unitcode = cA.unitcode ";
                            lcsqlstr = lcsqlstr + " ";
                            lcsqlstr = lcsqlstr + " Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                            // This query names clientm as cA, so every "cl." in the branch
                            // fragment is rewritten to "cA.". Replace is case-sensitive, and the
                            // fragments are all built with lowercase "cl.", so each column is
                            // renamed. For example, " and cl.Branchid ='X' " becomes " and
                            // cA.Branchid ='X' ".
                            lcsqlstr = lcsqlstr + " " + tcMainstring + lcBranchstringho.Replace("cl.", "cA.");
                        }
                        else
                        {
                            lcsqlstr = " Select count(cA.ClientCode) cnt From clientm cA ";
                            lcsqlstr = lcsqlstr + " left outer join branchm b on b.branchid = cA.branchid and b.branchcode = cA.branchcode ";
                            lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cA.firmnumber and sr.clientcode = cA.staffrelatch ";
                            lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cA.firmnumber and iq.occupationcode = cA.occupationcode ";
                            lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = cA.firmnumber and eq.qualificode = cA.qualificode ";
                            lcsqlstr = lcsqlstr + " left outer join unit feu on feu.firmnumber = cA.firmnumber and feu.unitcode = cA.unitcode ";
                            lcsqlstr = lcsqlstr + " ";
                            lcsqlstr = lcsqlstr + " Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                            lcsqlstr = lcsqlstr + " " + tcMainstring + lcBranchstringho.Replace("cl.", "cA.");
                        }
                        break;
                    case 2:
                        lcsqlstr = "Select cl.*";
                        // Wraps clientm in a derived table named cl. tcMainstring is placed inside
                        // the parentheses, so it filters the inner rows and must use the cA alias.
                        // No branch fragment is added here.
                        lcsqlstr = lcsqlstr + "    From (  Select Column1 From clientm cA  ";
                        lcsqlstr = lcsqlstr + " Where cA.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + ") cl";
                        break;
                    case 3:
                    case 6:
                        // Compares the raw value, so -3 reaches this case through Math.Abs but
                        // builds the CLIENTDETAIL form of case 6.
                        if (tnAngleselection == 3)
                        {
                            lcsqlstr = "Select cl.*";
                            lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                            lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                            lcsqlstr = lcsqlstr + tcMainstring + tcSubstring;
                        }
                        else
                        {
                            lcsqlstr = "Select cl.*";
                            lcsqlstr = lcsqlstr + " From  (Select * FROM CLIENTDETAIL CL ";
                            lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + ") cl";
                        }
                        break;
                    case 300:
                        // Counts clients per dependants value. The CASE turns a null dependants
                        // value into 0, so dependants 2, 2 and null give the rows (2, 2) and (1,
                        // 0). GROUP BY is appended after both caller fragments, so those fragments
                        // must be plain WHERE conditions.
                        lcsqlstr = " Select count(cA.ClientCode) cnt ";
                        lcsqlstr = lcsqlstr + " ,case when NVL(cA.dependants,0) = 0 then 0 else cA.dependants END AS dependants From clientm cA ";
                        lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cA.firmnumber and sr.clientcode = cA.staffrelatch ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cA.firmnumber and iq.occupationcode = cA.occupationcode ";
                        lcsqlstr = lcsqlstr + " left outer join unit u on u.firmnumber = cA.firmnumber and u.unitcode = cA.unitcode ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " left outer join pincodedata p on p.pincode = cA.respincode";
                        // The pincodetype test sits in the ON clause, so clients without a
                        // matching pincodedata row still count. Case 5 puts the same test in
                        // WHERE, which removes such clients.
                        lcsqlstr = lcsqlstr + " and p.pincodetype = 'Respincode' ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cA.branchid and adv.branchcode = cA.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + tcMainstring + tcSubstring + " Group By cA.dependants";
                        break;
                    case 4:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + "  From (Select Column1 From clientm cA  Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'" + lcBranchstringho.Replace("cl.", "cA.");
                        lcsqlstr = lcsqlstr + ") cl Left outer join branchm b on b.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + tcSubstring + " ";
                        break;
                    case 5:
                        // Two SELECTs with identical column lists are joined by UNION. The first
                        // is filtered by tcMainstring and the second by tcSubstring, and UNION
                        // drops duplicate rows, so a client matching both appears once.
                        lcsqlstr = " Select cl.*  ,";
                        lcsqlstr = lcsqlstr + "  adv.BRANCHCODE as advbranchcode ,adv.BRANCHNAME AS branchname  ";
                        lcsqlstr = lcsqlstr + " ,case when NVL(cl.dependants,0) = 0 then 0 else cl.dependants END AS dependants from CLIENTM cL ";
                        lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cl.firmnumber and sr.clientcode = cl.staffrelatch ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cl.firmnumber and iq.occupationcode = cl.occupationcode ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = cl.firmnumber and eq.qualificode = cl.qualificode ";
                        lcsqlstr = lcsqlstr + " left outer join branchm b on b.FIRMNUMBER = cl.FIRMNUMBER and b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        // The OR on the next line sits outside the parentheses, so the country row
                        // is matched on ResCountry when Residentindicator is 'R' and on Offcountry
                        // when it is 'NR'. Any other indicator finds no country row.
                        lcsqlstr = lcsqlstr + " left outer join country c on (CL.Residentindicator='R' AND  C.CountryCode = CL.ResCountry ) ";
                        lcsqlstr = lcsqlstr + " OR (CL.Residentindicator='NR' AND C.CountryCode = CL.Offcountry ) ";
                        lcsqlstr = lcsqlstr + " left outer join pincodedata p on p.pincode = cl.respincode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        // Because the pincodetype test is in WHERE, a client with no matching
                        // pincodedata row fails it and is dropped from this half of the UNION.
                        lcsqlstr = lcsqlstr + " and p.pincodetype = 'Respincode' ";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + lcBranchstringho + " ";
                        lcsqlstr = lcsqlstr + " union ";
                        lcsqlstr = lcsqlstr + " Select cl.*  ,";
                        lcsqlstr = lcsqlstr + "  adv.BRANCHCODE as advbranchcode ,adv.BRANCHNAME AS branchname  ";
                        lcsqlstr = lcsqlstr + " ,case when NVL(cl.dependants,0) = 0 then 0 else cl.dependants END AS dependants from CLIENTM cL ";
                        lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cl.firmnumber and sr.clientcode = cl.staffrelatch ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cl.firmnumber and iq.occupationcode = cl.occupationcode ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = cl.firmnumber and eq.qualificode = cl.qualificode ";
                        lcsqlstr = lcsqlstr + " left outer join branchm b on b.FIRMNUMBER = cl.FIRMNUMBER and b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join country c on (CL.Residentindicator='R' AND  C.CountryCode = CL.ResCountry ) ";
                        lcsqlstr = lcsqlstr + " OR (CL.Residentindicator='NR' AND C.CountryCode = CL.Offcountry ) ";
                        lcsqlstr = lcsqlstr + " left outer join pincodedata p on p.pincode = cl.respincode";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " and p.pincodetype = 'Respincode'";
                        lcsqlstr = lcsqlstr + " " + tcSubstring + lcBranchstringho + " ";
                        break;
                    case 500:
                        // Same column list as one half of case 5, but with a single SELECT taking
                        // both caller fragments, and no pincodetype condition at all.
                        lcsqlstr = " Select cl.*  ,";
                        lcsqlstr = lcsqlstr + "  adv.BRANCHCODE as advbranchcode ,adv.BRANCHNAME AS branchname  ";
                        lcsqlstr = lcsqlstr + " ,case when NVL(cl.dependants,0) = 0 then 0 else cl.dependants END AS dependants from CLIENTM cL ";
                        lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cl.firmnumber and sr.clientcode = cl.staffrelatch ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cl.firmnumber and iq.occupationcode = cl.occupationcode ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = cl.firmnumber and eq.qualificode = cl.qualificode ";
                        lcsqlstr = lcsqlstr + " left outer join branchm b on b.FIRMNUMBER = cl.FIRMNUMBER and b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join country c on (CL.Residentindicator='R' AND  C.CountryCode = CL.ResCountry ) ";
                        lcsqlstr = lcsqlstr + " OR (CL.Residentindicator='NR' AND C.CountryCode = CL.Offcountry ) ";
                        lcsqlstr = lcsqlstr + " left outer join pincodedata p on p.pincode = cl.respincode  ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + tcSubstring + lcBranchstringho + " ";
                        break;
                    case 7:
                        lcsqlstr = "Select cl.* ";
                        // The firm test is applied inside the derived table and again outside it.
                        // Caller fragments and the branch fragment are added after the outer test.
                        lcsqlstr = lcsqlstr + " From  (Select * FROM clientdetail CL Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "') cl ";
                        lcsqlstr = lcsqlstr + " left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcBranchstringho;
                        break;
                    case 8:
                        lcsqlstr = "Select cl.* ";
                        // Adds unitname from the unit join and returns dependants as an int with
                        // nulls mapped to 0, next to the cl.* columns.
                        lcsqlstr = lcsqlstr + "  , u.unitname as unitname, cast(NVL(cl.dependants,0) as int) dependants From clientm cl ";
                        lcsqlstr = lcsqlstr + " left outer join clientm ra on ra.firmnumber = cl.firmnumber and ra.clientcode = cl.relatchcode";
                        lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cl.firmnumber and sr.clientcode = cl.staffrelatch";
                        lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cl.firmnumber and iq.occupationcode = cl.occupationcode";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = cl.firmnumber and eq.qualificode = cl.qualificode ";
                        lcsqlstr = lcsqlstr + " left outer join unit u on u.firmnumber = '" + loVelmera.gcFirmnumber + "' and u.unitcode = cl.unitcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + lcBranchstringho;
                        break;
                    case 9:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname  from clientdetail cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + lcBranchstringho + tcMainstring;
                        break;
                    case 10:
                    case 34:
                    case 37:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname,";
                        // advremunaration is adv.remunaration only when remunarationtype is 'F'.
                        // Any other type gives 0.00, and so does a client with no brokaddm match,
                        // because the null type falls to the ELSE.
                        lcsqlstr = lcsqlstr + " case adv.remunarationtype when 'F' then adv.remunaration else 0.00 end as advremunaration  from clientdetail cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + lcBranchstringho;
                        break;
                    case 11:
                        // Uses only the branch fragment. tcMainstring and tcSubstring are not part
                        // of this query.
                        lcsqlstr = lcsqlstr + "Select cl.*, adv.branchcode as advbranchcode ,adv.branchname as branchname From clientm cl  left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + lcBranchstringho;
                        break;
                    case 12:
                        // The first half reads clientdetail with tcMainstring and the second reads
                        // clientm with tcSubstring. UNION needs both halves to produce the same
                        // number of columns, so clientdetail and clientm must expose matching
                        // column sets through cl.*.
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " , adv.branchcode as advbranchcode ,adv.branchname as branchname";
                        lcsqlstr = lcsqlstr + " From (Select * FROM clientdetail CL Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "') cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + lcBranchstringho + " ";
                        lcsqlstr = lcsqlstr + " union ";
                        lcsqlstr = lcsqlstr + " Select cl.*  ,";
                        lcsqlstr = lcsqlstr + " adv.BRANCHCODE as advbranchcode ,adv.BRANCHNAME AS branchname  From clientm cl";
                        lcsqlstr = lcsqlstr + " left outer join branchm b on b.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcSubstring + lcBranchstringho + " ";
                        break;
                    case 13:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " , adv.branchcode as advbranchcode ,adv.branchname as branchname";
                        // The derived adv table reads brokaddmlt for this firm only. Its extra
                        // remuneration columns are not part of the outer select list, so the UNION
                        // halves keep the same width.
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join (Select FIRMNUMBER,BRANCHID,BRANCHCODE,BRANCHNAME, remunarationtype as advremunarationtype, case remunarationtype when 'F' then remunaration else 0.00 end as advremunaration From brokaddmlt Where FIRMNUMBER = '" + loVelmera.gcFirmnumber + "') adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + " ";
                        lcsqlstr = lcsqlstr + " union ";
                        lcsqlstr = lcsqlstr + "Select cl.*, adv.branchcode as advbranchcode ,adv.branchname as branchname";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join ";
                        lcsqlstr = lcsqlstr + " (Select FIRMNUMBER,BRANCHID,BRANCHCODE,BRANCHNAME From brokaddmlt Where FIRMNUMBER = '" + loVelmera.gcFirmnumber + "') adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcSubstring + " ";
                        break;
                    case 14:
                        lcsqlstr = "Select cl.* ";
                        lcsqlstr = lcsqlstr + "    From (  Select Column1 From clientm cA  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where cA.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + ") cl";
                        break;
                    case 15:
                        lcsqlstr = "Select cl.* ";
                        lcsqlstr = lcsqlstr + "    From (  Select Column1 From clientm cA  ";
                        lcsqlstr = lcsqlstr + " left outer join (Select FIRMNUMBER,BRANCHID,BRANCHCODE,BRANCHNAME, case remunarationtype when 'F' then remunaration else 0.00 end as advremunaration From brokaddmlt Where FIRMNUMBER = '" + loVelmera.gcFirmnumber + "') adv on adv.branchid = cA.branchid and adv.branchcode = cA.branchcode ";
                        lcsqlstr = lcsqlstr + " Where cA.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + ") cl";
                        break;
                    case 16:
                        lcsqlstr = "Select cl.* ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode and adv.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring;
                        lcsqlstr = lcsqlstr + " union ";
                        lcsqlstr = lcsqlstr + "Select cl.* ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode and adv.firmnumber = '" + loVelmera.gcFirmnumber + "'  ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring;
                        break;
                    case 18:
                        // Appends both fragments with the cl alias. Together with the rewritten
                        // use in case 23, these are the only cases where the filter-flag list
                        // reaches the SQL.
                        lcsqlstr = "Select cl.*,BR.branchcode as brabranchcode ,BR.branchname as brabranchname From clientm cl ";
                        lcsqlstr = lcsqlstr + " left outer join branchm br on br.branchid  = cl.Branchid and br.Branchcode = cl.Branchcode and br.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcBranchstringho + lcBranchstring;
                        break;
                    case 19:
                        lcsqlstr = "Select cl.*,BR.branchcode as brabranchcode ,BR.branchname as brabranchname From clientm cl ";
                        lcsqlstr = lcsqlstr + " left outer join branchm br on br.branchid  = cl.Branchid and br.Branchcode = cl.Branchcode and br.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + tcSubstring + lcBranchstringho;
                        break;
                    case 20:
                        lcsqlstr = "Select cl.*,BR.branchcode as brabranchcode ,BR.branchname as brabranchname From clientm cl ";
                        lcsqlstr = lcsqlstr + " left outer join branchm br on br.branchid  = cl.Branchid and br.Branchcode = cl.Branchcode and br.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + tcSubstring + lcBranchstringho;
                        break;
                    case 21:
                        // No firm test here: "Where 1 = 1" is always true and lets fragments
                        // starting with " and " chain onto it. The default ORDER BY on
                        // Inceptiondate is added only when tcOrdercriteria is blank.
                        lcsqlstr = " Select cl.*  ,";
                        lcsqlstr = lcsqlstr + "  adv.BRANCHCODE as advbranchcode ,adv.BRANCHNAME AS branchname  ";
                        lcsqlstr = lcsqlstr + " ,case when NVL(cl.dependants,0) = 0 then 0 else cl.dependants END AS dependants from CLIENTM cL ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq2 on eq2.firmnumber = cl.firmnumber and eq2.qualificode = cl.qualificode ";
                        lcsqlstr = lcsqlstr + " left outer join relationts ra on ra.firmnumber = cl.firmnumber and ra.relativecode = cl.relatchcode ";
                        lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cl.firmnumber and sr.clientcode = cl.staffrelatch ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cl.firmnumber and iq.occupationcode = cl.occupationcode ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = cl.firmnumber and eq.qualificode = cl.qualificode ";
                        lcsqlstr = lcsqlstr + " left outer join unit feu on feu.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + "Left outer join branchm b on b.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " left outer join country c on (CL.Residentindicator='R' AND  C.CountryCode = CL.ResCountry ) ";
                        lcsqlstr = lcsqlstr + " OR (CL.Residentindicator='NR' AND C.CountryCode = CL.Offcountry ) ";
                        lcsqlstr = lcsqlstr + " left outer join pincodedata p on p.pincode = cl.respincode";
                        lcsqlstr = lcsqlstr + " and p.pincodetype = 'Respincode' ";
                        lcsqlstr = lcsqlstr + " Where 1 = 1 " + tcMainstring + tcSubstring + lcBranchstringho;
                        if (string.IsNullOrWhiteSpace(tcOrdercriteria))
                        {
                            lcsqlstr = lcsqlstr + "Order By ";
                            lcsqlstr = lcsqlstr + " CL.Inceptiondate";
                        }
                        break;
                    case 22:
                        lcsqlstr = "Select cl.* From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join branchm br on br.branchid  = cl.Branchid and br.Branchcode = cl.Branchcode and br.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + tcSubstring + lcBranchstringho;
                        break;
                    case 23:
                        lcsqlstr = " Select count(cA.ClientCode) cnt ";
                        // Counts clients grouped by dependants. Both fragments are joined and
                        // rewritten to cA before GROUP BY is appended.
                        lcsqlstr = lcsqlstr + " ,case when NVL(cA.dependants,0) = 0 then 0 else cA.dependants END AS dependants From clientm cA ";
                        lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cA.firmnumber and sr.clientcode = cA.staffrelatch ";
                        lcsqlstr = lcsqlstr + " left outer join branchm b on b.FIRMNUMBER = cA.FIRMNUMBER and b.branchid = cA.branchid and b.branchcode = cA.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join relationts ra on ra.firmnumber = cA.firmnumber and ra.relativecode = cA.relatchcode ";
                        lcsqlstr = lcsqlstr + " left outer join unit feu on feu.firmnumber = cA.firmnumber and feu.unitcode = cA.unitcode ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cA.firmnumber and iq.occupationcode = cA.occupationcode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cA.branchid and adv.branchcode = cA.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = cA.firmnumber and eq.qualificode = cA.qualificode ";
                        lcsqlstr = lcsqlstr + " left outer join clientm ct on ct.firmnumber = cA.firmnumber and ct.clientcode = cA.applntcode ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + (lcBranchstring + lcBranchstringho).Replace("cl.", "cA.") + " Group By cA.dependants";
                        // With blank order criteria, clientcode is added to the GROUP BY and used
                        // for ordering, so cnt is per pair of dependants value and clientcode
                        // rather than per dependants value.
                        if (string.IsNullOrWhiteSpace(tcOrdercriteria))
                        {
                            lcsqlstr = lcsqlstr + ", cA.clientcode Order By";
                            lcsqlstr = lcsqlstr + " cA.clientcode";
                        }
                        break;
                    case 24:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join relationts ra on ra.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + " " + tcSubstring;
                        break;
                    case 25:
                        // Four SELECTs of cl.* with different firm-wide joins are joined by UNION.
                        // UNION removes the repeated rows those joins produce. The first three
                        // take tcMainstring and the last takes tcSubstring.
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join clientm ct on ct.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + " ";
                        lcsqlstr = lcsqlstr + " union ";
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + " ";
                        lcsqlstr = lcsqlstr + " union ";
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + " ";
                        lcsqlstr = lcsqlstr + " union ";
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcSubstring;
                        break;
                    case 26:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join unit feu on feu.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + lcBranchstringho + " ";
                        break;
                    case 27:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join clientm ct on ct.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + tcSubstring + lcBranchstringho + " ";
                        break;
                    case 28:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring;
                        break;
                    case 29:
                        lcsqlstr = lcsqlstr + "Select cl.* ";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname";
                        lcsqlstr = lcsqlstr + " From clientm cl left outer join branchm b on b.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode Where cl.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + lcBranchstringho;
                        break;
                    case 30:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname";
                        lcsqlstr = lcsqlstr + " From clientm cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode Where cl.firmnumber ='" + loVelmera.gcFirmnumber + "'" + tcMainstring + lcBranchstringho;
                        break;
                    case 31:
                    case 33:
                    case 36:
                        // Selections 31, 33 and 36 share this text. advremunaration follows the
                        // same rule as case 10: the amount only for type 'F', otherwise 0.00.
                        lcsqlstr = lcsqlstr + "Select cl.*,";
                        lcsqlstr = lcsqlstr + "  adv.BRANCHCODE as advbranchcode ,adv.BRANCHNAME AS branchname,";
                        lcsqlstr = lcsqlstr + "  case adv.remunarationtype when 'F' then adv.remunaration else 0.00 end as advremunaration  From clientdetail cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join branchm b on b.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' " + tcMainstring;
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        break;
                    case 32:
                        lcsqlstr = lcsqlstr + " Select cl.* ,";
                        lcsqlstr = lcsqlstr + " adv.BRANCHCODE as advbranchcode ,adv.BRANCHNAME AS branchname, case adv.remunarationtype when 'F' then adv.remunaration else 0.00 end as advremunaration ";
                        lcsqlstr = lcsqlstr + " from ClientM Cl left outer join branchm b on b.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring;
                        break;
                    case 35:
                    case 39:
                        // Returns counts. The ORDER BY is built inside this case, and 35 and 39
                        // are the only selections excluded from the ordering switch at the end.
                        lcsqlstr = lcsqlstr + " Select count(cA.ClientCode) cnt From clientm cA ";
                        lcsqlstr = lcsqlstr + " left outer join branchm b on b.branchid = cA.branchid and b.branchcode = cA.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join clientm ra on ra.firmnumber = cA.firmnumber and ra.clientcode = cA.relatchcode ";
                        lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cA.firmnumber and sr.clientcode = cA.staffrelatch ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cA.firmnumber and iq.occupationcode = cA.occupationcode ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = cA.firmnumber and eq.qualificode = cA.qualificode ";
                        lcsqlstr = lcsqlstr + " left outer join unit feu on feu.firmnumber = cA.firmnumber and feu.unitcode = cA.unitcode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cA.branchid and adv.branchcode = cA.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join country c on (cA.Residentindicator='R' AND  C.CountryCode = cA.ResCountry ) ";
                        lcsqlstr = lcsqlstr + " OR (cA.Residentindicator='NR' AND C.CountryCode = cA.Offcountry ) ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring;
                        lcsqlstr = lcsqlstr + " Group By ";
                        // A null or blank gcReportorder groups and orders by Inceptiondate. Any
                        // other value groups by Finyear.
                        if (string.IsNullOrWhiteSpace(loVelmera.gcReportorder))
                        {
                            lcsqlstr = lcsqlstr + " cA.Inceptiondate Order By cA.Inceptiondate";
                        }
                        else
                        {
                            // The trimmed text must equal "Finyear DESC" exactly, including case,
                            // to sort descending. For example, "finyear desc" falls to the default
                            // and sorts ascending.
                            switch (loVelmera.gcReportorder.Trim())
                            {
                                case "Finyear DESC":
                                    lcsqlstr = lcsqlstr + " cA.Finyear Order By cA.Finyear DESC";
                                    break;
                                default:
                                    lcsqlstr = lcsqlstr + " cA.Finyear Order By cA.Finyear";
                                    break;
                            }
                        }
                        break;
                    case 38:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname,";
                        lcsqlstr = lcsqlstr + " case adv.remunarationtype when 'F' then adv.remunaration else 0.00 end as advremunaration  from clientdetail cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode left outer join pincodedata p on p.pincode = cl.respincode ";
                        lcsqlstr = lcsqlstr + " Where cl.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " and p.pincodetype = 'Respincode' " + lcBranchstringho;
                        // Here tcMainstring is the ORDER BY list, not a filter, so it must be a
                        // column list such as "cl.clientcode".
                        lcsqlstr = lcsqlstr + " order by " + tcMainstring;
                        break;
                    case 40:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join pincodedata p on p.pincode = cl.respincode and p.pincodetype = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + " ";
                        break;
                    case 41:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + lcBranchstringho + tcMainstring;
                        // Orders by clientcode only when no order criteria were passed. A
                        // non-blank value is left to the ordering switch at the end.
                        if (string.IsNullOrWhiteSpace(tcOrdercriteria))
                        {
                            lcsqlstr = lcsqlstr + " Order By ";
                            lcsqlstr = lcsqlstr + " CL.Clientcode";
                        }
                        break;
                    case 42:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join pincodedata p on p.pincode = cl.respincode and p.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + " " + tcSubstring;
                        break;
                    case 43:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname  from clientdetail cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + lcBranchstringho + tcMainstring;
                        break;
                    case 44:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring;
                        break;
                    case 45:
                        lcsqlstr = lcsqlstr + "Select cl.*, adv.branchcode as advbranchcode ,adv.branchname as branchname";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring;
                        break;
                    case 46:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join pincodedata p on p.pincode = cl.respincode and p.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + " " + tcSubstring;
                        break;
                    case 47:
                        lcsqlstr = lcsqlstr + "Select cl.* ,u.unitname as unitname  From clientm cl left outer join unit u on u.unitcode = cl.unitcode";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring;
                        break;
                    case 49:
                    case 51:
                        // The raw comparison means 49 adds an empty agentccode test, while 51 and
                        // -49 add nothing.
                        lcSubbraagentcode = (tnAngleselection == 49) ? " and cl.agentccode ='' " : "";
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientdetail cl left outer join unit u on u.unitcode = cl.unitcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + lcSubbraagentcode + tcMainstring;
                        break;
                    case 50:
                    case 52:
                    case 55:
                    case 58:
                        // Only 50 adds the clcode test. The Finmonm and phasedl joins match on
                        // firm plus finyear and on monthnumber or phasecode respectively.
                        lcSubbraagentccode = (tnAngleselection == 50) ? " and clcode ='' " : "";
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientdetail cl left outer join unit u on u.unitcode = cl.unitcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join Finmonm Fm on Fm.firmnumber = cl.firmnumber and Fm.finyear = cl.finyear and Fm.monthnumber = cl.monthnumber";
                        lcsqlstr = lcsqlstr + " left outer join phasedl Fp on Fp.firmnumber = cl.firmnumber and Fp.finyear = cl.finyear and Fp.phasecode = cl.phasecode";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + lcSubbraagentccode + lcBranchstringho + tcMainstring + " ";
                        break;
                    case 53:
                        // Case 53 reads Member instead of clientm and splices these local text
                        // pieces into its WHERE clause.
                        lcSubbrafamilycode = " ClientCode";
                        lcSubbrafamilycodesub = " CL.ClientCode";
                        lcSubbraclientcode = " ApplnCode";
                        lcJoinadvcl = " On cl.clientcode = adv.branchcode ";
                        lcJoinadvsf = " On sf.clientcode = adv.branchcode ";
                        lcSubbradealercode = " DealerCode";
                        lcSubbrastaffcode = " RelatchCode";
                        lcSubbrateamcode = " S1.RptToCode";
                        lcSubbraintroducercode = " IntroducerCode";

                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + ",CAST(u.unitname AS varchar(45)) AS unitname From Member cl left outer join unit u on u.unitcode = cl.unitcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' and " + lcSubbrafamilycode + " ";
                        lcsqlstr = lcsqlstr + " and " + lcSubbrafamilycodesub + " , " + lcSubbraclientcode + " , " + lcJoinadvsf + " ";
                        lcsqlstr = lcsqlstr + " and " + lcJoinadvcl + " , " + lcSubbradealercode + " , " + lcSubbrastaffcode + " ";
                        lcsqlstr = lcsqlstr + " and " + lcSubbrateamcode + " , " + lcSubbraintroducercode + "' " + tcMainstring;
                        break;

                    case 54:
                        lcsqlstr = lcsqlstr + "Select cl.* ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring;
                        break;
                    case 56:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        // tcMainstring supplies the right-hand side of LIKE, quotes and wildcards
                        // included. For example, "'AB%'" makes the test CL.clientcode Like 'AB%'.
                        lcsqlstr = lcsqlstr + " AND CL.clientcode Like " + tcMainstring;
                        break;
                    case 57:
                        lcsqlstr = lcsqlstr + " Select cl.*  ,";
                        lcsqlstr = lcsqlstr + " adv.BRANCHCODE as advbranchcode ,adv.BRANCHNAME AS branchname  From clientm cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join branchm b on b.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + " ";
                        break;
                    case 59:
                        lcSubbraagentccode = "";
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientdetail cl left outer join unit u on u.unitcode = cl.unitcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + lcSubbraagentccode + tcMainstring;
                        break;
                    case 60:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join h_elbip ins on CL.FirmNumber = ins.FirmNumber and Cl.PolicyNumber = ins.PolicyNumber ";
                        lcsqlstr = lcsqlstr + " left outer join h_elbip pcy on CL.FirmNumber = pcy.FirmNumber and Cl.PolicyNumber = pcy.PolicyNumber ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' and cl.branchid = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " and cl.clientcode = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + lcBranchstringho + " ";
                        break;
                    case 61:
                        lcSubbraagentccode = "";
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientdetail cl left outer join unit u on u.unitcode = cl.unitcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + lcSubbraagentccode + tcMainstring;
                        break;
                    case 64:
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + "  From (Select Column1 From clientm cA  Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " ) cl left outer join unit feu on feu.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + tcSubstring + " ";
                        break;
                    case 65:
                        lcsqlstr = "Select cl.*,";
                        lcsqlstr = lcsqlstr + "  adv.BRANCHCODE as advbranchcode ,adv.BRANCHNAME AS branchname  From clientm cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join clientm ct on ct.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + tcSubstring + " ";
                        break;
                    case 66:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + "  From (Select * From clientm cA  Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " ) cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        // ROWNUM = 1 keeps at most one clientcode from the rows that pass firm and
                        // tcMainstring. That is the first row produced, not one in any declared
                        // order. The UNION then adds the clients matched by tcSubstring.
                        lcsqlstr = lcsqlstr + " where cl.clientcode in (Select clientcode from Clientm where ROWNUM = 1 and firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + ") ";
                        lcsqlstr = lcsqlstr + " union";
                        lcsqlstr = lcsqlstr + " Select cl.*  ";
                        lcsqlstr = lcsqlstr + "  From clientm cl left outer join branchm b on b.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " where cl.clientcode in (Select clientcode from Clientm where firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcSubstring + ") ";
                        break;
                    case 67:
                        lcsqlstr = " Select cl.*  ";
                        lcsqlstr = lcsqlstr + "  From clientm cl left outer join branchm b on b.FIRMNUMBER = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " where cl.clientcode in (Select clientcode from Clientm where firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + ") ";
                        break;
                    case 68:
                        lnIsbrokerappgen = 1;
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join (SELECT Clientcode,BrokergenId,policynumber,UserafNumber FROM GENMST ) g on g.clientcode = CL.Clientcode";
                        // SQL evaluates AND before OR, so the firm and branchid tests bind
                        // together. Rows matching Branchid 'Y3' or the Member subquery are
                        // returned even if they belong to a different firm.
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' and cl.branchid = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " OR CL.Branchid = 'Y3' ";
                        lcsqlstr = lcsqlstr + " or CL.Branchcode in (Select Branchcode from Member Where Firmnumber = '" + loVelmera.gcFirmnumber + "' and Phasecode = " + lnIsbrokerappgen;
                        lcsqlstr = lcsqlstr + ") " + tcMainstring;
                        break;
                    case 101:
                    case 117:
                        // Selections 101 and 117 build the same derived-table shape as case 2,
                        // with tcMainstring inside the parentheses.
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + "    From (  Select Column1 From clientm cA  ";
                        lcsqlstr = lcsqlstr + " Where cA.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + ") cl";
                        break;
                    case 103:
                    case 106:
                        // Raw comparison again: -103 builds the CLIENTDETAIL form used for 106.
                        if (tnAngleselection == 103)
                        {
                            lcsqlstr = "Select cl.*";
                            lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                            lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                            lcsqlstr = lcsqlstr + tcMainstring + tcSubstring;
                        }
                        else
                        {
                            lcsqlstr = "Select cl.*";
                            lcsqlstr = lcsqlstr + " From  (Select * FROM CLIENTDETAIL CL ";
                            lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + ") cl";
                        }
                        break;
                    case 123:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring;
                        break;
                    case 69:
                        lcSubbraagentcode = "";
                        lcSubbrabrokertype = "SF";
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientdetail cl left outer join unit u on u.unitcode = cl.unitcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode";
                        // This query has no firm test. It filters on branchid 'SF' and whatever
                        // tcMainstring adds.
                        lcsqlstr = lcsqlstr + " Where cl.branchid = '" + lcSubbrabrokertype + "'" + lcSubbraagentcode + tcMainstring;
                        break;
                    case 70:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where cl.firmnumber = '" + loVelmera.gcFirmnumber + "' and cl.branchid = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring;
                        break;
                    case 71:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join Ind375m iq on iq.firmnumber = cl.firmnumber and iq.occupationcode = cl.occupationcode";
                        lcsqlstr = lcsqlstr + " left outer join unit u on u.firmnumber = '" + loVelmera.gcFirmnumber + "' and u.unitcode = cl.unitcode ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.firmnumber = cl.firmnumber and eq.qualificode = cl.qualificode " + tcMainstring + " ";
                        lcsqlstr = lcsqlstr + " left outer join Branchm b on b.firmnumber = cl.firmnumber and b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where cl.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " and CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring + lcBranchstringho + " ";
                        break;
                    case 72:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientm cl   left outer join Ind375m iq on iq.firmnumber = cl.firmnumber and iq.occupationcode = cl.occupationcode";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.qualificode = cl.qualificode and eq.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " left outer join CLTCHAIN cp on cp.chainproperty = cl.clientcode and cp.firmnumber = '" + loVelmera.gcFirmnumber + "' left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        // The first half has no WHERE keyword, so tcMainstring follows the joins
                        // directly. The same text also closes the second half after its firm test.
                        lcsqlstr = lcsqlstr + " " + tcMainstring + " union ";
                        lcsqlstr = lcsqlstr + "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' " + tcMainstring;
                        break;
                    case 73:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join Ind375m iq on iq.firmnumber = cl.firmnumber and iq.occupationcode = cl.occupationcode";
                        lcsqlstr = lcsqlstr + " left outer join Branchm b on b.firmnumber = cl.firmnumber and b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.qualificode = cl.qualificode and eq.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " left outer join RELATIONTS ra on ra.relativecode = cl.relatchcode and ra.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " left outer join unit u on u.firmnumber = cl.firmnumber and u.unitcode = cl.unitcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + lcBranchstringho + " ";
                        break;
                    case 74:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join Ind375m iq on iq.firmnumber = cl.firmnumber and iq.occupationcode = cl.occupationcode";
                        lcsqlstr = lcsqlstr + " left outer join Branchm b on b.firmnumber = cl.firmnumber and b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join qualifim eq on eq.qualificode = cl.qualificode and eq.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " left outer join RELATIONTS ra on ra.relativecode = cl.relatchcode and ra.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " left outer join unit u on u.firmnumber = cl.firmnumber and u.unitcode = cl.unitcode ";
                        // Adds a left join to ospirupd on clientcode. Because only cl.* is
                        // selected, that join only repeats rows.
                        lcsqlstr = lcsqlstr + " left outer join ospirupd d on d.clientcode = cl.clientcode Where cl.firmnumber ='" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + lcBranchstringho + " ";
                        break;
                    case 75:
                        lcSubbraagentccode = "";
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientdetail cl left outer join unit u on u.unitcode = cl.unitcode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        // This query has no WHERE keyword and no firm test. tcMainstring follows
                        // the joins directly and must open the WHERE clause itself.
                        lcsqlstr = lcsqlstr + " " + lcSubbraagentccode + tcMainstring;
                        break;
                    case 76:
                        lcsqlstr = "Select cl.* ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join qualifim eq on eq.qualificode = cl.qualificode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m ia on ia.occupationcode = cl.occupationcode and ia.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + tcSubstring;
                        break;
                    case 77:
                        lcsqlstr = "Select cl.* ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join qualifim eq on eq.qualificode = cl.qualificode ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m ia on ia.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + tcSubstring;
                        break;
                    case 78:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname,";
                        lcsqlstr = lcsqlstr + " case adv.remunarationtype when 'F' then adv.remunaration else 0.00 end as advremunaration  from clientdetail cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode left outer join pincodedata p on p.pincode = cl.respincode ";
                        lcsqlstr = lcsqlstr + " Where cl.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " and p.pincodetype = 'Respincode'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + lcBranchstringho;
                        break;
                    case 79:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " Where cl.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " " + tcMainstring;
                        break;
                    case 80:
                        lcsqlstr = " Select cl.*  ,";
                        lcsqlstr = lcsqlstr + "  adv.BRANCHCODE as advbranchcode ,adv.BRANCHNAME AS branchname  ";
                        lcsqlstr = lcsqlstr + " ,case when NVL(cl.dependants,0) = 0 then 0 else cl.dependants END AS dependants from CLIENTM cL left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join clientm sr on sr.firmnumber = cl.firmnumber and sr.clientcode = cl.staffrelatch ";
                        lcsqlstr = lcsqlstr + " left outer join branchm b on b.FIRMNUMBER = cl.FIRMNUMBER and b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join relationts ra on ra.firmnumber = cl.firmnumber and ra.relativecode = cl.relatchcode ";
                        lcsqlstr = lcsqlstr + " left outer join unit feu on feu.firmnumber = cl.firmnumber and feu.unitcode = cl.unitcode ";
                        lcsqlstr = lcsqlstr + " left outer join ind375m iq on iq.firmnumber = cl.firmnumber and iq.occupationcode = cl.occupationcode ";
                        lcsqlstr = lcsqlstr + " left outer join unit u on u.unitcode = cl.UNITCODE ";
                        lcsqlstr = lcsqlstr + " left outer join branchm br on br.branchid  = cl.Branchid and br.Branchcode = cl.Branchcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        // A NULL unitname makes this comparison unknown, so clients without a
                        // matching unit row are dropped along with those whose unit is
                        // 'INDIVIDUAL'.
                        lcsqlstr = lcsqlstr + " and u.UNITNAME <> 'INDIVIDUAL' ";
                        lcsqlstr = lcsqlstr + " " + tcMainstring;
                        lcsqlstr = lcsqlstr + " Order by cl.DEPENDANTS ";
                        lcsqlstr = lcsqlstr + " ";
                        break;
                    case 81:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join unit u on u.firmnumber = cl.firmnumber and u.unitcode = cl.unitcode ";
                        lcsqlstr = lcsqlstr + " left outer join Country c on c.countrycode = cl.ResCountry ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' and cl.branchid = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + lcBranchstringho + " ";
                        break;
                    case 82:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join pensionm p on p.kangaroodbcode = cl.clientcode and p.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " left outer join clientm c on c.clientcode = cl.kangaroodbcode and c.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        // No WHERE keyword or firm test on cl: the caller's fragments follow the
                        // joins directly and must supply the WHERE clause.
                        lcsqlstr = lcsqlstr + " " + tcMainstring + tcSubstring + " ";
                        break;

                    case 83:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join unit u on u.firmnumber = cl.firmnumber and u.unitcode = cl.unitcode ";
                        lcsqlstr = lcsqlstr + " left outer join Country c on c.countrycode = cl.ResCountry ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' and cl.branchid = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " " + tcMainstring + lcBranchstringho + " ";
                        break;
                    case 84:
                        lcsqlstr = "Select cl.*";
                        // The derived table exposes branchid and branchcode next to Column1 so
                        // that the outer brokaddm join can match on them.
                        lcsqlstr = lcsqlstr + "  From (Select Column1, branchid, branchcode From clientm cA  Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + ") cl";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode and adv.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " ";
                        break;
                    case 85:
                        lcsqlstr = "Select cl.* ";
                        lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname ";
                        lcsqlstr = lcsqlstr + " From clientm cl  left outer join branchm b on b.branchid = cl.branchid and b.branchcode = cl.branchcode left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        lcsqlstr = lcsqlstr + " left outer join unit u on u.unitcode = cl.unitcode and u.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " " + tcMainstring;
                        break;

                    case 86:
                    case 87:
                        // 86 tests clientcode with "=" and 87 with LIKE. tcMainstring must carry
                        // the quoted value or pattern. Because the test uses the raw value, -86
                        // takes the LIKE form.
                        if (tnAngleselection == 86)
                        {
                            lcsqlstr = "Select cl.*";
                            lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname  from clientdetail cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                            lcsqlstr = lcsqlstr + " left outer join branchm b On b.branchid = cl.branchid AND b.branchcode = cl.branchcode ";
                            lcsqlstr = lcsqlstr + " Where cl.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                            lcsqlstr = lcsqlstr + " AND CL.clientcode = " + tcMainstring + lcBranchstringho;
                        }
                        else
                        {
                            lcsqlstr = "Select cl.*";
                            lcsqlstr = lcsqlstr + ", adv.branchcode as advbranchcode ,adv.branchname as branchname  from clientdetail cl left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                            lcsqlstr = lcsqlstr + " left outer join branchm b On b.branchid = cl.branchid AND b.branchcode = cl.branchcode ";
                            lcsqlstr = lcsqlstr + " Where cl.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
                            lcsqlstr = lcsqlstr + " AND CL.clientcode Like " + tcMainstring + lcBranchstringho;
                        }
                        break;
                    case 88:
                        lcsqlstr = "Select cl.*";
                        lcsqlstr = lcsqlstr + " From clientm cl  ";
                        lcsqlstr = lcsqlstr + " left outer join brokaddm adv on adv.branchid = cl.branchid and adv.branchcode = cl.branchcode ";
                        // The als derived table reads clientm without a firm filter and is matched
                        // on DealerCode. Its columns are not selected.
                        lcsqlstr = lcsqlstr + " left outer join ( Select Firmnumber,clientcode,clientname from clientm ) als ON ( cl.DealerCode = als.clientcode )";
                        lcsqlstr = lcsqlstr + " left outer join unit u on u.firmnumber = '" + loVelmera.gcFirmnumber + "' and u.unitcode = cl.unitcode ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + lcBranchstringho + " ";
                        break;
                    case 89:
                        lcsqlstr = " Select count(cA.ClientCode) cnt ";
                        lcsqlstr = lcsqlstr + " ,case when NVL(cA.dependants,0) = 0 then 0 else cA.dependants END AS dependants   ";
                        lcsqlstr = lcsqlstr + ",CAST(u.unitname AS varchar(45)) AS unitname";
                        lcsqlstr = lcsqlstr + " From clientm cA  left outer join unit u on u.unitcode = cA.unitcode";
                        lcsqlstr = lcsqlstr + " Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring;
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        // gnFinancialyear is inserted as one value in the IN list. For example, a
                        // value of 7 produces " And Finyear IN (7 )".
                        lcsqlstr = lcsqlstr + " And Finyear IN (" + loVelmera.gnFinancialyear + " ";
                        lcsqlstr = lcsqlstr + ")";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Group By cA.dependants, u.unitname,";

                        if (string.IsNullOrWhiteSpace(loVelmera.gcReportorder))
                        {
                            lcsqlstr = lcsqlstr + " cA.Inceptiondate Order By cA.Inceptiondate";
                        }
                        else
                        {
                            switch (loVelmera.gcReportorder.Trim())
                            {
                                case "Finyear DESC":
                                    lcsqlstr = lcsqlstr + " cA.Finyear Order By cA.Finyear DESC";
                                    break;
                                default:
                                    lcsqlstr = lcsqlstr + " cA.Finyear Order By cA.Finyear";
                                    break;
                            }
                        }
                        break;
                    case 90:
                        lcsqlstr = " Select count(cA.ClientCode) cnt ";
                        lcsqlstr = lcsqlstr + " ,case when NVL(cA.dependants,0) = 0 then 0 else cA.dependants END AS dependants   ";
                        lcsqlstr = lcsqlstr + ",CAST(u.unitname AS varchar(45)) AS unitname";
                        lcsqlstr = lcsqlstr + " From clientm cA left outer join unit u on u.unitcode = cA.unitcode";
                        lcsqlstr = lcsqlstr + " Where CA.firmnumber = '" + loVelmera.gcFirmnumber + "'" + tcMainstring + tcSubstring;
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " And Finyear IN  (" + loVelmera.gnFinancialyear + " ";
                        lcsqlstr = lcsqlstr + ")";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Group By cA.dependants, u.unitname,";
                        // Trim is called before the blank test, so a null tcOrdercriteria throws
                        // and ends in the catch block. A non-blank value such as "cA.Finyear"
                        // becomes both the last GROUP BY item and the ORDER BY.
                        if (!string.IsNullOrWhiteSpace(tcOrdercriteria.Trim()))
                        {
                            lcsqlstr = lcsqlstr + " " + tcOrdercriteria + " Order By " + tcOrdercriteria;
                        }
                        else
                        {
                            // gcReportorder is trimmed here without the null test that case 89
                            // uses, so a null value ends in the catch block.
                            switch (loVelmera.gcReportorder.Trim())
                            {
                                case "Finyear DESC":
                                    lcsqlstr = lcsqlstr + " cA.Finyear Order By cA.Finyear DESC";
                                    break;
                                default:
                                    lcsqlstr = lcsqlstr + " cA.Finyear Order By cA.Finyear";
                                    break;
                            }
                        }
                        break;
                    case 99:
                        // Seven SELECTs on CCODEIL are joined by UNION, all filtered by the same
                        // clientcode. tcMainstring must be the quoted value that completes
                        // "cl.clientcode =".
                        lcsqlstr = lcsqlstr + "Select CL.PKEY, StaffCode,Name,RFrom,RTo,Association,RestrictionCode,Relation,RestrictionType,Reason,RStatus,UW, CL.RESTRICTIONAPPLIEDAT, AMOUNT,INSURED,STATEHEAD,CHANNEL,BRANCH,Occupation,SSNo,Dob ";
                        lcsqlstr = lcsqlstr + ",ccode,agentcode,Status,INED,SRCD,Contractual,Ilrmrest,SourceBy,HO,Allowancecrtype,Mto,Source,Surname ";
                        lcsqlstr = lcsqlstr + ",Column0,Column1,Column2,Column3,Column4,Column5,Column6,Column7,Column8,Column9,Column10";
                        lcsqlstr = lcsqlstr + ",Column11,Column12,Column13,Column14,Column15,Column16,Column17,Column18,Column19,Column20";
                        lcsqlstr = lcsqlstr + ",Column21,Column22,Column23,Column24,Column25,Column26,Column27,Column28,Column29,Column30";
                        lcsqlstr = lcsqlstr + ",Column31,Column32,Column33,Column34,Column35,Column36,Column37,Column38,Column39,Column40";
                        lcsqlstr = lcsqlstr + ",Column41,Column42,Column43,Column44,Column45,Column46,Column47,Column48,Column49,Column50";
                        lcsqlstr = lcsqlstr + ",Column51,Column52,Column53,Column54,Column55,Column56,Column57,Column58,Column59,Column60";
                        lcsqlstr = lcsqlstr + ",Column61,Column62,Column63,Column64,Column65,Column66,Column67,Column68,Column69,Column70";
                        lcsqlstr = lcsqlstr + ",Column71,Column72,Column73,Column74,Column75,Column76,Column77,Column78,Column79,Column80";
                        lcsqlstr = lcsqlstr + ",Column81,Column82,Column83,Column84,Column85,Column86,Column87,Column88,Column89,Column90";
                        lcsqlstr = lcsqlstr + ",Column91,Column92,Column93,Column94,Column95,Column96,Column97,Column98,Column99,Column100";
                        // Repeat yields 50 copies of ",NULL" and Concat joins them. Column0 to
                        // Column100 are 101 columns, so this branch ends with 151 padded
                        // positions, the width every branch must share.
                        lcsqlstr = lcsqlstr + string.Concat(Enumerable.Repeat(",NULL", 50)) + " From CCODEIL CL ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " and cl.clientcode = " + tcMainstring;
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        // UNION requires every branch to have the same column count, and it
                        // returns identical rows only once across the seven branches.
                        lcsqlstr = lcsqlstr + " Union ";
                        lcsqlstr = lcsqlstr + "Select CL.PKEY, StaffCode,Name,RFrom,RTo,Association,RestrictionCode,Relation,RestrictionType,Reason,RStatus,UW, CL.RESTRICTIONAPPLIEDAT, AMOUNT,INSURED,STATEHEAD,CHANNEL,BRANCH,Occupation,SSNo,Dob";
                        lcsqlstr = lcsqlstr + ",ccode,agentcode,Status,INED,SRCD,Contractual,Ilrmrest,SourceBy,HO,Allowancecrtype,Mto,Source,Surname";
                        lcsqlstr = lcsqlstr + ",Column0,Column1,Column2,Column3,Column4,Column5,Column6,Column7,Column8,Column9,Column10";
                        lcsqlstr = lcsqlstr + ",Column11,Column12,Column13,Column14,Column15,Column16,Column17,Column18,Column19,Column20";
                        lcsqlstr = lcsqlstr + ",Column21,Column22,Column23,Column24,Column25,Column26,Column27,Column28,Column29,Column30";
                        lcsqlstr = lcsqlstr + ",Column31,Column32,Column33,Column34,Column35,Column36,Column37,Column38,Column39,Column40";
                        lcsqlstr = lcsqlstr + ",Column41,Column42,Column43,Column44,Column45,Column46,Column47,Column48,Column49,Column50";
                        lcsqlstr = lcsqlstr + ",Column51,Column52,Column53,Column54,Column55,Column56,Column57,Column58,Column59,Column60";
                        lcsqlstr = lcsqlstr + ",Column61,Column62,Column63,Column64,Column65,Column66,Column67,Column68,Column69,Column70";
                        lcsqlstr = lcsqlstr + ",Column71,Column72,Column73,Column74,Column75,Column76,Column77,Column78,Column79,Column80";
                        lcsqlstr = lcsqlstr + ",Column81,Column82,Column83,Column84,Column85,Column86,Column87,Column88,Column89,Column90";
                        lcsqlstr = lcsqlstr + ",Column91,Column92,Column93,Column94,Column95,Column96,Column97,Column98,Column99,Column100";
                        lcsqlstr = lcsqlstr + string.Concat(Enumerable.Repeat(",NULL", 50)) + " From CCODEIL CL ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " and cl.clientcode = " + tcMainstring;
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Union ";
                        lcsqlstr = lcsqlstr + "Select CL.PKEY, StaffCode,Name,RFrom,RTo,Association,RestrictionCode,Relation,RestrictionType,Reason,RStatus,UW, CL.RESTRICTIONAPPLIEDAT, AMOUNT,INSURED,STATEHEAD,CHANNEL,BRANCH,Occupation,SSNo,Dob";
                        lcsqlstr = lcsqlstr + ",ccode,agentcode,Status,INED,SRCD,Contractual,Ilrmrest,SourceBy,HO,Allowancecrtype,Mto,Source,Surname";
                        lcsqlstr = lcsqlstr + ",Column0,Column1,Column2,Column3,Column4,Column5,Column6,Column7,Column8,Column9,Column10";
                        lcsqlstr = lcsqlstr + ",Column11,Column12,Column13,Column14,Column15,Column16,Column17,Column18,Column19,Column20";
                        lcsqlstr = lcsqlstr + ",Column21,Column22,Column23,Column24,Column25,Column26,Column27,Column28,Column29,Column30";
                        lcsqlstr = lcsqlstr + ",Column31,Column32,Column33,Column34,Column35,Column36,Column37,Column38,Column39,Column40";
                        lcsqlstr = lcsqlstr + ",Column41,Column42,Column43,Column44,Column45,Column46,Column47,Column48,Column49,Column50";
                        lcsqlstr = lcsqlstr + ",Column51,Column52,Column53,Column54,Column55,Column56,Column57,Column58,Column59,Column60";
                        lcsqlstr = lcsqlstr + ",Column61,Column62,Column63,Column64,Column65,Column66,Column67,Column68,Column69,Column70";
                        lcsqlstr = lcsqlstr + ",Column71,Column72,Column73,Column74,Column75,Column76,Column77,Column78,Column79,Column80";
                        lcsqlstr = lcsqlstr + ",Column81,Column82,Column83,Column84,Column85,Column86,Column87,Column88,Column89,Column90";
                        lcsqlstr = lcsqlstr + ",Column91,Column92,Column93,Column94,Column95,Column96,Column97,Column98,Column99,Column100";
                        lcsqlstr = lcsqlstr + string.Concat(Enumerable.Repeat(",NULL", 50)) + " From CCODEIL CL ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " and cl.clientcode = " + tcMainstring;
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Union ";
                        lcsqlstr = lcsqlstr + "Select CL.PKEY, StaffCode,Name,RFrom,RTo,Association,RestrictionCode,Relation,RestrictionType,Reason,RStatus,UW, CL.RESTRICTIONAPPLIEDAT, AMOUNT,INSURED,STATEHEAD,CHANNEL,BRANCH,Occupation,SSNo,Dob";
                        lcsqlstr = lcsqlstr + ",ccode,agentcode,Status,INED,SRCD,Contractual,Ilrmrest,SourceBy,HO,Allowancecrtype,Mto,Source,Surname";
                        lcsqlstr = lcsqlstr + ",Column0,Column1,Column2,Column3,Column4,Column5,Column6,Column7,Column8,Column9,Column10";
                        lcsqlstr = lcsqlstr + ",Column11,Column12,Column13,Column14,Column15,Column16,Column17,Column18,Column19,Column20";
                        lcsqlstr = lcsqlstr + ",Column21,Column22,Column23,Column24,Column25,Column26,Column27,Column28,Column29,Column30";
                        lcsqlstr = lcsqlstr + ",Column31,Column32,Column33,Column34,Column35,Column36,Column37,Column38,Column39,Column40";
                        lcsqlstr = lcsqlstr + ",Column41,Column42,Column43,Column44,Column45,Column46,Column47,Column48,Column49,Column50";
                        lcsqlstr = lcsqlstr + ",Column51,Column52,Column53,Column54,Column55,Column56,Column57,Column58,Column59,Column60";
                        lcsqlstr = lcsqlstr + ",Column61,Column62,Column63,Column64,Column65,Column66,Column67,Column68,Column69,Column70";
                        lcsqlstr = lcsqlstr + ",Column71,Column72,Column73,Column74,Column75,Column76,Column77,Column78,Column79,Column80";
                        lcsqlstr = lcsqlstr + ",Column81,Column82,Column83,Column84,Column85,Column86,Column87,Column88,Column89,Column90";
                        lcsqlstr = lcsqlstr + ",Column91,Column92,Column93,Column94,Column95,Column96,Column97,Column98,Column99,Column100";
                        lcsqlstr = lcsqlstr + string.Concat(Enumerable.Repeat(",NULL", 50)) + " From CCODEIL CL ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " and cl.clientcode = " + tcMainstring;
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Union ";
                        lcsqlstr = lcsqlstr + "Select CL.PKEY, StaffCode,Name,RFrom,RTo,Association,RestrictionCode,Relation,RestrictionType,Reason,RStatus,UW, CL.RESTRICTIONAPPLIEDAT, AMOUNT,INSURED,STATEHEAD,CHANNEL,BRANCH,Occupation,SSNo,Dob";
                        lcsqlstr = lcsqlstr + ",ccode,agentcode,Status,INED,SRCD,Contractual,Ilrmrest,SourceBy,HO,Allowancecrtype,Mto,Source,Surname";
                        lcsqlstr = lcsqlstr + ",Column0,Column1,Column2,Column3,Column4,Column5,Column6,Column7,Column8,Column9,Column10";
                        lcsqlstr = lcsqlstr + ",Column11,Column12,Column13,Column14,Column15,Column16,Column17,Column18,Column19,Column20";
                        lcsqlstr = lcsqlstr + ",Column21,Column22,Column23,Column24,Column25,Column26,Column27,Column28,Column29,Column30";
                        lcsqlstr = lcsqlstr + ",Column31,Column32,Column33,Column34,Column35,Column36,Column37,Column38,Column39,Column40";
                        lcsqlstr = lcsqlstr + ",Column41,Column42,Column43,Column44,Column45,Column46,Column47,Column48,Column49,Column50";
                        lcsqlstr = lcsqlstr + ",Column51,Column52,Column53,Column54,Column55,Column56,Column57,Column58,Column59,Column60";
                        lcsqlstr = lcsqlstr + ",Column61,Column62,Column63,Column64,Column65,Column66,Column67,Column68,Column69,Column70";
                        lcsqlstr = lcsqlstr + ",Column71,Column72,Column73,Column74,Column75,Column76,Column77,Column78,Column79,Column80";
                        lcsqlstr = lcsqlstr + ",Column81,Column82,Column83,Column84,Column85,Column86,Column87,Column88,Column89,Column90";
                        lcsqlstr = lcsqlstr + ",Column91,Column92,Column93,Column94,Column95,Column96,Column97,Column98,Column99,Column100";
                        lcsqlstr = lcsqlstr + string.Concat(Enumerable.Repeat(",NULL", 50)) + " From CCODEIL CL ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " and cl.clientcode = " + tcMainstring;
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Union ";
                        lcsqlstr = lcsqlstr + "Select CL.PKEY, StaffCode,Name,RFrom,RTo,Association,RestrictionCode,Relation,RestrictionType,Reason,RStatus,UW, CL.RESTRICTIONAPPLIEDAT, AMOUNT,INSURED,STATEHEAD,CHANNEL,BRANCH,Occupation,SSNo,Dob";
                        lcsqlstr = lcsqlstr + ",ccode,agentcode,Status,INED,SRCD,Contractual,Ilrmrest,SourceBy,HO,Allowancecrtype,Mto,Source,Surname";
                        lcsqlstr = lcsqlstr + ",Column0,Column1,Column2,Column3,Column4,Column5,Column6,Column7,Column8,Column9,Column10";
                        lcsqlstr = lcsqlstr + ",Column11,Column12,Column13,Column14,Column15,Column16,Column17,Column18,Column19,Column20";
                        lcsqlstr = lcsqlstr + ",Column21,Column22,Column23,Column24,Column25,Column26,Column27,Column28,Column29,Column30";
                        lcsqlstr = lcsqlstr + ",Column31,Column32,Column33,Column34,Column35,Column36,Column37,Column38,Column39,Column40";
                        lcsqlstr = lcsqlstr + ",Column41,Column42,Column43,Column44,Column45,Column46,Column47,Column48,Column49,Column50";
                        lcsqlstr = lcsqlstr + ",Column51,Column52,Column53,Column54,Column55,Column56,Column57,Column58,Column59,Column60";
                        lcsqlstr = lcsqlstr + ",Column61,Column62,Column63,Column64,Column65,Column66,Column67,Column68,Column69,Column70";
                        lcsqlstr = lcsqlstr + ",Column71,Column72,Column73,Column74,Column75,Column76,Column77,Column78,Column79,Column80";
                        lcsqlstr = lcsqlstr + ",Column81,Column82,Column83,Column84,Column85,Column86,Column87,Column88,Column89,Column90";
                        lcsqlstr = lcsqlstr + ",Column91,Column92,Column93,Column94,Column95,Column96,Column97,Column98,Column99,Column100";
                        lcsqlstr = lcsqlstr + ",Column101,Column102,Column103,Column104,Column105,Column106,Column107,Column108,Column109,Column110";
                        // This branch adds Column101 to Column110, ten more real columns, so it
                        // pads with 40 NULLs instead of 50 to stay at 151: 111 real plus 40.
                        lcsqlstr = lcsqlstr + string.Concat(Enumerable.Repeat(",NULL", 40)) + " From CCODEIL CL ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "'";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " and cl.clientcode = " + tcMainstring;
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " Union ";
                        lcsqlstr = lcsqlstr + "Select CL.PKEY, StaffCode,Name,RFrom,RTo,Association,RestrictionCode,Relation,RestrictionType,Reason,RStatus,UW, CL.RESTRICTIONAPPLIEDAT, AMOUNT,INSURED,STATEHEAD,CHANNEL,BRANCH,Occupation,SSNo,Dob";
                        lcsqlstr = lcsqlstr + ",ccode,agentcode,Status,INED,SRCD,Contractual,Ilrmrest,SourceBy,HO,Allowancecrtype,Mto,Source,Surname";
                        lcsqlstr = lcsqlstr + ",Column0,Column1,Column2,Column3,Column4,Column5,Column6,Column7,Column8,Column9,Column10";
                        lcsqlstr = lcsqlstr + ",Column11,Column12,Column13,Column14,Column15,Column16,Column17,Column18,Column19,Column20";
                        lcsqlstr = lcsqlstr + ",Column21,Column22,Column23,Column24,Column25,Column26,Column27,Column28,Column29,Column30";
                        lcsqlstr = lcsqlstr + ",Column31,Column32,Column33,Column34,Column35,Column36,Column37,Column38,Column39,Column40";
                        lcsqlstr = lcsqlstr + ",Column41,Column42,Column43,Column44,Column45,Column46,Column47,Column48,Column49,Column50";
                        lcsqlstr = lcsqlstr + ",Column51,Column52,Column53,Column54,Column55,Column56,Column57,Column58,Column59,Column60";
                        lcsqlstr = lcsqlstr + ",Column61,Column62,Column63,Column64,Column65,Column66,Column67,Column68,Column69,Column70";
                        lcsqlstr = lcsqlstr + ",Column71,Column72,Column73,Column74,Column75,Column76,Column77,Column78,Column79,Column80";
                        lcsqlstr = lcsqlstr + ",Column81,Column82,Column83,Column84,Column85,Column86,Column87,Column88,Column89,Column90";
                        lcsqlstr = lcsqlstr + ",Column91,Column92,Column93,Column94,Column95,Column96,Column97,Column98,Column99,Column100";
                        lcsqlstr = lcsqlstr + ",Column101,Column102,Column103,Column104,Column105,Column106,Column107,Column108,Column109,Column110";
                        lcsqlstr = lcsqlstr + ",Column111,Column112,Column113,Column114,Column115,Column116,Column117,Column118,Column119,Column120";
                        lcsqlstr = lcsqlstr + ",Column121,Column122,Column123,Column124,Column125,Column126,Column127,Column128,Column129,Column130";
                        lcsqlstr = lcsqlstr + ",Column131,Column132,Column133,Column134,Column135,Column136,Column137,Column138,Column139,Column140";
                        lcsqlstr = lcsqlstr + ",Column141,Column142,Column143,Column144,Column145,Column146,Column147,Column148,Column149,Column150";
                        // The last branch lists Column0 to Column150, exactly 151 columns, so it
                        // needs no NULL padding.
                        lcsqlstr = lcsqlstr + " From CCODEIL CL ";
                        lcsqlstr = lcsqlstr + " Where CL.firmnumber = '" + loVelmera.gcFirmnumber + "' and cl.clientcode = " + tcMainstring;
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        lcsqlstr = lcsqlstr + " ";
                        break;
                }
                // Uses the raw value, so only a literal 35 or 39 skips this step. Those two
                // already end with their own ORDER BY.
                if (tnAngleselection != 35 && tnAngleselection != 39)
                {
                    // Matching is exact, including the "cl. " spacing and the leading space in the
                    // second literal. For example, "applstatgrpcode , applstat , clientcode"
                    // without the leading space falls to the default and adds no ordering.
                    switch (tcOrdercriteria)
                    {
                        case "cl. applstatgrpcode , applstat":
                            lcsqlstr = lcsqlstr + " Order By Cl.applstatgrpcode , Cl.applstat ";
                            break;
                        case " applstatgrpcode , applstat , clientcode":
                            lcsqlstr = lcsqlstr + " Order By applstatgrpcode , applstat , clientcode ";
                            break;
                        default:
                            lcsqlstr = lcsqlstr + " ";
                            break;
                    }
                }
                // Replaces whatever adapter loVelmera held before. The new adapter carries this
                // call's SQL and the shared connection.
                loVelmera.moDataadapter = new OracleDataAdapter(lcsqlstr, loVelmera.gcConn);

                // Fill runs on the connection that is already open and leaves it open. It builds
                // the columns of loTable from the result set and returns the number of rows added.
                lnsuc = ((DbDataAdapter)loVelmera.moDataadapter).Fill(loTable);
                // An empty result still returns the table, with "LOADED 0", which tells callers it
                // differs from the null returned on failure. With 12 rows the text is "LOADED 12".
                loVelmera.gcErrormessage = "LOADED " + loTable.Rows.Count.ToString();

                return loTable;
            }
            catch (Exception exc)
            {
                // Stays 0 when the stack trace carries no line information, so the message then
                // ends in " 0".
                Int32 startIndex = 0;
                if (Regex.IsMatch(exc.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(exc.StackTrace, @":line (\d+)$").Index > 0)
                    { startIndex = Convert.ToInt32(exc.StackTrace.Substring(Regex.Match(exc.StackTrace, @":line (\d+)$").Index + 6)); }
                }

                // Status format: "PROCERROR ", the exception text, a newline, then the current
                // method's name and the extracted number, separated by spaces.
                loVelmera.gcErrormessage = "PROCERROR " + exc.Message + System.Environment.NewLine + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + " " + startIndex;
                // Closes the connection on any exception. The next call will therefore stop at the
                // not-open check with "NODBCONN" until the caller reopens gcConn.
                if (((DbConnection)loVelmera.gcConn).State == ConnectionState.Open)
                {
                    ((DbConnection)loVelmera.gcConn).Close();
                }
                // The log call receives the stack trace, the status text, the firm number, the
                // user id joined directly to the login IP address, and the SQL text as far as it
                // was built.
                loVelmera.WriteToErrorLog("F:getClientlisttable", exc.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcsqlstr);
                // Every caught failure returns null. The reason is in gcErrormessage and in the
                // log entry written just before.
                return null;
            }
        }
        #endregion
    }     
}
