/*
 * Creates a PostgreSQL database with a unique name on the server given by ELO_XPO_TEST_CONNECTION,
 * and hands out a connection string aimed at it plus a temp directory of the same name for
 * documents. Scalar runs raw SQL on that database, and Dispose clears the connection pools and
 * deletes the document directory.
 */
using System;
using Npgsql;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>A fresh PostgreSQL database for one test class, on the server named by ELO_XPO_TEST_CONNECTION.</summary>
    public sealed class TestDatabase : IDisposable
    {
        public string ConnectionString { get; }
        public string DocBasePath { get; }

        public TestDatabase()
        {
            string server = Environment.GetEnvironmentVariable("ELO_XPO_TEST_CONNECTION")
                ?? throw new InvalidOperationException("ELO_XPO_TEST_CONNECTION is not set: run the tests through scripts/with-postgres.sh");
            string name = "elotest_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The XpoProvider part is removed because Npgsql rejects keywords it does not know;
            // CREATE DATABASE runs on the database the variable names, since the new one does not
            // exist yet.
            using (var conn = new NpgsqlConnection(System.Text.RegularExpressions.Regex.Replace(server, @"XpoProvider=[^;]*;?", "")))
            {
                conn.Open();
                using var cmd = new NpgsqlCommand($"CREATE DATABASE {name}", conn);
                cmd.ExecuteNonQuery();
            }
            // Only the Database value is swapped; XpoProvider stays for the wrapper config that
            // uses this string, and Scalar removes it again.
            ConnectionString = System.Text.RegularExpressions.Regex.Replace(server, @"Database=[^;]*", "Database=" + name);
            DocBasePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name);
        }

        /// <summary>Runs a scalar query (e.g. a count) straight on the database.</summary>
        public long Scalar(string sql)
        {
            using var conn = new NpgsqlConnection(System.Text.RegularExpressions.Regex.Replace(ConnectionString, @"XpoProvider=[^;]*;?", ""));
            conn.Open();
            using var cmd = new NpgsqlCommand(sql, conn);
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        public void Dispose()
        {
            // Closes pooled connections before the document directory is deleted.
            NpgsqlConnection.ClearAllPools();
            if (System.IO.Directory.Exists(DocBasePath)) System.IO.Directory.Delete(DocBasePath, true);
        }
    }
}
