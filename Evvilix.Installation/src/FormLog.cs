/*
 * Dialog that shows log text, set through Content, in a read-only, unwrapped, monospace text box
 * with a Close button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// Shows the conversion log.
	/// </summary>
	public class FormLog : Form
	{
		private readonly TextBox _Text;

		public FormLog()
		{
			_Text = new TextBox {Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 8.25F)};
			Button close = new Button {Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom};
			Controls.Add(_Text);
			Controls.Add(close);
			// The single button is both the accept and the cancel button, so Enter and Escape both
			// close the dialog with OK.
			AcceptButton = close;
			CancelButton = close;
			ClientSize = new Size(560, 360);
			StartPosition = FormStartPosition.CenterParent;
			Text = "Evvilix Conversion Wizard - Log";
		}

		public string Content
		{
			get { return _Text.Text; }
			set { _Text.Text = value; }
		}
	}
}
