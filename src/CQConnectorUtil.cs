/*
 * Static helpers shared by the connector: logging to a per-day file with per-thread start/end
 * timing, per-session local working folders, relative path building, small file utilities, and
 * global settings kept in static fields. Every log overload funnels into WriteStringToLogImpl.
 * That method formats a line and passes it to writeStringToFile, which refreshes the dated file
 * name and appends under a class-wide lock. createCRXApplicationDir fills the two session maps,
 * and getWorkingApplicationDir, getViewOnlyApplicationDir and cleanUp read them to rebuild the
 * same paths, so it must run first for a session. The static constructor sets every default, and
 * the Set methods change them afterwards.
 */
using System;
using org.apache.commons.io;
namespace com.adobe.eacp.connectors.cqconnector;

public class CQConnectorUtil : java.lang.Object
{
	/// <summary>
	/// Default base folder for session folders, set under APPDATA by the static constructor.
	/// createCRXApplicationDir falls back to it when given an empty user area, and SetUserArea can
	/// replace it.
	/// </summary>
	private static string userAreaDir;

	// One stack a thread, so start and end entries of concurrent threads pair up.
	[ThreadStatic]
	public static java.util.Stack dateStack;

	/// <summary>
	/// Checked in WriteStringToLogImpl: when false, only calls passing always=true still write,
	/// namely the AlwaysWriteStringToLog overloads and WriteStringToLogStack.
	/// </summary>
	public static bool m_enableLogging;

	public static bool m_enableExplicitLockUnlockMenus;

	/// <summary>
	/// Maps a session id to its connection name. It is filled by createCRXApplicationDir and read
	/// back to rebuild that session's folder paths.
	/// </summary>
	internal static java.util.HashMap m_sessionConnNameMap;

	/// <summary>
	/// Maps a session id to the user area chosen for its folders. It is written together with
	/// m_sessionConnNameMap.
	/// </summary>
	internal static java.util.HashMap m_sessionUserAreaMap;

	internal static java.util.HashMap m_sessionCustomPackageInstalledMap;

	internal static java.util.HashMap m_sessionIgnoreLockTokensMap;

	public const string LOGIN_TOKEN = "login-token";

	public const bool TRUE = true;

	public const bool FALSE = false;

	private static string m_msgNodeIsLocked;

	private static string m_msgNodeNameHasInvalidChars;

	/// <summary>
	/// Today's date as yyyy-MM-dd, refreshed on every log write by SetCurrentDateAndLogFileName; it
	/// stays null until the first write.
	/// </summary>
	private static string m_CurrentDate;

	private static string fileNameNew;

	/// <summary>
	/// Undated path set once in the static constructor and not reassigned here, so it never equals
	/// fileNameNew.
	/// </summary>
	private static string fileNameOld;

	/// <summary>
	/// Path the log writers pass to writeStringToFile. It starts as fileNameOld and takes the dated
	/// name once SetCurrentDateAndLogFileName has run.
	/// </summary>
	private static string filenameToUse;

	private static java.io.File logFile;

	public static string FILELOCKEDSTRING;

	public static string FILEUNLOCKEDSTRING;

	public static string NULLSTRING;

	public static string OWNERSTATUSSEPARATOR;

	public static string EMPTYSTRING;

	/// <summary>
	/// When false, the plain WriteStringToLog overloads, StartTime and EndTime do nothing; the
	/// Always variants ignore it.
	/// </summary>
	public static bool DEBUGLOGGING;

	public static bool ResolveOneLevelDepOn;

	public static bool CheckinWithDep;

	public static string CQPREFERENCEFILE;

	public static java.util.List TraverserExtension;

	public static bool isSingleSignOn;

	/// <summary>
	/// A single shared instance: SetOauthDetails copies fields into it rather than replacing it, so
	/// a reference taken from GetOauthDetails sees later updates.
	/// </summary>
	public static CustomPair OauthDetails;

	public static java.lang.Integer MaxCacheCapacity;

	public static java.lang.Integer SingleLevelTTL;

	public static java.lang.Integer MultiLevelTTL;

	public static void WriteStringToLog(string message)
	{
		// This call is gated twice, by DEBUGLOGGING here and by m_enableLogging inside
		// WriteStringToLogImpl. Since end is false, each call also pushes a start time onto the
		// thread's stack.
		if (DEBUGLOGGING)
		{
			WriteStringToLogImpl(message, "", false, false);
		}
	}

	public static void WriteStackToLog(System.Exception t, string nodePath)
	{
		// The full trace is written with always=true, so it bypasses both logging switches.
		string message = getStackTrace(t);
		WriteStringToLogStack(message, nodePath);
	}

