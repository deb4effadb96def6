/*
 * Calls an external operation described by the handler's Service definition and then runs the
 * service's property scripts. Doing evaluates each parameter expression through the script engine,
 * then dispatches by flag. The web path sends an HTTP form POST and parses the reply as XML, the
 * DLL path invokes a reflected method on a runtime-resolved type, and otherwise a generic invoker
 * comes from ServiceFactory. Nothing happens when the service name or method name is empty.
 */
using System;
using System.Xml;
using System.Web;
using System.Collections.Generic;
using System.Text;
using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Runtime.Biz.Service;
using System.Reflection;
using System.Net;
using System.IO;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class ServiceHandlerInstance : HandlerInstance
    {
        public Service Service
        {
            get { return this.ServiceHandler.Service; }
        }

        public ServiceHandler ServiceHandler
        {
            get { return (ServiceHandler)this._handler; }
        }

        #region Execute

        protected override void DoQuerying()
        {

        }

        #region Others
        /// <summary>
        /// Parameter values are produced in declaration order, so args[i] lines up with
        /// Parameters[i] where the web and DLL paths pair them by index.
        /// </summary>
        private List<object> DoGetParameter()
        {
            List<object> parameters = new List<object>();
            for (int i = 0; i < this.Service.Parameters.Count; i++)
            {
                ServiceParameter sp = this.Service.Parameters[i];
                object parameter = RunScript<object>(sp.Value);
                parameters.Add(parameter);
            }
            return parameters;
        }

        private void DoFillProperty(object result)
        {
            int i = 0;
            while (i < this.Service.Properties.Count)
            {
                Property p = this.Service.Properties[i];
                if (!string.IsNullOrEmpty(p.Value))
                {
                    RunScript<object>(p.Value);
                }
                i++;
            }
        }

        /// <summary>
        /// Posts args as a form-encoded body to url/methodname, keyed by each parameter's Name, and
        /// returns the reply parsed into an XmlDocument. For example, names a and b with values 1
        /// and "x y" give the body a=1&amp;b=x+y. Default credentials and a 30 second timeout are
        /// used, and a non-XML reply makes LoadXml throw.
        /// </summary>
        public static Object InvokeWebService(string url, string methodname, ServiceParameter[] parameters, object[] args)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "/" + methodname);

            request.Method = "POST";

            request.ContentType = "application/x-www-form-urlencoded";

            request.Credentials = CredentialCache.DefaultCredentials;

            request.Timeout = 30000; // 30 seconds

            StringBuilder sb = new StringBuilder();
            // The loop runs over args, so parameters must have at least as many entries as args.
            for (int i = 0; i < args.Length; i++)
            {
                if (sb.Length > 0) sb.Append("&");
                String key = parameters[i].Name;
                Object val = args[i];
                sb.Append(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Convert.ToString(val)));
            }

            byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());

            request.ContentLength = bytes.Length;
            using (Stream os = request.GetRequestStream())
                os.Write(bytes, 0, bytes.Length);

            string str;
            using (System.Net.WebResponse resp = request.GetResponse())
            using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                str = sr.ReadToEnd();
            XmlDocument document = new XmlDocument();
            // With XmlResolver set to null, external entities and DTD references in the reply are
            // not resolved.
            document.XmlResolver = null;
            document.LoadXml(str);

            return document;
        }

        /// <summary>
        /// Resolves the type by name and looks up the public method by name alone, so an overloaded
        /// name makes GetMethod throw AmbiguousMatchException. The method is invoked statically, or
        /// otherwise on a new instance created through the parameterless constructor.
        /// </summary>
        public static Object InvokeDllService(string name, string methodname, ServiceParameter[] parameters, object[] args)
        {
            Type type = RuntimeResolver.ResolveRuntimeType(name, true);
            MethodInfo methodinfo = type.GetMethod(methodname);
            ParameterInfo[] parameterInfos = methodinfo.GetParameters();
            object[] values = new object[args.Length];
            // Converted values replace args only when the counts match and TryConvert succeeds.
            // Otherwise the raw arguments are passed, and Invoke throws on a count or type
            // mismatch.
            if (parameterInfos.Length == args.Length && ServiceInvoker.TryConvert(args, parameterInfos, values))
                args = values;
            if (methodinfo.IsStatic)
            {
                return methodinfo.Invoke(null, args);
            }
            else
            {
                return methodinfo.Invoke(Activator.CreateInstance(type), args);
            }
        }

        private object DoEntityService(List<Object> parameters)
        {
            // Entity services are called by MethodName, while the web and DLL paths use
            // MemberName.
            IGenericServiceInvoker invoker = ServiceFactory.GetServiceInvoker(this.Service.ServiceName);
            return invoker.Invoke(this.Service.MethodName, parameters.ToArray());
        }

        private object DoWebService(List<Object> parameters)
        {
            return ServiceHandlerInstance.InvokeWebService(this.Service.ServiceName, this.Service.MemberName, this.Service.Parameters.ToArray(), parameters.ToArray());

        }
        private object DoDllService(List<Object> parameters)
        {
            return ServiceHandlerInstance.InvokeDllService(this.Service.ServiceName, this.Service.MemberName, this.Service.Parameters.ToArray(), parameters.ToArray());
        }
        #endregion

        protected override void DoDoing()
        {
            if (string.IsNullOrEmpty(this.Service.ServiceName) || string.IsNullOrEmpty(this.Service.MethodName))
                return;

            object result = null;

            List<Object> parameters = DoGetParameter();
            // WebService is tested before DllService, so the web path wins when both are set. With
            // neither flag set, the entity invoker is used.
            if (this.Service.WebService)
                result = this.DoWebService(parameters);
            else if (this.Service.DllService)
                result = this.DoDllService(parameters);
            else
                result = this.DoEntityService(parameters);

            if (result == null)
                return;

            this.DoFillProperty(result);
        }
        #endregion

    }
}
