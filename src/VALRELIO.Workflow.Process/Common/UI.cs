/*
 * Holds two expressions, URL and Template, both empty by default.
 */
namespace VALRELIO.Workflow.Process.Common
{
    public class UI
    {
        public Expression URL { get; set; } = new Expression();

        public Expression Template { get; set; } = new Expression();
    }
}
