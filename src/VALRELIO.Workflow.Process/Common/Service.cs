using System.Collections.Generic;

namespace VALRELIO.Workflow.Process.Common
{
    /// <summary>
    /// A service call: an entity service (ServiceName + MethodName), a web service or a DLL type (ServiceName + MemberName).
    /// </summary>
    public class Service
    {
        public string ServiceName { get; set; }

        /// <summary>
        /// Used for entity services; web and DLL calls name their member in MemberName instead.
        /// </summary>
        public string MethodName { get; set; }

        public string MemberName { get; set; }

        public bool WebService { get; set; }

        /// <summary>
        /// When set, ServiceName names the DLL type.
        /// </summary>
        public bool DllService { get; set; }

        public List<ServiceParameter> Parameters { get; } = new List<ServiceParameter>();

        public List<Property> Properties { get; } = new List<Property>();
    }
}
