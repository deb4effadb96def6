/*
 * Exclusive gateway instance that, for a joining gateway, cancels the tasks of the other active
 * parallel branches as soon as it starts.
 */
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Gatewaies
{
    /// <summary>
    /// 排斥网关执行实例
    /// </summary>
    public class ExclusiveGatewayInstance: GatewayInstance
    {
        #region Start
        protected override void DoStart(NodeInstanceAction action)
        {
            base.DoStart(action);

            // Runs after base.DoStart, so this instance's incoming token has already been consumed
            // when the others are cancelled.
            if (this.ExclusiveGateway.Join)
                this.CancelParallel();
        }
        #endregion

        public ExclusiveGateway ExclusiveGateway { get { return (ExclusiveGateway)this.Unit; } }

        public ExclusiveGatewayInstance()
            : base()
        {
        }
    }
}
