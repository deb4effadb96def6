/*
 * A RuleHandler with no extra members; its rules live in the inherited Rules list.
 */
namespace VALRELIO.Workflow.Process.Handlers
{
    public class CallActivityRuleHandler : RuleHandler
    {
    }
}
