/*
 * An activity unit holding a condition expression; an empty expression counts as unset.
 */
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Activities
{
    public class ConditionActivity : Unit
    {
        public Expression Condition { get; set; } = new Expression();
    }
}
