/*
 * Looks up the exchange code of one trading terminal of the session's firm in SETT_TERMINAL_MST,
 * using the session's open connection and firm number. An unknown terminal gives an empty string
 * and a failure gives null.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace Velmera
{
    public partial class branomex
    {
        /// <summary>The exchange code of a trading terminal of the firm (empty when the terminal is unknown).</summary>
        public string getStockexchangecode(string tcTerminalid)
        {
            string lcSql = "SELECT EXCHANGE_CODE FROM SETT_TERMINAL_MST WHERE FIRM_NUMBER = :FIRM_NUMBER AND TERMINAL_ID = :TERMINAL_ID";
            try
            {
                OracleCommand loCommand = new OracleCommand(lcSql, gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("FIRM_NUMBER", gcFirmnumber);
                // A null terminal id is bound as an empty string, and surrounding spaces are
                // trimmed.
                loCommand.Parameters.Add("TERMINAL_ID", (tcTerminalid ?? string.Empty).Trim());
                // When no row matches, ExecuteScalar gives null and Convert.ToString turns it into
                // "", which is how an unknown terminal becomes empty.
                return Convert.ToString(loCommand.ExecuteScalar()).Trim();
            }
            catch (Exception loError)
            {
                gcErrormessage = "Exchange of terminal " + tcTerminalid + " not found: " + loError.Message;
                // Closes the shared connection, so the caller must reopen it before its next
                // query.
                if (gcConn.State == ConnectionState.Open) gcConn.Close();
                WriteToErrorLog("getStockexchangecode", loError.StackTrace, gcErrormessage, gcFirmnumber, gcUserid + gcLoginipaddress, lcSql);
                return null;
            }
        }
    }
}
