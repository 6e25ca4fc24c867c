/*
 * Finds a named process among the descendants of a given process, using a snapshot of each
 * process's id and parent id read from the Process performance counters. Each search takes a fresh
 * snapshot and then walks it downward from the given id.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
    internal class ProcessInfo {
        public static Process FindProcessInDescendants(int processId, string processNameToSearch) {
            return FindProcessInDescendantsCore(processId, processNameToSearch, GetProcessInfoCollection());
        }

        /// <summary>
        /// Direct children are checked by name first. Only when none of them match does the search
        /// recurse into each child in turn, so a nearer match wins over a deeper one below an
        /// earlier child. Returns null when no descendant matches.
        /// </summary>
        static Process FindProcessInDescendantsCore(int processId, string processNameToSearch, IEnumerable<ProcessInfo> processInfo)
        {
            var childrenProcessInfo = processInfo.Where(info => info.ParentId == processId);

            foreach (ProcessInfo info in childrenProcessInfo)
            {
                // Prefix match on the counter instance name, so for example 'chrome#1' matches
                // 'chrome'.
                if (info.InstanceName.StartsWith(processNameToSearch)) {
                    // GetProcessById throws ArgumentException if the process has exited since the
                    // snapshot was taken.
                    return Process.GetProcessById(info.Id);
                }
            }

            foreach (ProcessInfo info in childrenProcessInfo)
            {
                Process foundProcess = FindProcessInDescendantsCore(info.Id, processNameToSearch, processInfo);
                if (foundProcess != null)
                {
                    return foundProcess;
                }
            }
            return null;
        }

        private static IEnumerable<ProcessInfo> GetProcessInfoCollection() {
            List<ProcessInfo> processInfo = new List<ProcessInfo>();
            PerformanceCounterCategory processPerformanceCounterCategory = new PerformanceCounterCategory("Process");
            foreach (string instanceName in processPerformanceCounterCategory.GetInstanceNames()) {
                try {
                    int id = GetProcessAttribute(instanceName, "ID Process");
                    int parentId = GetProcessAttribute(instanceName, "Creating Process ID");
                    processInfo.Add(new ProcessInfo { InstanceName = instanceName, Id = id, ParentId = parentId });
                }
                catch {
                    continue;
                }
            }
            return processInfo;
        }
        private static int GetProcessAttribute(string processInstanceName, string attributeName) {
            using (
              PerformanceCounter counter = new PerformanceCounter("Process", attributeName, processInstanceName, true)) {
                return (int)counter.RawValue;
            }
        }

        public string InstanceName { get; private set; }
        public int Id { get; private set; }
        public int ParentId { get; private set; }
    }
}
