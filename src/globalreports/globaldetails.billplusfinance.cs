/*
 * Builds one large Oracle UNION query of client rows for a billing and finance report, runs it on
 * the connection held by loVelmera, and returns the rows as a DataTable, or null on failure. First
 * it checks the connection and process bitness. It then builds SQL fragments for the branch
 * restriction (from loVelmera's branch id, sub-HO arrays and filter flags), for the client code
 * and name ranges, and for the exchange restriction. tnAngleselection picks one of two column
 * layouts, and each arm of the chosen layout reuses those fragments. After the fill, four cash
 * columns are folded into a single merge1 text and dropped. loVelmera is shared state: its gcConn
 * is closed on the bitness, success and exception exits, and its gcErrormessage carries either the
 * record count or the error text.
 */
using System;
using System.Data;
using Chilkat;
using Oracle.ManagedDataAccess.Client;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace globalreports
{
	public partial class globaldetails
	{
		/// <summary>
		/// Returns null, with the reason in loVelmera.gcErrormessage, when the connection is not
		/// open, when a 32-bit process runs on a 64-bit OS, or when any exception is raised while
		/// the query is built, filled or post-processed.
		/// </summary>
		public System.Data.DataTable getBillplusfinance(DateTime tdCashpayindate, DateTime tdCashpayoutdate, DateTime tdFoPayindate, DateTime tdFopayoutdate, int tnEntireexchange, string tcExchangecode, int tnAngleselection, string tcBackend, string tcMainstring, string tcSubstring, string tcClientfilter, Velmera.branomex loVelmera, AldeRia.branomex loAldeRia, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname)
		{
			// Declared outside the try so the catch block can pass whatever SQL has been built so
			// far to the error log.
			string lcSqlstring = string.Empty;
			// Each sub-branch fragment targets a different column or alias in the query arms: the
			// plain one client.branch_cd, 2 branch_cd, 3 head_bo, 4 dncbr, 5 c.head_bo and 1
			// family2sub.BRCHCD.
			string lcSubbranchho;
			string lcSubbranchho2;
			string lcSubbranchho3;
			string lcSubbranchho4;
			string lcSubbranchho5;
			string lcSubbranchho1;
			string lcSubbranchcode;
			int lnI;
			DataTable loTemptable;
			string lcClientcode;
			string lcClientname;
			string lcPan;
			string lcBsereportingid;
			string lcNseclientid;
			string lcCash_sin;
			string lcCash_name;
			string lcCash_group;
			string lcFild1;
			int lnErrlinenumber;
			DataTable iRet;
			try
			{
				#region
				// The caller must open gcConn before calling. This exit does not close it, because
				// it is not open.
				if (loVelmera.gcConn.State != System.Data.ConnectionState.Open)
				{
					loVelmera.gcErrormessage = "Database is not connected !!, Please Contact Administrator !!";
					iRet = null;
					return iRet;
				}
				
				// A 32-bit process on a 64-bit OS is refused before any SQL is built, and the
				// connection is closed first so it is not left open.
				if (Environment.Is64BitOperatingSystem == true)
				{
					
					if (Environment.Is64BitProcess == false)
					{
						
						loVelmera.gcErrormessage = "You have accessed 32 Bit application in 64 bit mode, Please Access 64 Bit Application, Go Back to Desktop and Press Shift Key or Control Key before launching Northfield Software";
						if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
						{
							loVelmera.gcConn.Close();
						}
						iRet = null;
						return iRet;
					}
				}
				// Every SQL fragment starts empty. A fragment that no rule below fills adds
				// nothing to the query, so that restriction is simply absent.
				lcSqlstring = string.Empty;

				#region 

				lcSubbranchho = "";
				lcSubbranchho2 = "";
				lcSubbranchho3 = "";
				lcSubbranchho4 = "";
				lcSubbranchho5 = "";
				lcSubbranchho1 = "";
				lcSubbranchcode = "";
				
				// A branch restriction is built only when the branch id starts with "D" and is not
				// "D7777". Any other id leaves all fragments empty. An empty gcBranchid makes
				// Substring throw, which lands in the catch and returns null.
				if (loVelmera.gcBranchid.Substring(0, 1) == "D")
				{
					if (loVelmera.gcBranchid != "D7777")
					{
						if (loVelmera.gnSubho == 1)
						{
							lnI = 0;
							// Up to 75 sub-HO entries, or an individual login, produce an explicit
							// OR list of LIKE prefixes. Larger lists switch to a subquery against
							// the RMS branch tables.
							if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
							{
								// Each list is seeded with "1 = 2", so every appended "OR (...)"
								// term widens a condition that is false on its own. Example:
								// entries {"D10","D20"} give lcSubbranchho2 = " AND ( 1 = 2 OR (
								// branch_cd like 'D10%') OR ( branch_cd like 'D20%') )".
								lcSubbranchho = "  AND (" + "  " + " 1 = 2 ";
								lcSubbranchho5 = "  AND (" + "  " + " 1 = 2 ";
								lcSubbranchho2 = "  AND (" + "  " + " 1 = 2 ";
								lcSubbranchho3 = "  AND (" + "  " + " 1 = 2 ";
								lcSubbranchho4 = "  AND (" + "  " + " 1 = 2 ";
								lcSubbranchho1 = "  AND (" + "  " + " 1 = 2 ";
								lnI = 0;
								for (lnI = 0; lnI <= loVelmera.gaSubbranchho.Length - 1; lnI++)
								{
									lcSubbranchho = lcSubbranchho + "  OR (   client.branch_cd like '" + loVelmera.gaSubbranchho[lnI] + "%') ";
									lcSubbranchho2 = lcSubbranchho2 + "  OR (   branch_cd like '" + loVelmera.gaSubbranchho[lnI] + "%') ";
									lcSubbranchho3 = lcSubbranchho3 + "  OR (   head_bo like '" + loVelmera.gaSubbranchho[lnI] + "%') ";
									lcSubbranchho4 = lcSubbranchho4 + "  OR (   dncbr like '" + loVelmera.gaSubbranchho[lnI] + "%') ";
									lcSubbranchho5 = lcSubbranchho5 + "  OR (   c.head_bo like '" + loVelmera.gaSubbranchho[lnI] + "%') ";
									lcSubbranchho1 = lcSubbranchho1 + "  OR (   family2sub.BRCHCD like '" + loVelmera.gaSubbranchho[lnI] + "%') ";
									// A blank next entry ends the list early: the group is closed
									// with ")" and the loop breaks, so entries after the first
									// blank are ignored. When the current entry is the last one,
									// the group is closed in the else branch instead.
									if (lnI + 1 <= loVelmera.gaSubbranchho.Length - 1)
									{
										if (loVelmera.gaSubbranchho[lnI + 1].Trim() != String.Empty)
										{
											lcSubbranchho = lcSubbranchho + " ";
											lcSubbranchho2 = lcSubbranchho2 + " ";
											lcSubbranchho3 = lcSubbranchho3 + " ";
											lcSubbranchho4 = lcSubbranchho4 + " ";
											lcSubbranchho5 = lcSubbranchho5 + " ";
											lcSubbranchho1 = lcSubbranchho1 + " ";
										}
										else
										{
											lcSubbranchho = lcSubbranchho + ")";
											lcSubbranchho2 = lcSubbranchho2 + ")";
											lcSubbranchho3 = lcSubbranchho3 + ")";
											lcSubbranchho4 = lcSubbranchho4 + ")";
											lcSubbranchho5 = lcSubbranchho5 + ")";
											lcSubbranchho1 = lcSubbranchho1 + ")";
											break;
										}
									}
									else
									{
										lcSubbranchho = lcSubbranchho + ")";
										lcSubbranchho2 = lcSubbranchho2 + ")";
										lcSubbranchho3 = lcSubbranchho3 + ")";
										lcSubbranchho4 = lcSubbranchho4 + ")";
										lcSubbranchho5 = lcSubbranchho5 + ")";
										lcSubbranchho1 = lcSubbranchho1 + ")";
									}
								}
							}
							else
							{
								// Subquery form: the branch column must be a branch code in the
								// firm's RMS BRANCHES table that starts with gcBranchid and sorts
								// at or after the branch that RMS SUBBROK holds for the current
								// user id.
								lcSubbranchho = "  AND (" + "  " + " client.branch_cd IN (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "BRANCHES WHERE BRANCH_CD LIKE '" + loVelmera.gcBranchid + "%'";
								lcSubbranchho = lcSubbranchho + " AND BRANCH_CD >= (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "SUBBROK WHERE SUB_BROKER = '" + loVelmera.gcUserid + "')))";
								lcSubbranchho2 = "  AND (" + "  " + " branch_cd IN (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "BRANCHES WHERE BRANCH_CD LIKE '" + loVelmera.gcBranchid + "%'";
								lcSubbranchho2 = lcSubbranchho2 + " AND BRANCH_CD >= (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "SUBBROK WHERE SUB_BROKER = '" + loVelmera.gcUserid + "')))";
								lcSubbranchho3 = "  AND (" + "  " + " head_bo IN (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "BRANCHES WHERE BRANCH_CD LIKE '" + loVelmera.gcBranchid + "%'";
								lcSubbranchho3 = lcSubbranchho3 + " AND BRANCH_CD >= (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "SUBBROK WHERE SUB_BROKER = '" + loVelmera.gcUserid + "')";
								lcSubbranchho4 = "  AND (" + "  " + " dncbr IN (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "BRANCHES WHERE BRANCH_CD LIKE '" + loVelmera.gcBranchid + "%'";
								lcSubbranchho4 = lcSubbranchho4 + " AND BRANCH_CD >= (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "SUBBROK WHERE SUB_BROKER = '" + loVelmera.gcUserid + "')";
								lcSubbranchho5 = "  AND (" + "  " + " c.head_bo IN (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "BRANCHES WHERE BRANCH_CD LIKE '" + loVelmera.gcBranchid + "%'";
								lcSubbranchho5 = lcSubbranchho5 + " AND BRANCH_CD >= (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "SUBBROK WHERE SUB_BROKER = '" + loVelmera.gcUserid + "')";
								lcSubbranchho1 = "  AND (" + "  " + " family2sub.BRCHCD IN (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "BRANCHES WHERE BRANCH_CD LIKE '" + loVelmera.gcBranchid + "%'";
								lcSubbranchho1 = lcSubbranchho1 + " AND BRANCH_CD >= (SELECT BRANCH_CD FROM " + " " + loVelmera.gcFirmnumber + "RMS" + "SUBBROK WHERE SUB_BROKER = '" + loVelmera.gcUserid + "')))";
							}
							
							// An extra lcSubbranchcode restriction is built only in the sub-HO
							// case, and only when at least one of the eight family, dealer, team,
							// introducer, relationship, currency-dealer or cross-dealer flags is
							// 1.
							if ((loVelmera.gnFamilyfilter == 1) || (loVelmera.gnSubFamilyfilter == 1) || (loVelmera.gnDealerfilter == 1) || (loVelmera.gnTeamleaderfilter == 1) || (loVelmera.gnIntroducerfilter == 1) || (loVelmera.gnRelationshipfilter == 1) || (loVelmera.gnCurDealerfilter == 1) || (loVelmera.gnCrossdealerfilter == 1))
							{
								
								lnI = 0;
								// Seeded with "1 = 2" and closed the same way as the sub-HO list
								// above, including the early stop at a blank entry.
								lcSubbranchcode = lcSubbranchcode + "  AND (" + "  " + " 1 = 2 ";
								
								lnI = 0;
								for (lnI = 0; lnI <= loVelmera.gaSubbranchcode.Length - 1; lnI++)
								{
									// The flags are tested in a fixed priority, so the first flag
									// set decides the column for every entry. The final else is
									// reached only when the relationship flag alone is set, and it
									// matches branch_cd exactly.
									if (loVelmera.gnFamilyfilter == 1)
									{
										lcSubbranchcode = lcSubbranchcode + "  OR (   a.subbroker like '" + loVelmera.gaSubbranchcode[lnI] + "%') ";
									}
									else if (loVelmera.gnSubFamilyfilter == 1)
									{
										lcSubbranchcode = lcSubbranchcode + "  OR (   a.sub_broker like '" + loVelmera.gaSubbranchcode[lnI] + "%') ";
									}
									else if (loVelmera.gnDealerfilter == 1)
									{
										lcSubbranchcode = lcSubbranchcode + "  OR (   a.trader like '" + loVelmera.gaSubbranchcode[lnI] + "%') ";
									}
									else if (loVelmera.gnCurDealerfilter == 1)
									{
										lcSubbranchcode = lcSubbranchcode + "  OR (   a.cur_trader like '" + loVelmera.gaSubbranchcode[lnI] + "%') ";
									}
									else if (loVelmera.gnCrossdealerfilter == 1)
									{
										// The cross-dealer filter accepts a row whose trader
										// starts with the code or whose trimmed crossdealer equals
										// it exactly.
										lcSubbranchcode = lcSubbranchcode + "  OR (   a.trader like '" + loVelmera.gaSubbranchcode[lnI] + "%' or trim(a.crossdealer)='" + loVelmera.gaSubbranchcode[lnI] + "') ";
									}
									else if (loVelmera.gnTeamleaderfilter == 1)
									{
										lcSubbranchcode = lcSubbranchcode + "  OR (   a.head_bo like '" + loVelmera.gaSubbranchcode[lnI] + "%') ";
									}
									else if (loVelmera.gnIntroducerfilter == 1)
									{
										lcSubbranchcode = lcSubbranchcode + "  OR (   exchcode like '" + loVelmera.gaSubbranchcode[lnI] + "%') ";
									}
									else
									{
										lcSubbranchcode = lcSubbranchcode + "  OR (   branch_cd in('" + loVelmera.gaSubbranchcode[lnI] + "','" + loVelmera.gaSubbranchcode[lnI] + "')) ";
									}
									
									if (lnI + 1 <= loVelmera.gaSubbranchcode.Length - 1)
									{
										if (loVelmera.gaSubbranchcode[lnI + 1].Trim() != String.Empty)
										{
											lcSubbranchcode = lcSubbranchcode + " ";
										}
										else
										{
											lcSubbranchcode = lcSubbranchcode + ")";
											break;
										}
									}
									else
									{
										lcSubbranchcode = lcSubbranchcode + ")";
									}
								}
							}
						}
						else
						{
							// A "D" branch that is not sub-HO is restricted to its own
							// gcBranchcode by exact equality on every target column.
							lcSubbranchho = "  AND (   client.branch_cd = '" + loVelmera.gcBranchcode + "')";
							lcSubbranchho1 = "  AND (   family2sub.BRCHCD = '" + loVelmera.gcBranchcode + "')";
							lcSubbranchho2 = "  AND (   branch_cd = '" + loVelmera.gcBranchcode + "')";
							lcSubbranchho3 = "  AND (   head_bo = '" + loVelmera.gcBranchcode + "')";
							lcSubbranchho4 = "  AND (   dncbr = '" + loVelmera.gcBranchcode + "')";
							lcSubbranchho5 = "  AND (   c.head_bo = '" + loVelmera.gcBranchcode + "')";
						}
					}
				}
				#endregion

				loTemptable = new DataTable();
				lcClientcode = string.Empty;
				lcClientname = string.Empty;
				lcPan = string.Empty;
				lcBsereportingid = string.Empty;
				lcNseclientid = string.Empty;
				// Single quotes in the range bounds are doubled so that they stay inside the SQL
				// string literals below. A null bound becomes empty, which the later IsNullOrEmpty
				// checks treat as no bound.
				tcStartclientcode = (tcStartclientcode ?? string.Empty).Replace("'", "''");
				tcEndclientcode = (tcEndclientcode ?? string.Empty).Replace("'", "''");
				tcStartclientname = (tcStartclientname ?? string.Empty).Replace("'", "''");
				tcEndclientname = (tcEndclientname ?? string.Empty).Replace("'", "''");
				if (!string.IsNullOrEmpty(tcClientfilter))
				{
					// The client filter text is turned into SQL fragments by Inputstringsplitter,
					// called with a different selector for each variant. Only lcClientcode is
					// spliced into the query below.
					lcClientcode = (loVelmera.Inputstringsplitter(tcClientfilter, 9));
					lcClientname = (loVelmera.Inputstringsplitter(tcClientfilter, 10));
					lcPan = (loVelmera.Inputstringsplitter(tcClientfilter, 11));
					lcBsereportingid = (loVelmera.Inputstringsplitter(tcClientfilter, 12));
					lcNseclientid = (loVelmera.Inputstringsplitter(tcClientfilter, 24));

				}
				// The code range is applied only when both bounds are non-empty, and it is
				// compared in upper case. It is written against a.Party_Code so the Replace calls
				// further down can retarget it to the alias of each arm.
				if ((!string.IsNullOrEmpty(tcStartclientcode)))
				{
					if ((!string.IsNullOrEmpty(tcEndclientcode)))
					{
						lcClientcode = lcClientcode + "  AND (a.Party_Code BETWEEN upper('" + tcStartclientcode + "') AND upper('" + tcEndclientcode + "')) ";
						lcClientname = lcClientname + "  AND (a.Party_Code BETWEEN upper('" + tcStartclientcode + "') AND upper('" + tcEndclientcode + "')) ";
						lcPan = lcPan + "  AND (a.Party_Code BETWEEN upper('" + tcStartclientcode + "') AND upper('" + tcEndclientcode + "')) ";
						lcBsereportingid = lcBsereportingid + "  AND (a.Party_Code BETWEEN upper('" + tcStartclientcode + "') AND upper('" + tcEndclientcode + "')) ";
						lcNseclientid = lcNseclientid + "  AND (a.Party_Code BETWEEN upper('" + tcStartclientcode + "') AND upper('" + tcEndclientcode + "')) ";
					}
				}
				
				string lcSp1 = string.Empty;
				string lcSp2 = string.Empty;
				// With tnEntireexchange 0, rows are limited to dealers with nse_mcx = 1 whose
				// usercode, branch and sub-broker, concatenated, appear in tcExchangecode.
				// tcExchangecode is inserted as an IN list after five quotes are collapsed to two.
				if (tnEntireexchange == 0)
				{
					lcSp1 = " AND clc_DEALER.nse_mcx =1 " + " AND trim(clc_DEALER.usercode)|| clc_DEALER.branch_cd || clc_DEALER.sub_broker in(" + tcExchangecode.Replace("'''''", "''") + ")";
					// lcSp2 wraps lcSp1 in an EXISTS that is correlated on client.party_code, so
					// it can only be appended to arms that alias a table as client. Any other
					// tnEntireexchange leaves both fragments empty.
					lcSp2 = " AND exists(select 1 from " + loVelmera.gcFirmnumber + "clc_dealer clc_DEALER where clc_DEALER.party_code = client.party_code " + lcSp1 + ")";
				}

				// Layout 1 yields 15 columns per arm: nine client columns, then Cash_Sin_no, type,
				// Cash_name, cash_group, Cash_category and merge1. The other layout yields 21.
				// Every arm of a UNION must keep that count and order. The result column names
				// come from the first arm, and the post-processing loop looks them up by those
				// names.
				if (tnAngleselection == 1)
				{
				
				// First arm: clients from the firm's client3 table. It groups by every selected
				// column, so repeated identical rows collapse to one.
				lcSqlstring = lcSqlstring + "  select	a.Party_Code CLIENTCODE, " + "  upper(a.Party_Name) NAME, ";
				lcSqlstring = lcSqlstring + "  a.Pan_No PAN, " + " ";
				lcSqlstring = lcSqlstring + "  a.Cl_Code BSEREPORTINGID, ";
				
				lcSqlstring = lcSqlstring + "  a.sub_broker SUBBROKERCODE, " + " ";
				lcSqlstring = lcSqlstring + "  a.branch_cd BRANCHCODE, " + " ";
				lcSqlstring = lcSqlstring + "  a.trader DEALERCODE, " + " ";
				lcSqlstring = lcSqlstring + "  a.cur_trader CURRENCYDEALERCODE, ";
				lcSqlstring = lcSqlstring + "  a.head_bo TEAMCODE " + ", '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + "  from	" + " " + loVelmera.gcFirmnumber + "client3 a" + " " + " where " + " " + "1 = 1 ";
				
				
				lcSqlstring = lcSqlstring + " " + " " + " " + lcClientcode + " " + " " + " " + lcSubbranchho2 + lcSubbranchcode;
				
				lcSqlstring = lcSqlstring + " " + "GROUP	BY	a.Party_Code, " + " " + " " + " " + " " + " a.Party_Name, ";
				lcSqlstring = lcSqlstring + "  a.Pan_No, " + " " + "  a.Cl_Code, ";
				
				lcSqlstring = lcSqlstring + "  a.sub_broker, " + "  a.branch_cd, " + "  a.trader, ";
				lcSqlstring = lcSqlstring + "  a.cur_trader, " + "  a.head_bo ";
				
				
				
				
				
				
				// UNION rather than UNION ALL, so rows repeated across arms also appear only once
				// in the result.
				lcSqlstring = lcSqlstring + "  union ";
				
				// Same shape as the first arm, read from the firm's RMS client3 table, with the
				// same client and branch fragments.
				lcSqlstring = lcSqlstring + "  select	a.Party_Code CLIENTCODE, " + " ";
				lcSqlstring = lcSqlstring + "  upper(a.Party_Name) NAME, " + "  a.Pan_No PAN, ";
				lcSqlstring = lcSqlstring + "  a.Cl_Code BSEREPORTINGID, ";
				
				
				lcSqlstring = lcSqlstring + "  a.sub_broker SUBBROKERCODE, " + "  a.branch_cd BRANCHCODE, ";
				lcSqlstring = lcSqlstring + "  a.trader DEALERCODE, " + "  a.cur_trader CURRENCYDEALERCODE, " + "  a.head_bo TEAMCODE " + ", '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + "  from	" + " " + loVelmera.gcFirmnumber + "RMS" + "client3 a" + " " + " where " + " " + "1 = 1 ";
				
				
				lcSqlstring = lcSqlstring + " " + " " + " " + lcClientcode + " " + " " + " " + lcSubbranchho2 + lcSubbranchcode;
				
				lcSqlstring = lcSqlstring + " " + "GROUP	BY	a.Party_Code, " + " " + " " + " " + " " + " a.Party_Name, ";
				lcSqlstring = lcSqlstring + "  a.Pan_No, " + " " + "  a.Cl_Code, ";
				lcSqlstring = lcSqlstring + "  a.sub_broker, " + "  a.branch_cd, " + "  a.trader, ";
				lcSqlstring = lcSqlstring + "  a.cur_trader, " + "  a.head_bo ";
				
				
				lcSqlstring = lcSqlstring + " ";
				
				
				lcSqlstring = lcSqlstring + "  union ";
				
				// Joins CLIENT1 to client2 on cl_code. The code filter is retargeted to
				// CLIENT2.Party_Code, and only the branch_cd fragment applies here:
				// lcSubbranchcode is not added to this arm.
				lcSqlstring = lcSqlstring + "  select	CLIENT2.Party_Code CLIENTCODE, " + "  UPPER(CLIENT2.Party_Name) NAME, ";
				lcSqlstring = lcSqlstring + "  CLIENT2.Pan_No PAN, " + "  CLIENT2.Cl_Code BSEREPORTINGID, ";
				lcSqlstring = lcSqlstring + "  SUB_BR SUBBROKERCODE, " + "  CLIENT2.branch_cd BRANCHCODE, " + "  CD DEALERCODE, " + "  CD CURRENCYDEALERCODE, " + "  HO_BR TEAMCODE " + ", '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + "  FROM	" + " " + loVelmera.gcFirmnumber + "CLIENT1 CLIENT1, " + " " + loVelmera.gcFirmnumber + "client2 CLIENT2" + " " + " where " + " " + "CLIENT1.cl_code = CLIENT2.cl_code " + " " + lcClientcode.Replace("a.Party_Code", "CLIENT2.Party_Code") + " " + " " + lcSubbranchho2;
				
				
				lcSqlstring = lcSqlstring + " " + "";
				
				lcSqlstring = lcSqlstring + " " + " union ";
				
				// Clients joined to accbill on case-insensitive accountid. PAN is the first five
				// characters of pan_gir_no, left-padded with '#' to ten, plus 'C' when cname.pan
				// is blank or null and 'R' otherwise. For example, 'ABCDE1234F' with a non-blank
				// cname.pan becomes '#####ABCDER'. The tradact EXISTS prefixes a trimmed d_mapin
				// of exactly nine characters with '0', so '123456789' is compared as '0123456789'.
				lcSqlstring = lcSqlstring + " SELECT" + " client.party_code clientcode, " + " upper(client.long_name) name, " + " lpad(substr(client.pan_gir_no, 1, 5), 10, '#') || decode(nvl(substr(cname.pan, 1, 1), ' '), " + " ' ', 'C', 'R') pan, " + " '' BSEREPORTINGID, " + " trim(dbaddr4) SUBBROKERCODE, " + " dbaddr1 branchcode, " + " case when client.ac_type='N' then '' else NVL(trim(client.td_acc_no),'') end DEALERCODE, " + " '' CURRENCYDEALERCODE, " + " '' TEAMCODE " + ", '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + " FROM" + " " + loVelmera.gcFirmnumber + "accbill cname," + " " + loVelmera.gcFirmnumber + "client2 client " + " WHERE upper(client.accountid) = upper(cname.accountid) " + " and exists(select trim(cl_code) from " + loVelmera.gcFirmnumber + "tradact where trim(cl_code)= (case when length(rtrim(ltrim(d_mapin)))=9 then '0' else '' end) || rtrim(ltrim(d_mapin)) )  ";
				lcSqlstring = lcSqlstring + lcClientcode.Replace("a.Party_Code", "client.Party_Code") + lcSubbranchho + " " + lcSp2;
				
				// The name range is added only when both names are non-empty, and it compares in
				// upper case against client.long_name.
				if ((!string.IsNullOrEmpty(tcStartclientname)) && (!string.IsNullOrEmpty(tcEndclientname)))
				{
					lcSqlstring = lcSqlstring + " and (upper(client.long_name) between upper('" + tcStartclientname + "') and upper('" + tcEndclientname + "')) ";
				}
				lcSqlstring = lcSqlstring + " " + "union ";
				
				// Arm for accounts whose oth_ac_typ is 'FP'. Because that filter guarantees
				// oth_ac_typ is not null, DEALERCODE comes from fp_acc_no.
				lcSqlstring = lcSqlstring + " SELECT" + " client.party_code clientcode, " + " upper(client.long_name) name, " + " lpad(substr(client.pan_gir_no, 1, 5), 10, '#') || decode(nvl(substr(cname.pan, 1, 1), ' '), " + " ' ', 'C', 'R') pan, " + " '' BSEREPORTINGID, " + " trim(dbaddr4) SUBBROKERCODE, " + " dbaddr1 branchcode, " + " case when a.oth_ac_typ is null then '' else NVL(trim(client.fp_acc_no),'') END DEALERCODE, " + " '' CURRENCYDEALERCODE, " + " '' TEAMCODE " + ", '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + " FROM" + " " + loVelmera.gcFirmnumber + "accbill cname," + " " + loVelmera.gcFirmnumber + "client2 client," + " " + loVelmera.gcFirmnumber + "accounts a " + " WHERE upper(client.accountid) = upper(cname.accountid) " + " and upper(client.accountid) = upper(a.accountid) " + " and a.oth_ac_typ='FP' " ;
				lcSqlstring = lcSqlstring + lcClientcode.Replace("a.Party_Code", "client.Party_Code") + lcSubbranchho + " ";
				
				if ((!string.IsNullOrEmpty(tcStartclientname)) && (!string.IsNullOrEmpty(tcEndclientname)))
				{
					lcSqlstring = lcSqlstring + " and (upper(client.long_name) between upper('" + tcStartclientname + "') and upper('" + tcEndclientname + "')) ";
				}
				// The tradact check and lcSp2 follow the name range here. Every condition is
				// joined with AND, so this different order does not change the rows selected.
				lcSqlstring = lcSqlstring + " and exists(select trim(cl_code) from " + loVelmera.gcFirmnumber + "tradact where trim(cl_code)= (case when length(rtrim(ltrim(d_mapin)))=9 then '0' else '' end) || rtrim(ltrim(d_mapin)) )  " + lcSp2;
				lcSqlstring = lcSqlstring + " " + "union ";
				
				// Last arm: an inline view whose WITH clause athena1 collects trades from clc_deal
				// within the cash pay-in and pay-out dates. The dates are written as 'dd-MMM-yyyy'
				// text, so the month abbreviation follows the current .NET culture and Oracle must
				// convert the literal implicitly. This first part keeps trades whose dealer
				// usercode equals the part of the party code before '/', with the party code
				// passed through EXPANDCLIENTCODE.
				lcSqlstring = lcSqlstring + " select * from (with" + " athena1 as" + " (       (select /*index(clc u_entryty)*/ distinct " + " trim(EXPANDCLIENTCODE(sauda_date,rtrim(ltrim(clc.party_code)))) party_code, " + " to_char(sauda_date) sauda_date," + " '' region," + " '' location, " + " '' subbroker, " + " '' sub1broker, " + " '' trader, " + " '' userid, " + " trim(clc_dealer.usercode) as head_branchcode " + ", clc_dealer.Cash_Sin_no, clc_dealer.type, clc_dealer.Cash_name, clc_dealer.cash_group, clc_dealer.Cash_category, '' merge1 " + " from " + loVelmera.gcFirmnumber + "clc_deal clc, " + loVelmera.gcFirmnumber + "clc_dealer clc_dealer" + " WHERE ";
				// The usercode CASE compares a usercode with its own prefix before '/', so only
				// dealer rows whose usercode contains no '/' pass. For example, 'U1' passes, but
				// 'U1/X' is compared with 'U1' and fails.
				lcSqlstring = lcSqlstring + " clc_dealer.usercode=case when instr(clc_dealer.usercode,'/')>0 then substr(clc_dealer.usercode,1,instr(clc_dealer.usercode,'/')-1) else clc_dealer.usercode end " + " and trim(clc.party_code) = trim(clc_dealer.party_code) and nse_mcx =1 " + " and  sauda_date  between " + "'" + tdCashpayindate.ToString("dd-MMM-yyyy") + "'" + " and  " + "'" + tdCashpayoutdate.ToString("dd-MMM-yyyy") + "'" + " and trim(clc_dealer.usercode)=trim(substr(clc.party_code,1,instr(clc.party_code,'/')-1)) " + lcClientcode.Replace("a.Party_Code", "clc.Party_Code") + "" + lcSp1 + ")";
				// Second part: trades whose dealer usercode differs from the prefix.
				// head_branchcode is the text after '/'; for 'AB12/XY', instr gives 5, so substr
				// starts at 6 for 7 - 5 = 2 characters and yields 'XY'.
				lcSqlstring = lcSqlstring + " union " + " (select /*index(clc u_entryty)*/ distinct " + " trim(clc.party_code) party_code, " + " to_char(sauda_date) sauda_date, " + " '' region," + " '' location, " + " '' subbroker, " + " '' sub1broker, " + " '' trader, " + " '' userid," + " trim(substr(trim(clc.party_code),instr(trim(clc.party_code),'/')+1,length(trim(clc.party_code)) -instr(trim(clc.party_code),'/'))) head_branchcode " + ", clc_dealer.Cash_Sin_no, clc_dealer.type, clc_dealer.Cash_name, clc_dealer.cash_group, clc_dealer.Cash_category, '' merge1 " + " from " + loVelmera.gcFirmnumber + "clc_deal clc, " + loVelmera.gcFirmnumber + "clc_dealer clc_dealer" + " WHERE ";
				lcSqlstring = lcSqlstring + " clc_dealer.usercode=case when instr(clc_dealer.usercode,'/')>0 then substr(clc_dealer.usercode,1,instr(clc_dealer.usercode,'/')-1) else clc_dealer.usercode end " + " and clc.party_code = clc_dealer.party_code and nse_mcx =1 " + " and  sauda_date  between " + "'" + tdCashpayindate.ToString("dd-MMM-yyyy") + "'" + " and  " + "'" + tdCashpayoutdate.ToString("dd-MMM-yyyy") + "'" + " and trim(clc_dealer.usercode)<>trim(substr(clc.party_code,1,instr(clc.party_code,'/')-1)) " + lcClientcode.Replace("a.Party_Code", "clc.Party_Code") + " " + lcSp1 + ") " + " UNION ";
				// Third part: child party codes from the firm's FAMILY2SUB2 table whose parent
				// exists in CLIENT2, restricted by the family branch fragment and by the code
				// filter retargeted to CHILD_PARTY_CODE.
				lcSqlstring = lcSqlstring + " (SELECT distinct " + " CHILD_PARTY_CODE PARTY_CODE, " + " '' SAUDA_DATE, " + " '' region," + " '' location, " + " '' subbroker, " + " '' sub1broker, " + " '' trader, " + " '' userid," + " '' head_branchcode" + ", '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + " from " + loVelmera.gcFirmnumber + "FAMILY2SUB2 family2sub, " + " " + loVelmera.gcFirmnumber + "CLIENT2 CLIENT2 " + " WHERE CLIENT2.PARTY_CODE = family2sub.PARTY_CODE ";
				lcSqlstring = lcSqlstring + " " + lcSubbranchho1 + lcClientcode.Replace("a.Party_Code", "family2sub.CHILD_PARTY_CODE");
				// Closes the athena1 body. The select that follows is the main query of the WITH
				// clause.
				lcSqlstring = lcSqlstring + "))" ;
				
				lcSqlstring = lcSqlstring + " " + "";
				
				lcSqlstring = lcSqlstring + " " + " select ";
				
				lcSqlstring = lcSqlstring + " " + " /*+ parallel(vararr,16) */";
				// Keeps the athena1 rows whose party_code and head_branchcode match a clc_dealer
				// row, applies the exchange restriction again, and the final ")" closes the inline
				// view opened by "select * from (".
				lcSqlstring = lcSqlstring + "  distinct vararr.*" + "  from " + "  athena1 vararr, " + loVelmera.gcFirmnumber + "clc_dealer clc_dealer" + "  where vararr.party_code=clc_dealer.party_code" + " and vararr.head_branchcode=clc_dealer.usercode " + lcSp1 + " " + " " + ")";

				}
				else
				{

					// Alternate layout: BRANCHCODE is taken from trader, SUBBROKERCODE is blank,
					// and the exchange detail columns UCCCODE to ORDERTYPE, plus head_branchcode
					// and commgrp, are added. Unlike layout 1, these client3 arms have no GROUP
					// BY.
					lcSqlstring = lcSqlstring + "  select	a.Party_Code CLIENTCODE, " + "  upper(a.Party_Name) NAME, ";
					lcSqlstring = lcSqlstring + "  a.Pan_No PAN, " + " ";
					lcSqlstring = lcSqlstring + "  a.Cl_Code BSEREPORTINGID, ";

					lcSqlstring = lcSqlstring + "  '' SUBBROKERCODE, " + " ";
					lcSqlstring = lcSqlstring + "  a.trader BRANCHCODE, ";
					lcSqlstring = lcSqlstring + "  DEALERCODE, UCCCODE, MEMBERCODE,SORCENAME,TRGRECVDTM,CLRMEM,ORDERTYPE " + ", '' head_branchcode, '' commgrp, '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + "  from	" + " " + loVelmera.gcFirmnumber + "client3 a" + " " + " where " + " " + "1 = 1 ";


					lcSqlstring = lcSqlstring + " " + " " + " " + lcClientcode + " " + " " + " " + lcSubbranchho2 + lcSubbranchcode;

					
					


					lcSqlstring = lcSqlstring + "  union ";

					lcSqlstring = lcSqlstring + "  select	a.Party_Code CLIENTCODE, " + " ";
					lcSqlstring = lcSqlstring + "  upper(a.Party_Name) NAME, " + "  a.Pan_No PAN, ";
					lcSqlstring = lcSqlstring + "  a.Cl_Code BSEREPORTINGID, ";


					lcSqlstring = lcSqlstring + "  '' SUBBROKERCODE, " + "  a.trader BRANCHCODE, ";
					// The RMS client3 counterpart of the previous arm, with the same fragments.
					lcSqlstring = lcSqlstring + "  DEALERCODE, UCCCODE, MEMBERCODE,SORCENAME,TRGRECVDTM,CLRMEM,ORDERTYPE " + ", '' head_branchcode, '' commgrp, '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + "  from	" + " " + loVelmera.gcFirmnumber + "RMS" + "client3 a" + " " + " where " + " " + "1 = 1 ";


					lcSqlstring = lcSqlstring + " " + " " + " " + lcClientcode + " " + " " + " " + lcSubbranchho2 + lcSubbranchcode;



					lcSqlstring = lcSqlstring + " ";


					lcSqlstring = lcSqlstring + "  union ";

					lcSqlstring = lcSqlstring + "  select	CLIENT2.Party_Code CLIENTCODE, " + "  UPPER(CLIENT2.Party_Name) NAME, ";
					lcSqlstring = lcSqlstring + "  CLIENT2.Pan_No PAN, " + "  CLIENT2.Cl_Code BSEREPORTINGID, ";
					// This layout reads CLIENT2 from the firm's RMS tables, while the matching arm
					// in layout 1 reads the plain client2 table.
					lcSqlstring = lcSqlstring + "  '' SUBBROKERCODE, " + "  CLIENT2.branch_cd BRANCHCODE, " + "  DEALERCODE, UCCCODE, MEMBERCODE,SORCENAME,TRGRECVDTM,CLRMEM,ORDERTYPE " + ", '' head_branchcode, '' commgrp, '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + "  FROM	 " + loVelmera.gcFirmnumber + "CLIENT1 CLIENT1, " + loVelmera.gcFirmnumber + "RMS" + "CLIENT2 CLIENT2" + " " + " where " + " " + "CLIENT1.cl_code = CLIENT2.cl_code " + " " + lcClientcode.Replace("a.Party_Code", "CLIENT2.Party_Code") + " " + " " + lcSubbranchho2;


					lcSqlstring = lcSqlstring + " " + "";

					lcSqlstring = lcSqlstring + " " + " union ";

					// SUBBROKERCODE prefers NNNFARMID from CLIENTBROK and falls back to dbaddr4. A
					// dealer code is produced only when ldmdiph is 'L'. UCCCODE prefers the BSE
					// UCC from EXCH1CLIENT and falls back to the party code. The remaining detail
					// columns come from scalar subqueries, which raise an Oracle error if one of
					// them returns more than one row.
					lcSqlstring = lcSqlstring + " SELECT" + " client.party_code clientcode, " + " upper(client.long_name) name, " + " lpad(substr(client.pan_gir_no, 1, 5), 10, '#') || decode(nvl(substr(cname.pan, 1, 1), ' '), " + " ' ', 'C', 'R') pan, " + " '' BSEREPORTINGID, " + " NVL((SELECT NVL(TRIM(NNNFARMID),'') FROM " + loVelmera.gcFirmnumber + "CLIENTBROK WHERE PARTY_CODE=CLIENT.PARTY_CODE),NVL(trim(dbaddr4),'')) SUBBROKERCODE, " + " dbaddr1 branchcode, " + " case when client.ldmdiph='L' THEN (CASE when client.ac_type='N' then NVL((SELECT NVL(TRIM(TRADERID),'') FROM " + loVelmera.gcFirmnumber + "CLIENTBROK WHERE PARTY_CODE=CLIENT.PARTY_CODE) ,'') else NVL(trim(client.td_acc_no),'') end ) ELSE '' END DEALERCODE, " + " NVL((SELECT NVL(TRIM(UCC),'') FROM " + loVelmera.gcFirmnumber + "EXCH1CLIENT WHERE cltcode=party_code and exchange='BSE'),CLIENT.PARTY_CODE) UCCCODE,  NVL((SELECT NVL(TRIM(BOID1),'') FROM " + loVelmera.gcFirmnumber + "EXCH1CLIENT WHERE cltcode=party_code),'') MEMBERCODE, NVL((SELECT NVL(TRIM(SOURCE),'') FROM " + loVelmera.gcFirmnumber + "CLIENTBROK WHERE cltcode=party_code),'') SORCENAME, NVL((SELECT NVL(TRIM(TRDRCVDDATE),'') FROM " + loVelmera.gcFirmnumber + "CLIENTBROK WHERE cltcode=party_code),'') TRGRECVDTM, CASE WHEN ldmdiph='L' THEN 'CLEARING' ELSE '' END CLRMEM, NVL((SELECT NVL(TRIM(ORDERTYPE),'') FROM " + loVelmera.gcFirmnumber + "EXCH1CLIENT WHERE cltcode=party_code),'') ORDERTYPE " + ", '' head_branchcode, '' commgrp, '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + " FROM" + " " + loVelmera.gcFirmnumber + "accbill cname," + " " + loVelmera.gcFirmnumber + "client2 client " + " WHERE upper(client.accountid) = upper(cname.accountid) " + " and exists(select trim(cl_code) from " + loVelmera.gcFirmnumber + "tradact where trim(cl_code)= (case when length(rtrim(ltrim(d_mapin)))=9 then '0' else '' end) || rtrim(ltrim(d_mapin)) )  ";
					lcSqlstring = lcSqlstring + lcClientcode.Replace("a.Party_Code", "client.Party_Code") + lcSubbranchho + " " + lcSp2;

					if ((!string.IsNullOrEmpty(tcStartclientname)) && (!string.IsNullOrEmpty(tcEndclientname)))
					{
						lcSqlstring = lcSqlstring + " and (upper(client.long_name) between upper('" + tcStartclientname + "') and upper('" + tcEndclientname + "')) ";
					}
					lcSqlstring = lcSqlstring + " " + "union ";

					// FP-account counterpart of the previous arm. When ldmdiph is 'L', a null
					// oth_ac_typ selects the TRADERID from CLIENTBROK and any other value selects
					// fp_acc_no.
					lcSqlstring = lcSqlstring + " SELECT" + " client.party_code clientcode, " + " upper(client.long_name) name, " + " lpad(substr(client.pan_gir_no, 1, 5), 10, '#') || decode(nvl(substr(cname.pan, 1, 1), ' '), " + " ' ', 'C', 'R') pan, " + " '' BSEREPORTINGID, " + " NVL((SELECT NVL(TRIM(NNNFARMID),'') FROM " + loVelmera.gcFirmnumber + "CLIENTBROK WHERE PARTY_CODE=CLIENT.PARTY_CODE),NVL(trim(dbaddr4),'')) SUBBROKERCODE, " + " dbaddr1 branchcode, " + " case when client.ldmdiph='L' THEN (CASE WHEN a.oth_ac_typ is NULL THEN NVL((SELECT NVL(TRIM(TRADERID),'') FROM " + loVelmera.gcFirmnumber + "CLIENTBROK WHERE PARTY_CODE=CLIENT.PARTY_CODE) ,'') else NVL(trim(client.fp_acc_no),'') END ) ELSE '' END DEALERCODE,  " + " NVL((SELECT NVL(TRIM(UCC),'') FROM " + loVelmera.gcFirmnumber + "EXCH1CLIENT WHERE cltcode=party_code and exchange='BSE'),CLIENT.PARTY_CODE) UCCCODE,  NVL((SELECT NVL(TRIM(BOID1),'') FROM " + loVelmera.gcFirmnumber + "EXCH1CLIENT WHERE cltcode=party_code),'') MEMBERCODE,   NVL((SELECT NVL(TRIM(SOURCE),'') FROM " + loVelmera.gcFirmnumber + "CLIENTBROK WHERE cltcode=party_code),'') SORCENAME,   NVL((SELECT NVL(TRIM(TRDRCVDDATE),'') FROM " + loVelmera.gcFirmnumber + "CLIENTBROK WHERE cltcode=party_code),'') TRGRECVDTM,      CASE WHEN ldmdiph='L' THEN 'CLEARING' ELSE '' END CLRMEM,      NVL((SELECT NVL(TRIM(ORDERTYPE),'') FROM " + loVelmera.gcFirmnumber + "EXCH1CLIENT WHERE cltcode=party_code),'') ORDERTYPE " + ", '' head_branchcode, '' commgrp, '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + " FROM" + " " + loVelmera.gcFirmnumber + "accbill cname," + " " + loVelmera.gcFirmnumber + "client2 client," + " " + loVelmera.gcFirmnumber + "accounts a " + " WHERE upper(client.accountid) = upper(cname.accountid) " + " and upper(client.accountid) = upper(a.accountid) " + " and a.oth_ac_typ='FP' ";
					lcSqlstring = lcSqlstring + lcClientcode.Replace("a.Party_Code", "client.Party_Code") + lcSubbranchho + " ";

					if ((!string.IsNullOrEmpty(tcStartclientname)) && (!string.IsNullOrEmpty(tcEndclientname)))
					{
						lcSqlstring = lcSqlstring + " and (upper(client.long_name) between upper('" + tcStartclientname + "') and upper('" + tcEndclientname + "')) ";
					}
					lcSqlstring = lcSqlstring + " and exists(select trim(cl_code) from " + loVelmera.gcFirmnumber + "tradact where trim(cl_code)= (case when length(rtrim(ltrim(d_mapin)))=9 then '0' else '' end) || rtrim(ltrim(d_mapin)) )  " + lcSp2;
					lcSqlstring = lcSqlstring + " " + "union ";

					// Same three-part athena1 inline view as in layout 1, padded with blank
					// columns so that it lines up with the 21-column arms above.
					lcSqlstring = lcSqlstring + " select * from (with" + " athena1 as" + " (       (select /*index(clc u_entryty)*/ distinct " + " trim(EXPANDCLIENTCODE(sauda_date,rtrim(ltrim(clc.party_code)))) party_code, " + " to_char(sauda_date) sauda_date," + " '' PAN, '' BSEREPORTINGID, '' SUBBROKERCODE, '' BRANCHCODE, '' DEALERCODE," + " '' UCCCODE,  '' MEMBERCODE, '' SORCENAME, '' TRGRECVDTM,  '' CLRMEM, '' ORDERTYPE, " + " trim(clc_dealer.usercode) as head_branchcode, " + " '' commgrp" + ", clc_dealer.Cash_Sin_no, clc_dealer.type, clc_dealer.Cash_name, clc_dealer.cash_group, clc_dealer.Cash_category, '' merge1 " + " from " + loVelmera.gcFirmnumber + "clc_deal clc, " + loVelmera.gcFirmnumber + "clc_dealer clc_dealer" + " WHERE ";
					lcSqlstring = lcSqlstring + " clc_dealer.usercode=case when instr(clc_dealer.usercode,'/')>0 then substr(clc_dealer.usercode,1,instr(clc_dealer.usercode,'/')-1) else clc_dealer.usercode end " + " and trim(clc.party_code) = trim(clc_dealer.party_code) and nse_mcx =1 " + " and  sauda_date  between " + "'" + tdCashpayindate.ToString("dd-MMM-yyyy") + "'" + " and  " + "'" + tdCashpayoutdate.ToString("dd-MMM-yyyy") + "'" + " and trim(clc_dealer.usercode)=trim(substr(clc.party_code,1,instr(clc.party_code,'/')-1)) " + lcClientcode.Replace("a.Party_Code", "clc.Party_Code") + "" + lcSp1 + ")";
					lcSqlstring = lcSqlstring + " union " + " (select /*index(clc u_entryty)*/ distinct " + " trim(clc.party_code) party_code, " + " to_char(sauda_date) sauda_date, " + " '' PAN, '' BSEREPORTINGID, '' SUBBROKERCODE, '' BRANCHCODE, '' DEALERCODE," + "  '' UCCCODE,   '' MEMBERCODE,  '' SORCENAME,  '' TRGRECVDTM,   '' CLRMEM,  '' ORDERTYPE, " + " trim(substr(trim(clc.party_code),instr(trim(clc.party_code),'/')+1,length(trim(clc.party_code)) -instr(trim(clc.party_code),'/'))) head_branchcode, " + " '' commgrp" + ", clc_dealer.Cash_Sin_no, clc_dealer.type, clc_dealer.Cash_name, clc_dealer.cash_group, clc_dealer.Cash_category, '' merge1 " + " from " + loVelmera.gcFirmnumber + "clc_deal clc, " + loVelmera.gcFirmnumber + "clc_dealer clc_dealer" + " WHERE ";
					lcSqlstring = lcSqlstring + " clc_dealer.usercode=case when instr(clc_dealer.usercode,'/')>0 then substr(clc_dealer.usercode,1,instr(clc_dealer.usercode,'/')-1) else clc_dealer.usercode end " + " and clc.party_code = clc_dealer.party_code and nse_mcx =1 " + " and  sauda_date  between " + "'" + tdCashpayindate.ToString("dd-MMM-yyyy") + "'" + " and  " + "'" + tdCashpayoutdate.ToString("dd-MMM-yyyy") + "'" + " and trim(clc_dealer.usercode)<>trim(substr(clc.party_code,1,instr(clc.party_code,'/')-1)) " + lcClientcode.Replace("a.Party_Code", "clc.Party_Code") + " " + lcSp1 + ") " + " UNION ";
					lcSqlstring = lcSqlstring + " (SELECT distinct " + " CHILD_PARTY_CODE PARTY_CODE, " + " '' SAUDA_DATE, " + " '' PAN, '' BSEREPORTINGID, '' SUBBROKERCODE, '' BRANCHCODE, '' DEALERCODE," + "  '' UCCCODE,   '' MEMBERCODE,  '' SORCENAME,  '' TRGRECVDTM,   '' CLRMEM,  '' ORDERTYPE, " + " '' head_branchcode, " + " '' commgrp" + ", '' Cash_Sin_no, '' type, '' Cash_name, '' cash_group, '' Cash_category, '' merge1 " + " from " + loVelmera.gcFirmnumber + "FAMILY2SUB2 family2sub, " + " " + loVelmera.gcFirmnumber + "CLIENT2 CLIENT2 " + " WHERE CLIENT2.PARTY_CODE = family2sub.PARTY_CODE ";
					lcSqlstring = lcSqlstring + " " + lcSubbranchho1 + lcClientcode.Replace("a.Party_Code", "family2sub.CHILD_PARTY_CODE");
					lcSqlstring = lcSqlstring + "))";


					lcSqlstring = lcSqlstring + " " + "";

					lcSqlstring = lcSqlstring + " " + " select ";

					lcSqlstring = lcSqlstring + " " + " /*+ parallel(vararr,16) */";
					// Same closing join against clc_dealer as in layout 1, filtered again by
					// lcSp1.
					lcSqlstring = lcSqlstring + "  distinct vararr.*" + "  from " + "  athena1 vararr, " + loVelmera.gcFirmnumber + "clc_dealer clc_dealer" + "  where vararr.party_code=clc_dealer.party_code" + " and vararr.head_branchcode=clc_dealer.usercode " + lcSp1 + " " + " " + ")";
				}
				// The adapter is stored on loVelmera, replacing any earlier one, and fills a fresh
				// table, so no rows from a previous call carry over.
				loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlstring, loVelmera.gcConn);
				loVelmera.moDataadapter.Fill((loTemptable));
				lnI = 0;
				// merge1 is built only for rows with a non-blank Cash_Sin_no; other rows keep the
				// empty merge1 value from the query. A row whose type is null makes
				// Convert.ToInt32 throw, and the whole call returns null.
				for (lnI = 0; lnI <= loTemptable.Rows.Count - 1; lnI++)
				{
					if (!string.IsNullOrEmpty(Convert.ToString(loTemptable.Rows[lnI]["Cash_Sin_no"])))
					{
						if (!string.IsNullOrWhiteSpace(Convert.ToString(loTemptable.Rows[lnI]["Cash_Sin_no"])))
						{
							lcFild1 = string.Empty;
							// For type 1 the four cash values are passed through decrypted in mode
							// 1. Any other type uses the stored text as it is.
							if (Convert.ToInt32(loTemptable.Rows[lnI]["type"]) == 1)
							{
								lcCash_sin = decrypted(loTemptable.Rows[lnI]["Cash_Sin_no"].ToString(), 1, loVelmera);
								lcCash_name = decrypted(loTemptable.Rows[lnI]["Cash_name"].ToString(), 1, loVelmera);
								lcCash_group = decrypted(loTemptable.Rows[lnI]["cash_group"].ToString(), 1, loVelmera);
								lcFild1 = decrypted(loTemptable.Rows[lnI]["Cash_category"].ToString(), 1, loVelmera);
							}
							else
							{
								lcCash_sin = Convert.ToString(loTemptable.Rows[lnI]["Cash_Sin_no"]);
								lcCash_name = Convert.ToString(loTemptable.Rows[lnI]["Cash_name"]);
								lcCash_group = Convert.ToString(loTemptable.Rows[lnI]["cash_group"]);
								lcFild1 = Convert.ToString(loTemptable.Rows[lnI]["Cash_category"]);
							}
							// An empty part becomes "#", so merge1 always has four "#"-terminated
							// parts. For example, sin 'S1', an empty name, group 'G' and category
							// 'C' give "S1###G#C#".
							lcCash_sin = string.IsNullOrEmpty(lcCash_sin) ? "#" : lcCash_sin;
							lcCash_name = string.IsNullOrEmpty(lcCash_name) ? "#" : lcCash_name;
							lcCash_group = string.IsNullOrEmpty(lcCash_group) ? "#" : lcCash_group;
							lcFild1 = string.IsNullOrEmpty(lcFild1) ? "#" : lcFild1;
							loTemptable.Rows[lnI]["merge1"] = lcCash_sin.Trim() + "#" + lcCash_name.Trim() + "#" + lcCash_group.Trim() + "#" + lcFild1.Trim() + "#";
						}
					}
				}
				// Once merged, the four source columns are removed, so callers see merge1
				// alongside the type column instead. Remove throws if a name is missing, which
				// holds only while every layout keeps these aliases in its first arm.
				loTemptable.Columns.Remove("Cash_Sin_no");
				loTemptable.Columns.Remove("Cash_name");
				loTemptable.Columns.Remove("cash_group");
				loTemptable.Columns.Remove("Cash_category");

				// On success the status message carries the row count, and the connection is
				// closed before the table is returned.
				loVelmera.gcErrormessage = "Number of records -> " + loTemptable.Rows.Count.ToString();
				if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
				{
					loVelmera.gcConn.Close();
				}
				iRet = loTemptable;
				#endregion
			}
			catch (System.Exception excep)
			{
				// Line numbers appear in .NET stack traces only when debug symbols are available.
				// Otherwise the number stays 0. The digits right after the first "line " are
				// parsed as the line number.
				lnErrlinenumber = 0;
				if (Regex.IsMatch(excep.StackTrace, "line "))
				{
					if (Regex.Match(excep.StackTrace, "line ").Index > 0)
					{
						int.TryParse(Regex.Match(excep.StackTrace.Substring(excep.StackTrace.IndexOf("line ", 0) + 5), @"^\d+").Value, out lnErrlinenumber);
					}
				}
				// The message names the current method through reflection and is stored on
				// loVelmera, so the caller must read gcErrormessage after receiving null.
				loVelmera.gcErrormessage = "Error -> " + excep.Message + Constants.vbCrLf + " in Function " + System.Reflection.MethodBase.GetCurrentMethod().Name + " @ Line " + lnErrlinenumber;
				// The log entry receives the stack trace, the message, the firm number and the SQL
				// text built up to the point of failure, which may be only part of the query.
				loVelmera.WriteToErrorLog(@"Billplus closedcash Report-Finance for DEMO Call Code in getBillplusfinance Procedure", excep.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "#", lcSqlstring);
				if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
				{
					loVelmera.gcConn.Close();
				}
				iRet = null;
			}
			// A single return serves every path that reaches the end of the method: the filled
			// table on success, or null from the catch.
			return iRet;
		}
	}
}
