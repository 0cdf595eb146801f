/*
 * Exposes the eShop.System adapter service. The constructor binds method names to handler
 * delegates, and each handler reads a request message and writes its results or error codes into
 * the response message. Creating and upgrading a shop are long linear sequences of eShopCreator
 * steps on one creator instance. Each step returns false on failure; the handler then sets a
 * numeric error code and message on the response head, appends to the creator's report, saves it
 * and returns. Listing shops asks the Fusion.User service for all users, then asks it again for
 * each shop user's connections to read a version number. Connect takes a connection configuration
 * and, for a database connection, opens and probes the database before storing it for the session.
 */
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Adapter.Services;
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

namespace Evvilix.eShop.Adapter
{
	/// <summary>
	/// Adapter service registered under the name eShop.System. Its handlers are all private, so
	/// callers outside this class reach them through the method table built in the constructor.
	/// </summary>
	public class SystemService : AdapterService
	{
		/// <summary>
		/// Each AddMethod call pairs a public method name with a role string, a body type and a
		/// handler delegate. CreateEshop, UpgradeEshop and GetEshopList are bound as instance
		/// methods because they use this instance's MyEndpoint and MyAddress.
		/// </summary>
		public SystemService(IFusionServer server, eShopAdapter parent) : base("eShop.System", server)
		{
			// Connect and SetupConnection pass null as the body type, while the other five
			// registrations declare IMessageBody.
			AddMethod("Connect", "eShopAdministrator", null, new AdapterMethod(SystemService.Connect), true);
			// SetupConnection is the only registration made without the final true argument.
			AddMethod("SetupConnection", "eShopAdministrator", null, new AdapterMethod(SystemService.SetupConnection));
			AddMethod("CreateEshop", "Administrator", typeof(IMessageBody), new AdapterMethod(this.CreateEshop), true);
			AddMethod("UpgradeEshop", "Administrator", typeof(IMessageBody), new AdapterMethod(this.UpgradeEshop), true);
			AddMethod("DeleteEshop", "Administrator", typeof(IMessageBody), new AdapterMethod(SystemService.DeleteEshop), true);
			AddMethod("GetEshopList", "Administrator", typeof(IMessageBody), new AdapterMethod(this.GetEshopList), true);
			// SystemStatus is registered with null where every other method gives
			// eShopAdministrator or Administrator.
			AddMethod("SystemStatus", null, typeof(IMessageBody), new AdapterMethod(GetSystemStatus), true);
		}

