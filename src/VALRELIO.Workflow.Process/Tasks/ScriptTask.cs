/*
 * Makes a task unit whose start runs ScriptHandler at index 0, before the UnitStart handler that
 * Unit added.
 */
using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Tasks
{
    /// <summary>
    /// Runs ScriptHandler.Script when it starts.
    /// </summary>
    public class ScriptTask : TaskUnit
    {
        public ScriptTask()
        {
            StartListener.Handlers.Insert(0, ScriptHandler);
        }

        public ScriptHandler ScriptHandler { get; } = new ScriptHandler();
    }
}
