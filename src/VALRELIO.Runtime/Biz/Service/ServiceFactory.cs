/*
 * Process-wide, thread-safe registry mapping names to service objects supplied by the host. Lookup
 * of an unknown or null name throws InvalidOperationException instead of returning null.
 * GetServiceInvoker wraps the found object in a new ServiceInvoker on every call.
 */
using System;
using System.Collections.Concurrent;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// Registry of the services the host program provides, by name.
    /// </summary>
    public static class ServiceFactory
    {
        private static readonly ConcurrentDictionary<string, object> _services = new ConcurrentDictionary<string, object>();

        public static void Register(string name, object service)
        {
            // Registering an existing name replaces the earlier service.
            _services[name] = service;
        }

        public static object GetService(string name)
        {
            object service;
            // The null check comes first because a null key passed to TryGetValue would throw
            // ArgumentNullException instead of this message.
            if (name == null || !_services.TryGetValue(name, out service))
                throw new InvalidOperationException(string.Format("Service '{0}' is not registered.", name));
            return service;
        }

        public static IGenericServiceInvoker GetServiceInvoker(string name)
        {
            return new ServiceInvoker(GetService(name));
        }
    }
}
