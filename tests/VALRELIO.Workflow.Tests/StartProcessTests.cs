/*
 * Tests starting a process. A successful start activates the process task and its first user task,
 * filling in topics, data, sponsor, variables and executors. An input property with no value, or a
 * start rule whose condition is false, makes the start throw a VALRELIOProcessInstanceException
 * whose message carries an error code.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Tasks;
using Xunit;

namespace VALRELIO.Workflow.Tests
{
    public class StartProcessTests
    {
        [Fact]
        public void StartMakesTheProcessTaskAndTheFirstUserTaskActive()
        {
            // The executor expression lists id:name pairs, and only the ids u1 and u2 are expected
            // as executors.
            var apply = Caller.UserTask("apply", "'u1:Ann,u2:Bob'");
            var process = Caller.Line("leave", apply);
            process.Properties.Add(new Property { ID = "days", Name = "Days", Value = "2", Type = "int" });

            // The start data "7" becomes Data1 and shows up in the topics as "leave(7)".
            ProcessInstance pi = Caller.Start(process, "creator", new Dictionary<string, object> { { "data", "7" } });

            Task flow = pi.Task;
            Assert.True(flow.Active);
            Assert.Equal("leave", flow.ProcessCode);
            Assert.Equal("leave(7)", flow.Topics);
            Assert.Equal("7", flow.Data1);
            Assert.Equal("creator", flow.GetSponsor().ID);
            // The property's value "2" becomes a process variable named days.
            Assert.Equal("2", flow.FindVariableByName("days").Value);

            Task start = flow.Children.Find(t => t.UnitCode == "start");
            // The start event gets a task but is already inactive once flow moves on. It is also
            // the single previous task of apply.
            Assert.False(start.Active);
            Task first = Assert.Single(Caller.Active(pi));
            Assert.Equal("apply", first.UnitCode);
            Assert.Same(start, Assert.Single(first.Prevs));
            Assert.Equal(new[] { "u1", "u2" }, Caller.ExecutorIDs(first));
            Assert.False(string.IsNullOrEmpty(first.Topics));
        }

        [Fact]
        public void AnInputPropertyWithNoValueStopsTheStart()
        {
            var process = Caller.Line("leave", Caller.UserTask("apply", "'u1'"));
            // An input property with no Value, and no start data for it, leaves the input empty.
            process.Properties.Add(new Property { ID = "days", Name = "Days", IsInput = true });

            var error = Assert.Throws<VALRELIOProcessInstanceException>(() => Caller.Start(process, "creator"));
            Assert.Contains("INPUT_VARIABLE_EMPTY", error.Message);
        }

        [Fact]
        public void NoMatchingStartRuleStopsTheStart()
        {
            var process = Caller.Line("leave", Caller.UserTask("apply", "'u1'"));
            // With the first start rule's condition set to false, no start rule matches.
            process.StartRuleHandler.Rules[0].Condition.Value = "false";

            var error = Assert.Throws<VALRELIOProcessInstanceException>(() => Caller.Start(process, "creator"));
            Assert.Contains("NOT_FOUND_START_RULE", error.Message);
        }
    }
}
