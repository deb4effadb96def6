/*
 * Runs an embedded subprocess. On start it resolves the data to pass and launches a new process
 * instance whose node is the subprocess's own range, linked under the current process and task.
 * How the child task is attached depends on whether the unit has outgoing flows. On completion it
 * can join or cancel parallel branches and same-node instances, finishes its own task, then
 * completes every still-active child process with this task's terminator and status.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Activities;
using VALRELIO.Workflow.Process.Events;
using VALRELIO.Workflow.ProcessInstances.Events;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Activities
{
    /// <summary>
    /// 内嵌执行实例
    /// </summary>
    public class SubProcessInstance : ActivityInstance
    {
        /// <summary>
        /// 初始化任务
        /// </summary>
        protected override void DoInitTask()
        {
            base.DoInitTask();
        }

        protected override void DoStart(NodeInstanceAction action)
        {
            base.DoStart(action);

            // Auto-completing instances skip the embedded process entirely.
            if (this._autoComplete)
                return;

            // The data script may return any object. A null result falls back to the task's Data1;
            // otherwise its ToString() text is passed under "data".
            object value = this.RunScript<object>(this.SubProcess.Data.Value);
            if (value == null)
                action.Context.Set("data", this.Task.Data1);
            else
                action.Context.Set("data", value.ToString());

            ProcessInstance subProcessInstance = this.ProcessInstance.CreateProcessInstance(null);
            // The child runs the subprocess's range rather than a separately looked-up process
            // definition.
            subProcessInstance.Node = this.SubProcess.Range;
            subProcessInstance.Parent = this.ProcessInstance;
            // With no outgoing flows, the child task only gets its parent through SetParentOnly;
            // otherwise the Parent property is assigned.
            if (this.Unit.OutputFlows.Count == 0)
                subProcessInstance.Task.SetParentOnly(this.Task);
            else
                subProcessInstance.Task.Parent = this.Task;
            subProcessInstance.Start(null);
        }

        /// <summary>
        /// 初始化SubProcessInstance类的新实例。
        /// </summary>        
        public SubProcessInstance()
            : base()
        {
            this._autoComplete = false;
        }

        public SubProcess SubProcess { get { return (SubProcess)this.Unit; } }

        /// <summary>
        /// Uses the same matching as the call activity: instances whose node code is this unit's or
        /// one of its passed units, with this instance excluded. When active is true, only active
        /// ones are kept.
        /// </summary>
        protected override List<UnitInstance> GetParallelUnitInstances(bool active = true)
        {
            List<Unit> passed = new List<Unit>();
            this.Unit.GetPassedUnits(null, passed, true);
            passed.Add(this.Unit);

            List<string> codes = new List<string>();
            for (int i = 0; i < passed.Count; i++)
                codes.Add(passed[i].Code);

            List<UnitInstance> uis = new List<UnitInstance>();
            foreach (KeyValuePair<string, NodeInstance> kv in this.ProcessInstance.NodeInstances)
            {
                NodeInstance ni = kv.Value;
                if (ni is UnitInstance)
                {
                    UnitInstance ui = (UnitInstance)ni;
                    if (codes.Contains(ni.Node.Code))
                        if (ui == this)
                            continue;
                        else
                            if (active && ui.Active)
                                uis.Add(ui);
                            else if (!active)
                                uis.Add(ui);
                }
            }

            return uis;
        }

        /// <summary>
        /// 取消相同的
        /// </summary>
        private void CancelSame()
        {
            // Cancels, through the task runtime engine, the task of every other active instance of
            // this node.
            var nis = this.ProcessInstance.GetNodeInstancesByNode(this.Node);
            for (int i = 0; i < nis.Count; i++)
            {
                UnitInstance ui = (UnitInstance)nis[i];
                if (ui.Active && ui != this)
                    TaskContextManager.TaskRunTimeEngine().Cancel(ui.Task);
            }
        }

        /// <summary>
        /// 自动完成节点
        /// </summary>
        private void DoCompleteProcessInstance(NodeInstanceAction action)
        {
            for (int i = 0; i < this.Task.Children.Count; i++)
            {
                // Children whose process instance cannot be found by task ID are skipped.
                ProcessInstance pi = this.ProcessInstance.TryGetChildByID(this.Task.Children[i].ID);
                if (pi == null) continue;
                if (pi.Task.Active)
                {
                    pi.Task.CompleteSelf(this.Task.GetTerminator(), this.Task.Status);
                    pi.ReallyComplete2();
                }
            }
        }

        /// <summary>
        /// 节点完成
        /// </summary>
        protected override void DoComplete(NodeInstanceAction action)
        {
            // The joinParallel and cancelParallel flags default to false. When set, the parallel
            // step runs before CancelSame and before the task is finished.
            bool joinParallel = action.Context.GetBool("joinParallel", false, false);
            if (joinParallel)
            {
                this.JoinParallel();
                this.CancelSame();
            }

            bool cancelParallel = action.Context.GetBool("cancelParallel", false, false);
            if (cancelParallel)
            {
                this.CancelParallel();
                this.CancelSame();
            }

            base.DoComplete(action);

            // Runs after base.DoComplete, so child processes are closed only once this node's own
            // completion has been processed.
            this.DoCompleteProcessInstance(action);
        }
    }
}
