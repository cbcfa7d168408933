 /*
  * Builds one Oracle SQL statement that lists client accounts from par_basic and par_history for
  * statement PDF generation, runs it on the connection held by loVelmera, and reshapes the result
  * into a fixed-column table with one computed PDF path per client. The statement's shape depends
  * on tnAngleselection (1 gives Digital rows, any other value gives Margin rows), on whether a
  * client filter is supplied, on the merge and exchange flags, and on the branch settings read
  * from loVelmera. After the query, each row gets a provider-specific file path, and its
  * scripttype is set by whether that file already exists on disk. Failures are reported by
  * returning null with loVelmera.gcErrormessage set. Every exit after the first connection check
  * closes the connection if it is still open.
  */
 using System;
using System.Data;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
 
 
namespace financialstatement
{
    public partial class financestmt
    {
        /// <summary>
        /// Returns the reshaped client table, or null with gcErrormessage set. The connection in
        /// loVelmera must already be open. tcClientFilter is raw SQL that continues a where clause;
        /// when it is empty, extra history-based branches are added to the union. tdStartdate only
        /// fills the createdon literal inside some branches. tdEnddate is both the par_history
        /// threshold (tdt &gt;= end date) and the date written into file names and output rows.
        /// </summary>
        public System.Data.DataTable Financedigitalclifilter(Velmera.branomex loVelmera, string tcClientFilter, int tnSortorder, DateTime tdStartdate, DateTime tdEnddate, int tnOnlyclients, int tnAngleselection, string tcClientnamefilter, string tcDigitalprovider, string tcFilepath, AldeRia.branomex loAldeRia, int tnParticularexchange, string tcExchangecode, int tnMergeclientmargin, int tnPrintacctwithouttran, int tnIgnoreinactiveclient)
        {
            // Declared outside the try so the catch block can log whichever statement was being
            // built or run when the exception occurred.
            string lcSqlstatement = string.Empty;
            try
            {
                // The caller owns opening the connection; the method does not open it. In this
                // case it returns null without touching the connection.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Database not connected!!";
                    return null;
                }

                // On a 64-bit operating system a 32-bit process is refused, and the connection is
                // closed before returning null. On a 32-bit operating system no check is made.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please install 64 bit MS Excel!!";
                        loVelmera.gcConn.Close();
                        return null;
                    }
                };

                // Receives the raw result of the main query; the rows are later copied into
                // loDtFinalpdf.
                System.Data.DataTable loDatatable = new System.Data.DataTable();

                // The three group fragments hold the same branch restriction for different
                // columns: lcGroupSubho uses unqualified subho, lcGroupSubbranch uses b.subbroker,
                // and lcGroupSubbranchOr uses a.subbroker, to suit the aliases of the selects they
                // are spliced into. When no restriction applies, all three stay empty.
                string lcGroupSubho = "";
                string lcGroupSubbranch = "";
                string lcGroupSubbranchOr = "";
                // Extra OR-list restricting u-side rows to the codes in gaSubbranchcode, on
                // whichever assignment column the active filter flag selects.
                string lcSubbranchorCri = "";
                string lcGroupCri = "";

