using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Events
{
    /// <summary>
    /// Started when the signal named Catch is raised in its container.
    /// </summary>
    public class CatchEvent : Unit
    {
        public CatchEvent()
        {
            StartListener.Handlers.Insert(0, CatchSignalHandler);
        }

        public string Catch { get; set; } = "";

        public CatchSignalHandler CatchSignalHandler { get; } = new CatchSignalHandler();
    }
}
