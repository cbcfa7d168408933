/*
 * Builds one Oracle query for depository transaction or holding reports, choosing the SQL shape
 * from the absolute value of tnAngleSelection: 4 to 6 read the transaction view, and 7 and 8 read
 * dpholdingtransaction. Optional filter fragments for exchange, book type, settlement range, date
 * range and branch scope are assembled first, with bind parameters collected in a list. These
 * fragments are then spliced into the chosen query together with the caller's raw tcMainString and
 * tcSubString. The query runs through a data adapter stored on loVelmera, whose connection is
 * closed on each exit path. Result rows get an "active" status code, are re-sorted and returned,
 * while no rows or any exception yields null with a message left in loVelmera.gcErrormessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Runtime.InteropServices;
using Oracle.ManagedDataAccess.Client;

namespace AldeRia
{
    public partial class branomex
    {
        /// <summary>
        /// tnEntireexchange and tnEntireBooktype work as flags where 0 means "filter by the given
        /// code". The absolute value of tnAngleSelection picks both the query and the
        /// post-processing. The method returns null rather than an empty table when nothing
        /// matches.
        /// </summary>
        public DataTable demattransaction(int tnEntireexchange, string tcExchangecode, int tnEntireBooktype, string tcBooktypecode,
    int tnStartSettlement, int tnEndsettlement, int tnIgnoreFirmnumber, int tnAngleSelection, int tnDatasessionid, string tcBackend,
    string tcDbfalias, string tcMainString, string tcSubString, DateTime tdStartDate, DateTime tdEnddate, string tcDatacriteria,
    int tnIncludebendetails, Velmera.branomex loVelmera)
        {
            // Declared and set outside the try block so the catch handler can log whatever SQL
            // text had been built when the failure occurred.
            string lcQuery = string.Empty;
            string lcExchangecondition, lcBooktypecondition, lcSettlementcondition,
            lcTrandatecondition, lcBranchcondition = "",
            lcSubbranchcondition = "";


            int lnStartfieldsize, lnEndfieldsize; var lnTemp = 0;

            DataRow loRow;
            DataTable Dt;
            // Bind parameters are gathered alongside the SQL fragments. Each name is added only
            // once, because the command binds by name and a single :firmnumber parameter serves
            // every occurrence in the query.
            List<OracleParameter> loParameters = new List<OracleParameter>();

            try
            {
                Dt = new System.Data.DataTable();

                lcExchangecondition = "";
                lcBooktypecondition = "";
                lcSettlementcondition = "";
                lcTrandatecondition = "";
                lcBranchcondition = ""; lcSubbranchcondition = "";

                // A zero flag restricts the query to one exchange. The code goes in as a bind
                // parameter, with null turned into an empty string.
                if (tnEntireexchange == 0)
                {
                    lcExchangecondition = " and exchange = :exchangecode";
                    loParameters.Add(new OracleParameter("exchangecode", tcExchangecode ?? string.Empty));
                }

                // The book-type filter applies only when the exchange is also restricted, so
                // passing a nonzero tnEntireexchange drops both filters.
                if (tnEntireexchange == 0 && tnEntireBooktype == 0)
                {
                    lcBooktypecondition = " and booktype = :booktypecode";
                    loParameters.Add(new OracleParameter("booktypecode", tcBooktypecode ?? string.Empty));
                }

                lcSettlementcondition = "";
                // Both bounds must be nonzero and the exchange restricted. The ints are
                // concatenated directly: equal bounds give a single equality, while 3 and 5 give
                // "setttype >= 3 and setttype <= 5".
                if (tnEntireexchange == 0 && tnStartSettlement != 0 && tnEndsettlement != 0)
                {
                    if (tnStartSettlement == tnEndsettlement)
                        lcSettlementcondition = " and setttype = " + tnStartSettlement + "";
                    else
                        lcSettlementcondition = " and setttype >= " + tnStartSettlement + " and setttype <= " + tnEndsettlement + "";
                }


                // Angles 3, 4, 7 and 8 filter on trade date, compared as dd/MM/yyyy text. A
                // one-day range becomes a LIKE with a trailing %, so any text after the date still
                // matches.
                if (System.Math.Abs(tnAngleSelection) == 4 || System.Math.Abs(tnAngleSelection) == 3 ||System.Math.Abs(tnAngleSelection)==7 || System.Math.Abs(tnAngleSelection) == 8)
                {
                    if (tdStartDate == tdEnddate)
                        lcTrandatecondition = " and a.trandate like '" + tdStartDate.ToString("dd/MM/yyyy") + "%' ";
                    else
                    {
                        lcTrandatecondition = " and trandate between '" + tdStartDate.ToString("dd/MM/yyyy") + "' and '" + tdEnddate.ToString("dd/MM/yyyy") + "' ";
                    }
                }

                // Angles 5 and 6 filter on settlement date instead. Here the one-day case uses
                // LIKE without a wildcard, so it matches only the exact formatted text.
                if (System.Math.Abs(tnAngleSelection) == 5 || System.Math.Abs(tnAngleSelection) == 6)
                {
                    if (tdStartDate == tdEnddate)
                        lcTrandatecondition = " and a.settdate like '" + tdStartDate.ToString("dd/MM/yyyy") + "' ";
                    else
                        lcTrandatecondition = " and a.settdate between '" + tdStartDate.ToString("dd/MM/yyyy") + "' and '" + tdEnddate.ToString("dd/MM/yyyy") + "' ";
                }

                string lcDpid = "";
                // Branch scoping applies only to branch ids starting with "H" other than "HO";
                // every other id adds no branch filter. A null or empty gcBranchid makes Substring
                // throw, which ends in the catch block.
                if (loVelmera.gcBranchid.Substring(0, 1) == "H")
                {

                    if (loVelmera.gcBranchid != "HO")
                    {
                        // With gnSubho set, the login covers the list of branches in
                        // gaSubbranchho. Otherwise it is limited to its single gcBranchcode.
                        if (loVelmera.gnSubho == 1)
                        {
                            int i;

                            lcBranchcondition = " and a.branchcode in (";
                            // Builds an IN list of :subhoN placeholders, stopping at the first
                            // blank entry after the current one. For {"B1","B2",""} it emits
                            // ":subho0," and then ":subho1", closes with ")" on seeing the blank,
                            // and gives "in (:subho0,:subho1)" with two parameters.
                            for (i = 0; i <= loVelmera.gaSubbranchho.Length - 1; i++)
                            {
                                lcBranchcondition = lcBranchcondition + ":subho" + i;
                                loParameters.Add(new OracleParameter("subho" + i, loVelmera.gaSubbranchho[i] ?? string.Empty));
                                if ((i + 1 <= loVelmera.gaSubbranchho.Length - 1))
                                {
                                    if (loVelmera.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcBranchcondition = lcBranchcondition + ",";
                                    }
                                    else
                                    {
                                        lcBranchcondition = lcBranchcondition + ")";
                                        break;
                                    }
                                }

                            }

                            // When the loop reaches the last array element without meeting a
                            // blank, no ")" has been written yet, so it is added here.
                            if (!lcBranchcondition.EndsWith(")"))
                            {
                                lcBranchcondition = lcBranchcondition + ")";
                            }

                            // Any of these eight flags switches on a second, parenthesised
                            // OR-group over gaSubbranchcode that narrows rows further.
                            if (loVelmera.gnFamilyfilter == 1 || loVelmera.gnSubFamilyfilter == 1 || loVelmera.gnDealerfilter == 1 ||
                                loVelmera.gnTeamleaderfilter == 1 || loVelmera.gnIntroducerfilter == 1 || loVelmera.gnRelationshipfilter == 1 ||
                                loVelmera.gnCurDealerfilter == 1 || loVelmera.gnCrossdealerfilter == 1)
                            {
                                lcSubbranchcondition = lcSubbranchcondition + " and (";
                                // Each element gets a :subbranchN parameter and one comparison.
                                // The first flag set in the if-chain below picks the column, so
                                // family wins over sub-family, dealer and the rest.
                                for (i = 0; i <= loVelmera.gaSubbranchcode.Length - 1; i++)
                                {
                                    loParameters.Add(new OracleParameter("subbranch" + i, loVelmera.gaSubbranchcode[i] ?? string.Empty));

                                    if (loVelmera.gnFamilyfilter == 1)
                                    {
                                        lcSubbranchcondition = lcSubbranchcondition + " familycode = " +
                                                               ":subbranch" + i;
                                    }
                                    else if (loVelmera.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchcondition = lcSubbranchcondition + " subfamilycode = " +
                                                               ":subbranch" + i;

                                    }
                                    else if (loVelmera.gnDealerfilter == 1)
                                    {
                                        lcSubbranchcondition = lcSubbranchcondition + " dealercode  = " +
                                                               ":subbranch" + i;
                                    }
                                    else if (loVelmera.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchcondition = lcSubbranchcondition + " curdealercode  = " +
                                                               ":subbranch" + i;

                                    }
                                    else if (loVelmera.gnCrossdealerfilter == 1)
                                    {
                                        // Cross-dealer matches the code either as dealer or as the
                                        // party itself. It joins two comparisons on the same
                                        // parameter with OR inside the surrounding parentheses.
                                        lcSubbranchcondition = lcSubbranchcondition + " dealercode  = " +
                                                               ":subbranch" + i + " or a.partycode=" + 
                                                               ":subbranch" + i;
                                    }

                                    else if (loVelmera.gnTeamleaderfilter == 1)
                                    {

                                        lcSubbranchcondition = lcSubbranchcondition + " brokercode  = " +
                                                               ":subbranch" + i;
                                    }
                                    else if (loVelmera.gnIntroducerfilter == 1)
                                    {

                                        lcSubbranchcondition = lcSubbranchcondition + " introducercode  = " +
                                                               ":subbranch" + i;

                                    }
                                    else
                                    {
                                        // Reached only when the relationship flag is the one set.
                                        // That flag enables the group above but has no arm of its
                                        // own in this chain.
                                        lcSubbranchcondition = lcSubbranchcondition + " a.branchcode = " +
                                           ":subbranch" + i;


                                    }



                                    // Uses the same blank-terminated joining as the branch list,
                                    // with " or " between comparisons. The closing parenthesis is
                                    // written here on a blank entry, or below after the last
                                    // element.
                                    if ((i + 1 <= loVelmera.gaSubbranchcode.Length - 1))
                                    {
                                        if (loVelmera.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchcondition = lcSubbranchcondition + " or ";
                                        }
                                        else
                                        {
                                            lcSubbranchcondition = lcSubbranchcondition + ")";
                                            break;
                                        }
                                    }

                                }

                                if (!lcSubbranchcondition.EndsWith(")"))
                                {
                                    lcSubbranchcondition = lcSubbranchcondition + ")";
                                }
                            }
                        }
                        else
                        {
                            lcBranchcondition = " and a.branchcode = " + ":branchcode";
                            loParameters.Add(new OracleParameter("branchcode", loVelmera.gcBranchcode ?? string.Empty));
                        }

                    }
                }

                string lcDataCriteria1 = "";
                // Fixed type codes excluded from the results further down. They are emitted as
                // literal numbers in the SQL.
                lnStartfieldsize = 7;
                lnEndfieldsize = 17;

                // Absolute values 4, 5 and 6 share the transaction-view query; 7 and 8 share the
                // holdings query.
                switch (System.Math.Abs(tnAngleSelection))
                {
                    case 4:
                    case 5:
                    case 6:
                        {
                            // tcDatacriteria is compared exactly, leading space included. Either
                            // of the two values requires a scrip opening date, and anything else
                            // adds no condition.
                            switch (tcDatacriteria)
                            {
                                case " opening date":
                                    {
                                        lcDataCriteria1 = " and b.openingdate is not null";
                                        break;
                                    }
                                case " opening":
                                    {
                                        lcDataCriteria1 = " and b.openingdate is not null";
                                        break;
                                    }
                            }

                            // One firmnumber parameter is bound to every :firmnumber placeholder
                            // in the joins below.
                            loParameters.Add(new OracleParameter("firmnumber", loVelmera.gcFirmnumber ?? string.Empty));

                            // decode(sign(trxtype), ...) labels positive codes BUY and Pending,
                            // zero NA, and negative codes SELL and Complete. The columns trxtype,
                            // activetagtype, physlip, earlierentryid, tenderno, entitylotno,
                            // active, approavals and reappavals must stay selected, because the
                            // row pass after Fill reads them by name.
                            lcQuery = lcQuery + @"select a.isin2 ISIN, a.firmnumber ""Firmnumber"", a.scripcode ""Scrip Code"",scripname ""Scrip Name"",settflag ""Sett. Flag"", settppcode ""Sett. Type"",decode(sign(trxtype), 1, 'BUY', 3, 'BUY', 0, 'NA', 'SELL') transactiontype,
a.ddppid DPID,a.ddpcltid Clientid,decode(sign(trxtype), 1, 'Pending', 3, 'Pending', 0, 'NA', 'Complete') transactionstatus,
a.deptrxid transactionid,trxdate ""Transaction Date/Time"",a.branchcode,a.partycode,a.segmentcode,qty ""Quantity"",deptrxdate, custodian account,
familypartycode,detaileddesc comments,vtype,angle,systemtime,stckrecno,tyingsegmentrecno,tradersignon ""Rate of Interest"", e.openingdate,f.sentdate,f.senteracctno,f.settcode ,a.deptrxdate ""Valuation date"",g.accountnumber,g.receiveracctno,g.entitycode,g.receivername,g.receiveraddrp1,g.receiveraddrp2,g.receiveraddrp3,
g.receivercity,g.receiverpincode,g.receivercountry,g.receiverphonep,g.receiverfaxp,g.receiveremailp,g.receiverdetails, gen_numb_01 , gen_numb_02 , gen_numb_03 , gen_date_01 , gen_date_02 , gen_char_01 , gen_char_02 , gen_char_03 ,gen_char_04 ,
a.ddptrxid ""Ddptrxid"",a.ddpinorout ""Account Depository"",trxtype,h.trantypedesc, entityname ""Account name"", settlementid,
isslip, physlip, tendercode, creationdate, a.activetagtype, a.active, a.earlierentryid, a.tenderno, a.entitylotno, a.approavals, a.reappavals
from vw_dmattransactiondetails_multientitylot a left join tblscrips b on a.scripcode=b.scripcode";
                            lcQuery = lcQuery + @"
 left join entitymaster g  on g.stpaccountnumber=a.ddpcltid and g.ddpid=a.ddpinorout   and g.branchcode = a.branchcode and g.firmnumber = :firmnumber ";
                            lcQuery = lcQuery + @"
 left join instruction f on a.ddppid=f.ddpid and f.ddpcltid=a.ddpcltid and a.deptrxid=f.deptrxid  and a.deptrxtype=f.exctrxtype and f.firmnumber = :firmnumber ";
                            lcQuery = lcQuery + @"
 left join DMATOPENINGSLIP e on a.ddppid=e.depositorycode and e.bodclientid=a.ddpcltid
and a.partycode=e.partycode and e.firmnumber = :firmnumber ";
                            lcQuery = lcQuery + @"
 left join tblgroup d on a.groupcode=d.groupcode";
                            lcQuery = lcQuery + @" and d.firmnumber = :firmnumber ";
                            lcQuery = lcQuery + @"
left join tbldmattrxtypemaster h on a.trxtype=h.tabletrxcode and h.trxdesc=0";
                            // where 1 = 1 lets every optional fragment start with " and", whether
                            // or not earlier fragments are present.
                            lcQuery = lcQuery + @"
where 1 = 1" + lcExchangecondition + lcBooktypecondition + lcSettlementcondition + lcTrandatecondition;
                            // tcMainString and tcSubString are inserted as raw SQL after the fixed
                            // filters. The caller must therefore supply each one either empty or
                            // beginning with " and".
                            lcQuery = lcQuery + tcMainString + tcSubString + lcBranchcondition + lcSubbranchcondition + " " + lcDataCriteria1 + " ";
                            lcQuery = lcQuery + " and a.trxtype <> " + lnStartfieldsize + " ";
                            lcQuery = lcQuery + " and a.trxtype <> " + lnEndfieldsize + " ";
                            lcQuery = lcQuery + @"
order by a.partycode, a.branchcode, a.isin2";
                        }
                        break;
                    case 7:
                    case 8:
                        {
                            switch (tcDatacriteria)
                            {
                                case " opening date":
                                    {
                                        lcDataCriteria1 = " and b.openingdate is not null";
                                        break;
                                    }
                                case " opening":
                                    {
                                        lcDataCriteria1 = " and b.openingdate is not null";
                                        break;
                                    }
                            }

                            lcDpid = "";
                            string lcCondition;
                            // Only angle 8 puts the constant "purchaseinout" into the condition
                            // column emitted for every row.
                            lcCondition = Math.Abs(tnAngleSelection) == 8 ? "purchaseinout" : "";

                            loParameters.Add(new OracleParameter("firmnumber", loVelmera.gcFirmnumber ?? string.Empty));

                            lcQuery = lcQuery + @"select UPPER(isin1) ISIN, partycode accountnumber,
a.scripcode, '" + lcDpid + @"' dpid, custodianaccount Account,parvalue Qty,a.branchcode ,settflag ""Sett. Flag"",
valtablename,trnxservicetaxrate DPcharges, trxactivetagtype detailed, 
fnCheckActiveTag(trxactivetagtype) detaileddesc,isslip,patid,e.dpcode,e.dpname,rolltype ""Transaction Type"",par_value ,
fa ,sb,params, a.physlip, a.trxtype, a.activetagtype, a.active, a.earlierentryid, a.tenderno, a.entitylotno, a.approavals, a.reappavals";
                            // The firm number is also returned as a selected column, taken from
                            // the same bind parameter used by the joins.
                            lcQuery = lcQuery + @", '" + lcCondition + "' condition, :firmnumber Firmnumber ";
                            lcQuery = lcQuery + @"
from dpholdingtransaction a left join tblscrips b on a.scripcode=b.scripcode 
 left join dpdetailmaster e on a.adddpcode = e.dpcode 
 left join entitymaster g  on g.stpaccountnumber=a.partycode and g.branchcode = a.branchcode and g.firmnumber = :firmnumber ";
                            lcQuery = lcQuery + @"
 left join tblgroup d on a.groupcode=d.groupcode and d.firmnumber = :firmnumber ";
                            lcQuery = lcQuery + @"
where 1 = 1" + lcExchangecondition + lcBooktypecondition + lcSettlementcondition + lcTrandatecondition + " ";
                            lcQuery = lcQuery + tcMainString + tcSubString + lcBranchcondition + lcSubbranchcondition + " " + lcDataCriteria1 + " ";
                            // Holdings exclude rolltype 7 and trxtype 17, whereas the transaction
                            // query excludes both codes on trxtype.
                            lcQuery = lcQuery + " and a.rolltype <> " + lnStartfieldsize + " ";
                            lcQuery = lcQuery + " and a.trxtype <> " + lnEndfieldsize + " ";
                            lcQuery = lcQuery + @"
order by partycode, a.branchcode,valtablename,isin";
                            break;

                        }

                }

                // The adapter is kept on loVelmera, replacing any earlier one, and uses its shared
                // connection, which every exit path below closes if open.
                loVelmera.moDataadapter = new OracleDataAdapter(lcQuery, loVelmera.gcConn);
                // Binding by name is needed because placeholders repeat and appear in an order
                // unrelated to the parameter list. Positional binding would pair values with the
                // wrong placeholders.
                loVelmera.moDataadapter.SelectCommand.BindByName = true;
                loVelmera.moDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());

                // Fill opens a closed connection for the call and closes it again afterwards,
                // while an already open one stays open; hence the state checks below.
                loVelmera.moDataadapter.Fill(Dt);

                // An empty result returns null, not an empty table, and sets the message for the
                // caller.
                if (Dt.Rows.Count == 0)
                {
                    loVelmera.gcErrormessage = "No records found";

                    if (((loVelmera.gcConn.State) == ConnectionState.Open))
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                // Status pass for angles 4, 5, 7 and 8; rows for angle 6 keep the active value
                // read from the database.
                switch (Math.Abs(tnAngleSelection))
                {
                    case 4:
                    case 5:
                    case 7:
                    case 8:
                        {


                            for (lnTemp = 0; lnTemp <= Dt.Rows.Count - 1; lnTemp++)
                            {
                                loRow = null;
                                // Later checks overwrite earlier ones, so their order decides the
                                // final code. A row starts at 2 when its trxtype text equals the
                                // first code, or equals the second code with a nonzero
                                // activetagtype.
                                if ((Convert.ToString(Dt.Rows[lnTemp]["trxtype"]) == "95599" || ((Convert.ToString(Dt.Rows[lnTemp]["trxtype"]) == "1066106610661066" && Convert.ToInt32(Dt.Rows[lnTemp]["activetagtype"]) != 0))))
                                {
                                    Dt.Rows[lnTemp]["active"] = 2;
                                }

                                // Sets 3, replacing a 2, when physlip is present. It also sets 3
                                // for the second code with a nonzero tag, an earlier entry and a
                                // tender number, but no lot number.
                                if (Dt.Rows[lnTemp]["physlip"] != DBNull.Value
                                    || ((Convert.ToString(Dt.Rows[lnTemp]["trxtype"]) == "1066106610661066"
                                         && Convert.ToInt32(Dt.Rows[lnTemp]["activetagtype"]) != 0
                                         && Dt.Rows[lnTemp]["earlierentryid"] != DBNull.Value
                                         && Dt.Rows[lnTemp]["tenderno"] != DBNull.Value
                                         && Dt.Rows[lnTemp]["entitylotno"] == DBNull.Value
                                        )))
                                {
                                    Dt.Rows[lnTemp]["active"] = 3;
                                }

                                // An absolute tag type of 8 overrides everything with 6. This
                                // Convert.ToInt32 runs for every row, so a DBNull activetagtype
                                // throws and the method returns null through the catch block.
                                if (Math.Abs(Convert.ToInt32(Dt.Rows[lnTemp]["activetagtype"])) == 8)
                                {
                                    Dt.Rows[lnTemp]["active"] = 6;
                                }

                                else if (loRow != null)
                                {
                                    if (tnIncludebendetails == 0)
                                    {
                                        Dt.Rows[lnTemp].Delete();
                                    }

                                    else if (Convert.ToDouble(Dt.Rows[lnTemp]["approavals"]) > 0)
                                    {
                                        Dt.Rows[lnTemp]["active"] = 4;
                                    }

                                    else
                                    {
                                        Dt.Rows[lnTemp]["active"] = 5;
                                    }

                                }

                                else if (Convert.ToDouble(Dt.Rows[lnTemp]["reappavals"]) > 0)
                                {
                                    // Reached when the tag type isn't 8 and loRow is null. A
                                    // positive reappavals count then replaces an earlier 2 or 3
                                    // with 1; for example, physlip present, tag 0 and reappavals 2
                                    // end as 1.
                                    Dt.Rows[lnTemp]["active"] = 1;
                                }

                            }
                        }
                        break;
                }
                switch (Math.Abs(tnAngleSelection))
                {

                    case 4:
                    case 7:
                    case 8:
                        // DefaultView.Sort only orders the view, so ToTable copies the rows into a
                        // new table in that order, and that table replaces Dt.
                        Dt.DefaultView.Sort = "physlip asc,[Sett. Flag] asc,isin asc";
                        Dt = Dt.DefaultView.ToTable();
                        break;
                    case 5:
                    case 6:
                    default:
                        // Angles 5, 6 and any other value sort by party first, then by settlement
                        // flag, ISIN and scrip code.
                        Dt.DefaultView.Sort = "partycode asc,[Sett. Flag],isin asc,[Scrip Code] asc";
                        Dt = Dt.DefaultView.ToTable();
                        break;
                }

                // On success the message holds the row count, for example "Rows :12".
                loVelmera.gcErrormessage = "Rows :" + Dt.Rows.Count.ToString();

                if (((loVelmera.gcConn.State) == ConnectionState.Open))
                {
                    loVelmera.gcConn.Close();
                }
                return Dt;
            }
            catch (Exception erre)
            {
                int lnError = 0;
                // lnError stays 0 unless the stack trace contains "line N", which appears only
                // when debug symbols are available. When it does appear, the first such number is
                // taken.
                if (Regex.IsMatch(erre.StackTrace, "line "))
                {
                    if (Regex.Match(erre.StackTrace, "line ").Index > 0)
                    {
                        int.TryParse(Regex.Match(erre.StackTrace, @"line (\d+)").Groups[1].Value, out lnError);
                    }
                }

                loVelmera.gcErrormessage = "Error:" + erre.Message + Environment.NewLine + " In Function : " + MethodBase.GetCurrentMethod().Name + " in line no:" + lnError;
                if (((loVelmera.gcConn.State) == ConnectionState.Open))
                {
                    loVelmera.gcConn.Close();
                }
                // The log entry carries the stack trace, the composed message, the firm number,
                // the user id joined with the login IP, and the SQL text built so far.
                loVelmera.WriteToErrorLog("Demat transaction Report", erre.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber,
                       loVelmera.gcUserid + loVelmera.gcLoginipaddress,
                        lcQuery);

                // A failure returns null just like an empty result. Callers tell the two apart by
                // gcErrormessage, which starts with "Error:" here and reads "No records found"
                // otherwise.
                return null;
            }
        }
    }
}
