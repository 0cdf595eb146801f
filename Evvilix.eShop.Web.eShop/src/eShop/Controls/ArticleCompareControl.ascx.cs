namespace Evvilix.eShop.Web.eShop.Controls
{
    /// <summary>
    /// CheckBoxMode is a plain flag set from markup.
    /// </summary>
    public class ArticleCompareControl : BaseControl
    {
        /// <summary>
        /// The a value of CheckBoxMode
        /// </summary>
        public bool CheckBoxMode
        {
            get;
            set;
        }
    }
}
