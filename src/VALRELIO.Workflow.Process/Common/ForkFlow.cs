/*
 * Holds the unit that one fork flow refers to.
 */
namespace VALRELIO.Workflow.Process.Common
{
    public class ForkFlow
    {
        public Unit Unit { get; set; }
    }
}
