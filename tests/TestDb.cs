using Npgsql;

namespace CYRINO.CORE.Tests
{
    /// <summary>
    /// Sets up and reads back test rows straight through Npgsql, beside the code under test.
    /// Parameters are named @p0, @p1, ... in the order given.
    /// </summary>
    public static class TestDb
    {
        public const string ConnectionString = "Host=127.0.0.1;Port=5432;Database=cyrino;Username=AppAdmin;Password=<SQL_PASSWORD>;Search Path=dbo,public";

        public static int Execute(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(ConnectionString))
            using (NpgsqlCommand cmd = Command(conn, sql, values))
                return cmd.ExecuteNonQuery();
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(ConnectionString))
            using (NpgsqlCommand cmd = Command(conn, sql, values))
                return cmd.ExecuteScalar();
        }

        private static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] values)
        {
            conn.Open();
            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? System.DBNull.Value);
            return cmd;
        }
    }
}
