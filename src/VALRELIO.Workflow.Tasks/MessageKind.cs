/*
 * Three message kinds; None is zero, the default for an unset value.
 */
namespace VALRELIO.Workflow.Tasks
{
    public enum MessageKind
    {
        None = 0,
        CC,
        Notice
    }
}
