using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Events
{
    /// <summary>
    /// Started when the signal named Catch is raised in its container, or, when AttachedTo is set, on that unit only
    /// (e.g. Catch = "complete": when the unit completes).
    /// </summary>
    public class CatchEvent : Unit
    {
        public CatchEvent()
        {
            StartListener.Handlers.Insert(0, CatchSignalHandler);
        }

        public string Catch { get; set; } = "";

        /// <summary>
        /// The unit whose own signals (start, complete, …) this event catches; null: the container's signals.
        /// </summary>
        public Unit AttachedTo { get; set; }

        public CatchSignalHandler CatchSignalHandler { get; } = new CatchSignalHandler();
    }
}
