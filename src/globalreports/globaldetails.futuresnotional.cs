/*
 * Builds and runs one Oracle query that combines futures trade rows from trdbook with notional
 * rows from trdnotionalinteg by UNION ALL and returns them as one DataTable. Session state on
 * loVelmera supplies the open connection, firm number, user id and branch lists, and receives the
 * adapter, the status text and any error text. The method first stops when the connection is not
 * open or when a 32-bit process runs on a 64-bit OS. It then builds branch, client, exchange, book
 * type, settlement, firm and date clauses as SQL text and appends each one to the half of the
 * union it names. The dates are bound as :lddate1 and :lddate2; on success the table is returned,
 * and on any failure null is returned with gcErrormessage set.
 */
using System;
using System.Data;

namespace globalreports
{
	public partial class globaldetails
	{
		/// <summary>
		/// Returns the combined rows, or null on a closed connection, a 32-bit process on a 64-bit
		/// OS, or any exception; in each null case loVelmera.gcErrormessage says why. tcMainstring
		/// and tcSubstring are pasted unchanged into both halves of the union, so each must be
		/// empty or begin with a conjunction such as " and ", and may name only tables or columns
		/// present in both FROM lists, such as trdclientmaster. The connection is closed before
		/// returning unless the caller's method name upper-cases to GETCONTRACTNOTEDATA.
		/// </summary>
		public DataTable Futuresnotionalplincl(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, int tnIgnoreexchange, string tchavingfilter, string tcTransactiontype, bool tlIgnorebroughtforward, string tcClientfilter, int tnIgnoreExtra, int tnMarkethistory, DateTime tdMarketdate, string tcFirmfilter, Velmera.branomex loVelmera, string tcProductfilter, string tcScripfilter, AldeRia.branomex loAldeRia, int tnExcludeOptionsbf)
		{
			// lcQuery is declared outside the try block so the catch block can pass the query text
			// built so far to the error log.
			string lcQuery = string.Empty;
			string lcEntireexchangeclause;
			string lcEntirebooktypeclause;
			string lcExchangeclause;
			string lcNotionalexchangeclause;
			string lcBooktypeclause;
			string lcNotionalbooktypeclause;
			string lcSettlementclause;
			string lcNotionalsettlementclause;
			string lcFirmclause;
			string lcNotionalfirmclause;
			string lcDateclause;
			string lcNotionaldateclause;
			string lcBinclause;
			string lcBranchclause;
			string lcFinalbranchclause;
			// lnNounused is the loop index for the branch lists and later holds the row count
			// returned by Fill.
			int lnNounused;
			lnNounused = 0;
			DataTable loProcessdt;
			string lcClientdefinition;
			string lcClientdescription;
			try
			{
				// A closed connection ends the call at once; nothing here opens gcConn, so the
				// caller must open it first.
				if (loVelmera.gcConn.State != ConnectionState.Open)
				{
					loVelmera.gcErrormessage = "CONNECTION TO DATABASE FAILED..";
					return null;
				}
				// On a 64-bit OS the process itself must be 64-bit; otherwise the connection is
				// closed and null is returned before any SQL is built.
				if (Environment.Is64BitOperatingSystem == true)
				{
					if (Environment.Is64BitProcess == false)
					{
						loVelmera.gcErrormessage = "TRYING TO ACCESS 64 BIT FROM 32 BIT ASSEMBLY.";
						if (loVelmera.gcConn.State == ConnectionState.Open)
						{
							loVelmera.gcConn.Close();
						}
						return null;
					}
				}
				lcEntireexchangeclause = null;
				lcEntirebooktypeclause = null;
				lcExchangeclause = null;
				lcNotionalexchangeclause = null;
				lcBooktypeclause = null;
				lcNotionalbooktypeclause = null;
				lcSettlementclause = null;
				lcNotionalsettlementclause = null;
				lcFirmclause = null;
				lcNotionalfirmclause = null;
				lcDateclause = null;
				lcNotionaldateclause = null;
				// lcBinclause, lcBranchclause, lcClientdefinition and lcClientdescription keep
				// these null or empty values, and a null string concatenates as nothing in the
				// query text.
				lcBinclause = null;
				lcBranchclause = null;
				lcClientdefinition = null;
				lcClientdescription = null;
				lcQuery = string.Empty;
				// lcWhereclause limits trdbook by branch, and lcBrokeragefirmclause limits
				// trdnotionalinteg by bpbranchcode. Both stay empty, so no branch limit applies,
				// when gcBranchid does not start with "$" or equals "$branch".
				string lcWhereclause;
				string lcBrokeragefirmclause;
				lcWhereclause = "";
				lcBrokeragefirmclause = "";
				lcFinalbranchclause = "";
				// Substring(0, 1) throws on an empty gcBranchid; the catch block then logs the
				// error and returns null.
				if (loVelmera.gcBranchid.Substring(0, 1) == "$")
				{
					if ((loVelmera.gcBranchid != "$branch"))
					{
						// A gnSubho of 1 selects the sub-branch list; any other value limits both
						// halves to the single gcBranchcode.
						if (loVelmera.gnSubho == 1)
						{
							lnNounused = 0;
							// Up to 75 sub-branches, or an individual login, are written as a
							// literal IN list. Longer lists use a vumasub subquery keyed by firm
							// number and user id instead.
							if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
							{
								lcWhereclause = " and trdbook.branchcode in (";
								lcBrokeragefirmclause = " and trdnotionalinteg.bpbranchcode in (";
								// Each entry is quoted and followed by a comma, and a blank next
								// entry ends the list early. Example: entries B1, B2 and "" give "
								// and trdbook.branchcode in ('B1','B2')". B1 is appended and B2 is
								// not blank, so the loop continues; B2 is appended, the next entry
								// is blank, so the trailing comma becomes ")" and the loop breaks.
								for (lnNounused = 0; lnNounused <= loVelmera.gaSubbranchho.Length - 1; lnNounused++)
								{
									lcWhereclause = lcWhereclause + "'" + loVelmera.gaSubbranchho[lnNounused] + "',";
									lcBrokeragefirmclause = lcBrokeragefirmclause + "'" + loVelmera.gaSubbranchho[lnNounused] + "',";
									if ((lnNounused + 1) <= (loVelmera.gaSubbranchho.Length - 1))
									{
										if (loVelmera.gaSubbranchho[lnNounused + 1].Trim() != string.Empty)
										{
											lcWhereclause = lcWhereclause + "";
											lcBrokeragefirmclause = lcBrokeragefirmclause + "";
										}
										else
										{
											lcWhereclause = lcWhereclause.TrimEnd(',') + ")";
											lcBrokeragefirmclause = lcBrokeragefirmclause.TrimEnd(',') + ")";
											break;
										}
									}
								}
								// If the loop reached the end of the array without meeting a blank
								// entry, the trailing comma is still there and is replaced by the
								// closing parenthesis here.
								if (lcWhereclause.EndsWith(","))
								{
									lcWhereclause = lcWhereclause.TrimEnd(',') + ")";
									lcBrokeragefirmclause = lcBrokeragefirmclause.TrimEnd(',') + ")";
								}
							}
							else
							{
								// The database evaluates the subquery, so the length of the query
								// text no longer depends on how many sub-branches exist.
								lcWhereclause = " and trdbook.branchcode in (select subbranchcode from vumasub";
								lcWhereclause = lcWhereclause + " where branchcode = '" + loVelmera.gcFirmnumber + "' and userid = '" + loVelmera.gcUserid + "')";
								lcWhereclause = lcWhereclause + "";
								lcBrokeragefirmclause = " and trdnotionalinteg.bpbranchcode in (select subbranchcode from vumasub";
								lcBrokeragefirmclause = lcBrokeragefirmclause + " where branchcode = '" + loVelmera.gcFirmnumber + "' and userid = '" + loVelmera.gcUserid + "')";
								lcBrokeragefirmclause = lcBrokeragefirmclause + "";
							}
							// Any one of these relation flags adds a clause that keeps only
							// clients whose trdrel relation is in gaSubbranchcode. The clause
							// opens two parentheses, one for the subquery and one for its IN list,
							// so it is closed with "))".
							if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
							{
								lnNounused = 0;
								lcFinalbranchclause = lcFinalbranchclause + " and trdclientmaster.clicode in (select trdrel.clicode from trdrel where trdrel.relation in (";
								for (lnNounused = 0; lnNounused <= loVelmera.gaSubbranchcode.Length - 1; lnNounused++)
								{
									// The first flag set in this order picks the branch. Every
									// branch appends the quoted code once, except the cross-dealer
									// branch, which appends it twice.
									if (loVelmera.gnFamilyfilter == 1)
									{
										lcFinalbranchclause = lcFinalbranchclause + "'" + loVelmera.gaSubbranchcode[lnNounused] + "',";
									}
									else if (loVelmera.gnSubFamilyfilter == 1)
									{
										lcFinalbranchclause = lcFinalbranchclause + "'" + loVelmera.gaSubbranchcode[lnNounused] + "',";
									}
									else if (loVelmera.gnDealerfilter == 1)
									{
										lcFinalbranchclause = lcFinalbranchclause + "'" + loVelmera.gaSubbranchcode[lnNounused] + "',";
									}
									else if (loVelmera.gnCurDealerfilter == 1)
									{
										lcFinalbranchclause = lcFinalbranchclause + "'" + loVelmera.gaSubbranchcode[lnNounused] + "',";
									}
									else if (loVelmera.gnCrossdealerfilter == 1)
									{
										lcFinalbranchclause = lcFinalbranchclause + "'" + loVelmera.gaSubbranchcode[lnNounused] + "'," + "'" + loVelmera.gaSubbranchcode[lnNounused] + "',";
									}
									else if (loVelmera.gnTeamleaderfilter == 1)
									{
										lcFinalbranchclause = lcFinalbranchclause + "'" + loVelmera.gaSubbranchcode[lnNounused] + "',";
									}
									else if (loVelmera.gnIntroducerfilter == 1)
									{
										lcFinalbranchclause = lcFinalbranchclause + "'" + loVelmera.gaSubbranchcode[lnNounused] + "',";
									}
									else
									{
										lcFinalbranchclause = lcFinalbranchclause + "'" + loVelmera.gaSubbranchcode[lnNounused] + "',";
									}
									// The list ends early in the same way as the branch list: a
									// blank next code closes the clause with "))" and stops the
									// loop. Example: codes R1 and "" give "... relation in
									// ('R1'))".
									if ((lnNounused + 1) <= (loVelmera.gaSubbranchcode.Length - 1))
									{
										if (loVelmera.gaSubbranchcode[lnNounused + 1].Trim() != string.Empty)
										{
											lcFinalbranchclause = lcFinalbranchclause + "";
										}
										else
										{
											lcFinalbranchclause = lcFinalbranchclause.TrimEnd(',') + "))";
											break;
										}
									}
								}
								// Closes the clause when the array ran out without a blank entry.
								if (lcFinalbranchclause.EndsWith(","))
								{
									lcFinalbranchclause = lcFinalbranchclause.TrimEnd(',') + "))";
								}
							}
						}
						else
						{
							// Without sub-branch access, both halves are limited to the user's own
							// gcBranchcode.
							lcWhereclause = " and trdbook.branchcode in ('" + loVelmera.gcBranchcode + "')";
							lcBrokeragefirmclause = " and trdnotionalinteg.bpbranchcode in ('" + loVelmera.gcBranchcode + "')";
						}
					}
				}
				loProcessdt = new DataTable();
				string lcFirmfilter;
				string lcClientfilter;
				lcFirmfilter = string.Empty;
				lcClientfilter = string.Empty;
				// Only the text before the first '~' of tcClientfilter is used, with single quotes
				// doubled. Example: "C01~Name" filters trdbook.clicode and trdnotionalinteg.poabb
				// on 'C01'.
				if (!(string.IsNullOrEmpty(tcClientfilter)))
				{
					lcFirmfilter = " and trdbook.clicode = '" + tcClientfilter.Split('~')[0].Replace("'", "''") + "' ";
					lcClientfilter = " and trdnotionalinteg.poabb = '" + tcClientfilter.Split('~')[0].Replace("'", "''") + "' ";
				}
				// These two fragments carry the :lddate1 and :lddate2 bind names, which are added
				// as named parameters just before Fill. Every clause built from them therefore
				// needs both names bound.
				lcEntireexchangeclause = " and trdbook.barind = 'B' and trdbook.bargain >= :lddate1 and trdbook.bargain <= :lddate2 ";
				lcEntirebooktypeclause = " and trdnotionalinteg.barind <> 'B' and trdnotionalinteg.bargaindate >= :lddate1 and trdnotionalinteg.bargaindate <= :lddate2 ";
				// When tnEntireexchange is 0, tcExchangecode is a comma-separated list that
				// becomes a quoted IN list; "X1,X2" gives in ('X1','X2'). Quotes are doubled
				// before commas are expanded, so a quote inside a code does not end the value
				// early.
				if (tnEntireexchange == 0)
				{
					lcExchangeclause = " and trdbook.exchange in ('" + tcExchangecode.Replace("'", "''").Replace(",", "','") + "')";
				}
				else
				{
					lcExchangeclause = "";
				}
				if (tnEntireexchange == 0)
				{
					lcNotionalexchangeclause = " and trdnotionalinteg.exchange in ('" + tcExchangecode.Replace("'", "''").Replace(",", "','") + "')";
				}
				else
				{
					lcNotionalexchangeclause = "";
				}
				// Book type filtering applies only when both the exchange flag and the book type
				// flag are 0.
				if ((tnEntireexchange == 0 && tnEntirebooktype == 0))
				{
					lcBooktypeclause = " and trdbook.booktype in ('" + tcBooktypecode.Replace("'", "''").Replace(",", "','") + "')";
				}
				else
				{
					lcBooktypeclause = "";
				}
				if ((tnEntireexchange == 0 && tnEntirebooktype == 0))
				{
					lcNotionalbooktypeclause = " and trdnotionalinteg.booktype in ('" + tcBooktypecode.Replace("'", "''").Replace(",", "','") + "')";
				}
				else
				{
					lcNotionalbooktypeclause = "";
				}
				lcSettlementclause = "";
				lcNotionalsettlementclause = "";
				// Settlement limits apply only for a specific exchange and only when both numbers
				// are non-zero. Equal numbers give an equality test; otherwise a range is used, so
				// 5 and 8 give settno >= 5 and settno <= 8.
				if (tnEntireexchange == 0)
				{
					if (tnStartsettlement != 0 && tnEndSettlement != 0)
					{
						if (tnStartsettlement == tnEndSettlement)
						{
							lcSettlementclause = lcEntireexchangeclause + " and trdbook.settno = " + tnStartsettlement + " ";
							lcNotionalsettlementclause = lcEntirebooktypeclause + " and trdnotionalinteg.settno = " + tnStartsettlement + " ";
						}
						else
						{
							lcSettlementclause = lcEntireexchangeclause + " and trdbook.settno >= " + tnStartsettlement + lcEntireexchangeclause + " and trdbook.settno <= " + tnEndSettlement + " ";
							lcNotionalsettlementclause = lcEntirebooktypeclause + " and trdnotionalinteg.settno >= " + tnStartsettlement + lcEntirebooktypeclause + " and trdnotionalinteg.settno <= " + tnEndSettlement + " ";
						}
					}
				}
				// A non-zero tnIgnorefirmnumber filters on the comma list in tcFirmfilter, while
				// zero filters on the session firm number.
				if (tnIgnorefirmnumber != 0)
				{
					lcFirmclause = " and trdbook.firmnumber in ('" + tcFirmfilter.Replace("'", "''").Replace(",", "','") + "')";
				}
				else
				{
					lcFirmclause = lcEntireexchangeclause + " and trdbook.firmnumber in ('" + loVelmera.gcFirmnumber + "')";
				}
				if (tnIgnorefirmnumber != 0)
				{
					lcNotionalfirmclause = " and trdnotionalinteg.firmnumber in ('" + tcFirmfilter.Replace("'", "''").Replace(",", "','") + "')";
				}
				else
				{
					lcNotionalfirmclause = lcEntirebooktypeclause + " and trdnotionalinteg.firmnumber in ('" + loVelmera.gcFirmnumber + "')";
				}
				// Dates are written into the text as dd-MMM-yyyy, taking the month abbreviation
				// from the current culture, and Oracle parses them back with to_date and
				// 'dd-mon-yyyy'. When start equals end, this text holds only the lower bound.
				if (tdStartdate == tdEnddate)
				{
					lcDateclause = lcEntireexchangeclause + " and trdbook.bargain >= to_date('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-mon-yyyy') ";
					lcNotionaldateclause = lcEntirebooktypeclause + " and trdnotionalinteg.bargaindate >= to_date('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-mon-yyyy') ";
				}
				else
				{
					lcDateclause = lcEntireexchangeclause + " and trdbook.bargain >= to_date('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-mon-yyyy') " + lcEntireexchangeclause + " and trdbook.bargain <= to_date('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-mon-yyyy') ";
					lcNotionaldateclause = lcEntirebooktypeclause + " and trdnotionalinteg.bargaindate >= to_date('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-mon-yyyy') " + lcEntirebooktypeclause + " and trdnotionalinteg.bargaindate <= to_date('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-mon-yyyy') ";
				}
				lcBinclause = "";
				// The first half reads booked trades joined to trd_client_master on clicode. Its
				// column names become the result's column names, and its 38 columns must match the
				// second half in count and order for UNION ALL to work.
				lcQuery = lcQuery + "select trdbook.transactionnumber, ";
				lcQuery = lcQuery + "trdbook.exchange exchange, trdbook.contract segment, ";
				lcQuery = lcQuery + "trdclientmaster.clibb, trdbook.tmark, trdbook.normal, ";
				lcQuery = lcQuery + "trdbook.competitive, trdbook.sauda_date, ";
				lcQuery = lcQuery + "trdbook.bargain, trdbook.branchcode, trdbook.settno, ";
				lcQuery = lcQuery + "trdbook.settype, trdbook.booktype, trdbook.scrip_cd, ";
				lcQuery = lcQuery + "trdbook.series, trdbook.order_no, trdbook.dp_type,  ";
				lcQuery = lcQuery + "trdbook.exchange exchange, trdbook.sett_no settlementnumber, trdclientmaster.subbranchcode, ";
				lcQuery = lcQuery + "trdbook.sett_type settlementtype, ";
				lcQuery = lcQuery + "trdbook.booktype, trdbook.pro_cli, ";
				lcQuery = lcQuery + "trdbook.tradefor, trdbook.marketrate, ";
				lcQuery = lcQuery + "trdbook.contractnumber, trdbook.contractstatus,  ";
				lcQuery = lcQuery + "trdbook.valuetype, trdbook.isin, trdbook.productcode, ";
				lcQuery = lcQuery + "round(trdbook.contractvalue,2) contractvalue, round(trdbook.contractvalue,2) contractvalue, ";
				lcQuery = lcQuery + "round(trdbook.contractvalue,2) contractvalue, trdbook.orderqty, ";
				lcQuery = lcQuery + "trdbook.settlementvalue, trdclientmaster.product, trdbook.branchcode, trdbook.pro_cli  ";
				lcQuery = lcQuery + "from trdbook, trd_client_master trdclientmaster";
				lcQuery = lcQuery + " where trdbook.exchange is not null ";
				lcQuery = lcQuery + " and trdbook.clicode = trdclientmaster.clicode " + lcClientdefinition + lcClientdescription + lcBinclause;
				lcQuery = lcQuery + lcExchangeclause + lcBooktypeclause + lcSettlementclause + lcFirmclause + lcWhereclause + lcFinalbranchclause;
				lcQuery = lcQuery + tcMainstring + tcSubstring + lcDateclause + lcFirmfilter + " ";
				lcQuery = lcQuery + " and trdbook.cancelled <> '1' ";
				lcQuery = lcQuery + "and trdbook.cancelled = '0' ";
				lcQuery = lcQuery + "and trdbook.reversaldate is null ";
				lcQuery = lcQuery + "and trdbook.internal = '0' ";
				lcQuery = lcQuery + "and trdbook.clicode Is Not Null ";
				lcQuery = lcQuery + "and trdbook.firmnumber Is Not Null ";
				lcQuery = lcQuery + "and trdbook.exchange Is Not Null ";
				lcQuery = lcQuery + "and trdbook.segment Is Not Null ";
				lcQuery = lcQuery + "and trdbook.contract Is Not Null ";
				lcQuery = lcQuery + "and trdbook.branchcode Is Not Null ";
				lcQuery = lcQuery + "and trdbook.booktype Is Not Null ";
				lcQuery = lcQuery + "and trdbook.dp_type Is Not Null ";
				lcQuery = lcQuery + "and trdbook.tmark Is Not Null ";
				lcQuery = lcQuery + "and trdbook.normal Is Not Null ";
				lcQuery = lcQuery + "and trdbook.settno Is Not Null ";
				lcQuery = lcQuery + "and trdbook.settype Is Not Null ";
				// Only the trdbook half can drop option rows; trdnotionalinteg rows are not
				// filtered on strike price.
				if (tnExcludeOptionsbf == 1)
				{
					lcQuery = lcQuery + "and trdbook.strikeprice is null ";
				}
				lcQuery = lcQuery + "and trdbook.transactionnumber Is Not Null ";
				lcQuery = lcQuery + "and trdbook.branchcode || trdbook.dp_type||'/'||trdbook.dpam_id  Is Not Null ";
				lcQuery = lcQuery + "and trdbook.sauda_date  Is Not Null ";
				lcQuery = lcQuery + "and trdbook.pro_cli  Is Not Null ";
				lcQuery = lcQuery + "and trdbook.clibb  Is Not Null ";
				lcQuery = lcQuery + "and trdbook.clibb Is Not Null ";
				lcQuery = lcQuery + "and trdbook.tradefor Is Not Null ";
				lcQuery = lcQuery + "and trdbook.marketrate Is Not Null ";
				lcQuery = lcQuery + "and trdbook.contractnumber Is Not Null ";
				lcQuery = lcQuery + "and trdbook.contractstatus Is Not Null ";
				lcQuery = lcQuery + "and trdbook.clibb!=trdbook.pro_cli ";
				lcQuery = lcQuery + "and trdbook.valuetype Is Not Null ";
				lcQuery = lcQuery + "and trdbook.isin Is Not Null ";
				lcQuery = lcQuery + "and trdbook.productcode Is Not Null ";
				lcQuery = lcQuery + "and trdclientmaster.product Is Not Null ";
				lcQuery = lcQuery + "and trdbook.series Is Not Null ";
				lcQuery = lcQuery + "and trdbook.contractvalue Is Not Null ";
				lcQuery = lcQuery + "and trdbook.clicode||trdbook.series||trdbook.contractnumber||trdbook.instrumentname||trdbook.exchange||trdbook.segment Is Not Null ";
				lcQuery = lcQuery + "and trdbook.orderqty Is Not Null ";
				lcQuery = lcQuery + "and trdbook.settlementvalue Is Not Null ";
				lcQuery = lcQuery + "and trdbook.marketrate Is Not Null ";
				lcQuery = lcQuery + "";
				lcQuery = lcQuery + "";
				lcQuery = lcQuery + " ";
				// The notional half fills columns that trdnotionalinteg lacks with constants:
				// transactionnumber and marketrate 0, tradefor and valuetype 'N', and empty
				// contractstatus and isin. Quantity fills the three contractvalue columns and
				// orderqty, and rounded business fills settlementvalue.
				lcQuery = lcQuery + "union all ";
				lcQuery = lcQuery + "select";
				lcQuery = lcQuery + " 0 transactionnumber,";
				lcQuery = lcQuery + "trdnotionalinteg.exchange exchange, ";
				lcQuery = lcQuery + "trdnotionalinteg.segment segment, ";
				lcQuery = lcQuery + "trdnotionalinteg.poabb clibb, trdnotionalinteg.tmark, trdnotionalinteg.tmark normal, ";
				lcQuery = lcQuery + "trdnotionalinteg.migration competitive, to_char(trdnotionalinteg.bargaindate, 'dd-mon-yyyy') sauda_date, ";
				lcQuery = lcQuery + "trdnotionalinteg.bargaindate bargain, trdnotionalinteg.bpbranchcode, trdnotionalinteg.sett_no, ";
				lcQuery = lcQuery + "trdnotionalinteg.sett_type, trdclientmaster.booktype booktype, trdnotionalinteg.poparty scrip_cd, ";
				lcQuery = lcQuery + "trdnotionalinteg.migration series, trdnotionalinteg.inst_code order_no, trdnotionalinteg.brretcd dp_type,  ";
				lcQuery = lcQuery + "trdnotionalinteg.exchange exchange, trdnotionalinteg.settno settlementnumber, trdnotionalinteg.subbranchcode, ";
				lcQuery = lcQuery + "trdnotionalinteg.pf settlementtype, ";
				lcQuery = lcQuery + "trdnotionalinteg.booktype, trdnotionalinteg.trclcode pro_cli, ";
				lcQuery = lcQuery + "'N' tradefor, 0 marketrate, ";
				lcQuery = lcQuery + "trdnotionalinteg.contractnumber, '' contractstatus,  ";
				lcQuery = lcQuery + "'N' valuetype, '' isin, trdnotionalinteg.st_product productcode, ";
				lcQuery = lcQuery + "round(trdnotionalinteg.quantity) contractvalue, round(trdnotionalinteg.quantity) contractvalue, ";
				lcQuery = lcQuery + "round(trdnotionalinteg.quantity) contractvalue, trdnotionalinteg.quantity orderqty, ";
				lcQuery = lcQuery + "round(trdnotionalinteg.business) settlementvalue, trdclientmaster.product, trdclientmaster.branchcode ,trdnotionalinteg.poabb  ";
				lcQuery = lcQuery + "from ";
				lcQuery = lcQuery + " trdnotionalinteg, trd_client_master trdclientmaster ";
				lcQuery = lcQuery + " where trdnotionalinteg.exchange is not null ";
				// This half reuses lcFinalbranchclause, tcMainstring and tcSubstring from the
				// first half, so those fragments must also be valid against this FROM list.
				lcQuery = lcQuery + " and trdnotionalinteg.poabb = trdclientmaster.clicode " + lcNotionalexchangeclause;
				lcQuery = lcQuery + lcNotionalbooktypeclause + lcNotionalsettlementclause + lcNotionalfirmclause + lcBrokeragefirmclause + lcFinalbranchclause + lcBranchclause;
				lcQuery = lcQuery + tcMainstring + tcSubstring + lcNotionaldateclause + lcClientfilter + " ";
				lcQuery = lcQuery + " and trdnotionalinteg.cancelled <> '1' ";
				lcQuery = lcQuery + "and trdnotionalinteg.cancelled = '0' ";
				lcQuery = lcQuery + "and trdnotionalinteg.reversaldate Is Null ";
				lcQuery = lcQuery + "and trdnotionalinteg.internal = '0' ";
				lcQuery = lcQuery + "and trdnotionalinteg.poabb Is Not Null ";
				lcQuery = lcQuery + "and trdnotionalinteg.bpbranchcode||trdnotionalinteg.brretcd  Is Not Null ";
				lcQuery = lcQuery + "and to_char(trdnotionalinteg.bargaindate, 'dd-mon-yyyy')  Is Not Null ";
				lcQuery = lcQuery + "and trdnotionalinteg.quantity  Is Not Null ";
				lcQuery = lcQuery + "and trdnotionalinteg.st_product Is Not Null ";
				// A notional row is kept only when its book type matches its client's master
				// record.
				lcQuery = lcQuery + "and trdnotionalinteg.booktype=trdclientmaster.booktype ";
				lcQuery = lcQuery + "and trdnotionalinteg.business Is Not Null ";
				lcQuery = lcQuery + "and trdclientmaster.product Is Not Null ";
				lcQuery = lcQuery + "and trdnotionalinteg.migration Is Not Null ";
				lcQuery = lcQuery + "and trdnotionalinteg.inst_code Is Not Null ";
				lcQuery = lcQuery + "and trdnotionalinteg.exchange||trdnotionalinteg.migration||trdnotionalinteg.tmark||trdnotionalinteg.st_product Is Not Null ";
				// Whatever tnIgnorefirmnumber is, notional rows are also tied to the session firm
				// number through firmnumber, bpfirmnumber and the client master's firmnumber.
				lcQuery = lcQuery + " and trdnotionalinteg.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
				lcQuery = lcQuery + "and trdnotionalinteg.exchange Is Not Null ";
				lcQuery = lcQuery + "and trdnotionalinteg.segment Is Not Null ";
				lcQuery = lcQuery + " and trdclientmaster.firmnumber = '" + loVelmera.gcFirmnumber + "' ";
				lcQuery = lcQuery + "and trdclientmaster.firmnumber Is Not Null ";
				lcQuery = lcQuery + "and trdnotionalinteg.pf Is Not Null ";
				lcQuery = lcQuery + "and trdnotionalinteg.settno Is Not Null ";
				lcQuery = lcQuery + " and trdnotionalinteg.bpfirmnumber = '" + loVelmera.gcFirmnumber + "' ";
				// ORDER BY uses result positions: 10 branch code, 17 dp_type, 5 tmark, 4 clibb, 23
				// pro_cli and 8 sauda_date. Adding or moving a select column shifts this sort.
				lcQuery = lcQuery + "order by 10, 17, 5, 4 ";
				lcQuery = lcQuery + ", 23, 8";
				lcQuery = lcQuery + " ";
				// The adapter is stored on loVelmera, so it stays reachable after this call
				// returns.
				loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcQuery, loVelmera.gcConn);
				// BindByName makes the Oracle command match :lddate1 and :lddate2 by name; by
				// default its parameters bind by position.
				loVelmera.moDataadapter.SelectCommand.BindByName = true;
				loVelmera.moDataadapter.SelectCommand.Parameters.Add("lddate1", tdStartdate);
				loVelmera.moDataadapter.SelectCommand.Parameters.Add("lddate2", tdEnddate);
				// Fill returns the number of rows added, which is kept in lnNounused; the status
				// message reports the table's row count.
				lnNounused = loVelmera.moDataadapter.Fill(loProcessdt);
				loVelmera.gcErrormessage = "Grid Populated Successfully. Number of records fetched is- " + loProcessdt.Rows.Count;
				// Frame 1 of a new stack trace is the calling method. A caller whose name
				// upper-cases to GETCONTRACTNOTEDATA keeps the connection open, and every other
				// caller has it closed.
				if ((new System.Diagnostics.StackTrace()).GetFrame(1).GetMethod().Name.ToString().ToUpper().Trim() != "GETCONTRACTNOTEDATA")
				{
					if (loVelmera.gcConn.State == ConnectionState.Open)
					{
						loVelmera.gcConn.Close();
					}
				}
				return loProcessdt;
			}
			catch (Exception loException)
			{
				int lnPos;
				lnPos = 0;
				// The line number is parsed from the ":line N" part of the stack trace, which
				// appears only when debug symbols are present; otherwise lnPos stays 0.
				if (System.Text.RegularExpressions.Regex.IsMatch(loException.StackTrace, ":line"))
				{
					if (System.Text.RegularExpressions.Regex.Match(loException.StackTrace, ":line").Index > 0)
					{
						lnPos = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(loException.StackTrace, @":line (\d+)").Groups[1].Value);
					}
				}
				// The message joins the exception text, this method's name and the parsed line
				// number. It is logged together with the stack trace, the firm number and the
				// query text built so far, and then the connection is closed and null returned.
				loVelmera.gcErrormessage = "CLASS--> " + loException.Message + Environment.NewLine + "FUNCTION--> " + System.Reflection.MethodBase.GetCurrentMethod().Name + "..LINE NO..." + lnPos;
				loVelmera.WriteToErrorLog("Tentativegrossmargin", loException.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "$Branchparameter", lcQuery);
				if (loVelmera.gcConn.State == ConnectionState.Open)
				{
					loVelmera.gcConn.Close();
				}
				return null;
			}
		}
	}
}
