using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process
{
    public class SequenceFlow : Transition
    {
        public Unit Source { get; set; }

        public Unit Target { get; set; }

        public Expression Condition { get; set; } = new Expression();

        /// <summary>
        /// Flows with a higher priority are taken first.
        /// </summary>
        public int Priority { get; set; }
    }
}
