/*
 * Reads exchange master records for the current firm and financial year from an Oracle database
 * into a DataTable, using one of two fixed column layouts chosen by the caller. The single method
 * first checks that the shared connection on the passed-in loVelmera object is open and that a
 * 64-bit OS is running a 64-bit process. It then builds the SELECT with bound firm, year and
 * optional code filters, appends caller-supplied SQL, and fills the table through an adapter
 * stored on loVelmera. For layout 1, an empty result is replaced by one row of default values.
 * Status and errors are reported through loVelmera.gcErrormessage, and every failure path returns
 * null.
 */
using System;
using System.Data;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Ld = Velmera.branomex;

namespace AldeRia
{
    public partial class branomex
    {
        #region getExchangeparameter-Functions
        /// <summary>
        /// Returns the filled table, or null when the connection is not open, the process is 32-bit
        /// on a 64-bit OS, or any exception occurs, so callers should test for null and then read
        /// gcErrormessage. tcExchangecode is trimmed in both layouts, so a null value raises an
        /// exception that ends in the catch block.
        /// </summary>
        public DataTable getExchangeparameter(int tnAngleselection, int tnDatasessionid, string tcMainstring, string tcSubstring, string tcBackend, string tcDbfalias, string tcExchangecode, string tcOperation, Ld loVelmera )
        {
            // Starts empty so the catch block can log whatever query text was built so far, even
            // when the failure came before any text was added.
            string lcQuery = string.Empty;
            DataTable loDatatable;
            DataRow loRow;
            OracleCommand loCommand;
            // Set in the catch block from the exception's stack trace, and left at 0 when no line
            // number can be found there.
            int lnErrorline;

            try
            {
                // A closed connection stops the call at once; this path does not try to reopen it
                // and leaves its state unchanged.
                if (loVelmera.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loVelmera.gcErrormessage = "ERROR IN CONNECTION";

                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused before any query runs, and the open
                // connection is closed first, so later calls also stop at the connection check
                // until it is reopened.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loVelmera.gcErrormessage = "THIS IS A 64BIT SYSTEM BUT APPLICATION IS RUNNING IN 32BIT OS..PLEASE USE x64bit VERSION";
                        if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loVelmera.gcConn.Close();
                        }

                        return null;

                    }
                }

                loDatatable = new DataTable();
                loCommand = new OracleCommand();
                // With BindByName set, each OracleParameter is matched to the :NAME placeholder of
                // the same name rather than by position, so the order in which parameters are
                // added need not follow the order of placeholders in the text.
                loCommand.BindByName = true;
                
