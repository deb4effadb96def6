using System;

using VALRELIO.Runtime.Common;

using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Tasks;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class SkipHandlerInstance : HandlerInstance
    {
        public SkipHandlerInstance()
        {
            _actions.Add("advance");
            _actions.Add("advanceQuery");
        }

        protected override void DoQuerying()
        {
            // Only units that implement ISkipSupport can be skipped. An empty skip script means
            // the unit is never skipped.
            if (UnitInstance.Unit is ISkipSupport)
            {
                string script = ((ISkipSupport)UnitInstance.Unit).GetSkip();
                bool skip = false;
                if (string.IsNullOrEmpty(script))
                    return;
                skip = RunScriptByBool(script);
                // A skipped unit completes on its own. "skip" is published to both this context
                // and the parent context, and executors, CC and predefined items are cleared so no
                // one is assigned.
                if (skip)
                {
                    UnitInstance.AutoComplete = skip;
                    Context.Set("skip", skip);
                    Context.Parent.Set("skip", skip);
                    NodeTaskControlItem.Executors.Clear();
                    NodeTaskControlItem.CC = null;
                    NodeTaskControlItem.Predefineds.Clear();//清空预设协办主送
                }
            }
        }

        protected override void DoDoing()
        {
            // Doing evaluates the same skip script again.
            DoQuerying();
        }
    }
}
