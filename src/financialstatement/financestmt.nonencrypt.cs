/*
 * Reads the ITEXTRA rows for one firm and financial year, turns four of their text columns back
 * into readable text with a character-substitution scheme, and writes the results back to the same
 * rows in a single transaction. Financialstatementnonencrypt runs the query, calls
 * fnDecryptnonTransApp once per column per row, and sends all rows in one array-bound UPDATE. Both
 * methods share loVelmera's connection, error message, firm number and year. On failure, each
 * method closes that shared connection and writes an error-log entry.
 */
using System;

using System.Collections.Generic;

using System.Data;

using System.Data.OleDb;

using System.Data.Odbc;


using Oracle.ManagedDataAccess.Client;
using System.Linq;


using Microsoft.VisualBasic;

using System.Reflection;

using System.Runtime.CompilerServices;

using System.Text.RegularExpressions;


namespace financialstatement
{
	public partial class financestmt
	{

		#region Program methods
		

        /// <summary>
        /// The first character of the input only picks a rotation of firstrow. Each later character
        /// is mapped through the rotated table. The method returns null after logging if anything
        /// throws.
        /// </summary>
        private string fnDecryptnonTransApp(string pcEncryptedString, int tnDatasessionid, Velmera.branomex loVelmera)
        {
            string retDecryptedString;

            string firstrow;
            string secondrow;

            int position;
            int k;
            int lnIndex;
            string k1;
            int inposition;
            string inletter;

            try
            {

                retDecryptedString = null;
                firstrow = null;
                secondrow = null;

                position = 0;

                k = 0;
                lnIndex = 0;

                k1 = null;
                inposition = 0;
                inletter = null;

                // The two strings work as paired tables: a character found at index i of secondrow
                // is replaced by the character at index i of the rotated firstrow.
                firstrow = "AEIOUTBFGHJLMNPSQXRVKYCDWZ-.";
                secondrow = "ZDCYKVRXQSPNMLJHGFBTUOIEAWBin/";

                // InStr is 1-based and returns 0 when nothing is found. For example, a match at
                // position 3 cuts the doubled firstrow from index 2, so the table starts at its
                // third character. When there is no match, the doubled table is used unrotated.
                position = Strings.InStr(firstrow, pcEncryptedString.Substring(0, 1), CompareMethod.Binary);
                // Doubling keeps every index reached through secondrow inside the string after the
                // front has been cut away.
                firstrow = firstrow + firstrow;
                if (position > 0)
                {
                    firstrow = firstrow.Substring(position - 1);
                }

                retDecryptedString = "";
                // The loop starts at index 1, so the key character is dropped and the output is
                // one character shorter than the input. A one-character input gives an empty
                // string. An empty input makes Substring(0, 1) throw, which lands in the catch.
                k = Strings.Len(pcEncryptedString) - 1;
                for (lnIndex = 1; lnIndex <= k; lnIndex++)
                {
                    // Each character is upper-cased before the lookup, so lower-case letters in
                    // the input find their match in secondrow.
                    k1 = Strings.UCase(pcEncryptedString.Substring(lnIndex, 1));
                    inposition = Strings.InStr(secondrow, k1, CompareMethod.Binary);
                    if (inposition != 0)
                    {
                        inletter = firstrow.Substring(inposition - 1, 1);
                    }
                    else
                    {
                        // Characters that are not in secondrow are copied through unchanged.
                        inletter = k1;
                    }
                    retDecryptedString = retDecryptedString + inletter;
                }

                // The text is lower-cased and then title-cased with the current culture, so the
                // first letter of each word comes out upper-case. The result can differ between
                // cultures.
                retDecryptedString = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Strings.LCase(retDecryptedString)); // StrConv(ProperCase) is not served on this platform

                return retDecryptedString;
            }
            catch (Exception e)
            {

                int lineNumber = 0;
                // The line number is taken only when the trace ends in ":line N" at a position
                // past 0. It is then read from the first ":line N" in the trace, and stays 0
                // otherwise.
                if (Regex.IsMatch(e.StackTrace, @":line (\d+)$") && Conversion.Val(Regex.Match(e.StackTrace, @":line (\d+)$").Index) > 0)
                {
                    int.TryParse(Regex.Match(e.StackTrace, @":line (\d+)").Groups[1].Value, out lineNumber);
                }

                loVelmera.gcErrormessage = "Error Message : " + e.Message + Environment.NewLine + "Method Name : " + MethodBase.GetCurrentMethod().Name + "Line Number" + lineNumber;


                // This closes the connection that the caller also uses.
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                loVelmera.WriteToErrorLog("FINANCIAL_STMT." + MethodBase.GetCurrentMethod().Name, e.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, "");

                // Null marks failure, and the details are left in gcErrormessage.
                return null;
            }
        }

/// <summary>
/// Decodes the stored columns of every ITEXTRA row for the current firm and year and saves them
/// back. Returns true on success, or false with gcErrormessage set. The connection must be open on
/// entry and is closed on every return path after the opening check.
/// </summary>
public bool Financialstatementnonencrypt(Velmera.branomex loVelmera, int tnDatasessionid)
{
	string lcSqlStatement = string.Empty;
	DataTable loDatatable = new DataTable();
	OracleCommand ocDo = loVelmera.gcConn.CreateCommand();
	OracleTransaction oTrans = default(OracleTransaction);

	try
	{
		// If the connection is not open, the method returns message 1220 and false without
		// touching the connection.
		if (loVelmera.gcConn.State != ConnectionState.Open) {
			loVelmera.gcErrormessage = loVelmera.fnGetServermessage(tnDatasessionid, "1220");
			return false;
		}
		
               // A 32-bit process on a 64-bit system is rejected before any query runs.
               if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loVelmera.gcErrormessage = "Error Message : Assemblies is not work properly blazorx.fnListtables Method Is 64-bit process Upgrade Assemblies in Solution Properties Go to Build Tab and Select x86 or x64";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return false;
                    }
                }
		