	/// <summary>
	/// Returns targetPath relative to basePath, or null on a mismatch or any error. Example with
	/// separator '\': for target C:\a\b\c\f.txt and base C:\a\b\d, segments C:, a and b match, so
	/// common is "C:\a\b\" and the result is "c\f.txt" when the base counts as a file. It is
	/// "..\c\f.txt" when the base counts as a folder.
	/// </summary>
	public static string getRelativePath(string targetPath, string basePath, string pathSeparator)
	{
		string result;
		try
		{
			// Trailing separators are removed here. The later endsWith check on the raw basePath
			// is what still marks a base given with a trailing separator as a folder.
			string normalizedTargetPath = FilenameUtils.normalizeNoEndSeparator(targetPath);
			string normalizedBasePath = FilenameUtils.normalizeNoEndSeparator(basePath);
			if (java.lang.String.instancehelper_equals(pathSeparator, "/"))
			{
				normalizedTargetPath = FilenameUtils.separatorsToUnix(normalizedTargetPath);
				normalizedBasePath = FilenameUtils.separatorsToUnix(normalizedBasePath);
			}
			else
			{
				// Only "/" and "\" are accepted; any other separator returns null.
				if (!java.lang.String.instancehelper_equals(pathSeparator, "\\"))
				{
					result = null;
					return result;
				}
				normalizedTargetPath = FilenameUtils.separatorsToWindows(normalizedTargetPath);
				normalizedBasePath = FilenameUtils.separatorsToWindows(normalizedBasePath);
			}
			// Pattern.quote makes the separator literal for the regex split, which matters for the
			// backslash.
			string[] baseSegments = java.lang.String.instancehelper_split(normalizedBasePath, java.util.regex.Pattern.quote(pathSeparator));
			string[] targetSegments = java.lang.String.instancehelper_split(normalizedTargetPath, java.util.regex.Pattern.quote(pathSeparator));
			java.lang.StringBuffer common = new java.lang.StringBuffer();
			int i;
			// Matches leading segments without regard to case. common collects them with a
			// separator after each except the base's last segment, so its length is where the
			// remainder of the target starts.
			for (i = 0; i < targetSegments.Length; i++)
			{
				if (i >= baseSegments.Length)
				{
					break;
				}
				if (!java.lang.String.instancehelper_equalsIgnoreCase(targetSegments[i], baseSegments[i]))
				{
					break;
				}
				if (i == baseSegments.Length - 1)
				{
					common.append(targetSegments[i]);
				}
				else
				{
					common.append(new java.lang.StringBuilder().append(targetSegments[i]).append(pathSeparator).toString());
				}
			}
			// Even the first segments differ, for example different drive letters, so there is no
			// shared root and the result is null.
			if (i == 0)
			{
				result = null;
			}
			else
			{
				// An existing base is checked on disk. Otherwise it counts as a file unless the
				// raw basePath ends with the separator.
				bool baseIsFile = true;
				java.io.File baseResource = new java.io.File(normalizedBasePath);
				if (baseResource.exists())
				{
					baseIsFile = baseResource.isFile();
				}
				else if (java.lang.String.instancehelper_endsWith(basePath, pathSeparator))
				{
					baseIsFile = false;
				}
				java.lang.StringBuffer relative = new java.lang.StringBuffer();
				if (baseSegments.Length != i)
				{
					// A file base's own name is not climbed out of. Example: base segments C:, a,
					// b, d with i = 3 give 4-3-1 = 0 levels up for a file and 4-3 = 1 for a
					// folder.
					int numDirsUp = baseIsFile ? (baseSegments.Length - i - 1) : (baseSegments.Length - i);
					for (int j = 0; j < numDirsUp; j++)
					{
						relative.append(new java.lang.StringBuilder().append("..").append(pathSeparator).toString());
					}
				}
				relative.append(java.lang.String.instancehelper_substring(normalizedTargetPath, common.length()));
				result = relative.toString();
			}
		}
		catch (System.Exception)
		{
			// Any exception during the steps above ends in null, the same as a mismatch.
			result = null;
		}
		return result;
	}

	public static void WriteStringToLog(string message, string nodePath)
	{
		if (DEBUGLOGGING)
		{
			WriteStringToLogImpl(message, nodePath, false, false);
		}
	}

	public static void WriteStringToLog(string message, string nodePath, bool end)
	{
		if (DEBUGLOGGING)
		{
			WriteStringToLogImpl(message, nodePath, end, false);
		}
	}

