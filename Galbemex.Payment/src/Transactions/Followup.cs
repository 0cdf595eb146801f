/*
 * Exposes payment commands to COM callers. Connect checks the client's credentials, takes the
 * payment provider and trace flag from the client record, and loads the matching factory through
 * Manager. Each command then checks that a client is connected, asks the factory for a command
 * object and runs it with trimmed arguments and a parsed InternalRef. It writes the returned
 * transaction id back through the ref parameter and returns the command's result string.
 * Disconnect clears the connection, so commands throw until the next Connect.
 */
namespace Galbemex.Payment.Transactions
{
  using System;
  using System.Runtime.InteropServices;
  using System.Security.Principal;
  using Base;
  using Interfaces;

  /// <summary>
  /// Fixed GUID is the COM class identity clients bind to; changing it breaks registered callers.
  /// </summary>
  [
    GuidAttribute("4025EDDE-F30C-11DB-9C1D-6DB156D89593"),
    ComVisible(true)
  ]
  public class Followup : IFollowup
  {
    /// <summary>
    /// Null means no client has connected yet; Connect uses this to start tracing only once.
    /// </summary>
    private bool? m_trace;
    private string m_psp;
    private IFactory m_factory;
    /// <summary>
    /// Acts as the connection flag. It is set only at the end of a Connect that succeeded, after
    /// the factory was created.
    /// </summary>
    private GenericPrincipal m_principal;

    public Followup()
    {
      // Forces TLS 1.2 process-wide for all outgoing connections, not just this instance.
      System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
      m_psp = null;
      // Removing first keeps the handler registered once however many instances are created.
      AppDomain.CurrentDomain.AssemblyResolve -= Utilities.AssemblyResolve;
      AppDomain.CurrentDomain.AssemblyResolve += Utilities.AssemblyResolve;
    }

    public bool Tracing
    {
      // False before the first successful Connect.
      get { return m_trace ?? false; }
    }

    private void VerifyAuthentication()
    {
      // Every command calls this first. Because m_principal is set only after m_factory is
      // non-null, passing this check also means a factory is available.
      if (m_principal == null)
      {
        throw new Exceptions.ExecuteException("Client not authorized");
      }
    }

    /// <summary>
    /// A second Connect without Disconnect throws. Returns false when the credentials fail, and
    /// throws when the provider factory cannot be loaded.
    /// </summary>
    public bool Connect(string client, string password)
    {
      if (m_principal != null)
      {
        throw new Exceptions.ExecuteException(string.Format("Client '{0}' already authorized", client));
      }
      string[] roles;
      // A null result means the credentials were rejected; roles are used only to build the
      // principal.
      Client clientData = Utilities.VerifyUser(client, password, out roles);
      if (clientData != null)
      {
        // Tracing starts only on the first successful connect of this instance; later connects
        // keep the existing trace setup.
        if (m_trace.HasValue == false)
        {
          Utilities.StartTracing(clientData.Name);
        }
        // If the factory cannot be created, m_psp and m_trace are already updated but m_principal
        // stays null. The instance stays disconnected, and Connect can be called again.
        m_psp = clientData.Psp;
        m_trace = clientData.Trace;
        m_factory = Manager.CreateFactory(m_psp, m_trace ?? false);
        if (m_factory == null)
        {
          throw new Exceptions.ExecuteException(string.Format("Creating factory for PSP '{0}' failed", m_psp));
        }
        GenericIdentity identity = new GenericIdentity(clientData.Name);
        m_principal = new GenericPrincipal(identity, roles);
        // Written only when the client's trace flag is on.
        System.Diagnostics.Trace.WriteLineIf(Tracing, string.Format("\r\n{0}\r\nConnecting client '{1}' ok", DateTime.Now, client));
        return true;
      }
      // Failed attempts are always traced, whatever the trace flag says.
      System.Diagnostics.Trace.WriteLine(string.Format("\r\n{0}\r\nConnecting client '{1}' failed", DateTime.Now, client));
      return false;
    }

