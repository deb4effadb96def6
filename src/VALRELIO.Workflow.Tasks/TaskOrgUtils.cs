/*
 * Builds lists of TaskExecutor from delimited strings, string arrays and dictionaries, each entry
 * giving one executor whose ID and Name come from the input. StringToTaskExecutor does the
 * parsing, and StringToTaskExecutor2 and TESToTES reuse it, the latter to split executors whose ID
 * lists several people. DistinctExecutorsByID drops nulls and repeated IDs.
 */
using System.Collections.Generic;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// Executors from script results. There is no organisation directory: an executor stands for itself.
    /// </summary>
    public static class TaskOrgUtils
    {
        /// <summary>
        /// Both characters separate entries when parsing, and in TESToTES they mark an ID that
        /// lists several executors.
        /// </summary>
        private static readonly char[] Separators = { ',', ';' };

        /// <summary>
        /// "ID" or "ID:Name" entries separated by ',' or ';'.
        /// </summary>
        public static List<TaskExecutor> StringToTaskExecutor(string s)
        {
            List<TaskExecutor> result = new List<TaskExecutor>();
            // Null or empty input yields an empty list, never null.
            if (string.IsNullOrEmpty(s))
                return result;
            foreach (string entry in s.Split(Separators))
            {
                string item = entry.Trim();
                // Blank entries, as from "a,,b" or a trailing ';', are skipped.
                if (item.Length == 0)
                    continue;
                // Only the first colon splits, so "7:Ann:B" gives ID "7" and Name "Ann:B". "7" or
                // "7:" gives an empty name, which the constructor replaces with the ID.
                int colon = item.IndexOf(':');
                if (colon < 0)
                    result.Add(new TaskExecutor(item));
                else
                    result.Add(new TaskExecutor(item.Substring(0, colon).Trim(), item.Substring(colon + 1).Trim()));
            }
            return result;
        }

        public static List<TaskExecutor> StringToTaskExecutor2(string[] items)
        {
            List<TaskExecutor> result = new List<TaskExecutor>();
            foreach (string item in items)
                result.AddRange(StringToTaskExecutor(item));
            return result;
        }

        public static List<TaskExecutor> DictionaryToTaskExecutor2(Dictionary<string, string> items)
        {
            List<TaskExecutor> result = new List<TaskExecutor>();
            foreach (var item in items)
                result.Add(new TaskExecutor(item.Key, item.Value));
            return result;
        }

        public static List<TaskExecutor> DictionaryToTaskExecutor(Dictionary<long, string> items)
        {
            List<TaskExecutor> result = new List<TaskExecutor>();
            // Numeric keys become string IDs, e.g. 42 gives ID "42".
            foreach (var item in items)
                result.Add(new TaskExecutor(item.Key.ToString(), item.Value));
            return result;
        }

        public static List<TaskExecutor> DistinctExecutorsByID(List<TaskExecutor> items)
        {
            List<TaskExecutor> result = new List<TaskExecutor>();
            foreach (TaskExecutor e in items)
                if (e != null && !result.Exists(r => r.ID == e.ID))
                    result.Add(e);
            return result;
        }

        /// <summary>
        /// The persons the executors stand for, as copies: an entry whose ID lists several executors is split.
        /// </summary>
        public static List<TaskExecutor> TESToTES(List<TaskExecutor> items)
        {
            List<TaskExecutor> result = new List<TaskExecutor>();
            foreach (TaskExecutor e in items)
            {
                if (e == null)
                    continue;
                // An ID such as "1,2:Bo" is re-parsed into two new executors, so the original's
                // Name, Status, Selected and EndTime are not carried over. Other entries are
                // shallow copies made by Clone.
                if (e.ID != null && e.ID.IndexOfAny(Separators) >= 0)
                    result.AddRange(StringToTaskExecutor(e.ID));
                else
                    result.Add(e.Clone());
            }
            return result;
        }
    }
}
