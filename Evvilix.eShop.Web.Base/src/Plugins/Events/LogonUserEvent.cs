namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	/// <summary>
	/// The setters are internal, so only this assembly can fill in the logon details.
	/// </summary>
	public class LogonUserEvent : IEvvilixEvent
	{
		/// <summary>
		/// true is logged on is a guest false otherwise
		/// </summary>
		public bool IsGuest { get; internal set; }

		public string UserId { get; internal set; }

	}
}
