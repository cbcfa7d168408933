/*
 * Builds an Oracle query from numbered message fragments, adds optional branch filter clauses and
 * the caller's filter strings, and fills a DataTable from it. All state travels through loVelmera:
 * the connection must already be open, and the data adapter, the status or error message and the
 * error log are all reached through that object. Branch filter text is built first, into two
 * strings that stay empty unless the branch checks pass. Then the absolute value of
 * tnAngleselection picks one of three query layouts. Any exception is caught: the connection is
 * closed, the failure is logged with the SQL text, and null is returned.
 */
using System;
using Oracle.ManagedDataAccess.Client;
using Chilkat;
using System.Text.RegularExpressions;
using System.Data;
using Compatibility.VisualBasic.Interaction;

namespace dematconfirmation
{
    public partial class dematconf
    {

        /// <summary>
        /// Returns the filled table on success. Returns null when the connection is not open, when
        /// a 32-bit process runs on a 64-bit system, or when any exception occurs. In each null
        /// case a reason is left in loVelmera.gcErrormessage.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera)
        {
            string lcSql = string.Empty; ;
            DataTable lotable;
            string tcemailsendto, tcemailsendtoSubBr;

            int lnSubbr;
            try
            {
                // The method never opens the connection itself, so the caller must open gcConn
                // first. Unlike the paths below, this early return leaves the connection state
                // untouched.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {


                    loVelmera.gcErrormessage = Interaction.LookUpMessage(1);
                    return null;
                }
                else
                {
                        // A 64-bit system running this code as a 32-bit process is refused with
                        // message 205. The connection is also closed here, so the caller has to
                        // reopen it before trying again.
                        if (Environment.Is64BitOperatingSystem == true)
                        {
                            if (Environment.Is64BitProcess == false)
                            {
                                loVelmera.gcErrormessage = Interaction.LookUpMessage(205);
                                if (loVelmera.gcConn.State == ConnectionState.Open)
                                {
                                    loVelmera.gcConn.Close();
                                }
                                return null;
                            }
                        }
                        lotable = new DataTable();
                        tcemailsendto = "";
                        tcemailsendtoSubBr = "";
                        lnSubbr = 0;

                   
                    tcemailsendto = "";
                    
          
                    /*==============For Sub Head Officer Start========*/
                    if (loVelmera.gcBranchid.Substring(0, 1) == Interaction.LookUpMessage(1377))
                    {
                        if (loVelmera.gcBranchid != Interaction.LookUpMessage(1380))
                        {
                            if (loVelmera.gnSubho == 1)
                            {
                                lnSubbr = 0;
                                if (loVelmera.gaSubbranchho.Length <= 75 || loVelmera.gnIndividuallogin == 1)
                                {
                                    tcemailsendto = Interaction.LookUpMessage(1391);
                                    // Each entry is wrapped between messages 291218 and 684.
                                    // Between entries goes message 1466; the closing text is
                                    // message 1475. A blank next entry closes the list early and
                                    // ends the loop. For example, ["A", "B", " "] gives 1391 + A +
                                    // 1466 + B + 1475, and the blank entry is never added.
                                    for (lnSubbr = 0; lnSubbr <= loVelmera.gaSubbranchho.Length - 1; lnSubbr++)
                                    {
                                        tcemailsendto = tcemailsendto + Interaction.LookUpMessage(291218) + loVelmera.gaSubbranchho[lnSubbr] + Interaction.LookUpMessage(684);
                                        if (lnSubbr + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                        {
                                            if (loVelmera.gaSubbranchho[lnSubbr + 1].Trim() != string.Empty)
                                            {

                                                tcemailsendto = tcemailsendto + Interaction.LookUpMessage(1466);
                                            }
                                            else
                                            {
                                                tcemailsendto = tcemailsendto + Interaction.LookUpMessage(1475);

                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // The last array element always closes the list, so
                                            // every list that is started also gets its closing
                                            // text.
                                            tcemailsendto = tcemailsendto + Interaction.LookUpMessage(1475);
                                        }
                                    }
                                }
                                else
                                {

                                    tcemailsendto = Interaction.LookUpMessage(291251);
                                    tcemailsendto = tcemailsendto + Interaction.LookUpMessage(1650) + loVelmera.gcFirmnumber + Interaction.LookUpMessage(1723) + loVelmera.gcUserid + Interaction.LookUpMessage(684);
                                    tcemailsendto = tcemailsendto + Interaction.LookUpMessage(1784);
                                }
                                // A second clause over gaSubbranchcode is added when any of the
                                // seven filter flags is 1. It is appended to the first clause, so
                                // both can appear in the query together.
                                if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter==1)
                                {
                                    lnSubbr = 0;
                                    // tcemailsendtoSubBr is empty at this point, so += has the
                                    // same effect as assigning it.
                                    tcemailsendtoSubBr += Interaction.LookUpMessage(1391);
                                    for (lnSubbr = 0; lnSubbr <= loVelmera.gaSubbranchcode.Length - 1; lnSubbr++)
                                    {
                                        // When several flags are set, the first match in this
                                        // order decides the prefix for every entry: family,
                                        // sub-family, dealer, current dealer, team leader,
                                        // introducer. The final else covers the relationship flag,
                                        // because at least one flag is known to be 1 here.
                                        if (loVelmera.gnFamilyfilter == 1)
                                        {
                                            tcemailsendtoSubBr = tcemailsendtoSubBr + Interaction.LookUpMessage(2041) + loVelmera.gaSubbranchcode[lnSubbr] + Interaction.LookUpMessage(684);
                                        }
                                        else if (loVelmera.gnSubFamilyfilter == 1)
                                        {
                                            tcemailsendtoSubBr = tcemailsendtoSubBr + Interaction.LookUpMessage(2074) + loVelmera.gaSubbranchcode[lnSubbr] + Interaction.LookUpMessage(684);
                                        }
                                        else if (loVelmera.gnDealerfilter == 1)
                                        {
                                            tcemailsendtoSubBr = tcemailsendtoSubBr + Interaction.LookUpMessage(2113) + loVelmera.gaSubbranchcode[lnSubbr] + Interaction.LookUpMessage(684);
                                        }
                                        else if (loVelmera.gnCurDealerfilter == 1)
                                        {
                                            tcemailsendtoSubBr = tcemailsendtoSubBr + Interaction.LookUpMessage(2154) + loVelmera.gaSubbranchcode[lnSubbr] + Interaction.LookUpMessage(684);
                                        }
                                        else if (loVelmera.gnTeamleaderfilter == 1)
                                        {
                                            tcemailsendtoSubBr = tcemailsendtoSubBr + Interaction.LookUpMessage(2203) + loVelmera.gaSubbranchcode[lnSubbr] + Interaction.LookUpMessage(684);
                                        }
                                        else if (loVelmera.gnIntroducerfilter == 1)
                                        {
                                            tcemailsendtoSubBr = tcemailsendtoSubBr + Interaction.LookUpMessage(2303) + loVelmera.gaSubbranchcode[lnSubbr] + Interaction.LookUpMessage(684);
                                        }
                                        else
                                        {
                                            tcemailsendtoSubBr = tcemailsendtoSubBr + Interaction.LookUpMessage(2354) + loVelmera.gaSubbranchcode[lnSubbr] + Interaction.LookUpMessage(684);

                                        }
                                        // The same ending rule as the first list applies: message
                                        // 1466 goes between entries, and message 1475 closes the
                                        // list at the last element or just before a blank one.
                                        if (lnSubbr + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                        {
                                            if (loVelmera.gaSubbranchcode[lnSubbr + 1].Trim() != string.Empty)
                                            {
                                                tcemailsendtoSubBr = tcemailsendtoSubBr + Interaction.LookUpMessage(1466);
                                            }
                                            else
                                            {
                                                tcemailsendtoSubBr = tcemailsendtoSubBr + Interaction.LookUpMessage(1475);

                                                break;
                                            }
                                        }
                                        else
                                        {
                                            tcemailsendtoSubBr = tcemailsendtoSubBr + Interaction.LookUpMessage(1475);
                                        }
                                    }

                                }

                            }
                            else
                            {
                                // When gnSubho is not 1, a single clause is built from the branch
                                // code alone, and no second clause is built.
                                tcemailsendto = Interaction.LookUpMessage(291425) + loVelmera.gcBranchcode + Interaction.LookUpMessage(214914);
                            }
                        }
                    }
                    /*==============For Sub Head Officer End========*/
              

                    int Case1 = Math.Abs(tnAngleselection);
                    // Only 1, 2 and 3 are handled; a negative selection behaves like its positive
                    // value. Any other value leaves lcSql empty, and it is passed to the adapter
                    // unchanged.
                    switch (Case1)
                    {
                        case 1:
                            lcSql += Interaction.LookUpMessage(156540);
                            lcSql += Interaction.LookUpMessage(156573);
                            lcSql += Interaction.LookUpMessage(291466);
                            lcSql += Interaction.LookUpMessage(156727);
                            lcSql += Interaction.LookUpMessage(156790);
                            lcSql += Interaction.LookUpMessage(156853);
                            lcSql += Interaction.LookUpMessage(156928);
                            lcSql += Interaction.LookUpMessage(156995);
                            lcSql += Interaction.LookUpMessage(157070);
                            lcSql += Interaction.LookUpMessage(157149);
                            lcSql += Interaction.LookUpMessage(157248);
                            lcSql += Interaction.LookUpMessage(157331);
                            lcSql += Interaction.LookUpMessage(157438);
                            lcSql += Interaction.LookUpMessage(157557);
                            lcSql += Interaction.LookUpMessage(157672);
                            lcSql += Interaction.LookUpMessage(162295);
                            lcSql += Interaction.LookUpMessage(291549);
                            lcSql += Interaction.LookUpMessage(291640);
                            lcSql += Interaction.LookUpMessage(291806);
                            // The firm number is placed twice in this layout: once between
                            // messages 160268 and 160331, and again between messages 292024 and
                            // 160331.
                            lcSql = lcSql + Interaction.LookUpMessage(160268) + loVelmera.gcFirmnumber + Interaction.LookUpMessage(160331);
                            lcSql += Interaction.LookUpMessage(291901);
                            lcSql = lcSql + Interaction.LookUpMessage(292024) + loVelmera.gcFirmnumber + Interaction.LookUpMessage(160331);
                            lcSql += Interaction.LookUpMessage(292109);
                            lcSql += Interaction.LookUpMessage(160344);
                            lcSql += Interaction.LookUpMessage(160463);
                            lcSql += Interaction.LookUpMessage(160574);
                            lcSql += Interaction.LookUpMessage(292190);
                            // The filter pieces go in this order: the caller's main string, then
                            // the caller's sub string, then the two branch clauses. The closing
                            // fragments follow. The caller strings are inserted exactly as given.
                            lcSql = lcSql + tcMainstring + tcSubstring + tcemailsendto + tcemailsendtoSubBr;
                            lcSql += Interaction.LookUpMessage(161363);
                            lcSql += Interaction.LookUpMessage(292307);
                            break;
                        case 2:
                            // This case assigns instead of appending. Because lcSql starts empty,
                            // the result is the same as in the other cases.
                            lcSql = Interaction.LookUpMessage(156540);
                            lcSql += Interaction.LookUpMessage(292326);
                            lcSql += Interaction.LookUpMessage(292403);
                            lcSql += Interaction.LookUpMessage(292490);
                            // This layout places the firm number only once.
                            lcSql = lcSql + Interaction.LookUpMessage(292630) + loVelmera.gcFirmnumber + Interaction.LookUpMessage(160331);
                            lcSql += Interaction.LookUpMessage(292715);
                            lcSql += Interaction.LookUpMessage(292838);
                            lcSql += Interaction.LookUpMessage(292965);
                            lcSql += Interaction.LookUpMessage(293095);
                            lcSql = lcSql + tcMainstring + tcSubstring + tcemailsendto + tcemailsendtoSubBr;
                            lcSql += Interaction.LookUpMessage(161363);
                            lcSql += Interaction.LookUpMessage(292307);
                            break;
                        case 3:
                            lcSql += Interaction.LookUpMessage(156540);
                            lcSql += Interaction.LookUpMessage(156573);
                            lcSql += Interaction.LookUpMessage(291466);
                            lcSql += Interaction.LookUpMessage(156727);
                            lcSql += Interaction.LookUpMessage(156790);
                            lcSql += Interaction.LookUpMessage(156853);
                            lcSql += Interaction.LookUpMessage(156928);
                            lcSql += Interaction.LookUpMessage(156995);
                            lcSql += Interaction.LookUpMessage(157070);
                            lcSql += Interaction.LookUpMessage(157149);
                            lcSql += Interaction.LookUpMessage(157248);
                            lcSql += Interaction.LookUpMessage(293210);
                            lcSql += Interaction.LookUpMessage(293315);
                            lcSql = lcSql + Interaction.LookUpMessage(160268) + loVelmera.gcFirmnumber + Interaction.LookUpMessage(160331);
                            lcSql += Interaction.LookUpMessage(291901);
                            lcSql = lcSql + Interaction.LookUpMessage(292024) + loVelmera.gcFirmnumber + Interaction.LookUpMessage(160331);
                            // Case 3 shares its opening fragments with case 1. It differs from
                            // fragment 293210 onward and has no fragments between 293422 and the
                            // filter strings.
                            lcSql += Interaction.LookUpMessage(293422);
                            lcSql = lcSql + tcMainstring + tcSubstring + tcemailsendto + tcemailsendtoSubBr;
                            lcSql += Interaction.LookUpMessage(161363);
                            lcSql += Interaction.LookUpMessage(292307);
                            break;
                    }
 

                    // The adapter is stored on loVelmera and replaces any earlier one, so later
                    // code that reaches it there gets the adapter for this query.
                    loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);

                    // Fill adds the query's columns and rows to the empty table created earlier.
                    loVelmera.moDataadapter.Fill(lotable);

                    // On success, the message is message 689 followed by the row count. For
                    // example, 12 rows gives that text followed by "12".
                    loVelmera.gcErrormessage = Interaction.LookUpMessage(689) + lotable.Rows.Count;

                    return lotable;

                }
            }
            catch (System.Exception poException)
            {
                // lnlinenumber stays 0 unless the stack trace matches pattern 696 at a position
                // after its first character.
                int lnlinenumber = 0;

    

                if (Regex.IsMatch(poException.StackTrace, Interaction.LookUpMessage(696)) == true)
                {
                    if (Regex.Match(poException.StackTrace, Interaction.LookUpMessage(696)).Index > 0)
                    {
                        // The number is read as the leading digits found six characters after the
                        // first occurrence of message 707 in the stack trace. If there are no
                        // leading digits, TryParse leaves lnlinenumber at 0.
                        int.TryParse(Regex.Match(poException.StackTrace.Substring(poException.StackTrace.IndexOf(Interaction.LookUpMessage(707), 0) + 6), @"^\d+").Value, out lnlinenumber);
                    }

                }
               
               // The error message combines the exception text, the name of this method and the
               // parsed line number, with a line break after the exception text.
               loVelmera.gcErrormessage = Interaction.LookUpMessage(720)+poException.Message + System.Environment.NewLine + Interaction.LookUpMessage(767) + System.Reflection.MethodBase.GetCurrentMethod().Name + Interaction.LookUpMessage(786) + lnlinenumber;

               // The connection is closed on every caught failure, so the next call fails the
               // open-state check until the caller reopens it.
               if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
               {

                   loVelmera.gcConn.Close();

               }
               // The log entry gets the method name, the stack trace, the composed message and the
               // firm number. It also gets the user id joined directly to the login IP address,
               // and the SQL built so far, which may be partial or empty if the failure came
               // before or during building.
               loVelmera.WriteToErrorLog(Interaction.LookUpMessage(293495) + System.Reflection.MethodBase.GetCurrentMethod().Name, poException.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSql);
               return null;
            }
        }

    }
}
