/*
 * Loads the active currency rows matching the firm number held on the branomex object into a
 * DataTable, using that object's connection and adapter. The connection must already be open. The
 * outcome goes to gcErrormessage: a row count on success, or an error text with the method name
 * and a stack-trace line number on failure, with null returned.
 */
using System;
using System.Data;
using System.Reflection;
using Velmera;
using Microsoft.VisualBasic;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;

namespace Billdetails
{
    public partial class clientbill
	{
		public clientbill()
		{
		}
		public DataTable getExchangemaster(int tnDatasessionid, string tcDbfalias, branomex lobranomex)
		{
			string lcSql = "";
			DataTable loTable;
			int lnLine;
			try
			{
				if (lobranomex.gcConn.State != ConnectionState.Open)
				{
					lobranomex.gcErrormessage = "Connect to database";
					return null;
				}
				// A 32-bit process on a 64-bit OS is refused, and the connection is closed, before
				// any query runs.
				if (Environment.Is64BitOperatingSystem)
				{
					if (! Environment.Is64BitProcess)
					{
						lobranomex.gcErrormessage = "Start this progarm in 64 bit mode";
						if (lobranomex.gcConn.State == ConnectionState.Open)
						{
							lobranomex.gcConn.Close();
						}
						return null;
					}
				}
				loTable = new DataTable();
				loTable.TableName = "GetExchangecurrency";
				lcSql = "";
				lcSql += "SELECT  CURR_CODE_PK,CURR_EXRNCIES,CURR_LOCCURR,CURR_CURRNCYCONTRCT_NO,";
				lcSql += "CURR_STRTDATE,CURR_EXPRE,CURR_SSPND,CURR_ACTIONFLAG,CURR_UPDATEDDATE";
				lcSql += " FROM CURRENCY ";
				lcSql += "WHERE CURR_SSPND=0 ";  
				lcSql = lcSql + " AND CURR_CODE_PK=:firmnumber";  
				lobranomex.moDataadapter = new OracleDataAdapter(lcSql, lobranomex.gcConn);
				// A null firm number is sent as DBNull, and an equality test against NULL matches
				// no rows.
				lobranomex.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", (object)lobranomex.gcFirmnumber ?? DBNull.Value));
				int lnRcount = lobranomex.moDataadapter.Fill(loTable);
				// Callers read the row count from gcErrormessage, even on success.
				lobranomex.gcErrormessage = "Rows : " + loTable.Rows.Count.ToString();
				return loTable;
			}
			catch(Exception ex)
			{
				lnLine = 0;
				// Without the Multiline option, $ anchors at the end of the whole trace, so only a
				// final "line N" is taken; otherwise lnLine stays 0.
				if (Regex.IsMatch(ex.StackTrace, @"(?<=\bline\s+)\d+(?=\s*$)"))
				{
					if (Microsoft.VisualBasic.Conversion.Val(Regex.Match(ex.StackTrace, @"(?<=\bline\s+)\d+(?=\s*$)").Index.ToString()) > 0)
					{
						lnLine = Convert.ToInt32(Regex.Match(ex.StackTrace, @"(?<=\bline\s+)\d+(?=\s*$)").Value);
					}
				}
				lobranomex.gcErrormessage = "Error occurred : " + ex.Message + Environment.NewLine + " @" + MethodBase.GetCurrentMethod().Name + " @ " + lnLine;
				if (lobranomex.gcConn.State == ConnectionState.Open)
				{
					lobranomex.gcConn.Close();
				}
				// The user id and IP address are joined into one argument, and the failing SQL
				// text is logged with them.
				lobranomex.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, lobranomex.gcErrormessage, lobranomex.gcFirmnumber, lobranomex.gcUserid + lobranomex.gcLoginipaddress, lcSql);
				return null;
			}
		}
	}
}
