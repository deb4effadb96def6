using System.Collections.Generic;

namespace VALRELIO.Workflow.Common.Actions
{
    /// <summary>
    /// Runs its handlers, in order, when the action (or signal) named Action runs.
    /// </summary>
    public class Listener : IListener
    {
        public string Action { get; set; } = "";

        /// <summary>
        /// The list reference is fixed; add handlers in the order they should run.
        /// </summary>
        public List<IHandler> Handlers { get; } = new List<IHandler>();
    }
}
