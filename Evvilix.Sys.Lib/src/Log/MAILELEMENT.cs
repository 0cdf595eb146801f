using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Log
{
	/// <summary>
	/// Log <see cref="LogElement"/> that sends a logged message to according e-mail addresses. E-mails could be sent immediately after
	/// a logged message received (using <see cref="Severity"/>) or accoring to time pattern (scheduled e-emails)
	/// <seealso cref="LogXML"/>
	/// </summary>
	/// <remarks>
	/// Use this <see cref="LogElement"/> whenever you run scheduled job to send a logged messages to emails during a day, for instance.
	/// </remarks>
	/// <example>
	/// Send e-mail notification immediately every time a warning message occurred.
	/// <code>
	/// MailElement mailElement = new MailElement();
	/// mailElement.From		= "sender@mail.example";
	/// mailElement.To			= "receiver@mail.example";
	/// mailElement.Server		="smtp.mail.example";
	/// mailElement.Severity.Add(Severity.Warning);
	/// Logging.AddElemenet(mailElement);
	///
	///
	/// Logging.LogWarning("This is warning example. An e-mail is send.");
	/// </code>
	/// </example>
	public class MailElement : LogElement
	{
		/// <summary>
		/// SMTP object
		/// </summary>
		SmtpClient _smtpServer;
			
		/// <summary>
		/// Pattern making a dynamic subject
		/// </summary>
		String _subjectPattern;

		/// <summary>
		/// Constructor
		/// </summary>
		public MailElement() : base("MailElement")
		{
		}

		#region Methods
		/// <summary>
		/// Recepient e-mail address.
		/// </summary>
		public string	To { get; set; } 
		
		/// <summary>
		/// Sender e-mail address.
		/// </summary>
		public string	From { get; set; }
		
		/// <summary>
		/// SMTP server address.
		/// </summary>
		public string	Server {get; set;}

		/// <summary>
		/// Optional SMTP port (usually 25).
		/// </summary>
		public int?			Port {get; set;}

		/// <summary>
		/// Username for SMTP server.
		/// </summary>
		public string	Username	{get;set;} 

		/// <summary>
		/// Password for SMTP server
		/// </summary>
		public string	Password {get; set;}

		/// <summary>
		/// Determine whether to enable the SSL protocol (for SMTP authentication). Sometimes it's neccessary.
		/// </summary>
		public bool?		RequireSsl {get; set;}

		/// <summary>
		/// BCC recepient.
		/// </summary>
		public string	Bcc {get; set;} 
		
		/// <summary>
		/// CC recepient.
		/// </summary>
		public string	CC {get; set;}

		/// <summary>
		/// A subject of the e-mail. It could be defined pattern like CypherLog.
		/// </summary>
		public string	Subject {
			get=>	this._subjectPattern;
			set
			{
				if (value != null)
				{
					// CR and LF are replaced with spaces because a mail subject must be a single
					// line. For example, "A\r\nB" becomes "A B".
					this._subjectPattern = Regex.Replace(value, @"\r\n|\r|\n", " ");
					this._subjectPattern = this._subjectPattern.Trim();
				}
				else
				{
					this._subjectPattern = null;
				}
				
			} 
		}

		/// <summary>
		/// E-mail priority.
		/// </summary>
		public MailPriority Priority { get; set; }

		#endregion

		/// <summary>
		/// Serialize logging message
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void Log(object	body)
		{
			if (body != null)
			{
				// The base call has to run before the level and severity checks, which depend on
				// its result.
				base.Log(body);
				if (!this.IsSupportedLevel() || !this.IsSupportedSeverity() || IsBlankLine())
				{
					return;
				}

				if (this._smtpServer == null)
				{
					// Built lazily from the first message's settings and reused afterwards. Later
					// changes to Server, Port, RequireSsl or credentials have no effect once it
					// exists.
					this._smtpServer = new SmtpClient(Server);
					this._smtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;
					if (Port != null)
					{
						// Only set when configured, otherwise the SmtpClient default port applies.
						this._smtpServer.Port = (int) Port;
					}
					if (RequireSsl != null)
					{
						this._smtpServer.EnableSsl = (bool) RequireSsl;
					}
					if (!String.IsNullOrEmpty(Username))
					{
						// Credentials are sent only when a username is given. The password may be
						// null.
						this._smtpServer.Credentials = new NetworkCredential(Username, Password);
					}
				}
				
				MailMessage mm = new MailMessage();
				// MailAddress throws if From is null or malformed. That happens outside the try
				// below, so the exception reaches the logger.
				mm.From = new MailAddress(this.From);
				mm.Priority = this.Priority;
				if (!String.IsNullOrEmpty(this.To))
				{
					mm.To.Add(this.To);
				}
				if (!String.IsNullOrEmpty(Bcc))
				{
					mm.Bcc.Add(Bcc);
				}
				
				if (!String.IsNullOrEmpty(CC))
				{
					mm.CC.Add(CC);
				}

				mm.IsBodyHtml = this.Formatter == Formatter.Html;
				mm.Body = FormatMessage(Pattern);
				mm.Subject = FormatMessage(Subject);

				try
				{
					// A send failure is reported to the event log instead of being thrown, so
					// logging never fails because of mail.
					this._smtpServer.Send(mm);
				}
				catch (Exception e)
				{
					EventElement.InternalLog("Log fatal error! e-Mail sending failed.", e);
				}						
			}
		}



		/// <summary>
		/// Copy element settings.
		/// </summary>
		internal override void CopyTo(LogElement element)
		{
			base.CopyTo(element);

			// Password, Username, Port and RequireSsl are copied along with the other settings.
			if (element != null && element.GetType() == this.GetType())
			{
				MailElement mailElement = (MailElement) element;
				mailElement.Bcc		= this.Bcc;
				mailElement.CC		= this.CC;
				mailElement.From	= this.From;
				mailElement.Priority = this.Priority;
				mailElement.Server	= this.Server;
				mailElement.Subject	= this.Subject;
				mailElement.To		= this.To;
				mailElement.Port	= this.Port;
				mailElement.RequireSsl = this.RequireSsl;
				mailElement.Username = this.Username;
				mailElement.Password = this.Password;
			}
		}
	}
}
