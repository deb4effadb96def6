/*
 * Holds an advance rule's settings as plain properties with no logic: its expressions and
 * Predefined start as new objects, and its flags start false.
 */
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    public class AdvanceRule : Rule
    {
        /// <summary>
        /// Jump and Adhoc start as empty expressions, so a rule built in code needs no null checks.
        /// </summary>
        public Expression Jump { get; set; } = new Expression();

        public Expression Adhoc { get; set; } = new Expression();

        public bool WaitParallel { get; set; }

        public bool JoinParallel { get; set; }

        public bool CancelParallel { get; set; }

        /// <summary>
        /// Precondition of the advance (empty means true); ErrorMessages is thrown when it fails.
        /// </summary>
        public Expression AdvanceCondition { get; set; } = new Expression();

        public MultiLangExpression ErrorMessages { get; set; } = new MultiLangExpression();

        public bool Force { get; set; }

        public Predefined Predefined { get; set; } = new Predefined();
    }
}
