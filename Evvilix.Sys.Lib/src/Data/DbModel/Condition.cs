/*
 * Holds no members or state; DataBatch serializes it as an element.
 */
namespace Evvilix.Sys.Lib.Data.DbModel
{
    public class Condition
    {
        public Condition()
        {
        }
    }
}