                // Restrictions are built only when the branch id starts with "0" and is not
                // exactly "0". Any other id, including "0" itself, leaves every fragment empty. An
                // empty gcBranchid makes Substring throw, which the catch turns into an error
                // message.
                if (loVelmera.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loVelmera.gcBranchid != "0")
                    {
                        // With gnSubho equal to 1 the restriction covers every code in
                        // gaSubbranchho. Otherwise it is the single gcBranchcode.
                        if (loVelmera.gnSubho == 1)
                        {
                            int i = 0;
                            lcGroupSubho = " and (";
                            lcGroupSubbranch = " and (";
                            lcGroupSubbranchOr = " and (";
                            // Builds parenthesised OR lists. For example, {"A","B",""} gives " and
                            // ( subho in ('A') or  subho in ('B'))". The closing parenthesis is
                            // only added inside the loop, so the array is expected to hold at
                            // least one entry.
                            for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
                            {
                                lcGroupSubho = lcGroupSubho + " subho in ('" + loVelmera.gaSubbranchho[i] + "')";
                                lcGroupSubbranch = lcGroupSubbranch + " b.subbroker in ('" + loVelmera.gaSubbranchho[i] + "')";
                                lcGroupSubbranchOr = lcGroupSubbranchOr + " a.subbroker in ('" + loVelmera.gaSubbranchho[i] + "')";
                                // The last element, or an element followed by a blank slot, closes
                                // the group. Trailing blank entries are therefore ignored, and the
                                // break stops at the first blank one.
                                if (i + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcGroupSubho = lcGroupSubho + " or ";
                                        lcGroupSubbranch = lcGroupSubbranch + " or ";
                                        lcGroupSubbranchOr = lcGroupSubbranchOr + " or ";
                                    }
                                    else
                                    {
                                        lcGroupSubho = lcGroupSubho + ")";
                                        lcGroupSubbranch = lcGroupSubbranch + ")";
                                        lcGroupSubbranchOr = lcGroupSubbranchOr + ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcGroupSubho = lcGroupSubho + ")";
                                    lcGroupSubbranch = lcGroupSubbranch + ")";
                                    lcGroupSubbranchOr = lcGroupSubbranchOr + ")";
                                }
                            }
                            // This runs only when at least one assignment filter flag is 1. Inside
                            // the loop the if/else chain picks the first flag that is set, in the
                            // order family, subfamily, dealer, current dealer, cross dealer, team
                            // leader, introducer. Anything else falls through to relationshipmgr.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                i = 0;
                                lcSubbranchorCri = lcSubbranchorCri + "  and (";
                                for (i = 0; i <= loVelmera.gaSubbranchcode.Length - 1; i++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcSubbranchorCri = lcSubbranchorCri + " family in (" + "'" + loVelmera.gaSubbranchcode[i] + "')";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchorCri = lcSubbranchorCri + " subfamily in (" + "'" + loVelmera.gaSubbranchcode[i] + "')";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcSubbranchorCri = lcSubbranchorCri + " dealer in (" + "'" + loVelmera.gaSubbranchcode[i] + "')";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchorCri = lcSubbranchorCri + " curCompanydealer in (" + "'" + loVelmera.gaSubbranchcode[i] + "')";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // Cross-dealer mode matches a code against either dealer
                                        // or curCompanydealer. The two tests are joined with or
                                        // inside the same outer parenthesised group.
                                        lcSubbranchorCri = lcSubbranchorCri + " dealer in (" + "'" + loVelmera.gaSubbranchcode[i] + "')" + " or curCompanydealer in (" + "'" + loVelmera.gaSubbranchcode[i] + "')";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchorCri = lcSubbranchorCri + " teamleader in (" + "'" + loVelmera.gaSubbranchcode[i] + "')";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchorCri = lcSubbranchorCri + " promotercode in (" + "'" + loVelmera.gaSubbranchcode[i] + "')";
                                    }
                                    else
                                    {
                                        lcSubbranchorCri = lcSubbranchorCri + " relationshipmgr in (" + "'" + loVelmera.gaSubbranchcode[i] + "')";
                                    }
                                    // Uses the same rule as the sub-branch loop: stop and close at
                                    // the first blank next element, or close after the last one.
                                    if (i + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchorCri = lcSubbranchorCri + " or ";
                                        }
                                        else
                                        {
                                            lcSubbranchorCri = lcSubbranchorCri + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcSubbranchorCri = lcSubbranchorCri + ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-code form. The a.subbroker variant uses "=" with one value,
                            // which matches the same rows as an in-list of one.
                            lcGroupSubho = " and  subho in (" + "'" + loVelmera.gcBranchcode + "')";
                            lcGroupSubbranch = " and b.subbroker in ('" + loVelmera.gcBranchcode + "')";
                            lcGroupSubbranchOr = "  and a.subbroker = (" + "'" + loVelmera.gcBranchcode + "')";
                        }
                    }
                }

                string lcExchangecode = string.Empty;
                if (tnParticularexchange == 1)
                {
                    // tcExchangecode is a tilde-separated list, and the caller supplies the outer
                    // quotes. For example, "'X~Y'" becomes " and b.exchange in ('X','Y')".
                    lcExchangecode = " and b.exchange in (" + tcExchangecode.Replace("~", "','") + ")";
                }

