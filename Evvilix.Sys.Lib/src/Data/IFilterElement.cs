namespace Evvilix.Sys.Lib.Data
{
    /// <summary>
    /// An element of a filter: a condition, an expression, a join, a sort or a group of these (FilterElements).
    /// </summary>
    public interface IFilterElement
    {
    }
}
