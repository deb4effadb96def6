using System;

using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Tasks;

using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Handlers;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class UnitSignalHandlerInstance : HandlerInstance
    {
        protected override void DoQuerying()
        {
            TaskControlItem nti = this.NodeTaskControlItem;
            // A new item is created only when the node has none; an existing item is left as it
            // is.
            if (nti == null)
            {
                nti = this.CreateNodeTaskControlItem();
            }
            
        }

        protected override void DoDoing()
        {

        }
    }

}
