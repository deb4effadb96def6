/*
 * End event instance that, once really completed, ends the surrounding process instance. It does
 * so fully when the event terminates the process, and otherwise through the normal completion
 * path. Inside an embedded subprocess it first records that subprocess's range as ReallyNode.
 */
using System;
using System.Collections.Generic;

using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Events;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Events
{
    /// <summary>
    /// 结束事件执行实例
    /// </summary>
    public class EndEventInstance : ThrowEventInstance
    {
        protected override void DoComplete(NodeInstanceAction action)
        {
            base.DoComplete(action);
        }

        public override void ReallyComplete(List<Node> toNodes = null)
        {
            base.ReallyComplete(toNodes);

            Task t = this.ProcessInstance.Task;
            if (t.Parent != null)
            {
                // Applies only when the parent task has the same process code and names a unit,
                // and that unit is looked up in this process and checked for being a SubProcess.
                if (t.Parent.ProcessCode.Equals(t.ProcessCode) && !string.IsNullOrEmpty(t.Parent.UnitCode))
                {
                    Node n = this.Process.GetNodeByID<Node>(t.Parent.UnitCode, true);
                    if (n is VALRELIO.Workflow.Process.Activities.SubProcess)
                        this.ProcessInstance.ReallyNode = ((VALRELIO.Workflow.Process.Activities.SubProcess)n).Range;
                }
            }

            if (this.EndEvent.TerminateProcess)
                this.ProcessInstance.ReallyComplete(null);
            else
                this.ProcessInstance.Complete(null);
        }

        public EndEvent EndEvent { get { return (EndEvent)this.Unit; } }
        public EndEventInstance(): base() { }
    }
}
