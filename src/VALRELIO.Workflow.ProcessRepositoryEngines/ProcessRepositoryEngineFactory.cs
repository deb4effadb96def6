/*
 * Gives every caller the same static in-memory repository, so all deployments and lookups share
 * one store.
 */
namespace VALRELIO.Workflow.ProcessRepositoryEngines
{
    public static class ProcessRepositoryEngineFactory
    {
        private static readonly IProcessRepositoryEngine _instance = new ProcessRepositoryEngine();

        public static IProcessRepositoryEngine CreateInstance()
        {
            return _instance;
        }
    }
}
