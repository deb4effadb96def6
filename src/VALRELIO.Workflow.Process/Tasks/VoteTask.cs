using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Tasks
{
    /// <summary>
    /// A user task whose start also runs VoteRule (after UserRule).
    /// </summary>
    public class VoteTask : UserTask
    {
        public VoteTask()
        {
            StartListener.Handlers.Insert(1, VoteRuleHandler);
        }

        public VoteRuleHandler VoteRuleHandler { get; } = new VoteRuleHandler();
    }
}
