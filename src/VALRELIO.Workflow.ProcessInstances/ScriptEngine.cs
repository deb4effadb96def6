/*
 * Builds and caches the context that workflow scripts run in for one node instance, then passes
 * scripts to the Scripts engine. DoCreateScriptContext fills one dictionary in a fixed order:
 * context data, task values and variables, aliases for the instance, entities named by task keys
 * up the parent chain, and multi-instance data. The Context getter rebuilds only when a state
 * string of context data and task values changes, or when a multi-instance object has appeared.
 * Otherwise it loads entities that were deferred because no earlier script named them. RunScript
 * stores the script text first, since entity loading searches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Scripts;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Workflow.ProcessInstances
{
    public class ScriptEngine
    {
        /// <summary>
        /// Cached script context, rebuilt by the Context getter; null until the first script runs.
        /// </summary>
        private IScriptContext context = null;

        /// <summary>
        /// Instance whose task, node and process feed the parameters; must be set before any script
        /// runs, since the Context getter reads its node.
        /// </summary>
        private NodeInstance _nodeInstance;
        public NodeInstance NodeInstance
        {
            get { return _nodeInstance; }
            set { _nodeInstance = value; }
        }

        /// <summary>
        /// Text of the script being run; entity loading checks it for names before fetching
        /// entities.
        /// </summary>
        private string _script;

        /// <summary>
        /// Entities no script has named yet, keyed by short name with values of the form name=id;
        /// DoLoadEntities loads and removes them once a later script mentions the short name.
        /// </summary>
        private Dictionary<string, string> _entities = new Dictionary<string, string>();

        private void DoLoadActionParameter(Dictionary<string, object> parameters)
        {
            // Runs first in DoCreateScriptContext, so later loaders that use DoChangeValue replace
            // entries of the same name, while loaders that test ContainsKey leave these in place.
            WorkflowContextManager.ManagedContext.GetData(parameters, true);
            WorkflowContextManager.ManagedContext.CurrentContext.GetData(parameters, true);
        }

        private void DoTaskVariableToParameter(Task task, Dictionary<string, object> parameters)
        {
            // Each variable replaces any entry of the same name, so of two variables sharing a
            // name the later one wins.
            for (int j = 0; j < task.Variables.Count; j++)
            {
                DoChangeValue(parameters, task.Variables[j].Name, task.Variables[j].GetValue());
            }
        }

        private long GetLongByString(string str)
        {
            // Yields 0 for null, empty, non-numeric or out-of-range text: "42" gives 42, "abc"
            // gives 0.
            if(string.IsNullOrEmpty(str))
            {
                return 0;
            }
            try
            {
                return long.Parse(str);
            }
            catch 
            {
                return 0;
            }

        }

        private void DoTaskToParameter(Task task, Dictionary<string, object> parameters)
        {
            // "task" is always replaced, while nodeTask, result and remark below are added only
            // when absent, so values already taken from context data win.
            DoChangeValue(parameters,"task",task);
            DoTaskVariableToParameter(task, parameters);

            if (parameters.ContainsKey("nodeTask"))
            { }
            else
                parameters.Add("nodeTask", task);

            if (parameters.ContainsKey("result"))
            { }
            else
                parameters.Add("result", task.Result);

            if (parameters.ContainsKey("remark"))
            { }
            else
                parameters.Add("remark", task.Remark);

            // Without Data1 none of the data keys are set, even when Data2 has a value.
            if (string.IsNullOrEmpty(task.Data1))
            {
                return;
            }

            DoChangeValue(parameters,"data", task.Data1);
            DoChangeValue(parameters,"data1", task.Data1);
            DoChangeValue(parameters,"data2", task.Data2);
            // With Data1 "15" and Data2 empty, longData1 is 15 and longData2 is 0.
            DoChangeValue(parameters,"longData1", this.GetLongByString(task.Data1));
            DoChangeValue(parameters,"longData2", this.GetLongByString(task.Data2));
        }

        private void DoLoadTaskParameter(Dictionary<string, object> parameters)
        {
            if (this._nodeInstance is UnitInstance)
            {
                UnitInstance unitInstance = (UnitInstance)this._nodeInstance;

                // The unit's own task goes first, then the process task's variables replace any
                // unit variables of the same name.
                DoTaskToParameter(unitInstance.Task, parameters);
                DoTaskVariableToParameter(unitInstance.ProcessInstance.Task, parameters);
            }
            else if (this._nodeInstance is ProcessInstance)
            {
                DoTaskToParameter(((ProcessInstance)this._nodeInstance).Task, parameters);
            }
            else if (this._nodeInstance is TransitionInstance)
            {
                // A transition has no task of its own, so it takes variables from the nodeTask
                // held in the current context, if there is one, and then from the process task.
                Task fromTask = WorkflowContextManager.ManagedContext.CurrentContext.TryGetT<Task>("nodeTask", true);
                if (fromTask != null)
                    DoTaskVariableToParameter(fromTask, parameters);
                DoTaskVariableToParameter(this._nodeInstance.ProcessInstance.Task, parameters);
            }

        }

        /// <summary>
        /// Replace-or-add, with the same effect as assigning through the indexer.
        /// </summary>
        private void DoChangeValue(Dictionary<string, object> parameters, string name, object value)
        {
            if (parameters.ContainsKey(name))
               parameters.Remove(name);
            parameters.Add(name, value);
        }

        private void DoLoadSelfParameter(Dictionary<string, object> parameters)
        {
            // A unit instance is published under several aliases, along with its node, process
            // instance and process; a process instance gets only processInstance and process;
            // other kinds get nothing.
            if (this._nodeInstance is UnitInstance)
            {
                DoChangeValue(parameters, "nodeInstance", _nodeInstance);
                DoChangeValue(parameters, "ni", _nodeInstance);

                DoChangeValue(parameters, "unitInstance", _nodeInstance);
                DoChangeValue(parameters, "ui", _nodeInstance);
                DoChangeValue(parameters, "unit", _nodeInstance.Node);

                DoChangeValue(parameters, "processInstance", _nodeInstance.ProcessInstance);

                DoChangeValue(parameters, "pi", _nodeInstance.ProcessInstance);
                DoChangeValue(parameters, "process", _nodeInstance.Process);
            }
            else if (this._nodeInstance is ProcessInstance)
            {
                DoChangeValue(parameters, "processInstance", _nodeInstance);
                DoChangeValue(parameters, "process", _nodeInstance.Process);
            }
        }

        private void DoLoadMultiInstanceParameter(Dictionary<string, object> parameters)
        {
            // Looked up in the current context under the node's FullCode followed by .MIObjct;
            // both entries below are added only when absent.
            MultiInstanceObject miObject = WorkflowContextManager.ManagedContext.CurrentContext.TryGetT<MultiInstanceObject>(string.Format("{0}.MIObjct", this.NodeInstance.Node.FullCode), true);
            if (miObject == null)
                return;

            if (parameters.ContainsKey("MultiInstanceObject"))
            { }
            else
                parameters.Add("MultiInstanceObject", miObject);

            // The data object is published under the key the object names, and skipped when that
            // key is empty.
            if (string.IsNullOrEmpty(miObject.DataObjectKey))
                return;

            if (parameters.ContainsKey(miObject.DataObjectKey))
            { }
            else
                parameters.Add(miObject.DataObjectKey, miObject.DataObject);
        }

        private Task DoGetTask()
        {
            Task task;

            var instance = this.NodeInstance;
            // An instance implementing ITaskSupport supplies its own task; any other instance
            // falls back to "task" in the current context.
            if (instance is ITaskSupport)
            {
                task = ((ITaskSupport)instance).Task;
            }
            else
            {
                task = WorkflowContextManager.ManagedContext.CurrentContext.TryGetT<Task>("task",true);
            }

            return task;
        }

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<ScriptEngine>();
        private IEntity DoLoadEntity(string name, string id,string key)
        {
            // Begin and end trace entries bracket the service lookup and the fetch.
            var time = logger.BeginWriteTraceLog(LogLevel.Middle, m => m("工作流内部获取实体-开始：[{0}],[{1}]", name, id));

            // The entity name selects the service; the id must parse as a long, or long.Parse
            // throws.
            var service = (IBaseEntityService)ServiceFactory.GetService(name);
            var entity = service.GetEntity(long.Parse(id));

            logger.EndWriteTraceLog(time, LogLevel.Middle, m => m("工作流内部获取实体-结束：[{0}],[{1}]", name, id));
            // Caching under the shortName.id key lets DoLoadEntityByValue reuse the entity instead
            // of fetching it again.
            WorkflowContextManager.ManagedContext.Set(key, entity);

            return entity;
        }

        private void DoLoadEntityParameter2(Dictionary<string, object> parameters,string name, string id)
        {
            // Resolution order: an existing short-name entry wins; then a shortName.id entry is
            // aliased; then an entry under the full name is aliased to both; then the entity is
            // fetched if the script uses the short name followed by a dot; otherwise it is
            // deferred. With short name order and id 12, the key is order.12.
            string shortName = StringUtils.GetNameOnly(name);
            string key = string.Format("{0}.{1}",shortName,id);

            if (parameters.ContainsKey(shortName))
                return ;

            if (parameters.ContainsKey(key))
            {
                parameters.Add(shortName, parameters[key]);
                return  ;
            }

            if (parameters.ContainsKey(name))
            {
                parameters.Add(key, parameters[name]);
                parameters.Add(shortName, parameters[name]);
                return  ;
            }

            if (_script.Contains(shortName + "."))
            {
                var entity = DoLoadEntity(name, id, key);
                parameters.Add(shortName, entity);
                parameters.Add(key, entity);
                // The full name now points to the same entity as the key.
                parameters[name] = parameters[key];

                return ;
            }

            // Deferred as name=id; a later entry with the same short name does not replace the
            // first.
            if (!_entities.ContainsKey(shortName))
                _entities.Add(shortName, string.Format("{0}={1}", name, id));
        }

        private void DoLoadEntityParameter3(Dictionary<string, object> parameters, string key1, string data1,string key2, string data2)
        {
            // A pair is used only when both its key and its data are non-empty.
            if (string.IsNullOrEmpty(key1) || string.IsNullOrEmpty(data1))
            { }
            else
            {
                DoLoadEntityParameter2(parameters,key1, data1);
                
            }

            if (string.IsNullOrEmpty(key2) || string.IsNullOrEmpty(data2))
            { }
            else
            {
                DoLoadEntityParameter2(parameters,key2, data2);
                
            }
        }

        private void DoLoadEntityParameterByTask(Dictionary<string,object> parameters, Task task)
        {
            DoLoadEntityParameter3(parameters, task.Key1, task.Data1, task.Key2, task.Data2);
        }

        private void DoLoadEntityParameter(Dictionary<string, object> parameters)
        {
            var task = DoGetTask();
            DoLoadEntityParameterByTask(parameters, task);

            // Walking up through the parents after the task itself means the nearest task's entity
            // wins, because DoLoadEntityParameter2 stops once the short name is present.
            task = task.Parent;
            while (task != null)
            {
                DoLoadEntityParameterByTask(parameters, task);
                task = task.Parent;
            }
        }

        private IScriptContext DoCreateScriptContext()
        {
          // This load order decides precedence between the loaders that overwrite and those that
          // only add.
          Dictionary<string, object> parameters = new Dictionary<string, object>();
          DoLoadActionParameter(parameters);
          DoLoadTaskParameter(parameters);
          DoLoadSelfParameter(parameters);
          DoLoadEntityParameter(parameters);
          DoLoadMultiInstanceParameter(parameters);

          return VALRELIO.Workflow.Scripts.ScriptEngine.CreateScriptContext(parameters);
        }




        private void DoLoadEntityByValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return ;

            // The value is name=id as stored by DoLoadEntityParameter2; the first part gives the
            // short name and, with the id, the cache key.
            string[] items = value.Split('=');

            string name = StringUtils.GetNameOnly(items[0]);
            string key = string.Format("{0}.{1}", name, items[1]);

            // The entity is already on the context, so nothing is loaded.
            if (this.context.ContainsParameter(name))
                return ;

            // The managed context cache filled by DoLoadEntity is tried before the service.
            IEntity entity = WorkflowContextManager.ManagedContext.TryGetT<IEntity>(key, false);

            if (entity == null)
                entity = this.DoLoadEntity(items[0], items[1], key);

            this.context.SetParameter(name, entity);

        }

        private void DoLoadEntities()
        {
            string success = null;

            foreach (KeyValuePair<string, string> pair in this._entities)
            {
                // Here a plain substring match on the short name is enough, unlike the
                // name-plus-dot test used while building.
                if (!_script.Contains(pair.Key))
                    continue;

                this.DoLoadEntityByValue(pair.Value);

                // Loaded keys are gathered here and removed after the loop, because removing from
                // a dictionary while enumerating it throws.
                if (!string.IsNullOrEmpty(success))
                    success = success + "," + pair.Key;
                else
                    success = pair.Key;
            }

            if(string.IsNullOrEmpty(success))
            {
                return ;
            }

            string[] successes;
            if (success.Contains(','))
            {
                successes = success.Split(',');
                for (int idx = 0; idx < successes.Length; idx++)
                {
                    this._entities.Remove(successes[idx]);
                }
            }
            else
            {
                this._entities.Remove(success);
            }
        }

        private string _state;

        /// <summary>
        /// What the parameters are built from: the context data, and the keys, result, remark and variables of the task
        /// and of the tasks above it.
        /// </summary>
        private string DoGetState()
        {
            StringBuilder state = new StringBuilder();
            Dictionary<string, object> data = new Dictionary<string, object>();
            DoLoadActionParameter(data);
            // Identity hash codes make a replaced object change the state even when its text is
            // the same.
            foreach (KeyValuePair<string, object> pair in data)
                state.AppendFormat(";{0}={1}#{2}", pair.Key, pair.Value, RuntimeHelpers.GetHashCode(pair.Value));
            // Each task in the parent chain adds its keys, data, result, remark and variables.
            for (Task task = DoGetTask(); task != null; task = task.Parent)
            {
                state.AppendFormat("|{0}={1};{2}={3};{4};{5}", task.Key1, task.Data1, task.Key2, task.Data2, task.Result, task.Remark);
                foreach (TaskVariable v in task.Variables)
                    state.AppendFormat(";{0}={1}", v.Name, v.Value);
            }
            return state.ToString();
        }

        private IScriptContext Context
        {
            get
            {
                string state = DoGetState();
                // Because && binds tighter than ||, the third test reads: the context lacks
                // MultiInstanceObject and one now exists in the current context. Any of the three
                // tests rebuilds the context and stores the new state.
                if (this.context == null || state != _state || !this.context.ContainsParameter("MultiInstanceObject") && WorkflowContextManager.ManagedContext.CurrentContext.TryGetT<MultiInstanceObject>(string.Format("{0}.MIObjct", this.NodeInstance.Node.FullCode), true) != null)
                {
                    this.context = this.DoCreateScriptContext();
                    _state = state;
                }
                else
                {
                    // With unchanged state, only entities deferred earlier are loaded, and only if
                    // the current script names them.
                    if (this._entities.Count == 0)
                    {

                    }
                    else
                    {
                        this.DoLoadEntities();
                    }
                }

                return this.context;
            }
        }

        public T RunScript<T>(string script)
        {
            if (string.IsNullOrEmpty(script))
                return default(T);

            // Set before reading Context, because entity loading searches this text.
            this._script = script;

            return VALRELIO.Workflow.Scripts.ScriptEngine.RunScript2<T>(script, this.Context);
        }

        public bool RunScriptByBool(string script)
        {
            // An empty script counts as true, and the literals true and false in any letter case
            // are answered without building a context.
            if (string.IsNullOrEmpty(script))
                return true;

            if (script.ToLower().Equals("true"))
                return true;

            if (script.ToLower().Equals("false"))
                return false  ;

            return this.RunScript<bool>(script);
        }
    }
}
