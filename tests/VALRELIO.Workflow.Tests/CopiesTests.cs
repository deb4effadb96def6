/*
 * Tests the side tasks a unit creates beside its main task: carbon copies, notices and tips, the
 * options of approval and vote tasks, and triggers that lock a task and send a child to a chosen
 * user. Processes are built with Caller.Line, often through User, which names each unit after its
 * executor. The tests then read each unit task's children, their executors and the JSON the units
 * store.
 */
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Process.Activities;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Tasks;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Tasks;
using Xunit;
using Listener = VALRELIO.Workflow.Process.Listener;

namespace VALRELIO.Workflow.Tests
{
    public class CopiesTests
    {
        /// <summary>
        /// Value and Values are both built from the same string, and selected marks the option as
        /// preset.
        /// </summary>
        private static VoteItem Item(string value, bool selected = false) => new VoteItem { Value = value, Values = new(value), Selected = selected };

        /// <summary>
        /// Returns the first child of the process task with the given unit code, whether active or
        /// not.
        /// </summary>
        private static Task Unit(ProcessInstance pi, string code) => pi.Task.Children.Find(t => t.UnitCode == code);

        private static string Ids(Task task) => string.Join(",", Caller.ExecutorIDs(task));

        /// <summary>
        /// Names the unit after its executor with the quotes trimmed, so User(new ApprovalTask(),
        /// "'u1'") gets code u1. It then adds the same executor rule and advance rule as
        /// Caller.UserTask.
        /// </summary>
        private static T User<T>(T unit, string executors) where T : UserTask
        {
            unit.Code = unit.Name = executors.Trim('\'');
            unit.UserRuleHandler.Rules.Add(new UserRule { ExecutorExpression = executors, ExecutorCount = -1 });
            unit.AdvanceRuleHandler.Rules.Add(new AdvanceRule());
            return unit;
        }

        [Fact]
        public void ACCRulePreviewsACopyItemAndMakesCopiesThatOutliveTheUnit()
        {
            var apply = Caller.UserTask("apply", "'u1'");
            var cc = new CCRule { ExecutorExpression = "'c1:Cat'", ExecutorCount = -1, Content = new("'see it'"), UI = { URL = { Value = "'/cc'" } } };
            cc.Operates.Add(new Operate { Action = { Value = "read" }, Name = "Read" });
            apply.CCRuleHandler.Rules.Add(cc);
            var process = Caller.Line("cc", apply);

            var control = new TaskControl();
            // A query start with a control only previews the process; it fills the control with
            // items instead of creating tasks.
            Caller.Begin("u1", "startProcessQuery", true, control);
            var preview = new ProcessInstance { Node = process };
            preview.Start();
            // the start preview stops at the start event; the caller previews the next unit under its item
            TaskControlItem start = Assert.Single(control.NextItems);
            // Pointing taskControlItem at the start item makes apply's preview item, with its CC
            // part, hang under it.
            WorkflowContextManager.ManagedContext.Set("taskControlItem", start);
            preview.CreateUnitInstance(apply).Start();
            TaskControlItem item = Assert.Single(start.NextItems);
            // The item is marked selected before the same control is reused by the real start
            // below.
            item.Selected = true;
            Assert.StartsWith("抄送: ", item.CC.Topics);
            Assert.Equal((MessageKind.CC, true, "c1"), (item.CC.MessageKind, item.CC.AllocIndependent, Assert.Single(item.CC.Executors).ID));

            Caller.Begin("u1", "startProcess", false, control);
            var pi = new ProcessInstance { Node = process };
            pi.Start();
            Task task = Assert.Single(Caller.Active(pi));
            // The real start puts the copy under apply's own task rather than under the process
            // task.
            Task copy = Assert.Single(task.Children, c => c.MessageKind == MessageKind.CC);
            Assert.StartsWith("抄送: ", copy.Topics);
            // The copy is not parallel, and it takes its content and URL from the rule's
            // expressions 'see it' and '/cc'.
            Assert.Equal((false, "see it", "/cc", "c1"), (copy.IsParallel, copy.Content, copy.URL, Ids(copy)));
            Assert.Contains("Read", copy.Trigger);

            Caller.Advance(process, task, "u1");
            // Advancing apply does not close its copy.
            Assert.True(copy.Active);
        }

        [Fact]
        public void NoticeAndTipsRulesMakeNoticeTasksWhenTheUnitStarts()
        {
            var apply = Caller.UserTask("apply", "'u1'");
            apply.NoticeRuleHandler.Rules.Add(new NoticeRule { ExecutorExpression = "'n1:Ned'", ExecutorCount = -1 });
            apply.TipsRuleHandler.Rules.Add(new TipsRule { ExecutorExpression = "'t1'", ExecutorCount = -1 });
            var tips = new TipsActivity { Code = "tips", Name = "tips" };
            tips.TipsHandler.Rules.Add(new TipsRule { ExecutorExpression = "'a1'", ExecutorCount = -1, CreateTask = true });

            ProcessInstance pi = Caller.Start(Caller.Line("notice", tips, apply), "u1");

            // Notices come from apply's notice rule, apply's tips rule and the TipsActivity rule
            // with CreateTask; all are non-parallel user work tasks.
            var notices = Unit(pi, "apply").Children.FindAll(c => c.MessageKind == MessageKind.Notice);
            notices.AddRange(Unit(pi, "tips").Children.FindAll(c => c.MessageKind == MessageKind.Notice));
            Assert.All(notices, n => Assert.Equal((TaskType.User, TaskKind.Work, false), (n.Type, n.Kind, n.IsParallel)));
            // Only apply's tips notice for t1 is marked Temp true. Apply's notice for n1 and the
            // activity's tips task for a1 are false.
            Assert.Equal(new[] { "t1 True", "n1 False", "a1 False" }, notices.ConvertAll(n => Ids(n) + " " + n.Temp));
        }

