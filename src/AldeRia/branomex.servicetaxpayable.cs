/*
 * Builds one Oracle query that lists location service charges for a chosen set of vendors over a
 * date range, together with transaction-charge and SEBI-fee rows, invoice references and vendor
 * area, city and state names, and returns the rows as a DataTable. Callers pass WHERE-clause
 * fragments for the vendor set and for the two charge kinds; these are trimmed and spliced into
 * subqueries of the SQL text. All work goes through the passed Velmera.branomex object: its gcConn
 * must already be open, and each exit after that check closes it. Its gcErrormessage receives
 * either the record count or the failure text, and its moDataadapter is replaced on each run. A
 * null return means failure.
 */
using Velmera;
using System;
using System.Data;
using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;
using System.Linq;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Xml.Schema;
using System.Reflection;
using Microsoft.VisualBasic;
using Chilkat;

namespace AldeRia
{
    public partial class branomex
    {
        /// <summary>
        /// Returns the result rows, or null when the connection is not open, when a 32-bit process
        /// runs on a 64-bit OS, or when anything throws. tcMultiFirm, tcTrxcharge and tcSebiFees
        /// are raw condition text that ends up after a WHERE. tcScripcharges only picks between the
        /// two query builds below.
        /// </summary>
        public DataTable getServicetaxPayable(DateTime tdFromdate, DateTime tdTodate, string tcScripcharges, string tcTrxcharge, string tcSebiFees, string tcMultiFirm, string tcFinancialyear, Velmera.branomex loVelmera)
        {
            String lcSql = string.Empty;
            String multifirm, trxcharge, sebifees;
            DataTable loDataTable;
            string lcErrmsg;
            try
            {
                // The method never opens the connection itself, so the caller must open gcConn
                // before each call; a closed connection returns null without touching the
                // database.
                if (loVelmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "CONNECTION_CLOSED";
                    return null;
                }
                // On a 64-bit OS a 32-bit process is turned away before any SQL is built, and the
                // open connection is closed, so the caller must reopen it before trying again.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "Operating system not 64bit ";
                        if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // The vendor fragment becomes "afunstandcharge,azone,avendor FROM
                // adm_locationmaster where <condition>", later wrapped as "select avendor from
                // (select …)" to yield the vendor id list; each ":NULL:::" marker in the caller's
                // text becomes a space.
                multifirm = "";
                if (tcMultiFirm.Trim() != string.Empty)
                {
                    multifirm = multifirm + " afunstandcharge,azone,avendor FROM adm_locationmaster where ";
                    multifirm = multifirm + tcMultiFirm.Replace(":NULL:::", " ");
                }
                // Drops the last two characters of the trimmed fragment, so the caller's condition
                // must end with two characters meant to be cut. An empty tcMultiFirm leaves an
                // empty string, Substring(0, -2) throws, and the catch returns null.
                multifirm = multifirm.Trim().Substring(0, multifirm.Trim().Length - 2);

                // Builds the select list for the transaction-charge rows. After the leading 'TRX
                // CHARGES' label it gives 30 positional columns, the same count as the location
                // union members. afunstandcharge lands in the trxcharges slot, avendor in vendor
                // and azone in razo.
                trxcharge = "";
                if (tcTrxcharge.Trim() != string.Empty)
                {
                    trxcharge = trxcharge + " 'S','998389 - OTHER SOFTWARE SERVICES N.E.C. - CAT 8',afunstandcharge,'','','','','','','','',null,null,avendor,null,azone,'','',0,'',0,'',0,0,'','','','','' FROM adm_locationmaster where ";
                    trxcharge = trxcharge + tcTrxcharge.Replace(":NULL:::", " ");
                }
                // Same two-character trim as the vendor fragment. The text that remains must
                // accept a following " and afunstandcharge>0", and an empty tcTrxcharge throws
                // here.
                trxcharge = trxcharge.Trim().Substring(0, trxcharge.Trim().Length - 2);
                sebifees = "";
                if (tcSebiFees.Trim() != string.Empty)
                {
                    sebifees = sebifees + " 'S','998389 - OTHER SOFTWARE SERVICES N.E.C. - CAT 8',afunstandcharge,'','','','','','','','',null,null,avendor,null,azone,'','',0,'',0,'',0,0,'','','','','' FROM adm_locationmaster where ";
                    sebifees = sebifees + tcSebiFees.Replace(":NULL:::", " ");
                }
                // Same trim for the SEBI-fee fragment; an empty tcSebiFees throws and the method
                // returns null.
                sebifees = sebifees.Trim().Substring(0, sebifees.Trim().Length - 2);

                // The adapter fills this table; an empty result still gives a table with zero
                // rows, not null.
                loDataTable = new DataTable();

                // Both branches build the same query. The only textual difference is that the
                // second union member of the else branch refers to am_po directly instead of
                // through the alias am.
                if (tcScripcharges == "SCRIP CHARGES")
                {
                    lcSql = "";
                    // The outer select wraps the grouped subquery d and adds isguessamt, which is
                    // 0 when gsttype is 'EXEMPT' and 1 otherwise, plus vendor, area, city and
                    // state names from the joins at the end.
                    lcSql += " select d.*,g.vendorname,(case when(gsttype='EXEMPT') then 0 else 1 end) isguessamt,h.areaname, ";
                    lcSql += " i.cityname,j.statedesc ";
                    lcSql += " from ";
                    // Per group, vservice is summed after prorating by days. For example, vservice
                    // 3650 over numberofdays 10 gives round(3650/365*10) = 100. Rows whose
                    // punchdate equals the fixed cutoff date keep their full rounded amount.
                    lcSql += " (SELECT  x.aentryid, x.aaccid, sum(case when punchdate=to_date('2017-06-30','YYYY-MM-DD') then round(vservice) else round((vservice/'365') * numberofdays) end)vservice,";
                    lcSql += " x.afromdate, x.atodate, '' as contractvendor, x.vendor,";
                    // The tax column is the text '18' for punch dates on or after a fixed cutoff
                    // and '15' before it; swachtatax is always 0.
                    lcSql += " (case when punchdate>= '2017-07-01' then '18' else '15' end) servicetax,0 as swachtatax,";
                    lcSql += " x.razo,x.companyname,gstin,x.code,x.gsttype,sacCode,c.aentrytype,x.apunchdate,x.securitydeposit,";
                    // listagg joins every distinct-group value into one comma-separated string
                    // ordered by value. refdocno joins the largest invoice number and suffix with
                    // '//'. reversalinvoice takes the single maximum from the d subquery.
                    lcSql += " listagg(c.apocustomer,',') within group (order by c.apocustomer) as apocustomer, ";
                    lcSql += " listagg(arecieveddocumentrefparti,',') within group (order by arecieveddocumentrefparti) as refparti, max(a.anumber)||'//'||max(a.asuffix) as refdocno,max(d.anumber) as reversalinvoice, ";
                    lcSql += " listagg(pono,',') within group (order by pono) as pono,  listagg(c.invoiceNumber,',') within group (order by c.invoiceNumber) as POInvNo,listagg(c.invoiceDate,',') within group (order by c.invoiceDate) as POInvDt, ";
                    lcSql += " x.vendupgradable,x.avalidvoucher,  SAC_N, SAC_D,punchdate,'' as asuffix,numberofdays, ";
                    lcSql += " 0 as afinalbrokamt,0 as aproposedbrokamt,  0 as countofcontractuser,0 as isnationwide,count(eventcode)eventcode,x.clientcode ";
                    lcSql += " FROM ( ";
                    // First union member: location rows whose apunchdate lies in the range. Its
                    // column names (SAC_Scrapper, SAC_N, …, clientcode) name the columns of the
                    // whole union, so every later member must keep the same 30-column order.
                    lcSql += " select '' SAC_Scrapper,'S'SAC_N, '998389 - OTHER SOFTWARE SERVICES N.E.C. - CAT 8'SAC_D,0 as trxcharges ,'' companyname,'' gstin,";
                    lcSql += " '' code,'' sacCode,'' gsttype,'' as punchdate,";
                    lcSql += " jg.aentryid,jg.aaccid,jg.atodate,jg.afromdate,jg.vendor,jg.apunchdate,jg.razo,arecieveddocumentrefparti,am.apono pono, ";
                    lcSql += " jg.vservice,jg.avalidvoucher,securitydeposit,jg.vendupgradable as vendupgradable,numberofdays,guessamt, ";
                    lcSql += " recxpires,transtype,eventcode,remarks,jg.clientcode from ( ";
                    lcSql += " SELECT adm_locationmaster.aword as razo,adm_locationmaster.aentryid as vendor,adm_exchange.aentryid as clientcode, ";
                    lcSql += " com_location.aentryid,com_location.aaccid,com_location.atodate,com_location.afromdate,com_location.apunchdate, ";
                    lcSql += " com_location.vservice,com_location.avalidvoucher,com_location.securitydeposit, ";
                    // numberofdays counts both end dates: afromdate on the 1st and atodate on the
                    // 10th give 10 - 1 + 1 = 10.
                    lcSql += " adm_locationmaster.aword as vendupgradable,(com_location.atodate-com_location.afromdate)+1 as numberofdays, 0 as guessamt, ";
                    lcSql += " com_location.arecieveddocumentrefparti,com_location.recxpires,com_location.transtype,com_location.eventcode,com_location.remarks ";
                    lcSql += " FROM adm_locationmaster ";
                    // Only location rows with a non-null COMPVENDOR and a matching exchange row
                    // take part, because both joins are inner.
                    lcSql += " INNER JOIN com_location ON COM_LOCATION.AREGION=ADM_LOCATIONMASTER.AENTRYID  and com_location.COMPVENDOR is not null ";
                    lcSql += " INNER JOIN adm_exchange ON adm_locationmaster.aexchange=adm_exchange.aentryid  WHERE ";
                    // Restricts locations to the vendor ids returned by the caller's vendor
                    // condition.
                    lcSql = lcSql + " adm_locationmaster.aentryid in (select avendor from (select " + multifirm + ")) ";
                    // The range bounds go in as 'dd/MMM/yyyy' text formatted under the current
                    // culture. Oracle converts them to dates implicitly, so the session's date
                    // format must accept that shape.
                    lcSql = lcSql + " and ((com_location.apunchdate between '" + tdFromdate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql = lcSql + " and '" + tdTodate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql += " )) ";
                    // The left outer join keeps locations without a purchase order; their pono is
                    // null.
                    lcSql += " ) jg left outer join am_po am on ";
                    lcSql += " jg.arecieveddocumentrefparti=am.apocustomer ";
                    lcSql += " UNION ALL ";

                    // Second union member: the same location columns, selected by
                    // PREVVENDORENTRYID in the date range instead of apunchdate. Its inner join
                    // keeps only rows that have a matching purchase order.
                    lcSql += " select '' SAC_Scrapper,'S'SAC_N, '998389 - OTHER SOFTWARE SERVICES N.E.C. - CAT 8'SAC_D,0 as trxcharges ,'' companyname,'' gstin,";
                    lcSql += " '' code,'' sacCode,'' gsttype,'' as punchdate,";
                    lcSql += " jg.aentryid,jg.aaccid,jg.atodate,jg.afromdate,jg.vendor,jg.apunchdate,jg.razo,arecieveddocumentrefparti,am.apono pono, ";
                    lcSql += " jg.vservice,jg.avalidvoucher,securitydeposit,jg.vendupgradable as vendupgradable,numberofdays,guessamt, ";
                    lcSql += " recxpires,transtype,eventcode,remarks,jg.clientcode from ( ";
                    lcSql += " SELECT adm_locationmaster.aword as razo,adm_locationmaster.aentryid as vendor,adm_exchange.aentryid as clientcode, ";
                    lcSql += " com_location.aentryid,com_location.aaccid,com_location.atodate,com_location.afromdate,com_location.apunchdate, ";
                    lcSql += " com_location.vservice,com_location.avalidvoucher,com_location.securitydeposit, ";
                    lcSql += " adm_locationmaster.aword as vendupgradable,(com_location.atodate-com_location.afromdate)+1 as numberofdays, 0 as guessamt, ";
                    lcSql += " com_location.arecieveddocumentrefparti,com_location.recxpires,com_location.transtype,com_location.eventcode,com_location.remarks ";
                    lcSql += " FROM adm_locationmaster ";
                    lcSql += " INNER JOIN com_location ON COM_LOCATION.AREGION=ADM_LOCATIONMASTER.AENTRYID  and com_location.COMPVENDOR is not null ";
                    lcSql += " INNER JOIN adm_exchange ON adm_locationmaster.aexchange=adm_exchange.aentryid  WHERE ";
                    lcSql = lcSql + " adm_locationmaster.aentryid in (select avendor from (select " + multifirm + ")) ";
                    lcSql = lcSql + " and ((com_location.PREVVENDORENTRYID between '" + tdFromdate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql = lcSql + " and '" + tdTodate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql += " )) ";
                    lcSql += " ) jg inner join am_po am on ";
                    lcSql += " jg.arecieveddocumentrefparti=am.apocustomer ";
                    lcSql += " UNION ALL ";
                    // Charge rows take their label in the first column, SAC_Scrapper. Only rows
                    // with a positive afunstandcharge survive, grouped so that each charge, zone
                    // and vendor appears once.
                    lcSql = lcSql + " select 'TRX CHARGES' as chargetype, " + trxcharge + " ";
                    lcSql += " and afunstandcharge>0 ";
                    lcSql += " group by afunstandcharge,azone,avendor ";
                    lcSql += " UNION ALL ";
                    lcSql = lcSql + " select 'SEBI FEES' as chargetype, " + sebifees + " ";
                    lcSql += " and afunstandcharge>0 ";
                    lcSql += " group by afunstandcharge,azone,avendor ";
                    lcSql += " ) x ";

                    // Invoices for the same vendor set and range are joined to every union row.
                    // Invoice detail rows then attach only where their apono equals the row's
                    // pono.
                    lcSql = lcSql + " left join am_invoice a on a.avendor in (select avendor from (select " + multifirm + ")) ";
                    lcSql = lcSql + " and a.atransdate between '" + tdFromdate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql = lcSql + " and '" + tdTodate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql += " left join am_invoicedata c on c.aparentid=a.aentryid and x.pono=c.apono ";
                    // This d holds one row, the highest invoice number for the vendor set. Joining
                    // on 1=1 copies that value onto every row.
                    lcSql = lcSql + " left join (select max(anumber) as anumber from am_invoice where avendor in (select avendor from (select " + multifirm + "))) d on 1=1 ";
                    // x.vendor must again be in the vendor set, which also filters the charge
                    // rows, whose vendor column holds avendor.
                    lcSql = lcSql + " where x.vendor in (select avendor from (select " + multifirm + ")) ";
                    // Apostrophes in the financial year are doubled so they stay inside the
                    // literal, and null becomes an empty string. Because this test is in WHERE,
                    // rows whose invoice left join found nothing, with a null afinancialyear, are
                    // dropped.
                    lcSql = lcSql + " and a.afinancialyear='" + (tcFinancialyear ?? string.Empty).Replace("'", "''") + "'";
                    // Every non-aggregated column of the select list appears here, so a column
                    // added above must also be added here or Oracle rejects the statement.
                    lcSql += " GROUP BY x.aentryid, x.aaccid, numberofdays, x.afromdate, x.atodate, x.vendor, numberofdays, guessamt,x.clientcode,";
                    lcSql += " x.razo, remarks,eventcode,x.companyname, gstin, x.code, x.gsttype,sacCode,c.aentrytype,x.apunchdate,x.securitydeposit,x.vendupgradable, x.avalidvoucher, ";
                    lcSql += " SAC_N, SAC_D,punchdate ";
                    lcSql += " order by apunchdate desc";

                    // The outer query's own alias d names the grouped subquery. Vendor names come
                    // from adm_vendor keyed on vendupgradable, which holds
                    // adm_locationmaster.aword, and area, city and state hang off that vendor row.
                    lcSql = lcSql + " )d left join adm_exchange f on d.clientcode=f.aentryid";
                    lcSql = lcSql + " left join adm_vendor g on d.vendupgradable=g.aentryid";
                    lcSql = lcSql + " left join adm_area h on g.aarea=h.aentryid";
                    lcSql = lcSql + " left join adm_city i on g.acity=i.aentryid";
                    lcSql = lcSql + " left join adm_state j on g.state=j.aentryid";

                }
                else
                {
                    // Same query as the branch above, used for every tcScripcharges value other
                    // than "SCRIP CHARGES".
                    lcSql = "";
                    lcSql += " select d.*,g.vendorname,(case when(gsttype='EXEMPT') then 0 else 1 end) isguessamt,h.areaname, ";
                    lcSql += " i.cityname,j.statedesc ";
                    lcSql += " from ";
                    lcSql += " (SELECT  x.aentryid, x.aaccid, sum(case when punchdate=to_date('2017-06-30','YYYY-MM-DD') then round(vservice) else round((vservice/'365') * numberofdays) end)vservice,";
                    lcSql += " x.afromdate, x.atodate, '' as contractvendor, x.vendor,";
                    lcSql += " (case when punchdate>= '2017-07-01' then '18' else '15' end) servicetax,0 as swachtatax,";
                    lcSql += " x.razo,x.companyname,gstin,x.code,x.gsttype,sacCode,c.aentrytype,x.apunchdate,x.securitydeposit,";
                    lcSql += " listagg(c.apocustomer,',') within group (order by c.apocustomer) as apocustomer,";
                    lcSql += " listagg(arecieveddocumentrefparti,',') within group (order by arecieveddocumentrefparti) as refparti, max(a.anumber)||'//'||max(a.asuffix) as refdocno,max(d.anumber) as reversalinvoice, ";
                    lcSql += " listagg(pono,',') within group (order by pono) as pono, listagg(c.invoiceNumber,',') within group (order by c.invoiceNumber) as POInvNo,listagg(c.invoiceDate,',') within group (order by c.invoiceDate) as POInvDt, ";
                    lcSql += " x.vendupgradable,x.avalidvoucher, SAC_N, SAC_D,punchdate,'' as asuffix,numberofdays, ";
                    lcSql += " 0 as afinalbrokamt,0 as aproposedbrokamt, 0 as countofcontractuser,0 as isnationwide,count(eventcode)eventcode,x.clientcode ";
                    lcSql += " FROM ( ";
                    lcSql += " select '' SAC_Scrapper,'S'SAC_N, '998389 - OTHER SOFTWARE SERVICES N.E.C. - CAT 8'SAC_D,0 as trxcharges ,'' companyname,'' gstin,";
                    lcSql += " '' code,'' sacCode,'' gsttype,'' as punchdate,";
                    lcSql += " jg.aentryid,jg.aaccid,jg.atodate,jg.afromdate,jg.vendor,jg.apunchdate,jg.razo,arecieveddocumentrefparti,am.apono pono, ";
                    lcSql += " jg.vservice,jg.avalidvoucher,securitydeposit,jg.vendupgradable as vendupgradable,numberofdays,guessamt, ";
                    lcSql += " recxpires,transtype,eventcode,remarks,jg.clientcode from ( ";
                    lcSql += " SELECT adm_locationmaster.aword as razo,adm_locationmaster.aentryid as vendor,adm_exchange.aentryid as clientcode, ";
                    lcSql += " com_location.aentryid,com_location.aaccid,com_location.atodate,com_location.afromdate,com_location.apunchdate, ";
                    lcSql += " com_location.vservice,com_location.avalidvoucher,com_location.securitydeposit, ";
                    lcSql += " adm_locationmaster.aword as vendupgradable,(com_location.atodate-com_location.afromdate)+1 as numberofdays, 0 as guessamt, ";
                    lcSql += " com_location.arecieveddocumentrefparti,com_location.recxpires,com_location.transtype,com_location.eventcode,com_location.remarks ";
                    lcSql += " FROM adm_locationmaster ";
                    lcSql += " INNER JOIN com_location ON COM_LOCATION.AREGION=ADM_LOCATIONMASTER.AENTRYID   and com_location.COMPVENDOR is not null  ";
                    lcSql += " INNER JOIN adm_exchange ON adm_locationmaster.aexchange=adm_exchange.aentryid  WHERE ";
                    lcSql = lcSql + " adm_locationmaster.aentryid in (select avendor from (select " + multifirm + ")) ";
                    lcSql = lcSql + " and ((com_location.apunchdate between '" + tdFromdate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql = lcSql + " and '" + tdTodate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql += " )) ";
                    lcSql += " ) jg left outer join am_po am on ";
                    lcSql += " jg.arecieveddocumentrefparti=am.apocustomer ";
                    lcSql += " UNION ALL ";

                    lcSql += " select '' SAC_Scrapper,'S'SAC_N, '998389 - OTHER SOFTWARE SERVICES N.E.C. - CAT 8'SAC_D,0 as trxcharges ,'' companyname,'' gstin,";
                    lcSql += " '' code,'' sacCode,'' gsttype,'' as punchdate,";
                    lcSql += " jg.aentryid,jg.aaccid,jg.atodate,jg.afromdate,jg.vendor,jg.apunchdate,jg.razo,arecieveddocumentrefparti,am_po.apono pono, ";
                    lcSql += " jg.vservice,jg.avalidvoucher,securitydeposit,jg.vendupgradable as vendupgradable,numberofdays,guessamt, ";
                    lcSql += " recxpires,transtype,eventcode,remarks,jg.clientcode from ( ";
                    lcSql += " SELECT adm_locationmaster.aword as razo,adm_locationmaster.aentryid as vendor,adm_exchange.aentryid as clientcode, ";
                    lcSql += " com_location.aentryid,com_location.aaccid,com_location.atodate,com_location.afromdate,com_location.apunchdate, ";
                    lcSql += " com_location.vservice,com_location.avalidvoucher,com_location.securitydeposit, ";
                    lcSql += " adm_locationmaster.aword as vendupgradable,(com_location.atodate-com_location.afromdate)+1 as numberofdays, 0 as guessamt, ";
                    lcSql += " com_location.arecieveddocumentrefparti,com_location.recxpires,com_location.transtype,com_location.eventcode,com_location.remarks ";
                    lcSql += " FROM adm_locationmaster ";
                    lcSql += " INNER JOIN com_location ON COM_LOCATION.AREGION=ADM_LOCATIONMASTER.AENTRYID  and com_location.COMPVENDOR is not null ";
                    lcSql += " INNER JOIN adm_exchange ON adm_locationmaster.aexchange=adm_exchange.aentryid  WHERE ";
                    lcSql = lcSql + " adm_locationmaster.aentryid in (select avendor from (select " + multifirm + ")) ";
                    lcSql = lcSql + " and ((com_location.PREVVENDORENTRYID between '" + tdFromdate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql = lcSql + " and '" + tdTodate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql += " )) ";
                    // Here the purchase-order table is joined without an alias, so the pono column
                    // above reads am_po.apono.
                    lcSql += " ) jg inner join am_po  on ";
                    lcSql += " jg.arecieveddocumentrefparti=am_po.apocustomer ";
                    lcSql += " UNION ALL ";
                    lcSql = lcSql + " select 'TRX CHARGES' as chargetype, " + trxcharge + " ";
                    lcSql += " and afunstandcharge>0 ";
                    lcSql += " group by afunstandcharge,azone,avendor ";
                    lcSql += " UNION ALL ";
                    lcSql = lcSql + " select 'SEBI FEES' as chargetype, " + sebifees + " ";
                    lcSql += " and afunstandcharge>0 ";
                    lcSql += " group by afunstandcharge,azone,avendor ";
                    lcSql += " ) x ";

                    lcSql = lcSql + " left join am_invoice a on a.avendor in (select avendor from (select " + multifirm + ")) ";
                    lcSql = lcSql + " and a.atransdate between '" + tdFromdate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql = lcSql + " and '" + tdTodate.ToString("dd/MMM/yyyy") + "' ";
                    lcSql += " left join am_invoicedata c on c.aparentid=a.aentryid and x.pono=c.apono ";
                    lcSql = lcSql + " left join (select max(anumber) as anumber from am_invoice where avendor in (select avendor from (select " + multifirm + "))) d on 1=1 ";
                    lcSql = lcSql + " where x.vendor in (select avendor from (select " + multifirm + ")) ";
                    lcSql = lcSql + " and a.afinancialyear='" + (tcFinancialyear ?? string.Empty).Replace("'", "''") + "'";
                    lcSql += " GROUP BY x.aentryid, x.aaccid, numberofdays, x.afromdate, x.atodate, x.vendor, numberofdays, guessamt,x.clientcode,";
                    lcSql += " x.razo, remarks,eventcode,x.companyname, gstin, x.code, x.gsttype,sacCode,c.aentrytype,x.apunchdate,x.securitydeposit,x.vendupgradable, x.avalidvoucher, ";
                    lcSql += " SAC_N, SAC_D,punchdate ";
                    lcSql += " order by apunchdate desc";

                    lcSql = lcSql + " )d left join adm_exchange f on d.clientcode=f.aentryid";
                    lcSql = lcSql + " left join adm_vendor g on d.vendupgradable=g.aentryid";
                    lcSql = lcSql + " left join adm_area h on g.aarea=h.aentryid";
                    lcSql = lcSql + " left join adm_city i on g.acity=i.aentryid";
                    lcSql = lcSql + " left join adm_state j on g.state=j.aentryid";
                }

                // The adapter is stored on loVelmera and replaces any earlier one; Fill runs the
                // query on the caller's open connection.
                loVelmera.moDataadapter = new OracleDataAdapter(lcSql, loVelmera.gcConn);
                int istat = loVelmera.moDataadapter.Fill(loDataTable);
                // On success gcErrormessage carries the row count, for example "Rec_Count:0" for
                // an empty result, rather than an error.
                loVelmera.gcErrormessage = "Rec_Count:" + loDataTable.Rows.Count;
                // The connection is closed after each successful fill, so a caller making a second
                // call must reopen it first.
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // Returns a new table built from the default view. With no filter or sort set on
                // the view it holds the same rows as loDataTable.
                return loDataTable.DefaultView.ToTable();
            }
            catch (Exception loEx)
            {
                lcErrmsg = string.Empty;
                if (Regex.IsMatch(loEx.StackTrace, "line"))
                {
                    if (Regex.Match(loEx.StackTrace, "line").Index > 0)
                    {
                        lcErrmsg = Convert.ToString(loEx.StackTrace.Substring(loEx.StackTrace.IndexOf(":line ", 0) + 6));
                    }
                }
                // The message combines the exception text, this method's name from reflection and
                // the extracted line text, and it replaces any earlier gcErrormessage.
                loVelmera.gcErrormessage = "Exception:" + loEx.Message + Environment.NewLine + "Method:" + MethodBase.GetCurrentMethod().Name + "|line:" + lcErrmsg;
                // The log entry carries the stack trace, the built message, the raw vendor
                // condition and the SQL text as far as it was assembled before the failure.
                loVelmera.WriteToErrorLog("AldeRia getServicetaxPayable:", loEx.StackTrace, loVelmera.gcErrormessage, tcMultiFirm, ",", lcSql);
                // Closes the connection on failure too, so after a null return the caller must
                // reopen gcConn before the next call.
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // Null signals failure to callers; the reason is in gcErrormessage.
                return null;
            }
        }
    }
}
