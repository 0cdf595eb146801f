/*
 * Edits the follow-up configuration of payment clients and of the merchants under each client, for
 * the Posten and Bbs payment providers. The client grid and details view are bound to
 * BaseDataSource. The provider grid and details view are re-pointed to PostenDataSource or
 * BbsDataSource, depending on the selected client's Psp, and Text1–Text4 carry the provider-level
 * fields. Before any action changes the selection, it first calls UpdateClientConfig and then
 * UpdateProviderConfig. Those calls push unsaved edits into the in-memory config, so switching
 * rows loses nothing. Only ButtonSave writes the Base, Posten and Bbs configs out.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Galbemex.Payment.Bbs;
using Galbemex.Payment.Posten;

namespace Galbemex.Payment.Admin
{
	public class ConfigFollowup : System.Web.UI.Page
	{
		protected CustomDataSource BaseDataSource;
		protected CustomDataSource PostenDataSource;
		protected CustomDataSource BbsDataSource;
		protected Panel BasePanel;
		protected UpdatePanel BaseUpdatePanel;
		protected GridView BaseGridView;
		protected DetailsView BaseDetailsView;
		protected LinkButton CloneClientLink;
		protected LinkButton DeleteClientLink;
		protected Panel ProviderPanel;
		protected UpdatePanel ProviderUpdatePanel;
		protected Label Header1;
		protected TextBox Text1;
		protected Label Header2;
		protected TextBox Text2;
		protected Label Header3;
		protected TextBox Text3;
		protected Label Header4;
		protected TextBox Text4;
		protected GridView ProviderGridView;
		protected DetailsView ProviderDetailsView;
		protected LinkButton CloneMerchantLink;
		protected LinkButton DeleteMerchantLink;
		protected UpdateProgress UpdateProgress1;
		protected UpdatePanel SaveUpdatePanel;
		protected Button ButtonSave;
		protected Label LabelSaved;

		/// <summary>
		/// Runs on every request, before the click and selection handlers.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			// Anonymous or unauthenticated users are sent to the login page, and Response.End
			// stops the rest of the page from running.
			if (this.Context.User == null || this.Context.User.Identity == null || !this.Context.User.Identity.IsAuthenticated)
			{
				FormsAuthentication.RedirectToLoginPage();
				Response.End();
			}

			// On first load, selecting the first client fills the provider grid and the text
			// boxes. With no client rows, nothing is selected and the provider side stays unbound.
			if (!IsPostBack)
			{
				if (BaseGridView.Rows.Count > 0)
				{
					BaseGridView.SelectedIndex = 0;
					// The handler ignores its arguments, so nulls are passed when it is called
					// directly.
					BaseGridView_SelectedIndexChanged(null, null);
				}
			}
			// Cleared on each request, so "Changes are saved" shows only on the post back that
			// saved.
			LabelSaved.Text = "";
		}

		/// <summary>
		/// Edits are copied into the config objects first, because the three Save calls persist
		/// only what those objects hold at that moment.
		/// </summary>
		protected void ButtonSave_Click(object sender, EventArgs e)
		{
			UpdateClientConfig();
			UpdateProviderConfig();

			Base.Config.GetConfig().Save();
			Posten.Config.GetConfig().Save();
			Bbs.Config.GetConfig().Save();

			LabelSaved.Text = "Changes are saved";
		}

		protected void ClientLink_Click(object sender, EventArgs e)
		{
			UpdateClientConfig();
			UpdateProviderConfig();

			LinkButton link = (LinkButton)sender;
			if (link.CommandName == "editClient")
			{
				// If CommandArgument does not parse, TryParse leaves 0 and the first row is
				// selected; "3" selects row 3.
				int clientIndex = 0;
				int.TryParse(link.CommandArgument, out clientIndex);

				BaseGridView.SelectedIndex = clientIndex;
				BaseGridView_SelectedIndexChanged(null, null);
			}
		}

		protected void MerchantLink_Click(object sender, EventArgs e)
		{
			UpdateClientConfig();
			UpdateProviderConfig();

			LinkButton link = (LinkButton)sender;
			if (link.CommandName == "editMerchant")
			{
				int merchantIndex = 0;
				int.TryParse(link.CommandArgument, out merchantIndex);

				ProviderGridView.SelectedIndex = merchantIndex;
				ProviderGridView_SelectedIndexChanged(null, null);
			}
		}

		protected void CloneClientLink_Click(object sender, EventArgs e)
		{
			UpdateClientConfig();
			UpdateProviderConfig();

			// SelectedValue is the data key of the selected client row, and every config lookup
			// below uses it.
			string clientKey = BaseGridView.SelectedValue.ToString();

			CloneClient(clientKey);

			BaseGridView.DataBind();
			// Selects the index equal to the details view's DataItemCount. With three clients
			// counted there (indices 0–2), that is index 3, just past them, where the clone is
			// expected.
			BaseGridView.SelectedIndex = BaseDetailsView.PageIndex = BaseDetailsView.DataItemCount;
			BaseGridView_SelectedIndexChanged(null, null);
		}

		protected void DeleteClientLink_Click(object sender, EventArgs e)
		{
			UpdateClientConfig();
			UpdateProviderConfig();

			string clientKey = BaseGridView.SelectedValue.ToString();

			// DeleteClient refuses to remove the last client of a PSP. The selection is then left
			// unchanged.
			if (DeleteClient(clientKey))
			{
				BaseGridView.DataBind();
				// After a delete the first client is selected, and its provider controls are
				// rebound.
				BaseGridView.SelectedIndex = BaseDetailsView.PageIndex = 0;
				BaseGridView_SelectedIndexChanged(null, null);
			}
		}

		protected void CloneMerchantLink_Click(object sender, EventArgs e)
		{
			UpdateClientConfig();
			UpdateProviderConfig();

			string clientKey = BaseGridView.SelectedValue.ToString();
			string merchantKey = ProviderGridView.SelectedValue.ToString();

			CloneMerchant(clientKey, merchantKey);

			// The provider controls are re-pointed at the client's PSP data source before they
			// rebind, so the cloned merchant is listed.
			InitDataSource(clientKey);
			ProviderGridView.DataBind();
			// Same index rule as for clients: the index is the count shown, so the new merchant
			// appended at the end is selected.
			ProviderGridView.SelectedIndex = ProviderDetailsView.PageIndex = ProviderDetailsView.DataItemCount;
		}

		protected void DeleteMerchantLink_Click(object sender, EventArgs e)
		{
			UpdateClientConfig();
			UpdateProviderConfig();

			string clientKey = BaseGridView.SelectedValue.ToString();
			string merchantKey = ProviderGridView.SelectedValue.ToString();

			if (DeleteMerchant(clientKey, merchantKey))
			{
				// Rebinds the provider controls to the client's PSP data source, then selects the
				// first merchant.
				InitDataSource(clientKey);
				ProviderGridView.DataBind();
				ProviderGridView.SelectedIndex = ProviderDetailsView.PageIndex = 0;
			}
		}

		/// <summary>
		/// The details view pages one client at a time, so its page index must match the grid row.
		/// Then the provider controls are bound to this client's PSP and its text fields are
		/// loaded.
		/// </summary>
		protected void BaseGridView_SelectedIndexChanged(object sender, EventArgs e)
		{
			BaseDetailsView.PageIndex = BaseGridView.SelectedIndex;

			string clientKey = BaseGridView.SelectedValue.ToString();
			InitDataSource(clientKey);
			InitWebControls(clientKey);

			// Always select 1st provider within client.
			if (ProviderGridView.Rows.Count > 0)
			{
				ProviderGridView.SelectedIndex = 0;
				ProviderGridView_SelectedIndexChanged(null, null);
			}
		}

		protected void ProviderGridView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// One merchant per details page, so page index equals grid row index.
			ProviderDetailsView.PageIndex = ProviderGridView.SelectedIndex;
		}

		/// <summary>
		/// UpdateItem(false) writes the details view fields through its data source without
		/// validation, then the grid is rebound to show them.
		/// </summary>
		private void UpdateClientConfig()
		{
			BaseDetailsView.UpdateItem(false);
			BaseGridView.DataBind();
		}

		/// <summary>
		/// Order matters. The text boxes are written into the PSP section first, then the data
		/// source is re-pointed so the details view update goes to the selected client's PSP.
		/// </summary>
		private void UpdateProviderConfig()
		{
			string clientKey = BaseGridView.SelectedValue.ToString();

			UpdateFromWebControls(clientKey);
			InitDataSource(clientKey);
			ProviderDetailsView.UpdateItem(false);
			ProviderGridView.DataBind();
		}

		/// <summary>
		/// Sets which client the PSP data source serves and binds both provider controls to it by
		/// ID. An unknown Psp leaves them bound as before.
		/// </summary>
		private void InitDataSource(string clientKey)
		{
			string client = Base.Config.GetConfig().GetSection().Clients[clientKey].Name;
			string psp = Base.Config.GetConfig().GetSection().Clients[clientKey].Psp;

			switch (psp)
			{
				case "Posten":
					PostenDataSource.Client = client;
					ProviderGridView.DataSourceID = "PostenDataSource";
					ProviderDetailsView.DataSourceID = "PostenDataSource";
					break;

				case "Bbs":
					BbsDataSource.Client = client;
					ProviderGridView.DataSourceID = "BbsDataSource";
					ProviderDetailsView.DataSourceID = "BbsDataSource";
					break;

				default:
					// Do nothing...
					break;
			}
		}

		/// <summary>
		/// Loads the PSP section for the client into the labelled text boxes. Posten uses
		/// Text1–Text3, Bbs uses Text1–Text2, and Text4 is hidden in both. An unknown Psp leaves
		/// the controls as they were.
		/// </summary>
		private void InitWebControls(string clientKey)
		{
			string client = Base.Config.GetConfig().GetSection().Clients[clientKey].Name;
			string psp = Base.Config.GetConfig().GetSection().Clients[clientKey].Psp;

			string followupUrl, secretWord;

			switch (psp)
			{
				case "Posten":
					followupUrl = ((PspConfigSection)Posten.Config.GetConfig().GetSection(client)).FollowupUrl.Value;
					secretWord = Posten.Config.GetConfig().GetSection(client).SecretWord.Value;
					string apiVersion = Posten.Config.GetConfig().GetSection(client).ApiVersion.Value;

					Header1.Text = "Request URL:";
					Text1.Text = followupUrl;

					Header2.Text = "Merchant Secret:";
					Text2.Text = secretWord;

					Header3.Text = "API Version:";
					Text3.Text = apiVersion;
					Header3.Visible = true; Text3.Visible = true;

					Header4.Visible = false;
					Text4.Visible = false;
					break;

				case "Bbs":
					followupUrl = ((PspConfigSection)Bbs.Config.GetConfig().GetSection(client)).FollowupUrl.Value;
					secretWord = Bbs.Config.GetConfig().GetSection(client).Password.Value;

					Header1.Text = "Request URL:";
					Text1.Text = followupUrl;

					Header2.Text = "Merchant Password:";
					Text2.Text = secretWord;

					Header3.Visible = false;
					Text3.Visible = false;

					Header4.Visible = false;
					Text4.Visible = false;
					break;

				default:
					// Do nothing...
					break;
			}
		}





		/// <summary>
		/// Inverse of InitWebControls, using the same field mapping. For Bbs, Text3 is ignored.
		/// </summary>
		private void UpdateFromWebControls(string clientKey)
		{
			string client = Base.Config.GetConfig().GetSection().Clients[clientKey].Name;
			string psp = Base.Config.GetConfig().GetSection().Clients[clientKey].Psp;

			switch (psp)
			{
				case "Posten":
					((PspConfigSection)Posten.Config.GetConfig().GetSection(client)).FollowupUrl.Value = Text1.Text;
					Posten.Config.GetConfig().GetSection(client).SecretWord.Value = Text2.Text;
					Posten.Config.GetConfig().GetSection(client).ApiVersion.Value = Text3.Text;
					break;

				case "Bbs":
					((PspConfigSection)Bbs.Config.GetConfig().GetSection(client)).FollowupUrl.Value = Text1.Text;
					Bbs.Config.GetConfig().GetSection(client).Password.Value = Text2.Text;
					break;

				default:
					// Do nothing...
					break;
			}
		}

		/// <summary>
		/// The clone's name is the client Name plus "_Cloned", so "Shop" becomes "Shop_Cloned". The
		/// PSP section is copied under that name, then the base client entry is copied from
		/// clientKey.
		/// </summary>
		private void CloneClient(string clientKey)
		{
			string client = Base.Config.GetConfig().GetSection().Clients[clientKey].Name;
			string psp = Base.Config.GetConfig().GetSection().Clients[clientKey].Psp;

			switch (psp)
			{
				case "Posten":
					Posten.Config.GetConfig().CloneSection(client, client + "_Cloned");
					break;
				case "Bbs":
					Bbs.Config.GetConfig().CloneSection(client, client + "_Cloned");
					break;
			}
			Base.Config.GetConfig().GetSection().CloneClient(clientKey, client + "_Cloned", false);
		}

		/// <summary>
		/// Counts every client with the same Psp, including the one being deleted. Two Bbs clients
		/// give 2, so the client is removed: first its base entry, then its PSP section by name. A
		/// sole Posten client gives 1, so the method returns false and nothing changes.
		/// </summary>
		private bool DeleteClient(string clientKey)
		{
			string client = Base.Config.GetConfig().GetSection().Clients[clientKey].Name;
			string psp = Base.Config.GetConfig().GetSection().Clients[clientKey].Psp;

			int clientCounter = 0;

			foreach (Base.Client element in (Base.Config.GetConfig().GetSection().Clients))
			{
				if (element.Psp.Equals(psp))
				{
					clientCounter++;
				}
			}

			if (clientCounter > 1)
			{
				Base.Config.GetConfig().GetSection().Clients.Remove(clientKey);

				switch (psp)
				{
					case "Posten":
						Posten.Config.GetConfig().RemoveSection(client);
						break;
					case "Bbs":
						Bbs.Config.GetConfig().RemoveSection(client);
						break;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies one merchant inside the client's PSP section. Other Psp values do nothing.
		/// </summary>
		private void CloneMerchant(string clientKey, string merchantKey)
		{
			string client = Base.Config.GetConfig().GetSection().Clients[clientKey].Name;
			string psp = Base.Config.GetConfig().GetSection().Clients[clientKey].Psp;

			switch (psp)
			{
				case "Posten":
					((PspConfigSection)Posten.Config.GetConfig().GetSection(client)).CloneMerchant(merchantKey);
					break;
				case "Bbs":
					((PspConfigSection)Bbs.Config.GetConfig().GetSection(client)).CloneMerchant(merchantKey);
					break;
			}
		}

		/// <summary>
		/// Keeps at least one merchant per client. A section with one merchant returns false, as
		/// does an unknown Psp.
		/// </summary>
		private bool DeleteMerchant(string clientKey, string merchantKey)
		{
			string client = Base.Config.GetConfig().GetSection().Clients[clientKey].Name;
			string psp = Base.Config.GetConfig().GetSection().Clients[clientKey].Psp;

			switch (psp)
			{
				case "Posten":
					if (((PspConfigSection)Posten.Config.GetConfig().GetSection(client)).Merchants.Count > 1)
					{
						((PspConfigSection)Posten.Config.GetConfig().GetSection(client)).Merchants.Remove(merchantKey);
						return true;
					}
					break;

				case "Bbs":
					if (((PspConfigSection)Bbs.Config.GetConfig().GetSection(client)).Merchants.Count > 1)
					{
						((PspConfigSection)Bbs.Config.GetConfig().GetSection(client)).Merchants.Remove(merchantKey);
						return true;
					}
					break;
			}
			return false;
		}
	}
}
