namespace AldeRia
{
    using Velmera;
    using Oracle.ManagedDataAccess.Client;
    using System;
    using System.Data;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public partial class branomex
    {
        public DataTable getBillsummaryInformation(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartvallan, int tnEndvallan, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcDbfalias, string tcMainstring, Velmera.branomex loVelmera, DateTime tdStartdate, DateTime tdEnddate)
        {
            string str = String.Empty;
            try
            {
                if ((Environment.Is64BitOperatingSystem && (!Environment.Is64BitProcess)))
                {
                    loVelmera.gcErrormessage = "This function must be run using a 64bit process.";
                    if ((loVelmera.gcConn.State == ConnectionState.Open))
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Error in database connection";
                    return null;
                }
                string lcEntireexchange = string.Empty;
                string lcEntirecashbooktype = string.Empty;
                string lcValueofLan = string.Empty;
                DataTable gAnswer = new DataTable();
                string gcSubbranch = "";
                if (loVelmera.gcBranchid.Substring(0, 1) == "4")
                {
                    if (loVelmera.gcBranchid != "400")
                    {
                        if ((Math.Abs(tnAngleselection) == 1) || (Math.Abs(tnAngleselection) == 4) || (tnAngleselection == 9) || (Math.Abs(tnAngleselection) == 6) || (Math.Abs(tnAngleselection) == 7) || (tnAngleselection == 12))
                        {
                            if (loVelmera.gnSubho == 1)
                            {
                                int loTmp = 0;
                                gcSubbranch = " and (cashdaybook.branchcode in (";
                                for (loTmp = 0; (loTmp <= (loVelmera.gaSubbranchho.Length - 1)); loTmp++)
                                {
                                    gcSubbranch = (gcSubbranch + ("'" + (loVelmera.gaSubbranchho[loTmp] + ("'," + "\r\n"))));
                                    if (((loTmp + 1) <= (loVelmera.gaSubbranchho.Length - 1)))
                                    {
                                        if ((loVelmera.gaSubbranchho[(loTmp + 1)].Trim() != String.Empty))
                                        {
                                            gcSubbranch = (gcSubbranch + " ");
                                        }
                                        else
                                        {
                                            gcSubbranch = (gcSubbranch + "'')) ");
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        gcSubbranch = (gcSubbranch + "'')) ");
                                    }
                                }
                            }
                            else
                            {
                                gcSubbranch = (" and (cashdaybook.branchcode=\'" + (loVelmera.gcBranchcode + ("\')" + "\r\n")));
                            }
                        }
                        else
                        {
                            if (loVelmera.gnSubho == 1)
                            {
                                int loTmp = 0;
                                gcSubbranch = " and (cashdaybook.branchcode in (";
                                for (loTmp = 0; (loTmp <= (loVelmera.gaSubbranchho.Length - 1)); loTmp++)
                                {
                                    gcSubbranch = (gcSubbranch + ("'" + (loVelmera.gaSubbranchho[loTmp] + ("'," + "\r\n"))));
                                    if (((loTmp + 1) <= (loVelmera.gaSubbranchho.Length - 1)))
                                    {
                                        if ((loVelmera.gaSubbranchho[(loTmp + 1)].Trim() != String.Empty))
                                        {
                                            gcSubbranch = (gcSubbranch + " ");
                                        }
                                        else
                                        {
                                            gcSubbranch = (gcSubbranch + "'')) ");
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        gcSubbranch = (gcSubbranch + "'')) ");
                                    }
                                }
                            }
                            else
                            {
                                gcSubbranch = (" and (cashdaybook.boid=\'" + (loVelmera.gcBranchcode + ("\')" + "\r\n")));
                            }
                        }
                    }
                }
                tcExchangecode = (tcExchangecode ?? "").Replace("'", "''");
                tcBooktypecode = (tcBooktypecode ?? "").Replace("'", "''");
                lcEntireexchange = ((tnEntireexchange == 0) ? (" " + ("and (cashdaybook.exchangecode=\'" + (tcExchangecode + ("\')" + "\r\n")))) : "");
                lcEntirecashbooktype = (((tnEntireexchange == 0) & (tnEntirebooktype == 0)) | (Math.Abs(tnAngleselection) == 7) ? " and (cashbooktype.booktypecode=\'" + (tcBooktypecode + ("\')" + "\r\n")) : "");
                if (Math.Abs(tnAngleselection) == 6)
                {
                    if (((tnEntireexchange == 1) || (tnEntirebooktype == 1)))
                    {
                        lcEntirecashbooktype = " and cashbooktype.booktypecode in(\'C\', \'PC\')" + "\r\n";
                    }
                }
                lcValueofLan = "";
                if (((tnEntireexchange == 0) && (tnStartvallan != 0) && (tnEndvallan != 0)) || (Math.Abs(tnAngleselection) == 7))
                {
                    if ((tnStartvallan == tnEndvallan))
                    {
                        lcValueofLan = (" and (cashdaybook.exchangelan=" + (tnStartvallan + (") " + "\r\n")));
                    }
                    else
                    {
                        lcValueofLan = (" and (cashdaybook.exchangelan between " + (tnStartvallan + (" and " + (tnEndvallan + (") " + "\r\n")))));
                    }
                }
                switch (Math.Abs(tnAngleselection))
                {
                    case 1:
                    case 9:
                        str = "select cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        str = (str + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        str = (str + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        str = (str + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        str = (str + "From \r\n");
                        str = (str + " cashdaybook \r\n");
                        str = (str + "inner join   area on cashdaybook.firmnumber=area.firmnumber and cashdaybook.area = area.area " + "\r\n");
                        str = (str + "left outer join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n");
                        str = (str + "Where (cashdaybook.firmnumber= '" + loVelmera.gcFirmnumber + "') And (cashdaybook.exchangecode='" + tcExchangecode + "') " + "\r\n");
                        str = (str + "And (cashdaybook.instype = '" + tcBooktypecode + "') " + "\r\n");
                        str = (str + "And (cashdaybook.exchangelan >= " + tnStartvallan + ") " + "\r\n" + tcMainstring + gcSubbranch);
                        str = (str + "Group By cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n");
                        break;
                    case 2:
                        str = "select cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        str = (str + ", cashdaybook.exchangecode" + "\r\n");
                        str = (str + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        str = (str + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        str = (str + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        str = (str + "From \r\n");
                        str = (str + " cashdaybook \r\n");
                        str = (str + "inner join   area on cashdaybook.firmnumber=area.firmnumber and cashdaybook.area = area.area " + "\r\n");
                        str = (str + "left outer join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n");
                        str = (str + "Where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + "And (cashdaybook.exchangecode=\'" + tcExchangecode + "\') And (cashdaybook.instype=\'" + tcBooktypecode + "\') " + "\r\n");
                        str = (str + "And (cashdaybook.exchangelan >=" + tnStartvallan + ") " + "\r\n" + tcMainstring + gcSubbranch);
                        str = (str + "Group By cashdaybook.exchangecode" + "\r\n");
                        str = str + ", cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        break;
                    case 3:
                        str = "select cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        str = (str + ", cashdaybook.branchcode" + "\r\n");
                        str = (str + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        str = (str + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        str = (str + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        str = (str + "From \r\n");
                        str = (str + " cashdaybook \r\n");
                        str = (str + "inner join   area on cashdaybook.firmnumber=area.firmnumber and cashdaybook.area = area.area " + "\r\n" + "left join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n");
                        str = (str + "Where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + "And (cashdaybook.exchangecode=\'" + tcExchangecode + "\') And (cashdaybook.instype=\'" + tcBooktypecode + "\') " + "\r\n" + "And (cashdaybook.exchangelan >=" + tnStartvallan + ") " + "\r\n" + tcMainstring + gcSubbranch + "Group By cashdaybook.branchcode" + "\r\n" + ", cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n");
                        break;
                    case 4:
                        str = "select Distinct cashbooktype.firmnumber, cashbooktype.firmname, Nvl(cashbooktype.keyfield,0) as keyfield" + "\r\n";
                        str = (str + ", cashbooktype.booktypecode, cashbooktype.instype, cashbooktype.duplicateinstype" + "\r\n");
                        str = (str + ", cashbooktype.description" + "\r\n");
                        str = (str + ", cashbooktype.ratetype, cashbooktype.rate, cashbooktype.rateplus" + "\r\n");
                        str = (str + ", cashbooktype.bankcode" + "\r\n");
                        str = (str + ", cashbooktype.credittype" + "\r\n");
                        str = (str + ", cashbooktype.contrakeyfield" + "\r\n");
                        str = (str + ", cashbooktype.controlcashbooktypecode" + "\r\n");
                        str = (str + ", cashbooktype.masterinstype" + "\r\n");
                        str = (str + ", cashbooktype.alreadypaid" + "\r\n");
                        str = (str + ", cashbooktype.balancingvoucher" + "\r\n");
                        str = (str + ", cashbooktype.bookgroupcode" + "\r\n");
                        str = (str + ", cashbooktype.ratetypelan" + "\r\n");
                        str = (str + ", cashbooktype.percentagebystate" + "\r\n");
                        str = (str + ", cashbooktype.negativebooktype" + "\r\n");
                        str = (str + ", cashbooktype.statefrom, cashbooktype.stateto" + "\r\n");
                        str = (str + ", cashbooktype.termdays" + "\r\n");
                        str = (str + ", cashbooktype.restrictedtoaccess" + "\r\n");
                        str = (str + ", cashbooktype.nosameexchaninb" + "\r\n");
                        str = (str + ", cashbooktype.addindollaramount" + "\r\n");
                        str = (str + ", cashbooktype.dtype" + "\r\n");
                        str = (str + ", cashbooktype.coasubtype" + "\r\n");
                        str = (str + ", cashbooktype.nameasperfinyear" + "\r\n");
                        str = (str + ", cashbooktype.sistente_cn_booktype, cashbooktype.sificg_dr_booktype" + "\r\n");
                        str = (str + ", cashbooktype.sifsns_dr_booktype, cashbooktype.sicgwr_cr_booktype" + "\r\n");
                        str = (str + ", cashbooktype.specialservice" + "\r\n");
                        str = (str + ", cashbooktype.costcenter" + "\r\n");
                        str = (str + ", cashbooktype.coadescription" + "\r\n");
                        str = (str + ", cashbooktype.coadesc" + "\r\n");
                        str = (str + ", cashbooktype.pstypecode, cashbooktype.pstype, cashbooktype.pstypogl" + "\r\n");
                        str = (str + ", cashbooktype.textdescription" + "\r\n");
                        str = (str + ", cashbooktype.tabletype" + "\r\n");
                        str = (str + ", cashbooktype.rateround, cashbooktype.ratepaise, cashbooktype.ratepaiseplus" + "\r\n");
                        str = (str + ", cashbooktype.defalthag" + "\r\n");
                        str = (str + ", cashbooktype.vcardamount" + "\r\n");
                        str = (str + ", cashbooktype.xcode, cashbooktype.namehelp" + "\r\n");
                        str = (str + ", cashbooktype.gstapplicable, cashbooktype.casdbt_srv_gr" + "\r\n");
                        str = (str + ", cashbooktype.gstcommödg_group, cashbooktype.gstcommödg_code" + "\r\n");
                        str = (str + ", cashbooktype.shadowgl_code" + "\r\n");
                        str = (str + "From \r\n");
                        str = (str + " cashbooktype \r\n");
                        str = (str + "left outer join genusers on cashbooktype.lastuser = genusers.userid " + "\r\n");
                        if (loVelmera.glEnablesecurity)
                        {
                            str = (str + "inner join securityrights on securityrights.booktypecode = cashbooktype.booktypecode" + "\r\n");
                            str = (str + " and (securityrights.firmnumber=\'" + loVelmera.gcFirmnumber + "\')" + "\r\n");
                            str = (str + " and (securityrights.userid=\'" + loVelmera.gcUserid + "\')" + "\r\n");
                            str = (str + " and (securityrights.accessright=1)" + "\r\n");
                        }
                        str = (str + "Where (cashbooktype.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + gcSubbranch);
                        str = ((str + lcEntireexchange + lcEntirecashbooktype + lcValueofLan).Replace("cashdaybook.", "cashbooktype.") + tcMainstring + "\r\n");
                        str = (str + " and (trunc(lastdate) >= to_date(\'" + tdStartdate.ToString("dd/MM/yyyy") + "\', \'dd/mm/yyyy\'))" + "\r\n");
                        str = (str + " and (trunc(lastdate) <= to_date(\'" + tdEnddate.ToString("dd/MM/yyyy") + "\', \'dd/mm/yyyy\'))" + "\r\n");
                        if (loVelmera.glEnablesecurity)
                        {
                            str = (str + " and (securityrights.userid is not null)" + "\r\n");
                        }
                        str = (str + "Order By keyfield" + "\r\n");
                        break;
                    case 5:
                        str = "select cashbooktype.firmnumber, cashbooktype.firmname" + "\r\n";
                        str = (str + ", sum(cashbooktype.leanamount) as leanamount" + "\r\n");
                        str = (str + ", sum(cashbooktype.numberoftransaction) as numberoftransaction" + "\r\n");
                        str = (str + ", sum(cashbooktype.currencyvalue) as currencyvalue" + "\r\n");
                        str = (str + "From \r\n");
                        str = (str + " cashbooktype \r\n");
                        str = (str + "Where (cashbooktype.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + gcSubbranch);
                        str = ((str + lcEntireexchange + lcEntirecashbooktype + lcValueofLan).Replace("cashdaybook.", "cashbooktype.") + tcMainstring + "\r\n");
                        str = (str + "Group By cashbooktype.firmnumber, cashbooktype.firmname");
                        str = (str + " order by cashbooktype.firmnumber" + "\r\n");
                        break;
                    case 6:
                    case 7:
                        str = "select accountmast.firmnumber as accountfrimnumber, accountmast.firmname as accountfirmname, accountmast.accountcode, accountmast.accountname" + "\r\n";
                        str = (str + ", costcenter.costcentercode as costcentercode, costcenter.costcentername as costcentername" + "\r\n");
                        str = (str + ", cashdaybook.exchangecode, cashdaybook.glcode, cashdaybook.securitytypecode" + "\r\n");
                        str = (str + ", cashdaybook.bankcode, cashdaybook.creditcode" + "\r\n");
                        str = (str + ", cashdaybook.bana_cashbooktype" + "\r\n");
                        str = (str + ", cashdaybook.bookkeeping" + "\r\n");
                        str = (str + ", cashdaybook.skipzerovalue" + "\r\n");
                        str = (str + ", Sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        str = (str + ", Sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        str = (str + ", Sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        str = (str + "From \r\n");
                        str = (str + " cashdaybook \r\n");
                        str = (str + " left outer join costcenter on costcenter.firmnumber=cashdaybook.firmnumber and costcenter.costcentercode=cashdaybook.costcentercode " + "\r\n");
                        str = (str + " left outer join accountmast on cashdaybook.firmnumber=accountmast.firmnumber and cashdaybook.glcode=accountmast.accountcode " + "\r\n");
                        str = (str + " left outer join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n");
                        str = (str + "Where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + gcSubbranch);
                        str = (str + lcEntireexchange + lcEntirecashbooktype + lcValueofLan + tcMainstring + "\r\n");
                        str = (str + "Group By accountmast.firmnumber, accountmast.firmname, accountmast.accountcode, accountmast.accountname" + "\r\n" + ", costcenter.costcentercode, costcenter.costcentername" + "\r\n" + ", cashdaybook.exchangecode, cashdaybook.glcode, cashdaybook.securitytypecode" + "\r\n" + ", cashdaybook.bankcode, cashdaybook.creditcode" + "\r\n" + ", cashdaybook.bana_cashbooktype" + "\r\n" + ", cashdaybook.bookkeeping" + "\r\n" + ", cashdaybook.skipzerovalue" + "\r\n" + ", cashdaybook.firmnumber");
                        str = (str + " Order By cashdaybook.firmnumber, cashdaybook.exchangecode, cashdaybook.glcode, cashdaybook.securitytypecode, cashdaybook.bankcode, cashdaybook.creditcode" + "\r\n");
                        break;
                    case 8:
                        str = "select cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        str = (str + ", cashdaybook.exchangecode" + "\r\n");
                        str = (str + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        str = (str + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        str = (str + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        str = (str + "From \r\n");
                        str = (str + " cashdaybook \r\n");
                        str = (str + "inner join   area on cashdaybook.firmnumber=area.firmnumber and cashdaybook.area = area.area " + "\r\n");
                        str = (str + "left outer join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n" + "Where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') And (cashdaybook.exchangecode=\'" + tcExchangecode + "\') " + "\r\n" + "And (cashdaybook.instype=\'" + tcBooktypecode + "\') " + "\r\n" + "And (cashdaybook.exchangelan >=" + tnStartvallan + ") " + "\r\n" + tcMainstring + gcSubbranch);
                        str = (str + "Group By cashdaybook.boid, cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.exchangecode, cashdaybook.area, cashdaybook.pincode" + "\r\n" + "Order By cashdaybook.boid, cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.exchangecode, cashdaybook.area, cashdaybook.pincode" + "\r\n");
                        break;
                    case 10:
                        str = "select cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n";
                        str = (str + ", cashdaybook.branchcode" + "\r\n");
                        str = (str + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        str = (str + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        str = (str + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        str = (str + "From \r\n");
                        str = (str + " cashdaybook \r\n");
                        str = (str + "inner join   area on cashdaybook.firmnumber=area.firmnumber and cashdaybook.area = area.area " + "\r\n");
                        str = (str + "left join cashbooktype on cashbooktype.firmnumber=cashdaybook.firmnumber and cashbooktype.instype=cashdaybook.instype" + "\r\n");
                        str = (str + "Where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n");
                        str = (str + "And (cashdaybook.exchangecode=\'" + tcExchangecode + "\') And (cashdaybook.instype=\'" + tcBooktypecode + "\') " + "\r\n");
                        str = (str + "And (cashdaybook.exchangelan >= " + tnStartvallan + ")" + " And (cashdaybook.securitytypecode not in (\'VM\', \'VF\')) " + "\r\n" + tcMainstring + gcSubbranch);
                        str = (str + "Group By cashdaybook.firmnumber, cashdaybook.firmname, cashdaybook.area, cashdaybook.pincode" + "\r\n" + ", cashdaybook.branchcode" + "\r\n" + "Order By branchcode" + "\r\n");
                        break;
                    case 11:
                        str = "select cashdaybook.firmnumber, cashdaybook.firmname" + "\r\n";
                        str = (str + ", cashdaybook.boid" + "\r\n");
                        str = (str + ", cashdaybook.area" + "\r\n");
                        str = (str + ", cashdaybook.pincode" + "\r\n");
                        str = (str + ", cashdaybook.region" + "\r\n");
                        str = (str + ", custgstdetails.gstcustkeyfield, custgstdetails.gstnumber" + "\r\n");
                        str = (str + ", cashdaybook.exchangecode" + "\r\n");
                        str = (str + ", cashdaybook.panno" + "\r\n");
                        str = (str + ", cashdaybook.applyslab" + "\r\n");
                        str = (str + ", cashdaybook.state, cashdaybook.stcode" + "\r\n");
                        str = (str + ", sum(cashdaybook.exchangelan) as exchangelan" + "\r\n");
                        str = (str + ", sum(cashdaybook.numberoftransaction) as numberoftransaction" + "\r\n");
                        str = (str + ", sum(cashdaybook.currencyvalue) as currencyvalue" + "\r\n");
                        str = (str + ", max(cashdaybook.servicetaxforpan) as servicetaxforpan" + "\r\n");
                        str = (str + ", sum(cashdaybook.servicetaxlan) as servicetaxlan" + "\r\n");
                        str = (str + ", sum(cashdaybook.servicetaxlanpan) as servicetaxlanpan" + "\r\n");
                        str = (str + ", sum(cashdaybook.sbservicetaxlan) as sbservicetaxlan" + "\r\n");
                        str = (str + ", sum(cashdaybook.ecessservicetaxlan) as ecessservicetaxlan" + "\r\n");
                        str = (str + ", sum(cashdaybook.ecessexservicetaxlan) as ecessexservicetaxlan" + "\r\n");
                        str = (str + ", sum(cashdaybook.sbscessservicetaxlan) as sbscessservicetaxlan" + "\r\n");
                        str = (str + ", sum(cashdaybook.extrascserviceoffrs) as extrascserviceoffrs" + "\r\n");
                        str = (str + ", Sum(cashdaybook.igstlan) as igstlan" + "\r\n");
                        str = (str + ", Sum(cashdaybook.cgstlan) as cgstlan" + "\r\n");
                        str = (str + ", Sum(cashdaybook.sgstlan) as sgstlan" + "\r\n");
                        str = (str + ", Sum(cashdaybook.blank2gstlan) as blank2gstlan" + "\r\n");
                        str = (str + ", Sum(cashdaybook.gstcgstlan) as gstcgstlan" + "\r\n");
                        str = (str + ", Sum(cashdaybook.gstsgstlan) as gstsgstlan" + "\r\n");
                        str = (str + ", Sum(cashdaybook.gstigstlan) as gstigstlan" + "\r\n");
                        str = (str + ", Sum(cashdaybook.reverse_cgst) as reverse_cgst" + "\r\n");
                        str = (str + ", Sum(cashdaybook.reverse_sgst) as reverse_sgst" + "\r\n");
                        str = (str + ", Sum(cashdaybook.reverse_igst) as reverse_igst" + "\r\n");
                        str = (str + ", Sum(cashdaybook.calshortspname) as calshortspname" + "\r\n");
                        str = (str + ", Sum(cashdaybook.calmag_cash_dr_amt) as calmag_cash_dr_amt" + "\r\n");
                        str = (str + "from cashdaybook \r\n");
                        str = (str + "left outer join custgstdetails on cashdaybook.firmnumber = custgstdetails.firmnumber and cashdaybook.stcode = custgstdetails.state and cashdaybook.partyid = custgstdetails.partyid " + "\r\n");
                        str = (str + "where (cashdaybook.firmnumber=\'" + loVelmera.gcFirmnumber + "\') And (cashdaybook.exchangecode=\'" + tcExchangecode + "\') " + "\r\n" + "and (cashdaybook.instype=\'" + tcBooktypecode + "\') " + "\r\n" + "And (cashdaybook.exchangelan >=" + tnStartvallan + ") " + "\r\n" + tcMainstring + gcSubbranch + "group by cashdaybook.firmnumber, cashdaybook.firmname" + "\r\n");
                        str = (str + ", cashdaybook.boid" + "\r\n" + ", cashdaybook.area" + "\r\n" + ", cashdaybook.pincode" + "\r\n" + ", cashdaybook.region" + "\r\n" + ", custgstdetails.gstcustkeyfield, custgstdetails.gstnumber" + "\r\n");
                        str = (str + ", cashdaybook.exchangecode" + "\r\n" + ", cashdaybook.panno" + "\r\n" + ", cashdaybook.applyslab" + "\r\n" + ", cashdaybook.state, cashdaybook.stcode" + "\r\n");
                        break;
                    case 12:
                        str = "Select accountservicetax.firmnumber, accountservicetax.keyfield, accountservicetax.servicetaxcode, accountservicetax.servdes" + "\r\n";
                        str = (str + ", accountservicetax.stype, accountservicetax.qtype, accountservicetax.servicetax" + "\r\n");
                        str = (str + ", accountservicetax.sercharge, accountservicetax.sercharge1" + "\r\n");
                        str = (str + ", accountservicetax.secseparatelan, accountservicetax.restrictsaccesstolevel" + "\r\n");
                        str = (str + ", accountservicetax.omailindividual" + "\r\n");
                        str = (str + ", accountservicetax.abatement, accountservicetax.abatementvalue" + "\r\n");
                        str = (str + ", accountservicetax.textdescription" + "\r\n");
                        str = (str + ", accountservicetax.accountservicetax_servqqgencode" + "\r\n");
                        str = (str + ", accountservicetax.accountservicetax_panrequired" + "\r\n");
                        str = (str + ", accountservicetax.accountservicetax_billcomponent" + "\r\n");
                        str = (str + ", accountservicetax.accountservicetax_servicepertiapplicable" + "\r\n");
                        str = (str + ", accountservicetax.cess_accountcode, accountservicetax.cess_costcentercode, accountservicetax.cess_department" + "\r\n");
                        str = (str + ", accountservicetax.cess_billformat" + "\r\n");
                        str = (str + ", accountservicetax.servicetaxtypecode" + "\r\n");
                        str = (str + "From \r\n");
                        str = (str + " accountservicetax \r\n");
                        str = (str + "left outer join genusers on accountservicetax.lastuser = genusers.userid" + "\r\n");
                        str = (str + "Where (accountservicetax.firmnumber=\'" + loVelmera.gcFirmnumber + "\') " + "\r\n" + gcSubbranch);
                        str = ((str + lcEntireexchange + lcEntirecashbooktype + lcValueofLan).Replace("cashdaybook.", "accountservicetax.").Replace("cashbooktype.", "accountservicetax.") + tcMainstring + "\r\n");
                        str = (str + " and (trunc(lastdate) >= to_date(\'" + tdStartdate.ToString("dd/MM/yyyy") + "\', \'dd/mm/yyyy\'))" + "\r\n");
                        str = (str + " and (trunc(lastdate) <= to_date(\'" + tdEnddate.ToString("dd/MM/yyyy") + "\', \'dd/mm/yyyy\'))" + "\r\n");
                        str = (str + "Order By keyfield" + "\r\n");
                        break;
                }
                loVelmera.moDataadapter = new OracleDataAdapter(str, loVelmera.gcConn);
                int num = loVelmera.moDataadapter.Fill(gAnswer);
                loVelmera.gcErrormessage = ("Rows Fetched=" + gAnswer.Rows.Count.ToString());
                return gAnswer;
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                if (Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @"line (\d+)").Groups[1].Value, out lnLinenumber);
                    }
                }
                loVelmera.gcErrormessage = "Err.Description:" + ex.Message + Environment.NewLine + "Sub/Function:" + MethodBase.GetCurrentMethod().Name + ";\r\nLine Number:" + lnLinenumber;
                if ((loVelmera.gcConn.State == ConnectionState.Open))
                {
                    loVelmera.gcConn.Close();
                }
                loVelmera.WriteToErrorLog("TalroTo.DLL", ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, str);
                return null;
            }
        }
    }
}
