// Stand-in for the Oracle database server and its managed client (Oracle.ManagedDataAccess).
// No Oracle server can run here: the client types that the library calls are written over
// Microsoft.Data.Sqlite, the connection string's "Data Source" is the SQLite file, and each
// statement is translated from Oracle's SQL (OracleSql.cs) and runs with Oracle's functions
// (OracleFunctions.cs) and the product's stored functions (StoredFunctions*.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// This stub's enum has only four members. ODP.NET's OracleDbType has many more, such as Int32,
    /// Date and Clob.
    /// </summary>
    public enum OracleDbType { Char, Double, NChar, Varchar2 }

    public sealed class OracleConnection : DbConnection
    {
        private string _connectionString = string.Empty;
        internal SqliteConnection Inner;
        internal OracleTransaction Transaction;

        public OracleConnection(string tcConnectionstring) { ConnectionString = tcConnectionstring; }

        public override string ConnectionString { get => _connectionString; set => _connectionString = value ?? string.Empty; }
        public override string Database => string.Empty;
        public override string DataSource => new DbConnectionStringBuilder { ConnectionString = _connectionString }.TryGetValue("Data Source", out object v) ? Convert.ToString(v) : string.Empty;
        /// <summary>
        /// Always empty in this stub. ODP.NET gives the server's version once the connection is
        /// open.
        /// </summary>
        public override string ServerVersion => string.Empty;
        public override ConnectionState State => Inner != null && Inner.State == ConnectionState.Open ? ConnectionState.Open : ConnectionState.Closed;

        public override void Open()
        {
            if (State == ConnectionState.Open) return;
            Inner = new SqliteConnection("Data Source=" + DataSource);
            Inner.Open();
            using (SqliteCommand loPragma = new SqliteCommand("PRAGMA case_sensitive_like = ON", Inner)) loPragma.ExecuteNonQuery(); // Oracle's LIKE tells cases apart
            OracleFunctions.Register(Inner);
            OracleCollections.Register(Inner);
            OracleKeep.Register(Inner);
            StoredFunctions.Register(Inner);
        }

        public override void Close()
        {
            Transaction = null;
            Inner?.Close();
            Inner?.Dispose();
            Inner = null;
        }

        public override void ChangeDatabase(string databaseName) { }
        public new OracleTransaction BeginTransaction() => (OracleTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted);
        /// <summary>
        /// The requested isolation level is ignored and every transaction reports ReadCommitted.
        /// ODP.NET also supports Serializable.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("Connection must be open for this operation");
            Transaction = new OracleTransaction(this, Inner.BeginTransaction());
            return Transaction;
        }
        public new OracleCommand CreateCommand() => new OracleCommand(string.Empty, this);
        protected override DbCommand CreateDbCommand() => CreateCommand();
        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection _connection;
        internal readonly SqliteTransaction Inner;
        internal OracleTransaction(OracleConnection toConnection, SqliteTransaction toInner) { _connection = toConnection; Inner = toInner; }
        public override IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;
        protected override DbConnection DbConnection => _connection;
        public override void Commit() { Inner.Commit(); Ended(); }
        public override void Rollback() { Inner.Rollback(); Ended(); }
        private void Ended() { if (_connection.Transaction == this) _connection.Transaction = null; }
    }

    public sealed class OracleParameter : DbParameter
    {
        private string _name = string.Empty;
        public OracleParameter() { }
        public OracleParameter(string tcName, object toValue) { ParameterName = tcName; Value = toValue; }
        public OracleParameter(string tcName, OracleDbType tnType) { ParameterName = tcName; OracleDbType = tnType; }
        public OracleParameter(string tcName, OracleDbType tnType, ParameterDirection tnDirection) : this(tcName, tnType) { Direction = tnDirection; }
        public OracleParameter(string tcName, OracleDbType tnType, int tnSize, ParameterDirection tnDirection) : this(tcName, tnType, tnDirection) { Size = tnSize; }

        public OracleDbType OracleDbType { get; set; } = OracleDbType.Varchar2;
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;
        public override string ParameterName { get => _name; set => _name = (value ?? string.Empty).TrimStart(':'); }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> _items = new List<OracleParameter>();
        public OracleParameter Add(OracleParameter toParameter) { _items.Add(toParameter); return toParameter; }
        public OracleParameter Add(string tcName, object toValue) => Add(new OracleParameter(tcName, toValue));

        public override int Count => _items.Count;
        public override object SyncRoot => _items;
        public override int Add(object value) { _items.Add((OracleParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object loValue in values) Add(loValue); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf((OracleParameter)value);
        public override int IndexOf(string parameterName) => _items.FindIndex(p => string.Equals(p.ParameterName, (parameterName ?? string.Empty).TrimStart(':'), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => _items.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => _items.Remove((OracleParameter)value);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = (OracleParameter)value;
    }

    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection _parameters = new OracleParameterCollection();
        private OracleConnection _connection;
        private static readonly Regex moFalse = new Regex(@"\bwhere\s+1\s*=\s*2\b", RegexOptions.IgnoreCase);

        public OracleCommand() { }
        public OracleCommand(string tcSql, OracleConnection toConnection) { CommandText = tcSql; _connection = toConnection; }

        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }
        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OracleConnection Connection { get => _connection; set => _connection = value; }
        protected override DbConnection DbConnection { get => _connection; set => _connection = (OracleConnection)value; }
        public new OracleParameterCollection Parameters => _parameters;
        protected override DbParameterCollection DbParameterCollection => _parameters;
        protected override DbTransaction DbTransaction { get => _connection?.Transaction; set { } }

        /// <summary>
        /// Cancel and Prepare do nothing in this stub. ODP.NET's Cancel asks the server to stop the
        /// running command.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new OracleParameter();

        public override int ExecuteNonQuery()
        {
            int lnRows = 0;
            foreach (OracleResult loResult in Run()) lnRows += loResult.RecordsAffected;
            return lnRows;
        }

        public override object ExecuteScalar()
        {
            OracleResult loResult = Run().FirstOrDefault(r => r.Columns.Length > 0);
            return loResult == null || loResult.Rows.Count == 0 ? null : loResult.Rows[0][0];
        }

        internal new OracleDataReader ExecuteReader() => new OracleDataReader(Run());
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader();

        /// <summary>Runs the statement (once per array element under ArrayBindCount) and buffers its rows.</summary>
        private List<OracleResult> Run()
        {
            if (_connection == null || _connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Connection must be open for this operation");
            if (string.IsNullOrWhiteSpace(CommandText)) throw new InvalidOperationException("OracleCommand.CommandText is invalid");
            List<OracleResult> laResults = new List<OracleResult>();
            foreach (string lcStatement in OracleSql.SplitBlock(CommandText))
            {
                OracleSql.Translation loSql = OracleSql.Translate(lcStatement, BindByName);
                // Each array element runs as a separate SQLite execution here, whereas ODP.NET
                // sends all elements in one round trip.
                int lnTimes = ArrayBindCount > 0 ? ArrayBindCount : 1;
                for (int lnRow = 0; lnRow < lnTimes; lnRow++)
                    laResults.Add(Execute(loSql, lnRow));
            }
            return laResults;
        }

        private OracleResult Execute(OracleSql.Translation toSql, int tnRow)
        {
            using (SqliteCommand loCommand = _connection.Inner.CreateCommand())
            {
                loCommand.CommandText = toSql.Sql;
                loCommand.Transaction = _connection.Transaction?.Inner;
                for (int lnX = 0; lnX < toSql.Binds.Count; lnX++)
                {
                    OracleParameter loParameter = BindByName
                        ? _parameters.Cast<OracleParameter>().FirstOrDefault(p => string.Equals(p.ParameterName, toSql.Binds[lnX], StringComparison.OrdinalIgnoreCase))
                        : (lnX < _parameters.Count ? (OracleParameter)_parameters[lnX] : null);
                    if (loParameter == null)
                        throw new OracleException("ORA-01008: not all variables bound");
                    // Every parameter is bound as input, whatever its Direction, and Value is
                    // never written back. ODP.NET fills output and return-value parameters after
                    // execution.
                    object loValue = loParameter.Value;
                    if (ArrayBindCount > 0 && loValue is Array laValues) loValue = laValues.GetValue(tnRow);
                    loCommand.Parameters.AddWithValue(":" + toSql.Parameters[lnX], OracleFunctions.ToDatabase(loValue));
                }
                try
                {
                    OracleResult loResult;
                    using (SqliteDataReader loReader = loCommand.ExecuteReader())
                        loResult = OracleResult.Read(loReader, toSql.QuotedNames);
                    // An empty template (where 1=2): Oracle types its columns by their expressions, so take the types of one row without the false condition.
                    if (loResult.Rows.Count > 0 || loResult.Columns.Length == 0 || !moFalse.IsMatch(toSql.Sql)) return loResult;
                    // Only the first "where 1=2" is replaced, and one row is sampled. If that
                    // sample fails or is empty, the types stay as inferred from the declared
                    // types. A column of an empty template can then come out as string where
                    // Oracle reports the expression's own type.
                    loCommand.CommandText = "SELECT * FROM (" + moFalse.Replace(toSql.Sql, "where 1 = 1", 1) + ") LIMIT 1";
                    try
                    {
                        using (SqliteDataReader loReader = loCommand.ExecuteReader())
                        {
                            OracleResult loSample = OracleResult.Read(loReader, toSql.QuotedNames);
                            if (loSample.Rows.Count > 0) loResult.Types = loSample.Types;
                        }
                    }
                    catch (SqliteException) { }
                    for (int lnX = 0; lnX < loResult.Columns.Length; lnX++)
                        if (toSql.CastTypes.TryGetValue(loResult.Columns[lnX], out string lcType)) loResult.Types[lnX] = OracleResult.ColumnType(loResult.Rows, lnX, lcType);
                    return loResult;
                }
                catch (SqliteException loError)
                {
                    throw OracleException.From(loError, toSql.Sql);
                }
            }
        }
    }

    /// <summary>One buffered result set, with Oracle's column types (DATE as DateTime, NUMBER as decimal).</summary>
    internal sealed class OracleResult
    {
        public string[] Columns = new string[0];
        public Type[] Types = new Type[0];
        public List<object[]> Rows = new List<object[]>();
        public int RecordsAffected;

        public static OracleResult Read(SqliteDataReader toReader, ISet<string> taQuotednames)
        {
            OracleResult loResult = new OracleResult();
            int lnCount = toReader.FieldCount;
            loResult.Columns = new string[lnCount];
            string[] laDecltypes = new string[lnCount];
            for (int lnX = 0; lnX < lnCount; lnX++)
            {
                string lcName = toReader.GetName(lnX);
                loResult.Columns[lnX] = taQuotednames.Contains(lcName) ? lcName : lcName.ToUpperInvariant();
                laDecltypes[lnX] = string.Empty;
            }
            while (toReader.Read())
            {
                object[] laRow = new object[lnCount];
                for (int lnX = 0; lnX < lnCount; lnX++)
                {
                    if (laDecltypes[lnX] == string.Empty)
                        try { laDecltypes[lnX] = (toReader.GetDataTypeName(lnX) ?? string.Empty).ToUpperInvariant(); } catch (Exception) { laDecltypes[lnX] = "?"; }
                    laRow[lnX] = toReader.IsDBNull(lnX) ? DBNull.Value : toReader.GetValue(lnX);
                }
                loResult.Rows.Add(laRow);
            }
            loResult.RecordsAffected = Math.Max(toReader.RecordsAffected, 0);
            loResult.Types = new Type[lnCount];
            for (int lnX = 0; lnX < lnCount; lnX++)
            {
                if (laDecltypes[lnX] == string.Empty)
                    try { laDecltypes[lnX] = (toReader.GetDataTypeName(lnX) ?? string.Empty).ToUpperInvariant(); } catch (Exception) { }
                loResult.Types[lnX] = loResult.Columns[lnX] == "ROWID" ? typeof(string) : ColumnType(loResult.Rows, lnX, laDecltypes[lnX]);
                foreach (object[] laRow in loResult.Rows)
                    laRow[lnX] = OracleFunctions.FromDatabase(laRow[lnX], loResult.Types[lnX]);
            }
            return loResult;
        }

        internal static Type ColumnType(List<object[]> taRows, int tnColumn, string tcDecltype)
        {
            // Types are inferred here from the returned values, not from the statement's metadata
            // as in ODP.NET. A column whose non-null values are all doubles that IsDate accepts
            // becomes DateTime. An all-null column falls back to its declared type (NUMBER, INT…,
            // REAL give decimal, anything else gives string). Mixed values give string.
            if (tcDecltype.StartsWith("DATE") || tcDecltype.StartsWith("TIMESTAMP")) return typeof(DateTime);
            List<object> laValues = taRows.Select(r => r[tnColumn]).Where(v => v != DBNull.Value).ToList();
            if (laValues.Count == 0)
                return tcDecltype.StartsWith("NUMBER") || tcDecltype.StartsWith("INT") || tcDecltype == "REAL" ? typeof(decimal) : typeof(string);
            if (laValues.All(v => v is byte[])) return typeof(byte[]);
            if (laValues.All(v => v is double d && OracleFunctions.IsDate(d))) return typeof(DateTime);
            if (laValues.All(v => v is long || v is double)) return typeof(decimal);
            return typeof(string);
        }
    }

    internal sealed class OracleDataReader : DbDataReader
    {
        private readonly List<OracleResult> _results;
        private int _result;
        private int _row = -1;

        internal OracleDataReader(List<OracleResult> taResults)
        {
            _results = taResults.Where(r => r.Columns.Length > 0).ToList();
            if (_results.Count == 0) _results.Add(new OracleResult { RecordsAffected = taResults.Sum(r => r.RecordsAffected) });
        }

        private OracleResult Current => _results[_result];
        public override int FieldCount => Current.Columns.Length;
        public override bool HasRows => Current.Rows.Count > 0;
        /// <summary>
        /// Always false in this stub. ODP.NET's reader reports true once it is closed.
        /// </summary>
        public override bool IsClosed => false;
        public override int RecordsAffected => Current.RecordsAffected;
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override bool Read() => ++_row < Current.Rows.Count;
        public override bool NextResult() { _row = -1; return ++_result < _results.Count; }
        public override string GetName(int ordinal) => Current.Columns[ordinal];
        /// <summary>
        /// An unknown name gives -1 here. ODP.NET throws IndexOutOfRangeException.
        /// </summary>
        public override int GetOrdinal(string name) => Array.FindIndex(Current.Columns, c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
        public override Type GetFieldType(int ordinal) => Current.Types[ordinal];
        public override string GetDataTypeName(int ordinal) => Current.Types[ordinal].Name;
        public override object GetValue(int ordinal) => Current.Rows[_row][ordinal];
        public override int GetValues(object[] values)
        {
            int lnCount = Math.Min(values.Length, FieldCount);
            Array.Copy(Current.Rows[_row], values, lnCount);
            return lnCount;
        }
        public override bool IsDBNull(int ordinal) => GetValue(ordinal) == DBNull.Value;
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        /// <summary>
        /// GetBytes and GetChars throw NotSupportedException in this stub. ODP.NET reads binary and
        /// character data through them.
        /// </summary>
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => throw new NotSupportedException();
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw new NotSupportedException();
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => Guid.Parse(GetString(ordinal));
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(OracleCommand toCommand) { SelectCommand = toCommand; }
        public OracleDataAdapter(string tcSql, OracleConnection toConnection) { SelectCommand = new OracleCommand(tcSql, toConnection); }
        public new OracleCommand SelectCommand { get => (OracleCommand)base.SelectCommand; set => base.SelectCommand = value; }
    }

    public sealed class OracleException : DbException
    {
        private static readonly (string Pattern, string Message)[] maCodes =
        {
            ("no such table", "ORA-00942: table or view does not exist"),
            ("no such column", "ORA-00904: invalid identifier"),
            ("no such function", "ORA-00904: invalid identifier"),
            ("ambiguous column", "ORA-00918: column ambiguously defined"),
            ("UNIQUE constraint", "ORA-00001: unique constraint violated"),
            ("NOT NULL constraint", "ORA-01400: cannot insert NULL"),
            ("syntax error", "ORA-00933: SQL command not properly ended"),
            ("incomplete input", "ORA-00907: missing right parenthesis"),
            ("the same number of result columns", "ORA-01789: query block has incorrect number of result columns"),
            ("values for", "ORA-00947: not enough values"),
            ("Must add values", "ORA-01008: not all variables bound"),
        };

        /// <summary>
        /// This stub's exception carries only a message with the ORA- code in its text. ODP.NET's
        /// OracleException also exposes the error number in its Number property.
        /// </summary>
        public OracleException(string tcMessage) : base(tcMessage) { }

        internal static OracleException From(SqliteException toError, string tcSql)
        {
            // A message that already carries an ORA- code is kept as it is. Other SQLite errors
            // are matched by text, with the first matching pattern in maCodes winning, and
            // unmatched ones become ORA-00900. The code can therefore differ from what Oracle
            // raises for the same statement.
            Match loOwn = Regex.Match(toError.Message, @"ORA-\d{5}:[^']*");
            if (loOwn.Success) return new OracleException(loOwn.Value);
            string lcCode = maCodes.Where(c => toError.Message.IndexOf(c.Pattern, StringComparison.OrdinalIgnoreCase) >= 0).Select(c => c.Message).FirstOrDefault() ?? "ORA-00900: invalid SQL statement";
            return new OracleException(lcCode + " (" + Regex.Replace(toError.Message, @"^SQLite Error \d+: ", string.Empty) + ")");
        }
    }
}

namespace Oracle.ManagedDataAccess.Types
{
    // The namespace is named by a `using` line of the library; the client keeps its types here.
    internal static class TypesNamespace { }
}
