/*
 * Runs connector tasks on a fixed-size thread pool and keeps a shared record of how they went.
 * initCQExecutor must come first: it creates the pool with CQConnectorInterface.MYTHREADS workers
 * and clears the task status, and execute, shutdown, isTerminated and awaitTermination forward to
 * that pool, so calling them earlier throws a NullReferenceException. Task messages, missing files
 * and internal-error counts are each kept twice: once overall, and once in maps keyed by a node's
 * local file path. Every read and write of these messages, lists and counts locks this instance,
 * so worker threads can add to them while the host reads them.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
namespace com.adobe.eacp.connectors.cqconnector;

/// <summary>
/// The connector's task executor (a fixed pool of CQConnectorInterface.MYTHREADS threads) and its book of
/// results: task status, task messages, missing files and internal errors, overall and per local file path.
/// </summary>
public class CQExecutorService : object
{
	private Pool pool;
	/// <summary>
	/// Volatile, so a value set by a worker thread is seen by other threads without the lock.
	/// </summary>
	private volatile bool taskStatus;
	private readonly StringBuilder taskMessage = new StringBuilder();
	private readonly StringBuilder missingFileList = new StringBuilder();
	private int internalError;
	private readonly java.util.HashMap taskMessageMap = new java.util.HashMap();
	private readonly java.util.HashMap missingFileMap = new java.util.HashMap();
	private readonly java.util.HashMap countMap = new java.util.HashMap();

	public virtual void initCQExecutor()
	{
		pool = new Pool(CQConnectorInterface.MYTHREADS);
		taskStatus = false;
	}

	public virtual void execute(java.lang.Runnable task) => pool.execute(task);

	public virtual void shutdown() => pool.shutdown();

	public virtual bool isTerminated() => pool.isTerminated();

	/// <summary>
	/// The timeout is converted to milliseconds. The result is false if workers are still alive
	/// when it runs out.
	/// </summary>
	public virtual bool awaitTermination(long timeout, java.util.concurrent.TimeUnit unit) => pool.awaitTermination(unit.toMillis(timeout));

	public virtual bool GetTaskStatus() => taskStatus;

	public virtual void SetTaskStatus(bool status) => taskStatus = status;

	/// <summary>Messages are kept one a line.</summary>
	public virtual void AddTaskMessage(string msg)
	{
		// A newline goes only between messages: adding "a" and then "b" gives "a\nb", with no
		// trailing newline.
		lock (this) (taskMessage.Length == 0 ? taskMessage : taskMessage.Append('\n')).Append(msg);
	}

	public virtual void AddTaskMessage(string msg, string nodeLocalPath)
	{
		lock (this)
		{
			StringBuilder sb = Entry(taskMessageMap, nodeLocalPath);
			(sb.Length == 0 ? sb : sb.Append('\n')).Append(msg);
		}
	}

	public virtual string GetTaskMessage()
	{
		lock (this) return taskMessage.ToString();
	}

	public virtual string GetTaskMessage(string nodeLocalPath)
	{
		lock (this) return ((StringBuilder)taskMessageMap.get(nodeLocalPath))?.ToString() ?? "";
	}

	public virtual void ClearTaskMessage()
	{
		lock (this) { taskMessage.Clear(); taskMessageMap.clear(); }
	}

	/// <summary>Each entry becomes a line; the per-path callers end their entries with the newline themselves.</summary>
	public virtual void AddToMissingFileList(string file)
	{
		lock (this) missingFileList.Append(file).Append('\n');
	}

	public virtual void AddToMissingFileList(string file, string nodeLocalPath)
	{
		// No separator is added here: adding "a" and then "b" for the same path gives "ab".
		lock (this) Entry(missingFileMap, nodeLocalPath).Append(file);
	}

	public virtual string GetMissingFileList()
	{
		lock (this) return missingFileList.ToString();
	}

	public virtual string GetMissingFileList(string nodeLocalPath)
	{
		lock (this) return ((StringBuilder)missingFileMap.get(nodeLocalPath))?.ToString() ?? "";
	}

	public virtual bool IsMissingFileListEmpty()
	{
		lock (this) return missingFileList.Length == 0;
	}

	/// <summary>
	/// An unknown path gives "", so it counts as empty.
	/// </summary>
	public virtual bool IsMissingFileListEmpty(string nodeLocalPath) => GetMissingFileList(nodeLocalPath).Length == 0;

	public virtual void ClearMissingFileList()
	{
		lock (this) { missingFileList.Clear(); missingFileMap.clear(); }
	}

	/// <summary>Counts one internal error.</summary>
	public virtual void InternalError()
	{
		lock (this) internalError++;
	}

	public virtual void InternalError(string nodeLocalPath)
	{
		// The read and the write happen under one lock, and the inner Get locks again, which
		// Monitor allows because it is reentrant. The first error for a path stores 0 + 1 = 1.
		lock (this) countMap.put(nodeLocalPath, GetInternalError(nodeLocalPath) + 1);
	}

	public virtual int GetInternalError()
	{
		lock (this) return internalError;
	}

	public virtual int GetInternalError(string nodeLocalPath)
	{
		// The map holds boxed ints; a missing key fails the pattern and gives 0.
		lock (this) return countMap.get(nodeLocalPath) is int n ? n : 0;
	}

	public virtual void SetInternalError(int value)
	{
		lock (this) internalError = value;
	}

	public virtual void ClearCountMap()
	{
		lock (this) countMap.clear();
	}

	private static StringBuilder Entry(java.util.HashMap map, string key)
	{
		// The caller must hold the lock, since java.util.HashMap is not synchronized.
		StringBuilder sb = (StringBuilder)map.get(key);
		if (sb == null) map.put(key, sb = new StringBuilder());
		return sb;
	}

	/// <summary>
	/// Fixed thread pool: a worker is started per task until size workers run; after shutdown the
	/// queued tasks still run, then the workers end. A task's exception is printed and the worker goes on.
	/// </summary>
	private sealed class Pool
	{
		private readonly Queue<java.lang.Runnable> tasks = new Queue<java.lang.Runnable>();
		private readonly int size;
		private int live;
		private bool shut;

		internal Pool(int size) => this.size = size;

		internal void execute(java.lang.Runnable task)
		{
			lock (this)
			{
				if (shut) throw new java.lang.RuntimeException("Task rejected: the executor is shut down");
				tasks.Enqueue(task);
				// A worker starts only while fewer than size are alive. With size 4, the first
				// four calls each start one, and later tasks wait in the queue for an idle worker,
				// which Pulse wakes.
				if (live < size) { live++; new Thread(Work) { IsBackground = true }.Start(); }
				Monitor.Pulse(this);
			}
		}

		private void Work()
		{
			while (true)
			{
				java.lang.Runnable task;
				lock (this)
				{
					while (tasks.Count == 0 && !shut) Monitor.Wait(this);
					// This is reached only after shutdown with an empty queue. PulseAll wakes
					// awaitTermination and the other workers so they see live fall.
					if (tasks.Count == 0) { live--; Monitor.PulseAll(this); return; }
					task = tasks.Dequeue();
				}
				// The task runs outside the lock, so a long task does not block execute or the
				// other workers.
				try { task.run(); }
				catch (System.Exception x) { System.Console.Error.WriteLine(x); }
			}
		}

		internal void shutdown()
		{
			lock (this) { shut = true; Monitor.PulseAll(this); }
		}

		internal bool isTerminated()
		{
			lock (this) return shut && live == 0;
		}

		internal bool awaitTermination(long millis)
		{
			// The deadline is fixed before taking the lock. Wait releases the lock while waiting,
			// and the wait is clamped because it takes an int. A pool that never ran a task has
			// live 0, so it counts as terminated right after shutdown.
			long end = System.Environment.TickCount64 + millis;
			lock (this)
			{
				while (!(shut && live == 0))
				{
					long left = end - System.Environment.TickCount64;
					if (left <= 0) return false;
					Monitor.Wait(this, (int)System.Math.Min(left, int.MaxValue));
				}
				return true;
			}
		}
	}
}
