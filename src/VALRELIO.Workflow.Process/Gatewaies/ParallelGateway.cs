/*
 * Gateway subtype that adds no members; its behaviour is inherited from Gateway.
 */
namespace VALRELIO.Workflow.Process.Gatewaies
{
    public class ParallelGateway : Gateway
    {
    }
}
