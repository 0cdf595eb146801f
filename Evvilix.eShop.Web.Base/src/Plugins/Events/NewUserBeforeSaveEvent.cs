/*
 * Event carrying the new user's data object, fixed at construction.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class NewUserBeforeSaveEvent : IEvvilixEvent
	{
		public NewUserBeforeSaveEvent(BaseDataClass newuser)
		{
			NewUser = newuser;
		}

		public BaseDataClass NewUser { get; }
	}
}
