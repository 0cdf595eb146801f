/*
 * First conversion step, showing a fixed explanation. It has no previous step and always lets the
 * wizard move on to Convert_Source.
 */
namespace Evvilix.Installation
{
	public class Convert_Welcome : BaseControl
	{
		public Convert_Welcome()
		{
			Name = "Convert_Welcome";
			Header = "Welcome to Evvilix Conversion Wizard";
			Summary = "Converts the web user logins of an existing database.";
			AddLabel("This wizard copies the login id and the password of every web user in the source database " +
			         "to the web user with the same actor number in the destination database.\n\n" +
			         "All changes are made in one transaction, which you commit or discard when the conversion is done.\n\n" +
			         "Click Next to continue.", 16, 16, 448, 200);
		}

		public override bool Navigate(BaseControl control, ControlState state)
		{
			if (state == ControlState.Active)
			{
				Main.SetPreviousControl((BaseControl) null, null);
				Main.SetNextControl("Convert_Source");
			}
			// Leaving never needs a check, so every navigation is allowed.
			return true;
		}
	}
}
