/*
 * Loads securities and their master lookup tables from an Oracle database into DataTables, using
 * the connection, data adapter, firm number and status message held on the passed Velmera.branomex
 * object. Each method first requires that connection to be open and refuses to run as a 32-bit
 * process on a 64-bit OS. It then builds the SQL text, binds the firm number to :pfirm where the
 * query uses it, and fills through the shared adapter. On an exception the connection is closed,
 * the error is logged, gcErrormessage is set and null is returned; only getExchangemaster also
 * closes the connection on success.
 */
namespace AldeRia
{
    using System;
    using System.Data;
    using System.Data.OleDb;
    using Velmera;
    using System.Text.RegularExpressions;
    using Oracle.ManagedDataAccess.Client;
    using System.Reflection;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Linq;
    using Chilkat;

    public partial class branomex
    {
        /// <summary>
        /// Returns one row per secumaster entry with a company name attached. Of the parameters,
        /// only tcMainstring and loVelmera shape the query. Returns null when the connection is
        /// closed, for a 32-bit process on a 64-bit OS, or on any exception.
        /// </summary>
        public DataTable getExchangesecuritycode(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, string tcBackend, Velmera.branomex loVelmera) 
        {
            DataTable p_owner;
            string sqlStr=string.Empty; int i;
            try 
            {
                // The connection is never opened here, so the caller must open it before calling.
                if (loVelmera.gcConn.State !=ConnectionState.Open) 
                {
                    loVelmera.gcErrormessage="Error: Connection with the database is not open";
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS is refused, and a 32-bit OS passes; the
                // connection is closed on this refusal too.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loVelmera.gcErrormessage = "Error: This program does not support 64Bit Operating system.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                } 
                
                p_owner = new DataTable();
                sqlStr = "select a.fcode,";
                sqlStr += "a.fcompanycd,";
                sqlStr += "a.fsecucode,";
                sqlStr += "a.fname,";
                // The left outer join keeps every secumaster row, and where no company row
                // matches, nvl turns the null name into a single space.
                sqlStr += "nvl(b.fname,' ') as fcompanynm,";
                sqlStr += "a.rdate,";
                sqlStr += "a.fdate,";
                sqlStr += "a.lapplicab";
                string sqlStr1 = sqlStr;
                // The join also requires b.fcode to equal the bound firm, so companies of other
                // firms get the blank name. tcMainstring follows :pfirm with no separator, so it
                // must start with its own space and supply any further join condition, WHERE or
                // ORDER BY text.
                sqlStr = sqlStr1 + " from secumaster a left outer join company b on b.fcompanycd = a.fcompanycd and b.fcode=:pfirm" + tcMainstring;
                
                loVelmera.moDataadapter = new OracleDataAdapter(sqlStr, loVelmera.gcConn);
                // A null gcFirmnumber binds as DBNull, and since an SQL comparison with null is
                // never true, every row then gets the blank company name.
                loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pfirm", (object)loVelmera.gcFirmnumber ?? DBNull.Value));
                // Fill returns the number of rows added, the same count reported below, e.g. 42
                // rows gives 'Record(s)returned :42'; the connection stays open afterwards.
                i = loVelmera.moDataadapter.Fill(p_owner);
                loVelmera.gcErrormessage = "Record(s)returned :" + p_owner.Rows.Count.ToString();
                return p_owner;
            } 
            catch (Exception oErr) 
            {
                int lnLine = 0;
                if (Regex.IsMatch(oErr.StackTrace, @"Ldlibrary.cs:line \d+"))
                {
                    if (Regex.Match(oErr.StackTrace, @"Ldlibrary.cs:line \d+").Index > 0)
                    {
                        int.TryParse(Regex.Match(oErr.StackTrace, @"Ldlibrary.cs:line (\d+)").Groups[1].Value, out lnLine);
                    }
                }
                loVelmera.gcErrormessage = "Error: " + oErr.Message.ToString() + Environment.NewLine + " at " + MethodBase.GetCurrentMethod().Name + " Line no. " + lnLine;
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // Logs the stack trace, the message just built and the SQL text built so far, with
                // user id and login IP joined into one argument.
                loVelmera.WriteToErrorLog("CustomError", oErr.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, sqlStr);
                return null;
            }
        }


        /// <summary>
        /// Get Script, Sector and SecurityTypeMaster
        /// </summary>
        public DataSet getExchangemaster(int tnDatasessionid, int tnAngleselection, Velmera.branomex loVelmera) 
        {
            // Tables are added in query order and carry no names, so callers must pick them by
            // position; which tables appear depends on tnAngleselection.
            DataSet p_owner = new DataSet();
            DataTable p_table = new DataTable();
            DataTable p_table1 = new DataTable();
            DataTable p_table2 = new DataTable();
            DataTable p_table3 = new DataTable();
            DataTable p_table4 = new DataTable();
            DataTable p_table5 = new DataTable();
            string sqlStr = string.Empty; 
            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Error: Connection with the database is not open";
                    return null;
                }

                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loVelmera.gcErrormessage = "Error: This program does not support 64Bit Operating system.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                String filterfirm = string.Empty;
                // Selections 2 and 3 restrict each lookup to the current firm through :pfirm; any
                // other value leaves filterfirm empty and loads rows for all firms.
                if (tnAngleselection ==2 || tnAngleselection == 3)
                {
                    filterfirm = "and fcode=:pfirm";
                }
                //Pick up the only the Main name
                if (tnAngleselection ==2 || tnAngleselection == 3)
                {
                    sqlStr = "";
                    sqlStr += "select code, "; //0
                    sqlStr +="fcode, ";//1
                    sqlStr +="fname, ";//2
                    sqlStr += "fabbreviat ";
                    sqlStr += "from hr_segment where substr(lactive,getvarclrgvr2(fcode),1) = '1' " + filterfirm + " order by code ";
                }
                else
                {
                    sqlStr = "select code, fcode, fname, fabbreviat from hr_segment where substr(lactive,getvarclrgvr2(fcode),1) = '1' ";
                    sqlStr = sqlStr + filterfirm + " order by code ";
                }

                // Each query replaces the shared moDataadapter, so afterwards it holds the adapter
                // of the last query run.
                loVelmera.moDataadapter = new OracleDataAdapter(sqlStr, loVelmera.gcConn);
                // The parameter is added only when filterfirm has put :pfirm into the text, which
                // keeps the parameter count equal to the placeholders.
                if (filterfirm.Length > 0)
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pfirm", (object)loVelmera.gcFirmnumber ?? DBNull.Value));
                }
                // Index 0 holds the hr_segment rows.
                loVelmera.moDataadapter.Fill(p_table);
                p_owner.Tables.Add(p_table);

