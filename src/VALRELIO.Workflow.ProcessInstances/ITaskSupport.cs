/*
 * Contract for node instances that carry a task callers can read and replace; ScriptEngine reads
 * it to find an instance's task.
 */
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances
{
    public interface ITaskSupport
    {
        Task Task
        {
            get;
            set;
        }


    }
}
