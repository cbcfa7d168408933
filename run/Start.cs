/*
 * Runs one job from the command line against an Oracle session. The arguments are split into a
 * settings file, script files and job words, the settings fill a new session object and open its
 * connection, and each --sql script then runs on that connection in the order given. The job's
 * class and method are found by reflection and its text arguments are converted to the parameter
 * types. The result, each out or ref value and the session's gcErrormessage are then printed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Oracle.ManagedDataAccess.Client;

namespace Sydalia.Run
{
    /// <summary>
    /// The start: reads the settings, makes the session object with its open connection
    /// (applying the schema to a new database), runs --sql files, then calls the job named
    /// on the command line by class and method and prints what it returns.
    /// Usage: sydalia [--settings FILE] [--sql FILE]... Namespace.Class Method [arguments...]
    /// </summary>
    public static class Start
    {
        public static int Main(string[] taArgs)
        {
            // The default settings file sits next to the executable. A --settings or --sql flag
            // that is the last argument has no value, so it is kept as an ordinary word in laRest.
            string lcSettings = Path.Combine(AppContext.BaseDirectory, "sydalia.settings");
            List<string> laSqlfiles = new List<string>();
            List<string> laRest = new List<string>();
            for (int i = 0; i < taArgs.Length; i++)
            {
                if (taArgs[i] == "--settings" && i + 1 < taArgs.Length) lcSettings = taArgs[++i];
                else if (taArgs[i] == "--sql" && i + 1 < taArgs.Length) laSqlfiles.Add(taArgs[++i]);
                else laRest.Add(taArgs[i]);
            }

            Velmera.branomex loSession = OpenSession(ReadSettings(lcSettings));
            foreach (string lcFile in laSqlfiles)
                RunScript(loSession.gcConn, File.ReadAllText(lcFile));
            // Two words are needed, a class and a method. With "--sql a.sql" alone this prints the
            // applied message and returns 0; with "Tools.Job" alone it prints the usage and
            // returns 2.
            if (laRest.Count < 2)
            {
                Console.WriteLine(laRest.Count == 0 && laSqlfiles.Count > 0 ? "Script(s) applied." : "Usage: sydalia [--settings FILE] [--sql FILE]... Namespace.Class Method [arguments...]");
                return laRest.Count == 0 && laSqlfiles.Count > 0 ? 0 : 2;
            }
            object[] laArguments;
            object loResult = Invoke(loSession, laRest[0], laRest[1], laRest.Skip(2).ToArray(), out laArguments, out MethodInfo loMethod);
            Console.Write(Print(loResult));
            // MethodInfo.Invoke writes out and ref results back into laArguments, so after the
            // call each of those slots holds the method's final value, printed by parameter name.
            ParameterInfo[] laParameters = loMethod.GetParameters();
            for (int i = 0; i < laParameters.Length; i++)
                if (laParameters[i].IsOut || laParameters[i].ParameterType.IsByRef)
                    Console.WriteLine("out " + laParameters[i].Name + ": " + Print(laArguments[i]).TrimEnd());
            Console.WriteLine("gcErrormessage: " + loSession.gcErrormessage);
            return 0;
        }

        /// <summary>key=value lines; relative paths are taken from the settings file's folder.</summary>
        public static Dictionary<string, string> ReadSettings(string tcFile)
        {
            // Keys compare without case, and a later line with the same key replaces an earlier
            // one. Only the first '=' splits, so "a=b=c" gives key "a" and value "b=c".
            Dictionary<string, string> laSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string lcLine in File.ReadAllLines(tcFile))
            {
                int lnEqual = lcLine.IndexOf('=');
                if (lcLine.TrimStart().StartsWith("#") || lnEqual < 0) continue;
                laSettings[lcLine.Substring(0, lnEqual).Trim()] = lcLine.Substring(lnEqual + 1).Trim();
            }
            // This is set after the loop, so a "folder" line in the file is always replaced by the
            // file's own directory.
            laSettings["folder"] = Path.GetDirectoryName(Path.GetFullPath(tcFile));
            return laSettings;
        }

        /// <summary>The session object with every setting that names one of its fields, and its open connection.</summary>
        public static Velmera.branomex OpenSession(Dictionary<string, string> taSettings)
        {
            string lcFolder = taSettings.TryGetValue("folder", out string lcValue) ? lcValue : Directory.GetCurrentDirectory();
            Velmera.branomex loSession = new Velmera.branomex();
            foreach (KeyValuePair<string, string> loSetting in taSettings)
            {
                // Each setting whose key names a public instance field of the session, ignoring
                // case, is written to that field. Other keys, such as connection or schema, are
                // only read further down.
                FieldInfo loField = typeof(Velmera.branomex).GetField(loSetting.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (loField == null) continue;
                object loValue = loField.FieldType == typeof(string[])
                    ? loSetting.Value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Concat(new[] { string.Empty }).ToArray()
                    : Convert(loSetting.Value, loField.FieldType);
                // Path.Combine returns the value unchanged when it is already rooted, so only a
                // relative log file name is placed under the settings folder.
                if (loField.Name == "gcErrorlogfile") loValue = Path.Combine(lcFolder, (string)loValue);
                loField.SetValue(loSession, loValue);
            }

            // The "connection" key is required. Only its Data Source is kept, made relative to the
            // settings folder, and the rest of the connection string is replaced by it.
            OracleConnection loConnection = new OracleConnection(taSettings["connection"]);
            string lcDatabase = Path.Combine(lcFolder, loConnection.DataSource);
            loConnection.ConnectionString = "Data Source=" + lcDatabase;
            // Existence is checked before Open. The schema text is read only for a database file
            // that is not there yet, and only when a "schema" key is given.
            bool llNew = !File.Exists(lcDatabase);
            string lcSchematext = llNew && taSettings.TryGetValue("schema", out string lcSchema) ? File.ReadAllText(Path.Combine(lcFolder, lcSchema)) : null;
            loConnection.Open();
            if (lcSchematext != null)
                RunScript(loConnection, lcSchematext);
            loSession.gcConn = loConnection;
            return loSession;
        }

        /// <summary>Runs a script of statements, each ended by ';' at the end of a line (a BEGIN block by END;).</summary>
        public static void RunScript(OracleConnection toConnection, string tcScript)
        {
            StringBuilder loStatement = new StringBuilder();
            // Carriage returns are dropped so Windows and Unix line ends split alike. Blank and
            // "--" lines are skipped only while no statement is being collected.
            foreach (string lcLine in tcScript.Replace("\r", string.Empty).Split('\n'))
            {
                string lcTrimmed = lcLine.Trim();
                if (loStatement.Length == 0 && (lcTrimmed.Length == 0 || lcTrimmed.StartsWith("--"))) continue;
                loStatement.AppendLine(lcLine);
                // A statement whose text starts with BEGIN ends only on a line that is exactly
                // END;, ignoring case and spaces. Any other statement ends on the first line
                // ending in ';'.
                bool llBlock = loStatement.ToString().TrimStart().StartsWith("BEGIN", StringComparison.OrdinalIgnoreCase);
                if (llBlock ? lcTrimmed.Equals("END;", StringComparison.OrdinalIgnoreCase) : lcTrimmed.EndsWith(";"))
                {
                    string lcCommand = loStatement.ToString().Trim();
                    // A plain statement loses its ';', so "CREATE TABLE T (A NUMBER);" runs as
                    // "CREATE TABLE T (A NUMBER)", while a block keeps its END;. Text after the
                    // last terminator is never run.
                    if (!llBlock) lcCommand = lcCommand.Substring(0, lcCommand.Length - 1);
                    using (OracleCommand loCommand = new OracleCommand(lcCommand, toConnection))
                        loCommand.ExecuteNonQuery();
                    loStatement.Clear();
                }
            }
        }

        /// <summary>Calls Namespace.Class.Method with the text arguments converted to its parameter types.</summary>
        public static object Invoke(Velmera.branomex toSession, string tcClass, string tcMethod, string[] taText, out object[] taArguments, out MethodInfo toMethod)
        {
            Type loType = typeof(Velmera.branomex).Assembly.GetType(tcClass, true, true);
            // The first public method of that name whose text-fed parameters fit is taken; session
            // types and out parameters are not counted. M(branomex s, string a, int b = 0) with
            // one text argument has 2 ≥ 1 and 1 required ≤ 1, so it matches.
            toMethod = loType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .Where(m => string.Equals(m.Name, tcMethod, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault(m => m.GetParameters().Count(p => !IsInjected(p.ParameterType) && !p.IsOut) >= taText.Length
                    && m.GetParameters().Count(p => !IsInjected(p.ParameterType) && !p.IsOut && !p.IsOptional) <= taText.Length)
                ?? throw new MissingMethodException(tcClass + "." + tcMethod + " with " + taText.Length + " arguments");
            ParameterInfo[] laParameters = toMethod.GetParameters();
            taArguments = new object[laParameters.Length];
            int lnText = 0;
            for (int i = 0; i < laParameters.Length; i++)
            {
                Type loParamtype = laParameters[i].ParameterType;
                if (laParameters[i].IsOut) continue;
                if (loParamtype.IsByRef) loParamtype = loParamtype.GetElementType();
                // Session types are supplied and never read from the text. When the text runs out,
                // Type.Missing lets Invoke use the optional parameter's default. A DataTable
                // parameter takes its text as a SELECT run on the session's connection.
                taArguments[i] = loParamtype == typeof(Velmera.branomex) ? toSession
                    : IsInjected(loParamtype) ? Activator.CreateInstance(loParamtype)
                    : lnText >= taText.Length ? Type.Missing
                    : loParamtype == typeof(DataTable) ? Query(toSession.gcConn, taText[lnText++])
                    : Convert(taText[lnText++], loParamtype);
            }
            // A job on the session class itself runs on the opened session. Any other instance
            // method gets a new object of its class through the parameterless constructor.
            object loInstance = toMethod.IsStatic ? null : loType == typeof(Velmera.branomex) ? toSession : Activator.CreateInstance(loType);
            return toMethod.Invoke(loInstance, taArguments);
        }

        /// <summary>A table argument is given as the SELECT that fills it.</summary>
        private static DataTable Query(OracleConnection toConnection, string tcSelect)
        {
            DataTable loTable = new DataTable();
            new OracleDataAdapter(tcSelect, toConnection).Fill(loTable);
            return loTable;
        }

        private static bool IsInjected(Type toType)
        {
            if (toType.IsByRef) toType = toType.GetElementType();
            return toType == typeof(Velmera.branomex) || toType.FullName == "AldeRia.branomex" || toType.FullName == "Ldmasters.branomex";
        }

        private static object Convert(string tcText, Type toType)
        {
            if (toType == typeof(string)) return tcText;
            // Dates must be exactly yyyy-MM-dd, and booleans take "1", "0" or anything bool.Parse
            // accepts, such as "true". Other types go through ChangeType with the invariant
            // culture, so "2.5" is two and a half.
            if (toType == typeof(DateTime)) return DateTime.ParseExact(tcText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (toType == typeof(bool)) return tcText == "1" || (tcText != "0" && bool.Parse(tcText));
            return System.Convert.ChangeType(tcText, toType, CultureInfo.InvariantCulture);
        }

        /// <summary>A table as a header and tab-separated rows; a data set table by table; any other value as text.</summary>
        public static string Print(object toValue)
        {
            StringBuilder loText = new StringBuilder();
            if (toValue is DataSet loSet)
            {
                foreach (DataTable loTable in loSet.Tables)
                    loText.AppendLine("[" + loTable.TableName + "]").Append(Print(loTable));
            }
            else if (toValue is DataTable loTable)
            {
                loText.AppendLine(string.Join("\t", loTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow loRow in loTable.Rows)
                    loText.AppendLine(string.Join("\t", loRow.ItemArray.Select(Cell)));
            }
            else loText.AppendLine(toValue == null ? "(null)" : Cell(toValue));
            return loText.ToString();
        }

        private static string Cell(object toValue) =>
            toValue is DateTime ldDate ? ldDate.ToString(ldDate.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            : System.Convert.ToString(toValue, CultureInfo.InvariantCulture);
    }
}
