using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
	/// <summary>
	/// A step of the conversion wizard. FormMain registers each step by its Name, shows Header and
	/// Summary in its header panel and calls Navigate twice on each move: on the step being left
	/// with the step to come and ControlState.Inactive (false keeps the current step), then on the
	/// step entered with the step it came from and ControlState.Active.
	/// </summary>
	public class BaseControl : UserControl
	{
		public BaseControl()
		{
			Size = new Size(480, 250);
		}

		/// <summary>
		/// The hosting window; set by FormMain when the step is added.
		/// </summary>
		public FormMain Main { get; set; }

		public string Header { get; protected set; }

		public string Summary { get; protected set; }

		protected Convertor Converter
		{
			get { return Main.Converter; }
		}

		public virtual bool Navigate(BaseControl control, ControlState state)
		{
			return true;
		}

		protected Label AddLabel(string text, int x, int y, int width, int height)
		{
			Label label = new Label();
			label.Location = new Point(x, y);
			label.Size = new Size(width, height);
			label.Text = text;
			Controls.Add(label);
			return label;
		}

		protected TextBox AddTextBox(string name, int x, int y)
		{
			TextBox textBox = new TextBox();
			textBox.Name = name;
			textBox.Location = new Point(x, y);
			textBox.Size = new Size(240, 20);
			Controls.Add(textBox);
			return textBox;
		}

		protected CheckBox AddCheckBox(string name, string text, int x, int y, bool isChecked)
		{
			CheckBox checkBox = new CheckBox();
			checkBox.Name = name;
			checkBox.Text = text;
			checkBox.Location = new Point(x, y);
			checkBox.Size = new Size(300, 20);
			checkBox.Checked = isChecked;
			Controls.Add(checkBox);
			return checkBox;
		}
	}
}
