/*
 * Static lookups over WorkflowContextManager.ManagedContext.CurrentContext for the node instance,
 * node, unit instance, unit, process instance, process and task. It also holds helpers about the
 * current user's task executors and builders of MultiInstanceObject lists. TryGet methods return
 * null when something is missing. The plain-named ones throw VALRELIOProcessInstanceException or
 * leave a missing entry to GetT. Most lookups derive from the "nodeInstance" entry. The process
 * instance lookup falls back to the node instance's own process instance when "processInstance" is
 * absent.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.ProcessRepositoryEngines;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.ProcessInstances
{
    public class ProcessContextManager:TaskContextManager
    {
        #region NodeInstance

        public static NodeInstance TryGetNodeInstance()
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.TryGetT<NodeInstance>("nodeInstance", true);
        }

        public static NodeInstance NodeInstance()
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.GetT<NodeInstance>("nodeInstance", true);
        }

        #endregion

        #region Node

        public static Node TryGetNode()
        {
            NodeInstance ni = TryGetNodeInstance();
            // No node instance gives a null node rather than an exception.
            return ni == null ? null : ni.Node;
        }

        public static Node Node(IContext context=null)
        {
            Node node = TryGetNode();
            if (node == null)
            {
                // Throws both when no node instance is in the context and when the node instance
                // has no Node.
                throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_NODE_IN_CONTEXT);
            }
            return node;
        }

        #endregion

        #region UnitInstance

        public static UnitInstance TryGetUnitInstance(IContext context=null)
        {
            NodeInstance ni = TryGetNodeInstance();
            if (ni == null)
            {
                return null;
            }
            // A node instance that is not a UnitInstance yields null, the same as having no node
            // instance at all.
            if (ni is UnitInstance)
            {
                return (UnitInstance)ni;
            }
            return null;
        }
        public static UnitInstance UnitInstance(IContext context = null)
        {
            // Unlike TryGetUnitInstance, a missing entry is left to GetT. A node instance that is
            // not a UnitInstance throws NOT_FOUND_NODE_INSTANCE_IN_CONTEXT.
            NodeInstance nodeInstance = NodeInstance();
            if (nodeInstance is UnitInstance)
            {
                return (UnitInstance)nodeInstance;
            }
            throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_NODE_INSTANCE_IN_CONTEXT);
        }
        #endregion

        #region Unit

        public static Unit TryGetUnit(IContext context = null)
        {
            Node node = TryGetNode();
            if (node == null)
            {
                return null;
            }
            if (node is Unit)
            {
                return (Unit)node;
            }
            return null;
        }
        public static Unit Unit(IContext context = null)
        {
            Unit unit = TryGetUnit(context);
            if (unit == null)
            {
                // The NOT_FOUND_NODE_IN_CONTEXT code is also used for a node that exists but is
                // not a Unit.
                throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_NODE_IN_CONTEXT);
            }

            return unit;
        }
        #endregion

        #region ProcessInstance
        public static ProcessInstance TryGetProcessInstance()
        {
            // The direct "processInstance" entry wins, and only when it is absent does the lookup
            // go through the node instance.
            ProcessInstance processInstance = WorkflowContextManager.ManagedContext.CurrentContext.TryGetT<ProcessInstance>("processInstance",false);
            if (processInstance == null)
            {
                NodeInstance ni = TryGetNodeInstance();
                if (ni == null)
                {
                    return null;
                }
                return ni.ProcessInstance;
            }
            return processInstance;
        }
        public static ProcessInstance ProcessInstance()
        {
            // Reads only the "processInstance" entry, without the node instance fallback that
            // TryGetProcessInstance uses.
            return WorkflowContextManager.ManagedContext.CurrentContext.GetT<ProcessInstance>("processInstance", false);
        }
        #endregion

        #region Process
        public static Process.Process TryGetProcess()
        {
            ProcessInstance pi = TryGetProcessInstance();
            return pi == null ? null : pi.Process;
        }

        public static Process.Process Process()
        {
            Process.Process gp = TryGetProcess();
            if (gp == null)
            {
                throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_PROCESS_IN_CONTEXT);
            }
            return gp;
        }

        #endregion

        #region Process Repository
        public static Process.Process GetProcess(string code, int version = 0)
        {
            IProcessRepositoryEngine processRepositoryEngine = ProcessRepositoryEngineFactory.CreateInstance();
            
            // A repository engine is created on each call, and the code and version are passed
            // through unchanged.
            return processRepositoryEngine.GetDeployedProcess(code, version);
        }
        #endregion
        public static List<TaskExecutor> GetDefaultUserTaskExecutor()
        {
            // Returns whatever GetCurrentUser returns.
            return GetCurrentUser();
        }

        public static Task Task(IContext context = null)
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.GetT<Task>("task", true);
        }

        public static List<TaskExecutor> GetCurrentUserTaskExecutor()
        {
            List<TaskExecutor> executors = new List<TaskExecutor>();

            // With no node task, the result is an empty list.
            Task nodeTask = TryGetNodeTask();

            if (nodeTask == null)
            {
                return executors;
            }

            // Executors come from the node task first, and the current TaskControlItem's executors
            // are used only when that yields none.
            nodeTask.GetExecutors(executors, null, false, false);

            if (executors.Count == 0)
            {
                //取item的executor
                TaskControlItem item = TryGetTaskControlItem();

                if (item == null)
                {
                    return executors;
                }

                executors.AddRange(item.Executors);
            }

            return executors;
        }


        public static bool CurrentUserTaskExecutorIsCU()
        {
            List<TaskExecutor> executors = GetCurrentUserTaskExecutor();

            // Only a list of exactly one executor can match. Its ID and the current user's FID are
            // each reduced by StringUtils.GetFileName with '/' before comparing. An empty list or
            // a list of several executors gives false.
            if (executors.Count == 1)
            {
                string id = StringUtils.GetFileName(executors[0].ID, '/');
                string cu = StringUtils.GetFileName(GetCurrentUserFID(), '/');

                return id.Equals(cu);
            }

            return false;
        }

        public static bool CurrentUserTaskExecutorIsNULL()
        {
            List<TaskExecutor> executors = GetCurrentUserTaskExecutor();
            return executors.Count == 0;
        }

        public static bool CurrentUserTaskExecutorContainsCU()
        {
            List<TaskExecutor> executors = GetCurrentUserTaskExecutor();

            String cuFID = GetCurrentUserFID();

            string cu = StringUtils.GetFileName(GetCurrentUserFID(), '/');

            for (int i = 0; i < executors.Count; i++)
            {
                string id = executors[i].ID;

                // An executor matches on an exact ID, on equal GetFileName parts, or when the
                // user's FID starts with the executor ID plus '/'. For example, executor
                // "org/dept" matches user "org/dept/u1" through the last test.
                if (id.Equals(cuFID) || StringUtils.GetFileName(id, '/').Equals(cu) || cuFID.StartsWith(id + "/"))
                {
                    return true;
                }


            }
            return false;
        }

        public static List<MultiInstanceObject> MultiInstanceObjectByExecutor(List<TaskExecutor> executors)
        {
            List<MultiInstanceObject> objs = new List<MultiInstanceObject>();

            // Builds one object per executor, holding that executor both in Executors and as
            // DataObject under the key "executor". An empty list gives an empty result.
            for (int i = 0; i < executors.Count; i++)
            {
                MultiInstanceObject mo = new MultiInstanceObject();              
                mo.Executors.Add(executors[i]);
                objs.Add(mo);

                mo.DataObjectKey = "executor";
                mo.DataObject = executors[i];
            }

            return objs;
        }

        public static List<MultiInstanceObject> MultiInstanceObjectByCExecutor()
        {
            List<TaskExecutor> executors = GetCurrentUserTaskExecutor();
            return MultiInstanceObjectByExecutor(executors);
        }

        public static List<MultiInstanceObject> MultiInstanceObjectByEntity(System.Collections.IList entities,string name="")
        {
            List<MultiInstanceObject> objs = new List<MultiInstanceObject>();

            // A null list gives an empty result rather than an exception.
            if (entities == null)
            {
            }
            else
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    MultiInstanceObject mo = new MultiInstanceObject();

                    
                    // Each element must be an IEntity, otherwise the cast throws
                    // InvalidCastException.
                    VALRELIO.Runtime.DataObject.Entity.IEntity entity = (VALRELIO.Runtime.DataObject.Entity.IEntity)entities[i];
                    mo.Key = entity.TypeName;
                    mo.Data = entity.EntityKey.Value.ToString();

                    // Key keeps the full type name, while DataObjectKey holds the GetNameOnly form
                    // of it.
                    mo.DataObjectKey = VALRELIO.Workflow.Common.StringUtils.GetNameOnly(entity.TypeName);
                    mo.DataObject = entity;

                    objs.Add(mo);
                }
            }

            return objs;
        }


    }
}
