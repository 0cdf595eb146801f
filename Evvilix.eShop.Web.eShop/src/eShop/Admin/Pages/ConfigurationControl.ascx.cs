/*
 * Admin control for editing the payment terminal configuration held in
 * TerminalContext.Current.DataSource. A grid lists the payment method rows of PSPDataSource.Table
 * and a details view edits one of them. GridViewPsp.SelectedIndex and DetailsViewPsp.PageIndex are
 * set together to the row's index in that table, so both show the same provider. Each postback
 * first commits pending edits from both details views; then handlers select, enable, clone or
 * delete rows, or swap the whole configuration through XML backup and restore.
 */
using System;
using System.Data;
using System.IO;

using Galbemex.Payment.Terminal;

namespace Evvilix.eShop.Web.eShop.Admin.Pages
{
    public class ConfigurationControl : System.Web.UI.UserControl
    {
        // quick way to add extra properties to terminal configuration
        // from http://stackoverflow.com/questions/14823736/adding-extra-properties-to-any-dataset
        protected TableDataSource PSPDataSource;
        protected TableDataSource GeneralDataSource;

        protected System.Web.UI.WebControls.Panel Panel1;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.WebControls.GridView GridViewPsp;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ProviderDetailsPanel;
        protected System.Web.UI.WebControls.DetailsView DetailsViewPsp;
        protected System.Web.UI.WebControls.DetailsView DetailsViewGeneral;
        protected System.Web.UI.WebControls.LinkButton ButtonClone;
        protected System.Web.UI.WebControls.LinkButton ButtonDelete;
        protected System.Web.UI.WebControls.Panel Panel2;
        protected System.Web.UI.WebControls.Panel Panel3;
        protected System.Web.UI.WebControls.FileUpload FileUpload1;
        protected System.Web.UI.WebControls.Button ButtonRestore;
        protected System.Web.UI.WebControls.LinkButton LinkButtonBackup;
        protected System.Web.UI.UpdatePanel UpdatePanel3;
        protected System.Web.UI.WebControls.Label LabelInfo;

        /// <summary>
        /// Looks up the details view's key value in the table's primary key; gives null when no row
        /// has that key.
        /// </summary>
        protected TerminalConfiguration.TerminalPaymentMethodRow SelectedTerminalPaymentMethod
        {
            get
            {
                return (TerminalConfiguration.TerminalPaymentMethodRow)
                    PSPDataSource.Table.Rows.Find(DetailsViewPsp.SelectedValue);
            }
        }

        public void SetStatusInfo(string status)
        {
            SetStatusInfo(status, false);
        }

        /// <summary>
        /// Errors are shown in red, other messages in black; Page_Load resets the label to empty on
        /// each request.
        /// </summary>
        public void SetStatusInfo(string status, bool isError)
        {
            LabelInfo.Text = status;
            LabelInfo.ForeColor = isError ? System.Drawing.Color.Red : System.Drawing.Color.Black;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // had to protect this from direct access as the access rules didn't work when this file was in the /dotnetpayment/bin folder.
            if (!TerminalContext.Current.AdminMode)
            {
                throw new System.Web.HttpException(403, "Forbidden");
            }
            SetStatusInfo(string.Empty);

            // UpdateItem(false) pushes the text box values into the data source without
            // validation, so edits survive the page index changes made later in this request.
            DetailsViewPsp.UpdateItem(false);
            DetailsViewGeneral.UpdateItem(false);

            // With nothing selected, the first enabled provider is selected; with none enabled,
            // row 0 is selected.
            if (GridViewPsp.SelectedIndex < 0)
            {
                var row = FindFirstEnabledTerminalPaymentMethod();
                if (row == null)
                {
                    DetailsViewPsp.PageIndex = 0;
                    GridViewPsp.SelectedIndex = 0;
                    return;
                }
                var rowIndex = PSPDataSource.Table.Rows.IndexOf(row);
                DetailsViewPsp.PageIndex = rowIndex;
                GridViewPsp.SelectedIndex = rowIndex;
            }
        }

        protected void GridViewPsp_Action(object sender, EventArgs e)
        {
            var linkButton = (System.Web.UI.WebControls.LinkButton)sender;

            // commit changed data already in text boxes in the detailsview otherwise
            // it gets cleared when page index changes.
            DetailsViewPsp.UpdateItem(false);

            var id = 0;
            // CommandArgument carries the provider Id; a non-numeric value leaves id at 0, and
            // that key is looked up.
            int.TryParse(linkButton.CommandArgument, out id);
            var row = PSPDataSource.Table.Rows.Find(id);
            var index = PSPDataSource.Table.Rows.IndexOf(row);

            // Only editProvider moves the selection; other commands just commit pending edits.
            if (linkButton.CommandName == "editProvider")
            {
                DetailsViewPsp.PageIndex = index;
                GridViewPsp.SelectedIndex = index;
            }
        }

        protected void AutoDetect_Click(object sender, EventArgs e)
        {
            // Replaces the request path with the application root while keeping scheme and host.
            // For example, path /shop/Admin/Pages/TerminalConfig.aspx with application path /shop
            // gives the site address ending in /shop, which the cancel and return URLs extend.
            var sUrl = Request.Url.GetLeftPart(UriPartial.Path).Replace(Request.Url.AbsolutePath, Request.ApplicationPath);
            TerminalContext.Current.GeneralDetails.RootURL = sUrl;
            TerminalContext.Current.GeneralDetails.CancelURL = sUrl + "/main.aspx?mpage=orderstep2";
            TerminalContext.Current.GeneralDetails.ReturnURL = sUrl + "/main.aspx?mpage=orderstep3&terminal=res";
        }

