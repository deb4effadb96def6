using System;
using System.Collections;
using System.Collections.Generic;

using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Actions;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class MultiInstanceHandlerInstance : HandlerInstance
    {
        public MultiInstanceHandlerInstance()
        {
            _actions.Add("advance");
            _actions.Add("advanceQuery");
        }

        /// <summary>
        /// A null or empty script result gives an empty list. If the first element is a
        /// MultiInstanceObject, the result must itself be a List&lt;MultiInstanceObject&gt;, or the
        /// cast throws. Any other elements are converted as entities.
        /// </summary>
        private List<MultiInstanceObject> DoGetMIOs(MultiInstance mi)
        {
            IList mios = RunScript<IList>(mi.Value);
            if (mios == null)
                return new List<MultiInstanceObject>();
            if (mios.Count == 0)
                return new List<MultiInstanceObject>();
            if (mios[0] is MultiInstanceObject)
                return (List<MultiInstanceObject>)mios;
            else
                return ProcessContextManager.MultiInstanceObjectByEntity(mios, "");
        }

        /// <summary>
        /// The group sits between the item and the item's previous item. It takes over that
        /// previous item's NextKind and the item's selection flags. It has a MustSelectCount of 0
        /// and does not create a task itself.
        /// </summary>
        private TaskControlItem DoCreateGroupTCI(TaskControlItem item)
        {
            TaskControlItem group = DoCreateNodeTaskControlItem();
            group.Selected = item.Selected;
            group.MustSelect = item.MustSelect;
            group.MustSelectCount = 0;
            group.CreateTask = false;
            group.NextKind = item.PrevItem.NextKind;
            group.SetPrevItem(item.PrevItem);
            DoAddToGroupTCI(group, item);
            return group;
        }

        private TaskControlItem DoCreateGroupTCI2()
        {
            TaskControlItem group = DoCreateGroupTCI(this.NodeTaskControlItem);
            // Saved under "<FullCode>.MIObjct.GTCI". DoAddToGroupTCI2 reads this same key from
            // Context.Parent.Parent.
            Context.Set(string.Format("{0}.MIObjct.GTCI", NodeInstance.Node.FullCode), group);
            return group;
        }

        private void DoAddToGroupTCI(TaskControlItem group, TaskControlItem item)
        {
            item.SetPrevItem(null);
            item.SetPrevItem(group);
        }

        private void DoAddToGroupTCI2(TaskControlItem item)
        {
            // The group is expected two context levels up. The key format must stay the same as in
            // DoCreateGroupTCI2.
            TaskControlItem group = Context.Parent.Parent.GetT<TaskControlItem>(string.Format("{0}.MIObjct.GTCI", NodeInstance.Node.FullCode));
            DoAddToGroupTCI(group, item);
        }

        /// <summary>
        /// The object is stored in both this context and the parent context under the same key.
        /// </summary>
        private void DoSelfMultiInstance(MultiInstanceObject mio)
        {
            mio.ToTask(Task);
            mio.ToTask(NodeTaskControlItem);
            Context.Parent.Set(DoGetMultiInstanceKey(), mio);
            Context.Set(DoGetMultiInstanceKey(), mio);
        }

        private string DoGetMultiInstanceKey()
        {
            return string.Format("{0}.MIObjct",NodeInstance.Node.FullCode);
        }

        /// <summary>
        /// Zero objects returns false, and the caller then auto-completes the node. A group is
        /// created only for two or more objects. For example, with 3 objects, new node instances
        /// are started for [1] and [2], and this instance takes [0].
        /// </summary>
        private bool DoCreateMultiInstance(MultiInstance mi)
        {
            List<MultiInstanceObject> mios = DoGetMIOs(mi);
            if (mios.Count == 0)
                return false;
            if (mios.Count > 1)
                DoCreateGroupTCI2();
            TaskToken tt = Context.TryGetT<TaskToken>("token", true);
            for (int i = 1; i < mios.Count; i++)
            {
                // The key is overwritten just before each new instance is created and started.
                // Each instance therefore sees its own object at that moment. The final
                // DoSelfMultiInstance call leaves [0] in place.
                Context.Set(DoGetMultiInstanceKey(), mios[i]);
                NodeInstance ni = ProcessInstance.CreateNodeInstance(NodeInstance.Node);
                // Without a token, the new instance gets no previous-task link but is still
                // started.
                if (tt == null)
                { }
                else if (ni is ITaskSupport)
                {
                    ((ITaskSupport)ni).Task.AddPrevTask(tt.FromTask);
                }
                ni.Start(tt);
            }
            DoSelfMultiInstance(mios[0]);

            return true;
        }

        /// <summary>
        /// Null when there is no grandparent context, or when no object was stored there for this
        /// node. A non-null result means this instance was spawned as one of several.
        /// </summary>
        private MultiInstanceObject GetMultiInstanceObject()
        {
            if (Context.Parent.Parent == null)
                return null;
            return Context.Parent.Parent.TryGetT<MultiInstanceObject>(DoGetMultiInstanceKey());
        }

        private void DoInMultiInstance(MultiInstanceObject mio)
        {
            mio.ToTask(Task);
            mio.ToTask(NodeTaskControlItem);
            DoAddToGroupTCI2(NodeTaskControlItem);
        }

        private void DoMultiInstance(MultiInstance mi)
        {
            // The executor-based mode only marks allocation as independent; no extra node
            // instances are created here.
            if (mi.ByExecutor)
            {
                NodeTaskControlItem.AllocIndependent = true;
            }
            else
            {

                Context.Set("MIEnabled", true);
                if (DoCreateMultiInstance(mi))
                { }
                else
                    NodeInstance.AutoComplete = true;
            }
        }

        protected override void DoQuerying()
        {
            if (UnitInstance.Unit is IMultiInstanceSupport)
            {
                MultiInstance mi = ((IMultiInstanceSupport)UnitInstance.Unit).GetMultiInstance();
                if (mi.Enabled)
                {
                    // A spawned instance joins the existing group instead of splitting again.
                    MultiInstanceObject mio = GetMultiInstanceObject();
                    if (mio == null)
                        DoMultiInstance(mi);
                    else
                        DoInMultiInstance(mio);
                }
            }
        }

        protected override void DoDoing()
        {
            //没有预览时（或是其中的一个实例），按规则生成多实例
            if (Context.Parent.GetBool(string.Format("{0}.defaultToNodes", NodeInstance.ID), false, false) || GetMultiInstanceObject() != null)
                DoQuerying();
        }
    }
}
