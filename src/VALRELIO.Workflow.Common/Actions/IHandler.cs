/*
 * Marker interface for the steps a listener runs; it declares no members.
 */
namespace VALRELIO.Workflow.Common.Actions
{
    public interface IHandler
    {
    }
}
