/*
 * Makes a task unit whose start runs ServiceHandler at index 0, before the UnitStart handler that
 * Unit added.
 */
using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Tasks
{
    /// <summary>
    /// Calls ServiceHandler.Service when it starts.
    /// </summary>
    public class ServiceTask : TaskUnit
    {
        public ServiceTask()
        {
            StartListener.Handlers.Insert(0, ServiceHandler);
        }

        public ServiceHandler ServiceHandler { get; } = new ServiceHandler();
    }
}
