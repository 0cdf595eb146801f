/*
 * Final wizard step. Each time it becomes active it clears both navigation targets. It then shows
 * the converter's status text when the main form reports FinishedOk, and otherwise a fixed message
 * pointing to the log.
 */
namespace Evvilix.Installation
{
	/// <summary>
	/// Last step: tells how the conversion ended. FormMain has already turned Cancel into Finish.
	/// </summary>
	public class Convert_Final : BaseControl
	{
		private readonly System.Windows.Forms.Label _Result;

		public Convert_Final()
		{
			Name = "Convert_Final";
			Header = "Conversion completed";
			Summary = "Click Finish to close the wizard.";
			_Result = AddLabel(string.Empty, 16, 16, 448, 120);
		}

		public override bool Navigate(BaseControl control, ControlState state)
		{
			if (state == ControlState.Active)
			{
				// Passing null for both steps leaves nothing to move back or forward to.
				Main.SetPreviousControl((BaseControl) null, null);
				Main.SetNextControl((BaseControl) null, null);
				_Result.Text = Main.InstallState == InstallState.FinishedOk
					? Converter.InstallStatus
					: "The conversion did not complete. Click View Details to see the log.";
			}
			return true;
		}
	}
}
