/*
 * Registers and removes scheduled tasks by running the schtasks command-line tool.
 * CreateAdminLogonTask builds a task definition with BuildAdminLogonTaskXml, writes it to a fixed
 * file in the temp folder, then has schtasks create the task from that file. DeleteTask removes a
 * task by name. Both pass names through StripQuotes first and log the exit code and any output
 * through TheLog.
 */
using System;
using System.IO;
using System.Security;
using Garranix.Classes;

namespace Garranix.Tools
{
	public static class TaskScheduler
	{
		/// <summary>Creates a Logon task in the current logged-in user space.</summary>
		/// <param name="sName">Name of the task.</param>
		/// <param name="sExecutable">Executable to run.</param>
		/// <returns>true if successful, else false.</returns>
		public static bool CreateAdminLogonTask(string sName, string sExecutable)
		{
			string cmdArgs = " /create ";
			// The same path is used on every call, so any copy left from an earlier call is
			// deleted before writing.
			string xmlFile = Environment.ExpandEnvironmentVariables("%temp%\\torlador.xml");
			if (File.Exists(xmlFile))
				Utils.FileDelete(xmlFile);

			// UTF-16, the encoding that the definition's header declares.
			File.WriteAllText(xmlFile, BuildAdminLogonTaskXml(sExecutable), System.Text.Encoding.Unicode);

			// The finished arguments read like: /create  /XML "...\torlador.xml" /TN "name" /F,
			// where /F makes schtasks replace a task of the same name.
			cmdArgs = cmdArgs + " /XML \"" + xmlFile + "\"";
			cmdArgs = cmdArgs + " /TN \"" + StripQuotes(sName) + "\"";
			cmdArgs += " /F";

			int iExitCode;

			// The exit code is only logged. Success is judged from the output text alone, and null
			// output counts as failure.
			string sReturn = Utils.RunProcess("schtasks", cmdArgs, out iExitCode);

			TheLog.WriteLine("Exitcode: " + iExitCode);

			if (sReturn != null) TheLog.WriteLine("Text: " + sReturn);

			if (sReturn == null) return false;

			// SUCCESS: The scheduled task "SoftwareUpdaterShellstart" has successfully been created.
			return sReturn.StartsWith("SUCCESS:");
		}

		/// <summary>Deletes a scheduled task from current user space.</summary>
		/// <param name="sName">Name of the task.</param>
		public static void DeleteTask(string sName)
		{
			// /f suppresses the confirmation prompt. Nothing is returned, so callers cannot tell
			// whether a task existed or was removed.
			string cmdArgs = "/delete /TN \"" + StripQuotes(sName) + "\" /f";

			int iExitCode;

			string sReturn = Utils.RunProcess("schtasks", cmdArgs, out iExitCode);

			TheLog.WriteLine("Exitcode: " + iExitCode);

			if (sReturn != null) TheLog.WriteLine("Text: " + sReturn);
		}

		private static string StripQuotes(string sValue)
		{
			// Removing double quotes keeps the name inside its quoted argument, so a"b becomes ab;
			// null becomes an empty string.
			return (sValue ?? "").Replace("\"", "");
		}

		/// <summary>
		/// The definition has a logon trigger and runs under the interactive token at the highest
		/// available run level. It ignores new instances while one is running and stops the task
		/// after 72 hours.
		/// </summary>
		private static string BuildAdminLogonTaskXml(string sExecutable)
		{
			string xml = "";

			xml += "<?xml version=\"1.0\" encoding=\"UTF-16\"?>\r\n";
			xml += "<Task version=\"1.2\" xmlns=\"http://schemas.microsoft.com/windows/2004/02/mit/task\">\r\n";
			xml += 	"<RegistrationInfo>\r\n";
			xml +=			"<Date>2012-01-01T12:00:00</Date>\r\n";
			xml +=			"<Author>LORROLIO</Author>\r\n";
			xml +=	"</RegistrationInfo>\r\n";
			xml += 	"<Triggers>\r\n";
			xml +=			"<LogonTrigger>\r\n";
			xml +=				"<StartBoundary>2012-01-01T12:00:00</StartBoundary>\r\n";
			xml +=				"<Enabled>true</Enabled>\r\n";
			xml +=			"</LogonTrigger>\r\n";
			xml +=	"</Triggers>\r\n";
			xml += 	"<Principals>\r\n";
			xml +=			"<Principal id=\"Author\">\r\n";
			xml +=				"<LogonType>InteractiveToken</LogonType>\r\n";
			xml +=				"<RunLevel>HighestAvailable</RunLevel>\r\n";
			xml +=			"</Principal>\r\n";
			xml +=	"</Principals>\r\n";
			xml += 	"<Settings>\r\n";
			xml +=			"<MultipleInstancesPolicy>IgnoreNew</MultipleInstancesPolicy>\r\n";
			xml +=			"<DisallowStartIfOnBatteries>false</DisallowStartIfOnBatteries>\r\n";
			xml +=			"<StopIfGoingOnBatteries>false</StopIfGoingOnBatteries>\r\n";
			xml +=			"<AllowHardTerminate>true</AllowHardTerminate>\r\n";
			xml +=			"<StartWhenAvailable>false</StartWhenAvailable>\r\n";
			xml +=			"<RunOnlyIfNetworkAvailable>false</RunOnlyIfNetworkAvailable>\r\n";
			xml +=			"<IdleSettings>\r\n";
			xml +=				"<Duration>PT10M</Duration>\r\n";
			xml +=				"<WaitTimeout>PT1H</WaitTimeout>\r\n";
			xml +=				"<StopOnIdleEnd>false</StopOnIdleEnd>\r\n";
			xml +=				"<RestartOnIdle>false</RestartOnIdle>\r\n";
			xml +=			"</IdleSettings>\r\n";
			xml +=			"<AllowStartOnDemand>true</AllowStartOnDemand>\r\n";
			xml +=			"<Enabled>true</Enabled>\r\n";
			xml +=			"<Hidden>false</Hidden>\r\n";
			xml +=			"<RunOnlyIfIdle>false</RunOnlyIfIdle>\r\n";
			xml +=			"<WakeToRun>false</WakeToRun>\r\n";
			xml +=			"<ExecutionTimeLimit>PT72H</ExecutionTimeLimit>\r\n";
			xml +=			"<Priority>7</Priority>\r\n";
			xml +=	"</Settings>\r\n";
			xml += 	"<Actions Context=\"Author\">\r\n";
			xml += 		"<Exec>\r\n";
			// Escape turns characters such as & and < into entities, so the XML stays well formed.
			// The whole string becomes the command, since no Arguments element is written.
			xml +=			"<Command>" + SecurityElement.Escape(sExecutable) + "</Command>\r\n";
			xml += 		"</Exec>\r\n";
			xml +=	"</Actions>\r\n";
			xml += "</Task>\r\n";

			return xml;
		}
	}
}
