/*
 * Builds one Oracle SELECT for a list screen, runs it on the shared connection held by the Velmera
 * argument, and returns the rows as a DataTable. The absolute value of tnAngleselection picks one
 * of the query shapes in the switch, and the caller's tcMainstring and tcSubstring fragments are
 * pasted into it unchanged. For a branch login whose id starts with "Y", an extra " and ..."
 * filter built from the branch or sub-branch lists is appended to keep rows to that branch.
 * Results and failures are reported through shared state: gcErrormessage is always written,
 * moDataadapter is replaced on success, and the connection is closed on failure or a 32-bit
 * process. The caller should read gcErrormessage whenever null comes back.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Oracle.ManagedDataAccess.Client;

namespace AldeRia
{ 
    public partial class branomex
    {
        /// <summary>
        /// Returns the filled table, or null when the connection isn't open, when a 32-bit process
        /// runs on a 64-bit OS, or when anything throws. Only tnAngleselection, tcMainstring,
        /// tcSubstring and the Velmera state shape the query. The connection must already be open,
        /// because this method never opens it. A negative tnAngleselection selects the same query
        /// as its positive value, since every test uses Math.Abs.
        /// </summary>
        public DataTable getAccountlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, Velmera.branomex Velmera)
        {
            // Stays empty until the adapter fills it. Only the success path returns it, so callers
            // get either a filled table or null, never a half-filled one.
            DataTable tldatatable = new DataTable();
            // Declared outside the try so the catch block can pass the text built so far to the
            // error log.
            string lcSql = string.Empty;

            try
            {
                // The cast assumes gcConn holds an OracleConnection. Any other type throws
                // InvalidCastException, which the catch turns into an error message and a null
                // result.
                if (((Oracle.ManagedDataAccess.Client.OracleConnection)Velmera.gcConn).State != System.Data.ConnectionState.Open)
                {

                    // Returns without touching the connection, so a caller that sees this message
                    // must reconnect before calling again.
                    Velmera.gcErrormessage = "Invalid database connection.";
                    return (null);
                }
                // Stops early when the OS is 64-bit but this process runs 32-bit. A 32-bit process
                // on a 32-bit OS passes this check.
                if (System.Environment.Is64BitOperatingSystem == true && System.Environment.Is64BitProcess == false)
                {
                    // Unlike the invalid-connection exit above, this exit also closes the
                    // connection, so the next call fails the open-state check until the caller
                    // reconnects.
                    Velmera.gcErrormessage = "Please use x64 version of SYDALIA.";
                    if (((Oracle.ManagedDataAccess.Client.OracleConnection)Velmera.gcConn).State == System.Data.ConnectionState.Open)
                    {
                        ((Oracle.ManagedDataAccess.Client.OracleConnection)Velmera.gcConn).Close();
                    }

                    return (null);
                }

                // Holds the branch restriction. It stays empty for non-branch logins and for
                // "Y0000", so those users see every branch. When filled it always starts with "
                // and ", so it can be added after an existing condition.
                string lcSubstring = "";

                // The branch filter applies only when gcBranchid starts with "Y". An empty
                // gcBranchid makes Substring throw, and that ends in the catch block.
                if (Velmera.gcBranchid.Substring(0, 1) == "Y")
                {
                    // "Y0000" is the one "Y" id treated as unrestricted. Every other "Y" id gets a
                    // filter.
                    if (Velmera.gcBranchid != "Y0000")
                    {
                        // When gnSubho is 1, the filter is an OR list over the gaSubbranchho
                        // entries. Otherwise it is a single equality on gcBranchcode.
                        if (Velmera.gnSubho == 1)
                         {
                            // An empty gaSubbranchho yields " and ((1=0))", which matches no rows,
                            // so a sub-branch login with no sub-branches sees nothing. The loop
                            // below then runs zero times.
                            lcSubstring = Velmera.gaSubbranchho.Length > 0 ? " and ((" : " and ((1=0))";

                           // Example for tnAngleselection 1 with entries "A" and "B". The text
                           // grows from " and ((" to " and ((pcBranchId='A') or (" and ends as "
                           // and ((pcBranchId='A') or (pcBranchId='B'))".
                           for (int currbranch = 0; currbranch <= Velmera.gaSubbranchho.Length - 1; currbranch++)
                           {
                                // The column the filter tests depends on the query. Selections 1,
                                // 3 and 27 test pcBranchId; 5, 6, 7, 47 and 17 test cGroupId; all
                                // others test cAgentId. The same three-way choice is repeated in
                                // the client loop and in the single-branch branch below.
                                if (Math.Abs(tnAngleselection) == 1 || Math.Abs(tnAngleselection) == 3 || Math.Abs(tnAngleselection) == 27)
                                {
                                    lcSubstring = lcSubstring + "pcBranchId='" + Velmera.gaSubbranchho[currbranch] + "'";
                                }
                                else if (Math.Abs(tnAngleselection) == 5 || Math.Abs(tnAngleselection) == 6 || Math.Abs(tnAngleselection) == 7 || Math.Abs(tnAngleselection) == 47 || Math.Abs(tnAngleselection) == 17)
                                {
                                    lcSubstring = lcSubstring + "cGroupId='" + Velmera.gaSubbranchho[currbranch] + "'";
                                }
                                else
                                {
                                    lcSubstring = lcSubstring + "cAgentId='" + Velmera.gaSubbranchho[currbranch] + "'";
                                }
                                // Looks ahead one entry to decide whether to open another OR term
                                // or close the parentheses.
                                if (currbranch + 1 <= Velmera.gaSubbranchho.Length - 1)
                                {
                                    // A blank entry after the current one ends the list. With
                                    // {"A", " ", "C"}, the filter closes as " and
                                    // ((cAgentId='A'))" and "C" is never read, so entries after
                                    // the first blank are ignored.
                                    if (Velmera.gaSubbranchho[currbranch + 1].Trim() != string.Empty)
                                    {
                                        lcSubstring = lcSubstring + ") or (";
                                    }
                                    else
                                    {
                                        // Closes both parentheses opened by " and ((" before
                                        // breaking, so the fragment stays balanced.
                                        lcSubstring += "))";
                                        break;
                                    }
                                }
                                else
                                {
                                    // Last entry of the array, so the two opening parentheses are
                                    // closed here.
                                    lcSubstring += "))";
                                }
                            }

                            // When gnClientfilter is 1, a second AND group built from
                            // gaSubbranchclient is added. A row must then match both lists.
                            if (Velmera.gnClientfilter == 1)
                            {
                                // Opens the client group. Unlike the first list, there is no
                                // special text for an empty gaSubbranchclient.
                                lcSubstring += " and ((";

                                // Follows the same OR-building and blank-entry stopping rules as
                                // the gaSubbranchho loop, using the same column choice per
                                // selection.
                                for (int currbranch = 0; currbranch <= Velmera.gaSubbranchclient.Length - 1; currbranch++)
                                {
                                    if (Math.Abs(tnAngleselection) == 1 || Math.Abs(tnAngleselection) == 3 || Math.Abs(tnAngleselection) == 27)
                                    {
                                        lcSubstring = lcSubstring + "pcBranchId='" + Velmera.gaSubbranchclient[currbranch] + "'";
                                    }
                                    else if (Math.Abs(tnAngleselection) == 5 || Math.Abs(tnAngleselection) == 6 || Math.Abs(tnAngleselection) == 7 || Math.Abs(tnAngleselection) == 47 || Math.Abs(tnAngleselection) == 17)
                                    {
                                        lcSubstring = lcSubstring + "cGroupId='" + Velmera.gaSubbranchclient[currbranch] + "'";
                                    }
                                    else
                                    {
                                        lcSubstring = lcSubstring + "cAgentId='" + Velmera.gaSubbranchclient[currbranch] + "'";
                                    }

                                    if (currbranch + 1 <= Velmera.gaSubbranchclient.Length - 1)
                                    {
                                        // A blank next entry closes the group and stops, as in the
                                        // first loop.
                                        if (Velmera.gaSubbranchclient[currbranch + 1].Trim() != string.Empty)
                                        {
                                            lcSubstring += ") or (";
                                        }
                                        else
                                        {
                                            lcSubstring += "))";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcSubstring += "))";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The single-branch case compares the chosen column with gcBranchcode,
                            // not gcBranchid. For selection 5 it yields " and cGroupId= 'X'" when
                            // gcBranchcode is "X".
                            if (Math.Abs(tnAngleselection) == 1 || Math.Abs(tnAngleselection) == 3 || Math.Abs(tnAngleselection) == 27)
                            {
                                lcSubstring = " and pcBranchId='" + Velmera.gcBranchcode + "'";
                            }
                            else if (Math.Abs(tnAngleselection) == 5 || Math.Abs(tnAngleselection) == 6 || Math.Abs(tnAngleselection) == 7 || Math.Abs(tnAngleselection) == 47 || Math.Abs(tnAngleselection) == 17)
                            {
                                lcSubstring = " and cGroupId= '" + Velmera.gcBranchcode + "'";
                            }
                            else
                            {
                                lcSubstring = " and cAgentId='" + Velmera.gcBranchcode + "'";
                            }
                        }
                    }
                }
                // Any value not listed, such as 0 or 60, matches no case. lcSql then stays empty
                // and that empty text goes to the adapter. The cases differ in how the tail is
                // glued. Some start with "where unitno=...", so tcMainstring must begin with "
                // and". Some write a bare "where ", so tcMainstring must start with a condition.
                // Some write no WHERE at all, so the caller's fragment must bring its own.
                switch (Math.Abs(tnAngleselection))
                {
                    case 1:
                        // Card list from vartable with a left join to the firm's "-lvardar" table
                        // on "NUMBER". The join keeps cards that have no matching row there; their
                        // dataid is null.
                        lcSql = lcSql + "select clientid,cardno,cardname,gender,statusdesc,";
                        // Turns the invalid flag into a label: 'F' gives ACTIVE, and any other
                        // value, including null, gives INVALID.
                        lcSql = lcSql + "(case when invalidyn='F' then 'ACTIVE' ELSE 'INVALID' END) invalidyn,";
                        // Compares with trunc(sysdate), so a card whose Expired_date is today
                        // still counts as NOT EXPIRED. A null date also falls to NOT EXPIRED,
                        // because the comparison isn't true.
                        lcSql = lcSql + "(case when Expired_date<trunc(sysdate) THEN 'EXPIRED' ELSE 'NOT EXPIRED' END) expireddate, ";
                        lcSql = lcSql + "Pinenabledyn, Pinexpiredyn, ";
                        lcSql = lcSql + "EARNPOINTS,BALPOINTS, ";
                        lcSql = lcSql + "agentname,groupname,facename facebookname,expired_date,groupexpired_date,birthdate,birthyear,";
                        lcSql = lcSql + "cityname, ";
                        lcSql = lcSql + "EMAIL email,MOBILE Mobile, lvar.memo Notes, lvar.\"NUMBER\" locationid, dat.dtype dataid, primaryClient, ";
                        lcSql = lcSql + "clientAnum, imagedir, ";
                        lcSql = lcSql + "lvar.pin_no pinno, ";
                        lcSql = lcSql + "LVAR_MEMO timestart,MEMO1 timeend ";
                        lcSql = lcSql + "from vartable lvar left join \"" + Velmera.gcFirmnumber + "-lvardar\" dat on dat.\"NUMBER\"=lvar.\"NUMBER\" ";
                        // Ordered by cardno and capped at the first 50 rows, so a broad search
                        // returns only the first 50 card numbers.
                        lcSql = lcSql + " where dataorigin='P' and etype='C' and unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring + " order by cardno fetch first 50 rows only ";
                        break;
                    case 2:
                        // Selection 2 reads the firm's "_DataEntry" table and fills several
                        // columns with fixed literals ('A.', 'NA0', '' and '0'), so callers get a
                        // constant column set.
                        lcSql = "select \"NUMBER\",NAME1 CAPTION,MAXCODE,EMAIL,ADDRESS,MOBILE PhoneNo,'A.' FavCode,unconv date1,";
                        lcSql = lcSql + "TO_NUMBER(DTYPE) LoamtP,'NA0' AREACODE,";
                        lcSql = lcSql + "TO_NUMBER(XPLUSM) Capacity,'' COLOR,";
                        lcSql = lcSql + "NBRTABLES SITIN,'' CHARGE,0 SEATS,'0'gDate1,'0'IDENTNO,";
                        // Oracle's || treats null as empty, so a null NAME3 gives ' ' followed by
                        // NAME2.
                        lcSql = lcSql + "(NAME3 || ' ' || NAME2) NATIONALID,";
                        lcSql = lcSql + "DEP_AMT DEPARTMENT,'0'MemoPos,";
                        lcSql = lcSql + "'' FloorClass,'' QMSType,IP1 PAGERNO,'' MARKNO,'' FloorClassName,'ldcomm.png' Headerpic,";
                        lcSql = lcSql + "lv_id id,'' Customno,BGNTIME  timestart,CLOTIME timeend ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "_DataEntry\" ";
                        // The condition lv.kind = 'V' sits in WHERE, so rows without a filetable
                        // match are dropped even though the join is a left join. Capped at 200
                        // rows.
                        lcSql = lcSql + "left join filetable lv on plu=lv.ntablenum where lv.kind = 'V' and unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring + " fetch first 200 rows only";
                        break;
                    case 3:
                        // Selection 3 lists accounts of type 'C' from the firm's "_accmas" table.
                        // Balance and address each appear twice, and the fifth column is balance
                        // minus balancead.
                        lcSql = "select accountno,acctno ,balance,name1 ,balance-balancead,currency,balance,lsrecords.\"NUMBER\",";
                        lcSql = lcSql + "email,mobile,address,address ,Statusid,";
                        lcSql = lcSql + "access_level,create_date,lastdt,tmedate,recdate,";
                        lcSql = lcSql + "cat1,cat2,cat3,cat4,cat5,cat6,cat7,cat8,";
                        lcSql = lcSql + "commrate,valrate,lcheck1,lcheck2,telephone,post,credymem,credlmem ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "_accmas\" left join lsrecords on accountno=lsrecords.\"NUMBER\" ";
                        lcSql = lcSql + "where acctype = 'C' and unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring + " fetch first 50 rows only";
                        break;
                    case 4:
                        // Selection 4 is the type 'A' version. It also looks up a credit-limit
                        // description by joining Credlmem to vartable.clientid.
                        lcSql = "select accountno,acctno,balance,name1,balance-balancead,currency,balance,lsrecords.\"NUMBER\",";
                        lcSql = lcSql + "email,mobile,address,address Memo1,Statusid,";
                        lcSql = lcSql + "access_level,create_date,lastdt,tmedate,recdate,";
                        lcSql = lcSql + "cat1,cat2,cat3,cat4,cat5,cat6,cat7,cat8,";
                        lcSql = lcSql + "commrate,valrate,lcheck1,lcheck2 ,Credlmem , Creditlimit.memo as creditlimitdesc ";
                        // The second left join keeps accounts whose Credlmem has no vartable row;
                        // creditlimitdesc is then null.
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "_accmas\" left join lsrecords on accountno=lsrecords.\"NUMBER\" left join vartable creditlimit on Credlmem=creditlimit.clientid ";
                        lcSql = lcSql + "where acctype = 'A' and unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring + " fetch first 50 rows only";
                        break;
                    case 5:
                        // Selections 5 to 59 mostly read the firm's "-que" table, whose hyphenated
                        // name needs double quotes. Several return the same core columns and
                        // differ only in the extra ones.
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,pcBranchId ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber;
                        lcSql = lcSql + "-que\" where unitno='" + Velmera.gcFirmnumber + "'";
                        // Here lcSubstring comes before the caller fragments. Since each piece
                        // starts with its own " and", the order doesn't change the result.
                        lcSql = lcSql + " " + lcSubstring + tcMainstring + tcSubstring;
                        break;
                    case 6:
                        // final='T' shows as Encashed; anything else, including null, shows as
                        // Pending.
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,pcBranchId,(case when final='T' then 'Encashed' else 'Pending' end) as status, ";
                        lcSql = lcSql + "cDocno,C_PAR1,NET_VAL1,D_POST1,cGroupId,cUserid  ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber;
                        lcSql = lcSql + "-que\" where unitno='" + Velmera.gcFirmnumber + "'";
                        lcSql = lcSql + " " + lcSubstring + tcMainstring + tcSubstring;
                        break;
                    case 7:
                        lcSql = "select (case when final='T' then 'Encashed' else 'Pending' end) as status,\"NUMBER\",tran_date,bdesc,amount, ";
                        lcSql = lcSql + "cDocno,C_PAR1,NET_VAL1,D_POST1  ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "' " + lcSubstring;
                        lcSql = lcSql + tcMainstring + tcSubstring;
                        break;
                    case 8:
                        // No WHERE is written here, so tcMainstring must supply it; otherwise
                        // lcSubstring's leading " and" would follow the table name directly.
                        // Selections 9, 10, 16, 20, 29, 40, 41, 43, 48, 49 and 56 use the same
                        // pattern.
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId ";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 9:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,NET_VAL1,Phone ";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 10:
                        // "NET_VAL&38" is a quoted identifier and must stay quoted exactly as
                        // written.
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,c_Par3,\"NET_VAL&38\"  ";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 11:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,c_Par3,\"NET_VAL&38\"  ";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" ";
                        // Starts with a bare "where ", so tcMainstring must open with a condition,
                        // not with " and".
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 12:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "loginname,runtime,cidremark,bankname,c_par3,NET_Val1,";
                        lcSql = lcSql + "(Credno1||credno2||CUST_IDNO||CUST_CONT) as remarksurname  ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\"  ";
                        // Only the caller fragments are appended here, so this query carries no
                        // branch filter even when lcSubstring was built. Selection 44 is the same.
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring;
                        break;
                    case 13:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,c_Par3 ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\"  ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 14:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,c_Par3 ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\"  ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 15:
                        lcSql = "select  \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,C_NOTE2 ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 16:
                        lcSql = "select pbcheckno,\"NUMBER\",tran_date,bdesc,amount,final,c_par3  ";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 17:
                        // Selection 17 joins the "-que" table to itself twice on "NUMBER" as p1,
                        // p2 and p3, so each p1 row carries the matching p2 and p3 values side by
                        // side.
                        lcSql = "select p1.\"NUMBER\",p1.tran_date,p1.bdesc,p1.amount,p1.cCheckNo,p1.cDocno,p1.C_PAR1,p1.pcBranchId,p1.c_par3,";
                        lcSql = lcSql + "p2.bdesc,p2.amount,p2.ccheckno,p2.cdocno,p2.c_par1,p2.pcbranchid,p2.c_par3,p3.bdesc,";
                        lcSql = lcSql + "p3.pbpathname,p3.cpost,p3.pbbacc,p3.pbaccno,p3.pbsub_id,p3.pbsub_host,";
                        lcSql = lcSql + "p3.pbskrill,p3.pbclosed,p3.pcpathname,p3.pcaccno,p3.pcsub_id,p3.pcsub_host,";
                        lcSql = lcSql + "p3.pcskrill,p3.pcclosed ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" p1 left join \"" + Velmera.gcFirmnumber + "-que\" p2 on p2.\"NUMBER\"=p1.\"NUMBER\" left join \"" + Velmera.gcFirmnumber + "-que\" p3 on p3.\"NUMBER\"=p1.\"NUMBER\" ";
                        lcSql = lcSql + "where ";
                        // The three aliases share every column name, so the group and agent
                        // columns in lcSubstring are prefixed with p1.; an unqualified name would
                        // be ambiguous. pcBranchId isn't rewritten, but selection 17 only produces
                        // cGroupId filters.
                        lcSql = lcSql + tcMainstring + tcSubstring + lcSubstring.Replace("cGroupId", "p1.cGroupId").Replace("cAgentId", "p1.cAgentId");
                        break;
                    case 18:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        // Gives 'YY' when the first character of bdesc converts to the number 0. A
                        // null bdesc makes nvl return 1 and gives 'YN'.
                        lcSql = lcSql + "(case when nvl(to_number(substr(bdesc,1,1)),1)=0 then 'YY' else 'YN' end) \"mode\" ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 19:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        // refund is the 8 characters of cDocno starting at position 4 when
                        // pretrandate is set; for 'ABC12345678Z' that is '12345678'. Otherwise it
                        // is ''.
                        lcSql = lcSql + "(case when pretrandate is not null then substr(cDocno,4,8) else '' end) refund  ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 20:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 21:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "name1,c_note2 ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 22:
                        lcSql = "SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID,";
                        lcSql = lcSql + "CUST_IDNO ";
                        // Selections 22 to 25 read from the fsevent schema, in a table named ql_
                        // plus the firm number plus _que, not from the quoted "-que" table.
                        lcSql = lcSql + "FROM fsevent.ql_" + Velmera.gcFirmnumber + "_que ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 23:
                        lcSql = "SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID ";
                        lcSql = lcSql + "FROM fsevent.ql_" + Velmera.gcFirmnumber + "_que ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 24:
                        lcSql = "SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID ";
                        lcSql = lcSql + "FROM fsevent.ql_" + Velmera.gcFirmnumber + "_que ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 25:
                        lcSql = "SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID,";
                        // listagg joins every matching access memo into one comma-separated value
                        // per administrator, sorted by memo. That is why the grouping at the end
                        // of the query lists every non-aggregated column.
                        lcSql = lcSql + "a1.id idno,a1.name,a1.userlogin,listagg(a2.memo,',') within group (order by a2.memo) \"access\" ";
                        lcSql = lcSql + "FROM administrator a1 ";
                        // Access rights match only when all eight access numbers are equal to the
                        // eight num columns.
                        lcSql = lcSql + "left join accessright a2 on a1.access1=a2.num1 and a1.access2=a2.num2 and a1.access3=a2.num3 and a1.access4=a2.num4 and a1.access5=a2.num5 and a1.access6=a2.num6 and a1.access7=a2.num7 and a1.access8=a2.num8 ";
                        lcSql = lcSql + "left join fsevent.ql_" + Velmera.gcFirmnumber + "_que q on a1.id=q.CUST_IDNO ";
                        // The filter on q.unitno sits in WHERE, so administrators without matching
                        // queue rows drop out despite the left join.
                        lcSql = lcSql + "WHERE q.unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring + " group by \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID,a1.id,a1.name,a1.userlogin";
                        break;
                    case 26:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,created_by,";
                        // cancel is 'F' for final='T' rows and 'N' otherwise.
                        lcSql = lcSql + "(case when final='T' then 'F' else 'N' end) cancel,";
                        // remarks reads "Cancel on <Created> by <CUST_IDNO> (<Runtime>)" for final
                        // rows. Runtime is cast to nvarchar2(10), and || skips nulls, so a missing
                        // part leaves a gap instead of nulling the whole text.
                        lcSql = lcSql + "(case when final='T' then 'Cancel on ' || TO_CHAR(Created) || ' by '||CUST_IDNO || ' ('||cast(Runtime as nvarchar2(10))||')' else '' end) remarks";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 27:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "CUST_IDNO,(case when final='T' then 'F' else 'N' end) cancel,";
                        lcSql = lcSql + "(case when final='T' then 'Cancel on ' || TO_CHAR(Created) || ' by '||CUST_IDNO || ' ('||cast(Runtime as nvarchar2(10))||')' else '' end) remarks ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        // Selections 27 and 28 build the same text. For 27, lcSubstring tests
                        // pcBranchId; for 28, it tests cAgentId.
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "' " + lcSubstring + tcMainstring + tcSubstring;

                        break;

                    case 28:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "CUST_IDNO,(case when final='T' then 'F' else 'N' end) cancel,";
                        lcSql = lcSql + "(case when final='T' then 'Cancel on ' || TO_CHAR(Created) || ' by '||CUST_IDNO || ' ('||cast(Runtime as nvarchar2(10))||')' else '' end) remarks ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "' " + lcSubstring + tcMainstring + tcSubstring;

                        break;

                    case 29:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "cuser,station,desktop ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" " + tcMainstring + tcSubstring + lcSubstring;
                        break;

                    case 30:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,mobile,gender  ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "' " + lcSubstring + tcMainstring + tcSubstring;
                        break;
                    case 31:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId";
                        // book_seq 'F' shows as an empty value; any other value passes through
                        // unchanged.
                        lcSql = lcSql + ", (case when book_seq='F' then '' else book_seq end) book_seq ";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'";
                        // Ordered by tran_date after all filters. Selection 32 builds an
                        // equivalent query.
                        lcSql = lcSql + tcMainstring + tcSubstring + lcSubstring + " ORDER BY tran_date ";
                        break;
                    case 32:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId";
                        lcSql = lcSql + ", (case when book_seq='F' then '' else book_seq end) book_seq ";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where ";
                        lcSql = lcSql + "unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring + " ORDER BY tran_date ";
                        break;
                    case 33:
                        lcSql = "SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID ";
                        lcSql = lcSql + "FROM \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 34:
                        lcSql = "SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID,";
                        lcSql = lcSql + "dAfter1Month,dAfter2Month,dAfter3Month,dAfter4Month,dBefore1Month,dBefore2Month,dBefore3Month,dBefore4Month,dMonth,dMonthCount ";
                        lcSql = lcSql + "FROM \"" + Velmera.gcFirmnumber + "-que\" where ";
                        lcSql = lcSql + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 35:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,cUserid,final, ";
                        lcSql = lcSql + "(case when final='T' then 'F' else 'N' end) cancel ";
                        // final is returned raw alongside the derived cancel flag, so callers can
                        // use either.
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" where unitno='" + Velmera.gcFirmnumber + "' ";
                        lcSql = lcSql + " " + lcSubstring + tcMainstring + tcSubstring;

                        break;

                    case 36:
                        lcSql = "SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID,";
                        lcSql = lcSql + "created_by,c_note2 memo ";
                        lcSql = lcSql + "FROM \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "WHERE unitno='" + Velmera.gcFirmnumber + "' " + lcSubstring + tcMainstring + tcSubstring;

                        break;

                    case 37:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "station,desktop ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;

                    case 38:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "order_type,deposit,tran_start_time,tran_end_time,";
                        lcSql = lcSql + "ispreorder,remark,\"ONLINE\",enablemenu,guestno ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 39:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "order_type ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 40:
                    // 40 and 50 share one query, and 41 and 51 share another. The cancel column
                    // reads 'CANCEL' for final='T' and 'a' otherwise.
                    case 50:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "(case when final='T' then 'CANCEL' ELSE 'a' END) cancel ";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 41:
                    case 51:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "pretrandate,(case when final='T' then 'CANCEL' ELSE 'a' END) cancel ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 42:
                        lcSql = " select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "order_type,deposit,tran_start_time,tran_end_time,";
                        lcSql = lcSql + "ispreorder,remark,\"ONLINE\",enablemenu,guestno,memo1 ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 43:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        // posno, station and desktop are selected twice, so the result holds
                        // duplicate column names.
                        lcSql = lcSql + "remark,posno,station,desktop ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 44:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "cuser,runtime,station,desktop ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring;

                        break;

                    case 45:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId";
                        lcSql = lcSql + ", (case when book_seq='F' then '' else book_seq end) book_seq ";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring;
                        break;

                    case 46:
                        lcSql = " SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID,customertype,cstatus ";
                        lcSql = lcSql + "FROM \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 47:
                        lcSql = "SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID,CCP57 ";
                        lcSql = lcSql + "FROM \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "WHERE unitno='" + Velmera.gcFirmnumber + "'";
                        // Writes " and " before tcMainstring itself, so here the caller's fragment
                        // must be a bare condition without its own leading " and".
                        lcSql = lcSql + " and " + tcMainstring + tcSubstring + lcSubstring;
                        break;

                    case 48:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "order_type,deposit,tran_start_time,tran_end_time,";
                        lcSql = lcSql + "ispreorder,remark,\"ONLINE\",enablemenu,guestno,c_par4,c_par5 ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 49:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "order_type ";
                        lcSql = lcSql + " from \"" + Velmera.gcFirmnumber + "-que\" " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 52:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "order_type,deposit,tran_start_time,tran_end_time,";
                        lcSql = lcSql + "ispreorder,remark,\"ONLINE\",enablemenu,guestno ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        // Selections 52 and 54 match pcBranchId to gcFirmnumber instead of unitno;
                        // the two build the same text.
                        lcSql = lcSql + "where pcBranchId='" + Velmera.gcFirmnumber + "' " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 53:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "order_type,deposit,tran_start_time,tran_end_time,";
                        lcSql = lcSql + "ispreorder,remark,\"ONLINE\",enablemenu,guestno ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        // A prefix match: with gcFirmnumber '01', any pcBranchId that starts with
                        // '01', such as '01A', qualifies.
                        lcSql = lcSql + "where pcBranchId like ('" + Velmera.gcFirmnumber + "' || '%') " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 54:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "order_type,deposit,tran_start_time,tran_end_time,";
                        lcSql = lcSql + "ispreorder,remark,\"ONLINE\",enablemenu,guestno ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where pcBranchId='" + Velmera.gcFirmnumber + "' " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 55:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 56:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,station,desktop ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 57:
                        lcSql = "SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID, ";
                        lcSql = lcSql + "CCP57 FROM \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                    case 58:
                        lcSql = "select \"NUMBER\",tran_date,bdesc,amount,cCheckNo,cDocno,C_PAR1,pcBranchId,";
                        lcSql = lcSql + "created_by,Runtime,created,posno,station,desktop,";
                        lcSql = lcSql + "order_type,deposit,tran_start_time,tran_end_time,";
                        lcSql = lcSql + "ispreorder,remark,\"ONLINE\",enablemenu,guestno,ccp57 ";
                        lcSql = lcSql + "from \"" + Velmera.gcFirmnumber + "-que\" ";
                        // Ordered by tran_date. Selections 57 and 59 build the same query without
                        // ordering.
                        lcSql = lcSql + "where unitno='" + Velmera.gcFirmnumber + "'" + tcMainstring + tcSubstring + lcSubstring + " ORDER BY tran_date ";
                        break;

                    case 59:
                        lcSql = "SELECT \"NUMBER\",TRAN_DATE,BDESC,AMOUNT,CCHECKNO,CDOCNO,C_PAR1,PCBRANCHID, ";
                        lcSql = lcSql + "CCP57 FROM \"" + Velmera.gcFirmnumber + "-que\" ";
                        lcSql = lcSql + "where " + tcMainstring + tcSubstring + lcSubstring;
                        break;
                }
                // Replaces the adapter held in Velmera on every successful build, so it always
                // reflects the last query run through this method.
                Velmera.moDataadapter = new OracleDataAdapter(lcSql, Velmera.gcConn);
                // Fill runs the query on the existing connection. An SQL error from any query
                // shape surfaces here and is handled by the catch block.
                Velmera.moDataadapter.Fill(tldatatable);
                // The success message ends with the row count; an empty result gives "... with 0",
                // and selection 1 gives at most 50.
                Velmera.gcErrormessage = "Successfully retrieve accountlist - Query  with " + Convert.ToString(tldatatable.Rows.Count);
                return (tldatatable);
            }
            catch (Exception ex)
            {

                // Stays 0 unless a line number can be read from the stack trace, for example when
                // it has no ":line" markers.
                int streamLocation = 0;
                // Only looks for ":line" when the trace contains a digit somewhere after its first
                // character; a match at index 0 skips the search.
                if (Regex.IsMatch(ex.StackTrace, @"(\d+)") == true)
                {
                    if (Regex.Match(ex.StackTrace, @"(\d+)").Index > 0)
                    {
                        // Takes the first ":line" in the trace, which is the innermost frame and
                        // not always this method's own line.
                        int lnLinepos = ex.StackTrace.IndexOf(":line", 0);
                        if (lnLinepos >= 0)
                        {
                            int.TryParse(Regex.Match(ex.StackTrace.Substring(lnLinepos + ":line".Length), @"\d+").Value, out streamLocation);
                        }

                    }
                }
                // Message format: "Error occurs:" plus the exception text, a newline, then the
                // method name and the line found above.
                Velmera.gcErrormessage = "Error occurs:" + ex.Message + System.Environment.NewLine + " in :" + System.Reflection.MethodBase.GetCurrentMethod().Name + " at line " + streamLocation;

                // Closes the connection on any failure, so every later call returns null with
                // "Invalid database connection." until the caller reopens it.
                if (((Oracle.ManagedDataAccess.Client.OracleConnection)Velmera.gcConn).State == System.Data.ConnectionState.Open)
                {
                    ((Oracle.ManagedDataAccess.Client.OracleConnection)Velmera.gcConn).Close();
                }
                // Logs the stack trace, the message, the firm, the user id joined to the login IP,
                // and the SQL text built so far, which is empty if the failure came before the
                // switch.
                Velmera.WriteToErrorLog("GetAccountlistTable", ex.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, lcSql);
                // Null signals failure; gcErrormessage holds the reason.
                return (null);
            }
        }
    }
}
