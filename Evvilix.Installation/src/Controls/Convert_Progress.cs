/*
 * Starts the conversion on a background thread when shown and copies Converter's progress and
 * status into the bar and the label. When the conversion ends it moves to Convert_Summary, or,
 * after logging and discarding a failed conversion, to Convert_Final.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// Runs the conversion on a worker thread, shows its progress and moves on to the summary, or
	/// to the final step when the conversion throws.
	/// </summary>
	public class Convert_Progress : BaseControl
	{
		private readonly ProgressBar _Progress;
		private readonly Label _Status;

		public Convert_Progress()
		{
			Name = "Convert_Progress";
			Header = "Converting";
			Summary = "The web user logins are being copied. Please wait.";
			_Progress = new ProgressBar();
			_Progress.Location = new System.Drawing.Point(16, 16);
			_Progress.Size = new System.Drawing.Size(448, 24);
			_Progress.Minimum = 0;
			_Progress.Maximum = 100;
			Controls.Add(_Progress);
			_Status = AddLabel(string.Empty, 16, 48, 448, 60);
		}

		public override bool Navigate(BaseControl control, ControlState state)
		{
			if (state == ControlState.Active)
			{
				// Both navigation buttons are cleared so the user cannot leave while the
				// conversion runs.
				Main.SetPreviousControl((BaseControl) null, null);
				Main.SetNextControl((BaseControl) null, null);
				_Progress.Value = 0;
				// Subscribed before the thread starts so that no status change is missed. _Convert
				// removes it in its finally block, so each run adds the handler only once.
				Converter.StatusChanged += _StatusChanged;
				new Thread(_Convert) {IsBackground = true}.Start();
			}
			return true;
		}

		private void _Convert()
		{
			string next = "Convert_Summary";
			try
			{
				Converter.BeginConvert();
			}
			catch (Exception ex)
			{
				Converter.LogException("Conversion failed.", ex);
				Converter.DiscardConvert();
				Invoke(new Action(() => Main.InstallationCompleted(false, true)));
				next = "Convert_Final";
			}
			finally
			{
				Converter.StatusChanged -= _StatusChanged;
			}
			Main.SetCurrentControl(next);
		}

		private void _StatusChanged(object sender, EventArgs e)
		{
			// BeginInvoke moves the update onto the UI thread without blocking the worker. The
			// values are read when the update runs, not when the event fired.
			BeginInvoke(new Action(() =>
			{
				_Progress.Value = Converter.InstallProgress;
				_Status.Text = Converter.InstallStatus;
			}));
		}
	}
}
