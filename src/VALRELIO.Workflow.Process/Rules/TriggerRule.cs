using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    public class TriggerRule : BaseUserRule2
    {
        /// <summary>
        /// Approval options; they start empty, not null.
        /// </summary>
        public Approval Approval { get; set; } = new Approval();

        /// <summary>
        /// Put the current task into a waiting state.
        /// </summary>
        public bool Lock { get; set; }
    }
}
