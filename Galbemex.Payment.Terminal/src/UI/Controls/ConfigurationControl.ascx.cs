/*
 * Code-behind for a web user control that edits terminal payment method rows and general settings,
 * saves them to the data source file, and backs up or restores the whole configuration as XML.
 * Page_Load and the row-bound handler keep one enabled payment method in focus: the first enabled
 * row becomes the selection, and the grid hides and switches off every other row. Link buttons and
 * checkboxes carry a row id, which is looked up by primary key and turned into a table index, so
 * the grid's SelectedIndex and the details view's PageIndex always get the same number. Edits
 * change the in-memory tables; only Save and Restore write the data source file.
 */
namespace Galbemex.Payment.Terminal.UI.Controls
{
    using System;
    using System.Text;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.IO;
    using Galbemex.Payment.Terminal;

    public partial class ConfigurationControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Rows.Find needs a primary key on the table and returns null when no row has the details
        /// view's SelectedValue as its key.
        /// </summary>
        protected TerminalConfiguration.TerminalPaymentMethodRow SelectedTerminalPaymentMethod
        {
            get { return (TerminalConfiguration.TerminalPaymentMethodRow)this.PSPDataSource.Table.Rows.Find(this.DetailsViewPsp.SelectedValue); }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            this.LabelInfo.Text = string.Empty;
            // Every postback first commits what is in both details views to their data sources,
            // without validation, so edits survive paging and the button handlers that follow.
            this.DetailsViewPsp.UpdateItem(false);
            this.DetailsViewGeneral.UpdateItem(false);

            if (this.GridViewPsp.SelectedIndex < 0)
            {
                // Runs only when the grid has no selection, for example on first load or after a
                // delete.
                TerminalConfiguration.TerminalPaymentMethodRow row = this._FindFirstEnabledTerminalPaymentMethod();

                if (row == null)
                {
                    // With no enabled row, selection falls back to the first row.
                    this.DetailsViewPsp.PageIndex = 0;
                    this.GridViewPsp.SelectedIndex = 0;
                    return;
                }

                // The row's position serves as both page and grid index: if the first enabled row
                // sits at position 2, page 2 and grid row 2 are selected.
                int index = this.PSPDataSource.Table.Rows.IndexOf(row);

                this.DetailsViewPsp.PageIndex = index;
                this.GridViewPsp.SelectedIndex = index;
            }
        }

        protected void GridViewPsp_Action(object sender, EventArgs e)
        {
            LinkButton sndr = (LinkButton)sender;
            this.DetailsViewPsp.UpdateItem(false);

            // A non-numeric argument leaves id at 0, and Find returns null if no row has that key.
            int id = 0; int.TryParse(sndr.CommandArgument, out id);
            DataRow dataRow = this.PSPDataSource.Table.Rows.Find(id);
            int i = this.PSPDataSource.Table.Rows.IndexOf(dataRow);

            switch (sndr.CommandName)
            {
                // Only this command name is handled; any other does nothing beyond committing the
                // pending edit.
                case "editProvider":
                    this.DetailsViewPsp.PageIndex = i;
                    this.GridViewPsp.SelectedIndex = i;
                    break;
            }
        }

        protected void Enable_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            // The checkbox carries its row id in ValidationGroup.
            int id = 0; int.TryParse(cb.ValidationGroup, out id);
            TerminalConfiguration.TerminalPaymentMethodRow row = (TerminalConfiguration.TerminalPaymentMethodRow)this.PSPDataSource.Table.Rows.Find(id);
            row.Enabled = cb.Checked;
            int i = this.PSPDataSource.Table.Rows.IndexOf(row);

