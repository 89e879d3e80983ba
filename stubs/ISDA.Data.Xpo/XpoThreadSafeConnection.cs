// Stands in for ISDA.Data.Xpo: a connection (data layer + session) over the XPO replacement, with schema update,
// tables described by System.Data.DataTable, and sequences that live in PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using Npgsql;

namespace ISDA.Data.Xpo
{
    // Marks a class whose key sequence starts at StartIndex at least.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XpoSequenceAttribute : Attribute
    {
        public int StartIndex { get; set; } = 1;
    }

    // A row of a table registered with AddTable; its values are reached through Get/SetMemberValue.
    public class XpoDataTableObject : XPLiteObject
    {
        public XpoDataTableObject(Session session) : base(session) { }
    }

    public class XpoThreadSafeDataLayer : ThreadSafeDataLayer
    {
        public XpoThreadSafeDataLayer(XpoThreadSafeConnection connection, IDataStore provider)
            : base(new ReflectionDictionary(), provider) { Connection = connection; }

        public XpoThreadSafeConnection Connection { get; }
    }

    public class XpoThreadSafeConnection : IDisposable
    {
        readonly Type[] persistentTypes;

        public XpoThreadSafeConnection(string connectionString, DataTable[] dataTables, Type[] persistentTypes,
            bool allowUpdateSchema, bool createSequences, string[] additionalSequenceNames)
        {
            ConnectionString = connectionString;
            this.persistentTypes = persistentTypes ?? new Type[0];
            DataLayer = new XpoThreadSafeDataLayer(this, new PostgreSqlConnectionProvider(connectionString,
                allowUpdateSchema ? AutoCreateOption.DatabaseAndSchema : AutoCreateOption.SchemaAlreadyExists));
            Session = new Session(DataLayer);
            if (allowUpdateSchema)
            {
                var all = new List<XPClassInfo>();
                var todo = new Queue<XPClassInfo>(this.persistentTypes.Select(Session.GetClassInfo));
                while (todo.Count > 0)
                {
                    XPClassInfo info = todo.Dequeue();
                    if (all.Contains(info)) continue;
                    all.Add(info);
                    foreach (XPMemberInfo m in info.Columns.Where(m => m.ReferenceType != null)) todo.Enqueue(m.ReferenceType);
                }
                DataLayer.UpdateSchema(false, all.ToArray());
            }
            if (dataTables != null) AddTable(dataTables);
            if (createSequences) CreateSequences(true, additionalSequenceNames);
        }

        public string ConnectionString { get; }
        public XpoThreadSafeDataLayer DataLayer { get; }
        public Session Session { get; }
        public Dictionary<string, XPClassInfo> DataTableClasses { get; } = new Dictionary<string, XPClassInfo>(StringComparer.OrdinalIgnoreCase);

        // Creates the tables (and columns) when missing and makes their rows available as XpoDataTableObject.
        public void AddTable(params DataTable[] tables)
        {
            foreach (DataTable table in tables)
            {
                XPClassInfo info = null;
                info = new XPClassInfo(typeof(XpoDataTableObject), table.TableName, s => new XpoDataTableObject(s) { classInfo = info });
                foreach (DataColumn column in table.Columns)
                {
                    string name = column.ColumnName;
                    string sqlType = column.ExtendedProperties["SqlType"] as string;
                    info.Members.Add(new XPMemberInfo(name, sqlType != null ? typeof(object) : column.DataType,
                        o => ((PersistentBase)o).Values.TryGetValue(name, out object v) ? v : null,
                        (o, v) => ((PersistentBase)o).Values[name] = v)
                    {
                        MappingField = name,
                        IsKey = table.PrimaryKey.Contains(column),
                        IsIdentity = column.AutoIncrement,
                        Size = column.ExtendedProperties["MaxLength"] is int size ? size : 0,
                        SqlType = sqlType,
                    });
                }
                DataLayer.Store.UpdateSchema(info);
                lock (DataTableClasses) DataTableClasses[table.TableName] = info;
            }
        }

