/*
 * Tests how advancing a task moves a process instance forward. Exclusive gateways and flow
 * conditions pick the next units from context variables, a condition gateway takes its true or
 * false unit, and a condition activity opens its successor only when its condition holds. Advance
 * rules either block with their own message or, when none exist, fail with NOT_FOUND_ADVANCE_RULE.
 * Each test builds a process with Caller.Line, rewires some flows, starts it, advances with
 * Caller.Advance and checks the active unit tasks under the process task.
 */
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
        /// <summary>
        /// Builds a leave process where apply leads to a gateway that sends days &gt; 3 to manager
        /// (executor boss) and days &lt;= 3 straight to end; days is an input property supplied
        /// when the process starts.
        /// </summary>
        private static VALRELIO.Workflow.Process.Process Leave()
        {
            var process = Caller.Line("leave", Caller.UserTask("apply", "'u1'"));
            process.Properties.Add(new Property { ID = "days", Name = "Days", Type = "int", IsInput = true });
            // apply -> gateway -> manager (days > 3) or end
            var apply = process.TryGetUnitByID("apply", false);
            var end = process.TryGetUnitByID("end", false);
            // The straight apply -> end link made by Caller.Line is removed from both units and
            // from Nodes before the gateway is wired in, so only the gateway's conditional flows
            // decide the route.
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

        /// <summary>
        /// days 2 satisfies only days &lt;= 3, so nothing stays open. days 5 opens manager for
        /// boss, and the process task stays active until boss advances it.
        /// </summary>
        [Theory]
        [InlineData(2, false)]
        [InlineData(5, true)]
        public void AdvanceFollowsTheFlowsWhoseConditionsHold(int days, bool toManager)
        {
            var process = Leave();
            ProcessInstance pi = Caller.Start(process, "u1", new Dictionary<string, object> { { "days", days } });
            Task apply = Assert.Single(Caller.Active(pi));

            // Advance finishes apply as u1 and completes its unit, which evaluates the gateway
            // with the days value set at start.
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

        /// <summary>
        /// Unlike Caller.Advance, this test calls Complete without finishing the task first. The
        /// task stays active, and no further unit opens.
        /// </summary>
        [Fact]
        public void CompletingATaskThatIsStillActiveDoesNothing()
        {
            var process = Caller.Line("line", Caller.UserTask("apply", "'u1'"));
            ProcessInstance pi = Caller.Start(process, "u1");
            Task apply = Assert.Single(Caller.Active(pi));

            Caller.Begin("u1", "advance");
            // A fresh instance is reloaded from the task, just as Caller.Advance does, but
            // task.Finish is deliberately left out.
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
            // Only apply's outputs are cleared. The gateway -> yes and gateway -> no flows carry
            // no condition, so the choice rests on the gateway's TrueUnit and FalseUnit.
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
            // amount 150 is greater than 100, so the condition is true and yes must be the one
            // active unit.
            pi = Caller.Advance(process, Caller.Active(pi)[0], "u1", new Dictionary<string, object> { { "amount", 150 } });

            Assert.Equal("yes", Assert.Single(Caller.Active(pi)).UnitCode);
        }

        /// <summary>
        /// urgent is a property of lead computed from rush == true, and total is supplied only at
        /// advance. rush true with total 1500 opens both pay and audit. rush false with 300 matches
        /// only the end flow, which closes the process task.
        /// </summary>
        [Theory]
        [InlineData(true, 1500, "audit,pay")]
        [InlineData(false, 300, "")]
        public void FlowConditionsSeeTheVariablesOfTheAdvancedTask(bool rush, int total, string next)
        {
            var lead = Caller.UserTask("lead", "'u1'");
            lead.Properties.Add(new Property { ID = "urgent", Name = "urgent", Type = "bool", Value = "rush == true" });
            var process = Caller.Line("lead", lead);
            var end = process.TryGetUnitByID("end", false);
            lead.OutputFlows.Clear();
            end.InputFlows.Clear();
            process.Nodes.RemoveAll(n => n is SequenceFlow && ((SequenceFlow)n).Target == end);
            var pay = process.Add(Caller.UserTask("pay", "'p1'"));
            var audit = process.Add(Caller.UserTask("audit", "'a1'"));
            process.Connect(lead, pay, "urgent == true");
            process.Connect(lead, audit, "total > 500");
            process.Connect(lead, end, "urgent != true && total <= 500");
            process.Connect(pay, end);
            process.Connect(audit, end);

            ProcessInstance pi = Caller.Start(process, "u1", new Dictionary<string, object> { { "rush", rush } });
            pi = Caller.Advance(process, Caller.Active(pi)[0], "u1", new Dictionary<string, object> { { "total", total } });

            // Unit codes are sorted so the expected string does not depend on the order in which
            // tasks were created.
            var active = Caller.Active(pi).ConvertAll(t => t.UnitCode);
            active.Sort();
            Assert.Equal(next, string.Join(",", active));
            Assert.Equal(next != "", pi.Task.Active);
        }

        /// <summary>
        /// The order -&gt; end flow from Caller.Line is kept beside order -&gt; bulk. qty 4 fails
        /// qty &gt;= 10 and leaves the process task inactive, while qty 12 leaves pack as the
        /// single active unit.
        /// </summary>
        [Theory]
        [InlineData(4, null)]
        [InlineData(12, "pack")]
        public void AConditionActivityStartsOnlyWhenItsConditionHolds(int qty, string next)
        {
            // order -> bulk? (qty >= 10) -> pack -> end, and order -> end
            var process = Caller.Line("act", Caller.UserTask("order", "'u1'"));
            var order = process.TryGetUnitByID("order", false);
            var end = process.TryGetUnitByID("end", false);
            var bulk = process.Add(new ConditionActivity { Code = "bulk", Name = "bulk?", Condition = new Expression("qty >= 10") });
            var pack = process.Add(Caller.UserTask("pack", "'p1'"));
            process.Connect(order, bulk);
            process.Connect(bulk, pack);
            process.Connect(pack, end);

            ProcessInstance pi = Caller.Start(process, "u1");
            Task task = Caller.Active(pi)[0];
            pi = Caller.Advance(process, task, "u1", new Dictionary<string, object> { { "qty", qty } });

            // Every child of the process task and every next task of order must carry a unit code,
            // even when the condition activity opens nothing.
            Assert.All(pi.Task.Children, t => Assert.False(string.IsNullOrEmpty(t.UnitCode)));
            Assert.All(task.Nexts, t => Assert.False(string.IsNullOrEmpty(t.UnitCode)));
            if (next == null)
                Assert.False(pi.Task.Active);
            else
                Assert.Equal(next, Assert.Single(Caller.Active(pi)).UnitCode);
        }

        [Fact]
        public void AFalseAdvanceConditionRaisesTheRulesMessage()
        {
            var apply = Caller.UserTask("apply", "'u1'");
            // This replaces the default rule added by Caller.UserTask. With amount 50 the advance
            // condition fails, and the thrown message must contain the rule's text.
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
            // Clearing the list also removes the default AdvanceRule that Caller.UserTask adds, so
            // advancing cannot find a rule.
            apply.AdvanceRuleHandler.Rules.Clear();
            var process = Caller.Line("rule", apply);
            ProcessInstance pi = Caller.Start(process, "u1");

            var error = Assert.Throws<VALRELIOProcessInstanceException>(() => Caller.Advance(process, Caller.Active(pi)[0], "u1"));
            Assert.Contains("NOT_FOUND_ADVANCE_RULE", error.Message);
        }
    }
}
