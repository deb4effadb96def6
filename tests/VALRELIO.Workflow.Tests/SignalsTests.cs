/*
 * Tests how signals move through process instances. Throw events start the matching catch events
 * in the same process, in the parent of a sub-process, and in the caller of a called process. A
 * catch event attached to a unit starts when that unit completes. The other tests send named
 * signals straight to an instance or unit instance that Load has rebuilt from a stored task.
 * "prophet" returns a control item, "refresh" re-evaluates rule-driven task fields down into child
 * processes, and "play" reopens finished tasks.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Process.Activities;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Events;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Tasks;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.ProcessRepositoryEngines;
using VALRELIO.Workflow.Tasks;
using Xunit;

namespace VALRELIO.Workflow.Tests
{
    public class SignalsTests
    {
        /// <summary>
        /// Loads the instance of the task's process as a caller does for doing.
        /// </summary>
        private static ProcessInstance Load(VALRELIO.Workflow.Process.Process process, Task task, string doing, bool querying = false)
        {
            // The caller context is set before the task is put in the managed context and before
            // LoadFromTask runs, so loading happens under user u1 and the given action.
            Caller.Begin("u1", doing, querying);
            WorkflowContextManager.ManagedContext.Set("task", task);
            // The instance is bound to the same process object the test edited, so rule changes
            // made after the start are what a later signal sees.
            var pi = new ProcessInstance { Node = process };
            pi.LoadFromTask(task);
            return pi;
        }

        /// <summary>
        /// Adds a catch event for the signal leading to a user task of the user, then to the end.
        /// </summary>
        private static CatchEvent Catcher(VALRELIO.Workflow.Process.Process process, string signal, string user)
        {
            // For user u2 this gives catch event "onu2" and user task "tu2". The assertions look
            // for the "t" + user code.
            var catcher = process.Add(new CatchEvent { Code = "on" + user, Name = "on" + user, Catch = signal });
            var task = process.Add(Caller.UserTask("t" + user, "'" + user + "'"));
            process.Connect(catcher, task);
            // The catch branch ends at the process's existing "end" unit, just like the main line.
            process.Connect(task, process.TryGetUnitByID("end", false));
            return catcher;
        }

        private static List<string> ActiveUnits(ProcessInstance pi)
        {
            // Keeps the order in which Caller.Active returns the tasks, since the tests compare
            // whole arrays.
            return Caller.Active(pi).ConvertAll(t => t.UnitCode);
        }

        [Fact]
        public void AThrowEventStartsTheCatchEventsOfItsSignal()
        {
            var thrower = new ThrowEvent { Code = "throw", Name = "throw" };
            // The signal name is set through the thrower's ThrowSignalHandler after construction,
            // and catchers match on this name.
            thrower.ThrowSignalHandler.Signal.Name = "go";
            var process = Caller.Line("sig", thrower, Caller.UserTask("apply", "'u1'"));
            Catcher(process, "go", "u2");
            // This catcher waits for a different signal, so tu3 must stay absent: only catchers
            // for "go" start.
            Catcher(process, "other", "u3");

            ProcessInstance pi = Caller.Start(process, "u1");

            // tu2 is expected before apply, so the assertion also fixes the order of the listed
            // tasks.
            Assert.Equal(new[] { "tu2", "apply" }, ActiveUnits(pi).ToArray());
        }

        [Fact]
        public void AThrowEventInASubProcessStartsTheCatchEventsOfTheParent()
        {
            var thrower = new ThrowEvent { Code = "throw", Name = "throw" };
            thrower.ThrowSignalHandler.Signal.Name = "go";
            var sub = new SubProcess { Code = "sub", Name = "sub" };
            var inner = sub.Range.Add(Caller.UserTask("inner", "'u2'"));
            // The thrower sits inside the sub-process range between its start and inner, while the
            // catcher is added only to the parent process.
            sub.Range.Connect(sub.Range.Add(new StartEvent { Code = "sstart", Name = "sstart" }), sub.Range.Add(thrower));
            sub.Range.Connect(thrower, inner);
            sub.Range.Connect(inner, sub.Range.Add(new EndEvent { Code = "send", Name = "send" }));
            var process = Caller.Line("parent", sub);
            Catcher(process, "go", "u3");

            ProcessInstance pi = Caller.Start(process, "u1");

            // sub stays active because inner is still waiting. inner is not listed, so this list
            // covers only the parent's own units. tu3 shows the signal reached the parent.
            Assert.Equal(new[] { "sub", "tu3" }, ActiveUnits(pi).ToArray());
        }

        [Fact]
        public void AThrowEventInACalledProcessStartsTheCatchEventsOfTheCaller()
        {
            var thrower = new ThrowEvent { Code = "throw", Name = "throw" };
            thrower.ThrowSignalHandler.Signal.Name = "ping";
            // The called process is deployed before the start so the call activity can resolve
            // 'pinger' from its CalledElement expression.
            ProcessRepositoryEngineFactory.CreateInstance().Deploy(Caller.Line("pinger", thrower, Caller.UserTask("inner", "'u2'")));
            var process = Caller.Line("pinged", new CallActivity { Code = "call", Name = "call", CalledElement = new Expression("'pinger'") });
            Catcher(process, "ping", "u3");

            ProcessInstance pi = Caller.Start(process, "u1", new Dictionary<string, object> { { "data", "7" } });

            Assert.Equal(new[] { "call", "tu3" }, ActiveUnits(pi).ToArray());
        }

        [Fact]
        public void ACatchEventOnCompleteStartsWhenItsUnitCompletes()
        {
            var process = Caller.Line("done", Caller.UserTask("apply", "'u1'"));
            // The catcher waits for the signal "complete" and is attached to apply, so it must not
            // start with the process.
            Catcher(process, "complete", "u2").AttachedTo = process.TryGetUnitByID("apply", false);

            ProcessInstance pi = Caller.Start(process, "u1");
            Assert.Equal(new[] { "apply" }, ActiveUnits(pi).ToArray());

            // Completing apply as u1 starts the attached catcher's branch. The process task stays
            // active because tu2 is still open.
            pi = Caller.Advance(process, Caller.Active(pi)[0], "u1");
            Assert.Equal(new[] { "tu2" }, ActiveUnits(pi).ToArray());
            Assert.True(pi.Task.Active);
        }

        [Fact]
        public void SignalReturnsWhatItsListenersLeftInReturn()
        {
            var process = Caller.Line("prophet", Caller.UserTask("apply", "'u1'"));
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];

            // The instance is reloaded from the apply task itself, which GetUnitInstanceByTask
            // then uses to find apply's unit instance.
            ProcessInstance pi = Load(process, apply, "advanceQuery", true);
            // The unit instance's Signal must return a TaskControlItem for apply. apply must also
            // stay active, so this signal does not advance the task.
            var item = Assert.IsType<TaskControlItem>(pi.GetUnitInstanceByTask(apply).Signal("prophet"));

            Assert.Equal("apply", item.UnitCode);
            Assert.True(apply.Active);
        }

        [Fact]
        public void RefreshTakesTopicsPriorityAttributesUrgersAndLimitFromTheRulesAgain()
        {
            var unit = Caller.UserTask("apply", "'u1'");
            var process = Caller.Line("refresh", unit);
            // The first start rule and the first user rule are edited in place, and a cast fails
            // if either has another type.
            var start = (StartRule)process.StartRuleHandler.Rules[0];
            var rule = (UserRule)unit.UserRuleHandler.Rules[0];
            start.Topics = new MultiLangExpression("'Leave'");
            rule.Topics = new MultiLangExpression("'Apply'");
            rule.UrgerExpression = "'sup1'";
            // At start the original values apply: topics "Apply" and the single urger sup1.
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];
            Assert.Equal("Apply", apply.Topics);
            Assert.Equal("sup1", Assert.Single(apply.Urgers).ID);

            // Every rule-driven field changes after the task exists, so only a re-evaluation on
            // refresh can produce the new values asserted below.
            start.Topics = new MultiLangExpression("'Leave ' + 2");
            // With LimitDay 3 and WarningDay 1, the checks expect LimitTime later than now plus
            // two days and WarningTime exactly one day earlier than LimitTime.
            start.Calendar = new Calendar { HaveLimit = true, LimitDay = 3, HaveWarning = true, WarningDay = 1 };
            rule.Topics = new MultiLangExpression("'Apply ' + 2");
            rule.Priority = new Expression("5");
            // "boss:Boss" yields the urger ID boss, the part before the colon.
            rule.UrgerExpression = "'boss:Boss'";
            rule.TaskAttributes["form"] = new TaskAttribute { ID = "form", Value = "'F2'" };
            // Loaded from the process task, so "refresh" goes to the whole instance and reaches
            // apply through it.
            ProcessInstance pi = Load(process, apply, "refresh");
            pi.Signal("refresh");

            // The process task's topics come from the start rule ('Leave ' + 2 gives "Leave 2"),
            // and apply's topics come from the user rule.
            Assert.Equal("Leave 2", pi.Task.Topics);
            Assert.True(pi.Task.LimitTime > System.DateTime.Now.AddDays(2));
            Assert.Equal(pi.Task.LimitTime.AddDays(-1), pi.Task.WarningTime);
            Assert.Equal("Apply 2", apply.Topics);
            Assert.Equal(5, apply.Priority);
            Assert.Equal("F2", apply.Attributes["form"]);
            Assert.Equal("boss", Assert.Single(apply.Urgers).ID);
        }

        [Fact]
        public void RefreshAlsoReachesTheTasksOfChildProcesses()
        {
            SubProcess sub = SubProcessTests.Sub("sub", "u2");
            var process = Caller.Line("refreshSub", sub);
            Task root = Caller.Start(process, "u1").Task;
            // The path to the inner task runs from the sub unit task, to its first child (the
            // sub-process's own task), to the task with unit code subi.
            Task inner = root.Children.Find(t => t.UnitCode == "sub").Children[0].Children.Find(t => t.UnitCode == "subi");

            var rule = (UserRule)((UserTask)sub.Range.TryGetUnitByID("subi", false)).UserRuleHandler.Rules[0];
            rule.Topics = new MultiLangExpression("'Inner ' + 2");
            // The signal is sent at the root, so the changed inner topics show that refresh
            // travels down into the sub-process.
            Load(process, root, "refresh").Signal("refresh");

            Assert.Equal("Inner 2", inner.Topics);
        }

        [Fact]
        public void PlayAlsoReopensTheSubProcessesThatEndedWithTheProcess()
        {
            var process = Caller.Line("playSub", SubProcessTests.Sub("sub", "u2"));
            Task root = Caller.Start(process, "u1").Task;
            Task subTask = root.Children.Find(t => t.UnitCode == "sub");
            Task inner = subTask.Children[0].Children.Find(t => t.UnitCode == "subi");
            // Completing subi ends the sub-process and then the whole process, as the status check
            // confirms.
            Caller.Advance(process, inner, "u2");
            Assert.Equal(TaskStatus.Finish, root.Status);

            // "play" sent at the root must reopen every level: root, sub unit task, sub-process
            // task and inner task.
            Load(process, root, "play").Signal("play");

            Assert.True(root.Active);
            Assert.True(subTask.Active);
            Assert.True(subTask.Children[0].Active);
            Assert.True(inner.Active);
        }

        [Fact]
        public void PlayReopensTheFinishedTasksOfAFinishedProcess()
        {
            var process = Caller.Line("play", Caller.UserTask("apply", "'u1'"));
            ProcessInstance pi = Caller.Start(process, "u1");
            Task apply = Caller.Active(pi)[0];
            // Completing the only user task finishes the whole process.
            pi = Caller.Advance(process, apply, "u1");
            Assert.Equal(TaskStatus.Finish, pi.Task.Status);

            // Reloaded from the finished process task. "play" must reactivate it and apply, and
            // clear apply's EndTime.
            pi = Load(process, pi.Task, "play");
            pi.Signal("play");

            Assert.True(pi.Task.Active);
            Assert.True(apply.Active);
            Assert.Null(apply.EndTime);
        }
    }
}