	public static bool IsExplicitLockUnlockMenusEnabled()
	{
		return m_enableExplicitLockUnlockMenus;
	}

	public static void WriteStackToLog(System.Exception t)
	{
		WriteStackToLog(t, "");
	}

	public static bool GetCheckInWithDep()
	{
		return CheckinWithDep;
	}

	public static java.io.File getWorkingApplicationDir(string cmsSession)
	{
		string pathname;
		// On the main server the process id adds one more folder level, matching
		// createCRXApplicationDir. For a session with no map entries, each lookup yields null and
		// StringBuilder appends the text "null".
		if (CQConnectorInterface.isMainServer)
		{
			pathname = new java.lang.StringBuilder().append((string)m_sessionUserAreaMap.get(cmsSession)).append("\\").append((string)m_sessionConnNameMap.get(cmsSession)).append("\\").append(CQConnectorInterface.m_fmprocid).toString();
		}
		else
		{
			pathname = new java.lang.StringBuilder().append((string)m_sessionUserAreaMap.get(cmsSession)).append("\\").append((string)m_sessionConnNameMap.get(cmsSession)).toString();
		}
		return new java.io.File(pathname);
	}

	/// <summary>
	/// Unlike StartTime, this always returns a stopwatch, for use with EndTimeF, which logs
	/// regardless of the switches.
	/// </summary>
	public static CQStopWatch StartTimeF()
	{
		return new CQStopWatch();
	}

	public static void AlwaysWriteStringToLog(string message)
	{
		WriteStringToLogImpl(message, "", false, true);
	}

	public static void SetDebugLogOnOrOff(bool settingval)
	{
		DEBUGLOGGING = settingval;
	}

	public static void SetResolveOneLevelDepOnOrOf(bool settingval)
	{
		ResolveOneLevelDepOn = settingval;
	}

	public static void SetCheckInWithDep(bool settingval)
	{
		CheckinWithDep = settingval;
	}

	public static void SetisSingleSignOn(bool settingval)
	{
		isSingleSignOn = settingval;
	}

	public static void WriteStringToLog(string message, bool end)
	{
		if (DEBUGLOGGING)
		{
			WriteStringToLogImpl(message, "", end, false);
		}
	}

	/// <summary>
	/// Example: area D:\work and Name conn1 on the main server with process id 42 give
	/// D:\work\conn1\42. The maps are updated before the folder is created, so the getters work
	/// even if mkdirs fails; mkdirs also creates missing parents, and its result is ignored.
	/// </summary>
	public static void createCRXApplicationDir(string cmsSession, string userArea, string Name)
	{
		string area = (!java.lang.String.instancehelper_isEmpty(userArea)) ? userArea : userAreaDir;
		string pathname;
		if (CQConnectorInterface.isMainServer)
		{
			pathname = new java.lang.StringBuilder().append(area).append("\\").append(Name).append("\\").append(CQConnectorInterface.m_fmprocid).toString();
		}
		else
		{
			pathname = new java.lang.StringBuilder().append(area).append("\\").append(Name).toString();
		}
		java.io.File dir = new java.io.File(pathname);
		m_sessionConnNameMap.put(cmsSession, Name);
		m_sessionUserAreaMap.put(cmsSession, area);
		if (!dir.exists())
		{
			dir.mkdirs();
		}
	}

	public static void EndTimeF(CQStopWatch stopWatch, string funcname)
	{
		// A null stopwatch is skipped quietly. Otherwise a line such as "<funcname>elapsed time ::
		// <value>" is written with always=true.
		if (stopWatch != null)
		{
			try
			{
				string text = java.lang.Double.toString(stopWatch.elapsedTime());
				AlwaysWriteStringToLog(new java.lang.StringBuilder().append(funcname).append("elapsed time :: ").append(text).toString());
			}
			catch (System.Exception t)
			{
				WriteStackToLog(t);
			}
		}
	}

	public static void AlwaysWriteStringToLog(string message, bool end)
	{
		WriteStringToLogImpl(message, "", end, true);
	}

	public static CQStopWatch StartTime()
	{
		// Returns null while debug logging is off, and EndTime accepts that null and does nothing.
		if (!DEBUGLOGGING)
		{
			return null;
		}
		return new CQStopWatch();
	}

	public static void deleteLocalFile(string fileName)
	{
		try
		{
			java.io.File file = new java.io.File(fileName);
			if (file.exists())
			{
				// forceDelete also removes a directory with its contents and throws if it cannot
				// delete. The failure below is logged only when DEBUGLOGGING is on.
				FileUtils.forceDelete(file);
			}
		}
		catch (System.Exception t)
		{
			WriteStringToLog("  {deleteLocalFile} failed", fileName);
			WriteStackToLog(t);
		}
	}

