/*
 * A BaseUserRule subtype that adds no members of its own.
 */
namespace VALRELIO.Workflow.Process.Rules
{
    public class NoticeRule : BaseUserRule
    {
    }
}
