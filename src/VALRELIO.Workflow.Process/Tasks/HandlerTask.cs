using VALRELIO.Workflow.Common.Actions;

namespace VALRELIO.Workflow.Process.Tasks
{
    /// <summary>
    /// Runs the author's handlers when it starts (before UnitStart).
    /// </summary>
    public class HandlerTask : TaskUnit
    {
        public T AddHandler<T>(T handler) where T : IHandler
        {
            StartListener.Handlers.Insert(StartListener.Handlers.Count - 1, handler);
            return handler;
        }
    }
}
