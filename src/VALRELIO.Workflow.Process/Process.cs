using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process
{
    /// <summary>
    /// A process definition: the root container. Adds the internal listener "start" (StartRule, StartRule2).
    /// </summary>
    public class Process : ProcessNodeContainer
    {
        public Process()
        {
            AddListener("start", StartRuleHandler, new StartRuleHandler2());
        }

        public int Version { get; set; }

        public string ModuleFCode { get; set; } = "";

        public string ModuleFName { get; set; } = "";

        /// <summary>
        /// Holds the start rules (at least one is needed to start the process).
        /// </summary>
        public StartRuleHandler StartRuleHandler { get; } = new StartRuleHandler();
    }
}