                // Value 1 selects the wide layout that includes lookup serial numbers, and value 2
                // selects the layout with technician, machine and specification names; any other
                // value builds no query text at all.
                switch (tnAngleselection)
                {
                    case 1:
                        // Most columns are wrapped in NVL so that nulls come back as a single
                        // space or 0, and serial numbers go through TO_CHAR so the table holds
                        // them as strings. For example, a null EXCG_NAME arrives as " " and an
                        // EXCG_EXCG_SLNO of 42 arrives as "42".
                        lcQuery += " SELECT TO_CHAR(EXCG_EXCG_SLNO) AS EXCG_EXCG_SLNO ,EXCG_CODE ";
                        lcQuery += " ,NVL(EXCG_NAME,' ') AS EXCG_NAME ,NVL(EXCG_ALIAS,' ') AS EXCG_ALIAS ";
                        lcQuery += " ,NVL(EXLI_LIST,' ') AS EXLI_LIST,NVL(PRUN_PREPKG,' ') AS PRUN_PREPKG ";
                        lcQuery += " ,NVL(PDGRP_GROUP,' ') AS PDGRP_GROUP,NVL(PDGRP_ACCATEGORY,' ') AS PDGRP_ACCATEGORY ";
                        lcQuery += " ,NVL(REG_REGION,' ') AS REG_REGION,NVL(STATE_NAME,' ') AS STATE_NAME ";
                        lcQuery += " ,NVL(LOC_NAME,' ') AS LOC_NAME,NVL(TO_CHAR(EXCG_INST_SLNO),' ') AS EXCG_INST_SLNO ";
                        // A null date here, and in EXCG_DATE1 to EXCG_DATE5, comes back as the
                        // database's sysdate at query time, not as DBNull.
                        lcQuery += " ,NVL(VEND_NAME,' ') AS VEND_NAME,NVL(EXCG_DATE,sysdate) AS EXCG_DATE ";
                        lcQuery += " ,NVL(CATG_NAME,' ') AS CATG_NAME,NVL(PRT_PRODUCT,' ') AS PRT_PRODUCT ";
                        lcQuery += " ,NVL(SUBCATG_NAME,' ') AS SUBCATG_NAME,NVL(BRAND_NAME,' ') AS BRAND_NAME ";
                        lcQuery += " ,NVL(TYPE_NAME,' ') AS TYPE_NAME,NVL(MANF_NAME,' ') AS MANF_NAME ";
                        lcQuery += " ,NVL(EXCG_CODE,' ') AS EXCG_CODE,NVL(INT1_NAME,' ') AS INT1_NAME ";
                        lcQuery += " ,NVL(INT2_NAME,' ') AS INT2_NAME,NVL(INT3_NAME,' ') AS INT3_NAME ";
                        lcQuery += " ,NVL(INT4_NAME,' ') AS INT4_NAME,NVL(INT5_NAME,' ') AS INT5_NAME ";
                        lcQuery += " ,NVL(INT6_NAME,' ') AS INT6_NAME,NVL(INT7_NAME,' ') AS INT7_NAME ";
                        lcQuery += " ,NVL(EXCG_NUM1,0) AS EXCG_NUM1,NVL(EXCG_NUM2,0) AS EXCG_NUM2 ";
                        lcQuery += " ,NVL(EXCG_NUM3,0) AS EXCG_NUM3,NVL(EXCG_NUM4,0) AS EXCG_NUM4 ";
                        lcQuery += " ,NVL(EXCG_NUM5,0) AS EXCG_NUM5,NVL(EXCG_NUM6,0) AS EXCG_NUM6 ";
                        lcQuery += " ,NVL(EXCG_NUM7,0) AS EXCG_NUM7,NVL(EXCG_NUM8,0) AS EXCG_NUM8 ";
                        lcQuery += " ,NVL(EXCG_NUM9,0) AS EXCG_NUM9,NVL(EXCG_NUM10,0) AS EXCG_NUM10 ";
                        lcQuery += " ,NVL(EXCG_NUM11,0) AS EXCG_NUM11,NVL(EXCG_NUM12,0) AS EXCG_NUM12 ";
                        lcQuery += " ,NVL(EXCG_TEXT1,' ') AS EXCG_TEXT1,NVL(EXCG_TEXT2,' ') AS EXCG_TEXT2 ";
                        lcQuery += " ,NVL(EXCG_TEXT3,' ') AS EXCG_TEXT3,NVL(EXCG_TEXT4,' ') AS EXCG_TEXT4 ";
                        lcQuery += " ,NVL(EXCG_TEXT5,' ') AS EXCG_TEXT5,NVL(EXCG_TEXT6,' ') AS EXCG_TEXT6 ";
                        lcQuery += " ,NVL(EXCG_TEXT7,' ') AS EXCG_TEXT7,NVL(EXCG_TEXT8,' ') AS EXCG_TEXT8 ";
                        lcQuery += " ,NVL(EXCG_TEXT9,' ') AS EXCG_TEXT9,NVL(EXCG_TEXT10,0) AS EXCG_TEXT10 ";
                        lcQuery += " ,NVL(EXCG_TEXT11,' ') AS EXCG_TEXT11,NVL(EXCG_TEXT12,' ') AS EXCG_TEXT12 ";
                        lcQuery += " ,NVL(EXCG_TEXT13,' ') AS EXCG_TEXT13,NVL(EXCG_TEXT14,' ') AS EXCG_TEXT14 ";
                        lcQuery += " ,NVL(EXCG_TEXT15,' ') AS EXCG_TEXT15,NVL(EXCG_TEXT16,' ') AS EXCG_TEXT16 ";
                        lcQuery += " ,NVL(EXCG_TEXT17,' ') AS EXCG_TEXT17,NVL(EXCG_TEXT18,' ') AS EXCG_TEXT18 ";
                        lcQuery += " ,NVL(EXCG_TEXT19,' ') AS EXCG_TEXT19,NVL(EXCG_TEXT20,' ') AS EXCG_TEXT20 ";
                        lcQuery += " ,NVL(EXCG_TEXT21,0) AS EXCG_TEXT21,NVL(EXCG_TEXT22,0) AS EXCG_TEXT22 ";
                        lcQuery += " ,NVL(EXCG_TEXT23,0) AS EXCG_TEXT23,NVL(EXCG_TEXT24,0) AS EXCG_TEXT24 ";
                        lcQuery += " ,NVL(EXCG_TEXT25,0) AS EXCG_TEXT25,NVL(EXCG_TEXT26,0) AS EXCG_TEXT26 ";
                        lcQuery += " ,NVL(EXCG_TEXT27,0) AS EXCG_TEXT27,NVL(EXCG_TEXT28,0) AS EXCG_TEXT28 ";
                        lcQuery += " ,NVL(EXCG_MEMO,' ') AS EXCG_MEMO,NVL(EXCG_DATE1,sysdate) AS EXCG_DATE1 ";
                        lcQuery += " ,NVL(EXCG_DATE2,sysdate) AS EXCG_DATE2,NVL(EXCG_DATE3,sysdate) AS EXCG_DATE3 ";
                        lcQuery += " ,NVL(EXCG_DATE4,sysdate) AS EXCG_DATE4,NVL(EXCG_DATE5,sysdate) AS EXCG_DATE5 ";
                        // These serial-number columns are not wrapped in NVL, so a null id stays
                        // DBNull in fetched rows; the default row below fills them with "0" or an
                        // empty string instead.
                        lcQuery += " ,TO_CHAR(EXCG_VEND_SLNO) AS EXCG_VEND_SLNO,TO_CHAR(EXCG_CATG_SLNO) AS EXCG_CATG_SLNO,TO_CHAR(EXCG_PART_SLNO) AS EXCG_PART_SLNO ";
                        lcQuery += " ,TO_CHAR(EXCG_SUBC_SLNO) AS EXCG_SUBC_SLNO,TO_CHAR(EXCG_BRAND_SLNO) AS EXCG_BRAND_SLNO,TO_CHAR(EXCG_TYPE_SLNO) AS EXCG_TYPE_SLNO ";
                        lcQuery += " ,TO_CHAR(EXCG_MANF_SLNO) AS EXCG_MANF_SLNO,TO_CHAR(EXCG_INT1_SLNO) AS EXCG_INT1_SLNO,TO_CHAR(EXCG_INT2_SLNO) AS EXCG_INT2_SLNO ";
                        lcQuery += " ,TO_CHAR(EXCG_INT3_SLNO) AS EXCG_INT3_SLNO,TO_CHAR(EXCG_INT4_SLNO) AS EXCG_INT4_SLNO,TO_CHAR(EXCG_INT5_SLNO) AS EXCG_INT5_SLNO ";
                        lcQuery += " ,TO_CHAR(EXCG_INT6_SLNO) AS EXCG_INT6_SLNO,TO_CHAR(EXCG_INT7_SLNO) AS EXCG_INT7_SLNO ";

                        // Plain JOINs drop any exchange row that has no matching product unit,
                        // product group or vendor. LEFT OUTER JOINs keep the row, and the missing
                        // lookup then shows the NVL default.
                        lcQuery += " FROM EXCG_EXCGMST ";
                        lcQuery += " LEFT OUTER JOIN EXLI_EXLIMST ON EXLI_EXLI_SLNO=EXCG_EXLI_SLNO ";
                        lcQuery += " JOIN PRUN_PRODUCTUNIT ON PRUN_PRUN_SLNO=EXCG_PRUN_SLNO ";
                        lcQuery += " JOIN PDGRP_PRODUCTGROUP ON PDGRP_PDGRP_SLNO=EXCG_PDGRP_SLNO ";
                        lcQuery += " LEFT OUTER JOIN MACHINF_MACHINEINFO ON MACHINF_MACH_SLNO=EXCG_INST_SLNO ";
                        lcQuery += " JOIN VEND_VENDOR ON VEND_VEND_SLNO=EXCG_VEND_SLNO ";
                        lcQuery += " LEFT OUTER JOIN CATG_CATEGORY ON CATG_CATG_SLNO=EXCG_CATG_SLNO ";
                        lcQuery += " LEFT OUTER JOIN PRT_PART ON PRT_PART_SLNO=EXCG_PART_SLNO ";
                        lcQuery += " LEFT OUTER JOIN SUBCATG_SUBCATEGORY ON SUBCATG_SUBC_SLNO=EXCG_SUBC_SLNO ";
                        lcQuery += " LEFT OUTER JOIN BRAND_BRAND ON BRAND_BRAND_SLNO=EXCG_BRAND_SLNO ";
                        lcQuery += " LEFT OUTER JOIN TYPE_TYPE ON TYPE_TYPE_SLNO =EXCG_TYPE_SLNO ";
                        lcQuery += " LEFT OUTER JOIN MANF_MANUFACTURER ON MANF_MANF_SLNO = EXCG_MANF_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT1_INTEG1MST ON INT1_INT1_SLNO=EXCG_INT1_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT2_INTEG3MST ON INT2_INT2_SLNO=EXCG_INT2_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT3_INTEG3MST ON INT3_INT3_SLNO=EXCG_INT3_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT4_INTEG4MST ON INT4_INT4_SLNO=EXCG_INT4_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT5_INTEG5MST ON INT5_INT5_SLNO=EXCG_INT5_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT6_INTEG6MST ON INT6_INT6_SLNO=EXCG_INT6_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT7_INTEG7MST ON INT7_INT7_SLNO=EXCG_INT7_SLNO ";
                        // Region and state are reached through the vendor, not the exchange row,
                        // and both are inner joins, so a vendor with no matching region or state
                        // also removes the exchange row.
                        lcQuery += " JOIN REG_REGIONMST ON REG_REG_SLNO=VEND_REG_SLNO ";
                        lcQuery += " JOIN STATE_STATEMST ON STATE_STMST_SLNO=VEND_STATE_SLNO ";
                        lcQuery += " LEFT OUTER JOIN LOC_LOCATIONMST ON LOC_LOC_SLNO=VEND_LOC_SLNO ";
                        
                        // This opens the WHERE clause, so anything appended later, including
                        // tcMainstring, must be text that is valid after an existing WHERE, such
                        // as further AND conditions or an ORDER BY.
                        lcQuery += " WHERE EXCG_EXCG_SLNO IS NOT NULL AND EXCG_FIRM_ID=:FIRMNUMBER AND EXCG_YEAR=:FINANCIALYEAR ";
                        // Firm number and financial year come from loVelmera, not from the
                        // arguments, and are bound as strings through Convert.ToString.
                        loCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", Convert.ToString(loVelmera.gcFirmnumber)));
                        loCommand.Parameters.Add(new OracleParameter("FINANCIALYEAR", Convert.ToString(loVelmera.gcFinancialyear)));
                        // The code filter is added only when tcExchangecode has non-space
                        // characters: "  " adds no filter, while "EX01" adds
                        // EXCG_CODE=:EXCHANGECODE. The bound value is the untrimmed string, so any
                        // surrounding spaces must match the stored code.
                        if (tcExchangecode.Trim() != string.Empty)
                        {
                            lcQuery += " AND EXCG_CODE=:EXCHANGECODE ";
                            loCommand.Parameters.Add(new OracleParameter("EXCHANGECODE", tcExchangecode));
                        }
                        // tcMainstring is appended verbatim as the last part of the statement,
                        // after the bound filters.
                        lcQuery += tcMainstring;

                        break;
                    // Layout 2 returns names instead of lookup serial numbers, leaves
                    // EXCG_EXCG_SLNO as a number rather than text, and selects EXCG_NUM1 to
                    // EXCG_NUM10 only.
                    case 2:
                        // EXCG_TIME is the database's current time, not a stored value, formatted
                        // as dd/mm/yyyy hh24:mi once the dashes from TO_CHAR are replaced with
                        // slashes. Because sysdate is fixed for one statement, every row of a
                        // query carries the same value.
                        lcQuery += " SELECT REPLACE(to_char(sysdate,'dd-mm-yyyy hh24:mi'),'-','/') EXCG_TIME,EXCG_EXCG_SLNO ";
                        lcQuery += " ,NVL(EXCG_NAME,' ') AS EXCG_NAME ,EXCG_CODE ,NVL(TECH_TECH,' ') AS TECH_TECH";
                        lcQuery += " ,NVL(MACHINF_NAME,' ') AS MACHINF_NAME,NVL(BASP_NAME,' ') AS BASP_NAME";
                        lcQuery += " ,NVL(INT1_NAME,' ') AS INT1_NAME,NVL(INT2_NAME,' ') AS INT2_NAME";
                        lcQuery += " ,NVL(INT3_NAME,' ') AS INT3_NAME,NVL(INT4_NAME,' ') AS INT4_NAME";
                        lcQuery += " ,NVL(INT5_NAME,' ') AS INT5_NAME,NVL(INT6_NAME,' ') AS INT6_NAME";
                        lcQuery += " ,NVL(CATG_NAME,' ') AS CATG_NAME,NVL(PRT_NAME,' ') AS PRT_NAME";
                        lcQuery += " ,NVL(SUBCATG_NAME,' ') AS SUBCATG_NAME,NVL(BRAND_NAME,' ') AS BRAND_NAME ";
                        lcQuery += " ,NVL(INT7_NAME,' ') AS INT7_NAME,NVL(ANGSEC_NAME,' ') AS ANGSEC_NAME ";
                        lcQuery += " ,NVL(EXCG_DATE,sysdate) AS EXCG_DATE,NVL(PRUN_PREPKG,' ') AS PRUN_PREPKG";
                        lcQuery += " ,NVL(EXLI_LIST,' ') AS EXLI_LIST,NVL(EXCG_NUM1,0) AS EXCG_NUM1";
                        lcQuery += " ,NVL(EXCG_NUM2,0) AS EXCG_NUM2,NVL(EXCG_NUM3,0) AS EXCG_NUM3";
                        lcQuery += " ,NVL(EXCG_NUM4,0) AS EXCG_NUM4,NVL(EXCG_NUM5,0) AS EXCG_NUM5 ";
                        lcQuery += " ,NVL(EXCG_NUM6,0) AS EXCG_NUM6,NVL(EXCG_NUM7,0) AS EXCG_NUM7 ";
                        lcQuery += " ,NVL(EXCG_NUM8,0) AS EXCG_NUM8,NVL(EXCG_NUM9,0) AS EXCG_NUM9 ";
                        lcQuery += " ,NVL(EXCG_NUM10,0) AS EXCG_NUM10,NVL(EXCG_TEXT1,' ') AS EXCG_TEXT1 ";
                        lcQuery += " ,NVL(EXCG_TEXT2,' ') AS EXCG_TEXT2,NVL(EXCG_TEXT3,' ') AS EXCG_TEXT3 ";
                        lcQuery += " ,NVL(EXCG_TEXT4,' ') AS EXCG_TEXT4,NVL(EXCG_TEXT5,' ') AS EXCG_TEXT5 ";
                        lcQuery += " ,NVL(EXCG_TEXT6,' ') AS EXCG_TEXT6,NVL(EXCG_TEXT7,' ') AS EXCG_TEXT7 ";
                        lcQuery += " ,NVL(EXCG_TEXT8,' ') AS EXCG_TEXT8,NVL(EXCG_TEXT9,' ') AS EXCG_TEXT9 ";
                        lcQuery += " ,NVL(EXCG_TEXT10,' ') AS EXCG_TEXT10,NVL(EXCG_TEXT11,' ') AS EXCG_TEXT11 ";
                        lcQuery += " ,NVL(EXCG_TEXT12,' ') AS EXCG_TEXT12,NVL(EXCG_TEXT13,' ') AS EXCG_TEXT13 ";
                        lcQuery += " ,NVL(EXCG_TEXT14,' ') AS EXCG_TEXT14,NVL(EXCG_TEXT15,' ') AS EXCG_TEXT15 ";
                        lcQuery += " ,NVL(EXCG_TEXT16,' ') AS EXCG_TEXT16,NVL(EXCG_TEXT17,' ') AS EXCG_TEXT17 ";
                        lcQuery += " ,NVL(EXCG_TEXT18,' ') AS EXCG_TEXT18,NVL(EXCG_TEXT19,' ') AS EXCG_TEXT19 ";
                        lcQuery += " ,NVL(EXCG_TEXT20,' ') AS EXCG_TEXT20,NVL(EXCG_TEXT21,0) AS EXCG_TEXT21 ";
                        lcQuery += " ,NVL(EXCG_TEXT22,0) AS EXCG_TEXT22,NVL(EXCG_TEXT23,0) AS EXCG_TEXT23 ";
                        lcQuery += " ,NVL(EXCG_TEXT24,' ') AS EXCG_TEXT24,NVL(EXCG_TEXT25,' ') AS EXCG_TEXT25 ";
                        lcQuery += " ,NVL(EXCG_TEXT26,' ') AS EXCG_TEXT26,NVL(EXCG_TEXT27,0) AS EXCG_TEXT27 ";
                        lcQuery += " ,NVL(EXCG_TEXT28,0) AS EXCG_TEXT28,NVL(EXCG_MEMO,' ') AS EXCG_MEMO ";
                        lcQuery += " ,NVL(EXCG_DATE1,sysdate) AS EXCG_DATE1,NVL(EXCG_DATE2,sysdate) AS EXCG_DATE2 ";
                        lcQuery += " ,NVL(EXCG_DATE3,sysdate) AS EXCG_DATE3,NVL(EXCG_DATE4,sysdate) AS EXCG_DATE4 ";
                        lcQuery += " ,NVL(EXCG_DATE5,sysdate) AS EXCG_DATE5 ";
                        lcQuery += " FROM EXCG_EXCGMST ";
                        lcQuery += " LEFT OUTER JOIN EXLI_EXLIMST ON EXLI_EXLI_SLNO=EXCG_EXLI_SLNO ";
                        lcQuery += " JOIN PRUN_PRODUCTUNIT ON PRUN_PRUN_SLNO = EXCG_PRUN_SLNO ";
                        lcQuery += " JOIN PDGRP_PRODUCTGROUP ON PDGRP_PDGRP_SLNO=EXCG_PDGRP_SLNO ";
                        lcQuery += " LEFT OUTER JOIN TECH_TECH2MST ON TECH_TECH_SLNO = EXCG_TECH_SLNO ";
                        lcQuery += " LEFT OUTER JOIN CATG_CATEGORY ON CATG_CATG_SLNO=EXCG_CATG_SLNO ";
                        lcQuery += " LEFT OUTER JOIN PRT_PART ON PRT_PART_SLNO=EXCG_PART_SLNO ";
                        lcQuery += " LEFT OUTER JOIN SUBCATG_SUBCATEGORY ON SUBCATG_SUBC_SLNO=EXCG_SUBC_SLNO ";
                        // Unlike layout 1, brand, machine and basic specification are inner joins
                        // here, so exchange rows missing any of them are left out. Vendor, region,
                        // state and location are not joined at all.
                        lcQuery += " JOIN BRAND_BRAND ON BRAND_BRAND_SLNO=EXCG_BRAND_SLNO ";
                        lcQuery += " JOIN MACHINF_MACHINEINFO ON MACHINF_MACH_SLNO = EXCG_INST_SLNO ";
                        lcQuery += " JOIN BASP_BASICSPEC ON BASP_BASP_SLNO = EXCG_BASP_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT1_INTEG1MST ON INT1_INT1_SLNO=EXCG_INT1_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT2_INTEG3MST ON INT2_INT2_SLNO=EXCG_INT2_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT3_INTEG3MST ON INT3_INT3_SLNO=EXCG_INT3_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT4_INTEG4MST ON INT4_INT4_SLNO=EXCG_INT4_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT5_INTEG5MST ON INT5_INT5_SLNO=EXCG_INT5_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT6_INTEG6MST ON INT6_INT6_SLNO=EXCG_INT6_SLNO ";
                        lcQuery += " LEFT OUTER JOIN INT7_INTEG7MST ON INT7_INT7_SLNO=EXCG_INT7_SLNO ";
                        lcQuery += " LEFT OUTER JOIN ANGSEC_ANGLESECTION ON ANGSEC_ANGSEC_SLNO = EXCG_ANGSEC_SLNO ";
                        lcQuery += " WHERE EXCG_EXCG_SLNO IS NOT NULL AND EXCG_FIRM_ID=:FIRMNUMBER AND EXCG_YEAR=:FINANCIALYEAR ";
                        loCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", Convert.ToString(loVelmera.gcFirmnumber)));
                        loCommand.Parameters.Add(new OracleParameter("FINANCIALYEAR", Convert.ToString(loVelmera.gcFinancialyear)));
                        if (tcExchangecode.Trim() != string.Empty)
                        {
                            lcQuery += " AND EXCG_CODE=:EXCHANGECODE ";
                            loCommand.Parameters.Add(new OracleParameter("EXCHANGECODE", tcExchangecode));
                        }
                        lcQuery += tcMainstring;
                        break;
                }

