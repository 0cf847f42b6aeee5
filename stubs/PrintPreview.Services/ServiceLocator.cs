// Stand-in for IXVEVO.PrintPreview.Services (stubs/PrintPreview.Services): the service locator.
namespace IXVEVO.PrintPreview.Services
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds one instance a service type; a later Map replaces the earlier one.
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> s_services = new Dictionary<Type, object>();

        public static void Map<T>(T service)
        {
            lock (s_services)
            {
                s_services[typeof(T)] = service;
            }
        }

        public static T GetService<T>()
        {
            lock (s_services)
            {
                object service;
                if (!s_services.TryGetValue(typeof(T), out service))
                {
                    throw new InvalidOperationException("No service is mapped for " + typeof(T).FullName + ".");
                }

                return (T)service;
            }
        }
    }
}
