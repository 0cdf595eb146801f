namespace Evvilix.eShop.Web.Base.Plugins
{
    /// <summary>
    /// 主题基类
    /// </summary>
    public abstract class EvvilixTheme : EvvilixPlugin
    {
        /// <summary>
        /// 获取当前主题的名称
        /// </summary>
        public abstract string GetThemeName();
    }
}
