/*
 * Sets up XPO sessions and hands out sequence numbers on PostgreSQL, SQL Server and Oracle. The
 * provider is read from the XpoProvider= entry of an XPO connection string, and the remaining
 * entries are reused to open a plain ADO.NET connection. Next-value requests run either through
 * the XPO session or through such a separate connection. The table/column overload first creates a
 * sequence, or moves it past the column's current maximum, and falls back to MAX+1 when sequence
 * handling fails. XpoSessionHandle owns one XpoThreadSafeConnection and forwards its numbering
 * calls here; every helper disposes the connections it opens, except OpenProviderConnection, whose
 * caller owns the result.
 */
using ISDA.Data.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Npgsql;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
/// <summary>
/// Provides utility methods for managing XPO database connections and sessions.
/// </summary>
public class XpoHelper
    {
        private static void ensureColumn(string tableName, string colName, DBColumnType type, int len = 0)
        {
        }

        /// <summary>
        /// Builds a handle around a new XpoThreadSafeConnection; the returned handle owns that
        /// connection and disposing the handle disposes it.
        /// </summary>
        public static XpoSessionHandle GetSessionHandle(
            string connectionString,
            Type[] persistentTypes,
            SchemaUpdateMode updateSchema = SchemaUpdateMode.NoSchemaUpdate)
        {
            // Any mode other than NoSchemaUpdate, including NoSchemaUpdateWithStoredProcedures,
            // lets the connection update the schema.
            bool allowUpdateSchema = updateSchema != SchemaUpdateMode.NoSchemaUpdate;
            XpoThreadSafeConnection conn = new XpoThreadSafeConnection(
                connectionString,
                null,
                persistentTypes,
                allowUpdateSchema,
                false,
                null);

            XpoSessionHandle sessionHandle = new XpoSessionHandle();
            sessionHandle.Connection = conn;
            Session session = conn.Session;

            string provider = GetProviderName(connectionString);
            // Oracle skips CreateSequences entirely; every other provider, including an
            // unrecognised or empty one, attempts it.
            if (!IsOracleProvider(provider))
            {
                try
                {
                    conn.CreateSequences(true, null);
                }
                catch (Exception ex) when (ELOIXWrapperXpo.ShouldIgnoreSequenceInitializationException(ex))
                {
                }
                catch
                {
                    // Exceptions not accepted by the ignore filter dispose the half-built
                    // connection before rethrowing, so a failed call leaves no open connection
                    // behind.
                    conn.Dispose();
                    throw;
                }
            }

            // Also ensure new columns in schema if NoSchemaUpdateWithStoredProcedures is requested
            if (updateSchema.HasFlag(SchemaUpdateMode.NoSchemaUpdateWithStoredProcedures))
            {
                ensureColumn("amoptions", "optblob", DBColumnType.String, 0);
            }

            return sessionHandle;
        }

        /// <summary>
        /// Derives the sequence name from the type and its key property, e.g. class Order with key
        /// property Id gives "Order_Id", with no lowercasing, unlike the table/column overload.
        /// </summary>
        public static int GetNextSequenceValue(
            DevExpress.Xpo.Session session,
            Type persistentType)
        {
            if (session == null) throw new ArgumentNullException(nameof(session));
            if (persistentType == null) throw new ArgumentNullException(nameof(persistentType));

            // Only public instance properties are searched, so a type whose key is a field, such
            // as a compound-key struct field, ends in the InvalidOperationException below.
            PropertyInfo? keyProperty = persistentType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(property => property.GetCustomAttribute<KeyAttribute>() != null);
            if (keyProperty == null)
                throw new InvalidOperationException($"No [Key] property found for '{persistentType.FullName}'.");

            string sequenceName = $"{persistentType.Name}_{keyProperty.Name}";

            // The session's data layer must be an XpoThreadSafeDataLayer exposing its connection;
            // any other data layer makes the cast yield null and the check below throw.
            XpoThreadSafeDataLayer? threadSafeDataLayer = session.DataLayer as XpoThreadSafeDataLayer;
            string? connectionString = threadSafeDataLayer?.Connection?.ConnectionString;
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new InvalidOperationException($"No connection string available for sequence '{sequenceName}'.");

            string provider = GetProviderName(connectionString);
            // PostgreSQL and SQL Server read the next value through the session itself; any other
            // provider goes through a separately opened connection, which supports Oracle and
            // otherwise throws NotSupportedException.
            if (IsPostgresProvider(provider) || IsSqlServerProvider(provider))
            {
                object scalar = IsPostgresProvider(provider)
                    ? session.ExecuteScalar($"select nextval('{QuoteSqlLiteral(sequenceName)}')")
                    : session.ExecuteScalar($"SELECT NEXT VALUE FOR {QuoteSqlServerIdentifier(sequenceName)}");

                // Convert.ToInt32 throws OverflowException once the sequence passes int.MaxValue.
                return Convert.ToInt32(scalar);
            }

            return GetNextSequenceValue(connectionString, sequenceName);
        }

        /// <summary>
        /// Returns the next number for tableName.columnName, preferring a native sequence and
        /// otherwise computing MAX(column)+1 or, for an empty table, Math.Max(1, fallbackValue +
        /// 1).
        /// </summary>
        public static int GetNextSequenceValue(
            DevExpress.Xpo.Session session,
            string tableName,
            string columnName,
            string? sequenceName = null,
            int fallbackValue = 0,
            bool ensureSequence = true)
        {
            if (session == null) throw new ArgumentNullException(nameof(session));
            if (string.IsNullOrWhiteSpace(tableName)) throw new ArgumentException("Table name must not be empty.", nameof(tableName));
            if (string.IsNullOrWhiteSpace(columnName)) throw new ArgumentException("Column name must not be empty.", nameof(columnName));

            XpoThreadSafeDataLayer? threadSafeDataLayer = session.DataLayer as XpoThreadSafeDataLayer;
            string? connectionString = threadSafeDataLayer?.Connection?.ConnectionString;
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new InvalidOperationException($"No connection string available for '{tableName}.{columnName}'.");

            // Without an explicit name the sequence is "<table>_<column>" lowercased, e.g.
            // "Orders","Id" gives "orders_id"; an explicit name is only trimmed.
            string resolvedSequenceName = string.IsNullOrWhiteSpace(sequenceName)
                ? $"{tableName}_{columnName}".ToLowerInvariant()
                : sequenceName!.Trim();

            try
            {
                if (ensureSequence)
                {
                    // The default start is at least 1: fallbackValue 0 gives 1, fallbackValue 10
                    // gives 11; EnsureSequence raises it further above the column maximum.
                    EnsureSequence(connectionString, resolvedSequenceName, tableName, columnName, Math.Max(1, fallbackValue + 1));
                }

                using DbConnection connection = OpenProviderConnection(connectionString);
                // With ensureSequence false, a missing sequence skips straight to the MAX+1 path
                // without an exception.
                if (SequenceExists(connection, GetProviderName(connectionString), resolvedSequenceName))
                    return GetNextSequenceValue(connectionString, resolvedSequenceName);
            }
            catch
            {
                // Fall back to the legacy max(column) + 1 behavior below when no native sequence is available.
            }

            // This path runs outside the try, so a connection or query failure here reaches the
            // caller.
            long? maxValue = TryGetMaxValue(connectionString, tableName, columnName);
            // Example: MAX(id)=41 returns 42; a maximum above int.MaxValue - 1 throws
            // OverflowException because of the checked cast.
            return maxValue.HasValue ? checked((int)(maxValue.Value + 1L)) : Math.Max(1, fallbackValue + 1);
        }

        /// <summary>
        /// Creates the sequence when absent, or restarts it when its stored value is below the
        /// required start; it never lowers an existing sequence.
        /// </summary>
        public static void EnsureSequence(
            string xpoConnectionString,
            string sequenceName,
            string? tableName = null,
            string? columnName = null,
            long defaultValue = 1L)
        {
            if (string.IsNullOrWhiteSpace(xpoConnectionString)) throw new ArgumentException("Connection string must not be empty.", nameof(xpoConnectionString));
            if (string.IsNullOrWhiteSpace(sequenceName)) throw new ArgumentException("Sequence name must not be empty.", nameof(sequenceName));

            string provider = GetProviderName(xpoConnectionString);

            // Example: defaultValue 1 with MAX(column)=41 gives startValue 42; defaultValue 0 or
            // negative is raised to 1.
            long startValue = Math.Max(1L, defaultValue);
            if (!string.IsNullOrWhiteSpace(tableName) && !string.IsNullOrWhiteSpace(columnName))
            {
                long? maxValue = TryGetMaxValue(xpoConnectionString, tableName!, columnName!);
                if (maxValue.HasValue)
                    startValue = Math.Max(startValue, maxValue.Value + 1L);
            }

            using DbConnection connection = OpenProviderConnection(xpoConnectionString);
            if (!SequenceExists(connection, provider, sequenceName))
            {
                // Creation already starts at startValue, so no restart check is needed for a new
                // sequence.
                ExecuteNonQuery(connection, BuildCreateSequenceSql(provider, sequenceName, startValue));
                return;
            }

            long? currentValue = TryGetSequenceNextValue(connection, provider, sequenceName);
            // When the read returns null, as for a PostgreSQL sequence never yet called, no
            // restart is issued.
            if (currentValue.HasValue && currentValue.Value < startValue)
                ExecuteNonQuery(connection, BuildRestartSequenceSql(provider, sequenceName, startValue));
        }

        /// <summary>
        /// Opens its own provider connection per call; an empty or missing provider connection
        /// string, such as from a disposed handle, throws InvalidOperationException.
        /// </summary>
        internal static int GetNextSequenceValue(string xpoConnectionString, string sequenceName)
        {
            if (string.IsNullOrWhiteSpace(sequenceName)) throw new ArgumentException("Sequence name must not be empty.", nameof(sequenceName));

            string provider = GetProviderName(xpoConnectionString);
            string providerConnectionString = GetProviderConnectionString(xpoConnectionString);
            if (string.IsNullOrWhiteSpace(providerConnectionString))
                throw new InvalidOperationException($"No provider connection string available for sequence '{sequenceName}'.");

            if (IsPostgresProvider(provider))
            {
                using var connection = new NpgsqlConnection(providerConnectionString);
                connection.Open();
                using var command = new NpgsqlCommand("select nextval(@sequenceName)", connection);
                // PostgreSQL passes the name as a text parameter to nextval, so the server
                // resolves it as a sequence name.
                command.Parameters.AddWithValue("@sequenceName", sequenceName);
                return Convert.ToInt32(command.ExecuteScalar());
            }

            if (IsSqlServerProvider(provider))
            {
                using var connection = new Microsoft.Data.SqlClient.SqlConnection(providerConnectionString);
                connection.Open();
                using var command = new Microsoft.Data.SqlClient.SqlCommand($"SELECT NEXT VALUE FOR {QuoteSqlServerIdentifier(sequenceName)}", connection);
                return Convert.ToInt32(command.ExecuteScalar());
            }

            if (IsOracleProvider(provider))
            {
                using DbConnection connection = OpenProviderConnection(xpoConnectionString);
                // Oracle needs the owner-qualified name because the sequence may belong to another
                // schema.
                string resolvedSequenceName = ResolveOracleSequenceName(connection, sequenceName);
                using DbCommand command = connection.CreateCommand();
                command.CommandText = $"select {resolvedSequenceName}.nextval from dual";
                return Convert.ToInt32(command.ExecuteScalar());
            }

            throw new NotSupportedException($"Sequence access is not implemented for XPO provider '{provider ?? "<unknown>"}'.");
        }

        // Oracle sequences may live in another owner schema than the connection user.
        // Resolve the owner from the Oracle catalog and quote it explicitly.
        private static string ResolveOracleSequenceName(DbConnection connection, string sequenceName)
        {
            // Sequences are matched by upper-cased name, so "seq_orders" and "SEQ_ORDERS" find the
            // same row.
            string trimmed = sequenceName?.Trim();
            if (string.IsNullOrWhiteSpace(trimmed))
                throw new ArgumentException("Sequence name must not be empty.", nameof(sequenceName));

            using DbCommand command = connection.CreateCommand();
            // Rows owned by the connecting user sort first, then other owners alphabetically, so
            // the first row read is the preferred owner.
            command.CommandText =
                "select sequence_owner, sequence_name " +
                "from all_sequences " +
                "where upper(sequence_name) = :sequenceName " +
                "order by case when sequence_owner = user then 0 else 1 end, sequence_owner";

            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "sequenceName";
            parameter.Value = trimmed.ToUpperInvariant();
            command.Parameters.Add(parameter);

            using DbDataReader reader = command.ExecuteReader();
            // With no catalog match the bare upper-cased name is returned unquoted, letting Oracle
            // resolve it through the user's own schema or synonyms.
            if (!reader.Read())
                return trimmed.ToUpperInvariant();

            string owner = reader.GetString(0);
            string resolvedSequenceName = reader.GetString(1);
            // Example: owner APP and name SEQ_ORDERS give "APP"."SEQ_ORDERS".
            return $"{QuoteOracleIdentifier(owner)}.{QuoteOracleIdentifier(resolvedSequenceName)}";
        }

        private static string QuoteOracleIdentifier(string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
                throw new ArgumentException("Identifier must not be empty.", nameof(identifier));

            // Embedded double quotes are doubled, e.g. a"b becomes "a""b".
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Returns an already opened connection; the caller must dispose it.
        /// </summary>
        internal static DbConnection OpenProviderConnection(string xpoConnectionString)
        {
            string provider = GetProviderName(xpoConnectionString);
            string providerConnectionString = GetProviderConnectionString(xpoConnectionString);
            if (string.IsNullOrWhiteSpace(providerConnectionString))
                throw new InvalidOperationException("Provider connection string is empty.");

            DbConnection connection;
            if (IsPostgresProvider(provider))
            {
                connection = new NpgsqlConnection(providerConnectionString);
            }
            else if (IsSqlServerProvider(provider))
            {
                connection = new Microsoft.Data.SqlClient.SqlConnection(providerConnectionString);
            }
            else if (IsOracleProvider(provider))
            {
                // The Oracle client is loaded by reflection; passing true makes Type.GetType throw
                // if the assembly cannot be loaded.
                Type oracleConnectionType = Type.GetType("Oracle.ManagedDataAccess.Client.OracleConnection, Oracle.ManagedDataAccess", true)!;
                connection = (DbConnection)(Activator.CreateInstance(oracleConnectionType)
                    ?? throw new InvalidOperationException("Could not create Oracle provider connection."));
                connection.ConnectionString = providerConnectionString;
            }
            else
            {
                throw new NotSupportedException($"Direct provider connection is not implemented for XPO provider '{provider ?? "<unknown>"}'.");
            }

            connection.Open();
            return connection;
        }

        /// <summary>
        /// Example: "XpoProvider=Postgres;Server=db;Database=app" returns "Postgres"; a string
        /// without an XpoProvider entry returns an empty string.
        /// </summary>
        internal static string GetProviderName(string xpoConnectionString)
        {
            if (string.IsNullOrWhiteSpace(xpoConnectionString))
                return string.Empty;

            // Only the first XpoProvider entry counts, and the key is matched case-insensitively
            // after trimming.
            string part = xpoConnectionString!.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .FirstOrDefault(part => part.StartsWith("XpoProvider=", StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrWhiteSpace(part))
                return string.Empty;

            int index = part.IndexOf('=');
            return index >= 0 ? part.Substring(index + 1).Trim() : string.Empty;
        }

        /// <summary>
        /// Example: "XpoProvider=Postgres;Server=db;Database=app" becomes "Server=db;Database=app",
        /// which Npgsql or SqlClient can parse.
        /// </summary>
        internal static string GetProviderConnectionString(string xpoConnectionString)
        {
            if (string.IsNullOrWhiteSpace(xpoConnectionString))
                return string.Empty;

            IEnumerable<string> parts = xpoConnectionString!.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Where(part => part.Length > 0)
                .Where(part => !part.StartsWith("XpoProvider=", StringComparison.OrdinalIgnoreCase));

            return string.Join(";", parts);
        }

        /// <summary>
        /// Matching is by substring, so any provider name containing "postgres" in any case
        /// qualifies.
        /// </summary>
        internal static bool IsPostgresProvider(string provider)
        {
            return !string.IsNullOrWhiteSpace(provider)
                && provider.IndexOf("postgres", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal static bool IsSqlServerProvider(string provider)
        {
            return !string.IsNullOrWhiteSpace(provider)
                && (provider.IndexOf("mssql", StringComparison.OrdinalIgnoreCase) >= 0
                    || provider.IndexOf("sqlserver", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        internal static bool IsOracleProvider(string provider)
        {
            // Names containing "odp" are treated as Oracle as well as those containing "oracle".
            return !string.IsNullOrWhiteSpace(provider)
                && (provider.IndexOf("oracle", StringComparison.OrdinalIgnoreCase) >= 0
                    || provider.IndexOf("odp", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Each dot-separated part is bracketed and ']' doubled, e.g. "dbo.my]seq" gives
        /// "[dbo].[my]]seq]"; empty parts are dropped, so "dbo..x" gives "[dbo].[x]".
        /// </summary>
        internal static string QuoteSqlServerIdentifier(string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
                throw new ArgumentException("Identifier must not be empty.", nameof(identifier));

            return string.Join(".", identifier.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => "[" + part.Replace("]", "]]") + "]"));
        }

        /// <summary>
        /// Returns null for an empty table, since MAX yields NULL, or when the result cannot
        /// convert to long.
        /// </summary>
        internal static long? TryGetMaxValue(string xpoConnectionString, string tableName, string columnName)
        {
            using DbConnection connection = OpenProviderConnection(xpoConnectionString);
            using DbCommand command = connection.CreateCommand();
            // Both names are quoted per provider, so on PostgreSQL and Oracle they must match the
            // stored case exactly.
            command.CommandText =
                $"SELECT MAX({QuoteIdentifier(GetProviderName(xpoConnectionString), columnName)}) " +
                $"FROM {QuoteIdentifier(GetProviderName(xpoConnectionString), tableName)}";

            object? scalar = command.ExecuteScalar();
            if (scalar == null || DBNull.Value.Equals(scalar))
                return null;

            try
            {
                return Convert.ToInt64(scalar);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any non-null scalar counts as existing; the query returns 1 for a match and no row
        /// otherwise.
        /// </summary>
        private static bool SequenceExists(DbConnection connection, string provider, string sequenceName)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = BuildSequenceExistsSql(provider);
            AddParameter(command, "sequenceName", NormalizeSequenceName(provider, sequenceName));
            object? result = command.ExecuteScalar();
            return result != null && result != DBNull.Value;
        }

        /// <summary>
        /// Reads the value stored in the catalog without advancing the sequence.
        /// </summary>
        private static long? TryGetSequenceNextValue(DbConnection connection, string provider, string sequenceName)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = BuildSequenceReadSql(provider);
            AddParameter(command, "sequenceName", NormalizeSequenceName(provider, sequenceName));
            object? scalar = command.ExecuteScalar();
            if (scalar == null || DBNull.Value.Equals(scalar))
                return null;

            try
            {
                return Convert.ToInt64(scalar);
            }
            catch
            {
                return null;
            }
        }

        private static string BuildSequenceExistsSql(string provider)
        {
            if (IsPostgresProvider(provider))
                return "select 1 from pg_class where relkind = 'S' and relname = @sequenceName";
            if (IsSqlServerProvider(provider))
                return "select 1 from sys.sequences where name = @sequenceName";
            // Oracle inspection uses user_sequences, so only sequences owned by the connecting
            // user are found here.
            if (IsOracleProvider(provider))
                return "select 1 from user_sequences where upper(sequence_name) = :sequenceName";

            throw new NotSupportedException($"Sequence inspection is not implemented for XPO provider '{provider ?? "<unknown>"}'.");
        }

        private static string BuildSequenceReadSql(string provider)
        {
            if (IsPostgresProvider(provider))
                return "select last_value from pg_sequences where sequencename = @sequenceName";
            if (IsSqlServerProvider(provider))
                return "select current_value from sys.sequences where name = @sequenceName";
            if (IsOracleProvider(provider))
                return "select last_number from user_sequences where upper(sequence_name) = :sequenceName";

            throw new NotSupportedException($"Sequence read is not implemented for XPO provider '{provider ?? "<unknown>"}'.");
        }

        private static string BuildCreateSequenceSql(string provider, string sequenceName, long startValue)
        {
            string quotedSequence = QuoteIdentifier(provider, sequenceName);
            // PostgreSQL adds IF NOT EXISTS; the other providers rely on the preceding
            // SequenceExists check.
            if (IsPostgresProvider(provider))
                return $"CREATE SEQUENCE IF NOT EXISTS {quotedSequence} START WITH {startValue} INCREMENT BY 1";
            if (IsSqlServerProvider(provider))
                return $"CREATE SEQUENCE {quotedSequence} AS bigint START WITH {startValue} INCREMENT BY 1 NO CACHE NO CYCLE";
            if (IsOracleProvider(provider))
                return $"CREATE SEQUENCE {quotedSequence} START WITH {startValue} INCREMENT BY 1 NOCACHE NOCYCLE";

            throw new NotSupportedException($"Sequence creation is not implemented for XPO provider '{provider ?? "<unknown>"}'.");
        }

        private static string BuildRestartSequenceSql(string provider, string sequenceName, long startValue)
        {
            string quotedSequence = QuoteIdentifier(provider, sequenceName);
            if (IsPostgresProvider(provider))
                return $"ALTER SEQUENCE {quotedSequence} RESTART WITH {startValue}";
            if (IsSqlServerProvider(provider))
                return $"ALTER SEQUENCE {quotedSequence} RESTART WITH {startValue}";
            // Oracle's syntax needs RESTART START WITH, unlike the plain RESTART WITH of the other
            // two.
            if (IsOracleProvider(provider))
                return $"ALTER SEQUENCE {quotedSequence} RESTART START WITH {startValue}";

            throw new NotSupportedException($"Sequence restart is not implemented for XPO provider '{provider ?? "<unknown>"}'.");
        }

        private static void ExecuteNonQuery(DbConnection connection, string sql)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }

        private static void AddParameter(DbCommand command, string parameterName, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = parameterName;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Oracle names are upper-cased to match the upper(sequence_name) comparisons; other
        /// providers compare the trimmed name as given.
        /// </summary>
        private static string NormalizeSequenceName(string provider, string sequenceName)
        {
            if (string.IsNullOrWhiteSpace(sequenceName))
                throw new ArgumentException("Sequence name must not be empty.", nameof(sequenceName));

            return IsOracleProvider(provider) ? sequenceName.Trim().ToUpperInvariant() : sequenceName.Trim();
        }

        private static string QuoteIdentifier(string provider, string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
                throw new ArgumentException("Identifier must not be empty.", nameof(identifier));

            if (IsSqlServerProvider(provider))
                return QuoteSqlServerIdentifier(identifier);

            // PostgreSQL and Oracle use double quotes; any other provider falls back to backticks,
            // e.g. "public.orders" on PostgreSQL gives "public"."orders".
            string quote = IsOracleProvider(provider) || IsPostgresProvider(provider) ? "\"" : "`";
            string escaped = quote + quote;
            return string.Join(".", identifier.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => quote + part.Replace(quote, escaped) + quote));
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a quoted literal, e.g. o'seq becomes
        /// o''seq; it adds no surrounding quotes.
        /// </summary>
        internal static string QuoteSqlLiteral(string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            return value.Replace("'", "''");
        }
    }

    /// <summary>
    /// Wraps one XpoThreadSafeConnection and forwards sequence requests to XpoHelper using that
    /// connection's string or session.
    /// </summary>
    public class XpoSessionHandle : IDisposable
    {
        // Encapsulates a thread-safe connection to the XPO data layer and the associated session.
        // The connection is used to manage session lifetime and data access.
        public XpoThreadSafeConnection? Connection { get; set; }

        // Gets the underlying data layer used for persistence operations.
        public IDataLayer DataLayer
        {
            // Reads through Connection, so it is only usable while Connection is set, which is no
            // longer the case after Dispose.
            get { return Connection.DataLayer; }
        }

        // Gets the XPO session for querying and persisting objects.
        public Session Session
        {
            get { return Connection.Session; }
        }

        public int GetNextSequenceValue(string seqName)
        {
            // A null Connection passes a null string, which ends in InvalidOperationException
            // because no provider connection string can be built.
            return XpoHelper.GetNextSequenceValue(Connection?.ConnectionString, seqName);
        }

        public int GetNextSequenceValue(Type t)
        {
            return XpoHelper.GetNextSequenceValue(Session, t);
        }

        public int GetNextSequenceValue(
            string tableName,
            string columnName,
            string? sequenceName = null,
            int fallbackValue = 0,
            bool ensureSequence = true)
        {
            return XpoHelper.GetNextSequenceValue(
                Session,
                tableName,
                columnName,
                sequenceName,
                fallbackValue,
                ensureSequence);
        }

        public DevExpress.Xpo.UnitOfWork NewUnitOfWork()
        {
            // Each call creates a new UnitOfWork over the shared data layer; the caller owns and
            // disposes it.
            if (DataLayer != null)
                return new DevExpress.Xpo.UnitOfWork(DataLayer);
            else throw new ArgumentException("Data layer is empty");
        }

        // Release the underlying connection and session from memory
        public void Dispose()
        {
            if (Connection != null)
            {
                Connection.Dispose();
                // Clearing the reference makes a second Dispose call do nothing.
                Connection = null;
            }
        }

        // Allows implicit conversion to a XPO Session for convenient access in code.
        public static implicit operator Session(XpoSessionHandle handle)
        {
            // Lets a handle be passed wherever a Session is expected; it reads the same Session
            // property, so it needs a live Connection too.
            return handle.Session;
        }
    }

    /// <summary>
    /// Pairs a source and destination type with a name-to-name dictionary; no logic in this class
    /// uses them.
    /// </summary>
    public class XpoTypeMapping
    {
        public Type? SourceType { get; set; }
        public Type? DestType { get; set; }
        /// <summary>
        /// The dictionary starts empty rather than null, so callers can add entries without
        /// creating it first.
        /// </summary>
        public Dictionary<string, string> PropertyMappings = new Dictionary<string, string>();
    }
}
