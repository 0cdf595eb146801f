/*
 * Contract for one wizard page: header and description text, an untyped data object, and its four
 * navigation buttons.
 */
using System;
using System.Windows.Forms;

namespace Evvilix.Lib.WizardGeneral
{
	public interface IWizardPage
	{
		String Header { get; set; }
		String Description { get; set; }
		Object ObjectData { get; set; }

		Button Next { get; set; }
		Button Finish { get; set; }
		Button Back { get; set; }
		Button Cancel { get; set; }

		void InitializeComponents();
	}
}