	public static void EndTime(CQStopWatch stopWatch, string funcname)
	{
		if (DEBUGLOGGING)
		{
			if (stopWatch != null)
			{
				try
				{
					string text = java.lang.Double.toString(stopWatch.elapsedTime());
					WriteStringToLog(new java.lang.StringBuilder().append(funcname).append("elapsed time :: ").append(text).toString());
				}
				catch (System.Exception t)
				{
					WriteStackToLog(t);
				}
			}
		}
	}

	public static bool GetResolveOneLevelDepOnOrOf()
	{
		return ResolveOneLevelDepOn;
	}

	/// <summary>
	/// Builds the same view-only path as getViewOnlyApplicationDir, so the two must change
	/// together. File.delete removes only an empty directory, and its result is ignored.
	/// </summary>
	public static void cleanUp(string cmsSession)
	{
		string pathname;
		if (CQConnectorInterface.isMainServer)
		{
			pathname = new java.lang.StringBuilder().append((string)m_sessionUserAreaMap.get(cmsSession)).append("\\").append((string)m_sessionConnNameMap.get(cmsSession)).append("_viewOnly\\").append(CQConnectorInterface.m_fmprocid).toString();
		}
		else
		{
			pathname = new java.lang.StringBuilder().append((string)m_sessionUserAreaMap.get(cmsSession)).append("\\").append((string)m_sessionConnNameMap.get(cmsSession)).append("_viewOnly").toString();
		}
		java.io.File dir = new java.io.File(pathname);
		if (dir.exists())
		{
			dir.delete();
		}
	}

	/// <summary>
	/// Appends each CQFileNode's getFile value followed by a tab, so two nodes give "a\tb\t" with a
	/// trailing tab and an empty list gives "". A null list or an element that is not a CQFileNode
	/// throws inside the try, which logs the stack and returns "".
	/// </summary>
	public static string ArrayListToStringNode(java.util.ArrayList @in)
	{
		string result;
		try
		{
			java.lang.StringBuilder stringBuilder = new java.lang.StringBuilder();
			java.util.Iterator iterator = @in.iterator();
			while (iterator.hasNext())
			{
				CQFileNode fileNode = (CQFileNode)iterator.next();
				stringBuilder.append(fileNode.getFile());
				stringBuilder.append("\t");
			}
			result = stringBuilder.toString();
		}
		catch (System.Exception t)
		{
			WriteStackToLog(t);
			result = "";
		}
		return result;
	}

	/// <summary>
	/// Same layout as getWorkingApplicationDir, but "_viewOnly" is added to the connection name,
	/// giving a sibling folder. Only the File object is built; nothing is created.
	/// </summary>
	public static java.io.File getViewOnlyApplicationDir(string cmsSession)
	{
		string pathname;
		if (CQConnectorInterface.isMainServer)
		{
			pathname = new java.lang.StringBuilder().append((string)m_sessionUserAreaMap.get(cmsSession)).append("\\").append((string)m_sessionConnNameMap.get(cmsSession)).append("_viewOnly\\").append(CQConnectorInterface.m_fmprocid).toString();
		}
		else
		{
			pathname = new java.lang.StringBuilder().append((string)m_sessionUserAreaMap.get(cmsSession)).append("\\").append((string)m_sessionConnNameMap.get(cmsSession)).append("_viewOnly").toString();
		}
		return new java.io.File(pathname);
	}

	public static void ClearLogStack()
	{
		// dateStack is null on a thread that never logged a start line, hence the null check.
		// Clearing drops all pending start times, so a later end=true call on this thread has
		// nothing to pop.
		dateStack?.clear();
	}

	/// <summary>
	/// Same tab-joined format as ArrayListToStringNode, but each element is cast to string.
	/// </summary>
	public static string ListToString(java.util.List @in)
	{
		string result;
		try
		{
			java.lang.StringBuilder stringBuilder = new java.lang.StringBuilder();
			java.util.Iterator iterator = @in.iterator();
			while (iterator.hasNext())
			{
				string text = (string)iterator.next();
				stringBuilder.append(text);
				stringBuilder.append("\t");
			}
			result = stringBuilder.toString();
		}
		catch (System.Exception t)
		{
			WriteStackToLog(t);
			result = "";
		}
		return result;
	}

