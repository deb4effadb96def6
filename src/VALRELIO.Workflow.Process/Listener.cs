using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process
{
    /// <summary>
    /// A listener of a node. Internal listeners always run; the others run when the
    /// doing action matches RealAction2 and their Condition holds.
    /// </summary>
    public class Listener : VALRELIO.Workflow.Common.Actions.Listener
    {
        public bool Internal { get; set; }

        /// <summary>
        /// A container listener that also applies to the units inside it.
        /// </summary>
        public bool UnitAction { get; set; }

        public string RealAction2 { get; set; } = "";

        public Expression Condition { get; set; } = new Expression();
    }
}
