/*
 * Contract for a wizard: its pages, a parent wizard, window title, reload flag, and a hook taking
 * old and new pages.
 */
using System;
using System.Windows.Forms;

namespace Evvilix.Lib.WizardGeneral
{
	public interface IWizard
	{
		Object[] Pages { get; set; }
		IWizard ParentWizard { get; set; }
		String WindowTitle { get; }
		Boolean ReloadPages { get; set; }
		void InterAct(IWizardPage OldPage, IWizardPage NewPage);
	}
}
