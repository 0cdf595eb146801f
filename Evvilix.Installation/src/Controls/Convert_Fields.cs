/*
 * Wizard step that loads the WebUser column flags from Converter into two check boxes when it is
 * shown. When it is left, it writes the checked flags back, and it refuses to go forward to
 * Convert_Progress when no box is checked.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// Chooses the WebUser columns to copy. Next starts the conversion.
	/// </summary>
	public class Convert_Fields : BaseControl
	{
		private readonly CheckBox _LoginId;
		private readonly CheckBox _Password;
		private readonly Label _Status;

		public Convert_Fields()
		{
			Name = "Convert_Fields";
			Header = "Fields to convert";
			Summary = "Choose what to copy to the destination web users.";
			_LoginId = AddCheckBox("LoginId", "Login id", 16, 16, true);
			_Password = AddCheckBox("Password", "Password", 16, 44, true);
			_Status = AddLabel(string.Empty, 16, 80, 448, 40);
			_Status.ForeColor = Color.Red;
		}

		public override bool Navigate(BaseControl control, ControlState state)
		{
			if (state == ControlState.Active)
			{
				// Each box mirrors one flag bit, so LoginId|Password checks both boxes and None
				// checks neither.
				_LoginId.Checked = (Converter.WebUserColumns & WebUserColumns.LoginId) == WebUserColumns.LoginId;
				_Password.Checked = (Converter.WebUserColumns & WebUserColumns.Password) == WebUserColumns.Password;
				Main.SetPreviousControl("Convert_Destination");
				Main.SetNextControl("Convert_Progress", "Convert");
				return true;
			}
			WebUserColumns columns = (_LoginId.Checked ? WebUserColumns.LoginId : WebUserColumns.None) |
			                         (_Password.Checked ? WebUserColumns.Password : WebUserColumns.None);
			// Only the forward move is blocked. Going back stores None when nothing is checked, so
			// the stored flags always match the boxes.
			if (control != null && control.Name == "Convert_Progress" && columns == WebUserColumns.None)
			{
				_Status.Text = "Choose at least one field.";
				return false;
			}
			_Status.Text = string.Empty;
			Converter.WebUserColumns = columns;
			return true;
		}
	}
}