            this.DetailsViewPsp.PageIndex = i;
            this.GridViewPsp.SelectedIndex = i;
        }

        protected void ButtonSave_OnClick(object sender, EventArgs e)
        {
            TerminalContext.Current.DataSource.WriteXml(TerminalContext.Current.DataSourceFile, TerminalConfiguration.ConfigurationType.Normal);
            this.LabelInfo.Text = "Changes are saved";
        }

        protected void CloneProvider_Click(object sender, EventArgs e)
        {
            TerminalConfiguration.TerminalPaymentMethodRow row = TerminalContext.Current.DataSource.TerminalPaymentMethod.NewTerminalPaymentMethodRow();
            int id = row.Id;
            // Copying ItemArray would also copy the source row's Id, so the new row's own Id is
            // saved first and put back after.
            row.ItemArray = SelectedTerminalPaymentMethod.ItemArray;
            row.Id = id;

            PSPDataSource.Table.Rows.Add(row);
            // DataItemCount still holds the count from the last binding, which equals the index of
            // the appended row: with 3 rows at 0 to 2, the clone is selected at 3.
            this.GridViewPsp.SelectedIndex = this.DetailsViewPsp.PageIndex = this.DetailsViewPsp.DataItemCount;
        }

        protected void DeleteProvider_Click(object sender, EventArgs e)
        {
            this.SelectedTerminalPaymentMethod.Delete();
            // AcceptChanges removes the deleted row from the table at once; the -1 selection lets
            // the next Page_Load pick the first enabled row.
            this.PSPDataSource.Table.AcceptChanges();
            this.DetailsViewPsp.PageIndex = 0;
            this.GridViewPsp.SelectedIndex = -1;
        }

        protected void ButtonRestore_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(this.FileUpload1.PostedFile.FileName))
                {
                    this.LabelInfo.Text = "No file has been selected for upload";
                    return;
                }

                Stream strm = this.FileUpload1.PostedFile.InputStream;
                TerminalConfiguration dataSource = new TerminalConfiguration();
                // The upload is read in Backup form but saved in Normal form; if reading throws,
                // the current configuration is left in place.
                dataSource.ReadXml(strm, TerminalConfiguration.ConfigurationType.Backup);
                TerminalContext.Current.DataSource = dataSource;
                dataSource.WriteXml(TerminalContext.Current.DataSourceFile, TerminalConfiguration.ConfigurationType.Normal);

                // The grid's table is pointed at the new data source so it no longer shows the
                // replaced one.
                this.PSPDataSource.Table = TerminalContext.Current.DataSource.TerminalPaymentMethod;
                this.LabelInfo.Text = "Configuration file uploaded successfully";
            }
            catch (Exception ex)
            {
                this.LabelInfo.Text = ex.Message;
            }
        }

        protected void ButtonBackup_Click(object sender, EventArgs e)
        {
            using (StringWriter sw = new StringWriter())
            {
                // The Backup form is built in memory and sent as a UTF-8 attachment; Response.End
                // stops the rest of the page from rendering.
                TerminalContext.Current.DataSource.WriteXml(sw, TerminalConfiguration.ConfigurationType.Backup);
                Response.Clear();
                Response.AddHeader("content-disposition", "attachment; filename=\"configuration.backup.xml\"");
                Response.BinaryWrite(Encoding.UTF8.GetBytes(sw.ToString()));
                Response.End();
            }
        }

        protected void GridView_OnRowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType != DataControlRowType.Header && e.Row.RowType != DataControlRowType.Footer)
            {
                // Find first enabled terminal
                TerminalConfiguration.TerminalPaymentMethodRow first = this._FindFirstEnabledTerminalPaymentMethod();

                if (first == null)
                {
                    // None is enabled, show the row
                    e.Row.Visible = true;
                    return;
                }

                TerminalConfiguration.TerminalPaymentMethodRow paymentMethod = (TerminalConfiguration.TerminalPaymentMethodRow)
                    ((System.Data.DataRowView)(e.Row.DataItem)).Row;

                // Rows are matched by Uid, not by reference.
                if (paymentMethod.Uid == first.Uid)
                {
                    // Show this terminal method
                    e.Row.Visible = true;
                    return;
                }

                // Make sure this terminal method is not enabled
                if (paymentMethod.Enabled)
                {
                    // Binding the grid has a side effect: every enabled row other than the first
                    // is switched off, leaving at most one enabled.
                    paymentMethod.Enabled = false;
                }

                // Hide this terminal method
                e.Row.Visible = false;
            }
        }


        /// <summary>
        /// Finds the first enabled terminal payment method.
        /// </summary>
        private TerminalConfiguration.TerminalPaymentMethodRow _FindFirstEnabledTerminalPaymentMethod()
        {
            // Table order decides which enabled row counts as first.
            foreach (TerminalConfiguration.TerminalPaymentMethodRow paymentMethod in PSPDataSource.Table.Rows)
            {
                if (paymentMethod.Enabled)
                {
                    return paymentMethod;
                }
            }

            // None is enabled
            return null;
        }
    }
}
