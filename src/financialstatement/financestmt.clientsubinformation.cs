/*
 * Builds and runs an Oracle query that returns client rows from sbsflashdata.ldstclight for one
 * firm. The rows are narrowed by the caller's extra SQL text and by branch and sub-filter
 * conditions read from the Velmera.branomex object. That object supplies the connection, the
 * branch id, the filter flags and the code arrays, and its gcErrormessage field carries the
 * outcome back. The connection must already be open, and it is closed after the query, on the
 * 32-bit rejection and in the catch block, so callers must reopen it before the next call. A null
 * return means failure, with the reason left in gcErrormessage.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;

namespace financialstatement
{
    public partial class financestmt
    {
        /// <summary>
        /// Returns the filled DataTable, or null when the connection is not open, the process is
        /// 32-bit on a 64-bit OS, or an exception is thrown. Only tnAngleselection 6 builds a
        /// select statement. tcMainstring is appended verbatim after the fixed WHERE conditions, so
        /// it must be SQL that can follow them, such as text starting with " and", or empty.
        /// </summary>
        public System.Data.DataTable getClientsubInformation(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera)
        {
            DataTable loDatatable = new DataTable();
            string lcSqlselectstring = string.Empty;
            try
            {
                // Nothing is closed here because the connection is not open; the message is the
                // only signal to the caller.
                if (loVelmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Please open the dbf connection while update fillclientfromusd !!";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is rejected before any query runs, and the open
                // connection is closed before returning.
                if ((Environment.Is64BitOperatingSystem == true) && (Environment.Is64BitProcess == false))
                {

                    loVelmera.gcErrormessage = "Running in 32 bit mode !!";
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                string lcBranchwhere = "";
                string lcFilterwhere = "";

                // Branch filtering applies only to branch ids starting with "1" other than "16".
                // Any other id gets no branch or sub-filter clause, so the query covers the whole
                // firm.
                if (loVelmera.gcBranchid.Substring(0, 1) == "1")
                {
                    if (loVelmera.gcBranchid != "16")
                    {
                        // With gnSubho set, rows are matched against the list of sub-brokers and
                        // the optional sub-filters. Otherwise only the single broker code in the
                        // else branch is used.
                        if (loVelmera.gnSubho == 1)
                        {
                            int i = 0;
                            // The list becomes an OR chain closed by the always-false "1 = 2". For
                            // example, {"S1","S2",""} gives " and ( a.subbroker = 'S1' or
                            // a.subbroker = 'S2' or  1 = 2 )". Single quotes in each code are
                            // doubled so they stay inside the literal.
                            lcBranchwhere = " and (";
                            for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
                            {
                                lcBranchwhere = lcBranchwhere + " a" + ".subbroker = '" + (loVelmera.gaSubbranchho[i] ?? string.Empty).Replace("'", "''") + "'" + " or ";
                                // A blank next entry ends the list early, so trailing blank slots
                                // in the array add no conditions.
                                if ((i + 1) <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcBranchwhere = lcBranchwhere + " ";
                                    }
                                    else
                                    {
                                        lcBranchwhere = lcBranchwhere + " 1 = 2 )";
                                        break;
                                    }
                                }
                                else
                                {
                                    // Reached on the last element when no blank entry stopped the
                                    // loop earlier; it closes the parenthesis.
                                    lcBranchwhere = lcBranchwhere + " 1 = 2 )";
                                }
                            }
                            // Any one set flag turns on the sub-filter. Each code in
                            // gaSubbranchcode is matched against one column, chosen by the first
                            // set flag in the order of the if-chain below.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                int ii = 0;
                                lcFilterwhere = lcFilterwhere + " and (";
                                for (ii = 0; ii <= loVelmera.gaSubbranchcode.Length - 1; ii++)
                                {
                                    // Family takes precedence, then sub-family, dealer, current
                                    // dealer, cross dealer, team leader and introducer. These
                                    // codes are inserted without doubling quotes.
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcFilterwhere = lcFilterwhere + " a" + ".family_id = '" + loVelmera.gaSubbranchcode[ii] + "' or ";
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcFilterwhere = lcFilterwhere + " a" + ".multicode = '" + loVelmera.gaSubbranchcode[ii] + "' or ";
                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcFilterwhere = lcFilterwhere + " a" + ".key_dealer = '" + loVelmera.gaSubbranchcode[ii] + "' or ";
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcFilterwhere = lcFilterwhere + " a" + ".dealer = '" + loVelmera.gaSubbranchcode[ii] + "' or ";
                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        lcFilterwhere = lcFilterwhere + " a" + ".key_dealer = '" + loVelmera.gaSubbranchcode[ii] + "' or a.dealer = '" + loVelmera.gaSubbranchcode[ii] + "' or ";
                                    }
                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcFilterwhere = lcFilterwhere + " a" + ".team_leader = '" + loVelmera.gaSubbranchcode[ii] + "' or ";
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcFilterwhere = lcFilterwhere + " a" + ".introducer = '" + loVelmera.gaSubbranchcode[ii] + "' or ";
                                    }
                                    else
                                    {
                                        // Reached for gnRelationshipfilter, and also whenever none
                                        // of the earlier flags in the chain is set.
                                        lcFilterwhere = lcFilterwhere + " a" + ".relation_id = '" + loVelmera.gaSubbranchcode[ii] + "' or ";
                                    }
                                    // Same early stop on a blank next entry and the same "1 = 2 )"
                                    // closing as the sub-broker list.
                                    if ((ii + 1) <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[ii + 1].Trim() != string.Empty)
                                        {
                                            lcFilterwhere = lcFilterwhere + " ";
                                        }
                                        else
                                        {
                                            lcFilterwhere = lcFilterwhere + " 1 = 2 )";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcFilterwhere = lcFilterwhere + " 1 = 2 )";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without gnSubho, only rows whose broker equals gcBranchcode are
                            // kept.
                            lcBranchwhere = " and a" + ".broker = '" + loVelmera.gcBranchcode + "' ";
                        }
                    }
                }
                int lnTnangle = Convert.ToInt32(tnAngleselection);
                if (lnTnangle == 6)
                {
                    // Columns are positional: cif_no twice, a null, zero placeholders for cash and
                    // trade values, and balmarketvalue as both stockval and itself. blocked
                    // defaults to 0 and the firm number is returned as fid.
                    lcSqlselectstring = lcSqlselectstring + "select a.cif_no,a.cif_no,null,";
                    lcSqlselectstring = lcSqlselectstring + "0 ho_cash,0 br_cash,0 buyvalue,0 sellvalue,";
                    lcSqlselectstring = lcSqlselectstring + "a.balmarketvalue stockval,a.balmarketvalue,0 sblue,";
                    lcSqlselectstring = lcSqlselectstring + "0 overoff,0 underoff,nvl(a.blocked,0) blocked,";
                    lcSqlselectstring = lcSqlselectstring + "" + loVelmera.gcFirmnumber + " ";
                    lcSqlselectstring = lcSqlselectstring + "fid from sbsflashdata.ldstclight a where nvl(a.balmarketvalue, '0.00') <> '0.00'";
                    lcSqlselectstring = lcSqlselectstring + " and a.firm_number = " + loVelmera.gcFirmnumber + " ";
                    lcSqlselectstring = lcSqlselectstring + "and nvl(a.balcash, '0.00') <> '0.00' ";
                    // Caller text comes first, then the branch and sub-filter clauses, all joined
                    // to the WHERE by their leading " and".
                    lcSqlselectstring = lcSqlselectstring + tcMainstring + lcBranchwhere + lcFilterwhere;
                }
                // The adapter is stored on loVelmera, so it stays reachable after the call; Fill
                // runs on the connection that was already open.
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlselectstring, loVelmera.gcConn);
                int lnFillreturn = loVelmera.moDataadapter.Fill(loDatatable);
                // Closing here matches the other exit paths, so the connection never stays open
                // after a query.
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // Success also writes to gcErrormessage, so its text alone does not show failure;
                // a non-null return does.
                loVelmera.gcErrormessage = "Records returned " + loDatatable.Rows.Count.ToString();

                return loDatatable;

            }
            catch (Exception ex)
            {
                string lnLinenumber = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"\d+"))
                {
                    if (Regex.Match(ex.StackTrace, @"\d+").Index > 0)
                    {
                        lnLinenumber = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5));
                    }
                }
                loVelmera.gcErrormessage = "User Error # " + ex.Message + Environment.NewLine + "Method name is " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  at line number " + lnLinenumber;
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The log entry carries the stack trace, the built message, the firm number and
                // the SQL text, so the failing query can be seen.
                loVelmera.WriteToErrorLog("user error in " + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "ticket_light", lcSqlselectstring);
                return null;
            }

        }
    }
}
