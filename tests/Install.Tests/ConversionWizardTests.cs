using System.Linq;
using System.Windows.Forms;
using Evvilix.Installation;
using Xunit;

namespace Install.Tests
{
    public class ConversionWizardTests
    {
        /// <summary>
        /// Only the current step's control is enabled, so Enabled shows which step is on screen.
        /// </summary>
        private static bool IsCurrent(FormMain main, string step)
        {
            return main.GetControl(step).Enabled;
        }

        [Fact]
        public void StepsGoOnlyForwardWhenTheirInputsAreValid()
        {
            using (var main = new FormMain())
            {
                main.Show();
                // The prerequisites check runs after the form is shown, so pump until that step is
                // current.
                Assert.True(Desktop.Pump(() => IsCurrent(main, "Prerequisites")));
                Button next = Desktop.Find<Button>(main, "NextButton");
                Assert.True(next.Enabled);

                next.PerformClick();
                Assert.True(IsCurrent(main, "Convert_Welcome"));
                next.PerformClick();
                Assert.True(IsCurrent(main, "Convert_Source"));

                // Without server and database the source step keeps the wizard where it is.
                next.PerformClick();
                Assert.True(IsCurrent(main, "Convert_Source"));
                Assert.False(IsCurrent(main, "Convert_Destination"));

                // Back needs no test.
                Desktop.Find<Button>(main, "BackButton").PerformClick();
                Assert.True(IsCurrent(main, "Convert_Welcome"));
            }
        }

        [Fact]
        public void FieldsStepNeedsAtLeastOneColumn()
        {
            using (var main = new FormMain())
            {
                main.Show();
                Desktop.Pump(() => IsCurrent(main, "Prerequisites"));
                // Jump directly to the fields step.
                main.SetCurrentControl("Convert_Fields");
                BaseControl fields = main.GetControl("Convert_Fields");
                Desktop.Find<CheckBox>(fields, "LoginId").Checked = false;
                Desktop.Find<CheckBox>(fields, "Password").Checked = false;
                Button next = Desktop.Find<Button>(main, "NextButton");
                // On the fields step Next reads "Convert" because clicking it starts the
                // conversion.
                Assert.Equal("Convert", next.Text);

                next.PerformClick();
                // With no column checked, the wizard stays on the fields step.
                Assert.True(IsCurrent(main, "Convert_Fields"));

                Desktop.Find<CheckBox>(fields, "Password").Checked = true;
                // Leaving the step stores the checkbox choice in the converter, so only Password
                // remains.
                Desktop.Find<Button>(main, "BackButton").PerformClick();
                Assert.Equal(WebUserColumns.Password, main.Converter.WebUserColumns);
            }
        }

        [Fact]
        public void QuittingAsksForConfirmationOnlyWhileConverting()
        {
            using (var main = new FormMain())
            {
                main.Show();
                Desktop.Pump(() => IsCurrent(main, "Prerequisites"));
                // Answer the confirmation with Resume: the window stays.
                var timer = new Timer { Interval = 200 };
                bool asked = false;
                timer.Tick += (s, e) =>
                {
                    Form quit = Application.OpenForms.OfType<FormQuit>().FirstOrDefault();
                    if (quit != null)
                    {
                        asked = true;
                        timer.Stop();
                        // Setting DialogResult closes the modal dialog. Cancel is the Resume
                        // answer.
                        quit.DialogResult = DialogResult.Cancel;
                    }
                };
                timer.Start();
                main.Close();
                Assert.True(asked);
                Assert.True(main.Visible);

                // After the conversion has ended the window closes at once.
                main.InstallationCompleted(true, true);
                Assert.Equal("Finish", Desktop.Find<Button>(main, "ButtonCancel").Text);
                main.Close();
                Assert.False(main.Visible);
            }
        }
    }
}
