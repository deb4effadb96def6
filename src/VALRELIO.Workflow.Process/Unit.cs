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
        /// The catch events of its container attached to this unit that catch the signal.
        /// </summary>
        public override void GetCatchers(string name, List<Node> result)
        {
            if (Container is ProcessNodeContainer container)
                foreach (Node node in container.Nodes)
                    if (node is Events.CatchEvent catcher && catcher.AttachedTo == this && name.Equals(catcher.Catch))
                        result.Add(node);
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
        /// Collects the units passed on the way to this unit. With from: the units on the paths from "from" (included)
        /// to this unit, or every upstream unit when all is true. Without from: the units of the same fork, i.e. the units
        /// on the branches of the nearest fork (parallel or complex gateway) that this unit stands on, before the branches
        /// meet: all of them when all is true (this unit included), else those upstream of this unit; none outside a fork.
        /// </summary>
        public void GetPassedUnits(Unit from, List<Unit> passed, bool all)
        {
            List<Unit> upstream = DoGetUpstreamUnits();
            List<Unit> scope = from == null ? DoGetForkBranches(upstream) : all ? null : from.DoGetDownstreamUnits();
            if (from == null && all)
                upstream = scope;
            for (int i = 0; i < upstream.Count; i++)
            {
                Unit unit = upstream[i];
                if (scope != null && !scope.Contains(unit))
                    continue;
                if (!passed.Contains(unit))
                    passed.Add(unit);
            }
        }

        private static bool IsFork(Unit unit)
        {
            return (unit is ParallelGateway || unit is ComplexGateway) && unit.OutputFlows.Count > 1;
        }

        /// <summary>
        /// The units reached from exactly one branch of the nearest fork upstream for which this unit is one of them.
        /// </summary>
        private List<Unit> DoGetForkBranches(List<Unit> upstream)
        {
            for (int i = 0; i < upstream.Count; i++)
            {
                if (!IsFork(upstream[i]))
                    continue;
                Dictionary<Unit, int> reached = new Dictionary<Unit, int>();
                foreach (SequenceFlow flow in upstream[i].OutputFlows)
                    if (flow.Target != null)
                        foreach (Unit unit in flow.Target.DoGetDownstreamUnits())
                            reached[unit] = reached.TryGetValue(unit, out int n) ? n + 1 : 1;
                if (reached.TryGetValue(this, out int count) && count == 1)
                    return new List<Unit>(reached.Keys).FindAll(u => reached[u] == 1 && u != upstream[i]);
            }
            return new List<Unit>();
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
                Unit gateway = upstream[i];
                if (!IsFork(gateway))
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
