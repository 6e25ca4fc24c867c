/*
 * Finds a process by name among the descendants of a given process, using a parent-child table
 * built from the Windows Process performance counters. Each call takes a fresh snapshot of all
 * process instances. It then tries every direct child before descending further.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace DevExpress.ExpressApp.EasyTest.SeleniumWebAdapter {
    class ProcessInfo {
        public static Process FindProcessInDescendants(int processId, string processNameToSearch)
        {
            IEnumerable<ProcessInfo> processInfo = GetProcessInfoCollection();
            return FindProcessInDescendantsCore(processId, processNameToSearch, processInfo);
        }
        private static Process FindProcessInDescendantsCore(int processId, string processNameToSearch, IEnumerable<ProcessInfo> processInfo)
        {
            var children = processInfo.Where(info => info.ParentId == processId);
            foreach(ProcessInfo childInfo in children)
            {
                // StartsWith lets counter instance names with a numeric suffix, such as chrome#1
                // for a second chrome instance, still match the plain process name.
                if(childInfo.InstanceName.StartsWith(processNameToSearch))
                {
                    return Process.GetProcessById(childInfo.Id);
                }
            }
            // The search recurses only when no direct child matches. It goes child by child and
            // returns the first match in depth-first order.
            foreach(ProcessInfo childInfo in children)
            {
                Process foundProcess = FindProcessInDescendantsCore(childInfo.Id, processNameToSearch, processInfo);
                if(foundProcess != null)
                {
                    return foundProcess;
                }
            }
            return null;
        }
        private static IEnumerable<ProcessInfo> GetProcessInfoCollection()
        {
            List<ProcessInfo> processCollection = new List<ProcessInfo>();
            PerformanceCounterCategory category = new PerformanceCounterCategory("Process");
            foreach(string name in category.GetInstanceNames())
            {
                // A process that exits while the snapshot is being taken makes its counter reads
                // throw. The empty catch drops that entry and moves on.
                try {
                    int id = GetProcessAttribute(name, "ID Process");
                    int parentId = GetProcessAttribute(name, "Creating Process ID");
                    processCollection.Add(new ProcessInfo {
                        InstanceName = name,
                        Id = id,
                        ParentId = parentId
                    });
                } catch { }
            }
            return processCollection;
        }
        private static int GetProcessAttribute(string processInstanceName, string attributeName) {
            using(PerformanceCounter counter = new PerformanceCounter("Process", attributeName, processInstanceName, true)) {
                // The counter is opened read-only, and its raw value is cast to int.
                return (int)counter.RawValue;
            }
        }
        public string InstanceName { get; private set; }
        public int Id { get; private set; }
        public int ParentId { get; private set; }
    }
}
