/*
 * Builds one Oracle SELECT for a client list and fills a DataTable with it, using the connection
 * and session values held by the branomex object passed in. It first checks the connection, the
 * process bitness and the branch strings. It then assembles reusable WHERE fragments: client
 * filters, branch and sub-branch limits, and an optional contract subquery. Finally it picks a
 * query shape by the absolute value of tnAngleselection, most of them a UNION ALL of two halves.
 * Client code, name and filter values reach the database as named bind parameters, while other
 * session values are concatenated into the text. On failure it sets gcErrormessage, closes the
 * connection if it is open and returns null; on success the connection stays open and the adapter
 * stays on loVelmera.moDataadapter.
 */
using System;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using Velmera;

namespace tranpluspos
{
	public partial class tranposplus
	{
		/// <summary>
		/// Returns null whenever it fails, with the reason in loVelmera.gcErrormessage, so callers
		/// must test for null before using the table. tcCashstring and tcFostring are raw SQL
		/// fragments appended after other conditions, so a caller-supplied one must begin with "
		/// and". tcClientfilter must not be null: it is trimmed before any null check, so a null
		/// throws and ends in the catch block.
		/// </summary>
		public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcCashstring, string tcFostring, string tcBackend, branomex loVelmera, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname, string tcClientfilter, int tnPrintbouncedcontract, int tnOnlyfailures, string tcDigitalfilter, int tnMergeContract, DateTime tdTransactiondate)
		{
			string lcSql = string.Empty;
			string lcSqls = string.Empty;
			string lcSqli = string.Empty;
			string lcSqlt = string.Empty;
			string lcWhere = string.Empty;
			string lcWheret = string.Empty;
			DataTable loDatatable;
			string tcBranchcode, tcSubbranchcode, tcSubbranchcodes;
			int i;
			try
			{
				// The connection must already be open, because this method never opens it. This
				// early return leaves the connection alone, since it is not open anyway.
				if (((DbConnection)loVelmera.gcConn).State != System.Data.ConnectionState.Open)
				{
					loVelmera.gcErrormessage = "Db connection failed. Please try later or Try to connect to other server";
					return null;
				}
				// A 32-bit process on a 64-bit operating system is refused before any query is
				// built, and the open connection is closed.
				if (Environment.Is64BitOperatingSystem)
				{
					if (!Environment.Is64BitProcess)
					{
						loVelmera.gcErrormessage = "This version of WinSYDALIA install on 64 bit Operating system, Use 64-bit WinSYDALIA";
						if (((DbConnection)loVelmera.gcConn).State == System.Data.ConnectionState.Open) ((DbConnection)loVelmera.gcConn).Close();
						return null;
					}
				}
				// The method stops only when both fragments are null or empty. If just one is
				// missing, a default fills it below.
				if (string.IsNullOrEmpty(tcCashstring))
				{
					if (string.IsNullOrEmpty(tcFostring))
					{
						loVelmera.gcErrormessage = "Please try after selecting a branch.";
						if (((DbConnection)loVelmera.gcConn).State == System.Data.ConnectionState.Open) ((DbConnection)loVelmera.gcConn).Close();
						return null;
					}
				}
				// The defaults test the signed tnAngleselection, while the query switch below uses
				// Math.Abs. So -2 gets the query shape of 2 but the istciangle defaults of the
				// else branch, IN (1,2) and IN (11,12,13).
				if (tnAngleselection == 2)
				{
					if (string.IsNullOrEmpty(tcCashstring)) tcCashstring = " and  istciangle=3  ";
					if (string.IsNullOrEmpty(tcFostring)) tcFostring = " and  istciangle=4  ";
				}
				else
				{
					if (string.IsNullOrEmpty(tcCashstring)) tcCashstring = " and istciangle IN (1,2) ";
					if (string.IsNullOrEmpty(tcFostring)) tcFostring = " and istciangle IN (11, 12, 13) ";
				}
				// lcWhere and lcWheret always receive the same text. lcWheret goes into the first
				// (cash) half of a union and lcWhere into the second (FO) half.
				lcWhere = string.Empty;
				lcWheret = string.Empty;
				if (tcClientfilter.Trim() != string.Empty)
				{
					if (tnAngleselection == 2)
					{
						// For angle 2 the client code is the part of cFirmnumber after the first
						// dot, so 'AB.1234' gives '1234'. When there is no dot, instr returns 0
						// and substr from 1 yields the whole value.
						lcWhere += " and substr(cFirmnumber,instr(cFirmnumber,'.')+1) like '%' || :pClientfilter || '%'   ";
						lcWheret += " and substr(cFirmnumber,instr(cFirmnumber,'.')+1) like '%' || :pClientfilter || '%'   ";
					}
					else
					{
						// The same named parameter appears twice here. The later BindByName
						// setting lets one added parameter serve both places.
						lcWhere += " and (cStarclientcode like '%' || :pClientfilter || '%'  OR cEndclientcode like '%' || :pClientfilter || '%')  ";
						lcWheret += " and (cStarclientcode like '%' || :pClientfilter || '%'  OR cEndclientcode like '%' || :pClientfilter || '%')  ";
					}
				}
				// Both ends must be present. With only one, no range condition is added, and
				// because the placeholder never appears, no parameter is bound. BETWEEN is
				// inclusive and compares strings, so the range 'A100' to 'A200' also admits
				// 'A1500'.
				if ((!string.IsNullOrEmpty(tcStartclientcode)) && (!string.IsNullOrEmpty(tcEndclientcode)))
				{
					if (tnAngleselection == 2)
					{
						lcWhere += " and (substr(cFirmnumber,instr(cFirmnumber,'.')+1) between :pStartclientcode and :pEndclientcode )";
						lcWheret += " and (substr(cFirmnumber,instr(cFirmnumber,'.')+1) between :pStartclientcode and :pEndclientcode )";
					}
					else
					{
						lcWhere += " and (cStarclientcode between :pStartclientcode and :pEndclientcode )";
						lcWheret += " and (cStarclientcode between :pStartclientcode and :pEndclientcode )";
					}
				}
				// The name range works the same way but always uses cStarclientname, whatever the
				// angle.
				if ((!string.IsNullOrEmpty(tcStartclientname)) && (!string.IsNullOrEmpty(tcEndclientname)))
				{
					lcWhere += " and (cStarclientname between :pStartclientname and :pEndclientname )";
					lcWheret += " and (cStarclientname between :pStartclientname and :pEndclientname )";
				}
				loDatatable = new System.Data.DataTable();
				tcBranchcode = "";
				tcSubbranchcode = "";
				tcSubbranchcodes = "";
				i = 0;
				tcBranchcode = "";
				// Branch limits apply only when gcBranchid starts with 'H' and is not 'HHO'. For
				// every other branch id all three fragments stay empty and no branch condition is
				// added. An empty or null gcBranchid throws here and lands in the catch.
				if (loVelmera.gcBranchid.Substring(0, 1) == "H")
				{
					if (loVelmera.gcBranchid != "HHO")
					{
						if (loVelmera.gnSubho == 1)
						{
							i = 0;
							// A list of at most 75 entries, or an individual login, becomes an
							// inline IN list. A longer list switches to a subquery on
							// muserdealers, keyed by gcFirmnumber + '.' + gcUserid.
							if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
							{
								// The list is seeded with '' so it is never empty. Both strings
								// open two parentheses, which the loop or the check after it
								// closes with '))'.
								tcBranchcode = " and ( substr(cFirmnumber,1,2) in (''";
								tcSubbranchcode = " and ( substr(cFirmnumber,1,2) in (''";
								i = 0;
								// Entries are copied until the next one is blank, and the blank
								// entry itself is never added. For example, {'AB','CD',''} gives "
								// and ( substr(cFirmnumber,1,2) in ('','AB','CD'))".
								for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
								{
									// Both case groups append the same text. An absolute angle
									// outside 1 to 9 appends nothing, so the list holds only ''.
									switch (Math.Abs(tnAngleselection))
									{
										case 1:
										case 4:
										case 3:
										case 6:
										case 7:
										case 8:
										case 9:
											tcBranchcode += ",'" + loVelmera.gaSubbranchho[i] + "'";
											tcSubbranchcode += ",'" + loVelmera.gaSubbranchho[i] + "'";
											break;
										case 2:
										case 5:
											tcBranchcode += ",'" + loVelmera.gaSubbranchho[i] + "'";
											tcSubbranchcode += ",'" + loVelmera.gaSubbranchho[i] + "'";
											break;
									}
									if (i + 1 <= loVelmera.gaSubbranchho.Length - 1)
									{
										if (loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty)
										{
											tcBranchcode += "";
											tcSubbranchcode += "";
										}
										else
										{
											tcBranchcode += "))";
											tcSubbranchcode += "))";
											break;
										}
									}
								}
								// Adds the closing parentheses when the loop ran to the end of the
								// array without meeting a blank, or when the array is empty.
								if (!tcBranchcode.EndsWith("))"))
								{
									tcBranchcode += "))";
									tcSubbranchcode += "))";
								}
							}
							else
							{
								// Both arms build the same subquery. For an absolute angle outside
								// 1 to 9, both fragments stay empty.
								switch (Math.Abs(tnAngleselection))
								{
									case 1:
									case 4:
									case 3:
									case 6:
									case 7:
									case 8:
									case 9:
										tcBranchcode = " and cFirmnumber in (select muserdealers.cFirmnumber from muserdealers where muserdealers.cUserid ='" + loVelmera.gcFirmnumber + "." + loVelmera.gcUserid + "')";
										tcSubbranchcode = " and cFirmnumber in (select muserdealers.cFirmnumber from muserdealers where muserdealers.cUserid ='" + loVelmera.gcFirmnumber + "." + loVelmera.gcUserid + "')";
										break;
									case 2:
									case 5:
										tcBranchcode = " and cFirmnumber in (select muserdealers.cFirmnumber from muserdealers where muserdealers.cUserid ='" + loVelmera.gcFirmnumber + "." + loVelmera.gcUserid + "')";
										tcSubbranchcode = " and cFirmnumber in (select muserdealers.cFirmnumber from muserdealers where muserdealers.cUserid ='" + loVelmera.gcFirmnumber + "." + loVelmera.gcUserid + "')";
										break;
								}
							}
							// The sub-branch filter is built only when at least one of these eight
							// flags is 1. Once built, tcSubbranchcodes is appended to every query
							// half below.
							if ((loVelmera.gnFamilyfilter == 1) || (loVelmera.gnSubFamilyfilter == 1) || (loVelmera.gnDealerfilter == 1) || (loVelmera.gnTeamleaderfilter == 1) || (loVelmera.gnIntroducerfilter == 1) || (loVelmera.gnRelationshipfilter == 1) || (loVelmera.gnCurDealerfilter == 1) || (loVelmera.gnCrossdealerfilter == 1))
							{
								i = 0;
								// Seeding with '1=2' keeps the OR chain valid and false, so an
								// empty gaSubbranchcode gives " and (1=2)" and matches no rows
								// rather than all.
								tcSubbranchcodes += " and (1=2";
								for (i = 0; i <= loVelmera.gaSubbranchcode.Length - 1; i++)
								{
									// The first set flag in this order picks the column for every
									// entry: gnFamilyfilter, gnSubFamilyfilter, gnDealerfilter,
									// gnCurDealerfilter, gnCrossdealerfilter, gnTeamleaderfilter,
									// gnIntroducerfilter. The final corpid branch is reached only
									// when gnRelationshipfilter is the one flag set.
									if (loVelmera.gnFamilyfilter == 1)
									{
										tcSubbranchcodes += " or ctfamily='" + loVelmera.gaSubbranchcode[i] + "'";
									}
									else if (loVelmera.gnSubFamilyfilter == 1)
									{
										tcSubbranchcodes += " or csubfamily='" + loVelmera.gaSubbranchcode[i] + "'";
									}
									else if (loVelmera.gnDealerfilter == 1)
									{
										tcSubbranchcodes += " or cbroker='" + loVelmera.gaSubbranchcode[i] + "'";
									}
									else if (loVelmera.gnCurDealerfilter == 1)
									{
										tcSubbranchcodes += " or mcurdealers='" + loVelmera.gaSubbranchcode[i] + "'";
									}
									else if (loVelmera.gnCrossdealerfilter == 1)
									{
										// This branch matches each entry against either cbroker or
										// mcurdealers, so it adds two OR terms per entry.
										tcSubbranchcodes += " or cbroker='" + loVelmera.gaSubbranchcode[i] + "' or  mcurdealers='" + loVelmera.gaSubbranchcode[i] + "'";
									}
									else if (loVelmera.gnTeamleaderfilter == 1)
									{
										tcSubbranchcodes += " or teamleader='" + loVelmera.gaSubbranchcode[i] + "'";
									}
									else if (loVelmera.gnIntroducerfilter == 1)
									{
										tcSubbranchcodes += " or introducer='" + loVelmera.gaSubbranchcode[i] + "'";
									}
									else
									{
										tcSubbranchcodes += " or corpid='" + loVelmera.gaSubbranchcode[i] + "'";
									}
									// As with the branch list, the loop stops after the last
									// non-blank entry. For example, {'F1','F2',''} with
									// gnFamilyfilter gives " and (1=2 or ctfamily='F1' or
									// ctfamily='F2')".
									if (i + 1 <= loVelmera.gaSubbranchcode.Length - 1)
									{
										if (loVelmera.gaSubbranchcode[i + 1].Trim() != string.Empty)
										{
											tcSubbranchcodes += "";
										}
										else
										{
											tcSubbranchcodes += ")";
											break;
										}
									}
								}
								// Closes the group when the loop reached the end of the array
								// without meeting a blank entry.
								if (!tcSubbranchcodes.EndsWith(")"))
								{
									tcSubbranchcodes += ")";
								}
							}
						}
						else
						{
							// Without gnSubho, the branch is matched against gcBranchcode alone or
							// an empty value. Most angles compare the whole cFirmnumber, while
							// angles 2 and 5 compare its first two characters. Any other absolute
							// angle leaves the fragments empty.
							switch (Math.Abs(tnAngleselection))
							{
								case 1:
								case 4:
								case 3:
								case 6:
								case 7:
								case 8:
								case 9:
									tcBranchcode += " AND cFirmnumber in ('','" + loVelmera.gcBranchcode + "')";
									tcSubbranchcode += " AND cFirmnumber in ('','" + loVelmera.gcBranchcode + "')";
									break;
								case 2:
								case 5:
									tcBranchcode += " AND substr(cFirmnumber,1,2) in ('','" + loVelmera.gcBranchcode + "')";
									tcSubbranchcode += " AND substr(cFirmnumber,1,2) in ('','" + loVelmera.gcBranchcode + "')";
									break;
							}
						}
					}
				}
				// lcSqli is cleared once here, and at most one of the contract subquery branches
				// below fills it.
				lcSqli = string.Empty;
				// The query shape follows Math.Abs(tnAngleselection). An absolute value outside 1
				// to 9 matches no case, so lcSql stays empty.
				switch (Math.Abs(tnAngleselection))
				{
					case 1:
					case 4:
						// tnPrintbouncedcontract takes precedence over tnOnlyfailures, so when
						// both are 1 only the status 1 subquery is built.
						if (tnPrintbouncedcontract == 1)
						{
							lcSqls = string.Empty;
							// Uses the same :pClientfilter parameter as lcWhere, but matches
							// anywhere in the full v.cFirmnumber rather than in the code part.
							if (!string.IsNullOrEmpty(tcClientfilter))
							{
								lcSqls = " and v.cFirmnumber like '%' || :pClientfilter || '%'  ";
							}
							// With tnMergeContract 0, tcDigitalfilter is pasted after "v." as a
							// column name in both contract views. It must therefore name a column
							// that exists in vcontractindi and in vcontractjoint.
							if (tnMergeContract == 0)
							{
								lcSqli += "select v.cFirmnumber from vcontractindi v ";
								lcSqli += " where v.ccustcode='" + loVelmera.gcFirmnumber + "'";
								lcSqli += " and v.STATUS = 1 ";
								lcSqli += " and v.ACCOUNTHOLDERNAME is not null ";
								lcSqli += " and v.ADDRESS is not null ";
								lcSqli += " and v.CONTACT_PERSON_CENTER is not null ";
								lcSqli += " and v.CONTACT_PERSON_AREA is not null ";
								lcSqli += " and v.PINCODE is not null ";
								lcSqli += " and v.DISTRICT is not null ";
								lcSqli += " and v.COUNTRY is not null ";
								lcSqli += " and v.BRANCHCODE is not null ";
								lcSqli += " and v.";
								lcSqli += tcDigitalfilter + " IS NOT NULL " + lcSqls;
								lcSqli += " union all ";
								lcSqli += "select v.cFirmnumber from vcontractjoint v ";
								lcSqli += " where v.ccustcode='" + loVelmera.gcFirmnumber + "' and v.STATUS = 1 and v.";
								lcSqli += tcDigitalfilter + " IS NOT NULL " + lcSqls;
								// The trailing ')' closes the "cFirmnumber in (" that the main
								// query writes just before it inserts lcSqli.
								lcSqli += ")";
							}
							else
							{
								// The merged form outer-joins vcontractclient with the (+)
								// markers. The cLedgeracc='N' test is part of the join condition,
								// so it removes no contract row and only decides which x rows
								// match.
								lcSqli += "select  v.CFIRMNUMBER ";
								lcSqli += "from vcontractindi v,vcontractclient x ";
								lcSqli += "where v.cFirmnumber=x.cFirmnumber(+) and x.cLedgeracc(+)='N' ";
								lcSqli += " and v.ccustcode='" + loVelmera.gcFirmnumber + "'";
								lcSqli += " and v.nstatus=1 ";
								// Only contracts on tdTransactiondate's day pass. The date falls
								// back to dcontractlogeddate, then to sysdate, and is truncated to
								// the day. It is compared with the parameter written as
								// dd/MMM/yyyy text, which to_date reads with the session's default
								// date format.
								lcSqli += " AND trunc(nvl(v.dtransactiondate,nvl(v.dcontractlogeddate,sysdate))) = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "') and v.cemail";
								lcSqli += " IS NOT NULL ";
								lcSqli += " and v.cAddress1 is not null ";
								lcSqli += " and v.cCity is not null ";
								lcSqli += " and v.cPincode is not null ";
								lcSqli += " and v.cState is not null ";
								lcSqli += " and v.CCountry is not null ";
								lcSqli += " and v.cMobileno is not null ";
								lcSqli += " and nvl(v.nweight,0) >= 0 ";
								lcSqli += " and nvl(v.nrate,0) >= 0 ";
								lcSqli += " and v.cEmail1";
								lcSqli += " IS NOT NULL " + lcSqls;
								lcSqli += " union all ";
								lcSqli += "select  v.CFIRMNUMBER ";
								lcSqli += "from vcontractjoint v,vcontractclient x ";
								lcSqli += "where v.cFirmnumber=x.cFirmnumber(+) and x.cLedgeracc(+)='N' ";
								lcSqli += " AND v.ccustcode='" + loVelmera.gcFirmnumber + "'";
								lcSqli += " and v.nstatus=1 ";
								// The joint view falls back to dentrydate instead, with no sysdate
								// step.
								lcSqli += " AND trunc(nvl(v.dtransactiondate,v.dentrydate)) = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "') and v.cemail";
								lcSqli += " IS NOT NULL " + lcSqls;
								lcSqli += ")";
							}
						}
						else if (tnOnlyfailures == 1)
						{
							lcSqlt = string.Empty;
							if (!string.IsNullOrEmpty(tcClientfilter))
							{
								lcSqlt = " and v.cFirmnumber like '%' || :pClientfilter || '%'  ";
							}
							// Failures have status 2. Unlike the bounced form, this path reads
							// only vcontractindi and has no joint-contract half.
							if (tnMergeContract == 0)
							{
								lcSqli += "select v.cFirmnumber from vcontractindi v ";
								lcSqli += " where v.ccustcode='" + loVelmera.gcFirmnumber + "' and v.";
								lcSqli += tcDigitalfilter + " IS NOT NULL ";
								lcSqli += " and v.STATUS = 2 " + lcSqlt + ")";
							}
							else
							{
								lcSqli += "select  v.CFIRMNUMBER ";
								lcSqli += "from vcontractindi v,vcontractclient x ";
								lcSqli += "where v.cFirmnumber=x.cFirmnumber(+) and x.cLedgeracc(+)='N' ";
								lcSqli += " AND v.ccustcode='" + loVelmera.gcFirmnumber + "'";
								lcSqli += " AND trunc(nvl(v.dtransactiondate,nvl(v.dcontractlogeddate,sysdate))) = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "') and v.cemail";
								lcSqli += " IS NOT NULL ";
								lcSqli += " and v.nstatus=2 " + lcSqlt + ")";
							}
						}
						// The first half reads vconfirmindi with the cash fragment and
						// tcBranchcode. A row needs cvalidbackdate 'N', istciangle above 0,
						// non-negative weight and rate, and filled address and dinterdate fields.
						lcSql = " select ";
						lcSql += "cFirmnumber,cclientname,dTransactiondate ";
						lcSql += ",cAddress1,cAddress2,cAddress3 ";
						lcSql += ",cCity, cArea, cPincode ";
						lcSql += ",cState, CCountry ";
						lcSql += ",cMobileno ,cResiphoneno ";
						lcSql += ",cOffphoneno ";
						// Oracle treats a substr start of 0 as 1, so cbranch is the first two
						// characters, for example 'AB' from 'AB.1234'. The ORDER BY at the end
						// relies on this alias.
						lcSql += ",substr(cFirmnumber,0,2) as cbranch ";
						lcSql += ",cbroker ";
						lcSql += ",nweight,nrate ";
						lcSql += ",cemail ";
						lcSql += ",cemail1 ";
						lcSql += ",istciangle ";
						lcSql += ",nstatus ";
						lcSql += ",cvalidbackdate ";
						lcSql += ",dinterdate ";
						lcSql += ",ctfamily ";
						lcSql += ",csubfamily ";
						lcSql += ",teamleader ";
						lcSql += ",introducer ";
						lcSql += " from vconfirmindi ";
						lcSql += " where cvalidbackdate='N' ";
						lcSql += " and istciangle > 0 " + lcWheret;
						lcSql += " and cFirmnumber is not null ";
						lcSql += " and cclientname is not null ";
						lcSql += " and nvl(nweight,0) >= 0 ";
						lcSql += " and nvl(nrate,0) >= 0 ";
						lcSql += " and cAddress1 is not null ";
						lcSql += " and cCity is not null ";
						lcSql += " and cPincode is not null ";
						lcSql += " and cState is not null ";
						lcSql += " and CCountry is not null ";
						lcSql += " and dinterdate is not null ";
						// Compares the signed value, so angle -4 runs this case without the
						// contact check. For 4, a row needs at least one of cemail, cemail1 or
						// cMobileno.
						if (tnAngleselection == 4)
						{
							lcSql += " and (cemail is not null ";
							lcSql += " or cemail1 is not null ";
							lcSql += " or cMobileno is not null ";
							lcSql += ") ";
						}
						lcSql += " and ccustcode='" + loVelmera.gcFirmnumber + "'";
						// When either flag is set, both halves are limited to the same client set
						// from lcSqli.
						if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
						{
							lcSql += " and cFirmnumber in (" + lcSqli;
						}
						lcSql += tcCashstring + tcBranchcode + tcSubbranchcodes;
						// UNION ALL does not remove duplicates, so a client found in both views
						// appears twice.
						lcSql += " union all ";
						lcSql += " select ";
						lcSql += "cFirmnumber,cclientname,dTransactiondate ";
						lcSql += ",cAddress1,cAddress2,cAddress3 ";
						lcSql += ",cCity, cArea, cPincode ";
						lcSql += ",cState, CCountry ";
						lcSql += ",cMobileno ,cResiphoneno ";
						lcSql += ",cOffphoneno ";
						lcSql += ",substr(cFirmnumber,0,2) as cbranch ";
						lcSql += ",cbroker ";
						lcSql += ",nweight,nrate ";
						lcSql += ",cemail ";
						lcSql += ",cemail1 ";
						lcSql += ",istciangle ";
						lcSql += ",nstatus ";
						lcSql += ",cvalidbackdate ";
						lcSql += ",dinterdate ";
						lcSql += ",ctfamily ";
						lcSql += ",csubfamily ";
						lcSql += ",teamleader ";
						lcSql += ",introducer ";
						// The second half reads vconfirmjoint with the FO fragment and
						// tcSubbranchcode, which always holds the same text as tcBranchcode.
						lcSql += " from vconfirmjoint ";
						lcSql += " where cvalidbackdate='N' ";
						lcSql += " and istciangle > 0 " + lcWhere;
						lcSql += " and cFirmnumber is not null ";
						lcSql += " and cclientname is not null ";
						lcSql += " and nvl(nweight,0) >= 0 ";
						lcSql += " and nvl(nrate,0) >= 0 ";
						lcSql += " and cAddress1 is not null ";
						lcSql += " and cCity is not null ";
						lcSql += " and cPincode is not null ";
						lcSql += " and cState is not null ";
						lcSql += " and CCountry is not null ";
						lcSql += " and dinterdate is not null ";
						if (tnAngleselection == 4)
						{
							lcSql += " and (cemail is not null ";
							lcSql += " or cemail1 is not null ";
							lcSql += " or cMobileno is not null ";
							lcSql += ") ";
						}
						lcSql += " and ccustcode='" + loVelmera.gcFirmnumber + "'";
						if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
						{
							lcSql += " and cFirmnumber in (" + lcSqli;
						}
						lcSql += tcFostring + tcSubbranchcode + tcSubbranchcodes;
						lcSql += " order by ";
						// Any value other than 'Name' or 'Code', including null, sorts by branch
						// and then by code.
						switch (tcOrdercriteria)
						{
							case "Name":
								lcSql += " cclientname";
								break;
							case "Code":
								lcSql += " cFirmnumber";
								break;
							default:
								lcSql += " cbranch,cFirmnumber";
								break;
						}
						break;
					// Angle 2 reads one view twice. 'PRI' rows need cOffphoneno and 'SEC' rows
					// need csecpincode, and cType tells the two apart in the result.
					case 2:
						lcSql = " select ";
						lcSql += "cFirmnumber,cclientname,dTransactiondate ";
						lcSql += ",cAddress1,cAddress2,cAddress3 ";
						lcSql += ",cCity, cArea, cPincode ";
						lcSql += ",cState, CCountry ";
						lcSql += ",cMobileno ,cResiphoneno ";
						lcSql += ",cOffphoneno ";
						lcSql += ",substr(cFirmnumber,0,2) as cbranch ";
						lcSql += ",cbroker ";
						lcSql += ",nweight,nrate ";
						lcSql += ",cemail ";
						lcSql += ",cemail1 ";
						lcSql += ",'PRI' as cType from vbiconfirmedclient where 1=1 ";
						lcSql += " and ccustcode='" + loVelmera.gcFirmnumber + "' ";
						lcSql += " and cvalidbackdate='N' ";
						lcSql += " and cOffphoneno is not null ";
						// Here lcWheret holds the conditions on the part of cFirmnumber after the
						// dot, built for angle 2.
						lcSql = lcSql + tcCashstring + tcBranchcode + tcSubbranchcodes + lcWheret;
						lcSql += " union all ";
						lcSql += " select ";
						lcSql += "cFirmnumber,cclientname,dTransactiondate ";
						lcSql += ",cAddress1,cAddress2,cAddress3 ";
						lcSql += ",cCity, cArea, cPincode ";
						lcSql += ",cState, CCountry ";
						lcSql += ",cMobileno ,cResiphoneno ";
						lcSql += ",cOffphoneno ";
						lcSql += ",substr(cFirmnumber,0,2) as cbranch ";
						lcSql += ",cbroker ";
						lcSql += ",nweight,nrate ";
						lcSql += ",cemail ";
						lcSql += ",cemail1 ";
						lcSql += ",'SEC' as cType from vbiconfirmedclient where 1=1 ";
						lcSql += " and ccustcode='" + loVelmera.gcFirmnumber + "' ";
						lcSql += " and cvalidbackdate='N' ";
						lcSql += " and csecpincode is not null ";
						lcSql = lcSql + tcFostring + tcSubbranchcode + tcSubbranchcodes + lcWhere;
						lcSql += " order by ";
						switch (tcOrdercriteria)
						{
							case "Name":
								lcSql += " cclientname";
								break;
							case "Code":
								lcSql += " cFirmnumber";
								break;
							default:
								lcSql += " cbranch,cFirmnumber";
								break;
						}
						break;
					// Angle 3 takes status 1 primary rows plus secondary rows that have
					// csecpincode, returning csecphone under the cOffphoneno name and an empty
					// cbroker. No client code, name or filter condition is added, so those inputs
					// have no effect here.
					case 3:
						lcSql = " select ";
						lcSql += "cFirmnumber,cclientname,dTransactiondate  ";
						lcSql += ",cAddress1,cAddress2,cAddress3  ,cCity, cArea, cPincode, cState, CCountry, cMobileno ,cResiphoneno  ";
						lcSql += "  ,cOffphoneno,substr(cFirmnumber,0,2) as cbranch,'' as cbroker ,nweight,nrate,cemail,cemail1 from vbiconfirmedclient ";
						lcSql += " where ccustcode='" + loVelmera.gcFirmnumber + "' ";
						lcSql += " and cvalidbackdate='N' ";
						lcSql += " and nstatus=1 ";
						lcSql += tcCashstring + tcBranchcode + tcSubbranchcodes;
						lcSql += " union all ";
						lcSql += " select ";
						lcSql += "cFirmnumber,cclientname,dTransactiondate  ";
						lcSql += ",cAddress1,cAddress2,cAddress3  ,cCity, cArea, cPincode, cState, CCountry, cMobileno ,cResiphoneno  ";
						lcSql += "  ,csecphone as cOffphoneno,substr(cFirmnumber,0,2) as cbranch,'' as cbroker ,nweight,nrate,cemail,cemail1 from vbiconfirmedclient ";
						lcSql += " where ccustcode='" + loVelmera.gcFirmnumber + "' ";
						lcSql += " and cvalidbackdate='N' ";
						lcSql += " and csecpincode is not null ";
						lcSql += tcFostring + tcSubbranchcode + tcSubbranchcodes;
						lcSql += " order by ";
						// Angles 3 and 6 sort only by name or by code. The break inside the if
						// skips the code ordering.
						if (tcOrdercriteria == "Name")
						{
							lcSql += " cclientname";
							break;
						}
						lcSql += " cFirmnumber";
						break;
					// Angle 5 returns only the FO half. lcSql is still empty at this point, so +=
					// starts the text.
					case 5:
						lcSql += " select ";
						lcSql += "cFirmnumber,cclientname,dTransactiondate ";
						lcSql += ",cAddress1,cAddress2,cAddress3 ";
						lcSql += ",cCity, cArea, cPincode ";
						lcSql += ",cState, CCountry ";
						lcSql += ",cMobileno ,cResiphoneno ";
						lcSql += ",cOffphoneno ";
						lcSql += ",substr(cFirmnumber,0,2) as cbranch ";
						lcSql += ",cbroker ";
						lcSql += ",nweight,nrate ";
						lcSql += ",cemail ";
						lcSql += ",cemail1 ";
						lcSql += " from vbiconfirmedclient where 1=1 ";
						lcSql += " and ccustcode='" + loVelmera.gcFirmnumber + "' ";
						lcSql += " and cvalidbackdate='N' ";
						lcSql += " and istciangle > 0 ";
						lcSql = lcSql + tcFostring + tcSubbranchcode + tcSubbranchcodes + lcWhere;
						lcSql += " order by ";
						switch (tcOrdercriteria)
						{
							case "Name":
								lcSql += " cclientname";
								break;
							case "Code":
								lcSql += " cFirmnumber";
								break;
							default:
								lcSql += " cbranch,cFirmnumber";
								break;
						}
						break;
					// Angle 6 returns only the secondary-contact half of angle 3, with the same
					// column renames and no client filters.
					case 6:
						lcSql += " select ";
						lcSql += "cFirmnumber,cclientname,dTransactiondate  ";
						lcSql += ",cAddress1,cAddress2,cAddress3  ,cCity, cArea, cPincode, cState, CCountry, cMobileno ,cResiphoneno  ";
						lcSql += "  ,csecphone as cOffphoneno,substr(cFirmnumber,0,2) as cbranch,'' as cbroker ,nweight,nrate,cemail,cemail1 from vbiconfirmedclient ";
						lcSql += " where ccustcode='" + loVelmera.gcFirmnumber + "' ";
						lcSql += " and cvalidbackdate='N' ";
						lcSql += " and csecpincode is not null ";
						lcSql += tcFostring + tcSubbranchcode + tcSubbranchcodes;
						lcSql += " order by ";
						if (tcOrdercriteria == "Name")
						{
							lcSql += " cclientname";
							break;
						}
						lcSql += " cFirmnumber";
						break;
					case 7:
					case 8:
					case 9:
						// The contract subquery is built exactly as for angles 1 and 4.
						if (tnPrintbouncedcontract == 1)
						{
							lcSqls = string.Empty;
							if (!string.IsNullOrEmpty(tcClientfilter))
							{
								lcSqls = " and v.cFirmnumber like '%' || :pClientfilter || '%'  ";
							}
							if (tnMergeContract == 0)
							{
								lcSqli += "select v.cFirmnumber from vcontractindi v ";
								lcSqli += " where v.ccustcode='" + loVelmera.gcFirmnumber + "'";
								lcSqli += " and v.STATUS = 1 ";
								lcSqli += " and v.ACCOUNTHOLDERNAME is not null ";
								lcSqli += " and v.ADDRESS is not null ";
								lcSqli += " and v.CONTACT_PERSON_CENTER is not null ";
								lcSqli += " and v.CONTACT_PERSON_AREA is not null ";
								lcSqli += " and v.PINCODE is not null ";
								lcSqli += " and v.DISTRICT is not null ";
								lcSqli += " and v.COUNTRY is not null ";
								lcSqli += " and v.BRANCHCODE is not null ";
								lcSqli += " and v.";
								lcSqli += tcDigitalfilter + " IS NOT NULL " + lcSqls;
								lcSqli += " union all ";
								lcSqli += "select v.cFirmnumber from vcontractjoint v ";
								lcSqli += " where v.ccustcode='" + loVelmera.gcFirmnumber + "' and v.STATUS = 1 and v.";
								lcSqli += tcDigitalfilter + " IS NOT NULL " + lcSqls;
								lcSqli += ")";
							}
							else
							{
								lcSqli += "select  v.CFIRMNUMBER ";
								lcSqli += "from vcontractindi v,vcontractclient x ";
								lcSqli += "where v.cFirmnumber=x.cFirmnumber(+) and x.cLedgeracc(+)='N' ";
								lcSqli += " and v.ccustcode='" + loVelmera.gcFirmnumber + "'";
								lcSqli += " and v.nstatus=1 ";
								lcSqli += " AND trunc(nvl(v.dtransactiondate,nvl(v.dcontractlogeddate,sysdate))) = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "') and v.cemail";
								lcSqli += " IS NOT NULL ";
								lcSqli += " and v.cAddress1 is not null ";
								lcSqli += " and v.cCity is not null ";
								lcSqli += " and v.cPincode is not null ";
								lcSqli += " and v.cState is not null ";
								lcSqli += " and v.CCountry is not null ";
								lcSqli += " and v.cMobileno is not null ";
								lcSqli += " and nvl(v.nweight,0) >= 0 ";
								lcSqli += " and nvl(v.nrate,0) >= 0 ";
								lcSqli += " and v.cEmail1";
								lcSqli += " IS NOT NULL " + lcSqls;
								lcSqli += " union all ";
								lcSqli += "select  v.CFIRMNUMBER ";
								lcSqli += "from vcontractjoint v,vcontractclient x ";
								lcSqli += "where v.cFirmnumber=x.cFirmnumber(+) and x.cLedgeracc(+)='N' ";
								lcSqli += " AND v.ccustcode='" + loVelmera.gcFirmnumber + "'";
								lcSqli += " and v.nstatus=1 ";
								lcSqli += " AND trunc(nvl(v.dtransactiondate,v.dentrydate)) = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "') and v.cemail";
								lcSqli += " IS NOT NULL " + lcSqls;
								lcSqli += ")";
							}
						}
						else if (tnOnlyfailures == 1)
						{
							lcSqlt = string.Empty;
							if (!string.IsNullOrEmpty(tcClientfilter))
							{
								lcSqlt = " and v.cFirmnumber like '%' || :pClientfilter || '%'  ";
							}
							if (tnMergeContract == 0)
							{
								lcSqli += "select v.cFirmnumber from vcontractindi v ";
								lcSqli += " where v.ccustcode='" + loVelmera.gcFirmnumber + "' and v.";
								lcSqli += tcDigitalfilter + " IS NOT NULL ";
								lcSqli += " and v.STATUS = 2 " + lcSqlt + ")";
							}
							else
							{
								lcSqli += "select  v.CFIRMNUMBER ";
								lcSqli += "from vcontractindi v,vcontractclient x ";
								lcSqli += "where v.cFirmnumber=x.cFirmnumber(+) and x.cLedgeracc(+)='N' ";
								lcSqli += " AND v.ccustcode='" + loVelmera.gcFirmnumber + "'";
								lcSqli += " AND trunc(nvl(v.dtransactiondate,nvl(v.dcontractlogeddate,sysdate))) = to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy") + "') and v.cemail";
								lcSqli += " IS NOT NULL ";
								lcSqli += " and v.nstatus=2 " + lcSqlt + ")";
							}
						}
						// Unlike angles 1 and 4, each half here also requires a vcontractclient
						// row for the same firm with cLedgeracc 'N'. The ctfamily, csubfamily,
						// teamleader and introducer columns are not selected.
						lcSql = " select ";
						lcSql += "cFirmnumber,cclientname,dTransactiondate ";
						lcSql += ",cAddress1,cAddress2,cAddress3 ";
						lcSql += ",cCity, cArea, cPincode ";
						lcSql += ",cState, CCountry ";
						lcSql += ",cMobileno ,cResiphoneno ";
						lcSql += ",cOffphoneno ";
						lcSql += ",substr(cFirmnumber,0,2) as cbranch ";
						lcSql += ",cbroker ";
						lcSql += ",nweight,nrate ";
						lcSql += ",cemail ";
						lcSql += ",cemail1 ";
						lcSql += ",istciangle ";
						lcSql += ",nstatus ";
						lcSql += ",cvalidbackdate ";
						lcSql += ",dinterdate ";
						lcSql += " from vconfirmindi t ";
						lcSql += " where t.cvalidbackdate='N' ";
						lcSql += " and exists (select 1 from vcontractclient x where x.cFirmnumber=t.cFirmnumber ";
						lcSql += " and x.ccustcode='" + loVelmera.gcFirmnumber + "'";
						lcSql += " and x.cLedgeracc='N') ";
						lcSql += " and ccustcode='" + loVelmera.gcFirmnumber + "' ";
						lcSql += " and cFirmnumber is not null ";
						lcSql += " and cclientname is not null ";
						lcSql += " and nvl(nweight,0) >= 0 ";
						lcSql += " and nvl(nrate,0) >= 0 ";
						lcSql += " and cAddress1 is not null ";
						lcSql += " and cCity is not null ";
						lcSql += " and cPincode is not null ";
						lcSql += " and cState is not null ";
						lcSql += " and CCountry is not null ";
						lcSql += " and dTransactiondate is not null ";
						// Angles 8 and 9 add an email or mobile requirement. As elsewhere the
						// signed value is compared, so -8 and -9 get neither.
						if (tnAngleselection == 8)
						{
							lcSql += " and cemail is not null " + lcWheret;
						}
						else if (tnAngleselection == 9)
						{
							lcSql += " and cMobileno is not null " + lcWheret;
						}
						else
						{
							lcSql += lcWheret;
						}
						lcSql += tcCashstring + tcBranchcode + tcSubbranchcodes;
						lcSql += " and dinterdate is not null ";
						if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
						{
							lcSql += " and cFirmnumber in (" + lcSqli;
						}
						lcSql += " union all ";
						lcSql += " select ";
						lcSql += "cFirmnumber,cclientname,dTransactiondate ";
						lcSql += ",cAddress1,cAddress2,cAddress3 ";
						lcSql += ",cCity, cArea, cPincode ";
						lcSql += ",cState, CCountry ";
						lcSql += ",cMobileno ,cResiphoneno ";
						lcSql += ",cOffphoneno ";
						lcSql += ",substr(cFirmnumber,0,2) as cbranch ";
						lcSql += ",cbroker ";
						lcSql += ",nweight,nrate ";
						lcSql += ",cemail ";
						lcSql += ",cemail1 ";
						lcSql += ",istciangle ";
						lcSql += ",nstatus ";
						lcSql += ",cvalidbackdate ";
						lcSql += ",dinterdate ";
						lcSql += " from vconfirmjoint t ";
						lcSql += " where t.cvalidbackdate='N' ";
						lcSql += " and exists (select 1 from vcontractclient x where x.cFirmnumber=t.cFirmnumber ";
						lcSql += " and x.ccustcode='" + loVelmera.gcFirmnumber + "'";
						lcSql += " and x.cLedgeracc='N') ";
						lcSql += " and ccustcode='" + loVelmera.gcFirmnumber + "' ";
						lcSql += " and cFirmnumber is not null ";
						lcSql += " and cclientname is not null ";
						lcSql += " and nvl(nweight,0) >= 0 ";
						lcSql += " and nvl(nrate,0) >= 0 ";
						lcSql += " and cvalidbackdate='N' ";
						lcSql += " and istciangle > 0 " + lcWhere;
						lcSql += " and CCountry is not null ";
						lcSql += " and dTransactiondate is not null ";
						lcSql += " and cPincode is not null ";
						lcSql += " and cAddress1 is not null ";
						// The second half repeats the angle 8 and 9 contact checks. In this shape
						// istciangle > 0 is tested only on this half.
						if (tnAngleselection == 8)
						{
							lcSql += " and cemail is not null ";
						}
						if (tnAngleselection == 9)
						{
							lcSql += " and cMobileno is not null ";
						}
						lcSql += " and dinterdate is not null ";
						if (tnOnlyfailures == 1 || tnPrintbouncedcontract == 1)
						{
							lcSql += " and cFirmnumber in (" + lcSqli;
						}
						lcSql += tcFostring + tcSubbranchcode + tcSubbranchcodes;
						lcSql += " order by ";
						switch (tcOrdercriteria)
						{
							case "Name":
								lcSql += " cclientname";
								break;
							case "Code":
								lcSql += " cFirmnumber";
								break;
							default:
								lcSql += " cbranch,cFirmnumber";
								break;
						}
						break;
				}
				// The command uses the connection checked at the start; nothing in this method
				// opens it.
				OracleCommand loCommand = new OracleCommand(lcSql, loVelmera.gcConn);
				// ODP.NET binds by position by default. Binding by name lets each parameter be
				// added once, even though :pClientfilter can occur several times in the text.
				loCommand.BindByName = true;
				// Parameters are added only for placeholders present in the text, so an angle that
				// ignores the filters binds nothing. Asterisks are stripped from the filter value,
				// so 'AB*' searches for '%AB%'.
				if (lcSql.Contains(":pClientfilter")) loCommand.Parameters.Add("pClientfilter", tcClientfilter.Replace("*", ""));
				if (lcSql.Contains(":pStartclientcode")) loCommand.Parameters.Add("pStartclientcode", tcStartclientcode);
				if (lcSql.Contains(":pEndclientcode")) loCommand.Parameters.Add("pEndclientcode", tcEndclientcode);
				if (lcSql.Contains(":pStartclientname")) loCommand.Parameters.Add("pStartclientname", tcStartclientname);
				if (lcSql.Contains(":pEndclientname")) loCommand.Parameters.Add("pEndclientname", tcEndclientname);
				// The adapter is stored on loVelmera and stays there after the call returns.
				loVelmera.moDataadapter = new OracleDataAdapter(loCommand);
				int asz = loVelmera.moDataadapter.Fill(loDatatable);
				// The row count is appended directly after the text with no separator, so 42 rows
				// gives 'Client Retrieved Successfully42'.
				loVelmera.gcErrormessage = "Client Retrieved Successfully" + loDatatable.Rows.Count.ToString();
				return loDatatable;
			}
			catch (Exception ex)
			{
				i = 0;
				// Reads a line number from the stack trace when it contains ':line N'. Otherwise i
				// stays 0 and the message shows 'LINE NO0'.
				if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line "))
				{
					if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, ":line ").Index > 0)
					{
						int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out i);
					}
				}
				// GetCurrentMethod inside the catch still names this method, so the message reads
				// 'Form Name : getClientlisttable'.
				loVelmera.gcErrormessage = "Error : " + ex.Message + "" + Environment.NewLine + "Form Name : " + MethodBase.GetCurrentMethod().Name + "  " + "LINE NO" + i + "";
				if (((DbConnection)loVelmera.gcConn).State == System.Data.ConnectionState.Open) ((DbConnection)loVelmera.gcConn).Close();
				// The log receives the SQL text built so far. It may be partial, or empty if the
				// failure came before the query switch.
				loVelmera.WriteToErrorLog("Form Name " + MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSql);
				// The null return, with gcErrormessage already set, is how callers learn that the
				// query failed.
				return null;
			}
		}
	}
}
