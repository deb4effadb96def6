using System;
using System.Collections.Generic;
using System.ComponentModel;

using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Serialization.Json;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process.Common;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    /// <summary>
    /// Shape serialized by VoteToStr. Items and Proports are filled together, so index i in both
    /// lists refers to the same vote item.
    /// </summary>
    internal class VoteJsonObject
    {
        List<string> _items = new List<string>();
        private string _topics, _description,_selected;
        private int _count;
        private bool _viewData;

        List<string> _proports = new List<string>();

        public string Topics
        {
            get { return _topics; }
            set { _topics = value; }
        }

        public string Desc
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public bool ViewData
        {
            get { return _viewData; }
            set { _viewData = value; }
        }

        public List<string> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public List<string> Proports
        {
            get { return _proports; }
            set { _proports = value; }
        }
    }


    /// <summary>
    /// 投票规则句柄
    /// </summary>
    public class VoteRuleHandlerInstance : RuleHandlerInstance
    {
        /// <summary>
        /// Registers the action names this handler answers to. Every operate built in DoTrigger
        /// uses "advance".
        /// </summary>
        public VoteRuleHandlerInstance()
            : base()
        {
            _actions.Add("advance");
            _actions.Add("advanceQuery");
        }

        /// <summary>
        /// Vote rules contribute nothing at query time.
        /// </summary>
        protected override void DoQueryingByRule(Rule rule)
        {
        }

        /// <summary>
        /// 处理标题
        /// </summary>
        /// <param name="rule">规则</param>
        /// <param name="task">任务对象实体</param>
        private void DoTrigger(VoteRule rule, Task task)
        {
            // Builds one hotkey operate per vote item, in item order. The item's value serves as
            // its name, result and action name, and the action value is always "advance", so
            // choosing any item advances the task.
            List<Operate> operates = new List<Operate>();
            for (int i = 0; i < rule.Vote.Items.Count; i++)
            {
                VoteItem vote = rule.Vote.Items[i];
                Operate operate = new Operate();
                operate.Action.Name = vote.Value;
                operate.Action.Value = "advance";
                operate.Name = vote.Value;
                operate.Result = vote.Value;
                operate.Hotkey = true;
                operates.Add(operate);
            }
            DoOperateToTask(operates, task);
        }

        protected override void DoDoingByRule(Rule rule)
        {
            // The cast throws InvalidCastException if a non-vote rule is routed here.
            VoteRule vr = (VoteRule)rule;
            Task task = this.UnitInstance.Task;
            string selected = "";

            // The URL template content and the default result are set before any trigger is built.
            // ApplyToChildren runs last, so children see the finished task.
            task.URLTemplateContent = VoteToStr(vr.Vote,out selected);
            task.DefaultResult = selected;
            // An explicit trigger on the task is kept. Vote operates are generated only when none
            // is set.
            if (string.IsNullOrEmpty(task.Trigger))
                DoTrigger(vr, task);
            ApplyToChildren(task);
        }

        protected override void DoNotMatchRule()
        {
            // Reached when no vote rule matches. The exception carries the node name.
            throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_VOTE_RULE, NodeInstance.Node.Name);
        }

        /// <summary>
        /// Serializes the vote and returns the selected values joined by '|'. For example, items A,
        /// B, C with A and C selected give "A|C". With nothing selected, the out value is null.
        /// Items always lists every item, selected or not.
        /// </summary>
        public static string VoteToStr(Vote vote, out string selected)
        {
            VoteJsonObject vjo = new VoteJsonObject();
            

            vjo.Topics = vote.Topics.GetValue("");
            vjo.Desc = vote.Description.GetValue("");
            vjo.Count = vote.Count;
            vjo.ViewData = vote.ViewData;

            for (int i = 0; i < vote.Items.Count; i++)
            {
                VoteItem vi = vote.Items[i];
                if (vi.Selected)
                {
                    if (string.IsNullOrEmpty(vjo.Selected))
                        vjo.Selected = vi.Values.GetValue("");
                    else
                        vjo.Selected = string.Format("{0}|{1}", vjo.Selected, vi.Values.GetValue(""));
                }
                vjo.Items.Add(vi.Values.GetValue(""));
                vjo.Proports.Add(vi.Proport);
            }

            selected = vjo.Selected;
            return JSONHelper.SerializeToJsonString(vjo);
        }
    }
}
