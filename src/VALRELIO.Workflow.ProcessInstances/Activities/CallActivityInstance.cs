/*
 * Runs a call activity by starting a separate process as a child of the current one. On start it
 * runs scripts for the called process code and for the data to pass; if either comes out empty,
 * the node auto-completes instead. On completion it can first join or cancel parallel branches and
 * other instances of the same node. It then finishes its task through UnitInstance and completes
 * any child process instances that are still active.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Activities;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Activities
{
    /// <summary>
    /// 调用执行实例
    /// </summary>
    public class CallActivityInstance : ActivityInstance
    {
        /// <summary>
        /// Looks up the process definition by the code the script produced, using the fixed second
        /// argument 0.
        /// </summary>
        private Process.Process DoGetProcess(string called)
        {
            return ProcessContextManager.GetProcess(called, 0);
        }

        /// <summary>
        /// Returns null without running a script when the called-element expression is empty, so
        /// DoStart treats the node as auto-complete.
        /// </summary>
        private string DoGetCalledProcess()
        {
            if (string.IsNullOrEmpty(this.CallActivity.CalledElement.Value)) return null;

            return this.RunScriptByString(this.CallActivity.CalledElement.Value);
        }

        /// <summary>
        /// Script data wins when enabled and non-empty; otherwise the task's Data1 is used, and the
        /// result can still be empty.
        /// </summary>
        private string DoGetDataProcess()
        {
            string data = null;
            if (this.CallActivity.Data.Enabled)
                data = this.RunScriptByString(this.CallActivity.Data.Value);
            if (string.IsNullOrEmpty(data))
                data = this.Task.Data1;
            return data;
        }

        protected override void DoStart(NodeInstanceAction action)
        {
            base.DoStart(action);

            // An instance already marked to auto-complete never launches a child process.
            if (this._autoComplete) return;

            string called = this.DoGetCalledProcess();
            string data = this.DoGetDataProcess();

            // Both values are required: a called code of "P1" with empty data still
            // auto-completes.
            this._autoComplete = string.IsNullOrEmpty(called) || string.IsNullOrEmpty(data);

            if (this._autoComplete)
                return;

            action.Context.Set("data", data);

            ProcessInstance subProcessInstance = this.ProcessInstance.CreateProcessInstance(null);
            subProcessInstance.Node = this.DoGetProcess(called);
            subProcessInstance.Parent = this.ProcessInstance;
            // Both parent links are set before Start, so the child begins already attached to this
            // process instance and task.
            subProcessInstance.Task.Parent = this.Task;
            subProcessInstance.Start(null);
        }

        public CallActivityInstance()
            : base()
        {
            this._autoComplete = false;
        }

        public CallActivity CallActivity { get { return (CallActivity)this.Unit; } }

        /// <summary>
        /// Collects the instances of this unit and of every unit that GetPassedUnits reports,
        /// matched by node code, with this instance left out. Example: codes {A, B, C}, with A
        /// active, B inactive and this instance at C, give [A] when active is true and [A, B] when
        /// it is false.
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
            // the same node, so only this one stays live.
            var nis = this.ProcessInstance.GetNodeInstancesByNode(this.Node);
            for (int i = 0; i < nis.Count; i++)
            {
                UnitInstance ui = (UnitInstance)nis[i];
                if (ui == null) continue;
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
                ProcessInstance pi = this.ProcessInstance.TryGetChildByID(this.Task.Children[i].ID);
                if (pi == null) continue;
                if (pi.Task.Active)
                {
                    // Each active child is closed with this task's terminator and with its status
                    // as it stands after base.DoComplete.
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
            // Both flags come from the action context and default to false; each runs its parallel
            // step before CancelSame.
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

            // The base call finishes this task first; child processes are closed only afterwards.
            base.DoComplete(action);

            this.DoCompleteProcessInstance(action);
        }
    }
}