                if (tnAngleselection ==2 || tnAngleselection == 3)
                {
                    // The same filter as before, but with the a. alias that the hr_seccategory
                    // query uses.
                    filterfirm = "and a.fcode=:pfirm";
                }
                
                if (tnAngleselection ==2 || tnAngleselection == 3)
                {
                    sqlStr =string.Empty;
                    // ffirmsector joins firm code, security type and name, e.g. fcode 01,
                    // fsecotype EQ and name Equity give '01/EQ : Equity'.
                    sqlStr = "select a.fcode || '/' || a.fsecotype || ' : ' || a.fname as ffirmsector,";
                    sqlStr += "a.fsecotype, a.fname ";
                    sqlStr = sqlStr + "from hr_seccategory a where substr(a.lactive, getvarclrgvr2(a.fcode),1) = '1' " + filterfirm;
                }
                else
                {
                    sqlStr =string.Empty;
                    sqlStr = "select a.fcode || '/' || a.fsecotype || ' : ' || a.fname as ffirmsector, a.fsecotype, a.fname ";
                    sqlStr = sqlStr + "from hr_seccategory a where substr(a.lactive, getvarclrgvr2(a.fcode),1) = '1' " + filterfirm;
                }

                loVelmera.moDataadapter = new OracleDataAdapter(sqlStr, loVelmera.gcConn);
                if (filterfirm.Length > 0)
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pfirm", (object)loVelmera.gcFirmnumber ?? DBNull.Value));
                }
                loVelmera.moDataadapter.Fill(p_table2);
                // Index 1 holds the hr_seccategory rows. With selection 2, or any value other than
                // 3, the result ends with these two tables.
                p_owner.Tables.Add(p_table2);

