/*
 * Builds one Oracle query over the SECURITY table and related firm tables, runs it, and returns
 * the rows as a DataTable; the absolute value of tnAngleselection picks the query. First it
 * derives three text fragments: a sub-branch restriction and an optional hierarchy restriction
 * from the arrays and filter flags on loVelmera, and a firm-number restriction from tcFirmFilter.
 * Whichever statement the switch builds splices these fragments in. The shared gcConn must already
 * be open, moDataadapter keeps the adapter used, and gcErrormessage carries either a row-count
 * status or error text. On any exception the connection is closed, the error is logged with the
 * SQL built so far, and null is returned.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

using System.Reflection;
using System.Data.Sql;
using System.Data.SqlClient;

using Microsoft.Win32;

using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualBasic;
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection.Emit;

using Oracle.ManagedDataAccess.Client;

namespace globalreports
{
    public partial class globaldetails
    {
        #region globaldetails

        /// <summary>
        /// Returns null when the connection is not open, when a 64-bit OS runs this as a 32-bit
        /// process, or when anything throws; otherwise returns the filled table. tcMainstring and
        /// tcSubstring are appended as raw SQL text, so each must be empty or begin with a
        /// connector such as ' AND'.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera, string tcFirmFilter)
        {
            // Declared outside the try block so the catch can log whatever SQL text had been built
            // when the failure happened; it is still empty if the failure came before the switch.
            string lcSqlcommand = string.Empty;
            DataTable dt;
            // Both fragments start empty, so when the branch id test below does not pass the query
            // is not restricted by sub-branch or hierarchy at all.
            string lcSubbranchcode = "", lcFamilycode = "";
            int lnBrachcount = 0;
            try
            {
                // The caller owns opening gcConn; this method only checks its state and closes it
                // on the failure paths.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "E_DBNOCONNECTION";
                    return null;
                }
                else if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    loVelmera.gcErrormessage = "E_NODATABASEEXCEL";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    { loVelmera.gcConn.Close(); }

                    return null;
                }
                dt = new DataTable();

                // Restrictions are built only for branch ids whose first character is '5', with
                // 318740 excluded. Substring(0, 1) throws when gcBranchid is empty, which the
                // catch turns into a null result.
                if (loVelmera.gcBranchid.Substring(0, 1) == "5" && loVelmera.gcBranchid != "318740")
                {
                    // With gnSubho equal to 1 the restriction lists the codes held in
                    // gaSubbranchho; any other value restricts to the single gcBranchcode further
                    // down.
                    if (loVelmera.gnSubho == 1)
                    {
                        lnBrachcount = 0;
                        // More than 75 codes, unless gnIndividuallogin is 1, are not written out
                        // one by one; instead a subquery reads this user's brhSubhocode values
                        // from SECURITY for the current firm, so the database resolves the list.
                        if (loVelmera.gaSubbranchho.Length > 75 && loVelmera.gnIndividuallogin != 1)
                        {
                            // Single quotes in the user id are doubled so the value stays one SQL
                            // string literal; for example ab'c is written as 'ab''c'.
                            lcSubbranchcode = " AND A.Subhocode IN ((SELECT brhSubhocode FROM SECURITY where security.brhMemberFirmnumber = " + loVelmera.gcFirmnumber + " and security.brhMemberUserid = '" + loVelmera.gcUserid.Replace("'", "''") + "' ))";
                        }
                        else
                        {
                            // The list form builds one parenthesised OR group. For gaSubbranchho
                            // holding S1, S2 and then a blank entry, the result is " AND
                            // (A.Subhocode='S1' OR A.Subhocode='S2') ": S1 is emitted, the
                            // non-blank S2 after it adds OR, S2 is emitted, and the blank entry
                            // after it closes the group.
                            lcSubbranchcode = " AND (";
                            for (lnBrachcount = 0; lnBrachcount <= loVelmera.gaSubbranchho.Length - 1; lnBrachcount++)
                            {
                                lcSubbranchcode = lcSubbranchcode + "A.Subhocode='" + loVelmera.gaSubbranchho[lnBrachcount].Replace("'", "''") + "'";
                                // A blank entry after the current one marks the end of the codes
                                // in use: the group is closed and the loop breaks, so entries
                                // after the first blank are ignored. Reaching the last element
                                // closes the group without needing a blank.
                                if (lnBrachcount + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[lnBrachcount + 1].Trim() != string.Empty)
                                    {
                                        lcSubbranchcode += " OR ";
                                    }
                                    else
                                    {
                                        lcSubbranchcode += ") ";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcSubbranchcode += ") ";
                                }

                            }
                        }

                        // The hierarchy restriction is built only inside the gnSubho branch and
                        // only when one of these flags is 1. Its codes come from gaSubbranchcode,
                        // and the column they are compared with is chosen by the first flag that
                        // is set in the if-chain below.
                        if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1
                            || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                        {
                            lnBrachcount = 0;
                            lcFamilycode += " AND (";
                            for (lnBrachcount = 0; lnBrachcount <= loVelmera.gaSubbranchcode.Length - 1; lnBrachcount++)
                            {
                                // Order of precedence: gnFamilyfilter, gnSubFamilyfilter,
                                // gnDealerfilter, gnCurDealerfilter, gnCrossdealerfilter,
                                // gnTeamleaderfilter, gnIntroducerfilter. When none of these is 1,
                                // RelationshipCode is used, which is the case reached when
                                // gnRelationshipfilter alone is set.
                                if (loVelmera.gnFamilyfilter == 1)
                                {
                                    lcFamilycode = lcFamilycode + " A.FamilyCode='" + loVelmera.gaSubbranchcode[lnBrachcount].Replace("'", "''") + "'";
                                }
                                else if (loVelmera.gnSubFamilyfilter == 1)
                                {
                                    lcFamilycode = lcFamilycode + " A.Cdescode='" + loVelmera.gaSubbranchcode[lnBrachcount].Replace("'", "''") + "'";
                                }
                                else if (loVelmera.gnDealerfilter == 1)
                                {
                                    lcFamilycode = lcFamilycode + " A.DealerCode='" + loVelmera.gaSubbranchcode[lnBrachcount].Replace("'", "''") + "'";
                                }
                                else if (loVelmera.gnCurDealerfilter == 1)
                                {
                                    lcFamilycode = lcFamilycode + " A.CurDlrCode='" + loVelmera.gaSubbranchcode[lnBrachcount].Replace("'", "''") + "'";
                                }
                                else if (loVelmera.gnCrossdealerfilter == 1)
                                {
                                    // This case matches a code against either DealerCode or
                                    // CurDlrCode, so it emits two OR-joined comparisons per code
                                    // inside the same parenthesised group.
                                    lcFamilycode = lcFamilycode + " A.DealerCode='" + loVelmera.gaSubbranchcode[lnBrachcount].Replace("'", "''") + "' OR A.CurDlrCode='" + loVelmera.gaSubbranchcode[lnBrachcount].Replace("'", "''") + "'";
                                }
                                else if (loVelmera.gnTeamleaderfilter == 1)
                                {
                                    lcFamilycode = lcFamilycode + " A.TeamLeaderCode='" + loVelmera.gaSubbranchcode[lnBrachcount].Replace("'", "''") + "'";
                                }
                                else if (loVelmera.gnIntroducerfilter == 1)
                                {
                                    lcFamilycode = lcFamilycode + " A.IntroducerCode='" + loVelmera.gaSubbranchcode[lnBrachcount].Replace("'", "''") + "'";
                                }
                                else
                                {
                                    lcFamilycode = lcFamilycode + " A.RelationshipCode='" + loVelmera.gaSubbranchcode[lnBrachcount].Replace("'", "''") + "'";
                                }

                                // Same termination rule as the sub-branch list: a blank next code
                                // closes the group and stops the loop, and the last element closes
                                // it.
                                if (lnBrachcount + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchcode[lnBrachcount + 1].Trim() != string.Empty)
                                    {
                                        lcFamilycode += " OR ";
                                    }
                                    else
                                    {
                                        lcFamilycode += ") ";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcFamilycode += ") ";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without gnSubho the restriction is the user's own gcBranchcode, with
                        // quotes doubled in the same way as the list values.
                        lcSubbranchcode = " AND A.Subhocode='" + loVelmera.gcBranchcode.Replace("'", "''") + "' ";
                    }
                }


                // With no tcFirmFilter the query is limited to gcFirmnumber. Otherwise the
                // caller's comma list becomes an IN list with every single quote stripped, so
                // '101','102' yields " FirmNumber IN (101,102)". The first half of case 5, cases
                // 18/20/22/28 and cases 38/40/42 use this fragment; the other statements compare
                // against gcFirmnumber directly.
                string lcFirmFilterNew = (string.IsNullOrEmpty(tcFirmFilter) ? " FirmNumber = " + loVelmera.gcFirmnumber + " " : " FirmNumber IN (" + tcFirmFilter.Replace("'", "") + ")");

                // Math.Abs makes a negative selection behave like its positive value. A value with
                // no matching case leaves lcSqlcommand empty when the adapter is created.
                switch (Math.Abs(tnAngleselection))
                {
                    case 4:
                        // Case 4 unions four SELECTs that share the same column list and the same
                        // joins: FIRM rows with a null branch matched on subsmcode, and client
                        // rows of category 'S' matched on subdealercode. The parts take rows with
                        // a subsmcode, rows with a subdealercode, rows with a non-zero introducer,
                        // and rows with none of the three. UNION drops rows repeated across parts,
                        // so a user who meets several conditions appears once.
                        lcSqlcommand = "select * from ( SELECT  A.firmnumber, A.userid, A.firstname, A.lastname, A.jobtitle , A.securitycode,A.fee ,A.subhocode,A.branchcode, A.verification,A.firm,A.street,A.street2,A.cityzip,A.telephone,fax,firmcontact,  A.subsmcode, A.subdealercode, A.introducer, C.cfullname,B.firm subsmffirm ";
                        lcSqlcommand += "FROM SECURITY A LEFT OUTER JOIN FIRM B";
                        lcSqlcommand += " ON A.subsmcode = B.firmkey and B.branch IS NULL LEFT OUTER JOIN client C ";
                        lcSqlcommand = lcSqlcommand + " ON A.subdealercode = C.sourceid and C.category = 'S' WHERE A.FIrmnumber = " + loVelmera.gcFirmnumber + " ";
                        lcSqlcommand += " AND A.subsmcode IS NOT NULL";
                        // Each of the four parts repeats the sub-branch restriction and
                        // tcMainstring because a WHERE clause applies only to its own SELECT. In
                        // this case tcSubstring and the hierarchy restriction are not added.
                        lcSqlcommand = lcSqlcommand + lcSubbranchcode;
                        lcSqlcommand = lcSqlcommand + " " + tcMainstring;

                        lcSqlcommand += " UNION SELECT  A.firmnumber, A.userid, A.firstname, A.lastname, A.jobtitle , A.securitycode,A.fee ,A.subhocode,A.branchcode, A.verification,A.firm,A.street,A.street2,A.cityzip,A.telephone,fax,firmcontact,  A.subsmcode, A.subdealercode, A.introducer, C.cfullname,B.firm subsmffirm ";
                        lcSqlcommand += "FROM SECURITY A LEFT OUTER JOIN FIRM B";
                        lcSqlcommand += " ON A.subsmcode = B.firmkey and B.branch IS NULL LEFT OUTER JOIN client C ";
                        lcSqlcommand = lcSqlcommand + " ON A.subdealercode = C.sourceid and C.category = 'S' WHERE A.FIrmnumber = " + loVelmera.gcFirmnumber + " ";
                        lcSqlcommand += " AND A.subdealercode IS NOT NULL";
                        lcSqlcommand = lcSqlcommand + lcSubbranchcode;
                        lcSqlcommand = lcSqlcommand + " " + tcMainstring;

                        lcSqlcommand += " UNION SELECT  A.firmnumber, A.userid, A.firstname, A.lastname, A.jobtitle , A.securitycode,A.fee ,A.subhocode,A.branchcode, A.verification,A.firm,A.street,A.street2,A.cityzip,A.telephone,fax,firmcontact,  A.subsmcode, A.subdealercode, A.introducer, C.cfullname,B.firm subsmffirm ";
                        lcSqlcommand += "FROM SECURITY A LEFT OUTER JOIN FIRM B";
                        lcSqlcommand += " ON A.subsmcode = B.firmkey and B.branch IS NULL LEFT OUTER JOIN client C ";
                        lcSqlcommand = lcSqlcommand + " ON A.subdealercode = C.sourceid and C.category = 'S' WHERE A.FIrmnumber = " + loVelmera.gcFirmnumber + " ";
                        lcSqlcommand += " AND A.introducer <> 0";
                        lcSqlcommand = lcSqlcommand + lcSubbranchcode;
                        lcSqlcommand = lcSqlcommand + " " + tcMainstring;

                        lcSqlcommand += " UNION SELECT  A.firmnumber, A.userid, A.firstname, A.lastname, A.jobtitle , A.securitycode,A.fee ,A.subhocode,A.branchcode, A.verification,A.firm,A.street,A.street2,A.cityzip,A.telephone,fax,firmcontact,  A.subsmcode, A.subdealercode, A.introducer, C.cfullname,B.firm subsmffirm ";
                        lcSqlcommand += "FROM SECURITY A LEFT OUTER JOIN FIRM B";
                        lcSqlcommand += " ON A.subsmcode = B.firmkey and B.branch IS NULL LEFT OUTER JOIN client C ";
                        lcSqlcommand = lcSqlcommand + " ON A.subdealercode = C.sourceid and C.category = 'S' WHERE A.FIrmnumber = " + loVelmera.gcFirmnumber + " ";
                        lcSqlcommand += " AND A.subsmcode IS NULL AND A.subdealercode IS NULL AND A.introducer = 0";
                        lcSqlcommand = lcSqlcommand + lcSubbranchcode;
                        lcSqlcommand = lcSqlcommand + " " + tcMainstring;
                        // The union is wrapped as derived table A, giving the same select * from
                        // (...) A shape that the other cases produce.
                        lcSqlcommand += ") A";
                        break;

                    case 5:
                        // USERID is returned under the firstname alias, and lastname and jobtitle
                        // are filled with '-', so these rows carry the same column names as the
                        // SECURITY-based columns of the other cases.
                        lcSqlcommand = "select * from ( SELECT  DISTINCT A.FIRMNUMBER,A.USERID firstname,'-' lastname,'-' jobtitle, A.SECURITYCODE securitycode,A.FEE,A.SUBHOCODE,A.BRANCHCODE,A.verification,A.FIRM,";
                        lcSqlcommand += "A.STREET,A.STREET2,A.CITYZIP,A.TELEPHONE,FAX,FIRMCONTACT,A.SUBSMCODE,A.SUBDEALERCODE,A.INTRODUCER ";
                        lcSqlcommand += " from SECURITY A Left Outer JOIN firmbranch B ";
                        // The first half matches security codes to firmbranch branch keys under
                        // the firm restriction and skips rows whose denystatus is 'Y'.
                        lcSqlcommand = lcSqlcommand + "on a.firmnumber =B.brngroup WHERE " + lcFirmFilterNew + " ";
                        lcSqlcommand += " and B.denystatus!='Y'";
                        lcSqlcommand += " and a.securityCode=B.branchkey ";
                        lcSqlcommand = lcSqlcommand + tcMainstring + tcSubstring + lcSubbranchcode + lcFamilycode;
                        lcSqlcommand += ") A UNION ";
                        // The second half matches security codes to firmfamily subcodes for
                        // gcFirmnumber. Each half carries the full set of caller and hierarchy
                        // restrictions, and UNION merges the halves and drops duplicates.
                        lcSqlcommand += "select * from ( SELECT  DISTINCT A.FIRMNUMBER,A.USERID firstname,'-' lastname,'-' jobtitle, A.SECURITYCODE securitycode,A.FEE,A.SUBHOCODE,A.BRANCHCODE,A.verification,A.FIRM,";
                        lcSqlcommand += "A.STREET,A.STREET2,A.CITYZIP,A.TELEPHONE,FAX,FIRMCONTACT,A.SUBSMCODE,A.SUBDEALERCODE,A.INTRODUCER ";
                        lcSqlcommand += " from SECURITY A , firmfamily B ";
                        lcSqlcommand = lcSqlcommand + "WHERE A.FIrmnumber = " + loVelmera.gcFirmnumber + " ";
                        lcSqlcommand = lcSqlcommand + " and B.firmnumberbranch = " + loVelmera.gcFirmnumber + " ";
                        lcSqlcommand += " and a.securityCode=B.subcode ";
                        lcSqlcommand = lcSqlcommand + tcMainstring + tcSubstring + lcSubbranchcode + lcFamilycode;
                        lcSqlcommand += ") A";
                        break;

                    case 5018:
                    case 5020:
                    case 5022:
                        // These three selections read SMSECUR instead of SECURITY, matched to FIRM
                        // by firm name. Constants such as 0, '', ' ' and to_char(0) stand in for
                        // the columns SMSECUR does not provide, so the result has the same column
                        // names as the other cases.
                        lcSqlcommand = "select * from ( SELECT  0 firmnumber, '' userid, A.fname firstname,' ' lastname, A.jobtitle,A.jobcode securitycode,to_char(0) fee, '' subhocode,'' branchcode,'' verification,A.securfirm firm,";
                        lcSqlcommand += "A.securaddr street, '' street2, A.cityzip,A.securphon telephone,A.securfax fax,A.bossname firmcontact, '' subsmcode, '' subdealercode, 0 introducer FROM SMSECUR A,";
                        lcSqlcommand += " FIRM B WHERE B.Firm = A.Securfirm";
                        lcSqlcommand = lcSqlcommand + " and A.FIrmnumber = " + loVelmera.gcFirmnumber + " ";
                        lcSqlcommand = lcSqlcommand + tcMainstring + tcSubstring + lcSubbranchcode + lcFamilycode;
                        lcSqlcommand += ") A";

                        break;

                    case 38:
                    case 40:
                    case 42:
                        lcSqlcommand = "select * from ( SELECT  A.Firmnumber, A.Userid, A.Firstname, A.Lastname, A.Jobtitle, A.Securitycode,A.Fee,A.Subhocode,";
                        lcSqlcommand += "A.branchcode, A.verification,A.Firm,A.Street,A.Street2,A.Cityzip,A.Telephone,Fax,Firmcontact, A.Subsmcode, A.Subdealercode, A.Introducer ";
                        lcSqlcommand += " FROM SECURITY A , FIRM B WHERE B.Firm = A.Securfirm";

                        // The selection value sets an upper bound on Securitycode by string
                        // comparison: 38 caps it at 'ZZZZX', 42 at 'PROCESSORZ', and 40 adds no
                        // bound.
                        if (Math.Abs(tnAngleselection) == 38)
                        {
                            lcSqlcommand += " and A.Securitycode <= 'ZZZZX'";
                        }
                        else if (Math.Abs(tnAngleselection) == 42)
                        {
                            lcSqlcommand += " and A.Securitycode <= 'PROCESSORZ'";
                        }
                        // All three selections keep only FIRM rows with a null Branch whose
                        // denystatus is not 'Y', and then apply the firm restriction.
                        lcSqlcommand += " and B.Branch IS NULL and b.denystatus !='Y' ";
                        lcSqlcommand = lcSqlcommand + " AND " + lcFirmFilterNew + " ";
                        lcSqlcommand = lcSqlcommand + tcMainstring + tcSubstring + lcSubbranchcode + lcFamilycode;
                        lcSqlcommand += ") A";
                        break;

                    case 18:
                    case 20:
                    case 22:
                    case 28:
                        lcSqlcommand = "select * from ( SELECT  DISTINCT A.FIRMNUMBER,A.USERID firstname,'-' lastname,'-' jobtitle, A.SECURITYCODE securitycode,A.FEE,A.SUBHOCODE,A.BRANCHCODE,A.verification,A.FIRM,";
                        lcSqlcommand += "A.STREET,A.STREET2,A.CITYZIP,A.TELEPHONE,FAX,FIRMCONTACT,A.SUBSMCODE,A.SUBDEALERCODE,A.INTRODUCER ";
                        lcSqlcommand += " from SECURITY A Left Outer JOIN firmbranch B ";
                        lcSqlcommand = lcSqlcommand + "on a.firmnumber =B.brngroup WHERE " + lcFirmFilterNew + " ";

                        // The selection value chooses which firmbranch column must equal the
                        // security code: 18 uses branchkey, 22 uses subcode and 28 uses
                        // introducercode. Value 20 only excludes denied rows and adds no code
                        // match.
                        if (Math.Abs(tnAngleselection) == 18)
                        {
                            lcSqlcommand += " and B.denystatus!='Y'";
                            lcSqlcommand += " and a.securityCode=B.branchkey";
                        }
                        else if (Math.Abs(tnAngleselection) == 22)
                        {
                            lcSqlcommand += " and B.denystatus!='Y'";
                            lcSqlcommand += " and a.securityCode=B.subcode";
                        }
                        else if (Math.Abs(tnAngleselection) == 28)
                        {
                            lcSqlcommand += " and B.denystatus!='Y'";
                            lcSqlcommand += " and a.securityCode=B.introducercode";
                        }
                        else if (Math.Abs(tnAngleselection) == 20)
                        {
                            lcSqlcommand += " and B.denystatus!='Y'";
                        }
                        lcSqlcommand = lcSqlcommand + " " + tcMainstring + tcSubstring + lcSubbranchcode + lcFamilycode;
                        lcSqlcommand += ") A";

                        break;

                    case 19:
                    case 21:
                    case 23:
                        // Derived table B lists this firm's firmbranch branch keys followed by
                        // every firmfamily subCode, combined with UNION ALL. A key present in both
                        // lists joins twice, and the outer DISTINCT collapses the repeat.
                        lcSqlcommand = "select * from ( SELECT  DISTINCT A.FIRMNUMBER,A.USERID firstname,'-' lastname,'-' jobtitle, A.SECURITYCODE securitycode,A.FEE,A.SUBHOCODE,A.BRANCHCODE,A.verification,A.FIRM,";
                        lcSqlcommand += "A.STREET,A.STREET2,A.CITYZIP,A.TELEPHONE,FAX,FIRMCONTACT,A.SUBSMCODE,A.SUBDEALERCODE,A.INTRODUCER ";
                        lcSqlcommand += " FROM SECURITY A ,(";
                        lcSqlcommand += " select distinct branchkey key FROM firmbranch";
                        lcSqlcommand = lcSqlcommand + " Where brngroup =" + loVelmera.gcFirmnumber + " ";
                        lcSqlcommand += " Union all";
                        lcSqlcommand += " select distinct subCode key FROM firmfamily";
                        lcSqlcommand += ") B ";
                        lcSqlcommand += "WHERE A.SECURITYCODE=B.KEY ";
                        // Selection 19 also requires the code to appear in firmintroducer, and 23
                        // requires it in FIRMTEAMLEADER; 21 relies on the key match alone.
                        if (Math.Abs(tnAngleselection) == 19)
                        {
                            lcSqlcommand += " and A.SECURITYCODE in (select distinct introducercode FROM firmintroducer) ";
                        }
                        else if (Math.Abs(tnAngleselection) == 23)
                        {
                            lcSqlcommand += " and A.SECURITYCODE in (select distinct LEADERCODE FROM FIRMTEAMLEADER) ";
                        }
                        lcSqlcommand = lcSqlcommand + tcMainstring + tcSubstring + lcSubbranchcode + lcFamilycode;
                        lcSqlcommand += ") A";
                        break;
                    default:
                        break;
                }

                // The adapter is stored on loVelmera, so it outlives this call. The connection is
                // used as it is and is not closed on this successful path.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcommand, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(dt);
                // The row count is reported through gcErrormessage with the E_TOTSL prefix even on
                // success, for example "E_TOTSL 12" for twelve rows.
                loVelmera.gcErrormessage = "E_TOTSL " + dt.Rows.Count;
                return dt;
            }
            catch (Exception loErr)
            {
                int lnErrorlineno = 0;
                // Recovers the line number of the throwing frame. If the trace ends in digits, the
                // first ':line N' in it is parsed; that is the frame nearest the throw that has
                // line information. Otherwise lnErrorlineno stays 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(loErr.StackTrace, "\\d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loErr.StackTrace, "\\d+$").Index > 0)
                    {
                        int.TryParse(Regex.Match(loErr.StackTrace, @":line (\d+)").Groups[1].Value, out lnErrorlineno);
                    }
                }
                // The method name is taken from reflection at run time, so the message stays
                // correct if the method is renamed.
                loVelmera.gcErrormessage = "E_CATCHMESSAGE:" + loErr.Message + Environment.NewLine + " INSIDE METHOD: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " ON LINENO: " + lnErrorlineno + "";
                // Because the connection is closed here, a caller must reopen gcConn before
                // reusing it after a failure.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                { loVelmera.gcConn.Close(); }

                // The log entry includes the user id joined to the login IP address, and the SQL
                // text built so far, which is empty if the failure came before the switch.
                loVelmera.WriteToErrorLog("CLS_GLOBALDETAILS  " + System.Reflection.MethodBase.GetCurrentMethod().Name, loErr.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlcommand);

                return null;
            }
        }


        #endregion
    }
}
