/*
 * Holds the execution logic shared by unit instances. Each instance owns a task: it copies unit
 * and process details onto the task at init, evaluates property scripts into task variables, and
 * consumes its incoming token at start. On completion it finishes the task and sends new tokens
 * down outgoing flows, to named nodes or to given node instances. Subclasses define the set of
 * parallel branches, which this class cancels or joins by consuming their pending tokens. Targets
 * and flags arrive through the NodeInstanceAction passed to each step.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Scripts;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.ProcessInstances
{
    /// <summary>
    /// 单元执行实例
    /// </summary>
    public abstract class UnitInstance : NodeInstance, ITaskSupport
    {
        /// <summary>
        /// 返回ID，供任务生成使用
        /// </summary>
        /// <returns>ID</returns>
        protected override string DoGetID()
        {
            // The instance takes its task's ID, which is why GetActiveNextUnitInstances can look
            // instances up by task ID.
            return this.Task.ID;
        }

        #region Start

        /// <summary>
        /// 实际执行节点开始
        /// </summary>
        /// <param name="action">实例动作</param>
        protected override void DoStart(NodeInstanceAction action)
        {
            // The incoming token is consumed by this task before any join or cancel, so it is not
            // left pending; a null token is skipped.
            TaskToken token = action.Token;

            //启动交换后，消费Token
            var sameTokens = new List<TaskToken>();
            for (int i = 0; i < sameTokens.Count; i++)
            {
                token = sameTokens[i];
                token.Consume(this.Task);
            }
            if (token != null)
                token.Consume(this.Task);

            // Both context flags default to false. If both are set, cancelParallel only repeats
            // the cancel step that JoinParallel already performed.
            bool joinParallel = action.Context.GetBool("joinParallel", false, false);
            if (joinParallel)
                this.JoinParallel();

            bool cancelParallel = action.Context.GetBool("cancelParallel", false, false);
            if (cancelParallel)
                this.CancelParallel();

            // The base start runs last, after the token and parallel handling.
            base.DoStart(action);
        }

        /// <summary>
        /// 初始化流程变量
        /// </summary>
        /// <param name="task">任务</param>
        protected virtual void DoInitVariable(Task task)
        {
            // Each property not marked output and not already on the task is resolved by running
            // its ID as a script, and then its Value as a script if that gave null. A null result
            // throws INPUT_VARIABLE_EMPTY for input properties and is skipped otherwise. A value
            // is stored as text in a new variable bound to the given task.
            for (int i = 0; i < this.Node.Properties.Count; i++)
            {
                Property p = this.Node.Properties[i];
                if (p.IsOutput) continue;
                if (this.Task.FindVariableByName(p.ID) != null) continue;

                object value = this.RunScript<object>(p.ID);
                if (value == null)
                    value = this.RunScript<object>(p.Value);

                if (value == null)
                {
                    if (p.IsInput)
                        throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.INPUT_VARIABLE_EMPTY, new object[] { this.Node.Name, p.Name });
                    else
                        continue;
                }
                TaskVariable v = new TaskVariable(true);
                v.Name = p.ID;
                v.Type = p.Type;
                v.Value = value.ToString();
                v.Task = task;
            }
        }

        /// <summary>
        /// 设置任务输出数据
        /// </summary>
        /// <param name="token">任务令牌</param>
        protected virtual void DoOutputVariable(TaskToken token)
        {
            // Mirrors DoInitVariable for outgoing data. Input properties are skipped, a null
            // result throws OUTPUT_VARIABLE_EMPTY only for output properties, and each value is
            // added to the token as text.
            for (int i = 0; i < this.Node.Properties.Count; i++)
            {
                Property p = this.Node.Properties[i];
                if (p.IsInput) continue;
                // A property already present as a task variable is not evaluated again.
                if (this.Task.FindVariableByName(p.ID) != null) continue;

                object value = this.RunScript<object>(p.ID);
                if (value == null)
                    value = this.RunScript<object>(p.Value);

                if (value == null)
                {
                    if (p.IsOutput)
                        throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.OUTPUT_VARIABLE_EMPTY, new object[] { this.Node.Name, p.Name });
                    else
                        continue;
                }

                TaskVariable v = new TaskVariable(true);
                v.Name = p.ID;
                v.Type = p.Type;
                v.Value = value.ToString();
                token.AddVariable(v);
            }
        }

        /// <summary>
        /// 初始化任务
        /// </summary>
        protected virtual void DoInitTask()
        {
            // Copies process and unit identity onto the task and marks it as a ready activity
            // task.
            this.Task.Topics = this.Unit.Name;
            this.Task.ProcessCode = this.Unit.Process.Code;
            this.Task.ProcessVersion = this.Unit.Process.Version;
            this.Task.ProcessName = this.Unit.Process.Name;
            this.Task.UnitCode = this.Unit.Code;
            this.Task.UnitName = this.Unit.Name;
            this.Task.UnitType = this.Unit.ActivityCode;
            // Requires Task.Parent to be set; a null parent throws here.
            this.Task.Type = this.Task.Parent.Type;

            this.Task.Kind = TaskKind.ACTIVITY;
            this.Task.Status = TaskStatus.READY;

            // Variables are evaluated only after the task fields are set.
            this.DoInitVariable(this.Task);
        }

        /// <summary>
        /// 初始化节点实例
        /// </summary>
        /// <param name="action">实例动作</param>
        protected override void DoInit(NodeInstanceAction action)
        {
            // Base initialisation runs before the task is set up.
            base.DoInit(action);
            this.DoInitTask();
        }

        #endregion

        #region Complete

        /// <summary>
        /// 创建任务令牌
        /// </summary>
        /// <param name="flow">顺序流</param>
        /// <returns>任务令牌</returns>
        protected virtual TaskToken DoCreateToken(SequenceFlow flow)
        {
            // FromTask ties the token to this task; JoinParallel relies on it to map tokens back
            // to the instances they came from.
            TaskToken token = this.ProcessInstance.CreateToken(flow);
            token.FromTask = this.Task;

            // Output variables are evaluated again for each token created, so each outgoing flow
            // gets its own copies.
            this.DoOutputVariable(token);

            return token;
        }

        /// <summary>
        /// 根据指定顺序流，启动后续
        /// </summary>
        /// <param name="flow">顺序流</param>
        private void DoStartByFlow(SequenceFlow flow)
        {
            // Always turns off auto-completion on the transition and uses ReallyStart, unlike
            // DoCompleteByFlow, where the caller chooses both.
            TransitionInstance ti = this.ProcessInstance.CreateTransitionInstance(flow);
            ti.AutoComplete = false;
            var nextToken = this.DoCreateToken(flow);
            ti.ReallyStart(nextToken);
        }

        /// <summary>
        /// 发布数据
        /// </summary>
        /// <param name="flows">顺序流列表</param>
        private void DoFillToken(List<SequenceFlow> flows)
        {
            for (int i = 0; i < flows.Count; i++)
            {
                SequenceFlow flow = flows[i];
                this.DoStartByFlow(flow);
            }
        }

        /// <summary>
        /// 根据指定顺序流，完成后续
        /// </summary>
        /// <param name="flow">顺序流</param>
        /// <param name="reallyStart">真启动</param>
        /// <param name="goon">自动执行</param>
        private void DoCompleteByFlow(SequenceFlow flow, bool reallyStart = true, bool goon = true)
        {
            // goon becomes the transition's AutoComplete, and reallyStart picks ReallyStart over
            // Start.
            TransitionInstance ti = this.ProcessInstance.CreateTransitionInstance(flow);
            ti.AutoComplete = goon;
            var nextToken = this.DoCreateToken(flow);

            if (reallyStart)
                ti.ReallyStart(nextToken);
            else
                ti.Start(nextToken);
        }

        /// <summary>
        /// Returns the flows ordered from highest to lowest Priority; on a tie the later flow goes
        /// first. Example: priorities [2a, 5, 2b] become [5, 2b, 2a]. Needs at least one flow,
        /// since flows[0] is read unconditionally.
        /// </summary>
        private List<SequenceFlow> DoSortFlows(List<SequenceFlow> flows)
        {
            List<SequenceFlow> result = new List<SequenceFlow>();

            //static insertion sort
            result.Add(flows[0]);
            for (int i = 1; i < flows.Count; i++)
            {
                SequenceFlow sf = flows[i];
                if (sf.Priority >= result[0].Priority)
                    result.Insert(0, sf);
                else
                {
                    for (int j = 1; j < result.Count; j++)
                        if (sf.Priority >= result[j].Priority)
                        {
                            result.Insert(j, sf);
                            break;
                        }

                    // A flow whose priority is below every flow already placed was not inserted in
                    // the loop and is appended at the end.
                    if (!result.Contains(sf))
                        result.Add(sf);
                }
            }

            return result;
        }

        /// <summary>
        /// 根据顺序流继续执行
        /// </summary>
        /// <param name="to">to节点</param>
        /// <param name="goon">是否继续，系统自动执行下一步操作</param>
        protected virtual void DoOutputByFlows(List<Node> to = null, bool goon = true)
        {
            // Sorting is skipped for zero or one flow, which also keeps DoSortFlows from reading
            // an empty list.
            List<SequenceFlow> flows;
            if (this.Unit.OutputFlows.Count > 1)
                flows = this.DoSortFlows(this.Unit.OutputFlows);
            else
                flows = this.Unit.OutputFlows;

            for (int i = 0; i < flows.Count; i++)
            {
                SequenceFlow flow = flows[i];
                // With no target list, every output flow is taken with Start. Otherwise a flow
                // named directly is taken with Start, and a flow whose target node is named is
                // taken with ReallyStart. Each match is removed from to, and unmatched flows are
                // not taken.
                if (to == null)
                    this.DoCompleteByFlow(flow, false, goon);
                else if (to.Contains(flow))
                {
                    to.Remove(flow);
                    this.DoCompleteByFlow(flow, false, goon);
                }
                else if (to.Contains(flow.Target))
                {
                    to.Remove(flow.Target);
                    this.DoCompleteByFlow(flow, true, goon);
                }
            }
        }

        /// <summary>
        /// For each remaining node that is a Unit, starts a fresh unit instance with a flowless
        /// token from this task. Other nodes are ignored, and a null list does nothing.
        /// </summary>
        protected void DoOutputByTo(List<Node> to)
        {
            if (to == null) return;

            for (int i = 0; i < to.Count; i++)
            {
                Node n = to[i];
                if (n is Unit)
                {
                    Unit u = (Unit)n;
                    UnitInstance ui = this.ProcessInstance.CreateUnitInstance(u, null);
                    TaskToken t = this.ProcessInstance.CreateToken(null);
                    t.FromTask = this.Task;
                    ui.ReallyStart(t);
                }
            }
        }

        /// <summary>
        /// 根据节点执行
        /// </summary>
        /// <param name="to">节点列表</param>
        private void DoOutputByNIs(List<NodeInstance> to)
        {
            // Starts each given node instance with a new flowless token whose origin is this task.
            for (int i = 0; i < to.Count; i++)
            {
                NodeInstance ni = to[i];
                TaskToken token = this.ProcessInstance.CreateToken(null);
                token.FromTask = this.Task;
                ni.ReallyStart(token);
            }
        }

        /// <summary>
        /// Finishes the task with its executor only while it is active; the check lets both
        /// DoComplete and DoAutoComplete call it.
        /// </summary>
        private void DoAutoCompleteTask()
        {
            if (Task.Active)
                Task.AutoFinish(Task.GetExecutor(), null);
        }

        /// <summary>
        /// 执行自动完成
        /// </summary>
        /// <param name="action">实例动作</param>
        protected override void DoAutoComplete(NodeInstanceAction action)
        {
            // The task is finished before the base auto-complete step runs.
            this.DoAutoCompleteTask();
            base.DoAutoComplete(action);
        }

        /// <summary>
        /// 执行完成
        /// </summary>
        /// <param name="action">实例动作</param>
        protected override void DoComplete(NodeInstanceAction action)
        {
            // Same order as DoAutoComplete: the task first, then the base step.
            this.DoAutoCompleteTask();
            base.DoComplete(action);
        }

        protected override void DoAfterComplete(NodeInstanceAction action)
        {
            // If the task is still active and there are no explicit targets, nothing leaves this
            // node. With no targets, every output flow is followed. An empty target list ends the
            // method and also skips ToNodeInstances and OutNodes.
            List<Node> to = action.ToNodes;
            if (this.Active && to == null)
                return;

            if (to == null)
                this.DoOutputByFlows();
            else
            {
                if (to.Count == 0)
                    return;

                // Working on a copy keeps action.ToNodes intact while DoOutputByFlows removes
                // matched entries; whatever is left goes to DoOutputByTo. Example: for targets [X,
                // Y], where one flow ends at X and no flow leads to Y, X is started through its
                // flow and Y through a new unit instance.
                List<Node> tos = new List<Node>();
                tos.AddRange(to);
                this.DoOutputByFlows(tos);
                this.DoOutputByTo(tos);
            }

            List<NodeInstance> nis = action.ToNodeInstances;
            if (nis != null)
                this.DoOutputByNIs(nis);

            to = action.OutNodes;
            if (to != null)
            {
                if (to.Count == 0) return;
                // OutNodes are followed with goon false, so their transitions do not
                // auto-complete, and this list is modified in place.
                this.DoOutputByFlows(to, false);
            }
        }

        public override bool CanComplete()
        {
            // Completion is allowed only once the task is no longer active.
            return !this.Task.Active;
        }

        /// <summary>
        /// Finishes a still-active task, then runs DoComplete and DoAfterComplete directly with the
        /// given action.
        /// </summary>
        public void ReallyComplete2(NodeInstanceAction action)
        {
            if (this.Task.Active)
                this.DoAutoCompleteTask();
            this.DoComplete(action);
            this.DoAfterComplete(action);
        }

        #endregion

        #region Properties
        /// <summary>
        /// 获取当前的单元
        /// </summary>
        public Unit Unit { get { return this._node == null ? null : (Unit)this._node; } }

        /// <summary>
        /// Fallback task created with each instance and used until a task is assigned.
        /// </summary>
        private Task _privateTask = new Task(true);
        private Task _task = null;
        /// <summary>
        /// 获取或设置当前任务
        /// </summary>
        public Task Task
        {
            // Assigning null brings back the fallback, so this property never returns null.
            get { return this._task == null ? this._privateTask : this._task; }
            set { this._task = value; }
        }

        /// <summary>
        /// 是否激活
        /// </summary>
        public bool Active { get { return this.Task.Active; } }

        /// <summary>
        /// The base version reports no parallel branches; subclasses define which instances count
        /// as parallel.
        /// </summary>
        protected virtual List<UnitInstance> GetParallelUnitInstances(bool active = true)
        {
            return new List<UnitInstance>();
        }

        /// <summary>
        /// 没有并行，一般和JoinType=Mutex配合使用，这样就可以实现并行后的“或”合并
        /// </summary>
        public bool ParallelInActive
        {
            get
            {
                // True when no other parallel instance is active, including when there are none.
                for (int i = 0; i < this.ParallelUnitInstances.Count; i++)
                {
                    UnitInstance ui = this.ParallelUnitInstances[i];
                    if (ui.Active && ui != this)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Filled on first access with all parallel instances regardless of state and never
        /// refreshed; activity is checked at each use.
        /// </summary>
        private List<UnitInstance> _parallelUnitInstances = null;
        /// <summary>
        /// 获取并行任务情况
        /// </summary>
        public List<UnitInstance> ParallelUnitInstances
        {
            get
            {
                if (this._parallelUnitInstances == null)
                    this._parallelUnitInstances = this.GetParallelUnitInstances(false);
                return this._parallelUnitInstances;
            }
        }

        public void CancelParallel()
        {
            // Cancels, through the task runtime engine, each cached parallel instance whose task
            // is still active.
            for (int i = 0; i < this.ParallelUnitInstances.Count; i++)
                if (this.ParallelUnitInstances[i].Active)
                {
                    TaskContextManager.TaskRunTimeEngine().Cancel(this.ParallelUnitInstances[i].Task);
                }
        }

        public void JoinParallel()
        {
            // Cancels the branches first, then consumes by this task every active process token
            // whose source instance is one of them, so those branches leave no active token
            // behind.
            this.CancelParallel();

            for (int i = 0; i < this.ProcessInstance.Task.Tokens.Count; i++)
            {
                TaskToken tt = this.ProcessInstance.Task.Tokens[i];
                if (tt.Active)
                {
                    UnitInstance ui = this.ProcessInstance.GetUnitInstanceByTask(tt.FromTask);
                    if (this.ParallelUnitInstances.Contains(ui))
                        tt.Consume(this.Task);
                }
            }
        }

        /// <summary>
        /// 获取激活的下一步的任务
        /// </summary>
        /// <returns>下一步的节点实例列表</returns>
        public List<NodeInstance> GetActiveNextUnitInstances()
        {
            List<NodeInstance> result = new List<NodeInstance>();
            List<Task> tasks = new List<Task>();
            // Each next task is mapped to its instance by task ID, matching DoGetID.
            this.Task.GetActiveNextTasks2(tasks);
            for (int i = 0; i < tasks.Count; i++)
            {
                Task t = tasks[i];
                NodeInstance ni = this.ProcessInstance.TryGetNodeInstanceByID<NodeInstance>(t.ID, true);
                result.Add((UnitInstance)ni);
            }
            return result;
        }
        #endregion

        protected UnitInstance()
        {
        }
    }
}
