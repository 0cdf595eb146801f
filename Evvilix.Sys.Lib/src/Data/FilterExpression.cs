/*
 * Holds one filter condition as raw expression text plus named parameter values, and its predicate
 * joins it to neighbouring elements. The constructor binds positional arguments to the @name
 * tokens found in the text, and SetParameter adds or overwrites values later. ToString returns the
 * text unchanged.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Evvilix.Sys.Lib.Data
{
    /// <summary>
    /// 过滤条件中的表达式
    /// </summary>
    [Serializable]
    public class FilterExpression : IFilterElement
    {
        private string m_expression;
        public string Expression { get { return m_expression; } set { m_expression = value; } }
        /// <summary>
        /// Stays null until a parameter is bound, so callers reading ParameterDictionary must allow
        /// for null, for example when the text has no @ tokens.
        /// </summary>
        private IDictionary<string, object> m_parameters;
        public IDictionary<string, object> ParameterDictionary { get { return m_parameters; } }

        private FilterPredicates m_predicate = FilterPredicates.And;
        public FilterPredicates Predicate { get { return m_predicate; } set { m_predicate = value; } }

        public FilterExpression() { }

        public FilterExpression(string expression, params object[] parameters) : this(FilterPredicates.And, expression, parameters) { }
        public FilterExpression(FilterPredicates predicate, string expression, params object[] parameters)
        {
            if (string.IsNullOrEmpty(expression))
            {
                throw new ArgumentNullException("expression");
            }
            this.m_predicate = predicate;
            this.m_expression = expression;

            if (parameters == null || parameters.Length == 0)
            {
                return;
            }
            // Arguments are used in the order names first appear. For "a=@x OR b=@y OR c=@X" with
            // (1, 2), x gets 1 and y gets 2, and the repeated @X takes nothing. Extra arguments
            // are ignored, and names past the supplied count stay unbound.
            int index = 0;
            MatchCollection matchs = Regex.Matches(expression, @"\@(?<column>\w+)", RegexOptions.IgnoreCase);
            foreach (Match match in matchs)
            {
                string col = match.Groups["column"].Value;
                if (this.m_parameters == null)
                {
                    this.m_parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                }
                if (!this.m_parameters.ContainsKey(col) && parameters.Length > index)
                {
                    this.SetParameter(col, parameters[index]);
                    index++;
                }
            }
        }
        public void SetParameter(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            // A dictionary created here compares names case-sensitively, unlike the one the
            // constructor creates.
            if (this.m_parameters == null)
            {
                this.m_parameters = new Dictionary<string, object>();
            }
            // A leading @ is dropped, so "@id" and "id" address the same entry.
            if (name.IndexOf('@') == 0)
            {
                this.m_parameters[name.Substring(1)] = value;
            }
            else
            {
                this.m_parameters[name] = value;
            }
        }

        public override string ToString()
        {
            return m_expression;
        }
    }
}
