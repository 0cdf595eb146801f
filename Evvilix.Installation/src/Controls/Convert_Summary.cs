/*
 * Wizard step that shows the conversion result and settles its outcome. On entry it displays the
 * converter's status, removes the Back target and points Next, labelled Finish, at the final step.
 * On any other call it commits or discards the pending changes according to the chosen radio
 * button, then reports the outcome to the main form.
 */
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// Shows the result of the conversion and commits or discards its transaction on Finish.
	/// </summary>
	public class Convert_Summary : BaseControl
	{
		private readonly Label _Result;
		private readonly RadioButton _Commit;
		private readonly RadioButton _Discard;

		public Convert_Summary()
		{
			Name = "Convert_Summary";
			Header = "Conversion summary";
			Summary = "Commit the converted logins, or discard them.";
			_Result = AddLabel(string.Empty, 16, 16, 448, 60);
			_Commit = new RadioButton {Name = "Commit", Text = "Commit the changes", Location = new System.Drawing.Point(16, 84), Size = new System.Drawing.Size(300, 20), Checked = true};
			_Discard = new RadioButton {Name = "Discard", Text = "Discard the changes", Location = new System.Drawing.Point(16, 108), Size = new System.Drawing.Size(300, 20)};
			Controls.Add(_Commit);
			Controls.Add(_Discard);
		}

		public override bool Navigate(BaseControl control, ControlState state)
		{
			if (state == ControlState.Active)
			{
				_Result.Text = Converter.InstallStatus;
				Main.SetPreviousControl((BaseControl) null, null);
				Main.SetNextControl("Convert_Final", "Finish");
				return true;
			}
			// Discarding always counts as success, so failure is reported only after a commit
			// whose status text differs from the expected one.
			bool success = true;
			if (_Commit.Checked)
			{
				Converter.CommitConvert();
				// CommitConvert only logs a failure; its status tells whether the commit went through.
				success = Converter.InstallStatus == "Changes committed.";
			}
			else
			{
				Converter.DiscardConvert();
			}
			Main.InstallationCompleted(success, true);
			return true;
		}
	}
}
