/*
 * Runs Converter.Prerequisites when shown. On success it enables Next to Convert_Welcome. On an
 * InvalidVersionException it shows the message in red, marks the installation as failed and jumps
 * to Convert_Final.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// First step: checks the installation prerequisites. A failed check ends the wizard on the
	/// final step.
	/// </summary>
	public class Prerequisites : BaseControl
	{
		private readonly Label _Status;

		public Prerequisites()
		{
			Name = "Prerequisites";
			Header = "Checking prerequisites";
			Summary = "The wizard checks that this computer can run the conversion.";
			_Status = AddLabel(string.Empty, 16, 16, 448, 60);
		}

		public override bool Navigate(BaseControl control, ControlState state)
		{
			if (state == ControlState.Active)
			{
				Main.SetPreviousControl((BaseControl) null, null);
				try
				{
					// Only InvalidVersionException is caught here; any other exception from the
					// check leaves this method.
					Converter.Prerequisites();
					_Status.ForeColor = SystemColors.ControlText;
					_Status.Text = "All prerequisites are met.\n\nClick Next to continue.";
					Main.SetNextControl("Convert_Welcome");
				}
				catch (InvalidVersionException ex)
				{
					_Status.ForeColor = Color.Red;
					_Status.Text = ex.Message;
					Main.InstallationCompleted(false, true);
					Main.SetCurrentControl("Convert_Final");
				}
			}
			return true;
		}
	}
}
