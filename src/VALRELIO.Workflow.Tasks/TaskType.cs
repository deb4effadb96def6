/*
 * Four task types; Work is zero, so an unset value reads as Work.
 */
namespace VALRELIO.Workflow.Tasks
{
    public enum TaskType
    {
        Work = 0,
        End,
        Task,
        User
    }
}
