using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    /// <summary>
    /// CreateTask picks a real or a temporary task; Mode is an expression.
    /// </summary>
    public class TipsRule : BaseUserRule
    {
        public Expression Mode { get; set; } = new Expression();

        /// <summary>
        /// Create a real task (otherwise a temporary one).
        /// </summary>
        public bool CreateTask { get; set; }
    }
}
