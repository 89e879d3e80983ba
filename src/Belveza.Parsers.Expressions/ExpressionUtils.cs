using System;
using System.Globalization;

namespace Belveza.Parsers.Expressions
{
    public static class ExpressionUtils
    {
        /// <summary>
        /// Evaluates the condition "value op compareValue" (op one of =, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=), as a workflow
        /// condition "FIELD op constant" reads: compareValue is the constant, value the field's value.
        /// Numbers compare as numbers, everything else as text (ordinal, ignoring case).
        /// </summary>
        public static bool IIfOperator(object compareValue, string op, object value)
        {
            int cmp;
            // Strings are kept out of this branch so they always reach the case-insensitive text
            // comparison; cmp carries the sign of value relative to compareValue.
            if (compareValue is IComparable && compareValue is not string && value != null && compareValue.GetType() == value.GetType())
                cmp = ((IComparable)value).CompareTo(compareValue);
            else if (IsNumber(compareValue) && IsNumber(value))
                cmp = Convert.ToDouble(value).CompareTo(Convert.ToDouble(compareValue));
            else
                cmp = string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), Convert.ToString(compareValue, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);

            switch (op)
            {
                case "=": return cmp == 0;
                case "<>": return cmp != 0;
                case "<": return cmp < 0;
                case ">": return cmp > 0;
                case "<=": return cmp <= 0;
                case ">=": return cmp >= 0;
                default: throw new ArgumentException("Unknown operator " + op, nameof(op));
            }
        }

        /// <summary>
        /// Mixed numeric types meet in the double branch, so int 3 and decimal 3.0 compare equal.
        /// </summary>
        private static bool IsNumber(object value) =>
            value is sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal;
    }
}
