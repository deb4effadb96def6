using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Process.Activities;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Events;
using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process
{
    /// <summary>
    /// A container of units and flows: a process, or the body (Range) of a sub-process.
    /// Builds the internal listeners "init" (ProcessInit), "complete" (ProcessComplete),
    /// "play" (Play) and "refresh" (Refresh).
    /// </summary>
    public class ProcessNodeContainer : Node, IUISupport
    {
        public ProcessNodeContainer()
        {
            AddListener("init", new ProcessInitHandler());
            AddListener("complete", new ProcessCompleteHandler());
            AddListener("play", new PlayHandler());
            AddListener("refresh", new RefreshHandler());
        }

        /// <summary>
        /// The units and sequence flows of this container.
        /// </summary>
        public List<Node> Nodes { get; } = new List<Node>();

        public UI UI { get; set; } = new UI();

        public UI GetUI()
        {
            return UI;
        }

        /// <summary>
        /// The first start event of the container.
        /// </summary>
        public StartEvent StartEvent
        {
            get { return (StartEvent)Nodes.Find(n => n is StartEvent); }
        }

        /// <summary>
        /// Adds a node to this container and returns it.
        /// </summary>
        public T Add<T>(T node) where T : Node
        {
            node.Container = this;
            Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Adds a sequence flow from one unit to another (code "{from}-{to}" unless given).
        /// </summary>
        public SequenceFlow Connect(Unit from, Unit to, string condition = null, string code = null)
        {
            SequenceFlow flow = new SequenceFlow
            {
                Code = code ?? string.Format("{0}-{1}", from.Code, to.Code),
                Source = from,
                Target = to,
                Condition = new Expression(condition)
            };
            from.OutputFlows.Add(flow);
            to.InputFlows.Add(flow);
            return Add(flow);
        }

        public override void GetCatchers(string name, List<Node> result)
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                CatchEvent catcher = Nodes[i] as CatchEvent;
                if (catcher != null && catcher.AttachedTo == null && name.Equals(catcher.Catch))
                    result.Add(catcher);
            }
        }

        /// <summary>
        /// Finds a node (unit or flow) by code; deep also searches the ranges of sub-processes.
        /// </summary>
        public T GetNodeByID<T>(string code, bool deep) where T : Node
        {
            for (int i = 0; i < Nodes.Count; i++)
                if (Nodes[i].Code == code && Nodes[i] is T)
                    return (T)Nodes[i];
            if (!deep)
                return null;
            for (int i = 0; i < Nodes.Count; i++)
            {
                SubProcess sub = Nodes[i] as SubProcess;
                if (sub == null)
                    continue;
                T node = sub.Range.GetNodeByID<T>(code, true);
                if (node != null)
                    return node;
            }
            return null;
        }

        public Unit TryGetUnitByID(string code, bool deep)
        {
            return GetNodeByID<Unit>(code, deep);
        }

        public Unit GetUnitByID(string code, bool deep)
        {
            Unit unit = TryGetUnitByID(code, deep);
            if (unit == null)
                throw new InvalidOperationException(string.Format("Unit '{0}' not found in '{1}'.", code, FullCode));
            return unit;
        }
    }
}
