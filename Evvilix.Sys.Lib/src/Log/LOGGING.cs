using Evvilix.Sys.Lib.Utils;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Log
{
	/// <summary>
	/// Central class for the logging framework architecture. This class provides main method for logging activities. In addition, the class
	/// has instance of log elements and logging configuration <see cref="LogElement"/>.
	/// </summary>
	public class Logging: IDisposable
	{     
		#region Private/Protected Members
		
		/// <summary>
		/// Holds every message passed to SendMessageToElements. It is wrapped with
		/// Queue.Synchronized because callers enqueue while the background thread dequeues.
		/// </summary>
		readonly System.Collections.Queue		m_queueLog;
		Thread					m_queueThread;
		/// <summary>
		/// Set after each enqueue and on dispose. It wakes the queue thread, which otherwise blocks
		/// in WaitOne.
		/// </summary>
		AutoResetEvent				m_queueLogEvent;				
		bool					m_disposed;
		#endregion

		#region Public properties
		/// <summary>
		/// Gets the last logged message.
		/// </summary>
		[XmlIgnore]
		public LogMessageBody	LastLoggedMessage {get; private set;}


		/// <summary>
		/// Enables/disables calling method tracing. Please bear in mind that tracing calling method is very expensive
		/// in terms of performance. This functionality have been implemented just for debugging purpose and should not  be used
		/// on production system.
		/// </summary>
		[XmlElement]
		public bool CallingMethodFrame {get; set;}


		/// <summary>
		/// Log configuration and elements. Usually configured using <see cref="LogXML"/>
		/// <seealso cref="Logging.Initialize"/>. Elements could also be added progammatically using
		/// <see cref="AddElement"/>
		/// </summary>
		[XmlArray("Elements")]
		[XmlArrayItem(typeof(IOElement),ElementName="IOElement")]
		[XmlArrayItem(typeof(EventElement),ElementName="EventElement")]
		[XmlArrayItem(typeof(CustomElement),ElementName="CustomElement")]
		[XmlArrayItem(typeof(MailElement), ElementName="MailElement")]
		public LogElement[]	Elements {get; set;}
		#endregion
		
		#region Static Methods

		/// <summary>
		/// Writes a log message. Message content depends on origin log definition. This method can be used
		/// for an empty line insertion (for separation)
		/// <seealso cref="LogElement.Pattern"/>
		/// </summary>
		public static void			Log()
		{
			// An all-empty body with type 0. Elements format it as a blank separator line.
			LogMessageBody message = new LogMessageBody(0, null, null, Severity.Normal, null);
			m_instance.SendMessageToElements(message);
		}

		/// <summary>
		/// Writes a message with custom type info and empty detail
		/// </summary>
		public static void			Log(LogContent type, string message)
		{
			// Skip frame 0 so the recorded frame is the caller of Log, not Log itself. Building it
			// is costly, so it happens only when CallingMethodFrame is on.
			StackFrame methodFrame = m_instance.CallingMethodFrame ? new StackFrame(1, true) : null;
			LogMessageBody messageBody = new LogMessageBody((int) type, message, null, Severity.Normal, methodFrame);
			m_instance.SendMessageToElements(messageBody);
		}

		/// <summary>
		/// Writes a message with custom type info and detail (an exception stacktrace or screen shot, for instance)
		/// </summary>
		public static void			Log(LogContent type, string message, object detail)
		{
			StackFrame methodFrame = m_instance.CallingMethodFrame ? new StackFrame(1, true) : null;
			LogMessageBody messageBody = new LogMessageBody((int) type, message, detail, Severity.Normal, methodFrame);
			m_instance.SendMessageToElements(messageBody);
		}

		/// <summary>
		/// Writes a message with custom type info, with empty detail, and with specific message severity level
		/// </summary>
		public static void			Log(LogContent type, string message, Severity severity)
		{
			StackFrame methodFrame = m_instance.CallingMethodFrame ? new StackFrame(1, true) : null;
			LogMessageBody messageBody = new LogMessageBody((int) type, message, null, severity, methodFrame);
			m_instance.SendMessageToElements(messageBody);
		}

		/// <summary>
		/// Writes a message with custom type info, detail, and with specific message severity level
		/// </summary>
		public static void			Log(LogContent type, string message, object detail, Severity severity)
		{
			StackFrame methodFrame = m_instance.CallingMethodFrame ? new StackFrame(1, true) : null;
			LogMessageBody messageBody = new LogMessageBody((int) type, message, detail, severity, methodFrame);
			m_instance.SendMessageToElements(messageBody);
		}

		/// <summary>
		/// Writes a message with custom type info, detail, specific message severity level, and manually set calling method info.
		/// This method is usually used by log viewing system/class such as Grid.
		/// </summary>
		public static void			Log(LogContent type, string message, object detail, Severity severity, StackFrame methodFrame)
		{
			// The caller supplies the frame directly, so CallingMethodFrame is not checked here.
			LogMessageBody messageBody = new LogMessageBody((int) type, message, detail, severity, methodFrame);
			m_instance.SendMessageToElements(messageBody);
		}

		/// <summary>
		/// Writes an error message with predetermined LogType
		/// </summary>
		public static void			LogError(Severity severity, string message, params object[] args)
		{
			StackFrame methodFrame = m_instance.CallingMethodFrame ? new StackFrame(1, true) : null;
			// string.Format throws on a null format string or when the placeholders don't match
			// args, and this happens before anything is logged.
			LogMessageBody messageBody = new LogMessageBody((int) LogContent.Error, string.Format(message, args), null, severity, methodFrame);
			m_instance.SendMessageToElements(messageBody);
		}

		/// <summary>
		/// Writes an Info message with predetermined LogType
		/// </summary>
		public static void			LogInfo(string message, params object[] args)
		{
			StackFrame methodFrame = m_instance.CallingMethodFrame ? new StackFrame(1, true) : null;
			LogMessageBody messageBody = new LogMessageBody((int) LogContent.Information, string.Format(message, args), null, Severity.Normal, methodFrame);
			m_instance.SendMessageToElements(messageBody);
		}

		/// <summary>
		/// Writes a Warning message with predetermined LogType
		/// </summary>
		public static void			LogWarning(string message, params object[] args)
		{
			StackFrame methodFrame = m_instance.CallingMethodFrame ? new StackFrame(1, true)  : null;
			LogMessageBody messageBody = new LogMessageBody((int) LogContent.Warning, string.Format(message, args), null, Severity.Normal, methodFrame);
			m_instance.SendMessageToElements(messageBody);
		}

		/// <summary>
		/// Writes an assertion message with predetermined LogType
		/// </summary>
		public static void			Assert(bool condition, string message)
		{
			// The condition is never examined. The assert message is sent whether the condition is
			// true or false.
			StackFrame methodFrame = m_instance.CallingMethodFrame ? new StackFrame(1, true) : null;
			LogMessageBody messageBody = new LogMessageBody((int) LogContent.Assert, message, null,Severity.Normal, methodFrame);
			m_instance.SendMessageToElements(messageBody);
		}

		/// <summary>
		/// Writes an assertion message with predetermined LogType
		/// </summary>
		public static void			Assert(bool condition, string message, object detail)
		{
			StackFrame methodFrame = m_instance.CallingMethodFrame ? new StackFrame(1, true) : null;
			LogMessageBody messageBody = new LogMessageBody((int) LogContent.Assert, message, detail,Severity.Normal, methodFrame);
			m_instance.SendMessageToElements(messageBody);
		}
		#endregion

		#region Public Members

		/// <summary>
		/// Add a <see cref="LogElement"/> to logging structure
		/// </summary>
		public void		AddElement(LogElement element)
		{
			// Elements is replaced by a new array rather than changed in place, so a foreach
			// already running over the old array keeps working.
			lock(_ElementsLock)
			{
				if (element != null)
				{
					LogElement[] elements = new LogElement[this.Elements.Length + 1];
					Array.Copy(this.Elements,elements,this.Elements.Length);
					elements[this.Elements.Length] = element;
					this.Elements = elements;
				}
			}
		}

		/// <summary>
		/// Gets log elements with specified name. Works only if any log element is initialized.
		/// </summary>
		public static LogElement GetElement(string name)
		{
			if (m_instance == null)
			{
				return null;
			}

			// The lock guards only the array reference being read. Duplicate names return the
			// first match, compared without regard to case.
			lock(m_instance._ElementsLock)
			{
				return System.Linq.Enumerable.FirstOrDefault(
					m_instance.Elements, 
					element => String.Equals(element.Name, name, StringComparison.OrdinalIgnoreCase)
					);
			}
		}

			#endregion


		#region Safe implementation of the IDisposable pattern
		//http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconfinalizedispose.asp

		~Logging()
		{
			Dispose(false);
		}

		///<summary>
		/// Calls Dispose to perform object finalization. Method called 
		/// by external clients. Should not be used within a finalizer.
		///</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		///<summary>
		/// Disposes all referenced stream objects and frees resources allocated by any such objects.
		///</summary>
		private void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				// Set first so a second Dispose does nothing. It also makes the queue thread's
				// loops exit once it wakes.
				m_disposed = true;
      
				if (m_queueLogEvent != null)
				{
					try
					{
						// Wakes the queue thread so it can see m_disposed and return instead of
						// blocking forever.
						m_queueLogEvent.Set();
					}
					catch // when app domain finishing the method MESSAGE is reoving...
					{
						m_queueLogEvent = null;
					}
				}

				if (m_queueThread != null)
				{
					try
					{
						// Gives the queue thread 2 seconds to finish the message it is delivering
						// before it is aborted.
						if (!m_queueThread.Join(2000))
						{
							m_queueThread.Abort();
						}
					}
					catch // when app domain finishing the method MESSAGE is reoving...
					{
						m_queueThread = null;
					}
				}

				if (this.Elements != null)
				{
					Utilities.DisposeObject(this.Elements);
					this.Elements = null;
				}
			}
		}

		#endregion

		#region Private/Protected Methods

		private object	_ElementsLock = new object();

		/// <summary>
		/// Created at type load, so logging works with no elements before Initialize is called. The
		/// constructor starts the queue thread straight away.
		/// </summary>
		static Logging	m_instance		= new Logging();

		/// <summary>
		/// Constructor
		/// </summary>
		protected Logging()
		{
			// An empty array, not null, so AddElement can copy from it.
			this.Elements					= new LogElement[0];

			m_queueLogEvent		= new AutoResetEvent(false);
			m_queueLog	= Queue.Synchronized(new Queue());
			m_queueThread		= new Thread(_QueueProcessor);
			m_queueThread.Name	="Log Queue Thread";
			m_queueThread.Priority = ThreadPriority.Lowest;
			// A background thread, so the process can exit without Dispose.
			m_queueThread.IsBackground = true;
			m_queueThread.Start();
		}

		/// <summary>
		/// Initializes Logging framework using specified configuration file. This method can create this <see cref="Log"/>element or replace current logging structure.
		/// </summary>
		/// <param name="configFile"></param>
		public static void	Initialize(string configFile)
		{
			if (configFile != null && FileUtil.FileExist(configFile))
			{
				// The old instance is disposed and its queue thread stopped before replacement.
				// Messages still queued in it are dropped.
				Utilities.DisposeObject(m_instance);

				using(FileStream fileStream = File.OpenRead(configFile))
				{
					XmlSerializer	xmlSerializer;
					xmlSerializer = new XmlSerializer(typeof(Logging));
					// Deserialization runs the protected constructor, so the new instance starts
					// its own queue thread.
					m_instance = (Logging) xmlSerializer.Deserialize(fileStream);
				}
			}
		}

		/// <summary>
		/// Sends a log message to registred elements.
		/// </summary>
		private void	SendMessageToElements(LogMessageBody body)
		{
			// Recorded even when there are no elements, so LastLoggedMessage always reflects the
			// last call.
			LastLoggedMessage = body;
			if (Elements == null)
			{return;}
			
			foreach (LogElement element in Elements)
			{
				// Synchronous elements write on the caller's thread. All others are handled later
				// by _QueueProcessor.
				if (element.Enabled && element.Synchronization)
				{
					element.Log(body);
				}
			}

			// Every message is queued, even when no asynchronous element exists.
			m_queueLog.Enqueue(body);
			m_queueLogEvent.Set();
		}

		/// <summary>
		/// Queue processor
		/// </summary>
		private void _QueueProcessor()
		{
			while(!m_disposed)
			{
				m_queueLogEvent.WaitOne();
				// Drains everything queued before it waits again, because an AutoResetEvent keeps
				// no count of multiple Sets.
				while (!m_disposed && m_queueLog.Count > 0)
				{
					try
					{
						LogMessageBody body = (LogMessageBody) m_queueLog.Dequeue();
						// Reads the current Elements array, so elements added after enqueueing
						// still receive older queued messages.
						foreach (LogElement element in Elements)
						{
							if (element.Enabled && !element.Synchronization)
							{
								element.Log(body);
							}
						}
					}
					catch(ThreadAbortException)
					{
						return;
					}
					catch(Exception e)
					{
						// Any other failure is logged and the loop goes on, so one bad element
						// can't stop the queue thread.
						EventElement.InternalLog("Fatal error occurred in logging architecture", e);
					}
				}
				Thread.Sleep(0);
			}
		}
			#endregion

	}

	#region LogMessageBody Class


	/// <summary>
	/// Logging message
	/// </summary>
	[Serializable]
	public sealed class LogMessageBody
	{
		#region Public properties

		/// <summary>
		/// Represents <see cref="LogContent"/> object as an integer. Internal log framework use this property internally for performance purpose.
		/// </summary>
		public int				LogType		{get; private set;}

		/// <summary>
		/// The point in time at which the message was logged.
		/// </summary>
		public DateTime			Date		{get; private set;}

		/// <summary>
		/// Log message detail. This detail could be any objects, represents for instance runtime exception or screenshot. Actually, the
		/// detail property could be anything.
		/// </summary>
		public object			Detail {get; private set;}

		/// <summary>
		/// Simple message body that should be log
		/// </summary>
		public string			Message { get; set; }

		/// <summary>
		/// Severity of the log message that log-elements could filtered out by the severity value.
		/// </summary>
		public Severity			Severity {get; private set;}
		#endregion

		/// <summary>
		/// Calling method stack information that could be used for tracing what calling method invoked logging methods.
		/// </summary>
		public StackFrame CallingMethodInfo {get; private set;}


		#region Ctor

		/// <summary>
		/// Constructor. The objects of this class is created by the log architecture. Attributes of the object
		/// are readonly.
		/// </summary>
		/// <param name="type">User-defined message level.</param>
		/// <param name="message">Message body.</param>
		/// <param name="detail">Message detail, for instance screenshot, runtime exception.</param>
		/// <param name="severity">User-defined log <see cref="Severity"/></param>
		/// <param name="callingMethodInfo">Calling method and other information that could be processed by dedicated log element, for instance mail log element</param>
		public LogMessageBody(int type, string message, object detail, Severity severity, StackFrame callingMethodInfo)
		{
			LogType = type;
			// Local time at construction. Queued elements therefore see when the message was
			// logged, not when it was written.
			Date = DateTime.Now;
			Message = message;
			Detail = detail;	
			Severity = severity;
			CallingMethodInfo = callingMethodInfo;
		}
		#endregion

		#region Ctor (type only)
		/// <summary>
		/// Constructor. Used for such action as inserting an empty lin, for example.
		/// </summary>
		public LogMessageBody(int type)
		{
			LogType = type;
			Date = DateTime.Now;
			Severity = Severity.Normal;
		}
		#endregion
	}

	#endregion
}
