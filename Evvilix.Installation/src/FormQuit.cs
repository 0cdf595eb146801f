/*
 * Asks the user to confirm leaving an unfinished installation and reports the answer as a dialog
 * result. Exit Setup returns OK. Resume returns Cancel and is also the Cancel button, so Escape
 * resumes as well. FormMain lets the close go ahead only on OK.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evvilix.Installation
{
    /// <summary>
    /// Confirmation form to quit installation
    /// </summary>
    public class FormQuit : Form
    {
        #region Private Members

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private readonly Container components;

        private Button bExitSetup;
        private Button bResume;
        private Label label1;
        private Label label2;
        private Label label3;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the FormQuit class.
        /// </summary>
        public FormQuit()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is never assigned, so this check always skips it and only the base
            // disposal runs.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// The dialog result values on the two buttons are what make ShowDialog return without any
        /// click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof (FormQuit));
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            bResume = new Button();
            bExitSetup = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.FlatStyle = FlatStyle.System;
            label1.Location = new Point(8, 16);
            label1.Name = "label1";
            label1.Size = new Size(296, 32);
            label1.TabIndex = 0;
            label1.Text = "Installation is not complete. If you quit the setup program now, the application will not be installed.";
            // 
            // label2
            // 
            label2.FlatStyle = FlatStyle.System;
            label2.Location = new Point(8, 56);
            label2.Name = "label2";
            label2.Size = new Size(296, 32);
            label2.TabIndex = 1;
            label2.Text = "You can run the setup program at a later time to complete the installation";
            // 
            // label3
            // 
            label3.FlatStyle = FlatStyle.System;
            label3.Location = new Point(8, 96);
            label3.Name = "label3";
            label3.Size = new Size(296, 32);
            label3.TabIndex = 2;
            label3.Text = "To continue installing click Resume. To quit the setup program click Exit Setup.";
            // 
            // bResume
            // 
            bResume.DialogResult = DialogResult.Cancel;
            bResume.FlatStyle = FlatStyle.System;
            bResume.Location = new Point(136, 136);
            bResume.Name = "bResume";
            bResume.Size = new Size(75, 24);
            bResume.TabIndex = 3;
            bResume.Text = "Resume";
            // 
            // bExitSetup
            // 
            bExitSetup.DialogResult = DialogResult.OK;
            bExitSetup.FlatStyle = FlatStyle.System;
            bExitSetup.Location = new Point(224, 136);
            bExitSetup.Name = "bExitSetup";
            bExitSetup.Size = new Size(75, 24);
            bExitSetup.TabIndex = 4;
            bExitSetup.Text = "Exit Setup";
            // 
            // FormQuit
            // 
            AutoScaleBaseSize = new Size(5, 13);
            CancelButton = bResume;
            ClientSize = new Size(312, 171);
            Controls.Add(bExitSetup);
            Controls.Add(bResume);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = ((Icon) (resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            Name = "FormQuit";
            StartPosition = FormStartPosition.CenterParent;
            Text = "User Conversion Wizard - Confirmation";
            ResumeLayout(false);
        }

        #endregion
    }
}
