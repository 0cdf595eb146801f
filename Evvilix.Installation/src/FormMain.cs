/*
 * Runs the conversion wizard as one window that shows one step control at a time, under a header
 * and above a row of Back, Next and Cancel buttons. The constructor registers each step by name.
 * The steps then call SetNextControl and SetPreviousControl to choose where the two buttons lead.
 * SetCurrentControl performs the switch, and the outgoing step can veto it. On load the form
 * checks the converter's source version and opens either the first step or a final screen.
 * InstallState, set through InstallationCompleted, decides whether closing needs confirmation and
 * whether the Finish layout is shown.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Evvilix.Sys.Lib;

namespace Evvilix.Installation
{
    /// <summary>
    /// Main Window hold the controls.
    /// </summary>
    public class FormMain : Form
    {
        #region Components

        /// <summary>
        /// Keys are step names compared case-insensitively, because the dictionary is built with
        /// true. Registering a second step with the same name replaces the first.
        /// </summary>
        private readonly HybridDictionary _Controls; // name, control
        private readonly Convertor _Converter;

        internal Button BackButton;
        internal Button ButtonCancel;
        /// <summary>
        /// Holds the step on screen. The others hold the targets of the Next and Back buttons, and
        /// the button clicks navigate to whatever these hold.
        /// </summary>
        private BaseControl _CurrentControl;
        private Button DetailsButton;
        private Panel HeaderPanel;
        private InstallState _InstallState;
        internal Button NextButton;
        private BaseControl _NextControl;
        private BaseControl _PreviousControl;
        private Panel Separator1;
        private Label lHeader;
        private Label lSummary;
        private Label lVersion;
        private Panel panel1;
        private PictureBox pictureBoxHidden;

        #endregion

        #region Constructor

        /// <summary>
        /// Initialize a new installation window
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
            _Controls = new HybridDictionary(true);
            _Converter = new Convertor();

            _AddControl(new Prerequisites());
            _AddControl(new Convert_Final());
            _AddControl(new Convert_Welcome());
            _AddControl(new Convert_Destination());
            _AddControl(new Convert_Fields());
            _AddControl(new Convert_Progress());
            _AddControl(new Convert_Summary());
            _AddControl(new Convert_Source());

            Closing += _FormClosing;
        }
        #endregion

        #region Accessors

        /// <summary>
        /// Installation Converter
        /// </summary>
        public Convertor Converter
        {
            get { return _Converter; }
        }

        /// <summary>
        /// Gets the current state of the installation
        /// </summary>
        public InstallState InstallState
        {
            get { return _InstallState; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the converter is released here. The step controls are children of the form,
                // so the base call disposes them along with the rest of the form's controls.
                _Converter.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Get a child control by its name
        /// </summary>
        /// <param name="name">Name of the control to return</param>
        /// <returns></returns>
        public BaseControl GetControl(string name)
        {
            // A null name is not looked up, because the dictionary indexer rejects null keys. An
            // unknown name also yields null, which the SetNextControl, SetPreviousControl and
            // SetCurrentControl overloads treat as no target.
            BaseControl ret = null;
            if (name != null)
            {
                ret = (BaseControl) _Controls[name];
            }
            return ret;
        }

        /// <summary>
        /// Set the next control
        /// </summary>
        /// <param name="control">Next control</param>
        /// <param name="buttonText">Text in next button</param>
        public BaseControl SetNextControl(BaseControl control, string buttonText)
        {
            // A null or empty label restores the default text. A null control disables Next and
            // clears the stored target.
            NextButton.Text = !string.IsNullOrEmpty(buttonText) ? buttonText : "Next >";
            NextButton.Enabled = control != null;
            return _NextControl = control;
        }

        /// <summary>
        /// Set the next control
        /// </summary>
        /// <param name="control">Name of the next control</param>
        public BaseControl SetNextControl(string control)
        {
            return SetNextControl(GetControl(control), null);
        }

        /// <summary>
        /// Set the next control
        /// </summary>
        /// <param name="control">Next control name</param>
        /// <param name="buttonText">Text in next button</param>
        public BaseControl SetNextControl(string control, string buttonText)
        {
            return SetNextControl(GetControl(control), buttonText);
        }

        /// <summary>
        /// Set the previous control
        /// </summary>
        /// <param name="control">Previous control</param>
        /// <param name="buttonText">Text in previous button</param>
        public BaseControl SetPreviousControl(BaseControl control, string buttonText)
        {
            BackButton.Text = !string.IsNullOrEmpty(buttonText) ? buttonText : "< Back";
            // Unlike Next, a null control leaves the stored previous target as it was. It only
            // disables Back, so the old target cannot be reached.
            if (control == null)
            {
                BackButton.Enabled = false;
            }
            else
            {
                BackButton.Enabled = true;
                _PreviousControl = control;
            }
            return control;
        }

        /// <summary>
        /// Set the previous control
        /// </summary>
        /// <param name="control">Name of the previous control</param>
        public BaseControl SetPreviousControl(string control)
        {
            return SetPreviousControl(GetControl(control), null);
        }

        /// <summary>
        /// Set the previous control
        /// </summary>
        /// <param name="control">Name of the previous control</param>
        /// <param name="buttonText">Text in previous button</param>
        public BaseControl SetPreviousControl(string control, string buttonText)
        {
            return SetPreviousControl(GetControl(control), buttonText);
        }

        /// <summary>
        /// Change the current control
        /// </summary>
        /// <param name="control">Name of the new current control</param>
        public void SetCurrentControl(string control)
        {
            SetCurrentControl(GetControl(control));
        }

        /// <summary>
        /// Change the current control
        /// </summary>
        /// <param name="control">New current control</param>
        public void SetCurrentControl(BaseControl control)
        {
            // Invoke runs the switch on the UI thread, so steps can call this from a worker
            // thread. The return inside the lambda abandons only this switch.
            Invoke(new Action(() =>
            {
                BaseControl oldControl = _CurrentControl;
                if (_CurrentControl != null)
                {
                    // The outgoing step is told which step is coming and may refuse by returning
                    // false. When it refuses, nothing changes and it stays current.
                    if (!_CurrentControl.Navigate(control, ControlState.Inactive))
                    {
                        return;
                    }
                    // When a step navigates to itself, it stays enabled.
                    if (_CurrentControl != control)
                    {
                        _CurrentControl.Enabled = false;
                    }
                }
                _CurrentControl = control;
                if (control != null)
                {
                    lHeader.Text = control.Header;
                    lSummary.Text = control.Summary;

                    // Fills the area between the 72-pixel header panel and the bottom line and
                    // buttons: y from 72 to 322, the full 480-pixel width.
                    control.Location = new Point(0, 72);
                    control.Size = new Size(480, 250);
                    control.Enabled = true;
                    control.BringToFront();
                    // The incoming step is told which step it replaced, which is null on the first
                    // switch.
                    control.Navigate(oldControl, ControlState.Active);
                }
            }));
        }

        public void InstallationCompleted(bool success, bool finishButton)
        {
            // Records the outcome before the buttons change, so that a later close is no longer
            // treated as in progress. Only when finishButton is true does Cancel become Finish and
            // Back and Next disappear. The Details button occupies Next's spot, and it is shown
            // and enabled only after a failure.
            _InstallState = success ? InstallState.FinishedOk : InstallState.FinishedError;
            if (finishButton)
            {
                ButtonCancel.Text = "Finish";
                DetailsButton.Visible = !success;
                DetailsButton.Enabled = !success;
                BackButton.Visible = false;
                NextButton.Visible = false;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// New steps start disabled and are enabled only when they become current. Each gets a
        /// back-reference to this form and is added to the form's children.
        /// </summary>
        private void _AddControl(BaseControl control)
        {
            if (control != null)
            {
                control.Enabled = false;
                control.Main = this;
                Controls.Add(control);
                _Controls[control.Name] = control;
            }
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof (FormMain));
            BackButton = new Button();
            NextButton = new Button();
            ButtonCancel = new Button();
            lHeader = new Label();
            HeaderPanel = new Panel();
            lSummary = new Label();
            DetailsButton = new Button();
            lVersion = new Label();
            Separator1 = new Panel();
            panel1 = new Panel();
            pictureBoxHidden = new PictureBox();
            HeaderPanel.SuspendLayout();
            ((ISupportInitialize) (pictureBoxHidden)).BeginInit();
            SuspendLayout();
            // 
            // BackButton
            // 
            BackButton.FlatStyle = FlatStyle.System;
            BackButton.Location = new Point(240, 342);
            BackButton.Name = "BackButton";
            BackButton.Size = new Size(72, 23);
            BackButton.TabIndex = 91;
            BackButton.Text = "< Back";
            BackButton.Click += BackButton_Click;
            // 
            // NextButton
            // 
            NextButton.FlatStyle = FlatStyle.System;
            NextButton.Location = new Point(312, 342);
            NextButton.Name = "NextButton";
            NextButton.Size = new Size(75, 23);
            NextButton.TabIndex = 90;
            NextButton.Text = "Next >";
            NextButton.Click += NextButton_Click;
            // 
            // ButtonCancel
            // 
            ButtonCancel.DialogResult = DialogResult.Cancel;
            ButtonCancel.FlatStyle = FlatStyle.System;
            ButtonCancel.Location = new Point(400, 342);
            ButtonCancel.Name = "ButtonCancel";
            ButtonCancel.Size = new Size(75, 23);
            ButtonCancel.TabIndex = 92;
            ButtonCancel.Text = "Cancel";
            ButtonCancel.Click += ButtonCancel_Click;
            // 
            // lHeader
            // 
            lHeader.BackColor = Color.Transparent;
            lHeader.Font = new Font("Lucida Sans Unicode", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lHeader.ForeColor = SystemColors.ControlText;
            lHeader.Location = new Point(8, 1);
            lHeader.Name = "lHeader";
            lHeader.Size = new Size(472, 39);
            lHeader.TabIndex = 12;
            lHeader.Text = "Welcome to Evvilix Conversion Wizard";
            lHeader.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // HeaderPanel
            // 
            HeaderPanel.BackgroundImage = ((Image) (resources.GetObject("HeaderPanel.BackgroundImage")));
            HeaderPanel.Controls.Add(lHeader);
            HeaderPanel.Controls.Add(lSummary);
            HeaderPanel.Location = new Point(0, 0);
            HeaderPanel.Name = "HeaderPanel";
            HeaderPanel.Size = new Size(480, 72);
            HeaderPanel.TabIndex = 13;
            // 
            // lSummary
            // 
            lSummary.BackColor = Color.Transparent;
            lSummary.Font = new Font("Lucida Sans Unicode", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lSummary.ForeColor = SystemColors.ControlText;
            lSummary.Location = new Point(8, 37);
            lSummary.Name = "lSummary";
            lSummary.Size = new Size(472, 32);
            lSummary.TabIndex = 13;
            lSummary.Text = "Summary comes here";
            lSummary.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // DetailsButton
            // 
            DetailsButton.Enabled = false;
            DetailsButton.FlatStyle = FlatStyle.System;
            DetailsButton.Location = new Point(299, 342);
            DetailsButton.Name = "DetailsButton";
            DetailsButton.Size = new Size(88, 23);
            DetailsButton.TabIndex = 95;
            DetailsButton.Text = "View Details...";
            DetailsButton.Click += DetailsButton_Click;
            // 
            // lVersion
            // 
            lVersion.BackColor = Color.Transparent;
            lVersion.Enabled = false;
            lVersion.ForeColor = Color.Silver;
            lVersion.Location = new Point(0, 320);
            lVersion.Name = "lVersion";
            lVersion.Size = new Size(56, 16);
            lVersion.TabIndex = 15;
            lVersion.Text = "v.xx.xx.xx";
            lVersion.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // Separator1
            // 
            Separator1.BackColor = Color.Black;
            Separator1.Location = new Point(-8, 68);
            Separator1.Name = "Separator1";
            Separator1.Size = new Size(512, 1);
            Separator1.TabIndex = 96;
            // 
            // panel1
            // 
            panel1.BackColor = Color.Gray;
            panel1.Location = new Point(56, 328);
            panel1.Name = "panel1";
            panel1.Size = new Size(512, 1);
            panel1.TabIndex = 97;
            // 
            // pictureBoxHidden
            // 
            pictureBoxHidden.Location = new Point(0, 360);
            pictureBoxHidden.Name = "pictureBoxHidden";
            pictureBoxHidden.Size = new Size(8, 16);
            pictureBoxHidden.TabIndex = 98;
            pictureBoxHidden.TabStop = false;
            pictureBoxHidden.Click += DetailsButton_Click;
            // 
            // FormMain
            // 
            AutoScaleBaseSize = new Size(5, 13);
            BackColor = SystemColors.Control;
            ClientSize = new Size(480, 373);
            Controls.Add(pictureBoxHidden);
            Controls.Add(lVersion);
            Controls.Add(panel1);
            Controls.Add(HeaderPanel);
            Controls.Add(BackButton);
            Controls.Add(ButtonCancel);
            Controls.Add(Separator1);
            Controls.Add(NextButton);
            Controls.Add(DetailsButton);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = ((Icon) (resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            Name = "FormMain";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Evvilix Conversion Wizard";
            Load += FormMain_Load;
            HeaderPanel.ResumeLayout(false);
            ((ISupportInitialize) (pictureBoxHidden)).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.DoEvents();
            Application.Run(new FormMain());
        }

        #endregion

        #region Events

        private void NextButton_Click(object sender, EventArgs e)
        {
            SetCurrentControl(_NextControl);
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            SetCurrentControl(_PreviousControl);
        }

        private void _FormClosing(object sender, CancelEventArgs e)
        {
            // Asks for confirmation only while the state is InProgress. Exit Setup returns OK and
            // allows the close. Resume, Escape or closing the dialog cancels it.
            if (_InstallState == InstallState.InProgress &&
                new FormQuit().ShowDialog(this) != DialogResult.OK)
            {
                e.Cancel = true;
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Goes through the same closing check as the window's close box.
            Close();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Both buttons start disabled. The first step sets its own targets when it becomes
            // active.
            SetPreviousControl(null);
            SetNextControl(null);
            // A missing source version forces the failed, finished layout and logs the reason
            // before the final screen is requested.
            if (Converter.SourceVersion == null)
            {
                InstallationCompleted(false, true);
                Converter.LogMessage("Fatal error. Invalid installer source");
                SetCurrentControl("Install_Final");
            }
            else
            {
                // Shows the product major, minor and build parts. For example, 2, 1 and 305 give
                // "v.2.1.305".
                lVersion.Text = string.Format("v.{0}.{1}.{2}", Converter.SourceVersion.ProductMajorPart, Converter.SourceVersion.ProductMinorPart,
                                              Converter.SourceVersion.ProductBuildPart);
                SetCurrentControl("Prerequisites");
            }
        }

        /// <summary>
        /// Also handles clicks on the picture box in the form's lower left corner. The dump is
        /// taken when the click happens, and the log window opens modally over this form.
        /// </summary>
        private void DetailsButton_Click(object sender, EventArgs e)
        {
            FormLog log = new FormLog {Content = Converter.DumpLog()};
            log.ShowDialog(this);
        }

        #endregion
    }
}
