/*
 * A signal identified by name, empty until set; ThrowSignalHandler holds one.
 */
namespace VALRELIO.Workflow.Process.Common
{
    public class Signal
    {
        public string Name { get; set; } = "";
    }
}
