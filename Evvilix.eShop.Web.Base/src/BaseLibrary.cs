/*
 * Holds the state of one shopper's session: case-insensitive tables of data and routine objects,
 * the web user, customer and contact records, attribute dictionaries at page, request and session
 * scope, and the chosen culture and module. Page attributes live in the current HTTP context's
 * item store, not on this object, so each request gets its own. Dispose releases the held objects
 * once and clears the record references.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Permissions;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;
using static System.GC;
using static System.StringComparer;
using DataClassList = System.Collections.Generic.Dictionary<string, Evvilix.eShop.Web.Base.BaseDataClass>;
using RoutineClassList = System.Collections.Generic.Dictionary<string, Evvilix.eShop.Web.Base.BaseRoutineClass>;

namespace Evvilix.eShop.Web.Base
{
  [Serializable]
  public class BaseLibrary : IDisposable
  {
    private bool m_disposed;

    public BaseLibrary()
    {
      DataClassList = new DataClassList(OrdinalIgnoreCase);
      RoutineClassList = new RoutineClassList(OrdinalIgnoreCase);

      SessionAttributes = new Dictionary<String, object>(OrdinalIgnoreCase);
      RequestAttributes = new Dictionary<String, object>(OrdinalIgnoreCase);
      TransferableAttributes = new Dictionary<String, String>(OrdinalIgnoreCase);
    }

    public DataClassList DataClassList { get; private set; }
    public RoutineClassList RoutineClassList { get; private set; }

    public bool IsGuest
    {
      get;
      set;
    }

    public BaseDataClass WebUser
    {
        get;
        set;
    }

    public BaseDataClass Customer { get; set; }
    public BaseDataClass Contact { get; set; }

    public IDictionary<string, object> PageAttributes
    {
        get
        {
            // Needs a current HTTP context; the dictionary is created on the first read in a
            // request and reused by later reads in that same request.
            var dictionary = Domain.Context.Items[nameof(PageAttributes)] as IDictionary<string, object>;
            if (dictionary == null)
                Domain.Context.Items[nameof(PageAttributes)] = dictionary = new Dictionary<String, object>(OrdinalIgnoreCase);
            return dictionary;
        }
    }

    public IDictionary<string, object> RequestAttributes
    {
        get;
        private set;
    }

    public IDictionary<string, object> SessionAttributes
    {
        get;
        private set;
    }

    public Dictionary<string, string> TransferableAttributes
    {
        get;
        set;
    }

    ///<summary>
    ///Gets the current culture.
    ///</summary>
    public String CurrentCulture
    {
        get
        {
            // An empty culture name gives the invariant culture, whose Name is "", so this returns
            // "" until a culture is set.
            if (CultureInfo == null)
                CultureInfo = new CultureInfo("", true);
            return CultureInfo.Name;
        }
        // Null or empty input falls back to the invariant culture, the same as the getter's
        // default.
        set { CultureInfo = String.IsNullOrEmpty(value) ? new CultureInfo("", true) : new CultureInfo(value, true); }
    }

    public CultureInfo CultureInfo
    {
      get;
      set;
    }
    public Module CurrentModule
    {
      get;
      set;
    }
    public eShopSession eShopSession
    {
      get;
      set;
    }

    [Obsolete("Use the ErpServer from Main class.")]
    public ErpBaseServer ErpServer => Main.ErpServer;
    
    public void Dispose()
    {
      Dispose(true);
      // After an explicit dispose the finalizer has nothing left to do, so it is skipped.
      SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // The flag turns repeat calls into no-ops.
      if (m_disposed == false)
      {
        // From the finalizer this is false, so other managed objects, which may already be
        // finalized, are left alone.
        if (disposing)
        {
          Utilities.DisposeObject(RoutineClassList);
          Utilities.DisposeObject(DataClassList);

          Utilities.DisposeObject(RequestAttributes);
          Utilities.DisposeObject(SessionAttributes);

          Utilities.DisposeObject(Customer);
          Utilities.DisposeObject(Contact);
          Utilities.DisposeObject(WebUser);
          Utilities.DisposeObject(eShopSession);

          // Later reads of these records return null, while the dictionaries stay assigned.
          eShopSession = null;
          WebUser = null;
          Customer = null;
          Contact = null;
        }
        m_disposed = true;
      }
    }

    ~BaseLibrary()
    {
      Dispose(false);
    }
  }
}