                // Digital mode: a plain union of selects with no common table expressions.
                if (tnAngleselection == 1)
                {
                    // With no client filter, the union starts with clients who have par_history
                    // rows with tdt on or after the end date. These rows are restricted by branch
                    // and exchange.
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        // Firm number and financial year are spliced in as string literals. Dates
                        // are formatted dd-MM-yyyy to match the 'dd-mm-yyyy' mask passed to
                        // to_date.
                        lcSqlstatement = lcSqlstatement + @"select '" + loVelmera.gcFirmnumber + @"' firmnumber, '" + loVelmera.gnFinancialyear + @"' finyear, b.partycode, b.shortname, ";
                        lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Digital' filetype, '' emailresult, openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Filegeneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_history a inner join par_basic b on a.pcode=b.ucc where tdt>=to_date('" + tdEnddate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') " + lcGroupSubbranch + " " + lcExchangecode;
                        // When tnPrintacctwithouttran is 0, the union also gets clients with
                        // hiscreated set but no par_history row at all. For these, openingdr is 0.
                        if (tnPrintacctwithouttran == 0)
                        {
                            lcSqlstatement = lcSqlstatement + @" union select '" + loVelmera.gcFirmnumber + @"' firmnumber, '" + loVelmera.gnFinancialyear + @"' finyear, b.partycode, b.shortname, ";
                            lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Digital' filetype, '' emailresult, 0 openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Datageneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_basic b where hiscreated is not null " + lcGroupSubbranch + " " + lcExchangecode;
                            // Matches par_basic.ucc against par_history.pcode, the same key pair
                            // used in the joins above.
                            lcSqlstatement = lcSqlstatement + @" and b.ucc not in (select pcode from par_history) ";
                        }
                        // The trailing union joins these branches to the partymaster select that
                        // always follows.
                        lcSqlstatement = lcSqlstatement + " union ";
                    }
                    // This select is always present. It lists clients that are not PENDING, have
                    // ac = '1' with account type C, D or P, and appear in the firm-specific table
                    // named gcFirmnumber followed by "partymaster". They are marked
                    // File_Not_Generated.
                    lcSqlstatement = lcSqlstatement + @"select '" + loVelmera.gcFirmnumber + @"' firmnumber, '' finyear, u.partycode, u.shortname, sysdate createdon, 'Digital' filetype, 'File_Not_Generated' emailresult, 0 openingdr, '' pdfname,
u.obtype, u.acctype, u.address1, u.address2, u.address3, u.address4, u.city, u.phoneno1, u.email1, 'Datageneration' scripttype, '' qrcodename, '' profile, '' jobid ";
                    lcSqlstatement = lcSqlstatement + @"from par_basic u where u.mode_of_op <> 'PENDING' " + lcGroupSubho + lcSubbranchorCri;
                    lcSqlstatement = lcSqlstatement + @" and ((u.ac='1' and u.acctype in ('C','D')) or (u.ac='1' and u.acctype in ('P'))) and u.partycode in (select partycode from " + loVelmera.gcFirmnumber + "partymaster) ";
                    // The client filter is appended verbatim after the where conditions, so it
                    // must start with a connective such as " and ".
                    lcSqlstatement = lcSqlstatement + " " + tcClientFilter;
                    lcSqlstatement = lcSqlstatement + " " + lcGroupCri;
                    // Either tnIgnoreinactiveclient or tnOnlyclients adds the hiscreated
                    // condition. Setting both repeats the same condition, which changes nothing.
                    if (tnIgnoreinactiveclient == 1)
                    {
                        lcSqlstatement = lcSqlstatement + " and  hiscreated is not null";
                    }
                    if (tnOnlyclients == 1)
                    {
                        lcSqlstatement = lcSqlstatement + @" and  hiscreated is not null ";
                    }
                    // Without a client filter, rows with a null partycode are excluded from this
                    // branch.
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlstatement = lcSqlstatement + " and u.partycode is not null ";
                    }
                    // The order by applies to the whole union result, so it names output columns
                    // rather than a table alias. A sort order of 1 sorts by partycode; any other
                    // value sorts by shortname.
                    switch (tnSortorder)
                    {
                        case 1:
                            lcSqlstatement = lcSqlstatement + " order by  partycode ";
                            break;

                        default:
                            lcSqlstatement = lcSqlstatement + " order by  shortname ";
                            break;
                    }
                }
                else if (tnAngleselection == 2)
                {
                    // Margin mode 2 wraps the client list in the common table expression
                    // Finstpdfgeneration. With merging on, the merpdfgeneration expression comes
                    // first.
                    lcSqlstatement = string.Empty;
                    // With merging on, merpdfgeneration lists non-pending clients that have
                    // par_history rows and match the client filter. Their scripttype is
                    // Merpdfgeneration. The branch fragments are not applied to it.
                    if (tnMergeclientmargin == 1)
                    {
                        lcSqlstatement = @"with merpdfgeneration as (";
                        lcSqlstatement = lcSqlstatement + @"select '" + loVelmera.gcFirmnumber + @"' firmnumber, '' finyear, partycode, shortname, sysdate createdon, 'Margin' filetype, '' emailresult, openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Merpdfgeneration' scripttype, '' qrcodename, '' profile, '' jobid ";
                        lcSqlstatement = lcSqlstatement + @"from par_basic where mode_of_op <> 'PENDING' " + tcClientFilter;
                        lcSqlstatement = lcSqlstatement + @" and partycode in (select pcode from par_history)) ";
                    }
                    // Opens the second common table expression with "with" when it is the first
                    // one, or with ", " when merpdfgeneration already started the with clause.
                    lcSqlstatement = lcSqlstatement + (tnMergeclientmargin == 1 ? ", " : "with ") + "Finstpdfgeneration";
                    // The explicit column list fixes the output names of the expression regardless
                    // of the aliases inside the union.
                    lcSqlstatement = lcSqlstatement + @" (firmnumber, finyear, partycode, shortname, createdon, filetype, emailresult, openingdr, pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, scripttype, qrcodename, profile, jobid) as (";
                    // Merged clients are placed first inside Finstpdfgeneration.
                    lcSqlstatement = lcSqlstatement + (tnMergeclientmargin == 1 ? "select * from merpdfgeneration union " : "");
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlstatement = lcSqlstatement + @"select '" + loVelmera.gcFirmnumber + @"' firmnumber, '" + loVelmera.gnFinancialyear + @"' finyear, b.partycode, b.shortname, ";
                        lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Margin' filetype, '' emailresult, openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Filegeneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_history a inner join par_basic b on a.pcode=b.ucc where tdt>=to_date('" + tdEnddate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') " + lcGroupSubbranch + " " + lcExchangecode;
                        if (tnPrintacctwithouttran == 0)
                        {
                            lcSqlstatement = lcSqlstatement + @" union select '" + loVelmera.gcFirmnumber + @"' firmnumber, '" + loVelmera.gnFinancialyear + @"' finyear, b.partycode, b.shortname, ";
                            lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Digital' filetype, '' emailresult, 0 openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Datageneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_basic b where hiscreated is not null " + lcGroupSubbranch + " " + lcExchangecode;
                            lcSqlstatement = lcSqlstatement + @" and b.ucc not in (select pcode from par_history) ";
                        }
                        // A second history branch, identical to the first except for the Digital
                        // file type and the a.exchange is not null condition. Because the file
                        // type differs, UNION keeps both versions of a client's row.
                        lcSqlstatement = lcSqlstatement + @" union select '" + loVelmera.gcFirmnumber + @"' firmnumber, '" + loVelmera.gnFinancialyear + @"' finyear, b.partycode, b.shortname, ";
                        lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Digital' filetype, '' emailresult, openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Filegeneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_history a inner join par_basic b on a.pcode=b.ucc where tdt>=to_date('" + tdEnddate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') " + lcGroupSubbranch + " " + lcExchangecode;
                        lcSqlstatement = lcSqlstatement + @" and a.exchange is not null ";
                        if (tnPrintacctwithouttran == 0)
                        {
                            lcSqlstatement = lcSqlstatement + @" union select '" + loVelmera.gcFirmnumber + @"' firmnumber, '" + loVelmera.gnFinancialyear + @"' finyear, b.partycode, b.shortname, ";
                            lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Digital' filetype, '' emailresult, 0 openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Datageneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_basic b where hiscreated is not null " + lcGroupSubbranch + " " + lcExchangecode;
                            // This branch for clients without transactions additionally requires
                            // b.exchange to be set.
                            lcSqlstatement = lcSqlstatement + @" and b.exchange is not null and b.ucc not in (select pcode from par_history) ";
                        }
                        lcSqlstatement = lcSqlstatement + " union ";
                    }
                    lcSqlstatement = lcSqlstatement + @"select '" + loVelmera.gcFirmnumber + @"' firmnumber, '' finyear, u.partycode, u.shortname, sysdate createdon, 'Margin' filetype, 'File_Not_Generated' emailresult, 0 openingdr, '' pdfname,
