/*
 * Builds one Oracle query for a balance print from the caller's flags and the branch settings on
 * loVelmera, runs it, and returns the rows as a DataTable. The method first refuses to run when
 * loVelmera.gcConn is not open or when a 32-bit process runs on a 64-bit system. It then derives
 * branch and sub-branch IN-list fragments from loVelmera's branch settings. Next it concatenates
 * those fragments, the caller's filter strings, the dates and the flags into SQL text whose shape
 * is chosen by tnAngleselection. QuoteExchangeList turns the caller's comma-separated exchange
 * codes into a quoted list for the exchange condition. Every outcome is reported through
 * loVelmera.gcErrormessage; a null return marks failure, and the connection is closed on each path
 * that found it open, so every call needs a freshly opened connection.
 */
using Velmera;
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;

namespace financialstatement
{
	public partial class financestmt
	{
		/// <summary>
		/// Returns the filled table, or null when the connection is closed, the process is 32-bit
		/// on a 64-bit OS, or any step throws. tnAngleselection picks the statement: 1 and 101
		/// share one select, 2 unions two client selects, 3 and 103 union party rows with client
		/// rows, and 4 unions party rows with two client selects. A non-empty tcClientFilter drops
		/// the firm, year, date, closing-balance and obligation conditions that otherwise bound the
		/// client selects.
		/// </summary>
		public System.Data.DataTable getClientprintinformation(branomex loVelmera, string tcClientFilter, int tnSortorder, System.DateTime tdStartdate, System.DateTime tdEnddate, int tnOnlyclients, int tnAngleselection, string tcMainstring, int tnParticularexchange, string tcExchangecode, int tnEconfirmFlag, int tnPrintacctwithouttran, int tnOnlyactiveclients)
		{
			// Starts empty so the error log in the catch has a value even when the failure happens
			// before any SQL is built.
			string lcCmdtxt = string.Empty;
			// lcFilterrecords holds either a bare parenthesised list or a subquery, both written
			// to follow an "IN" keyword directly.
			string lcFilterrecords;
			// lcFilterec and lcFilterrhi are built identically as complete " and CL..."
			// conditions. lcFilterec goes into the selects bounded by financial year and exchange,
			// and lcFilterrhi goes into the last client select of cases 2 and 4.
			string lcFilterec;
			string lcFilterrhi;
			int lnLoopcounter;
			System.Data.DataTable loClientprinttable = null;
			// Stays 0 unless the catch finds a "line N" entry in the stack trace.
			int lnErrno = 0;
			// Empty unless tnParticularexchange is 1, so concatenating it elsewhere adds nothing
			// by default.
			string lcExchangefitler = "";
			// Holds an extra " and CC.fm_fmly_code in (...)" condition that is appended right
			// after lcFilterrecords wherever that list is used. It is filled only for sub-HO
			// logins with a family, dealer or similar filter flag set.
			string lcFilterrecordscc;

			// Everything below runs inside one try, so any exception, including one caused by an
			// empty gcBranchid or a null exchange list, ends in the catch with a null result.
			try
			{
				//checking DB connection status
				if (loVelmera.gcConn.State != ConnectionState.Open)
				{
					// The error code and text are separated by a CR/LF pair, and the null table
					// below pairs with this message.
					loVelmera.gcErrormessage = "ST-9022" + Constants.vbCrLf + "Database Server Connection is not Open..";
					loClientprinttable = null;
				}
				//handle application users running as 32 bit process on a 64 bit system
				else if (Environment.Is64BitOperatingSystem && Environment.Is64BitProcess == false)
				{
					// Both Environment flags are checked, so a 32-bit process on a 32-bit OS still
					// proceeds. Only the 32-bit-on-64-bit combination is refused, and the
					// connection is closed before returning null.
					loVelmera.gcErrormessage = "You can not Proceed this report as your login user is created as 32 bit so please contact your backoffice person..";
					//close DB connection
					if (loVelmera.gcConn.State == ConnectionState.Open)
					{
						loVelmera.gcConn.Close();
					}
					loClientprinttable = null;
				}
				else
				{
					// All four filter strings are reset to empty. For branch ids that don't start
					// with "5", or that equal "5000", no branch restriction is built, and every
					// later == "" check skips the IN clause.
					lcFilterrecords = "";
					lcFilterec = "";
					lcFilterrhi = "";
					lcFilterrecordscc= "";


					// Substring(0, 1) throws for an empty gcBranchid, which lands in the catch.
					if (loVelmera.gcBranchid.Substring(0, 1) == "5")
					{
						if (loVelmera.gcBranchid != "5000")
						{
							// gnSubho of 1 restricts rows to the sub-branch list, and any other
							// value restricts them to the single gcBranchcode in the else branch
							// below.
							if (loVelmera.gnSubho == 1)
							{
								lnLoopcounter = 0;
								// The | operator evaluates both sides. A list of at most 75
								// entries, or an individual login, builds literal IN lists. Longer
								// lists fall back to subqueries against trxdattable keyed by firm
								// number and user id.
								if (loVelmera.gaSubbranchho.Length <= 75 | loVelmera.gnIndividuallogin == 1)
								{
									// Each list opens with the placeholder 'N' so that every real
									// entry can be added with a leading comma. For angle
									// selections 3, 103 and 4 the list is wrapped in a subquery
									// returning trading_account_id, which is why closing it adds
									// two parentheses.
									lcFilterrecords = (tnAngleselection == 3 | tnAngleselection == 103 | tnAngleselection == 4 ? "(SELECT trading_account_id from owner.client WHERE BRANCH_CODE in " : "") + "('N'";
									lcFilterec = " and CL.BRANCH_CODE in ('N'";
									lcFilterrhi = " and CL.BRANCH_CODE in ('N'";
									lnLoopcounter = 0;
									// Worked example: gaSubbranchho = {"A","B",""} with
									// tnAngleselection 1. Pass 0 adds 'A' and continues because
									// entry 1 is not blank. Pass 1 adds 'B', sees that entry 2 is
									// blank, closes the lists and breaks. This gives
									// lcFilterrecords "('N', 'A', 'B')" and lcFilterec " and
									// CL.BRANCH_CODE in ('N','A','B')".
									for (; lnLoopcounter <= loVelmera.gaSubbranchho.Length - 1; lnLoopcounter++)
									{
										// The two arms differ only in the space after the comma,
										// and both produce the same SQL list.
										switch (tnAngleselection)
										{
                                            case 3 :
                                            case 103 :
                                            case 4 :
                                                {
												lcFilterrecords = lcFilterrecords + ",'" + loVelmera.gaSubbranchho[lnLoopcounter] + "'";
												break;
                                            }
                                            default:
                                                {
												lcFilterrecords = lcFilterrecords + ", '" + loVelmera.gaSubbranchho[lnLoopcounter] + "'";
                                                    break;
                                                }
										}

										// lcFilterec and lcFilterrhi receive the same entries as
										// lcFilterrecords, so all three lists end at the same
										// point.
										lcFilterec = lcFilterec + ",'" + loVelmera.gaSubbranchho[lnLoopcounter] + "'";
										lcFilterrhi = lcFilterrhi + ",'" + loVelmera.gaSubbranchho[lnLoopcounter] + "'";

										// The lists are closed either at the first blank entry
										// after the current one or after the last array element.
										// Entries after the first blank are never added.
										if (lnLoopcounter + 1 <= loVelmera.gaSubbranchho.Length - 1)
										{
											if (loVelmera.gaSubbranchho[lnLoopcounter + 1].Trim() != string.Empty)
											{
											}
											else
											{
												// StartsWith("(SELECT") shows whether the subquery
												// wrapper is present, so the extra parenthesis
												// closes that wrapper as well as the list.
												lcFilterrecords = lcFilterrecords + (lcFilterrecords.StartsWith("(SELECT") ? "))" : ")");
												lcFilterec = lcFilterec + ")";
												lcFilterrhi = lcFilterrhi + ")";
												break;
											}
										}
										else
										{
											// Reaching the last element closes the lists without a
											// break, and the loop then ends on its own condition.
											lcFilterrecords = lcFilterrecords + (lcFilterrecords.StartsWith("(SELECT") ? "))" : ")");
											lcFilterec = lcFilterec + ")";
											lcFilterrhi = lcFilterrhi + ")";
										}
									}
								}
								else
								{
									// Lists too long to inline are replaced by subqueries over
									// trxdattable filtered by gcFirmnumber and gcUserid. Here
									// gcFirmnumber is wrapped in single quotes, unlike its raw use
									// in the main query.
									switch (tnAngleselection)
									{
                                        case 3 :
                                        case 103 :
                                        case 4 :
                                            {
											// For angle selections the subquery yields
											// tradecontVAL values, which the main query compares
											// with trading account ids.
											lcFilterrecords = "(SELECT tradecontVAL from trxdattable " + " WHERE BRANCHid IN ('" + loVelmera.gcFirmnumber + "')" + " AND USERID IN ('" + loVelmera.gcUserid + "'))";
											break;
                                        }
                                        default:
                                            {
                                                // Other selections compare CL.BRANCH_CODE with the
                                                // BRANCH_CODE of clients whose trading account id
                                                // appears under this user in trxdattable.
                                                lcFilterrecords = "(SELECT BRANCH_CODE from owner.client " + " WHERE BRANCH_CODE IN ('" + loVelmera.gcFirmnumber + "')" + " AND trading_account_id IN (SELECT tradecontVAL from trxdattable WHERE USERID IN ('" + loVelmera.gcUserid + "')))";
											break;
                                            }
                                    }

                                    // lcFilterec and lcFilterrhi switch here from branch codes to
                                    // trading account ids, limiting CL rows to the user-linked
                                    // accounts.
                                    lcFilterec = " and CL.trading_account_id in (SELECT trading_account_id from owner.client " + " WHERE BRANCH_CODE IN ('" + loVelmera.gcFirmnumber + "')" + " AND trading_account_id IN (SELECT tradecontVAL from trxdattable WHERE USERID IN ('" + loVelmera.gcUserid + "')))";
                                    lcFilterrhi = " and CL.trading_account_id in (SELECT trading_account_id from owner.client " + " WHERE BRANCH_CODE IN ('" + loVelmera.gcFirmnumber + "')" + " AND trading_account_id IN (SELECT tradecontVAL from trxdattable WHERE USERID IN ('" + loVelmera.gcUserid + "')))";
                                }
                                // Any one of these flags adds a family-code list built from
                                // gaSubbranchcode. The branches below only choose how each entry
                                // is written, and gnRelationshipfilter reaches the final else arm.
                                if (loVelmera.gnFamilyfilter == 1 | loVelmera.gnSubFamilyfilter == 1 | loVelmera.gnDealerfilter == 1 | loVelmera.gnTeamleaderfilter == 1 | loVelmera.gnIntroducerfilter == 1 | loVelmera.gnRelationshipfilter == 1 | loVelmera.gnCurDealerfilter == 1 | loVelmera.gnCrossdealerfilter == 1)
								{
									lnLoopcounter = 0;
									// Uses += on an empty string and the same 'N' placeholder as
									// the branch lists, so each entry follows with a leading
									// comma.
									lcFilterrecordscc += " and CC.fm_fmly_code in ('N'";
									// Closing follows the same rule as the sub-branch loop: stop
									// at the first blank following entry, or after the last
									// element.
									for (lnLoopcounter = 0; lnLoopcounter <= loVelmera.gaSubbranchcode.Length - 1; lnLoopcounter++)
									{
										// Every arm except the cross-dealer one appends the plain
										// quoted code. The order of checks decides which arm wins
										// when several flags are 1.
										if (loVelmera.gnFamilyfilter == 1)
										{
											lcFilterrecordscc = lcFilterrecordscc + ",'" + loVelmera.gaSubbranchcode[lnLoopcounter] + "'";
										}
										else if (loVelmera.gnSubFamilyfilter == 1)
										{
											lcFilterrecordscc = lcFilterrecordscc + ",'" + loVelmera.gaSubbranchcode[lnLoopcounter] + "'";
										}
										else if (loVelmera.gnDealerfilter == 1)
										{
											lcFilterrecordscc = lcFilterrecordscc + ",'" + loVelmera.gaSubbranchcode[lnLoopcounter] + "'";
										}
										else if (loVelmera.gnCurDealerfilter == 1)
										{
											lcFilterrecordscc = lcFilterrecordscc + ",'" + loVelmera.gaSubbranchcode[lnLoopcounter] + "'";
										}
										else if (loVelmera.gnCrossdealerfilter == 1)
										{
											// With no default, DECODE returns the code when
											// cc.cur_fm_fmly_code equals it and NULL otherwise. A
											// row therefore matches through this entry only when
											// both fm_fmly_code and cur_fm_fmly_code equal the
											// code.
											lcFilterrecordscc = lcFilterrecordscc + ",DECODE(cc.cur_fm_fmly_code,'" + loVelmera.gaSubbranchcode[lnLoopcounter] + "','" + loVelmera.gaSubbranchcode[lnLoopcounter] + "')";
										}
										else if (loVelmera.gnTeamleaderfilter == 1)
										{
											lcFilterrecordscc = lcFilterrecordscc + ",'" + loVelmera.gaSubbranchcode[lnLoopcounter] + "'";
										}
										else if (loVelmera.gnIntroducerfilter == 1)
										{
											lcFilterrecordscc = lcFilterrecordscc + ",'" + loVelmera.gaSubbranchcode[lnLoopcounter] + "'";
										}
										else
										{
											lcFilterrecordscc = lcFilterrecordscc + ",'" + loVelmera.gaSubbranchcode[lnLoopcounter] + "'";
										}

										if (lnLoopcounter + 1 <= loVelmera.gaSubbranchcode.Length - 1)
										{
											if (loVelmera.gaSubbranchcode[lnLoopcounter + 1].Trim() != string.Empty)
											{
											}
											else
											{
												lcFilterrecordscc = lcFilterrecordscc + ")";
												break;
											}
										}
										else
										{
											lcFilterrecordscc = lcFilterrecordscc + ")";
										}
									}
								}
							}
							else
							{
								// Non-sub-HO logins restrict rows to the single gcBranchcode.
								// Angle selections wrap it in a subquery over owner.client, and
								// the others use the bare quoted code.
								switch (tnAngleselection)
								{
                                    case 3 :
                                    case 103 :
                                    case 4 :
                                        {
										lcFilterrecords = "(SELECT trading_account_id from owner.client" + " WHERE BRANCH_CODE in('" + loVelmera.gcBranchcode + "'))";
										break;
                                    }
                                    default:
                                        {
											lcFilterrecords = "('" + loVelmera.gcBranchcode + "')";
										break;
                                        }
								}
								// lcFilterec and lcFilterrhi carry the same single-branch
								// condition.
								lcFilterec = " and CL.BRANCH_CODE in ('" + loVelmera.gcBranchcode + "')";
								lcFilterrhi = " and CL.BRANCH_CODE in ('" + loVelmera.gcBranchcode + "')";
							}
						}
					}

					// Reset here so the exchange condition exists only when tnParticularexchange
					// asks for it.
					lcExchangefitler = "";

					//If the Exchange is not blank then filter the records of the exchange
					if (tnParticularexchange == 1)
					{
                        // Example: tcExchangecode "NSE, 'MCX'" becomes " AND tc.exchange IN
                        // ('NSE','MCX') ". A null tcExchangecode makes QuoteExchangeList throw,
                        // which ends in the catch.
                        lcExchangefitler = " AND tc.exchange IN (" + QuoteExchangeList(tcExchangecode) + ") ";
					}




					// The table is created before the switch so that Fill has a target and the row
					// count read afterwards never meets a null table.
					loClientprinttable = new DataTable();

					// Each case leaves one complete statement in lcCmdtxt. For 102, and for any
					// value without a case, lcCmdtxt stays empty and that empty text is still
					// handed to the adapter.
					switch (tnAngleselection)
					{
						case 1:
						case 101:
							{
								//Client wise balance print
								lcCmdtxt = " select distinct";
								lcCmdtxt = lcCmdtxt + " CL.client_code cclientcode,cl.sec_pwd ,cl.fina_pwd ,";
								lcCmdtxt = lcCmdtxt + " CL.short_name cclientname,'CL:'||cl.full_name cfullname,CC.mem_short_name ccptcode,cc.tm_short_name trader,cc.fm_short_name ffirmname,";
								lcCmdtxt = lcCmdtxt + " CL.contact_person_name CONTACT_PERSON_NAME,(CL.P_ADDR1 || CL.P_ADDR2 || CL.P_ADDR3|| CL.CORR_ADDR1|| CL.CORR_ADDR2|| CL.CORR_ADDR3) ctrdadd,";
								lcCmdtxt = lcCmdtxt + " CL.p_phone_no cphoneno,client_code folioname,client_code  cdpidclientid, dp_id cdpid,";
								lcCmdtxt = lcCmdtxt + " decode(CL.reg_no,NULL,'',CL.reg_no)CLIENTREGNO,PAN_GIR_NO  PANNO, p_pincode  CLIENTPINCODE,";
								lcCmdtxt = lcCmdtxt + " p_email   CLIENTEMAIL  ,cmduserpass COBMAILNOTIPWD,cmduserpass cupd, cdduserpass CTRADINGNOTIPWD,";
								lcCmdtxt = lcCmdtxt + " cdduserpass ctd,regn_addr1 CLIENTREGNADD,(regn_addr2  || regn_addr3)  CLIENTREGNADD1,";
								lcCmdtxt = lcCmdtxt + " fax1_no   CLIENTFAX, income_group  SALARY,cl.int_nature_code OCCUPATION,";
								lcCmdtxt = lcCmdtxt + " decode(actual_trading_type,NULL,CL.Trading_Ac_Type,actual_trading_type) ACCTYPENAME,PAYMENT  AS MODEOFPAYMENT,";
								lcCmdtxt = lcCmdtxt + " mobile_pager AS MOBILE,DECODE(DP_ID,'IN302759',1,0) NSDCLIENT, 'CLIENT' TYPE";
								lcCmdtxt = lcCmdtxt + ",CL.other_cat_code bsearankid,";
								lcCmdtxt = lcCmdtxt + " CL.broker_pcode_1 bpptcode,CL.DIST_CODE_1 refofexchange,CL.family_code refoffirm,";
								lcCmdtxt = lcCmdtxt + " CL.OTHER_CAT_CODE refofresearch,CL.BROKER_PCODE_1 referredby,cl.sms_flag smsno,";
								// ACCOUNTSTATUS: a null status gives 'Y' when SUSPEND_DATE is at
								// or after Sysdate and 'N' otherwise. Status 'N' gives 'Y', status
								// 'I' gives 'T', and any other status returns alert_flag.
								lcCmdtxt = lcCmdtxt + " CL.BRANCH_CODE BRANCHCODE,DECODE(status,NULL,CASE";
								lcCmdtxt = lcCmdtxt + " WHEN SUSPEND_DATE >=Sysdate THEN 'Y' ELSE 'N' END,decode(status,'N','Y',decode(status,'I','T',alert_flag))) as ACCOUNTSTATUS";
								lcCmdtxt = lcCmdtxt + ",cl.suspend_mode SUSPENDREASON,cl.suspend_date SUSPENDFROMDATE,";
								lcCmdtxt = lcCmdtxt + " cl.suspend_upto SUSPENDUPTODATE,cl.confirmed_yn CONFIRMEDFLAG";
								lcCmdtxt = lcCmdtxt + " from owner.client cl,owner.corporate_branchmaster CC,owner.subbroking_master sm,TRANSACTION_CLSBAL tc ";
								// The tables are comma-joined with the join conditions in WHERE;
								// tc rows are tied to the client by trading_account_id and limited
								// to org_co_code '10'.
								lcCmdtxt = lcCmdtxt + " WHERE cl.sub_broker=sm.sub_b_code and CC.BRANCH_CODE=CL.BRANCH_CODE and tc.org_co_code='10' AND cl.trading_account_id =tc.trading_account_id";

								// Without a caller filter, rows are bounded by firm number,
								// financial year and both sauda dates, plus the sub-branch and
								// exchange conditions.
								if (string.IsNullOrEmpty(tcClientFilter))
								{

									// gcFirmnumber is inserted raw inside IN(...), so it must
									// already be valid SQL list content, such as comma-separated
									// quoted codes.
									lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";

									// Dates are written as day, abbreviated month name and
									// four-digit year using the current culture, inside single
									// quotes, leaving the conversion to Oracle. Both bounds are
									// inclusive.
									lcCmdtxt = lcCmdtxt + " and tc.f_year=" + loVelmera.gnFinancialyear + " and tc.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";

									// lcFilterec and lcExchangefitler are empty when not set, so
									// they add nothing.
									lcCmdtxt = lcCmdtxt + " and tc.sauda_date<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' " + lcFilterec + "" + lcExchangefitler + "";

									//only accounts with a closing balance
									if (tnPrintacctwithouttran == 0)
									{
										// With tnPrintacctwithouttran 0, the client also needs a
										// BSE row in the same year, from the start date onward,
										// with a non-zero closing balance. The decode(sign()) form
										// is an absolute value, so -500 and 500 both pass and 0
										// fails. This check has no end-date bound.
										lcCmdtxt = lcCmdtxt + " and exists (select TCV.trading_account_id from TRANSACTION_CLSBAL TCV WHERE cl.trading_account_id=TCV.trading_account_id";
										lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";
										lcCmdtxt = lcCmdtxt + " and TCV.f_year=" + loVelmera.gnFinancialyear;
										lcCmdtxt = lcCmdtxt + " and TCV.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
										lcCmdtxt = lcCmdtxt + " " + lcFilterec + "" + lcExchangefitler;
										lcCmdtxt = lcCmdtxt + " AND TCV.EXCHANGE ='BSE' ";
										lcCmdtxt = lcCmdtxt + " and  decode(sign(tcv.closing_balance),-1,tcv.closing_balance*-1,tcv.closing_balance)> 0 ";
										lcCmdtxt = lcCmdtxt + ")";
									}
								}

								// From here on the conditions apply whether or not tcClientFilter
								// is set.
								lcCmdtxt = lcCmdtxt + " and CC.BRANCH_CODE IN (" + loVelmera.gcFirmnumber + ")";
								// The list or subquery from the branch section follows "IN"
								// directly, with the family-code condition appended after it. When
								// no branch list was built, both are skipped.
								lcCmdtxt = lcCmdtxt + (lcFilterrecords == "" ? "" : " and CL.BRANCH_CODE  IN " + lcFilterrecords + lcFilterrecordscc);
								lcCmdtxt = lcCmdtxt + " and cl.status != 'N'"; //Remove only closed accounts
								// An email is required when either e-confirm flag is set or
								// tnOnlyactiveclients is 1. tnEconfirmFlag 1 keeps 'Y', and 2
								// keeps 'N' or null because decode maps null to 'N'. A value of 0
								// adds no e-confirm condition.
								if (tnEconfirmFlag == 1 | tnEconfirmFlag == 2 | tnOnlyactiveclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " and (cl.EMAIL_ID is not null OR trim(cl.EMAIL_ID) is not null)";
									if (tnEconfirmFlag == 1)
									{
										lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='Y'";
									}
									else if (tnEconfirmFlag == 2)
									{
										lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='N'";
									}
								}
								if (tnOnlyactiveclients == 1)
								{
									// Excludes status 'I' on top of the closed-account exclusion
									// above.
									lcCmdtxt = lcCmdtxt + " AND cl.status != 'I' ";
								}
								lcCmdtxt = lcCmdtxt + " AND tc.BRANCH_CODE in (" + loVelmera.gcFirmnumber + " )";
								// tcClientFilter and tcMainstring go in verbatim after a space, so
								// each must be empty or a complete condition starting with "and".
								lcCmdtxt = lcCmdtxt + " " + tcClientFilter;
								lcCmdtxt = lcCmdtxt + " " + tcMainstring;



								if (tnOnlyclients == 1)
								{
									// tnOnlyclients 1 keeps only rows whose tc.clientcode is null.
									lcCmdtxt = lcCmdtxt + " and tc.clientcode is null";
								}

								if (string.IsNullOrEmpty(tcClientFilter))
								{
                                    // Applied only without a caller filter, this keeps rows whose
                                    // obligation is non-zero in either sign. An obligation of -250
                                    // becomes 250 and stays, while 0 is dropped.
                                    lcCmdtxt = lcCmdtxt + " and (decode(sign(tc.obligation),-1,tc.obligation*-1,tc.obligation)>0)";
						
								}
								if (tnSortorder == 1)
								{
									// ORDER BY 2 sorts by the second select-list column.
									// tnSortorder 1 sorts ascending, and any other value sorts
									// descending.
									lcCmdtxt = lcCmdtxt + " ORDER BY 2 asc ";
								}
								else
								{
									lcCmdtxt = lcCmdtxt + " ORDER BY 2 desc ";
								}

								break;
							}
						case 2:
							{ 

								//Folio Name wise balance print
								lcCmdtxt = " select distinct cl.client_code cclientcode,cl.sec_pwd ,cl.fina_pwd ,";
								lcCmdtxt = lcCmdtxt + " CL.short_name  cclientname,'CL:'||cl.full_name cfullname,CC.mem_short_name ccptcode,cc.tm_short_name trader,cc.fm_short_name ffirmname,";
								lcCmdtxt = lcCmdtxt + " CL.contact_person_name CONTACT_PERSON_NAME,(CL.p_addr1 || CL.p_addr2 || CL.p_addr3 ||CL.CORR_ADDR1|| CL.CORR_ADDR2|| CL.CORR_ADDR3) ctrdadd,";
								lcCmdtxt = lcCmdtxt + " CL.P_PHONE_NO CPHONENO,CL.CLIENT_CODE FOLIONAME,CL.CLIENT_CODE CDPIDCLIENTID,'' CDPID,";
								lcCmdtxt = lcCmdtxt + " decode(CL.REG_NO,NULL,'',CL.REG_NO)CLIENTREGNO,";
								lcCmdtxt = lcCmdtxt + " PAN_GIR_NO  PANNO, p_pincode CLIENTPINCODE, p_email   CLIENTEMAIL ,";
								lcCmdtxt = lcCmdtxt + " cmduserpass COBMAILNOTIPWD,cmduserpass cupd, cdduserpass CTRADINGNOTIPWD,";
								lcCmdtxt = lcCmdtxt + " cdduserpass ctd, regn_addr1  CLIENTREGNADD,";
								lcCmdtxt = lcCmdtxt + " (regn_addr2  || regn_addr3)  CLIENTREGNADD1,";
								lcCmdtxt = lcCmdtxt + " fax1_no   CLIENTFAX, income_group  SALARY, cl.int_nature_code OCCUPATION,";
								lcCmdtxt = lcCmdtxt + " decode(actual_trading_type,null,Trading_Ac_Type,actual_trading_type) ACCTYPENAME,";
								lcCmdtxt = lcCmdtxt + " payment  AS MODEOFPAYMENT, mobile_pager AS MOBILE, DECODE(DP_ID,'IN302759',1,0) NSDCLIENT,'CLIENT' TYPE ";
								lcCmdtxt = lcCmdtxt + ",CL.other_cat_code bsearankid,";
								lcCmdtxt = lcCmdtxt + " CL.broker_pcode_1 bpptcode,CL.DIST_CODE_1 refofexchange,CL.family_code refoffirm,";
								lcCmdtxt = lcCmdtxt + " CL.OTHER_CAT_CODE refofresearch,CL.BROKER_PCODE_1 referredby,cl.sms_flag smsno,";
								lcCmdtxt = lcCmdtxt + " CL.BRANCH_CODE BRANCHCODE,DECODE(status,NULL,CASE";
								lcCmdtxt = lcCmdtxt + " WHEN SUSPEND_DATE >=Sysdate THEN 'Y' ELSE 'N' END,decode(status,'N','Y',decode(status,'I','T',alert_flag))) as ACCOUNTSTATUS,";
								lcCmdtxt = lcCmdtxt + " cl.suspend_mode SUSPENDREASON,cl.suspend_date SUSPENDFROMDATE,";
								lcCmdtxt = lcCmdtxt + " cl.suspend_upto  SUSPENDUPTODATE,cl.confirmed_yn CONFIRMEDFLAG";
								lcCmdtxt = lcCmdtxt + " from owner.client cl,owner.corporate_branchmaster CC,owner.subbroking_master sm,TRANSACTION_CLSBAL tc ";
								lcCmdtxt = lcCmdtxt + " WHERE cl.sub_broker=sm.sub_b_code and CC.BRANCH_CODE=CL.BRANCH_CODE and tc.org_co_code='10' AND cl.trading_account_id =tc.trading_account_id";

								if (string.IsNullOrEmpty(tcClientFilter))
								{

									lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";

									lcCmdtxt = lcCmdtxt + " and tc.f_year=" + loVelmera.gnFinancialyear + " and tc.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";

									lcCmdtxt = lcCmdtxt + " and tc.sauda_date<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' " + lcFilterec + "" + lcExchangefitler + "";

									//only accounts with a closing balance
									if (tnPrintacctwithouttran == 0)
									{
										lcCmdtxt = lcCmdtxt + " and exists (select TCV.trading_account_id from TRANSACTION_CLSBAL TCV WHERE cl.trading_account_id=TCV.trading_account_id";
										lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";
										lcCmdtxt = lcCmdtxt + " and TCV.f_year=" + loVelmera.gnFinancialyear;
										lcCmdtxt = lcCmdtxt + " and TCV.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
										lcCmdtxt = lcCmdtxt + " " + lcFilterec + "" + lcExchangefitler;
										lcCmdtxt = lcCmdtxt + " AND TCV.EXCHANGE ='BSE' ";
										lcCmdtxt = lcCmdtxt + " and  decode(sign(tcv.closing_balance),-1,tcv.closing_balance*-1,tcv.closing_balance)> 0 ";
										lcCmdtxt = lcCmdtxt + ")";
									}
								}
								lcCmdtxt = lcCmdtxt + " and CC.BRANCH_CODE IN (" + loVelmera.gcFirmnumber + ")";
								lcCmdtxt = lcCmdtxt + (lcFilterrecords == "" ? "" : " and CL.BRANCH_CODE  IN " + lcFilterrecords + lcFilterrecordscc);
								lcCmdtxt = lcCmdtxt + " and cl.status != 'N'"; //Remove only closed accounts
								// In this case the email condition is added regardless of the
								// e-confirm and active-client flags.
								lcCmdtxt = lcCmdtxt + " and (cl.EMAIL_ID is not null OR trim(cl.EMAIL_ID) is not null)";
								if (tnEconfirmFlag == 1)
								{
									lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='Y'";
								}
								else if (tnEconfirmFlag == 2)
								{
									lcCmdtxt = lcCmdtxt + " and decode(cL.E_CONFIRM_EMAIL_YN,NULL,'N',cL.E_CONFIRM_EMAIL_YN)='N'";
								}
								if (tnOnlyactiveclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " AND cl.status != 'I' ";
								}
                                lcCmdtxt = lcCmdtxt + " AND tc.BRANCH_CODE in (" + loVelmera.gcFirmnumber + " )";
								lcCmdtxt = lcCmdtxt + " " + tcClientFilter;
								lcCmdtxt = lcCmdtxt + " " + tcMainstring;

								if (tnOnlyclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " and tc.clientcode is null";
								}

								if (string.IsNullOrEmpty(tcClientFilter))
								{
                                    lcCmdtxt = lcCmdtxt + " and (decode(sign(tc.obligation),-1,tc.obligation*-1,tc.obligation)>0)";
							
								}
								// The first select keeps rows with a non-null client code that
								// differs from the trading account id, compared both directly and
								// against LTRIM(TO_CHAR(id, '0')).
								lcCmdtxt = lcCmdtxt + " AND CL.CLIENT_CODE IS NOT NULL ";
								lcCmdtxt = lcCmdtxt + " AND (CL.CLIENT_CODE <> CL.TRADING_ACCOUNT_ID ";
								lcCmdtxt = lcCmdtxt + " or CL.CLIENT_CODE <> LTRIM(TO_CHAR(CL.TRADING_ACCOUNT_ID, '0'))) ";
								// UNION merges the second select into the first and removes
								// duplicate rows across both, so its column list must match the
								// first in number and order.
								lcCmdtxt = lcCmdtxt + " union select distinct cl.client_code cclientcode,cl.sec_pwd ,cl.fina_pwd , CL.short_name  cclientname,'CL:'||cl.full_name cfullname,CC.mem_short_name ccptcode,cc.tm_short_name trader,cc.fm_short_name ffirmname,";
								lcCmdtxt = lcCmdtxt + " CL.contact_person_name CONTACT_PERSON_NAME,(CL.p_addr1 || CL.p_addr2 || CL.p_addr3 ||CL.CORR_ADDR1|| CL.CORR_ADDR2|| CL.CORR_ADDR3) ctrdadd,";
								lcCmdtxt = lcCmdtxt + " CL.P_PHONE_NO CPHONENO,CL.CLIENT_CODE FOLIONAME,CL.CLIENT_CODE CDPIDCLIENTID,'' CDPID,";
								lcCmdtxt = lcCmdtxt + " decode(CL.REG_NO,NULL,'',CL.REG_NO)CLIENTREGNO,";
								lcCmdtxt = lcCmdtxt + " PAN_GIR_NO  PANNO, p_pincode CLIENTPINCODE, p_email   CLIENTEMAIL ,";
								lcCmdtxt = lcCmdtxt + " cmduserpass COBMAILNOTIPWD,cmduserpass cupd, cdduserpass CTRADINGNOTIPWD,";
								lcCmdtxt = lcCmdtxt + " cdduserpass ctd, regn_addr1  CLIENTREGNADD,";
								lcCmdtxt = lcCmdtxt + " (regn_addr2  || regn_addr3)  CLIENTREGNADD1,";
								lcCmdtxt = lcCmdtxt + " fax1_no   CLIENTFAX, income_group  SALARY, cl.int_nature_code OCCUPATION,";
								lcCmdtxt = lcCmdtxt + " decode(actual_trading_type,null,Trading_Ac_Type,actual_trading_type) ACCTYPENAME,";
								lcCmdtxt = lcCmdtxt + " payment  AS MODEOFPAYMENT, mobile_pager AS MOBILE, DECODE(DP_ID,'IN302759',1,0) NSDCLIENT,'CLIENT' TYPE ";
								lcCmdtxt = lcCmdtxt + ",CL.other_cat_code bsearankid,";
								lcCmdtxt = lcCmdtxt + " CL.broker_pcode_1 bpptcode,CL.DIST_CODE_1 refofexchange,CL.family_code refoffirm,";
								lcCmdtxt = lcCmdtxt + " CL.OTHER_CAT_CODE refofresearch,CL.BROKER_PCODE_1 referredby,cl.sms_flag smsno,";
								lcCmdtxt = lcCmdtxt + " CL.BRANCH_CODE BRANCHCODE,DECODE(status,NULL,CASE";
								lcCmdtxt = lcCmdtxt + " WHEN SUSPEND_DATE >=Sysdate THEN 'Y' ELSE 'N' END,decode(status,'N','Y',decode(status,'I','T',alert_flag))) as ACCOUNTSTATUS,";
								lcCmdtxt = lcCmdtxt + " cl.suspend_mode SUSPENDREASON,cl.suspend_date SUSPENDFROMDATE,";
								lcCmdtxt = lcCmdtxt + " cl.suspend_upto  SUSPENDUPTODATE,cl.confirmed_yn CONFIRMEDFLAG";
								lcCmdtxt = lcCmdtxt + " from owner.client cl,owner.corporate_branchmaster CC,owner.subbroking_master sm,TRANSACTION_CLSBAL tc ";
								lcCmdtxt = lcCmdtxt + " WHERE cl.sub_broker=sm.sub_b_code and CC.BRANCH_CODE=CL.BRANCH_CODE and tc.org_co_code='10' AND cl.trading_account_id =tc.trading_account_id";

								// The second select has no financial-year, exchange or
								// closing-balance condition, and it uses lcFilterrhi in place of
								// lcFilterec.
								if (string.IsNullOrEmpty(tcClientFilter))
								{

									lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";

									lcCmdtxt = lcCmdtxt + " and tc.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";

									lcCmdtxt = lcCmdtxt + " and tc.sauda_date<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' " + lcFilterrhi + "";
								}
								lcCmdtxt = lcCmdtxt + " and CC.BRANCH_CODE IN (" + loVelmera.gcFirmnumber + ")";
								lcCmdtxt = lcCmdtxt + (lcFilterrecords == "" ? "" : " and CL.BRANCH_CODE  IN " + lcFilterrecords + lcFilterrecordscc);
								lcCmdtxt = lcCmdtxt + " and cl.status != 'N'"; //Remove only closed accounts
								lcCmdtxt = lcCmdtxt + " and (cl.EMAIL_ID is not null OR trim(cl.EMAIL_ID) is not null)";
								if (tnEconfirmFlag == 1)
								{
									lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='Y'";
								}
								else if (tnEconfirmFlag == 2)
								{
									lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='N'";
								}
								if (tnOnlyactiveclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " AND cl.status != 'I' ";
								}
								lcCmdtxt = lcCmdtxt + " AND tc.BRANCH_CODE in (" + loVelmera.gcFirmnumber + " )";
								lcCmdtxt = lcCmdtxt + " " + tcClientFilter;
								lcCmdtxt = lcCmdtxt + " " + tcMainstring;

								if (tnOnlyclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " and tc.clientcode is null";
								}

								if (string.IsNullOrEmpty(tcClientFilter))
								{
									lcCmdtxt = lcCmdtxt + " and (decode(sign(tc.obligation),-1,tc.obligation*-1,tc.obligation)>0)";
								}
								// The ORDER BY follows the last select and therefore sorts the
								// whole union result.
								if (tnSortorder == 1)
								{
									lcCmdtxt = lcCmdtxt + " ORDER BY 2 asc ";
								}
								else
								{
									lcCmdtxt = lcCmdtxt + " ORDER BY 2 desc ";
								}

								break;
							}
						case 3:
						case 103:
							{


								//Angle wise balance print
								lcCmdtxt = " select distinct tc.trading_account_id cclientcode,'' sec_pwd, '' fina_pwd ,";
								lcCmdtxt = lcCmdtxt + " rhi.llname cclientname,'ANGLE' cfullname, ";
								lcCmdtxt = lcCmdtxt + " CC.mem_short_name ccptcode,cc.tm_short_name trader,cc.fm_short_name ffirmname,rhi.cont_person_name CONTACT_PERSON_NAME,(rhi.add_1|| rhi.add_2) ctrdadd,rhi.telno cphoneno,";
								lcCmdtxt = lcCmdtxt + " RHI.ACCOUNTNO FOLIONAME,''CDPIDCLIENTID,''CDPID,''CLIENTREGNO,''PANNO,rhi.PIN CLIENTPINCODE,rhi.EMAIL CLIENTEMAIL,''COBMAILNOTIPWD,CMDUSERPASS CUPD,''CTRADINGNOTIPWD,";
								lcCmdtxt = lcCmdtxt + " ''CTD,''CLIENTREGNADD,''CLIENTREGNADD1,rhi.FAX CLIENTFAX,'' SALARY,'' OCCUPATION,accounttype ACCTYPENAME,''MODEOFPAYMENT,''MOBILE,''NSDCLIENT, 'ANGLE' TYPE,";
                                lcCmdtxt = lcCmdtxt + " '' BSEARANKID,";
								lcCmdtxt = lcCmdtxt + " '' BPPTCODE,";
								lcCmdtxt = lcCmdtxt + " '' REFOFEXCHANGE,";
								lcCmdtxt = lcCmdtxt + " '' REFOFFIRM,";
								lcCmdtxt = lcCmdtxt + " '' REFOFRESEARCH,";
								lcCmdtxt = lcCmdtxt + " '' REFERREDBY,";
								lcCmdtxt = lcCmdtxt + " '' SMSNO,";
								lcCmdtxt = lcCmdtxt + " tc.BRANCH_CODE BRANCHCODE,''ACCOUNTSTATUS";
								lcCmdtxt = lcCmdtxt + ",sysdate as SUSPENDREASON,sysdate as SUSPENDFROMDATE,";
								lcCmdtxt = lcCmdtxt + " sysdate  as  SUSPENDUPTODATE,'Y' CONFIRMEDFLAG";
								// Party rows are limited to the firm's branches and joined to tc
								// by trading account id. The next line repeats the branch join.
								lcCmdtxt = lcCmdtxt + " from owner.corporate_branchmaster CC,owner.GTCDPARTY RHI,TRANSACTION_CLSBAL TC WHERE CC.BRANCH_CODE=RHI.BRANCH_CODE";
								lcCmdtxt = lcCmdtxt + " and rhi.branch_code=cc.branch_code";
                                lcCmdtxt = lcCmdtxt + " AND RHI.BRANCH_CODE IN (" + loVelmera.gcFirmnumber + ")";
								lcCmdtxt = lcCmdtxt + " and rhi.trading_account_id=tc.trading_account_id ";
								// Only tcClientFilter restricts the party select. Every condition
								// appended after the union keyword applies to the client select
								// alone.
								lcCmdtxt = lcCmdtxt + " " + tcClientFilter;

								lcCmdtxt = lcCmdtxt + " union select distinct CL.client_code cclientcode,cl.sec_pwd ,cl.fina_pwd ,";
								lcCmdtxt = lcCmdtxt + " CL.short_name cclientname,'CL:'||cl.full_name cfullname,CC.mem_short_name ccptcode,cc.tm_short_name trader,cc.fm_short_name ffirmname,";
								lcCmdtxt = lcCmdtxt + " CL.contact_person_name CONTACT_PERSON_NAME,(CL.P_ADDR1 || CL.P_ADDR2 || CL.P_ADDR3|| CL.CORR_ADDR1|| CL.CORR_ADDR2|| CL.CORR_ADDR3) ctrdadd,";
								lcCmdtxt = lcCmdtxt + " CL.p_phone_no cphoneno,client_code folioname,client_code  cdpidclientid, dp_id cdpid,";
								lcCmdtxt = lcCmdtxt + " decode(CL.reg_no,NULL,'',CL.reg_no)CLIENTREGNO,PAN_GIR_NO  PANNO, p_pincode  CLIENTPINCODE,";
								lcCmdtxt = lcCmdtxt + " p_email   CLIENTEMAIL  ,cmduserpass COBMAILNOTIPWD,cmduserpass cupd, cdduserpass CTRADINGNOTIPWD,";
								lcCmdtxt = lcCmdtxt + " cdduserpass ctd,regn_addr1 CLIENTREGNADD,(regn_addr2  || regn_addr3)  CLIENTREGNADD1,";
								lcCmdtxt = lcCmdtxt + " fax1_no   CLIENTFAX, income_group  SALARY,cl.int_nature_code OCCUPATION,";
								lcCmdtxt = lcCmdtxt + " decode(actual_trading_type,NULL,CL.Trading_Ac_Type,actual_trading_type) ACCTYPENAME,PAYMENT  AS MODEOFPAYMENT,";
								lcCmdtxt = lcCmdtxt + " mobile_pager AS MOBILE,DECODE(DP_ID,'IN302759',1,0) NSDCLIENT, 'CLIENT' TYPE";
								lcCmdtxt = lcCmdtxt + ",CL.other_cat_code bsearankid,";
								lcCmdtxt = lcCmdtxt + " CL.broker_pcode_1 bpptcode,CL.DIST_CODE_1 refofexchange,CL.family_code refoffirm,";
								lcCmdtxt = lcCmdtxt + " CL.OTHER_CAT_CODE refofresearch,CL.BROKER_PCODE_1 referredby,cl.sms_flag smsno,";
								lcCmdtxt = lcCmdtxt + " CL.BRANCH_CODE BRANCHCODE,DECODE(status,NULL,CASE";
								lcCmdtxt = lcCmdtxt + " WHEN SUSPEND_DATE >=Sysdate THEN 'Y' ELSE 'N' END,decode(status,'N','Y',decode(status,'I','T',alert_flag))) as ACCOUNTSTATUS";
								lcCmdtxt = lcCmdtxt + ",cl.suspend_mode SUSPENDREASON,cl.suspend_date SUSPENDFROMDATE,";
								lcCmdtxt = lcCmdtxt + " cl.suspend_upto SUSPENDUPTODATE,cl.confirmed_yn CONFIRMEDFLAG";
								lcCmdtxt = lcCmdtxt + " from owner.client cl,owner.corporate_branchmaster CC,owner.subbroking_master sm,TRANSACTION_CLSBAL tc ";
								lcCmdtxt = lcCmdtxt + " WHERE cl.sub_broker=sm.sub_b_code and CC.BRANCH_CODE=CL.BRANCH_CODE and tc.org_co_code='10' AND cl.trading_account_id =tc.trading_account_id";


								if (string.IsNullOrEmpty(tcClientFilter))
								{

									lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";

									lcCmdtxt = lcCmdtxt + " and tc.f_year=" + loVelmera.gnFinancialyear + " and tc.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";

									lcCmdtxt = lcCmdtxt + " and tc.sauda_date<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' " + lcFilterec + "" + lcExchangefitler + "";

                                    if (tnPrintacctwithouttran == 0)
                                    {
										lcCmdtxt = lcCmdtxt + " and exists (select TCV.trading_account_id from TRANSACTION_CLSBAL TCV WHERE cl.trading_account_id=TCV.trading_account_id";
										lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";
										lcCmdtxt = lcCmdtxt + " and TCV.f_year=" + loVelmera.gnFinancialyear;
										lcCmdtxt = lcCmdtxt + " and TCV.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
										lcCmdtxt = lcCmdtxt + " " + lcFilterec + "" + lcExchangefitler;
										lcCmdtxt = lcCmdtxt + " AND TCV.EXCHANGE ='BSE' ";
										lcCmdtxt = lcCmdtxt + " and  decode(sign(tcv.closing_balance),-1,tcv.closing_balance*-1,tcv.closing_balance)> 0 ";
										lcCmdtxt = lcCmdtxt + ")";
                                    }

									// Opens a second EXISTS on TRANSACTION_CLSBAL whose conditions
									// repeat the year, date, branch and exchange limits on tc.
									// When tnPrintacctwithouttran is 0 it nests a further EXISTS
									// on TCV without the BSE requirement, and the parenthesis
									// appended after it closes the outer EXISTS.
									lcCmdtxt = lcCmdtxt + " and exists (select TCV.trading_account_id from TRANSACTION_CLSBAL TCV WHERE cl.trading_account_id=TCV.trading_account_id";
									lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";
									lcCmdtxt = lcCmdtxt + " and tc.f_year=" + loVelmera.gnFinancialyear + " and tc.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
									lcCmdtxt = lcCmdtxt + " and tc.sauda_date<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' " + lcFilterec + "" + lcExchangefitler + "";

                                    if (tnPrintacctwithouttran == 0)
                                    {
										lcCmdtxt = lcCmdtxt + " and exists (select TCV.trading_account_id from TRANSACTION_CLSBAL TCV WHERE cl.trading_account_id=TCV.trading_account_id";
										lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";
										lcCmdtxt = lcCmdtxt + " and TCV.f_year=" + loVelmera.gnFinancialyear;
										lcCmdtxt = lcCmdtxt + " and TCV.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
										lcCmdtxt = lcCmdtxt + " " + lcFilterec + "" + lcExchangefitler;
										lcCmdtxt = lcCmdtxt + ")";
                                    }
									lcCmdtxt = lcCmdtxt + ")";
								}





								lcCmdtxt = lcCmdtxt + " AND cc.BRANCH_CODE IN (" + loVelmera.gcFirmnumber + ")";

								// Angle selections compare tc.trading_account_id with the branch
								// list, which for these selections is the subquery form returning
								// account ids.
								lcCmdtxt = lcCmdtxt + (lcFilterrecords == "" ? "" : " AND TC.trading_account_id IN " + lcFilterrecords + lcFilterrecordscc);
								// This client select excludes tc rows for the BSE exchange.
								lcCmdtxt = lcCmdtxt + " and tc.exchange!='BSE'";
								// Here tnEconfirmFlag 0 keeps clients without an email, unlike the
								// other cases. Values 1 and 2 require an email and then filter on
								// the e-confirm flag.
								if (tnEconfirmFlag == 0)
								{
									lcCmdtxt = lcCmdtxt + " and (cl.EMAIL_ID is null or trim(cl.EMAIL_ID) is null)";
								}
								else
								{
									lcCmdtxt = lcCmdtxt + " and (cl.EMAIL_ID is not null OR trim(cl.EMAIL_ID) is not null)";
								}
								if (tnEconfirmFlag == 1)
								{
									lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='Y'";
								}
								else if (tnEconfirmFlag == 2)
								{
									lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='N'";
								}
								if (tnOnlyactiveclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " AND cl.status != 'I' ";
								}

								lcCmdtxt = lcCmdtxt + " and tc.org_co_code in (10) ";
								lcCmdtxt = lcCmdtxt + " and cc.BRANCH_CODE IN (" + loVelmera.gcFirmnumber + ")";
								lcCmdtxt = lcCmdtxt + " " + tcClientFilter;
								lcCmdtxt = lcCmdtxt + " " + tcMainstring;


								if (tnOnlyclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " and tc.clientcode is null";
								}


								if (string.IsNullOrEmpty(tcClientFilter))
								{
									lcCmdtxt = lcCmdtxt + " and (decode(sign(tc.obligation),-1,tc.obligation*-1,tc.obligation)>0)";
								}


								if (tnSortorder == 1)
								{
									lcCmdtxt = lcCmdtxt + " ORDER BY 2 asc ";
								}
								else
								{
									lcCmdtxt = lcCmdtxt + " ORDER BY 2 desc ";
								}

								break;
							}
						// Case 4 uses the same party select as cases 3 and 103, followed by two
						// client selects, all merged with UNION.
						case 4:
							{


								//Angle wise balance print
								lcCmdtxt = " select distinct tc.trading_account_id cclientcode,'' sec_pwd, '' fina_pwd ,";
                                lcCmdtxt = lcCmdtxt + " rhi.llname cclientname,'ANGLE' cfullname, ";
								lcCmdtxt = lcCmdtxt + " CC.mem_short_name ccptcode,cc.tm_short_name trader,cc.fm_short_name ffirmname,rhi.cont_person_name CONTACT_PERSON_NAME,(rhi.add_1|| rhi.add_2) ctrdadd,rhi.telno cphoneno,";
								lcCmdtxt = lcCmdtxt + " RHI.ACCOUNTNO FOLIONAME,''CDPIDCLIENTID,''CDPID,''CLIENTREGNO,''PANNO,rhi.PIN CLIENTPINCODE,rhi.EMAIL CLIENTEMAIL,''COBMAILNOTIPWD,CMDUSERPASS CUPD,''CTRADINGNOTIPWD,";
								lcCmdtxt = lcCmdtxt + " ''CTD,''CLIENTREGNADD,''CLIENTREGNADD1,rhi.FAX CLIENTFAX,'' SALARY,'' OCCUPATION,accounttype ACCTYPENAME,''MODEOFPAYMENT,''MOBILE,''NSDCLIENT, 'ANGLE' TYPE,";
                                lcCmdtxt = lcCmdtxt + " '' BSEARANKID,";
								lcCmdtxt = lcCmdtxt + " '' BPPTCODE,";
								lcCmdtxt = lcCmdtxt + " '' REFOFEXCHANGE,";
								lcCmdtxt = lcCmdtxt + " '' REFOFFIRM,";
								lcCmdtxt = lcCmdtxt + " '' REFOFRESEARCH,";
								lcCmdtxt = lcCmdtxt + " '' REFERREDBY,";
								lcCmdtxt = lcCmdtxt + " '' SMSNO,";
								lcCmdtxt = lcCmdtxt + " tc.BRANCH_CODE BRANCHCODE,''ACCOUNTSTATUS";
								lcCmdtxt = lcCmdtxt + ",sysdate as SUSPENDREASON,sysdate as SUSPENDFROMDATE,";
								lcCmdtxt = lcCmdtxt + " sysdate  as  SUSPENDUPTODATE,'Y' CONFIRMEDFLAG";
								lcCmdtxt = lcCmdtxt + " from owner.corporate_branchmaster CC,owner.GTCDPARTY RHI,TRANSACTION_CLSBAL TC WHERE CC.BRANCH_CODE=RHI.BRANCH_CODE";
								lcCmdtxt = lcCmdtxt + " and rhi.branch_code=cc.branch_code";
                                lcCmdtxt = lcCmdtxt + " AND RHI.BRANCH_CODE IN (" + loVelmera.gcFirmnumber + ")";
								lcCmdtxt = lcCmdtxt + " and rhi.trading_account_id=tc.trading_account_id ";
								lcCmdtxt = lcCmdtxt + " " + tcClientFilter;

								lcCmdtxt = lcCmdtxt + " union select distinct";
								lcCmdtxt = lcCmdtxt + " CL.client_code cclientcode,cl.sec_pwd ,cl.fina_pwd ,";
								lcCmdtxt = lcCmdtxt + " CL.short_name cclientname,'CL:'||cl.full_name cfullname,CC.mem_short_name ccptcode,cc.tm_short_name trader,cc.fm_short_name ffirmname,";
								lcCmdtxt = lcCmdtxt + " CL.contact_person_name CONTACT_PERSON_NAME,(CL.P_ADDR1 || CL.P_ADDR2 || CL.P_ADDR3|| CL.CORR_ADDR1|| CL.CORR_ADDR2|| CL.CORR_ADDR3) ctrdadd,";
								lcCmdtxt = lcCmdtxt + " CL.p_phone_no cphoneno,client_code folioname,client_code  cdpidclientid, dp_id cdpid,";
								lcCmdtxt = lcCmdtxt + " decode(CL.reg_no,NULL,'',CL.reg_no)CLIENTREGNO,PAN_GIR_NO  PANNO, p_pincode  CLIENTPINCODE,";
								lcCmdtxt = lcCmdtxt + " p_email   CLIENTEMAIL  ,cmduserpass COBMAILNOTIPWD,cmduserpass cupd, cdduserpass CTRADINGNOTIPWD,";
								lcCmdtxt = lcCmdtxt + " cdduserpass ctd,regn_addr1 CLIENTREGNADD,(regn_addr2  || regn_addr3)  CLIENTREGNADD1,";
								lcCmdtxt = lcCmdtxt + " fax1_no   CLIENTFAX, income_group  SALARY,cl.int_nature_code OCCUPATION,";
								lcCmdtxt = lcCmdtxt + " decode(actual_trading_type,NULL,CL.Trading_Ac_Type,actual_trading_type) ACCTYPENAME,PAYMENT  AS MODEOFPAYMENT,";
								lcCmdtxt = lcCmdtxt + " mobile_pager AS MOBILE,DECODE(DP_ID,'IN302759',1,0) NSDCLIENT, 'CLIENT' TYPE";
								lcCmdtxt = lcCmdtxt + ",CL.other_cat_code bsearankid,";
								lcCmdtxt = lcCmdtxt + " CL.broker_pcode_1 bpptcode,CL.DIST_CODE_1 refofexchange,CL.family_code refoffirm,";
								lcCmdtxt = lcCmdtxt + " CL.OTHER_CAT_CODE refofresearch,CL.BROKER_PCODE_1 referredby,cl.sms_flag smsno,";
								lcCmdtxt = lcCmdtxt + " CL.BRANCH_CODE BRANCHCODE,DECODE(status,NULL,CASE";
								lcCmdtxt = lcCmdtxt + " WHEN SUSPEND_DATE >=Sysdate THEN 'Y' ELSE 'N' END,decode(status,'N','Y',decode(status,'I','T',alert_flag))) as ACCOUNTSTATUS";
								lcCmdtxt = lcCmdtxt + ",cl.suspend_mode SUSPENDREASON,cl.suspend_date SUSPENDFROMDATE,";
								lcCmdtxt = lcCmdtxt + " cl.suspend_upto SUSPENDUPTODATE,cl.confirmed_yn CONFIRMEDFLAG";
								lcCmdtxt = lcCmdtxt + " from owner.client cl,owner.corporate_branchmaster CC,owner.subbroking_master sm,TRANSACTION_CLSBAL tc ";
								lcCmdtxt = lcCmdtxt + " WHERE cl.sub_broker=sm.sub_b_code and CC.BRANCH_CODE=CL.BRANCH_CODE and tc.org_co_code='10' AND cl.trading_account_id =tc.trading_account_id";


								if (string.IsNullOrEmpty(tcClientFilter))
								{

									lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";

									lcCmdtxt = lcCmdtxt + " and tc.f_year=" + loVelmera.gnFinancialyear + " and tc.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";

									lcCmdtxt = lcCmdtxt + " and tc.sauda_date<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' " + lcFilterec + "" + lcExchangefitler + "";

									if (tnPrintacctwithouttran == 0)
									{
										lcCmdtxt = lcCmdtxt + " and exists (select TCV.trading_account_id from TRANSACTION_CLSBAL TCV WHERE cl.trading_account_id=TCV.trading_account_id";
										lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";
										lcCmdtxt = lcCmdtxt + " and TCV.f_year=" + loVelmera.gnFinancialyear;
										lcCmdtxt = lcCmdtxt + " and TCV.sauda_date>='" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
										lcCmdtxt = lcCmdtxt + " " + lcFilterec + "" + lcExchangefitler;
										lcCmdtxt = lcCmdtxt + " AND TCV.EXCHANGE ='BSE' ";
										lcCmdtxt = lcCmdtxt + " and  decode(sign(tcv.closing_balance),-1,tcv.closing_balance*-1,tcv.closing_balance)> 0 ";
										lcCmdtxt = lcCmdtxt + ")";
									}
								}





								lcCmdtxt = lcCmdtxt + " AND cl.BRANCH_CODE IN (" + loVelmera.gcFirmnumber + ")";

								// The restriction on cl.ORG_CO_CODE appears only in this case.
								lcCmdtxt = lcCmdtxt + " and cl.ORG_CO_CODE='10'";

								lcCmdtxt = lcCmdtxt + (lcFilterrecords == "" ? "" : " AND TC.trading_account_id IN " + lcFilterrecords + lcFilterrecordscc);
								lcCmdtxt = lcCmdtxt + " and tc.exchange!='BSE'";
								lcCmdtxt = lcCmdtxt + " and tc.org_co_code in (10) ";
								// An email is required regardless of the flags in this select.
								lcCmdtxt = lcCmdtxt + " and (cl.EMAIL_ID is not null OR trim(cl.EMAIL_ID) is not null)";
								if (tnEconfirmFlag == 1)
								{
									lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='Y'";
								}
								else if (tnEconfirmFlag == 2)
								{
									lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='N'";
								}
								if (tnOnlyactiveclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " AND cl.status != 'I' ";
								}

								lcCmdtxt = lcCmdtxt + " and cc.BRANCH_CODE IN (" + loVelmera.gcFirmnumber + ")";
								lcCmdtxt = lcCmdtxt + " " + tcClientFilter;
								lcCmdtxt = lcCmdtxt + " " + tcMainstring;


								if (tnOnlyclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " and tc.clientcode is null";
								}


								if (string.IsNullOrEmpty(tcClientFilter))
								{
									lcCmdtxt = lcCmdtxt + " and (decode(sign(tc.obligation),-1,tc.obligation*-1,tc.obligation)>0)";
								}

								lcCmdtxt = lcCmdtxt + " AND CL.CLIENT_CODE IS NOT NULL ";
								lcCmdtxt = lcCmdtxt + " AND (CL.CLIENT_CODE <> CL.TRADING_ACCOUNT_ID ";
								lcCmdtxt = lcCmdtxt + " or CL.CLIENT_CODE <> LTRIM(TO_CHAR(CL.TRADING_ACCOUNT_ID, '0'))) ";
								// The third select is bounded only by the end date and lcFilterrhi
								// when no caller filter is given, so rows dated before tdStartdate
								// can appear.
								lcCmdtxt = lcCmdtxt + " union select distinct cl.client_code cclientcode,cl.sec_pwd ,cl.fina_pwd , CL.short_name cclientname,'CL:'||cl.full_name cfullname,CC.mem_short_name ccptcode,cc.tm_short_name trader,cc.fm_short_name ffirmname,";
								lcCmdtxt = lcCmdtxt + " CL.contact_person_name CONTACT_PERSON_NAME,(CL.P_ADDR1 || CL.P_ADDR2 || CL.P_ADDR3|| CL.CORR_ADDR1|| CL.CORR_ADDR2|| CL.CORR_ADDR3) ctrdadd,";
								lcCmdtxt = lcCmdtxt + " CL.p_phone_no cphoneno,client_code folioname,client_code  cdpidclientid, dp_id cdpid,";
								lcCmdtxt = lcCmdtxt + " decode(CL.reg_no,NULL,'',CL.reg_no)CLIENTREGNO,PAN_GIR_NO  PANNO, p_pincode  CLIENTPINCODE,";
								lcCmdtxt = lcCmdtxt + " p_email   CLIENTEMAIL  ,cmduserpass COBMAILNOTIPWD,cmduserpass cupd, cdduserpass CTRADINGNOTIPWD,";
								lcCmdtxt = lcCmdtxt + " cdduserpass ctd,regn_addr1 CLIENTREGNADD,(regn_addr2  || regn_addr3)  CLIENTREGNADD1,";
								lcCmdtxt = lcCmdtxt + " fax1_no   CLIENTFAX, income_group  SALARY,cl.int_nature_code OCCUPATION,";
								lcCmdtxt = lcCmdtxt + " decode(actual_trading_type,NULL,CL.Trading_Ac_Type,actual_trading_type) ACCTYPENAME,PAYMENT  AS MODEOFPAYMENT,";
								lcCmdtxt = lcCmdtxt + " mobile_pager AS MOBILE,DECODE(DP_ID,'IN302759',1,0) NSDCLIENT, 'CLIENT' TYPE";
								lcCmdtxt = lcCmdtxt + ",CL.other_cat_code bsearankid,";
								lcCmdtxt = lcCmdtxt + " CL.broker_pcode_1 bpptcode,CL.DIST_CODE_1 refofexchange,CL.family_code refoffirm,";
								lcCmdtxt = lcCmdtxt + " CL.OTHER_CAT_CODE refofresearch,CL.BROKER_PCODE_1 referredby,cl.sms_flag smsno,";
								lcCmdtxt = lcCmdtxt + " CL.BRANCH_CODE BRANCHCODE,DECODE(status,NULL,CASE";
								lcCmdtxt = lcCmdtxt + " WHEN SUSPEND_DATE >=Sysdate THEN 'Y' ELSE 'N' END,decode(status,'N','Y',decode(status,'I','T',alert_flag))) as ACCOUNTSTATUS";
								lcCmdtxt = lcCmdtxt + ",cl.suspend_mode SUSPENDREASON,cl.suspend_date SUSPENDFROMDATE,";
								lcCmdtxt = lcCmdtxt + " cl.suspend_upto SUSPENDUPTODATE,cl.confirmed_yn CONFIRMEDFLAG";
								lcCmdtxt = lcCmdtxt + " from owner.client cl,owner.corporate_branchmaster CC,owner.subbroking_master sm,TRANSACTION_CLSBAL tc ";
								lcCmdtxt = lcCmdtxt + " WHERE cl.sub_broker=sm.sub_b_code and CC.BRANCH_CODE=CL.BRANCH_CODE and tc.org_co_code='10' AND cl.trading_account_id =tc.trading_account_id";

								if (string.IsNullOrEmpty(tcClientFilter))
								{

									lcCmdtxt = lcCmdtxt + " AND CL.BRANCH_CODE in(" + loVelmera.gcFirmnumber + ")";

									lcCmdtxt = lcCmdtxt + " and tc.sauda_date<='" + tdEnddate.ToString("dd-MMM-yyyy") + "' " + lcFilterrhi + "";
								}
								lcCmdtxt = lcCmdtxt + " and CC.BRANCH_CODE IN (" + loVelmera.gcFirmnumber + ")";
								// Matches CL.trading_account_id against the branch list, which for
								// this selection is the subquery form returning account ids.
								lcCmdtxt = lcCmdtxt + (lcFilterrecords == "" ? "" : " and CL.trading_account_id  IN " + lcFilterrecords + lcFilterrecordscc);
								lcCmdtxt = lcCmdtxt + " and cl.status != 'N'"; //Remove only closed accounts
								lcCmdtxt = lcCmdtxt + " and (cl.EMAIL_ID is not null OR trim(cl.EMAIL_ID) is not null)";
								if (tnEconfirmFlag == 1)
								{
									lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='Y'";
								}
								else if (tnEconfirmFlag == 2)
								{
									lcCmdtxt = lcCmdtxt + " and decode(cl.E_CONFIRM_EMAIL_YN,NULL,'N',cl.E_CONFIRM_EMAIL_YN)='N'";
								}
								if (tnOnlyactiveclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " AND cl.status != 'I' ";
								}
								lcCmdtxt = lcCmdtxt + " AND tc.BRANCH_CODE in (" + loVelmera.gcFirmnumber + " )";
								lcCmdtxt = lcCmdtxt + " " + tcClientFilter;
								lcCmdtxt = lcCmdtxt + " " + tcMainstring;

								if (tnOnlyclients == 1)
								{
									lcCmdtxt = lcCmdtxt + " and tc.clientcode is null";
								}

								if (string.IsNullOrEmpty(tcClientFilter))
								{
									lcCmdtxt = lcCmdtxt + " and (decode(sign(tc.obligation),-1,tc.obligation*-1,tc.obligation)>0)";
								}


								if (tnSortorder == 1)
								{
									lcCmdtxt = lcCmdtxt + " ORDER BY 2 asc ";
								}
								else
								{
									lcCmdtxt = lcCmdtxt + " ORDER BY 2 desc ";
								}

								break;
							}
						case 102:
							// No statement is built for 102, so lcCmdtxt stays empty.
							break;
					}


					// The adapter is stored on loVelmera.moDataadapter, replacing any earlier one,
					// and runs the text over the still-open connection.
					loVelmera.moDataadapter = new OracleDataAdapter(lcCmdtxt,loVelmera .gcConn); 
					// Fill adds both columns and rows to the new table, and the column names come
					// from the SQL aliases.
					loVelmera.moDataadapter.Fill(loClientprinttable);
					// Success is also reported through gcErrormessage, with code ST-9008 and the
					// row count.
					loVelmera.gcErrormessage = "ST-9008" + Constants.vbCrLf + "Total number of records : " + loClientprinttable.Rows.Count.ToString();

					//close DB connection
					if (loVelmera.gcConn.State == ConnectionState.Open)
					{
						// Closing here means the caller must reopen the connection before the next
						// call, because the check at the top rejects a closed one.
						loVelmera.gcConn.Close();
					}
				}
			}
			catch (Exception ex)
			{
				// Reset before parsing, so a trace without line information reports 0.
				lnErrno = 0;
				// Stack traces carry "line N" only when line information is available at run time.
				if (Regex.IsMatch(ex.StackTrace, "line"))
				{
					// Conversion.Val of the match index is positive whenever "line" does not start
					// the trace text.
					if (Conversion.Val(Regex.Match(ex.StackTrace, "line").Index) > 0)
					{
						// TryParse sets lnErrno to 0 when no digits follow "line".
						int.TryParse(Regex.Match(ex.StackTrace, @"line (\d+)").Groups[1].Value, out lnErrno);
					}
				}

				// Combines the error code, the exception text, this method's name and the parsed
				// line number into one message.
				loVelmera.gcErrormessage = "ST-9001" + Constants.vbCrLf + ex.Message + Environment.NewLine + "Error Module : " + MethodBase.GetCurrentMethod().Name + "Error Line No: " + lnErrno;
				//close DB connection
				if (loVelmera.gcConn.State == ConnectionState.Open)
				{
					// The connection is closed even after a failure, keeping the same post-call
					// state as the success path.
					loVelmera.gcConn.Close();
				}


				// Logs the method name with its prefix, the stack trace, the message, the firm
				// number, the user id joined with the login IP, and whatever SQL text had been
				// built so far, which may be partial or empty.
				loVelmera.WriteToErrorLog("SEGCLIENTTFRtx-" + MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcCmdtxt);

				// A null result is the failure signal that pairs with the ST-9001 message.
				loClientprinttable = null;
			}
			// All paths return through here: the filled table on success and null otherwise.
			return loClientprinttable;
		}

		/// <summary>
		/// Splits on commas, trims spaces, '(' and single quotes from both ends of each item, and
		/// rewraps each item in single quotes. For "NSE, 'MCX'" the items "NSE" and " 'MCX'" become
		/// 'NSE' and 'MCX'. An empty string yields one empty item, giving ''. A null list throws.
		/// </summary>
		private static string QuoteExchangeList(string tcList)
		{
			string[] laItems = tcList.Split(',');
			for (int lnIndex = 0; lnIndex < laItems.Length; lnIndex++)
			{
				// Quotes left inside an item are doubled so the item stays one SQL string literal,
				// so A'B becomes 'A''B'.
				laItems[lnIndex] = "'" + laItems[lnIndex].Trim(' ', '(', '\'').Replace("'", "''") + "'";
			}
			// Items are joined with bare commas, producing text ready to place inside IN (...).
			return string.Join(",", laItems);
		}
	}
}
