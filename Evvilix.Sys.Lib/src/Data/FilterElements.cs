/*
 * Groups filter elements under one FilterPredicates value; because the group is itself an
 * IFilterElement, it can nest inside another group to build compound conditions.
 */
using System;
using System.Collections.Generic;

namespace Evvilix.Sys.Lib.Data
{
    /// <summary>
    /// 分组,组合过滤条件
    /// </summary>
    [Serializable]
    public class FilterElements : List<IFilterElement>, IFilterElement
    {
        /// <summary>
        /// A new group uses And unless a predicate is passed to the constructor.
        /// </summary>
        private FilterPredicates m_predicate = FilterPredicates.And;
        public FilterPredicates Predicate { get { return m_predicate; } set { m_predicate = value; } }
        public FilterElements() { }

        public FilterElements(params IFilterElement[] elements) : base(elements) { }
        public FilterElements(FilterPredicates predicate, params IFilterElement[] elements)
            : base(elements)
        {
            this.m_predicate = predicate;
        }
    }
}
