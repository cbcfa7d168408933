/*
 * Builds and runs an Oracle query that returns one row per client (ordered by a.cnoz) with
 * identity, bank-account, joint-holder, address, dealer and nominee columns, and hands back the
 * filled DataTable or null. Everything flows through the Velmera.branomex object passed in: it
 * supplies the open connection, the login branch and filter flags, and the sub-branch arrays, and
 * it receives the error or row-count message and the data adapter. Every value taken from it goes
 * into the SQL as a named bind parameter made by AddBindParameter, all gathered in one list that
 * is attached to the command just before the fill.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;
namespace AldeRia
{
	public partial class branomex
	{
		/// <summary>
		/// The caller must open loVelmera.gcConn first. tnAngleselection picks the query (only 1 or
		/// -1 build SQL) and also decides whether the connection is closed afterwards;
		/// tnDatasessionid, tcDbfalias and tcSubstring are not read here, and tcMainstring is
		/// required whenever a query is built.
		/// </summary>
		public DataTable getClientbankdetails(int tnAngleselection,int tnDatasessionid,string tcDbfalias,string tcMainstring,string tcSubstring,Velmera.branomex loVelmera)
		{
			string tcSQLString = string.Empty;
			DataTable loCDXTable;
			string lcSubbranchclause;
			int lnb;
			int lnError;
			// Collects the bind parameters in creation order; AddBindParameter names each one
			// after the list size at that moment, so names never repeat within one call.
			List<OracleParameter> loParameters = new List<OracleParameter>();
			try
			{
				// A 32-bit process on a 64-bit OS is rejected before any query is tried, and the
				// connection is closed on the way out.
				if (Environment.Is64BitOperatingSystem==true)
				{
					if(Environment.Is64BitProcess==false)
					{
						loVelmera.gcErrormessage="Use 64 bit com wrapper to access 64 bit operating system";
						
						if(loVelmera.gcConn.State==System.Data.ConnectionState.Open)
						{
							loVelmera.gcConn.Close();
						}
						return null;
			               
					}
				}
				// No query runs on a connection that is not open; unlike the other early exits,
				// nothing is closed here.
				if(loVelmera.gcConn.State!=System.Data.ConnectionState.Open)
				{
					loVelmera.gcErrormessage="Connect to database";
					return null;
				}

				loCDXTable=new DataTable();
				lcSubbranchclause=string.Empty;

		        // Row filtering depends on the login branch id. Example: "12" starts with "1" and
		        // is not "10", so a filter is built; "10" or "20" get no extra clause. An empty
		        // gcBranchid makes Substring throw, which the catch turns into a null result.
		        if(loVelmera.gcBranchid.Substring(0,1) == "1")
		        {
		            if(loVelmera.gcBranchid != "10")
		            {
		                // With gnSubho set, the rows are limited to the listed head-office codes,
		                // and optionally to codes from gaSubbranchcode; otherwise only the user's
		                // own dealer code applies.
		                if(loVelmera.gnSubho == 1)
		                {
		                    lnb = 0;
		                    lcSubbranchclause=" and (";
		                    lnb = 0;
		                    // Joins the codes with " or " and stops at the first blank entry.
		                    // Example: {"A","B",""} gives " and ( (a.hooldcode = :pbind0) or
		                    // (a.hooldcode = :pbind1))", and the loop breaks once it sees the
		                    // blank third entry.
		                    for (lnb = 0; lnb <= (loVelmera.gaSubbranchho.Length)-1; lnb++)
		                    {
		                        lcSubbranchclause = lcSubbranchclause + " (a.hooldcode = " + AddBindParameter(loParameters, loVelmera.gaSubbranchho[lnb]) + ")";

		                        // The closing bracket is added either just before a blank next
		                        // entry or after the last array element, so the group is closed in
		                        // both cases.
		                        if(lnb+1 <= loVelmera.gaSubbranchho.Length-1)
		                        {
		                            if(loVelmera.gaSubbranchho[lnb+1].Trim() != string.Empty)
		                            {
		                                lcSubbranchclause +=" or ";
		                            }
		                            else
		                            {
		                                lcSubbranchclause +=")";

		                                break;
		                            }
		                        }
		                        else
		                        {
		                            lcSubbranchclause +=")";
		                        }

		                    }//for

				            // A second OR group, joined to the first with " and ", is added only
				            // when at least one of these filter flags equals 1.
				            if(loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 
				                || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 
				                || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
				            {
				                lnb = 0;
		                        lcSubbranchclause+=" and (";
		                        lnb = 0;
		                        // Picks the column by the first flag set in this order: family,
		                        // sub-family, dealer, curator dealer, cross dealer, team leader,
		                        // introducer; anything else falls to relationship. Example: with
		                        // both gnDealerfilter and gnIntroducerfilter at 1, a.dealercode is
		                        // used.
		                        for (lnb = 0; lnb <= loVelmera.gaSubbranchcode.Length-1; lnb++)
		                        {
		                            if(loVelmera.gnFamilyfilter == 1)
		                            {
		                                lcSubbranchclause = lcSubbranchclause + " (a.familycode = " + AddBindParameter(loParameters, loVelmera.gaSubbranchcode[lnb]) + ")";
		                            }
		                            else if(loVelmera.gnSubFamilyfilter == 1)
		                            {
		                                lcSubbranchclause = lcSubbranchclause + " (a.subfamcode = " + AddBindParameter(loParameters, loVelmera.gaSubbranchcode[lnb]) + ")";
		                            }
		                            else if(loVelmera.gnDealerfilter == 1)
		                            {
		                                lcSubbranchclause = lcSubbranchclause + " (a.dealercode = " + AddBindParameter(loParameters, loVelmera.gaSubbranchcode[lnb]) + ")";
		                            }
		                            else if(loVelmera.gnCurDealerfilter == 1)
		                            {
		                                lcSubbranchclause = lcSubbranchclause + " (a.curatordeal = " + AddBindParameter(loParameters, loVelmera.gaSubbranchcode[lnb]) + ")";
		                            }
		                            else if (loVelmera.gnCrossdealerfilter == 1) 
		                            {
		                                // The cross-dealer case binds the same code twice, as two
		                                // separate parameters, so it matches either a.dealercode
		                                // or a.dealercode2.
		                                lcSubbranchclause = lcSubbranchclause + " (a.dealercode = " + AddBindParameter(loParameters, loVelmera.gaSubbranchcode[lnb]) + ") or (a.dealercode2 = " + AddBindParameter(loParameters, loVelmera.gaSubbranchcode[lnb]) + ")";
		                            }
		                            else if (loVelmera.gnTeamleaderfilter == 1)
		                            {
		                                lcSubbranchclause = lcSubbranchclause + " (a.advisordeal = " + AddBindParameter(loParameters, loVelmera.gaSubbranchcode[lnb]) + ")";
		                            }
		                            else if (loVelmera.gnIntroducerfilter == 1)
		                            {
		                                lcSubbranchclause = lcSubbranchclause + " (a.introducer = " + AddBindParameter(loParameters, loVelmera.gaSubbranchcode[lnb]) + ")";
		                            }
		                            else
		                            {
		                                lcSubbranchclause = lcSubbranchclause + " (a.relationship = " + AddBindParameter(loParameters, loVelmera.gaSubbranchcode[lnb]) + ")";
		                            }

		                            // Same stop-at-blank and closing-bracket rule as the
		                            // head-office loop above.
		                            if(lnb+1 <= loVelmera.gaSubbranchcode.Length-1)
		                            {
		                                if(loVelmera.gaSubbranchcode[lnb+1].Trim() != string.Empty)
		                                {
		                                    lcSubbranchclause +=" or ";
		                                }
		                                else
		                                {
		                                    lcSubbranchclause +=")";

		                                    break;
		                                }
		                            }
		                            else
		                            {
		                                lcSubbranchclause +=")";
		                            }

		                        }//for

				            }
		                }//if(loVelmera.gnSubho == 1)
		                else
		                {
		                    // Used when the branch is not a sub head office: only clients whose
		                    // dealer code equals the user's branch code are returned.
		                    lcSubbranchclause = " and (a.dealercode = " + AddBindParameter(loParameters, loVelmera.gcBranchcode) + ")";
		                }
		            }

		        }//if(loVelmera.gcBranchid.Substring(0,1) == "1")

				

		        // Both 1 and -1 build the same query; no other value builds any SQL.
		        if(Math.Abs(tnAngleselection) == 1)
		        {
		            // tcMainstring is added to the WHERE clause as raw SQL, so an empty one is
		            // treated as missing configuration and ends the call with the connection
		            // closed.
		            if(tcMainstring == string.Empty)
		            {
		                loVelmera.gcErrormessage = "Client details not configured";
		                if(loVelmera.gcConn.State==System.Data.ConnectionState.Open)
						{
							loVelmera.gcConn.Close();
						}

		                return null;
		            }
		            tcSQLString ="";
		            tcSQLString +=" select a.id,a.pan,substr(a.name1,1,40) as name,decode(b.payoutmode,NULL,'',b.payoutmode) as payoutmode,a.isrenewalpresent as isrenapl,a.isnomineepresent,a.fundrecvmode as payoutmodecode,";
		            tcSQLString +=" decode(b.holdingpan,NULL,'S','J') as mode,substr(trim(decode(b.bankname,NULL,'',substr(b.bankname,1,40))),1,40) as bankname,decode(b.accountno,NULL,'',b.accountno) as accountno,";
		            tcSQLString +=" decode(b.customer,NULL,'',b.customer) as customerno,decode(b.micrcode,NULL,'',b.micrcode) as micrcode,decode(b.branchname,NULL,'',substr(b.branchname,1,100)) as branchname,";
		            tcSQLString +=" d.ifsc,d.branchcode,decode(b.accounttype,'1',decode(b.source,'TF','SAVING','WN','SAVING',''),decode(b.accounttype,'10','SAVING',decode(b.accounttype,'2','CURRENT',";
		            tcSQLString +=" decode(b.accounttype,'11','CURRENT',decode(b.accounttype,'3','CASH CREDIT',decode(b.accounttype,'4','CHEQUE CREDIT',decode(b.accounttype,'5','LOANS THEREON',";
		            tcSQLString +=" decode(b.accounttype,'6','OVERDRAFT',decode(b.accounttype,'7','EXTERNAL',decode(b.accounttype,'8','ECS',decode(b.accounttype,'9', decode(b.source,'TF','SAVING','WN','SAVING','NRE'),''))))))))))) as accounttype,";
		            tcSQLString +=" trim(decode(a.dypname2,NULL,'',substr(a.dypname2,1,30)))||' '||trim(decode(a.dypname3,NULL,'',substr(a.dypname3,1,30))) as holder2nm,";
		            tcSQLString +=" trim(decode(a.dypname4,NULL,'',substr(a.dypname4,1,30)))||' '||trim(decode(a.dypname5,NULL,'',substr(a.dypname5,1,30))) as holder3nm,";
		            tcSQLString +=" decode(a.panepan2,NULL,'',a.panepan2) as holder2pan,decode(a.panepan3,NULL,'',a.panepan3) as holder3pan,decode(a.dypkycstatus,NULL,'0',a.dypkycstatus) as holder2kyc,";
		            tcSQLString +=" decode(a.dypkycstatus,NULL,'0',a.dypkycstatus) as holder3kyc,decode(a.dateofincorp,NULL,'',to_char(a.dateofincorp,'DD/MM/YYYY'))as Dob_Inc_date,decode(a.mobile,NULL,'',substr(a.mobile,1,15)) as Mobile,";
		            tcSQLString +=" decode(a.email,NULL,'',substr(a.email,1,60)) as email,trim(decode(a.add1,NULL,'',substr(a.add1,1,35)||' '))|| ";
		            tcSQLString +=" trim(decode(a.add2,NULL,'',substr(a.add2,1,35)||' '))|| ";
		            tcSQLString +=" trim(decode(a.add3,NULL,'',substr(a.add3,1,35)||' '))|| ";
		            tcSQLString +=" trim(decode(a.add4,NULL,'',substr(a.add4,1,35)||' ')) as address,decode(b.branchaddress,NULL,'',substr(b.branchaddress,1,200)) as bankaddress,a.dealercode||' - '||c.dealname as dealername,";
		            tcSQLString +=" a.curatordeal||' - '||e.dealname as curatordealname,a.subfamcode,a.creationdate,b.holderfifthname,b.holderfourthname,b.holdersecondname,b.holderthirdname,a.FAMILYCODE,a.RELATIONSHIP,a.NOMINEENAME1,a.NOMINEENAME2,a.NOMINEENAME3,a.NOMINEEPER1,a.NOMINEEPER2,a.NOMINEEPER3,a.GUARDNAME,a.FMTITLE,b.neftibftype,b.mailingbank,a.emailzesoft, ";
		            tcSQLString +=" sip.nominee_percentage,sip.nominee_recpt_name,sip.nominee_sharecode,decode(a.EMAILzesoft,null,'',a.EMAILzesoft||' @mail.example') as EMAILzesoft";
		            // The bank subquery takes only rows with srno 1 and with null readstatus and
		            // bankcode, and the (+) joins keep clients who have no such bank row or
		            // nominee row.
		            tcSQLString +=" from Lddynamicdata a, mfsccrules d, mfsccrules e, (select * from lddynamicbank where lddynamicbank.srno = 1 and LddynamicBANK.readstatus IS NULL and LddynamicBANK.bankcode IS NULL) b, Mfsccrules c,";
		            tcSQLString +=" (SELECT cno,nominee_sharecode,nominee_percentage,nominee_name,nominee_recpt_name FROM ldtable where id IN(73236)) sip"; 
		            tcSQLString +=" where decode(a.relationship,NULL,'',a.relationship) = d.dealcode(+)";
		            tcSQLString +=" and decode(a.los,NULL,'',a.los) = e.dealcode(+)"; 
		            // This join to c has no (+), so a client whose relationship code has no
		            // matching dealcode in Mfsccrules is dropped from the result.
		            tcSQLString +=" and decode(a.relationship,NULL,'',a.relationship) = c.dealcode"; 
		            tcSQLString +=" and a.cnoz = b.cno(+)";
		            tcSQLString +=" AND B.CNO = SIP.CNO(+)";
		            // The firm-number parameter is made after any sub-branch parameters, so its
		            // number follows theirs; for example it becomes :pbind2 when two head-office
		            // codes were bound first.
		            tcSQLString = tcSQLString + " and (a.firmnumber = " + AddBindParameter(loParameters, loVelmera.gcFirmnumber) + ")" + tcMainstring;
		            tcSQLString = tcSQLString + " " + lcSubbranchclause;
		            tcSQLString +="";
		            tcSQLString +=" order by a.cnoz";
		        }

		        loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(tcSQLString,loVelmera.gcConn);
		        // Parameters are matched by name rather than position, so it does not matter that
		        // the firm-number parameter appears in the SQL before the sub-branch ones but was
		        // added to the list after them.
		        loVelmera.moDataadapter.SelectCommand.BindByName = true;
		        foreach (OracleParameter loParameter in loParameters)
		        {
		            loVelmera.moDataadapter.SelectCommand.Parameters.Add(loParameter);
		        }

		        // The adapter is stored on loVelmera, so it stays reachable after this method
		        // returns.
		        loVelmera.moDataadapter.Fill(loCDXTable);

		        // An empty result counts as an error only when tnAngleselection is not 1; with 1
		        // an empty table is returned with a count of 0.
		        if(loCDXTable.Rows.Count == 0 && tnAngleselection != 1)
		        {
		            loVelmera.gcErrormessage = "Invalid range ";
		            return null;
		        }
		        loVelmera.gcErrormessage = "Number of rows found " + loCDXTable.Rows.Count.ToString();
		        // Only selection 1 closes the connection on success; with -1 it is left open for
		        // the caller.
		        if(tnAngleselection == 1)
		        {
		            if(loVelmera.gcConn.State==System.Data.ConnectionState.Open)
					{
						loVelmera.gcConn.Close();
					}
		        }
		        return loCDXTable;


		    }
		    catch(Exception loe)
		    {
		        lnError = 0;
		        // Reads the first "line N" in the stack trace, which appears only when line info
		        // is available; otherwise lnError stays 0 and the message ends "at line no:0".
		        if(System.Text.RegularExpressions.Regex.IsMatch(loe.StackTrace,"line"))
		        {
		            if(Microsoft.VisualBasic.Conversion.Val(System.Text.RegularExpressions.Regex.Match(loe.StackTrace,"line").Index)>0)
		            {
		                int.TryParse(System.Text.RegularExpressions.Regex.Match(loe.StackTrace, @"line (\d+)").Groups[1].Value, out lnError);
		            }

		        }

		        loVelmera.gcErrormessage = "BranoMex:" + loe.Message + Environment.NewLine + "Method name:"+ System.Reflection.MethodBase.GetCurrentMethod().Name + " at line no:" + lnError;

		        if(loVelmera.gcConn.State==System.Data.ConnectionState.Open)
				{
					loVelmera.gcConn.Close();
				}
		        // The log entry gets the built SQL text, which is empty if the failure happened
		        // before the query was built, and the user id joined directly to the login IP
		        // address.
		        loVelmera.WriteToErrorLog("cls_sip",loe.StackTrace,loVelmera.gcErrormessage,loVelmera.gcFirmnumber,loVelmera.gcUserid + loVelmera.gcLoginipaddress,tcSQLString);
		        return null;
		    }
		}

		/// <summary>
		/// Adds a string parameter to the shared list and returns the placeholder to write into the
		/// SQL. Example: with three parameters already in the list it adds "pbind3" and returns
		/// ":pbind3".
		/// </summary>
		private static string AddBindParameter(List<OracleParameter> toParameters, string tcValue)
		{
			string lcName = "pbind" + toParameters.Count.ToString();
			toParameters.Add(new OracleParameter(lcName, tcValue));
			return ":" + lcName;
		}
	}
}