        protected void Enable_CheckedChanged(object sender, EventArgs e)
        {
            var checkBox = (System.Web.UI.WebControls.CheckBox)sender;
            var id = 0;
            // ValidationGroup carries the provider Id here; the matching row gets the checkbox
            // state and becomes the selection.
            int.TryParse(checkBox.ValidationGroup, out id);
            var terminalPaymentMethodRow = (TerminalConfiguration.TerminalPaymentMethodRow)
                PSPDataSource.Table.Rows.Find(id);
            terminalPaymentMethodRow.Enabled = checkBox.Checked;

            var rowIndex = PSPDataSource.Table.Rows.IndexOf(terminalPaymentMethodRow);
            DetailsViewPsp.PageIndex = rowIndex;
            GridViewPsp.SelectedIndex = rowIndex;
        }

        protected void CloneProvider_Click(object sender, EventArgs e)
        {
            // The new row's own Id is saved before copying every value from the selected provider
            // and restored after, so the copy keeps a distinct primary key.
            var clone = TerminalContext.Current.DataSource.TerminalPaymentMethod.NewTerminalPaymentMethodRow();

            var id = clone.Id;
            clone.ItemArray = SelectedTerminalPaymentMethod.ItemArray;
            clone.Id = id;

            PSPDataSource.Table.Rows.Add(clone);

            // The copy is appended last, so its index equals the item count from the last binding,
            // taken before it was added.
            GridViewPsp.SelectedIndex = DetailsViewPsp.PageIndex = DetailsViewPsp.DataItemCount;
        }

        protected void DeleteProvider_Click(object sender, EventArgs e)
        {
            // AcceptChanges removes the deleted row at once instead of leaving it marked deleted.
            // Clearing the selection lets the next Page_Load pick the first enabled provider.
            SelectedTerminalPaymentMethod.Delete();
            PSPDataSource.Table.AcceptChanges();

            GridViewPsp.SelectedIndex = DetailsViewPsp.PageIndex = -1;
        }

        protected void ButtonRestore_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(FileUpload1.PostedFile.FileName))
                {
                    SetStatusInfo("No file has been selected for upload", true);
                    return;
                }

                Stream stream = FileUpload1.PostedFile.InputStream;

                var ds = new TerminalConfiguration();
                // The upload is read in backup format and becomes the current configuration before
                // it is written in normal format. If that write throws, the in-memory
                // configuration is already replaced and the message goes to the status label.
                ds.ReadXml(stream, TerminalConfiguration.ConfigurationType.Backup);
                TerminalContext.Current.DataSource = ds;
                ds.WriteXml(TerminalContext.Current.DataSourceFile, TerminalConfiguration.ConfigurationType.Normal);

                // Repoints the grid's source at the new table so it stops showing the replaced
                // rows.
                PSPDataSource.Table = TerminalContext.Current.DataSource.TerminalPaymentMethod;

                SetStatusInfo("Configuration file uploaded successfully");
            }
            catch (Exception ex)
            {
                SetStatusInfo(ex.Message, true);
            }
        }

        protected void ButtonBackup_Click(object sender, EventArgs e)
        {
            using (var sw = new StringWriter())
            {
                // Uses backup format, the same format ButtonRestore_Click reads, and is sent as a
                // UTF-8 attachment.
                TerminalContext.Current.DataSource.WriteXml(sw, TerminalConfiguration.ConfigurationType.Backup);

                Response.Clear();
                Response.AddHeader("content-disposition", "attachment; filename=\"configuration.backup.xml\""); 
                Response.BinaryWrite(System.Text.Encoding.UTF8.GetBytes(sw.ToString()));
                Response.End();
            }
        }

        protected void GridView_OnRowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            if(e.Row.RowType == System.Web.UI.WebControls.DataControlRowType.Header || e.Row.RowType == System.Web.UI.WebControls.DataControlRowType.Footer)
            {
                return;
            }

            // When any provider is enabled, only the first enabled one stays visible; every other
            // row is disabled and hidden, leaving at most one enabled. With none enabled, all rows
            // show.
            var activeRow = FindFirstEnabledTerminalPaymentMethod();
            if (activeRow == null)
            {
                e.Row.Visible = true;
                return;
            }

            var dataRow = (TerminalConfiguration.TerminalPaymentMethodRow)((DataRowView)e.Row.DataItem).Row;
            if (dataRow.Uid == activeRow.Uid)
            {
                e.Row.Visible = true;
            }
            else
            {
                if (dataRow.Enabled)
                {
                    dataRow.Enabled = false;
                }
                e.Row.Visible = false;
            }
        }

        /// <summary>
        /// Scans rows in table order and returns the first one with Enabled set, or null;
        /// TerminalConfig uses this to set CreditCardEnabled.
        /// </summary>
        public TerminalConfiguration.TerminalPaymentMethodRow FindFirstEnabledTerminalPaymentMethod()
        {
            foreach (TerminalConfiguration.TerminalPaymentMethodRow each in PSPDataSource.Table.Rows)
            {
                if (each.Enabled)
                {
                    return each;
                }
            }
            return null;
        }
    }
}
