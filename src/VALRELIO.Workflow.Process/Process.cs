using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process
{
    /// <summary>
    /// A process definition: the root container. Adds the internal listeners "init" (StartRule, after ProcessInit,
    /// so that the units the start runs see the process task's data) and "start" (StartRule2).
    /// </summary>
    public class Process : ProcessNodeContainer
    {
        public Process()
        {
            AddListener("init", StartRuleHandler);
            AddListener("start", new StartRuleHandler2());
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
