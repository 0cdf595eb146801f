/*
 * Holds one serializable filter condition: a field name, a comparison operator, a value to compare
 * and the predicate that combines it with other conditions in a filter expression.
 */
using System;

namespace Evvilix.Sys.Lib.Data
{
    [Serializable]
    public class FilterCondition : IFilterElement
    {
        /// <summary>
        /// Name field in database.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Operator of comparison for value and field.
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Value of the field to compare.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Predicate for combination conditions in filter expression.
        /// </summary>
        public FilterPredicates Predicate { get; set; }

        /// <summary>
        /// The shorter constructors default the predicate to And and leave Operator null when none
        /// is given.
        /// </summary>
        public FilterCondition(string name, object value)
            : this(FilterPredicates.And, name, null, value)
        {
        }

        public FilterCondition(FilterPredicates predicate, string name, object value)
            : this(predicate, name, null, value)
        {
        }

        /// <summary>
        /// Intialize filter condition. 
        /// </summary>
        public FilterCondition(string name, string oper, object value)
            : this(FilterPredicates.And, name, oper, value)
        { }

        /// <summary>
        /// Intialize filter condition.
        /// </summary>
        public FilterCondition(FilterPredicates predicate, string name, string oper, object value)
        {
            // A null or empty name throws ArgumentNullException; the operator and value are stored
            // without checks, nulls included.
            if (string.IsNullOrEmpty(name))
            { throw new ArgumentNullException("name"); }
            this.Name = name;
            this.Operator = oper;
            this.Value = value;
            this.Predicate = predicate;
        }
    }
}
