/*
 * Carries join text with named parameter values for a query. It binds them like a filter
 * expression does but has no predicate of its own.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evvilix.Sys.Lib.Data
{
    [Serializable]
    public class JoinExpression : IFilterElement
    {
        private string m_expression;
        public string Expression
        {
            get { return m_expression; }
            set { m_expression = value; }
        }

        private IDictionary<string, object> m_parameters;
        public IDictionary<string, object> ParameterDictionary { get { return m_parameters; } }

        public JoinExpression() { }

        public JoinExpression(string expression, params object[] parameters)
        {
            if (string.IsNullOrEmpty(expression))
            {
                throw new ArgumentNullException("expression");
            }
            this.m_expression = expression;

            if (parameters == null || parameters.Length == 0)
            {
                return;
            }
            int index = 0;
            // Each distinct @name, matched ignoring case, takes the next unused argument. For "ON
            // a.id=@id AND a.t=@T" with (7), only id is bound because the arguments run out.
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
            if (this.m_parameters == null)
            {
                // Built without a comparer when SetParameter runs first, so lookups are then
                // case-sensitive.
                this.m_parameters = new Dictionary<string, object>();
            }
            // Names given with a leading @ are stored without it, matching the keys the
            // constructor produces.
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
