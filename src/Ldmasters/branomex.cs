/*
 * Three query methods on the partial branomex class read Oracle tables through the connection and
 * data adapter held on the Velmera.branomex object passed in, and report status through that
 * object's gcErrormessage field. Each method needs gcConn already open, fills a DataTable from a
 * SQL statement that in most branches filters on gcFirmnumber, and on success sets gcErrormessage
 * to a record count. The first two also refuse to run in a 32-bit process on a 64-bit operating
 * system. getderivunderlyingposlimit and getExchfilenames close the connection when they finish,
 * so a caller must reopen it before the next call; getTeamleadermaster leaves it open after a
 * successful fill. On any exception each method pulls a line number from the stack trace, closes
 * the connection, writes through WriteToErrorLog and returns null.
 */
using System;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Data.OleDb;
using Microsoft.VisualBasic;
using System.Web;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Ldmasters
{
    public partial class branomex
    {
        /// <summary>
        /// Returns a table named LSTTMT whose columns depend on tnAngleselection: 1 gives doc and
        /// segment codes with region, level and level-name columns; 2 gives user ids for level 1
        /// and 11 rows; 3 gives every doc and segment code of the firm; 4 gives user ids for
        /// segments not of type TS. Any other value builds no statement.
        /// </summary>
        public DataTable getTeamleadermaster(int tnAngleselection, int tnDatasessionid, String tcDbfalias, String tcMainstring, string tcSubstring, Velmera.branomex Velmera)
        {
            DataTable ltTableget = new DataTable();
            ltTableget.TableName = "LSTTMT";
            string strsql = string.Empty;
            try
            {
                // Returns null before building any SQL when the connection isn't open; the caller
                // reads the reason from gcErrormessage.
                if (Velmera.gcConn.State != ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "Database Not Connected";
                    return null;
                }
                // The bitness check fires only when the OS is 64-bit and the process is not, and
                // it closes the connection before returning null, so the caller has to reopen it.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        Velmera.gcErrormessage = "The executable file is 32 bit version cannot be run on 64 bit processor. So please run the 64 bit version of this executable file.";
                        if (Velmera.gcConn.State == ConnectionState.Open)
                        {
                            Velmera.gcConn.Close();
                        }
                        return null;
                    }
                }
                switch (tnAngleselection)
                {
                    case 1:
                        // Worked example: a row with level6 = 66 gets level6 '66' and levelname
                        // 'AM/TMMH/TEAM-LEAD', while level6 = 11 gets level6 '4UP' and levelname
                        // 'ENGINEER'.
                        strsql = " select  a.doc_code,a.seg_code,excct_state_name exccl_country, ";
                        // The region comes from doc_code, not level6: doc_code 1 or 11 gives
                        // 'NORTH' and any other value gives 'SOUTH'.
                        strsql = strsql + "   case  when a.doc_code  IN (1,11) then 'NORTH' else 'SOUTH' end exccl_regn, ";
                        strsql = strsql + "   case  when level6  IN (1,11) then '4UP' ELSE cast(level6 as varchar(20)) end level6, ";
                        strsql = strsql + "   case  when level6  IN (10,66,33,44) then 'AM/TMMH/TEAM-LEAD' when level6  IN (65,87,88,89) then 'ASSTENGG' ";
                        strsql = strsql + "   when level6 IN (92,55,56,35,36,97,14,18,19,20,23,24,98,67,77) then 'JNR ENGG' ";
                        strsql = strsql + "   when level6 IN (1,11,2,12,3,13,4,5,22) then 'ENGINEER' else 'S' END levelname ";
                        strsql = strsql + "   from tbma_doctor a  ";
                        strsql = strsql + "  join tbma_segment b on a.seg_code=b.seg_code ";
                        strsql = strsql + " left join tbma_exc_centers_mas c on a.exccl_code=c.exccl_code ";
                        // The firm number is concatenated into the statement as text rather than
                        // bound as a parameter.
                        strsql = strsql + " WHERE    level6 IN (1,11,2,12,3,13,4,5,22,10,33,44,65,88,89,98,67,77,35,36,97,14,19,18,20,55,56,92,66,87) and a.firm_numb=" + Velmera.gcFirmnumber + "  ";
                        break;
                    case 2:
                        strsql = strsql + " select a.doc_code,a.seg_code,user_id from tbma_doctor a ";
                        strsql = strsql + " join tbma_segment b on a.seg_code=b.seg_code  ";
                        strsql = strsql + " left join tbma_exc_centers_mas c on a.exccl_code=c.exccl_code ";
                        strsql = strsql + " left join tbma_exc_headcount_mas on excheadmas_exccl_code=c.exccl_code ";
                        strsql = strsql + " WHERE level6 IN (1,11) and a.firm_numb=" + Velmera.gcFirmnumber + "  ";
                        break;
                    case 3:
                        // Case 3 assigns the whole statement directly; the other cases append to
                        // the empty string, with the same result.
                        strsql = "SELECT a.doc_code,seg_code FROM tbma_doctor a where firm_numb=" + Velmera.gcFirmnumber + " ";
                        break;
                    case 4:
                        // This branch has no firm_numb condition, so rows of every firm are
                        // returned.
                        strsql = strsql + "SELECT a.doc_code,a.seg_code,user_id from TBMA_DOCTOR a  ";
                        strsql = strsql + "inner join tbma_segment b on a.seg_code=b.seg_code  ";
                        strsql = strsql + "WHERE segm_type !='TS' ";
                        break;
                    default:
                        break;
                }

                // The adapter is stored on the shared object and replaced on every call; because
                // the connection is already open, Fill uses it as it is and leaves it open
                // afterwards.
                Velmera.moDataadapter = new OracleDataAdapter(strsql, Velmera.gcConn);
                Velmera.moDataadapter.Fill(ltTableget);
                // The count message overwrites gcErrormessage even on success, so callers can read
                // it as a status line.
                Velmera.gcErrormessage = "Total no. of records :" + ltTableget.Rows.Count.ToString();
                return ltTableget;
            }
            catch (Exception ex)
            {
                // Stays 0 unless a line number can be read from the stack trace.
                Int32 lnString = 0;
                if (Regex.IsMatch(ex.StackTrace, "branomex.cs"))
                {
                    // The match must be past position 0 of the trace, which holds for any trace
                    // that starts with a frame prefix such as "at ".
                    if (Regex.Match(ex.StackTrace, "branomex.cs").Index > 0)
                    {
                        // Takes the first ":line N" anywhere in the trace; when the trace has no
                        // line information the group is empty, TryParse fails and lnString keeps
                        // 0.
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnString);
                    }
                }
                // The method name and "Line no:" are joined with no separator, e.g. "Class &
                // Method :getTeamleadermasterLine no: 0".
                Velmera.gcErrormessage = "Exception : " + ex.Message + Environment.NewLine + "Class & Method :" + (MethodBase.GetCurrentMethod().Name) + "Line no: " + lnString.ToString();

                if (Velmera.gcConn.State == ConnectionState.Open)
                {
                    Velmera.gcConn.Close();
                }
                // Logs the method name, stack trace, composed message, firm number, user id joined
                // with login IP, and the SQL text that was being run.
                Velmera.WriteToErrorLog("getTeamleadermaster", ex.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber, Velmera.gcUserid + Velmera.gcLoginipaddress, strsql);
                return null;
            }
        }
        /// <summary>
        /// Returns one row per exchange code whose active DER/OPT profile covers tdExpirydate,
        /// summing seven limit columns from tbma_prcl_limit, and can be narrowed by a
        /// comma-separated list of exchange codes. The connection is closed on success as well as
        /// on error.
        /// </summary>
        public DataTable getderivunderlyingposlimit(Velmera.branomex loVelmera, string tcExchfilter, DateTime tdExpirydate)
        {
            string lcSqlStatement = string.Empty;
          
            DataTable dtable = new DataTable();
            string lcExchangeFilterString = string.Empty;
            string[] lcExchangeCodes = new string[0];
            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Database Not Connected";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "The executable file is 32 bit version cannot be run on 64 bit processor. So please run the 64 bit version of this executable file.";
                        if (loVelmera.gcConn.State == ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }
                        return null;
                    }
                }

                // A null tcExchfilter throws at Trim and ends in the catch block, returning null;
                // an empty or blank filter adds no exchange condition.
                if (tcExchfilter.Trim() != string.Empty)
                {
                    lcExchangeCodes = tcExchfilter.Split(',').Select(x => x.Trim()).ToArray();
                    // Example: "A, B" becomes codes ["A","B"] and the clause " and a.exch_code in
                    // ( :exchcode0,:exchcode1 )"; the names follow array positions so the loop
                    // below can bind them by index.
                    lcExchangeFilterString = " and a.exch_code in ( " + string.Join(",", lcExchangeCodes.Select((x, i) => ":exchcode" + i)) + " )";
                }

                // The limit columns are converted with to_number before summing, and nvl turns a
                // group whose values are all null into 0.
                lcSqlStatement = "SELECT nvl(sum(to_number(b.pcm_exp_other)),0) othposlimit,nvl(sum(to_number(b.pcm_exp_jaiib)),0) jaiposlimit,nvl(sum(to_number(b.pcm_exp_caiib)),0) caiposlimit";
                lcSqlStatement = lcSqlStatement + " ,nvl(sum(to_number(b.pcm_exp_jaiibcompleted)),0) PcmExpJaiibcompleted";
                lcSqlStatement = lcSqlStatement + " ,nvl(sum(to_number(b.pcm_exp_upc)),0) PcmExpUpc";
                lcSqlStatement = lcSqlStatement + " ,nvl(sum(to_number(b.pcm_exp_med)),0) PcmExpMed";
                lcSqlStatement = lcSqlStatement + " ,nvl(sum(to_number(b.pcm_exp_pg)),0) PcmExpPg,a.exch_code";
                lcSqlStatement = lcSqlStatement + " FROM tbma_exg_curr_profile_mas a,tbma_prcl_limit b  ";
                lcSqlStatement = lcSqlStatement + " WHERE a.pcm_grpof_pcodes = b.pcm_prfl_code";
                lcSqlStatement = lcSqlStatement + " and a.firm_numb = " + loVelmera.gcFirmnumber +" ";
                lcSqlStatement = lcSqlStatement + " and (a.exch_segment = 'DER' AND a.curr_segment = 'OPT') ";
                // The date is embedded as text with a two-digit day, abbreviated month name and
                // four-digit year, which Oracle parses back with the 'dd/mon/yyyy' mask.
                lcSqlStatement = lcSqlStatement + " AND a.exch_status = 'A' and to_date('" + tdExpirydate.ToString("dd/MMM/yyyy") + "','dd/mon/yyyy')";
                lcSqlStatement = lcSqlStatement + " between a.exch_inst_start_date and a.exch_inst_expiry_date";
                // The optional exchange clause is appended here so it joins the AND chain before
                // the GROUP BY.
                lcSqlStatement = lcSqlStatement + " and b.firm_numb = a.firm_numb" + lcExchangeFilterString;
                lcSqlStatement = lcSqlStatement + " group by a.exch_code";



                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlStatement, loVelmera.gcConn);
                // Binding by name makes each :exchcodeN placeholder match its parameter by name
                // instead of by position.
                loVelmera.moDataadapter.SelectCommand.BindByName = true;
                // One parameter is added per code, in the same index order used to build the
                // placeholders, so the two must stay in step.
                for (int i = 0; i < lcExchangeCodes.Length; i++)
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add("exchcode" + i, lcExchangeCodes[i]);
                }
                loVelmera.moDataadapter.Fill(dtable);
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                loVelmera.gcErrormessage = "Total no. of records :" + dtable.Rows.Count.ToString();
                return dtable;
            }
            catch (Exception ex)
            {
                Int32 lnString = 0;
                if (Regex.IsMatch(ex.StackTrace, "branomex.cs"))
                {
                    // Conversion.Val turns the integer index into a double; the test behaves the
                    // same as a plain Index > 0.
                    if (Conversion.Val(Regex.Match(ex.StackTrace, "branomex.cs").Index) > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnString);
                    }
                }
                loVelmera.gcErrormessage = "Exception : " + ex.Message + Environment.NewLine + "Class & Method :" + (MethodBase.GetCurrentMethod().Name) + "Line no: " + lnString.ToString();

                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid + loVelmera.gcLoginipaddress, lcSqlStatement);
                return null;
            }
        }  
       
       /// <summary>
       /// Loads active data-file rows for the firm, filtered by whichever of file type, exchange,
       /// book type and bank code are given, and expands the bracketed tokens in each row's
       /// file-name format into the "link" column using tdTransactiondate, the financial year and
       /// tnSettlement. The expanded table goes out through tblOutexport and row 0's raw format
       /// through tcFileFormat.
       /// </summary>
       public string getExchfilenames(string tcExchange, DateTime tdTransactiondate, string tcFileType, string tcBooktypecode, string tcBankcode,string tcBankfileformat, Velmera.branomex loVelmera, out string tcFileFormat, int tnSettlement, out DataTable tblOutexport)
        {
            string lcSqlStatement = null;
            // Both out values start as null so every early return, including the catch path,
            // leaves them null.
            tcFileFormat = null;
            tblOutexport = null;
          
            try
            {
                if (loVelmera.gcConn.State != ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "Database Not Connected";
                    return null;
                }

                // Month and day are zero-padded to two digits, so a transaction on day 5 of month
                // 3 gives "05" and "03".
                var lcyear = Convert.ToString(tdTransactiondate.Year);
                var lcmonth = Convert.ToString(tdTransactiondate.Month).PadLeft(2,'0');
                var lcday = Convert.ToString(tdTransactiondate.Day).PadLeft(2, '0');
                var lyear = tdTransactiondate.ToString("yyyy");
                string lcFile = string.Empty;
                DataTable tblfileformat = new DataTable();

                lcSqlStatement = " Select tbma_data_files.DATA_FILES_PATH, "; //1
                lcSqlStatement = lcSqlStatement + "tbma_data_files.data_files_code, "; //2
                lcSqlStatement = lcSqlStatement + "tbma_data_files.data_files_path2, "; //3
                lcSqlStatement = lcSqlStatement + "tbma_data_files.data_files_filename, "; //4
                lcSqlStatement = lcSqlStatement + "tbma_data_files.exch_code, "; //5
                lcSqlStatement = lcSqlStatement + "tbma_data_files.firm_numb, "; //6
                lcSqlStatement = lcSqlStatement + "tbma_data_files.data_files_filenameformat, "; //7
                lcSqlStatement = lcSqlStatement + "tbma_filetype.filetype_code, "; //8
                lcSqlStatement = lcSqlStatement + "tbma_filetype.filetype_desc, "; //9
                lcSqlStatement = lcSqlStatement + "TBMA_DATA_FILES.books_type, "; //10
                lcSqlStatement = lcSqlStatement + "tbma_filetype.filetype_ext, "; //11      
                lcSqlStatement = lcSqlStatement + "tbma_data_files.data_files_zipfilename, "; //12
                lcSqlStatement = lcSqlStatement + "tbma_data_files.data_files_ftp_copy, "; //13
                lcSqlStatement = lcSqlStatement + "tbma_data_files.data_files_email_copy, "; //14
                // The C# "\\" is a single backslash in the SQL, so the Zip column is
                // data_files_path2 followed by one backslash.
                lcSqlStatement = lcSqlStatement + "tbma_data_files.data_files_path2 || '\\' Zip, "; //15
                lcSqlStatement = lcSqlStatement + "tbma_filetype.filetype_attrbs, "; //16
                // The link column starts as a copy of the format and is overwritten with the
                // expanded name in the loop below.
                lcSqlStatement = lcSqlStatement + "tbma_data_files.data_files_filenameformat link, "; //17
                lcSqlStatement = lcSqlStatement + "tbma_data_files.data_files_directory "; //18
                lcSqlStatement = lcSqlStatement + "FROM TBMA_DATA_FILES "; //19
                lcSqlStatement = lcSqlStatement + "tbma_data_files left join tbma_bank_mas on tbma_data_files.bank_code=tbma_bank_mas.bank_code left join tbma_filetype ON tbma_data_files.data_files_type = tbma_filetype.filetype_code "; //20    
                lcSqlStatement = lcSqlStatement + "WHERE tbma_data_files.data_files_status = 'A' ";
                lcSqlStatement = lcSqlStatement + "and tbma_data_files.firm_numb = " + loVelmera.gcFirmnumber + " ";

                // File type is skipped when null or whitespace, while the other filters below are
                // skipped only when null or empty.
                if (!string.IsNullOrWhiteSpace(tcFileType)) { 
                    lcSqlStatement = lcSqlStatement + " and TBMA_DATA_FILES.data_files_type=:filetype ";
                }

                if (!string.IsNullOrEmpty(tcExchange))
                {
                    lcSqlStatement = lcSqlStatement + "and TBMA_DATA_FILES.exch_code= :exchcode ";
                }
                if (!string.IsNullOrEmpty(tcBooktypecode))
                {
                    lcSqlStatement = lcSqlStatement + "and TBMA_DATA_FILES.books_type= :bookstype ";
                }
                if (!String.IsNullOrEmpty(tcBankcode))
                {
                    // When tcBankfileformat is empty the bound value is null, nvl falls back to
                    // the column itself, and any bank file format passes this condition.
                    lcSqlStatement = lcSqlStatement + "and tbma_data_files.bank_code=:bankcode and tbma_data_files.bank_file_format = nvl(:bankfileformat,tbma_data_files.bank_file_format) ";
                }
               
                loVelmera.moDataadapter = new OracleDataAdapter(lcSqlStatement, loVelmera.gcConn);
                loVelmera.moDataadapter.SelectCommand.BindByName = true;
                // Each parameter is added under the same condition that added its placeholder
                // above; with binding by name, a placeholder without a parameter or the reverse
                // would make the query fail.
                if (!string.IsNullOrWhiteSpace(tcFileType))
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add("filetype", tcFileType);
                }
                if (!string.IsNullOrEmpty(tcExchange))
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add("exchcode", tcExchange);
                }
                if (!string.IsNullOrEmpty(tcBooktypecode))
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add("bookstype", tcBooktypecode);
                }
                if (!String.IsNullOrEmpty(tcBankcode))
                {
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add("bankcode", tcBankcode);
                    loVelmera.moDataadapter.SelectCommand.Parameters.Add("bankfileformat", String.IsNullOrEmpty(tcBankfileformat) ? (object)DBNull.Value : tcBankfileformat);
                }
                loVelmera.moDataadapter.Fill(tblfileformat);
                // With no matching rows the method closes the connection and returns null without
                // setting a record-count message.
                if (tblfileformat.Rows.Count == 0)
                {
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }

                for (int r = 0; r <= (tblfileformat.Rows.Count - 1); r++)
                {
                    // Convert.ToString turns a DBNull format into an empty string, which skips all
                    // token expansion for that row.
                    lcFile = Convert.ToString(tblfileformat.Rows[r]["data_files_filenameformat"]);
                    if (!string.IsNullOrEmpty(lcFile))
                    {
                        // Every token is enclosed in brackets, so no token is a substring of
                        // another, and Replace swaps every occurrence in the name.
                        if(lcFile.IndexOf("[YYYYMMDD]") >= 0)
                        {
                           lcFile = lcFile.Replace("[YYYYMMDD]", tdTransactiondate.ToString("yyyyMMdd"));
                        }
                        if(lcFile.IndexOf("[YYYYMMMYY]") >= 0)
                        {
                            // Uses characters 0-3 and 5-8 of gcFinancialyear joined with "-"; a
                            // value shorter than nine characters makes Substring throw into the
                            // catch block.
                            lcFile = lcFile.Replace("[YYYYMMMYY]", loVelmera.gcFinancialyear.Substring(0, 4) + "-" + loVelmera.gcFinancialyear.Substring(5, 4));
                        }
                        if (lcFile.IndexOf("[YYYYMMMYY6]") >= 0)
                        {
                            // Same as above, but the second part is only characters 7-8, the last
                            // two digits of a nine-character value's second year.
                            lcFile = lcFile.Replace("[YYYYMMMYY6]", loVelmera.gcFinancialyear.Substring(0, 4) + "-" + loVelmera.gcFinancialyear.Substring(7, 2));
                        }
                        if (lcFile.IndexOf("[ddMMMyy]") >= 0)
                        {
                            lcFile = lcFile.Replace("[ddMMMyy]", tdTransactiondate.ToString("ddMMMyy"));
                        }
                        if (lcFile.IndexOf("[dd-MMM-yy]") >= 0)
                        {
                            lcFile = lcFile.Replace("[dd-MMM-yy]", tdTransactiondate.ToString("dd-MMM-yy") );
                        }
                        if (lcFile.IndexOf("[dd-MMM-yyyy]") >= 0)
                        {
                            lcFile = lcFile.Replace("[dd-MMM-yyyy]", tdTransactiondate.ToString("dd-MMM-yyyy"));
                        }
                        if (lcFile.IndexOf("[ddmmmyy]") >= 0)
                        {
                            // The lower-case token produces the same output as "[ddMMMyy]".
                            lcFile = lcFile.Replace("[ddmmmyy]", tdTransactiondate.ToString("ddMMMyy"));
                        }
                        if (lcFile.IndexOf("[ddMMM(lastyear)yy]") >= 0)
                        {
                            // Day and month come from the transaction date and only the two-digit
                            // year is taken from one year earlier; the next-year and four-digit
                            // variants below work the same way.
                            lcFile = lcFile.Replace("[ddMMM(lastyear)yy]", tdTransactiondate.ToString("ddMMM") + tdTransactiondate.AddYears(-1).ToString("yy"));
                        }
                        if (lcFile.IndexOf("[ddMMM(nextyear)yy]") >= 0)
                        {
                            lcFile = lcFile.Replace("[ddMMM(nextyear)yy]", tdTransactiondate.ToString("ddMMM") + tdTransactiondate.AddYears(1).ToString("yy"));
                        }
                        if (lcFile.IndexOf("[ddMMM(lastyear)yyyy]") >= 0)
                        {
                            lcFile = lcFile.Replace("[ddMMM(lastyear)yyyy]", tdTransactiondate.ToString("ddMMM") + tdTransactiondate.AddYears(-1).ToString("yyyy"));
                        }
                        if (lcFile.IndexOf("[ddMMM(nextyear)yyyy]") >= 0)
                        {
                            lcFile = lcFile.Replace("[ddMMM(nextyear)yyyy]", tdTransactiondate.ToString("ddMMM") + tdTransactiondate.AddYears(1).ToString("yyyy"));
                        }
                        if (lcFile.IndexOf("[ddmm]") >= 0)
                        {
                            // With day 5 and month 3 this gives "0503".
                            lcFile = lcFile.Replace("[ddmm]", lcday+lcmonth);
                        }
                        if (lcFile.IndexOf("[yyyy]") >= 0)
                        {
                            lcFile = lcFile.Replace("[yyyy]", lcyear);
                        }
                        if (lcFile.IndexOf("[lyear]") >= 0)
                        {
                            // Gives the same two digits as "[yy]", taken from the yyyy-formatted
                            // year.
                            lcFile = lcFile.Replace("[lyear]", lyear.Substring(2,2));
                        }
                        if (lcFile.IndexOf("[dd]") >= 0)
                        {
                            lcFile = lcFile.Replace("[dd]", lcday);
                        }
                        if (lcFile.IndexOf("[mm]") >= 0)
                        {
                            lcFile = lcFile.Replace("[mm]", lcmonth);
                        }
                        if (lcFile.IndexOf("[yy]") >= 0)
                        {
                            lcFile = lcFile.Replace("[yy]", lcyear.Substring(2,2));
                        }
                        if (lcFile.IndexOf("[7digitSettno]") >= 0)
                        {
                            // Settlement 12345 becomes "0012345".
                            lcFile = lcFile.Replace("[7digitSettno]", tnSettlement.ToString().PadLeft(7,'0'));
                        }
                        if (lcFile.IndexOf("[3digitSettno]") >= 0)
                        {
                            // The number is padded to seven digits before taking characters 4-6:
                            // 12345 gives "345", and a longer value such as 123456789 stays
                            // unpadded and gives "567".
                            lcFile = lcFile.Replace("[3digitSettno]", tnSettlement.ToString().PadLeft(7, '0').Substring(4,3));
                        }
                    }
                    // The link column is written for every row, as an empty string when the format
                    // was empty.
                    tblfileformat.Rows[r]["link"] = lcFile;
                }               

                loVelmera.gcErrormessage = "Total no. of records :" + tblfileformat.Rows.Count.ToString();
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }

                // tcFileFormat holds row 0's unexpanded format, while the returned string is the
                // expanded name of the last row processed.
                tcFileFormat = Convert.ToString(tblfileformat.Rows[0]["data_files_filenameformat"]);
                tblOutexport = tblfileformat;
                return lcFile;
            }
            catch (Exception ex)
            {
                Int32 lninstring = 0;
                if (Regex.IsMatch(ex.StackTrace, "branomex.cs"))
                {
                    if (Regex.Match(ex.StackTrace, "branomex.cs").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lninstring);
                    }
                }
                loVelmera.gcErrormessage = "Exception : " + ex.Message + Environment.NewLine + "Class & Method :" + (MethodBase.GetCurrentMethod().Name) + "Line no: " + lninstring.ToString();
                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // Unlike the other two methods, this log call passes the user id without the login
                // IP.
                loVelmera.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid, lcSqlStatement);
                return null;
            }
        }
        

    }
}