                // The text is assigned once after the switch, so the command text and the
                // parameter list always come from the same case; the command runs on the shared
                // loVelmera connection.
                loCommand.CommandText = lcQuery;
                loCommand.Connection = loVelmera.gcConn;
                // The adapter is kept on loVelmera and replaces any adapter an earlier call left
                // there. Fill creates the table's columns from the result set, so the default row
                // below can only name columns that layout 1 selects.
                loVelmera.moDataadapter = new OracleDataAdapter(loCommand);
                loVelmera.moDataadapter.Fill(loDatatable);

                // Only layout 1 gets a placeholder row when nothing matched, so a successful
                // layout 1 call always returns at least one row, while layout 2 can return an
                // empty table.
                if (loDatatable.Rows.Count == 0 && tnAngleselection == 1)
                {
                    loRow = loDatatable.NewRow();

                    loRow["PDGRP_GROUP"] = string.Empty;
                    // The placeholder echoes the requested code and takes its name from
                    // tcOperation, so a caller can still show the code it searched for when no
                    // record exists.
                    loRow["EXCG_CODE"] = tcExchangecode;
                    loRow["EXCG_NAME"] = tcOperation;
                    loRow["EXCG_ALIAS"] = string.Empty;
                    // EXLI_LIST is filled with the financial year from loVelmera, not with a list
                    // value.
                    loRow["EXLI_LIST"] = loVelmera.gcFinancialyear;
                    loRow["PRUN_PREPKG"] = "NOS";
                    loRow["PDGRP_ACCATEGORY"] = "D";
                    loRow["REG_REGION"] = "KARNATAKA";
                    loRow["STATE_NAME"] = "KARNATAKA";
                    loRow["LOC_NAME"] = "BENGALURU";
                    loRow["EXCG_INST_SLNO"] = "0";
                    loRow["EXCG_VEND_SLNO"] = "0";
                    // Dates in the placeholder are DBNull, unlike fetched rows, where NVL supplies
                    // sysdate. EXCG_DATE5 is not assigned and keeps the new row's default.
                    loRow["EXCG_DATE"] = DBNull.Value;
                    loRow["EXCG_CATG_SLNO"] = "0";
                    loRow["EXCG_PART_SLNO"] = string.Empty;
                    loRow["EXCG_SUBC_SLNO"] = string.Empty;
                    loRow["EXCG_BRAND_SLNO"] = string.Empty;
                    loRow["EXCG_TYPE_SLNO"] = string.Empty;
                    loRow["EXCG_MANF_SLNO"] = string.Empty;
                    loRow["EXCG_INT1_SLNO"] = string.Empty;
                    loRow["EXCG_INT2_SLNO"] = string.Empty;
                    loRow["EXCG_INT3_SLNO"] = string.Empty;
                    loRow["EXCG_INT4_SLNO"] = string.Empty;
                    loRow["EXCG_INT5_SLNO"] = string.Empty;
                    loRow["EXCG_INT6_SLNO"] = string.Empty;
                    loRow["EXCG_INT7_SLNO"] = string.Empty;
                    // The differing literal scales, such as 0.000M and 0.0000M, change only the
                    // decimal's stored scale; every one of them equals zero.
                    loRow["EXCG_NUM1"] = 0.00M;
                    loRow["EXCG_NUM2"] = 0.00M;
                    loRow["EXCG_NUM3"] = 0.00M;
                    loRow["EXCG_NUM4"] = 0.00M;
                    loRow["EXCG_NUM5"] = 0.00M;
                    loRow["EXCG_NUM6"] = 0.00M;
                    loRow["EXCG_NUM7"] = 0.00M;
                    loRow["EXCG_NUM8"] = 0.00M;
                    loRow["EXCG_NUM9"] = 0.000M;
                    loRow["EXCG_NUM10"] = 0.0000M;
                    loRow["EXCG_NUM11"] = 0.00M;
                    loRow["EXCG_NUM12"] = 0.00M;
                    loRow["EXCG_TEXT1"] = " ";
                    loRow["EXCG_TEXT2"] = " ";
                    loRow["EXCG_TEXT3"] = 0.00M;
                    loRow["EXCG_TEXT4"] = 0.00M;
                    loRow["EXCG_TEXT5"] = 0.000M;
                    loRow["EXCG_TEXT6"] = " ";
                    loRow["EXCG_TEXT7"] = " ";
                    loRow["EXCG_TEXT8"] = 0.00M;
                    loRow["EXCG_TEXT9"] = 0.00M;
                    loRow["EXCG_TEXT10"] = 0.000M;
                    loRow["EXCG_TEXT11"] = " ";
                    loRow["EXCG_TEXT12"] = " ";
                    loRow["EXCG_TEXT13"] = " ";
                    loRow["EXCG_TEXT14"] = 0.00M;
                    loRow["EXCG_TEXT15"] = 0.00M;
                    loRow["EXCG_TEXT16"] = "7B52009B64F";
                    loRow["EXCG_TEXT17"] = 0.00M;
                    loRow["EXCG_TEXT18"] = 0.00M;
                    loRow["EXCG_TEXT19"] = 0.00M;
                    loRow["EXCG_TEXT20"] = 0.00M;
                    loRow["EXCG_TEXT21"] = 0.00M;
                    loRow["EXCG_TEXT22"] = " ";
                    loRow["EXCG_TEXT23"] = " ";
                    loRow["EXCG_TEXT24"] = " ";
                    loRow["EXCG_TEXT25"] = " ";
                    loRow["EXCG_TEXT26"] = " ";
                    loRow["EXCG_TEXT27"] = " ";
                    loRow["EXCG_TEXT28"] = 0.00M;
                    loRow["EXCG_MEMO"] = " ";
                    loRow["EXCG_DATE1"] = DBNull.Value;
                    loRow["EXCG_DATE2"] = DBNull.Value;
                    loRow["EXCG_DATE3"] = DBNull.Value;
                    loRow["EXCG_DATE4"] = DBNull.Value;
                    // NewRow only creates a detached row with the table's schema, and it becomes
                    // part of the result only once Rows.Add runs.
                    loDatatable.Rows.Add(loRow);
                }

               
                // On success gcErrormessage holds a row count rather than an error, for example
                // "ROW COUNT : 1" when the placeholder row was added. The connection is left open
                // for later calls.
                loVelmera.gcErrormessage = "ROW COUNT : " + loDatatable.Rows.Count.ToString();

