/*
 * Hosts the authentication endpoint of the Fusion server and owns the service objects that answer
 * system, user, file, mail and scheduling requests. Initiate must run after FusionServer has been
 * set: it opens the "Fusion.Authentication" endpoint, hooks ProcessAuthentication to incoming
 * messages and builds each service from the server reference. Every non-null authentication
 * message gets exactly one response addressed back to its sender. Logon, Logoff and
 * IsAuthenticated create, end or check sessions kept by FusionContext. Dispose releases the
 * endpoint and services once, guarded by a flag, and the finalizer only marks the object as
 * disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;
using Utils = Evvilix.Sys.Lib.Utils;

namespace Evvilix.Fusion.Server
{
   /// <summary>
   /// Exported through MEF as an IFusionAdapter; the Name and Roles values are metadata read by the
   /// importing side, not by this class.
   /// </summary>
   [Export(typeof(IFusionAdapter))]
   [ExportMetadata("Name", "Fusion")]
   [ExportMetadata("Roles", "Administrator")]
   public class FusionAdapter : IFusionAdapter, IDisposable
   {
      #region Fields
      /// <summary>
      /// Set once by Dispose(bool), so repeated Dispose calls, or the finalizer after Dispose, do
      /// nothing more.
      /// </summary>
      private bool m_disposed;
      /// <summary>
      /// Sender address stamped on every authentication response; it is built in Initiate from the
      /// endpoint name and the transport name, so it is null until then.
      /// </summary>
      private Address m_address;
      private Endpoint m_authenticationEndpoint;
      /// <summary>
      /// The service fields are only assigned in Initiate and released in Dispose; each service
      /// registers its own endpoint methods in its constructor, as MailService and
      /// SchedulingService do.
      /// </summary>
      private FileService m_fileService;
      private MailService m_mailService;
      private SchedulingService m_schedulingService;
      private SystemService m_systemService;
      private UserService m_userService;
      #endregion

      #region Constructors and Destructors
      /// <summary>
      /// Constructor
      /// </summary>
      public FusionAdapter()
      {
         // Default name; Name has a public setter, so the host may rename the adapter afterwards.
         this.Name = "Fusion";
      }
      #endregion

      #region Public properties
      /// <summary>
      /// Gets and sets the server reference. Need to be set before calling Initiate.
      /// </summary>
      public IFusionServer FusionServer { get; set; }
      #endregion

      #region Public methods
      /// <summary>
      /// Synchronous initiation of the adapter.
      /// Always called prior to Start.
      /// </summary>
      /// <returns>True is successful, otherwise false</returns>
      public bool Initiate()
      {
         // The handler is attached and the address derived from the endpoint name before any
         // service is built; responses sent from ProcessAuthentication rely on m_address being
         // set.
         this.m_authenticationEndpoint = new Endpoint("Fusion.Authentication");
         this.m_authenticationEndpoint.OnReceiveMessage +=
            new MessageEventHandler(this.ProcessAuthentication);
         this.m_address = new Address(this.m_authenticationEndpoint.Name, Transport.Name);

         // Each service receives the same FusionServer reference, so it must already be assigned;
         // a null here is passed on to every service.
         this.m_systemService = new SystemService(this.FusionServer);
         this.m_userService = new UserService(this.FusionServer);
         this.m_fileService = new FileService(this.FusionServer);
         this.m_mailService = new MailService(this.FusionServer);
         this.m_schedulingService = new SchedulingService(this.FusionServer);
         // Always reports success; a failure in the constructors above surfaces as an exception
         // rather than as false.
         return true;
      }
      /// <summary>
      /// Asynchronous stop of the adapter.
      /// </summary>
      public void Stop()
      {
      }

      /// <summary>
      /// Gets the TaskConfigurationCollection collection based on Task interface class.
      /// </summary>
      public ICollection<TaskConfiguration> Tasks
      {
         // No task configurations are offered; callers get null, not an empty collection.
         get { return null; }
      }

      /// <summary>
      /// Gets unique key for this adapter. This key distinguish 
      /// this adapter from other adapters.
      /// For non singleton adapter, this key must be unique between different instances.
      /// For singleton adapter, the key is always null.
      /// </summary>
      public string AdapterKey
      {
         get { return null; }
      }

      /// <summary>
      /// Gets and sets the adapter name.
      /// </summary>        
      public string Name { get; set; }
      #endregion

      #region IDisposable members
      /// <summary>
      /// Releases all resources used by this object.
      /// </summary>
      public void Dispose()
      {
         this.Dispose(true);
         // An explicit Dispose leaves the finalizer nothing to do, so it is suppressed.
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Finalizer
      /// </summary>
      ~FusionAdapter()
      {
         // Passes false so that no other managed object is touched from the finalizer.
         this.Dispose(false);
      }

      /// <summary>
      /// Releases all resources used by this object.
      /// When disposing is false - the method is called from the finalizer,
      /// don't hold any references to other objects.
      /// </summary>
      /// <param name="disposing">True if called from Dispose method,
      /// false if called from the Finalize</param>
      private void Dispose(bool disposing)
      {
         // Second and later calls skip everything, which makes Dispose idempotent.
         if (!this.m_disposed)
         {
            if (disposing)
            {
               Utils.Utilities.DisposeObject(this.m_authenticationEndpoint);
               Utils.Utilities.DisposeObject(this.m_fileService);
               Utils.Utilities.DisposeObject(this.m_systemService);
               Utils.Utilities.DisposeObject(this.m_userService);
               Utils.Utilities.DisposeObject(this.m_mailService);
               Utils.Utilities.DisposeObject(this.m_schedulingService);
               // Only the endpoint reference is cleared; the service fields keep pointing at their
               // disposed instances.
               this.m_authenticationEndpoint = null;
            }
            this.m_disposed = true;
         }
      }
      #endregion

      #region Private methods
      /// <summary>
      /// Processes Authentication request.
      /// </summary>
      /// <param name="message">The received message</param>
      private void ProcessAuthentication(IMessage message)
      {
         // A null message is ignored and no response is sent.
         if (message != null)
         {
            // The response is prepared up front with an empty body, the request's message id and
            // the original sender as recipient, so each branch below only adds error or session
            // data and a single reply is sent at the end.
            MessageBody b = new MessageBody();
            IMessage response = new Message(
               message.Head.MessageId,
               MessageType.Response,
               b,
               this.m_address,
               message.Head.Sender);

            if (string.Equals(message.Head.Method, "Logon", StringComparison.OrdinalIgnoreCase))
            {
               IMessageBody inputbody = message.Body;
               if (inputbody != null)
               {
                  // Missing or non-string User and Password entries become null through the as
                  // casts and are passed to GetUser as null.
                  string userid = inputbody["User"] as string;
                  string password = inputbody["Password"] as string;
                  FusionUser u = FusionContext.Users.GetUser(userid, password);
                  if (u != null)
                  {
                     // Authentication for the user is successful
                     // Create a new session for the user.
                     Session s = new Session();
                     s.User = u;

                     // The user's roles are added first, then the User role, and Guest is removed
                     // last, after every addition.
                     s.AddRoles(u.Roles, u.Roles); // All the user's roles
                     s.AddRole("User", "User");    // Authenticated user
                     s.RemoveRole("Guest", "Guest");   // No more guest

                     // A non-empty configured Culture wins; an empty or null Culture falls back to
                     // DefaultCulture.
                     s.Culture = !string.IsNullOrEmpty(FusionContext.FusionConfiguration.Culture)
                        ? FusionContext.FusionConfiguration.Culture
                        : FusionContext.FusionConfiguration.DefaultCulture;

                     // The session is stored before Connect is called, and its id is written to
                     // the response whatever Connect returns, so a logon with adapter errors still
                     // carries the stored session id.
                     FusionContext.PutSession(s);

                     response.Head.SessionId = s.SessionId;
                     IList r = FusionContext.Connect(s);
                     // Connect returns a list of error strings; a null or empty list means success
                     // and leaves the response without an error.
                     if (r != null && r.Count > 0)
                     {
                        StringBuilder errors = new StringBuilder();
                        foreach (string str in r)
                        {
                           errors.Append(str);
                           errors.Append(";");
                        }
                        response.Head.ErrorCode = (int)FusionErrorCode.ExternalAdaptorFailure;
                        // Each message is followed by ';' and the final separator is dropped: for
                        // ["a", "bc"] the builder holds "a;bc;" (length 5) and ToString(0, 4)
                        // yields "a;bc". The Count > 0 check keeps the length at least one here.
                        response.Head.ErrorMessage = errors.ToString(0, errors.Length - 1);
                     }
                  }
                  else
                  {
                     // Invalid login process
                     FusionTexts.SetError(response, FusionErrorCode.InvalidLogin);
                  }
               }
               else
               {
                  // Invalid Login properties
                  FusionTexts.SetError(response, FusionErrorCode.InvalidLoginProperties);
               }
            }
            else if (string.Equals(message.Head.Method, "Logoff", StringComparison.OrdinalIgnoreCase))
            {
               // Logoff ends a session only when the id resolves through GetSession; a missing id
               // gives InvalidRequest and an unknown one InvalidSession.
               if (message.Head.SessionId != null)
               {
                  Session s = FusionContext.GetSession(message.Head.SessionId);
                  if (s != null)
                  {
                     FusionContext.EndSession(message.Head.SessionId);
                  }
                  else
                  {
                     // Invalid session
                     FusionTexts.SetError(response, FusionErrorCode.InvalidSession);
                  }
               }
               else
               {
                  // Invalid request
                  FusionTexts.SetError(response, FusionErrorCode.InvalidRequest);
               }
            }
            else if (string.Equals(message.Head.Method, "IsAuthenticated", StringComparison.OrdinalIgnoreCase))
            {
               // Unlike the other branches, only the numeric error code is set here, without
               // FusionTexts.SetError; 0 means the session exists.
               if (message.Head.SessionId != null)
               {
                  Session s = FusionContext.GetSession(message.Head.SessionId);
                  if (s != null)
                  {
                     response.Head.ErrorCode = 0;
                  }
                  else
                  {
                     response.Head.ErrorCode = (int)FusionErrorCode.InvalidSession;
                  }
               }
               else
               {
                  response.Head.ErrorCode = (int)FusionErrorCode.InvalidRequest;
               }
            }
            else
            {
               // Unsupported method
               FusionTexts.SetError(response, FusionErrorCode.UnsupportedMethod, message.Head.Method);
            }

            // Sent from the authentication endpoint on every branch, failures included.
            this.m_authenticationEndpoint.SendMessage(response);
         }
      }
      #endregion
   }
}
