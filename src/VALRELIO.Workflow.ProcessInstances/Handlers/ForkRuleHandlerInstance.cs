/*
 * Handles a fork gateway. Querying marks the unit of every outgoing flow as mandatory on the
 * current task control item, and the doing phase does nothing.
 */
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.ProcessInstances.Gatewaies;


namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
	public class ForkRuleHandlerInstance : RuleHandlerInstance
	{
		public ForkRuleHandlerInstance()
		{
			this._actions.Add("advance");
			this._actions.Add("advanceQuery");
		}

		protected override void DoQueryingByRule(Rule rule)
		{
			VALRELIO.Workflow.Tasks.TaskControlItem item = this.TaskControlItem;
            ForkRule fRule = (ForkRule)rule;
			int i;

			// Each flow adds its unit's full code to MustSelectUnits, so a fork with three flows
			// yields three required selections.
			for (i = 0; i < fRule.Flows.Count; i++)
			{
				ForkFlow s = fRule.Flows[i];
                item.MustSelectUnits.Add(s.Unit.FullCode);
			}
		}

		protected override void DoDoingByRule(Rule rule)
		{
		}

        public Gateway Gateway
        {
            get { return (Gateway)this.UnitInstance.Unit; }
        }
	}
}
