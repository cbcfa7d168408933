/*
 * Loads master lists from an Oracle database into DataTables for the partial class branomex, and
 * each method works through one Velmera.branomex state object that holds the connection, firm
 * number, branch settings, data adapter and the last status message. Each method first checks that
 * gcConn is open and that the process is 64-bit. It then builds a SELECT by string concatenation,
 * limited to rows whose entryst is not 'd' and to the firm number in gcFirmnumber, and fills a new
 * DataTable through an OracleDataAdapter stored in moDataadapter. On success gcErrormessage holds
 * a row-count message; on an exception it holds an error text with a line number taken from the
 * stack trace, the failure is sent to WriteToErrorLog, gcConn is closed if open, and null is
 * returned. Callers must open gcConn before a call and read gcErrormessage after a null result.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using Chilkat;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ldmasters
{
    public partial class branomex
    {

        /// <summary>
        /// Returns the non-deleted pledge master rows for the firm, ordered by pledge date, with
        /// PLEDGENO cast to varchar(1000); only loVelmera affects the result.
        /// </summary>
        public DataTable getPledgeemaster( int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera )
		{
			string lcSqlcmd1 = string.Empty;
			DataTable dt;
			string lcStackTrace;
			try
			{
				// Returns null without touching the connection, so the caller has to open gcConn
				// and retry.
				if ( loVelmera.gcConn.State != ConnectionState.Open )
				{
					loVelmera.gcErrormessage = "Parameter issue";
					return null;
				}

				// A 32-bit process on a 64-bit OS is refused, and the connection is closed here,
				// so it must be reopened before any further call.
				if ( Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false )
				{
					loVelmera.gcErrormessage = "Program should run on 64bit mode, please contact in-house IT admin";
					if ( loVelmera.gcConn.State == ConnectionState.Open )
						loVelmera.gcConn.Close();
					return null;
				}

				dt = new DataTable();

				lcSqlcmd1 = "select fnpledgemasterid,";
				lcSqlcmd1 = lcSqlcmd1 + "pledgedt,";
				lcSqlcmd1 = lcSqlcmd1 + "custmasterid,";
				lcSqlcmd1 = lcSqlcmd1 + "status,";
				lcSqlcmd1 = lcSqlcmd1 + "entryby, entryst,CAST(PLEDGENO AS varchar(1000)) PLEDGENO from fnpledgemaster ";

				// The firm number is spliced into the SQL text as it stands, so gcFirmnumber must
				// already be a value Oracle accepts after the equals sign.
				lcSqlcmd1 = lcSqlcmd1 + " where  fnpledgemaster.entryst!='d' and firmnumber = " + loVelmera.gcFirmnumber + "";

				lcSqlcmd1 = lcSqlcmd1 + " order by ";
				lcSqlcmd1 = lcSqlcmd1 + "fnpledgemaster.pledgedt";


				loVelmera.moDataadapter = new OracleDataAdapter( lcSqlcmd1, loVelmera.gcConn );

				// Fill's return count is kept in rec, but the status message is built from
				// dt.Rows.Count; the connection stays open after a successful fill.
				int rec = loVelmera.moDataadapter.Fill( dt );
				loVelmera.gcErrormessage = "Total number of rows fetched " + dt.Rows.Count.ToString();
				return dt;
			}
			catch( System.Exception excep )
			{
				lcStackTrace = string.Empty;
				if( Regex.IsMatch( excep.StackTrace, "line" ) )
				{
					if( Regex.Match( excep.StackTrace, "line" ).Index > 0 )
						lcStackTrace = Convert.ToString( excep.StackTrace.Substring( excep.StackTrace.IndexOf("line",0)+5) );
				}
				loVelmera.gcErrormessage = "Error - " + excep.Message + Environment.NewLine + "At " + MethodBase.GetCurrentMethod().Name + "() hit line " + lcStackTrace ;

				// The SQL text is logged with the error; it is still empty if the failure came
				// before the command was built.
				loVelmera.WriteToErrorLog( "72505.Masters.branomex.getrelationshipemaster()", excep.StackTrace, loVelmera.gcErrormessage,loVelmera.gcFirmnumber, "1812", lcSqlcmd1);

				if ( loVelmera.gcConn.State == ConnectionState.Open )
					loVelmera.gcConn.Close();

				return null;
			}
		}




		/// <summary>
		/// Returns non-deleted products for the firm with their stock codes by joining stockmaster
		/// to prodmaster on prodmasterid, and the caller's text can add filters or ordering.
		/// </summary>
		public DataTable getProductmaster( int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera )
		{
			DataTable dt = new DataTable();
			string lcSqlcmd = string.Empty;
			string lcStackTrace;
			try
			{
				if ( loVelmera.gcConn.State != ConnectionState.Open )
				{
					loVelmera.gcErrormessage = "Parameter issue";
					return null;
				}

				if ( Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false )
				{
					loVelmera.gcErrormessage = "Program should run on 64bit mode, please contact in-house IT admin";
					if ( loVelmera.gcConn.State == ConnectionState.Open )
						loVelmera.gcConn.Close();
					return null;
				}

				lcSqlcmd = "Select stockmaster.fnstockmasterid,";
				lcSqlcmd = lcSqlcmd + "stockmaster.prodmasterid,";
				lcSqlcmd = lcSqlcmd + "stockmaster.pmrpln,";
				lcSqlcmd = lcSqlcmd + "stockmaster.uom_net,";
				lcSqlcmd = lcSqlcmd + "stockmaster.code,";

				lcSqlcmd = lcSqlcmd + "prodmaster.prodname";
				lcSqlcmd = lcSqlcmd + " from stockmaster,";
				lcSqlcmd = lcSqlcmd + " prodmaster ";

				lcSqlcmd = lcSqlcmd + " where prodmaster.prodmasterid = stockmaster.prodmasterid and prodmaster.entryst!='d' and firmnumber = " + loVelmera.gcFirmnumber + "";
				// Both strings are appended right after the WHERE clause with no separator, so
				// each must carry its own leading space and keyword, such as " and ..." or " order
				// by ..."; empty strings leave the query unchanged.
				lcSqlcmd = lcSqlcmd + tcMainstring + tcSubstring;
				loVelmera.moDataadapter = new OracleDataAdapter( lcSqlcmd, loVelmera.gcConn );
				int rec = loVelmera.moDataadapter.Fill( dt );
				// This method closes the connection after a successful fill, so a later call on
				// the same state object returns null with "Parameter issue" unless gcConn is
				// reopened.
				if ( loVelmera.gcConn.State == ConnectionState.Open )
					loVelmera.gcConn.Close();

				loVelmera.gcErrormessage = "Total number of rows fetched " + dt.Rows.Count.ToString();
				return dt;
			}
			catch( System.Exception excep )
			{
				lcStackTrace = string.Empty;
				if( Regex.IsMatch( excep.StackTrace, "line" ) )
				{
					if( Regex.Match( excep.StackTrace, "line" ).Index > 0 )
						lcStackTrace = Convert.ToString( excep.StackTrace.Substring( excep.StackTrace.IndexOf( "line", 0 ) + 5 ) );
				}
				loVelmera.gcErrormessage = "Error - " + excep.Message + Environment.NewLine + "At " + MethodBase.GetCurrentMethod().Name + "() hit line " + lcStackTrace;

				loVelmera.WriteToErrorLog( "72505.Masters.branomex.getPledgeStockmaster()", excep.StackTrace, loVelmera.gcErrormessage,loVelmera.gcFirmnumber, "0187", lcSqlcmd );

				if ( loVelmera.gcConn.State == ConnectionState.Open )
					loVelmera.gcConn.Close();

				return null;
			}
		}




		/// <summary>
		/// Returns party lists whose columns and sort order are chosen by tnAngleselection,
		/// optionally restricted to branches derived from gcBranchid, gnSubho, gaSubbranchho and
		/// gcBranchcode.
		/// </summary>
		public DataTable getDealermaster( int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, int tnSortorder, Velmera.branomex loVelmera )
		{
			DataTable dt = new DataTable();
			string lcSqlcmd = string.Empty,  lcIncludebranch;
			string lcStackTrace;
			int i;
			try
			{
				if ( loVelmera.gcConn.State != ConnectionState.Open )
				{
					loVelmera.gcErrormessage = "Parameter issue";
					return null;
				}

				if ( Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false )
				{
					loVelmera.gcErrormessage = "Program should run on 64bit mode, please contact in-house IT admin";
					if ( loVelmera.gcConn.State == ConnectionState.Open )
						loVelmera.gcConn.Close();
					return null;
				}

				lcIncludebranch = "";
				// A branch filter is built only when gcBranchid starts with "&", and "&s" adds
				// none; an empty gcBranchid makes Substring throw, which ends in the catch block
				// and a null result.
				if ( loVelmera.gcBranchid.Substring( 0, 1 ) == "&" )
				{
					if ( loVelmera.gcBranchid == "&s" )
					{

					}
					else
					{
						if ( loVelmera.gnSubho == 1 )
						{
							// Each entry is added quoted and followed by a comma, and "NULL))"
							// closes the list so the last comma is never left bare; for example
							// {"A","B",""} stops at the blank entry and gives " and (branch_cd in
							// ('A','B',NULL))", while an array with no blank entry closes after
							// its last element.
							lcIncludebranch = " and (branch_cd in (";
							for ( i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++ )
							{
								lcIncludebranch = lcIncludebranch + "'" + loVelmera.gaSubbranchho[i] + "',";

								if ( i + 1 <= loVelmera.gaSubbranchho.Length - 1 )
								{
									if ( loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty )
									{
										// A non-blank next entry adds nothing here, and the loop
										// goes on to quote that entry.
										lcIncludebranch = lcIncludebranch + "";
									}
									else
									{
										lcIncludebranch = lcIncludebranch + "NULL))";
										break;
									}

								}
								else
								{
									lcIncludebranch = lcIncludebranch + "NULL))";
								}
							}
						}
						else
						{
							// Without sub-branch mode, the filter is the single code in
							// gcBranchcode.
							lcIncludebranch = " and branch_cd in('" + loVelmera.gcBranchcode + "')";
						}
					}
				}

				// Cases 1 to 3 join branch_customer_master to business_index with different column
				// sets, and case 3 sorts by company code instead of name; case 4 reads
				// ordercontrol; any other value leaves lcSqlcmd empty, and that empty text goes to
				// the adapter.
				switch( tnAngleselection )
				{
					case 1:
						lcSqlcmd = "Select business_index.account_name as name,";
						lcSqlcmd = lcSqlcmd + "business_index.company_index_id as partycode,";
						lcSqlcmd = lcSqlcmd + "business_index.mslno,";
						lcSqlcmd = lcSqlcmd + "business_index.companycode,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.CURRENT_ROW_NO,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.ADD_DATE,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.ADD_TIME,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.ADD_BY,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.ADD_POST,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.FILLER1,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.FILLER2,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.allow_insurance,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.gst_exempted,";

						lcSqlcmd = lcSqlcmd + "branch_customer_master.FIRMNUMBER from branch_customer_master  inner join business_index  ON (business_index.company_index_id=branch_customer_master.company_index_id)";
						lcSqlcmd = lcSqlcmd + " where branch_customer_master.entryst!='d' and firmnumber = " + loVelmera.gcFirmnumber + "" + lcIncludebranch;
						lcSqlcmd = lcSqlcmd + " order by business_index.account_name";

						break;
					case 2:
						lcSqlcmd = "Select business_index.account_name as name,";
						lcSqlcmd = lcSqlcmd + "business_index.company_index_id as partycode,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.FIRMNUMBER,";
						lcSqlcmd = lcSqlcmd + "FILLER2 from branch_customer_master";
						lcSqlcmd = lcSqlcmd + " inner join business_index  ON (business_index.company_index_id=branch_customer_master.company_index_id)";
						lcSqlcmd = lcSqlcmd + " where branch_customer_master.entryst!='d' and firmnumber = " + loVelmera.gcFirmnumber + "" + lcIncludebranch;
						lcSqlcmd = lcSqlcmd + " order by business_index.account_name";
						break;
					case 3:
						lcSqlcmd = "Select business_index.account_name as name,";
						lcSqlcmd = lcSqlcmd + "business_index.company_index_id as partycode,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.FIRMNUMBER,";
						lcSqlcmd = lcSqlcmd + "business_index.companycode from branch_customer_master";
						lcSqlcmd = lcSqlcmd + " inner join business_index  ON (business_index.company_index_id=branch_customer_master.company_index_id)";
						lcSqlcmd = lcSqlcmd + " where branch_customer_master.entryst!='d' and firmnumber = " + loVelmera.gcFirmnumber + "" + lcIncludebranch;
						lcSqlcmd = lcSqlcmd + " order by business_index.companycode";
						break;
					case 4:
						lcSqlcmd = "Select business_index.account_name as name,";
						lcSqlcmd = lcSqlcmd + "business_index.company_index_id as partycode,";
						lcSqlcmd = lcSqlcmd + "ordercontrol.datavalue,";
						lcSqlcmd = lcSqlcmd + "ordercontrol.articlefrom,";
						lcSqlcmd = lcSqlcmd + "ordercontrol.articleto from ordercontrol left outer join business_index  ON (business_index.company_index_id=ordercontrol.partycode)";

						// tcMainstring goes before the branch filter and needs its own leading "
						// and "; the left outer join keeps ordercontrol rows with no matching
						// business_index row, whose name and partycode come back null, and this
						// case has no ORDER BY.
						lcSqlcmd = lcSqlcmd + " where ordercontrol.entryst!='d' and ordercontrol.firmnumber = " + loVelmera.gcFirmnumber + "" + tcMainstring + "" + lcIncludebranch;
						break;
				}




				loVelmera.moDataadapter = new OracleDataAdapter( lcSqlcmd, loVelmera.gcConn );
				int rec = loVelmera.moDataadapter.Fill( dt );
				loVelmera.gcErrormessage = "Total number of rows fetched " + dt.Rows.Count.ToString();
				return dt;

			}
			catch( System.Exception excep )
			{
				int lnStack;
				lnStack = 0;
				if ( Regex.IsMatch( excep.StackTrace, "line" ) )
				{
					if ( Regex.Match( excep.StackTrace, "line" ).Index > 0 )
						int.TryParse( Regex.Match( excep.StackTrace.Substring( excep.StackTrace.IndexOf( "line", 0 ) + 5 ), "\\d+" ).Value, out lnStack );
				}
				loVelmera.gcErrormessage = "Error - " + excep.Message + Environment.NewLine + "At " + MethodBase.GetCurrentMethod().Name + "() hit line " + lnStack;
				// This handler closes the connection before logging, and it passes the user id
				// joined with the login IP address where the first two methods pass a fixed code.
				if ( loVelmera.gcConn.State == ConnectionState.Open )
					loVelmera.gcConn.Close();

				loVelmera.WriteToErrorLog( "72505.Masters.branomex.getDealermaster()", excep.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlcmd );



				return null;
			}

		}




		/// <summary>
		/// Returns one row per distinct party with its tax, insurance and identity fields; only
		/// tnAngleselection 1 builds a query, and any other value sends empty SQL text to the
		/// adapter.
		/// </summary>
		public DataTable getRelationshipmaster( int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera )
		{
			DataTable dt = new DataTable();
			string lcSqlcmd = string.Empty;
			int lnStack;
			try
			{
				if ( loVelmera.gcConn.State != ConnectionState.Open )
				{
					loVelmera.gcErrormessage = "Parameter issue";
					return null;
				}

				if ( Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false )
				{
					loVelmera.gcErrormessage = "Program should run on 64bit mode, please contact in-house IT admin";
					if ( loVelmera.gcConn.State == ConnectionState.Open )
						loVelmera.gcConn.Close();
					return null;
				}

				switch( tnAngleselection )
				{
					case 1:

						lcSqlcmd = "Select branch_customer_master.company_index_id as partycode,";
						lcSqlcmd = lcSqlcmd + "business_index.account_name as name,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.allow_insurance,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.party_types,";
						lcSqlcmd = lcSqlcmd + "CAST(BUSINESS_INDEX.pannumber AS varchar(1000)) AS pannumber,";
						lcSqlcmd = lcSqlcmd + "CAST(BUSINESS_INDEX.aadharnumber AS varchar(1000)) AS aadharnumber,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.gst_exempted,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.MSMENO,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.AUTOPARTYWISE,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.taxcategoryid,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.APPLYTDS,branch_customer_master.TCS_CREDIT_LIMIT,";
						lcSqlcmd = lcSqlcmd + "branch_customer_master.ENTEREXPENSE from branch_customer_master  inner join business_index  ON (business_index.company_index_id=branch_customer_master.company_index_id)";
						lcSqlcmd = lcSqlcmd + " where branch_customer_master.entryst!='d' and firmnumber = " + loVelmera.gcFirmnumber + "";
						lcSqlcmd = lcSqlcmd + " ";
						// Grouping on every selected column collapses duplicate joined rows, and
						// because FIRMNUMBER is also grouped but not selected, rows that differ
						// only in firm number stay separate.
						lcSqlcmd = lcSqlcmd + " GROUP BY branch_customer_master.company_index_id,business_index.account_name,branch_customer_master.allow_insurance,branch_customer_master.party_types,branch_customer_master.FIRMNUMBER,pannumber,aadharnumber,branch_customer_master.gst_exempted,branch_customer_master.MSMENO,branch_customer_master.AUTOPARTYWISE,branch_customer_master.taxcategoryid,branch_customer_master.APPLYTDS,branch_customer_master.TCS_CREDIT_LIMIT,branch_customer_master.ENTEREXPENSE";
						break;

				}
				loVelmera.moDataadapter = new OracleDataAdapter( lcSqlcmd, loVelmera.gcConn );
				int rec = loVelmera.moDataadapter.Fill( dt );
				loVelmera.gcErrormessage = "Total number of rows fetched " + dt.Rows.Count.ToString();
				return dt;

			}
			catch( System.Exception excep )
			{
				// The line number is parsed the same way as in getDealermaster, falling back to 0
				// when no digits follow "line".
				lnStack = 0;
				if ( Regex.IsMatch( excep.StackTrace, "line" ) )
				{
					if ( Regex.Match( excep.StackTrace, "line" ).Index > 0 )
						int.TryParse( Regex.Match( excep.StackTrace.Substring( excep.StackTrace.IndexOf( "line", 0 ) + 5 ), "\\d+" ).Value, out lnStack );
				}
				loVelmera.gcErrormessage = "Error - " + excep.Message + Environment.NewLine + "At " + MethodBase.GetCurrentMethod().Name + "() hit line " + lnStack;
				if ( loVelmera.gcConn.State == ConnectionState.Open )
					loVelmera.gcConn.Close();

				loVelmera.WriteToErrorLog( "72505.Masters.branomex.getDealermaster()", excep.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlcmd );



				return null;
			}

		}

	}
}
