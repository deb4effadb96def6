/*
 * The helpers build a preview in two steps. PreviewAdvance finishes a copy of a task's graph
 * inside an "advanceQuery" run, and PreviewNext starts a single unit after a given item, so the
 * items pile up in the TaskControl tree. Hand-back tests then edit selections and executors in
 * that tree and begin a real "advance" or "startProcess" run with it, checking that the resulting
 * tasks follow the edits. Predefined executors chosen in a preview end up as Prophets on a task
 * and are used later when their unit is reached. ExecutorsOf and Tree turn items into strings for
 * asserts and for the test output.
 */
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;
using Xunit;
using Xunit.Abstractions;

namespace VALRELIO.Workflow.Tests
{
    using Process = VALRELIO.Workflow.Process.Process;

    // A preview fills the TaskControl tree and changes no task; the tree handed back drives the doing run.
    public class PreviewTests
    {
        /// <summary>
        /// Receives the tree dumps so a failing test shows the whole preview.
        /// </summary>
        private readonly ITestOutputHelper _out;
        public PreviewTests(ITestOutputHelper output) { _out = output; }

        // Previews the advance of task on a copy of its graph (the query handlers want the unit's task finished);
        // control is the task's item. Returns the copy's process instance.
        private static ProcessInstance PreviewAdvance(Process process, Task task, TaskControl control)
        {
            Caller.Begin("u1", "advanceQuery", true, control);
            Task copy = task.CopyGraph();
            // Fills control from the copy before the run, so the tree's root carries the task's
            // own unit, asserted below as "apply".
            TaskContextManager.TaskRunTimeEngine().TaskToTaskControlItem(copy, control);
            WorkflowContextManager.ManagedContext.Set("taskControlItem", control);
            var pi = new ProcessInstance { Node = process };
            pi.LoadFromTask(copy);
            copy.Finish(new TaskExecutor("u1"), null);
            pi.GetUnitInstanceByTask(copy).Complete();
            return pi;
        }

        // Previews the start of unit after item (its task in pi): returns the unit's item, hung under item.
        private static TaskControlItem PreviewNext(ProcessInstance pi, TaskControlItem item, string unit)
        {
            WorkflowContextManager.ManagedContext.Set("taskControlItem", item);
            UnitInstance ui = pi.CreateUnitInstance(pi.Process.TryGetUnitByID(unit, false));
            // Links the new unit's task to the latest task of item's unit, excluding the new task
            // itself, which would otherwise match when item belongs to the same unit.
            ui.Task.AddPrevTask(pi.Task.Children.FindLast(t => t.UnitFCode == item.UnitFCode && t != ui.Task));
            ui.Start();
            // Returns null if starting the unit added no item for it under item.
            return item.NextItems.Find(i => i.UnitCode == unit);
        }

        private static string ExecutorsOf(TaskControlItem item)
        {
            // One token per executor: "*" for selected and "^" for controller, so "u2* u3^ u4"
            // means u2 is chosen, u3 controls and u4 is only offered.
            return string.Join(" ", item.Executors.ConvertAll(e => e.ID + (e.Selected ? "*" : "") + (e.Controller ? "^" : "")));
        }

        private static string Tree(TaskControlItem item, string indent = "")
        {
            string s = indent + item.UnitCode + " " + item.Topics + " [" + ExecutorsOf(item) + "]\n";
            item.NextItems.ForEach(n => s += Tree(n, indent + "  "));
            // Predefined items are nested under their owner with a "predefined:" prefix.
            item.Predefineds.ForEach(n => s += Tree(n, indent + "  predefined: "));
            return s;
        }

        private static UserRule Rule(Process process, string unit)
        {
            // Works for any unit whose rule handler holds a UserRule first.
            return (UserRule)((ITaskRuleSupport)process.TryGetUnitByID(unit, false)).GetTaskRuleHandler().Rules[0];
        }

        private static Process ApplyReview()
        {
            return Caller.Line("leave", Caller.UserTask("apply", "'u1:Ann'"), Caller.UserTask("review", "'u2:Bob,u3:Cid'"));
        }

        [Fact]
        public void APreviewFillsTheTreeAndChangesNoTask()
        {
            var process = ApplyReview();
            var rule = Rule(process, "review");
            // With ExecutorCount 1 only the first listed executor, u2, comes back selected; the
            // range adds u4 unselected and the controller expression flags u3.
            rule.ExecutorCount = 1;
            rule.ExecutorRangeExpression = "'u4:Dan'";
            rule.ControllerExpression = "'u3'";
            rule.UrgerExpression = "'boss'";
            ProcessInstance pi = Caller.Start(process, "u1");
            Task apply = Assert.Single(Caller.Active(pi));
            // Snapshots the real statuses so the assert after the preview shows the preview
            // changed none of them.
            var states = pi.Task.Children.ConvertAll(t => t.Status);

            var control = new TaskControl();
            TaskControlItem review = PreviewNext(PreviewAdvance(process, apply, control), control, "review");
            _out.WriteLine(Tree(control));

            Assert.Equal(states, pi.Task.Children.ConvertAll(t => t.Status));
            Assert.Equal("apply", control.UnitCode);
            Assert.Same(review, Assert.Single(control.NextItems));
            Assert.False(string.IsNullOrEmpty(review.Topics));
            Assert.Equal("u2* u3^ u4", ExecutorsOf(review));
            Assert.Equal("boss", Assert.Single(review.Urgers).ID);
        }