                // Selection 3 appends four more filtered tables, six in all: index 2 repeats
                // hr_segment, index 3 repeats hr_seccategory, index 4 holds hr_sectype and index 5
                // repeats hr_seccategory.
                if (tnAngleselection ==3)
                {
                    filterfirm = "";
                    filterfirm = "and fcode=:pfirm";
                    sqlStr = "";
                    sqlStr += "select code, "; //0
                    sqlStr += "fcode, ";//1
                    sqlStr += "fname, ";//2
                    sqlStr += "fabbreviat ";
                    sqlStr += "from hr_segment where substr(lactive,getvarclrgvr2(fcode),1) = '1' " + filterfirm + " order by code ";

                    loVelmera.moDataadapter = new OracleDataAdapter(sqlStr, loVelmera.gcConn);
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pfirm", (object)loVelmera.gcFirmnumber ?? DBNull.Value));
                    loVelmera.moDataadapter.Fill(p_table3);
                    p_owner.Tables.Add(p_table3);

                    sqlStr =string.Empty;
                    filterfirm = "and a.fcode=:pfirm";
                    sqlStr = "select a.fcode || '/' || a.fsecotype || ' : ' || a.fname as ffirmsector,";
                    sqlStr += "a.fsecotype, a.fname ";
                    sqlStr = sqlStr + "from hr_seccategory a where substr(a.lactive, getvarclrgvr2(a.fcode),1) = '1' " + filterfirm;

                    loVelmera.moDataadapter = new OracleDataAdapter(sqlStr, loVelmera.gcConn);
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pfirm", (object)loVelmera.gcFirmnumber ?? DBNull.Value));
                    loVelmera.moDataadapter.Fill(p_table4);
                    p_owner.Tables.Add(p_table4);
                    filterfirm = "";
                    filterfirm = "and fcode=:pfirm";
                    sqlStr =string.Empty;
                    // hr_sectype returns its name under the alias ffirmtype.
                    sqlStr = "select code, ";
                    sqlStr +="fname as ffirmtype, ";
                    sqlStr +="fabbreviat from hr_sectype where substr(lactive, getvarclrgvr2(fcode),1) = '1' ";
                    sqlStr = sqlStr + filterfirm + " order by code ";
                    loVelmera.moDataadapter = new OracleDataAdapter(sqlStr, loVelmera.gcConn);
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pfirm", (object)loVelmera.gcFirmnumber ?? DBNull.Value));
                    loVelmera.moDataadapter.Fill(p_table5);
                    p_owner.Tables.Add(p_table5);

                    filterfirm = "and a.fcode=:pfirm";
                    sqlStr = string.Empty;
                    sqlStr = "select a.fcode || '/' || a.fsecotype || ' : ' || a.fname as ffirmsector,";
                    sqlStr += "a.fsecotype, a.fname ";
                    sqlStr = sqlStr + "from hr_seccategory a where substr(a.lactive, getvarclrgvr2(a.fcode),1) = '1' " + filterfirm;
                    loVelmera.moDataadapter = new OracleDataAdapter(sqlStr, loVelmera.gcConn);
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pfirm", (object)loVelmera.gcFirmnumber ?? DBNull.Value));
                    loVelmera.moDataadapter.Fill(p_table1);
                    p_owner.Tables.Add(p_table1);
                }
                // No row count is appended here, and the connection is closed before returning, so
                // a later call needs it reopened.
                loVelmera.gcErrormessage = "Record(s)returned :";
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return p_owner;
            }
            catch (Exception oErr) 
            {
                string lnLine = string.Empty;
                if (Regex.IsMatch(oErr.StackTrace, @"Ldlibrary.cs:line \d+"))
                {
                    if (Regex.Match(oErr.StackTrace, @"Ldlibrary.cs:line \d+").Index > 0)
                    {
                        lnLine = Convert.ToString(oErr.StackTrace.Substring(oErr.StackTrace.IndexOf("Ldlibrary.cs:line", 0) + 18));
                    }
                }
                loVelmera.gcErrormessage = "Error: " + oErr.Message.ToString() + Environment.NewLine + " at " + MethodBase.GetCurrentMethod().Name + " Line no. " + lnLine;
                // Logged before the connection is closed, with an empty string where the other
                // method passes user id and IP.
                loVelmera.WriteToErrorLog("CustomError", oErr.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "", sqlStr);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                return null;
            }
        }
    }
    //End of Class 
}
