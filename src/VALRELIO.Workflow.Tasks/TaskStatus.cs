namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// Status of a task (and of one executor's share of it). READY, Active and Running are open; the others end the task.
    /// </summary>
    public enum TaskStatus
    {
        READY = 0,
        Active,
        Running,
        Finish,
        Complete,
        Completed,
        Advanced,
        Cancel,
        CancelApplication
    }
}
