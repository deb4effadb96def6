using System;

using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class EndEventInitHandlerInstance : BaseInitHandlerInstance
    {
        protected override void DoQuerying()
        {
            // The base init runs first, so these two values override anything it set.
            base.DoQuerying();
            NodeTaskControlItem.End = true;
            NodeTaskControlItem.NextKind = "link";//多个以一个
        }
    }
}
