/*
 * User control that produces login tokens for CustomerNo or ActorNo, and the site's base address
 * for building login links.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.Base;

namespace Plugin.AgentLogin
{
  public class login_hash : System.Web.UI.UserControl
  {
    public string CustomerNo { get; set; }
	  public bool Permanent { get; set; }

    public string Hash
    {
      get
      {
        return LoginFunctions.CreateLoginHash(Domain.MainClass, CustomerNo ?? ActorNo);
      }
    }
    public string PermanentHash {
      get {
        // Hash prefers CustomerNo, while PermanentHash prefers ActorNo whenever it is set.
        return LoginFunctions.CreatePermanentHash(Domain.MainClass, this.CustomerNo, this.ActorNo);
      }
    }
    public bool Full { get; set; }

    public string ActorNo { get; set; }

    protected string FullUrl
    {
      get
      {
        return "http" + (Request.IsSecureConnection ? "s" : "") + "://" + Request.Url.Host + ((!Request.Url.IsDefaultPort) ? String.Format(":{0}", Request.Url.Port) : "");
      }
    }
  }
}
