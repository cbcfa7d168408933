/*
 * Builds an Oracle SELECT that lists client records (names, id number, case name, birthday, firm
 * number) and fills a DataTable with the result. getClientlisttable first checks that the shared
 * connection on loVelmera is open and that the process is not 32-bit on a 64-bit OS. It then
 * derives two filter fragments from the session: lcTemp restricts by branch or sub-branch, and
 * lcTemp2 by the first set family, dealer, team leader or introducer flag. The absolute selector
 * value picks one of several base queries, and caller fragments, these filters and an ORDER BY are
 * appended to it. loVelmera is shared state throughout: it supplies connection, firm, user and
 * branch data, receives the adapter and a status or error message, and has its connection closed
 * on failure. SqlText escapes each session value placed inside a quoted literal.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
namespace financialstatement
{
    public partial class financestmt
    {


        /// <summary>
        /// Returns the matching rows, or null when the connection is not open, the process is
        /// 32-bit on a 64-bit OS, or any step throws; in every null case gcErrormessage says why.
        /// tcMainstring and tcSubstring are pasted into the SQL as raw text after the fixed WHERE
        /// terms, so each must be empty or begin with a connector such as " and ". tcOrdercriteria
        /// picks the sort: "fullname", "birthday", or anything else for id number then newest
        /// enrolment date.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias,
            string tcOrdercriteria, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera)
        {
            // lcSQL is declared before the try so the catch can pass the statement built so far to
            // the error log.
            string lcSQL = string.Empty;
            DataTable dsRtn = default(DataTable);
            string lcTemp;
            string lcTemp2;
            int lnI;
            string lcubconditions;
            // Holds the line number taken from the stack trace in the catch; it stays 0 when none
            // is found.
            int lnError = 0;

            try
            {
                // The method never opens the shared connection itself, so the caller must open it
                // before calling.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "No database connection";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused and the shared connection is closed
                // as well, so later calls report "No database connection" until the caller reopens
                // it.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Svr is 32 Bit";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }


                // The result table is created only after both checks pass. lcTemp and lcTemp2
                // start empty so that any path which skips the filters adds nothing to the query.
                dsRtn = new DataTable();
                lcTemp = "";
                lcTemp2 = "";
                lnI = 0;

                //for firm hierarchy like for admin login
                lcTemp = "";
                // Branch restrictions apply only when the session's branch id starts with "Z" and
                // is not "ZZZZ"; any other branch id leaves lcTemp and lcTemp2 empty. An empty
                // gcBranchid makes Substring throw, which lands in the catch and returns null.
                if (loVelmera.gcBranchid.Substring(0, 1) == "Z")
                {
                    if (loVelmera.gcBranchid != "ZZZZ")
                    {
                        // gnSubho == 1 restricts to the sub-branch list in gaSubbranchho; any
                        // other value restricts to the single gcBranchcode.
                        if (loVelmera.gnSubho == 1)
                        {
                            lnI = 0;
                            // Lists of up to 75 entries, or any list under individual login,
                            // become an inline OR group. Longer lists are matched instead through
                            // a subquery on frsentities for this firm and user.
                            if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
                            {
                                lcTemp = " AND ( ";
                                lnI = 0;

                                for (lnI = 0;
                                    lnI <= loVelmera.gaSubbranchho.Length - 1;
                                    lnI++)
                                {
                                    // Selectors 18, 88 and 118 (sign ignored) match on
                                    // ldb.firmnumber; all other selectors match on ldb.ZZLIFENBR.
                                    switch (Math.Abs(tnAngleselection))
                                    {
                                        case 18:
                                        case 88:
                                        case 118:
                                            lcTemp = lcTemp + Constants.vbCrLf + "ldb.firmnumber='" +
                                                     SqlText(loVelmera.gaSubbranchho[lnI]) + "'";
                                            break;
                                        default:
                                            lcTemp = lcTemp + Constants.vbCrLf + "ldb.ZZLIFENBR='" +
                                                     SqlText(loVelmera.gaSubbranchho[lnI]) + "'";
                                            break;
                                    }
                                    // The list is read up to its first blank entry: a blank next
                                    // entry closes the group and stops the loop. With
                                    // {"A1","B2",""} the result is "ldb.ZZLIFENBR='A1' or
                                    // ldb.ZZLIFENBR='B2')". The entry at index 0 is used even if
                                    // it is blank, because only the following entry is checked.
                                    if (lnI + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                            lcTemp += " or ";
                                        else
                                        {
                                            lcTemp += ")";
                                            break;
                                        }
                                    }
                                } // for loops
                                // An empty array gives " AND ( 1=0)", which matches no rows. A
                                // list that ran to its end without a blank has no closing
                                // parenthesis yet, so one is added here.
                                if (loVelmera.gaSubbranchho.Length == 0) lcTemp += "1=0)";
                                else if (!lcTemp.EndsWith(")")) lcTemp += ")";
                            }

                            else
                            {
                                // Uses the same column choice by selector as the loop above, but
                                // the allowed values come from frsentities rows with menusource
                                // 'AD' for the session's firm and user.
                                switch (Math.Abs(tnAngleselection))
                                {
                                    case 18:
                                    case 88:
                                    case 118:

                                        lcTemp = " and ldb.firmnumber in (";
                                        lcTemp = lcTemp + " (SELECT fs.entityno FROM frsentities fs WHERE fs.menusource = 'AD' AND fs.firmnumber = '" + SqlText(loVelmera.gcFirmnumber) + "' AND fs.userid = '" + SqlText(loVelmera.gcUserid) + "'";
                                        lcTemp = lcTemp + ")) ";

                                        break;

                                    default:

                                        lcTemp = " and ldb.ZZLIFENBR in (";
                                        lcTemp = lcTemp + " (SELECT fs.entityno FROM frsentities fs WHERE fs.menusource = 'AD' AND fs.firmnumber = '" + SqlText(loVelmera.gcFirmnumber) + "' AND fs.userid = '" + SqlText(loVelmera.gcUserid) + "'";
                                        lcTemp = lcTemp + ")) ";

                                        break;

                                }

                            }




                            // lcTemp2 is built only when at least one of these session filter
                            // flags is 1. It is ANDed after lcTemp in the query.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                lnI = 0;
                                lcTemp2 += " AND ( ";

                                // For each code, the first set flag in this chain picks the
                                // column, in the order family, sub-family, dealer, current dealer,
                                // cross dealer, team leader, introducer. When only
                                // gnRelationshipfilter is set, the final branch matches on
                                // introducercode.
                                for (lnI = 0;
                                    lnI <= loVelmera.gaSubbranchcode.Length - 1;
                                    lnI++)
                                {
                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + Constants.vbCrLf + "ldb.familycode='" +
                                                  SqlText(loVelmera.gaSubbranchcode[lnI]) + "'";
                                    }

                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + Constants.vbCrLf + "ldb.branchcode='" +
                                                  SqlText(loVelmera.gaSubbranchcode[lnI]) + "'";
                                    }

                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + Constants.vbCrLf + "ldb.dlracode='" +
                                                  SqlText(loVelmera.gaSubbranchcode[lnI]) + "'";
                                    }

                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + Constants.vbCrLf + "ldb.currdlracode='" +
                                                  SqlText(loVelmera.gaSubbranchcode[lnI]) + "'";
                                    }

                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // Each code here adds two ANDed equalities, dlracode and
                                        // branchcode, both compared with the same code. AND binds
                                        // tighter than OR in SQL, so each pair stays a single
                                        // alternative inside the group.
                                        lcTemp2 = lcTemp2 + Constants.vbCrLf + "ldb.dlracode='" +
                                                  SqlText(loVelmera.gaSubbranchcode[lnI]) + "'" + Constants.vbCrLf +
                                                  "and ldb.branchcode='" + SqlText(loVelmera.gaSubbranchcode[lnI]) + "'";
                                    }

                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + Constants.vbCrLf + "ldb.teamleadercode='" +
                                                  SqlText(loVelmera.gaSubbranchcode[lnI]) + "'";
                                    }

                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {
                                        lcTemp2 = lcTemp2 + Constants.vbCrLf + "ldb.introducercode='" +
                                                  SqlText(loVelmera.gaSubbranchcode[lnI]) + "'";
                                    }

                                    else
                                    {
                                        lcTemp2 = lcTemp2 + Constants.vbCrLf + "ldb.introducercode='" +
                                                  SqlText(loVelmera.gaSubbranchcode[lnI]) + "'";
                                    }


                                    // Follows the same stopping rule as the sub-branch loop: a
                                    // blank next code closes the group and ends the loop,
                                    // otherwise " or " joins the next code.
                                    if (lnI + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                    {
                                        if (loVelmera.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcTemp2 += " or ";
                                        }
                                        else
                                        {
                                            lcTemp2 += ")";
                                            break;
                                        }
                                    }
                                }
                                // An empty code array yields " AND ( 1=0)", so no rows match;
                                // otherwise a missing closing parenthesis is added.
                                if (loVelmera.gaSubbranchcode.Length == 0) lcTemp2 += "1=0)";
                                else if (!lcTemp2.EndsWith(")")) lcTemp2 += ")";
                            }
                        }

                        else
                        {
                            // In the single-branch case lcTemp is still empty. For selectors 18,
                            // 88 and 118 it becomes "and ldb.firmnumber='<branch code>'"; for the
                            // others it becomes a parenthesised ZZLIFENBR test.
                            switch (Math.Abs(tnAngleselection))
                            {
                                case 18:
                                case 88:
                                case 118:
                                    lcTemp = lcTemp + Constants.vbCrLf + "and ldb.firmnumber='" + SqlText(loVelmera.gcBranchcode) +
                                             "'";
                                    break;
                                default:
                                    lcTemp = " and (ldb.ZZLIFENBR='" + SqlText(loVelmera.gcBranchcode) + "') ";
                                    break;
                            }
                        }
                    }
                }

                // The main switch uses the absolute selector, so a negative value picks the same
                // base query. A value with no case leaves lcSQL empty when it reaches the adapter.
                switch (Math.Abs(tnAngleselection))
                {
                    case 18:
                    case 88:

                        // In this query fullname also carries the case name: first name "Ann",
                        // middle initial "B" and case name "C1" give "Ann B ( C1)". Columns use
                        // Oracle syntax (|| concatenation, to_char).
                        lcSQL = "Select ";
                        lcSQL = lcSQL + Constants.vbCrLf + "Trim(ldb.lastname) as lastname, ";
                        lcSQL += Constants.vbCrLf + "Trim(ldb.firstname)||' '||ldb.middleinit||' ( '||ldb.casename||')' as fullname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.casename, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.idnbr, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.firstname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.middleinit, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "to_char(ldb.birthday,'YYYY-MM-DD') as birthday, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.firmnumber ";
                        lcSQL = lcSQL + Constants.vbCrLf + "from lifedata ldb ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join ldapplicationdata LDAD on ldb.clientnbr=LDAD.clientnbr ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join ldapp lda on lda.key=LDAD.keyf ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join applocsoc al on (al.entityno=ldb.branchnbr and al.firmnumber='" + SqlText(loVelmera.gcFirmnumber) + "'";
                        lcSQL = lcSQL + ") ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join WORK workcom on (workcom.clientnbr=lda.clientnbr and workcom.firmnumber=lda.firmnumber and workcom.spanrecord=lda.polnbr) ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join SYREFCODEDATA s on (s.code=workcom.activity) ";
                        // With security on, the inner join keeps only clients whose ZZLIFENBR is
                        // listed in frsentities for this firm and user.
                        if (loVelmera.glEnablesecurity)
                        {
                            lcSQL = lcSQL + Constants.vbCrLf + "inner join frsentities fs on (fs.entityno=ldb.ZZLIFENBR and fs.menusource = 'AD' ";
                            lcSQL = lcSQL + Constants.vbCrLf + "and fs.firmnumber = '" + SqlText(loVelmera.gcFirmnumber) + "'";
                            lcSQL = lcSQL + Constants.vbCrLf + "and fs.userid = '" + SqlText(loVelmera.gcUserid) + "'";
                            lcSQL = lcSQL + ") ";
                        }
                        // Filtering on lda.firmnumber in WHERE drops clients with no joined ldapp
                        // row, even though the joins are left outer joins.
                        lcSQL = lcSQL + Constants.vbCrLf + "Where lda.firmnumber = '" + SqlText(loVelmera.gcFirmnumber) + "'";
                        // This compares the raw selector, so -88 gets the case-88 query without
                        // these two exclusions.
                        if (tnAngleselection == 88)
                            lcSQL = lcSQL + Constants.vbCrLf + " and ldb.ZZLIFENBR!=ldb.casename " +
                                    Constants.vbCrLf + " and ldb.ZZLIFENBR!='999999' ";

                        // Caller fragments come first, then the branch filter lcTemp and the code
                        // filter lcTemp2; each piece supplies its own leading AND.
                        lcSQL = lcSQL + tcMainstring + tcSubstring + lcTemp + lcTemp2;
                        lcSQL = lcSQL + Constants.vbCrLf;

                        // "fullname" and "birthday" refer to the select aliases. Birthday text is
                        // YYYY-MM-DD, so text order matches date order.
                        if (tcOrdercriteria == "fullname")
                        {
                            lcSQL = lcSQL + Constants.vbCrLf +
                                    "order by fullname ";
                        }
                        else if (tcOrdercriteria == "birthday")
                        {
                            lcSQL = lcSQL + "order by birthday ";
                        }
                        else
                        {
                            lcSQL = lcSQL + Constants.vbCrLf +
                                    "order by ldb.idnbr,lda.enrolmentdate desc ";
                        }
                        break;

                    // Selector 33 keeps only applications with status '1' or '14' and appends just
                    // tcMainstring; tcSubstring, lcTemp and lcTemp2 are not added.
                    case 33:

                        lcSQL = "select ";
                        lcSQL = lcSQL + Constants.vbCrLf + "Trim(ldb.lastname) as lastname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "Trim(ldb.firstname)||' '||ldb.middleinit as fullname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.casename, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.idnbr, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.firstname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.middleinit, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "to_char(ldb.birthday,'YYYY-MM-DD') as birthday, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.firmnumber ";
                        lcSQL = lcSQL + Constants.vbCrLf + "from lifedata ldb ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join ldapplicationdata LDAD on ldb.clientnbr=LDAD.clientnbr ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join ldapp lda on lda.key=LDAD.keyf ";
                        lcSQL = lcSQL + Constants.vbCrLf + "where lda.firmnumber='" + SqlText(loVelmera.gcFirmnumber) + "' ";
                        lcSQL = lcSQL + Constants.vbCrLf + "and lda.status in ('1','14') ";
                        lcSQL = lcSQL + Constants.vbCrLf + "and lda.smoexporttype not in ('OLD') ";
                        lcSQL = lcSQL + Constants.vbCrLf + "and ldb.firmnumber='" + SqlText(loVelmera.gcFirmnumber) + "' " + tcMainstring;
                        lcSQL = lcSQL + Constants.vbCrLf;

                        if (tcOrdercriteria == "fullname")
                        {
                            lcSQL = lcSQL + Constants.vbCrLf +
                                    "order by fullname ";
                        }
                        else if (tcOrdercriteria == "birthday")
                        {
                            lcSQL = lcSQL + "order by birthday ";
                        }
                        else
                        {
                            lcSQL = lcSQL + Constants.vbCrLf +
                                    "order by ldb.idnbr,lda.enrolmentdate desc ";
                        }
                        break;

                    // Selector 50 appends tcMainstring and both branch filters but not
                    // tcSubstring. lcubconditions compares the raw selector, so -50 gets no extra
                    // conditions, while 50 adds the ZZLIFENBR, non-null dlracode and casename
                    // tests.
                    case 50:
                        // customer without life
                        lcubconditions = tnAngleselection == 50
                            ? " and (ldb.ZZLIFENBR='999999' AND ldb.dlracode is not null) AND ldb.casename != '000000'"
                            : "";

                        lcSQL = "select ";
                        lcSQL = lcSQL + Constants.vbCrLf + "Trim(ldb.lastname) as lastname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "Trim(ldb.firstname)||' '||ldb.middleinit as fullname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.casename, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.idnbr, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.firstname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.middleinit, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "to_char(ldb.birthday,'YYYY-MM-DD') as birthday, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.firmnumber ";
                        lcSQL = lcSQL + Constants.vbCrLf + "from lifedata ldb ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join ldapplicationdata LDAD on ldb.clientnbr=LDAD.clientnbr ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join ldapp lda on lda.key=LDAD.keyf ";
                        lcSQL = lcSQL + Constants.vbCrLf + "Where lda.firmnumber = '" + SqlText(loVelmera.gcFirmnumber) + "'";
                        lcSQL = lcSQL + Constants.vbCrLf + "and lda.smoexporttype not in ('OLD') ";
                        lcSQL = lcSQL + Constants.vbCrLf;
                        lcSQL = lcSQL + lcubconditions + tcMainstring + lcTemp + lcTemp2;
                        lcSQL = lcSQL + Constants.vbCrLf;

                        if (tcOrdercriteria == "fullname")
                        {
                            lcSQL = lcSQL + Constants.vbCrLf +
                                    "order by fullname ";
                        }
                        else if (tcOrdercriteria == "birthday")
                        {
                            lcSQL = lcSQL + "order by birthday ";
                        }
                        else
                        {
                            lcSQL = lcSQL + Constants.vbCrLf +
                                    "order by ldb.idnbr,lda.enrolmentdate desc ";
                        }
                        break;

                    // Selectors 118 and 188 also join workclass, WORK and reference codes labelled
                    // 'WORK.WORKACT', and append tcMainstring, tcSubstring and both branch
                    // filters.
                    case 118:
                    case 188:
                        lcSQL = "Select ";
                        lcSQL = lcSQL + Constants.vbCrLf + "Trim(ldb.lastname) as lastname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "Trim(ldb.firstname)||' '||ldb.middleinit as fullname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.casename, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.idnbr, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.firstname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.middleinit, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "to_char(ldb.birthday,'YYYY-MM-DD') as birthday, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.firmnumber ";
                        lcSQL = lcSQL + Constants.vbCrLf + "from lifedata ldb ";

                        lcSQL = lcSQL + Constants.vbCrLf + "LEFT OUTER JOIN ldapplicationdata LDAD ON ldb.clientnbr = LDAD.clientnbr ";
                        lcSQL = lcSQL + Constants.vbCrLf + "LEFT OUTER JOIN ldapp lda ON LDAD.Keyf = lda.KEY ";
                        // This term is added to the ON clause of the ldapp join, so it limits
                        // which application rows join rather than standing as a separate WHERE
                        // term. Only the raw value 118 adds it.
                        if (tnAngleselection == 118) lcSQL = lcSQL + Constants.vbCrLf + " and lda.timetype='TIM01' ";

                        lcSQL = lcSQL + Constants.vbCrLf + "LEFT OUTER JOIN workclass LWC ON ldb.CLIENTNBR = LWC.WRKCLIENTNBR ";
                        lcSQL = lcSQL + Constants.vbCrLf + "LEFT OUTER JOIN WORK lw ON lwc.Keyf = lw.KEY ";
                        lcSQL = lcSQL + Constants.vbCrLf + "LEFT OUTER JOIN SYREFCODEDATA S ON lw.ACTIVITY = S.CODE AND S.LABELID = 'WORK.WORKACT' ";


                        lcSQL = lcSQL + Constants.vbCrLf + "Where lda.firmnumber = '" + SqlText(loVelmera.gcFirmnumber) + "' ";
                        // Each of the three OR alternatives requires lw.creationdate at or after
                        // midnight at the start of the previous day, so only clients with work
                        // rows created since then pass. Clients with no joined work row drop out
                        // as well.
                        lcSQL = lcSQL + Constants.vbCrLf +
                                " and ((lw.creationdate >= trunc(sysdate-1) and lw.creationtime >= to_char(add_months(sysdate-1,-1),'hh24miss')) or (lw.creationdate >= trunc(sysdate-1) and lw.creationtime <= to_char(add_months(sysdate-1,-1),'hh24miss')) or (lw.creationdate >= trunc(sysdate-1) and lw.creationdate <= trunc(sysdate)))";
                        // lda.agentnbr is compared with the session's firm number, in addition to
                        // lda.firmnumber above.
                        lcSQL = lcSQL + Constants.vbCrLf + "AND lda.agentnbr = '" + SqlText(loVelmera.gcFirmnumber) + "' ";
                        lcSQL = lcSQL + Constants.vbCrLf + "and (ldb.clientcode is not null or lda.status is not null) ";
                        lcSQL = lcSQL + Constants.vbCrLf + "and lda.smoexporttype <> 'OLD' ";
                        lcSQL = lcSQL + Constants.vbCrLf + "And upper(trim(S.fielddesc)) <> 'RETRENCHMENT' ";
                        // An application qualifies through any one of these four status patterns;
                        // all the values are compared as fixed strings.
                        lcSQL = lcSQL + Constants.vbCrLf + "And ( (lda.STATUS = '14' AND lda.AGEN_CODE = 'Reinstatement REQ') OR (lda.ASSURING_CLIENTNBR <> '0' And lda.Status <> '9') OR (lda.ASSURING_CLIENTNBR <> '0' And lda.Status = '9' And lda.AGEN_CODE = 'MTC-POLICY LAPSE') OR (lda.STATUS <> '9' and lda.STATUS <> '20' and lda.PROPOSALNBR <> ' ') ) ";
                        lcSQL = lcSQL + Constants.vbCrLf + "And (lda.IMPORT_SCREEN NOT LIKE 'FINE ONLINE%' OR (lda.IMPORT_SCREEN LIKE 'FINE ONLINE%' AND lda.status = '14')) ";

                        // As with 88, only the raw value 188 adds these exclusions.
                        if (tnAngleselection == 188)
                            lcSQL = lcSQL + Constants.vbCrLf + " and ldb.ZZLIFENBR!=ldb.casename " +
                                    Constants.vbCrLf + " and ldb.ZZLIFENBR!='999999' ";

                        lcSQL = lcSQL + tcMainstring + tcSubstring + lcTemp + lcTemp2;
                        lcSQL = lcSQL + Constants.vbCrLf;

                        if (tcOrdercriteria == "fullname")
                        {
                            lcSQL = lcSQL + Constants.vbCrLf +
                                    "order by fullname ";
                        }
                        else if (tcOrdercriteria == "birthday")
                        {
                            lcSQL = lcSQL + "order by birthday ";
                        }
                        else
                        {
                            lcSQL = lcSQL + Constants.vbCrLf +
                                    "order by ldb.idnbr,lda.enrolmentdate desc ";
                        }



                        break;

                    // Selector 86 joins work rows and their comments. It keeps applications that
                    // commenced, or work that ended, between 13 and 1 months before now, and
                    // status must be one of four listed codes.
                    case 86:
                        lcSQL = "select ";
                        lcSQL = lcSQL + Constants.vbCrLf + "Trim(ldb.lastname) as lastname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "Trim(ldb.firstname)||' '||ldb.middleinit as fullname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.casename, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.idnbr, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.firstname, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.middleinit, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "to_char(ldb.birthday,'YYYY-MM-DD') as birthday, ";
                        lcSQL = lcSQL + Constants.vbCrLf + "ldb.firmnumber ";
                        lcSQL = lcSQL + Constants.vbCrLf + "from lifedata ldb ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join ldapplicationdata LDAD on ldb.clientnbr=LDAD.clientnbr ";
                        lcSQL = lcSQL + Constants.vbCrLf + "left outer join ldapp lda on lda.key=LDAD.keyf ";
                        lcSQL = lcSQL + Constants.vbCrLf +
                                "left outer join WORK workcom on(workcom.clientnbr=lda.clientnbr and workcom.firmnumber=lda.firmnumber and workcom.spanrecord=lda.polnbr) ";
                        lcSQL = lcSQL + Constants.vbCrLf +
                                "left outer join WORKComments Workc on(Workc.firmnumber=workcom.firmnumber and Workc.key=Workcom.key) ";
                        lcSQL = lcSQL + Constants.vbCrLf + "where lda.firmnumber='" + SqlText(loVelmera.gcFirmnumber) + "' ";
                        lcSQL = lcSQL + Constants.vbCrLf +
                                " and (lda.commencement_date Between add_months(sysdate,-13) and add_months(sysdate,-1) OR workcom.enddate between add_months(sysdate,-13) and add_months(sysdate,-1)) ";
                        lcSQL = lcSQL + Constants.vbCrLf + "and lda.status in ('4','9','14','32') ";
                        lcSQL = lcSQL + Constants.vbCrLf + "and lda.smoexporttype not in ('OLD') ";
                        // Here the branch filter lcTemp comes before tcMainstring, and tcSubstring
                        // is not used.
                        lcSQL = lcSQL + Constants.vbCrLf + lcTemp + tcMainstring + lcTemp2;
                        lcSQL = lcSQL + Constants.vbCrLf;
                        if (tcOrdercriteria == "fullname")
                        {
                            lcSQL = lcSQL + Constants.vbCrLf +
                                    "order by fullname ";
                        }
                        else if (tcOrdercriteria == "birthday")
                        {
                            lcSQL = lcSQL + "order by birthday ";
                        }
                        else
                        {
                            lcSQL = lcSQL + Constants.vbCrLf +
                                    "order by ldb.idnbr,lda.enrolmentdate desc ";
                        }

                        break;
                }

                // The adapter is stored on loVelmera, replacing any earlier one, and fills dsRtn
                // over the shared connection, which stays open on success.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSQL, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(dsRtn);
                // On success gcErrormessage carries the row count, for example "Client Records
                // Retrieved : 12", so callers read status and errors from the same field.
                loVelmera.gcErrormessage = "Client Records Retrieved : " + dsRtn.Rows.Count.ToString();

                return dsRtn;
            }
            catch (Exception ex)
            {
                lnError = 0;

                if (Regex.IsMatch(ex.StackTrace, ":line (\\d+)") == true)
                {
                    if (Regex.Match(ex.StackTrace, ":line (\\d+)").Index > 0)
                        lnError = Convert.ToInt32(Regex.Match(ex.StackTrace, ":line (\\d+)").Groups[1].Value);
                }

                // The message names this method and the line number found, or 0 when there was
                // none.
                loVelmera.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "StackTrace: " +
                                            System.Reflection.MethodBase.GetCurrentMethod().Name + " line: " + lnError;

                // Any error closes the shared connection, so the caller must reopen it before the
                // next query.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The log entry gets the stack trace, the message, the firm, the user id joined
                // with the login IP address, and the SQL built so far, which is partial or empty
                // if the error came before the query was finished.
                loVelmera.WriteToErrorLog("financialstatement " + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage,
                    loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSQL);

                return null;

            }

        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: O'Neil
        /// becomes O''Neil. A null stays null, and C# string concatenation then turns it into an
        /// empty literal ''.
        /// </summary>
        private static string SqlText(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

    }
}
