using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Gatewaies
{
    /// <summary>
    /// A gateway: start runs ForkRule, JoinRule, UnitStart.
    /// </summary>
    public abstract class Gateway : Unit
    {
        protected Gateway()
        {
            StartListener.Handlers.InsertRange(0, new VALRELIO.Workflow.Common.Actions.IHandler[] { ForkRuleHandler, JoinRuleHandler });
        }

        /// <summary>
        /// The gateway joins parallel branches.
        /// </summary>
        public bool Join { get; set; }

        public ForkRuleHandler ForkRuleHandler { get; } = new ForkRuleHandler();

        public JoinRuleHandler JoinRuleHandler { get; } = new JoinRuleHandler();
    }
}
