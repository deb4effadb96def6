/*
 * Base for handlers that act on a node instance; it reads everything it needs from the shared
 * Context. That includes the process and node instances, the task engine, the querying and doing
 * flags, and the task control items. DoExecute asks CanExecute whether the current doing action
 * matches a registered action. InternalExecute then routes to DoQuerying, with optional
 * simulation, or to DoDoing, both supplied by subclasses. Script helpers wrap the node instance's
 * evaluator, with shortcuts for empty or literal values. Task control items are kept under a
 * shared key and a per-node key built from the node's full code.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    using Tasks = VALRELIO.Workflow.Tasks;

	/// <summary>
	/// HandlerInstance。
	/// <para>完成:2015.03.08</para>
	/// </summary>
	public abstract class HandlerInstance : HandlerExecutor
	{
		/// <summary>
		/// 构造HandlerInstance实体。
		/// <para>缺省构造方法。</para>
		/// </summary>
		protected HandlerInstance()
		{
		}
		#region 构造任务活动实例的全局行为
		/// <summary>
		/// 立即执行构造任务活动实例的具体行为。
		/// </summary>
		protected virtual void InternalExecute()
		{
			// Any entry under skip suppresses both querying and doing.
			if (Context.Contains("skip"))
				return;
			if (Querying)
			{
				DoQuerying();
				// Simulation only ever follows querying.
				if (QuerySimulating)
				{//模拟运行 
					DoQuerySimulation();
				}
			}
			else
				DoDoing();
		}
		/// <summary>
		/// 判断是否可以构造。
		/// </summary>
		/// <returns>布尔值。</returns>
		protected virtual bool CanExecute()
		{
			// A handler with no registered actions runs for every operation.
			if (_actions.Count == 0)
				return true;
			for (int i = 0;i < _actions.Count;i++)
			{
				if (SmartDoing(_actions[i]))
					return true;
			}
			return false;
		}
		/// <summary>
		/// 实际执行构造任务活动实例的具体行为。
		/// </summary>
		protected override void DoExecute()
		{
			if (CanExecute())
				InternalExecute();
		}
		protected List<string> _actions = new List<string>();
		#endregion

		#region 规则
		protected virtual bool RunScriptByBool(string script)
		{
			return NodeInstance.RunScriptByBool(script);
		}

		protected T RunScript<T>(string script)
		{
			return NodeInstance.RunScript<T>(script);
		}

		protected bool RunScriptByBool(Expression expr)
		{
			// Empty expressions count as true, and the literals true and false are matched
			// case-insensitively without the script engine. Anything else is evaluated by the node
			// instance.
			if (string.IsNullOrEmpty(expr.Value))
				return true;
			if (expr.Value.ToLower().Equals("true"))
				return true;
			if (expr.Value.ToLower().Equals("false"))
				return false;
			return NodeInstance.RunScriptByBool(expr);
		}

		protected int RunScriptByInt(Expression expr)
		{
			// An empty expression gives 0 without being evaluated.
			if (string.IsNullOrEmpty(expr.Value))
				return 0;
			return NodeInstance.RunScriptByInt(expr);
		}
		#endregion

		protected abstract void DoQuerying();

		protected abstract void DoDoing();

		protected virtual void DoQuerySimulation()
        {
        }

		#region 辅助运算公式
		protected string RunScriptByString(string expr)
		{
			// Null or empty input returns null rather than being evaluated.
			if (string.IsNullOrEmpty(expr))
				return null;
			return NodeInstance.RunScriptByString(expr);
		}
		protected string RunScriptByString(Expression expr)
		{
			return RunScriptByString(expr.Value);
		}
		protected string RunScriptByString(MultiLangExpression expr)
		{
			return RunScriptByString(expr.GetValue(""));
		}
		/// <summary>
		/// 对UI的计算，主要是处理callback参数格式的情况
		/// </summary>
		protected string RunScriptByUI(string expr)
		{
			// Treats a callback-style URL as literal text when it can, and evaluates it as a
			// script otherwise.
			if (string.IsNullOrEmpty(expr))
				return null;
			//去掉严重的callback中的信息
			string url = expr.Replace("'+data" , Task.Data1);
			string unquoted = url.Replace("'", "");
			// Exactly one quote means a literal URL. For example, 'page.aspx?id='+data with Data1
			// of 42 becomes 'page.aspx?id=42 and is returned as page.aspx?id=42. Any other input
			// evaluates the original expression.
			if (url.Length - unquoted.Length == 1)
				return unquoted;
			return RunScriptByString(expr);
		}
		public string RunScriptByUI(Expression expr)
		{
			return RunScriptByUI(expr.Value);
		}
		protected virtual T RunScript<T>(Expression expr)
		{
			return NodeInstance.RunScript<T>(expr);
		}
		#endregion

		#region 属性-公开
		/// <summary>
		/// 是否查询-模拟情景。
		/// </summary>
		public bool QuerySimulating
		{
			get { return Context.GetBool("querySimulating", false, true); }
		}
		/// <summary>
		/// 是否是预判情景。
		/// </summary>
		public bool Querying
		{
			get { return Context.GetBool("querying", false, true); }
		}
		/// <summary>
		/// 是否正在执行某个操作。
		/// </summary>
		/// <param name="action">操作类型。</param>
		/// <returns>布尔值。如果正在执行返回为True否则为False。</returns>
		public bool Doing(string action)
		{
			// Exact comparison with the context's doing value, which is read with an empty
			// default.
			string doing = Context.GetString("doing", "", true);
			return doing.Equals(action);
		}
		/// <summary>
		/// 智能判断是否正在执行某个操作。
		/// </summary>
		/// <param name="action">操作类型。</param>
		/// <returns>布尔值。</returns>
		/// <remarks>
		/// 1、不记录日志；
		/// 2、支持query|do对操作的进行的合并操作；
		/// </remarks>
		public bool SmartDoing(string action)
		{
			// Beyond an exact match, advanceQuery also accepts startProcessQuery and signalQuery,
			// and advance accepts startProcess and signal.
			string doing = Context.GetString("doing", "", true);
			if (doing.Equals(action))
				return true;
			if (action.Equals("advanceQuery"))
				return doing.Equals("startProcessQuery") || doing.Equals("signalQuery");
			if (action.Equals("advance"))
				return doing.Equals("startProcess") || doing.Equals("signal");
			return false;
		}
		#endregion

		#region NodeTaskControlItem
		/// <summary>
		/// 任务控制项。
		/// </summary>
		/// <remarks>手工加入后，NodeTaskControlItem使用手工加入的TCI</remarks>
		public TaskControlItem TaskControlItem
		{
			get { return Context.GetT<TaskControlItem>("taskControlItem" , true); }
			set { DoSetNodeTaskControlItem(value); }
		}
		private void DoSetNodeTaskControlItem(TaskControlItem value)
		{
			// Writes the per-node key and the shared key, so setting either property replaces the
			// shared item.
			string key = string.Format("{0}.tci", NodeInstance.Node.FullCode);
			Context.Set(key, value);
			Context.Set("taskControlItem" , value);
		}
		/// <summary>
		/// Keeps only items whose UnitFCode equals this node's full code. None gives null and one
		/// gives that item. With several, it prefers the first item without a TaskID, else it takes
		/// the first.
		/// </summary>
		private TaskControlItem DoFind(List<TaskControlItem> items)
		{
			List<TaskControlItem> items2 = new List<TaskControlItem>();
			for (int i = 0;i < items.Count;i++)
			{
				if (items[i].UnitFCode.Equals(NodeInstance.Node.FullCode))
					items2.Add(items[i]);
			}
			if (items2.Count == 0)
				return null;
			if (items2.Count == 1)//如果只有一个不管
				return items2[0];
			for (int i = 0;i < items2.Count;i++)
			{
				if (string.IsNullOrEmpty(items2[i].TaskID))//优先选择没有生成任务的
					return items2[i];
			}
			return items2[0];
		}
		/// <summary>
		/// Returns the shared item only if it targets this node and is not the same instance
		/// already stored under the per-node key.
		/// </summary>
		private TaskControlItem DoFind2(string key, TaskControlItem item)
		{
			if (string.IsNullOrEmpty(item.UnitFCode))
				return null;
			if (item.UnitFCode.Equals(NodeInstance.Node.FullCode))
			{
				TaskControlItem item2 = Context.TryGetT<TaskControlItem>(key, true);
				if (item2 == item)
					return null;//只有一个不是自己
				return item;
			}
			return null;
		}
		/// <summary>
		/// Search order: the per-node key, the shared item itself, the shared item's NextItems,
		/// then the per-node key read with the other lookup flag. A hit from this search is stored
		/// under both keys, so reading NodeTaskControlItem can replace TaskControlItem.
		/// </summary>
		private TaskControlItem DoFindNodeTaskControlItem()
		{
			string key = string.Format("{0}.tci", NodeInstance.Node.FullCode);
			TaskControlItem item = Context.TryGetT<TaskControlItem>(key, false);
			if (item == null)
			{
				item = TaskControlItem;//根本没有主动添加的tci
				if (item == null)
					return null;
				TaskControlItem item2 = DoFind2(key, item);//是自己
				if (item2 == null)
					item2 = DoFind(item.NextItems);//查看item中的下TCI集合
				if (item2 == null)//如果没有找到，说明没有主动加
					item2 = Context.TryGetT<TaskControlItem>(key, true); //最后查找是否有DO命令加的
				if (item2 == null)
					return null;
				DoSetNodeTaskControlItem(item2);
				return item2;
			}
			else
				return item;
		}
		/// <summary>
		/// 任务控制项。
		/// </summary>
		/// <remarks>手工加入后，NodeTaskControlItem使用手工加入的TCI</remarks>
		public TaskControlItem NodeTaskControlItem
		{
			get { return DoFindNodeTaskControlItem(); }
			set { DoSetNodeTaskControlItem(value); }
		}
		protected virtual TaskControlItem DoCreateNodeTaskControlItem()
		{
			TaskControlItem item = new TaskControlItem();
			item.UnitName = NodeInstance.Node.Name;
			item.UnitCode = NodeInstance.Node.Code;
			item.ProcessName = NodeInstance.Process.Name;
			item.ProcessCode = NodeInstance.Node.Process.Code;
			item.ProcessVersion = NodeInstance.Process.Version;
			return item;
		}
		public TaskControlItem CreateNodeTaskControlItem()
		{
			TaskControlItem item = DoCreateNodeTaskControlItem();
			// The required selection count comes from the node instance's output rule.
			item.MustSelectCount = NodeInstance.OutputMustSelectCount;
			// The previous item must be captured here, before the next line's setter replaces the
			// shared TaskControlItem.
			item.SetPrevItem(TaskControlItem);
			NodeTaskControlItem = item;//直接加入，不合并，先生成子任务，再决定每一个任务的配置
			return item;
		}
		#endregion

		#region Instance
		public ProcessInstance ProcessInstance
		{
			get { return Context.GetT<ProcessInstance>("processInstance", true); }
		}
		public NodeInstance NodeInstance
		{
			get { return Context.GetT<NodeInstance>("nodeInstance", true); }
		}
		#endregion

		#region Task
		/// <summary>
		/// 任务运行时引擎。
		/// </summary>
		public ITaskRunTimeEngine TaskRunTimeEngine
		{
			get { return Context.GetT<ITaskRunTimeEngine>("taskRunTimeEngine" , true); }
		}
		public Tasks.Task Task
		{
			get
			{
				// Nodes that do not carry a task raise NODE_NOT_TASK.
				if (NodeInstance is ITaskSupport)
					return ((ITaskSupport)NodeInstance).Task;
				throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NODE_NOT_TASK, new object[]{NodeInstance.Node.Name});
			}
		}
		public UnitInstance UnitInstance
		{
			get
			{
				// A missing node instance and a node that is not a UnitInstance raise different
				// errors.
				NodeInstance node = NodeInstance;
				if (node == null)
					throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NULL_HANDLER_NODE_INSTANCE, new object[]{GetType().ToString()});
				if (node is UnitInstance)
					return (UnitInstance)node;
				throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.UNKNOW_HANDLER_NODE_INSTANCE, new object[]{GetType().ToString() , node.GetType().ToString()});
			}
		}
        /// <summary>
        /// 是否使用系统保存的任务
        /// </summary>
        public bool HaveTaskControl
        {
            // Uses TryGetT, so a missing entry gives false.
            get { return Context.TryGetT<TaskControl>("taskControl", true) != null; }
        }
        public TaskControl TaskControl
        {
            get
            {
                return Context.GetT<TaskControl>("taskControl", true);
            }
        }
        #endregion
    }
}
