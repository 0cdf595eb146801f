using Evvilix.Lib.WizardGeneral.WizardPages;
using System.Collections;

namespace Evvilix.Lib.WizardGeneral.Wizards
{
	/// <summary>
	/// This wizard connects to the server and uploads a file to it.
	/// Uses 2 custom-build pages, ConnectToFusion and FileUpload.
	/// </summary>
	public class FileUploadWizard : IWizard
	{
		readonly ConnectToFusion m_ConnectToFusion = new ConnectToFusion();
		readonly WizardPages.FileUpload m_FileUpload = new FileUpload();

		readonly ArrayList m_arrPages= new ArrayList();
		public FileUploadWizard()
		{
			m_arrPages.Add(m_ConnectToFusion);
			m_arrPages.Add(m_FileUpload);
		}

		#region IWizard Members

		public object[] Pages
		{
			get
			{
				return m_arrPages.ToArray();
			}
			set
			{
				;
			}
		}

		public void InterAct(IWizardPage OldPage, IWizardPage NewPage)
		{
			// Reference comparison: the hand-off runs only when leaving the connect page, passing
			// the logged-on client and its user to the upload page.
			if(OldPage == (IWizardPage)this.m_ConnectToFusion)
			{
				FusionConnectionClient client = m_ConnectToFusion.ObjectData as FusionConnectionClient;
				this.m_FileUpload.ObjectData = client;
				// Assumes the connect page stored a FusionConnectionClient with a config;
				// otherwise this dereferences null.
				this.m_FileUpload.CurrentUser = client.m_fusionConnectionConfig.User;
			}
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
				return null;
			}
		}

		/// <summary>
		/// Always false and not settable, so this wizard never makes the host rebuild its pages.
		/// </summary>
		public bool ReloadPages
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		#endregion
	}
}
