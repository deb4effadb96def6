/*
 * A handler holding one Script, which is a new Script unless replaced.
 */
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Handlers
{
    public class ScriptHandler : IHandler
    {
        public Script Script { get; set; } = new Script();
    }
}
