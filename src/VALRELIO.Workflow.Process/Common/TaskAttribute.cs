/*
 * An extra task attribute as an ID and value pair; BaseUserRule keys them by string.
 */
namespace VALRELIO.Workflow.Process.Common
{
    public class TaskAttribute
    {
        public string ID { get; set; }

        public string Value { get; set; }
    }
}
