/*
 * Loads lookup rows for the account, introducer and custodian masters from an Oracle database into
 * DataTables that search screens read from. Each method takes a Velmera.branomex object that
 * carries the shared state: the connection gcConn, the firm number bound to :firmnumber, the
 * adapter slot moDataadapter that every call replaces, and gcErrormessage, which holds a status
 * text on success and the error text on failure. Each method first refuses to run when the
 * connection is not open or a 32-bit process runs on a 64-bit OS, then builds its SELECT text and
 * fills a new table. On an exception it closes the shared connection, logs and returns null, so
 * callers must test for null and read gcErrormessage.
 */
using System.Data.OleDb;
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Ldmasters;
using System.Reflection;

namespace Ldmasters
{
    public partial class branomex
    {
        #region  Accountmaster

        //Function to get Address for Account
        public System.Data.DataTable getAccountaddress(int tnAngleselection, string tcMainstring, string tcSubstring, int tnOrder, Velmera.branomex Velmera, string tcAccountFilter)
        {
            // Declared outside the try block so the catch block can pass the SQL text to
            // WriteToErrorLog.
            string vcCommand = string.Empty; 

            try
            {
                // A 32-bit process on a 64-bit OS closes the shared connection and returns null,
                // so later calls stop at the open-connection check until the caller reopens
                // gcConn.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        Velmera.gcErrormessage = "Instance is Not Win64. Contact FENVIRA Support Team";
                        if (Velmera.gcConn.State == ConnectionState.Open)
                        {
                            Velmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                // The connection is never opened here; the caller must open gcConn first, and a
                // closed connection returns null without being touched.
                if (Velmera.gcConn.State != ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "Database Connection is Being Closed...Contact FENVIRA Support Team";
                    return null;
                }
                System.Data.DataTable dAccountaddress = new System.Data.DataTable();

                // Each row gets one comma-joined search string built from the account number,
                // name, category, type, status (with broker), investor code and address, plus
                // accountnoid as a second column.
                vcCommand = "select";
                vcCommand += " ltrim(a.accountno) ||','|| a.accountname ||','|| ";
                vcCommand += " b.acccateg_desc ||','|| c.acctype_desc ||','|| ";
                // decode drops the broker part for a negative brokercd; otherwise a broker named
                // Ravi adds " (( Ravi ))" after the status text.
                vcCommand += " d.accstatus_desc || decode(sign(a.brokercd),-1,'',' (( ' || e.empname ||' ))') ||','|| ";
                // Strips leading zeros only, so '0042' becomes '42'.
                vcCommand += " ltrim(f.invstr_rpc,'0') ||','|| ";
                // Each address part gets its " ," separator only when it is not null: country
                // India, state null, city Pune and area null give "India ,Pune ,".
                vcCommand += " a.last || ','|| g.country || decode(g.country,null,'',' ,') || ";
                vcCommand += " h.state || decode(h.state,null,'',' ,') || ";
                vcCommand += " i.city || decode(i.city,null,'',' ,') || ";
                vcCommand += " j.area || decode(j.area,null,'',' ')";
                vcCommand += " as upsearchstring ";
                vcCommand += " ,a.accountnoid";
                // These are inner joins with no outer ones, so an account that lacks a matching
                // row in any master, the employee matched on brokercd included, drops out of the
                // result.
                vcCommand += " from accountmaster2 a,accountcategorymaster b,accounttypemaster c,accountstatusmaster d,";
                vcCommand += " employeemaster e,investorcategory f,countrymaster g,statemaster h,citymaster i,areamaster j";
                vcCommand += " where a.accstatusid = d.accstatusid ";
                vcCommand += " and a.category = b.acccategoryid and a.accounttype = c.accounttypeid ";
                vcCommand += " and a.firmnumber = b.firmnumber ";
                vcCommand += " and a.firmnumber = c.firmnumber ";
                vcCommand += " and a.firmnumber = e.firmnumber ";
                vcCommand += " and a.firmnumber = f.firmnumber ";
                vcCommand += " and a.firmnumber = g.firmnumber and a.firmnumber = h.firmnumber ";
                vcCommand += " and a.firmnumber = i.firmnumber and a.firmnumber = j.firmnumber ";
                vcCommand += " and a.investorcatid = f.investorcatid_rpk ";
                vcCommand += " and a.country = g.countryid and a.state = h.stateid ";
                vcCommand += " and a.city = i.cityid and a.area = j.areaid ";
                vcCommand += " and a.firmnumber = e.firmnumber and a.brokercd = e.empcode ";
                vcCommand = vcCommand + " and a.firmnumber = :firmnumber ";
                // Only rows with status code '00' are returned; tcAccountFilter is appended as-is
                // after that condition, so it must be empty or start with "and".
                vcCommand = vcCommand + " and a.accstatusid = '00' " + tcAccountFilter + " ";
                // tnOrder is a select-list position: 1 sorts by the search string and 2 by
                // accountnoid; any other number names no column and makes the query fail into the
                // catch block.
                vcCommand += " order by " + tnOrder;

                
                // Overwrites the adapter held on the shared object, so the previous call's adapter
                // is no longer reachable there.
                Velmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(vcCommand, Velmera.gcConn);
                // ODP.NET binds by position by default, which works here because the text has
                // exactly one placeholder.
                Velmera.moDataadapter.SelectCommand.Parameters.Add("firmnumber", Velmera.gcFirmnumber);
                int iResult = Velmera.moDataadapter.Fill(dAccountaddress);

                // Unlike the other two methods, an empty result returns null with a message
                // instead of an empty table.
                if (dAccountaddress.Rows.Count == 0)
                {
                    Velmera.gcErrormessage = "Account Not Available In Account Master...";
                    return null;
                }
                // On success gcErrormessage carries the row count, e.g. "Menu Items Loaded As
                // ::12".
                Velmera.gcErrormessage = "Menu Items Loaded As ::" + dAccountaddress.Rows.Count.ToString();
                return dAccountaddress;
   
            }
            catch (Exception ex)
            {
                // Stays 0 when the stack trace has no line numbers, for example when no debug
                // symbols are deployed.
                int errorNo = 0;

                // Without the Multiline option, $ matches only at the end of the trace, so this
                // tests whether the last frame ends with a line number.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                {

                    if (Microsoft.VisualBasic.Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Index) > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @".cs:line (\d+)").Groups[1].Value, out errorNo);
                    }
                }

