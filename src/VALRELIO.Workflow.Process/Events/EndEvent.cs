using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Events
{
    /// <summary>
    /// Ends its container; init runs EndEventInit instead of UnitInit.
    /// </summary>
    public class EndEvent : Unit
    {
        public EndEvent()
        {
            // Index 0 must already exist in the inherited list, or this assignment throws
            // ArgumentOutOfRangeException.
            InitListener.Handlers[0] = new EndEventInitHandler();
        }

        /// <summary>
        /// Force-complete the whole process.
        /// </summary>
        public bool TerminateProcess { get; set; }
    }
}
