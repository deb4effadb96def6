using System;

using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class FreeTaskInitHandlerInstance : UnitInitHandlerInstance
    {

        protected override void DoQuerying()
        {
            // The base init runs first, so the Adhoc flag is set on the item it prepared.
            base.DoQuerying();
            NodeTaskControlItem.Adhoc = true;//临时任务可以由用户动态加入
        }
    }
}
