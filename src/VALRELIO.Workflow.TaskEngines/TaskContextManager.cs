/*
 * Static helpers that read the task engine, the current executor, the node task and the task
 * control item from WorkflowContextManager's current context, each under a fixed key. Executor,
 * GetCurrentUser and GetCurrentUserFID build on one another, so each falls back to null, an empty
 * list or an empty string when no engine is on the context.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines
{
    /// <summary>
    /// Reads the task side of the current context.
    /// </summary>
    public class TaskContextManager
    {
        private static IContext Current
        {
            // Read on every call, so each helper sees the context that is current at that moment.
            get { return WorkflowContextManager.ManagedContext.CurrentContext; }
        }

        /// <summary>
        /// The engine the caller put on the context ("taskRunTimeEngine").
        /// </summary>
        public static ITaskRunTimeEngine TaskRunTimeEngine()
        {
            return Current.GetT<ITaskRunTimeEngine>("taskRunTimeEngine", true);
        }

        /// <summary>
        /// The current user: the engine's executor, or null.
        /// </summary>
        public static TaskExecutor Executor()
        {
            ITaskRunTimeEngine engine = Current.TryGetT<ITaskRunTimeEngine>("taskRunTimeEngine", true);
            return engine == null ? null : engine.Executor;
        }

        public static List<TaskExecutor> GetCurrentUser()
        {
            List<TaskExecutor> result = new List<TaskExecutor>();
            TaskExecutor executor = Executor();
            if (executor != null)
                result.Add(executor.Clone());
            return result;
        }

        public static string GetCurrentUserFID()
        {
            TaskExecutor executor = Executor();
            // A null executor and a null ID both give an empty string, never null.
            return executor == null || executor.ID == null ? "" : executor.ID;
        }

        public static Task TryGetNodeTask()
        {
            return Current.TryGetT<Task>("nodeTask", true);
        }

        public static TaskControlItem TryGetTaskControlItem()
        {
            return Current.TryGetT<TaskControlItem>("taskControlItem", true);
        }
    }
}
