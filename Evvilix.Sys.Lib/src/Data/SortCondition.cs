/*
 * Describes one sort key as condition text plus an order string, carried alongside filters as an
 * IFilterElement.
 */
using System;

namespace Evvilix.Sys.Lib.Data
{
    /// <summary>
    /// 排序用的条件
    /// </summary>
    [Serializable]
    public class SortCondition : IFilterElement
    {
        /// <summary>
        /// 排列条件
        /// </summary>
        public string Condition { get; set; }

        /// <summary>
        /// asc 从小到大 desc
        /// </summary>
        public string Order { get; set; }

        public SortCondition() { }

        public SortCondition(string condition, string order)
        {
            this.Condition = condition;
            this.Order = order;
        }

        /// <summary>
        /// Leaves Order null when only the condition is given.
        /// </summary>
        public SortCondition(string condition) : this(condition, null) { }

    }
}
