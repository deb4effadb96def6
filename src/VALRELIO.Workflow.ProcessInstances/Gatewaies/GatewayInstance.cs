/*
 * Base for gateway instances. It finds the parallel branches a gateway deals with by going back to
 * the forking unit and collecting the tasks that followed it.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Gatewaies
{
    public class GatewayInstance : UnitInstance
    {
        protected override List<UnitInstance> GetParallelUnitInstances(bool active = true)
        {
            var result = new List<UnitInstance>();

            List<Unit> units = new List<Unit>();
            // GetForkUnit returns the fork unit and fills units, whose full codes later restrict
            // the search. Only the first earlier task in the fork unit is used; if there is none,
            // the result is empty. Its next tasks within those units, active ones or all of them,
            // are mapped back to unit instances, and this instance is removed.
            var fork = this.Unit.GetForkUnit(units);
            List<Task> result2 = new List<Task>();
            this.Task.GetPrevTasksInUnit(fork.FullCode, result2, false);
            if (result2.Count == 0)
                return result;

            Task task = result2[0];
            List<string> flist = new List<string>();
            for (int i = 0; i < units.Count; i++)
                flist.Add(units[i].FullCode);
            List<Task> result3 = new List<Task>();
            if (active)
                task.GetActiveNextTasksInUnits(flist, result3);
            else
                task.GetNextTasksInUnits(flist, result3);

            for (int i = 0; i < result3.Count; i++)
                result.Add(this.ProcessInstance.GetUnitInstanceByTask(result3[i]));

            if (result.Contains(this))
                result.Remove(this);

            return result;
        }

        public Gateway Gateway { get { return (Gateway)this.Unit; } }

        public GatewayInstance()
            : base()
        {
        }
    }
}
