/*
 * Collects hardware details through WMI: the CD-ROM drives, each processor, and the machine's
 * total physical memory. GetDrives and GetSystemInfo each enumerate the instances of a WMI class
 * and copy selected properties into the plain holder types DriveInfo, CpuInfo and SystemInfo.
 * SafeGet turns a missing or null processor property into null, and GetSystemInfo replaces those
 * nulls with defaults before parsing the numbers.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Garranix.Classes
{
    /// <summary>
    /// Represents the global system information
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// One entry per Win32_Processor instance, in enumeration order.
        /// </summary>
        public List<CpuInfo> Processors;
        /// <summary>
        /// Win32_ComputerSystem's TotalPhysicalMemory, which WMI reports in bytes; it is 0 when no
        /// system instance is enumerated.
        /// </summary>
        public double TotalPhysicalMemory;

        public SystemInfo(List<CpuInfo> processors, double totalPhysicalMemory)
        {
            Processors = processors;
            TotalPhysicalMemory = totalPhysicalMemory;
        }
    }

    /// <summary>
    /// Represents procesor information
    /// </summary>
    public class CpuInfo
    {
        public string Name;
        public string Id;
        public string DeviceId;
        public string Socket;
        public string Manufacturer;
        /// <summary>
        /// Clock speeds are WMI's values in MHz, or 0 when not reported; Cores and
        /// NumberOfLogicalProcessors default to 1 when not reported.
        /// </summary>
        public double CurrentClock;
        public double MaxClock;
        public int Cores;
        public int NumberOfLogicalProcessors;

        public CpuInfo(string sName, string sId, string sDeviceId, string sSocket, string sManufacturer, double currentClock, double maxClock, int cores, int numberOfLogicalProcessors)
        {
            Name = sName;
            Id = sId;
            DeviceId = sDeviceId;
            Socket = sSocket;
            Manufacturer = sManufacturer;
            CurrentClock = currentClock;
            MaxClock = maxClock;
            Cores = cores;
            NumberOfLogicalProcessors = numberOfLogicalProcessors;
        }
    }

    /// <summary>
    /// Represents a logical drive
    /// </summary>
    public class DriveInfo
    {
        /// <summary>
        /// Letter comes from the Drive property, e.g. "D:"; any of the three fields may be null.
        /// </summary>
        public string Letter;
        public string Name;
        public string MediaType;

        public DriveInfo(string sLetter, string sName, string sMediaType)
        {
            Letter = sLetter;
            Name = sName;
            MediaType = sMediaType;
        }
    }


	public class SystemInfoDetection
    {

        /// <summary>
        /// Gets the CD-ROM drives of the system
        /// </summary>
        /// <returns>List of drives</returns>
        public static List<DriveInfo> GetDrives()
        {
            List<DriveInfo> drives = new List<DriveInfo>();
            using ManagementClass cdromWmiClass = new ManagementClass("Win32_CDROMDrive");
            using ManagementObjectCollection instances = cdromWmiClass.GetInstances();
            foreach (ManagementObject instance in instances)
            {
                // A drive without a letter, name or media type gets null for that field.
                drives.Add(new DriveInfo(instance["Drive"]?.ToString(), instance["Name"]?.ToString(), instance["MediaType"]?.ToString()));
                // Each instance is disposed once its properties are copied, since the holder keeps
                // only strings.
                instance.Dispose();
            }
            return drives;
        }

        /// <summary>
        /// Returns the property as text, or null when the key isn't in the collection or its value
        /// is null; both cases throw inside the try and are caught.
        /// </summary>
        private static string SafeGet(string key, PropertyDataCollection data)
        {
            try
            {
                return data[key].Value.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Only the processor properties pass through SafeGet; a WMI error, non-numeric text or a
        /// null memory value propagates to the caller.
        /// </summary>
        public static SystemInfo GetSystemInfo()
        {
            // Some fields can be NULL, so handle that properly

            List<CpuInfo> cpuInfos = new List<CpuInfo>();
            using ManagementClass cpuWmiClass = new ManagementClass("Win32_Processor");
            using ManagementClass systemsWmiClass = new ManagementClass("Win32_ComputerSystem");
            using ManagementObjectCollection cpuInstances = cpuWmiClass.GetInstances();
            using ManagementObjectCollection systemsInstances = systemsWmiClass.GetInstances();
            string cpuName, cpuId, cpuDeviceId, cpuSocket, cpuManufacturer;
            string sTotalPhysicalMemory = "0";
            double maxClockSpeed = 0;
            double currentClockSpeed = 0;
            // Counts start at 1 and speeds at 0 for every processor; a null field keeps that value.
            int numberOfCores = 1;
            int numberOfLogicalProcessors = 1;
            string sCurrentClockSpeed, sMaxClockSpeed, sNumberOfCores, sNumberOfLogicalProcessors;

            foreach (ManagementObject managementObject in cpuInstances)
            {
                cpuName = SafeGet("Name", managementObject.Properties);
                cpuId = SafeGet("ProcessorId", managementObject.Properties);
                cpuDeviceId = SafeGet("DeviceID", managementObject.Properties);
                cpuSocket = SafeGet("SocketDesignation", managementObject.Properties);
                cpuManufacturer = SafeGet("Manufacturer", managementObject.Properties);
                sCurrentClockSpeed = SafeGet("CurrentClockSpeed", managementObject.Properties);
                sMaxClockSpeed = SafeGet("MaxClockSpeed", managementObject.Properties); 
                sNumberOfCores = SafeGet("NumberOfCores", managementObject.Properties);
                sNumberOfLogicalProcessors = SafeGet("NumberOfLogicalProcessors", managementObject.Properties);
                currentClockSpeed = maxClockSpeed = 0;
                numberOfCores = numberOfLogicalProcessors = 1;

                // Double.Parse and Int32.Parse use the current culture, and a throw here is not
                // caught in this method.
                if (sCurrentClockSpeed != null)
                    currentClockSpeed = Double.Parse(sCurrentClockSpeed);
                if (sMaxClockSpeed != null)
                    maxClockSpeed = Double.Parse(sMaxClockSpeed);
                if (sNumberOfCores != null)
                    numberOfCores = Int32.Parse(sNumberOfCores);
                if (sNumberOfLogicalProcessors != null)
                    numberOfLogicalProcessors = Int32.Parse(sNumberOfLogicalProcessors);

                cpuInfos.Add(new CpuInfo(cpuName, cpuId, cpuDeviceId, cpuSocket, cpuManufacturer, currentClockSpeed,
                                         maxClockSpeed, numberOfCores, numberOfLogicalProcessors));

                managementObject.Dispose();
            }

            // With several instances the last one's value wins; with none, the initial "0" stays.
            foreach (ManagementObject managementObject in systemsInstances)
            {
                sTotalPhysicalMemory = managementObject.Properties["TotalPhysicalMemory"].Value.ToString();
                managementObject.Dispose();
            }

            // For example, "17179869184" parses to 17179869184.0 bytes.
            double totalPhysicalMemory = Double.Parse(sTotalPhysicalMemory);
            
			return new SystemInfo(cpuInfos, totalPhysicalMemory);
        }


    }
}
