// Stands in for DevExpress XPO (DevExpress.Xpo): persistent objects, sessions, units of work and collections,
// loading and writing rows on PostgreSQL through Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using Npgsql;

[assembly: InternalsVisibleTo("ISDA.Data.Xpo")]

namespace DevExpress.Xpo
{
    public abstract class PersistentBase
    {
        internal XPClassInfo classInfo;
        internal bool IsLoaded, IsChanged;
        internal object[] LoadedKey;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();           // data table rows
        internal readonly Dictionary<string, object> AbsentReferences = new Dictionary<string, object>(); // keys of rows not found
        readonly Dictionary<string, object> collections = new Dictionary<string, object>();

        protected PersistentBase(Session session)
        {
            Session = session;
            if (Session.Loading == 0)
            {
                session.ObjectChanged(this);
                AfterConstruction();
            }
        }

        public Session Session { get; }
        public bool IsDeleted { get; internal set; }
        internal XPClassInfo ClassInfo => classInfo ??= ReflectionDictionary.Get(GetType());

        public virtual void AfterConstruction() { }
        protected virtual void OnSaving() { }
        internal void CallOnSaving() => OnSaving();

        public void Save() => Session.Save(this);
        public void Delete() => Session.Delete(this);
        public void Reload() => Session.Reload(this);

        public object GetMemberValue(string propertyName) =>
            (ClassInfo.FindMember(propertyName) ?? throw new ArgumentException("No member '" + propertyName + "' in " + ClassInfo.TableName)).GetValue(this);

