/*
 * Collects the source server, database and credentials, and lets the wizard move forward only
 * after the values pass a connection test through Converter. The previous step, the next step and
 * the test are virtual, so a derived class can replace them while keeping the same form and
 * checks.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// The database the logins are read from. Moving on requires a successful connection test.
	/// </summary>
	public class Convert_Source : BaseControl
	{
		protected readonly TextBox _Server;
		protected readonly TextBox _Database;
		protected readonly CheckBox _Integrated;
		protected readonly TextBox _Username;
		protected readonly TextBox _Password;
		protected readonly Label _Status;

		public Convert_Source()
		{
			Name = "Convert_Source";
			Header = "Source database";
			Summary = "The database holding the web user logins to convert.";
			AddLabel("Server:", 16, 19, 140, 16);
			_Server = AddTextBox("Server", 160, 16);
			AddLabel("Database:", 16, 47, 140, 16);
			_Database = AddTextBox("Database", 160, 44);
			_Integrated = AddCheckBox("Integrated", "Use Windows authentication", 160, 72, true);
			AddLabel("User name:", 16, 103, 140, 16);
			_Username = AddTextBox("Username", 160, 100);
			AddLabel("Password:", 16, 131, 140, 16);
			_Password = AddTextBox("Password", 160, 128);
			_Password.PasswordChar = '*';
			_Status = AddLabel(string.Empty, 16, 164, 448, 60);
			// User name and password can only be edited without Windows authentication. The next
			// line sets the initial state to match the box, which starts checked.
			_Integrated.CheckedChanged += (sender, e) => _Username.Enabled = _Password.Enabled = !_Integrated.Checked;
			_Username.Enabled = _Password.Enabled = false;
		}

		protected virtual string PreviousControl
		{
			get { return "Convert_Welcome"; }
		}

		protected virtual string NextControl
		{
			get { return "Convert_Destination"; }
		}

		public override bool Navigate(BaseControl control, ControlState state)
		{
			if (state == ControlState.Active)
			{
				Main.SetPreviousControl(PreviousControl);
				Main.SetNextControl(NextControl);
				return true;
			}
			// Going back needs no test.
			if (control == null || control.Name != NextControl)
			{
				return true;
			}
			// The password may be empty. Every other value is trimmed both for this check and for
			// the test.
			if (_Server.Text.Trim().Length == 0 || _Database.Text.Trim().Length == 0 ||
			    (!_Integrated.Checked && _Username.Text.Trim().Length == 0))
			{
				ShowStatus("Fill in the server, the database and, without Windows authentication, the user name.", false);
				return false;
			}
			// The test runs on the UI thread, so the wait cursor shows while the window is
			// blocked.
			Cursor = Cursors.WaitCursor;
			bool ok = Test(_Server.Text.Trim(), _Database.Text.Trim(), _Integrated.Checked, _Username.Text.Trim(), _Password.Text);
			Cursor = Cursors.Default;
			// Shows whatever InstallStatus holds after the test, in green on success and red on
			// failure.
			ShowStatus(Converter.InstallStatus, ok);
			return ok;
		}

		/// <summary>
		/// Hands the values to the converter and tests the connection.
		/// </summary>
		protected virtual bool Test(string server, string database, bool integrated, string username, string password)
		{
			// The values stay stored on Converter even when the test fails.
			Converter.SrcServer = server;
			Converter.SrcDatabase = database;
			Converter.SrcIntegrated = integrated;
			Converter.SrcUsername = username;
			Converter.SrcPassword = password;
			return Converter.TestSourceConnection();
		}

		protected void ShowStatus(string text, bool ok)
		{
			_Status.ForeColor = ok ? Color.Green : Color.Red;
			_Status.Text = text;
		}
	}
}
