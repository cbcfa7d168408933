/*
 * Exports futures-and-options settlement trades for one exchange, book type and settlement period
 * from an Oracle database into pipe-delimited text files. It returns the fetched rows together
 * with the list of written file names. focashsettle checks the open connection and the process
 * bitness, then builds one large parameterised query whose client and scrip IN lists come from
 * BuildInList. It fills a table from that query and walks the rows backwards, writing one line per
 * eligible trade. The caller's loVelmera object is shared state: it supplies the connection,
 * branch settings and firm data, receives gcErrormessage on failure, and has its connection left
 * closed on every return. A null result means failure or no data, with the reason in
 * gcErrormessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Data.Odbc;
using Oracle.ManagedDataAccess.Client;

namespace tranpluspos
{
    public partial class tranposplus 
    {
        /// <summary>
        /// Returns a DataSet whose first table holds the trade rows and whose second lists the
        /// output file paths, or null. tnSeperatefile 0 writes a single file and 1 writes one file
        /// per branch; tdCloseoutdate is both the date filter and the date used in every record's
        /// id and timestamps.
        /// </summary>
        public DataSet focashsettle(int tnAngleselection, string tcClientfilter, string tcScripfilter, System.DateTime tdCloseoutdate, string tcFohavingfilter, string tcExchangecode, string tcBooktypecode, int tnSettlement, string tcFilepath, Velmera.branomex loVelmera, int tnSeperatefile, string tcCashexchangecode)
        {
            // Declared outside the try so the catch block can close whichever writer is open when
            // an exception occurs.
            StreamWriter loOutput = null;
            // Kept outside the try and built up step by step, so the error log in the catch
            // receives whatever SQL text had been assembled when the failure happened.
            string lcSql = String.Empty;
            DataSet dsSYDALIA = new DataSet();
            try
            {
                // The method never opens the connection itself, so the caller must pass it already
                // open. Otherwise the message is appended to any existing error text and null is
                // returned.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage += "\nOracle connection closed!";
                    return null;
                }

                // On a 64-bit OS a 32-bit process is rejected before any query runs; on a 32-bit
                // OS the check is skipped.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {                        
                        loVelmera.gcErrormessage = "NAV can't run the specified program as it is a 32-bit application!";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }

                // These two values are spliced into the family join below as the allowed NCONFIRM
                // codes.
                string lcHo1 = "1041";
                string lcHo2 = "1042";


                // Collects the bind parameters created for the client and scrip IN lists; they are
                // added to the command after the fixed parameters.
                List<OracleParameter> laFilterparams = new List<OracleParameter>();
                String lcClientfilter = string.Empty;
                // An empty or blank client filter adds no restriction.
                if (tcClientfilter.Trim() != string.Empty)
                {
                    lcClientfilter += " and SCM.CCLIENTCODE IN (" + BuildInList(tcClientfilter, "pClient", laFilterparams) + ") ";
                }

                // Stays empty unless the branch id starts with "S" and is not "SBLO". In that case
                // it limits rows either to the sub-branch firm ids or to the branch's broker
                // codes.
                string lcSubhojoin = "";
                if (loVelmera.gcBranchid.Substring(0,1) == "S")
                {
                    if (loVelmera.gcBranchid != "SBLO")
                    {
                        if (loVelmera.gnSubho == 1)
                        {
                            Int32 lnLnCtr = 1;

                            // Builds an OR list over gaSubbranchho that stops at the first blank
                            // entry. With entries "A", "B", "" the loop adds A, sees that B is
                            // non-blank and adds " or ", adds B, then sees the blank entry and
                            // closes the list. The result is " and ( SCM.cfirm_id = 'A' or
                            // SCM.cfirm_id = 'B' ) ", and the else branch closes the list when the
                            // last element is reached.
                            lcSubhojoin = " and ( ";

                            for (lnLnCtr = 0; lnLnCtr <= loVelmera.gaSubbranchho.Length - 1; lnLnCtr++)
                            {
                                lcSubhojoin += " SCM.cfirm_id = '" + loVelmera.gaSubbranchho[lnLnCtr] + "' ";
                                if ((lnLnCtr + 1) <= loVelmera.gaSubbranchho.Length - 1)
                                {
                                    if ((loVelmera.gaSubbranchho[lnLnCtr + 1].Trim() != string.Empty))
                                    {
                                        lcSubhojoin += " or ";
                                    }
                                    else
                                    {
                                        lcSubhojoin += ") ";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcSubhojoin += ") ";
                                }
                            }
                        }
                        else
                        {
                            // gcBranchcode is inserted verbatim inside the IN list, so it must
                            // already be a comma-separated list of broker codes.
                            lcSubhojoin = " and SCM.NCURBROKERCODE IN (" + loVelmera.gcBranchcode + ") ";
                        }
                    }
                }

                String lcFilePath;
                // A blank path falls back to the user's temp folder.
                if (tcFilepath.Trim() == "")
                {
                    lcFilePath = Path.GetTempPath();
                }
                else
                {
                    lcFilePath = tcFilepath.Trim();
                }

                // A directory that cannot be created ends the run with null after logging the
                // exception.
                if (!Directory.Exists(lcFilePath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilePath);
                    }
                    catch (Exception loError)
                    {
                        loVelmera.gcErrormessage = "Can't create destination directory " + lcFilePath + "!";
                        loVelmera.WriteToErrorLog("CopytoExchDesk", loError.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "", lcSql);
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;                        
                    }                   
                }

                String lcContractsql = string.Empty;
                // Unlike the client filter, this value is not trimmed first, so a string of spaces
                // still produces an IN list.
                if (!string.IsNullOrEmpty(tcScripfilter))
                {
                    lcContractsql += " and scm.ccode in (" + BuildInList(tcScripfilter, "pScrip", laFilterparams) + ") ";
                }

                DataTable dtbSClientTradeOut = new DataTable();

                // The inner query numbers rows within each CGROUPSETT by CTRNNO. The outer select
                // blanks the group code on every row except RANK 1, so each settlement group's
                // label appears only once.
                lcSql += " select (case when txn.RANK = 1 then txn.CGROUPSETT else '' end) CGROUPSETT,txn.* from(";

                lcSql += " SELECT SCM.CGROUPSETT, ROW_NUMBER() OVER (PARTITION BY SCM.CGROUPSETT ORDER BY SCM.CTRNNO) RANK, ";
                lcSql += " SCM.NCURBROKERCODE BRANCH, SCM.CCLIENTCODE, SCM.NLOTQTY, SCM.MFOBROKCHARGEAMT, SCM.DBRCR, a.CTOKENNO, a.CINSTRUM, SCM.MOPENRATE, SCM.MBURSAOPENRATE, a.CDESC, SCM.NROWNO, ";

                lcSql += " a.cdescript,";
                lcSql += " a.ccontno,";
                lcSql += " a.cctrcontno,";
                lcSql += " SCM.CCURTRADERCD,";
                lcSql += " (SELECT CDESCRIPT FROM TRADERS WHERE CTRADERCODE = SCM.CCURTRADERCD) CTRADERNAME,";
                lcSql += " SCM.DTRANSACTIONDATE, ";
                lcSql += " nvl(f.cscripgroup,'(Blank)') as cscripgroup,";
                // For exchange code NSX the scrip name is reported as the contract symbol.
                lcSql += " (CASE WHEN SCM.CEXCHCODE = 'NSX' THEN SCM.cscripname ELSE SCM.CCONTRACTSYMBOL END) CCONTRACTSYMBOL,SCM.CEXCHCODE,SCM.CBOOKTYPE,SCM.CSETTTYPE,SCM.NSETTPERIOD,ROUND(SCM.NCONTAMNT, 2) NCONTAMNT, ROUND(SCM.NQTY,3) NQTY,  ";
                lcSql += " SCM.CXPRY, ";

                // Charge amounts are rounded to two decimals and negated, so a stored charge of
                // 12.345 is returned as -12.35.
                lcSql += " (ROUND(SCM.MBROKCHARGEAMT, 2) * -1) MBROKCHARGEAMT,";
                lcSql += " round(SCM.MAVGBRCHARGE,8) MAVGBRCHARGE, round(SCM.NAVGBRCOST,2) NAVGBRCOST,";

                lcSql += " ROUND(SCM.MTRANSCHARGEAMT, 2) * -1 MTRANSCHARGEAMT,";
                lcSql += " ROUND(SCM.MPENALTYAMT, 2) * -1 MPENALTYAMT,";
                lcSql += " f.CACCOWNER,";
                lcSql += " 'INT' RESTRICTED ,cl.cclienttype1, 'That''s Absolute' clientclassification,";

                lcSql += " SCM.MPRICE PRICE,  ";
                lcSql += " to_char(txnsd.dsetdate,'dd/Mm/yyyy') dsetdate,  ";

                lcSql += " f.CFIRSTHOLDERNAME CLIENTNAME, ";
                lcSql += " SCM.NCURBROKERCODE nbranchcode,";
                lcSql += " cl.ccity ccity, ";
                lcSql += " brcm.cdescript ccityname, ";
                lcSql += " brcm.caddress1 || ',' || brcm.caddress2 || ',' || brcm.caddress3 cbranchaddress,";
                lcSql += " brcm.cphoneno1 ctelephoneno,";
                lcSql += " F.CBALDESCR CRISKCATEG,brcm.cemail,";
                lcSql += " SCM.CNOTALLOTTED, ";

                // For NMX rows the closing rate replaces the trade price in MPRICE, MLIVERATE,
                // MVALUE and the call/put value.
                lcSql += " (CASE WHEN SCM.CEXCHCODE = 'NMX' THEN SCM.MCLOSINGRATE ELSE SCM.MPRICE END) MPRICE, ";
                lcSql += " (CASE WHEN SCM.CEXCHCODE = 'NMX' THEN SCM.MCLOSINGRATE ELSE SCM.MPRICE  END)MLIVERATE , ";
                lcSql += " ROUND(SCM.MCONTAMNT, 2) MSCRIPVALUE,";
                lcSql += " ROUND(SCM.MCLOSINGRATE, 2) MCLOSINGRATE ,";
                lcSql += " ROUND(SCM.MCONTAMNT, 2) * -1 MNETCONTRACTAMT, ";
                // In Oracle arithmetic a null in any one of these ten components makes the whole
                // ORDERTAXAMOUNT null.
                lcSql += " (SCM.MTTAXESAMT + SCM.MTSBCTAXAMT + SCM.MTSWACHHBHARATAMOUNTNSE + SCM.MTTHREEFRAMEWORKFEESAMOUNT + SCM.MTFIBIPTAXAMOUNT + SCM.MTMANUALINDAMOUNT + SCM.MTOTHERSAMOUNT + SCM.MTUPLOADINDIAMOUNT+ SCM.MTKRISHIKALYANTAXAMOUNTNSE+ SCM.MTIGRCINDAMOUNT) AS ORDERTAXAMOUNT,";
                lcSql += " SCM.MMAINTAXAMOUNT MAINTAXAMOUNT, ";
                
                lcSql += " CO.CDESCRIPT COCITYNAME, a.lotperiod, ";
                lcSql += " (CASE WHEN SCM.CEXCHCODE = 'NMX' THEN SCM.NQTY*SCM.MCLOSINGRATE ELSE SCM.NQTY*SCM.MPRICE END) MVALUE,";

                // For FUTSTK series the contract number is used directly. Otherwise the text
                // before the second hyphen is replaced by the contract number and everything from
                // the last hyphen on is dropped, so "X-Y-Z-W" becomes the contract number followed
                // by "-Z".
                lcSql += " case when a.cseriestype = 'FUTSTK' then a.ccontno else replace(substr(a.cdescript,1,(inStr(a.cdescript,'-',-1,1))-1),substr(a.cdescript,1,inStr(a.cdescript,'-',1,2)-1),a.ccontno) end cdescriptnf,(CASE WHEN SCM.CEXCHCODE = 'NMX' THEN sd.ncallrate*SCM.MCLOSINGRATE ELSE sd.ncallrate*SCM.MPRICE END) as call_put,(nvl(sd.nstrike,0)) as strikerate ";
                lcSql += " FROM SCRIPMASTER SCM";

                // The DECODE maps the first two characters of DATA_VALUE to a readable side and
                // instrument, passing other values through unchanged.
                lcSql += " left join (SELECT a.*,DECODE(SUBSTR(DATA_VALUE,1,2),'BC','Buy Future',";
                lcSql += "                            'FC','Sell Future',";
                lcSql += "                            'BP','Buy Put',";
                lcSql += "                            'FP','Sell Put',";
                lcSql += "                            'BK','Buy Call',";
                lcSql += "                            'FK','Sell Call',DATA_VALUE) withsdescript FROM VW_FO_TRN a) sd ON SCM.CTRNNO = sd.CTRNNO and SCM.DTRANSACTIONDATE = sd.DTRANDATE and SCM.CCOMPCONTRACTSYMBOL=sd.CCOMPCONTRACTSYMBOL and SCM.cexchcode = sd.cexchcode and SCM.CBOOKTYPE = sd.CBOOKTYPE ";
                // Settlement dates are matched only for the requested cash exchange and financial
                // year. The left join keeps trades without a match, leaving dsetdate null.
                lcSql += " left JOIN TXNSETT TXNSD ON SCM.CFIRMCODE = TXNSD.CFIRMCODE AND SCM.CCONTRACTNO = TXNSD.CCONTNO AND SCM.CTRNNO = TXNSD.CTRNNO AND SCM.CEXCHCODE = TXNSD.CEXCHCODE AND SCM.CBOOKTYPE = TXNSD.CBOOKTYPE ";
                lcSql += " AND TXNSD.CCASHEXCHCODE = :pCashexchangecode AND TXNSD.CFINYEAR = :pFinancialyear ";
                // Although family is left-joined, the inner join to CLIENTS on F.CCODE drops any
                // trade without a matching family row.
                lcSql += " left join family f on SCM.CFIRMCODE = F.CFIRMCODE AND SCM.CODE = F.CCODE AND SCM.CFIRM_ID = F.CCONFIRM_ID AND F.NCONFIRM IN (" + lcHo1 + "," + lcHo2 + ") ";
                lcSql += " INNER JOIN CLIENTS CL ON F.CCODE = CL.CCLICODE LEFT OUTER JOIN CITYMAST CO ON CL.CCITY = CO.CCITYCODE ";
                lcSql += " LEFT OUTER JOIN BRKMAST BRCM ON SCM.NCURBROKERCODE = BRCM.NFIRMNO ";

                // The inner join to SCRIPTBL on settlement type and exchange keeps only trades
                // with a scrip table entry. LOTPERIOD is the firm's OBRA charge rate, or null
                // where no slab exists.
                lcSql += " INNER JOIN (SELECT A.*, B.NCHARGERATE LOTPERIOD FROM SCRIPTBL A LEFT JOIN (SELECT CEXCHCODE,CSETTTYPE,NVALUE,NCHARGERATE FROM VW_CHARGESLAB WHERE CFIRMCODE = :pFirmnumber AND CCHARGECODE = 'OBRA') B ON A.CSETTTYPE = B.CSETTTYPE AND A.CEXCHCODE = B.CEXCHCODE ) A ON SCM.CSETTTYPE = A.CSETTTYPE AND SCM.CEXCHCODE = A.CEXCHCODE  ";
                lcSql += " LEFT OUTER JOIN CITYMAST FC ON FC.CCITYCODE = F.CCITY ";

                lcSql += " WHERE SCM.CEXCHCODE = :pExchangecode ";
                lcSql += " AND SCM.CBOOKTYPE = :pBooktypecode ";
                // The settlement number is an int and is concatenated directly; lcSubhojoin
                // follows as extra AND conditions.
                lcSql += " AND SCM.NSETTPERIOD = " + tnSettlement + lcSubhojoin;

                // Rows are restricted to the close-out date unless both a client filter and a
                // scrip filter are given, in which case every date in the settlement qualifies.
                bool lbDatefilter = string.IsNullOrEmpty(tcClientfilter) || string.IsNullOrEmpty(tcScripfilter);
                if (lbDatefilter)
                {
                    // The date is compared as dd-MM-yyyy text, matching the format used when the
                    // parameter is bound below.
                    lcSql += " AND to_char(SCM.DTRANSACTIONDATE, 'dd-MM-yyyy') = :pCloseoutdate ";
                }

                lcSql += lcClientfilter + lcContractsql;

                lcSql += " ORDER BY scm.CCURTRADERCD, F.CFIRSTHOLDERNAME,F.CCLICODE,scm.DTRANSACTIONDATE,SCM.CEXCHCODE,SCM.CCONTRACTNO,SCM.CTRNNO,SCM.CTRNREF) txn ";

                // With separate files the rows are ordered by branch first. This keeps each
                // branch's rows contiguous, so the writer loop can open a new file whenever the
                // branch changes.
                if (tnSeperatefile == 0)
                {
                    lcSql += " order by txn.CCURTRADERCD, ";
                }
                else
                {
                    lcSql += " order by txn.BRANCH, txn.CCURTRADERCD, ";
                }

                lcSql += " nvl(txn.CGROUPSETT,'(Blank)'), ";

                lcSql += " CTRADERNAME, ";
                lcSql += " nbranchcode, ";
                lcSql += " ccity, ";
                lcSql += " ccityname, ";

                lcSql += " CRISKCATEG, ";
                lcSql += " CSCRIPGROUP, ";
                lcSql += " CBRANCHADDRESS, ";
                lcSql += " CTELEPHONENO, ";

                lcSql += " CCLIENTCODE, ";
                lcSql += " clientclassification, ";
                lcSql += " CLIENTNAME, ";
                lcSql += " dtransactiondate, ";

                lcSql += " cbooktype, ";
                lcSql += " csetttype, ";
                lcSql += " nsettperiod, ";

                lcSql += " mopenrate, ";
                lcSql += " mbursaopenrate, ";
                lcSql += " cdesc, ";
                lcSql += " nrowno ";

                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                // Binding by name lets the parameters be added in any order and lets the generated
                // pClient/pScrip names match their placeholders.
                loVelmera.moDataadapter.SelectCommand.BindByName = true;
                // Null inputs are sent as DBNull rather than being skipped, so every fixed
                // placeholder always has a parameter.
                loVelmera.moDataadapter.SelectCommand.Parameters.Add("pCashexchangecode", (object)tcCashexchangecode ?? DBNull.Value);
                loVelmera.moDataadapter.SelectCommand.Parameters.Add("pFinancialyear", (object)loVelmera.gcFinancialyear ?? DBNull.Value);
                loVelmera.moDataadapter.SelectCommand.Parameters.Add("pFirmnumber", (object)loVelmera.gcFirmnumber ?? DBNull.Value);
                loVelmera.moDataadapter.SelectCommand.Parameters.Add("pExchangecode", (object)tcExchangecode ?? DBNull.Value);
                loVelmera.moDataadapter.SelectCommand.Parameters.Add("pBooktypecode", (object)tcBooktypecode ?? DBNull.Value);
                // pCloseoutdate is bound only when the SQL contains its placeholder.
                if (lbDatefilter)
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add("pCloseoutdate", tdCloseoutdate.ToString("dd-MM-yyyy"));
                }
                foreach (OracleParameter loFilterparam in laFilterparams)
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(loFilterparam);
                }
                int lnRet = loVelmera.moDataadapter.Fill(dtbSClientTradeOut);
                // An empty result ends the run with null and the "Transaction is not available!"
                // message.
                if (dtbSClientTradeOut.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "Transaction is not available!";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                DataTable lodtbCITAdnl = new DataTable();
                // This table is reused as the list of output files. It must expose a CFILE column,
                // and one row per written file is appended to whatever rows the query returns.
                lcSql = " SELECT * FROM ADNLDETAILS WHERE CREMTYPE = 'save' ";
                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                int lnRevVar = loVelmera.moDataadapter.Fill(lodtbCITAdnl);

                string lcFilename = string.Empty;
                if (tnSeperatefile == 0)
                {
                    lcFilename = Path.Combine(lcFilePath, "SYDALIA_" + tcExchangecode.Trim() + "_" + tcBooktypecode.Trim() + "_" + tnSettlement + ".txt");
                }
                else
                {
                    // The first file is named after the branch of the last row because the writer
                    // loop starts from the end.
                    lcFilename = Path.Combine(lcFilePath, "SYDALIA_" + tcExchangecode.Trim() + "_" + tcBooktypecode.Trim() + "_" + tnSettlement + "_" + Convert.ToString(dtbSClientTradeOut.Rows[dtbSClientTradeOut.Rows.Count - 1]["BRANCH"]).Trim() + ".txt");
                }

                if (File.Exists(lcFilename))
                {
                    File.Delete(lcFilename);
                }

                DataRow roRow = lodtbCITAdnl.NewRow();
                roRow["CFILE"] = lcFilename;
                lodtbCITAdnl.Rows.Add(roRow);

                // The processing date is written in each record as dd/MM/yyyy, unlike the
                // yyyy-MM-dd prefix of the id fields.
                string lcProcessingdate = tdCloseoutdate.ToString("dd/MM/yyyy");

                // Sequence number embedded in each record's id; it starts at 1 and is not reset
                // between branch files.
                Int32 lnRownumber = 1;
                // Set once any row with a non-zero lot quantity is seen, whatever its exchange.
                bool lnval = false;

                loOutput = new StreamWriter(lcFilename);
                // Holds the branch of the file that is currently open.
                string lcSummary = Convert.ToString(dtbSClientTradeOut.Rows[dtbSClientTradeOut.Rows.Count - 1]["BRANCH"]);

                // Rows are visited from last to first, so records are written in the reverse of
                // the query's order.
                for (Int32 lnCtr = dtbSClientTradeOut.Rows.Count - 1; lnCtr >= 0; lnCtr--)
                {
                    // On a branch change the current file is closed, a new file named with the new
                    // branch is opened, and its path is recorded in lodtbCITAdnl.
                    if (tnSeperatefile == 1)
                    {
                        if (lcSummary != Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["BRANCH"]))
                        {
                            if (loOutput != null)
                                loOutput.Close();

                            lcSummary = Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["BRANCH"]);

                            lcFilename = Path.Combine(lcFilePath, "SYDALIA_" + tcExchangecode.Trim() + "_" + tcBooktypecode.Trim() + "_" + tnSettlement + "_" + lcSummary.Trim() + ".txt");

                            roRow = lodtbCITAdnl.NewRow();
                            roRow["CFILE"] = lcFilename;
                            lodtbCITAdnl.Rows.Add(roRow);

                            loOutput = new StreamWriter(lcFilename);
                                                       
                        }
                    }

                    // Rows with a zero lot quantity produce no record but still advance the
                    // sequence number at the end of the loop.
                    if (Convert.ToDouble(dtbSClientTradeOut.Rows[lnCtr]["NLOTQTY"]) != 0)
                    {

                        lnval = true;
                        string lcLotsize = string.Empty;
                        // Lot-size field: the lot quantity when the brokerage charge is zero,
                        // otherwise the charge amount itself.
                        if (Convert.ToDouble(dtbSClientTradeOut.Rows[lnCtr]["MFOBROKCHARGEAMT"]) == 0)
                        {
                            lcLotsize = Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["NLOTQTY"]);

                            if (Convert.ToDouble(dtbSClientTradeOut.Rows[lnCtr]["NLOTQTY"]) == 0)
                            {
                                if (loOutput != null)
                                    loOutput.Close();

                                loVelmera.gcErrormessage = "Lot size not found for Script:" + Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["CEXCHCODE"]);
                                if (loVelmera.gcConn.State == ConnectionState.Open)
                                {
                                    loVelmera.gcConn.Close();
                                }
                                return null;
                            }

                        }
                        else
                        {
                            lcLotsize = Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["MFOBROKCHARGEAMT"]);
                        }

                        string lcOrdertype = string.Empty;
                        double lnFobbrokerage = Convert.ToDouble(dtbSClientTradeOut.Rows[lnCtr]["MFOBROKCHARGEAMT"]);
                        // The side is decided from the sign of the charge amount's text. A
                        // negative charge gives PUR for a positive lot quantity. Otherwise DBRCR
                        // decides: with lots of -3, DR gives PUR and CR gives SAL. Any other DBRCR
                        // value leaves the side empty.
                        if (lnFobbrokerage.ToString().Trim().Substring(0, 1) == "-")
                        {
                            lcOrdertype = Convert.ToDouble(dtbSClientTradeOut.Rows[lnCtr]["NLOTQTY"]) > 0 ? "PUR" : "SAL";
                        }
                        else
                        {
                            switch (Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["DBRCR"]))
                            {
                                case "DR":
                                    {
                                        lcOrdertype = Convert.ToDouble(dtbSClientTradeOut.Rows[lnCtr]["NLOTQTY"]) < 0 ? "PUR" : "SAL";
                                    }
                                    break;
                                case "CR":
                                    {
                                        lcOrdertype = Convert.ToDouble(dtbSClientTradeOut.Rows[lnCtr]["NLOTQTY"]) > 0 ? "PUR" : "SAL";
                                    }
                                    break;
                            }
                        }

                        // Only NSE rows are written; rows from other exchanges are counted in the
                        // sequence but produce no record.
                        switch (Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["CEXCHCODE"]).Trim())
                        {
                            case "NSE":
                                {
                                    // A missing token number or instrument type on any NSE row
                                    // aborts the whole run, closing the partly written file and
                                    // returning null.
                                    if (string.IsNullOrEmpty(Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["CTOKENNO"])))
                                    {
                                        loVelmera.gcErrormessage = "Script Token number is not mentioned for Script:" + Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["CCONTRACTSYMBOL"]) + ".";
                                        if (loOutput != null)
                                            loOutput.Close();

                                        if (loVelmera.gcConn.State == ConnectionState.Open)
                                        {
                                            loVelmera.gcConn.Close();
                                        }
                                        return null;
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["CINSTRUM"])))
                                        {
                                            loVelmera.gcErrormessage = "Script Instrument Type (Equity,Future,Option) is not mentioned for Script:" + Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["CCONTRACTSYMBOL"]) + ".";
                                            if (loOutput != null)
                                                loOutput.Close();

                                            if (loVelmera.gcConn.State == ConnectionState.Open)
                                            {
                                                loVelmera.gcConn.Close();
                                            }
                                            return null;
                                        }
                                        else
                                        {
                                            // Writes one pipe-delimited record with these fields
                                            // in order: id (close-out date plus a seven-digit
                                            // sequence, where 5 becomes 0000005), F, token,
                                            // instrument, symbol, processing date, side, absolute
                                            // lot quantity, lot-size field, price and contract
                                            // amount. Then come two timestamps made of the
                                            // close-out date joined to the current clock time, the
                                            // id again, a third such timestamp, and the client
                                            // code.
                                            loOutput.WriteLine(
                                                 tdCloseoutdate.ToString(@"yyyy-MM-dd") + lnRownumber.ToString().PadLeft(7, '0') + "|F|" +
                                                 Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["CTOKENNO"]) + "|" +
                                                 Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["CINSTRUM"]) + "|" +
                                                 Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["CCONTRACTSYMBOL"]) + "|" +
                                                 lcProcessingdate + "|" +
                                                 lcOrdertype + "|" +
                                                 Convert.ToString(System.Math.Abs(Convert.ToDouble(dtbSClientTradeOut.Rows[lnCtr]["NLOTQTY"]))).Trim() + "|" +
                                                 lcLotsize.Trim() + "|" +
                                                 Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["MPRICE"]).Trim() + "|" +
                                                 Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["NCONTAMNT"]).Trim() + "|" +
                                                 tdCloseoutdate.ToString(@"yyyy-MM-dd") +
                                                 System.DateTime.Now.ToString("hh:mm:ss") + "|" +
                                                 tdCloseoutdate.ToString(@"yyyy-MM-dd") +
                                                 System.DateTime.Now.ToString("hh:mm:ss") + "|" +
                                                 tdCloseoutdate.ToString(@"yyyy-MM-dd") + lnRownumber.ToString().PadLeft(7, '0') + "|" +
                                                 tdCloseoutdate.ToString(@"yyyy-MM-dd") +
                                                 System.DateTime.Now.ToString("hh:mm:ss") + "|" +
                                                 Convert.ToString(dtbSClientTradeOut.Rows[lnCtr]["CCLIENTCODE"]));

                                            // Together with the increment at the end of the loop,
                                            // each written record advances the sequence by two.
                                            // Consecutive NSE records therefore carry ids 1, 3, 5
                                            // when no rows are skipped.
                                            lnRownumber++;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    lnRownumber++;
                }

                // Marks all rows unchanged before the table is handed to the caller.
                dtbSClientTradeOut.AcceptChanges();


                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                if (loOutput != null)
                    loOutput.Close();


                // The tables are attached before the lnval check, but that check discards the
                // DataSet when no row had a non-zero lot quantity.
                dsSYDALIA.Tables.Add(dtbSClientTradeOut);
                dsSYDALIA.Tables.Add(lodtbCITAdnl);

                // A result containing only zero-lot rows is treated as no data, even though the
                // output file has already been created empty.
                if (!lnval)
                {
                    loVelmera.gcErrormessage = "Transaction is not available!";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                return dsSYDALIA;
            }
            catch (Exception loError)
            {
                Int32 lnErrorline = 0;
                // Pulls the first "line N" from the stack trace into the message; a match at
                // position 0 is ignored and the line number stays 0.
                if (Regex.IsMatch(loError.StackTrace, @"line (\d+)"))
                {
                    Match loMatch = Regex.Match(loError.StackTrace, @"line (\d+)");
                    if (loMatch.Index > 0)
                    {
                         lnErrorline = Convert.ToInt32(loMatch.Groups[1].Value);
                    }
                }
                loVelmera.gcErrormessage = "Error occured in :" + "\n" + loError.Message + System.Environment.NewLine + "Class - tranpluspos.cs" + " Method - " + System.Reflection.MethodBase.GetCurrentMethod().Name + " ErrorLineNo:" + lnErrorline;
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The log receives the SQL text built so far, which may be a partial query if the
                // failure happened during assembly.
                loVelmera.WriteToErrorLog("LdCentral/SegmentwiseSettlement/KBSD", loError.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSql);
                // Closing the writer releases the current output file; files that were already
                // completed stay on disk.
                if (loOutput != null)
                    loOutput.Close();
                return null;
            }
        }

        /// <summary>
        /// Turns a comma-separated list into named bind placeholders, adds one OracleParameter per
        /// item to toParams, and returns the placeholders joined by commas. Names are the prefix
        /// plus the current parameter count, so a later call continues the numbering. For example,
        /// "'A','B'" yields :pClient0,:pClient1, and a following scrip list "X" yields :pScrip2,
        /// keeping every name unique within one command.
        /// </summary>
        internal static string BuildInList(string tcList, string tcPrefix, List<OracleParameter> toParams)
        {
            List<string> laNames = new List<string>();
            // The split only takes commas followed by an even number of quotes, meaning commas
            // outside quoted items: "'A,B',C" splits into "'A,B'" and "C".
            foreach (string lcItem in Regex.Split(tcList, ",(?=(?:[^']*'[^']*')*[^']*$)"))
            {
                string lcValue = lcItem.Trim();
                // Surrounding single quotes are stripped and doubled quotes unescaped, so "'X''Y'"
                // becomes X'Y. Unquoted items pass through trimmed, and an empty item becomes an
                // empty-string parameter.
                if (lcValue.Length >= 2 && lcValue.StartsWith("'") && lcValue.EndsWith("'"))
                {
                    lcValue = lcValue.Substring(1, lcValue.Length - 2).Replace("''", "'");
                }
                string lcName = tcPrefix + toParams.Count;
                toParams.Add(new OracleParameter(lcName, lcValue));
                laNames.Add(":" + lcName);
            }
            return string.Join(",", laNames);
        }
    }
}