                return loDatatable;
            }
            catch (Exception ex)
            {
                // Reset here because the line number can only be recovered from the stack trace
                // text, and only when that trace includes file and line information.
                lnErrorline = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line \d+\s*$"))
                {
                    var match = Regex.Match(ex.StackTrace, @":line \d+\s*$");
                    // An index above zero means the match does not start at the very beginning of
                    // the trace; a trace that begins with ":line" is treated as having no usable
                    // line.
                    if (match.Index > 0)
                    {
                        // TryParse leaves lnErrorline at 0 if the captured digits do not fit an
                        // int.
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnErrorline);
                    }
                }

                // The message combines the exception text, this method's name obtained through
                // reflection and the line number, giving for example "IN METHOD :
                // getExchangeparameter - Line No : 198" on its second line.
                loVelmera.gcErrormessage = "ERROR : " + ex.Message + System.Environment.NewLine + "IN METHOD : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " - Line No : " + lnErrorline;
                // The query text built so far is passed along with the message and the stack
                // trace, so the logged text shows how far the statement had been built when the
                // failure happened.
                loVelmera.WriteToErrorLog(loVelmera.gcErrormessage, ex.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, "A", lcQuery);
                // The connection is closed on any exception, so a later call will stop at the
                // connection check until it is reopened.
                if (loVelmera.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // Null, not an empty table, marks failure, and the reason is left in
                // gcErrormessage for the caller to read.
                return null;
            }
        }
        #endregion
    }
}
