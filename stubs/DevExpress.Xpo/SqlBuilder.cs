// Stands in for DevExpress XPO: turns criteria and property paths into parameterized PostgreSQL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;
using Npgsql;

namespace DevExpress.Xpo
{
    internal class SqlContext
    {
        readonly List<(XPClassInfo Info, string Alias)> scopes = new List<(XPClassInfo, string)>();
        int aliases;
        public readonly List<object> Parameters = new List<object>();

        public SqlContext(XPClassInfo root) { Push(root); }

        public static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        public string Push(XPClassInfo info)
        {
            string alias = "t" + aliases++;
            scopes.Add((info, alias));
            return alias;
        }

        public void Pop() => scopes.RemoveAt(scopes.Count - 1);

        public string Where(CriteriaOperator criteria) => criteria is null ? "" : " WHERE " + criteria.ToSql(this);

        // A value as a parameter; compared with a column it takes that column's type.
        public string Parameter(object value, XPMemberInfo column)
        {
            if (column != null) value = column.ToColumnValue(value);
            else if (value is PersistentBase p) value = p.ClassInfo.KeyColumns[0].GetColumnValue(p);
            else if (value != null && value.GetType().IsEnum) value = Convert.ToInt32(value);
            Type target = column?.StorageType;
            if (value is IConvertible && target != null && target != value.GetType() && !target.IsEnum && typeof(IConvertible).IsAssignableFrom(target))
            {
                try { value = Convert.ChangeType(value, target, CultureInfo.InvariantCulture); } catch (FormatException) { } catch (InvalidCastException) { } catch (OverflowException) { }
            }
            Parameters.Add(value ?? DBNull.Value);
            return "@p" + (Parameters.Count - 1);
        }

        public string Operand(CriteriaOperator operand, XPMemberInfo column) =>
            operand is OperandValue v ? Parameter(v.Value, column) : operand.ToSql(this);

        // Resolves a path such as objid, CompoundKey1.parentid, objparent.objparent.objid or ^.objid into a column expression;
        // a step through a reference reads the referenced row in a subquery (a reference's own key is its column).
        public string Property(string path, out XPMemberInfo member)
        {
            int level = scopes.Count - 1;
            while (path.StartsWith("^.")) { level--; path = path.Substring(2); }
            if (level < 0) throw new InvalidOperationException("'^.' outside of a join.");
            return Resolve(scopes[level].Info, scopes[level].Alias, path.Split('.'), 0, out member);
        }

        string Resolve(XPClassInfo info, string alias, string[] parts, int i, out XPMemberInfo member)
        {
            XPMemberInfo m = info.FindMember(parts[i]);
            if (m?.SubMembers != null && i + 1 < parts.Length) m = info.FindMember(parts[i] + "." + parts[++i]);
            if (m?.MappingField == null)
                throw new InvalidOperationException("Property '" + string.Join(".", parts) + "' is not a column of " + info.TableName + ".");
            string column = alias + "." + Quote(m.MappingField);
            member = m;
            if (i == parts.Length - 1) return column;
            XPClassInfo target = m.ReferenceType ?? throw new InvalidOperationException("'" + m.Name + "' is not a reference.");
            XPMemberInfo key = target.KeyColumns[0];
            if (i + 2 == parts.Length && string.Equals(key.Name, parts[i + 1], StringComparison.OrdinalIgnoreCase)) return column;
            string sub = "t" + aliases++;
            string inner = Resolve(target, sub, parts, i + 1, out member);
            return "(SELECT " + inner + " FROM " + Quote(target.TableName) + " " + sub + " WHERE " + sub + "." + Quote(key.MappingField) + " = " + column + ")";
        }

        public string OrderBy(IEnumerable<SortProperty> sorting)
        {
            var parts = (sorting ?? Enumerable.Empty<SortProperty>()).Where(s => !string.IsNullOrEmpty(s?.PropertyName))
                .Select(s => Property(s.PropertyName, out _) + (s.Direction == DB.SortingDirection.Descending ? " DESC" : "")).ToList();
            return parts.Count == 0 ? "" : " ORDER BY " + string.Join(", ", parts);
        }

        public NpgsqlCommand Command(string sql, NpgsqlConnection connection, NpgsqlTransaction transaction)
        {
            var command = new NpgsqlCommand(sql, connection, transaction);
            for (int i = 0; i < Parameters.Count; i++) command.Parameters.AddWithValue("p" + i, Parameters[i]);
            return command;
        }
    }
}
