/*
 * Adds rule selection and task-building helpers to HandlerInstance. Querying and doing both pick
 * the first rule of the RuleHandler whose two conditions evaluate true. They pass it to the
 * subclass's DoQueryingByRule or DoDoingByRule, and call DoNotMatchRule when nothing matches and
 * _ruleMust is set. The other helpers turn rule settings into task data. Operates become trigger
 * and hotkey strings, and executor expressions become deduplicated executor lists. Calendars give
 * limit and warning times, tips rules give TaskTips, and parent task settings are copied onto
 * child tasks.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    using Tasks = VALRELIO.Workflow.Tasks;

	/// <summary>
	/// RuleHandlerInstance。
	/// <para>完成:2014.12.03</para>
	/// </summary>
	public abstract class RuleHandlerInstance : HandlerInstance
	{
		/// <summary>
		/// 构造RuleHandlerInstance实体。
		/// <para>缺省构造方法。</para>
		/// </summary>
		protected RuleHandlerInstance() : base()
		{
		}

		#region 匹配规则
		/// <summary>
		/// When true, an unmatched rule calls DoNotMatchRule; when false, the handler quietly does
		/// nothing.
		/// </summary>
		protected bool _ruleMust = true;
		protected virtual Rule DoMatchRule()
		{
			Rule rule = null;
			for (int i = 0;i < RuleHandler.Rules.Count;i++)
			{
				rule = RuleHandler.Rules[i];
				// Rules are tried in list order and the first match wins. Condition goes through
				// the virtual string overload, and Condition2 through the Expression overload,
				// where an empty value counts as true.
				if (RunScriptByBool(rule.Condition.Value) && RunScriptByBool(rule.Condition2))
					return rule;
			}
			return null;
		}

		protected virtual void DoNotMatchRule()
		{
		}

		protected virtual Rule DoGetMatchRule()
		{
			Rule rule = DoMatchRule();
			if (rule == null)
			{//没有找到应该做的动作
				// Null is returned either way, so DoQuerying and DoDoing skip the rule step.
				if (_ruleMust)
					DoNotMatchRule();
				return null;
			}
			return rule;
		}
		#endregion

		#region 模式1
		protected override void DoQuerying()
		{
			Rule rule = DoGetMatchRule();
			if (rule == null)
				return;
			DoQueryingByRule(rule);
		}

		protected override void DoDoing()
		{
			Rule rule = DoGetMatchRule();
			if (rule == null)
				return;
			DoDoingByRule(rule);
		}
        protected abstract void DoQueryingByRule(Rule rule);

		protected abstract void DoDoingByRule(Rule rule);
        #endregion

		#region 转化为任务
		/// <summary>
		/// 将操作对象转化为任务操作对象。
		/// </summary>
		/// <param name="operates">原始操作对象集合。</param>
		/// <param name="triggerStr">转化后的任务触发操作对象。</param>
		/// <param name="hotkeyStr">转化后的任务热键触发操作对象。</param>
		private void DoOperateToString(List<Operate> operates , out string triggerStr , out string hotkeyStr)
		{
			triggerStr = null;
			hotkeyStr = null;
			List<TriggerJsonObject> list = new List<TriggerJsonObject>();
			for (int i = 0;i < operates.Count;i++)
			{
				var o = operates[i];
				// Operates with an empty action are skipped.
				if (string.IsNullOrEmpty(o.Action.Value))
					continue;
				TriggerJsonObject obj = new TriggerJsonObject();
				obj.id = o.Action.Value;
				obj.text = o.Name;
				obj.rt = o.Result;
				obj.rk = o.Remark;
				obj.hk = o.Hotkey;
				obj.dlg = o.Confirm;
				obj.url = o.UI.Value;
				list.Add(obj);
			}
			// Both outputs serialize the same list and differ only in the flag passed to
			// SaveToString.
			hotkeyStr = TriggerJsonObject.SaveToString(list.ToArray(), false);
			triggerStr = TriggerJsonObject.SaveToString(list.ToArray(), true);
		}

		private string DoOperateToString2(List<Operate> operates)
		{
			string t = "";
			string h = "";
			DoOperateToString(operates, out t,out h);
			// Only the hotkey form is kept; DoTipsToTask uses it.
			return h;
		}

		/// <summary>
		/// 将操作对象集合赋值到任务控制项对象中。
		/// </summary>
		/// <param name="operates">操作对象集合。</param>
		/// <param name="tci">任务控制项对象。</param>
		protected virtual void DoOperateToTaskControlItem(List<Operate> operates, TaskControlItem tci)
		{
			// An empty list keeps the item's current Trigger and Hotkey. A list whose operates all
			// lack actions still overwrites them.
			if (operates.Count == 0)
				return;
			string t = "";
			string h = "";
			DoOperateToString(operates, out t, out h);
			tci.Trigger = t;
			tci.Hotkey =h;
		}
		/// <summary>
		/// 将操作对象集合赋值到任务对象中。
		/// </summary>
		/// <param name="operates">操作对象集合。</param>
		/// <param name="task">任务对象。</param>
		protected virtual void DoOperateToTask(List<Operate> operates, Tasks.Task task)
		{
			// As with control items, an empty list keeps the task's current Trigger and Hotkey.
			if (operates.Count == 0)
				return;
			string t = "";
			string h = "";
			DoOperateToString(operates, out t, out h);
			task.Trigger = t;
			task.Hotkey = h;
		}

		/// <summary>
		/// 将任务属性集合赋值到任务控制项对象中。
		/// </summary>
		/// <param name="attributes">任务属性集合。</param>
		/// <param name="tci">任务控制项对象。</param>
		protected virtual void DoTaskAttributeToTaskControlItem(Dictionary<string,TaskAttribute> attributes, TaskControlItem tci)
		{
			//留待自定义扩展的地方
		}

		protected List<TaskExecutor> DoCalcExprInExecutors11(string expr)
		{
			// The script result's type picks the converter. Null gives an empty list, and strings,
			// string arrays and both dictionary shapes go through TaskOrgUtils. Any other result
			// must already be a List<TaskExecutor>, or the cast throws.
			object obj = RunScript<object>(expr);
			if (obj == null)
				return new List<TaskExecutor>();
			if (obj is string)
				return TaskOrgUtils.StringToTaskExecutor((string)obj);
			if (obj is string[])
				return TaskOrgUtils.StringToTaskExecutor2((string[])obj);
			if (obj is Dictionary<string,string>)
				return TaskOrgUtils.DictionaryToTaskExecutor2((Dictionary<string , string>)obj);
			if (obj is Dictionary<long, string>)
				return TaskOrgUtils.DictionaryToTaskExecutor((Dictionary<long , string>)obj);//字典已经在之前进行了Distinct操作
			return (List<TaskExecutor>)obj;
		}

        protected List<TaskExecutor> DoCalcExprInExecutors1(string expr)
		{
			return DoCalcExprInExecutors11(expr);
		}

		protected List<TaskExecutor> DoCalcExprInExecutors(string expr)
		{
			// An empty expression returns null, not an empty list, so callers can tell no
			// expression from no executors.
			if (string.IsNullOrEmpty(expr))
				return null;
			// Two names are handled case-insensitively without the script engine: the current
			// task's sponsor and the current user.
			if (expr.ToLower().Equals("getflowcreator()"))
			{
				List<TaskExecutor> ss = new List<TaskExecutor>();
				ss.Add(Task.GetSponsor());
				return ss;
			}
			if (expr.ToLower().Equals("getcurrentuser()"))
			{
				return TaskContextManager.GetCurrentUser();
			}
			List<TaskExecutor> items = DoCalcExprInExecutors1(expr);
			// Duplicates by ID are removed only when there is more than one executor.
			if (items.Count > 1)
				return TaskOrgUtils.DistinctExecutorsByID(items);
			return items;
		}

		protected List<TaskExecutor> DoCalcExprInExecutors2(string expr)
		{
			List<TaskExecutor> executors = DoCalcExprInExecutors(expr);
			if (executors == null)
				return null;
			// Expands the executors into individual people, then deduplicates by ID again after
			// the expansion.
			List<TaskExecutor> executors2 = TaskOrgUtils.TESToTES(executors);//收集所有的人员
			if (executors2.Count > 1)//去掉重复的
				return TaskOrgUtils.DistinctExecutorsByID(executors2);
			return executors2;
		}

		protected void DoUrgerToTask(string expr,Tasks.Task task)
		{
			// Existing urgers are kept; DoUrgerToTask2 below sets urgers regardless.
			if (task.Urgers.Count > 0)
				return;
			List<TaskExecutor> executors = DoCalcExprInExecutors2(expr);
			if (executors == null)
				return;
			task.SetUrgers2(executors);
		}

		protected void DoUrgerToTask2(string expr, Tasks.Task task)
        {
            List<TaskExecutor> executors = DoCalcExprInExecutors2(expr);
            if (executors == null)
                return;
            task.SetUrgers2(executors);
        }

		/// <summary>
		/// 将任务属性集合赋值到任务对象中。
		/// </summary>
		/// <param name="attributes">任务属性集合。</param>
		/// <param name="task">任务对象。</param>
		protected virtual void DoTaskAttributeToTask(Dictionary<string,TaskAttribute> attributes, Tasks.Task task)
		{
			foreach (var a in attributes)
			{
				TaskAttribute a2 = a.Value;
				// Each attribute value is evaluated as a script and stored under the attribute's
				// ID, null results included.
				object obj = RunScript<object>(a2.Value);
				task.SetAttributeObject(a2.ID, obj);
			}
		}

		/// <summary>
		/// 解析日历对象，将内容赋值到任务控制项对象中。
		/// </summary>
		/// <param name="calendar">日历对象。</param>
		/// <param name="item">任务控制项对象。</param>
		protected virtual void DoCalendarToTaskControlItem(Calendar calendar, TaskControlItem item)
		{
			if (!calendar.HaveLimit)
				return;
			// A limit already set on the item, meaning anything other than DateTime.MinValue,
			// takes precedence over the calendar.
			if (item.LimitTime == DateTime.MinValue)//没有在TaskControlItem中主动设置LimitTime
			{
				if (calendar.Limit.Enabled)
					item.LimitTime = RunScript<DateTime>(calendar.Limit.Value);
				else
				{
					// The limit is relative to now; LimitDay 2 and LimitHour 4 give now plus 2
					// days and 4 hours.
					item.LimitTime = DateTime.Now.AddDays(calendar.LimitDay);
					item.LimitTime = item.LimitTime.AddHours(calendar.LimitHour);
				}
			}
		}

		/// <summary>
		/// 解析日历对象，将内容赋值到任务对象中。
		/// </summary>
		/// <param name="calendar">日历对象。</param>
		/// <param name="task">任务对象。</param>
		protected virtual void DoCalendarToTask(Calendar calendar, Tasks.Task task)
		{
			if (!calendar.HaveLimit)
				return;
			// Unlike the control-item version, this always overwrites the task's limit.
			if (calendar.Limit.Enabled)
				task.LimitTime = RunScript<DateTime>(calendar.Limit.Value);
			else
			{
				task.LimitTime = DateTime.Now.AddDays(calendar.LimitDay);
				task.LimitTime = task.LimitTime.AddHours(calendar.LimitHour);
			}
			if (!calendar.HaveWarning)
				return;
			// The warning is the limit minus WarningDay days and WarningHour hours. A limit at
			// 18:00 with 1 day and 2 hours gives 16:00 on the previous day.
			DateTime wd = task.LimitTime.AddDays(calendar.WarningDay * -1);
			wd = wd.AddHours(calendar.WarningHour * -1);
			task.WarningTime = wd;
		}

		protected TaskTips DoTipsToTask3(Expression mode, Tasks.Task task , DateTime sdate , DateTime edate)
		{
			if (string.IsNullOrEmpty(mode.Value))//没有定义过
				return null;
			// Fills TipsMode only when the task has none; every path returns null.
			if (string.IsNullOrEmpty(task.TipsMode))
			{
				task.TipsMode = RunScriptByString(mode);
				return null;
			}
			return null;
		}

		/// <summary>
		/// 处理提示信息对象，将内容赋值到任务应用对象中.
		/// </summary>
		/// <param name="mode">提示工作模式</param>
		/// <param name="task">任务应用对象</param>
		/// <param name="sdate">开始时间</param>
		/// <param name="edate">结束时间</param>
		/// <returns>任务提示对象</returns>
		protected virtual TaskTips DoTipsToTask2(string mode, Tasks.Task task, DateTime sdate, DateTime edate)
		{
			TaskTips tips = new TaskTips(true);
			// The tips are attached to the task before their fields are filled.
			task.AddTips(tips);
			tips.Mode = mode;
			tips.StartTime = sdate;
			tips.EndTime = edate;
			return tips;
		}

		protected virtual TaskTips DoTipsToTask(TipsRule tips, Tasks.Task task , DateTime sdate,DateTime edate)
		{
			if (string.IsNullOrEmpty(tips.Mode.Value))//没有定义过
				return null;
			TaskTips target = new TaskTips(true);
			task.AddTips(target);
			target.StartTime = sdate;
			target.EndTime = edate;
			// The receiver expression is stored as text, not evaluated here.
			target.Receiver = tips.ExecutorExpression;
			target.Topics = RunScript<string>(tips.Topics.GetValue(""));
			// Topics, content and hotkey each fall back to the task's own value when the rule
			// gives an empty one.
			if (string.IsNullOrEmpty(target.Topics))
				target.Topics = task.Topics;
			target.Content = RunScript<string>(tips.Content.GetValue(""));
			if (string.IsNullOrEmpty(target.Content))
				target.Content = task.Content;
			target.Hotkey = DoOperateToString2(tips.Operates);
			if (string.IsNullOrEmpty(target.Hotkey))
				target.Hotkey = task.Hotkey;
			return target;
		}

		protected virtual void DoApplyToChildren(Tasks.Task task, Tasks.Task child)
		{
			child.Topics = task.Topics;
			child.Content = task.Content;
			child.ExecutionMode = task.ExecutionMode;
			child.PreemptMode = task.PreemptMode;
			child.FinishRage = task.FinishRage;
			child.TipsMode = task.TipsMode;
			child.DefaultResult = task.DefaultResult;
			child.DefaultRemark = task.DefaultRemark;
			child.URL = task.URL;
			child.URLContent = task.URLContent;
			child.URLTemplate = task.URLTemplate;
			child.URLTemplateContent = task.URLTemplateContent;
			child.Trigger = task.Trigger;
			child.Hotkey = task.Hotkey;
			child.Temp = task.Temp;
		}

		protected virtual void ApplyToChildren(Tasks.Task task)
		{
			for (int i = 0;i < task.Children.Count;i++)
			{
				Tasks.Task child = task.Children[i];
				// Children with an empty ParentID are skipped and keep their own settings.
				if (string.IsNullOrEmpty(child.ParentID))
					continue;//并行才能统一设置
				DoApplyToChildren(task, child);
			}
		}
        #endregion


        public RuleHandler RuleHandler
        {
            // The cast throws if the inherited handler is not a RuleHandler.
            get { return (RuleHandler)_handler; }
        }
	}
}
