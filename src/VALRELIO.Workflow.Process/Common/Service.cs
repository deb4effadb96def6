using System.Collections.Generic;

namespace VALRELIO.Workflow.Process.Common
{
    /// <summary>
    /// A service call: an entity service (ServiceMame + MethodName), a web service or a DLL type (ServiceMame + MemberName).
    /// </summary>
    public class Service
    {
        public string ServiceMame { get; set; }

        public string MethodName { get; set; }

        public string MemberName { get; set; }

        public bool WebService { get; set; }

        public bool DllService { get; set; }

        public List<ServiceParameter> Parameters { get; } = new List<ServiceParameter>();

        public List<Property> Properties { get; } = new List<Property>();
    }
}
