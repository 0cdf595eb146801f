/*
 * Takes a snapshot of the host: physical and virtual memory, the disk holding the running
 * assembly, processor load, the process working set and the machine name. GetSystemStatus makes a
 * new instance and fills it through the memory, disk and CPU collectors, which write separate
 * properties. Memory and disk sizes are stored in megabytes, and the usage percentages are worked
 * out from them when read. One processor counter is shared by every snapshot, so each reading
 * depends on when the previous one was taken.
 */
using System;
using System.Diagnostics;
using Microsoft.VisualBasic.Devices;
using System.Reflection;
using System.IO;

namespace Evvilix.eShop.Lib.Common
{
    [Serializable]
    public class SystemStatus
    {
        /// <summary>
        /// A rate counter: each NextValue reports the load since the previous NextValue call on
        /// this same instance, whichever snapshot made that call.
        /// </summary>
        private static readonly PerformanceCounter cpuCounter;

        /// <summary>
        /// The total amount of memory
        /// </summary>
        public double TotalPhysicalMemory { get; set; }

        /// <summary>
        /// The total amount of virtual memory
        /// </summary>
        public double TotalVirtualMemory { get; set; }

        /// <summary>
        /// The available physical memory
        /// </summary>
        public double AvailablePhysicalMemory { get; set; }

        /// <summary>
        /// The available virtual memory
        /// </summary>
        public double AvailableVirtualMemory { get; set; }

        /// <summary>
        /// The os full name
        /// </summary>
        public string OSFullName { get; set; }

        /// <summary>
        /// The version of os
        /// </summary>
        public string OSVersion { get; set; }

        /// <summary>
        /// The os platform
        /// </summary>
        public string OSPlatform { get; set; }

        /// <summary>
        /// The drive name
        /// </summary>
        public string DriveName { get; set; }

        /// <summary>
        /// The volume label
        /// </summary>
        public string VolumeLabel { get; set; }

        /// <summary>
        /// The available free space
        /// </summary>
        public double AvailableFreeSpace { get; set; }

        /// <summary>
        /// The total size
        /// </summary>
        public double TotalSize { get; set; }

        /// <summary>
        /// Share of physical memory in use: a total of 8192 MB with 2048 MB free gives 6144 / 8192
        /// * 100 = 75. A zero total, as on an unfilled instance, returns 0 instead of NaN.
        /// </summary>
        public double MemoryUsage
        {
            get {
                if (TotalPhysicalMemory > 0)
                {
                    return (TotalPhysicalMemory - AvailablePhysicalMemory) / TotalPhysicalMemory * 100.0;
                }
                return 0.0;
            }
        }


        public double DriveUsage
        {
            get
            {
                // Same form as MemoryUsage: a 500000 MB drive with 125000 MB free gives 75.
                if (TotalSize > 0)
                {
                    return (TotalSize - AvailableFreeSpace) / TotalSize * 100.0;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Percentage from the counter's total instance, which covers all processors together.
        /// </summary>
        public float CPUUsage { get; set; }


        public double ProcessMemory { get; set; }

        /// <summary>
        /// Gets the process memory usage.
        /// </summary>
        /// <value>
        /// The process memory usage.
        /// </value>
        public double ProcessMemoryUsage {
            get {
                // The working set as a share of physical memory: 512 MB of 8192 MB gives 6.25.
                if (TotalPhysicalMemory > 0)
                {
                    return ProcessMemory / TotalPhysicalMemory * 100.0;
                }
                return 0.0;
            }
        }

        public string MachineName { get; set; }

        /// <summary>
        /// Opens the counter read-only and discards the first NextValue, which has no earlier
        /// sample to compare with; without this step the first snapshot would report no real load.
        /// </summary>
        static SystemStatus()
        {
            cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
            cpuCounter.NextValue();
        }

        /// <summary>
        /// The three collector steps run one after another, so their readings are taken at slightly
        /// different moments.
        /// </summary>
        public static SystemStatus GetSystemStatus()
        {
            SystemStatus status = new SystemStatus();
            status.MemoryInfo();
            status.DiskInfo();
            status.CPUInfo();
            status.MachineName = Environment.MachineName;
            return status;
        }

        internal void CPUInfo()
        {
            CPUUsage = cpuCounter.NextValue();
        }

        internal void DiskInfo()
        {
            // Uses the first character of the assembly's full path as the drive letter, so a
            // location of C:\app\lib.dll reads drive C.
            var driveLetter = Assembly.GetExecutingAssembly().Location;
            var str = driveLetter.Substring(0, 1);
            var driveInfo = new DriveInfo(str);
            DriveName = driveInfo.Name;
            VolumeLabel = driveInfo.VolumeLabel;
            // Bytes to megabytes by dividing by 1024 twice: 1073741824 bytes becomes 1024.
            AvailableFreeSpace = driveInfo.AvailableFreeSpace / 1024d / 1024d;
            TotalSize = driveInfo.TotalSize / 1024d / 1024d;
        }

        internal void MemoryInfo()
        {
            // The Visual Basic ComputerInfo class reports memory sizes in bytes, converted to
            // megabytes below the same way as the disk sizes.
            var computerInfo = new ComputerInfo();
            TotalPhysicalMemory = computerInfo.TotalPhysicalMemory / 1024d / 1024d;
            TotalVirtualMemory = computerInfo.TotalVirtualMemory / 1024d / 1024d;
            AvailablePhysicalMemory = computerInfo.AvailablePhysicalMemory / 1024d / 1024d;
            AvailableVirtualMemory = computerInfo.AvailableVirtualMemory / 1024d / 1024d;
            OSFullName = computerInfo.OSFullName;
            OSVersion = computerInfo.OSVersion;
            OSPlatform = computerInfo.OSPlatform;
            ProcessMemory = Process.GetCurrentProcess().WorkingSet64 / 1024d / 1024d;
        }
    }
}
