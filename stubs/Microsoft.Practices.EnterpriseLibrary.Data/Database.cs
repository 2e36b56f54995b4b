// Stand-in for Enterprise Library Data (Database): runs the commands on PostgreSQL through Npgsql.
// A stored-procedure command runs as SELECT * FROM name(param => @param, ...) against the function of that
// name; only input parameters are passed, and output parameters are filled from the same-named columns
// (case-insensitive) of the first row it returns. A text command goes through TSqlAdapter first, and its
// result columns take the spelling their names have in the command text, as SQL Server gives them.
// Every parameter value is sent untyped, like a quoted literal, so PostgreSQL gives it the type the function
// or column declares; booleans are sent as 1/0 (T-SQL bit columns are integer 0/1 in db/ tables). Results are
// read whole into DataTables and the connection is closed before the caller gets a reader.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public abstract class Database
    {
        /// <summary>
        /// Unlike Enterprise Library's Database, whose constructor also takes a DbProviderFactory,
        /// this takes only the connection string. Run connects with GetNpgsqlConnectionString,
        /// never with ConnectionString.
        /// </summary>
        protected Database(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentException("The connection string is null or empty.", "connectionString");
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        protected abstract string GetNpgsqlConnectionString();

        /// <summary>
        /// Enterprise Library throws ArgumentException here for a null or empty stored procedure
        /// name. This stub takes any name without a check.
        /// </summary>
        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return new NpgsqlCommand(storedProcedureName) { CommandType = CommandType.StoredProcedure };
        }

        /// <summary>
        /// Enterprise Library throws ArgumentException for a null or empty query. This stub does no
        /// check.
        /// </summary>
        public DbCommand GetSqlStringCommand(string query)
        {
            return new NpgsqlCommand(query) { CommandType = CommandType.Text };
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddParameter(command, name, dbType, 0, ParameterDirection.Input, value);
        }

        public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            AddParameter(command, name, dbType, size, ParameterDirection.Output, DBNull.Value);
        }

        public object GetParameterValue(DbCommand command, string name)
        {
            return FindParameter(command, name).Value;
        }

        public IDataReader ExecuteReader(DbCommand command)
        {
            DataSet ds = Run(command, out int affected);
            if (ds.Tables.Count == 0)
                ds.Tables.Add(new DataTable());
            return ds.CreateDataReader();
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            Run(command, out int affected);
            return affected;
        }

        public DataSet ExecuteDataSet(DbCommand command)
        {
            return Run(command, out int affected);
        }

        private static void AddParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction, object value)
        {
            DbParameter p = command.CreateParameter();
            p.ParameterName = CleanName(name);
            p.DbType = dbType;
            p.Direction = direction;
            if (size > 0)
                p.Size = size;
            p.Value = value ?? DBNull.Value;
            command.Parameters.Add(p);
        }

        private static string CleanName(string name)
        {
            return name.Trim().TrimStart('@');
        }

        private static DbParameter FindParameter(DbCommand command, string name)
        {
            string clean = CleanName(name);
            DbParameter found = command.Parameters.Cast<DbParameter>()
                .FirstOrDefault(p => string.Equals(p.ParameterName, clean, StringComparison.OrdinalIgnoreCase));
            if (found == null)
                throw new ArgumentException("No parameter named " + name + " on the command.", "name");
            return found;
        }

        private DataSet Run(DbCommand command, out int affected)
        {
            var inputs = command.Parameters.Cast<DbParameter>()
                .Where(p => p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput).ToList();
            string sql = command.CommandType == CommandType.StoredProcedure
                ? "SELECT * FROM " + QuoteName(command.CommandText) + "(" + string.Join(", ", inputs.Select(p => "\"" + p.ParameterName.ToLowerInvariant() + "\" => @" + p.ParameterName)) + ")"
                : TSqlAdapter.Translate(command.CommandText);

            var spellings = command.CommandType == CommandType.Text ? TSqlAdapter.Spellings(command.CommandText) : null;
            var ds = new DataSet();
            using (var conn = new NpgsqlConnection(GetNpgsqlConnectionString()))
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                cmd.CommandTimeout = command.CommandTimeout;
                foreach (DbParameter p in inputs)
                    cmd.Parameters.Add(new NpgsqlParameter(p.ParameterName, NpgsqlDbType.Unknown) { Value = ToText(p.Value, p.DbType) });
                conn.Open();
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                            ds.Tables.Add(LoadTable(reader, ds.Tables.Count == 0 ? "Table" : "Table" + ds.Tables.Count, spellings));
                    }
                    while (reader.NextResult());
                    affected = reader.RecordsAffected;
                }
            }

            DataTable first = ds.Tables.Count > 0 ? ds.Tables[0] : null;
            foreach (DbParameter p in command.Parameters)
            {
                if (p.Direction == ParameterDirection.Input)
                    continue;
                DataColumn col = first == null || first.Rows.Count == 0 ? null : first.Columns.Cast<DataColumn>()
                    .FirstOrDefault(c => string.Equals(c.ColumnName, p.ParameterName, StringComparison.OrdinalIgnoreCase));
                p.Value = col == null ? DBNull.Value : FromColumn(first.Rows[0][col], p.DbType, p.Size);
            }
            return ds;
        }

        private static DataTable LoadTable(NpgsqlDataReader reader, string tableName, System.Collections.Generic.Dictionary<string, string> spellings)
        {
            var table = new DataTable(tableName);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                if (spellings != null && spellings.TryGetValue(name, out string spelt))
                    name = spelt;
                string unique = name;
                for (int n = 1; table.Columns.Contains(unique); n++)
                    unique = name + n;
                Type type;
                try { type = reader.GetFieldType(i); }
                catch (Exception) { type = null; }
                table.Columns.Add(unique, type == null || type == typeof(DBNull) ? typeof(object) : type);
            }
            var values = new object[reader.FieldCount];
            while (reader.Read())
            {
                for (int i = 0; i < values.Length; i++)
                    values[i] = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
                table.Rows.Add(values);
            }
            table.AcceptChanges();
            return table;
        }

        // "dbo.[Name]" -> "dbo"."name": PostgreSQL folds the unquoted names in db/ to lower case.
        private static string QuoteName(string name)
        {
            return string.Join(".", name.Split('.').Select(part => "\"" + part.Trim().Trim('[', ']', '"').ToLowerInvariant() + "\""));
        }

        private static object ToText(object value, DbType dbType)
        {
            if (value == null || value == DBNull.Value)
                return DBNull.Value;
            if (dbType == DbType.Boolean || value is bool)
                return ToBool(value) ? "1" : "0";
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float)
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is byte[])
                return "\\x" + string.Concat(((byte[])value).Select(b => b.ToString("x2")));
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static bool ToBool(object value)
        {
            string s = (value as string)?.Trim();
            if (s == "1" || s == "0" || s == "t" || s == "f")
                return s == "1" || s == "t";
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        private static object FromColumn(object value, DbType dbType, int size)
        {
            if (value == DBNull.Value)
                return value;
            switch (dbType)
            {
                case DbType.Boolean:
                    return ToBool(value);
                case DbType.String:
                case DbType.AnsiString:
                case DbType.StringFixedLength:
                case DbType.AnsiStringFixedLength:
                case DbType.Xml:
                    string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return size > 0 && text.Length > size ? text.Substring(0, size) : text;
                case DbType.Guid:
                    return value is Guid ? value : new Guid(value.ToString());
                case DbType.Int16: return Convert.ToInt16(value);
                case DbType.Int32: return Convert.ToInt32(value);
                case DbType.Int64: return Convert.ToInt64(value);
                case DbType.Decimal: return Convert.ToDecimal(value);
                case DbType.Double: return Convert.ToDouble(value);
                case DbType.DateTime: return Convert.ToDateTime(value);
                default: return value;
            }
        }
    }
}