        // One sequence <Class>_<KeyProperty> per persistent class with an integer key property (as
        // XpoHelper.GetNextSequenceValue reads them), plus the named ones; each starts after the largest key in use.
        public void CreateSequences(bool restartAfterExistingKeys, string[] additionalSequenceNames = null)
        {
            using NpgsqlConnection connection = DataLayer.Store.Open();
            foreach (var (name, info, column) in Sequences().Concat((additionalSequenceNames ?? new string[0]).Select(Additional)))
            {
                long start = Math.Max(1, info?.ClassType.GetCustomAttribute<XpoSequenceAttribute>()?.StartIndex ?? 1);
                if (info != null && Scalar(connection, "SELECT to_regclass(@p0)::text", Quote(info.TableName)) != null)
                    start = Math.Max(start, Convert.ToInt64(Scalar(connection, "SELECT max(" + Quote(column) + ") FROM " + Quote(info.TableName)) ?? 0L) + 1);
                Scalar(connection, "CREATE SEQUENCE IF NOT EXISTS " + Quote(name) + " START WITH " + start);
                if (restartAfterExistingKeys)
                    Scalar(connection, "SELECT setval(@p0, GREATEST(" + start + ", (SELECT CASE WHEN is_called THEN last_value + 1 ELSE last_value END FROM "
                        + Quote(name) + ")), false)", Quote(name));
            }
        }

        public void DropSequences(string[] sequenceNames = null)
        {
            using NpgsqlConnection connection = DataLayer.Store.Open();
            foreach (string name in sequenceNames ?? Sequences().Select(s => s.Name).ToArray())
                Scalar(connection, "DROP SEQUENCE IF EXISTS " + Quote(name));
        }

        public int GetSequenceValue(string sequenceName, Session session) =>
            Convert.ToInt32((session ?? Session).ExecuteScalar("SELECT nextval('" + Quote(sequenceName).Replace("'", "''") + "')"));

        // Deletes the rows of T that meet the criteria, in one statement.
        public void Delete<T>(CriteriaOperator criteria, Session session)
        {
            session ??= Session;
            XPClassInfo info = session.GetClassInfo(typeof(T));
            var ctx = new SqlContext(info);
            string sql = "DELETE FROM " + Quote(info.TableName) + " t0" + ctx.Where(criteria);
            session.Run((c, t) => { using NpgsqlCommand command = ctx.Command(sql, c, t); return command.ExecuteNonQuery(); });
        }

        IEnumerable<(string Name, XPClassInfo Info, string Column)> Sequences()
        {
            foreach (Type type in persistentTypes)
            {
                PropertyInfo key = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() != null);
                if (key == null || key.PropertyType != typeof(int) && key.PropertyType != typeof(long)) continue;
                XPClassInfo info = Session.GetClassInfo(type);
                yield return (type.Name + "_" + key.Name, info, info.FindMember(key.Name).MappingField);
            }
        }

        // "<class>_<column>" names a column whose values the sequence follows; other names start at 1.
        (string, XPClassInfo, string) Additional(string name)
        {
            foreach (XPClassInfo info in persistentTypes.Select(Session.GetClassInfo).Where(i => name.StartsWith(i.ClassType.Name + "_")))
            {
                XPMemberInfo column = info.Columns.FirstOrDefault(m => m.MappingField == name.Substring(info.ClassType.Name.Length + 1));
                if (column != null) return (name, info, column.MappingField);
            }
            return (name, null, null);
        }

        static string Quote(string identifier) => SqlContext.Quote(identifier);

        static object Scalar(NpgsqlConnection connection, string sql, params object[] parameters)
        {
            using var command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < parameters.Length; i++) command.Parameters.AddWithValue("p" + i, parameters[i]);
            object result = command.ExecuteScalar();
            return result is DBNull ? null : result;
        }

        public void Dispose() => Session.Dispose();
    }
}
