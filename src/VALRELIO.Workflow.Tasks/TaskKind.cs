namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// Place of a task in the graph: Normal = process (flow) task, ACTIVITY = unit task, SubTask = one executor's share
    /// of a unit task, Branch = child process task, Empty = start item of a sub-process, Work = any other work item
    /// (notice, forward, triggered task), Task = carbon copy.
    /// </summary>
    public enum TaskKind
    {
        Work = 0,
        Normal,
        ACTIVITY,
        SubTask,
        Branch,
        Empty,
        Task
    }
}
