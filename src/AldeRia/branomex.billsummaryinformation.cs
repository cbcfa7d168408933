/*
 * Builds one Oracle SELECT statement as text, chosen by the absolute value of an angle-selection
 * number, and runs it over the connection held by the shared loVelmera object, returning the rows
 * as a DataTable. Filter fragments for branch, exchange code, book type and exchangelan range are
 * built first. The switch then splices them into whichever query it picks, and some cases rewrite
 * the table prefix in those fragments. Firm number, user id, branch data and the connection all
 * come from loVelmera, and the outcome is reported back through its gcErrormessage field. An
 * exception closes the connection, writes an error-log entry and yields null.
 */
namespace AldeRia
{
    using Velmera;
    using Oracle.ManagedDataAccess.Client;
    using System;
    using System.Data;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public partial class branomex
    {
        /// <summary>
        /// Returns the filled DataTable, or null in three cases: the process is 32-bit on a 64-bit
        /// OS, the connection is not open, or an exception is thrown. In each null case
        /// gcErrormessage holds the reason. The caller must open gcConn beforehand; it stays open
        /// after a successful fetch but is closed by the 32-bit check and by the catch. For
        /// tnEntireexchange and tnEntirebooktype, 0 adds a filter on the matching code and other
        /// values leave that filter out.
        /// </summary>
        public DataTable getBillsummaryInformation(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartvallan, int tnEndvallan, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcDbfalias, string tcMainstring, Velmera.branomex loVelmera, DateTime tdStartdate, DateTime tdEnddate)
        {
            // Declared outside the try so the catch can pass whatever SQL text was built so far to
            // the error log; it is still empty if the failure happens before the switch assigns
            // it.
            string lcSqlcommand = String.Empty;
            try
            {
                // This only fails when a 64-bit OS runs the code in a 32-bit process; on a 32-bit
                // OS Is64BitOperatingSystem is false and execution goes on.
                if ((Environment.Is64BitOperatingSystem && (!Environment.Is64BitProcess)))
                {
                    loVelmera.gcErrormessage = "This function must be run using a 64bit process.";
                    // The connection is closed here because no query will run; the not-open check
                    // below has nothing to close and simply returns.
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // A closed or broken connection returns null at once without creating the adapter,
                // so nothing is fetched and gcErrormessage carries this text.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Error in database connection";
                    return null;
                }
                string lcEntireexchange = string.Empty;
                string lcEntirecashbooktype = string.Empty;
                string lcValueofLan = string.Empty;
                DataTable gAnswer = new DataTable();
                // Stays empty, adding no branch restriction, unless the branch id begins with "4"
                // and is not exactly "400".
                string gcSubbranch = "";
                // An empty gcBranchid makes Substring(0, 1) throw; the catch below turns that into
                // a logged error and a null result.
                if (loVelmera.gcBranchid.Substring(0, 1) == "4")
                {
                    if (loVelmera.gcBranchid != "400")
                    {
                        // These selections put the single-branch filter on cashdaybook.branchcode;
                        // all other selections use cashdaybook.boid in the else branch below.
                        // Selections 9 and 12 are compared without Math.Abs, so -9 or -12 takes
                        // the boid path here even though the switch later runs the same query as 9
                        // or 12.
                        if ((Math.Abs(tnAngleselection) == 1) || (Math.Abs(tnAngleselection) == 4) || (tnAngleselection == 9) || (Math.Abs(tnAngleselection) == 6) || (Math.Abs(tnAngleselection) == 7) || (tnAngleselection == 12))
                        {
                            // When gnSubho is 1, the filter lists the codes in gaSubbranchho up to
                            // the first blank entry as an IN list; otherwise it matches
                            // gcBranchcode alone.
                            if (loVelmera.gnSubho == 1)
                            {
                                int loTmp = 0;
                                gcSubbranch = " and (cashdaybook.branchcode in (";
                                // Example with gaSubbranchho = {"A", "B", ""}. Pass 0 adds
                                // "'A',\r\n", then sees "B" ahead and adds a space. Pass 1 adds
                                // "'B',\r\n", then sees the blank entry, adds "'')) " and breaks.
                                // The result is " and (cashdaybook.branchcode in ('A',\r\n
                                // 'B',\r\n'')) ". With {"A", "B"} the last pass closes the list
                                // the same way. The trailing '' entry absorbs the comma left after
                                // the last real code.
                                for (loTmp = 0; (loTmp <= (loVelmera.gaSubbranchho.Length - 1)); loTmp++)
                                {
                                    gcSubbranch = (gcSubbranch + ("'" + (loVelmera.gaSubbranchho[loTmp] + ("'," + "\r\n"))));
                                    // Looking one element ahead decides whether to keep the list
                                    // open or close it. A next entry that is blank after Trim ends
                                    // the list early, so any entries after it are ignored.
                                    if (((loTmp + 1) <= (loVelmera.gaSubbranchho.Length - 1)))
                                    {
                                        if ((loVelmera.gaSubbranchho[(loTmp + 1)].Trim() != String.Empty))
                                        {
                                            gcSubbranch = (gcSubbranch + " ");
                                        }
                                        else
                                        {
                                            gcSubbranch = (gcSubbranch + "'')) ");
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Reached only on the final array element, closing the
                                        // list with the same empty-string entry and both
                                        // parentheses.
                                        gcSubbranch = (gcSubbranch + "'')) ");
                                    }
                                }
                            }
                            else
                            {
                                // Single-branch equality on branchcode, ending in a line break so
                                // the fragments appended after it start on a new line.
                                gcSubbranch = (" and (cashdaybook.branchcode=\'" + (loVelmera.gcBranchcode + ("\')" + "\r\n")));
                            }
                        }
                        else
                        {
                            // Same IN-list construction as above; only the column used when
                            // gnSubho is not 1 differs.
                            if (loVelmera.gnSubho == 1)
                            {
                                int loTmp = 0;
                                gcSubbranch = " and (cashdaybook.branchcode in (";
                                for (loTmp = 0; (loTmp <= (loVelmera.gaSubbranchho.Length - 1)); loTmp++)
                                {
                                    gcSubbranch = (gcSubbranch + ("'" + (loVelmera.gaSubbranchho[loTmp] + ("'," + "\r\n"))));
                                    if (((loTmp + 1) <= (loVelmera.gaSubbranchho.Length - 1)))
                                    {
                                        if ((loVelmera.gaSubbranchho[(loTmp + 1)].Trim() != String.Empty))
                                        {
                                            gcSubbranch = (gcSubbranch + " ");
                                        }
                                        else
                                        {
                                            gcSubbranch = (gcSubbranch + "'')) ");
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        gcSubbranch = (gcSubbranch + "'')) ");
                                    }
                                }
                            }
                            else
                            {
                                // Single-branch filter on boid for the selections outside the list
                                // above. It still compares against gcBranchcode.
                                gcSubbranch = (" and (cashdaybook.boid=\'" + (loVelmera.gcBranchcode + ("\')" + "\r\n")));
                            }
                        }
                    }
                }
                // Null codes become empty strings, and each single quote is doubled so that a code
                // such as O'B stays inside its quoted SQL literal as 'O''B'. This must happen
                // before the fragments below and every switch case read the codes.
                tcExchangecode = (tcExchangecode ?? "").Replace("'", "''");
                tcBooktypecode = (tcBooktypecode ?? "").Replace("'", "''");
                // With tnEntireexchange 0 the exchange-code filter is built; any other value gives
                // an empty fragment, so no exchange restriction. This fragment and the next two
                // are spliced only into cases 4, 5, 6, 7 and 12; the other cases compare
                // exchangecode and instype directly.
                lcEntireexchange = ((tnEntireexchange == 0) ? (" " + ("and (cashdaybook.exchangecode=\'" + (tcExchangecode + ("\')" + "\r\n")))) : "");
                // The conditional operator binds last, so the test is ((entireexchange == 0) &
                // (entirebooktype == 0)) | (|angle| == 7), using non-short-circuit operators.
                // Example: tnEntireexchange 1, tnEntirebooktype 0, tnAngleselection -7 gives false
                // | true, so the booktype filter is still added.
                lcEntirecashbooktype = (((tnEntireexchange == 0) & (tnEntirebooktype == 0)) | (Math.Abs(tnAngleselection) == 7) ? " and (cashbooktype.booktypecode=\'" + (tcBooktypecode + ("\')" + "\r\n")) : "");
                // For selection 6, setting either flag to 1 replaces the fragment with a fixed
                // pair of booktype codes, C and PC. With both flags 0 the single-code filter from
                // above stands; other flag values such as 2 leave the fragment empty.
                if (Math.Abs(tnAngleselection) == 6)
                {
                    if (((tnEntireexchange == 1) || (tnEntirebooktype == 1)))
                    {
                        lcEntirecashbooktype = " and cashbooktype.booktypecode in(\'C\', \'PC\')" + "\r\n";
                    }
                }
                lcValueofLan = "";
                // The exchangelan range applies when one exchange is chosen and both bounds are
                // nonzero, and always for selection 7. Bounds 5 and 5 give "exchangelan=5"; 1 and
                // 10 give "between 1 and 10". For selection 7 with both bounds 0, the equal branch
                // yields "exchangelan=0".
                if (((tnEntireexchange == 0) && (tnStartvallan != 0) && (tnEndvallan != 0)) || (Math.Abs(tnAngleselection) == 7))
                {
                    if ((tnStartvallan == tnEndvallan))
                    {
                        lcValueofLan = (" and (cashdaybook.exchangelan=" + (tnStartvallan + (") " + "\r\n")));
                    }
                    else
                    {
                        lcValueofLan = (" and (cashdaybook.exchangelan between " + (tnStartvallan + (" and " + (tnEndvallan + (") " + "\r\n")))));
                    }
                }
                // Negative selections run the same query as their positive value. A value with no
                // matching case, such as 0 or anything above 12, leaves lcSqlcommand as
                // String.Empty, and that empty text is passed to the adapter unchanged.
                switch (Math.Abs(tnAngleselection))
                {
                    // Cases 1 and 9 total exchangelan, transaction count and currency value per
                    // firm, area and pincode. The inner join to area drops daybook rows whose
                    // firm/area pair has no area row. The left join to cashbooktype keeps rows
                    // without a book type and makes cashbooktype columns available to the appended
                    // filters.
                    case 1:
                    case 9:
                        lcSqlcommand = "select cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "From \r\n");
                        lcSqlcommand = (lcSqlcommand + " cashdaybook \r\n");
                        lcSqlcommand = (lcSqlcommand + "inner join   area on cashdaybook.firmnumber=area.firmnumber and cashdaybook.area = area.area " + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "left outer join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "Where (cashdaybook.firmnumber= '" + loVelmera.gcFirmnumber + "') And (cashdaybook.exchangecode='" + tcExchangecode + "') " + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "And (cashdaybook.instype = '" + tcBooktypecode + "') " + "\r\n");
                        // Only the lower exchangelan bound is used here; tnEndvallan has no effect
                        // in this case. tcMainstring goes in verbatim between the WHERE conditions
                        // and gcSubbranch, ahead of GROUP BY, so it must be empty or a condition
                        // that can be followed directly by gcSubbranch or GROUP BY. Cases 2, 3, 8,
                        // 10 and 11 use the same placement.
                        lcSqlcommand = (lcSqlcommand + "And (cashdaybook.exchangelan >= " + tnStartvallan + ") " + "\r\n" + tcMainstring + gcSubbranch);
                        lcSqlcommand = (lcSqlcommand + "Group By cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n");
                        break;
                    // Case 2 adds exchangecode as a grouping column, so each exchange gets its own
                    // total row per firm, area and pincode. Its filters match case 1, again with
                    // only the start bound of exchangelan applied.
                    case 2:
                        lcSqlcommand = "select cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.exchangecode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "From \r\n");
                        lcSqlcommand = (lcSqlcommand + " cashdaybook \r\n");
                        lcSqlcommand = (lcSqlcommand + "inner join   area on cashdaybook.firmnumber=area.firmnumber and cashdaybook.area = area.area " + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "left outer join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "Where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + "And (cashdaybook.exchangecode=\'" + tcExchangecode + "\') And (cashdaybook.instype=\'" + tcBooktypecode + "\') " + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "And (cashdaybook.exchangelan >=" + tnStartvallan + ") " + "\r\n" + tcMainstring + gcSubbranch);
                        // GROUP BY must list every non-aggregated selected column, which is why
                        // the firm, area and pincode columns follow on the next statement.
                        lcSqlcommand = (lcSqlcommand + "Group By cashdaybook.exchangecode" + "\r\n");
                        lcSqlcommand = lcSqlcommand + ", cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        break;
                    // Case 3 is case 1 grouped additionally by branchcode, so totals are split per
                    // branch. That matters when gcSubbranch holds an IN list of several branches.
                    case 3:
                        lcSqlcommand = "select cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.branchcode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "From \r\n");
                        lcSqlcommand = (lcSqlcommand + " cashdaybook \r\n");
                        lcSqlcommand = (lcSqlcommand + "inner join   area on cashdaybook.firmnumber=area.firmnumber and cashdaybook.area = area.area " + "\r\n" + "left join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "Where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + "And (cashdaybook.exchangecode=\'" + tcExchangecode + "\') And (cashdaybook.instype=\'" + tcBooktypecode + "\') " + "\r\n" + "And (cashdaybook.exchangelan >=" + tnStartvallan + ") " + "\r\n" + tcMainstring + gcSubbranch + "Group By cashdaybook.branchcode" + "\r\n" + ", cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n");
                        break;
                    // Case 4 lists book-type definitions straight from cashbooktype instead of
                    // summing daybook rows. DISTINCT collapses any repeats produced by the joins.
                    // Nvl reports a null keyfield as 0, and that aliased value is what the final
                    // ORDER BY keyfield sorts on.
                    case 4:
                        lcSqlcommand = "select Distinct cashbooktype.firmnumber, cashbooktype.firmname, Nvl(cashbooktype.keyfield,0) as keyfield" + "\r\n";
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.booktypecode, cashbooktype.instype, cashbooktype.duplicateinstype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.description" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.ratetype, cashbooktype.rate, cashbooktype.rateplus" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.bankcode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.credittype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.contrakeyfield" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.controlcashbooktypecode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.masterinstype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.alreadypaid" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.balancingvoucher" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.bookgroupcode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.ratetypelan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.percentagebystate" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.negativebooktype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.statefrom, cashbooktype.stateto" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.termdays" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.restrictedtoaccess" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.nosameexchaninb" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.addindollaramount" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.dtype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.coasubtype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.nameasperfinyear" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.sistente_cn_booktype, cashbooktype.sificg_dr_booktype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.sifsns_dr_booktype, cashbooktype.sicgwr_cr_booktype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.specialservice" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.costcenter" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.coadescription" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.coadesc" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.pstypecode, cashbooktype.pstype, cashbooktype.pstypogl" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.textdescription" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.tabletype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.rateround, cashbooktype.ratepaise, cashbooktype.ratepaiseplus" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.defalthag" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.vcardamount" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.xcode, cashbooktype.namehelp" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.gstapplicable, cashbooktype.casdbt_srv_gr" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.gstcommödg_group, cashbooktype.gstcommödg_code" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashbooktype.shadowgl_code" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "From \r\n");
                        lcSqlcommand = (lcSqlcommand + " cashbooktype \r\n");
                        lcSqlcommand = (lcSqlcommand + "left outer join genusers on cashbooktype.lastuser = genusers.userid " + "\r\n");
                        // With glEnablesecurity set, the inner join to securityrights keeps only
                        // book types for which the current user, in this firm, holds accessright
                        // 1.
                        if (loVelmera.glEnablesecurity)
                        {
                            lcSqlcommand = (lcSqlcommand + "inner join securityrights on securityrights.booktypecode = cashbooktype.booktypecode" + "\r\n");
                            lcSqlcommand = (lcSqlcommand + " and (securityrights.firmnumber=\'" + loVelmera.gcFirmnumber + "\')" + "\r\n");
                            lcSqlcommand = (lcSqlcommand + " and (securityrights.userid=\'" + loVelmera.gcUserid + "\')" + "\r\n");
                            lcSqlcommand = (lcSqlcommand + " and (securityrights.accessright=1)" + "\r\n");
                        }
                        lcSqlcommand = (lcSqlcommand + "Where (cashbooktype.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + gcSubbranch);
                        // gcSubbranch and the exchange, booktype and range fragments are all in
                        // the text before Replace runs, so every "cashdaybook." prefix in them,
                        // including the branch filter, becomes "cashbooktype.". For example, " and
                        // (cashdaybook.exchangelan=5) " becomes " and (cashbooktype.exchangelan=5)
                        // ". tcMainstring is appended after the Replace and keeps its own
                        // prefixes.
                        lcSqlcommand = ((lcSqlcommand + lcEntireexchange + lcEntirecashbooktype + lcValueofLan).Replace("cashdaybook.", "cashbooktype.") + tcMainstring + "\r\n");
                        // Both date bounds are inclusive. trunc drops the time part, so a row
                        // whose lastdate falls at any time on the end date still qualifies. Each
                        // date is written day, month, year, in the same order as the to_date mask.
                        lcSqlcommand = (lcSqlcommand + " and (trunc(lastdate) >= to_date(\'" + tdStartdate.ToString("dd/MM/yyyy") + "\', \'dd/mm/yyyy\'))" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + " and (trunc(lastdate) <= to_date(\'" + tdEnddate.ToString("dd/MM/yyyy") + "\', \'dd/mm/yyyy\'))" + "\r\n");
                        if (loVelmera.glEnablesecurity)
                        {
                            lcSqlcommand = (lcSqlcommand + " and (securityrights.userid is not null)" + "\r\n");
                        }
                        lcSqlcommand = (lcSqlcommand + "Order By keyfield" + "\r\n");
                        break;
                    // Case 5 totals amounts from cashbooktype itself per firm. It uses the same
                    // prefix rewrite as case 4 but has no date range, security join or DISTINCT.
                    case 5:
                        lcSqlcommand = "select cashbooktype.firmnumber, cashbooktype.firmname" + "\r\n";
                        lcSqlcommand = (lcSqlcommand + ", sum(cashbooktype.leanamount) as leanamount" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashbooktype.numberoftransaction) as numberoftransaction" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashbooktype.currencyvalue) as currencyvalue" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "From \r\n");
                        lcSqlcommand = (lcSqlcommand + " cashbooktype \r\n");
                        lcSqlcommand = (lcSqlcommand + "Where (cashbooktype.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + gcSubbranch);
                        lcSqlcommand = ((lcSqlcommand + lcEntireexchange + lcEntirecashbooktype + lcValueofLan).Replace("cashdaybook.", "cashbooktype.") + tcMainstring + "\r\n");
                        // This GROUP BY text has no trailing line break, but the next piece starts
                        // with a space, so the ORDER BY keyword stays separated.
                        lcSqlcommand = (lcSqlcommand + "Group By cashbooktype.firmnumber, cashbooktype.firmname");
                        lcSqlcommand = (lcSqlcommand + " order by cashbooktype.firmnumber" + "\r\n");
                        break;
                    // Cases 6 and 7 total daybook rows per account, cost center, exchange, GL
                    // code, security type, bank, credit code and a few flag columns. All three
                    // joins are left outer, so rows with no matching account, cost center or book
                    // type still appear, with nulls in those columns.
                    case 6:
                    case 7:
                        lcSqlcommand = "select accountmast.firmnumber as accountfrimnumber, accountmast.firmname as accountfirmname, accountmast.accountcode, accountmast.accountname" + "\r\n";
                        lcSqlcommand = (lcSqlcommand + ", costcenter.costcentercode as costcentercode, costcenter.costcentername as costcentername" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.exchangecode, cashdaybook.glcode, cashdaybook.securitytypecode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.bankcode, cashdaybook.creditcode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.bana_cashbooktype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.bookkeeping" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.skipzerovalue" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "From \r\n");
                        lcSqlcommand = (lcSqlcommand + " cashdaybook \r\n");
                        lcSqlcommand = (lcSqlcommand + " left outer join costcenter on costcenter.firmnumber=cashdaybook.firmnumber and costcenter.costcentercode=cashdaybook.costcentercode " + "\r\n");
                        lcSqlcommand = (lcSqlcommand + " left outer join accountmast on cashdaybook.firmnumber=accountmast.firmnumber and cashdaybook.glcode=accountmast.accountcode " + "\r\n");
                        lcSqlcommand = (lcSqlcommand + " left outer join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "Where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + gcSubbranch);
                        // Unlike cases 4, 5 and 12, the shared fragments are appended without
                        // rewriting. They therefore filter cashdaybook and cashbooktype columns
                        // directly, which is why cashbooktype is joined here.
                        lcSqlcommand = (lcSqlcommand + lcEntireexchange + lcEntirecashbooktype + lcValueofLan + tcMainstring + "\r\n");
                        // The GROUP BY repeats every non-aggregated selected column and also adds
                        // cashdaybook.firmnumber. That column is not selected, but the ORDER BY
                        // below starts with it, so it has to be grouped.
                        lcSqlcommand = (lcSqlcommand + "Group By accountmast.firmnumber, accountmast.firmname, accountmast.accountcode, accountmast.accountname" + "\r\n" + ", costcenter.costcentercode, costcenter.costcentername" + "\r\n" + ", cashdaybook.exchangecode, cashdaybook.glcode, cashdaybook.securitytypecode" + "\r\n" + ", cashdaybook.bankcode, cashdaybook.creditcode" + "\r\n" + ", cashdaybook.bana_cashbooktype" + "\r\n" + ", cashdaybook.bookkeeping" + "\r\n" + ", cashdaybook.skipzerovalue" + "\r\n" + ", cashdaybook.firmnumber");
                        lcSqlcommand = (lcSqlcommand + " Order By cashdaybook.firmnumber, cashdaybook.exchangecode, cashdaybook.glcode, cashdaybook.securitytypecode, cashdaybook.bankcode, cashdaybook.creditcode" + "\r\n");
                        break;
                    // Case 8 is also grouped by boid, which is not selected. Rows are therefore
                    // split per boid and ordered boid first, so the same firm, area, pincode and
                    // exchange can appear on several rows.
                    case 8:
                        lcSqlcommand = "select cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.exchangecode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "From \r\n");
                        lcSqlcommand = (lcSqlcommand + " cashdaybook \r\n");
                        lcSqlcommand = (lcSqlcommand + "inner join   area on cashdaybook.firmnumber=area.firmnumber and cashdaybook.area = area.area " + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "left outer join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n" + "Where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') And (cashdaybook.exchangecode=\'" + tcExchangecode + "\') " + "\r\n" + "And (cashdaybook.instype=\'" + tcBooktypecode + "\') " + "\r\n" + "And (cashdaybook.exchangelan >=" + tnStartvallan + ") " + "\r\n" + tcMainstring + gcSubbranch);
                        lcSqlcommand = (lcSqlcommand + "Group By cashdaybook.boid, cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.exchangecode, cashdaybook.area, cashdaybook.pincode" + "\r\n" + "Order By cashdaybook.boid, cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.exchangecode, cashdaybook.area, cashdaybook.pincode" + "\r\n");
                        break;
                    // Case 10 mirrors case 3 but excludes the security types VM and VF and orders
                    // the result by branchcode.
                    case 10:
                        lcSqlcommand = "select cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.branchcode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "From \r\n");
                        lcSqlcommand = (lcSqlcommand + " cashdaybook \r\n");
                        lcSqlcommand = (lcSqlcommand + "inner join   area on cashdaybook.firmnumber=area.firmnumber and cashdaybook.area = area.area " + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "left join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "Where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "And (cashdaybook.exchangecode=\'" + tcExchangecode + "\') And (cashdaybook.instype=\'" + tcBooktypecode + "\') " + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "And (cashdaybook.exchangelan >= " + tnStartvallan + ")" + " And (cashdaybook.securitytypecode not in (\'VM\', \'VF\')) " + "\r\n" + tcMainstring + gcSubbranch);
                        lcSqlcommand = (lcSqlcommand + "Group By cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n" + ", cashdaybook.branchcode" + "\r\n" + "Order By branchcode" + "\r\n");
                        break;
                    // Case 11 totals tax-related daybook amounts per firm, boid, area, pincode,
                    // region, customer GST record, exchange, PAN, slab and state. servicetaxforpan
                    // uses MAX instead of SUM, giving one value per group. The left join on firm,
                    // state code and partyid keeps daybook rows with no GST record, leaving their
                    // GST columns null. There is no area or cashbooktype join here.
                    case 11:
                        lcSqlcommand = "select cashdaybook.firmnumber, cashdaybook.firmname" + "\r\n";
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.boid" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.area" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.pincode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.region" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", custgstdetails.gstcustkeyfield, custgstdetails.gstnumber" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.exchangecode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.panno" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.applyslab" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.state, cashdaybook.stcode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", max(cashdaybook.servicetaxforpan) as servicetaxforpan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.servicetaxlan) as servicetaxlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.servicetaxlanpan) as servicetaxlanpan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.sbservicetaxlan) as sbservicetaxlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.ecessservicetaxlan) as ecessservicetaxlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.ecessexservicetaxlan) as ecessexservicetaxlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.sbscessservicetaxlan) as sbscessservicetaxlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", sum(cashdaybook.extrascserviceoffrs) as extrascserviceoffrs" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.igstlan) as igstlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.cgstlan) as cgstlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.sgstlan) as sgstlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.blank2gstlan) as blank2gstlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.gstcgstlan) as gstcgstlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.gstsgstlan) as gstsgstlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.gstigstlan) as gstigstlan" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.reverse_cgst) as reverse_cgst" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.reverse_sgst) as reverse_sgst" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.reverse_igst) as reverse_igst" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.calshortspname) as calshortspname" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", Sum(cashdaybook.calmag_cash_dr_amt) as calmag_cash_dr_amt" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "from cashdaybook \r\n");
                        lcSqlcommand = (lcSqlcommand + "left outer join custgstdetails on cashdaybook.firmnumber = custgstdetails.firmnumber and cashdaybook.stcode = custgstdetails.state and cashdaybook.partyid = custgstdetails.partyid " + "\r\n");
                        // The GROUP BY continues over the next two statements. Any non-aggregated
                        // column added to the select list above must also be added there.
                        lcSqlcommand = (lcSqlcommand + "where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') And (cashdaybook.exchangecode=\'" + tcExchangecode + "\') " + "\r\n" + "and (cashdaybook.instype=\'" + tcBooktypecode + "\') " + "\r\n" + "And (cashdaybook.exchangelan >=" + tnStartvallan + ") " + "\r\n" + tcMainstring + gcSubbranch + "group by cashdaybook.firmnumber, cashdaybook.firmname" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.boid" + "\r\n" + ", cashdaybook.area" + "\r\n" + ", cashdaybook.pincode" + "\r\n" + ", cashdaybook.region" + "\r\n" + ", custgstdetails.gstcustkeyfield, custgstdetails.gstnumber" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", cashdaybook.exchangecode" + "\r\n" + ", cashdaybook.panno" + "\r\n" + ", cashdaybook.applyslab" + "\r\n" + ", cashdaybook.state, cashdaybook.stcode" + "\r\n");
                        break;
                    // Case 12 lists service-tax setup rows from accountservicetax ordered by
                    // keyfield. It uses the same lastdate range as case 4, without the security
                    // join or DISTINCT.
                    case 12:
                        lcSqlcommand = "Select accountservicetax.firmnumber, accountservicetax.keyfield, accountservicetax.servicetaxcode, accountservicetax.servdes" + "\r\n";
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.stype, accountservicetax.qtype, accountservicetax.servicetax" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.sercharge, accountservicetax.sercharge1" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.secseparatelan, accountservicetax.restrictsaccesstolevel" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.omailindividual" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.abatement, accountservicetax.abatementvalue" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.textdescription" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.accountservicetax_servqqgencode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.accountservicetax_panrequired" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.accountservicetax_billcomponent" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.accountservicetax_servicepertiapplicable" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.cess_accountcode, accountservicetax.cess_costcentercode, accountservicetax.cess_department" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.cess_billformat" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + ", accountservicetax.servicetaxtypecode" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "From \r\n");
                        lcSqlcommand = (lcSqlcommand + " accountservicetax \r\n");
                        lcSqlcommand = (lcSqlcommand + "left outer join genusers on accountservicetax.lastuser = genusers.userid" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "Where (accountservicetax.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + gcSubbranch);
                        // Both prefixes are rewritten, so the branch, exchange, booktype and range
                        // fragments all point at accountservicetax columns. For example, " and
                        // (cashbooktype.booktypecode='X')" becomes " and
                        // (accountservicetax.booktypecode='X')". tcMainstring is again appended
                        // after the rewrite and keeps its prefixes.
                        lcSqlcommand = ((lcSqlcommand + lcEntireexchange + lcEntirecashbooktype + lcValueofLan).Replace("cashdaybook.", "accountservicetax.").Replace("cashbooktype.", "accountservicetax.") + tcMainstring + "\r\n");
                        lcSqlcommand = (lcSqlcommand + " and (trunc(lastdate) >= to_date(\'" + tdStartdate.ToString("dd/MM/yyyy") + "\', \'dd/mm/yyyy\'))" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + " and (trunc(lastdate) <= to_date(\'" + tdEnddate.ToString("dd/MM/yyyy") + "\', \'dd/mm/yyyy\'))" + "\r\n");
                        lcSqlcommand = (lcSqlcommand + "Order By keyfield" + "\r\n");
                        break;
                }
                // The adapter is stored on loVelmera, replacing any earlier one, so the shared
                // object keeps the adapter of the most recent query. The connection was already
                // open, so ADO.NET's Fill leaves it open afterwards.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcommand, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(gAnswer);
                // On success gcErrormessage holds a row count such as "Rows Fetched=0" rather than
                // being cleared. Callers should judge success by a non-null return, not by an
                // empty message.
                loVelmera.gcErrormessage = ("Rows Fetched=" + gAnswer.Rows.Count.ToString());
                return gAnswer;
            }
            catch (Exception ex)
            {
                // Stays 0 unless a line number can be read from the stack trace text.
                int lnLinenumber = 0;
                if (Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @"line (\d+)").Groups[1].Value, out lnLinenumber);
                    }
                }
                // The message has three parts: the exception text, the name of this method, and
                // the parsed line number after a line break.
                loVelmera.gcErrormessage = "Err.Description:" + ex.Message + Environment.NewLine + "Sub/Function:" + MethodBase.GetCurrentMethod().Name + ";\r\nLine Number:" + lnLinenumber;
                // The connection is closed on every exception, so the caller must reopen gcConn
                // before the next call.
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                {
                    loVelmera.gcConn.Close();
                }
                // The log entry receives the stack trace, the composed message, the firm number,
                // the user id with the login IP appended directly to it, and the SQL text built
                // before the failure, which may be empty or partial.
                loVelmera.WriteToErrorLog("TalroTo.DLL", ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlcommand);
                return null;
            }
        }
    }
}
