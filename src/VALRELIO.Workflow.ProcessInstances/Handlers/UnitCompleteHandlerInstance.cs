/*
 * Works out where a completed unit's node goes next and stores the result in the handler context.
 * Doing does nothing without a node task control item. Otherwise, unless toNodes is already in the
 * context, it stores toNodes, an empty toNIs list, and outNodes built from the item's output node
 * IDs. toNodes holds the selected next items mapped to process units, or null when the node's
 * defaultToNodes flag is set. Querying only ensures a node item exists when toNodes is absent or
 * non-empty.
 */
using System;
using System.Collections.Generic;

using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Handlers;

using VALRELIO.Workflow.Tasks;
using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.TaskEngines;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class UnitCompleteHandlerInstance : HandlerInstance
    {
        protected override void DoQuerying()
        {
            List<Node> toNodes = Context.TryGetT<List<Node>>("toNodes");
            TaskControlItem nti;
            // A missing toNodes and a non-empty one both get a node item, created if needed, while
            // an empty list leaves the item untouched.
            if (toNodes == null)
            {
                nti = this.NodeTaskControlItem ?? this.CreateNodeTaskControlItem();
            }
            else
            {
                if (toNodes.Count > 0)
                {
                    nti = this.NodeTaskControlItem ?? this.CreateNodeTaskControlItem();
                }
            }
        }

        /// <summary>
        /// Only selected items whose unit code the process can resolve contribute a node, in item
        /// order. For example, items [selected X, unselected Y, selected with an empty code] give
        /// [X] when X resolves.
        /// </summary>
        private List<Node> TaskControlItemsToNodes(List<TaskControlItem> items)
        {
            List<Node> list = new List<Node>();
            for (int i = 0; i < items.Count; i++)
            {
                Node n = null;
                TaskControlItem tci = items[i];
                if (tci.Selected)
                {
                    if (string.IsNullOrEmpty(tci.UnitCode))
                        continue;
                    n = NodeInstance.Process.TryGetUnitByID(tci.UnitCode, true);
                    if (n == null)
                        continue;
                    list.Add(n);
                }
            }
            return list;
        }

        private List<Node> GetToNodesInTaskControl()
        {
            // The flag key is scoped to this node instance, so ID 7 reads 7.defaultToNodes. When
            // the flag is true, the item's previous link is cleared and null becomes the stored
            // toNodes.
            if (Context.GetBool(string.Format("{0}.defaultToNodes", NodeInstance.ID), false))
            {
                this.NodeTaskControlItem.SetPrevItem(null);
                return null;
            }
            TaskControlItem item = this.NodeTaskControlItem;
            return TaskControlItemsToNodes(item.Nexts);
        }

        private List<NodeInstance> GetToNodeInstanceInTaskControl()
        {
            return new List<NodeInstance>();
        }

        private List<Node> GetOutNodesInTaskControl()
        {
            List<Node> nodes = new List<Node>();
            TaskControlItem item = this.NodeTaskControlItem;
            // Output node IDs are mapped in order, one node per ID.
            for (int i = 0; i < item.OutputNodes.Count; i++)
            {
                Node n = this.NodeInstance.Process.GetNodeByID<Node>(item.OutputNodes[i], true);
                nodes.Add(n);
            }
            return nodes;
        }

        private void LoadToNodesByTaskControl()
        {
            if (this.NodeTaskControlItem == null) return;
            List<Node> toNodes = Context.TryGetT<List<Node>>("toNodes");
            // An existing toNodes entry wins. All three context values are set only when toNodes
            // is absent, so a toNodes supplied beforehand also leaves toNIs and outNodes unset.
            if (toNodes == null)
            {
                toNodes = GetToNodesInTaskControl();
                Context.Set("toNodes", toNodes);
                List<NodeInstance> tos = GetToNodeInstanceInTaskControl();
                Context.Set("toNIs", tos);
                List<Node> outNodes = GetOutNodesInTaskControl();
                Context.Set("outNodes", outNodes);
            }
        }

        protected override void DoDoing()
        {
            if (this.NodeTaskControlItem == null)
                return;

            LoadToNodesByTaskControl();
        }
    }

}