        [Fact]
        public void PredefinedExecutorsChosenInAnAdvancePreviewGoToTheirUnitLater()
        {
            var apply = Caller.UserTask("apply", "'u1'");
            var review = Caller.UserTask("review", "'u2:Bob,u3:Cid'");
            // Apply's advance predefines review's executors even though check lies between them.
            apply.AdvanceRuleHandler.Rules[0] = new AdvanceRule { Predefined = { Enabled2 = true, Units = { review } } };
            var process = Caller.Line("leave", apply, Caller.UserTask("check", "'u1'"), review);
            ProcessInstance pi = Caller.Start(process, "u1");
            Task applyTask = Assert.Single(Caller.Active(pi));

            var control = new TaskControl();
            PreviewAdvance(process, applyTask, control);
            _out.WriteLine(Tree(control));
            // The predefined item sits directly on control with every executor preselected;
            // deselecting u2 is the choice handed back.
            TaskControlItem item = Assert.Single(control.Predefineds);
            Assert.Equal("review", item.UnitCode);
            Assert.All(item.Executors, e => Assert.True(e.Selected));
            item.Executors[0].Selected = false;

            // A real "advance" run with the edited tree stores the choice as one Prophet on apply,
            // and advancing check later assigns review only to u3.
            Caller.Begin("u1", "advance", false, control);
            (pi = new ProcessInstance { Node = process }).LoadFromTask(applyTask);
            applyTask.Finish(new TaskExecutor("u1"), null);
            pi.GetUnitInstanceByTask(applyTask).Complete();
            Assert.Single(applyTask.Prophets);
            pi = Caller.Advance(process, Assert.Single(Caller.Active(pi)), "u1");

            Task reviewTask = Assert.Single(Caller.Active(pi));
            Assert.Equal("review", reviewTask.UnitCode);
            Assert.Equal(new[] { "u3" }, Caller.ExecutorIDs(reviewTask));
        }

        [Fact]
        public void HandingBackAStartPreviewMakesExactlyTheChosenUnitsAndExecutorsHappen()
        {
            var process = ApplyReview();
            var archive = process.Add(Caller.UserTask("archive", "'u9'"));
            process.Connect(process.TryGetUnitByID("apply", false), archive);
            process.Connect(archive, process.TryGetUnitByID("end", false));
            // The start rule predefines archive, so the start preview carries its item in
            // control.Predefineds.
            process.StartRuleHandler.Rules[0] = new StartRule { Predefined = { Enabled2 = true, Units = { archive } } };

            var control = new TaskControl();
            // The start query fills control as the root item, and PreviewNext then hangs apply
            // under it and review and archive under apply.
            Caller.Begin("u1", "startProcessQuery", true, control);
            var preview = new ProcessInstance { Node = process };
            preview.Start();
            Assert.Equal("archive", Assert.Single(control.Predefineds).UnitCode);
            TaskControlItem apply = PreviewNext(preview, Assert.Single(control.NextItems), "apply");
            TaskControlItem review = PreviewNext(preview, apply, "review");
            Assert.NotNull(PreviewNext(preview, apply, "archive"));
            _out.WriteLine(Tree(control));
            // Only apply and review are selected and u2 is deselected; archive stays unselected,
            // so the real start never creates an active archive task.
            apply.Selected = review.Selected = true;
            review.Executors[0].Selected = false;

            Caller.Begin("u1", "startProcess", false, control);
            var pi = new ProcessInstance { Node = process };
            pi.Start();

            // Apply is already finished after the start because review was chosen under it,
            // leaving review, assigned only to u3, as the single active task.
            Assert.False(pi.Task.Children.Find(t => t.UnitCode == "apply").Active);
            Task next = Assert.Single(Caller.Active(pi));
            Assert.Equal("review", next.UnitCode);
            Assert.Equal(new[] { "u3" }, Caller.ExecutorIDs(next));
        }

