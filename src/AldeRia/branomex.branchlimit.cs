/*
 * Queries the current firm's branches with their lien limits into a DataTable, using the
 * connection, firm number and data adapter held on the Velmera object passed in. On success it
 * returns the table and writes the row count into gcErrormessage. On any failure it returns null,
 * with the reason in gcErrormessage. On an exception it also closes the connection and writes an
 * error log entry.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using Microsoft.VisualBasic;
using System.Text.RegularExpressions;
using System.Data.Sql;
using System.Reflection;
using Chilkat;

using AldeRia;

namespace AldeRia
{
    public partial class branomex
    {
        
        /// <summary>
        /// Loads the branches of the current firm with their lien limits.
        /// </summary>
        /// <param name="Velmera"> pass the common class reference here </param>
        public DataTable getBranchlimit(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Velmera.branomex Velmera)
        {
            DataTable loDatatable = new DataTable();
            string lcSQL = string.Empty;
            int lnNumber = 0;

            try
            {

              // The connection must already be open, because this method never opens it.
              if (Velmera.gcConn.State != ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "ADO.NET connection failed. restart the!....";

                    return null;

                }
                // A 32-bit process on a 64-bit OS is turned away, and the open connection is
                // closed first.
                if (Environment.Is64BitOperatingSystem)
                {
                    // 64-bit OS
                    if (!Environment.Is64BitProcess)
                    {
                        // 32-bit app on 64-bit OS
                        Velmera.gcErrormessage = "Application platform (x86/x64)  mismatched...";
                        if (Velmera.gcConn.State == ConnectionState.Open)
                        {
                            Velmera.gcConn.Close();
                        }
                        return null;



                    }
                }

                // Only selection 1 builds a query; any other value leaves lcSQL empty.
                switch (tnAngleselection)
                {
                    case 1:
                        // Joining on CIDBNO keeps only branches found in CISEARCH. A branch
                        // repeats once per matching CISEARCH row, and DISTINCT folds those repeats
                        // into one.
                        lcSQL = "SELECT DISTINCT BRANCH.CIDBNO,BRANCH.BRANCHNAME,BRANCH.CSADDRESS,";
                        lcSQL = lcSQL + " BRANCH.BRANCHCODE,BRANCH.LIENLIMIT  ";    
                        lcSQL = lcSQL + " FROM CI_BRANCH_MASTER BRANCH,CISEARCH WHERE ";
                        lcSQL = lcSQL + " BRANCH.CIDBNO = CISEARCH.CIDBNO  AND BRANCH.FIRMNO=:FIRMNO";
                        break;


                }
                OracleCommand loCommand = new OracleCommand(lcSQL, Velmera.gcConn);
                // Matches :FIRMNO by name rather than by position in the parameter list.
                loCommand.BindByName = true;
                loCommand.Parameters.Add("FIRMNO", Velmera.gcFirmnumber);
                Velmera.moDataadapter = new OracleDataAdapter(loCommand);

                // For example, three branches give "Recordcount 3".
                lnNumber = Velmera.moDataadapter.Fill(loDatatable);
                Velmera.gcErrormessage = "Recordcount " + loDatatable.Rows.Count;
                return loDatatable;
            }

            catch (Exception loException)
            {
                lnNumber = 0;
                if (Regex.IsMatch(loException.StackTrace, @":line \d+"))
                {
                    if (Regex.Match(loException.StackTrace, @":line \d+").Index > 0)
                    {
                        lnNumber = Convert.ToInt32(Regex.Match(loException.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }

                Velmera.gcErrormessage = "ADO.NET error encountered.." + loException.Message + Environment.NewLine + " in : " + MethodBase.GetCurrentMethod().Name + " at line: " + lnNumber;

                if (Velmera.gcConn.State == ConnectionState.Open)
                {
                    Velmera.gcConn.Close();
                }

                // User id and login IP are passed joined as one argument, along with the failed
                // SQL text.
                Velmera.WriteToErrorLog("Application Error", loException.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, lcSQL);

                return null;



            }


        }
    }
}
