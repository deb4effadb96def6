/*
 * TipsRuleHandler subtype that adds nothing to its base class.
 */
namespace VALRELIO.Workflow.Process.Handlers
{
    public class TipsHandler : TipsRuleHandler
    {
    }
}
