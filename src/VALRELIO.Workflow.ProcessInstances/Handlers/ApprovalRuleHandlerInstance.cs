/*
 * Prepares a task for an approval step. When the rule is applied, the approval settings are
 * serialized to JSON and stored in the task's URL template content, and the task's default remark
 * and result are filled in. If the task has no trigger yet, one operation per vote item is also
 * attached. Querying does nothing, and a node without a matching approval rule raises
 * NOT_FOUND_APPROVAL_RULE with the node name.
 */
using System;
using System.Collections.Generic;


using System.Threading.Tasks;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Actions;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Common;

using VALRELIO.Runtime.Serialization.Json;
using Task=VALRELIO.Workflow.Tasks.Task;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class ApprovalRuleHandlerInstance : RuleHandlerInstance
    {
        /// <summary>
        /// Adds the two approval action names to the inherited _actions list.
        /// </summary>
        public ApprovalRuleHandlerInstance():base()
        {
            _actions.Add("advance");
            _actions.Add("advanceQuery");
        }

        protected override void DoQueryingByRule(Rule rule)
        {
        }

        /// <summary>
        /// Builds one Operate per vote item, in item order. Each uses the item's Value as its name,
        /// result and action name, with action value "advance" and Hotkey on. For example, items
        /// "agree" and "reject" give two operates that both advance.
        /// </summary>
        private void DoTrigger(ApprovalRule rule, Task task)
        {
            List<Operate> list = new List<Operate>(); 
            for(int i=0;i<rule.Approval.Items.Count;i++)
            {
                VoteItem item = rule.Approval.Items[i];
                Operate op = new Operate();
                op.Action.Name = item.Value;
                op.Action.Value = "advance";
                op.Name = item.Value;
                op.Result = item.Value;
                op.Hotkey = true;
                list.Add(op);
            }
            DoOperateToTask(list,task);
        }


        /// <summary>
        /// The JSON and defaults are written first, so DoTrigger and ApplyToChildren run on a task
        /// that already has them. The trigger is only built when Trigger is empty, so an existing
        /// trigger is kept.
        /// </summary>
        protected override void DoDoingByRule(Rule rule)
        {
            ApprovalRule approvalRule = (ApprovalRule)rule;
            Task task = UnitInstance.Task;
            string remark = "";
            string result = "";
            string data = ApprovalToStr(approvalRule.Approval, out remark, out result);
            task.URLTemplateContent = data;
            task.DefaultRemark = remark;
            task.DefaultResult = result;
            if (string.IsNullOrEmpty(task.Trigger)) DoTrigger(approvalRule,task);
            ApplyToChildren(task);
        }

        protected override void DoNotMatchRule()
        {
            throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_APPROVAL_RULE,new object[]{NodeInstance.Node.Name});
        }

        

        /// <summary>
        /// Reads each item's Values, unlike DoTrigger, which uses Value. If several items are
        /// Selected, the last one wins. If none is Selected, json.Selected keeps whatever
        /// ApprovalJsonObject starts with, and defaultResult gets that same value.
        /// </summary>
        public static string ApprovalToStr(Approval approval, out string defaultRemark, out string defaultResult)
        {
            ApprovalJsonObject json = new ApprovalJsonObject();
            json.MustRemark = approval.MustRemark;
            json.Remark = approval.Remark.GetValue("");
            for (int i = 0; i < approval.Items.Count; i++)
            {
                VoteItem item = approval.Items[i];
                if (item.Selected) json.Selected = item.Values.GetValue("");
                json.Items.Add(item.Values.GetValue(""));
            }
            defaultRemark = approval.Remark.GetValue("");
            defaultResult = json.Selected;
            return JSONHelper.SerializeToJsonString(json);
        }

        

    }
}
