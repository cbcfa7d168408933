/*
 * Builds one Oracle query from a numeric selection mode, runs it, and returns the rows as a
 * DataTable. Every outcome is reported through the gcErrormessage field of the passed
 * Velmera.branomex object. The SQL text is made only from fragments fetched by numeric key from
 * app_messageDictionary. First a filter string is built from the exchange code, book type code,
 * settlement number and transaction date. Then a switch on the selection value picks a query body,
 * and the filter is spliced into it. The passed object also supplies gcConn, gcFirmnumber and
 * gcFinancialyear, and it keeps the adapter in moDataadapter; failures return null after setting
 * gcErrormessage.
 */
namespace AldeRia
{
    using System;
    using System.Data;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using Oracle.ManagedDataAccess.Client;

    public partial class branomex
    {
        /// <summary>
        /// Returns the filled table on success, or null after writing a reason into
        /// loVelmera.gcErrormessage. tnAngleselection picks both the filter clauses and the query
        /// body. tnDatasessionid is used only in the book type lookup made after an empty result.
        /// tnSettlement is used only by selections 5 and 10 and in one error message. Callers
        /// should check for null and then read gcErrormessage, because every path overwrites it,
        /// including success.
        /// </summary>
        public DataTable getSettlementmaster(int tnDatasessionid, int tnAngleselection, string tcExchangecode, string tcBooktypecode, int tnSettlement, DateTime tdTransactiondate, Velmera.branomex loVelmera)
        {
            // A 32-bit process on a 64-bit operating system is rejected before any query work
            // starts. This check sits outside the try block, so it neither logs nor touches
            // gcConn. It only stores message 205 and returns null.
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                loVelmera.gcErrormessage = MyProject.Application.app_messageDictionary.getmessgae(205);
                return null;
            }
            // Declared outside the try block so the catch block can pass the SQL text to
            // WriteToErrorLog. That text may be only partly built, or still empty, if the
            // exception happens early.
            string cmdText = string.Empty;
            DataTable table;
            DataTable booktypeTable;
            try
            {
                table = new DataTable();
                // Doubles each single quote so the value can sit inside a quoted SQL literal; for
                // example A'B becomes A''B. A null code stays null here. The emptiness tests below
                // use the raw parameters, not these copies.
                string exchangecodeSql = tcExchangecode == null ? null : tcExchangecode.Replace("'", "''");
                string booktypecodeSql = tcBooktypecode == null ? null : tcBooktypecode.Replace("'", "''");
                string filterSql = string.Empty;
                // Only an empty string skips the exchange clause. A null code is not equal to
                // string.Empty, so its wrapper fragments are still appended with nothing between
                // them, because concatenating a null string adds no text.
                if (tcExchangecode != string.Empty)
                {
                    filterSql = MyProject.Application.app_messageDictionary.getmessgae(1795123) + exchangecodeSql + MyProject.Application.app_messageDictionary.getmessgae(684);
                }
                if (tcBooktypecode != string.Empty)
                {
                    // Selection 7 with a book type code equal to fragment 1795168 wraps the
                    // escaped code in fragments 1795173 and 1795222. Every other case uses 1795281
                    // and 684. The comparison uses the unescaped parameter.
                    if ((tnAngleselection == 7) && (tcBooktypecode == MyProject.Application.app_messageDictionary.getmessgae(1795168)))
                    {
                        filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795173) + booktypecodeSql + MyProject.Application.app_messageDictionary.getmessgae(1795222);
                    }
                    else
                    {
                        filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795281) + booktypecodeSql + MyProject.Application.app_messageDictionary.getmessgae(684);
                    }
                }
                // Selection 10 needs both codes. This is checked before any further filter work,
                // and gcConn is closed if it is open before null is returned. A negative selection
                // such as -10 is not caught here, even though the switch below treats it as 10.
                if (((tcExchangecode == string.Empty) || (tcBooktypecode == string.Empty)) && (tnAngleselection == 10))
                {
                    loVelmera.gcErrormessage = MyProject.Application.app_messageDictionary.getmessgae(1795328);
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // Thirteen selection values get date or settlement clauses appended to the filter.
                // Selections 1, 2, 3, 4 and 10, and all negative values, skip this block, so their
                // filter holds at most the two code clauses.
                if ((tnAngleselection == 5) || (tnAngleselection == 6) || (tnAngleselection == 7) || (tnAngleselection == 8) || (tnAngleselection == 9) || (tnAngleselection == 99) || (tnAngleselection == 11) || (tnAngleselection == 60) || (tnAngleselection == 88) || (tnAngleselection == 89) || (tnAngleselection == 98) || (tnAngleselection == 509) || (tnAngleselection == 61))
                {
                    // Selection 5 adds only a settlement clause, and only when both codes are
                    // present; no date clause is added. For example, with tnSettlement 12 the
                    // filter gains fragment 1795449, then "12", then fragment 6724. String.Concat
                    // over an object array calls ToString on the integer.
                    if (tnAngleselection == 5)
                    {
                        if ((tcExchangecode != string.Empty) && (tcBooktypecode != string.Empty))
                        {
                            filterSql = string.Concat(new object[] { filterSql, MyProject.Application.app_messageDictionary.getmessgae(1795449), tnSettlement, MyProject.Application.app_messageDictionary.getmessgae(6724) });
                        }
                    }
                    else
                    {
                        // With both codes present, every selection in the set except 5 gets a pair
                        // of date clauses. Each pair is the transaction date formatted with the
                        // pattern under key 7132 and wrapped in fragment 1795488 or 1795551, each
                        // closed by 7153.
                        if ((tcExchangecode != string.Empty) && (tcBooktypecode != string.Empty))
                        {
                            filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795488) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                            filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795551) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                        }
                        // These eight selections append their date clauses whether or not the
                        // codes were supplied. That is why they are exempt from the missing-code
                        // check below.
                        if ((tnAngleselection == 9) || (tnAngleselection == 99) || (tnAngleselection == 11) || (tnAngleselection == 88) || (tnAngleselection == 89) || (tnAngleselection == 98) || (tnAngleselection == 509) || (tnAngleselection == 61))
                        {
                            // Selection 11 appends two dated clauses under keys 1796044 and
                            // 1795551 and a fixed fragment, 1796111. It then appends a third dated
                            // clause closed by 1796265 instead of 7153.
                            if (tnAngleselection == 11)
                            {
                                filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1796044) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                                filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795551) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                                filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1796111);
                                filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1796214) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(1796265);
                            }
                            else if (tnAngleselection == 61)
                            {
                                // Selection 61 appends the same two dated clauses as the
                                // both-codes step above. It adds nothing else, so it needs no
                                // codes to have a date condition.
                                filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795488) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                                filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795551) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                            }
                            else
                            {
                                // Selections 9, 99, 88, 89, 98 and 509 get exactly the same filter
                                // text as selection 11. Their results differ only through the
                                // query bodies chosen in the switch below.
                                filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1796044) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                                filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795551) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                                filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1796111);
                                filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1796214) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(1796265);
                            }
                        }
                        else if (tnAngleselection == 7)
                        {
                            // Selection 7 appends fixed fragment 1795614 and then the standard
                            // pair of dated clauses. Any book type clause built earlier by the
                            // special selection 7 rule stays ahead of these.
                            filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795614);
                            filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795488) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                            filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795551) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                        }
                        else
                        {
                            // Only selections 6, 8 and 60 reach this branch. Each appends fixed
                            // fragment 1795834 and then the standard pair of dated clauses.
                            filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795834);
                            filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795488) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                            filterSql = filterSql + MyProject.Application.app_messageDictionary.getmessgae(1795551) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132)) + MyProject.Application.app_messageDictionary.getmessgae(7153);
                        }
                    }
                    // Of the thirteen values in the set, only 5, 6 and 60 are not excluded here.
                    // So those three are the ones that fail when either code is empty. The filter
                    // just built for them is discarded, and gcConn is closed if it is open.
                    if (((tcExchangecode == string.Empty) || (tcBooktypecode == string.Empty)) && (tnAngleselection != 7) && (tnAngleselection != 8) && (tnAngleselection != 9) && (tnAngleselection != 99) && (tnAngleselection != 11) && (tnAngleselection != 88) && (tnAngleselection != 89) && (tnAngleselection != 98) && (tnAngleselection != 509) && (tnAngleselection != 61))
                    {
                        loVelmera.gcErrormessage = MyProject.Application.app_messageDictionary.getmessgae(1795328);
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // The switch uses the absolute value, so a negative selection gets the same query
                // body as its positive value while having skipped the validation above. A value
                // that matches no case leaves cmdText empty. Math.Abs throws OverflowException for
                // int.MinValue, which lands in the catch block.
                switch (Math.Abs(tnAngleselection))
                {
                    // Selection 1 uses a shorter body that contains no firm number. The filter is
                    // appended right after fragment 1797244, and the text ends with 1797275
                    // instead of the four closing fragments the other cases share.
                    case 1:
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796302);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796383);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796456);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796533);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796608);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796673);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796742);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796811);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796908);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797005);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797118);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797205);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797244) + filterSql;
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797275);
                        break;

                    // Eleven selections share one query body. Their differences come only from the
                    // filter built above and from whether fragment 1797275 is added at the end.
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 11:
                    case 60:
                    case 61:
                    {
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797332);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797405);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797486);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797579);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796456);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797692);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797769);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797832);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796673);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796742);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797921);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798010);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798103);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798192);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798285);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798378);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798467);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798548);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798629);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798710);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798791);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798872);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798941);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799050);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799147);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799244);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799329);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796811);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796908);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797005);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797118);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799418);
                        // The firm number from the passed object is placed between fragments
                        // 1799493 and 684, followed by the filter and fragment 6724. String.Concat
                        // over a string array treats a null element as empty text.
                        cmdText = string.Concat(new string[] { cmdText, MyProject.Application.app_messageDictionary.getmessgae(1799493), loVelmera.gcFirmnumber, MyProject.Application.app_messageDictionary.getmessgae(684), filterSql, MyProject.Application.app_messageDictionary.getmessgae(6724) });
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799554);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799653);
                        // Selection 11 is the only member of this group that leaves out fragment
                        // 1797275 before the shared closing fragments.
                        if (tnAngleselection != 11)
                        {
                            cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797275);
                        }
                        // These four closing fragments end the text for every case except 1.
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(310823);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799736);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799783);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799832);
                        break;
                    }
                    // Selection 10 uses the same body as the shared group. The group's conditional
                    // 1797275 is replaced by a settlement clause at the marked step, so the
                    // validation above makes sure both codes are in the filter first.
                    case 10:
                    {
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797332);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797405);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797486);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797579);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796456);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797692);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797769);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797832);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796673);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796742);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797921);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798010);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798103);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798192);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798285);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798378);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798467);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798548);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798629);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798710);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798791);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798872);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798941);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799050);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799147);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799244);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799329);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796811);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796908);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797005);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797118);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799418);
                        cmdText = string.Concat(new string[] { cmdText, MyProject.Application.app_messageDictionary.getmessgae(1799493), loVelmera.gcFirmnumber, MyProject.Application.app_messageDictionary.getmessgae(684), filterSql, MyProject.Application.app_messageDictionary.getmessgae(6724) });
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799554);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799653);
                        // The settlement number goes in between fragments 1801844 and 6724. For
                        // example, with tnSettlement 12 the text gains 1801844, then "12", then
                        // 6724.
                        cmdText = string.Concat(new object[] { cmdText, MyProject.Application.app_messageDictionary.getmessgae(1801844), tnSettlement, MyProject.Application.app_messageDictionary.getmessgae(6724) });
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(310823);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799736);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799783);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799832);
                        break;
                    }
                    // Selection 88 starts with fragments 156540 and 1796383 before the shared
                    // body. It uses 1800823 where the shared group uses 1799418, and it adds five
                    // more fragments after the firm and filter section.
                    case 88:
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(156540);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796383);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797405);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797486);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797579);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796456);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797692);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797769);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797832);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796673);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796742);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797921);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798010);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798103);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798192);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798285);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798378);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798467);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798548);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798629);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798710);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798791);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798872);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798941);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799050);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799147);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799244);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799329);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796811);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796908);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797005);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797118);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1800823);
                        cmdText = string.Concat(new string[] { cmdText, MyProject.Application.app_messageDictionary.getmessgae(1799493), loVelmera.gcFirmnumber, MyProject.Application.app_messageDictionary.getmessgae(684), filterSql, MyProject.Application.app_messageDictionary.getmessgae(6724) });
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799554);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799653);
                        // These five fragments are unique to selection 88 and come before the
                        // shared closing fragments.
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1800922);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1801015);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1801100);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1801183);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1801260);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(310823);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799736);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799783);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799832);
                        break;

                    // Selection 89 is the shared body with a single extra fragment, 1801548, in
                    // place of the group's conditional 1797275.
                    case 89:
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797332);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797405);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797486);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797579);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796456);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797692);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797769);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797832);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796673);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796742);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797921);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798010);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798103);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798192);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798285);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798378);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798467);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798548);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798629);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798710);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798791);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798872);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798941);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799050);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799147);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799244);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799329);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796811);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796908);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797005);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797118);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799418);
                        cmdText = string.Concat(new string[] { cmdText, MyProject.Application.app_messageDictionary.getmessgae(1799493), loVelmera.gcFirmnumber, MyProject.Application.app_messageDictionary.getmessgae(684), filterSql, MyProject.Application.app_messageDictionary.getmessgae(6724) });
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799554);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799653);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1801548);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(310823);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799736);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799783);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799832);
                        break;

                    // Selection 98 inserts fragment 1799871 into the shared body and uses 1800005
                    // before the firm section. Its tail, 1800169 through 1800576, replaces the
                    // 1799554 and 1799653 pair. It also adds the financial year.
                    case 98:
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797332);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797405);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797486);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797579);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796456);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797692);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797769);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797832);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796673);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796742);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797921);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798010);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798103);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798192);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798285);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798378);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798467);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798548);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798629);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798710);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798791);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798872);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798941);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799050);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799147);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799244);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799329);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799871);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796811);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796908);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797005);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797118);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1800005);
                        cmdText = string.Concat(new string[] { cmdText, MyProject.Application.app_messageDictionary.getmessgae(1799493), loVelmera.gcFirmnumber, MyProject.Application.app_messageDictionary.getmessgae(684), filterSql, MyProject.Application.app_messageDictionary.getmessgae(6724) });
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1800169);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1800276);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1800367);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1800432);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1800576);
                        // gcFinancialyear from the passed object is spliced in as raw text between
                        // fragments 1800720 and 684. Of all the switch cases, only selection 98
                        // reads this field.
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1800720) + loVelmera.gcFinancialyear + MyProject.Application.app_messageDictionary.getmessgae(684);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(310823);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799736);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799783);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799832);
                        break;

                    // Selection 99 adds nine fragments after the shared body, from 1801895 to
                    // 1802919, and uses 1803042 before the firm section. It adds four more after
                    // it, from 1803180 to 1803543, and then ends with 1797275.
                    case 99:
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797332);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797405);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797486);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797579);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796456);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797692);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797769);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797832);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796673);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796742);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797921);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798010);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798103);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798192);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798285);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798378);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798467);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798548);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798629);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798710);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798791);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798872);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798941);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799050);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799147);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799244);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799329);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1801895);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1802010);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1802146);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1802265);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1802405);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1802541);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1802652);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1802775);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1802919);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796811);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796908);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797005);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797118);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1803042);
                        cmdText = string.Concat(new string[] { cmdText, MyProject.Application.app_messageDictionary.getmessgae(1799493), loVelmera.gcFirmnumber, MyProject.Application.app_messageDictionary.getmessgae(684), filterSql, MyProject.Application.app_messageDictionary.getmessgae(6724) });
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799554);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799653);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1803180);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1803303);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1803418);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1803543);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797275);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(310823);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799736);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799783);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799832);
                        break;

                    // Selection 509 has the shared body, but the filter is placed after fragment
                    // 1797244 with no firm number, as in selection 1. After the filter it takes
                    // the shared group's tail.
                    case 509:
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797332);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797405);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797486);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797579);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796456);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797692);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797769);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797832);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796673);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796742);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797921);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798010);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798103);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798192);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798285);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798378);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798467);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798548);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798629);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798710);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798791);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798872);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1798941);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799050);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799147);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799244);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799329);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796811);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1796908);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797005);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797118);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799418);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797244) + filterSql + MyProject.Application.app_messageDictionary.getmessgae(6724);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799554);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799653);
                        if (tnAngleselection != 11)
                        {
                            cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1797275);
                        }
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(310823);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799736);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799783);
                        cmdText = cmdText + MyProject.Application.app_messageDictionary.getmessgae(1799832);
                        break;
                }
                // The adapter is stored on the passed object, replacing any earlier one, so
                // callers can read it after this call. OracleDataAdapter.Fill opens a closed
                // connection and closes it again afterwards, but it leaves an already open
                // connection open.
                loVelmera.moDataadapter = new OracleDataAdapter(cmdText, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(table);
                // An empty result counts as a failure for every selection except 60. Selection 60
                // returns the empty table with the usual row count message. A negative -60 is not
                // excluded by this test.
                if ((table.Rows.Count == 0) && (tnAngleselection != 60))
                {
                    // When both codes were given, the book type is looked up so the message can
                    // show its stored value instead of the raw code.
                    if ((tcExchangecode != string.Empty) && (tcBooktypecode != string.Empty))
                    {
                        // The lookup gets a filter made from the escaped book type code wrapped in
                        // fragments 1803673 and 684. It also gets the fixed fragments 1803650 and
                        // 813670, an empty string and the numbers 1 and 1.
                        booktypeTable = this.getbooktypelookup(1, tnDatasessionid, MyProject.Application.app_messageDictionary.getmessgae(1803650), MyProject.Application.app_messageDictionary.getmessgae(1803673) + booktypecodeSql + MyProject.Application.app_messageDictionary.getmessgae(684), "", MyProject.Application.app_messageDictionary.getmessgae(813670), 1, loVelmera);
                        // The lookup reports its outcome through the same gcErrormessage field.
                        // Unless that text starts with fragment 1592816, the lookup's message is
                        // kept as the reason, gcConn is closed if it is open, and null is
                        // returned.
                        if (!loVelmera.gcErrormessage.StartsWith(MyProject.Application.app_messageDictionary.getmessgae(1592816)))
                        {
                            if (loVelmera.gcConn.State == ConnectionState.Open)
                            {
                                loVelmera.gcConn.Close();
                            }
                            return null;
                        }
                        // For selection 6 or -6, the message includes the transaction date through
                        // the default DateTime.ToString, whose format depends on the current
                        // culture. For every other selection, it includes the settlement number.
                        if (Math.Abs(tnAngleselection) == 6)
                        {
                            // The book type text is the value in column 1803746 of the first
                            // lookup row, or the raw tcBooktypecode when the lookup returned no
                            // rows. Convert.ToString turns a DBNull cell into an empty string
                            // before Trim.
                            loVelmera.gcErrormessage = MyProject.Application.app_messageDictionary.getmessgae(1536606) + tcExchangecode + MyProject.Application.app_messageDictionary.getmessgae(6724) + Convert.ToString(booktypeTable.Rows.Count > 0 ? booktypeTable.Rows[0][MyProject.Application.app_messageDictionary.getmessgae(1803746)] : tcBooktypecode).Trim() + MyProject.Application.app_messageDictionary.getmessgae(6724) + tdTransactiondate.ToString() + MyProject.Application.app_messageDictionary.getmessgae(1803765);
                        }
                        else
                        {
                            // The same layout as the selection 6 message, with tnSettlement in
                            // place of the date. String.Concat over an object array formats the
                            // integer with ToString.
                            loVelmera.gcErrormessage = string.Concat(new object[] { MyProject.Application.app_messageDictionary.getmessgae(1536606), tcExchangecode, MyProject.Application.app_messageDictionary.getmessgae(6724), Convert.ToString(booktypeTable.Rows.Count > 0 ? booktypeTable.Rows[0][MyProject.Application.app_messageDictionary.getmessgae(1803746)] : tcBooktypecode).Trim(), MyProject.Application.app_messageDictionary.getmessgae(6724), tnSettlement, MyProject.Application.app_messageDictionary.getmessgae(1803765) });
                        }
                        // This return leaves gcErrormessage holding the not-found text built just
                        // above.
                        return null;
                    }
                    // This path is reached when a code was missing. For selections 9, 88 and 89,
                    // the message adds the transaction date formatted with the pattern under key
                    // 7132. Every other selection gets fragment 1803984 on its own.
                    if ((tnAngleselection == 9) || (tnAngleselection == 88) || (tnAngleselection == 89))
                    {
                        loVelmera.gcErrormessage = MyProject.Application.app_messageDictionary.getmessgae(1803840) + tdTransactiondate.ToString(MyProject.Application.app_messageDictionary.getmessgae(7132));
                    }
                    else
                    {
                        loVelmera.gcErrormessage = MyProject.Application.app_messageDictionary.getmessgae(1803984);
                    }
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // On success, gcErrormessage is set to fragment 689 followed by the row count. For
                // example, three rows give fragment 689 followed by "3". Callers can therefore not
                // treat a non-empty message as an error.
                loVelmera.gcErrormessage = MyProject.Application.app_messageDictionary.getmessgae(689) + table.Rows.Count.ToString();
                return table;
            }
            catch (Exception ex)
            {
                // Stays 0 unless a line number is found in the stack trace. int.TryParse also
                // writes 0 when the parse fails.
                int lnLinenumber = 0;
                // A line number is looked for only when pattern 696 matches the stack trace
                // somewhere after its first character. A match at index 0 is ignored.
                if (Regex.IsMatch(ex.StackTrace, MyProject.Application.app_messageDictionary.getmessgae(696)) && (Regex.Match(ex.StackTrace, MyProject.Application.app_messageDictionary.getmessgae(696)).Index > 0))
                {
                    // Reading starts six characters past the first place fragment 707 appears, and
                    // the leading digits there are taken. For example, if the text at that point
                    // starts with 42, lnLinenumber becomes 42; if it starts with no digit, the
                    // value stays 0.
                    int.TryParse(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(MyProject.Application.app_messageDictionary.getmessgae(707), 0) + 6), @"^\d+").Value, out lnLinenumber);
                }
                // The message combines the exception text, a new line, the current method name
                // from reflection and the line number found above, with fixed fragments between
                // them.
                loVelmera.gcErrormessage = string.Concat(new object[] { MyProject.Application.app_messageDictionary.getmessgae(720), ex.Message, Environment.NewLine, MyProject.Application.app_messageDictionary.getmessgae(767), MethodBase.GetCurrentMethod().Name, MyProject.Application.app_messageDictionary.getmessgae(786), lnLinenumber });
                // The error log entry receives the stack trace, the message just built, the firm
                // number, fragment 6724, and cmdText as it stood when the exception was thrown.
                loVelmera.WriteToErrorLog(MyProject.Application.app_messageDictionary.getmessgae(1804126), ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, MyProject.Application.app_messageDictionary.getmessgae(6724), cmdText);
                // The connection is closed only if it is still open, for example when the failure
                // came from the fill or from the lookup after an empty result. Null is then
                // returned with the error message in place.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }
    }
}
