/*
 * Reads per-branch security settings for one firm from Oracle and returns them as a table, using
 * the connection, adapter and message fields held on the passed Velmera.branomex object.
 * Branchsecurity first checks that the connection is open and that a 64-bit operating system is
 * running a 64-bit process. It then fills a table from a parameterised query over ldmemosecurity
 * and the two default tables. Outcomes are reported through gcErrormessage, with a null return on
 * failure, and the connection is closed on every path after the open check.
 */
namespace AldeRia
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text.RegularExpressions;
    using Oracle.ManagedDataAccess.Client;
    #pragma warning disable 1591       

    public partial class branomex
    {
        /// <summary>
        /// Expects loVelmera.gcConn to be opened by the caller; when it is not, this returns null
        /// and leaves the connection as it is.
        /// </summary>
        public DataTable Branchsecurity(string tcfirmnumber, string tcUserId, Velmera.branomex loVelmera)
        {
            string vcsqlcommand = null;
            DataTable dtItems;
            string vcmodulename;
           
            try
            {
                dtItems = new DataTable();
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Connection to SQL server is not open";
                    return null;
                }
                //=============================
                // Compatibility and Platform check
                //=============================
                if (Environment.Is64BitOperatingSystem == true)
                {
                    // Only a 64-bit operating system running a 32-bit process is refused; a 32-bit
                    // operating system passes this check.
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Operating System is 64 bit but process is not 64 bit";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        { loVelmera.gcConn.Close(); }
                        return null;
                    }
                }
                //=====================================================
                // Process
                //=====================================================
                vcsqlcommand = String.Empty;
                vcsqlcommand = "Select LdMemosecurity.*,";
                vcsqlcommand = vcsqlcommand + " cBranch1,cBranch2,cBranch3,cBranch4,cBranch5,cBranch6,";
                vcsqlcommand = vcsqlcommand + "cBranch7,cBranch8,cBranch9,cBranch10,cBranch11,cBranch12,";
                vcsqlcommand = vcsqlcommand + "Branch1,Branch2,Branch3,Branch4,Branch5,Branch6,Branch7,";
                vcsqlcommand = vcsqlcommand + "Branch8,Branch9,Branch10,Branch11,Branch12,";
                vcsqlcommand = vcsqlcommand + "ckbranch1,ckbranch2,ckbranch3,ckbranch4,ckbranch5,ckbranch6,ckbranch7,";
                vcsqlcommand = vcsqlcommand + "ckbranch8,ckbranch9,ckbranch10,ckbranch11,ckbranch12,cBranch13,Branch13,cBranch14,Branch14,ckBranch13,ckBranch14";
                // Memosecurity rows are matched to lddefault2 by memo server and database, while
                // lddefault only supplies the firm filter.
                vcsqlcommand = vcsqlcommand + " from ldsystem.ldmemosecurity,ldsystem.lddefault,ldsystem.lddefault2 where ";
                vcsqlcommand = vcsqlcommand + " lddefault.cFirmnumber=:pFirmnumber AND ";
                vcsqlcommand = vcsqlcommand + " lddefault2.cMemoserver = ldmemosecurity.cMemoserver AND ";
                vcsqlcommand = vcsqlcommand + " lddefault2.cDatabase = ldmemosecurity.cDatabase ";
                    
                loVelmera.moDataadapter = new OracleDataAdapter(vcsqlcommand, loVelmera.gcConn);
                // A null firm number is bound as DBNull, and because equality with NULL is never
                // true, the query then returns no rows.
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pFirmnumber", (object)tcfirmnumber ?? DBNull.Value));
                int i = loVelmera.moDataadapter.Fill(dtItems);

                dtItems.TableName = "branch";
                // Success is also reported through gcErrormessage, for example "ok. Number of
                // records returned = 3" for three rows.
                loVelmera.gcErrormessage = "ok. Number of records returned = " + dtItems.Rows.Count.ToString();
                if (loVelmera.gcConn.State == ConnectionState.Open)
                { loVelmera.gcConn.Close(); }
                return dtItems.DefaultView.ToTable();

            }
            catch (Exception poErr)
            {
                vcmodulename = string.Empty;
                // The module part is the stack trace text from six characters after the first
                // "AldeRia", taken only when that match is not at position zero; otherwise it
                // stays empty.
                if (Regex.IsMatch(poErr.StackTrace, "AldeRia"))
                {
                    if (Regex.Match(poErr.StackTrace, "AldeRia").Index > 0)
                    { vcmodulename = Convert.ToString(poErr.StackTrace.Substring(poErr.StackTrace.IndexOf("AldeRia", 0) + 6)); }
                }
                loVelmera.gcErrormessage = "Error on Branchsecurity: " + poErr.Message + Environment.NewLine + " Method: " + MethodBase.GetCurrentMethod().Name + " : " + vcmodulename;
                // The SQL text is logged with the error, and it is still null when the failure
                // happened before the query was built.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, poErr.StackTrace, loVelmera.gcErrormessage, "", "", vcsqlcommand);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                { loVelmera.gcConn.Close(); }
                return null;
            }
        }
    }
}
