/*
 * Runs one user's scheduled task on a one-shot timer. The constructor finds the adapter's task
 * definition by name, ignoring case, and schedules the first run. Each timer firing either steps
 * toward a distant run time or executes the task, then reschedules while a Repeating value is set.
 * Execution opens the user's connections under a temporary session and sends the configured method
 * to the task's service. It then records the state, counts, the error and the task's last run.
 * Reset and Enabled never restart a task whose state is "Running".
 */
using System;
using System.Text;
using System.Timers;
using System.Linq;

using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.Fusion.Server
{
	#region Class RunTask

	internal class RunTask
	{
		#region Constructors
		/// <summary>
		/// With a null task or user, the object is only marked invalid and no timer or endpoint is
		/// created. The endpoint name joins the task name and id, e.g. "Backup" and "12" give
		/// "TASK:Backup_12".
		/// </summary>
		public RunTask(ScheduledTask task, FusionUser user)
		{
			if (task != null && user != null)
			{
				m_scheduledTask = task;
				m_user = user;

				// Get task
				var adapter = FusionContext.AdapterAdmin.GetAdapter(task.AdapterName);
				if (adapter != null && adapter.Tasks != null)
				{
					// Stays null when the adapter or a matching task name is missing, and such a
					// task then never executes.
					m_taskConfig = adapter.Tasks.FirstOrDefault(adapterTask => string.Equals(task.TaskName, adapterTask.Name, StringComparison.OrdinalIgnoreCase));
				}
				m_timer = new Timer();
				m_timer.Elapsed += OnTimedEvent;
				m_timer.AutoReset = false;
				m_valid = m_scheduledTask.Enabled;

				m_endpoint = new Endpoint("TASK:" + m_scheduledTask.Name + "_" + m_scheduledTask.Id);
				Reset();
			}
			else
			{
				m_valid = false;
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Setting this during a run only changes the flag, which the rescheduling after the run
		/// then sees. Otherwise true reschedules, while false stops the timer and reports
		/// "Disabled".
		/// </summary>
		public bool Enabled
		{
			get { return m_valid; }
			set
			{
				m_valid = value;
				if (m_strState != "Running")
				{
					if (m_valid)
						ScheduleTask();
					else
					{
						m_timer.Enabled = false;
						m_strState = "Disabled";
					}
				}
			}
		}

		public DateTime NextTime
		{
			get { return m_dtNextTime; }
			set { m_dtNextTime = value; }
		}

		public DateTime StartedTime
		{
			set { m_dtStartedTime = value; }
			get { return m_dtStartedTime; }
		}

		public DateTime StoppedTime
		{
			get { return m_dtStoppedTime; }
			set { m_dtStoppedTime = value; }
		}

		public ScheduledTask SchTask
		{
			get { return m_scheduledTask; }
		}

		public string TaskId
		{
			get { return m_scheduledTask == null ? null : m_scheduledTask.Id; }
		}

		/// <summary>
		/// A disabled ScheduledTask takes precedence over an invalid one, which takes precedence
		/// over the stored state.
		/// </summary>
		public string State
		{
			get
			{
				if (!m_scheduledTask.Enabled)
					return "Disabled";
				if (!m_valid)
					return "Invalid";
				return m_strState;
			}
		}

		public string Error
		{
			get { return m_strError; }
			set { m_strError = value; }
		}

		public int RunCount
		{
			get { return m_nRunCount; }
		}

		public int FailureSequenceCount
		{
			get { return m_nFailSequenceCount; }
		}

		public int FailureCount
		{
			get { return m_nFailureCount; }
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Returns false while the task is running. Otherwise it clears the counters, times and
		/// error and marks the task valid, but keeps the next run time, so scheduling continues
		/// from it rather than from StartTime.
		/// </summary>
		public bool Reset()
		{
			if (m_strState != "Running")
			{
				m_timer.Enabled = false;
				m_strState = "Sleeping";
				m_strError = null;
				m_dtStoppedTime = DateTime.MinValue;
				m_dtStartedTime = DateTime.MinValue;
				m_nRunCount = 0;
				m_nFailSequenceCount = 0;
				m_nFailureCount = 0;
				m_valid = true;
				ScheduleTask();
				return true;
			}
			return false;
		}

		#endregion
	
		#region Private methods

		/// <summary>
		/// Needs an enabled, valid task with a StartTime. The task becomes invalid when the next
		/// time is still in the past, as with a past StartTime and an unrecognised Repeating value,
		/// or when it falls after a set EndTime; MinValue means there is no end.
		/// </summary>
		private void ScheduleTask()
		{
			if (m_scheduledTask.Enabled && m_valid && m_scheduledTask.StartTime > DateTime.MinValue)
			{
				SetNextTime();
				if (m_dtNextTime >= DateTime.Now)
				{
					if (m_scheduledTask.EndTime == DateTime.MinValue || m_dtNextTime <= m_scheduledTask.EndTime)
					{
						var time = m_dtNextTime - DateTime.Now;
						// The timer takes at most int.MaxValue ms, about 24.8 days. For example, a
						// run 40 days away first waits that long, and OnTimedEvent then schedules
						// the remaining 15 or so days.
						m_timer.Interval = Math.Min(time.TotalMilliseconds, int.MaxValue);
						m_timer.Enabled = true;
					}
					else
						m_valid = false;
				}
				else
					m_valid = false;
			}
			else
				m_valid = false;
		}

		/// <summary>
		/// Starts from StartTime on first use, then adds whole intervals until the time is strictly
		/// after now, in the unit named by Repeating ("w" means Interval*7 days). For every unit
		/// except "w", a time that lands on a weekend moves on by further intervals. For example, a
		/// daily 08:00 run starting Friday and evaluated Friday 09:00 goes to Saturday, then
		/// Sunday, then Monday 08:00. Any other Repeating value leaves the time unchanged.
		/// </summary>
		private void SetNextTime()
		{
			if (m_scheduledTask.StartTime != DateTime.MinValue)
			{
				if (m_dtNextTime == DateTime.MinValue)
					m_dtNextTime = m_scheduledTask.StartTime;
				var now = DateTime.Now;
				if (m_scheduledTask.Repeating == "s")
				{
					while (m_dtNextTime <= now)
						m_dtNextTime += TimeSpan.FromSeconds(m_scheduledTask.Interval);
					while (m_scheduledTask.IgnoreWeekends && (m_dtNextTime.DayOfWeek == DayOfWeek.Saturday || m_dtNextTime.DayOfWeek == DayOfWeek.Sunday))
						m_dtNextTime += TimeSpan.FromSeconds(m_scheduledTask.Interval);
				}
				else if (m_scheduledTask.Repeating == "m")
				{
					while (m_dtNextTime <= now)
						m_dtNextTime += TimeSpan.FromMinutes(m_scheduledTask.Interval);
					while (m_scheduledTask.IgnoreWeekends && (m_dtNextTime.DayOfWeek == DayOfWeek.Saturday || m_dtNextTime.DayOfWeek == DayOfWeek.Sunday))
						m_dtNextTime += TimeSpan.FromMinutes(m_scheduledTask.Interval);
				}
				else if (m_scheduledTask.Repeating == "h")
				{
					while (m_dtNextTime <= now)
						m_dtNextTime += TimeSpan.FromHours(m_scheduledTask.Interval);
					while (m_scheduledTask.IgnoreWeekends && (m_dtNextTime.DayOfWeek == DayOfWeek.Saturday || m_dtNextTime.DayOfWeek == DayOfWeek.Sunday))
						m_dtNextTime += TimeSpan.FromHours(m_scheduledTask.Interval);
				}
				else if (m_scheduledTask.Repeating == "d")
				{
					while (m_dtNextTime <= now)
						m_dtNextTime += TimeSpan.FromDays(m_scheduledTask.Interval);
					while (m_scheduledTask.IgnoreWeekends && (m_dtNextTime.DayOfWeek == DayOfWeek.Saturday || m_dtNextTime.DayOfWeek == DayOfWeek.Sunday))
						m_dtNextTime += TimeSpan.FromDays(m_scheduledTask.Interval);
				}
				else if (m_scheduledTask.Repeating == "w")
				{
					while (m_dtNextTime <= now)
						m_dtNextTime += TimeSpan.FromDays(m_scheduledTask.Interval*7);
				}
			}
		}

		private void OnTimedEvent(object source, ElapsedEventArgs e)
		{
			m_timer.Enabled = false;
			// A run time beyond the longest timer interval is reached in several steps.
			if (m_timer.Interval >= int.MaxValue && DateTime.Now < m_dtNextTime)
			{
				ScheduleTask();
				return;
			}
			// Runs only when not already running, with a matched definition, and while valid and
			// enabled; a disabled or invalid task is marked "Disabled" instead.
			if (m_strState != "Running" && m_scheduledTask != null && m_taskConfig != null && m_valid && m_scheduledTask.Enabled)
			{
				ExecuteTask();
			}
			else if (m_scheduledTask != null && (!m_scheduledTask.Enabled || !m_valid))
			{
				m_strState = "Disabled";
				m_valid = false;
				m_timer.Enabled = false;
			}

			// A task without a Repeating value is marked invalid after this firing, so no timer is
			// set for it again.
			if (m_scheduledTask != null && m_scheduledTask.Repeating != null)
				ScheduleTask();
			else
				m_valid = false;
		}

		/// <summary>
		/// The run count rises before any work is done, so it counts every attempt. A definition
		/// with a ScriptFile goes to ProcessScriptTask instead of the message path.
		/// </summary>
		private void ExecuteTask()
		{
			m_strState = "Running";
			m_dtStartedTime = DateTime.Now;
			m_nRunCount++;
			if (m_scheduledTask != null && m_taskConfig != null)
			{
				if (!string.IsNullOrEmpty(m_taskConfig.ScriptFile))
					ProcessScriptTask();
				else
					ProcessSingleTask();
			}
		}

		private void ProcessSingleTask()
		{
			if (!string.IsNullOrEmpty(m_taskConfig.Method))
			{
				Logging.LogInfo("Processing task:{0}, taskid={1}, adapter={2}, user={3}, taskName={4}, service={5}, Method={6}",
					m_scheduledTask.Name, m_scheduledTask.Id, m_scheduledTask.AdapterName, m_user.UserId, m_taskConfig.Name, m_taskConfig.Service, m_taskConfig.Method);

				var endpoint = Transport.GetEndpoint(m_taskConfig.Service);
				if (endpoint != null)
				{
					var testBody = new MessageBody();
					if (m_scheduledTask.Props != null)
					{
						foreach (Property prop in m_scheduledTask.Props)
						{
							testBody[prop.Name] = prop.Value;
						}
					}
					// The timeout is in seconds: the task's value when positive, otherwise 7200
					// (two hours). The temporary session is cached for the same span, and
					// SendMessage receives it in ms, e.g. 7,200,000.
					int ms;
					if (m_scheduledTask.Timeout > 0)
					{
						ms = m_scheduledTask.Timeout;
					}
					else
					{
						ms = 2 * 60 * 60;
					}
					var session = new Session(m_user);
					FusionContext.PutSession(session, TimeSpan.FromSeconds(ms));
					m_message = new Message(MessageType.DataOut, testBody, new Address(m_endpoint.Name), new Address(endpoint.Name));
					m_message.Head.Method = m_taskConfig.Method;
					m_message.Head.SessionId = session.SessionId;
					try
					{
					// If any connection fails, the service is never called, and the failed entries
					// are joined with commas for the log.
					var failed = FusionContext.Connect(session);
					if (failed == null || failed.Count == 0)
					{
						var response = m_endpoint.SendMessage(m_message, ms * 1000);
						m_dtStoppedTime = DateTime.Now;
						m_scheduledTask.LastRun = m_dtStoppedTime;
						// A missing reply counts as "Aborted", which raises only the consecutive
						// count and not FailureCount. A zero error code counts as "Success" and
						// clears the consecutive count. LastRun and LastRunStatus change only on
						// this path.
						if (response == null)
						{
							m_strState = "Aborted";
							m_strError = "The task was aborted";
							m_nFailSequenceCount++;
							Logging.LogError(Severity.Warning, "The task {0} with id {1} was aborted, the task did not finish within {2} seconds.", m_scheduledTask.Name, m_scheduledTask.Id, ms);
						}
						else
						{
							if (response.Head.ErrorCode == 0)
							{
								m_strState = "Success";
								m_strError = "";
								m_nFailSequenceCount = 0;
							}
							else
							{
								m_strState = "Failure";
								m_strError = string.Format("Task failure, code:{0} message:{1}", response.Head.ErrorCode, response.Head.ErrorMessage);
								Logging.LogError(Severity.Warning, "Finished task {0} with error: {1}", m_scheduledTask.Name, m_strError);
								m_nFailureCount++;
								m_nFailSequenceCount++;
							}
						}
						m_scheduledTask.LastRunStatus = m_strState;
					}
					else
					{
						var strAdapters = new StringBuilder((string)failed[0]);
						for (int i = 1; i < failed.Count; i++)
						{
							strAdapters.Append(",");
							strAdapters.Append(failed[i]);
						}
						Logging.LogError(Severity.Warning, "The task {0} with taskid{1} has failed to process - the connections {2} failed", m_scheduledTask.Name, m_scheduledTask.Id, strAdapters.ToString());

						m_strState = "Failure";
						m_nFailureCount++;
						m_nFailSequenceCount++;
					}
					}
					catch (Exception ex)
					{
						Logging.LogError(Severity.Warning, "The task {0} with taskid{1} has failed to process: {2}", m_scheduledTask.Name, m_scheduledTask.Id, ex.Message);
						m_strState = "Failure";
						m_strError = ex.Message;
						m_nFailureCount++;
						m_nFailSequenceCount++;
					}
					finally
					{
					// The temporary session is removed and disposed whether the run succeeded,
					// failed or threw.
					FusionContext.EndSession(session.SessionId);
					}
				}
				else
				{
					Logging.LogError(Severity.Warning, "The service {0} defined in task {1} is unknown", m_taskConfig.Service, m_taskConfig.Name);
				}
			}
			else
			{
				Logging.LogError(Severity.Warning, "Undefined method for task {0}", m_taskConfig.Name);
			}
		}

		private static void ProcessScriptTask()
		{

		}

		#endregion

		#region Private fields
		private readonly Endpoint m_endpoint;
		private readonly ScheduledTask m_scheduledTask;
		private readonly TaskConfiguration m_taskConfig;
		private readonly Timer m_timer;

		private DateTime m_dtNextTime;
		private DateTime m_dtStartedTime;
		private DateTime m_dtStoppedTime;
		private bool m_valid;

		private IMessage m_message;
		private readonly FusionUser m_user;
		/// <summary>
		/// Consecutive failures, reset by a successful run; m_nFailureCount only grows until Reset.
		/// </summary>
		private int m_nFailSequenceCount;
		private int m_nFailureCount;
		private int m_nRunCount;
		private string m_strError;
		private string m_strState;
		#endregion

	}
	#endregion
}
