namespace VALRELIO.Workflow.ProcessRepositoryEngines
{
    public interface IProcessRepositoryEngine
    {
        /// <summary>
        /// Stores the process under its Code and Version, replacing a process deployed with the same ones.
        /// </summary>
        void Deploy(VALRELIO.Workflow.Process.Process process);

        /// <summary>
        /// The deployed process; version 0 gives the highest deployed version.
        /// </summary>
        VALRELIO.Workflow.Process.Process GetDeployedProcess(string code, int version);
    }
}
