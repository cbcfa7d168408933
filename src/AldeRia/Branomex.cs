/*
 * Builds an Oracle SELECT for one of several numbered query shapes against a firm-specific table.
 * It runs the query through an OracleDataAdapter on the caller's already open connection and
 * returns the rows as a DataTable. The method shares state through the passed Velmera.branomex
 * object: it reads its connection and firm number, stores the adapter it creates, and reports the
 * outcome in gcErrormessage. Every failure path returns null and leaves a message there, and
 * exceptions are also written to the error log together with the query text.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Net.Mail;
using System.Net.Mime;
using Chilkat;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using System.Web;
using Velmera;
namespace AldeRia {
	public partial class branomex

	{
		/// <summary>
		/// tnAngleselection picks the query shape by its absolute value. tcMainstring and
		/// tcSubstring are appended as raw SQL text, so callers supply their own WHERE, ORDER BY or
		/// similar clauses already formatted.
		/// </summary>
		public DataTable getcompanylisttable(int tnAngleselection, int tnDatasessionid, string
			tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, Velmera.branomex
			loVelmera)
		{
			string lcQuery = string.Empty;
			DataTable ltResultset;
			int lnErrorlinenumber;
			try {
				// This check runs before anything else because the adapter needs an open
				// connection. On this path the connection is left as it is.
				if (loVelmera.gcConn.State != ConnectionState.Open) {
					loVelmera.gcErrormessage =
						"Connection to database is closed. Create a new connection ...";
					return null;
				}
				// On a 64-bit operating system a 32-bit process is rejected up front, and the
				// connection is closed before returning.
				bool _ = System.Environment.Is64BitOperatingSystem;
				if (_) {
					bool __ = System.Environment.Is64BitProcess;
					if (!__) {
						loVelmera.gcErrormessage = "The Operating System is on 64bit but the ";
						loVelmera.gcErrormessage +=
							"current process is running in a 32bit mode. ";
						loVelmera.gcErrormessage +=
							"Please change the platform on your visual studio solution to x64 ..";
						if (loVelmera.gcConn.State == ConnectionState.Open) {
							loVelmera.gcConn.Close();
						}
						return null;
					}
				}
				 ltResultset = new DataTable();
				// Negative selections map to their positive case, so -98 runs the grouped query of
				// case 98. int.MinValue makes Math.Abs throw an OverflowException, which lands in
				// the catch block. A value with no matching case leaves lcQuery empty.
				int tcAngleselection = Math.Abs(tnAngleselection);
				// These joins of sd3, sd4 and sd8 on EVENT are shared by cases 8 and 13. Case 13
				// adds sd10, sd11 and sd12 after them.
				string lcSdjoins = " INNER JOIN sd3 ON sd3.EVENT = sd2.EVENT INNER JOIN sd4 ON sd4.EVENT = sd2.EVENT INNER JOIN sd8 ON sd8.EVENT = sd2.EVENT ";
				switch (tcAngleselection) {
					case 1:
					case 2:
						lcQuery = "SELECT ";
						lcQuery += "company, ";
						lcQuery += "name ";
						// The table name is the firm number prefixed to MPQ_256 inside double
						// quotes, so with firm number 12 this reads from "12MPQ_256".
						lcQuery = lcQuery + "from \"" + loVelmera.gcFirmnumber + "MPQ_256\" ";
						lcQuery += tcMainstring + tcSubstring;
						break;
					case 3:
					case 9:
						lcQuery = "SELECT ";
						lcQuery += "function ";
						lcQuery = lcQuery + "FROM  \"" + loVelmera.gcFirmnumber + "MPQ_256\" ";
						lcQuery += tcMainstring + tcSubstring;
						break;
					case 4:
						lcQuery = "SELECT ";
						lcQuery += "name ";
						lcQuery = lcQuery + "from \"" + loVelmera.gcFirmnumber + "MPQ_256\" ";
						lcQuery += tcMainstring + tcSubstring;
						break;
					case 5:
						lcQuery = "SELECT ";
						// Double-quoted aliases keep their exact text as DataTable column names,
						// including spaces and symbols such as WDL <>0.
						lcQuery += " STATUS as \"WDL <>0\",";
						lcQuery +=
						" 	FUNCTION,DEPARTMENT,EVENT,date_added AS  \"NEW <= 100\" ";
						lcQuery = lcQuery + "FROM  \"" + loVelmera.gcFirmnumber + "MPQ_256\" ";
						lcQuery += tcMainstring + tcSubstring;
						break;
					case 6:
						lcQuery = "SELECT ";
						lcQuery += " STATUS,FUNCTION,DEPARTMENT ";
						lcQuery = lcQuery + "FROM \"" + loVelmera.gcFirmnumber + "MPQ_256\" ";
						lcQuery += tcMainstring + tcSubstring;
						break;
					case 7:
						lcQuery = "SELECT ";
						lcQuery += "sd2.EVENT,";
						lcQuery += "sd2.FUNCTION,";
						lcQuery += "sd2.DEPARTMENT,";
						lcQuery += "sd2.STATUS,";
						lcQuery += "sd2.date_added ";
						lcQuery = lcQuery + "FROM \"" + loVelmera.gcFirmnumber + "MPQ_256\" sd2 ";
						lcQuery += tcMainstring + tcSubstring;
						break;
					case 8:
						lcQuery = "SELECT ";
						lcQuery += "sd2.EVENT,";
						lcQuery +=
						"sd2.MPQ_256 as \"sd2.DEPARTMENT\",sd2.language,sd2.REPAIR_SITE as \"sd2.LOCATION\",";
						lcQuery += "sd2.STATUS,";
						lcQuery += "src_sd15_tx as \"INSTR\", ";
						lcQuery +=
						 		"LTRIM(RTRIM(SUBSTR(sd3.work_Description,1,128))) as \"sd3.ACTION\", ";
						lcQuery += "sd4.RESPONSIBLE, ";
						lcQuery += "sd8.DUR ";
						string cSelect = lcQuery;
						lcQuery = cSelect + "from \"" + loVelmera.gcFirmnumber + "MPQ_256\" sd2" + lcSdjoins + tcMainstring + tcSubstring;
						break;
					case 10:
						lcQuery = "SELECT ";
						lcQuery += "company, ";
						lcQuery = lcQuery + "sd2.* ";
						lcQuery = lcQuery + "from \"" + loVelmera.gcFirmnumber + "MPQ_256\" sd2";
						// Case 10 appends neither filter string, so it reads every row of the firm
						// table.
						break;
					case 11:
						lcQuery = "SELECT ";
						lcQuery += "company, ";
						lcQuery = lcQuery + "sd2.* ";
						lcQuery = lcQuery + "from \"" + loVelmera.gcFirmnumber + "MPQ_256\" sd2 ";
						lcQuery += tcMainstring + tcSubstring;
						break;
					case 12:
						lcQuery = "SELECT ";
						lcQuery += "company, ";
						lcQuery = lcQuery + "sd2.* ";
						lcQuery = lcQuery + "from \"" + loVelmera.gcFirmnumber + "MPQ_256\" sd2 ";
						lcQuery += tcMainstring + tcSubstring;
						break;
					case 13:
						lcQuery = "SELECT  ";
						lcQuery = lcQuery + "sd2.EVENT,";
						lcQuery = lcQuery + "sd2.MPQ_256 as \"sd2.DEPARTMENT\",";
						lcQuery = lcQuery + "sd2.REPAIR_SITE as \"sd2.ACTUAL\",";
						lcQuery += "sd2.TARGET,";
						lcQuery = lcQuery + "sd2.STATUS as \"sd3.STATUS\",";
						lcQuery = lcQuery + "src_sd15_tx as \"sd3.instr\", ";
						lcQuery += "value_2tx as \"sd3.priority\", ";
						lcQuery += "SUBSTR(sd3.work_Description,1,128) as \"sd3.ACTION\", ";
						lcQuery += "sd4.RESPONSIBLE, SUBSTR(sd4.title,1,128), ";
						lcQuery += "sd2.STATUS,";
						// NOTE_035 is a string literal, identical in every row, not a column.
						lcQuery += "'NOTE_035' as \"sd5.NOTE\",";
						lcQuery = lcQuery + "sd8.DUR as \"DUR\",";
						lcQuery = lcQuery + "sd10.FUNCTION , ";
						lcQuery = lcQuery + "SUBSTR(sd11.question,1,128), ";
						lcQuery = lcQuery + "sd12.REMARK ";
						lcQuery = lcQuery + "FROM  \"" + loVelmera.gcFirmnumber + "MPQ_256\" sd2" + lcSdjoins + "INNER JOIN sd10 ON sd10.EVENT = sd2.EVENT INNER JOIN sd11 ON sd11.EVENT = sd2.EVENT INNER JOIN sd12 ON sd12.EVENT = sd2.EVENT " + tcMainstring + tcSubstring;
						break;
					case 98:
						lcQuery = "SELECT ";
						lcQuery += "sd2.EVENT, ";
						lcQuery += "sd2.FUNCTION, ";
						lcQuery += "max(sd7.ACCOUNT) as \"sd7.[1]Restype\", ";
						lcQuery += "sd7.\"DATE\", ";
						lcQuery += "SUM(sd7.AMOUNT) as \"sd7.[1]Total\", ";
						// The CASE maps Stems to 1 and Plugs to 2; any other val_1tx yields NULL.
						lcQuery += "case val_1tx When 'Stems' Then 1 When 'Plugs' Then 2 End,";
						lcQuery += "sd7.ACCOUNT " ;
						lcQuery = lcQuery + "from \"" + loVelmera.gcFirmnumber + "MPQ_256\" sd2";
						lcQuery += " INNER JOIN sd7 ON sd7.EVENT = sd2.EVENT CROSS JOIN Projects ";
						lcQuery += "WHERE ";
						lcQuery += "inventory is null ";
						// function is compared with the firm table name as a text literal. The
						// BETWEEN bounds come only from tcMainstring, so it must hold both bounds
						// joined by AND. GROUP BY follows, and tcSubstring comes last.
						lcQuery = lcQuery + "and function = '" + loVelmera.gcFirmnumber + "MPQ_256";
						lcQuery += "' and questions Between";
						lcQuery = lcQuery + " " + tcMainstring + " group by sd2.EVENT, sd2.FUNCTION, sd7.\"DATE\", val_1tx, sd7.ACCOUNT " + tcSubstring;
						break;
					case 99:
						lcQuery = "SELECT ";
						lcQuery += "sd2.EVENT, ";
						lcQuery += "sd2.FUNCTION, ";
						lcQuery += "sd7.ACCOUNT as \"sd7.ACCOUNT\", ";
						lcQuery += "sd7.\"DATE\", ";
						lcQuery += "sd7.EFFORT as \"sd7.EFFORT\", ";
						lcQuery += "case val_1tx When 'Stems' Then 1 When 'Plugs' Then 2 End as \"sd7.SORT\", ";
						lcQuery += "sd7.AMOUNT " ;
						lcQuery = lcQuery + "from \"" + loVelmera.gcFirmnumber + "MPQ_256\" sd2";
						lcQuery += " INNER JOIN sd7 ";
						lcQuery += "ON sd7.EVENT = sd2.EVENT ";
						lcQuery += " CROSS JOIN Projects ";
						lcQuery += "WHERE ";
						lcQuery += "inventory is null ";
						lcQuery = lcQuery + "and function = '" + loVelmera.gcFirmnumber + "MPQ_256";
						lcQuery += "' and questions Between";
						// This is the ungrouped form of case 98: one row per sd7 entry, with
						// tcSubstring placed directly after the BETWEEN bounds.
						lcQuery = lcQuery + " " + tcMainstring + " " + tcSubstring;
						break;
				}
				// The adapter stays reachable through loVelmera.moDataadapter after the method
				// returns. Because the connection is already open, Fill leaves it open.
				loVelmera.moDataadapter = new OracleDataAdapter(lcQuery, loVelmera.gcConn);
				loVelmera.moDataadapter.Fill(ltResultset);
				// On success this field holds a row count rather than an error, for example
				// "Number of rows returned: 0" for an empty result.
				loVelmera.gcErrormessage = "Number of rows returned: " + ltResultset.Rows.Count;
				return ltResultset;
			} catch (Exception moError) {
				 lnErrorlinenumber = 0;
				// The line number is read from a ":line N" fragment in the stack trace text.
				// Without such a fragment, lnErrorlinenumber stays 0.
				if (Regex.IsMatch(moError.StackTrace, @":line\s\d+")) {
					if (Microsoft.VisualBasic.Conversion.Val(
						Regex.Match(moError.StackTrace, @":line\s\d+").Index)
						> 0) {
						int.TryParse(Regex.Match(moError.StackTrace,
							@":line (\d+)").Groups[1].Value, out lnErrorlinenumber);
					}
				}
				loVelmera.gcErrormessage = "Arrgh, something went wrong ..." + " " +
					moError.Message + Environment.NewLine + "The error occured in " +
					MethodBase.GetCurrentMethod().Name + " The error occured on line number " + lnErrorlinenumber;
				// Closing here means later calls fail the open-state check until the caller
				// reconnects.
				if (loVelmera.gcConn.State == ConnectionState.Open) {
					loVelmera.gcConn.Close();
				}
				// The user id and login IP address are concatenated into one argument. lcQuery is
				// whatever was built before the failure, and it is empty if no case ran.
				loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, moError.StackTrace,
					loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress,
					lcQuery);
				return null;
			}
		}
	}
} 
