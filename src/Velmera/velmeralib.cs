/*
 * Builds SQL WHERE fragments that limit queries to the branches, sub-branch heads and customer
 * groupings a logged-in operator may see. It also converts quantities between trading units and
 * measurement units in both directions. All three methods read shared fields of branomex set
 * elsewhere: the filter reads the login's branch id, sub-branch arrays and filter flags, while
 * both converters write gcErrormessage, clearing it on success and filling it on failure. The two
 * converters mirror each other over the same unit table, so changing a factor in one needs the
 * matching change in the other.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace Velmera
{
    public partial class branomex
    {
        /// <summary>
        /// Returns text meant to be appended to a WHERE clause. It is empty when gcBranchid does
        /// not start with "1" or equals "1C", and a single equality on gcBranchcode when gnSubho is
        /// not 1. Otherwise it is an OR list of sub-branch heads, followed by an optional
        /// customer-grouping OR list. With llAndcondition true the head part starts with " and ",
        /// but the grouping part always starts with " and (". gcBranchid needs at least one
        /// character, because Substring(0, 1) throws on an empty string.
        /// </summary>
        public string Loginoperatorfilter(string tcTablename, string tcFieldname, int tnSoftwaretype, bool llAndcondition)
        {
            string lcWhere;
            string lcWhere1 = string.Empty;

            lcWhere = String.Empty;
            if (gcBranchid.Substring(0, 1) == "1")
            {
                if (gcBranchid != "1C")
                {
                    if (gnSubho == 1)
                    {
                        int I = 1;
                        if (llAndcondition)
                        {
                            // This parenthesis is closed inside the loop below, or by the "))" of
                            // the subquery branch.
                            lcWhere = " and (";
                        }
                        else
                        {
                            lcWhere = "(";
                        }

                        //-- Up to 75 sub-branch HOs, or an individual login, are listed one by one; otherwise the user's own areas are used
                        if ((gaSubbranchho.Length <= 75) || gnIndividuallogin == 1)
                        {
                            // Example: entries {"A", "B", ""} with table t, field br and
                            // llAndcondition true give " and ( t.br='A' or  t.br='B')".
                            I = 0;
                            while (I <= gaSubbranchho.Length - 1)
                            {
                                // Each value is trimmed and its single quotes are doubled, so A'B
                                // becomes 'A''B' in the SQL literal; table and field names go in
                                // exactly as passed.
                                lcWhere = lcWhere + " " + tcTablename + "." + tcFieldname + "='" + gaSubbranchho[I].Trim().Replace("'", "''") + "'";

                                if (I + 1 <= gaSubbranchho.Length - 1)
                                {
                                    // A blank next entry ends the list: the group is closed and
                                    // every later entry, even a non-blank one, is skipped. The
                                    // current entry is not checked itself, so a blank first entry
                                    // still produces a comparison with ''.
                                    if (gaSubbranchho[I + 1].Trim() != string.Empty)
                                    {
                                        lcWhere = lcWhere + " or ";
                                    }
                                    else
                                    {
                                        lcWhere = lcWhere + ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    // The last element closes the group here, and the while
                                    // condition then ends the loop.
                                    lcWhere = lcWhere + ")";
                                }

                                I++;
                            }
                        }
                        else
                        {
                            // With more than 75 heads and no individual login, the list is
                            // replaced by a subquery over Lcarea keyed on the login's user id.
                            lcWhere = lcWhere + " " + tcTablename + "." + tcFieldname + " in (";
                            // The select list is "0" followed by gcFirmnumber. Only the column
                            // side is upper-cased and trimmed, so a match needs gcUserid already
                            // upper-case with no surrounding spaces; a null gcUserid compares as
                            // ''.
                            lcWhere = lcWhere + "select 0" + gcFirmnumber + " from Lcarea where UPPER(TRIM(userid)) = '" + (gcUserid ?? string.Empty).Replace("'", "''") + "'";
                            // The first ")" closes IN (...), and the second closes the group
                            // opened by lcWhere above.
                            lcWhere = lcWhere + ")) ";
                        }

                        //-- Filter for Family
                        if (((gnFamilyfilter == 1) || (gnSubFamilyfilter == 1) || (gnDealerfilter == 1) || (gnTeamleaderfilter == 1) || (gnIntroducerfilter == 1) || (gnRelationshipfilter == 1) || (gnCurDealerfilter == 1) || (gnCrossdealerfilter == 1)) && tnSoftwaretype != 0)
                        {
                            I = 0;

                            // This block runs only when some grouping flag is 1 and tnSoftwaretype
                            // is non-zero. Each entry of gaSubbranchcode becomes one condition
                            // joined by OR, and the list is ANDed after lcWhere regardless of
                            // llAndcondition.
                            lcWhere1 = lcWhere1 + " and (";

                            I = 0;
                            while (I <= gaSubbranchcode.Length - 1)
                            {
                                // Null entries become '' and quotes are doubled, as in the head
                                // list.
                                string lcCode = (gaSubbranchcode[I] ?? string.Empty).Replace("'", "''");

                                // Type 1 uses columns qualified by lccust and lcfamilyform, so the
                                // surrounding query must expose tables under those names. Any
                                // other non-zero type uses unqualified column names.
                                if (tnSoftwaretype == 1) //-- Software is Sales
                                {
                                    // Only the first flag set, in this order, picks the column:
                                    // family, sub-family, dealer, current dealer, team leader,
                                    // introducer, cross dealer. gnRelationshipfilter opens the
                                    // block but has no branch of its own, so with only that flag
                                    // set every entry compares against EMPcode.
                                    if (gnFamilyfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "lccust.familyid='" + lcCode + "' ";
                                    }
                                    else if (gnSubFamilyfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "lccust.subfamilyid='" + lcCode + "' ";
                                    }
                                    else if (gnDealerfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "lccust.Dealerid='" + lcCode + "' ";
                                    }
                                    else if (gnCurDealerfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "lccust.curDealerid='" + lcCode + "' ";
                                    }
                                    else if (gnTeamleaderfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "lcfamilyform.Leaderid='" + lcCode + "' ";
                                    }
                                    else if (gnIntroducerfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "lcfamilyform.rmid='" + lcCode + "' ";
                                    }
                                    else if (gnCrossdealerfilter == 1)
                                    {
                                        // Cross dealer matches either dealer column. With codes X
                                        // and Y the list reads (Dealerid X or curDealerid X or
                                        // Dealerid Y or curDealerid Y), all inside the outer
                                        // parentheses.
                                        lcWhere1 = lcWhere1 + "lccust.Dealerid='" + lcCode + "' or lccust.curDealerid='" + lcCode + "' ";
                                    }
                                    else
                                    {
                                        lcWhere1 = lcWhere1 + "lccust.EMPcode='" + lcCode + "' ";
                                    }

                                    // This ends the list the same way as the head list: a blank
                                    // next code closes the group and stops, and the final code
                                    // closes it.
                                    if (I + 1 <= gaSubbranchcode.Length - 1)
                                    {
                                        if (gaSubbranchcode[I + 1].Trim() != string.Empty)
                                        {
                                            lcWhere1 = lcWhere1 + " or ";
                                        }
                                        else
                                        {
                                            lcWhere1 = lcWhere1 + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcWhere1 = lcWhere1 + ")";
                                    }
                                }
                                else //-- Software is Lease Account
                                {
                                    // The same priority order and EMPcode-style fallback as the
                                    // type 1 branch, applied to unqualified lease-account columns.
                                    if (gnFamilyfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "famcode='" + lcCode + "' ";
                                    }
                                    else if (gnSubFamilyfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "subfamcode='" + lcCode + "' ";
                                    }
                                    else if (gnDealerfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "dealercode='" + lcCode + "' ";
                                    }
                                    else if (gnCurDealerfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "curdealerco='" + lcCode + "' ";
                                    }
                                    else if (gnTeamleaderfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "Leader_Code='" + lcCode + "' ";
                                    }
                                    else if (gnIntroducerfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "intr_code='" + lcCode + "' ";
                                    }
                                    else if (gnCrossdealerfilter == 1)
                                    {
                                        lcWhere1 = lcWhere1 + "dealercode='" + lcCode + "' or curdealerco='" + lcCode + "' ";
                                    }
                                    else
                                    {
                                        lcWhere1 = lcWhere1 + "Empcode='" + lcCode + "' ";
                                    }

                                    if (I + 1 <= gaSubbranchcode.Length - 1)
                                    {
                                        if (gaSubbranchcode[I + 1].Trim() != string.Empty)
                                        {
                                            lcWhere1 = lcWhere1 + " or ";
                                        }
                                        else
                                        {
                                            lcWhere1 = lcWhere1 + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcWhere1 = lcWhere1 + ")";
                                    }
                                }

                                I++;
                            }
                        }
                    }
                    else
                    {
                        if (llAndcondition)
                        {
                            // Without sub-branch heads the login sees only its own branch; a null
                            // gcBranchcode compares as ''.
                            lcWhere = " and " + tcTablename + "." + tcFieldname + "= '" + (gcBranchcode ?? string.Empty).Replace("'", "''") + "'";
                        }
                        else
                        {
                            lcWhere = " " + tcTablename + "." + tcFieldname + "= '" + (gcBranchcode ?? string.Empty).Replace("'", "''") + "'";
                        }
                    }
                }
            }

            // lcWhere1 stays empty unless the grouping block ran, so in every other case the
            // result is just lcWhere.
            return lcWhere + lcWhere1;
        }

        /// <summary>
        /// Looks up the trimmed trading unit, then the trimmed measurement, each matched exactly
        /// and case-sensitively. A known trading unit with an unmatched measurement returns 0. An
        /// unknown trading unit falls to default. Example: "30% TMT" with "Kgs", quantity 2500 and
        /// base 2 gives 2500 × 2 / 1000 = 5.
        /// </summary>
        public double Qtytounitconversion(double tnQuantity, string tcUnitofTrading, string tcUnitofmeasurement, double tnBaseunit, string tcOperationtype)
        {
            double lnresult;
            int I;

            try
            {
                lnresult = 0;

                lnresult = 0;

                switch (tcUnitofTrading.Trim())
                {
                    case "30% TMT":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Kgs":
                                lnresult = tnQuantity * tnBaseunit / 1000;
                                break;
                            // Under "30% TMT" the key is spelled Lts, while TMT and HSD OIL match
                            // Ltrs, so callers must pass the spelling used for their trading unit.
                            case "Lts":
                                lnresult = tnQuantity * tnBaseunit / 10;
                                break;
                        }
                        break;
                    case "TMT":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Kgs":
                                lnresult = tnQuantity * tnBaseunit / 1.7;
                                break;
                            case "Ltrs":
                                lnresult = tnQuantity * tnBaseunit / 500;
                                break;
                            case "Nos":
                                // Nos and Nos2 ignore tnBaseunit and round to a whole number using
                                // Math.Round's default to-even rounding. Quantity 100 gives
                                // 3732.42 / 170 = 21.96, returned as 22.
                                lnresult = Math.Round((tnQuantity * 37.3242) / 170, 0);
                                break;
                            case "Nos2":
                                lnresult = Math.Round((tnQuantity * 355.62) / 170, 0);
                                break;
                            case "Qty":
                                // Double division does not throw, so a tnBaseunit of 0 yields
                                // Infinity or NaN here instead of reaching the catch.
                                lnresult = tnQuantity / tnBaseunit;
                                break;
                        }
                        break;
                    case "NS":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Kgs":
                                lnresult = tnQuantity * tnBaseunit / 1000;
                                break;
                            case "Qty":
                                lnresult = tnQuantity / tnBaseunit;
                                break;
                        }
                        break;
                    case "HSD OIL":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Ltrs":
                                lnresult = tnQuantity * tnBaseunit / 4200;
                                break;
                        }
                        break;
                    case "NC":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Num":
                                lnresult = tnQuantity / tnBaseunit;
                                break;
                        }
                        break;
                    case "PNC":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Qty":
                                lnresult = tnQuantity / tnBaseunit;
                                break;
                        }
                        break;
                    default:
                        // A base unit of 1 or less, including 0 and negatives, counts as 1.
                        // Quantity 7 with base 0 stays 7, and with base 12 it becomes 84.
                        lnresult = tnQuantity * (tnBaseunit > 1 ? tnBaseunit : 1);
                        break;
                }


                // Clearing gcErrormessage on success lets callers tell a real 0 result from the 0
                // returned after an exception.
                gcErrormessage = "";
                return lnresult;
            }
            catch (Exception ex)
            {
                I = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"\d"))
                {
                    // The line number is parsed only when the trace's first digit is not at
                    // position 0.
                    if (Microsoft.VisualBasic.Conversion.Val((System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"\d")).Index) > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out I);
                    }
                }

                // The message hard-codes the class label Common.branomex and takes the method name
                // by reflection.
                gcErrormessage = "An error occured in the function : " + ex.Message + Environment.NewLine + " Class: Common.branomex" + " Function: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line: " + I;

                // The shared gcConn is closed when open, so a caller that was using it must reopen
                // it after a failed conversion.
                if (gcConn.State == ConnectionState.Open)
                {
                    gcConn.Close();
                }

                // User id and login IP address are joined with no separator into a single
                // argument.
                WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, gcErrormessage, gcFirmnumber, gcUserid + gcLoginipaddress, "");

                // A null unit string also ends here, since Trim on null throws
                // NullReferenceException.
                return 0;
            }
        }

        /// <summary>
        /// Reverses Qtytounitconversion: each multiplication by a factor becomes a division and
        /// vice versa, with the same lookup rules and the same 0 for an unmatched measurement.
        /// Example: "30% TMT" with "Kgs", 5 units and base 2 give 5 × 1000 / 2 = 2500, the starting
        /// quantity.
        /// </summary>
        public double UnittoQtyconversion(double tnQuantity, string tcUnitofTrading, string tcUnitofmeasurement, double tnBaseunit, string tcOperationtype)
        {
            double lnresult;
            int I;

            try
            {
                lnresult = 0;

                lnresult = 0;

                switch (tcUnitofTrading.Trim())
                {
                    case "30% TMT":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Kgs":
                                // This direction divides by tnBaseunit, so a base of 0 gives
                                // Infinity, or NaN for a quantity of 0, without raising an
                                // exception.
                                lnresult = tnQuantity * 1000 / tnBaseunit;
                                break;
                            case "Lts":
                                lnresult = tnQuantity * 10 / tnBaseunit;
                                break;
                        }
                        break;
                    case "TMT":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Kgs":
                                lnresult = tnQuantity * 1.7 / tnBaseunit;
                                break;
                            case "Ltrs":
                                lnresult = tnQuantity * 500 / tnBaseunit;
                                break;
                            case "Nos":
                                // Rounding in both directions makes the round trip inexact. 100
                                // maps to 22, and 22 × 170 / 37.3242 = 100.20 maps back to 100,
                                // but 101 also maps to 22 and so returns 100.
                                lnresult = Math.Round((tnQuantity * 170) / 37.3242, 0);
                                break;
                            case "Nos2":
                                lnresult = Math.Round((tnQuantity * 170) / 355.62, 0);
                                break;
                            case "Qty":
                                // Qty, Num and the other count cases multiply here where the
                                // forward method divides, so a quantity of 7 with base 12 gives
                                // 84.
                                lnresult = tnQuantity * tnBaseunit;
                                break;
                        }
                        break;
                    case "NS":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Kgs":
                                lnresult = tnQuantity * 1000 / tnBaseunit;
                                break;
                            case "Qty":
                                lnresult = tnQuantity * tnBaseunit;
                                break;
                        }
                        break;
                    case "HSD OIL":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Ltrs":
                                lnresult = tnQuantity * 4200 / tnBaseunit;
                                break;
                        }
                        break;
                    case "NC":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Num":
                                lnresult = tnQuantity * tnBaseunit;
                                break;
                        }
                        break;
                    case "PNC":
                        switch (tcUnitofmeasurement.Trim())
                        {
                            case "Qty":
                                lnresult = tnQuantity * tnBaseunit;
                                break;
                        }
                        break;
                    default:
                        // A base of 1 or less counts as 1, matching the forward default: 84 with
                        // base 12 becomes 7, and with base 0 it stays 84.
                        lnresult = tnQuantity / (tnBaseunit > 1 ? tnBaseunit : 1);
                        break;
                }


                // As in the forward method, an empty gcErrormessage marks a successful result.
                gcErrormessage = "";
                return lnresult;
            }
            catch (Exception ex)
            {
                // This failure path matches the forward method: it parses the line, names this
                // method in gcErrormessage, closes gcConn if open, logs through WriteToErrorLog
                // and returns 0.
                I = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"\d"))
                {
                    if (Microsoft.VisualBasic.Conversion.Val((System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"\d")).Index) > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out I);
                    }
                }

                gcErrormessage = "An error occured in the function : " + ex.Message + Environment.NewLine + " Class: Common.branomex" + " Function: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line: " + I;

                if (gcConn.State == ConnectionState.Open)
                {
                    gcConn.Close();
                }

                WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, gcErrormessage, gcFirmnumber, gcUserid + gcLoginipaddress, "");

                return 0;
            }
        }
    }
}
