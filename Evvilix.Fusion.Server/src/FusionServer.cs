/*
 * Gives one adapter its view of the server. It keeps that adapter's key, name and roles and passes
 * them into each FusionSession it creates, while the sessions and users themselves come from
 * FusionContext.
 */
using Evvilix.Fusion.Lib;

namespace Evvilix.Fusion.Server
{
	/// <summary>
	/// Fusion server object
	/// </summary>
	public class FusionServer : IFusionServer
	{
		#region Contructor/Destructor

		internal FusionServer(string adapterKey, string adapterName, string adapterRoles)
		{
			m_adapterKey = adapterKey;
			m_adapterName = adapterName;
			m_adapterRoles = adapterRoles;
		}

		#endregion

		#region Public memebers/properties

		/// <summary>
		/// Falls back from Culture to DefaultCulture, then to "en" when both are null or empty.
		/// </summary>
		public string Culture
		{
			get
			{
				if (!string.IsNullOrEmpty(FusionContext.FusionConfiguration.Culture)) return FusionContext.FusionConfiguration.Culture;
				if (!string.IsNullOrEmpty(FusionContext.FusionConfiguration.DefaultCulture)) return FusionContext.FusionConfiguration.DefaultCulture;
				return "en";
			}
		}

		/// <summary>
		/// Builds a new wrapper on every call, and returns null when no session is cached under the
		/// id.
		/// </summary>
		public IFusionSession GetSession(string sessionId)
		{
			var session = FusionContext.GetSession(sessionId);
			return session == null ? null : new FusionSession(session, m_adapterKey, m_adapterName, m_adapterRoles);
		}

		public IFusionUser GetUser(string userId)
		{
			return FusionContext.Users.GetUser(userId);
		}

		#endregion

		#region private memebers/properties

		private readonly string m_adapterKey;
		private readonly string m_adapterName;
		private readonly string m_adapterRoles;

		#endregion
	}
}
