using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// One node of the preview tree a query builds: a next step with its candidate executors, options and flags.
    /// The caller marks the items (and executors) it chooses as Selected and hands the tree back for doing.
    /// </summary>
    public class TaskControlItem : BaseTask
    {
        /// <summary>
        /// Back reference to the parent item. Only SetPrevItem changes it, so it always matches the
        /// parent's NextItems.
        /// </summary>
        private TaskControlItem _prevItem;

        public TaskControlItem()
        {
            // A new item makes a task unless the caller clears CreateTask.
            CreateTask = true;
        }

        /// <summary>
        /// ID of the task made from this item; empty while none was made.
        /// </summary>
        public string TaskID { get; set; }

        public int ExecutorCount { get; set; }

        public TaskControlItem CC { get; set; }

        public bool AllocIndependent { get; set; }

        public bool Jump { get; set; }

        public bool Adhoc { get; set; }

        public bool WaitParallel { get; set; }

        public bool JoinParallel { get; set; }

        public bool CancelParallel { get; set; }

        public bool FillParallel { get; set; }

        public int MustSelectCount { get; set; }

        public bool MustSelect { get; set; }

        public bool Selected { get; set; }

        public bool CreateTask { get; set; }

        public bool End { get; set; }

        public string NextKind { get; set; }

        public List<string> MustSelectUnits { get; } = new List<string>();

        public List<string> OutputNodes { get; } = new List<string>();

        public List<TaskControlItem> Predefineds { get; } = new List<TaskControlItem>();

        /// <summary>
        /// Not serialized, because the parent would lead back into its own NextItems. After
        /// deserializing, the tree is held only through NextItems.
        /// </summary>
        [JsonIgnore]
        public TaskControlItem PrevItem
        {
            get { return _prevItem; }
        }

        public List<TaskControlItem> NextItems { get; } = new List<TaskControlItem>();

        /// <summary>
        /// The next items the user chose (the selected NextItems).
        /// </summary>
        [JsonIgnore]
        public List<TaskControlItem> Nexts
        {
            // FindAll builds a new list on each read, so adding to or removing from Nexts leaves
            // NextItems unchanged.
            get { return NextItems.FindAll(i => i.Selected); }
        }

        /// <summary>
        /// Hangs this item under prev (leaving its former previous item); null detaches it.
        /// </summary>
        public void SetPrevItem(TaskControlItem prev)
        {
            // Returning early for the same parent keeps the item from being removed and appended
            // again, which would move it to the end of NextItems.
            if (prev == _prevItem)
                return;
            // The item leaves the old parent's list first, so it is never in two NextItems lists
            // at once.
            if (_prevItem != null)
                _prevItem.NextItems.Remove(this);
            _prevItem = prev;
            if (prev != null)
                prev.NextItems.Add(this);
        }

        public void SelectedExecutors()
        {
            foreach (TaskExecutor e in Executors)
                e.Selected = true;
        }

        /// <summary>
        /// Adds the executors of range that are not candidates yet, unselected.
        /// </summary>
        public void MergeExecutors(List<TaskExecutor> range)
        {
            // Count is taken before the copy, so only entries past it are unselected. Executors
            // already present keep their Selected state.
            int count = Executors.Count;
            CopyExecutors(range, Executors);
            for (int i = count; i < Executors.Count; i++)
                Executors[i].Selected = false;
        }

        /// <summary>
        /// Drops the custom attributes copied from a task: an item carries only its own properties.
        /// </summary>
        public void ClearUnknownAttribute()
        {
            Attributes.Clear();
        }
    }
}