	public static string ArrayListToString(java.util.ArrayList @in)
	{
		string result;
		try
		{
			java.lang.StringBuilder stringBuilder = new java.lang.StringBuilder();
			java.util.Iterator iterator = @in.iterator();
			while (iterator.hasNext())
			{
				string text = (string)iterator.next();
				stringBuilder.append(text);
				stringBuilder.append("\t");
			}
			result = stringBuilder.toString();
		}
		catch (System.Exception t)
		{
			WriteStackToLog(t);
			result = "";
		}
		return result;
	}

	public static void WriteStackToLog(string message)
	{
		WriteStringToLogStack(filenameToUse, message);
	}

	public static string GetNodeNameHasInvalidCharsMsg()
	{
		return m_msgNodeNameHasInvalidChars;
	}

	public static void AlwaysWriteStringToLog(string message, string nodePath)
	{
		WriteStringToLogImpl(message, nodePath, false, true);
	}

	public static void makeLocalFileReadOnly(string fileName)
	{
		try
		{
			java.io.File file = new java.io.File(fileName);
			if (file.exists())
			{
				// The result of setReadOnly is ignored. Only an exception is logged, and only when
				// DEBUGLOGGING is on.
				file.setReadOnly();
			}
		}
		catch (System.Exception)
		{
			WriteStringToLog("  {makeLocalFileReadOnly} failed", fileName);
		}
	}

	public static void AlwaysWriteStringToLog(string message, string nodePath, bool end)
	{
		WriteStringToLogImpl(message, nodePath, end, true);
	}

	public static void SetNodeIsLockedMessage(string message)
	{
		m_msgNodeIsLocked = message;
	}

	public static void SetNodeNameHasInvalidCharsMsg(string message)
	{
		m_msgNodeNameHasInvalidChars = message;
	}

	public static string GetDefaultUserArea()
	{
		return userAreaDir;
	}

	public static string GetNodeIsLockedMessage()
	{
		return m_msgNodeIsLocked;
	}

	/// <summary>
	/// Every log line passes through here. Each call writes a separator line, then either a start
	/// line or an end line carrying the time since the matching start. Example: a start at 1000 ms
	/// and its end at 1250 ms give "duration = (250 ms))".
	/// </summary>
	public static void WriteStringToLogImpl(string message, string nodePath, bool end, bool always)
	{
		if (!m_enableLogging && !always)
		{
			return;
		}
		try
		{
			// The formatted timestamp and localTime come from two separate clock reads. Only
			// localTime is pushed and used for durations.
			java.text.SimpleDateFormat dateFormat = new java.text.SimpleDateFormat("dd/MM/yyyy HH:mm:ss");
			java.util.Date date = new java.util.Date();
			string timestamp = dateFormat.format(date);
			java.util.Date localTime = GetLocalTime();
			string nodeText = "";
			string header = "[AEM]";
			// The header holds the thread id and process id, which tells apart lines from
			// concurrent threads in the shared file.
			header = new java.lang.StringBuilder().append(header).append(" [Thread = ").append(java.lang.Thread.currentThread().getId()).append(" [procid = ").append(CQConnectorInterface.m_fmprocid).append("]").toString();
			if (!java.lang.String.instancehelper_isEmpty(nodePath))
			{
				nodeText = new java.lang.StringBuilder().append(" [").append(nodePath).append("]").toString();
			}
			writeStringToFile(filenameToUse, "=======================================================================================================================================================================================================\n");
			if (!end)
			{
				// The push comes after the write. The ??= creates the stack on threads where the
				// ThreadStatic field is still null.
				writeStringToFile(filenameToUse, new java.lang.StringBuilder().append(header).append(nodeText).append(message).append(" start = (").append(timestamp).append(") \n").toString());
				(dateStack ??= new java.util.Stack()).push(localTime);
			}
			else
			{
				// Every end=true call pops the start time pushed by an earlier end=false call on
				// this thread's stack. An end without a matching start finds no start time; the
				// exception is then swallowed and the end line is lost.
				java.util.Date startTime = (java.util.Date)dateStack.pop();
				writeStringToFile(filenameToUse, new java.lang.StringBuilder().append(header).append(nodeText).append(message).append(" end = (").append(timestamp).append("), duration = (").append(localTime.getTime() - startTime.getTime()).append(" ms)) \n").toString());
			}
		}
		catch (System.Exception)
		{
		}
	}

	private static java.util.Date GetLocalTime()
	{
		java.util.Calendar calendar = java.util.Calendar.getInstance();
		return calendar.getTime();
	}

