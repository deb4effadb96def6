/*
 * Builds a small leave-request process definition in code, deploys it, and drives one instance to
 * its end from the console, printing the task tree after each step. Main takes the number of days
 * from the first argument and starts the instance. It then repeatedly picks an open unit task,
 * loads a fresh ProcessInstance from that task, and finishes it as the task's first executor.
 * Before each engine call, Begin resets this thread's workflow context and fills in the caller
 * entries. Process variables are set on the context only after Begin, because the reset discards
 * anything set earlier.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Events;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Tasks;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.ProcessRepositoryEngines;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;

namespace LeaveRequest
{
    /// <summary>
    /// A leave request: start -> apply -> gateway on days > 3 -> manager approval, or straight to the end.
    /// Usage: dotnet run --project examples/LeaveRequest -- [days]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs until the root flow task is no longer active; each pass through the loop finishes
        /// exactly one unit task.
        /// </summary>
        public static void Main(string[] args)
        {
            // With no argument, days is 2, so the gateway takes the "days <= 3" flow straight to
            // the end. "5" adds the manager approval step. A non-numeric argument makes int.Parse
            // throw before anything is deployed.
            int days = args.Length > 0 ? int.Parse(args[0]) : 2;

            // Deploys the definition first, so the lookup on the next line finds it under the code
            // "leave" set in BuildProcess.
            ProcessRepositoryEngineFactory.CreateInstance().Deploy(BuildProcess());
            Process process = ProcessContextManager.GetProcess("leave", 0);

            // Ann starts the process; "days" is a field of her form, kept as a process variable.
            Begin("ann", "startProcess");
            // Must follow Begin, since Begin replaces the root context; the start rule's topic and
            // the gateway conditions read "days" from here.
            WorkflowContextManager.ManagedContext.Set("days", days);
            WorkflowContextManager.ManagedContext.Set("data", "1001");
            // Start creates the root flow task as pi.Task, with one child task per reached unit.
            ProcessInstance pi = new ProcessInstance { Node = process };
            pi.Start();
            Print("after start", pi.Task);

            // Each open task is finished by the user it is assigned to, until the process ends.
            while (pi.Task.Active)
            {
                // Skips children without a unit code; Print shows such tasks as "process".
                Task task = pi.Task.Children.Find(t => t.Active && !string.IsNullOrEmpty(t.UnitCode));
                List<TaskExecutor> executors = new List<TaskExecutor>();
                // Collects the task's executors into the list; only the first one is used below.
                task.GetExecutors(executors, null);
                string user = executors[0].ID;

                // A new context per step, as in a separate host call: this user is now the current
                // executor, and the action is "advance".
                Begin(user, "advance");
                WorkflowContextManager.ManagedContext.Set("task", task);
                // A new instance rebuilt from the task rather than reusing the previous one, as a
                // host handling an independent request would.
                pi = new ProcessInstance { Node = process };
                pi.LoadFromTask(task);
                UnitInstance ui = pi.GetUnitInstanceByTask(task);
                // The task is finished for its executor before its unit instance is completed.
                // Only then is pi.Task re-read for the loop test and the printout.
                task.Finish(executors[0], null);
                ui.Complete();
                Print(string.Format("after {0} finished '{1}'", user, task.UnitName), pi.Task);
            }
        }

        /// <summary>
        /// Process layout: start -&gt; apply -&gt; gateway -&gt; (manager -&gt;) end. The gateway's
        /// two outgoing flows carry complementary conditions.
        /// </summary>
        private static Process BuildProcess()
        {
            Process process = new Process { Code = "leave", Name = "Leave request", Version = 1 };
            process.Properties.Add(new Property { ID = "days", Name = "Days", Type = "int", IsInput = true });
            // The topic is an expression over the "days" variable; with days = 5 it gives "Leave
            // of 5 days".
            process.StartRuleHandler.Rules.Add(new StartRule { Topics = new MultiLangExpression("'Leave of ' + days + ' days'") });

            StartEvent start = process.Add(new StartEvent { Code = "start", Name = "Start" });
            UserTask apply = process.Add(UserTask("apply", "Apply", "getcurrentuser()"));
            ExclusiveGateway gateway = process.Add(new ExclusiveGateway { Code = "days", Name = "More than 3 days?" });
            UserTask manager = process.Add(UserTask("manager", "Manager approval", "'bob:Bob'"));
            EndEvent end = process.Add(new EndEvent { Code = "end", Name = "End" });

            process.Connect(start, apply);
            process.Connect(apply, gateway);
            // For any integer, exactly one of these two conditions holds. For example, 3 takes the
            // flow to end and 4 takes the flow to manager.
            process.Connect(gateway, manager, "days > 3");
            process.Connect(gateway, end, "days <= 3");
            process.Connect(manager, end);
            return process;
        }

        /// <summary>
        /// Creates a user task whose executors come from one user rule's expression, plus one
        /// default advance rule.
        /// </summary>
        private static UserTask UserTask(string code, string name, string executors)
        {
            UserTask task = new UserTask { Code = code, Name = name };
            task.UserRuleHandler.Rules.Add(new UserRule { ExecutorExpression = executors, ExecutorCount = -1 });
            task.AdvanceRuleHandler.Rules.Add(new AdvanceRule());
            return task;
        }

        /// <summary>
        /// What a host program puts on the context before each call (README, "Caller protocol").
        /// </summary>
        private static void Begin(string user, string doing)
        {
            // Discards every entry left by the previous step, including variables such as "days"
            // and "task".
            WorkflowContextManager.Reset();
            IContext root = WorkflowContextManager.ManagedContext;
            // The engine acts as the given user, with the same string used for both arguments of
            // TaskExecutor.
            root.Set("taskRunTimeEngine", new TaskRunTimeEngine(new TaskExecutor(user, user)));
            TaskControl control = new TaskControl();
            // The same TaskControl object is stored under both keys.
            root.Set("taskControl", control);
            root.Set("taskControlItem", control);
            // Names the action being performed: "startProcess" or "advance" in this program.
            root.Set("doing", doing);
            root.Set("querying", false);
        }

        /// <summary>
        /// Prints the title line, then the whole task tree from flow downward.
        /// </summary>
        private static void Print(string title, Task flow)
        {
            Console.WriteLine("== " + title);
            Print(flow, "");
        }

        /// <summary>
        /// Recursive: each level is indented two more spaces. A null UnitCode prints as "process",
        /// and executor IDs are comma-joined.
        /// </summary>
        private static void Print(Task task, string indent)
        {
            List<TaskExecutor> executors = new List<TaskExecutor>();
            task.GetExecutors(executors, null);
            Console.WriteLine("{0}{1} [{2}] {3} {4}", indent, task.Topics, task.UnitCode ?? "process", task.Status,
                string.Join(",", executors.ConvertAll(e => e.ID)));
            foreach (Task child in task.Children)
                Print(child, indent + "  ");
        }
    }
}
