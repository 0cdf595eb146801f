/*
 * Runs the setup tool: a menu dialog picks a wizard, the chosen wizard runs in a generic wizard
 * form, and the menu comes back when that wizard ends with Retry or Cancel. Exiting the menu, or a
 * wizard finishing any other way, ends the loop and returns from Main.
 */
using WebConfig;
using Evvilix.Lib.WizardGeneral;
using Evvilix.Lib.WizardGeneral.Wizards;
using System;
using System.Windows.Forms;

namespace Evvilix.eShop.WebConfig
{
    public class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.DoEvents();
            StartApplication();
        }

        public static void StartApplication()
        {
            bool isEnded = false;
            while (!isEnded)
            {
                // Assume this pass is the last; only a wizard ending with Retry or Cancel resets
                // the flag to loop back to the menu.
                isEnded = true;
                using (frmWebConfig frm = new frmWebConfig())
                {
                    if (frm.ShowDialog() == DialogResult.Cancel)
                    {
                        // Exit on the menu leaves the loop at once, so no wizard runs.
                        break;
                    }

                    Wizards result = frm.WizardSelected;

                    // A selection with no case here (none, delete_eshop, list_eshop) leaves
                    // isEnded true, so the loop ends.
                    switch (result)
                    {
                        case Wizards.new_eshop:
                            frmGenericWizard sw = new frmGenericWizard(new SetupWizard());
                            // Retry or Cancel from the wizard sends the user back to the menu
                            // rather than quitting.
                            if (sw.ShowDialog() == DialogResult.Retry ||
                                sw.DialogResult == DialogResult.Cancel)
                            {
                                isEnded = false;
                            }
                            break;

                        case Wizards.add_urlToEshop:
                            frmGenericWizard uw = new frmGenericWizard(new UpgradeWizard());
                            if (uw.ShowDialog() == DialogResult.Retry ||
                                uw.DialogResult == DialogResult.Cancel)
                            {
                                isEnded = false;
                            }
                            break;

                        case Wizards.ChangePassword:
                            frmGenericWizard uw2 = new frmGenericWizard(new ChangePasswordWizard());
                            if (uw2.ShowDialog() == DialogResult.Retry ||
                                uw2.DialogResult == DialogResult.Cancel)
                            {
                                isEnded = false;
                            }
                            break;
                    }
                }
            }
        }
    }
}
