/*
 * A handler holding one Service, which is a new Service unless replaced.
 */
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Handlers
{
    public class ServiceHandler : IHandler
    {
        public Service Service { get; set; } = new Service();
    }
}