                // The method name and the "Error line No." label run together with no separator,
                // e.g. "getAccountaddressError line No.   :74".
                Velmera.gcErrormessage = "Error in MethodName : " + ex.Message + Environment.NewLine +
                    " Error In Data      " +
                    "Method Name     : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "Error line No.   :" +
                    "" + errorNo;

                // Closing the shared connection makes every later call on this object stop at the
                // open check until the caller reopens it.
                if (Velmera.gcConn.State == ConnectionState.Open)
                {
                    Velmera.gcConn.Close();
                }

                // User id and login IP address are concatenated with no separator, and the failing
                // SQL text goes last.
                Velmera.WriteToErrorLog(this.ToString(), ex.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber,
                    Velmera.gcUserid + Velmera.gcLoginipaddress, vcCommand);

                return null;
            }
        }
        #endregion
        #region Reference Purpose

        //Function to Get Introducer Master Data
        public DataTable getIntroducermaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera)
        {
            DataTable  dtintroducermaster = new DataTable();
            string vcCommand = string.Empty;
            try
            {

                // Here the connection check runs before the bitness check, so a closed connection
                // returns null without the bitness test.
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Database Connection is Being Closed...Contact FENVIRA Support Team";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loVelmera.gcErrormessage = "Instance is Not Win64. Contact FENVIRA Support Team";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }

                // No query is built for any value other than 1 to 4, and vcCommand stays empty.
                switch (tnAngleselection)
                {
                    case 1://All 
                        vcCommand = "SELECT";
                        vcCommand += " distinct ltrim(trim(intrd_own))  || ',' ";
                        vcCommand += " || intrd_org || ',' ";
                        vcCommand += " || invstr_rpc || ',' ";
                        vcCommand += " || branch || ',' ";
                        vcCommand += " || tradercd || ',' ";
                        vcCommand += " || empname || ',' ";
                        vcCommand += " || aadhaarno || ',' ";
                        vcCommand += " || stateid || ',' ";
                        vcCommand += " || introduicerid || ',' ";
                        vcCommand += " || intrdcatname AS upsearchstring,intrd_org ";
                        vcCommand += " FROM introducermaster";
                        vcCommand += " WHERE firmnumber = :firmnumber ";
                        break;
                    // Builds the same comma-joined search string and intrd_org column as case 1.
                    case 2:
                        vcCommand = "SELECT";
                        vcCommand += " distinct ltrim(trim(intrd_own))  || ',' ";
                        vcCommand += " || intrd_org || ',' ";
                        vcCommand += " || invstr_rpc || ',' ";
                        vcCommand += " || branch || ',' ";
                        vcCommand += " || tradercd || ',' ";
                        vcCommand += " || empname || ',' ";
                        vcCommand += " || aadhaarno || ',' ";
                        vcCommand += " || stateid || ',' ";
                        vcCommand += " || introduicerid || ',' ";
                        vcCommand += " || intrdcatname AS upsearchstring,intrd_org ";
                        vcCommand += " FROM introducermaster";
                        vcCommand += " WHERE firmnumber = :firmnumber ";
                        break;
                    // Returns every column, restricted to the firm.
                    case 3://Full Details
                        vcCommand = "SELECT * FROM introducermaster";
                        vcCommand = vcCommand + "  WHERE introducermaster.firmnumber = :firmnumber ";
                        break;
                    // This case has no firm filter, so it lists distinct owners across all firms.
                    case 4:
                        vcCommand = "SELECT";
                        vcCommand += " distinct intrd_own ";
                        vcCommand += " FROM introducermaster";
                        break;
                }

                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(vcCommand, loVelmera.gcConn);
                // The parameter is added only when the text contains the placeholder, because case
                // 4 has none.
                if (vcCommand.Contains(":firmnumber"))
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loVelmera.gcFirmnumber);
                }
                int iresult = loVelmera.moDataadapter.Fill(dtintroducermaster);

                // No empty check: zero rows returns an empty table with the message count 0.
                loVelmera.gcErrormessage = "Menu Items Loaded As ::" + dtintroducermaster.Rows.Count.ToString();
                return dtintroducermaster;
            }
            catch (Exception ex)
            {

                int errorNo = 0;

                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                {

                    // Same line-number extraction as in getAccountaddress; Index is 0 only when
                    // the match starts the trace.
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @".cs:line (\d+)").Groups[1].Value, out errorNo);
                    }
                }

                loVelmera.gcErrormessage = "Error in MethodName : " + ex.Message + Environment.NewLine +
                    " Error In Data      " +
                    "Method Name     : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "Error line No.   :" +
                    "" + errorNo;

                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                loVelmera.WriteToErrorLog(this.ToString(), ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber,
                    loVelmera.gcUserid + loVelmera.gcLoginipaddress, vcCommand);

                return null;
            }
        }

        //Function to Get Custodian Master Data
        public DataTable getCustodianmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex loVelmera)
        {

            string vcCommand = string.Empty;

            DataTable dtcustodianmaster = new DataTable();
            try
            {


                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Database Connection is Being Closed...Contact FENVIRA Support Team";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loVelmera.gcErrormessage = "Instance is Not Win64. Contact FENVIRA Support Team";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }


                //  Any Angle Search Query            
                switch (tnAngleselection)
                {
                    case 1://CUSTOD
                        vcCommand = "select";
                        vcCommand += " distinct custod_name || ',' ";
                        vcCommand += " || statecode || ',' ";
                        // Returns the joined name, state code and stamp duty string along with
                        // custod_name as a separate column.
                        vcCommand += " || stampduty AS upsearchstring,custod_name ";
                        vcCommand += " from ";
                        vcCommand += " custodianmaster";
                        vcCommand += " where firmnumber = :firmnumber ";
                        // tcMainstring is appended as-is after the firm filter, so it must be
                        // empty or a clause that continues the WHERE, such as one starting with
                        // "and".
                        vcCommand += tcMainstring;
                        break;
                }

                loVelmera.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(vcCommand, loVelmera.gcConn);
                if (vcCommand.Contains(":firmnumber"))
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loVelmera.gcFirmnumber);
                }
                int iResult = loVelmera.moDataadapter.Fill(dtcustodianmaster);


                // As with introducers, zero rows gives an empty table rather than null.
                loVelmera.gcErrormessage = "Menu Items Loaded As ::" + dtcustodianmaster.Rows.Count.ToString();

                return dtcustodianmaster;
            }
            catch (Exception ex)
            {

                int errorNo = 0;

                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                {

                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @".cs:line (\d+)").Groups[1].Value, out errorNo);
                    }
                }

                loVelmera.gcErrormessage = "Error in MethodName : " + ex.Message + Environment.NewLine +
                    " Error In Data      " +
                    "Method Name     : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "Error line No.   :" +
                    "" + errorNo;

                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // Logs the custodian SQL text so a failing appended tcMainstring clause can be
                // seen in the log.
                loVelmera.WriteToErrorLog(this.ToString(), ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, vcCommand);

                return null;
            }
        }



        #endregion
    }
}
