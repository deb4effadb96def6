/*
 * Tests sending a task back and transferring it to other users. A three-step process, apply (u1)
 * -> check (u2) -> approve (u3), is run up to a chosen task. Act then reloads the instance and
 * either fully completes the unit for a send-back or signals it with the action name. Transfer
 * tests run a query pass that lists candidate executors on a TaskControl, select one on that same
 * control, and run the real pass, which creates a copy task for the chosen user.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Tasks;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Tasks;
using Xunit;

namespace VALRELIO.Workflow.Tests
{
    public class BackTransferTests
    {
        // apply (u1) -> check (u2) -> approve (u3); approve may send back to apply.
        private static VALRELIO.Workflow.Process.Process ThreeSteps(BackRule rule)
        {
            UserTask apply = Caller.UserTask("apply", "'u1'"), check = Caller.UserTask("check", "'u2'"), approve = Caller.UserTask("approve", "'u3'");
            var process = Caller.Line("three", apply, check, approve);
            // With a null rule the process has no back rule at all; otherwise the rule targets
            // apply and is attached to approve.
            if (rule != null)
            {
                rule.ToUnits.Add(apply);
                approve.BackRuleHandler.Rules.Add(rule);
            }
            return process;
        }

        /// <summary>
        /// Unlike Caller.Advance, Act does not finish the task. "back" calls ReallyComplete, and
        /// any other action signals the unit with "Query" stripped. As a result, "transQuery" and
        /// "trans" both signal "trans" and differ only in the querying flag and the control passed
        /// in.
        /// </summary>
        private static ProcessInstance Act(VALRELIO.Workflow.Process.Process process, Task task, string user, string doing, TaskControl control = null, bool querying = false)
        {
            Caller.Begin(user, doing, querying, control);
            IContext root = WorkflowContextManager.ManagedContext;
            root.Set("task", task);
            root.Set("currentTask", task);
            var pi = new ProcessInstance { Node = process };
            pi.LoadFromTask(task);
            UnitInstance ui = pi.GetUnitInstanceByTask(task);
            if (doing == "back")
                ui.ReallyComplete();
            else
                ui.Signal(doing.Replace("Query", ""));
            return pi;
        }

        /// <summary>
        /// Starts as u1, then advances apply as u1 and check as u2, leaving approve as the only
        /// active task.
        /// </summary>
        private static ProcessInstance ToApprove(VALRELIO.Workflow.Process.Process process)
        {
            ProcessInstance pi = Caller.Start(process, "u1");
            pi = Caller.Advance(process, Assert.Single(Caller.Active(pi)), "u1");
            return Caller.Advance(process, Assert.Single(Caller.Active(pi)), "u2");
        }

        /// <summary>
        /// ThenAdvanceToMe makes the sent-back task return to approve once it is advanced.
        /// </summary>
        [Fact]
        public void SendBackGoesToTheEarlierUnitAndReturnsToTheSender()
        {
            var process = ThreeSteps(new BackRule { ThenAdvanceToMe = true });
            ProcessInstance pi = ToApprove(process);
            Task approve = Assert.Single(Caller.Active(pi));
            Task apply = pi.Task.Children.Find(t => t.UnitCode == "apply");

            pi = Act(process, approve, "u3", "back");

            Assert.False(approve.Active);
            // The send-back opens a new apply task for u1. Its BackTo points at the original apply
            // task and its AdvanceTo at approve, which is how the later advance finds its way
            // back.
            Task back = Assert.Single(Caller.Active(pi));
            Assert.Equal("apply", back.UnitCode);
            Assert.StartsWith("退回：", back.Name);
            Assert.Equal(apply.ID, back.BackTo);
            Assert.Equal(approve.ID, back.AdvanceTo);
            Assert.Equal(new[] { "u1" }, Caller.ExecutorIDs(back));

            pi = Caller.Advance(process, back, "u1");

            Task again = Assert.Single(Caller.Active(pi));
            Assert.Equal("approve", again.UnitCode);
            Assert.Equal(new[] { "u3" }, Caller.ExecutorIDs(again));
        }

        /// <summary>
        /// Both rows make the back condition false, one with a literal and one with an executor
        /// check for the acting user, so the rule's message must appear in the exception.
        /// </summary>
        [Theory]
        [InlineData("false", "u3")]
        [InlineData("importNamespace('VALRELIO.Workflow.ProcessInstances').ProcessContextManager.CurrentUserTaskExecutorContainsCU()", "u")] // "u" is only a part of "u3"
        public void AFalseBackConditionRaisesTheRulesMessage(string condition, string user)
        {
            var process = ThreeSteps(new BackRule { BackCondition = new Expression(condition), ErrorMessages = new MultiLangExpression("no way back") });
            Task approve = Assert.Single(Caller.Active(ToApprove(process)));

            var error = Assert.ThrowsAny<System.Exception>(() => Act(process, approve, user, "back"));
            Assert.Contains("no way back", error.Message);
        }

        [Fact]
        public void AUnitWithNoBackRuleCannotSendBack()
        {
            var process = ThreeSteps(null);
            Task approve = Assert.Single(Caller.Active(ToApprove(process)));

            // With no back rule on approve, the send-back fails with NOT_FOUND_BACK_RULE.
            var error = Assert.Throws<VALRELIOProcessInstanceException>(() => Act(process, approve, "u3", "back"));
            Assert.Contains("NOT_FOUND_BACK_RULE", error.Message);
        }

        // Gives the check unit the transfer rule and runs the process to its open check task.
        private static Task ToCheck(VALRELIO.Workflow.Process.Process process, TransRule rule)
        {
            ((UserTask)process.TryGetUnitByID("check", false)).TransRuleHandler.Rules.Add(rule);
            ProcessInstance pi = Caller.Start(process, "u1");
            pi = Caller.Advance(process, Assert.Single(Caller.Active(pi)), "u1");
            return Assert.Single(Caller.Active(pi));
        }

        /// <summary>
        /// ThenAdvanceToPrev makes the transferred copy return to the user who transferred it, here
        /// u2.
        /// </summary>
        [Fact]
        public void TransferGivesACopyToTheChosenUserThatReturnsToTheSender()
        {
            var process = ThreeSteps(null);
            Task check = ToCheck(process, new TransRule { ExecutorExpression = "'u4:Dan,u5:Eve'", ThenAdvanceToPrev = true });
            ProcessInstance pi;
            var control = new TaskControl();

            // The query pass fills control.NextItems instead of acting. The selection made on that
            // item is then passed unchanged to the real trans call.
            Act(process, check, "u2", "transQuery", control, true);
            TaskControlItem item = Assert.Single(control.NextItems);
            Assert.Equal(new[] { "u4", "u5" }, item.Executors.ConvertAll(e => e.ID));
            item.Executors.ForEach(e => e.Selected = e.ID == "u4");
            pi = Act(process, check, "u2", "trans", control);

            // The copy is the active check task other than the original; it lists the original
            // among its Prevs, and the original is marked Advanced.
            Task copy = pi.Task.Children.Find(t => t.Active && t != check && t.UnitCode == "check");
            Assert.NotNull(copy);
            Assert.StartsWith("转发: ", copy.Topics);
            Assert.Contains(check, copy.Prevs);
            Assert.Equal(new[] { "u4" }, Caller.ExecutorIDs(copy));

            Assert.Equal(TaskStatus.Advanced, check.Status);
            pi = Caller.Advance(process, copy, "u4");

            Task back = Assert.Single(Caller.Active(pi));
            Assert.Equal("check", back.UnitCode);
            Assert.Contains(copy, back.Prevs);
            Assert.Equal(new[] { "u2" }, Caller.ExecutorIDs(back));
        }

        /// <summary>
        /// Transfers go u2 -&gt; u4 -&gt; u5. With ThenAdvanceToRoot, advancing the last copy
        /// returns to the first sender, u2, rather than to u4.
        /// </summary>
        [Fact]
        public void ATransferChainThenAdvancedToRootReturnsToTheFirstSender()
        {
            var process = ThreeSteps(null);
            Task task = ToCheck(process, new TransRule { ExecutorExpression = "'u4:Dan,u5:Eve'", ThenAdvanceToRoot = true });
            ProcessInstance pi;
            string user = "u2";
            foreach (string to in new[] { "u4", "u5" }) // u2 -> u4 -> u5
            {
                var control = new TaskControl();
                Act(process, task, user, "transQuery", control, true);
                Assert.Single(control.NextItems).Executors.ForEach(e => e.Selected = e.ID == to);
                pi = Act(process, task, user, "trans", control);
                // Each round continues from the newest copy and its user, so the next transfer is
                // made by whoever just received the task.
                task = Assert.Single(Caller.Active(pi));
                user = to;
            }

            pi = Caller.Advance(process, task, "u5");

            Assert.Equal(new[] { "u2" }, Caller.ExecutorIDs(Assert.Single(Caller.Active(pi))));
        }
    }
}