        [Fact]
        public void AChangeQueryPutsTheUnitsExecutorRangeOnItsItem()
        {
            var process = ApplyReview();
            var rule = Rule(process, "apply");
            // The range u5,u6 with ExecutorCount 0 is what the change query should offer.
            rule.ExecutorRangeExpression = "'u5,u6'";
            rule.ExecutorCount = 0;
            ProcessInstance pi = Caller.Start(process, "u1");
            Task apply = Assert.Single(Caller.Active(pi));

            var item = new TaskControlItem();
            Caller.Begin("u1", "changeQuery", true);
            TaskContextManager.TaskRunTimeEngine().TaskToTaskControlItem(apply, item);
            WorkflowContextManager.ManagedContext.Set("taskControlItem", item);
            pi = new ProcessInstance { Node = process };
            pi.LoadFromTask(apply);
            // The "change" signal fills item with the current executor u1 selected plus the range
            // unselected, while apply's own executors stay just u1.
            pi.GetUnitInstanceByTask(apply).Signal("change");

            Assert.Equal("u1* u5 u6", ExecutorsOf(item));
            Assert.Equal(new[] { "u1" }, Caller.ExecutorIDs(apply));
        }
        [Fact]
        public void AForkPreviewsItsMustSelectUnitsAndAJoinTheOutputItStillWaitsFor()
        {
            var process = Caller.Line("par", Caller.UserTask("apply", "'u1'"));
            Unit apply = process.TryGetUnitByID("apply", false), end = process.TryGetUnitByID("end", false);
            apply.OutputFlows.Clear();
            var fork = process.Add(new ParallelGateway { Code = "fork", Name = "fork" });
            var join = process.Add(new ParallelGateway { Code = "join", Name = "join" });
            var a = process.Add(Caller.UserTask("a", "'u2'"));
            var b = process.Add(Caller.UserTask("b", "'u3'"));
            // The fork rule names a and b as flows, and the preview reports them as must-select
            // units under their full codes, "par.a" and "par.b".
            fork.ForkRuleHandler.Rules.Add(new ForkRule { Flows = { new ForkFlow { Unit = a }, new ForkFlow { Unit = b } } });
            join.JoinRuleHandler.Rules.Add(new JoinRule { Flows = { new JoinFlow { Unit = a }, new JoinFlow { Unit = b } } });
            process.Connect(apply, fork);
            process.Connect(fork, a);
            process.Connect(fork, b);
            SequenceFlow fromA = process.Connect(a, join);
            process.Connect(b, join);
            process.Connect(join, end);
            ProcessInstance pi = Caller.Start(process, "u1");
            Task applyTask = Assert.Single(Caller.Active(pi));

            var control = new TaskControl();
            TaskControlItem forkItem = PreviewNext(PreviewAdvance(process, applyTask, control), control, "fork");
            Assert.Equal(new[] { "par.a", "par.b" }, forkItem.MustSelectUnits);

            pi = Caller.Advance(process, applyTask, "u1");
            Task aTask = Caller.Active(pi).Find(t => t.UnitCode == "a");
            control = new TaskControl();
            pi = PreviewAdvance(process, aTask, control);
            WorkflowContextManager.ManagedContext.Set("taskControlItem", control);
            // A token on a's flow, coming from a's task, imitates a arriving at the join, so the
            // join item's OutputNodes hold only that flow's code.
            TaskToken token = pi.CreateToken(fromA);
            token.FromTask = pi.Task.Children.Find(t => t.UnitCode == "a");
            pi.CreateUnitInstance(join).Start(token);
            Assert.Equal(new[] { fromA.Code }, control.NextItems.Find(i => i.UnitCode == "join").OutputNodes);
        }
        [Fact]
        public void PredefinedExecutorsChosenInAStartPreviewGoToTheirUnitLater()
        {
            var process = ApplyReview();
            process.StartRuleHandler.Rules[0] = new StartRule { Predefined = { Enabled2 = true, Units = { process.TryGetUnitByID("review", false) } } };
            var control = new TaskControl();
            Caller.Begin("u1", "startProcessQuery", true, control);
            var preview = new ProcessInstance { Node = process };
            preview.Start();
            // Apply is selected and the first predefined executor, u2, is deselected, so the
            // stored choice is u3 alone.
            PreviewNext(preview, Assert.Single(control.NextItems), "apply").Selected = true;
            Assert.Single(control.Predefineds).Executors[0].Selected = false;

            Caller.Begin("u1", "startProcess", false, control);
            var pi = new ProcessInstance { Node = process };
            pi.Start();
            Task apply = Assert.Single(Caller.Active(pi));

            // a later preview proposes the stored choice and leaves it as it was
            var next = new TaskControl();
            // A later preview of apply's advance proposes u3 selected, the Prophet on the process
            // task still reads "u3*", and the real advance assigns review to u3.
            TaskControlItem review = PreviewNext(PreviewAdvance(process, apply, next), next, "review");
            Assert.Equal("u3*", ExecutorsOf(review));
            Assert.Equal("u3*", ExecutorsOf(Assert.Single(pi.Task.Prophets)));

            pi = Caller.Advance(process, apply, "u1");
            Assert.Equal(new[] { "u3" }, Caller.ExecutorIDs(Assert.Single(Caller.Active(pi))));
        }
    }
}
