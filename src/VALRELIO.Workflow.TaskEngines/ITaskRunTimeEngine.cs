using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines
{
    /// <summary>
    /// Applies the caller's choices (task control items) to tasks and ends tasks, as the current user (Executor).
    /// </summary>
    public interface ITaskRunTimeEngine
    {
        TaskExecutor Executor { get; }

        void TaskControlItemToTask(TaskControlItem item, Task task, bool ownTask);

        void TaskToTaskControlItem(Task task, TaskControlItem item);

        void TaskControlItemToProphet(TaskControlItem control, Task task);

        void Execute(Task task, TaskStatus status);

        void Cancel(Task task);
    }
}
