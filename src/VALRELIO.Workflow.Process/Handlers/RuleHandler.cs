using System.Collections.Generic;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Process.Rules;

namespace VALRELIO.Workflow.Process.Handlers
{
    /// <summary>
    /// A handler applying the first matching rule of its list.
    /// </summary>
    public abstract class RuleHandler : IHandler
    {
        public List<Rule> Rules { get; } = new List<Rule>();
    }
}
