/*
 * Reads the logged-in firm's book types from BOOKTYPEMASTER into a DataTable through the session
 * object passed as loVelmera. That object supplies the open connection, the firm number and the
 * error log, and it receives the status text in gcErrormessage. The caller must open
 * loVelmera.gcConn beforehand. A closed connection, or a 32-bit process on a 64-bit system, gives
 * null. On success gcErrormessage reads "OK" plus the row count. On failure the connection is
 * closed, the error is logged and null is returned.
 */
namespace AldeRia
{
    using System;
    using System.Data;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using Oracle.ManagedDataAccess.Client;

    public partial class branomex
    {
        /// <summary>
        /// The firm's book types from the book type master; tcMainstring narrows them (e.g. " AND BOOKTYPEMASTER.BOOKTYPECODE = 'RL' ").
        /// tnOrder 1 orders them by code, any other value by description.
        /// </summary>
        public DataTable getbooktypelookup(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, int tnOrder, Velmera.branomex loVelmera)
        {
            string lcSqlstring = string.Empty;
            try
            {
                // Nothing here opens the connection, so a connection the caller has not opened, or
                // one that an earlier failure closed, ends the call at this check.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "ADO.NET connection failed. restart the!....";
                    return null;
                }
                // The connection is also closed on this path, so the next call stops at the state
                // check until the caller reopens it.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loVelmera.gcErrormessage = "Application platform (x86/x64)  mismatched...";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                DataTable loDatatable = new DataTable();
                lcSqlstring = "SELECT BOOKTYPEMASTER.EXCHANGECODE, BOOKTYPEMASTER.BOOKTYPECODE, BOOKTYPEMASTER.DESCRIPTION, BOOKTYPEMASTER.SHORTNAME";
                // tcMainstring and tcSubstring are pasted in verbatim after the bound firm number,
                // so each must be empty or start with its own connector, such as " AND ...". Only
                // :FIRMNUMBER is a bind variable.
                lcSqlstring += " FROM BOOKTYPEMASTER WHERE BOOKTYPEMASTER.FIRMNUMBER = :FIRMNUMBER " + tcMainstring + tcSubstring;
                lcSqlstring += tnOrder == 1 ? " ORDER BY BOOKTYPEMASTER.BOOKTYPECODE" : " ORDER BY BOOKTYPEMASTER.DESCRIPTION";
                OracleCommand loCommand = new OracleCommand(lcSqlstring, loVelmera.gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("FIRMNUMBER", loVelmera.gcFirmnumber);
                // The adapter is stored on the session object, replacing the one left by any
                // earlier lookup.
                loVelmera.moDataadapter = new OracleDataAdapter(loCommand);
                loVelmera.moDataadapter.Fill(loDatatable);
                loVelmera.gcErrormessage = "OK " + loDatatable.Rows.Count;
                return loDatatable;
            }
            catch (Exception loException)
            {
                int lnNumber = 0;
                if (Regex.IsMatch(loException.StackTrace, @":line \d+"))
                {
                    lnNumber = Convert.ToInt32(Regex.Match(loException.StackTrace, @":line (\d+)").Groups[1].Value);
                }
                loVelmera.gcErrormessage = "ADO.NET error encountered.." + loException.Message + Environment.NewLine + " in : " + MethodBase.GetCurrentMethod().Name + " at line: " + lnNumber;
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The logged user field is the user id and login IP joined with no separator.
                // lcSqlstring is still empty if the failure came before the query text was built.
                loVelmera.WriteToErrorLog("Application Error", loException.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlstring);
                return null;
            }
        }
    }
}
