/*
 * Complex gateway instance that keeps the gateway start behaviour and only overrides the output
 * must-select count, returning 0.
 */
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Gatewaies
{
    /// <summary>
    /// 复杂网关执行实例
    /// </summary>
    public class ComplexGatewayInstance : GatewayInstance
    {
        #region Start

        protected override void DoStart(NodeInstanceAction action)
        {
            base.DoStart(action);
        }
        #endregion

        #region Complete

        /// <summary>
        /// Parallel gateway instances inherit from this class and override this value again with
        /// -1.
        /// </summary>
        protected override int DoGetOutputMustSelectCount() { return 0; }
        #endregion

        public ComplexGateway ComplexGateway { get { return (ComplexGateway)this.Unit; } }

        public ComplexGatewayInstance()
            : base()
        {
        }
    }
}
