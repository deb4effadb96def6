/*
 * Stores deployed processes in memory, keyed by code and then by version, with one lock around
 * both deploying and lookup. Each code's versions sit in a SortedDictionary, so the highest
 * version is the last entry.
 */
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.ProcessRepositoryEngines
{
    /// <summary>
    /// In-memory process repository.
    /// </summary>
    public class ProcessRepositoryEngine : IProcessRepositoryEngine
    {
        private readonly Dictionary<string, SortedDictionary<int, VALRELIO.Workflow.Process.Process>> _processes = new Dictionary<string, SortedDictionary<int, VALRELIO.Workflow.Process.Process>>();

        public void Deploy(VALRELIO.Workflow.Process.Process process)
        {
            lock (_processes)
            {
                SortedDictionary<int, VALRELIO.Workflow.Process.Process> versions;
                if (!_processes.TryGetValue(process.Code, out versions))
                    _processes.Add(process.Code, versions = new SortedDictionary<int, VALRELIO.Workflow.Process.Process>());
                // Indexer assignment replaces an entry with the same version, where Add would
                // throw.
                versions[process.Version] = process;
            }
        }

        public VALRELIO.Workflow.Process.Process GetDeployedProcess(string code, int version)
        {
            lock (_processes)
            {
                SortedDictionary<int, VALRELIO.Workflow.Process.Process> versions;
                VALRELIO.Workflow.Process.Process process = null;
                // A null code is checked first because Dictionary.TryGetValue throws on a null
                // key; it falls through to the not-deployed error.
                if (code != null && _processes.TryGetValue(code, out versions))
                {
                    // Example: with versions 1 and 3 deployed, version 0 returns 3, and version 2
                    // finds nothing and throws.
                    if (version == 0)
                        process = versions.Values.Last();
                    else
                        versions.TryGetValue(version, out process);
                }
                if (process == null)
                    throw new VALRELIOWorkflowException(string.Format("Process '{0}' version {1} is not deployed.", code, version));
                return process;
            }
        }
    }
}
