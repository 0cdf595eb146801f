/*
 * Starts and stops the server and holds its shared state: a session cache, an endpoint named by a
 * new GUID, and the loaded configuration, users and adapters. Sessions sit in the cache under
 * their session id with a timeout, and the registered removal callback disposes them. Connect and
 * SetupConnections walk each connection of a session's user and recurse into its subconnections.
 * For each one they send a request to the adapter's ".System" endpoint, store the response error
 * code as the connection's status, and return the failures that each top-level configuration
 * reports.
 */
using System;
using System.Collections;
using System.Threading;

using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Collection.Cache;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Fusion.Server
{
	public static class FusionContext
	{
		#region Public static members

		/// <summary>
		/// Order matters here. Users and adapters must be loaded before StartScheduler, because it
		/// reads FusionContext.Users and each RunTask looks up its adapter through AdapterAdmin.
		/// Listening on the configured port comes last.
		/// </summary>
		public static void InitFusionServer()
		{
			Transport.Name = "Fusion";
			Logging.Initialize(@".\Config\Logging.config");
			m_cache = new ZCache();
			m_contextPoint = new Endpoint(Guid.NewGuid().ToString());
			m_fusionConfiguration = FusionConfiguration.LoadConfiguration();
			m_userAdmin = UserAdmin.LoadUsers(null);
			m_adapterAdmin = new AdapterAdmin();
			ThreadPool.SetMinThreads(250, 1000);
			m_adapterAdmin.LoadAdapters();
			Transport.Start();
			TaskProcessor.StartScheduler();
			Transport.Listen(m_fusionConfiguration.Port);
		}

		/// <summary>
		/// The scheduler is stopped first, so every task is disabled before the cache, users,
		/// adapters, configuration and context endpoint are disposed. The transport is stopped
		/// last.
		/// </summary>
		public static void StopFusionServer()
		{
			TaskProcessor.StopScheduler();
			m_cache.DisposeObject();
			m_userAdmin.DisposeObject();
			m_adapterAdmin.DisposeObject();
			m_fusionConfiguration.DisposeObject();
			m_contextPoint.DisposeObject();
			Transport.Stop(1000);
		}

		/// <summary>
		/// Returns null when nothing is cached under the id. The cached value is cast directly, so
		/// a non-Session entry under that key throws.
		/// </summary>
		public static Session GetSession(string sessionId)
		{
			return (Session)FusionCache.Get(sessionId);
		}
		
		#endregion

		#region Internal static memees

		internal static void PutSession(Session session)
		{
			PutSession(session, TimeSpan.FromMinutes(FusionConfiguration.SessionTimeout));
		}

		/// <summary>
		/// A null session is ignored. Entries are NotRemovable, and OnSessionExpires is registered
		/// so that the session is disposed when the cache drops it.
		/// </summary>
		internal static void PutSession(Session session, TimeSpan timeout)
		{
			if (session != null)
			{
				FusionCache.Add(session.SessionId, session, timeout, ZCacheItemPriority.NotRemovable, OnSessionExpires);
			}
		}

		/// <summary>
		/// An unknown id does nothing. A found session is taken out of the cache before it is
		/// disposed, so GetSession no longer returns it.
		/// </summary>
		internal static void EndSession(string sessionId)
		{
			var session = GetSession(sessionId);
			if (session != null)
			{
				FusionCache.Remove(sessionId);
				session.Dispose();
			}
		}


		#endregion

		#region Public properties

		/// <summary>
		/// Loads the configuration on first use, so reading it does not depend on InitFusionServer
		/// having run.
		/// </summary>
		public static FusionConfiguration FusionConfiguration
		{
			get { return (m_fusionConfiguration ?? (m_fusionConfiguration = FusionConfiguration.LoadConfiguration())); }
		}

		public static AdapterAdmin AdapterAdmin
		{
			get { return m_adapterAdmin; }
		}

		public static ZCache FusionCache
		{
			get { return m_cache; }
		}

		#endregion

		#region internal properties

		internal static UserAdmin Users
		{
            get { return m_userAdmin; }
		}
		
		#endregion

		#region internal methods

		internal static void SaveFusionUsers()
		{
			if (m_userAdmin != null)
			{
				m_userAdmin.SaveUsers(null);
			}
		}

		public static void SaveConfiguration()
		{
			m_fusionConfiguration.SaveConfiguration();
		}
		#endregion

		#region private methods

		/// <summary>
		/// Cache removal callback that disposes the removed value; the key and reason are not used.
		/// </summary>
		public static void OnSessionExpires(string key, object value, ZCacheItemRemovedReason reason)
		{			
			value.DisposeObject();			
		}

		#region Connections

		/// <summary>
		/// Returns null when the session has no user, otherwise a list that callers treat as
		/// success when it is empty. Each top-level configuration is invalidated, then connected
		/// together with its subconnections, then asked through GetFailed to add its failures to
		/// the list. The session must not be null.
		/// </summary>
		internal static IList Connect(Session session)
		{
			FusionUser user = session.User;
			if (user != null)
			{
				IList result = new ArrayList(2);
				for (int i = 0; i < user.ConnectionCount; i++)
				{
					ConnectionConfiguration conconfig = user.GetConnection(i);
					if (conconfig != null)
					{
						conconfig.Invalidate();
						Connect(session, conconfig);
						conconfig.GetFailed(result);
					}
				}
				return result;
			}
			return null;
		}

		/// <summary>
		/// When no adapter is found for the name, nothing is sent for this configuration, but its
		/// subconnections are still visited, depth first after the parent.
		/// </summary>
		private static void Connect(Session session, ConnectionConfiguration conconfig)
		{
			if (session != null && conconfig != null)
			{
				var adapter = m_adapterAdmin.GetAdapter(conconfig.Adapter);
				if (adapter != null)
				{
					SendConnect(adapter, session, conconfig);
				}
				for (int i = 0; i < conconfig.SubconnectionCount; i++)
				{
					Connect(session, conconfig.GetSubconnection(i));
				}
			}
		}

		/// <summary>
		/// Configurations already marked Connected are skipped. Otherwise the configuration goes in
		/// the body under "Connection" to the adapter's system endpoint, e.g. adapter "Mail" gives
		/// "Mail.System". The message carries the session id and method "Connect", and the call
		/// waits up to 60000 ms.
		/// </summary>
		private static void SendConnect(IFusionAdapter adapter, Session session, ConnectionConfiguration conconfig)
		{
			if (conconfig.Status != ConnectionStatus.Connected)
			{
				var testBody = new MessageBody();
				testBody["Connection"] = conconfig;
				var sysEndpoint = adapter.Name + ".System";
				var message = new Message(MessageType.DataOut, testBody, m_contextPoint.Address, new Address(sysEndpoint));
				message.Head.SessionId = session.SessionId;
				message.Head.Method = "Connect";
				var response = m_contextPoint.SendMessage(message, 60000);
				// With no response, the connection is marked Disconnected and a timeout is logged;
				// otherwise the adapter's error code is taken as the ConnectionStatus value.
				if (response == null)
				{
					conconfig.Status = ConnectionStatus.Disconnected;
					Logging.LogError(Severity.Error, FusionTexts.Get(FusionErrorCode.ConnectToServiceFailed, conconfig.Name, "Timeout"));
				}
				else
				{
					conconfig.Status = (ConnectionStatus)response.Head.ErrorCode;
				}
			}
		}

		#endregion

		#region SetupConnections

		/// <summary>
		/// Same walk and result as Connect, except that every configuration is sent
		/// "SetupConnection", including ones already Connected.
		/// </summary>
		internal static IList SetupConnections(Session session)
		{
			FusionUser user = session.User;
			if (user != null)
			{
				IList result = new ArrayList(2);
				for (int i = 0; i < user.ConnectionCount; i++)
				{
					ConnectionConfiguration conconfig = user.GetConnection(i);
					if (conconfig != null)
					{
						conconfig.Invalidate();
						SetupConnection(session, conconfig);
						conconfig.GetFailed(result);
					}
				}

				return result;
			}
			return null;
		}

		private static void SetupConnection(Session session, ConnectionConfiguration conconfig)
		{
			if (session != null && conconfig != null)
			{
				var adapter = m_adapterAdmin.GetAdapter(conconfig.Adapter);
                if (adapter != null)
				{
					SendSetupConnection(adapter, session, conconfig);
				}
				for (int i = 0; i < conconfig.SubconnectionCount; i++)
				{
					SetupConnection(session, conconfig.GetSubconnection(i));
				}
			}
		}

		/// <summary>
		/// Sends regardless of the current status and waits up to 20000 ms; the response is handled
		/// as in SendConnect.
		/// </summary>
		private static void SendSetupConnection(IFusionAdapter adapter, Session session, ConnectionConfiguration conconfig)
		{
			var testBody = new MessageBody();
			testBody["Connection"] = conconfig;
			var sysEndpoint = adapter.Name + ".System";
			var message = new Message(MessageType.DataOut, testBody, m_contextPoint.Address, new Address(sysEndpoint));
			message.Head.SessionId = session.SessionId;
			message.Head.Method = "SetupConnection";
			var response = m_contextPoint.SendMessage(message, 20000);
			if (response == null)
			{
				conconfig.Status = ConnectionStatus.Disconnected;
				Logging.LogError(Severity.Error, FusionTexts.Get(FusionErrorCode.SetupConnectionFailed, conconfig.Name, "Timeout"));
			}
			else
			{
				conconfig.Status = (ConnectionStatus)response.Head.ErrorCode;
			}
		}
		#endregion

		#endregion

		#region private fields

		private static AdapterAdmin m_adapterAdmin;
		private static ZCache m_cache;
		private static Endpoint m_contextPoint;
		private static FusionConfiguration m_fusionConfiguration;
		private static UserAdmin m_userAdmin;
		
		#endregion
	}

}