		lcSqlStatement = "SELECT ";
		lcSqlStatement = lcSqlStatement + "Itextra.ac_number, Itextra.description, ";
		lcSqlStatement = lcSqlStatement + "CAST (NVL(itextra.memo1,'''') AS VARCHAR2(4000)) AS as_macro, ";
		lcSqlStatement = lcSqlStatement + "CAST (NVL(itextra.memo2,'''') AS VARCHAR2(4000)) AS sub_macro, ";
		lcSqlStatement = lcSqlStatement + "CAST (NVL(itextra.accessword,'''') AS VARCHAR2(4000)) AS as_word, ";
		lcSqlStatement = lcSqlStatement + "CAST (NVL(itextra.sub_word,'''') AS VARCHAR2(4000)) AS sub_word, ";
		lcSqlStatement = lcSqlStatement + "NVL(itextra.constant,0) as as_constant ";
		lcSqlStatement = lcSqlStatement + "From ITEXTRA ";
		lcSqlStatement = lcSqlStatement + "Where Firmnumber = :pc_firmnumber ";
		// The year is appended as literal text followed by six zeros, so a year of 2023 becomes
		// 2023000000. The firm number is passed as a bound parameter.
		lcSqlStatement = lcSqlStatement + "And Itextra.year_ =  " + loVelmera.gnFinancialyear + "000000";
		loVelmera.moDataadapter = new OracleDataAdapter(lcSqlStatement, loVelmera.gcConn); 
		loVelmera.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pc_firmnumber", OracleDbType.Char) { Value = loVelmera.gcFirmnumber });
		loVelmera.moDataadapter.Fill(loDatatable);
		
		// With no rows, the method reports the same message 1220, closes the connection and
		// returns false, so nothing is updated.
		if (loDatatable.Rows.Count == 0) {
			loVelmera.gcErrormessage = loVelmera.fnGetServermessage(tnDatasessionid, "1220");
			if (loVelmera.gcConn.State == ConnectionState.Open) {
				loVelmera.gcConn.Close();
			}
			return false;
		}
		
		string lcAsDesc = "";
		string lcDesc = "";
		string lcAccessword = "";
		string lcSubword = "";
		
		// The seven lists run in parallel: index k of each list holds values from row k. They must
		// stay the same length because they become the array-bound parameters.
		var AsDescription = new List<string>();
		var Descriptionnumber = new List<string>();
		var macro = new List<string>();
		var SubStringArray = new List<string>();
		var transnumber = new List<string>();
		var memocon = new List<string>();
		var crdrflag = new List<string>();
			
			    for (int k = 0; k <= loDatatable.Rows.Count - 1; k++)
			    {
				    // Only the four encoded columns are decoded. ac_number, description and
				    // as_constant keep their read values so the UPDATE can find the same row
				    // again.
				    lcAsDesc = fnDecryptnonTransApp(loDatatable.Rows[k]["as_macro"].ToString(), tnDatasessionid, loVelmera);
				    lcDesc = fnDecryptnonTransApp(loDatatable.Rows[k]["sub_macro"].ToString(), tnDatasessionid, loVelmera);
				    lcAccessword = fnDecryptnonTransApp(loDatatable.Rows[k]["as_word"].ToString(), tnDatasessionid, loVelmera);
				    lcSubword = fnDecryptnonTransApp(loDatatable.Rows[k]["sub_word"].ToString(), tnDatasessionid, loVelmera);

                    AsDescription.Add(lcAsDesc);
                    Descriptionnumber.Add(lcDesc);
                    macro.Add(lcAccessword);
                    SubStringArray.Add(lcSubword);
                    transnumber.Add(Convert.ToString(loDatatable.Rows[(int)k]["ac_number"]));
                    memocon.Add(Convert.ToString(loDatatable.Rows[(int)k]["description"]));
                    crdrflag.Add(Convert.ToString(loDatatable.Rows[(int)k]["as_constant"]));
			    }
			
