// Stand-in for the host framework's assembly loader (AssemblyLoad): creates objects by type name or
// interface, and finds the classes that carry one of the host's attributes, in the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace torneTec.HostCoreServer.AssemblyLoad
{
    public static class AssemblyLoader
    {
        public static T CreateObject<T>()
        {
            var type = Types().FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
            if (type == null)
            {
                throw new TypeLoadException("No class implements " + typeof(T).FullName);
            }
            return (T)Activator.CreateInstance(type, true);
        }

        public static T CreateObject<T>(string typeName, params object[] args)
        {
            var type = Types().FirstOrDefault(t => t.FullName == typeName);
            if (type == null)
            {
                throw new TypeLoadException("Type not found: " + typeName);
            }
            return (T)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        public static Type FindType(string typeName)
        {
            return Types().FirstOrDefault(t => t.FullName == typeName);
        }

        /// <summary>The classes carrying attribute A for which the filter holds.</summary>
        public static IEnumerable<Type> FindTypes<A>(Func<A, bool> filter) where A : Attribute
        {
            return Types().Where(t => t.GetCustomAttributes<A>(false).Any(filter));
        }

        private static IEnumerable<Type> Types()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
            {
                try
                {
                    return a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    return e.Types.Where(t => t != null);
                }
            });
        }
    }
}
