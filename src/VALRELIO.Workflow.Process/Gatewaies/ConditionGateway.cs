using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Gatewaies
{
    /// <summary>
    /// Goes to TrueUnit when Condition yields true, else to FalseUnit.
    /// </summary>
    public class ConditionGateway : Gateway
    {
        public Expression Condition { get; set; } = new Expression();

        public Unit TrueUnit { get; set; }

        public Unit FalseUnit { get; set; }

        /// <summary>
        /// Returns null when no output flow targets the unit; if several do, the first one wins.
        /// </summary>
        public SequenceFlow GetOutputFlowByToUnit(Unit to)
        {
            return OutputFlows.Find(f => f.Target == to);
        }
    }
}
