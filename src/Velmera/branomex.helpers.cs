/*
 * Holds helper members of the partial class branomex. One gets the machine's first resolved IP
 * address. One checks a pair of dates against a range and reports failures through the shared
 * gcErrormessage field. One turns a semicolon-separated list of comma-separated values into a
 * parenthesised SQL filter of OR-joined clauses. The date check and the filter builder keep no
 * state between calls except gcErrormessage, which only datecheck writes here. The filter text is
 * returned for a caller to append to a query; no database call happens in this file.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Net;
using System.Net.Mail;

namespace Velmera
{
    public partial class branomex
    {
        /// <summary>
        /// Set by datecheck to the reason for a 0 result. A successful check leaves it unchanged,
        /// so it only means something right after a 0 return.
        /// </summary>
        public string
            gcErrormessage;

        #region Start of GetLocalAddress
        /// <summary>
        /// Resolves the local host name through DNS and returns the first address the resolver
        /// lists, or null when the list is empty. That first address may be IPv4 or IPv6, depending
        /// on the host's configuration.
        /// </summary>
        public static IPAddress GetLocalAddress()
        {

            #region Declarations
            IPHostEntry host;
            #endregion

            // Dns.GetHostEntry throws a SocketException when the name cannot be resolved, so
            // callers must handle that as well as a null result.
            host = Dns.GetHostEntry(Dns.GetHostName());
            // An empty address list returns null here instead of failing when the first element is
            // read below.
            if (host == null || host.AddressList.Length == 0)
            {
                return (null);
            }
            return (host.AddressList[0]);
        }
        #endregion End of GetLocalAddress

        #region Start of datecheck method
        /// <summary>
        /// Checks that a start and an end date both lie inside the inclusive range
        /// tdComparestartdate to tdCompareenddate, and that the end is not before the start.
        /// Returns 1 on success, or 0 at the first failed check with the reason in gcErrormessage.
        /// Full DateTime values are compared, so time-of-day parts count.
        /// </summary>
        public Int32 datecheck(DateTime tdStartdate,DateTime tdEnddate, DateTime tdComparestartdate, DateTime tdCompareenddate)
        {

            #region Code
            // Bounds are inclusive, so a start equal to either compare date passes. Example: with
            // range 1 Mar to 31 Mar, a start of 28 Feb fails here with the start message and the
            // end date is never examined.
            if ((tdStartdate < tdComparestartdate) || (tdStartdate > tdCompareenddate))
            {
                gcErrormessage = "Start date fall outside sale period";
                return 0;
            }
            // Reached only when the start is in range. With range 1 Mar to 31 Mar, start 5 Mar and
            // end 2 Apr fails here.
            if ((tdEnddate < tdComparestartdate) || (tdEnddate > tdCompareenddate))
            {   
                gcErrormessage = "End date fall outside sale period";
                return 0;
            }
            // Both dates can lie inside the range and still be reversed, for example start 20 Mar
            // and end 10 Mar within 1 Mar to 31 Mar, and only this check catches that. Equal start
            // and end dates pass.
            if (tdEnddate < tdStartdate)
            {
                gcErrormessage = "End date fall outside before start date";
                return 0;
            }
            return 1;
            #endregion Code
        }
        #endregion End of datecheck method

        #region Start of Inputstringsplitter method
        /// <summary>
        /// Builds a SQL condition from tcInputstring, whose rows are separated by ';' and whose
        /// values within a row are separated by ','. tnAngleselection picks the column template,
        /// each non-blank row becomes one clause, and clauses are joined with OR. Two-value
        /// templates read the first two values of a row and throw IndexOutOfRangeException if the
        /// row has no comma. One-value templates use only the first value, and any extra values in
        /// a row are ignored.
        /// </summary>
        public String Inputstringsplitter(String tcInputstring, int tnAngleselection)
        {

            #region Declarations
            // Accumulated clause text. It stays empty when the input has no non-blank rows or the
            // selection has no case, giving "()" or a prefixed "()" as the result.
            String lcOutput = String.Empty;
            // Tracks whether a clause has been written yet, so that only later clauses get the
            // leading " OR ".
            bool lbFirst = true;
            #endregion

            #region Code
            // Single quotes are doubled before splitting, so a value a'b becomes a''b and stays
            // inside its quoted SQL literal. Rows are not trimmed, so spaces around a value end up
            // inside the literal.
            foreach (String laRow in tcInputstring.Replace("'", "''").Split(';'))
            {
                // Blank rows, such as the empty one after the trailing ';' in "A,1;", are skipped
                // and leave lbFirst unchanged.
                if (!String.IsNullOrWhiteSpace(laRow))
                {
                    // A selection with no matching case, such as 13, appends nothing for any row,
                    // so the result is only the wrapper around empty text.
                    switch (tnAngleselection)
                    {
                        // Example: input "A,1;B,2" gives (MONITOR_CODES='A' AND
                        // MONITOR_COUNTERS='1') followed by OR (MONITOR_CODES='B' AND
                        // MONITOR_COUNTERS='2'), each with a trailing space. The final step then
                        // wraps the whole text in outer parentheses.
                        case 1:
                            if (lbFirst)
                                lcOutput += String.Format("(MONITOR_CODES='{0}' AND MONITOR_COUNTERS='{1}') ", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR (MONITOR_CODES='{0}' AND MONITOR_COUNTERS='{1}') ", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        // Cases 2, 3 and 25 wrap each clause in double parentheses. Case 25
                        // produces the same text as case 3.
                        case 2:
                            if (lbFirst)
                                lcOutput += String.Format("((MONITOR_CODE_SRC='{0}' AND MONITOR_CODE_DST='{1}'))", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR ((MONITOR_CODE_SRC='{0}' AND MONITOR_CODE_DST='{1}'))", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 3:

                            if (lbFirst)
                                lcOutput += String.Format("((MONITOR_CODE1='{0}' AND MONITOR_CODE2='{1}'))", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR ((MONITOR_CODE1='{0}' AND MONITOR_CODE2='{1}'))", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 4:
                            if (lbFirst)
                                lcOutput += String.Format("(MONITOR_CODE='{0}')",laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR (MONITOR_CODE='{0}')", laRow.Split(',')[0]);
                            break;
                        // Emits the same clause as case 35, but the final step prefixes case 5
                        // with WHERE while case 35 gets plain parentheses.
                        case 5:
                            if (lbFirst)
                                lcOutput += String.Format("(ROUTER_CODE='{0}')",laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR (ROUTER_CODE='{0}')", laRow.Split(',')[0]);
                            break;
                        // Clause text matches case 36; only case 6 is prefixed with AND at the
                        // end.
                        case 6:
                            if (lbFirst)
                                lcOutput += String.Format("(SWITCH_CODE='{0}')",laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR (SWITCH_CODE='{0}')", laRow.Split(',')[0]);
                            break;
                        case 7:
                            if (lbFirst)
                                lcOutput += String.Format("(FILE_NAME='{0}')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR (FILE_NAME='{0}')", laRow.Split(',')[0]);
                            break;

                        case 8:
                            if (lbFirst)
                                lcOutput += String.Format("(THRESHOLD_TYPE='{0}' AND THRESHOLD_CODE='{1}')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR (THRESHOLD_TYPE='{0}' AND THRESHOLD_CODE='{1}')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 9:
                            if (lbFirst)
                                lcOutput += String.Format("(EXTERNAL_PARTNER_TYPE='{0}' AND EXTERNAL_PARTNER='{1}')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR (EXTERNAL_PARTNER_TYPE='{0}' AND EXTERNAL_PARTNER='{1}')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 10:
                            if (lbFirst)
                                lcOutput += String.Format("(SCENARIO_TYPE='{0}' AND SCENARIO_CODE='{1}')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR (SCENARIO_TYPE='{0}' AND SCENARIO_CODE='{1}')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 11:
                            if (lbFirst)
                                lcOutput += String.Format("(ELEMENT_CATEGORY_TYPE='{0}' AND ELEMENT_CATEGORY_CODE='{1}')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR (ELEMENT_CATEGORY_TYPE='{0}' AND ELEMENT_CATEGORY_CODE='{1}')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 12:
                            // Emits the same clause as case 9.
                            if (lbFirst)
                                lcOutput += String.Format("(EXTERNAL_PARTNER_TYPE='{0}' AND EXTERNAL_PARTNER='{1}')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR (EXTERNAL_PARTNER_TYPE='{0}' AND EXTERNAL_PARTNER='{1}')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;

                        // Cases 20 to 24, 26 to 30 and 40 to 42 put TEMPLATE_CLASS='I' or
                        // TEMPLATE_CLASS<>'I' inside each clause with OR. Each such clause
                        // therefore also matches every record of that template class, whatever the
                        // row values are.
                        case 20:
                            if (lbFirst)
                                lcOutput += String.Format("((SCENARIO_TYPE='{0}' AND SCENARIO_CODE='{1}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR ((SCENARIO_TYPE='{0}' AND SCENARIO_CODE='{1}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;

                        case 21:
                            if (lbFirst)
                                lcOutput += String.Format("((SCENARIO_TYPE='{0}' AND SCENARIO_CODE='{1}') OR TEMPLATE_CLASS<>'I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR ((SCENARIO_TYPE='{0}' AND SCENARIO_CODE='{1}') OR TEMPLATE_CLASS<>'I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 22:
                            if (lbFirst)
                                lcOutput += String.Format("((ELEMENT_CATEGORY_TYPE='{0}' AND ELEMENT_CATEGORY_CODE='{1}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR ((ELEMENT_CATEGORY_TYPE='{0}' AND ELEMENT_CATEGORY_CODE='{1}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 23:
                            if (lbFirst)
                                lcOutput += String.Format("((ELEMENT_CATEGORY_TYPE='{0}' AND ELEMENT_CATEGORY_CODE='{1}') OR TEMPLATE_CLASS<>'I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR ((ELEMENT_CATEGORY_TYPE='{0}' AND ELEMENT_CATEGORY_CODE='{1}') OR TEMPLATE_CLASS<>'I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 24:
                            if (lbFirst)
                                lcOutput += String.Format("((EXTERNAL_PARTNER_TYPE='{0}' AND EXTERNAL_PARTNER='{1}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR ((EXTERNAL_PARTNER_TYPE='{0}' AND EXTERNAL_PARTNER='{1}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 25:
                            if (lbFirst)
                                lcOutput += String.Format("((MONITOR_CODE1='{0}' AND MONITOR_CODE2='{1}'))", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR ((MONITOR_CODE1='{0}' AND MONITOR_CODE2='{1}'))", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;

                        // Cases 26, 28, 29 and 30 read only the first value of a row, so a row
                        // without a comma is accepted here.
                        case 26:
                            if (lbFirst)
                                lcOutput += String.Format("(ELEMENT_CATEGORY_CODE='{0}' OR TEMPLATE_CLASS='I')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR (ELEMENT_CATEGORY_CODE='{0}' OR TEMPLATE_CLASS='I')", laRow.Split(',')[0]);
                            break;
                        // Emits the same clause as case 24.
                        case 27:
                            if (lbFirst)
                                lcOutput += String.Format("((EXTERNAL_PARTNER_TYPE='{0}' AND EXTERNAL_PARTNER='{1}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            else
                                lcOutput += String.Format(" OR ((EXTERNAL_PARTNER_TYPE='{0}' AND EXTERNAL_PARTNER='{1}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0], laRow.Split(',')[1]);
                            break;
                        case 28:
                            if (lbFirst)
                                lcOutput += String.Format("((EXTERNAL_PARTNER_CODE='{0}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR ((EXTERNAL_PARTNER_CODE='{0}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0]);
                            break;
                        case 29:
                            if (lbFirst)
                                lcOutput += String.Format("((EXTERNAL_PARTNER_CODE='{0}') OR TEMPLATE_CLASS <> 'I')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR ((EXTERNAL_PARTNER_CODE='{0}') OR TEMPLATE_CLASS <> 'I')", laRow.Split(',')[0]);
                            break;
                        case 30:
                            if (lbFirst)
                                lcOutput += String.Format("((SCENARIO_CODE='{0}') OR TEMPLATE_CLASS <> 'I')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR ((SCENARIO_CODE='{0}') OR TEMPLATE_CLASS <> 'I')", laRow.Split(',')[0]);
                            break;
                        case 35:
                            if (lbFirst)
                                lcOutput += String.Format("(ROUTER_CODE='{0}')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR (ROUTER_CODE='{0}')", laRow.Split(',')[0]);
                            break;
                        case 36:
                            if (lbFirst)
                                lcOutput += String.Format("(SWITCH_CODE='{0}')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR (SWITCH_CODE='{0}')", laRow.Split(',')[0]);
                            break;

                        case 37:
                            if (lbFirst)
                                lcOutput += String.Format("(VENDOR_CODE='{0}')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR (VENDOR_CODE='{0}')", laRow.Split(',')[0]);
                            break;
                        case 38:
                            if (lbFirst)
                                lcOutput += String.Format("(ELEMENT_CATEGORY_CODE='{0}')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR (ELEMENT_CATEGORY_CODE='{0}')", laRow.Split(',')[0]);
                            break;
                        case 39:
                            if (lbFirst)
                                lcOutput += String.Format("(SCENARIO_TYPE_CODE='{0}')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR (SCENARIO_TYPE_CODE='{0}')", laRow.Split(',')[0]);
                            break;

                        case 40:
                            if (lbFirst)
                                lcOutput += String.Format("((SCENARIO_TYPE_CODE='{0}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR ((SCENARIO_TYPE_CODE='{0}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0]);
                            break;
                        case 41:
                            if (lbFirst)
                                lcOutput += String.Format("((SCENARIO_TYPE_CODE='{0}') OR TEMPLATE_CLASS<>'I')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR ((SCENARIO_TYPE_CODE='{0}') OR TEMPLATE_CLASS<>'I')", laRow.Split(',')[0]);
                            break;
                        case 42:
                            if (lbFirst)
                                lcOutput += String.Format("((KEY_NO='{0}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0]);
                            else
                                lcOutput += String.Format(" OR ((KEY_NO='{0}') OR TEMPLATE_CLASS='I')", laRow.Split(',')[0]);
                            break;
                    }
                    // Cleared after every non-blank row, whether or not a case matched, so every
                    // clause after the first gets a leading OR.
                    lbFirst = false;
                }
            }
            // Only selections 5, 6 and 7 get a keyword prefix: WHERE for 5, and AND for 6 and 7,
            // so those results attach directly to a query. All other selections return a bare
            // parenthesised condition that the caller must place itself. With empty input,
            // selection 5 returns "WHERE ()".
            if (tnAngleselection == 7)
                return String.Format("AND ({0})", lcOutput);
            else if (tnAngleselection == 5)
                return String.Format("WHERE ({0})", lcOutput);
            else if (tnAngleselection == 6)
                return String.Format("AND ({0})", lcOutput);
            else
                return String.Format("({0})", lcOutput);
            #endregion Code
        }
        #endregion End of Inputstringsplitter method
    }
}
