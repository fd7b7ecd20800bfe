/*
 * Filters messages against one static threshold and writes those that pass to the Windows event
 * log under the AuditorNet source, creating it on first use. The threshold is shared by every
 * instance, so the priority constructor changes it for all of them. Write failures are swallowed.
 */
using System;
using System.Diagnostics;

namespace AuditorNET
{
	public class Logger
	{
		public enum msgPriority
		{
			Low,
			Medium,
			High
		}

		private static msgPriority g_LoggingLevel;

		public static msgPriority GlobalLoggingLevel
		{
			get
			{
				return g_LoggingLevel;
			}
			set
			{
				g_LoggingLevel = value;
			}
		}

		public Logger()
		{
		}

		public Logger(msgPriority p)
		{
			GlobalLoggingLevel = p;
		}

		public void LogMessage(string sMsg, msgPriority oPriority, EventLogEntryType eventType)
		{
			if (sMsg.Trim().Length <= 0)
			{
				return;
			}
			// With a Low threshold every message is written, with Medium only Medium and High, and
			// with High only High.
			switch (GlobalLoggingLevel)
			{
			case msgPriority.Low:
				WriteMessageToLog(sMsg, eventType);
				break;
			case msgPriority.Medium:
				if (oPriority == msgPriority.High || oPriority == msgPriority.Medium)
				{
					WriteMessageToLog(sMsg, eventType);
				}
				break;
			case msgPriority.High:
				if (oPriority == msgPriority.High)
				{
					WriteMessageToLog(sMsg, eventType);
				}
				break;
			}
		}

		private void WriteMessageToLog(string sMsg, EventLogEntryType oType)
		{
			try
			{
				if (!EventLog.SourceExists("AuditorNet"))
				{
					EventLog.CreateEventSource("AuditorNet", "AuditorNet");
				}
				using (EventLog eventLog = new EventLog())
				{
					eventLog.Source = "AuditorNet";
					eventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
					eventLog.WriteEntry(sMsg, oType);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
