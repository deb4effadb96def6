/*
 * Lets a node hand out the RuleHandler that holds its task rules.
 */
using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process
{
    public interface ITaskRuleSupport
    {
        RuleHandler GetTaskRuleHandler();
    }
}
