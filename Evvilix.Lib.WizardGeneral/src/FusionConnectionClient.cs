using System;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.Lib.WizardGeneral
{
	/// <summary>
	/// Wraps a FusionClient with connect, logon and automatic reconnect; the last instance that
	/// logged on successfully is exposed through Current.
	/// </summary>
	public class FusionConnectionClient: IDisposable
	{
		private static FusionConnectionClient m_staticThis;
		FusionClient m_fusionClient;
		public FusionConnectionConfig m_fusionConnectionConfig;
		#region class constructors
		/// <summary>
		/// Class constructor
		/// </summary>
		public FusionConnectionClient()
		{
		}

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="cfg">An initializec FusionConnectionConfig class with user and password set</param>
		public FusionConnectionClient(FusionConnectionConfig cfg)
		{
			m_fusionConnectionConfig = cfg;
		}
		#endregion class constructors

		#region class properties
		public static FusionConnectionClient Current
		{
			get
			{
				return m_staticThis;
			}
		}


		#endregion class properties

		#region class methods
		/// <summary>
		/// Initializes the class for communication with fusion, a FusionConnectioNConfig  class must have been provided in the 
		/// construcor.
		/// </summary>
		public void Initialize()
		{
			// Calling Initialize again drops the old client first, so it always reconnects from
			// scratch.
			if(m_fusionClient != null)
			{
				UnInitialize();
			}
			// Without a config this does nothing and leaves the client null, so later
			// SendRequestMessage calls would dereference null.
			if(m_fusionClient == null && m_fusionConnectionConfig != null)
			{
				m_fusionClient = new FusionClient(m_fusionConnectionConfig.FusionServer);

				if(m_fusionClient.Connect())
				{
					// GetPassword is called on every logon, so the stored password must still
					// decrypt with the current User.
					if(m_fusionClient.Logon(m_fusionConnectionConfig.User, m_fusionConnectionConfig.GetPassword()) == true)
					{
						// Current is set only after a successful logon; a failed Initialize leaves
						// the previous instance in place.
						FusionConnectionClient.m_staticThis = this;
						return;
					}
					else
					{
						throw new Exception("Cant logon to fusion server: " + m_fusionClient.Errors.LatestErrorString, 
                            m_fusionClient.Errors.LatestErrorException);
					}
				}
				else
				{
					throw new Exception("Cant connect to fusion server: " + m_fusionClient.Errors.LatestErrorString,
                        m_fusionClient.Errors.LatestErrorException);
				}
			}
		}

		/// <summary>
		/// Closes the connection step by step
		/// </summary>
		public void UnInitialize()
		{
			// Disconnect comes before Dispose, and nulling the field lets Initialize recreate the
			// client.
			if(m_fusionClient != null)
			{
				m_fusionClient.Disconnect();
				m_fusionClient.Dispose();
				m_fusionClient = null;
			}
		}

		/// <summary>
		/// Sends a request message , will try to reconnect if theere is a communication error. If authentication has been lost, will automatically
		/// atempt to logon again, if this fails, the method will log the failure and throw an exception.
		/// </summary>
		/// <param name="message">Message to send</param>
		/// <param name="timeout">timeout for the message</param>
		/// <returns>Initialized IMessage containing response.</returns>
		public IMessage SendRequestMessage(IMessage message, int timeout)
		{
			//300525: Added Auto Reconnect
			if(m_fusionClient.IsConnectedToFusion == false)
			{
				// A full reconnect also logs on again; if that throws, the exception reaches the
				// caller instead of a null return.
				UnInitialize();
				Initialize();
			}

			if(this.m_fusionClient.IsConnectedToFusion == false)
			{
				// Null means the reconnect finished without a connection; callers must check for
				// it.
				return null;
			}
			else
			{
				// Connected but not authenticated: one logon retry, then log and throw rather than
				// send anonymously.
				if(m_fusionClient.IsAuthenticated == false)
				{
					if(this.m_fusionClient.Logon(this.m_fusionConnectionConfig.User, this.m_fusionConnectionConfig.GetPassword()) == false)
					{
						Logging.Log(LogContent.Program, "Lost connection to fusion and cant relogon to fusion. The sending of a message(" 
							+ message.Head.Address + "." + message.Head.Method + ") failed", null, 
							Sys.Lib.Log.Severity.Error);
						throw new Exception("Lost connection to fusion and cant relogon to fusion. The sending of a message(" 
							+ message.Head.Address + "." + message.Head.Method + ") failed");
					}
				}
			}

			return m_fusionClient.SendRequestMessage(message, timeout);
		}

		/// <summary>
		/// Sends a request message , will try to reconnect if theere is a communication error. If authentication has been lost, will automatically
		/// atempt to logon again, if this fails, the method will log the failure and throw an exception.
		/// </summary>
		/// <param name="body">Initialized message body class to send</param>
		/// <param name="service">Service address</param>
		/// <param name="method">Method to invoke</param>
		/// <param name="timeout">Timeout</param>
		/// <returns>Initialized Response Message</returns>
		public IMessage SendRequestMessage(IMessageBody body, string service, string method, int timeout)
		{
			// Same as the five-argument overload with no attachments.
			return this.SendRequestMessage(body, service, method, timeout, null);
        }
        /// <summary>
        /// Sends a request message , will try to reconnect if theere is a communication error. If authentication has been lost, will automatically
        /// atempt to logon again, if this fails, the method will log the failure and throw an exception.
        /// </summary>
        /// <param name="body">Initialized message body class to send</param>
        /// <param name="service">Service address</param>
        /// <param name="method">Method to invoke</param>
        /// <param name="timeout">Timeout</param>
        /// <param name="att">Attachments to send with the message</param>
        /// <returns>Initialized Response Message</returns>
        public IMessage SendRequestMessage(IMessageBody body, string service, string method, int timeout, IMessageAttachments att)
        {
            //300525: Added Auto Reconnect
            if (this.m_fusionClient.IsConnectedToFusion == false)
            {
                this.UnInitialize();
                this.Initialize();
            }

            if (this.m_fusionClient.IsConnectedToFusion == false) 
            {
                return null; 
            }
            else
            {
				if(m_fusionClient.IsAuthenticated==false)
				{
					if(this.m_fusionClient.Logon(this.m_fusionConnectionConfig.User, this.m_fusionConnectionConfig.GetPassword()) == false)
					{
						Logging.Log(LogContent.Program, "Lost connection to fusion and cant relogon to fusion. The sending of a message(" 
							+ service + "." + method + ") failed", null, 
							Sys.Lib.Log.Severity.Error);
						throw new Exception("Lost connection to fusion and cant relogon to fusion. The sending of a message(" 
							+ service + "." + method + ") failed");
					}
				}
            }

            return m_fusionClient.SendRequestMessage(body, service, method, timeout, att);
        }
		#endregion class methods 

		#region IDisposable Members

		public void Dispose()
		{
			this.UnInitialize();
		}

		#endregion
	}
}
