/*
 * Represents one installable package defined in XML configuration and carries it from evaluation
 * through execution. CheckPackage resets the status flags, applies the package's ordered actions
 * (each gated by GetConditionState), and disables the package when its source cannot be found.
 * CopyPackageLocal or UpdateConfigPath then rewrite ConfigSourcePath, and StartPackage runs the
 * executable through RunProcess and turns its exit code into status flags with CheckExitCode.
 * PackageStatus is the shared state: its Start flag gates copying, path updates and launching, and
 * each change is pushed to TheCheckBox. The Parent* and MemberChecked methods let related packages
 * clear Start or trigger a fresh evaluation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;

using Garranix.Classes;


namespace Garranix.Tools
{

	/// <summary>
	/// One package entry; every status change made here is mirrored onto TheCheckBox so the list
	/// display follows PackageStatus.
	/// </summary>
	public class TorladorPackage : XmlPackage
	{
		#region Constructor / Destructor
		// ========================================
		// = The constructor
		// ========================================

		public TorladorPackage ( TorladorPackages packages )
		{
			// The collection supplies software detectors by name to GetConditionState.
			_packages = packages;
			_windowsVersion = new WindowsVersionDetection ();

			TheCheckBox = new AdvCheckBox ();
			// Tagging the checkbox with its package lets code holding only the control get back to
			// this object.
			TheCheckBox.Tag = this;

			// The lists start empty rather than null, so the loops in StartPackage and
			// CheckExitCode can run before configuration fills them.
			InstallText		= new List<Language> ();
			TooltipText		= new List<Language> ();
			ExitCodes		= new List<ExitCode> ();
			DependendPackages = new List<string> ();
			InstallationMessages = new List<string> ();
		}

		#endregion

		#region Private
		// ========================================
		// = Private vars
		// ========================================

		private static AutoResetEvent		_autoEventCpy = new AutoResetEvent ( false );

		private WindowsVersionDetection		_windowsVersion;

		private TorladorPackages					_packages;
		private XmlPackage					_base;

		#endregion
		#region Public
		// ========================================
		// = Public params
		// ========================================

		public AdvCheckBox					TheCheckBox;
		public List<string>					InstallationMessages;

		// ========================================
		// = Defines if an excecutable was found
		// ========================================
		public bool							FoundSource { get; set; }
		// ========================================
		// = Resulting exitcode
		// ========================================
		public int							ExitCode { get; set; }
		// ========================================
		// = Describes the state of this package
		// ========================================
		public PackageStatus				PackageStatus { get; set; }
		// ========================================
		// = Parent of this object
		// ========================================
		public object						Base
		{
			// The setter rejects anything that is not an XmlPackage, including null, with
			// InvalidDataException.
			get	{ return _base; }
			set	{
				if(value is XmlPackage)
				{ _base = ( XmlPackage )value; }
				else
				{ throw new InvalidDataException(); }
			}
		}

		#endregion
		#region Public members

		// ===========================================================
		// = Check package to find files or state of the application
		// ===========================================================
		public void		CheckPackage ()
		{
			TheLog.WriteLine ();

			// Each evaluation starts from a clean status, so flags set by an earlier run, or by
			// the user, are rebuilt only from the actions below.
			PackageStatus = PackageStatus.None;


			// Skip packages with no Name

			if (Name == string.Empty)
			{
				// The status stays None here and the checkbox is not repainted.
				TheLog.WriteLine ("	Package name not defined, skipping checks.");
				return;
			}


			// ===================================
			// = Package status
			// ===================================
			//
			var foundInCopyTarget = (ProcessAction. HasFlag (ProcessAction.Copy)) && PackagePresentOnLocation ( CopyTarget, StartupExeName );
			// The copy target only counts when the Copy flag is set; finding the executable in
			// either place is enough.
			var foundInSource = PackagePresentOnLocation (ConfigSourcePath, StartupExeName);

			FoundSource = foundInCopyTarget || foundInSource;

			TheLog.WriteLine ( "	Checking Package Conditions" );

			// Actions run in configuration order, and a later action can undo an earlier one on
			// the same flag. For example, Check with Always followed by UnCheck with FoundOnSystem
			// leaves Start cleared when the software is detected. Conditions such as Checked,
			// Disabled and Hidden read the flags built so far in this loop.
			foreach ( PackageAction pa in PackageActions )
			{
				switch ( pa.Action )
				{
				// Check and UnCheck set or clear Start, which later gates copying and launching.
				case Tools.Action.Check:
				{
					// Mark for remote check
					if ( GetConditionState ( pa ) )
					{ PackageStatus |= PackageStatus.Start; }
				}
				break;

				case Tools.Action.UnCheck:
				{
					// Mark for remote check
					if ( GetConditionState ( pa ) )
					{ PackageStatus &= ~PackageStatus.Start; }
				}
				break;

				case Tools.Action.Hide:
				{
					if ( GetConditionState ( pa ) )
					{ PackageStatus |= PackageStatus.Hide; }
				}
				break;

				case Tools.Action.Show:
				{
					if ( GetConditionState ( pa ) )
					{ PackageStatus &= ~PackageStatus.Hide; }
				}
				break;

				case Tools.Action.Disable:
				{
					if ( GetConditionState ( pa ) )
					{ PackageStatus |= PackageStatus.Disabled; }
				}
				break;

				case Tools.Action.Enable:
				{
					if ( GetConditionState ( pa ) )
					{ PackageStatus &= ~PackageStatus.Disabled; }
				}
				break;

				default: break;
				}
			}

			// =========================================
			// = Mark invalid if no setup file
			// =========================================
			//
			if (!FoundSource)
			{
				// A missing source overrides every action: the package ends disabled and
				// unchecked, whatever the loop decided.
				TheLog.WriteLine (LogType.Warning, "	Install/Update of package <{0}> not found in container.", Name);
				
				PackageStatus |= PackageStatus.Disabled;
				PackageStatus &= ~PackageStatus.Start;
				return;
			}

			// ===========================================
			// = Apply and paint the package status
			TheCheckBox.Status = PackageStatus;
			TheLog.WriteLine ();
		}

		// ========================================
		// = Start the software update/installer
		// ========================================
		public void		StartPackage ( FrmMain frmParent )
		{
			// Only packages still marked Start are launched.
			if ( !PackageStatus.HasFlag ( PackageStatus.Start ) )
			{ return; }

			TheLog.WriteLine ( "Starting package <{0}>", Name );


			// do not pre-pend the container directory if executable is launched from fule system
			
			if (System.IO.Path.IsPathRooted (ConfigSourcePath) == false)
			{
				// An absolute path is left alone so an executable can be launched straight from
				// the file system; a relative path is resolved against the container directory.
				ConfigSourcePath = System.IO.Path.Combine(Program.TORLADORContainerDir, ConfigSourcePath);
			}
			

			TheLog.WriteLine("Package location <{0}>", ConfigSourcePath );

			try
			{
				// The warning file is created before the run so its contents can be collected in
				// the finally block.
				TheCheckBox.Status = PackageStatus.Busy;
				Utils.CreateWarningFile ();


				// Check DiskSpace requirements before install!
				if ( DiskSpaceRequired > 0.0 )
				{
					// Only drive c: is checked. A requirement of zero or less skips the check
					// entirely.
					double diskFree = Utils.FreeDiskSpace ( "c:" );
					if ( DiskSpaceRequired > diskFree )
					{
						InstallationMessages.Add ( frmParent.CurrentLanguage.NotEnoughDiskSpaceMessage ?? "Not enough disk space available.\r\n" );

						TheLog.WriteLine ( "<{0}>: Not enough disk space available", Name );
						
						// Remove start flag remove exitcode, check package configuration!
						PackageStatus &= ~PackageStatus.Start;
						PackageStatus |= PackageStatus.Failed;
						TheCheckBox.Status = PackageStatus;

						return;
					}
				}
				
				// This is an exact comparison, so a Copy that is combined with other flags does
				// not take this shortcut.
				if ( ProcessAction == ProcessAction.Copy )
				{
					if ( string.IsNullOrEmpty ( StartupExeName ) ) 
					{
						TheLog.WriteLine ( "Package only required a copy, setting status to succeeded." );

						// Remove start flag remove exitcode, check package configuration!
						PackageStatus &= ~PackageStatus.Start;
						PackageStatus |= PackageStatus.Success;
						
						TheCheckBox.Status = PackageStatus;
						return;
					}
				}

				// ================================================
				// = Check if we need to do things local / remote
				// ================================================
				//
				if ( ProcessAction.HasFlag ( ProcessAction.Copy ) && ProcessAction.HasFlag ( ProcessAction.Install ) )
				{ ConfigSourcePath = CopyTarget; }


				// ConfigSourcePath may have just been replaced by CopyTarget when the package is
				// both copied and installed. The finally block restores the working folder to the
				// startup path.
				Utils.SetWorkingFolder ( ConfigSourcePath );


				string prgName = Path.Combine ( ConfigSourcePath, StartupExeName );


				string cmdLine = StartupExeParams;
				TheLog.WriteLine ( "   Program          : <{0}>", prgName );
				TheLog.WriteLine ( "   CmdLine          : <{0}>", cmdLine );
				// The logged command line is the stored value. The one passed to the process is
				// decrypted with a key string and the current language id.
				cmdLine = Utils.DecryptString ( StartupExeParams, "TEXT_PASSWORD_PLACEHOLDER", frmParent.CurrentLanguage.Id );


#region Assign install text
				var txt = from text in InstallText
					where text.Id == frmParent.CurrentLanguage.Id
					select text;
				// Only the first text matching the language is used. If it is missing or its Text
				// is null, the generic waiting message is shown instead.
				var installMessage = txt.FirstOrDefault() != null && txt.FirstOrDefault ().Text != null ? txt.FirstOrDefault ().Text : "Waiting for process to finish. Please wait...";
#endregion

				ExitCode = RunProcess ( prgName, cmdLine, installMessage, frmParent );
				// The returned status replaces the old one completely. Only the message of the
				// last matching exit code entry is recorded.
				PackageStatus = CheckExitCode ( PackageStatus, ExitCode, out var exitMessage );
				if ( !string.IsNullOrEmpty ( exitMessage ) )
				{ InstallationMessages.Add ( exitMessage ); }

				TheLog.WriteLine ( "Package <{0}> returned status <{1}>.", Name, PackageStatus );

				// Failed together with Reboot is the combination for which CheckExitCode puts
				// Start back.
				if ( PackageStatus.HasFlag ( PackageStatus.Failed ) && PackageStatus.HasFlag ( PackageStatus.Reboot ) )
				{ TheLog.WriteLine ( "   Package <{0}> requested a reboot.", Name ); }


				TheCheckBox.Status = PackageStatus;
			}
			catch (Exception ex)
			{
				// Any exception in the launch path marks the package failed and unchecked, the
				// same way the disk space check does.
				TheLog.WriteLine ( "   ERROR: The installation/update of <{0}> failed!: {1}", Name, ex.Message );
				PackageStatus &= ~PackageStatus.Start;
				PackageStatus |= PackageStatus.Failed;
				TheCheckBox.Status = PackageStatus;
			}
			finally
			{
				// This runs even after the early returns above, so the working folder is always
				// restored and the warning file removed.
				Utils.SetWorkingFolder ( System.Windows.Forms.Application.StartupPath );
				var warnings  = Utils.ReadWarnings ();

				Utils.RemoveWarningFile();
				
				if ( warnings.Length > 0 )
				{ 
// The text is split on CRLF or LF with empty entries kept, so a trailing newline adds an empty
// message.
var res = warnings.Split (new[] {"\r\n", "\n" }, StringSplitOptions.None);
						foreach(var r in res )
{
					InstallationMessages.Add ( r); }
				}

				
				if ( InstallationMessages.Count > 0 )
				{
					TheLog.WriteLine ( "	Package returned warnings" );
					foreach ( string msg in InstallationMessages )
					{
						TheLog.WriteLine ( "	{0}", msg );
					}

					// InstallationMessages may already hold disk space, exit code or dependency
					// messages, so the warning flag can be set without any warning file content.
					TheCheckBox.WarningAvailable = true;
				}
			}
		}

		// ========================================
		// = Get condition state
		// ========================================
		private bool	GetConditionState ( PackageAction action )
		{
			// Each condition flag that is set ORs its test into state, so any one true test makes
			// the result true. Not then inverts the combined result.
			bool state = false;

			// An unparsable or missing package version falls back to 0.0.1 for the version
			// comparisons below.
			var packageVersion = Utils.TryParse ( PackageVersion, new Version ( "0.0.1" ) );

			var cond = action.Condition;
			if ( cond.HasFlag ( Tools.Condition.Always ) )
			{ state = true; }


			#region FoundOnSystem

			// The detector is looked up by the action's Param. If none exists, the result is only
			// logged, and these flags add nothing to the result.
			if ( cond.HasFlag ( Tools.Condition.FoundOnSystem ) || 
			     cond.HasFlag ( Tools.Condition.FoundOnSystemByGUID ) ||
			     cond.HasFlag ( Tools.Condition.FoundOnSystemByProdName ) ||
			     cond.HasFlag ( Tools.Condition.FoundOnSystemByReg ) ||
			     cond.HasFlag ( Tools.Condition.FoundOnSystemByPath ) )
			{
				DetectSoftware detect = _packages.GetSoftwareDetector ( action.Param );
				if ( detect == null )
				{
					TheLog.WriteLine ( "Software detection routine not found: {0}", action.Param );
				}
				else
				{
					// FoundOnSystem accepts any of the four detection methods; the specific flags
					// test one method each.
					if ( cond.HasFlag ( Tools.Condition.FoundOnSystem ) )
					{ state = state || ( detect.FoundByMsiProdName || detect.FoundByMsiGuid || detect.FoundByPath || detect.FoundByReg ); }

					if ( cond.HasFlag ( Tools.Condition.FoundOnSystemByGUID ) )
					{ state |= detect.FoundByMsiGuid; }

					if ( cond.HasFlag ( Tools.Condition.FoundOnSystemByProdName ) )
					{ state |= detect.FoundByMsiProdName; }

					if ( cond.HasFlag ( Tools.Condition.FoundOnSystemByReg ) )
					{ state |= detect.FoundByReg; }

					if ( cond.HasFlag ( Tools.Condition.FoundOnSystemByPath ) )
					{ state |= detect.FoundByPath; }
				}
			}

			#endregion
			#region VersionMatch

			// =========================================
			// = Version check for specific application
			// =========================================
			//
			if ( cond.HasFlag ( Tools.Condition.VersionIsOlder ) ||
			     cond.HasFlag ( Tools.Condition.VersionIsNewer ) ||
			     cond.HasFlag ( Tools.Condition.VersionMatch ) )
			{
				DetectSoftware detect = _packages.GetSoftwareDetector ( action.Param );
				if ( detect == null )
				{
					TheLog.WriteLine ( "Software detection routine not found: {0}", action.Param );
				}
				else
				{
					// VersionIsOlder is true when this package's version is lower than the
					// installed one, and VersionIsNewer when it is higher. For example, package
					// 2.0 against installed 1.5 satisfies VersionIsNewer.
					if ( cond.HasFlag ( Tools.Condition.VersionIsOlder ) )
					{ state = state || ( packageVersion  < detect.InstalledPackageVersion); }

					if ( cond.HasFlag ( Tools.Condition.VersionIsNewer ) )
					{ state = state || ( packageVersion  > detect.InstalledPackageVersion ); }

					if ( cond.HasFlag ( Tools.Condition.VersionMatch ) )
					{ state = state || ( packageVersion  == detect.InstalledPackageVersion ); }
				}
			}

			#endregion

			// ========================================
			// = Check if in terminal server mode
			// ========================================
			//
			if ( cond.HasFlag ( Tools.Condition.IsTerminalServer ) )
			{ state = state || ( Utils.IsTerminalServer () ); }

			// ========================================
			// = Check if OpenStore Client Terminal
			// ========================================
			if ( cond.HasFlag ( Tools.Condition.IsOSTerminalClient ) )
			{ state = state || ( OpenStore.IsTerminal () ); }

			// ========================================
			// = Check if StoreLogix Client Terminal
			// ========================================
			if ( cond.HasFlag ( Tools.Condition.IsSlxTerminalClient ) )
			{ state = state || ( StoreLogix.IsTerminal () ); }

			// ========================================
			// = Check for 32Bit
			// ========================================
			if ( cond.HasFlag ( Tools.Condition.Is32BitOS ) )
			{ state = state || ( Utils.Is32BitPlatform () ); }


			// ========================================
			// = Check for 64Bit
			// ========================================
			if ( cond.HasFlag ( Tools.Condition.Is64BitOS ) )
			{ state = state || ( Utils.Is64BitPlatform () ); }

			// ========================================
			// = Check for 2K8 and higher
			// ========================================
			if ( cond.HasFlag ( Tools.Condition.SystemNeedsSQL2008 ) )
			{ state = state || ( Utils.SystemNeedsSQL2008 () ); }

			// ========================================
			// = Check for LORROLIO Cloud System
			// ========================================
			if ( cond.HasFlag ( Tools.Condition.IsLORROLIOCloud ) )
			{ state = state || ( Utils.IsLORROLIOCloud () ); }

			// ========================================
			// = Check For disk drive to scan
			// ========================================
			if ( cond.HasFlag ( Tools.Condition.NavScanRequired ) )
			{ state = state || ( Utils.NavScanRequired () ); }

			if ( cond.HasFlag ( Tools.Condition.MobileScanRequired ) )
			{ state = state || ( Utils.MobileScanRequired () ); }

			// ========================================
			// = Check if the package is marked to be updated
			// ========================================
			//
			if ( cond.HasFlag ( Tools.Condition.Checked ) )
			{ state = state || ( PackageStatus.HasFlag ( PackageStatus.Start ) ); }

			// ========================================
			// = Check if the package is marked as disabled
			// ========================================
			//
			if ( cond.HasFlag ( Tools.Condition.Disabled ) )
			{ state = state || ( PackageStatus.HasFlag ( PackageStatus.Disabled ) ); }

			// ========================================
			// = Check if the package is marked as hidden
			// ========================================
			//
			if ( cond.HasFlag ( Tools.Condition.Hidden ) )
			{ state = state || ( PackageStatus.HasFlag ( PackageStatus.Hide ) ); }

			// ========================================
			// = If we must reverse the state
			// ========================================
			//
			if ( cond.HasFlag ( Tools.Condition.Not ) )
			{ state = !state; }

			// The logged result is the value after any inversion by Not.
			TheLog.WriteLine ( "		{0} -> ({1}({2})) Result: {3}", action.Action, cond, action.Param, state );
			return state;
		}

		// ==============================================
		// = What to do before starting package config.
		// ==============================================
		//
		public void		CopyPackageLocal ( Lang language )
		{
			// Unchecked packages are not extracted.
			if ( !PackageStatus.HasFlag ( PackageStatus.Start ) )
			{ return; }

			TheLog.WriteLine ( "Copying files for package <{0}>", Name );


			// ==============================================
			// = Copy package contents to pre-defined taget
			// ==============================================
			//
			if ( ProcessAction.HasFlag ( ProcessAction.Copy ) )
			{
				TheLog.WriteLine ( "	Copying files to target directory: <{0}>", CopyTarget );
				// After extraction the package runs from the copy target, so later steps use that
				// folder.
				Utils.ExtractFromContainer ( ConfigSourcePath, CopyTarget );
				ConfigSourcePath = CopyTarget;
			}

			// =====================================
			// = Copy package contents to tempdir
			// =====================================
			//
			else
			{
				// Without Copy, the package is extracted to a folder under the container directory
				// named after its source path.
				string zipPath	= Utils.EndWithSlash ( Utils.FixSlashes ( ConfigSourcePath ) );
				string path		= Path.Combine ( Program.TORLADORContainerDir, zipPath );

				TheLog.WriteLine ( "	Copying files to specific temporary directory: <{0}>", path );
				Utils.ExtractFromContainer ( ConfigSourcePath, path );

				ConfigSourcePath = path;
			}
		}

		// ==============================================
		// = What to do before starting package config.
		// ==============================================
		//
		public void		UpdateConfigPath ()
		{
			if ( !PackageStatus.HasFlag ( PackageStatus.Start ) )
			{
				return;
			}

			// A pure copy package takes its path from CopyTarget and skips the container path
			// rewrite.
			if ( ProcessAction == ProcessAction.Copy )
			{
				TheLog.WriteLine ( "Copying files to specific directory: <{0}>", CopyTarget );

				ConfigSourcePath = CopyTarget;
				return;
			}

			ConfigSourcePath = Utils.EndWithSlash ( Utils.FixSlashes ( ConfigSourcePath ) );
			// If EndWithSlash ends the path with a backslash, the last backslash is that trailing
			// one, and the substring drops it. For example, Pkg\Setup becomes Pkg\Setup\ and then
			// Pkg\Setup, which is then joined to the container directory.
			int idx = ConfigSourcePath.LastIndexOf ( '\\' );

			string zipPath = idx < 0 ? ConfigSourcePath : ConfigSourcePath.Substring ( 0, idx );

			ConfigSourcePath = Path.Combine ( Program.TORLADORContainerDir, zipPath );
		}



		// ==========================================
		// = Run a process and wait for it to finish
		// ==========================================
		public static int			RunProcess ( string prgName, string cmdLine, string installMessage, FrmMain frmParent)
		{
			// This is static and blocking: it returns only after the process exits or its state
			// can no longer be read.
			TheLog.WriteLine ( "	Running Process <{0}>", prgName );

			// A failed Start is only logged. The wait loop below then fails, and the code stays at
			// -99.
			TorladorProcess tp = new TorladorProcess ( prgName, cmdLine, true, installMessage, frmParent);
			try
			{
				tp.Start ();
			}
			catch ( System.InvalidOperationException invox )
			{
				TheLog.WriteLine ( "		ERROR: Invalid Operation. <{0}>.", invox.Message );
			}
			catch ( System.ComponentModel.Win32Exception w32x )
			{
				// Native error codes 2 and 5 get their own log text, as the messages show; any
				// other code is logged generically.
				if ( w32x.NativeErrorCode == 2 )
					TheLog.WriteLine ( "		ERROR: File not found. <{0}>. Check the path!", w32x.Message );
				else if ( w32x.NativeErrorCode == 5 )
					TheLog.WriteLine ( "		ERROR: Access denied. <{0}>. Check permissions!", w32x.Message );
				else
					TheLog.WriteLine ( "		ERROR: Win32. <{0}>.", w32x.Message );
			}
			catch (Exception ex)
			{
				TheLog.WriteLine ( "		ERROR: <{0}>.", ex.Message );
			}

			//
			//  Refresh Main/Update Window 
			//
			System.Windows.Forms.Application.DoEvents();

			// The form is repainted once before the wait loop takes over the UI thread.
			frmParent.Update ();

			// The value -99 is returned whenever the exit code cannot be read. CheckExitCode
			// treats it like any other code, marking the package failed unless an entry matches
			// it.
			int code = -99;
			try
			{
				// The loop polls every 300 ms and pumps window messages, so the form keeps
				// responding during the install while this call still blocks.
				while ( !tp.TheProcess.HasExited )
				{
					System.Windows.Forms.Application.DoEvents ();
					Thread.Sleep ( 300 );
				}
				code = tp.TheProcess.ExitCode;
			}
			catch
			{
				TheLog.WriteLine ( "	Warning: can't retreive exitcode" );
			}

			TheLog.WriteLine ( "	Package returned : <{0}>", code.ToString ( System.Globalization.CultureInfo.InvariantCulture ) );
			return code;
		}

		// ========================================
		// = Check if the source file is available
		// ========================================
		//
		public static bool		PackagePresentOnLocation ( string sPath, string sStartupExeName )
		{
			// ========================================
			// = Check if the source file is available
			// ========================================
			//
			
			if ( string.IsNullOrEmpty ( sPath ) )
			{ return false; }

			// The extension test ignores case because of ToUpper. For a zip, the container file
			// itself is checked and the executable name is ignored.
			if ( sPath.ToUpper ().EndsWith ( ".ZIP" ) )
			{
				TheLog.WriteLine ( "		Source is a zip container, assuming executable exists if zip package exists." );
				return Program.FileContainer.FileExists(sPath);
			}

			// With an executable name, the file inside the folder must exist. Without one, the
			// folder's existence is enough.
			if ( !string.IsNullOrEmpty ( sStartupExeName ) )
			{
				string path = Path.Combine ( sPath, sStartupExeName );
				if ( Program.FileContainer.FileExists ( path ) )
				{
					TheLog.WriteLine ( "	Package is present in container." );
					return true;
				}
			}
			else
			{
				if ( Program.FileContainer.DirectoryExists ( sPath ) )
				{
					TheLog.WriteLine ( "	Package directory exists, no executable defined." );
					return true;
				}
			}

			TheLog.WriteLine ( LogType.Warning, "	Package source not found." );
			return false;

		}

		// ========================================
		// = Get Exitcode(s) for this process
		// ========================================
		//
		private PackageStatus	CheckExitCode ( PackageStatus packageStatus, int nExitCode, out string sMessage )
		{
			// The message stays null when no entry matches, so StartPackage adds nothing.
			sMessage = null;

			PackageStatus result = packageStatus;

			// Start, Reboot and Failed are cleared first so only the matched entries decide them.
			// Other flags, such as Hide, carry over.
			result &= ~PackageStatus.Start;
			result &= ~PackageStatus.Reboot;
			result &= ~PackageStatus.Failed;

			bool found = false;
			// Every matching entry is applied, not only the first: their statuses are ORed
			// together and the last message wins.
			foreach ( ExitCode exit in ExitCodes )
			{
				if ( exit.Id == nExitCode )
				{
					result |= exit.Status;
					sMessage = exit.Message;

					found = true;
				}
			}

			// A result that is both Reboot and Failed is marked Start again, so the package counts
			// as pending for another run.
			if ( result.HasFlag ( PackageStatus.Reboot ) && result.HasFlag ( PackageStatus.Failed ) )
			{
				result |= PackageStatus.Start;
			}


			// An exit code with no configured entry always counts as a failure.
			if ( !found )
			{ result |= PackageStatus.Failed; }


			return result;
		}

		// ===================================================
		// = This package depends on this parent to be installed
		// ===================================================
		//
		public void				ParentPackageFailed ( TorladorPackage package, Lang lang )
		{
			// Only a package still set to start is affected. It is skipped and flagged with a
			// warning instead of failing.
			if ( PackageStatus.HasFlag ( PackageStatus.Start ) )
			{
				TheLog.WriteLine ("The Start state of package <{0}> will be set to False because the parent package <{1}> has failed.", Name, package.Name );
				
				PackageStatus &= ~PackageStatus.Start;
				PackageStatus |= PackageStatus.Warning;

				TheCheckBox.Status = PackageStatus;
				
				string depMsg = "The package was skipped because the dependant package <{0}> failed";
				// Language id 1043 gets the Dutch text; every other id gets the English message.
				switch ( lang.Id )
				{
				case 1043 : { depMsg = "De installatie kon niet worden uitgevoerd omdat het afhankelijke pakket <{0}> mislukt is"; } break;
				default : { } break;
				}
				
				InstallationMessages.Add ( string.Format ( depMsg, package.Name ) );
			}
		}

		/// <summary>
		/// Unlike ParentPackageFailed, this only clears Start and adds no warning or message.
		/// </summary>
		public void				ParentPackageUnchecked ( TorladorPackage package )
		{
			if ( PackageStatus.HasFlag ( PackageStatus.Start ) )
			{
				TheLog.WriteLine ("The Start state of package <{0}> will be set to False because the parent package <{1}> was unchecked.", Name, package.Name);
				
				PackageStatus &= ~PackageStatus.Start;
				TheCheckBox.Status = PackageStatus;
			}
		}

		public void				ParentPackageChecked ( XmlPackage package )
		{
			// A package that is not yet set to start is evaluated again in full through
			// CheckPackage, which can still leave Start unset.
			if ( !PackageStatus.HasFlag ( PackageStatus.Start ) )
			{
				TheLog.WriteLine ("The Start state of package <{0}> will be checked again because the parent package <{1}> was checked.", Name, package.Name);

				CheckPackage ();
				TheCheckBox.Status = PackageStatus;
				TheLog.WriteLine ( "The state of package <{0}> is <{1}>.", Name, PackageStatus );
			}
		}

		// ========================================
		// = Defines action for group(member) items
		// ========================================
		//
		public bool				MemberChecked ( XmlPackage package )
		{
			// Clearing Start keeps one member of a group checked. The return value tells the
			// caller whether this package was deselected.
			if ( PackageStatus.HasFlag ( PackageStatus.Start ) )
			{
				TheLog.WriteLine ("The Start state of package <{0}> will be set to False because groupmember package <{1}> was checked.", Name, package.Name);

				PackageStatus &= ~PackageStatus.Start;
				TheCheckBox.Status = PackageStatus;
				return true;
			}

			return false;
		}

		// ========================================
		// = Make generic posible in CheckList
		// ========================================
		//
		public override string	ToString ()
		{
			// The checklist shows the package name as its display text.
			return Name;
		}

		#endregion
	}

}
