/*
 * Runs two Oracle report queries over the customer master for a "real family" view. Both take all
 * their context from the branomex object: the open connection, firm, branch, user and filter
 * flags. Each builds its SQL text with named bind placeholders, fills a DataTable through an
 * adapter stored on that object, and writes either the row count or an error into gcErrormessage.
 * getRealfamilydetails narrows customer rows by head-office sub-branch rules and a selection mode,
 * and closes the connection after it runs. getRealfamilybalance lists collateral report rows for
 * one family code and branch and leaves the connection open on success, so a caller must reopen
 * the connection between the two calls. Both return null on a closed connection, on a 32-bit
 * process under a 64-bit OS, or on any exception; an exception is also logged together with the
 * SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Velmera;

namespace globalreports
{
    public partial class globaldetails
    {
        /// <summary>
        /// Returns customer master rows for one report mode. Mode 1 looks rows up by trankyc_no,
        /// mode 2 by the dotted market.exchange.commodity code plus every N.F.FU row, and any other
        /// value lists all undeleted rows of the firm. The branch clause built below narrows every
        /// mode. For mode 3, tcClientcode is read as "branch,type;..." rather than as a client
        /// code. Returns null with gcErrormessage set on an early exit or failure, otherwise the
        /// filled table.
        /// </summary>
        public DataTable getRealfamilydetails(int tnAngleselection, Int32 tnDatasessionid, branomex loVelmera, string tcClientcode )
        {
            // Declared outside the try so the catch can write the partly built SQL to the error
            // log.
            string lcSqlcommand = string.Empty;
            DataTable loTable;
            string lcSubBranch, lcTempsubbranch;
            Int32 lnX;
            string[] laLeft, laRight;
            Int32 lnLineNumber;
            // Holds every bind parameter. Names must match the :placeholders spliced into
            // lcSubBranch and the query text, because the command binds by name.
            List<OracleParameter> loParameters = new List<OracleParameter>();

            try
            {
                // Returns before anything else runs; the connection is left as it is, and callers
                // see only null plus this message.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {

#pragma warning disable CS0162
                    loVelmera.gcErrormessage = "Connection is closed, Try again";
#pragma warning restore CS0162
                    return null;
                }
                
                // A 32-bit process on a 64-bit OS is refused and the connection closed. A 32-bit
                // OS passes this check.
                if ((Environment.Is64BitOperatingSystem) && (!Environment.Is64BitProcess))
                {
                    loVelmera.gcErrormessage = "Client platform is not 64-bit";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }


                loTable = new DataTable();
                // Stays empty unless the head-office rules below apply, so branch ids not starting
                // with H, and HO0000 itself, get no branch restriction at all.
                lcSubBranch = "";

                lcTempsubbranch = "";

                // Only branch ids starting with H other than HO0000 are restricted. An empty
                // gcBranchid throws at Substring and ends in the catch.
                if (loVelmera.gcBranchid.Substring(0, 1) == "H" && loVelmera.gcBranchid != "HO0000")
                {
                    // gnSubho 1 takes the user's allowed sub-branches from a list or from a table.
                    // Any other value pins rows to the single gcBranchcode.
                    if (loVelmera.gnSubho == 1)
                    {
                        //if subbranch is Y then he is an ho user
                        //so get ho user subbranches
                        lnX = 0;
                        // Lists of up to 75 sub-branches, or any individual login, are bound one
                        // code at a time. Longer lists use the subbranch-table subquery instead.
                        if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
                        {
                            lcSubBranch = "and substr(co.tranbrn_fclyco,1,7) in (";
                            lnX = 0;
                            // The list is cut at the first blank entry after the current one.
                            // Example: {"A1","B2",""} gives "in (:subbranchho0,:subbranchho1)",
                            // adds two parameters and never binds the blank.
                            for ( lnX = 0; lnX <= loVelmera.gaSubbranchho.Length - 1; lnX++)
                            {
                                lcSubBranch = lcSubBranch + ":subbranchho" + lnX;
                                loParameters.Add(new OracleParameter("subbranchho" + lnX, loVelmera.gaSubbranchho[lnX]));
                                if (lnX + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if ((loVelmera.gaSubbranchho[lnX + 1]).Trim() != string.Empty)
                                    {
                                        lcSubBranch = lcSubBranch + ",";
                                    }
                                    else
                                    {
                                        lcSubBranch = lcSubBranch + ")";
                                        break;
                                    } //if ((loVelmera.gaSubbranchho[lnX + 1]).Trim() != string.Empty)
                                }
                            } //for ( lnX = 0; lnX <= loVelmera.gaSubbranchho.Length - 1; lnX++)
                            // Closes the list when the loop ran to the end without meeting a
                            // blank. An empty array yields "in (null)", which matches no row.
                            if (!lcSubBranch.EndsWith(")")) lcSubBranch = lcSubBranch + (loVelmera.gaSubbranchho.Length == 0 ? "null)" : ")");
                        }
                        else
                        {
                            // Reuses :firmnumber, which is added once for every mode after the
                            // query text is built, so no separate firm parameter is needed here.
                            lcSubBranch = "and substr(co.tranbrn_fclyco,1,7) in (select subbranch from subbranch";
                            lcSubBranch = lcSubBranch + " where firm_nubmer = :firmnumber and rem_usernme = :userid";
                            lcSubBranch = lcSubBranch + ")";
                            loParameters.Add(new OracleParameter("userid", loVelmera.gcUserid));
                        }

                        // When any of these flags is set, a second IN list built from
                        // gaSubbranchcode is appended after the sub-branch clause, so a row must
                        // pass both lists.
                        if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1
                            || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1
                            || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                        {
                            lnX = 0;
                            lcTempsubbranch = "and substr(co.tranbrn_fclyco,1,7) in (";
                            lnX = 0;
                            // Unlike the list above, these codes go into the SQL as quoted
                            // literals instead of bound parameters, and every arm of the if chain
                            // appends the same text. As before, the list stops at the first blank
                            // entry that follows.
                            for (lnX = 0; lnX <= loVelmera.gaSubbranchcode.Length - 1; lnX++)
                            {
                                if (loVelmera.gnFamilyfilter == 1)
                                {
                                    lcTempsubbranch = lcTempsubbranch + "'" + loVelmera.gaSubbranchcode[lnX] + "'";
                                }
                                else if (loVelmera.gnSubFamilyfilter == 1)
                                {
                                    lcTempsubbranch = lcTempsubbranch + "'" + loVelmera.gaSubbranchcode[lnX] + "'";
                                }
                                else if (loVelmera.gnDealerfilter == 1)
                                {
                                    lcTempsubbranch = lcTempsubbranch + "'" + loVelmera.gaSubbranchcode[lnX] + "'";
                                }
                                else if (loVelmera.gnCurDealerfilter == 1)
                                {
                                    lcTempsubbranch = lcTempsubbranch + "'" + loVelmera.gaSubbranchcode[lnX] + "'";
                                }
                                else if (loVelmera.gnCrossdealerfilter == 1)
                                {
                                    lcTempsubbranch = lcTempsubbranch + "'" + loVelmera.gaSubbranchcode[lnX] + "'";
                                }
                                else if (loVelmera.gnTeamleaderfilter == 1)
                                {
                                    lcTempsubbranch = lcTempsubbranch + "'" + loVelmera.gaSubbranchcode[lnX] + "'";
                                }
                                else if (loVelmera.gnIntroducerfilter == 1)
                                {
                                    lcTempsubbranch = lcTempsubbranch + "'" + loVelmera.gaSubbranchcode[lnX] + "'";
                                }
                                else
                                {
                                    lcTempsubbranch = lcTempsubbranch + "'" + loVelmera.gaSubbranchcode[lnX] + "'";
                                }


                                if (lnX + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                {
                                    if ((loVelmera.gaSubbranchcode[lnX + 1]).Trim() != string.Empty)
                                    {
                                        lcTempsubbranch = lcTempsubbranch + ",";
                                    }
                                    else
                                    {
                                        lcTempsubbranch = lcTempsubbranch + ")";
                                        // Cross-dealer set without the family, sub-family, dealer
                                        // or current-dealer flags widens the clause. Substring(4)
                                        // drops the leading "and ", and the same list is ORed
                                        // against co.trancross_type. Example: "and
                                        // substr(co.tranbrn_fclyco,1,7) in ('X')" becomes "and
                                        // (substr(co.tranbrn_fclyco,1,7) in ('X') or
                                        // substr(co.trancross_type,1,7) in ('X'))".
                                        if (loVelmera.gnCrossdealerfilter == 1 && loVelmera.gnFamilyfilter != 1 && loVelmera.gnSubFamilyfilter != 1 && loVelmera.gnDealerfilter != 1 && loVelmera.gnCurDealerfilter != 1) lcTempsubbranch = "and (" + lcTempsubbranch.Substring(4) + " or " + lcTempsubbranch.Substring(4).Replace("co.tranbrn_fclyco", "co.trancross_type") + ")";
                                        break;
                                    } //if ((loVelmera.gaSubbranchcode[lnX + 1]).Trim() != string.Empty)
                                }
                            } //for (lnX = 0; lnX <= loVelmera.gaSubbranchcode.Length - 1; lnX++)
                            // Applies the same closing and cross-dealer widening to a list that
                            // ended without a blank entry. An empty gaSubbranchcode gives "in
                            // (null)".
                            if (!lcTempsubbranch.EndsWith(")"))
                            {
                                lcTempsubbranch = lcTempsubbranch + (loVelmera.gaSubbranchcode.Length == 0 ? "null)" : ")");
                                if (loVelmera.gnCrossdealerfilter == 1 && loVelmera.gnFamilyfilter != 1 && loVelmera.gnSubFamilyfilter != 1 && loVelmera.gnDealerfilter != 1 && loVelmera.gnCurDealerfilter != 1) lcTempsubbranch = "and (" + lcTempsubbranch.Substring(4) + " or " + lcTempsubbranch.Substring(4).Replace("co.tranbrn_fclyco", "co.trancross_type") + ")";
                            }
                        } //if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1|| loVelmera.gnIntroducerfilter == 1
                    }
                    else
                    {
                        // Not a sub-HO user: keeps only rows whose first seven characters of
                        // co.tranbrn_fclyco equal the user's own branch code.
                        lcSubBranch = "and substr(co.tranbrn_fclyco,1,7) = :branchcode";
                        loParameters.Add(new OracleParameter("branchcode", loVelmera.gcBranchcode));
                    }
                    // lcTempsubbranch is empty unless a filter flag built it, so in that case this
                    // adds only a space.
                    lcSubBranch = lcSubBranch + " " + lcTempsubbranch;
                }


                // Only the text before the first ';' is used, and a part without ',' throws on
                // laRight[1] and ends in the catch. The case expression yields '1' for rows on the
                // given branch and '2' for all others. It keeps the rows whose digit equals the
                // first character of the type.
                if (tnAngleselection == 3 & !string.IsNullOrWhiteSpace(tcClientcode))
                {
                    laLeft = tcClientcode.Split(';');
                    laRight = laLeft[0].Split(',');
                    lcSubBranch = lcSubBranch + " and		(case when substr(co.tranbrn_fclyco,1,7) = :anglebranch then '1' else '2' end)=substr(:angletype,1,1)";
                    loParameters.Add(new OracleParameter("anglebranch", laRight[0]));
                    loParameters.Add(new OracleParameter("angletype", laRight[1]));
                }
                // Combined with the previous clause, rows must also be on the branch or carry it
                // as trancross_type. Type '1' therefore keeps rows on the branch, and type '2'
                // keeps rows that reach it only through trancross_type. The placeholder appears
                // twice in the text but needs only one parameter, since binding is by name.
                if (tnAngleselection == 3 & !string.IsNullOrWhiteSpace(tcClientcode))
                {
                    laLeft = tcClientcode.Split(';');
                    laRight = laLeft[0].Split(',');
                    lcSubBranch = lcSubBranch + " and		(case when substr(co.tranbrn_fclyco,1,7) = :anglecrossbranch or co.trancross_type = :anglecrossbranch then '1' else '2' end) = '1'";
                    loParameters.Add(new OracleParameter("anglecrossbranch", laRight[0]));
                }
                // Mode 1 matches on trankyc_no and marks every row realfamily 'Y'. Mode 3 and any
                // other value fall through to the last branch.
                if (tnAngleselection == 1)
                {
                    lcSqlcommand = lcSqlcommand + @"select distinct co.trantbl_mktcde || '.' || co.trantbl_excd || '.' || co.trantbl_cmdcd as fclient,'Y' as realfamily ,co.*";
                    lcSqlcommand = lcSqlcommand + " FROM TRAN_CUSTOMERMASTER co ";
                    lcSqlcommand = lcSqlcommand + " WHERE co.trancmp_fincd = :firmnumber";
                    lcSqlcommand = lcSqlcommand + " AND co.trankyc_no = :clientcode";
                    lcSqlcommand = lcSqlcommand + " " + lcSubBranch + " ";
                    loParameters.Add(new OracleParameter("clientcode", tcClientcode));
                }
                else if (tnAngleselection == 2)
                {
                    // Mode 2 unions the row whose dotted code equals tcClientcode with every
                    // undeleted N.F.FU row of the firm. Both halves apply the same branch clause,
                    // so its placeholders appear twice. Both halves left-join RPT_OPENINGBAL on
                    // the dotted branch.product.account number, so a client without an opening
                    // balance still appears, with null balance columns.
                    lcSqlcommand = lcSqlcommand + "SELECT distinct co.trantbl_mktcde || '.' || co.trantbl_excd || '.' || co.trantbl_cmdcd ";
                    lcSqlcommand = lcSqlcommand + " as fclient,'' as realfamily  ,tranclient_name1 ,co.trantbl_mktcde || '.' || co.trantbl_excd || '.' || co.trantbl_cmdcd client_code,tranbrn_code || '.' || tranpro_code || '.' || tranact_no as tranbal_accno,";
                    lcSqlcommand = lcSqlcommand + @" co.*,openingdetails.* FROM TRAN_CUSTOMERMASTER co left outer join RPT_OPENINGBAL openingdetails on co.tranbrn_code || '.' || co.tranpro_code || '.' || co.tranact_no=openingdetails.tranbal_accno ";
                    lcSqlcommand = lcSqlcommand + @"    WHERE tranrec_delind<>'D' AND co.trancmp_fincd=:firmnumber";
                    lcSqlcommand = lcSqlcommand + @"    AND co.trantbl_mktcde || '.' || co.trantbl_excd || '.' || co.trantbl_cmdcd = :clientcode";
                    lcSqlcommand = lcSqlcommand + " " + lcSubBranch + " ";
                    lcSqlcommand = lcSqlcommand + @" 	 UNION";
                    lcSqlcommand = lcSqlcommand + @" 	 SELECT distinct co.trantbl_mktcde || '.' || co.trantbl_excd || '.' || co.trantbl_cmdcd as fclient,";
                    lcSqlcommand = lcSqlcommand + @"'' as realfamily  ,tranclient_name1 ,";
                    lcSqlcommand = lcSqlcommand + @"co.trantbl_mktcde || '.' || co.trantbl_excd || '.' || co.trantbl_cmdcd client_code,tranbrn_code || '.' || tranpro_code || '.' || tranact_no as tranbal_accno,";
                    lcSqlcommand = lcSqlcommand + @" co.*,openingdetails.* ";
                    lcSqlcommand = lcSqlcommand + @"FROM TRAN_CUSTOMERMASTER co ";
                    lcSqlcommand = lcSqlcommand + @" left outer join RPT_OPENINGBAL openingdetails";
                    lcSqlcommand = lcSqlcommand + @" on co.tranbrn_code || '.' || co.tranpro_code || '.' || co.tranact_no=openingdetails.tranbal_accno ";
                    lcSqlcommand = lcSqlcommand + @" WHERE tranrec_delind<>'D' ";
                    lcSqlcommand = lcSqlcommand + @" AND trantbl_mktcde='N'  ";
                    lcSqlcommand = lcSqlcommand + @" AND trantbl_excd='F'  ";
                    lcSqlcommand = lcSqlcommand + @" AND trantbl_cmdcd='FU'  ";
                    lcSqlcommand = lcSqlcommand + @" AND co.trancmp_fincd=:firmnumber";
                    lcSqlcommand = lcSqlcommand + " " + lcSubBranch + " ";
                    loParameters.Add(new OracleParameter("clientcode", tcClientcode));
                }
                else
                {
                    // Default mode: every undeleted row of the firm within the branch clause, with
                    // trankyc_no as client_code. The two halves carry the same conditions, and
                    // UNION drops the repeated rows.
                    lcSqlcommand = lcSqlcommand + "SELECT distinct co.trantbl_mktcde || '.' || co.trantbl_excd || '.' || co.trantbl_cmdcd ";
                    lcSqlcommand = lcSqlcommand + " as fclient,'' as realfamily  ,tranclient_name1 ,trankyc_no client_code,tranbrn_code || '.' || tranpro_code || '.' || tranact_no as tranbal_accno,";
                    lcSqlcommand = lcSqlcommand + @" co.*,openingdetails.* FROM TRAN_CUSTOMERMASTER co left outer join RPT_OPENINGBAL openingdetails on co.tranbrn_code || '.' || co.tranpro_code || '.' || co.tranact_no=openingdetails.tranbal_accno ";
                    lcSqlcommand = lcSqlcommand + @"    WHERE tranrec_delind<>'D' AND co.trancmp_fincd=:firmnumber";
                    lcSqlcommand = lcSqlcommand + " " + lcSubBranch + " ";
                    lcSqlcommand = lcSqlcommand + @" 	 UNION";
                    lcSqlcommand = lcSqlcommand + @" 	 SELECT distinct co.trantbl_mktcde || '.' || co.trantbl_excd || '.' || co.trantbl_cmdcd as fclient,'' as realfamily  ,tranclient_name1 ,";
                    lcSqlcommand = lcSqlcommand + @"trankyc_no client_code,tranbrn_code || '.' || tranpro_code || '.' || tranact_no as tranbal_accno, co.*,openingdetails.* ";
                    lcSqlcommand = lcSqlcommand + @"FROM TRAN_CUSTOMERMASTER co left outer join RPT_OPENINGBAL openingdetails";
                    lcSqlcommand = lcSqlcommand + @" on co.tranbrn_code || '.' || co.tranpro_code || '.' || co.tranact_no=openingdetails.tranbal_accno ";
                    lcSqlcommand = lcSqlcommand + @" WHERE tranrec_delind<>'D' ";
                    lcSqlcommand = lcSqlcommand + @" AND co.trancmp_fincd=:firmnumber";
                    lcSqlcommand = lcSqlcommand + " " + lcSubBranch + " ";
                }
                // Added for every mode, because each query, and the sub-branch subquery, use
                // :firmnumber.
                loParameters.Add(new OracleParameter("firmnumber", loVelmera.gcFirmnumber));
                // The adapter is kept on loVelmera and replaced on each call.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcommand, loVelmera.gcConn);
                // Binding by name lets one parameter serve every occurrence of its placeholder and
                // makes the order of loParameters irrelevant.
                loVelmera.moDataadapter.SelectCommand.BindByName = true;
                loVelmera.moDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
                loVelmera.moDataadapter.Fill(loTable);
                // Set on success too, so gcErrormessage carries the row count, not only errors.
                loVelmera.gcErrormessage = "Total records returned : " + Convert.ToString(loTable.Rows.Count);

                // Closed after every successful fill. A caller must reopen it before the next
                // query, since both methods refuse a closed connection.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                } //if (loVelmera.gcConn.State != ConnectionState.Open)


                return loTable;

            }
            catch (Exception Ex)
            {
                // Stays 0 when the stack trace carries no ":line n" text, as happens when line
                // information is unavailable.
                lnLineNumber = 0;
                // The loose pattern allows a space around "line", but the number is read with the
                // strict ":line n" form. If that match fails, TryParse leaves 0.
                if (Regex.IsMatch(Ex.StackTrace, @":(\s?)line(\s?)\d+"))
                {
                    if (Regex.Match(Ex.StackTrace, @":(\s?)line(\s?)\d+").Index > 0)
                    {
                        //locates the line where error occurred
                        int.TryParse(Regex.Match(Ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineNumber);

                    } //if (Regex.Match(Ex.StackTrace , @":(\s?)line(\s?)\d+").Index > 0)
                } //if (Regex.IsMatch(Ex.StackTrace , @":(\s?)line(\s?)\d+") == true)



                // The method name comes from reflection at run time. The line number is 0 when
                // none was found.
                loVelmera.gcErrormessage = "Error in execution : " + Ex.Message + Environment.NewLine
                    + " in executing method " + System.Reflection.MethodBase.GetCurrentMethod().Name
                    + " at line number " + lnLineNumber;


                //write error to error log file with firmname 
                loVelmera.WriteToErrorLog("getRealfamilydetails", Ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, " ", lcSqlcommand);

               

                // The connection is closed on failure too, so a null result also means the caller
                // must reopen it.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                } //if (loVelmera.gcConn.State != ConnectionState.Open)


                return null;
            }//try/catch
        }



        /// <summary>
        /// Lists collateral report entries up to tdEnddate for one family code on one branch, read
        /// from tcRealfamilyfilter as "code,branch;...". tnIncludemarginaccount 1 keeps collateral
        /// type 'M'. tnEntireexchange 0 limits rows to the comma-separated tcExchangecode, and
        /// tnEntireproduct 0 keeps only product FU, with repeated rows removed. Unlike
        /// getRealfamilydetails, it leaves the connection open on success and closes it only in the
        /// catch.
        /// </summary>
        public DataTable getRealfamilybalance(DateTime tdEnddate, int tnAngleselection, string tcRealfamilyfilter, branomex loVelmera, bool tlMobile, int tnIncludemarginaccount, int tnEntireexchange, string tcExchangecode, int tnEntireproduct)
        {
            // Declared outside the try so the catch can log whatever SQL text was built before the
            // failure.
            string lcSqlcommand = string.Empty;
            List<OracleParameter> loParameters = new List<OracleParameter>();

            try
            {


                // Same early exit as the detail query; nothing is closed.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
#pragma warning disable CS0162
                    loVelmera.gcErrormessage = "Connection is closed, Try again";
#pragma warning restore CS0162
                    return null;
                }


                // The same refusal as in getRealfamilydetails, written as two nested ifs with the
                // same result.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loVelmera.gcErrormessage = "Client platform is not 64-bit";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }

                string lcExchangemarket = "";

                string[] lcIntroducer, lcIntroducerAngle;

                // Only the part before the first ';' is used. Element 0 is bound as :familycode
                // and element 1 as :familybranch. A part without ',' throws on index 1 and ends in
                // the catch.
                lcIntroducer = tcRealfamilyfilter.Split(';');
                lcIntroducerAngle = lcIntroducer[0].Split(',');
                DataTable loTable = new DataTable();
                string lcAnglefilter;
                string[] laExchange;
                Int32 lnExchange;

                // Each exchange code gets its own parameter. Example: "N,B" gives " AND
                // trim(trantbl_excd) in(:exchange0,:exchange1)". The column is trimmed, but the
                // codes are bound exactly as given.
                if (tnEntireexchange == 0)
                {
                    laExchange = tcExchangecode.Split(',');
                    lcExchangemarket = " AND trim(trantbl_excd) in(";
                    for (lnExchange = 0; lnExchange < laExchange.Length; lnExchange++)
                    {
                        if (lnExchange > 0)
                        {
                            lcExchangemarket = lcExchangemarket + ",";
                        }
                        lcExchangemarket = lcExchangemarket + ":exchange" + lnExchange;
                        loParameters.Add(new OracleParameter("exchange" + lnExchange, laExchange[lnExchange]));
                    }
                    lcExchangemarket = lcExchangemarket + ")";
                }
                // Compared against the trimmed branch code, with the branch taken from the filter
                // string.
                lcAnglefilter = " and trim(co.tranbrn_code) = :familybranch ";
                loParameters.Add(new OracleParameter("familybranch", lcIntroducerAngle[1]));

                // The outer SELECT fixes the column list and column order of the returned table
                // and wraps the N subquery.
                lcSqlcommand = lcSqlcommand + @"    SELECT fclient,realfamily,tranvou_date,trantran_mode, trantran_branchcode, trantran_prodcode, trantran_actno ,trantran_code,  trantran_partno, tranmrg_date";
                lcSqlcommand = lcSqlcommand + @"    ,trancollat_type,tranclient_name1, trankyc_no, tranusr_id, trandate, trantran_type, trantran_cr_dr, trancollat_amount,cmnamt,trancose_roye, tranledger_balance,clname  FROM (";
                // Entire product: no DISTINCT, and decode turns a null ledger balance into 0.
                // Otherwise DISTINCT is used with a fixed 0 balance.
                if (tnEntireproduct == 1)
                {
                    lcSqlcommand = lcSqlcommand + @"    select N.fclient,N.realfamily ,N.tranvou_date,N.trantran_mode, N.trantran_branchcode,N.trantran_prodcode, N.trantran_actno ,N.trantran_code,  N.trantran_partno, N.tranmrg_date";
                    lcSqlcommand = lcSqlcommand + @"    ,N.trancollat_type,N.tranclient_name1, N.trankyc_no, N.tranusr_id, N.trandate, N.trantran_type, N.trantran_cr_dr, N.trancollat_amount,N.cmnamt,N.trancose_roye,decode(tranledger_balance,null,0,tranledger_balance) tranledger_balance,clname   from";
                }
                else
                {
                    lcSqlcommand = lcSqlcommand + @"    select distinct N.fclient,N.realfamily ,N.tranvou_date,N.trantran_mode, N.trantran_branchcode,N.trantran_prodcode, N.trantran_actno ,N.trantran_code,  N.trantran_partno, N.tranmrg_date";
                    lcSqlcommand = lcSqlcommand + @"    ,N.trancollat_type,N.tranclient_name1, N.trankyc_no, N.tranusr_id, N.trandate, N.trantran_type, N.trantran_cr_dr, N.trancollat_amount,N.cmnamt,N.trancose_roye,0 tranledger_balance,clname   from";
                }
                // At the M11 level, realfamily is 'Y' for every non-null client1. cmnamt,
                // trancose_roye and the ledger balance are fixed zeros here.
                lcSqlcommand = lcSqlcommand + @"        ( Select M11.client1 fclient,decode(m11.client1,'','','Y') as realfamily,M11.tranvou_date, M11.trantran_mode, M11.trantran_branchcode,M11.trantran_prodcode, M11.trantran_actno ,M11.trantran_code,  M11.trantran_partno, M11.tranmrg_date";
                lcSqlcommand = lcSqlcommand + @"        , M11.trancollat_type,M11.tranclient_name1, M11.trankyc_no, M11.tranusr_id, M11.trandate, M11.trantran_type, M11.trantran_cr_dr, M11.trancollat_amount,0 cmnamt,0 trancose_roye,0 tranledger_balance,M11.clname from (  ";
                // m21 adds the display key "kyc name", the kyc number as fclientcode for the
                // family match further out, and the name as clname.
                lcSqlcommand = lcSqlcommand + @"       Select distinct m21.trankyc_no || ' ' || m21.tranclient_name1 as client1,m21.trankyc_no fclientcode ,m21.tranclient_name1 clname ,m21.*";
                lcSqlcommand = lcSqlcommand + @"        from (  Select distinct tranvou_date,fnNullval(trantran_mode,  '') trantran_mode,fnNullval(tranbrn_code,   tranbrn_code) trantran_branchcode,fnNullval(tranpro_code,    tranpro_code) trantran_prodcode,fnNullval(tranact_no,     tranact_no) trantran_actno ,fnNullval(transcr_no,     tranact_no) trantran_code,  fnNullval(tranpartno,    '') trantran_partno, fnNullval(tranmrg_date, tranvou_date) tranmrg_date";
                lcSqlcommand = lcSqlcommand + @"        , fnNullval(trancollat_type, '')trancollat_type,fnNullval(tranclient_name1, '') tranclient_name1, fnNullval(trankyc_no, '') trankyc_no, fnNullval(tranusr_id, '') tranusr_id, fnNullval( trandate, '') trandate, fnNullval(trantran_type, '') trantran_type, fnNullval(trantran_cr_dr, '') trantran_cr_dr, fnNullval(trancollat_amount, 0) trancollat_amount";
                // co projects only the customer master columns that the joins and filters below
                // need.
                lcSqlcommand = lcSqlcommand + @"        from (select trankyc_no,tranclient_name1,tranpro_code,tranbrn_code,tranact_no,trantbl_cmdcd,trantbl_excd,transcr_no,tranmrg_date,trantran_mode,trancmp_fincd,tranfyear_fyear from tran_customermaster ) co";
                // The inner join keeps only collateral rows whose party number equals the
                // customer's transcr_no.
                lcSqlcommand = lcSqlcommand + @"   Inner join tran_collateralreport pos_margin on co.transcr_no=pos_margin.trancollat_partyno";
                lcSqlcommand = lcSqlcommand + @"        Left outer join ( Select distinct tranbrn_code o_brcode, tranpro_code o_procode, tranact_no o_actono from tran_customermaster where trantbl_cmdcd <> 'FU' ) e";
                lcSqlcommand = lcSqlcommand + @"  on  pos_margin.trantran_branchcode = e.o_brcode and pos_margin.trantran_prodcode = e.o_procode  and pos_margin.trantran_actno = e.o_actono";
                // The flag is written into the text as a number. A value of 1 makes the condition
                // always true; any other value drops collateral type 'M'.
                lcSqlcommand = lcSqlcommand + @"       where ( " + tnIncludemarginaccount + " = 1 or trancollat_type <> 'M' )";
                // The collateral row's branch, product and account must also equal the customer's,
                // in addition to the party-number join.
                lcSqlcommand = lcSqlcommand + @"        and pos_margin.trantran_branchcode = co.tranbrn_code";
                lcSqlcommand = lcSqlcommand + @" and pos_margin.trantran_prodcode = co.tranpro_code";
                lcSqlcommand = lcSqlcommand + @" and pos_margin.trantran_actno = co.tranact_no";
                lcSqlcommand = lcSqlcommand + @" and co.trancmp_fincd = :firmnumber";
                // The end date is written as literal MM/dd/yy text and parsed back with to_date
                // using the matching mask. Rows dated on or before it are kept.
                lcSqlcommand = lcSqlcommand + @" and pos_margin.trancollat_date <= to_date('" + tdEnddate.ToString("MM/dd/yy") + @"','mm/dd/yy')";
                // Matches financial years that begin with the first four characters of
                // gcFinancialyear, bound at the end. A value shorter than four characters throws
                // in Substring and ends in the catch.
                lcSqlcommand = lcSqlcommand + @" and co.tranfyear_fyear like :financialyear || '%' ";
                // The branch filter and the optional exchange filter close the innermost WHERE
                // before it is aliased m21.
                lcSqlcommand = lcSqlcommand + " " + lcAnglefilter + lcExchangemarket + ") m21 ";
                // Keeps only the family whose kyc number came first in the filter string.
                lcSqlcommand = lcSqlcommand + @"  ) M11 where M11.fclientcode = :familycode";
                lcSqlcommand = lcSqlcommand + @" ) N";
                // The FU restriction applies only when tnEntireproduct is 0. Any other value keeps
                // every product code.
                if (tnEntireproduct == 0)
                {
                    lcSqlcommand = lcSqlcommand + @" where N.trantran_prodcode = 'FU'";
                }
                // Closes the FROM ( opened by the outer SELECT; that subquery carries no alias.
                lcSqlcommand = lcSqlcommand + @" )";
                // Added after the text is built; order doesn't matter, because parameters bind by
                // name.
                loParameters.Add(new OracleParameter("firmnumber", loVelmera.gcFirmnumber));
                loParameters.Add(new OracleParameter("financialyear", loVelmera.gcFinancialyear.Substring(0, 4)));
                loParameters.Add(new OracleParameter("familycode", lcIntroducerAngle[0]));

                // Stored on loVelmera, replacing any adapter left by an earlier call.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlcommand, loVelmera.gcConn);
                loVelmera.moDataadapter.SelectCommand.BindByName = true;
                loVelmera.moDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
#pragma warning disable CS0219 // The variable 'lnrowvalue' is assigned but its value is never used
                Int32 lnrowvalue = loVelmera.moDataadapter.Fill(loTable);
#pragma warning restore CS0219 // The variable 'lnrowvalue' is assigned but its value is never used

                // Reports the row count through gcErrormessage on success; the connection stays
                // open.
                loVelmera.gcErrormessage = "Total records returned : " + loTable.Rows.Count.ToString();
                return loTable;
            }
            catch (Exception Ex)
            {
                // Same line-number extraction as in getRealfamilydetails: 0 when the trace has no
                // ":line n".
                Int32 lnLineNumber = 0;
                if (Regex.IsMatch(Ex.StackTrace, @":(\s?)line(\s?)\d+"))
                {
                    if (Regex.Match(Ex.StackTrace, @":(\s?)line(\s?)\d+").Index > 0)
                    {
                        //locates the line where error occurred
                        int.TryParse(Regex.Match(Ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineNumber);

                    } //if (Regex.Match(Ex.StackTrace , @":(\s?)line(\s?)\d+").Index > 0)
                } //if (Regex.IsMatch(Ex.StackTrace , @":(\s?)line(\s?)\d+") == true)

                // Same message format as the detail query, so callers can read failures from
                // either method the same way.
                loVelmera.gcErrormessage = "Error in execution : " + Ex.Message + Environment.NewLine
                    + " in executing method " + System.Reflection.MethodBase.GetCurrentMethod().Name
                    + " at line number " + lnLineNumber;

                //write error to error log file with firmname 
                loVelmera.WriteToErrorLog("getRealfamilybalance", Ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, " ", lcSqlcommand);


                // Only the failure path closes the connection in this method.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                } //if (loVelmera.gcConn.State != ConnectionState.Open)
                return null;
            }//try/catch
        }

    }//globaldetails 
}//global reports namespace
