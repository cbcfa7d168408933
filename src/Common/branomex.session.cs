/*
 * Holds the per-session state that the data methods read: the Oracle connection and the latest
 * data adapter, the logged-in firm, user, branch and year, the branch-scope filter switches and
 * sub-branch lists, and the path of the error log. The fields are public and are filled by the
 * caller. Methods such as getStockexchangecode and getbooktypelookup use gcConn and gcFirmnumber,
 * close gcConn when they fail, and report through WriteToErrorLog.
 */
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Velmera
{
    /// <summary>
    /// The session state that every job of the library reads: the open connection,
    /// the logged-in firm, user and branch scope, and the error log.
    /// </summary>
    public partial class branomex
    {
        #region Session fields
        /// <summary>
        /// Shared by the lookups of the session. Because a failing lookup closes it, the caller
        /// must check it and reopen it before the next call.
        /// </summary>
        public OracleConnection gcConn;
        /// <summary>
        /// Overwritten by each lookup that fills a table, so it only holds the adapter of the
        /// latest one.
        /// </summary>
        public OracleDataAdapter moDataadapter;

        public string gcFirmnumber;
        public string gcUserid;
        public string gcLoginipaddress;
        public string gcBranchid;
        public string gcBranchcode;
        public string gcFinancialyear;
        public string gcReportorder;
        public string gcZonalcode;
        public string gcRegioncode;
        public string gcSessionno;
        public string gcBranchsegment;
        public string gcBranchbrok_type;
        public string gcDefaultSettlementno;
        public string gcDefaultFOSettlementno;
        public string gcErrorlogfile;

        public int gnFinancialyear;
        public int gnSubho;
        public int gnIndividuallogin;
        public int gnClientfilter;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnCurDealerfilter;
        public int gnCrossdealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnSegment;
        public int gnBranchsegment;
        public int gnBranchlevel;

        public string[] gaSubbranchho;
        public string[] gaSubbranchcode;
        public string[] gaSubbranchclient;
        public string[] gaZonalfilter;
        public string[] gaRegionfilter;

        public bool glEnablesecurity;
        public bool glOleclass;
        public bool gbUnspecifiedconfirmflagused;
        #endregion

        #region Start of WriteToErrorLog method
        /// <summary>
        /// Does nothing when gcErrorlogfile is null or empty. Otherwise it appends one block: a
        /// header line (timestamp, title, firm, user), the message, "SQL: " with the statement, the
        /// stack trace, and a rule of 60 dashes. File.AppendAllText creates the file if it is
        /// missing. I/O errors are not caught here.
        /// </summary>
        public void WriteToErrorLog(string tcTitle, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUser, string tcSql)
        {
            if (String.IsNullOrEmpty(gcErrorlogfile))
                return;
            // The month is written as its abbreviated name in the current culture, so the header
            // text differs between cultures.
            File.AppendAllText(gcErrorlogfile,
                DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss") + " | " + tcTitle + " | firm " + tcFirmnumber + " | " + tcUser + Environment.NewLine +
                tcMessage + Environment.NewLine +
                "SQL: " + tcSql + Environment.NewLine +
                tcStacktrace + Environment.NewLine +
                new String('-', 60) + Environment.NewLine);
        }
        #endregion End of WriteToErrorLog method
    }
}
