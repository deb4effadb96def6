namespace VALRELIO.Workflow.Process.Common
{
    /// <summary>
    /// A variable definition: ID is the variable name, Value its default or assignment script.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// ID is the variable name used by scripts; Name is a separate field.
        /// </summary>
        public string ID { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Independent flags, so a property may be both input and output.
        /// </summary>
        public bool IsInput { get; set; }

        public bool IsOutput { get; set; }
    }
}