        [Fact]
        public void AnInUnitTipsRuleAppliesToTheTaskItself()
        {
            var apply = Caller.UserTask("apply", "'u1'");
            // With InUnit set, the tips rule sets the task's own TipsMode to mail instead of
            // creating a notice child.
            apply.TipsRuleHandler.InUnit = true;
            apply.TipsRuleHandler.Rules.Add(new TipsRule { ExecutorExpression = "'t1'", Tips = new Expression("'mail'") });

            Task task = Assert.Single(Caller.Active(Caller.Start(Caller.Line("inunit", apply), "u1")));

            Assert.Equal(("mail", 0), (task.TipsMode, task.Children.FindAll(c => c.MessageKind == MessageKind.Notice).Count));
        }

        [Fact]
        public void ApprovalAndVoteTasksGetTheirOptionsAndTriggers()
        {
            var approve = User(new ApprovalTask(), "'u1'");
            // MustRemark, the remark ok, and the items yes (selected) and no are stored as JSON in
            // URLTemplateContent, and ok and yes become the default remark and result.
            approve.ApprovalRuleHandler.Rules.Add(new ApprovalRule { Approval = { MustRemark = true, Remark = new("ok"), Items = { Item("yes", true), Item("no") } } });
            var vote = User(new VoteTask(), "'u2'");
            vote.VoteRuleHandler.Rules.Add(new VoteRule { Vote = { Count = 2, Items = { Item("a", true), Item("b", true), Item("c") } } });
            var process = Caller.Line("approval", approve, vote);
            ProcessInstance pi = Caller.Start(process, "u1");
            Task task = Unit(pi, "u1");
            Assert.Equal(("{\"MustRemark\":true,\"Remark\":\"ok\",\"Items\":[\"yes\",\"no\"],\"Selected\":\"yes\"}", "ok", "yes"),
                (task.URLTemplateContent, task.DefaultRemark, task.DefaultResult));
            // The option no appears as a trigger button, in either Trigger or Hotkey.
            Assert.Contains("\"text\":\"no\"", task.Trigger + task.Hotkey);

            pi = Caller.Advance(process, task, "u1");
            task = Unit(pi, "u2");
            // The two selected vote items are joined as a|b, both in the JSON and as the default
            // result, and Count 2 is kept.
            Assert.Contains("\"Selected\":\"a|b\",\"Count\":2,\"ViewData\":false,\"Items\":[\"a\",\"b\",\"c\"]", task.URLTemplateContent);
            Assert.Equal("a|b", task.DefaultResult);
        }

        [Theory]
        [InlineData(true, "NOT_FOUND_APPROVAL_RULE")]
        [InlineData(false, "NOT_FOUND_VOTE_RULE")]
        public void AnApprovalOrVoteTaskWithNoRuleCannotStart(bool approval, string code)
        {
            // Without an approval or vote rule, starting the process fails with the code that
            // matches the task type.
            UserTask unit = User(approval ? (UserTask)new ApprovalTask() : new VoteTask(), "'u1'");

            Assert.Contains(code, Assert.Throws<VALRELIOProcessInstanceException>(() => Caller.Start(Caller.Line("none", unit), "u1")).Message);
        }

        [Fact]
        public void ATriggerLocksTheTaskAndSendsAChildToTheChosenUser()
        {
            var apply = Caller.UserTask("apply", "'u1'");
            apply.TriggerRuleHandler.Rules.Add(new TriggerRule { Lock = true, Topics = new("'check it'"), UI = { URL = { Value = "'/check'" } }, Approval = { Items = { Item("done", true) } } });
            // The listener on start runs a handler whose action is approve; the test checks that
            // the context's nextAction holds approve after Start.
            apply.Listeners.Add(new Listener { Action = "start", RealAction2 = "advance", Handlers = { new TriggerActionHandler { Action = { Action = "approve" } } } });
            var process = Caller.Line("trigger", apply);
            ProcessInstance pi = Caller.Start(process, "u1");
            Assert.Equal("approve", WorkflowContextManager.ManagedContext.GetString("nextAction", null, false));
            Task task = Assert.Single(Caller.Active(pi));

            var control = new TaskControl();
            // SetPrevItem places an item with the selected executor x1 under the control, and the
            // trigger later sends its child to that executor.
            new TaskControlItem { Executors = { new TaskExecutor("x1", "Xu") { Selected = true } } }.SetPrevItem(control);
            Caller.Begin("u1", "trigger", false, control);
            WorkflowContextManager.ManagedContext.Set("task", task);
            pi = new ProcessInstance { Node = process };
            pi.LoadFromTask(task);
            // Signalling trigger locks the task, which stays Running, and gives the child the
            // rule's topics, URL and default result done.
            pi.GetUnitInstanceByTask(task).Signal("trigger");

            Task child = Assert.Single(task.Children, c => c.TryGetExecutor("x1") != null);
            Assert.Equal((TaskStatus.Running, "check it", "/check", "done"), (task.Status, child.Topics, child.URL, child.DefaultResult));
            Assert.Contains("\"Items\":[\"done\"]", child.URLTemplateContent);
        }
    }
}
