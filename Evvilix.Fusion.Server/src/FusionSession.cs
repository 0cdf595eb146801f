/*
 * Wraps a cached Session for one adapter. Named properties and user properties go through the
 * adapter key, connections are looked up with the adapter name, and roles are changed together
 * with the adapter's roles. Members that check for a missing session return null or false, or do
 * nothing; FusionServer only builds a wrapper around a session it found.
 */
using System;

using Evvilix.Fusion.Lib;

namespace Evvilix.Fusion.Server
{
	public class FusionSession : IFusionSession, IDisposable
	{
		#region Contructor/Destructor

		internal FusionSession(Session session, string adapterKey, string adapterName, string adapterRoles)
		{
			m_session = session;
			m_adapterKey = adapterKey;
			m_adapterName = adapterName;
			m_adapterRoles = adapterRoles;
		}

		#endregion

		#region Public memebers/properties
		public string SessionId
		{
			get { return m_session == null ? null : m_session.SessionId; }
		}

		public IFusionUser CurrentUser
		{
			get { return m_session.User; }
		}

		/// <summary>
		/// The value is stored under the adapter key as well as the name, so wrappers for different
		/// adapters can use the same name.
		/// </summary>
		public object this[string name]
		{
			get { return m_session == null ? null : m_session.GetProperty(m_adapterKey, name); }
			set { if (m_session != null) m_session.SetProperty(m_adapterKey, name, value); }
		}

		/// <summary>
		/// Returns null when there is no session or user; the lookup also passes this adapter's
		/// name.
		/// </summary>
		public ConnectionConfiguration GetConnection(string name, string type)
		{
			return m_session == null || m_session.User == null ? null : m_session.User.GetConnection(name, type, m_adapterName);
		}


		/// <summary>
		/// Explicit implementation, reachable only through an IFusionSession reference; it reads
		/// and writes the wrapped Session's culture.
		/// </summary>
		string IFusionSession.Culture
		{
			get { return m_session == null ? null : m_session.Culture; }
			set { if (m_session != null) m_session.Culture = value; }
		}

		public bool IsInRole(string roles)
		{
			return m_session != null && m_session.IsInRole(roles);
		}

		public void AddRoles(string roles)
		{
			if (m_session == null) return;
			m_session.AddRoles(roles, m_adapterRoles);
		}

		public void RemoveRoles(string roles)
		{
			if (m_session == null) return;
			m_session.RemoveRoles(roles, m_adapterRoles);
		}

		public void SetUserProperty(string name, object value)
		{
			m_session.SetUserProperty(m_adapterKey, name, value);
		}

		public object GetUserProperty(string name)
		{
			return m_session.GetUserProperty(m_adapterKey, name);
		}

		public void Dispose()
		{

		}

		#endregion

		private readonly Session m_session;
		private readonly string m_adapterKey;
		private readonly string m_adapterName;
		private readonly string m_adapterRoles;
	}
}
