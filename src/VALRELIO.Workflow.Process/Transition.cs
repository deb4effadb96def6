/*
 * An empty base type that SequenceFlow derives from.
 */
namespace VALRELIO.Workflow.Process
{
    public class Transition : Node
    {
    }
}
