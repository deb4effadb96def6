/*
 * An internal class with no members, declared alongside the handler instances.
 */
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    class TaskHandlerInstance
    {
    }
}
