/*
 * Builds a user task by placing rule handlers around the start and complete handlers that Unit
 * added, and adds listeners for prophet, change, trans and trigger. The handler instances are
 * exposed as properties so a definition can fill in their rules.
 */
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Tasks
{
    /// <summary>
    /// A task done by users. Needs a UserRule in UserRuleHandler and an AdvanceRule in AdvanceRuleHandler
    /// (and a BackRule in BackRuleHandler to allow going back).
    /// </summary>
    public class UserTask : TaskUnit, ITaskRuleSupport
    {
        public UserTask()
        {
            // Start then runs UserRule, CC, Tips, Notice, UnitStart and UnitStart2; ApprovalTask
            // and VoteTask insert at index 1, so UserRule must stay first.
            StartListener.Handlers.InsertRange(0, new IHandler[] { UserRuleHandler, CCRuleHandler, TipsRuleHandler, NoticeRuleHandler });
            StartListener.Handlers.Add(new UnitStartHandler2());
            // Complete runs AdvanceRule, AdvanceRule2 and BackRule, then UnitComplete and
            // UnitComplete2.
            CompleteListener.Handlers.InsertRange(0, new IHandler[] { AdvanceRuleHandler, new AdvanceRuleHandler2(), BackRuleHandler });
            CompleteListener.Handlers.Add(new UnitComplete2Handler());
            AddListener("prophet", new ProphetHandler());
            AddListener("change", new ChangeHandler());
            // The same CCRuleHandler instance also runs on start, so its rules serve both
            // listeners.
            AddListener("trans", TransRuleHandler, CCRuleHandler);
            AddListener("trigger", TriggerRuleHandler);
        }

        public UserRuleHandler UserRuleHandler { get; } = new UserRuleHandler();

        public CCRuleHandler CCRuleHandler { get; } = new CCRuleHandler();

        public TipsRuleHandler TipsRuleHandler { get; } = new TipsRuleHandler();

        public NoticeRuleHandler NoticeRuleHandler { get; } = new NoticeRuleHandler();

        public AdvanceRuleHandler AdvanceRuleHandler { get; } = new AdvanceRuleHandler();

        public BackRuleHandler BackRuleHandler { get; } = new BackRuleHandler();

        public TransRuleHandler TransRuleHandler { get; } = new TransRuleHandler();

        public TriggerRuleHandler TriggerRuleHandler { get; } = new TriggerRuleHandler();

        public RuleHandler GetTaskRuleHandler()
        {
            return UserRuleHandler;
        }
    }
}