		/// <summary>
		/// Stores whatever SystemStatus.GetSystemStatus returns under the Status key; neither the
		/// request nor the session is read.
		/// </summary>
		private void GetSystemStatus(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			response.Body["Status"] = eShop.Lib.Common.SystemStatus.GetSystemStatus();
		}
		/// <summary>
		/// Runs the full creation sequence for one new shop. FetchParameters comes first and the
		/// existence check second. From CreateUser onward, every failure path also calls
		/// creator.Cleanup(response); the two exits before CreateUser do not. On success the
		/// response body gets installsuccess set to "true".
		/// </summary>
		private void CreateEshop(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			// One creator holds all state for this request, including the report text that each
			// exit path writes out through SaveReport.
			eShopCreator creator = new eShopCreator();
			// The report is started before any step, so even an early abort saves a report that
			// carries the start time.
			creator.Report.Append(String.Format("Create eShop started at {0}", DateTime.Now));
			try
			{
				#region Fetch users parameters from the request message
				// All later steps run on this same creator instance and read its ClientName,
				// ErpSystem and UserId, so this call comes first. eShopAdapter.DefaultPath is
				// passed as the adapter's base folder, the same root from which webRootPath is
				// built further down.
				if (!creator.FetchParameters(request, response, MyEndpoint, MyAddress, eShopAdapter.DefaultPath))
				{
					creator.Report.Append("Aborted while fetching input data - see error Logging.");
					// SaveReport is called on every exit path of this method, including this first
					// one, so each attempt leaves a report. No error code is set on the response
					// head at this exit.
					creator.SaveReport();
					return;
				}
				#endregion

				#region Check if User already exists, creating a new would be overwrite the existing

				// Creation stops when the shop's Fusion user already exists. UpgradeEshop uses the
				// same check the other way round and stops when the user is missing.
				if (creator.ExistsUser())
				{
					// eShopError.SetError is given the response, the DataNotAvailable code and a
					// text naming the client, and the string it returns is logged as an error.
					string errorMessage = eShopError.SetError(response, eShopErrorCode.DataNotAvailable, String.Format("Fusion User for client {0}", creator.ClientName));
					Logging.Log(LogContent.Error, errorMessage);
					creator.Report.Append("Aborted - A user for this eShop already exists.");
					creator.SaveReport();
					return;
				}

				#endregion

				#region Create the eShop user

				// From here on, every failure path does the same things in the same order: set its
				// own error code and message, append an abort line, save the report, then call
				// Cleanup(response).
				if (!creator.CreateUser(response))
				{
					response.Head.ErrorCode = -36000;
					response.Head.ErrorMessage = "Create eShop failed. Create eShop user failed";
					creator.Report.Append("Aborted - Create user failed.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Create the client folder and copy files to it

				// A false return covers both creating the client folder and copying files into it;
				// the error text does not say which of the two failed.
				if (!creator.CreateClientFolder(response))
				{
					response.Head.ErrorCode = -36001;
					response.Head.ErrorMessage = "Create eShop failed. Could not create the client folder and/or copy files to the client folder";
					creator.Report.Append("Aborted - could not create the client folder and/or copy files to the client folder");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Create the repository

				// The current session user's full name is passed in, so session.CurrentUser must
				// be set. A null user throws a NullReferenceException here and ends in the catch
				// block with code -36027.
				if (!creator.CreateRepository(response, session.CurrentUser.Fullname))
				{
					response.Head.ErrorCode = -36002;
					response.Head.ErrorMessage = "Create eShop failed. Could not create Repository for this eShop";
					creator.Report.Append("Aborted - could not create Repository for this eShop");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Create the document filearea

				// Four fileareas are created in a fixed order: Documents, Images, Templates and
				// Web. Images is the only one passed false for both flags; the other three pass
				// true for both.
				if (!creator.CreateFilearea(response, "Documents", true, true))
				{
					response.Head.ErrorCode = -36003;
					response.Head.ErrorMessage = "Create eShop failed. Could not create Document filearea";
					creator.Report.Append("Aborted - could not create Document filearea");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Create the images filearea

				if (!creator.CreateFilearea(response, "Images", false, false))
				{
					response.Head.ErrorCode = -36004;
					response.Head.ErrorMessage = "Create eShop failed. Could not create Images filearea";
					creator.Report.Append("Aborted - could not create Images filearea");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Create the filearea that store generic molds/templates on a per eShop basis

				// Templates is created here and filled further down by FillTemplatesFilearea. Web
				// is likewise created before the FillFilearea calls that copy into it.
				if (!creator.CreateFilearea(response, "Templates", true, true))
				{
					response.Head.ErrorCode = -36005;
					response.Head.ErrorMessage = "Create eShop failed. Could not create Templates filearea";
					creator.Report.Append("Aborted - could not create Templates filearea");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Create the filearea that will hold web components and my.config files

				if (!creator.CreateFilearea(response, "Web", true, true))
				{
					response.Head.ErrorCode = -36006;
					response.Head.ErrorMessage = "Create eShop failed. Could not create Web filearea";
					creator.Report.Append("Aborted - could not create Web filearea");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Save the Database Connection

				// Only the exact, case-sensitive values Business and Global save ERP connections.
				// Any other ErpSystem value skips this region without error and goes straight to
				// CreateDatabase.
				if (creator.ErpSystem == "Business")
				{
					if (!creator.SaveBusinessDbConnection(response)) //also add the Database connection if any exists
					{
						response.Head.ErrorCode = -36007;
						response.Head.ErrorMessage = "Create eShop failed. Could not create Business filearea";
						creator.Report.Append("Aborted - could not save Business connection");
						creator.SaveReport();
						creator.Cleanup(response);
						return;
					}
				}
				else if (creator.ErpSystem == "Global")
				{
					// Global goes through SaveGlobalConnections and fails with -36008, where
					// Business fails with -36007.
					if (!creator.SaveGlobalConnections(response)) //also add the Database connection if any exists
					{
						response.Head.ErrorCode = -36008;
						response.Head.ErrorMessage = "Create eShop failed. Could not save Global connections";
						creator.Report.Append("Aborted - could not save Global connections");
						creator.SaveReport();
						creator.Cleanup(response);
						return;
					}
				}

				#endregion

				#region Create the Database for the eShop and a new user accessing it

				// The shop database is created after the ERP connections and directly before
				// SaveDbConnection, which stores the connection for the shop database.
				if (!creator.CreateDatabase(response))
				{
					response.Head.ErrorCode = -36009;
					response.Head.ErrorMessage = "Create eShop failed. Could not create the Database";
					creator.Report.Append("Aborted - could not create the Database");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Save the Database Connection evvilix eShop database

				if (!creator.SaveDbConnection(response))
				{
					response.Head.ErrorCode = -36010;
					response.Head.ErrorMessage = "Create eShop failed. Could not save the Database connection for Evvilix eShop";
					creator.Report.Append("Aborted - could not save the Database connection for Evvilix eShop");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Fetch all templates and overwrite any existing template

				// On creation, FillTemplatesFilearea is called with false as its second argument.
				// UpgradeEshop calls UpgradeTemplatesFilearea at this point instead.
				if (!creator.FillTemplatesFilearea(response, false))
				{
					response.Head.ErrorCode = -36011;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Templates Filearea with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Templates Filearea with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Fetch all images and overwrite any existing image

				// The same FillImagesFilearea call is made again, unchanged, during an upgrade.
				if (!creator.FillImagesFilearea(response))
				{
					response.Head.ErrorCode = -36012;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Images Filearea with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Images Filearea with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}

				#endregion

				// All Web sub-fills below copy from subfolders of this adapter path into the "Web"
				// filearea, named as the web application's folders are (admin, styles, scripts and
				// content in lower case: the shop's folder keeps these names, and Linux tells case).
				var webRootPath = String.Format("{0}\\Files\\Web", eShopAdapter.DefaultPath);
				#region Web: Admin
				// Each Web sub-fill passes the filearea name, the shared root, a source subfolder,
				// a target folder name, true, the *.* pattern and a final number. Admin, Aspx, Bin
				// and Images pass 1000, 2000, 3000 and 4000; every later fill passes 5000.
				if (!creator.FillFilearea(response, "Web", webRootPath, "admin", "admin", true, "*.*", 1000))
				{
					response.Head.ErrorCode = -36013;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Filearea with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Filearea with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Aspx
				// Aspx is the only sub-fill with an empty target name. Every other call repeats
				// the source folder name, except Bin, which is written in lower case as bin.
				if (!creator.FillFilearea(response, "Web", webRootPath, "Aspx", "", true, "*.*", 2000))
				{
					response.Head.ErrorCode = -36014;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Filearea with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Filearea with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Bin
				if (!creator.FillFilearea(response, "Web", webRootPath, "Bin", "bin", true, "*.*", 3000))
				{
					response.Head.ErrorCode = -36015;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Filearea with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Filearea with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Images
				if (!creator.FillFilearea(response, "Web", webRootPath, "Images", "Images", true, "*.*", 4000))
				{
					response.Head.ErrorCode = -36016;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Filearea with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Filearea with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion
				#region Web: Styles
				if (!creator.FillFilearea(response, "Web", webRootPath, "styles", "styles", true, "*.*", 5000))
				{
					response.Head.ErrorCode = -36017;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Filearea with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Filearea with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion
				#region Web: Config
				if (!creator.FillFilearea(response, "Web", webRootPath, "Config", "Config", true, "*.*", 5000))
				{
					response.Head.ErrorCode = -36018;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Filearea with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Filearea with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Resources
				if (!creator.FillFilearea(response, "Web", webRootPath, "Resources", "Resources", true, "*.*", 5000))
				{
					response.Head.ErrorCode = -36019;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Filearea with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Filearea with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Js
				// Codes jump from -36019 to -36030 here: Js, Themes and Pages get -36030, -36031
				// and -36032.
				if( !creator.FillFilearea(response, "Web", webRootPath, "Js", "Js", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36030;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web JS file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web JS file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Themes
				if( !creator.FillFilearea(response, "Web", webRootPath, "Themes", "Themes", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36031;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Themes file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Themes file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Pages
				if( !creator.FillFilearea(response, "Web", webRootPath, "Pages", "Pages", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36032;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Pages file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Pages file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Controls
				// Controls and the five fills after it all set -36033, so only the ErrorMessage
				// text tells which folder failed.
				if( !creator.FillFilearea(response, "Web", webRootPath, "Controls", "Controls", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Controls file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Controls file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Areas
				if( !creator.FillFilearea(response, "Web", webRootPath, "Areas", "Areas", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Areas file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Areas file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Scripts
				if( !creator.FillFilearea(response, "Web", webRootPath, "scripts", "scripts", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Scripts file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Scripts file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Plugins
				if( !creator.FillFilearea(response, "Web", webRootPath, "Plugins", "Plugins", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Plugins file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Plugins file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Content
				if( !creator.FillFilearea(response, "Web", webRootPath, "content", "content", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web Content file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Contents file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: App_Data
				// App_Data is the last Web fill in creation; UpgradeEshop has no App_Data fill.
				if( !creator.FillFilearea(response, "Web", webRootPath, "App_Data", "App_Data", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Create eShop failed. Could not fill Web App_Data file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web App_Data file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Initialize the connection for the eShop user
				// Connections are set up for creator.UserId only after all fileareas and the shop
				// database connection exist, and before the scheduled tasks are added.
				if (!creator.SetupConnections(response, creator.UserId))
				{
					response.Head.ErrorCode = -36020;
					response.Head.ErrorMessage = "Create eShop failed. Could not Setup the connections for this user.";
					creator.Report.Append("Aborted - could not Setup the connections for this user.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Update/Add the files for the scheduled tasks
				if (!creator.AddScheduledTasks(response))
				{
					response.Head.ErrorCode = -36021;
					response.Head.ErrorMessage = "Create eShop failed. Could not add scheduled tasks for this user.";
					creator.Report.Append("Aborted - could not add scheduled tasks for this user.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Try logging on the user to validate the new connection
				// LogonNewUser comes after SetupConnections and AddScheduledTasks, and before the
				// product group import and the profile export to the ERP.
				if (!creator.LogonNewUser(response))
				{
					response.Head.ErrorCode = -36022;
					response.Head.ErrorMessage = "Create eShop failed. Could not logon with the new user.";
					creator.Report.Append("Aborted - could not logon with the new user.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Import product groups from ERP
				// Product groups are imported only after the logon check has passed; a false
				// return ends creation with -36023.
				if (!creator.ImportProductGroups(response))
				{
					response.Head.ErrorCode = -36023;
					response.Head.ErrorMessage = "Create eShop failed. Import product groups from ERP failed.";
					creator.Report.Append("Aborted - Import product groups from ERP failed.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Create the eShop Config file
				// The eShop config file is written near the end, after the import, and its failure
				// also runs Cleanup.
				if( !creator.CreateEshopConfig(response) ){
					response.Head.ErrorCode = -36024;
					response.Head.ErrorMessage = "Create eShop failed. Create the eShop Config file.";
					creator.Report.Append("Aborted - Could not Create the eShop Config file.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region  Export Profiles to ERP
				// Profiles are exported to the ERP before the scheduler is started.
				if( !creator.ExportProfilesToErp(response) ){
					response.Head.ErrorCode = -36025;
					response.Head.ErrorMessage = "Create eShop failed. Could not export profiles to ERP.";
					creator.Report.Append("Aborted - Could not export profiles to ERP.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Start the scheduler to force the newly added tasks to be scheduled.
				// StartScheduler is the only creation step called without the response, so on
				// failure the error code and message come only from this block.
				if (!creator.StartScheduler())
				{
					response.Head.ErrorCode = -36026;
					response.Head.ErrorMessage = "Create eShop failed. Could not start the task scheduler.";
					creator.Report.Append("Aborted - Could not start the task scheduler.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion
			}
			catch (Exception e)
			{
				// Any exception thrown by a step or by this method lands here, for instance from a
				// null session.CurrentUser. The method then follows the same
				// save-report-and-Cleanup path as a failed step, with code -36027.
				response.Head.ErrorCode = -36027;
				string errMsg = "Unexpected error occured: " + e.Message;
				// Walks the inner-exception chain and adds each message in parentheses. For
				// example, an outer exception with message A wrapping one with message B gives
				// "Unexpected error occured: A (B)".
				while (e.InnerException != null)
				{
					e = e.InnerException;
					errMsg = errMsg + " (" + e.Message + ")";
				}
				response.Head.ErrorMessage = errMsg;
				creator.Report.Append("An unhandled exception occured: " + errMsg);
				creator.SaveReport();
				creator.Cleanup(response);
				return;
			}
			// Reached only when every step returned true. installsuccess is set as the string
			// "true", not a bool, and no error code is set on this path.
			response.Body["installsuccess"] = "true";
			// Writes to the process console in addition to the report.
			System.Console.WriteLine("Eshop created");
			creator.Report.Append(String.Format("Create new eShop finished successfully at: {0}", DateTime.Now));
			creator.SaveReport();
		}
		/// <summary>
		/// Builds a table of shop users with the string columns userid, eshop and versionno. It
		/// fetches all users from the Fusion.User service and keeps those whose id starts with
		/// eShop. and is long enough. For each of these it asks the same service for the user's
		/// connections to read a versionno property. A failed or throwing lookup leaves versionno
		/// empty instead of failing the request.
		/// </summary>
		private void GetEshopList(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{

			// The GetUsers command carries the caller's session id, so the user list is fetched
			// under the caller's session.
			Message message = new Message(MessageType.Command, new MessageBody(), base.MyAddress, new Address("Fusion.User"));
			message.Head.SessionId = session.SessionId;
			message.Head.Method = "GetUsers";

			DataTable dtEshops = new DataTable();
			dtEshops.Columns.Add("userid", typeof(string));
			dtEshops.Columns.Add("eshop", typeof(string));
			dtEshops.Columns.Add("versionno", typeof(string));

			// SameThread is set on both kinds of command sent here. SendMessage is given 5000 for
			// the user list and 2000 for each connection lookup, and a null reply counts as no
			// response.
			message.Head.SameThread = true;
			IMessage msgResp = base.MyEndpoint.SendMessage(message, new int?(5000));
			if (msgResp != null)
			{
				// A missing users value, or one that is not a DataTable, sets a BodyNoObject error
				// naming users and returns without an eshoplist.
				object obj = msgResp.Body["users"];
				if (obj != null && obj is DataTable)
				{
					DataTable dtUsers = (DataTable) obj;

					// extracting all users from the fusion user thread, even users that may not be an eshop user
					foreach (DataRow row in dtUsers.Rows)
					{
						// The as-cast gives null for DBNull or non-string values, and such rows
						// are skipped.
						string userid = row["UserId"] as string;
						// Length > 7 means at least eight characters, so Substring(7) below always
						// returns at least one character. For example, a 12-character id yields a
						// 5-character shop name.
						if (userid != null && userid.Length > 7 && userid.Substring(0, 6) == "eShop.")
						{
							DataRow eRow = dtEshops.NewRow();
							string name = userid.Substring(7);
							eRow["eshop"] = name;
							eRow["userid"] = userid;
							// bFoundVersionNo stays false in each of these cases: the reply is
							// missing, the reply has a non-zero ErrorCode, there is no connections
							// collection, no eShop connection carries a string versionno, or
							// anything in the try block throws.
							bool bFoundVersionNo = false;
							try
							{
								// Each shop user gets a fresh GetConnections command, with the
								// user id in its body under userid.
								Message mcGetConnection = new Message(MessageType.Command, new MessageBody(), base.MyAddress, new Address("Fusion.User"));
								mcGetConnection.Head.SessionId = session.SessionId;
								mcGetConnection.Head.Method = "GetConnections";
								mcGetConnection.Head.SameThread = true;
								MessageBody mbGetConnection = new MessageBody();
								mbGetConnection["userid"] = userid;
								mcGetConnection.Body = mbGetConnection;
								IMessage msgRespConnection = base.MyEndpoint.SendMessage(mcGetConnection, new int?(2000));
								if ((msgRespConnection != null) && (msgRespConnection.Head.ErrorCode == 0))
								{
									// The as-cast gives null for a missing value or one that is
									// not a collection, and the user then keeps an empty
									// versionno.
									ICollection collection = msgRespConnection.Body["connections"] as ICollection;
									if (collection != null)
									{
										// foreach casts each element to ConnectionConfiguration.
										// An element of another type throws InvalidCastException,
										// which the empty catch below absorbs, so the user keeps
										// versionno empty unless a value was already written.
										foreach (ConnectionConfiguration connection in collection)
										{
											// Only connections whose Type is exactly eShop are
											// read. If several carry a string versionno, the last
											// one in the collection wins.
											if ((connection.Type != "Business") && 
												(connection.Type != "Global") &&
												(connection.Type == "eShop"))
											{	
												Property verProp = connection.Props["versionno"] as Property;
												if (verProp != null)
												{
													string valProp = verProp.Value as string;
													if (valProp != null)
													{
														eRow["versionno"] = valProp;
														bFoundVersionNo = true;
													}
												}
											}
										}
									}
								}
							}
							catch (System.Exception) {}
							if (!bFoundVersionNo)
							{
								// An empty string rather than DBNull is stored, so every row has a
								// string versionno.
								eRow["versionno"] = "";			
							}
							dtEshops.Rows.Add(eRow);
						}
					}
					// The table goes into the body even when no user matched; it then has its
					// three columns and no rows.
					response.Body["eshoplist"] = dtEshops;
				}
				else
				{
					string message2 = FusionTexts.SetError(response, FusionErrorCode.BodyNoObject, new object[]
					{
						"users"
					});
					Logging.Log(LogContent.Error, message2);
					return;
				}
			}
			else
			{
				// No reply to GetUsers sets a NoResponse error naming the service and method, and
				// leaves eshoplist unset.
				string message3 = FusionTexts.SetError(response, FusionErrorCode.NoResponse, new object[]
				{
					"Fusion.Users:GetUsers"
				});
				Logging.Log(LogContent.Error, message3);
				return;
			}
		}
		/// <summary>
		/// Brings an existing shop up to date with one creator, in the same style as CreateEshop
		/// but with codes from -35001, and with an AppendLine naming each step before it runs.
		/// Documents, Images and Templates are created only when missing, while Web is deleted,
		/// recreated and refilled. Unlike creation, it does not log on the user, import product
		/// groups or write the eShop config file, and it calls InvalidateUser before exporting
		/// profiles.
		/// </summary>
		private void UpgradeEshop(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			eShopCreator creator = new eShopCreator();
			creator.Report.Append(String.Format("Upgrade started: {0}", DateTime.Now));
			try
			{
				// The AppendLine entries before each step leave a trail in the saved report that
				// shows the last step reached.
				creator.Report.AppendLine("FetchParameters entered.");
				#region Fetch users parameters from the request message
				// Unlike the same exit in CreateEshop, this failure sets -35001 and a message on
				// the response head itself.
				if (!creator.FetchParameters(request, response, MyEndpoint, MyAddress, eShopAdapter.DefaultPath))
				{
					response.Head.ErrorCode = -35001;
					response.Head.ErrorMessage = "Aborted while fetching input data - see error Logging.";
					creator.Report.Append("Aborted while fetching input data - see error Logging.");
					creator.SaveReport();
					return;
				}
				#endregion

				creator.Report.AppendLine("Load the existing eShop user for this eShop, this user must exist.");
				#region Load the user for this eShop (make sure it already exists)
				// Here the user must already exist. DataNotFound is passed to eShopError.SetError,
				// and the head's ErrorCode and ErrorMessage are then set directly to -35002.
				if (!creator.ExistsUser())
				{
					string errorMessage = eShopError.SetError(response, eShopErrorCode.DataNotFound, String.Format("Fusion User for client {0}", creator.ClientName));
					Logging.Log(LogContent.Error, errorMessage);
					response.Head.ErrorCode = -35002;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not find the Fusion User";
					creator.Report.Append("Aborted - Could not find the Fusion User");
					creator.SaveReport();
					return;
				}
				#endregion

				#region Upgrade the user for this eShop
				creator.Report.AppendLine("UpgradeUser.");
				// UpgradeUser receives the caller's session as well as the response.
				if (!creator.UpgradeUser(response, session))
				{
					string errorMessage = eShopError.SetError(response, eShopErrorCode.UpgradeFailed, String.Format("Could not upgrade the user for client {0}", creator.ClientName));
					Logging.Log(LogContent.Error, errorMessage);
					response.Head.ErrorCode = -35003;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not upgrade the Fusion User";
					creator.Report.Append("Aborted - Could not upgrade the Fusion User");
					creator.SaveReport();
					return;
				}
				#endregion

				creator.Report.AppendLine("ExistsClientFolder.");
				#region Make sure the client folder exists
				if (!creator.ExistsClientFolder())
				{
					string errorMessage = eShopError.SetError(response, eShopErrorCode.DataNotFound, String.Format("client {0}", creator.ClientName));
					Logging.Log(LogContent.Error, errorMessage);
					response.Head.ErrorCode = -35004;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not find client folder";
					creator.Report.Append("Aborted - Could not find client folder");
					creator.SaveReport();
					return;
				}
				#endregion

				creator.Report.AppendLine("Upgrade the client folder (system.config and database model).");
				#region Upgrade the client folder (system.config and database model)
				// UpgradeClientFolder runs only after ExistsClientFolder has returned true.
				if (!creator.UpgradeClientFolder(response))
				{
					string errorMessage = eShopError.SetError(response, eShopErrorCode.UpgradeFailed, String.Format("Could not upgrade the client folder for client {0}", creator.ClientName));
					Logging.Log(LogContent.Error, errorMessage);
					response.Head.ErrorCode = -35005;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not upgrade the Client Folder";
					creator.Report.Append("Aborted - Could not upgrade the Client Folder");
					creator.SaveReport();
					return;
				}
				#endregion

				creator.Report.AppendLine("Check if the repository exists, if it does not exists, create it.");
				#region Check if the repository exists, if it does not exists, create it
				// When GetRepositoryInfo returns false, the repository is created with the current
				// user's full name; when it returns true, creation is skipped.
				if (!creator.GetRepositoryInfo())
				{
					if (!creator.CreateRepository(response, session.CurrentUser.Fullname))
					{
						response.Head.ErrorCode = -35006;
						response.Head.ErrorMessage = "Upgrade eShop failed - Could not find repository or create a new one.";
						creator.Report.Append("Aborted - Could not create repository");
						creator.SaveReport();
						return;
					}
				}
				#endregion

				creator.Report.AppendLine("Create the Documents filearea if it does not exists.");
				#region Create the Documents filearea if it does not exists
				// ExistsFilearea guards creation, so an existing Documents filearea is neither
				// recreated nor refilled by this method.
				if (!creator.ExistsFilearea("Documents"))
				{
					if (!creator.CreateFilearea(response, "Documents", true, true))
					{
						response.Head.ErrorCode = -35007;
						response.Head.ErrorMessage = "Upgrade eShop failed - Could not find Documents filearea or create a new one";
						creator.Report.Append("Aborted - Could not create Documents filearea");
						creator.SaveReport();
						return;
					}
				}
				#endregion

				creator.Report.AppendLine("Create the Images filearea if it does not exists.");
				#region Create the Images filearea if it does not exists
				// Images is created only if it is missing, and in either case it is refilled by
				// FillImagesFilearea further down.
				if (!creator.ExistsFilearea("Images"))
				{
					if (!creator.CreateFilearea(response, "Images", false, false))
					{
						response.Head.ErrorCode = -35008;
						response.Head.ErrorMessage = "Upgrade eShop failed - Could not find the Images filearea or create a new one";
						creator.Report.Append("Aborted - Could not create Images filearea");
						creator.SaveReport();
						return;
					}
				}
				#endregion

				creator.Report.AppendLine("Creates the Templates filearea if it does not exists.");
				#region Creates the Templates filearea if it does not exists
				// Templates is created only if it is missing and is later brought up to date
				// through UpgradeTemplatesFilearea.
				if (!creator.ExistsFilearea("Templates"))
				{
					if (!creator.CreateFilearea(response, "Templates", true, true))
					{
						response.Head.ErrorCode = -35009;
						response.Head.ErrorMessage = "Upgrade eShop failed - Could not find the Templates filearea or create a new one";
						creator.Report.Append("Aborted - Could not create Templates filearea");
						creator.SaveReport();
						return;
					}
				}
				#endregion

				creator.Report.AppendLine("Deletes the Web filearea.");
				#region Deletes the Web filearea
				// Web is deleted and recreated on every upgrade, then refilled from the adapter's
				// Web folders below.
				if (!creator.DeleteFilearea("Web"))
				{
					response.Head.ErrorCode = -35029;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not delete Web filearea";
					creator.Report.Append("Aborted - Could not create Web filearea");
					creator.SaveReport();
					return;
				}
				#endregion

				creator.Report.AppendLine("Creates the Web filearea.");
				#region Creates the Web filearea
				if (!creator.CreateFilearea(response, "Web", true, true))
				{
					response.Head.ErrorCode = -35010;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not create the Web filearea";
					creator.Report.Append("Aborted - Could not create Web filearea");
					creator.SaveReport();
					return;
				}
				#endregion

				creator.Report.AppendLine("Updates the ERP connection info.");
				#region Create the ERP connection info
				// As in creation, only the exact values Business and Global save ERP connections;
				// any other value skips to UpgradeDatabase.
				if (creator.ErpSystem == "Business")
				{
					if (!creator.SaveBusinessDbConnection(response))
					{
						response.Head.ErrorCode = -35011;
						response.Head.ErrorMessage = "Upgrade eShop failed - Could not save BusinessConnection";
						creator.Report.Append("Aborted - Could not save BusinessConnection");
						creator.SaveReport();
						return;
					}
				}
				else if (creator.ErpSystem == "Global")
				{
					if (!creator.SaveGlobalConnections(response))
					{
						response.Head.ErrorCode = -35012;
						response.Head.ErrorMessage = "Upgrade eShop failed - Could not save GlobalConnection";
						creator.Report.Append("Aborted - Could not save GlobalConnection");
						creator.SaveReport();
						return;
					}
				}
				#endregion

				creator.Report.AppendLine("Upgrades an existing evvilix - eShop database.");
				#region Creates or Updates an existing evvilix - eShop database
				// UpgradeDatabase takes the place of CreateDatabase, and SaveDbConnection follows
				// it as it does in creation.
				if (!creator.UpgradeDatabase(response))
				{
					response.Head.ErrorCode = -35013;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Upgrade the Evvilix Database";
					creator.Report.Append("Aborted - Could not Upgrade the Evvilix Database");
					creator.SaveReport();
					return;
				}
				#endregion
				creator.Report.AppendLine("Save the Database Connection for the evvilix - eShop.");
				#region Save the Database Connection evvilix eShop database
				// Unlike the earlier upgrade exits, this one also calls Cleanup(response) after
				// saving the report.
				if (!creator.SaveDbConnection(response))
				{
					response.Head.ErrorCode = -36013;
					response.Head.ErrorMessage = "Create eShop failed. Could not save the Database connection for Evvilix eShop";
					creator.Report.Append("Aborted - could not save the Database connection for Evvilix eShop");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				creator.Report.AppendLine("Upgrades the templates.");
				#region Upgrades the templates.
				if (!creator.UpgradeTemplatesFilearea(response))
				{
					response.Head.ErrorCode = -35014;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Upgrade the Templates Filearea";
					creator.Report.Append("Aborted - Could not Upgrade the Templates Filearea");
					creator.SaveReport();
					return;
				}
				#endregion

				creator.Report.AppendLine("Fetch all new images and overwrite any existing image.");
				#region Fetch all new images and overwrite any existing image
				if (!creator.FillImagesFilearea(response))
				{
					response.Head.ErrorCode = -35015;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Upgrade the Images Filearea";
					creator.Report.Append("Aborted - Could not Upgrade the Images Filearea");
					creator.SaveReport();
					return;
				}
				#endregion

				var webRootPath = String.Format("{0}\\Files\\Web", eShopAdapter.DefaultPath);
				creator.Report.AppendLine("Fill the Web filearea.");
				#region Fill the Web filearea
				// Admin is filled with 5000 as the final argument here, where CreateEshop passes
				// 1000. Aspx, Bin and Images keep 2000, 3000 and 4000 as in creation.
				if (!creator.FillFilearea(response, "Web", webRootPath, "admin", "admin", true, "*.*", 5000))
				{
					response.Head.ErrorCode = -35016;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Upgrade the Web Filearea with Admin files";
					creator.Report.Append("Aborted - Could not Upgrade the Web Filearea with Admin files");
					creator.SaveReport();
					return;
				}
				if (!creator.FillFilearea(response, "Web", webRootPath, "Aspx", "", true, "*.*", 2000))
				{
					response.Head.ErrorCode = -35017;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Upgrade the Web Filearea with Aspx files";
					creator.Report.Append("Aborted - Could not Upgrade the Web Filearea");
					creator.SaveReport();
					return;
				}

				if (!creator.FillFilearea(response, "Web", webRootPath, "Bin", "bin", true, "*.*", 3000))
				{
					response.Head.ErrorCode = -35018;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Upgrade the Web Filearea with Bin files";
					creator.Report.Append("Aborted - Could not Upgrade the Web Filearea");
					creator.SaveReport();
					return;
				}
				if (!creator.FillFilearea(response, "Web", webRootPath, "Images", "Images", true, "*.*", 4000))
				{
					response.Head.ErrorCode = -35019;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Upgrade the Web Filearea with Images files";
					creator.Report.Append("Aborted - Could not Upgrade the Web Filearea");
					creator.SaveReport();
					return;
				}

				if (!creator.FillFilearea(response, "Web", webRootPath, "styles", "styles", true, "*.*", 5000))
				{
					response.Head.ErrorCode = -35020;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Upgrade the Web Filearea with Styles files";
					creator.Report.Append("Aborted - Could not Upgrade the Web Filearea");
					creator.SaveReport();
					return;
				}
				if (!creator.FillFilearea(response, "Web", webRootPath, "Config", "Config", true, "*.*", 5000))
				{
					response.Head.ErrorCode = -35021;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Upgrade the Web Filearea with Config files";
					creator.Report.Append("Aborted - Could not Upgrade the Web Filearea");
					creator.SaveReport();
					return;
				}
				if (!creator.FillFilearea(response, "Web", webRootPath, "Resources", "Resources", true, "*.*", 5000))
				{
					response.Head.ErrorCode = -35022;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Upgrade the Web Filearea with Resources files";
					creator.Report.Append("Aborted - Could not Upgrade the Web Filearea");
					creator.SaveReport();
					return;
				}
				#endregion


				#region Web: Js
				// From Js onward, each fill failure reuses the -3603x codes of CreateEshop and
				// also calls Cleanup(response).
				if( !creator.FillFilearea(response, "Web", webRootPath, "Js", "Js", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36030;
					response.Head.ErrorMessage = "Upgrade eShop failed. Could not fill Web JS file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web JS file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Themes
				if( !creator.FillFilearea(response, "Web", webRootPath, "Themes", "Themes", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36031;
					response.Head.ErrorMessage = "Upgrade eShop failed. Could not fill Web Themes file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Themes file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Pages
				if( !creator.FillFilearea(response, "Web", webRootPath, "Pages", "Pages", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36032;
					response.Head.ErrorMessage = "Upgrade eShop failed. Could not fill Web Pages file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Pages file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Controls
				if( !creator.FillFilearea(response, "Web", webRootPath, "Controls", "Controls", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Upgrade eShop failed. Could not fill Web Controls file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Controls file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Plugins
				// Plugins is filled before Scripts and Areas here, the reverse of creation's
				// order: Areas, Scripts, Plugins.
				if( !creator.FillFilearea(response, "Web", webRootPath, "Plugins", "Plugins", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Upgrade eShop failed. Could not fill Web Plugins file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Plugins file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Scripts
				if( !creator.FillFilearea(response, "Web", webRootPath, "scripts", "scripts", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Upgrade eShop failed. Could not fill Web Scripts file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Scripts file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Areas
				if( !creator.FillFilearea(response, "Web", webRootPath, "Areas", "Areas", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Upgrade eShop failed. Could not fill Web Areas file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Areas file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				#region Web: Content
				if( !creator.FillFilearea(response, "Web", webRootPath, "content", "content", true, "*.*", 5000) ){
					response.Head.ErrorCode = -36033;
					response.Head.ErrorMessage = "Upgrade eShop failed. Could not fill Web Content file area with files from the eShop Adapter.";
					creator.Report.Append("Aborted - could not fill Web Content file area with files from the eShop Adapter.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				creator.Report.AppendLine("Setup (upgrade) the connections for this user.");
				#region Setup (upgrade) the connections for this user
				// Connections are set up for creator.UserId only after the Web filearea has been
				// refilled.
				if (!creator.SetupConnections(response, creator.UserId))
				{
					response.Head.ErrorCode = -35023;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not setup connections";
					creator.Report.Append("Aborted - could not setup connections");
					creator.SaveReport();
					return;
				}
				#endregion


				creator.Report.AppendLine("Adds/updates scheduled tasks.");
				#region Adds/updates scheduled tasks
				// Scheduled tasks are added or updated here, and the scheduler is started last,
				// after InvalidateUser and the profile export.
				if (!creator.AddScheduledTasks(response))
				{
					response.Head.ErrorCode = -35024;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not Add the scheduled tasks";
					creator.Report.Append("Aborted - Could not Add the scheduled tasks");
					creator.SaveReport();
					return;
				}
				#endregion

				creator.Report.AppendLine("Invalidates user's properties.");
				#region Invalidates user's properties
				// InvalidateUser takes no response, so on failure only this block's -35025 and its
				// message describe the error.
				if (!creator.InvalidateUser())
				{
					response.Head.ErrorCode = -35025;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not invalidate the user.";
					creator.Report.Append("Aborted - Could not invalidate the user.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				creator.Report.AppendLine("Export import profiles to erp.");
				#region Export Profiles to ERP
				// Profiles are exported to the ERP after the user has been invalidated; a failure
				// also calls Cleanup(response).
				if( !creator.ExportProfilesToErp(response) ){
					response.Head.ErrorCode = -35026;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not export profiles to ERP.";
					creator.Report.Append("Aborted - Could not export profiles to ERP.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion

				creator.Report.AppendLine("Force the newly added tasks to be scheduled.");
				#region Start the scheduler to force the newly added tasks to be scheduled.
				// StartScheduler is also called without the response, so its failure is reported
				// only through -35027.
				if (!creator.StartScheduler())
				{
					response.Head.ErrorCode = -35027;
					response.Head.ErrorMessage = "Upgrade eShop failed - Could not start the task scheduler.";
					creator.Report.Append("Aborted - Could not start the task scheduler.");
					creator.SaveReport();
					creator.Cleanup(response);
					return;
				}
				#endregion
			}
			catch (Exception e)
			{
				// Before the inner exceptions are walked, the report receives the outer
				// exception's message, stack trace and source. The loop leaves e at the innermost
				// exception. For example, with A wrapping B, the last report line reads
				// "Unexpected error occured: B" while ErrorMessage reads "Unexpected error
				// occured: A (B)".
				response.Head.ErrorCode = -35028;
				string errMsg = "Unexpected error occured: " + e.Message;
				creator.Report.AppendLine(errMsg);
				creator.Report.AppendLine(e.StackTrace);
				creator.Report.AppendLine(e.Source);
				while (e.InnerException != null)
				{
					e = e.InnerException;
					errMsg = errMsg + " (" + e.Message + ")";
				}
				response.Head.ErrorMessage = errMsg;
				creator.Report.AppendLine("Unexpected error occured: " + e.Message);
			}

			creator.Report.Append(String.Format("Upgrade successfully finished at {0}", DateTime.Now));
			// Writes the report for every path that leaves the try block without returning; each
			// early return has already saved the report itself.
			creator.SaveReport();
		}

		private static void DeleteEshop(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
		}
		/// <summary>
		/// Handles a connection handed in under the body key Connection. A Database connection
		/// loads the model file eShop\Config\eShop.database.model.config from the current user's
		/// home path, opens a Database with or without logon credentials, and probes the WebUser
		/// table. An eShop connection only stores its Company on the session, and any other Type
		/// leaves the response untouched.
		/// </summary>
		private static void Connect(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			// A missing body sets NoBody. A Connection value that is missing or is not a
			// ConnectionConfiguration sets ConnectionNoObject further down.
			if (request.Body == null)	
			{
				string message = FusionTexts.SetError(response, FusionErrorCode.NoBody);
				Logging.Log(LogContent.Error, message);
				return;
			}

			ConnectionConfiguration connection = request.Body["Connection"] as ConnectionConfiguration;

			if (connection == null)
			{
				string message = FusionTexts.SetError(response, FusionErrorCode.ConnectionNoObject, "Connection in eShop.System:Connect method");
				Logging.Log(LogContent.Error, message);
				return;
			}

			#region Database Connection
			if (connection.Type == "Database")
			{
				// ErrorCode is set to 2 before any check and raised to 3 only when the probe query
				// returns non-null. A failed model load or a null count therefore leaves 2 on the
				// response.
				response.Head.ErrorCode = 2;
				string modelpath = FileUtil.JoinPath(session.CurrentUser.Homepath, @"eShop\Config\eShop.database.model.config");
				// A null model stops here, with the model path in both the response message and
				// the log.
				Model model = Model.LoadConfiguration(modelpath);
				if (model == null)
				{
					string text = "Unable to load model; model path: " + modelpath;
					response.Head.ErrorMessage = text;
					Logging.Log(LogContent.Error, text);
					return;
				}
				object objDatabaseProvider;
				Database database;
				object execQuery;
				// Enum.Parse with ignoreCase true accepts the provider name in any letter case. An
				// unknown name throws ArgumentException and a null one throws
				// ArgumentNullException; this method catches neither.
				objDatabaseProvider = System.Enum.Parse(typeof(DatabaseProvider), connection.Provider, true);

				// With IntegratedSecurity set, the constructor without LogonId and Password is
				// used; otherwise both are passed along.
				if (connection.IntegratedSecurity)
				{
					database = new Database(model, connection.Server, connection.Source, connection.Owner, (DatabaseProvider)objDatabaseProvider);
				}
				else
				{
					database = new Database(model, connection.Server, connection.Source, connection.Owner, connection.LogonId, connection.Password, (DatabaseProvider) objDatabaseProvider);
				}

				// Counting WebUserNo rows serves as a probe: only a non-null result stores the
				// database for this session through eShopAdapter.SetDatabase.
				execQuery = database.ExecuteScalar("SELECT Count(WebUserNo) FROM WebUser");
				if (execQuery != null)
				{
					eShopAdapter.SetDatabase(session, database);
					response.Head.ErrorCode = 3;
				}
			}
			#endregion

			#region eShop Connection
			else if (connection.Type == "eShop")
			{
				// The company is kept in the session under the key Company; no other field of the
				// connection is used for this type.
				session["Company"] = connection.Company;
				response.Head.ErrorCode = 3;
			}
			#endregion
		}
		private static void SetupConnection(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			return;
		}
	}
}
