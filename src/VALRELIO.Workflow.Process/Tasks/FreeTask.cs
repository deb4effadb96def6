using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Tasks
{
    /// <summary>
    /// A user task that comes back to itself after each step; init runs FreeTaskInit instead of UnitInit.
    /// </summary>
    public class FreeTask : UserTask
    {
        public FreeTask()
        {
            InitListener.Handlers[0] = new FreeTaskInitHandler();
        }
    }
}
