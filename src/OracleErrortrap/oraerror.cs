/*
 * Translates a raw database or driver error message into a short category text, which it stores in
 * the gcErrormessage field of the shared branomex object passed in. Messages containing "ORA-" go
 * through an ordered chain of substring tests, and the first group that matches sets the text.
 * Every other message gets a generic text. Two cases are also written to the LDORAERRORLOG log
 * through WriteToErrorLog: connection failures, and exceptions raised while translating. On such
 * an exception the handler also builds a failure message and closes the shared gcConn connection
 * if it is open.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using Velmera;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
namespace OracleErrortrap
{
	public static class oraerror
	{
		/// <summary>
		/// Returns nothing. The result is the new value of lobranomex.gcErrormessage, which is
		/// overwritten on every path, including the exception path. A null tcErrormessage makes the
		/// first IndexOf throw, so that case ends in the catch block.
		/// </summary>
		public static void Oraclegenericerror(string tcErrormessage, branomex lobranomex)
		{
			try
			{
				// Any occurrence counts, not only a prefix. For example, "OLE DB: ORA-00942:
				// table..." takes this branch because IndexOf finds "ORA-" at position 7.
				if (tcErrormessage.IndexOf("ORA-") >= 0)
				{
					// Groups are tested top to bottom and the first hit wins, so a code listed in
					// several groups gets the earliest group's text. For example, "ORA-01722:"
					// yields the SQL text rather than the internal-code text further down. Codes
					// listed with a trailing colon or message words match only messages carrying
					// that exact form.
					if (tcErrormessage.IndexOf("ORA-01012: not logged on") >= 0 || tcErrormessage.IndexOf("ORA-01017:") >= 0 || tcErrormessage.IndexOf("ORA-01027:") >= 0 || tcErrormessage.IndexOf("ORA-12154:") >= 0 || tcErrormessage.IndexOf("ORA-12154:") >= 0 || tcErrormessage.IndexOf("ORA-12557:") >= 0 || tcErrormessage.IndexOf("ORA-12560:") >= 0 || tcErrormessage.IndexOf("ORA-12560:") >= 0 || tcErrormessage.IndexOf("ORA-12571:") >= 0 || tcErrormessage.IndexOf("ORA-24338:") >= 0 || tcErrormessage.IndexOf("ORA-12170: TNS:Connect") >= 0 || tcErrormessage.IndexOf("ORA-00035:") >= 0 || tcErrormessage.IndexOf("ORA-01012:") >= 0 || tcErrormessage.IndexOf("ORA-04031: unable to allocate") >= 0 || tcErrormessage.IndexOf("ORA-12518:") >= 0 || tcErrormessage.IndexOf("ORA-01013:") >= 0 || tcErrormessage.IndexOf("ORA-12518:") >= 0 || tcErrormessage.IndexOf("ORA-12638:") >= 0)
					{
						lobranomex.gcErrormessage = "Failure To Connect to Data Source (ORA11)";
						// This branch passes the original message to the log. All the other ORA-
						// categories only set gcErrormessage.
						lobranomex.WriteToErrorLog("LDORAERRORLOG", tcErrormessage, lobranomex.gcErrormessage, lobranomex.gcFirmnumber, "", "");
					}
					else if (tcErrormessage.IndexOf("ORA-00932:") >= 0 || tcErrormessage.IndexOf("ORA-00942:") >= 0 || tcErrormessage.IndexOf("ORA-01789:") >= 0 || tcErrormessage.IndexOf("ORA-00905:") >= 0 || tcErrormessage.IndexOf("ORA-02003:") >= 0 || tcErrormessage.IndexOf("ORA-02002:") >= 0 || tcErrormessage.IndexOf("ORA-01722:") >= 0 || tcErrormessage.IndexOf("ORA-01796:") >= 0 || tcErrormessage.IndexOf("ORA-00936:") >= 0 || tcErrormessage.IndexOf("ORA-00911:") >= 0 || tcErrormessage.IndexOf("ORA-02091:") >= 0 || tcErrormessage.IndexOf("ORA-00918:") >= 0 || tcErrormessage.IndexOf("ORA-00913:") >= 0 || tcErrormessage.IndexOf("ORA-01843:") >= 0 || tcErrormessage.IndexOf("ORA-00928:") >= 0 || tcErrormessage.IndexOf("ORA-00923:") >= 0 || tcErrormessage.IndexOf("ORA-01747:") >= 0 || tcErrormessage.IndexOf("ORA-00906:") >= 0 || tcErrormessage.IndexOf("ORA-00917:") >= 0 || tcErrormessage.IndexOf("ORA-00933:") >= 0 || tcErrormessage.IndexOf("ORA-00903:") >= 0 || tcErrormessage.IndexOf("ORA-00907:") >= 0 || tcErrormessage.IndexOf("ORA-00926:") >= 0 || tcErrormessage.IndexOf("ORA-00971:") >= 0 || tcErrormessage.IndexOf("ORA-01760:") >= 0 || tcErrormessage.IndexOf("ORA-00922:") >= 0 || tcErrormessage.IndexOf("ORA-00925:") >= 0 || tcErrormessage.IndexOf("ORA-00915:") >= 0 || tcErrormessage.IndexOf("ORA-0098932:") >= 0 || tcErrormessage.IndexOf("ORA-00934:") >= 0 || tcErrormessage.IndexOf("ORA-01740:") >= 0 || tcErrormessage.IndexOf("ORA-00970:") >= 0 || tcErrormessage.IndexOf("ORA-00979:") >= 0 || tcErrormessage.IndexOf("ORA-00918:") >= 0 || tcErrormessage.IndexOf("ORA-00954:") >= 0 || tcErrormessage.IndexOf("ORA-00900:") >= 0 || tcErrormessage.IndexOf("ORA-00902:") >= 0 || tcErrormessage.IndexOf("ORA-00904:") >= 0 || tcErrormessage.IndexOf("ORA-00972:") >= 0 || tcErrormessage.IndexOf("ORA-02289:") >= 0)
					{
						lobranomex.gcErrormessage = "Invalid SQL Statement (ORA21)";
					}
					else if (tcErrormessage.IndexOf("ORA-12537:") >= 0 || tcErrormessage.IndexOf("ORA-00976:") >= 0 || tcErrormessage.IndexOf("ORA-00937:") >= 0 || tcErrormessage.IndexOf("ORA-00054:") >= 0 || tcErrormessage.IndexOf("ORA-00051:") >= 0)
					{
						lobranomex.gcErrormessage = "Oracle Tablespace Issue (ORA31)";
					}
					else if (tcErrormessage.IndexOf("ORA-00059: maximum number of DB_FILES exceeded") >= 0)
					{
						lobranomex.gcErrormessage = "Oracle Datafile Issue (ORA41)";
					}
					else if (tcErrormessage.IndexOf("ORA-06550") >= 0 || tcErrormessage.IndexOf("ORA-06512:") >= 0 || tcErrormessage.IndexOf("ORA-06502:") >= 0 || tcErrormessage.IndexOf("ORA-06501:") >= 0 || tcErrormessage.IndexOf("ORA-01858:") >= 0 || tcErrormessage.IndexOf("ORA-01841:") >= 0 || tcErrormessage.IndexOf("ORA-01861:") >= 0 || tcErrormessage.IndexOf("ORA-01830:") >= 0 || tcErrormessage.IndexOf("ORA-01655:") >= 0 || tcErrormessage.IndexOf("ORA-01841:") >= 0 || tcErrormessage.IndexOf("ORA-01731:") >= 0 || tcErrormessage.IndexOf("ORA-04063:") >= 0 || tcErrormessage.IndexOf("ORA-01722:") >= 0 || tcErrormessage.IndexOf("ORA-01655:") >= 0 || tcErrormessage.IndexOf("ORA-01847:") >= 0 || tcErrormessage.IndexOf("ORA-01400:") >= 0 || tcErrormessage.IndexOf("ORA-12702:") >= 0 || tcErrormessage.IndexOf("ORA-00604:") >= 0 || tcErrormessage.IndexOf("ORA-29285:") >= 0 || tcErrormessage.IndexOf("ORA-01401:") >= 0 || tcErrormessage.IndexOf("ORA-01407:") >= 0 || tcErrormessage.IndexOf("ORA-01840:") >= 0)
					{
						lobranomex.gcErrormessage = "Interal Code Issue (ORA51)";
					}
					else if (tcErrormessage.IndexOf("7211") >= 0)
					{
						// Matches "7211" anywhere in the message, including inside other digits or
						// text, as long as no earlier group matched.
						lobranomex.gcErrormessage = "IC7211 (Crystal Reports) (ORA52)";
					}
					else if (tcErrormessage.IndexOf("ORA-12500: TNS") >= 0 || tcErrormessage.IndexOf("ORA-12536:") >= 0)
					{
						lobranomex.gcErrormessage = "Connection is Rejected (ORA61)";
					}
					else if (tcErrormessage.IndexOf("ORA-19809: error exceeded limit of") >= 0 || tcErrormessage.IndexOf("ORA-01555:") >= 0 || tcErrormessage.IndexOf("ORA-30036:") >= 0 || tcErrormessage.IndexOf("ORA-01652:") >= 0 || tcErrormessage.IndexOf("ORA-08103:") >= 0 || tcErrormessage.IndexOf("ORA-01578:") >= 0 || tcErrormessage.IndexOf("ORA-09100:") >= 0 || tcErrormessage.IndexOf("ORA-28516") >= 0 || tcErrormessage.IndexOf("ORA-19809:") >= 0 || tcErrormessage.IndexOf("ORA-01410:") >= 0)
					{
						lobranomex.gcErrormessage = "Tablespace Full (ORA71)";
					}
					else if (tcErrormessage.IndexOf("ORA-28000:") >= 0)
					{
						lobranomex.gcErrormessage = "Account is Locked (ORA81)";
					}
					else if (tcErrormessage.IndexOf("ORA-00198: missing LOG_ARCHIVE_DEST parameter") >= 0 || tcErrormessage.IndexOf("ORA-00257: archiver error. Connect") >= 0 || tcErrormessage.IndexOf("ORA-01033:") >= 0 || tcErrormessage.IndexOf("ORA-19502") >= 0 || tcErrormessage.IndexOf("ORA-16014") >= 0 || tcErrormessage.IndexOf("ORA-00235:") >= 0 || tcErrormessage.IndexOf("ORA-16038") >= 0 || tcErrormessage.IndexOf("ORA-00245:") >= 0 || tcErrormessage.IndexOf("ORA-12514") >= 0)
					{
						// Only the exact archiver wording of ORA-00257 matches here. Other
						// ORA-00257 messages fall through to the server-error group below.
						lobranomex.gcErrormessage = "Oracle DB Issue (ORA91)";
					}
					else if (tcErrormessage.IndexOf("ORA-00911: invalid character") >= 0 || tcErrormessage.IndexOf("ORA-01722") >= 0 || tcErrormessage.IndexOf("ORA-00979") >= 0)
					{
						// Messages with "ORA-00911:", "ORA-01722:" or "ORA-00979:" are already
						// taken by the SQL group. So this branch only sees forms of these codes
						// without the colon.
						lobranomex.gcErrormessage = "Invalid Character (ORA211)";
					}
					else if (tcErrormessage.IndexOf("ORA-00070:") >= 0 || tcErrormessage.IndexOf("ORA-04997") >= 0)
					{
						lobranomex.gcErrormessage = "Unable to get DB Trace (ORA221)";
					}
					else if (tcErrormessage.IndexOf("ORA-04045") >= 0)
					{
						lobranomex.gcErrormessage = "Invalidate Stored Procedure (ORA231)";
					}
					else if (tcErrormessage.IndexOf("ORA-00284") >= 0 || tcErrormessage.IndexOf("ORA-00020") >= 0 || tcErrormessage.IndexOf("ORA-00038") >= 0 || tcErrormessage.IndexOf("ORA-00019") >= 0 || tcErrormessage.IndexOf("ORA-00036") >= 0 || tcErrormessage.IndexOf("ORA-00257") >= 0 || tcErrormessage.IndexOf("ORA-02093") >= 0 || tcErrormessage.IndexOf("ORA-30006") >= 0 || tcErrormessage.IndexOf("ORA-02020") >= 0 || tcErrormessage.IndexOf("ORA-00807") >= 0 || tcErrormessage.IndexOf("ORA-00018") >= 0 || tcErrormessage.IndexOf("ORA-01000") >= 0 || tcErrormessage.IndexOf("ORA-00060") >= 0 || tcErrormessage.IndexOf("ORA-19511") >= 0 || tcErrormessage.IndexOf("ORA-10111") >= 0 || tcErrormessage.IndexOf("ORA-00311") >= 0 || tcErrormessage.IndexOf("ORA-16014:") >= 0 || tcErrormessage.IndexOf("ORA-19504") >= 0 || tcErrormessage.IndexOf("ORA-02019") >= 0 || tcErrormessage.IndexOf("ORA-02068") >= 0 || tcErrormessage.IndexOf("ORA-03113") >= 0 || tcErrormessage.IndexOf("ORA-01113") >= 0 || tcErrormessage.IndexOf("ORA-02311") >= 0 || tcErrormessage.IndexOf("ORA-00952") >= 0 || tcErrormessage.IndexOf("ORA-00955") >= 0 || tcErrormessage.IndexOf("ORA-01507") >= 0 || tcErrormessage.IndexOf("ORA-00031") >= 0)
					{
						// Codes here have no colon, so any message containing the code text
						// matches, whatever follows it.
						lobranomex.gcErrormessage = "Database Server Error";
					}
					else if (tcErrormessage.IndexOf("ORA-02063") >= 0 || tcErrormessage.IndexOf("ORA-01861") >= 0 || tcErrormessage.IndexOf("ORA-06525") >= 0 || tcErrormessage.IndexOf("DPA-30034") >= 0 || tcErrormessage.IndexOf("DPA-30044") >= 0 || tcErrormessage.IndexOf("ORA-01013") >= 0 || tcErrormessage.IndexOf("ORA-01005") >= 0)
					{
						// The colon forms of ORA-01861 and ORA-01013 are caught by earlier groups,
						// so here only their colon-less forms match. The DPA- codes are searched
						// only in messages that also contain "ORA-", because the whole chain sits
						// inside that test.
						lobranomex.gcErrormessage = "System Error";
					}
					else
					{
						// Unrecognised ORA- codes keep the full raw message after the prefix, so
						// the stored text can be long.
						lobranomex.gcErrormessage = "System Error : " + tcErrormessage;
					}
				}
				else
				{
					// Non-Oracle path. These tests use > 0, so driver text at index 0 is not
					// recognised and falls to the final else. The second substring contains the
					// first, so the pair is met only when the numbered form is present.
					if (tcErrormessage.IndexOf("ODBC Microsoft Access Driver] Query is too complex.") > 0 && tcErrormessage.IndexOf("ODBC Microsoft Access Driver] Query is too complex. (#-2147217900)") > 0)
					{
						lobranomex.gcErrormessage = "ODBC Microsoft Access Driver] Query is too complex";
					}
					else if (tcErrormessage.IndexOf("ODBC DELL Uru2592 Driver]") > 0)
					{
						// Produces the same text as the final else, so this driver match does not
						// change the result.
						lobranomex.gcErrormessage = "System Error : " + tcErrormessage;
					}
					else
					{
						lobranomex.gcErrormessage = "System Error : " + tcErrormessage;
					}
				}
			}
			catch (Exception ex)
			{
				// Stays empty unless the stack trace contains "ldfunctions" after its first
				// character.
				string text = string.Empty;
				if (Regex.IsMatch(ex.StackTrace, "ldfunctions"))
				{
					if (Regex.Match(ex.StackTrace, "ldfunctions").Index > 0)
					{
						// Starts six characters past the match, so the location begins with
						// "tions" and runs to the end of the stack trace. For example, a match at
						// index 40 gives the substring from index 46.
						text = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("ldfunctions", 0) + 6));
					}
				}
				// GetCurrentMethod returns this method, so the message reads "... in event :
				// Oraclegenericerror at location" followed directly by text, with no space between
				// them.
				lobranomex.gcErrormessage = string.Concat(new string[]
				{
					"File Operation Failure: ",
					ex.Message,
					Environment.NewLine,
					"  in event : ",
					MethodBase.GetCurrentMethod().Name,
					" at location",
					text
				});
				// Unlike the connection branch, this logs the exception's stack trace rather than
				// the original database message.
				lobranomex.WriteToErrorLog("LDORAERRORLOG", ex.StackTrace, lobranomex.gcErrormessage, lobranomex.gcFirmnumber, "", "");
				// This runs only on the exception path. gcConn must be non-null here, otherwise
				// this line throws out of the catch block.
				if (lobranomex.gcConn.State == ConnectionState.Open)
				{
					lobranomex.gcConn.Close();
				}
			}
		}
	}
}
