/*
 * Reads job-tooth rows from an XML file and marks the matching active commodity lines in the
 * Oracle table wrktcomm as delivered, all in one transaction. The method checks the connection,
 * the process bitness and the file, loads the XML into a DataTable, and copies each row into
 * parallel arrays. Those arrays are sent by array binding, so one UPDATE statement runs once per
 * XML row in a single ExecuteNonQuery. On success the result goes to gcErrormessage and the
 * connection stays open. On any exception the transaction is rolled back, the connection is closed
 * and the error is logged.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Data.Common;
using Microsoft.VisualBasic;
using System.Reflection;
namespace tranpluspos
{
    public partial class tranposplus
    {
        /// <summary>
        /// Returns true when the update committed or there were no rows, and false otherwise. When
        /// tcFiltercriteria is "MAX" (any case), every row gets tnRateofDelivery as its new rate;
        /// otherwise each row keeps its own XML rate.
        /// </summary>
        public bool Updatecommoditydeliverymarking(Velmera.branomex loVelmera, string tcXmlFilename, double tnRateofDelivery, string tcFiltercriteria)
        {
            string sqlcommand = string.Empty;
            // Only one command is built; all parameters and the array-bound UPDATE go through it.
            OracleCommand oraCmd = loVelmera.gcConn.CreateCommand();
            OracleTransaction oratransaction = null;
            string[] R1Wrktlno, R1Instno, R1Sheetno, R1Extcode, R1Firmcode;
            int[] R1Qty;
            int[] R1Delmarking;
            double[] R1RateofDelivery;
            double[] R2TeethdeliveryRate;
            int lnerrorlineno = 0;
            OracleParameter P1wrktlno, P1instat, P1sheet, P1extcode, P1qty, P1ratedelivery, P1firmcode;
            OracleParameter P2delmarking, P2TeethdeliveryRate;
            try
            {
                System.Data.DataTable loDtexportdata = new System.Data.DataTable();
                // This check returns without closing anything because the connection is already
                // not open; the later failure checks close it before returning.
                if (loVelmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = Velmera.ldconstant.MsgESEDatabaseFailedConnection;
                    return false;
                }
                // A 32-bit process on a 64-bit OS is refused before any file or database work
                // starts.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loVelmera.gcErrormessage = Velmera.ldconstant.MsgCPUNotOptimumInstallError;
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return false;
                }
                if (string.IsNullOrEmpty(tcXmlFilename))
                {
                    loVelmera.gcErrormessage = Velmera.ldconstant.MsgESEXmlFilename;
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return false;
                }
                if (!System.IO.File.Exists(tcXmlFilename))
                {
                    loVelmera.gcErrormessage = Velmera.ldconstant.MsgESEXmlFilename + " " + tcXmlFilename.Trim() + " " + Velmera.ldconstant.MsgESENotexist;
                    if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                    { 
                        loVelmera.gcConn.Close();
                    }
                    return false;
                }
               // ReadXml infers the columns from the file. The loop below needs jobnumber, Instno,
               // sheetnumber, teethcode, teethcount and teethdeliveryrate; a missing column or an
               // unconvertible value throws and is handled by the catch.
               XmlReadMode loMode = loDtexportdata.ReadXml(tcXmlFilename);         
                R1Wrktlno = new string[loDtexportdata.Rows.Count];
                R1Instno = new string[loDtexportdata.Rows.Count];
                R1Sheetno = new string[loDtexportdata.Rows.Count];
                R1Extcode = new string[loDtexportdata.Rows.Count];
                R1Firmcode = new string[loDtexportdata.Rows.Count];
                R1Qty = new int[loDtexportdata.Rows.Count];
                R1RateofDelivery = new double[loDtexportdata.Rows.Count];
                R1Delmarking = new int[loDtexportdata.Rows.Count];
                R2TeethdeliveryRate = new double[loDtexportdata.Rows.Count];
                // Index lnCount lines up every array, so element i of each array describes XML row
                // i.
                for (int lnCount = 0; lnCount <= loDtexportdata.Rows.Count - 1; lnCount++)
                {
                    R1Wrktlno[lnCount] = System.Convert.ToString(loDtexportdata.Rows[lnCount]["jobnumber"]);
                    R1Instno[lnCount] = System.Convert.ToString(loDtexportdata.Rows[lnCount]["Instno"]);
                    R1Sheetno[lnCount] = System.Convert.ToString(loDtexportdata.Rows[lnCount]["sheetnumber"]);
                    R1Extcode[lnCount] = System.Convert.ToString(loDtexportdata.Rows[lnCount]["teethcode"]);
                    // Firm number is repeated per row because every parameter in an array-bound
                    // command must be an array of ArrayBindCount elements.
                    R1Firmcode[lnCount] = System.Convert.ToString(loVelmera.gcFirmnumber);
                    R1Qty[lnCount] =System.Convert.ToInt32( loDtexportdata.Rows[lnCount]["teethcount"]);
                    R1RateofDelivery[lnCount] = System.Convert.ToDouble(loDtexportdata.Rows[lnCount]["teethdeliveryrate"]);
                    // Each matched row is set to marking 1; the WHERE clause only touches rows
                    // still at 0, so running the same file again changes nothing already marked.
                    R1Delmarking[lnCount] = 1;     
                    // Example: with filter "max", tnRateofDelivery 12.5 and an XML rate of 10, the
                    // row is matched on 10 and written as 12.5. With any other filter, 10 is
                    // written back as 10 and only the marking changes.
                    R2TeethdeliveryRate[lnCount] = (tcFiltercriteria.ToString().ToUpperInvariant().Equals("MAX") ? System.Convert.ToDouble(tnRateofDelivery) : System.Convert.ToDouble(loDtexportdata.Rows[lnCount]["teethdeliveryrate"]));
                }
                // An empty file skips the transaction entirely and still returns true with a count
                // of 0.
                if (R1Wrktlno.Count() != 0)
                {
                    oraCmd.CommandType = CommandType.Text;
                    // The transaction makes all array iterations commit together or roll back
                    // together in the catch.
                    oratransaction = loVelmera.gcConn.BeginTransaction();
                    oraCmd.Transaction = oratransaction;
                    sqlcommand = "update wrktcomm set wrktdelmarking=:R1Delmarking,teethdeliveryrate=:r2teethdeliveryrate ";                  
                    sqlcommand = sqlcommand + " where firmcode = :R1Firmcode";
                    sqlcommand = sqlcommand + " And worktype = 'ACTV'";
                    sqlcommand = sqlcommand + "  And wrktlno =:R1Wrktlno ";
                    sqlcommand = sqlcommand + "  And Instno =:R1Instno";
                    sqlcommand = sqlcommand + "  And sheetno =:R1Sheetno";
                    sqlcommand = sqlcommand + "  And teethcode =:R1Extcode";
                    sqlcommand = sqlcommand + "  And wrktcomm.teethcount =:R1Qty";
                    // The current rate must equal the XML rate, so rows whose stored rate has
                    // changed since export are not updated.
                    sqlcommand = sqlcommand + "  And wrktcomm.TEETHDELIVERYRATE =:R1RateofDelivery";
                    sqlcommand = sqlcommand + "  and  wrktdelmarking = 0";
                    // The EXISTS subquery limits updates to lines whose sheet, item, header,
                    // doctor, patient and item extension all exist for the same firm.
                    sqlcommand = sqlcommand + "  And exists (select 1 from wrktsheet, wrktitem, wrkthead, doctor, patient, item, itemextn where 1 = 1";
                    sqlcommand = sqlcommand + "  And wrktsheet.firmcode = :R1Firmcode";                   
                    sqlcommand = sqlcommand + "  And wrktsheet.wrktlno = wrktcomm.wrktlno";
                    sqlcommand = sqlcommand + "  And wrktsheet.instno = wrktcomm.instno";
                    sqlcommand = sqlcommand + "  And wrktsheet.sheetno = wrktcomm.sheetno";
                    sqlcommand = sqlcommand + "  And wrktitem.firmcode = :R1Firmcode";
                    sqlcommand = sqlcommand + "  And wrktitem.wrktlno = wrktsheet.wrktlno";
                    sqlcommand = sqlcommand + "  And wrktitem.instno = wrktsheet.instno";
                    sqlcommand = sqlcommand + "  And wrkthead.firmcode = :R1Firmcode";
                    sqlcommand = sqlcommand + "  And wrkthead.wrktlno = wrktitem.wrktlno";
                    // Cancelled job headers are excluded.
                    sqlcommand = sqlcommand + "  And wrkthead.wrktcancel = 0";
                    sqlcommand = sqlcommand + "  And doctor.FIRMCODE = :R1Firmcode";
                    sqlcommand = sqlcommand + "  And doctor.doctorcode = wrkthead.doctorcode";
                    // The doctor's validity period must cover the job date, truncated to the day.
                    sqlcommand = sqlcommand + "  And trunc(wrkthead.wrktdate) between doctor.STARTDATE and doctor.ENDDATE";
                    sqlcommand = sqlcommand + "  And patient.FIRMCODE = :R1Firmcode";
                    sqlcommand = sqlcommand + "  And patient.patientcode = wrkthead.patientcode";
                    sqlcommand = sqlcommand + "  And item.FIRMCODE = :R1Firmcode";
                    sqlcommand = sqlcommand + "  And item.itemcode = wrktitem.itemcode";
                    sqlcommand = sqlcommand + "  And itemextn.FIRMCODE = :R1Firmcode";
                    sqlcommand = sqlcommand + "  And itemextn.itemcode = wrktitem.itemcode";
                    sqlcommand = sqlcommand + "  And itemextn.EXTNCODE = :R1Extcode";
                    // Only charge-type items qualify, and doctors coded with the TECH prefix and
                    // items with status CANF are skipped.
                    sqlcommand = sqlcommand + "  And item.ITEMCODETYPE='CHRG'";
                    sqlcommand = sqlcommand + "  And wrkthead.doctorcode Not like 'TECH%'";
                    sqlcommand = sqlcommand + "  And wrktitem.wrktstatus not in ('CANF')";
                    // Only jobs dated within the last 15 days of database time are eligible.
                    sqlcommand = sqlcommand + "  And wrkthead.wrktdate >= sysdate-15) ";
                    oraCmd.CommandText = sqlcommand;
                    oraCmd.CommandType = CommandType.Text;
                    // BindByName lets the repeated :R1Firmcode placeholder use one parameter, and
                    // lets the parameters be added in any order.
                    oraCmd.BindByName = true;
                    // ArrayBindCount makes the driver run the statement once per element of each
                    // bound array in one call.
                    oraCmd.ArrayBindCount = R1Wrktlno.Count();
                    P1wrktlno = new OracleParameter("R1Wrktlno", OracleDbType.Char, 10, ParameterDirection.Input);
                    P1instat = new OracleParameter("R1Instno", OracleDbType.Char, 10, ParameterDirection.Input);
                    P1sheet = new OracleParameter("R1Sheetno", OracleDbType.Char, 4, ParameterDirection.Input);
                    P1extcode = new OracleParameter("R1Extcode", OracleDbType.Char, 15, ParameterDirection.Input);
                    P1qty = new OracleParameter("R1Qty", OracleDbType.NChar, 7, ParameterDirection.Input);
                    P1ratedelivery = new OracleParameter("R1RateofDelivery", OracleDbType.NChar, 9, ParameterDirection.Input);
                    P2delmarking = new OracleParameter("R1Delmarking", OracleDbType.NChar, 1, ParameterDirection.Input);
                    P2TeethdeliveryRate = new OracleParameter("R2TeethdeliveryRate", OracleDbType.Double, 16, ParameterDirection.Input);
                    P1firmcode = new OracleParameter("R1Firmcode", OracleDbType.Varchar2, ParameterDirection.Input);
                    P1wrktlno.Value = R1Wrktlno.ToArray();
                    P1instat.Value = R1Instno.ToArray();
                    P1sheet.Value = R1Sheetno.ToArray();
                    P1extcode.Value = R1Extcode.ToArray();
                    P1qty.Value = R1Qty.ToArray();
                    P1ratedelivery.Value = R1RateofDelivery.ToArray();
                    P2delmarking.Value = R1Delmarking.ToArray();
                    P2TeethdeliveryRate.Value = R2TeethdeliveryRate.ToArray();
                    // Each Value is a fresh array of the same length as ArrayBindCount, taken from
                    // the per-row arrays filled in the loop.
                    P1firmcode.Value = R1Firmcode.ToArray();
                    var lnP1wrktlno = oraCmd.Parameters.Add(P1wrktlno);
                    var lnP1instno = oraCmd.Parameters.Add(P1instat);
                    var lnP1sheeno = oraCmd.Parameters.Add(P1sheet);
                    var lnP1extcode = oraCmd.Parameters.Add(P1extcode);
                    oraCmd.Parameters.Add(P1qty);
                    var lnP1RateofDelivery = oraCmd.Parameters.Add(P1ratedelivery);
                    var lnP2delmarking = oraCmd.Parameters.Add(P2delmarking);
                    var lnP2TeethdeliveryRate = oraCmd.Parameters.Add(P2TeethdeliveryRate);
                    oraCmd.Parameters.Add(P1firmcode);
                    // No check is made on how many rows were affected; rows that fail the WHERE
                    // clause are silently left unchanged.
                    oraCmd.ExecuteNonQuery();
                    oratransaction.Commit();
                }
                // The reported count is the number of XML rows read, not the number of database
                // rows changed.
                loVelmera.gcErrormessage =Velmera.ldconstant.MsgCGEUpdateRecordCount + loDtexportdata.Rows.Count.ToString();
                return true;
            }
            catch (Exception expong)
            {           
                lnerrorlineno =0;
                // The stack trace is scanned for a line number to put into the message.
                // lnerrorlineno stays 0 when there is no digit, when the first digit is at
                // position 0, or when no ":line" marker is found.
                if (Regex.IsMatch(expong.StackTrace, @"(?i)\d+"))
                {
                    if (Conversion.Val(Regex.Match(expong.StackTrace, @"(?i)\d+").Index) > 0)
                    {
                        int lnLinepos = expong.StackTrace.IndexOf(":line", 0);
                        if (lnLinepos >= 0)
                        {
                            // The parse takes the text after the first ":line " marker. If more
                            // trace text follows the number, TryParse fails and the position is
                            // reported as 0.
                            int.TryParse(expong.StackTrace.Substring(lnLinepos + 6).Trim(), out lnerrorlineno);
                        }
                    }
                }
                loVelmera.gcErrormessage = "Exception Message :"+ expong.Message + Environment.NewLine +" Error at method:" +MethodBase.GetCurrentMethod().Name +" Pos : "+ lnerrorlineno;
                // oratransaction is null when the failure happened before BeginTransaction, so
                // there is nothing to roll back in that case.
                if (oratransaction != null)
                {
                    oratransaction.Rollback();
                }
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The log gets the method name, stack trace, composed message, firm, user plus IP,
                // and the SQL text, which is empty if the failure came before the statement was
                // built.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, expong.StackTrace, loVelmera.gcErrormessage,loVelmera.gcFirmnumber,loVelmera.gcUserid + loVelmera.gcLoginipaddress, sqlcommand);
                return false;
            }
         }
    }
}
