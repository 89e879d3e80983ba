// Stands in for DevExpress XPO (DevExpress.Data.Filtering): reads the criteria language as the project writes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    // Grammar: or := and (Or and)*; and := not (And not)*; not := Not not | cmp;
    // cmp := primary [op primary | [Not] In (list) | [Not] Like primary | Is [Not] Null | [Not] Between (a, b)];
    // primary := (expr) | ? | number | 'text' | Null | True | False | [<Class>][cond] | [path] | path | name(args).
    internal class CriteriaParser
    {
        readonly string text;
        readonly object[] parameters;
        readonly int placeholders;
        int pos, nextParameter, placeholderIndex;

        public CriteriaParser(string text, object[] parameters)
        {
            this.text = text ?? string.Empty;
            this.parameters = parameters;
            bool quoted = false;
            foreach (char c in this.text)
            {
                if (c == '\'') quoted = !quoted;
                else if (c == '?' && !quoted) placeholders++;
            }
        }

        public CriteriaOperator Parse()
        {
            if (Peek() == "") return null;
            CriteriaOperator result = ParseOr();
            if (Peek() != "") throw Error("unexpected '" + Peek() + "'");
            return result;
        }

        CriteriaOperator ParseOr()
        {
            CriteriaOperator left = ParseAnd();
            while (IsKeyword("or") || Peek() == "||") { Next(); left = new GroupOperator(GroupOperatorType.Or, left, ParseAnd()); }
            return left;
        }

        CriteriaOperator ParseAnd()
        {
            CriteriaOperator left = ParseNot();
            while (IsKeyword("and") || Peek() == "&&") { Next(); left = new GroupOperator(GroupOperatorType.And, left, ParseNot()); }
            return left;
        }

        CriteriaOperator ParseNot()
        {
            if (IsKeyword("not") || Peek() == "!") { Next(); return new UnaryOperator(UnaryOperatorType.Not, ParseNot()); }
            return ParseComparison();
        }

        CriteriaOperator ParseComparison()
        {
            CriteriaOperator left = ParsePrimary();
            string t = Peek();
            BinaryOperatorType? op = t switch
            {
                "=" or "==" => BinaryOperatorType.Equal, "<>" or "!=" => BinaryOperatorType.NotEqual,
                "<" => BinaryOperatorType.Less, ">" => BinaryOperatorType.Greater,
                "<=" => BinaryOperatorType.LessOrEqual, ">=" => BinaryOperatorType.GreaterOrEqual, _ => null
            };
            if (op != null) { Next(); return new BinaryOperator(left, ParsePrimary(), op.Value); }
            if (IsKeyword("is"))
            {
                Next();
                bool negate = IsKeyword("not");
                if (negate) Next();
                Expect("null");
                CriteriaOperator isNull = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return negate ? new UnaryOperator(UnaryOperatorType.Not, isNull) : isNull;
            }
            bool not = false;
            if (IsKeyword("not")) { Next(); not = true; }
            CriteriaOperator result;
            if (IsKeyword("in"))
            {
                Next(); Expect("(");
                var items = new List<CriteriaOperator>();
                if (Peek() != ")")
                    do { items.AddRange(ParseInItem()); } while (Accept(","));
                Expect(")");
                result = new InOperator(left, items);
            }
            else if (IsKeyword("like")) { Next(); result = new BinaryOperator(left, ParsePrimary(), BinaryOperatorType.Like); }
            else if (IsKeyword("between"))
            {
                Next(); Expect("(");
                CriteriaOperator from = ParsePrimary(); Expect(",");
                CriteriaOperator to = ParsePrimary(); Expect(")");
                result = new GroupOperator(GroupOperatorType.And, new BinaryOperator(left, from, BinaryOperatorType.GreaterOrEqual),
                    new BinaryOperator(left, to, BinaryOperatorType.LessOrEqual));
            }
            else if (not) throw Error("In, Like or Between expected after Not");
            else return left;
            return not ? new UnaryOperator(UnaryOperatorType.Not, result) : result;
        }

        // One item of an In list. A '?' whose parameter is a list stands for all its elements; the last '?' takes
        // every parameter left over (Parse("x In (?)", names.ToArray()) spreads the array over the params).
        IEnumerable<CriteriaOperator> ParseInItem()
        {
            if (Peek() != "?") return new[] { ParseOr() };
            Next();
            placeholderIndex++;
            if (placeholderIndex == placeholders && parameters.Length - nextParameter != 1)
                return TakeRest().Select(v => new OperandValue(v));
            object value = TakeParameter();
            if (value is IEnumerable list && value is not string && value is not byte[])
                return list.Cast<object>().Select(v => new OperandValue(v)).ToList();
            return new[] { new OperandValue(value) };
        }

        CriteriaOperator ParsePrimary()
        {
            string t = Next();
            if (t == "") throw Error("operand expected");
            if (t == "(") { CriteriaOperator inner = ParseOr(); Expect(")"); return inner; }
            if (t == "?") { placeholderIndex++; return new OperandValue(TakeParameter()); }
            if (t[0] == '\'') return new OperandValue(t.Substring(1, t.Length - 2).Replace("''", "'"));
            // Negation is applied only to an int, long or double literal; DevExpress also negates
            // other expressions with a unary minus.
            if (t == "-" && ParsePrimary() is OperandValue { Value: int or long or double } negated)
                return new OperandValue(negated.Value switch { int i => (object)-i, long l => -l, _ => -(double)negated.Value });
            if (char.IsDigit(t[0]))
            {
                string n = t.TrimEnd('m', 'M', 'l', 'L', 'd', 'D', 'f', 'F');
                if (n.Contains('.')) return new OperandValue(double.Parse(n, CultureInfo.InvariantCulture));
                long l = long.Parse(n, CultureInfo.InvariantCulture);
                return new OperandValue(l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l);
            }
            if (t == "[")
            {
                string name = ReadUntil(']');
                if (name.StartsWith("<") && name.EndsWith(">"))
                {
                    Expect("[");
                    CriteriaOperator condition = Peek() == "]" ? null : ParseOr();
                    Expect("]");
                    return new JoinOperand(name.Substring(1, name.Length - 2), condition);
                }
                // A path followed by a bracketed condition is rejected here, while DevExpress
                // reads it as a join over a collection property.
                if (Peek() == "[") throw Error("collection joins are not supported");
                return new OperandProperty(name);
            }
            // There is no branch for #...# date literals, which DevExpress reads as DateTime
            // values.
            string lower = t.ToLowerInvariant();
            if (lower == "null") return new OperandValue(null);
            if (lower == "true" || lower == "false") return new OperandValue(lower == "true");
            if (Peek() == "(")
            {
                Next();
                var args = new List<CriteriaOperator>();
                if (Peek() != ")")
                    do { args.Add(ParseOr()); } while (Accept(","));
                Expect(")");
                switch (lower)
                {
                    case "count": case "max": case "min": case "sum": case "avg":
                        return new AggregateOperand(t, args.FirstOrDefault());
                    case "isnull" when args.Count == 1:
                        return new UnaryOperator(UnaryOperatorType.IsNull, args[0]);
                    default:
                        return new FunctionOperator(t, args.ToArray());
                }
            }
            return new OperandProperty(t);
        }

        object TakeParameter()
        {
            if (nextParameter >= parameters.Length) throw Error("not enough parameters");
            return parameters[nextParameter++];
        }

        IEnumerable<object> TakeRest()
        {
            object[] rest = parameters.Skip(nextParameter).ToArray();
            nextParameter = parameters.Length;
            return rest;
        }

        bool IsKeyword(string keyword) => string.Equals(Peek(), keyword, StringComparison.OrdinalIgnoreCase);

        bool Accept(string token)
        {
            if (!string.Equals(Peek(), token, StringComparison.OrdinalIgnoreCase)) return false;
            Next();
            return true;
        }

        void Expect(string token)
        {
            if (!Accept(token)) throw Error("'" + token + "' expected");
        }

        string ReadUntil(char end)
        {
            int close = text.IndexOf(end, pos);
            if (close < 0) throw Error("'" + end + "' expected");
            string s = text.Substring(pos, close - pos).Trim();
            pos = close + 1;
            return s;
        }

        string Peek()
        {
            int saved = pos;
            string t = Next();
            pos = saved;
            return t;
        }

        string Next()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
            if (pos >= text.Length) return "";
            int start = pos;
            char c = text[pos];
            if (char.IsLetter(c) || c == '_' || c == '^' || c == '@')
            {
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] is '_' or '.' or '^' or '@')) pos++;
            }
            else if (char.IsDigit(c))
            {
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '.')) pos++;
            }
            else if (c == '\'')
            {
                for (pos++; ; pos++)
                {
                    if (pos >= text.Length) throw Error("unterminated string");
                    if (text[pos] != '\'') continue;
                    if (pos + 1 < text.Length && text[pos + 1] == '\'') { pos++; continue; }
                    pos++;
                    break;
                }
            }
            else if (pos + 1 < text.Length && new[] { "<=", ">=", "<>", "!=", "==", "&&", "||" }.Contains(text.Substring(pos, 2))) pos += 2;
            else pos++;
            return text.Substring(start, pos - start);
        }

        /// <summary>
        /// Syntax errors surface as FormatException, not as the CriteriaParserException that
        /// DevExpress throws.
        /// </summary>
        Exception Error(string message) => new FormatException("Criteria '" + text + "': " + message + " at " + pos + ".");
    }
}
