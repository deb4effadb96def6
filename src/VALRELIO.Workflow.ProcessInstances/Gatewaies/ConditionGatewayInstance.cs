/*
 * Condition gateway instance that, when no explicit targets were given, uses the condition script
 * to pick the single outgoing flow leading to the true unit or the false unit.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Gatewaies
{
    /// <summary>
    /// 条件网关执行实例
    /// </summary>
    public class ConditionGatewayInstance: GatewayInstance
    {
        protected override void DoComplete(NodeInstanceAction action)
        {
            // Targets supplied by the caller take precedence; the script runs only when ToNodes is
            // null. The chosen flow itself goes into ToNodes, so DoOutputByFlows later matches it
            // as a flow and starts it with Start.
            List<Node> to = action.ToNodes;
            if (to == null)
            {
                to = new List<Node>();
                if (this.RunScript<bool>(this.ConditionGateway.Condition.Value))
                    to.Add(this.ConditionGateway.GetOutputFlowByToUnit(this.ConditionGateway.TrueUnit));
                else
                    to.Add(this.ConditionGateway.GetOutputFlowByToUnit(this.ConditionGateway.FalseUnit));

                action.ToNodes = to;
            }

            base.DoComplete(action);
        }

        public ConditionGateway ConditionGateway { get { return (ConditionGateway)this.Unit; } }

        public ConditionGatewayInstance()
            : base()
        {

        }
    }
}
