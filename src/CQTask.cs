/*
 * Base for background jobs that logs a start line and an end line around RunInternal and keeps a
 * count of running tasks in one static AtomicInteger.
 */
using System;
using java.util.concurrent.atomic;
namespace com.adobe.eacp.connectors.cqconnector;

public abstract class CQTask : java.lang.Runnable
{
	public static AtomicInteger concurrentTasks = new AtomicInteger(0);

	public virtual void Prerun()
	{
		CQConnectorUtil.WriteStringToLog("START " + taskName + ": NUMBER OF CONCURRENT TASKS: " + getConcurrentTasks().incrementAndGet());
	}

	public abstract void RunInternal();

	public static AtomicInteger getConcurrentTasks()
	{
		return concurrentTasks;
	}

	private readonly string taskName;

	public CQTask(string taskName)
	{
		this.taskName = taskName;
	}

	/// <summary>
	/// run does not call Prerun, so the count rises only where Prerun is called. PostRun runs
	/// whether RunInternal returns or throws, and a thrown exception is logged with the task name.
	/// </summary>
	public virtual void run()
	{
		try
		{
			RunInternal();
		}
		catch (Exception x)
		{
			CQConnectorUtil.WriteStackToLog(x, "!!! Task Failed !!! Task name is: " + taskName);
		}

		PostRun();
	}

	public virtual void PostRun()
	{
		// getAndDecrement logs the count before this task's decrement, so it shows 3 when 2 tasks
		// remain.
		CQConnectorUtil.WriteStringToLog("End " + taskName + ": NUMBER OF CONCURRENT TASKS: " + getConcurrentTasks().getAndDecrement());
	}
}
