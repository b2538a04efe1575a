/*
 * Rebuilds SQL WHERE text by recursing over a filter tree. AND, OR and SET nodes join their
 * children, and leaf nodes print field names and literals. Every other node is treated as binary,
 * printing its first operand, an operator and its second. String literals double their single
 * quotes, and DateTime values go through the caller's dateMaker.
 */
using System;
using System.Collections.Generic;
using VALRABEX.Common.Model;

namespace VALRABEX.Common.WhereFilter
{
    /// <summary>
    /// Turns a filter tree back into SQL WHERE text; dates are written by the given maker, so they
    /// follow the server's SQL date form.
    /// </summary>
    public static class WhereParser
    {
        public static string MakeQuerySQL(FilterQueryNode q, Func<DateTime, string> dateMaker)
        {
            switch (q.NodeType)
            {
                case FilterQueryNodeType.AND:
                case FilterQueryNodeType.OR:
                case FilterQueryNodeType.SET:
                    List<string> parts = new List<string>();
                    foreach (FilterQueryNode n in ((FilterQueryNodeMulti)q).Nodes)
                        parts.Add(q.NodeType == FilterQueryNodeType.SET ? MakeQuerySQL(n, dateMaker) : "(" + MakeQuerySQL(n, dateMaker) + ")");
                    return String.Join(q.NodeType == FilterQueryNodeType.SET ? ", " : " " + q.NodeType + " ", parts.ToArray());
                case FilterQueryNodeType.Field:
                    FilterQueryNodeField f = (FilterQueryNodeField)q;
                    // A field prints as Prefix.Value when a prefix is set, e.g. "c.name", else as
                    // the bare value.
                    return String.IsNullOrEmpty(f.Prefix) ? "" + f.Value : f.Prefix + "." + f.Value;
                case FilterQueryNodeType.String:
                    return "'" + ("" + q.Value).Replace("'", "''") + "'";
                case FilterQueryNodeType.Date:
                    // Only a DateTime value goes through dateMaker; any other date value is
                    // written as a quoted string.
                    return q.Value is DateTime ? dateMaker((DateTime)q.Value) : "'" + ("" + q.Value).Replace("'", "''") + "'";
                case FilterQueryNodeType.Number:
                case FilterQueryNodeType.Null:
                    // Numbers and Null print their Value as is, without quotes.
                    return "" + q.Value;
            }
            // Any node type not handled above must be a binary node, or this cast throws.
            FilterQueryNodeBinary b = (FilterQueryNodeBinary)q;
            string left = MakeQuerySQL(b.Op1, dateMaker);
            switch (q.NodeType)
            {
                case FilterQueryNodeType.IsNull: return left + " IS NULL";
                case FilterQueryNodeType.IsNotNull: return left + " IS NOT NULL";
                // Starts with value "ab" gives "LIKE 'ab%'". The pattern is built by Like rather
                // than MakeQuerySQL, so dateMaker is not used.
                case FilterQueryNodeType.Starts: return left + " LIKE " + Like("", b.Op2, "%");
                case FilterQueryNodeType.Ends: return left + " LIKE " + Like("%", b.Op2, "");
                case FilterQueryNodeType.Contains: return left + " LIKE " + Like("%", b.Op2, "%");
                case FilterQueryNodeType.In: return left + " IN (" + MakeQuerySQL(b.Op2, dateMaker) + ")";
                case FilterQueryNodeType.NotIn: return left + " NOT IN (" + MakeQuerySQL(b.Op2, dateMaker) + ")";
            }
            // Any node type reaching here that is not listed prints as "<=".
            string op = q.NodeType == FilterQueryNodeType.Equals ? "=" : q.NodeType == FilterQueryNodeType.NotEquals ? "<>"
                : q.NodeType == FilterQueryNodeType.GT ? ">" : q.NodeType == FilterQueryNodeType.LT ? "<"
                : q.NodeType == FilterQueryNodeType.GTE ? ">=" : "<=";
            return left + " " + op + " " + MakeQuerySQL(b.Op2, dateMaker);
        }

        private static string Like(string before, FilterQueryNode value, string after)
        {
            // For example, before "%", value O'Brien and after "%" give '%O''Brien%'.
            return "'" + before + ("" + value.Value).Replace("'", "''") + after + "'";
        }
    }
}
