/*
 * Wizard page that asks which Galbemex system the eShop is for and reports the answer through
 * BusinessChosen. Through its IWizardPage members, a caller can replace the header and description
 * text and supply navigation buttons and a connection client. Next must be assigned before
 * InitializeComponents runs, which enables that button and focuses the Business option.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Evvilix.Lib.WizardGeneral.WizardPages;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	public class ChooseBusinessOrGlobal : System.Windows.Forms.UserControl, IWizardPage
	{
		private System.Windows.Forms.RadioButton rdGlobal;
		private System.Windows.Forms.RadioButton rdBusines;
		private System.Windows.Forms.Label lblConnectionType;
		/// <summary>
		/// The designer code never creates this button, so it stays null until a caller assigns it
		/// through Next.
		/// </summary>
		private System.Windows.Forms.Button btnNext;
		private FusionConnectionClient m_FusionClient = null;

		private string TXT_DESCRIPTION = "Which Galbemex system would you like to create an eShop for?";
		private string TXT_HEADER = "Select Galbemex System";

		private readonly System.ComponentModel.Container components = null;

		public ChooseBusinessOrGlobal()
		{
			InitializeComponent();
		}

		/// <summary>
		/// This is true by default because the designer checks the Business button. The two radio
		/// buttons share one container, so false means Global is selected.
		/// </summary>
		public bool BusinessChosen
		{
			get
			{
				return rdBusines.Checked;
			}
		}

		#region IWizardPage
		public string Header
		{
			get
			{
				return TXT_HEADER;
			}
			set
			{
				TXT_HEADER = value;
			}
		}
		public string Description
		{
			get
			{
				return TXT_DESCRIPTION;
			}
			set
			{
				TXT_DESCRIPTION = value;
			}
		}
		public object ObjectData
		{
			get
			{
				return m_FusionClient;
			}
			set
			{
				// The as cast stores null, rather than throwing, for any value that is not a
				// FusionConnectionClient.
				m_FusionClient = value as FusionConnectionClient;
			}
		}
		public Button Next
		{
			get
			{
				return btnNext;
			}
			set
			{
				btnNext = value;
			}
		}
		public Button Finish
		{
			get;
			set;
		}
		public Button Back
		{
			get;
			set;
		}
		public Button Cancel
		{
			get;
			set;
		}
		/// <summary>
		/// This throws NullReferenceException if Next has not been assigned first.
		/// </summary>
		public void InitializeComponents()
		{
			btnNext.Enabled = true;
			rdBusines.Focus();
		}
		#endregion IWizardPage

		#region Components Designer Generated Code
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.rdGlobal = new System.Windows.Forms.RadioButton();
            this.lblConnectionType = new System.Windows.Forms.Label();
            this.rdBusines = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // rdGlobal
            // 
            this.rdGlobal.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rdGlobal.Location = new System.Drawing.Point(154, 48);
            this.rdGlobal.Name = "rdGlobal";
            this.rdGlobal.Size = new System.Drawing.Size(104, 16);
            this.rdGlobal.TabIndex = 11;
            this.rdGlobal.Text = "Galbemex Global";
            // 
            // lblConnectionType
            // 
            this.lblConnectionType.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblConnectionType.Location = new System.Drawing.Point(18, 16);
            this.lblConnectionType.Name = "lblConnectionType";
            this.lblConnectionType.Size = new System.Drawing.Size(112, 16);
            this.lblConnectionType.TabIndex = 12;
            this.lblConnectionType.Text = "Galbemex System:";
            // 
            // rdBusines
            // 
            this.rdBusines.Checked = true;
            this.rdBusines.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rdBusines.Location = new System.Drawing.Point(154, 16);
            this.rdBusines.Name = "rdBusines";
            this.rdBusines.Size = new System.Drawing.Size(104, 16);
            this.rdBusines.TabIndex = 10;
            this.rdBusines.TabStop = true;
            this.rdBusines.Text = "Galbemex Business";
            // 
            // ChooseBusinessOrGlobal
            // 
            this.Controls.Add(this.rdGlobal);
            this.Controls.Add(this.lblConnectionType);
            this.Controls.Add(this.rdBusines);
            this.Name = "ChooseBusinessOrGlobal";
            this.Size = new System.Drawing.Size(480, 240);
            this.ResumeLayout(false);

		}


		#endregion Components Designer Generated Code
	}
}
