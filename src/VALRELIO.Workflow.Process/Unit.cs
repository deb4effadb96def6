using System.Collections.Generic;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process
{
    /// <summary>
    /// A unit of a process graph (task, event, gateway, activity), joined to the others by sequence flows.
    /// Builds the internal listeners "init" (UnitInit), "start" (UnitStart) and "complete" (UnitComplete);
    /// subclasses put their own handlers around these.
    /// </summary>
    public abstract class Unit : Node, ISkipSupport, IMultiInstanceSupport
    {
        protected Unit()
        {
            ActivityCode = GetType().Name;
            InitListener = AddListener("init", new UnitInitHandler());
            StartListener = AddListener("start", new UnitStartHandler());
            CompleteListener = AddListener("complete", new UnitCompleteHandler());
        }

        /// <summary>
        /// The unit kind, copied to Task.UnitType (the class name by default).
        /// </summary>
        public string ActivityCode { get; set; }

        public List<SequenceFlow> OutputFlows { get; } = new List<SequenceFlow>();

        public List<SequenceFlow> InputFlows { get; } = new List<SequenceFlow>();

        public Listener InitListener { get; }

        public Listener StartListener { get; }

        public Listener CompleteListener { get; }

        public string Skip { get; set; } = "";

        public MultiInstance MultiInstance { get; set; } = new MultiInstance();

        public string GetSkip()
        {
            return Skip;
        }

        public MultiInstance GetMultiInstance()
        {
            return MultiInstance;
        }

        /// <summary>
        /// The units from which this one is reached by walking the flows backwards (this excluded).
        /// </summary>
        protected List<Unit> DoGetUpstreamUnits()
        {
            List<Unit> result = new List<Unit>();
            Queue<Unit> queue = new Queue<Unit>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                Unit unit = queue.Dequeue();
                for (int i = 0; i < unit.InputFlows.Count; i++)
                {
                    Unit source = unit.InputFlows[i].Source;
                    if (source == null || source == this || result.Contains(source))
                        continue;
                    result.Add(source);
                    queue.Enqueue(source);
                }
            }
            return result;
        }

        /// <summary>
        /// The units reached from this one by walking the flows forwards (this included).
        /// </summary>
        protected List<Unit> DoGetDownstreamUnits()
        {
            List<Unit> result = new List<Unit> { this };
            for (int n = 0; n < result.Count; n++)
            {
                List<SequenceFlow> flows = result[n].OutputFlows;
                for (int i = 0; i < flows.Count; i++)
                    if (flows[i].Target != null && !result.Contains(flows[i].Target))
                        result.Add(flows[i].Target);
            }
            return result;
        }

        /// <summary>
        /// Collects the units passed on the way to this unit: every upstream unit when from is null or all is true,
        /// otherwise the units on the paths from "from" (included) to this unit.
        /// </summary>
        public void GetPassedUnits(Unit from, List<Unit> passed, bool all)
        {
            List<Unit> upstream = DoGetUpstreamUnits();
            List<Unit> downstream = (from == null || all) ? null : from.DoGetDownstreamUnits();
            for (int i = 0; i < upstream.Count; i++)
            {
                Unit unit = upstream[i];
                if (downstream != null && !downstream.Contains(unit))
                    continue;
                if (!passed.Contains(unit))
                    passed.Add(unit);
            }
        }

        /// <summary>
        /// Walks back from this (join) unit to the nearest gateway from which several branches lead here,
        /// fills units with the units on those branches and returns the gateway (null when there is none).
        /// </summary>
        public Unit GetForkUnit(List<Unit> units)
        {
            List<Unit> upstream = DoGetUpstreamUnits();
            for (int i = 0; i < upstream.Count; i++)
            {
                Gateway gateway = upstream[i] as Gateway;
                if (gateway == null)
                    continue;
                int branches = 0;
                for (int j = 0; j < gateway.OutputFlows.Count; j++)
                {
                    Unit target = gateway.OutputFlows[j].Target;
                    if (target == this || upstream.Contains(target))
                        branches++;
                }
                if (branches < 2)
                    continue;
                List<Unit> passed = new List<Unit>();
                GetPassedUnits(gateway, passed, false);
                passed.Remove(gateway);
                for (int j = 0; j < passed.Count; j++)
                    if (!units.Contains(passed[j]))
                        units.Add(passed[j]);
                return gateway;
            }
            return null;
        }
    }
}
