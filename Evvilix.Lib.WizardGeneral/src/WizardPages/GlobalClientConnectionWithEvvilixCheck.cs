/*
 * Variant of the connection page that skips the existing-eShop check and, when shown, enables the
 * company, login and password inputs that are still blank.
 */
using System;
using Evvilix.Lib.WizardGeneral.WizardPages;
using System.Windows.Forms;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	public class GlobalClientConnectionWithEvvilixCheck : GlobalClientConnection
	{
		public override void InitializeComponents()
		{
			btnNext.Enabled = m_fTestedSuccessfully;
			m_fCheckForExistingClient = false;
			cboGlobalServerName.Focus();

			// The combo is also enabled when a fetched item is selected; free text with no
			// selected item leaves its state unchanged.
			if (String.IsNullOrWhiteSpace(cboCompanyName.Text)  || cboCompanyName.SelectedIndex > -1)
			{
				cboCompanyName.Enabled = true;
			}

			if (String.IsNullOrWhiteSpace(txtGlobalLogin.Text))
			{
				txtGlobalLogin.Enabled = true;
			}

			if (String.IsNullOrWhiteSpace(txtGlobalPassword.Text))
			{
				txtGlobalPassword.Enabled = true;
			}


		}
	}
}