	private static void writeStringToFile(string fileName, string data)
	{
		// The dated log name is refreshed first, then logFile is rebuilt from the fileName
		// argument.
		SetCurrentDateAndLogFileName();
		logFile = new java.io.File(fileName);
		try
		{
			// The lock is taken on the class, so appends from two threads never interleave. Each
			// append opens and closes its own writer, also when the write fails.
			lock (ikvm.@internal.ClassLiteral<CQConnectorUtil>.Value)
			{
				if (!logFile.exists())
				{
					logFile.createNewFile();
				}
				// The second argument true opens the file in append mode, so earlier lines are
				// kept.
				java.io.FileWriter fileWriter = new java.io.FileWriter(logFile.getAbsoluteFile(), true);
				java.io.BufferedWriter bufferedWriter = new java.io.BufferedWriter(fileWriter);
				try
				{
					bufferedWriter.write(data);
				}
				finally
				{
					bufferedWriter.close();
					fileWriter.close();
				}
			}
		}
		catch (System.Exception)
		{
		}
	}

	/// <summary>
	/// Because fileNameOld never changes and so never equals fileNameNew, the name is rebuilt on
	/// every call, and a write after midnight goes to the next day's file. Example: on the main
	/// server with process id 42, the file is cqconnectorj_&lt;yyyy-MM-dd&gt;_42.log in the log
	/// folder under APPDATA; elsewhere the _42 part is omitted.
	/// </summary>
	public static void SetCurrentDateAndLogFileName()
	{
		java.text.SimpleDateFormat dateFormat = new java.text.SimpleDateFormat("yyyy-MM-dd");
		string text = dateFormat.format(java.util.Calendar.getInstance().getTime());
		m_CurrentDate = text;
		if (!java.lang.String.instancehelper_equals(fileNameOld, fileNameNew))
		{
			if (CQConnectorInterface.isMainServer)
			{
				fileNameNew = new java.lang.StringBuilder().append(java.lang.System.getenv("APPDATA")).append("\\Adobe\\FrameMaker\\CQ\\cqconnectorj_").append(m_CurrentDate).append("_").append(CQConnectorInterface.m_fmprocid).append(".log").toString();
			}
			else
			{
				fileNameNew = new java.lang.StringBuilder().append(java.lang.System.getenv("APPDATA")).append("\\Adobe\\FrameMaker\\CQ\\cqconnectorj_").append(m_CurrentDate).append(".log").toString();
			}
			filenameToUse = fileNameNew;
			logFile = new java.io.File(filenameToUse);
		}
	}

	private static string getStackTrace(System.Exception t)
	{
		java.io.StringWriter stringWriter = new java.io.StringWriter();
		// printStackTrace into a StringWriter captures the whole trace, including any causes, as
		// one string.
		java.lang.Throwable.instancehelper_printStackTrace(t, new java.io.PrintWriter(stringWriter));
		return stringWriter.toString();
	}

	public static void WriteStringToLogStack(string message, string nodePath)
	{
		// always=true writes even with both logging switches off. end=false pushes a start time,
		// like any other start line.
		WriteStringToLogImpl(message, nodePath, false, true);
	}

	public CQConnectorUtil()
	{
	}

