/*
 * Tests sub-processes and call activities. A sub-process runs its range before the parent goes on,
 * and a call activity runs a deployed process as a child task tree. A child that ends at once, or
 * a call with no called element, completes its unit immediately. Loading from a task deep inside
 * one parallel branch rebuilds the parent and the sibling branch. Results are read by walking the
 * task tree with ActiveUnits, which reaches tasks of child processes at any depth.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Activities;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Events;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.ProcessRepositoryEngines;
using VALRELIO.Workflow.Tasks;
using Xunit;

namespace VALRELIO.Workflow.Tests
{
    public class SubProcessTests
    {
        /// <summary>
        /// The active unit tasks anywhere under the task, child processes included.
        /// </summary>
        private static List<Task> ActiveUnits(Task task, List<Task> result = null)
        {
            result = result ?? new List<Task>();
            foreach (Task child in task.Children)
            {
                // Normal tasks and tasks without a unit code are skipped but still searched, so
                // unit tasks under a child process's own task are found. The order is depth-first,
                // for example sub before subi.
                if (child.Active && child.Kind != TaskKind.Normal && !string.IsNullOrEmpty(child.UnitCode))
                    result.Add(child);
                ActiveUnits(child, result);
            }
            return result;
        }

        private static List<string> Codes(Task task)
        {
            return ActiveUnits(task).ConvertAll(t => t.UnitCode);
        }

        /// <summary>
        /// A sub-process whose range is start → user task "{code}i" for the user → end.
        /// </summary>
        internal static SubProcess Sub(string code, string user)
        {
            var sub = new SubProcess { Code = code, Name = code };
            // For code "sub" the units are start "subs", user task "subi" and end "sube". The
            // tests look up the "i" code.
            Unit start = sub.Range.Add(new StartEvent { Code = code + "s", Name = "Start" });
            var inner = sub.Range.Add(Caller.UserTask(code + "i", "'" + user + "'"));
            sub.Range.Connect(start, inner);
            sub.Range.Connect(inner, sub.Range.Add(new EndEvent { Code = code + "e", Name = "End" }));
            return sub;
        }

        private static CallActivity Call(string called)
        {
            // called is evaluated as an expression, so process codes are passed quoted, for
            // example "'subCallee'".
            return new CallActivity { Code = "call", Name = "Call", CalledElement = new Expression(called) };
        }

        [Fact]
        public void ASubProcessRunsItsRangeAndThenTheParentGoesOn()
        {
            var process = Caller.Line("main", Sub("sub", "u2"), Caller.UserTask("after", "'u3'"));
            Task root = Caller.Start(process, "u1").Task;

            // The sub unit task and its inner task are both active, because the sub-process waits
            // on subi.
            Assert.Equal(new[] { "sub", "subi" }, Codes(root));
            Task subTask = root.Children.Find(t => t.UnitCode == "sub");
            Task inner = ActiveUnits(subTask)[0];
            Assert.Equal(new[] { "u2" }, Caller.ExecutorIDs(inner));

            // After subi completes, the returned instance still holds sub's unit instance, but its
            // task is inactive and "after" takes over.
            ProcessInstance pi = Caller.Advance(process, inner, "u2");

            Assert.NotNull(pi.TryGetNodeInstanceByID<UnitInstance>(subTask.ID));
            Assert.False(subTask.Active);
            Assert.Equal(new[] { "after" }, Codes(root));
            Caller.Advance(process, ActiveUnits(root)[0], "u3");
            Assert.False(root.Active);
        }

        [Fact]
        public void ReloadingFromAChildTaskRebuildsTheParentAndTheSiblings()
        {
            // A Line with no units gives only start and end. start's output flow is then replaced
            // by a parallel fork into sub-processes a and b, which both join at end.
            var process = Caller.Line("par");
            var start = process.TryGetUnitByID("start", false);
            var end = process.TryGetUnitByID("end", false);
            start.OutputFlows.Clear();
            var fork = process.Add(new ParallelGateway { Code = "fork", Name = "fork" });
            process.Connect(start, fork);
            foreach (var sub in new[] { process.Add(Sub("a", "u2")), process.Add(Sub("b", "u3")) })
            {
                process.Connect(fork, sub);
                process.Connect(sub, end);
            }
            Task root = Caller.Start(process, "u1").Task;
            List<Task> active = ActiveUnits(root);
            Task ai = active.Find(t => t.UnitCode == "ai"), bi = active.Find(t => t.UnitCode == "bi");

            Caller.Begin("u2", "advance");
            var pi = new ProcessInstance { Node = process };
            // Loading from ai builds the instance of sub-process a. The asserts require its Parent
            // to hold the same root task object and b's branch as a sibling child.
            pi.LoadFromTask(ai);

            Assert.Same(root, pi.Parent.Task);
            Assert.Same(bi, pi.Parent.TryGetNodeInstanceByID<UnitInstance>(bi.ID).Task);
            Assert.Contains(pi.Parent.Children, c => c.Task == bi.Parent);
        }

        [Fact]
        public void ACallActivityRunsTheDeployedProcessAndThenTheCallerGoesOn()
        {
            var called = Caller.Line("subCallee", Caller.UserTask("inner", "'u2'"));
            var process = Caller.Line("subCaller", Caller.UserTask("apply", "'u1'"), Call("'subCallee'"), Caller.UserTask("after", "'u3'"));
            ProcessRepositoryEngineFactory.CreateInstance().Deploy(called);
            ProcessRepositoryEngineFactory.CreateInstance().Deploy(process);
            Task root = Caller.Start(process, "u1", new Dictionary<string, object> { { "data", "7" } }).Task;

            // Completing apply reaches the call activity, which starts subCallee as a child task
            // of callTask.
            Caller.Advance(process, ActiveUnits(root)[0], "u1");

            Assert.Equal(new[] { "call", "inner" }, Codes(root));
            Task callTask = root.Children.Find(t => t.UnitCode == "call");
            // Exactly one child of callTask belongs to subCallee, and it carries Data1 "7" from
            // the caller's start data.
            Task child = Assert.Single(callTask.Children, t => t.ProcessCode == "subCallee");
            Assert.Equal("7", child.Data1);

            // The child is advanced with the called process's own definition. Finishing inner ends
            // both the child and the call unit, and then "after" becomes active.
            Caller.Advance(called, ActiveUnits(child)[0], "u2");

            Assert.False(child.Active);
            Assert.False(callTask.Active);
            Assert.Equal(new[] { "after" }, Codes(root));
            Caller.Advance(process, ActiveUnits(root)[0], "u3");
            Assert.False(root.Active);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AChildThatEndsAtOnceCompletesItsUnitAndTheParentGoesOn(bool call)
        {
            Unit unit;
            // With call true, the unit calls a deployed process made of only start and end.
            // Otherwise it is an inline sub-process wired straight from start to end.
            if (call)
            {
                ProcessRepositoryEngineFactory.CreateInstance().Deploy(Caller.Line("quick"));
                unit = Call("'quick'");
            }
            else
            {
                var sub = new SubProcess { Code = "noop", Name = "noop" };
                sub.Range.Connect(sub.Range.Add(new StartEvent { Code = "ns", Name = "Start" }), sub.Range.Add(new EndEvent { Code = "ne", Name = "End" }));
                unit = sub;
            }
            var process = Caller.Line("atOnce", unit, Caller.UserTask("after", "'u3'"));

            Task root = Caller.Start(process, "u1", new Dictionary<string, object> { { "data", "7" } }).Task;

            // In both cases the unit's task is already inactive right after the start, and "after"
            // is the only active unit.
            Assert.False(root.Children.Find(t => t.UnitCode == unit.Code).Active);
            Assert.Equal(new[] { "after" }, Codes(root));
        }

        [Fact]
        public void ACallActivityWithNoCalledElementCompletesByItself()
        {
            // Call(null) gives a CalledElement with no expression text. The call completes without
            // a child, and flow reaches "after".
            var process = Caller.Line("caller", Call(null), Caller.UserTask("after", "'u3'"));

            Task root = Caller.Start(process, "u1", new Dictionary<string, object> { { "data", "7" } }).Task;

            Assert.Equal(new[] { "after" }, Codes(root));
            Assert.False(root.Children.Find(t => t.UnitCode == "call").Active);
        }
    }
}
