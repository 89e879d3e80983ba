// Stands in for DevExpress XPO (DevExpress.Xpo.Metadata): maps persistent classes onto tables and columns by reflection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Xpo.Metadata
{
    public class XPMemberInfo
    {
        internal XPMemberInfo(string name, Type memberType, Func<object, object> getter, Action<object, object> setter)
        {
            Name = name; MemberType = memberType; Getter = getter; Setter = setter;
        }

        internal readonly Func<object, object> Getter;
        internal readonly Action<object, object> Setter;
        public string Name { get; internal set; }
        public Type MemberType { get; }
        internal string MappingField;              // column name; null for compound-key structs and collections
        internal bool IsKey, IsIdentity;
        internal int Size;                         // 0: not given, -1: unlimited
        internal string DbDefault, SqlType, AssociationName;
        internal List<XPMemberInfo> SubMembers;    // members of a compound-key struct
        internal bool IsCollection;

        internal XPClassInfo ReferenceType =>
            typeof(PersistentBase).IsAssignableFrom(MemberType) ? ReflectionDictionary.Get(MemberType) : null;

        // The CLR type of the value stored in the column.
        internal Type StorageType
        {
            get
            {
                if (ReferenceType != null) return ReferenceType.KeyColumns[0].StorageType;
                Type t = Nullable.GetUnderlyingType(MemberType) ?? MemberType;
                return t.IsEnum ? Enum.GetUnderlyingType(t) : t;
            }
        }

        public object GetValue(object obj) => Getter(obj);
        public void SetValue(object obj, object value) => Setter(obj, value);

        // Column value of this member on obj (references give the referenced key).
        internal object GetColumnValue(object obj) => ToColumnValue(Getter(obj));

        internal object ToColumnValue(object value)
        {
            if (value is PersistentBase p) return p.ClassInfo.KeyColumns[0].GetColumnValue(p);
            if (value != null && value.GetType().IsEnum) return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            return value;
        }

        // Turns a value from the database or from a criteria into this member's type.
        internal object FromColumnValue(object value, Session session)
        {
            if (value == null || value is DBNull)
                return MemberType.IsValueType && Nullable.GetUnderlyingType(MemberType) == null ? Activator.CreateInstance(MemberType) : null;
            if (ReferenceType != null) return value is PersistentBase ? value : session.GetObjectByKey(ReferenceType, value);
            Type t = Nullable.GetUnderlyingType(MemberType) ?? MemberType;
            if (t == typeof(object) || t.IsInstanceOfType(value)) return value;
            if (t.IsEnum) return Enum.ToObject(t, value);
            return Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class XPClassInfo
    {
        internal XPClassInfo(Type classType, string tableName, Func<Session, object> factory)
        {
            ClassType = classType; TableName = tableName; Factory = factory;
        }

        internal readonly Func<Session, object> Factory;
        internal readonly List<XPMemberInfo> Members = new List<XPMemberInfo>();
        public Type ClassType { get; }
        public string TableName { get; }
        List<XPMemberInfo> columns, keyColumns;
        internal List<XPMemberInfo> Columns => columns ??= Members.SelectMany(m => m.SubMembers ?? new List<XPMemberInfo> { m }).Where(m => m.MappingField != null).ToList();
        internal List<XPMemberInfo> KeyColumns => keyColumns ??= Columns.Where(m => m.IsKey).ToList();

        // By name; a bare name also finds a column of the compound key (parentid for CompoundKey1.parentid).
        public XPMemberInfo FindMember(string memberName) =>
            Members.Concat(Members.Where(m => m.SubMembers != null).SelectMany(m => m.SubMembers))
                   .FirstOrDefault(m => string.Equals(m.Name, memberName, StringComparison.OrdinalIgnoreCase))
            ?? Columns.FirstOrDefault(m => string.Equals(m.MappingField, memberName, StringComparison.OrdinalIgnoreCase));

        public object CreateNewObject(Session session) => Factory(session);

        internal object[] GetKey(object obj) => KeyColumns.Select(k => k.GetColumnValue(obj)).ToArray();

        internal static XPClassInfo FromType(Type type)
        {
            var info = new XPClassInfo(type, type.GetCustomAttribute<PersistentAttribute>()?.MapTo ?? type.Name,
                session => Activator.CreateInstance(type, session));
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            foreach (MemberInfo m in type.GetFields(flags).Cast<MemberInfo>().Concat(type.GetProperties(flags)))
            {
                if (m.DeclaringType.IsAssignableFrom(typeof(XPLiteObject))) continue;
                Type mt = (m as FieldInfo)?.FieldType ?? ((PropertyInfo)m).PropertyType;
                var prop = m as PropertyInfo;
                bool isCollection = mt.IsGenericType && mt.GetGenericTypeDefinition() == typeof(XPCollection<>);
                if (prop != null && (!isCollection && prop.SetMethod?.IsPublic != true || prop.GetIndexParameters().Length > 0)) continue;
                XPMemberInfo member = CreateMember(m, mt, GetAccessor(m), SetAccessor(m));
                member.IsCollection = isCollection;
                if (isCollection) member.MappingField = null;
                else if (mt.IsValueType && !mt.IsPrimitive && !mt.IsEnum && Nullable.GetUnderlyingType(mt) == null
                         && mt.Namespace != "System" && m.GetCustomAttribute<PersistentAttribute>() != null)
                {
                    // compound key struct: its members are the columns
                    member.MappingField = null;
                    member.SubMembers = new List<XPMemberInfo>();
                    Func<object, object> outer = member.Getter;
                    Action<object, object> outerSet = member.Setter;
                    foreach (MemberInfo s in mt.GetFields(flags).Cast<MemberInfo>().Concat(mt.GetProperties(flags)))
                    {
                        Type st = (s as FieldInfo)?.FieldType ?? ((PropertyInfo)s).PropertyType;
                        Func<object, object> get = GetAccessor(s);
                        Action<object, object> set = SetAccessor(s);
                        XPMemberInfo sub = CreateMember(s, st, o => get(outer(o)),
                            (o, v) => { object box = outer(o); set(box, v); outerSet(o, box); });
                        sub.Name = member.Name + "." + s.Name;
                        sub.IsKey = member.IsKey;
                        member.SubMembers.Add(sub);
                    }
                }
                info.Members.Add(member);
            }
            return info;
        }

        static XPMemberInfo CreateMember(MemberInfo m, Type type, Func<object, object> get, Action<object, object> set)
        {
            var member = new XPMemberInfo(m.Name, type, get, set);
            member.MappingField = m.GetCustomAttribute<PersistentAttribute>()?.MapTo ?? m.Name;
            KeyAttribute key = m.GetCustomAttribute<KeyAttribute>();
            member.IsKey = key != null;
            member.IsIdentity = key?.AutoGenerate == true;
            member.Size = m.GetCustomAttribute<SizeAttribute>()?.Size ?? 0;
            member.DbDefault = m.GetCustomAttribute<ColumnDbDefaultValueAttribute>()?.DefaultValue;
            member.AssociationName = m.GetCustomAttribute<AssociationAttribute>()?.Name;
            return member;
        }

        static Func<object, object> GetAccessor(MemberInfo m) => m is FieldInfo f ? f.GetValue : ((PropertyInfo)m).GetValue;
        static Action<object, object> SetAccessor(MemberInfo m) => m is FieldInfo f ? f.SetValue : ((PropertyInfo)m).SetValue;
    }

    public class ReflectionDictionary
    {
        /// <summary>
        /// One static cache serves every ReflectionDictionary instance, whereas in DevExpress each
        /// dictionary keeps its own class infos.
        /// </summary>
        static readonly ConcurrentDictionary<Type, XPClassInfo> classes = new ConcurrentDictionary<Type, XPClassInfo>();

        internal static XPClassInfo Get(Type type) => classes.GetOrAdd(type, XPClassInfo.FromType);

        public XPClassInfo GetClassInfo(Type type) => Get(type);

        public XPClassInfo[] GetDataStoreSchema(params Type[] types) => types.Select(Get).ToArray();

        // Finds a persistent class by its name, as free joins ([<relation>][...]) name them.
        internal static XPClassInfo FindByName(string name)
        {
            XPClassInfo known = classes.Values.FirstOrDefault(c => c.ClassType.Name == name || c.ClassType.FullName == name);
            if (known != null) return known;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                Type t = types.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(PersistentBase).IsAssignableFrom(x) && !x.IsAbstract);
                if (t != null) return Get(t);
            }
            throw new InvalidOperationException("Unknown persistent class '" + name + "'.");
        }
    }
}
