/*
 * Edits the terminal payment methods held in TerminalContext.Current.DataSource. A grid lists
 * providers and DetailsViewPsp edits the selected one, and both are kept on the same row index of
 * PSPDataSource.Table. Each post back pushes pending details edits into the tables before handlers
 * move the selection. Save writes the dataset to DataSourceFile, and backup and restore move it as
 * Backup-type XML. Row binding leaves only the first enabled provider shown.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using Galbemex.Payment.Terminal;

namespace Terminal.Demo.Controls
{
	public class ConfigurationControl : System.Web.UI.UserControl
	{
		protected TableDataSource PSPDataSource;
		protected TableDataSource GeneralDataSource;
		protected Panel Panel1;
		protected UpdatePanel UpdatePanel1;
		protected GridView GridViewPsp;
		protected HtmlGenericControl ProviderDetailsPanel;
		protected DetailsView DetailsViewPsp;
		protected DetailsView DetailsViewGeneral;
		protected LinkButton ButtonClone;
		protected LinkButton ButtonDelete;
		protected Panel Panel3;
		protected FileUpload FileUpload1;
		protected Button ButtonRestore;
		protected LinkButton LinkButtonBackup;
		protected UpdatePanel UpdatePanel3;
		protected Button ButtonSave;
		protected Label LabelInfo;

		/// <summary>
		/// Looks up the row by primary key from the details view's selected key, and returns null
		/// if no row matches.
		/// </summary>
		protected TerminalConfiguration.TerminalPaymentMethodRow SelectedTerminalPaymentMethod
		{
			get { return (Galbemex.Payment.Terminal.TerminalConfiguration.TerminalPaymentMethodRow)PSPDataSource.Table.Rows.Find(DetailsViewPsp.SelectedValue); }
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			if (this.Context.User == null || !this.Context.User.Identity.IsAuthenticated)
			{
				FormsAuthentication.RedirectToLoginPage();
				Response.End();
			}

			LabelInfo.Text = string.Empty;

			// Edits are committed before any handler changes the page index, so they land on the
			// row they were made for.
			DetailsViewPsp.UpdateItem(false);
			DetailsViewGeneral.UpdateItem(false);

			// With no selection, the first enabled provider is selected, or row 0 if none is
			// enabled.
			if (GridViewPsp.SelectedIndex < 0)
			{
				var firstEnabledPSP = _FindFirstEnabledTerminalPaymentMethod();
				if (firstEnabledPSP == null)
				{
					DetailsViewPsp.PageIndex = 0;
					GridViewPsp.SelectedIndex = 0;
				}
				else
				{
					int index = PSPDataSource.Table.Rows.IndexOf(firstEnabledPSP);
					DetailsViewPsp.PageIndex = index;
					GridViewPsp.SelectedIndex = index;
				}
			}
		}

		protected void GridViewPsp_Action(object sender, EventArgs e)
		{
			LinkButton button = (LinkButton)sender;
			DetailsViewPsp.UpdateItem(false);

			int id = 0;
			// The provider id comes from CommandArgument. An id that does not parse becomes 0. If
			// no row has that id, Find returns null and IndexOf gives -1.
			int.TryParse(button.CommandArgument, out id);

			var row = PSPDataSource.Table.Rows.Find(id);
			var index = PSPDataSource.Table.Rows.IndexOf(row);

			if (button.CommandName == "editProvider")
			{
				DetailsViewPsp.PageIndex = index;
				GridViewPsp.SelectedIndex = index;
			}
		}

		protected void Enable_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox checkbox = (CheckBox)sender;

			int pspId = 0;
			// The provider id travels in the check box's ValidationGroup.
			int.TryParse(checkbox.ValidationGroup, out pspId);

			TerminalConfiguration.TerminalPaymentMethodRow config = (Galbemex.Payment.Terminal.TerminalConfiguration.TerminalPaymentMethodRow)PSPDataSource.Table.Rows.Find(pspId);
			config.Enabled = checkbox.Checked;
			var index = PSPDataSource.Table.Rows.IndexOf(config);
			DetailsViewPsp.PageIndex = index;
			GridViewPsp.SelectedIndex = index;
		}

		protected void ButtonSave_OnClick(object sender, EventArgs e)
		{
			TerminalContext.Current.DataSource.WriteXml(TerminalContext.Current.DataSourceFile);
			LabelInfo.Text = "Changes are saved";
		}

		protected void CloneProvider_Click(object sender, EventArgs e)
		{
			TerminalConfiguration.TerminalPaymentMethodRow row = TerminalContext.Current.DataSource.TerminalPaymentMethod.NewTerminalPaymentMethodRow();
			// Copying ItemArray overwrites every column, including Id, so the new row's own Id is
			// saved and put back. This keeps the key of the original and the clone distinct.
			var idBackup = row.Id;
			row.ItemArray = SelectedTerminalPaymentMethod.ItemArray;
			row.Id = idBackup;
			PSPDataSource.Table.Rows.Add(row);
			// Selects the index equal to DetailsViewPsp's DataItemCount, where the appended row is
			// expected.
			GridViewPsp.SelectedIndex = DetailsViewPsp.PageIndex = DetailsViewPsp.DataItemCount;
		}

        protected void DeleteProvider_Click(object sender, EventArgs e)
		{
			SelectedTerminalPaymentMethod.Delete();
			// AcceptChanges commits the delete so the row leaves Rows at once. The selection of -1
			// makes the next Page_Load pick the first enabled provider.
			PSPDataSource.Table.AcceptChanges();
			GridViewPsp.SelectedIndex = DetailsViewPsp.PageIndex = -1;
		}

		protected void ButtonRestore_Click(object sender, EventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(FileUpload1.PostedFile.FileName))
				{
					LabelInfo.Text = "No file has been selected for upload";
					return;
				}

				Stream inputStream = FileUpload1.PostedFile.InputStream;
				TerminalConfiguration configuration = new TerminalConfiguration();
				// The upload is parsed into a new object, so a read that throws leaves the current
				// configuration in place and shows only the error text.
				configuration.ReadXml(inputStream, TerminalConfiguration.ConfigurationType.Backup);

				TerminalContext.Current.DataSource = configuration;
				configuration.WriteXml(TerminalContext.Current.DataSourceFile);

				// The data source is re-pointed at the new dataset's table, because the old table
				// no longer belongs to the context.
				PSPDataSource.Table = TerminalContext.Current.DataSource.TerminalPaymentMethod;

				LabelInfo.Text = "Configuration file uploaded successfully";
			}
			catch(Exception ex)
			{
				LabelInfo.Text = ex.Message;
			}
		}

		protected void ButtonBackup_Click(object sender, EventArgs e)
		{
			using (var stringWriter = new StringWriter())
			{
				// The XML is built in memory and sent as a UTF-8 attachment. Response.End then
				// stops the page from rendering after it.
				TerminalContext.Current.DataSource.WriteXml(stringWriter, TerminalConfiguration.ConfigurationType.Backup);

				Response.Clear();
				Response.AddHeader("content-disposition", @"attachment; filename=""configuration.backup.xml""");

				Response.BinaryWrite(Encoding.UTF8.GetBytes(stringWriter.ToString()));
				Response.End();
			}
		}

		/// <summary>
		/// Data rows only. With no enabled provider, every row is shown. Otherwise only the first
		/// enabled row stays visible. For example, with A disabled, B enabled and C enabled, B
		/// shows, and A and C are hidden with C's Enabled cleared.
		/// </summary>
		protected void GridView_OnRowDataBound(object sender, GridViewRowEventArgs e)
		{
			if (e.Row.RowType == DataControlRowType.Header ||
			    e.Row.RowType == DataControlRowType.Footer)
				return;

			var firstEnabledPSP = _FindFirstEnabledTerminalPaymentMethod();
			if (firstEnabledPSP == null)
			{
				e.Row.Visible = true;
				return;
			}

			var row = (TerminalConfiguration.TerminalPaymentMethodRow)((DataRowView) e.Row.DataItem).Row;
			if (row.Uid == firstEnabledPSP.Uid)
			{
				e.Row.Visible = true;
				return;
			}

			// For performance reasons; clear the enabled flag when hiding the provider to be able use a faster query for checking whether
			// there are any PSPs which needs to be shown
			if (row.Enabled)
				row.Enabled = false;
			e.Row.Visible = false;
		}

		private TerminalConfiguration.TerminalPaymentMethodRow _FindFirstEnabledTerminalPaymentMethod()
		{
			// Scans in table order and returns null when no row is enabled.
			return PSPDataSource.Table.Rows.Cast<TerminalConfiguration.TerminalPaymentMethodRow>().FirstOrDefault(row => row.Enabled);
		}
	}
}
