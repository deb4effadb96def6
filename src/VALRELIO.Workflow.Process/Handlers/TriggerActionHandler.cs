using VALRELIO.Workflow.Common.Actions;

namespace VALRELIO.Workflow.Process.Handlers
{
    /// <summary>
    /// Sets "nextAction" to Action.Action in the running contexts.
    /// </summary>
    public class TriggerActionHandler : IHandler
    {
        /// <summary>
        /// Its Action string is the value stored as nextAction.
        /// </summary>
        public Listener Action { get; set; } = new Listener();
    }
}
