/*
 * Builds and runs one Oracle query over Gametran joined to the head-office, base-level and
 * Masterhead tables. It then drops every fetched row whose computed unit value equals its
 * upallowatho and returns the remaining rows as a DataTable. All inputs come from the loVelmera
 * session: its connection, firm and user ids, branch id and code, sub-branch arrays and filter
 * flags. These decide which extra per-level columns are spliced into the select list. The adapter
 * used is left on loVelmera.moDataadapter. Failures return null with loVelmera.gcErrormessage set;
 * the exception path also closes the connection and writes the error log, while a successful call
 * leaves the connection open.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;

namespace tranpluspos
{
public partial class tranposplus
{

/// <summary>
/// Returns null without querying in two cases. If the connection is not open, the message is
/// appended and the connection is left alone. If a 64-bit OS runs this as a 32-bit process, the
/// message is replaced and the connection is closed.
/// </summary>
public DataTable updatelottransaction
    (int tnAngleselection, Velmera.branomex loVelmera)
{
  string lcSqlCommand=string.Empty;
  DataTable tbltempuplevel;//for getting allowcoversets at different level
  int lnCnt;
  string lcUplevelselect;
  string lcUplevelselect1;
  string lcUplevelselect2;
  int lnI;
  double lnValue;
  try
  {
    if(loVelmera.gcConn.State!=ConnectionState.Open)
    {
      loVelmera.gcErrormessage=loVelmera.gcErrormessage+"Connection is not Open" ;
      return null;
    }
    if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
    {
      loVelmera.gcErrormessage="Operating System: x64, Process: x86,Requires Running in x64 Process";
      if(loVelmera.gcConn.State==ConnectionState.Open){loVelmera.gcConn.Close();}
      return null;
    }
    tbltempuplevel=new DataTable();
    // The three fragments start empty, so a branch id that does not start with '0', or that equals
    // '0000', adds no extra columns to the select list.
    lcUplevelselect="";
    lcUplevelselect1="";
    lcUplevelselect2="";
    // Single quotes are doubled so the firm number and user id can sit inside the quoted SQL
    // literals built below; a null value becomes an empty string.
    string lcFirmnumber=(loVelmera.gcFirmnumber??string.Empty).Replace("'","''");
    string lcUserid=(loVelmera.gcUserid??string.Empty).Replace("'","''");
    // Substring(0,1) throws on an empty or null gcBranchid, which lands in the catch below and
    // returns null.
    if(loVelmera.gcBranchid.Substring(0,1)=="0")
    {
      if(loVelmera.gcBranchid!="0000")
      {
        // With gnSubho set, per-sub-branch columns are built; otherwise the else at the end adds
        // single _00 columns from the gocode tables, using gcBranchcode as a column-name suffix.
        if(loVelmera.gnSubho==1)
        {
        // A list of up to 75 sub-branch entries, or any length under individual login, gives one
        // pair of columns per entry. A longer list without individual login switches to two
        // correlated subqueries keyed on firm, user and item.
        if (loVelmera.gaSubbranchho.Length<=75||loVelmera.gnIndividuallogin==1)
        {
          lcUplevelselect="";
          lcUplevelselect1="";
          // Each entry adds a Max(...) column to lcUplevelselect and a c-prefixed column to
          // lcUplevelselect1, both ending in a comma. When the next entry is blank, both also get
          // the betamt INSTRING column and the loop stops. For example, {"A","B",""} yields
          // columns for A and B, then the betamt column. A list with no blank entry gets no betamt
          // column.
          for(lnI=0;lnI<=loVelmera.gaSubbranchho.Length-1;lnI++)
          {
          lcUplevelselect=lcUplevelselect+"Max("+loVelmera.gaSubbranchho[lnI]+".upallowatho"+") upallowsetho_" +loVelmera.gaSubbranchho[lnI]+",";
          lcUplevelselect1=lcUplevelselect1+"c"+loVelmera.gaSubbranchho[lnI]+".upallowatho allowsetatho_" +loVelmera.gaSubbranchho[lnI]+",";
          if(lnI+1<= loVelmera.gaSubbranchho.Length-1)
          {
            if(loVelmera.gaSubbranchho[lnI+1].Trim()!=string.Empty)
            {
              lcUplevelselect=lcUplevelselect+"";
              lcUplevelselect1=lcUplevelselect1+"";
            }
            else
            {
              lcUplevelselect=lcUplevelselect+"Gametran.betamt INSTRING,";
              lcUplevelselect1=lcUplevelselect1+"Gametran.betamt INSTRING,";
              break;
            }
          }
        }
        }
        else
        {
          // Both subqueries are correlated on Gametran.itemcode, and each yields a single _00
          // column.
          lcUplevelselect="(Select Max(case when Baselevelhodetail.allowupsetatho="+"'F' THEN Hodetail.allowupsetatho ELSE Hodetail.allowupsetatho END) From Hodetail Inner Join Baselevelhodetail On Baselevelhodetail.ItemCode=Hodetail.ItemCode";
          lcUplevelselect=lcUplevelselect+" Where Hodetail.firmnumber='"+lcFirmnumber+"' and Hodetail.userid='"+lcUserid+"' and Hodetail.ItemCode=Gametran.itemcode)";
          lcUplevelselect=lcUplevelselect+" upallowsetho_00,";
          lcUplevelselect1="(Select Max(Baselevelhodetail.allowsetatho) From Hodetail Inner Join Baselevelhodetail On Baselevelhodetail.ItemCode=Hodetail.ItemCode";
          lcUplevelselect1=lcUplevelselect1+" Where Hodetail.firmnumber='"+lcFirmnumber+"' and Hodetail.userid='"+lcUserid+"' and Hodetail.ItemCode=Gametran.itemcode)";
          lcUplevelselect1=lcUplevelselect1+" allowsetatho_00,";
        }
        // Only the first flag set in the if-chain below decides the column suffix for every entry.
        // When gnRelationshipfilter is the only flag set, it falls to the final else and gives the
        // mg columns.
        if(loVelmera.gnFamilyfilter==1||loVelmera.gnSubFamilyfilter==1||loVelmera.gnDealerfilter==1||loVelmera.gnTeamleaderfilter==1||loVelmera.gnIntroducerfilter==1||loVelmera.gnRelationshipfilter==1||loVelmera.gnCurDealerfilter==1||loVelmera.gnCrossdealerfilter==1)
        {
          for(lnI=0;lnI<=loVelmera.gaSubbranchcode.Length-1;lnI++)
          {
            if(loVelmera.gnFamilyfilter==1)
            {
              lcUplevelselect2=lcUplevelselect2+loVelmera.gaSubbranchcode[lnI]+".upallowatfm upallowsetfm_" +loVelmera.gaSubbranchcode[lnI]+",";
            }
            else if(loVelmera.gnSubFamilyfilter==1)
            {
              lcUplevelselect2=lcUplevelselect2+loVelmera.gaSubbranchcode[lnI]+".upallowatsf upallowsetsf_" +loVelmera.gaSubbranchcode[lnI]+",";
            }
            else if(loVelmera.gnDealerfilter==1)
            {
              lcUplevelselect2=lcUplevelselect2+loVelmera.gaSubbranchcode[lnI]+".upallowatde upallowsetde_" +loVelmera.gaSubbranchcode[lnI]+",";
            }
            else if(loVelmera.gnCurDealerfilter==1)
            {
              lcUplevelselect2=lcUplevelselect2+loVelmera.gaSubbranchcode[lnI]+".upallowatcd upallowsetcd_" +loVelmera.gaSubbranchcode[lnI]+",";
            }
            else if(loVelmera.gnCrossdealerfilter==1)
            {
              lcUplevelselect2=lcUplevelselect2+loVelmera.gaSubbranchcode[lnI]+".upallowatcd upallowsetcd_" +loVelmera.gaSubbranchcode[lnI]+",";
            }
            else if(loVelmera.gnTeamleaderfilter==1)
            {
              lcUplevelselect2=lcUplevelselect2+loVelmera.gaSubbranchcode[lnI]+".upallowattd upallowsettd_" +loVelmera.gaSubbranchcode[lnI]+",";
            }
            else if(loVelmera.gnIntroducerfilter==1)
            {
              lcUplevelselect2=lcUplevelselect2+loVelmera.gaSubbranchcode[lnI]+".upallowatit upallowsetit_" +loVelmera.gaSubbranchcode[lnI]+",";
            }
            else
            {
              lcUplevelselect2=lcUplevelselect2+loVelmera.gaSubbranchcode[lnI]+".upallowatmg upallowsetmg_" +loVelmera.gaSubbranchcode[lnI]+",";
            }
            // As in the sub-branch loop, a blank next entry appends the betamt column and stops
            // the loop.
            if(lnI+1<= loVelmera.gaSubbranchcode.Length-1)
            {
              if(loVelmera.gaSubbranchcode[lnI+1].Trim()!=string.Empty)
              {
                lcUplevelselect2=lcUplevelselect2+"";
              }
              else
              {
                lcUplevelselect2=lcUplevelselect2+"Gametran.betamt INSTRING,";
                break;
              }
            }
          }
        }
        }
        else
        {
          // lcUplevelselect1 is assigned here while lcUplevelselect is appended to; both are still
          // empty at this point, so the result is the same either way.
          lcUplevelselect=lcUplevelselect+ "Max(case when Baselevelhodetailgocode.allowupsetatho='F' THEN Hodetailgocode.allowupsetatho" + loVelmera.gcBranchcode + " ELSE Hodetailgocode.allowupsetatho END) upallowsetho_00,";
          lcUplevelselect1="Max(Baselevelhodetailgocode.allowsetatho" + loVelmera.gcBranchcode + ") allowsetatho_00,";
        }
      }
    }

    // The inner select groups Gametran rows and takes Max over the joined head-office, Masterhead
    // and per-level columns. The fragments land between Batno and the fixed 'X' upallowsetfm
    // column, and each ends in a comma so the column list stays well formed. NVL turns a missing
    // Hodetail.upallowatho into 0, so the comparison in the loop below never meets a DBNull there.
    lcSqlCommand=lcSqlCommand+" Select gametran.* ";
    lcSqlCommand=lcSqlCommand+" from ( ";
    lcSqlCommand=lcSqlCommand+" Select distinct gametran.branchcode,gametran.drgamecode, gametran.gameno, ";
    lcSqlCommand=lcSqlCommand+" gametran.gamenumber, gametran.gameqty, gametran.origamenumber,";
    lcSqlCommand=lcSqlCommand+" gametran.barcode,gametran.itemcode,gametran.itemname, ";
    lcSqlCommand=lcSqlCommand+" gametran.size,gametran.type ,gametran.bettype,gametran.betamt, gametran.drgameno, ";
    lcSqlCommand=lcSqlCommand+" gametran.firmnumber ,gametran.insertdate ,gametran.marketcode,gametran.Batno, "+lcUplevelselect+lcUplevelselect2+lcUplevelselect1+"'X' upallowsetfm, ";
    lcSqlCommand=lcSqlCommand+" Max(Masterhead.unit) unit, Max(Masterhead.unitval1) unitval1, Max(Masterhead.unitval2) unitval2, Max(Masterhead.comission) comission, NVL(Max(Hodetail.upallowatho),0) upallowatho ";
    lcSqlCommand=lcSqlCommand+ " From Gametran Inner Join Baselevelhodetailgocode ";
    lcSqlCommand=lcSqlCommand+ " On Gametran.itemcode=Baselevelhodetailgocode.itemcode and Gametran.drgamecode=Baselevelhodetailgocode.drgamecode ";
    lcSqlCommand=lcSqlCommand+ " Left Join Hodetailgocode on Hodetailgocode.itemcode=Gametran.itemcode";
    lcSqlCommand=lcSqlCommand+" Inner Join Masterhead on Gametran.marketcode=Masterhead.marketcode ";
    lcSqlCommand=lcSqlCommand+" Inner Join Baselevelhodetail on Baselevelhodetail.ItemCode=gametran.ItemCode and Gametran.drgamecode=Baselevelhodetail.drgamecode ";
    lcSqlCommand=lcSqlCommand+" Left Join Hodetail on Hodetail.ItemCode=gametran.ItemCode ";
    lcSqlCommand=lcSqlCommand+ "  Where Gametran.firmnumber='"+lcFirmnumber+"' " ;
    lcSqlCommand=lcSqlCommand+"  Group By Gametran.marketcode,Gametran.barcode,Gametran.itemcode,Gametran.drgamecode,Gametran.gameno,Gametran.gamenumber,";
    lcSqlCommand=lcSqlCommand+ "Gametran.itemname,Gametran.size, Gametran.type, Gametran.betamt ,";
    lcSqlCommand=lcSqlCommand+" Gametran.bettype ,Gametran.gameqty, Gametran.origamenumber ,Gametran.drgameno ,Gametran.firmnumber ,";
    lcSqlCommand=lcSqlCommand+" Gametran.insertdate,Gametran.trandatemultifun ,Gametran.COLUMNNO,Gametran.BRANCHCODE ,gametran.Batno ";
    lcSqlCommand=lcSqlCommand+" ) gametran Order BY Gametran.Itemcode,Gametran.Gameno ";
    // The adapter is stored on the session, replacing any adapter an earlier call left there.
    loVelmera.moDataadapter=new OracleDataAdapter(lcSqlCommand, loVelmera.gcConn);
    int lnRowCnt= loVelmera.moDataadapter.Fill(tbltempuplevel);
    // Rows are only marked Deleted here and are removed by AcceptChanges after the loop. Each
    // row's fields are read before its own Delete, since reading a deleted row throws.
    for(lnCnt=tbltempuplevel.Rows.Count-1;lnCnt>=0;lnCnt--)
    {
      lnValue=0;
      // The trimmed bet type chooses how lnValue is computed. A type not listed keeps lnValue at
      // 0, so that row is deleted whenever its upallowatho is 0.
      switch(Convert.ToString(tbltempuplevel.Rows[lnCnt]["bettype"]).Trim())
      {
        case "TAKEN change-M":
        case "TAKEN change-A":
        case "GNFR":
        case "AGNFR":
        case "NCV":
        case "PC":
        case "PRC":
          // Passes quantity, type, size, amount and the untrimmed bet type to
          // loVelmera.Qtytounitconversion.
          lnValue=loVelmera.Qtytounitconversion
        (Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["gameqty"]),
          Convert.ToString(tbltempuplevel.Rows[lnCnt]["type"]).Trim(),
          Convert.ToString(tbltempuplevel.Rows[lnCnt]["size"]).Trim(),
          Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["betamt"]),
          Convert.ToString(tbltempuplevel.Rows[lnCnt]["bettype"]));
          break;
        case "SET":
        case "BOX":
        case "KLABOX":
        case "K0LA":
          lnValue =Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["gameqty"])*
          Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["betamt"])/
          (Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["unit"])*
          Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["unitval1"]));
          break;
        case "BOXCC":
        case "KLABOXCC":
          // Example: gameqty 2, betamt 10, comission 3, unit 2, unitval1 5 and unitval2 3 give
          // 2*10*3/(2*5*3) = 2.
          lnValue=Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["gameqty"])*
          Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["betamt"])*
          Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["comission"])/
          (Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["unit"])*
          Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["unitval1"])*
          Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["unitval2"]));
          break;
      }
      // This is exact double equality, so a computed 4.0000001 against an upallowatho of 4 keeps
      // the row.
      if(lnValue==Convert.ToDouble(tbltempuplevel.Rows[lnCnt]["upallowatho"]))
      {
        tbltempuplevel.Rows[lnCnt].Delete();
      }
    }
    // Commits the deletions so the returned table holds only rows whose value differed from
    // upallowatho.
    tbltempuplevel.AcceptChanges();
    return tbltempuplevel;
  }
  catch(Exception loEx)
  {
    // The line number is read from the first ':line N' in the stack trace, which appears only when
    // line information is available; otherwise it stays 0.
    int lnLinenumber=0;
    if(Regex.IsMatch(loEx.StackTrace, @":line "))
    {
      if(Regex.Match(loEx.StackTrace, @":line ").Index>0)
      {
        lnLinenumber=Convert.ToInt32(Regex.Match(loEx.StackTrace, @":line (\d+)").Groups[1].Value);
      }
    }
    loVelmera.gcErrormessage="ERROR :"+loEx.Message+Environment.NewLine+"METHOD: "+System.Reflection.MethodBase.GetCurrentMethod().Name +"Line: "+ lnLinenumber;
    // Unlike the not-open check, this path closes the connection before logging. The logged SQL is
    // whatever lcSqlCommand held when the exception occurred, which is empty if the failure came
    // before the query was built.
    if(loVelmera.gcConn.State==ConnectionState.Open){loVelmera.gcConn.Close();}
    loVelmera.WriteToErrorLog("Methodname :updatelottransaction ", loEx.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber,loVelmera.gcUserid+loVelmera.gcLoginipaddress,lcSqlCommand);
    return null;
  }
}

}
}
