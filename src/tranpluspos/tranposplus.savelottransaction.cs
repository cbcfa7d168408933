/*
 * Recomputes the sold quantity of each row in a transaction XML file and writes any changed values
 * back to Oracle inside one transaction. The method checks the open connection, the process
 * bitness and the file, then loads the XML into a DataTable. It walks the rows, derives a quantity
 * from the row's saletype, and queues rows whose result differs from their saleqty column. Queued
 * rows go in array-bound MERGE batches to a detail table or a loyalty detail table. On any
 * exception it rolls back, closes the connection, logs the error and returns null.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

using Microsoft.VisualBasic;
//code to consume the Oracle.ManagedDataAccess.Client library classes
using Oracle.ManagedDataAccess.Client;

namespace tranpluspos
{
    public partial class tranposplus
    {

        /// <summary>
        /// Returns the DataTable read from tcXmlfile, with its rows unchanged, once all updates
        /// commit. It returns null when the connection isn't open, the process is 32-bit on a
        /// 64-bit OS, the file is missing, or any step throws. In each of those cases
        /// loVelmera.gcErrormessage holds the reason. The connection is closed on every null return
        /// except the first, and it is left open on success. tnAngleselection is not read here.
        /// </summary>
        public DataTable savelottransaction(int tnAngleselection, Velmera.branomex loVelmera, string tcXmlfile)
        {
            // Declared outside the try so the catch block can pass the last SQL text built to the
            // error log.
            string sqlStmt = string.Empty;

            // Kept null until BeginTransaction runs, so the catch block rolls back only when a
            // transaction was actually started.
            OracleTransaction trn = null;
            OracleCommand cmd = null;

            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    // This check appends to any existing message, while the later checks replace
                    // it. It returns without closing the connection, since the connection is not
                    // open.
                    loVelmera.gcErrormessage = loVelmera.gcErrormessage + @"Oracle connection failed, Please check connection parameters!";
                    return null;
                }
                // On a 64-bit OS only a 64-bit process may continue. A 32-bit process is stopped
                // here, before any database work starts.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = @"Oracle ODAC library needs to be build for 64bit environment.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }


                if (System.IO.File.Exists(tcXmlfile) == false)
                {
                    loVelmera.gcErrormessage = @"Xml " + tcXmlfile + @" File Not Exists! Pls check proper xml file is passed.";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                cmd = loVelmera.gcConn.CreateCommand();
                // The transaction starts before the XML is read, so a malformed file throws inside
                // the transaction and is rolled back by the catch block.
                trn = loVelmera.gcConn.BeginTransaction();
                DataTable ltrantable = new DataTable();
                ltrantable.ReadXml(tcXmlfile);//read XML file here

                // Parallel lists: index k of the voucher number, detail number and quantity lists
                // describes one row. They must stay the same length because each becomes one bound
                // array for the same ArrayBindCount.
                System.Collections.Generic.List<long> lstVoucherNumber = new System.Collections.Generic.List<long>();
                System.Collections.Generic.List<long> lstVoucherDetNumber = new System.Collections.Generic.List<long>();
                System.Collections.Generic.List<double> lstSalequantity = new System.Collections.Generic.List<double>();

                // A second set of parallel lists for rows whose gift column is non-zero. These
                // target the loyalty table's redeemqty column instead of quantity.
                System.Collections.Generic.List<long> lstloyVoucherNumber = new System.Collections.Generic.List<long>();
                System.Collections.Generic.List<long> lstloyVoucherDetNumber = new System.Collections.Generic.List<long>();
                System.Collections.Generic.List<double> lstloySalequantity = new System.Collections.Generic.List<double>();

                // The three parameter objects are created once and reused for every batch and both
                // tables. Only their Value arrays change between executions.
                OracleParameter p_voucherno = new OracleParameter("p_voucherno", OracleDbType.NChar, 10, System.Data.ParameterDirection.Input);
                OracleParameter p_vouchordetno = new OracleParameter("p_vouchordetno", OracleDbType.NChar, 10, System.Data.ParameterDirection.Input);
                OracleParameter p_quantity = new OracleParameter("p_quantity", OracleDbType.NChar, System.Data.ParameterDirection.Input);
                // Counts rows queued into either list set since the last flush, so the 50000 limit
                // applies to both tables combined.
                int saleTypeDtl = 0;
                // Rows are read from last to first, so each bound array lists rows in reverse file
                // order.
                for (int i = ltrantable.Rows.Count - 1; i >= 0; i--)
                {

                    double saleQty = 0.000;

                    string vUnit = Convert.ToString(ltrantable.Rows[i]["saletype"]).Trim();
                    // The saletype code picks how the quantity is derived. Codes not listed fall
                    // to default, which keeps saleqty as is, so such rows are never queued.
                    switch (vUnit)
                    {
                        case "N":
                        case "E":
                        case "D":

                        case "C":

                        case "T":
                        case "G":
                        case "W":
                            {
                                // These codes delegate to Qtytounitconversion, passing the input
                                // quantity, both unit strings, the vouchorret factor and the
                                // saletype code.
                                saleQty = loVelmera.Qtytounitconversion(Convert.ToDouble(ltrantable.Rows[i]["inputsaleqty"]), Convert.ToString(ltrantable.Rows[i]["saleunit"]).Trim(), Convert.ToString(ltrantable.Rows[i]["voucherunit"]).Trim(), Convert.ToDouble(ltrantable.Rows[i]["vouchorret"]), Convert.ToString(ltrantable.Rows[i]["saletype"]));
                                break;
                            }
                        case "M":
                        case "S":
                        case "R":
                        case "O":
                            {
                                // Scales input by unit values: inputsaleqty 2, saleunitvalue 500,
                                // vouchorret 1, unitvalue 1000 gives 2*500/(1*1000) = 1. A zero
                                // divisor throws no exception but yields Infinity or NaN, which
                                // then differs from saleqty.
                                saleQty = ((Convert.ToDouble(ltrantable.Rows[i]["inputsaleqty"]) * Convert.ToDouble(ltrantable.Rows[i]["saleunitvalue"])) / (Convert.ToDouble(ltrantable.Rows[i]["vouchorret"]) * Convert.ToDouble(ltrantable.Rows[i]["unitvalue"])));
                                break;
                            }
                        case "P":
                        case "Q":
                            {
                                // Same as above with pack counts: inputsaleqty 3, saleunitvalue 1,
                                // noofpack 4, vouchorret 2, unitvalue 1, packval 6 gives 12/12 =
                                // 1.
                                saleQty = ((Convert.ToDouble(ltrantable.Rows[i]["inputsaleqty"]) * Convert.ToDouble(ltrantable.Rows[i]["saleunitvalue"]) * Convert.ToDouble(ltrantable.Rows[i]["noofpack"])) / (Convert.ToDouble(ltrantable.Rows[i]["vouchorret"]) * Convert.ToDouble(ltrantable.Rows[i]["unitvalue"]) * Convert.ToDouble(ltrantable.Rows[i]["packval"])));
                                break;
                            }
                        default:
                            {
                                saleQty = Convert.ToDouble(ltrantable.Rows[i]["saleqty"]);
                                break;
                            }
                    }

                    // This is an exact double comparison. Only rows whose derived quantity differs
                    // from the stored saleqty are written.
                    if (saleQty != Convert.ToDouble(ltrantable.Rows[i]["saleqty"]))
                    {
                        // gift equal to 0 routes the row to the detail table. Any other value
                        // routes it to the loyalty table.
                        if (Convert.ToInt16(ltrantable.Rows[i]["gift"]) == 0)
                        {
                            lstVoucherNumber.Add(Convert.ToInt64(ltrantable.Rows[i]["voucherno"]));
                            lstVoucherDetNumber.Add(Convert.ToInt64(ltrantable.Rows[i]["voucherdetno"]));
                            lstSalequantity.Add(saleQty);
                        }
                        else
                        {
                            lstloyVoucherNumber.Add(Convert.ToInt64(ltrantable.Rows[i]["voucherno"]));
                            lstloyVoucherDetNumber.Add(Convert.ToInt64(ltrantable.Rows[i]["voucherdetno"]));
                            lstloySalequantity.Add(saleQty);
                        }
                        saleTypeDtl = saleTypeDtl + 1;

                        // Flushes both list sets when 50000 rows are queued, which bounds the size
                        // of each array-bound execution. The rows stay in the same uncommitted
                        // transaction.
                        if (saleTypeDtl >= 50000)
                        {
                            if (lstVoucherNumber.Count != 0)
                            {
                                sqlStmt = string.Empty;
                                sqlStmt = sqlStmt + @" Begin ";
                                sqlStmt = sqlStmt + @" MERGE INTO ";
                                // The table name is built by appending gcFirmnumber to the base
                                // name, so each firm number addresses its own table.
                                sqlStmt = sqlStmt + @"timvoucherdet" + loVelmera.gcFirmnumber + @" dest USING (SELECT :p_voucherno as voucherno, :p_vouchordetno as voucherdetno from Dual) ";
                                // The MERGE has only a WHEN MATCHED branch, so key pairs not found
                                // in the table are ignored rather than inserted. The WHERE clause
                                // below skips rows already holding the new quantity.
                                sqlStmt = sqlStmt + @" src ON (dest.voucherno = src.voucherno And dest.voucherdetno = src.voucherdetno)  WHEN MATCHED THEN update set dest.quantity = :p_quantity ";
                                sqlStmt = sqlStmt + @" WHERE  dest.quantity <> :p_quantity ;  END; ";
                                cmd.CommandText = sqlStmt;
                                cmd.CommandType = CommandType.Text;
                                // Binding by name lets the parameters be added in any order.
                                // ArrayBindCount makes the block run once per array element, for
                                // example 3 queued rows give 3 executions in one round trip.
                                cmd.BindByName = true;
                                cmd.ArrayBindCount = Convert.ToInt32(lstVoucherNumber.Count);
                                p_voucherno.Value = lstVoucherNumber.ToArray();
                                p_vouchordetno.Value = lstVoucherDetNumber.ToArray();
                                p_quantity.Value = lstSalequantity.ToArray();

                                // The collection is cleared before re-adding the same parameter
                                // objects, so each execution holds exactly these three parameters.
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(p_quantity);
                                cmd.Parameters.Add(p_voucherno);
                                cmd.Parameters.Add(p_vouchordetno);
                                cmd.ExecuteNonQuery();
                            }
                            if (lstloyVoucherNumber.Count != 0)
                            {
                                sqlStmt = string.Empty;
                                sqlStmt = sqlStmt + @" BEGIN ";
                                sqlStmt = sqlStmt + @" MERGE INTO ";
                                sqlStmt = sqlStmt + @"timloyvoucherdet" + loVelmera.gcFirmnumber + @" dest USING (SELECT :p_voucherno as voucherno, :p_vouchordetno as voucherdetno from Dual) ";
                                sqlStmt = sqlStmt + @" src ON (dest.voucherno = src.voucherno And dest.voucherdetno = src.voucherdetno)  WHEN MATCHED THEN update set dest.redeemqty = :p_quantity ";
                                sqlStmt = sqlStmt + @" WHERE  dest.redeemqty <> :p_quantity ;  END; ";
                                cmd.CommandText = sqlStmt;
                                cmd.CommandType = CommandType.Text;
                                cmd.BindByName = true;
                                cmd.ArrayBindCount = Convert.ToInt32(lstloyVoucherNumber.Count);
                                p_voucherno.Value = lstloyVoucherNumber.ToArray();
                                p_vouchordetno.Value = lstloyVoucherDetNumber.ToArray();
                                p_quantity.Value = lstloySalequantity.ToArray();

                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(p_quantity);
                                cmd.Parameters.Add(p_voucherno);
                                cmd.Parameters.Add(p_vouchordetno);
                                cmd.ExecuteNonQuery();
                            }


                            // The counter and all six lists reset together after a flush, keeping
                            // the parallel lists aligned for the next batch.
                            saleTypeDtl = 0;
                            lstVoucherNumber.Clear();
                            lstVoucherDetNumber.Clear();
                            lstSalequantity.Clear();

                            lstloyVoucherNumber.Clear();
                            lstloyVoucherDetNumber.Clear();
                            lstloySalequantity.Clear();
                        }
                    }
                }

                // Writes whatever remains after the loop, which is fewer than 50000 rows. The
                // empty checks avoid executing with an ArrayBindCount of 0.
                if (lstVoucherNumber.Count != 0)
                {
                    sqlStmt = string.Empty;
                    sqlStmt = sqlStmt + @" Begin ";
                    sqlStmt = sqlStmt + @" MERGE INTO ";
                    sqlStmt = sqlStmt + @"timvoucherdet" + loVelmera.gcFirmnumber + @" dest USING (SELECT :p_voucherno as voucherno, :p_vouchordetno as voucherdetno from Dual) ";
                    sqlStmt = sqlStmt + @" src ON (dest.voucherno = src.voucherno And dest.voucherdetno = src.voucherdetno)  WHEN MATCHED THEN update set dest.quantity = :p_quantity ";
                    sqlStmt = sqlStmt + @" WHERE  dest.quantity <> :p_quantity ;  END; ";
                    cmd.CommandText = sqlStmt;
                    cmd.CommandType = CommandType.Text;
                    cmd.BindByName = true;
                    cmd.ArrayBindCount = Convert.ToInt32(lstVoucherNumber.Count);
                    p_voucherno.Value = lstVoucherNumber.ToArray();
                    p_vouchordetno.Value = lstVoucherDetNumber.ToArray();
                    p_quantity.Value = lstSalequantity.ToArray();

                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(p_quantity);
                    cmd.Parameters.Add(p_voucherno);
                    cmd.Parameters.Add(p_vouchordetno);
                    cmd.ExecuteNonQuery();
                }
                if (lstloyVoucherNumber.Count != 0)
                {
                    sqlStmt = string.Empty;
                    sqlStmt = sqlStmt + @" BEGIN ";
                    sqlStmt = sqlStmt + @" MERGE INTO ";
                    sqlStmt = sqlStmt + @"timloyvoucherdet" + loVelmera.gcFirmnumber + @" dest USING (SELECT :p_voucherno as voucherno, :p_vouchordetno as voucherdetno from Dual) ";
                    sqlStmt = sqlStmt + @" src ON (dest.voucherno = src.voucherno And dest.voucherdetno = src.voucherdetno)  WHEN MATCHED THEN update set dest.redeemqty = :p_quantity ";
                    sqlStmt = sqlStmt + @" WHERE  dest.redeemqty <> :p_quantity ;  END; ";
                    cmd.CommandText = sqlStmt;
                    cmd.CommandType = CommandType.Text;
                    cmd.BindByName = true;
                    cmd.ArrayBindCount = Convert.ToInt32(lstloyVoucherNumber.Count);
                    p_voucherno.Value = lstloyVoucherNumber.ToArray();
                    p_vouchordetno.Value = lstloyVoucherDetNumber.ToArray();
                    p_quantity.Value = lstloySalequantity.ToArray();

                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(p_quantity);
                    cmd.Parameters.Add(p_voucherno);
                    cmd.Parameters.Add(p_vouchordetno);
                    cmd.ExecuteNonQuery();
                }
                // One commit covers every batch, so either all quantity changes are saved or, on
                // an exception, none are.
                trn.Commit();

                return ltrantable;
            }
            catch (Exception ex)
            {
                int lnErrorLine = 0;

                if (Regex.IsMatch(ex.StackTrace, @":line "))
                {
                    //variable to hold error line no
                    if (Regex.Match(ex.StackTrace, @":line ").Index > 0)
                    {
                        //Write the error lineno to log for RD team to know and working on other activities
                        string lcLinePart = ex.StackTrace.Substring(ex.StackTrace.IndexOf(@":line ", 0) + 6);
                        Match loLineMatch = Regex.Match(lcLinePart, @"^\d+");
                        if (loLineMatch.Success)
                        {
                            lnErrorLine = Convert.ToInt32(loLineMatch.Value);
                        }
                    }
                }
                // GetCurrentMethod names this method. No separator is placed between the method
                // name and the "Error line no" text.
                loVelmera.gcErrormessage = @"Error: " + ex.Message + Environment.NewLine +
                                        @"Error at method: " + System.Reflection.MethodBase.GetCurrentMethod().Name +
                                        @"Error line no: " + lnErrorLine;


                if (trn != null)
                {
                    // Undoes every batch already executed, including earlier 50000-row flushes.
                    trn.Rollback();
                }
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // Logs the stack trace, the message, the firm number, the user id joined with the
                // login IP address, and the last SQL statement built.
                loVelmera.WriteToErrorLog("Pos Task" + " - Get Letters",
                                                 ex.StackTrace, loVelmera.gcErrormessage,
                                                 loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress,
                                                 sqlStmt);

                return null;
            }

        }
    }
}
