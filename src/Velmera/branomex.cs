/*
 * Builds one Oracle SELECT, picked by tnAngleselection, from numbered text fragments in
 * StringStore and returns the rows as a new DataTable, or null when the query cannot run. The
 * method relies on shared object state: gcConn must already be open, gcFirmnumber and glOleclass
 * shape the SQL, and moDataadapter and gcErrormessage are overwritten on each call. Control runs
 * from two guard checks, through the switch that assembles lcSql, to one Fill call. The exchange
 * and book type codes go in as bind parameters. The caller's tcMainstring is appended as raw text.
 * On any exception the message is logged and the connection is closed.
 */
namespace Velmera {
    public partial class branomex {
        /// <summary>
        /// tnAngleselection picks the switch case. tnFullstkcode and glOleclass together pick the
        /// stock column fragment in cases 1, 10 and 12. tcMainstring is concatenated into the SQL
        /// wherever a case places it, and the caller must supply text that fits there. The result
        /// is either the filled table or null, with gcErrormessage describing the outcome in both
        /// situations.
        /// </summary>
        public System.Data.DataTable CompanyForExchange_Booktype(string tcExchangecode, string tcBooktypecode, int tnFullstkcode, string tcDbfalias, int tnIndexorder, int tnDatasessionid, string tcMainstring, int tnAngleselection) {
            // A fresh table is created on every call, and this same instance is handed back on
            // success, so earlier results are not reused or cleared.
            System.Data.DataTable loTable = new System.Data.DataTable();
            // It starts empty so that a selection with no matching case leaves no SQL text. Cases
            // 13, 14 and 15 also depend on this, because they append with += from their first
            // line.
            string lcSql = string.Empty;
            string lcStockfield, lcBookfilter, lcSubquery, lcBooksubquery;
            int lnLine;
            System.Data.DataTable loResult;
            // The exchange and book type codes go to Oracle as binds: the text around each drops its quotes.
            string Bindplaceholder(int tnTextbefore, string tcBindname, int tnTextafter) => StringStore.Get(tnTextbefore).TrimEnd('\'') + tcBindname + StringStore.Get(tnTextafter).Substring(1);
            try {
                if (gcConn.State != System.Data.ConnectionState.Open) {
                    gcErrormessage = StringStore.Get(1);
                    return null;
                }
                // A 32-bit process on a 64-bit OS is rejected. The connection is also closed here,
                // so the next call fails at the check above.
                if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess) {
                    gcErrormessage = StringStore.Get(205);
                    if (gcConn.State == System.Data.ConnectionState.Open) {
                        gcConn.Close();
                    }
                    return null;
                }
                lcStockfield = string.Empty;
                int lnSelection = tnAngleselection;
                // The case numbers are not contiguous: only 1, 5 to 20 are handled. Any other
                // value skips the switch and reaches the adapter with lcSql still empty.
                switch (lnSelection) {
                case 1:
                    // When glOleclass is false, fragment 1547624 is chosen only when tnFullstkcode
                    // is 1. When glOleclass is true, it is chosen only when tnFullstkcode is -2.
                    // For example, glOleclass true with tnFullstkcode 1 gives 1547687. Cases 10
                    // and 12 repeat this same choice.
                    if (!glOleclass) {
                        if (tnFullstkcode == 1) {
                            lcStockfield = StringStore.Get(1547624);
                        } else {
                            lcStockfield = StringStore.Get(1547687);
                        }
                    } else if (tnFullstkcode == -2) {
                        lcStockfield = StringStore.Get(1547624);
                    } else {
                        lcStockfield = StringStore.Get(1547687);
                    }
                    lcBookfilter = string.Empty;
                    if (tcBooktypecode == StringStore.Get(152019) || (tcBooktypecode == StringStore.Get(152024) || tcBooktypecode == StringStore.Get(1547776))) {
                        lcBookfilter = StringStore.Get(1547781);
                        lcBookfilter += StringStore.Get(1547860);
                        lcBookfilter += StringStore.Get(1547933);
                        lcBookfilter += StringStore.Get(1548010);
                        lcBookfilter += StringStore.Get(1548089);
                        lcBookfilter += StringStore.Get(1548170);
                        lcBookfilter += StringStore.Get(1548243);
                        lcBookfilter += StringStore.Get(1548340);
                        lcBookfilter += StringStore.Get(1548433);
                        lcBookfilter += StringStore.Get(1548542);
                        lcBookfilter += StringStore.Get(1548647);
                        lcBookfilter += StringStore.Get(1548760);
                        lcBookfilter += StringStore.Get(1548849);
                        lcBookfilter += StringStore.Get(1548954);
                    }
                    // Only when both codes are empty does case 1 switch to the shorter query,
                    // which has no bind placeholders. If just one code is empty, the bound query
                    // still runs and binds the empty string for that code.
                    if (tcExchangecode == string.Empty && tcBooktypecode == string.Empty) {
                        lcSql = StringStore.Get(1549051);
                        lcSql += StringStore.Get(1549126);
                        lcSql += StringStore.Get(1549199);
                        lcSql = lcSql + StringStore.Get(1549242) + gcFirmnumber + StringStore.Get(684) + tcMainstring;
                        lcSql += StringStore.Get(1549305);
                    } else {
                        // Unlike the other cases, this one opens with fragment 1549364 and not
                        // 1550499. The stock column chosen above follows it directly.
                        lcSql = StringStore.Get(1549364) + lcStockfield;
                        lcSql += StringStore.Get(1549419);
                        lcSql += StringStore.Get(1549490);
                        lcSql += StringStore.Get(1549561);
                        lcSql += StringStore.Get(1549636);
                        lcSql += StringStore.Get(1549719);
                        lcSql = lcSql + StringStore.Get(1549802) + lcBookfilter + StringStore.Get(6724);
                        lcSql += StringStore.Get(1549865);
                        lcSql += StringStore.Get(1549944);
                        lcSql += StringStore.Get(1550015);
                        lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(684);
                        // In case 1 both placeholders are followed by the text after fragment
                        // 160331, whereas cases 5 and 8 use fragment 684 there. Which trailing
                        // fragment a case uses decides what follows each bind.
                        lcSql = lcSql + Bindplaceholder(1550165, ":pExchangecode", 160331);
                        lcSql = lcSql + Bindplaceholder(1550228, ":pBooktypecode", 160331);
                        lcSql += StringStore.Get(1550293);
                        lcSql = lcSql + StringStore.Get(1550404) + tcMainstring;
                    }
                    break;
                case 5:
                    lcSql = StringStore.Get(1550499);
                    lcSql += StringStore.Get(1550578);
                    lcSql += StringStore.Get(1550659);
                    lcSql += StringStore.Get(1550740);
                    lcSql += StringStore.Get(1550811);
                    lcSql += StringStore.Get(1550912);
                    lcSql += StringStore.Get(1550993);
                    lcSql += StringStore.Get(1551090);
                    lcSql += StringStore.Get(1551203);
                    lcSql += StringStore.Get(1550015);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(684);
                    // Exchange and book type binds are placed with different leading fragments,
                    // 1550165 and 1551278, which cases 8 and 14 share.
                    lcSql = lcSql + Bindplaceholder(1550165, ":pExchangecode", 684);
                    lcSql = lcSql + Bindplaceholder(1551278, ":pBooktypecode", 684);
                    lcSql += StringStore.Get(1551343);
                    lcSql = lcSql + StringStore.Get(1550404) + tcMainstring;
                    break;
                case 6:
                    // Case 6 reuses the opening of case 1's empty-code query but stops after the
                    // firm number. It adds neither bind placeholders nor tcMainstring.
                    lcSql = StringStore.Get(1549051);
                    lcSql += StringStore.Get(1549126);
                    lcSql += StringStore.Get(1549199);
                    lcSql = lcSql + StringStore.Get(1549242) + gcFirmnumber + StringStore.Get(684);
                    break;
                case 7:
                    lcSql = StringStore.Get(1551454);
                    lcSql += StringStore.Get(1551531);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(160331);
                    lcSql = lcSql + Bindplaceholder(1551582, ":pExchangecode", 684);
                    // In this case tcMainstring follows the book type bind directly, with no
                    // fragment in between.
                    lcSql = lcSql + Bindplaceholder(1551645, ":pBooktypecode", 684) + tcMainstring;
                    break;
                case 8:
                    lcSql = StringStore.Get(1550499);
                    lcSql += StringStore.Get(1549636);
                    lcSql += StringStore.Get(1549719);
                    lcSql += StringStore.Get(1551718);
                    lcSql += StringStore.Get(1551791);
                    lcSql += StringStore.Get(1550015);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(684);
                    lcSql = lcSql + Bindplaceholder(1550165, ":pExchangecode", 684);
                    lcSql = lcSql + Bindplaceholder(1551278, ":pBooktypecode", 684);
                    lcSql += StringStore.Get(1551343);
                    lcSql = lcSql + StringStore.Get(1551852) + tcMainstring;
                    break;
                case 9:
                    lcSql = StringStore.Get(1550499);
                    lcSql += StringStore.Get(1551939);
                    lcSql += StringStore.Get(1549419);
                    lcSql += StringStore.Get(1552014);
                    lcSql += StringStore.Get(1551531);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(160331);
                    lcSql = lcSql + Bindplaceholder(1551582, ":pExchangecode", 160331);
                    lcSql = lcSql + Bindplaceholder(1550228, ":pBooktypecode", 684) + tcMainstring;
                    break;
                case 10:
                    if (!glOleclass) {
                        if (tnFullstkcode == 1) {
                            lcStockfield = StringStore.Get(1547624);
                        } else {
                            lcStockfield = StringStore.Get(1547687);
                        }
                    } else if (tnFullstkcode == -2) {
                        lcStockfield = StringStore.Get(1547624);
                    } else {
                        lcStockfield = StringStore.Get(1547687);
                    }
                    lcSubquery = StringStore.Get(1552083);
                    lcSubquery += StringStore.Get(1552160);
                    lcSubquery += StringStore.Get(1552235);
                    lcSubquery += StringStore.Get(1552314);
                    lcSubquery += StringStore.Get(1552389);
                    lcSubquery += StringStore.Get(1552500);
                    lcSubquery += StringStore.Get(1552595);
                    lcSql = StringStore.Get(1550499) + lcStockfield;
                    lcSql += StringStore.Get(1549419);
                    lcSql += StringStore.Get(1549490);
                    lcSql += StringStore.Get(1549561);
                    lcSql += StringStore.Get(1549636);
                    lcSql += StringStore.Get(1549719);
                    lcSql = lcSql + StringStore.Get(1552694) + lcSubquery + StringStore.Get(1552755);
                    lcSql += StringStore.Get(1549944);
                    lcSql += StringStore.Get(1550015);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(684);
                    lcSql = lcSql + Bindplaceholder(1550165, ":pExchangecode", 160331);
                    lcSql = lcSql + Bindplaceholder(1550228, ":pBooktypecode", 160331);
                    lcSql += StringStore.Get(1550293);
                    lcSql = lcSql + StringStore.Get(1550404) + tcMainstring;
                    break;
                case 11:
                    lcSql = StringStore.Get(1550499);
                    lcSql += StringStore.Get(1551939);
                    lcSql += StringStore.Get(1549419);
                    lcSql += StringStore.Get(1549490);
                    lcSql += StringStore.Get(1552822);
                    lcSql += StringStore.Get(1550015);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(684);
                    lcSql = lcSql + Bindplaceholder(1550165, ":pExchangecode", 684);
                    lcSql += StringStore.Get(1552899);
                    lcSql = lcSql + StringStore.Get(1553002) + tcMainstring;
                    break;
                case 12:
                    if (!glOleclass) {
                        if (tnFullstkcode == 1) {
                            lcStockfield = StringStore.Get(1547624);
                        } else {
                            lcStockfield = StringStore.Get(1547687);
                        }
                    } else if (tnFullstkcode == -2) {
                        lcStockfield = StringStore.Get(1547624);
                    } else {
                        lcStockfield = StringStore.Get(1547687);
                    }
                    // The book subquery reuses several of case 1's book filter fragments in a
                    // different order, starting from fragment 1553097.
                    lcBooksubquery = StringStore.Get(1553097);
                    lcBooksubquery += StringStore.Get(1547860);
                    lcBooksubquery += StringStore.Get(1547933);
                    lcBooksubquery += StringStore.Get(1548760);
                    lcBooksubquery += StringStore.Get(1548542);
                    lcBooksubquery += StringStore.Get(1548647);
                    lcBooksubquery += StringStore.Get(1548849);
                    lcBooksubquery += StringStore.Get(1548954);
                    lcSql = StringStore.Get(1550499) + lcStockfield;
                    lcSql += StringStore.Get(1553166);
                    lcSql += StringStore.Get(1553235);
                    lcSql += StringStore.Get(1553304);
                    lcSql += StringStore.Get(1550578);
                    lcSql += StringStore.Get(1550659);
                    lcSql = lcSql + StringStore.Get(1553377) + lcBooksubquery + StringStore.Get(1552755);
                    lcSql += StringStore.Get(1550740);
                    lcSql += StringStore.Get(1553436);
                    lcSql += StringStore.Get(1550015);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(684);
                    lcSql = lcSql + Bindplaceholder(1550165, ":pExchangecode", 160331);
                    lcSql = lcSql + Bindplaceholder(1553535, ":pBooktypecode", 684);
                    lcSql += StringStore.Get(1553002);
                    // The firm number is inserted a second time here, after fragment 1553592, so
                    // both parts of the statement are tied to the same firm.
                    lcSql = lcSql + StringStore.Get(1553592) + gcFirmnumber + StringStore.Get(684) + tcMainstring;
                    break;
                case 13:
                // Cases 13 and 15 build identical SQL with the firm number twice and no bind
                // placeholders. Neither code parameter is therefore added for them.
                case 15:
                    lcSql += StringStore.Get(1550499);
                    lcSql += StringStore.Get(1549561);
                    lcSql += StringStore.Get(1551939);
                    lcSql += StringStore.Get(1549419);
                    lcSql += StringStore.Get(1549490);
                    lcSql += StringStore.Get(1549865);
                    lcSql += StringStore.Get(1553655);
                    lcSql += StringStore.Get(1550015);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(684);
                    lcSql = lcSql + StringStore.Get(1553592) + gcFirmnumber + StringStore.Get(160331);
                    lcSql = lcSql + StringStore.Get(1551852) + tcMainstring;
                    break;
                case 14:
                    lcSql += StringStore.Get(1550499);
                    lcSql += StringStore.Get(1549636);
                    lcSql += StringStore.Get(1549719);
                    lcSql += StringStore.Get(1551718);
                    lcSql += StringStore.Get(1549802);
                    lcSql += StringStore.Get(1553732);
                    lcSql += StringStore.Get(1553835);
                    lcSql += StringStore.Get(1553918);
                    lcSql += StringStore.Get(1554017);
                    lcSql += StringStore.Get(1554132);
                    lcSql += StringStore.Get(1554243);
                    lcSql += StringStore.Get(1554362);
                    lcSql += StringStore.Get(1554457);
                    lcSql += StringStore.Get(1554536);
                    lcSql += StringStore.Get(1554647);
                    lcSql += StringStore.Get(1550015);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(684);
                    lcSql = lcSql + Bindplaceholder(1550165, ":pExchangecode", 684);
                    lcSql = lcSql + Bindplaceholder(1551278, ":pBooktypecode", 684);
                    // Here the firm number appears a second time after the two binds, behind
                    // fragment 1554748.
                    lcSql = lcSql + StringStore.Get(1554748) + gcFirmnumber + StringStore.Get(160331);
                    lcSql = lcSql + StringStore.Get(1551852) + tcMainstring;
                    break;
                case 16:
                    lcSql = StringStore.Get(1550499);
                    lcSql += StringStore.Get(1554815);
                    lcSql += StringStore.Get(1551531);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(160331);
                    // Cases 16 and 19 bind only the exchange code. tcMainstring comes before the
                    // closing fragments 309914 and 1554896, so caller text lands inside the
                    // statement, not at its end.
                    lcSql = lcSql + Bindplaceholder(1551582, ":pExchangecode", 684) + tcMainstring;
                    lcSql += StringStore.Get(309914);
                    lcSql += StringStore.Get(1554896);
                    break;
                case 17:
                    lcSql = StringStore.Get(1550499);
                    lcSql += StringStore.Get(1554815);
                    lcSql += StringStore.Get(1551531);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(160331);
                    lcSql = lcSql + Bindplaceholder(1551582, ":pExchangecode", 160331);
                    lcSql = lcSql + Bindplaceholder(1550228, ":pBooktypecode", 684);
                    // Cases 17 and 18 bind both codes and then append fragment 6724 before
                    // tcMainstring. They differ from each other in their opening fragments and in
                    // the final fragment 1555109.
                    lcSql = lcSql + StringStore.Get(6724) + tcMainstring;
                    lcSql += StringStore.Get(309914);
                    lcSql += StringStore.Get(1554896);
                    break;
                case 18:
                    lcSql = StringStore.Get(1554945);
                    lcSql += StringStore.Get(1555020);
                    lcSql += StringStore.Get(1551531);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(160331);
                    lcSql = lcSql + Bindplaceholder(1551582, ":pExchangecode", 160331);
                    lcSql = lcSql + Bindplaceholder(1550228, ":pBooktypecode", 684);
                    lcSql = lcSql + StringStore.Get(6724) + tcMainstring;
                    lcSql += StringStore.Get(309914);
                    lcSql += StringStore.Get(1555109);
                    break;
                case 19:
                    lcSql = StringStore.Get(1550499);
                    lcSql += StringStore.Get(1555156);
                    lcSql += StringStore.Get(1555235);
                    lcSql += StringStore.Get(1551531);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(160331);
                    lcSql = lcSql + Bindplaceholder(1551582, ":pExchangecode", 684) + tcMainstring;
                    lcSql += StringStore.Get(309914);
                    lcSql += StringStore.Get(1554896);
                    break;
                case 20:
                    lcSql = StringStore.Get(1550499);
                    lcSql += StringStore.Get(414177);
                    lcSql += StringStore.Get(1555156);
                    lcSql += StringStore.Get(1555235);
                    lcSql += StringStore.Get(1551531);
                    // Case 20 has no bind placeholders. Its only caller-supplied inputs are
                    // gcFirmnumber and tcMainstring.
                    lcSql += StringStore.Get(798341);
                    lcSql += StringStore.Get(1555312);
                    lcSql += StringStore.Get(1553002);
                    lcSql = lcSql + StringStore.Get(1550098) + gcFirmnumber + StringStore.Get(684) + tcMainstring;
                    lcSql += StringStore.Get(309914);
                    lcSql += StringStore.Get(1554896);
                    break;
                }
                // The adapter is kept in the field moDataadapter, replacing whatever the previous
                // call left there.
                moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, gcConn);
                // With BindByName set, ODP.NET matches parameters by name rather than by position.
                // Each placeholder is therefore filled by one named parameter, however many times
                // or in whatever order the codes appear.
                moDataadapter.SelectCommand.BindByName = true;
                // Parameters are added only when the finished SQL contains the placeholder, so the
                // list matches the chosen case. Case 11, for instance, gets only pExchangecode,
                // and cases 6, 13, 15 and 20 get none.
                if (lcSql.Contains(":pExchangecode")) moDataadapter.SelectCommand.Parameters.Add("pExchangecode", tcExchangecode);
                if (lcSql.Contains(":pBooktypecode")) moDataadapter.SelectCommand.Parameters.Add("pBooktypecode", tcBooktypecode);
                moDataadapter.Fill(loTable);
                // Success also writes gcErrormessage, as fragment 689 followed by the row count. A
                // query returning no rows ends with "0".
                gcErrormessage = StringStore.Get(689) + loTable.Rows.Count.ToString();
                loResult = loTable;
            } catch (System.Exception ex) {
                lnLine = 0;
                // A line number is pulled from the stack trace only when the pattern from fragment
                // 696 matches at a position after the start. Otherwise lnLine stays 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, StringStore.Get(696))) {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, StringStore.Get(696)).Index > 0) {
                        // The digits are read from six characters past the first occurrence of
                        // fragment 707. If no leading digits are found, TryParse sets lnLine to 0.
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(StringStore.Get(707), 0) + 6), @"^\d+").Value, out lnLine);
                    }
                }
                // The method name comes from reflection, so the message names this method without
                // hard-coding it.
                gcErrormessage = StringStore.Get(720) + ex.Message + System.Environment.NewLine + StringStore.Get(767) + System.Reflection.MethodBase.GetCurrentMethod().Name + StringStore.Get(786) + lnLine;
                // Closing here means a failed query also causes later calls to return null at the
                // connection check, until the connection is reopened.
                if (gcConn.State == System.Data.ConnectionState.Open) {
                    gcConn.Close();
                }
                // The log receives the SQL as built up to the failure, which may be empty if the
                // exception came before the switch. The user id and login IP address are passed
                // joined into one string.
                WriteToErrorLog(StringStore.Get(1555415), ex.StackTrace, gcErrormessage, gcFirmnumber, gcUserid + gcLoginipaddress, lcSql);
                loResult = null;
            }
            // This is the single exit after the guards: the filled table on success, or null after
            // an exception.
            return loResult;
        }
    }
}
