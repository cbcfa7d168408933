/*
 * Builds a table of document download entries for one firm and transaction date. It first checks
 * that the shared connection in loVelmera is open and that the process bitness matches the OS. It
 * then assembles an Oracle query over branch, firm and activity data, narrowed by branch-scope
 * filters taken from loVelmera, and fills a first DataTable. Each fetched row is then copied into
 * a second table whose columns come from an empty typed query, adding an expected local file path
 * and whether that file exists. On failure the method sets loVelmera.gcErrormessage and returns
 * null, and it closes the connection on every exit after the open-connection check.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using Microsoft.VisualBasic;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace globalreports
{
    public partial class globaldetails
    {
        /// <summary>
        /// The caller must open loVelmera.gcConn beforehand. A null result means no rows, a bitness
        /// mismatch, a closed connection or an exception, and gcErrormessage tells them apart.
        /// </summary>
        public System.Data.DataTable Globaldigitalclientfilter(DateTime tdTransactiondate, Velmera.branomex loVelmera, int tnAngleselection, int tnDatasessionid, string tcClientfilter, string tcClientnamefilter, string tcDigitalprovider, string tcFilepath, int tnPrintonlybounced, int tnPrintonlyFailures, AldeRia.branomex loAldeRia, int tnIgnoreeconfirm, int tnIgnoreFamily, int tnIgnoresubbroker)
        {
            System.Data.DataTable loDatatable = new System.Data.DataTable();
            string lcSqlStatement = null;
            string lcSubbranchholist = "";
            string lcSubbranchlist = "";
            int lnJcount = 0;
            System.Data.DataTable loDigtable = new System.Data.DataTable();
            int lnIndex = 0;
            string lcFilepath = null;
            System.Data.DataRow loDigRow;
            // Holds one bind parameter per subbranch code, named subbranch0, subbranch1 and so on.
            // They are added to the command only after the adapter is created at the query step.
            List<Oracle.ManagedDataAccess.Client.OracleParameter> loSubbranchparams = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            try
            {
                // Returns without closing, since the connection is not open.
                if (loVelmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Database connection is not open.";
                    return null;
                }
                // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS this check
                // passes regardless.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess != true)
                    {
                        loVelmera.gcErrormessage = "Please use the 64 bit version of the application on a 64 bit operating system.";
                        if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                loDatatable.Rows.Clear();
                lcSubbranchholist = "";
                lcSubbranchlist = "";
                lnJcount = 0;
                lcSubbranchholist = "";
                // Scope filters apply only to branch ids starting with "F" other than
                // "FA00000001"; any other id gets no extra scope. The non-short-circuit & still
                // evaluates Substring(0, 1), which throws on an empty id and lands in the catch
                // block.
                if (loVelmera.gcBranchid.Substring(0, 1) == "F" & loVelmera.gcBranchid != "FA00000001")
                {
                    // With gnSubho set, the scope is a list of head-office branches; otherwise it
                    // is the user's own branch code.
                    if (loVelmera.gnSubho == 1)
                    {
                        lnJcount = 0;
                        // Up to 75 head-office entries, or any count for an individual login, are
                        // written inline as an OR list. Larger lists switch to a subquery matching
                        // singlelogin.
                        if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
                        {
                            lcSubbranchholist = "  and ( ";
                            lnJcount = 0;
                            // The OR list stops at the first blank entry or at the array end. For
                            // {"H1","H2",""}, H1 is followed by OR, H2 is followed by the closing
                            // bracket because the next entry is blank, and the loop breaks.
                            for (lnJcount = 0; lnJcount <= loVelmera.gaSubbranchho.Length - 1; lnJcount++)
                            {
                                lcSubbranchholist = lcSubbranchholist + " d.branchho = '" + loVelmera.gaSubbranchho[lnJcount] + "' ";
                                if (lnJcount + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[lnJcount + 1].Trim() != string.Empty)
                                    {
                                        lcSubbranchholist += " OR ";
                                    }
                                    else
                                    {
                                        lcSubbranchholist += "  ) ";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcSubbranchholist += "  ) ";
                                }
                            }
                        }
                        else
                        {
                            // Keeps rows whose singlelogin equals firmnumber||userid for the
                            // current firm and user, taken from either arender or armapping.
                            lcSubbranchholist = "  and a.singlelogin in (";
                            lcSubbranchholist = lcSubbranchholist + " select a.firmnumber||a.userid  from arender  a where  a.firmnumber = '" + loVelmera.gcFirmnumber + "' and a.userid = '" + loVelmera.gcUserid + "' ";
                            lcSubbranchholist += " union all select a.firmnumber||a.userid  from armapping a  where firmnumber = '" + loVelmera.gcFirmnumber + "' and userid = '" + loVelmera.gcUserid + "' )";
                        }
                        // Any one of these eight flags enables a code filter. The column is picked
                        // by the first flag set, in the order of the chain below.
                        // gnRelationshipfilter has no branch of its own, so when it is the only
                        // flag set, branchcode is used.
                        if (loVelmera.gnFamilyfilter == 1 | loVelmera.gnSubFamilyfilter == 1 | loVelmera.gnDealerfilter == 1 | loVelmera.gnTeamleaderfilter == 1 | loVelmera.gnIntroducerfilter == 1 | loVelmera.gnRelationshipfilter == 1 | loVelmera.gnCurDealerfilter == 1 | loVelmera.gnCrossdealerfilter == 1)
                        {
                            lnJcount = 0;
                            lcSubbranchlist += "  and ( ";
                            lnJcount = 0;
                            for (lnJcount = 0; lnJcount <= loVelmera.gaSubbranchcode.Length - 1; lnJcount++)
                            {
                                if (loVelmera.gnFamilyfilter == 1)
                                {
                                    lcSubbranchlist = lcSubbranchlist + " a.familycode = :subbranch" + lnJcount + " ";
                                }
                                else if (loVelmera.gnSubFamilyfilter == 1)
                                {
                                    lcSubbranchlist = lcSubbranchlist + " a.subfamilycode = :subbranch" + lnJcount + " ";
                                }
                                else if (loVelmera.gnDealerfilter == 1)
                                {
                                    lcSubbranchlist = lcSubbranchlist + " a.dealercode = :subbranch" + lnJcount + " ";
                                }
                                else if (loVelmera.gnCurDealerfilter == 1)
                                {
                                    lcSubbranchlist = lcSubbranchlist + " a.curdealercode = :subbranch" + lnJcount + " ";
                                }
                                else if (loVelmera.gnCrossdealerfilter == 1)
                                {
                                    // The same placeholder appears twice, so a row must have both
                                    // dealercode and curdealercode equal to the code. This relies
                                    // on BindByName.
                                    lcSubbranchlist = lcSubbranchlist + " a.dealercode = :subbranch" + lnJcount + " and a.curdealercode = :subbranch" + lnJcount + " ";
                                }
                                else if (loVelmera.gnTeamleaderfilter == 1)
                                {
                                    lcSubbranchlist = lcSubbranchlist + " a.tlbranchcode = :subbranch" + lnJcount + " ";
                                }
                                else if (loVelmera.gnIntroducerfilter == 1)
                                {
                                    lcSubbranchlist = lcSubbranchlist + " a.introducercode = :subbranch" + lnJcount + " ";
                                }
                                else
                                {
                                    lcSubbranchlist = lcSubbranchlist + " a.branchcode = :subbranch" + lnJcount + " ";
                                }
                                // The parameter name matches the :subbranchN placeholder written
                                // just above for the same index.
                                loSubbranchparams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("subbranch" + lnJcount, loVelmera.gaSubbranchcode[lnJcount]));
                                // Ends the list the same way as the head-office loop: OR before a
                                // non-blank next code, a closing bracket and break before a blank
                                // one.
                                if (lnJcount + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchcode[lnJcount + 1].Trim() != string.Empty)
                                    {
                                        lcSubbranchlist += " OR ";
                                    }
                                    else
                                    {
                                        lcSubbranchlist += "  ) ";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcSubbranchlist += "  ) ";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without sub head-office rights, rows are limited to the user's own
                        // branch code as the head office.
                        lcSubbranchholist = "  and ( d.branchho = '" + loVelmera.gcBranchcode + "' )";
                    }
                }
                // Distinct branch rows joined to the firm master and its lookup for the report
                // header. The inner join with ACTDITYDATA drops branches with no activity record.
                lcSqlStatement = "    select distinct a.branchcode,a.branchname,b.firmname,  d.reportheader, c.ladocname, c.tgtlocation, c.emailid, c.mobileno  ";
                lcSqlStatement += " from arbran_vw a left outer join armast b on a.firmnumber = b.firmnumber ";
                lcSqlStatement += "  left  outer join  armast_lk d on b.firmnumber = d.firmnumber ";
                lcSqlStatement += "  inner join ACTDITYDATA c ON a.firmnumber = c.firmnumber and a.branchcode = c.branchcode ";
                lcSqlStatement = lcSqlStatement + " where   a.firmnumber = :firmnumber ";
                // The code filter comes first, then the head-office filter, then
                // tcClientnamefilter as raw SQL text. That fragment must be empty or start with a
                // connector such as and, because more conditions follow.
                lcSqlStatement = lcSqlStatement + "  and c.ladocname is not null " + lcSubbranchlist + lcSubbranchholist;
                lcSqlStatement = lcSqlStatement + "  " + tcClientnamefilter;
                // Rows with a null or blank target location are excluded, as are null document
                // names.
                lcSqlStatement += "  and nvl(c.tgtlocation,' ') <> ' ' ";
                // A value of 1 keeps rows with econfirm 0 or null, and 2 keeps econfirm 1. Any
                // other value adds no econfirm filter.
                if (tnIgnoreeconfirm == 1)
                {
                    lcSqlStatement += "  and nvl(a.econfirm,0) = 0 ";
                }
                if (tnIgnoreeconfirm == 2)
                {
                    lcSqlStatement += "  and nvl(a.econfirm,0) = 1 ";
                }
                // A value of 1 here, and likewise for tnIgnoreFamily, drops rows whose subbroker
                // or family code is set.
                if (tnIgnoresubbroker == 1)
                {
                    lcSqlStatement += "  and nvl(a.subbroker,' ') = ' ' ";
                }
                if (tnIgnoreFamily == 1)
                {
                    lcSqlStatement += "  and nvl(a.familycode,' ') = ' ' ";
                }
                lcSqlStatement += "  order by a.branchcode,c.ladocname ";
                // The adapter is stored on loVelmera and is replaced by the schema query further
                // down. BindByName makes Oracle match parameters by name rather than position,
                // which the repeated cross-dealer placeholder and the later addition order depend
                // on.
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlStatement, loVelmera.gcConn);
                loVelmera.moDataadapter.SelectCommand.BindByName = true;
                loVelmera.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loVelmera.gcFirmnumber);
                foreach (Oracle.ManagedDataAccess.Client.OracleParameter loParameter in loSubbranchparams)
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(loParameter);
                }
                int lnI = loVelmera.moDataadapter.Fill(loDatatable);
                // An empty result closes the connection and returns null with the "No rows found"
                // message.
                if (loDatatable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No rows found";
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // The condition 1 = 2 returns no rows, but Fill still creates typed columns in
                // loDigtable. NewRow then yields rows with exactly these column names.
                lcSqlStatement = " select cast(null as varchar2(20)) firmnumber, ";
                lcSqlStatement += " cast(null as varchar2(20)) financialyear, ";
                lcSqlStatement += " cast(null as varchar2(250)) ladocname, ";
                lcSqlStatement += " cast(null as varchar2(500)) tgtlocation, ";
                lcSqlStatement += " cast(null as varchar2(20)) digitalprovider, ";
                lcSqlStatement += " cast(null as date) activitydate, ";
                lcSqlStatement += " cast(null as varchar2(500)) savingpath, ";
                lcSqlStatement += " cast(null as varchar2(50)) downloadstatus, ";
                lcSqlStatement += " cast(null as number(5)) attempt, ";
                lcSqlStatement += " cast(null as varchar2(500)) filepath, ";
                lcSqlStatement += " cast(null as varchar2(20)) loclientcode, ";
                lcSqlStatement += " cast(null as varchar2(200)) clientname, ";
                lcSqlStatement += " cast(null as varchar2(20)) branchcode, ";
                lcSqlStatement += " cast(null as varchar2(200)) branchname, ";
                lcSqlStatement += " cast(null as varchar2(200)) firmname, ";
                lcSqlStatement += " cast(null as number(1)) selected, ";
                lcSqlStatement += " cast(null as varchar2(200)) emailid, ";
                lcSqlStatement += " cast(null as varchar2(50)) mobileno, ";
                lcSqlStatement += " cast(null as varchar2(500)) reportheader, ";
                lcSqlStatement += " cast(null as varchar2(5)) Fileexists ";
                lcSqlStatement += " from dual ";
                lcSqlStatement += " where 1 = 2 ";
                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlStatement, loVelmera.gcConn);
                lnI = loVelmera.moDataadapter.Fill(loDigtable);
                lnIndex = 0;
                // Writes one output row per fetched row, keeping the branchcode, ladocname order
                // from the query.
                while (lnIndex <= loDatatable.Rows.Count - 1)
                {
                    lcFilepath = string.Empty;
                    // Both branches build tcFilepath + \LD_Documents\ANGEL\ + date + \ + trimmed
                    // ladocname. For example, "D:\Out" and "doc1.pdf " give
                    // D:\Out\LD_Documents\ANGEL\<dd-MMM-yyyy>\doc1.pdf, with the month
                    // abbreviation following the current culture.
                    if (tcDigitalprovider == "CIAL")
                    {
                        lcFilepath = tcFilepath + @"\LD_Documents\ANGEL\" + tdTransactiondate.ToString("dd-MMM-yyyy") + "\\" + Convert.ToString(loDatatable.Rows[lnIndex]["ladocname"]).Trim();
                    }
                    else
                    {
                        lcFilepath = tcFilepath + @"\LD_Documents\ANGEL\" + tdTransactiondate.ToString("dd-MMM-yyyy") + "\\" + Convert.ToString(loDatatable.Rows[lnIndex]["ladocname"]).Trim();
                    }
                    loDigRow = loDigtable.NewRow();
                    loDigRow["firmnumber"] = loVelmera.gcFirmnumber;
                    loDigRow["financialyear"] = loVelmera.gcFinancialyear;
                    loDigRow["ladocname"] = loDatatable.Rows[lnIndex]["ladocname"];
                    loDigRow["tgtlocation"] = loDatatable.Rows[lnIndex]["tgtlocation"];
                    // The provider column is the constant ANGEL, the same folder name used in the
                    // path.
                    loDigRow["digitalprovider"] = "ANGEL";
                    loDigRow["activitydate"] = tdTransactiondate;
                    // Download tracking fields start empty with attempt 0 and selected 0. Client
                    // code and name are left empty for later filling.
                    loDigRow["savingpath"] = string.Empty;
                    loDigRow["downloadstatus"] = string.Empty;
                    loDigRow["attempt"] = 0;
                    loDigRow["filepath"] = lcFilepath;
                    loDigRow["loclientcode"] = string.Empty;
                    loDigRow["clientname"] = string.Empty;
                    loDigRow["branchcode"] = loDatatable.Rows[lnIndex]["branchcode"];
                    loDigRow["branchname"] = loDatatable.Rows[lnIndex]["branchname"];
                    loDigRow["firmname"] = loDatatable.Rows[lnIndex]["firmname"];
                    loDigRow["selected"] = 0;
                    loDigRow["emailid"] = loDatatable.Rows[lnIndex]["emailid"];
                    loDigRow["mobileno"] = loDatatable.Rows[lnIndex]["mobileno"];
                    loDigRow["reportheader"] = loDatatable.Rows[lnIndex]["reportheader"];
                    // Existence is checked once, while the table is built. File.Exists also
                    // returns false for an invalid or inaccessible path, which is shown as "No".
                    if (System.IO.File.Exists(lcFilepath) == true)
                    {
                        loDigRow["Fileexists"] = "Yes";
                    }
                    else
                    {
                        loDigRow["Fileexists"] = "No";
                    }
                    loDigtable.Rows.Add(loDigRow);
                    lnIndex += 1;
                }
                // The connection is closed even on success, so callers must reopen it before any
                // further query.
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // ToTable returns a new copy of the rows. No sort or filter is set on the view
                // here, so the order is unchanged.
                return loDigtable.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                string filenamefront = string.Empty;

                // The pattern is a regex, so its dot matches any character, and a match at index 0
                // is ignored. The cut at IndexOf + 6 removes "global" and keeps the stack trace
                // from "reports." onward.
                if (Regex.IsMatch(ex.StackTrace, "globalreports."))
                {
                    if (Regex.Match(ex.StackTrace, "globalreports.").Index > 0)
                    {
                        filenamefront = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("globalreports.", 0) + 6));
                    }
                }
                loVelmera.gcErrormessage = "Error Message => " + ex.Message + Environment.NewLine + "Error Function => " + MethodBase.GetCurrentMethod().Name + " Class   = " + filenamefront;
                // lcSqlStatement holds whichever statement was last built, or null if the failure
                // came before the main query text was assigned. This lets the log show the SQL
                // that was in use.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, "", "globalreports.cs", lcSqlStatement);
                // Closes the connection on the error path too, matching the other exits.
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }
    }
}
