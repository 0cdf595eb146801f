using System.Collections;
using Evvilix.Lib.WizardGeneral.WizardPages;

namespace Evvilix.Lib.WizardGeneral.Wizards
{
	/// <summary>
	/// This wizard changes the password on the Fusion Application Server
	/// </summary>
	public class ChangePasswordWizard : IWizard
	{
		ArrayList pages = new ArrayList();
		readonly ConnectToFusion m_Connect = new ConnectToFusion();
		readonly ChangePasswordOnFusion m_ChangePwd = new ChangePasswordOnFusion();

		public ChangePasswordWizard()
		{
			this.pages.Add(m_Connect);
			this.pages.Add(this.m_ChangePwd);
		}

		#region IWizard Members

		/// <summary>
		/// The page list is fixed at construction; the setter ignores assignments.
		/// </summary>
		public object[] Pages
		{
			get
			{
				return pages.ToArray();
			}
			set
			{
				
			}
		}

		/// <summary>
		/// No hand-off between pages here; the host's own ObjectData passing carries the connection
		/// forward.
		/// </summary>
		public void InterAct(IWizardPage OldPage, IWizardPage NewPage)
		{
			return;
		}

		public IWizard ParentWizard
		{
			get;
			set;
		}

		public string WindowTitle
		{
			get
			{
				return "Change password on Evvilix Application Server Wizard";
			}
		}

		public bool ReloadPages
		{
			get;
			set;
		}

		#endregion
	}
}
