/*
 * Values serialized into the page's Clerk('config', …) call; internal setters allow assignment
 * only within this assembly.
 */
namespace Plugin.Clerk.Models
{
    public class JsConfig
    {
        public string key { get; internal set; }
        public bool collect_email { get; internal set; }
        public string lang { get; internal set; }
        public string visitor { get; internal set; }
    }
}
