// Stand-in for Enterprise Library Data (Sql.SqlDatabase): takes a SQL Server connection string and opens
// PostgreSQL instead: Data Source "host" or "host,port" (port 5432 when none), Initial Catalog, User ID,
// Password, Application Name, Pooling, Encrypt and TrustServerCertificate carry over.
using System.Data.SqlClient;
using Npgsql;

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    public class SqlDatabase : Database
    {
        public SqlDatabase(string connectionString)
            : base(connectionString)
        {
        }

        protected override string GetNpgsqlConnectionString()
        {
            var sql = new SqlConnectionStringBuilder(ConnectionString);
            string source = sql.DataSource.Trim();
            if (source.StartsWith("tcp:", System.StringComparison.OrdinalIgnoreCase))
                source = source.Substring(4);
            string[] parts = source.Split(',');
            string host = parts[0].Split('\\')[0].Trim();
            if (host == "" || host == "." || host == "(local)")
                host = "localhost";
            var pg = new NpgsqlConnectionStringBuilder
            {
                Host = host,
                Port = parts.Length > 1 ? int.Parse(parts[1].Trim()) : 5432,
                Username = sql.UserID,
                Password = sql.Password,
                Pooling = sql.Pooling,
                SslMode = sql.Encrypt ? SslMode.Require : SslMode.Disable,
                TrustServerCertificate = sql.TrustServerCertificate
            };
            if (sql.InitialCatalog != "")
                pg.Database = sql.InitialCatalog;
            if (sql.ApplicationName != "")
                pg.ApplicationName = sql.ApplicationName;
            return pg.ConnectionString;
        }
    }
}
