/*
 * Helps the tests drive the workflow library the way a host program does. Begin resets the managed
 * context and stores the keys the engine reads: a runtime engine for the acting user, a task
 * control, doing and querying. Start and Advance call Begin first and then add their own keys, so
 * extra variables must be set after Begin. Line, UserTask, Active and ExecutorIDs build processes
 * and read the resulting task tree.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Events;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Tasks;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.Tests
{
    /// <summary>
    /// Drives the library as a host program does (README, "Caller protocol").
    /// </summary>
    public static class Caller
    {
        public static void Begin(string user, string doing, bool querying = false, TaskControl control = null)
        {
            WorkflowContextManager.Reset();
            IContext root = WorkflowContextManager.ManagedContext;
            root.Set("taskRunTimeEngine", new TaskRunTimeEngine(new TaskExecutor(user, user)));
            root.Set("taskControl", control ?? new TaskControl());
            if (control == null) // no preview: the items of the units that run hang under the control
                root.Set("taskControlItem", root.GetT<TaskControl>("taskControl", false));
            root.Set("doing", doing);
            root.Set("querying", querying);
        }

        public static ProcessInstance Start(VALRELIO.Workflow.Process.Process process, string user, Dictionary<string, object> keys = null)
        {
            Begin(user, "startProcess");
            // Keys become plain context variables that the start can read; for example, days = 5
            // later drives the leave gateway.
            if (keys != null)
                foreach (var pair in keys)
                    WorkflowContextManager.ManagedContext.Set(pair.Key, pair.Value);
            ProcessInstance pi = new ProcessInstance { Node = process };
            pi.Start();
            return pi;
        }

        /// <summary>
        /// Reloads the instance from the task, finishes it as the user and completes its unit.
        /// </summary>
        public static ProcessInstance Advance(VALRELIO.Workflow.Process.Process process, Task task, string user, Dictionary<string, object> keys = null)
        {
            Begin(user, "advance");
            IContext root = WorkflowContextManager.ManagedContext;
            // Both task and currentTask are set to the task being advanced before the instance is
            // reloaded from it.
            root.Set("task", task);
            root.Set("currentTask", task);
            if (keys != null)
                foreach (var pair in keys)
                    root.Set(pair.Key, pair.Value);
            ProcessInstance pi = new ProcessInstance { Node = process };
            pi.LoadFromTask(task);
            UnitInstance ui = pi.GetUnitInstanceByTask(task);
            // The task is finished as the user before Complete is called; without Finish, Complete
            // leaves the task active, as CompletingATaskThatIsStillActiveDoesNothing shows.
            task.Finish(new TaskExecutor(user, user), null);
            ui.Complete();
            return pi;
        }

        /// <summary>
        /// A process with a start event, the given units in a row, and an end event.
        /// </summary>
        public static VALRELIO.Workflow.Process.Process Line(string code, params Unit[] units)
        {
            var process = new VALRELIO.Workflow.Process.Process { Code = code, Name = code, Version = 1 };
            // A single default StartRule is added so the process has a start rule.
            process.StartRuleHandler.Rules.Add(new StartRule());
            Unit prev = process.Add(new StartEvent { Code = "start", Name = "Start" });
            foreach (Unit unit in units)
            {
                process.Add(unit);
                // Each unit is connected from the one before it, so Line("x", a, b) gives start ->
                // a -> b -> end.
                process.Connect(prev, unit);
                prev = unit;
            }
            process.Connect(prev, process.Add(new EndEvent { Code = "end", Name = "End" }));
            return process;
        }

        public static UserTask UserTask(string code, string executors)
        {
            var task = new UserTask { Code = code, Name = code };
            // The executor expression is a quoted string such as 'u1' or 'boss:Boss'. One default
            // AdvanceRule is added so the task can be advanced; tests clear or replace it to
            // provoke failures.
            task.UserRuleHandler.Rules.Add(new UserRule { ExecutorExpression = executors, ExecutorCount = -1 });
            task.AdvanceRuleHandler.Rules.Add(new AdvanceRule());
            return task;
        }

        /// <summary>
        /// The active unit tasks under the process task.
        /// </summary>
        public static List<Task> Active(ProcessInstance pi)
        {
            // Only direct children of the process task are searched, and those without a UnitCode
            // are skipped, so copies nested under a unit task are not returned.
            return pi.Task.Children.FindAll(t => t.Active && !string.IsNullOrEmpty(t.UnitCode));
        }

        public static List<string> ExecutorIDs(Task task)
        {
            var executors = new List<TaskExecutor>();
            task.GetExecutors(executors, null);
            // IDs keep the order in which GetExecutors adds them, and tests compare them as
            // ordered arrays such as { "u4", "u5" }.
            return executors.ConvertAll(e => e.ID);
        }
    }
}
