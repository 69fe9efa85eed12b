using System;
using System.Threading;
using System.ComponentModel;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Garranix.Classes
{
    /// <summary>
    /// Manages Windows services using ServiceController
    /// </summary>
    public static class TORLADORServices
    {
        /// <summary>
        /// Enum StartState
        /// </summary>
        public enum StartState
        {
			/// <summary>
			/// Values match the registry Start DWORD, so a raw value casts straight to this enum.
			/// </summary>
			Automatic = 2,
			Manual = 3,
            Disabled = 4,
            /// <summary>
            /// Returned when the Start value is missing, is not a DWORD, or cannot be read.
            /// </summary>
            Unknown = 999
        }

        /// <summary>
        /// Starts the SQL2K service.
        /// </summary>
        /// <param name="bWait">if set to <c>true</c> [b wait].</param>
        /// <returns></returns>
        public static bool StartSQL2KService(bool bWait)
        {
        	// The 10000 passed here makes the caller sleep a further 10 s after the start request.
        	return StartService("MSSQLSERVER", bWait, 10000);
        }

        /// <summary>
        /// Starts the SQL2K8 service.
        /// </summary>
        /// <param name="sInstance">The s instance name.</param>
        /// <param name="bWait">if set to <c>true</c> [b wait].</param>
        /// <returns></returns>
		public static bool StartSQL2K8Service(string sInstance, bool bWait)
        {
        	return StartService("MSSQL$" + sInstance, bWait, 10000);
        }

        /// <summary>
        /// Starts the SQL2K8 Agent service.
        /// </summary>
        /// <param name="sInstance">The s instance name.</param>
        /// <param name="bWait">if set to <c>true</c> [b wait].</param>
        /// <returns></returns>
        public static bool StartSQL2K8AgentService(string sInstance, bool bWait)
        {
            return StartService("SQLAgent$" + sInstance, bWait, 10000);
        }

        /// <summary>
        /// Starts the SQL2K8 OLAP service.
        /// </summary>
        /// <param name="sInstance">The s instance name.</param>
        /// <param name="bWait">if set to <c>true</c> [b wait].</param>
        /// <returns></returns>
        public static bool StartSQL2K8OLAPService(string sInstance, bool bWait)
        {
            return StartService("MSOLAP$" + sInstance, bWait, 10000);
        }

        /// <summary>
        /// Starts the SQL2K agent service.
        /// </summary>
        /// <param name="bWait">if set to <c>true</c> [b wait].</param>
        /// <returns></returns>
        public static bool StartSQL2KAgentService(bool bWait)
        {
            return StartService("SQLSERVERAGENT", bWait, 10000);
        }

        /// <summary>
        /// Stops the SQL2K8 service.
        /// </summary>
        /// <param name="sInstance">The s instance.</param>
        /// <param name="bWait">if set to <c>true</c> [b wait].</param>
        /// <returns></returns>
		public static bool StopSQL2K8Service(string sInstance, bool bWait)
        {
        	return StopService("MSSQL$" + sInstance, bWait);
        }

        /// <summary>
        /// Stops the SQL2K8 agent service.
        /// </summary>
        /// <param name="sInstance">The s instance.</param>
        /// <param name="bWait">if set to <c>true</c> [b wait].</param>
        /// <returns></returns>
        public static bool StopSQL2K8AgentService(string sInstance, bool bWait)
        {
            return StopService("SQLAgent$" + sInstance, bWait);
        }

        /// <summary>
        /// Determines whether the SQL2K8 OLAP service is running
        /// </summary>
        /// <param name="sInstance">The instance name.</param>
        public static bool IsSQL2K8OLAPRunning(string sInstance)
        {
            return IsRunning("MSOLAP$" + sInstance);
        }

        /// <summary>
        /// Stops the SQL2K8 OLAP service.
        /// </summary>
        /// <param name="sInstance">The instance name.</param>
        /// <param name="bWait">if set to <c>true</c> [b wait].</param>
        /// <returns></returns>
        public static bool StopSQL2K8OLAPService(string sInstance, bool bWait)
        {
            return StopService("MSOLAP$" + sInstance, bWait);
        }

        /// <summary>
        /// Stops the SQL2K service.
        /// </summary>
        /// <param name="bWait">if set to <c>true</c> [b wait].</param>
        /// <returns></returns>
        public static bool StopSQL2KService(bool bWait)
        {
            return StopService("MSSQLSERVER", bWait);
        }

        /// <summary>
        /// Stops the SQL2K agent service.
        /// </summary>
        /// <param name="bWait">if set to <c>true</c> [b wait].</param>
        /// <returns></returns>
        public static bool StopSQL2KAgentService(bool bWait)
        {
            return StopService("SQLSERVERAGENT", bWait);
        }


        /// <summary>
        /// Start the specified service.
        /// </summary>
        /// <param name="sService">Service name</param>
        /// <param name="bWait">Wait until fully started</param>
        /// <param name="extraWait">Extra milliseconds to wait afterwards (optional)</param>
        /// <returns></returns>
        public static bool StartService(string sService, bool bWait, int extraWait = 0)
        {
            // A missing service is a failure for Start but counts as success for Stop.
            if (!ServiceExists(sService))
            {
                TheLog.WriteLine(LogType.Info, "Service {0} doesn't exist, aborting Start action", sService);
                return false;
            }

            try
            {
                using ServiceController sc = new ServiceController(sService);
                // A Disabled service cannot be started, so this returns before calling Start.
                if (GetServiceStartState(sService) == StartState.Disabled)
                {
                    TheLog.WriteLine(LogType.Info, "Service {0} is Disabled, aborting Start action", sService);
                    return false;
                }

                // Start and Stop throw while a transition is pending, so this waits for a settled
                // state first.
                WaitForServiceToStabilize(sc);

                // A Paused service is continued and a Stopped one started; the wait below expects
                // Running for both.
                if (sc.Status.Equals(ServiceControllerStatus.Stopped) || sc.Status.Equals(ServiceControllerStatus.Paused))
                {
                    if (sc.Status.Equals(ServiceControllerStatus.Paused)) sc.Continue(); else sc.Start();

                    // Without bWait this reports success as soon as the request is sent.
                    bool success = (!bWait || (bWait && WaitForStatus(sc, ServiceControllerStatus.Running)));
                    if (extraWait > 0)
                        Thread.Sleep(extraWait);

                    return success;

                }
                // A service that is already running is treated as success.
                return true;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Stops the specified service
        /// </summary>
        /// <param name="sService">Service name.</param>
        /// <param name="bWait">if set to <c>true</c> [wait until fully stopped].</param>
        /// <param name="extraWait">The extra wait time in ms (optional)</param>
        /// <returns></returns>
		public static bool StopService(string sService, bool bWait, int extraWait = 0)
        {
            if (!ServiceExists(sService))
            {
                TheLog.WriteLine(LogType.Info, "Service {0} doesn't exist, aborting Stop action", sService);
                return true;
            }

            try
            {
                using ServiceController sc = new ServiceController(sService);
                // A Disabled service returns false here even if it is still running.
                if (GetServiceStartState(sService) == StartState.Disabled)
                {
                    TheLog.WriteLine(LogType.Info, "Service {0} is Disabled, aborting Stop action", sService);
                    return false;
                }

                WaitForServiceToStabilize(sc);

                if (sc.Status.Equals(ServiceControllerStatus.Running) || sc.Status.Equals(ServiceControllerStatus.Paused))
                {
                    sc.Stop();

                    bool success = (!bWait || (bWait && WaitForStatus(sc, ServiceControllerStatus.Stopped)));
                    if (extraWait > 0)
                        Thread.Sleep(extraWait);

                    return success;
                }
                return true;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the Start method of the SQL Server 2008 service
        /// </summary>
        /// <param name="sInstance">Name of the instance.</param>
        public static StartState GetSQL2K8ServiceStartState(string sInstance)
        {
            return GetServiceStartState("MSSQL$" + sInstance);
        }

        /// <summary>
        /// Returns the Start method of the SQL Server 2008 Agent service
        /// </summary>
        /// <param name="sInstance">Service name of the instance.</param>
        public static StartState GetSQL2K8AgentServiceStartState(string sInstance)
        {
            return GetServiceStartState("SQLAgent$" + sInstance);
        }

        /// <summary>
        /// Returns the Start method of the SQL Server 2008 OLAP service
        /// </summary>
        /// <param name="sInstance">Name of the instance.</param>
        public static StartState GetSQL2K8OLAPServiceStartState(string sInstance)
        {
            return GetServiceStartState("MSOLAP$" + sInstance);
        }

        /// <summary>
        /// Determines whether a service is running.
        /// </summary>
        /// <param name="sService"></param>
        /// <returns>
        /// 	<c>true</c> if running; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsRunning(string sService)
        {
            if (!ServiceExists(sService))
                return false;

            try
            {
                using ServiceController sc = new ServiceController(sService);

                return sc.Status == ServiceControllerStatus.Running;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, ex.Message);
                return false;
            }
        }

		/// <summary>
		/// Waits for the status of the service to stabilize using various states.
		/// The Start/Stop methods will fail you state is not stabilized.
		/// </summary>
		/// <param name="service">The service.</param>
		private static void WaitForServiceToStabilize(ServiceController service)
		{
			if (service.Status == ServiceControllerStatus.StartPending ||
				service.Status == ServiceControllerStatus.PausePending ||
				service.Status == ServiceControllerStatus.StopPending)
			{
				int nPolls = 0;
				while (!service.Status.Equals(ServiceControllerStatus.Running) &&
					   !service.Status.Equals(ServiceControllerStatus.Paused) &&
					   !service.Status.Equals(ServiceControllerStatus.Stopped))
				{
					// The loop allows 601 polls of 500 ms, which is about 5 minutes. The timeout
					// throws instead of returning false.
					if (nPolls > 600)
					{
						throw new Exception(string.Format("Timeout (5min) waiting for service to stabilize {0}", service.DisplayName));
					}
					Thread.Sleep(500);
					nPolls++;

					// Refresh is needed; Status is cached and would never change without it.
					service.Refresh();
				}
			}
		}

		/// <summary>
		/// Waits for status.
		/// </summary>
		/// <param name="service">Service</param>
		/// <param name="status">Status to wait for</param>
		/// <returns></returns>
		private static bool WaitForStatus(ServiceController service, ServiceControllerStatus status)
		{
			service.Refresh();
			int nPolls = 0;
			while (!service.Status.Equals(status))
			{
				if (nPolls > 600)
				{
					throw new Exception(string.Format("Timeout (5min) waiting for service <{0}> status change to <{1}>", service.DisplayName, status));
				}
				Thread.Sleep(500);
				nPolls++;

				service.Refresh();
			}
            // Can only be true, since a timeout throws rather than returning false.
            return service.Status == status;
		}

        /// <summary>
        /// Determines whether a service exists.
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <returns>
        ///   <c>true</c> if the service exists; otherwise, <c>false</c>.
        /// </returns>
		public static bool ServiceExists(string serviceName)
		{
			bool result = false;
			try
			{
				ServiceController[] services = ServiceController.GetServices();
				foreach (ServiceController serviceController in services)
				{
					// Compares names without case by upper-casing both; display names are not
					// matched.
					if (serviceController.ServiceName.ToUpper() == serviceName.ToUpper())
					{
						result = true;
						break;
					}
				}
				foreach (ServiceController serviceController in services)
					serviceController.Dispose();
			}
			catch (Win32Exception ex)
			{
				// Only Win32Exception is caught. Any other exception escapes, and the method
				// otherwise returns false.
				TheLog.WriteLine(LogType.Error, ex.Message);
			}
			
			return result;
		}


        /// <summary>
        /// Disable the SQL Server 2000 Agent Service (change the  the start-menu entry to manual)
        /// </summary>
        public static bool SetSql2000AgentToManual()
        {
            TheLog.WriteLine("Disabling SQL Server 2000 Agent");
            bool result = SetServiceStartState("SQLSERVERAGENT", StartState.Manual);
            if (!result)
                TheLog.WriteLine(LogType.Warning, "Failed to disable the SQL Server 2000 Agent!");
            return result;
        }
        
        /// <summary>
        /// Disable the SQL Server 2000 Service (change the start-menu entry to manual)
        /// </summary>
        public static bool SetSql2000ServiceToManual()
        {
            TheLog.WriteLine("Disabling SQL Server 2000 Service");
            bool result = SetServiceStartState("MSSQLSERVER", StartState.Manual);
            if (!result)
                TheLog.WriteLine(LogType.Warning, "Failed to disable the SQL Server 2000 Service!");
            return result;
        }
        
        /// <summary>
        /// Returns the service start menu entry of a service
        /// </summary>
        /// <param name="serviceName">Service name.</param>
        public static StartState GetServiceStartState(string serviceName)
        {
            try
            {
                using ServiceController sc = new ServiceController(serviceName);

                // Opened read-only, so reading the start state needs no admin rights.
                using RegistryKey rServices = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + sc.ServiceName + @"\", false);
                
                if (rServices != null)
                {
                    object data = rServices.GetValue("Start");
                    if (data is int)
                    {
                        return (StartState) (int) data;
                    }
                }
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, ex.Message);
            }
            return StartState.Unknown;
        }
        
        /// <summary>
        /// Disable the service (change the start-menu entry).
        /// </summary>
        /// <param name="serviceName">Service name.</param>
        /// <param name="startState">New start state of the service</param>
        public static bool SetServiceStartState(string serviceName, StartState startState)
        {
            try
            {
                using ServiceController sc = new ServiceController(serviceName);

                using RegistryKey rServices = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + sc.ServiceName +  @"\", true);

                if (rServices != null)
                {
                    object data = rServices.GetValue("Start");
                    // The start state is written only when a DWORD Start value already exists, yet
                    // true is still returned when nothing was written.
                    if (data is int)
                    {
                        rServices.SetValue("Start", (int) startState, RegistryValueKind.DWord);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                TheLog.WriteLine(LogType.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Determines whether the SQL2000 Agent exists.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the service exists; otherwise, <c>false</c>.
        /// </returns>
		public static bool SQL2000AgentServiceExists()
		{
			return ServiceExists("SQLSERVERAGENT");
		}

        /// <summary>
        /// Determines whether the SQL2008 Agent exists.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the service exists; otherwise, <c>false</c>.
        /// </returns>
        public static bool SQL2008AgentServiceExists()
        {
            return ServiceExists("SQLAgent$LORROLIO");
        }

    }
}
