using System.Collections.Generic;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// Root of the preview tree (context key "taskControl").
    /// </summary>
    public class TaskControl : TaskControlItem
    {
        /// <summary>
        /// Whether the control is to be kept for the next step.
        /// </summary>
        public bool Save { get; set; }

        /// <summary>
        /// The nearest item below the control for the unit (full code), or null.
        /// </summary>
        public TaskControlItem TryGetNextByUnit(string unitFCode)
        {
            List<TaskControlItem> level = NextItems;
            while (level.Count > 0)
            {
                TaskControlItem item = level.Find(i => i.UnitFCode == unitFCode);
                if (item != null)
                    return item;
                List<TaskControlItem> next = new List<TaskControlItem>();
                foreach (TaskControlItem i in level)
                    next.AddRange(i.NextItems);
                level = next;
            }
            return null;
        }
    }
}
