/*
 * Models a filter query as a tree. Leaf nodes hold a field, string, number, date or null marker in
 * Value. Binary nodes hold two operands and a comparison type. Multi nodes hold a list of children
 * marked AND, OR or SET. FilterQueryNodeMultiOp provides Append methods that each create a child,
 * add it to Nodes and return it, so callers can keep building nested levels. SelectType lets a
 * node that is still SET become AND or OR one time. ToString renders the whole tree recursively as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// Leaf nodes come only from the static Create methods, and the other node kinds come from the
    /// subclasses.
    /// </summary>
    public class FilterQueryNode
    {

        protected FilterQueryNode() { }

        /// <summary>
        /// Decides which of the category tests below return true and which branch ToString takes.
        /// </summary>
        public FilterQueryNodeType NodeType
        {
            get;
            set;
        }

        /// <summary>
        /// Holds a string for fields, strings and numbers, and "NULL" for null nodes. A date node
        /// holds a DateTime, or the raw string when parsing failed.
        /// </summary>
        public object Value
        {
            get;
            set;
        }

        public bool IsSingle()
        {
            switch( NodeType )
            {
                case FilterQueryNodeType.Field:
                case FilterQueryNodeType.String:
                case FilterQueryNodeType.Number:
                case FilterQueryNodeType.Date:
                case FilterQueryNodeType.Null:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// IsNull and IsNotNull count as binary, because they are built with the same two-operand
        /// node.
        /// </summary>
        public bool IsBinary()
        {
            switch( NodeType )
            {
                case FilterQueryNodeType.Equals:
                case FilterQueryNodeType.NotEquals:
                case FilterQueryNodeType.In:
                case FilterQueryNodeType.NotIn:
                case FilterQueryNodeType.Starts:
                case FilterQueryNodeType.Ends:
                case FilterQueryNodeType.Contains:
                case FilterQueryNodeType.GT:
                case FilterQueryNodeType.LT:
                case FilterQueryNodeType.GTE:
                case FilterQueryNodeType.LTE:
                case FilterQueryNodeType.IsNull:
                case FilterQueryNodeType.IsNotNull:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// SET is not counted here. IsSet tests for it separately.
        /// </summary>
        public bool IsMulti()
        {
            return NodeType == FilterQueryNodeType.AND || NodeType == FilterQueryNodeType.OR;
        }

        public bool IsSet()
        {
            return NodeType == FilterQueryNodeType.SET;
        }

        /// <summary>
        /// Renders the tree recursively. For example, an AND with children a and b gives
        /// "(a)AND(b)", and an Equals node gives "Field(name)EqualsString(Bob)".
        /// </summary>
        public override string ToString()
        {
            switch( NodeType )
            {
                case FilterQueryNodeType.OR:
                case FilterQueryNodeType.AND:
                case FilterQueryNodeType.SET:
                {
                    string space = "";
                    string res = "";
                    foreach( FilterQueryNode f in ( this as FilterQueryNodeMulti ).Nodes )
                    {
                        res   = res + space + "("+ f + ")";
                        // The separator is empty before the first child and is the enum name after
                        // that, so no operator leads the text.
                        space = "" + NodeType;
                    }
                    return res;
                }
                case FilterQueryNodeType.Equals:
                case FilterQueryNodeType.NotEquals:
                case FilterQueryNodeType.In:
                case FilterQueryNodeType.NotIn:
                case FilterQueryNodeType.Starts:
                case FilterQueryNodeType.Ends:
                case FilterQueryNodeType.Contains:
                case FilterQueryNodeType.GT:
                case FilterQueryNodeType.LT:
                case FilterQueryNodeType.GTE:
                case FilterQueryNodeType.LTE:
                case FilterQueryNodeType.IsNull:
                case FilterQueryNodeType.IsNotNull:
                {
                    FilterQueryNodeBinary n = this as FilterQueryNodeBinary;
                    // Each operand renders through its own ToString, and the enum renders as its
                    // member name.
                    return "" + n.Op1 + NodeType + n.Op2;
                }
                case FilterQueryNodeType.Field:
                case FilterQueryNodeType.String:
                case FilterQueryNodeType.Number:
                case FilterQueryNodeType.Date:
                    return "" + NodeType + "(" + Value + ")";
            }

            // Null nodes and any type not listed above render as the .NET type name.
            return base.ToString();
        }

        public static FilterQueryNode CreateString( string val )
        {
            return new FilterQueryNode() { NodeType = FilterQueryNodeType.String, Value = val };
        }

        public static FilterQueryNode CreateStringEscaped( string val )
        {
            return CreateString( Util.UnescapeSqlString( val ) );
        }

        public static FilterQueryNode CreateNumber( string val )
        {
            // The number is kept as the string it was given, with no parsing.
            return new FilterQueryNode() { NodeType = FilterQueryNodeType.Number, Value = val };
        }

        public static FilterQueryNode CreateDate( DateTime val )
        {
            return new FilterQueryNode() { NodeType = FilterQueryNodeType.Date, Value = val };
        }

        public static FilterQueryNode CreateDate( string val )
        {
            DateTime date = DTUtils.parseSugarDateTime( val );
            // A year before 1900 is treated as a failed parse, and the raw string is stored
            // instead. Consumers must therefore handle both a DateTime and a string in Value.
            if( date.Year >= 1900 ) // valid
            {
                return new FilterQueryNode() { NodeType = FilterQueryNodeType.Date, Value = date };
            }
            return new FilterQueryNode() { NodeType = FilterQueryNodeType.Date, Value = val };
        }

        public static FilterQueryNode CreateNull()
        {
            return new FilterQueryNode() { NodeType = FilterQueryNodeType.Null, Value = "NULL" };
        }

        public static FilterQueryNode CreateField( string name )
        {
            // For example, "a.b" becomes prefix "a" and name "b". "a.b.c" gives three parts, so it
            // keeps prefix null and name "a.b.c". A null name gives one part, so the name passed
            // on stays null.
            string[] names = ( name ?? "" ).Split( '.' );
            if( names.Length == 2 )
            {
                return CreateField( names[0], names[1] );
            }
            return CreateField( null, name );
        }

        public static FilterQueryNode CreateField( string prefix, string name )
        {
            return new FilterQueryNodeField( prefix, name );
        }

        /// <summary>
        /// A single shared static instance. Children appended through it are seen by every user of
        /// EmptyQuery.
        /// </summary>
        public static FilterQueryNodeAnd EmptyQuery = new FilterQueryNodeAnd();
    }

    /// <summary>
    /// A field reference. Value holds the name and Prefix holds the part before the dot, or null.
    /// </summary>
    public class FilterQueryNodeField : FilterQueryNode
    {
        public string Prefix
        {
            get;
            set;
        }

        public FilterQueryNodeField( string prefix, string name )
        {
            NodeType = FilterQueryNodeType.Field;
            Prefix = prefix;
            Value = name;
        }
    }

    /// <summary>
    /// A plain child list that defaults to SET. The In and NotIn methods use it as the list of
    /// values.
    /// </summary>
    public class FilterQueryNodeMulti : FilterQueryNode
    {
        public List<FilterQueryNode> Nodes
        {
            get;
            set;
        }

        public FilterQueryNodeMulti()
        {
            NodeType = FilterQueryNodeType.SET;
            Nodes = new List<FilterQueryNode>();
        }
    }

    public class FilterQueryNodeMultiOp : FilterQueryNodeMulti
    {
        public FilterQueryNodeMultiOp()
        {
            NodeType = FilterQueryNodeType.SET;
            Nodes = new List<FilterQueryNode>();
        }

        /// <summary>
        /// For example, a SET node asked for AND becomes AND and returns true. A later request for
        /// OR returns false and the node stays AND. Asking for the current type always returns
        /// true.
        /// </summary>
        public bool SelectType( FilterQueryNodeType nt )
        {
            if( nt != NodeType )
            {
                if( NodeType == FilterQueryNodeType.SET )
                {
                    NodeType = nt;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The nested node starts as SET, so the caller can later turn it into AND or OR with
        /// SelectType.
        /// </summary>
        public FilterQueryNodeMultiOp AppendMulti()
        {
            FilterQueryNodeMultiOp multi = new FilterQueryNodeMultiOp();
            Nodes.Add( multi );
            return multi;
        }

        public FilterQueryNodeOr AppendOr()
        {
            FilterQueryNodeOr multi = new FilterQueryNodeOr();
            Nodes.Add( multi );
            return multi;
        }

        public FilterQueryNodeAnd AppendAnd()
        {
            FilterQueryNodeAnd multi = new FilterQueryNodeAnd();
            Nodes.Add( multi );
            return multi;
        }

        public FilterQueryNodeBinary AppendEquals( FilterQueryNode left, FilterQueryNode right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.Equals, left, right );
            Nodes.Add( bin );
            return bin;
        }

        public FilterQueryNodeBinary AppendEquals( string fieldName, string value )
        {
            // The field name goes through CreateField, so "t.col" is split into a prefix and a
            // name.
            return AppendEquals( FilterQueryNode.CreateField( fieldName ), FilterQueryNode.CreateString( value ) );
        }

        public FilterQueryNodeBinary AppendEquals( string fieldName, DateTime value )
        {
            return AppendEquals( FilterQueryNode.CreateField( fieldName ), FilterQueryNode.CreateDate( value ) );
        }

        public FilterQueryNodeBinary AppendNotEquals( FilterQueryNode left, FilterQueryNode right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.NotEquals, left, right );
            Nodes.Add( bin );
            return bin;
        }

        public FilterQueryNodeBinary AppendIn( FilterQueryNode left, FilterQueryNodeMulti right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.In, left, right );
            Nodes.Add( bin );
            return bin;
        }

        /// <summary>
        /// Returns the empty value list for the caller to fill in. The In node itself has already
        /// been added.
        /// </summary>
        public FilterQueryNodeMulti AppendIn( FilterQueryNode left )
        {
            FilterQueryNodeMulti multi = new FilterQueryNodeMulti();
            AppendIn( left, multi );
            return multi;
        }

        public FilterQueryNodeBinary AppendNotIn( FilterQueryNode left, FilterQueryNodeMulti right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.NotIn, left, right );
            Nodes.Add( bin );
            return bin;
        }

        public FilterQueryNodeMulti AppendNotIn( FilterQueryNode left )
        {
            FilterQueryNodeMulti multi = new FilterQueryNodeMulti();
            AppendNotIn( left, multi );
            return multi;
        }

        public FilterQueryNodeBinary AppendStarts( FilterQueryNode left, FilterQueryNode right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.Starts, left, right );
            Nodes.Add( bin );
            return bin;
        }

        public FilterQueryNodeBinary AppendEnds( FilterQueryNode left, FilterQueryNode right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.Ends, left, right );
            Nodes.Add( bin );
            return bin;
        }

        public FilterQueryNodeBinary AppendContains( FilterQueryNode left, FilterQueryNode right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.Contains, left, right );
            Nodes.Add( bin );
            return bin;
        }

        /// <summary>
        /// Maps LIKE wildcards to node types. For example, "%%%ab%%" collapses to "%ab%" and
        /// becomes Contains "ab". "ab%" becomes Starts "ab", "%ab" becomes Ends "ab", and "ab" with
        /// no % becomes Contains "ab". Any % between other characters stays literal in the value.
        /// </summary>
        public FilterQueryNodeBinary AppendContainsLike( FilterQueryNode left, string likeValue )
        {
            string result = likeValue.Replace( "%%", "%" );
            // One Replace pass does not match overlapping pairs, so "%%%" becomes "%%". The loop
            // repeats until the text stops changing.
            while( result != likeValue )
            {
                likeValue = result;
                result = likeValue.Replace( "%%", "%" );
            }
            if( likeValue.StartsWith( "%" ) )
            {
                likeValue = likeValue.Substring( 1 );
                // A lone "%" is empty after stripping the first character, so it becomes Ends with
                // "".
                if( likeValue.EndsWith( "%" ) )
                {
                    return AppendContains( left, FilterQueryNode.CreateString( likeValue.Substring( 0, likeValue.Length - 1 ) ) );
                }
                else
                {
                    return AppendEnds( left, FilterQueryNode.CreateString( likeValue ) );
                }
            }
            else
            {
                if( likeValue.EndsWith( "%" ) )
                {
                    return AppendStarts( left, FilterQueryNode.CreateString( likeValue.Substring( 0, likeValue.Length - 1 ) ) );
                }
                else
                {
                    return AppendContains( left, FilterQueryNode.CreateString( likeValue ) );
                }
            }
        }

        public FilterQueryNodeBinary AppendGT( FilterQueryNode left, FilterQueryNode right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.GT, left, right );
            Nodes.Add( bin );
            return bin;
        }

        public FilterQueryNodeBinary AppendGTE( FilterQueryNode left, FilterQueryNode right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.GTE, left, right );
            Nodes.Add( bin );
            return bin;
        }

        public FilterQueryNodeBinary AppendLT( FilterQueryNode left, FilterQueryNode right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.LT, left, right );
            Nodes.Add( bin );
            return bin;
        }

        public FilterQueryNodeBinary AppendLTE( FilterQueryNode left, FilterQueryNode right )
        {
            FilterQueryNodeBinary bin = new FilterQueryNodeBinary( FilterQueryNodeType.LTE, left, right );
            Nodes.Add( bin );
            return bin;
        }
    
    }

    public class FilterQueryNodeBinary : FilterQueryNode
    {
        public FilterQueryNode Op1
        {
            get;
            set;
        }
        public FilterQueryNode Op2
        {
            get;
            set;
        }
        /// <summary>
        /// The constructor does not check that type is a binary kind. ToString and IsBinary depend
        /// on the type that the caller passes in.
        /// </summary>
        public FilterQueryNodeBinary( FilterQueryNodeType type, FilterQueryNode op1, FilterQueryNode op2 )
        {
            NodeType = type;
            Op1 = op1;
            Op2 = op2;
        }
    }

    public class FilterQueryNodeAnd : FilterQueryNodeMultiOp
    {
        public FilterQueryNodeAnd()
        {
            // Runs after the base constructor has set SET, so SelectType accepts only AND from
            // then on.
            NodeType = FilterQueryNodeType.AND;
        }
    }

    public class FilterQueryNodeOr : FilterQueryNodeMultiOp
    {
        public FilterQueryNodeOr()
        {
            // Runs after the base constructor has set SET, so SelectType accepts only OR from then
            // on.
            NodeType = FilterQueryNodeType.OR;
        }
    }
}
