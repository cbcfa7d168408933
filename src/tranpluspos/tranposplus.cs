/*
 * Builds and runs one Oracle query that lists option contracts (buy_sell 'C' or 'P') with their
 * summed position quantity for the current firm. The method first checks the connection and
 * process bitness. It then assembles client, dealer and cross-dealer filter fragments from its
 * arguments and from state on loVelmera, splices them into the SQL text, and fills a DataTable
 * through an adapter kept on that object. Error paths and empty results write
 * loVelmera.gcErrormessage and return null. A filled table is returned with gcConn left open, and
 * the caller must open gcConn beforehand.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using System.Diagnostics;

namespace tranpluspos
{
   public partial class tranposplus
    {
        /// <summary>
        /// tcContractsettlementfilter, tcCashsettlementfilter and tcFosettlementfilter are placed
        /// into the SQL text as written, without quoting. tnAngleselection values 5, 6 and 7 narrow
        /// the result to nonzero, positive or negative quantities; any other value returns every
        /// row.
        /// </summary>
        public DataTable Contractdetails(int tnAngleselection, string tcClientfilter, string tcContractsettlementfilter, Velmera.branomex loVelmera, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname, string tcCashsettlementfilter, string tcFosettlementfilter)
        {
            string lcCommand = string.Empty;
            string lcMergeclient;
            DataTable loDatatable = new System.Data.DataTable();
            string lcSubfilter, lcTranbranchcode;
            int loWin32x;

            try
            {
                // This is the only error path that appends to gcErrormessage instead of
                // overwriting it, and it does not close the connection, since the connection is
                // not open.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = loVelmera.gcErrormessage + "error while opening connection";
                    return default(DataTable);
                }
                // A 32-bit process on a 64-bit OS is rejected before any SQL is built, and the
                // message tells the user which project settings to change.
                if (System.Environment.Is64BitOperatingSystem == true)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Please Set Project properties as Any Cpu and uncheck Prefer 32 bit and run again.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                            loVelmera.gcConn.Close();
                        return default(DataTable);
                    }
                }

                // This filter is mandatory because it is spliced directly after a bare " and " in
                // the orders subquery.
                if (string.IsNullOrEmpty(tcContractsettlementfilter))
                {
                    loVelmera.gcErrormessage = "Please Input Date Expiry";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return default(DataTable);
                }
                lcMergeclient = string.Empty;
                // A null tcClientfilter throws here and is reported through the catch block. Each
                // "~" becomes "','", so an input "A~B" inside a quoted IN list yields 'A','B'.
                if (tcClientfilter.Trim() != string.Empty)
                {
                    lcMergeclient = lcMergeclient + " and a.cancelyn = 0 " + tcClientfilter.Replace("~", "','") + " ";
                }
                // Both ends of the range must be present, or no client-code range is added.
                // Embedded quotes are doubled so the values stay inside their SQL literals.
                if (!string.IsNullOrEmpty(tcStartclientcode))
                {
                    if (!string.IsNullOrEmpty(tcEndclientcode))
                    {
                        lcMergeclient = lcMergeclient + " and client_code between '" + tcStartclientcode.Replace("'", "''") + "' and '" + tcEndclientcode.Replace("'", "''") + "'";
                    }
                }
                if (!string.IsNullOrEmpty(tcStartclientname))
                {
                    if (!string.IsNullOrEmpty(tcEndclientname))
                    {
                        lcMergeclient = lcMergeclient + " and client_name  between '" + tcStartclientname.Replace("'", "''") + "' and '" + tcEndclientname.Replace("'", "''") + "'";
                    }
                }


                loDatatable = new DataTable();
                lcSubfilter = "";
                lcTranbranchcode = "";

                // Only branch ids starting with "B", other than "BD", get dealer restrictions;
                // every other branch leaves both dealer fragments empty. An empty gcBranchid makes
                // Substring throw, which lands in the catch block.
                if (loVelmera.gcBranchid.Substring(0, 1) == "B")
                {
                    if (loVelmera.gcBranchid != "BD")
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            // The loop builds an IN list from gaSubbranchho and stops at the first
                            // blank entry after the current one. For example, {"X","Y",""} gives "
                            // and a.dealer in ('X','Y' )": 'X' gets a comma because "Y" is not
                            // blank, then 'Y' is closed because the next entry is blank.
                            lcSubfilter = " and a.dealer in (";
                            for (loWin32x = 0; loWin32x <= loVelmera.gaSubbranchho.Length - 1; loWin32x++)
                            {
                                lcSubfilter = lcSubfilter + "'" + loVelmera.gaSubbranchho[loWin32x] + "'";
                                if (loWin32x + 1 <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if (loVelmera.gaSubbranchho[loWin32x + 1].Trim() != string.Empty)
                                    {
                                        lcSubfilter = lcSubfilter + ",";
                                    }
                                    else
                                    {
                                        lcSubfilter = lcSubfilter + " )";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcSubfilter = lcSubfilter + " )";
                                }
                            }
                            // Any one of these eight flags builds a second IN list, this time from
                            // gaSubbranchcode. It is appended alongside lcSubfilter, so both
                            // restrictions apply together.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 || loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 || loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                {
                                    lcTranbranchcode = lcTranbranchcode + " and a.dealer in (";
                                    for (loWin32x = 0; loWin32x <= loVelmera.gaSubbranchcode.Length - 1; loWin32x++)
                                    {
                                        // Every branch of this chain appends the same quoted
                                        // entry, so which flag is set does not change the list
                                        // itself.
                                        if (loVelmera.gnFamilyfilter == 1)
                                        {
                                            lcTranbranchcode = lcTranbranchcode + "'" + loVelmera.gaSubbranchcode[loWin32x] + "'";
                                        }
                                        else if (loVelmera.gnSubFamilyfilter == 1)
                                        {
                                            lcTranbranchcode = lcTranbranchcode + "'" + loVelmera.gaSubbranchcode[loWin32x] + "'";
                                        }
                                        else if (loVelmera.gnDealerfilter == 1)
                                        {
                                            lcTranbranchcode = lcTranbranchcode + "'" + loVelmera.gaSubbranchcode[loWin32x] + "'";
                                        }
                                        else if (loVelmera.gnCurDealerfilter == 1)
                                        {
                                            lcTranbranchcode = lcTranbranchcode + "'" + loVelmera.gaSubbranchcode[loWin32x] + "'";
                                        }
                                        else if (loVelmera.gnCrossdealerfilter == 1)
                                        {
                                            lcTranbranchcode = lcTranbranchcode + "'" + loVelmera.gaSubbranchcode[loWin32x] + "'";
                                        }
                                        else if (loVelmera.gnTeamleaderfilter == 1)
                                        {
                                            lcTranbranchcode = lcTranbranchcode + "'" + loVelmera.gaSubbranchcode[loWin32x] + "'";
                                        }
                                        else if (loVelmera.gnIntroducerfilter == 1)
                                        {
                                            lcTranbranchcode = lcTranbranchcode + "'" + loVelmera.gaSubbranchcode[loWin32x] + "'";
                                        }
                                        else
                                        {
                                            lcTranbranchcode = lcTranbranchcode + "'" + loVelmera.gaSubbranchcode[loWin32x] + "'";
                                        }

                                        if (loWin32x + 1 <= loVelmera.gaSubbranchcode.Length - 1)
                                        {
                                            if (loVelmera.gaSubbranchcode[loWin32x + 1].Trim() != string.Empty)
                                            {
                                                lcTranbranchcode = lcTranbranchcode + ",";
                                            }
                                            else
                                            {
                                                lcTranbranchcode = lcTranbranchcode + " )";
                                                // Substring(5) drops the leading " and " so the list
                                                // can be wrapped. With the cross-dealer flag, ('X')
                                                // becomes " and (a.dealer in ('X' ) or a.crossdealer
                                                // in ('X' ))", matching either column.
                                                if (loVelmera.gnCrossdealerfilter == 1) lcTranbranchcode = " and (" + lcTranbranchcode.Substring(5) + " or " + lcTranbranchcode.Substring(5).Replace("a.dealer", "a.crossdealer") + ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcTranbranchcode = lcTranbranchcode + " )";
                                            if (loVelmera.gnCrossdealerfilter == 1) lcTranbranchcode = " and (" + lcTranbranchcode.Substring(5) + " or " + lcTranbranchcode.Substring(5).Replace("a.dealer", "a.crossdealer") + ")";
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1, the dealer is restricted to the single value
                            // gcBranchcode.
                            lcSubfilter = " and a.dealer =  '" + loVelmera.gcBranchcode + "'";
                        }
                    }
                }
                lcCommand = string.Empty;
                // The outer select renames the generic segment1 to segment7 columns to the names
                // callers read.
                lcCommand = " select segment1 as instrument_code, segment2 as expiry_date,";
                lcCommand = lcCommand + " segment3 as strike_price, segment4 as dest_client_code,";
                lcCommand = lcCommand + " segment5 as buy_sell, segment6 as branch_id,";
                lcCommand = lcCommand + " segment7 as franchisee_id, qty ";
                lcCommand = lcCommand + "FROM ";
                lcCommand = lcCommand + " (SELECT  B.segment1, B.segment2, B.segment3, B.Segment4, B.segment5, B.segment6,";
                // Keys from B that have no positionbal row produce a null sum, and decode turns
                // that into 0.
                lcCommand = lcCommand + " B.segment7, decode(Sum(a.qty_bl),null,0,Sum(a.qty_bl))qty ";
                lcCommand = lcCommand + " FROM positionbal a ";
                
                // The right join keeps every distinct contract key from B, even one with no
                // positionbal rows.
                lcCommand = lcCommand + " right JOIN ";
                lcCommand = lcCommand + " ( SELECT DISTINCT  segment1, segment2, segment3, segment4, segment5, segment6, segment7 ";
                // The first half of the union reads monthly balance records of type 'PP' whose
                // segment5 is 'C' or 'P'.
                lcCommand = lcCommand + " FROM MONTHLYBALANCE ";
                lcCommand = lcCommand + " WHERE  firmnumber = '" + loVelmera.gcFirmnumber + "'";
                lcCommand = lcCommand + " and product = " + tcCashsettlementfilter;
                lcCommand = lcCommand + " and RECORDTYPE = 'PP' ";
                lcCommand = lcCommand + " and segment5 in ('C','P') ";
                
                lcCommand = lcCommand + " union ";
                // Orders columns are aliased onto the same seven segment names so that UNION can
                // merge and de-duplicate keys from both sources.
                lcCommand = lcCommand + " SELECT  firstcontract segment1, expirydate segment2, strikeprice segment3,";
                lcCommand = lcCommand + " client_code segment4, buysell segment5 ,dealer segment6, crossdealer segment7  ";
                lcCommand = lcCommand + " from orders a";
                lcCommand = lcCommand + " WHERE  firmnumber = '" + loVelmera.gcFirmnumber + "'";
                lcCommand = lcCommand + " and product = " + tcFosettlementfilter;
                lcCommand = lcCommand + " and buysell in ('C','P') ";
                // For selections 5 to 7, orders with zero quantity are also left out of the key
                // set.
                if (tnAngleselection == 5 || tnAngleselection == 6 || tnAngleselection == 7)
                {
                    lcCommand = lcCommand + " and qty <> 0 ";
                }
                lcCommand = lcCommand + " and venue = '" + loVelmera.gcFirmnumber + "'";
                lcCommand = lcCommand + " and  ";
                // All client and dealer fragments apply only to the orders half, where alias a
                // means orders. The monthly balance half is filtered only by firm, product, record
                // type and segment5.
                lcCommand = lcCommand + tcContractsettlementfilter + " " + lcMergeclient + " " + lcSubfilter + " " + lcTranbranchcode;
                // Rows are kept only when Entit_id is not a multiple of gnFinancialyear. For
                // example, with 10, an Entit_id of 25 leaves 5 and is kept, while 30 leaves 0 and
                // is dropped.
                lcCommand = lcCommand + " and mod(Entit_id," + loVelmera.gnFinancialyear + " ";
                lcCommand = lcCommand + ")>0 ";
                
                lcCommand = lcCommand + " ) B";
                // The join needs all seven segments to be equal. A null segment on either side
                // never matches under SQL equality, so that key reports qty 0.
                lcCommand = lcCommand + " ON ( a.SEGMENT1 = B.SEGMENT1 AND a.SEGMENT2 = B.SEGMENT2 AND a.SEGMENT3 = B.SEGMENT3 AND a.SEGMENT4 = B.SEGMENT4 AND a.SEGMENT5 = B.SEGMENT5 AND a.SEGMENT6 = B.SEGMENT6 AND a.SEGMENT7 = B.SEGMENT7)";
                lcCommand = lcCommand + " GROUP BY B.segment1, B.segment2, B.segment3, B.segment4, B.segment5, B.segment6, B.segment7";
                lcCommand = lcCommand + ")";
                // This filters on the summed qty: 5 keeps nonzero rows, 6 keeps positive rows and
                // 7 keeps negative rows.
                if (tnAngleselection == 5 || tnAngleselection == 6 || tnAngleselection == 7)
                {
                    lcCommand = lcCommand + " where qty <> 0 ";
                    if (tnAngleselection == 6)
                    {
                        lcCommand = lcCommand + " and qty > 0 ";
                    }
                    else if (tnAngleselection == 7)
                    {
                        lcCommand = lcCommand + " and qty < 0 ";
                    }
                }

                // The adapter is stored on loVelmera, so it is still reachable there after this
                // method returns.
                loVelmera.moDataadapter = new OracleDataAdapter(lcCommand, loVelmera.gcConn);
                loVelmera.moDataadapter.Fill(loDatatable);
                // An empty result is treated as an error: the message is set, the connection is
                // closed and null is returned.
                if (loDatatable.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "Record Not Found";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                        loVelmera.gcConn.Close();
                    return default(DataTable);
                }
                // On success the connection stays open for the caller.
                return loDatatable;
            }
            catch (Exception loItem)
            {
                loWin32x = 0;
                if (Regex.IsMatch(loItem.StackTrace, ":line "))
                {
                    if (Regex.Match(loItem.StackTrace, ":line ").Index > 0)
                    {
                        int.TryParse(Regex.Match(loItem.StackTrace, @":line (\d+)").Groups[1].Value, out loWin32x);
                    }
                }
                loVelmera.gcErrormessage = "Error Message: " + loItem.Message + System.Environment.NewLine + "Error in function of " + MethodBase.GetCurrentMethod().Name + " && error raised at line: " + loWin32x;
                if (loVelmera.gcConn.State == ConnectionState.Open)
                    loVelmera.gcConn.Close();
                // The log includes whatever command text had been built so far, which is empty if
                // the failure came before the query was assembled.
                loVelmera.WriteToErrorLog("tranpluspos_tranposplus_Contractdetails", loItem.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcCommand);
                return default(DataTable);
            }
        }
    }
}
