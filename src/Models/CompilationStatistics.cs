/*
 * Snapshot of host details. OS, architecture, CPU count and audio device name are read once, when
 * the object is built, while ProcessMemory is recomputed on every read.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Models
{
    public class CompilationStatistics
    {
        private readonly string osDescription = RuntimeInformation.OSDescription;
        public string OS => osDescription;

        private readonly string osArchitecture = RuntimeInformation.OSArchitecture.ToString();
        public string OSArchitecture => osArchitecture;

        private readonly string cpuCount = Environment.ProcessorCount.ToString();
        public string CpuCount => cpuCount;

        public string ProcessMemory
        {
            get
            {
                // Managed heap bytes, read without forcing a collection first.
                string workingSet = GC.GetTotalMemory(false).ToString();
                string privateMemorySize64 = string.Empty;

                // The Process handle is disposed right after PrivateMemorySize64 is read.
                using (var process = Process.GetCurrentProcess())
                    privateMemorySize64 = process.PrivateMemorySize64.ToString();

                return a.xt.똜뗸() + workingSet +
                       a.xt.똜뙰() + privateMemorySize64;
            }
        }

        /// <summary>
        /// Runs during construction, so an exception here makes construction itself fail.
        /// </summary>
        private readonly string audioDeviceName = CurrentRecordingDevice.Name();
        public string AudioDeviceName => audioDeviceName;
    }
}
