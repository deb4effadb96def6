using System;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// A person a task is assigned to; on a task it also records that person's share (Status, EndTime).
    /// </summary>
    public class TaskExecutor
    {
        public TaskExecutor()
        {
        }

        public TaskExecutor(string id, string name = null)
        {
            ID = id;
            Name = string.IsNullOrEmpty(name) ? id : name;
        }

        public string ID { get; set; }

        public string Name { get; set; }

        public bool Selected { get; set; }

        public bool Controller { get; set; }

        public TaskStatus Status { get; set; } = TaskStatus.Active;

        public DateTime? EndTime { get; set; }

        public TaskExecutor Clone()
        {
            return (TaskExecutor)MemberwiseClone();
        }

        public override string ToString()
        {
            return ID == Name ? ID : ID + ":" + Name;
        }
    }
}
