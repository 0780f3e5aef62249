using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Talsarix.Core;

namespace Talsarix.WebClient.Authentication
{
    /// <summary>
    /// Finds the sign-in extensions: every public class with a parameterless constructor that
    /// implements IAuthPlugin, in this assembly's folder. The chosen one is remembered in the user
    /// properties by its assembly name and class name; CurrentPlugin is the found extension that
    /// matches both, or null for none.
    /// </summary>
    public static class AuthManager
    {
        private const string AssemblyNameKey = "AuthManager.AssemblyName";
        private const string ClassNameKey = "AuthManager.ClassName";

        private static List<IAuthPlugin> _plugins;

        /// <summary>
        /// Loads the extensions, if not done yet, and lets each one initialize itself.
        /// </summary>
        public static void Init()
        {
            if (_plugins != null)
            {
                return;
            }
            _plugins = FindPlugins(Path.GetDirectoryName(typeof(AuthManager).Assembly.Location));
            foreach (IAuthPlugin plugin in _plugins)
            {
                plugin.Init();
            }
        }

        public static IEnumerable<IAuthPlugin> Plugins
        {
            get
            {
                Init();
                return _plugins;
            }
        }

        public static string AssemlbyName
        {
            get { return PropertyService.Get(AssemblyNameKey, string.Empty); }
            set { PropertyService.Set(AssemblyNameKey, value); }
        }

        public static string ClassName
        {
            get { return PropertyService.Get(ClassNameKey, string.Empty); }
            set { PropertyService.Set(ClassNameKey, value); }
        }

        public static IAuthPlugin CurrentPlugin
        {
            get
            {
                string assemblyName = AssemlbyName;
                string className = ClassName;
                if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(className))
                {
                    return null;
                }
                foreach (IAuthPlugin plugin in Plugins)
                {
                    Type type = plugin.GetType();
                    if (type.Assembly.GetName().Name == assemblyName && type.Name == className)
                    {
                        return plugin;
                    }
                }
                return null;
            }
        }

        private static List<IAuthPlugin> FindPlugins(string directory)
        {
            List<IAuthPlugin> plugins = new List<IAuthPlugin>();
            foreach (string file in Directory.GetFiles(directory, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetExportedTypes();
                }
                catch (Exception)
                {
                    // Not a .NET assembly, or one whose dependencies are missing: it holds no
                    // usable extension.
                    continue;
                }
                foreach (Type type in types)
                {
                    if (type.IsClass && !type.IsAbstract && typeof(IAuthPlugin).IsAssignableFrom(type)
                        && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        plugins.Add((IAuthPlugin)Activator.CreateInstance(type));
                    }
                }
            }
            return plugins;
        }
    }
}
