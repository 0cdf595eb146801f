using Evvilix.Sys.Lib;
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Evvilix.Lib.WizardGeneral
{
	/// <summary>
	/// Wizard host form: shows the pages of an IWizard one step at a time, steps into sub-wizards
	/// page by page and colors a marker bar in the header for progress.
	/// </summary>
	public class frmGenericWizard : System.Windows.Forms.Form	
	{
		#region Members
		private readonly IWizard m_CurrentWizard = null;
		int m_CurrentSubWizPos = 0;
		FusionConnectionClient m_FusionClient;
		IWizardPage m_OldPage;
		bool m_fSubWizardShown;
		/// <summary>
		/// Held per form; _LoadData and _RefreshPages overwrite it with the page count of this
		/// form.
		/// </summary>
		private int NUMBER_OF_STEPS = 7;

		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnFinish;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Label lblHeader;
		private System.Windows.Forms.Panel pnlHeader;
		private System.Windows.Forms.Panel pnlPages;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Panel panel2;
		private System.ComponentModel.Container components = null;

		private readonly Color STANDARD_WIZ_BACKCOLOR = Color.White;
		private readonly Color STANDARD_WIZ_DONE_BACKCOLOR = Color.LightGreen;
		/// <summary>
		/// Empty at first; _BuildMarkerBar replaces it once the real page
		/// count is known.
		/// </summary>
		Label[] m_arrSteps = new Label[0];
		int STARTXVALUEREV = 10;
		int STARTYVALUEREV = 5;
		int STEPHEIGHT = 10;
		int STEPSIZE = 15;
		readonly System.Collections.ArrayList m_arrUserControls = new ArrayList();
		#endregion

		/// <summary>
		/// Index into the user control step arraylist.
		/// </summary>
		int m_CurrentStep = -1;

		#region Methods
		public frmGenericWizard()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			_LoadData();
		}

		public frmGenericWizard(IWizard theWizard)
		{
			//Required for Windows Form Designer support
			InitializeComponent();
			m_CurrentWizard = theWizard;
			this.Text = theWizard.WindowTitle;
			_LoadData();
		}

		/// <summary>
		/// Initializes steps and pages, the markerbar and sets the current step.
		/// </summary>
		private void _LoadData()
		{
			System.Reflection.Assembly assem = this.GetType().Assembly;
			// The header image and icon are optional: a missing resource or an unreadable image
			// keeps the designer defaults.
			var stream = assem.GetManifestResourceStream("WizardGeneral.Resources.header-480-gradient.jpg");
			
			if (stream != null)
			{
				try
				{
					System.Drawing.Bitmap b;
					b = new Bitmap(stream);
					this.pnlHeader.BackgroundImage = b;
				}
				catch { }
			}
			stream = null;

			stream = assem.GetManifestResourceStream("WizardGeneral.Resources.eshop.ico");
			if (stream != null)
			{
				try
				{
					Icon ico;
					ico = new Icon(stream);
					this.Icon = ico;
				}
				catch { }
			}

			//Load Steps
			this._BuildSteps();

			//Set number of steps for the marker bar
			NUMBER_OF_STEPS = m_arrUserControls.Count;
			//Build Markerbar
			this._BuildMarkerBar();
			//Set current step to 0, the state won't change until a user presses next which
			//will mark the next step etc. 
			m_CurrentStep = 0;

			//Create page shown at step zero.
			_DisplayStep();
		}

		/// <summary>
		/// Rebuilds pages, marker bar and display after the wizard asks for a reload, keeping the
		/// client taken from the first page.
		/// </summary>
		private void _RefreshPages()
		{
			//Tag on fusion manager at zero position.
			if (this.m_arrUserControls.Count > 0)
			{
				IWizardPage wizPage = m_arrUserControls[0] as IWizardPage;
				if(wizPage != null)
				{
					// Read before _BuildSteps, because AddWizardPage hands m_FusionClient to every
					// rebuilt page.
					m_FusionClient = wizPage.ObjectData as FusionConnectionClient;
				}
			}

			//Load Steps
			this._BuildSteps();

			//Set number of steps for the marker bar
			NUMBER_OF_STEPS = m_arrUserControls.Count;
			//Build Markerbar
			this._BuildMarkerBar();

            // Reset before _DisplayStep, which runs InterAct again; otherwise a still-set flag
            // would rebuild the pages repeatedly.
            this.m_CurrentWizard.ReloadPages = false;

			//Create page shown at step zero.
			_DisplayStep();

		}

		/// <summary>
		/// Adds steps, the arraylist of usercontrols(designer-made html-like wizard-pages).
		/// </summary>
		protected void _BuildSteps()
		{
			//Create steps to use in wizard
			this.m_arrUserControls.Clear();
			if (m_CurrentWizard != null)
			{
				foreach (object obj in this.m_CurrentWizard.Pages)
				{
					this.AddWizardPage(obj);
				}
			}
		}

		/// <summary>
		/// Connects the shared buttons and client to a page, or to every page of a sub-wizard, and
		/// then adds the object as one step.
		/// </summary>
		private void AddWizardPage(object WizPageObj)
		{
			//Tag on properties if IWizardPage
			IWizardPage WizPage = WizPageObj as IWizardPage;
			if (WizPage != null)
			{
				WizPage.Next = this.btnNext;
				WizPage.Back = this.btnBack;
				WizPage.Cancel = this.btnCancel;
				WizPage.Finish = this.btnFinish;

				// This can be null on the first build; pages are also given their predecessor's
				// ObjectData when they are shown.
				WizPage.ObjectData = this.m_FusionClient;
			}

			IWizard wiz = WizPageObj as IWizard;
			if (wiz != null)
			{
				foreach (object obj in wiz.Pages)
				{
					IWizardPage wizPage = obj as IWizardPage;
					if (wizPage != null)
					{
						wizPage.Back = this.btnBack;
						wizPage.Cancel = this.btnCancel;
						wizPage.Next = this.btnNext;
						wizPage.Finish = this.btnFinish;

						wizPage.ObjectData = this.m_FusionClient;
					}
				}
			}

			m_arrUserControls.Add(WizPageObj);
		}

		/// <summary>
		/// Disposes usercontrols and clears the arraylist, 
		/// to prevent memory leaks.
		/// </summary>
		private void _Terminate()
		{
			// Pages that are also UserControls are disposed, and their connection clients are
			// disconnected.
			foreach (object obj in this.m_arrUserControls)
			{
				UserControl uc = obj as UserControl;
				if (uc != null)
				{
					uc.Dispose();
				}
				IWizardPage WizPage = obj as IWizardPage;
				if (WizPage != null)
				{
					if (WizPage.ObjectData != null)
					{
						FusionConnectionClient f = WizPage.ObjectData as FusionConnectionClient;
						if (f != null)
						{
							f.UnInitialize();
						}
					}
				}

			}
			this.m_arrUserControls.Clear();
		}

		/// <summary>
		/// Displays the user control for next the step: m_CurrentStep,
		/// by removing old controls and adding the new one. 
		/// 
		/// If the control could not be displayed it is 
		/// replaced with an error label. 
		/// </summary>
		private void _DisplayStep()
		{
			pnlPages.Controls.Clear();
            
            Label lbl;
			if (m_CurrentStep != -1)
			{
				// The step index counts top-level entries; a sub-wizard takes one step however
				// many pages it has.
				int iStep = m_CurrentStep;
				int iArrCount = m_arrUserControls.Count;
				//Normal pages
				if (iStep < iArrCount && iStep >= 0)
				{
					
					IWizardPage wizPage = m_arrUserControls[iStep] as IWizardPage;
					if (wizPage != null)
					{
						if (m_CurrentWizard != null)
						{
							//Onchange Hook, see interface.
							this.m_CurrentWizard.InterAct(this.m_OldPage, wizPage);
							// InterAct may set ReloadPages; the page is then fetched again,
							// because the list now holds new objects.
							if (this.m_CurrentWizard.ReloadPages == true)
							{
								this._RefreshPages();
								wizPage = this.m_arrUserControls[iStep] as IWizardPage;
							}
						}

						if (wizPage != null)
						{

							this.m_fSubWizardShown = false;

							lblHeader.Text = wizPage.Header + "- Step " + (iStep + 1) + " of " + m_arrUserControls.Count;
							lblDescription.Text = wizPage.Description;
							this.pnlPages.Controls.Add(wizPage as UserControl);
							if (this.m_OldPage != null)
							{
								// The previous page's ObjectData, such as a logged-on client, is
								// passed on before InitializeComponents runs so the new page can
								// use it.
								wizPage.ObjectData = this.m_OldPage.ObjectData;
							}

							wizPage.InitializeComponents();

							_MarkStep(m_CurrentStep);
							return;
						}
					}

					//SubWizards

					IWizard sub = m_arrUserControls[iStep] as IWizard;
					if (sub != null)
					{
						// Sub-wizard pages are chosen by m_CurrentSubWizPos, which Next resets
						// when a plain page moves on, so Back into a sub-wizard shows its last page.
						wizPage = sub.Pages[this.m_CurrentSubWizPos] as IWizardPage;
						if (wizPage != null)
						{
							this.m_fSubWizardShown = true;

							if (m_CurrentWizard != null)
							{
								//Onchange Hook, see interface.
								this.m_CurrentWizard.InterAct(this.m_OldPage, wizPage);
								if (this.m_CurrentWizard.ReloadPages == true)
								{
									_RefreshPages();
									wizPage = this.m_arrUserControls[iStep] as IWizardPage;
									if (wizPage != null)
									{
										// After a reload that makes this step a plain page, the
										// header switches from the "n.m" sub-step form to the
										// plain step number.
										this.m_fSubWizardShown = false;
									}
									else
									{
										sub = this.m_arrUserControls[iStep] as IWizard;
										wizPage = sub.Pages[this.m_CurrentSubWizPos] as IWizardPage;
									}

								}
							}

							if (this.m_fSubWizardShown)
							{
								lblHeader.Text = wizPage.Header + "- Step " + (iStep + 1) + "." + (this.m_CurrentSubWizPos + 1) + " of " + m_arrUserControls.Count;
							}
							else
							{
								lblHeader.Text = wizPage.Header + "- Step " + (iStep + 1) + " of " + m_arrUserControls.Count;
							}

							lblDescription.Text = wizPage.Description;
							this.pnlPages.Controls.Add(wizPage as UserControl);
							if (this.m_OldPage != null)
							{
								wizPage.ObjectData = this.m_OldPage.ObjectData;
							}
							wizPage.InitializeComponents();

							_MarkStep(m_CurrentStep);
							return;
						}
					}
               

				}
			}

            //Display errors
            lbl = new Label();
            lbl.Text = "Cannot load control, error occured. for step: " + m_CurrentStep.ToString();
            pnlPages.Controls.Add(lbl);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Design-Construct
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGenericWizard));
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.lblHeader = new System.Windows.Forms.Label();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlPages = new System.Windows.Forms.Panel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pnlHeader.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlHeader
            // 
            this.pnlHeader.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlHeader.BackgroundImage")));
            this.pnlHeader.Controls.Add(this.lblHeader);
            this.pnlHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new System.Drawing.Size(480, 72);
            this.pnlHeader.TabIndex = 45;
            // 
            // lblHeader
            // 
            this.lblHeader.BackColor = System.Drawing.Color.Transparent;
            this.lblHeader.Font = new System.Drawing.Font("Lucida Sans Unicode", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeader.Location = new System.Drawing.Point(8, 8);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(448, 24);
            this.lblHeader.TabIndex = 23;
            this.lblHeader.Text = "Welcome to eShop Setup Wizard";
            // 
            // btnFinish
            // 
            this.btnFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFinish.Enabled = false;
            this.btnFinish.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnFinish.Location = new System.Drawing.Point(288, 376);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(88, 24);
            this.btnFinish.TabIndex = 1200;
            this.btnFinish.Text = "Finish";
            // 
            // btnBack
            // 
            this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnBack.Location = new System.Drawing.Point(104, 376);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(88, 24);
            this.btnBack.TabIndex = 1000;
            this.btnBack.Text = "<< Back";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnNext.Location = new System.Drawing.Point(192, 376);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(88, 24);
            this.btnNext.TabIndex = 1100;
            this.btnNext.Text = "Next >>";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(384, 376);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(88, 24);
            this.btnCancel.TabIndex = 1300;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pnlPages
            // 
            this.pnlPages.Location = new System.Drawing.Point(0, 125);
            this.pnlPages.Name = "pnlPages";
            this.pnlPages.Size = new System.Drawing.Size(480, 248);
            this.pnlPages.TabIndex = 51;
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.Transparent;
            this.lblDescription.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDescription.Location = new System.Drawing.Point(8, 1);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.lblDescription.Size = new System.Drawing.Size(464, 53);
            this.lblDescription.TabIndex = 61;
            this.lblDescription.Text = resources.GetString("lblDescription.Text");
            this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.lblDescription);
            this.panel2.Location = new System.Drawing.Point(0, 71);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(480, 54);
            this.panel2.TabIndex = 46;
            // 
            // frmGenericWizard
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(480, 406);
            this.Controls.Add(this.pnlPages);
            this.Controls.Add(this.pnlHeader);
            this.Controls.Add(this.btnFinish);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmGenericWizard";
            this.Text = "Generic Wizard";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.GenericWizard_Closing);
            this.pnlHeader.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion Design-Construct
		
		/// <summary>
		/// Builds the markerbar, with the numeric Index,for display of step an description.
		/// Based on constants: NUMBER_OF_STEPS;STEPHEIGHT;STEPSIZE;STARTXVALUEREV and y-location
		/// stored in the internalstate of this application.
		/// </summary>
		private void _BuildMarkerBar()
		{
			//Reposition the below
			int iLoc = (pnlHeader.Size.Width - STARTXVALUEREV) - STEPSIZE;
			int StandardYLoc = (pnlHeader.Size.Height - STARTYVALUEREV) - STEPHEIGHT;
			int i;

			//Clear steps
			foreach (Label x in m_arrSteps)
			{
				pnlHeader.Controls.Remove(x);
			}
			// One label per page, placed right to left: with the 480-wide header, 10 offset and
			// size 15, the first sits at x=455 and each next one 14 px further left, so borders
			// overlap by 1 px.
			m_arrSteps = new Label[NUMBER_OF_STEPS];
			//Build marks-labels and place them.
			for (i = 0; i < NUMBER_OF_STEPS; i++)
			{
				Label x = new Label();
				x.BackColor = STANDARD_WIZ_BACKCOLOR;
				x.Location = new System.Drawing.Point(iLoc, StandardYLoc);
				x.BorderStyle = BorderStyle.FixedSingle;
				x.Size = new System.Drawing.Size(STEPSIZE, STEPHEIGHT);
				pnlHeader.Controls.Add(x);
				iLoc = iLoc - STEPSIZE + 1;
				m_arrSteps[i] = x;
			}

		}
		/// <summary>
		/// Marks current step green, or colors standard back color if not accessed.
		/// </summary>
		/// <param name="pos">Current step</param>
		private void _MarkStep(int pos)
		{
			// Index i is drawn from the right, so steps 0..pos are green from the right edge; e.g.
			// with 4 steps and pos 1, labels 3 and 2 turn green.
			if (pos > -1 && pos < NUMBER_OF_STEPS)
			{
				for (int i = 0; i < NUMBER_OF_STEPS; i++)
				{
					//Color the others correctly.
					if (i < pos + 1)
					{
						m_arrSteps[((NUMBER_OF_STEPS - 1) - i)].BackColor = STANDARD_WIZ_DONE_BACKCOLOR;
					}
					else
					{
						m_arrSteps[((NUMBER_OF_STEPS - 1) - i)].BackColor = STANDARD_WIZ_BACKCOLOR;
					}
				}
			}
		}

		/// <summary>
		/// Click on next-button-event, fires off display of the current step,
		/// current step is earlier incremented or decremented by back or next set of methods.
		/// </summary>
		private void btnNext_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			btnBack.Enabled = true;
			// Inside a sub-wizard, Next advances the sub-page until the last one and then leaves
			// to the next top-level step.
			if (m_fSubWizardShown == true)
			{
				IWizard oSub = m_arrUserControls[m_CurrentStep] as IWizard;
				if (oSub != null)
				{
					int iUB = (oSub.Pages.Length - 1);
					if (this.m_CurrentSubWizPos >= 0 && m_CurrentSubWizPos < iUB)
					{
						this.m_OldPage = oSub.Pages[this.m_CurrentSubWizPos] as IWizardPage;
						this.m_CurrentSubWizPos++;
						this._DisplayStep();
					}
					else if (this.m_CurrentStep + 1 < this.m_arrUserControls.Count)
					{
						this.m_OldPage = oSub.Pages[this.m_CurrentSubWizPos] as IWizardPage;
						this.m_CurrentStep++;
						this._DisplayStep();
					}
				}
				else
				{
					MessageBox.Show("This shoud not happen, the subwizard is not a sub wizard");
				}
			}
			else
			{
				this.m_OldPage = this.m_arrUserControls[m_CurrentStep] as IWizardPage;
				// On the last top-level step Next does nothing; finishing is left to the pages
				// through the Finish button.
				if (this.m_CurrentStep + 1 < this.m_arrUserControls.Count)
				{
					m_CurrentStep++;
					this.m_CurrentSubWizPos = 0;
					this._DisplayStep();
				}
			}
			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Click on back-button-event, displays the valid wizard-step,
		/// said step number is earlier decremented or incremented by back or next methods.
		/// </summary>
		private void btnBack_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			if (this.m_fSubWizardShown)
			{
				IWizard oSub = m_arrUserControls[m_CurrentStep] as IWizard;
				if (oSub != null)
				{
					int iUB = (oSub.Pages.Length - 1);
					// At the first sub-page Back leaves the sub-wizard, moving to the previous
					// top-level step.
					if (this.m_CurrentSubWizPos > 0 && this.m_CurrentSubWizPos <= iUB)
					{
						this.m_OldPage = oSub.Pages[this.m_CurrentSubWizPos] as IWizardPage;
						this.m_CurrentSubWizPos--;
						this._DisplayStep();
					}
					else if (this.m_CurrentStep > 0)
					{
						this.m_OldPage = oSub.Pages[this.m_CurrentSubWizPos] as IWizardPage;
						this.m_CurrentStep--;
						this._DisplayStep();
					}
				}
				else
				{
					MessageBox.Show("This shoud not happen, the subwizard is not a sub wizard");
				}
			}
			else
			{
				if (this.m_CurrentStep > 0)
				{
					m_CurrentStep--;
					this._DisplayStep();
				}
			}
			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Click on cancel-button-event pops up menu with yes or no of whether to cancel the wizard or not.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show(this, "Cancel will delete all the registered data, do you really want to cancel?", "Cancel", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
			{
				// Disconnects clients and disposes pages before closing; closing the form calls
				// _Terminate again on the then-empty list.
				_Terminate();
				this.DialogResult = DialogResult.Cancel;
			}
		}

		private void GenericWizard_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			_Terminate();
		}

		#endregion Methods
	}


}
