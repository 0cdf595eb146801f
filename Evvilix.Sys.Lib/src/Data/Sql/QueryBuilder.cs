/*
 * Splits a SELECT statement into separate SELECT, FROM, WHERE and ORDER BY buffers, lets callers
 * extend each one, and joins them back with ToString. As columns are added, it records a
 * case-insensitive map from alias, or bare column name, to the full column expression. $name
 * tokens in filter and sort expressions are replaced through that map. AddConditions walks a tree
 * of filter elements, writing parenthesized WHERE text and adding FROM joins and ORDER BY terms,
 * and returns a flat name/value parameter list. Collection-valued parameters become table-variable
 * scripts, kept in a prefix that ToString puts before the SELECT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Collections;
using Evvilix.Sys.Lib.Convert;

namespace Evvilix.Sys.Lib.Data.Sql
{
    [Serializable]
    public class QueryBuilder
    {
        #region Static Values
        /// <summary>
        /// Alternatives go from the fullest form (with WHERE and ORDER BY) to the barest, and
        /// RightToLeft makes the search start from the end of the text. Groups that a match lacks
        /// come back empty, so the corresponding buffers stay empty.
        /// </summary>
        static readonly Regex _queryExtractor = new Regex(@"SELECT\s(?<select>[\s\S]+)\sFROM\s(?<from>[\s\S]+)\sWHERE\s(?<where>[\s\S]+)\sORDER BY\s(?<order>[\s\S]+)|SELECT\s(?<select>[\s\S]+)\sFROM\s(?<from>[\s\S]+)\sORDER BY\s(?<order>[\s\S]+)|SELECT\s(?<select>[\s\S]+)\sFROM\s(?<from>[\s\S]+)\sWHERE\s(?<where>[\s\S]+)|SELECT\s(?<select>[\s\S]+)\sFROM\s(?<from>[\s\S]+)", RegexOptions.Compiled | RegexOptions.RightToLeft);
        /// <summary>
        /// IgnorePatternWhitespace drops the literal space in the pattern. A column is either a
        /// token with one parenthesized part, such as COUNT(x), or any run without spaces and
        /// commas. It may be followed by whitespace, an optional AS and an alias.
        /// </summary>
        static readonly Regex _columnExtractor = new Regex(@"(?<column>([^\s,]+\([^\)]*\)[^\s,]*)|([^\s,]+)) (\s+(AS\s+)?(?<alias>[^\s,]+))?", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase);
        #endregion Static Values

        #region Query Builder members

        [XmlIgnore]
        public StringBuilder Select { get; private set; }
        [XmlIgnore]
        public StringBuilder From { get; private set; }
        [XmlIgnore]
        public StringBuilder Where { get; private set; }
        [XmlIgnore]
        public StringBuilder OrderBy { get; private set; }
        /// <summary>
        /// Placed before the SELECT by ToString; only AddConditions fills it, for collection
        /// parameters.
        /// </summary>
        readonly StringBuilder _prependSql = new StringBuilder();
        /// <summary>
        /// Maps alias or bare column name to the full column expression, ignoring case. A later
        /// column with the same key replaces the earlier entry.
        /// </summary>
        readonly Dictionary<string, string> _columnNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public QueryBuilder()
        {
            Select = new StringBuilder();
            From = new StringBuilder();
            Where = new StringBuilder();
            OrderBy = new StringBuilder();
        }

        /// <summary>
        /// Example: SELECT a.Id, b.Name AS N FROM a WHERE x = 1 gives From "a", Where "x = 1" and
        /// Select "a.Id, b.Name AS [N]", with Id mapped to a.Id and N mapped to b.Name.
        /// </summary>
        public QueryBuilder(string query)
            : this()
        {

            var matches = _queryExtractor.Match(query);

            // get the from an where clause
            From.Append(matches.Groups["from"].Value);
            Where.Append(matches.Groups["where"].Value);
            OrderBy.Append(matches.Groups["order"].Value);

            //get the columns portions
            string substring = matches.Groups["select"].Value;
            MatchCollection columnMatches = _columnExtractor.Matches(substring);

            foreach (Match match in columnMatches)
            {
                this.AddToSelect(match.Groups["column"].Value, match.Groups["alias"].Value);
            }
        }

        /// <summary>
        /// Returns null for a null or unknown alias; the lookup ignores case.
        /// </summary>
        public string GetColumnName(string alias)
        {
            string name = null;
            if (alias != null)
            {
                _columnNames.TryGetValue(alias, out name);
            }
            return name;
        }

        #endregion

        #region Filter And Evaluate

        public void AddFilter(string filter)
        {
            AddFilter(filter, FilterPredicates.And);
        }

        /// <summary>
        /// The connector is written only when WHERE already has text and the predicate is not None.
        /// And wins over Or if both flags are set, and Not follows either one. For example, with
        /// Where "x=1", AddFilter("y=2", Or | Not) gives "x=1 OR NOT y=2".
        /// </summary>
        public void AddFilter(string filter, FilterPredicates predicate)
        {
            if (string.IsNullOrEmpty(filter))
                return;

            if (Where.Length > 0 && predicate != FilterPredicates.None)
            {
                Where.Append(" ");
                if (predicate.HasFlag(FilterPredicates.And))
                {
                    Where.Append("AND ");
                }
                else if (predicate.HasFlag(FilterPredicates.Or))
                {
                    Where.Append("OR ");
                }
                if (predicate.HasFlag(FilterPredicates.Not))
                {
                    Where.Append("NOT ");
                }
            }
            Where.Append(filter.Trim());
        }

        #endregion

        #region Select & From & Where & Order By clause methods

        /// <summary>
        /// Empty columns are ignored. Without an alias, the map key is the text after the last dot
        /// with brackets removed, so [t].[Col] is stored under Col. An alias is trimmed of spaces
        /// and brackets and emitted as AS [alias].
        /// </summary>
        public void AddToSelect(string column, string alias)
        {
            if (!string.IsNullOrEmpty(column))
            {
                column = column.Trim();
                if (alias != null)
                    alias = alias.Trim(' ', '[', ']');
                if (string.IsNullOrEmpty(alias))
                {
                    var len = column.LastIndexOf('.');
                    var colName = column.Substring(len + 1).Trim('[', ']');
                    _columnNames[colName] = column;
                }
                else
                {
                    _columnNames[alias] = column;
                }

                if (Select.Length > 0)
                    Select.Append(", ");
                Select.Append(column);
                if (!string.IsNullOrEmpty(alias))
                {
                    Select.AppendFormat(" AS [{0}]", alias);
                }
            }
        }

        public void AddToFrom(string statement)
        {
            if (!string.IsNullOrEmpty(statement))
            {
                if (From == null)
                    From = new StringBuilder();

                // Each piece is preceded by a space, so join text can follow the table text
                // directly.
                From.Append(' ');
                From.Append(statement);
            }
        }


        /// <summary>
        /// Terms are separated by commas, in call order.
        /// </summary>
        public void AddToOrder(string column, string order)
        {
            if (!string.IsNullOrEmpty(column))
            {
                if (OrderBy == null)
                    OrderBy = new StringBuilder();
                if (OrderBy.Length > 0)
                {
                    OrderBy.Append(',');
                }
                OrderBy.Append(column);
                if (!string.IsNullOrEmpty(column))
                {
                    OrderBy.Append(' ');
                    OrderBy.Append(order);
                }
            }
        }

        public void AddToOrder(string column)
        {
            this.AddToOrder(column, null);
        }

        #endregion

        /// <summary>
        /// Each non-empty part begins on a new line with its keyword. The prefix script, if any,
        /// comes first, followed by a line break.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            if ((_prependSql != null) && (_prependSql.Length > 0))
            {
                builder.Append(_prependSql);
                builder.AppendLine();
            }

            if (Select != null && Select.Length > 0)
            {
                builder.Append("SELECT ");
                builder.Append(Select);
            }

            if (From != null && From.Length > 0)
            {
                builder.Append("\nFROM ");
                builder.Append(From);
            }

            if (Where != null && Where.Length > 0)
            {
                builder.Append("\nWHERE ");
                builder.Append(Where);
            }

            if (OrderBy != null && OrderBy.Length > 0)
            {
                builder.Append("\nORDER BY ");
                builder.Append(OrderBy);
            }

            return builder.ToString();
        }

        public List<object> AddConditions(FilterElements elements)
        {
            var parameters = new List<object>();
            _AddConditions(elements, parameters);
            return parameters;
        }

        /// <summary>
        /// Emits one parenthesized group per FilterElements. The first element that writes WHERE
        /// text has its Predicate set to None, so a group never opens with a connector. This
        /// changes the caller's element objects.
        /// </summary>
        void _AddConditions(FilterElements elements, ICollection<object> parameters)
        {
            if (elements == null || elements.Count == 0)
                return;

            // to remove the empty () in the query
            var beginIndex = Where.Length;
            // The group's own predicate goes before the "(". If no element writes to WHERE,
            // everything from beginIndex is removed again, including that connector.
            AddFilter("(", elements.Predicate);
            var curLength = Where.Length;

            bool isFirst = true;
            foreach (var e in elements)
            {
                #region IFilterElement is FilterElements
                var es = e as FilterElements;
                if (es != null)
                {
                    var lengthBefore = Where.Length;
                    if (isFirst)
                    {
                        es.Predicate = FilterPredicates.None;
                    }
                    _AddConditions(es, parameters);
                    // A nested group that writes nothing leaves isFirst set, so the next element
                    // still opens without a connector.
                    if (Where.Length != lengthBefore)
                        isFirst = false;
                    continue;
                }
                #endregion

                #region IFilterElement is FilterCondition
                var fc = e as FilterCondition;
                if (fc == null)
                {
                    #region IFilterElement is FilterExpression
                    var fe = e as FilterExpression;
                    if (fe != null)
                    {
                        var expression = fe.Expression;
                        // Each $name token is looked up in the column map, so $N becomes b.Name;
                        // an unknown name only loses its $ sign.
                        if (expression.Contains("$"))
                            expression = Regex.Replace(expression, @"\$(?<column>\w+)",
                                _Evaluate, RegexOptions.IgnoreCase);

                        if (isFirst)
                        {
                            fe.Predicate = FilterPredicates.None;
                            isFirst = false;
                        }

                        AddFilter(string.Format("({0})", expression), fe.Predicate);

                        if (fe.ParameterDictionary != null)
                        {
                            foreach (var pair in fe.ParameterDictionary)
                            {
                                var name = "@" + pair.Key;
                                // Collection values are not passed as parameters. They become a
                                // table variable named @key whose script goes into the prefix, so
                                // the expression can refer to @key as a table.
                                if (pair.Value is ICollection)
                                {
                                    _prependSql.AppendLine(
                                        (pair.Value as ICollection).CreateMemoryTableStatement(name));
                                }
                                else
                                {
                                    parameters.Add(name);
                                    parameters.Add(pair.Value);
                                }
                            }
                        }
                        continue;
                    }
                    #endregion
                    #region IFilterElement is JoinExpression
                    var je = e as JoinExpression;
                    if (je != null)
                    {
                        // Join expressions go to FROM and write nothing to WHERE, so they leave
                        // isFirst unchanged.
                        AddToFrom(je.Expression);
                        if (je.ParameterDictionary != null)
                        {
                            foreach (var pair in je.ParameterDictionary)
                            {
                                var name = "@" + pair.Key;
                                if (pair.Value is ICollection)
                                {
                                    _prependSql.AppendLine(
                                        (pair.Value as ICollection).CreateMemoryTableStatement(name));
                                }
                                else
                                {
                                    parameters.Add(name);
                                    parameters.Add(pair.Value);
                                }
                            }
                        }
                        continue;
                    }
                    #endregion
                    #region IFilterElement is SortCondition
                    var sortCondition = e as SortCondition;
                    if (sortCondition != null)
                    {
                        var expression = sortCondition.Condition;
                        if (expression.Contains("$"))
                            expression = Regex.Replace(expression, @"\$(?<column>\w+)",
                                _Evaluate, RegexOptions.IgnoreCase);
                        else
                            expression = _Evaluate(expression);
                        AddToOrder(expression, sortCondition.Order);
                        continue;
                    }
                    #endregion
                    continue;
                }
                #endregion

                // A name starting with @ is only a parameter: it is added to the list and writes
                // no WHERE text.
                if (fc.Name.StartsWith("@"))
                {
                    parameters.Add(fc.Name);
                    parameters.Add(fc.Value);
                    continue;
                }

                string condition;
                if (string.IsNullOrEmpty(fc.Operator))
                {
                    var columnName = _Evaluate(fc.Name);
                    if (fc.Value == null)
                    {
                        // A null value becomes IS NULL and adds no parameter.
                        condition = string.Format("{0} IS NULL", columnName);
                    }
                    else
                    {
                        var col = fc.Value as ICollection;
                        if (col != null)
                        {
                            #region parameterized IN clause
                            // Collection values are inlined as quoted literals with doubled quotes
                            // rather than passed as parameters; for example, [1, 2] gives col IN
                            // ('1','2'). An empty collection gives IN (NULL).
                            var in_params = string.Join(",",
                                    from object item in col select "'" + item.Convert<string>().Replace("'", "''") + "'");
                            if (string.IsNullOrEmpty(in_params))
                                in_params = "NULL";
                            condition = string.Format("{0} IN ({1})", columnName, in_params);
                            #endregion
                        }
                        else
                        {
                            // Names come from the current list size, which grows by two per
                            // parameter. Names therefore run @P0, @P2, @P4 and stay unique within
                            // one AddConditions call.
                            var paramName = string.Format("@P{0}", parameters.Count);
                            parameters.Add(paramName);
                            parameters.Add(fc.Value);                            
                            condition = string.Format("{0} = {1}", columnName, paramName);
                        }
                    }
                }
                else
                {
                    var paramName = string.Format("@P{0}", parameters.Count);
                    parameters.Add(paramName);
                    parameters.Add(fc.Value);

                    var columnName = _Evaluate(fc.Name);

                    // The operator is copied as given between the mapped column and the parameter;
                    // for example, >= on N gives b.Name >= @P0 when N maps to b.Name.
                    condition = string.Format("{0} {1} {2}", columnName, fc.Operator, paramName);
                }

                if (isFirst)
                {
                    fc.Predicate = FilterPredicates.None;
                    isFirst = false;
                }
                AddFilter(condition, fc.Predicate);
            }

            // Otherwise the group is closed, and None keeps a connector from going before the ")".
            if (curLength == Where.Length)
                Where.Remove(beginIndex, curLength - beginIndex);
            else
                AddFilter(")", FilterPredicates.None);
        }

        /// <summary>
        /// MatchEvaluator for the $name replacements; it maps the captured name through the column
        /// map.
        /// </summary>
        public string _Evaluate(Match m)
        {
            return _Evaluate(m.Groups["column"].Value);
        }

        string _Evaluate(string alias)
        {
            var name = GetColumnName(alias);
            // Falls back to the given text when there is no mapping, so plain column expressions
            // pass through unchanged.
            return string.IsNullOrEmpty(name) ? alias : name;
        }
    }
}
