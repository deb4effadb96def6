/*
 * Holds one reminder attached to a task: its mode, time window, receiver, topic, content and
 * hotkey. Passing true to the constructor assigns a new GUID string as ID, while false leaves ID
 * null for the caller to set.
 */
using System;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// A reminder attached to a task.
    /// </summary>
    public class TaskTips
    {
        public TaskTips(bool init)
        {
            if (init)
                ID = Guid.NewGuid().ToString();
        }

        public string ID { get; set; }

        public string Mode { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Receiver { get; set; }

        public string Topics { get; set; }

        public string Content { get; set; }

        public string Hotkey { get; set; }
    }
}
