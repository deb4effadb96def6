/*
 * A named argument of a service call, with its value as text.
 */
namespace VALRELIO.Workflow.Process.Common
{
    public class ServiceParameter
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