u.obtype, u.acctype, u.address1, u.address2, u.address3, u.address4, u.city, u.phoneno1, u.email1, 'Datageneration' scripttype, '' qrcodename, '' profile, '' jobid ";
                    lcSqlstatement = lcSqlstatement + @"from par_basic u where u.mode_of_op <> 'PENDING' " + lcGroupSubho + lcSubbranchorCri;
                    lcSqlstatement = lcSqlstatement + @" and ((u.ac='1' and u.acctype in ('C','D')) or (u.ac='1' and u.acctype in ('P'))) and u.partycode in (select partycode from " + loVelmera.gcFirmnumber + "partymaster) ";
                    lcSqlstatement = lcSqlstatement + " " + tcClientFilter;
                    lcSqlstatement = lcSqlstatement + " " + lcGroupCri;
                    if (tnIgnoreinactiveclient == 1)
                    {
                        lcSqlstatement = lcSqlstatement + " and  hiscreated is not null";
                    }
                    if (tnMergeclientmargin == 1)
                    {
                        // UNION only removes rows that are identical in every column. Rows here
                        // differ from merpdfgeneration rows in emailresult and scripttype, so this
                        // exclusion is what keeps a merged client from appearing twice.
                        lcSqlstatement = lcSqlstatement + " and u.partycode not in ";
                        lcSqlstatement = lcSqlstatement + "(select partycode from merpdfgeneration) ";
                    }
                    if (tnOnlyclients == 1)
                    {
                        lcSqlstatement = lcSqlstatement + " and  u.hiscreated is not null ";
                    }
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlstatement = lcSqlstatement + " and u.partycode is not null ";
                    }
                    // Closes the Finstpdfgeneration expression; the main select follows.
                    lcSqlstatement = lcSqlstatement + ") ";
                    // Without a client filter, the main query reads all of Finstpdfgeneration and
                    // adds Digital history rows filtered on a.subbroker. With a filter, the main
                    // query is only the select that follows, and the common table expressions are
                    // defined but never selected from.
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        if (tnParticularexchange == 1)
                        {
                            // The exchange fragment is rebuilt against the par_history alias a.
                            // Earlier branches already used the b version, so overwriting it here
                            // is safe.
                            lcExchangecode = " and a.exchange in (" + tcExchangecode.Replace("~", "','") + ")";
                        }
                        lcSqlstatement = lcSqlstatement + @"select * from Finstpdfgeneration union ";
                        lcSqlstatement = lcSqlstatement + @"select '" + loVelmera.gcFirmnumber + @"' firmnumber, '' finyear, b.partycode, b.shortname, ";
                        lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Digital' filetype, '' emailresult, openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Filegeneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_history a inner join par_basic b on a.pcode=b.ucc where tdt>=to_date('" + tdEnddate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') " + lcGroupSubbranchOr + " " + lcExchangecode + " union ";
                    }
                    // Final branch of the main query. Its File_Not_Generated Margin rows come from
                    // par_history joined to par_basic, so only clients that have history rows
                    // appear.
                    lcSqlstatement = lcSqlstatement + @"select '" + loVelmera.gcFirmnumber + @"' firmnumber, '' finyear, u.partycode, u.shortname, sysdate createdon, 'Margin' filetype, 'File_Not_Generated' emailresult, 0 openingdr, '' pdfname,
