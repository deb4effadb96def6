/*
 * RuleHandler subtype with no members of its own; it inherits the Rules list.
 */
namespace VALRELIO.Workflow.Process.Handlers
{
    public class ApprovalRuleHandler : RuleHandler
    {
    }
}
