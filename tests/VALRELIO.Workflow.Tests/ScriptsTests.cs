/*
 * Runs script tasks, service tasks and the scripts in rules and properties, and checks what they
 * can see and call. RunService wraps a service in a process of a "call" task then "check", starts
 * it with data "7" and requires the "answered" property script to have changed the process
 * variable from 'no' to 'yes'. Services are reached in three ways: an IBaseEntityService
 * registered by name, a static or instance method of a type named by its full name, and an HTTP
 * post to a local listener. Other tests set the process entity and watch how often it is loaded,
 * and call the context helpers from a script and outside a run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Tasks;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Tasks;
using Xunit;

namespace VALRELIO.Workflow.Tests
{
    public class ScriptsTests
    {
        public class Order : IEntity
        {
            public string TypeName => "Order";
            public long? EntityKey { get; set; }
            public int Amount { get; set; }
        }

        /// <summary>
        /// Test service: GetEntity counts loads and always returns an order with Amount 500, and
        /// Ship records its result so the service test can read it.
        /// </summary>
        public class Orders : IBaseEntityService
        {
            public int Loads;
            public string Shipped;
            public IEntity GetEntity(long id) { Loads++; return new Order { EntityKey = id, Amount = 500 }; }
            public string Ship(long id, string to) { return Shipped = id + " to " + to; }
        }

        /// <summary>
        /// Shared by the method-call cases, each of which clears it first and then reads back the
        /// last call.
        /// </summary>
        private static string _called;
        public static string Echo(string s) { return _called = "static " + s; }
        public string Shout(string s) { return _called = "instance " + s; }
        public string Boxes(int n) { return _called = "boxes " + n; }

        /// <summary>
        /// Property script run after the service call; RunService asserts its 'yes', so every
        /// service test also proves property scripts ran.
        /// </summary>
        private const string SetAnswered = "pi.Task.FindVariableByName('answered').Value = 'yes'";

        private static ProcessInstance RunService(Service service)
        {
            service.Properties.Add(new Property { ID = "answered", Value = SetAnswered });
            var call = new ServiceTask { Code = "call", Name = "call" };
            call.ServiceHandler.Service = service;
            var process = Caller.Line("svc", call, Caller.UserTask("check", "'u1'"));
            process.Properties.Add(new Property { ID = "answered", Value = "'no'" });
            ProcessInstance pi = Caller.Start(process, "u1", new Dictionary<string, object> { { "data", "7" } });
            Assert.Equal("check", Assert.Single(Caller.Active(pi)).UnitCode);
            Assert.Equal("yes", pi.Task.FindVariableByName("answered").Value);
            return pi;
        }

        [Fact]
        public void AScriptTaskRunsItsScriptThenItsPropertyScriptsAndGoesOn()
        {
            var calc = new ScriptTask { Code = "calc", Name = "calc" };
            // With amount 21 the script writes "twice 42" to the task's remark.
            calc.ScriptHandler.Script.ScriptString = "task.Remark = 'twice ' + (amount * 2)";
            calc.ScriptHandler.Script.Properties.Add(new Property { ID = "seen", Value = "pi.Task.Remark = remark" });
            calc.ScriptHandler.Script.Properties.Add(new Property { ID = "total", Value = "pi.Task.FindVariableByName('total').Value = String(amount * 2)" });
            var process = Caller.Line("calc", calc, Caller.UserTask("check", "'u1'"));
            // The variable is typed int, so GetValue returns 42 as a number although the script
            // stores String(42).
            process.Properties.Add(new Property { ID = "total", Type = "int", Value = "0" });

            ProcessInstance pi = Caller.Start(process, "u1", new Dictionary<string, object> { { "amount", 21 } });

            Task done = pi.Task.Children.Find(t => t.UnitCode == "calc");
            Assert.False(done.Active);
            Assert.Equal("twice 42", done.Remark);
            Assert.Equal(42, pi.Task.FindVariableByName("total").GetValue());
            Assert.Equal("twice 42", pi.Task.Remark); // the remark the script set, not the one its first run saw
            Assert.Equal("check", Assert.Single(Caller.Active(pi)).UnitCode);
        }

        [Fact]
        public void AServiceTaskCallsARegisteredServiceWithItsParameterScripts()
        {
            var orders = new Orders();
            ServiceFactory.Register("Order", orders);
            // Parameters are bound by name: id takes data "7" and to the literal 'Ann', so Ship
            // returns "7 to Ann".
            RunService(new Service { ServiceName = "Order", MethodName = "Ship", Parameters = { new ServiceParameter { Name = "id", Value = "data" }, new ServiceParameter { Name = "to", Value = "'Ann'" } } });
            Assert.Equal("7 to Ann", orders.Shipped);
        }

        [Theory]
        [InlineData("Echo", "data", "static 7")]
        [InlineData("Shout", "data", "instance 7")]
        [InlineData("Boxes", "data * 2", "boxes 14")]
        public void AServiceTaskCallsAMethodOfATypeNamedByString(string method, string parameter, string called)
        {
            _called = null;
            // DllService calls the method on this class by its full type name; with data "7",
            // "data * 2" evaluates to 14 and Boxes records "boxes 14".
            RunService(new Service { ServiceName = typeof(ScriptsTests).FullName, MethodName = method, MemberName = method, DllService = true, Parameters = { new ServiceParameter { Name = "s", Value = parameter } } });
            Assert.Equal(called, _called);
        }

        [Fact]
        public async System.Threading.Tasks.Task AServiceTaskPostsToAWebServiceAndReadsItsXmlAnswer()
        {
            // Binding to port 0 makes the system pick a free loopback port, which the listener
            // then takes once the probe is stopped.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            string received = null;
            // The server answers exactly one request: it records the path and the body, then
            // replies with a small XML document.
            var server = System.Threading.Tasks.Task.Run(() =>
            {
                HttpListenerContext http = listener.GetContext();
                received = http.Request.Url.AbsolutePath + "?" + new StreamReader(http.Request.InputStream).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes("<quote>42</quote>");
                http.Response.ContentType = "text/xml";
                http.Response.OutputStream.Write(answer, 0, answer.Length);
                http.Response.Close();
            });
            try
            {
                RunService(new Service { ServiceName = string.Format("http://127.0.0.1:{0}/svc", port), MethodName = "Quote", MemberName = "Quote", WebService = true, Parameters = { new ServiceParameter { Name = "id", Value = "data" }, new ServiceParameter { Name = "to", Value = "'Ann & Bob'" }, new ServiceParameter { Name = "note", Value = "null" } } });
                await server.WaitAsync(TimeSpan.FromSeconds(10));
                // The request path is the service URL plus the method name, and the body is
                // form-encoded: "&" becomes %26, spaces become "+" and a null parameter is sent
                // empty.
                Assert.Equal("/svc/Quote?id=7&to=Ann+%26+Bob&note=", received);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void AConditionOnTheTasksEntityChoosesTheBranchAndLoadsItOnce()
        {
            var orders = new Orders();
            ServiceFactory.Register("Order", orders);
            var gateway = new ExclusiveGateway { Code = "gw", Name = "gw" };
            var apply = Caller.UserTask("apply", "'u1'");
            ((UserRule)apply.UserRuleHandler.Rules[0]).Topics.Value = "Order.Amount + ' ' + data1";
            var process = Caller.Line("order", apply, gateway);
            // Naming "Order" as the process entity lets scripts use Order, loaded through the
            // registered Orders service with the key from data.
            process.Entity.Ref = "Order";
            // Amount 500 fails this first condition, so the gateway takes the added flow into big.
            gateway.OutputFlows[0].Condition = new Expression("Order.Amount <= 100");
            var big = process.Add(Caller.UserTask("big", "'boss'"));
            ((UserRule)big.UserRuleHandler.Rules[0]).Topics.Value = "Order.Amount + ' ' + data1 + ' ' + unit.Code + ' ' + process.Code + ' ' + nodeTask.UnitCode";
            process.Connect(gateway, big, "Order.Amount > 100");
            process.Connect(big, process.TryGetUnitByID("end", false));

            ProcessInstance pi = Caller.Start(process, "u1", new Dictionary<string, object> { { "data", "7" } });
            Task applyTask = Assert.Single(Caller.Active(pi));
            Assert.Equal("500 7", applyTask.Topics);
            // A single load during the whole start run shows the entity is loaded once and reused
            // by every script in that run.
            Assert.Equal(1, orders.Loads);
            pi = Caller.Advance(process, applyTask, "u1");

            // Big's topics also see unit, process and nodeTask, giving "500 7 big order big".
            Assert.Equal("500 7 big order big", Assert.Single(Caller.Active(pi)).Topics);
            Assert.Equal(2, orders.Loads); // once in each call
        }

        [Fact]
        public void ScriptsSeeTheVariablesKeysAndEntitiesSetBeforeThem()
        {
            ServiceFactory.Register("Order", new Orders());
            var apply = Caller.UserTask("apply", "'u1'");
            // longData1 holds data "9", so the note reads "n9" and apply's topics read "with n9".
            apply.Properties.Add(new Property { ID = "note", Value = "'n' + longData1" });
            ((UserRule)apply.UserRuleHandler.Rules[0]).Topics.Value = "'with ' + note";
            var process = Caller.Line("trip", apply);
            process.Entity.Ref = "Order";
            process.Properties.Add(new Property { ID = "dest", Value = "'Oslo'" });
            // The start rule's topics see the process property dest, the start data and the entity
            // at once: "Trip to Oslo for 9 of 500".
            process.StartRuleHandler.Rules[0] = new StartRule { Topics = new MultiLangExpression("'Trip to ' + dest + ' for ' + data + ' of ' + Order.Amount") };

            ProcessInstance pi = Caller.Start(process, "u1", new Dictionary<string, object> { { "data", "9" } });

            Assert.Equal("Trip to Oslo for 9 of 500", pi.Task.Topics);
            Assert.Equal("with n9", Assert.Single(Caller.Active(pi)).Topics);
        }

        [Fact]
        public void ScriptsCallTheContextHelpersWhichFailOutsideARun()
        {
            var check = Caller.UserTask("check", "'u1'");
            ((UserRule)check.UserRuleHandler.Rules[0]).Topics.Value = "var m = importNamespace('VALRELIO.Workflow.ProcessInstances').ProcessContextManager; m.Unit().Code + ' ' + m.Process().Code + ' ' + m.GetCurrentUserFID() + ' ' + region";
            var process = Caller.Line("help", check);

            ProcessInstance pi = Caller.Start(process, "u1", new Dictionary<string, object> { { "region", "north" } });
            Assert.Equal("check help u1 north", Assert.Single(Caller.Active(pi)).Topics);

            // A run begun with no process loaded makes Process() throw an exception whose message
            // contains NOT_FOUND_PROCESS_IN_CONTEXT.
            Caller.Begin("u1", "advance");
            var error = Assert.Throws<VALRELIOProcessInstanceException>(() => ProcessContextManager.Process());
            Assert.Contains("NOT_FOUND_PROCESS_IN_CONTEXT", error.Message);
        }
    }
}
