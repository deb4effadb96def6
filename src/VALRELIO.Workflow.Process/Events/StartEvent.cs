/*
 * Marker unit type with no members beyond those of Unit.
 */
namespace VALRELIO.Workflow.Process.Events
{
    public class StartEvent : Unit
    {
    }
}
