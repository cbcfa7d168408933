using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Sydalia.Run;

namespace Sydalia.Tests
{
    /// <summary>A session made by the start, on a new database file with the schema and the given rows.</summary>
    internal static class TestSession
    {
        /// <summary>
        /// Database and log files made by every session, deleted together at process exit.
        /// </summary>
        private static readonly List<string> maFiles = new List<string>();

        static TestSession()
        {
            // Deletion waits for process exit, so no file is removed while a test may still use
            // it.
            AppDomain.CurrentDomain.ProcessExit += (toSender, toArgs) =>
            {
                foreach (string lcFile in maFiles) File.Delete(lcFile);
            };
        }

        /// <summary>
        /// Each call gets its own database and log file, named by a new GUID, so tests running side
        /// by side share no rows.
        /// </summary>
        public static Velmera.branomex Open(string tcRows = null)
        {
            Dictionary<string, string> laSettings = Start.ReadSettings(Path.Combine(AppContext.BaseDirectory, "sydalia.settings"));
            string lcName = Path.Combine(Path.GetTempPath(), "sydalia-test-" + Guid.NewGuid().ToString("N"));
            laSettings["connection"] = "Data Source=" + lcName + ".db";
            laSettings["gcErrorlogfile"] = lcName + ".log";
            // Locked because xUnit may open sessions from several test classes at once.
            lock (maFiles) maFiles.AddRange(new[] { lcName + ".db", lcName + ".log" });
            Velmera.branomex loSession = Start.OpenSession(laSettings);
            // With no rows given, the database holds only the schema.
            if (tcRows != null) Start.RunScript(loSession.gcConn, tcRows);
            return loSession;
        }

        /// <summary>One column of a table as text (DBNull as null).</summary>
        public static string[] Column(DataTable toTable, string tcColumn) =>
            toTable.Rows.Cast<DataRow>().Select(r => r[tcColumn] == DBNull.Value ? null : Convert.ToString(r[tcColumn])).ToArray();

        /// <summary>
        /// Empty text when the session never wrote a log.
        /// </summary>
        public static string ErrorLog(Velmera.branomex toSession) =>
            File.Exists(toSession.gcErrorlogfile) ? File.ReadAllText(toSession.gcErrorlogfile) : string.Empty;

        /// <summary>The line of the last stack trace in the error log (":line N").</summary>
        public static string LoggedLine(Velmera.branomex toSession) =>
            System.Text.RegularExpressions.Regex.Matches(ErrorLog(toSession), @":line (\d+)").Last().Groups[1].Value;
    }
}
