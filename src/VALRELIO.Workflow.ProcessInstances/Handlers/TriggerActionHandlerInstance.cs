/*
 * Propagates the action named by a TriggerActionHandler. In the doing phase it writes that action
 * under "nextAction" into the current context and into every parent context up the chain. Nothing
 * is written when the action is null or empty, and querying does nothing.
 */
using System;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Process;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class TriggerActionHandlerInstance : HandlerInstance
    {
        public TriggerActionHandlerInstance()
            : base()
        {
        }

        protected override void DoQuerying()
        {
        }

        protected override void DoDoing()
        {
            string action = this.TriggerActionHandler.Action.Action;

            if (string.IsNullOrEmpty(action))
            {
                return;
            }

            IContext context = Context;

            // The loop walks to the root, so any ancestor context reads the same nextAction.
            while (context != null)
            {
                context.Set("nextAction", action);
                context = context.Parent;
            }
        }

        public TriggerActionHandler TriggerActionHandler
        {
            get
            {
                return (TriggerActionHandler)_handler;
            }
        }
    }
}
