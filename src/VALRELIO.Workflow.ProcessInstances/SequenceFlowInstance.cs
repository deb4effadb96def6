/*
 * Runs one sequence flow between units. DoInit collects task tokens, each tagged with the flow's
 * code. The flow starts only when the base check passes and its condition script is true. After
 * completion it creates an instance for the target unit. If that unit declines to start, the new
 * instance is dropped; otherwise the first token's source task becomes its previous task, and the
 * last token starts it.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.ProcessInstances
{
    public class SequenceFlowInstance : TransitionInstance
    {
        /// <summary>
        /// Tokens gathered by DoInit; the first and last are used after completion.
        /// </summary>
        private List<TaskToken> _tokens = new List<TaskToken>();

        private void AddToken(TaskToken token)
        {
            token.Owner = this.SequenceFlow.Code;
            _tokens.Add(token);
        }

        protected override void DoStart(NodeInstanceAction action)
        {
            base.DoStart(action);
        }

        public override bool CanStart()
        {
            if (!base.CanStart())
                return false;

            // An empty condition passes, since RunScriptByBool treats it as true.
            return this.RunScriptByBool(this.SequenceFlow.Condition);
        }

        protected override void DoInit(NodeInstanceAction action)
        {
            TaskToken token = action.Token;
            AddToken(token);
        }

        protected override void DoAfterComplete(NodeInstanceAction action)
        {
            var target = this.SequenceFlow.Target;
            // The target instance is created before its start check, so it must be removed again
            // when the check fails.
            UnitInstance instance = this.ProcessInstance.CreateUnitInstance(target, null);
            if (!instance.CanStart())
            {
                // a unit that declines to start leaves no task and no instance
                instance.Task.Parent = null;
                this.ProcessInstance.NodeInstances.Remove(instance.ID);
                return;
            }

            // Needs at least one token from DoInit: the first token's source task becomes the new
            // task's previous task, and the last token starts the unit.
            instance.Task.AddPrevTask(_tokens[0].FromTask); 
            var token = _tokens[_tokens.Count - 1];
            instance.ReallyStart(token);
        }

        public Process.SequenceFlow SequenceFlow
        {
            get
            {
                if (_node == null)
                    return null;

                return (Process.SequenceFlow)_node;
            }
        }
    }
}
