using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Tasks
{
    /// <summary>
    /// A user task whose start also runs ApprovalRule (after UserRule).
    /// </summary>
    public class ApprovalTask : UserTask
    {
        public ApprovalTask()
        {
            StartListener.Handlers.Insert(1, ApprovalRuleHandler);
        }

        public ApprovalRuleHandler ApprovalRuleHandler { get; } = new ApprovalRuleHandler();
    }
}