u.obtype, u.acctype, u.address1, u.address2, u.address3, u.address4, u.city, u.phoneno1, u.email1, 'Datageneration' scripttype, '' qrcodename, '' profile, '' jobid ";
                    // Replacing "subho" with "a.subho" qualifies the column, because both joined
                    // tables are in scope here. The replacement also rewrites every occurrence
                    // inside the fragment, including codes.
                    lcSqlstatement = lcSqlstatement + @"from par_history a inner join par_basic u on a.pcode=u.ucc where u.mode_of_op <> 'PENDING' " + lcGroupSubho.Replace("subho", "a.subho") + lcSubbranchorCri;
                    lcSqlstatement = lcSqlstatement + @" and ((u.ac='1' and u.acctype in ('C','D')) or (u.ac='1' and u.acctype in ('P'))) and u.partycode in (select partycode from " + loVelmera.gcFirmnumber + "partymaster) ";
                    // The " and 1=1 " prefix keeps the where clause well formed whatever the
                    // client filter or group fragment holds.
                    lcSqlstatement = lcSqlstatement + " and 1=1 " + tcClientFilter;
                    lcSqlstatement = lcSqlstatement + " and 1=1 " + lcGroupCri;
                    if (tnOnlyclients == 1)
                    {
                        lcSqlstatement = lcSqlstatement + @" and  hiscreated is not null ";
                    }
                    if (tnIgnoreinactiveclient == 1)
                    {
                        lcSqlstatement = lcSqlstatement + " and  hiscreated is not null";
                    }
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlstatement = lcSqlstatement + " and u.partycode is not null ";
                    }
                    // Sorts the main query only: the union with Finstpdfgeneration, or the single
                    // select when a client filter is set.
                    switch (tnSortorder)
                    {
                        case 1:
                            lcSqlstatement = lcSqlstatement + " order by partycode";
                            break;

                        default:
                            lcSqlstatement = lcSqlstatement + " order by shortname";
                            break;
                    }
                }
                else
                {
                    // Any other selection value produces Margin rows without the
                    // Finstpdfgeneration wrapper. With merging on, the statement is "with
                    // merpdfgeneration as (...) select * from merpdfgeneration union ...". Without
                    // it, the statement is a plain union.
                    lcSqlstatement = string.Empty;
                    if (tnMergeclientmargin == 1)
                    {
                        lcSqlstatement = @"with merpdfgeneration as (";
                        lcSqlstatement = lcSqlstatement + @"select '" + loVelmera.gcFirmnumber + @"' firmnumber, '' finyear, partycode, shortname, sysdate createdon, 'Margin' filetype, '' emailresult, openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Merpdfgeneration' scripttype, '' qrcodename, '' profile, '' jobid ";
                        lcSqlstatement = lcSqlstatement + @"from par_basic where mode_of_op <> 'PENDING' " + tcClientFilter;
                        lcSqlstatement = lcSqlstatement + @" and partycode in (select pcode from par_history)) ";
                    }
                    // This prefix exists only when merpdfgeneration was defined just above, so the
                    // with clause and its first use always appear together.
                    lcSqlstatement = lcSqlstatement + (tnMergeclientmargin == 1 ? "select * from merpdfgeneration union " : "");
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlstatement = lcSqlstatement + @"select '" + loVelmera.gcFirmnumber + @"' firmnumber, '" + loVelmera.gnFinancialyear + @"' finyear, b.partycode, b.shortname, ";
                        lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Margin' filetype, '' emailresult, openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Filegeneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_history a inner join par_basic b on a.pcode=b.ucc where tdt>=to_date('" + tdEnddate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') " + lcGroupSubbranch + " " + lcExchangecode;
                        if (tnPrintacctwithouttran == 0)
                        {
                            lcSqlstatement = lcSqlstatement + @" union select '" + loVelmera.gcFirmnumber + @"' firmnumber, '" + loVelmera.gnFinancialyear + @"' finyear, b.partycode, b.shortname, ";
                            lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Digital' filetype, '' emailresult, 0 openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Datageneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_basic b where hiscreated is not null " + lcGroupSubbranch + " " + lcExchangecode;
                            lcSqlstatement = lcSqlstatement + @" and b.ucc not in (select pcode from par_history) ";
                        }
                        // Like mode 2, this adds a second history branch with the Digital file
                        // type and a non-null a.exchange.
                        lcSqlstatement = lcSqlstatement + @" union select '" + loVelmera.gcFirmnumber + @"' firmnumber, '" + loVelmera.gnFinancialyear + @"' finyear, b.partycode, b.shortname, ";
                        lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Digital' filetype, '' emailresult, openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Filegeneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_history a inner join par_basic b on a.pcode=b.ucc where tdt>=to_date('" + tdEnddate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') " + lcGroupSubbranch + " " + lcExchangecode;
                        lcSqlstatement = lcSqlstatement + @" and a.exchange is not null ";
                        if (tnPrintacctwithouttran == 0)
                        {
                            lcSqlstatement = lcSqlstatement + @" union select '" + loVelmera.gcFirmnumber + @"' firmnumber, '" + loVelmera.gnFinancialyear + @"' finyear, b.partycode, b.shortname, ";
                            lcSqlstatement = lcSqlstatement + @"to_date('" + tdStartdate.ToString("dd-MM-yyyy") + @"','dd-mm-yyyy') createdon, 'Digital' filetype, '' emailresult, 0 openingdr, '' pdfname,
obtype, acctype, address1, address2, address3, address4, city, phoneno1, email1, 'Datageneration' scripttype, '' qrcodename, '' profile, '' jobid
from par_basic b where hiscreated is not null " + lcGroupSubbranch + " " + lcExchangecode;
                            lcSqlstatement = lcSqlstatement + @" and b.exchange is not null and b.ucc not in (select pcode from par_history) ";
                        }
                        lcSqlstatement = lcSqlstatement + " union ";
                    }
                    // The closing partymaster select mirrors the one in the other modes, here
                    // tagged as Margin.
                    lcSqlstatement = lcSqlstatement + @"select '" + loVelmera.gcFirmnumber + @"' firmnumber, '' finyear, u.partycode, u.shortname, sysdate createdon, 'Margin' filetype, 'File_Not_Generated' emailresult, 0 openingdr, '' pdfname,
