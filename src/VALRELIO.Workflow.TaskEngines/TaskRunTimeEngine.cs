using System.Collections.Generic;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines
{
    public class TaskRunTimeEngine : ITaskRunTimeEngine
    {
        public TaskRunTimeEngine(TaskExecutor executor)
        {
            Executor = executor;
        }

        /// <summary>
        /// The current user.
        /// </summary>
        public TaskExecutor Executor { get; }

        /// <summary>
        /// Applies item to task: its set attributes (ownTask: the node's own task keeps its kind and type), its selected
        /// executors (AllocIndependent: one sub-task each), urgers and CC item; records the task's ID on the item.
        /// </summary>
        public virtual void TaskControlItemToTask(TaskControlItem item, Task task, bool ownTask)
        {
            DoAttributesToTask(item, task, ownTask);
            DoExecutorsToTask(item, task);
            BaseTask.CopyExecutors(item.Urgers, task.Urgers);
            if (item.CC != null)
                DoCCToTask(item.CC, task);
            item.TaskID = task.ID;
        }

        protected virtual void DoAttributesToTask(TaskControlItem item, Task task, bool ownTask)
        {
            TaskKind kind = task.Kind;
            TaskType type = task.Type;
            item.CopyAttributeTo(task, true, false);
            if (!ownTask)
                return;
            task.Kind = kind;
            task.Type = type;
        }

        protected virtual void DoExecutorsToTask(TaskControlItem item, Task task)
        {
            List<TaskExecutor> selected = item.Executors.FindAll(e => e.Selected);
            if (!item.AllocIndependent)
            {
                selected.ForEach(task.AddExecutor);
                return;
            }
            foreach (TaskExecutor e in selected)
            {
                if (task.Children.Exists(c => c.IsParallel && c.Kind == TaskKind.SubTask && c.TryGetExecutor(e.ID) != null))
                    continue;
                Task sub = new Task(true);
                sub.Parent = task;
                task.CopyAttributeTo(sub, true, false);
                sub.Kind = TaskKind.SubTask;
                sub.Status = task.Status;
                sub.SetCreator(task.Creator);
                sub.SetExecutor(e);
            }
        }

        /// <summary>
        /// One carbon copy of the task per selected executor of the CC item, an independent child of the task.
        /// </summary>
        protected virtual void DoCCToTask(TaskControlItem cc, Task task)
        {
            foreach (TaskExecutor e in cc.Executors.FindAll(x => x.Selected))
            {
                Task copy = new Task(true);
                copy.Parent = task;
                copy.SetParentOnly(task);
                task.CopyAttributeTo(copy, false, false);
                cc.CopyAttributeTo(copy, true, false);
                copy.MessageKind = MessageKind.CC;
                copy.SetCreator(Executor);
                copy.SetExecutor(e);
            }
        }

        /// <summary>
        /// Fills item from task: its set attributes and all its executors (selected) and urgers.
        /// </summary>
        public virtual void TaskToTaskControlItem(Task task, TaskControlItem item)
        {
            task.CopyAttributeTo(item, true, false);
            List<TaskExecutor> executors = new List<TaskExecutor>();
            task.GetExecutors(executors);
            foreach (TaskExecutor e in executors)
            {
                if (item.TryGetExecutor(e.ID) != null)
                    continue;
                e.Selected = true;
                item.Executors.Add(e);
            }
            BaseTask.CopyExecutors(task.Urgers, item.Urgers);
        }

        /// <summary>
        /// Stores a copy of each predefined item holding only its selected executors, so that a later preview
        /// (which shares the task's prophets through CopyGraph) cannot change the choice.
        /// </summary>
        public virtual void TaskControlItemToProphet(TaskControlItem control, Task task)
        {
            foreach (TaskControlItem item in control.Predefineds)
            {
                TaskControlItem copy = new TaskControlItem();
                item.CopyAttributeTo(copy, true, false);
                BaseTask.CopyExecutors(item.Executors.FindAll(e => e.Selected), copy.Executors);
                task.Prophets.Add(copy);
            }
        }

        /// <summary>
        /// The current user executes task: it finishes, and his own share ends with status (Completed: a sub-process
        /// did the work), so a fork task ends like the child processes under it.
        /// </summary>
        public virtual void Execute(Task task, TaskStatus status)
        {
            task.Finish(Executor, null);
            TaskExecutor own = Executor == null ? null : task.TryGetExecutor(Executor.ID);
            if (own != null)
                own.Status = status;
        }

        /// <summary>
        /// Cancels task and its open parallel children.
        /// </summary>
        public virtual void Cancel(Task task)
        {
            task.Cancel(Executor);
        }
    }
}
