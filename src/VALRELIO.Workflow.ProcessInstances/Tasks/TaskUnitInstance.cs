/*
 * Adds parallel-branch handling to unit instances when they complete. DoAfterComplete reads the
 * one-shot flags joinParallel, cancelParallel and waitParallel, and a cancelNexts task list, from
 * the action context. It resets each one before acting on it, so it affects only this completion,
 * and it calls the base completion last. Joining or cancelling parallel branches also cancels any
 * other active instances of the same node. GetParallelUnitInstances finds the other instances in
 * the process that sit on this unit or on the units returned by GetPassedUnits.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Process.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Tasks
{
    public class TaskUnitInstance : UnitInstance
    {
        public VALRELIO.Workflow.Process.Tasks.TaskUnit TaskUnit
        {
            get
            {
                return (TaskUnit)Node;
            }
        }

        /// <summary>
        /// 获取并行单元形例。
        /// </summary>
        protected override List<UnitInstance> GetParallelUnitInstances(bool active=true)
        {
            // Collects the units from GetPassedUnits plus this unit itself, then returns the other
            // instances in the process whose node code is among them; this instance is left out,
            // and with active set to true only active ones count.
            List<Process.Unit> list = new List<Process.Unit>();
            this.Unit.GetPassedUnits(null, list, true);
            list.Add(this.Unit);

            List<string> code = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                code.Add(list[i].Code);
            }

            List<UnitInstance> unitInstances = new  List<UnitInstance>();
            foreach (var pair in this.ProcessInstance.NodeInstances)
            {
                var inst = pair.Value;
                if (!(inst is UnitInstance))
                    continue;

                var unitInstance = (UnitInstance)inst;
                if (code.Contains(inst.Node.Code))
                {
                    if (unitInstance == this)
                    {
                        continue;
                    }

                    if (active)
                    {
                        if (unitInstance.Active)
                            unitInstances.Add(unitInstance);
                    }
                    else
                        unitInstances.Add(unitInstance);
                }

            }
            return unitInstances;
        }

        private void CancelSame()
        {
            // Every instance of this node is cast to UnitInstance; active ones other than this are
            // cancelled through the task runtime engine.
            List<NodeInstance> nodeInstances = this.ProcessInstance.GetNodeInstancesByNode(this.Node);
            for (int i = 0; i < nodeInstances.Count; i++)
            {
                var unitInstance = (UnitInstance)nodeInstances[i];
                if (unitInstance.Active )
                {
                    if (unitInstance != this)
                        TaskContextManager.TaskRunTimeEngine().Cancel(unitInstance.Task);
                }
            }
        }

        private void CompleteSameParallel(NodeInstanceAction action)
        {
            // Completes through ReallyComplete2 each parallel instance on this same node.
            for (int i = 0; i < ParallelUnitInstances.Count; i++)
            {
                if (ParallelUnitInstances[i].Node == this.Node)
                {
                    ParallelUnitInstances[i].ReallyComplete2(action);
                }
            }
        }

        private void DoCancelNext(List<VALRELIO.Workflow.Tasks.Task> tasks)
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                tasks[i].CancelNext2(null);
            }
        }

        protected override void DoAfterComplete(NodeInstanceAction action)
        {
            // Each flag is reset in the action context before it is acted on, so it applies to
            // this completion only.
            bool joinParallel = action.Context.GetBool("joinParallel", false, false);
            if (joinParallel)
            {
                action.Context.Set("joinParallel", false);
                this.JoinParallel();
                CancelSame();
            }

            bool cancelParallel = action.Context.GetBool("cancelParallel", false, false);
            if (cancelParallel)
            {
                action.Context.Set("cancelParallel", false);
                this.CancelParallel();
                CancelSame();
            }

            bool waitParallel = action.Context.GetBool("waitParallel", false, false);
            // Skipped when joinParallel was set for this action.
            if (waitParallel && !joinParallel)
            {
                action.Context.Set("waitParallel", false);
                CompleteSameParallel(action);
            }

            // The cancelNexts entry is cleared before its tasks have CancelNext2 called on them.
            var cancelNexts = action.Context.TryGetT<List<VALRELIO.Workflow.Tasks.Task>>("cancelNexts", false);
            if (cancelNexts == null)
            {
                
            }
            else
            {
                action.Context.Set("cancelNexts", null);
                DoCancelNext(cancelNexts);
            }
            // Base completion runs after all parallel handling.
            base.DoAfterComplete(action);

        }
    }
}