	/// <summary>
	/// settingval must not be null. The method name for the timing line comes from the top frame of
	/// a fresh exception, which is this method.
	/// </summary>
	public static void SetOauthDetails(CustomPair settingval)
	{
		CQStopWatch stopWatch = StartTime();
		OauthDetails.clientId = settingval.clientId;
		OauthDetails.token = settingval.token;
		OauthDetails.username = settingval.username;
		OauthDetails.aemconfigid = settingval.aemconfigid;
		OauthDetails.aemclientid = settingval.aemclientid;
		OauthDetails.aemclientdetails = settingval.aemclientdetails;
		OauthDetails.tokenurl = settingval.tokenurl;
		OauthDetails.host = settingval.host;
		OauthDetails.port = settingval.port;
		OauthDetails.protocol = settingval.protocol;
		OauthDetails.cookieStore = settingval.cookieStore;
		EndTime(stopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
	}

	public static CustomPair GetOauthDetails()
	{
		return OauthDetails;
	}

	public static bool GetisSingleSignOn()
	{
		return isSingleSignOn;
	}

	public static bool GetDebugLogOnOrOff()
	{
		return DEBUGLOGGING;
	}

	public static void SetUserArea(string folder, bool createFolder)
	{
		// A null or empty folder is ignored. An existing folder is taken as is. A missing one is
		// created with mkdir, which does not create parents, only when createFolder is true, and
		// it is stored even if mkdir fails. Otherwise userAreaDir is unchanged.
		if (folder != null && !java.lang.String.instancehelper_isEmpty(folder))
		{
			java.io.File dir = new java.io.File(folder);
			if (dir.exists())
			{
				userAreaDir = folder;
				return;
			}
			if (createFolder)
			{
				dir.mkdir();
				userAreaDir = folder;
			}
		}
	}

	public static void deleteTempFile(string fileName)
	{
		try
		{
			java.io.File file = new java.io.File(fileName);
			if (file.exists())
			{
				// Deletion is deferred until the runtime exits, and it is registered only if the
				// file exists at call time.
				file.deleteOnExit();
			}
		}
		catch (System.Exception)
		{
		}
	}

	internal static string ReadFile(string fileName)
	{
		string result;
		try
		{
			java.io.FileInputStream fileInputStream = new java.io.FileInputStream(new java.io.File(fileName));
			try
			{
				java.nio.channels.FileChannel channel = fileInputStream.getChannel();
				// The whole file is mapped read-only and decoded with the platform default charset,
				// so non-default encodings may decode incorrectly. Any failure, including a missing
				// file, returns null; the stream is closed either way.
				java.nio.MappedByteBuffer mappedByteBuffer = channel.map(java.nio.channels.FileChannel.MapMode.READ_ONLY, 0L, channel.size());
				result = java.nio.charset.Charset.defaultCharset().decode(mappedByteBuffer).toString();
			}
			finally
			{
				fileInputStream.close();
			}
		}
		catch (System.Exception)
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Unlike the private writeStringToFile, which appends to the log, this replaces the whole
	/// content of fName.
	/// </summary>
	public static void WriteStringToFile(string fName, string data)
	{
		try
		{
			// "rw" creates the file if it is missing; the file is truncated once the lock is held, so
			// it holds only the new data. channel.@lock() blocks until an exclusive lock on the whole
			// file is granted. All failures are silently ignored.
			java.io.RandomAccessFile randomAccessFile = new java.io.RandomAccessFile(fName, "rw");
			java.nio.channels.FileChannel channel = randomAccessFile.getChannel();
			java.nio.channels.FileLock fileLock = null;
			try
			{
				fileLock = channel.@lock();
				channel.truncate(0L);
				// getBytes uses the platform default charset, the same one ReadFile decodes with.
				java.nio.ByteBuffer byteBuffer = java.nio.ByteBuffer.wrap(java.lang.String.instancehelper_getBytes(data));
				channel.write(byteBuffer);
			}
			catch (java.io.IOException)
			{
			}
			finally
			{
				if (fileLock != null)
				{
					try
					{
						fileLock.release();
					}
					catch (java.io.IOException)
					{
					}
				}
				// Closing the channel closes the file too, whether or not the lock and the write
				// succeeded.
				channel.close();
			}
		}
		catch (System.Exception)
		{
		}
	}

	static CQConnectorUtil()
	{
		userAreaDir = new java.lang.StringBuilder().append(java.lang.System.getenv("APPDATA")).append("\\Adobe\\FrameMaker\\CQ").toString();
		// A ThreadStatic field set in a static constructor is set only on the thread running it;
		// every other thread starts with null.
		dateStack = new java.util.Stack();
		m_enableLogging = true;
		m_enableExplicitLockUnlockMenus = false;
		m_sessionConnNameMap = new java.util.HashMap();
		m_sessionUserAreaMap = new java.util.HashMap();
		m_sessionCustomPackageInstalledMap = new java.util.HashMap();
		m_sessionIgnoreLockTokensMap = new java.util.HashMap();
		// m_CurrentDate is still null here, so this initial name is replaced on the first log
		// write by SetCurrentDateAndLogFileName.
		fileNameNew = new java.lang.StringBuilder().append(java.lang.System.getenv("APPDATA")).append("\\Adobe\\FrameMaker\\CQ\\cqconnectorj_").append(m_CurrentDate).toString();
		fileNameOld = new java.lang.StringBuilder().append(java.lang.System.getenv("APPDATA")).append("\\Adobe\\FrameMaker\\CQ\\cqconnectorj").toString();
		// Logging starts at the undated path until SetCurrentDateAndLogFileName moves
		// filenameToUse to the dated name.
		filenameToUse = fileNameOld;
		logFile = new java.io.File(filenameToUse);
		FILELOCKEDSTRING = "locked";
		FILEUNLOCKEDSTRING = "unlocked";
		NULLSTRING = "null";
		OWNERSTATUSSEPARATOR = ":";
		EMPTYSTRING = "";
		DEBUGLOGGING = false;
		ResolveOneLevelDepOn = false;
		CheckinWithDep = false;
		CQPREFERENCEFILE = new java.lang.StringBuilder().append(java.lang.System.getenv("APPDATA")).append("\\Adobe\\FrameMaker\\16\\CQPreference.xml").toString();
		TraverserExtension = new java.util.ArrayList(java.util.Arrays.asList(new string[]
		{
			"ditamap",
			"dita",
			"xml",
			"ditaval",
			"bookmap"
		}));
		isSingleSignOn = false;
		OauthDetails = new CustomPair();
		MaxCacheCapacity = java.lang.Integer.valueOf(0);
		SingleLevelTTL = java.lang.Integer.valueOf(0);
		MultiLevelTTL = java.lang.Integer.valueOf(0);
	}

	/// <summary>
	/// Enum-style type that pairs each constant's name and ordinal with a preference key string.
	/// get looks a constant up by that key, and valueOf looks it up by its constant name, for
	/// example "HOST".
	/// </summary>
	[Serializable]
	public sealed class CQPrefOauthKeys : java.lang.Enum
	{
		internal static CQPrefOauthKeys hostValue;

		internal static CQPrefOauthKeys portValue;

		internal static CQPrefOauthKeys protocolValue;

		internal static CQPrefOauthKeys aemConfigIdValue;

		public static CQPrefOauthKeys ClientId, ClientSecret, Scope, PrivateKey;

		private string cqprefkey;

		private static java.util.Map lookup;

		private static CQPrefOauthKeys[] allValues;

		private CQPrefOauthKeys(string str, int i, string _cqprefkey) : base(str, i)
		{
			this.cqprefkey = _cqprefkey;
		}

		public static CQPrefOauthKeys[] values()
		{
			// Returns a copy, so callers cannot replace entries in allValues.
			return (CQPrefOauthKeys[])allValues.Clone();
		}

		public string getCqprefkey()
		{
			return this.cqprefkey;
		}

		public static CQPrefOauthKeys valueOf(string name)
		{
			return (CQPrefOauthKeys)java.lang.Enum.valueOf(ikvm.@internal.ClassLiteral<CQPrefOauthKeys>.Value, name);
		}

		public static CQPrefOauthKeys get(string _cqprefkey)
		{
			// A case-sensitive map lookup by preference key. An unknown key gives null rather than
			// an exception, unlike valueOf.
			return (CQPrefOauthKeys)lookup.get(_cqprefkey);
		}

		static CQPrefOauthKeys()
		{
			hostValue = new CQPrefOauthKeys("HOST", 0, "host");
			portValue = new CQPrefOauthKeys("PORT", 1, "port");
			protocolValue = new CQPrefOauthKeys("PROTOCOL", 2, "protocol");
			aemConfigIdValue = new CQPrefOauthKeys("AEMCONFIGID", 3, "aemcongifid");
			ClientId = new CQPrefOauthKeys("CLIENTID", 4, "clientid");
			ClientSecret = new CQPrefOauthKeys("CLIENTSECRET", 5, "clientsecret");
			Scope = new CQPrefOauthKeys("SCOPE", 6, "scope");
			PrivateKey = new CQPrefOauthKeys("PRIVATEKEY", 7, "privatekey");
			// allValues must be filled before the loop below, because values() clones it. Each key
			// string is distinct, so no map entry is overwritten.
			allValues = new CQPrefOauthKeys[]
			{
				hostValue,
				portValue,
				protocolValue,
				aemConfigIdValue,
				ClientId,
				ClientSecret,
				Scope,
				PrivateKey
			};
			lookup = new java.util.HashMap();
			CQPrefOauthKeys[] keys = values();
			int count = keys.Length;
			for (int i = 0; i < count; i++)
			{
				CQPrefOauthKeys key = keys[i];
				lookup.put(key.getCqprefkey(), key);
			}
		}

		/// <summary>
		/// HOST, PORT, PROTOCOL and AEMCONFIGID are exposed as properties over internal fields,
		/// while the other four constants are public fields.
		/// </summary>
		public static CQPrefOauthKeys HOST
		{
			get
			{
				return hostValue;
			}
		}

		public static CQPrefOauthKeys PORT
		{
			get
			{
				return portValue;
			}
		}

		public static CQPrefOauthKeys PROTOCOL
		{
			get
			{
				return protocolValue;
			}
		}

		public static CQPrefOauthKeys AEMCONFIGID
		{
			get
			{
				return aemConfigIdValue;
			}
		}
	}

	/// <summary>
	/// A runtime exception that carries only a message.
	/// </summary>
	[Serializable]
	internal class NoCommonPathFoundException : java.lang.RuntimeException
	{
		internal NoCommonPathFoundException(string msg) : base(msg)
		{
		}
	}
}
