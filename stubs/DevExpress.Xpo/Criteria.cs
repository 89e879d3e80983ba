// Stands in for DevExpress XPO (DevExpress.Data.Filtering): the criteria objects, each turning itself into PostgreSQL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// In DevExpress the data store provider writes the SQL from database-neutral criteria; here
    /// the operators render it themselves through ToSql.
    /// </summary>
    public abstract class CriteriaOperator
    {
        public static CriteriaOperator Parse(string criteria, params object[] parameters) =>
            new CriteriaParser(criteria, parameters ?? new object[] { null }).Parse();

        public static CriteriaOperator And(params CriteriaOperator[] operands) => Group(GroupOperatorType.And, operands);

        public static CriteriaOperator Or(params CriteriaOperator[] operands) => Group(GroupOperatorType.Or, operands);

        static CriteriaOperator Group(GroupOperatorType type, CriteriaOperator[] operands)
        {
            CriteriaOperator[] list = (operands ?? new CriteriaOperator[0]).Where(o => o is not null).ToArray();
            return list.Length == 0 ? null : list.Length == 1 ? list[0] : new GroupOperator(type, list);
        }

        internal abstract string ToSql(SqlContext ctx);

        // The column member that this operand reads, if it is a property (gives the type of values compared with it).
        internal virtual XPMemberInfo ColumnMember(SqlContext ctx) => null;
    }

    /// <summary>
    /// Holds only comparisons and Like, while the DevExpress enum also lists arithmetic and bitwise
    /// operators such as Plus, Multiply and BitwiseAnd.
    /// </summary>
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand; RightOperand = rightOperand; OperatorType = type;
        }

        public CriteriaOperator LeftOperand { get; }
        public CriteriaOperator RightOperand { get; }
        public BinaryOperatorType OperatorType { get; }

        internal override string ToSql(SqlContext ctx)
        {
            bool leftNull = LeftOperand is OperandValue lv && (lv.Value == null || lv.Value is DBNull);
            bool rightNull = RightOperand is OperandValue rv && (rv.Value == null || rv.Value is DBNull);
            if ((leftNull || rightNull) && OperatorType is BinaryOperatorType.Equal or BinaryOperatorType.NotEqual)
            {
                string operand = (leftNull ? RightOperand : LeftOperand).ToSql(ctx);
                return "(" + operand + (OperatorType == BinaryOperatorType.Equal ? " IS NULL)" : " IS NOT NULL)");
            }
            string left = ctx.Operand(LeftOperand, RightOperand.ColumnMember(ctx));
            string right = ctx.Operand(RightOperand, LeftOperand.ColumnMember(ctx));
            string op = OperatorType switch
            {
                BinaryOperatorType.Equal => "=", BinaryOperatorType.NotEqual => "<>", BinaryOperatorType.Greater => ">",
                BinaryOperatorType.Less => "<", BinaryOperatorType.LessOrEqual => "<=", BinaryOperatorType.GreaterOrEqual => ">=",
                _ => "LIKE"
            };
            return "(" + left + " " + op + " " + right + ")";
        }
    }

    /// <summary>
    /// Only Not and IsNull exist here; DevExpress also defines Minus, Plus and BitwiseNot.
    /// </summary>
    public enum UnaryOperatorType { Not, IsNull }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand) { OperatorType = type; Operand = operand; }
        public UnaryOperatorType OperatorType { get; }
        public CriteriaOperator Operand { get; }

        internal override string ToSql(SqlContext ctx) =>
            OperatorType == UnaryOperatorType.Not ? "(NOT " + Operand.ToSql(ctx) + ")" : "(" + Operand.ToSql(ctx) + " IS NULL)";
    }

    public enum GroupOperatorType { And, Or }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            OperatorType = type; Operands = operands.Where(o => o is not null).ToList();
        }

        public GroupOperatorType OperatorType { get; }
        public List<CriteriaOperator> Operands { get; }

        internal override string ToSql(SqlContext ctx) => Operands.Count == 0 ? "(1=1)"
            : "(" + string.Join(OperatorType == GroupOperatorType.And ? " AND " : " OR ", Operands.Select(o => o.ToSql(ctx))) + ")";
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator(string propertyName, IEnumerable values)
            : this(new OperandProperty(propertyName), values.Cast<object>().Select(v => v as CriteriaOperator ?? new OperandValue(v))) { }

        public InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands)
        {
            LeftOperand = leftOperand; Operands = operands.ToList();
        }

        public CriteriaOperator LeftOperand { get; }
        public List<CriteriaOperator> Operands { get; }

        internal override string ToSql(SqlContext ctx)
        {
            if (Operands.Count == 0) return "(1=0)";
            XPMemberInfo member = LeftOperand.ColumnMember(ctx);
            return "(" + LeftOperand.ToSql(ctx) + " IN (" + string.Join(", ", Operands.Select(o => ctx.Operand(o, member))) + "))";
        }
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; }
        internal override string ToSql(SqlContext ctx) => ctx.Property(PropertyName, out _);
        internal override XPMemberInfo ColumnMember(SqlContext ctx) { ctx.Property(PropertyName, out XPMemberInfo m); return m; }
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue(object value) { Value = value; }
        public object Value { get; }
        internal override string ToSql(SqlContext ctx) => ctx.Parameter(Value, null);
    }

    // Functions as the criteria language writes them: lower(x), upper(x), len(x).
    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator(string name, params CriteriaOperator[] operands) { Name = name; Operands = operands.ToList(); }
        public string Name { get; }
        public List<CriteriaOperator> Operands { get; }

        internal override string ToSql(SqlContext ctx)
        {
            // Only lower, upper, len and trim are mapped, and any other name throws, whereas
            // DevExpress accepts many more criteria functions.
            string sqlName = Name.ToLowerInvariant() switch
            {
                "lower" => "lower", "upper" => "upper", "len" => "length", "trim" => "btrim",
                _ => throw new NotSupportedException("Criteria function '" + Name + "' is not supported.")
            };
            return sqlName + "(" + string.Join(", ", Operands.Select(o => o.ToSql(ctx))) + ")";
        }
    }

    // Count(), Max(x), Min(x), Sum(x), Avg(x) over the selected rows (Session.Evaluate).
    public class AggregateOperand : CriteriaOperator
    {
        public AggregateOperand(string function, CriteriaOperator operand) { Function = function; Operand = operand; }
        public string Function { get; }
        public CriteriaOperator Operand { get; }

        internal override string ToSql(SqlContext ctx)
        {
            string f = Function.ToLowerInvariant();
            if (f is not ("count" or "max" or "min" or "sum" or "avg"))
                throw new NotSupportedException("Aggregate '" + Function + "' is not supported.");
            return f + "(" + (Operand is null ? "*" : Operand.ToSql(ctx)) + ")";
        }
    }

    // Free join [<class>][condition]: true when a row of that class meets the condition; ^. names the outer object.
    public class JoinOperand : CriteriaOperator
    {
        public JoinOperand(string joinTypeName, CriteriaOperator condition) { JoinTypeName = joinTypeName; Condition = condition; }
        public string JoinTypeName { get; }
        public CriteriaOperator Condition { get; }

        internal override string ToSql(SqlContext ctx)
        {
            XPClassInfo joined = ReflectionDictionary.FindByName(JoinTypeName);
            string alias = ctx.Push(joined);
            try
            {
                return "EXISTS (SELECT 1 FROM " + SqlContext.Quote(joined.TableName) + " " + alias
                    + (Condition is null ? "" : " WHERE " + Condition.ToSql(ctx)) + ")";
            }
            finally { ctx.Pop(); }
        }
    }
}
