/*
 * Content page that decides whether to render inside the master page, which page name to show, and
 * whether a routine class cancels it. It then adds an EvvilixTemplate for that name. All of this
 * happens in OnPreInit, the stage where MasterPageFile can still be changed. With a master page,
 * the template goes into MainPlaceHolder through a MasterPageContent ITemplate. Without one, it is
 * added directly and emitted raw.
 */
using System;
using System.IO;
using System.Web.UI;

using Evvilix.Sys.Lib.Log;

using Evvilix.Sys.Lib.Template;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.eShop.Pages;

namespace Evvilix.eShop.Web.eShop
{
  /// <summary>
  /// This class performs all the logic for selecting the Master page, content page
  /// and adding the content into the master page from the tag mechanism
  /// </summary>
  public class MasterContent : BaseContentPage
  {
    protected override void OnPreInit(EventArgs e)
    {
      base.OnPreInit(e);

      // Verify if the requested page is the same with the module or the file is not existent.
      // Before clearing the value of master page, please verify the redirection URL in the class BaseContentPage
      if (CurrentPageName.Equals(Request["module"], StringComparison.OrdinalIgnoreCase) || 
        !File.Exists(Server.MapPath(MasterPageFile)))
      {
        // Reached when the module query value equals the current page name, ignoring case, or the
        // master file does not exist on disk. The page then renders without a master.
        MasterPageFile = null;

        // Use the mpage in case the print function is selected on the browser, where
        // the current page is replaced with firewall, however mpage still contains
        // the old content.
        if (!String.IsNullOrEmpty(Request["mpage"]))
        {
          // Stores the query string with mpage= rewritten to page=, so mpage=cart&x=1 becomes
          // page=cart&x=1.
          MainClass.SetAttribute("session", "mp_query", Request.QueryString.ToString().Replace("mpage=", "page="));
        }
      }
      else
      {
        string mpage = Request["mpage"];
        if (!String.IsNullOrEmpty(mpage))
        {
          // When a master page is used, mpage overrides the page to render.
          CurrentPageName = mpage;
        }
      }

      // Process the routine class (if any)
      BaseRoutineClass routineClass = MainClass.PrepareRoutineClass(CurrentPageName);
      if (routineClass != null)
      {
        ErrorCodes code = ErrorCodes.NoError;
        string message = null;

        // A true return cancels the page. The event is logged and the template named empty is
        // rendered instead.
        if (routineClass.ProcessRequest(CurrentPageName, ref code, ref message))
        {
          Logging.Log(LogContent.Event, String.Format("Routine class '{0}' has canceled the processing of page {1}; code {2}, message {3}",
                                                      routineClass, CurrentPageName, code, message));
          CurrentPageName = "empty";
        }
      }

      // The content is generated from the template named after the current page.
      EvvilixTemplate mlpcontent = new EvvilixTemplate
						{
							ID = CurrentPageName,
							EnableViewState = true,
							Visible = true,
							TemplateName = CurrentPageName
						};

      // If we are going to use the master page, so create a delegate and then load the master page and attach
      // the delegate to it, otherwise simply add the MLParse generated HTML content to the control collection
      if (!string.IsNullOrEmpty(MasterPageFile))
      {
        // The template reaches the master's MainPlaceHolder when the master instantiates this
        // content template.
        AddContentTemplate("MainPlaceHolder", new MasterPageContent(mlpcontent));
      }
      else
      {
        // Without a master, the output is written unwrapped and target attributes are left intact.
        mlpcontent.CleanTargets = false;
        mlpcontent.RawOutput = true;
        Controls.Add(mlpcontent);
      }
    }

    protected override void OnPreLoad(EventArgs e)
    {
      base.OnPreLoad(e);
    }

    // Verify the rendering was called in a FORM with the runat=server attibute
    // just override this to handle the validation
    public override void VerifyRenderingInServerForm(System.Web.UI.Control control)
    {

    }
    #region delegate for dynamic controls
    /// <summary>
    /// ITemplate that adds one pre-built control to the container that instantiates it. The same
    /// instance is added on every call.
    /// </summary>
    public class MasterPageContent : ITemplate
    {
      private readonly Control _content;

      public MasterPageContent(Control content)
      {
        _content = content;
      }

      void ITemplate.InstantiateIn(Control container)
      {
        container.Controls.Add(_content);
      }
    }
    #endregion
  }
}