        public void SetMemberValue(string propertyName, object newValue)
        {
            XPMemberInfo member = ClassInfo.FindMember(propertyName) ?? throw new ArgumentException("No member '" + propertyName + "' in " + ClassInfo.TableName);
            object value = member.FromColumnValue(newValue, Session);
            if (value == null && member.ReferenceType != null && newValue != null && newValue is not DBNull) AbsentReferences[member.Name] = newValue;
            member.SetValue(this, value);
            Changed();
        }

        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue)) return false;
            propertyValueHolder = newValue;
            Changed();
            return true;
        }

        void Changed()
        {
            if (Session.Loading > 0) return;
            IsChanged = true;
            Session.ObjectChanged(this);
        }

        // The objects of an association: those whose member with the same [Association] name refers to this object.
        protected XPCollection<T> GetCollection<T>(string propertyName)
        {
            if (collections.TryGetValue(propertyName, out object existing)) return (XPCollection<T>)existing;
            string association = GetType().GetProperty(propertyName)?.GetCustomAttribute<AssociationAttribute>()?.Name;
            XPMemberInfo member = ReflectionDictionary.Get(typeof(T)).Columns.FirstOrDefault(m => m.AssociationName == association && m.ReferenceType != null)
                ?? throw new InvalidOperationException("No association '" + association + "' in " + typeof(T).Name + ".");
            var collection = new XPCollection<T>(Session, new BinaryOperator(new OperandProperty(member.Name), new OperandValue(this), BinaryOperatorType.Equal));
            collections[propertyName] = collection;
            return collection;
        }
    }

    public abstract class XPLiteObject : PersistentBase
    {
        protected XPLiteObject(Session session) : base(session) { }
    }

    public class SortProperty
    {
        public SortProperty() { }
        public SortProperty(string propertyName, SortingDirection direction) { PropertyName = propertyName; Direction = direction; }
        public string PropertyName { get; set; }
        public SortingDirection Direction { get; set; }
    }

    public class SortingCollection : List<SortProperty> { }

    public class Session : IDisposable
    {
        [ThreadStatic] internal static int Loading;
        readonly Dictionary<string, PersistentBase> identityMap = new Dictionary<string, PersistentBase>();
        NpgsqlConnection connection;
        NpgsqlTransaction transaction;
        internal PersistentBase saving;

        public Session(IDataLayer layer)
        {
            DataLayer = layer ?? throw new ArgumentNullException(nameof(layer));
            // Only a ThreadSafeDataLayer is accepted here, and any other layer throws
            // NotSupportedException, whereas XPO's Session also works over other IDataLayer
            // implementations such as SimpleDataLayer.
            Store = (layer as ThreadSafeDataLayer ?? throw new NotSupportedException("Unsupported data layer.")).Store;
        }

        public Session() : this(XpoDefault.DataLayer) { }

        /// <summary>
        /// This setting is stored but never read in this stub: a reference whose row is not found
        /// is always left null, with its raw key kept in AbsentReferences. XPO instead throws in
        /// that case unless the setting is true.
        /// </summary>
        public static bool GlobalSuppressExceptionOnReferredObjectAbsentInDataStore { get; set; }
        public IDataLayer DataLayer { get; }
        internal PostgreSqlConnectionProvider Store { get; }
        public virtual bool InTransaction => transaction != null;

        public XPClassInfo GetClassInfo(Type classType) => ReflectionDictionary.Get(classType);

        // ---- transactions and connections ----

        public virtual void BeginTransaction()
        {
            if (transaction != null) throw new InvalidOperationException("A transaction is already running.");
            connection = Store.Open();
            transaction = connection.BeginTransaction();
        }

        public virtual void CommitTransaction()
        {
            try { transaction?.Commit(); } finally { EndTransaction(); }
        }

        public virtual void RollbackTransaction()
        {
            try { transaction?.Rollback(); } finally { EndTransaction(); }
        }

        void EndTransaction()
        {
            transaction?.Dispose(); connection?.Dispose();
            transaction = null; connection = null;
        }

        // Runs work on the transaction's connection, or on a pooled one.
        internal T Run<T>(Func<NpgsqlConnection, NpgsqlTransaction, T> work)
        {
            if (connection != null) return work(connection, transaction);
            using NpgsqlConnection c = Store.Open();
            return work(c, null);
        }

        public object ExecuteScalar(string sql) => Run((c, t) =>
        {
            using var command = new NpgsqlCommand(sql, c, t);
            object result = command.ExecuteScalar();
            return result is DBNull ? null : result;
        });

        public int ExecuteNonQuery(string sql) => Run((c, t) =>
        {
            using var command = new NpgsqlCommand(sql, c, t);
            return command.ExecuteNonQuery();
        });

        // ---- loading ----

        public T GetObjectByKey<T>(object id) => (T)GetObjectByKey(typeof(T), id);

        public object GetObjectByKey(Type classType, object id) => GetObjectByKey(GetClassInfo(classType), id, false);

        internal object GetObjectByKey(XPClassInfo info, object id, bool cached = true)
        {
            XPMemberInfo key = info.KeyColumns.Single();
            object keyValue = key.ToColumnValue(id);
            try { keyValue = Convert.ChangeType(keyValue, key.StorageType, CultureInfo.InvariantCulture); } catch (Exception) when (keyValue is not null) { }
            if (cached)
                lock (identityMap)
                    if (identityMap.TryGetValue(MapKey(info, new[] { keyValue }), out PersistentBase known)) return known;
            return Load(info, new BinaryOperator(new OperandProperty(key.Name), new OperandValue(keyValue), BinaryOperatorType.Equal), null, 1).FirstOrDefault();
        }

        public T FindObject<T>(CriteriaOperator criteria) => (T)FindObject(typeof(T), criteria);

        public object FindObject(Type classType, CriteriaOperator criteria) => FindObject(GetClassInfo(classType), criteria);

        public object FindObject(XPClassInfo classInfo, CriteriaOperator criteria) => Load(classInfo, criteria, null, 1).FirstOrDefault();

        // Count(), Max(x), ... over the objects of a class that meet the criteria.
        public object Evaluate(Type objType, CriteriaOperator expression, CriteriaOperator criteria)
        {
            XPClassInfo info = GetClassInfo(objType);
            Store.EnsureSchema(info);
            var ctx = new SqlContext(info);
            string sql = "SELECT " + expression.ToSql(ctx) + " FROM " + SqlContext.Quote(info.TableName) + " t0" + ctx.Where(criteria);
            object result = Run((c, t) => { using NpgsqlCommand command = ctx.Command(sql, c, t); return command.ExecuteScalar(); });
            if (result is DBNull) return null;
            return expression is AggregateOperand a && a.Function.Equals("count", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt32(result) : result;
        }

        public object Evaluate<T>(CriteriaOperator expression, CriteriaOperator criteria) => Evaluate(typeof(T), expression, criteria);

        internal List<PersistentBase> Load(XPClassInfo info, CriteriaOperator criteria, IEnumerable<SortProperty> sorting, int top)
        {
            Store.EnsureSchema(info);
            List<XPMemberInfo> columns = info.Columns;
            var ctx = new SqlContext(info);
            string sql = "SELECT " + string.Join(", ", columns.Select(m => "t0." + SqlContext.Quote(m.MappingField))) + " FROM "
                + SqlContext.Quote(info.TableName) + " t0" + ctx.Where(criteria) + ctx.OrderBy(sorting) + (top > 0 ? " LIMIT " + top : "");
            // read all rows first: loading referenced objects needs the connection again
            List<object[]> rows = Run((c, t) =>
            {
                using NpgsqlCommand command = ctx.Command(sql, c, t);
                using NpgsqlDataReader reader = command.ExecuteReader();
                var list = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[columns.Count];
                    reader.GetValues(row);
                    list.Add(row);
                }
                return list;
            });
            return rows.Select(row => Materialize(info, columns, row)).ToList();
        }

        PersistentBase Materialize(XPClassInfo info, List<XPMemberInfo> columns, object[] row)
        {
            object[] key = info.KeyColumns.Select(k => row[columns.IndexOf(k)]).ToArray();
            string mapKey = MapKey(info, key);
            PersistentBase obj;
            lock (identityMap) identityMap.TryGetValue(mapKey, out obj);
            if (obj != null && (obj.IsChanged || obj.IsDeleted)) return obj;
            Loading++;
            try
            {
                if (obj == null)
                {
                    obj = (PersistentBase)info.CreateNewObject(this);
                    obj.classInfo = info;
                    lock (identityMap) identityMap[mapKey] = obj;
                }
                Fill(obj, columns, row);
            }
            finally { Loading--; }
            return obj;
        }

        void Fill(PersistentBase obj, List<XPMemberInfo> columns, object[] row)
        {
            obj.AbsentReferences.Clear();
            for (int i = 0; i < columns.Count; i++)
            {
                object value = columns[i].FromColumnValue(row[i], this);
                if (value == null && columns[i].ReferenceType != null && row[i] is not DBNull) obj.AbsentReferences[columns[i].Name] = row[i];
                columns[i].SetValue(obj, value);
            }
            obj.IsLoaded = true;
            obj.IsChanged = false;
            obj.LoadedKey = obj.ClassInfo.GetKey(obj);
        }

        static string MapKey(XPClassInfo info, object[] key) =>
            info.TableName + "|" + string.Join("|", key.Select(k => Convert.ToString(k, CultureInfo.InvariantCulture)));

        public void DropIdentityMap()
        {
            lock (identityMap) identityMap.Clear();
        }

        public void DropCache() => DropIdentityMap();

        // Reads the object's row again, dropping unsaved changes.
        internal void Reload(PersistentBase obj)
        {
            if (!obj.IsLoaded) return;
            XPClassInfo info = obj.ClassInfo;
            lock (identityMap) identityMap[MapKey(info, obj.LoadedKey)] = obj;
            obj.IsChanged = false;
            Load(info, new GroupOperator(GroupOperatorType.And, info.KeyColumns.Select((k, i) =>
                (CriteriaOperator)new BinaryOperator(new OperandProperty(k.Name), new OperandValue(obj.LoadedKey[i]), BinaryOperatorType.Equal)).ToArray()), null, 1);
        }

        static string KeyCondition(SqlContext ctx, XPClassInfo info, object[] key, string prefix) =>
            string.Join(" AND ", info.KeyColumns.Select((k, i) => prefix + SqlContext.Quote(k.MappingField) + " = " + ctx.Parameter(key[i], k)));

        // ---- writing ----

        internal virtual void ObjectChanged(PersistentBase obj) { }

        internal virtual void Save(PersistentBase obj) => Run((c, t) => { Write(obj, c, t); return 0; });

        internal virtual void Delete(PersistentBase obj)
        {
            obj.IsDeleted = true;
            Run((c, t) => { Write(obj, c, t); return 0; });
        }

        // Inserts, updates or deletes the object's row.
        internal void Write(PersistentBase obj, NpgsqlConnection c, NpgsqlTransaction t)
        {
            XPClassInfo info = obj.ClassInfo;
            Store.EnsureSchema(info);
            var ctx = new SqlContext(info);
            string table = SqlContext.Quote(info.TableName);
            if (obj.IsDeleted)
            {
                if (!obj.IsLoaded) return;
                using NpgsqlCommand delete = ctx.Command("DELETE FROM " + table + " WHERE " + KeyCondition(ctx, info, obj.LoadedKey, ""), c, t);
                delete.ExecuteNonQuery();
                obj.IsLoaded = false;
                lock (identityMap) identityMap.Remove(MapKey(info, obj.LoadedKey));
                return;
            }
            saving = obj;
            try { obj.CallOnSaving(); } finally { saving = null; }
            List<XPMemberInfo> columns = info.Columns.Where(m => !(m.IsIdentity && (obj.IsLoaded || IsEmpty(m.GetColumnValue(obj))))).ToList();
            var values = columns.Select(m => ctx.Parameter(m.GetColumnValue(obj) ?? (obj.AbsentReferences.TryGetValue(m.Name, out object raw) ? raw : null), m)).ToList();
            XPMemberInfo identity = info.Columns.FirstOrDefault(m => m.IsIdentity && !columns.Contains(m));
            string sql = obj.IsLoaded
                ? "UPDATE " + table + " SET " + string.Join(", ", columns.Select((m, i) => SqlContext.Quote(m.MappingField) + " = " + values[i]))
                  + " WHERE " + KeyCondition(ctx, info, obj.LoadedKey, "")
                : "INSERT INTO " + table + " (" + string.Join(", ", columns.Select(m => SqlContext.Quote(m.MappingField))) + ") VALUES ("
                  + string.Join(", ", values) + ")" + (identity != null ? " RETURNING " + SqlContext.Quote(identity.MappingField) : "");
            using (NpgsqlCommand command = ctx.Command(sql, c, t))
            {
                object generated = command.ExecuteScalar();
                if (identity != null) identity.SetValue(obj, identity.FromColumnValue(generated, this));
            }
            if (obj.IsLoaded) lock (identityMap) identityMap.Remove(MapKey(info, obj.LoadedKey));
            obj.IsLoaded = true;
            obj.IsChanged = false;
            obj.LoadedKey = info.GetKey(obj);
            lock (identityMap) identityMap[MapKey(info, obj.LoadedKey)] = obj;
        }

        static bool IsEmpty(object value) => value == null || Convert.ToInt64(value) == 0;

        public virtual void Dispose()
        {
            if (transaction != null) RollbackTransaction();
        }
    }

    // Collects new, changed and deleted objects and writes them in one transaction on CommitChanges.
    public class UnitOfWork : Session
    {
        readonly List<PersistentBase> pending = new List<PersistentBase>();

        public UnitOfWork(IDataLayer layer) : base(layer) { }
        public UnitOfWork() : base() { }

        public override bool InTransaction => true;

        internal override void ObjectChanged(PersistentBase obj)
        {
            if (obj == saving) return;
            lock (pending) if (!pending.Contains(obj)) pending.Add(obj);
        }

        internal override void Save(PersistentBase obj) => ObjectChanged(obj);

        internal override void Delete(PersistentBase obj)
        {
            obj.IsDeleted = true;
            ObjectChanged(obj);
        }

        public void CommitChanges()
        {
            bool own = !base.InTransaction;
            if (own) base.BeginTransaction();
            try
            {
                while (true)
                {
                    PersistentBase next;
                    lock (pending)
                    {
                        if (pending.Count == 0) break;
                        next = pending[0];
                        pending.RemoveAt(0);
                    }
                    Run((c, t) => { Write(next, c, t); return 0; });
                }
                if (own) base.CommitTransaction();
            }
            catch
            {
                if (own) base.RollbackTransaction();
                throw;
            }
        }

        public override void BeginTransaction() { if (!base.InTransaction) base.BeginTransaction(); }

        public override void CommitTransaction()
        {
            CommitChanges();
            if (base.InTransaction) base.CommitTransaction();
        }

        public override void RollbackTransaction()
        {
            lock (pending) pending.Clear();
            if (base.InTransaction) base.RollbackTransaction();
        }

        public override void Dispose()
        {
            lock (pending) pending.Clear();
            base.Dispose();
        }
    }

    // The objects of a class that meet a criteria, read on first use.
    public class XPCollection : IEnumerable, IDisposable
    {
        List<PersistentBase> objects;

        public XPCollection(Session session, Type objectType, CriteriaOperator criteria, params SortProperty[] sortProperties)
            : this(session, session.GetClassInfo(objectType), criteria, sortProperties) { }

        public XPCollection(Session session, XPClassInfo classInfo, CriteriaOperator criteria, params SortProperty[] sortProperties)
        {
            Session = session;
            ClassInfo = classInfo ?? throw new ArgumentNullException(nameof(classInfo));
            Criteria = criteria;
            Sorting = new SortingCollection();
            if (sortProperties != null) Sorting.AddRange(sortProperties);
        }

        public Session Session { get; }
        internal XPClassInfo ClassInfo { get; }
        public CriteriaOperator Criteria { get; set; }
        public SortingCollection Sorting { get; set; }
        public int TopReturnedObjects { get; set; }

        internal List<PersistentBase> Objects => objects ??= Session.Load(ClassInfo, Criteria, Sorting, TopReturnedObjects);

        public int Count => Objects.Count;

        public void Reload() => objects = null;

        public IEnumerator GetEnumerator() => Objects.GetEnumerator();

        public void Dispose() => objects = null;
    }

    public class XPCollection<T> : XPCollection, IEnumerable<T>
    {
        public XPCollection(Session session) : this(session, null) { }

        public XPCollection(Session session, CriteriaOperator criteria, params SortProperty[] sortProperties)
            : base(session, typeof(T), criteria, sortProperties) { }

        public T this[int index] => (T)(object)Objects[index];

        public new IEnumerator<T> GetEnumerator() => Objects.Cast<T>().GetEnumerator();
    }
}
