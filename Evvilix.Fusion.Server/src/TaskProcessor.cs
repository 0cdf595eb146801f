/*
 * Holds the RunTask objects for all users. StartScheduler adds one RunTask for each scheduled task
 * whose id is not yet listed, so calling it again adds only new tasks; it needs FusionContext's
 * users and adapters loaded first. StopScheduler disables every task, waits three seconds and
 * drops the list.
 */
using System.Collections;

using Evvilix.Fusion.Lib;

namespace Evvilix.Fusion.Server
{
	#region TaskProcessor class

	internal class TaskProcessor
	{
		#region Constructors

		private TaskProcessor()
		{
		}
		#endregion

		#region Interface
		public static void StartScheduler()
		{
			var userAdmin = FusionContext.Users;
			if (userAdmin != null)
			{
				if (m_RunTasks == null)
					m_RunTasks = new ArrayList();
				for (int i = 0; i < userAdmin.UserCount; i++)
				{
					var user = userAdmin.GetUser(i);
					if (user != null)
					{
						for (int j = 0; j < user.ScheduledTaskCount; j++)
						{
							var scheduledTask = user.GetScheduledTask(j);
							if (scheduledTask != null && GetRunTask(scheduledTask.Id) == null)
							{
								m_RunTasks.Add(new RunTask(scheduledTask, user));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear search by string equality of ids; returns null when nothing matches or before the
		/// scheduler has started.
		/// </summary>
		public static RunTask GetRunTask(string taskId)
		{
			if (m_RunTasks != null)
			{
				for (int i = 0; i < m_RunTasks.Count; i++)
				{
					RunTask task = (RunTask)m_RunTasks[i];
					if (task.TaskId == taskId)
					{
						return task;
					}
				}
			}
			return null;
		}

		public static void StopScheduler()
		{
			if (m_RunTasks != null)
			{
				for (int i = 0; i < m_RunTasks.Count; i++)
				{
					var task = m_RunTasks[i] as RunTask;
					if (task != null)
					{
						// A task that is mid-run only has its flag cleared, so it finishes that
						// run and is then not rescheduled.
						task.Enabled = false;
					}
				}
				System.Threading.Thread.Sleep(3000);
				m_RunTasks = null;
			}
		}
		#endregion

		#region private fields
		static ArrayList m_RunTasks;
		#endregion
	}

	#endregion
}
