using System;

using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Tasks;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    /// <summary>
    /// Adds nothing; all init behaviour comes from BaseInitHandlerInstance.
    /// </summary>
    public class UnitInitHandlerInstance : BaseInitHandlerInstance
    {

    }
}
