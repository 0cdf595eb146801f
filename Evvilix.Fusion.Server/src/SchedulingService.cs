/*
 * Serves the "Fusion.Scheduling" endpoint with two methods, GetTasks and GetRegisteredTasks,
 * registered in the constructor through delegates that forward to static handlers. Both handlers
 * take the same steps: they replace the response body with a new, empty MessageBody and then
 * persist the configuration through FusionContext.SaveConfiguration.
 */
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Fusion.Server
{
   /// <summary>
   /// Scheduler
   /// </summary>
   public class SchedulingService : AdapterService
   {
      #region Constructors and Destructors
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="server">Instance of IServer</param>
      public SchedulingService(IFusionServer server)
         :
            base("Fusion.Scheduling", server)
      {
         // Uses the two-argument AddMethod form, unlike MailService, so only a method name and a
         // handler are given.
         this.AddMethod(
            "GetTasks",
            delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
               SchedulingService.GetTasks(request, response, adapterService, session);
            });
         this.AddMethod(
            "GetRegisteredTasks",
            delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
               SchedulingService.GetRegisteredTasks(request, response, adapterService, session);
            });
      }

      /// <summary>
      /// Gets registered task
      /// </summary>
      /// <param name="request">Request message</param>
      /// <param name="response">Response message</param>
      /// <param name="adapterService">Adapter service</param>
      /// <param name="session">The session of the request</param>
      private static void GetTasks(
         IMessage request,
         IMessage response,
         AdapterService adapterService,
         IFusionSession session)
      {
         // The body is replaced first, so the reply has an empty body whatever the request held;
         // the request and session arguments are not read.
         response.Body = new MessageBody();
         FusionContext.SaveConfiguration();
      }

      /// <summary>
      /// Gets registered task
      /// </summary>
      /// <param name="request">Request message</param>
      /// <param name="response">Response message</param>
      /// <param name="adapterService">Adapter service</param>
      /// <param name="session">The session of the request</param>
      private static void GetRegisteredTasks(
         IMessage request,
         IMessage response,
         AdapterService adapterService,
         IFusionSession session)
      {
         // Same steps as GetTasks: an empty body, then a configuration save.
         response.Body = new MessageBody();
         FusionContext.SaveConfiguration();
      }
      #endregion
   }
}