    /// <summary>
    /// m_psp and m_trace stay set, so a later Connect skips StartTracing.
    /// </summary>
    public void Disconnect()
    {
      VerifyAuthentication();
      System.Diagnostics.Trace.WriteLineIf(Tracing, string.Format("\r\n{0}\r\nDisconnecting client '{1}' ok", DateTime.Now, m_principal.Identity.Name));
      // The trace line above reads the identity name, so it must run before the principal is
      // cleared.
      m_principal = null;
      m_factory = null;
    }

    public string Ping()
    {
      VerifyAuthentication();
      try
      {
        // Each call builds a new command object from the connected client's name and the current
        // trace flag.
        IPing ping = m_factory.CreatePing(new CParams(m_principal.Identity.Name, Tracing));
        if (ping == null)
        {
          throw new Exceptions.CommandException(string.Format("Command 'Ping' not implemented for this PSP ({0})", m_psp));
        }
        return ping.Execute();
      }
      catch (Exceptions.PspException)
      {
        // PspException passes through without a trace line; any other exception is traced and then
        // rethrown unchanged.
        throw;
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(string.Format("\r\n{0}\r\nNon-PspException: {1}", DateTime.Now, e.Message));
        throw;
      }
    }

    public string Authorize(string cardNumber, string cardCode, string cardExpire, decimal amount, string currency,  bool exactAmount, bool autoCapture, string internalRef, ref string transactionId)
    {
      VerifyAuthentication();
      try
      {
        IAuthorize authorize = m_factory.CreateAuthorize(new CParams(m_principal.Identity.Name, Tracing));
        if (authorize == null)
        {
          throw new Exceptions.CommandException(string.Format("Command 'Authorize' not implemented for this PSP ({0})", m_psp));
        }
        // Any null string argument throws NullReferenceException from Trim before reaching the
        // provider.
        authorize.Execute(cardNumber.Trim(), cardCode.Trim(), cardExpire.Trim(), amount, currency.Trim(), exactAmount, autoCapture, new InternalRef(internalRef.Trim()));
        // The caller's transactionId changes only after Execute returns. If Execute throws, it
        // keeps the value passed in.
        transactionId = authorize.TransactionId.Trim();
        // With auto capture a Sale follows on the authorized transaction id, and both results are
        // joined with a comma. The Sale updates transactionId again.
        if (authorize.AutoCapture)
        {
          // Sale goes through the public method, so it checks the connection again and trims
          // internalRef itself. If Sale throws, transactionId still holds the authorization's id.
          // Example: results "A1" and "S1" are returned as "A1,S1".
          return authorize.Result()
                 + "," +
                 (Sale(amount, currency, internalRef, ref transactionId));
        }
        return authorize.Result();
      }
      catch (Exceptions.PspException)
      {
        throw;
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(string.Format("\r\n{0}\r\nNon-PspException: {1}", DateTime.Now, e.Message));
        throw;
      }
    }

    public string Refund(decimal amount, string currency, string internalRef, ref string transactionId)
    {
      VerifyAuthentication();
      try
      {
        IRefund refund = m_factory.CreateRefund(new CParams(m_principal.Identity.Name, Tracing));
        if (refund == null)
        {
          throw new Exceptions.CommandException(string.Format("Command 'Refund' not implemented for this PSP ({0})", m_psp));
        }
        // The caller's transaction id goes to the provider. A null id, currency or internalRef
        // throws NullReferenceException from Trim.
        refund.Execute(amount, currency.Trim(), new InternalRef(internalRef.Trim()), transactionId.Trim());
        transactionId = refund.TransactionId.Trim();
        return refund.Result();
      }
      catch (Exception e)
      {
        // Behaves like the two catch clauses in the other commands: only non-PspException errors
        // are traced before rethrowing.
        if (e is Exceptions.PspException == false)
        {
          System.Diagnostics.Trace.WriteLine(string.Format("\r\n{0}\r\nNon-PspException: {1}", DateTime.Now, e.Message));
        }
        throw;
      }
    }

