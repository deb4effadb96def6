using System.Collections.Generic;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Activities;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Events;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Tasks;
using Xunit;

namespace VALRELIO.Workflow.Tests
{
    public class AdvanceTests
    {
        private static VALRELIO.Workflow.Process.Process Leave()
        {
            var process = Caller.Line("leave", Caller.UserTask("apply", "'u1'"));
            process.Properties.Add(new Property { ID = "days", Name = "Days", Type = "int", IsInput = true });
            // apply -> gateway -> manager (days > 3) or end
            var apply = process.TryGetUnitByID("apply", false);
            var end = process.TryGetUnitByID("end", false);
            apply.OutputFlows.Clear();
            end.InputFlows.Clear();
            process.Nodes.RemoveAll(n => n is SequenceFlow && ((SequenceFlow)n).Target == end);
            var gateway = process.Add(new ExclusiveGateway { Code = "gw", Name = "Days?" });
            var manager = process.Add(Caller.UserTask("manager", "'boss:Boss'"));
            process.Connect(apply, gateway);
            process.Connect(gateway, manager, "days > 3");
            process.Connect(gateway, end, "days <= 3");
            process.Connect(manager, end);
            return process;
        }

        [Theory]
        [InlineData(2, false)]
        [InlineData(5, true)]
        public void AdvanceFollowsTheFlowsWhoseConditionsHold(int days, bool toManager)
        {
            var process = Leave();
            ProcessInstance pi = Caller.Start(process, "u1", new Dictionary<string, object> { { "days", days } });
            Task apply = Assert.Single(Caller.Active(pi));

            pi = Caller.Advance(process, apply, "u1");

            Assert.Equal(TaskStatus.Finish, apply.Status);
            if (toManager)
            {
                Task manager = Assert.Single(Caller.Active(pi));
                Assert.Equal("manager", manager.UnitCode);
                Assert.Equal(new[] { "boss" }, Caller.ExecutorIDs(manager));
                Assert.True(pi.Task.Active);
                pi = Caller.Advance(process, manager, "boss");
            }
            Assert.Empty(Caller.Active(pi));
            Assert.False(pi.Task.Active);
        }

        [Fact]
        public void CompletingATaskThatIsStillActiveDoesNothing()
        {
            var process = Caller.Line("line", Caller.UserTask("apply", "'u1'"));
            ProcessInstance pi = Caller.Start(process, "u1");
            Task apply = Assert.Single(Caller.Active(pi));

            Caller.Begin("u1", "advance");
            pi = new ProcessInstance { Node = process };
            pi.LoadFromTask(apply);
            pi.GetUnitInstanceByTask(apply).Complete();

            Assert.True(apply.Active);
            Assert.Same(apply, Assert.Single(Caller.Active(pi)));
        }

        [Fact]
        public void AConditionGatewayTakesItsTrueOrFalseUnit()
        {
            var process = Caller.Line("cond", Caller.UserTask("apply", "'u1'"));
            var apply = process.TryGetUnitByID("apply", false);
            var end = process.TryGetUnitByID("end", false);
            apply.OutputFlows.Clear();
            var yes = process.Add(Caller.UserTask("yes", "'u2'"));
            var no = process.Add(Caller.UserTask("no", "'u3'"));
            var gateway = process.Add(new ConditionGateway { Code = "gw", Name = "gw", Condition = new Expression("amount > 100"), TrueUnit = yes, FalseUnit = no });
            process.Connect(apply, gateway);
            process.Connect(gateway, yes);
            process.Connect(gateway, no);
            process.Connect(yes, end);
            process.Connect(no, end);

            ProcessInstance pi = Caller.Start(process, "u1");
            pi = Caller.Advance(process, Caller.Active(pi)[0], "u1", new Dictionary<string, object> { { "amount", 150 } });

            Assert.Equal("yes", Assert.Single(Caller.Active(pi)).UnitCode);
        }

        [Fact]
        public void AConditionActivityStartsOnlyWhenItsConditionHolds()
        {
            var process = Caller.Line("act", Caller.UserTask("apply", "'u1'"));
            var apply = process.TryGetUnitByID("apply", false);
            var end = process.TryGetUnitByID("end", false);
            apply.OutputFlows.Clear();
            var check = process.Add(new ConditionActivity { Code = "check", Name = "check", Condition = new Expression("amount > 100") });
            process.Connect(apply, check);
            process.Connect(check, end);

            ProcessInstance pi = Caller.Start(process, "u1");
            pi = Caller.Advance(process, Caller.Active(pi)[0], "u1", new Dictionary<string, object> { { "amount", 50 } });
            Assert.True(pi.Task.Active);
            Assert.DoesNotContain(pi.Task.Children, t => t.UnitCode == "check");

            pi = Caller.Start(process, "u1");
            pi = Caller.Advance(process, Caller.Active(pi)[0], "u1", new Dictionary<string, object> { { "amount", 150 } });
            Assert.False(pi.Task.Active);
        }

        [Fact]
        public void AFalseAdvanceConditionRaisesTheRulesMessage()
        {
            var apply = Caller.UserTask("apply", "'u1'");
            apply.AdvanceRuleHandler.Rules[0] = new AdvanceRule
            {
                AdvanceCondition = new Expression("amount > 100"),
                ErrorMessages = new MultiLangExpression("amount too small")
            };
            var process = Caller.Line("rule", apply);
            ProcessInstance pi = Caller.Start(process, "u1");

            var error = Assert.ThrowsAny<System.Exception>(() => Caller.Advance(process, Caller.Active(pi)[0], "u1", new Dictionary<string, object> { { "amount", 50 } }));
            Assert.Contains("amount too small", error.Message);
        }

        [Fact]
        public void AUserTaskWithNoAdvanceRuleCannotBeAdvanced()
        {
            var apply = Caller.UserTask("apply", "'u1'");
            apply.AdvanceRuleHandler.Rules.Clear();
            var process = Caller.Line("rule", apply);
            ProcessInstance pi = Caller.Start(process, "u1");

            var error = Assert.Throws<VALRELIOProcessInstanceException>(() => Caller.Advance(process, Caller.Active(pi)[0], "u1"));
            Assert.Contains("NOT_FOUND_ADVANCE_RULE", error.Message);
        }
    }
}
