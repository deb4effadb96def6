/*
 * Builds small processes of an "apply" task followed by a "review" unit, starts them as user u1,
 * then either previews the review step into a TaskControl tree or advances into it for real, and
 * checks the items or tasks that come out. Preview runs the unit on a fresh ProcessInstance inside
 * an "advanceQuery" run, so only the TaskControl tree is filled. The hand-back test feeds an
 * edited preview tree into an "advance" run. All steps pass values through
 * WorkflowContextManager.ManagedContext, and the keys are set only after Caller.Begin. The last
 * tests cover skip conditions and free tasks that start again or end ad hoc.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Tasks;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Tasks;
using Xunit;

namespace VALRELIO.Workflow.Tests
{
    using Process = VALRELIO.Workflow.Process.Process;

    /// <summary>
    /// Multi-instance, skip and free task.
    /// </summary>
    public class MultiInstanceTests
    {
        /// <summary>
        /// Minimal entity for the instance lists: executor scripts read Owner through
        /// MultiInstanceObject.DataObject.Owner, and the preview copies TypeName into an item's
        /// Key1 and EntityKey into its Data1, so the order with key 2 gives ("mi.review",
        /// "Shop.Order", "2").
        /// </summary>
        public class Order : IEntity
        {
            public string TypeName { get { return "Shop.Order"; } }
            public long? EntityKey { get; set; }
            public string Owner { get; set; }
        }

        /// <summary>
        /// Process "mi": apply assigned to u1, then review, whose executors come from the
        /// expression executors and whose instances come from the context value named list; with
        /// byExecutor the tests expect one item flagged AllocIndependent instead of one child item
        /// per entry.
        /// </summary>
        private static Process Review(string executors, string list, bool byExecutor = false)
        {
            var review = Caller.UserTask("review", executors);
            review.MultiInstance = new MultiInstance { Enabled = true, Value = list, ByExecutor = byExecutor };
            return Caller.Line("mi", Caller.UserTask("apply", "'u1'"), review);
        }

        /// <summary>
        /// Previews unit as the step after task on a scratch instance (no real task changes), as the caller's
        /// preview of the next step does; the item of task is the control. Returns the unit's instance.
        /// </summary>
        private static UnitInstance Preview(Process process, Task task, string unit, TaskControl control, string key = null, object value = null)
        {
            // Copying the task's process and unit codes makes control stand for the item of task,
            // so the unit started below hangs its item under control.NextItems.
            control.ProcessCode = task.ProcessCode;
            control.UnitCode = task.UnitCode;
            Caller.Begin("u1", "advanceQuery", true, control);
            IContext root = WorkflowContextManager.ManagedContext;
            root.Set("taskControlItem", control);
            if (key != null)
                root.Set(key, value);
            // The unit instance belongs to a new ProcessInstance over process that is not loaded
            // from the real task, so starting it cannot touch the real instance's tasks.
            UnitInstance ui = new ProcessInstance { Node = process }.CreateUnitInstance(process.TryGetUnitByID(unit, false));
            ui.Start();
            return ui;
        }

        [Fact]
        public void APreviewGivesOneItemPerEntityUnderAGroupItem()
        {
            // each instance's executor script sees its MultiInstanceObject
            var process = Review("MultiInstanceObject.DataObject.Owner", "orders");
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];
            var orders = new List<IEntity> { new Order { EntityKey = 1, Owner = "o1" }, new Order { EntityKey = 2, Owner = "o2" } };

            var control = new TaskControl();
            Preview(process, apply, "review", control, "orders", orders);

            // The unit gets one group item with CreateTask false, and under it one child per
            // entity in list order; child i carries Key1 "Shop.Order", Data1 i + 1 and the single
            // executor "o" + (i + 1).
            TaskControlItem group = Assert.Single(control.NextItems);
            Assert.Equal("mi.review", group.UnitFCode);
            Assert.False(group.CreateTask);
            Assert.Equal(2, group.NextItems.Count);
            for (int i = 0; i < 2; i++)
            {
                TaskControlItem item = group.NextItems[i];
                Assert.Equal(("mi.review", "Shop.Order", (i + 1).ToString()), (item.UnitFCode, item.Key1, item.Data1));
                Assert.Equal("o" + (i + 1), Assert.Single(item.Executors).ID);
            }
        }

        [Fact]
        public void ExecutorInstancesSeeTheirExecutorUnderItsKey()
        {
            var process = Review("executor.ID", "reviewers");
            ((UserRule)((UserTask)process.TryGetUnitByID("review", false)).UserRuleHandler.Rules[0]).Topics = new MultiLangExpression("'for ' + executor.Name");
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];
            // Here the instance list is built from executors rather than entities; each entry's
            // executor is what the expressions above read as executor.
            var reviewers = ProcessContextManager.MultiInstanceObjectByExecutor(new List<TaskExecutor> { new TaskExecutor("a", "Ann"), new TaskExecutor("b", "Bob") });

            var control = new TaskControl();
            Preview(process, apply, "review", control, "reviewers", reviewers);

            var items = Assert.Single(control.NextItems).NextItems;
            Assert.Equal(new[] { "for Ann", "for Bob" }, items.ConvertAll(i => i.Topics).ToArray());
            Assert.Equal(new[] { "a", "b" }, items.ConvertAll(i => i.Executors[0].ID).ToArray());
        }

        [Fact]
        public void ByExecutorAllocatesIndependentlyInsteadOfSplitting()
        {
            // With ByExecutor set and the fixed list 'a,b', no "reviewers" value is put into the
            // context, and the preview still yields one item flagged AllocIndependent with no
            // children.
            var process = Review("'a,b'", "reviewers", true);
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];

            var control = new TaskControl();
            Preview(process, apply, "review", control);

            TaskControlItem item = Assert.Single(control.NextItems);
            Assert.True(item.AllocIndependent);
            Assert.Empty(item.NextItems);
        }

        [Fact]
        public void AnEmptyListLetsTheUnitCompleteByItself()
        {
            var process = Review("'a'", "orders");
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];

            // An empty entity list creates no instances, and the unit instance is left flagged
            // AutoComplete.
            UnitInstance ui = Preview(process, apply, "review", new TaskControl(), "orders", new List<IEntity>());

            Assert.True(ui.AutoComplete);
        }

        [Fact]
        public void ASkippedUnitCompletesByItselfWithNoExecutorsCopiesOrPredefineds()
        {
            var review = Caller.UserTask("review", "'a'");
            // The preview sets amount to 50, so this condition is true and the unit is skipped.
            review.Skip = "amount < 100";
            // The copy rule would add executor 'c'; the asserts below show that a skipped unit's
            // item gets no CC, no executors and no predefineds.
            review.CCRuleHandler.Rules.Add(new CCRule { ExecutorExpression = "'c'", ExecutorCount = -1 });
            var process = Caller.Line("skip", Caller.UserTask("apply", "'u1'"), review);
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];

            var control = new TaskControl();
            UnitInstance ui = Preview(process, apply, "review", control, "amount", 50);

            TaskControlItem item = Assert.Single(control.NextItems);
            Assert.True(ui.AutoComplete);
            Assert.Empty(item.Executors);
            Assert.Null(item.CC);
            Assert.Empty(item.Predefineds);
        }

        [Theory]
        [InlineData("entities", "1 o1 Review 1|2 o2 Review 2|3 o3 Review 3")]
        [InlineData("skip", "2 o2 Review 2|3 o3 Review 3")] // the first instance skips on its own object
        [InlineData("executors", " o1 Review by Ola| o2 Review by Oda")] // no data: instances still keep their own rule values
        [InlineData("byExecutor", null)]
        public void AdvancingIntoAMultiInstanceUnitMakesOneTaskPerEntry(string list, string expected)
        {
            // Four cases: "entities" makes one task per order, each assigned to its Owner; "skip"
            // drops order 1's instance; "executors" takes its instances from two executors, which
            // carry no Data1; "byExecutor" makes one task with sub-tasks, so expected is unused.
            bool byExecutor = list == "byExecutor", overExecutors = list == "executors";
            // The executor expression matches the case: a fixed 'id:Name' list for byExecutor,
            // each entry's executor ID, or each order's Owner.
            var process = Review(byExecutor ? "'e1:Eve,e2:Eli'" : overExecutors ? "executor.ID" : "MultiInstanceObject.DataObject.Owner", "orders", byExecutor);
            var review = (UserTask)process.TryGetUnitByID("review", false);
            var rule = (UserRule)review.UserRuleHandler.Rules[0];
            // For entity lists Data is the order key, so the topics read "Review 1", "Review 2";
            // the executors case uses the executor's name instead.
            rule.Topics = new MultiLangExpression(overExecutors ? "'Review by ' + executor.Name" : "'Review ' + MultiInstanceObject.Data");
            rule.UI.URL = new Expression("'/review'");
            if (list == "skip")
                review.Skip = "MultiInstanceObject.DataObject.Owner == 'o1'";
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];
            object orders = overExecutors
                ? ProcessContextManager.MultiInstanceObjectByExecutor(new List<TaskExecutor> { new TaskExecutor("o1", "Ola"), new TaskExecutor("o2", "Oda") })
                : new List<IEntity> { new Order { EntityKey = 1, Owner = "o1" }, new Order { EntityKey = 2, Owner = "o2" }, new Order { EntityKey = 3, Owner = "o3" } };
            if (list == "skip")
            {
                var preview = new TaskControl();
                Preview(process, apply, "review", preview, "orders", orders);
                // The preview keeps an item for the skipped instance but gives it no executors,
                // which shows up as "" first in the joined list.
                Assert.Equal(new[] { "", "o2", "o3" }, preview.NextItems[0].NextItems.ConvertAll(i => string.Join(",", i.Executors.ConvertAll(e => e.ID))).ToArray());
            }

            // The real advance receives the same list under "orders", and the review instances are
            // created from it.
            ProcessInstance pi = Caller.Advance(process, apply, "u1", new Dictionary<string, object> { { "orders", orders } });

            List<Task> reviews = Caller.Active(pi);
            if (byExecutor)
            {
                // ByExecutor gives one review task whose SubTask children hold one executor each,
                // e1 and e2, in list order.
                List<Task> shares = Assert.Single(reviews).Children.FindAll(c => c.Kind == TaskKind.SubTask);
                Assert.Equal(new[] { "e1", "e2" }, shares.ConvertAll(t => Caller.ExecutorIDs(t)[0]).ToArray());
                return;
            }
            // Each task is formatted as "Data1 executor topics", for example "2 o2 Review 2"; in
            // the executors case Data1 is empty, so each entry starts with a space.
            Assert.Equal(expected, string.Join("|", reviews.ConvertAll(t => t.Data1 + " " + Caller.ExecutorIDs(t)[0] + " " + t.Topics)));
            // The advance leaves its tree in the context under "taskControl"; comparing its
            // group's children with the tasks by Data1 proves the tree matches the tasks one for
            // one.
            TaskControl control = WorkflowContextManager.ManagedContext.GetT<TaskControl>("taskControl", false);
            Assert.Equal(reviews.ConvertAll(t => t.Data1), Assert.Single(control.NextItems).NextItems.ConvertAll(i => i.Data1)); // a skipped instance's item leaves
        }

        [Fact]
        public void AdvancingIntoASkippedUnitGoesStraightOn()
        {
            var review = Caller.UserTask("review", "'a'");
            review.Skip = "amount < 100";
            var process = Caller.Line("skip", Caller.UserTask("apply", "'u1'"), review);
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];

            // Because amount 50 meets the skip condition, the advance passes through review to the
            // end, so the process task is no longer active and the review task never lists 'a' as
            // an executor.
            ProcessInstance pi = Caller.Advance(process, apply, "u1", new Dictionary<string, object> { { "amount", 50 } });

            Assert.False(pi.Task.Active);
            Assert.DoesNotContain("a", Caller.ExecutorIDs(pi.Task.Children.Find(t => t.UnitCode == "review")));
        }

        [Fact]
        public void HandingBackThePreviewedItemsMakesOneTaskPerItemWithItsValues()
        {
            var process = Review("MultiInstanceObject.DataObject.Owner", "orders");
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];
            var orders = new List<IEntity> { new Order { EntityKey = 1, Owner = "o1" }, new Order { EntityKey = 2, Owner = "o2" } };
            var control = new TaskControl();
            Preview(process, apply, "review", control, "orders", orders);

            // the caller chooses the instances: their items go under the item of the task, selected
            TaskControlItem group = control.NextItems[0];
            // The loop walks a copy of the list, so it is unaffected if SetPrevItem removes items
            // from the group.
            foreach (TaskControlItem item in group.NextItems.ToArray())
            {
                item.SetPrevItem(control);
                item.Selected = true;
            }
            group.SetPrevItem(null);
            // With the group detached, index 1 is order 2's item; changing its executor to o9
            // shows that a handed-back value overrides the executor script's o2.
            control.NextItems[1].Executors[0].ID = "o9";
            // A real "advance" run over the edited tree: the instance is loaded from apply, apply
            // is finished as u1 and its unit completed, which creates one review task per selected
            // item.
            Caller.Begin("u1", "advance", false, control);
            WorkflowContextManager.ManagedContext.Set("taskControlItem", control);
            var pi = new ProcessInstance { Node = process };
            pi.LoadFromTask(apply);
            apply.Finish(new TaskExecutor("u1"), null);
            pi.GetUnitInstanceByTask(apply).Complete();

            List<Task> reviews = Caller.Active(pi);
            Assert.Equal(new[] { "1", "2" }, reviews.ConvertAll(t => t.Data1).ToArray());
            Assert.Equal(new[] { "o1", "o9" }, reviews.ConvertAll(t => Caller.ExecutorIDs(t)[0]).ToArray());
        }

        /// <summary>
        /// A free task named code, assigned to u1 by one rule with ExecutorCount -1, plus one
        /// default advance rule.
        /// </summary>
        private static FreeTask Free(string code)
        {
            var task = new FreeTask { Code = code, Name = code };
            task.UserRuleHandler.Rules.Add(new UserRule { ExecutorExpression = "'u1'", ExecutorCount = -1 });
            task.AdvanceRuleHandler.Rules.Add(new AdvanceRule());
            return task;
        }

        [Fact]
        public void AFreeTaskStartsAgainOnItselfBesidesFollowingItsFlows()
        {
            var process = Caller.Line("free", Free("note"), Caller.UserTask("review", "'u2'"));
            ProcessInstance pi = Caller.Start(process, "u1");
            Task note = Assert.Single(Caller.Active(pi));
            Assert.Equal(TaskType.Work, note.Type);

            // Advancing note creates the review task and also a new note task; the new note is
            // second in the active list, has the old note among its Prevs and u1 as its creator.
            pi = Caller.Advance(process, note, "u1");

            List<Task> active = Caller.Active(pi);
            Assert.Equal(new[] { "review", "note" }, active.ConvertAll(t => t.UnitCode).ToArray());
            Task again = active[1];
            Assert.Contains(note, again.Prevs);
            Assert.Equal("u1", again.Creator.ID);
        }

        [Fact]
        public void AFreeTaskWithNoFlowsIsAnAdhocEndTask()
        {
            var process = Caller.Line("free", Caller.UserTask("apply", "'u1'"), Free("note"));
            // Clearing note's output flows leaves the free task with nowhere to go: its preview
            // item is Adhoc and the real task is created with TaskType.End.
            process.TryGetUnitByID("note", false).OutputFlows.Clear();
            Task apply = Caller.Active(Caller.Start(process, "u1"))[0];

            var control = new TaskControl();
            Preview(process, apply, "note", control);
            Assert.True(Assert.Single(control.NextItems).Adhoc);

            ProcessInstance pi = Caller.Advance(process, apply, "u1");
            Task note = Assert.Single(Caller.Active(pi));
            Assert.Equal(TaskType.End, note.Type);
            Assert.Equal("u1", note.Creator.ID);
        }
    }
}
