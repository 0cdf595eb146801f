/*
 * Edits the site's maintenance notice, which lives in the MaintenanceData singleton. Only local or
 * administrator requests that are not previews may edit. The first edit fills in defaults, and a
 * save copies the posted fields into the data and persists it. With complete lock on, Render
 * writes the page a second time, without editing controls, to app_offline.htm in the application
 * root; ASP.NET serves that file instead of running the application while it exists.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using Evvilix.Sys.Lib.Log;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;

namespace Evvilix.eShop.Web.eShop.Pages;

public class Maintenance : Page
{
    /// <summary>
    /// If set, then the request is local or from an administrator and is not a preview.
    /// </summary>
    protected bool AllowEdit { get; private set; }

    /// <summary>
    /// Returns the maintenance data object.
    /// </summary>
    protected MaintenanceData Data
    {
        get
        {
            return MaintenanceData.Instance;
        }
    }

    /// <summary>
    /// If set, then an error occured while persisting the data.
    /// </summary>
    protected string ErrorMessage { get; private set; }

    /// <summary>
    /// If set, then the rendered page is saved as the app_offline.htm file.
    /// </summary>
    protected bool CompleteLock { get; private set; }

    protected void Page_Load(object sender, EventArgs e)
    {
        string preview = Request["preview"];
        // Any preview parameter, even an empty one, turns editing off.
        AllowEdit = Request.IsLocalOrAdmin() && (preview == null);
        if (!AllowEdit)
        {
            return;
        }

        // An Until of DateTime.MinValue marks data that was never set, so defaults are applied
        // once, with a countdown ending 60 minutes from now in local time.
        if (Data.Until == DateTime.MinValue)
        {
            Data.ContactPhone = "+47 00 00 00 00";
            Data.ContactEmail = "contact@mysite.com";
            Data.EnableCountdown = true;
            Data.EstimatedMinutes = "60 Minutes *";
            Data.Until = DateTime.Now.AddMinutes(60);
            Data.Title = "This site is Down for Maintenance";
            Data.Description = "<p>This site is currently undergoing a scheduled maintenance.</p>" +
                "<p>We are sorry for the inconvenience.</p>" +
                "<p><a href=\"" + Domain.ApplicationPath + "/default.aspx\">Click here to reload the site</a></p>";
        }

        if (Request["save"] != null)
        {
            // save the changes
            SaveChanges();
        }
    }

    protected void SaveChanges()
    {
        // Each field is overwritten only when it is posted, and it is HTML-decoded before being
        // stored.
        string value = Request["title"];
        if (value != null)
        {
            Data.Title = Server.HtmlDecode(value);
        }

        value = Request["description"];
        if (value != null)
        {
            Data.Description = Server.HtmlDecode(value);
        }

        value = Request["contactEmail"];
        if (value != null)
        {
            Data.ContactEmail = Server.HtmlDecode(value);
        }

        value = Request["contactPhone"];
        if (value != null)
        {
            Data.ContactPhone = Server.HtmlDecode(value);
        }

        value = Request["estimated"];
        if (value != null)
        {
            Data.EstimatedMinutes = Server.HtmlDecode(value);
        }

        // Checkboxes post "on" only when ticked. endResponse is false so the request keeps running
        // and Render can still write the offline file.
        CompleteLock = (Request["completeLock"] == "on");
        if (CompleteLock)
        {
            Response.Redirect(Domain.ApplicationPath, false);
        }

        // Under complete lock the normal maintenance flag stays off, since app_offline.htm takes
        // over.
        Data.Enabled = ((Request["enabled"] == "on") && !CompleteLock);
        Data.EnableCountdown = (Request["enableCountdown"] == "on");
        if (Data.EnableCountdown)
        {
            // Convert the estimated minutes to a datetime.
            Match match = Regex.Match(Data.EstimatedMinutes, "[0-9]+");
            if (match.Success)
            {
                Data.Until = DateTime.Now.AddMinutes(Int32.Parse(match.Value)).ToUniversalTime();
            }
        }

        try
        {
            Data.Save();
        }
        catch (Exception ex)
        {
            Logging.Log(LogContent.eShopAndFusion, "Unable to persist the maintenance data", ex);
            // ErrorMessage starts null, so the first append gives just the message and later
            // failures are added after it.
            ErrorMessage += ex.Message;
        }
    }

    protected override void Render(HtmlTextWriter writer)
    {
        base.Render(writer);

        if (CompleteLock)
        {
            var sb = new StringBuilder();
            var sw = new StringWriter(sb);
            var temp = new HtmlTextWriter(sw);
            // AllowEdit is turned off only after the response copy has been rendered, so the
            // editor sees the form while the file gets the read-only page.
            AllowEdit = false;
            base.Render(temp);

            string html = sb.ToString();
            string bundlePath = null;
            try
            {
                bundlePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_offline.htm");
                if (File.Exists(bundlePath))
                {
                    // Remove read-only flag.
                    File.SetAttributes(bundlePath, File.GetAttributes(bundlePath) & ~FileAttributes.ReadOnly);
                }

                File.WriteAllText(bundlePath, html);
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.eShopAndFusion, "Unable to save " + bundlePath, ex);
                ErrorMessage += ex.Message;
            }
        }
    }
}
