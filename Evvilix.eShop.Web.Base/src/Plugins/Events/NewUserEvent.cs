/*
 * Event carrying the new user's data object through a get-only property.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class NewUserEvent : IEvvilixEvent
	{
		public NewUserEvent(BaseDataClass newuser)
		{
			NewUser = newuser;
		}

		public BaseDataClass NewUser { get; }
	}
}
