using System;
using Evvilix.Fusion.Lib;
using System.Xml.Serialization;
using System.Xml;
using System.Data;

namespace Evvilix.Lib.WizardGeneral
{
	/// <summary>
	/// Connection settings for the application server, serialized as XML attributes; the password
	/// field holds the machine-protected Base64 form written by SetPassword, not plain text.
	/// </summary>
	public class FusionConnectionConfig
	{
		#region member variables
		string m_strFusionServer;
		string m_strUser;
		string m_strDefaultAuthAdapter;
		string m_strPassword;
		#endregion member variables

		#region class constructors
		/// <summary>
		/// Class constructor
		/// </summary>
		public FusionConnectionConfig()
		{
			this.Encryption = Sys.Lib.Messaging.ConnectionEncryption.Buzz;
			this.Formatter = Sys.Lib.Messaging.ConnectionFormatter.XML;
		}
		#endregion class constructors

		#region class properties
		/// <summary>
		/// Gets or sets local host of fusion, defaults to localhost if null or empty
		/// </summary>
		[XmlAttribute()]
		public string FusionServer
		{
			get
			{
				// A null or blank server name reads back as "localhost", so callers never receive
				// null from this getter.
				if(m_strFusionServer == null)
				{
					return "localhost";
				}
				else
				{
					return m_strFusionServer;
				}
			}
			set
			{
				// Whitespace-only input is stored as null, so "  " and "" both fall back to
				// "localhost".
				if(value != null)
				{
					this.m_strFusionServer = value.Trim();

					if(m_strFusionServer.Length == 0)
					{
						this.m_strFusionServer = null;
					}
				}
				else
				{
					m_strFusionServer = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets username for authentication
		/// </summary>
		[XmlAttribute()]
		public string User
		{
			get
			{
				return m_strUser;
			}
			set
			{
				// Blank user names are stored as null; SetPassword and GetPassword use this value
				// as entropy, so both must see the same user.
				if(value != null)
				{
					m_strUser = value.Trim();
					if(m_strUser.Length == 0)
					{
						m_strUser = null;
					}
				}
				else
				{
					m_strUser = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets default authentication method for obtaining connection
		/// </summary>
		[XmlAttribute()]
		public string DefaultAuthAdapter
		{
			get
			{
				return m_strDefaultAuthAdapter;
			}
			set
			{
				if(value != null)
				{
					m_strDefaultAuthAdapter = value.Trim();
					if(m_strDefaultAuthAdapter.Length == 0)
					{
						m_strDefaultAuthAdapter = null;
					}
				}
				else
				{
					m_strDefaultAuthAdapter = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets if this connection will be used as a developer 
		/// connection or as a regular connection
		/// </summary>
		[XmlAttribute()]
		public bool DeveloperConnection
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the default repository to use
		/// </summary>
		public string DefaultRepository
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the default text group to use.
		/// </summary>
		public string DefaultTextGroup
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets password
		/// </summary>
		[XmlAttribute()]
		public string Password
		{
			get
			{
				return m_strPassword;
			}
			set
			{
				// Stored as given, with no encryption; GetPassword expects a value produced by
				// SetPassword, so assign only that Base64 text here.
				m_strPassword = value;
			}
		}

		/// <summary>
		/// Gets or sets the connection encryption
		/// </summary>
		[XmlAttribute()]
		public Sys.Lib.Messaging.ConnectionEncryption Encryption
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets Formatter
		/// </summary>
		[XmlAttribute()]
		public Sys.Lib.Messaging.ConnectionFormatter Formatter
		{
			get;
			set;
		}
		#endregion class properties

		#region class methods
		/// <summary>
		/// Sets password, the user name is used for entropy salt,
		/// the password is protected with the machine's data protection
		/// </summary>
		/// <param name="password">password</param>
		public void SetPassword(string password)
		{
			// A null password is protected as an empty string, so GetPassword later returns ""
			// rather than null.
			if(password == null)
			{
				password = "";
			}
			
			// The user name is the entropy: changing User after SetPassword makes Unprotect fail,
			// so set User first.
			byte[] baEntropy = System.Text.Encoding.UTF8.GetBytes(this.m_strUser ?? "");
			byte[] baPassword = System.Text.Encoding.UTF8.GetBytes(password);
			// LocalMachine scope means any account on this machine can unprotect it, but another
			// machine cannot; a copied config must have its password set again.
			byte[] baEncryptedPassword = System.Security.Cryptography.ProtectedData.Protect(baPassword, baEntropy, System.Security.Cryptography.DataProtectionScope.LocalMachine);
			m_strPassword = Convert.ToBase64String(baEncryptedPassword);
		}

		/// <summary>
		/// Gets password for this user, the user name is used for entropy salt
		/// </summary>
		/// <returns>password</returns>
		public string GetPassword()
		{
			// Needs the same User as when the password was protected; a wrong user, a different
			// machine or non-Base64 text makes this throw.
			byte[] baEntropy = System.Text.Encoding.UTF8.GetBytes(this.m_strUser ?? "");
			byte[] baEncryptedPassword = Convert.FromBase64String(this.m_strPassword);
			byte[] baDecryptedPassword = System.Security.Cryptography.ProtectedData.Unprotect(baEncryptedPassword, baEntropy, System.Security.Cryptography.DataProtectionScope.LocalMachine);
			return System.Text.Encoding.UTF8.GetString(baDecryptedPassword);
		}
		#endregion class methods
	}
}