u.obtype, u.acctype, u.address1, u.address2, u.address3, u.address4, u.city, u.phoneno1, u.email1, 'Datageneration' scripttype, '' qrcodename, '' profile, '' jobid ";
                    lcSqlstatement = lcSqlstatement + @"from par_basic u where u.mode_of_op <> 'PENDING' " + lcGroupSubho + lcSubbranchorCri;
                    lcSqlstatement = lcSqlstatement + @" and ((u.ac='1' and u.acctype in ('C','D')) or (u.ac='1' and u.acctype in ('P'))) and u.partycode in (select partycode from " + loVelmera.gcFirmnumber + "partymaster) ";
                    lcSqlstatement = lcSqlstatement + " " + tcClientFilter;
                    lcSqlstatement = lcSqlstatement + " " + lcGroupCri;
                    // Excludes merged clients for the same duplicate-row reason as in mode 2.
                    if (tnMergeclientmargin == 1)
                    {
                        lcSqlstatement = lcSqlstatement + " and u.partycode not in ";
                        lcSqlstatement = lcSqlstatement + "(select partycode from merpdfgeneration) ";
                    }
                    if (tnIgnoreinactiveclient == 1)
                    {
                        lcSqlstatement = lcSqlstatement + " and  hiscreated is not null";
                    }
                    if (tnOnlyclients == 1)
                    {
                        lcSqlstatement = lcSqlstatement + " and  u.hiscreated is not null ";
                    }
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlstatement = lcSqlstatement + " and u.partycode is not null ";
                    }
                    // The order by covers the whole union, including merged rows.
                    switch (tnSortorder)
                    {
                        case 1:
                            lcSqlstatement = lcSqlstatement + " order by partycode";
                            break;

                        default:
                            lcSqlstatement = lcSqlstatement + " order by shortname";
                            break;
                    }
                }

                // The adapter is kept on loVelmera and replaced on each query. It runs on the
                // already open connection.
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter (lcSqlstatement, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDatatable);
                // An empty result is treated as an error: the message is set, the connection is
                // closed and null is returned.
                if (loDatatable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No records found!!";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                DataTable loDtFinalpdf = new DataTable();

                // Selecting from dual with a condition that is never true returns no rows, only a
                // schema. This gives loDtFinalpdf its column names and Oracle-derived types: text
                // columns, a date for createdon, and numbers for openingdr and jobid.
                lcSqlstatement = @"select '' firmnumber, '' finyear, '' partycode, '' shortname, '' filetype, sysdate createdon, '' emailresult, '' updatetype, 0 openingdr,
'' pdfname, '' qrcodename, '' profile, '' obtype, '' acctype, '' address1, 0 jobid, '' city, '' phoneno1, '' email1, '' scripttype from dual where 1 = 2";
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlstatement, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDtFinalpdf);

                // One output row per query row. The loop index also numbers TRADPLUS files, so
                // their names depend on the query's sort order.
                for (int i = 0; i <= loDatatable.Rows.Count - 1; i++)
                {
                    String lcPdfname = String.Empty; 

                    if (tnAngleselection == 1)
                    {
                        // The provider name is compared after trimming. For Digital rows with path
                        // P, party code C1 and end date D (formatted yyyy-MM-dd), the names are:
                        // OMNE gives P/C1_D_C1.pdf, TRADPLUS gives PC1/n_D.pdf where n is the row
                        // number from 1, and any other provider gives PDigitalDC1.pdf. In the last
                        // two cases no separator is inserted after P.
                        switch (tcDigitalprovider.Trim())
                        {
                            case "OMNE":
                                lcPdfname = tcFilepath + "/" + Convert.ToString(loDatatable.Rows[i]["partycode"]).Trim() + "_" + tdEnddate.ToString("yyyy-MM-dd") + "_" + Convert.ToString(loDatatable.Rows[i]["partycode"]).Trim() + ".pdf"; break;
                            case "TRADPLUS":
                                lcPdfname = tcFilepath + Convert.ToString(loDatatable.Rows[i]["partycode"]).Trim() + "/" + Convert.ToString(i + 1).Trim() + "_" + tdEnddate.ToString("yyyy-MM-dd") + ".pdf"; break;
                            default:
                                lcPdfname = tcFilepath + "Digital" + tdEnddate.ToString("yyyy-MM-dd") + Convert.ToString(loDatatable.Rows[i]["partycode"]).Trim() + ".pdf"; break;
                        }
                    }
                    else
                    {
                        // Margin names under the same inputs are: OMNE gives P/C1_D.pdf, TRADPLUS
                        // gives PC1/n_D.pdf, and any other provider gives P/DC1.pdf.
                        switch (tcDigitalprovider.Trim())
                        {
                            case "OMNE":
                                lcPdfname = tcFilepath + "/" + Convert.ToString(loDatatable.Rows[i]["partycode"]).Trim() + "_" + tdEnddate.ToString("yyyy-MM-dd") + ".pdf"; break;
                            case "TRADPLUS":
                                lcPdfname = tcFilepath + Convert.ToString(loDatatable.Rows[i]["partycode"]).Trim() + "/" + Convert.ToString(i + 1).Trim() + "_" + tdEnddate.ToString("yyyy-MM-dd") + ".pdf"; break;
                            default:
                                lcPdfname = tcFilepath + "/" + tdEnddate.ToString("yyyy-MM-dd") + Convert.ToString(loDatatable.Rows[i]["partycode"]).Trim() + ".pdf"; break;
                        }
                    }

                    System.Data.DataRow loNewrow;
                    loNewrow = loDtFinalpdf.NewRow();
                    loNewrow["firmnumber"] = loVelmera.gcFirmnumber;
                    // The financial year here comes from gcFinancialyear, while the query used
                    // gnFinancialyear.
                    loNewrow["finyear"] = loVelmera.gcFinancialyear;
                    loNewrow["partycode"] = loDatatable.Rows[i]["partycode"];
                    loNewrow["shortname"] = loDatatable.Rows[i]["shortname"];
                    // The file type is reset from the selection mode, so the per-branch Digital or
                    // Margin values returned by the query are not carried over.
                    if (tnAngleselection == 1)
                    {
                        loNewrow["filetype"] = "Digital";
                    }
                    else
                    {
                        loNewrow["filetype"] = "Margin";
                    }
                    // Every output row is stamped with the end date, replacing the createdon value
                    // from the query.
                    loNewrow["createdon"] = tdEnddate;
                    loNewrow["emailresult"] = "";
                    loNewrow["updatetype"] = "";
                    // openingdr and jobid are reset to 0, and emailresult, updatetype, qrcodename
                    // and profile to empty, whatever the query returned.
                    loNewrow["openingdr"] = 0;
                    loNewrow["pdfname"] = lcPdfname;
                    loNewrow["qrcodename"] = "";
                    loNewrow["profile"] = "";
                    loNewrow["obtype"] = loDatatable.Rows[i]["obtype"];
                    loNewrow["acctype"] = loDatatable.Rows[i]["acctype"];
                    loNewrow["address1"] = loDatatable.Rows[i]["address1"];
                    loNewrow["jobid"] = 0;
                    loNewrow["city"] = loDatatable.Rows[i]["city"];
                    loNewrow["phoneno1"] = loDatatable.Rows[i]["phoneno1"];
                    loNewrow["email1"] = loDatatable.Rows[i]["email1"];
                    // File.Exists returns false for a missing file and for a path it cannot check,
                    // so such rows become Datageneration. The scripttype chosen by the query is
                    // replaced by this file check.
                    if (File.Exists(lcPdfname))
                        loNewrow["scripttype"] = "Filegeneration";
                    else
                        loNewrow["scripttype"] = "Datageneration";
                    loDtFinalpdf.Rows.Add(loNewrow);
                }

                // On success the connection is closed before returning, so a later call needs it
                // reopened.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // ToTable returns a new table with the view's rows. No sort or filter is set, so
                // the rows keep the order in which they were added.
                return loDtFinalpdf.DefaultView.ToTable();
            }
            catch (Exception oException)
            {
                // Tries to pull the line number out of the stack trace so it can be shown in the
                // message.
                string lcErrorline = string.Empty;
                // A typical trace begins with spaces before "at ", so the match index is above 0.
                // A trace starting exactly with "at " leaves the line number empty.
                if (System.Text.RegularExpressions.Regex.IsMatch(oException.StackTrace, @"(^| )at "))
                {
                    if (System.Text.RegularExpressions.Regex.Match(oException.StackTrace, @"(^| )at ").Index > 0)
                    {
                        // Takes everything after the first ":line ". In a multi-frame trace this
                        // includes the remaining frames. If the trace has no ":line " text,
                        // IndexOf returns -1 and the substring starts at index 5.
                        lcErrorline = Convert.ToString(oException.StackTrace.Substring(oException.StackTrace.IndexOf(":line ", 0) + 6));
                    }
                }
                // The message names the method via reflection, so it follows the method's actual
                // name.
                loVelmera.gcErrormessage = "Error "+ oException.Message + Environment.NewLine+
                    "Thrown on "+ System.Reflection.MethodBase.GetCurrentMethod().Name+" Line "+lcErrorline;
                // The logged SQL is whatever lcSqlstatement held at the time: the main query, or
                // the schema query if the failure came after it was assigned.
                loVelmera.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, oException.StackTrace, loVelmera.gcErrormessage, "", " ", lcSqlstatement);
                // The connection is closed on the error path too, matching the other exits.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }
    }
}
