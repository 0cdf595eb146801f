using System.Windows.Forms;
using Evvilix.Fusion.Lib;
using Evvilix.Lib.WizardGeneral;
using Evvilix.Lib.WizardGeneral.Wizards;
using Xunit;

namespace Install.Tests
{
    public class ChangePasswordTests
    {
        [Fact]
        public void WizardLogsOnAndChangesTheAdministratorsPassword()
        {
            using (var server = TestServer.Start())
            {
                var wizard = new frmGenericWizard(new ChangePasswordWizard());
                Desktop.Run(wizard, () =>
                {
                    Button next = Desktop.Find<Button>(wizard, "btnNext");
                    Desktop.Find<TextBox>(wizard, "txtStepPreFusionServerLocation").Text = "localhost";
                    Desktop.Find<Button>(wizard, "btnTestFusionConnection").PerformClick();
                    // Next is enabled only after the connection test succeeds, which can take up
                    // to 30 seconds. On failure the message shows the page's info text and the
                    // server output.
                    Assert.True(Desktop.Pump(() => next.Enabled, 30000), Desktop.Find<Label>(wizard, "lblStepPreInfo").Text + server.Output);
                    next.PerformClick();

                    Desktop.Find<TextBox>(wizard, "txtNewPassword").Text = "secret1";
                    // The retyped password deliberately differs, so Finish must refuse and report
                    // this before anything is changed.
                    Desktop.Find<TextBox>(wizard, "txtRetypePassword").Text = "secret2";
                    Button finish = Desktop.Find<Button>(wizard, "btnFinish");
                    finish.PerformClick();
                    Label info = Desktop.Find<Label>(wizard, "lblInfo");
                    Assert.StartsWith("The passwords you typed do not match", info.Text);

                    Desktop.Find<TextBox>(wizard, "txtRetypePassword").Text = "secret1";
                    finish.PerformClick();
                    // The change completes asynchronously, so pump messages until the info label
                    // reports success.
                    Assert.True(Desktop.Pump(() => info.Text.EndsWith("password has been changed.")), info.Text);
                });

                using (var client = new FusionClient("localhost"))
                {
                    Assert.True(client.Connect(), client.Errors.LatestErrorString);
                    // The previous password must no longer be accepted once the change is done.
                    Assert.False(client.Logon("Administrator", ""), "old password still valid");
                    Assert.True(client.Logon("Administrator", "secret1"), client.Errors.LatestErrorString);
                    client.Disconnect();
                }
            }
        }
    }
}