    public string Sale(decimal amount, string currency, string internalRef, ref string transactionId)
    {
      VerifyAuthentication();
      try
      {
        ISale sale = m_factory.CreateSale(new CParams(m_principal.Identity.Name, Tracing));
        if (sale == null)
        {
          throw new Exceptions.CommandException(string.Format("Command 'Sale' not implemented for this PSP ({0})", m_psp));
        }
        // The transaction passed in is the one the sale refers to. After Execute, transactionId is
        // replaced with the id the provider returns.
        sale.Execute(amount, currency.Trim(), new InternalRef(internalRef.Trim()), transactionId.Trim());
        transactionId = sale.TransactionId.Trim();
        return sale.Result();
      }
      catch (Exceptions.PspException)
      {
        throw;
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(string.Format("\r\n{0}\r\nNon-PspException: {1}", DateTime.Now, e.Message));
        throw;
      }
    }

    public string VoidAuthorize(decimal amount, string currency, string internalRef, ref string transactionId)
    {
      VerifyAuthentication();
      try
      {
        IVoidAuthorize voidAuthorize = m_factory.CreateVoidAuthorize(new CParams(m_principal.Identity.Name, Tracing));
        if (voidAuthorize == null)
        {
          throw new Exceptions.CommandException(string.Format("Command 'VoidAuthorize' not implemented for this PSP ({0})", m_psp));
        }
        // Takes the id of the authorization to cancel and replaces it with the id reported by the
        // provider.
        voidAuthorize.Execute(amount, currency.Trim(), new InternalRef(internalRef.Trim()), transactionId.Trim());
        transactionId = voidAuthorize.TransactionId.Trim();
        return voidAuthorize.Result();
      }
      catch (Exceptions.PspException)
      {
        throw;
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(string.Format("\r\n{0}\r\nNon-PspException: {1}", DateTime.Now, e.Message));
        throw;
      }
    }

    public string VoidRefund(decimal amount, string currency, string internalRef, ref string transactionId)
    {
      VerifyAuthentication();
      try
      {
        IVoidRefund voidRefund = m_factory.CreateVoidRefund(new CParams(m_principal.Identity.Name, Tracing));
        if (voidRefund == null)
        {
          throw new Exceptions.CommandException(string.Format("Command 'VoidRefund' not implemented for this PSP ({0})", m_psp));
        }
        // Takes the id of the refund to cancel. The same trim and write-back rules apply as for
        // Refund.
        voidRefund.Execute(amount, currency.Trim(), new InternalRef(internalRef.Trim()), transactionId.Trim());
        transactionId = voidRefund.TransactionId.Trim();
        return voidRefund.Result();
      }
      catch (Exceptions.PspException)
      {
        throw;
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(string.Format("\r\n{0}\r\nNon-PspException: {1}", DateTime.Now, e.Message));
        throw;
      }
    }

    public string VoidSale(decimal amount, string currency, string internalRef, ref string transactionId)
    {
      VerifyAuthentication();
      try
      {
        IVoidSale voidSale = m_factory.CreateVoidSale(new CParams(m_principal.Identity.Name, Tracing));
        if (voidSale == null)
        {
          throw new Exceptions.CommandException(string.Format("Command 'VoidSale' not implemented for this PSP ({0})", m_psp));
        }
        // Takes the id of the sale to cancel. transactionId is overwritten only if Execute
        // succeeds.
        voidSale.Execute(amount, currency.Trim(), new InternalRef(internalRef.Trim()), transactionId.Trim());
        transactionId = voidSale.TransactionId.Trim();
        return voidSale.Result();
      }
      catch (Exceptions.PspException)
      {
        throw;
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(string.Format("\r\n{0}\r\nNon-PspException: {1}", DateTime.Now, e.Message));
        throw;
      }
    }
  }
}
