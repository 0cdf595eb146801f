/*
 * Variant of the database page that, after the base setup, moves focus to the Next button when one
 * is assigned.
 */
using System.Windows.Forms;

using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	public class GlobalDatabaseWithEvvilixCheck : GlobalDatabase
	{
		#region IWizardPage Members
		public override void InitializeComponents()
		{
			base.InitializeComponents();
			if(btnNext != null)
				btnNext.Focus();
		}
		#endregion
	}
}
