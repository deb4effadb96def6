namespace VALRELIO.Workflow.Process.Things
{
    /// <summary>
    /// The business entity a node refers to.
    /// </summary>
    public class Entity
    {
        public string Ref { get; set; } = "";
    }
}