			    // The transaction starts only after all decoding is done, so it covers just the
			    // UPDATE.
			    oTrans = loVelmera.gcConn.BeginTransaction();
			    ocDo.Transaction = oTrans;
			    if (transnumber.Count() != 0)
			    {
				    OracleParameter pc_asmacro = new OracleParameter("pc_asmacro", OracleDbType.Char);
				    OracleParameter pc_submacro = new OracleParameter("pc_submacro", OracleDbType.Char);
				    OracleParameter pc_asword = new OracleParameter("pc_asword", OracleDbType.Char);
				    OracleParameter pc_subword = new OracleParameter("pc_subword", OracleDbType.Char);
                    OracleParameter pc_acnumber = new OracleParameter("pc_acnumber", OracleDbType.Char);
				    OracleParameter pc_description = new OracleParameter("pc_description", OracleDbType.Char);
				    OracleParameter pc_constant = new OracleParameter("pc_constant", OracleDbType.Char);
				    OracleParameter pc_firmnumber = new OracleParameter("pc_firmnumber", OracleDbType.Char);

                       lcSqlStatement = string.Empty;
                       lcSqlStatement += "UPDATE ITEXTRA SET ";
                       lcSqlStatement += "memo1 = :pc_asmacro, ";
                       lcSqlStatement += "memo2 = :pc_submacro, ";
                       lcSqlStatement += "accessword = :pc_asword, ";
                       lcSqlStatement += "sub_word = :pc_subword ";
                       lcSqlStatement += "Where Firmnumber = :pc_firmnumber ";
                       lcSqlStatement += "And ac_number = :pc_acnumber ";
                       lcSqlStatement += "And description = :pc_description ";
                       lcSqlStatement += "And NVL(constant,0) = :pc_constant ";
                       // The WHERE clause repeats the SELECT's firm and year filter and adds the
                       // three key columns. constant goes through NVL as in the SELECT, so a null
                       // constant matches the "0" that was read.
                       lcSqlStatement = lcSqlStatement + "And year_ =  " + loVelmera.gnFinancialyear + "000000";
                       ocDo.CommandText = lcSqlStatement;
				       ocDo.CommandType = CommandType.Text;
				       // With BindByName, parameters match their placeholders by name, not by the
				       // order they are added.
				       ocDo.BindByName = true;
				
				
				       // ArrayBindCount makes the single ExecuteNonQuery run the statement once
				       // per array element. Every parameter value must therefore have that many
				       // elements, which is why the firm number is repeated into an array.
				       ocDo.ArrayBindCount = Convert.ToInt32(transnumber.Count());
				       pc_asmacro.Value = AsDescription.ToArray();
				       pc_submacro.Value = Descriptionnumber.ToArray();
				       pc_asword.Value = macro.ToArray();
				       pc_subword.Value = SubStringArray.ToArray();
				       pc_acnumber.Value = transnumber.ToArray();
				       pc_description.Value = memocon.ToArray();
				       pc_constant.Value = crdrflag.ToArray();
				       pc_firmnumber.Value = Enumerable.Repeat(loVelmera.gcFirmnumber, transnumber.Count()).ToArray();
				
				       ocDo.Parameters.Clear();
				       ocDo.Parameters.Add(pc_asmacro);
				       ocDo.Parameters.Add(pc_submacro);
				       ocDo.Parameters.Add(pc_asword);
				       ocDo.Parameters.Add(pc_subword);
				       ocDo.Parameters.Add(pc_acnumber);
				       ocDo.Parameters.Add(pc_description);
				       ocDo.Parameters.Add(pc_constant);
				       ocDo.Parameters.Add(pc_firmnumber);

				       ocDo.ExecuteNonQuery();
				
				       // The commit happens only after the whole array has executed.
				       oTrans.Commit();
			    }
			
			    // The connection is closed on success as well, so a caller must reopen it before
			    // further use.
			    if (loVelmera.gcConn.State == ConnectionState.Open)
			    {
				    loVelmera.gcConn.Close();
			    }
			    return true;
	}
	catch (Exception e)
	{
		int lineNumber = 0;
		if (Regex.IsMatch(e.StackTrace, @":line (\d+)$") && Conversion.Val(Regex.Match(e.StackTrace, @":line (\d+)$").Index) > 0)
		{
			int.TryParse(Regex.Match(e.StackTrace, @":line (\d+)").Groups[1].Value, out lineNumber);
		}

		loVelmera.gcErrormessage = "Error Message : " + e.Message + Environment.NewLine + "Method Name : " + MethodBase.GetCurrentMethod().Name + "Line Number" + lineNumber;

		// A rollback is attempted only when a transaction was begun and is still attached to a
		// connection.
		if (oTrans != null && oTrans.Connection != null)
		{
			oTrans.Rollback();
		}

		if (loVelmera.gcConn.State == ConnectionState.Open)
		{
			loVelmera.gcConn.Close();
		}

		// The log entry includes lcSqlStatement, which holds the SELECT or the UPDATE depending on
		// how far the method got.
		loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlStatement);

		return false;
	}

        }
		#endregion

	}
	
}
