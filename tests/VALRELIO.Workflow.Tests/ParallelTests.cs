/*
 * Checks how parallel branches meet again. Fork builds a process in which a fork gateway starts
 * branch a (u1) and branch b (u2), both join at a "join" gateway before end, and both branches
 * share one AdvanceRule. The tests start the process as u1, advance the branches one at a time,
 * and count the tasks of each unit under pi.Task.Children to see whether join and end were
 * reached. With WaitParallel only the last branch to finish moves the process on; CancelParallel
 * on the rule, or Join on the gateway, lets the first arrival cancel the other branch and end the
 * process.
 */
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Tasks;
using Xunit;

namespace VALRELIO.Workflow.Tests
{
    public class ParallelTests
    {
        /// <summary>
        /// start -> fork -> a (u1), b (u2) -> join -> end; a and b advance by the rule.
        /// </summary>
        private static VALRELIO.Workflow.Process.Process Fork(AdvanceRule rule, bool joinGateway = false)
        {
            var a = Caller.UserTask("a", "'u1'");
            var b = Caller.UserTask("b", "'u2'");
            // The same rule instance replaces the first advance rule of both branches, so a and b
            // always behave the same way.
            a.AdvanceRuleHandler.Rules[0] = rule;
            b.AdvanceRuleHandler.Rules[0] = rule;
            // The process starts as a line through fork and a and is then rewired: a's output and
            // end's inputs are cleared, and every flow node aimed at end is removed, so the only
            // way into end is through the join.
            var process = Caller.Line("fork", new ParallelGateway { Code = "fork", Name = "fork" }, a);
            var fork = process.TryGetUnitByID("fork", false);
            var end = process.TryGetUnitByID("end", false);
            a.OutputFlows.Clear();
            end.InputFlows.Clear();
            process.Nodes.RemoveAll(n => n is SequenceFlow && ((SequenceFlow)n).Target == end);
            var join = process.Add(new ParallelGateway { Code = "join", Name = "join", Join = joinGateway });
            process.Add(b);
            process.Connect(fork, b);
            process.Connect(a, join);
            process.Connect(b, join);
            process.Connect(join, end);
            return process;
        }

        /// <summary>
        /// Counts every task of the unit, active or not, so 0 means the unit was never reached.
        /// </summary>
        private static int Count(ProcessInstance pi, string unit)
        {
            return pi.Task.Children.FindAll(t => t.UnitCode == unit).Count;
        }

        private static Task Active(ProcessInstance pi, string unit)
        {
            return Caller.Active(pi).Find(t => t.UnitCode == unit);
        }

        [Fact]
        public void TheLastBranchToFinishMovesTheProcessOn()
        {
            var process = Fork(new AdvanceRule { WaitParallel = true });
            ProcessInstance pi = Caller.Start(process, "u1");
            Task fork = Assert.Single(pi.Task.Children, t => t.UnitCode == "fork");
            Assert.Equal(2, Caller.Active(pi).Count);
            Task a = Active(pi, "a"), b = Active(pi, "b");
            Assert.Contains(fork, a.Prevs);
            Assert.Contains(fork, b.Prevs);

            // After a alone, b is the only active task, no join task exists yet and the process is
            // still active; after b, join and end each have one task.
            pi = Caller.Advance(process, a, "u1");
            Assert.Same(b, Assert.Single(Caller.Active(pi)));
            Assert.Equal(0, Count(pi, "join"));
            Assert.True(pi.Task.Active);

            pi = Caller.Advance(process, b, "u2");
            Assert.Empty(Caller.Active(pi));
            Assert.Equal(1, Count(pi, "join"));
            Assert.Equal(1, Count(pi, "end"));
            Assert.False(pi.Task.Active);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheFirstArrivalCancelsTheOtherBranch(bool joinGateway)
        {
            // either the join gateway has Join, or the branches' advance rule has CancelParallel
            var process = Fork(new AdvanceRule { CancelParallel = !joinGateway }, joinGateway);
            ProcessInstance pi = Caller.Start(process, "u1");
            Task a = Active(pi, "a"), b = Active(pi, "b");

            pi = Caller.Advance(process, a, "u1");
            Assert.Empty(Caller.Active(pi));
            Assert.Equal(TaskStatus.Cancel, b.Status);
            Assert.Equal(1, Count(pi, "join"));
            Assert.Equal(1, Count(pi, "end"));
            Assert.False(pi.Task.Active);
        }
    }
}
