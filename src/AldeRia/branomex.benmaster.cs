/*
 * Reads benefit master rows from an Oracle table into a DataTable for the caller's firm, using the
 * connection, firm number and error fields held on the Velmera object passed in. Each method first
 * checks the process bitness and whether the shared connection is open, and returns null when a
 * check fails. It then builds a SELECT string, binds the firm number and fills a table through an
 * adapter that is also stored on Velmera. On any exception the method records a message with a
 * parsed line number, closes the shared connection, writes an error log entry and returns null.
 */
using ChilkatDotNet4;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AldeRia
{
    public partial class branomex
    {
        /// <summary>
        /// Returns the BENMASTER rows for Velmera.gcFirmnumber, or null on failure; in both cases
        /// Velmera.gcErrormessage is overwritten, so callers read it after every call. tcMainstring
        /// is appended to the SQL text as is, so it must be empty or a valid clause that can follow
        /// the WHERE condition, such as "AND module = 'X'".
        /// </summary>
        public DataTable getBenmaster(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring,
           string tcBackend, Velmera.branomex Velmera)
        {
            // Created before the try so the fill and the primary key step below both work on the
            // same table that is returned.
            DataTable ldToReturn = new DataTable();
            string lcSql = string.Empty;
            int lnLoopCount;

            try
            {
                // A 32-bit process on a 64-bit OS is refused before the connection check, and the
                // connection is closed as well, so later calls on the same Velmera object see it
                // as not open.
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    Velmera.gcErrormessage = "Please use 64-Bit version.\nEx: LD357.exe\n";
                    if (Velmera.gcConn.State == ConnectionState.Open)
                    {
                        Velmera.gcConn.Close();
                    }
                    return null;
                }
                // The connection is never opened here; the caller must open Velmera.gcConn before
                // calling, or the method returns null with this message.
                if (Velmera.gcConn.State != ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "Connection Not Open";
                    return null;
                }
                // Only the values 1, 2 and 3 build a statement; any other value leaves lcSql
                // empty, and the command below is then run with no SQL text.
                switch (tnAngleselection)
                {
                    // Cases 1 and 2 build the same column list and filter, with no ORDER BY, so
                    // the row order is whatever Oracle returns.
                    case 1:
                        lcSql = "";
                        lcSql = lcSql + "SELECT BENMASTER.firm_number, BENMASTER.module, BENMASTER.BENEFIT_CODE, BENMASTER.reference, ";
                        lcSql = lcSql + "        BENMASTER.benefit_description, BENMASTER.benefit_duration, BENMASTER.amount_type, ";
                        lcSql = lcSql + "        BENMASTER.amount_controlling_benefit, BENMASTER.standard_hours, BENMASTER.north_table_ref, ";
                        lcSql = lcSql + "        BENMASTER.northends_table_ref, BENMASTER.south_table_ref, BENMASTER.southends_table_ref, ";
                        lcSql = lcSql + "        BENMASTER.exception_table_ref, BENMASTER.amount2, BENMASTER.amount2_controlling_benefit, ";
                        lcSql = lcSql + "        BENMASTER.standard_hours2, BENMASTER.north_table_ref2, BENMASTER.northends_table_ref2, ";
                        lcSql = lcSql + "        BENMASTER.south_table_ref2, BENMASTER.southends_table_ref2, BENMASTER.exception_table_ref2, ";
                        lcSql = lcSql + "        BENMASTER.no_hours_warning, BENMASTER.number_reference, BENMASTER.erncode, BENMASTER.include_gross_pay, ";
                        lcSql = lcSql + "        BENMASTER.company_flag, BENMASTER.taxable_yn, BENMASTER.additional_amount, BENMASTER.default_amount, ";
                        lcSql = lcSql + "        BENMASTER.amount_per_payperiod, BENMASTER.note_yn, BENMASTER.reason_yn, BENMASTER.day_yn, ";
                        lcSql = lcSql + "        BENMASTER.update_allocations, BENMASTER.addamounts_ref, BENMASTER.validate_zeroamounts, ";
                        lcSql = lcSql + "        BENMASTER.minimum_amount, BENMASTER.maximum_amount, BENMASTER.ESS_enterable, BENMASTER.ESS_timesheettype, ";
                        lcSql = lcSql + "        BENMASTER.allow_employee_restart, BENMASTER.separate_for_nets_breakdown, BENMASTER.worksheet_field_description, ";
                        lcSql = lcSql + "        BENMASTER.exception_to_max, BENMASTER.other_benefit_for_max, BENMASTER.exception_to_min, ";
                        lcSql = lcSql + "        BENMASTER.other_benefit_for_min, BENMASTER.pay_as_one_transaction, BENMASTER.rounding, BENMASTER.revocation, ";
                        lcSql = lcSql + "        BENMASTER.rounding_option, BENMASTER.include_to_tax_grossed_allowances, BENMASTER.OTFB_Taxation, ";
                        lcSql = lcSql + "        BENMASTER.ess_allow_in_notes_only, BENMASTER.grossup_include_applicable_benefit_yn, ";
                        lcSql = lcSql + "        BENMASTER.LEAVE_REQUEST_IND ";
                        lcSql = lcSql + "FROM BENMASTER BENMASTER ";
                        lcSql = lcSql + "WHERE BENMASTER.firm_number = :firm_number ";
                        // Text from the caller is spliced in after the firm filter, so it can add
                        // further AND conditions but must not start a new WHERE.
                        lcSql = lcSql + " " + tcMainstring + " ";
                        break;
                    case 2:
                        lcSql = lcSql + "SELECT BENMASTER.firm_number, BENMASTER.module, BENMASTER.BENEFIT_CODE, BENMASTER.reference, ";
                        lcSql = lcSql + "        BENMASTER.benefit_description, BENMASTER.benefit_duration, BENMASTER.amount_type, ";
                        lcSql = lcSql + "        BENMASTER.amount_controlling_benefit, BENMASTER.standard_hours, BENMASTER.north_table_ref, ";
                        lcSql = lcSql + "        BENMASTER.northends_table_ref, BENMASTER.south_table_ref, BENMASTER.southends_table_ref, ";
                        lcSql = lcSql + "        BENMASTER.exception_table_ref, BENMASTER.amount2, BENMASTER.amount2_controlling_benefit, ";
                        lcSql = lcSql + "        BENMASTER.standard_hours2, BENMASTER.north_table_ref2, BENMASTER.northends_table_ref2, ";
                        lcSql = lcSql + "        BENMASTER.south_table_ref2, BENMASTER.southends_table_ref2, BENMASTER.exception_table_ref2, ";
                        lcSql = lcSql + "        BENMASTER.no_hours_warning, BENMASTER.number_reference, BENMASTER.erncode, BENMASTER.include_gross_pay, ";
                        lcSql = lcSql + "        BENMASTER.company_flag, BENMASTER.taxable_yn, BENMASTER.additional_amount, BENMASTER.default_amount, ";
                        lcSql = lcSql + "        BENMASTER.amount_per_payperiod, BENMASTER.note_yn, BENMASTER.reason_yn, BENMASTER.day_yn, ";
                        lcSql = lcSql + "        BENMASTER.update_allocations, BENMASTER.addamounts_ref, BENMASTER.validate_zeroamounts, ";
                        lcSql = lcSql + "        BENMASTER.minimum_amount, BENMASTER.maximum_amount, BENMASTER.ESS_enterable, BENMASTER.ESS_timesheettype, ";
                        lcSql = lcSql + "        BENMASTER.allow_employee_restart, BENMASTER.separate_for_nets_breakdown, BENMASTER.worksheet_field_description, ";
                        lcSql = lcSql + "        BENMASTER.exception_to_max, BENMASTER.other_benefit_for_max, BENMASTER.exception_to_min, ";
                        lcSql = lcSql + "        BENMASTER.other_benefit_for_min, BENMASTER.pay_as_one_transaction, BENMASTER.rounding, BENMASTER.revocation, ";
                        lcSql = lcSql + "        BENMASTER.rounding_option, BENMASTER.include_to_tax_grossed_allowances, BENMASTER.OTFB_Taxation, ";
                        lcSql = lcSql + "        BENMASTER.ess_allow_in_notes_only, BENMASTER.grossup_include_applicable_benefit_yn, ";
                        lcSql = lcSql + "        BENMASTER.LEAVE_REQUEST_IND ";
                        lcSql = lcSql + "FROM BENMASTER BENMASTER ";
                        lcSql = lcSql + "WHERE BENMASTER.firm_number = :firm_number ";
                        lcSql = lcSql + " " + tcMainstring + " ";
                        break;
                    // Case 3 is the only branch that sorts, first by reference and then by benefit
                    // code; tcMainstring therefore has to come before ORDER BY and must not
                    // contain one itself.
                    case 3:
                        lcSql = lcSql + "SELECT BENMASTER.firm_number, BENMASTER.module, BENMASTER.BENEFIT_CODE, BENMASTER.reference, ";
                        lcSql = lcSql + "        BENMASTER.benefit_description, BENMASTER.benefit_duration, BENMASTER.amount_type, ";
                        lcSql = lcSql + "        BENMASTER.amount_controlling_benefit, BENMASTER.standard_hours, BENMASTER.north_table_ref, ";
                        lcSql = lcSql + "        BENMASTER.northends_table_ref, BENMASTER.south_table_ref, BENMASTER.southends_table_ref, ";
                        lcSql = lcSql + "        BENMASTER.exception_table_ref, BENMASTER.amount2, BENMASTER.amount2_controlling_benefit, ";
                        lcSql = lcSql + "        BENMASTER.standard_hours2, BENMASTER.north_table_ref2, BENMASTER.northends_table_ref2, ";
                        lcSql = lcSql + "        BENMASTER.south_table_ref2, BENMASTER.southends_table_ref2, BENMASTER.exception_table_ref2, ";
                        lcSql = lcSql + "        BENMASTER.no_hours_warning, BENMASTER.number_reference, BENMASTER.erncode, BENMASTER.include_gross_pay, ";
                        lcSql = lcSql + "        BENMASTER.company_flag, BENMASTER.taxable_yn, BENMASTER.additional_amount, BENMASTER.default_amount, ";
                        lcSql = lcSql + "        BENMASTER.amount_per_payperiod, BENMASTER.note_yn, BENMASTER.reason_yn, BENMASTER.day_yn, ";
                        lcSql = lcSql + "        BENMASTER.update_allocations, BENMASTER.addamounts_ref, BENMASTER.validate_zeroamounts, ";
                        lcSql = lcSql + "        BENMASTER.minimum_amount, BENMASTER.maximum_amount, BENMASTER.ESS_enterable, BENMASTER.ESS_timesheettype, ";
                        lcSql = lcSql + "        BENMASTER.allow_employee_restart, BENMASTER.separate_for_nets_breakdown, BENMASTER.worksheet_field_description, ";
                        lcSql = lcSql + "        BENMASTER.exception_to_max, BENMASTER.other_benefit_for_max, BENMASTER.exception_to_min, ";
                        lcSql = lcSql + "        BENMASTER.other_benefit_for_min, BENMASTER.pay_as_one_transaction, BENMASTER.rounding, BENMASTER.revocation, ";
                        lcSql = lcSql + "        BENMASTER.rounding_option, BENMASTER.include_to_tax_grossed_allowances, BENMASTER.OTFB_Taxation, ";
                        lcSql = lcSql + "        BENMASTER.ess_allow_in_notes_only, BENMASTER.grossup_include_applicable_benefit_yn, ";
                        lcSql = lcSql + "        BENMASTER.LEAVE_REQUEST_IND ";
                        lcSql = lcSql + "FROM BENMASTER BENMASTER ";
                        lcSql = lcSql + "WHERE BENMASTER.firm_number = :firm_number ";
                        lcSql = lcSql + " " + tcMainstring + " ";
                        lcSql = lcSql + "ORDER BY BENMASTER.reference,BENMASTER.BENEFIT_CODE ";
                        lcSql = lcSql + "";
                        break;
                }
                // The command runs on the connection owned by Velmera; it is not opened or closed
                // here on success, so the connection stays open for the next call.
                OracleCommand loOraclecommand = new OracleCommand(lcSql, Velmera.gcConn);
                // The single parameter is matched to the one :firm_number placeholder, so the firm
                // filter is bound rather than concatenated.
                loOraclecommand.Parameters.Add(new OracleParameter("firm_number", Velmera.gcFirmnumber));
                // The adapter is kept on Velmera, replacing any adapter a previous call stored
                // there.
                Velmera.moDataadapter = new OracleDataAdapter(loOraclecommand);
                int xx = Velmera.moDataadapter.Fill(ldToReturn);
                // The key covers FIRM_NUMBER, MODULE and BENEFIT_CODE; if the result holds two
                // rows with the same three values, setting it throws, and control passes to the
                // catch block, which returns null instead of the filled table.
                ldToReturn.PrimaryKey = new[] { ldToReturn.Columns["FIRM_NUMBER"], ldToReturn.Columns["MODULE"], ldToReturn.Columns["BENEFIT_CODE"] };
                // Set even when rows were found, so the message ends with the row count, for
                // example "No Records Found in SQL:12" after twelve rows.
                Velmera.gcErrormessage = "No Records Found in SQL:"+ ldToReturn.Rows.Count.ToString();
                return ldToReturn;
            }
            catch (Exception e)
            {
                // Stays 0 when the stack trace carries no line information.
                lnLoopCount = 0;
                if (Regex.IsMatch(e.StackTrace, @":line "))
                {
                    if (Regex.Match(e.StackTrace, ":line ").Index > 0)
                    {
                        int.TryParse(Regex.Match(e.StackTrace, @":line (\d+)").Groups[1].Value, out lnLoopCount);
                    }
                }
                // The message combines the exception text, the name of the method reported by
                // reflection and the parsed line number.
                Velmera.gcErrormessage = "Error message:\n" +
                                                e.Message + Environment.NewLine +
                                                "AddOn :" + MethodBase.GetCurrentMethod().Name + "\n" +
                                                "Line Number : " + lnLoopCount;
                // Closing the shared connection here means every later call on this Velmera object
                // returns "Connection Not Open" until the caller reopens it.
                if (Velmera.gcConn.State == ConnectionState.Open)
                {
                    Velmera.gcConn.Close();
                }
                // The built SQL text is logged with the stack trace, so a failure can be traced to
                // the exact statement, including the caller's tcMainstring.
                Velmera.WriteToErrorLog("TalroTo", e.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber,
                    Velmera.gcUserid + Velmera.gcLoginipaddress, lcSql);
                return null;
            }
        }

        /// <summary>
        /// Returns the BENMASTER rows for the firm with benefit code below '9200', sorted by
        /// benefit code, or null on failure; both tcMainstring and tcSubstring are appended before
        /// the ORDER BY.
        /// </summary>
        public DataTable getScripchgexception(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring,
           Velmera.branomex Velmera)
        {
            string lcSql = string.Empty;
            int lnLoopCount;
            
            try
            {
                // Here the connection is checked before bitness, the reverse of getBenmaster, so a
                // 32-bit process with a closed connection gets "Connection Not Open" instead of
                // the 64-bit message.
                if (Velmera.gcConn.State != ConnectionState.Open)
                {
                    Velmera.gcErrormessage = "Connection Not Open";
                    return null;
                }
                // Reached only with an open connection, so this branch always closes it before
                // returning null.
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    Velmera.gcErrormessage = "Please use 64-Bit version.\nEx: LD357.exe\n";
                    if (Velmera.gcConn.State == ConnectionState.Open)
                    {
                        Velmera.gcConn.Close();
                    }
                    return null;
                }
                DataTable ldToreturn = new DataTable();
                lcSql = "";
                // Only the firm_number column is qualified; the other names are resolved against
                // BENMASTER, the only table in the FROM clause.
                lcSql = lcSql + " SELECT BENMASTER.firm_number,BENEFIT_CODE,REFERENCE,BENEFIT_DESCRIPTION,BENEFIT_DURATION,AMOUNT_TYPE ";
                lcSql = lcSql + "       ,AMOUNT_CONTROLLING_BENEFIT,STANDARD_HOURS,NORTH_TABLE_REF,NORTHENDS_TABLE_REF,SOUTH_TABLE_REF ";
                lcSql = lcSql + "       ,SOUTHENDS_TABLE_REF,EXCEPTION_TABLE_REF,AMOUNT2,AMOUNT2_CONTROLLING_BENEFIT,STANDARD_HOURS2 ";
                lcSql = lcSql + "       ,NORTH_TABLE_REF2,NORTHENDS_TABLE_REF2,SOUTH_TABLE_REF2,SOUTHENDS_TABLE_REF2,EXCEPTION_TABLE_REF2 ";
                lcSql = lcSql + "       ,NO_HOURS_WARNING,NUMBER_REFERENCE,ERNCODE,INCLUDE_GROSS_PAY,TAXABLE_YN,ADDITIONAL_AMOUNT ";
                lcSql = lcSql + "       ,DEFAULT_AMOUNT,AMOUNT_PER_PAYPERIOD,NOTE_YN,REASON_YN,DAY_YN,MINIMUM_AMOUNT,MAXIMUM_AMOUNT, ";
                lcSql = lcSql + "       ECARE_REFERENCE_CODE, BENEFIT_ACCRUAL_REFERENCE, ACONTOUR_REFERENCE, RUNOFF_INDEX ";
                lcSql = lcSql + " FROM BENMASTER BENMASTER ";
                // The constant true condition lets every following filter start with AND.
                lcSql = lcSql + "WHERE 1 = 1 ";
                lcSql = lcSql + " AND firm_number = :firm_number ";
                // This bound is fixed in the SQL text, so callers cannot widen it through
                // tcMainstring or tcSubstring.
                lcSql = lcSql + " AND benefit_code < '9200' ";
                // Both caller strings are placed after the fixed filters and before ORDER BY, so
                // each must be empty or an AND-style condition and neither may carry its own ORDER
                // BY.
                lcSql = lcSql + " " + tcMainstring + " " + tcSubstring + " ";
                lcSql = lcSql + "ORDER BY benefit_code ";
                OracleCommand loOraclecommand = new OracleCommand(lcSql, Velmera.gcConn);
                loOraclecommand.Parameters.Add(new OracleParameter("firm_number", Velmera.gcFirmnumber));
                Velmera.moDataadapter = new OracleDataAdapter(loOraclecommand);
                // No primary key is set on this table, so duplicate benefit codes are returned as
                // separate rows and do not cause a failure.
                int xx = Velmera.moDataadapter.Fill(ldToreturn);
                // As in getBenmaster, the text is set on success and ends with the number of rows
                // filled.
                Velmera.gcErrormessage = "No Records Found in SQL:" + ldToreturn.Rows.Count.ToString();
                return ldToreturn;
            }
            catch (Exception e)
            {
                // The same line-number parsing as in getBenmaster; the digits after the first
                // ":line " in the stack trace, or 0 when there are none.
                lnLoopCount = 0;
                if (Regex.IsMatch(e.StackTrace, @":line "))
                {
                    if (Regex.Match(e.StackTrace, ":line ").Index > 0)
                    {
                        int.TryParse(Regex.Match(e.StackTrace, @":line (\d+)").Groups[1].Value, out lnLoopCount);
                    }
                }
                Velmera.gcErrormessage = "Error message:\n" +
                                                e.Message + Environment.NewLine +
                                                "AddOn :" + MethodBase.GetCurrentMethod().Name + "\n" +
                                                "Line Number : " + lnLoopCount;
                // Any failure, including a bad clause in tcMainstring or tcSubstring, closes the
                // shared connection before returning null.
                if (Velmera.gcConn.State == ConnectionState.Open)
                {
                    Velmera.gcConn.Close();
                }
                // Logs the failing SQL with the firm number and the user and login address joined
                // into one string.
                Velmera.WriteToErrorLog("TalroTo", e.StackTrace, Velmera.gcErrormessage, Velmera.gcFirmnumber,
                    Velmera.gcUserid + Velmera.gcLoginipaddress, lcSql);
                return null;
            }
        }
   }
}
