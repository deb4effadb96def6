/*
 * A named action with a string value, used by task operation buttons.
 */
namespace VALRELIO.Workflow.Process.Actions
{
    public class Action
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
