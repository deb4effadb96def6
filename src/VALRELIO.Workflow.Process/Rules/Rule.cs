using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    /// <summary>
    /// A rule of a rule handler: the first rule whose conditions both hold is applied (empty means true).
    /// </summary>
    public abstract class Rule
    {
        public Expression Condition { get; set; } = new Expression();

        public Expression Condition2 { get; set; } = new Expression();
    }
}
