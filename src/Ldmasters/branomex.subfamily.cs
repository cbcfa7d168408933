/*
 * Three query methods share one pattern, and each is handed the object that holds the connection,
 * the error message, the data adapter and the log writer. Each method first checks that the
 * connection is open and that a 64-bit OS is not running this process as 32-bit. It then builds
 * SQL text from stored fragments chosen by a selection number, fills a new DataTable through an
 * OracleDataAdapter kept on that object, and returns the table. Outcomes go through
 * gcErrormessage: on success it holds a fragment plus the row count. On failure it holds the
 * exception text, method name and a line number read from the stack trace, the connection is
 * closed, the SQL is logged and null is returned. getSubfamily also appends a branch filter built
 * from the object's branch settings.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace Ldmasters
{
    public partial class branomex
    {
        /// <summary>
        /// Returns the filled table, or null when the connection is closed, the process is 32-bit
        /// on a 64-bit OS, or any step throws.
        /// </summary>
        public DataTable getSubfamily(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, int tnOrder, Velmera.branomex loVelmera)
        {
            DataTable loDt = new DataTable();
            // Declared outside the try so the catch block can log whatever SQL was built before
            // the failure; it is still empty if the failure came before the switch.
            string lcSqlstring = string.Empty;
            try
            {
                // This early exit sets only the message: it neither logs nor closes anything.
                if ((loVelmera.gcConn.State != ConnectionState.Open))
                {
                    loVelmera.gcErrormessage = Errormessagedes.c1db;
                    return null;
                }

                if (Environment.Is64BitOperatingSystem == true)
                {
                    // IntPtr.Size is 8 only in a 64-bit process, so a 32-bit process on a 64-bit
                    // OS closes the connection and stops. On a 32-bit OS this check is skipped
                    // entirely.
                    if (IntPtr.Size != 8) // Don't run in 32-bit mode.
                    {
                        loVelmera.gcErrormessage = Errormessagedes.c4l;
                        if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }

                // Stays empty, so no branch condition is added, unless the branch id starts with
                // c2o and is not exactly c8; whatever is built here is appended to the very end of
                // the query.
                var lcBranches = "";
                // An empty gcBranchid makes Substring throw, which the catch block turns into a
                // null result.
                if (((loVelmera.gcBranchid).Substring(0, 1) == Errormessages.c2o))
                {
                    if ((loVelmera.gcBranchid != Errormessages.c8))
                    {
                        // With gnSubho equal to 1 the filter lists every sub-branch in
                        // gaSubbranchho; otherwise it names the single gcBranchcode between c7 and
                        // c3.
                        if (loVelmera.gnSubho == 1)
                        {
                            var i = 0;
                            lcBranches = Errormessages.c4e;
                            // Each entry is wrapped in c4j and c3, followed by c3d when the next
                            // entry is non-blank, or closed with c38 when the next is blank (the
                            // loop then stops) or the entry is last. Example ["A","B"," "]: c4e,
                            // c4j A c3, c3d, c4j B c3, c38. The first entry is added even if
                            // blank, and an empty array leaves only c4e with no closing c38.
                            for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++) {
                                lcBranches = lcBranches + Errormessages.c4j + loVelmera.gaSubbranchho[i] + Errormessages.c3;
                                if ((i + 1 <= loVelmera.gaSubbranchho.Length - 1)) {
                                    // Trim makes whitespace-only entries count as blank, ending
                                    // the list there.
                                    if ((loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty))
                                    {
                                        lcBranches = lcBranches + Errormessages.c3d;
                                    } else
                                    {
                                        lcBranches = lcBranches + Errormessages.c38;
                                        break;
                                    }
                                } else
                                {
                                    lcBranches = lcBranches + Errormessages.c38;
                                }
                            }

                        } else
                        {
                            lcBranches = Errormessages.c7 + loVelmera.gcBranchcode + Errormessages.c3;
                        }
                    }
                }

                var nAngleselection = tnAngleselection;
                // Values 1, 2 and 3 pick the column set; any other value leaves lcSqlstring empty
                // when it reaches the adapter.
                switch (nAngleselection)
                {
                    // Case 3 repeats case 1's fragments but puts c30 and c31 where case 1 has c28;
                    // case 2 keeps only c1a, c1b, c2b, c28 and c29.
                    case 1:
                        lcSqlstring = Errormessages.c1a;
                        lcSqlstring += Errormessages.c1b;
                        lcSqlstring += Errormessages.c12;
                        lcSqlstring += Errormessages.c21;
                        lcSqlstring += Errormessages.c2a;
                        lcSqlstring += Errormessages.c2d;
                        lcSqlstring += Errormessages.c24;
                        lcSqlstring += Errormessages.c23;
                        lcSqlstring += Errormessages.c2b;
                        lcSqlstring += Errormessages.c20;
                        lcSqlstring += Errormessages.c28;
                        lcSqlstring += Errormessages.c29;
                        var lcsqlstring1stline = lcSqlstring;
                        // All three cases end with the same tail: c2d2, the firm number, c2d3,
                        // tcMainstring as raw text, c35, then the branch filter.
                        lcSqlstring = lcsqlstring1stline + Errormessages.c2d2 + loVelmera.gcFirmnumber + Errormessages.c2d3 + tcMainstring + Errormessages.c35 + lcBranches;
                        break;
                    case 2:
                        lcSqlstring = Errormessages.c1a;
                        lcSqlstring += Errormessages.c1b;
                        lcSqlstring += Errormessages.c2b;
                        lcSqlstring += Errormessages.c28;
                        lcSqlstring += Errormessages.c29;
                        var lcsqlstring1stlineb = lcSqlstring;
                        lcSqlstring = lcsqlstring1stlineb + Errormessages.c2d2 + loVelmera.gcFirmnumber + Errormessages.c2d3 + tcMainstring + Errormessages.c35 + lcBranches;
                        break;
                    case 3:
                        lcSqlstring = Errormessages.c1a;
                        lcSqlstring += Errormessages.c1b;
                        lcSqlstring += Errormessages.c12;
                        lcSqlstring += Errormessages.c21;
                        lcSqlstring += Errormessages.c2a;
                        lcSqlstring += Errormessages.c2d;
                        lcSqlstring += Errormessages.c24;
                        lcSqlstring += Errormessages.c23;
                        lcSqlstring += Errormessages.c2b;
                        lcSqlstring += Errormessages.c20;
                        lcSqlstring += Errormessages.c30;
                        lcSqlstring += Errormessages.c31;
                        lcSqlstring += Errormessages.c29;
                        var lcsqlstring1stlinec = lcSqlstring;
                        lcSqlstring = lcsqlstring1stlinec + Errormessages.c2d2 + loVelmera.gcFirmnumber + Errormessages.c2d3 + tcMainstring + Errormessages.c35 + lcBranches;
                        break;
                }
                // Replaces any adapter left on loVelmera by an earlier call; because the
                // connection is already open, Fill leaves it open afterwards.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDt);
                // Set on success too, so callers read the row count from gcErrormessage.
                loVelmera.gcErrormessage = Errormessages.c2b1 + loDt.Rows.Count;
                return loDt;
            } catch (Exception aoError)
            {
                // Stays 0 when the stack trace does not match c2b2 or matches only at index 0.
                var lnLineno = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(aoError.StackTrace, Errormessages.c2b2)) {
                    if (System.Text.RegularExpressions.Regex.Match(aoError.StackTrace, Errormessages.c2b2).Index > 0) {
                        // Reads the leading digits found 6 characters past the first c2b3. If c2b3
                        // is absent, IndexOf gives -1, so reading starts at index 5.
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(aoError.StackTrace.Substring(aoError.StackTrace.IndexOf(Errormessages.c2b3, 0) + 6), @"^\d+").Value, out lnLineno);
                    }
                }

                // GetCurrentMethod names this method, so the message reads c2af, exception text,
                // newline, c2c, "getSubfamily", c2c2, line number.
                loVelmera.gcErrormessage = Errormessages.c2af + aoError.Message + Environment.NewLine + Errormessages.c2c + System.Reflection.MethodBase.GetCurrentMethod().Name + Errormessages.c2c2 + lnLineno;

                // Closing here means every later call on this object fails the open check until
                // the caller reopens the connection.
                if (loVelmera.gcConn.State == ConnectionState.Open) { loVelmera.gcConn.Close(); }
                // c2b4 tags this method's entries; user id and login IP are joined with no
                // separator, and the partial or full SQL is logged with them.
                loVelmera.WriteToErrorLog(Errormessages.c2b4, aoError.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstring);
                return null;
            }
        }
        /// <summary>
        /// Same flow as getSubfamily but with no branch filter. The firm number is spliced in by
        /// text, and the query ends with c2c0.
        /// </summary>
        public DataTable getAnalystmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, Velmera.branomex Velmera)
        {
            string lcSqlstring = string.Empty;
            try
            {
                if ((Velmera.gcConn.State != ConnectionState.Open))
                {
                    Velmera.gcErrormessage = Errormessagedes.c1db;
                    return null;
                }

                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (IntPtr.Size != 8) { 
                        Velmera.gcErrormessage = Errormessagedes.c4l;
                        if (Velmera.gcConn.State == ConnectionState.Open) { Velmera.gcConn.Close(); }
                        return null;
                    }
                }

                DataTable Loanaluysutmaster = new DataTable();
                // Math.Abs makes -1 and 1 choose the same query; other values leave lcSqlstring
                // empty. Math.Abs(int.MinValue) throws OverflowException, which the catch block
                // handles.
                switch (Math.Abs(tnAngleselection))
                {
                    case 1:
                        lcSqlstring = Errormessages.c2b5;
                        lcSqlstring += Errormessages.c2b6;
                        lcSqlstring += Errormessages.c2b7;
                        lcSqlstring += Errormessages.c2b8;
                        lcSqlstring += Errormessages.c2b9;
                        lcSqlstring += Errormessages.c2ba;
                        lcSqlstring += Errormessages.c2bb;
                        lcSqlstring += Errormessages.c2bc;
                        lcSqlstring += Errormessages.c2bd;
                        lcSqlstring += Errormessages.c2be;
                        lcSqlstring = lcSqlstring + Errormessages.c2bf + Velmera.gcFirmnumber + Errormessages.c3;
                        lcSqlstring += Errormessages.c2c0;
                        break;
                    case 2:
                        // Case 2 starts from different header fragments (c2c1, c2d4) but shares
                        // c2bd and the closing c2c0 with case 1; the firm number sits between c2c4
                        // and c3.
                        lcSqlstring = Errormessages.c2c1;
                        lcSqlstring += Errormessages.c2d4;
                        lcSqlstring += Errormessages.c2bd;
                        lcSqlstring += Errormessages.c2c3;
                        lcSqlstring = lcSqlstring + Errormessages.c2c4 + Velmera.gcFirmnumber + Errormessages.c3;
                        lcSqlstring += Errormessages.c2c0;
                        break;
                }

                // As above, the adapter on the shared object is replaced and the open connection
                // stays open after Fill.
                Velmera.moDataadapter = new OracleDataAdapter(lcSqlstring, Velmera.gcConn);
                Velmera.moDataadapter.Fill(Loanaluysutmaster);
                Velmera.gcErrormessage = Errormessages.c2b1 + Loanaluysutmaster.Rows.Count;
                return Loanaluysutmaster;
            } catch (Exception aoError)
            {
                var lnLineno = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(aoError.StackTrace, Errormessages.c2b2)) {
                    if (System.Text.RegularExpressions.Regex.Match(aoError.StackTrace, Errormessages.c2b2).Index > 0) {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(aoError.StackTrace.Substring(aoError.StackTrace.IndexOf(Errormessages.c2b3, 0) + 6), @"^\d+").Value, out lnLineno);
                    }
                }

                // Same message format as getSubfamily, naming "getAnalystmaster".
                Velmera.gcErrormessage = Errormessages.c2af + aoError.Message + Environment.NewLine + Errormessages.c2c + System.Reflection.MethodBase.GetCurrentMethod().Name + Errormessages.c2c2 + lnLineno;
                if ((Velmera.gcConn.State == ConnectionState.Open)) {
                    Velmera.gcConn.Close();
                }

                // c2c5 tags this method's entries in the error log.
                Velmera.WriteToErrorLog(Errormessages.c2c5, aoError.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, lcSqlstring);
                return null;
            }
        }
        /// <summary>
        /// Same flow again; lcSqlstring starts empty, so the first += in each case simply sets it.
        /// </summary>
        public DataTable getCouriermaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, Velmera.branomex Velmera)
        {
            string lcSqlstring = string.Empty;
            try
            {
                if ((Velmera.gcConn.State != ConnectionState.Open))
                {
                    Velmera.gcErrormessage = Errormessagedes.c1db;
                    return null;
                }

                if (Environment.Is64BitOperatingSystem == true) { 
                    if (IntPtr.Size != 8) {
                        Velmera.gcErrormessage = Errormessagedes.c4l;
                        if (Velmera.gcConn.State == ConnectionState.Open) { Velmera.gcConn.Close(); }
                        return null;
                    }
                }

                DataTable Loanaluysutmaster = new DataTable();
                // Math.Abs again folds negative selections onto 1 and 2.
                switch (Math.Abs(tnAngleselection))
                {
                    case 1:
                        lcSqlstring += Errormessages.c2c6;
                        lcSqlstring += Errormessages.c2c7;
                        lcSqlstring += Errormessages.c2c8;
                        lcSqlstring += Errormessages.c2c9;
                        lcSqlstring += Errormessages.c2ca;
                        lcSqlstring += Errormessages.c2cb;
                        lcSqlstring += Errormessages.c2cc;
                        lcSqlstring += Errormessages.c2cd;
                        lcSqlstring += Errormessages.c2ce;
                        lcSqlstring += Errormessages.c2cf;
                        lcSqlstring = lcSqlstring + Errormessages.c2d5 + Velmera.gcFirmnumber + Errormessages.c3;
                        lcSqlstring += Errormessages.c2d0;
                        lcSqlstring += Errormessages.c2d6;
                        break;
                    // Case 2 drops fragments c2c8 through c2cd from case 1; both place the firm
                    // number between c2d5 and c3 and close with c2d0 and c2d6.
                    case 2:
                        lcSqlstring += Errormessages.c2c6;
                        lcSqlstring += Errormessages.c2c7;
                        lcSqlstring += Errormessages.c2ce;
                        lcSqlstring += Errormessages.c2cf;
                        lcSqlstring = lcSqlstring + Errormessages.c2d5 + Velmera.gcFirmnumber + Errormessages.c3;
                        lcSqlstring += Errormessages.c2d0;
                        lcSqlstring += Errormessages.c2d6;
                        break;
                }
                Velmera.moDataadapter = new OracleDataAdapter(lcSqlstring, Velmera.gcConn);
                // Fill returns the number of rows it added; the message below reports the table's
                // Rows.Count instead.
                int lnrecs = Velmera.moDataadapter.Fill(Loanaluysutmaster);
                Velmera.gcErrormessage = Errormessages.c2b1 + Loanaluysutmaster.Rows.Count;
                return Loanaluysutmaster;
            } catch (Exception aoError)
            {
                var lnLineno = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(aoError.StackTrace, Errormessages.c2b2)) { 
                    if (System.Text.RegularExpressions.Regex.Match(aoError.StackTrace, Errormessages.c2b2).Index > 0) {
                        // The same line-number extraction as in getSubfamily, with the same
                        // fallback to 0.
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(aoError.StackTrace.Substring(aoError.StackTrace.IndexOf(Errormessages.c2b3, 0) + 6), @"^\d+").Value, out lnLineno);
                    }
                }
                Velmera.gcErrormessage = Errormessages.c2af + aoError.Message + Environment.NewLine + Errormessages.c2c + System.Reflection.MethodBase.GetCurrentMethod().Name + Errormessages.c2c2 + lnLineno;
                if ((Velmera.gcConn.State == ConnectionState.Open)) {
                    Velmera.gcConn.Close();
                }

                // c2d1 tags this method's entries in the error log; the connection has already
                // been closed before the entry is written.
                Velmera.WriteToErrorLog(Errormessages.c2d1, aoError.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, lcSqlstring);
                return null;
            }
        }
    }
}
