/*
 * Parallel gateway instance that sets the output must-select count to -1 and, when the gateway is
 * a join, joins the parallel branches on start.
 */
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Gatewaies
{
    /// <summary>
    /// 并行网关执行实例
    /// </summary>
    public class ParallelGatewayInstance : ComplexGatewayInstance
    {
        #region Start
        protected override int DoGetOutputMustSelectCount() { return -1; }

        protected override void DoStart(NodeInstanceAction action)
        {
            // Joining runs after base.DoStart, which consumes this instance's own incoming token
            // first.
            base.DoStart(action);
            if (this.Gateway.Join)
                this.JoinParallel();
        }
        #endregion

        public ParallelGateway ParallelGateway { get { return (ParallelGateway)this.Unit; } }

        public ParallelGatewayInstance()
            : base()
        {
        }
    }
}
