/*
 * Handles the advance step of a unit for the advance and advance-query actions. It takes the
 * matched AdvanceRule, may cancel a unit task that is still active, checks the rule's condition,
 * and publishes the outcome through the shared Context. Querying copies the rule's flags into the
 * task control item and, when the task allows advancing to a chosen task, stores candidate targets
 * under toNodes. Doing reads the parallel flags from a control item left by an earlier query, or
 * straight from the rule. An empty toNodes list signals that the unit cannot advance normally.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    using Tasks = VALRELIO.Workflow.Tasks;

    /// <summary>
    /// AdvanceRuleHandlerInstance。
    /// <para>完成:2014.12.19</para>
    /// </summary>
    public class AdvanceRuleHandlerInstance : RuleHandlerInstance
    {
        /// <summary>
        /// 构造AdvanceRuleHandlerInstance实体。
        /// <para>缺省构造方法。</para>
        /// </summary>
        public AdvanceRuleHandlerInstance()
        {
            // These are the actions CanExecute matches; through SmartDoing they also match
            // startProcess and signal, and their Query forms.
            _actions.Add("advance");
            _actions.Add("advanceQuery");
        }

        #region 推进规则
        /// <summary>
        /// Builds toNodes with the advance-to task's unit first. If default advancing is also
        /// allowed, each output flow of the current unit follows, skipping any flow whose target
        /// unit is already listed. For example, if flow F1 leads to the advance-to unit, only that
        /// unit and the other flows appear.
        /// </summary>
        private void LoadToNodes()
        {
            //中途推进规则
            Tasks.Task task = UnitInstance.Task;
            if (!task.CanAdvanceTo)
                return;
            // Searches previous tasks first; when the target is not found there, it searches under
            // the process root task, which covers a target in a parallel branch.
            Tasks.Task advanceTo = task.TryGetPrevTaskByID(task.AdvanceTo);
            //说明是来自并行
            if (advanceTo == null)
                advanceTo = ProcessInstance.Task.GetTaskInChildren(task.AdvanceTo);//以根为根，寻找田中的子任务
                                                                                   //不是向前调，所以没有用UnitFCode
            List<Node> toNodes = new List<Node>();
            Unit unit = UnitInstance.Process.GetUnitByID(advanceTo.UnitCode, true);//获取上一个任务的配置
            toNodes.Add(unit);
            // Keyed by the target's unit full code, so the chosen task can be found later under
            // that name.
            Context.Set(advanceTo.UnitFCode + ".task", advanceTo);//额外的信息交给任务
            if (task.CanAdvanceToDefault)
            {
                Unit uu = UnitInstance.Unit;
                for (int i = 0; i < uu.OutputFlows.Count; i++)
                {
                    if (toNodes.Contains(uu.OutputFlows[i].Target))
                        continue;
                    if (toNodes.Contains(uu.OutputFlows[i]))
                        continue;
                    toNodes.Add(uu.OutputFlows[i]);
                }
            }
            Context.Set("toNodes", toNodes);
        }

        /// <summary>
        /// Copies the rule's jump, adhoc and parallel flags onto the item stored under the
        /// context's taskControlItem key.
        /// </summary>
        private void RuleToTaskControlItem(AdvanceRule rule, TaskControlItem controlItem)
        {
            TaskControlItem item = TaskControlItem;
            item.Jump = rule.Jump.Enabled;
            item.Adhoc = rule.Adhoc.Enabled;
            item.WaitParallel = rule.WaitParallel;
            item.JoinParallel = rule.JoinParallel;
            item.CancelParallel = rule.CancelParallel;
        }
        /// <summary>
        /// Throws with the rule's error message for the empty language key when the advance
        /// condition evaluates false.
        /// </summary>
        private void CheckRule(AdvanceRule rule)
        {
            if (RunScriptByBool(rule.AdvanceCondition))
                return;
            throw new VALRELIOProcessInstanceException(rule.ErrorMessages.GetValue(""));
        }
        /// <summary>
        /// Returns false, which stops the caller, only when the unit is active and the rule is not
        /// forced. A forced rule first preempts the active task as a cancellation by the
        /// terminator.
        /// </summary>
        private bool DoForce(AdvanceRule rule)
        {
            if (UnitInstance.Active)
            {
                if (rule.Force)
                {
                    UnitInstance.Task.Preempt3(Task.GetTerminator(), TaskStatus.CancelApplication);
                }
                else
                    return false;
            }
            return true;
        }
        protected override void DoQueryingByRule(Rule rule)
        {
            AdvanceRule r = (AdvanceRule)rule;
            if (DoForce(r))
            {
            }
            else
                return;
            //规则检查
            CheckRule(r);
            //用户指定推进
            if (r.WaitParallel || r.JoinParallel)
            {
                //当前单元是否位于一个活动组合中
                if (!UnitInstance.ParallelInActive)
                {
                    // Waiting for or joining a parallel group needs the unit to be inside an
                    // active group. Otherwise an empty target list is published and the rule's
                    // flags are not applied.
                    List<Node> toNodes = new List<Node>();
                    Context.Set("toNodes", toNodes);//不能正常推进
                    return ;
                }
            }
            //支持形式规则-通过条件
            RuleToTaskControlItem(r, NodeTaskControlItem);
            //允许指派规则
            if (UnitInstance.Task.CanAdvanceTo)
            {
                // One target must be chosen when the task may be advanced to a selected task.
                TaskControlItem.MustSelectCount = 1;//当前有效
                                                    //如果设置了人工选择推进到何处，选中的单元将会出现在合适的集合中
                LoadToNodes();
            }
            // Makes the matched rule available to later handlers that share this Context.
            Context.Set("advanceRule", r);
        }

        protected override void DoDoingByRule(Rule rule)
        {
            AdvanceRule r = (AdvanceRule)rule;
            if (DoForce(r))
            {
            }
            else
                return;

            // A null node control item means no query ran first. The rule is then checked
            // directly, and only WaitParallel blocks advancing outside an active parallel group.
            if (NodeTaskControlItem == null)
            {//没有预览的推进，直接按规则检查
                CheckRule(r);
                if (r.WaitParallel && !UnitInstance.ParallelInActive)
                {
                    Context.Set("toNodes", new List<Node>());//不能正常推进
                    return;
                }
                if (UnitInstance.Task.CanAdvanceTo)
                    LoadToNodes();
                Context.Set("joinParallel", r.JoinParallel);
                Context.Set("cancelParallel", r.CancelParallel);
                return;
            }
            // After a query, the flags are taken from the node's control item, so any values
            // changed there take effect.
            Context.Set("waitParallel", NodeTaskControlItem.WaitParallel);
            Context.Set("joinParallel", NodeTaskControlItem.JoinParallel);
            Context.Set("cancelParallel", NodeTaskControlItem.CancelParallel);
        }
        #endregion
        protected override void DoNotMatchRule()
        {
            // Reached from DoGetMatchRule when no advance rule matches, because _ruleMust is left
            // true.
            throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_ADVANCE_RULE, new object[] { NodeInstance.Node.Name });
        }
    }
}
