/*
 * Handles a join gateway by deciding whether an incoming token may pass. A branch counts as
 * finished only when no active parallel unit instance of the gateway is that branch's unit or can
 * pass into it. Querying walks the flows and records the token owner as an output node with accept
 * false for each unfinished branch. It stops with accept and joinParallel true at the first
 * finished controller flow, and doing only sets joinParallel.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.ProcessInstances.Gatewaies;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
	public class JoinRuleHandlerInstance : RuleHandlerInstance
	{
		public JoinRuleHandlerInstance()
		{
			this._actions.Add("advance");
			this._actions.Add("advanceQuery");
		}

        #region Others
        /// <summary>
        /// Collects the units that GetPassedUnits reports for to relative to from, and returns
        /// whether from itself is among them.
        /// </summary>
        private bool CanInputUnit(Unit from, Unit to)
        {
            List<Unit> units = new List<Unit>();
            to.GetPassedUnits(from, units, false);
            return units.Contains(from);
        }

        /// <summary>
        /// Returns false while some active parallel instance either is this unit or can pass into
        /// it. Inactive instances are ignored, and with no active instances the unit counts as
        /// done.
        /// </summary>
        private bool UnitDone(Unit unit)
        {
            GatewayInstance gatewayInstance = (GatewayInstance)this.UnitInstance;
            List<UnitInstance> parallelUnitInstances = gatewayInstance.ParallelUnitInstances;
            int i;
            
            for (i = 0; i < parallelUnitInstances.Count; i++)
            {
                if (parallelUnitInstances[i].Active)
                {
                    if (parallelUnitInstances[i].Unit.Equals(unit))
                        return false;

                    if (CanInputUnit(parallelUnitInstances[i].Unit, unit))
                        return false;
                }
            }
            return true;
        }
        #endregion

		protected override void DoQueryingByRule(Rule rule)
		{
            JoinRule joinRule = (JoinRule)rule;

            // A join without flows leaves the context untouched.
            if (joinRule.Flows.Count == 0)
                return;       

            TaskToken token = this.Context.GetT<TaskToken>("token", true);

            int i;

            for (i = 0; i < joinRule.Flows.Count; i++)
            {
                JoinFlow s = joinRule.Flows[i];
                // An unfinished flow does not stop the loop, so a later finished controller flow
                // can still set accept to true. For example, flows [open, finished controller] end
                // with accept true, but the token owner has already been added to OutputNodes.
                if (!UnitDone(s.Unit))
                {
                    this.TaskControlItem.OutputNodes.Add(token.Owner);
                    this.Context.Set("accept", false);
                }
                else if (s.Controller)
                {
                    this.Context.Set("accept", true);
                    this.Context.Set("joinParallel", true);
                    return;
                }
            }
		}

		protected override void DoDoingByRule(Rule rule)
		{
            this.Context.Set("joinParallel", true);
           
        }

        public Gateway Gateway
        {
            get { return (Gateway)this.UnitInstance.Unit; }
        }
	}
}
